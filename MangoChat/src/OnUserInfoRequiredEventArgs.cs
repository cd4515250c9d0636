/*
 * Pairs a read-only user ID, fixed at construction, with a settable User object.
 */
namespace MangoChat
{
    public class OnUserInfoRequiredEventArgs
    {
        private string _userId;

        public string UserId
        {
            get { return _userId; }
        }

        public User User { get; set; }

        public OnUserInfoRequiredEventArgs(string userId)
        {
            _userId = userId;
        }
    }
}
