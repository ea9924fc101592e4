using System;

namespace CoreModules
{
    /// <summary>
    /// Thrown when no product key is stored for a unit type; the message is the unit type.
    /// </summary>
    public class ProductKeyMissingException : ApplicationException
    {
        public ProductKeyMissingException(string message) : base(message) { }
    }
}
