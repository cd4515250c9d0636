/*
 * Enumerates a chat dialog's states: maximized, minimized or closed, numbered from one.
 */
namespace MangoChat
{
	public enum ChatDialogStates
	{
		Maximized = 1,
		Minimized = 2,
		Closed = 3
	}
}
