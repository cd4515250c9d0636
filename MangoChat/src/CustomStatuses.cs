/*
 * Enumerates user statuses stored as integers; NA, zero, stands for no stored status.
 */
namespace MangoChat
{
	public enum CustomStatuses
	{
		NA = 0,
		Available = 1,
		Away = 2,
		Busy = 3,
		AppearOffline = 4
	}
}
