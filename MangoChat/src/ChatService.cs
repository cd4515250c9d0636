/*
 * Connects a long-poll publish/subscribe Service to a web chat. Handlers on the shared Service
 * instance run on each poll. They check the signed session cookie, choose where in the event
 * stream the client resumes, and filter the events returned. They also attach contacts with their
 * statuses and record the newest event time sent. Per-user state lives as strings in the Service's
 * key-value store: activity time, status, user info, a session timestamp that acts as a change
 * stamp, and group membership JSON. Published events are routed too: direct messages are echoed to
 * the sender, group messages fan out to members, and control messages change status or groups.
 * StartUserSession must run first, since polls without a valid cookie get SessionInvalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using MangoService.Web.Handlers;
using Newtonsoft.Json;
using System.Web;
using System.Web.Security;
using MangoService;

namespace MangoChat
{
	public static class ChatService
	{
		/// <summary>
		/// TYP marks typing events that are dropped on a page's first poll; the other four tags are
		/// control commands handled when published on the service channel.
		/// </summary>
		const string TypingMessageTag = "TYP";
		const string SetStatusMessageTag = "SST";
		const string NewGroupMessageTag = "NGR";
		const string GroupMemberAddedTag = "GAD";
		const string GroupMemberRemovedTag = "GRM";

		/// <summary>
		/// The signature cookie must always be written and removed together with the session
		/// cookie; the last two cookies hold client UI state, which is cleared when a session
		/// starts or stops.
		/// </summary>
		const string MangoChatSessionCookie = "MangoChatSessionCookie";
		const string SessionSignatureCookie = "MangoChatSessionSignature";
		const string DialogStatesCookie = "DialogStates";
		const string ContactGroupStateCookie = "ContactGroupState";

		/// <summary>
		/// Optional hooks: the first lets the host supply a user's contacts, with every stored user
		/// as the fallback; the second supplies user info missing from the store, and its result is
		/// cached.
		/// </summary>
		public static event Action<OnContactsRequiredEventArgs> OnContactsRequired;
		public static event Action<OnUserInfoRequiredEventArgs> OnUserInfoRequired;

		/// <summary>
		/// ServiceName marks this service's events and, compared without case, is also the channel
		/// that carries control messages.
		/// </summary>
		const string ServiceName = "MangoChatService";
		const string GroupChannel = "MangoChatGroupChannel";

		/// <summary>
		/// Milliseconds since a user's last poll within which IsUserOnline counts them online; the
		/// default 20000 is 20 seconds.
		/// </summary>
		static int _maxActivityInterval = 20000;
		public static int MaxActivityInterval
		{
			get { return _maxActivityInterval; }
			set { _maxActivityInterval = value; }
		}

		static MangoChatConfig _chatConfig;
		public static MangoChatConfig ChatConfig
		{
			get { return _chatConfig; }
		}

		/// <summary>
		/// Runs once, before the class is first used, and hooks the three Service handlers, so
		/// polls are handled only after some ChatService member has been touched.
		/// </summary>
		static ChatService()
		{
			Service.Instance.OnRequestComplete += new Action<ListenRequest>(Instance_OnRequestComplete);
			Service.Instance.OnEventPublished += new Action<Event>(Instance_OnEventPublished);
			Service.Instance.OnRequestReceived += new Action<ListenRequest>(Instance_OnRequestReceived);
			_chatConfig = new MangoChatConfig();
			_r = new Random();
		}
		/// <summary>
		/// Has an empty body; calling it is enough to run the static constructor and so attach the
		/// handlers.
		/// </summary>
		public static void Start()
		{

		}
		/// <summary>
		/// Runs when a poll arrives: it validates the session and settles from which event time the
		/// client resumes.
		/// </summary>
		static void Instance_OnRequestReceived(ListenRequest req)
		{
			WebListenRequest webRequest = req as WebListenRequest;
			if (webRequest == null) return;
			

			SessionCookie sessionCookie = ChatService.GetSessionCookie(webRequest.Context);
			// A value of "0" in query field i sets ForceFlush, one of the conditions under which
			// OnRequestComplete refreshes the cookie and attaches contacts.
			if (webRequest.Context.Request["i"] == "0")
			{
				req.ForceFlush = true;
			}
			// Activity time is stored before the session check, so even rejected polls keep the
			// client counted online by IsUserOnline.
			Service.Instance.Set(webRequest.ClientId + "-ActivityTime", DateTime.Now.Ticks.ToString());

			// A missing or unsigned cookie, or one for another user, yields SessionInvalid;
			// OnRequestComplete returns early on that flag.
			if (sessionCookie == null || sessionCookie.SessionUser.UserId != req.ClientId)
			{
				req.Response.Add("SessionInvalid", true);
				return;
			}

			// A missing session timestamp means the store has no state for this user, so the
			// session is rebuilt from the cookie's user while the UI cookies are kept.
			if (ChatService.GetSessionTimestamp(req.ClientId) == 0)
			{
				ChatService.StartUserSession(webRequest.Context, sessionCookie.SessionUser, false);
			}
			
			// MaxTimestamp zero means the client gave no resume point; a cookie value other than
			// -1 reuses the point already chosen in this session.
			if (Convert.ToInt64(webRequest.MaxTimestamp) == 0)
			{
				if (sessionCookie.StartAfterTimestamp != "-1")
				{
					webRequest.MaxTimestamp = sessionCookie.StartAfterTimestamp;
				}
				else
				{
					// Otherwise the client resumes from the earlier of the last time sent and the
					// session start: sent 500 with start 300 gives 300, sent 200 with start 300
					// gives 200, and nothing sent gives the start. The choice is saved in the
					// cookie for later polls.
					long maxTimestampSent = GetMaxTimestampSent(webRequest.ClientId);
					if (maxTimestampSent <= 0 || sessionCookie.SessionStartTime.Ticks < maxTimestampSent)
					{
						maxTimestampSent = sessionCookie.SessionStartTime.Ticks;
					}

					webRequest.MaxTimestamp = maxTimestampSent.ToString();
					sessionCookie.StartAfterTimestamp = maxTimestampSent.ToString();
					SetSessionCookie(webRequest.Context, sessionCookie);
				}
			}

			// Counts polls in the cookie; a missing value converts to 0, so the first poll stores
			// "1".
			sessionCookie.PersistentRequestId = (Convert.ToInt64(sessionCookie.PersistentRequestId) + 1).ToString();
			SetSessionCookie(webRequest.Context, sessionCookie);
		}
		

		/// <summary>
		/// Stores the last event time, in ticks, delivered to a user; OnRequestReceived reads it
		/// back to choose a resume point, and it reads as 0 when none is stored.
		/// </summary>
		private static void SetMaxTimestampSent(string userId, long timestamp)
		{
			Service.Instance.Set("LastTimestampSent-" + userId, timestamp.ToString());
		}

		private static long GetMaxTimestampSent(string userId)
		{
			string dateString = Service.Instance.Get("LastTimestampSent-" + userId);
			if (string.IsNullOrEmpty(dateString)) return 0;
		
			return Convert.ToInt64(dateString);
		}

		/// <summary>
		/// Online means a poll within MaxActivityInterval: with the default 20000 ms, a last poll
		/// 25 seconds ago counts as offline, and a user never seen is offline.
		/// </summary>
		public static bool IsUserOnline(string userId)
		{
			string lastTimestamp = Service.Instance.Get(userId + "-ActivityTime");
			if (lastTimestamp == null) return false;

			DateTime time = new DateTime(long.Parse(lastTimestamp));
			if (DateTime.Now.Subtract(time).TotalMilliseconds > MaxActivityInterval)
			{
				return false;
			}
			return true;

		}
		/// <summary>
		/// The status is stored as its integer, and the session timestamp is bumped so open
		/// sessions reload the status into their cookie on the next flush.
		/// </summary>
		public static void SetUserCustomStatus(string userId, CustomStatuses status)
		{
			Service.Instance.Set(userId + "-Status", ((int)status).ToString());
			UpdateSessionTimestamp(userId);
		}

		/// <summary>
		/// Returns NA (0) when no status has been stored.
		/// </summary>
		public static CustomStatuses GetUserCustomStatus(string userId)
		{
			string status = Service.Instance.Get(userId + "-Status");
			if (status != null)
			{
				return (CustomStatuses)Convert.ToInt32(status);
			}
			return CustomStatuses.NA;
		}

		

		/// <summary>
		/// The session timestamp is a change stamp: SetUserInfo and SetUserCustomStatus bump it,
		/// and OnRequestComplete reloads the cookie when it differs from LastUpdateTimestamp. It
		/// reads as 0 when none is stored.
		/// </summary>
		static long UpdateSessionTimestamp(string userId)
		{
			long ticks = DateTime.Now.Ticks;
			Service.Instance.Set(userId + "-SessionTS", ticks.ToString());
			return ticks;
		}

		static long GetSessionTimestamp(string userId)
		{
			string ts = Service.Instance.Get(userId + "-SessionTS");
			if (ts == null) return 0;
			return Convert.ToInt64(ts);
		}
		

		/// <summary>
		/// Caches the user as JSON under its id and bumps the session timestamp.
		/// </summary>
		public static void SetUserInfo(User userInfo)
		{
			Service.Instance.Set(userInfo.UserId + "-UserInfo", JsonConvert.SerializeObject(userInfo));
			UpdateSessionTimestamp(userInfo.UserId);
		}
		/// <summary>
		/// Reads the cached info; if it is absent, asks OnUserInfoRequired and caches what the
		/// handler returns. Returns null when neither yields a user.
		/// </summary>
		private static User GetUserInfo(string userId)
		{
			string userInfoString = Service.Instance.Get(userId + "-UserInfo");
			User userInfo = null;
			if (userInfoString != null) userInfo = JsonConvert.DeserializeObject<User>(userInfoString);
			if (userInfo == null && OnUserInfoRequired != null)
			{
				OnUserInfoRequiredEventArgs userInfoArgs = new OnUserInfoRequiredEventArgs(userId);
				OnUserInfoRequired.Invoke(userInfoArgs);
				userInfo = userInfoArgs.User;
				if (userInfo != null) SetUserInfo(userInfo);
			}
			return userInfo;
		}

		
		/// <summary>
		/// Routes every published event by channel; the three cases are exclusive and checked in
		/// order.
		/// </summary>
		static void Instance_OnEventPublished(Event message)
		{
			// A message this service published to someone's Incoming channel is copied to the
			// sender's Outgoing channel, which the sender is subscribed to at session start.
			if (message.Channel.StartsWith("Incoming-")
				&& !string.IsNullOrEmpty(message.PublisherId)
				&& message.Service == ServiceName)
			{
				Service.Instance.PublishMessage(new Event()
				{
					Channel = "Outgoing-" + message.PublisherId,
					ExtraInfo = message.ExtraInfo,
					PublisherId = message.PublisherId,
					Tag = message.Tag,
					Time = message.Time,
					Service = message.Service
				});
			}
			else
				if (message.Channel.ToLower() == ServiceName.ToLower())
				{
					// Control payloads: SST carries a status integer, NGR a comma-separated list
					// of user ids, and GAD and GRM carry "groupId,userId" in that order.
					switch (message.Tag)
					{
						case SetStatusMessageTag:
							CustomStatuses newStatus = (CustomStatuses)Convert.ToInt32(message.ExtraInfo);
							ChatService.SetUserCustomStatus(message.PublisherId, newStatus);
							break;
						case NewGroupMessageTag:
							List<string> usersInGroup = message.ExtraInfo.Split(',').ToList();
							CreateChatGroup(usersInGroup);
							break;
						case GroupMemberAddedTag:
						{
							string[] groupAddition = message.ExtraInfo.Split(',');
							AddUserToGroup(groupAddition[0], groupAddition[1]);
						}
							break;
						case GroupMemberRemovedTag:
						{
							string[] groupRemoval = message.ExtraInfo.Split(',');
							RemoveUserFromGroup(groupRemoval[0], groupRemoval[1]);
						}
							break;
					}
				}
				else
					if (message.Channel.StartsWith("Group-"))
					{
						// A Group- channel fans out to each member's Incoming channel; the copies
						// get a null publisher, so the first branch does not echo them to an
						// Outgoing channel.
						string groupId = message.Channel.Replace("Group-", "");

						GroupInfo groupInfo = JsonConvert.DeserializeObject<GroupInfo>(Service.Instance.Get("GroupInfo-" + groupId));
						if (groupInfo == null) return;
						foreach (string memberId in groupInfo.MemberUserIds)
						{
							Event copy = new Event();
							copy.Channel = "Incoming-" + memberId;
							copy.ExtraInfo = message.ExtraInfo;
							copy.PublisherId = null;
							copy.Service = ServiceName;
							copy.Tag = message.Tag;
							copy.Time = message.Time;
							Service.Instance.PublishMessage(copy);
						}
					}
		}

		/// <summary>
		/// Shared generator used by Decide.
		/// </summary>
		static Random _r;
		/// <summary>
		/// Draws dr from 1 to 9, since Next's upper bound is exclusive, and returns true when dr is
		/// at most bias; bias 5 succeeds for 5 of the 9 values.
		/// </summary>
		private static bool Decide(int bias, out int dr)
		{
			dr = _r.Next(1, 10);

			return dr <= bias;
		}
		/// <summary>
		/// Runs when a poll is about to be answered: it filters the events and may add a notice
		/// event. When the response is flushed, it also refreshes the cookie, attaches contacts and
		/// records the newest time sent.
		/// </summary>
		static void Instance_OnRequestComplete(ListenRequest req)
		{
			// Stays -1 when the poll returned no events.
			long lastEventTimestamp = -1;
			if (req.Response.ContainsKey("SessionInvalid"))
			{
				return;
			}

			WebListenRequest webRequest = req as WebListenRequest;
			if (webRequest == null) return;
			
			SessionCookie sessionCookie = ChatService.GetSessionCookie(webRequest.Context);
			string reqIndex = webRequest.Context.Request["i"];

			
			if (req.Response.ContainsKey("Events") && req.Response["Events"] != null)
			{
				List<Event> incomingMessages = req.Response["Events"] as List<Event>;
				if (incomingMessages != null)
				{
					// Taken before filtering, so events removed below still move the stored resume
					// point past them.
					lastEventTimestamp = incomingMessages.Count > 0 ? incomingMessages.Max(e => e.Time.Ticks) : -1;

					// On a page's first poll, typing events from this service are dropped, as are
					// GAD events for groups the client is not a member of.
					if (reqIndex == "0")
					{
						incomingMessages = incomingMessages.Where(e => e.Tag != TypingMessageTag || e.Service != ServiceName).ToList();
						incomingMessages.RemoveAll(e => e.Tag == GroupMemberAddedTag && !IsGroupMember(webRequest.ClientId, GetGroupId(e.ExtraInfo)));
						// If the cookie counts no polls and every event came from the client
						// itself, nothing is returned.
						if (sessionCookie.PersistentRequestId == "0")
						{
							var uniquePublisherIds = incomingMessages.Select(e => e.PublisherId).Distinct();
							if (uniquePublisherIds.Count() == 1 && uniquePublisherIds.FirstOrDefault() == req.ClientId)
							{
								incomingMessages.Clear();
							}
						}
						req.Response["Events"] = incomingMessages;
					}
					else
					{
						// On later polls, the client's own events from this service are removed.
						incomingMessages = incomingMessages.Where(e => e.PublisherId != req.ClientId || e.Service != ServiceName).ToList();
						req.Response["Events"] = incomingMessages;
					}
					int dr = 0;
					// A notice event is appended at most once per 10 minutes per client, tracked
					// by a cache entry, and then only on a 5-in-9 draw. While the entry exists,
					// Decide is skipped and dr stays 0.
					if (HttpRuntime.Cache["TrialEvent-" + req.ClientId] == null && Decide(5, out dr))
					{
						Event trialEvent = new Event()
						{
							Channel = "Incoming-" + req.ClientId,
							PublisherId = "MangoChat",
							Service = ServiceName,
							Tag = "CHT",
							Time = DateTime.Now
						};
						SessionCookie session = ChatService.GetSessionCookie(webRequest.Context);

						var messageinfo = new
						{
							ToUserName = "MangoChat",
							FromUserName = "MangoChat",
							UserId = webRequest.ClientId,
							Username = session.SessionUser.Username,
							Message = "You are using a trial version of MangoChat. This message doesn't appear in the full version."
						};

						trialEvent.ExtraInfo = JsonConvert.SerializeObject(messageinfo);
						incomingMessages.Add(trialEvent);
						req.Response["Events"] = incomingMessages;
						HttpRuntime.Cache.Insert("TrialEvent-" + req.ClientId, true, null, DateTime.Now.AddMinutes(10), System.Web.Caching.Cache.NoSlidingExpiration);

					}
					// DR carries the draw, or 0 when no draw was made.
					if (req.Response.ContainsKey("DR"))
					{
						req.Response["DR"] = dr;
					}
					else
					{
						req.Response.Add("DR", dr);
					}
				}
			}
			else
			{
				// With no event list, the same notice logic applies, but the notice becomes the
				// whole Events list.
				int dr = 0;
				if (HttpRuntime.Cache["TrialEvent-" + req.ClientId] == null && Decide(5, out dr))
				{
					Event trialEvent = new Event()
					{
						Channel = "Incoming-" + req.ClientId,
						PublisherId = "MangoChat",
						Service = ServiceName,
						Tag = "CHT",
						Time = DateTime.Now
					};
					SessionCookie session = ChatService.GetSessionCookie(webRequest.Context);
					var messageinfo = new
					{
						ToUserName = "MangoChat",
						FromUserName = "MangoChat",
						UserId = webRequest.ClientId,
						Username = session.SessionUser.Username,
						Message = "You are using a trial version of MangoChat. This message doesn't appear in the full version."
					};
					trialEvent.ExtraInfo = JsonConvert.SerializeObject(messageinfo);
					req.Response["Events"] = new List<Event>() { trialEvent };
					HttpRuntime.Cache.Insert("TrialEvent-" + req.ClientId, true, null, DateTime.Now.AddMinutes(10), System.Web.Caching.Cache.NoSlidingExpiration);
				}

				if (req.Response.ContainsKey("DR"))
				{
					req.Response["DR"] = dr;
				}
				else
				{
					req.Response.Add("DR", dr);
				}

			}

			// The cookie refresh, contacts and stored resume point are handled only when the
			// response is actually sent.
			if (req.IsCompleted || req.IsTimedOut || req.ForceFlush)
			{
				long lastTimestamp = GetSessionTimestamp(req.ClientId);
				// A differing stamp means info or status changed since the cookie was written, so
				// both are reloaded from the store.
				if (sessionCookie.LastUpdateTimestamp != lastTimestamp.ToString())
				{
					User user = GetUserInfo(req.ClientId);
					if (user != null) sessionCookie.SessionUser = user;

					CustomStatuses userStatus = GetUserCustomStatus(req.ClientId);
					sessionCookie.Status = userStatus;

					sessionCookie.LastUpdateTimestamp = lastTimestamp.ToString();
					SetSessionCookie(webRequest.Context, sessionCookie);
				}

				OnContactsRequiredEventArgs contactsArg = new OnContactsRequiredEventArgs();
				contactsArg.User = sessionCookie.SessionUser;

				// Without a handler, every stored client id with known info, except the caller,
				// becomes a contact.
				if (OnContactsRequired != null)
				{
					OnContactsRequired.Invoke(contactsArg);
				}
				else
				{
					var userIds = Service.Instance.Storage.GetAllClientIds();
					foreach (string userId in userIds)
					{
						User user = GetUserInfo(userId);
						if (user != null && user.UserId != req.ClientId)
						{
							Contact contact = new Contact()
							{
								ImageUrl = user.ImageUrl,
								UserId = user.UserId,
								Username = user.Username
							};
							contactsArg.Contacts.Add(contact);
						}
					}
				}

				// Contacts polling within MaxActivityInterval show their stored status, with NA
				// shown as AppearOffline; all other contacts show AppearOffline.
				if (contactsArg.Contacts != null)
				{
					foreach (Contact contact in contactsArg.Contacts)
					{
						CustomStatuses status = CustomStatuses.AppearOffline;

						if (IsUserOnline(contact.UserId))
						{
							status = ChatService.GetUserCustomStatus(contact.UserId);
							status = status == CustomStatuses.NA ? CustomStatuses.AppearOffline : status;
						}
						contact.Status = status;
					}
					req.Response.Add("Contacts", contactsArg.Contacts);
				}

				if (req.Response.ContainsKey("Events") && req.Response["Events"] != null)
				{
					List<Event> incomingMessages = req.Response["Events"] as List<Event>;
					if (incomingMessages != null && incomingMessages.Count > 0)
					{
						// When the poll brought no events, this falls back to the final list's
						// newest time, for example when only the notice event was added.
						lastEventTimestamp = (lastEventTimestamp == -1) ? incomingMessages.Max(e => e.Time).Ticks : lastEventTimestamp;
						if (lastEventTimestamp > -1)
						{
							SetMaxTimestampSent(req.ClientId, lastEventTimestamp);
						}
					}
				}
			}
		}


		/// <summary>
		/// Returns false when the group's JSON deserializes to null.
		/// </summary>
		private static bool IsGroupMember(string userId, string groupId)
		{
			string groupInfoString = Service.Instance.Get("GroupInfo-" + groupId);
			GroupInfo groupInfo = JsonConvert.DeserializeObject<GroupInfo>(groupInfoString);
			if (groupInfo == null) return false;
			return groupInfo.MemberUserIds.Contains(userId);
		}
		/// <summary>
		/// Reads only the GroupId property from an event's JSON ExtraInfo.
		/// </summary>
		private static string GetGroupId(string msgInfo)
		{
			var groupEventInfo = new
			{
				GroupId = String.Empty
			};

			var eventInfo = JsonConvert.DeserializeAnonymousType(msgInfo, groupEventInfo);

			return eventInfo.GroupId;
		}

		/// <summary>
		/// Items is checked first, so a cookie written earlier in this request is seen. A request
		/// cookie is accepted only when its signature matches; the method returns null when the
		/// cookie is absent or unsigned.
		/// </summary>
		public static SessionCookie GetSessionCookie(HttpContext context)
		{
			string name = MangoChatSessionCookie;
			if (context.Items[name] != null)
			{
				return (SessionCookie)context.Items[name];
			}

			if (context.Request.Cookies[name] != null)
			{
				string value = HttpUtility.UrlDecode(context.Request.Cookies[name].Value);
				if (!IsSigned(context, value)) return null;
				return JsonConvert.DeserializeObject<SessionCookie>(value);
			}
			return null;
		}

		/// <summary>
		/// The signature cookie holds the session cookie's value protected with the machine key, so
		/// a session cookie the client changed or made up is refused.
		/// </summary>
		private static bool IsSigned(HttpContext context, string value)
		{
			HttpCookie signature = context.Request.Cookies[SessionSignatureCookie];
			// Any failure while decoding or unprotecting the signature counts as unsigned.
			try
			{
				return signature != null && value == Encoding.UTF8.GetString(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(signature.Value), MangoChatSessionCookie));
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Updates the per-request copy, replaces any response cookie of that name, and writes the
		/// URL-encoded JSON for one year. The signature protects the unencoded JSON with the same
		/// purpose string that IsSigned passes to Unprotect, so the two must change together.
		/// </summary>
		private static void SetSessionCookie(HttpContext context, SessionCookie sessionCookie)
		{
			context.Items[MangoChatSessionCookie] = sessionCookie;

			HttpCookie cookie = context.Response.Cookies[MangoChatSessionCookie];
			if (cookie != null)
			{
				context.Response.Cookies.Remove(MangoChatSessionCookie);
			}
			cookie = new HttpCookie(MangoChatSessionCookie);
			cookie.Expires = DateTime.Now.AddYears(1);
			string value = JsonConvert.SerializeObject(sessionCookie);
			cookie.Value = HttpUtility.UrlEncode(value);
			context.Response.Cookies.Add(cookie);

			HttpCookie signature = new HttpCookie(SessionSignatureCookie, HttpServerUtility.UrlTokenEncode(MachineKey.Protect(Encoding.UTF8.GetBytes(value), MangoChatSessionCookie)));
			signature.Expires = cookie.Expires;
			context.Response.Cookies.Set(signature);
		}


		/// <summary>
		/// Deletion works by sending an empty cookie that expired a year ago; the per-request copy
		/// is dropped too.
		/// </summary>
		private static void RemoveCookie(HttpContext context, string cookieName)
		{
			if (context.Items.Contains(cookieName))
			{
				context.Items.Remove(cookieName);
			}


			HttpCookie cookie = context.Response.Cookies[cookieName];
			if (cookie != null)
			{
				context.Response.Cookies.Remove(cookieName);
			}
			cookie = new HttpCookie(cookieName);
			cookie.Expires = DateTime.Now.AddYears(-1);

			context.Response.Cookies.Add(cookie);
		}

		

		private static void RemoveSessionCookies(HttpContext context)
		{
			RemoveCookie(context, MangoChatSessionCookie);
			RemoveCookie(context, SessionSignatureCookie);
			RemoveCookie(context, DialogStatesCookie);
			RemoveCookie(context, ContactGroupStateCookie);
		}
		/// <summary>
		/// The public entry also clears the dialog-state and contact-group-state cookies.
		/// </summary>
		public static void StartUserSession(HttpContext context, User user)
		{
			StartUserSession(context, user, true);
		}
		/// <summary>
		/// Stamps the session, stores the user, and sets a missing status to Available. It then
		/// writes a fresh cookie and subscribes the user to their Incoming and Outgoing channels.
		/// </summary>
		private static void StartUserSession(HttpContext context, User user, bool removeUIState)
		{
			if (context == null) throw new ArgumentNullException("context");
			if (user == null) throw new ArgumentNullException("user");

			if (removeUIState)
			{
				RemoveCookie(context, DialogStatesCookie);
				RemoveCookie(context, ContactGroupStateCookie);
			}


			long ticks = UpdateSessionTimestamp(user.UserId);

			ChatService.SetUserInfo(user);
			CustomStatuses status = ChatService.GetUserCustomStatus(user.UserId);
			if (status == CustomStatuses.NA)
			{
				status = CustomStatuses.Available;
				ChatService.SetUserCustomStatus(user.UserId, status);
			}

			// StartAfterTimestamp "-1" makes the first poll compute its resume point in
			// OnRequestReceived.
			SetSessionCookie(context, new SessionCookie()
			{
				SessionStartTime = DateTime.Now,
				SessionUser = user,
				LastUpdateTimestamp = ticks.ToString(),
				StartAfterTimestamp = "-1",
				Status = status
			});


			EnsureSubscription(user, "Incoming-" + user.UserId);
			EnsureSubscription(user, "Outgoing-" + user.UserId);
		}


		/// <summary>
		/// Subscribes only when the user is not already listed, so repeated session starts add no
		/// duplicates.
		/// </summary>
		private static void EnsureSubscription(User user, string channelName)
		{
			var subscriptions = Service.Instance.GetChannelSubscriptions(channelName);
			if (subscriptions == null || !subscriptions.Contains(user.UserId))
			{
				Service.Instance.Subscribe(user.UserId, channelName);
			}
		}

		/// <summary>
		/// Only the cookies are removed; stored info, status and subscriptions stay in place.
		/// </summary>
		public static void StopUserSession(HttpContext context)
		{
			if (context == null) throw new ArgumentNullException("context");
			RemoveSessionCookies(context);
		}

		/// <summary>
		/// Needs at least three users, otherwise returns null. Each AddUserToGroup call notifies
		/// the members added so far, so three users produce 1 + 2 + 3 = 6 events.
		/// </summary>
		public static string CreateChatGroup(List<string> userIds)
		{
			if (userIds.Count < 3) return null;
			string groupId = "GRP-" + Guid.NewGuid().ToString();
			GroupInfo groupInfo = new GroupInfo();

			Service.Instance.Set("GroupInfo-" + groupId, JsonConvert.SerializeObject(groupInfo));
			foreach (string userId in userIds)
			{
				AddUserToGroup(groupId, userId);
			}
			return groupId;
		}

		/// <summary>
		/// The removed user is taken out before the loop, so only the remaining members receive the
		/// GAN event; a user who was not in the group is still announced.
		/// </summary>
		public static void RemoveUserFromGroup(string groupId, string userId)
		{
			string groupInfoString = Service.Instance.Get("GroupInfo-" + groupId);
			GroupInfo groupInfo = JsonConvert.DeserializeObject<GroupInfo>(groupInfoString);
			if (groupInfo.MemberUserIds == null) groupInfo.MemberUserIds = new List<string>();
			if (groupInfo.MemberUserIds.Contains(userId))
			{
				groupInfo.MemberUserIds.Remove(userId);
			}
			Service.Instance.Set("GroupInfo-" + groupId, JsonConvert.SerializeObject(groupInfo));
			var memberNames = groupInfo.MemberUserIds.Select(i => GetUserInfo(i)).Where(u => u != null).Select(u => u.Username).ToArray();
			string memberUsernames = string.Join(", ", memberNames);

			foreach (string memberId in groupInfo.MemberUserIds)
			{
				Event removeEvent = new Event();
				removeEvent.Channel = "Incoming-" + memberId;
				removeEvent.PublisherId = "GRP-" + groupId;
				removeEvent.Service = ServiceName;
				removeEvent.Tag = "GAN";
				removeEvent.Time = DateTime.Now;
				var eventInfo = new Dictionary<string, string>();

				User userInfo = GetUserInfo(userId);
				eventInfo.Add("GroupId", groupId);
				eventInfo.Add("RemovedUserId", userId);
				eventInfo.Add("RemovedUsername", userInfo == null ? userId : userInfo.Username);
				eventInfo.Add("MemberUsernames", memberUsernames);

				removeEvent.ExtraInfo = JsonConvert.SerializeObject(eventInfo);

				Service.Instance.PublishMessage(removeEvent);
			}

		}

		/// <summary>
		/// Adding an existing member changes nothing but still notifies every member, the added one
		/// included; MemberUsernames lists only members whose info can be found.
		/// </summary>
		public static void AddUserToGroup(string groupId, string userId)
		{
			string groupInfoString = Service.Instance.Get("GroupInfo-" + groupId);
			GroupInfo groupInfo = JsonConvert.DeserializeObject<GroupInfo>(groupInfoString);
			if (groupInfo.MemberUserIds == null) groupInfo.MemberUserIds = new List<string>();
			if (!groupInfo.MemberUserIds.Contains(userId))
			{
				groupInfo.MemberUserIds.Add(userId);
			}

			Service.Instance.Set("GroupInfo-" + groupId, JsonConvert.SerializeObject(groupInfo));
			var memberNames = groupInfo.MemberUserIds.Select(i => GetUserInfo(i)).Where(u => u != null).Select(u => u.Username).ToArray();
			string memberUsernames = string.Join(", ", memberNames);

			foreach (string memberId in groupInfo.MemberUserIds)
			{
				Event addEvent = new Event();
				addEvent.Channel = "Incoming-" + memberId;
				addEvent.PublisherId = "GRP-" + groupId;
				addEvent.Service = ServiceName;
				addEvent.Tag = "GAN";
				addEvent.Time = DateTime.Now;
				var eventInfo = new Dictionary<string, string>();

				User userInfo = GetUserInfo(userId);
				eventInfo.Add("GroupId", groupId);
				eventInfo.Add("AddedUserId", userId);
				eventInfo.Add("AddedUsername", userInfo == null ? userId : userInfo.Username);
				eventInfo.Add("MemberUsernames", memberUsernames);

				addEvent.ExtraInfo = JsonConvert.SerializeObject(eventInfo);

				Service.Instance.PublishMessage(addEvent);
			}
		}
	}
}
