/*
 * Runs a dialog that opens a new network connection over a serial port or TCP/IP. Opening the mode
 * list fills it with COM ports not held by an open driver, plus a TCP/IP entry. Picking a mode
 * loads its protocol list, hosts and saved settings from the shared SystemConfiguration. On OK, a
 * TCP connection gets the first free slot name "host port n" and is rejected when the slots are
 * full or its node range overlaps a sibling's. Accepted connections are announced on the "Network"
 * event bus and their settings saved, and the visibility of the server box tells every handler
 * which mode is active.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using CoreModules;
using Renrenia;
using ALRATO;

#endregion

namespace MMIPlugin
{
    /// <summary>
    ///   Dialog used to open a new serial or TCP/IP network connection.
    /// </summary>
    public partial class ConnectNetwork : Form
    {
        #region "Constants"

        /// <summary>
        ///   Maximum number of connection in TCP/IP mode.
        /// </summary>
        private const int MAX_CONNECTIONS = 5;

        /// <summary>
        ///   String showed in combo box.
        /// </summary>
        private const string TCPIP_TEXT = "TCP/IP (Socket)";

        #endregion

        #region "Variables"

        /// <summary>
        ///   Sorts com pors list comparer class
        /// </summary>
        public class SortComListClass : IComparer<string>
        {
            /// <summary>
            /// Orders port names by the number after their first three characters, so COM2 sorts
            /// before COM10. If either number fails to parse, the pair counts as equal, so the sort
            /// may place such names anywhere. Each name needs at least three characters, or
            /// Substring throws.
            /// </summary>
            int IComparer<string>.Compare(string x, string y)
            {
                int a;
                int b;
                bool aok = int.TryParse(x.Substring(3), out a);
                bool bok = int.TryParse(y.Substring(3), out b);

                if (aok && bok)
                {
                    if (a < b) return -1;
                    if (a > b) return 1;

                    return 0;
                }

                return 0;
            }
        }

        #endregion

        public ConnectNetwork()
        {
            InitializeComponent();
        }

        #region "Event handling"

        /// <summary>
        /// Rebuilds the mode list each time it opens, so ports that appeared, vanished or were
        /// closed since the last look are shown as they are now.
        /// </summary>
        private void ConectUsing_comboBox_DropDown(object sender, EventArgs e)
        {
            var cmp = new SortComListClass();
            ConectUsing_comboBox.Items.Clear();

            var ports = CoreModules.SerialPorts.SerialPortList;
            // Falls back to the operating system's port list when the shared list is null.
            if (ports == null) ports = System.IO.Ports.SerialPort.GetPortNames();

            Array.Sort(ports, cmp);
            foreach (var port in ports)
            {
                try
                {
                    if (ConectUsing_comboBox.FindStringExact(port) >= 0)
                        continue; // if the port is already in the list, don't add it

                    // Drivers are registered under the Win32 device path, such as \\.\COM3, so the
                    // same prefix is needed to find one. A port is offered when it has no
                    // registered driver or its driver is not open. Any exception from the lookup
                    // drops that port from the list without a message.
                    var prt = FactoryRegistry.GetObject("NetworkDriver", "\\\\.\\" + port) as IProtocol;
                    if (prt == null)
                    {
                        ConectUsing_comboBox.Items.Add(port);
                        continue;
                    }
                    if (!prt.IsOpen())
                        ConectUsing_comboBox.Items.Add(port);
                }
                catch
                {
                }
            }
            // The TCP/IP entry is added after the sort, so it always ends the list.
            ConectUsing_comboBox.Items.Add(TCPIP_TEXT);
        }

        /// <summary>
        /// Besides showing the fields, this visibility is the mode flag: OK_button_Click and
        /// Configure_button_Click read server_comboBox.Visible to choose between the TCP and serial
        /// paths.
        /// </summary>
        private void EnableTcpEdit(bool enable)
        {
            server_comboBox.Visible = enable;
            Server_label.Visible = enable;
            label_Port.Visible = enable;
            Port_numericUpDown.Visible = enable;
        }

        /// <summary>
        ///   Returns the current connection name.
        /// </summary>
        /// <returns>Protocol Name</returns>
        private string GetConnectionName()
        {
            // Probes the registry for "host port 1", "host port 2" and so on, and returns the
            // first name with no driver. For example, with server plc1, port 502 and only "plc1
            // 502 1" registered, it returns "plc1 502 2". The count has no upper limit here.
            int protocol = 1;
            IProtocol prt;
            string name;

            while (true)
            {
                name = string.Format("{0} {1} {2}", server_comboBox.Text, Port_numericUpDown.Value, protocol);

                prt = FactoryRegistry.GetObject("NetworkDriver", name) as IProtocol;
                if (prt == null)
                    break; // current protocol not exist

                protocol++;
            }
            return name;
        }


        private void ConectUsing_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var s = ConectUsing_comboBox.SelectedItem as string;
            var sys_cfg = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;

            // The same counter builds the config keys P0, P1, P2 and so on for the protocol list.
            int i = 0;
            switch (s)
            {
                case TCPIP_TEXT:
                    string val = "Modbus/TCP";
                    Protocol_comboBox.Items.Clear();
                    EnableTcpEdit(true);
                    while (true)
                    {
                        // Only the P0 lookup passes a real default. Later lookups pass "", so the
                        // loop stops at the first missing key, and Modbus/TCP is listed even when
                        // P0 is absent.
                        val = sys_cfg.GetElement("ethernet_protocol", "P" + i++, val);
                        if (val == "") break;
                        Protocol_comboBox.Items.Add(val);
                        val = "";
                    }
                    Protocol_comboBox.Text = "Modbus/TCP";
                    // Recent hosts are stored per protocol section as a comma-separated list; an
                    // empty list adds one empty entry.
                    var host_list = sys_cfg.GetElement(Protocol_comboBox.Text, "host_list", "");

                    server_comboBox.Items.Clear();
                    server_comboBox.Items.AddRange(host_list.Split(','));
                    // The stored port must be numeric and within the control's range of 1 to
                    // 65535, or this assignment throws.
                    Port_numericUpDown.Value =
                        int.Parse(sys_cfg.GetElement(Protocol_comboBox.Text, "host_port", "502"));

                    // Called directly so the enabled state of the fields matches the host text
                    // just loaded.
                    server_comboBox_TextChanged(sender, e);
                    break;
                default:
                    val = "Modbus/RTU";
                    Protocol_comboBox.Items.Clear();
                    Configure_button.Enabled = true;
                    Protocol_label.Enabled = true;
                    Protocol_comboBox.Enabled = true;
                    Description_textBox.Enabled = true;
                    Description_label.Enabled = true;

                    OK_button.Enabled = true;
                    EnableTcpEdit(false);
                    while (true)
                    {
                        val = sys_cfg.GetElement("serial_protocols", "P" + i++, val);
                        if (val == "") break;
                        Protocol_comboBox.Items.Add(val);
                        val = "";
                    }
                    // The list always has at least one item, because P0 defaults to Modbus/RTU.
                    // The box is sorted, so index 0 is the alphabetically first protocol.
                    Protocol_comboBox.SelectedIndex = 0;
                    // Serial settings are read from a section named after the port, the same
                    // section OK_button_Click writes to.
                    Description_textBox.Text = sys_cfg.GetElement(s, "host_description", "");
                    break;
            }
        }


        /// <summary>
        /// Disables every input when the list closes with no protocol loaded, so OK cannot be
        /// pressed before a mode is picked.
        /// </summary>
        private void ConectUsing_comboBox_DropDownClosed(object sender, EventArgs e)
        {
            // No protocol chosen yet.
            if (Protocol_comboBox.Text == "")
            {
                Protocol_label.Enabled = false;
                Protocol_comboBox.Enabled = false;
                Configure_button.Enabled = false;
                OK_button.Enabled = false;
                Description_textBox.Enabled = false;
                Description_label.Enabled = false;
                EnableTcpEdit(false);
            }
        }

        private void Protocol_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Called when user click OK button. Tries to open an connection with the settings from comboBoxes
        /// If there is a connection already established with the same settings tell it to
        /// the user and don't open connection. If there is not a connection the open it.
        /// </summary>
        private void OK_button_Click(object sender, EventArgs e)
        {
            string protocol_name = "";
            var sys_cfg = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;

            // Visible server fields mean TCP/IP mode was selected.
            if (server_comboBox.Visible)
            {
                int protocol = 1;
                IProtocol prt;
                try
                {
                    // Uses the same free-slot search as GetConnectionName, so protocol holds the
                    // first unused index.
                    while (true)
                    {
                        protocol_name = string.Format("{0} {1} {2}", server_comboBox.Text, Port_numericUpDown.Value,
                                                      protocol);

                        prt = FactoryRegistry.GetObject("NetworkDriver", protocol_name) as IProtocol;
                        if (prt == null)
                            break; // current protocol protocol not exist

                        protocol++;
                    }
                    // With slots 1 to 5 already taken, the search ends at 6 and the request is
                    // refused.
                    if (protocol > MAX_CONNECTIONS)
                    {
                        // max. number of protocols already exist
                        MessageBox.Show(this, Resources.MMIPlug_in.CN_AlreadyOpen,
                                        Resources.MMIPlug_in.CN_ConnectNetwork,
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // The three-argument lookup passes the protocol type and returns the driver
                    // whose node range is checked below. Every refusal path below repeats this
                    // name with an empty type.
                    prt = FactoryRegistry.GetObject("NetworkDriver", protocol_name, Protocol_comboBox.Text) as IProtocol;
                    // Checks the new driver against every other slot for the same host and port,
                    // skipping its own index.
                    for (int p2 = 1; p2 <= MAX_CONNECTIONS; p2++)
                    {
                        if (protocol == p2)
                            continue;

                        string name = string.Format("{0} {1} {2}", server_comboBox.Text, Port_numericUpDown.Value,
                                                    p2);

                        IProtocol prt2 = FactoryRegistry.GetObject("NetworkDriver", name) as IProtocol;
                        if (prt2 == null)
                            continue;

                        // Rejects the new connection when its node range shares any node with
                        // another connection's range. For example, a new range of 10 to 20 clashes
                        // with an existing 15 to 30, because 15 falls within 10..20, and with an
                        // existing 1 to 30, which encloses it.
                        if (prt2.FirstNode >= prt.FirstNode && prt2.FirstNode <= prt.LastNode
                            || prt2.LastNode >= prt.FirstNode && prt2.LastNode <= prt.LastNode
                            || prt.FirstNode >= prt2.FirstNode && prt.FirstNode <= prt2.LastNode)
                        {
                            FactoryRegistry.GetObject("NetworkDriver", protocol_name, "");
                            MessageBox.Show(this, Resources.MMIPlug_in.CN_AlreadyOpen,
                                            Resources.MMIPlug_in.CN_ConnectNetwork,
                                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                    }
                    IPAddress[] host;
                    // A name that cannot be resolved throws SocketException, which the catch below
                    // reports with the system message.
                    host = Dns.GetHostAddresses(server_comboBox.Text);
                    if (host == null)
                    {
                        FactoryRegistry.GetObject("NetworkDriver", protocol_name, "");
                        MessageBox.Show(this, Resources.MMIPlug_in.CN_AddressError,
                                        Resources.MMIPlug_in.CN_ConnectNetwork,
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
                catch (SocketException ex)
                {
                    FactoryRegistry.GetObject("NetworkDriver", protocol_name, "");
                    MessageBox.Show(this, ex.Message, Resources.MMIPlug_in.CN_ConnectNetwork,
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return;
                }

                // Moves the host to the top of the recent list and saves that list. For example,
                // items a, b, c with host b become b, a, c, and duplicates are removed first.
                var lst = server_comboBox.Text.Trim();
                if (!string.IsNullOrEmpty(lst))
                {
                    var found_index = server_comboBox.FindStringExact(lst);
                    if (found_index != -1)
                        server_comboBox.Items.RemoveAt(found_index);
                    server_comboBox.Items.Insert(0, server_comboBox.Text.Trim());

                    String[] Strings = new String[server_comboBox.Items.Count];
                    server_comboBox.Items.CopyTo(Strings, 0);
                    sys_cfg.SetElement(Protocol_comboBox.Text, "host_list", string.Join(",", Strings));
                }
                // Per-connection settings are stored in a section named after the slot name, such
                // as "plc1 502 2".
                sys_cfg.SetElement(protocol_name, "COM_Protocol", Protocol_comboBox.Text);
                sys_cfg.SetElement(protocol_name, "host_port", Port_numericUpDown.Value.ToString());
                sys_cfg.SetElement(protocol_name, "host_description", Description_textBox.Text);

                // With no description, the display text becomes host, port and slot index, such as
                // plc1:502-2.
                var desc = (string.IsNullOrEmpty(Description_textBox.Text.Trim()))
                    ? string.Format("{0}:{1}-{2}", lst, Port_numericUpDown.Value, protocol) : Description_textBox.Text;

                // Subscribers get the slot name to identify the driver and a display text to show.
                var data = new NamedEventArgs("Name", protocol_name, "Display", desc);
                EventBus.GetObject("Network").Event("New").Raise(this, data);
            }
            else
            {
                var desc = (string.IsNullOrEmpty(Description_textBox.Text.Trim()))
                    ? ConectUsing_comboBox.Text : Description_textBox.Text;
                // Serial connections are named by device path, matching the name used in the port
                // lookup above.
                var data = new NamedEventArgs("Display", desc, "Name", "\\\\.\\" + ConectUsing_comboBox.Text);
                EventBus.GetObject("Network").Event("New").Raise(this, data);
                sys_cfg.SetElement(ConectUsing_comboBox.Text, "COM_Protocol", Protocol_comboBox.Text);
                sys_cfg.SetElement(ConectUsing_comboBox.Text, "host_description", Description_textBox.Text);
            }
            // Reached only when the connection was accepted. Each refusal returns early and leaves
            // the dialog open with nothing saved.
            sys_cfg.Save();
            Close();
        }


        private void Configure_button_Click(object sender, EventArgs e)
        {
            string name;
            if (server_comboBox.Visible)
                name = GetConnectionName();
            else
                name = "\\\\.\\" + ConectUsing_comboBox.Text;

            // Shown modally with this dialog as owner, then disposed once it closes.
            var config = new ConfigureNetwork();
            config.ShowDialog(this);
            config.Dispose();
        }

        /// <summary>
        /// Runs when a host is picked from the list, not typed. It loads that connection's saved
        /// port and description, falling back to 502 and an empty text. Each GetConnectionName call
        /// probes the registry again.
        /// </summary>
        private void server_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(server_comboBox.Text.Trim()))
            {
                var sys_cfg = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
                Port_numericUpDown.Value = int.Parse(sys_cfg.GetElement(GetConnectionName(), "host_port", "502"));
                Description_textBox.Text = sys_cfg.GetElement(GetConnectionName(), "host_description", "");

                label_Port.Enabled = true;
                Port_numericUpDown.Enabled = true;
                Configure_button.Enabled = true;
                Protocol_label.Enabled = true;
                Protocol_comboBox.Enabled = true;
                OK_button.Enabled = true;
                Description_textBox.Enabled = true;
                Description_label.Enabled = true;
            }
            else
            {
                label_Port.Enabled = false;
                Port_numericUpDown.Enabled = false;
                Configure_button.Enabled = false;
                OK_button.Enabled = false;
                Protocol_label.Enabled = false;
                Protocol_comboBox.Enabled = false;
                Description_textBox.Enabled = false;
                Description_label.Enabled = false;
            }
        }

        /// <summary>
        /// Runs on every keystroke and sets the same controls as a list pick, but does not reload
        /// any saved values.
        /// </summary>
        private void server_comboBox_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(server_comboBox.Text.Trim()))
            {
                label_Port.Enabled = true;
                Port_numericUpDown.Enabled = true;
                Configure_button.Enabled = true;
                OK_button.Enabled = true;
                Protocol_label.Enabled = true;
                Protocol_comboBox.Enabled = true;
                Description_textBox.Enabled = true;
                Description_label.Enabled = true;
            }
            else
            {
                label_Port.Enabled = false;
                Port_numericUpDown.Enabled = false;
                Configure_button.Enabled = false;
                OK_button.Enabled = false;
                Protocol_label.Enabled = false;
                Protocol_comboBox.Enabled = false;
                Description_textBox.Enabled = false;
                Description_label.Enabled = false;
            }
        }

        #endregion
	}
}
