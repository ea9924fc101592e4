using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Logger
{
    /// <summary>
    /// Specifices the setup for network loggers.
    /// </summary>
    internal class NetworkLoggerSetupState
    {
        #region Defines

        /// <summary>
        /// Prefix of every generated file name; see AutoparaFilename.
        /// </summary>
        private const string LOG_NAME = "AutoCnf";

        #endregion

        private NameValueCollection m_APParameterSettings;
        private NameValueCollection m_ParameterUnits ;
        private NameValueCollection m_ParameterSettings;

        private string m_directory;
        private string m_cnfDirectory;
        private string m_cnfName;
        private string m_Network;
        private string m_cnfTitle ;
        private bool m_statuswindowcheck;
        private string m_APfilename;
        private bool m_Autoparalogrunning;
        /// <summary>
        /// In seconds; 15 unless set.
        /// </summary>
        private int m_logInterval = 15;
        private string m_selectedConfiguration = "";

        private Dictionary<string,string> m_UnitConfigInfo = new Dictionary<string,string>();
        /// <summary>
        /// Static, so every instance shares one dictionary of unit settings.
        /// </summary>
        private static Dictionary<string, UnitLoggerSetupState> m_LoggerSettings = new Dictionary<string,UnitLoggerSetupState>();

        /// <summary>
        /// Initial constructor - adds standard default columns to log.
        /// </summary>
        public NetworkLoggerSetupState()

        {
            // The parameter list always starts with the line-number and PC-time columns, in that
            // order. Columns added later follow them.
            m_ParameterUnits = new NameValueCollection();
            m_APParameterSettings = new NameValueCollection();
            m_APParameterSettings.Add("line.number", MMIPlugin.Resources.MMIPlug_in.LG_Line);
            m_APParameterSettings.Add("pc.time", MMIPlugin.Resources.MMIPlug_in.LG_Time);
        }

        /// <summary>
        /// Sets the LogFile name for the autoparalog.
        /// </summary>
        public void SetAutoParaFileName(string name)
        {
            // Stores the name exactly as given, unlike the AutoparaFilename setter, which builds a
            // stamped name.
            m_APfilename = name;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the log interval time in seconds.
        /// </summary>
        public int logInterval
        {            
            set { m_logInterval = value; }
            get { return m_logInterval; }

        }

        /// <summary>
        /// Gets or sets the current Autoconfiguration seleceted by User.
        /// </summary>
        public string SelectedConfiguration
        {
            get { return m_selectedConfiguration; }
            set
            {
                m_selectedConfiguration = value;               
               
            }
        }

        /// <summary>
        /// Gets or sets the collection of Unit parameter available to be logged.
        /// </summary>
        public NameValueCollection parameterUnits
        {
            get { return m_ParameterUnits; }
            set { m_ParameterUnits = value; }
        }


        /// <summary>
        /// Gets or sets the list of AutoParaLogs.
        /// </summary>
        public NameValueCollection APParameterSettings
        {
            get { return m_APParameterSettings; }
            set { m_APParameterSettings = value; }
        }

        /// <summary>
        /// Name of directory where the logfiles should be stored.
        /// </summary>
        public string Directory
        {
            get { return m_directory; }
            set { m_directory = value; }
        }

        /// <summary>
        /// Name of directory where the logfiles of AutoConfigure should be stored.
        /// </summary>
        public string APConfigDirectory
        {
            get { return m_cnfDirectory; }
            set { m_cnfDirectory = value; }
        }

        /// <summary>
        /// Name of the configurartion file in the Equipment's directory.
        /// </summary>
        public string ConfigFileName
        {
            get { return m_cnfName; }
            set { m_cnfName = value; }
        }

        /// <summary>
        /// Name of original logfile
        /// </summary>
        public string AutoparaFilename
        {
            get { return m_APfilename; }
            set 
            {
                // Layout is "AutoCnf <value> <dd_MMMyyyy> <short time>". The stamp is taken when
                // the setter runs, not when the file is created.
                string tmp = string.Format("{3} {2} {0} {1}"
                                         , DateTime.Now.ToString("dd_MMMyyyy")
                                         , DateTime.Now.ToShortTimeString()
                                         , value,
                                         LOG_NAME);
                // Dots and colons become underscores and ".csv" is appended. Example: value
                // "Net.1" with time "14:30" gives "AutoCnf Net_1 <date> 14_30.csv".
                m_APfilename = string.Format("{0}.csv"
                                                        , tmp.Replace('.', '_').Replace(':', '_').Replace("\\\\_\\", "_")); }
        }

        /// <summary>
        /// Boolean flag representing if the autoparalog is running or not.
        /// </summary>
        public bool AutoParaLogRunningStatus
        {
            get { return m_Autoparalogrunning; }
            set { m_Autoparalogrunning = value; }
        }

        /// <summary>
        /// Display Name of the network the logfiles are related to.
        /// </summary>
        public string Network
        {
            get { return m_Network; }
            set { m_Network = value; }
        }

      

        /// <summary>
        /// Flag displaying if the logging window can be viewed
        /// </summary>
        public bool StatusWindowCheck
        {
            set { m_statuswindowcheck = value; }
            get { return m_statuswindowcheck; }
        }
       

        /// <summary>
        /// Gets or sets name of configuration
        /// </summary>
        public string ConfigTitle
        {
            get { return m_cnfTitle; }
            set { m_cnfTitle = value; }
        }

        /// <summary>
        /// Gets or sets the configuration information per unit.
        /// </summary>
        public Dictionary<string, string> UnitsConFiguration
        {
            get { return m_UnitConfigInfo; }
            set 
            { 
                // Replaces the reference; callers holding the previous dictionary keep the old
                // one.
                m_UnitConfigInfo = value;
              
            }
        }

        #endregion
    }
}
