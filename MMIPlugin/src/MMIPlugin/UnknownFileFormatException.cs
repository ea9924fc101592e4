/*
 * Exception type for a file whose format is not recognized, with the standard constructors
 * including the one used for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace MMIPlugin
{
    public class UnknownFileFormatException : ApplicationException
    {
        public UnknownFileFormatException() : base() { }
        public UnknownFileFormatException(string message) : base(message) { }
        public UnknownFileFormatException(string message, Exception inner)
            : base(message, inner)
        { }
        protected UnknownFileFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
