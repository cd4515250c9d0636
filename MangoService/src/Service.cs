/*
 * Runs a long-poll publish/subscribe hub as a lazily created singleton. Creating it starts a
 * polling thread that, every half second, snapshots the queued listen requests, asks storage for
 * each client's events newer than the request's MaxTimestamp, and stores them with the newest
 * timestamp in the response. Requests that have events, have timed out or are force-flushed go
 * through OnRequestComplete and their callback and are then removed. Subscribing and publishing go
 * straight to storage, which holds events until a poll collects them.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace MangoService
{
	public class Service
	{
		private List<ListenRequest> _requests;
		private object _requestsLock;

		private Thread _pollingThread;

		private static Service _singleton;
		private static readonly object _singletonLock = new object();

		public IStorageProvider Storage { get; set; }

		/// <summary>
		/// The lock ensures only one Service, and so one polling thread, is created even when first
		/// accessed from several threads at once.
		/// </summary>
		public static Service Instance { get { lock (_singletonLock) { if (_singleton == null) { _singleton = new Service(); } } return _singleton; } }
		
		// Called immediately after a new Request is received
		public event Action<ListenRequest> OnRequestReceived;
		// Called after a Request is fulfilled and before it is closed
		public event Action<ListenRequest> OnRequestComplete;

		public event Action<Event> OnEventPublished;

		private Service()
		{
			Storage = new InProcStorageProvider();

			_requests = new List<ListenRequest>();
			_requestsLock = new object();

			// A new Thread is a foreground thread by default, and PollEvents never returns, so
			// this thread keeps the process alive.
			_pollingThread = new Thread(PollEvents);

			_pollingThread.Start();
		}

		public void Subscribe(string clientId, string channel)
		{
			Storage.AddSubscription(clientId, channel);
		}

		public void Unsubscribe(string clientId, string channel)
		{
			Storage.RemoveSubscription(clientId, channel);
		}

		public List<string> GetChannelSubscriptions(string channel)
		{
			return Storage.GetChannelSubscriptions(channel);
		}

		public List<string> GetClientSubscriptions(string clientId)
		{
			return Storage.GetClientSubscriptions(clientId);
		}

		public void PublishMessage(Event message)
		{
			Storage.AddEvent(message);

			// Raised on the publishing thread after storage has queued the event; listeners still
			// receive the event only through polling.
			if (OnEventPublished != null)
				OnEventPublished(message);
		}

		public void AddListenRequest(ListenRequest request)
		{
			lock (_requestsLock)
			{
				// A new request is first examined on the polling thread's next pass, up to 500 ms
				// later.
				_requests.Add(request);
			}

			if (OnRequestReceived != null)
				OnRequestReceived(request);
		}

		private void PollEvents()
		{
			while (true)
			{
				ListenRequest[] requests = null;
				lock (_requestsLock)
				{
					// The copy lets handlers and callbacks run without holding the lock, so
					// AddListenRequest is not blocked; removal later is by reference.
					requests = _requests.ToArray();
				}

				foreach (var request in requests)
				{
					try
					{
						// Get all events for the client that are more recent than MaxTimestamp
						var events = Storage.GetPendingEvents(request.ClientId, ParseTimestamp(request.MaxTimestamp));

						// The list replaces any earlier one rather than extending it; because
						// storage keeps events, a later pass returns all events still newer than
						// MaxTimestamp.
						if (events != null && events.Count > 0)
						{
							// Add this list of events to the request
							if (!request.Response.ContainsKey("Events"))
								request.Response.Add("Events", events);
							else
								request.Response["Events"] = events;

							// Adjust the timestamp in the request to remove previously served events
							string mts = events.Max(e => e.Timestamp);
							// MTS holds the Timestamp of the latest served event, so a following
							// request can pass it as MaxTimestamp to skip those events.
							if (!request.Response.ContainsKey("MTS"))
								request.Response.Add("MTS", mts);
							else
								request.Response["MTS"] = mts;
						}

						// Completion needs a non-empty Events list, 15 seconds since RequestTime,
						// or ForceFlush.
						if (request.IsCompleted || request.IsTimedOut || request.ForceFlush)
						{
							if (OnRequestComplete != null)
							{
								OnRequestComplete(request);

								// If the handler empties Events and the request has not timed out
								// or been force-flushed, the request skips its callback and stays
								// queued for the next pass.
								if (!request.IsCompleted && !request.IsTimedOut && !request.ForceFlush)
									continue;
							}

							// The callback runs on the polling thread, so a slow callback delays
							// every other request.
							if (request.Callback != null)
								request.Callback(request);


							lock (_requestsLock)
							{
								_requests.Remove(request);
							}
						}
					}
					catch (Exception)
					{
						// A request that fails is dropped, so it neither ends this thread nor fails
						// again on every pass.
						lock (_requestsLock)
						{
							_requests.Remove(request);
						}
					}
				}

				// Sets the polling interval, so delivery can lag publishing by up to half a
				// second.
				Thread.Sleep(500);
			}
		}

		private static long ParseTimestamp(string value)
		{
			long ticks;
			// Null, non-numeric or negative text gives 0, meaning all queued events; for example
			// "abc" gives 0.
			if (!long.TryParse(value, out ticks) || ticks < 0)
				return 0;
			// Larger values are clamped so storage can build a DateTime without throwing:
			// long.MaxValue becomes 3155378975999999999.
			return Math.Min(ticks, DateTime.MaxValue.Ticks);
		}

		/// <summary>
		/// Set and Get use storage's key-value store, which is separate from subscriptions and
		/// events.
		/// </summary>
		public void Set(string key, string value)
		{
			Storage.SetDictionaryItem(key, value);
		}

		public string Get(string key)
		{
			return Storage.GetDictionaryItem(key);
		}
	}
}
