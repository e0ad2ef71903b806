/*
 * Defines an exception carrying only a message, passed to System.Exception.
 */
using System;

namespace RenleDex
{
	public class InvalidDataException : System.Exception
	{
		public InvalidDataException (string message) : base (message) {}

	}
}
