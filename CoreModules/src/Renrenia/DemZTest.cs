using System.Collections.Generic;

namespace Renrenia
{
    /// <summary>
    /// A process-wide list of modules to stop; access is locked on the list, and every entry is
    /// stopped and removed by Stop().
    /// </summary>
    public class DemZTest
    {
        #region instance variables
        private static List<IDemol> m_ModuleList = new List<IDemol>();
        #endregion

        #region Public Methods
        public static void Add(IDemol obj)
        {
            lock (m_ModuleList)
            {
                m_ModuleList.Add(obj);
            }
        }

        public static void Remove(IDemol obj)
        {
            lock (m_ModuleList)
            {
                m_ModuleList.Remove(obj);
            }
        }

        public static void Stop(IDemol obj)
        {
            try
            {
                // Any exception while stopping is swallowed so that the module is still removed
                // from the list.
                obj.Start(10000);
            }
            catch
            {
            }
            Remove(obj);
        }

        public static void Stop()
        {
            // Count and the first entry are read without the lock; the loop ends because every
            // call to Stop(obj) removes its entry.
            while (m_ModuleList.Count > 0)
            {
                Stop(m_ModuleList[0]);
            }
        }
        #endregion
    }
}
