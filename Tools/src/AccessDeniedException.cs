using System;

namespace Tools
{
    /// <summary>
    /// Thrown when the access level of the session does not allow the request; the message is the parameter's name.
    /// </summary>
    public class AccessDeniedException : ApplicationException
    {
        public AccessDeniedException(string message) : base(message) { }
    }
}
