/*
 * Runs a scripted configuration or test of one unit from an XML section, or captures the unit's
 * current configurable values into that section, and records both in the unit's test log. A
 * TestLog.Start event picks the mode. In script mode TestHandler walks TEST, SET, GET, EVAL and
 * SLEEP elements through a stack of StackClass frames, and each asynchronous step resumes through
 * a wrapped ack handler, the sleep timer or the request timer. In upload mode UploadParameters
 * empties the section, adds one SET element per readable, configurable parameter and saves it. A
 * value found missing during a read is requested from the unit, and the step that needed it runs
 * again on the ack. SendTestResult ends a run and, for AutoConfigure runs, also reports
 * per-network AutoparaLog results.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Threading;
using System.Xml;
using ALRATO;
using Tools;
using Renrenia;

namespace CoreModules
{
    /// <summary>
    /// Core module for interpreting specified configuration files. The module is 
    /// capable of setting parameters and running validation tests of configured parameters.
    /// </summary>
    public class UnitConfigurationHandler : EventModule
    {
        /// <summary>
        /// Name of the attribute inside the parameter definition where human-readable form 
        /// of the parameter name is to be found.
        /// </summary>
        private const string XML_DISPLAY_NAME = "dname";
        /// <summary>
        /// Name of the attribute inside the parameter definition where value of a parameter is to be found.
        /// </summary>
        private const string XML_VALUE = "value";
        /// <summary>
        /// Attribute that, when a parameter has it, is read in place of the parameter itself for
        /// the values that are logged, pre-read or evaluated; without it the parameter object is
        /// read directly.
        /// </summary>
        private const string XML_DISPLAY = "display";
        /// <summary>
        /// Name of the attribute inside the parameter definition where free-form help-info is to be found.
        /// </summary>
        private const string XML_HELP = "help";
        /// <summary>
        /// Name of the attribute inside the parameter definition where info of the measuring unit of the parameter is to be found. 
        /// </summary>
        private const string XML_UNIT = "unit";
        /// <summary>
        /// Name of the attribute inside the parameter definition where the default value of the parameter is defined.
        /// </summary>
        private const string XML_DEFAULT = "default";
        /// <summary>
        /// Name of the attribute inside the parameter definition where the lower limit of the parameter value is to be found.
        /// </summary>
        private const string XML_MIN = "min";
        /// <summary>
        /// Name of the attribute inside the parameter definition where the upper limit of the parameter value is to be found.
        /// </summary>
        private const string XML_MAX = "max";
        /// <summary>
        /// Name of the attribute inside the parameter definition where the type of the parameter is to be found.
        /// The type is indicated with a single character or number. An int-type parameter is marked with the character 'i' for example.
        /// </summary>
        private const string XML_TYPE = "type";
        /// <summary>
        /// Name of the attribute inside the parameter definition where the init-value of the parameter is to be found.
        /// The init-value means the value of the parameter when the unit is started. This value is sent to the unit when the
        /// unit in powered.
        /// </summary>
        private const string XML_INIT = "init";
        /// <summary>
        /// Name of the attribute inside the parameter definition where the update of a paramater value causes the handler module to save the value in the backed-up parameter file.
        /// </summary>
        private const string XML_WRITE = "write";
        /// <summary>
        /// Name of the attribute where an expression of the parameter value is defined.
        /// </summary>
        private const string XML_EXPR = "expr";
        /// <summary>
        /// Tag name of XML configuration nodes which define that the value read from the unit are to be validated if it is within specified limits.
        /// If it is not, the configuration process / test is stopped and the result generated.
        /// </summary>
        private const string XML_CNF_EVAL = "EVAL";
        /// <summary>
        /// Tag name of XML configuration nodes where the parameter values are to be updated to units.
        /// </summary>
        private const string XML_CNF_SET = "SET";
        /// <summary>
        /// Tag name of an XML configuration node which indicates end of the current section.
        /// Note: There might be more than one END tag close to each other and the handler will close repeatadly the 
        /// configuration section until no second END tag can be found.
        /// </summary>
        private const string XML_CNF_END = "END";
        /// <summary>
        /// Tag name of an XML configuration node which starts a new logged test section.
        /// </summary>
        private const string XML_CNF_TEST = "TEST";
        /// <summary>
        /// Tag name of the attribute where the configuration scheme expects to find the parameter name.
        /// </summary>
        private const string XML_ATTR_PARAMETER = "parameter";
        /// <summary>
        /// Tag name of the attribute where the HANDLER expects to find the minimum accepted value of the parameter. 
        /// For example:
        /// <EVAL parameter="demo.uint" min="1" />
        /// </summary>
        private const string XML_ATTR_MIN = "min";
        /// <summary>
        /// Tag name of the attribute where the HANDLER expects to find the maximum accepted value of the parameter. 
        /// For example:
        /// <EVAL parameter="demo.uint" max="3" />
        /// A parameter can be checked against minimum and maximum values simultaneously as well.
        /// </summary>
        private const string XML_ATTR_MAX = "max";
        /// <summary>
        /// Tag name of XML attribute which is expecting a value of a parameter which is to be set or validated.
        /// </summary>
        private const string XML_ATTR_VALUE = "value";
        /// <summary>
        /// Name of the attribute of a configuration scheme node where the HANDLER expects to find the value
        /// of how the generated result (report) is to be hidden. The values can be 'HIDE' or 'CONTINUE'.
        /// </summary>
        private const string XML_ATTR_ONFAIL = "onfail";
        /// <summary>
        /// Name of the attribute of a configuration scheme node where the HANDLER expects to find the value defining 
        /// if the generated report is hidden after the valid node has been executed. 
        /// </summary>
        private const string XML_ATTR_ONOK = "onok";
        /// <summary>
        /// Value of an XML attribute where to indicate that the generated report can be hidden.
        /// </summary>
        private const string XML_ATTR_VAL_HIDE = "HIDE";
        /// <summary>
        /// Value of an XML attribute where to indicate that the generated report is to be hidden and continue with the next node.
        /// </summary>
        private const string XML_ATTR_VAL_CONTINUE = "CONTINUE";

        /// <summary>
        /// Parameters of the last TestLog.Start. Besides being stored, it is used only by
        /// OnLoggerStartSubscriber, which forwards it and acts only when it is non-null.
        /// </summary>
        private NameValueCollection m_parameters;
        private String m_unitName;
        private String m_unitType;
        private String m_unitNetwork;
        /// <summary>
        /// Line number given by the second constructor; the first constructor leaves it 0.
        /// SendResultForAP raises AutoparaLog.Result only when m_icount equals it, and
        /// OnAPConfigurationStop resets it to 0.
        /// </summary>
        private int m_lineNumberAP;
        /// <summary>
        /// First column of each row that LogEntryForAP writes; it is set only by the second
        /// constructor.
        /// </summary>
        private int m_APLogCounter;
        /// <summary>
        /// Row number of the unit's test log. It is raised by one before each row, including the
        /// two rows that UploadConfigurationNew writes itself.
        /// </summary>
        private int m_lineNumber;

        private String m_configurationName;
        private String m_NetworkName;
        private String m_directory;
        private String m_filename;
        /// <summary>
        /// Outcome of the current run. It is set true at start and on a completed upload, and set
        /// false by failure paths. An EVAL failure passed over with onfail="CONTINUE" also clears
        /// it, while a SET or timeout failure passed over that way does not.
        /// </summary>
        private bool m_testSuccess;
        private NameValueCollection m_APparameters;
        private String m_APfilename;
        private String m_APLogname;
        /// <summary>
        /// Error text reported with AP results and status. It is taken from an ack's Info or set to
        /// fixed texts such as term_eval_fail; TestHandler's script-error path fills it only when
        /// it is still empty.
        /// </summary>
        private String m_APError;
        /// <summary>
        /// AutoConfigure flag of the run. When it is true, SendTestResult skips TestLog.Result and
        /// reports through SendResultForAP instead.
        /// </summary>
        private bool m_AutoParalog;
        private bool m_Showstatus;
        /// <summary>
        /// Unit count for AP reporting, taken from LastUnit of AutoparaLog.start or set through
        /// NetworkUnitcount. It is compared with m_lineNumberAP to pick the handler that raises
        /// AutoparaLog.Result.
        /// </summary>
        private int m_icount;
        private string m_Selectedconfiguration;
        /// <summary>
        /// Parameter list from the latest UploadParameters call, complete or not;
        /// UploadConfigurationNew reads its last key to show upload progress.
        /// </summary>
        public Dictionary<String, Object> parmList_ref = new Dictionary<string, object>();

        public delegate void showstatus(Myeventarg e);
        /// <summary>
        /// Raised by the script-mode LogEntry overload, carrying the running row count held in
        /// count.
        /// </summary>
        public event showstatus onshowstatus;
        /// <summary>
        /// Names requested during the current step. OnParameterTimeout throws only for names not in
        /// this list, so a retried step does not request the same value twice. The list is cleared
        /// whenever a step advances or is passed over.
        /// </summary>
        StringCollection m_ReqList;

        /// <summary>
        /// Wrapped TestHandler. Invoking it queues the next step instead of running it inside the
        /// caller, which is why several callers advance the frame right after invoking it.
        /// </summary>
        private EventHandler m_testHandler;
        private EventHandler m_setHandler;
        private EventHandler m_getHandler;
        private EventHandler m_reqHandler;
        /// <summary>
        /// Ack handler passed with requests raised during upload; it reruns UploadParameters.
        /// </summary>
        private EventHandler m_uploadHandler;

        /// <summary>
        /// Registered with m_parmInfo in InitInstance so that value reads can call
        /// OnParameterTimeout; OnSetParameter detaches it around one read.
        /// </summary>
        private ParameterTimeoutHandler m_parameterTimeoutHandler;
        private TimerCallback m_TimeOutHandler;
        /// <summary>
        /// One-shot timer armed by startTimeoutTimer after each set or request, and disarmed by
        /// stopTimeoutTimer when an ack arrives; it calls OnTimeOutHandler.
        /// </summary>
        private System.Threading.Timer m_TimeOutTimer;
        private TimerCallback m_SleepTimerHandler;
        /// <summary>
        /// One-shot timer armed by SLEEP steps; it calls OnSleepTimeHandler.
        /// </summary>
        private System.Threading.Timer m_SleepTimer;
        /// <summary>
        /// Used as the due time. Change replaces any pending countdown, so each new request gets
        /// the full period.
        /// </summary>
        private int m_requestParameterTimeout = 120 * 1000; // 120 Sec.
        /// <summary>
        /// Lets OnTimeOutHandler ignore a callback that fires after stopTimeoutTimer has run.
        /// </summary>
        private bool m_timeoutStarted;

        /// <summary>
        /// Current parameter definition from Parameter.Object. Until the first one arrives, script
        /// runs wait and uploads do not begin.
        /// </summary>
        private IParameter m_Parameter;
        /// <summary>
        /// Shared read context holding the cached unit values (replaced by each ValueList), the
        /// per-name array indexes used while reading, and the access level set by InitProductKey.
        /// </summary>
        private ParameterData m_parmInfo;
        private ProductKey m_ProductKey;
        /// <summary>
        /// Provides the sections that runs execute and, in upload mode, receives and saves the SET
        /// entries.
        /// </summary>
        private TestAndConfiguration m_Configure;

        /// <summary>
        /// Stack of script frames whose top frame's Element is the next step. TEST pushes a frame,
        /// a finished frame is popped, and an empty stack ends the run.
        /// </summary>
        private Stack<StackClass> m_LoopQueue;
        /// <summary>
        /// True while a run is active. OnConfigurationStart ignores new starts while it is set, and
        /// the set and upload ack handlers ignore late events once it is cleared.
        /// </summary>
        private bool m_running;
        /// <summary>
        /// Upload flag of the current run, from the start event. It routes logging to
        /// UploadConfigurationNew, gives timeouts their upload path and disables the reconnect and
        /// disconnect handling.
        /// </summary>
        private bool m_upload;
        /// <summary>
        /// Section element of the current run; upload mode empties it and adds SET entries to it.
        /// </summary>
        private XmlElement m_Configuration;
        private Dictionary<String, Object> m_APNetworkData = new Dictionary<string, object>();
        /// <summary>
        /// Last key of parmList_ref already shown by UploadConfigurationNew, so that each key is
        /// shown only once.
        /// </summary>
        private String LastDisplayValue;
        /// <summary>
        /// Set by UploadConfigurationNew when a successful RESULT is logged; the next REQ row then
        /// adds the closing END and RESULT rows.
        /// </summary>
        private bool IsConfigurationEnd;
        /// <summary>
        /// Name from the last END row in upload mode, reused for the closing END row.
        /// </summary>
        private string nameoffile;
        /// <summary>
        /// Number of script-mode rows, sent through onshowstatus.
        /// </summary>
        public int count;
        /// <summary>
        /// Status sent with the AP Status event. It is set to 1 by failure paths, 2 when the frame
        /// stack empties and 3 when the unit disconnects.
        /// </summary>
        private int m_confstatus = 0;
        /// <summary>
        /// Initializes a new instance of the <see cref="UnitConfigurationHandler"/> class.
        /// </summary>
        /// <param name="UnitType">Name of the unit type (FGM, SI10FGM, SI10SEU)</param>
        /// <param name="UnitID">Name of unit number</param>
        public UnitConfigurationHandler(string UnitType, string UnitID, string network)
            : base(1000, 1000, true) // all queues uses the same maximum size and grow-size...
        {
            // Only state is set here; no event is subscribed until InitInstance runs, which also
            // creates the wrapped handlers, the timers and the product key.
            m_parmInfo = new ParameterData();
            m_unitType = UnitType;
            m_unitName = UnitID;
            m_LoopQueue = new Stack<StackClass>();
            m_unitNetwork = network;
        }

        public UnitConfigurationHandler(string UnitType, string UnitID, string network, int lineno, int apLogCounter)
            : base(1000, 1000, true) // all queues uses the same maximum size and grow-size...
        {
            m_parmInfo = new ParameterData();
            m_unitType = UnitType;
            m_unitName = UnitID;
            m_LoopQueue = new Stack<StackClass>();
            m_unitNetwork = network;
            // lineno and apLogCounter matter only for AutoConfigure runs. SendResultForAP raises
            // AutoparaLog.Result when the unit count equals lineno, and LogEntryForAP writes
            // apLogCounter as the first column of each AP row.
            m_lineNumberAP = lineno;
            m_APLogCounter = apLogCounter;
        }

        /// <summary>
        /// Unit count for AutoparaLog reporting, shared with the LastUnit value of
        /// OnAPConfigurationStart. SendResultForAP compares it with lineno and sends it as Count,
        /// and LogEntryForAP sends it as TotalUnits.
        /// </summary>
        public int NetworkUnitcount
        {
            get
            {
                return m_icount;
            }
            set
            {
                m_icount = value;
            }
        }
        /// <summary>
        /// Activating the module
        /// </summary>
        protected override void InitInstance()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US", false);
            // The wrapped delegates, not the raw methods, are passed as AckHandler in request
            // events and invoked to re-enter the handler; ExitInstance releases them.
            m_setHandler = WrapHandler(OnSetParameter);
            m_getHandler = WrapHandler(OnGetParameter);
            m_reqHandler = WrapHandler(OnReqParameter);
            m_uploadHandler = WrapHandler(OnUploadParameters);
            m_ReqList = new StringCollection();

            // Unit-keyed subscriptions use the value m_unitName has at this moment; a later
            // OnAPConfigurationStart that replaces m_unitName does not subscribe again.
            Subscribe("Unit.Value.List", m_unitName, OnValueList);				// When a value is updated from a unit
            Subscribe("TestLog.Start", m_unitName, OnConfigurationStart);	// Configuration start event
            Subscribe("TestLog.Stop", m_unitName, OnConfigurationStop);		// Configuration stop event
            Subscribe("Terminate", m_unitName, OnTerminate);						// Kill process

            // Parameter definitions are subscribed by unit type, not unit ID.
            // OnParameterDefinition ignores a definition that is the same reference as the current
            // one.
            Subscribe("Parameter.Object", m_unitType, OnParameterDefinition);	// When unit is connected or a parameter definition is updated
            // SubscribeChange reports changes to the subscribers of this unit's TestLog.Start.
            // OnLoggerStartSubscriber uses it to hand the run's details to a subscriber that
            // attaches late.
            SubscribeChange("TestLog.Start", m_unitName, OnLoggerStartSubscriber);// When unit is connected or a parameter definition is updated

            // AutoparaLog events are subscribed by network name rather than by unit ID.
            Subscribe("AutoparaLog.start", m_unitNetwork, OnAPConfigurationStart);
            Subscribe("AutoparaLog.stop", m_unitNetwork, OnAPConfigurationStop);
            Subscribe("AutoparaLog.UnitConfigComplete", m_unitNetwork, OnAPConfigurationComplete);
            // Unit New and Delete are subscribed for all units; OnNewUnit and OnDeleteUnit compare
            // the event's UnitID with m_unitName themselves.
            Subscribe("Unit", "New", OnNewUnit);
            Subscribe("Unit", "Delete", OnDeleteUnit);

            // Sets the access level in m_parmInfo before any read. m_ProductKey stays null when no
            // key is found for this unit type.
            InitProductKey();

            // The TestAndConfiguration for this unit type supplies the sections read by
            // OnConfigurationStart and receives the SET elements written during upload.
            m_Configure = FactoryRegistry.GetObject("TestAndConfiguration", new object[] { m_unitType }) as TestAndConfiguration;
            m_testHandler = WrapHandler(TestHandler);

            // Attaching OnParameterTimeout to m_parmInfo lets a value read throw
            // ParameterMissingException back into the step that made it.
            m_parameterTimeoutHandler = new ParameterTimeoutHandler(OnParameterTimeout);
            m_parmInfo.AddParameterTimeoutHandler(m_parameterTimeoutHandler);
            m_TimeOutHandler = WrapTimer(OnTimeOutHandler);
            // Both timers start disarmed with an Infinite due time and are armed later with
            // Change: the request timer by startTimeoutTimer, the sleep timer by SLEEP steps.
            m_TimeOutTimer = new System.Threading.Timer(m_TimeOutHandler, null, Timeout.Infinite, Timeout.Infinite);

            m_SleepTimerHandler = WrapTimer(OnSleepTimeHandler);
            m_SleepTimer = new System.Threading.Timer(m_SleepTimerHandler, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Deactivating the module
        /// </summary>
        protected override void ExitInstance()
        {
            ReleaseHandler(m_testHandler);
            ReleaseHandler(m_setHandler);
            ReleaseHandler(m_getHandler);
            ReleaseHandler(m_reqHandler);

            m_Parameter = null;

            if (m_parmInfo != null)
            {
                m_parmInfo.Values.Clear();
                m_parmInfo.Index.Clear();

                m_parmInfo = null;
            }

            // Each wrapped timer callback is released before its timer is disposed and the field
            // set to null. Stop and the stop handlers call Change on these fields, so they must
            // not run after this point.
            ReleaseTimer(m_TimeOutHandler);
            if (m_TimeOutTimer != null)
            {
                m_TimeOutTimer.Dispose();
                m_TimeOutTimer = null;
            }

            ReleaseTimer(m_SleepTimerHandler);
            if (m_SleepTimer != null)
            {
                m_SleepTimer.Dispose();
                m_SleepTimer = null;
            }

            if (m_LoopQueue != null)
            {
                m_LoopQueue.Clear();
            }
            // Tells the parameter service for this unit type to drop this unit's session values when
            // the handler shuts down.
            NamedEventArgs args = new NamedEventArgs("Unit.Parameter.ClearSession", "", "UnitID", m_unitName);
            Event("Unit.Parameter.ClearSession", m_unitType).Raise(this, args);

            base.ExitInstance();
        }

        /// <summary>
        /// Stopping the handler - running test or configuration
        /// </summary>
        protected override void Stop()
        {
            // Both timers are disarmed so that no pending request timeout or SLEEP wake-up resumes
            // the cleared script.
            m_LoopQueue.Clear();
            m_running = false;
            stopTimeoutTimer();
            m_SleepTimer.Change(Timeout.Infinite, Timeout.Infinite);
            base.Stop();
        }

        /// <summary>
        /// Appends one SET element to m_Configuration with the parameter key, the value text from
        /// ToString and the display name built by UploadParameters. An array value arrives already
        /// joined, for example "1,2,3".
        /// </summary>
        private void SetConfigEntry(string name, object data, string dname)
        {
            m_Configure.AddElementToSection(m_Configuration, XML_CNF_SET, name, data.ToString(), dname);
        }

        /// <summary>
        /// Upload-mode worker that rebuilds the section from the current values. It clears the
        /// array index and collects values with ReadParameters. Only when every value is found does
        /// it write one SET entry per parameter, save, log END and end the run successfully. On a
        /// missing value, ReadParameters has already requested it and returns false.
        /// OnUploadParameters then calls this method again on the ack, restarting the walk from the
        /// first parameter. Entries are added only after a complete read, so a restarted walk never
        /// adds one twice.
        /// </summary>
        private void UploadParameters()
        {
            Dictionary<String, Object> parmList = new Dictionary<string, object>();
            IValue dir = m_Parameter.Parameter;

            try
            {
                m_parmInfo.Index.Clear();
                if (ReadParameters(dir, parmList))
                {
                    foreach (KeyValuePair<string, object> item in parmList)
                    {
                        string name;
                        string path;
                        string unit;

                        try
                        {
                            // The unit suffix turns a unit of "mm" into " [mm]". It is empty when
                            // the lookup throws, and it is appended only in the branch below,
                            // where the parameter has a group path.
                            unit = String.Format(" [{0}]", m_Parameter.Parameter.Attributes.String(item.Key, XML_UNIT, m_parmInfo));
                        }
                        catch
                        {
                            unit = "";
                        }

                        try
                        {
                            // The display name becomes "Group - Name [unit]" when GetPath returns
                            // a group, otherwise the bare display name. Any failure leaves an
                            // empty name rather than stopping the upload.
                            name = m_Parameter.Parameter.Attributes.String(item.Key, XML_DISPLAY_NAME, m_parmInfo);
                            path = m_Parameter.GetPath(item.Key);
                            if (!String.IsNullOrEmpty(path))
                            {
                                name = String.Format("{0} - {1}{2}", m_Parameter.Parameter.Attributes.String(path, XML_DISPLAY_NAME, m_parmInfo), name, unit);
                            }
                        }
                        catch
                        {
                            name = "";
                        }

                        SetConfigEntry(item.Key, item.Value, name);
                    }

                    // Saving happens once, after every entry is in place; the run is then marked
                    // successful and closed with END and the result.
                    m_Configure.Save();
                    m_testSuccess = true;

                    LogEntry(XML_CNF_END, m_configurationName, "", "", "");
                    SendTestResult();
                    m_running = false;
                }
                // parmList_ref is replaced even after an incomplete read, so
                // UploadConfigurationNew can show the last parameter reached; the old dictionary
                // is cleared before the swap.
                parmList_ref.Clear();
                parmList_ref = parmList;
            }
            catch (ParameterMissingException ex)
            {
                // A ParameterMissingException that reaches here is requested the same way
                // ReadParameters requests one, with m_uploadHandler as the ack and the timer
                // limiting the wait.
                startTimeoutTimer();
                NamedEventArgs args = new NamedEventArgs("Name", ex.Message, "UnitID", m_unitName, "AckHandler", m_uploadHandler);
                Event("Unit.Parameter.Request", m_unitType).Raise(this, args);
            }
            catch (Exception ex)
            {
                // Any other failure ends the upload as failed without saving.
                Log("Exception", "OnUploadParameters failed", ex);
                Log("Exception", "OnUploadParameters failed " + ex.StackTrace.ToString());
                m_running = false;
                m_testSuccess = false;
                SendTestResult();
            }
        }

        private void LogEntry(String command, String name, object val, object min, object max, Object ok, String error)
        {
            object value;
            string path;
            string rname;

            if (name != null)
            {
                try
                {
                    rname = m_Parameter.Parameter.Attributes.String(name, XML_DISPLAY_NAME, m_parmInfo);
                    path = m_Parameter.GetPath(name);
                    if (!String.IsNullOrEmpty(path))
                    {
                        rname = String.Format("{0} - {1}", m_Parameter.Parameter.Attributes.String(path, XML_DISPLAY_NAME, m_parmInfo), rname);
                    }
                }
                catch
                {
                    rname = name;
                }
            }
            else
            {
                rname = "";
            }

            try
            {
                value = Convert.ToDouble(val);
            }
            catch
            {
                value = val;
            }

            // The columns are, in order: row number, time, command, name, min, value, max, ok flag
            // and error.
            m_lineNumber++;
            object data = new object[] { m_lineNumber, DateTime.Now, command, rname, min, value, max, ok, error };
            NamedEventArgs args = new NamedEventArgs("UnitID", m_unitName, "Data", data);
            // Rows go to the Log event keyed "<unit>.TestLog.Entry", using the current value of
            // m_unitName.
            Event("Log", m_unitName + ".TestLog.Entry").Raise(this, args);
        }

        /// <summary>
        /// Raises Error.unit for this unit, carrying its type, its network and the exception.
        /// </summary>
        private void ErrorEvent(String eventId, Exception ex)
        {
            NamedEventArgs args = new NamedEventArgs("EventID", eventId, "UnitType", m_unitType, "UnitID", m_unitName, "Network", m_unitNetwork, "Exception", ex);
            Event("Error.unit", m_unitName).Raise(this, args);
        }

        /// <summary>
        /// Arms the one-shot request timeout for m_requestParameterTimeout milliseconds. Calling it
        /// again restarts the countdown rather than adding a second one.
        /// </summary>
        private void startTimeoutTimer()
        {
            m_timeoutStarted = true;
            m_TimeOutTimer.Change(m_requestParameterTimeout, Timeout.Infinite);
        }

        /// <summary>
        /// The flag is cleared first, so a callback already on its way finds m_timeoutStarted false
        /// and returns without acting.
        /// </summary>
        private void stopTimeoutTimer()
        {
            m_timeoutStarted = false;
            m_TimeOutTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Ends a run. It raises TestLog.Stop, which this module also handles in
        /// OnConfigurationStop to clear the stack and stop the timers. It then raises
        /// TestLog.Result unless the run is AutoConfigure, writes a RESULT row and sends the AP
        /// result. The fields used after the stop event are first copied into locals, so the later
        /// steps report the values as they were when the result was decided.
        /// </summary>
        private void SendTestResult()
        {
            string unitname = m_unitName;
            string unitnetwork = m_unitNetwork;
            string unittype = m_unitType;
            bool testsuccess = m_testSuccess;
            bool autoparalog = m_AutoParalog;

            NamedEventArgs arg = new NamedEventArgs("UnitID", m_unitName, "Network", m_unitNetwork, "Type", m_unitType, "Success", m_testSuccess, "AutoConfigure", m_AutoParalog);
            Event("TestLog.Stop", m_unitName).Raise(this, arg);

            if (!autoparalog)
            {
                Event("TestLog.Result", unitname).Raise(this, arg);
            }

            // The RESULT row carries the success flag in its ok column. In upload mode a
            // successful RESULT also marks the configuration as ended inside
            // UploadConfigurationNew.
            LogEntry("RESULT", null, "", testsuccess, "");
            System.Threading.Thread.Sleep(300);

            SendResultForAP(unitname, unitnetwork, unittype, testsuccess, autoparalog);
        }

        /// <summary>
        /// Sets the access level in m_parmInfo to None, then to the product key's level when a
        /// non-empty key for this unit type is found and the key is valid. The return value tells
        /// whether the level changed: a valid key granting anything other than None returns true.
        /// </summary>
        private bool InitProductKey()
        {
            ProductKeys keylist;
            string key;
            bool result = false;

            keylist = FactoryRegistry.GetObject("ProductKeys") as ProductKeys;
            key = keylist.Lookup(m_unitType);

            m_parmInfo.Access = ParameterData.UserAccessLevel.None;

            if (!String.IsNullOrEmpty(key))
            {
                m_ProductKey = new ProductKey(key);
                if (m_ProductKey.Valid)
                {
                    result = (m_parmInfo.Access != m_ProductKey.Access);
                    m_parmInfo.Access = m_ProductKey.Access;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs one EVAL element. It reads the parameter's current value as a double and checks it
        /// against the element's optional min and max, both inclusive. With min="1" max="3", the
        /// values 2 and 3 pass and 4 fails; with neither attribute the check always passes. The
        /// outcome is raised as Unit.Configuration.TestEntry together with the frame's test name
        /// and loop count. A failure without onfail="CONTINUE" ends the run.
        /// </summary>
        private void testData(StackClass item, String testname, int loopcount)
        {
            String name = item.Element.GetAttribute(XML_ATTR_PARAMETER);

            // Access is checked against the product key's level. Without read access, only an
            // access-denied row is written and TestHandler moves on.
            if (m_Parameter.GetAccessRights(name, m_ProductKey.Access).Read)
            {
                String minAttr = item.Element.GetAttribute(XML_ATTR_MIN);
                String maxAttr = item.Element.GetAttribute(XML_ATTR_MAX);
                object min = "";
                object max = "";
                IValue idx = m_Parameter.Parameter.Attributes.Object(name);

                if (idx != null)
                {
                    // Clears the array indexes so that no index left over from an earlier read
                    // applies to this read.
                    m_parmInfo.Index.Clear();

                    // The value is read through the display attribute when there is one. For an
                    // ENUM display, the value comes from the display's Attribute(null), unless the
                    // display's own display attribute reads "expr" in any case; then the ENUM
                    // display itself is read.
                    IValue display = idx.Attributes.Attribute(XML_DISPLAY);
                    if (display == null)
                    {
                        display = idx;
                    }
                    else if (display.Type == ObjType.ENUM)
                    {
                        IValue expr = display.Attributes.Attribute(XML_DISPLAY);
                        if (expr != null)
                        {
                            string str = expr.String(XML_DISPLAY, m_parmInfo);

                            if (str.ToLower() != XML_EXPR)
                            {
                                display = display.Attributes.Attribute(null);
                            }
                        }
                        else
                        {
                            display = display.Attributes.Attribute(null);
                        }
                    }

                    // This read can reach OnParameterTimeout and throw ParameterMissingException.
                    // Nothing here catches it, so it leaves this method and TestHandler requests
                    // the value.
                    double value = display.Double(XML_VALUE, m_parmInfo);
                    NamedEventArgs arg = new NamedEventArgs(XML_ATTR_PARAMETER, name, XML_VALUE, value, "name", testname, "number", loopcount);
                    String dname = name;
                    // The event carries the display-name attribute's value as dname when there is
                    // one, otherwise the raw parameter name; min and max are sent as the original
                    // strings.
                    IValue dnameattr = idx.Attributes.Attribute(XML_DISPLAY_NAME);
                    if (dnameattr != null)
                    {
                        dname = dnameattr.String(XML_VALUE, m_parmInfo);
                    }
                    arg.Add(XML_DISPLAY_NAME, dname);
                    arg.Add(XML_ATTR_MIN, minAttr);
                    arg.Add(XML_ATTR_MAX, maxAttr);
                    bool result = true;

                    if (!String.IsNullOrEmpty(minAttr))
                    {
                        min = System.Convert.ToDouble(minAttr);
                        result = (value >= System.Convert.ToDouble(min));
                    }

                    if (!String.IsNullOrEmpty(maxAttr))
                    {
                        max = System.Convert.ToDouble(maxAttr);
                        result = result && (value <= System.Convert.ToDouble(max));
                    }

                    arg.Add("result", result);
                    Event("Unit.Configuration.TestEntry", m_unitName).Raise(this, arg);

                    // A failure row uses the display name and the error key term_eval_fail. With
                    // onfail="CONTINUE" the run goes on, but m_testSuccess stays false.
                    if (!result)
                    {
                        LogEntry(XML_CNF_EVAL, dname, value, min, max, result, "term_eval_fail");
                        String attr = item.Element.GetAttribute(XML_ATTR_ONFAIL);

                        m_testSuccess = false;
                        if (attr.ToUpper() != XML_ATTR_VAL_CONTINUE)
                        {
                            m_APError = "term_eval_fail";
                            m_running = false;
                            m_confstatus = 1;
                            SendTestResult();

                            return;
                        }
                    }
                    else
                    {
                        // A passing check is logged under the raw parameter name unless
                        // onok="HIDE".
                        String attr = item.Element.GetAttribute(XML_ATTR_ONOK);
                        if (attr.ToUpper() != XML_ATTR_VAL_HIDE)
                        {
                            LogEntry(XML_CNF_EVAL, name, value, min, max, result, "");
                        }
                    }
                }
                else
                {
                    // An unknown parameter produces only a module log message; no test log row is
                    // written.
                    Log("Error", String.Format("Unknown parameter name: {0}", name));
                }
            }
            else
            {
                LogEntry(XML_CNF_EVAL, name, "", "", "", false, "term_access_denied");
            }
        }

        /// <summary>
        /// Returns a parameter's value as text. A non-string parameter with Len above 1 is read
        /// element by element: the index for this name in m_parmInfo runs from 0 to Len-1, and the
        /// results are joined with commas. A three-element array holding 4, 5 and 6 gives "4,5,6".
        /// Strings and single values are read once.
        /// </summary>
        private String ReadParmArr(IValue item)
        {
            if ((item.Attributes.DataType != DataType.STRING) &&
                (item.Attributes.DataType != DataType.ANSISTRING) &&
                (item.Attributes.Len > 1))
            {
                String[] list = new String[item.Attributes.Len];

                for (int k = 0; k < item.Attributes.Len; k++)
                {
                    m_parmInfo.Index[item.Name] = k;

                    list[k] = item.String(XML_VALUE, m_parmInfo);
                }

                // Removing the index entry afterwards keeps it from selecting an element in later
                // reads of the same parameter.
                m_parmInfo.Index.Remove(item.Name);
                return String.Join(",", list);
            }

            return item.String(XML_VALUE, m_parmInfo);
        }

        /// <summary>
        /// Returns a STRUC's cached data items joined with commas, so items 1, 0 and 7 give
        /// "1,0,7". Without a cached entry for this name it throws ParameterMissingException built
        /// from the name, which ReadParameters turns into a request.
        /// </summary>
        private String ReadStrucArr(IValue item)
        {
            ParameterDataItem param;

            if (m_parmInfo.Values.TryGetValue(item.Name, out param))
            {
                String[] list = new String[param.Data.Length];

                for (int k = 0; k < param.Data.Length; k++)
                {
                    list[k] = param.Data[k].ToString();
                }

                return String.Join(",", list);
            }
            else
            {
                throw new ParameterMissingException(item.Name);
            }
        }

        /// <summary>
        /// Walks one parameter directory depth-first. Each readable and configurable PM, and each
        /// non-empty STRUC, is added to parmList under its name, and readable PMGROUPs are entered.
        /// Entries with the same name in different groups overwrite each other, so the last one
        /// read wins. The walk stops at the first missing value: that value is requested and false
        /// is returned through every enclosing level, so only one request is outstanding at a time.
        /// </summary>
        private bool ReadParameters(IValue dir, Dictionary<String, Object> parmList)
        {
            Dictionary<String, IValue>.Enumerator it;
            IValue current = null;
            bool result = true;

            it = dir.Attributes.Items.GetEnumerator();
            while (result && it.MoveNext())
            {
                try
                {
                    current = it.Current.Value;
                    // Access uses the level InitProductKey set in m_parmInfo. Read access alone is
                    // enough to enter a group, while values also need configure access.
                    Access access = m_Parameter.GetAccessRights(current.Name, m_parmInfo.Access);

                    if (access.Read)
                    {
                        if (current.Type == ObjType.PM)
                        {
                            if (access.Configure)
                            {
                                parmList[current.Name] = ReadParmArr(current);
                            }
                        }
                        else if (current.Type == ObjType.STRUC)
                        {
                            if (access.Configure)
                            {
                                if (current.Attributes.Size > 0)
                                {
                                    parmList[current.Name] = ReadStrucArr(current);
                                }
                                else
                                {
                                    Log("Warning", "Empty STRUC marked for configuration: " + current.Name);
                                }
                            }
                        }
                        else if (current.Type == ObjType.PMGROUP)
                        {
                            result = result && ReadParameters(current, parmList);
                        }
                    }

                }
                catch (ParameterMissingException ex)
                {
                    // Requests the missing value with m_uploadHandler as the ack; if no answer
                    // comes in time, the timer fails the upload.
                    startTimeoutTimer();
                    NamedEventArgs args = new NamedEventArgs("Name", ex.Message, "UnitID", m_unitName, "AckHandler", m_uploadHandler);
                    Event("Unit.Parameter.Request", m_unitType).Raise(this, args);
                    result = false;
                }
                catch (Exception ex)
                {
                    // Other failures are logged wrapped in an exception whose message is the
                    // offending definition's XML, taken from its @THIS attribute when available,
                    // and then rethrown to UploadParameters.
                    if (current != null)
                    {
                        XmlNode node = current.Attributes.Attr["@THIS"].Object(null, null) as XmlNode;
                        if (node != null)
                        {
                            ex = new Exception(node.OuterXml, ex);
                        }
                        Log("Exception", "ReadParameters failed", ex);
                        Log("Exception", "ReadParameters failed " + ex.StackTrace.ToString());

                    }
                    throw ex;
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces the whole cached value dictionary with the ValueList an event carries; an event
        /// without one leaves the cache unchanged. The ack handlers call this first, so the step
        /// they resume reads the returned values.
        /// </summary>
        private void OnValueList(object sender, NamedEventArgs baseValue)
        {
            Object tmp = null;
            Dictionary<String, ParameterDataItem> list = baseValue.Value("ValueList", tmp) as Dictionary<String, ParameterDataItem>;

            if (list != null)
            {
                m_parmInfo.Values = list;
            }
        }

        /// <summary>
        /// A Terminate event for this unit stops any run through Stop.
        /// </summary>
        private void OnTerminate(object sender, NamedEventArgs baseValue)
        {
            Stop();
        }

        /// <summary>
        /// Adopts a new parameter definition for this unit type. If a script run is waiting for its
        /// first definition, the first step is queued through m_testHandler. Because that call is
        /// queued, it runs after m_Parameter is assigned below. A running upload is restarted with
        /// the new definition.
        /// </summary>
        private void OnParameterDefinition(object sender, NamedEventArgs baseValue)
        {
            Object tmp = null;
            IParameter param = baseValue.Value("Parameter", tmp) as IParameter;

            if (param != null && param != m_Parameter)
            {
                // A run started before the first definition arrived begins here.
                if (m_Parameter == null && m_running && !m_upload)
                {
                    m_testHandler.Invoke(this, null);
                }
                m_Parameter = param;
                if (m_upload && m_running)
                {
                    UploadParameters();
                }
            }
        }

        /// <summary>
        /// Starts a run for the named section unless one is already running; an empty name is only
        /// logged. Upload mode empties the section and uploads at once if a definition is known.
        /// Script mode pushes a frame at the section's first element and runs it if a definition is
        /// known. A missing section ends the run only for AutoConfigure starts, after a two-second
        /// pause.
        /// </summary>
        private void OnConfigurationStart(object sender, NamedEventArgs baseValue)
        {
            if (!m_running)
            {
                String configurationName = baseValue.Value("Name", "");

                if (configurationName != "")
                {
                    Object tmp = null;

                    m_configurationName = configurationName;
                    m_directory = baseValue.Value("Directory", "");
                    m_filename = baseValue.Value("FileName", "");
                    m_parameters = baseValue.Value("Parameters", tmp) as NameValueCollection;
                    // The AP fields are read only for AutoConfigure starts; otherwise they keep
                    // the values from earlier events.
                    m_AutoParalog = baseValue.Value("AutoConfigure", false);
                    if (m_AutoParalog)
                    {
                        m_APfilename = baseValue.Value("APFilename", "");
                        m_APparameters = baseValue.Value("AutoParameters", tmp) as NameValueCollection;
                        m_APLogname = baseValue.Value("APLogName", "");
                        m_Showstatus = baseValue.Value("ShowStatus", false);
                    }

                    Log("Info", "TestLog started.");

                    m_upload = baseValue.Value("Upload", false);
                    // Upload mode empties this element, and AddElementToSection then adds the SET
                    // entries to it.
                    m_Configuration = m_Configure.GetSection(configurationName);
                    m_testSuccess = true;
                    m_ReqList.Clear();

                    if (m_Configuration != null)
                    {
                        if (m_upload)
                        {
                            // Every child node, including comments and text, is removed so that
                            // the upload writes the section from scratch.
                            while (m_Configuration.FirstChild != null)
                            {
                                m_Configuration.RemoveChild(m_Configuration.FirstChild);
                            }

                            m_running = true;
                            LogEntry("START", configurationName, "", "", "");
                            if (m_Parameter != null)
                            {
                                // Clearing the cached values makes every STRUC without a fresh
                                // cached entry be requested from the unit.
                                m_parmInfo.Values.Clear();
                                UploadParameters();
                            }
                        }
                        else
                        {
                            LogEntry("START", configurationName, "", "", "");

                            if (m_Configuration.FirstChild != null)
                            {
                                // The scan skips comments and text. If no element is found, the
                                // frame starts with a null element, which TestHandler treats as an
                                // already finished section.
                                XmlNode node = m_Configuration.FirstChild;

                                while (node != null)
                                {
                                    if (node as XmlElement != null)
                                    {
                                        break;
                                    }

                                    node = node.NextSibling;
                                }

                                m_LoopQueue.Push(new StackClass(node as XmlElement, 0, configurationName));
                                m_running = true;
                                // Without a definition yet, the first step runs when it arrives.
                                if (m_Parameter != null)
                                {
                                    m_testHandler.Invoke(this, null);
                                }
                            }
                            else
                            {
                                // A section with no child nodes ends the run at once, reported
                                // with the initial m_testSuccess of true.
                                m_running = false;
                                SendTestResult();
                            }
                        }
                    }
                    else
                    {
                        if (m_AutoParalog)
                        {
                            m_running = false;
                            m_testSuccess = false;
                            m_confstatus = 1;
                            m_APError = "Configuration not found.";
                            System.Threading.Thread.Sleep(2000);
                            SendTestResult();
                        }
                    }
                }
                else
                {
                    Log("Error", "Name of test expected");
                }
            }
        }

        /// <summary>
        /// Converts the first two items of the given list to unit and network strings and writes a
        /// START row to the AP log.
        /// </summary>
        private void OnLogStarted(object APStatusargs)
        {
            List<Object> APstatus = (List<object>)APStatusargs;
            string CurrUnit = Convert.ToString(APstatus[0]);
            string CurrNetwork = Convert.ToString(APstatus[1]);

            LogEntryForAP("START", "", "", "", "", CurrUnit);
        }

        /// <summary>
        /// Handles TestLog.Stop for this unit, including the one SendTestResult raises at the end
        /// of a run. It clears the frame stack and both timers, then calls Stop, which repeats
        /// these steps before the base stop.
        /// </summary>
        private void OnConfigurationStop(object sender, NamedEventArgs baseValue)
        {
            Log("Info", "TestLog stopped.");
            m_LoopQueue.Clear();
            m_running = false;
            stopTimeoutTimer();
            m_SleepTimer.Change(Timeout.Infinite, Timeout.Infinite);

            Stop();
        }

        /// <summary>
        /// Upload-mode logging. Instead of each step, it shows the last key of the collected
        /// parameter list, once per distinct key. After a successful RESULT has been seen, the next
        /// REQ appends END and RESULT lines carrying the saved configuration name.
        /// </summary>
        private void UploadConfigurationNew(String command, String name, object value, Object ok, String error)
        {
            try
            {
                // The END row's name is kept so that the closing pair written after the result can
                // repeat it; any exception in this method is swallowed.
                if (command == "END")
                {
                    nameoffile = name;
                }
                if (command == "RESULT" && true.Equals(ok))
                {
                    IsConfigurationEnd = true;
                }
                // Progress is judged against the last key of the latest collected list. With keys
                // a, b and c, a REQ for x shows c with c's value once; further rows are dropped
                // until the last key changes or a row names c itself.
                List<String> keylist = new List<string>(parmList_ref.Keys);
                List<Object> valuelist = new List<object>(parmList_ref.Values);

                if (keylist.Count == 0)
                {
                    LogEntry(command, name, value, "", "", ok, error);
                }
                else
                {
                    if (keylist[keylist.Count - 1].ToString() == name)
                    {
                        LogEntry(command, name, value, "", "", ok, error);
                        LastDisplayValue = keylist[keylist.Count - 1].ToString();
                    }
                    else
                    {
                        if (LastDisplayValue != keylist[keylist.Count - 1].ToString())
                        {
                            LogEntry(command, keylist[keylist.Count - 1].ToString(), valuelist[keylist.Count - 1], "", "", ok, error);
                        }
                        LastDisplayValue = keylist[keylist.Count - 1].ToString();
                    }
                }
                // After the result, the next REQ adds the END and RESULT rows directly, bypassing
                // LogEntry, so the name is not translated and the ok column holds "True".
                if (IsConfigurationEnd)
                {
                    if (command == "REQ")
                    {
                        m_lineNumber++;
                        object data1 = new object[] { m_lineNumber, DateTime.Now, "END", nameoffile, "", "", "", "", "" };
                        NamedEventArgs args1 = new NamedEventArgs("UnitID", m_unitName, "Data", data1);
                        Event("Log", m_unitName + ".TestLog.Entry").Raise(this, args1);
                        m_lineNumber++;
                        object data = new object[] { m_lineNumber, DateTime.Now, "RESULT", "", "", "", "", "True", "" };
                        NamedEventArgs args = new NamedEventArgs("UnitID", m_unitName, "Data", data);
                        Event("Log", m_unitName + ".TestLog.Entry").Raise(this, args);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Five-argument overload used by the steps. Upload runs go through UploadConfigurationNew,
        /// which filters rows. Script runs increase count, report it through onshowstatus and write
        /// the row with empty min and max.
        /// </summary>
        private void LogEntry(String command, String name, object value, Object ok, String error)
        {
            if (m_upload)
            {
                UploadConfigurationNew(command, name, value, ok, error);
            }
            else
            {
                count++;
                if (onshowstatus != null)
                {
                    onshowstatus(new Myeventarg(count));
                }
                LogEntry(command, name, value, "", "", ok, error);
            }
        }

        /// <summary>
        /// Ack handler for Unit.Parameter.Set. On success it first queues the next step, then logs
        /// the value the unit now holds and advances the frame. The queued step runs after this
        /// method returns, so it sees the advanced frame. On a failure, or if handling throws, it
        /// logs the Info text. It then either ends the run or, with onfail="CONTINUE", advances and
        /// continues. Events arriving after the run has ended are ignored.
        /// </summary>
        private void OnSetParameter(object sender, NamedEventArgs baseValue)
        {
            stopTimeoutTimer();
            if (!m_running)
            {
                return;
            }

            Object value = new object();
            bool ack = baseValue.Value("Ack", false);
            String name = baseValue.Value("Name", "");
            IValue item = m_Parameter.Parameter.Attributes.Object(name);

            try
            {
                // The ack's value list refreshes the cache before the value is read for the row.
                OnValueList(this, baseValue);

                if (item != null)
                {
                    m_parmInfo.Index.Clear();
                }

                if (ack)
                {
                    StackClass tos = m_LoopQueue.Peek();

                    m_testHandler.Invoke(this, null);

                    String attr = tos.Element.GetAttribute(XML_ATTR_ONOK);
                    if (attr.ToUpper() != XML_ATTR_VAL_HIDE)
                    {
                        if (item != null)
                        {
                            IValue display = item.Attributes.Attribute(XML_DISPLAY);
                            if (display == null)
                            {
                                display = item;
                            }

                            // OnParameterTimeout is detached around this read, so a value read
                            // only for the log row cannot throw ParameterMissingException and
                            // start a request; any failure logs "-" instead.
                            m_parmInfo.RemoveParameterTimeoutHandler(m_parameterTimeoutHandler);
                            try
                            {
                                value = display.Object(XML_VALUE, m_parmInfo);
                                LogEntry(XML_CNF_SET, name, value, ack, "");
                            }
                            catch
                            {
                                LogEntry(XML_CNF_SET, name, "-", ack, "");
                            }
                            finally
                            {
                                m_parmInfo.AddParameterTimeoutHandler(m_parameterTimeoutHandler);
                            }
                        }
                    }

                    tos.Next();
                    // The step is done, so the names requested for it are forgotten.
                    m_ReqList.Clear();
                }
                else
                {
                    StackClass tos = m_LoopQueue.Peek();
                    LogEntry(XML_CNF_SET, name, "-", ack, baseValue.Value("Info", ""));

                    String attr = tos.Element.GetAttribute(XML_ATTR_ONFAIL);
                    // Without onfail="CONTINUE", the run fails with the unit's Info text as the AP
                    // error.
                    if (attr.ToUpper() != XML_ATTR_VAL_CONTINUE)
                    {
                        m_running = false;
                        m_APError = baseValue.Value("Info", "");
                        m_confstatus = 1;
                        m_testSuccess = false;

                        SendTestResult();
                        Log("Error", "Log failed to set parameter: " + name + "Reason: " + m_APError);
                    }
                    else
                    {
                        tos.Next();
                        m_testHandler.Invoke(this, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is handled like a rejected set, using whatever Info the event
                // carried.
                Log("Error", "Log failed", ex);
                StackClass tos = m_LoopQueue.Peek();
                LogEntry(XML_CNF_SET, name, "-", ack, baseValue.Value("Info", ""));

                String attr = tos.Element.GetAttribute(XML_ATTR_ONFAIL);
                if (attr.ToUpper() != XML_ATTR_VAL_CONTINUE)
                {
                    m_running = false;
                    m_APError = baseValue.Value("Info", "");
                    m_confstatus = 1;
                    m_testSuccess = false;
                    SendTestResult();
                }
                else
                {
                    tos.Next();
                    m_testHandler.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Ack handler for GET steps; TestHandler invokes it directly with Ack already set. It logs
        /// a GET row either way. On success it queues the next step; otherwise it fails the run
        /// with the Info text.
        /// </summary>
        private void OnGetParameter(object sender, NamedEventArgs baseValue)
        {
            stopTimeoutTimer();
            bool ack = baseValue.Value("Ack", false);
            OnValueList(this, baseValue);
            LogEntry("GET", baseValue.Value("Name", ""), "", ack, baseValue.Value("Info", ""));

            if (ack)
            {
                m_testHandler.Invoke(this, null);
            }
            else
            {
                m_running = false;
                m_APError = baseValue.Value("Info", "");
                m_confstatus = 1;
                m_testSuccess = false;
                SendTestResult();
            }
        }

        /// <summary>
        /// Ack handler for the parameter requests that script steps make. On success the cache is
        /// refreshed and the same step runs again, since its frame was not advanced. The requested
        /// name is in m_ReqList, so OnParameterTimeout does not throw for it on the retry. On
        /// failure the run ends and the REQ row is written after the result.
        /// </summary>
        private void OnReqParameter(object sender, NamedEventArgs baseValue)
        {
            stopTimeoutTimer();
            bool ack = baseValue.Value("Ack", false);
            OnValueList(this, baseValue);

            if (ack)
            {
                m_testHandler.Invoke(this, null);
            }
            else
            {
                m_running = false;
                m_testSuccess = false;
                m_confstatus = 1;
                m_APError = baseValue.Value("Info", "");
                SendTestResult();
                LogEntry("REQ", baseValue.Value("Name", ""), "", ack, baseValue.Value("Info", ""));
            }
        }

        /// <summary>
        /// Drives one script step per call: the top stack frame's current element decides the
        /// action. SET, GET requests and SLEEP finish asynchronously and resume through their ack
        /// or timer callbacks; TEST and EVAL re-invoke the handler before advancing the frame, and
        /// a null element pops it.
        /// </summary>
        private void TestHandler(object sender, NamedEventArgs baseValue)
        {
            // name holds the SET parameter for error messages; FailandReslt marks that the SET
            // failure path has already sent the result.
            String name = String.Empty;
            Boolean FailandReslt = false;

            if (m_LoopQueue.Count > 0)
            {
                try
                {
                    StackClass tos = m_LoopQueue.Peek();

                    if (tos.Element != null)
                    {
                        // Element names are matched in upper case, so <set> and <SET> run the same
                        // step.
                        switch (tos.Element.Name.ToUpper())
                        {
                            case XML_CNF_TEST:
                                {
                                    // TEST logs its name and loop attribute. An empty loop
                                    // attribute means 0, and non-numeric text throws into the
                                    // script-error path. The count travels in the new frame and is
                                    // sent with EVAL results.
                                    String tname = tos.Element.GetAttribute("name");
                                    String loopAttr = tos.Element.GetAttribute("loop");
                                    int loopcount;
                                    LogEntry(XML_CNF_TEST, tname, loopAttr, "", "");

                                    if (loopAttr != "")
                                    {
                                        loopcount = System.Convert.ToInt32(loopAttr);
                                    }
                                    else
                                    {
                                        loopcount = 0;
                                    }

                                    // A TEST element pushes a new frame for its children, starting
                                    // at its first child element. The outer frame is advanced only
                                    // after the re-invoke, so when the child frame is popped the
                                    // outer one already points past this TEST element.
                                    XmlNode child = tos.Element.FirstChild;
                                    while (child != null && !(child is XmlElement))
                                    {
                                        child = child.NextSibling;
                                    }
                                    m_LoopQueue.Push(new StackClass(child as XmlElement, loopcount, tname));
                                    m_testHandler.Invoke(this, null);
                                    tos.Next();
                                }
                                break;

                            case XML_CNF_SET:
                                {
                                    NamedEventArgs arg = null;
                                    String val = "";
                                    string paramName = "";

                                    try
                                    {
                                        // Before the set is raised, a PM parameter's current value
                                        // is read and discarded. If that value is not cached, the
                                        // read can throw ParameterMissingException. It is
                                        // rethrown, so the outer handler requests the value and
                                        // the SET is retried after the ack.
                                        paramName = tos.Element.GetAttribute(XML_ATTR_PARAMETER);
                                        name = tos.Element.GetAttribute(XML_ATTR_PARAMETER);
                                        var val1 = m_Parameter.Parameter.Attributes.Object(paramName);
                                        if (val1 != null)
                                        {
                                            if (val1.Type == ObjType.PM)
                                            {
                                                IValue display = val1.Attributes.Attribute(XML_DISPLAY);
                                                if (display == null)
                                                {
                                                    display = val1;
                                                }
                                                object tmp = display.Object(XML_VALUE, m_parmInfo);
                                            }
                                        }
                                        // The new value comes from the value attribute, or from
                                        // the element's text when that attribute is empty, as in
                                        // <SET parameter="p">5</SET>.
                                        val = tos.Element.GetAttribute(XML_ATTR_VALUE);
                                        if (String.IsNullOrEmpty(val))
                                        {
                                            val = tos.Element.InnerText;
                                        }

                                        arg = new NamedEventArgs("Name", paramName, "Data", val, "UnitID", m_unitName);
                                    }
                                    catch (ParameterMissingException ex)
                                    {
                                        throw ex;
                                    }
                                    catch (Exception ex)
                                    {
                                        m_running = false;
                                        m_APError = "Value of parameter " + paramName + " is null";
                                        FailandReslt = true;
                                        m_confstatus = 1;
                                        m_testSuccess = false;
                                        SendTestResult();
                                        Log("Exception", "Test failed. Most likely due to an error in script." + ex.Message);
                                        Log("Exception", "Value of parameter " + paramName + " is null", ex);
                                        Log("Exception", "Value of parameter " + paramName + " is null" + ex.StackTrace.ToString());
                                        LogEntry("ERROR", "", "", "", ex.Message);
                                    }

                                    // An index attribute selects one array element and is sent as
                                    // ArrayIndex; non-numeric text throws into the script-error
                                    // path.
                                    String attrIndex = tos.Element.GetAttribute("index");
                                    if (!String.IsNullOrEmpty(attrIndex))
                                    {
                                        arg.Add("ArrayIndex", System.Convert.ToInt32(attrIndex));
                                    }

                                    // The set completes in OnSetParameter through m_setHandler; if
                                    // no ack arrives, the timer handles the step.
                                    arg.Add("AckHandler", m_setHandler);
                                    Event("Unit.Parameter.Set", m_unitType).Raise(this, arg);

                                    startTimeoutTimer();
                                }
                                break;

                            case "GET":
                                {
                                    // GET reads the parameter locally rather than sending a
                                    // request to the unit. With read access its value is read, and
                                    // a missing value can be requested, then the GET ack handler
                                    // gets Ack=true. Without access it gets Ack=false, which ends
                                    // the run.
                                    String getName = tos.Element.GetAttribute(XML_ATTR_PARAMETER);
                                    NamedEventArgs arg = new NamedEventArgs("Name", getName, "UnitID", m_unitName, "Type", m_unitType, "AckHandler", m_getHandler);

                                    if (m_Parameter.GetAccessRights(getName, m_ProductKey.Access).Read)
                                    {
                                        IValue idx = m_Parameter.Parameter.Attributes.Object(getName);
                                        IValue display = idx.Attributes.Attribute(XML_DISPLAY);
                                        if (display == null)
                                        {
                                            display = idx;
                                        }

                                        object tmp = display.Object(XML_VALUE, m_parmInfo);
                                        arg.Data["Ack"] = true;
                                        // The GET ack handler is queued. It logs the step and
                                        // re-invokes TestHandler, which then finds the frame
                                        // advanced below.
                                        m_getHandler.Invoke(this, arg);
                                    }
                                    else
                                    {
                                        arg.Data["Ack"] = false;
                                        m_getHandler.Invoke(this, arg);
                                    }
                                    m_ReqList.Clear();
                                    tos.Next();
                                }
                                break;

                            case XML_CNF_EVAL:
                                {
                                    // EVAL runs synchronously. The next step is queued and the
                                    // frame is then advanced, so the queued call sees the next
                                    // element.
                                    testData(tos, tos.TestName, tos.LoopCount);
                                    m_testHandler.Invoke(this, null);
                                    tos.Next();
                                    m_ReqList.Clear();
                                }
                                break;

                            case "SLEEP":
                                {
                                    // SLEEP waits the given number of milliseconds, taken from the
                                    // value attribute or the element text, with a minimum of 100:
                                    // 50 becomes 100 and 2000 stays 2000. The frame advances only
                                    // when OnSleepTimeHandler fires.
                                    String index = tos.Element.GetAttribute(XML_ATTR_VALUE);
                                    if (String.IsNullOrEmpty(index))
                                    {
                                        index = tos.Element.InnerText;
                                    }

                                    int ms = System.Convert.ToInt32(index);
                                    if (ms < 100) ms = 100;
                                    m_SleepTimer.Change(ms, Timeout.Infinite);
                                }
                                break;

                            default:
                                {
                                    tos.Next();
                                }
                                break;
                        }
                    }
                    else
                    {
                        // A null element means this frame's children are exhausted. END is logged
                        // with the frame's test name, which is the section name for the bottom
                        // frame.
                        LogEntry(XML_CNF_END, tos.TestName, "", "", "");
                        // The parent was advanced when its TEST case ran.
                        m_LoopQueue.Pop();
                        m_testHandler.Invoke(this, null);
                    }
                }
                catch (ParameterMissingException ex)
                {
                    // A value is missing. Its name goes into m_ReqList so the retry does not
                    // request it again, a request is raised with m_reqHandler as the ack, and the
                    // timer limits the wait. The frame is not advanced.
                    startTimeoutTimer();
                    m_ReqList.Add(ex.Message);
                    Log("Exception", "parameter Missing " + name + " for unit " + m_unitName + "Exception : " + ex.StackTrace.ToString());

                    NamedEventArgs args = new NamedEventArgs("Name", ex.Message, "UnitID", m_unitName, "AckHandler", m_reqHandler);
                    Event("Unit.Parameter.Request", m_unitType).Raise(this, args);
                }
                catch (Exception ex)
                {
                    // Any other exception, such as a non-numeric attribute, fails the run with
                    // status 1. The SET failure path has already sent its result, and FailandReslt
                    // keeps that result from being sent twice.
                    m_running = false;
                    m_confstatus = 1;
                    m_testSuccess = false;
                    Log("Exception", "Test failed. Most likely due to an error in script." + ex.Message);
                    Log("Exception", "Test failed. Most likely due to an error in script." + ex.StackTrace.ToString());
                    LogEntry("ERROR", "", "", "", ex.Message);
                    if (String.IsNullOrEmpty(m_APError))
                    {
                        m_APError = "Error while downloading " + name;
                    }
                    if (!FailandReslt)
                    {
                        SendTestResult();
                    }
                }
            }
            else
            {
                // An empty stack means every frame has finished. The run ends with status 2 and
                // whatever m_testSuccess holds, which is false if an EVAL failure was passed over.
                m_running = false;
                m_confstatus = 2;
                SendTestResult();
            }
        }

        /// <summary>
        /// Fires once, m_requestParameterTimeout milliseconds after the last startTimeoutTimer,
        /// unless stopped first. An upload fails outright. In a script run a timeout row is written
        /// for the current element. Without onfail="CONTINUE" the run then fails; with it, the
        /// step's requests are forgotten and the next element runs.
        /// </summary>
        private void OnTimeOutHandler(object state)
        {
            if (m_timeoutStarted)
            {
                // An upload has no script frame; its unanswered request fails the run.
                if (m_upload)
                {
                    m_running = false;
                    m_APError = "term_config_timeout";
                    m_testSuccess = false;
                    m_confstatus = 1;
                    SendTestResult();
                    return;
                }

                StackClass peekitem = m_LoopQueue.Peek();
                String attr = peekitem.Element.GetAttribute(XML_ATTR_ONFAIL);
                String name = peekitem.Element.GetAttribute(XML_ATTR_PARAMETER);
                string Element = peekitem.Element.Name.ToUpper();

                LogEntry(peekitem.Element.Name.ToUpper(), name, "", false, "term_config_timeout");

                if (attr.ToUpper() != XML_ATTR_VAL_CONTINUE)
                {
                    m_APError = "term_config_timeout";
                    m_testSuccess = false;
                    m_confstatus = 1;
                    SendTestResult();
                }
                else
                {
                    m_ReqList.Clear();
                    peekitem.Next();
                    m_testHandler.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Wakes up after a SLEEP, advances past the SLEEP element and runs the next step.
        /// </summary>
        private void OnSleepTimeHandler(object state)
        {
            m_LoopQueue.Peek().Next();
            m_testHandler.Invoke(this, null);
        }

        /// <summary>
        /// When a subscriber is added to this unit's TestLog.Start while start parameters are
        /// known, the current run's details are handed to it directly, without a new start event.
        /// </summary>
        private void OnLoggerStartSubscriber(object sender, NamedEventArgs baseValue)
        {
            if (baseValue.Value("Added", false) && m_parameters != null)
            {
                Object tmp = null;

                EventHandler handler = baseValue.Value("Handler", tmp) as EventHandler;
                if (handler != null)
                {
                    NamedEventArgs args = new NamedEventArgs("UnitID", m_unitName, "Type", m_unitType, "Network", m_unitNetwork, "Parameters", m_parameters, "FileName", m_filename);
                    args.Add("Name", m_configurationName);
                    args.Add("Directory", m_directory);
                    args.Add("AutoConfigure", m_AutoParalog);

                    handler.Invoke(this, args);
                }
            }
        }

        /// <summary>
        /// Ack handler for values requested during upload. On success it reads the returned value
        /// for the row, using "..." for items that are not PM, reruns UploadParameters from the
        /// start and then logs a REQ row. Logging after the rerun lets the REQ row of a completed
        /// upload add the closing END and RESULT rows. On failure the upload ends as failed.
        /// Another missing value is requested again with this same handler.
        /// </summary>
        private void OnUploadParameters(object sender, NamedEventArgs baseValue)
        {
            try
            {
                if (!m_running)
                {
                    return;
                }

                stopTimeoutTimer();
                bool ack = baseValue.Value("Ack", false);
                OnValueList(this, baseValue);

                if (ack)
                {
                    String name = baseValue.Value("Name", "");
                    IValue item = m_Parameter.Parameter.Attributes.Object(name);

                    if (item != null)
                    {
                        Object tmp;

                        if (item.Type == ObjType.PM)
                        {
                            IValue display = item.Attributes.Attribute(XML_DISPLAY);
                            if (display == null)
                            {
                                display = item;
                            }
                            tmp = display.Object(XML_VALUE, m_parmInfo);
                        }
                        else
                        {
                            tmp = "...";
                        }

                        UploadParameters();
                        LogEntry("REQ", name, tmp, ack, "");
                    }
                }
                else
                {
                    m_running = false;
                    m_testSuccess = false;
                    m_confstatus = 1;
                    SendTestResult();
                    LogEntry("REQ", baseValue.Value("Name", ""), "", ack, baseValue.Value("Info", ""));
                }
            }
            catch (ParameterMissingException ex)
            {
                startTimeoutTimer();
                NamedEventArgs args = new NamedEventArgs("Name", ex.Message, "UnitID", m_unitName, "AckHandler", m_uploadHandler);
                Event("Unit.Parameter.Request", m_unitType).Raise(this, args);
            }
            catch (Exception ex)
            {
                Log("Exception", "OnUploadParameters failed", ex);
                Log("Exception", "OnUploadParameters failed " + ex.StackTrace.ToString());
                LogEntry("REQ", baseValue.Value("Name", ""), "", false, ex.Message);
                m_running = false;
                m_APError = baseValue.Value("Info", "");
                m_confstatus = 1;
                m_testSuccess = false;
                SendTestResult();
            }
        }

        /// <summary>
        /// Invoked from value reads through m_parmInfo, where InitInstance registered it, and
        /// ignored during uploads. A cached value flagged IsRequested is left alone, and a name
        /// already in m_ReqList is not requested again. Otherwise it throws
        /// ParameterMissingException, which leaves the read and reaches the calling step.
        /// </summary>
        private void OnParameterTimeout(object sender, ParameterTimeoutEventArgs baseValue)
        {
            if (m_upload)
            {
                return;
            }

            ParameterDataItem dataitem;

            if (m_parmInfo.Values.TryGetValue(baseValue.Name, out dataitem) && (dataitem.IsRequested))
            {
                return;
            }

            if (!m_ReqList.Contains(baseValue.Name))
            {
                throw new ParameterMissingException(baseValue.Name);
            }
        }

        /// <summary>
        /// When this unit reconnects during a script run, the current step runs again; the frame
        /// was not advanced, so an unanswered SET or GET is repeated.
        /// </summary>
        private void OnNewUnit(object sender, NamedEventArgs baseValue)
        {
            string UnitID = baseValue.Value("UnitID", "");
            if (m_unitName == UnitID)
            {
                if (!m_running)
                    return;
                if (m_upload)
                    return;

                m_testHandler.Invoke(this, null);
            }
        }

        /// <summary>
        /// When this unit disconnects during a script run, a disconnection row is written for the
        /// current element. Unless onfail="CONTINUE" is set, the run then fails with status 3. With
        /// CONTINUE, the frame stays on the same element for OnNewUnit to repeat.
        /// </summary>
        private void OnDeleteUnit(object sender, NamedEventArgs baseValue)
        {
            if (m_unitName == baseValue.Value("UnitID", ""))
            {
                if (!m_running)
                    return;

                if (m_upload)
                    return;

                StackClass peekitem = m_LoopQueue.Peek();
                String attr = peekitem.Element.GetAttribute(XML_ATTR_ONFAIL);
                String name = peekitem.Element.GetAttribute(XML_ATTR_PARAMETER);
                LogEntry(peekitem.Element.Name.ToUpper(), name, "", false, "term_config_disconnected");

                if (attr.ToUpper() != XML_ATTR_VAL_CONTINUE)
                {
                    m_APError = "Unit disconnected.";
                    m_testSuccess = false;
                    m_confstatus = 3;
                    SendTestResult();
                }
            }
        }

        /// <summary>
        /// Stores the settings of an AutoparaLog start for this network. A non-empty UnitID
        /// replaces m_unitName, which changes the unit named in later events and rows. LastUnit
        /// goes to m_icount.
        /// </summary>
        private void OnAPConfigurationStart(object sender, NamedEventArgs baseValue)
        {
            string configname;
            configname = baseValue.Value("UnitID", "");
            if (configname != "")
            {
                Object tmp = null;

                m_unitName = baseValue.Value("UnitID", "");
                m_directory = baseValue.Value("Directory", "");
                m_AutoParalog = baseValue.Value("AutoConfigure", false);
                m_APfilename = baseValue.Value("APFileName", "");
                m_APparameters = baseValue.Value("AutoParameters", tmp) as NameValueCollection;
                m_APLogname = baseValue.Value("APLogName", "");
                m_icount = baseValue.Value("LastUnit", 0);

                m_NetworkName = baseValue.Value("Network", "");
                m_Selectedconfiguration = baseValue.Value("Name", "");
                m_Showstatus = baseValue.Value("ShowStatus", false);
            }
        }

        /// <summary>
        /// Stops the run on AutoparaLog.stop as OnConfigurationStop does, and resets m_lineNumberAP
        /// to 0, after which SendResultForAP matches only a unit count of 0.
        /// </summary>
        private void OnAPConfigurationStop(object sender, NamedEventArgs baseValue)
        {
            Log("Info", "AutoParaLog stopped.");
            m_LoopQueue.Clear();
            m_running = false;
            stopTimeoutTimer();
            m_SleepTimer.Change(Timeout.Infinite, Timeout.Infinite);

            Stop();
            m_lineNumberAP = 0;
        }

        /// <summary>
        /// Ends this handler's run state on AutoparaLog.UnitConfigComplete, which SendResultForAP
        /// raises for the network after each AP result; unlike the stop handlers, it does not call
        /// Stop.
        /// </summary>
        private void OnAPConfigurationComplete(object sender, NamedEventArgs baseValue)
        {
            m_running = false;
            m_LoopQueue.Clear();
            stopTimeoutTimer();
            m_SleepTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Acts only for AutoConfigure runs. It writes a SUCCESS or FAIL row to the AP log and,
        /// when ShowStatus is set, raises Status with m_confstatus. Five seconds later it raises
        /// Status.Close with "2" for success or "1" for failure. It then raises UnitConfigComplete
        /// for the network. The handler whose lineno equals the unit count also raises
        /// AutoparaLog.Result.
        /// </summary>
        private void SendResultForAP(String unitname, String unitnetwork, String unittype, Boolean testsuccess, Boolean autoparalog)
        {
            if (autoparalog)
            {
                NamedEventArgs argAP = new NamedEventArgs("Type", unittype, "UnitID", unitname, "Name", m_configurationName, "Network", unitnetwork, "Success", testsuccess, "Error", m_APError);
                string res = (testsuccess) ? "SUCCESS" : "FAIL";
                LogEntryForAP(unittype, m_configurationName, unitname, res, m_APError, unitnetwork);
                if (m_Showstatus)
                {
                    NamedEventArgs arg = new NamedEventArgs("UnitID", unitname, "Network", unitnetwork, "Type", unittype, "Name", m_configurationName, "ErrorDescription", m_APError, "Status", m_confstatus);
                    Event("Status", unitname).Raise(this, arg);
                    System.Threading.Thread.Sleep(5000);
                    NamedEventArgs arg2 = new NamedEventArgs("UnitID", unitname, "Completed", "true", "Count", m_icount, "Status", (testsuccess) ? "2" : "1");
                    Event("Status.Close", unitname).Raise(this, arg2);
                }

                NamedEventArgs arg1 = new NamedEventArgs("UnitID", unitname, "Network", unitnetwork, "Type", unittype);
                Event("AutoparaLog.UnitConfigComplete", unitnetwork).Raise(this, arg1);
                Log("Info", "AP process for Unit : " + unitname + " completed");
                if ((m_icount == m_lineNumberAP))
                {
                    NamedEventArgs args = new NamedEventArgs("UnitID", unitname, "Network", unitnetwork, "Type", unittype, "Success", testsuccess, "ShowStatus", m_Showstatus);
                    Event("AutoparaLog.Result", unitnetwork).Raise(this, args);
                }
            }
        }

        /// <summary>
        /// Writes one AP log row (counter, time, type, unit, configuration, result, error) to the
        /// Log event keyed "&lt;network&gt;.&lt;APLogName&gt;.Entry", together with AutoConfigure
        /// "True" and the unit count.
        /// </summary>
        private void LogEntryForAP(String UnitType, String Configuration, String unitName, String Result, String error, String network)
        {
            object data = new object[] { m_APLogCounter, DateTime.Now, UnitType, unitName, Configuration, Result, error };

            NamedEventArgs args = new NamedEventArgs("UnitID", unitName, "Network", network, "Data", data, "AutoConfigure", "True", "TotalUnits", m_icount);
            Event("Log", network + "." + m_APLogname + ".Entry").Raise(this, args);
        }

        /// <summary>
        /// One script frame: the element to run next in a section or TEST body, plus the TEST's
        /// loop count and name, which are used for logging.
        /// </summary>
        public class StackClass
        {
            public XmlElement Element;
            public int LoopCount;
            public String TestName;

            public StackClass(XmlElement element, int loop, String name)
            {
                Element = element;
                LoopCount = loop;
                TestName = name;
            }

            /// <summary>
            /// Moves to the next sibling that is an element, skipping comments and text. Past the
            /// last one, Element becomes null, which TestHandler reads as the end of this frame.
            /// </summary>
            public void Next()
            {
                XmlNode node = Element;
                do
                {
                    node = node.NextSibling;
                }
                while (node != null && !(node is XmlElement));
                Element = node as XmlElement;
            }
        }
    }
}
