using System;

namespace Tools
{
    /// <summary>
    /// Thrown when a value is not one the parameter takes; the message is the parameter's name.
    /// </summary>
    public class ParameterOutOfRangeException : ApplicationException
    {
        private object m_value;

        public ParameterOutOfRangeException(string parameterName, object value)
            : base(parameterName)
        {
            m_value = value;
        }

        /// <summary>
        /// The value that was refused.
        /// </summary>
        public object Value
        {
            get { return m_value; }
        }
    }
}
