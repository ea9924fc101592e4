/*
 * Hosts an embedded web page where the user picks which parameters of the selected unit are
 * logged, sets the log interval and output directory, and starts or stops logging. Work is driven
 * by named events: selecting a unit resets the subscriptions and reads the product key, then
 * parameter definitions and values arrive as further events. Each page load or title change calls
 * ShowOptionPage, which writes an HTML settings table and builds a checkbox tree through page
 * script calls. The page script calls back into the public methods through ObjectForScripting, and
 * the checkbox choices, interval and directory are saved in the system configuration. Setup state
 * is kept per unit type in a static dictionary that all instances share, and starting raises the
 * generic log event before the unit log event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.Permissions;
using System.IO;
using System.Runtime.InteropServices;    
using System.Collections;                
using System.Collections.Specialized;    
using System.Collections.Generic;        

using CoreModules;
using Tools;

using MMIPlugin.Resources;

namespace Logger
{
    /// <summary>
    /// The instance is assigned to ObjectForScripting, and the WebBrowser control requires that
    /// object to be COM-visible so page script can reach the public methods such as
    /// OnSelectParameter and onDirectory through window.external.
    /// </summary>
    [ComVisible(true)]
    [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
    public class LoggerSetupPageControl : UserControl
    {

        #region Class Variables

        /// <summary>
        /// defines used for xml tags
        /// </summary>
        private const string XML_DISPLAY_NAME = "dname";
        /// <summary>
        /// XML_VALUE names the field read from an attribute node; for example att.String(XML_VALUE,
        /// m_ParmInfo) gives the display text of a dname attribute, with the current parameter data
        /// passed along.
        /// </summary>
        private const string XML_VALUE = "value";
        private const string XML_DISPLAY = "display";
        private const string XML_HELP = "help";
        private const string XML_UNIT = "unit";
        private const string XML_DEFAULT = "default";
        private const string XML_MIN = "min";
        private const string XML_MAX = "max";
        private const string XML_TYPE = "type";
        private const string XML_INIT = "init";
        private const string XML_WRITE = "write";

        /// <summary>
        /// saved setup keys
        /// </summary>
        private const string CNF_SECTION_PARM = "LoggerPage_parm";
        /// <summary>
        /// Configuration keys are built as this prefix plus the unit type with '?' and ' ' replaced
        /// by '_', and the interval key adds this postfix. For example, type "AB 12?" becomes
        /// "AB_12_", giving the selection key "_AB_12_" and the interval key "_AB_12__TM".
        /// </summary>
        private const string CNF_PARM_PREFIX = "_";
        private const string CNF_TIME_POSTFIX = "_TM";

        /// <summary>
        /// Save setup informatuion
        /// </summary>
        private SystemConfiguration m_config;

        /// <summary>
        /// Window internal state
        /// </summary>
        private UnitLoggerSetupState m_settings;

        /// <summary>
        /// Parameter configuration
        /// </summary>
        private IParameter m_Parameter;

        /// <summary>
        /// Parameter values
        /// </summary>
        private ParameterData m_ParmInfo;

        /// <summary>
        /// Product key
        /// </summary>
        private ProductKey m_ProductKey;
      
        /// <summary>
        /// Set when the browser reports a finished document or a title change, and cleared before a
        /// Refresh. OnValueList and OnLoggerStart check it so that they only refresh a page that
        /// has already loaded.
        /// </summary>
        private bool m_PageFinished;

        /// <summary>
        /// true when options are shown
        /// </summary>
        private bool m_optionPageFinished;

        /// <summary>
        /// Unit type
        /// </summary>
        private string m_unitType;

        /// <summary>
        /// Unit name
        /// </summary>
        private string m_unitName;

        /// <summary>
        /// Unit network
        /// </summary>
        private string m_unitNetwork;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// All option UI is HTML injected into this browser: the settings table goes into the
        /// "header0" element and the tree nodes are added by the page function addUnitParameter.
        /// </summary>
        private System.Windows.Forms.WebBrowser Logger_webBrowser;

        /// <summary>
        /// Every subscription and every raised event goes through this module. Handlers that call
        /// UnSubscribe subscribe again to the events they still need, so the control keeps reacting
        /// to navigation afterwards.
        /// </summary>
        private Renrenia.EventModule Syncronized =
                                      new Renrenia.EventModule("LoggerPage");
        /// <summary>
        /// should logger show settings dialog
        /// </summary>
        private bool m_ShowOptions = true;

        /// <summary>
        /// Static, so every instance shares it, keyed by unit type. OnInitPage points m_settings at
        /// the entry for the selected type, and OnParameterList replaces an entry with fresh state
        /// when new parameter definitions replace existing ones.
        /// </summary>
        private static readonly
               Dictionary<string, UnitLoggerSetupState> m_LoggerSettings =
                   new Dictionary<string, UnitLoggerSetupState>();

        /// <summary>
        /// Counter for tree node ids. "1" is the root id that ShowOptionPage passes in, and each
        /// page load resets the counter to 1 so that new nodes start again at "2".
        /// </summary>
        private int m_treeId = 1;
    #endregion

        #region Construction/Cleanup/Common methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public LoggerSetupPageControl()
        {
            // Control initialization 
            InitializeComponent();
            // Placeholder state used until a unit is selected; OnInitPage replaces it with the
            // entry for the unit type.
            m_settings = new UnitLoggerSetupState();
    
            // Configuration store used to read and save the parameter selection, the log interval
            // and the output directory.
            m_config =
                    Renrenia.FactoryRegistry.GetObject("SystemConfiguration")
                       as SystemConfiguration;

            // Web browser behavior flags
            Logger_webBrowser.AllowWebBrowserDrop = false;
            // With the context menu and keyboard shortcuts off, the page is driven only through
            // its own controls and the host's menu events.
            Logger_webBrowser.IsWebBrowserContextMenuEnabled = false;
            Logger_webBrowser.WebBrowserShortcutsEnabled = false;

            // Web browser events
            Logger_webBrowser.ObjectForScripting = this;
            // Both the completed-document and the title-changed events lead to ShowOptionPage, so
            // each Refresh rebuilds the settings table and the tree from the current state.
            Logger_webBrowser.DocumentCompleted += 
                new WebBrowserDocumentCompletedEventHandler(Parameter_WebBrowser_DocumentCompleted);
            Logger_webBrowser.DocumentTitleChanged +=
                new EventHandler(Parameter_WebBrowser_DocumentTitleChanged);

            // Load page from the documents folder
            String uri = Path.Combine(Application.StartupPath, "Documents\\SetupLogger.htm");
            // Navigation is asynchronous. The page contents are only built later, in the
            // DocumentCompleted handler, once parameter definitions are present.
            Logger_webBrowser.Navigate(new Uri(uri));

            /// parameter values
            m_ParmInfo = new ParameterData();
            // Access level 0 applies until InitProductKey finds a valid product key for the unit
            // type; GetAccessRights and the attribute strings are evaluated with this level.
            m_ParmInfo.Access = 0;

            // Before any unit is selected, only network and unit selection are listened to;
            // OnInitPage adds the unit-specific subscriptions.
            this.Syncronized.Subscribe("Navigation", "Select.Network",
                       new ALRATO.NamedEventHandler(OnSelectNetwork));
            this.Syncronized.Subscribe("Navigation", "Select.Unit",
                       new ALRATO.NamedEventHandler(OnInitPage));

            // Dropping the subscriptions on dispose stops events from reaching a disposed control.
            this.Disposed += new EventHandler(LoggerSetupPage_Disposed);
            // Exit function
            Application.ApplicationExit +=           
                this.Syncronized.WrapHandler(new EventHandler(Application_ApplicationExit));
        }

        /// <summary>
        /// Runs on application exit through the module's wrapped handler. It sets the module's
        /// EndLoop flag and then removes this control's subscriptions.
        /// </summary>
        private void Application_ApplicationExit(Object sender, EventArgs e)
        {
            Syncronized.EndLoop = true;
            Syncronized.UnSubscribe();
        }

        /// <summary>
        /// Counterpart to the exit handler for when the control is disposed before the application
        /// ends.
        /// </summary>
        private void LoggerSetupPage_Disposed(Object sender, EventArgs e)
        {
            Syncronized.UnSubscribe();
        } // LoggerSetupPage_Disposed

        /// <summary>
        /// generate new tree element id
        /// </summary>
        /// <returns></returns>
        private string NewTreeId()
        {
            // Incrementing before the check makes the first id after a reset to 1 equal "2". The
            // check keeps ids at 2 or above even if the counter wraps to a negative value in an
            // unchecked overflow.
            m_treeId++;
            if (m_treeId < 2)
            {
                m_treeId = 2;
            }

            return m_treeId.ToString();
        }

        /// <summary>
        /// Add parameter belonging to unit.
        /// This is a convenience function.
        /// The script function can direcrly called.
        /// </summary>
        /// <param name="parentId">id of the parent tree node</param>
        /// <param name="id">string param</param>
        /// <param name="unitMenu">The menu code - unit name or note</param>
        /// <param name="className"></param>
        /// <returns></returns>
        private string AddUnitParameter(String parentId, string id,
                                        string unitMenu, string className)
        {
            string nodeId = NewTreeId();
            // Nodes placed directly under the root "1" are created open and deeper nodes closed.
            // For example, a top-level group appears expanded while its subgroups appear
            // collapsed.
            string open = (parentId == "1") ? "open" : "closed";
            // Calls the page's addUnitParameter with six strings: parent id, new node id,
            // parameter name, HTML or label text, CSS class and open state. The document must
            // already be loaded for this call to reach the script.
            Logger_webBrowser.Document.InvokeScript("addUnitParameter",
                               new[] { parentId, nodeId, id, unitMenu, className, open });
            return nodeId;
        }

        /// <summary>
        /// read logger data from system configuration
        /// </summary>
        private void GetStoredConfig()
        {
            // the settings list are empty
            if (m_settings.parameterSettings.Count == 2)
            {
                // Stored choices are applied only while the selection collection holds exactly two
                // entries. A unit type whose in-memory list has any other count keeps that list
                // and ignores the saved one.
                Access rights;

                //
                // get saved configuration
                //

                string cnfKey = CNF_PARM_PREFIX +
                                m_unitType.Replace('?', '_').Replace(' ', '_');
                // parameter list for loging
                string par = m_config.GetElement(CNF_SECTION_PARM, cnfKey, "");
                // The saved value is the comma-separated key list written by OnSelectParameter.
                // For example, "P1,P2" re-selects P1 and P2 one at a time.
                if (!string.IsNullOrEmpty(par))
                {
                    string[] names = par.Split(',');
                    foreach (string pName in names)
                    {
                        // Rights are checked against the current access level, so a saved name
                        // that may no longer be logged under the present product key is skipped
                        // rather than restored.
                        rights =  m_Parameter.GetAccessRights(pName, 
                                                              m_ParmInfo.Access);
                        if (rights.Log)
                        {
                            // SelectParameter ignores names that are not found in the current
                            // definitions, so saved entries for parameters that have disappeared
                            // are dropped without error.
                            SelectParameter(pName, "TRUE");
                        }
                    }
                } // list

                // get log interval
                par = m_config.GetElement(CNF_SECTION_PARM,
                                          cnfKey + CNF_TIME_POSTFIX, "");
                // set log interval valid values
                if (!string.IsNullOrEmpty(par))
                {
                    // A value that is not a valid Int32, such as "abc" or one that overflows, is
                    // ignored and the previous logInterval stays in effect.
                    try
                    {
                        m_settings.logInterval = Convert.ToInt32(par);
                    }
                    catch (Exception)
                    {
                    }
                }
            } // empty parameter list
        } // GetStoredConfig

        /// <summary>
        /// Call this method to build up the option page on demand only.
        /// Reading parameter definitions takes a lot of processing !
        /// </summary>
        private bool BuildMenuPage(string parentId, IValue parentNode)
        {
            // Recursive. It adds a group node for parentNode and then one node per loggable child.
            // It returns true only when the whole subtree is built, and nodes already added before
            // a failure remain in the page.
            IValue parm = null;
            IValue att, value;
            bool result = false;
            string text, menu;
            // disabled menu
            string disabled = (m_settings.IsRunning) ? "disabled" : "";

            // The attribute items of the node are its children, both subgroups and individual
            // parameters, and they are enumerated in the collection's order.
            IAttributes dec = parentNode.Attributes;
            // loop through the parameter children
            IEnumerator<KeyValuePair<String, IValue>> en =
                dec.Items.GetEnumerator();
            try
            {
                // parameter group
                att = parentNode.Attributes.Attribute(XML_DISPLAY_NAME);
                // The group label comes from the dname attribute when it exists; otherwise the raw
                // node name is used.
                text = (att != null) ? att.String(XML_VALUE, m_ParmInfo) :
                       parentNode.Name;

                // parentId is replaced by the new group's node id, so every child created in the
                // loop nests under this group rather than under the caller's node.
                parentId = AddUnitParameter(parentId, parentNode.Name,
                                            text, "parameterGroup");
                while (en.MoveNext())
                {
                    Access rights;

                    parm = en.Current.Value;
                    rights = m_Parameter.GetAccessRights(parm.Name,
                                                         m_ParmInfo.Access);
                    // Children without the Log right are left out entirely, and for a group this
                    // includes everything beneath it.
                    if (rights.Log)
                    {
                        // A subgroup recurses with the group's node id as parent. A false result
                        // ends the whole build at once and is passed up the call chain.
                        if (parm.Type == ObjType.PMGROUP)
                        {
                            // recursive all objects
                            if (!BuildMenuPage(parentId, parm))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            value = parm.Attributes.Attribute(XML_UNIT);
                            if (value != null)
                            {
                                value.String(XML_VALUE, m_ParmInfo);
                            }
                            att = parm.Attributes.Attribute(XML_DISPLAY_NAME);
                            text = (att != null) ? att.String(XML_VALUE, m_ParmInfo) : parm.Name;

                            // A non-null GetValues result means the parameter is already in the
                            // selection, so its checkbox is rendered CHECKED.
                            if (m_settings.parameterSettings.GetValues(parm.Name) != null)
                            {
                                // {0} is the label, {1} the parameter name passed to the page's
                                // selectParameter, and {2} is "disabled" while logging runs. For
                                // example, name "P1" and label "Speed" while idle give an enabled,
                                // checked box that calls selectParameter("P1").
                                menu = string.Format("<input onclick='selectParameter(\"{1}\")' {2} CHECKED type='checkbox'/> {0}",
                                                    text, parm.Name, disabled);
                            }
                            else
                            {
                                menu = string.Format("<input onclick='selectParameter(\"{1}\")' {2} type='checkbox'/> {0}",
                                                     text, parm.Name, disabled);
                            }
                            // Leaf parameters get the "headlinenone" class and carry their
                            // checkbox HTML as the menu text.
                            AddUnitParameter(parentId, parm.Name, menu, "headlinenone");
                        }
                    }
                } // while

                // Reached only when every child has been processed without an exception or a
                // failed recursion.
                result = true;
            }
            catch (ParameterMissingException e)
            {

                // When a definition is missing, a request is raised on "Unit.Parameter.Request"
                // for the product type, carrying the exception message as Name and the unit name
                // as UnitID. The result stays false.
                ALRATO.NamedEventArgs v = new ALRATO.NamedEventArgs("Name", e.Message,
                                      "UnitID", this.m_unitName);
                this.Syncronized.Event("Unit.Parameter.Request",
                                       this.m_ProductKey.ProductTypeID(this.m_unitType)).
                                       Raise(this, v);
            }
            catch (Exception e)
            {
                // Any other exception is logged, and the method returns false so the caller leaves
                // m_optionPageFinished unset.
                this.Syncronized.Log("Exception", "Un-expected exception!", e);
            }
            return result;
        } // BuildMenuPage()

        /// <summary>
        /// Call this method to build up the option page on demand only.
        /// Reading parameter definitions takes a lot of processing !
        /// </summary>
        private void ShowOptionPage()
        {
            // Each rebuild first merges the stored configuration, then, if options are shown,
            // replaces the header table and builds the tree from the root definition object.
            try
            {
                // build page
                GetStoredConfig();

                if (m_ShowOptions)
                {
                    // Cleared before building so that a failed or partial build leaves it false;
                    // OnValueList then refreshes the page again when new values arrive.
                    m_optionPageFinished = false;

                    // disabled menu
                    string disabled = (m_settings.IsRunning) ? "disabled" : "";

                    // build HTML buffer
                    string parmTable = string.Format(
            @"<table width='100%' style='overflow: auto; border-collapse='collapse' border='0'>" +
            @"<tr><td class='parameterGroupHeadline' colspan='2'>{0}</td></tr>" +
            @"<tr><td class='TextLine' colspan='2'>&nbsp;&nbsp;{1}&nbsp;&nbsp;<input id='loginterval' {9} class='TextLine' type='text' onactivate='onActivate()' ondeactivate='onDeactivate()' onkeypress='checkKey()' value=""{6}""/></tr>" +
            @"<tr><td class='TextLine'><nobr>&nbsp;&nbsp;{5}</nobr></td><td class='TextLine'><input style='width: 100%;' type='text' disabled readOnly='true' value=""{8}""/></td><tr>" +
            @"<tr><td class='TextLine'><nobr>&nbsp;&nbsp;{2}</nobr></td><td class='TextLine'><input style='width:100%;' id='logfile' type='text' disabled readOnly='true' value=""{7}""/></td></tr>" +
            @"<tr><td class='TextLine' colspan='2' align='left'>&nbsp;&nbsp;<input id='Directory'   {9} onactivate='onActivate()' ondeactivate='onDeactivate()' onclick='window.external.onDirectory()' type='button' value=""{4}"" /></td></tr>" +
            @"<tr ><td class='parameterGroupHeadline'  colspan='2'>{3}</td></tr>" +
            @"</table>",
            MMIPlug_in.LG_LogFileSetup, MMIPlug_in.LG_LogInterval,
            MMIPlug_in.LG_LogFile, MMIPlug_in.LG_ParameterSelection,
            MMIPlug_in.LG_Directory, MMIPlug_in.LG_FileName,
            m_settings.logInterval, m_settings.Directory, m_settings.Filename, disabled);

                    // If the page has no "header0" element the settings table is skipped, but the
                    // parameter tree is still built.
                    HtmlElement e = 
                          Logger_webBrowser.Document.GetElementById("header0");
                    if (e != null)
                    {
                        e.InnerHtml = parmTable;
                    }

                    // build tree
                    IValue parmNode = m_Parameter.Parameter.Attributes.Object(String.Empty);

                    // "1" is the page's root node id. The flag records whether the complete tree
                    // was built.
                    m_optionPageFinished = BuildMenuPage("1", parmNode);

                } // only in option mode
            }
            catch (ParameterMissingException e)
            {

                // Same request as in BuildMenuPage, for a missing definition thrown outside the
                // tree build, for example while reading stored choices.
                ALRATO.NamedEventArgs v = new ALRATO.NamedEventArgs("Name", e.Message,
                                      "UnitID", this.m_unitName);
                this.Syncronized.Event("Unit.Parameter.Request",
                                       this.m_ProductKey.ProductTypeID(this.m_unitType)).
                                       Raise(this, v);
            }
            catch (Exception e)
            {
                Syncronized.Log("Exception", "Un-expected exception!", e);
            }
        } // ShowOptionPage

        /// <summary>
        /// Acts only when the UnitID differs from the current unit, so selecting the same unit
        /// again changes nothing. OnSelectNetwork and OnDeleteUnit clear m_unitName so that a later
        /// selection runs the full setup.
        /// </summary>
        private void OnInitPage(Object sender, ALRATO.NamedEventArgs baseValue)
        {
            string s = baseValue.Value("UnitID", "");
            if (m_unitName != s)
            {
                // Setup state is looked up by type, not by unit name, so two units of the same
                // type share one selection. A type seen for the first time gets a new entry.
                m_unitType = baseValue.Value("Type", "");
                // get stored settings
                if (!m_LoggerSettings.TryGetValue(m_unitType, out m_settings))
                {
                    m_settings = new UnitLoggerSetupState();
                    m_LoggerSettings[m_unitType] = m_settings;
                    
                }
                // Each switch of unit marks logging as not running, which enables the checkboxes
                // and inputs on the next build.
                m_settings.IsRunning = false;
                // The directory comes from the configuration that onDirectory writes, and defaults
                // to the user's Personal folder when no value is stored.
                m_settings.Directory = m_config.GetElement("LoggerPage",
                                                           "Directory",
                                                           Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                // show start button
                ALRATO.NamedEventArgs menu = new ALRATO.NamedEventArgs("MenuItem", "UnitLog.start_button", "Visible", true);
                // Offers the start button for the newly selected unit.
                Syncronized.Event("Mmi", "Button.Show").Raise(this, menu);
                // save file name
                m_settings.Filename = s;
                // All subscriptions are dropped and then rebuilt for the new unit. Clearing
                // m_Parameter keeps the page handlers from building a tree until definitions for
                // the new type arrive.
                Syncronized.UnSubscribe();
                m_Parameter = null;
                // The new unit's page counts as not loaded until the browser reports completion
                // again.
                m_PageFinished = false; ;
                m_unitName = s;
                m_unitNetwork = baseValue.Value("Network", "");
                // Subscribed before InitProductKey so that later product key list updates can
                // refresh the access level for this unit type.
                Syncronized.Subscribe("ProductKey", "List",
                                   new ALRATO.NamedEventHandler(OnProductKeyList));
                // Must run before the Parameter.Object subscription below, because that
                // subscription uses m_ProductKey.ProductTypeID for its key.
                InitProductKey();
                this.Syncronized.Subscribe("UnitLog.Start", m_unitName,
                                    new ALRATO.NamedEventHandler(OnLoggerStart));
                this.Syncronized.Subscribe("Parameter.Object",
                               this.m_ProductKey.ProductTypeID(m_unitType),
                               new ALRATO.NamedEventHandler(OnParameterList));
                this.Syncronized.Subscribe("Unit.Value.List", m_unitName,
                               new ALRATO.NamedEventHandler(OnValueList));
                // Subscribed again because the UnSubscribe call above removed it along with the
                // others.
                this.Syncronized.Subscribe("Navigation", "Select.Unit",
                               new ALRATO.NamedEventHandler(OnInitPage));
                this.Syncronized.Subscribe("Unit.Parameter.Delete", m_unitType,
                               new ALRATO.NamedEventHandler(OnDeleteUnit));
                this.Syncronized.Subscribe("Navigation", "Select.Network",
                               new ALRATO.NamedEventHandler(OnSelectNetwork));
                this.Syncronized.Subscribe("Mmi", "Button.Start",
                               new ALRATO.NamedEventHandler(OnStartButton));
                this.Syncronized.Subscribe("Mmi", "Menu", new ALRATO.NamedEventHandler(OnMmiMenu));
                this.Syncronized.Subscribe("Error.unit", m_unitName,
                                     new ALRATO.NamedEventHandler(OnUnitError));
                this.Syncronized.Subscribe("UnitLog.Stop", m_unitName,
                                           new ALRATO.NamedEventHandler(OnLoggerStop));
            }
        }

        /// <summary>
        /// Receives the logger start event for this unit, also the one this control raises itself
        /// in OnStartButton. It copies the selection, unit names, directory, interval and file name
        /// into the shared state and switches the button to stop.
        /// </summary>
        private void OnLoggerStart(Object sender, ALRATO.NamedEventArgs baseValue)
        {
            object errType = null;
            NameValueCollection parameters =
                           baseValue.Value("Parameters",
                           errType) as NameValueCollection;
            // The incoming collections are copied, so later changes by either side do not affect
            // the other.
            m_settings.parameterSettings =
                     new NameValueCollection(parameters);

            NameValueCollection units =
                           baseValue.Value("Units",
                           errType) as NameValueCollection;
            // save unit names
            m_settings.parameterUnits =
                new NameValueCollection(units);
            // save output path
            m_settings.Directory = baseValue.Value("Directory", "");
            // save log interval
            m_settings.logInterval = baseValue.Value("LogInterval", 0);

            m_settings.SetFileName(baseValue.Value("FileName", ""));
 
            // Running state causes the next page build to render every checkbox and input as
            // disabled.
            m_settings.IsRunning = true;
            //UnitLog.stop_button
            ALRATO.NamedEventArgs m = new ALRATO.NamedEventArgs("MenuItem",
                                  "UnitLog.stop_button", "Visible", true);
            Syncronized.Event("Mmi", "Button.Show").Raise(this, m);
         
            // A page that has already loaded is refreshed so the options are rebuilt with the
            // controls disabled. Clearing both flags first prevents OnValueList from triggering a
            // second refresh in the meantime.
            if (m_PageFinished)
            {   // page compete shows options
                m_PageFinished = false;
                m_optionPageFinished = false;
                Logger_webBrowser.Refresh();
            }
        }

        /// <summary>
        /// Stores the unit's current values in m_ParmInfo, which is passed to every attribute
        /// String call during page building.
        /// </summary>
        private void OnValueList(Object sender, ALRATO.NamedEventArgs baseValue)
        {
            object errType = null;
            Dictionary<string, Tools.ParameterDataItem> m_List =
                       baseValue.Value("ValueList",
                       errType) as Dictionary<string, Tools.ParameterDataItem>;
            m_ParmInfo.Values = m_List;

            // Set new value
            if (!m_optionPageFinished && m_PageFinished)
            {   // page compete shows options
                Logger_webBrowser.Refresh();
            }
        } // OnValueList

        /// <summary>
        /// Rebuilds the page only when InitProductKey reports a change in access level, since that
        /// changes which parameters may be logged.
        /// </summary>
        private void OnProductKeyList(Object sender, ALRATO.NamedEventArgs baseValue)
        {
            if (InitProductKey())
            {
                if (m_ShowOptions)
                {
                    m_PageFinished = false;
                    m_optionPageFinished = false;
                    Logger_webBrowser.Refresh();
                }
            }
        } // OnProductKeyList

        /// <summary>
        /// Ignores events without definitions and repeats of the instance already held, so only new
        /// definitions cause a rebuild.
        /// </summary>
        private void OnParameterList(Object sender, ALRATO.NamedEventArgs baseValue)
        {
            object errType = null;
            Tools.IParameter m_List =
                    baseValue.Value("Parameter",
                    errType) as Tools.IParameter;
            
            if (m_List != null && m_List != m_Parameter)
            {
                // When definitions are replaced, the shared dictionary entry for the event's type
                // is reset to fresh state; m_settings itself is not reassigned here.
                if (m_Parameter != null)
                {
                    string type = baseValue.Value("Type", "");
                    m_LoggerSettings[type] = new UnitLoggerSetupState();
                }

                // save current list
                m_Parameter = m_List;

                if (m_ShowOptions)
                {
                    // reset all
                    m_optionPageFinished = false;
                    // The refresh runs the DocumentCompleted path, which rebuilds the page from
                    // the new definitions.
                    Logger_webBrowser.Refresh();
                } // ShowOption 
			}
        } // OnParameterList

        /// <summary>
        /// Unit was deleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="baseValue"></param>
        private void OnDeleteUnit(Object sender, ALRATO.NamedEventArgs baseValue)
        {
            // Reacts only to the deletion of the unit currently shown; deletions of other units of
            // this type are ignored.
            string unitName = baseValue.Value("UnitID", "");
            if (m_unitName == unitName)
            {
                //UnitLog.start_button
                ALRATO.NamedEventArgs m = new ALRATO.NamedEventArgs("MenuItem",
                                      "UnitLog.start_button", "Visible", false);
                this.Syncronized.Event("Mmi", "Button.Show").Raise(this, m);

                m_unitName = "";
                // clear the page
                Logger_webBrowser.Document.Body.InnerHtml = ""; 
                // After this only unit selection is subscribed again, so the control stays idle
                // until a unit is selected.
                Syncronized.UnSubscribe();
                Syncronized.Subscribe("Navigation", "Select.Unit",
                                 new ALRATO.NamedEventHandler(OnInitPage));
            }
        } // OnDeleteUnit

        /// <summary>
        /// Select network intializes unit name
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="baseValue">network property list</param>
        private void OnSelectNetwork(Object sender, ALRATO.NamedEventArgs baseValue)
        {
            // Clearing the unit name forces the next Select.Unit, even for the previous unit,
            // through the full setup in OnInitPage.
            m_unitName = "";
            this.Syncronized.UnSubscribe();
            this.Syncronized.Subscribe("Navigation", "Select.Network",
                                  new ALRATO.NamedEventHandler(OnSelectNetwork));
            this.Syncronized.Subscribe("Navigation", "Select.Unit",
                                         new ALRATO.NamedEventHandler(OnInitPage));
        } // OnSelectNetwork()

        /// <summary>
        /// Handles the start, stop and new buttons sent by the host menu; other item names are
        /// ignored.
        /// </summary>
        private void OnStartButton(Object sender, ALRATO.NamedEventArgs baseValue)
        {
            string menu;

            menu = baseValue.Value("MenuItem", "");
            switch (menu)
            {
                case "UnitLog.start":
                    // More than two entries are required to start. For example, with exactly two
                    // the start button is shown again and a warning appears instead.
                    if (m_settings.parameterSettings.Count > 2)
                    {
                        m_settings.IsRunning = true;

                        // A handler is created and initialised with the name "Logger" plus the
                        // unit name, and WaitOne blocks the calling thread until it signals Ready.
                        LoggerHandler bT = new LoggerHandler(m_unitName,
                                                             m_unitType,
                                                             m_unitNetwork);
                        bT.Init("Logger" + m_unitName);
                        bT.Ready.WaitOne();

                        bT.Reset();
                        HtmlElement pe =
                             Logger_webBrowser.Document.GetElementById("loginterval");
                        if (pe != null)
                        {
                            string attr = pe.GetAttribute("value");
                            if (!string.IsNullOrEmpty(attr))
                            {
                                int value;
                                if (int.TryParse(attr, out value))
                                {
                                    // Intervals below 1 are set to 1 both in the field and in the
                                    // state. For example "0" or "-5" becomes 1, while text that is
                                    // not a number leaves the current interval unchanged and
                                    // nothing is saved.
                                    if (value < 1)
                                    {   // correct value
                                        pe.SetAttribute("value", "1");
                                        value = 1;
                                    }

                                    m_settings.logInterval = value;

                                    // Same key scheme as the selection key, plus "_TM";
                                    // GetStoredConfig reads it back.
                                    string cnfKey = CNF_PARM_PREFIX +
                                                    m_unitType.Replace('?', '_').Replace(' ', '_') 
                                                    + CNF_TIME_POSTFIX;
                                    m_config.SetElement(CNF_SECTION_PARM,
                                                        cnfKey, value.ToString());
                                    m_config.Save();
                                } // valid integer number
                            } // value not empty
                        } // control exists

                        // Copies are sent so that the logger's collections are separate from the
                        // page's state.
                        NameValueCollection parameters =
                              new NameValueCollection(m_settings.parameterSettings);
                        
                        NameValueCollection units =
                              new NameValueCollection(m_settings.parameterUnits);

                        // Each start uses the unit name as the file name again.
                        m_settings.Filename = m_unitName;

                        ALRATO.NamedEventArgs v = new ALRATO.NamedEventArgs("Parameters", parameters,
                                              "Units", units,
                                              "FileName", m_settings.Filename,
                                              "Directory", m_settings.Directory,
                                              "LogInterval", m_settings.logInterval,
                                              "UnitID", m_unitName,
                                              "Network", m_unitNetwork,
                                              "Type", m_unitType);
                        // The same arguments go first to the generic "Log"/"New" event and then to
                        // "UnitLog.Start" for this unit, which this control's own OnLoggerStart
                        // also receives.
                        v.Add("LogName", "UnitLog");
                        // start generic logger first
                        this.Syncronized.Event("Log", "New").Raise(this, v);

                        // start unit logger
                        this.Syncronized.Event("UnitLog.Start", m_unitName).Raise(this, v);
                    }
                    else
                    {
                        //UnitLog.start_button
                        ALRATO.NamedEventArgs m = new ALRATO.NamedEventArgs("MenuItem",
                                              "UnitLog.start_button", "Visible", true);
                        // With too few selected parameters, the start button is shown again before
                        // the warning so the user can retry.
                        this.Syncronized.Event("Mmi", "Button.Show").Raise(this, m);
                        
                        MessageBox.Show(this,
                                        MMIPlug_in.LG_NoSelection,
                                        MMIPlug_in.LG_NoSelectionHeader,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                    }
                    break;

                // Raising the unit stop event also reaches this control's OnLoggerStop, which
                // re-enables the page and shows the start button.
                case "UnitLog.stop":
                    m_settings.IsRunning = false;
                    ALRATO.NamedEventArgs v1 = new ALRATO.NamedEventArgs("UnitID", m_unitName,
                                          "Network", m_unitNetwork,
                                          "Type", m_unitType);
                    this.Syncronized.Event("UnitLog.Stop", m_unitName).Raise(this, v1);
                    break;

                // Rebuilds the page from scratch and resets the file name to the unit name.
                case "UnitLog.new":
                    m_PageFinished = false;
                    m_optionPageFinished = false;
                    Logger_webBrowser.Refresh();
                    m_settings.Filename = m_unitName;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Handles print and export menu items only while the browser is visible inside a form. The
        /// document title is set first, from the localized header and the unit name.
        /// </summary>
        private void OnMmiMenu(Object sender, ALRATO.NamedEventArgs baseValue)
        {
            if (Logger_webBrowser.Visible && (this.ParentForm != null))
            {
                Logger_webBrowser.Document.Title = String.Format(MMIPlug_in.LG_PrintHeader, this.m_unitName);
                string menu = baseValue.Value("MenuItem", "");
                switch (menu)
                {
                    case "show_page_setup_dialog":
                        Logger_webBrowser.ShowPageSetupDialog();
                        break;
                    case "show_print_dialog":
                        Logger_webBrowser.ShowPrintDialog();
                        break;
                    case "show_print_preview_dialog":
                        Logger_webBrowser.ShowPrintPreviewDialog();
                        break;
                    case "show_export_dialog":
                        Logger_webBrowser.ShowSaveAsDialog();
                        break;
                    default:
                        break;

                } // switch
            } // Parameter_WebBrowser.Visible
        }

        /// <summary>
        /// unit shows an error. This class must handle !
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="baseValue">error event properties</param>
        private void OnUnitError(Object sender, ALRATO.NamedEventArgs baseValue)
        {
            // Error dialogs are shown only while the page is visible in a form; other error event
            // ids are ignored.
            if (Logger_webBrowser.Visible && (this.ParentForm != null))
            {
                object errType = null;
                // event type
                string eType = baseValue.Value("EventID", "");
                Exception e = baseValue.Value("Exception",
                                              errType) as Exception;
                switch (eType)
                {
                    case "open_logfile_failed":
                        MessageBox.Show(this, e.Message,
                                        MMIPlug_in.LG_OpenErrorHeader,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                        break;
                    default:
                        break;
                 }
            } // parameter page shown
        }

        /// <summary>
        /// After logging stops, the flags and running state are reset before the refresh, so the
        /// rebuilt page has its controls enabled again.
        /// </summary>
        private void OnLoggerStop(Object sender, ALRATO.NamedEventArgs baseValue)
        {
            // show setup 
            m_PageFinished = false;
            m_optionPageFinished = false;
            m_settings.IsRunning = false;
            Logger_webBrowser.Refresh();

            //UnitLog.start_button
            ALRATO.NamedEventArgs m = new ALRATO.NamedEventArgs("MenuItem",
                                  "UnitLog.start_button", "Visible", true);
            Syncronized.Event("Mmi", "Button.Show").Raise(this, m);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases only the designer container. The event subscriptions are removed by the
            // Disposed handler registered in the constructor.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);

        } // Dispose()

        #endregion

        #region Private Methods

        /// <summary>
        /// read the product key of the current unit type
        /// </summary>
        /// <returns>true when the access rights changed</returns>
        private bool InitProductKey()
        {
            // Returns true only when a valid key gives a nonzero access level. Access is reset to
            // 0 before the comparison, so a key with access 3 reports a change every time, even if
            // 3 was already set.
            bool changed = false;
            ProductKeys keys =
                    Renrenia.FactoryRegistry.GetObject("ProductKeys")
                       as ProductKeys;
            // The key is looked up by unit type. An empty or invalid key leaves the access level
            // at 0.
            string key = keys.Lookup(m_unitType);
            m_ParmInfo.Access = 0;
            if (!string.IsNullOrEmpty(key))
            {
                m_ProductKey = new ProductKey(key);
                if (m_ProductKey.Valid)
                {
                    changed = !(m_ParmInfo.Access == m_ProductKey.Access);
                    m_ParmInfo.Access = m_ProductKey.Access;
                }
            }
            return changed;
        } // InitProductKey

        /// <summary>
        /// add or remove a parameter from the logging list
        /// </summary>
        /// <param name="paramName">name of the parameter</param>
        /// <param name="state">"TRUE" to add, "FALSE" to remove</param>
        private void SelectParameter(string paramName, string state)
        {
            // Only the exact strings "TRUE" and "FALSE" are acted on; any other state, including
            // lower-case text, is ignored.
            switch (state)
            {
                case "TRUE":
                    // Names not found in the current definitions are ignored, so nothing is added
                    // for them.
                    IValue parm = m_Parameter.Parameter.Attributes.Object(paramName);
                    if (parm != null)
                    {
                        IValue att = parm.Attributes.Attribute(XML_DISPLAY_NAME);
                        string text = (att != null) ? att.String(XML_VALUE, m_ParmInfo) : parm.Name;

                        // save unit name
                        IValue unit = parm.Attributes.Attribute(XML_UNIT);
                        if (unit != null)
                        {
                            m_settings.parameterUnits[paramName] =
                                      unit.String(XML_VALUE, m_ParmInfo);
                        }

                        // prefix the group name
                        string path = m_Parameter.GetPath(paramName);
                        // A parameter inside a group gets the group's display name in front. For
                        // example, group "Motor" and label "Speed" give "Motor / Speed".
                        if (!string.IsNullOrEmpty(path))
                        {
                            text = string.Format("{0} / {1}",
                                   m_Parameter.Parameter.Attributes.String(path, XML_DISPLAY_NAME, m_ParmInfo),
                                   text);
                        }
                        // The NameValueCollection indexer replaces any existing value, so
                        // selecting a parameter twice keeps a single entry.
                        m_settings.parameterSettings[paramName] = text;
                    }
                    break;

                case "FALSE":
                    // Removing a name that is not present has no effect.
                    m_settings.parameterSettings.Remove(paramName);
                    break;

                default:
                    break;
            }
        } // SelectParameter

        /// <summary>
        /// called from the page script when a parameter check box changes
        /// </summary>
        /// <param name="paramName">name of the parameter</param>
        /// <param name="state">"TRUE" or "FALSE"</param>
        public void OnSelectParameter(string paramName, string state)
        {
            // Called by the page script when a checkbox changes. After updating the selection it
            // saves every selected key, comma-joined, under the unit type's key, which
            // GetStoredConfig reads back; for example keys P1 and P2 are saved as "P1,P2".
            SelectParameter(paramName, state);

            // save selection
            string cnfKey = CNF_PARM_PREFIX +
                            m_unitType.Replace('?', '_').Replace(' ', '_');
            m_config.SetElement(CNF_SECTION_PARM, cnfKey,
                                string.Join(",", m_settings.parameterSettings.AllKeys));
            m_config.Save();
        } // OnSelectParameter

        /// <summary>
        /// called from the page script to choose the output directory
        /// </summary>
        public void onDirectory()
        {
            // The dialog opens at the current directory. On OK the new path is saved under the
            // same LoggerPage/Directory key that OnInitPage reads.
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = m_settings.Directory;
            DialogResult result = dialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                m_config.SetElement("LoggerPage", "Directory", dialog.SelectedPath);
                m_config.Save();

                HtmlElement e =
                      Logger_webBrowser.Document.GetElementById("logfile");
                if (e != null)
                {
                    // Shows the chosen path in the page's "logfile" field without rebuilding the
                    // page.
                    e.InnerText = dialog.SelectedPath;
                }
                m_settings.Directory = dialog.SelectedPath;
            }
        } // onDirectory

        /// <summary>
        /// Each completed load resets the node id counter and rebuilds the options, but only once
        /// parameter definitions have been received.
        /// </summary>
        private void Parameter_WebBrowser_DocumentCompleted(Object sender,
                                        WebBrowserDocumentCompletedEventArgs e)
        {
            m_PageFinished = true;
            m_treeId = 1;
            if (m_Parameter != null)
            {
                ShowOptionPage();
            }
        } // Parameter_WebBrowser_DocumentCompleted

        /// <summary>
        /// Same rebuild as after a completed load, so a change of document title also rebuilds the
        /// page.
        /// </summary>
        private void Parameter_WebBrowser_DocumentTitleChanged(Object sender, EventArgs e)
        {
            m_PageFinished = true;
            m_treeId = 1;
            if (m_Parameter != null)
            {
                ShowOptionPage();
            }
        } // Parameter_WebBrowser_DocumentTitleChanged

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Logger_webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // Logger_webBrowser
            // 
            this.Logger_webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Logger_webBrowser.Location = new System.Drawing.Point(0, 0);
            this.Logger_webBrowser.Margin = new System.Windows.Forms.Padding(0);
            this.Logger_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.Logger_webBrowser.Name = "Logger_webBrowser";
            this.Logger_webBrowser.Size = new System.Drawing.Size(457, 393);
            this.Logger_webBrowser.TabIndex = 1;
            // 
            // LoggerSetupPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.Logger_webBrowser);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "LoggerSetupPage";
            this.Size = new System.Drawing.Size(457, 393);
            this.ResumeLayout(false);

        }
        #endregion
    } 
}
