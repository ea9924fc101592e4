using System;

namespace Tools
{
    /// <summary>
    /// Thrown when a function of an expression gets fewer arguments than it takes; the message is the function.
    /// </summary>
    public class TooFewArgumentsException : ApplicationException
    {
        public TooFewArgumentsException(string message) : base(message) { }
    }
}
