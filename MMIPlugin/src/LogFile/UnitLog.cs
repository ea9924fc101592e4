using System;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Collections.Specialized;
using MMIPlugin.Resources;

namespace LogFile
{
    /// <summary>
    /// <value>UnitLog</value> manages the opening, reading from and writing to a log file for a unit.
    /// The log file is opened with the <value>Open()</value> method and closed with the <value>Close()</value> method.
    /// The log file will be created if it does not exist.
    /// The headers are written to a new log file from the parameters collection and their units.
    /// A log entry of values is added by the <value>OnLogEntry()</value> method.
    /// The values are written to the log file as a semi-colon separated string of values.
    /// </summary>
    class UnitLog
    {
        private string m_logName;
        private string m_unitType;
        private string m_unitName;
        private string m_unitNetwork;
        private string m_fileName;
        private string m_directory;
        private StreamWriter m_sw;
        private string m_separator = ";";
        private NameValueCollection m_units;
        private NameValueCollection m_parameters;

        private EventHandler m_LogHandler;
        private EventHandler m_LogData;
        private ALRATO.IEventObject m_LogInterface;

        /// <summary>
        /// Constructor with instance parameters
        /// </summary>
        /// <param name="logName">Name of the log.</param>
        /// <param name="unitId">Unit alphanumeric text identifier</param>
        /// <param name="type">Unit type from unit plug-in file name or network name.</param>
        /// <param name="network">Unit network as network number and name.</param>
        /// <param name="fileName">Name of the file for the log.</param>
        /// <param name="directory">Directory of the file for the log.</param>
        /// <param name="parameters">Collection of parameters or headers for the log file.</param>
        /// <param name="units">Collection of units for the parameters, indexed by the parameters names as keys.</param>
        public UnitLog(string logName, string unitId, string type, string network, string fileName, string directory,
            NameValueCollection parameters, NameValueCollection units)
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

        /// <summary>
        /// Log name.
        /// </summary>
        public string LogName
        {
            get { return m_logName; }
        }

        /// <summary>
        /// Unit name combined with the log name.
        /// </summary>
        public string UnitLogName
        {
            // For example, unit "U1" with log "Alarms" gives "U1.Alarms".
            get { return String.Format("{0}.{1}", m_unitName, m_logName); }
        }

        /// <summary>
        /// Log Entry handler
        /// </summary>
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

        /// <summary>
        /// Unit name.
        /// </summary>
        public string UnitID
        {
            get { return m_unitName; }
        }

        /// <summary>
        /// Unit type.
        /// </summary>
        public string UnitType
        {
            get { return m_unitType; }
        }

        /// <summary>
        /// Unit network.
        /// </summary>
        public string UnitNetwork
        {
            get { return m_unitNetwork; }
        }

        /// <summary>
        /// Log file full path.
        /// </summary>
        public string FilePath
        {
            get { return Path.Combine(m_directory, m_fileName); }
        }

        public void Open(EventHandler handler, EventHandler dataHandler)
        {
            string fullName = Path.Combine(m_directory, m_fileName);
            // Other processes may read the file while it is open, but none may write to it. The
            // writer shares this stream with readLog.
            FileStream stream = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            m_sw = new System.IO.StreamWriter(stream, stream.Length == 0 ? System.Text.Encoding.Unicode : new System.Text.UnicodeEncoding(false, false));
            // Only a new or empty file gets a header line. An existing file keeps its own.
            if (stream.Length == 0)
            {// write log file headers
                WriteLogHeader();
            }

            m_LogInterface = ALRATO.EventBus.GetObject("Log");
            m_LogHandler = handler;
            if (m_LogHandler != null)
            {
                m_LogInterface.Event(UnitLogName + ".Entry").Add(handler);
            }
            m_LogData = dataHandler;
            if (m_LogData != null)
            {
                m_LogInterface.Event(UnitLogName).AddChange(dataHandler);
            }

            ALRATO.NamedEventArgs value = new ALRATO.NamedEventArgs("UnitID", m_unitName, "Type", m_unitType, "Network", m_unitNetwork,
                "Parameters", m_parameters, "Units", m_units,
                "FileName", m_fileName);
            value.Add("Directory", m_directory);
            // readLog reads the shared stream to its end, which leaves the position at the end of
            // the file. WriteLogEntry relies on this so that new lines are appended and earlier
            // entries are not overwritten. It must run before any entry is written.
            value.Add("Data", readLog());
            // This is raised on the log name alone, not on the unit-qualified name.
            m_LogInterface.Event(LogName + ".Open").Raise(this, value);
        }

        public void Close()
        {
            if (m_sw != null)
            {
                // Handlers are removed only if Open created the writer. m_LogInterface is set in
                // Open.
                if (m_LogHandler != null)
                {
                    m_LogInterface.Event(UnitLogName + ".Entry").Remove(m_LogHandler);
                    m_LogHandler= null;
                }
                if (m_LogData != null)
                {
                    m_LogInterface.Event(UnitLogName).RemoveChange(m_LogData);
                    m_LogData = null;
                }
 
                m_sw.Flush();
                m_sw.Close();
                m_sw = null;
            }
        }

        public string WriteLogEntry(object[] values)
        {
            // Values are matched to parameters by position. There must not be more values than
            // parameters, and no value may be null, or an exception is thrown here. OnLogEntry
            // catches and logs it.
            string[] rgs = new string[values.Length];

            for (int index = 0; index < values.Length; index++)
            {
                rgs[index] = values[index].ToString();

                // This column holds a resource key. It is replaced by the translated text when a
                // resource exists; otherwise the raw key is written.
                if (m_parameters.GetKey(index) == "error.text")
                {
                    string key = rgs[index];       // for readability
                    if (!String.IsNullOrEmpty(key))
                    {
                        string value = MMIPlugin.Resources.MMIPlug_in.ResourceManager.GetString(key);
                        if (!String.IsNullOrEmpty(value))
                        {
                            rgs[index] = value;
                        }
                    }
                }
            }
            string line = String.Join(m_separator, rgs);
            m_sw.WriteLine(line);
            // Each entry is flushed at once so that shared readers and readLog can see it.
            m_sw.Flush();
            return line;
        }

        /// <summary>
        /// Creates a line of column headers from the parameter names and their units separate by the
        /// value separator character.
        /// </summary>
        private void WriteLogHeader()
        {
            if (m_parameters != null)
            {
                String[] rgs = new string[m_parameters.Count];
                String units = null;

                for (int index = 0; index < m_parameters.Count; index++)
                {
                    if (m_units != null)
                        units = m_units[m_parameters.GetKey(index)];
                    if (String.IsNullOrEmpty(units))
                        rgs[index] = m_parameters.Get(index);
                    else
                        rgs[index] = String.Format("{0} [{1}]", m_parameters.Get(index), units);
                }
                m_sw.WriteLine(String.Join(m_separator, rgs));
                m_sw.Flush();
            }
        }

        public void OnLogEntry(object sender, ALRATO.NamedEventArgs baseValue)
        {
            object n = null;
            // Nothing is written unless "Data" holds an object array.
            object[] values = baseValue.Value("Data", n) as object[];
            if (values != null)
            {
                try
                {
                    
                    String entry = WriteLogEntry(values);

                    ALRATO.NamedEventArgs value = new ALRATO.NamedEventArgs("UnitID", this.m_unitName, "Type", this.m_unitType, "Network", this.m_unitNetwork,
                        "Data", entry);
                    // The entry is published under the unit name on the "<log>.Entry" interface.
                    // Any failure is logged rather than rethrown.
                    ALRATO.EventBus.GetObject(String.Format("{0}.Entry", m_logName)).Event(this.m_unitName).Raise(this, value);
                }
                catch (Exception x)
                {
                    // Log event here!
                    ALRATO.EventBus.Log("Exception", String.Format("UnitLogs: {0}", m_logName), "Log entry could not be written to: " + this.m_fileName, x);
                }
            }
        }

        private String[] readLog()
        {
            StringCollection lines = new StringCollection();

            try
            {
                 // The reader is not disposed because disposing it would also close the stream
                 // that m_sw writes to. Detecting the byte order mark lets it read the Unicode
                 // text that the writer produces.
                 StreamReader sr = new StreamReader(m_sw.BaseStream, true);
                sr.BaseStream.Seek(0, SeekOrigin.Begin);

                String line = sr.ReadLine();
                if (line != null)
                {// skip headers
                    while ((line = sr.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                }
            }
            catch (Exception x)
            {
                // Log event here!
                ALRATO.EventBus.Log("Exception", String.Format("UnitLogs: {0}", m_logName), "Log could not be read: " + this.m_fileName, x);
                // On a read failure an empty array is returned, so callers still publish their
                // data with no lines.
                return new String[0];
            }
            string[] results = new string[lines.Count];
            lines.CopyTo(results, 0);
            return results;
        }

        public void OnLogData(object sender, ALRATO.NamedEventArgs baseValue)
        {
            // This responds only when a handler is being added. It sends that handler the full
            // current snapshot directly.
            if (baseValue.Value("Added", false) && m_parameters != null)
            {
                object n = null;
                EventHandler h = baseValue.Value("Handler", n) as EventHandler;
                if (h != null)
                {
                    ALRATO.NamedEventArgs value = new ALRATO.NamedEventArgs("UnitID", this.m_unitName, "Type", this.m_unitType, "Network", this.m_unitNetwork,
                        "Parameters", m_parameters, "Units", m_units,
                        "FileName", this.m_fileName);
                    value.Add("Directory", m_directory);
                    value.Add("Data", readLog());
                    h(this, value);
                }
            }
        }
    }
}
