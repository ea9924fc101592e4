/*
 * Holds what is known about one unit found on a network, its identity strings, an unknown flag, a
 * closed flag and its identification dictionary, along with a last-seen time. Alive stamps the
 * current UTC ticks, which the constructor also does, and IsAlive checks that stamp against a
 * window.
 */
namespace CoreModules
{
    using System;
    using System.Collections.Specialized;
    public class NetworkInfo
    {
        string m_unitId;
        string m_unitType;
        string m_productName;
        bool m_unknown;
        bool m_closed;
        long m_aliveTime;

        StringDictionary m_unitInfo;

        public NetworkInfo(string unitId, string unitType, string productName, bool unknown, StringDictionary unitInfo)
        {
            m_unitId = unitId;
            m_unitType = unitType;
            m_productName = productName;
            m_unknown = unknown;
            m_unitInfo = unitInfo;
            Alive();
        }

        public void Alive()
        {
            m_aliveTime = DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// True when Alive ran within the last given number of seconds; IsAlive(10) fails once more
        /// than 10 seconds have passed.
        /// </summary>
        public bool IsAlive(int seconds)
        {
            return m_aliveTime >= DateTime.UtcNow.AddSeconds(-seconds).Ticks;
        }

        public string ProductName { get { return m_productName; } }
        public string UnitType { get { return m_unitType; } }
        public string UnitId { get { return m_unitId; } }
        public bool Unknown { get { return m_unknown; } }
        public bool IsClosed { get { return m_closed; } set { m_closed = value; } }
        public StringDictionary UnitInfo { get { return m_unitInfo; } }

        /// <summary>
        /// Equality compares only unit id, unit type and the unknown flag; product name, closed
        /// state and unit info are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            NetworkInfo ni = obj as NetworkInfo;
            return ni != null &&
                   ni.UnitId == this.UnitId &&
                   ni.UnitType == this.UnitType &&
                   ni.Unknown == this.Unknown;
        }
    }
}
