/*
 * Serializable event arguments holding a parameter name and the value being set, created by
 * ParameterData.FireSetValue.
 */
using System;

namespace Tools
{
    [Serializable]
    public class ParameterSetValueEventArgs: EventArgs
    {
        private string m_parameter;
        private object m_value;

        public ParameterSetValueEventArgs(string parm, object value ) {
            m_parameter = parm;
            m_value = value; 
        }

        public string ParameterName { get { return m_parameter; } }
        public object ParameterValue { get { return m_value; } }
    }
}
