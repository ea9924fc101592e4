using System;

namespace Tools
{
    /// <summary>
    /// Thrown when a function of an expression gets more arguments than it takes; the message is the function.
    /// </summary>
    public class TooManyArgumentsException : ApplicationException
    {
        public TooManyArgumentsException(string message) : base(message) { }
    }
}
