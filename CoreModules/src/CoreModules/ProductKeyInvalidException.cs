using System;

namespace CoreModules
{
    /// <summary>
    /// Thrown when the product key stored for a unit type is not valid; the message is the unit type.
    /// </summary>
    public class ProductKeyInvalidException : ApplicationException
    {
        public ProductKeyInvalidException(string message) : base(message) { }
    }
}
