/*
 * Serializable event arguments pairing a parameter name with an access string;
 * ParameterData.FireHasAccess raises them, and returns false when a handler throws.
 */
using System;

namespace Tools
{
    /// <summary>
    /// Argument to event signifying a parameter access event
    /// </summary>
    [Serializable]
    public class ParameterAccessEventArgs : EventArgs
    {
        private string m_parameter;
        private string m_access;

        public ParameterAccessEventArgs(string parm, string access)
        {
            m_parameter = parm;
            m_access = access;
        }

        public string ParameterName { get { return m_parameter; } }
        public string ParameterAccess { get { return m_access; } }
    }
}
