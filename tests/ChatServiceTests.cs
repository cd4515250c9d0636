/*
 * Drives the chat service end to end through Browser, which signs a user in, polls
 * SubscribeHandler and publishes through PublishHandler, then checks what each user's poll answers
 * hold. Every test makes fresh users with unique ids, so events and subscriptions that other tests
 * leave in the shared Service singleton do not match them. Contact picks one user's entry from a
 * contacts list, and Info parses the JSON an event carries in ExtraInfo. Tests that change static
 * state, the activity interval or the event handlers, restore it in finally blocks so later tests
 * see the defaults.
 */
using System;
using System.Linq;
using System.Threading;
using System.Web;
using MangoChat;
using MangoService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MangoTests
{
	public class ChatServiceTests
	{
		/// <summary>
		/// Single throws unless exactly one contact has the user's id, so a duplicate or missing
		/// contact fails the test here.
		/// </summary>
		static JToken Contact(JObject answer, Browser user)
		{
			return answer["Contacts"].Single(c => (string)c["UserId"] == user.UserId);
		}

		/// <summary>
		/// ExtraInfo travels as a JSON string, so it is parsed a second time to reach fields such
		/// as Message or GroupId.
		/// </summary>
		static JObject Info(JToken message)
		{
			return JObject.Parse((string)message["ExtraInfo"]);
		}

		[Fact]
		public void SignInSubscribesAndSignOutExpiresTheCookies()
		{
			var alice = new Browser("alice");
			// The session cookie value is URL-encoded JSON whose SessionUser.UserId must match the
			// signed-in id.
			Assert.Equal(alice.UserId, (string)JObject.Parse(HttpUtility.UrlDecode(alice.Session.Value))["SessionUser"]["UserId"]);
			// Signing in subscribes the id to exactly its Incoming and Outgoing channels; sorting
			// makes the comparison independent of the order the service returns them in.
			Assert.Equal(new[] { "Incoming-" + alice.UserId, "Outgoing-" + alice.UserId },
				Service.Instance.GetClientSubscriptions(alice.UserId).OrderBy(c => c));
			Assert.Equal(CustomStatuses.Available, ChatService.GetUserCustomStatus(alice.UserId));

			// A session cookie changed to name another user, or a poll for another user, is refused.
			string bob = new Browser("bob").UserId;
			// Both cases keep alice's signature cookie and poll with c set to bob: the first swaps
			// bob's id into the session value, the second leaves alice's session intact.
			var changed = new HttpCookie(alice.Session.Name, alice.Session.Value.Replace(alice.UserId, bob));
			foreach (var cookie in new[] { changed, alice.Session })
				AssertSessionInvalid(Web.Context("c=" + bob + "&t=0&i=0", cookie, alice.Signature));

			var context = Web.Context("", alice.Session, alice.Signature);
			// Each of the four cookies must come back in the response with an expiry in the past.
			ChatService.StopUserSession(context);
			foreach (var name in new[] { "MangoChatSessionCookie", "MangoChatSessionSignature", "DialogStates", "ContactGroupState" })
				Assert.True(context.Response.Cookies[name].Expires < DateTime.Now);

			// After sign-out, a poll for alice that carries no cookies is refused as well.
			AssertSessionInvalid(Web.Context("c=" + alice.UserId + "&t=0&i=0"));
		}

		static void AssertSessionInvalid(HttpContext context)
		{
			Web.Subscribe(context);
			// SessionInvalid may be absent from the answer; the null-coalesce turns absence into
			// false, so the assertion fails instead of throwing.
			Assert.True((bool?)JObject.Parse(Web.Output(context))["SessionInvalid"] ?? false);
		}

		[Fact]
		public void DirectMessageReachesTheRecipientAndComesBackToTheSenderOnAPageLoad()
		{
			var alice = new Browser("alice");
			var bob = new Browser("bob");
			// Both users load first, so their pages start from index 0 and MTS 0 before any
			// message exists.
			alice.Load();
			bob.Load();
			alice.Publish("Incoming-" + bob.UserId, "CHT", "{\"Message\":\"hi bob\"}");
			bob.Publish("Incoming-" + alice.UserId, "CHT", "{\"Message\":\"hi alice\"}");

			Assert.Equal("hi bob", (string)Info(Web.Events(bob.Poll()).Single())["Message"]);
			Assert.Equal(new[] { bob.UserId }, Web.Events(alice.Poll()).Select(e => (string)e["PublisherId"]));
			// A load resets index and MTS to zero, and its answer then includes alice's own sent
			// message on her Outgoing channel.
			var reloaded = Web.Events(alice.Load());
			Assert.Contains(reloaded, e => (string)e["Channel"] == "Outgoing-" + alice.UserId && (string)Info(e)["Message"] == "hi bob");
		}

		[Fact]
		public void TypingNoticeReachesALaterPollOnly()
		{
			var alice = new Browser("alice");
			var bob = new Browser("bob");
			alice.Publish("Incoming-" + bob.UserId, "TYP", "");
			// The first typing notice is published before bob loads, and the load answer is
			// expected to hold no events.
			Assert.Empty(Web.Events(bob.Load()));
			// A second notice, published after the load, does reach the next poll.
			alice.Publish("Incoming-" + bob.UserId, "TYP", "");
			Assert.Equal("TYP", (string)Web.Events(bob.Poll()).Single()["Tag"]);
		}

		[Fact]
		public void ContactsShowTheStatusSetUntilTheUserStopsPolling()
		{
			var alice = new Browser("alice");
			var bob = new Browser("bob");
			alice.Load();
			// The status change is published to the service channel with the status as data; bob's
			// later load lists alice as Busy.
			alice.Publish("MangoChatService", "SST", "3");
			Assert.Equal((int)CustomStatuses.Busy, (int)Contact(bob.Load(), alice)["Status"]);
			try
			{
				// With the interval cut to 1 and a 10 ms sleep, alice's last poll counts as too
				// old and she shows as AppearOffline; the finally block restores 20000 even if the
				// assertion fails.
				ChatService.MaxActivityInterval = 1;
				Thread.Sleep(10);
				Assert.Equal((int)CustomStatuses.AppearOffline, (int)Contact(bob.Load(), alice)["Status"]);
			}
			finally
			{
				ChatService.MaxActivityInterval = 20000;
			}
		}

		[Fact]
		public void ContactsAreAllOtherUsersOrThoseTheSiteGives()
		{
			var alice = new Browser("alice");
			var bob = new Browser("bob");
			alice.Load();
			string carol = "carol-" + Guid.NewGuid();
			// carol never signs in; only her Incoming channel is subscribed, and the test expects
			// her as a contact named by the OnUserInfoRequired handler.
			Service.Instance.Subscribe(carol, "Incoming-" + carol);
			Action<OnUserInfoRequiredEventArgs> userInfo = e => { if (e.UserId == carol) e.User = new User { UserId = carol, Username = "Carol" }; };
			ChatService.OnUserInfoRequired += userInfo;
			try
			{
				var contacts = bob.Load()["Contacts"];
				Assert.Contains(contacts, c => (string)c["UserId"] == alice.UserId);
				Assert.Contains(contacts, c => (string)c["Username"] == "Carol");
				Assert.DoesNotContain(contacts, c => (string)c["UserId"] == bob.UserId);
			}
			finally
			{
				ChatService.OnUserInfoRequired -= userInfo;
			}

			// Once a site handler supplies contacts, the list holds only that one, keeping its
			// group, with alice's status as Available after her earlier load.
			Action<OnContactsRequiredEventArgs> handler = e => e.Contacts.Add(new Contact { UserId = alice.UserId, Username = "Alice", ContactGroup = "Team" });
			ChatService.OnContactsRequired += handler;
			try
			{
				var contact = bob.Load()["Contacts"].Single();
				Assert.Equal("Team", (string)contact["ContactGroup"]);
				Assert.Equal((int)CustomStatuses.Available, (int)contact["Status"]);
			}
			finally
			{
				ChatService.OnContactsRequired -= handler;
			}
		}

		[Fact]
		public void GroupsAreMadeChangedAndServedThroughTheMembersChannels()
		{
			var users = new[] { new Browser("a"), new Browser("b"), new Browser("c"), new Browser("d") };
			// Usernames a to d are what MemberUsernames joins below.
			Func<int, string> id = i => users[i].UserId;
			users[0].Publish("MangoChatService", "NGR", id(0) + "," + id(1));
			// A group of only the creator and one other user is expected to leave no events on the
			// creator's load.
			Assert.Empty(Web.Events(users[0].Load()));

			users[0].Publish("MangoChatService", "NGR", id(0) + "," + id(1) + "," + id(2));
			// With three members, c is announced by a GAN event carrying the group id, the added
			// id and the usernames joined by comma and space.
			var announcement = Info(Web.Events(users[2].Poll()).Single(e => (string)e["Tag"] == "GAN"));
			string groupId = (string)announcement["GroupId"];
			Assert.Equal(id(2), (string)announcement["AddedUserId"]);
			Assert.Equal("a, b, c", (string)announcement["MemberUsernames"]);

			// GAD and GRM take the group id and one user id, comma separated, and each change
			// reaches another member's poll as its last event.
			users[0].Publish("MangoChatService", "GAD", groupId + "," + id(3));
			Assert.Equal(id(3), (string)Info(Web.Events(users[1].Poll()).Last())["AddedUserId"]);
			users[0].Publish("MangoChatService", "GRM", groupId + "," + id(1));
			var removal = Info(Web.Events(users[3].Poll()).Last());
			Assert.Equal(id(1), (string)removal["RemovedUserId"]);
			Assert.Equal("a, c, d", (string)removal["MemberUsernames"]);

			// A member the site has no user info for is announced by id.
			string stranger = "x-" + Guid.NewGuid();
			users[0].Publish("MangoChatService", "GAD", groupId + "," + stranger);
			Assert.Equal(stranger, (string)Info(Web.Events(users[3].Poll()).Last())["AddedUsername"]);
			// Removing the stranger is announced the same way, with the id again given as the
			// name.
			users[0].Publish("MangoChatService", "GRM", groupId + "," + stranger);
			Assert.Equal(stranger, (string)Info(Web.Events(users[3].Poll()).Last())["RemovedUsername"]);

			// A message on the group channel reaches current members a, c and d with a null
			// publisher id, while b, removed earlier, sees no chat message even on a fresh load.
			users[0].Publish("Group-" + groupId, "CHT", "{\"GroupId\":\"" + groupId + "\",\"Message\":\"all\"}");
			foreach (var member in new[] { users[0], users[2], users[3] })
				Assert.Contains(Web.Events(member.Poll()), e => e["PublisherId"].Type == JTokenType.Null && (string)Info(e)["Message"] == "all");
			Assert.DoesNotContain(Web.Events(users[1].Load()), e => (string)e["Tag"] == "CHT");
		}
	}
}
