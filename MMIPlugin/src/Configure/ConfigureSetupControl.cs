/*
 * Hosts a WebBrowser that shows a local HTML page and fills its "header0" element with a form for
 * setting up a unit's test log. The page's script calls the public methods back through
 * window.external. The form has two modes, chosen by m_DownloadConfiguration. In one, the user
 * picks an existing configuration section and starts a log. In the other, the user types a new
 * name, the section is created and saved, and a log starts with Upload set. The control subscribes
 * to and raises events through an EventModule, and drops and re-adds its subscriptions each time a
 * unit or network is selected. Settings live per unit type in a static dictionary, so a unit must
 * be selected through OnInitPage before the start button can do anything useful.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Renrenia;
using MMIPlugin;
using CoreModules;
using ALRATO;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.IO;
using Logger;
using MMIPlugin.Resources;
using System.Collections.Specialized;
using Microsoft.Win32;
using System.Management;
namespace Configure
{
    #region Changecursor
    /// <summary>
    /// ComVisible is needed because ObjectForScripting only accepts a COM-visible object. Without
    /// it the page's window.external calls could not reach the public methods below. The permission
    /// attribute demands full trust from callers.
    /// </summary>
    [ComVisibleAttribute(true), PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
    public class ConfigureSetupControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Designer container released in Dispose. InitializeComponent never assigns it, so Dispose
        /// finds it null and skips it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// All visible UI is HTML inside this docked browser. The C# side only rewrites element
        /// contents and reads input values by element id.
        /// </summary>
        private System.Windows.Forms.WebBrowser ConfigureSetup_webBrowser;

        /// <summary>
        /// Bus endpoint used to subscribe, raise events and log exceptions. Every handler on this
        /// control is attached through it.
        /// </summary>
        EventModule Syncronized = new EventModule("ConfigureSetupControl");

        /// <summary>
        /// Shared system configuration taken from FactoryRegistry. It supplies the TestLog and
        /// SaveConfig directory defaults, and onDirectory writes the chosen log directory back to
        /// it.
        /// </summary>
        private SystemConfiguration m_config;
        /// <summary>
        /// State for the current unit type. OnInitPage replaces it with the dictionary entry for
        /// that type, so edits made here persist when the user returns to a unit of the same type.
        /// </summary>
        private UnitLoggerSetupState m_settings;

        /// <summary>
        /// Static, so every instance of this control shares it. It is keyed by unit type, not unit
        /// name, so two units of one type see the same settings object.
        /// </summary>
        private static Dictionary<string, UnitLoggerSetupState> m_LoggerSettings =
            new Dictionary<string, UnitLoggerSetupState>();

        private string m_unitType;
        /// <summary>
        /// An empty string means no unit is selected. VisibleChanged then skips drawing, and
        /// OnSelectNetwork and OnDeleteUnit reset it to empty.
        /// </summary>
        private string m_unitName;
        private string m_unitNetwork;
        /// <summary>
        /// Cleared on unit selection and read only by OnLoggerStart, which redraws the page when it
        /// is true.
        /// </summary>
        private bool m_PageFinished;
        private bool m_IsAPRunning;
        /// <summary>
        /// Modal progress dialog shown while a download or upload runs. OnConfigurationResult,
        /// OnUnitError and TestLogstartUpload close it, so it must be assigned before any of those
        /// run.
        /// </summary>
        private MessageForm messageForm;
        /// <summary>
        /// True selects the download layout, which picks an existing configuration. False selects
        /// the upload layout, which types a new name. ShowOptionPage, OnMenuChange, OnLoggerStart,
        /// OnStartButton and TestLogstart all branch on it.
        /// </summary>
        private bool m_DownloadConfiguration = true;
        private BackgroundWorker bwrk = new BackgroundWorker();

        /// <summary>
        /// Parameterless delegate that RunInThread1 uses to post TestLogstartUpload to the
        /// control's owning thread.
        /// </summary>
        public delegate void MyDelagate();
        /// <summary>
        /// InitializeComponent must run first so the browser exists before it is configured. A
        /// default settings object is created so ShowOptionPage has state before any unit is
        /// chosen. The page is loaded from "Documents\ConfigureSetup.htm" under the executable's
        /// directory.
        /// </summary>
        public ConfigureSetupControl()
        {
            InitializeComponent();

            this.m_settings = new UnitLoggerSetupState();
            string appRootPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string myFilePath = Path.Combine(appRootPath, @"Documents\ConfigureSetup.htm");
            m_config = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;

            // Disabling drop, the context menu and browser shortcuts keeps the hosted page from
            // being replaced or driven by browser commands.
            this.ConfigureSetup_webBrowser.AllowWebBrowserDrop = false;
            this.ConfigureSetup_webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.ConfigureSetup_webBrowser.WebBrowserShortcutsEnabled = false;
            // Exposes this object to page script, so the HTML handlers window.external.onDownload,
            // onUpload, onDirectory, onDeleteConfig, OnMenuChange and OnTitleChange run these
            // public methods.
            this.ConfigureSetup_webBrowser.ObjectForScripting = this;
            // Navigation is asynchronous. Until the page loads, the GetElementById calls elsewhere
            // find nothing and their updates are skipped.
            this.ConfigureSetup_webBrowser.Navigate(new Uri(myFilePath));


            // Only the navigation events are subscribed at construction. The unit-specific
            // subscriptions are added in OnInitPage once a unit is known.
            Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));
            Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));

            // On application exit, the loop is ended first and all subscriptions are then dropped.
            Application.ApplicationExit += Syncronized.WrapHandler(new EventHandler(Application_ApplicationExit));
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Syncronized.EndLoop = true;
            Syncronized.UnSubscribe();
        }

        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Standard designer dispose. It releases the container, if any, and then the base control,
        /// which owns the browser.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Besides sizing the browser, it wires VisibleChanged, which draws the
        /// form when the control is shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.ConfigureSetup_webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // ConfigureSetup_webBrowser
            // 
            this.ConfigureSetup_webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ConfigureSetup_webBrowser.Location = new System.Drawing.Point(0, 0);
            this.ConfigureSetup_webBrowser.Margin = new System.Windows.Forms.Padding(0);
            this.ConfigureSetup_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.ConfigureSetup_webBrowser.Name = "ConfigureSetup_webBrowser";
            this.ConfigureSetup_webBrowser.Size = new System.Drawing.Size(453, 402);
            this.ConfigureSetup_webBrowser.TabIndex = 0;
            // 
            // ConfigureSetupControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ConfigureSetup_webBrowser);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ConfigureSetupControl";
            this.Size = new System.Drawing.Size(453, 402);
            this.VisibleChanged += new System.EventHandler(this.ConfigureSetupControl_VisibleChanged);
            this.ResumeLayout(false);
        }
        #endregion

        #region Main
        /// <summary>
        /// Rebuilds the whole form for the current mode and injects it into "header0". The
        /// configuration menu is built first and embedded as a format argument, so any change to
        /// the selection or list only appears after this method runs again.
        /// </summary>
        private void ShowOptionPage()
        {


            StringBuilder configMenu = new StringBuilder();

            string disabled;
            // While a log is running, the select box, delete and directory buttons and the name
            // input all get the disabled attribute, so settings cannot change mid-run.
            if (m_settings.IsRunning)
            {
                disabled = "disabled";
            }
            else
            {
                disabled = "";
            }

            string[] configList;
            TestAndConfiguration config;
            try
            {
                // If the unit type has no registered configuration, the as-cast yields null and
                // GetNameList throws. The catch below then turns any such failure into an empty
                // menu.
                config = FactoryRegistry.GetObject("TestAndConfiguration", m_unitType) as TestAndConfiguration;
                configList = config.GetNameList();
            }
            catch
            {
                configList = new string[0];
            }

            // Each change passes the chosen option's value to OnMenuChange. The leading blank
            // option lets the user choose no configuration, which arrives as an empty string.
            configMenu.AppendFormat("<select style='width: 300;' {0} class='TextLine' onchange=\"window.external.OnMenuChange(window.event.srcElement.value)\">", disabled);
            configMenu.AppendFormat("<option value=''></option>");

            int i = 0;
            // Null is normalised to an empty string. Then no listed name matches unless one is
            // empty, and the blank first option shows by default.
            if (string.IsNullOrEmpty(m_settings.SelectedConfiguration))
            {
                m_settings.SelectedConfiguration = "";
            }
            foreach (string myConfig in configList)
            {
                // An exact, case-sensitive match marks the stored selection as selected, so a
                // redraw keeps the user's choice.
                if (m_settings.SelectedConfiguration == myConfig)
                {
                    configMenu.AppendFormat("<option value=\"{0}\" selected='selected'>{0}</option>", myConfig);
                }
                else
                {
                    configMenu.AppendFormat("<option value=\"{0}\">{0}</option>", myConfig);
                }
                ++i;
            }

            configMenu.Append("</select>");

            string html;
            // Download layout. The expanded download group holds the menu, the delete button, a
            // read-only file name and the log directory. The upload group below stays collapsed.
            // Both header icons call onDownload, which switches to the upload layout.
            if (m_DownloadConfiguration)
            {
                html = string.Format("<table width='100%' style='overflow: auto; border-collapse: collapse' border='0'>" +

                   //Download
                    "<tr><td class='parameterGroupHeadline' colspan='2'><img id='img0' " +
                     "src='../images/minus_nolines.gif' " +
                     "style='width:19px;height:20px;vertical-align:middle; cursor:hand;' " +
                     "onclick='window.external.onDownload()'/>&nbsp;&nbsp;{9}</td></tr>" +

                    "<tr><td class='TextLine'><nobr>&nbsp;&nbsp;{1}</nobr></td><td>{5}&nbsp;&nbsp;" +
                    "<input id='filename' onclick='window.external.onDeleteConfig()' {8} type='button' title=\"{18}\" value=\"{17}\"/></td></tr>" +

                    "<tr><td class='parameterGroupHeadline2' colspan='2'>&nbsp;&nbsp;{0}</td></tr>" +

                     "<tr><td class='TextLine'>" +
                    "<nobr>&nbsp;&nbsp;&nbsp;&nbsp;{4}</nobr></td><td class='TextLine'>" +
                    "<input style='width: 100%;' type='text' disabled readOnly='true' value=\"{7}\"/></td></tr>" +

                    "<tr><td class='TextLine'>" +
                    "<nobr>&nbsp;&nbsp;&nbsp;&nbsp;{2}</nobr></td><td class='TextLine'>" +
                    "<input style='width:100%;' id='logfile' type='text' disabled readOnly='true' value=\"{6}\"/></td></tr>" +
                    "<tr><td></td><td class='TextLine'>" +
                    "<input id='Directory'   {8} onclick='window.external.onDirectory()' type='button' value=\"{3}\" /></td></tr>" +

                     //Upload
                    "<tr><td class='parameterGroupHeadline' colspan='2'><img id='img0' " +
                     "src='../images/plus_nolines.gif' " +
                     "style='width:19px;height:20px;vertical-align:middle; cursor:hand;' " +
                     "onclick='window.external.onDownload()'/>&nbsp;&nbsp;{10}</td></tr>" +

                        "</table>",
                    MMIPlug_in.CF_LogFileSetup,
                    MMIPlug_in.LG_ConfigName,
                    MMIPlug_in.LG_LogFile,
                    MMIPlug_in.LG_Directory,

                    MMIPlug_in.LG_FileName,
                    configMenu.ToString(),
                    m_settings.Directory,
                    m_settings.Filename,
                    disabled,
                    MMIPlug_in.LG_Configuration,
                    MMIPlug_in.CF_UploadConfiguration,
                    MMIPlug_in.LG_NewConfig,
                    MMIPlug_in.LG_ConfigurtionTitle,
                    MMIPlug_in.LG_ConfigurationFile,
                    m_settings.ConfigTitle,
                    m_settings.ConfigDirectory,
                    m_settings.ConfigFileName,
                    MMIPlug_in.LG_DeleteConfig,
                    MMIPlug_in.LG_DeleteConfigHelp
               );

            }
            else
            {

                // Upload layout. Both header icons call onUpload, which switches back to download.
                // The "configname" input shows ConfigTitle and reports edits to OnTitleChange. The
                // start button reads that input's value later, not ConfigTitle.
                html = string.Format("<table width='100%' style='overflow: auto; border-collapse: collapse;' border='0'>" +

                      //Download
                    "<tr><td class='parameterGroupHeadline' colspan='2'><img id='img0' " +
                    "src='../images/plus_nolines.gif' " +
                     "style='width:19px;height:20px;vertical-align:middle; cursor:hand;' " +
                     "onclick='window.external.onUpload()'/>&nbsp;&nbsp;{0}</td></tr>" +

                     //Upload
                    "<tr><td class='parameterGroupHeadline' colspan='2'><img id='img0' " +
                     "src='../images/minus_nolines.gif' " +
                     "style='width:19px;height:20px;vertical-align:middle; cursor:hand;' " +
                     "onclick='window.external.onUpload()'/>&nbsp;&nbsp;{7}</td></tr>" +

                     "<tr><td class='TextLine'>" +
                    "<nobr>&nbsp;&nbsp;{3}</nobr></td><td class='TextLine'>" +
                    "<input id='configname' style='width: 300;' {9} type='text' value=\"{4}\" onchange='window.external.OnTitleChange()' title=\"{8}\" /></td></tr>" +

                    "<tr><td class='parameterGroupHeadline2' colspan='2'>&nbsp;&nbsp;{12}</td></tr>" +

                     "<tr><td class='TextLine'>" +
                    "<nobr>&nbsp;&nbsp;&nbsp;&nbsp;{13}</nobr></td><td class='TextLine'>" +
                    "<input style='width: 100%;' type='text' disabled readOnly='true' value=\"{14}\"/></td></tr>" +

                    "<tr><td class='TextLine'>" +
                    "<nobr>&nbsp;&nbsp;&nbsp;&nbsp;{15}</nobr></td><td class='TextLine'>" +
                    "<input style='width:100%;' id='logfile' type='text' disabled readOnly='true' value=\"{16}\"/></td></tr>" +
                    "<tr><td></td><td class='TextLine'>" +
                    "<input id='Directory'   {17} onclick='window.external.onDirectory()' type='button' value=\"{18}\" /></td></tr></table>",

                    MMIPlug_in.LG_Configuration,
                    MMIPlug_in.CF_ConfigName,
                    configMenu.ToString(),
                    MMIPlug_in.LG_ConfigurtionTitle,
                    m_settings.ConfigTitle,
                    MMIPlug_in.LG_NewConfig,
                    MMIPlug_in.LG_CreateNewConfig,
                    MMIPlug_in.CF_UploadConfiguration,
                    MMIPlug_in.LG_NewConfigHelp,
                    disabled,
                    MMIPlug_in.LG_DeleteConfig,
                    MMIPlug_in.LG_DeleteConfigHelp,
                    MMIPlug_in.CF_LogFileSetup,
                    MMIPlug_in.LG_FileName,
                    m_settings.Filename,
                    MMIPlug_in.LG_LogFile,
                    m_settings.Directory,
                    disabled,
                    MMIPlug_in.LG_Directory,
                    MMIPlug_in.CF_HelpCreate,
                    MMIPlug_in.LG_ConfigName
               );
            }

            {
                // If the page has not loaded or has no "header0", the new HTML is silently
                // dropped. Later redraws from VisibleChanged or events will try again.
                HtmlElement e = this.ConfigureSetup_webBrowser.Document.GetElementById("header0");
                if (e != null)
                {
                    e.InnerHtml = html;
                }
            }
        }

        /// <summary>
        /// Called from the page's delete button. A configuration must be selected and the user must
        /// confirm with Yes. The section is saved only when DeleteSection returns true. Otherwise
        /// the LG_ConfigExist message is shown.
        /// </summary>
        public void onDeleteConfig()
        {
            if (string.IsNullOrEmpty(m_settings.SelectedConfiguration))
            {
                MessageBox.Show(this,
                  MMIPlug_in.LG_EnterConfigName,
                  MMIPlug_in.LG_DeleteConfig,
                  MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string alertMessage = string.Format(MMIPlug_in.LG_DeleteConfiguratYes, m_settings.SelectedConfiguration);
            if (MessageBox.Show(this, alertMessage,
                 MMIPlug_in.LG_Configuration, MessageBoxButtons.YesNo, MessageBoxIcon.Error) != DialogResult.Yes)
            {
                return;
            }

            // Same per-type lookup as ShowOptionPage. An exception from it inside the try below is
            // logged and shown to the user.
            TestAndConfiguration config = FactoryRegistry.GetObject("TestAndConfiguration", m_unitType) as TestAndConfiguration;
            try
            {
                if (config.DeleteSection(m_settings.SelectedConfiguration))
                {
                    config.Save();
                }
                else
                {
                    MessageBox.Show(this, MMIPlug_in.LG_ConfigExist,
                          MMIPlug_in.LG_DeleteSectionError,
                          MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // The selection is cleared whether or not the delete succeeded. ShowOptionPage
                // later turns the null back into an empty string.
                m_settings.SelectedConfiguration = null;
                // Subscribers to Configuration.Changed, including OnConfigurationChanged here once
                // a unit is selected, redraw, so the deleted name leaves the menu.
                Syncronized.Event("Configuration", "Changed").Raise(this, null);
            }
            catch (Exception e)
            {
                Syncronized.Log("Exception", "Deleting section failed!", e);
                MessageBox.Show(this, e.Message, MMIPlug_in.LG_DeleteSectionError,
                      MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Creates a section named by the "configname" input. It returns true only when the section
        /// is new and saved. It returns false when the input is missing, the name is empty or has a
        /// character from Path.GetInvalidFileNameChars, the section already exists, or an exception
        /// occurs. For example, "  Run A  " becomes "Run A" and is created, while "A/B" is rejected
        /// for '/'.
        /// </summary>
        public bool onNewConfig()
        {
            HtmlElement e = this.ConfigureSetup_webBrowser.Document.GetElementById("configname");
            bool success = false;
            if (e != null)
            {
                m_settings.ConfigTitle = (e.GetAttribute("value")).Trim();
                // The trimmed value is written back, so the user sees exactly the name that will
                // be stored.
                e.SetAttribute("value", m_settings.ConfigTitle);

                TestAndConfiguration config = FactoryRegistry.GetObject("TestAndConfiguration", m_unitType) as TestAndConfiguration;
                try
                {
                    if (string.IsNullOrEmpty(m_settings.ConfigTitle))
                    {
                        MessageBox.Show(this,
                        MMIPlug_in.LG_EnterConfigName,
                         MMIPlug_in.LG_CreateNewConfig,
                         MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return false;
                    }

                    char[] arrInvalid = Path.GetInvalidFileNameChars();
                    foreach (char ch in arrInvalid)
                    {
                        if (m_settings.ConfigTitle.Contains(ch.ToString()))
                        {
                            string alertMessage = string.Format(MMIPlug_in.LG_InvalidCharInName, ch);
                            MessageBox.Show(this,
                                alertMessage,
                               MMIPlug_in.LG_CreateSectionError,
                               MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return false;

                        }
                    }

                    // A null result means the section already exists. Only a new section is saved
                    // and counts as success.
                    if (config.CreateSection(m_settings.ConfigTitle) != null)
                    {
                        config.Save();
                        success = true;
                    }
                    else
                    {
                        MessageBox.Show(this, MMIPlug_in.LG_ConfigExist,
                              MMIPlug_in.LG_CreateSectionError,
                              MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    // The typed name becomes the selection even when creation failed because the
                    // name exists, so the redraw below keeps showing it.
                    m_settings.SelectedConfiguration = m_settings.ConfigTitle;
                    this.ShowOptionPage();
                }
                catch (Exception ex)
                {
                    Syncronized.Log("Exception", "Creating section failed!", ex);
                    MessageBox.Show(this, ex.Message, MMIPlug_in.LG_CreateSectionError,
                          MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            return success;
        }

        /// <summary>
        /// Switches to the upload layout. The download layout's header icons call this.
        /// </summary>
        public void onDownload()
        {
            m_DownloadConfiguration = false;
            ShowOptionPage();
        }

        /// <summary>
        /// Switches back to the download layout. The upload layout's header icons call this.
        /// </summary>
        public void onUpload()
        {
            m_DownloadConfiguration = true;
            ShowOptionPage();
        }

        /// <summary>
        /// Runs when the user edits the name input. If an existing configuration was selected, the
        /// selection is dropped so the typed title counts as new, and the title is taken from the
        /// input. With nothing selected it does nothing, because the start button and onNewConfig
        /// read the input directly.
        /// </summary>
        public void OnTitleChange()
        {
            if (!string.IsNullOrEmpty(m_settings.SelectedConfiguration))
            {
                m_settings.SelectedConfiguration = "";

                HtmlElement e = this.ConfigureSetup_webBrowser.Document.GetElementById("configname");
                if (e != null)
                {
                    m_settings.ConfigTitle = e.GetAttribute("value");
                }
            }
        }

        /// <summary>
        /// Lets the user pick the log directory, starting from the current one. On OK the path is
        /// stored under TestLog/Directory and saved at once, so OnInitPage later uses it as the
        /// default. On cancel nothing changes.
        /// </summary>
        public void onDirectory()
        {
            FolderBrowserDialog openDialog = new FolderBrowserDialog();
            openDialog.SelectedPath = m_settings.Directory;
            DialogResult result = openDialog.ShowDialog();

            if (result == DialogResult.OK)
            {
                m_config.SetElement("TestLog", "Directory", openDialog.SelectedPath);
                m_config.Save();
                HtmlElement e = this.ConfigureSetup_webBrowser.Document.GetElementById("logfile");
                if (e != null)
                {
                    e.InnerText = openDialog.SelectedPath;
                }
                m_settings.Directory = openDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Called from the menu's onchange. Setting both selection and title means that switching
        /// to the upload layout pre-fills the name box with the chosen configuration.
        /// </summary>
        public void OnMenuChange(string selectedConfig)
        {
            m_settings.SelectedConfiguration = selectedConfig;
            m_settings.ConfigTitle = selectedConfig;

            // In the upload layout the name input is updated in place without a redraw.
            if (m_DownloadConfiguration == false)
            {
                HtmlElement e = this.ConfigureSetup_webBrowser.Document.GetElementById("configname");
                if (e != null)
                {
                    e.SetAttribute("value", m_settings.SelectedConfiguration);
                }
            }
        }

        #endregion

        #region MessageHandler
        /// <summary>
        /// Select.Unit handler. It acts only when the unit name or type differs from the current
        /// one, so reselecting the same unit is ignored. It loads or creates the per-type state,
        /// resets it to download mode and not running, reloads the directories, and re-subscribes
        /// everything for the new unit.
        /// </summary>
        private void OnInitPage(object sender, NamedEventArgs baseValue)
        {
            string unitName = baseValue.Value("UnitID", "");
            string unitType = baseValue.Value("Type", "");

            if (m_unitName != unitName || m_unitType != unitType)
            {

                this.m_unitType = unitType;
                // On a miss TryGetValue leaves m_settings null. The block below replaces it at
                // once and stores the new object under the type.
                if (m_LoggerSettings.TryGetValue(m_unitType, out this.m_settings) == false)
                {
                    this.m_settings = new UnitLoggerSetupState();
                    m_LoggerSettings[m_unitType] = this.m_settings;

                    // Default column headings for a new unit type. TestLogstart tops these seven
                    // keys up with two more before a download.
                    this.m_settings.parameterSettings["TL_Command"] = MMIPlug_in.TL_Command;
                    this.m_settings.parameterSettings["TL_Parameter"] = MMIPlug_in.TL_Parameter;
                    this.m_settings.parameterSettings["TL_Min"] = MMIPlug_in.TL_Min;
                    this.m_settings.parameterSettings["TL_Value"] = MMIPlug_in.TL_Value;
                    this.m_settings.parameterSettings["TL_Max"] = MMIPlug_in.TL_Max;
                    this.m_settings.parameterSettings["TL_Eval"] = MMIPlug_in.TL_Eval;
                    this.m_settings.parameterSettings["error.text"] = MMIPlug_in.TL_Error;
                }

                this.m_DownloadConfiguration = true;


                // A new selection always starts as not running, even if the stored state for this
                // type was left running.
                this.m_settings.IsRunning = false;
                // Both directories default to the user's Personal folder when the configuration
                // has no entry. The save file name defaults to "MyConfiguration".
                this.m_settings.Directory = m_config.GetElement("TestLog", "Directory", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                this.m_settings.ConfigDirectory = m_config.GetElement("SaveConfig", "Directory", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                this.m_settings.ConfigFileName = m_config.GetElement("SaveConfig", "FileName", "MyConfiguration");
                NamedEventArgs eventValue = new NamedEventArgs("MenuItem", "TestLog.start_button", "Visible", true);
                Syncronized.Event("Mmi", "Button.Show").Raise(this, eventValue);
                // The log file name defaults to the unit ID.
                this.m_settings.Filename = unitName;





                // OnSelectNetwork and OnDeleteUnit use the same pattern as this block: first the
                // parameterless UnSubscribe() call, then the subscriptions this page relies on are listed
                // again. Any handler the page needs for the new unit belongs in the list below,
                // including the two navigation ones also made in the constructor.
                Syncronized.UnSubscribe();

                this.m_PageFinished = false;
                // The unit name is assigned after UnSubscribe and before the subscriptions below,
                // so each unit-keyed subscription uses the new name.
                this.m_unitName = unitName;
                this.m_unitNetwork = baseValue.Value("Network", "");

                Syncronized.Subscribe("Error.unit", this.m_unitName, new NamedEventHandler(OnUnitError));
                Syncronized.Subscribe("TestLog.Start", this.m_unitName, new NamedEventHandler(OnLoggerStart));
                Syncronized.Subscribe("TestLog.Stop", this.m_unitName, new NamedEventHandler(OnLoggerStop));
                Syncronized.Subscribe("TestLog.Result", this.m_unitName, new NamedEventHandler(OnConfigurationResult));

                Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
                // Keyed by unit type. OnDeleteUnit then compares the unit ID itself, so only
                // deleting the current unit clears the page.
                Syncronized.Subscribe("Unit.Parameter.Delete", this.m_unitType, new NamedEventHandler(OnDeleteUnit));
                Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));

                Syncronized.Subscribe("Mmi", "Button.Start", new NamedEventHandler(OnStartButton));
                Syncronized.Subscribe("Mmi", "Menu", new NamedEventHandler(OnMmiMenu));
                Syncronized.Subscribe("Configuration", "Changed", new NamedEventHandler(OnConfigurationChanged));
                // A hidden control skips drawing here. VisibleChanged draws the form when it is
                // shown.
                if (this.Visible)
                {
                    ShowOptionPage();
                }
            }
        }

        /// <summary>
        /// Result of a running test for this unit. It closes the progress dialog, shows the start
        /// button again and reports the outcome with the unit name. A missing "Success" value
        /// counts as failure.
        /// </summary>
        private void OnConfigurationResult(object sender, NamedEventArgs baseValue)
        {
            messageForm.Close();
            messageForm.Hide();

            Syncronized.Event("Mmi", "Button.Show").Raise(this, new NamedEventArgs("MenuItem", "TestLog.start_button", "Visible", true));
            string alertMessage = baseValue.Value("Success", false) ? MMIPlug_in.TL_TestSuccess : MMIPlug_in.TL_TestFailure;
            MessageBox.Show(this, string.Format(alertMessage, m_unitName), MMIPlug_in.TL_TestTerminatedHeader, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Returns whether the name appears exactly in the comma-separated Networks/Display list.
        /// With "A,B", "B" matches. With "A, B" the entry is " B", so "B" does not match. An empty
        /// list splits to one empty entry, so only "" matches.
        /// </summary>
        private bool GetNetworkDisplayName(string networkDisplayName)
        {
            string displayNames = m_config.GetElement("Networks", "Display", "");
            string names = m_config.GetElement("Networks", "Names", "");
            string[] display = displayNames.Split(',');
            string[] networkName = names.Split(',');
            for (int i = 0; i < display.Length; i++)
            {
                if (networkDisplayName == display[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// TestLog.Start handler for this unit, including the start events this control raises
        /// itself. It takes parameters, directory, file name and configuration name from the event,
        /// with missing strings becoming empty, and marks the log running.
        /// </summary>
        private void OnLoggerStart(object sender, NamedEventArgs baseValue)
        {
            object none = null;
            string network = baseValue.Value("Network", "");
            string networkDisplay = baseValue.Value("Display", network);
            string unitName = baseValue.Value("UnitID", "");
            NameValueCollection parameters = baseValue.Value("Parameters", none) as NameValueCollection;
            if (parameters != null)
            {
                // The parameters are copied, so later edits here do not change the sender's
                // collection. A missing collection becomes empty, and TestLogstart refills it with
                // headings because it has fewer than 9 keys.
                m_settings.parameterSettings = new NameValueCollection(parameters);
            }
            else
            {
                m_settings.parameterSettings = new NameValueCollection();
            }
            m_settings.Directory = baseValue.Value("Directory", "");
            m_settings.SetFileName(baseValue.Value("FileName", ""));
            m_settings.SelectedConfiguration = baseValue.Value("Name", "");
            m_settings.IsRunning = true;
            bool autoConfigure = baseValue.Value("AutoConfigure", false);
            // Automatic runs leave the MMI buttons alone. Manual runs show the stop button.
            if (!autoConfigure)
            {
                NamedEventArgs eventValue = new NamedEventArgs("MenuItem", "TestLog.stop_button", "Visible", true);
                Syncronized.Event("Mmi", "Button.Show").Raise(this, eventValue);
            }
            if (this.m_PageFinished)
            {
                this.m_PageFinished = false;
                if (Visible)
                {
                    this.ShowOptionPage();
                }
            }
            // The downloading dialog is shown only in download mode and only when the sender is a
            // ConfigureSetupControl. ShowDialog blocks this handler until OnConfigurationResult or
            // OnUnitError closes the dialog.
            if (this.m_DownloadConfiguration == true)
            {
                ConfigureSetupControl invoker = sender as ConfigureSetupControl;
                if (invoker != null)
                {


                    messageForm = new MessageForm("downloading");
                    messageForm.ShowDialog();

                }
            }

        }

        /// <summary>
        /// TestLog.Stop handler. It clears both running flags, shows the start button unless the
        /// run was automatic, and redraws so the controls are enabled again. The redraw happens
        /// even when the control is hidden.
        /// </summary>
        private void OnLoggerStop(object sender, NamedEventArgs baseValue)
        {
            string unitName = baseValue.Value("UnitID", "");
            string network = baseValue.Value("Network", "");
            m_settings.IsRunning = false;
            m_settings.AutoParaLogRunningStatus = false;
            bool autoConfigure = baseValue.Value("AutoConfigure", false);
            if (!autoConfigure)
            {
                NamedEventArgs eventValue = new NamedEventArgs("MenuItem", "TestLog.start_button", "Visible", true);
                Syncronized.Event("Mmi", "Button.Show").Raise(this, eventValue);
            }
            ShowOptionPage();
        }

        /// <summary>
        /// A network was chosen with no unit. Clearing the name makes VisibleChanged skip drawing
        /// and makes the next Select.Unit count as a change. Only the two navigation subscriptions
        /// are restored.
        /// </summary>
        private void OnSelectNetwork(object sender, NamedEventArgs baseValue)
        {
            this.m_unitName = "";
            Syncronized.UnSubscribe();
            Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));
            Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
        }

        /// <summary>
        /// Acts only when the deleted unit is the current one. It hides the start button, blanks
        /// the page and keeps only the Select.Unit subscription, so Select.Network is no longer
        /// handled until a unit is chosen again.
        /// </summary>
        private void OnDeleteUnit(object sender, NamedEventArgs baseValue)
        {
            string unitName = baseValue.Value("UnitID", "");
            if (m_unitName == unitName)
            {
                NamedEventArgs eventValue = new NamedEventArgs("MenuItem", "TestLog.start_button", "Visible", false);
                Syncronized.Event("Mmi", "Button.Show").Raise(this, eventValue);
                this.m_unitName = "";
                HtmlElement e = this.ConfigureSetup_webBrowser.Document.GetElementById("header0");
                if (e != null)
                {
                    e.InnerHtml = "";
                }
                Syncronized.UnSubscribe();
                Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));

            }
        }
        #endregion

        #region Buttons
        /// <summary>
        /// This function is executed when the start-stop button is pushed on the MMI
        /// <summary>
        /// <param name="sender">This is the control that sends the message</param>
        /// <param name="baseValue">This is the value that was sent</param>
        private void OnStartButton(object sender, NamedEventArgs baseValue)
        {
            // Handles the MMI's start, stop and new items. On each validation failure the start
            // button is shown again, so the user can retry.
            switch (baseValue.Value("MenuItem", ""))
            {
                case "TestLog.start":
                    //Validate if upload or download
                    if (m_DownloadConfiguration == true)
                    {

                        // The worker is created before the check but started only when a
                        // configuration is selected. TestLogstart then runs on a pool thread.
                        BackgroundWorker myWorker = new BackgroundWorker();
                        myWorker.DoWork += new DoWorkEventHandler(TestLogstart);
                        if (string.IsNullOrEmpty(this.m_settings.SelectedConfiguration))
                        {
                            Syncronized.Event("Mmi", "Button.Show").Raise(this, new NamedEventArgs("MenuItem", "TestLog.start_button", "Visible", true));
                            MessageBox.Show("Please select a configuration in the menu!", "Download settings:",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }

                        myWorker.RunWorkerAsync();
                    }
                    else
                    {
                        // Upload path. The name is read and trimmed from the input. It is rejected
                        // if empty, if it holds an invalid file-name character, or if a section of
                        // that name already exists. This makes the later create in onNewConfig a
                        // new section.
                        HtmlElement e = this.ConfigureSetup_webBrowser.Document.GetElementById("configname");
                        bool success = true;

                        if (e != null)
                        {
                            m_settings.ConfigTitle = (e.GetAttribute("value")).Trim();
                            TestAndConfiguration config = FactoryRegistry.GetObject("TestAndConfiguration", m_unitType) as TestAndConfiguration;

                            if (string.IsNullOrEmpty(m_settings.ConfigTitle))
                            {
                                MessageBox.Show(this,
                                MMIPlug_in.LG_EnterConfigName,
                                 MMIPlug_in.LG_CreateNewConfig,
                                 MessageBoxButtons.OK, MessageBoxIcon.Information);

                                Syncronized.Event("Mmi", "Button.Show").Raise(this, new NamedEventArgs("MenuItem", "TestLog.start_button", "Visible", true));

                                break;
                            }

                            char[] arrInvalid = Path.GetInvalidFileNameChars();
                            // The loop does not stop at the first hit. "a:b*" produces two message
                            // boxes and two Button.Show events before the break below.
                            foreach (char ch in arrInvalid)
                            {
                                if (m_settings.ConfigTitle.Contains(ch.ToString()))
                                {
                                    string alertMessage = string.Format(MMIPlug_in.LG_InvalidCharInName, ch);
                                    MessageBox.Show(this,
                                        alertMessage,
                                       MMIPlug_in.LG_CreateSectionError,
                                       MessageBoxButtons.OK, MessageBoxIcon.Information);

                                    Syncronized.Event("Mmi", "Button.Show").Raise(this, new NamedEventArgs("MenuItem", "TestLog.start_button", "Visible", true));
                                    success = false;

                                }
                            }
                            if (success == false)
                            {
                                break;
                            }

                            if (config.GetSection(this.m_settings.ConfigTitle) != null)
                            {
                                MessageBox.Show(this, MMIPlug_in.LG_ConfigExist,
                                      MMIPlug_in.LG_CreateSectionError,
                                      MessageBoxButtons.OK, MessageBoxIcon.Information);

                                Syncronized.Event("Mmi", "Button.Show").Raise(this, new NamedEventArgs("MenuItem", "TestLog.start_button", "Visible", true));
                                break;
                            }

                            // The thread only posts TestLogstartUpload back to this control's
                            // thread. The modal dialog's message loop lets that posted call run
                            // while "uploading" is displayed.
                            Thread thr = new Thread(RunInThread1);
                            thr.Start();

                            messageForm = new MessageForm("uploading");
                            messageForm.ShowDialog();

                        }






                    }
                    break;

                case "TestLog.stop":
                    // The stop request carries unit, network and type. It uses the same event name
                    // and key that OnLoggerStop is subscribed to.
                    NamedEventArgs eventValue =
                        new NamedEventArgs("UnitID", m_unitName,
                        "Network", m_unitNetwork,
                            "Type", m_unitType);
                    Syncronized.Event("TestLog.Stop", m_unitName).Raise(this, eventValue);
                    break;
                // Starts a fresh log. The file name goes back to the unit ID and the page is
                // redrawn.
                case "TestLog.new":
                    this.m_PageFinished = false;
                    this.m_settings.Filename = m_unitName;
                    ShowOptionPage();
                    break;
            }
        }

        /// <summary>
        /// Runs on the thread started by OnStartButton. BeginInvoke queues TestLogstartUpload on
        /// the thread that owns the control's handle and returns at once.
        /// </summary>
        public void RunInThread1()
        {
            MyDelagate show = new MyDelagate(TestLogstartUpload);
            this.BeginInvoke(show);
        }
        /// <summary>
        /// Matches the RunWorkerCompleted signature. It closes the progress dialog.
        /// </summary>
        public void RunWorkerCompletedMethod(object sender, RunWorkerCompletedEventArgs e)
        {
            messageForm.Close();
        }

        /// <summary>
        ///Used by BW, determines if start button on MMI will be used for upload or download
        ///Calling different functions based on settings
        /// </summary>
        public void TestLogstart(object sender, DoWorkEventArgs e)
        {
            // Download branch. It marks the log running and waits for the configuration handler,
            // then fills in default headings and raises Log.New and then TestLog.Start with the
            // same arguments.
            if (m_DownloadConfiguration == true)
            {
                m_settings.IsRunning = true;

                UnitConfigurationHandler test = new UnitConfigurationHandler(m_unitType, m_unitName, m_unitNetwork);

                // The handler's Ready signal is awaited between Init and Reset, so Reset never
                // runs before the ending operation has signalled.
                test.Init("UnitTest" + m_unitName);
                test.Ready.WaitOne();
                test.Reset();

                // Assigning by key overwrites existing entries. The seven defaults from OnInitPage
                // become nine, and a collection that already has nine or more keys is left
                // untouched.
                if ((m_settings.parameterSettings != null) && (m_settings.parameterSettings.Count < 9))
                {
                    m_settings.parameterSettings["line.number"] = MMIPlug_in.LG_Line;
                    m_settings.parameterSettings["pc.time"] = MMIPlug_in.LG_Time;
                    m_settings.parameterSettings["TL_Command"] = MMIPlug_in.TL_Command;
                    m_settings.parameterSettings["TL_Parameter"] = MMIPlug_in.TL_Parameter;
                    m_settings.parameterSettings["TL_Min"] = MMIPlug_in.TL_Min;
                    m_settings.parameterSettings["TL_Value"] = MMIPlug_in.TL_Value;
                    m_settings.parameterSettings["TL_Max"] = MMIPlug_in.TL_Max;
                    m_settings.parameterSettings["TL_Eval"] = MMIPlug_in.TL_Eval;
                    m_settings.parameterSettings["error.text"] = MMIPlug_in.TL_Error;
                }

                // A copy goes into the event, so later changes to the stored settings do not alter
                // what listeners received.
                NameValueCollection parameterSettingsCopy = new NameValueCollection(m_settings.parameterSettings);
                m_settings.Filename = m_unitName;
                NamedEventArgs eventValue =
                    new NamedEventArgs(
                        "Name", m_settings.SelectedConfiguration,
                    "Parameters", parameterSettingsCopy,
                        "FileName", m_settings.Filename,
                        "Directory", m_settings.Directory,
                        "UnitID", m_unitName,
                        "Network", m_unitNetwork,
                        "Type", m_unitType,
                        "LogName", "TestLog");
                Syncronized.Event("Log", "New").Raise(this, eventValue);
                Syncronized.Event("TestLog.Start", m_unitName).Raise(this, eventValue);

            }

            else //DO not download configuration from instrument
            {
                // Upload branch. The section must be created first. If creation fails or nothing
                // ends up selected, the start button is shown again and no log starts.
                if (!onNewConfig() || string.IsNullOrEmpty(this.m_settings.SelectedConfiguration))
                {
                    Syncronized.Event("Mmi", "Button.Show").Raise(this, new NamedEventArgs("MenuItem", "TestLog.start_button", "Visible", true));
                    return;
                }

                m_settings.IsRunning = true;

                UnitConfigurationHandler test = new UnitConfigurationHandler(m_unitType, m_unitName, m_unitNetwork);

                test.Init("UnitTest" + m_unitName);
                test.Ready.WaitOne();
                test.Reset();

                NameValueCollection parameterSettingsCopy = new NameValueCollection(m_settings.parameterSettings);
                m_settings.Filename = m_unitName;
                // Same event as the download branch, but with Upload set to true. FileName and
                // Directory are added after construction.
                NamedEventArgs eventValue =
                    new NamedEventArgs(
                         "Name", m_settings.SelectedConfiguration,
                    "Parameters", parameterSettingsCopy,
                        "Upload", true,
                        "UnitID", m_unitName,
                        "Network", m_unitNetwork,
                        "Type", m_unitType,
                        "LogName", "TestLog"
                        );
                eventValue.Add("FileName", m_settings.Filename);
                eventValue.Add("Directory", m_settings.Directory);
                Syncronized.Event("Log", "New").Raise(this, eventValue);
                Syncronized.Event("TestLog.Start", m_unitName).Raise(this, eventValue);
            }
        }

        /// <summary>
        /// Upload start, run on the control's thread through BeginInvoke while the "uploading"
        /// dialog is open. On failure it closes that dialog itself. On success the dialog stays
        /// open until OnConfigurationResult or OnUnitError closes it.
        /// </summary>
        public void TestLogstartUpload()
        {
            if (!onNewConfig() || string.IsNullOrEmpty(this.m_settings.SelectedConfiguration))
            {
                messageForm.Close();
                Syncronized.Event("Mmi", "Button.Show").Raise(this, new NamedEventArgs("MenuItem", "TestLog.start_button", "Visible", true));
                return;
            }

            m_settings.IsRunning = true;

            UnitConfigurationHandler test = new UnitConfigurationHandler(m_unitType, m_unitName, m_unitNetwork);

            test.Init("UnitTest" + m_unitName);
            // WaitOne runs on the control's thread here, so the UI does not respond until the
            // handler signals Ready.
            test.Ready.WaitOne();
            test.Reset();

            NameValueCollection parameterSettingsCopy = new NameValueCollection(m_settings.parameterSettings);
            m_settings.Filename = m_unitName;
            NamedEventArgs eventValue =
                new NamedEventArgs(
                    "Name", m_settings.SelectedConfiguration,
                "Parameters", parameterSettingsCopy,
                    "Upload", true,
                    "UnitID", m_unitName,
                    "Network", m_unitNetwork,
                    "Type", m_unitType,
                    "LogName", "TestLog"
                    );
            eventValue.Add("FileName", m_settings.Filename);
            eventValue.Add("Directory", m_settings.Directory);
            Syncronized.Event("Log", "New").Raise(this, eventValue);
            Syncronized.Event("TestLog.Start", m_unitName).Raise(this, eventValue);
        }
        #endregion

        #region MMI Event handler
        /// <summary>
        /// Print commands from the MMI menu. They act only when the browser is visible and the
        /// control sits on a form. The document title is set first so the printed header names the
        /// unit. Other items are ignored.
        /// </summary>
        private void OnMmiMenu(object sender, NamedEventArgs baseValue)
        {
            if (this.ConfigureSetup_webBrowser.Visible && this.ParentForm != null)
            {
                this.ConfigureSetup_webBrowser.Document.Title = string.Format(MMIPlug_in.LG_PrintHeader, m_unitName);
                switch (baseValue.Value("MenuItem", ""))
                {
                    case "show_page_setup_dialog":
                        this.ConfigureSetup_webBrowser.ShowPageSetupDialog();
                        break;
                    case "show_print_dialog":
                        this.ConfigureSetup_webBrowser.ShowPrintDialog();
                        break;
                    case "show_print_preview_dialog":
                        this.ConfigureSetup_webBrowser.ShowPrintPreviewDialog();
                        break;
                }
            }
        }

        /// <summary>
        /// Drawing is deferred to this point when OnInitPage ran while the control was hidden.
        /// Showing the control with a selected unit hides the index button and draws the form.
        /// </summary>
        private void ConfigureSetupControl_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible && !string.IsNullOrEmpty(m_unitName))
            {
                NamedEventArgs eventValue = new NamedEventArgs("MenuItem", "TestLog.index_button", "Visible", false);
                Syncronized.Event("Mmi", "Button.Show").Raise(this, eventValue);

                this.ShowOptionPage();
            }
        }

        /// <summary>
        /// Redraws so the menu reflects sections added or deleted elsewhere.
        /// </summary>
        private void OnConfigurationChanged(object sender, EventArgs e)
        {
            ShowOptionPage();
        }

        /// <summary>
        /// Only the "open_logfile_failed" error is handled, and only while the browser is visible
        /// on a form. It closes the progress dialog and shows the exception message. Other event
        /// IDs are ignored.
        /// </summary>
        private void OnUnitError(object sender, NamedEventArgs baseValue)
        {
            if (this.ConfigureSetup_webBrowser.Visible && this.ParentForm != null)
            {
                object none = null;
                string eventID = baseValue.Value("EventID", "");
                Exception exception = baseValue.Value("Exception", none) as Exception;
                switch (eventID)
                {
                    case "open_logfile_failed":
                        messageForm.Close();
                        MessageBox.Show(this,
                            exception.Message,
                            MMIPlug_in.LG_OpenErrorHeader,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }

            }
        }

        private void ConfigureSetup_webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
        }



        #endregion

    }
    #endregion
}
