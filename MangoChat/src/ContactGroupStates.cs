/*
 * Enumerates whether a contact group is collapsed (zero) or expanded (one).
 */
namespace MangoChat
{
	public enum ContactGroupStates
	{
		Collapsed = 0,
		Expanded = 1
	}
}
