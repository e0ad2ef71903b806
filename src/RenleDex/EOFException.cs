/*
 * A memberless exception type that callers can catch apart from other exceptions.
 */
using System;

namespace RenleDex
{
    public class EOFException : Exception { }
}
