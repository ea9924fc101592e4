using System;

namespace Tools
{
    /// <summary>
    /// Thrown when an item lacks the attribute that was asked for.
    /// </summary>
    public class AttributeMissingException : ApplicationException
    {
        public AttributeMissingException(string message) : base(message) { }
    }
}
