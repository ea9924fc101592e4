using System;
using System.Collections;
using System.Collections.Generic;
using Tools;

namespace CoreModules
{
    /// <summary>
    /// State of unit, kept separate from Unit session.
    /// </summary>
    internal class UnitSessionState
    {
        /// <summary>
        /// Per-unit state; the constructor creates every queue, so the getters never return null.
        /// </summary>
        private ParameterData m_ParmInfo;
        private Queue<ALRATO.NamedEventArgs> m_SetQueue;
        private Queue<Dictionary<string, ALRATO.NamedEventArgs>> m_ParameterValidation;
        private Queue<ALRATO.NamedEventArgs> m_ParameterNames;
        private string m_UnitID;
        private string m_Network;
        private string m_Type;
        private EventHandler m_SubscribeChangeUnitValueList;
        /// <summary>
        /// Constructor setting Unit ID
        /// </summary>
        /// <param name="unitID"></param>
        public UnitSessionState(string unitID, string type, string network)
        {
            m_ParmInfo = new ParameterData();
            m_SetQueue = new Queue<ALRATO.NamedEventArgs>();
            m_ParameterNames = new Queue<ALRATO.NamedEventArgs>();
            m_ParameterValidation = new Queue<Dictionary<string, ALRATO.NamedEventArgs>>();
            m_UnitID = unitID;
            m_Network = network;
            m_Type = type;
        }

        #region Properties
        /// <summary>
        /// Queue of parameter/value pairs that should be set to Unit
        /// </summary>
        public Queue<ALRATO.NamedEventArgs> SetQueue
        {
            // Returns the live queue; callers enqueue and dequeue on it directly, so changes are
            // shared.
            get { return m_SetQueue; }
        }

        /// <summary>
        /// Queue of parameters to get.
        /// </summary>
        public Queue<ALRATO.NamedEventArgs> ParameterNames
        {
            get { return m_ParameterNames; }
        }

        /// <summary>
        /// Queue of parameters that should be validated.
        /// </summary>
        public Queue<Dictionary<string, ALRATO.NamedEventArgs>> ParameterValidation
        {
            // Each item is a dictionary of values to validate together, dequeued as one unit.
            get { return m_ParameterValidation; }
        }

        public ParameterData ParmInfo
        {
            get { return m_ParmInfo; }
        }

        public string UnitID
        {
            get { return m_UnitID; }
        }

        public string Network
        {
            get { return m_Network; }
        }

        public string Type
        {
            get { return m_Type; }
        }

        /// <summary>
        /// Only stored here; this class never invokes or subscribes it.
        /// </summary>
        public EventHandler SubscribeChangeUnitValueList
        {
            get { return m_SubscribeChangeUnitValueList; }
            set { m_SubscribeChangeUnitValueList = value; }
        }

        #endregion
    }
}
