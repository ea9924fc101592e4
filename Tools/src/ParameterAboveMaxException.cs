using System;

namespace Tools
{
    /// <summary>
    /// Thrown when a value is above the parameter's max; the message is the parameter's name.
    /// </summary>
    public class ParameterAboveMaxException : ParameterOutOfRangeException
    {
        public ParameterAboveMaxException(string parameterName, object value, object max)
            : base(parameterName, value)
        {
        }
    }
}
