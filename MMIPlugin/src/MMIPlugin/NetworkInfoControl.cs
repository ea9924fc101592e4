/*
 * Shows a status and settings table for the currently selected communication network inside an
 * embedded browser page. The control loads a static HTML template at construction. Once the
 * browser reports that page loaded, BuildPage fills its body with a table built from the network's
 * protocol driver, or with a no-information message when no driver is found. Network selection,
 * deletion, connection and menu events arrive through the Syncronized event module and trigger
 * rebuilds, clearing or print dialogs. The baud-rate cell is taken from an auto-check XML file and
 * the system configuration, and a selection can also reset an update flag in that file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using ALRATO;
using Renrenia;
using CoreModules;
using MMIPlugin.Resources;
using Xceed.Chart.Standard;
using System.Management;
using System.Security.Principal;
using System.Xml;

namespace MMIPlugin
{
    [ComVisibleAttribute(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class NetworkInfoControl : UserControl
    {
        // HTML parts
        private const string m_noInfo = "<table border='0' cellpadding='0' cellspacing='0' style='width: 100%; height: 100%'>" +
            "<tr><td></td></tr>" +
            "<tr><td style='font-size: large; font-family: Verdana' align='center'>{0}</td></tr>" +
            "<tr><td></td></tr>" +
            "</table>";

        /// <summary>
        /// Holds every subscription of this control; the same module removes the Connected
        /// subscription on network change and all subscriptions on application exit.
        /// </summary>
        EventModule Syncronized = new EventModule("NetworkInfoControl");
        /// <summary>
        /// Name of the network currently shown, as received in the Select.Network event, and empty
        /// after that network is deleted. Wherever it serves as a driver or configuration key,
        /// backslashes and dots are stripped from it first.
        /// </summary>
        private string m_unitNetwork;
        /// <summary>
        /// Becomes true once the browser has loaded the HTML template; BuildPage writes into
        /// Document.Body, so it must not run before then.
        /// </summary>
        private bool m_PageFinished;
        /// <summary>
        /// Records that a rebuild was requested before the template finished loading; the
        /// document-ready handlers run that rebuild and clear the flag.
        /// </summary>
        private bool m_RefreshPage;

        /// <summary>
        /// Last auto-connect setting read by getAutoConnectStatus. It is not reset between reads,
        /// so a failed read keeps the previous value, or the initial False.
        /// </summary>
        string AutoConnectStatus = "False";

        /// <summary>
        /// Subscription to the Connected event of the shown network, kept so it can be removed when
        /// another network is selected or this one is deleted.
        /// </summary>
        private EventHandler m_ConnectedHandler;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser NetworkInfo_webBrowser;
        /// <summary>
        /// Fallback document for ReadXmlForBDR. Its DTD declares the Section id attribute as type
        /// ID, which is what lets GetSection find sections with GetElementById.
        /// </summary>
        private const string XmlFileHeader = "<?xml version='1.0' encoding='utf-8' ?>" +
                        "<!DOCTYPE CONFIGURATION [" +
                        "<!ELEMENT CONFIGURATION ANY>" +
                        "<!ELEMENT Section ANY>" +
                        "<!ELEMENT WorkingFolder (#PCDATA)>" +
                        "<!ELEMENT FileName (#PCDATA)>" +
                        "<!ATTLIST Section id ID #REQUIRED>]>" +
                        "<CONFIGURATION/>";

        public NetworkInfoControl()
        {
            this.InitializeComponent();

            //Forhindrer at man kan trække i siden med musen.
            NetworkInfo_webBrowser.AllowWebBrowserDrop = false;
            NetworkInfo_webBrowser.IsWebBrowserContextMenuEnabled = false;
            NetworkInfo_webBrowser.WebBrowserShortcutsEnabled = false;

            // Exposes this control to script in the loaded page; WebBrowser requires that object
            // to be COM-visible, hence the ComVisible attribute on the class.
            NetworkInfo_webBrowser.ObjectForScripting = this;

            // Either event marks the template as ready; both handlers flush a rebuild that was
            // requested too early.
            NetworkInfo_webBrowser.DocumentCompleted += Parameter_WebBrowser_DocumentCompleted;
            NetworkInfo_webBrowser.DocumentTitleChanged += Parameter_WebBrowser_DocumentTitleChanged;

            // The template lives in a documents folder beside the executable. Navigation is
            // asynchronous, so the body is not usable until one of the ready events fires.
            string currentPath = string.Format(@"{0}\documents\NetworkInfo.htm", Application.StartupPath);
            NetworkInfo_webBrowser.Url = new Uri(currentPath, UriKind.Absolute);

            // Selecting a network triggers a rebuild, deleting the shown network blanks the page,
            // and the Mmi menu event opens the print dialogs.
            Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));
            Syncronized.Subscribe("Network", "Delete", new NamedEventHandler(OnDeleteNetwork));
            Syncronized.Subscribe("Mmi", "Menu", new NamedEventHandler(OnMmiMenu));
            // On shutdown the module's event loop is told to end and all of its subscriptions are
            // removed.
            Application.ApplicationExit += Syncronized.WrapHandler(new EventHandler(delegate(object sender, EventArgs e)
            {
                Syncronized.EndLoop = true;
                Syncronized.UnSubscribe();
            }));
        }

        /// <summary>
        /// Rebuilds the page for m_unitNetwork. The protocol name comes from the system
        /// configuration and defaults to Modbus/RTU. The driver is looked up first by the raw
        /// network name, then by the name with backslashes and dots removed (for example Net\A.B
        /// becomes NetAB).
        /// </summary>
        private void BuildPage()
        {
            StringBuilder table = new StringBuilder();

            string lineFormat0 = @"<td  class='tableCol0'>{0}</td><td  class='tableCol0'>{1}</td>";
            string lineFormat1 = @"<td  class='tableCol1'>{0}</td><td  class='tableCol1'>{1}</td>";

            string protocolName = "";

            string descriptionText;
            string selected;

            SystemConfiguration systemConfig = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
            protocolName = systemConfig.GetElement(m_unitNetwork, "COM_Protocol", "Modbus/RTU");

            IProtocol Protocol = FactoryRegistry.GetObject("NetworkDriver", m_unitNetwork) as IProtocol;

            if (Protocol != null)
            {
                BuildPage_New(table, lineFormat0, lineFormat1, protocolName, Protocol, out descriptionText, out selected);
            }
            else
            {
                string noHyphen = m_unitNetwork.Replace(@"\", "");
                noHyphen = noHyphen.Replace(".", "");

                // Taken when the body has content and no driver is registered under the stripped
                // name either. If the current HTML already contains the stripped name, the table
                // built earlier is left in place; otherwise the no-information message replaces
                // it.
                if ((Protocol == null) && (NetworkInfo_webBrowser.Document.Body.InnerHtml != null)
                    && (FactoryRegistry.GetObject("NetworkDriver", noHyphen) as IProtocol) == null)
                {
                    string strHtml = NetworkInfo_webBrowser.Document.Body.InnerHtml.ToString();
                    
                    bool isFileExists = strHtml.Contains(noHyphen);
                    if (!isFileExists)
                    {
                        NetworkInfo_webBrowser.Document.Body.InnerHtml = string.Format(m_noInfo, MMIPlugin.Resources.MMIPlug_in.NI_NoInfo);
                    }
                }
                else
                {
                    // Reached when a driver exists under the stripped name or the body HTML is
                    // null. The driver is fetched again with Modbus/RTU as an extra argument, and
                    // if that still yields none the no-information message is shown.
                    Protocol = FactoryRegistry.GetObject("NetworkDriver", noHyphen, "Modbus/RTU") as IProtocol;
                    
                    if (Protocol!=null)
                    {
                        BuildPage_New(table, lineFormat0, lineFormat1, protocolName, Protocol, out descriptionText, out selected);
                    }
                    else
                    {
                        NetworkInfo_webBrowser.Document.Body.InnerHtml = string.Format(m_noInfo, MMIPlugin.Resources.MMIPlug_in.NI_NoInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a two-column HTML table for the given driver into the browser body and replaces
        /// whatever was there. Rows come in this order: connection status, protocol name, one row
        /// per driver option, then default rows for standard settings the driver did not list.
        /// table must be empty on entry, because its whole content becomes the body.
        /// descriptionText and selected end up holding the values of the last row written.
        /// </summary>
        private void BuildPage_New(StringBuilder table, string lineFormat0, string lineFormat1, string protocolName,
            CoreModules.IProtocol Protocol, out string descriptionText, out string selected)
        {
            Dictionary<string, Object[]>.Enumerator enumerator = Protocol.Options.GetEnumerator();
            
            Dictionary<string, string> extraFields = new Dictionary<string, string>();

            // Serial-line defaults are listed for every protocol except an exact match of
            // Modbus/TCP.
            if (protocolName != "Modbus/TCP")
            {
                extraFields.Add("Parity", "ODD");
                extraFields.Add("Stop bits", "2");
                extraFields.Add("RS485", "FALSE");
                extraFields.Add("Data bits", "8");
            }

            // These three defaults are listed for every protocol.
            extraFields.Add("Refresh network", "ON");
            extraFields.Add("Timeout [ms]", "1100");
            extraFields.Add("Retry count", "1");

            int lineCount = 0;
            string serialStatus = string.Empty;

            table.AppendFormat(@"<table id='mytable' width='100%' class='tableClass' cellspacing='0' border='0'>");
            table.AppendFormat(@"<thead><tr><th>{0}</th><th></th></tr></thead><tbody>", m_unitNetwork);

            descriptionText = MMIPlugin.Resources.MMIPlug_in.COM_Status;

            // Status reflects whether the driver is open at the moment the page is built;
            // OnConnectedNetwork rebuilds the page so this row follows connection changes.
            selected = Protocol.IsOpen() ? MMIPlugin.Resources.MMIPlug_in.COM_Connected : MMIPlugin.Resources.MMIPlug_in.COM_Disconnected;


            table.AppendFormat(@"<tr>");
            table.AppendFormat(lineFormat0, descriptionText, selected);
            // Kept for the baud-rate branch below, which compares it with the literal
            // Disconnected, so that check matches only when the localized text is exactly that
            // word.
            serialStatus = selected;
            table.Append("</tr>");

            descriptionText = MMIPlugin.Resources.MMIPlug_in.COM_Protocol;
            table.AppendFormat(@"<tr>");
            table.AppendFormat(lineFormat1, descriptionText, protocolName);
            table.Append("</tr>");

            // Collects the displayed, localized option names. A default row below is skipped when
            // its key appears here, so the match depends on the translated text rather than on the
            // option key.
            List<string> nameSettingList = new List<string>();

            while (enumerator.MoveNext())
            {
                table.AppendFormat(@"<tr>");

                // The option key doubles as a resource name; keys without a translation are shown
                // unchanged.
                descriptionText = MMIPlugin.Resources.MMIPlug_in.ResourceManager.GetString(enumerator.Current.Key);
                if (descriptionText == null)
                {
                    descriptionText = enumerator.Current.Key;
                }
                nameSettingList.Add(descriptionText);

                // Driver setting values are shown uppercased; only the baud rate can be replaced
                // by another source below.
                selected = Protocol.Settings[enumerator.Current.Key].ToUpper();

                string[] baudSelected = new string[0];

                // The baud rate can come from the auto-check file or the system configuration
                // instead of the driver settings.
                if (enumerator.Current.Key == "COM_Baud")
                {
                    // Rereads AutoConnectStatus from the auto-check file every time a baud row is
                    // built.
                    getAutoConnectStatus();

                    // Auto-connect on: start from the placeholder ----. GetSelectedBdr returns it
                    // unchanged unless the file has an element named after the network plus _RTU,
                    // so selected becomes that stored value or ----.
                    if (AutoConnectStatus.ToUpper() == "TRUE")
                    {
                        string strBDR = "----";
                        strBDR = GetSelectedBdr(strBDR, m_unitNetwork);
                        if (!string.IsNullOrEmpty(strBDR))
                        {
                            selected = strBDR;
                        }

                        // When disconnected, a SelectedBDR entry in the file, if present, takes
                        // precedence over the per-network value.
                        if (serialStatus == "Disconnected")
                        {
                            strBDR = GetSelectedBdr_Sel(strBDR, m_unitNetwork);
                            if (!string.IsNullOrEmpty(strBDR))
                            {
                                selected = strBDR;
                            }
                        }

                        // If the placeholder is still there, neither file entry was found, so the
                        // value falls back to the system configuration.
                        if (selected == "----")
                        {
                            GetBDRFromXML(ref selected, ref baudSelected);
                        }

                    }
                    else
                    {
                        // Auto-connect off: a non-empty per-network value from the file wins;
                        // otherwise the system configuration value is shown.
                        string strGetBDR = string.Empty;
                        strGetBDR = GetSelectedBdr(strGetBDR, m_unitNetwork);
                        if (!string.IsNullOrEmpty(strGetBDR))
                        {
                            selected = strGetBDR;
                        }
                        else
                        {
                            GetBDRFromXML(ref selected, ref baudSelected);
                        }
                    }
                }

                // Option rows alternate, starting with tableCol0, and are counted separately from
                // the two fixed rows above.
                if (lineCount % 2 == 1)
                    table.AppendFormat(lineFormat1, descriptionText, selected);
                else
                    table.AppendFormat(lineFormat0, descriptionText, selected);
                table.Append("</tr>");
                lineCount++;
            }

            // Default rows keep their own counter with the opposite parity, so the first one gets
            // tableCol1.
            int extraLineCount = 0;
            foreach (string key in extraFields.Keys)
            {
                if (nameSettingList != null)
                {
                    if (!nameSettingList.Contains(key))
                    {
                        table.AppendFormat(@"<tr>");
                        descriptionText = key;
                        if (descriptionText == null)
                        {
                            descriptionText = key;
                        }
                        if (extraLineCount % 2 == 1)
                            table.AppendFormat(lineFormat0, descriptionText, extraFields[key]);
                        else
                            table.AppendFormat(lineFormat1, descriptionText, extraFields[key]);
                        table.Append("</tr>");
                        extraLineCount++;
                    }
                }
            }

            table.AppendFormat(@"</tbody></table>");
            // Assigning the whole table at once replaces the template body, including any earlier
            // table or no-information message.
            NetworkInfo_webBrowser.Document.Body.InnerHtml = table.ToString();
        }
        /// <summary>
        /// Reads the comma-separated com_baud list from the configuration section named after the
        /// stripped network name plus _RTU (Net\A.B gives NetAB_RTU) and shows its first entry.
        /// String.Split always returns at least one element, so selected is always overwritten,
        /// with the whole string when it has no comma, and baudSelected receives the full list.
        /// </summary>
        private void GetBDRFromXML(ref string selected,ref string[] baudSelected)
        {
            CoreModules.SystemConfiguration sysConfig = FactoryRegistry.GetObject("SystemConfiguration") as CoreModules.SystemConfiguration;
            string selNetwork = m_unitNetwork.Replace(@"\", "");
            selNetwork = selNetwork.Replace(".", "");

            baudSelected = sysConfig.GetElement(selNetwork + "_RTU", "com_baud", "").Split(',');

            if (baudSelected.Length > 0)
            {
                selected = baudSelected[0];
            }
        }
        /// <summary>
        /// Loads the auto-check XML file and stores the text of the first child of each
        /// AutoConnectNetwork element in AutoConnectStatus, so the last such element wins. The file
        /// is opened read-only but shared for reading and writing. Any failure, such as a missing
        /// file or an element without children, is swallowed and keeps the last value assigned.
        /// </summary>
        public void getAutoConnectStatus()
        {
            try
            {
                string xmllocAutoExport = "C:\\T4C\\AuotoCheckConfigFile.xml";

                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                XmlNodeList lidXMlList;
                int i;

                System.IO.FileStream fsAutoChek;
                fsAutoChek = new System.IO.FileStream(xmllocAutoExport, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                xmldoc.Load(fsAutoChek);
                lidXMlList = xmldoc.GetElementsByTagName("AutoConnectNetwork");
                for (i = 0; i <= (lidXMlList.Count - 1); i++)
                    AutoConnectStatus = lidXMlList[i].ChildNodes.Item(0).InnerText;

                fsAutoChek.Close();
            }

            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Returns the text of a SelectedBDR child, matched case-insensitively, of the
        /// AutoConnectNetwork elements, or baudRate unchanged when none exists or the file cannot
        /// be read. The break only leaves the inner loop, so when several AutoConnectNetwork
        /// elements carry one, the last wins. After the read, the loaded document is saved back to
        /// the same path.
        /// </summary>
        private static string GetSelectedBdr_Sel(string baudRate, string network)
        {
            try
            {
                string xmllocAutoExport = "C:\\T4C\\AuotoCheckConfigFile.xml";

                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                XmlNodeList lidXMlList;
                int i;

                System.IO.FileStream fsAutoChek;
                fsAutoChek = new System.IO.FileStream(xmllocAutoExport, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                xmldoc.Load(fsAutoChek);
                lidXMlList = xmldoc.GetElementsByTagName("AutoConnectNetwork");

                string selNetwork = network.Replace(@"\", "");
                selNetwork = selNetwork.Replace(".", "");

                for (i = 0; i <= (lidXMlList.Count - 1); i++)
                {
                    for (int cNodes = 0; cNodes < lidXMlList[i].ChildNodes.Count; cNodes++)
                    {
                        if (lidXMlList[i].ChildNodes.Item(cNodes).Name.ToUpper() == "SelectedBDR".ToUpper())
                        {
                            baudRate = lidXMlList[i].ChildNodes.Item(cNodes).InnerText;
                            break;
                        }

                    }
                }
                fsAutoChek.Close();
                xmldoc.Save(xmllocAutoExport);
            }
            catch (Exception ex)
            {

            }
            return baudRate;
        }

        /// <summary>
        /// Same lookup as GetSelectedBdr_Sel, except the child must be named after the network with
        /// backslashes and dots removed plus _RTU, compared in upper case; for Net\A.B that is
        /// NETAB_RTU. It returns baudRate unchanged on a miss or a read failure, and BuildPage_New
        /// detects a miss by passing ---- or an empty string and checking the result.
        /// </summary>
        private static string GetSelectedBdr( string baudRate,string network)
        {
            try
            {
                string xmllocAutoExport = "C:\\T4C\\AuotoCheckConfigFile.xml";

                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                XmlNodeList lidXMlList;
                int i;

                System.IO.FileStream fsAutoChek;
                fsAutoChek = new System.IO.FileStream(xmllocAutoExport, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                xmldoc.Load(fsAutoChek);
                lidXMlList = xmldoc.GetElementsByTagName("AutoConnectNetwork");

                string selNetwork = network.Replace(@"\", "");
                selNetwork = selNetwork.Replace(".", "");

                for (i = 0; i <= (lidXMlList.Count - 1); i++)
                {
                    for (int cNodes = 0; cNodes < lidXMlList[i].ChildNodes.Count; cNodes++)
                    {
                        if (lidXMlList[i].ChildNodes.Item(cNodes).Name.ToUpper() == selNetwork.ToUpper() + "_RTU")
                        {
                            baudRate = lidXMlList[i].ChildNodes.Item(cNodes).InnerText;
                            break;
                        }

                    }
                }
                fsAutoChek.Close();
                xmldoc.Save(xmllocAutoExport);
            }

            catch (Exception ex)
            {

            }
            return baudRate;
        }
        /// <summary>
        /// Reads one element from a Section of xmlDoc. Spaces in the element name become
        /// underscores and the name is lowercased, so COM Baud reads com_baud. A missing element
        /// yields an empty string, and GetSection creates a missing section.
        /// </summary>
        private string GetElement_BDR(string sectionName, string elementName, XmlDocument xmlDoc)
        {
            XmlElement section = GetSection(sectionName, xmlDoc);
            lock (section)
            {
                string szTag = elementName.Replace(' ', '_').ToLower();
                XmlElement element = section[szTag];
                return (element != null) ? element.InnerText : String.Empty;
            }
        }

        /// <summary>
        /// Finds the Section whose id equals sectionName, and creates and appends an empty one
        /// under the document root if there is none. GetElementById works only when the DTD
        /// declares id as an ID attribute, as XmlFileHeader does; without that declaration every
        /// call appends a new section. The lock on this control serializes lookup and creation
        /// within it.
        /// </summary>
        public XmlElement GetSection(string sectionName,XmlDocument m_Document)
        {
            lock (this)
            {
                XmlElement section = m_Document.GetElementById(sectionName);
                if (section == null)
                {
                    section = m_Document.CreateElement("Section");
                    section.SetAttribute("id", sectionName);
                    m_Document.DocumentElement.AppendChild(section);
                }
                return section;
            }
        }

        /// <summary>
        /// Loads the per-user application configuration file from the current Windows user's local
        /// application data folder, using the part of the account name after the domain backslash.
        /// OS major version 5, the Windows 2000/XP family, uses the older Documents and Settings
        /// profile layout. If the file is absent or fails to load, an empty document built from
        /// XmlFileHeader is returned, and load failures are logged.
        /// </summary>
        private static XmlDocument ReadXmlForBDR()
        {
            string strWindowsUser = WindowsIdentity.GetCurrent().Name;
            string[] usrName = strWindowsUser.Split('\\');

            if (usrName.Length > 0)
            {
                strWindowsUser = usrName[1];
            }

            string strAppPath = "C:\\Users\\" + strWindowsUser + "\\AppData\\Local\\Tool4Cool\\Tool4Lab.EXE.xml";

            if (Environment.OSVersion.Version.Major == 5)
            {
                strAppPath = "C:\\Documents and Settings\\" + strWindowsUser + "\\Local Settings\\Application Data\\Tool4Cool\\Tool4Lab.EXE.xml";
            }
            XmlDocument systemDoc = new XmlDocument();
            systemDoc.XmlResolver = null;
            try
            {
                string configFileName = strAppPath;
                if (File.Exists(configFileName))
                {
                    systemDoc.Load(configFileName);
                }
                else if (File.Exists(strAppPath))
                {
                    systemDoc.Load(strAppPath);
                }
                else
                {
                    systemDoc.LoadXml(XmlFileHeader);
                }
            }
            catch (Exception e)
            {
                EventBus.Log("Info", "Configuration", "Loading of system configuration failed.", e);
                systemDoc.LoadXml(XmlFileHeader);
            }
            return systemDoc;
        }

        /// <summary>
        /// Handles a Select.Network event: it tracks the chosen network, builds or schedules the
        /// page, and then applies the UpdateBaudRate request flag from the auto-check file. Any
        /// exception in the handler is swallowed.
        /// </summary>
        void OnSelectNetwork(object sender, NamedEventArgs baseValue)
        {
            try
            {
                string newUnitNetwork;

                newUnitNetwork = baseValue.Value("Network", "");
                // On a change of network the Connected subscription moves to the path
                // Network.<name> of the new network. When the template is ready, the page is built
                // here and again just below, so BuildPage runs twice.
                if (newUnitNetwork != m_unitNetwork)
                {
                    if (m_ConnectedHandler != null)
                    {
                        Syncronized.UnSubscribe(m_ConnectedHandler);
                        m_ConnectedHandler = null;
                    }

                    m_unitNetwork = newUnitNetwork;
                    string connectedPath = string.Format("Network.{0}", m_unitNetwork);
                    m_ConnectedHandler = Syncronized.Subscribe(connectedPath, "Connected", new NamedEventHandler(OnConnectedNetwork));
                    if (m_PageFinished)
                        this.BuildPage();
                }
                if (m_PageFinished)
                    this.BuildPage();
                else
                    m_RefreshPage = true;

                string checkAutoConfig = string.Empty;

                string xmllocAutoExport = "C:\\T4C\\AuotoCheckConfigFile.xml";

                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                XmlNodeList lidXMlList;
                int i;

                System.IO.FileStream fsAutoChek;
                // A missing or unreadable auto-check file throws here, after the page has already
                // been built, so only the flag handling is skipped.
                fsAutoChek = new System.IO.FileStream(xmllocAutoExport, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                xmldoc.Load(fsAutoChek);
                lidXMlList = xmldoc.GetElementsByTagName("UpdateBaudRate");
                for (i = 0; i <= (lidXMlList.Count - 1); i++)
                    checkAutoConfig = lidXMlList[i].ChildNodes.Item(0).InnerText;

                fsAutoChek.Close();

                // The comparison is case-sensitive. Clearing the flag reopens the file for
                // read-write, sets the first child of every UpdateBaudRate element to False and
                // saves the document back. A failure during the clear is swallowed without undoing
                // the rebuild.
                if (checkAutoConfig == "True")
                {
                    this.BuildPage();

                    try
                    {
                        XmlDataDocument xmldoc1 = new XmlDataDocument();
                        xmldoc1.XmlResolver = null;
                        XmlNodeList lidXMlList1;
                        int i1;

                        System.IO.FileStream fsAutoChek1;
                        fsAutoChek1 = new System.IO.FileStream(xmllocAutoExport, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                        xmldoc1.Load(fsAutoChek1);
                        lidXMlList1 = xmldoc1.GetElementsByTagName("UpdateBaudRate");
                        for (i1 = 0; i1 <= (lidXMlList1.Count - 1); i1++)
                            lidXMlList1[i1].ChildNodes.Item(0).InnerText = "False";

                        fsAutoChek1.Close();
                        xmldoc1.Save(xmllocAutoExport);
                    }
                    catch (Exception ex)
                    {

                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Clears the page only when the deleted network is the one shown. m_unitNetwork becomes
        /// empty and the Connected subscription is dropped, so no later connect event rebuilds a
        /// page for it.
        /// </summary>
        void OnDeleteNetwork(object sender, NamedEventArgs baseValue)
        {
            string netName;

            netName = baseValue.Value("Name", "");
            if (m_unitNetwork == netName)
            {
                m_unitNetwork = "";
                if (m_ConnectedHandler != null)
                {
                    Syncronized.UnSubscribe(m_ConnectedHandler);
                    m_ConnectedHandler = null;
                }
                NetworkInfo_webBrowser.Document.Body.InnerHtml = "";
            }
        }

        /// <summary>
        /// Marks the template ready and runs a build that was requested earlier; m_RefreshPage is
        /// cleared afterwards, so the other ready event does not build again.
        /// </summary>
        private void Parameter_WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            m_PageFinished = true;
            if (m_RefreshPage)
            {
                this.BuildPage();
                m_RefreshPage = false;
            }
        }

        /// <summary>
        /// Identical to the DocumentCompleted handler; whichever of the two events arrives first
        /// flushes the pending build.
        /// </summary>
        private void Parameter_WebBrowser_DocumentTitleChanged(object sender, EventArgs e)
        {
            m_PageFinished = true;
            if (m_RefreshPage)
            {
                this.BuildPage();
                m_RefreshPage = false;
            }
        }

        /// <summary>
        /// Rebuilds so the status row shows the new connection state of the current network.
        /// </summary>
        void OnConnectedNetwork(object sender, NamedEventArgs baseValue)
        {
            this.BuildPage();
        }

        /// <summary>
        /// Acts only while the browser is visible and the control sits in a form, so a hidden
        /// instance ignores the shared menu event. The page title is set before a dialog opens, and
        /// menu items not listed below do nothing.
        /// </summary>
        void OnMmiMenu(object sender, NamedEventArgs baseValue)
        {
            if (this.NetworkInfo_webBrowser.Visible && this.ParentForm != null)
            {
                this.NetworkInfo_webBrowser.Document.Title = MMIPlugin.Resources.MMIPlug_in.NI_Title;

                string menuItem;
                menuItem = baseValue.Value("MenuItem", "");
                switch (menuItem)
                {
                    case "show_page_setup_dialog":
                        this.NetworkInfo_webBrowser.ShowPageSetupDialog();
                        break;
                    case "show_print_dialog":
                        this.NetworkInfo_webBrowser.ShowPrintDialog();
                        break;
                    case "show_print_preview_dialog":
                        this.NetworkInfo_webBrowser.ShowPrintPreviewDialog();
                        break;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout with a single browser docked to fill the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.NetworkInfo_webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // NetworkInfo_webBrowser
            // 
            this.NetworkInfo_webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.NetworkInfo_webBrowser.Location = new System.Drawing.Point(0, 0);
            this.NetworkInfo_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.NetworkInfo_webBrowser.Name = "NetworkInfo_webBrowser";
            this.NetworkInfo_webBrowser.Size = new System.Drawing.Size(553, 387);
            this.NetworkInfo_webBrowser.TabIndex = 0;
            // 
            // NetworkInfoControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.NetworkInfo_webBrowser);
            this.Name = "NetworkInfoControl";
            this.Size = new System.Drawing.Size(553, 387);
            this.ResumeLayout(false);
        }
    }
}
