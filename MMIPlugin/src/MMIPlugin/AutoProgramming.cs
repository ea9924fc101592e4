/*
 * A Windows Forms dialog that hosts a WebBrowser and fills it with a generated HTML page for
 * choosing, per unit type on one network, which stored configuration automatic parametrization
 * should use. ShowOptionPage navigates the browser to a static template, reads the log directory
 * and status flag for the network from SystemConfiguration, and builds a table row with a select
 * list for each unit type that has named configurations. The markup is written into the page body
 * by a one-shot DocumentCompleted handler once the template has loaded. Select changes and the
 * directory button call back into the form through window.external, and failures are logged
 * through the EventModule rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using CoreModules;
using Renrenia;

using Logger;
using MMIPlugin.Resources;


using System.ComponentModel;


namespace MMIPlugin
{
    /// <summary>
    /// This control class handles the layout and fuctions for the setup of 
    /// the automatic parametrization of the units on a network. The display layout is manipulated
    /// through web pages and cascading style sheets. 
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class AutoProgramming : Form
    {
        

        /// <summary>
        /// Extra entry appended to every unit type's configuration list, and the selection used
        /// when the config file holds nothing for that unit type.
        /// </summary>
        private const string CONFIGITEM_NAME = @"----NONE---";
        /// <summary>
        /// Unit type to configuration selected when its row was first built; an entry is added only
        /// if the key is absent, so later page builds never overwrite it.
        /// </summary>
        private Dictionary<string, string> m_UnitConfigInfo = new Dictionary<string, string>();
        bool m_DownloadConfiguration = true;
        
        #region instance variables
        /// <summary>
        /// Prepended to the unit type to form the config element name, e.g. unit type "Type A?" is
        /// stored under "_Type_A_".
        /// </summary>
        private const string CNF_UNITTYPE_PREFIX = "_";
        private const string CNF_AUTOPARALOG = "AutoparaLog";
        /// <summary>
        /// Per-network settings live in the Network section, in the element whose id attribute
        /// equals the network name.
        /// </summary>
        private const string CNF_NETWORK = "Network";
        private const string CNF_ID = "id";

        private const int DOWNLOAD_TIMEOUT = 80000;

        /// <summary>
        /// Logger for exceptions raised while building or showing the setup page.
        /// </summary>
        EventModule Syncronized = new EventModule("AutoParaConfigureSetupControl");

        /// <summary>
        /// The configuration object holding data for the setup
        /// This read from and write to this is also read from and written to 
        /// the config file. 
        /// </summary>
        SystemConfiguration m_config = null;

        /// <summary>
        /// Recreated on every ShowOptionPage call; holds the log directory and the selection most
        /// recently read for a unit type.
        /// </summary>
        private Logger.UnitLoggerSetupState m_settings = null;
        private static Dictionary<string, UnitLoggerSetupState> m_LoggerSettings = new Dictionary<string, UnitLoggerSetupState>();
        private Dictionary<string, TreeNetworkItem> m_NetworkunitLookup = null;
        private Dictionary<string, Dictionary<string, StringDictionary>> m_NetunitConfigs = new Dictionary<string, Dictionary<string, StringDictionary>>();



        /// <summary>
        /// Looked up by network name for the read-only file name field; a missing key gives null,
        /// which string.Format renders as empty text.
        /// </summary>
        StringDictionary APFilesDict = new StringDictionary();
        /// <summary>
        /// unit type
        /// </summary>
        private string m_unitType;
        /// <summary>
        /// unit network name
        /// </summary>
        private string m_unitName;
        /// <summary>
        /// unit network name
        /// </summary>
        private string m_unitNetwork;
        /// <summary>
        /// m_PageFinished - reflect if the page finished to load
        /// </summary>
        private bool m_PageFinished;
        /// <summary>
        /// definitions of handlers
        /// </summary>
        private EventHandler m_ConnectedHandler;
        private Dictionary<string, ManualResetEvent> m_NetworkMnuResEvent = new Dictionary<string, ManualResetEvent>();
        ManualResetEvent mnuEvent = new ManualResetEvent(false);
        /// <summary>
        /// When true, ShowOptionPage forces the status option on and writes it back to the config;
        /// otherwise the stored value is read.
        /// </summary>
        private bool m_statusWindow;

        #endregion

        #region designer variables
        private IContainer components = null;
        private Button btnStart;
        private Button btnStop;
        private WebBrowser webBrowser_AutoProgramming;
        #endregion

        public AutoProgramming()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.btnStart = new Button();
            this.btnStop = new Button();
            this.webBrowser_AutoProgramming = new WebBrowser();
            this.SuspendLayout();
            // 
            // btnStart
            // 
            this.btnStart.Location = new Point(23, 12);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new Size(75, 23);
            this.btnStart.TabIndex = 0;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            // 
            // btnStop
            // 
            this.btnStop.Location = new Point(140, 12);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new Size(75, 23);
            this.btnStop.TabIndex = 1;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            // 
            // webBrowser_AutoProgramming
            // 
            this.webBrowser_AutoProgramming.Dock = DockStyle.Bottom;
            this.webBrowser_AutoProgramming.Location = new Point(0, 84);
            this.webBrowser_AutoProgramming.MinimumSize = new Size(20, 20);
            this.webBrowser_AutoProgramming.Name = "webBrowser_AutoProgramming";
            this.webBrowser_AutoProgramming.Size = new Size(691, 332);
            this.webBrowser_AutoProgramming.TabIndex = 2;
            // 
            // AutoProgramming
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(691, 416);
            this.Controls.Add(this.webBrowser_AutoProgramming);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnStart);
            this.Name = "AutoProgramming";
            this.Text = "AutoProgramming";
            this.Load += new EventHandler(this.AutoProgramming_Load);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Builds the setup page for a fixed serial-port device path used as the network
        /// identifier.
        /// </summary>
        private void AutoProgramming_Load(object sender, EventArgs e)
        {
           ShowOptionPage(@"\\.\COM6");
        }
        /// <summary>
        /// ShowOptionPage
        /// show a configuration html page for selecting the configuration
        /// of each unit type on the given network. 
        /// </summary>
        public void ShowOptionPage(string unitNetwork)
        {
            // Holds the configuration shown as selected for the unit type currently being
            // rendered.
            string UnitConfig = string.Empty;
            try
            {
                // The template is expected in a documents folder beneath the application's startup
                // directory.
                string filepath = string.Format(@"{0}\documents\AutoConfigureSetup.htm", Application.StartupPath);
                // Drag-and-drop, the context menu and browser shortcuts are turned off so the user
                // cannot navigate away from or alter the generated page.
                webBrowser_AutoProgramming.AllowWebBrowserDrop = false;
                webBrowser_AutoProgramming.IsWebBrowserContextMenuEnabled = false;
                webBrowser_AutoProgramming.WebBrowserShortcutsEnabled = false;
                // Makes this form the target of window.external in page script; the class's
                // ComVisible attribute is what lets the browser call into it.
                webBrowser_AutoProgramming.ObjectForScripting = this;
                // Navigation is asynchronous, so the generated body is applied later in the
                // DocumentCompleted handler rather than here.
                webBrowser_AutoProgramming.Navigate(new Uri(filepath));

                m_unitNetwork = unitNetwork;
                StringBuilder sb = new StringBuilder();
                StringBuilder productTypes = new StringBuilder();


                m_settings = new UnitLoggerSetupState();
                // If the registry returns no SystemConfiguration, the cast yields null and the
                // next call throws, ending in the outer catch with nothing shown.
                m_config = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;

                // Falls back to the user's Personal (Documents) folder when the network has no
                // directory element.
                m_settings.Directory = m_config.GetElementFromSection(CNF_NETWORK, CNF_ID, unitNetwork, 1, "directory",
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                // Inserted as attribute text into each select tag and into the directory button
                // and checkbox, so those controls render disabled.
                const string cmd = "disabled";
                bool started2;
                // Status window requested: force the option on and persist it. Otherwise read it,
                // defaulting to true when the element is missing.
                if (m_statusWindow)
                {
                    started2 = true;
                    m_config.SetElementToSection(CNF_NETWORK, CNF_ID, unitNetwork, 1, "showstatus",
                                                            Convert.ToString(true));

                }
                else
                {
                    started2 = Convert.ToBoolean(m_config.GetElementFromSection(CNF_NETWORK, CNF_ID, unitNetwork, 1, "showstatus",
                                                            Convert.ToString(true)));
                }
                // Becomes the checkbox's checked attribute ({14} in the header markup); the
                // checkbox itself is hidden with display:none.
                string started = started2 ? "CHECKED" : "";
                
              
                // Header row template: {0} is the unit type caption, {1} the selected
                // configuration caption.
                string headline = "<td class='parameterGroupHeadline' align='center'><nobr>&nbsp;&nbsp;{0}</nobr></td><td class='parameterGroupHeadline' align='center'>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{1}</td>";

                productTypes.AppendFormat(@"<tr>");
                productTypes.AppendFormat(headline, MMIPlug_in.AP_UnitTypeCaption, MMIPlug_in.AP_SelectedConfigCaption);
                productTypes.AppendFormat(@"</tr>");
                
                AutoConfigurations unitdictionary = FactoryRegistry.GetObject("AutoConfigurations") as AutoConfigurations;
                string[] unitList = unitdictionary.GetUnitNameList();
                string[] names;
                // Counts rendered rows from 1, so odd rows use TextLine and even rows
                // parameterGroupHeadline2, giving alternating row styles.
                int i = 1;
                foreach (string unit in unitList)
                {
                    // Any failure getting the unit's TestAndConfiguration, including a null from
                    // the cast, yields an empty list and the unit type gets no row.
                    try
                    {
                        // Kept in a field, so after the loop it holds the last unit type listed.
                        m_unitType = unit;
                        TestAndConfiguration unitDict =
                            FactoryRegistry.GetObject("TestAndConfiguration", m_unitType) as TestAndConfiguration;
                        names = unitDict.GetNameList();
                    }
                    catch
                    {
                        names = new string[0];
                    }
                    if (names.Length > 0)
                    {
                        // Each select reports its new value plus the unit type to OnMenuChange on
                        // the scripting object.
                        productTypes.AppendFormat(@"<tr>");
                        if (i%2 == 0)
                        {
                            productTypes.AppendFormat(@"<td class='parameterGroupHeadline2'  align='center'><nobr>&nbsp;&nbsp;&nbsp;{0}</nobr></td>",
                                                      m_unitType);
                            productTypes.AppendFormat(@"<td class='parameterGroupHeadline2' align='center'><select class='selectInput' &nbsp;{0} width='230' STYLE='width: 230px' size='0'  onchange=""window.external.OnMenuChange(window.event.srcElement.value,'{1}')"">"
                                                      , cmd, m_unitType);
                        }
                        else
                        {
                            productTypes.AppendFormat(@"<td class='TextLine' align='center'><nobr>&nbsp;&nbsp;&nbsp;{0}</nobr></td>",
                                                      m_unitType);
                            productTypes.AppendFormat(@"<td class='TextLine' align='center'><select class='selectInput' &nbsp;{0} width='230' STYLE='width: 230px' size='0'  onchange=""window.external.OnMenuChange(window.event.srcElement.value,'{1}')"">"
                                                      , cmd, m_unitType);

                        }



                        // A blank first option lets the list show an empty choice.
                        productTypes.AppendFormat(@"<option value=''></option>");

                        int k = 0;
                      
                        string autoParaLog = CNF_UNITTYPE_PREFIX + m_unitType.Replace('?', '_').Replace(' ', '_');
                        // Reads the stored choice for this unit type on this network; an empty
                        // default means nothing was saved.
                        m_settings.SelectedConfiguration = m_config.GetElementFromSection(CNF_NETWORK, CNF_ID, m_unitNetwork, 1, autoParaLog, "");
                        // Grows the array by one so the sentinel entry is always offered, even
                        // when the stored choice exists.
                        Array.Resize(ref names, names.Length + 1);
                        names[names.Length - 1] = CONFIGITEM_NAME;
                        // An empty stored choice falls back to the sentinel, so every row always
                        // has some selected value.
                        if (!string.IsNullOrEmpty(m_settings.SelectedConfiguration))
                        {
                            UnitConfig = m_settings.SelectedConfiguration;
                        }
                        else
                        {
                            UnitConfig = CONFIGITEM_NAME;
                        }
                        // Only the first value seen per unit type is recorded; repeated calls keep
                        // the original.
                        if (!m_UnitConfigInfo.ContainsKey(m_unitType))
                        {
                            m_UnitConfigInfo[m_unitType] = UnitConfig;
                        }

                        // Emits every name except the current selection, which is added once after
                        // the loop marked selected. Example: names A, B plus the sentinel with B
                        // stored gives options blank, A, sentinel, then B selected. A stored name
                        // not in the list is still shown as selected.
                        foreach (string name in names)
                        {
                            {
                                if (UnitConfig!=name)
								{
                                productTypes.AppendFormat(@"<option value=""{0}"">{0}</option>", name);
								}
                            }
                            k++;
                        }
						productTypes.AppendFormat(@"<option value=""{0}"" selected='selected'>{0}</option>", UnitConfig);
                        // Closes the select and its cell; the non-breaking spaces land inside the
                        // cell after the list.
                        productTypes.AppendFormat(@"&nbsp;&nbsp;&nbsp;{0}</td>", "</select>");
                        productTypes.AppendFormat(@"</tr>");
                        // Incremented only for rendered rows, so skipped unit types do not break
                        // the row striping.
                        i++;
                    }
                }


                // Header block: {10} is the log directory, {11} the file name from APFilesDict,
                // {13} the disabled attribute for the directory button and checkbox, {14} the
                // checked attribute.
                string content = string.Format(@"<table width='100%' style='overflow: auto; border-collapse: collapse' border='0'>" +
                                                    "<tr>" +
                                                    "<td class='parameterGroupHeadline' colspan='2'>&nbsp;&nbsp;{0}&nbsp;{1}</td>" +
                                                  "</tr>" +
                                                  "<tr>" +
                                                     "<td class='parameterGroupHeadline2' colspan='2'>&nbsp;&nbsp;{2}</td>" +
                                                  "</tr>" +
                                                    "<tr>" +
                                                    "<td class='parameterGroupHeadline2' colspan='2'><ol>" +
                                                        "<li>{3}</li>" +
                                                        "<li>{4}</li>" +
                                                        "<li>{5}</li>" +
                                                    "</ol></td>" +
                                                  "</tr>" +

                                                  "<tr>" +
                                                      "<td class='parameterGroupHeadline' colspan='2'>&nbsp;&nbsp;{6}</td>" +
                                                  "</tr>" +
                                                  "<tr>" +
                                                      "<td class='TextLine'><nobr>&nbsp;&nbsp;&nbsp;{7}</nobr></td>" +
                                                      "<td class='TextLine'><input style='width: 100%;' type='text' disabled readOnly='true' value=\"{11}\"/></td>" +
                                                  "</tr>" +
                                                  "<tr>" +
                                                    "<td class='TextLine'><nobr>&nbsp;&nbsp;&nbsp;{8}</nobr></td>" +
                                                    "<td class='TextLine'><input style='width:100%;' id='logfile' type='text' disabled readOnly='true' value=\"{10}\"/></td>" +
                                                  "</tr>" +
                                                  "<tr>" +
                                                  "<td></td>" +
                                                  "<td class='TextLine'><input id='Directory'   {13} onclick='window.external.onDirectory()' type='button' value=\"{9}\" /></td>" +
                                                  "</tr>" +
                                                  "<tr>" +
                                                    "<td class='parameterGroupHeadline2' colspan='2'>" +
                                                    "<input id='chkStatusWindow' onclick='Showstatuswindow(\"{1}\")' {14} {13}  type='checkbox' style='display:none'/>" +
                                                    "</td>" +
                                                  "</tr>"+
                                                  "<tr>" +
                                                      "<td class='parameterGroupHeadline' colspan='2'>&nbsp;&nbsp;{12}</td>" +
                                                  "</tr>", 
                                                  MMIPlug_in.AP_Network,
                                                  m_unitNetwork,
                                                  MMIPlug_in.AP_DownloadBrief,

                                                  MMIPlug_in.AP_BrieftoSetLocation,
                                                  MMIPlug_in.AP_BrieftoSelectProductType,
                                                  MMIPlug_in.AP_BrieftoStartAutoParametizing,

                                                  MMIPlug_in.AP_LogFileSetup,
                                                  MMIPlug_in.LG_FileName,
                                                  MMIPlug_in.LG_LogFile,
                                                  MMIPlug_in.LG_Directory,
                                                  m_settings.Directory,
                                                  APFilesDict[m_unitNetwork],
                                                  MMIPlug_in.AP_Producttypes,
                                                  cmd,
                                                  started);
                // The header opens the table and the unit rows plus this tag close it, so the
                // header must be appended before the rows.
                productTypes.AppendFormat(@"</table>");

                sb.Append(content, 0, content.Length);
                sb.Append(productTypes);
                string html = sb.ToString();
                // Declared null first so the anonymous method can refer to itself and unsubscribe.
                WebBrowserDocumentCompletedEventHandler completedHandler = null;
                completedHandler = delegate(object s, WebBrowserDocumentCompletedEventArgs args)
                {
                    // Removing itself makes the handler run once, so later document loads in the
                    // browser do not reapply this markup.
                    webBrowser_AutoProgramming.DocumentCompleted -= completedHandler;
                    try
                    {
                        // Replaces the whole template body with the generated table and unit rows.
                        webBrowser_AutoProgramming.Document.Body.InnerHtml = html;
                    }
                    catch (Exception ex)
                    {
                        Syncronized.Log("Exception", "Failed to show setuppage !", ex);
                    }
                };
                webBrowser_AutoProgramming.DocumentCompleted += completedHandler;
            }
            catch (Exception x)
            {
                // Logs the exception, then again with its stack trace appended to the message.
                Syncronized.Log("Exception", "Failed to show setuppage !", x);
                Syncronized.Log("Exception", "Failed to show setuppage !  "+ x.StackTrace.ToString());
            }
        }
    }
}
