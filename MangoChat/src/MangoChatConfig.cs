namespace MangoChat
{
    /// <summary>
    /// Root of all widget settings. The constructor fills every section and flag, so Images,
    /// Literals and Stylesheets are never null unless a caller sets them that way.
    /// </summary>
    public class MangoChatConfig
    {
        /// <summary>
        /// MangoChat's image configuration options
        /// </summary>
        public ImageUrls Images { get; set; }

        /// <summary>
        /// MangoChat's literal string configuration options
        /// </summary>
        public LiteralStrings Literals { get; set; }

        /// <summary>
        /// MangoChat's stylesheet configuration options
        /// </summary>
        public StylesheetUrls Stylesheets { get; set; }


        /// <summary>
        /// Hide offline contacts. Overrides any user-specific cookie value saved by user
        /// </summary>
        public bool HideOfflineUsers { get; set; }

        /// <summary>
        /// Allow contact groups. Overrides any user-specific cookie value saved by user
        /// </summary>
        public bool GroupsEnabled { get; set; }

        /// <summary>
        /// Contact group initial expanded/collapsed state. Overrides any user-specific cookie value saved by user
        /// </summary>
        public ContactGroupStates DefaultContactGroupState { get; set; }

        /// <summary>
        /// Contacts window initial dialog state. Overrides any user-specific cookie value saved by user
        /// </summary>
        public ContactDialogStates DefaultContactsDialogState { get; set; }

        /// <summary>
        /// Chat window initial dialog state. Overrides any user-specific cookie value saved by user
        /// </summary>
        public ChatDialogStates DefaultChatDialogState { get; set; }

        /// <summary>
        /// Use sound for new messages if true
        /// </summary>
        public bool SoundNotificationEnabled { get; set; }

        /// <summary>
        /// Use Title notification for new messages if true
        /// </summary>
        public bool TitleNotificationEnabled { get; set; }

        /// <summary>
        /// URL (relative or fully qualified) to the notification sound file
        /// </summary>
        public string SoundNotificationUrl { get; set; }

        /// <summary>
        /// Path to SM2 files. Default value works if application is running under Web root. If application is under virtual directory, set to full path to "Sounds/" folder in MangoChat Package. 
        /// </summary>
        public string Sm2SwfPath { get; set; }

        /// <summary>
        /// Timestamp format displayed in each message header
        /// </summary>
        public string TimestampFormat { get; set; }

        /// <summary>
        /// Allow Right To Left languages 
        /// </summary>
        public bool RTLEnabled { get; set; }

        /// <summary>
        /// Show User Avatar
        /// </summary>
        public bool AvatarsEnabled { get; set; }

        /// <summary>
        /// Show Contact Windows
        /// </summary>
        public bool ContactsWindowVisible { get; set; }

        /// <summary>
        /// Show Windows Left aligned
        /// </summary>
        public bool LeftAlignWindows { get; set; }

        public bool IsTrial { get; set; }

        public bool GroupChatEnabled { get; set; }
        public bool GroupChatAvailable { get; set; }

        public MangoChatConfig()
        {
            // Each config gets its own section objects, so changing one instance's texts or links
            // does not affect another instance.
            Images = new ImageUrls();
            Literals = new LiteralStrings();
            Stylesheets = new StylesheetUrls();

            HideOfflineUsers = false;
            GroupsEnabled = false;
            DefaultContactGroupState = ContactGroupStates.Collapsed;
            DefaultContactsDialogState = ContactDialogStates.Maximized;
            DefaultChatDialogState = ChatDialogStates.Maximized;
            SoundNotificationEnabled = true;
            TitleNotificationEnabled = true;
            // The pattern is kept as a plain string and is not applied on the server.
            TimestampFormat = "h:mma";
            RTLEnabled = false;
            // t=3 makes the resource handler send audio/mpeg. Parameter order does not matter,
            // because "t" and "r" are both read by name.
            SoundNotificationUrl = "res.axd?t=3&r=MangoChat.Resources.Sounds.Major.mp3";
            // This is a prefix that ends in "r=MangoChat.Resources.Swf.", so appending a file name
            // completes the resource name. t=4 sends it as application/x-shockwave-flash.
            Sm2SwfPath = "res.axd?t=4&r=MangoChat.Resources.Swf.";
            AvatarsEnabled = true;
            ContactsWindowVisible = true;
            LeftAlignWindows = false;
            GroupChatEnabled = true;
            IsTrial = false;
            GroupChatAvailable = true;

            IsTrial = true;
        }
    }
}
