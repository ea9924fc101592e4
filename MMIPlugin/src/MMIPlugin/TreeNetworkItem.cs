using System.Collections.Generic;

namespace MMIPlugin
{
    /// <summary>
    /// Handles the unique network information .
    /// </summary>
    internal class TreeNetworkItem
    {
        private string m_id;
        private string m_display;
        private bool m_IsAutoParaLogRunning;
        private bool m_DisplayAPStart;
        private bool m_IsUnitsAPCompleted;

        /// <summary>
        /// Constructor of the unique network.
        /// </summary>
        /// <param name="display">Display name of the network (it can be same)</param>
        public TreeNetworkItem(string display)
        {
            // NetworkId is not set here and stays null until assigned. Display names need not be
            // unique.
            m_display = display;
        }

        #region Properties
        /// <summary>
        /// Gets or sets the ID of TreeNetwork.
        /// </summary>
        public string NetworkId
        {
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// Gets or sets the ID of display name for current Network.
        /// </summary>
        public string Display
        {
            get { return m_display; }
            set { m_display = value; }
        }

        /// <summary>
        /// Stores the list of units corresponds to network specified.
        /// </summary>
        private Dictionary<string, NetworkUnit> m_unitLookup = new Dictionary<string, NetworkUnit>();

        /// <summary>
        /// Gets the list of Unit Lookups for the network.
        /// </summary>
        public Dictionary<string, NetworkUnit> UnitLookup
        {
            // Returns the live dictionary; units are added and removed by callers directly.
            get { return m_unitLookup; }
        }


        public bool IsAutoParaLogRunning
        {
            get { return m_IsAutoParaLogRunning; }
            set { m_IsAutoParaLogRunning = value; }
        }

        /// <summary>
        /// flag to refresh AutoParaLog start button
        /// </summary>
        public bool DisplayAPStart
        {
            get { return m_DisplayAPStart; }
            set { m_DisplayAPStart = value; }
        }

        /// <summary>
        /// Check if all units in network have completed.
        /// </summary>
        public bool IsUnitsAPCompleted
        {
            get
            {
                // An empty network counts as completed, because the loop finds no unit to fail.
                foreach (NetworkUnit aUnit in m_unitLookup.Values)
                {
                    if (!aUnit.APCompleted)
                    {
                        return false;
                    }
                }
                return true;
            }
        }        
        
        /// <summary>
        /// Gets or sets the data log counter.
        /// </summary>
        public int LogCounter
        {
            // Starts at 0; nothing in this class updates it.
            get;
            set;
        }
        #endregion
    }
}
