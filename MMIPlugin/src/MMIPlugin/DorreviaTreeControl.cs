/*
 * Shows the open networks, their units and each unit's parameter menus as an HTML tree inside a
 * WebBrowser control, and keeps that tree in step with events on the event bus. Bus handlers for
 * networks, units, parameter definitions and product keys update m_networkLookup and
 * m_ParameterInfo and then call script functions in the loaded page. The page calls back into the
 * public methods exposed through ObjectForScripting when the user selects, opens or right-clicks a
 * node. The selected network, unit and page are held in fields that the context menu handlers read
 * and that are replayed to late subscribers. An XML configuration file switches on an optional
 * default start menu and automatic page opening, and the list of open networks is saved to the
 * system configuration so it can be restored at start-up.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Text;

using Tools;
using CoreModules;
using Renrenia;
using ALRATO;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using System.IO;
using System.Threading;
using System.Xml;

namespace MMIPlugin
{
	/// <summary>
	/// A tree with the current networks.
	/// If you select a network in the tree the explorer will
	/// jump to the networks display.
	/// </summary>
	[ComVisible(true)]
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public class DorreviaTreeControl : UserControl
	{
		//ModuleBase objects
		EventModule Syncronized = new EventModule("DorreviaTreeControl");

		// XML names for parameter information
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
		/// A list of all loaded parameter information,
		/// for each type of product.
		/// </summary>
		private Dictionary<string, UnitTypeInfo> m_ParameterInfo;

		/// <summary>
		/// Name of the selected network, used as the key into m_networkLookup by the context menu
		/// handlers; an empty string means no network is selected.
		/// </summary>
		string m_SelectedNetwork = "";
		/// <summary>
		/// Id of the selected unit within m_SelectedNetwork; an empty string means no unit is
		/// selected, which refreshUnit_ToolStripMenuItem1_Click checks before raising a refresh.
		/// </summary>
		string m_SelectedUnit = "";

		/// <summary>
		/// A running id for the relative level 2 items in the tree.
		/// </summary>
		int m_treeId;

		/// <summary>
		/// Mapping from the name of a network to it's corresponding node in the tree.
		/// </summary>
		Dictionary<string, TreeNetworkItem> m_networkLookup;

		/// <summary>
		/// Page chosen inside the selected unit, or null after a network or unit is selected or the
		/// parameter definition changes. OnSelectUnitPage compares against it to skip asking the
		/// page for a selection that is already shown.
		/// </summary>
		string m_SelectedUnitMenu;
		/// <summary>
		/// Guards OnFinishedLoading so the saved network list is restored only on its first call.
		/// </summary>
		bool m_networksLoaded = false;

		/// <summary>
		/// Created once in the constructor and reused for every unit's UnitLog.Start and
		/// UnitLog.Stop subscriptions in OnNewUnit.
		/// </summary>
		ALRATO.NamedEventHandler m_startLoggerHandler;
		ALRATO.NamedEventHandler m_stopLoggerHandler;

		/// <summary>
		/// Wrapped form of OnGetParameter, sent as the AckHandler in parameter requests from
		/// OnOpenMenu so that the replies come back to OnGetParameter.
		/// </summary>
		EventHandler m_getHandler;
		/// <summary>
		/// The timer is created disabled; OnSelectUnit and OnSelectUnitMenu arm it as a one-shot of
		/// 500 ms that calls OnFocusHandler, which gives this control the focus.
		/// </summary>
		TimerCallback m_FocusHandler;
		System.Threading.Timer m_Timer;
		/// <summary>
		/// Makes sure the default start menu node is added at most once while BuildMenu recurses;
		/// OnOpenMenu, OnDeleteNetwork and OnDeleteUnit reset it.
		/// </summary>
		bool isMenuAdded = false;
		/// <summary>
		/// Modal progress dialog that stays open while a parameter download runs; OnUnitError
		/// closes it when a result event arrives.
		/// </summary>
		MessageForm messageForm;

        List<string> menuList = new List<string>();
        /// <summary>
        /// For each unit type, maps a parameter group name to a string of the form "parentNodeId
        /// &gt; displayName". The first group recorded for a type gets the prefix "1" instead of a
        /// node id. configureToolStripMenuItem_Click splits these strings on '&gt;'.
        /// </summary>
        Dictionary<string,Dictionary<string, string>> setOfMenuDic = new Dictionary<string, Dictionary<string,string>>();
        /// <summary>
        /// Group name to display name, across all unit types; the first display name seen for a
        /// name is kept.
        /// </summary>
        Dictionary<string, string> menuDic = new Dictionary<string, string>();
        /// <summary>
        /// Tree node id to menu text, filled by AddUnitMenu, so that the numeric prefix in
        /// setOfMenuDic values can be turned back into the parent menu's text.
        /// </summary>
        Dictionary<int,string> menuIdNameDic = new Dictionary<int,string>();
        /// <summary>
        /// Type of the last selected unit, or of the last menu BuildMenu recorded. It selects the
        /// entry of setOfMenuDic for the configure dialog and the XML element that
        /// RemoveAutoCollectNode empties.
        /// </summary>
        string pType=string.Empty;
        /// <summary>
        /// The three auto_ fields hold the network, unit id and type of the most recent OnNewUnit
        /// event.
        /// </summary>
        string auto_Network = string.Empty;
        string auto_Unit = string.Empty;
        string auto_Type = string.Empty;
        private string strTest = string.Empty;
        private string buildPage = "False";

        Dictionary<string, string> finalValues = new Dictionary<string, string>();
		System.ComponentModel.IContainer components;
		System.Windows.Forms.WebBrowser DorreviaTree_webBrowser;
		System.Windows.Forms.ContextMenuStrip Network_contextMenuStrip;
		System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
		System.Windows.Forms.ToolStripMenuItem disconnectToolStripMenuItem;
		System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem;
		System.Windows.Forms.ContextMenuStrip Unit_contextMenuStrip;
		System.Windows.Forms.ToolStripMenuItem refreshUnit_ToolStripMenuItem1;
		System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		System.Windows.Forms.ToolStripMenuItem downloadToolStripMenuItem;
		System.Windows.Forms.ToolStripMenuItem configureToolStripMenuItem;
		BackgroundWorker backgroundWorker = new BackgroundWorker();
		#region Constructor

		/// <summary>
		/// Constructor, initialize all object needed.
		/// </summary>
		public DorreviaTreeControl ()
		{
			// Must run first, because it creates DorreviaTree_webBrowser and the context menus
			// that the following lines configure.
			InitializeComponent ();
			m_networkLookup = new Dictionary<string, TreeNetworkItem> ();
			m_ParameterInfo = new Dictionary<string, UnitTypeInfo>();
			// Drop, the built-in browser context menu and its shortcuts are turned off;
			// right-click menus come only from the strips that the page switches in through
			// OnNetworkContext and OnUnitContext.
			DorreviaTree_webBrowser.AllowWebBrowserDrop = false;
			DorreviaTree_webBrowser.IsWebBrowserContextMenuEnabled = false;
			DorreviaTree_webBrowser.WebBrowserShortcutsEnabled = false;
			// Lets script in the page call the public methods of this control; WebBrowser requires
			// the object to be COM visible, which the ComVisible attribute on the class provides.
			DorreviaTree_webBrowser.ObjectForScripting = this;
            // The tree page is loaded from the Documents folder under the application's start-up
            // path. Navigation completes asynchronously, so the script functions called later
            // through InvokeScript exist only once the page has loaded.
            string htmlFilePath = Path.Combine(Application.StartupPath, @"Documents\DorreviaTree.html");
            DorreviaTree_webBrowser.Url = new Uri(htmlFilePath, UriKind.Absolute);
			m_startLoggerHandler = new ALRATO.NamedEventHandler(OnStartLogger);
			m_stopLoggerHandler = new ALRATO.NamedEventHandler(OnStopLogger);

			// Only this handler goes through WrapHandler here, because it is passed to other
			// modules as a callback value rather than subscribed by name.
			m_getHandler = Syncronized.WrapHandler(new ALRATO.NamedEventHandler(OnGetParameter));
			Syncronized.Subscribe("Network", "New", new ALRATO.NamedEventHandler(OnNewNetwork));
			Syncronized.Subscribe("Network", "Delete", new ALRATO.NamedEventHandler(OnDeleteNetwork));
			Syncronized.Subscribe("Network", "Connected", new ALRATO.NamedEventHandler(OnConnectedNetwork));

			Syncronized.Subscribe("Unit", "New", new ALRATO.NamedEventHandler(OnNewUnit));
			Syncronized.Subscribe("Unit", "Delete", new ALRATO.NamedEventHandler(OnDeleteUnit));

			Syncronized.Subscribe("UnitPage", "Current", new ALRATO.NamedEventHandler(OnSelectUnitPage));

			Syncronized.Subscribe("ProductKey", "List", new ALRATO.NamedEventHandler(OnProductKeyList));

			// SubscribeChange reports subscribers being added to Navigation/Select.Network, which
			// lets OnSubscribeSelectNetwork replay the current selection to them at once.
			Syncronized.SubscribeChange("Navigation", "Select.Network.Init", new ALRATO.NamedEventHandler(OnSubscribeSelectNetwork));
			Syncronized.SubscribeChange("Navigation", "Select.Unit.Init", new ALRATO.NamedEventHandler(OnSubscribeSelectUnit));

			Syncronized.Subscribe("Error", "product.type", new ALRATO.NamedEventHandler(OnErrorProductType));

			// Enter and Leave switch the page's selection style between focused and blurred.
			Enter += new EventHandler(DorreviaTreeControl_Enter);
			Leave += new EventHandler(DorreviaTreeControl_Leave);

			// On exit the event loop is stopped, all subscriptions are dropped and the focus timer
			// is disposed, so no handler runs against a closing form.
			Application.ApplicationExit += Syncronized.WrapHandler((EventHandler) Application_ApplicationExit);
			m_FocusHandler = Syncronized.WrapTimer( new TimerCallback(OnFocusHandler));
			// Due time and period of -1 (Timeout.Infinite) create the timer stopped; it fires only
			// after a Change call.
			m_Timer = new System.Threading.Timer(m_FocusHandler, null, -1, -1);
		}
		/// <summary>
		/// Stops the event module's loop and removes every subscription. The null check on m_Timer
		/// makes a second call harmless.
		/// </summary>
		void Application_ApplicationExit(object sender, EventArgs e)
		{
			Syncronized.EndLoop = true;
			Syncronized.UnSubscribe();

			// Stop focus handler
			if (m_Timer != null)
			{
				m_Timer.Dispose();
				m_Timer = null;
			}
		}
		#endregion

		#region Common

		/// <summary>
		/// Hands out page node ids as decimal strings starting at 2. From a fresh counter the first
		/// call gives 0 → 1, which is raised to "2", and later calls give "3", "4" and so on. If
		/// the counter ever wraps to a negative value it restarts at 2, so no id below 2 is ever
		/// returned.
		/// </summary>
		private string NewTreeId()
		{
			m_treeId++;
			if (m_treeId < 2)
				m_treeId = 2;

			return m_treeId.ToString();
		}

		/// <summary>
		/// Allocates a node id and calls the page's addNetwork with that id, the network name and
		/// its display text; the caller stores the returned id as TreeNetworkItem.NetworkId.
		/// </summary>
		private string AddNetwork(string id, string network)
		{
			string treeId = NewTreeId();
			DorreviaTree_webBrowser.Document.InvokeScript("addNetwork", new string[] { treeId, id, network  });

			return treeId;
		}

		/// <summary>
		/// Removes a node by its page id; it is used for network nodes and for unit nodes
		/// (OnDeleteUnit passes a unit's Id).
		/// </summary>
		private void DeleteNetworkItem(string id)
		{
			DorreviaTree_webBrowser.Document.InvokeScript("delNetworkItem", new string[] { id });
		}

		/// <summary>
		/// Add a new unit to the tree.
		/// </summary>
		/// <param name="networkId">Network the unit belong to.</param>
		/// <param name="id">Unit id.</param>
		/// <param name="unit">Unit display name.</param>
		/// <param name="address">Node address of the unit.</param>
		/// <returns>Tree id that have been used.</returns>
		private string AddUnit(string networkId, string id, string unit, int address)
		{
			// C# evaluates the array elements left to right, so the unit node gets treeId and the
			// extra argument gets the next id. For example, with the counter at 4 the unit is "5"
			// and the extra id is "6". If the network is not in m_networkLookup, the indexer
			// throws, nothing is added to the page, and "" is returned.
			string treeId = "";
			try
			{
				// NetworkId here is the page node id of the network, not its name.
				string networkNodeId = m_networkLookup[networkId].NetworkId;
				treeId = NewTreeId();
                DorreviaTree_webBrowser.Document.InvokeScript("addUnit", new string[] { networkNodeId, treeId, id, unit, NewTreeId(),address.ToString() });
			}
			catch (KeyNotFoundException ex)
			{
				EventBus.Log("Exception", "DorreviaTreeControl", "Tree Id of network not found.", ex);
			}
			return treeId;
		}

        /// <summary>
        /// Same as the overload above, but it is used when the new-unit event carries no node
        /// address and passes an empty address string to the page.
        /// </summary>
        private string AddUnit(string networkId, string id, string unit)
        {
            string treeId = "";
            try
            {
                string networkNodeId = m_networkLookup[networkId].NetworkId;
                treeId = NewTreeId();
                DorreviaTree_webBrowser.Document.InvokeScript("addUnit", new string[] { networkNodeId, treeId, id, unit, NewTreeId(), "" });
            }
            catch (KeyNotFoundException ex)
            {
                EventBus.Log("Exception", "DorreviaTreeControl", "Tree Id of network not found.", ex);
            }
            return treeId;
        }

		/// <summary>
		/// Adds a menu node under parentId and remembers its text under its numeric id. Int32.Parse
		/// cannot fail, because NewTreeId only produces decimal integers. The returned id becomes
		/// the parent for nested groups in BuildMenu.
		/// </summary>
		string AddUnitMenu(string parentId, string id, string unitMenu)
		{
			string nodeId = NewTreeId();
			DorreviaTree_webBrowser.Document.InvokeScript("addUnitMenu", new string[] { parentId, nodeId, id, unitMenu });
            if (!menuIdNameDic.ContainsKey(Int32.Parse(nodeId)))
            {
                menuIdNameDic.Add(Int32.Parse(nodeId),unitMenu);
            }
            return nodeId;
		}

		/// <summary>
		/// Saves the open networks as two comma-joined lists in the same dictionary order, so
		/// position i in Names pairs with position i in Display when OnFinishedLoading splits them.
		/// A comma inside a name or display text would shift that pairing. With no networks both
		/// lists are saved as "", which reads back as one empty entry that is then skipped.
		/// </summary>
		void UpdateConfig()
		{
			string[] networks = new string[m_networkLookup.Count];
			string[] displays = new string[m_networkLookup.Count];
			SystemConfiguration baseModul = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
			int index = 0;
			foreach (KeyValuePair<string, TreeNetworkItem> current in m_networkLookup)
			{
				networks[index] = current.Key;
				displays[index] = current.Value.Display;
				index++;
			}
			baseModul.SetElement("Networks", "Names", string.Join(",", networks));
			baseModul.SetElement("Networks", "Display", string.Join(",", displays));
			baseModul.Save();
		}

		#endregion

		#region Public

		/// <summary>
		/// Get the text for the headline in the tree menu.
		/// </summary>
		/// <returns>The headline.</returns>
		public string GetTreeHeadline()
		{
			return Resources.MMIPlug_in.DT_Headline;
		}


		/// <summary>
		/// Initialize all the network objects.
		/// </summary>
		public void OnFinishedLoading()
		{
			// Restores the saved networks once by raising Network/New for each non-empty name. The
			// event comes back to OnNewNetwork, which adds the node and saves the list again. For
			// example, Names "A,B" with Display "Net A,Net B" raises two events.
			if (!m_networksLoaded)
			{
				m_networksLoaded = true;
				SystemConfiguration baseModul = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
				string[] networks = baseModul.GetElement("Networks", "Names", "").Split(',');
				string[] displays = baseModul.GetElement("Networks", "Display", "").Split(',');
				for (int index = 0; index < networks.Length; index++)
				{
					if (networks[index] != "")
					{
						ALRATO.NamedEventArgs data = new ALRATO.NamedEventArgs(
							"Name", networks[index],
							"Display", displays[index]);
						EventBus.GetObject("Network").Event("New").Raise(this, data);
					}
				}
			}
		}

		#endregion

		#region External operations

		/// <summary>
		/// Called from page script to send a debug line through the event module's log.
		/// </summary>
		public void Debug(string text)
		{
            Syncronized.Log("Debug", text);
		}

		/// <summary>
		/// Lets the page look up localized texts by resource key in the current culture;
		/// ResourceManager.GetString returns null for an unknown key.
		/// </summary>
		public string MenuText(string item)
		{
			return Resources.MMIPlug_in.ResourceManager.GetString(item, Resources.MMIPlug_in.Culture);
		}

		/// <summary>
		/// The page calls this pair around a right-click on a network node, so the network menu
		/// appears only for that click and the browser has no menu afterwards.
		/// </summary>
		public void OnNetworkContext()
		{
			DorreviaTree_webBrowser.ContextMenuStrip = Network_contextMenuStrip;
		}

		public void OnNetworkContextEnd()
		{
			DorreviaTree_webBrowser.ContextMenuStrip = null;
		}

		/// <summary>
		/// Same pattern as OnNetworkContext, for unit nodes and the unit menu.
		/// </summary>
		public void OnUnitContext()
		{
			DorreviaTree_webBrowser.ContextMenuStrip = Unit_contextMenuStrip;
		}

		public void OnUnitContextEnd()
		{
			DorreviaTree_webBrowser.ContextMenuStrip = null;
		}

		/// <summary>
		/// Selecting a network clears the unit and page selection, announces the network on
		/// Navigation/Select.Network, and gives focus back to the browser.
		/// </summary>
		public void OnSelectNetwork(string network)
		{
			m_SelectedNetwork = network;
			m_SelectedUnit = "";
			m_SelectedUnitMenu = null;
			ALRATO.NamedEventArgs data = new ALRATO.NamedEventArgs("Network", network);
			Syncronized.Event("Navigation", "Select.Network").Raise(this, data);
			DorreviaTree_webBrowser.Focus();
		}

		/// <summary>
		/// Select a unit.
		/// </summary>
		/// <param name="network">Network containing the unit</param>
		/// <param name="unitID">Unit to select</param>
		public void OnSelectUnit(string network, string unitID)
		{
			// The indexer lookups below throw KeyNotFoundException when the page reports a network
			// or unit that is not in m_networkLookup.
			m_SelectedNetwork = network;
			m_SelectedUnit = unitID;
			m_SelectedUnitMenu = null;

			// get type, information of unit
			NetworkUnit unit = m_networkLookup[network].UnitLookup[unitID];
			string type = unit.Type;
			// Remembering the type lets the configure dialog and RemoveAutoCollectNode work on the
			// type of this unit.
			pType = type;
            ALRATO.NamedEventArgs data = new ALRATO.NamedEventArgs("Network", network,
									 "Type", type,
									 "ProductName", unit.ProductName,
									 "UnitID", unitID);

			Syncronized.Event("Navigation", "Select.Unit").Raise(this, data);

	
			// Can Parameter file be download ?
			UnitTypeInfo info;
			TreeNetworkItem network_item;
			NetworkUnit current_unit;
			// Download is offered only when the type's parameter info is cached and its product
			// key allows downloading. It is also refused while an earlier download for this unit
			// is still waiting for its result, which is shown by ErrorHandler being set.
			if (m_ParameterInfo.TryGetValue(type, out info) 
				&& m_networkLookup.TryGetValue(network, out network_item) 
				&& network_item.UnitLookup.TryGetValue(unitID, out current_unit))
			{
				// Accept download
				if(current_unit.ErrorHandler == null) 
					downloadToolStripMenuItem.Enabled = (info.ProductKey.DownloadParameterDefinitions);
				else 
					downloadToolStripMenuItem.Enabled = false;
			}

			// Open root page
			m_Timer.Change(500, -1);
		}

		/// <summary>
		/// Called by the page when a unit's page node is selected. "AutoMenu" is the id BuildMenu
		/// gives the default start menu node; selecting that node redirects to the configured page,
		/// but only while auto data collection reads exactly "True". Any exception, including one
		/// for an unknown network or unit, is swallowed.
		/// </summary>
		public void OnSelectUnitMenu(string network, string unitID, string unitMenu)
		{
            string type=string.Empty;
            
            try
            {
                if (unitMenu!="AutoMenu")
                {
                    // get type, information of unit
                    NetworkUnit unit = m_networkLookup[network].UnitLookup[unitID];
                    type = unit.Type;
                    m_SelectedUnit = unitID;
                    m_SelectedNetwork = network;
                    m_SelectedUnitMenu = unitMenu;
                    ALRATO.NamedEventArgs data = new ALRATO.NamedEventArgs("Network", network,
                                             "Type", type,
                                             "ProductName", unit.ProductName,
                                             "UnitID", unitID,
                                             "UnitPage", unitMenu);
                    Syncronized.Event("Navigation", "Select.Unit").Raise(this, data);

                    // Open page (Logger / Manual download)
                    m_Timer.Change(500, -1);
                }
                else
                {
                    string isChecked = "False";
                    isChecked = GetAutoDataCollectStatus(isChecked);
                    if (isChecked == "True")
                    {
                        NetworkUnit unit = m_networkLookup[network].UnitLookup[unitID];
                        type = unit.Type;
                        string pName=GetPageName(type);
                        // The recursive call takes the normal branch as long as the configured
                        // page name is not "AutoMenu".
                        OnSelectUnitMenu(network, unitID, pName);
                    }
                }
            }
            catch (Exception ex) { }
		}

		/// <summary>
		/// Select a new page in the page tree.
		/// </summary>
		/// <param name="sender">fake</param>
		/// <param name="baseValue">Event data</param>
		public void OnSelectUnitPage(object sender, ALRATO.NamedEventArgs baseValue)
		{
			string unitMenu = baseValue.Value("UnitPage", "");
			string network = baseValue.Value("Network", "");
			string unitID = baseValue.Value("UnitID", "");
			if(string.IsNullOrEmpty(unitID)
				&& string.IsNullOrEmpty(network))
				return;

			if (m_SelectedNetwork == network 
				&& m_SelectedUnit == unitID
				&& m_SelectedUnitMenu != null 
				&& m_SelectedUnitMenu == unitMenu)
				return;

			string nodeId = m_networkLookup[network].UnitLookup[unitID].Id;
			DorreviaTree_webBrowser.Document.InvokeScript("selectPage", new Object[] { nodeId, unitMenu });
		}

		/// <summary>
		/// Open a menu for a unit and request parameter data update.
		/// </summary>
		/// <param name="network">Selected network</param>
		/// <param name="unitID">Unit id</param>
		/// <param name="parentId">Id for parent node</param>
		public void OnOpenMenu(string network, string unitID, string parentId)
		{
			// Get Information for the unit
			UnitTypeInfo unitType;
			NetworkUnit currentUnit = m_networkLookup[network].UnitLookup[unitID];
			if (m_ParameterInfo.TryGetValue(currentUnit.Type, out unitType))
			{
				DorreviaTree_webBrowser.Document.InvokeScript("clrMenuSubItems", new string[] { parentId });
				try
				{
					// Reset so the default start menu can be added once during this rebuild.
					isMenuAdded = false;
					BuildMenu(parentId, unitType, currentUnit.ParmInfo, "");
				}
				catch (ParameterMissingException pmex)
				{
					// Clear nodes
					DorreviaTree_webBrowser.Document.InvokeScript("clrMenuSubItems", new string[] { parentId });
					ALRATO.NamedEventArgs data = new ALRATO.NamedEventArgs("Name", pmex.Message,
											 "UnitID", unitID,
                                             "Network", network,
                                             "AckHandler", m_getHandler);
					Syncronized.Event("Unit.Parameter.Request", currentUnit.Type).Raise(this, data);
				}
			}
		}

		#endregion

		#region Build menu system

		/// <summary>
		/// Recursive build menu.
		/// </summary>
		/// <param name="parentId">System id in HTML document.</param>
		/// <param name="TypeInfo">Parameter information / structure.</param>
		/// <param name="parmInfo">Parameter information.</param>
		/// <param name="location">Location in parameter information.</param>
		private void BuildMenu(string parentId, UnitTypeInfo TypeInfo, ParameterData parmInfo, string location)
		{
            IValue parm = null;
			IValue valueAttr;
			string displayName;
            string isChecked = "False";
            isChecked = GetAutoDataCollectStatus(isChecked);
            // The default start menu needs auto data collection to read exactly "True" and a
            // configured entry for this type. It holds an "AutoMenu" node with one child whose id
            // and text come from GetMenuName.
            if (isChecked == "True" && !isMenuAdded)
            {
                string[] menuValue = GetMenuName(TypeInfo.Utype);
                if (menuValue.Length>0&&menuValue[0]!=null)
                {
                    string nodeId = AddUnitMenu(parentId, "AutoMenu", "Default Start Menu");
                    AddUnitMenu(nodeId, menuValue[1], menuValue[0]);
                    isMenuAdded = true;
                }
            }
			if (TypeInfo.Parameter!=null)
			{
				// Object(location) with an empty location yields the top level of the parameter
				// structure.
				IValue parser = TypeInfo.Parameter.Parameter.Attributes.Object(location);

				foreach (KeyValuePair<string, IValue> current in parser.Attributes.Items)
				{
					parm = current.Value;
					if (parm.Type == ObjType.PMGROUP)
					{
						Access access = TypeInfo.Parameter.GetAccessRights(parm.Name, TypeInfo.ProductKey.Access);
						if (access.Display)
						{
							parm.Attributes.Attribute(XML_DISPLAY);
							valueAttr = parm.Attributes.Attribute("dname");

							// Get display name
							displayName = valueAttr != null ? valueAttr.String("", parmInfo) : parm.Name;

								// The group is recorded only after its nested groups have been
								// built, so nested groups reach the dictionaries first.
								BuildMenu(AddUnitMenu(parentId, parm.Name, displayName), TypeInfo, parmInfo, parm.Name);
                                       try     
                                        {  
                                            if (!menuList.Contains(displayName))
                                            {
                                                menuList.Add(displayName);
                                            }
                                            if (!menuDic.ContainsKey(parm.Name))
                                            {
                                                menuDic.Add(parm.Name, displayName);
                                            }
                                            if(!setOfMenuDic.ContainsKey(TypeInfo.Utype))
                                            {
                                                Dictionary<string, string> newdic = new Dictionary<string, string>();
                                                // For example, a group with display name "Settings"
                                                // is stored as "1 >Settings" when it is the first
                                                // for its type, and as "7 > Settings" when it is
                                                // later found under node "7".
                                                newdic.Add(parm.Name, "1"+" >" + displayName);
                                                setOfMenuDic.Add(TypeInfo.Utype, newdic);
                                            }
                                            else
                                            {
                                                Dictionary<string, string> existingValue = setOfMenuDic[TypeInfo.Utype];
                                                if (!existingValue.ContainsKey(parm.Name))
                                                {
                                                    existingValue.Add(parm.Name, parentId+" > " + displayName);
                                                }
                                                setOfMenuDic[TypeInfo.Utype] = existingValue;
                                            }
                                            pType = TypeInfo.Utype;
                                        }
                                        catch (Exception ex) { }
						}
					}
				}
			}
		}
		#endregion

        /// <summary>
        /// Returns a five-element array that is always non-null. Slot 0 gets the inner text and
        /// slot 1 the element name of the first child of the last element named "_" plus the
        /// product type. For example, a type "X" with
        /// &lt;_X&gt;&lt;PageA&gt;Text&lt;/PageA&gt;&lt;/_X&gt; gives {"Text", "PageA", null, null,
        /// null}. When the file is missing or nothing matches, all slots stay null, which callers
        /// detect through menu[0].
        /// </summary>
        private string[] GetMenuName(string productType)
        {
            
            string[] menu=new string[5];
            try
            {
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                xmldoc.Load(fs);

                XmlNodeList allParentNode = xmldoc.GetElementsByTagName("AutoDataCollection");
                XmlNodeList allChildNode = xmldoc.GetElementsByTagName("_"+productType);
                for (int i = 0; i <= allChildNode.Count - 1; i++)
                {
                    menu[0] = allChildNode[i].ChildNodes.Item(0).InnerText;
                    menu[1] = allChildNode[i].ChildNodes.Item(0).Name;
                }
                fs.Close();
            }
            catch (Exception ex) { }
            return menu;
        }

        /// <summary>
        /// Appends the network name as one line to a text file, after blocking the calling thread
        /// for 600 ms. Any failure is ignored.
        /// </summary>
        public void WriteTotextfile(string network)
        {
            try
            {

                using (System.IO.StreamWriter SW = new System.IO.StreamWriter(@"C:\T4C\NetworkName.txt", true))
                {
                    System.Threading.Thread.Sleep(600);
                    SW.WriteLine(network);
                    SW.Close();

                }
            }
            catch (Exception ex) { }

        }
		#region Networks

		/// <summary>
		/// Display falls back to the name when the event has none. A new name gets its network
		/// handler object requested from the registry, a page node, an entry in m_networkLookup and
		/// a saved configuration. A name already present raises Error/Network with
		/// network_already_open instead.
		/// </summary>
		private void OnNewNetwork(object sender, ALRATO.NamedEventArgs baseValue)
		{
            if (DorreviaTree_webBrowser.IsDisposed) return;

			string name = baseValue.Value("Name", "");
			string display = baseValue.Value("Display", name);

			if (!string.IsNullOrEmpty(name))
			{
				if (!m_networkLookup.ContainsKey(name))
				{
					TreeNetworkItem item = new TreeNetworkItem(display);
					FactoryRegistry.GetObject("NetworkHandler", name);
					item.NetworkId = AddNetwork(name, display);
					m_networkLookup.Add(name, item);
					UpdateConfig();
				}
				else
				{
					ALRATO.NamedEventArgs data = new ALRATO.NamedEventArgs("EventID", "network_already_open",
													"Network", display);
					Syncronized.Event("Error", "Network").Raise(this, data);

					Syncronized.Log("Error", "network_already_open");
				}
			}
            
		}

		/// <summary>
		/// Order matters: the network's auto-connect XML entry goes first and the network handler
		/// is told to terminate. The selection is cleared if it pointed here. The page node is
		/// removed, every unit's parameter data is released through Unit.Parameter.Delete, and only
		/// then is the network dropped and the list saved. An unknown name is only logged.
		/// </summary>
		public void OnDeleteNetwork(object sender, ALRATO.NamedEventArgs baseValue)
		{
            isMenuAdded = false;
			if (DorreviaTree_webBrowser.IsDisposed) return;

			// Get name    
			string name = baseValue.Value("Name", "");

			if (!string.IsNullOrEmpty(name))
			{
                RemoveTypeNode(name);
			}

			// Terminate handler
			if (!string.IsNullOrEmpty(name))
			{
				string id = string.Format("Network.{0}", name);
				Syncronized.Event(id, "Terminate").Raise(this, null);

				// Clear selection
				if (m_SelectedNetwork == name)
				{
					m_SelectedNetwork = "";
					m_SelectedUnit = "";
				}

				try
				{
					TreeNetworkItem item = m_networkLookup[name];
					DeleteNetworkItem(item.NetworkId);
					TreeNetworkItem networkItem = m_networkLookup[name];
					foreach (KeyValuePair<string, NetworkUnit> unit in networkItem.UnitLookup)
					{
						ALRATO.NamedEventArgs unitData = new ALRATO.NamedEventArgs("UnitID", unit.Key,
													"Network", name,
													"Type", unit.Value.Type);
						Syncronized.Event("Unit.Parameter.Delete", unit.Value.Type).Raise(this, unitData);
					}
					m_networkLookup.Remove(name);
					UpdateConfig();
				}
				catch (KeyNotFoundException ex)
				{
					EventBus.Log("Exception", "DorreviaTreeControl", string.Format("Network not found {0}.", name), ex);
				}
			}
		}

        /// <summary>
        /// The element name is the network name with backslashes and dots removed, plus "_RTU"; for
        /// example "Net\\1.2" becomes "Net12_RTU". Each matching element is emptied and detached
        /// from Configuration/AutoConnectNetwork. The stream is closed before Save, so the same
        /// file can be written back. Any exception is swallowed and then nothing is saved.
        /// </summary>
        private static void RemoveTypeNode(string networkName)
        {
            try
            {
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(fs);

                string nName = networkName.Replace("\\", "");
                nName=nName.Replace(".","");
                XmlNode parent = xmldoc.SelectSingleNode("Configuration/AutoConnectNetwork");
                XmlNodeList allchildNodes = xmldoc.GetElementsByTagName(nName + "_RTU");
                if (allchildNodes.Count > 0)
                {
                    for (int i = 0; i <= allchildNodes.Count - 1; i++)
                    {
                        allchildNodes[i].RemoveAll();
                        parent.RemoveChild(allchildNodes[i]);
                    }
                }
                fs.Close();
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Blanks the text of the first two children of every TriedBaudRate element and saves the
        /// file; any exception leaves it unchanged.
        /// </summary>
        private static void ClearBaudRate()
        {
            try
            {
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                XmlNodeList allchildNodes;
                int index = 0;
                
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                xmldoc.Load(fs);
                allchildNodes = xmldoc.GetElementsByTagName("TriedBaudRate");
                index = 0;
                for (; index <= allchildNodes.Count - 1; index++)
                {
                    allchildNodes[index].ChildNodes.Item(0).InnerText = "";
                    allchildNodes[index].ChildNodes.Item(1).InnerText = "";
                }
                fs.Close();
                
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
            }
            catch (Exception ex) { }
        }

		#endregion

		#region Logging

		/// <summary>
		/// Manage when logging starts.
		/// </summary>
		/// <param name="sender">Unused.</param>
		/// <param name="baseValue">Log data.</param>
		private void OnStartLogger(object sender, ALRATO.NamedEventArgs baseValue)
		{
			if (DorreviaTree_webBrowser.IsDisposed) return;

			string unitId = baseValue.Value("UnitID", "");
			string network = baseValue.Value("Network", "");
			TreeNetworkItem networkItem;
            NetworkUnit unit;
			if(m_networkLookup.TryGetValue(network, out networkItem)
				&& networkItem.UnitLookup.TryGetValue(unitId, out unit))
			{
                DorreviaTree_webBrowser.Document.InvokeScript("setNodeName", new string[] { unit.Id, string.Format("{0} {1}", unit.Name, Resources.MMIPlug_in.DTC_Logger) });
			}
		}

		/// <summary>
		/// Manage when logging stops.
		/// </summary>
		/// <param name="sender">Unused.</param>
		/// <param name="baseValue">Log data.</param>
		private void OnStopLogger(object sender, ALRATO.NamedEventArgs baseValue)
		{
            if (DorreviaTree_webBrowser.IsDisposed) return;

			string unitId = baseValue.Value("UnitID", "");
			string network = baseValue.Value("Network", "");
			TreeNetworkItem networkItem;
			NetworkUnit unit;
			if (m_networkLookup.TryGetValue(network, out networkItem)
				&& networkItem.UnitLookup.TryGetValue(unitId, out unit))
			{
                DorreviaTree_webBrowser.Document.InvokeScript("setNodeName", new string[] { unit.Id, unit.Name });
			}
		}

		#endregion

		#region Units

		/// <summary>
		/// Append a new unit to the tree structure.
		/// </summary>
		/// <param name="sender">Unused.</param>
		/// <param name="baseValue">Information of the new unit.</param>
		/// <remarks>
		/// { "UnitID", strings[1] },
		/// { "Network", network },
		/// { "Type", strings[0] },
		/// { "Display", display }.
		/// </remarks>
		private void OnNewUnit(object sender, ALRATO.NamedEventArgs baseValue)
		{
            if (DorreviaTree_webBrowser.IsDisposed) return;

			// Get network
			string network = baseValue.Value("Network", "");
            auto_Network = network;
            string unitId = baseValue.Value("UnitID", "");
            auto_Unit = unitId;
            string unitType = baseValue.Value("Type", "");
            auto_Type = unitType;

            if (string.IsNullOrEmpty(network))
			{
				EventBus.Log("Error", "DorreviaTreeControl", "An OnNewUnit event without a network name!");
				return;
			}

			// Unit type
			string type = baseValue.Value("Type", "");
			if (string.IsNullOrEmpty(type))
			{
				EventBus.Log("Error", "DorreviaTreeControl", "An OnNewUnit event without a type name!");
				return;
			}

			try
			{
                string treeId;

				// Check data information
				UnitTypeInfo unitTypeInfo;
				// The cache is searched by the raw type but filled under ProductTypeID(type), and
				// only when the key is valid and that id is still free. Each cached type also gets
				// a Parameter.Object subscription so OnParameterDefinition can store its
				// definition.
				if (!m_ParameterInfo.TryGetValue(type, out unitTypeInfo))
				{
					unitTypeInfo = new UnitTypeInfo(type);

					// Remember loaded type
					if (unitTypeInfo.IsOk && !m_ParameterInfo.ContainsKey(unitTypeInfo.ProductKey.ProductTypeID(type)))
					{
						m_ParameterInfo[unitTypeInfo.ProductKey.ProductTypeID(type)] = unitTypeInfo;
                        unitTypeInfo.Handler = Syncronized.Subscribe("Parameter.Object", unitTypeInfo.ProductKey.ProductTypeID(type), new ALRATO.NamedEventHandler(OnParameterDefinition));
					}
				}

				if (unitTypeInfo.IsOk)
				{
					// Test network exist
					TreeNetworkItem networkItem;
					if (m_networkLookup.TryGetValue(network, out networkItem))
					{
						string unitID = baseValue.Value("UnitID", "");
						// A unit id that is already in the network is skipped, so a repeated event
						// adds no second node.
						if (!networkItem.UnitLookup.ContainsKey(unitID))
						{
							string display = baseValue.Value("Display", unitID);
							if (string.IsNullOrEmpty(unitID))
							{
								EventBus.Log("Error", "DorreviaTreeControl", "An OnNewUnit event without a unit name!");
								return;
							}

							string productName = baseValue.Value("ProductName", type);

							object _info = null;
							StringDictionary info = baseValue.Value("Info", _info) as StringDictionary;
							// When the event's Info dictionary has a node address, it is converted
							// to int and shown by the page; otherwise an empty address is sent.
							if (info != null && info.ContainsKey("nodeaddress"))
							{
								int nodeAdd = Convert.ToInt32(info["nodeaddress"]);
								treeId = AddUnit(network, unitID, display, nodeAdd);
							}
							else
							{
								treeId = AddUnit(network, unitID, display);
							}

							// Add unit
							NetworkUnit unit = new NetworkUnit(treeId, unitTypeInfo.ProductKey.ProductTypeID(type), productName, display);
							networkItem.UnitLookup.Add(unitID, unit);

							// Load parameter info.
							FactoryRegistry.GetObject("ParameterFileHandler", unitTypeInfo.ProductKey.ProductTypeID(type));

							// Add message stop/start logging
							unit.startLogHandler = Syncronized.Subscribe("UnitLog.Start", unitID, m_startLoggerHandler);
							unit.stopLogHandler = Syncronized.Subscribe("UnitLog.Stop", unitID, m_stopLoggerHandler);

							// The original event arguments are forwarded unchanged to whoever
							// handles this product type's parameters.
							Syncronized.Event("Unit.Parameter.New", unitTypeInfo.ProductKey.ProductTypeID(type)).Raise(this, baseValue);
						}
					}
				}
				else
				{
					// An invalid product key shows a placeholder node that is not recorded in
					// UnitLookup, so it cannot be selected as a unit.
					AddUnit(network, "NOKEY", "Access Denied!");
				}
                // Auto-open runs after every event that got this far, even when the unit already
                // existed or the key was invalid. It needs auto collection "TRUE" (any case), a
                // configured menu for the type and the Menu flag "TRUE"; then the configured page
                // is opened through OnSelectUnitMenu.
                try
                {
                    string isAutoChecked = "False";
                    string isMenuChecked = "False";
                    isAutoChecked = GetAutoDataCollectStatus(isAutoChecked);
                    isMenuChecked = GetAutoDataCollectMenu(isMenuChecked);
                    if (isAutoChecked.ToUpper()== "TRUE")
                    {
                        string[] menuValue = GetMenuName(baseValue.Value("Type", ""));
                        if (menuValue.Length > 0 && menuValue[0] != null)
                        {
                            if (!string.IsNullOrEmpty(isMenuChecked) && isMenuChecked.ToUpper() == "TRUE")
                            {
                                string pageName = GetPageName(baseValue.Value("Type", ""));
                                OnSelectUnitMenu(network, baseValue.Value("UnitID", ""), pageName);
                                isAutoChecked = "False";
                            }
                        }
                    }
                }
                catch (Exception ex) { }
			}
			catch (KeyNotFoundException ex)
			{
				EventBus.Log("Exception", "DorreviaTreeControl", string.Format("Network not found {0}.", network), ex);
			}
		}
        
        /// <summary>
        /// Returns the element name of the first child of the last "_" plus type element, or ""
        /// when none matches. A missing file throws to the caller, and both callers catch it.
        /// </summary>
        private string GetPageName(string productType)
        {
            XmlDataDocument xmldoc = new XmlDataDocument();
            xmldoc.XmlResolver = null;

            string pName=string.Empty;
            FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            xmldoc.Load(fs);

            XmlNodeList allParentNode = xmldoc.GetElementsByTagName("AutoDataCollection");
            XmlNodeList allChildNode = xmldoc.GetElementsByTagName("_" + productType);
            for (int i = 0; i <= allChildNode.Count - 1; i++)
            {
                pName = allChildNode[i].ChildNodes.Item(0).Name;
               
            }
            
            fs.Close();
            return pName;
        }


        /// <summary>
        /// Returns the inner text of the last child named "checked" (any case) under any
        /// AutoDataCollection element. The argument is returned unchanged when the file cannot be
        /// read or no such child exists. Callers compare the text differently: BuildMenu and
        /// OnSelectUnitMenu need exactly "True", while OnNewUnit ignores case.
        /// </summary>
        private static string GetAutoDataCollectStatus(string isChecked)
        {
            XmlDataDocument xmldoc = new XmlDataDocument();
            xmldoc.XmlResolver = null;
            try
            {
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                xmldoc.Load(fs);

                XmlNodeList allParentNode = xmldoc.GetElementsByTagName("AutoDataCollection");
                for (int i = 0; i <= allParentNode.Count - 1; i++)
                {
                    if (allParentNode[i].ChildNodes.Count > 0)
                    {
                        for (int k = 0; k <= allParentNode[i].ChildNodes.Count - 1; k++)
                        {
                            if (allParentNode[i].ChildNodes.Item(k).Name.ToUpper() == "checked".ToUpper())
                            {
                                isChecked = allParentNode[i].ChildNodes.Item(k).InnerText;
                            }
                        }
                    }
                }
                fs.Close();
            }
            catch (Exception ex) { }
            return isChecked;
        }

        /// <summary>
        /// Same search as GetAutoDataCollectStatus, but for a child named "Menu"; OnNewUnit uses it
        /// as the flag for opening the configured page automatically.
        /// </summary>
        private static string GetAutoDataCollectMenu(string isChecked)
        {
            XmlDataDocument xmldoc = new XmlDataDocument();
            xmldoc.XmlResolver = null;
            try
            {
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                xmldoc.Load(fs);

                XmlNodeList allParentNode = xmldoc.GetElementsByTagName("AutoDataCollection");
                for (int i = 0; i <= allParentNode.Count - 1; i++)
                {
                    if (allParentNode[i].ChildNodes.Count > 0)
                    {
                        for (int k = 0; k <= allParentNode[i].ChildNodes.Count - 1; k++)
                        {
                            if (allParentNode[i].ChildNodes.Item(k).Name.ToUpper() == "Menu".ToUpper())
                            {
                                isChecked = allParentNode[i].ChildNodes.Item(k).InnerText;
                            }
                        }
                    }
                }
                fs.Close();
            }
            catch (Exception ex) { }
            return isChecked;
        }

		/// <summary>
		/// Network, unit id and type are all required; a pair that is not in the tree is ignored
		/// without logging.
		/// </summary>
		private void OnDeleteUnit(object sender, ALRATO.NamedEventArgs baseValue)
		{
            isMenuAdded = false;
			if (DorreviaTree_webBrowser.IsDisposed) return;

			// Get network
			string network = baseValue.Value("Network", "");
			if (string.IsNullOrEmpty(network))
			{
				EventBus.Log("Error", "DorreviaTreeControl", "An OnDeleteUnit event without a network name!");
				return;
			}

			// Get unit id
			string unitID = baseValue.Value("UnitID", "");
			if (string.IsNullOrEmpty(unitID))
			{
				EventBus.Log("Error", "DorreviaTreeControl", "An OnDeleteUnit event without a unit name!");
				return;
			}

			// Get unit type
			string type = baseValue.Value("Type", "");
			if (string.IsNullOrEmpty(type))
			{
				EventBus.Log("Error", "DorreviaTreeControl", "An OnDeleteUnit event without a type name!");
				return;
			}

			try
			{
				TreeNetworkItem networkItem;
				NetworkUnit currentUnit;
				if (m_networkLookup.TryGetValue(network, out networkItem)
					&& networkItem.UnitLookup.TryGetValue(unitID, out currentUnit))
				{
					// Get type id
					ProductKeys productKeys = FactoryRegistry.GetObject("ProductKeys") as ProductKeys;
					// The parameter data is released only when the registry knows a product key
					// for the raw type, because the event is keyed by that key's product type id.
					string keySymbol = productKeys.Lookup(type);
					if (!string.IsNullOrEmpty(keySymbol))
					{
						// Load product key
						ProductKey key = new ProductKey(keySymbol);
						Syncronized.Event("Unit.Parameter.Delete", key.ProductTypeID(type)).Raise(this, baseValue);
					}

					// The page node goes first, then the unit and its logger subscriptions.
					// refreshItems then lets the page redraw the network's remaining units.
					DeleteNetworkItem(currentUnit.Id);
					networkItem.UnitLookup.Remove(unitID);
					Syncronized.UnSubscribe(currentUnit.startLogHandler);
					Syncronized.UnSubscribe(currentUnit.stopLogHandler);

					DorreviaTree_webBrowser.Document.InvokeScript("refreshItems", new string[] { networkItem.NetworkId });
				}
			}
			catch (KeyNotFoundException ex)
			{
				EventBus.Log("Exception", "DorreviaTreeControl", string.Format("Network/unit not found {0}/{1}.", network, unitID), ex);
			}
		}

		/// <summary>
		/// A new parameter structure have been loaded.
		/// </summary>
		/// <param name="sender">Unused.</param>
		/// <param name="baseValue">Parameter information.</param>
		private void OnParameterDefinition(object sender, ALRATO.NamedEventArgs baseValue)
		{
			if (DorreviaTree_webBrowser.IsDisposed) return;

			// Get information
			Object _parameter = null;
			IParameter parameter = baseValue.Value("Parameter", _parameter) as IParameter;
			UnitTypeInfo info;
			string type = baseValue.Value("Type", ""); ;
			if (parameter != null)
			{
				if (m_ParameterInfo.TryGetValue(type, out info) && info.Parameter != null)
				{
					if (parameter != m_ParameterInfo[type].Parameter)
					{
						m_ParameterInfo[type].Parameter = parameter;
						m_SelectedUnitMenu = null;

						// Clear tree
						DorreviaTree_webBrowser.Document.InvokeScript("clrAllSubItems", new String[0]);
					}
				}
				else
				{
					m_ParameterInfo[type].Parameter = parameter;
				}
			}
		}

		/// <summary>
		/// Product Key list loaded.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="baseValue">Product key list.</param>
		private void OnProductKeyList(object sender, ALRATO.NamedEventArgs baseValue)
		{
			if (DorreviaTree_webBrowser.IsDisposed) return;

			// Update networks
			foreach (KeyValuePair<string, TreeNetworkItem> item in m_networkLookup)
			{
				foreach (string unit in item.Value.UnitLookup.Keys)
				{
					ALRATO.NamedEventArgs data = new ALRATO.NamedEventArgs("UnitID", unit,
											"Network", item.Key);
					string terminateID = string.Format("Network.{0}", item.Key);
					Syncronized.Event(terminateID, "RefreshNode").Raise(this, data);
				}
			}

			// Update networks unit
			foreach (UnitTypeInfo unit in m_ParameterInfo.Values)
			{
				Syncronized.UnSubscribe(unit.Handler);
				unit.Parameter = null;
				unit.Handler = null;
			}
			m_ParameterInfo.Clear();
		}

		#endregion

		#region Common

		/// <summary>
		/// A missing Status is treated as false, so the network is then drawn as disconnected;
		/// unknown names are ignored.
		/// </summary>
		private void OnConnectedNetwork(object sender, ALRATO.NamedEventArgs baseValue)
		{
            if (DorreviaTree_webBrowser.IsDisposed) return;

			string name = baseValue.Value("Network", "");
			TreeNetworkItem item;

			// Try open item
			if (m_networkLookup.TryGetValue(name, out item))
			{
				// Connection status ?
				if(baseValue.Value("Status", false))
					DorreviaTree_webBrowser.Document.InvokeScript("connectedNetwork", new string[] { item.NetworkId });
				else
					DorreviaTree_webBrowser.Document.InvokeScript("disconnectedNetwork", new string[] { item.NetworkId });
			}
		}

        /// <summary>
        /// Detaches the first "_RTU" element for the network, with the name reduced as in
        /// RemoveTypeNode, and saves the file. Any exception is swallowed and nothing is saved.
        /// </summary>
        private static void RemoveNetworkNode(string networkName, string bdrate)
        {
            try
            {
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(fs);

                string nName = networkName.Replace("\\", "");
                nName = nName.Replace(".", "");
                XmlElement childnode = xmldoc.CreateElement(nName + "_RTU");
                childnode.InnerText = bdrate;


                XmlNode parent = xmldoc.SelectSingleNode("Configuration/AutoConnectNetwork");
                XmlNodeList parentsearch = xmldoc.GetElementsByTagName(nName + "_RTU");

                parent.RemoveChild(parentsearch[0]);
                
                fs.Close();
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Sets the baud-rate text of the network's "_RTU" element, or inserts a new element before
        /// the last child of AutoConnectNetwork. When that parent has no children, LastChild is
        /// null and InsertBefore appends at the end.
        /// </summary>
        private static void AddNetworkNode(string networkName, string bdrate)
        {
            try
            {
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(fs);
                string nName = networkName.Replace("\\", "");
                nName = nName.Replace(".", "");
                XmlElement childnode = xmldoc.CreateElement(nName + "_RTU");
                childnode.InnerText = bdrate;
                
                
                XmlNode parent = xmldoc.SelectSingleNode("Configuration/AutoConnectNetwork");
                XmlNodeList parentsearch = xmldoc.GetElementsByTagName(nName + "_RTU");

                if (parentsearch.Count > 0)
                {
                    parentsearch[0].InnerText = bdrate;
                }
                else
                {
                    parent.InsertBefore(childnode, parent.LastChild);
                }
                fs.Close();
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Returns true only when the first "checked" child found under AutoConnectNetwork has the
        /// text TRUE in any case; any other value, a missing entry or any exception gives false.
        /// </summary>
        private static bool GetAutoConnectStatus()
        {
            try
            {
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                XmlNodeList allParentNode;
                int index = 0;

                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                xmldoc.Load(fs);

                allParentNode = xmldoc.GetElementsByTagName("AutoConnectNetwork");
                index = 0;
                for (; index <= allParentNode.Count - 1; index++)
                {
                    for (int k = 0; k <= allParentNode[index].ChildNodes.Count; k++)
                    {
                        if (allParentNode[index].ChildNodes.Item(k).Name.ToUpper() == "checked".ToUpper())
                        {
                            string connectChecker = allParentNode[index].ChildNodes.Item(k).InnerText;
                            fs.Close();
                            if (connectChecker.ToUpper() == "TRUE")
                            {
                                return true;
                            }
                            return false;
                        }
                    }
                }

            }
            catch (Exception ex) { }
            return false;
        }

		/// <summary>
		/// Asks the selected network's handler, addressed as "Network.&lt;name&gt;", to scan again.
		/// </summary>
		private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string id = string.Format("Network.{0}", m_SelectedNetwork);
			Syncronized.Event(id, "Rescan").Raise(this, null);
		}

		/// <summary>
		/// Raises the same Network/Delete event that OnDeleteNetwork handles, so disconnecting goes
		/// through the normal removal path.
		/// </summary>
		private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (m_SelectedNetwork != null)
			{
				ALRATO.NamedEventArgs data = new ALRATO.NamedEventArgs("Name", m_SelectedNetwork);
				Syncronized.Event("Network", "Delete").Raise(this, data);
			}
		}

		private void refreshToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			if (m_SelectedNetwork != null)
			{
				ALRATO.NamedEventArgs data = new ALRATO.NamedEventArgs("Name", m_SelectedNetwork);
				Syncronized.Event("Network", "Delete").Raise(this, data);
			}
		}

		#endregion

		#region Units



		/// <summary>
		/// Asks the selected network's handler to refresh the selected unit's node.
		/// </summary>
		private void refreshUnit_ToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			if (m_SelectedNetwork != null && m_SelectedUnit != "")
			{
				ALRATO.NamedEventArgs data = new ALRATO.NamedEventArgs("UnitID", m_SelectedUnit,
										"Network", m_SelectedNetwork);
				string id = string.Format("Network.{0}", m_SelectedNetwork);
				Syncronized.Event(id, "RefreshNode").Raise(this, data);
			}
		}

		/// <summary>
		/// After confirmation, the worker thread only posts DownloadParameterDefinitions back to
		/// this control's thread. That posted call runs inside the message loop of the modal
		/// progress dialog shown next, and OnUnitError closes the dialog when a result event
		/// arrives.
		/// </summary>
		private void downloadToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(this, Resources.MMIPlug_in.DLP_DownloadParameterDefinitions,
												Resources.MMIPlug_in.DLP_DownloadParameterDefinitionsHeader,
												MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
			{
				messageForm = new MessageForm("downloading");				
				Thread thr = new Thread(new ThreadStart(RunInThread));
				thr.Start();
				messageForm.ShowDialog();
			}
		}

		/// <summary>
		/// Runs on the worker thread; BeginInvoke queues the call on the control's thread and
		/// returns at once.
		/// </summary>
		public void RunInThread()
		{
			MyDelagate del = new MyDelagate(this.DownloadParameterDefinitions);
            this.BeginInvoke(del);
		}
		public delegate void MyDelagate();

		/// <summary>
		/// Handler request parameter file be downloaded.
		/// </summary>
        private void DownloadParameterDefinitions()
		{
			TreeNetworkItem networkItem;
			NetworkUnit currentUnit;
			if (m_networkLookup.TryGetValue(m_SelectedNetwork, out networkItem)
				&& networkItem.UnitLookup.TryGetValue(m_SelectedUnit, out currentUnit))
			{ 
				string type = m_networkLookup[m_SelectedNetwork].UnitLookup[m_SelectedUnit].Type;
				ALRATO.NamedEventArgs data = new ALRATO.NamedEventArgs("UnitID", m_SelectedUnit,
										"Network", m_SelectedNetwork,
										"Type", type);

				// Click on source, to avoid new click's on product key handler ?!
				currentUnit.ErrorHandler = Syncronized.Subscribe("Error.unit", m_SelectedUnit, new ALRATO.NamedEventHandler(OnUnitError));
				string id = string.Format("Network.{0}", m_SelectedNetwork);
				Syncronized.Event(id, "Download.Parameter.File").Raise(this, data);

				downloadToolStripMenuItem.Enabled = false;
			}
		}

		#endregion

		#region Navigation action

		/// <summary>
		/// A new subscriber to OnSelectNetwork.
		/// </summary>
		public void OnSubscribeSelectNetwork(object sender, ALRATO.NamedEventArgs baseValue)
		{
			// Any currtent network set more ?
			if (baseValue.Value("Added", false)
				&& !string.IsNullOrEmpty(m_SelectedNetwork))
			{
				// Retrieve event handler
				Object _handler = null;
				EventHandler handler = baseValue.Value("Handler", _handler) as EventHandler;
				if (handler != null)
				{
					// Simulate event
					ALRATO.NamedEventArgs data = new ALRATO.NamedEventArgs("Network", m_SelectedNetwork);
					handler(this, data);
				}
			}
		}

		/// <summary>
		/// A new subscriber to OnSelectUnit.
		/// </summary>
		public void OnSubscribeSelectUnit(object sender, ALRATO.NamedEventArgs baseValue)
		{
			// Any currtent unit set more ?
			if (baseValue.Value("Added", false)
				&& !string.IsNullOrEmpty(m_SelectedUnit))
			{
				// Retrieve event handler
				Object _handler = null;
				EventHandler handler = baseValue.Value("Handler", _handler) as EventHandler;
				if (handler != null)
				{
					// Simulate event
					string type = m_networkLookup[m_SelectedNetwork].UnitLookup[m_SelectedUnit].Type;
					ALRATO.NamedEventArgs data = new ALRATO.NamedEventArgs("Network", m_SelectedNetwork,
											"Type", type,
											"UnitID", m_SelectedUnit);
					handler(this, data);
				}
			}
		}

		#endregion

		#region Unit error

		/// <summary>
		/// Only the four download result ids close the progress dialog, show a message and remove
		/// the unit's error handler. Any other id leaves both in place. The download item is
		/// enabled again whenever the reporting unit is the selected one, for any id.
		/// </summary>
		private void OnUnitError(object sender, ALRATO.NamedEventArgs baseValue)
		{
            if (DorreviaTree_webBrowser.IsDisposed) return;


			// Get data
			string eventID = baseValue.Value("EventID", "");
			TreeNetworkItem networkItem;
            NetworkUnit currentUnit;
			string unitId = baseValue.Value("UnitID", "");
			string network = baseValue.Value("Network", "");
			if (m_networkLookup.TryGetValue(network, out networkItem)
				&& networkItem.UnitLookup.TryGetValue(unitId, out currentUnit))
			{ 
				string message;
				switch (eventID)
				{
					case "download_succeded":
						messageForm.Close();
						messageForm.Hide();
						message = string.Format(Resources.MMIPlug_in.DLP_DownloadSuccess,
													baseValue.Value("UnitID", ""));
						MessageBox.Show(this, message,
											Resources.MMIPlug_in.DLP_DownloadSuccessHeader,
											MessageBoxButtons.OK, MessageBoxIcon.Information);

						// Remove error handler
						Syncronized.UnSubscribe(currentUnit.ErrorHandler);
						currentUnit.ErrorHandler = null;
						break;
					case "download_transfer_error":
						messageForm.Close();
						messageForm.Hide();
						message = string.Format(Resources.MMIPlug_in.DLP_DownloadTransferError,
													baseValue.Value("UnitID", ""));
						MessageBox.Show(this, message,
											Resources.MMIPlug_in.DLP_DownloadFailedHeader,
											MessageBoxButtons.OK, MessageBoxIcon.Error);

						// Remove error handler
						Syncronized.UnSubscribe(currentUnit.ErrorHandler);
						currentUnit.ErrorHandler = null;
						break;
					case "download_io_error":
						messageForm.Close();
						messageForm.Hide();
						message = string.Format(Resources.MMIPlug_in.DLP_DownloadIOError,
													baseValue.Value("UnitID", ""));
						MessageBox.Show(this, message,
											Resources.MMIPlug_in.DLP_DownloadFailedHeader,
											MessageBoxButtons.OK, MessageBoxIcon.Error);

						// Remove error handler
						Syncronized.UnSubscribe(currentUnit.ErrorHandler);
						currentUnit.ErrorHandler = null;
						break;
					case "download_error":
						messageForm.Close();
						messageForm.Hide();
						message = string.Format(Resources.MMIPlug_in.DLP_DownloadError,
													baseValue.Value("UnitID", ""));
						MessageBox.Show(this, message,
											Resources.MMIPlug_in.DLP_DownloadFailedHeader,
											MessageBoxButtons.OK, MessageBoxIcon.Error);

						// Remove error handler
						Syncronized.UnSubscribe(currentUnit.ErrorHandler);
						currentUnit.ErrorHandler = null;
						break;
				}

				// If currend unit selected, enble download again
				if (m_SelectedUnit == unitId)
					downloadToolStripMenuItem.Enabled = true;
			}
		}

		#endregion

		/// <summary>
		/// Tells the page to draw its selection as inactive when focus leaves this control; OnEnter
		/// below reverses it.
		/// </summary>
		private void DorreviaTreeControl_Leave(object sender, EventArgs e)
		{
            if (DorreviaTree_webBrowser.IsDisposed) return;

			DorreviaTree_webBrowser.Document.InvokeScript("setSelectedBlured", new String[0]);
		}

		private void DorreviaTreeControl_Enter(object sender, EventArgs e)
		{
            if (DorreviaTree_webBrowser.IsDisposed) return;

			DorreviaTree_webBrowser.Document.InvokeScript("setSelectedNoBlured", new String[0]);
		}

		/// <summary>
		/// Runs when the focus timer fires, through the wrapper made with WrapTimer in the
		/// constructor.
		/// </summary>
		private void OnFocusHandler(object state)
		{
			Focus();
		}

		#region Network context menu

		/// <summary>
		/// Properties button, open the add unit dialog for the selected network.
		/// </summary>
		private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			AddUnitDlg dlg = new AddUnitDlg(m_SelectedNetwork);
			dlg.ShowDialog(this);
		}

		#endregion

		#region Parameter value request functionality

		/// <summary>
		/// A parameter value request have been recieved
		/// </summary>
		/// <param name="sender">Unused.</param>
		/// <param name="baseValue">Network, Unit and parameter value collection.</param>
		private void OnGetParameter(object sender, ALRATO.NamedEventArgs baseValue)
		{
            if (DorreviaTree_webBrowser.IsDisposed) return;

			bool ack = baseValue.Value("Ack", false);
            if (ack)
            {
                Object _values = null;
                string network = baseValue.Value("Network", "");
                string unitID = baseValue.Value("UnitID", "");
				// Get unit
				NetworkUnit unit = m_networkLookup[network].UnitLookup[unitID];

				// Update parameter values
				unit.ParmInfo.Values = baseValue.Value("ValueList", _values) as Dictionary<String, ParameterDataItem>;

				// Handle node
				DorreviaTree_webBrowser.Document.InvokeScript("handleNode", new String[] { unit.Id });
			}
		}

		#endregion

		#region Product type errors

		/// <summary>
		/// Manage product key errors.
		/// </summary>
		/// <param name="sender">Unused.</param>
		/// <param name="baseValue">Error data.</param>
		private void OnErrorProductType(object sender, ALRATO.NamedEventArgs baseValue)
		{
			string eventID = baseValue.Value("EventID", "");

			// test if form open
			if (!Visible)
				return;

			string unitType;

			switch (eventID)
			{
				// Loading a parameter file failed.
				case "parameter_file_load_failed":
					unitType = baseValue.Value("UnitType", "");
					MessageBox.Show(this, 
                                    string.Format(Resources.MMIPlug_in.DTC_LoadInvalidData, unitType), 
                                    Resources.MMIPlug_in.IPF_LoadInvalidDataHeader, 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Error);
					break;
			}
		}

		#endregion

        /// <summary>
        /// Builds the list for the configure dialog from the menus recorded for pType. Each "id
        /// &gt; name" value is split on '&gt;'. When the id is a known menu node, its text is put
        /// in front, so "7 &gt; Settings" with node 7 "Device" becomes "Device &gt;  Settings".
        /// Because NewTreeId never issues 1, entries with the prefix "1" show only the name. Any
        /// exception means no dialog is shown.
        /// </summary>
        private void configureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Dictionary<string, string> openmenus = new Dictionary<string, string>();
           
            try
            {
                if(setOfMenuDic.Count>0&&setOfMenuDic.ContainsKey(pType))
                {
                    
                    Dictionary<string,string> menu_Dic= setOfMenuDic[pType];
                    foreach (string key in menu_Dic.Keys)
                    {
                        if (menu_Dic[key].Contains(">"))
                        {
                            string mName = string.Empty;
                            string strIds = menu_Dic[key];
                            if (!string.IsNullOrEmpty(strIds))
                            {
                                string[] arrIds = strIds.Split('>');
                               
                                if (arrIds.Length > 0)
                                {
                                    int rootmenu = Int32.Parse(arrIds[0]);
                                    if (menuIdNameDic.Count > 0 && menuIdNameDic.ContainsKey(rootmenu))
                                    {
                                        mName = menuIdNameDic[rootmenu];
                                    }
                                }
                                if(!string.IsNullOrEmpty(mName))
                                {
                                    openmenus.Add(key, mName+" > "+arrIds[1]);
                                }
                                else
                                {
                                    openmenus.Add(key, arrIds[1]);
                                }
                           }
                        }
                    }
                    ConfigureAutoDataCollectionMenu t = new ConfigureAutoDataCollectionMenu(openmenus, pType);
                    t.ShowDialog(this);
                    t.Dispose();
                }
          
           }
            catch(Exception ex)
            {
                
            }
            
            


        }

        /// <summary>
        /// Each time the unit menu opens, the configure item is shown only while
        /// AutoDataCollection's "checked" text is TRUE in any case. Otherwise the item is hidden
        /// and the stored menu entry for pType is emptied from the XML file. Any exception leaves
        /// the item as it was.
        /// </summary>
        private void Unit_contextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                XmlNodeList allParentNode;
                int index = 0;

                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                xmldoc.Load(fs);

                allParentNode = xmldoc.GetElementsByTagName("AutoDataCollection");
                index = 0;
                for (; index <= allParentNode.Count - 1; index++)
                {
                    for (int k = 0; k <= allParentNode[index].ChildNodes.Count; k++)
                    {
                        if (allParentNode[index].ChildNodes.Item(k).Name.ToUpper() == "checked".ToUpper())
                        {
                            string connectChecker = allParentNode[index].ChildNodes.Item(k).InnerText;
                            fs.Close();
                            if (connectChecker.ToUpper() == "TRUE")
                            {
                                configureToolStripMenuItem.Visible = true;
                                break;
                            }
                            else
                            {
                                configureToolStripMenuItem.Visible = false;
                                RemoveAutoCollectNode();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Removes the children and attributes of every "_" plus pType element but keeps the
        /// elements, so GetMenuName and GetPageName then find nothing for that type. Exceptions are
        /// not caught here and reach the caller's catch.
        /// </summary>
        private void RemoveAutoCollectNode()
        {
            XmlDataDocument xmldoc = new XmlDataDocument();
            xmldoc.XmlResolver = null;
            FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            xmldoc.Load(fs);

            XmlNodeList ListselectedNode = xmldoc.GetElementsByTagName("_" + pType);
            if (ListselectedNode.Count > 0)
            {
                for (int j = 0; j <= ListselectedNode.Count - 1; j++)
                {
                    ListselectedNode[j].RemoveAll();
                }
            }
            fs.Close();
            xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
        }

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

		#region Component Designer generated code

		/// <summary>
		/// Creates the browser and both context menus, applies the localized texts and layout from
		/// the resources, and wires each menu item's Click, plus the unit menu's Opening, to the
		/// handlers above.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DorreviaTreeControl));
			this.DorreviaTree_webBrowser = new System.Windows.Forms.WebBrowser();
			this.Network_contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.disconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.Unit_contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.refreshUnit_ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.downloadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.configureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.Network_contextMenuStrip.SuspendLayout();
			this.Unit_contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// DorreviaTree_webBrowser
			// 
			resources.ApplyResources(this.DorreviaTree_webBrowser, "DorreviaTree_webBrowser");
			this.DorreviaTree_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.DorreviaTree_webBrowser.Name = "DorreviaTree_webBrowser";
			// 
			// Network_contextMenuStrip
			// 
			this.Network_contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.refreshToolStripMenuItem,
				this.disconnectToolStripMenuItem,
				this.propertiesToolStripMenuItem});
			this.Network_contextMenuStrip.Name = "Network_contextMenuStrip";
			resources.ApplyResources(this.Network_contextMenuStrip, "Network_contextMenuStrip");
			// 
			// refreshToolStripMenuItem
			// 
			this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
			resources.ApplyResources(this.refreshToolStripMenuItem, "refreshToolStripMenuItem");
			this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
			// 
			// disconnectToolStripMenuItem
			// 
			this.disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
			resources.ApplyResources(this.disconnectToolStripMenuItem, "disconnectToolStripMenuItem");
			this.disconnectToolStripMenuItem.Click += new System.EventHandler(this.disconnectToolStripMenuItem_Click);
			// 
			// propertiesToolStripMenuItem
			// 
			this.propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
			resources.ApplyResources(this.propertiesToolStripMenuItem, "propertiesToolStripMenuItem");
			this.propertiesToolStripMenuItem.Click += new System.EventHandler(this.propertiesToolStripMenuItem_Click);
			// 
			// Unit_contextMenuStrip
			// 
			this.Unit_contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.refreshUnit_ToolStripMenuItem1,
				this.toolStripSeparator1,
				this.downloadToolStripMenuItem,
				this.configureToolStripMenuItem});
			this.Unit_contextMenuStrip.Name = "Unit_contextMenuStrip";
			resources.ApplyResources(this.Unit_contextMenuStrip, "Unit_contextMenuStrip");
			this.Unit_contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.Unit_contextMenuStrip_Opening);
			// 
			// refreshUnit_ToolStripMenuItem1
			// 
			this.refreshUnit_ToolStripMenuItem1.Name = "refreshUnit_ToolStripMenuItem1";
			resources.ApplyResources(this.refreshUnit_ToolStripMenuItem1, "refreshUnit_ToolStripMenuItem1");
			this.refreshUnit_ToolStripMenuItem1.Click += new System.EventHandler(this.refreshUnit_ToolStripMenuItem1_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// downloadToolStripMenuItem
			// 
			this.downloadToolStripMenuItem.Name = "downloadToolStripMenuItem";
			resources.ApplyResources(this.downloadToolStripMenuItem, "downloadToolStripMenuItem");
			this.downloadToolStripMenuItem.Click += new System.EventHandler(this.downloadToolStripMenuItem_Click);
			// 
			// configureToolStripMenuItem
			// 
			this.configureToolStripMenuItem.Name = "configureToolStripMenuItem";
			resources.ApplyResources(this.configureToolStripMenuItem, "configureToolStripMenuItem");
			this.configureToolStripMenuItem.Click += new System.EventHandler(this.configureToolStripMenuItem_Click);
			// 
			// DorreviaTreeControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.DorreviaTree_webBrowser);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.Name = "DorreviaTreeControl";
			this.Network_contextMenuStrip.ResumeLayout(false);
			this.Unit_contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
