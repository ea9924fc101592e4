/*
 * Holds the settings for two CSV logs, a parameter log and an automatic-parameter log, as mutable
 * properties: parameters and units to record, directories, configuration names, interval and
 * running flags. The constructor seeds both parameter collections with line-number and PC-time
 * entries. Names given to Filename or AutoparaFilename are stamped with the current date and time
 * and get a .csv extension, while SetFileName and SetAutoParaFileName store a name unchanged.
 */
using System;
using System.Collections.Specialized;
using System.IO;

using MMIPlugin.Resources;

namespace Logger
{
  public class UnitLoggerSetupState
    {
        private const string LOG_NAME = "AutoCnf";
        private NameValueCollection m_APParameterSettings;
        private NameValueCollection m_ParameterSettings;
        private NameValueCollection m_ParameterUnits;
        private string m_directory;
        private string m_cnfDirectory;
        private string m_cnfName;
        private string m_cnfTitle;
        private string m_filename;
        private string m_APfilename;
        /// <summary>
        /// Default interval is 15; the class only stores it and does not use it.
        /// </summary>
        private int m_logInterval = 15;
        private bool m_running;
        private bool m_Autoparalogrunning;
        private string m_selectedConfiguration = "";

        public UnitLoggerSetupState()
        {
            m_ParameterSettings = new NameValueCollection();
            m_ParameterUnits = new NameValueCollection();
            m_APParameterSettings = new NameValueCollection();
            // Both collections get the same two entries, keyed "line.number" and "pc.time", with
            // display text from the resources, so each log starts with them before any user
            // choices are added.
            m_ParameterSettings.Add("line.number", MMIPlug_in.LG_Line);
            m_ParameterSettings.Add("pc.time", MMIPlug_in.LG_Time);
            m_APParameterSettings.Add("line.number", MMIPlug_in.LG_Line);
            m_APParameterSettings.Add("pc.time", MMIPlug_in.LG_Time);
        }

        /// <summary>
        /// Skips the stamping done by the Filename setter, so the name is stored exactly as given.
        /// </summary>
        public void SetFileName(string name)
        {
            m_filename = name;
        }
        public void SetAutoParaFileName(string name)
        {
            m_APfilename = name;
        }
        public int logInterval
        {
            get { return m_logInterval; }
            set { m_logInterval = value; }
        }
        public string SelectedConfiguration
        {
            get { return m_selectedConfiguration; }
            set { m_selectedConfiguration = value; }
        }
        public NameValueCollection parameterSettings
		  {
			 get { return m_ParameterSettings; }
			 set { m_ParameterSettings = value; }
		  }

        public NameValueCollection parameterUnits
        {
            get { return m_ParameterUnits; }
            set { m_ParameterUnits = value; }
        }

        public NameValueCollection APParameterSettings
        {
            get { return m_APParameterSettings; }
            set { m_APParameterSettings = value; }
        }

        public string Directory
        {
            get { return m_directory; }
            set { m_directory = value; }
        }
        public string ConfigDirectory
        {
            get { return m_cnfDirectory; }
            set { m_cnfDirectory = value; }
        }
        public string ConfigTitle
        {
            get { return m_cnfTitle; }
            set { m_cnfTitle = value; }
        }
        public string ConfigFileName
        {
            get { return m_cnfName; }
            set { m_cnfName = value; }
        }
        public string Filename
        {
            get { return m_filename; }
            set
            {
                // The name comes first and then the culture's long date and time, e.g. a value of
                // "Run" gives "Run <date> <time>". Dots and colons then become underscores so the
                // result can be a file name, e.g. "14:05:09" becomes "14_05_09".
                string dtStamp = string.Format("{2} {0} {1}", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString(), value);
                m_filename = string.Format("{0}.csv", dtStamp.Replace('.', '_').Replace(':', '_'));
            }
        }

        public string AutoparaFilename
        {
            get { return m_APfilename; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Order is LOG_NAME, value, date as dd_MMMyyyy, then time as hh_mm_ss, giving
                    // "AutoCnf <value> <date> <time>" before ".csv" is added.
                    string dtStamp = string.Format("{3} {2} {0} {1}",
                                                   DateTime.Now.ToString("dd_MMMyyyy"),
                                                   DateTime.Now.ToString("hh_mm_ss"), value, LOG_NAME);
                    m_APfilename = string.Format("{0}.csv", dtStamp.Replace('.', '_').Replace(':', '_').Replace("\\\\_\\", "_"));
                }
                else
                {
                    // A null or empty value is stored as is, so the automatic-parameter file name
                    // can be cleared without being stamped.
                    m_APfilename = value;
                }
            }
        }
        public bool IsRunning
        {
            get { return m_running; }
            set { m_running = value; }
        }

        public bool AutoParaLogRunningStatus
        {
          get { return m_Autoparalogrunning; }
          set { m_Autoparalogrunning = value; }
        }
     }
}
