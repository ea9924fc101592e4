using System;

using Tools;

namespace MMIPlugin
{
    /// <summary>
    /// Handles the details of the unit connected to the AutoParaLog application.
    /// </summary>
    public class NetworkUnit
    {
        /// <summary>
        /// The handlers are only stored here; this class never subscribes or invokes them.
        /// </summary>
        private EventHandler m_errorHandler;
        private EventHandler m_startLogHandler;
        private EventHandler m_stopLogHandler;
        
        private string m_type;
        private string m_id;
        private string m_displayName;
        private string m_productName;
        private bool m_IsRunning;
        private ParameterData m_ParmInfo;
        private bool m_APCompleted;

        /// <summary>
        /// Constructor of the NetworkUnit.
        /// </summary>
        /// <param name="id">ID used to locate the unit in Node network</param>
        /// <param name="type">Baby, Camera, Decoder, Monitor, CuffPod, ... </param>
        /// <param name="productName">Product Name of the unit for e.g., "Baby Alarm"</param>
        /// <param name="name">Display name of the unit</param>
        public NetworkUnit(string id, string type, string productName, string name)
        {
            m_id = id;
            m_type = type;
            m_productName = productName;
            m_displayName = name;
            // Created once; the property has no setter, so the same instance lasts as long as the
            // unit.
            m_ParmInfo = new ParameterData();
        }

        public bool APCompleted
        {
            get { return m_APCompleted; }
            set { m_APCompleted = value; }
        }

        /// <summary>
        /// Property to check IsRunning flag.
        /// </summary>
        public bool IsRunning
        {
            get { return m_IsRunning; }
            // Set from outside only; nothing in this class changes it.
            set { m_IsRunning = value; }
        }

        /// <summary>
        /// Getter for the unit paramters information.
        /// </summary>
        /// <returns>Parameter Information</returns>
        public ParameterData ParmInfo
        {
            get { return m_ParmInfo; }
        }

        /// <summary>
        /// Gets the unit's product name.
        /// </summary>
        public string ProductName
        {
            get { return m_productName; }
        }

        /// <summary>
        /// Gets or sets the display name of the unit.
        /// </summary>
        public string Name
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }

        /// <summary>
        /// Gets or sets the id of the unit.
        /// </summary>
        public string Id
        {
            get { return m_id; }
            // Changing Id does not re-key any dictionary that already holds this unit.
            set { m_id = value; }
        }

        /// <summary>
        /// Gets or sets the type of the unit.
        /// </summary>
        public string Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Gets or sets the errorHandler for the unit. This error handler
        /// will be executed whenever an error is received from unit about
        /// this unit.
        /// </summary>
        public EventHandler ErrorHandler
        {
            get { return m_errorHandler; }
            set { m_errorHandler = value; }
        }

        /// <summary>
        /// Gets or sets the logEntryCorrect for the unit. This handler
        /// will be executed whenever an informaiton is received from unit(if
        /// AutoParaLog is running).
        /// </summary>
        public EventHandler startLogHandler
        {            
            get { return m_startLogHandler; }
            set { m_startLogHandler = value; }
        }


        /// <summary>
        /// Gets or sets the logEntryCorrect for the unit. This handler
        /// will be executed whenever an informaiton is received from unit(if
        /// AutoParaLog is running).
        /// </summary>
        public EventHandler stopLogHandler
        {
            get { return m_stopLogHandler; }
            set { m_stopLogHandler = value; }
        }
    }
}
