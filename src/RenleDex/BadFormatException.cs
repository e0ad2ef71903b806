using System;

namespace RenleDex
{
	/// <summary>
	/// Indicates a file doesn't comply with the OpenCTM standard.
	/// </summary>
	public class BadFormatException : Exception
	{	/// <summary>
		/// Instantiates this exception with the specified message.
		/// </summary>
		public BadFormatException (string message) : base (message)
		{
		}
	}
}
