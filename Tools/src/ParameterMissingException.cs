using System;

namespace Tools
{
    /// <summary>
    /// Thrown when the value of a parameter has not been read yet; the message is the parameter's name.
    /// </summary>
    public class ParameterMissingException : ApplicationException
    {
        public ParameterMissingException(string message) : base(message) { }
    }
}
