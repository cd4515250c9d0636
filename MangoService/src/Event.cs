using System;

namespace MangoService
{
	/// <summary>
	/// A published message; Time defaults to creation time and orders delivery.
	/// </summary>
	public class Event
	{
		public string PublisherId { get; set; }
		public string Channel { get; set; }
		public DateTime Time { get; set; }
		// Timestamp as a string to ensure no type coversion loss
		public string Timestamp { get { return Time.Ticks.ToString(); } }

		public string Service { get; set; }

		public string Tag { get; set; }
		public string ExtraInfo { get; set; }

		public Event()
		{
			Time = DateTime.Now;
		}

	}
}
