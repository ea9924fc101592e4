/*
 * Shows the auto-parametrising setup page for the selected network in a hosted WebBrowser and
 * drives the runs that configure each unit of that network one after another. The control learns
 * about networks and units from event-bus subscriptions and keeps them in m_NetworkunitLookup. It
 * regenerates the page HTML whenever the page is shown or its state changes, and the page calls
 * back into the public methods through window.external. Choices such as the per-type
 * configuration, the log directory and the status flag are persisted in SystemConfiguration under
 * the network's id. When a run starts, GetUnitsCollection fills m_NetunitConfigs and
 * IsAnyConfigForUnitSelected gates the run. APParalogStartProcess then starts one ApRunning thread
 * per unit and blocks on that network's ManualResetEvent until a completion or stop event sets it.
 * A 15-second timer repeats this for networks that are flagged as started but still have
 * unfinished units.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CoreModules;
using Renrenia;
using ALRATO;
using Logger;
using MMIPlugin;
using MMIPlugin.Resources;

using System.Threading;
using System.Reflection;
    
namespace AutoParaConfigure
{
    /// <summary>
    /// ComVisible lets the generated page reach onDirectory, OnMenuChange and Showstatuswindow
    /// through window.external, because the constructor makes this control the browser's
    /// ObjectForScripting.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    /// <summary>
    /// Description of AutoParaConfigureSetupControl.
    /// </summary>
    public class AutoParaSetupConfigureControl : UserControl
    {
        #region Default values
        /// <summary>
        /// To display default
        /// </summary>
        private const string CONFIGITEM_NAME = "----NONE---";
        /// <summary>
        /// unittype
        /// </summary>
        private const string CNF_UNITTYPE_PREFIX = "_";
        /// <summary>
        /// AutoparaLog
        /// </summary>
        private const string CNF_AUTOPARALOG = "AutoparaLog";
        /// <summary>
        /// Network
        /// </summary>
        private const string CNF_NETWORK = "Network";
        /// <summary>
        /// id
        /// </summary>
        private const string CNF_ID = "id";
        /// <summary>
        /// Download Time Out for web browser
        /// </summary>
        private const int DOWNLOAD_TIMEOUT = 80000;
        private IContainer components;
        /// <summary>
        /// Web browser showing the setup page
        /// </summary>
        private System.Windows.Forms.WebBrowser AutoParaConfigureSetup_webBrowser;
        #endregion
        #region Private Variables
        /// <summary>
        /// configure element
        /// </summary>
        private SystemConfiguration m_config;
        /// <summary>
        /// Logger Settings
        /// </summary>
        private Logger.UnitLoggerSetupState m_settings;
        /// <summary>
        /// Unit for network update
        /// </summary>
        private Dictionary<string, TreeNetworkItem> m_NetworkunitLookup;
        /// <summary>
        /// To get the details of Units for Network
        /// </summary>
        private Dictionary<string, Dictionary<string, StringDictionary>> m_NetunitConfigs;
        /// <summary>
        /// Store the unit Info
        /// </summary>
        private Dictionary<string, string> m_UnitConfigInfo = new Dictionary<string, string>();
        /// <summary>
        /// UnitType
        /// </summary>
        private string m_unitType;
        /// <summary>
        /// UnitName
        /// </summary>
        private string m_unitName;
        /// <summary>
        /// Unit Network
        /// </summary>
        private string m_unitNetwork;
        /// <summary>
        /// Indicates, if page display is complete
        /// </summary>
        private bool m_PageFinished;
        /// <summary>
        /// Indicates, if configuration is already downloaded for the unit
        /// </summary>
        private bool m_DownloadConfiguration = true;
        /// <summary>
        /// Event handler for connected network
        /// </summary>
        private System.EventHandler m_ConnectedHandler;
        /// <summary>
        /// Status window value
        /// </summary>
        private bool m_statusWindow;
        /// <summary>
        /// Status window dialog
        /// </summary>
        private StatusWindowdlg dialog;
        /// <summary>
        /// To syncronize
        /// </summary>
        private Renrenia.EventModule Syncronized = new Renrenia.EventModule("AutoParaConfigureSetupControl");
        /// <summary>
        ///  autoparafile name to set logger setting
        /// </summary>
        private StringDictionary APFilesDict = new StringDictionary();
        /// <summary>
        /// To wait for event to complete
        /// </summary>
        private Dictionary<string, ManualResetEvent> m_NetworkMnuResEvent = new Dictionary<string, ManualResetEvent>();
        /// <summary>
        /// To wait for mnu event
        /// </summary>
        private ManualResetEvent mnuEvent = new ManualResetEvent(false);
        /// <summary>
        /// Timer
        /// </summary>
        private System.Windows.Forms.Timer APTimerForNewUnit = new System.Windows.Forms.Timer();
        
        #endregion
        #region  Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="AutoParaSetupConfigureControl"/> class.
        /// </summary>
        public AutoParaSetupConfigureControl()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
            // These collections must exist before the subscriptions below, because the handlers
            // index them as soon as events arrive.
            m_NetworkunitLookup = new Dictionary<string, TreeNetworkItem>();
            m_settings = new UnitLoggerSetupState();
            m_NetunitConfigs = new Dictionary<string, Dictionary<string, StringDictionary>>();

            //Get Module path
            string moduleDir = Path.GetDirectoryName(Application.ExecutablePath);
            // The static page comes from the documents folder under the startup path. Its body is
            // replaced later by ShowOptionPage, so the file only has to supply the surrounding
            // document, its styles and its scripts.
            string pagePath = string.Format(@"{0}\documents\AutoConfigureSetup.htm", Application.StartupPath);
            // Every read and write of persisted settings goes through this object. The "as" cast
            // yields null if the registry returns something else, and the first config call would
            // then throw.
            m_config = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;

            //Specifies whether drag-and-drop operations are limited to HTML pages or whether all documents are supported
            AutoParaConfigureSetup_webBrowser.AllowWebBrowserDrop = false;
            // With the context menu and shortcuts off, the user cannot reload the static file (for
            // example with F5), which would discard the body injected by ShowOptionPage.
            AutoParaConfigureSetup_webBrowser.IsWebBrowserContextMenuEnabled = false;
            AutoParaConfigureSetup_webBrowser.WebBrowserShortcutsEnabled = false;
            // Setting ObjectForScripting to this makes each window.external.X call in the
            // generated markup invoke the public method X of this control on the UI thread.
            AutoParaConfigureSetup_webBrowser.ObjectForScripting = this;
            // Navigate loads the page asynchronously. ShowOptionPage writes Document.Body, so a
            // redraw attempted before the page has loaded throws inside its try block and is only
            // logged.
            AutoParaConfigureSetup_webBrowser.Navigate(new Uri(pagePath));

            // OnInitPage and OnSelectNetwork both listen to Navigation/Select.Network. OnInitPage
            // resets the per-page state and rebuilds the subscriptions, while OnSelectNetwork
            // registers the network and moves the Connected subscription to it.
            Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnInitPage));

            //To receive event for select network
            Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));
            //To receive event for new unit
            Syncronized.Subscribe("Unit", "New", new NamedEventHandler(OnNewUnit));
            //To receive event for delete unit
            Syncronized.Subscribe("Unit", "Delete", new NamedEventHandler(OnDeleteUnit));
            
            //Status window - On exit
            Application.ApplicationExit += Syncronized.WrapHandler(new EventHandler(Application_ApplicationExit));

            //Initial value for APTimerForNewUnit
            APTimerForNewUnit.Enabled = true;
            // The interval is 15000 ms, so the first tick comes about 15 s after construction.
            // Because this is a Forms timer, Tick runs on the UI thread.
            APTimerForNewUnit.Interval = 15000;
            APTimerForNewUnit.Tick += new EventHandler(APTimerForNewUnit_Tick);
            // Starting with m_statusWindow true makes ShowOptionPage overwrite the stored
            // showstatus value with true until Showstatuswindow or ApRunning changes the field.
            m_statusWindow = true;
        }
        #endregion         
        /// <summary>
        /// Event timer for new unit
        /// </summary>
        /// <param name="sender">object having event</param>
        /// <param name="e">Event arguments</param>
        void APTimerForNewUnit_Tick(object sender, EventArgs e)
        {
            // The timer is disabled before the worker starts so that ticks cannot start
            // overlapping scans. APForNewUnit_StartProcess turns it back on through Invoke once
            // every eligible network has been processed.
            APTimerForNewUnit.Enabled = false;
            Thread thread = new Thread(new ThreadStart(APForNewUnit_StartProcess));
            thread.Start();
        }

        /// <summary>
        /// To load all the configurations for given unit type
        /// </summary>
        /// <param name="unitNetwork">Network Name</param>
        private void ShowOptionPage(string unitNetwork)
        {
            // This holds the configuration shown as selected in the row currently being built.
            // Each unit type row sets it again from the stored value, or to the placeholder when
            // nothing is stored.
            string selectedConfig = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder();
                StringBuilder sbus = new StringBuilder();
                //Get the selected directory if the user is opening again
                m_settings.Directory = m_config.GetElementFromSection(CNF_NETWORK, CNF_ID, unitNetwork, 1, "directory", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                // When a run is active on this network, the word "disabled" is inserted into every
                // select box, the Directory button and the checkbox, so nothing can be changed
                // mid-run. A network missing from the lookup throws KeyNotFoundException here; the
                // catch below logs it and the page is not redrawn.
                string disableConfigs = m_NetworkunitLookup[unitNetwork].IsAutoParaLogRunning ? "disabled" : "";
                bool enableStatus = false;
                // If m_statusWindow is set, the stored showstatus is overwritten with true,
                // without calling Save. Otherwise the stored value is read, with true as the
                // default when nothing is stored.
                if(m_statusWindow)
                {
                    enableStatus = true;
                    m_config.SetElementToSection(CNF_NETWORK, CNF_ID, unitNetwork, 1, "showstatus", Convert.ToString(true));
                }
                else
                {
                enableStatus = Convert.ToBoolean(m_config.GetElementFromSection(CNF_NETWORK, CNF_ID, unitNetwork, 1, "showstatus", Convert.ToString(true)));
                }
                //To display selected network name and default values
                string strHtml = "";
                string[] unitConfigs;
                string[] strunittypes;
                // This is the header row of the product-type table, with the unit type caption in
                // column {0} and the selected configuration caption in column {1}.
                string UnitConfigHTML = "<td class='parameterGroupHeadline' align='center'><nobr>&nbsp;&nbsp;{0}</nobr></td><td class='parameterGroupHeadline' align='center'>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{1}</td>";
                sbus.AppendFormat("<tr>");
                sbus.AppendFormat(UnitConfigHTML, MMIPlug_in.AP_UnitTypeCaption, MMIPlug_in.AP_SelectedConfigCaption);
                sbus.AppendFormat("</tr>");
                //Based on the unit types of the auto configurations
                AutoConfigurations autoConfigs = FactoryRegistry.GetObject("AutoConfigurations") as AutoConfigurations;
                // Each unit type named by AutoConfigurations gets a row only if its
                // TestAndConfiguration object offers at least one configuration name.
                strunittypes = autoConfigs.GetUnitNameList();
                int unituse = 1;
                foreach (string unitType in strunittypes)
                {
                    try
                    {
                        // m_unitType is a shared field, so after the loop it holds the last listed
                        // type. Other handlers read this field as well.
                        m_unitType = unitType;
                        // A failing lookup, or a null from the "as" cast that makes GetNameList
                        // throw, is caught below and treated as an empty list. That unit type is
                        // then simply left out of the table.
                        TestAndConfiguration _testAndConfiguration = FactoryRegistry.GetObject("TestAndConfiguration", m_unitType) as TestAndConfiguration;
                        unitConfigs = _testAndConfiguration.GetNameList();
                    }
                    catch (Exception)
                    {
                        unitConfigs = new string[] { };
                    }
                    if (unitConfigs.Length > 0)
                    {
                        sbus.AppendFormat("<tr>");
                        // The rows alternate styles: unituse starts at 1 and only grows for types
                        // that have configurations. For example, types A, B and C would get
                        // TextLine, parameterGroupHeadline2 and TextLine.
                        if (unituse % 2 == 0)
                        {
                            sbus.AppendFormat("<td class='parameterGroupHeadline2'  align='center'><nobr>&nbsp;&nbsp;&nbsp;{0}</nobr></td>", m_unitType);
                            // The onchange handler passes the chosen option value and this row's
                            // unit type, embedded as a single-quoted script literal, to
                            // OnMenuChange.
                            sbus.AppendFormat("<td class='parameterGroupHeadline2' align='center'><select class='selectInput' &nbsp;{0} width='230' STYLE='width: 230px' size='0'  onchange=\"window.external.OnMenuChange(window.event.srcElement.value,'{1}')\">", disableConfigs, m_unitType);
                        }
                        else
                        {
                            sbus.AppendFormat("<td class='TextLine' align='center'><nobr>&nbsp;&nbsp;&nbsp;{0}</nobr></td>", m_unitType);
                            sbus.AppendFormat("<td class='TextLine' align='center'><select class='selectInput' &nbsp;{0} width='230' STYLE='width: 230px' size='0'  onchange=\"window.external.OnMenuChange(window.event.srcElement.value,'{1}')\">", disableConfigs, m_unitType);
                        }

                        // The leading empty option sends an empty value to OnMenuChange, and
                        // OnMenuChange ignores empty values for persistence.
                        sbus.AppendFormat("<option value=''></option>");
                        int item = 0;
                        // The config key is the prefix followed by the unit type with '?' and ' '
                        // replaced by '_'. For example, "Type A?" becomes "_Type_A_". OnMenuChange
                        // and GetUnitsCollection derive the key the same way, so all three must
                        // stay identical.
                        string condig = CNF_UNITTYPE_PREFIX + m_unitType.Replace('?', '_').Replace(' ', '_');
                        // The stored choice is read for m_unitNetwork, the field, rather than for
                        // the unitNetwork parameter.
                        m_settings.SelectedConfiguration = m_config.GetElementFromSection(CNF_NETWORK, CNF_ID, m_unitNetwork, 1, condig, "");
                        // The array grows by one so the placeholder CONFIGITEM_NAME can be offered
                        // as the last option, which lets the user clear a selection.
                        Array.Resize<string>(ref unitConfigs, unitConfigs.Length + 1);
                        unitConfigs[unitConfigs.Length - 1] = CONFIGITEM_NAME;
                        if (!string.IsNullOrEmpty(m_settings.SelectedConfiguration))
                        {
                            selectedConfig = m_settings.SelectedConfiguration;
                        }
                        else
                        {
                            selectedConfig = CONFIGITEM_NAME;
                        }

                        // A type is only seeded when absent, so a choice already made through
                        // OnMenuChange survives a redraw. OnAutoLogStop clears the map, and the
                        // next redraw then reseeds it from the config.
                        if (!m_UnitConfigInfo.ContainsKey(m_unitType))
                        {
                            m_UnitConfigInfo[m_unitType] = selectedConfig;
                        }
                        // The selected name is skipped inside the loop and appended once, marked
                        // selected, at the end. For example, with the options X, Y and the
                        // placeholder, and Y stored, the list becomes empty, X, placeholder, Y
                        // (selected).
                        foreach (string configName in unitConfigs)
                        {
                            if (selectedConfig != configName)
                            {
                                sbus.AppendFormat("<option value=\"{0}\">{0}</option>", configName);
                            }
                            item++;
                        }
                        sbus.AppendFormat("<option value=\"{0}\" selected='selected'>{0}</option>", selectedConfig);
                        sbus.AppendFormat("&nbsp;&nbsp;&nbsp;{0}</td>", "</select>");
                        sbus.AppendFormat("</tr>");
                        unituse++;
                    }
                }
                // Fills the header template. {1} is the network, {10} the directory shown in the
                // logfile box and {11} the network's log file name from APFilesDict. {14} disables
                // the Directory button and checkbox during a run, and {15} pre-checks the hidden
                // status checkbox. StringDictionary returns null for a missing network, and that
                // formats as an empty value.
                strHtml = string.Format("<table width='100%' style='overflow: auto; border-collapse: collapse' border='0'><tr><td class='parameterGroupHeadline' colspan='2'>&nbsp;&nbsp;{0}&nbsp;{1}</td></tr>" +
                                                   "<tr><td class='parameterGroupHeadline2' colspan='2'>&nbsp;&nbsp;{2}</td></tr>" +
                                                   "<tr><td class='parameterGroupHeadline2' colspan='2'><ol><li>{3}</li><li>{4}</li><li>{5}</li></ol></td></tr>" +
                                                   "<tr><td class='parameterGroupHeadline' colspan='2'>&nbsp;&nbsp;{6}</td></tr>" +
                                                   "<tr><td class='TextLine'><nobr>&nbsp;&nbsp;&nbsp;{7}</nobr></td><td class='TextLine'><input style='width: 100%;' type='text' disabled readOnly='true' value=\"{11}\"/></td></tr>" +
                                                   "<tr><td class='TextLine'><nobr>&nbsp;&nbsp;&nbsp;{8}</nobr></td><td class='TextLine'><input style='width:100%;' id='logfile' type='text' disabled readOnly='true' value=\"{10}\"/></td></tr>" +
                                                   "<tr><td></td><td class='TextLine'><input id='Directory'   {14} onclick='window.external.onDirectory()' type='button' value=\"{9}\" /></td></tr>" +
                                                   "<tr><td class='parameterGroupHeadline2' colspan='2'><input id='chkStatusWindow' onclick='Showstatuswindow(\"{1}\")' {15} {14}  type='checkbox' style='display:none'/>&nbsp;</td></tr>" +
                                                   "<tr><td class='parameterGroupHeadline' colspan='2'>&nbsp;&nbsp;{13}</td></tr>",
                                                   MMIPlug_in.AP_Network, m_unitNetwork, MMIPlug_in.AP_DownloadBrief,
                                                   MMIPlug_in.AP_BrieftoSetLocation, MMIPlug_in.AP_BrieftoSelectProductType,
                                                   MMIPlug_in.AP_BrieftoStartAutoParametizing, MMIPlug_in.AP_LogFileSetup,
                                                   MMIPlug_in.LG_FileName, MMIPlug_in.LG_LogFile, MMIPlug_in.LG_Directory,
                                                   m_settings.Directory, APFilesDict[m_unitNetwork], MMIPlug_in.AP_StatusWindow,
                                                   MMIPlug_in.AP_Producttypes, disableConfigs,"CHECKED");

                // This closes the table opened in strHtml. The header rows come first and the unit
                // type rows follow inside the same table.
                sbus.AppendFormat("</table>");
                sb.Append(strHtml, 0, strHtml.Length);
                sb.Append(sbus);
                // The whole body is replaced, so any state held only in the page, such as an
                // unsaved selection, is rebuilt from m_UnitConfigInfo and the config.
                AutoParaConfigureSetup_webBrowser.Document.Body.InnerHtml = sb.ToString();
            }
            catch (Exception exc)
            {
                //To log the exception
                Syncronized.Log("Exception", "Failed to show setuppage !", exc);
                // A second entry is written with the stack trace appended to the message text.
                Syncronized.Log("Exception", "Failed to show setuppage !  " + exc.StackTrace.ToString());
            }
        }
        #region WebBrowser Events
        /// <summary>
        /// To select the directory to save the log file
        /// </summary>
        public void onDirectory()
        {
            // The dialog opens at the current log directory. Cancelling changes nothing.
            FolderBrowserDialog fld = new FolderBrowserDialog();
            fld.SelectedPath = m_settings.Directory;
            
            DialogResult dlgResult = fld.ShowDialog();
            if (dlgResult == DialogResult.OK)
            {
                // The new directory is saved to the config at once, so it survives a restart even
                // if no run follows.
                m_config.SetElementToSection(CNF_NETWORK, CNF_ID, m_unitNetwork, 1, "directory", fld.SelectedPath);
                m_config.Save();
                // The logfile input is updated in place, so the page keeps its other state without
                // a full redraw.
                HtmlElement element = AutoParaConfigureSetup_webBrowser.Document.GetElementById("logfile");
                if (element != null)
                {
                    element.InnerText = fld.SelectedPath;
                }
                // ShowOptionPage, OnAutoLogStop and ApRunning use m_settings.Directory, so
                // updating it here sends later runs and saves to the chosen folder.
                m_settings.Directory = fld.SelectedPath;  
            }
        }

        /// <summary>
        /// Called from the select box through window.external with the chosen value and the row's
        /// unit type. The selection always goes into m_settings, but it is persisted only under the
        /// conditions below.
        /// </summary>
        public void OnMenuChange(string selectedConfig, string Unittype)
        {
            m_settings.SelectedConfiguration = selectedConfig;
            m_settings.ConfigTitle = selectedConfig;
            // The configname element is only updated when m_DownloadConfiguration is false.
            // OnInitPage sets the flag to true.
            if (!m_DownloadConfiguration)
            {
                HtmlElement textData = AutoParaConfigureSetup_webBrowser.Document.GetElementById("configname");
                if (textData != null)
                {
                    textData.SetAttribute("value", m_settings.SelectedConfiguration);
                }
            }
            // A choice is persisted only for types that ShowOptionPage has already seeded and only
            // when the value is non-empty. Picking the placeholder stores the placeholder, which
            // GetUnitsCollection treats as "not selected".
            if (m_UnitConfigInfo.ContainsKey(Unittype) && !string.IsNullOrEmpty(m_settings.SelectedConfiguration))
            {
                m_UnitConfigInfo[Unittype] = m_settings.SelectedConfiguration;
                string condig = CNF_UNITTYPE_PREFIX + Unittype.Replace('?', '_').Replace(' ', '_');
                m_config.SetElementToSection(CNF_NETWORK, CNF_ID, m_unitNetwork, 1, condig, m_settings.SelectedConfiguration);
                m_config.Save();
            }
        }


        /// <summary>
        /// Called from the page's checkbox. Convert.ToBoolean accepts only "true" or "false" here,
        /// and any other text throws FormatException back to the page call.
        /// </summary>
        public void Showstatuswindow(string Name, string showVal)
        {
            bool checkVal = Convert.ToBoolean(showVal.ToLower());
            m_statusWindow = checkVal;
            m_config.SetElementToSection(CNF_NETWORK, CNF_ID, m_unitNetwork, 1, "showstatus", checkVal.ToString());
            m_config.Save();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Checks whether a configuration is selected for a unit type present in the current network
        /// </summary>
        private bool IsAnyConfigForUnitSelected(bool IsLoadingNetw)
        {
            // The method returns true as soon as a stored type choice that is not the placeholder
            // matches the type of a unit collected for the current network. The "unitType" lookup
            // finds the "UnitType" entry written by GetUnitsCollection because StringDictionary
            // keys are case-insensitive.
            int unitsCount = 0;
            bool blnConfigNameSelected = false;
            foreach (KeyValuePair<string, string> unitconfig in m_UnitConfigInfo)
            {
                string configName = unitconfig.Value;
                if (!string.IsNullOrEmpty(configName) && CONFIGITEM_NAME != configName)
                {
                    blnConfigNameSelected = true;
                    if (m_NetunitConfigs.ContainsKey(m_unitNetwork))
                    {
                        Dictionary<string, StringDictionary>.Enumerator enumerator = m_NetunitConfigs[m_unitNetwork].GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            string unitType1 = m_NetunitConfigs[m_unitNetwork][enumerator.Current.Key]["unitType"];
                            if (unitType1 == unitconfig.Key)
                            {
                                unitsCount++;
                                return true;
                            }
                        }
                    }
                }
            }
            // For a restarted network the page is only redrawn and false is returned, with no
            // start button event and no message.
            if (IsLoadingNetw)
            {
                ShowOptionPage(m_unitNetwork);
                return false;
            }
            //To set the status
            NamedEventArgs obj = new NamedEventArgs("MenuItem", "AutoparaLog.start_button", "Visible", true);
            //To show the start button
            Syncronized.Event("Mmi", "Button.Show").Raise(this, obj);
            //To show pop msg
            if (!blnConfigNameSelected)
            {
                // No type has a real configuration selected.
                MessageBox.Show(this, MMIPlug_in.AP_SelectConfigName, MMIPlug_in.LG_Configuration, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else if(unitsCount==0)
            {
                // This branch is reached only after no match returned true, so a selection exists
                // but no collected unit of this network uses it.
                MessageBox.Show(this, MMIPlug_in.AP_NoUnitToConfigure, MMIPlug_in.LG_Configuration, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return false;
        }

        /// <summary>
        /// To Select Network
        /// </summary>
        /// <param name="sender">object having event</param>
        /// <param name="baseValue">NamedEventArgs</param>
        private void OnSelectNetwork(object sender, NamedEventArgs baseValue)
        {
            //To Get the Selected Network
            string unitNetwork = baseValue.Value(CNF_NETWORK, "");
            //To get the display name
            string netDisplayName = baseValue.Value("Display", unitNetwork);
            //Check Unit type contains Network
            if (!m_NetworkunitLookup.ContainsKey(unitNetwork))
            {
                //To create
                TreeNetworkItem networkitem = new TreeNetworkItem(netDisplayName);

                //To add in the lookup list
                m_NetworkunitLookup.Add(unitNetwork, networkitem);
            }
            // Only one Connected subscription is kept. When the selected network changes, the old
            // one is removed and a new one is taken for Network.<name>.
            if (unitNetwork != m_unitNetwork)
            {
                if (m_ConnectedHandler != null)
                {
                    Syncronized.UnSubscribe(m_ConnectedHandler);
                    m_ConnectedHandler = null;
                }
                m_unitNetwork = unitNetwork;
                string networkobj = string.Format("Network.{0}", m_unitNetwork);
                m_ConnectedHandler = Syncronized.Subscribe(networkobj, "Connected", new NamedEventHandler(OnConnectedNetwork));
            }
            // The IsExist check keeps repeated selections of the same network from stacking
            // duplicate stop handlers.
            if (!Syncronized.IsExist("AutoparaLog.stop", unitNetwork, new NamedEventHandler(OnAutoLogStop)))
            {
                Syncronized.Subscribe("AutoparaLog.stop", unitNetwork, new NamedEventHandler(OnAutoLogStop));
            }
        }

        /// <summary>
        ///  For new unit
        /// </summary>
        /// <param name="sender">Unit class(sender)</param>
        /// <param name="baseValue">events to receive</param>
        private void OnNewUnit(object sender, NamedEventArgs baseValue)
        {
            // The unit id doubles as the display name when "Display" is missing, and that display
            // name names a network created here.
            string unitName = baseValue.Value("UnitID", "");
            string netDisplayName = baseValue.Value("Display", unitName);
            string unitNetwork = baseValue.Value(CNF_NETWORK, "");
            try
            {
                // A unit can arrive before its network has been selected, so the network entry is
                // created on demand.
                if (!m_NetworkunitLookup.ContainsKey(unitNetwork))
                {
                    //To create network
                    TreeNetworkItem networkitem = new TreeNetworkItem(netDisplayName);

                    //To add in the lookup list
                    m_NetworkunitLookup.Add(unitNetwork, networkitem);
                }
                //To contain the collection of network values
                TreeNetworkItem item;
                // This lookup always succeeds after the add above, and it yields the item whose
                // UnitLookup receives the unit.
                if (m_NetworkunitLookup.TryGetValue(unitNetwork, out item))
                {
                    if (!item.UnitLookup.ContainsKey(unitName))
                    {
                        // Units with no id are logged and dropped, and a unit id already present
                        // is ignored, so duplicates never replace an entry.
                        if (string.IsNullOrEmpty(unitName))
                        {
                            EventBus.Log("Error", "Autoparametizing", "An OnNewUnit event without a unit name!");
                            return;
                        }
                        item = m_NetworkunitLookup[unitNetwork];
                        string productType = baseValue.Value("ProductName", "");
                        string unitType = baseValue.Value("Type", "");
                        // The product type id is derived from the raw "Type" string through
                        // UnitTypeInfo.ProductKey and stored with the unit together with the
                        // product name and display name.
                        UnitTypeInfo unitTypeInfo = new UnitTypeInfo(unitType);
                        NetworkUnit unitItem = new NetworkUnit(unitName, unitTypeInfo.ProductKey.ProductTypeID(unitType), productType, netDisplayName);
                        item.UnitLookup.Add(unitName, unitItem);
                    }
                }
            }
            catch (Exception e)
            {
                // Both the exception and its stack trace are logged. The unit is then missing from
                // the lookup and takes no part in runs.
                Syncronized.Log("Exception", "Error while detecting new unit " + unitName + " of Network " + unitNetwork, e);
                Syncronized.Log("Exception", "Error while detecting new unit " + unitName + " of Network " + unitNetwork + "Exception : " + e.StackTrace.ToString());
            }
        }

        /// <summary>
        /// For remove the existing unit
        /// </summary>
        /// <param name="sender">Unit class(sender)</param>
        /// <param name="baseValue">events list</param>
        private void OnDeleteUnit(object sender, NamedEventArgs baseValue)
        {
            string unitNetwork = baseValue.Value(CNF_NETWORK, "");
            string unitName = baseValue.Value("UnitID", "");
            string netDisplayName = baseValue.Value("Display", unitName);
            //run the following code if network name is not empty
            if (!string.IsNullOrEmpty(unitNetwork))
            {
                // A non-empty network that is not in the lookup throws KeyNotFoundException from
                // this indexer. Removing an unknown unit is a no-op.
                TreeNetworkItem netitem = m_NetworkunitLookup[unitNetwork];
                netitem.UnitLookup.Remove(unitName);
            }
        }

        /// <summary>
        /// Subscribed in OnInitPage on Network/Delete. Unlike the other handlers, it reads the
        /// network from "Name".
        /// </summary>
        private void OnDeleteNetwork(object sender, NamedEventArgs baseValue)
        {
            string unitNetwork = baseValue.Value("Name", "");
            if (m_NetworkunitLookup.ContainsKey(unitNetwork))
            {

                //To Remove the unit configurations of the network
                if (m_NetunitConfigs.ContainsKey(unitNetwork))
                {
                    // The network's collected units are dropped, so a later run has to call
                    // GetUnitsCollection again.
                    m_NetunitConfigs.Remove(unitNetwork);
                }
                //if testlog is running
                m_NetworkunitLookup[unitNetwork].IsAutoParaLogRunning = false;
                    
                m_NetworkunitLookup.Remove(unitNetwork);
                // The network's config element is deleted, then autoparametizing=stopped is
                // written for the same id, and both are saved together.
                m_config.DeleteElement(CNF_NETWORK, CNF_ID, unitNetwork, 1);
                m_config.SetElementToSection(CNF_NETWORK, CNF_ID, unitNetwork, 1, "autoparametizing", "stopped");
                m_config.Save();
            }
        }


        /// <summary>
        /// Event for connected network
        /// </summary>
        /// <param name="sender"> Network class</param>
        /// <param name="baseValue">NamedEventArgs</param>
        private void OnConnectedNetwork(object sender, NamedEventArgs baseValue)
        {
            // This handler only runs for the network whose Connected event is currently
            // subscribed. It makes sure the network is in the lookup and then redraws the page for
            // it.
            string unitNetwork = baseValue.Value(CNF_NETWORK, "");
            //To get the display name
            string netDisplayName = baseValue.Value("Display", unitNetwork);
            //Check Unit type contains Network
            if (!m_NetworkunitLookup.ContainsKey(unitNetwork))
            {
                //To create
                TreeNetworkItem networkitem = new TreeNetworkItem(netDisplayName);

                //To add in the lookup list
                m_NetworkunitLookup.Add(unitNetwork, networkitem);
            }
            TreeNetworkItem networkTreeItem = m_NetworkunitLookup[unitNetwork];
            ShowOptionPage(unitNetwork);
        }
        #endregion
        
        /// <summary>
        /// Event on OnMmiMenu
        /// </summary>
        /// <param name="sender">Mmi</param>
        /// <param name="baseValue">NamedEventArgs</param>
        private void OnMmiMenu(object sender, NamedEventArgs baseValue)
        {
            // Print commands only act while the browser is visible and the control sits in a form.
            // Menu items other than the three cases are ignored.
            if (AutoParaConfigureSetup_webBrowser.Visible)
            {
                if (this.ParentForm != null)
                {
                    // The document title is set to the print header formatted with the network, so
                    // the dialogs below print it.
                    AutoParaConfigureSetup_webBrowser.Document.Title = string.Format(MMIPlugin.Resources.MMIPlug_in.LG_PrintHeader, m_unitNetwork);
                    switch (baseValue.Value("MenuItem", ""))
                    {
                        //Page setup option from menu
                        case "show_page_setup_dialog":
                            {
                                //To show the printer page setup
                                AutoParaConfigureSetup_webBrowser.ShowPageSetupDialog();
                            }
                            break;
                        //Print option from menu
                        case "show_print_dialog":
                            {
                                //To show the printer page for the page
                                AutoParaConfigureSetup_webBrowser.ShowPrintDialog();
                            }
                            break;
                        // the Print Preview dialog box from menu
                        case "show_print_preview_dialog":
                            {
                                //To show the printer preview dialog box
                                AutoParaConfigureSetup_webBrowser.ShowPrintPreviewDialog();
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// On initial page loading 
        /// </summary>
        /// <param name="sender">Navigation</param>
        /// <param name="baseValue">Event</param>
        private void OnInitPage(object sender, NamedEventArgs baseValue)
        {
            // The first four handlers OnInitPage subscribes include itself and OnSelectNetwork on
            // Navigation/Select.Network, so both keep receiving network selections after the
            // rebuild.
            string unitNetwork = baseValue.Value(CNF_NETWORK, "");
            string unitName = baseValue.Value("UnitID", "");
            string unitType = baseValue.Value("Type", "");

            // m_unitType is replaced whenever the name or the type differs from the previous
            // event, and it becomes the key for the stored settings below.
            if (m_unitName != unitName || m_unitType != unitType)
            {
                m_unitType = unitType;
            }
            // m_LoggerSettings is static and filled by ApRunning, so a unit type seen in an
            // earlier run reuses its settings. A new type starts with fresh captions taken from
            // the resources.
            if (!m_LoggerSettings.TryGetValue(m_unitType, out m_settings))
            {
                //Initialise Structure
                m_settings = new UnitLoggerSetupState();
                m_settings.APParameterSettings["TL_UnitType"] = MMIPlugin.Resources.MMIPlug_in.TL_UnitType;
                m_settings.APParameterSettings["TL_UnitID"] = MMIPlugin.Resources.MMIPlug_in.TL_UnitID;
                m_settings.APParameterSettings["TL_Configuration"] = MMIPlugin.Resources.MMIPlug_in.TL_Configuration;
                m_settings.APParameterSettings["TL_Result"] = MMIPlugin.Resources.MMIPlug_in.TL_Result;
                m_settings.APParameterSettings["error.text"] = MMIPlugin.Resources.MMIPlug_in.TL_Error;

                m_settings.parameterSettings["error.text"] = MMIPlugin.Resources.MMIPlug_in.TL_Error;
                m_settings.parameterSettings["TL_Command"] = MMIPlugin.Resources.MMIPlug_in.TL_Command;
                m_settings.parameterSettings["TL_Parameter"] = MMIPlugin.Resources.MMIPlug_in.TL_Parameter;
                m_settings.parameterSettings["TL_Min"] = MMIPlugin.Resources.MMIPlug_in.TL_Min;
                m_settings.parameterSettings["TL_Value"] = MMIPlugin.Resources.MMIPlug_in.TL_Value;
                m_settings.parameterSettings["TL_Max"] = MMIPlugin.Resources.MMIPlug_in.TL_Max;
                m_settings.parameterSettings["TL_Eval"] = MMIPlugin.Resources.MMIPlug_in.TL_Eval;
            }
            // These flags are reset each time the page is initialised: m_DownloadConfiguration to
            // true and the running status to false.
            m_DownloadConfiguration = true;
            m_settings.AutoParaLogRunningStatus = false;

            //Get the selected directory if the user is opening again
            m_settings.Directory = m_config.GetElementFromSection(CNF_NETWORK, CNF_ID, unitNetwork, 1, "directory", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            m_settings.ConfigDirectory = m_config.GetElementFromSection(CNF_NETWORK, CNF_ID, unitNetwork, 1, "directory", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            
            // The index button is hidden and the start button shown, because a run for the
            // selected network is started from this page.
            NamedEventArgs obj = new NamedEventArgs("MenuItem", "AutoparaLog.index_button", "Visible", false);
            //To hide the index button
            Syncronized.Event("Mmi", "Button.Show").Raise(this, obj);
            // The selected network's run is started with this button, as the unit pages offer theirs.
            Syncronized.Event("Mmi", "Button.Show").Raise(this, new NamedEventArgs("MenuItem", "AutoparaLog.start_button", "Visible", true));
            // The network name serves as the run's log file name and is stored in APFilesDict,
            // which the header shows.
            m_settings.AutoparaFilename = unitNetwork;
            APFilesDict[unitNetwork] = m_settings.AutoparaFilename;
            // The subscriptions are torn down and rebuilt below, which includes per-network
            // subscriptions for every network known at this moment.
            Syncronized.UnSubscribe();
            m_PageFinished = false;
            m_unitName = unitName;
            m_unitNetwork = baseValue.Value(CNF_NETWORK, "");

            Syncronized.Subscribe("Unit", "New", new NamedEventHandler(OnNewUnit));
            Syncronized.Subscribe("Unit", "Delete", new NamedEventHandler(OnDeleteUnit));
            Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));
            Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnInitPage));
            Syncronized.Subscribe("Mmi", "Button.Start", new NamedEventHandler(OnStartButton));
            Syncronized.Subscribe("Mmi", "Menu", new NamedEventHandler(OnMmiMenu));
            Syncronized.Subscribe("APProcess", "APProcess." + "Start", new NamedEventHandler(this.OnAPProcessStatus));
            Syncronized.Subscribe("Configuration", "Changed", new NamedEventHandler(this.OnConfigurationChanged));
            Syncronized.Subscribe(CNF_NETWORK, "Delete", new NamedEventHandler(this.OnDeleteNetwork));
            m_ConnectedHandler = Syncronized.Subscribe(string.Format("Network.{0}", m_unitNetwork), "Connected", new NamedEventHandler(OnConnectedNetwork));
            // Only networks already in the lookup get the start, stop, result, error and
            // unit-complete subscriptions. A network added later gets only the stop subscription
            // from OnSelectNetwork until the page is initialised again.
            foreach (KeyValuePair<string, TreeNetworkItem> networkitem in m_NetworkunitLookup)
            {
                //To receive Error unit events
                Syncronized.Subscribe("Error.unit", networkitem.Key, new NamedEventHandler(OnUnitError));
                Syncronized.Subscribe("AutoparaLog.start", networkitem.Key, new NamedEventHandler(OnAutoLogStart));
                Syncronized.Subscribe("AutoparaLog.stop", networkitem.Key, new NamedEventHandler(OnAutoLogStop));
                Syncronized.Subscribe("AutoparaLog.Result", networkitem.Key, new NamedEventHandler(OnConfigurationResult));
                Syncronized.Subscribe("AutoparaLog.UnitConfigComplete", networkitem.Key, new NamedEventHandler(OnUnitConfigurationComplete));
            }
            // A hidden control skips the redraw. The VisibleChanged handler redraws when the
            // control is shown.
            if (this.Visible)
            {
                ShowOptionPage(unitNetwork);
            }
        }

        /// <summary>
        /// Event to receive AP status
        /// </summary>
        /// <param name="sender">Unit type</param>
        /// <param name="baseValue">status</param>
        void OnAPProcessStatus(object sender, NamedEventArgs baseValue)
        {
            // The "APProcess" flag defaults to false, and it marks the network as started whatever
            // the source. APForNewUnit_StartProcess only revisits networks with DisplayAPStart
            // set.
            string unitNetwork = baseValue.Value(CNF_NETWORK, "");
            //It is used to consider whether the process is started or not irrespective of hotplug or minui
            bool apProcessStarted = baseValue.Value("APProcess", false);
            if (m_NetworkunitLookup.ContainsKey(unitNetwork))
            {
                // This lock is shared with GetUnitsCollection and GetUnProcessedUnitCount, which
                // read the same lookup from worker threads.
                lock (m_NetworkunitLookup)
                {
                    m_NetworkunitLookup[unitNetwork].DisplayAPStart = apProcessStarted;
                }
            }
        }

        /// <summary>
        /// Event from the test module for start of test
        /// </summary>
        /// <param name="sender">Text module</param>
        /// <param name="baseValue">Loggerstatus</param>
        private void OnAutoLogStart(object sender, NamedEventArgs baseValue)
        {
            // Events for networks other than the selected one are ignored.
            string unitNetwork = baseValue.Value(CNF_NETWORK, "");
            string unitName = baseValue.Value("UnitID", "");
            bool showStatus = baseValue.Value("ShowStatus", false);
            object Parameters = null;

            if (unitNetwork == m_unitNetwork)
            {
                // The parameters are copied into a new collection, so later changes to the event's
                // collection do not reach m_settings. A missing value gives an empty collection.
                NameValueCollection autoPara = baseValue.Value("Parameters", Parameters) as NameValueCollection;
                if (autoPara != null)
                {
                    m_settings.parameterSettings = new NameValueCollection(autoPara);
                }
                else
                {
                    m_settings.parameterSettings = new NameValueCollection();
                }
                m_settings.Directory = baseValue.Value("Directory", "");
                m_settings.SetFileName(baseValue.Value("FileName", ""));
                m_settings.SetAutoParaFileName(baseValue.Value("APFileName", ""));
                m_settings.SelectedConfiguration = baseValue.Value("Name", "");

                // The network is marked running only if the reporting unit is known, and that flag
                // disables the page controls on the next redraw.
                if (m_NetworkunitLookup.ContainsKey(unitNetwork))
                {
                    if (m_NetworkunitLookup[unitNetwork].UnitLookup.ContainsKey(unitName))
                    {
                        m_NetworkunitLookup[unitNetwork].IsAutoParaLogRunning = true;
                    }
                }

                NamedEventArgs obj = new NamedEventArgs("MenuItem", "AutoparaLog.stop_button", "Visible", true);
                Syncronized.Event("Mmi", "Button.Show").Raise(this, obj);

                // The redraw happens only when m_PageFinished is set, and the flag is cleared
                // first so this start event causes only a single redraw.
                if (m_PageFinished)
                {
                    m_PageFinished = false;
                    if (this.Visible)
                    {
                        ShowOptionPage(unitNetwork);
                    }
                }
            }
        }

        //When LoggerStop is successful
        /// <summary>
        /// (re) Set Buttons when LoggingStop is notified
        /// </summary>
        private void OnAutoLogStop(object sender, NamedEventArgs baseValue)
        {
            // Stop events for other networks are ignored.
            string unitNetwork = baseValue.Value(CNF_NETWORK, "");
            string unitName = baseValue.Value("UnitID", "");

            if (unitNetwork == m_unitNetwork)
            {
                if (m_NetworkunitLookup.ContainsKey(unitNetwork))
                {
                    m_NetworkunitLookup[unitNetwork].IsAutoParaLogRunning = false;
                    // The status is posted as not running on a separate thread through
                    // OnAPProcessStart, which takes a two-item list of the network name and the
                    // running flag.
                    List<Object> APstatusargs = new List<Object>();
                    APstatusargs.Add(unitNetwork);
                    APstatusargs.Add(false);
                    Thread APSatusThread = new Thread(OnAPProcessStart);
                    APSatusThread.Start(APstatusargs);
                }
                // The current log directory is saved so the next session starts there.
                m_config.SetElementToSection(CNF_NETWORK, CNF_ID, m_unitNetwork, 1, "directory", m_settings.Directory);
                m_config.Save();
                NamedEventArgs obj = new NamedEventArgs("MenuItem", "AutoparaLog.start_button", "Visible", true);
                //To show the start button
                Syncronized.Event("Mmi", "Button.Show").Raise(this, obj);
                //Clear the List for select configuration for fresh run
                m_UnitConfigInfo.Clear();
                ShowOptionPage(unitNetwork);
                Syncronized.Log("info", "Autolog_Stop>>> " + unitNetwork);
                if (m_NetworkunitLookup.ContainsKey(unitNetwork))
                {
                    // Every unit is marked completed, so neither the timer rescan nor a rerun
                    // started from the timer picks them up again.
                    foreach (NetworkUnit unitInfo in m_NetworkunitLookup[unitNetwork].UnitLookup.Values)
                    {
                        unitInfo.APCompleted = true;
                    }
                }
                // Setting the event releases APParalogStartProcess if it is waiting on this
                // network. The entry exists only after a run has started for the network, because
                // APParalogStartProcess creates it, and the indexer throws otherwise.
                m_NetworkMnuResEvent[unitNetwork].Set();
            }
        }

        /// <summary>
        /// Event from the test module for end for configuration
        /// </summary>
        /// <param name="sender">config class</param>
        /// <param name="baseValue">config result</param>
        private void OnConfigurationResult(object sender, NamedEventArgs baseValue)
        {
            // Unlike the start and stop handlers, this one acts for any network. It clears that
            // network's running flag, posts a not-running status and then redraws the page for the
            // selected network.
            string unitNetwork = baseValue.Value(CNF_NETWORK, "");
            string unitName = baseValue.Value("UnitID", "");
            bool showStatus = baseValue.Value("ShowStatus", false);

            if (m_NetworkunitLookup.ContainsKey(unitNetwork))
            {
                    m_NetworkunitLookup[unitNetwork].IsAutoParaLogRunning = false;
            }
            List<Object> APstatusargs = new List<Object>();
            APstatusargs.Add(unitNetwork);
            APstatusargs.Add(false);
            Thread APSatusThread = new Thread(OnAPProcessStart);
            APSatusThread.Start(APstatusargs);
            ShowOptionPage(m_unitNetwork);
        }

        private void OnUnitConfigurationComplete(object sender, NamedEventArgs baseValue)
        {
            // This event lets the sequential run continue. The unit is marked done and the
            // network's wait handle is set, so APParalogStartProcess can start the next unit.
            string network = baseValue.Value(CNF_NETWORK, "");
            string unit = baseValue.Value("UnitID", "");
            if (m_NetworkunitLookup.ContainsKey(network))
            {
                if (m_NetworkunitLookup[network].UnitLookup.ContainsKey(unit))
                {
                    m_NetworkunitLookup[network].UnitLookup[unit].APCompleted = true;
                }
            }
            if (m_NetworkMnuResEvent.ContainsKey(network))
            {
                m_NetworkMnuResEvent[network].Set();
            }
            //To set the status
            NamedEventArgs obj = new NamedEventArgs("APstatus", false, "UnitID", unit, CNF_NETWORK, network);
            // APstatus false is published with this unit and network on APStarted/started.
            Syncronized.Event("APStarted", "started").Raise(this, obj);
        }

        /// <summary>
        /// Collects the units of a network that have a stored configuration other than the
        /// placeholder into m_NetunitConfigs. Other units are logged and left out. displayName is
        /// stored unchanged with each unit.
        /// </summary>
        public void GetUnitsCollection(string networkName, string displayName)
        {
            string unitType = string.Empty;
            string UnitId = string.Empty;
            Dictionary<string, StringDictionary> networkUnits = new Dictionary<string, StringDictionary>();
            // The whole scan runs under the lookup lock, so a concurrent OnAPProcessStatus update
            // waits until it finishes.
            lock (m_NetworkunitLookup)
            {
                try
                {
                    if (m_NetworkunitLookup.ContainsKey(networkName))
                    {
                        TreeNetworkItem networkitem = m_NetworkunitLookup[networkName];
                        foreach (NetworkUnit unitDetail in networkitem.UnitLookup.Values)
                        {
                            StringDictionary unitDetails = new StringDictionary();
                            unitType = unitDetail.Type;
                            UnitId = unitDetail.Id;
                            //To get the unittype configuration
                            string condig = CNF_UNITTYPE_PREFIX + unitType.Replace('?', '_').Replace(' ', '_');
                            string unitConfigName = m_config.GetElementFromSection(CNF_NETWORK, CNF_ID, networkName, 1, condig, "");
                            // The key derivation matches ShowOptionPage and OnMenuChange. For
                            // example, units of type "T 1" read the key "_T_1".
                            if (unitConfigName != CONFIGITEM_NAME && !string.IsNullOrEmpty(unitConfigName))
                            {
                                unitDetails["UnitID"] = UnitId;
                                unitDetails["UnitType"] = unitType;
                                unitDetails["productName"] = string.Empty;
                                unitDetails["display"] = displayName;
                                unitDetails["Configuration"] = unitConfigName;

                                // Units are keyed by id, and the dictionary is stored for the
                                // network only when a unit qualifies. If none qualifies, any
                                // earlier entry for that network is left as it was.
                                networkUnits[UnitId] = unitDetails;
                                m_NetunitConfigs[networkName] = networkUnits;
                            }
                            else
                            {
                                Syncronized.Log("Info", "Configuration is not selected for " + UnitId + " of Network " + networkName);
                            }
                            if (!m_UnitConfigInfo.ContainsKey(m_unitType))
                            {
                                m_UnitConfigInfo[unitType] = unitConfigName;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // On failure, the collection gathered so far stays in place and the caller
                    // goes on to the selection check.
                    Syncronized.Log("Exception", "Failed to get unit collection to start AP process ! FunctionName: GetUnitsCollection", exc);
                    Syncronized.Log("Exception", "Failed to get unit collection to start AP process ! FunctionName: GetUnitsCollection " +exc.StackTrace.ToString());
                }
            }
        }
        
        /// <summary>
        /// Event on OnStartButton 
        /// </summary>
        /// <param name="sender">Mmi</param>
        /// <param name="baseValue">NamedEventArgs</param>
        private void OnStartButton(object sender, NamedEventArgs baseValue)
        {
            // MenuItem selects the action: start a run, stop it, or redraw for a new log.
            switch (baseValue.Value("MenuItem", ""))
            {
                case "AutoparaLog.start":
                    {
                        bool restartedNetwork = false;
                        // Resetting LogCounter to 0 makes APParalogStartProcess treat this as a
                        // first run and raise the started and APLog/New events.
                        m_NetworkunitLookup[m_unitNetwork].LogCounter = 0;
                        GetUnitsCollection(m_unitNetwork,string.Empty);
                        restartedNetwork = Convert.ToBoolean(baseValue.Value("RestartedNetwork", false));
                        // The unit collection must be refreshed first, because this check reads
                        // m_NetunitConfigs for the current network.
                        if (IsAnyConfigForUnitSelected(restartedNetwork))
                        {
                            //Start auto process
                            Thread AparallelLogStart = new Thread(new ParameterizedThreadStart(APParalogStartProcess));
                            // Start() passes a null argument, which APParalogStartProcess turns
                            // into an empty name, so it runs the current network with IsMenuItem
                            // false.
                            AparallelLogStart.Start();
                        }
                        break;
                    }
                case "AutoparaLog.stop"://When Logger stop button clicked
                    {
                        m_settings.AutoParaLogRunningStatus = false;
                        // For each unit, a TestLog.Stop is raised for that unit and an
                        // AutoparaLog.stop for the network. With three units, OnAutoLogStop
                        // therefore receives three stop events.
                        foreach (NetworkUnit unitInfo in m_NetworkunitLookup[m_unitNetwork].UnitLookup.Values)
                        {
                            NamedEventArgs obj1 = new NamedEventArgs("UnitID", unitInfo.Id, CNF_NETWORK, m_unitNetwork, "Type", unitInfo.Type, "AutoConfigure", false);
                            Syncronized.Event("TestLog.Stop", unitInfo.Id).Raise(this, obj1);
                            NamedEventArgs obj = new NamedEventArgs("UnitID", unitInfo.Id, CNF_NETWORK, m_unitNetwork, "Type", unitInfo.Type, "UnitList", m_NetworkunitLookup[m_unitNetwork].UnitLookup.Keys);
                            Syncronized.Event("AutoparaLog.stop", m_unitNetwork).Raise(this, obj);
                        }
                        //To set the status
                        NamedEventArgs objStatus = new NamedEventArgs("APstatus", false);
                        Syncronized.Event("APStarted", "started").Raise(this, objStatus);
                        if (!string.IsNullOrEmpty(m_unitNetwork))
                        {
                            // The showstatus choice is saved only when a network is selected.
                            m_config.SetElementToSection(CNF_NETWORK, CNF_ID, m_unitNetwork, 1, "showstatus", Convert.ToString(m_statusWindow));
                            m_config.Save();
                        }
                    }
                    break;
                case "AutoparaLog.new":
                    {
                        // The unit name becomes the log file name and the page is redrawn.
                        m_PageFinished = false;
                        m_settings.Filename = m_unitName;
                        ShowOptionPage(m_unitNetwork);
                    }
                    break;
            }
        }

        private void APForNewUnit_StartProcess()
        {
            // The loop works on a snapshot of the lookup so handlers can add or remove networks
            // while it runs. Networks that are started but have unfinished units are processed one
            // at a time.
            foreach (KeyValuePair<string, TreeNetworkItem> networkitem in new List<KeyValuePair<string, TreeNetworkItem>>(m_NetworkunitLookup))
            {
                if (networkitem.Value.DisplayAPStart && !networkitem.Value.IsUnitsAPCompleted)
                {
                    // mnuEvent is reset before each run and set in the finally block of
                    // APParalogStartProcess, so this loop waits until that run's start loop has
                    // finished.
                    mnuEvent.Reset();
                    Thread APSatusThread = new Thread(APParalogStartProcess);
                    APSatusThread.Start(networkitem.Key);
                    mnuEvent.WaitOne();
                }
            }
            // Invoke blocks until the UI thread has re-enabled the timer, so the next tick is 15 s
            // after this point.
            this.Invoke((MethodInvoker)delegate
            {
                APTimerForNewUnit.Enabled = true;
            });
        }

        /// <summary>
        /// Sets the timer's Enabled on the UI thread, using Invoke when called from another thread.
        /// Any exception is swallowed.
        /// </summary>
        private void EnableAPTimer()
        {
            MethodInvoker invoker = null;
            try
            {
                if (this.InvokeRequired)
                {
                    if (invoker == null)
                    {
                        invoker = delegate
                        {
                            APTimerForNewUnit.Enabled = true;
                        };
                    }
                    this.Invoke(invoker);
                }
                else
                {
                    APTimerForNewUnit.Enabled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        //Start Parallel AutoParalog
        private void APParalogStartProcess(object NetworkName)
        {
            // Convert.ToString(null) gives an empty string, so the start button path takes
            // m_unitNetwork with IsMenuItem false. The timer path passes a network name and sets
            // IsMenuItem true.
            string networkName = Convert.ToString(NetworkName);
            bool IsMenuItem = true;
            if (string.IsNullOrEmpty(networkName))
            {
                networkName = m_unitNetwork;
                IsMenuItem = false;
            }
            try
            {
                // A network already running is skipped. An unknown name throws here, the catch
                // below logs it, and the finally block still releases the timer thread.
                if (!m_NetworkunitLookup[networkName].IsAutoParaLogRunning)
                {
                    TreeNetworkItem networkitem = m_NetworkunitLookup[networkName];
                    if (m_NetworkunitLookup.ContainsKey(networkName))
                    {
                        // The network is recorded as started both in the config and in
                        // DisplayAPStart, which makes the timer rescan it for units added later.
                        m_config.SetElementToSection(CNF_NETWORK, CNF_ID, networkName, 1, "autoparametizing", "started");
                        m_config.Save();
                        m_NetworkunitLookup[networkName].DisplayAPStart = true;

                    }
                    if (networkitem != null)
                    {
                        if (networkitem.UnitLookup != null && networkitem.UnitLookup.Count != 0)
                        {
                            // The unfinished count is taken once, before any unit starts. For
                            // example, with 5 units of which 3 are completed, later timer runs
                            // report 2 as the unit count.
                            int noOfUnprocessedunits = GetUnProcessedUnitCount(networkName);
                            m_settings.AutoParaLogRunningStatus = true;
                            // The started event always fires on the start button path. On the
                            // timer path it fires only while LogCounter is still 0.
                            if (!IsMenuItem || (IsMenuItem && m_NetworkunitLookup[networkName].LogCounter == 0))
                            {
                                NamedEventArgs obj_condition = new NamedEventArgs(CNF_NETWORK, networkName);
                                Syncronized.Event("AutoparaLog.started", networkName).Raise(this, obj_condition);
                            }
                            //LogFilename common for network
                            m_settings.AutoparaFilename = string.Empty;
                            string unitNetwork = networkName;
                            // The entry is cleared just before the test, so the branch runs on
                            // every call: the file name becomes the network name and the network
                            // gets a new, unsignalled wait handle.
                            APFilesDict[unitNetwork] = string.Empty;
                            if (APFilesDict[unitNetwork] == string.Empty)
                            {
                                m_settings.AutoparaFilename = unitNetwork;
                                APFilesDict[unitNetwork] = m_settings.AutoparaFilename;
                                m_NetworkMnuResEvent[unitNetwork] = new ManualResetEvent(false);
                            }
                            m_NetworkunitLookup[unitNetwork].IsAutoParaLogRunning = true;
                            List<Object> APstatusargs = new List<Object>();
                            APstatusargs.Add(unitNetwork);
                            APstatusargs.Add(true);
                            // The running status is published on a separate high-priority thread
                            // while the unit loop goes on here.
                            Thread APSatusThread = new Thread(OnAPProcessStart);
                            APSatusThread.Priority = ThreadPriority.Highest;
                            APSatusThread.Start(APstatusargs);
                            int unituse = 0;
                            if (IsMenuItem)
                            {
                                // Only the timer path refreshes the collection here, because the
                                // start button path already did so in OnStartButton.
                                this.GetUnitsCollection(networkName,string.Empty);
                            }
                            if (!IsMenuItem || (IsMenuItem && m_NetworkunitLookup[networkName].LogCounter == 0))
                            {
                                // APLog/New is raised once per run, not per unit, with a copy of
                                // the captions and the network's log file name.
                                NameValueCollection aparameter = new NameValueCollection(m_settings.APParameterSettings);
                                NamedEventArgs obj = new NamedEventArgs("UnitID", "", CNF_NETWORK, unitNetwork, "Type", "", "Directory", m_settings.Directory, "APFileName", APFilesDict[unitNetwork], "AutoParameters", aparameter, "APLogName", CNF_AUTOPARALOG, "AutoConfigure", "True");
                                obj.Add("Name", m_settings.SelectedConfiguration);
                                Syncronized.Event("APLog", "New").Raise(this, obj);
                            }

                            // A network that never had a qualifying unit has no entry, so this
                            // indexer throws and the catch below logs "Failed to start".
                            foreach (KeyValuePair<string, StringDictionary> kvp in m_NetunitConfigs[unitNetwork])
                            {
                                if (m_NetunitConfigs[unitNetwork].ContainsKey(kvp.Key))
                                {
                                    if (IsMenuItem)
                                    {
                                        // The timer path skips units already completed, so a rerun
                                        // only covers units that have not finished.
                                        if (m_NetworkunitLookup[networkName].UnitLookup[kvp.Key].APCompleted)
                                        {
                                            continue;
                                        }
                                    }
                                    // Once a stop or result event clears the running flag, the
                                    // loop still runs to the end but starts no further units.
                                    if (m_NetworkunitLookup[unitNetwork].IsAutoParaLogRunning)
                                    {

                                        string unitName = m_NetunitConfigs[unitNetwork][kvp.Key]["UnitID"];
                                        // The "unitType" key finds the "UnitType" entry because
                                        // StringDictionary keys are case-insensitive.
                                        string unitType = m_NetunitConfigs[unitNetwork][kvp.Key]["unitType"];
                                                
                                        string selectedConfig = m_NetunitConfigs[unitNetwork][kvp.Key]["Configuration"];
                                        if (!IsMenuItem || (IsMenuItem && !m_NetworkunitLookup[unitNetwork].UnitLookup[unitName].APCompleted))
                                        {
                                            // Reset, start and WaitOne make the units run one at a
                                            // time. The wait has no timeout and ends only when
                                            // OnUnitConfigurationComplete or OnAutoLogStop sets
                                            // the handle.
                                            m_NetworkMnuResEvent[unitNetwork].Reset();
                                            List<Object> a_ArgsData = new List<Object>();
                                            a_ArgsData.Add(unitNetwork);
                                            a_ArgsData.Add(unitName);
                                            a_ArgsData.Add(unitType);
                                            a_ArgsData.Add(selectedConfig);
                                            if (IsMenuItem)
                                            {
                                                // The timer path reports the unfinished count taken
                                                // earlier. The start button path reports every
                                                // configured unit. For example, with 3 configured
                                                // units the start button path sends 3 and the unit
                                                // numbers 1, 2 and 3.
                                                a_ArgsData.Add(noOfUnprocessedunits);
                                            }
                                            else
                                            {
                                                a_ArgsData.Add(m_NetunitConfigs[unitNetwork].Count);
                                            }
                                            a_ArgsData.Add(++unituse);
                                            // LogCounter counts across runs of the network and
                                            // only OnStartButton resets it, while unituse restarts
                                            // at 1 for each run.
                                            a_ArgsData.Add(++m_NetworkunitLookup[unitNetwork].LogCounter);
                                            Syncronized.Log("Info", "AP Process started for " + unitName + " of Network " + unitNetwork);
                                            Thread appRunning = new Thread(ApRunning);
                                            appRunning.Start(a_ArgsData);
                                            m_NetworkMnuResEvent[unitNetwork].WaitOne();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Syncronized.Log("Exception", "Failed to start AP process !", Ex);
                Syncronized.Log("Exception", "Failed to start AP process ! " + Ex.StackTrace.ToString());
            }
            finally
            {
                // mnuEvent is set only for timer-started runs, because only
                // APForNewUnit_StartProcess waits on it.
                if (IsMenuItem)
                {
                    mnuEvent.Set();
                }
            }
        }
        /// <summary>
        /// Counts the network's units not yet marked APCompleted, under the lookup lock. An unknown
        /// network throws KeyNotFoundException.
        /// </summary>
        internal int GetUnProcessedUnitCount(string unitNetwork)
        {
            int ExpCount = 0;
            lock (m_NetworkunitLookup)
            {
                foreach (NetworkUnit unitInfo in m_NetworkunitLookup[unitNetwork].UnitLookup.Values)
                {
                    if (!unitInfo.APCompleted)
                        ExpCount++;
                }
            }
            return ExpCount;
        }
        /// <summary>
        /// Receives the notification of Network AutoLogsNetworkCompleted .
        /// This will increment the Logger counter.
        /// </summary>
        /// <param name="unitNetwork">Network name.</param>
        private void OnAutoLogNetworkCompleted(string unitNetwork)
        {
            // The completion entry is raised only for the selected network, on the event named
            // network plus ".AutoparaLog.Entry". For example, network "N1" gives
            // "N1.AutoparaLog.Entry".
            string logName = CNF_AUTOPARALOG;
            if (unitNetwork == m_unitNetwork)
            {
                // LogCounter is incremented first, so the entry follows the last unit's number.
                // For example, after units 1 to 3, the entry is numbered 4.
                object Data = new object[] { ++m_NetworkunitLookup[unitNetwork].LogCounter, "", "", "Completed", "", "", "" };
                NamedEventArgs obj = new NamedEventArgs("UnitID", "", CNF_NETWORK, unitNetwork, "Data", Data);
                Syncronized.Event("Log", unitNetwork + "." + logName + ".Entry").Raise(this, obj);
            }
        }
        //To send the AP status of the network
        private void OnAPProcessStart(object APStatusargs)
        {
            // Expects the two-item list built by its callers: item 0 is the network and item 1 the
            // running flag.
            List<object> APstatusargs = (List<object>)APStatusargs;
            string networkName = Convert.ToString(APstatusargs[0]);
            bool status = Convert.ToBoolean(APstatusargs[1]);
            NamedEventArgs obj = new NamedEventArgs(CNF_NETWORK, networkName, "ISAPRunning", status);
            Syncronized.Event("APObject", "APStatus").Raise(this, obj);
        }


        /// <summary>
        /// To start ap running
        /// </summary>
        /// <param name="a_ArgsData">network name, unit name, unit type, selected configuration, unit count, unit number and log counter</param>
        private void ApRunning(object a_ArgsData)
        {
            // Runs on its own thread per unit. It prepares the unit's handler, raises
            // TestLog.Start and AutoparaLog.start, and can hold the thread on a modal status
            // dialog.
            try
            {
                List<Object> a_Args = (List<Object>)a_ArgsData;
                string networkName = Convert.ToString(a_Args[0]);
                string unitName = Convert.ToString(a_Args[1]);
                string unitType = Convert.ToString(a_Args[2]);
                string selectedConfig = Convert.ToString(a_Args[3]);
                // The casts unbox the int values added by APParalogStartProcess, in the order
                // count, unit number and log counter. Any other type throws InvalidCastException,
                // which the catch below logs.
                int NetworkUnitcount = (int)a_Args[4];
                int unitno = (int)a_Args[5];
                int logcounter = (int)a_Args[6];
                // The parameters are copied before the shared settings are changed below, so this
                // unit's event carries the collection as it was when the unit started.
                NameValueCollection parameterSettings = new NameValueCollection(m_settings.parameterSettings);
                // The stored showstatus decides whether the dialog opens. Here a missing value
                // defaults to false, while ShowOptionPage defaults to true.
                m_statusWindow = Convert.ToBoolean(m_config.GetElementFromSection(CNF_NETWORK, CNF_ID, networkName, 1, "showstatus", false.ToString()));
                m_settings.AutoParaLogRunningStatus = true;
                m_unitName = unitName;
                m_unitType = unitType;
                // m_settings is stored under this unit type, so OnInitPage reuses these settings
                // when a page for the type is opened again.
                m_LoggerSettings[unitType] = m_settings;
                m_settings.Filename = unitName;
                m_settings.SelectedConfiguration = selectedConfig;
                NamedEventArgs obj = new NamedEventArgs("APstatus", true, "UnitID", m_unitName, CNF_NETWORK, networkName);
                Syncronized.Event("APStarted", "started").Raise(this, obj);
                UnitConfigurationHandler unitConfigurationHandler = new UnitConfigurationHandler(unitType, unitName, networkName,unitno, logcounter);
                unitConfigurationHandler.Init("UnitTest " + m_unitName);
                // The handler must be ready before TestLog.Start is raised. This thread blocks
                // until Ready is signalled and then resets the handler.
                unitConfigurationHandler.Ready.WaitOne();
                unitConfigurationHandler.Reset();
                //Downloading the autoparametization file
                Syncronized.Log("Info", "Downloading will be started for unit " + m_unitName + "  of Network " + networkName +" for selected configuration " + m_settings.SelectedConfiguration);
               
                m_settings.SelectedConfiguration = selectedConfig;
                //To call the event
                NamedEventArgs obj1 = new NamedEventArgs("Name", selectedConfig, "Parameters", parameterSettings, "UnitID", unitName, CNF_NETWORK, networkName, "Type", unitType, "LogName", "TestLog");
                obj1.Add("FileName", m_settings.Filename);
                obj1.Add("Directory", m_settings.Directory);
                obj1.Add("AutoConfigure", true);
                obj1.Add("APLogName", CNF_AUTOPARALOG);
                obj1.Add("ShowStatus", m_statusWindow);
                // TestLog.Start goes to the unit itself, and AutoparaLog.start goes to the
                // network, where OnAutoLogStart shows the stop button and records the run.
                Syncronized.Event("TestLog.Start", unitName).Raise(this, obj1);
                NamedEventArgs obj2 = new NamedEventArgs("UnitID", unitName, CNF_NETWORK, networkName, "Type", unitType, "Directory", m_settings.Directory, "APFileName", APFilesDict[networkName], "AutoParameters", "", "APLogName", CNF_AUTOPARALOG, "AutoConfigure", "True");
                obj2.Add("Name", selectedConfig);
                // The handler gets the same unit count that is sent as "LastUnit", so both agree
                // on how many units belong to this run.
                unitConfigurationHandler.NetworkUnitcount = NetworkUnitcount;
                obj2.Add("LastUnit", NetworkUnitcount);
                obj2.Add("ShowStatus", m_statusWindow);
                obj2.Add("UNo", logcounter);
                Syncronized.Event("AutoparaLog.start", networkName).Raise(this, obj2);
                // Invoke is synchronous, so this thread waits while the modal status dialog is
                // open. Any earlier dialog is closed first; the call that showed it disposes it.
                if (m_statusWindow)
                {
                    MethodInvoker methodInvokerDelegate = delegate()
                    {
                        if (dialog != null)
                        {
                            dialog.Close();
                            dialog = null;
                        }
                        // The local variable keeps this call's dialog, so it is disposed even
                        // after a later unit has replaced and closed the one in the field.
                        StatusWindowdlg shown = dialog = new StatusWindowdlg();
                        dialog.UnitID = unitName;
                        dialog.UnitType = unitType;
                        dialog.Network = networkName;
                        dialog.Configuration = selectedConfig;
                        dialog.ErrorDescription = "";
                        dialog.ShowDialog(this);
                        shown.Dispose();
                    };
                    this.Invoke(methodInvokerDelegate);
                }
            }
            catch (Exception exc)
            {
                // The log names m_unitName, the shared field, which another unit's thread may
                // already have changed.
                Syncronized.Log("Exception", "AP process failed for Unit " + m_unitName, exc);
                Syncronized.Log("Exception", "AP process failed for Unit " + m_unitName + " Exception: " + exc.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Event from Unit.Error
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="baseValue">Event Argument</param>
        private void OnUnitError(object sender, NamedEventArgs baseValue)
        {

        }
        private void OnConfigurationChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Subscribed to the browser's VisibleChanged but tests the control's Visible. Once a
        /// network is known, showing the page hides the index button and redraws.
        /// </summary>
        private void AutoParaConfigureSetup_webBrowser_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                if (!string.IsNullOrEmpty(m_unitNetwork))
                {
                    NamedEventArgs obj = new NamedEventArgs("MenuItem", "AutoparaLog.index_button", "Visible", false);
                    Syncronized.Event("Mmi", "Button.Show").Raise(this, obj);
                    ShowOptionPage(m_unitNetwork);
                }
            }
        }
        /// <summary>
        /// Event handler which receive Application exit event.
        /// </summary>
        /// <param name="sender">Application</param>
        /// <param name="e">Event argument</param>
        void Application_ApplicationExit(object sender, System.EventArgs e)
        {
            //Exit
            Syncronized.EndLoop = true;
            // EndLoop is set before unsubscribing, and the directory is then saved only when both
            // a network and a directory are known.
            Syncronized.UnSubscribe();
            if (!string.IsNullOrEmpty(m_unitNetwork) && !string.IsNullOrEmpty(m_settings.Directory))
            {
                m_config.SetElementToSection(CNF_NETWORK, CNF_ID, m_unitNetwork, 1, "directory", m_settings.Directory);
                m_config.Save();
            }
        }

        #region MyRegion

        /// <summary>
        /// selected tablist
        /// </summary>
        /// These variable shouldn't replace with another option.Because this comes from plugin system
        private static Dictionary<string, UnitLoggerSetupState> m_LoggerSettings = new Dictionary<string, UnitLoggerSetupState>();

        #endregion
        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when disposing and not null. base.Dispose then releases
            // the browser, which sits in Controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion Dispose
        # region Component Designer Created Code
        /// <summary>
        /// Designer Support Method
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoParaConfigureSetup_webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // AutoParaConfigureSetup_webBrowser
            // 
            this.AutoParaConfigureSetup_webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AutoParaConfigureSetup_webBrowser.Location = new System.Drawing.Point(0,0);
            this.AutoParaConfigureSetup_webBrowser.Margin = new System.Windows.Forms.Padding(0);
            this.AutoParaConfigureSetup_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.AutoParaConfigureSetup_webBrowser.Name = "AutoParaConfigureSetup_webBrowser";
            this.AutoParaConfigureSetup_webBrowser.Size = new System.Drawing.Size(422, 441);
            this.AutoParaConfigureSetup_webBrowser.TabIndex = 0;
            this.AutoParaConfigureSetup_webBrowser.VisibleChanged += new System.EventHandler(this.AutoParaConfigureSetup_webBrowser_VisibleChanged);
            // 
            // AutoParaSetupConfigureControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.AutoParaConfigureSetup_webBrowser);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "AutoParaSetupConfigureControl";
            this.Size = new System.Drawing.Size(422, 441);
            this.ResumeLayout(false);
            
        }
        #endregion Component Designer
    }
}
