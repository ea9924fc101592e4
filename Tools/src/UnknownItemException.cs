using System;

namespace Tools
{
    /// <summary>
    /// Thrown when a name does not lead to an item; the message is the part of the name not found.
    /// </summary>
    public class UnknownItemException : ApplicationException
    {
        public UnknownItemException() : base() { }
        public UnknownItemException(string message) : base(message) { }
    }
}
