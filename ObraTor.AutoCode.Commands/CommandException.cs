using System;

namespace ObraTor.AutoCode.Commands
{
	/// <summary>
	/// Raised by a command when it cannot do its work at the current position, for example when no
	/// code element encloses the caret.
	/// </summary>
	public class CommandException : Exception
	{
		public CommandException(string message)
			: base(message)
		{
		}
	}
}
