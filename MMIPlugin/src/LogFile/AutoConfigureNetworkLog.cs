/*
 * Writes one semicolon-separated log file for a unit on a network and ties it to the "Log" event
 * object from ALRATO.EventBus. Open opens or creates the file and writes a header from the
 * parameter labels when the file is empty. It then subscribes the entry and data handlers and
 * raises an Open event carrying the rows already in the file. OnLogEntry writes each incoming row
 * through WriteLogEntry and raises it again, OnLogData passes a snapshot of the file to a
 * requesting handler, and Close unsubscribes and releases the writer. Open must run before any
 * write, and header cells and row values match by their position in m_parameters.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace LogFile
{
    /// <summary>
    /// Class having logging functionality
    /// </summary>
    internal class AutoConfigureNetworkLog
    {
        #region Constants

        private string m_logName;

        private string m_unitType;

        private string m_unitName;
        private string m_unitNetwork;

        private string m_fileName;
        private string m_directory;
        /// <summary>
        /// Used by both WriteLogHeader and WriteLogEntry, so the header and the rows split on the
        /// same character.
        /// </summary>
        private string m_separator = ";";
        /// <summary>
        /// Null until Open and again after Close; WriteLogEntry and readLog need it open.
        /// </summary>
        private StreamWriter m_sw;
        /// <summary>
        /// Maps the same parameter keys as m_parameters to a unit text, which the header shows in
        /// brackets.
        /// </summary>
        private NameValueCollection m_units;
        /// <summary>
        /// Maps each column's parameter key to its header label; the key order fixes the column
        /// order of the header and of every row.
        /// </summary>
        private NameValueCollection m_parameters;

        private EventHandler m_LogHandler;
        private EventHandler m_LogData;

        /// <summary>
        /// Set by Open and used by Close to remove the same subscriptions it added.
        /// </summary>
        private ALRATO.IEventObject m_LogInterface;
        #endregion

        public AutoConfigureNetworkLog(string logName, string unitId,
                               string type, string network, 
                               string fileName, string directory, NameValueCollection parameters,
                               NameValueCollection units)
        {
            m_logName = logName;
            m_unitName = unitId;
            m_unitType = type;
            m_unitNetwork = network;
            m_fileName = fileName;
            m_directory = directory;
            m_units = units;
            m_parameters = parameters;
        }
        
        #region Properties


        public string LogName
        {
            get { return m_logName; }
        }

        public string UnitLogName
        {
            get { return string.Format("{0}.{1}", m_unitName, m_logName); }
        }

        /// <summary>
        /// Network-qualified name, e.g. network "N1" and log "AP" give "N1.AP";
        /// AutoConfigureLogFileHandler keys its open logs by it, and Open and Close derive event
        /// names from it.
        /// </summary>
        public string NetworkLogName
        {
            get { return string.Format("{0}.{1}", m_unitNetwork, m_logName); }
        }

        public EventHandler LogHandler
        {
            get { return m_LogHandler; }
            set { m_LogHandler = value; }
        }

        public EventHandler DataHandler
        {
            get { return m_LogData; }
            set { m_LogData = value; }
        }

        public string UnitID
        {
            get { return m_unitName; }
        }

        public string UnitType
        {
            get { return m_unitType; }
        }

        public string UnitNetwork
        {
            get { return m_unitNetwork; }
        }

        /// <summary>
        /// An empty directory yields the file name alone, which resolves against the working
        /// directory.
        /// </summary>
        public string FilePath
        {
            get { return Path.Combine(m_directory, m_fileName); }
        }

        #endregion
        /// <summary>
        /// Opens the logfile.
        /// (Header will be written if setup allows this).
        /// </summary>
        public void Open(EventHandler handler, EventHandler dataHandler)
        {
            // OpenOrCreate keeps existing rows, FileShare.Read lets others read but not write
            // while the file is open, and seeking to the end makes new lines append.
            FileStream fs = new FileStream(FilePath, FileMode.OpenOrCreate
                                                   , FileAccess.ReadWrite
                                                   , FileShare.Read);
            fs.Seek(0, SeekOrigin.End);
            // For a new empty file the UTF-16 writer emits its byte order mark at the first write,
            // which readLog's reader then detects.
            m_sw = new StreamWriter(fs, Encoding.Unicode);
            // Header only for a new or empty file, so reopening an existing log does not repeat
            // it.
            if (fs.Length == 0)
            {
                WriteLogHeader();
            }

            m_LogInterface = ALRATO.EventBus.GetObject("Log");

            m_LogHandler = handler;
            if (m_LogHandler != null)
            {
                // Entries arrive on the event "<network>.<log>.Entry", e.g. "N1.AP.Entry".
                m_LogInterface.Event(NetworkLogName + ".Entry").Add(handler);
            }
           
            m_LogData = dataHandler;
            if (m_LogData != null)
            {
                // The data handler is added as a change handler on the network log name itself,
                // without the Entry suffix.
                m_LogInterface.Event(NetworkLogName).AddChange(dataHandler);
            }

            ALRATO.NamedEventArgs config = new ALRATO.NamedEventArgs("UnitID", m_unitName, "Type", m_unitType, "Network", m_unitNetwork
                                        , "Parameters", m_parameters, "Units", m_units, "FileName", m_fileName);
            config.Add("Directory", m_directory);
            // readLog runs after any header is written and returns only data rows; it reads to the
            // end, so the stream position stays at the end and later writes still append.
            config.Add("Data",readLog());

            // The Open event is named by LogName alone, without the network prefix.
            m_LogInterface.Event(LogName + ".Open").Raise(this,config);
        }

        /// <summary>
        /// Closes the logfile.
        /// </summary>
        public void Close()
        {
            // Makes Close a no-op before Open and on a second call.
            if (m_sw != null)
            {
                if (m_LogHandler != null)
                {
                    m_LogInterface.Event(NetworkLogName + ".Entry").Remove(m_LogHandler);
                    m_LogHandler = null;
                }

                if (m_LogData != null)
                {
                    m_LogInterface.Event(NetworkLogName).RemoveChange(m_LogData);
                    m_LogData = null;
                }

                // Flushing pushes buffered text to the file; closing the writer also closes its
                // file stream.
                m_sw.Flush();
                m_sw.Close();
                m_sw = null;
            }
        }

        /// <summary>
        /// Writes entry to log file.
        /// </summary>
        public string WriteLogEntry(object[] values)
        {
            // Row length follows values, not m_parameters; null becomes "-". Example: values {3,
            // null, "x"} give the line "3;-;x". Numbers are formatted by ToString under the
            // current culture.
            string[] temp = new string[values.Length];
            for (int index = 0; index < values.Length; index++)
            {
                if (values[index] != null)
                {
                    temp[index] = values[index].ToString();
                }
                else
                {
                    temp[index] = "-";
                }

                // Check for error entries - need translation
                if (m_parameters != null && index < m_parameters.Count
                    && m_parameters.GetKey(index) == "error.text")
                {
                    // Only the column whose key is error.text is translated, and only when that
                    // index exists in m_parameters; its text is used as a resource name, and a
                    // missing or empty resource leaves the text unchanged.
                    string errorEntry = temp[index];
                    if (!string.IsNullOrEmpty(errorEntry))
                    {
                        string translated = MMIPlugin.Resources.MMIPlug_in.ResourceManager.GetString(errorEntry);
                        if (!string.IsNullOrEmpty(translated))
                        {
                            temp[index] = translated;
                        }
                    }
                }
            }

            string logEntry = string.Join(m_separator, temp);
            // Flushed after every row so the file on disk stays current while it is open.
            m_sw.WriteLine(logEntry);
            m_sw.Flush();
            return logEntry;
        }

        /// <summary>
        /// Writes log file header.
        /// </summary>
        private void  WriteLogHeader()
        {
            if (m_parameters != null)
            {
                // Each cell is the parameter label, with its unit added when m_units has one, e.g.
                // label Time and unit s give "Time [s]". With null m_parameters no header line is
                // written.
                string[] temp = new string[m_parameters.Count];
                string unit = null;
                for (int index = 0; index < m_parameters.Count; index++)
                {
                    if (m_units != null)
                    {
                        // Reassigned on each pass while m_units is set, so a key with no unit
                        // yields null and not the previous cell's unit.
                        unit = m_units[m_parameters.GetKey(index)];
                    }
                    if (string.IsNullOrEmpty(unit))
                    {
                        temp[index] = m_parameters.Get(index);
                    }
                    else
                    {
                        temp[index] = string.Format("{0} [{1}]", m_parameters.Get(index), unit);
                    }
                }

                m_sw.WriteLine(string.Join(m_separator, temp));
                m_sw.Flush();
            }
        }

        /// <summary>
        /// Handler fired when there is an entry added to the group of logs.
        /// </summary>
        /// <param name="sender">Logger object that has added a log entry</param>
        /// <param name="baseValue">Information about parameters and values, and which Unit.</param>
        public void OnLogEntry(Object sender, ALRATO.NamedEventArgs baseValue)
        {
            object data = null;

            // The raised entry uses this Network from the arguments as its event name, not
            // m_unitNetwork.
            string group = baseValue.Value("Network", "");
            string unitId = baseValue.Value("UnitID",  "");
            int totalUnits = baseValue.Value("TotalUnits", 0);
            // A missing Data value, or one that is not an object array, skips the entry without
            // logging.
            object[] log = baseValue.Value("Data", data) as object[];
            if (log != null)
            {
                try
                {
                    string logEntry = WriteLogEntry(log);
                    ALRATO.EventBus.Log("Info", "AutoparaLogs : Log entry @@@@@ " + logEntry + " @@@@@ is written to file name : " + m_fileName, unitId);
                    ALRATO.NamedEventArgs entry = new ALRATO.NamedEventArgs("UnitID", unitId
                                               , "Type", m_unitType
                                               , "Network", group
                                               , "Data", logEntry
                                               , "TotalUnits", totalUnits);

                    // Raised on the event object "<logName>.Entry", on the event named by the
                    // incoming network, e.g. object "AP.Entry", event "N1".
                    ALRATO.EventBus.GetObject(string.Format("{0}.Entry", m_logName))
                                 .Event(group).Raise(this, entry);
                }
                catch (Exception e)
                {
                    // Write failures, including a call before Open while m_sw is null, are logged
                    // and not rethrown, so the raiser of the entry event is unaffected.
                    ALRATO.EventBus.Log("Exception", "UnitLogs: " + m_logName, "Log entry could not be written to: "
                                       + m_fileName, e);
                }
            }
        }


        /// <summary>
        /// Return log file header and entries
        /// </summary>
        /// <returns></returns>
        private string[] readLog()
        {
            // Duplicate lines keep only their first occurrence, in file order.
            StringCollection sc = new StringCollection();

            try
            {                
                // Shares the writer's stream and is not disposed, since disposing it would close
                // the file the writer still holds; true lets it detect the byte order mark.
                StreamReader sr = new StreamReader(m_sw.BaseStream, true);                
                // start reading from beginning of the file                
                sr.BaseStream.Seek(0, SeekOrigin.Begin);
                // skip besied Header line
                if (sr.ReadLine() != null)
                {
                    string logEntry;
                    // The first line is taken as the header and dropped, so an empty or
                    // header-only file returns an empty array.
                    while ((logEntry = sr.ReadLine()) != null)
                    {
                        // For decoder joint angle last line is repeated (write bug) - then last entry will be added twice.
                        // Repeated log entries are not wanted and not allowed.
                        if (!sc.Contains(logEntry))
                        {
                            sc.Add(logEntry);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ALRATO.EventBus.Log("Exception", "UnitLogs: " + m_logName, "Log could not be read: " + m_fileName, e);
                // Any read failure returns an empty array instead of throwing, so Open and
                // OnLogData still go on.
                return new string[0];
            }            
            string[] finalLog = new string[sc.Count];
            sc.CopyTo(finalLog, 0);
            return finalLog;
        }

        /// <summary>
        /// Handles when an Unit connects or reconnects (new Added), handler
        /// should copy the current values and put them in the data and add it to
        /// the logentries.
        /// </summary>
        /// <param name="sender">Main AutoParaLog Object.</param>
        /// <param name="baseValue">Information about parameters, values and added changes.</param>
        public void OnLogData(Object sender, ALRATO.NamedEventArgs baseValue)
        {
            // Acts only when the Added flag is true and columns are defined; the reply goes
            // straight to the supplied Handler, not through the event bus.
            if (baseValue.Value("Added", false)
                && m_parameters != null)
            {
                // Parameters and Units for log entry should correspond
                object data = null;
                EventHandler handler = baseValue.Value("Handler", data) as EventHandler;
                if (handler != null)
                {
                    // Same fields as the config in Open, except the parameters travel under
                    // "AutoParameters" instead of "Parameters".
                    ALRATO.NamedEventArgs log = new ALRATO.NamedEventArgs("UnitID", m_unitName, "Type", m_unitType, "Network", m_unitNetwork,
                                            "AutoParameters", m_parameters, "Units", m_units, "FileName", m_fileName);
                    log.Add("Directory", m_directory);
                    log.Add("Data", readLog());
                    handler(this, log);
                }
            }
        }
    }
}
