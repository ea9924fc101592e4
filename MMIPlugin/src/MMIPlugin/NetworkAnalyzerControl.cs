/*
 * Shows the units of one selected network as an HTML table inside a hosted WebBrowser. Each row
 * holds the unit's address, name, ID, type, software version, three error counters, response time
 * and last error. Named events arriving through the Syncronized event module fill two per-network
 * stores: m_networkLookup holds unit fields keyed by node address, and m_errorCounterLookup holds
 * counter text for the same addresses. Most handlers then call BuildPage, which regenerates the
 * whole table for m_SelectedNetwork and pops up a message box for each error message not shown
 * before. A periodic timer rewrites only the response-time cells in place, and a 30-second timer
 * started on a Modbus error raises the event that removes that unit's row.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using MMIPlugin.Resources;
using System.Threading;

namespace MMIPlugin
{
    /// <summary>
    /// ComVisible is required because the constructor hands this instance to the WebBrowser as
    /// ObjectForScripting, which only accepts COM-visible objects.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class NetworkAnalyzerControl : UserControl
    {
        /// <summary>
        /// Network currently shown. It is set on every selection, and handlers rebuild the page
        /// only while it is non-empty.
        /// </summary>
        private string m_SelectedNetwork = "";
        /// <summary>
        /// Network for which the Connected handler is subscribed. Comparing a new selection with it
        /// decides whether the page and the subscription must be rebuilt.
        /// </summary>
        private string m_unitNetwork;

        /// <summary>
        /// Event hub for this control: all subscriptions, raised events and timer callbacks go
        /// through it, and its loop is ended on application exit.
        /// </summary>
        private Renrenia.EventModule Syncronized = new Renrenia.EventModule("NetworkAnalyzerControl");
        /// <summary>
        /// Set once the browser reports the document loaded. Until then, writing to Document.Body
        /// is deferred.
        /// </summary>
        private bool m_PageFinished;
        /// <summary>
        /// Records a selection made before the page finished loading, so the first load event
        /// builds the table.
        /// </summary>
        private bool m_RefreshPage;

        /// <summary>
        /// Network name, then node address, then the unit fields "Name", "UnitID", "Type", "SW
        /// Version", "DeviceResponseTime" and "Error". The sorted inner map makes rows appear in
        /// ascending address order.
        /// </summary>
        private Dictionary<string, SortedDictionary<int, Dictionary<string, string>>> m_networkLookup;
        /// <summary>
        /// Network name, then node address, then "ExceptionResponse", "TelegramErrors" and
        /// "ReplyTimeout" as display text. "-" marks a unit in Modbus error, and numbers come from
        /// the error counter events.
        /// </summary>
        private Dictionary<string, Dictionary<int, Dictionary<string, string>>> m_errorCounterLookup;
        /// <summary>
        /// Scratch map built per event. It becomes the stored address map only when the event
        /// introduces a new network.
        /// </summary>
        private SortedDictionary<int, Dictionary<string, string>> m_unitIdLookup;
        /// <summary>
        /// Raw counters from the last Error.Counter event: node address to protocol counter name to
        /// count.
        /// </summary>
        private Dictionary<int, Dictionary<string, int>> m_errorCounter;
        /// <summary>
        /// Scratch unit record. A fresh dictionary is made per event because the stored row is this
        /// very object, and reusing it would overwrite rows already stored.
        /// </summary>
        private Dictionary<string, string> m_UnitInfo;

        /// <summary>
        /// Handle returned by Subscribe for the selected network's Connected event, kept so it can
        /// be unsubscribed when the selection changes or the network is deleted.
        /// </summary>
        private EventHandler m_ConnectedHandler;
        /// <summary>
        /// Callback for the response-time refresh, wrapped by Syncronized.
        /// </summary>
        private TimerCallback m_UpdateRespTime;
        /// <summary>
        /// Response-time refresh timer. It is created stopped and started by the first network
        /// selection.
        /// </summary>
        System.Threading.Timer m_Timer;
        /// <summary>
        /// Error messages seen by BuildPage, as "UnitID : Error", under increasing integer keys. A
        /// message is held once and drives the pop-up logic.
        /// </summary>
        private Dictionary<int, string> m_errorInfo = new Dictionary<int, string>();
        /// <summary>
        /// Wrapped callback shared by every delete timer. The timer state identifies the unit to
        /// remove.
        /// </summary>
        private TimerCallback m_deleteUnit;
        /// <summary>
        /// Most recently created delete timer.
        /// </summary>
        System.Threading.Timer m_deleteUnitTimer;
        /// <summary>
        /// Started delete timers under the state they carry, kept until they fire, so a later
        /// error does not leave an earlier unit's pending delete to the garbage collector.
        /// </summary>
        private Dictionary<ALRATO.NamedEventArgs, System.Threading.Timer> m_deleteUnitTimers = new Dictionary<ALRATO.NamedEventArgs, System.Threading.Timer>();
        /// <summary>
        /// Messages already shown in a message box. Removing one lets BuildPage show it again.
        /// </summary>
        private List<string> m_displayError = new List<string>();
        /// <summary>
        /// Last key used in m_errorInfo. The next message gets errorKey + 1, so keys start at 1.
        /// </summary>
        private int errorKey;
        /// <summary>
        /// Holds the error text of the row BuildPage most recently processed.
        /// </summary>
        private string errMsg = string.Empty;

        private IContainer components;
        private WebBrowser NetworkAnalyzer_webBrowser;

        /// <summary>
        /// Format string that fills the body with a centered message in {0}. It is used when there
        /// is nothing to show for the network.
        /// </summary>
        private const string m_noInfo = "<table border='0' cellpadding='0' cellspacing='0' style='width: 100%; height: 100%'>" +
                                            "<tr><td></td></tr>" +
                                            "<tr><td style='font-size: large; font-family: Verdana' align='center'>{0}</td></tr>" +
                                            "<tr><td></td></tr>" +
                                        "</table>";        

        /// <summary>
        /// Sets up the browser, starts loading the page, and subscribes to the unit, network and
        /// error events. The page only becomes writable after DocumentCompleted.
        /// </summary>
        public NetworkAnalyzerControl()
        {
            InitializeComponent();
            m_networkLookup = new Dictionary<string, SortedDictionary<int, Dictionary<string, string>>>();
            m_errorCounterLookup = new Dictionary<string, Dictionary<int, Dictionary<string, string>>>();
            // Turns off drag-drop, the context menu and shortcuts so the user cannot navigate the
            // embedded page away.
            NetworkAnalyzer_webBrowser.AllowWebBrowserDrop = false;
            NetworkAnalyzer_webBrowser.IsWebBrowserContextMenuEnabled = false;
            NetworkAnalyzer_webBrowser.WebBrowserShortcutsEnabled = false;
            // Exposes this control's public members to page script through window.external.
            NetworkAnalyzer_webBrowser.ObjectForScripting = this;

            //Event that fires when page is finished
            NetworkAnalyzer_webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(Parameter_WebBrowser_DocumentCompleted);
            // Title changes also count as load completion, so whichever browser event arrives
            // first triggers the deferred build.
            NetworkAnalyzer_webBrowser.DocumentTitleChanged += new EventHandler(Parameter_WebBrowser_DocumentTitleChanged);
            //Load the NetworkAnalyzer page
            string selectedPage = string.Format("{0}\\documents\\networkanalyzer.htm", Application.StartupPath);
            m_UpdateRespTime = Syncronized.WrapTimer(OnUpdateRespTime);
            // Period and due time of -1 create the timer disabled. OnSelectNetwork starts it.
            m_Timer = new System.Threading.Timer(m_UpdateRespTime, null, -1, -1);

            // Only the callback is prepared here. OnNewError creates one timer per error event.
            m_deleteUnit = Syncronized.WrapTimer(OnDeleteTimer);

            // Navigation is asynchronous, so the body is not available until the completion
            // handlers run.
            NetworkAnalyzer_webBrowser.Navigate(new Uri(selectedPage));
            

            //Subscribe this class with events
            Syncronized.Subscribe("Navigation", "Select.Network", new ALRATO.NamedEventHandler(OnSelectNetwork));
            Syncronized.Subscribe("Network", "Delete", new ALRATO.NamedEventHandler(OnDeleteNetwork));
            Syncronized.Subscribe("Unit", "New", new ALRATO.NamedEventHandler(OnNewUnit));
            Syncronized.Subscribe("Unit", "Delete", new ALRATO.NamedEventHandler(OnDeleteUnit));
            Syncronized.Subscribe("Unit", "NetworkAnalyzer.Error.New", new ALRATO.NamedEventHandler(OnNewError));
            Syncronized.Subscribe("Unit", "NetworkAnalyzer.Error.Delete", new ALRATO.NamedEventHandler(OnDeleteError));
            Syncronized.Subscribe("Unit", "NetworkAnalyzer.DevRespTime", new ALRATO.NamedEventHandler(OnDeviceResponseTime));
            Syncronized.Subscribe("Network", "Error.Counter", new ALRATO.NamedEventHandler(OnError));

            // Exit handling also goes through the event module wrapper so cleanup runs like the
            // other handlers.
            Application.ApplicationExit += Syncronized.WrapHandler(new EventHandler(Application_ApplicationExit));
        }

        /// <summary>
        /// Stops the refresh timer and every pending delete timer so none fires during shutdown,
        /// then ends the event loop and drops all subscriptions.
        /// </summary>
        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            if (m_Timer != null)
            {
                m_Timer.Dispose();
                m_Timer = null;
            }
            if (m_deleteUnitTimer != null)
            {
                m_deleteUnitTimer.Dispose();
                m_deleteUnitTimer = null;
            }
            // Disposes timers still waiting to delete a unit. Timers that already fired removed
            // themselves in OnDeleteTimer.
            foreach (System.Threading.Timer timer in m_deleteUnitTimers.Values)
            {
                timer.Dispose();
            }
            Syncronized.EndLoop = true;
            Syncronized.UnSubscribe();
        }

        /// <summary>
        /// Handles a network selection. The refresh timer is (re)armed on every call, but the
        /// Connected subscription and the page are rebuilt only when the selected network differs
        /// from the current one.
        /// </summary>
        private void OnSelectNetwork(object sender, ALRATO.NamedEventArgs baseValue)
        {
            // The first response-time refresh comes after 3 seconds and then every 5 seconds.
            m_Timer.Change(3000, 5000);
            string unit = baseValue.Value("Network", "");
            m_SelectedNetwork = unit;

            // Selecting the same network again changes nothing but the timer.
            if (unit != m_unitNetwork)
            {
                if (m_ConnectedHandler != null)
                {
                    // Drops the Connected subscription of the previous network before subscribing
                    // to the new one, so only the shown network can trigger rebuilds.
                    Syncronized.UnSubscribe(m_ConnectedHandler);
                    m_ConnectedHandler = null;
                }
                m_unitNetwork = unit;
                // Connected events are published per network under the category "Network.<name>".
                string unitEvent = string.Format("Network.{0}", m_unitNetwork);
                m_ConnectedHandler = Syncronized.Subscribe(unitEvent, "Connected", new ALRATO.NamedEventHandler(OnConnectedNetwork));

                //Need to check if page is already loaded
                //When popup windows is called first time, browser has not been fully initialized
                //Trick: Do not build webpage until this event occurs: m_PageFinished = true;
                if (m_PageFinished)
                {
                    // Forgets remembered errors of this network so its current errors pop up again
                    // on the freshly built page.
                    RemoveErrorInfo(unit);
                    BuildPage();
                }
                else
                    m_RefreshPage = true;
            }
        }

        /// <summary>
        /// Removes every trace of a deleted network: remembered errors, counters and unit rows. If
        /// it was the shown network, also drops its Connected subscription and shows the
        /// no-information message.
        /// </summary>
        private void OnDeleteNetwork(object sender, ALRATO.NamedEventArgs baseValue)
        {
            string network = baseValue.Value("Name", "");
            RemoveErrorInfo(network);
            m_errorCounterLookup.Remove(network);
            if (m_networkLookup.Count() > 0)
            {
                if (m_networkLookup.ContainsKey(network))
                {
                    m_networkLookup.Remove(network);
                }
            }
            //If unit belongs to selected network, clear webbrowser
            if (m_unitNetwork == network)
            {
                m_unitNetwork = "";
                if (m_ConnectedHandler != null)
                {
                    Syncronized.UnSubscribe(m_ConnectedHandler);
                    m_ConnectedHandler = null;
                }

                NetworkAnalyzer_webBrowser.Document.Body.InnerHtml = string.Format(m_noInfo, MMIPlug_in.NI_NoInfo);
            }
        }

        /// <summary>
        /// Drops remembered errors whose message belongs to the given network, and clears their
        /// shown state so BuildPage can pop them up again. Each message has the form
        /// "UnitID : Error"; a unit without a reported ID is named "address:network" (the network
        /// without its \\.\ prefix, as NetworkHandler names it), so field [1] is compared with that.
        /// </summary>
        private void RemoveErrorInfo(string network)
        {
            // Keys are collected first and removed after the loop, because a Dictionary cannot be
            // changed while it is being enumerated.
            List<int> errorFromNetwork = new List<int>();
            foreach (KeyValuePair<int, string> netaddr in m_errorInfo)
            {
                string[] errInfo = netaddr.Value.Split(':');
                string networkaddr = errInfo[1].Trim();
                // Example: network "\\.\COM3" becomes "COM3", matching message "5:COM3 : timeout",
                // whose field [1] trims to "COM3".
                if (networkaddr == network.Replace(@"\\.\", "").Trim())
                {
                    // Finds the key of the message being visited. Messages are unique in
                    // m_errorInfo, so the first equal value is that entry.
                    foreach (int s in m_errorInfo.Keys.ToList<int>())
                    {
                        if (m_errorInfo[s] == netaddr.Value)
                        {
                            errorFromNetwork.Add(s);
                            // Both branches stop the search. The only difference is whether the
                            // message also has to leave the shown list.
                            if (!m_displayError.Contains(m_errorInfo[s]))
                                break;
                            m_displayError.Remove(m_errorInfo[s]);
                            break;
                        }
                    }
                }
            }
            foreach (int key in errorFromNetwork)
            {
                m_errorInfo.Remove(key);
            }
        }

        /// <summary>
        /// Like the network overload, but removes only messages of one unit. A message matches when
        /// field [0] equals the address as text and field [1] equals the network without its
        /// prefix.
        /// </summary>
        private void RemoveErrorInfo(string network, int networkaddress)
        {
            List<int> errorFromNetwork = new List<int>();
            foreach (KeyValuePair<int, string> netaddr in m_errorInfo)
            {
                string[] errInfo = netaddr.Value.Split(':');
                string networkaddr = errInfo[1].Trim();
                if (networkaddr == network.Replace(@"\\.\", "").Trim())
                {
                    foreach (int s in m_errorInfo.Keys.ToList<int>())
                    {
                        string[] errorInfo = m_errorInfo[s].Split(':');
                        // Example: address 5 on "\\.\COM3" against "5:COM3 : timeout" gives field
                        // [0] "5", equal to "5", and field [1] "COM3", so the message is removed.
                        if (Convert.ToString(errorInfo[0]) == Convert.ToString(networkaddress))
                        {
                            string[] erinfo = m_errorInfo[s].Split(':');
                            string netaddrnet = erinfo[1].Trim();
                            if (netaddrnet == network.Replace(@"\\.\", "").Trim())
                            {
                                errorFromNetwork.Add(s);
                                if (!m_displayError.Contains(m_errorInfo[s]))
                                    break;
                                m_displayError.Remove(m_errorInfo[s]);
                                break;
                            }
                        }
                    }
                }
            }
            // Removal is again deferred until enumeration of m_errorInfo has finished.
            foreach (int key in errorFromNetwork)
            {
                m_errorInfo.Remove(key);
            }
        }

        /// <summary>
        /// Stores a new response time for a known unit only. The value is not written to the page
        /// here; the refresh timer or the next BuildPage shows it.
        /// </summary>
        private void OnDeviceResponseTime(object sender, ALRATO.NamedEventArgs baseValue)
        {
            string network = baseValue.Value("Network", "");
            int address = baseValue.Value("NodeAddress", 0);
            string devRespTime = baseValue.Value("DevRespTime", "");
            if (m_networkLookup.ContainsKey(network))
            {
                if (m_networkLookup[network].ContainsKey(address))
                {
                    m_networkLookup[network][address]["DeviceResponseTime"] = devRespTime;
                }
            }
        }

        /// <summary>
        /// Adds or replaces a unit row from the "Info" string dictionary of a Unit.New event. It
        /// makes sure the unit has counters and rebuilds the page when a network is selected.
        /// </summary>
        private void OnNewUnit(object sender, ALRATO.NamedEventArgs baseValue)
        {
            string network = baseValue.Value("Network", "");
            object defaultValue = null;
            m_UnitInfo = new Dictionary<string, string>();
            m_unitIdLookup = new SortedDictionary<int, Dictionary<string, string>>();
            StringDictionary unitInfo = baseValue.Value("Info", defaultValue) as StringDictionary;

            // A custom name is optional, so an empty name is stored when it is missing.
            if (unitInfo.ContainsKey("CustomName"))
            {
                m_UnitInfo["Name"] = unitInfo["CustomName"];
            }
            else
            {
                m_UnitInfo["Name"] = "";
            }

            m_UnitInfo["UnitID"] = baseValue.Value("UnitID", "");
            m_UnitInfo["Type"] = unitInfo["ProductCode"];
            m_UnitInfo["SW Version"] = unitInfo["MajorMinorRevision"];
            m_UnitInfo["DeviceResponseTime"] = unitInfo["DeviceResponseTime"];
            m_UnitInfo["Error"] = "";

            // The node address is the key of both stores, parsed from text in the unit
            // information.
            int address = Convert.ToInt32(unitInfo["NodeAddress"]);

            if (m_errorCounterLookup.ContainsKey(network))
            {
                if (m_errorCounterLookup[network].ContainsKey(address))
                {
                    if (m_errorCounterLookup[network][address].ContainsKey("ExceptionResponse"))
                    {
                        // A unit coming back after a Modbus error ("-") restarts its counters at
                        // "0". Numeric counts already present are kept.
                        if (m_errorCounterLookup[network][address]["ExceptionResponse"] == "-")
                        {
                            m_errorCounterLookup[network][address]["ExceptionResponse"] = '0'.ToString();
                            m_errorCounterLookup[network][address]["TelegramErrors"] = '0'.ToString();
                            m_errorCounterLookup[network][address]["ReplyTimeout"] = '0'.ToString();
                        }
                    }

                }
                else
                {
                    // A unit new to a known network gets zero counters so BuildPage finds all
                    // three entries for its row.
                    m_errorCounterLookup[network].Add(address, new Dictionary<string, string>());
                    m_errorCounterLookup[network][address].Add("ExceptionResponse", '0'.ToString());
                    m_errorCounterLookup[network][address].Add("TelegramErrors", '0'.ToString());
                    m_errorCounterLookup[network][address].Add("ReplyTimeout", '0'.ToString());
                }
            }
            else
            {
                // For a network seen for the first time, the new inner map is empty, so the unit
                // always gets fresh zero counters here.
                m_errorCounterLookup.Add(network, new Dictionary<int, Dictionary<string, string>>());
                if (m_errorCounterLookup[network].ContainsKey(address))
                {
                    m_errorCounterLookup[network][address]["ExceptionResponse"] = '0'.ToString();
                    m_errorCounterLookup[network][address]["TelegramErrors"] = '0'.ToString();
                    m_errorCounterLookup[network][address]["ReplyTimeout"] = '0'.ToString();
                }
                else
                {
                    m_errorCounterLookup[network].Add(address, new Dictionary<string, string>());
                    m_errorCounterLookup[network][address].Add("ExceptionResponse", '0'.ToString());
                    m_errorCounterLookup[network][address].Add("TelegramErrors", '0'.ToString());
                    m_errorCounterLookup[network][address].Add("ReplyTimeout", '0'.ToString());
                }
            }

            if (m_networkLookup.ContainsKey(network))
            {
                // An existing row at this address is replaced by the new record.
                if (m_networkLookup[network].ContainsKey(address))
                {
                    m_networkLookup[network].Remove(address);
                    m_networkLookup[network][address] = m_UnitInfo;
                }
                else
                {
                    m_networkLookup[network][address] = m_UnitInfo;
                }
            }
                //Create a new N/W and set its unit info
            else
            {
                // A new network gets the fresh address map, holding just this unit.
                m_unitIdLookup[address] = m_UnitInfo;
                m_networkLookup[network] = m_unitIdLookup;
            }
            if (!string.IsNullOrEmpty(m_SelectedNetwork))
            {
                BuildPage();
            }
        }

        /// <summary>
        /// Removes a unit row and its remembered errors. The rebuild runs only while any network is
        /// stored.
        /// </summary>
        private void OnDeleteUnit(object sender, ALRATO.NamedEventArgs baseValue)
        {
            int address = baseValue.Value("NodeAddress", 0);
            string network = baseValue.Value("Network", "");
            RemoveErrorInfo(network, address);
            if (m_networkLookup.Count() > 0)
            {
                if (m_networkLookup.ContainsKey(network) && m_networkLookup[network].ContainsKey(address))
                {
                    m_networkLookup[network].Remove(address);
                }
                if (!string.IsNullOrEmpty(m_SelectedNetwork))
                {
                    BuildPage();
                }
            }
        }

        /// <summary>
        /// Handles an error report for a unit. It stores the unit's fields, including the error
        /// text, from the "UnitInformation" dictionary and updates its counters. For Modbus errors
        /// it schedules the unit's removal after 30 seconds. BuildPage then highlights the row and
        /// pops up the message.
        /// </summary>
        private void OnNewError(object sender, ALRATO.NamedEventArgs baseValue)
        {
            string network = baseValue.Value("Network", "");
            string modbusError = baseValue.Value("ModbusError","");
            object defaultValue = null;
            m_UnitInfo = new Dictionary<string, string>();
            m_unitIdLookup = new SortedDictionary<int, Dictionary<string, string>>();
            StringDictionary unitInfo = baseValue.Value("UnitInformation", defaultValue) as StringDictionary;

            if (unitInfo.ContainsKey("Name"))
            {
                m_UnitInfo["Name"] = unitInfo["Name"];
            }
            else
            {
                m_UnitInfo["Name"] = "";
            }

            m_UnitInfo["UnitID"] = unitInfo["UnitID"];
            m_UnitInfo["Type"] = unitInfo["Type"];
            m_UnitInfo["SW Version"] = unitInfo["SW Version"];
            m_UnitInfo["DeviceResponseTime"] = unitInfo["DeviceResponseTime"];
            m_UnitInfo["Error"] = unitInfo["Error"];

            // The address is read from the lower-case "address" entry of this event's unit
            // information.
            int address = Convert.ToInt32(unitInfo["address"]);

            // This event args object is both the timer state and the key under which the timer is
            // kept, so OnDeleteTimer can find and dispose its own timer.
            ALRATO.NamedEventArgs valueSet1 = new ALRATO.NamedEventArgs("Network", network, "NodeAddress", address);
            // The timer is created disabled. Only the Modbus branch below starts it.
            m_deleteUnitTimer = new System.Threading.Timer(m_deleteUnit, valueSet1, -1, -1);

            // The flag is compared as the exact text "true".
            if (modbusError == "true")
            {
                if (m_errorCounterLookup.ContainsKey(network))
                {
                    if (m_errorCounterLookup[network].ContainsKey(address))
                    {
                        // "-" replaces the counters while the unit is in Modbus error. BuildPage
                        // shows this text in the three counter columns.
                        m_errorCounterLookup[network][address]["ExceptionResponse"] = "-";
                        m_errorCounterLookup[network][address]["TelegramErrors"] = "-";
                        m_errorCounterLookup[network][address]["ReplyTimeout"] = "-";

                    }
                    else
                    {
                        m_errorCounterLookup[network].Add(address, new Dictionary<string, string>());
                        m_errorCounterLookup[network][address].Add("ExceptionResponse", "-");
                        m_errorCounterLookup[network][address].Add("TelegramErrors", "-");
                        m_errorCounterLookup[network][address].Add("ReplyTimeout", "-");
                    }
                }
                else
                {
                    m_errorCounterLookup.Add(network, new Dictionary<int, Dictionary<string, string>>());
                    if (m_errorCounterLookup[network].ContainsKey(address))
                    {
                        m_errorCounterLookup[network][address]["ExceptionResponse"] = "-";
                        m_errorCounterLookup[network][address]["TelegramErrors"] = "-";
                        m_errorCounterLookup[network][address]["ReplyTimeout"] = "-";
                    }
                    else
                    {
                        m_errorCounterLookup[network].Add(address, new Dictionary<string, string>());
                        m_errorCounterLookup[network][address].Add("ExceptionResponse", "-");
                        m_errorCounterLookup[network][address].Add("TelegramErrors", "-");
                        m_errorCounterLookup[network][address].Add("ReplyTimeout", "-");
                    }
                }
                // One-shot after 30 seconds, because a period of -1 disables repetition.
                m_deleteUnitTimer.Change(30000, -1);
                m_deleteUnitTimers.Add(valueSet1, m_deleteUnitTimer);
            }
            else
            {
                if (m_errorCounterLookup.ContainsKey(network))
                {
                    if (m_errorCounterLookup[network].ContainsKey(address))
                    {
                        if (m_errorCounterLookup[network][address].ContainsKey("ExceptionResponse"))
                        {
                            // A non-Modbus error clears the "-" marker back to "0", as OnNewUnit
                            // does, but leaves real counts alone.
                            if (m_errorCounterLookup[network][address]["ExceptionResponse"] == "-")
                            {
                                m_errorCounterLookup[network][address]["ExceptionResponse"] = '0'.ToString();
                                m_errorCounterLookup[network][address]["TelegramErrors"] = '0'.ToString();
                                m_errorCounterLookup[network][address]["ReplyTimeout"] = '0'.ToString();
                            }
                        }

                    }
                    else
                    {
                        m_errorCounterLookup[network].Add(address, new Dictionary<string, string>());
                        m_errorCounterLookup[network][address].Add("ExceptionResponse", '0'.ToString());
                        m_errorCounterLookup[network][address].Add("TelegramErrors", '0'.ToString());
                        m_errorCounterLookup[network][address].Add("ReplyTimeout", '0'.ToString());
                    }
                }
                else
                {
                    m_errorCounterLookup.Add(network, new Dictionary<int, Dictionary<string, string>>());
                    if (m_errorCounterLookup[network].ContainsKey(address))
                    {
                        m_errorCounterLookup[network][address]["ExceptionResponse"] = '0'.ToString();
                        m_errorCounterLookup[network][address]["TelegramErrors"] = '0'.ToString();
                        m_errorCounterLookup[network][address]["ReplyTimeout"] = '0'.ToString();
                    }
                    else
                    {
                        m_errorCounterLookup[network].Add(address, new Dictionary<string, string>());
                        m_errorCounterLookup[network][address].Add("ExceptionResponse", '0'.ToString());
                        m_errorCounterLookup[network][address].Add("TelegramErrors", '0'.ToString());
                        m_errorCounterLookup[network][address].Add("ReplyTimeout", '0'.ToString());
                    }
                }
            }

            // The stored record carries the error text, which selects the highlighted row styles
            // in BuildPage.
            if (m_networkLookup.ContainsKey(network))
            {
                if (m_networkLookup[network].ContainsKey(address))
                {
                    m_networkLookup[network].Remove(address);
                    m_networkLookup[network][address] = m_UnitInfo;
                }
                else
                {
                    m_networkLookup[network][address] = m_UnitInfo;
                }
            }
                //Create a new N/W and set its unit info
            else
            {
                m_unitIdLookup[address] = m_UnitInfo;
                m_networkLookup[network] = m_unitIdLookup;
            }
            if (!string.IsNullOrEmpty(m_SelectedNetwork))
            {
                BuildPage();
            }
        }

        /// <summary>
        /// Runs when a unit's 30-second delay ends. It disposes and forgets its own timer, then
        /// raises the error-delete event with the same network and address. OnDeleteError handles
        /// that event and removes the row.
        /// </summary>
        private void OnDeleteTimer(object args)
        {
            ALRATO.NamedEventArgs valueSet = (ALRATO.NamedEventArgs)args;
            m_deleteUnitTimers[valueSet].Dispose();
            m_deleteUnitTimers.Remove(valueSet);
            Syncronized.Event("Unit", "NetworkAnalyzer.Error.Delete").Raise(this, valueSet);
        }

        /// <summary>
        /// Removes a unit row and its remembered errors after an error is cleared, including the
        /// delete raised by OnDeleteTimer. It then rebuilds the page if a network is selected.
        /// </summary>
        private void OnDeleteError(object sender, ALRATO.NamedEventArgs baseValue)
        {
            int address = baseValue.Value("NodeAddress", 0);
            string network = baseValue.Value("Network", "");
            RemoveErrorInfo(network, address);
            if (m_networkLookup.ContainsKey(network) && m_networkLookup[network].ContainsKey(address))
            {
                m_networkLookup[network].Remove(address);
            }
            if (!string.IsNullOrEmpty(m_SelectedNetwork))
            {
                BuildPage();
            }
        }

        /// <summary>
        /// Takes the raw protocol counters of a network from an Error.Counter event and turns them
        /// into the three displayed counters.
        /// </summary>
        private void OnError(object sender, ALRATO.NamedEventArgs baseValue)
        {
            string network = baseValue.Value("Network", "");
            object defaultValue = null;
            m_errorCounter = new Dictionary<int, Dictionary<string, int>>();

            m_errorCounter = baseValue.Value("ErrorCounter", defaultValue) as Dictionary<int, Dictionary<string, int>>;

            if (m_errorCounterLookup.ContainsKey(network))
            {
                CalculateErrorCounters(m_errorCounter, network);
            }
            else
            {
                // CalculateErrorCounters indexes m_errorCounterLookup[Network] directly, so the
                // network entry must exist before the call.
                m_errorCounterLookup.Add(network, new Dictionary<int, Dictionary<string, string>>());
                CalculateErrorCounters(m_errorCounter, network);
            }
            if (!string.IsNullOrEmpty(m_SelectedNetwork))
            {
                BuildPage();
            }
        }

        /// <summary>
        /// Rebuilds the page when the shown network reports a connection, because this handler is
        /// only subscribed for m_unitNetwork.
        /// </summary>
        private void OnConnectedNetwork(object sender, ALRATO.NamedEventArgs baseValue)
        {
            if (!string.IsNullOrEmpty(m_SelectedNetwork))
            {
                BuildPage();
            }

        }

        /// <summary>
        /// Timer callback that rewrites only the response-time cells. Each cell is found by the id
        /// that BuildPage gives it, which is the node address.
        /// </summary>
        private void OnUpdateRespTime(object state)
        {
            if (m_networkLookup.ContainsKey(m_SelectedNetwork))
            {
                SortedDictionary<int, Dictionary<string, string>>.Enumerator n = m_networkLookup[m_SelectedNetwork].GetEnumerator();
                while (n.MoveNext())
                {
                    if (m_networkLookup[m_SelectedNetwork].ContainsKey(n.Current.Key))
                    {
                        // The value is HTML-encoded before it is inserted as markup.
                        NetworkAnalyzer_webBrowser.Document.GetElementById((n.Current.Key).ToString()).InnerHtml = WebUtility.HtmlEncode(m_networkLookup[m_SelectedNetwork][n.Current.Key]["DeviceResponseTime"]);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the page ready and runs a build that OnSelectNetwork deferred. Clearing
        /// m_RefreshPage keeps the title-change handler from building a second time.
        /// </summary>
        private void Parameter_WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            m_PageFinished = true;

            if (m_RefreshPage)
            {
                if (!string.IsNullOrEmpty(m_SelectedNetwork))
                {
                    BuildPage();
                }
                m_RefreshPage = false;
            }
        }

        /// <summary>
        /// Same as the completion handler, for whichever of the two browser events arrives first.
        /// </summary>
        private void Parameter_WebBrowser_DocumentTitleChanged(object sender, EventArgs e)
        {
            m_PageFinished = true;

            if (m_RefreshPage)
            {
                if (!string.IsNullOrEmpty(m_SelectedNetwork))
                {
                    BuildPage();
                }
                m_RefreshPage = false;
            }
        }

        /// <summary>
        /// Folds each address's protocol counters into three display values. Reply timeouts are
        /// copied from one counter, telegram errors sum the checksum, frame and invalid-reply
        /// counters, and exception responses sum the five exception counters. Example: checksum 2,
        /// frame 1, reply timeout 4, exception response 1 and illegal function 2 give
        /// TelegramErrors "3", ReplyTimeout "4" and ExceptionResponse "3".
        /// </summary>
        private void CalculateErrorCounters(Dictionary<int, Dictionary<string, int>> errorCounter, string Network)
        {
            int exceptionResponseCounter = 0;
            int telegramErrorCounter = 0;
            int replyTimeOutCounter = 0;
            Dictionary<int, Dictionary<string, int>>.Enumerator n = errorCounter.GetEnumerator();
            while (n.MoveNext())
            {
                // Counter names that are missing are skipped, so they count as zero.
                if(m_errorCounter[n.Current.Key].ContainsKey("protocol_reply_timeout_error"))
                {
                    KeyValuePair<int, Dictionary<string, int>> current = n.Current;
                    // Assigned rather than added, as only one counter feeds ReplyTimeout.
                    replyTimeOutCounter = current.Value["protocol_reply_timeout_error"];
                }
                if (m_errorCounter[n.Current.Key].ContainsKey("protocol_packet_checksum_error"))
                {
                    telegramErrorCounter = telegramErrorCounter + m_errorCounter[n.Current.Key]["protocol_packet_checksum_error"];
                }
                if (m_errorCounter[n.Current.Key].ContainsKey("protocol_packet_frame_error"))
                {
                    telegramErrorCounter = telegramErrorCounter + m_errorCounter[n.Current.Key]["protocol_packet_frame_error"];
                }
                if (m_errorCounter[n.Current.Key].ContainsKey("protocol_invalid_reply_error"))
                {
                    telegramErrorCounter = telegramErrorCounter + m_errorCounter[n.Current.Key]["protocol_invalid_reply_error"];
                }
                if(m_errorCounter[n.Current.Key].ContainsKey("protocol_reply_exception_response"))
                {
                    exceptionResponseCounter = exceptionResponseCounter + m_errorCounter[n.Current.Key]["protocol_reply_exception_response"];
                }
                if(m_errorCounter[n.Current.Key].ContainsKey("protocol_illegal_function_response"))
                {
                    exceptionResponseCounter = exceptionResponseCounter + m_errorCounter[n.Current.Key]["protocol_illegal_function_response"];
                }
                if(m_errorCounter[n.Current.Key].ContainsKey("protocol_illegal_value_response"))
                {
                    exceptionResponseCounter = exceptionResponseCounter + m_errorCounter[n.Current.Key]["protocol_illegal_value_response"];
                }
                if(m_errorCounter[n.Current.Key].ContainsKey("protocol_illegal_data_address"))
                {
                    exceptionResponseCounter = exceptionResponseCounter + m_errorCounter[n.Current.Key]["protocol_illegal_data_address"];
                }
                if(m_errorCounter[n.Current.Key].ContainsKey("protocol_slave_failure_response"))
                {
                    exceptionResponseCounter = exceptionResponseCounter + m_errorCounter[n.Current.Key]["protocol_slave_failure_response"];
                }
                // Overwrites the counters of a known address. This also replaces a "-" marker set
                // by a Modbus error.
                if (m_errorCounterLookup[Network].ContainsKey(n.Current.Key))
                {
                    m_errorCounterLookup[Network][n.Current.Key]["ExceptionResponse"] = exceptionResponseCounter.ToString();
                    m_errorCounterLookup[Network][n.Current.Key]["TelegramErrors"] = telegramErrorCounter.ToString();
                    m_errorCounterLookup[Network][n.Current.Key]["ReplyTimeout"] = replyTimeOutCounter.ToString();
                }
                else
                {
                    m_errorCounterLookup[Network].Add(n.Current.Key, new Dictionary<string, string>());
                    m_errorCounterLookup[Network][n.Current.Key].Add("ExceptionResponse", exceptionResponseCounter.ToString());
                    m_errorCounterLookup[Network][n.Current.Key].Add("TelegramErrors", telegramErrorCounter.ToString());
                    m_errorCounterLookup[Network][n.Current.Key].Add("ReplyTimeout", replyTimeOutCounter.ToString());
                }
                // Reset so the next address starts its sums at zero.
                exceptionResponseCounter = 0;
                telegramErrorCounter = 0;
                replyTimeOutCounter = 0;
            }
        }

        /// <summary>
        /// Regenerates the whole body for m_SelectedNetwork, one row per stored unit in ascending
        /// address order, or shows the no-information message when nothing is stored. Each row's
        /// error is remembered as "UnitID : Error", and every remembered message not yet shown pops
        /// up in a message box.
        /// </summary>
        private void BuildPage()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string styleClass = "";
            // One-based row counter for the row styles: odd rows use tableCol0, or tableCol2 when
            // the unit has an error; even rows use tableCol1, or tableCol3.
            int cols = 1;

            if (m_networkLookup.ContainsKey(m_SelectedNetwork))
            {
                stringBuilder.AppendFormat("<table class='tableClass' cellpadding='0' cellspacing='0' style='width: 890px;'><thead><tr><th style='width:50px'>{0}</th>", MMIPlugin.Resources.MMIPlug_in.NA_Address);
                stringBuilder.AppendFormat("<th style='width:150px'>{0}</th>", MMIPlugin.Resources.MMIPlug_in.NA_Name);
                stringBuilder.AppendFormat("<th style='width:100px'>{0}</th>", MMIPlugin.Resources.MMIPlug_in.NA_UnitID);
                stringBuilder.AppendFormat("<th style='width:60px'>{0}</th>", MMIPlugin.Resources.MMIPlug_in.NA_Type);
                stringBuilder.AppendFormat("<th style='width:50px'>{0}</th>", MMIPlugin.Resources.MMIPlug_in.NA_SWVersion);
                stringBuilder.AppendFormat("<th style='width:50px'>{0}</th>", MMIPlugin.Resources.MMIPlug_in.NA_ReplyTimeout);
                stringBuilder.AppendFormat("<th style='width:50px'>{0}</th> ", MMIPlugin.Resources.MMIPlug_in.NA_TelegramError);
                stringBuilder.AppendFormat("<th style='width:50px'>{0}</th>", MMIPlugin.Resources.MMIPlug_in.NA_ExceptionResponse);
                stringBuilder.AppendFormat("<th style='width:80px'>{0}</th>", MMIPlugin.Resources.MMIPlug_in.NA_DeviceResponseTime);
                stringBuilder.AppendFormat("<th style='width:250px'>{0}</th>", MMIPlugin.Resources.MMIPlug_in.NA_ErrorMessage);
                stringBuilder.AppendFormat("</tr></thead>");


                SortedDictionary<int, Dictionary<string, string>>.Enumerator n = m_networkLookup[m_SelectedNetwork].GetEnumerator();
                
                
                while (n.MoveNext())
                {
                    
                    // Example: the first row without an error gets tableCol0, and a second row
                    // with an error gets tableCol3.
                    if (cols % 2 == 1)
                    {
                        KeyValuePair<int, Dictionary<string,string>> current = n.Current;
                        if (!String.IsNullOrEmpty(current.Value["Error"]))
                        {
                            styleClass = "tableCol2";
                        }
                        else
                        {
                            styleClass = "tableCol0";
                        }
                    }
                    else
                    {
                        KeyValuePair<int, Dictionary<string, string>> current = n.Current;
                        if (!String.IsNullOrEmpty(current.Value["Error"]))
                        {
                            styleClass = "tableCol3";
                        }
                        else
                        {
                            styleClass = "tableCol1";
                        }
                    }
                    stringBuilder.AppendFormat("<tr><td class='{0}' width='50px'>{1}</td>", styleClass, n.Current.Key);
                    stringBuilder.AppendFormat("<td class='{0}' width='150px'>{1}</td>", styleClass, WebUtility.HtmlEncode(n.Current.Value["Name"]));
                    stringBuilder.AppendFormat("<td class='{0}' width='100px'>{1}</td>", styleClass, WebUtility.HtmlEncode(n.Current.Value["UnitID"]));
                    stringBuilder.AppendFormat("<td class='{0}' width='60px'>{1}</td>", styleClass, WebUtility.HtmlEncode(n.Current.Value["Type"]));
                    stringBuilder.AppendFormat("<td class='{0}' width='50px'>{1}</td>", styleClass, WebUtility.HtmlEncode(n.Current.Value["SW Version"]));
                    // Counter cells come from the selected network's counter store when it exists,
                    // otherwise they show "0".
                    if (m_errorCounterLookup.ContainsKey(m_SelectedNetwork))
                    {
                        stringBuilder.AppendFormat("<td class='{0}' width='50px'>{1}</td>", styleClass, WebUtility.HtmlEncode(m_errorCounterLookup[m_SelectedNetwork][n.Current.Key]["ReplyTimeout"]));
                        stringBuilder.AppendFormat("<td class='{0}' width='50px'>{1}</td>", styleClass, WebUtility.HtmlEncode(m_errorCounterLookup[m_SelectedNetwork][n.Current.Key]["TelegramErrors"]));
                        stringBuilder.AppendFormat("<td class='{0}' width='50px'>{1}</td>", styleClass, WebUtility.HtmlEncode(m_errorCounterLookup[m_SelectedNetwork][n.Current.Key]["ExceptionResponse"]));

                    }
                    else
                    {
                        stringBuilder.AppendFormat("<td class='{0}' width='50px'>{1}</td>", styleClass, "0");
                        stringBuilder.AppendFormat("<td class='{0}' width='50px'>{1}</td>", styleClass, "0");
                        stringBuilder.AppendFormat("<td class='{0}' width='50px'>{1}</td>", styleClass, "0");
                    }
                    // The cell id is the node address, so OnUpdateRespTime can later update just
                    // this cell.
                    stringBuilder.AppendFormat("<td class='{0}' width='80px' id='" + n.Current.Key + "'>{1}</td>", styleClass, WebUtility.HtmlEncode(n.Current.Value["DeviceResponseTime"]));
                    stringBuilder.AppendFormat("<td class='{0}' width='250px'>{1}</td>", styleClass, WebUtility.HtmlEncode(n.Current.Value["Error"]));
                    stringBuilder.AppendFormat("</tr>");
                    errMsg = n.Current.Value["Error"];
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        errMsg = n.Current.Value["UnitID"] + " : " + errMsg;

                        // The same message reappears on every rebuild, so it is only added once. A
                        // new message gets the next key.
                        if (!m_errorInfo.ContainsValue(errMsg))
                        {
                            m_errorInfo.Add(errorKey + 1, errMsg);
                            errorKey++;
                        }
                        else
                        {
                            errMsg = string.Empty;
                        }
                    }
                    cols++;
                }
                stringBuilder.AppendFormat("</table>");
                // Replacing the body recreates every cell, including the ids the refresh timer
                // looks up.
                NetworkAnalyzer_webBrowser.Document.Body.InnerHtml = stringBuilder.ToString();
            }
            else
                NetworkAnalyzer_webBrowser.Document.Body.InnerHtml = string.Format(m_noInfo, MMIPlugin.Resources.MMIPlug_in.NI_NoInfo);

            // Works on a copy of the values. Each message is marked shown before its modal box
            // appears, so later rebuilds skip it.
            foreach (string errorMsg in m_errorInfo.Values.ToList<string>())
            {
                if (!m_displayError.Contains(errorMsg))
                {
                    m_displayError.Add(errorMsg);
                    MessageBox.Show(this, errorMsg, "Tool4Cool", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Pauses the calling thread one second between successive error boxes.
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Designer dispose pattern: frees the components container when disposing, then the base
        /// control.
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
        /// Designer layout: a single WebBrowser docked to fill the control, with no margin.
        /// </summary>
        private void InitializeComponent()
        {
            this.NetworkAnalyzer_webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // NetworkAnalyzer_webBrowser
            // 
            this.NetworkAnalyzer_webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.NetworkAnalyzer_webBrowser.Location = new System.Drawing.Point(0, 0);
            this.NetworkAnalyzer_webBrowser.Margin = new System.Windows.Forms.Padding(0);
            this.NetworkAnalyzer_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.NetworkAnalyzer_webBrowser.Name = "NetworkAnalyzer_webBrowser";
            this.NetworkAnalyzer_webBrowser.Size = new System.Drawing.Size(553, 387);
            this.NetworkAnalyzer_webBrowser.TabIndex = 0;
            // 
            // NetworkAnalyzerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.NetworkAnalyzer_webBrowser);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "NetworkAnalyzerControl";
            this.Size = new System.Drawing.Size(553, 387);
            this.ResumeLayout(false);
        }
    }
}
