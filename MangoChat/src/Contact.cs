namespace MangoChat
{
    /// <summary>
    /// Represents a MangoChat contact. A MangoChat contact is a MangoChat
    /// user that the current user's participant response will list 
    /// when displaying online MangoChat users.
    /// </summary>
    public class Contact : User
    {
        /// <summary>
        /// The current status of the contact
        /// </summary>
        public CustomStatuses Status { get; set; }

        /// <summary>
        /// The contact group this contact is a part of.
        /// </summary>
        /// <remarks>
        /// If this property is set to null, the contact will appear in the "Ungrouped" section
        /// of the MangoChat contact window when contact groups are enabled.
        /// </remarks>
        public string ContactGroup { get; set; }

        /// <summary>
        /// Contacts default to NA rather than Available, so a contact whose status is never set is
        /// distinguishable from one reported online.
        /// </summary>
        public Contact()
        {
            Status = CustomStatuses.NA;
        }
    }
}
