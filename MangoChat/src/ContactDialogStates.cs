/*
 * Enumerates the contact dialog's two states, maximized and minimized, numbered from one.
 */
namespace MangoChat
{
	public enum ContactDialogStates
	{
		Maximized = 1,
		Minimized = 2
	}
}
