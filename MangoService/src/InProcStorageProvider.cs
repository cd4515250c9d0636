/*
 * Keeps subscriptions, their queued events and a string dictionary in memory, each guarded by a
 * Locked wrapper. Publishing snapshots the subscriptions for the event's channel under a read
 * lock, then appends the event to each subscription's own locked list, so one event is queued once
 * per subscriber. Reading pending events gathers every queued event newer than a tick count across
 * a client's subscriptions and sorts them by time. Events are not trimmed after being read, so an
 * older timestamp returns them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MangoService
{
	public class InProcStorageProvider : IStorageProvider
	{
		/// <summary>
		/// One client-channel pair; its Events list has its own lock, so appending to one
		/// subscription does not hold the lock on the whole subscription list.
		/// </summary>
		private class Subscription
		{
			public string ClientId { get; set; }
			public string Channel { get; set; }
			public Locked<List<Event>> Events { get; set; }

			public Subscription()
			{
				Events = new Locked<List<Event>>(new List<Event>());
			}
		}

		private Locked<List<Subscription>> _subscriptions;

		private Locked<Dictionary<string, string>> _dictionary;

		public InProcStorageProvider()
		{
			_subscriptions = new Locked<List<Subscription>>(new List<Subscription>());

			_dictionary = new Locked<Dictionary<string, string>>(new Dictionary<string,string>());
		}

		public bool IsSubscribed(string clientId, string channel)
		{
			bool isSubscribed = false;
			// The lambda assigns the captured local, and the read lock lets concurrent readers run
			// together.
			_subscriptions.Read(s => isSubscribed = s.Exists(s2 => s2.ClientId == clientId && s2.Channel == channel));
			return isSubscribed;
		}

		public void AddSubscription(string clientId, string channel)
		{
			_subscriptions.Write(s => 
			{
				// A repeated pair is ignored, so each pair has at most one Subscription and
				// receives each event once.
				if (s.Exists(s2 => s2.ClientId == clientId && s2.Channel == channel))
					return;

				s.Add(new Subscription() { Channel = channel, ClientId = clientId } );
			});
		}

		public void RemoveSubscription(string clientId, string channel)
		{
			_subscriptions.Write(s =>
			{
				// Removing the pair also discards the events queued for it.
				s.RemoveAll(s2 => s2.ClientId == clientId && s2.Channel == channel);
			});
		}

		public List<string> GetAllClientIds()
		{
			var clientIds = new List<string>();
			_subscriptions.Read(s => 
			{
				foreach (var sub in s)
				{
					// Yields distinct ids in first-subscribed order, or an empty list when nobody
					// is subscribed.
					if (!clientIds.Contains(sub.ClientId))
						clientIds.Add(sub.ClientId);
				}
			});
			return clientIds;
		}

		public List<string> GetChannelSubscriptions(string channel)
		{
			List<string> subscribers = null;
			// ToList runs inside the lock, so the caller gets a snapshot rather than a live query
			// over the shared list.
			_subscriptions.Read(s => subscribers = s.Where(s2 => s2.Channel == channel).Select(s2 => s2.ClientId).ToList());
			return subscribers;
		}

		public List<string> GetClientSubscriptions(string clientId)
		{
			List<string> channels = null;
			_subscriptions.Read(s => channels = s.Where(s2 => s2.ClientId == clientId).Select(s2 => s2.Channel).ToList());
			return channels;
		}

		public void AddEvent(Event message)
		{
			List<Subscription> subscriptions = null;
			// The list lock is released before events are appended; a subscription added after
			// this snapshot does not get this event, and an event on a channel with no subscribers
			// is queued nowhere.
			_subscriptions.Read(s => subscriptions = s.Where(s2 => s2.Channel == message.Channel).ToList());
			foreach (var sub in subscriptions)
			{
				sub.Events.Write(s => s.Add(message));
			}
		}

		public List<Event> GetPendingEvents(string clientId, long afterTimestamp)
		{
			List<Subscription> subscriptions = null;
			_subscriptions.Read(s => subscriptions = s.Where(s2 => s2.ClientId == clientId).ToList());

			var newEvents = new List<Event>();
			foreach (var sub in subscriptions)
			{
				// The tick count becomes a DateTime and the comparison is strict: afterTimestamp 0
				// (DateTime.MinValue) returns every queued event, while an event whose Time has
				// exactly afterTimestamp ticks is left out.
				sub.Events.Read(s => newEvents.AddRange(s.Where(e => e.Time > new DateTime(afterTimestamp))));
			}
			
			// Events from different channels are merged oldest first.
			return newEvents.OrderBy(e => e.Time).ToList();
		}

		public void SetDictionaryItem(string key, string value) 
		{
			// Inserts a new key or overwrites the existing value.
			_dictionary.Write(d =>
			{
				if (!d.ContainsKey(key))
				{
					d.Add(key, value);
				}
				else
				{
					d[key] = value;
				}
			});

		}

		public string GetDictionaryItem(string key) 
		{
			string value = null;

			// A missing key leaves value null, which is what the caller receives.
			_dictionary.Write(d =>
			{
				if (d.ContainsKey(key))
				{
					value = d[key];
				}
			});

			return value;
		}
	}
}
