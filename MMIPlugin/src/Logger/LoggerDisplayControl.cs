/*
 * Shows a unit's data log as HTML tables in an embedded web browser and can export the whole log
 * to an HTML file. Selecting a unit resets state and subscribes to a set of bus events. While the
 * control is visible it also subscribes to the full log snapshot (OnLoggerDataStart) and to single
 * new entries (OnLogEntry); when it is hidden it drops those two subscriptions and discards the
 * data, and it restores them when shown again. The snapshot fills m_parameters (column keys and
 * names), m_units and m_logData, then builds either an index of line ranges or one page of rows,
 * depending on whether the log is longer than m_maxLines. Index rows call back into SetPage
 * through window.external, which works because the control is the browser's scripting object. Each
 * log line is split on m_separator, and its field count must equal the parameter count; error
 * codes become resource strings and other values go through LookupEnum.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using ALRATO;
using Tools;
using MMIPlugin.Resources;

namespace Logger
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public partial class LoggerDisplayControl : UserControl
    {
        #region Constants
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
        /// Resolved against the application's startup folder and loaded into the browser at
        /// construction. BuildLogPage, BuildLogIndex and OnLogEntry work on this document's body
        /// and its "tablebody" element.
        /// </summary>
        const string DOCUMENT_NAME = @"Documents\Logger.htm";
        /// <summary>
        /// Template text that is read as UTF-16 and written at the start of an exported file. The
        /// table rows and the closing body and html tags follow it.
        /// </summary>
        const string SAVE_DOCUMENT_NAME = @"Documents\Logger.tpl";
        #endregion

        #region Variables
         /// <summary>
         /// Event bus module that every subscription in this control goes through. After each
         /// parameterless UnSubscribe, the handler subscribes to Navigation/Select.Unit again so
         /// that unit selection still reaches OnInitPage.
         /// </summary>
         Renrenia.EventModule Syncronized = new Renrenia.EventModule("UnitPageControl");
         
         /// <summary>
         /// Also sets the threshold for choosing an index over a page, and the factor by which
         /// BuildLogIndex groups lines.
         /// </summary>
         private int m_maxLines = 400; //Maximum lines in the table on one page
         char m_separator = ';'; //Separator in data log string
         /// <summary>
         /// True while an index rather than a page is shown. OnLogEntry uses it to choose between
         /// rebuilding the index and appending a row.
         /// </summary>
         bool m_showIndex = true; //Dsiplay index page
         string m_unitType; //Type of the unit
         string m_unitName; //Name of the unit
         string m_unitNetwork; //Name of the network

         IParameter m_Parameter; //Current parameter
         NameValueCollection m_parameters; //Parameters of the log
         NameValueCollection m_units; //Units of the log
         /// <summary>
         /// Null until a snapshot arrives, and null again after a unit change or after the control
         /// is hidden. OnLogEntry ignores entries while it is null.
         /// </summary>
         StringCollection m_logData; //Log lines
         /// <summary>
         /// Set when the data subscriptions are still pending because the control was hidden.
         /// LoggerDisplayControl_VisibleChanged makes the subscriptions once the control becomes
         /// visible.
         /// </summary>
         bool m_subscribeForData; //Subscribed for data
         /// <summary>
         /// Tracked by browser focus, not by mouse position. While it is true, newly appended rows
         /// are not scrolled into view.
         /// </summary>
         bool m_mouseOver = false; //Mouse over data window
         /// <summary>
         /// Column index of the line.number field, set while the headers are rendered and used to
         /// read each row's line number.
         /// </summary>
         int m_lineIndex; //Index of the line number
         string m_directory; //File directory
         string m_filename; //File name
         /// <summary>
         /// Together with m_selectLastLine this forms an inclusive range of indexes into m_logData,
         /// covering either the current page or the current index.
         /// </summary>
         int m_selectedLine; //First line in the table
         int m_selectLastLine; //Last line in the table
         //Event handlers
         EventHandler m_LogHandler;
         /// <summary>
         /// With m_LogHandler, the handle of one of the two data subscriptions, kept so both can be
         /// removed one by one when the control is hidden. Null means the data subscriptions are
         /// not active.
         /// </summary>
         EventHandler m_DataHandler;
        #endregion

        #region Construction
        public LoggerDisplayControl()
        {
            InitializeComponent();
            //Disable mouse and ctrl keys accels
            logger_webBrowser.AllowWebBrowserDrop = false;
            logger_webBrowser.IsWebBrowserContextMenuEnabled = false;
            logger_webBrowser.WebBrowserShortcutsEnabled = false;
            // Makes this object visible to page script as window.external, which is how the index
            // rows call SetPage. The class is marked ComVisible for this.
            logger_webBrowser.ObjectForScripting = this;
            logger_webBrowser.GotFocus += new EventHandler(logger_webBrowser_GotFocus);
            logger_webBrowser.LostFocus += new EventHandler(logger_webBrowser_LostFocus);

            string file_name = Path.Combine(Application.StartupPath, DOCUMENT_NAME);
            // Navigation finishes asynchronously. The builders replace Document.Body content, so
            // they depend on this page having loaded first.
            logger_webBrowser.Url = new Uri(file_name);

            Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
            Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));

            Application.ApplicationExit += Syncronized.WrapHandler(new EventHandler(Application_ApplicationExit));
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Syncronized.EndLoop = true;
            Syncronized.UnSubscribe();
        }

        void logger_webBrowser_GotFocus(object sender, EventArgs e)
        {
            m_mouseOver = true;
        }

        void logger_webBrowser_LostFocus(object sender, EventArgs e)
        {
            m_mouseOver = false;
        }
        #endregion

        #region Logs
        /// <summary>
        /// Called from page script with the first and last line indexes of an index row, passed as
        /// strings. A range of fewer than m_maxLines lines is shown as a page; a wider range is
        /// shown as a finer index. Example with m_maxLines 400: SetPage("400","799") gives 799 -
        /// 400 = 399 &lt; 400, so it shows a page; SetPage("0","500000") gives an index whose rows
        /// each cover 160000 lines.
        /// </summary>
        public void SetPage(string line, string endline)
        {
            m_selectedLine = int.Parse(line);
            m_selectLastLine = int.Parse(endline);
            if (m_selectLastLine - m_selectedLine < m_maxLines)
            {
                BuildLogPage();
            }
            else
            {
                BuildLogIndex();
            }
        }

        /// <summary>
        /// Lists the range m_selectedLine..m_selectLastLine as clickable rows, each covering a
        /// group of lines and labelled with field 1 of the first and last line in that group.
        /// </summary>
        private void BuildLogIndex()
        {
            m_showIndex = true;
            StringBuilder sb = new StringBuilder();
            int line = m_selectedLine;
            int lastline = m_selectLastLine;
            sb.AppendFormat("<table class='tableClass' style='width: 100%;'><thead><tr><th>{0}</th></tr></thead><tbody>",
                    MMIPlugin.Resources.MMIPlug_in.LG_IndexHeader);
            string text; int i = 0; string myclass;
            string[] arr;
            string startline; string finishline; 
            char[] charSeparator = new char[] { m_separator };
            // The group size starts at m_maxLines and is multiplied by m_maxLines until the range
            // fits within m_maxLines groups. With 400: a range of 999 keeps groups of 400; a range
            // of 500000 is larger than 160000, so the groups grow to 160000 lines.
            int maxLines = m_maxLines;
            while (lastline - line > maxLines * m_maxLines)
            {
                maxLines *= m_maxLines;
            }
            // The index button is shown only when the range spans at least m_maxLines lines.
            NamedEventArgs a = new NamedEventArgs("MenuItem", Name + ".index_button", "Visible", lastline - line >= m_maxLines);
            Syncronized.Event("Mmi","Button.Show").Raise(this, a);
            
            if (m_logData.Count > 0)
            {
                while (lastline >= line)
                {
                    arr = m_logData[line].Split(charSeparator);
                    startline = arr[1];
                    // A group that runs past the end of the range is labelled "start - *" instead
                    // of using its last line. For example, with 1000 lines and groups of 400, the
                    // rows read 0-399, 400-799 and 800-*.
                    if (lastline >= line + maxLines - 1)
                    {
                        arr = m_logData[line + maxLines - 1].Split(charSeparator);
                        finishline = arr[1];
                        text = string.Format("{0} - {1}", startline, finishline);
                    }
                    else
                    {
                        text = string.Format("{0} - *", startline);
                    }
                    // Last line handed to SetPage, clipped to the last index of the data. The
                    // group at 800 in the example gets 999, so clicking it shows a page of 200
                    // lines.
                    int n = (m_logData.Count > line + maxLines ? line + maxLines - 1 : m_logData.Count - 1);
                    myclass = i % 2 == 0 ? @"tableCol0" : @"tableCol1";
                    // The cell id is the group's start line, which lets the lookup after rendering
                    // scroll the group that starts at m_selectedLine into view.
                    sb.AppendFormat("<tr><td class='{2}' id='{0}'><nobr><span style='vertical-align:middle; cursor:hand;' onClick='window.external.SetPage(\"{0}\",\"{3}\")'><img ' unselectable='ON' src='../images/plus_nolines.gif' style='width:19px;height:20px;vertical-align:middle;'>&nbsp;{1}</span></nobr></td></tr>",
                        line, WebUtility.HtmlEncode(text), myclass, n);
                    i++;
                    line += maxLines;
                }
            }
            sb.Append(@"</tbody></table>");
            logger_webBrowser.Document.Body.InnerHtml = sb.ToString();
            HtmlElement elem = logger_webBrowser.Document.GetElementById(m_selectedLine.ToString());
            if (elem != null)
            {
                elem.ScrollIntoView(false);
            }
        }

        /// <summary>
        /// Finds the given value in the corresponding attribute of the parameter and returns its string representation
        /// </summary>
        /// <param name="key">Parameter key</param>
        /// <param name="val">Parameter value</param>
        /// <returns>String representation of the attribute value</returns>
        string LookupEnum(string key, string val)
        {
            try
            {
                // Finds the column's definition among the current parameter's attribute objects.
                // Any exception, including one raised because no parameter list has arrived yet,
                // goes to the empty catch, and val is returned unchanged.
                IValue param = m_Parameter.Parameter.Attributes.Object(key);
                if (param != null)
                {
                    param = param.Attributes.Attribute(XML_DISPLAY);
                    if (param != null && param.Type == ObjType.ENUM)
                    {
                        //Text display type
                        IValue displayElem = param.Attributes.Attribute(XML_DISPLAY);
                        if (displayElem != null)
                        {
                            string display = displayElem.String(XML_DISPLAY, null);
                            // Values whose display mode is "expr" are left as they are.
                            if (display.ToLower() != XML_EXPR)
                            {
                                IValue enumValue;
                                // The raw value is used as the key into the enum items, with the
                                // default item as fallback. If neither exists, val is returned as
                                // it came in.
                                if (param.Attributes.Items.TryGetValue(val, out enumValue) ||
                                    param.Attributes.Items.TryGetValue(XML_DEFAULT, out enumValue))
                                {
                                    val = enumValue.String(XML_VALUE, null);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return val;
        }

        /// <summary>
        /// Renders up to m_maxLines lines starting at m_selectedLine as one table and replaces the
        /// page body with it.
        /// </summary>
        private void BuildLogPage()
        {
            NamedEventArgs a = new NamedEventArgs("MenuItem", Name + ".index_button", "Visible", true);
            Syncronized.Event("Mmi", "Button.Show").Raise(this, a);

            m_showIndex = false;
            StringBuilder sb = new StringBuilder();
            int line = m_selectedLine;
            int pageline = 0;
            int error_index = -1;
            string myclass;
            string[] arr;
            string error, text;
            DateTime dt;
            char[] charSeparator = new char[] { m_separator };
            sb.AppendFormat("<table id='mytable' style='overflow: auto; ' width='100%' class='tableClass' cellspacing='0' border='0'><thead><tr>", line);
            // Holds each column's header text, with its unit in brackets when there is one, so
            // that the cells can reuse it as a tooltip.
            string[] fixedheader = new string[m_parameters.Count];
            //Render the header
            for (int col = 0; col < m_parameters.Count; col++)
            {
                // The line.number and error.text columns are found by key, not by position.
                // error_index stays -1 when there is no error column.
                if (m_parameters.GetKey(col) == "line.number")
                    m_lineIndex = col;
                if (m_parameters.GetKey(col) == "error.text")
                    error_index = col;
                string unit = m_units[m_parameters.GetKey(col)];
                if (!string.IsNullOrEmpty(unit))
                {
                    fixedheader[col]=string.Format("{0} [{1}]", m_parameters.Get(col), unit);
                    sb.AppendFormat("<th id='{0}' width='150'>{0} <nobr>[{1}]</nobr></th>", WebUtility.HtmlEncode(m_parameters.Get(col)), WebUtility.HtmlEncode(unit));
                }
                else
                {
                    fixedheader[col] = m_parameters.Get(col);
                    sb.AppendFormat("<th id='{0}' width='150'>{0}</th>", WebUtility.HtmlEncode(fixedheader[col]));
                }
            }
            //Render the records
            try
            {
                sb.Append(@"</tr></thead><tbody id='tablebody'>");
                // Overrides the end that SetPage or the caller set, clipping the page to
                // m_maxLines lines or to the end of the data. Example: start 400 with Count 1000
                // gives 799; with Count 600 it gives 599; an empty log gives -1, so only the
                // header is rendered.
                m_selectLastLine = (m_logData.Count >= line + m_maxLines ? line + m_maxLines - 1 : m_logData.Count - 1);
                while (line <= m_selectLastLine)
                {
                    arr = m_logData[line].Split(charSeparator); //;
                    // A line with the wrong field count is skipped, but it still uses up one slot
                    // of the page range.
                    if (arr.Length != m_parameters.Count)
                    {
                        line++;
                        continue;
                    }
                    // The stripe parity starts from the first valid line's own line number, so a
                    // row keeps its stripe from one page to the next.
                    if (pageline == 0)
                        pageline = int.Parse(arr[m_lineIndex]);
                    // Field 1 is parsed as a date-time and shown in the long time pattern. An
                    // unparsable value throws, the catch below logs it, and the previous body
                    // stays in place.
                    dt = DateTime.Parse(arr[1]);
                    arr[1] = dt.ToString("T");
                    if (error_index >= 0)
                    {
                        error = arr[error_index];
                        if (!string.IsNullOrEmpty(error))
                        {
                            // A non-empty error code is looked up as a resource name. Codes that
                            // have no resource string are shown raw.
                            text = MMIPlugin.Resources.MMIPlug_in.ResourceManager.GetString(error);
                            if (!string.IsNullOrEmpty(text))
                            {
                                arr[error_index] = text;
                            }
                        }
                    }
                    myclass = pageline % 2 == 0 ? @"tableCol0" : @"tableCol1";
                    sb.Append(@"<tr>");
                    for (int j = 0; j < arr.Length; j++)
                    {
                        // Every cell passes through LookupEnum, including the time and error
                        // columns, which have already been converted.
                        arr[j] = LookupEnum(m_parameters.GetKey(j), arr[j]);
                        sb.AppendFormat("<td class='{0}' title=\"{2}\" style='text-align: center;'><nobr>{1}&nbsp;&nbsp;&nbsp;&nbsp;</nobr></nobr></td>",
                          myclass, WebUtility.HtmlEncode(arr[j]), WebUtility.HtmlEncode(fixedheader[j]));
                    }
                    sb.Append(@"</tr>");
                    pageline++;
                    line++;
                }
                sb.Append(@"</tbody></table>");
                logger_webBrowser.Document.Body.InnerHtml = sb.ToString();
            }
            catch (Exception ex)
            {
                // Any exception while rendering rows leaves the page body unchanged, because the
                // HTML is assigned only after the whole table is built.
                Syncronized.Log("Exception", "Displaying log failed!", ex);
            }
        }

        /// <summary>
        /// Renders every line of m_logData, not just one page range, with the same skipping, time,
        /// error and enum handling as BuildLogPage. Each row is written to the stream as soon as it
        /// is built, and the cells carry no tooltips. It also sets m_showIndex to false.
        /// </summary>
        private void WriteLogPage(StreamWriter sw)
        {
            m_showIndex = false;
            StringBuilder sb = new StringBuilder();
            int line = 0;
            int pageline = 0;
            int error_index = -1;
            string myclass;
            string[] arr;
            string error, text;
            DateTime dt;
            char[] charSeparator = new char[] { m_separator };
            sb.AppendFormat("<table id='mytable' style='overflow: auto; ' width='100%' class='tableClass' cellspacing='0' border='0'><thead><tr>", line);
            for (int col = 0; col < m_parameters.Count; col++)
            {
                if (m_parameters.GetKey(col) == "line.number")
                    m_lineIndex = col;
                if (m_parameters.GetKey(col) == "error.text")
                    error_index = col;
                string unit = m_units[m_parameters.GetKey(col)];
                if (!string.IsNullOrEmpty(unit))
                {
                    sb.AppendFormat("<th id='{0}' align='center' width='150' style='font-size: 10pt; '>{0} <nobr>[{1}]&nbsp;&nbsp;&nbsp;&nbsp;</nobr></th>", WebUtility.HtmlEncode(m_parameters.Get(col)), WebUtility.HtmlEncode(unit));
                }
                else
                {
                    sb.AppendFormat("<th id='{0}' align='center' width='150' style='font-size: 10pt; '>{0}&nbsp;&nbsp;&nbsp;&nbsp;</th>", WebUtility.HtmlEncode(m_parameters.Get(col)));
                }
            }
            sb.Append(@"</tr></thead><tbody id='tablebody'>");
            sw.WriteLine(sb);
            // With an empty log only the header is written, followed by the closing table tags.
            int end = m_logData.Count - 1;
            while (line <= end)
            {
                // The builder is cleared for each row, so only one row is held in memory at a
                // time.
                sb.Remove(0, sb.Length);
                arr = m_logData[line].Split(charSeparator);
                if (arr.Length != m_parameters.Count)
                {
                    line++;
                    continue;
                }
                if (pageline == 0)
                    pageline = int.Parse(arr[m_lineIndex]);
                dt = DateTime.Parse(arr[1]);
                arr[1] = dt.ToString("T");
                if (error_index >= 0)
                {
                    error = arr[error_index];
                    if (!string.IsNullOrEmpty(error))
                    {
                        text = MMIPlugin.Resources.MMIPlug_in.ResourceManager.GetString(error);
                        if (!string.IsNullOrEmpty(text))
                        {
                            arr[error_index] = text;
                        }
                    }
                }
                myclass = pageline % 2 == 0 ? @"tableCol0" : @"tableCol1";
                sb.Append(@"<tr>");
                for (int j = 0; j < arr.Length; j++)
                {
                    arr[j] = LookupEnum(m_parameters.GetKey(j), arr[j]);
                    sb.AppendFormat("<td class='{0}' style='text-align: center;'><nobr>{1}&nbsp;&nbsp;&nbsp;&nbsp;</nobr></nobr></td>",
                      myclass, WebUtility.HtmlEncode(arr[j]));
                }
                sb.Append(@"</tr>");
                sw.WriteLine(sb);
                pageline++;
                line++;
            }
            sw.Write(@"</tbody></table>");
        }

        private void SaveDocument()
        {
            // The unit name with dots, colons and spaces replaced is put into the resource's
            // filter format. Example: "Net 1:A.B" becomes "Net_1_A_B".
            string title = m_unitName.Replace('.', '_').Replace(':', '_').Replace(' ', '_');
            saveFileDialog1.Filter = string.Format(MMIPlugin.Resources.MMIPlug_in.LF_Filter, title);
            // Drops the extension from the previously used name so that the dialog starts with a
            // bare file name.
            saveFileDialog1.FileName = Path.GetFileNameWithoutExtension(saveFileDialog1.FileName);
            saveFileDialog1.FileName = Path.GetFileNameWithoutExtension(saveFileDialog1.FileName);
            if (saveFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    // Passing false overwrites an existing file.
                    using (StreamWriter sw = new StreamWriter(saveFileDialog1.FileName, false))
                    {
                        string template_file = Path.Combine(Application.StartupPath, SAVE_DOCUMENT_NAME);
                        // The template is decoded as UTF-16, while the writer uses StreamWriter's
                        // default UTF-8 encoding for everything it writes.
                        sw.Write(File.ReadAllText(template_file, Encoding.Unicode));

                        WriteLogPage(sw);
                        sw.Write(@"</body></html>");
                        sw.Flush();
                        sw.Close();
                    }
                }
                catch (Exception ex)
                {
                    // A failure partway through may leave a partly written file; the error is
                    // logged and also shown to the user.
                    Syncronized.Log("Exception", "Save page failed!", ex);
                    MessageBox.Show(this, ex.Message, MMIPlugin.Resources.MMIPlug_in.PP_SaveFailedHeader,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Acts only when the selected unit is different from the current one, so selecting the
        /// same unit again keeps its data and subscriptions.
        /// </summary>
        private void OnInitPage(object sender, NamedEventArgs baseValue)
        {
            string unit_name = baseValue.Value("UnitID", "");
            if (unit_name != m_unitName)
            {
                NamedEventArgs a = new NamedEventArgs("MenuItem", Name + ".index_button", "Visible", false);
                Syncronized.Event("Mmi", "Button.Show").Raise(this, a);

                m_unitName = unit_name;
                m_subscribeForData = true;
                // The old unit's log is discarded; nothing is shown until a new snapshot arrives
                // through OnLoggerDataStart.
                m_logData = null;
                logger_webBrowser.Document.Body.InnerHtml = "";
                // All subscriptions are dropped, and the full set below is then rebuilt for the
                // new unit, starting with Select.Unit so later selections are still received.
                Syncronized.UnSubscribe();

                m_unitType = baseValue.Value("Type", "");
                m_unitNetwork = baseValue.Value("Network", "");

                logger_webBrowser.Document.Title = string.Format(MMIPlugin.Resources.MMIPlug_in.LG_PrintHeader, unit_name);

                Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
                // This snapshot route is subscribed whether or not the control is visible. Like
                // the Log subscription, it leads to OnLoggerDataStart.
                Syncronized.Subscribe(Name + ".Start", m_unitName, new NamedEventHandler(OnLoggerDataStart));
                // When the control is hidden, m_subscribeForData stays true so that
                // LoggerDisplayControl_VisibleChanged makes the two data subscriptions when it is
                // shown.
                if (this.Visible)
                {
                    m_DataHandler = Syncronized.Subscribe("Log", m_unitName + "." + Name, new NamedEventHandler(OnLoggerDataStart));
                    m_LogHandler = Syncronized.Subscribe(Name + ".Entry", m_unitName, new NamedEventHandler(OnLogEntry));
                    m_subscribeForData = false;
                }
                else
                {
                    m_DataHandler = null;
                    m_LogHandler = null;
                }
                // Deletion and parameter-list events are keyed by unit type, while error and data
                // events are keyed by unit name.
                Syncronized.Subscribe("Unit.Parameter.Delete", m_unitType, new NamedEventHandler(OnDeleteUnit));
                Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));
                Syncronized.Subscribe("Mmi", Name + ".index", new NamedEventHandler(OnIndexButton));
                Syncronized.Subscribe("Error.unit", m_unitName, new NamedEventHandler(OnUnitError));
                Syncronized.Subscribe("Parameter.Object", m_unitType, new NamedEventHandler(OnParameterList));
                Syncronized.Subscribe("Mmi", "Menu", new NamedEventHandler(OnMmiMenu));
            }
        }

        private void OnParameterList(object sender, NamedEventArgs baseValue)
        {
            // A payload that is missing or not an IParameter is ignored, and the previous
            // parameter is kept.
            IParameter obj = baseValue.Value("Parameter", (object)null) as IParameter;
            if (obj != null)
            {
                m_Parameter = obj;
            }
        }

        /// <summary>
        /// Clears the unit name so that the next Select.Unit counts as a change in OnInitPage, even
        /// for the unit that was shown before. m_subscribeForData is set to false, so showing the
        /// control does not subscribe for data until OnInitPage runs.
        /// </summary>
        private void OnSelectNetwork(object sender, NamedEventArgs baseValue)
        {
            m_unitName = "";
            logger_webBrowser.Document.Body.InnerHtml = "";
            Syncronized.UnSubscribe();
            m_DataHandler = null;
            m_LogHandler = null;
            Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
            m_subscribeForData = false;
        }

        /// <summary>
        /// Loads a full log snapshot and shows it from the first line. It shows an index when there
        /// are more than m_maxLines lines and a page otherwise; with 400, a log of 400 lines gives
        /// a page and one of 401 gives an index.
        /// </summary>
        private void OnLoggerDataStart(object sender, NamedEventArgs baseValue)
        {
            object tmp_obj = null;
            m_parameters = baseValue.Value("Parameters", tmp_obj) as NameValueCollection;
            // Without Parameters, an empty column set is stored and the method returns early,
            // leaving m_logData and the display as they were.
            if (m_parameters == null)
            {
                m_parameters = new NameValueCollection();
                return;
            }

            m_units = baseValue.Value("Units", tmp_obj) as NameValueCollection;
            if (m_units == null)
            {
                m_units = new NameValueCollection();
            }

            m_directory = baseValue.Value("Directory", "");
            m_filename = baseValue.Value("FileName", "");

            string[] items = baseValue.Value("Data", tmp_obj) as string[];
            m_logData = new StringCollection();
            if (items != null)
            {
                m_logData.AddRange(items);
            }
            m_selectedLine = 0;
            // An empty log gives 0 here. BuildLogPage recomputes the value as -1 and renders only
            // the header.
            m_selectLastLine = (m_logData.Count > 0 ? m_logData.Count - 1 : 0);
            if (m_logData.Count > m_maxLines)
            {
                BuildLogIndex();
            }
            else
            {
                BuildLogPage();
            }
        }

        private void OnDeleteUnit(object sender, NamedEventArgs baseValue)
        {
            string unit_name = baseValue.Value("UnitID", "");
            // Reacts only when the deleted unit is the one shown, and then resets in the same way
            // as OnSelectNetwork.
            if (m_unitName == unit_name)
            {
                m_unitName = "";
                logger_webBrowser.Document.Body.InnerHtml = "";
                Syncronized.UnSubscribe();
                m_DataHandler = null;
                m_LogHandler = null;
                Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
                m_subscribeForData = false;
            }
        }

        /// <summary>
        /// Appends one new log line to the stored data and, when the display shows the tail of the
        /// log, to the display as well.
        /// </summary>
        private void OnLogEntry(object sender, NamedEventArgs baseValue)
        {
            string unit_name = baseValue.Value("UnitID", "");
            DateTime dt;

            //Unsubscribe event when not visible
            if (!this.Visible && m_DataHandler != null)
            {
                Syncronized.UnSubscribe(m_DataHandler);
                Syncronized.UnSubscribe(m_LogHandler);
                m_DataHandler = null;
                m_LogHandler = null;
                m_subscribeForData = true;
            }
            if (m_logData == null)
                return;
            //Add new log event
            HtmlElement elem = null;
            try
            {
                if (m_unitName == unit_name)
                {
                    string val = baseValue.Value("Data", "");
                    string[] arr = val.Split(new char[] { m_separator });
                    // A line with the wrong field count is dropped and is not stored.
                    if (arr.Length != m_parameters.Count)
                    {
                        return;
                    }
                    m_logData.Add(val);
                    if (m_showIndex)
                    {
                        // In index mode, the stored range grows only when it ended at the previous
                        // last line. The index is rebuilt when (Count - 1) % m_maxLines == 1; with
                        // 400, that happens when the added line's index is 401, 801, 1201 and so
                        // on.
                        if (m_selectLastLine == m_logData.Count - 2)
                        {
                            m_selectLastLine++;
                            if ((m_logData.Count - 1) % m_maxLines == 1)
                            {
                                BuildLogIndex();
                            }
                        }
                    }
                    else
                    {
                        // In page mode, the page follows new lines only when its last line was at
                        // or next to the previous tail. Example with 400: page 0-399 and Count 401
                        // gives m_selectLastLine 400, with the start still 0; at Count 402 it
                        // gives 401, and 401 - 0 > 400 moves the start to 1.
                        if (m_selectLastLine + 2 >= m_logData.Count)
                        {
                            m_selectLastLine++;
                            if (m_selectLastLine - m_selectedLine > m_maxLines)
                                m_selectedLine = m_selectLastLine - m_maxLines;
                            HtmlElement chkBoxDiv = logger_webBrowser.Document.GetElementById("tablebody");
                            HtmlElement search;
                            if (chkBoxDiv != null)
                            {
                                string[] fields = m_parameters.AllKeys;
                                int i = 0;
                                elem = logger_webBrowser.Document.CreateElement("TR");
                                string rowStyle;
                                // The row style depends on the parity of the line.number field:
                                // odd numbers get the grey background and even ones white.
                                if (int.Parse(arr[m_lineIndex]) % 2 == 1)
                                {
                                    rowStyle = "text-align: center; border-bottom: white thin solid; font-size:x-small;font-family:Verdana; background-color: #EEEEEE;height: 18pt;border-right: solid 1px #CCCCCC;";
                                }
                                else
                                {
                                    rowStyle = "text-align: center; font-size:x-small; font-family:Verdana;border-bottom: #CCCCCC 1px solid;background-color: white;height: 18pt;border-right: solid 1px #CCCCCC;";
                                }
                                // Keys are paired with fields by position.
                                // NameValueCollection.AllKeys keeps insertion order, the same
                                // order that GetKey uses in BuildLogPage.
                                foreach (string key in fields)
                                {
                                    string val1 = arr[i++];
                                    search = logger_webBrowser.Document.CreateElement("TD");
                                    // The pc.time field is shown as a time; if it cannot be
                                    // parsed, the current time is shown instead.
                                    if (key == "pc.time")
                                    {
                                        try
                                        {
                                            dt = DateTime.Parse(val1);
                                            val1 = dt.ToString("T");
                                        }
                                        catch
                                        {
                                            val1 = DateTime.Now.ToString("T");
                                        }
                                    }
                                    else if (key == "error.text")
                                    {
                                        if (!string.IsNullOrEmpty(val1))
                                        {
                                            string text = MMIPlugin.Resources.MMIPlug_in.ResourceManager.GetString(val1);
                                            if (!string.IsNullOrEmpty(text))
                                            {
                                                val1 = text;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        val1 = LookupEnum(key, val1);
                                    }
                                    if (val1 != null)
                                    {
                                        search.InnerHtml = string.Format("<nobr>{0}&nbsp;&nbsp;&nbsp;&nbsp;</nobr>", WebUtility.HtmlEncode(val1));
                                    }
                                    search.Style = rowStyle;
                                    // Builds the same "name [unit]" tooltip that BuildLogPage
                                    // stores in fixedheader.
                                    string unit = m_units[key];
                                    string header;
                                    if (!string.IsNullOrEmpty(unit))
                                    {
                                        header = string.Format("{0} [{1}]", m_parameters[key], unit);
                                    }
                                    else
                                    {
                                        header = m_parameters[key];
                                    }
                                    search.SetAttribute("title", header);
                                    elem.AppendChild(search);

                                }
                                chkBoxDiv.AppendChild(elem);
                                // Passes m_maxLines to the page's setTableSize script after each
                                // appended row.
                                logger_webBrowser.Document.InvokeScript("setTableSize", new string[] { m_maxLines.ToString() });
                                // Rows are scrolled into view only while the browser does not have
                                // focus.
                                if (elem != null && (!m_mouseOver))
                                {
                                    elem.ScrollIntoView(false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Syncronized.Log("Exception", "Displaying log failed!", ex);
            }
        }

        private void LoggerDisplayControl_VisibleChanged(object sender, EventArgs e)
        {
            // When shown, the pending data subscriptions are made again; the display is rebuilt
            // only when OnLoggerDataStart next runs.
            if (this.Visible)
            {
                if (m_subscribeForData)
                {
                    m_DataHandler = Syncronized.Subscribe("Log", m_unitName + "." + Name, new NamedEventHandler(OnLoggerDataStart));
                    m_LogHandler = Syncronized.Subscribe(Name + ".Entry", m_unitName, new NamedEventHandler(OnLogEntry));
                    m_subscribeForData = false;
                }
            }
            else
            {
                if (m_DataHandler != null)
                {
                    Syncronized.UnSubscribe(m_DataHandler);
                    Syncronized.UnSubscribe(m_LogHandler);
                    m_DataHandler = null;
                    m_LogHandler = null;
                    m_subscribeForData = true;
                }
                // The log is discarded whenever the control is hidden, whether or not
                // subscriptions were active.
                m_logData = null;
            }
        }

        /// <summary>
        /// Returns to the top-level index covering the whole log, the same as OnIndexButton.
        /// </summary>
        private void Index_toolStripButton_Click_1(object sender, EventArgs e)
        {
            if (m_logData.Count > 0)
            {
                m_selectedLine = 0;
                m_selectLastLine = m_logData.Count - 1;
                BuildLogIndex();
            }
        }

        void OnMmiMenu(object sender, NamedEventArgs baseValue)
        {
            // Commands are handled only while the browser is visible and the control sits in a
            // form; unknown commands are ignored.
            if (logger_webBrowser.Visible && ParentForm != null)
            {
                string Command = baseValue.Value("MenuItem", "");
                switch (Command)
                {
                    case "show_page_setup_dialog":
                        {
                            logger_webBrowser.ShowPageSetupDialog();
                            break;
                        }
                    case "show_print_dialog":
                        {
                            logger_webBrowser.ShowPrintDialog();
                            break;
                        }
                    case "show_print_preview_dialog":
                        {
                            logger_webBrowser.ShowPrintPreviewDialog();
                            break;
                        }
                    case "show_export_dialog":
                        {
                            SaveDocument();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Resets the range to the whole log and shows it as an index.
        /// </summary>
        private void OnIndexButton(object sender, NamedEventArgs baseValue)
        {
            if (m_logData.Count > 0)
            {
                m_selectedLine = 0;
                m_selectLastLine = m_logData.Count - 1;
                BuildLogIndex();
            }
        }

        private void OnUnitError(object sender, NamedEventArgs baseValue)
        {
            if (logger_webBrowser.Visible && ParentForm != null)
            {
                Exception ex;
                string eventId = baseValue.Value("EventID", "");
                object tmp_obj = null;
                ex = baseValue.Value("Exception", tmp_obj) as Exception;
                // Only the open_logfile_failed event ID is shown to the user; other IDs are
                // ignored.
                switch (eventId)
                {
                    case "open_logfile_failed":
                        MessageBox.Show(this, ex.Message, MMIPlugin.Resources.MMIPlug_in.LG_OpenErrorHeader,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
            }
        }
        #endregion
    }
}
