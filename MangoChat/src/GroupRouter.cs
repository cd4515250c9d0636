/*
 * Declares a public class with no members.
 */
namespace MangoChat
{
	public class GroupRouter
	{
	}
}
