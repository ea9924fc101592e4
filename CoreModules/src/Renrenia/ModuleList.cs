/*
 * Keeps a process-wide list of modules that is shared by every caller. Add and Remove lock the
 * list, and Stop terminates modules before removing them.
 */
using System.Collections.Generic;

namespace Renrenia
{
    public class ModuleList
    {
        #region instance variables
        private static List<IModule> m_ModuleList = new List<IModule>();
        #endregion

        #region Public Methods
        public static void Add(IModule obj)
        {
            lock (m_ModuleList)
            {
                m_ModuleList.Add(obj);
            }
        }

        public static void Remove(IModule obj)
        {
            lock (m_ModuleList)
            {
                m_ModuleList.Remove(obj);
            }
        }

        /// <summary>
        /// Terminate is called with 10000 and any exception it throws is ignored, so the module is
        /// always removed afterwards.
        /// </summary>
        public static void Stop(IModule obj)
        {
            try
            {
                obj.Terminate(10000);
            }
            catch
            {
            }
            Remove(obj);
        }

        public static void Stop()
        {
            // Each Stop call removes the first module, so the loop ends once the list is empty.
            while (m_ModuleList.Count > 0)
            {
                Stop(m_ModuleList[0]);
            }
        }
        #endregion
    }
}
