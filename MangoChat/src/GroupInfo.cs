/*
 * Holds a group's id and member ids, stored as JSON per group.
 */
using System.Collections.Generic;

namespace MangoChat
{
	public class GroupInfo
	{
		public string GroupId
		{
			get;
			set;
		}
		public List<string> MemberUserIds
		{
			get;
			set;
		}
	}
}
