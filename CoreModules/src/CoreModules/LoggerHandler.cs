/*
 * Writes periodic log rows for one unit and raises each row as a "Log" event. A start event
 * supplies the column list, interval and file settings, and arms a repeating timer. Each tick
 * builds a row from the latest parameter definition and value list, then schedules a one-shot
 * timer that re-requests timed-out parameters. Deleting the unit pauses both timers and a new unit
 * with the same ID resumes them. A stop event, or deleting the unit's network, ends logging for
 * good.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Xml;
using ALRATO;
using Tools;

namespace CoreModules
{
    /// <summary>
    /// Renrenia for our LoggerHandler module.
    /// </summary>
    public class LoggerHandler : Renrenia.EventModule
    {
		const string XML_DISPLAY_NAME = "dname";
		const string XML_VALUE = "value";
		const string XML_DISPLAY = "display";
		const string XML_HELP = "help";
		const string XML_UNIT = "unit";
		const string XML_DEFAULT = "default";
		const string XML_MIN = "min";
		const string XML_MAX = "max";
		const string XML_TYPE = "type";
		const string XML_INIT = "init";
		const string XML_WRITE = "write";
		const string XML_EXPR = "expr";

		/// <summary>
		/// Parameter definition for the unit type, replaced when a different one arrives; until one
		/// arrives, no row is written.
		/// </summary>
		private IParameter m_Parameter = null;
        /// <summary>
        /// Holds the access level from the product key and the latest value list, and is passed
        /// into each attribute read while a row is built.
        /// </summary>
        private ParameterData m_ParmInfo = null;
        private ProductKey m_ProductKey = null;
		/// <summary>
		/// Names of parameters reported as timed out; names are added once and never removed, so
		/// each refresh pass checks all of them.
		/// </summary>
		private StringCollection m_DependencyList = null;
		private string m_unitType = null;
		private string m_unitName = null;
		private string m_unitNetwork = null;
		private string m_directory = null;
		private string m_filename = null;
		private NameValueCollection m_parameters = null;
		private NameValueCollection m_units = null;
		private int m_logInterval;
		private TimerCallback m_UpdateParameterLogHandler = null;
		private Timer m_LogTimer = null;
		private TimerCallback m_UpdateParameterHandler = null;
		private Timer m_UpdateTimer = null;
		/// <summary>
		/// Fills a "line.number" column; it advances only after a row is raised and is kept across
		/// pause and resume.
		/// </summary>
		private int m_lineNumber = 1;
		/// <summary>
		/// Set after the first row is raised and never reset in this class, so value-list updates
		/// trigger an immediate row only until one succeeds.
		/// </summary>
		private bool m_pageFinished = false;
		private bool m_loggerStarted = false;
		private bool m_loggerStopped = false;

        public LoggerHandler(string unitId, string unitType, string network)
            : base(5000, 5000, true) 
        {
            m_ParmInfo = new ParameterData();
			m_DependencyList = new StringCollection();
			m_unitNetwork = network;
			m_unitType = unitType;
			m_unitName = unitId;
			m_unitNetwork = network;
        }

        #region EventModule.InitInstance implementation
        protected override void InitInstance()
        {
            OnProductKeyList(this, null);
 			m_ParmInfo.AddParameterTimeoutHandler(new ParameterTimeoutHandler(OnParameterTimeout));
			Subscribe("ProductKey", "List", new NamedEventHandler(OnProductKeyList));
			Subscribe("Parameter.Object", m_unitType, new NamedEventHandler(OnParameterList));
			Subscribe("UnitLog.Stop", m_unitName, new NamedEventHandler(OnLoggerStop));
			Subscribe("Unit.Value.List", m_unitName, new NamedEventHandler(OnValueList));
			Subscribe("UnitLog.Start", m_unitName, new NamedEventHandler(OnLoggerStart));
			SubscribeChange("UnitLog.Start", m_unitName, new NamedEventHandler(OnLoggerStartSubscriber));
			Subscribe("Unit", "New", new NamedEventHandler(OnNewUnit));
			Subscribe("Unit", "Delete", new NamedEventHandler(OnDeleteUnit));
			Subscribe("Network", "Delete", new NamedEventHandler(OnDeleteNetwork));

			// Both timers start stopped; the log timer is armed by a start or new-unit event, the
			// update timer only after a row exists.
			m_UpdateParameterLogHandler = WrapTimer(new TimerCallback(OnUpdateParameterLogHandler));
			m_LogTimer = new Timer(m_UpdateParameterLogHandler,null,Timeout.Infinite,Timeout.Infinite);
			m_UpdateParameterHandler = WrapTimer(new TimerCallback(OnUpdateParameterHandler));
			m_UpdateTimer = new Timer(m_UpdateParameterHandler,null,Timeout.Infinite,Timeout.Infinite);
        }
        #endregion

        #region EventModule.ExitInstance implementation
        protected override void ExitInstance()
        {
			if (m_UpdateTimer != null)
			{
				m_UpdateTimer.Dispose();
				m_UpdateTimer = null;
			}
			if (m_LogTimer != null)
			{
				m_LogTimer.Dispose();
				m_LogTimer = null;
			}
			m_loggerStopped = true;
			m_loggerStarted = false;
			base.ExitInstance();
        }
        #endregion

        private bool InitProductKey()
        {
            bool isNewType = false;

			ProductKeys keyList = Renrenia.FactoryRegistry.GetObject("ProductKeys", new object[0]) as ProductKeys;
            string licenseKey = keyList.Lookup(m_unitType);

            // Access is cleared first, so a missing or invalid key leaves it at 0 and the result
            // is true only when a valid key's access is not 0, e.g. access 3 returns true.
            m_ParmInfo.Access = 0;
            if (!String.IsNullOrEmpty(licenseKey))
            {
                m_ProductKey = new ProductKey(licenseKey);
                if (m_ProductKey.Valid)
                {
                    isNewType = (m_ParmInfo.Access != m_ProductKey.Access);
                    m_ParmInfo.Access = m_ProductKey.Access;
                }
            }
            return isNewType;
        }

        private void ErrorEvent(string eventId, Exception ex)
        {
            // report an error event
            NamedEventArgs evtInfo = new NamedEventArgs(
                    "EventID", eventId,
                    "UnitType", m_unitType,
                    "UnitID", m_unitName,
                    "Network", m_unitNetwork,
                    "Exception", ex
                    );

            Event("Error.unit", m_unitName).Raise(this, evtInfo);
        }

		/// <summary>
		/// Builds one row with an entry for each key of m_parameters, in the same order, and raises
		/// it as the unit's log entry.
		/// </summary>
		private void AddLogEntry()
		{
			// m_parameters is set by the start event before any line is written.
			object[] data = new object[m_parameters.Count];
			IValue val = null;
			if (m_Parameter == null) return;

			try
			{
				for (int i = 0; i < m_parameters.Count; i++)
				{
					IValue val2;
					IValue val3;
					string key = m_parameters.GetKey(i);
					if (key == "pc.time")
					{
						data[i] = DateTime.Now;
						continue;
					}

					if (key == "line.number")
					{
						data[i] = m_lineNumber;
						continue;
					}

					// An unknown key becomes "-" just like a value the access level may not log,
					// so columns stay aligned with m_parameters.
					val = m_Parameter.Parameter.Attributes.Object(key);
					if (val != null)
					{
						Access access = m_Parameter.GetAccessRights(val.Name, m_ParmInfo.Access);
						if (access.Log)
						{
							val2 = val.Attributes.Attribute(XML_DISPLAY);
							if (val2 == null)
							{
								val2 = val;
							}
							else if (val2.Type == ObjType.ENUM)
							{
								// For an enum display, the unnamed attribute is read unless the
								// nested display's lowercased text equals "expr"; a missing nested
								// display also selects the unnamed attribute.
								val3 = val2.Attributes.Attribute(XML_DISPLAY);
								if (val3 != null)
								{
									if (val3.String(XML_DISPLAY, m_ParmInfo).ToLower(m_ThreadObj.CurrentCulture) != XML_EXPR)
										val2 = val2.Attributes.Attribute("");
								}
								else
									val2 = val2.Attributes.Attribute("");
							}
							data[i] = val2.Object(XML_VALUE, m_ParmInfo);
						}
						else
						{
							data[i] = "-";
						}
					}
					else
					{
						data[i] = "-";
					}
				}

				NamedEventArgs logEntry = new NamedEventArgs(
					"UnitID", m_unitName,
					"Type", m_unitType,
					"Network", m_unitNetwork,
					"Data", data
					);
				Event("Log", m_unitName + ".UnitLog.Entry").Raise(this, logEntry);
				m_pageFinished = true;
				m_lineNumber++;
			}
			catch (ParameterMissingException pex)
			{
				// request missing parameter
				NamedEventArgs reqInfo = new NamedEventArgs(
						"Name", pex.Message,
						"UnitID", m_unitName
						);

				// A missing parameter aborts the whole row: the name in the exception message is
				// requested and no row is raised, so the next tick retries with the same line
				// number.
				Event("Unit.Parameter.Request", m_ProductKey.ProductTypeID(m_unitType)).Raise(this, reqInfo);
			}
			catch (Exception innerEx)
			{
				// Other failures stop the logger only once a parameter lookup has run, after
				// logging the exception wrapped with that parameter's XML; a failure before any
				// lookup is swallowed.
				if (val != null)
				{
					XmlNode oNode = val.Attributes.Attr["@THIS"].Object(null, null) as XmlNode;
					if (oNode != null)
						innerEx = new Exception(oNode.OuterXml, innerEx);
					EventBus.Log("Exception","LoggerHandler","UpdatePage failed",innerEx);
					NamedEventArgs errorInfo = new NamedEventArgs(
							"UnitID", m_unitName,
							"Network", m_unitNetwork,
							"Type", m_unitType
							);
					Event("UnitLog.Stop", m_unitName).Raise(this, errorInfo);
				}
			}
		}

        private void OnValueList(object sender, NamedEventArgs baseValue)
        {
            // While started and before any row has succeeded, each new value list triggers a row
            // at once, retrying a row that lacked data.
            m_ParmInfo.Values = baseValue.Value<object>("ValueList", null) as Dictionary<string, ParameterDataItem>;
			if (!m_pageFinished && m_loggerStarted) 
				OnUpdateParameterLogHandler(null);
        }

        private void OnParameterList(object sender, NamedEventArgs baseValue)
        {
            IParameter param = baseValue.Value<object>("Parameter", null) as IParameter;
            if ((param != null) && (param != m_Parameter))
            {
                m_Parameter = param;
            }
        }

        private void OnProductKeyList(object sender, NamedEventArgs baseValue)
        {
            InitProductKey();
        }

        private void OnLoggerStart(object sender, NamedEventArgs baseValue)
        {
			// Only the first start is accepted; later ones while running, and all after a stop,
			// are ignored.
			if (m_loggerStarted == false && m_loggerStopped == false)
			{
				m_directory = baseValue.Value<string>("Directory", string.Empty);
				m_logInterval = baseValue.Value<int>("LogInterval", 0);
				m_filename = baseValue.Value<string>("FileName", string.Empty);
				m_parameters = baseValue.Value<object>("Parameters", null) as NameValueCollection;
				m_units = baseValue.Value<object>("Units", null) as NameValueCollection;
				m_loggerStarted = true;
				Log("Info", "UnitLog started.");
				// With LogInterval 10 the timer first fires after 10000 ms, then every 10000 ms;
				// the direct call below writes the first row at once.
				m_LogTimer.Change(m_logInterval * 1000, m_logInterval * 1000);
				OnUpdateParameterLogHandler(null);
			}
        }

		private void OnLoggerStop(object sender, NamedEventArgs baseValue)
		{
			Log("Info", "UnitLog stopped.");
			// A stop is final: subscriptions are dropped, timers disposed and m_loggerStopped set.
			// The arguments are not read, so a network deletion passes null.
			UnSubscribeAll();
			if (m_UpdateTimer != null)
			{
				m_UpdateTimer.Dispose();
				m_UpdateTimer = null;
			}
			if (m_LogTimer != null)
			{
				m_LogTimer.Dispose();
				m_LogTimer = null;
			}
			m_loggerStarted = false;
			m_loggerStopped = true;
			Stop();
		}

		private void OnUpdateParameterHandler(Object state)
		{
			ParameterDataItem paramInfo = null;
			NamedEventArgs evtInfo = null;

			foreach (string paramName in m_DependencyList)
			{
				if (m_ParmInfo.Values.TryGetValue(paramName, out paramInfo))
				{
					// A request is raised only for a timed-out entry not already requested; names
					// missing from the value list are skipped.
					if (paramInfo.IsTimeOut() && !paramInfo.IsRequested)
					{
						evtInfo = new NamedEventArgs(
								"Name", paramName,
								"UnitID", m_unitName
								);

						Event("Unit.Parameter.Request", m_ProductKey.ProductTypeID(m_unitType)).Raise(this, evtInfo);
					}
				}
			}
		}

		private void OnUpdateParameterLogHandler(Object state)
		{
			AddLogEntry();
			if (m_pageFinished)
			{	// if there are time out parameters, we need to update them.
				// The refresh runs one second per dependency before the next row: LogInterval 10
				// with 3 names waits 7000 ms; an interval of 2 with 3 names runs it at once. It is
				// scheduled after every tick once any row exists, even if this tick's row failed.
				if (m_logInterval > m_DependencyList.Count)
					m_UpdateTimer.Change((m_logInterval - m_DependencyList.Count) * 1000, Timeout.Infinite);
				else
					OnUpdateParameterHandler(null);
			}
		}
        
		private void OnParameterTimeout(object sender, ParameterTimeoutEventArgs baseValue)
		{
			if (m_DependencyList.Contains(baseValue.Name) == false)
				m_DependencyList.Add(baseValue.Name);
		}

		private void OnLoggerStartSubscriber(object sender, NamedEventArgs baseValue)
		{
			// When a handler is newly added to this unit's start event after settings were
			// received, only that handler is called with the current settings.
			if (baseValue.Value<bool>("Added", false) && m_parameters != null && m_loggerStopped == false)
			{
				EventHandler OnLoggerStart = baseValue.Value<object>("Handler", null) as EventHandler;
				if (OnLoggerStart != null)
				{
					NamedEventArgs info = new NamedEventArgs(
					   "UnitID", m_unitName,
                       "Type", m_unitType,
					   "Network", m_unitNetwork,
					   "Parameters", m_parameters,
					   "Units", m_units,
					   "FileName", m_filename
					 );
					info.Add("LogInterval", m_logInterval);
					info.Add("Directory", m_directory);

					OnLoggerStart(this, info);
				}
			}
		}

		/// <summary>
		/// Resumes logging when its unit reappears. Unlike a start, this writes no line at once;
		/// the timer fires immediately instead. A unit announced before the first start is left to
		/// that start.
		/// </summary>
		private void OnNewUnit(object sender, NamedEventArgs baseValue)
		{
			string unitId = baseValue.Value<string>("UnitID", ""); ;
			if (m_unitName == unitId && m_loggerStarted == false && m_parameters != null)
			{
				// The line number is not reset, so rows continue counting where they paused.
				m_LogTimer.Change(0, m_logInterval * 1000);
				m_loggerStarted = true;
			}
		}

		private void OnDeleteUnit(object sender, NamedEventArgs baseValue)
		{
			string unitId = baseValue.Value<string>("UnitID", ""); ;
			if (m_unitName == unitId && m_loggerStarted == true)
			{
				// Timers are paused rather than disposed and settings are kept, so a new unit with
				// the same ID can resume.
				m_LogTimer.Change(Timeout.Infinite, Timeout.Infinite);
				m_UpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
				m_loggerStarted = false;
			}
		}

		private void OnDeleteNetwork(object sender, NamedEventArgs baseValue)
		{
			string networkId = baseValue.Value<string>("Name", ""); ;
			if (m_unitNetwork == networkId)
			{ 
				// Deleting the unit's network ends logging permanently through the stop path.
				OnLoggerStop(this, null);
			}
		}
    }
}
