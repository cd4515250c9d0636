/*
 * Declares the storage contract the service uses: which clients subscribe to which channels,
 * queuing of published events, returning a client's events newer than a tick count, and a string
 * key-value store.
 */
using System.Collections.Generic;

namespace MangoService
{
	public interface IStorageProvider
	{
		void AddSubscription(string clientId, string channel);
		void RemoveSubscription(string clientId, string channel);

		List<string> GetAllClientIds();

		bool IsSubscribed(string clientId, string channel);
		List<string> GetChannelSubscriptions(string channel);
		List<string> GetClientSubscriptions(string clientId);

		void AddEvent(Event message);
		/// <summary>
		/// afterTimestamp is a tick count; only events later than it are returned.
		/// </summary>
		List<Event> GetPendingEvents(string clientId, long afterTimestamp);

		void SetDictionaryItem(string key, string value);
		string GetDictionaryItem(string key);
	}
}
