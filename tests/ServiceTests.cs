/*
 * Tests the message service below the chat layer: the shared Service singleton's polling loop and
 * key store, and an InProcStorageProvider used on its own. Unique client ids and keys keep the
 * singleton tests apart from state other tests leave behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MangoService;
using Xunit;

namespace MangoTests
{
	public class ServiceTests
	{
		[Fact]
		public void PollingLoopCompletesListenRequestWithPublishedEvents()
		{
			string client = "svc-" + Guid.NewGuid();
			Service.Instance.Subscribe(client, "chan-" + client);
			// A request that fails in its callback does not stop the loop serving the others.
			Service.Instance.AddListenRequest(new ListenRequest { ClientId = client, MaxTimestamp = "0", Callback = r => { throw new InvalidOperationException(); } });
			var done = new ManualResetEventSlim();
			// This request signals from its callback; the five-second wait fails the test instead
			// of hanging the run.
			var request = new ListenRequest { ClientId = client, MaxTimestamp = "0", Callback = r => done.Set() };
			Service.Instance.AddListenRequest(request);
			var message = new Event { Channel = "chan-" + client, Tag = "X" };
			Service.Instance.PublishMessage(message);
			Assert.True(done.Wait(5000));
			// The response holds the published Event object itself in an Events list, and MTS
			// equals that event's Timestamp.
			Assert.Equal(message, ((List<Event>)request.Response["Events"]).Single());
			Assert.Equal(message.Timestamp, request.Response["MTS"]);
		}

		[Fact]
		public void StorageServesNewerEventsOfSubscribedChannelsOldestFirst()
		{
			var storage = new InProcStorageProvider();
			storage.AddSubscription("a", "one");
			// A repeated subscription leaves one entry, and b's subscription is removed again, so
			// channel one lists only a and b has no channels.
			storage.AddSubscription("a", "one");
			storage.AddSubscription("a", "two");
			storage.AddSubscription("b", "two");
			storage.RemoveSubscription("b", "two");
			var start = new DateTime(2020, 1, 1);
			var older = new Event { Channel = "two", Time = start.AddSeconds(1) };
			var newer = new Event { Channel = "one", Time = start.AddSeconds(2) };
			// Events are added newest first, plus one on a channel nobody subscribes to, so the
			// checks below show sorting by time and filtering by subscription.
			storage.AddEvent(newer);
			storage.AddEvent(older);
			storage.AddEvent(new Event { Channel = "three", Time = start.AddSeconds(3) });

			Assert.Equal(new[] { "a" }, storage.GetChannelSubscriptions("one"));
			// With start as the bound, both of a's events are newer and come oldest first; with
			// older's ticks as the bound, older itself is left out, so the comparison is strictly
			// greater.
			Assert.Equal(new[] { older, newer }, storage.GetPendingEvents("a", start.Ticks));
			Assert.Equal(new[] { newer }, storage.GetPendingEvents("a", older.Time.Ticks));
			Assert.Empty(storage.GetPendingEvents("b", 0));
		}

		[Fact]
		public void SetAndGetKeepTheLastValueOfAKey()
		{
			string key = "key-" + Guid.NewGuid();
			// An unset key reads as null, and a second Set replaces the first value.
			Assert.Null(Service.Instance.Get(key));
			Service.Instance.Set(key, "1");
			Service.Instance.Set(key, "2");
			Assert.Equal("2", Service.Instance.Get(key));
		}
	}
}
