/*
 * Shows a live parameter log as HTML tables inside an embedded WebBrowser. The log holds one
 * semicolon-separated entry per line, and the display is either a page of at most 400 rows or an
 * index whose rows narrow down to such a page. A network selection (OnInitPage) resets the state
 * and subscribes to the event module. OnLoggerDataStart then receives the columns, units and
 * existing entries. OnLogEntry appends each new entry to m_logData and to a per-network cache, and
 * writes it straight into the page's DOM while the tail is in view. Page script calls SetPage
 * through window.external, data subscriptions pause while the control is hidden, and the menu
 * handler prints or exports the whole log.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;

using Tools;
using ALRATO;
using System.Text;
using System.IO;

namespace Logger
{
    /// <summary>
    /// ComVisible lets page script reach this object through ObjectForScripting; the permission
    /// attribute demands full trust from callers.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class AutoParaLoggerDisplayControl : UserControl
    {
        #region WinForm Designer Generated Code

        /// <summary>
        /// Disposes the designer container only when called from Dispose() and the container
        /// exists, then lets the base class release the child controls.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoParaLogger_webBrowser = new System.Windows.Forms.WebBrowser();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.AutoParaLogger_webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AutoParaLogger_webBrowser.Location = new System.Drawing.Point(0, 0);
            this.AutoParaLogger_webBrowser.Margin = new System.Windows.Forms.Padding(0);
            this.AutoParaLogger_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.AutoParaLogger_webBrowser.Name = "AutoParaLogger_webBrowser";
            this.AutoParaLogger_webBrowser.Size = new System.Drawing.Size(442, 422);
            this.AutoParaLogger_webBrowser.TabIndex = 2;
            // 
            // saveFileDialog1
            //
            this.saveFileDialog1.Filter = "Log File  (*.htm)|*.htm";
            this.saveFileDialog1.SupportMultiDottedExtensions = true;
            // 
            // AutoParaLoggerDisplayControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.AutoParaLogger_webBrowser);
            this.Name = "AutoParaLoggerDisplayControl";
            this.Size = new System.Drawing.Size(442, 422);
            this.Load += new System.EventHandler(this.AutoParaLogger_webBrowser_GotFocus);
            this.VisibleChanged += new System.EventHandler(this.AutoParaLoggerDisplayControl_VisibleChanged);
            this.ResumeLayout(false);
           
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser AutoParaLogger_webBrowser;
        private SaveFileDialog saveFileDialog1;

        /// <summary>
        /// Event module through which every subscription, unsubscription, raised event and log call
        /// of this control goes.
        /// </summary>
        Renrenia.EventModule Syncronized = new Renrenia.EventModule("UnitPageControl");
        /// <summary>
        /// Column definitions with the parameter key as name and the display name as value, and
        /// units keyed by the same parameter keys; both come from OnLoggerDataStart.
        /// </summary>
        NameValueCollection m_parameters, m_units;
        /// <summary>
        /// Entries on display, one separated string each, with the time in field 1; null until
        /// OnLoggerDataStart after a network change, which makes OnLogEntry ignore entries.
        /// </summary>
        StringCollection m_logData;
        /// <summary>
        /// Set when data subscriptions must be made the next time the control becomes visible.
        /// </summary>
        bool m_subscribeForData;
        /// <summary>
        /// True while the browser has focus, and OnLogEntry auto-scrolls only when it is false; the
        /// control's Load is wired to the same handler, so it is true after loading.
        /// </summary>
        bool m_mouseOver;
        public static int lineindex=0;
        /// <summary>
        /// Column positions of line.number and TL_Result, found while headers are built; row
        /// stripes follow the line.number column.
        /// </summary>
        int m_lineIndex;
        int m_resultindex;
        string m_directory;
        string m_filename;
        /// <summary>
        /// m_unitNetwork keys the data topics subscribed and filters which incoming entries are
        /// kept; m_unitType and m_unitName key delete, parameter and error topics.
        /// </summary>
        string m_unitType;
        string m_unitName;
        string m_unitNetwork;

        /// <summary>
        /// Page size: a page shows at most this many entries, and index rows group entries in
        /// powers of it.
        /// </summary>
        int m_maxLines = 400;
        /// <summary>
        /// First and last entry index of the current page or index span; OnLogEntry advances the
        /// last as entries arrive at the tail.
        /// </summary>
        int m_selectedLine;
        int m_selectLastLine;
        char m_separator = ';';
        /// <summary>
        /// True while the index table is displayed; BuildLogIndex sets it, BuildLogPage and
        /// WriteLogPage clear it.
        /// </summary>
        bool m_showIndex = true;
        /// <summary>
        /// Parameter description from the last Parameter.Object event; LookupEnum reads it to turn
        /// enum codes into display values.
        /// </summary>
        IParameter m_Parameter;
        /// <summary>
        /// Network name joined with unit id for each unit seen in a log entry, kept once each and
        /// cleared when a process start is announced.
        /// </summary>
        public List<string> uid = new List<string>();

        /// <summary>
        /// Handlers returned by the Log and .Entry subscriptions, kept so they can be unsubscribed
        /// on hide or network change; a null m_DataHandler means no data subscription is active.
        /// </summary>
        System.EventHandler m_LogHandler;
        System.EventHandler m_DataHandler;
        /// <summary>
        /// Live entries per network, each text kept once; SetPage merges them back into m_logData
        /// when a page is opened.
        /// </summary>
        Dictionary<string, List<string>> m_NetworkLogfile = new Dictionary<string, List<string>>();
        /// <summary>
        /// Latest TotalUnits value reported per network by log entries.
        /// </summary>
        Dictionary<string, int> m_NetworkUnitCount = new Dictionary<string, int>();
        private const string XML_DISPLAY_NAME = "dname";
        /// <summary>
        /// Attribute and item names that LookupEnum reads from the parameter description.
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
        private const string XML_EXPR = "expr";
        /// <summary>
        /// Paths relative to the application folder: the HTML page loaded at start and the template
        /// whose text begins an exported file.
        /// </summary>
        private const string DOCUMENT_NAME = "Documents\\AutoParaLog.htm";
        private const string SAVE_DOCUMENT_NAME = @"Documents\AutoParaLogger.tpl";

        /// <summary>
        /// Constructs the control instance.
        /// </summary>
        public AutoParaLoggerDisplayControl()
        {
            // Designer setup must run first so the browser exists before it is configured below.
            InitializeComponent();

            // initialize webbrowser control
            this.AutoParaLogger_webBrowser.AllowWebBrowserDrop = false;
            this.AutoParaLogger_webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.AutoParaLogger_webBrowser.WebBrowserShortcutsEnabled = false;
            // Exposes this control's public methods to page script as window.external, which is
            // how index rows call SetPage.
            this.AutoParaLogger_webBrowser.ObjectForScripting = this;
            this.AutoParaLogger_webBrowser.GotFocus += new System.EventHandler(this.AutoParaLogger_webBrowser_GotFocus);
            this.AutoParaLogger_webBrowser.LostFocus += new System.EventHandler(this.AutoParaLogger_webBrowser_LostFocus);

            // The page shell is loaded once. The tables are later written into its body, and
            // OnLogEntry calls its setTableSize script function.
            string startupPath = Path.Combine(Application.StartupPath, DOCUMENT_NAME);
            this.AutoParaLogger_webBrowser.Url = new Uri(startupPath, UriKind.Absolute);

            // Subscribe to navigation events
            Syncronized.Subscribe("Navigation", "Select.Network", new ALRATO.NamedEventHandler(OnInitPage));
        }

        /// <summary>
        /// Stops the event module's loop and removes all of this control's subscriptions.
        /// </summary>
        void Application_ApplicationExit(object sender, EventArgs e)
        {
            Syncronized.EndLoop = true;

            Syncronized.UnSubscribe();
        }

        /// <summary>
        /// Focus tracking feeds m_mouseOver, which suppresses auto-scroll while the user works in
        /// the log.
        /// </summary>
        private void AutoParaLogger_webBrowser_GotFocus(object sender, EventArgs e)
        {
            m_mouseOver = true;
        }

        private void AutoParaLogger_webBrowser_LostFocus(object sender, EventArgs e)
        {
            m_mouseOver = false;
        }
        /// <summary>
        /// Pauses data subscriptions while hidden and resumes them when shown, driven by
        /// m_subscribeForData.
        /// </summary>
        private void AutoParaLoggerDisplayControl_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible == true)
            {
                if (m_subscribeForData == true)
                {
                    // The Log topic, keyed by network and control name, delivers start data; the
                    // .Entry topic, keyed by network, delivers single entries.
                    m_DataHandler = Syncronized.Subscribe("Log", string.Format("{0}.{1}", m_unitNetwork, this.Name), new ALRATO.NamedEventHandler(OnLoggerDataStart));
                    m_LogHandler = Syncronized.Subscribe(this.Name + ".Entry", m_unitNetwork, new ALRATO.NamedEventHandler(OnLogEntry));
                    m_subscribeForData = false;
                }
            }
            else
            {
                // Hiding drops both data subscriptions and flags them for renewal, so no entries
                // are received while hidden.
                if (m_DataHandler!=null)
                {
                    Syncronized.UnSubscribe(m_DataHandler);
                    Syncronized.UnSubscribe(m_LogHandler);
                    m_DataHandler = null;
                    m_LogHandler = null;
                    m_subscribeForData = true;
                }
                // An empty, non-null collection replaces the entries on hide; OnLogEntry appends
                // to it until the next OnLoggerDataStart replaces it.
                m_logData = new StringCollection();             
            }
        }
        /// <summary>
        /// Read the log data from file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>

        private string[] ReadLogFile(string filename)
        {
            // Entries are gathered in read order; a repeated line is dropped and the first
            // occurrence keeps its position.
            StringCollection Temp = new StringCollection();

            try
            {
                FileStream fs = new System.IO.FileStream(
                                filename,
                                System.IO.FileMode.Open,
                                System.IO.FileAccess.Read,
                                System.IO.FileShare.Read
                                );

                // The file is decoded as UTF-16 little-endian (Encoding.Unicode).
                StreamReader sr = new System.IO.StreamReader(fs, System.Text.Encoding.Unicode);

                //goto first log line
                sr.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                // The first line is read and discarded as a header; an empty file yields no
                // entries.
                if (sr.ReadLine() != null)
                {
                    //read rest of log lines
                    string StringData;

                    while ((StringData = sr.ReadLine()) != null)
                    {
                        //check for duplicates
                        if (!Temp.Contains(StringData))
                            Temp.Add(StringData);
                    }
                }
            }
            catch (Exception e)
            {
                // Any open or read failure is logged and yields an empty array rather than an
                // exception.
                ALRATO.EventBus.Log("Exception", "Log could not be read: " + filename, e.ToString());
                return new string[0];
            }

            string[] LogFileContent = new string[Temp.Count];
            Temp.CopyTo(LogFileContent, 0);
            return LogFileContent;
        }

        /// <summary>
        /// Called from index rows with the first and last entry index as strings. A span below
        /// m_maxLines opens a page; a larger span builds a finer index. Example: a row of a
        /// 0..199999 index passes 0 and 159999, and BuildLogIndex(0, 159999) then lists rows of
        /// 400.
        /// </summary>
        public void SetPage(string line,string endline)
        {
            m_selectedLine = int.Parse(line);
            m_selectLastLine=int.Parse(endline);
            if (( m_selectLastLine -m_selectedLine ) < m_maxLines)
            {
                // Before a page is built, entries cached for this network are merged into
                // m_logData when the counts differ; an entry already present is removed and
                // re-added, so it moves to the end in cache order.
                if (m_NetworkLogfile.ContainsKey(m_unitNetwork))
                {
                    if (m_logData.Count != m_NetworkLogfile[m_unitNetwork].Count)
                    {
                        foreach (string dataentry in m_NetworkLogfile[m_unitNetwork])
                        {
                            if (m_logData.Contains(dataentry))
                                m_logData.Remove(dataentry);
                            m_logData.Add(dataentry);
                        }
                        
                    }
                }                                                          
                // BuildLogPage only draws into an empty body, so the body is cleared first.
                this.AutoParaLogger_webBrowser.Document.Body.InnerHtml = string.Empty;                
                BuildLogPage();
            }
            else
                BuildLogIndex(int.Parse(line), int.Parse(endline));
        }

        /// <summary>
        /// build log index
        /// </summary>
        /// <param name="firstLine"></param>
        /// <param name="logLineCount"></param>
        private void BuildLogIndex(int firstLine, int logLineCount)
        {
            // Index mode changes how OnLogEntry and OnLoggerDataStart treat the display.
            m_showIndex = true;

            StringBuilder sb = new StringBuilder();

            int first_line = firstLine;
            int log_line = logLineCount;          

            //write html header - row 1
            sb.AppendFormat("<table idx='1' class='tableClass' style='width: 100%;'>" +
                            "<thead><tr><th>{0}</th></tr></thead>" +
                            "<tbody>",MMIPlugin.Resources.MMIPlug_in.LG_IndexHeader);

            string firstLogTime;
            int i = 0;
            string tableCol;
            string[] strLogTime;
            string firstTime;
            string lastTime;
            int currentFirstLogLine = 0;
            // Each row groups linespage entries. The value starts at m_maxLines and is multiplied
            // by m_maxLines until the span fits in at most m_maxLines rows.
            int linespage = m_maxLines;

            char[] sep = { m_separator };

            // Example with 400: span 0..200000 exceeds 160000, so linespage becomes 160000 and the
            // index has two rows; span 0..150000 keeps 400 and gives 376 rows.
            while (log_line - first_line > linespage*m_maxLines)
            {
                linespage *= m_maxLines;
            }

            // Asks the host menu to show the index button only when the span covers at least one
            // full page.
            ALRATO.NamedEventArgs data = new ALRATO.NamedEventArgs("MenuItem", this.Name + ".index_button", "Visible", log_line-first_line >= m_maxLines);
            Syncronized.Event("Mmi", "Button.Show").Raise(this, data);

            if (m_logData.Count > 0)
            {
                // Example with 1000 entries and span 0..999: rows start at 0, 400 and 800. They
                // pass ends 399, 799 and 999 to SetPage. The last row shows "time - *" because
                // 999 < 1199.
                while (log_line >= first_line)
                {
                    strLogTime = m_logData[first_line].Split(sep);
                    firstTime = strLogTime[1];
                    // A row shows first and last time only when its whole group lies within the
                    // span; otherwise its end shows as "*".
                    if (log_line >= first_line + linespage-1)
                    {
                        strLogTime = m_logData[first_line + linespage-1].Split(sep);
                        lastTime = strLogTime[1];
                    
                        firstLogTime = string.Format ("{0} - {1}",firstTime,lastTime);
                    }
                    else
                        firstLogTime = string.Format("{0} - *", firstTime);
                    // The end index passed to SetPage is the group's last entry, clamped to the
                    // last entry of m_logData.
                    currentFirstLogLine = m_logData.Count > first_line + linespage ? first_line + linespage - 1 : m_logData.Count - 1;
                    // Rows alternate the CSS classes tableCol0 and tableCol1.
                    tableCol = i % 2 == 0 ? "tableCol0" : "tableCol1";

                    // Each row's id is its first entry index, used below to scroll back. Its click
                    // calls SetPage through window.external, and the time text is HTML-encoded.
                    sb.AppendFormat("<tr>" +
                                        "<td class='{2}' id='{0}'>" +
                                        "<nobr>" +
                                        "<span style='vertical-align:middle; cursor:hand;' onClick='window.external.SetPage(\"{0}\",\"{3}\")'>" +
                                        "<img ' unselectable='ON' src='../images/plus_nolines.gif' style='width:19px;height:20px;vertical-align:middle;'>&nbsp;{1}" +
                                        "</span>" +
                                        "</nobr>" +
                                        "</td>" +
                                    "</tr>", first_line, System.Net.WebUtility.HtmlEncode(firstLogTime), tableCol, currentFirstLogLine);
                    i++;
                    first_line += linespage;
                }
            }
            //write html closing footer
            sb.Append("</tbody></table>");

            //make write result visible in browser
             AutoParaLogger_webBrowser.Document.Body.InnerHtml = sb.ToString();       
            
            // Scrolls the row whose id equals m_selectedLine into view, when the index contains
            // it.
            HtmlElement selectedElement = AutoParaLogger_webBrowser.Document.GetElementById(m_selectedLine.ToString());
            if (selectedElement != null)
                selectedElement.ScrollIntoView(false);
        }

        /// <summary>
        /// build log page
        /// </summary>
        private void BuildLogPage()
        {
            // The table is built only when the body is empty, so a filled body leaves the display
            // unchanged and callers clear it first.
            m_showIndex = false;
            StringBuilder sb = new StringBuilder();
            int j = m_selectedLine;
            int Line = 0;
            int error = -1;
            string tableCol;
            string[] strItem;
            string exceptiontext, resourcestring;
            DateTime dt;
            string failCol, sucessCol;
            char[] sep = { m_separator };
            string[] headerItems = new string[m_parameters.Count];// for every displayed cell title= parameter name [unit]
            //=========================General Properties ==================================
            //--------write html header - 1st row------------

            if (string.IsNullOrEmpty(AutoParaLogger_webBrowser.Document.Body.InnerHtml))
            {

                sb.AppendFormat("<table id='mytable' style='overflow: auto; ' width='100%' class='tableClass' cellspacing='0' border='0'><thead><tr>");

                // The header pass also records the positions of line.number, error.text and
                // TL_Result for the row pass; error stays -1 without an error.text column.
                for (int k = 0; k < m_parameters.Count; k++)
                {
                    if (m_parameters.GetKey(k) == "line.number") m_lineIndex = k;
                    if (m_parameters.GetKey(k) == "error.text") error = k;
                    if (m_parameters.GetKey(k) == "TL_Result") m_resultindex = k;
                    // A column with a unit gets the header "name [unit]"; headerItems keeps the
                    // encoded text as each cell's tooltip.
                    string temp = m_units[m_parameters.GetKey(k)];

                    //----write html header - 1st row categories including units------------
                    if (!string.IsNullOrEmpty(temp))
                    {
                        headerItems[k] = System.Net.WebUtility.HtmlEncode(String.Format("{0} [{1}]", m_parameters.Get(k), temp));
                        sb.AppendFormat("<th id='{0}' width='150'>{0} <nobr>[{1}]</nobr></th>", System.Net.WebUtility.HtmlEncode(m_parameters.Get(k)), System.Net.WebUtility.HtmlEncode(temp));
                    }
                    else
                    {
                        headerItems[k] = System.Net.WebUtility.HtmlEncode(m_parameters.Get(k));
                        sb.AppendFormat("<th id='{0}' width='150'>{0}</th>", headerItems[k]);
                    }
                }

                // ----------write html header - 2nd headline with objects-----------
                try
                {
                    sb.Append("</tr></thead><tbody id='tablebody'>");

                    if (m_logData != null)
                    {
                        // The page ends m_maxLines-1 entries after m_selectedLine or at the last
                        // entry. Example: start 0 with 1000 entries gives 0..399; start 800 gives
                        // 800..999.
                        m_selectLastLine = m_logData.Count >= j + m_maxLines ? j + m_maxLines - 1 : m_logData.Count - 1;
                        while (j <= m_selectLastLine)
                        {
                            strItem = m_logData[j].Split(sep);

                            // An entry whose field count differs from the column count is skipped
                            // but still uses a slot of the page.
                            if (strItem.Length != m_parameters.Count)
                            {
                                j++;
                                continue;
                            }
                            // Row parity is seeded from the first shown entry's line.number and
                            // then counted up, so stripes follow the log's line numbers.
                            if (Line == 0)
                                Line = int.Parse(strItem[m_lineIndex]);

                            // Field 1 must parse as a date and is shown with the long time
                            // pattern; a parse failure ends the build in the catch below.
                            dt = DateTime.Parse(strItem[1]);

                            strItem[1] = dt.ToString("T");

                            // Error texts that are resource keys are replaced with their localized
                            // string; unknown keys stay as written.
                            if (error >= 0)
                            {
                                exceptiontext = strItem[error];
                                if (!string.IsNullOrEmpty(exceptiontext))
                                {
                                    resourcestring = MMIPlugin.Resources.MMIPlug_in.ResourceManager.GetString(exceptiontext);
                                    if (!string.IsNullOrEmpty(resourcestring))
                                        strItem[error] = resourcestring;
                                }
                            }
                          
                            // Class pairs for result cells and plain cells alternate with parity.
                            failCol = Line % 2 == 0 ? "tableFailCol0" : "tableFailCol1";
                            sucessCol = Line % 2 == 0 ? "tableSucessCol0" : "tableSucessCol1";
                            tableCol = Line % 2 == 0 ? "tableCol0" : "tableCol1";

                            sb.Append("<tr>");

                            for (int i = 0; i <  strItem.Length; i++)
                            {
                                // Each value is mapped through LookupEnum and HTML-encoded. The
                                // result cell is coloured when its mapped value is SUCCESS or
                                // FAIL; any other value keeps the plain class.
                                strItem[i] = System.Net.WebUtility.HtmlEncode(LookupEnum(m_parameters.GetKey(i), strItem[i]));
                                if (i == m_resultindex)
                                {
                                    if (strItem[m_resultindex] == "SUCCESS")
                                        tableCol = sucessCol;
                                    else if (strItem[m_resultindex] == "FAIL")
                                        tableCol = failCol;

                                    sb.AppendFormat("<td class='{0}' title=\"{2}\" style='text-align: center;'><nobr>{1}&nbsp;&nbsp;&nbsp;&nbsp;</nobr></nobr></td>", tableCol, strItem[i], headerItems[i]);
                                }
                                else
                                {
                                    tableCol = Line % 2 == 0 ? "tableCol0" : "tableCol1";
                                    sb.AppendFormat("<td class='{0}' title=\"{2}\" style='text-align: center;'><nobr>{1}&nbsp;&nbsp;&nbsp;&nbsp;</nobr></nobr></td>", tableCol, strItem[i], headerItems[i]);
                                }                              
                            }

                            //close table content--> at the end of each object close table row--> <tr>
                            sb.Append("</tr>");
                            Line++;
                            j++;
                        }
                   }

                    // close last <tr>
                    sb.Append("</tbody></table>");

                    // load html into web browser control
                    AutoParaLogger_webBrowser.Document.Body.InnerHtml = null;
                    AutoParaLogger_webBrowser.Document.Body.InnerHtml = sb.ToString();
                 }
                catch (Exception ex)
                {
                    // Any failure, such as a bad time field or line number, is logged through the
                    // event module and leaves the body empty.
                    Syncronized.Log("Exception", "Displaying log failed!", ex);
                    Syncronized.Log("Exception", "Displaying log failed! " + ex.StackTrace.ToString());
                }
            }
        }
        /// <summary>
        /// Returns display text when the description declares the column an enum. It finds the
        /// object for key, then its display attribute; unless that attribute's own display setting
        /// is "expr" in any case, it returns the item named val or else the default item.
        /// Otherwise, including a missing m_Parameter or any exception, val comes back unchanged.
        /// </summary>
        private string LookupEnum(string key, string val)
        {
            try
            {
                IValue value = m_Parameter.Parameter.Attributes.Object(key);
                if (value != null)
                {
                    value = value.Attributes.Attribute(XML_DISPLAY);
                    if (value != null && value.Type == ObjType.ENUM)
                    {
                        IValue dname = value.Attributes.Attribute(XML_DISPLAY);
                        if (dname != null)
                        {
                            string display_name = dname.String(XML_DISPLAY, null);
                            if (display_name.ToLower() != XML_EXPR)
                            {
                                IValue item;
                                // Example: raw "2" returns the value of item "2" when it exists,
                                // else the value of the item named "default"; that value may be
                                // null.
                                if (value.Attributes.Items.TryGetValue(val, out item)
                                    || value.Attributes.Items.TryGetValue(XML_DEFAULT, out item))
                                {
                                    return item.String(XML_VALUE, null);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return val;
        }
        /// <summary>
        /// Save Document
        /// </summary>
        private void SaveDocument()
        {
            // Dots, colons and spaces in the network name become underscores before it is placed
            // in the filter text.
            string networkName = m_unitNetwork.Replace('.','_').Replace(':','_').Replace(' ','_').Replace("\\\\_\\","");

            saveFileDialog1.Filter = string.Format(MMIPlugin.Resources.MMIPlug_in.LF_Filter, networkName);
            // The previous file name is reduced to its name without extension before the dialog
            // opens.
            saveFileDialog1.FileName = Path.GetFileNameWithoutExtension(saveFileDialog1.FileName);

            saveFileDialog1.FileName = Path.GetFileNameWithoutExtension(saveFileDialog1.FileName);

            if (this.saveFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    // The file starts with the template text read as UTF-16, then the full table
                    // from WriteLogPage, then closing tags; StreamWriter overwrites any existing
                    // file and writes UTF-8.
                    using (StreamWriter sw = new StreamWriter(saveFileDialog1.FileName, false))
                    {
                        string startupPath = Path.Combine(Application.StartupPath,SAVE_DOCUMENT_NAME);
                        sw.Write(File.ReadAllText(startupPath,Encoding.Unicode));
                        WriteLogPage(sw);
                        sw.Write(@"</body></html>");
                        sw.Flush();
                        sw.Close();
                    }

                }
                catch (Exception e)
                {
                    // A failure is logged and reported to the user in a message box.
                    Syncronized.Log("Exception", "Save page failed!", e);
                    Syncronized.Log("Exception", "Save page failed! " + e.StackTrace.ToString());

                     System.Windows.Forms.MessageBox.Show(this, e.Message, MMIPlugin.Resources.MMIPlug_in.PP_SaveFailedHeader, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Writes every entry of m_logData, not just the current page, with the same column, time,
        /// error and result rules as BuildLogPage but no tooltips. Each row is written at once, so
        /// the builder never holds more than one row. Clearing m_showIndex makes OnLogEntry treat
        /// the display as a page afterwards.
        /// </summary>
        private void WriteLogPage(StreamWriter sw)
        {
            m_showIndex = false;
            StringBuilder sb = new StringBuilder();

            int error = -1;
            string tableCol;
            //General Porperties
            sb.AppendFormat("<table id='mytable' style='overflow: auto; ' width='100%' class='tableClass' cellspacing='0' border='0'><thead><tr>");
   
            // 1st header column with programs
            for (int i = 0; i < m_parameters.Count; i++)
            {
                // Column positions are found again here, so an export works even before a page was
                // built.
                if (m_parameters.GetKey(i) == "line.number") m_lineIndex = i;
                if (m_parameters.GetKey(i) == "error.text") error = i;
                if (m_parameters.GetKey(i) == "TL_Result") m_resultindex = i;
                string temp = m_units[m_parameters.GetKey(i)];

                //----write html header - 1st category row------------
                if (!string.IsNullOrEmpty(temp))
                {
                    sb.AppendFormat("<th id='{0}' align='center' width='150' style='font-size: 10pt; '>{0} <nobr>[{1}]&nbsp;&nbsp;&nbsp;&nbsp;</nobr></th>", System.Net.WebUtility.HtmlEncode(m_parameters.Get(i)), System.Net.WebUtility.HtmlEncode(temp));
                }
                else
                {
                    sb.AppendFormat("<th id='{0}' align='center' width='150' style='font-size: 10pt; '>{0}&nbsp;&nbsp;&nbsp;&nbsp;</th>", System.Net.WebUtility.HtmlEncode(m_parameters.Get(i)));
                }
            }
            // 2nd headline with objects
            sb.Append("</tr></thead><tbody id='tablebody'>");
            sw.WriteLine(sb);
    

            int j = 0;
            int Line = 0;
            
            int last_line = m_logData.Count - 1;
            string failCol ,sucessCol;
            char[] sep = { m_separator };
            string[] strItem;
            string exceptiontext, resourcestring;
            DateTime dt;

            while (j <= last_line)
            {
                // The builder is emptied and reused for each row.
                sb.Remove(0, sb.Length);
                strItem = m_logData[j].Split(sep);

                if (strItem.Length != m_parameters.Count)
                {
                    j++;
                    continue;
                }

                // Stripes start from the first written entry's line.number and count up from
                // there.
                if (Line == 0)
                    Line = int.Parse(strItem[m_lineIndex]);

                // Field 1 must parse as a date; a failure propagates to SaveDocument's catch.
                dt = DateTime.Parse(strItem[1]);

                strItem[1] = dt.ToString("T");

                if (error >= 0)
                {
                    exceptiontext = strItem[error];
                    if (!string.IsNullOrEmpty(exceptiontext))
                    {
                        resourcestring = MMIPlugin.Resources.MMIPlug_in.ResourceManager.GetString(exceptiontext);
                        if (!string.IsNullOrEmpty(resourcestring))
                            strItem[error] = resourcestring;
                    }
                }
                               
                sucessCol = Line % 2 == 0 ? "tableSucessCol0" : "tableSucessCol1";
                failCol = Line % 2 == 0 ? "tableFailCol0" : "tableFailCol1";
                tableCol = Line % 2 == 0 ? "tableCol0" : "tableCol1";

                sb.Append("<tr>");

                // rows with values
                for (int i = 0; i < strItem.Length; i++)
                {
                    strItem[i] = System.Net.WebUtility.HtmlEncode(LookupEnum(m_parameters.GetKey(i), strItem[i]));
                    // Result cells are coloured by their mapped value, as on the page.
                    if (i == m_resultindex)
                    {
                        if (strItem[m_resultindex] == "SUCCESS")
                            tableCol = sucessCol;
                        else if (strItem[m_resultindex] == "FAIL")
                            tableCol = failCol;

                        sb.AppendFormat("<td class='{0}' style='text-align: center;'><nobr>{1}&nbsp;&nbsp;&nbsp;&nbsp;</nobr></nobr></td>", tableCol, strItem[i]);
                    }
                    else
                    {
                        tableCol = Line % 2 == 0 ? "tableCol0" : "tableCol1";
                        sb.AppendFormat("<td class='{0}' style='text-align: center;'><nobr>{1}&nbsp;&nbsp;&nbsp;&nbsp;</nobr></nobr></td>", tableCol, strItem[i]);
                    }  
                }

                //close table content--> at the end of each object close table row--> <tr>
                sb.Append("</tr>");
                sw.WriteLine(sb);
                Line++; j++;
            }

            // close last <tr>
            sw.Write("</tbody></table>");
        }
        
        /// <summary>
        /// Handles a network selection and does nothing when the network is unchanged. Otherwise it
        /// hides the index button, drops entries and display, removes every subscription and
        /// subscribes afresh for the new network.
        /// </summary>
        private void OnInitPage(object sender, ALRATO.NamedEventArgs baseValue)
        {
            string selectedUnit = baseValue.Value("UnitID", "");
            string selectedNetwork = baseValue.Value("Network", "");

            if (selectedNetwork != m_unitNetwork)
            {
                ALRATO.NamedEventArgs enable = new ALRATO.NamedEventArgs("MenuItem", this.Name + ".index_button", "Visible",false);
                Syncronized.Event("Mmi", "Button.Show").Raise(this, enable);             
                // Unit id of the selection; error and delete events are matched against it.
                m_unitName = selectedUnit;
                m_subscribeForData = true;
                // Null entries make OnLogEntry ignore data until OnLoggerDataStart provides the
                // log.
                m_logData=null;
                this.AutoParaLogger_webBrowser.Document.Body.InnerHtml = string.Empty;
                // This removes every subscription including this handler's own, so Select.Network
                // is subscribed again right after.
                this.Syncronized.UnSubscribe();
                this.m_unitType = baseValue.Value("Type", "");
                this.m_unitNetwork = baseValue.Value("Network", "");
                this.AutoParaLogger_webBrowser.Document.Title = String.Format(MMIPlugin.Resources.MMIPlug_in.LG_PrintHeader, selectedUnit);
                Syncronized.Subscribe("Navigation", "Select.Network", new ALRATO.NamedEventHandler(OnInitPage));
                // The .start subscription is checked first so it is not added twice.
                if (!this.Syncronized.IsExist(this.Name + ".start", this.m_unitNetwork, new ALRATO.NamedEventHandler(OnLoggerDataStart)))
                    this.Syncronized.Subscribe(this.Name + ".start", this.m_unitNetwork, new ALRATO.NamedEventHandler(OnLoggerDataStart));
                Syncronized.Subscribe(this.Name + ".started", m_unitNetwork, new ALRATO.NamedEventHandler(OnAPProcessStarted));

                // Data subscriptions are made now only when visible; otherwise m_subscribeForData,
                // set above, lets VisibleChanged make them later.
                if (this.Visible == true)
                {
                    m_DataHandler = Syncronized.Subscribe("Log", string.Format("{0}.{1}", m_unitNetwork, this.Name), new ALRATO.NamedEventHandler(OnLoggerDataStart));
                    m_LogHandler = Syncronized.Subscribe(this.Name + ".Entry", m_unitNetwork, new ALRATO.NamedEventHandler(OnLogEntry));
                    m_subscribeForData = false;
                }
                else
                {
                    m_DataHandler = null;
                    m_LogHandler = null;
                }
                // Delete and parameter events are keyed by unit type, errors by unit id, and index
                // and menu commands by this control's name.
                Syncronized.Subscribe("Unit.Parameter.Delete", m_unitType, new ALRATO.NamedEventHandler(OnDeleteUnit));
                Syncronized.Subscribe("Navigation", "Select.Network", new ALRATO.NamedEventHandler(OnSelectNetwork));
                Syncronized.Subscribe("Mmi", this.Name + ".index", new ALRATO.NamedEventHandler(OnIndexButton));
                Syncronized.Subscribe("Error.unit", m_unitName, new ALRATO.NamedEventHandler(OnUnitError));
                Syncronized.Subscribe("Parameter.Object", m_unitType, new ALRATO.NamedEventHandler(OnParameterList));
                Syncronized.Subscribe("Mmi", "Menu", new ALRATO.NamedEventHandler(OnMmiMenu));
            }
        }

        /// <summary>
        /// Each call adds a Select.Unit subscription to OnInitPage. When the network differs and
        /// data is subscribed, it drops the data subscriptions, entries and display without
        /// flagging renewal, then stores the new network name.
        /// </summary>
        private void OnSelectNetwork(object sender, ALRATO.NamedEventArgs baseValue)
        {
            Syncronized.Subscribe("Navigation", "Select.Unit", new ALRATO.NamedEventHandler(OnInitPage));
            string selectedNetwork = baseValue.Value("Network", "");
            if (this.m_unitNetwork != selectedNetwork)
            {
                if (this.m_DataHandler != null)
                {
                    Syncronized.UnSubscribe(m_DataHandler);
                    Syncronized.UnSubscribe(m_LogHandler);
                    m_logData = null;
                    m_DataHandler = null;
                    m_LogHandler = null;
                    m_subscribeForData = false;
                    AutoParaLogger_webBrowser.Document.Body.InnerHtml = string.Empty;  
                }

                m_unitNetwork = selectedNetwork; 
            }
        }

        /// <summary>
        /// Removes every subscription, clears the data handlers and keeps only a Select.Network
        /// subscription to OnSelectNetwork.
        /// </summary>
        private void OnSelectUnit(object sender, ALRATO.NamedEventArgs baseValue)
        {
            Syncronized.UnSubscribe();
            m_DataHandler = null;
            m_LogHandler = null;
            m_subscribeForData = false;
            Syncronized.Subscribe("Navigation", "Select.Network", new ALRATO.NamedEventHandler(OnSelectNetwork));
           
        }

        /// <summary>
        /// Keeps the description from the event; an event without one leaves the previous
        /// description in place.
        /// </summary>
        private void OnParameterList(object sender, ALRATO.NamedEventArgs baseValue)
        {
            object IsParameter = null;
            IParameter parameter = baseValue.Value("Parameter", IsParameter) as IParameter;
            if (parameter != null)
            {
                m_Parameter = parameter;
            }
        }
        /// <summary>
        /// Write one entry in the log
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="NamedEventArgs"></param>

        public void OnLogEntry(object sender, ALRATO.NamedEventArgs baseValue)
        {
            // Every entry updates the unit count and the uid list, even one for another network or
            // one dropped below.
            string unitId = baseValue.Value("UnitID", "");
            string network = baseValue.Value("Network", "");

            m_NetworkUnitCount[network] = baseValue.Value("TotalUnits", 0);

            if (!string.IsNullOrEmpty(unitId) && !uid.Contains(network + unitId))
                uid.Add(network + unitId);

            HtmlElement hlt = null;

            // An entry arriving while hidden drops the data subscriptions and flags renewal, but
            // is still processed below when entries exist.
            if (this.Visible == false)
            {
                if (m_DataHandler != null)
                {
                    Syncronized.UnSubscribe(m_DataHandler);
                    Syncronized.UnSubscribe(m_LogHandler);
                    m_DataHandler = null;
                    m_LogHandler = null;
                    m_subscribeForData = true;
                }
            }
            if (m_logData == null)
                return;

            try
            {
                // Only entries of the network on display are stored, and only with exactly one
                // field per column.
                if (this.m_unitNetwork == network)
                {
                    string data = baseValue.Value("Data", "");
                    string[] strdata = data.Split(m_separator);

                    if (strdata.Length != this.m_parameters.Count)
                        return;

                    // Every accepted entry is appended to m_logData, while the per-network cache
                    // keeps each text once.
                    m_logData.Add(data);

                    if (!m_NetworkLogfile.ContainsKey(network))
                        m_NetworkLogfile[network] = new List<string>();

                    if (!m_NetworkLogfile[network].Contains(data))
                        m_NetworkLogfile[network].Add(data);
                                                                   
                    // In index mode no row is drawn. Example: showing 0..400 with 401 entries, a
                    // new entry makes 402, advances the end to 401, and since 401 % 400 == 1 the
                    // index is rebuilt.
                    if (m_showIndex)                    {

                        if (m_selectLastLine == m_logData.Count - 2)
                        {
                            m_selectLastLine++;
                            if ((m_logData.Count - 1) % m_maxLines == 1)
                                BuildLogIndex(0,m_selectLastLine);
                        }
                        return;
                    }

                    // if user don't see last line
                    if (m_selectLastLine + 2 < m_logData.Count)
                        return;

                    // Example: page 0..400 with 401 entries; entry 402 moves the end to 401, the
                    // span 401 exceeds 400, so the start moves to 1.
                    m_selectLastLine++;

                    if ((m_selectLastLine - m_selectedLine) > m_maxLines)
                        m_selectedLine = m_selectLastLine - m_maxLines;

                    //get reference to document body for adding a new element to the end
                    HtmlElement tableElement = AutoParaLogger_webBrowser.Document.GetElementById("tablebody");

                    // Without a table body, BuildLogPage is asked to draw from m_logData, which
                    // already holds this entry; tableElement is still null afterwards, so the
                    // append below is skipped.
                    if (tableElement == null)
                    {
                        this.Syncronized.Log("Info", "LogEntry fired before building headers for Html . Data Count: " + m_logData.Count);
                        BuildLogPage();
                   }

                    if (tableElement != null)
                    {
                        string[] keys = this.m_parameters.AllKeys;
                        int i = 0;

                        //----------------- oo using document.body. Create new element, and append to body --------------

                        HtmlElement tableRow = null;
                        // The row is added through the DOM, so existing rows stay and the body is
                        // not rewritten.
                        tableRow = AutoParaLogger_webBrowser.Document.CreateElement("TR");
                        

                        //CSS values and class 
                        int Line = int.Parse(strdata[m_lineIndex]);
                        
                        string tableCol = Line % 2 == 1 ?
                        "text-align: center; border-bottom: white thin solid; font-size:x-small;font-family:Verdana; background-color: #EEEEEE;height: 18pt;border-right: solid 1px #CCCCCC;" :
                                "text-align: center; font-size:x-small; font-family:Verdana;border-bottom: #CCCCCC 1px solid;background-color: white;height: 18pt;border-right: solid 1px #CCCCCC;";

                        string failCol = Line % 2 == 1 ?
                          "text-align: center; color:Red; border-bottom: white thin solid; font-size:x-small;font-family:Verdana; background-color: #EEEEEE;height: 18pt;border-right: solid 1px #CCCCCC;" :
                                  "text-align: center; color:Red; font-size:x-small; font-family:Verdana;border-bottom: #CCCCCC 1px solid;background-color: white;height: 18pt;border-right: solid 1px #CCCCCC;";

                        string sucessCol = Line % 2 == 1 ?
                            "text-align: center; color:Green; border-bottom: white thin solid; font-size:x-small;font-family:Verdana; background-color: #EEEEEE;height: 18pt;border-right: solid 1px #CCCCCC;" :
                                    "text-align: center; color:Green; font-size:x-small; font-family:Verdana;border-bottom: #CCCCCC 1px solid;background-color: white;height: 18pt;border-right: solid 1px #CCCCCC;";
                            
                        foreach (string key in keys)
                        {
                            // Fields are taken in column order; the count check above guarantees
                            // one field per key.
                            string data_entry = strdata[i++];

                            // add elements to created table row
                            HtmlElement tableData = AutoParaLogger_webBrowser.Document.CreateElement("TD");

                            // pc.time is shown with the long time pattern; an unparseable value is
                            // replaced by the current time.
                            if (key == "pc.time")
                            {
                                try
                                {
                                    DateTime value = DateTime.Parse(data_entry);
                                    data_entry = string.Format("{0:T}", value);
                                }
                                catch
                                {
                                    data_entry = string.Format("{0:T}", DateTime.Now);
                                }
                            }
                            else if (key == "error.text")
                            {
                                string exceptiontext = data_entry;
                                if (!string.IsNullOrEmpty(exceptiontext))
                                {
                                    string resourcestring = MMIPlugin.Resources.MMIPlug_in.ResourceManager.GetString(exceptiontext);
                                    if (!string.IsNullOrEmpty(resourcestring))
                                        data_entry = resourcestring;
                                }
                            }
                            else
                                data_entry = LookupEnum(key, data_entry);

                            // LookupEnum can return null for an item without a value; such a cell
                            // stays empty.
                            if (data_entry != null)
                            {
                                tableData.InnerHtml = string.Format("<nobr>{0}&nbsp;&nbsp;&nbsp;&nbsp;</nobr>", System.Net.WebUtility.HtmlEncode(data_entry));
                            }
                            
                            // In the result column, FAIL or an empty value gets the red style,
                            // SUCCESS the green one, and any other value no style.
                            if (key != "TL_Result")
                                tableData.Style = tableCol;
                            else
                            {
                                if (data_entry == "FAIL" || data_entry == string.Empty)
                                    tableData.Style = failCol;
                                else if (data_entry == "SUCCESS" || data_entry == string.Empty)
                                    tableData.Style = sucessCol;
                            }

                            // The tooltip is the column's display name, with its unit in brackets
                            // when it has one.
                            string tempunit = m_units[key];

                            string tempdisplayheader;

                            if (!string.IsNullOrEmpty(tempunit))
                            {
                                tempdisplayheader = String.Format("{0} [{1}]", m_parameters[key], tempunit);
                            }
                            else
                            {
                                tempdisplayheader = m_parameters[key];
                            }

                            tableData.SetAttribute("title", tempdisplayheader);

                            tableRow.AppendChild(tableData);
                        }

                        tableElement.AppendChild(tableRow);
                        ALRATO.EventBus.Log("Info", "AutoparaLogs : Log entry for ------ " + network + " --------- is displayed to displaycontrol for unit: ", unitId);

                        // Calls the page's setTableSize script with the page size after each
                        // appended row.
                        AutoParaLogger_webBrowser.Document.InvokeScript("setTableSize", new String[] { m_maxLines.ToString() });

                        // Scrolls to the new row only while the browser is not focused.
                        if (tableRow != null && m_mouseOver == false)
                            tableRow.ScrollIntoView(false);
                    }
                      
                }
            }
            catch (Exception ex)
            {
                // Any failure while adding the row, such as a bad line.number, is logged; the
                // entry remains in m_logData.
                Syncronized.Log("Exception", "Displaying log failed!", ex);
                Syncronized.Log("Exception", "Displaying log failed! " + ex.StackTrace.ToString());
            }
        }

        public void OnLoggerDataStart(object sender, ALRATO.NamedEventArgs baseValue)
        {
            // Receives the columns, units, folder, file name and existing entries for the network
            // and renders them. Without an AutoParameters collection it keeps an empty column set
            // and renders nothing.
            object IsEmpty = null;
            m_parameters = baseValue.Value("AutoParameters", IsEmpty) as NameValueCollection;
            if (m_parameters == null)
            {
                m_parameters = new NameValueCollection();
                return;
            }
            m_units = baseValue.Value("Units", IsEmpty) as NameValueCollection;
            if (m_units == null)
            {
                m_units = new NameValueCollection();
            }
            m_directory = baseValue.Value("Directory", "");
            m_filename = baseValue.Value("FileName", "");
            string selectedNetwork = baseValue.Value("Network", "");

            string[] logFileData = baseValue.Value("Data", IsEmpty) as string[];
            // Entries are replaced, not merged: m_logData holds exactly the supplied array, or
            // nothing.
            this.m_logData = new StringCollection();
            if (null != logFileData)            
                m_logData.AddRange(logFileData);
            
            m_selectedLine = 0;
            // The view starts at entry 0 and ends at the last entry, or at 0 for an empty log.
            m_selectLastLine = m_logData.Count > 0 ? m_logData.Count - 1 : 0;
            // More than m_maxLines entries show the index instead of a page. The index spans the
            // log as read; live entries of the network may not have arrived yet.
            if (m_logData.Count > m_maxLines)
            {
                BuildLogIndex(0, m_selectLastLine);
            }
            else
            {
                // A shown index is cleared so that BuildLogPage, which draws only into an empty
                // body, can replace it; the idx attribute marks an index table.
                if (m_showIndex == true)
                {                    
                    if ((AutoParaLogger_webBrowser.Document != null) && (!string.IsNullOrEmpty(AutoParaLogger_webBrowser.Document.Body.InnerHtml)))
                    {
                        HtmlElementCollection tables = AutoParaLogger_webBrowser.Document.GetElementsByTagName("table");
                        if (tables != null && tables.Count > 0 && !string.IsNullOrEmpty(tables[0].GetAttribute("idx")))
                        {
                            if (!String.IsNullOrEmpty(tables[0].GetAttribute("idx")))
                                AutoParaLogger_webBrowser.Document.Body.InnerHtml = string.Empty;
                        }
                    }
                }
                BuildLogPage();
            }
        }

        /// <summary>
        /// Menu commands act only on the visible control inside a form, so only the active tab
        /// responds. The print items use the browser's dialogs on the current document; export runs
        /// SaveDocument.
        /// </summary>
        private void OnMmiMenu(object sender, ALRATO.NamedEventArgs baseValue)
        {
            // check if this is the active tab
            if (AutoParaLogger_webBrowser.Visible == true && ParentForm != null)
            {
                string itemID = baseValue.Value("MenuItem", "");
                switch (itemID)
                {
                    case "show_page_setup_dialog":
                        AutoParaLogger_webBrowser.ShowPageSetupDialog();
                        break;

                    case "show_print_dialog":
                        AutoParaLogger_webBrowser.ShowPrintDialog();
                        break;

                    case "show_print_preview_dialog":
                        AutoParaLogger_webBrowser.ShowPrintPreviewDialog();
                        break;

                    case "show_export_dialog":
                        SaveDocument();
                        break;
               }
            }
        }
        /// <summary>
        /// log index button handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="NamedEventArgs"></param>
        private void OnIndexButton(object sender, ALRATO.NamedEventArgs baseValue)
        {
            // Returns to the top-level index over all entries; an empty log leaves the display as
            // it is, and failures are logged.
            try
            {               
                if (m_logData.Count > 0)
                {
                    m_selectedLine = 0;
                    m_selectLastLine = m_logData.Count - 1;
                    BuildLogIndex(m_selectedLine, m_selectLastLine);
                }
            }
            catch (Exception ex)
            {
                Syncronized.Log("Exception", "Failed to show log index!", ex);
                Syncronized.Log("Exception", "Failed to show log index! " + ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// When the displayed unit is deleted, it clears the unit and display and drops every
        /// subscription. The next Select.Unit then starts over through OnInitPage.
        /// </summary>
        private void OnDeleteUnit(object sender, ALRATO.NamedEventArgs baseValue)
        {
            string unitId = baseValue.Value("UnitID", "");
            if (m_unitName == unitId)
            {
                m_unitName = "";
                AutoParaLogger_webBrowser.Document.Body.InnerHtml = string.Empty;
                this.Syncronized.UnSubscribe();
                this.Syncronized.Subscribe("Navigation", "Select.Unit", new ALRATO.NamedEventHandler(OnInitPage));
                m_subscribeForData = false;
            }
        }

        /// <summary>
        /// Shows a message box for open_logfile_failed when the control is visible in a form; other
        /// event ids are ignored.
        /// </summary>
        private void OnUnitError(object sender, ALRATO.NamedEventArgs baseValue)
        {
            if (AutoParaLogger_webBrowser.Visible == true && ParentForm != null)
            {
                object IsNull = null;
                string id = baseValue.Value("EventID", "");
                Exception exception = baseValue.Value("Exception", IsNull) as Exception;
                switch (id)
                {
                    case "open_logfile_failed":
                        System.Windows.Forms.MessageBox.Show(this, exception.Message, MMIPlugin.Resources.MMIPlug_in.LG_OpenErrorHeader, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        break;
                }
            }
        }
        /// <summary>
        /// A started process clears the display and the uid list and empties the cache of the
        /// announced network, if one exists; m_logData is left as is.
        /// </summary>
        private void OnAPProcessStarted(object sender, ALRATO.NamedEventArgs baseValue)
        {
            string currentnetwork = baseValue.Value("Network", "");
            AutoParaLogger_webBrowser.Document.Body.InnerHtml = string.Empty;
            uid.Clear();
            if (m_NetworkLogfile.ContainsKey(currentnetwork))
                m_NetworkLogfile[currentnetwork] = new List<string>();
        }
        /// <summary>
        /// When the control is visible and an index is shown, it subscribes to the Log topic again,
        /// so the next Log event runs OnLoggerDataStart; the returned handler overwrites
        /// m_DataHandler.
        /// </summary>
        public void SetLogPage()
        {
            if (this.Visible == true && m_showIndex == true)
            {
                m_DataHandler = Syncronized.Subscribe("Log", string.Format("{0}.{1}", m_unitNetwork, this.Name), new ALRATO.NamedEventHandler(OnLoggerDataStart));
            }
        }
    }
}
