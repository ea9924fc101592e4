using System;

namespace Tools
{
    /// <summary>
    /// Argument to event signifying a parameter timeout event
    /// </summary>
    [Serializable]
    public class ParameterTimeoutEventArgs: EventArgs
    {
        /// <summary>
        /// The name is kept as given, null included.
        /// </summary>
        private string m_ParameterName;

        /// <summary>
        /// Constructor required the parameter that timeout
        /// </summary>
        /// <param name="parameterName"></param>
        public ParameterTimeoutEventArgs(string parameterName)
        {
            m_ParameterName = parameterName;
        }

        /// <summary>
        /// Name of the parameter that timed out
        /// </summary>
        public string Name
        {
            get
            {
                return m_ParameterName;
            }
        }
    }
}
