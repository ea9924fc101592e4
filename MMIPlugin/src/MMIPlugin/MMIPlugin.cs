/*
 * Holds two WinForms pieces of the plug-in. NetworkAdvanceSettings builds a settings form at run
 * time: for each known COM_ option in the supplied table it adds a caption plus a drop-down of
 * string choices or a numeric spinner (min, max, step). Each control is preselected from the
 * protocol driver's current settings; edits collect in a string dictionary, and OK writes them to
 * the driver. Navigation hosts Navigation.htm in a WebBrowser and fills its navigation element
 * with a breadcrumb of links for the current dotted parameter path. The breadcrumb needs both the
 * loaded page and the parameter tree; these arrive in either order, through DocumentCompleted and
 * a Parameter.Object event, and whichever arrives second triggers the render.
 */
namespace MMIPlugin
{
    #region using
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Collections.Generic;
    using System.Text;
    using System.Management;

    using Tools;
    using CoreModules;
    #endregion

    public partial class NetworkAdvanceSettings : Form
    {
        /// <summary>
        /// Driver looked up in the factory registry by network and protocol name; when it is null
        /// the form gets no rows.
        /// </summary>
        private IProtocol m_Protocol;
        /// <summary>
        /// Changed values keyed by option key; only keys the user actually changed are written back
        /// on OK.
        /// </summary>
        private System.Collections.Specialized.StringDictionary m_Settings;
        private string m_network;

        public NetworkAdvanceSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ConfigNetworkoptions maps an option key to its choices: an array of strings for a
        /// drop-down, or three ints (minimum, maximum, increment) for a spinner. Only the eight
        /// keys listed below get a row, in the dictionary's enumeration order.
        /// </summary>
        public NetworkAdvanceSettings(string protocolName, string network,           Dictionary<string,object[]>ConfigNetworkoptions)
        {
            m_Settings = new System.Collections.Specialized.StringDictionary();
            InitializeComponent();

            m_network = network;
            m_Protocol = Renrenia.FactoryRegistry.GetObject("NetworkDriver",network, protocolName) as IProtocol;
            if (m_Protocol != null)
            {

                List<string>  keys= new List<string>();

                 keys.Add("COM_Parity");
                keys.Add("COM_StopBits");
                keys.Add("COM_NetworkScan");
                 keys.Add("COM_Timeout");
                 keys.Add("COM_Retry");
                 keys.Add("COM_RS485");
                 keys.Add("COM_DataBits");
                 keys.Add("COM_RefreshRate");



                // Row in the two-column panel; it advances only when a key produces a row, so rows
                // stay contiguous.
                int i = 0;
                foreach (var item in ConfigNetworkoptions)
                {
                    if (keys.Contains(item.Key.ToString()))
                    {
                        Label label = new Label();
                        label.AutoSize = true;


                        // The caption comes from the plug-in resources under the option key and
                        // falls back to the raw key, so a missing COM_Retry entry shows
                        // "COM_Retry:".
                        var text = MMIPlugin.Resources.MMIPlug_in.ResourceManager.GetString(item.Key);
                        if (text == null)
                            text = item.Key;
                        label.Text = string.Format("{0}:", text);
                        label.Anchor = AnchorStyles.Left;
                        AdvanceSettings_Panel.Controls.Add(label, 0, i);


                        // The type of the first element picks the control: a string means a list
                        // of choices, and anything else is read as int bounds.
                        if (item.Value[0] is string)
                        {
                            ComboBox settings = new ComboBox();
                            settings.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
                            settings.DropDownStyle = ComboBoxStyle.DropDownList;
                            settings.FormattingEnabled = true;
                            settings.Items.AddRange(item.Value);


                            // Matching is case-insensitive because both sides are upper-cased; if
                            // no choice matches, the drop-down is left with no selection.
                            string selectValue = m_Protocol.Settings[item.Key].ToUpper();

                            // The control name carries the option key, which the change handlers
                            // use as the key in m_Settings.
                            settings.Name = item.Key;
                            int j = 0;

                            while (j < item.Value.Length)
                            {
                                if ((item.Value[j] as string).ToUpper() == selectValue)
                                {
                                    settings.SelectedIndex = j;
                                    break;
                                }

                                j++;
                            }
                            // The handler is attached after the initial selection, so preselecting
                            // is not recorded as a change.
                            settings.SelectedValueChanged += new System.EventHandler(this.settings_SelectedValueChanged);
                            AdvanceSettings_Panel.Controls.Add(settings, 1, i);
                        }
                        else
                        {
                            NumericUpDown numeric = new NumericUpDown();

                            numeric.Name = item.Key;
                            numeric.Minimum = (int)item.Value[0];
                            numeric.Maximum = (int)item.Value[1];
                            numeric.Increment = (int)item.Value[2];
                            try
                            {
                                // A current setting that fails to parse, or that lies outside
                                // Minimum..Maximum, throws and drops into the fallback.
                                numeric.Value = int.Parse(m_Protocol.Settings[item.Key]);
                            }
                            catch
                            {
                                // The fallback is 502 clamped into the spinner's range: bounds
                                // 1..255 give 255, and bounds 600..1000 give 600.
                                numeric.Value = Math.Min(Math.Max(502m, numeric.Minimum), numeric.Maximum);
                            }
                            // Attached after the initial value is set, so only user edits reach
                            // m_Settings.
                            numeric.ValueChanged += new System.EventHandler(this.numeric_ValueChanged);

                            AdvanceSettings_Panel.Controls.Add(numeric, 1, i);
                        }
                        i++;
                    }
                }
            }
        }

        private void numeric_ValueChanged(object sender, EventArgs e)
        {
            NumericUpDown setting = sender as NumericUpDown;

            string key = setting.Name;
            string value = setting.Value.ToString();

            m_Settings[key] = value;

        }

        private void settings_SelectedValueChanged(object sender, EventArgs e)
        {
            ComboBox setting = sender as ComboBox;
            // SelectedIndex -1 means nothing is chosen, so nothing is recorded.
            if (setting.SelectedIndex != -1)
            {
                string key = setting.Name;
                string value = setting.SelectedItem.ToString();

                m_Settings[key] = value;
            }
        }

        /// <summary>
        /// Pushes each recorded change to the driver one key at a time; untouched options are not
        /// rewritten. Cancel closes through its DialogResult and never applies m_Settings.
        /// </summary>
        private void OK_button_Click(object sender, EventArgs e)
        {
            //update settings
            System.Collections.IEnumerator enumerator = m_Settings.GetEnumerator();
            while (enumerator.MoveNext())
            {
                System.Collections.DictionaryEntry entry = (System.Collections.DictionaryEntry)enumerator.Current;
                m_Protocol.SetSetting(entry.Key as string, entry.Value as string);
            }

            this.Close();
        }

        private void NetworkAdvanceSettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            Object protocol = Renrenia.FactoryRegistry.GetObject("NetworkDriver", m_network, "");
        }

    }

    /// <summary>
    /// COM visibility lets script in the hosted page call back into this control through
    /// ObjectForScripting; the permission set demands full trust from callers.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    /// <summary>
    /// MMI Plug-in navigation bar.
    /// </summary>
    public class Navigation : System.Windows.Forms.UserControl
    {

        #region XML tag constants

        /// <summary>
        /// Attribute names looked up on parameter nodes; dname holds a node's display caption,
        /// which is read through its value attribute.
        /// </summary>
        private const string XML_DISPLAY_NAME = "dname";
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

        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private WebBrowser Navigation_webBrowser;
        /// <summary>
        /// Parameter tree of the selected unit, set by Parameter.Object events; it is null until
        /// one arrives.
        /// </summary>
        private Tools.IParameter m_Parameter;
        private string m_unitType;
        private string m_unitName;
        private string m_network;
        /// <summary>
        /// Set once Navigation.htm has loaded; together with m_Parameter it decides whether a
        /// render can happen yet.
        /// </summary>
        private bool m_documentCompleted;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Navigation_webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // Navigation_webBrowser
            // 
            this.Navigation_webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Navigation_webBrowser.Location = new System.Drawing.Point(0, 0);
            this.Navigation_webBrowser.Margin = new System.Windows.Forms.Padding(0);
            this.Navigation_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.Navigation_webBrowser.Name = "Navigation_webBrowser";
            this.Navigation_webBrowser.ScrollBarsEnabled = false;
            this.Navigation_webBrowser.Size = new System.Drawing.Size(502, 55);
            this.Navigation_webBrowser.TabIndex = 0;
            this.Navigation_webBrowser.Url = new System.Uri("", UriKind.Relative);
            // 
            // Navigation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.Navigation_webBrowser);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Navigation";
            this.Size = new System.Drawing.Size(502, 55);
            this.ResumeLayout(false);

        }

        #endregion
        Renrenia.EventModule Syncronized = new Renrenia.EventModule("UnitPageControl");
        /// <summary>
        /// Current dotted parameter path, such as "A.B.C"; an empty string means the root.
        /// </summary>
        String m_parameterDir = "";
        public Navigation()
        {
            InitializeComponent();


            //set unit to blank at Startup
            Navigation_webBrowser.AllowWebBrowserDrop = false;
            Navigation_webBrowser.IsWebBrowserContextMenuEnabled = false;
            Navigation_webBrowser.WebBrowserShortcutsEnabled = false;
            // Lets script in the page call this control's public members.
            Navigation_webBrowser.ObjectForScripting = this;
            Navigation_webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(Navigation_webBrowser_DocumentCompleted);
            string ss = System.Windows.Forms.Application.StartupPath + "\\Navigation.htm";
            Navigation_webBrowser.Url = new Uri(ss, UriKind.Absolute);
            // Listens for path changes raised elsewhere; OnInitPage clears this subscription and
            // sets it up again.
            Syncronized.Subscribe("UnitPage", "Current", new ALRATO.NamedEventHandler(OnCurrentPage));

            Syncronized.Subscribe("Navigation", "Select.Unit", new ALRATO.NamedEventHandler(OnInitPage));

        }

        /// <summary>
        /// Handles the case where the parameter tree arrived before the page finished loading.
        /// </summary>
        private void Navigation_webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
         m_documentCompleted = true;
            if (m_Parameter != null)
            {
                OnCurrentPage(this, new ALRATO.NamedEventArgs("UnitPage", m_parameterDir));
            }
        }

        /// <summary>
        /// Broadcasts the new path together with the unit id and network under UnitPage, then
        /// renders it locally.
        /// </summary>
        public  void SetDirectory(String dir)
        {
            ALRATO.NamedEventArgs x = new ALRATO.NamedEventArgs("UnitPage",dir, "UnitID", m_unitName, "Network", m_network);
             ALRATO.EventBus.GetObject("UnitPage").Event("Current").Raise(this, x);
            OnCurrentPage(this, new ALRATO.NamedEventArgs("UnitPage", dir));
        }


        /// <summary>
        /// On unit selection it drops the earlier subscriptions and records the unit's path, type,
        /// id and network. It subscribes to that type's parameter events and to path changes only
        /// when the product key for the type is found and valid. The Select.Unit subscription is
        /// restored in every case, so the next selection is still heard.
        /// </summary>
        private void OnInitPage(object sender, ALRATO.NamedEventArgs baseValue)
        {
            Syncronized.UnSubscribe();
            m_parameterDir = baseValue.Value("UnitPage","");
            m_unitType = baseValue.Value("Type","");
            m_unitName = baseValue.Value("UnitID","");
            m_network = baseValue.Value("Network","");
            ProductKeys productKeys = Renrenia.FactoryRegistry.GetObject("ProductKeys") as ProductKeys;
            var productKeyText = productKeys.Lookup(m_unitType);
            if (!String.IsNullOrEmpty(productKeyText))
            {
                ProductKey productKey = new ProductKey(productKeyText);
                if (productKey.Valid)
                {
                    Syncronized.Subscribe("Parameter.Object", productKey.ProductTypeID(m_unitType), new ALRATO.NamedEventHandler(OnParameterList));
                    Syncronized.Subscribe("UnitPage", "Current", new ALRATO.NamedEventHandler(OnCurrentPage));
                }
            }
                Syncronized.Subscribe("Navigation", "Select.Unit", new ALRATO.NamedEventHandler(OnInitPage));
        }
        private void OnParameterList(object sender, ALRATO.NamedEventArgs baseValue)
        {
            // The as cast leaves m_Parameter null when the event carries no IParameter.
            IParameter parameters = baseValue.Value("Parameter", (Object)null) as IParameter;
            m_Parameter = parameters;
            if (m_documentCompleted)
            {
                OnCurrentPage(this, new ALRATO.NamedEventArgs("UnitPage", m_parameterDir));
            }

        }

        /// <summary>
        /// Builds the breadcrumb HTML and replaces the content of the navigation element; any
        /// exception is logged and the element is left as it was.
        /// </summary>
        private void OnCurrentPage(object sender, ALRATO.NamedEventArgs baseValue)
        {
            StringBuilder r = new StringBuilder();
            try
            {
                HtmlElement el = Navigation_webBrowser.Document.GetElementById("navigation");
                if (el != null)
                {
                    // Also stores the path as current, so the later renders triggered by page load
                    // or parameter arrival reuse it.
                    string dir = m_parameterDir = baseValue.Value("UnitPage","");
                    // The leading dot makes the first split element empty, and that element stands
                    // for the root crumb: "A.B" splits into "", "A", "B".
                    if (dir != "")
                        dir = "." + m_parameterDir;
                    string[] dirs = dir.Split('.');
                    string d;
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        // Each crumb is the path up to element i: for "", "A", "B", i=0 gives ""
                        // (root), i=1 gives "A", and i=2 joins elements 1..2 into "A.B".
                        if (i > 1)
                            dir = string.Join(".", dirs, 1, i);
                        else
                            dir = dirs[i];


                        Tools.IValue parameter = m_Parameter.Parameter.Attributes.Object(dir);
                        d = dir;

                        // The caption defaults to the path itself and is replaced by the node's
                        // dname value when that attribute exists.
                        Tools.IValue display = parameter.Attributes.Attribute(XML_DISPLAY_NAME);
                        if (display != null)
                            d = display.String(XML_VALUE, null);

                         // Each crumb is an arrow link plus a text link, and both call the page's
                         // OnLink with the crumb's path.
                         r.AppendFormat("<a href='#' class='navptr' onclick=\"OnLink('{0}')\">>&nbsp;</a><a href='#' class='navlink' onclick=\"OnLink('{0}')\">{1}</a>&nbsp;", dir, d);
                    }
                    el.InnerHtml = r.ToString();

                }
            }
            catch (Exception ex)
            {
                Syncronized.Log("Error", "Could not load Navigation page", ex);

            }
        }

    }
}
