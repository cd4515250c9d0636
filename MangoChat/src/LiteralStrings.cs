using System;

namespace MangoChat
{
    /// <summary>
    /// Contains a list of strings available to the user when customizing
    /// the visual presentation of MangoChat
    /// </summary>
    public class LiteralStrings
    {

        /// <summary>
        /// String used when displaying Contacts window
        /// </summary>
        public string Contacts { get; set; }

        /// <summary>
        /// String used for Available status
        /// </summary>
        public string Available { get; set; }

        /// <summary>
        /// String used for Busy status
        /// </summary>
        public string Busy { get; set; }

        /// <summary>
        /// String used for Offline status
        /// </summary>
        public string Offline { get; set; }

        /// <summary>
        /// String used for Appear Offline option in status dropdown
        /// </summary>
        public string AppearOffline { get; set; }

        /// <summary>
        /// String used for "No online users" indicator
        /// </summary>
        public string NoOnlineUsers { get; set; }

        /// <summary>
        /// String used for displaying Ungrouped contacts group
        /// </summary>
        public string Ungrouped { get; set; }

        /// <summary>
        /// String used for displaying Minimize button title
        /// </summary>
        public string Minimize { get; set; }

        /// <summary>
        /// String used for displaying Maximize button title
        /// </summary>
        public string Maximize { get; set; }

        /// <summary>
        /// String used for displaying Close button title
        /// </summary>
        public string Close { get; set; }

        /// <summary>
        /// String used when showing typing brag
        /// </summary>
        public string UserIsTyping { get; set; }

        /// <summary>
        /// String used to indicate unread messages from user(s)
        /// </summary>
        public string NewMessagesFrom { get; set; }

        public string AddContact { get; set; }

        /// <summary>
        /// String used after user's initiate an active chat
        /// </summary>
        public string ChatStartAnnouncement { get; set; }

        /// <summary>
        /// String used after user's initiate an group chat
        /// </summary>
        public string GroupStartAnnouncement { get; set; }

        /// <summary>
        /// String used after user joins in a group
        /// </summary>
        public string GroupMemberJoined { get; set; }

        /// <summary>
        /// String used after user leaves a group
        /// </summary>
        public string GroupMemberLeft { get; set; }

        /// <summary>
        /// These are English defaults that can be replaced one by one. Text in braces is a
        /// placeholder that stays in the string unchanged here, so a translation must keep it with
        /// the same spelling and braces.
        /// </summary>
        public LiteralStrings()
        {
            Contacts = "Contacts";
            Available = "Available";
            Busy = "Busy";
            Offline = "Offline";
            AppearOffline = "Appear Offline";
            NoOnlineUsers = "No online users";
            Ungrouped = "Ungrouped";
            Minimize = "Minimize";
            Maximize = "Maximize";
            Close = "Close";
            // "{Username}" stands for one user's name, e.g. "Ann is typing...".
            UserIsTyping = "{Username} is typing...";
            // This uses the plural "{Usernames}", a different placeholder from "{Username}", so
            // the two names are not interchangeable.
            NewMessagesFrom = "New Messages From: {Usernames}";
            AddContact = "Add Contact";
            ChatStartAnnouncement = "You can drag and drop another contact on this window to start a group chat.";
            GroupStartAnnouncement = "This is a group conversation. You can add more contacts by dragging them here.";
            // Joined and left messages use the same "{Username}" placeholder as the typing notice.
            GroupMemberJoined = "{Username} has joined";
            GroupMemberLeft = "{Username} has left";
        }
    }
}
