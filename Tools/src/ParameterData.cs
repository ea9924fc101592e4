using System;
using System.Collections.Generic;

namespace Tools
{
    /// <summary>
    /// Class for access via script commands
    /// </summary>
    public class ParameterData
    {
        /// <summary>
        /// Data items keyed by parameter name; ItemStruc.SetValue adds entries here on first write.
        /// </summary>
        private Dictionary<string, ParameterDataItem> m_Values;
        /// <summary>
        /// Array positions keyed by name, filled and read only by callers.
        /// </summary>
        private Dictionary<string, int> m_Index;
        private int m_Access;
        private bool m_maxValue;
        private bool m_minValue;
        private bool m_ignoreLimits;

        /// <summary>
        /// Handlers are reached only through the Add and Remove methods and raised only by the Fire
        /// methods below.
        /// </summary>
        private event ParameterTimeoutHandler m_ParameterTimeoutHandler;
        private event ParameterSetValueHandler m_ParameterSetValueHandler;
        private event ParameterAccessHandler m_ParameterAccessHandler;
        private event CopyApplicationHandler m_CopyApplicationHandler;

        /// <summary>
        /// Constructor
        /// </summary>
        public ParameterData()
        {
            m_Values = new Dictionary<string, ParameterDataItem>();
            m_Index = new Dictionary<string, int>();
        }

        /// <summary>
        /// Add a callback for parameter timeout
        /// </summary>
        /// <param name="timeoutHandler">The handler</param>
        public void AddParameterTimeoutHandler(ParameterTimeoutHandler timeoutHandler)
        {
            m_ParameterTimeoutHandler += timeoutHandler;
        }

        /// <summary>
        /// Remove a callback for parameter timeout
        /// </summary>
        /// <param name="timeoutHandler"></param>
        public void RemoveParameterTimeoutHandler(ParameterTimeoutHandler timeoutHandler)
        {
            m_ParameterTimeoutHandler -= timeoutHandler;
        }

        /// <summary>
        /// Add a callback for parameter set value
        /// </summary>
        /// <param name="setValueHandler">The handler</param>
        public void AddSetValueHandler(ParameterSetValueHandler setValueHandler)
        {
            m_ParameterSetValueHandler += setValueHandler;
        }

        /// <summary>
        /// Add a callback for parameter has access
        /// </summary>
        /// <param name="setAccessHandler">The handler</param>
        public void AddAccessHandler(ParameterAccessHandler setAccessHandler)
        {
            m_ParameterAccessHandler += setAccessHandler;
        }

        /// <summary>
        /// Add a callback for copy application
        /// </summary>
        /// <param name="CopyApplHandler"></param>
        public void AddCopyApplicationHandler(CopyApplicationHandler CopyApplHandler)
        {
            m_CopyApplicationHandler += CopyApplHandler;
        }

        /// <summary>
        /// Access levels held in Access; a product key gives the others.
        /// </summary>
        public static class UserAccessLevel
        {
            public const int None = 0;
        }

        #region accessors

        /// <summary>
        /// Command script state
        /// 0 idle
        /// 1 Reading variables etc.
        /// 2 Wating form incomming return communications
        /// </summary>
        public int Access
        {
            get { return m_Access; }
            set { m_Access = value; }
        }

        /// <summary>
        /// Signifies if last set value was out of range
        /// </summary>
        public bool Min
        { 
            get { return m_minValue; } 
            set { m_minValue = value; }
        }

        /// <summary>
        /// Signifies if last set value was out of range
        /// </summary>
        public bool Max
        { 
            get { return m_maxValue; } 
            set { m_maxValue = value; }
        }

        public bool IgnoreLimits
        {
            get { return m_ignoreLimits; }
            set { m_ignoreLimits = value; }
        }

        /// <summary>
        /// Any exception from a handler means access is denied, so a handler refuses access by
        /// throwing. With no handler, or handlers that return normally, access is granted.
        /// </summary>
        public bool FireHasAccess(string parameterName, string access)
        {
            if (m_ParameterAccessHandler != null)
                try
                {
                    m_ParameterAccessHandler(this, new ParameterAccessEventArgs(parameterName, access));
                }
                catch
                {
                    return false;
                }

            return true;
        }

        /// <summary>
        /// Handler exceptions are not caught and reach the caller.
        /// </summary>
        public void FireParameterTimeout(string parameterName)
        {
            if (m_ParameterTimeoutHandler != null)
                m_ParameterTimeoutHandler(this, new ParameterTimeoutEventArgs(parameterName));
        }

        public void FireSetValue(string parm, object value)
        {
            if (m_ParameterSetValueHandler != null)
                m_ParameterSetValueHandler(this, new ParameterSetValueEventArgs(parm, value));
        }

        public void FireCopyApplication(string source, string destination)
        {
            if (m_CopyApplicationHandler != null)
                m_CopyApplicationHandler(this, new CopyApplicationEventArgs(source, destination));
        }

        #endregion

        #region test and conversion methods

        /// <summary>
        /// Dictionary of data items
        /// </summary>
        public Dictionary<string, ParameterDataItem> Values
        {
            get
            {
                return m_Values;
            }
            set
            {
                // Replacing the dictionary drops every item set so far; null makes later lookups
                // throw.
                m_Values = value;
            }
        }

        /// <summary>
        /// Dictionary of array indexes
        /// </summary>
        public Dictionary<string, int> Index
        {
            get
            {
                return m_Index;
            }
            set
            {
                m_Index = value;
            }
        }

        /// <summary>
        /// Clone values
        /// </summary>
        public Dictionary<string, ParameterDataItem> CloneValues()
        {
            Dictionary<string, ParameterDataItem> newVal = new Dictionary<string,ParameterDataItem>();
            foreach (string key in m_Values.Keys)
                newVal[key]=m_Values[key].Clone();
            return newVal;
        }
        #endregion
    }
}
