/*
 * Defines an application exception that carries only a message.
 */
using System;

namespace MangoChat
{
	public class MangoChatException : ApplicationException
	{
		public MangoChatException(string message)
			: base(message)
		{
		}
	}
}
