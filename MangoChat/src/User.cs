namespace MangoChat
{
    /// <summary>
    /// Represents a MangoChat user
    /// </summary>
    public class User
    {
        /// <summary>
        /// The User ID
        /// </summary>
        /// <remarks>
        /// The UserID specified when logging into MangoChat is the same
        /// as the chat message recipient ID when clients send a chat message.
        /// </remarks>
        public string UserId { get; set; }

        /// <summary>
        /// The Username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// The URL of the User's avatar (OPTIONAL)
        /// </summary>
        /// <remarks>
        /// If this value is null, the default nophoto.jpg avatar will appear as the user's avatar.
        /// </remarks>
        public string ImageUrl { get; set; }
    }
}
