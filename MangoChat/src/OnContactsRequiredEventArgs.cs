using System.Collections.Generic;

namespace MangoChat
{
    /// <summary>
    /// Contains event data when the <see cref="ChatService.OnContactsRequired">OnContactsRequired</see> event is raised.
    /// </summary>
    public class OnContactsRequiredEventArgs
    {
        /// <summary>
        /// Created in the constructor and exposed without a setter: handlers add contacts to this
        /// list but cannot replace it, and it is never null.
        /// </summary>
        private List<Contact> _contacts;

        public User User { get; set; }

        public List<Contact> Contacts
        {
            get
            {
                return _contacts;
            }
        }

        public OnContactsRequiredEventArgs()
        {
            _contacts = new List<Contact>();
        }
    }
}
