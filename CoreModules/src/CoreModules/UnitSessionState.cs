/*
 * Holds the per-unit state of one session: the unit's ID, type and network, its parameter data,
 * three queues of pending requests, a changed flag and a change-subscription handler. The
 * constructor creates the queues and the parameter data; the properties return those same
 * instances, so every caller shares them. It takes no locks itself.
 */
using System;
using System.Collections.Generic;
using Renrenia;
using ALRATO;
using Tools;

namespace CoreModules
{
    class UnitSessionState
    {
        private ParameterData m_ParmInfo;
        /// <summary>
        /// Starts false; only callers set and clear it through DataChanged.
        /// </summary>
        private bool m_dataChanged = false;
        private Queue<NamedEventArgs> m_SetQueue;
        /// <summary>
        /// Each queued item is one batch of event arguments keyed by name.
        /// </summary>
        private Queue<Dictionary<string, NamedEventArgs>> m_ParameterValidation;
        private Queue<NamedEventArgs> m_ParameterNames;
        private string m_UnitID;
        private string m_Network;
        private string m_Type;
        /// <summary>
        /// Only this handler and DataChanged can be replaced after construction; ID, type and
        /// network stay fixed.
        /// </summary>
        private EventHandler m_SubscribeChangeUnitValueList;

        public UnitSessionState(string unitID, string type, string network)
        {
            this.m_ParmInfo = new ParameterData();
            this.m_SetQueue = new Queue<NamedEventArgs>();
            this.m_ParameterNames = new Queue<NamedEventArgs>();
            this.m_ParameterValidation = new Queue<Dictionary<string, NamedEventArgs>>();
            this.m_UnitID = unitID;
            this.m_Network = network;
            this.m_Type = type;
        }

        public Queue<NamedEventArgs> SetQueue
        {
            get { return m_SetQueue; }
        }

        public Queue<NamedEventArgs> ParameterNames
        {
            get { return m_ParameterNames; }
        }

        public Queue<Dictionary<string, NamedEventArgs>> ParameterValidation
        {
            get { return m_ParameterValidation; }
        }

        public ParameterData ParmInfo
        {
            get { return m_ParmInfo; }
        }

        public bool DataChanged
        {
            get { return m_dataChanged; }
            set { m_dataChanged = value; }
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

        public EventHandler SubscribeChangeUnitValueList
        {
            get { return m_SubscribeChangeUnitValueList; }
            set { m_SubscribeChangeUnitValueList = value; }
        }
    }
}
