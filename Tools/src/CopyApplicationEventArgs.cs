/*
 * Event arguments carrying a source and a destination application name, set once in the
 * constructor and read back through getters; ParameterData.FireCopyApplication creates them.
 */
using System;

namespace Tools
{
    public class CopyApplicationEventArgs : System.EventArgs
    {
        private string m_sourceapp;
        private string m_destinationapp;

        public CopyApplicationEventArgs(string sourceapp, string destinationapp)
        {
            m_sourceapp = sourceapp;
            m_destinationapp = destinationapp;
        }

        public string SourceName { get { return m_sourceapp; } }
        public object DestinationName { get { return m_destinationapp; } }
    }
}
