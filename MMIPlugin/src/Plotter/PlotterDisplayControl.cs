/*
 * Shows the logged parameter values of one selected unit as line plots in an Xceed chart. The plot
 * is either one chart holding every series ("combined") or one chart per series stacked vertically
 * ("stacked"). Named events from an EventModule drive the control: navigation events pick the unit
 * and rebuild the subscriptions, log-start events replace the whole record list m_logData, and
 * entry events append one record. Records are separator-joined strings in m_parameters key order;
 * FillDataList evens out time gaps and BuildLogPage draws the PointsPerView records starting at
 * FirstPointIndex, which the scroll bar moves. SaveControlState and LoadControlState write and
 * read one ordered BinaryFormatter sequence so a plot can be reopened.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;

using Tools;

using Renrenia;
using ALRATO;
using Xceed.Chart;
using Xceed.Chart.Core;
using Xceed.Chart.Standard;
using Xceed.Chart.GraphicsCore;
using Xceed.Chart.Utilities;

using MMIPlugin;
using MMIPlugin.Resources;
using CoreModules;




namespace Plotter
{
	public class PlotterDisplayControl : UserControl
	{
        IContainer components;

		/// <summary>
		/// Marks temperature-logger mode. When true, the control takes its settings, parameters and
		/// plot title from the log-start event, trims a trailing empty field from each record, uses
		/// each record's own time instead of a computed one, and saves and loads three extra
		/// setting values.
		/// </summary>
		public bool IsActiveTempLogger
		{
			get { return m_IsActiveTempLogger; }
			set { m_IsActiveTempLogger = value; }
		}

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
        const string LOGGER_NAME = "UnitLog";
        /// <summary>
        /// Keys for the per-parameter StringDictionary in parameterSettings; only entries holding
        /// the SELECTED key become plot series.
        /// </summary>
        const string LINEID = "$line";
        const string SELECTED = "$selected";
        /// <summary>
        /// Gap between stacked charts, in the same relative (percent) units as the chart margins
        /// set in SetupStackedPlot.
        /// </summary>
        const int STACKED_LINE_DIST = 3;
        /// <summary>
        /// Written near the start of every saved stream; LoadControlState throws
        /// UnknownFileFormatException when the stored number differs.
        /// </summary>
        const int PLOT_STREAM_VERSION = 1;
        /// <summary>
        /// Divisor in the refresh throttle of OnLogEntry and OnRefreshNumericPlot. Because of
        /// integer division, any view of fewer than 500 points gives a step of 1, so the header
        /// refreshes on every record.
        /// </summary>
        const int MAX_DATA_POINTS = 500;
        /// <summary>
        /// Number of scroll bar steps per view width; scrollbarPosition and scrollbarline convert
        /// between record indexes and scroll values with it.
        /// </summary>
        const int PAGE_STEPS = 7;
        /// <summary>
        /// Pixel width assumed for one legend column; the control width divided by it gives the
        /// number of legend columns.
        /// </summary>
        const int LEGEND_COL_WIDTH = 350;
        const string XML_PLOT_LINETYPE = "Linetype";
        const string XML_LINETYPE_CONSTANT = "constant";
        const string XML_LINETYPE_CUSTOM = "custom";

        Tools.IParameter m_Parameter;
        /// <summary>
        /// Shared context passed into IValue.String/Object lookups: Access comes from the product
        /// key, Values from OnValueList, and GetMin/GetMax switch the Min/Max flags on for a single
        /// call.
        /// </summary>
        Tools.ParameterData m_ParmInfo;
        string m_unitName = "";
        string m_unitNetwork = "";
        string m_unitType;
        bool isTimePlot;
        /// <summary>
        /// Field separator inside each record in m_logData; field i belongs to the i-th key of
        /// m_parameters.
        /// </summary>
        char m_separator = ';';
        /// <summary>
        /// Parameter page to return to when the plot is closed; OnClose raises UnitPage.Current for
        /// it only when it is not blank.
        /// </summary>
        string m_selectedParametergroup = "";
        string m_Plottittle = "";



        /// <summary>
        /// Event hub for every subscription and raise in this control. UnSubscribe() with no
        /// argument drops all of this module's subscriptions, so the handlers that follow it
        /// subscribe again to whatever they still need.
        /// </summary>
        Renrenia.EventModule Syncronized = new EventModule("UnitPageControl");

        /// <summary>
        /// Parameter key to display name. Key order defines the field order of each record, and the
        /// count defines the required number of fields per record.
        /// </summary>
        NameValueCollection m_parameters;
        NameValueCollection m_units;
        /// <summary>
        /// Log records, oldest first. An entry may be null, which marks a gap: LoadControlState
        /// adds null for rows that were skipped on save, and FillDataList inserts null for missing
        /// samples.
        /// </summary>
        StringCollection m_logData;
        /// <summary>
        /// Seconds between log samples; used to compute x times from m_timeOfFirstSample and to
        /// fill gaps in FillDataList.
        /// </summary>
        int m_logInterval;

        ProductKey m_ProductKey;
        /// <summary>
        /// Plot settings per unit name, so returning to a unit through OnInitPage restores its last
        /// layout and scroll position.
        /// </summary>
        Dictionary<String, UnitPlotterSetupState> m_PlotterSettings;
        UnitPlotterSetupState m_PlotterSetting;
        /// <summary>
        /// True when the live Log/UnitLog.Entry subscriptions must be created the next time the
        /// control becomes visible; PlotterControl_VisibleChanged consumes and clears it.
        /// </summary>
        bool m_subscribeForData;
        int m_selectLastLine;
        bool m_loadControlState;
        /// <summary>
        /// Set between the zoom tool's BeginDrag and EndDrag and cleared when the mouse leaves the
        /// chart or a plot is rebuilt.
        /// </summary>
        bool m_mouseDown;
        bool m_mouseLock;
        /// <summary>
        /// Subscription handles for live data, kept so exactly these two can be removed without
        /// dropping the navigation subscriptions.
        /// </summary>
        EventHandler m_LogHandler;
        EventHandler m_DataHandler;

        /// <summary>
        /// Time of the first parsable record found by FillDataList. Untimed rows get x = this time
        /// plus index times m_logInterval, which assumes the list was made evenly spaced.
        /// </summary>
        DateTime m_timeOfFirstSample;
        bool m_timeOfFirstSampleOk;

        Chart m_chart;
        ChartLabel m_header;
        ChartLabel m_cursor;
        /// <summary>
        /// Line series by parameter key, filled only for selected parameters. A key missing here
        /// means the parameter is logged but not plotted, so loops use TryGetValue.
        /// </summary>
        Dictionary<string, LineSeries> m_LineSeries;
        Dictionary<string, LegendDataItem> m_LegendSeries;
        DataZoomTool m_DataZoomTool;
		bool m_IsActiveTempLogger = false;
        /// <summary>
        /// Series last clicked; its single-point value label is cleared on the next click or
        /// scroll.
        /// </summary>
        LineSeries series;
        TableLayoutPanel tableLayoutPanel1;
        HScrollBar position_hScrollBar;
      
        public ChartControl chartControl1;



		public PlotterDisplayControl()
		{
			// Assigned before InitializeComponent builds the ChartControl, so the license is in
			// place when the chart is created.
			Xceed.Chart.Licenser.LicenseKey = "XCEED-CHART-LICENSE-KEY";

			InitializeComponent();

            m_PlotterSettings = new Dictionary<String, UnitPlotterSetupState>();
            m_LineSeries = new Dictionary<String, LineSeries>();
            m_LegendSeries = new Dictionary<String, LegendDataItem>();

            // Lets start by initializing the chart control reference
            m_chart = this.chartControl1.Charts[0];            

            // The zoom tool is created once here and re-added to the interactivity list on every
            // plot rebuild; its minimum page sizes are set per plot type.
            m_DataZoomTool = new DataZoomTool();
            m_DataZoomTool.HorizontalAxisId = (int) StandardAxis.PrimaryX;
            m_DataZoomTool.VerticalAxisId = (int) StandardAxis.PrimaryY;
            // Access starts at 0 and is raised only when InitProductKey finds a valid product key.
            m_ParmInfo = new ParameterData();
            m_ParmInfo.Access = 0;

            m_logData = new StringCollection();
            
            // we need to specify which event channels we want to subscribe to.
            Syncronized.Subscribe( "Navigation", "Select.Unit", new NamedEventHandler( OnInitPage ) );
            Syncronized.Subscribe( "Navigation", "Select.Network", new NamedEventHandler( OnSelectNetwork ) );
            
            this.chartControl1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.m_DataZoomTool.BeginDrag += new EventHandler(m_DataZoomTool_BeginDrag);
            this.m_DataZoomTool.EndDrag += new EventHandler(m_DataZoomTool_EndDrag);
            this.chartControl1.MouseLeave += new System.EventHandler(this.chartControl1_MouseLeave);
            this.Resize += new EventHandler(PlotterDisplayControl_Resize);
            // The exit handler is wrapped by the event module; it stops the module's loop and
            // removes all subscriptions.
            Application.ApplicationExit += Syncronized.WrapHandler(new EventHandler(Application_ApplicationExit));
		}

        void m_DataZoomTool_EndDrag(object sender, EventArgs e)
        {
            m_mouseDown = false;
        }

        void m_DataZoomTool_BeginDrag(object sender, EventArgs e)
        {
            m_mouseDown = true;
        }

        void chartControl1_MouseLeave(object sender, EventArgs e)
        {
            m_mouseDown = false;
        }

        void Application_ApplicationExit(object sender, EventArgs e)
        {
            Syncronized.EndLoop = true;
            Syncronized.UnSubscribe();
        }

        /// <summary>
        /// Splits the legend into Width/350 columns (at least 1) with enough rows to hold every
        /// series. For example, a width of 800 gives 2 columns, and 5 series give 5/2=2 rows plus 1
        /// for the remainder, so 3 rows in Column expand mode.
        /// </summary>
        void SetLegendExpandMode()
        {
            Legend legend = this.chartControl1.Legends[0];
            int cols = Width/LEGEND_COL_WIDTH;
            if (cols < 1)
            { 
                cols = 1;
            }
            legend.Data.ExpandMode = (m_LineSeries.Count > cols) ? LegendExpandMode.Column : LegendExpandMode.Row;        // Expand mode
            legend.Data.RowCount = m_LineSeries.Count / cols;     // Expand count
            if (m_LineSeries.Count % cols > 0)
            {
                legend.Data.RowCount += 1;
            }
        }

        /// <summary>
        /// Closes the plot page by raising events that hide its menu item and close button. If a
        /// parameter group was remembered, it then asks for that unit page to become current, and
        /// finally moves this control behind its siblings.
        /// </summary>
        void OnClose(object sender, NamedEventArgs baseValue)
        {
            IsActiveTempLogger = false;
            m_selectedParametergroup = baseValue.Value("SelectedParmeterGroup", "");
            NamedEventArgs e = new NamedEventArgs("MenuItem", "PlotPage", "Visible", false, "Network", m_unitNetwork, "UnitID", m_unitName);
            Syncronized.Event("Mmi", "Page").Raise(this, e);
           
            NamedEventArgs n = new NamedEventArgs("MenuItem", "parameterpage.close_button", "Visible", false);
            Syncronized.Event("Mmi", "Button.Show").Raise(this, n);

            if (!String.IsNullOrEmpty(m_selectedParametergroup.Trim()))
            {
                NamedEventArgs aeo = new NamedEventArgs("UnitPage", this.m_selectedParametergroup, "Network", m_unitNetwork, "UnitID", m_unitName);
                Syncronized.Event("UnitPage", "Current").Raise(this, aeo);
            }
            SendToBack();
        }

        /// <summary>
        /// Drops the series and legend maps and all chart content. Nulling the header and cursor
        /// makes OnMouseDown and UpdateLegendHeader do nothing until a plot is built again.
        /// </summary>
        void ClearControl()
        {

            m_LegendSeries.Clear();
            m_LineSeries.Clear();
            this.chartControl1.Clear();
            this.chartControl1.Refresh();
            m_header = null;
            m_cursor = null;
        }

        /// <summary>
        /// Looks up the product key string for m_unitType and copies its access level into
        /// m_ParmInfo. It returns true only when a valid key changed the access level. If no key
        /// string is found, m_ProductKey keeps its previous object and Access stays 0.
        /// </summary>
        bool InitProductKey()
        {
            bool oldaoption = false;
            ProductKeys prodsarr = FactoryRegistry.GetObject("ProductKeys") as ProductKeys;
            string UnitType = prodsarr.Lookup(m_unitType);
            m_ParmInfo.Access = 0;
            if (!String.IsNullOrEmpty(UnitType))
            {
                m_ProductKey = new ProductKey(UnitType);

                if (m_ProductKey.Valid)
                {
                    oldaoption = (m_ParmInfo.Access != m_ProductKey.Access);
                    m_ParmInfo.Access = m_ProductKey.Access;
                }
            }
            return oldaoption;
        }

        /// <summary>
        /// Converts a first-record index into a scroll value, rounding up. With PointsPerView 20:
        /// point 80 gives 560/20 = 28 with no remainder, so 28; point 85 gives 595/20 = 29 with
        /// remainder 15, so 30.
        /// </summary>
        int scrollbarPosition(int point)
        {
            int pos = point * PAGE_STEPS / this.m_PlotterSetting.PointsPerView;
            if ((point * PAGE_STEPS % this.m_PlotterSetting.PointsPerView) != 0)
            {
                pos ++;
            }
            return pos;
        }

        /// <summary>
        /// Inverse of scrollbarPosition: converts a scroll value into a first-record index, clamped
        /// so that a full view always fits. It returns 0 when all records fit in one view. With
        /// PointsPerView 20 and value 3: 60/7 = 8 plus remainder 4 gives 12.
        /// </summary>
        int scrollbarline(int index)
        {
            int line = 0;
            if (this.m_logData.Count > this.m_PlotterSetting.PointsPerView)
            {
                // dividing linepoints and scrollbarpoints in page steps;
                // the remainder of the division is added so the last step reaches the end.
                line = index * this.m_PlotterSetting.PointsPerView / PAGE_STEPS +(index * this.m_PlotterSetting.PointsPerView % PAGE_STEPS); // rest of last
                if (line > this.m_logData.Count - this.m_PlotterSetting.PointsPerView)
                {
                    line = this.m_logData.Count - this.m_PlotterSetting.PointsPerView;
                }
            }
            return line;
        }

        /// <summary>
        /// True when the newest record is inside the current window, i.e. the view is at the end.
        /// With 100 records, FirstPointIndex 80 and PointsPerView 20, 100-80 = 20 &lt;= 20 gives
        /// true. OnLogEntry uses it to decide whether a new record is drawn.
        /// </summary>
        bool isAutoScrool()
        {
            return (this.m_logData.Count - this.m_PlotterSetting.FirstPointIndex) <=  this.m_PlotterSetting.PointsPerView;
        }

        void SetupScrollBar()
        {
            if (m_logData != null && m_PlotterSetting != null)
            {
                // A scroll range exists only when there are more records than one view shows;
                // otherwise the view is pinned to the start.
                if (this.m_logData.Count > this.m_PlotterSetting.PointsPerView)
                {
                    // we need a scrollbar
                    bool autoScrool = isAutoScrool();

                    //  we find the maxposition depending on the number of scrollbarpositions and pagesteps
                    int maxPosition = scrollbarPosition(this.m_logData.Count - this.m_PlotterSetting.PointsPerView);
                    this.position_hScrollBar.Maximum = maxPosition;
                    // LargeChange is capped at 3 and never exceeds the range, so short logs still
                    // get a usable thumb.
                    this.position_hScrollBar.LargeChange = (maxPosition > 3) ? 3 : maxPosition;
                    if (autoScrool)
                    {
                        // A view that was at the end stays at the end as records arrive. Assigning
                        // Value raises ValueChanged, which moves FirstPointIndex and redraws.
                        this.position_hScrollBar.Value = this.position_hScrollBar.Maximum;
                    }
                    // we need to include the two last pagesteps otherwise dataloss occurs at maxvalues
                    this.position_hScrollBar.Maximum = this.position_hScrollBar.Maximum + 2;
                    this.position_hScrollBar.AutoSize = true;
                }
                else
                {
                    // Resets once, when the record count drops back to one view or fewer.
                    if (this.position_hScrollBar.Maximum != 0)
                    {
                        // no scrollbar
                        this.m_PlotterSetting.FirstPointIndex = 0;
                        this.position_hScrollBar.Value = 0;
                        this.position_hScrollBar.Maximum = 0;
                    }
                }
            }
            this.chartControl1.Refresh();
        }

		/// <summary>
		/// Header with unit name, network and current time, rotated 90 degrees and placed near the
		/// top left; UpdateLegendHeader rewrites its text later.
		/// </summary>
		void SetupHeadline()
		{
			string s = String.Format(MMIPlug_in.PL_UnitName, m_unitName, m_unitNetwork, DateTime.Now);
			m_header = chartControl1.Labels.AddHeader(s);
			m_header.TextProps.Backplane.Visible = false;
			m_header.TextProps.Shadow.Type = ShadowType.None;
			m_header.TextProps.Font = new Font("Arial", 8);
			m_header.TextProps.HorzAlign = HorzAlign.Near;
			m_header.TextProps.VertAlign = VertAlign.Near;
			m_header.HorizontalMargin = 97;
			m_header.VerticalMargin = 50;
			m_header.TextProps.Orientation = 90;
		}

		/// <summary>
		/// Empty bottom-left label that OnMouseDown fills with the clicked point's value; its
		/// backplane is shown only while it holds text.
		/// </summary>
		void SetupCursorLabel()
		{
			m_cursor = chartControl1.Labels.AddHeader("");
			m_cursor.TextProps.Backplane.Visible = false;
			m_cursor.TextProps.Shadow.Type = ShadowType.None;
			m_cursor.TextProps.Font = new Font("Arial", 8);
			m_cursor.TextProps.HorzAlign = HorzAlign.Near;
			m_cursor.TextProps.VertAlign = VertAlign.Bottom;
			m_cursor.HorizontalMargin = 50;
			m_cursor.VerticalMargin = 7;
			m_cursor.TextProps.Backplane.FillEffect.SetGradient(GradientStyle.Horizontal, GradientVariant.None, Color.White, Color.FromArgb(192, 192, 192));
		}

		void UpdateChartInteractivity()	// Eventhandlers for mouse targets
		{
			// Cleared first because every plot rebuild calls this again; otherwise the operations
			// would be added a second time.
			chartControl1.InteractivityOperations.Clear();

			CursorChangeInteractivityOperation cursorchOp;
			cursorchOp = new CursorChangeInteractivityOperation();
			TooltipInteractivityOperation ttipOp;
			ttipOp = new TooltipInteractivityOperation();

			chartControl1.InteractivityOperations.Add(cursorchOp);
			chartControl1.InteractivityOperations.Add(ttipOp);
			chartControl1.InteractivityOperations.Add(m_DataZoomTool);
		}

		/// <summary>
		/// Only temperature-logger plots get a centered title label holding m_Plottittle.
		/// </summary>
		void setChartHeader(bool TempLogger)
		{

			if (TempLogger)
			{
				ChartLabel l_plotheader = this.chartControl1.Labels.AddHeader(this.m_Plottittle);
				l_plotheader.TextProps.Backplane.Visible = true;
				l_plotheader.TextProps.Backplane.Style = BackplaneStyle.Horizontal;
				l_plotheader.TextProps.Backplane.Shadow.Type = ShadowType.LowerRight;
				l_plotheader.TextProps.Backplane.FillEffect.SetGradient(GradientStyle.Horizontal, GradientVariant.None, Color.White, Color.LightSteelBlue);
				l_plotheader.TextProps.Backplane.Inflate = new SizeF(2, 0);
				l_plotheader.TextProps.HorzAlign = HorzAlign.Center;
				l_plotheader.TextProps.VertAlign = VertAlign.Center;
				l_plotheader.HorizontalMargin = 2;
				l_plotheader.VerticalMargin = 2;
			}

		}

		/// <summary>
		/// Sets the cursor on the wall of every chart, so stacked layouts with several charts all
		/// show the same cursor.
		/// </summary>
		void SetWallCursor(CursorType cursorType)
		{
			Xceed.Chart.Standard.Interactivity wallInt = null;
			foreach (Chart chart in chartControl1.Charts)
			{
				wallInt = chart.Wall(ChartWallType.Plane).Interactivity;
				if (wallInt != null)
				{
					wallInt.CursorType = cursorType;
				}
			}
		}

		/// <summary>
		/// Picks the x-axis format from the time span the view covers, in whole hours:
		/// PointsPerView times m_logInterval seconds, or the record count times the interval when
		/// fewer records than a view exist. For example, 20 points every 60 s give 1200/3600 = 0
		/// hours, so the "G" format (with seconds) and 7 ticks are used; 20 points every 600 s give
		/// 3 hours and "g".
		/// </summary>
		void SetAxisLabels()
		{
			Xceed.Chart.Core.Axis primxaxis;
			int hours;
			foreach (Chart chart in chartControl1.Charts)
			{
				primxaxis = chart.Axis(StandardAxis.PrimaryX);
				if (m_logData != null)
				{
					hours = 12;
					if (m_logData.Count >= m_PlotterSetting.PointsPerView)
					{
						hours = ((m_PlotterSetting.PointsPerView * m_logInterval) / 3600);
					}
					else
					{
						// we need to display shorter period of time
						hours = ((m_logData.Count * m_logInterval) / 3600);
					}

					if (hours >= 12)
					{
                        primxaxis.DateTimeScale.MaxTickCount = 9;
                        primxaxis.ValueFormatting.CustomFormat = "g";
					}
					else if (hours > 0)
					{
                        primxaxis.DateTimeScale.MaxTickCount = 9;
                        primxaxis.ValueFormatting.CustomFormat = "g";
					}
					else
					{
						// seconds
                        primxaxis.DateTimeScale.MaxTickCount = 7;
						primxaxis.ValueFormatting.CustomFormat = "G";
					}
				}
			}
		}

        /// <summary>
        /// Gives each legend item the help text of its parameter definition as a tooltip. It needs
        /// m_Parameter from OnParameterList and does nothing before that arrives.
        /// </summary>
        void UpdateLegendInteractivity()
        {
            if (m_Parameter != null)
            {
                foreach (KeyValuePair<String, LegendDataItem> s in m_LegendSeries)
                {
                    IValue par = m_Parameter.Parameter.Attributes.Object(s.Key);
                    if (par != null)
                    {
                        IValue help = par.Attributes.Attribute(XML_HELP);
                        if (help != null)
                        {
                            s.Value.Interactivity.Tooltip = help.String(XML_VALUE, m_ParmInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds one legend item per plotted series, labelled "name [unit]", with a mark that
        /// fades into the series color. Rows and columns follow the same width rule as
        /// SetLegendExpandMode. It also records the items by key so UpdateLegend can rewrite their
        /// text with live values.
        /// </summary>
        void SetupLegends()
        {
            LegendDataItem data;
            int cnt = 0;
            m_LegendSeries.Clear();

            Legend legend = chartControl1.Legends[0];
            int cols = Width / LEGEND_COL_WIDTH;
            if (cols < 1)
            {
                cols = 1;
            }
            legend.Mode = LegendMode.MultiColumn;                             // Mode for Expand display
            legend.VerticalMargin = 0;
            legend.Data.MarkSize = 8;
            legend.Data.TextProps.Font = new Font("Arial", 8);                // Equals Fontsize
            legend.Backplane.FillEffect.SetGradient(GradientStyle.Horizontal, GradientVariant.None, Color.White, Color.FromArgb(192, 192, 192));

            foreach (KeyValuePair<String, LineSeries> item in m_LineSeries)
            {
                data = new LegendDataItem();
                data.Text = String.Format("{0} [{1}]", m_parameters[item.Key], m_units[item.Key]);      // Title in Legend
                data.MarkShape = LegendMarkShape.Ellipse;
                data.MarkFillEffect.SetGradient(GradientStyle.Horizontal, GradientVariant.None, Color.Azure, item.Value.LineBorder.Color);
                legend.Data.Items.Add(data);
                m_LegendSeries[item.Key] = data;
                cnt++;
            }
            legend.Data.ExpandMode = (cnt > cols) ? LegendExpandMode.Column : LegendExpandMode.Row;        // Expand mode
            legend.Data.RowCount = cnt / cols;     // Expand count
            if (cnt % cols > 0)
            {
                legend.Data.RowCount += 1;
            }
            // Keeps the plot visible behind the legend.
            legend.Backplane.FillEffect.SetTransparencyPercent(60);     // keep the plot visible behind the legend
            legend.VertAlign = VertAlign.Center;
            UpdateLegendInteractivity();
        }

        /// <summary>
        /// Maps an enumerated value to its display text using the parameter definition in
        /// m_Parameter. Any exception, including a missing definition, is swallowed, and the value
        /// is returned unchanged.
        /// </summary>
        object LookupEnum(string key, object val)
        {

            // Checks the display attribute of the parameter.
            // If it is an enumeration the value is replaced by its display text
            // (falling back to 'default' for undefined values), e.g.:
            //   <display>
            //   <id value="0" dname="Stopped" />
            //   <id value="1" dname="Running" />
            //   <default value="Unknown" />
            //   </display>

            try
            {
                IValue par = m_Parameter.Parameter.Attributes.Object(key);
                if (par != null)
                {
                    par = par.Attributes.Attribute(XML_DISPLAY);
                    if ((par != null) && (par.Type == ObjType.ENUM))
                    {
                        IValue expr;
                        if ((expr = par.Attributes.Attribute(XML_DISPLAY)) != null)
                        {
                            string exp;
                            // When the display attribute's own display text is "expr" (in any
                            // case), no table lookup is done and the raw value is returned.
                            if ((exp = expr.String(XML_DISPLAY, null)).ToLower() != XML_EXPR)
                            {

                                // Tries the value's text first, then the "default" item, so a
                                // value missing from the table still gets a text.
                                if (par.Attributes.Items.TryGetValue(val.ToString(), out expr) || par.Attributes.Items.TryGetValue(XML_DEFAULT, out expr))
                                {
                                    return expr.String(XML_VALUE, null);
                                }
                            }
                        }
                    }
                }
            }
            catch { };
            return val;     // return value as it were if no change was applied

        }

        /// <summary>
        /// Only updates the time shown in the header; does nothing once ClearControl has removed
        /// the header.
        /// </summary>
        void UpdateLegendHeader()
        {
            if (m_header != null)
            {
                string s = String.Format(MMIPlug_in.PL_UnitName, m_unitName, m_unitNetwork, DateTime.Now);
                m_header.Text = s;
            }
        }

        /// <summary>
        /// Rewrites a legend item as "name: value" followed directly by the unit, with enum values
        /// replaced by their text. A null value leaves the value blank; names without a legend item
        /// are ignored.
        /// </summary>
        void UpdateLegend(string name, object value)
        {
            LegendDataItem item;
            if (m_LegendSeries.TryGetValue(name, out item))
            {
                if (value != null)
                {
                    value = LookupEnum(name, value);
                }
                item.Text = String.Format("{0}: {1}{2}", m_parameters[name], value, m_units[name]);
            }
        }

        /// <summary>
        /// Builds the single chart holding one line series per selected parameter that is also
        /// present in m_parameters. The settings in m_PlotterSetting must be set before this call.
        /// </summary>
        void SetupCombinedPlot(bool isTimePlot)
        {
            m_mouseLock = false;
            m_mouseDown = false;
            this.chartControl1.Clear();
            this.chartControl1.Name = m_unitName;
            m_chart = this.chartControl1.Charts[0];
            m_LineSeries.Clear();
            SetupHeadline();
            SetupCursorLabel();
            setChartHeader(IsActiveTempLogger);
            UpdateChartInteractivity();
            SetWallCursor(CursorType.Arrow);

            chartControl1.Settings.RenderDevice = RenderDevice.Gdi;
            chartControl1.Background.FillEffect.SetGradient(GradientStyle.Horizontal, GradientVariant.ToBottom, Color.Ivory, Color.Khaki);
            m_chart.MarginMode = MarginMode.Relative;
            // Relative margins in percent of the control: 10 left, 10 top, 85 wide, 80 high. The
            // scroll bar column in InitializeComponent (10% and 85%) lines up with this width.
            m_chart.Margins = new RectangleF(10, 10, 85, 80);

            // Setup the x- axis
            if (isTimePlot)
            {
                // datetime format:
                m_chart.Axis(StandardAxis.PrimaryX).ScaleMode = AxisScaleMode.DateTime;
                m_chart.Axis(StandardAxis.PrimaryX).SetMajorShowAtWall(ChartWallType.Plane, true);
                m_chart.Axis(StandardAxis.PrimaryX).MajorGridLine.Pattern = LinePattern.Dot;
                m_chart.Axis(StandardAxis.PrimaryX).OuterTickLength = 1.5f;
                m_chart.Axis(StandardAxis.PrimaryX).MinorTickLength = 1;
                m_chart.Axis(StandardAxis.PrimaryX).StaggerTexts = true;
                m_chart.Axis(StandardAxis.PrimaryX).StaggerOffset = 2;
				m_chart.Axis(StandardAxis.PrimaryX).ValueFormatting.Format = ValueFormat.General;
				m_chart.Axis(StandardAxis.PrimaryX).DateTimeScale.MajorTickMode = MajorTickModeDateTime.Interval;
                m_chart.Axis(StandardAxis.PrimaryX).DateTimeScale.AutoMax = true;
                m_chart.Axis(StandardAxis.PrimaryX).DateTimeScale.AutoMin = true;
				m_chart.Axis(StandardAxis.PrimaryX).DateTimeScale.CustomStep = new TimeSpan(0,2,0);

                DateTime t = DateTime.Now;
                // The smallest zoom width is one second in OLE Automation date units (days), about
                // 1/86400 ≈ 0.0000116.
                m_DataZoomTool.MinHorzPageSize = (float)(t.AddSeconds(1).ToOADate() - t.ToOADate());
                m_DataZoomTool.MinVertPageSize = (float)0.1f;
            }
            else
            {
                // numeric format
                m_chart.Axis(StandardAxis.PrimaryX).ScaleMode = AxisScaleMode.Normal;
                m_chart.Axis(StandardAxis.PrimaryX).SetMajorShowAtWall(ChartWallType.Plane, true);
                m_chart.Axis(StandardAxis.PrimaryX).MajorGridLine.Pattern = LinePattern.Dot;
                m_chart.Axis(StandardAxis.PrimaryX).OuterTickLength = 1.5f;
                m_chart.Axis(StandardAxis.PrimaryX).MinorTickLength = 1;
                m_chart.Axis(StandardAxis.PrimaryX).StaggerTexts = true;
                m_chart.Axis(StandardAxis.PrimaryX).StaggerOffset = 2;
                m_chart.Axis(StandardAxis.PrimaryX).NumericScale.MajorTickMode = MajorTickModeNumeric.Interval;
                m_chart.Axis(StandardAxis.PrimaryX).NumericScale.AutoMax = true;
                m_chart.Axis(StandardAxis.PrimaryX).NumericScale.AutoMin = true;

                m_DataZoomTool.MinHorzPageSize = 10;
                m_DataZoomTool.MinVertPageSize = (float)0.1f;
            }

            // Setting up y axis:
            m_chart.Axis(StandardAxis.PrimaryY).ScaleMode = AxisScaleMode.Normal;
            if (IsActiveTempLogger)
            {
                // Only a temperature-logger plot with the "constant" line type gets a fixed y
                // range from the settings' MinValue and MaxValue; every other case scales
                // automatically.
                if (m_PlotterSetting.LineType == XML_LINETYPE_CONSTANT)
                {
                    m_chart.Axis(StandardAxis.PrimaryY).NumericScale.AutoMin = false;
                    m_chart.Axis(StandardAxis.PrimaryY).NumericScale.Min = m_PlotterSetting.MinValue;
                    m_chart.Axis(StandardAxis.PrimaryY).NumericScale.AutoMax = false;
                    m_chart.Axis(StandardAxis.PrimaryY).NumericScale.Max = m_PlotterSetting.MaxValue;
                }
                else
                {
                    m_chart.Axis(StandardAxis.PrimaryY).NumericScale.AutoMin = true;
                    m_chart.Axis(StandardAxis.PrimaryY).NumericScale.AutoMax = true;
                }
            }
            else 
            {
                m_chart.Axis(StandardAxis.PrimaryY).NumericScale.AutoMin = true;
                m_chart.Axis(StandardAxis.PrimaryY).NumericScale.AutoMax = true;
            }
            foreach (KeyValuePair<string, StringDictionary> p in m_PlotterSetting.parameterSettings)
            {
                if (p.Value.ContainsKey(SELECTED))
                {
                    if (m_parameters.Get(p.Key) != null)
                    {
                        LineSeries lSerie;
                        lSerie = m_LineSeries[p.Key] = (LineSeries)m_chart.Series.Add(SeriesType.Line);
                        lSerie.Name = p.Key;
                        lSerie.UseXValues = true;
                        lSerie.MultiLineMode = MultiLineMode.None;
                        // Any exception while reading or converting the stored color name falls
                        // back to black.
                        try
                        {
                            lSerie.LineBorder.Color = Color.FromName(p.Value["color"]);
                        }
                        catch
                        {
                            lSerie.LineBorder.Color = Color.Black;
                        }
                        if (IsActiveTempLogger)
                        {
                            // Only temperature-logger settings carry a per-parameter "linewidth"
                            // entry; other plots use width 2.
                            lSerie.LineBorder.Width = Convert.ToInt16(p.Value["linewidth"]);
                        }
                        else
                        {
                            lSerie.LineBorder.Width = 2;
                        }

                        lSerie.LineFillEffect.SetSolidColor(lSerie.LineBorder.Color);

                        lSerie.DataLabels.ArrowLength = 0;    // remove the line from source
                        lSerie.DataLabels.ArrowLine.Width = 0;

                        // Format the Marks and Labels of the plot lines
                        lSerie.DataLabels.Text.Backplane.Style = BackplaneStyle.Rectangular;
                        // Color of box
                        lSerie.DataLabels.Text.Backplane.FillEffect.SetSolidColor(Color.OldLace);
                        // Size of box
                        lSerie.DataLabels.Text.Backplane.Inflate = new SizeF(6, 6);
                        lSerie.DataLabels.Text.Font = new Font("Arial", 8);                // Equals Fontsize
                        // To select the type of box with the value
                        lSerie.DataLabels.Mode = DataLabelsMode.None;
                        lSerie.EmptyDataPointsAppearance.Mode = EmptyDataPointsAppearanceMode.Show;
                        if (IsActiveTempLogger)
                        {
                            lSerie.Markers.Visible = true;
                            lSerie.Markers.Border.Color = Color.FromName(p.Value["color"]);
                            lSerie.Markers.Style = PointStyle.Star4;
                            // Marker size follows line width: 0.4 for width-1 lines, 0.5
                            // otherwise.
                            if (lSerie.LineBorder.Width == 1)
                            {
                                lSerie.Markers.Width = 0.4f;
                                lSerie.Markers.Height = 0.4f;
                            }
                            else
                            {
                                lSerie.Markers.Width = 0.5f;
                                lSerie.Markers.Height = 0.5f;
                            }
                            lSerie.Markers.AutoDepth = true;
                            lSerie.Legend.Mode = SeriesLegendMode.SeriesName;
                        }

                        lSerie.Interactivity.TooltipMode = SeriesTooltipMode.Yes;
                        // The tooltip format is the parameter's display name.
                        lSerie.Interactivity.TooltipFormat = m_parameters[p.Key];       // setting the text in the tooltip label
                    }
                }
            }
            SetupLegends();
            this.chartControl1.Refresh();
        }

        object GetMin(IValue item)
        {
            object value = null;
            try
            {
                m_ParmInfo.Min = true;
                value = item.Object(XML_VALUE, m_ParmInfo);
                m_ParmInfo.Min = false;
            }
            catch
            {
                m_ParmInfo.Min = false;
            }
            return value;
        }

        object GetMax(IValue item)
        {
            object value = null;
            try
            {
                m_ParmInfo.Max = true;
                value = item.Object(XML_VALUE, m_ParmInfo);
                m_ParmInfo.Max = false;
            }
            catch
            {
                m_ParmInfo.Max = false;
            }
            return value;
        }

        void SetupHeader(string key, float x, float y)
        {
        }

        /// <summary>
        /// Builds one chart per selected parameter, stacked top to bottom with a 3-point gap. Each
        /// chart shows its own y axis, and only the bottom chart shows the x axis. It returns
        /// before creating any series when nothing is selected.
        /// </summary>
        void SetupStackedPlot(bool isTimePlot)
        {
            
            m_mouseLock = false;
            m_mouseDown = false;
            this.chartControl1.Clear();
            this.chartControl1.Name = m_unitName;
            Chart chart = this.chartControl1.Charts[0];
            m_LineSeries.Clear();
            SetupHeadline();
            SetupCursorLabel();
            UpdateChartInteractivity();
            SetWallCursor(CursorType.Arrow);
            chartControl1.Settings.RenderSurface = TargetRenderSurface.Chart;
            chartControl1.Settings.RenderDevice = RenderDevice.Gdi;
            chartControl1.Background.FillEffect.SetGradient(GradientStyle.Horizontal, GradientVariant.ToBottom, Color.Ivory, Color.Khaki);

            // Counts the series first, because each chart's height depends on the total.
            int cnt = 0;
            foreach (KeyValuePair<string, StringDictionary> p in m_PlotterSetting.parameterSettings)
            {
                if (m_parameters.Get(p.Key) != null)
                {
                    if (p.Value.ContainsKey(SELECTED))
                    {
                        cnt++;
                    }
                }
            }
            if (cnt == 0)
            {
                // No values to plot
                return;
            }
            // Splits 82 percent of the height between the charts after the gaps. With 3 series: 82
            // - 3*2 = 76, so each chart is 25.33 high, with tops at 10, 38.33 and 66.67.
            float plotsspace = cnt;
            float height = 82 - STACKED_LINE_DIST * (plotsspace - 1);
            float chartHeight = height / plotsspace;
            float top = 10;
            float currtop;
            int chartno = 1;

            foreach (KeyValuePair<string, StringDictionary> p in m_PlotterSetting.parameterSettings)
            {
                if (p.Value.ContainsKey(SELECTED))
                {
                    if (m_parameters.Get(p.Key) != null)
                    {

                        // the first chart already exists, further charts are added
                        if (chartno > chartControl1.Charts.Count)
                        {
                            chart = chartControl1.Charts.Add();
                        }

                        currtop = top + chartHeight;
                        // Placing the margins in relative measurements starting at the top of the display
                        chart.MarginMode = MarginMode.Relative;
                        chart.Margins = new RectangleF(10, top, 85, chartHeight);
                        SetupHeader(p.Key, 10, top);

						#region YScale

                        // Setting up x axis:

                        // datetime format:
                        if (isTimePlot)
                        {
                            Xceed.Chart.Core.Axis xaxis = chart.Axis(StandardAxis.PrimaryX);
                            xaxis.ScaleMode = AxisScaleMode.DateTime;
                            xaxis.SetMajorShowAtWall(ChartWallType.Plane, true);
                            xaxis.MajorGridLine.Pattern = LinePattern.Dot;
                            xaxis.OuterTickLength = 1.5f;
                            xaxis.MinorTickLength = 1;
                            xaxis.DateTimeScale.MaxTickCount = 10;
                            xaxis.ValueFormatting.Format = ValueFormat.ShortTime;
                            xaxis.DateTimeScale.AutoMax = true;
                            xaxis.DateTimeScale.AutoMin = true;
                            xaxis.ValueFormatting.CustomFormat = "g";
                            xaxis.ValueFormatting.Format = ValueFormat.General;
                            xaxis.DateTimeScale.MajorTickMode = MajorTickModeDateTime.Interval;
                            // Hidden here; after the loop, only the last (bottom) chart's x axis
                            // is made visible, so the charts share one time scale at the bottom.
                            xaxis.Visible = false;
                            xaxis.DimensionScale.AutoLabels = false;        
                        }
                        else
                        {
                            // numeric format
                            Xceed.Chart.Core.Axis xaxis = chart.Axis(StandardAxis.PrimaryX);
                            xaxis.ScaleMode = AxisScaleMode.Normal;
                            xaxis.SetMajorShowAtWall(ChartWallType.Plane, true);
                            xaxis.MajorGridLine.Pattern = LinePattern.Dot;
                            xaxis.OuterTickLength = 1.5f;
                            xaxis.MinorTickLength = 1;
                            xaxis.NumericScale.MaxTickCount = 10;
                            xaxis.NumericScale.AutoMax = true;
                            xaxis.NumericScale.AutoMin = true;
                            xaxis.NumericScale.MajorTickMode = MajorTickModeNumeric.Interval;
                            xaxis.Visible = false;
                            xaxis.DimensionScale.AutoLabels = false;        
                        }

                        Xceed.Chart.Core.Axis act = chart.Axis(StandardAxis.PrimaryZ);
                        act.Visible = false;

						chart.View.SetPredefinedProjection(PredefinedProjection.FrontPerspective);
						Color c;
						try
						{
							KeyValuePair<string, StringDictionary> kvp = p;
							c = Color.FromName(kvp.Value["color"]);
						}
						catch
						{
							c = Color.Black;
						}
                        Xceed.Chart.Core.Axis xaxis2 = chart.Axis(StandardAxis.PrimaryY);
                        xaxis2.ScaleMode = AxisScaleMode.Normal;
                        xaxis2.NumericScale.AutoMin = true;
                        xaxis2.NumericScale.AutoMax = true;
                        // Integer division spreads about 20 labels over all charts; with 3 series
                        // each y axis gets 20/3 = 6.
                        xaxis2.NumericScale.MaxTickCount = 20 / cnt;        // number of labels displayed on the axis
                        xaxis2.NumericScale.MinorTickCount = 1;
                        xaxis2.ValueFormatting.CustomFormat = "G7";
                        xaxis2.ValueFormatting.Format = ValueFormat.Number;
                        xaxis2.Border.Color = c;
                        xaxis2.OuterTickLine.Color = c;
                        xaxis2.InnerTickLine.Color = c;
                        xaxis2.MajorGridLine.Color = Color.Gray;

						#endregion



                        LineSeries l;
                        l = m_LineSeries[p.Key] = (LineSeries)chart.Series.Add(SeriesType.Line);
                        l.MultiLineMode = MultiLineMode.None;
                        l.Name = p.Key;
                        l.Interactivity.TooltipMode = SeriesTooltipMode.Yes;
                        l.Interactivity.TooltipFormat = m_parameters[p.Key];
                        if (m_units[p.Key] != null)
                        {
                            xaxis2.Interactivity.Tooltip = String.Format("[{0}]", m_units[p.Key]);  // on the Y-axes
                        }
                        l.UseXValues = true;
                        l.LineBorder.Color = c;
                        l.LineBorder.Width = 2;
                        l.LineFillEffect.SetSolidColor(c);
                        l.DataLabels.ArrowLength = 0;           // remove the line from source
                        l.DataLabels.ArrowLine.Width = 0;
                        // Format the Marks and Labels of the plot lines
                        l.DataLabels.Text.Backplane.Style = BackplaneStyle.Rectangular;
                        l.DataLabels.Text.Backplane.FillEffect.SetSolidColor(Color.OldLace);
                        l.DataLabels.Text.Backplane.Inflate = new SizeF(6, 2);
                        l.DataLabels.Text.Font = new Font("Arial", 8);                          // Equals Fontsize
                        l.DataLabels.Mode = DataLabelsMode.None;
                        l.DataLabels.VertAlign = VertAlign.Center;
                        l.EmptyDataPointsAppearance.Mode = EmptyDataPointsAppearanceMode.Show;

                        // Moves down past this chart and the gap for the next one.
                        top = (top + chartHeight) + STACKED_LINE_DIST;      // new top location including the gap between the charts
                        chartno++;
                        plotsspace--;
                        height = height - chartHeight - STACKED_LINE_DIST;  // The remaining space
                    }
                }
            }
            // After the loop, chart refers to the last chart placed, so these settings apply only
            // to the bottom chart.
            chart.Axis(StandardAxis.PrimaryX).StaggerTexts = true;
            chart.Axis(StandardAxis.PrimaryX).StaggerOffset = STACKED_LINE_DIST * cnt - 1;
            chart.Axis(StandardAxis.PrimaryX).Visible = true;
            chart.Axis(StandardAxis.PrimaryX).DimensionScale.AutoLabels = true;
            m_DataZoomTool.MinHorzPageSize = 10;
            m_DataZoomTool.MinVertPageSize = (float)0.1f;
            SetupLegends();
            this.chartControl1.Refresh();
        }

        /// <summary>
        /// Clamps FirstPointIndex so the view holds a full page, then rebuilds the chart layout.
        /// With 50 records, PointsPerView 20 and FirstPointIndex 40, the index becomes 30. A
        /// plotType other than "stacked" or "combined" leaves the chart unchanged.
        /// </summary>
        void SetupPlot(bool isTimePlot)
        {


            // missing some data
            if (m_logData.Count <= m_PlotterSetting.PointsPerView)
            {
                m_PlotterSetting.FirstPointIndex = 0;
            }
            else if (m_logData.Count < m_PlotterSetting.PointsPerView + m_PlotterSetting.FirstPointIndex)
            {
                m_PlotterSetting.FirstPointIndex = m_logData.Count - m_PlotterSetting.PointsPerView;
            }

            switch (m_PlotterSetting.plotType)
            {
                case "stacked":
                    SetupStackedPlot(isTimePlot);
                    break;
                case "combined":
                    SetupCombinedPlot(isTimePlot);
                    break;
            }
        }

        /// <summary>
        /// Writes the control state as a fixed sequence that LoadControlState reads back in the
        /// same order: flags, title, version, name maps, unit identity, plot settings, interval,
        /// scroll value and, for temperature loggers only, line type and y range. The records come
        /// last as an array of typed values.
        /// </summary>
        public void SaveControlState(Stream stream)
        {
            int index;
            int ln = 0;
            string[] els;
            string value;
            object[] elements;
            object[] serial;
            string[] keys;
            BinaryFormatter bformatter = new BinaryFormatter();

            bformatter.Serialize(stream, IsActiveTempLogger);
            bformatter.Serialize(stream, this.isTimePlot);
            bformatter.Serialize(stream, m_Plottittle);
            bformatter.Serialize(stream, PLOT_STREAM_VERSION);
            bformatter.Serialize(stream, m_parameters);
            bformatter.Serialize(stream, m_units);
            bformatter.Serialize(stream, m_unitType);
            bformatter.Serialize(stream, m_unitName);
            bformatter.Serialize(stream, m_unitNetwork);

            keys = m_parameters.AllKeys;
            // Sized to the full record count; rows that are empty or have the wrong field count
            // are skipped and leave null slots, which LoadControlState turns back into null (gap)
            // records.
            serial = new object[m_logData.Count];

            bformatter.Serialize(stream, m_PlotterSetting.parameterSettings);
            bformatter.Serialize(stream, m_PlotterSetting.plotType);
            bformatter.Serialize(stream, m_PlotterSetting.PointsPerView);
            bformatter.Serialize(stream, m_PlotterSetting.FirstPointIndex);
            bformatter.Serialize(stream, m_logInterval);

            bformatter.Serialize(stream, position_hScrollBar.Value);
            if (IsActiveTempLogger)
            {
                bformatter.Serialize(stream, m_PlotterSetting.LineType);
                bformatter.Serialize(stream, m_PlotterSetting.MinValue);
                bformatter.Serialize(stream, m_PlotterSetting.MaxValue);
            }
            foreach (string sc in m_logData)
            {
                if (!string.IsNullOrEmpty(sc))
                {
                    index = 0;
                    els = sc.Split(m_separator);
                    if (IsActiveTempLogger)
                    {
                        int l = els.Length;
                        // Temperature-logger records end with a separator, which yields one empty
                        // trailing field; dropping it makes the field count match the parameter
                        // count.
                        if (els[l - 1] == "")
                        {
                            int j = l - 1;
                            Array.Resize(ref els, j);
                        }
                    }
                    if (els.Length == m_parameters.Count)
                    {
                        elements = new object[keys.Length];
                        foreach (string key in keys)
                        {
                            value = els[index];
                            // The "pc.time" column is stored as a DateTime on time plots (the
                            // current time if parsing fails) and as a number otherwise. Other
                            // columns are stored as numbers when they convert and as text when
                            // they do not.
                            if (key == "pc.time")
                            {
                                if (this.isTimePlot)
                                {
						            try
						            {
                                        elements[index] = DateTime.Parse(value);
						            }
						            catch
						            {
							            elements[index] = DateTime.Now;
						            }
                                }
                                else
                                {
                                    elements[index] = Convert.ToDouble(value);
                                }
                            }
                            else
                            {
                                try
                                {
                                    elements[index] = Convert.ToDouble(value);
                                }
                                catch
                                {
                                    elements[index] = value;
                                }
                            }
                            index ++;
                        }
                        serial[ln ++] = elements;
                    }
                }
            }
            bformatter.Serialize(stream, serial);
        }

		/// <summary>
		/// Asks for a file name, then writes a short header (unit name, stream version, unit name
		/// again, unit type, logger and time-plot flags) followed by SaveControlState. Any failure,
		/// including a failed save, shows an error box and returns false; cancelling the dialog
		/// returns true.
		/// </summary>
		public bool SaveChart()
		{
			bool res = true;
			try
			{
				string currentfile = "";
				SaveFileDialog dlg = new SaveFileDialog();
				string namefile = m_unitName.Replace('.', '_').Replace(':', '_').Replace(' ', '_');
				dlg.SupportMultiDottedExtensions = true;
				dlg.Filter = String.Format(MMIPlug_in.PC_Filter, namefile);
				dlg.Title = MMIPlug_in.PC_SavePlot;
				dlg.FileName = currentfile;
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					string ext = String.Format(MMIPlug_in.PC_DefaultExt, namefile);
					// Computed from the chosen name but not used further in this method.
					currentfile = Path.GetFileName(dlg.FileName.Replace(ext, ""));
					FileStream fstream = new FileStream(dlg.FileName, FileMode.Create);
					BinaryFormatter bf = new BinaryFormatter();
					bf.Serialize(fstream, m_unitName);
					bf.Serialize(fstream, PLOT_STREAM_VERSION);
					bf.Serialize(fstream, m_unitName);
					bf.Serialize(fstream, m_unitType);

					bf.Serialize(fstream, IsActiveTempLogger);
					bf.Serialize(fstream, this.isTimePlot);

					SaveControlState(fstream);
					fstream.Flush();
					fstream.Close();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, MMIPlug_in.PS_SaveFailedHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
				res = false;
			}
			return res;
		}

        /// <summary>
        /// Restores a plot written by SaveControlState, starting at its first value; any header
        /// written by SaveChart must already have been read. m_loadControlState keeps
        /// PlotterControl_VisibleChanged from discarding the loaded records when the control is
        /// hidden.
        /// </summary>
        public void LoadControlState(Stream stream)
        {
            m_loadControlState = true;
            Syncronized.UnSubscribe();
            int index;
            string[] els;
            object[] elements;
            int plotversion;
            int scrollindex;

            BinaryFormatter bformatter = new BinaryFormatter();
            bformatter.Binder = new PlotterSetupControl.PlotterStreamBinder();
            IsActiveTempLogger = (bool)bformatter.Deserialize(stream);

            isTimePlot = (bool)bformatter.Deserialize(stream);

            m_Plottittle = (string)bformatter.Deserialize(stream);
            plotversion = (int)bformatter.Deserialize(stream);
            if (plotversion != PLOT_STREAM_VERSION)
            {
                throw new UnknownFileFormatException();
            }
            
            m_parameters = (NameValueCollection)bformatter.Deserialize(stream);
            m_units = (NameValueCollection)bformatter.Deserialize(stream);
            m_unitType = (string)bformatter.Deserialize(stream);
            m_unitName = (string)bformatter.Deserialize(stream);
            m_unitNetwork = (string)bformatter.Deserialize(stream);

			// Appends the saved marker to the unit name once, so the loaded plot's settings are
			// stored apart from the live unit's settings in m_PlotterSettings.
			if (!m_unitName.Contains(MMIPlug_in.PS_Saved))
				m_unitName = String.Format("{0} {1}", m_unitName, MMIPlug_in.PS_Saved);

            m_PlotterSetting = new UnitPlotterSetupState(m_unitType);

            m_PlotterSetting.parameterSettings = (Dictionary<string, StringDictionary>)bformatter.Deserialize(stream);
            m_PlotterSetting.plotType = (string)bformatter.Deserialize(stream);
            m_PlotterSetting.PointsPerView = (int)bformatter.Deserialize(stream);
            m_PlotterSetting.FirstPointIndex = (int)bformatter.Deserialize(stream);
            m_PlotterSettings[m_unitName] = m_PlotterSetting;

            m_logInterval = (int)bformatter.Deserialize(stream);
            scrollindex = (int)bformatter.Deserialize(stream);

            // These three values exist in the stream only when the logger flag was true on save.
            if (IsActiveTempLogger)
            {
                m_PlotterSetting.LineType = (string)bformatter.Deserialize(stream);
                m_PlotterSetting.MinValue = (double)bformatter.Deserialize(stream);
                m_PlotterSetting.MaxValue = (double)bformatter.Deserialize(stream);
            }

            elements = (object[])bformatter.Deserialize(stream);
            m_logData = new StringCollection();
            // One buffer is reused for every row; each row has one value per parameter, so every
            // slot is overwritten before joining.
            els = new string[m_parameters.Count];
            foreach (object[] ec in elements)
            {
                index = 0;
                if (ec != null)
                {
                    foreach (object el in ec)
                    {
                        els[index++] = el.ToString();
                    }
                    m_logData.Add(String.Join(m_separator.ToString(), els));
                }
                else
                {
                    m_logData.Add(null);
                }
            }
            
            // Sets m_timeOfFirstSample, which BuildLogPage needs to compute x times, and fills
            // timing gaps.
            if (isTimePlot)
            {
                FillDataList(0);
            }

            Syncronized.UnSubscribe();
			
            // The product key must be known before subscribing, because the Parameter.Object
            // channel name comes from it.
            InitProductKey();
            Syncronized.Subscribe("Parameter.Object", m_ProductKey.ProductTypeID(m_unitType), new NamedEventHandler(OnParameterList));
            // Listens with OnUnitPlotViewStart, which only changes the layout; unlike
            // OnUnitPlotStart it subscribes to no live data, so the loaded records stay as saved.
            Syncronized.Subscribe("UnitPlot.Start", m_unitName, new NamedEventHandler(OnUnitPlotViewStart));


            SetupPlot(isTimePlot);
            SetupScrollBar();
            // Restoring the scroll value raises ValueChanged, which can move FirstPointIndex
            // through scrollbarline before BuildLogPage draws the page.
            this.position_hScrollBar.Value = scrollindex;

            BuildLogPage();
        }


        /// <summary>
        /// Applies a new points-per-view value from the setup page (key "MaxDataPoints", keeping
        /// the old value when absent), keeps the view inside the records and redraws.
        /// Temperature-logger plots ignore it.
        /// </summary>
        void OnPlotterSetup(object sender, NamedEventArgs baseValue)
        {
            if (!IsActiveTempLogger)
            {

                // changes data points per view
                m_PlotterSetting.PointsPerView = baseValue.Value("MaxDataPoints", m_PlotterSetting.PointsPerView);


                // If the enlarged view would run past the end, it is moved back to the last full
                // page, or to 0 when all records fit. For example, 30 records, FirstPointIndex 15
                // and PointsPerView 20 give 10.
                if (m_PlotterSetting.FirstPointIndex + m_PlotterSetting.PointsPerView > m_logData.Count)
                {
                    if (m_logData.Count > m_PlotterSetting.PointsPerView)
                    {

                        m_PlotterSetting.FirstPointIndex = m_logData.Count - m_PlotterSetting.PointsPerView;
                    }
                    else
                    {
                        m_PlotterSetting.FirstPointIndex = 0;
                    }
                }
                SetupScrollBar();

                BuildLogPage();
            }
        }

        /// <summary>
        /// Switches the control to the unit named in the navigation event. Nothing happens when
        /// name, network and type are unchanged. Otherwise all subscriptions are dropped, per-unit
        /// state is reset, and the unit's channels are subscribed again.
        /// </summary>
        void OnInitPage(object sender, NamedEventArgs baseValue)
        {
            string nm = baseValue.Value("UnitID", "");
            string net = baseValue.Value("Network", "");
            string type = baseValue.Value("Type", "");
            if (m_unitName != nm || m_unitNetwork != net || m_unitType != type)
            {
                Syncronized.UnSubscribe();

				ClearControl();

                m_unitName = nm;
                m_unitNetwork = net;
                if (m_unitType != type)
                {
                    m_unitType = type;
                    // The parameter definitions belong to the unit type, so they are dropped only
                    // when the type changes.
                    m_Parameter = null;
                }
                m_subscribeForData = true;

                // re-subscribe to navigation select view events so we receive new view selections.
                Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));

                m_ParmInfo.Values = new Dictionary<string, ParameterDataItem>();
                m_ParmInfo.Index.Clear();

                m_DataHandler = null;
                m_LogHandler = null;
                m_logData = new StringCollection();
                m_mouseDown = false;
                // Restores the unit's earlier plot settings if it has been plotted before;
                // otherwise m_PlotterSetting stays null until a plot-start or log-start event
                // supplies it.
                if (!m_PlotterSettings.TryGetValue(m_unitName, out m_PlotterSetting))
                {
                    m_PlotterSetting = null;
                }

                // Only a control named "plot" (in any case) listens to the temperature-logger
                // channels.
                if (this.Name.ToUpper() == "PLOT")
                {
                    Syncronized.Subscribe("Temperature", "Plot", new NamedEventHandler(OnLoggerDataStart));
                    Syncronized.Subscribe("TemperaturePlot.Entry", m_unitName, new NamedEventHandler(OnLogEntry));
                    Syncronized.Subscribe("TemperaturePlot.Refresh", m_unitName, new NamedEventHandler(OnRefreshNumericPlot));
                }

                Syncronized.Subscribe("UnitLog.Start", m_unitName, new NamedEventHandler(OnUnitLogStart));

                // We will be informed if the curent select unit is deleted.
                Syncronized.Subscribe("Unit.Parameter.Delete", m_unitType, new NamedEventHandler(OnDeleteUnit));
                Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));
                Syncronized.Subscribe("ProductKey", "List", new NamedEventHandler(OnProductKeyList));


                // Request all informations about unit
                InitProductKey();
                Syncronized.Subscribe("Parameter.Object", m_ProductKey.ProductTypeID(m_unitType), new NamedEventHandler(OnParameterList));
                Syncronized.Subscribe("Unit.Value.List", m_unitName, new NamedEventHandler(OnValueList));
                Syncronized.Subscribe("UnitPlot.Start", m_unitName, new NamedEventHandler(OnUnitPlotStart));
                Syncronized.Subscribe("Mmi", "Menu", new NamedEventHandler(OnMmiMenu));
                Syncronized.Subscribe("Plotter", "Setup", new NamedEventHandler(OnPlotterSetup));
                Syncronized.Subscribe("Mmi", "Button.Close", new NamedEventHandler(OnClose));
            }
        }



        /// <summary>
        /// Leaves unit mode: clears the chart and all subscriptions, keeps the network name and
        /// waits for the next unit selection.
        /// </summary>
        void OnSelectNetwork(object sender, NamedEventArgs baseValue)
        {
            ClearControl();

            m_unitName = "";
            m_unitNetwork = baseValue.Value("Network", "");

            Syncronized.UnSubscribe();
            m_DataHandler = null;
            m_LogHandler = null;
            Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
            m_subscribeForData = true;
        }

        /// <summary>
        /// Captures the parameter names, units and log interval for normal logs. Temperature-logger
        /// mode and a control named exactly "plot" ignore it, since they get these values with
        /// their own data.
        /// </summary>
        void OnUnitLogStart(object sender, NamedEventArgs baseValue)
        {
            if (!IsActiveTempLogger)
            {
                if (Name != "plot")
                {
                    object tmp = null;

                    // We need parameters to lookup a value given a parameter name.
                    m_parameters = baseValue.Value("Parameters", tmp) as NameValueCollection;

                    // We need units to display with a value given a parameters name.
                    m_units = baseValue.Value("Units", tmp) as NameValueCollection;

                    // We need to know the log interval to be able to add x values
                    m_logInterval = baseValue.Value("LogInterval", 0);

                    // An empty collection makes unit lookups return null instead of failing on a
                    // null collection.
                    if (m_units == null)
                    {
                        m_units = new NameValueCollection();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the cursor logic for the clicked point and sets m_mouseLock only when a data point
        /// was hit; every other case leaves the lock cleared.
        /// </summary>
        public void OnMouseClick(object sender, MouseEventArgs e)
        {
            HitTestResult result = this.chartControl1.HitTest(e.X, e.Y);
            if (result.Chart != null)
            {
                if (result.DataPointIndex != -1)
                {
                    m_mouseLock = false;
                    OnMouseDown(sender, e);
                    m_mouseLock = true;
                }
                else
                {
                    m_mouseLock = false;
                    OnMouseDown(sender, e);
                }
            }
            else
            {
                m_mouseLock = false;
                OnMouseDown(sender, e);   
            }
        }

		/// <summary>
		/// Shows the value under the mouse in the cursor label and makes the clicked chart active.
		/// A click beside the points first hides a shown cursor; a further such click clears the
		/// logger point label. It does nothing before a plot has created the cursor label.
		/// </summary>
		public void OnMouseDown(object sender, MouseEventArgs e)
		{
			if (m_cursor == null)
			{
				return;
			}
            if (IsActiveTempLogger)
            {
                if (series != null)
                {
                    series.DataLabels.Subset.Clear();
                }
            }
            HitTestResult result = this.chartControl1.HitTest(e.X, e.Y);
			if (result.Chart != null)
			{
				// With stacked charts this makes the clicked chart the active one.
				chartControl1.Charts.ActiveChart = result.ChartIndex;
			}
			if (result.DataPointIndex != -1)
			{
                series = (LineSeries)result.Series;
                // The x value is an OLE Automation date on time plots and the plain number from
                // the time column on numeric plots.
                object val = LookupEnum(series.Name, series.Values[result.DataPointIndex]);
                object keyval = series.XValues.GetValueForIndex(result.DataPointIndex);
                m_cursor.TextProps.Backplane.Visible = true;
                m_cursor.Text = val.ToString();
                Syncronized.Log("Info",
                    String.Format(MMIPlug_in.PL_Cursor, m_parameters[series.Name], val, m_units[series.Name], DateTime.FromOADate(Convert.ToDouble(keyval))));

                if (isTimePlot)
				{
                    m_cursor.Text = String.Format(MMIPlug_in.PL_Cursor, m_parameters[series.Name], val, m_units[series.Name], DateTime.FromOADate(Convert.ToDouble(keyval)));
				}
				else
				{
                    m_cursor.Text = keyval + ", " + val + " " + m_units[series.Name];
				}
				// Aligns the label with the top of the clicked chart, so in a stacked layout it
				// appears beside the chart that was clicked.
				m_cursor.VerticalMargin = result.Chart.Margins.Top;
                if (IsActiveTempLogger)
                {
                    // Point labels apply only to controls named "plot" (exact case) or
                    // "PLOTTERDISPALYCONTROL1" (any case).
                    if (Name == "plot" || Name.ToUpper() == "PLOTTERDISPALYCONTROL1")
                    {
                        if (e.Button == MouseButtons.Right)
                        {
                            series.DataLabels.Text.Backplane.Visible = true;
                            series.DataLabels.Text.Backplane.Style = BackplaneStyle.Rectangular;
                            series.DataLabels.ArrowLength = 2.5f;
                            series.DataLabels.ArrowLine.Width = 1;
                            series.DataLabels.VertAlign = VertAlign.Bottom;             // vertical alignment of the value label
                            series.DataLabels.Mode = DataLabelsMode.ValueY;
                            series.DataLabels.Subset.Clear();

                            // only the selected point gets a label
                            series.DataLabels.Subset.AddIndex(result.DataPointIndex);

                            // put with the given format in label
                            series.DataLabels.Format = val.ToString();
                        }
                        else
                        {
                            m_cursor.Text = string.Empty;
                            m_cursor.TextProps.Backplane.Visible = false;
                        }
                    }
                }
                chartControl1.Refresh();
            }
			else
			{
                if (m_cursor.TextProps.Backplane.Visible)
                {
				    m_cursor.Text = "";
                    m_cursor.TextProps.Backplane.Visible = false;
                    chartControl1.Refresh();
                }
                else
                {
                    if (IsActiveTempLogger)
                    {
                        if (series != null)
                        {
                            series.DataLabels.Subset.Clear();
                        }
                    }
                    chartControl1.Refresh();
                }
			}
		}


        /// <summary>
        /// Replaces the settings for the event's unit with a new layout (parameters, plot type,
        /// points per view, default 20) and redraws the existing records. The lock keeps two such
        /// events from rebuilding at once.
        /// </summary>
        void OnUnitPlotViewStart(object sender, NamedEventArgs baseValue)
        {
            lock (this)
            {
                object tmp = null;
                string ut = baseValue.Value("UnitID", "");
                m_PlotterSetting = new UnitPlotterSetupState(m_unitType);
                m_PlotterSetting.parameterSettings = baseValue.Value("Parameters", tmp) as Dictionary<string, StringDictionary>;
                m_PlotterSetting.plotType = baseValue.Value("PlotType", "");
                m_PlotterSetting.PointsPerView = baseValue.Value("PointsPrView", 20);
                m_PlotterSetting = m_PlotterSettings[ut] = m_PlotterSetting;
                SetupPlot(isTimePlot);
                SetupScrollBar();
                BuildLogPage();
            }
        }
        
        /// <summary>
        /// Stores new settings for the unit with Update set, then swaps the live-data subscriptions
        /// for new ones. The chart itself is redrawn when the resulting Log event reaches
        /// OnLoggerDataStart, where Update moves the view to the newest page.
        /// </summary>
        void OnUnitPlotStart(object sender, NamedEventArgs baseValue)
        {
            lock (this)
            {
                object tmp = null;
                string ut = baseValue.Value("UnitID", "");
                m_PlotterSetting = new UnitPlotterSetupState(m_unitType);
                m_PlotterSetting.parameterSettings = baseValue.Value("Parameters", tmp) as Dictionary<string, StringDictionary>;
                m_PlotterSetting.plotType = baseValue.Value("PlotType", "");
                m_PlotterSetting.PointsPerView = baseValue.Value("PointsPrView", 20);
                m_PlotterSetting.Update = true;

                // update information about overall plot status
                m_PlotterSetting = m_PlotterSettings[ut] = m_PlotterSetting;
                if (m_DataHandler != null)
                {
                    Syncronized.UnSubscribe(m_DataHandler);
                    Syncronized.UnSubscribe(m_LogHandler);
                    m_DataHandler = null;
                    m_LogHandler = null;
                }
                m_subscribeForData = false;

                // subscribe to new data
                m_DataHandler = Syncronized.Subscribe("Log", String.Format("{0}.{1}", m_unitName, LOGGER_NAME), new NamedEventHandler(OnLoggerDataStart));

                // Hack: We need to listen for this message to receive latest log interval (set in setup)
                m_LogHandler = Syncronized.Subscribe("UnitLog.Entry", m_unitName, new NamedEventHandler(OnLogEntry));
            }
        }

        /// <summary>
        /// Replaces the record list with the event's Data array and redraws. Events whose Plot_Type
        /// differs from this control's name are ignored (a missing Plot_Type counts as "Plotter").
        /// Temperature-logger events also carry the parameters, units, settings, title and unit
        /// identity that other plots receive through OnUnitLogStart and OnUnitPlotStart.
        /// </summary>
        void OnLoggerDataStart(object sender, NamedEventArgs baseValue)
        {
            object tmp = null;
            string[] l;
            l = baseValue.Value("Data", tmp) as String[];

            if (this.Name != baseValue.Value("Plot_Type", "Plotter"))
            {
                return;
            }

            IsActiveTempLogger = baseValue.Value("TempLogger", false);

			isTimePlot = baseValue.Value("Timeplot", true);

            if (IsActiveTempLogger)
            {
				m_selectedParametergroup = baseValue.Value("SelectedParmeterGroup", "");

                m_parameters = baseValue.Value("Parameters", tmp) as NameValueCollection;
                m_PlotterSetting = baseValue.Value("state", tmp) as UnitPlotterSetupState;

                m_units = baseValue.Value("Units", tmp) as NameValueCollection;
                m_Plottittle = baseValue.Value("PlotTittle", "");

                m_logInterval = baseValue.Value("LogInterval", 0);
                m_unitType = baseValue.Value("Type", "");
                m_unitName = baseValue.Value("UnitID", "");
                m_unitNetwork = baseValue.Value("Network", "");
                if (String.IsNullOrEmpty(m_unitName))
                {
                    m_PlotterSettings[m_unitName] = m_PlotterSetting;
                }
            }
            // Without data in the event the previous records stay and are only redrawn.
            if (l != null)
            {
                m_logData = new StringCollection();
                m_logData.AddRange(l);

                 if (isTimePlot)
                {
                    FillDataList(0);
                }
            }

            if (m_PlotterSetting != null)
            {
                // With Update set the view jumps to the last full page, e.g. 120 records and
                // PointsPerView 20 give FirstPointIndex 100.
                if (m_PlotterSetting.Update)
                {
                    if (m_logData.Count > m_PlotterSetting.PointsPerView)
                    {
                        m_PlotterSetting.FirstPointIndex = m_logData.Count - m_PlotterSetting.PointsPerView;
                    }
                }
                SetupPlot(isTimePlot);
                SetupScrollBar();
                BuildLogPage();
            }
				
        }

        /// <summary>
        /// Accepts parameter definitions only for this unit's product type and only when they are a
        /// new object. The definitions feed the legend tooltips and the enum lookups.
        /// </summary>
        void OnParameterList(object sender, NamedEventArgs baseValue)
        {
            object tmp = null;
            IParameter p = baseValue.Value("Parameter", tmp) as IParameter;

            string type = baseValue.Value("Type", "");
            if (p != null && type == m_ProductKey.ProductTypeID(m_unitType) && p != m_Parameter)
            {
                m_Parameter = p;
                UpdateLegendInteractivity();
                chartControl1.Refresh();
            }
        }

        /// <summary>
        /// Stores the unit's current values in m_ParmInfo, where the help and enum text lookups
        /// read them.
        /// </summary>
        void OnValueList(object sender, NamedEventArgs baseValue)
        {
            object tmp = null;
            string unit = baseValue.Value("UnitID", "");
            if (unit == m_unitName)
            {
                Dictionary<string, ParameterDataItem> values;
                values = baseValue.Value("ValueList", tmp) as Dictionary<string, ParameterDataItem>;
                if (values != null)
                {
                    m_ParmInfo.Values = values;
                }
                else
                {
                    Syncronized.Log("Error", "Value ParmInfo value is null!");
                }
            }
        }

        void OnProductKeyList(object sender, NamedEventArgs baseValue)
        {
            InitProductKey();
        }

        /// <summary>
        /// Rebuilds a numeric (non-time) temperature-logger plot from the event's complete record
        /// array. Every valid row is appended, and each series keeps only its last PointsPerView
        /// points.
        /// </summary>
        void OnRefreshNumericPlot(object sender, NamedEventArgs baseValue)
        {
            if (this.Name != baseValue.Value("Plot_Type", "Plotter"))
            {
                return;
            }
            if (this.Name == "plot")
            {
                object temp = null;
                if (baseValue.Value("state", temp) != null)
                {
                    m_PlotterSetting = baseValue.Value("state", temp) as UnitPlotterSetupState;
                    if (string.IsNullOrEmpty(m_unitName))
                    {
                        m_PlotterSettings[m_unitName] = m_PlotterSetting;
                    }
                }
            }
            int index;
            int tix;
            GetTimeIndex(out tix);
            string unit = baseValue.Value("UnitID", "");
            LineSeries lSerie;
            string val;
            object tmp = null;
            string[] data = baseValue.Value("Data", tmp) as String[];
            if (m_unitName == unit && data != null)
            {
                this.m_logData.Clear();
                string[] keys = m_parameters.AllKeys;
                foreach (string key in keys)
                {
                    if (m_LineSeries.TryGetValue(key, out lSerie))
                    {
                        lSerie.Values.Clear();
                        lSerie.XValues.Clear();
                    }
                }

                foreach (string s in data)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
						string[] elements = s.Split(m_separator);
						int i = elements.Length;
						if (elements[i - 1] == "")
						{
							int j = i - 1;
							Array.Resize(ref elements, j);
						}
						// Rows whose field count differs from the parameter count are neither
						// stored nor plotted.
						if (elements.Length != m_parameters.Count)
						{
							continue;
						}
						this.m_logData.Add(s);
                        if (m_logData != null && m_PlotterSetting != null)
                        {
                            isAutoScrool();
                        }
                        bool f = false;
                        index = 0;
                        foreach (string key in keys)
                        {
                            val = elements[index++];
                            if (!string.IsNullOrEmpty(val))
                            {
                                if (m_LineSeries.TryGetValue(key, out lSerie))
                                {
                                    try
                                    {
                                        double y = Convert.ToDouble(val);
                                        // On numeric plots the x value is the number in the
                                        // "pc.time" column.
                                        lSerie.AddXY(y, Convert.ToDouble(elements[tix]));
                                        UpdateLegend(key, val);
                                    }
                                    catch
                                    {
                                        // values that cannot be converted are not plotted
                                    }
                                    // The oldest point is dropped once a series exceeds a view;
                                    // FirstPointIndex advances at most once per row, however many
                                    // series were trimmed.
                                    if (lSerie.Values.Count > m_PlotterSetting.PointsPerView)
                                    {
                                        f = true;
                                        lSerie.Values.RemoveAt(0);
                                        lSerie.XValues.RemoveAt(0);
                                    }
                                }
                            }
                        }
                        if (f)
                        {
                            m_PlotterSetting.FirstPointIndex++;
                        }
                        SetupScrollBar();
                        // Header and axis labels refresh only every c rows. Integer division gives
                        // c = 1 below 500 points per view; with 1000 points and a 10 s interval, c
                        // = 2*10+1 = 21.
                        int c = 1;
                        if (m_logData.Count > m_PlotterSetting.PointsPerView)
                        {
                            c = m_PlotterSetting.PointsPerView / MAX_DATA_POINTS * m_logInterval + 1;
                        }
                        else
                        {
                            c = m_logData.Count / MAX_DATA_POINTS * m_logInterval + 1;
                        }
                        if (m_logData.Count % c == 0)
                        {
                            UpdateLegendHeader();
                            SetAxisLabels();
                        }
                    }
                }
            }
            this.chartControl1.Refresh();
        }


        /// <summary>
        /// Handles one new record. It is stored in every case, but it is drawn only when the view
        /// already showed the newest record; otherwise only the scroll bar and legend change, so a
        /// user looking at older data is not moved.
        /// </summary>
        void OnLogEntry(object sender, NamedEventArgs baseValue)
        {
            if (this.Name != baseValue.Value("Plot_Type", "Plotter"))
            {
                return;
            }

            if (this.Name == "plot")
            {
                object temp = null;
                if (baseValue.Value("state", temp) != null)
                {
                    m_PlotterSetting = baseValue.Value("state", temp) as UnitPlotterSetupState;
                    if (string.IsNullOrEmpty(m_unitName))
                    {
                        m_PlotterSettings[m_unitName] = m_PlotterSetting;
                    }
                }
            }

            int index;
            int tix;
            GetTimeIndex(out tix);
            string unit = baseValue.Value("UnitID", "");
            DateTime dt = DateTime.Now;
            LineSeries lSerie;
            string val;
            bool isNotAtEnd = false;

            // A hidden control gives up its live subscriptions and chart, and subscribes again on
            // the next VisibleChanged.
            if (!this.Visible && m_DataHandler != null)
            {
                Syncronized.UnSubscribe(m_DataHandler);
                Syncronized.UnSubscribe(m_LogHandler);
                m_DataHandler = null;
                m_LogHandler = null;
                m_subscribeForData = true;
                this.ClearControl();
            }

            if (m_unitName == unit && m_logData != null)
            {
                string data = baseValue.Value("Data", "");
                string[] elements = data.Split(m_separator);
				if (IsActiveTempLogger)
				{
					int i = elements.Length;
					if (elements[i - 1] == "")
					{
						int j = i - 1;
						Array.Resize(ref elements, j);
					}
				}
                if (elements.Length != m_parameters.Count)
                {
                    return;
                }
                if (m_logData != null && m_PlotterSetting != null)
                {
                    // Evaluated before the record is added, so it tells whether the previous
                    // newest record was in view.
                    isNotAtEnd = isAutoScrool();
                }
                this.m_logData.Add(data);
                string[] keys = m_parameters.AllKeys;

                bool f = false;
                index = 0;
                if (!isNotAtEnd)
                {
                    SetupScrollBar();
                    foreach (string key in keys)
                    {
                        val = elements[index++];
                        try
                        {
                            UpdateLegend(key, val);
                        }
                        catch
                        {
                            UpdateLegend(key, null);
                        }
                    }
					int c = 1;
					if (m_logData != null && m_PlotterSetting != null)
					{
						if (m_logData.Count > m_PlotterSetting.PointsPerView)
						{
							c = m_PlotterSetting.PointsPerView / MAX_DATA_POINTS * m_logInterval + 1;
						}
						else
						{
							c = m_logData.Count / MAX_DATA_POINTS * m_logInterval + 1;
						}
						if (m_logData.Count % c == 0)
						{
							UpdateLegendHeader();
							this.chartControl1.Refresh();
						}
					}
                    return;
                }

                // we need to add
                dt = m_timeOfFirstSample.AddSeconds((m_logData.Count - 1) * m_logInterval);
                foreach (string key in keys)
                {
                    val = elements[index++];
                    if (m_LineSeries.TryGetValue(key, out lSerie))
                    {
                        try
                        {
                            double y = Convert.ToDouble(val);
                            // Infinite or NaN values become empty points, which appear as gaps
                            // instead of breaking the y scale.
                            if (double.IsNegativeInfinity(y) || double.IsPositiveInfinity(y) || double.IsNaN(y))
                            {
                                lSerie.Values.Add(DBNull.Value);
                                lSerie.XValues.Add(dt.ToOADate());
                            }
                            else if (this.isTimePlot)
                            {
                                if (this.IsActiveTempLogger)
                                {
                                    dt = Convert.ToDateTime(elements[tix]);
                                }
                                lSerie.AddXY(y, dt.ToOADate());
                            }
                            else
                            {
                                lSerie.AddXY(y, Convert.ToDouble(elements[tix]));
                            }
                            UpdateLegend(key, val);
                        }
                        catch
                        {
                            lSerie.Values.Add(DBNull.Value);
                            lSerie.XValues.Add(dt.ToOADate());
                            UpdateLegend(key, null);
                        }
                        if (lSerie.Values.Count > m_PlotterSetting.PointsPerView)
                        {
                            f = true;
                            lSerie.Values.RemoveAt(0);
                            lSerie.XValues.RemoveAt(0);
                        }
                    }
                }
                if (f)
                {
                    m_PlotterSetting.FirstPointIndex++;
                }
                SetupScrollBar();
                int c1 = 1;
                if (m_logData.Count > m_PlotterSetting.PointsPerView)
                {
                    c1 = m_PlotterSetting.PointsPerView / MAX_DATA_POINTS * m_logInterval + 1;
                }
                else
                {
                    c1 = m_logData.Count / MAX_DATA_POINTS * m_logInterval + 1;
                }
                if (m_logData.Count % c1 == 0)
                {
                    UpdateLegendHeader();
                    this.SetAxisLabels();
                    this.chartControl1.Refresh();
                }
            }
        }

        /// <summary>
        /// Adds the same value at the same time to every plotted series; BuildLogPage uses it with
        /// DBNull to draw a gap for null records.
        /// </summary>
        void InsertPoint(DateTime dt, object value)
        {
            LineSeries lSerie;
            string[] keys = m_parameters.AllKeys;
            foreach (string key in keys)
            {
                if (m_LineSeries.TryGetValue(key, out lSerie))
                {
                    lSerie.Values.Add(value);
                    lSerie.XValues.Add(dt.ToOADate());
                }
            }
        }

        /// <summary>
        /// Redraws every series from the records FirstPointIndex through m_selectLastLine. The wait
        /// cursor shows while this runs and is restored even on failure. Each row's values also go
        /// to the legend, so the legend ends up showing the last row in view.
        /// </summary>
        void BuildLogPage()
        {
            int index = m_PlotterSetting.FirstPointIndex;
            string[] els;
            string el;
            DateTime dt = DateTime.Now;
            LineSeries lSerie;
            int j, l;
            char[] sep = new char[] { m_separator };

            SetWallCursor(CursorType.Wait);
            SetAxisLabels();
            int tix;
            for (int v = 0; v < m_parameters.Count; v++)
            {
                string k = m_parameters.GetKey(v);
                if (m_LineSeries.TryGetValue(k, out lSerie))
                {
                    lSerie.Values.Clear();
                    lSerie.XValues.Clear();
                }
            }

            GetTimeIndex(out tix);

            try
            {
                // Index of the last record in view: FirstPointIndex + PointsPerView - 1, or the
                // last record when fewer remain. With FirstPointIndex 30, PointsPerView 20 and 45
                // records, this is 44.
                this.m_selectLastLine = (this.m_logData.Count >= (index + m_PlotterSetting.PointsPerView)) ?
                    index + m_PlotterSetting.PointsPerView - 1 : this.m_logData.Count - 1;          // last datapoint in view (0 indexed)
                
                // foreach parameter add datetime on x for all y values
                string[] keys = m_parameters.AllKeys;
                while (index <= this.m_selectLastLine)
                {
                    try
                    {
                        // Default x time from the row's position; it relies on m_timeOfFirstSample
                        // set by FillDataList.
                        dt = m_timeOfFirstSample.AddSeconds(index * m_logInterval);
                        if (!string.IsNullOrEmpty(m_logData[index]))
                        {
                            els = m_logData[index].Split(sep);
                            if (IsActiveTempLogger)
                            {
                                l = els.Length;
                                if (els[l - 1] == "")
                                {
                                    j = l - 1;
                                    Array.Resize(ref els, j);
                                }
                            }
                            if (els.Length != m_parameters.Count)
                            {
                                // The finally block still advances index, so a skipped row cannot
                                // stop the loop.
                                continue;
                            }
                        }
                        else
                        {
                            InsertPoint(dt, DBNull.Value);
                            continue;
                        }
                        int i = 0;
                        
                        foreach (string key in keys)
                        {
                            el = els[i++];
                            if (m_LineSeries.TryGetValue(key, out lSerie))
                            {
                                try
                                {
                                    double y = Convert.ToDouble(el);
                                    if (double.IsNegativeInfinity(y) || double.IsPositiveInfinity(y) || double.IsNaN(y))
                                    {
                                        lSerie.Values.Add(DBNull.Value);
                                        lSerie.XValues.Add(dt.ToOADate());
                                    }
                                    else if (this.isTimePlot)
                                    {
                                        if (this.IsActiveTempLogger)
                                        {
                                            // Temperature-logger rows carry their own time in the
                                            // "pc.time" column, which replaces the computed one.
                                            dt = Convert.ToDateTime(els[tix]);
                                        }
                                        lSerie.AddXY(y, dt.ToOADate());
                                    }
                                    else
                                    {
                                        lSerie.AddXY(y, Convert.ToDouble(els[tix]));
                                    }
                                }
                                catch
                                {
                                    if (index == this.m_selectLastLine)
                                    {
                                        UpdateLegend(key, null);
                                    }
                                    lSerie.Values.Add(DBNull.Value);
                                    lSerie.XValues.Add(dt.ToOADate());
                                }
                                UpdateLegend(key, el);
                            }
                        }
                    }
                    finally
                    {
                        index++;
                    }

                }
            }
            catch (Exception ex)
            {
                Syncronized.Log("Exception", "Displaying chart failed!", ex);
            }
            finally
            {
                SetWallCursor(CursorType.Arrow);
                chartControl1.Refresh();
            }
        }

        /// <summary>
        /// When the shown unit is deleted, the control empties itself and waits for a new unit
        /// selection.
        /// </summary>
        void OnDeleteUnit(object sender, NamedEventArgs baseValue)
        {
            string unitid = baseValue.Value("UnitID", "");

            if (m_unitName == unitid)
            {
                m_unitName = "";
                m_unitNetwork = "";
                Syncronized.UnSubscribe();
                m_DataHandler = null;
                m_LogHandler = null;
                Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
                m_subscribeForData = false;
                ClearControl();
            }
        }

		/// <summary>
		/// Field position of the "pc.time" column, equal to its key position in m_parameters; -1
		/// and false when there is none.
		/// </summary>
		bool GetTimeIndex(out int index)
        {
            for (int i = 0; i < m_parameters.Count; i++)
            {
                if (m_parameters.GetKey(i) == "pc.time")
                {
                    index = i;
                    return true;
                }
            }
            index = -1;
            return false;
        }

        /// <summary>
        /// Time of the first record whose time field parses; rows that fail to split or parse are
        /// skipped. It returns false with a default DateTime when none parses.
        /// </summary>
        bool GetStartTime(out DateTime startTime)
        {
            char[] sep = new char[] { m_separator };
            string[] els;
            int tix = -1;
            if (GetTimeIndex(out tix))
            {
                foreach (string s in m_logData)
                {
                    try
                    {
                        els = s.Split(sep);
                        startTime = DateTime.Parse(els[tix]);
                        return true;
                    }
                    catch
                    { }
               }
            }
            startTime = new DateTime();
            return false;
        }

        /// <summary>
        /// Time of the last record, or the current time when it cannot be read or there is no time
        /// column.
        /// </summary>
        DateTime GetEndTime()
        {
            char[] sep = new char[] { m_separator };
            string[] els;
            int tix = -1;
            DateTime endtime = DateTime.Now;
            if (GetTimeIndex(out tix))
            {
                try
                {
                    els = m_logData[m_logData.Count - 1].Split(sep);
                    endtime = DateTime.Parse(els[tix]);
                }
                catch
                {
                    endtime = DateTime.Now;
                }
            }
            return endtime;
        }

        // fills in missing samples in the log data list
        void FillDataList(int startIndex)
        {

            int cnt;
            int tix;
            DateTime ct = new DateTime();
            TimeSpan diff;
            string record;
            string[] els;
            char[] sep = new char[] { m_separator };
            m_timeOfFirstSampleOk = false;

            if (!GetTimeIndex(out tix))
            {
                return;
            }

            // Looping through the datalist
            while (startIndex < m_logData.Count)
            {

                try
                {

                    els = m_logData[startIndex].Split(sep);
                    DateTime dt = DateTime.Parse(els[tix]);
                    // The first parsable row sets the reference time all expected positions are
                    // measured from.
                    if (!m_timeOfFirstSampleOk)
                    {
                        m_timeOfFirstSample = dt;
                        m_timeOfFirstSampleOk = true;
                        // temp logger data is not filled in
                        if (IsActiveTempLogger)
                        {
                            return;
                        }
                        ct = dt;
                        startIndex++;
                    }
                    else
                    {
                        diff = dt - ct;
                        if (diff.TotalSeconds < 1)
                        {
                            // duplicated sample, remove it
                            m_logData.RemoveAt(startIndex);
                        }
                        else
                        {
                            //find time diff between this sample and its expected time (to see if we need to add measure points)
                            diff = dt - m_timeOfFirstSample.AddSeconds(m_logInterval * startIndex);
                            
                            if (diff.TotalSeconds >= (2* m_logInterval)) 
                            {
                                // Number of records to insert before this row. With interval 10,
                                // index 5 (expected t0+50) and actual t0+80: diff 30 >= 20, so
                                // (30-10)/10 = 2 empty records are inserted and the row moves to
                                // index 7.
                                cnt = (int)((diff.TotalSeconds - m_logInterval) / m_logInterval);
                                record = null;
                                // Only gaps of at most 3 seconds repeat the previous record;
                                // larger gaps insert null records, which are drawn as gaps.
                                if (diff.TotalSeconds <= 3)
                                {
                                    record = m_logData[startIndex - 1];
                                }
                                for (int i = 0; i < cnt; i++)
                                {
                                    m_logData.Insert(startIndex, record);
                                    startIndex++;
                                }
                            }
                            ct = dt;
                            startIndex++;
                        }
                    }
                }
                catch
                {
                    // bad sample, remove it
                    m_logData.RemoveAt(startIndex);
                }
            }
        }

        /// <summary>
        /// Showing the control (re)creates its subscriptions: "plot" controls make sure each
        /// temperature channel is subscribed once, and pending live-data subscriptions are made.
        /// Hiding it discards the records (unless they were loaded from a file), drops live
        /// subscriptions and clears the chart.
        /// </summary>
        void PlotterControl_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                if (Name.ToUpper() == "PLOT")
                {
                    // The existence check keeps repeated show events from subscribing the same
                    // handler twice.
                    if (!Syncronized.IsExist("Temperature", "Plot", new NamedEventHandler(OnLoggerDataStart)))
                    {
                        Syncronized.Subscribe("Temperature", "Plot", new NamedEventHandler(OnLoggerDataStart));
                    }
                    if (!Syncronized.IsExist("TemperaturePlot.Entry", m_unitName, new NamedEventHandler(OnLogEntry)))
                    {
                        Syncronized.Subscribe("TemperaturePlot.Entry", m_unitName, new NamedEventHandler(OnLogEntry));
                    }
                    if (!Syncronized.IsExist("TemperaturePlot.Refresh", m_unitName, new NamedEventHandler(OnRefreshNumericPlot)))
                    {
                        Syncronized.Subscribe("TemperaturePlot.Refresh", m_unitName, new NamedEventHandler(OnRefreshNumericPlot));
                    }
                }
                if (m_subscribeForData)
                {
                    if (m_DataHandler != null)
                    {
                        Syncronized.UnSubscribe(m_DataHandler);
                        Syncronized.UnSubscribe(m_LogHandler);
                    }
                    m_subscribeForData = false;
                    // subscribe to new data
                    m_DataHandler = Syncronized.Subscribe("Log", String.Format("{0}.{1}", m_unitName, LOGGER_NAME), new NamedEventHandler(OnLoggerDataStart));

                    // Hack: We need to listen for this message to receive latest log interval (set in setup)
                    m_LogHandler = Syncronized.Subscribe("UnitLog.Entry", m_unitName, new NamedEventHandler(OnLogEntry));
                    // Controls not named "plot" also ask the main window to show their configure
                    // button.
                    if (this.Name.ToUpper() != "PLOT")
                    {
                        NamedEventArgs ss = new NamedEventArgs("MenuItem", "UnitPlot.configure_button", "Visible", true);
                        Syncronized.Event("Mmi", "Button.Show").Raise(this, ss);
                    }
                }
            }
            else
            {
                if (!m_loadControlState)
                {
                    m_logData = new StringCollection();
                }
                if (m_DataHandler != null)
                {
                    Syncronized.UnSubscribe(m_DataHandler);
                    Syncronized.UnSubscribe(m_LogHandler);
                }
                m_DataHandler = null;
                m_LogHandler = null;
                m_subscribeForData = true;
                ClearControl();
            }
        }

        /// <summary>
        /// Runs print, export and save commands from the main menu while this control is visible in
        /// a form. The legend is set to two columns during the dialog and then back to the
        /// width-based layout.
        /// </summary>
        void OnMmiMenu(object sender, NamedEventArgs baseValue)
        {
            if (this.Visible && this.ParentForm != null)
            {
				Legend legend;
				legend = legend = this.chartControl1.Legends[0];

                legend.Data.ExpandMode = (m_LineSeries.Count > 2) ? LegendExpandMode.Column : LegendExpandMode.Row;        // Expand mode

                legend.Data.RowCount = m_LineSeries.Count / 2;     // Expand count
                if (m_LineSeries.Count % 2 > 0)
                {
                    legend.Data.RowCount += 1;
                }
                try
                {
                    String menuItem = baseValue.Value("MenuItem", "");
                    switch (menuItem)
                    {
                        // The three print commands all open the same print manager dialog.
                        case "show_page_setup_dialog":
                            this.chartControl1.PrintManager.ShowDialog();
                            break;
                        case "show_print_dialog":
                            this.chartControl1.PrintManager.ShowDialog();
                            break;
                        case "show_print_preview_dialog":
                            this.chartControl1.PrintManager.ShowDialog();
                            break;
                        case "show_export_dialog":
                            this.chartControl1.ImageExport.ShowDialog();
                            break;
                        case "show_plot_export_dialog":
                            if (IsActiveTempLogger && Visible)
                            {
                                SaveChart();
                            }
                            break;
                    }
                }
                catch (ThreadAbortException abortex)
                {
                    Syncronized.Log("Exception", "Command failed.", abortex);
                    Thread.ResetAbort();
                }
                catch (Exception ex)
                {
                    Syncronized.Log("Exception", "Command failed.", ex);
                }
                SetLegendExpandMode();
            }
        }

        /// <summary>
        /// Hides the cursor text and point label, converts the new scroll value into a first record
        /// index and redraws only when that index changed.
        /// </summary>
        void position_hScrollBar_ValueChanged(object sender, EventArgs e)
        {
            // When moving the scrollbar the cursor text and the point label are removed
            if (m_cursor != null)
            {
                m_cursor.Text = "";
                m_cursor.TextProps.Backplane.Visible = false;
            }
            if (series != null)
            {
                series.DataLabels.Subset.Clear();
            }

            if (m_PlotterSetting != null)
            {
                int index = scrollbarline(position_hScrollBar.Value);
                if (index != m_PlotterSetting.FirstPointIndex)
                {
                    m_PlotterSetting.FirstPointIndex = index;
                    BuildLogPage();
                }
            }
        }


        /// <summary>
        /// With more than one chart (the stacked layout) the labels are reset to the header; the
        /// legend layout is recalculated for the new width in every case.
        /// </summary>
        void PlotterDisplayControl_Resize(object sender, EventArgs e)
        {
            if (this.chartControl1.Charts.Count > 1)
            {
                this.chartControl1.Labels.Clear();
				this.chartControl1.Labels.Add(m_header);

				LineSeries l;
                foreach (Chart chart in this.chartControl1.Charts)
                {
                    foreach (SeriesBase seriesBase in chart.Series)
                    {
                        if (seriesBase is LineSeries)
                        {
                            l = (LineSeries)seriesBase;
                            SetupHeader(l.Name, 10, (float)chart.Margins.Y);     // Setting the header name for each stacked chart
                        }
                    }
                }
            }
            SetLegendExpandMode();
        }

		#region Windows Form Designer generated code

        /// <summary>
        /// Releases designer-created components, then the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Lays out the chart across three 10/85/5 percent columns and three rows, with the scroll
		/// bar in the middle column of a fixed 17-pixel bottom row, so it spans the same width as
		/// the chart's plot area.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlotterDisplayControl));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.position_hScrollBar = new System.Windows.Forms.HScrollBar();
			this.chartControl1 = new Xceed.Chart.ChartControl();
			this.tableLayoutPanel1.SuspendLayout();
			base.SuspendLayout();
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10f));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 85f));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 5f));
			this.tableLayoutPanel1.Controls.Add(this.position_hScrollBar, 1, 3);
			this.tableLayoutPanel1.Controls.Add(this.chartControl1, 0, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 87f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 3f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 17f));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(613, 558);
			this.tableLayoutPanel1.TabIndex = 0;
			this.position_hScrollBar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.position_hScrollBar.Location = new System.Drawing.Point(61, 540);
			this.position_hScrollBar.Maximum = 1000;
			this.position_hScrollBar.Name = "position_hScrollBar";
			this.position_hScrollBar.Size = new System.Drawing.Size(521, 18);
			this.position_hScrollBar.TabIndex = 1;
			this.position_hScrollBar.TabStop = true;
			this.position_hScrollBar.ValueChanged += new System.EventHandler(this.position_hScrollBar_ValueChanged);
			this.chartControl1.BackColor = System.Drawing.SystemColors.Control;
			this.chartControl1.Background = (Background)resources.GetObject("chartControl1.Background");
			this.chartControl1.Charts = (ChartCollection)resources.GetObject("chartControl1.Charts");
			this.tableLayoutPanel1.SetColumnSpan(this.chartControl1, 3);
			this.chartControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chartControl1.InteractivityOperations = (InteractivityOperationsCollection)resources.GetObject("chartControl1.InteractivityOperations");
			this.chartControl1.Labels = (ChartLabelCollection)resources.GetObject("chartControl1.Labels");
			this.chartControl1.Legends = (LegendCollection)resources.GetObject("chartControl1.Legends");
			this.chartControl1.Location = new System.Drawing.Point(3, 3);
			this.chartControl1.Name = "chartControl1";
			this.tableLayoutPanel1.SetRowSpan(this.chartControl1, 3);
			this.chartControl1.Settings = (Settings)resources.GetObject("chartControl1.Settings");
			this.chartControl1.Size = new System.Drawing.Size(607, 534);
			this.chartControl1.TabIndex = 2;
			this.chartControl1.Text = "chartControl1";
			this.chartControl1.Watermarks = (WatermarkCollection)resources.GetObject("chartControl1.Watermarks");
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.Controls.Add(this.tableLayoutPanel1);
			base.Name = "PlotterDisplayControl";
			base.Size = new System.Drawing.Size(613, 558);
			base.VisibleChanged += new System.EventHandler(this.PlotterControl_VisibleChanged);
			this.tableLayoutPanel1.ResumeLayout(false);
			base.ResumeLayout(false);
		}

		#endregion
       
    } // class
} // namespace
