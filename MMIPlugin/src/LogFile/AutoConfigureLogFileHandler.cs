using System;
using System.IO;

using System.Collections.Specialized;
using System.Collections.Generic;
using CoreModules;


using Renrenia;

namespace LogFile
{
    /// <summary>
    /// Class having logging functionality
    /// </summary>
    public class AutoConfigureLogFileHandler : EventModule
    {

        #region Constants
        private const string CNF_NETWORK = "Network";

        private const string CNF_ID = "id";
        #endregion
        private Dictionary<string, AutoConfigureNetworkLog> m_APNetworkLogs;
        private SystemConfiguration m_config;

        /// <summary>
        /// Class constructor.
        /// </summary>
        public AutoConfigureLogFileHandler()
            : base(5000, 5000, true)
        {
            // Looked up once at construction; the "as" cast gives null if the object is missing or
            // of another type.
            m_config = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
        }
        /// <summary>
        /// Initialize.
        /// </summary>
        protected override void InitInstance()
        {
            // Keyed by NetworkLogName, so there is at most one open log per network and log name.
            m_APNetworkLogs = new Dictionary<string, AutoConfigureNetworkLog>();

            // All new-log requests arrive through this subscription.
            Subscribe("APLog", "New", new ALRATO.NamedEventHandler(OnAutoParaLogNew));
        }

        /// <summary>
        /// Cleans up when shutting down.
        /// </summary>
        protected override void ExitInstance()
        {

            // Handlers are released before each file is closed; the dictionary is cleared only
            // after every log is closed.
            foreach (AutoConfigureNetworkLog log in m_APNetworkLogs.Values)
            {
                ReleaseHandler(log.LogHandler);
                ReleaseHandler(log.DataHandler);
                log.Close();
            }
            m_APNetworkLogs.Clear();
            base.ExitInstance();
        }

        /// <summary>
        /// Raises an error event for the given log.
        /// </summary>
        private void ErrorEvent(AutoConfigureNetworkLog log, string eventId, Exception ex)
        {
            ALRATO.NamedEventArgs config = new ALRATO.NamedEventArgs("EventID", eventId, "UnitType", log.UnitType, "UnitID", log.UnitID, CNF_NETWORK, log.UnitNetwork, "Exception", ex);
            Event("Error.unit", log.UnitID).Raise(this, config);
        }                       

        /// <summary>
        /// Returns false instead of throwing. The failure is logged and raised as
        /// "open_logfile_failed" for the log's unit.
        /// </summary>
        bool OpenLog(AutoConfigureNetworkLog log)
        {
            try
            {
                // The wrapped handlers are what the log stores, and they are later released in
                // ExitInstance.
                log.Open(WrapHandler(new ALRATO.NamedEventHandler(log.OnLogEntry)), WrapHandler(new ALRATO.NamedEventHandler(log.OnLogData)));
                Log("Info", log.LogName + " started.");
                return true;
            }
            catch (Exception e)
            {
                Log("parameter", String.Format("Creating log file failed: {0}"
                                          , log.FilePath), e);
                ErrorEvent(log, "open_logfile_failed", e);

                return false;
            }
        }

        /// <summary>
        /// Creates a new log file for AutoParameter log.
        /// </summary>
        /// <param name="sender">Subscriber, not used.</param>
        /// <param name="baseValue">units, parameters, directory and filename, parameter can have a limit how often log entry are allowed (predefined in codes)..</param>
        private void OnAutoParaLogNew(Object sender, ALRATO.NamedEventArgs baseValue)

        {
            AutoConfigureNetworkLog APLog;
            object data = null;

            string unitName = baseValue.Value("UnitID", "");
            string type = baseValue.Value("Type", "");
            string network = baseValue.Value(CNF_NETWORK, "");

            // Null when absent or not a NameValueCollection.
            NameValueCollection APParameters = baseValue.Value("AutoParameters", data) as NameValueCollection;
            NameValueCollection units = baseValue.Value("Units", data) as NameValueCollection;
            // Missing names, file name and directory fall back to "".
            AutoConfigureNetworkLog APNetworkLog = new AutoConfigureNetworkLog(baseValue.Value("APLogName", ""), unitName,
                                                    type, network, baseValue.Value("APFileName", ""),
                                                    baseValue.Value("Directory", ""),
                                                    APParameters, units);

            string key = APNetworkLog.NetworkLogName;
            // Forwarded before any file work, so it is raised even when opening fails.
            Event("Log", key).Raise(this, baseValue);

            // Same key and same file path: the new object is dropped and the existing log keeps
            // running.
            if (m_APNetworkLogs.TryGetValue(key, out APLog))
            {
                // Already exists a logkey, log file - Close and use the new instead
                if (APNetworkLog.FilePath != APLog.FilePath)
                {
                    // remove it temporarily from list while changing log key
                    // else context might be run couple a times
                    m_APNetworkLogs[key] = null;

                    try
                    {
                        // A failed close is logged and ignored, so the new file is still opened.
                        APLog.Close();
                    }
                    catch (System.Exception e)
                    {
                        // Don't know if this could happen - but if so its no point to
                        // terminate the whole login procedure because of that.
                        Log("Exception", String.Format("Close failed for {0}", APLog.LogName), e);
                        Log("Exception", String.Format("Close failed for {0} ", APLog.LogName)
                                        + " Exception " + e.StackTrace.ToString());
                    }
                    if (OpenLog(APNetworkLog))
                    {
                        m_APNetworkLogs[key] = APNetworkLog;
                    }
                    else
                    {
                        // Removing the key leaves no log for it, so the next request with this key
                        // opens a fresh one.
                        m_APNetworkLogs.Remove(key);
                    }

                    // If not possible to Open logfile - Log is never stored.
                }
            }
            else
            {
                // When opening fails nothing is stored, and a later request tries again.
                if (OpenLog(APNetworkLog))
                {
                    m_APNetworkLogs[key] = APNetworkLog;
                }
            }
        }
    }
}
