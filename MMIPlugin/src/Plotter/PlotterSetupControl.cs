/*
 * A WinForms user control that hosts a web browser showing a plotter setup page, where the user
 * picks which unit parameters to plot, their line colours, the plot type and the time window. The
 * page is built by calling script functions in the loaded HTML, and the page reports the user's
 * choices back through window.external calls to the public methods here. Named events drive the
 * control: selecting a unit resets state and subscribes to that unit's events, and parameter,
 * value, product key and logger start events reload the page so it is rebuilt. Settings are shared
 * across instances through two static dictionaries, persisted per unit type in
 * SystemConfiguration, and sent out as a UnitPlot.Start event when the view is requested. The
 * whole state can be written to and read back from a stream with BinaryFormatter; reading goes
 * through a binder that accepts only listed framework types.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;

using CoreModules;
using Renrenia;
using ALRATO;
using MMIPlugin;
using Resources = MMIPlugin.Resources;
using Tools;

namespace Plotter
{
    /// <summary>
    /// MMI Plug-in interface
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class PlotterSetupControl : UserControl
    {
        #region Private Attributes

        /// <summary>
        /// Per-unit settings keyed by unit name and shared by every instance of the control;
        /// returning to a unit reuses its entry instead of rebuilding it.
        /// </summary>
        private static Dictionary<string, UnitPlotterSetupState> m_PlotterSettings
                               = new Dictionary<string, UnitPlotterSetupState>();
        /// <summary>
        /// Per-type settings keyed by unit type; OnInitPage copies an entry from here when a unit
        /// has no usable settings of its own, and stores the same object here that it stores in
        /// m_PlotterSettings.
        /// </summary>
        private static Dictionary<string, UnitPlotterSetupState> m_PlotterTypeSettings
                               = new Dictionary<string, UnitPlotterSetupState>();
        private SystemConfiguration m_config;
        /// <summary>
        /// Settings of the current unit. After OnInitPage this is the very object held in both
        /// static dictionaries, so changes made through the window.external calls show up in both.
        /// </summary>
        private UnitPlotterSetupState m_settings;
        /// <summary>
        /// Parameter names taken from the UnitLog.Start event; BuildMenuPage lists only parameters
        /// whose name is present here.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection m_ParameterSettings;
        /// <summary>
        /// Parameter description set by OnParameterList; the page is filled only while this is
        /// non-null.
        /// </summary>
        private IParameter m_Parameter;
        /// <summary>
        /// Access level and value list passed to attribute lookups; Access starts at 0 and is
        /// raised by InitProductKey.
        /// </summary>
        private ParameterData m_ParmInfo;
        private ProductKey m_ProductKey;
        /// <summary>
        /// Set by the browser load events and cleared before a reload that comes from logger start
        /// or product key changes, so those reloads happen only once the page has loaded.
        /// </summary>
        private bool m_PageFinished;
        /// <summary>
        /// Result of the last BuildMenuPage run; while false, a new value list triggers another
        /// reload.
        /// </summary>
        private bool m_optionPageFinished;
        private string m_unitType;
        private string m_unitName;
        private string m_unitNetwork;
        /// <summary>
        /// Set by a logger start or a loaded state; while false, the plot type and time window
        /// menus show "-".
        /// </summary>
        private bool m_unitLoggerStarted;
        /// <summary>
        /// Set by LoadControlState and left set, so BroadcastSettings raises the start event even
        /// when nothing changed.
        /// </summary>
        private bool m_loadControlState;
        private System.ComponentModel.IContainer components;
        private WebBrowser setup_webBrowser;
        /// <summary>
        /// Event hub for all subscriptions of this control; handlers that call UnSubscribe
        /// re-subscribe the events they still need right afterwards.
        /// </summary>
        private EventModule Syncronized = new EventModule("PlotterPage");
        /// <summary>
        /// Gates the reloads in OnProductKeyList and OnParameterList.
        /// </summary>
        private bool m_ShowOptions = true;
        /// <summary>
        /// Starts true so the first view request broadcasts the settings.
        /// </summary>
        private bool m_configChanged = true;

        /// <summary>
        /// Default line colors
        /// </summary>
        private Color[] DEFAULT_LINE_COLORS = new Color[] {  Color.Navy,Color.Green,Color.Lime,Color.Teal,
                                                            Color.Aqua, Color.Blue,Color.Purple,Color.Maroon,
                                                            Color.Red,Color.Olive,Color.Yellow,Color.Silver,
                                                            Color.Gray,Color.Fuchsia, Color.Black};

        /// <summary>
        /// Attribute keys for parameter metadata; the display name attribute is read with its value
        /// string, falling back to the item name when absent.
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
        /// <summary>
        /// Key in each parameter's StringDictionary; holds the entry count at creation time and
        /// becomes the suffix of the stored colour preference, e.g. "color3".
        /// </summary>
        private const string LINEID = "$line";
        /// <summary>
        /// Key whose presence marks a parameter as chosen for plotting; most checks test presence,
        /// OnSelectParameter tests for the value "true".
        /// </summary>
        private const string SELECTED = "$selected";
        private const string PLOTTYPE = "$plottype";
        /// <summary>
        /// Used both as the dictionary key for a line's colour and as the prefix of the
        /// configuration element name.
        /// </summary>
        private const string PLOTCOLOR = "color";
        /// <summary>
        /// Written first into every saved state; LoadControlState rejects a stream whose first
        /// value differs.
        /// </summary>
        private const int PLOT_STREAM_VERSION = 1;
        /// <summary>
        /// Bounds for the number of points per view; time window options whose point count falls
        /// outside 10..50000 are shown disabled.
        /// </summary>
        private const int MAX_DATA_POINTS = 50000;
        private const int MIN_DATA_POINTS = 10;

        #region Storeage Tags
        /// <summary>
        /// Tag for storing selected parameters
        /// </summary>
        private const string CNF_SECTION_PARM = "PlotterPage_parm";
        /// <summary>
        /// Tag for storing number of data points visible in the view.
        /// </summary>
        private const string CNF_POINTS_VIEW = "PlotterPage_points";
        /// <summary>
        /// Tag for storing plot type.
        /// </summary>
        private const string CNF_PLOT_TYPE = "PlotterPage_plottype";
        private const string CNF_PARM_PREFIX = "_";
        #endregion

        #endregion
        #region Construction
        /// <summary>
        /// Order matters here: the browser must exist before it is configured, and the navigation
        /// starts loading the page asynchronously, so filling it happens later in the load
        /// handlers.
        /// </summary>
        public PlotterSetupControl()
        {
            InitializeComponent();
            m_ParameterSettings = new System.Collections.Specialized.NameValueCollection();
            m_settings = new UnitPlotterSetupState("");
            // The as cast gives null if the factory returns something other than a
            // SystemConfiguration.
            m_config = Renrenia.FactoryRegistry.GetObject("SystemConfiguration", new object[0]) as SystemConfiguration;

            // initialize the web browser.
            this.setup_webBrowser.AllowWebBrowserDrop = false;
            this.setup_webBrowser.IsWebBrowserContextMenuEnabled  = false;
            this.setup_webBrowser.WebBrowserShortcutsEnabled  = false;

            // Exposes this control's public methods to page script as window.external, which is
            // how the page calls SetLineColor, SetPlotType and SetView; this requires the
            // ComVisible attribute on the class.
            this.setup_webBrowser.ObjectForScripting = this;

            // handle browser events.
            this.setup_webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(Parameter_WebBrowser_DocumentCompleted);
            this.setup_webBrowser.DocumentTitleChanged += new EventHandler(Parameter_WebBrowser_DocumentTitleChanged);

            // navigate to the parameter setup document.
            string page = System.IO.Path.Combine(Application.StartupPath, @"Documents\SetupPlotter.htm");
            // The page loads asynchronously; DocumentCompleted fills it only if a parameter
            // description has arrived by then.
            setup_webBrowser.Navigate(new Uri(page));

            m_ParmInfo = new ParameterData();
            // No product key yet, so lookups run with access level 0 until InitProductKey raises
            // it.
            m_ParmInfo.Access = 0;

            // Before any unit is chosen the control listens only for network and unit selection.
            Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));
            Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
            this.Disposed += new EventHandler(PlotterSetupPage_Disposed);
            // On application exit the event loop is stopped and all subscriptions dropped.
            Application.ApplicationExit += Syncronized.WrapHandler(new EventHandler(Application_ApplicationExit));
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            // The loop end flag is set before unsubscribing.
            Syncronized.EndLoop = true;
            Syncronized.UnSubscribe();
        }

        #endregion
        #region Methods
        /// <summary>
        /// Reloads the page; the actual rebuild happens in the DocumentCompleted and
        /// DocumentTitleChanged handlers, which call ShowOptionPage.
        /// </summary>
        private void OpenDocument()
        {
            this.setup_webBrowser.Refresh();
        }

        /// <summary>
        /// Writes the version, the logger parameter list, unit type, name and network, then the
        /// per-unit settings; LoadControlState reads them back in exactly this order, so both must
        /// change together.
        /// </summary>
        public void SaveControlState(System.IO.Stream stream)
        {
            BinaryFormatter binFormat = new BinaryFormatter();
            binFormat.Serialize(stream, PLOT_STREAM_VERSION);
            binFormat.Serialize(stream, m_ParameterSettings);
            binFormat.Serialize(stream, m_unitType);
            binFormat.Serialize(stream, m_unitName);
            binFormat.Serialize(stream, m_unitNetwork);
            binFormat.Serialize(stream, m_settings.parameterSettings);
            binFormat.Serialize(stream, m_settings.plotType);
            binFormat.Serialize(stream, m_settings.PointsPerView);
            binFormat.Serialize(stream, m_settings.FirstPointIndex);
            binFormat.Serialize(stream, m_settings.LogInterval);
        }

        /// <summary>
        /// Drops all subscriptions, restores the fields written by SaveControlState, and subscribes
        /// only to the parameter description and view events for the restored unit.
        /// </summary>
        public void LoadControlState(System.IO.Stream stream)
        {
            m_loadControlState = true;
            Syncronized.UnSubscribe();
            int version;
            BinaryFormatter binFormat = new BinaryFormatter();
            // Every type named in the stream is checked by the binder before it is created.
            binFormat.Binder = new PlotterStreamBinder();

            version = (int)binFormat.Deserialize(stream);
            if (version == PLOT_STREAM_VERSION)
            {
                // this is a plotter content file
                m_ParameterSettings = (System.Collections.Specialized.NameValueCollection)binFormat.Deserialize(stream);
                m_unitType = (string)binFormat.Deserialize(stream);
                m_unitName = (string)binFormat.Deserialize(stream);
                // A restored unit gets the saved-marker text appended, e.g. "Pump1" becomes "Pump1
                // " plus PS_Saved, so it is kept apart from the live unit; the Contains check
                // stops the marker being added again when a restored state is saved and loaded
                // once more.
                if (!m_unitName.Contains(Resources.MMIPlug_in.PS_Saved))
                {
                    m_unitName = String.Format("{0} {1}", m_unitName, Resources.MMIPlug_in.PS_Saved);
                }
                m_unitNetwork = (string)binFormat.Deserialize(stream);
                m_settings = new UnitPlotterSetupState(m_unitType);
                m_settings.parameterSettings = (Dictionary<string, System.Collections.Specialized.StringDictionary>)binFormat.Deserialize(stream);
                m_settings.plotType = (string)binFormat.Deserialize(stream);
                m_settings.PointsPerView = (int)binFormat.Deserialize(stream);
                m_settings.FirstPointIndex = (int)binFormat.Deserialize(stream);
                // Registered under the decorated name, so later selection of the live unit does
                // not find this entry.
                m_PlotterSettings[m_unitName] = m_settings;
                m_settings.LogInterval = (int)binFormat.Deserialize(stream);

                // Must run before the subscription below, which needs m_ProductKey to build the
                // product type id.
                InitProductKey();
                Syncronized.Subscribe(
                    "Parameter.Object",
                    m_ProductKey.ProductTypeID(m_unitType),
                    new NamedEventHandler(OnParameterList));
                
                Syncronized.Subscribe("Mmi.View",
                        this.m_unitName, new NamedEventHandler(OnStartButton));
                // Marks the logger as started so the plot type and time window menus are shown for
                // restored data.
                this.m_unitLoggerStarted = true;
            }
            else
            {
                // not a plotter content file
                throw new UnknownFileFormatException();
            }
        }

        /// <summary>
        /// Limits the types that may be read from a plotter content file.
        /// </summary>
        internal sealed class PlotterStreamBinder : SerializationBinder
        {
            /// <summary>
            /// Namespace prefixes accepted for full type names, such as the collection classes and
            /// their generic forms.
            /// </summary>
            private static readonly string[] AllowedPrefixes = new string[] {
                "System.Collections.", "System.Globalization." };
            /// <summary>
            /// Exact type names accepted in addition to the prefixes.
            /// </summary>
            private static readonly string[] AllowedTypes = new string[] {
                "System.String", "System.Int32", "System.Boolean", "System.Double", "System.DateTime",
                "System.StringComparer", "System.OrdinalComparer", "System.CultureAwareComparer" };

            /// <summary>
            /// Accepts a type only if its assembly name starts with "mscorlib," or "System," and
            /// IsAllowedType approves it; Type.GetType is called with throwOnError true, so a name
            /// that cannot be resolved throws instead of returning null. For example
            /// System.IO.FileInfo from mscorlib resolves but is rejected with a
            /// SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = null;
                bool allowed = assemblyName != null && typeName != null
                    && (assemblyName.StartsWith("mscorlib,", StringComparison.Ordinal)
                        || assemblyName.StartsWith("System,", StringComparison.Ordinal));
                if (allowed)
                {
                    type = Type.GetType(typeName + ", " + assemblyName, true);
                    allowed = IsAllowedType(type);
                }
                if (!allowed)
                {
                    throw new SerializationException("Unexpected type in plotter file: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Checks a type, its array element type and all of its generic arguments.
            /// </summary>
            private static bool IsAllowedType(Type type)
            {
                // Arrays are judged by their element type, so a string array passes because
                // System.String is listed.
                if (type.IsArray)
                {
                    return IsAllowedType(type.GetElementType());
                }
                // A closed generic passes only if every argument passes and then its definition
                // passes; e.g. Dictionary<string, StringDictionary> checks String (listed),
                // StringDictionary and System.Collections.Generic.Dictionary`2 (both by prefix).
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowedType(argument))
                        {
                            return false;
                        }
                    }
                    type = type.GetGenericTypeDefinition();
                }
                string assembly = type.Assembly.GetName().Name;
                string name = type.FullName;
                // Types without a full name, or defined outside mscorlib and System, are rejected.
                if (name == null || (assembly != "mscorlib" && assembly != "System"))
                {
                    return false;
                }
                bool known = Array.IndexOf(AllowedTypes, name) >= 0;
                foreach (string prefix in AllowedPrefixes)
                {
                    known = known || name.StartsWith(prefix, StringComparison.Ordinal);
                }
                return known;
            }
        }

        /// <summary>
        /// Disposes the browser and drops all event subscriptions when the control goes away.
        /// </summary>
        private void PlotterSetupPage_Disposed(object sender, System.EventArgs e)
        {
            if (setup_webBrowser != null)
            {
                setup_webBrowser.Dispose();
                setup_webBrowser = null;
            }
            Syncronized.UnSubscribe();

        }
        /// <summary>
        /// Issue a start requrest for this unit.
        /// </summary>
        private void BroadcastSettings()
        {
            // Nothing is sent when no parameter has an entry; otherwise the start event goes out
            // only when a setting changed since the last broadcast or a state was loaded.
            if (m_settings.parameterSettings.Count > 0)
            {
                if (this.m_configChanged || m_loadControlState )
                {
                    NamedEventArgs eventArgs = new NamedEventArgs(
                        "Parameters", m_settings.parameterSettings,
                        "UnitID", m_unitName,
                        "Network", m_unitNetwork,
                        "Type", m_unitType,
                        "PlotType", m_settings.plotType,
                        "PointsPrView", m_settings.PointsPerView);
                    // The event keys, including "PointsPrView" as spelled, are what receivers of
                    // UnitPlot.Start read.
                    Syncronized.Event("UnitPlot.Start", m_unitName).Raise(this, eventArgs);
                    // Cleared so a repeated view request without changes sends nothing.
                    m_configChanged = false;
                }
            }
        }
        /// <summary>
        /// Tree node counter; it is reset to 1 on each page load and incremented before use, so the
        /// first node created is "2" while "1" serves as the root parent in ShowOptionPage.
        /// </summary>
        int m_treeId = 1;
        private string NewTreeId()
        {
            // If the counter wraps past int.MaxValue to a negative number, the check below puts it
            // back at 2.
            m_treeId++;
            if (m_treeId < 2)
            {
                m_treeId = 2;
            }
            return m_treeId.ToString();
        }

        /// <summary>
        /// Add a unit parameter to the page.
        /// </summary>
        private string AddUnitParameter(string parentId, string id, string unitMenu, string className)
        {
            // Creates a node under parentId through the page script and returns the new node's id
            // so callers can nest children under it.
            string childId = NewTreeId();
            setup_webBrowser.Document.InvokeScript("addUnitParameter", new string[] {
                            parentId,
                            childId,
                            id,
                            unitMenu,
                            className,
                            // the levels in following headlines shall be open by default
                            "open"});
            return childId;
        }

        /// <summary>
        /// Builds an HTML select of every known colour that is neither a system colour nor
        /// Transparent; the option whose name equals color is preselected, and a change calls
        /// SetLineColor with the parameter name and the chosen colour name.
        /// </summary>
        private string GetColorMenu(string name, string color)
        {
            Color colorValue;
            Array colorList = Enum.GetValues(typeof(KnownColor));
            StringBuilder clutMenu = new StringBuilder();
            
            clutMenu.AppendFormat(
                "<select class='strInput' onchange=\"window.external.SetLineColor('{0}',window.event.srcElement.value);\">",
                name);
            
            foreach (KnownColor knownColor in colorList)
            {
                colorValue = Color.FromKnownColor(knownColor);

                // System colours and Transparent are left out of the list.
                if (!colorValue.IsSystemColor && colorValue != Color.Transparent)
                {
                    if (knownColor.ToString() == color)
                    {
                        clutMenu.AppendFormat("<option style=\"color='{0}';\" selected='selected' value=\"{0}\">▄▄▄▄▄▄▄</option>", knownColor.ToString());
                    }
                    else
                    {
                        clutMenu.AppendFormat("<option style=\"color='{0}';\" value=\"{0}\">▄▄▄▄▄▄▄</option>", knownColor.ToString());
                    }
                }
            }

            clutMenu.Append("</select>");

            return clutMenu.ToString();
        }

        /// <summary>
        /// Returns "-" before the logger has started; otherwise a select whose change calls
        /// SetPlotType with "combined" or "stacked".
        /// </summary>
        private string GetPlotTypeMenu()
        {
            string combinedFontColor="";
            string stackedFontColor = "";
            
            if (!m_unitLoggerStarted)
            {
                return "-";
            }

            StringBuilder plotTypeMenu = new StringBuilder();

            plotTypeMenu.Append("<select class='strInput' onchange=\"window.external.SetPlotType(window.event.srcElement.value);\">");

            // combinedFontColor carries the selection for the stacked option and stackedFontColor
            // for the combined one; "stacked" selects stacked, any other value, null included,
            // selects combined.
            switch (m_settings.plotType )
            {
                case "stacked":
                    combinedFontColor = "selected='selected'";
                    break;
                default: 
                    stackedFontColor = "selected='selected'";
                    break;
            }

            plotTypeMenu.AppendFormat( "<option {0} value=\"combined\">{1}</option>",
                stackedFontColor,
                Resources.MMIPlug_in.PS_Combined);
            plotTypeMenu.AppendFormat( "<option {0} value=\"stacked\">{1}</option>",
                combinedFontColor,
                Resources.MMIPlug_in.PS_Stacked);
            plotTypeMenu.Append("</select>");

            return plotTypeMenu.ToString();
        }

        /// <summary>
        /// value is a time span in seconds; points is how many logged samples fit in it. With
        /// LogInterval 5, five minutes (300) gives 60 points and is enabled, while 30 seconds gives
        /// 6 and is shown disabled. A LogInterval of 0 makes the division throw, which
        /// GetViewInterval catches.
        /// </summary>
        private void GetViewMenuLine(StringBuilder options, String text, int value)
        {
            int points = (value)/m_settings.LogInterval;
            
            // enable only desired amount of datapoints between min and max.
            if (points >= MIN_DATA_POINTS && points <= MAX_DATA_POINTS)
            {
                // When no view size is set yet, the first enabled option becomes the checked one
                // and its point count is stored as PointsPerView; after that only the option whose
                // count matches is checked.
                if (m_settings.PointsPerView == 0 || (value / m_settings.LogInterval) == m_settings.PointsPerView)
                {
                    m_settings.PointsPerView = value / m_settings.LogInterval;
                    options.AppendFormat("<div class='radioInput' ><input name='view' type='radio' checked='true' onclick=\"window.external.SetView('{0}')\" />&nbsp;{1}</div>",
                        points, text);
                }
                else
                {
                    options.AppendFormat("<div class='radioInput' ><input name='view' type='radio' onclick=\"window.external.SetView('{0}')\" />&nbsp;{1}</div>",
                        points, text);
                }
            }
            else
            {
                options.AppendFormat("<div class='radioInput' ><input name='view' type='radio' disabled />&nbsp;{0}</div>", text);
            }
        }

        /// <summary>
        /// Returns "-" before the logger has started; otherwise a two-column table of radio options
        /// from 30 seconds to 30 days.
        /// </summary>
        private string GetViewInterval()
        {
            if (!m_unitLoggerStarted)
            {
                return "-";
            }

            StringBuilder plotViewMenu = new StringBuilder();

            // A failure while building the options, such as a zero log interval, is swallowed and
            // the options written so far are returned.
            try
            {
                plotViewMenu.Append("<table width='100%'><tr><td>");

                GetViewMenuLine(
                    plotViewMenu,
                    Resources.MMIPlug_in.PS_30Seconds,
                    1 * 30);

                GetViewMenuLine(
                    plotViewMenu,
                    Resources.MMIPlug_in.PS_Minute,
                    60);

                GetViewMenuLine(
                    plotViewMenu,
                    Resources.MMIPlug_in.PS_5Minutes,
                    60 * 5);

                GetViewMenuLine(
                    plotViewMenu,
                    Resources.MMIPlug_in.PS_15Minutes,
                    60 * 15);

                GetViewMenuLine(
                    plotViewMenu,
                    Resources.MMIPlug_in.PS_30Minutes,
                    60 * 30);

                GetViewMenuLine(
                    plotViewMenu,
                    Resources.MMIPlug_in.PS_Hour,
                    60 * 60);

                plotViewMenu.Append("</td><td>");

                GetViewMenuLine(
                    plotViewMenu,
                    Resources.MMIPlug_in.PS_3Hour,
                    3 * 60 * 60);

                GetViewMenuLine(
                    plotViewMenu,
                    Resources.MMIPlug_in.PS_6Hours,
                    6 * 60 * 60);

                GetViewMenuLine(
                    plotViewMenu,
                    Resources.MMIPlug_in.PS_12Hours,
                    12 * 60 * 60);

                GetViewMenuLine(
                    plotViewMenu,
                    Resources.MMIPlug_in.PS_Day,
                    24 * 60 * 60);

                GetViewMenuLine(
                    plotViewMenu,
                    Resources.MMIPlug_in.PS_Week,
                    7 * 24 * 60 * 60);

                // With a 60 second interval, 30 days gives 43200 points and is enabled; with 1
                // second it gives 2592000 and is disabled.
                GetViewMenuLine(
                    plotViewMenu,
                    Resources.MMIPlug_in.PS_All,
                    30 * 24 * 60 * 60);

                plotViewMenu.Append("</tr></table>");
            }
            catch (Exception)
            {
            }

            return plotViewMenu.ToString();
        }
        /// <summary>
        /// Build menu page by using information fetched from the m_Parameter object.
        /// </summary>
        private bool BuildMenuPage(string parentId, IValue en, ref int line)
        {
            StringDictionary lineEntry;
            IValue item = null;
            IValue dk;
            string dname,userHtml;
            string value = "";
            bool ret = false;
            // Walks the attributes of group en: nested groups are handled recursively, plottable
            // parameters that appear in the logger list get a checkbox line with a colour menu,
            // and line counts the lines written across the whole tree so default colours keep
            // cycling. Returns false if any nested group fails or an exception occurs.
            Dictionary<string, IValue>.Enumerator it = en.Attributes.Items.GetEnumerator();

            try
            {
                Access plotAccess;
                Color color;

                dk = en.Attributes.Attribute(XML_DISPLAY_NAME);
                // Display name from the metadata attribute, or the item name when there is none.
                dname = dk != null ? dk.String(XML_VALUE, m_ParmInfo) : en.Name;
                userHtml = String.Format(
                    "<nobr style='width:325'>{0}</nobr>{1}",
                    dname,
                    Resources.MMIPlug_in.PS_LineColor);

                // The group headline becomes the parent of every line added below.
                parentId = AddUnitParameter(parentId, en.Name, userHtml, "parameterGroup");

                while (it.MoveNext())
                {
                    item = it.Current.Value;

                    // A parameter without plot access is dropped from the settings, so a line it
                    // had before disappears from the page and from broadcasts.
                    plotAccess = m_Parameter.GetAccessRights(item.Name, m_ParmInfo.Access);
                    if (plotAccess.Plot)
                    {
                        if (item.Type == ObjType.PMGROUP)
                        {
                            // A failed nested group stops this group at once and passes false up.
                            if (!BuildMenuPage(parentId, item, ref line))
                            {
                                return false;
                            }
                            continue; // skip to next item, no need to send something on the wire
                        }
                        // Only parameters the logger is recording are offered.
                        if (m_ParameterSettings.Get(item.Name) != null)
                        {
                            dk = item.Attributes.Attribute(XML_DISPLAY_NAME);
                            dname = dk != null ? dk.String(XML_VALUE, m_ParmInfo) : item.Name;
                            
                            // Search parameters for a match.
                            if (m_settings.parameterSettings.TryGetValue(item.Name, out lineEntry))
                            {
                                // get the color from the parameter.
                                value = lineEntry[PLOTCOLOR];
                            }
                            else
                            {
                                // No match. Create a new entry for this parameter.
                                lineEntry = new StringDictionary();
                                // The new entry's id is the count before insertion, e.g. "3" when
                                // three entries already exist.
                                lineEntry[LINEID] = m_settings.parameterSettings.Count.ToString();
                                value = null;
                                m_settings.parameterSettings[item.Name] = lineEntry;
                            }
                            // Is there an active color for this parameter.
                            if (string.IsNullOrEmpty(value))
                            {
                                // No. Look for a color hint in the profile file. If none found,
                                // use a color from the static list.
                                color = DEFAULT_LINE_COLORS[line % DEFAULT_LINE_COLORS.Length];
                                value = m_config.GetElement("PlotterSetupControl", PLOTCOLOR + line.ToString(), color.Name);
                                // make sure the color is well targeted.
                                if (value  == Color.Transparent.Name || !Color.FromName(value).IsKnownColor )
                                {
                                    value = color.Name;
                                }
                                lineEntry[PLOTCOLOR] = value;
                            }
                            // Check the flag indicating whether or not the parameter is selected for plotting when the form is loaded.
                            if (lineEntry.ContainsKey(SELECTED))
                            {
                                // The checkbox starts checked when the entry carries the selected
                                // marker.
                                userHtml = String.Format(
                                "<input onclick='selectParameter(\"{1}\")' CHECKED type='checkbox'/>&nbsp;<nobr style='width:280'>{0}</nobr>{2}",
                                dname,
                                item.Name,
                                GetColorMenu(item.Name, value));
                            }
                            else
                            {
                                userHtml = String.Format(
                                "<input onclick='selectParameter(\"{1}\")' type='checkbox'/>&nbsp;<nobr style='width:280'>{0}</nobr>{2}",
                                dname,
                                item.Name,
                                GetColorMenu(item.Name, value));
                            }
                            // write information to the page.
                            AddUnitParameter(parentId, item.Name, userHtml, "headlinenone");
                            // ready for a new line
                            line++;
                        }
                        
                    }
                    else
                    {
                        // was once enabled, but right now there is no access to the parameter.
                        m_settings.parameterSettings.Remove(item.Name);
                    }
                }

                // Reached only when every item of this group and its nested groups was processed.
                ret = true;
            }
            catch (ParameterMissingException ex)
            {
                // point at the missing parameter.
                NamedEventArgs eventArgs = new NamedEventArgs("Name", ex.Message, "UnitID", m_unitName);
                // The missing name arrives as the exception message and is requested for this
                // product type; the method then returns false, so m_optionPageFinished stays false
                // and a later value list reloads the page.
                Syncronized.Event("Unit.Parameter.Request",
                        m_ProductKey.ProductTypeID(m_unitType)).Raise(this, eventArgs);
            }
            catch (Exception ex)
            {
                // Any other failure is logged and also returns false.
                Syncronized.Log("Exception", "Un-expected exception!", ex);
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// Fills the header0 element with the plot type and time window menus, then builds the
        /// parameter tree under root node "1"; m_Parameter must be set before this runs.
        /// </summary>
        private void ShowOptionPage()
        {
            string userHtml = string.Format(
                "<table width='100%' style='overflow: auto; border-collapse='collapse' border='0'>"
                + "<tr >"
                + "<td class='parameterGroupHeadline' colspan='2'>{0}</td>"
                + "</tr>"
                + "<tr><td class='TextLine'><nobr>&nbsp;&nbsp;&nbsp;{1}</nobr></td><td class='TextLine'>{2}</td></tr>"
                + "<tr><td colspan='2'><hr /></td></tr>"
                + "<tr><td class='TextLine'>&nbsp;&nbsp;&nbsp;{3}</td><td class='TextLine'>{4}</td></tr>"
                + "<tr >"
                + "<td class='parameterGroupHeadline'  colspan='2'>{5}</td>"
                + "</tr>"
                + "</table>",
                Resources.MMIPlug_in.PS_PlotSetup,
                Resources.MMIPlug_in.PS_PlotType,
                GetPlotTypeMenu(),
                Resources.MMIPlug_in.PS_PlotWindow,
                GetViewInterval()
                ,Resources.MMIPlug_in.PS_ParameterSelection);

            // display the setup information.

            HtmlElement el = setup_webBrowser.Document.GetElementById("header0");
            if (el != null)
            {
                el.InnerHtml = userHtml;
            }
            // The root attribute object of the parameter description is the top group of the tree.
            IValue item = m_Parameter.Parameter.Attributes.Object("");
            int line = 0;
            // The result decides whether a later value list triggers another reload.
            m_optionPageFinished = BuildMenuPage("1", item, ref line);
        }

        /// <summary>
        /// Update m_ProductKey,default to zero
        /// </summary>
        private bool InitProductKey()
        {
            // Resets Access to 0 before comparing, so the result is true whenever a valid key has
            // a non-zero access level: previous access 3 and key access 3 still gives true, while
            // a missing or invalid key gives false with access left at 0.
            bool changed = false;
            ProductKeys keys = Renrenia.FactoryRegistry.GetObject("ProductKeys", new object[0]) as ProductKeys;

            string key = keys.Lookup(m_unitType);
            m_ParmInfo.Access = 0;
            if (!string.IsNullOrEmpty(key))
            {
                m_ProductKey = new ProductKey(key);
                if (m_ProductKey.Valid)
                {
                    changed |= m_ParmInfo.Access != m_ProductKey.Access;
                    m_ParmInfo.Access = m_ProductKey.Access;
                }
            }
            return changed;
        }

        /// <summary>
        /// Handle mmi plugin interface call.
        /// </summary>
        public void SetPlotType(string plotType)
        {
            // Stores the plot type chosen in the page and persists it per unit type; the key
            // replaces '?' and spaces by '_', so "Type A?" becomes "_Type_A_".
            m_settings.plotType = plotType;
            this.m_configChanged = true;

            string key = "_" + m_unitType.Replace('?', '_').Replace(' ', '_');
            m_config.SetElement(CNF_PLOT_TYPE, key, m_settings.plotType);
            m_config.Save();
        }

        public void OnSelectParameter(string paramName, string state)
        {
            // Updates the entry and the view button first, then persists the full selection.
            SelectParameter(paramName, state);

            string key = "_" + m_unitType.Replace('?', '_').Replace(' ', '_');
            Dictionary<string, System.Collections.Specialized.StringDictionary>.Enumerator it = m_settings.parameterSettings.GetEnumerator();
            StringCollection list = new StringCollection();

            while (it.MoveNext())
            {
                // Only entries whose selected marker has the value "true" are saved, joined by
                // commas, e.g. "Flow,Temp".
                if (it.Current.Value != null && it.Current.Value[SELECTED] == "true")
                {
                    // we have a new key, add it to the list.
                    list.Add(it.Current.Key);
                }
            }
            string[] items = new string[list.Count];
            list.CopyTo(items, 0);
            m_config.SetElement(CNF_SECTION_PARM, key, string.Join(",", items));
            m_config.Save();
        }

        /// <summary>
        /// Sets up the m_settings from stored config information.
        /// </summary>
        private void GetStoredConfig()
        {
            // Runs only when the current settings hold no parameters, so an existing selection is
            // never overwritten by stored values. Restores the selection, view size, log interval
            // and plot type saved under the unit type key.
            if (m_settings.parameterSettings.Count == 0)
            {
                StringDictionary stringDictionary;
                string key = "_" + m_unitType.Replace('?', '_').Replace(' ', '_');
                string configItems = m_config.GetElement(CNF_SECTION_PARM, key, "");
                string[] ar;
                if (!string.IsNullOrEmpty(configItems))
                {
                    ar = configItems.Split(',');

                    for (int i = 0; i < ar.Length; i++)
                    {
                        stringDictionary = new StringDictionary();
                        // Each stored name gets the next id; a name listed twice keeps only its
                        // second entry.
                        stringDictionary[LINEID] = m_settings.parameterSettings.Count.ToString();
                        m_settings.parameterSettings[ar[i]] = stringDictionary;
                        stringDictionary[SELECTED] = "true";
                    }
                }

                // get the plot range.
                configItems = m_config.GetElement(CNF_POINTS_VIEW, key, "");
                if (!string.IsNullOrEmpty(configItems))
                {
                    try
                    {
                        // The stored form is "points,interval", e.g. "120,5"; any other count of
                        // parts is ignored.
                        string[] points = configItems.Split(',');

                        // two parameters.
                        if (points.Length == 2)
                        {
                            // set the number of datapoints to show for each plot and the
                            // logging interval.
                            m_settings.PointsPerView = Convert.ToInt32(points[0]);
                            // A conversion failure is swallowed; if only the interval fails,
                            // PointsPerView has already been changed.
                            m_settings.LogInterval = Convert.ToInt32(points[1]);
                        }
                    }
                    catch
                    {
                    }
                }

                // get plot type.
                configItems = m_config.GetElement(CNF_PLOT_TYPE, key, "");
                if ( !string.IsNullOrEmpty(configItems) )
                {
                    m_settings.plotType = configItems;
                }
            }
        }

        /// <summary>
        /// state must be exactly "TRUE" or "FALSE"; any other value only marks the configuration as
        /// changed.
        /// </summary>
        private void SelectParameter(string paramName, string state)
        {
            StringDictionary lineEntry;
            // Has the user checked a parameter? or unchecked it?
            switch (state)
            {
                case "TRUE":
                    // [user checked the parameter]. 

                    // Search parameters for a match.
                    if (!m_settings.parameterSettings.TryGetValue(paramName, out lineEntry))
                    {
                        // No match. Create a new entry for this parameter.
                        lineEntry = new StringDictionary();
                        // An entry created here has no LINEID, unlike entries made in
                        // BuildMenuPage or GetStoredConfig.
                        m_settings.parameterSettings[paramName] = lineEntry;
                    }
                    // Activate plotting for this parameter.
                    lineEntry[SELECTED] = "true";
                    NamedEventArgs eventArgs = new NamedEventArgs("MenuItem", "UnitPlot.view_button", "Visible", true);
                    // Checking any parameter shows the view button.
                    Syncronized.Event("Mmi", "Button.Show").Raise(this, eventArgs);
                    break;

                case "FALSE":
                    // [User unchecked the parameter]

                    // Search for matching parameter
                    if (m_settings.parameterSettings.TryGetValue(paramName, out lineEntry))
                    {
                        // Attribute found. Deactivate the plotting of this parameter.
                        lineEntry.Remove(SELECTED);
                    }

                    // hide the view menu button if this is the last active parameter.
                    bool shouldShowButton = false;
                    // The button stays visible while any entry still carries the selected marker.
                    foreach (StringDictionary sd in m_settings.parameterSettings.Values)
                    {
                        shouldShowButton = shouldShowButton || sd.ContainsKey(SELECTED);
                    }
                    if (!shouldShowButton)
                    {
                        eventArgs = new NamedEventArgs("MenuItem", "UnitPlot.view_button", "Visible", false);
                        Syncronized.Event("Mmi", "Button.Show").Raise(this, eventArgs);
                    }
                    break;
            }

            // remember that the config has changed.
            this.m_configChanged = true;
        }

        /// <summary>
        /// Does nothing for a parameter without an entry. The preference is stored as "color" plus
        /// the entry's LINEID, e.g. "color2"; an entry without LINEID gives just "color", because
        /// the missing key reads as null.
        /// </summary>
        public void SetLineColor(string paramName, string color)
        {
            // Save the color for this paramName.
            StringDictionary lineEntry;
            if (m_settings.parameterSettings.TryGetValue(paramName, out lineEntry))
            {
                lineEntry[PLOTCOLOR] = color;

                // Store user preference
                this.m_config.SetElement("PlotterSetupControl", PLOTCOLOR + lineEntry[LINEID], color);
                this.m_config.Save();
                m_configChanged = true;
            }
        }

        /// <summary>
        /// Handle MMI plugin interface call
        /// </summary>
        public void SetView(string dataPoints)
        {
            // dataPoints is a point count from the page; a non-numeric value makes Convert throw
            // before anything changes. The count is persisted together with the log interval as
            // "points,interval".
            m_settings.PointsPerView = Convert.ToInt32(dataPoints);
            this.m_configChanged = true;

            string key = "_" + m_unitType.Replace('?', '_').Replace(' ', '_');
            m_config.SetElement(CNF_POINTS_VIEW, key, m_settings.PointsPerView.ToString() + "," + m_settings.LogInterval.ToString());
            m_config.Save();
        }

        private void Parameter_WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Each load restarts node numbering so ids in the fresh page start again at 2.
            m_PageFinished = true;
            m_treeId = 1;
            if (m_Parameter != null)
            {
                ShowOptionPage();
            }
        }

        private void Parameter_WebBrowser_DocumentTitleChanged(object sender, EventArgs e)
        {
            // Same as the load handler, so a title change also rebuilds the page.
            m_PageFinished = true;
            m_treeId = 1;
            if (m_Parameter != null)
            {
                ShowOptionPage();
            }
        }

        private void OnInitPage(object sender, NamedEventArgs baseValue)
        {
            // Acts only when the selected unit name or type differs from the current one;
            // selecting the same unit again leaves everything as it is.
            string unitName = baseValue.Value("UnitID", "");
            string unitType = baseValue.Value("Type", "");

            // is it time to change unit.
            if (m_unitName != unitName || m_unitType != unitType)
            {
                // The type must be set before the lookups and before GetStoredConfig, which builds
                // its key from it.
                m_unitType = unitType;

                // is there any old setup for this unit.
                if (!m_PlotterSettings.TryGetValue(unitName, out m_settings))
                {
                    // is there any old setup for this unit type.
                    if (PlotterSetupControl.m_PlotterTypeSettings.TryGetValue(m_unitType, out m_settings))
                    {
                        // copy the type setting for the current unit.
                        m_settings = new UnitPlotterSetupState(m_settings);
                    }
                    else
                    {
                        // create a new settings for this unitType.
                        m_settings = new UnitPlotterSetupState(m_unitType);
                        // Fills the fresh settings from stored configuration for this type.
                        GetStoredConfig();
                    }
                }
                else
                {
                    // is there someting to plot with this plotter ?
                    if (m_settings.parameterSettings.Count == 0)
                    {
                        // load config settings for this unit type.
                        UnitPlotterSetupState pt;
                        if (m_PlotterTypeSettings.TryGetValue(m_unitType, out pt))
                        {
                            // copy the type setting for the current unit.
                            m_settings = new UnitPlotterSetupState(pt);
                        }
                    }
                }
                // The same object is registered for the type and the unit, so the next unit of
                // this type starts from a copy of these settings.
                m_PlotterTypeSettings[unitType] = m_settings;
                m_PlotterSettings[unitName] = m_settings;
                m_ParameterSettings = new System.Collections.Specialized.NameValueCollection();
                m_settings.IsRunning = false;
                // All subscriptions are dropped and state reset before subscribing again for the
                // new unit; m_unitName is set first because several subscriptions below are keyed
                // by it.
                Syncronized.UnSubscribe();
                m_Parameter = null;
                m_PageFinished = false;
                m_unitLoggerStarted = false;
                

                m_unitName = unitName;
                m_unitNetwork = baseValue.Value("Network", "");

                Syncronized.Subscribe(
                    "ProductKey", 
                    "List", 
                    new NamedEventHandler(OnProductKeyList));

                // Must precede the Parameter.Object subscription, which needs m_ProductKey.
                InitProductKey();

                Syncronized.Subscribe(
                    "UnitLog.Start",
                    m_unitName,
                    new NamedEventHandler(OnUnitLogStart));

                Syncronized.Subscribe(
                    "Parameter.Object",
                    m_ProductKey.ProductTypeID(m_unitType), 
                    new NamedEventHandler(OnParameterList));

                Syncronized.Subscribe(
                    "Unit.Value.List", 
                    m_unitName, 
                    new NamedEventHandler(OnValueList));

                Syncronized.Subscribe(
                    "Navigation", 
                    "Select.Unit",
                    new NamedEventHandler(OnInitPage));

                Syncronized.Subscribe(
                    "Unit.Parameter.Delete", 
                    m_unitType,
                    new NamedEventHandler(OnDeleteUnit));

                Syncronized.Subscribe(
                    "Navigation", 
                    "Select.Network", 
                    new NamedEventHandler(OnSelectNetwork));

                Syncronized.Subscribe("Mmi.View",
                        m_unitName, new NamedEventHandler(OnStartButton));

                Syncronized.Subscribe("Mmi", "Menu", new NamedEventHandler(OnMmiMenu));

                Syncronized.Subscribe(
                    "Error.unit",
                    this.m_unitName, 
                    new NamedEventHandler(OnUnitError));

                Syncronized.Subscribe(
                    "UnitLog.Stop",
                    this.m_unitName, 
                    new NamedEventHandler(OnPlotterStop));
            }
        }

        /// <summary>
        /// Takes the logger's parameter list and interval, drops settings for parameters the logger
        /// no longer records, reloads the page if it was loaded, and shows the view button when a
        /// selection remains.
        /// </summary>
        private void OnUnitLogStart(object sender, NamedEventArgs baseValue)
        {
            object defaultObject = null;
            int logInterval = baseValue.Value("LogInterval", 0);
            System.Collections.Specialized.NameValueCollection nameValueCollection =
                baseValue.Value("Parameters", defaultObject) as System.Collections.Specialized.NameValueCollection;

            // copy the logger parameter set recieved with this event.
            m_ParameterSettings = new System.Collections.Specialized.NameValueCollection(nameValueCollection);

            // Remove any old configurations not found in new logger parameter set.
            bool found;
            // A Dictionary cannot be changed while it is being enumerated, so each pass removes at
            // most one stale key and restarts until a pass finds none.
            do
            {
                found = false;
                foreach (string paramName in m_settings.parameterSettings.Keys)
                {
                    if (m_ParameterSettings[paramName] == null)
                    {
                        m_settings.parameterSettings.Remove(paramName);
                        found = true;
                        break;
                    }
                }
            }
            while (found);

            // remember state of logger. Last state for this unit can be lost during
            // application reset.
            m_unitLoggerStarted = true;

            // A new interval clears PointsPerView so GetViewMenuLine picks the first valid window
            // again.
            if(m_settings.LogInterval != logInterval )
            {
                m_settings.PointsPerView = 0;
                m_settings.LogInterval = logInterval;
            }

            // Reloads only a page that has finished loading; the flags are cleared so the load
            // handler rebuilds it.
            if (m_PageFinished)
            {
                m_PageFinished = false;
                m_optionPageFinished = false;
                OpenDocument();
            }
            // make sure the page is showing at least one plot in the navigation menu.
            bool shouldShowButton = false;
            foreach (StringDictionary sd in m_settings.parameterSettings.Values)
            {
                shouldShowButton = shouldShowButton || sd.ContainsKey(SELECTED);
            }
            // Marking the configuration changed makes the next view request broadcast the restored
            // selection.
            if (shouldShowButton)
            {
                // notify config change.
                m_configChanged = true;
                NamedEventArgs button = new NamedEventArgs("MenuItem", "UnitPlot.view_button", "Visible", shouldShowButton);
                Syncronized.Event("Mmi", "Button.Show").Raise(this, button);
            }
        }

        private void OnValueList(object sender, NamedEventArgs baseValue)
        {
            object defaultObject = null;
            Dictionary<string, ParameterDataItem> dictionary =
                baseValue.Value("ValueList", defaultObject) as Dictionary<string, ParameterDataItem>;
            // The values feed the attribute lookups made while building the tree.
            m_ParmInfo.Values = dictionary;

            // Reloads only while the tree has not been built successfully and the page has loaded.
            if (!m_optionPageFinished && m_PageFinished)
            {
                OpenDocument();
            }
        }

        private void OnProductKeyList(object sender, NamedEventArgs baseValue)
        {
            // Get product key from profile, use it                          
            if (InitProductKey() && m_ShowOptions)
            {
                m_PageFinished = false;
                m_optionPageFinished = false;
                OpenDocument();
            }
        }

        private void OnParameterList(object sender, NamedEventArgs baseValue)
        {
            object defaultObject = null;
            // we need to do this to keep the parameter up to date.
            IParameter newParameter = baseValue.Value("Parameter", defaultObject) as IParameter;
            // has the parameters changed.
            if (newParameter != null && newParameter != m_Parameter)
            {
                m_Parameter = newParameter;
                if (m_ShowOptions)
                {
                    m_optionPageFinished = false;
                    OpenDocument();
                }
            }
        }

        private void OnDeleteUnit(object sender, NamedEventArgs baseValue)
        {
            string unitName = baseValue.Value("UnitID", "");

            // Only the deletion of the current unit matters: the start button is hidden, the page
            // emptied and the control goes back to listening for unit selection alone.
            if (this.m_unitName == unitName)
            {
                NamedEventArgs eventArgs = new NamedEventArgs("MenuItem", "UnitPlot.start_button", "Visible", false);
                Syncronized.Event("Mmi", "Button.Show").Raise(this, eventArgs);

                m_unitName = "";
                setup_webBrowser.Document.Body.InnerHtml = "";
                Syncronized.UnSubscribe();
                Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
            }
        }

        private void OnSelectNetwork(object sender, NamedEventArgs baseValue)
        {
            // Leaves the current unit and keeps only the network and unit selection subscriptions.
            m_unitName = "";
            Syncronized.UnSubscribe();
            Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));
            Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
        }

        private void OnStartButton(object sender, NamedEventArgs baseValue)
        {
            NamedEventArgs eventArgs;

            // "UnitPlot.view" broadcasts the settings when needed; "UnitPlot.stop" marks the
            // settings not running and announces the stop for this unit.
            switch (baseValue.Value("MenuItem", ""))
            {
                case "UnitPlot.view":
                    BroadcastSettings();
                    break;

                case "UnitPlot.stop":
                    m_settings.IsRunning = false;
                    eventArgs = new NamedEventArgs(
                        "UnitID", m_unitName,
                        "Network", m_unitNetwork,
                        "Type", m_unitType);
                    Syncronized.Event("UnitPlot.Stop", m_unitName).Raise(this, eventArgs);
                    break;

            }

        }

        private void OnMmiMenu(object sender, NamedEventArgs baseValue)
        {
            // Acts only while the browser is visible and hosted in a form; the title is set first
            // so print output carries the unit name.
            if (setup_webBrowser.Visible && this.ParentForm != null)
            {
                setup_webBrowser.Document.Title = String.Format(Resources.MMIPlug_in.LG_PrintHeader, m_unitName);
                switch (baseValue.Value("MenuItem", ""))
                {

                    case "show_page_setup_dialog":
                        setup_webBrowser.ShowPageSetupDialog();
                        break;

                    case "show_print_dialog":
                        setup_webBrowser.ShowPrintDialog();
                        break;

                    case "show_print_preview_dialog":
                        setup_webBrowser.ShowPrintPreviewDialog();
                        break;

                    case "show_export_dialog":
                        setup_webBrowser.ShowSaveAsDialog();
                        break;
                }
            }
        }

        private void OnUnitError(object sender, NamedEventArgs baseValue)
        {
            if (setup_webBrowser.Visible && this.ParentForm != null)
            {
                object defaultObject = null;
                string eventID = baseValue.Value("EventID", "");
                Exception ex = baseValue.Value("Exception", defaultObject) as Exception;

                // Only a failed log file open is reported, with the exception's message in an
                // error box.
                switch (eventID)
                {
                    case "open_logfile_failed":
                        MessageBox.Show(this,
                            ex.Message,
                            Resources.MMIPlug_in.LG_OpenErrorHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
            }
        }

        private void OnPlotterStop(object sender, NamedEventArgs baseValue)
        {
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Standard designer cleanup of the component container before the base class disposes
            // the control.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the browser fills the control with no margin.
        /// </summary>
        private void InitializeComponent()
        {
            setup_webBrowser = new WebBrowser();
            this.SuspendLayout();
            // 
            // setup_webBrowser
            // 
            setup_webBrowser.AllowWebBrowserDrop = false;
            setup_webBrowser.Dock = DockStyle.Fill;
            setup_webBrowser.IsWebBrowserContextMenuEnabled = false;
            setup_webBrowser.Location = new Point(0, 0);
            setup_webBrowser.Margin = new Padding(0);
            setup_webBrowser.MinimumSize = new Size(20, 20);
            setup_webBrowser.Name = "setup_webBrowser";
            setup_webBrowser.Size = new Size(598, 392);
            setup_webBrowser.TabIndex = 0;
            // 
            // PlotterSetupControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(setup_webBrowser);
            this.Margin = new Padding(0);
            this.Name = "PlotterSetupControl";
            this.Size = new Size(598, 392);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
