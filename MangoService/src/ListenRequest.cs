/*
 * Represents one client's pending long-poll. The polling service writes "Events" and "MTS" entries
 * into Response, and once events are present, 15 seconds have passed since creation, or ForceFlush
 * is set, passes the request to Callback as an IAsyncResult.
 */
using System;
using System.Collections.Generic;

namespace MangoService
{
	public class ListenRequest : IAsyncResult
	{
		private const int TimeoutLimit = 15000;

		public string ClientId { get; set; }
		/// <summary>
		/// Tick count as text, in the same form as Event.Timestamp.
		/// </summary>
		public string MaxTimestamp { get; set; }

		internal DateTime RequestTime { get; set; }

		public Dictionary<string, object> Response { get; set; }
		public AsyncCallback Callback { get; set; }

		public object AsyncState { get; set; }
		public System.Threading.WaitHandle AsyncWaitHandle { get { throw new NotImplementedException(); } }
		public bool CompletedSynchronously { get { return false; } }
		public bool IsCompleted { 
			get {
				// Only a non-empty List<Event> counts as done; an empty list or a value of another
				// type leaves the request pending.
				if (Response.ContainsKey("Events") && Response["Events"] != null)
				{
					var events = Response["Events"] as List<Event>;
					if (events != null && events.Count > 0)
						return true;
				}
				return false;
			} 
		}

		/// <summary>
		/// Measured from RequestTime in local time against the 15000 ms limit.
		/// </summary>
		public bool IsTimedOut { get {return DateTime.Now.Subtract(RequestTime).TotalMilliseconds >= TimeoutLimit; } }

		private bool _forceFlush;
		public bool ForceFlush { get { return _forceFlush; } set { _forceFlush = value; } }

		public ListenRequest()
		{
			RequestTime = DateTime.Now;
			Response = new Dictionary<string, object>();
			ForceFlush = false;
		}

		public void AddEvent(Event message)
		{
			if (!Response.ContainsKey("Events"))
				Response.Add("Events", new List<Event>());
			var events = Response["Events"] as List<Event>;
			if (events != null)
				events.Add(message);
		}
	}
}
