using System;
using MangoService;

namespace MangoChat
{
    /// <summary>
    /// Represents the contents of the MangoChat session cookie on the client.
    /// This contains the UserId, Username and image url of the logged in user
    /// as well as meta data about the active MangoChat session.
    /// </summary>
    public class SessionCookie
    {
        /// <summary>
        /// Represents the MangoChat user
        /// </summary>
        public User SessionUser { get; set; }

        /// <summary>
        /// The time the session was started
        /// </summary>
        public DateTime SessionStartTime { get; set; }

        /// <summary>
        /// Client will only request listed participants at or after this timestamp 
        /// </summary>
        public string StartAfterTimestamp { get; set; }

        /// <summary>
        /// The current status of the user
        /// </summary>
        public CustomStatuses Status { get; set; }

        /// <summary>
        /// Time when last message in participant request was sent. 
        /// Client will only request listed participants after this timestamp. 
        /// Only applicable when there are no new participants listed.
        /// </summary>
        public string LastUpdateTimestamp { get; set; }

        /// <summary>
        /// Unique GUID used by clients to poll MangoService using long-running connections.
        /// </summary>
        /// <value>Example: "876f458e-8450-487b-921d-7bc534d87893-1-100"</value>
        public string PersistentRequestId { get; set; }

        /// <summary>
        /// New sessions start as Available. The "-1" values mean no timestamp or request id has
        /// been assigned yet.
        /// </summary>
        public SessionCookie()
        {
            Status = CustomStatuses.Available;
            // Local time, not UTC.
            SessionStartTime = DateTime.Now;
            // Local-time ticks (100-nanosecond units) stored as a decimal string, not as a
            // DateTime.
            LastUpdateTimestamp = DateTime.Now.Ticks.ToString();
            StartAfterTimestamp = "-1";
            PersistentRequestId = "-1";
        }
    }
}
