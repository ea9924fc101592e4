/*
 * Renders a unit's parameter tree as HTML in a hosted WebBrowser and lets the user read and edit
 * values, with a plotter control beside it for temperature-logger data. Selecting a unit through
 * the event bus resets state and subscribes to that unit's value lists, timeouts, errors, page
 * changes and menu commands. BuildPage writes the whole page for the current parameter directory;
 * once it has finished, new value lists only set a flag and a 500 ms timer calls UpdatePage, which
 * patches entries through JavaScript functions on the page. Page script calls back into the public
 * methods through window.external, and every IValue evaluation reads the shared m_ParmInfo context
 * (values, row index, access level, min/max mode). The control also keeps baud-rate auto-connect
 * entries in an XML file at a fixed path and runs a read-then-write copy between two applications
 * of the same unit.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;

using CoreModules;
using Renrenia;
using ALRATO;
using Logger;
using MMIPlugin.Resources;
using Plotter;
using Tools;

using Color=System.Drawing.Color;

#endregion



namespace MMIPlugin
{
	/// <summary>
	/// ComVisible is needed because the constructor sets ObjectForScripting to this instance, and
	/// WebBrowser only exposes COM-visible objects to page script as window.external.
	/// </summary>
	[ComVisible(true)]
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public class ParameterPageControl : UserControl
	{
		/// <summary>
		/// Standard designer dispose: releases the components container when disposing from code,
		/// then lets the base UserControl release its child controls and handle.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}




		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			Parameter_WebBrowser = new System.Windows.Forms.WebBrowser();
			saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			plot = new PlotterDisplayControl();
			SuspendLayout();
			// 
			// Parameter_WebBrowser
			// 
			Parameter_WebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			Parameter_WebBrowser.Location = new System.Drawing.Point(0, 0);
			Parameter_WebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			Parameter_WebBrowser.Name = "Parameter_WebBrowser";
			Parameter_WebBrowser.Size = new System.Drawing.Size(651, 376);
			Parameter_WebBrowser.TabIndex = 0;
			// 
			// saveFileDialog1
			// 
			saveFileDialog1.DefaultExt = "htm";
			saveFileDialog1.FileName = "parameter";
			saveFileDialog1.Filter = "Parameter File  (*.htm)|*.htm";
			saveFileDialog1.SupportMultiDottedExtensions = true;
			//
			//Plotter
			//
			plot.Dock = DockStyle.Fill;
			plot.Location = new Point(0, 0);
			plot.Name = XML_PLOTTYPE;
			plot.Size = new Size(651, 376);
			plot.TabIndex = 1;
			// 
			// ParameterPageControl
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Controls.Add(Parameter_WebBrowser);
			Controls.Add(plot);
			Margin = new System.Windows.Forms.Padding(0);
			Name = "ParameterPageControl";
			Size = new System.Drawing.Size(651, 376);
			VisibleChanged += ParameterPageControl_VisibleChanged;
			ResumeLayout(false);
		}

		#endregion


		#region Private Constants

		/// <summary>
		/// Attribute names looked up on IValue nodes with Attributes.Attribute; XML_VALUE is also
		/// the key passed to String, Double and Object to evaluate a node against m_ParmInfo.
		/// </summary>
		private const string XML_DISPLAY_NAME = "dname";
		private const string XML_VALUE = "value";
		private const string XML_NAME = "name";
		private const string XML_DISPLAY = "display";
		private const string XML_HELP = "help";
		private const string XML_UNIT = "unit";
		private const string XML_DEFAULT = "default";
		private const string XML_MIN = "min";
		private const string XML_MAX = "max";
		private const string XML_TYPE = "type";
		private const string XML_INIT = "init";
		private const string XML_WRITE = "write";
		private const string XML_NEXTSTATE = "state";
		private const string XML_VISIBLE = "visible";
		private const string XML_VALID = "valid";
		private const string XML_EXPR = "expr";
		private const string XML_ALIGN = "align";
		private const string XML_STEP = "step";
		private const string XML_COMMAND_NAME = "command";
		private const string XML_SHOW_PLOT = "showplot";
		private const string XML_PLOTTEXT = "plottext";
		private const string XML_PLOTUNIT = "plotunit";
		private const string XML_PLOTCOLOR = "plotcolor";
		/// <summary>
		/// "plot" serves three purposes: the plotter control's Name, the attribute holding a line's
		/// plot type, and the "Plot_Type" value sent with every plot event.
		/// </summary>
		private const string XML_PLOTTYPE = "plot";
		private const string XML_PLOTY = "ploty";
		private const string XML_PLOTX = "plotx";
		/// <summary>
		/// Line type values stored in Plotstate.LineType; GetTempPlotData picks
		/// XML_LINETYPE_CONSTANT when a line has no Linetype attribute and its size attribute is
		/// "0".
		/// </summary>
		private const string XML_PLOT_LINETYPE = "Linetype";
		private const string XML_LINETYPE_CONSTANT = "Constant";
		private const string XML_LINETYPE_CUSTOM = "Custom";
		private const string XML_LINE_WIDTH = "linewidth";
		private const string XML_LINESIZE = "size";
		private const string XML_NUMERIC_PLOT = "isnumericplot";
		private const string XML_ACTION = "action";

		/// <summary>
		/// Both paths are relative to Application.StartupPath: the first is loaded into the browser
		/// at construction, the second is the HTML header that SaveDocument writes before the page
		/// body.
		/// </summary>
		private const string DOCUMENT_NAME = @"Documents\Parameter.htm";
		private const string SAVE_DOCUMENT_NAME = @"Documents\Parameter.tpl";
		private const string LOGGER_NAME = "UnitLog";
		/// <summary>
		/// Keys of the per-line StringDictionary that GetTempPlotData stores in
		/// Plotstate.parameterSettings.
		/// </summary>
		private const string LINEID = "$line";
		private const string SELECTED = "$selected";
		private const string PLOTTYPE = "$plottype";
		private const string PLOTCOLOR = "color";

		#endregion Private Constants

		#region Member Variables

		/// <summary>
		/// Designer container handed to Dispose; InitializeComponent does not fill it, so Dispose
		/// checks it for null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.WebBrowser Parameter_WebBrowser;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        /// <summary>
        /// Set by BuildTableFrame: true when the table has no isnumericplot attribute or it
        /// evaluates to "0". It makes BuildTable reverse the log rows and RefreshTempLoggerPlot
        /// send only new rows instead of the whole set.
        /// </summary>
        private bool isTimePlot;

		private PlotterDisplayControl plot;

		/// <summary>
		/// Parameter tree for the current product type; null until OnParameterList supplies one,
		/// and most build and update paths return early while it is null.
		/// </summary>
		private IParameter m_Parameter = null;
		/// <summary>
		/// Evaluation context passed to every IValue call: holds the received Values dictionary,
		/// the Index map of current row per struct table, the access level and the Min/Max mode
		/// flags.
		/// </summary>
		private ParameterData m_ParmInfo;
		/// <summary>
		/// Values dictionary from the previous value list; UpdatePage compares struct entries
		/// against the current one to skip tables whose data did not change.
		/// </summary>
		private Dictionary<string, ParameterDataItem> m_OldParmValues;
		private ProductKey m_ProductKey;
		/// <summary>
		/// True after BuildPage finished without errors. While true, incoming value lists only set
		/// m_changed and the update timer patches the page instead of rebuilding it.
		/// </summary>
		private bool m_PageFinished = false;
		/// <summary>
		/// Set by UpdatePage before BuildTable; BuildTable applies the alternating style to the
		/// first cell it writes and clears it again.
		/// </summary>
		private bool m_applyStyle;
		/// <summary>
		/// Set when BuildPage has written new body HTML; each caller then refreshes the browser and
		/// clears the flag.
		/// </summary>
		private bool m_reloadPage;
		/// <summary>
		/// Period in milliseconds of the one-shot update timer; OnUpdateHandler re-arms it after
		/// every tick, so ticks never overlap.
		/// </summary>
		private int m_updateInterval = 500;
		/// <summary>
		/// Event module through which subscriptions, events, logging and timer callbacks are
		/// routed; UnSubscribe() with no argument drops every subscription made through it.
		/// </summary>
		private EventModule Syncronized = new EventModule("UnitPageControl");
		/// <summary>
		/// Copy-application state: source and destination nodes chosen in OnCopyApplication, the
		/// handler subscribed for the read and write replies, the status dialog, the bytes read and
		/// written for comparison, and a flag that blocks a second copy while one runs.
		/// </summary>
		private IValue m_SourceApp = null;
		private IValue m_DestinationApp = null;
		private EventHandler m_CopyAppHandler = null;
		private CopyApplicationDlg m_dialog;
		private byte[] m_ReadData = null;
		private byte[] m_WrittenData = null;
		private bool m_IsCopyAppRunning = false;

		private string m_unitType;
		private string m_productName;
		private string m_unitName;
		private string m_unitNetwork;
		/// <summary>
		/// Unit name remembered when a refresh key press is handled; while it is set, further
		/// refresh presses are ignored and OnDeleteUnit listens for the unit coming back.
		/// OnInitPage clears it.
		/// </summary>
		private string m_refreshUnitName = null;
		private string m_refreshParameterDir = null;
		private string m_parameterDir = "";

		/// <summary>
		/// One-shot timer that puts focus back on the control; created disabled and armed for 500
		/// ms by SetDirectory and OnNewUnit.
		/// </summary>
		private TimerCallback m_FocusHandler = null;
		private System.Threading.Timer m_Timer = null;
		private TimerCallback m_UpdateHandler = null;
		private System.Threading.Timer m_UpdateTimer = null;
		/// <summary>
		/// One pending one-shot timer per parameter name, used to delay the Set request after
		/// up/down clicks so that only the last stepped value is sent.
		/// </summary>
		private Dictionary<string, System.Threading.Timer> m_StepTimers;
		private TimerCallback m_StepHandler = null;
		/// <summary>
		/// Set by OnValueList when new values arrive after the page has finished; OnUpdateHandler
		/// clears it when it runs UpdatePage.
		/// </summary>
		private bool m_changed;
		/// <summary>
		/// Requests a full rebuild when the browser next completes loading or changes title; set by
		/// SetDirectory and SetParameterPage.
		/// </summary>
		private bool m_RefreshPage = false;
        /// <summary>
        /// Collects plotted parameter names and units across GetTempPlotData calls;
        /// OnViewTempLoggerPlot filters and sends them with the plot request.
        /// </summary>
        private UnitLoggerSetupState m_settings = new UnitLoggerSetupState();
        /// <summary>
        /// Values read from "ploty" attributes; AddConstantValues appends them, joined with ';', to
        /// every log row.
        /// </summary>
        private List<string> constLines = new List<string>();
        private Dictionary<String, UnitPlotterSetupState> m_PlotterSettings;
        private UnitPlotterSetupState m_PlotterSetting;
        /// <summary>
        /// Log rows built by BuildTable for tables with showplot "1", in the form
        /// "index;cell;cell;...;".
        /// </summary>
        private System.Collections.ArrayList m_TemplogData;
        /// <summary>
        /// Rows last sent to the plot; RefreshTempLoggerPlot uses the second field of its last row
        /// to find rows that are new.
        /// </summary>
        private ArrayList m_OldDrnData = new ArrayList();
        private ArrayList m_DataToDraw = new ArrayList();
        private UnitPlotterSetupState Plotstate;
        /// <summary>
        /// Smallest and largest third field of the log rows, computed by GetMinandMaxValues for the
        /// plot range.
        /// </summary>
        private double m_Min;
        private double m_Max;
        /// <summary>
        /// IsTLP is set when reading a ploty value failed, and m_TLPRetry lets OnViewTempLoggerPlot
        /// try once more on another thread before giving up.
        /// </summary>
        private bool IsTLP = false;
        private bool m_TLPRetry = false;
		#endregion Member Variables

        #region Constructor / Destructor

		/// <summary>
		/// Order matters: the browser must exist before it is configured, and ObjectForScripting is
		/// set before Url starts navigation so the page script can reach window.external as soon as
		/// it runs.
		/// </summary>
		public ParameterPageControl()
		{

			InitializeComponent();
            

			Parameter_WebBrowser.AllowWebBrowserDrop = false;
			Parameter_WebBrowser.IsWebBrowserContextMenuEnabled = false;
			Parameter_WebBrowser.ObjectForScripting = this;
			Parameter_WebBrowser.DocumentCompleted += Parameter_WebBrowser_DocumentCompleted;
			Parameter_WebBrowser.DocumentTitleChanged += Parameter_WebBrowser_DocumentTitleChanged;
			// The parameter page is loaded from a file beside the executable as an absolute file
			// URI.
			string documents = Path.Combine(Application.StartupPath, DOCUMENT_NAME);

			Parameter_WebBrowser.Url = new Uri(documents, UriKind.Absolute);
			m_ParmInfo = new ParameterData();
			m_StepTimers = new Dictionary<string, System.Threading.Timer>();
			// No access rights until InitProductKey finds a valid product key for the selected
			// unit type.
			m_ParmInfo.Access = ParameterData.UserAccessLevel.None;
			// ParameterData calls back here when a value times out and when it needs an access
			// check during evaluation.
			m_ParmInfo.AddParameterTimeoutHandler(OnParameterTimeout);
			m_ParmInfo.AddAccessHandler(OnHasAccess);
			// Only navigation events are subscribed at first; OnInitPage adds the unit-specific
			// subscriptions once a unit is chosen.
			Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
			Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));

			m_FocusHandler = Syncronized.WrapTimer(OnFocusHandler);
			// Due time -1 creates the timer disabled; the callback is wrapped so it runs through
			// the event module rather than directly on a pool thread.
			m_Timer = new System.Threading.Timer(m_FocusHandler, null, -1, -1);

			m_UpdateHandler = Syncronized.WrapTimer(OnUpdateHandler);
			m_UpdateTimer = new System.Threading.Timer(m_UpdateHandler, null, -1, -1);
			// The update timer is the only one armed here; it fires once and OnUpdateHandler
			// re-arms it.
			m_UpdateTimer.Change(m_updateInterval, -1);

			m_StepHandler = Syncronized.WrapTimer(OnStepHandler);
			// On exit the event loop is stopped and all timers are disposed so no callback fires
			// into a closing application.
			Application.ApplicationExit += Syncronized.WrapHandler(new EventHandler(Application_ApplicationExit));
		}

		#endregion Constructor / Destructor

		#region Event Handlers

		/// <summary>
		/// Handles keys pressed inside the page body. Key code 117 asks the network to refresh this
		/// unit's node, once per unit until the unit is selected again; key code 116 drops every
		/// cached value that is not static.
		/// </summary>
		private void Body_KeyDown(object sender, HtmlElementEventArgs e)
		{
			if (e.KeyPressedCode == 117)
			{
				if (m_refreshUnitName == null)
				{
					// The unit name and directory are remembered so that OnDeleteUnit and
					// OnNewUnit can reselect the same unit when the refreshed node comes back.
					NamedEventArgs args = new NamedEventArgs(
						"UnitID", m_unitName,
						"Network", m_unitNetwork);
					string refresh = string.Format("Network.{0}", m_unitNetwork);
					Syncronized.Event(refresh, "RefreshNode").Raise(this, args);
					m_refreshUnitName = m_unitName;
					m_refreshParameterDir = m_parameterDir;
				}
			}
			else if (e.KeyPressedCode == 116)
			{
				// Keys are collected first because removing entries from a Dictionary while
				// enumerating it throws.
				StringCollection removeList = new StringCollection();
				foreach (KeyValuePair<string, ParameterDataItem> item in m_ParmInfo.Values)
				{
					if (!item.Value.IsStatic)
					{
						removeList.Add(item.Key);
					}
				}
				foreach (string parm in removeList)
				{
					m_ParmInfo.Values.Remove(parm);
				}
			}
		}

		/// <summary>
		/// Shutdown order: stop the event loop, drop subscriptions, then dispose each timer so none
		/// can call back afterwards.
		/// </summary>
		private void Application_ApplicationExit(object sender, EventArgs e)
		{
			Syncronized.EndLoop = true;
			Syncronized.UnSubscribe();
			if (m_UpdateTimer != null)
			{
				m_UpdateTimer.Dispose();
				m_UpdateTimer = null;
			}
			if (m_Timer != null)
			{
				m_Timer.Dispose();
				m_Timer = null;
			}
			foreach (System.Threading.Timer item in m_StepTimers.Values)
			{
				item.Dispose();
			}
			m_StepTimers.Clear();
		}


		/// <summary>
		/// Script-callable method with no effect.
		/// </summary>
		public void OnDebug(string value1, string value2)
		{
		}

		/// <summary>
		/// Called from page script to switch to another parameter directory. Raises
		/// UnitPage.Current, which OnPageSet handles by rebuilding, and arms the focus timer so the
		/// control takes focus again after 500 ms.
		/// </summary>
		public void SetDirectory(string dir)
		{
			m_parameterDir = dir;
			m_RefreshPage = true;
			NamedEventArgs args = new NamedEventArgs(
				"UnitPage", dir,
				"UnitID", m_unitName,
				"Network", m_unitNetwork,
				"ProductName", m_productName);
			EventBus.GetObject("UnitPage").Event("Current").Raise(this, args);
			m_Timer.Change(500, -1);
		}
        /// <summary>
        /// Lets page script write a line to the log under the "Debug" category.
        /// </summary>
        public void Debug(string text)
        { Syncronized.Log("Debug", text); }

		/// <summary>
		/// Switches to the directory that contains a parameter by dropping its last dotted segment,
		/// for example "A.B.C" gives "A.B" and "A" gives "". The page event is raised only when
		/// that directory differs from the current one.
		/// </summary>
		private void SetParameterPage(string parm)
		{
			string parentDir = "";
			string[] path = parm.Split('.');
			if (path.Length > 1)
			{
				parentDir = string.Join(".", path, 0, path.Length - 1);
			}
			if (m_parameterDir != parentDir)
			{
				m_parameterDir = parentDir;
				m_RefreshPage = true;
				NamedEventArgs args = new NamedEventArgs(
					"UnitPage", parentDir,
					"UnitID", m_unitName,
					"Network", m_unitNetwork,
					"ProductName", m_productName);
				EventBus.GetObject("UnitPage").Event("Current").Raise(this, args);
			}
		}

		/// <summary>
		/// Writes "True" or "False" (bool.ToString) into the first child of every UpdateBaudRate
		/// element. The stream is closed before Save so the same path can be rewritten; exceptions
		/// are not caught here and reach the caller.
		/// </summary>
		public void UpdateXML(bool status)
		{
			XmlDataDocument doc = new XmlDataDocument();
			doc.XmlResolver = null;
			FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
			doc.Load(fs);

			XmlNodeList brotags = doc.GetElementsByTagName("UpdateBaudRate");
			for (int i = 0; i <= brotags.Count - 1; i++)
			{
				brotags.Item(i).ChildNodes.Item(0).InnerText = status.ToString();
			}
			fs.Close();
			doc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
		}

		/// <summary>
		/// Clears the text of the first or second child named "BDR_" plus the rate, for example
		/// "BDR_9600", in every TriedBaudRate element; any error is swallowed.
		/// </summary>
		private static void AddBaudRate(string baudRate)
		{
			try
			{
				XmlDataDocument doc = new XmlDataDocument();
				doc.XmlResolver = null;
				FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
				doc.Load(fs);

				XmlNodeList brotags = doc.GetElementsByTagName("TriedBaudRate");
				for (int i = 0; i <= brotags.Count - 1; i++)
				{
					if (brotags.Item(i).ChildNodes.Item(0).Name.ToString() == "BDR_" + baudRate)
					{
						brotags.Item(i).ChildNodes.Item(0).InnerText = "";
					}
					else if (brotags.Item(i).ChildNodes.Item(1).Name.ToString() == "BDR_" + baudRate)
					{
						brotags.Item(i).ChildNodes.Item(1).InnerText = "";
					}
				}
				   
				fs.Close();
				doc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
			}
			catch (Exception){
				
			}
		}

		/// <summary>
		/// Called from page script by radio buttons, buttons and menus. Raises Unit.Parameter.Set
		/// on the event named by the product type ID; string parameters send the text unchanged,
		/// others send a double, falling back to the text when conversion fails, for example "12.5"
		/// sends 12.5 and "abc" sends "abc".
		/// </summary>
		public void SetItemValue(string objectname, string Value)
		{
			// Nothing is sent while no unit is selected; a null value from script becomes an empty
			// string.
			if (!string.IsNullOrEmpty(m_unitName))
			{
				IValue item = m_Parameter.Parameter.Attributes.Object(objectname);
				if (Value == null)
				{
					Value = "";
				}
				if (item.Attributes.DataType == DataType.STRING ||
					item.Attributes.DataType == DataType.ANSISTRING)
				{
					NamedEventArgs args = new NamedEventArgs(
						"Name", objectname,
						"Data", Value,
						"UnitID", m_unitName);
					EventBus.GetObject("Unit.Parameter.Set").Event(m_ProductKey.ProductTypeID(m_unitType)).Raise(this, args);
				}
				else
				{
					try
					{
						NamedEventArgs args = new NamedEventArgs(
							"Name", objectname,
							"Data", Convert.ToDouble(Value),
							"UnitID", m_unitName);
						EventBus.GetObject("Unit.Parameter.Set").Event(m_ProductKey.ProductTypeID(m_unitType)).Raise(this, args);
					}
					catch
					{
						NamedEventArgs args = new NamedEventArgs(
							"Name", objectname,
							"Data", Value,
							"UnitID", m_unitName);
						EventBus.GetObject("Unit.Parameter.Set").Event(m_ProductKey.ProductTypeID(m_unitType)).Raise(this, args);
					}
				}
			}
            // When auto-connect is enabled in the configuration file and the name contains
            // BaudRate or BPS, the new rate is recorded for the network: "1" maps to 9600, "2" to
            // 19200 and any other value to an empty string. Errors here are swallowed.
            try{
            bool status = GetAutoConnectStatus();
            if (status == true)
            {
                if ((objectname.Contains("BaudRate")) || (objectname.Contains("BPS")))
                {
                    string bauchange = string.Empty;
                    if (Value == "1")
                    {
                        bauchange = "9600";
                    }
                    else if (Value == "2")
                    {
                        bauchange = "19200";
                    }
                    AddNetworkNode(m_unitNetwork, bauchange);
                }
            }
            }catch(Exception){
            
            }
		}

		/// <summary>
		/// Stores a baud rate for a network under an element named after the network with
		/// backslashes and dots removed plus "_RTU", for example "COM1.Net" gives "COM1Net_RTU". An
		/// existing element is updated; otherwise a new one is inserted before the last child of
		/// Configuration/AutoConnectNetwork.
		/// </summary>
		private static void AddNetworkNode(string networkName, string bdrate)
		{
			try{
			FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
			XmlDataDocument doc = new XmlDataDocument();
			doc.XmlResolver = null;
			doc.Load(fs);
			string tempName = networkName.Replace(@"\", "");
			tempName = tempName.Replace(".", "");
			XmlElement NameNode = doc.CreateElement(tempName + "_RTU");
			NameNode.InnerText = bdrate;

			XmlNode newNode = doc.SelectSingleNode("Configuration/AutoConnectNetwork");
			XmlNodeList testnodes = doc.GetElementsByTagName(tempName + "_RTU");
		   
			if (testnodes.Count > 0)
			{
				testnodes[0].InnerText = bdrate;
			}
			else
			{
				newNode.InsertBefore(NameNode, newNode.LastChild);
			}
			fs.Close();
			doc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
			}catch(Exception){
			
			}
		}

		/// <summary>
		/// Returns true only when a child named "checked" (compared case-insensitively) of an
		/// AutoConnectNetwork element has the text "TRUE" in any case; a missing file, element or
		/// any error gives false.
		/// </summary>
		private static bool GetAutoConnectStatus()
		{
			try{
			XmlDataDocument Doc = new XmlDataDocument();
			Doc.XmlResolver = null;
			FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			Doc.Load(fs);
			XmlNodeList brotags = Doc.GetElementsByTagName("AutoConnectNetwork");
			for (int i = 0; i <= brotags.Count - 1; i++)
			{
				for (int j = 0; j <= brotags[i].ChildNodes.Count; j++)
				{
					if (brotags[i].ChildNodes.Item(j).Name.ToUpper() == "checked".ToUpper())
					{
						string status =  brotags[i].ChildNodes.Item(j).InnerText;
						fs.Close();
						if (status.ToUpper() == "TRUE")
						{
							return true;
						}
						else
						{
							return false;
						}
					}
				}
			}
			}catch(Exception){}
			return false;
		}

		/// <summary>
		/// Exports the current page as an HTML file. The suggested name comes from the directory's
		/// display name, or the directory with dots replaced by underscores; the filter text
		/// includes the unit name with dots, colons and spaces replaced by underscores, so "Unit
		/// 1:A" gives "Unit_1_A".
		/// </summary>
		private void SaveDocument()
		{
			IValue application = m_Parameter.Parameter.Attributes.Object(m_parameterDir);
			IValue dname = application.Attributes.Attribute(XML_DISPLAY_NAME);
			if (dname != null)
			{
				saveFileDialog1.FileName =
					dname.String(XML_VALUE, m_ParmInfo).Trim();
			}
			else
			{
				saveFileDialog1.FileName = m_parameterDir.Replace('.', '_');
			}
			string unitFileName = m_unitName.Replace('.', '_').Replace(':', '_').Replace(' ', '_');
			saveFileDialog1.Filter = string.Format(MMIPlug_in.LF_Filter, unitFileName);
			if (saveFileDialog1.ShowDialog(this) == DialogResult.OK)
			{
				try
				{
					// The file is overwritten, not appended to; it receives the Unicode header
					// template, the live body HTML and closing tags, so the export shows the
					// values currently displayed.
					using (StreamWriter writer = new StreamWriter(saveFileDialog1.FileName, false))
					{
						string template = Path.Combine(Application.StartupPath, SAVE_DOCUMENT_NAME);
						writer.Write(File.ReadAllText(template, System.Text.Encoding.Unicode));
						writer.Write(Parameter_WebBrowser.Document.Body.InnerHtml);
						writer.Write("</body></html>");
						writer.Flush();
						writer.Close();
					}
				}
				catch (Exception exception)
				{
					Syncronized.Log("Exception", "Save page failed!", exception);
					MessageBox.Show(
						this,
						exception.Message,
						MMIPlug_in.PP_SaveFailedHeader,
						MessageBoxButtons.OK,
						MessageBoxIcon.Hand);
				}
			}
		}


		/// <summary>
		/// Updates an enum entry already on the page without rebuilding it. The current key is read
		/// from the node's "" attribute; how it is pushed depends on the display attribute,
		/// matching the three forms BuildEnumMenu writes.
		/// </summary>
		private void UpdateEnum(IValue parent, IValue en, string unit, string defVal)
		{
			IValue item = en.Attributes.Attribute("");
			string value = item.String(XML_VALUE, m_ParmInfo).ToString();
			IValue disp = en.Attributes.Attribute(XML_DISPLAY);
			string dispstr = "";
			if (disp != null)
			{
				dispstr = disp.String(XML_VALUE, m_ParmInfo);
			}
			switch (dispstr)
			{
				// Radio ids are "parent.key", the same ids BuildEnumMenu gives each input, so
				// SetRadioState can find and check or uncheck each one.
				case "radio":
					{
						foreach (KeyValuePair<string, IValue> it in en.Attributes.Items)
						{
							if (it.Key != XML_DEFAULT)
							{
								string state;
								if (value == it.Key)
								{
									state = "true";
								}
								else
								{
									state = "false";
								}
								Parameter_WebBrowser.Document.InvokeScript(
									"SetRadioState", new string[] { string.Format("{0}.{1}", parent.Name, it.Key), state });
							}
						}
						break;
					}
				// Button forms are regenerated whole because the caption and the value sent on
				// click both depend on the current key.
				case "button":
					{
						string html = BuildEnumMenu(parent, en, "");
						Parameter_WebBrowser.Document.InvokeScript(
							"SetHtml", new string[] { parent.Name, html });
						break;
					}
				default:
					{
						// Menus pass the current key, unit text and default text to
						// SetSelectedIndex.
						Parameter_WebBrowser.Document.InvokeScript(
							"SetSelectedIndex", new string[] { parent.Name, value, unit, defVal });
						break;
					}
			}
		}

		/// <summary>
		/// Builds the HTML for an enum as radio buttons, buttons or a select menu, chosen by the
		/// enum's display attribute. Items whose visible attribute evaluates to 0 are left out, and
		/// an item's label is its value attribute or, without one, its key.
		/// </summary>
		private string BuildEnumMenu(IValue parent, IValue en, string help)
		{
			StringBuilder element = new StringBuilder();
			IValue node = null, item;
			string text;
			string dispstr = "";
			IValue disp = en.Attributes.Attribute(XML_DISPLAY);
			if (disp != null)
			{
				dispstr = disp.String(XML_VALUE, m_ParmInfo);
			}
			Dictionary<string, IValue>.Enumerator it = en.Attributes.Items.GetEnumerator();
			IValue valueNode = en.Attributes.Attribute("");
			string value = valueNode.String(XML_VALUE, m_ParmInfo).ToString();
			switch (dispstr)
			{
				// Each non-default item becomes a radio input whose click calls
				// SetItemValue(parent, key); the input whose key equals the current value is
				// checked.
				case "radio":
					{
						element.Append(@"<table width='100%'><tr><td width='30%'></td><td width='70%'>");
						while (it.MoveNext())
						{
							node = it.Current.Value;
							IValue visible = node.Attributes.Attribute(XML_VISIBLE);
							if (visible != null)
							{
								double isVisible = visible.Double(XML_VALUE, m_ParmInfo);
								if (isVisible == 0)
								{
									continue;
								}
							}
							item = node.Attributes.Attribute(XML_VALUE);
							if (item == null)
							{
								text = it.Current.Key;
							}
							else
							{
								text = item.String(XML_VALUE, m_ParmInfo);
							}
							if (it.Current.Key != XML_DEFAULT)
							{
								string state;
								if (value == it.Current.Key)
								{
									state = "checked='true' ";
								}
								else
								{
									state = "";
								}
								element.AppendFormat("<div class='radioInput' >" +
									"<input id='{1}.{2}' name='{1}' type='radio' {3} onclick=\"window.external.SetItemValue('{1}','{2}')\" />" +
									"&nbsp;{0}</div>", HttpUtility.HtmlEncode(text), parent.Name, it.Current.Key, state);
							}
						}
						element.Append("</td></tr></table>");
						break;
					}
				// Button form. The node is found by the current value, then by "default"; if
				// neither exists the result is empty. Without a "next" attribute one button is
				// written per visible non-default item; with it a single button shows the enum's
				// caption and sends next's value, for example current "1" with next "0" sends
				// SetItemValue(parent,'0').
				case "button":
					{
						string displaytxt = en.String(XML_VALUE, m_ParmInfo);
						string defvalue = en.Attributes.Attribute("").String(XML_VALUE, m_ParmInfo);
						
						// The enum's own value is the caption; when it is empty the current key is
						// shown instead.
						if (string.IsNullOrEmpty(displaytxt))
						{
							displaytxt = defvalue;
						}
						if (!en.Attributes.Items.TryGetValue(defvalue, out node) && !en.Attributes.Items.TryGetValue(XML_DEFAULT, out node))
						{
							break;
						}
						IValue next = node.Attributes.Attribute("next");
						IValue visible;
						if (next == null)
						{
							while (it.MoveNext())
							{
								node = it.Current.Value;
								if (it.Current.Key == XML_DEFAULT)
								{
									continue;
								}
								visible = node.Attributes.Attribute(XML_VISIBLE);
								if (visible != null)
								{
									double isVisible = visible.Double(XML_VALUE, m_ParmInfo);
									if (isVisible == 0)
									{
										continue;
									}
								}
								item = node.Attributes.Attribute(XML_VALUE);
								if (item == null)
								{
									text = it.Current.Key;
								}
								else
								{
									text = item.String(XML_VALUE, m_ParmInfo);
								}
								element.AppendFormat("<input id='{1}.{2}' class='buttonInput' value=\"{0}\" type='button' onclick=\"window.external.SetItemValue('{1}','{2}')\" />",
									HttpUtility.HtmlEncode(text), parent.Name, it.Current.Key);
							}
							break;
						}
						// A hidden node still shows its button, but disabled, with the node's help
						// text as tooltip.
						bool isHide = false;
                        visible = node.Attributes.Attribute(XML_VISIBLE);
                        if (visible != null)
						{
							double isVisible = visible.Double(XML_VALUE, m_ParmInfo);
							if (isVisible == 0)
							{
								isHide = true;
							}
						}
                        IValue helpLbl = node.Attributes.Attribute(XML_HELP);
                        string helptxt = helpLbl != null ? helpLbl.String(XML_VALUE, m_ParmInfo) : "";
					    text = next.String(XML_VALUE, m_ParmInfo);
						if (isHide)
						{
							element.AppendFormat("<input id='{1}.{2}' title='{4}' class='buttonInput' disabled='true' value=\"{0}\" type='button' onclick=\"window.external.SetItemValue('{1}','{3}')\" />",
                                HttpUtility.HtmlEncode(displaytxt), parent.Name, defvalue, text, helptxt);
						}
						else
						{
							element.AppendFormat("<input id='{1}.{2}' title='{4}' class='buttonInput' value=\"{0}\" type='button' onclick=\"window.external.SetItemValue('{1}','{3}')\" />",
                                HttpUtility.HtmlEncode(displaytxt), parent.Name, defvalue, text, helptxt);
						}
						break;
					}
				// Menu form. Text direction comes from the parent's align attribute, else the
				// enum's: "left" gives ltr, "right" gives rtl, anything else no style. Selection
				// changes call the page's OnMenuChange with the parent name.
				default:
					{
						IValue align = parent.Attributes.Attribute(XML_ALIGN);
						if (align == null)
						{
							align = en.Attributes.Attribute(XML_ALIGN);
						}
						string alig = align != null ? align.String(XML_VALUE, m_ParmInfo) : "";
						string txtalign = "";
						switch (alig.ToLower())
						{
							case "left":
								txtalign = "direction: ltr;";
								break;
							case "right":
								txtalign = "direction: rtl;";
								break;
						}
						element.AppendFormat("<select class='selectInput' onchange=\"OnMenuChange('{0}')\" style=\"{1}\">", parent.Name, txtalign);
						while (it.MoveNext())
						{
							node = it.Current.Value;
							IValue visible = node.Attributes.Attribute(XML_VISIBLE);
							if (visible != null)
							{
								double isVisible = visible.Double(XML_VALUE, m_ParmInfo);
								if (isVisible == 0)
								{
									continue;
								}
							}
							item = node.Attributes.Attribute(XML_VALUE);
							if (item == null)
							{
								text = it.Current.Key;
							}
							else
							{
								text = item.String(XML_VALUE, m_ParmInfo);
							}
							// The option for the current key is marked selected. The default item
							// is emitted, and selected, only when the current value is not one of
							// the keys, so a known value never shows a second selected entry.
							if (value != it.Current.Key)
							{
								if (it.Current.Key != XML_DEFAULT)
								{
									element.AppendFormat("<option value=\"{0}\">{1}</option>", it.Current.Key, HttpUtility.HtmlEncode(text));
								}
								else if (!en.Attributes.Items.TryGetValue(value, out item))
								{
									// Add the default item when needed.
									element.AppendFormat("<option value=\"{0}\" selected='selected'>{1}</option>", it.Current.Key, HttpUtility.HtmlEncode(text));
								}
							}
							else
							{

								element.AppendFormat("<option value=\"{0}\" selected='selected'>{1}</option>", it.Current.Key, HttpUtility.HtmlEncode(text));
							}
						}
						element.Append("</select>");
						break;
					}
			}
			return element.ToString();
		}
		/// <summary>
		/// Reads a node's minimum by setting the Min flag on the shared context before evaluating
		/// its value, and resets the flag on every path so later evaluations return normal values.
		/// A missing parameter is rethrown so callers can request it; any other error gives null.
		/// </summary>
		private object GetMin(IValue item)
		{
			object min = null;

			try
			{
				m_ParmInfo.Min = true;
				min = item.Object(XML_VALUE, m_ParmInfo);
				m_ParmInfo.Min = false;
			}
			catch (ParameterMissingException pme)
			{
				m_ParmInfo.Min = false;
				throw pme;
			}
			catch
			{
				m_ParmInfo.Min = false;
			}
			return min;
		}

		/// <summary>
		/// Same scheme as GetMin with the Max flag: the shared context must be back to normal
		/// before anything else evaluates.
		/// </summary>
		private object GetMax(IValue item)
		{
			object max = null;

			try
			{
				m_ParmInfo.Max = true;
				max = item.Object(XML_VALUE, m_ParmInfo);
				m_ParmInfo.Max = false;
			}
			catch (ParameterMissingException pme)
			{
				m_ParmInfo.Max = false;
				throw pme;
			}
			catch
			{
				m_ParmInfo.Max = false;
			}
			return max;
		}

		/// <summary>
		/// Writes up and down buttons only for writable parameters without a "write" attribute that
		/// have a "step" attribute; they call the page's OnItemUp and OnItemDown with the item
		/// name. Otherwise the result is empty and BuildPage keeps a non-breaking space.
		/// </summary>
		private string BuildStepInput(IValue item, Access access)
		{
			StringBuilder builder = new StringBuilder();
			IValue step = null;
			if (access.Write && item.Attributes.Attribute(XML_WRITE) == null)
			{
				step = item.Attributes.Attribute(XML_STEP);
				if (step != null)
				{
					string incbutton = string.Format("<input class='upButton' type='button' onclick=\"OnItemUp('{0}')\"/>", item.Name);
					string decbutton = string.Format("<input class='downButton' type='button' onclick=\"OnItemDown('{0}')\"/>", item.Name);
					builder.AppendFormat(
						"<table width='100%' border='0' style=\"border-collapse: collapse;\" cellpadding='0' cellspacing='0'><tr>" +
						"<td align='center' style=\"height:7;\">{0}</td></tr><tr>" +
						"<td style=\"height:7;\" align='center'>{1}</td></tr></table>",
						incbutton, decbutton);
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Maps the align attribute to a text input CSS class: left, right and center get their own
		/// class, anything else the base class.
		/// </summary>
		private string StringAlign(IValue item)
		{
			IValue align = item.Attributes.Attribute(XML_ALIGN);
			string alig = align != null ? align.String(XML_VALUE, m_ParmInfo) : "";
			
			switch (alig.ToLower())
			{
				case "left":
					return "strInputL";
				case "right":
					return "strInputR";
				case "center":
					return "strInputC";
			}
			return "strInput";
		}

		/// <summary>
		/// Numeric counterpart of StringAlign with the same mapping onto the numInput classes.
		/// </summary>
		private string NumberAlign(IValue item)
		{
			IValue align = item.Attributes.Attribute(XML_ALIGN);
			string alig = align != null ? align.String(XML_VALUE, m_ParmInfo) : "";

			switch (alig.ToLower())
			{
				case "left":
					return "numInputL";
				case "right":
					return "numInputR";
				case "center":
					return "numInputC";
			}
			return "numInput";
		}

		/// <summary>
		/// Builds the cell for a value: an editable text input when writable, else a paragraph.
		/// item is the parameter and en the node that supplies the displayed value, either its
		/// display attribute or the parameter itself.
		/// </summary>
		private string BuildInput(IValue item, string help, IValue en, Access access)
		{
			StringBuilder builder = new StringBuilder();
			object value = en.Object(XML_VALUE, m_ParmInfo);
			string type = "numInput";
			object min = null;
			object max = null;
			string maxintingeronkeypress = "";
			if (en.Type == ObjType.ENUM)
			{
				type = StringAlign(item);
			}
			else if (item.Type == ObjType.PM)
			{
				if (item.Attributes.DataType != DataType.STRING &&
					item.Attributes.DataType != DataType.ANSISTRING)
				{
					try
					{
						min = GetMin(en);
						max = GetMax(en);
						// A reversed range is swapped first, so min 100 and max 0 are treated as 0
						// to 100.
						if (Convert.ToDouble(max) < Convert.ToDouble(min))
						{
							object val = min;
							min = max;
							max = val;
						}
						type = NumberAlign(item);
						IValue valid = item.Attributes.Attribute(XML_VALID);
						// Out-of-range marking is skipped when a "valid" attribute evaluates to a
						// nonzero whole number; otherwise value 120 with max 100 gets the
						// above-max class and value -5 with min 0 the below-min class.
						if (valid == null || Math.Truncate(valid.Double(XML_VALUE, m_ParmInfo)) == 0)
						{
							if (Convert.ToDouble(min) > Convert.ToDouble(value))
							{
								type = "numInputBelowMin";
							}
							if (Convert.ToDouble(max) < Convert.ToDouble(value))
							{
								type = "numInputAboweMax";
							}
						}
	                    // The key filter receives the character codes of the culture's decimal
	                    // separator and negative sign, for example 46 and 45 for '.' and '-'.
	                    maxintingeronkeypress = string.Format("onkeypress='checkNumKey(\"{0}\",\"{1}\")'", Convert.ToInt32(
	                        Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]), Convert.ToInt32(
	                        Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign[0]));
						help = string.Format(MMIPlug_in.PP_HelpFormat, min, max);
					}
					catch (ParameterMissingException pme)
					{
						throw pme;
					}
					catch
					{
					     maxintingeronkeypress = string.Format("onkeypress='OnKeyDown()'");
					}
				}
				else
				{
				    maxintingeronkeypress = string.Format("onkeypress='OnKeyDown()'");
					type = StringAlign(item);
				}
			}
			else if (en.Type != ObjType.PM)
			{
				type = NumberAlign(item);
				maxintingeronkeypress = string.Format("onkeypress='OnKeyDown()'", item.Name);
			}
			else
			{
				type = NumberAlign(item);
			}
			// Same writability rule as BuildStepInput, so step buttons only appear beside editable
			// inputs.
			if (access.Write && item.Attributes.Attribute(XML_WRITE) == null)
			{
				builder.AppendFormat(
					"<input class='{3}' type='text' value=\"{0}\" {4} ondeactivate=\"OnMenuChange('{1}')\" " +
					"onchange=\"OnMenuChange('{1}')\" onactivate=\"OnFocus()\" onclick=\"OnFocus()\" " +
					"onkeydown=\"OnKey()\" title=\"{2}\"/>",
					HttpUtility.HtmlEncode(value.ToString()), item.Name, help, type, maxintingeronkeypress);
			}
			else
			{
				builder.AppendFormat("<p title=\"{1}\" class='{2}'>{0}</p>",
					HttpUtility.HtmlEncode(value.ToString()), help, type);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Update counterpart of BuildInput: computes the same CSS class and range help and passes
		/// them with the display string, unit and default text to the page's SetEntry. It does not
		/// check access, and errors are swallowed, leaving the class computed so far and no help
		/// text.
		/// </summary>
		private void SetInput(IValue item, IValue en, string unit, string defVal)
		{
			object min = null;
			object max = null;
			string type = "numInput";
			string help = "";
			if (en.Type == ObjType.ENUM)
			{
				type = StringAlign(item);
			}
			else if (item.Attributes.DataType != DataType.STRING &&
				item.Attributes.DataType != DataType.ANSISTRING)
			{
				try
				{
					object value = en.Object(XML_VALUE, m_ParmInfo);
					min = GetMin(en);
					max = GetMax(en);
					if (Convert.ToDouble(max) < Convert.ToDouble(min))
					{
						object val = min;
						min = max;
						max = val;
					}
					type = NumberAlign(item);
					IValue valid = item.Attributes.Attribute(XML_VALID);
					if (valid == null || Math.Truncate(valid.Double(XML_VALUE, m_ParmInfo)) == 0)
					{
						if (Convert.ToDouble(min) > Convert.ToDouble(value))
						{
							type = "numInputBelowMin";
						}
						if (Convert.ToDouble(max) < Convert.ToDouble(value))
						{
							type = "numInputAboweMax";
						}
					}
					help = string.Format(MMIPlug_in.PP_HelpFormat, min, max);
				}
				catch
				{

				}
			}
			else
			{
				type = StringAlign(item);
			}
			Parameter_WebBrowser.Document.InvokeScript(
				"SetEntry", new string[] { item.Name, en.String(XML_VALUE, m_ParmInfo), type, help, unit, defVal });
		}

		/// <summary>
		/// Two anchors, an arrow and the label, both calling the page's OnLink with the node name;
		/// the help text becomes the label's tooltip.
		/// </summary>
		private string BuildLink(string name, string help, string text)
		{
			return string.Format("<a href='#' class='navptr' onclick=\"OnLink('{0}')\">>&nbsp;</a><a href='#' class='navlink' title=\"{2}\" onclick=\"OnLink('{0}')\">{1}</a>",
				name, text, help);
		}

		/// <summary>
		/// Wraps a struct table's rows with a heading row and a header row of column titles. Only
		/// items with a display name get a header cell, in item order; with showplot "1" each
		/// header also gets a graph icon that calls OnViewTempLoggerPlot with the current
		/// directory.
		/// </summary>
		private string BuildTableFrame(IValue en, string header, string body)
		{
			IValue value = null;
			Dictionary<string, IValue>.Enumerator it = en.Attributes.Items.GetEnumerator();
			IValue tableAlign = en.Attributes.Attribute(XML_ALIGN);
			string align = tableAlign != null ? string.Format("style=\"text-align: {0};\"", tableAlign.String(XML_VALUE, m_ParmInfo)) : "";
			IValue showPlot = en.Attributes.Attribute(XML_SHOW_PLOT);
			string showImage = showPlot != null ? showPlot.String(XML_VALUE, m_ParmInfo) : "0";
			IValue timePlot = en.Attributes.Attribute(XML_NUMERIC_PLOT);
			string plotattr = timePlot != null ? timePlot.String(XML_VALUE, m_ParmInfo) : "0";
		    // Side effect read later by BuildTable and RefreshTempLoggerPlot.
		    isTimePlot = plotattr == "0";

			StringBuilder tableElement = new StringBuilder(string.Format("<table style='width: 100%;border-collapse: collapse;'><tr>" +
				   "<td class='heading' colSpan='{0}' {2}>{1}</td></tr></table>", en.Attributes.Items.Count, header.Replace(" ", "&nbsp;"), align));
			tableElement.AppendFormat(string.Format("<table class='sortable' border='0' bordercolor='red' style='width: 100%;border-collapse: collapse;'><tr>"));
		    while (it.MoveNext())
			{
				value = it.Current.Value;
				IValue display = value.Attributes.Attribute(XML_DISPLAY_NAME);
				if (display != null)
				{
					IValue help = value.Attributes.Attribute(XML_HELP);
					string title = (help != null ? help.String(XML_VALUE, m_ParmInfo) : "");
					string displayName = (display.Object(XML_VALUE, m_ParmInfo)).ToString();
				    help = value.Attributes.Attribute(XML_HELP);
					title = (help != null ? help.String(XML_VALUE, m_ParmInfo) : "");
					displayName = (display.Object(XML_VALUE, m_ParmInfo)).ToString();
				    if (showImage == "1")
					{
                        tableElement.AppendFormat("<th title=\"{1}\"><span><IMG id='img0' src='../images/graph.gif' style='width:19px;height:20px; horizontal-align:left ;cursor:hand;' onclick=\"window.external.OnViewTempLoggerPlot('{2}')\"/></span>&nbsp;&nbsp;&nbsp;<span>{0}</span></th>", displayName, title, m_parameterDir);
					}
					else
					{
                        tableElement.AppendFormat("<th title=\"{1}\" style=\"cursor:pointer\"><span style='cursor:pointer' onmouseover=\"this.style.color='Blue'; this.style.textDecoration='underline'\" onmouseout=\"this.style.color='Black'; this.style.textDecoration='none'\">{0}</span></th>", displayName, title);					
					}
				}
			}
			tableElement.AppendFormat("</tr>{0}</table>", body);

			return tableElement.ToString();
		}

		/// <summary>
		/// Opens the temperature-logger plot for a directory. It reads the log interval, collects
		/// line settings and constant values from each non-empty struct child, then raises the
		/// events that show the plot page and send the data. If a constant value could not be read,
		/// it retries once on another thread and afterwards returns silently.
		/// </summary>
		public void OnViewTempLoggerPlot(string parameterDir)
		{
            IsTLP = false;
			IValue node = null;
            const int drainLineID = 0;
            double loginterval = 0;
            ArrayList templogdata = new ArrayList(); 
            templogdata = m_TemplogData;
            
            Plotstate = new UnitPlotterSetupState(m_unitType);
            // The background thread evaluates the log interval and, on failure, asks for the
            // parameter; the two-second sleep delays the second evaluation so a reply can arrive
            // first.
            Thread test = new Thread(RequestLogInterval);
            test.Start();
            Thread.Sleep(2000);
            loginterval = EvaluateLoginterval();
		    IValue value = m_Parameter.Parameter.Attributes.Object(parameterDir);
            
            Dictionary<string, IValue>.Enumerator itemIt = value.Attributes.Items.GetEnumerator();
            while (itemIt.MoveNext())
            {
                // Once a ploty read has failed, the remaining structs are skipped.
                if (IsTLP == false)
                {
                    node = itemIt.Current.Value;
                    if (node.Type == ObjType.STRUC)
                    {
                        int acc = node.Attributes.Items.Count;
                        if (acc > 0)
                        {
                            constLines = GetTempPlotData(node.Name, node, parameterDir, drainLineID);
                            // templogdata refers to the same list as m_TemplogData and
                            // AddConstantValues edits rows in place, so the stored log rows get
                            // the constant values too.
                            templogdata = AddConstantValues(constLines, templogdata) as ArrayList;
                            m_OldDrnData = templogdata;
                        }
                    }
                }
            }
            
		    if (IsTLP == true)
            {
                // The second consecutive failure clears the retry flag and stops; otherwise
                // DisplayPlot calls this method again on the UI thread.
                if (m_TLPRetry)
                {
                    m_TLPRetry = false;
                    return;
                }
                m_TLPRetry = true;
                List<object> list = new List<object> { parameterDir };
                Thread TLPthread = new Thread(DisplayPlot);
                TLPthread.Start(list);
            }
		    else
            {
                m_TLPRetry = false;
                NamedEventArgs args1 = new NamedEventArgs(
                                "UnitID", m_unitName,
                                "Type", m_unitType,
                                "Network", m_unitNetwork);
                Syncronized.Event("Navigation", "Select.Unit").Raise(this, args1);

                NamedEventArgs args2 = new NamedEventArgs(
                    "MenuItem", "ParameterPage",
                    "Visible", true,
                    "Network", m_unitNetwork);
                Syncronized.Event("Mmi", "Page").Raise(this, args2);

                NamedEventArgs args3 = new NamedEventArgs(
                    "MenuItem", "parameterpage.close_button",
                    "Visible", true);
                Syncronized.Event("Mmi", "Button.Show").Raise(this, args3);

                Plotstate.plotType = "combined";
                Plotstate.LogInterval = (int)loginterval;
                Plotstate.PointsPerView = 20;
                Plotstate.Update = true;
                // A copy of the collected names is filtered: keys that are not lines of this plot
                // are removed, except LINE.NUMBER and PC.TIME. AllKeys returns an array, so
                // removing while looping over it is allowed.
                NameValueCollection nv = new NameValueCollection(m_settings.parameterSettings);
                foreach (string item in nv.AllKeys)
                {
                    string newitem = item.ToString();
                    if ((newitem.ToUpper() != "LINE.NUMBER") && (newitem.ToUpper() != "PC.TIME"))
                    {
                        if (Plotstate.parameterSettings.ContainsKey(newitem) == false)
                            nv.Remove(newitem);
                    }
                }
                // The plot range is taken from the third field of the log rows.
                string[] len = GetTempLogdata(templogdata) as string[];
                
                GetMinandMaxValues(len);
                Plotstate.MinValue = m_Min;
                Plotstate.MaxValue = m_Max;

                // A fresh dictionary holds only the current unit's state, which is also sent as
                // the "state" argument.
                m_PlotterSettings = new Dictionary<string, UnitPlotterSetupState>();
                m_PlotterSetting = m_PlotterSettings[m_unitName] = Plotstate;
                Thread.Sleep(500);

                NamedEventArgs args = new NamedEventArgs(
                "UnitID", m_unitName,
                "Type", m_unitType,
                "Network", m_unitNetwork,
                "Parameters", nv,
                "Data", len,
                "PointsPerView", Plotstate.PointsPerView,
                "Update", Plotstate.Update,
                XML_NEXTSTATE, m_PlotterSetting);
                args.Add("TempLogger", true);
                args.Add("Timeplot", isTimePlot);
                args.Add("Units", m_settings.parameterUnits);
                args.Add("PlotTittle", parameterDir);
                args.Add("SelectedParmeterGroup", parameterDir);
                args.Add("LogInterval", Plotstate.LogInterval);
                args.Add("Plot_Type", XML_PLOTTYPE);
                args.Add("HscrollVal", 0);
                Syncronized.Event("Temperature", "Plot").Raise(this, args);
                m_parameterDir = parameterDir;
                // Bring the plot to front.
                Invoke((MethodInvoker)(() => plot.BringToFront()));
		    }
               
		}

        /// <summary>
        /// The rounded result is not stored; the method has an effect only through its catch, which
        /// raises Unit.Parameter.Request with the exception message as the parameter name.
        /// </summary>
        public void RequestLogInterval()
        {
            IValue logIntervalVal = null;
            try
            {
                IValue templogger = m_Parameter.Parameter.Attributes.Object("ACC.TEMPLOGGER");
                logIntervalVal = templogger.Attributes.Items["LogInterval"];
                int logAddr = logIntervalVal.Attributes.Address;
                object value1 = logIntervalVal.Object(XML_VALUE, m_ParmInfo);
                Math.Round(Convert.ToDouble(value1) * 60);
                return;
            }
            catch (Exception exp)
            {
                string exceptionMessage = exp.Message;
                NamedEventArgs argument = new NamedEventArgs(
                "Name", exceptionMessage,
                "UnitID", m_unitName);
                Syncronized.Event("Unit.Parameter.Request", m_ProductKey.ProductTypeID(m_unitType)).Raise(this, argument);
                return;
            }    
        }

        /// <summary>
        /// Returns ACC.TEMPLOGGER.LogInterval multiplied by 60 and rounded, for example 2.5 gives
        /// 150. On failure it raises a parameter request and returns 0.
        /// </summary>
        public double EvaluateLoginterval()
        {
            IValue logIntervalVal = null;
            double logInterval = 0;
            try
            {
                IValue templogger = m_Parameter.Parameter.Attributes.Object("ACC.TEMPLOGGER");
                logIntervalVal = templogger.Attributes.Items["LogInterval"];
                int logAddr = logIntervalVal.Attributes.Address;
                object value1 = logIntervalVal.Object(XML_VALUE, m_ParmInfo);
                logInterval = Math.Round(Convert.ToDouble(value1) * 60);
                
            }
            catch (Exception exp)
            {
                string exceptionMessage = exp.Message;
                NamedEventArgs argument = new NamedEventArgs(
                "Name", exceptionMessage,
                "UnitID", m_unitName);
                Syncronized.Event("Unit.Parameter.Request", m_ProductKey.ProductTypeID(m_unitType)).Raise(this, argument);
            }
            return logInterval;
        }

        /// <summary>
        /// Thread entry used for the retry: the first list element is the directory, and Invoke
        /// runs OnViewTempLoggerPlot on the UI thread, blocking this thread until it returns.
        /// </summary>
        public void DisplayPlot(Object value)
        {
            List<Object> paramdetails = (List<Object>)value;
            string parameterDir = Convert.ToString(paramdetails[0]);
            Invoke((MethodInvoker)(() => OnViewTempLoggerPlot(parameterDir)));
        }

	    /// <summary>
	    /// Reads plot attributes of each item in a struct into per-item arrays, registers plotted
	    /// names and units in m_settings, adds a line description to Plotstate for each item with a
	    /// colour or display name, and returns the constant values read from ploty attributes. Line
	    /// ids start at lineID and increase by one per line. It also sets m_PageFinished.
	    /// </summary>
	    public List<string> GetTempPlotData(string itemname, IValue en, string parameterDir, int lineID)
        {
            m_PageFinished = true;
            List<string> constLines = new List<string>();
            try
            {
                IValue item = null, help, displayName, plotText, plotUnit, plotColor, plotType, lineType, width, size, ploty;
                int index = 0;
                string[] dispname = new string[en.Attributes.Items.Count];
                string[] helpdata = new string[en.Attributes.Items.Count];
                string[] plotTextValue = new string[en.Attributes.Items.Count];
                string[] unit = new string[en.Attributes.Items.Count];
                string[] color = new string[en.Attributes.Items.Count];
                string[] plotTypeValue = new string[en.Attributes.Items.Count];
                string[] lineTypeValue = new string[en.Attributes.Items.Count];
                string[] lineWidth = new string[en.Attributes.Items.Count];
                string[] lineSize = new string[en.Attributes.Items.Count];
                Dictionary<string, IValue>.Enumerator it = en.Attributes.Items.GetEnumerator();
                index = 0;
                while (it.MoveNext())
                {
                    item = it.Current.Value;
                    help = item.Attributes.Attribute(XML_HELP);
                    helpdata[index] = (help != null ? help.String(XML_VALUE, m_ParmInfo) : "");
                    displayName = item.Attributes.Attribute(XML_DISPLAY_NAME);
                    dispname[index] = (displayName != null ? displayName.String(XML_VALUE, m_ParmInfo) : "");
                    plotText = item.Attributes.Attribute(XML_PLOTTEXT);
                    plotTextValue[index] = (plotText != null ? plotText.String(XML_VALUE, m_ParmInfo) : "");
                    if (plotText != null)
                    {
                        m_settings.parameterSettings[it.Current.Key] = it.Current.Key.ToString();
                    }
                    plotUnit = item.Attributes.Attribute(XML_PLOTUNIT);
                    unit[index] = (plotUnit != null ? plotUnit.String(XML_VALUE, m_ParmInfo) : "");
                    plotColor = item.Attributes.Attribute(XML_PLOTCOLOR);
                    color[index] = (plotColor != null ? plotColor.String(XML_VALUE, m_ParmInfo) : "");
                    plotType = item.Attributes.Attribute(XML_PLOTTYPE);
                    plotTypeValue[index] = (plotType != null ? plotType.String(XML_VALUE, m_ParmInfo) : "");
                    lineType = item.Attributes.Attribute(XML_PLOT_LINETYPE);
                    lineTypeValue[index] = (lineType != null ? lineType.String(XML_VALUE, m_ParmInfo) : "");
                    width = item.Attributes.Attribute(XML_LINE_WIDTH);
                    lineWidth[index] = (width != null ? width.String(XML_VALUE, m_ParmInfo) : "1");
                    size = item.Attributes.Attribute(XML_LINESIZE);
                    lineSize[index] = (size != null ? size.String(XML_VALUE, m_ParmInfo) : "");
                    ploty = item.Attributes.Attribute(XML_PLOTY);
                    if (ploty != null)
                    {
                        m_settings.parameterSettings[it.Current.Key] = it.Current.Key.ToString();
                    }
                    // A unit is recorded only when both plotunit and plottext are present and
                    // non-empty.
                    if (plotUnit != null && unit[index] != string.Empty && plotText != null && plotTextValue[index] != string.Empty)
                    {
                        m_settings.parameterUnits[it.Current.Key] = unit[index];
                    }
                    // Constant values come from items whose ploty attribute is a string and whose
                    // display name is not "Value"; the evaluated number is truncated to an integer
                    // and stored as text.
                    if (ploty != null && ploty.Type == ObjType.STRING && dispname[index] != "Value")
                    {
                        try
                        {
                            int parmAddr = Convert.ToInt32(item.Double(XML_PLOTY, m_ParmInfo));
                            if (string.IsNullOrEmpty((parmAddr).ToString()))
                            {
                                IsTLP = true;
                            }
                            else
                            {
                                constLines.Add(Convert.ToString(parmAddr));
                                IsTLP = false;
                            }
                        }
                        catch (Exception exp)
                        {
                            string exceptionMessage = exp.Message;
                            IsTLP = true;
                            NamedEventArgs argument = new NamedEventArgs(
                                "Name", exceptionMessage,
                                "UnitID", m_unitName);
                            Syncronized.Event("Unit.Parameter.Request", m_ProductKey.ProductTypeID(m_unitType)).Raise(this, argument);
                            Thread.Sleep(3000);
                            int parmAddr = Convert.ToInt32(item.Double(XML_PLOTY, m_ParmInfo));
                            constLines.Add(Convert.ToString(parmAddr));
                        }
                    }

                    // Line settings are added only while no constant read has failed.
                    if(IsTLP == false)
                    {
                        if (lineType == null)
                        {
                            if (size != null && lineSize[index] == "0")
                            {
                                lineTypeValue[index] = XML_LINETYPE_CONSTANT;
                            }
                        }

                        if ((color[index] != null && color[index] != string.Empty) || dispname[index] != "")
                        {
                            StringDictionary line = new StringDictionary();
                            line[PLOTCOLOR] = color[index];
                            line[LINEID] = lineID.ToString();
                            line[SELECTED] = "true";
                            line[XML_LINE_WIDTH] = lineWidth[index];

                            // Every line overwrites Plotstate.LineType, so the last line added
                            // decides it.
                            Plotstate.LineType = lineTypeValue[index];

                            Plotstate.parameterSettings[it.Current.Key] = line;
                            lineID++;
                        }
                    }
                    index++;
                }
                

            }
            catch (Exception exception)
            {
                Syncronized.Log("Exception", "Exception for getting temp plot data " + this.Name, exception);
            }
            return constLines;
        }

        /// <summary>
        /// Joins the constant values with ';' and appends them to each row that does not already
        /// hold them, for example ["12","7"] gives "12;7" and row "3;25.1;" becomes "3;25.1;12;7".
        /// A single value is compared against the row's fields rather than its text. Rows are
        /// changed in place and the same list is returned.
        /// </summary>
        public object AddConstantValues(List<string> constLines, ArrayList tempLogdata)
        {
            if (constLines.Count > 0)
            {
                string constValues = string.Empty;
                foreach (string value in constLines)
                {
                    if (constValues == string.Empty)
                    {
                        constValues += value;
                    }
                    else
                    {
                        constValues = constValues + ";" + value;
                    }
                }
                if (!string.IsNullOrEmpty(constValues))
                {
                    for (int i = 0; i < tempLogdata.Count; i++)
                    {
                        if (constValues.Contains(";"))
                        {
                            if (!tempLogdata[i].ToString().Contains(constValues))
                            {
                                tempLogdata[i] = tempLogdata[i].ToString() + constValues;
                            }
                        }
                        else
                        {
                            string[] tempParms = tempLogdata[i].ToString().Split(';');
                            if (!tempParms.Contains(constValues))
                            {
                                tempLogdata[i] = tempLogdata[i].ToString() + constValues;
                            }
                        }   
                    }
                }
            }

            return tempLogdata;
        }

        /// <summary>
        /// Converts the row list to a string array; ArrayList.ToArray with typeof(string) throws if
        /// any element is not a string.
        /// </summary>
        public object GetTempLogdata(ArrayList logData)
        {
            string[] lineArr = logData.ToArray(typeof(string)) as string[];
            return lineArr;
        }

	    /// <summary>
	    /// Takes the third field of each row as a number, sorts the numbers and keeps the first and
	    /// last, for example rows "2;t;21.5;" and "1;t;19.0;" give 19.0 and 21.5. On any error it
	    /// only logs, and m_Min and m_Max keep their earlier values.
	    /// </summary>
	    public void GetMinandMaxValues(string[] lineArr)
	    {
	        try
	        {
                double[] tempLine = this.StringToInt(lineArr) as double[];
                double[] sortLine = ApplyBubbleSorting(tempLine) as double[];
                m_Min = sortLine[0];
                m_Max = sortLine[sortLine.Length - 1];
	        }
            catch(Exception error)
	        {
                Syncronized.Log("Error", "Error occured in sortvalues in Page Parameter" + error.Message.ToString(), error);
	        }
	    }

        /// <summary>
        /// Parses field index 2 of each ';'-separated row with the current culture; rows with no
        /// such field or an unparsable one are logged and stay 0 in the result.
        /// </summary>
        public object StringToInt(string[] linestrArr)
        {
            string tempstrPoint = string.Empty;
            double tempPoints = 0;
            double[] tempLine = new double[linestrArr.Length];
            for (int i = 0; i < linestrArr.Length; i++)
            {
                string[] line = linestrArr[i].Split(';');
                try
                {
                    tempstrPoint = line[2].ToString();
                    tempPoints = double.Parse(tempstrPoint);
                    tempLine[i] = tempPoints;
                }
                catch (Exception error)
                {
                    Syncronized.Log("Error", "Value not in correct formatt! error in function StringToint in page parameter " + error.Message.ToString(), error);
                }
            }
            return tempLine;
        }

        /// <summary>
        /// Sorts the array in place into ascending order with n-1 passes of adjacent swaps and
        /// returns the same array.
        /// </summary>
        public object ApplyBubbleSorting(double[] lineArr)
        {
            try
            {
                for (int j = 1; j < lineArr.Length; j++)
                {
                    for (int i = 0; i < lineArr.Length - 1; i++)
                    {
                        if (lineArr[i] > lineArr[i + 1])
                        {
                            Swap(lineArr, i);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Syncronized.Log("Error", "Error occured while applying bubble sorting! error in function ApplyBubbleSorting in page parameter " + error.Message.ToString(), error);
            }
            return lineArr;
        }
        /// <summary>
        /// Exchanges the element at Index with the one after it.
        /// </summary>
        public void Swap(double[] ar, int Index)
        {
            try
            {
                double Temp = ar[Index];
                ar[Index] = ar[Index + 1];
                ar[Index + 1] = Temp;
            }
            catch (Exception error)
            {
                Syncronized.Log("Error", "Error occured in function Swap in page parameter " + error.Message.ToString(), error);
            }
        }

        /// <summary>
        /// Called after each timed UpdatePage. Nothing happens without log data and earlier drawn
        /// data, when the newest row is "0", or when the plot is not active. Time plots receive
        /// only rows newer than the last drawn one, one event per row; other plots receive all rows
        /// at once.
        /// </summary>
        private void RefreshTempLoggerPlot()
        {
            int size, tempsize;
            string previousDataTime;
            if (m_TemplogData != null && m_TemplogData.Count > 0 && m_OldDrnData.Count > 0)
            {
                if (m_TemplogData[m_TemplogData.Count - 1].ToString().Trim(';') == "0")
                {
                    return;
                }
                if (plot.IsActiveTempLogger == true)
                {
                    if (isTimePlot == true)
                    {
                        size = m_TemplogData.Count;
                        // The second field of the last drawn row is the marker: rows are walked
                        // from the end backwards until one contains it, so new rows are collected
                        // newest first.
                        previousDataTime = m_OldDrnData[m_OldDrnData.Count - 1].ToString().Split(';')[1];
                        for (int i = size - 1; i >= 0; i--)
                        {
                            if (m_TemplogData[i].ToString().Contains(previousDataTime))
                            {
                                break;
                            }
                            m_DataToDraw.Add(m_TemplogData[i].ToString());
                        }
                        m_DataToDraw = AddConstantValues(constLines, m_DataToDraw) as ArrayList;
                        // From here on the drawn data refers to the current log list.
                        m_OldDrnData = m_TemplogData;
                        tempsize = m_DataToDraw.Count;
                        for (int i = 0; i < tempsize; i++)
                        {
                            string inputData = m_DataToDraw[i] as string;
                            
                            NamedEventArgs args = new NamedEventArgs(
                                "UnitID", m_unitName,
                                "Data", inputData,
                                "Plot_Type", XML_PLOTTYPE,
                                XML_NEXTSTATE, m_PlotterSetting);
                            Syncronized.Event("TemperaturePlot.Entry", m_unitName).Raise(this, args);
                        }
                        m_DataToDraw.Clear();
                    }
                    else
                    {
                        string[] lineArr = m_TemplogData.ToArray(typeof(string)) as string[];

                        NamedEventArgs args = new NamedEventArgs(
                                "UnitID", m_unitName,
                                "Data", lineArr,
                                "Plot_Type", XML_PLOTTYPE,
                                XML_NEXTSTATE, m_PlotterSetting);
                        Syncronized.Event("TemperaturePlot.Refresh", m_unitName).Raise(this, args);
                    }
                }
            }
        }

		private string BuildAttrTableFrame(IValue en, string body)
		{
			IValue value;
			Dictionary<string, IValue>.Enumerator it = en.Attributes.Attr.GetEnumerator();
			StringBuilder builder = new StringBuilder();
			string display;
			IValue align = en.Attributes.Attribute(XML_ALIGN);
			string alig = align != null ? string.Format("style=\"text-align: {0};\"", align.String(XML_VALUE, m_ParmInfo)) : "";
			builder.Append("<table id='mytable' width='100%' class='tableClass' cellspacing='0' border='0'><thead><tr>");
			while (it.MoveNext())
			{
				value = it.Current.Value;
				if (it.Current.Key != "@THIS" &&
					it.Current.Key != XML_VISIBLE &&
					it.Current.Key != XML_ALIGN)
				{
					display = value.String(XML_VALUE, m_ParmInfo);
					display = display.Replace(" ", "&nbsp;");
					if (it.Current.Key == XML_DISPLAY)
					{
						builder.AppendFormat("<th width='35%' id='Parameter_{0}'>{1}</th>", it.Current.Key, display);
					}
					else if (it.Current.Key == XML_DISPLAY_NAME)
					{
						builder.AppendFormat("<th id='Parameter_{0}' {2}>{1}</th>", it.Current.Key, display, alig);
					}
					else
					{
						builder.AppendFormat("<th id='Parameter_{0}'>{1}</th>", it.Current.Key, display);
					}
				}
			}
			builder.AppendFormat("</tr></thead><tbody>{0}</tbody></table>", body);
			return builder.ToString();
		}

		/// <summary>
		/// Renders a struct as a table with en.Attributes.Len rows. A first pass gathers each
		/// item's CSS classes and help text; for each row, setting m_ParmInfo.Index for this struct
		/// makes every item evaluate to that row's value. A row is left out as soon as any item's
		/// visible attribute evaluates to 0, and only items with a display attribute get cells.
		/// </summary>
		private string BuildTable(string itemname, IValue en, string header)
		{
			IValue item = null;
			Dictionary<string, IValue>.Enumerator it;
			StringBuilder tableElement = new StringBuilder();
			StringBuilder rowElement;
			IValue display, align, helptext, plotElement;
			bool pass;
			int row = 0, i;
			string text;
			string[] styleClass = new string[en.Attributes.Items.Count];
			string[] rowClass = new string[en.Attributes.Items.Count];
			string[] colClass = new string[en.Attributes.Items.Count];
			string[] help = new string[en.Attributes.Items.Count];
			it = en.Attributes.Items.GetEnumerator();
			i = 0;
		    // Log rows are rebuilt from scratch with each table.
		    m_TemplogData = new ArrayList();
            while (it.MoveNext())
			{
				item = it.Current.Value;
				align = item.Attributes.Attribute(XML_ALIGN);
				text = align != null ? align.String(XML_VALUE, m_ParmInfo) : "";
				switch (text.ToLower())
				{
					case "left":
						styleClass[i] = "customTableL";
						rowClass[i] = "TablerowLeft";
						colClass[i] = "TableColLeft";
						break;
					case "right":
						styleClass[i] = "customTableR";
						rowClass[i] = "TablerowRight";
						colClass[i] = "TableColRight";
						break;
					case "center":
						styleClass[i] = "customTableC";
						rowClass[i] = "TablerowCenter";
						colClass[i] = "TableColCenter";
						break;
					default:
						styleClass[i] = "customTableC";
						rowClass[i] = "TablerowCenter";
						colClass[i] = "TableColCenter";
						break;
				}
				helptext = item.Attributes.Attribute(XML_HELP);
				help[i] = (helptext != null ? helptext.String(XML_VALUE, m_ParmInfo) : "");
				i++;
			}
			var rowCount = en.Attributes.Len;
            var tempCount = rowCount;
			for (int z = 0; z < en.Attributes.Len; z++)
			{
				rowElement = new StringBuilder();
				rowElement.AppendFormat("<tr id='{0}{1}'>", itemname, z);
				it = en.Attributes.Items.GetEnumerator();
				// The row index is stored under the struct name, the same key that item
				// evaluations use to pick the element of this row.
				m_ParmInfo.Index[itemname] = z;
				i = 0;
				pass = true;
                plotElement = en.Attributes.Attribute(XML_SHOW_PLOT);
                string checkTime = plotElement != null ? plotElement.String(XML_VALUE, m_ParmInfo) : "0";
                string tempLogData = "";
				while (it.MoveNext())
				{
					IValue visible = it.Current.Value.Attributes.Attribute(XML_VISIBLE);
					if (visible != null && Math.Truncate(visible.Double(XML_VALUE, m_ParmInfo)) == 0)
					{
						pass = false;
						break;
					}
					item = it.Current.Value.Attributes.Attribute(XML_DISPLAY);
					if (item != null)
					{
						string timestamp = "";
						string[] getvalue = new string[3];
						string[] date = new string[3];
						string[] time = new string[2];
						try
						{
							// When an item's help text mentions "timestamp", its text "a/b/c h:mm
							// X" becomes a sort key of the third, first and second date fields
							// followed by hour, minute and "00", each single digit padded with a
							// leading zero, for example "3" becomes "03". The key is used as
							// sorttable_customkey so the column sorts by time.
							if (help[i].ToLower().Contains("timestamp"))
							{
								getvalue = item.String(XML_VALUE, m_ParmInfo).Split(' ');
								if (getvalue.Length >= 2)
								{
									if (getvalue[0].Contains("/"))
									{
										date = getvalue[0].Split('/');
									}
									if (getvalue[1].Contains(":"))
									{
										time = getvalue[1].Split(':');
									}
									if (date.Length == 3 && time.Length == 2)
									{
										if (date[0].Length == 1)
										{
											date[0] = "0" + date[0];
										}
										if (date[1].Length == 1)
										{
											date[1] = "0" + date[1];
										}
										if (time[0].Length == 1)
										{
											time[0] = "0" + time[0];
										}
										if (time[1].Length == 1)
										{
											time[1] = "0" + time[1];
										}
										timestamp = date[2];
										timestamp = timestamp + date[0];
										timestamp = timestamp + date[1];
										if (getvalue[2].ToUpper() == "PM")
										{
											int temptime;
											if (time[0] == "12")
											{
												temptime = Convert.ToInt32(time[0]) + 12;
											}
											else
											{
												temptime = Convert.ToInt32(time[0]) + 24;
											}
											timestamp = timestamp + (temptime).ToString();
											timestamp = timestamp + time[1];
											timestamp = timestamp + "00";
										}
										else
										{
											timestamp = timestamp + time[0];
											timestamp = timestamp + time[1];
											timestamp = timestamp + "00";
										}
									}
								}
							}
						}
						catch (Exception exp)
						{
							Syncronized.Log("Exception", "BuildTable for " + this.Name, exp);
						}
						string cellValue = HttpUtility.HtmlEncode(item.String(XML_VALUE, m_ParmInfo));
						string sortKey = HttpUtility.HtmlEncode(timestamp);
						// The alternating class suffix, 0 or 1 by parity of the rows written so
						// far, is applied only to the first cell after UpdatePage set
						// m_applyStyle.
						if (m_applyStyle)
						{
							if (row % 2 == 1)
							{
								if (timestamp != "")
								{
									rowElement.AppendFormat("<td sorttable_customkey='{3}'  class='{2}1' title=\"{1}\">{0}</td>",
										cellValue, help[i], styleClass[i], sortKey);
								}
								else
								{
									rowElement.AppendFormat("<td  class='{2}1' title=\"{1}\">{0}</td>",
										cellValue, help[i], styleClass[i]);
								}
							}
							else
							{
								if (timestamp != "")
								{
									rowElement.AppendFormat("<td sorttable_customkey='{3}' class='{2}0' title=\"{1}\">{0}</td>",
										cellValue, help[i], styleClass[i], sortKey);
								}
								else
								{
									rowElement.AppendFormat("<td  class='{2}0' title=\"{1}\">{0}</td>",
										cellValue, help[i], styleClass[i]);
								}
							}
							m_applyStyle = false;
						}
						else
						{
							if (timestamp != "")
							{
								// The last item uses the column class and the others the row
								// class, so the last cell can be styled as the table edge.
								if (i == en.Attributes.Items.Count - 1)
								{
									rowElement.AppendFormat("<td sorttable_customkey='{3}' class='{2}'  title=\"{1}\">{0}</td>",
										cellValue, help[i], colClass[i], sortKey);
								}
								else
								{
									rowElement.AppendFormat("<td sorttable_customkey='{3}'  class='{2}' title=\"{1}\">{0}</td>",
										cellValue, help[i], rowClass[i], sortKey);
								}
							}
							else
							{
								if (i == en.Attributes.Items.Count - 1)
								{
									rowElement.AppendFormat("<td class='{2}' title=\"{1}\">{0}</td>",
										cellValue, help[i], colClass[i]);
								}
								else
								{
									rowElement.AppendFormat("<td class='{2}' title=\"{1}\">{0}</td>",
										cellValue, help[i], rowClass[i]);
								}
							}

						}
					}
                    // With showplot "1", each displayed value is added to the row's log entry
                    // separated by ';'.
                    if(item != null && checkTime == "1")
                    {
                        if(!string.IsNullOrEmpty(tempLogData))
                        {
                            tempLogData = tempLogData + ";" + item.String(XML_VALUE, m_ParmInfo);
                        }
                        else
                        {
                            tempLogData = item.String(XML_VALUE, m_ParmInfo);
                        }
                    }
                    
					i++;
				}
				if (pass)
				{
					row++;
                    // The index prefix counts down over visible rows only, for example Len 3 with
                    // all rows visible gives 2, 1 and 0.
                    tempCount = tempCount - 1;
                    if(!string.IsNullOrEmpty(tempLogData))
                        m_TemplogData.Add(tempCount + ";" + tempLogData + ";");
                    rowElement.Append("</tr>");
					tableElement.Append(rowElement);
				}
			}
            // Time plots reverse the rows so their indexes ascend.
            if(isTimePlot == true)
            m_TemplogData.Reverse();
            return BuildTableFrame(en, header, tableElement.ToString());
		}

		/// <summary>
		/// Rebuilds the whole page for m_parameterDir. Each child the user may display and whose
		/// visible attribute is not 0 becomes a row whose id is the node name, which UpdatePage
		/// later looks up. Structs fill one spanning cell with their table; other nodes get one
		/// cell per header column. On success the body is replaced and m_PageFinished set;
		/// otherwise the page stays unfinished.
		/// </summary>
		private void BuildPage()
		{
			IValue application = m_Parameter.Parameter.Attributes.Object(m_parameterDir);
			StringBuilder element = new StringBuilder();
			StringBuilder content;
			IValue en = null, dname, vis, help, def, temp;
			string text;
			string table;
			string header = "";
			int i;
			bool ok = true;
			int count = 0;
			int exceptionCount = 0;

			if (application == null)
			{
				Syncronized.Log("Error", "Parameter dir not found: " + m_parameterDir);
				return;
			}
			Dictionary<string, IValue>.Enumerator it = application.Attributes.Items.GetEnumerator();
			while (it.MoveNext())
			{
				// Row indexes are cleared for each node so a struct's row selection does not
				// affect the next node's evaluation.
				m_ParmInfo.Index.Clear();
				i = 0;
				try
				{
					en = it.Current.Value;
					Access access = m_Parameter.GetAccessRights(en.Name, m_ParmInfo.Access);
					if (!access.Display)
					{
						continue;
					}
					vis = en.Attributes.Attribute(XML_VISIBLE);
					if (vis != null && Math.Truncate(vis.Double(XML_VALUE, m_ParmInfo)) == 0)
					{
						continue;
					}
					content = new StringBuilder();
					help = en.Attributes.Attribute(XML_HELP);
					text = (help != null ?
						HttpUtility.HtmlEncode(help.String(XML_VALUE, m_ParmInfo)) : "");
					content.AppendFormat("<tr title=\"{0}\" id='{1}'/>", text, en.Name);
					if (en.Type == ObjType.STRUC)
					{
						// The span equals the number of header columns, for example Attr keys
						// @THIS, dname, display, unit and align give 3.
						foreach (string key in application.Attributes.Attr.Keys)
						{
							switch (key)
							{
								case XML_ALIGN:
								case XML_VISIBLE:
								case "@THIS":
									continue;
								default:
									i++;
									break;
							}
						}
						dname = en.Attributes.Attribute(XML_DISPLAY_NAME);
						header = (dname != null) ? dname.String(XML_VALUE, m_ParmInfo) : en.Name;
						table = BuildTable(en.Name, en, header);
						// Rows alternate between tableCol0 and tableCol1 by how many rows were
						// written before.
						if (count % 2 == 1)
						{
							content.AppendFormat("<td class='tableCol1' colspan='{1}'>{0}</td>", table, i);
						}
						else
						{
							content.AppendFormat("<td class='tableCol0' colspan='{1}'>{0}</td>", table, i);
						}
					}
					else
					{
						foreach (string key in application.Attributes.Attr.Keys)
						{
							table = "&nbsp;";
							switch (key)
							{
								case "@THIS":
								case XML_VISIBLE:
								case XML_ALIGN:
									continue;
								// The display-name column shows a navigation link for groups, a
								// table for structs and a plain label for everything else.
								case XML_DISPLAY_NAME:
									dname = en.Attributes.Attribute(XML_DISPLAY_NAME);
									header = (dname == null ? en.Name : dname.String(XML_VALUE, m_ParmInfo));
									switch (en.Type)
									{
                                       case ObjType.PMGROUP:
											table = BuildLink(en.Name, text, header);
											break;
										case ObjType.STRUC:
											table = BuildTable(en.Name, en, header);
											break;
										default:
											table = string.Format("<p class='classParameter'>&nbsp;&nbsp;{0}</p>",
												header);
											break;
									}
									break;
								case XML_DISPLAY:
									if (en.Type != ObjType.PMGROUP)
									{
										dname = en.Attributes.Attribute(XML_DISPLAY);
										if (dname == null)
										{
											dname = en;
										}
										switch (dname.Type)
										{
											case ObjType.ENUM:
											{
												// An enum is editable only with write access and a
												// nonzero address or an init attribute. An enum
												// whose own display attribute evaluates to "expr"
												// gets a free text input; the rest get
												// BuildEnumMenu. Otherwise a read-only paragraph
												// shows the value.
												if (access.Write)
												{
													if (en.Attributes.Address != 0 ||
														en.Attributes.Attribute(XML_INIT) != null)
													{
														temp = dname.Attributes.Attribute(XML_DISPLAY);
														if (temp != null)
														{
															string expr = temp.String(XML_DISPLAY, m_ParmInfo);
															if (expr.ToLower() == XML_EXPR)
															{
																table = BuildInput(en, text, dname, access);
																break;
															}
															table = BuildEnumMenu(en, dname, text);
															break;
														}
														table = BuildEnumMenu(en, dname, text);
														break;
													}
												}
												table = string.Format(
													"<p title=\"{1}\" class='{2}'/>{0}</p>",
													HttpUtility.HtmlEncode(dname.String(XML_VALUE, m_ParmInfo)),
													text,
													StringAlign(en));
												break;
											}
											case ObjType.STRUC:
												break;
											default:
												table = BuildInput(en, text, dname, access);
												break;
										}
									}
									break;
								case XML_STEP:
									if (en.Type == ObjType.PM)
									{
										string step = BuildStepInput(en, access);
										if (!string.IsNullOrEmpty(step))
										{
											table = step;
										}
									}
									break;
								// Default values are evaluated with an empty key and shown in
								// their own class; a missing default leaves an empty paragraph.
								case XML_DEFAULT:
									if (en.Type != ObjType.PMGROUP)
									{
										def = en.Attributes.Attribute(key);
										if (def != null)
										{
											table = string.Format(
												"<p class='classDefault'>{0}</p>",
												HttpUtility.HtmlEncode(def.String("", m_ParmInfo)));
										}
										else
										{
											table = ("<p class='classDefault'>&nbsp;</p>");
										}
									}
									break;
								default:
									if (en.Type != ObjType.PMGROUP)
									{
										def = en.Attributes.Attribute(key);
										if (def != null)
										{
											table = HttpUtility.HtmlEncode(def.String("", m_ParmInfo));
										}
										else
										{
											table = ("&nbsp;");
										}
									}
									break;
							}
							if (count % 2 == 1)
							{
								content.AppendFormat("<td class='tableCol1' >{0}</td>", table);
							}
							else
							{
								content.AppendFormat("<td class='tableCol0' >{0}</td>", table);
							}
						}
					}
					element.Append(content.ToString());
					element.Append("</tr>");
					count++;
				}
				catch (ParameterMissingException pme)
				{
					ok = false;
					NamedEventArgs args = new NamedEventArgs(
						"Name", pme.Message,
						"UnitID", m_unitName);
					Syncronized.Event("Unit.Parameter.Request", m_ProductKey.ProductTypeID(m_unitType)).Raise(this, args);
					exceptionCount++;
				    if (exceptionCount > 1) {
                        break;
				    }
				}
				catch (Exception exception)
				{
					// Any other error replaces the body with an empty header frame and logs the
					// failing node's XML so its definition can be located.
					Parameter_WebBrowser.Document.Body.InnerHtml = BuildAttrTableFrame(application, "");
					m_reloadPage = true;
					XmlNode node;
					if (en != null)
					{
						node = en.Attributes.Attr["@THIS"].Object(null, null) as XmlNode;
						if (node != null)
						{
							exception = new Exception(node.OuterXml, exception);
						}
					}
					Syncronized.Log("Exception", "BuildPage failed", exception);
					ok = false;
				}
			}
			if (ok)
			{
				// Missing parameters can still surface while the header frame evaluates; they are
				// requested like those in the loop.
				try
				{
					if (Parameter_WebBrowser.Document != null &&
						Parameter_WebBrowser.Document.Body != null)
					{
						Parameter_WebBrowser.Document.Body.InnerHtml = BuildAttrTableFrame(application, element.ToString());
					}
					m_reloadPage = true;
				}
				catch (ParameterMissingException pme)
				{
					ok = false;
					NamedEventArgs args = new NamedEventArgs(
						"Name", pme.Message,
						"UnitID", m_unitName);
					Syncronized.Event("Unit.Parameter.Request", m_ProductKey.ProductTypeID(m_unitType)).Raise(this, args);
				}
				catch (Exception exception)
				{
					Syncronized.Log("Exception", "Un-expected exception!", exception);
					Parameter_WebBrowser.Document.Body.InnerHtml = MMIPlug_in.PL_Working;
					m_reloadPage = false;
				}
			}
			m_PageFinished = ok;
		}

		/// <summary>
		/// Patches the built page with new values. If a node's visibility no longer matches the
		/// page (visible without an element, or hidden with one), the whole page is rebuilt and the
		/// pass ends. Parameters are pushed through SetInput or UpdateEnum; structs are rebuilt
		/// only when their value changed.
		/// </summary>
		private void UpdatePage()
		{
			IValue application = m_Parameter.Parameter.Attributes.Object(m_parameterDir);
			Dictionary<string, IValue>.Enumerator it = application.Attributes.Items.GetEnumerator();
			IValue en = null, disp, temp;
			string text, defaultText;
			Access access;
			HtmlElement id;
			IValue unit;
			string unitstr;
			ParameterDataItem oldItem, newItem;
			string table;
			while (it.MoveNext())
			{
				try
				{
					m_ParmInfo.Index.Clear();
					en = it.Current.Value;
					access = m_Parameter.GetAccessRights(en.Name, m_ParmInfo.Access);
					if (!access.Display)
					{
						continue;
					}
					temp = en.Attributes.Attribute(XML_VISIBLE);
					if (temp != null)
					{
						id = Parameter_WebBrowser.Document.GetElementById(en.Name);
						if (Math.Truncate(temp.Double(XML_VALUE, m_ParmInfo)) != 0)
						{
							if (id == null)
							{
								BuildPage();
								if (m_reloadPage)
								{
									Parameter_WebBrowser.Refresh();
									m_reloadPage = false;
								}
								break;
							}
						}
						else if (id != null)
						{
							BuildPage();
							if (m_reloadPage)
							{
								Parameter_WebBrowser.Refresh();
								m_reloadPage = false;
							}
							break;
						}
					}
					disp = en.Attributes.Attribute(XML_DISPLAY);
					switch (en.Type)
					{
						case ObjType.PM:
						{
							if (disp == null)
							{
								disp = en;
							}
							unit = en.Attributes.Attribute(XML_UNIT);
							text = unit != null ? unit.String(XML_VALUE, m_ParmInfo) : "";
							temp = en.Attributes.Attribute(XML_DEFAULT);
							defaultText = temp != null ? temp.String(XML_VALUE, m_ParmInfo) : "";
							// Writable enums use UpdateEnum unless their display attribute
							// evaluates to "expr"; read-only enums and all other value types use
							// SetInput with the unit and default texts.
							switch (disp.Type)
							{
								case ObjType.ENUM:
									if (access.Write)
									{
										temp = disp.Attributes.Attribute(XML_DISPLAY);
										if (temp != null)
										{
											unitstr = temp.String(XML_DISPLAY, m_ParmInfo);
											if (unitstr.ToLower() != XML_EXPR)
											{
												UpdateEnum(en, disp, text, defaultText);
												break;
											}
											SetInput(en, disp, text, defaultText);
											break;
										}
										UpdateEnum(en, disp, text, defaultText);
										break;
									}
									SetInput(en, disp, text, defaultText);
									break;
								case ObjType.DISPLAY:
								case ObjType.FUNC:
								case ObjType.STRING:
								case ObjType.PM:
								case ObjType.INT:
								case ObjType.DOUBLE:
								case ObjType.OBJECT:
									SetInput(en, disp, text, defaultText);
									break;
							}
							break;
						}
						case ObjType.STRUC:
						{
							// A struct with Refresh 0 is drawn once by BuildPage and never redrawn
							// here.
							if (en.Attributes.Refresh == 0)
							{
								break;	
							}
							// The table is redrawn when either value list lacks the struct or the
							// old and new data differ.
							if (!m_OldParmValues.TryGetValue(en.Name, out oldItem) ||
								!m_ParmInfo.Values.TryGetValue(en.Name, out newItem) ||
								!(oldItem.IsEqual(newItem.Data)))
							{
								disp = en.Attributes.Attribute(XML_DISPLAY_NAME);
								string header = (disp != null) ? disp.String(XML_VALUE, m_ParmInfo) : en.Name;
								m_applyStyle = true;
								table = BuildTable(en.Name, en, header);
								if (m_reloadPage)
								{
									Parameter_WebBrowser.Refresh();
									m_reloadPage = false;
								}
								id = Parameter_WebBrowser.Document.GetElementById(en.Name);
								if (id != null)
								{

									// The row's first child is the spanning cell BuildPage wrote,
									// so only the table inside it is replaced.
									id.FirstChild.InnerHtml = table;
								}
							}
							break;
						}
					}
				}
				catch (ParameterMissingException pme)
				{
					NamedEventArgs args = new NamedEventArgs(
						"Name", pme.Message,
						"UnitID", m_unitName);
					Syncronized.Event("Unit.Parameter.Request", m_ProductKey.ProductTypeID(m_unitType)).Raise(this, args);
				}
				catch (Exception exception)
				{
					if (en != null)
					{
						XmlNode node = en.Attributes.Attr["@THIS"].Object(null, null) as XmlNode;
						if (node != null)
						{
							exception = new Exception(node.OuterXml, exception);
						}
						Syncronized.Log("Exception", "UpdatePage failed", exception);
					}
				}
			}
		}

		/// <summary>
		/// Looks up the product key for the unit type and adopts its access level. Access is first
		/// reset to None, so the result is true only when a valid key grants a level other than
		/// None; when no key is found m_ProductKey keeps its earlier object.
		/// </summary>
		private bool InitProductKey()
		{
			bool test = false;
			ProductKeys products = FactoryRegistry.GetObject("ProductKeys") as ProductKeys;
			string key = products.Lookup(m_unitType);
			m_ParmInfo.Access = ParameterData.UserAccessLevel.None;
			if (!(String.IsNullOrEmpty(key)))
			{
				m_ProductKey = new ProductKey(key);
				if (m_ProductKey.Valid)
				{
					test = (m_ParmInfo.Access != m_ProductKey.Access);
					m_ParmInfo.Access = m_ProductKey.Access;
				}
			}
			return test;
		}

		/// <summary>
		/// Shows the copy status dialog
		/// </summary>
		private void ShowCopyStatusDialog()
		{
			// Shows the status dialog modally, blocking until the user closes it, then disposes
			// it. Whatever happens, a thread clears m_IsCopyAppRunning 250 ms later, so a new copy
			// cannot start at once.
			Thread thread = null;
			try
			{
				m_dialog = new CopyApplicationDlg();
				m_dialog.Status = CopyAppStats.WAITING;
				// means synchronous call
				if (m_dialog.InvokeRequired)
				{
					m_dialog.Invoke((MethodInvoker)(() => m_dialog.ShowDialog()));
				}
				else
				{
					m_dialog.ShowDialog();
				}
				if (m_dialog != null && !m_dialog.IsDisposed)
				{
					m_dialog.Dispose();
					m_dialog = null;
				}
			}
			catch (Exception exception)
			{
				Syncronized.Log("Exception", "Copy Application", exception);
			}
			finally
			{
				// reseting the copy function
				thread = new Thread(ResetCopyFunction);
				thread.Start();
			}
		}

		/// <summary>
		/// Runs on its own thread so the delay does not block the UI.
		/// </summary>
		private void ResetCopyFunction()
		{
			Thread.Sleep(250);
			m_IsCopyAppRunning = false;
		}

		/// <summary>
		/// Runs on a worker thread and requests the source application's bytes from the network;
		/// the reply arrives in OnReadParameterValue, subscribed once per copy. The length is Size
		/// times Len, for example 2 bytes by 50 elements gives 100; file-referenced applications
		/// start at their startref value, else at 1.
		/// </summary>
		private void CopyApplication()
		{
			try
			{
				if (m_CopyAppHandler == null)
				{
					m_CopyAppHandler = Syncronized.Subscribe("Unit.Parameter.Value", m_unitType, new NamedEventHandler(OnReadParameterValue));
				}

				int startRef = 1;
				int fileRefType = m_SourceApp.Attributes.FileRef;
				int len = m_SourceApp.Attributes.Size * m_SourceApp.Attributes.Len;

				if (fileRefType != 0)
				{
					try
					{
						startRef = Convert.ToInt32(m_SourceApp.Double("startref", m_ParmInfo));
					}
					catch
					{
						startRef = 1;
					}
				}

				ALRATO.NamedEventArgs request = new ALRATO.NamedEventArgs(
					"Address", m_SourceApp.Attributes.Address,
					"UnitID", m_unitName,
					"Type", m_unitType,
					"FileRefType", fileRefType,
					"StartRef", startRef,
					"Len", len,
					"CopyApplication", true);
				Syncronized.Event(string.Format("Network.{0}", m_unitNetwork), "Request.Parameter.Value").Raise(this, request);
			}
			catch (Exception exception)
			{
				Syncronized.Log("Exception", "Copy Application", exception);
			}
		}

		/// <summary>
		/// Starts a copy unless one is running. The source and destination names are looked up in
		/// the current directory; the same name on both sides or different total sizes only show a
		/// warning. Otherwise the flag is set, the read starts on a worker thread and the status
		/// dialog blocks until closed.
		/// </summary>
		private void OnCopyApplication(object sender, NamedEventArgs baseValue)
		{
			try
			{
				if (!m_IsCopyAppRunning)
				{
					string sourceApp = baseValue.Value("Source", "");
					string destApp = baseValue.Value("Destination", "");
					IValue application = m_Parameter.Parameter.Attributes.Object(m_parameterDir);
					m_SourceApp = application.Attributes.Items[sourceApp];
					m_DestinationApp = application.Attributes.Items[destApp];

					if (sourceApp == destApp)
					{
						MessageBox.Show(MMIPlug_in.CA_SameApplications, MMIPlug_in.CA_Header, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					else if ((m_SourceApp.Attributes.Size * m_SourceApp.Attributes.Len) != (m_DestinationApp.Attributes.Size * m_DestinationApp.Attributes.Len))
					{
						MessageBox.Show(MMIPlug_in.CA_SameSizeApplications, MMIPlug_in.CA_Header, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					else
					{
						m_IsCopyAppRunning = true;
						EventBus.Log("Info", "Copy Application", "Copy Application started for unit " + m_unitType + " connected to network " + m_unitNetwork);
						Thread thread = new Thread(CopyApplication);
						thread.Start();
						ShowCopyStatusDialog();
					}
				}
			}
			catch (Exception exception)
			{
				Syncronized.Log("Exception", "Copy Application", exception);
			}
		}

		/// <summary>
		/// Handles both replies of a copy, told apart by IsWriteFile. The read reply stores the
		/// bytes and sends them to the destination as a write; the write reply compares the bytes
		/// written with those read, shows SUCCESS or FAILED after 100 ms, then clears the copy
		/// state and unsubscribes.
		/// </summary>
		private void OnReadParameterValue(object sender, NamedEventArgs baseValue)
		{
			try
			{
				object dummy = null;
				bool isWriteFile = baseValue.Value("IsWriteFile", false);
				if (!isWriteFile)
				{
					m_ReadData = baseValue.Value("Data", dummy) as byte[];
					EventBus.Log("Info", "Copy Application", "Data read from source application: " + m_SourceApp.Name);
					int startRef = 1;
					int fileRefType = m_DestinationApp.Attributes.FileRef; ;
					int size = m_DestinationApp.Attributes.Size;
					int len = m_DestinationApp.Attributes.Len;
					if (fileRefType != 0)
					{
						try
						{
							startRef = Convert.ToInt32(m_DestinationApp.Double("startref", m_ParmInfo));
						}
						catch
						{
							startRef = 1;
						}
					}

					ALRATO.NamedEventArgs request = new ALRATO.NamedEventArgs(
						"Address", m_DestinationApp.Attributes.Address,
						"UnitID", m_unitName,
						"Type", m_unitType,
						"FileRefType", m_DestinationApp.Attributes.FileRef,
						"StartRef", startRef,
						"Data", m_ReadData,
						"IsWriteFile", true,
						"CopyApplication", true);
					Syncronized.Event(string.Format("Network.{0}", m_unitNetwork), "SetValue").Raise(this, request);
				}
				else
				{
					m_WrittenData = baseValue.Value("Data", dummy) as byte[];
					EventBus.Log("Info", "Copy Application", "Data written to destination application: " + m_DestinationApp.Name);
					if (m_ReadData != null && m_WrittenData != null)
					{
						bool isEqual = m_ReadData.SequenceEqual(m_WrittenData);
						Thread.Sleep(100);
						ALRATO.NamedEventArgs status = new ALRATO.NamedEventArgs("Status", isEqual ? CopyAppStats.SUCCESS : CopyAppStats.FAILED);
						Syncronized.Event("CopyApplication", "Status.Show").Raise(this, status);
						if (isEqual)
						{
							EventBus.Log("Info", "Copy Application", "Copy application succeeded for unit " + m_unitType + " connected to network " + m_unitNetwork);
						}
						else
						{
							EventBus.Log("Info", "Copy Application", "Copy application failed for unit " + m_unitType + " connected to network " + m_unitNetwork + " as data read from source application and data written to destination application does not match.");
						}
					}
					m_ReadData = null;
					m_WrittenData = null;
					m_SourceApp = null;
					m_DestinationApp = null;
					if (m_CopyAppHandler != null)
					{
						Syncronized.UnSubscribe(m_CopyAppHandler);
					}
					m_CopyAppHandler = null;
				}
			}
			catch (Exception exception)
			{
				Syncronized.Log("Exception", "Copy Application", exception);
				ALRATO.NamedEventArgs status = new ALRATO.NamedEventArgs("Status", CopyAppStats.FAILED);
				Syncronized.Event("CopyApplication", "Status.Show").Raise(this, status);
			}
		}

		/// <summary>
		/// Accepts a value list for the current unit only. The previous dictionary is kept for
		/// UpdatePage's comparison; without a parameter tree nothing is drawn, a finished page is
		/// only marked changed for the timer, and an unfinished one is rebuilt at once.
		/// </summary>
		private void OnValueList(object sender, NamedEventArgs baseValue)
		{
			object dummy = null;
			string unit = baseValue.Value("UnitID", "");
			if (unit == m_unitName)
			{
				Dictionary<string, ParameterDataItem> values = baseValue.Value("ValueList", dummy) as Dictionary<string, ParameterDataItem>;
				m_OldParmValues = m_ParmInfo.Values;
				m_ParmInfo.Values = values;
				if (m_Parameter == null)
				{
					return;
				}
				if (m_PageFinished)
				{
					m_changed = true;
					return;
				}
				BuildPage();
				if (m_reloadPage)
				{
					Parameter_WebBrowser.Refresh();
					m_reloadPage = false;
				}
			}

		}

		/// <summary>
		/// Re-evaluates every displayed value of the current directory so that missing ones throw
		/// ParameterMissingException and get requested again. A node's display attribute is
		/// evaluated in its place, and struct items are evaluated with the row indexes cleared once
		/// before the loop.
		/// </summary>
		private void OnValueTimeout(object sender, NamedEventArgs baseValue)
		{
			if (!Visible || m_Parameter == null)
			{
				return;
			}
			IValue application = m_Parameter.Parameter.Attributes.Object(m_parameterDir);
			if (application == null)
			{
				Syncronized.Log("Error", "Parameter dir not found: " + m_parameterDir);
				return;
			}
			Dictionary<string, IValue>.Enumerator it = application.Attributes.Items.GetEnumerator();
			IValue en = null;
			m_ParmInfo.Index.Clear();
			while (it.MoveNext())
			{
				try
				{
					en = it.Current.Value;
					Access access = m_Parameter.GetAccessRights(en.Name, m_ParmInfo.Access);
					if (!access.Display)
					{
						continue;
					}
					IValue disp = en.Attributes.Attribute(XML_DISPLAY);
					if (disp != null)
					{
						en = disp;
					}
					if (en.Type == ObjType.STRUC)
					{
						foreach (IValue item in en.Attributes.Items.Values)
						{
							item.Object(XML_VALUE, m_ParmInfo);
						}
					}
					else if (en.Type != ObjType.PMGROUP)
					{
						en.Object(XML_VALUE, m_ParmInfo);
					}
				}
				catch (ParameterMissingException pme)
				{
						NamedEventArgs args = new NamedEventArgs(
						"Name", pme.Message,
						"UnitID", m_unitName);
					Syncronized.Event("Unit.Parameter.Request", m_ProductKey.ProductTypeID(m_unitType)).Raise(this, args);
				}
				catch (Exception exception)
				{
					if (en != null)
					{
						XmlNode node = en.Attributes.Attr["@THIS"].Object(null, null) as XmlNode;
						if (node != null)
						{
							exception = new Exception(node.OuterXml, exception);
						}
						Syncronized.Log("Exception", "ValueTimeout failed", exception);
					}
				}
			}
		}

		/// <summary>
		/// Adopts a new parameter tree for this product type. If the current directory is not in
		/// it, the directory is reset to the root; if a page was already finished, UnitPage.Current
		/// is raised so OnPageSet rebuilds with the new tree.
		/// </summary>
		private void OnParameterList(object sender, NamedEventArgs baseValue)
		{
			object dummy = null;

			IParameter param = baseValue.Value("Parameter", dummy) as IParameter;
			string type = baseValue.Value("Type", "");
			if (type == m_ProductKey.ProductTypeID(m_unitType) &&
				param != null && param != m_Parameter)
			{
				m_Parameter = param;
				IValue application = m_Parameter.Parameter.Attributes.Object(m_parameterDir);
				if (application == null)
				{
					m_parameterDir = "";
				}
				if (m_PageFinished)
				{
					NamedEventArgs args = new NamedEventArgs(
						"UnitPage", m_parameterDir,
						"UnitID", m_unitName,
						"Network", m_unitNetwork);
					EventBus.GetObject("UnitPage").Event("Current").Raise(this, args);
				}
			}
		}

		/// <summary>
		/// Switches to another directory. Raising ondeactivate on the focused element first runs
		/// the input's OnMenuChange handler, so a pending edit is sent before the page is replaced.
		/// </summary>
		private void OnPageSet(object sender, NamedEventArgs baseValue)
		{
			if (Parameter_WebBrowser.Document.ActiveElement != null)
			{
				Parameter_WebBrowser.Document.ActiveElement.RaiseEvent("ondeactivate");
			}
			m_parameterDir = baseValue.Value("UnitPage", "");
			m_PageFinished = false;
			Parameter_WebBrowser.Document.Body.InnerHtml = MMIPlug_in.PL_Working;
			CloseTLgraph();
			m_reloadPage = false;
			Parameter_WebBrowser.Update();
			if (m_Parameter == null)
			{
				return;
			}
			BuildPage();
			if (m_reloadPage)
			{
				Parameter_WebBrowser.Refresh();
				m_reloadPage = false;
			}
		}

		/// <summary>
		/// Hides an active temperature-logger plot, tells the menu to close its button, and brings
		/// the browser back to front.
		/// </summary>
		private void CloseTLgraph()
		{
			if (plot.IsActiveTempLogger)
			{
				plot.IsActiveTempLogger = false;
				NamedEventArgs args = new NamedEventArgs(
					"MenuItem", "parameterpage.close_button",
					"SelectedParmeterGroup", m_parameterDir);
				Syncronized.Event("Mmi", "Button.Close").Raise(this, args);
				Parameter_WebBrowser.BringToFront();
			}
		}

		/// <summary>
		/// Moves focus from an input or menu back to the body so the next page change does not
		/// leave an edit active.
		/// </summary>
		private void OnPageSelect(object sender, NamedEventArgs baseValue)
		{
			if (Parameter_WebBrowser.Document.ActiveElement != null)
			{
				switch (Parameter_WebBrowser.Document.ActiveElement.TagName)
				{
					case "INPUT":
					case "SELECT":
						{
							Parameter_WebBrowser.Document.Body.Focus();
							break;
						}
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Selects a unit. When unit, network or type differ, pending edits are committed, cached
		/// values and row indexes are dropped and all subscriptions are replaced with ones named
		/// after the new unit; the parameter tree is kept only when the type is unchanged. If only
		/// the directory differs, OnPageSet switches it.
		/// </summary>
		private void OnInitPage(object sender, NamedEventArgs baseValue)
		{
			string page = baseValue.Value("UnitPage", "");
			string unit = baseValue.Value("UnitID", "");
			string network = baseValue.Value("Network", "");
			string product = baseValue.Value("Type", "");
			if (m_unitName != unit || m_unitNetwork != network || m_unitType != product)
			{
				if (Parameter_WebBrowser.Document.ActiveElement != null)
				{
					Parameter_WebBrowser.Document.ActiveElement.RaiseEvent("ondeactivate");
				}
				Parameter_WebBrowser.Document.Body.InnerHtml = MMIPlug_in.PL_Working;
				CloseTLgraph();
				m_reloadPage = false;
				Parameter_WebBrowser.Update();
				Syncronized.UnSubscribe();
				m_ParmInfo.Values = new Dictionary<string, ParameterDataItem>();
				m_ParmInfo.Index.Clear();
				m_PageFinished = false;
				if (m_unitType != product)
				{
					m_unitType = product;
					m_Parameter = null;
				}
				// The product name falls back to the unit type when the event does not carry one.
				m_productName = baseValue.Value("ProductName", m_unitType);
				m_unitName = unit;
				m_refreshUnitName = null;
				m_unitNetwork = network;
				m_parameterDir = page;
				Parameter_WebBrowser.Document.Title = string.Format(MMIPlug_in.LG_PrintHeader, m_unitName);
				Syncronized.Subscribe("ProductKey", "List", new NamedEventHandler(OnProductKeyList));
				// The product key must be known before subscribing to Parameter.Object, because
				// the event name is its product type ID.
				InitProductKey();
				if (m_ProductKey != null)
					Syncronized.Subscribe("Parameter.Object", m_ProductKey.ProductTypeID(m_unitType), new NamedEventHandler(OnParameterList));
				Syncronized.Subscribe("Unit.Value.List", m_unitName, new NamedEventHandler(OnValueList));
				Syncronized.Subscribe("Unit.Value.Timeout", m_unitName, new NamedEventHandler(OnValueTimeout));
				Syncronized.Subscribe("UnitPage", "Current", new NamedEventHandler(OnPageSet));
				Syncronized.Subscribe("Mmi", "Page", new NamedEventHandler(OnPageSelect));
				Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
				Syncronized.Subscribe("Unit.Parameter.Delete", m_unitType, new NamedEventHandler(OnDeleteUnit));
				Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));
				Syncronized.Subscribe("Error.unit", m_unitName, new NamedEventHandler(OnUnitError));
                // Registering inside InitPage to avoid cloning of menu items.
				Syncronized.Subscribe("Mmi", "Menu", new NamedEventHandler(OnMmiMenu));

                // Register for copy application menu item
				Syncronized.Subscribe("Unit.Application.Copy", "CopyApplication", new NamedEventHandler(OnCopyApplication));
			}
			else if (m_parameterDir != page)
			{
				m_parameterDir = page;
				OnPageSet(this, baseValue);
			}
		}

		/// <summary>
		/// Rebuilds the page when a new product key list changes the access level, since access
		/// decides which rows and inputs appear.
		/// </summary>
		private void OnProductKeyList(object sender, NamedEventArgs baseValue)
		{
			if (InitProductKey())
			{
				m_PageFinished = false;
				if (m_Parameter == null)
				{
					return;
				}
				BuildPage();
			}
		}

		/// <summary>
		/// Forgets a deleted unit and keeps only the unit-selection subscription. After a refresh
		/// request it also listens for Unit.New so OnNewUnit can reselect the unit; any open copy
		/// dialog is told the unit was deleted and the copy state is cleared.
		/// </summary>
		private void OnDeleteUnit(object sender, NamedEventArgs baseValue)
		{
			string unit = baseValue.Value("UnitID", "");
			if (m_unitName == unit)
			{
				m_unitName = null;
				Parameter_WebBrowser.Refresh();
				Syncronized.UnSubscribe();
				Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
				if (m_refreshUnitName != null)
				{
					Syncronized.Subscribe("Unit", "New", new NamedEventHandler(OnNewUnit));
				}

				// close the applictaion dialog box in case it is opened during application delete
				ALRATO.NamedEventArgs closestatus = new ALRATO.NamedEventArgs("Status", CopyAppStats.UNIT_DELETED);
				Syncronized.Event("CopyApplication", "Status.Show").Raise(this, closestatus);
				m_ReadData = null;
				m_WrittenData = null;
				m_SourceApp = null;
				m_DestinationApp = null;
				if (m_CopyAppHandler != null)
				{
					Syncronized.UnSubscribe(m_CopyAppHandler);
				}
				m_CopyAppHandler = null;
			}
		}

		/// <summary>
		/// Switches to a network with no unit selected: commits pending edits, closes the plot,
		/// clears the page and keeps only network-level subscriptions.
		/// </summary>
		private void OnSelectNetwork(object sender, NamedEventArgs baseValue)
		{
			if (Parameter_WebBrowser.Document.ActiveElement != null)
			{
				Parameter_WebBrowser.Document.ActiveElement.RaiseEvent("ondeactivate");
			}
			CloseTLgraph();
			m_unitNetwork = baseValue.Value("Network", "");
			m_unitName = "";
			m_parameterDir = "";
			Parameter_WebBrowser.Document.Body.InnerHtml = MMIPlug_in.PL_Working;
			m_reloadPage = false;
			Syncronized.UnSubscribe();
			Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));
			Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
			Syncronized.Subscribe("Network", "Delete", new NamedEventHandler(OnDeleteNetwork));
		}

		/// <summary>
		/// After a navigation completes, a pending directory change from SetDirectory or
		/// SetParameterPage triggers a full rebuild.
		/// </summary>
		private void Parameter_WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			if (m_RefreshPage)
			{
				m_PageFinished = false;
				if (m_Parameter != null)
				{
					BuildPage();
				}
				m_RefreshPage = false;
			}
		}

		/// <summary>
		/// The body element changes with each document load, so the key handler is attached again
		/// here; the page is rebuilt when a refresh is pending or a finished page was being shown.
		/// </summary>
		private void Parameter_WebBrowser_DocumentTitleChanged(object sender, EventArgs e)
		{
			if (Parameter_WebBrowser.Document.Body != null)
			{
				Parameter_WebBrowser.Document.Body.KeyDown += Body_KeyDown;
				Parameter_WebBrowser.Document.Body.InnerHtml = MMIPlug_in.PL_Working;
				m_reloadPage = false;
				if (m_RefreshPage || m_PageFinished)
				{
					m_PageFinished = false;
					if (m_Parameter != null)
					{
						BuildPage();
					}
					m_RefreshPage = false;
				}
			}
		}

		/// <summary>
		/// Raised by ParameterData for a value that timed out; a finished page requests it again
		/// unless it is already marked as requested.
		/// </summary>
		private void OnParameterTimeout(object sender, ParameterTimeoutEventArgs baseValue)
		{
			if (m_PageFinished)
			{
				ParameterDataItem item;
				if (m_ParmInfo.Values.TryGetValue(baseValue.Name, out item) && item.IsRequested)
				{
					return;
				}
				NamedEventArgs args = new NamedEventArgs(
					"Name", baseValue.Name,
					"UnitID", m_unitName);
				Syncronized.Event("Unit.Parameter.Request", m_ProductKey.ProductTypeID(m_unitType)).Raise(this, args);
			}
		}

		/// <summary>
		/// Grants access when at least one right is held both locally, by the product key's level,
		/// and remotely, by the parameter's own access; for example local Read and Display against
		/// remote Write only is denied. Denial throws AccessDeniedException back into the
		/// evaluation that asked.
		/// </summary>
		private void OnHasAccess(object sender, ParameterAccessEventArgs baseValue)
		{
			Access localAccess = m_Parameter.GetAccessRights(
				baseValue.ParameterName, m_ProductKey.Access);
			Access remoteAccess = new Access(
				baseValue.ParameterAccess);

			if ((localAccess.Read && remoteAccess.Read) ||
				(localAccess.Write && remoteAccess.Write) ||
				(localAccess.Configure && remoteAccess.Configure) ||
				(localAccess.Display && remoteAccess.Display) ||
				(localAccess.Log && remoteAccess.Log) ||
				(localAccess.Plot && remoteAccess.Plot))
			{
				return;
			}
			throw new AccessDeniedException(baseValue.ParameterName);
		}

		/// <summary>
		/// Clears the page when the unit's network is deleted.
		/// </summary>
		private void OnDeleteNetwork(object sender, NamedEventArgs baseValue)
		{
			string network = baseValue.Value("Name", "");
			if (m_unitNetwork == network)
			{
				Parameter_WebBrowser.Document.Body.InnerHtml = MMIPlug_in.PL_Working;
				m_reloadPage = false;
			}
		}

		/// <summary>
		/// Handles print, page setup, print preview and export commands only while the browser is
		/// visible and the control is hosted in a form.
		/// </summary>
		private void OnMmiMenu(object sender, NamedEventArgs baseValue)
		{
			if (Parameter_WebBrowser.Visible && this.ParentForm != null)
			{
				string item = baseValue.Value("MenuItem", "");
				switch (item)
				{
					case "show_page_setup_dialog":
						{
							Parameter_WebBrowser.ShowPageSetupDialog();
							break;
						}
					case "show_print_dialog":
						{
							Parameter_WebBrowser.ShowPrintDialog();
							break;
						}
					case "show_print_preview_dialog":
						{
							Parameter_WebBrowser.ShowPrintPreviewDialog();
							break;
						}
					case "show_export_dialog":
						{
							SaveDocument();
							break;
						}
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Shows a popup for unit errors on the visible page. For above-max and below-min the inner
		/// exception's message is the parameter name: its range is read, shown with the error text,
		/// and the page moves to that parameter's directory. The other listed errors use a resource
		/// string named by the event ID, formatted with the parameter's display name.
		/// </summary>
		private void OnUnitError(object sender, NamedEventArgs baseValue)
		{
			string error = baseValue.Value("EventID", "");
			object dummy = null;
			if (!Visible || m_Parameter == null)
			{
				return;
			}
			switch (error)
			{
				case "parameter_above_max":
				{
					Exception exception = baseValue.Value("Exception", dummy) as Exception;
					if (exception != null)
					{
						ParameterAboveMaxException al = exception.InnerException as ParameterAboveMaxException;
						IValue node;
						object min = "...", max = "...";
						node = m_Parameter.Parameter.Attributes.Object(al.Message);
						if (node != null)
						{
							try
							{
								// The bound not being exceeded is read inside try, so failing to
								// read it only shows "..."; the other bound is read without it.
								min = GetMin(node);
							}
							catch
							{
								min = "...";
							}
							max = GetMax(node);
							IValue dname = node.Attributes.Attribute(XML_DISPLAY_NAME);
							if (dname != null)
							{
								node = dname;
							}
						}
						else
						{
							string invalid = "invalid";
							min = invalid;
							max = invalid;
						}
						Parameter_WebBrowser.Document.InvokeScript("dopopup",
							new string[] { al.Message, string.Format(MMIPlug_in.PP_ParameterAboveMax, exception.Message, min, max) });
						SetParameterPage(al.Message);
					}
					break;
				}
				case "parameter_below_min":
				{
					Exception exception = baseValue.Value("Exception", dummy) as Exception;
					if (exception != null)
					{
						ParameterBelowMinException bl = exception.InnerException as ParameterBelowMinException;
						object min = "...", max = "...";
						IValue node, dname;
						node = m_Parameter.Parameter.Attributes.Object(bl.Message);
						if (node != null)
						{
							dname = node.Attributes.Attribute(XML_DISPLAY_NAME);
							min = GetMin(node);
							try
							{
								max = GetMax(node);
							}
							catch
							{
								max = "...";
							}
							if (dname != null)
							{
								node = dname;
							}
						}
						else
						{
							string invalid = "invalid";
							min = invalid;
							max = invalid;
						}
						Parameter_WebBrowser.Document.InvokeScript("dopopup",
							new string[] { bl.Message, string.Format(MMIPlug_in.PP_ParameterBelowMin, exception.Message, min, max) });
						SetParameterPage(bl.Message);
					}
					break;
				}
				case "parameter_invalid_value_error":
				case "parameter_set_error":
				case "parameter_set_failed":
				case "parameter_out_of_range":
				{
					string name = baseValue.Value("ParameterName", "");
					if (!string.IsNullOrEmpty(name))
					{
						IValue item = m_Parameter.Parameter.Attributes.Object(name);
						if (item != null)
						{
							IValue display = item.Attributes.Attribute(XML_DISPLAY_NAME);
							string dispname = display != null ? display.String(XML_VALUE, m_ParmInfo) : item.Name;
							// An error ID with no matching resource string shows no popup.
							string message = MMIPlug_in.ResourceManager.GetString(error, MMIPlug_in.Culture);
							if (!string.IsNullOrEmpty(message))
							{
								Parameter_WebBrowser.Document.InvokeScript("dopopup",
									new string[] { name, string.Format(message, dispname) });
							}
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Timer callback that puts keyboard focus back on the control after navigation.
		/// </summary>
		private void OnFocusHandler(object state)
		{
			this.Focus();
		}

		/// <summary>
		/// Runs UpdatePage and the plot refresh only when new values arrived, the control is
		/// visible, the page is finished and a parameter tree exists; then re-arms itself so the
		/// next tick waits a full interval.
		/// </summary>
		private void OnUpdateHandler(object state)
		{
			if (m_changed && Visible && m_PageFinished && m_Parameter != null)
			{
				m_changed = false;
				UpdatePage();
		        RefreshTempLoggerPlot();
			}
			m_UpdateTimer.Change(m_updateInterval, -1);
		}

        /// <summary>
        /// When the control becomes visible again with a finished page, all displayed values are
        /// checked so missing ones get requested.
        /// </summary>
        private void ParameterPageControl_VisibleChanged(object sender, EventArgs e)
		{
			if (Visible && m_PageFinished && m_Parameter != null)
			{
				OnValueTimeout(this, null);
			}
		}

		/// <summary>
		/// Called from page script with the text currently shown. The step is added only if the
		/// result stays within the maximum, for example value 9, step 2, max 10 gives 11 and
		/// nothing happens. The Set request waits 1500 ms, and a further click replaces the pending
		/// timer, so only the final value is sent.
		/// </summary>
		public void OnItemUp(string objectname, string val)
		{
			try
			{
				System.Threading.Timer timer;
				IValue item = m_Parameter.Parameter.Attributes.Object(objectname);
				IValue step = item.Attributes.Attribute(XML_STEP);
				double value = Convert.ToDouble(val);
				double stepValue = step.Double(XML_VALUE, m_ParmInfo);
				object max = GetMax(item);
				if ((value + stepValue) > Convert.ToDouble(max))
				{
					return;
				}
				if (m_StepTimers.TryGetValue(objectname, out timer))
				{
					timer.Dispose();
				}
				NamedEventArgs args = new NamedEventArgs(
					"Name", objectname,
					"Data", value + stepValue,
					"UnitID", m_unitName);
				m_StepTimers[objectname] = new System.Threading.Timer(m_StepHandler, args, 1500, -1);

				// to apply gray scale before getting the value from plc
				try
				{
					IValue display = item.Attributes.Attribute(XML_DISPLAY);
					if (display == null)
					{
						display = item;
					}
					item.SetValue(value + stepValue, m_ParmInfo);
					Parameter_WebBrowser.Document.InvokeScript(
						"SetValue", new string[] { objectname, display.String(XML_VALUE, m_ParmInfo) });
				}
				catch
				{
				}  
			}
			catch (Exception exception)
			{
				Syncronized.Log("Exception", "Increment item failed!", exception);
			}
		}

		/// <summary>
		/// Sends the delayed Set request, forgets the timer and calls the page's Release for the
		/// item.
		/// </summary>
		private void OnStepHandler(object state)
		{
			NamedEventArgs args = state as NamedEventArgs;
			string objectname = args.Value("Name", "");
			EventBus.GetObject("Unit.Parameter.Set").Event(m_ProductKey.ProductTypeID(m_unitType)).Raise(this, args);
			m_StepTimers.Remove(objectname);
			Parameter_WebBrowser.Document.InvokeScript("Release", new string[] { objectname } );
		}

		/// <summary>
		/// Mirror of OnItemUp: the step is subtracted only if the result stays at or above the
		/// minimum, for example 1 minus step 2 with min 0 gives -1 and is ignored.
		/// </summary>
		public void OnItemDown(string objectname, string val)
		{
			try
			{
				IValue item = m_Parameter.Parameter.Attributes.Object(objectname);
				IValue step = item.Attributes.Attribute(XML_STEP);
				System.Threading.Timer timer;
				double value = Convert.ToDouble(val);
				double stepValue = step.Double(XML_VALUE, m_ParmInfo);
				object min = GetMin(item);
				if ((value - stepValue) < Convert.ToDouble(min))
				{
					return;
				}
				if (m_StepTimers.TryGetValue(objectname, out timer))
				{
					timer.Dispose();
				}
				NamedEventArgs args = new NamedEventArgs(
					"Name", objectname,
					"Data", value - stepValue,
					"UnitID", m_unitName);
				m_StepTimers[objectname] = new System.Threading.Timer(m_StepHandler, args, 1500, -1);

				// to apply gray scale before getting the value from plc
				try
				{
					IValue display = item.Attributes.Attribute(XML_DISPLAY);
					if (display == null)
					{
						display = item;
					}
					item.SetValue(value - stepValue, m_ParmInfo);
					Parameter_WebBrowser.Document.InvokeScript(
						"SetValue", new string[] { objectname, display.String(XML_VALUE, m_ParmInfo) });
				}
				catch
				{
				}  
			}
			catch (Exception exception)
			{
				Syncronized.Log("Exception", "Decrement item failed!", exception);
			}
		}

		/// <summary>
		/// After a refresh, reselects the unit when it is announced again under the remembered
		/// name, passing its network, type and product name, then arms the focus timer.
		/// Announcements without a network or type are logged and ignored.
		/// </summary>
		private void OnNewUnit(object sender, NamedEventArgs baseValue)
		{
			string unit = baseValue.Value("UnitID", "");
			string network = baseValue.Value("Network", "");
			if (unit == m_refreshUnitName)
			{
				if (string.IsNullOrEmpty(network))
				{
					EventBus.Log("Error", "DorreviaTreeControl", "An OnNewUnit event without a network name!");
					return;
				}
				string type = baseValue.Value("Type", "");
				string prt = baseValue.Value("ProductName", "");
				if (string.IsNullOrEmpty(type))
				{
					EventBus.Log("Error", "DorreviaTreeControl", "An OnNewUnit event without a type name!");
					return;
				}
				NamedEventArgs args = new NamedEventArgs(
					"UnitID", unit,
					"Network", network,
					"Type", type,
					"ProductName", prt);
				Syncronized.Event("Navigation", "Select.Unit").Raise(this, args);
				m_Timer.Change(500, -1);
			}
		}

		#endregion Event Handlers
	}
}
