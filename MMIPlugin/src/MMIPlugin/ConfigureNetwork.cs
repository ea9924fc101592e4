/*
 * A Windows Forms dialog that sets up a new controller link, either on a serial port (driver path
 * "\\.\" plus the port name, protocol Modbus/RTU) or over TCP/IP (driver name "host port n",
 * protocol Modbus/TCP). drawControls asks the driver for its option table and builds a label and
 * an editor for the baud rate and node range; every other option is kept for the advanced-settings
 * dialog. Picking an entry in the connection list reloads the editors from the driver. Each editor
 * writes its key and value into m_Settings through its change handler, and OK applies m_Settings
 * to the driver, stores the link in SystemConfiguration and raises "New" on the "Network" event
 * bus. The port list is rebuilt each time the list is dropped down, and TCP link names reuse the
 * first free suffix n, found by probing the driver registry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Net;
using System.Windows.Forms;
using MMIPlugin;
using System.Collections.Specialized;
using CoreModules;
using ALRATO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.IO.Ports;
using System.Collections;
using MMIPlugin.Resources;
using static MMIPlugin.ConnectNetwork;


namespace MMIPlugin
{
    public partial class ConfigureNetwork : Form
    {
        /// <summary>
        /// Pairs each option label with the drop-down built for it in drawControls, so the
        /// connection-list handler can find the right choice again from the label text alone.
        /// </summary>
        private Dictionary<Label, ComboBox> temp = new Dictionary<Label, ComboBox>();
        /// <summary>
        /// Same pairing for the numeric options. Its values are refilled from the driver through
        /// getnumericValue.
        /// </summary>
        private Dictionary<Label, NumericUpDown> temp1 = new Dictionary<Label, NumericUpDown>();

        /// <summary>
        /// Only written by getnumericValue, which stores the driver's last option table here.
        /// </summary>
        Dictionary<string, object[]> ConfigNetworkoptions = new Dictionary<string, object[]>();
        /// <summary>
        /// Driver options that get no row on the panel, by key. The advanced-settings link hands
        /// them on, all of them for a serial link and without the serial framing keys for a TCP
        /// link.
        /// </summary>
        Dictionary<string, object[]> AdvanceNetworkoptions = new Dictionary<string, object[]>();

        #region member

        // Connection Types
        private const string TCPIP_TEXT = "TCP/IP (Socket)";
		
		// Maximum number of TPC/IP connections
		private const int MAX_CONNECTIONS = 5;

        /// <summary>
        /// Driver for the serial path in m_network. drawControls, getBaudrateIndex and
        /// getnumericValue each fetch it again, so it always belongs to the port most recently
        /// looked at.
        /// </summary>
        private IProtocol m_Protocol = null;
        /// <summary>
        /// Option edits keyed by option key, which is also the Name of the editor that made them. A
        /// new dictionary is made on each drawControls call, which drops any earlier edits.
        /// </summary>
        private StringDictionary m_Settings;

        /// <summary>
        /// Serial driver path, for example "\\.\COM3" for port COM3. It is "\\.\" alone while no
        /// entry is selected.
        /// </summary>
        private string m_network;
        #endregion


        /// <summary>
        /// The connection list is still empty at this point, so drawControls(false) looks up the
        /// bare "\\.\" path and any editors it builds start disabled.
        /// </summary>
        public ConfigureNetwork()
        {
            m_Settings = new StringDictionary();
            InitializeComponent();

            // These rows are cleared and added again inside drawControls, which places the same
            // two controls in row 0 once more.
            Options_tableLayoutPanel.Controls.Add(ConectUsing_label, 0, 0);
            Options_tableLayoutPanel.Controls.Add(ConectUsing_comboBox, 1, 0);
            drawControls(false);
        }

        /// <summary>
        /// Rebuilds the options panel for the selected entry. controlStatus is the starting Enabled
        /// state of the name field and of each editor built. Row 0 holds the connection choice, row
        /// 2 the display name, and option rows start at row 3.
        /// </summary>
        public void drawControls(bool controlStatus)
        {
            // Clear also takes out the designer's own controls, so the next lines must put them
            // back before any option rows are added.
            Options_tableLayoutPanel.Controls.Clear();
            System.Windows.Forms.Label ctl;
            string protocol = "Modbus/RTU";
            // A fresh dictionary here means an OK after a redraw only applies edits made since the
            // redraw.
            m_Settings = new System.Collections.Specialized.StringDictionary();
            string title;
            object[] param;
            string network_temp;

            string SelectedSetting = ConectUsing_comboBox.SelectedItem as string; 

            Renrenia.FactoryRegistry.GetObject("SystemConfiguration");

            Options_tableLayoutPanel.Controls.Add(ConectUsing_label, 0, 0);
            Options_tableLayoutPanel.Controls.Add(ConectUsing_comboBox, 1, 0);
            Options_tableLayoutPanel.Controls.Add(Name_label, 0, 2);
            Options_tableLayoutPanel.Controls.Add(Name_TextBox, 1, 2);
            Name_label.Enabled = controlStatus;
            Name_TextBox.Enabled = controlStatus;

            // The "\\.\" prefix turns a port name into a device path, for example "COM3" becomes
            // "\\.\COM3". OK and Cancel reuse this same string.
            m_network = "\\\\.\\" + ConectUsing_comboBox.Text;
            // The three-argument lookup passes the serial protocol name along with the path. The
            // lookups that pass only a name are used elsewhere to test whether a driver exists.
            m_Protocol = Renrenia.FactoryRegistry.GetObject("NetworkDriver", m_network, protocol) as IProtocol;
                        
            if (m_Protocol != null)
            {


                // Each option value is an object array: either the list of allowed string choices,
                // or three ints for minimum, maximum and step.
                Dictionary<string, object[]>.Enumerator pair = m_Protocol.Options.GetEnumerator();
                int Counter = 3;
                int setting_ind;
                List<string> list = new List<string>();
                // Only these three keys get a row on the panel. Every other key goes to
                // AdvanceNetworkoptions in the else branch.
                list.Add("COM_Baud"); list.Add("COM_FirstNode"); list.Add("COM_LastNode");
                while (pair.MoveNext())
                {
                    if (list.Contains(pair.Current.Key.ToString()))
                    {
                        ctl = new System.Windows.Forms.Label();
                        // The display title is looked up in the plugin resources by option key.
                        // The raw key is used when no resource exists.
                        title = MMIPlugin.Resources.MMIPlug_in.ResourceManager.GetString(pair.Current.Key);
                        ctl.AutoSize = true;
                        ctl.Enabled = controlStatus;
                        if (title == null)
                        {
                            title = pair.Current.Key;
                        }
                        // The trailing colon added here is removed again by getBaudrateIndex and
                        // getnumericValue before they compare titles with label text.
                        ctl.Text = string.Format("{0}:", title);
                        ctl.Anchor = AnchorStyles.Left;
                        Options_tableLayoutPanel.Controls.Add(ctl, 0, Counter);

                        param = pair.Current.Value;
                        // A string first element marks a list of choices. Anything else is read as
                        // the numeric triple in the else branch.
                        if (param[0] is string)
                        {
                            ComboBox combo1 = new ComboBox();
                            combo1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
                            combo1.DropDownStyle = ComboBoxStyle.DropDownList;
                            combo1.FormattingEnabled = true;
                            combo1.Items.AddRange(pair.Current.Value);
                            // The current setting is upper-cased so the search below matches
                            // choices without regard to case.
                            network_temp = m_Protocol.Settings[pair.Current.Key].ToUpper();
                            // The option key becomes the control name, which is the key
                            // settings_SelectedValueChanged writes under.
                            combo1.Name = pair.Current.Key;
                            setting_ind = 0;
                            while (setting_ind < pair.Current.Value.Length)
                            {
                                if((pair.Current.Value[setting_ind] as string).ToUpper() == network_temp)
                                {
                                    break;
                                }
                                setting_ind++;
                            }
                            combo1.Enabled = controlStatus;
                            combo1.SelectedValueChanged += new EventHandler(settings_SelectedValueChanged); 
                            Options_tableLayoutPanel.Controls.Add(combo1, 1, Counter);

                            // The label object itself is the key, so each pass through this loop
                            // adds a new entry.
                            temp.Add(ctl, combo1);
                        }
                        else
                        {
                            // The min, max and step casts expect boxed ints. Any other numeric
                            // type throws here.
                            NumericUpDown num = new NumericUpDown();
                            num.Name = pair.Current.Key;
                            num.Minimum = (int)param[0];
                            num.Maximum = (int)param[1];
                            num.Increment = (int)param[2];
                            try
                            {
                                // The stored setting is text, so it is parsed. A missing key or a
                                // non-number goes to the catch below.
                                num.Value = int.Parse(m_Protocol.Settings[pair.Current.Key]);
                            }
                            catch
                            {
                                // A missing or non-numeric setting falls back to 502, kept within
                                // Minimum..Maximum. So does one outside Minimum..Maximum, because
                                // setting Value then throws.
                                num.Value = Math.Max(num.Minimum, Math.Min(num.Maximum, 502));
                            }

                            num.Enabled = controlStatus;
                            num.ValueChanged += new EventHandler(numeric_ValueChanged); 
                            Options_tableLayoutPanel.Controls.Add(num, 1, Counter);

                            temp1.Add(ctl, num);
                        }
                        Counter++;
                        // Once a connection is chosen, OK and the name field are turned on
                        // regardless of controlStatus.
                        if (ConectUsing_comboBox.Text != "")
                        {
                            OK_button.Enabled = true;
                            Name_TextBox.Enabled = true;
                        }
                        
                    }
                    else
                    {
                        // Options without a panel row are kept here for
                        // linklbl_AdvSettings_LinkClicked.
                        AdvanceNetworkoptions.Add(pair.Current.Key, pair.Current.Value);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Event handler called when one of the associated
        /// configuration NumericUpDown controls values have changed
        /// </summary>
        private void numeric_ValueChanged(object sender, EventArgs e)
        {
            // The control's Name is the option key given in drawControls, so no other lookup is
            // needed to find the setting.
            NumericUpDown num = sender as NumericUpDown;
            
            string key = num.Name;
            // The decimal value is stored as text, for example 247 becomes "247", matching the
            // string form SetSetting takes in OK_button_Click.
            string value = num.Value.ToString();

            // update our dictionary with the new value
            m_Settings[key] = value;
      }

        /// <summary>
        /// Event handler called when one of the associated
        /// configuration ComboBox control values are selected
        /// </summary>
        private void settings_SelectedValueChanged(object sender, EventArgs e)
        {
            // This handler also fires when the connection-list handler sets SelectedIndex, so
            // reloading values from the driver also fills m_Settings.
            ComboBox combo = sender as ComboBox;

            // An index of -1 means nothing is selected; no setting is stored in that case.
            if (combo.SelectedIndex != -1)
            {
                string key = combo.Name;
                // For example, with choices "9600" and "19200" and index 1 selected, the value
                // "19200" is stored under the control's option key.
                string value = combo.SelectedItem.ToString();

                // update our dictionary with the new value
                m_Settings[key] = value;
            }
        }

        /// <summary>
        /// Event handler called when the OK_button Control
        /// is clicked.
        /// </summary>
        private void OK_button_Click(object sender, EventArgs e)
        {
            // The TCP branch runs when server_comboBox1 is shown. Control.Visible is false while
            // its parent is hidden, so in practice this follows gbox_tcpIp, which is shown only
            // for the TCP/IP entry.
            try
            {
                if (server_comboBox1.Visible == true)
                {
                    string network = "";
                    SystemConfiguration sysConfig = Renrenia.FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
                    int count = 1;
                    try
                    {
                        while (true)
                        {
                            network = string.Format("{0} {1} {2}", server_comboBox1.Text, Port_numericUpDown1.Value.ToString(), count);
                            
                            IProtocol Protocol = Renrenia.FactoryRegistry.GetObject("NetworkDriver", network) as IProtocol;
                            if (Protocol == null)
                            {
                                break;
                            }
                            
                            count++;
                        }
                        // Suffixes 1 to MAX_CONNECTIONS are all in use, so no new link is made.
                        // With 5 links, count reaches 6 and the warning is shown.
                        if (count > MAX_CONNECTIONS)
                        {
                            MessageBox.Show(this, MMIPlugin.Resources.MMIPlug_in.CN_AlreadyOpen, MMIPlugin.Resources.MMIPlug_in.CN_ConnectNetwork, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }

                        // create new accessor with our own unique path
                        IProtocol MyTcpProtocol = Renrenia.FactoryRegistry.GetObject("NetworkDriver", network, "Modbus/TCP") as IProtocol;
                        // The node range chosen on the panel belongs to this link (the baud rate
                        // only to a serial one), so the check below uses it.
                        foreach (DictionaryEntry entry in m_Settings)
                            if (MyTcpProtocol.Settings.ContainsKey(entry.Key as string))
                                MyTcpProtocol.SetSetting(entry.Key as string, entry.Value as string);

                        // The new link's node range is compared with every other existing link to
                        // the same host and port. A clash is found when the two node ranges share
                        // any node. A new range of 1..10 against an
                        // existing 5..20 is refused, because 5 falls in 1..10.
                        for (int i = 1; i <= MAX_CONNECTIONS; ++i)
                        {
                            // The new link's own suffix is skipped so its node range is not
                            // compared with itself.
                            if(count != i)
                            {
                                string network2 = string.Format("{0} {1} {2}", server_comboBox1.Text, Port_numericUpDown1.Value.ToString(), i);

                                IProtocol TempTcpProtocol = Renrenia.FactoryRegistry.GetObject("NetworkDriver", network2) as IProtocol;
                                if (TempTcpProtocol != null)
                                {
                                    // The third test covers an existing range that wholly contains
                                    // the new one. For an existing 1..30 against a new 5..10, both
                                    // ends 1 and 30 fall outside 5..10, but 5 lies inside 1..30,
                                    // so the link is refused.
                                    if ((TempTcpProtocol.FirstNode >= MyTcpProtocol.FirstNode && TempTcpProtocol.FirstNode <= MyTcpProtocol.LastNode) 
                                        || (TempTcpProtocol.LastNode >= MyTcpProtocol.FirstNode && TempTcpProtocol.LastNode <= MyTcpProtocol.LastNode)
                                        || (MyTcpProtocol.FirstNode >= TempTcpProtocol.FirstNode && MyTcpProtocol.FirstNode <= TempTcpProtocol.LastNode))
                                    {
                                        // The just-made link name is looked up once more with an
                                        // empty protocol before the dialog returns. The same call
                                        // appears on every early exit that follows it.
                                        Renrenia.FactoryRegistry.GetObject("NetworkDriver", network, "");
                                        MessageBox.Show(this, MMIPlugin.Resources.MMIPlug_in.CN_AlreadyOpen, MMIPlugin.Resources.MMIPlug_in.CN_ConnectNetwork, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        return;
                                    }
                                }
                            }
                        }

                        // An unresolvable host makes GetHostAddresses throw SocketException, which
                        // is handled by the catch below with the system's own message.
                        System.Net.IPAddress[] isIPAddress = System.Net.Dns.GetHostAddresses(server_comboBox1.Text);
                        if (isIPAddress == null)
                        {
                                Renrenia.FactoryRegistry.GetObject("NetworkDriver", network, "");
                                MessageBox.Show(this, MMIPlugin.Resources.MMIPlug_in.CN_AddressError, MMIPlugin.Resources.MMIPlug_in.CN_ConnectNetwork, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                        }
                        
                        
                    }
                    catch(System.Net.Sockets.SocketException ex)
                    {

                        Renrenia.FactoryRegistry.GetObject("NetworkDriver", network, "");
                        MessageBox.Show(this, ex.Message, MMIPlugin.Resources.MMIPlug_in.CN_ConnectNetwork, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                        
                    }

                    
                    // The host text goes to the top of a most-recent list. FindString matches the
                    // first item that begins with the text, ignoring case, and that item is
                    // removed before the insert.
                    string newItem = server_comboBox1.Text.Trim();
                    if (newItem != "")
                    {
                        int idx = server_comboBox1.FindString(newItem);
                        if (idx != -1)
                        {
                            server_comboBox1.Items.RemoveAt(idx);
                        }

                        // inserts new hostname
                        server_comboBox1.Items.Insert(0, newItem);

                        // get all items as an array of strings
                        string[] hostnames = new string[server_comboBox1.Items.Count];
                        // The whole list is saved comma-joined under "Modbus/TCP" "host_list",
                        // which the connection-list handler splits again on commas.
                        server_comboBox1.Items.CopyTo(hostnames, 0);

                        // convert the array to a comma delimited string and save it
                        sysConfig.SetElement("Modbus/TCP", "host_list", string.Join(",", hostnames));
                    }

                    sysConfig.SetElement(network, "COM_Protocol", "Modbus/TCP");
                    sysConfig.SetElement(network, "host_port", Port_numericUpDown1.Value.ToString());
                    sysConfig.SetElement(network, "host_description", Name_TextBox.Text);


                    string Name = string.IsNullOrEmpty(Name_TextBox.Text.Trim()) ? string.Format("{0}:{1}-{2}", newItem, Port_numericUpDown1.Value.ToString(), count) : Name_TextBox.Text;
                    // The event arguments pair "Name" with the internal link name and "Display"
                    // with the name shown to the user.
                    NamedEventArgs aeo = new NamedEventArgs("Name", network, "Display", Name);

                    EventBus.GetObject("Network").Event("New").Raise(this, aeo);

                    // The configuration is saved only after the event has been raised, so the
                    // stored host list and link values are written last.
                    sysConfig.Save();
                }
                else
                {
                    // Serial links are stored under the bare port name, for example "COM3", not
                    // under the "\\.\" path.
                    SystemConfiguration sysConfig = Renrenia.FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
                    sysConfig.SetElement(ConectUsing_comboBox.Text, "COM_Protocol", "Modbus/RTU");
                    sysConfig.SetElement(ConectUsing_comboBox.Text, "host_description", Name_TextBox.Text);
                    sysConfig.Save();


                    // Each edit is applied to m_Protocol, the driver last fetched for the selected
                    // port by the reload helpers or drawControls.
                    IEnumerator it = m_Settings.GetEnumerator();

                    while (it.MoveNext())
                    {
                        DictionaryEntry entry = (System.Collections.DictionaryEntry)it.Current;
                        m_Protocol.SetSetting(entry.Key as string, entry.Value as string);
                    }
                    if (ConectUsing_comboBox.Text != "")
                    {
                        OK_button.Enabled = true;
                        // The serial path is looked up again with an empty protocol before the
                        // event is raised, as in Cancel_button_Click.
                        Renrenia.FactoryRegistry.GetObject("NetworkDriver", m_network, "");
                        // A blank name falls back to the port name, so "COM3" is shown and
                        // "\\.\COM3" is sent as the internal name.
                        string Name = string.IsNullOrEmpty(Name_TextBox.Text.Trim()) ? ConectUsing_comboBox.Text : Name_TextBox.Text;
                        NamedEventArgs aeo = new NamedEventArgs("Display", Name, "Name", @"\\.\" + ConectUsing_comboBox.Text);

                        EventBus.GetObject("Network").Event("New").Raise(this, aeo);
                    }
                }

                // Close is reached only when no branch returned early. An exception skips it and
                // leaves the dialog open behind the message.
                Close();
            }
            catch (Exception)
            {
                MessageBox.Show("Error while connecting to Controller..!");   
            }

        }

        /// <summary>
        /// Rebuilds the connection list each time it is dropped down: ports that are now free are
        /// added, vanished ports are removed, and the TCP/IP entry goes back at the end.
        /// </summary>
        private void ConectUsing_comboBox_DropDown(object sender, EventArgs e)
        {
            try
            {
                SortComListClass sccc = new SortComListClass();
                // SerialPort.GetPortNames is used only when the plugin's own port list is null.
                string[] ports = SerialPorts.SerialPortList;
                List<string> tempPort = new List<string>();
                List<string> p = new List<string>();

                // A snapshot of the entries before this refresh, used both to avoid duplicates and
                // to find ports that have gone.
                foreach (string i in ConectUsing_comboBox.Items)
                {
                    p.Add(i);
                }

                if (ports == null) //this checks whether there is any active port
                {
                    ports = SerialPort.GetPortNames();
                }

                foreach (string j in ports)
                {
                    tempPort.Add(j);
                }

                // Only ports is sorted. tempPort keeps the unsorted copy, which is used only for
                // the membership test at the end.
                Array.Sort(ports, sccc);

                foreach (string port in ports)
                { 
                    try
                    {
						if (ConectUsing_comboBox.FindStringExact(port) > 0)	//To avoid check for '0' position element which is not a port
							continue;

                        // A port is offered when no driver exists for its path, or the driver
                        // reports it is not open.
                        IProtocol Protocol = Renrenia.FactoryRegistry.GetObject("NetworkDriver", "\\\\.\\" + port) as IProtocol;
                        if (Protocol == null && !p.Contains(port))
                        {
                            ConectUsing_comboBox.Items.Add(port);
                        }
                        else if (Protocol.IsOpen() == false && !p.Contains(port))
                        {
                            ConectUsing_comboBox.Items.Add(port);
                        }
                    }
                    catch (Exception)
                    {
                        // one of the ports was not "available", skip it and move on
                    }
                    
                }

                
                // The TCP/IP entry is never a port name, so it is removed here as well. Re-adding
                // it just after keeps exactly one copy, always last.
                foreach (string temp in p)
                {
                    if (!tempPort.Contains(temp))
                    {
                        ConectUsing_comboBox.Items.Remove(temp);
                    }
                }

                ConectUsing_comboBox.Items.Add(TCPIP_TEXT);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Shows the TCP fields when the TCP/IP entry is picked, reloads the display name, and
        /// resets every option editor from the driver. Any exception ends the reload quietly.
        /// </summary>
        private void ConectUsing_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selectedSetting = ConectUsing_comboBox.SelectedItem as string;
            SystemConfiguration sysConfig = Renrenia.FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
            try
            {
                // These four are always set visible. Whether they show on screen depends on
                // gbox_tcpIp, which is toggled below.
                server_comboBox1.Visible = true;
                Server_label1.Visible = true;
                Port_numericUpDown1.Visible = true;
                label_Port1.Visible = true;

                if (ConectUsing_comboBox.Text != "")
                {
                    OK_button.Enabled = true;
                    if (ConectUsing_comboBox.Text.Contains("TCP/IP"))
                    {
                        gbox_tcpIp.Visible = true;

                        string modbusTcp = "Modbus/TCP";

                        string hostsList = sysConfig.GetElement(modbusTcp, "host_list", "");

                        server_comboBox1.Items.Clear();
                        // The saved host list comes back as one comma-joined string, the same form
                        // OK_button_Click writes.
                        server_comboBox1.Items.AddRange(hostsList.Split(new char[] { ',' }));

                        // The stored port defaults to "502". A non-number, or a value outside
                        // 1..65535, throws and ends this handler through the catch.
                        Port_numericUpDown1.Value = int.Parse(sysConfig.GetElement(modbusTcp, "host_port", "502"));
                        // Runs the text handler directly so the port box and OK are enabled to
                        // match the host text now shown.
                        server_comboBox1_TextChanged(sender, e);

                        
                        
                    }
                    else 
                    {
                        gbox_tcpIp.Visible = false;
                    }
                }
                
                Name_label.Enabled = true;
                // The description is read under the selected entry's text, for example "COM3",
                // which is the key the serial branch of OK writes.
                Name_TextBox.Text = sysConfig.GetElement(selectedSetting, "host_description", "");
                Name_TextBox.Enabled = true;
                Dictionary<Label, ComboBox>.Enumerator trr = temp.GetEnumerator();

                while (trr.MoveNext())
                {
                    // An index of -1 from the helper clears the selection. Setting SelectedIndex
                    // also raises settings_SelectedValueChanged, which puts the value into
                    // m_Settings.
                    int tr = getBaudrateIndex(trr.Current.Key.Text);
                    trr.Current.Value.SelectedIndex = tr;
                    if (ConectUsing_comboBox.Text.Contains("TCP/IP"))
                    {
                        // On a TCP link the editor whose label text contains "Baud rate" is
                        // disabled, and continue skips the lines that would turn it on again.
                        if (trr.Current.Key.Text.Contains("Baud rate"))
                        {
                            trr.Current.Key.Enabled = false;
                            trr.Current.Value.Enabled = false;
                            continue;
                        }
                    }
                    trr.Current.Key.Enabled = true;
                    trr.Current.Value.Enabled = true;
                                        
                }

                Dictionary<Label, NumericUpDown>.Enumerator ie = temp1.GetEnumerator();
                while (ie.MoveNext())
                {
                    // Setting Value raises numeric_ValueChanged, so these reloaded values also
                    // land in m_Settings. A value outside the control's range throws and ends the
                    // refresh.
                    int value = getnumericValue(ie.Current.Key.Text);
                    ie.Current.Value.Value = value;
                    ie.Current.Key.Enabled = true;
                    ie.Current.Value.Enabled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        #region get default values

        /// <summary>
        /// Finds the option whose display title equals txt without its colon, so "Baud rate:"
        /// matches the title "Baud rate". It returns the position of the current setting among the
        /// choices, or the position of "19200" when the setting is not among them, or -1.
        /// </summary>
        public int getBaudrateIndex(string txt)
        {
            string protocol = "Modbus/RTU";
            string title;
            object[] param;
            int counter = 0;
            int index = -1;
            string tR = ConectUsing_comboBox.SelectedItem as string;
            // These are field assignments, so every call also moves m_network and m_Protocol to
            // the port now selected, which OK_button_Click relies on.
            m_network = "\\\\.\\" + ConectUsing_comboBox.Text;
            m_Protocol = Renrenia.FactoryRegistry.GetObject("NetworkDriver", m_network, protocol) as IProtocol;
            if (m_Protocol != null)
            {
                Dictionary<string, object[]> it = m_Protocol.Options;
                Dictionary<string, object[]>.Enumerator pair = it.GetEnumerator();

                while (pair.MoveNext())
                {
                    Label ctl = new System.Windows.Forms.Label();
                    title = MMIPlugin.Resources.MMIPlug_in.ResourceManager.GetString(pair.Current.Key);
                    if (title == null)
                    {
                        title = pair.Current.Key;
                    }
                    if (title == txt.Replace(":",""))
                    {

                        param = pair.Current.Value;
                        if (param[0] is string)
                        {
                            ComboBox combo1 = new ComboBox();
                            combo1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
                            combo1.DropDownStyle = ComboBoxStyle.DropDownList;
                            combo1.FormattingEnabled = true;
                            combo1.Items.AddRange(pair.Current.Value);
                            // The current setting is upper-cased so the loop below compares with
                            // each choice regardless of case.
                            tR = m_Protocol.Settings[pair.Current.Key].ToUpper();
                            combo1.Name = pair.Current.Key;
                            counter = 0;
                            while (counter < pair.Current.Value.Length)
                            {
                                if ((pair.Current.Value[counter] as string).ToUpper() == tR)
                                {
                                    combo1.SelectedIndex = counter;
                                    index = counter;
                                    break;
                                }
                                counter++;
                            }
                            try
                            {
                                // counter equals the length only when the loop ran through without
                                // a break, meaning no choice matched the setting.
                                if (counter == pair.Current.Value.Length)
                                {
                                    int count1 = 0;
                                    // With choices "9600", "19200" and "38400" and no match for
                                    // the setting, index becomes 1. A non-string element throws
                                    // here and is caught below, leaving index at -1.
                                    foreach (string baud in pair.Current.Value)
                                    {
                                        if (baud == "19200")
                                        {
                                            index = count1; 
                                            break;
                                        }
                                        count1++;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
											  
                        }
                       
                    }
                }

            }
            return index;
        }
    
        /// <summary>
        /// Returns the current value of the numeric option whose title matches txt without its
        /// colon. It gives 502 when the stored setting cannot be parsed, and 0 when there is no
        /// driver or no matching numeric option.
        /// </summary>
        public int getnumericValue(string txt)
        {
            string protocol = "Modbus/RTU";
            object[] param;
            int counter = 0;
            m_network = "\\\\.\\" + ConectUsing_comboBox.Text;
            m_Protocol = Renrenia.FactoryRegistry.GetObject("NetworkDriver", m_network, protocol) as IProtocol;
            if (m_Protocol != null)
            {
                // The option table is also kept in ConfigNetworkoptions, a field that is only ever
                // written here.
                ConfigNetworkoptions = m_Protocol.Options;
                Dictionary<string, object[]>.Enumerator pair = ConfigNetworkoptions.GetEnumerator();

                while (pair.MoveNext())
                {
                    Label ctl = new System.Windows.Forms.Label();
                    string title = MMIPlugin.Resources.MMIPlug_in.ResourceManager.GetString(pair.Current.Key);
                    if (title == null)
                    {
                        title = pair.Current.Key;
                    }
                    if (title == txt.Replace(":", ""))
                    {

                        param = pair.Current.Value;
                        if (!(param[0] is string))
                        {
                            NumericUpDown num = new NumericUpDown();
                            num.Name = pair.Current.Key;
                            num.Minimum = (int)param[0];
                            num.Maximum = (int)param[1];
                            num.Increment = (int)param[2];
                            try
                            {
                                counter = int.Parse(m_Protocol.Settings[pair.Current.Key]);
                            }
                            catch
                            {
                                // This 502 is returned without being checked against the option's
                                // Minimum and Maximum. The caller's Value assignment does the
                                // range check.
                                counter = 502;
                            }

                        }
                       
                    }
                }

            }
            return counter;
        }
#endregion
            

        /// <summary>
        /// Opens the advanced settings for the link the OK button would make. For TCP this is the
        /// next free "host port n" name, for serial the "\\.\" path.
        /// </summary>
        private void linklbl_AdvSettings_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string net = string.Empty;
            Dictionary<string, object[]> options = new Dictionary<string, object[]>();
            NetworkAdvanceSettings networkAdvSettings = new NetworkAdvanceSettings();

            if (!string.IsNullOrEmpty(ConectUsing_comboBox.Text))
            {
                if (ConectUsing_comboBox.Text.Contains(TCPIP_TEXT))
                {
                    // The settings belong to the link about to be made, "host port n".
                    net = GetConnectionName();

                    foreach (string key in AdvanceNetworkoptions.Keys)
                    {
                        // Data bits, stop bits, parity and RS485 options are not passed on for a
                        // TCP link. All other keys are.
                        if(key!= "COM_DataBits" && key!= "COM_StopBits" && key!= "COM_Parity" && key!= "COM_RS485")
                        {
                            options.Add(key, AdvanceNetworkoptions[key]);
                        }
                    }

                    networkAdvSettings = new NetworkAdvanceSettings("Modbus/TCP", net, options);
                }
                else
                {
                    net = @"\\.\" + ConectUsing_comboBox.Text;
                    networkAdvSettings = new NetworkAdvanceSettings("Modbus/RTU", net, AdvanceNetworkoptions);
                }
                // The dialog is shown modally, so Close runs only after the user dismisses it.
                networkAdvSettings.ShowDialog(this);
                networkAdvSettings.Close();
            }
            else
            {
                MessageBox.Show("Please Select connection...!");
            }
            
        }

        /// <summary>
        /// Opens a separate dialog for TCP/IP networks, modally, and closes it on return.
        /// </summary>
        private void lLbl_TCPIP_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ConfigureTcpIpNetwork objNetworks = new ConfigureTcpIpNetwork();
            objNetworks.ShowDialog(this);
            objNetworks.Close();
        }

        private string GetConnectionName()
        {
            int count = 1;
            string network;
            while (true)
            {
                network = string.Format("{0} {1} {2}", server_comboBox1.Text, Port_numericUpDown1.Value.ToString(), count);

                IProtocol Protocol = Renrenia.FactoryRegistry.GetObject("NetworkDriver", network) as IProtocol;
                if (Protocol == null)
                {
                    break;
                }

                count++;         
            }

            return network;
        }        

        /// <summary>
        /// Loads the port and description stored under the next free link name for the chosen host.
        /// When nothing is stored, the defaults are 502 and an empty name.
        /// </summary>
        private void server_comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(server_comboBox1.Text.Trim()))
            {
                SystemConfiguration sysConfig = Renrenia.FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;

                // The name used for the lookup is built from the port shown before this line runs,
                // so the stored port is read under the old port number.
                Port_numericUpDown1.Value = int.Parse(sysConfig.GetElement(GetConnectionName(), "host_port", "502"));
                Name_TextBox.Text = sysConfig.GetElement(GetConnectionName(), "host_description", "");
                label_Port1.Enabled = true;
                Port_numericUpDown1.Enabled = true;
                OK_button.Enabled = true;
            }
            else
            {
                label_Port1.Enabled = false;
                Port_numericUpDown1.Enabled = false;
                OK_button.Enabled = false;
            }

        }

        /// <summary>
        /// Blank or spaces-only host text disables the port box and OK, and any other text enables
        /// them.
        /// </summary>
        private void server_comboBox1_TextChanged(object sender, EventArgs e)
        {
             if (!string.IsNullOrEmpty(server_comboBox1.Text.Trim()))
            {
                label_Port1.Enabled = true;
                Port_numericUpDown1.Enabled = true;
                OK_button.Enabled = true;
            }
            else
            {
                label_Port1.Enabled = false;
                Port_numericUpDown1.Enabled = false;
                OK_button.Enabled = false;
            }
        }

        private void gbox_tcpIp_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Releases nothing itself. It looks up the serial path once more with an empty protocol
        /// and ignores any error. The designer gives this button DialogResult.Cancel and makes it
        /// the form's CancelButton, so Esc goes through it as well and a dialog opened with
        /// ShowDialog closes afterwards.
        /// </summary>
        private void Cancel_button_Click(object sender, EventArgs e)
        {
            try
            {
                Renrenia.FactoryRegistry.GetObject("NetworkDriver", m_network, "");
            }
            catch (Exception)
            {
            }
        }

    }
}
