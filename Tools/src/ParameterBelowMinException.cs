using System;

namespace Tools
{
    /// <summary>
    /// Thrown when a value is below the parameter's min; the message is the parameter's name.
    /// </summary>
    public class ParameterBelowMinException : ParameterOutOfRangeException
    {
        public ParameterBelowMinException(string parameterName, object value, object min)
            : base(parameterName, value)
        {
        }
    }
}
