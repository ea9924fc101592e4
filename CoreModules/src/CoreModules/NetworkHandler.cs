/*
 * Manages every unit on one field-bus network. InitInstance loads a protocol driver chosen from
 * the system configuration, and three timers drive discovery and supervision.
 * OnNetworkRefreshHandler restarts a scan at the first node address. After that,
 * OnNetworkRefreshIntervalHandler and OnNetworkRefreshConnectedHandler hand control to each other
 * one second apart: each interval step probes one unregistered address, and each connected check
 * re-identifies one registered unit whose contact has gone stale. Refresh identifies units, and
 * NewUnit registers them once a product key and parameter definition file exist. Parameter
 * requests arrive as named events; protocol errors pass through HandleModbusErrors, and a small
 * XML auto-check file on disk tracks automatic-connection state.
 */
#region Using directives
using Renrenia;
using ALRATO;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Globalization;
using System.IO;
using Tools;
using System.Xml;
#endregion

namespace CoreModules
{
    #region NetworkHandler Class
    /// <summary>
    /// The instances of the NetworkHandler class handle all communication with
    /// physical devices (Units) on one network. The driver for the protocol
    /// configured for the network is loaded when the instance is initialized.
    /// 
    /// By a periodic call of [OnNetworkRefreshHandler]
    /// the instance will scan through all addresses in the network and new units are registered.
    /// </summary>
    public class NetworkHandler : EventModule
    {
        /// <summary>
        /// Event path prefix of this network, "Network." followed by the network name; every
        /// network-scoped subscription and several raised events use it.
        /// </summary>
        private string m_UnitNetworkPath;
        /// <summary>
        /// Network name as passed to the constructor; it is also the key for reading the protocol
        /// setting and for requesting the driver from the factory.
        /// </summary>
        private string m_NetworkName;

        /// <summary>
        /// The name of the protocol
        /// </summary>
        private string m_protocolName;
        
        /// <summary>
        /// Driver for the configured protocol, obtained from the factory in InitInstance. It is
        /// replaced when a scan ends with no registered units, and it is dropped in ExitInstance.
        /// </summary>
        private IProtocol m_Protocol;

        /// <summary>
        /// Lookup map from the id of a unit to its node address in the network.
        /// </summary>
        private SortedList<string, int> m_unitAddressLookup;

        /// <summary>
        /// Registered units keyed by node address; the reverse of m_unitAddressLookup. The scan
        /// skips every address present here, and NewUnit, Refresh and OnDeleteUnit keep both maps
        /// in step.
        /// </summary>
        private Dictionary<int, NetworkInfo> m_unitIdLookup;

        /// <summary>
        /// Scratch dictionary rebuilt for each network analyzer entry (address, name, id, type,
        /// version, response time, error text) before it is stored in m_unitIdLookup2B and raised.
        /// </summary>
        private StringDictionary m_unitInfo;
        /// <summary>
        /// Receives the previous analyzer entry through TryGetValue in the analyzer updates; it
        /// holds null after a lookup that finds nothing.
        /// </summary>
        private StringDictionary m_unitInfo2B;
        /// <summary>
        /// Network analyzer entries keyed by node address, one per address that has reported a
        /// problem or status. Refresh removes an entry when the address stops answering and the
        /// network is not marked with an error.
        /// </summary>
        private Dictionary<int, StringDictionary> m_unitIdLookup2B;

        /// <summary>
        /// Entries of the form "&lt;network&gt;_&lt;unit id&gt;", appended in NewUnit each time a
        /// unit is announced.
        /// </summary>
        private List<string> addedNtwrkAuto = new List<string>();

        /// <summary>
        /// Modbus Error handling.
        /// Error counters per node address, keyed by the error id.
        /// </summary>
        private Dictionary<int, Dictionary<string, int>> m_errorCounter;

        /// <summary>
        /// Product keys of the known unit types.
        /// </summary>
        private ProductKeys m_productKeys;

        private int bdIndex;

        private List<string> bdr = new List<string>();

        /// <summary>
        /// Node address of the device currently being refreshed.
        /// Type int.
        /// </summary>
        private int m_refreshUnit;

        /// <summary>
        /// Network refresh rate in seconds, as given by the protocol.
        /// </summary>
        private int m_refreshRate = 900;

        /// <summary>
        /// Boolean value returned by the underlying protocol. If true, the network is scanned periodically.
        /// </summary>
        private bool m_refreshActive = true;

        /// <summary>
        /// Address of the last unit we poll during refresh. The value is returned by the protocol.
        /// </summary>
        private int m_lastUnit = 255;

        /// <summary>
        /// Address of first unit we are polling during refresh. Retrieved from the protocol.
        /// </summary>
        private int m_firstUnit = 1;

        /// <summary>
        /// Round-robin index into the values of m_unitAddressLookup; each connected check advances
        /// it by one and wraps it to zero at the end.
        /// </summary>
        private int m_refreshConnectedUnits;

        #region Connection refresh
        /// <summary>
        /// Indicate how many seconds there must be between each call to [OnNetworkRefreshConnectedHandler].
        /// </summary>
        private int m_connectionRefreshRate;

        /// <summary>
        /// Reference to a callback method which is called with regular intervals, as defined in [ConnectionRefreshRate].
        /// This in turn makes sure the connections to the the units with an outdated status is updated.
        /// </summary>
        private TimerCallback m_NetworkRefreshConnectedHandler;

        /// <summary>
        /// Timer controlling [MNetworkRefreshConnectedHandler].
        /// </summary>
        private Timer m_NetworkRefreshConnectedTimer;

        #endregion

        #region Network polling
        /// <summary>
        /// Reference to a callback method, which handles regular (automatic) polling for units on the network, 
        /// and queues shorter, secondary refresh intervals.
        /// </summary>
        /// <see cref="Renrenia/EventModule/WrapTimer"/>
        private TimerCallback m_NetworkRefreshHandler;

        /// <summary>
        /// Reference to a callback method, that controls the individual intervalls, when the drivers polls 
        /// individual units as part of a refresh cycle.
        /// </summary>
        /// <see cref="Renrenia/EventModule/WrapTimer"/>
        private TimerCallback m_NetworkRefreshIntervalHandler;

        /// <summary>
        /// Triggers refresh polling of the avaiable units on the bus for their current status.
        /// The timer is controlled by [OnNetworkRefreshHandler].
        /// </summary>
        private Timer m_NetworkRefreshTimer;

        /// <summary>
        /// Triggers the polling, after the intial [OnNetworkRefreshHandler]-call, of available units on the bus for their current status.
        /// </summary>
        private Timer m_NetworkRefreshIntervalTimer;
        #endregion

        /// <summary>
        /// Maps a product type id to the base name of its parameter definition file; ".enc" is
        /// appended wherever a file name is built.
        /// </summary>
        private ParameterFileNames m_ParameterFileNames;

        /// <summary>
        /// An internal flag suppressing communication error logging. It is reset when a unit identifies itself successfully.
        /// </summary>
        private bool m_errorLogOff;

        /// <summary>
        /// Flag controlling the state of the driver, if its suspended, i.e. the application switches to standby mode.
        /// </summary>
        private bool m_suspended;

        /// <summary>
        /// An internal flag telling whether the autoparameterization algorythm is running.
        /// </summary>
        private Boolean m_IsAPRunning;

        //Auto Query 

        string AutoConnectStatus = "False";

        #region INIT

        /// <summary>
        /// Only sets up the lookups and names; the protocol, subscriptions and timers are set up
        /// later, in InitInstance.
        /// </summary>
        public NetworkHandler(string NetworkName)
            : base(5000, 5000, true)
        {
            m_errorCounter = new Dictionary<int, Dictionary<string, int>>();
            m_unitAddressLookup = new SortedList<string, int>();
            m_unitIdLookup = new Dictionary<int, NetworkInfo>();
            m_unitIdLookup2B = new Dictionary<int, StringDictionary>();

            // For example, a network named COM3 gets the event path "Network.COM3".
            m_NetworkName = NetworkName;

            m_UnitNetworkPath = string.Format("Network.{0}", NetworkName);
        }

        /// <summary>
        /// Initiating the NetworkHandler Instance subscribes to the events of the network
        /// and loads the driver for the configured protocol.
        /// </summary>
        protected override void InitInstance()
        {
            // Applies en-US rules to culture-sensitive formatting and parsing done on the thread
            // that runs InitInstance.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US", false);

            // Requests addressed to this network: parameter reads, file upload and download,
            // writes, termination, single-unit refresh, address refresh and rescan.
            Subscribe(m_UnitNetworkPath, "Request.Parameter.Value", new NamedEventHandler(OnRequestParameterValue));
            Subscribe(m_UnitNetworkPath, "Request.Parameter.File", new NamedEventHandler(OnRequestParameterFile));
            Subscribe(m_UnitNetworkPath, "Download.Parameter.File", new NamedEventHandler(OnWriteParameterFile));
            Subscribe(m_UnitNetworkPath, "SetValue", new NamedEventHandler(OnSetParameterValue));
            Subscribe(m_UnitNetworkPath, "Terminate", new NamedEventHandler(OnTerminate));
            Subscribe(m_UnitNetworkPath, "RefreshNode", new NamedEventHandler(OnRefresh));
            Subscribe(m_UnitNetworkPath, "RefreshAddress", new NamedEventHandler(OnRefreshAddress));
            Subscribe(m_UnitNetworkPath, "Rescan", new NamedEventHandler(OnRescan));

            // A changed product key list or changed parameter data triggers a full rescan, so
            // units rejected earlier for a missing key or file get another try.
            Subscribe("ProductKey", "List", new NamedEventHandler(OnRescan));
            Subscribe("Parameter", "Update", new NamedEventHandler(OnRescan));

            // Lets other modules query the network and protocol name; see
            // OnNetworkConfigurationSubscriber.
            SubscribeChange(m_UnitNetworkPath, "Configuration", new NamedEventHandler(OnNetworkConfigurationSubscriber));
            Subscribe(m_UnitNetworkPath, "Configuration.Change", new NamedEventHandler(OnNetworkChange));
            // Unit.Delete and Unit.New are also raised by this instance. The Delete handler is
            // what removes a unit from both lookups, and the New handler only logs.
            Subscribe("Unit", "Delete", new NamedEventHandler(OnDeleteUnit));
            Subscribe("Unit", "New", new NamedEventHandler(OnNewUnit));

            // Suspend and resume of the host switch the network off and on through
            // OnPowerModeChanged.
            Subscribe("SystemEvent", "PowerModeChanged", new NamedEventHandler(OnPowerModeChanged));

            m_ParameterFileNames = FactoryRegistry.GetObject("ParameterFileNames") as ParameterFileNames;
            m_productKeys = FactoryRegistry.GetObject("ProductKeys") as ProductKeys;



            SystemConfiguration sysconfig = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;

            // The protocol falls back to "Modbus/RTU" when the network has no COM_Protocol
            // element.
            m_protocolName = sysconfig.GetElement(m_NetworkName, "COM_Protocol", "Modbus/RTU");
            // Every later access to m_Protocol relies on the cast here returning a driver; the
            // factory is given the network and protocol names.
            m_Protocol = FactoryRegistry.GetObject("NetworkDriver", new object[] { m_NetworkName, m_protocolName }) as IProtocol;

            // The scan range comes from the driver; the next step ensures that m_lastUnit is never
            // below m_firstUnit.
            m_lastUnit = m_Protocol.LastNode;
            m_firstUnit = m_Protocol.FirstNode;

            // For example, FirstNode 1 and LastNode 247 give a range of 1 to 247, while FirstNode
            // 10 and LastNode 5 collapse the range to the single address 10.
            if (m_firstUnit < m_Protocol.LastNode)
            {
                m_lastUnit = m_Protocol.LastNode;
            }
            else
            {
                m_lastUnit = m_firstUnit;
            }
            // Saving refresh parameters. 
            m_refreshActive = m_Protocol.RefreshNetwork;
            // The refresh rate is in seconds; it is multiplied by 1000 wherever a timer is set.
            m_refreshRate = m_Protocol.RefreshRate;
            m_connectionRefreshRate = m_Protocol.ConnectionRefreshRate;

            // Setup timer for refreshing the Units on the Network.
            {
                // The callbacks pass through WrapTimer before being handed to System.Threading
                // timers.
                m_NetworkRefreshHandler = WrapTimer(OnNetworkRefreshHandler);
                // All three timers are created stopped, with an infinite due time and period;
                // Start enables them.
                m_NetworkRefreshTimer = new Timer(m_NetworkRefreshHandler, null, Timeout.Infinite, Timeout.Infinite);

            }
            {
                m_NetworkRefreshIntervalHandler = WrapTimer(OnNetworkRefreshIntervalHandler);
                m_NetworkRefreshIntervalTimer = new Timer(m_NetworkRefreshIntervalHandler, null, Timeout.Infinite, Timeout.Infinite);

            }
            {
                m_NetworkRefreshConnectedHandler = WrapTimer(OnNetworkRefreshConnectedHandler);
                m_NetworkRefreshConnectedTimer = new Timer(m_NetworkRefreshConnectedHandler, null, Timeout.Infinite, Timeout.Infinite);

            }
        }

        /// <summary>
        /// Releases the timers and closes the driver in reverse of InitInstance; each null check
        /// lets this run after OnTerminate has already disposed the timers.
        /// </summary>
        protected override void ExitInstance()
        {
            if (m_NetworkRefreshTimer != null)
            {
                m_NetworkRefreshTimer.Dispose();
                m_NetworkRefreshTimer = null;
            }
            if (m_NetworkRefreshIntervalTimer != null)
            {
                m_NetworkRefreshIntervalTimer.Dispose();
                m_NetworkRefreshIntervalTimer = null;
            }
            if (m_NetworkRefreshConnectedTimer != null)
            {
                m_NetworkRefreshConnectedTimer.Dispose();
                m_NetworkRefreshConnectedTimer = null;
            }
            if (m_Protocol != null)
            {
                if (m_Protocol.IsOpen())
                {
                    m_Protocol.Close();
                }
                m_Protocol = null;
            }

            // Requests the driver again with an empty protocol name, as the scan also does before
            // it builds a fresh driver.
            FactoryRegistry.GetObject("NetworkDriver", new object[] { m_NetworkName, "" });

            base.ExitInstance();
        }

        /// <summary>
        /// Timer periods use milliseconds, so each rate in seconds is multiplied by 1000.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // Ensure that a refresh of the network only occurs once within 2 x the number of nodes.
            if (m_refreshActive)
            {
                // A scan costs about two seconds per address, because each interval step and the
                // connected check after it are one second apart. The period is therefore raised to
                // at least twice the address count. With addresses 1 to 247 and a rate of 300, the
                // period becomes 494 seconds; with a rate of 900 it stays 900.
                int checkedRefreshRate = m_refreshRate < ((m_lastUnit - m_firstUnit + 1) * 2)
                                       ? (m_lastUnit - m_firstUnit + 1) * 2
                                       : m_refreshRate;

                // Start refreshing the Units on the Network immediately, at a rate defined in the configuration file.
                this.m_NetworkRefreshTimer.Change(0, (checkedRefreshRate) * 1000);
                // The first connected check comes 30 seconds after start. For example, a
                // connection refresh rate of 10 gives a period of 11 seconds, although the handler
                // reschedules itself as a one-shot timer.
                this.m_NetworkRefreshConnectedTimer.Change(30 * 1000, (m_connectionRefreshRate * 1000) + 1000);
            }
            else
            {
                // With network scanning off, only the connected checks run, at the plain
                // connection refresh rate.
                this.m_NetworkRefreshConnectedTimer.Change(m_connectionRefreshRate * 1000, (m_connectionRefreshRate * 1000));
            }
        }
        #endregion

        #region Subscribers

        /// <summary>
        /// [m_NetworkRefreshConnectedHandler] calls this method with regular intervals, as defined in [m_ConnectionRefreshRate].
        /// Makes sure the connections to the the units with an outdated status is updated.
        /// </summary>
        private void OnNetworkRefreshConnectedHandler(object state)
        {
            // Reloads AutoConnectStatus from the auto-check file on every tick, so a change to
            // that file takes effect without a restart.
            getAutoConnectStatus();
            // Each tick checks at most one registered unit, taking the registered units in turn.
            if (m_unitAddressLookup.Count > 0)
            {
                // Wraps the index when it reached the end or when units were removed meanwhile;
                // with three units, index 3 becomes 0.
                if (m_refreshConnectedUnits >= m_unitAddressLookup.Count)
                {
                    m_refreshConnectedUnits = 0;
                }

                // SortedList values are ordered by their unit-id keys, so the rotation follows
                // unit-id order, not address order.
                IList<int> nodes = m_unitAddressLookup.Values;
                int node = nodes[m_refreshConnectedUnits++];

                NetworkInfo info;

                // Ensure that connection to the unit hasnt timed out, by sending a message if it has.
                if (m_unitIdLookup.TryGetValue(node, out info) == true && info.IsAlive(2) == false)
                {
                        Refresh(node); 
                }
            }

            // While a scan is still short of m_lastUnit, either because refresh is active or
            // because the auto-check file says "true" (in any letter case), the next scan step
            // runs one second later. The interval handler then schedules this handler again, so
            // the two alternate.
            if (m_refreshActive == true && m_refreshUnit <= m_lastUnit)
            {
                // Continue the refresh of the units on the network after one second, so communication with the bus has time to occur properly.
                m_NetworkRefreshIntervalTimer.Change(1000, -1);
            }
            else if (AutoConnectStatus.ToUpper() == "TRUE" && m_refreshUnit <= m_lastUnit)
                m_NetworkRefreshIntervalTimer.Change(1000, -1);
            
            else
            {
                // With no scan pending, this handler becomes a one-shot that re-arms itself every
                // connection refresh rate.
                m_NetworkRefreshConnectedTimer.Change(m_connectionRefreshRate * 1000, -1);
            }
        }


        /// <summary>
        /// Sets AutoConnectStatus to the text of the first child of the AutoConnectNetwork elements
        /// in the auto-check file; with several such elements, the last one wins.
        /// </summary>
        public void getAutoConnectStatus()
        {
            try
            {
                XmlDataDocument xmldoc = new XmlDataDocument();
                // Without a resolver, the document load does not fetch external resources.
                xmldoc.XmlResolver = null;
                XmlNodeList baudRateList;

                int counter = 0;


                // The file is opened for reading with ReadWrite sharing, so it can be read while
                // other methods here have it open for writing.
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);

                xmldoc.Load(fs);
                baudRateList = xmldoc.GetElementsByTagName("AutoConnectNetwork");

                counter = 0;
                // Any failure, such as a missing file or an element without children, is swallowed
                // and leaves the previous AutoConnectStatus, which starts as "False".
                while (counter <= baudRateList.Count - 1)
                {
                    AutoConnectStatus = baudRateList[counter].ChildNodes.Item(0).InnerText;
                    counter++;

                }
                fs.Close();
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Performs one scan step and, when the last address has been passed, sets up the timers
        /// for the next full scan.
        /// </summary>
        private void OnNetworkRefreshIntervalHandler(object state)
        {
           
            getAutoConnectStatus();
        
          
            // Making sure that we are not using any node currently connected.
            while (m_unitIdLookup.ContainsKey(m_refreshUnit))
            {
                m_refreshUnit++;
            }
            
            // The address advances only if the driver is open after Refresh; when opening failed,
            // the same address is probed again on the next step.
            if (m_refreshUnit <= m_lastUnit)
            {
                // General refresh method
                this.Refresh(m_refreshUnit);
                // When the protocol has been opened, increment the current device count by one in preparation for next device.
                if (m_Protocol.IsOpen() == true)
                    m_refreshUnit++;

                // Hands control back to the connected check one second later, which in turn
                // schedules the next step.
                m_NetworkRefreshConnectedTimer.Change(1000, -1);
            }

            // This can be true straight after the step above, so the final probe and the
            // end-of-scan handling happen in the same call.
            if (m_refreshUnit > m_lastUnit)
            {

                // A scan that found no units closes the network and releases the driver through an
                // empty protocol name, then requests a fresh driver for the configured protocol.
                if (m_unitAddressLookup.Count == 0)
                {
                    this.CloseNetwork();
                    FactoryRegistry.GetObject("NetworkDriver", new object[] { m_NetworkName, "" });
                    this.m_Protocol = FactoryRegistry.GetObject("NetworkDriver", new object[] { m_NetworkName, m_protocolName }) as IProtocol;
                }

                // The same lower bound of two seconds per address as in Start.
                int checkedRefreshRate = m_refreshRate < ((m_lastUnit - m_firstUnit + 1) * 2)
                           ? (m_lastUnit - m_firstUnit + 1) * 2
                           : m_refreshRate;

                // The next full scan starts after one whole period, not immediately.
                this.m_NetworkRefreshTimer.Change(checkedRefreshRate * 1000, checkedRefreshRate * 1000);
                // The connected checks go back to their own fixed rate until the next scan starts.
                this.m_NetworkRefreshConnectedTimer.Change(m_connectionRefreshRate * 1000, m_connectionRefreshRate * 1000);
            }
        }

        /// <summary>
        /// Subscriber to [m_NetworkRefreshHandler].
        /// Resets [m_refreshUnit], used to position the scan across units on the bus to the first address. 
        /// Call the general OnNetworkRefreshIntervalHandler to start the poll, and set up the automatic refresh timers.
        /// </summary>
        /// <see cref="EventModule/WrapTimer"/>
        private void OnNetworkRefreshHandler(object state)
        {
            // Stop all timers
            m_NetworkRefreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
            // Both periodic timers are stopped so that nothing starts a second scan while this one
            // runs; the interval handler restarts them at the end of the scan.
            m_NetworkRefreshConnectedTimer.Change(Timeout.Infinite, Timeout.Infinite);

            //Start refresh from first node
            this.m_refreshUnit = this.m_firstUnit;
            // The first step runs right away on the calling thread, not on the interval timer.
            OnNetworkRefreshIntervalHandler(this);
        }

       

        /// <summary>
        /// Used when a unit should be refreshed.
        /// Marks the unit as closed, announces its deletion and triggers a refresh of its address.
        /// </summary>
        private void RefreshUnit(int unitAddress)
        {
            // Only a registered unit that is still open is handled, so repeated calls for the same
            // address announce a deletion once.
            NetworkInfo unitInfo;

            if (m_unitIdLookup.TryGetValue(unitAddress, out unitInfo) == true && unitInfo.IsClosed == false)
            {
                unitInfo.IsClosed = true;

                NamedEventArgs item = new NamedEventArgs("UnitID", unitInfo.UnitId,
                                   "Type", unitInfo.UnitType,
                                   "Network", m_NetworkName,
                                   "NodeAddress", unitAddress);

                // This instance's own Unit.Delete subscription removes the unit from both lookups.
                // The RefreshAddress event that follows leads to Refresh for the same address,
                // which identifies the unit again.
                Event("Unit", "Delete").Raise(this, item);
                // Trigger refresh of unit info for the current device.
                Event(m_UnitNetworkPath, "RefreshAddress").Raise(this, new NamedEventArgs("Address", unitAddress));
            }
        }

        /// <summary>
        /// Updates the error counter for a given unit and error.
        /// </summary>
        /// <param name="unitAddress">Address of the unit to update the error counter for.</param>
        /// <param name="ex">Exception thrown by the unit.</param>
        private void UpdateErrorCounters(int unitAddress, ProtocolException ex)
        {
            // Counts each error id per node address, creating the inner map on the first error
            // seen for an address.
            Dictionary<string, int> errors;
            int errorCount;

            // For example, the first "protocol_reply_timeout_error" at address 3 gives {3: {that
            // id: 1}}, and a second one raises the count to 2.
            if (m_errorCounter.TryGetValue(unitAddress, out errors) == false)
            {
                errors = new Dictionary<string, int>();
                m_errorCounter[unitAddress] = errors;
                errorCount = 1;
            }
            else if (errors.TryGetValue(ex.ErrorID, out errorCount))
            {
                errorCount++;
            }
            else
            {
                errorCount = 1;
            }
            errors[ex.ErrorID] = errorCount;
        }

        /// <summary>
        /// Sets a flag which indicates if Autoparameterization is running.
        /// </summary>
        /// <param name="isRunning">Flag for the current AP state [true==started, false==nostarted] </param>
        public void SetAutoParametizingStatus(Boolean isRunning)
        {
            this.m_IsAPRunning = isRunning;
        }

        /// <summary>
        /// Gets a flag which indicates if Autoparameterization is running.
        /// </summary>
        /// <returns>Flag for the current AP state [true==started, false==nostarted] </returns>
        public Boolean GetAutoParametizingStatus()
        {
            return this.m_IsAPRunning ;
        }

        
        /// <summary>
        /// Close the network when a serious problem occurs with the driver.
        /// </summary>
        private void CloseNetwork()
        {
            // Every open registered unit is announced as deleted and marked closed. The lookups
            // themselves are emptied by the Unit.Delete subscription, not here.
            foreach (NetworkInfo networkIdInfo in m_unitIdLookup.Values)
            {
                // If the unit is closed already, no need to delete it again.
                if (networkIdInfo.IsClosed == false)
                {
                    // The node address is found again through the unit id, so each open unit is
                    // expected to have its unit id in m_unitAddressLookup.
                    string nodeString = m_unitAddressLookup[networkIdInfo.UnitId].ToString();

                    NamedEventArgs item = new NamedEventArgs("UnitID", networkIdInfo.UnitId,
                                       "Type", networkIdInfo.UnitType,
                                       "Network", m_NetworkName,
                                       "NodeAddress", nodeString);

                    Event("Unit", "Delete").Raise(this, item);
                    networkIdInfo.IsClosed = true;
                }
            }
           
            // Restart the refresh from the first node shortly.
            if (m_refreshActive == true)
            {
                // With scanning on, a new scan starts from the first address three seconds later,
                // and then at the usual period.
                m_refreshUnit = m_firstUnit;
                int checkedRefreshRate = m_refreshRate < ((m_lastUnit - m_firstUnit + 1) * 2)
                                        ? (m_lastUnit - m_firstUnit + 1) * 2
                                        : m_refreshRate;
                this.m_NetworkRefreshTimer.Change(3000, checkedRefreshRate * 1000);

            }
            // Closes the driver after the units are closed. The next OpenProtocol reopens it and
            // raises Connected true.
            m_Protocol.Close();
            // Communication errors are not logged until a unit identifies itself again in
            // GetUnitIdentification, so a dead port does not flood the log.
            m_errorLogOff = true;

        }

        /// <summary>
        /// Raises the same status both as a general Network.Connected event and on this network's
        /// own path.
        /// </summary>
        private void SendNedworkConnectedStatus(bool status)
        {
            NamedEventArgs item = new NamedEventArgs("Network", m_NetworkName,
                               "Status", status);

            Event("Network", "Connected").Raise(this, item);
            Event(m_UnitNetworkPath, "Connected").Raise(this, item);

        }


        /// <summary>
        /// Central handling of Modbus Exceptions which defines what needs
        /// to be done.
        /// </summary>
        private void HandleModbusErrors(int unitAddress, string unitID, string type, ProtocolException ex, string errorText)
        {
            // The counts are updated and published, as the whole per-address map, before any
            // recovery action.
            UpdateErrorCounters(unitAddress, ex);
            NamedEventArgs item = new NamedEventArgs("Network", m_NetworkName,
                               "ErrorCounter", m_errorCounter);
            Event("Network", "Error.Counter").Raise(this, item);

            // If the errorlog is off, (as it will be if another process has already discovered that the opening of the 
            // network didnt succeed)  then log the message with errorText being set in the modul raising exception.
            NetworkInfo unitInformation;
            // Logs only while error logging is on, and only for a registered unit that is still
            // open; errors for unknown addresses are counted but not logged.
            if (m_errorLogOff == false  && m_unitIdLookup.TryGetValue(unitAddress, out unitInformation) == true && unitInformation.IsClosed == false)
            {
                // The format receives the unit id as {0} and the error id as {1}; callers may pass
                // a format that uses just one of them.
                if (string.IsNullOrEmpty(errorText))
                {
                    errorText = "Communication with unit {0} did result in an error: {1}";
                }
                this.Log("CommunicationError", string.Format(errorText, unitID, ex.ErrorID));
            }

            // Error ids not listed below are only counted and, if allowed, logged; they do not
            // close anything.
            switch (ex.ErrorID)
            {
                // Port and connection failures close the entire network, because every unit on it
                // is unreachable.
                case "tcp_port_io_err":
                case "serial_port_io_err":
                case "serial_no_port":
                case "tcp_connection_closed_error":
                    // Fatal problem in the driver
                    CloseNetwork();
                    break;
                case "tcp_connect_error":
                    // The attempt to connect to the Port has timed out for example
                    CloseNetwork();
                    break;
                // Only the one unit is closed; its RefreshAddress event then identifies it again.
                case "protocol_illegal_data_address":
                    // The device indicated an invalid address.
                    // Close the device.
                    RefreshUnit(unitAddress);
                    break;
                // After a timeout the unit is closed and the port is reopened to reset the link;
                // if the reopen fails, the whole network is closed.
                case "protocol_send_timeout_error":
                case "protocol_reply_timeout_error":
                case "gateway_target_device_failed_to_respond":
                    try
                    {
                        RefreshUnit(unitAddress);
                        m_Protocol.Close();
                        m_Protocol.Open();
                    }
                    catch
                    {
                        this.CloseNetwork();
                    }
                    break;
                // Another process holds the port, so error logging is turned off until a unit
                // identifies itself again.
                case "serial_port_already_open":
                    m_errorLogOff = true;
                    break;
            }

            // Whatever the error was, a driver that is no longer open is reported as offline.
            if (m_Protocol.IsOpen() == false)
            {
                //Display Net in Offline State
                SendNedworkConnectedStatus(false);
            }
        }

        /// <summary>
        /// Open new connection if it is not already open
        /// </summary>
        private void OpenProtocol()
        {
            // While the host is suspended nothing is opened; callers then go on with a closed
            // driver and receive whatever errors it reports.
            if (m_suspended == true)
            {
                return;
            }

            // Open may throw a ProtocolException, which passes to the caller. On success the scan
            // position returns to the first address.
            if (m_Protocol.IsOpen() == false)
            {
                m_Protocol.Open();
                m_refreshUnit = m_firstUnit;
                //Display Net in Online State
                SendNedworkConnectedStatus(true);
            }
        }

        /// <summary>
        /// Returns the unit id used as key in m_unitAddressLookup, and gives out the raw
        /// identification values that GetDeviceInfo later merges.
        /// </summary>
        private string GetUnitIdentification(int address, out StringDictionary unitInfo)
        {
            string unitid = null;

            try
            {
                // The response time reported with the identification is passed on to the network
                // analyzer.
                unitInfo = m_Protocol.GetUnitIdentification(address);
                NamedEventArgs item = new NamedEventArgs("Network", m_NetworkName,
                                    "NodeAddress", address,
                                    "DevRespTime", unitInfo["DeviceResponseTime"]);

                Event("Unit", "NetworkAnalyzer.DevRespTime").Raise(this, item);
                // A successful identification turns error logging back on after CloseNetwork or a
                // busy port turned it off.
                m_errorLogOff = false;
            }
            catch (ProtocolException ex)
            {
                // The device on the address exists, but it does not respond well to further inquiry beyond the mandatory messages. Set the unitinfo so that we can continue from here without further problems.
                if (ex.ErrorID == "protocol_illegal_value_response")
                {
                    // With an empty dictionary the steps below fall back to a node-based id, and
                    // the unit is still registered.
                    unitInfo = new StringDictionary();
                }
                else
                {
                    // Any other protocol error reaches the caller, where Refresh turns it into
                    // network or analyzer handling.
                    throw ex;
                }
            }

            // An id containing any character that is invalid in file names is discarded and
            // replaced by the node-based id below.
            if (unitInfo.ContainsKey("unitid"))
            {
                unitid = unitInfo["unitid"];
                if (string.IsNullOrEmpty(unitid) == false)
                {
                    // Ids containing characters that are invalid in file names are not used.
                    char[] InvalidChars = Path.GetInvalidFileNameChars();
                    foreach (char invalid in InvalidChars)
                    {
                        if (unitid.Contains(invalid.ToString()))
                        {
                            unitid = null;
                            break;
                        }
                    }
                }
            }

            // For example, address 5 on network "\\.\COM3" gets the id "5:COM3", because the
            // device prefix is removed from the network name.
            if (string.IsNullOrEmpty(unitid))
            {
                // The unit has an unknown Id. Just use the node number
                unitid = string.Format("{0}:{1}", address, m_NetworkName.Replace(@"\\.\", ""));
                // The "unitunknown" marker lets GetDeviceInfo flag the unit as unknown, and
                // NewUnit then displays it as "Node<address>".
                unitInfo["unitid"] = unitid;
                unitInfo["unitunknown"] = "true";
            }
            return unitid;
        }

        /// <summary>
        /// Builds the NetworkInfo that NewUnit registers; on bad type data it records an analyzer
        /// entry and throws.
        /// </summary>
        private NetworkInfo GetDeviceInfo(int address, StringDictionary unit)
        {
            string typeId = null;
            string revInfo = "0";
            string imageName;
            string uaInfo = "";
            string modelName = "";
            string subTypeInfo = "";

            bool unknown = true;

            // The type identification is read as a second request; the identification values are
            // then copied over it, so a key present in both takes the identification value.
            var device = m_Protocol.GetTypeIdentification(address);
            unknown = unit.ContainsKey("unitunknown");
            string unitid = unit["unitid"];

            foreach (string key in unit.Keys)
            {
                device[key] = unit[key];
            }

            // Revision "0" is used when the device reports none.
            if (string.IsNullOrEmpty(device["MajorMinorRevision"]) == false)
                revInfo = device["MajorMinorRevision"];

            // The model name and the user application name carry the prefixes "M" and "A" so that
            // they stay apart in the type id.
            if (string.IsNullOrEmpty(device["UserApplicationName"]) == false)
                uaInfo = "A" + device["UserApplicationName"];
            if (string.IsNullOrEmpty(device["ModelName"]) == false)
                modelName = "M" + device["ModelName"];
            if (string.IsNullOrEmpty(device["SubType"]) == false)
                subTypeInfo = device["SubType"];

            if (string.IsNullOrEmpty(device["ProductCode"]) == false)
            {

                // For example, ProductCode "P1", revision "2.3", model "X" and no application name
                // give "P1V2.3MX"; the subtype is appended later.
                typeId = string.Format("{0}V{1}{2}{3}", device["ProductCode"], revInfo, modelName, uaInfo);

                // Test if the string is ok
                char[] InvalidChars = Path.GetInvalidFileNameChars();
                // The type id is later used to build file names, so any character invalid in file
                // names rejects the device.
                foreach (char invalid in InvalidChars)
                {
                    if (typeId.Contains(invalid.ToString()))
                    {
                        string errortext = string.Format("Invalid type identifier: {0}", typeId);
                        this.Log("Error", errortext);

                        // The analyzer entry records the rejection under the node address,
                        // replacing any earlier entry, before the exception is thrown.
                        this.m_unitInfo = new StringDictionary();
                        this.m_unitInfo2B = new StringDictionary();

                        this.m_unitInfo["address"] = address.ToString();
                        this.m_unitInfo["Name"] = device["CustomName"];
                        this.m_unitInfo["UnitID"] = unitid;
                        this.m_unitInfo["Type"] = device["ProductCode"];
                        this.m_unitInfo["SW Version"] = device["MajorMinorRevision"];
                        this.m_unitInfo["DeviceResponseTime"] = device["DeviceResponseTime"];
                        this.m_unitInfo["Error"] = Resources.Coremodule.NA_InvalidTypeidentifierUnitError;

                        if (!this.m_unitIdLookup2B.TryGetValue(address, out this.m_unitInfo2B))
                        {
                            this.m_unitIdLookup2B[address] = this.m_unitInfo;
                        }
                        else
                        {
                            this.m_unitIdLookup2B[address] = this.m_unitInfo;
                        }

                        NamedEventArgs item = new NamedEventArgs("Network", this.m_NetworkName,
                                           "UnitInformation", this.m_unitInfo);

                        Event("Unit", "NetworkAnalyzer.Error.New").Raise(this, item);

                        // A plain Exception, not a ProtocolException, so the protocol error
                        // handlers in Refresh do not handle it.
                        throw new Exception(errortext);
                    }
                }
            }
            else
            {
                // A device that reports no ProductCode is rejected in the same way, with the unit
                // id in the message.
                string errortext = string.Format("Unit returns no type identifier: {0}", unitid);
                this.Log("Error", errortext);

                this.m_unitInfo = new StringDictionary();
                this.m_unitInfo2B = new StringDictionary();

                this.m_unitInfo["address"] = address.ToString();
                this.m_unitInfo["Name"] = device["CustomName"];
                this.m_unitInfo["UnitID"] = unitid;
                this.m_unitInfo["Type"] = device["ProductCode"];
                this.m_unitInfo["SW Version"] = device["MajorMinorRevision"];
                this.m_unitInfo["DeviceResponseTime"] = device["DeviceResponseTime"];
                this.m_unitInfo["Error"] = Resources.Coremodule.NA_InvalidTypeidentifierUnitError;

                if (!this.m_unitIdLookup2B.TryGetValue(address, out this.m_unitInfo2B))
                {
                    this.m_unitIdLookup2B[address] = this.m_unitInfo;
                }
                else
                {
                    this.m_unitIdLookup2B[address] = this.m_unitInfo;
                }

                NamedEventArgs item = new NamedEventArgs("Network", this.m_NetworkName,
                                   "UnitInformation", this.m_unitInfo);

                Event("Unit", "NetworkAnalyzer.Error.New").Raise(this, item);

                throw new Exception(errortext);
            }

            // The image name is taken before the subtype is appended; without a product name it is
            // the bare type id.
            if (string.IsNullOrEmpty(device["ProductName"]) == false)
            {
                imageName = string.Format("{0} v. {1}", device["ProductName"], revInfo);
            }
            else
            {
                imageName = typeId;
            }
            // The subtype is appended and spaces are replaced with underscores only now, so
            // "P1V2.3MX" with subtype "B 1" gives "P1V2.3MXB_1".
            typeId += subTypeInfo;
            typeId = typeId.Replace(' ', '_');

            return new NetworkInfo(unitid, typeId, imageName, unknown, device);
        }

        /// <summary>
        /// Registers a unit only when its type has a valid product key and a parameter definition
        /// file can be found or uploaded. Otherwise the problem is reported through the analyzer,
        /// and the unit stays unregistered.
        /// </summary>
        private void NewUnit(int address, NetworkInfo unitInfo)
        {
            // The product key is looked up by the full type id built in GetDeviceInfo.
            string productKey = m_productKeys.Lookup(unitInfo.UnitType);
            if (string.IsNullOrEmpty(productKey) == false)
            {
                ProductKey pk = new ProductKey(productKey);
                // Invalid keys are handled in the else branch; only a valid key leads to
                // registration.
                if (pk.Valid)
                {
                    // Registration comes before the file check because OnRequestParameterFile
                    // finds the unit through these lookups.
                    m_unitIdLookup[address] = unitInfo;
                    m_unitAddressLookup[unitInfo.UnitId] = address;

                    // The file name is derived from the product type id that the key computes from
                    // the unit type, plus ".enc".
                    string fileName = string.Format("{0}.enc", m_ParameterFileNames.Lookup(pk.ProductTypeID(unitInfo.UnitType)));
                    if (File.Exists(fileName) == false)
                    {
                        NamedEventArgs aeo = new NamedEventArgs("UnitID", unitInfo.UnitId,
                                          "Type", unitInfo.UnitType,
                                          "Destination", fileName);

                        // A missing definition file is uploaded from the unit synchronously, by
                        // calling the upload handler directly instead of raising an event.
                        this.OnRequestParameterFile(this, aeo);
                        // If the upload did not produce the file, the registration is undone and
                        // the method returns without Unit.New and without clearing the tried baud
                        // rates.
                        if (File.Exists(fileName) == false)
                        {
                            Log("Error", String.Format("An attempt to request a Parameter Definition file from unit {0} type {1} failed.", unitInfo.UnitId, unitInfo.UnitType));
                            m_unitIdLookup.Remove(address);
                            m_unitAddressLookup.Remove(unitInfo.UnitId);
                            return;
                        }
                    }

                    NamedEventArgs item = new NamedEventArgs("UnitID", unitInfo.UnitId,
                                       "Type", unitInfo.UnitType,
                                       "Network", m_NetworkName,
                                       "ProductName", unitInfo.ProductName,
                                       "Info", unitInfo.UnitInfo);

                    // The display name depends on the kind of id: for example "Node7" for a
                    // node-based id, "Pump-7" for custom name "Pump" at address 7, or "<unit
                    // id>-7".
                    if (unitInfo.Unknown)
                    {
                        item.Add("Display", string.Format("Node{0}", address.ToString()));
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(unitInfo.UnitInfo["CustomName"]) == false)
                        {
                            item.Add("Display", string.Format("{0}-{1}", unitInfo.UnitInfo["CustomName"], address.ToString()));
                        }
                        else
                        {
                            item.Add("Display", string.Format("{0}-{1}", unitInfo.UnitInfo["unitid"], address.ToString()));
                        }
                    }

                    addedNtwrkAuto.Add(m_NetworkName + "_" + unitInfo.UnitId);
                    Event("Unit", "New").Raise(this, item);
                }
                else
                {
                    // A key that is present but invalid leaves the unit unregistered, with an
                    // analyzer entry and a log line.
                    this.m_unitInfo = new StringDictionary();
                    this.m_unitInfo2B = new StringDictionary();

                    this.m_unitInfo["address"] = address.ToString();
                    this.m_unitInfo["Name"] = unitInfo.UnitInfo["CustomName"];
                    this.m_unitInfo["UnitID"] = unitInfo.UnitId;
                    this.m_unitInfo["Type"] = unitInfo.UnitInfo["ProductCode"];
                    this.m_unitInfo["SW Version"] = unitInfo.UnitInfo["MajorMinorRevision"];
                    this.m_unitInfo["DeviceResponseTime"] = unitInfo.UnitInfo["DeviceResponseTime"];
                    this.m_unitInfo["Error"] = Resources.Coremodule.NA_InvalidProductkeyError;

                    if (!this.m_unitIdLookup2B.TryGetValue(address, out this.m_unitInfo2B))
                    {
                        this.m_unitIdLookup2B[address] = this.m_unitInfo;
                    }
                    else
                    {
                        this.m_unitIdLookup2B[address] = this.m_unitInfo;
                    }

                    NamedEventArgs item = new NamedEventArgs("Network", this.m_NetworkName,
                                       "UnitInformation", this.m_unitInfo);

                    Event("Unit", "NetworkAnalyzer.Error.New").Raise(this, item);

                    Log("Error", string.Format("Product Key for type {0} is invalid.", unitInfo.UnitType));
                }
            }
            else
            {
                // With no product key for the type, the unit likewise stays unregistered.
                this.m_unitInfo = new StringDictionary();
                this.m_unitInfo2B = new StringDictionary();

                this.m_unitInfo["address"] = address.ToString();
                this.m_unitInfo["Name"] = unitInfo.UnitInfo["CustomName"];
                this.m_unitInfo["UnitID"] = unitInfo.UnitId;
                this.m_unitInfo["Type"] = unitInfo.UnitInfo["ProductCode"];
                this.m_unitInfo["SW Version"] = unitInfo.UnitInfo["MajorMinorRevision"];
                this.m_unitInfo["DeviceResponseTime"] = unitInfo.UnitInfo["DeviceResponseTime"];
                this.m_unitInfo["Error"] = Resources.Coremodule.NA_ProductkeyMissingError;

                if (!this.m_unitIdLookup2B.TryGetValue(address, out this.m_unitInfo2B))
                {
                    this.m_unitIdLookup2B[address] = this.m_unitInfo;
                }
                else
                {
                    this.m_unitIdLookup2B[address] = this.m_unitInfo;
                }

                NamedEventArgs item = new NamedEventArgs("Network", this.m_NetworkName,
                                   "UnitInformation", this.m_unitInfo);

                Event("Unit", "NetworkAnalyzer.Error.New").Raise(this, item);

                Log("Error", string.Format("Product Key for type {0} not found.", unitInfo.UnitType));

                // Mark the network with an error in the auto check configuration.
                if (!string.IsNullOrEmpty(unitInfo.UnitInfo["ProductCode"]))
                {
                    // Marks this network with "Error" in the auto-check file; this is read back by
                    // readAutoConnectStatus.
                    AddTypeNode(unitInfo.UnitInfo["ProductCode"],m_NetworkName);
                }
            }

            // Runs after every outcome except the failed upload above.
            ClearBaudRate();
        }

        /// <summary>
        /// Empties the first two child values of every TriedBaudRate element in the auto-check file
        /// and saves it.
        /// </summary>
        private static void ClearBaudRate()
        {
            try
            {
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                XmlNodeList baudRateList;
                int counter = 0;
                // Opened for read and write with shared access; the document is saved through its
                // path after this stream is closed.
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                xmldoc.Load(fs);
                baudRateList = xmldoc.GetElementsByTagName("TriedBaudRate");
                counter = 0;
                // An element with fewer than two children throws here; the catch swallows it, so
                // nothing is saved.
                while (counter <= baudRateList.Count - 1)
                {
                    baudRateList[counter].ChildNodes.Item(0).InnerText = "";
                    baudRateList[counter].ChildNodes.Item(1).InnerText = "";
                    counter++;
                }
                fs.Close();
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds an element named "_" plus the network name without backslashes and dots, holding
        /// "Error", to Configuration/AutoConnectNetwork. For example, network "\\.\COM3" gives
        /// "_COM3".
        /// </summary>
        private static void AddTypeNode(string productType, string networkName)
        {
            try
            {
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(fs);
                string ntkNm = networkName.Replace("\\", "");
                ntkNm = ntkNm.Replace(".", "");
                XmlElement unitType = xmldoc.CreateElement("_" + ntkNm);
                unitType.InnerText = "Error";
                // The new element goes before the last child of the AutoConnectNetwork node.
                XmlNode node = xmldoc.SelectSingleNode("Configuration/AutoConnectNetwork");
                XmlNodeList networkList = xmldoc.GetElementsByTagName("_" + ntkNm);
                // An element that already exists for the network is left as it is, so repeated
                // calls add nothing.
                if (networkList.Count <= 0)
                {
                    node.InsertBefore(unitType, node.LastChild);
                }
                fs.Close();
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Removes every element named after the network, without backslashes and dots, plus "_RTU"
        /// from the AutoConnectNetwork node, then saves the file.
        /// </summary>
        private static void RemoveTypeNode(string networkName)
        {
            try
            {
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(fs);
                string ntkNm = networkName.Replace("\\", "");
                ntkNm = ntkNm.Replace(".", "");

                XmlNode node = xmldoc.SelectSingleNode("Configuration/AutoConnectNetwork");
                XmlNodeList networkList = xmldoc.GetElementsByTagName(ntkNm + "_RTU");
                if (networkList.Count > 0)
                {
                    // Each match is emptied and then detached from the AutoConnectNetwork node.
                    for (int i = 0; i <= networkList.Count - 1; i++)
                    {
                        networkList[i].RemoveAll();
                        node.RemoveChild(networkList[i]);
                    }

                }
                fs.Close();
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Refreshes the unit at the given address. A unit not known yet is identified and registered.
        /// </summary>
        /// <param name="address">
        /// Node address of the unit.
        /// </param>
        private void Refresh(int address)
        {
            // Refresh has two paths: a registered address is identified again and checked for a
            // changed unit, while an unknown address is probed and registered.
            NetworkInfo value;
            if (m_unitIdLookup.TryGetValue(address, out value) == true)
            {
                try
                {
                    // Opening here can restart the scan position, because OpenProtocol resets
                    // m_refreshUnit whenever it actually opens the port.
                    this.OpenProtocol();
                    // We have contact with the device already, so we ask for id again AND see if the device has chaged
                    string unitid = GetUnitIdentification(address, out StringDictionary unitInfo);
                    // A different id means another device now answers at this address; the old
                    // registration is removed and the new device is registered.
                    if (value.UnitId != unitid)
                    {
                        // The old unit is removed from both lookups before the new device info is
                        // read, so the address is free for NewUnit.
                        this.m_unitIdLookup.Remove(address);
                        this.m_unitAddressLookup.Remove(value.UnitId);

                        // Let the GetDeviceInfo method find correct info
                        NetworkInfo unit = this.GetDeviceInfo(address, unitInfo);

                        // Raise delete message by setting IsClosed to true. Unit id is new of cause ...
                        if (!value.IsClosed)
                        {
                            // The old unit is announced as deleted only if nothing else closed it
                            // already, so each unit gets a single delete.
                            value.IsClosed = true;
                            var item = new NamedEventArgs("UnitID", value.UnitId,
                                               "Type", value.UnitType,
                                               "Network", this.m_NetworkName,
                                               "NodeAddress", address) ;
                            Event("Unit", "Delete").Raise(this, item);
                        }

                        // NewUnit registers the new device only if its key and definition file
                        // check out.
                        this.NewUnit(address, unit);
                    }
                    else
                    {
                        // Unit is still alive
                        value.Alive();
                    }
                }
                catch (ProtocolException ex)
                {
                    this.HandleModbusErrors(address,
                                            value.UnitId,
                                            value.UnitType,
                                             ex,
                                             "Requesting unit identification from unit {0} did result in an error: {1}");

                }
            }
            else
            {
                // Probes an address that has no registered unit.
                try
                {
                    // A failure to open lands in the outer ProtocolException handler; a failure to
                    // identify lands in the inner one.
                    this.OpenProtocol();
                    try
                    {
                        // New node
                        GetUnitIdentification(address, out StringDictionary unitInfo);
                        // An exception that GetDeviceInfo or NewUnit throws, other than a
                        // ProtocolException, ends in the outer catch-all and is dropped.
                        this.NewUnit(address, this.GetDeviceInfo(address, unitInfo));
                    }
                    catch (ProtocolException ex)
                    {
                        // Unit at address did not answer the mandatory requests.
                        switch (ex.ErrorID)
                        {
                            // Connection and timeout errors mean nothing answered at the address,
                            // which is the usual result for an empty address during a scan.
                            case "tcp_port_io_err":
                            case "serial_port_io_err":
                            case "serial_no_port":
                            case "tcp_connection_closed_error":

                            case "protocol_send_timeout_error":
                            case "tcp_connect_error":
                            case "protocol_reply_timeout_error":
                                // When an analyzer entry for the address exists, it is removed and
                                // Error.Delete is raised, unless the auto-check file marks this
                                // network with an error. While the mark is set, the last entry
                                // stays visible.
                                if (this.m_unitIdLookup2B.TryGetValue(address, out this.m_unitInfo) == true)
                                {
                                    bool status = readAutoConnectStatus(m_NetworkName);
                                    if (status == false)
                                    {
                                        this.m_unitIdLookup2B.Remove(address);
                                        NamedEventArgs aeo = new NamedEventArgs("Network", this.m_NetworkName,
                                                          "NodeAddress", address);
                                        Event("Unit", "NetworkAnalyzer.Error.Delete").Raise(this, aeo);
                                    }
                                }

                                break;
                            default:

                                // Any other error means a device answered but rejected the
                                // mandatory identification requests; it is shown in the analyzer
                                // with "-" placeholders and the error id.
                                this.m_unitInfo = new StringDictionary();
                                this.m_unitInfo2B = new StringDictionary();

                                this.m_unitInfo["address"] = address.ToString();
                                this.m_unitInfo["Name"] = "-";
                                this.m_unitInfo["UnitID"] ="-";
                                this.m_unitInfo["Type"] = "-";
                                this.m_unitInfo["SW Version"] = "-";
                                this.m_unitInfo["DeviceResponseTime"] = "-";
                                this.m_unitInfo["Error"] = string.Format("{0}({1}){2}", Resources.Coremodule.NA_ModbusDeviceExceptionError, ex.ErrorID, Resources.Coremodule.NA_ModbusDeviceIdentification);

                                // Either branch leaves the new entry as the only one for the
                                // address.
                                if (!this.m_unitIdLookup2B.TryGetValue(address, out this.m_unitInfo2B))
                                {
                                    this.m_unitIdLookup2B[address] = this.m_unitInfo;
                                }
                                else
                                {
                                    this.m_unitIdLookup2B.Remove(address);
                                    this.m_unitIdLookup2B[address] = this.m_unitInfo;
                                }

                                // The extra ModbusError flag tells analyzer listeners that this
                                // entry comes from a device exception rather than from product key
                                // or file problems.
                                NamedEventArgs item = new NamedEventArgs("Network", this.m_NetworkName,
                                                   "UnitInformation", this.m_unitInfo,
                                                   "ModbusError", "true");

                                Event("Unit", "NetworkAnalyzer.Error.New").Raise(this, item);
                                break;
                        }
                        // A driver closed by the failed request is reported offline.
                        if (m_Protocol.IsOpen() == false)
                        {
                            //Display Net in Offline State
                            SendNedworkConnectedStatus(false);
                        }
                    }
                }
                catch (ProtocolException ex)
                {
                    // Opening port did not succed due to channel fault or protocol problem like illegal protocol settings.
                    this.HandleModbusErrors(address, string.Concat("Node", address), null, ex, "Opening protocol did result in an error: {1}");
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Returns true when some child of an AutoConnectNetwork element is named after the network
        /// and contains "Error". Any failure, a missing file included, gives false.
        /// </summary>
        private bool readAutoConnectStatus(string ntk)
        {
            try
            {
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                XmlNodeList baudRateList;

                int counter = 0;


                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);

                xmldoc.Load(fs);
                baudRateList = xmldoc.GetElementsByTagName("AutoConnectNetwork");

                // The network name is reduced in the same way as in AddTypeNode, by removing
                // backslashes and dots.
                string ntkNm = ntk.Replace("\\", "");
                ntkNm = ntkNm.Replace(".", "");

                counter = 0;
                while (counter <= baudRateList.Count - 1)
                {
                    for (int i = 0; i < baudRateList[counter].ChildNodes.Count; i++)
                    {
                        // The child node name is compared after upper-casing it.
                        if (baudRateList[counter].ChildNodes.Item(i).Name.ToUpper() == "_" + ntkNm)
                        {
                            if (baudRateList[counter].ChildNodes.Item(i).InnerText == "Error")
                            {
                                // This return leaves the stream open and skips the save below;
                                // only a search that finds nothing saves the file.
                                return true;
                            }
                        }
                    }
                    counter++;

                }
                fs.Close();
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
            }
            catch (Exception) { }
            return false;
        }
        #endregion


        #region Parameter Handling


        /// <summary>
        /// The literal "unit" raises "Error.unit" with the unit id as event name, and any other
        /// value raises "Error" with that value as name. Both carry the event id, type, unit id and
        /// network.
        /// </summary>
        private void ErrorEvent(string Event, string eventId, string UnitId, string Type)
        {
            if (Event == "unit")
            {
                this.Event("Error.unit", UnitId).Raise(this,
                           new NamedEventArgs("EventID", eventId,
                                   "UnitType", Type,
                                   "UnitID", UnitId,
                                   "Network", this.m_NetworkName));
            }
            else
            {
                this.Event("Error", Event).Raise(this,
                           new NamedEventArgs("EventID", eventId,
                                   "UnitType", Type,
                                   "UnitID", UnitId,
                                   "Network", this.m_NetworkName));
            }
        }

        /// <summary>
        /// Reads holding registers or a file record range and answers with a Unit.Parameter.Value
        /// event named by the unit type.
        /// </summary>
        private void OnRequestParameterValue(object sender, NamedEventArgs baseValue)
        {
            // "Address" is a register address, or the file number when FileRefType is not 0; "Len"
            // gives the count in both cases.
            int address = baseValue.Value("Address", 0);
            int start = 0;
            string unitId = baseValue.Value("UnitID", "");
            string type = baseValue.Value("Type", "");
            int fileRefType = baseValue.Value("FileRefType", 0);
            int startRef = baseValue.Value("StartRef", 1);
            int deviceAddress;

            // The unit is found by id; an unknown id only raises Unit.Parameter.Error.
            if (m_unitAddressLookup.TryGetValue(unitId, out deviceAddress) == true)
            {
                try
                {
                    OpenProtocol();

                    byte[] result;
                    // FileRefType 0 means a register read. Any other value is passed to the driver
                    // as a file reference type, starting at record StartRef, which defaults to 1.
                    if (fileRefType == 0)
                    {
                        start = baseValue.Value("Len", 0);
                        result = m_Protocol.ReadMultipleRegisters(deviceAddress, address, start);
                    }
                    else
                    {
                        start = baseValue.Value("Len", 0);
                        result = m_Protocol.ReadFile(deviceAddress, fileRefType, address, startRef, start);
                    }

                    // Name, Address and the IsWriteFile and CopyApplication flags are echoed from
                    // the request so that the receiver can match the data to it.
                    NamedEventArgs aeo = new NamedEventArgs("UnitID", unitId,
                                       "Name", baseValue.Value("Name", ""),
                                       "Address", baseValue.Value("Address", 0),
                                       "Data", result,
                                       "IsWriteFile", baseValue.Value("IsWriteFile",false),
                                       "CopyApplication", baseValue.Value("CopyApplication",false ));

                    Event("Unit.Parameter.Value", type).Raise(this, aeo);

                    // Reset clock in network info
                    NetworkInfo networkIdInfo;
                    // Successful traffic marks the unit alive, which keeps the connected checks
                    // from refreshing it.
                    if (m_unitIdLookup.TryGetValue(deviceAddress, out networkIdInfo) == true)
                    {
                        networkIdInfo.Alive();
                    }
                }
                catch (ProtocolException ex)
                {
                    // The error event is raised before HandleModbusErrors, which may close the
                    // unit or the network.
                    Event("Unit.Parameter.Error", type).Raise(this, baseValue);
                    // Requesting parameters from device might trigger canceling operation, e.g. shutting down the ComPort due to a Modbus error.
                    HandleModbusErrors(deviceAddress, unitId, type, ex, "Requesting parameter (" + baseValue.Value("Name", "") + ") from unit {0} did result in an error: {1}");
                }
            }
            else
            {
                Event("Unit.Parameter.Error", type).Raise(this, baseValue);
            }
        }

        /// <summary>
        /// Uploads the unit's parameter definition file to "Destination" and publishes its loaded
        /// contents; every outcome except a stored file also raises
        /// Unit.Parameter.File.Upload.Error.
        /// </summary>
        private void OnRequestParameterFile(object sender, NamedEventArgs baseValue)
        {
            string unitId = baseValue.Value("UnitID", "");
            string type = baseValue.Value("Type", "");
            // An empty destination still reads the whole file from the unit, but nothing is
            // stored.
            string dest = baseValue.Value("Destination", "");

            int deviceAddress;
            if (m_unitAddressLookup.TryGetValue(unitId, out deviceAddress) == true)
            {
                try
                {
                    // The indexer throws when the address has no registered unit, and the
                    // catch-all below handles that.
                    NetworkInfo networkIdInfo = m_unitIdLookup[deviceAddress];
                    // Add information to the Control object
                    this.m_unitInfo = new StringDictionary();
                    this.m_unitInfo2B = new StringDictionary();

                    this.m_unitInfo["address"] = deviceAddress.ToString();
                    this.m_unitInfo["Name"] = networkIdInfo.UnitInfo["CustomName"];
                    this.m_unitInfo["UnitID"] = networkIdInfo.UnitId;
                    this.m_unitInfo["Type"] = networkIdInfo.UnitInfo["ProductCode"];
                    this.m_unitInfo["SW Version"] = networkIdInfo.UnitInfo["MajorMinorRevision"];
                    this.m_unitInfo["DeviceResponseTime"] = networkIdInfo.UnitInfo["DeviceResponseTime"];

                    // The definition file sits at the file number given by the unit's
                    // ParameterFileAddress value.
                    if (networkIdInfo.UnitInfo.ContainsKey("ParameterFileAddress"))
                    {
                        string productKey = m_productKeys.Lookup(networkIdInfo.UnitType) ?? "";
                        ProductKey pk = new ProductKey(productKey);

                        // A missing key becomes an empty string here, so it fails the validity
                        // check like an invalid one.
                        if (pk.Valid == false)
                        {
                            Log("CommunicationError", String.Format("An attempt to upload a parameter definition file from unit {0} did fail, because no valid Product Key was found for type {1}.", unitId, type));
                            this.Event("Unit.Parameter.File.Upload.Error", type).Raise(this, baseValue);
                            return;
                        }

                        int fileAddress = Convert.ToInt32(networkIdInfo.UnitInfo["ParameterFileAddress"]);

                        // The file is read with reference type 6. The first record holds a
                        // two-byte length header, read in the machine's byte order.
                        byte[] lenOfCompFile = m_Protocol.ReadFile(deviceAddress, 6, fileAddress, 1, 2);
                        byte[] lenOfCompFileHigh = null;
                        int start = 2;
                        bool useExtraBytes = false;

                        int lenOfUncompFile = BitConverter.ToUInt16(lenOfCompFile, 0);
                        // A header value of 0xffff means that the length is in the four bytes from
                        // record 2, and the data starts at record 4. For example, 1200 means 1200
                        // from record 2, while 0xffff followed by 70000 means 70000 from record 4.
                        if (lenOfUncompFile == 0xffff)
                        {
                            lenOfCompFileHigh = m_Protocol.ReadFile(deviceAddress, 6, fileAddress, start, 4);
                            lenOfUncompFile = BitConverter.ToInt32(lenOfCompFileHigh, 0);
                            start = 4;
                            useExtraBytes = true;
                        }

                        // A length of 0, or -1 from a four-byte header that is all 0xff, means the
                        // unit has no file.
                        if (lenOfUncompFile != 0 && lenOfUncompFile != -1)
                        {

                            // Start EVENT 25-07-08
                            this.m_unitInfo["Error"] = Resources.Coremodule.NA_UploadingParameterDefinaitionFile;
                            // The analyzer first shows that an upload is in progress; the same
                            // entry is overwritten with error text if a later step fails.
                            if (!this.m_unitIdLookup2B.TryGetValue(deviceAddress, out this.m_unitInfo2B))
                            {
                                this.m_unitIdLookup2B[deviceAddress] = this.m_unitInfo;
                            }
                            else
                            {
                                this.m_unitIdLookup2B[deviceAddress] = this.m_unitInfo;
                            }

                            NamedEventArgs item = new NamedEventArgs("Network", this.m_NetworkName,
                                               "UnitInformation", this.m_unitInfo);

                            Event("Unit", "NetworkAnalyzer.Error.New").Raise(this, item);
                            // Stop EVENT

                            byte[] compFileRes = m_Protocol.ReadFile(deviceAddress, 6, fileAddress, start, lenOfUncompFile);
                            if (string.IsNullOrEmpty(dest) == false)
                            {
                                // The file is assembled in a temporary file first, so that the
                                // destination is written only after Parameters.Load accepted it
                                // with the product key.
                                string tempfile = System.IO.Path.GetTempFileName();
                                try
                                {
                                    // The header bytes are written back in front of the data, so
                                    // the stored file has the same layout as the unit's copy.
                                    FileStream file = new FileStream(tempfile, FileMode.Create, System.IO.FileAccess.Write, FileShare.Read);
                                    file.Write(lenOfCompFile, 0, 2);
                                    if (useExtraBytes)
                                    {
                                        file.Write(lenOfCompFileHigh, 0, 4);
                                    }
                                    file.Write(compFileRes, 0, compFileRes.Length);
                                    file.Flush();
                                    file.Close();
                                    file.Dispose();

                                    Tools.Parameters param = new Tools.Parameters();
                                    param.Load(tempfile, pk.Key);

                                    // The loaded definitions are handed to the factory under the
                                    // product type id before the file is copied into place.
                                    FactoryRegistry.GetObject("ParameterFile", new object[] { false, pk.ProductTypeID(networkIdInfo.UnitType), param });

                                    // The copy overwrites an existing destination file.
                                    System.IO.File.Copy(tempfile, dest, true);

                                    NamedEventArgs aeo = new NamedEventArgs("Type", pk.ProductTypeID(networkIdInfo.UnitType),
                                                       "Parameter", param);

                                    Event("Parameter.Object", type).Raise(this, aeo);

                                    System.IO.File.Delete(tempfile);

                                    if (this.m_unitIdLookup.TryGetValue(deviceAddress, out NetworkInfo networkInfo) == true)
                                    {
                                        networkInfo.Alive();
                                    }
                                    // Returning here skips the Upload.Error event at the end of
                                    // the method, so only a stored file counts as success.
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    // The temporary file is removed before the error is passed to
                                    // the typed handlers below.
                                    System.IO.File.Delete(tempfile);
                                    throw ex;
                                }
                            }
                        }
                        else
                        {
                            // An empty file is reported both to the log and as a unit error event
                            // "no_parameter_file".
                            Log("CommunicationError", String.Format("An attempt to upload a parameter definition file from unit {0} did fail, because no file was found for type {1}.", unitId, type));
                            ErrorEvent("unit", "no_parameter_file", unitId, type);

                            // Start EVENT 25-07-08
                            this.m_unitInfo["Error"] = Resources.Coremodule.NA_PrameterdefinitionfileMissingError;
                            if (!this.m_unitIdLookup2B.TryGetValue(deviceAddress, out this.m_unitInfo2B))
                            {
                                this.m_unitIdLookup2B[deviceAddress] = this.m_unitInfo;
                            }
                            else
                            {
                                this.m_unitIdLookup2B[deviceAddress] = this.m_unitInfo;
                            }

                            NamedEventArgs item = new NamedEventArgs("Network", this.m_NetworkName,
                                               "UnitInformation", this.m_unitInfo);

                            Event("Unit", "NetworkAnalyzer.Error.New").Raise(this, item);
                            // Stop EVENT
                        }
                    }
                    else
                    {
                        // Start EVENT 25-07-08
                        this.m_unitInfo["Error"] = Resources.Coremodule.NA_UploadingFileFailedError;
                        // A unit without ParameterFileAddress cannot provide a file; it is
                        // reported as "no_parameter_file_address".
                        if (!this.m_unitIdLookup2B.TryGetValue(deviceAddress, out this.m_unitInfo2B))
                        {
                            this.m_unitIdLookup2B[deviceAddress] = this.m_unitInfo;
                        }
                        else
                        {
                            this.m_unitIdLookup2B[deviceAddress] = this.m_unitInfo;
                        }

                        NamedEventArgs item = new NamedEventArgs("Network", this.m_NetworkName,
                                           "UnitInformation", this.m_unitInfo);

                        Event("Unit", "NetworkAnalyzer.Error.New").Raise(this, item);
                        // Stop EVENT

                        Log("CommunicationError", String.Format("An attempt to upload a parameter definition file from unit {0} did fail, because no file address was found for type {1}.", unitId, type));
                        ErrorEvent("unit", "no_parameter_file_address", unitId, type);
                    }
                }

                catch (ProtocolException ex)
                {

                    // Start EVENT 25-07-08
                    this.m_unitInfo["Error"] = Resources.Coremodule.NA_UploadingFileFailedError;
                    if (!this.m_unitIdLookup2B.TryGetValue(deviceAddress, out this.m_unitInfo2B))
                    {
                        this.m_unitIdLookup2B[deviceAddress] = this.m_unitInfo;
                    }
                    else
                    {
                        this.m_unitIdLookup2B[deviceAddress] = this.m_unitInfo;
                    }

                    NamedEventArgs item = new NamedEventArgs("Network", this.m_NetworkName,
                                       "UnitInformation", this.m_unitInfo);

                    Event("Unit", "NetworkAnalyzer.Error.New").Raise(this, item);
                    // Stop EVENT

                    Log("CommunicationError", String.Format("An attempt to upload a parameter definition file for type {2} from unit {0} did result in an error: {1}", unitId, ex.ErrorID, type));
                    ErrorEvent("product.type", "parameter_file_upload_failed", unitId, type);
                    // Protocol errors during an upload are counted but not passed to
                    // HandleModbusErrors, so no unit or network is closed here.
                    UpdateErrorCounters(deviceAddress, ex);
                }
                catch (System.IO.InvalidDataException ex)
                {
                    // Start EVENT 25-07-08
                    this.m_unitInfo["Error"] = Resources.Coremodule.NA_UploadingFileFailedError;
                    if (!this.m_unitIdLookup2B.TryGetValue(deviceAddress, out this.m_unitInfo2B))
                    {
                        this.m_unitIdLookup2B[deviceAddress] = this.m_unitInfo;
                    }
                    else
                    {
                        this.m_unitIdLookup2B[deviceAddress] = this.m_unitInfo;
                    }

                    NamedEventArgs item = new NamedEventArgs("Network", this.m_NetworkName,
                                       "UnitInformation", this.m_unitInfo);

                    Event("Unit", "NetworkAnalyzer.Error.New").Raise(this, item);
                    // Stop EVENT

                    ErrorEvent("unit", "parameter_file_load_failed", unitId, type);
                    // An InvalidDataException is reported as a mismatch between the key and the
                    // definition file.
                    Log("Error", string.Format("Unable to read Parameter Definition file {0}. The Product Key does most likely not match the Parameter Definiton File.", dest), ex);
                }
                catch (System.IO.IOException ex)
                {
                    // Start EVENT 25-07-08
                    this.m_unitInfo["Error"] = Resources.Coremodule.NA_UploadingFileFailedError;
                    if (!this.m_unitIdLookup2B.TryGetValue(deviceAddress, out this.m_unitInfo2B))
                    {
                        this.m_unitIdLookup2B[deviceAddress] = this.m_unitInfo;
                    }
                    else
                    {
                        this.m_unitIdLookup2B[deviceAddress] = this.m_unitInfo;
                    }

                    NamedEventArgs item = new NamedEventArgs("Network", this.m_NetworkName,
                                       "UnitInformation", this.m_unitInfo);

                    Event("Unit", "NetworkAnalyzer.Error.New").Raise(this, item);
                    // Stop EVENT

                    Log("Error", string.Format("Unable to store Parameter Definition file {0}.", dest), ex);
                    ErrorEvent("IO", "write_parameter_file", unitId, type);
                    // A destination that could not be written completely is deleted, so NewUnit's
                    // File.Exists check sees it as missing.
                    System.IO.File.Delete(dest);
                }
                catch (Exception ex)
                {
                    // Start EVENT 25-07-08
                    this.m_unitInfo["Error"] = Resources.Coremodule.NA_UploadingFileFailedError;
                    if (!this.m_unitIdLookup2B.TryGetValue(deviceAddress, out this.m_unitInfo2B))
                    {
                        this.m_unitIdLookup2B[deviceAddress] = this.m_unitInfo;
                    }
                    else
                    {
                        this.m_unitIdLookup2B[deviceAddress] = this.m_unitInfo;
                    }

                    NamedEventArgs item = new NamedEventArgs("Network", this.m_NetworkName,
                                       "UnitInformation", this.m_unitInfo);

                    Event("Unit", "NetworkAnalyzer.Error.New").Raise(this, item);
                    // Stop EVENT

                    Log("Error", string.Format("Unable to store Parameter Definition file {0}.", dest), ex);
                }
            }
            // Reached on every path that did not return early, including a missing unit id, an
            // empty destination and each handled error.
            this.Event("Unit.Parameter.File.Upload.Error", type).Raise(this, baseValue);
        }

        /// <summary>
        /// Writes registers or a file record range and then reads the value back, so the
        /// application sees what the unit actually holds.
        /// </summary>
        private void OnSetParameterValue(object sender, NamedEventArgs baseValue)
        {
            int address = baseValue.Value("Address", 0);
            string unitId = baseValue.Value("UnitID", "");
            string type = baseValue.Value("Type", "");

            int fileRefType = baseValue.Value("FileRefType", 0);
            int startRef = baseValue.Value("StartRef", 1);

            // Address 0 is the value used when "Address" is missing; it is rejected with a
            // "Parameter address expected" error event.
            if (address != 0)
            {
                int deviceAddress;
                if (m_unitAddressLookup.TryGetValue(unitId, out deviceAddress) == true)
                {
                    object defaultValue = null;
                    // The data must be a byte array; without it the request fails with "No data".
                    byte[] data = (byte[])baseValue.Value("Data", defaultValue);

                    if (data != null)
                    {
                        try
                        {
                            OpenProtocol();
                            // FileRefType 0 writes holding registers; any other value writes the
                            // file record range from StartRef, as in OnRequestParameterValue.
                            if (fileRefType == 0)
                            {
                                m_Protocol.WriteMultipleRegisters(deviceAddress, address, data, data.Length);
                            }
                            else
                            {
                                m_Protocol.WriteFile(deviceAddress, fileRefType, address, startRef, data, data.Length);
                            }

                            // Update NamedEventArgs with new length, to be passed back into the T4C application.
                            baseValue.Add("Len", data.Length);

                            // Write back the value set. If the unit refused to write this value, it may have changed the value written, so read back to update the value in the application.
                            OnRequestParameterValue(this, baseValue);

                            // Reset clock in network info
                            NetworkInfo networkIdInfo;
                            // As with reads, a successful write marks the unit alive.
                            if (m_unitIdLookup.TryGetValue(deviceAddress, out networkIdInfo) == true)
                            {
                                networkIdInfo.Alive();
                            }
                        }
                        catch (ProtocolException ex)
                        {
                            // Set parameter might trigger closing the device. E.g. if a modbus error occurs. 
                            HandleModbusErrors(deviceAddress, unitId, type, ex, "Writing to parameter (" + baseValue.Value("Name", "") + ") in unit {0} did result in an error: {1}");

                            // The unit refused the value: after the error handling, InvalidValue
                            // is raised and the value the unit holds is read back so that the
                            // application can show it.
                            if (ex.ErrorID == "protocol_illegal_value_response")
                            {
                                Event("Unit.Parameter.InvalidValue", type).Raise(this, baseValue);

                                // Update NamedEventArgs with new length, to be passed back into the T4C application.
                                baseValue.Add("Len", data.Length);

                                // Read back the value currently held by the unit
                                OnRequestParameterValue(this, baseValue);
                            }
                            else
                            {
                                Event("Unit.Parameter.Error", type).Raise(this, baseValue);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors that are not protocol errors, including errors from the
                            // read-back, are logged with their stack trace and reported as a
                            // parameter error.
                            Event("Unit.Parameter.Error", type).Raise(this, baseValue);

                            this.Log("Exception", "Set data failed", ex);
                            this.Log("Exception", "Set data failed " + ex.StackTrace.ToString());
                        }
                    }
                    else
                    {
                        this.Log("Error", "No data");
                        Event("Unit.Parameter.Error", type).Raise(this, baseValue);
                        return;
                    }
                }
                else
                {
                    this.Log("Error", "Unit not found");
                    Event("Unit.Parameter.Error", type).Raise(this, baseValue);
                    return;
                }
            }
            else
            {
                NamedEventArgs aeo = new NamedEventArgs("UnitID", baseValue.Value("UnitID", ""),
                                   "Name", baseValue.Value("Name", ""),
                                   "Address", baseValue.Value("Address", 0),
                                   "Error", "Parameter address expected");

                Event("Unit.Parameter.Error", type).Raise(this, aeo);
                Log("Error", "Parameter address expected");
            }
        }

        /// <summary>
        /// Writes the local ".enc" definition file for the unit's type to the unit, at file number
        /// ParameterFileAddress and record 1, with reference type 6.
        /// </summary>
        private void OnWriteParameterFile(object sender, NamedEventArgs baseValue)
        {
            string unitId = baseValue.Value("UnitID", "");
            string type = baseValue.Value("Type", "");

            int deviceAddress;
            string fileName = "";
            if (m_unitAddressLookup.TryGetValue(unitId, out deviceAddress) == true)
            {
                try
                {
                    NetworkInfo networkIdInfo = m_unitIdLookup[deviceAddress];
                    if (networkIdInfo.UnitInfo.ContainsKey("ParameterFileAddress"))
                    {
                        int fileAddress = Convert.ToInt32(networkIdInfo.UnitInfo["ParameterFileAddress"]);
                        string productKey = m_productKeys.Lookup(networkIdInfo.UnitType) ?? "";

                        // A missing or invalid product key, or a missing local file, ends without
                        // a write and without a unit error event.
                        if (string.IsNullOrEmpty(productKey) == false)
                        {
                            ProductKey pk = new ProductKey(productKey);
                            if (pk.Valid)
                            {
                                fileName = string.Format("{0}.enc", m_ParameterFileNames.Lookup(pk.ProductTypeID(networkIdInfo.UnitType)));

                                if (File.Exists(fileName))
                                {
                                    byte[] data = File.ReadAllBytes(fileName);
                                    m_Protocol.WriteFile(deviceAddress, 6, fileAddress, 1, data, data.Length);
                                    // Success is reported as the unit error event
                                    // "download_succeded".
                                    ErrorEvent("unit", "download_succeded", unitId, type);
                                }
                            }
                        }
                    }
                    else
                    {
                        Log("CommunicationError", String.Format("An attempt to download a parameter definition file to an unit {0} did fail, because no file address was found.", unitId));
                        ErrorEvent("unit", "no_parameter_file_address", unitId, type);
                    }
                }
                catch (ProtocolException ex)
                {
                    Log("CommunicationError", String.Format("An attempt to download a parameter definition file to an unit {0} did result in an error: {1}", unitId, ex.ErrorID));
                    ErrorEvent("unit", "download_transfer_error", unitId, type);
                    // Protocol errors are counted but do not close the unit or the network.
                    UpdateErrorCounters(deviceAddress, ex);
                }
                catch (System.IO.IOException ex)
                {
                    Log("Error", string.Format("Unable to read Parameter Definition file {0}.", fileName), ex);
                    ErrorEvent("unit", "download_io_error", unitId, type);
                }
                catch (Exception ex)
                {
                    ErrorEvent("unit", "download_error", unitId, type);
                    Log("Error", string.Format("Unable to read Parameter Definition file {0}.", fileName), ex);
                }
            }
            // Raised on every path, also after a successful write.
            this.Event("Unit.Parameter.File.Download.Error", type).Raise(this, baseValue);
        }
        #endregion

        #region General Event handling
        /// <summary>
        /// Answers a configuration query: when "Added" is true and a Handler is supplied, the
        /// handler is called with this network's name and protocol.
        /// </summary>
        private void OnNetworkConfigurationSubscriber(object sender, NamedEventArgs baseValue)
        {
            if (baseValue.Value("Added", false))
            {
                object defaultValue = null;
                NamedEventArgs parameters = new NamedEventArgs("Network", m_NetworkName,
                                         "Protocol", m_protocolName);

                EventHandler handler = baseValue.Value("Handler", defaultValue) as EventHandler;
                if (handler != null)
                {
                    handler(this, parameters);
                }
            }
        }

        /// <summary>
        /// Stops all scanning, clears the tried baud rates in the auto-check file and stops the
        /// module; ExitInstance then finds the timers already disposed.
        /// </summary>
        private void OnTerminate(object sender, NamedEventArgs baseValue)
        {
            if (m_NetworkRefreshTimer != null)
            {
                m_NetworkRefreshTimer.Dispose();
                m_NetworkRefreshTimer = null;
            }
            if (m_NetworkRefreshIntervalTimer != null)
            {
                m_NetworkRefreshIntervalTimer.Dispose();
                m_NetworkRefreshIntervalTimer = null;
            }
            if (m_NetworkRefreshConnectedTimer != null)
            {
                m_NetworkRefreshConnectedTimer.Dispose();
                m_NetworkRefreshConnectedTimer = null;
            }
            ClearBaudRate();
            Stop();
        }

        private void OnNetworkChange(object sender, NamedEventArgs baseValue)
        {
        }

        /// <summary>
        /// Refreshes a unit by id through RefreshUnit, which closes the unit, announces its
        /// deletion and identifies it again; unknown ids are ignored.
        /// </summary>
        private void OnRefresh(object sender, NamedEventArgs baseValue)
        {
            int deviceAddress;
            string unitId = baseValue.Value("UnitID", "");
            if (m_unitAddressLookup.TryGetValue(unitId, out deviceAddress) == true)
            {
                RefreshUnit(deviceAddress);
            }
        }

        private void OnRefreshAddress(object sender, NamedEventArgs baseValue)
        {
            int address = baseValue.Value("Address", 0);
            // Address 0, which is also the value used when "Address" is missing, is ignored.
            if (address != 0)
            {
                Refresh(address);
            }
        }

        /// <summary>
        /// Starts a full scan immediately on the calling thread; registered addresses are still
        /// skipped, so only unregistered ones are probed.
        /// </summary>
        private void OnRescan(object sender, NamedEventArgs baseValue)
        {
            OnNetworkRefreshHandler(null);
        }

        /// <summary>
        /// Receives every Unit.Delete event, including those raised by this instance. A unit is
        /// removed only if its id is registered on this network.
        /// </summary>
        private void OnDeleteUnit(object sender, NamedEventArgs baseValue)
        {
            string unitId = baseValue.Value("UnitID", "");
            int deviceAddress;
            if (m_unitAddressLookup.TryGetValue(unitId, out deviceAddress) == true)
            {
                m_unitIdLookup.Remove(deviceAddress);
                m_unitAddressLookup.Remove(unitId);
                this.Log("Info", string.Format("Unit {0} node {1} is disconnected from network.", unitId, deviceAddress));
            }
        }

        /// <summary>
        /// Only logs; registration itself happens in NewUnit before the event is raised.
        /// </summary>
        private void OnNewUnit(object sender, NamedEventArgs baseValue)
        {
            string unitId = baseValue.Value("UnitID", "");
            int deviceAddress;
            if (m_unitAddressLookup.TryGetValue(unitId, out deviceAddress) == true)
            {
                this.Log("Info", string.Format("Unit {0} node {1} is connected to network.", unitId, deviceAddress));
            }
        }

        void OnPowerModeChanged(object sender, NamedEventArgs baseValue)
        {
            switch (baseValue.Value("Mode", ""))
            {
                // Resuming clears the suspend flag first, so the rescan that follows may open the
                // port again.
                case "Resume":
                    this.m_suspended = false;
                    OnNetworkRefreshHandler(null);
                    this.Log("Info", "Operation resumed");
                    break;
                case "Suspend":
                    // The flag is set before CloseNetwork, so OpenProtocol does not reopen the
                    // port while suspended, including during the rescan CloseNetwork schedules.
                    this.m_suspended = true;
                    this.CloseNetwork();
                    this.Log("Info", "Operation suspended");
                    break;
                default:
                    break;
            }
        }
        #endregion
    }

    #endregion
}
