using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ALRATO;
using CoreModules;
using MMIPlugin;
using Renrenia;
using Shell;
using Xunit;

/// <summary>
/// J15: a network connected from the main window's Network menu on the unit stand-in's pty and on
/// TCP 127.0.0.1 (ConnectNetwork, ConfigureNetwork, NetworkAdvanceSettings), and the refusals.
/// The dialogs run modal on a UI thread of their own; each modal window is handed to the next step.
/// </summary>
public class ConnectTests : IClassFixture<UnitStandIn>
{
    readonly UnitStandIn standIn;

    public ConnectTests(UnitStandIn standIn)
    {
        this.standIn = standIn;
        UnitStandIn.Start("sh", Path.Combine(standIn.Stubs, "serialports", "serialcomm.sh") + " " + standIn.Pty).WaitForExit();
        FactoryRegistry.RegisterFactory(new ProductKeysFactory());
        FactoryRegistry.RegisterFactory(new ParameterFileNamesFactory());
        FactoryRegistry.RegisterFactory(new NetworkHandlerFactory());
    }

    static void OnUi(Action body)
    {
        Exception error = null;
        Thread ui = new Thread(() => { try { body(); } catch (Exception ex) { error = ex; } });
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        Assert.True(ui.Join(90000));
        if (error != null) throw new Exception("on the UI thread", error);
    }

    static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    static T Named<T>(Form form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true)[0];
    }

    /// <summary>
    /// Runs open; each modal window shown while it runs goes to the next step, which may open
    /// further modal windows in turn.
    /// </summary>
    static void Driving(Action open, params Action<Form>[] steps)
    {
        Queue<Action<Form>> next = new Queue<Action<Form>>(steps);
        HashSet<Form> seen = new HashSet<Form>();
        Exception error = null;
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && (error != null || !seen.Contains(f)));
            if (modal == null) return;
            seen.Add(modal);
            if (error != null || next.Count == 0)
            {
                error = error ?? new Exception("unexpected window " + modal.Text);
                Dismiss(modal);
                return;
            }
            Action<Form> step = next.Dequeue();
            // Posted, so that the timer keeps ticking in the modal loops the step opens.
            modal.BeginInvoke((MethodInvoker)delegate
            {
                try { step(modal); }
                catch (Exception ex) { error = error ?? ex; Dismiss(modal); }
            });
        };
        timer.Start();
        open();
        timer.Dispose();
        if (error != null) throw new Exception("in a dialog", error);
        Assert.Empty(next);
    }

    /// <summary>Closes a window left over after a failure; a message box ends by its button only.</summary>
    static void Dismiss(Form modal)
    {
        if (modal.GetType().Name == "MessageBoxForm")
            modal.Controls.OfType<Button>().First().PerformClick();
        else
            modal.Close();
    }

    /// <summary>Picks an entry of a connection list as the user does: drop down, choose, close.</summary>
    static void Choose(ComboBox list, string item)
    {
        list.DroppedDown = true;
        list.SelectedItem = item;
        list.DroppedDown = false;
    }

    /// <summary>Presses OK of a message box and returns its text.</summary>
    static string Answer(Form box)
    {
        string text = Field<string>(box, "msgbox_text");
        Dismiss(box);
        return text;
    }

    /// <summary>Follows a link as a click on it does.</summary>
    static void Click(LinkLabel link)
    {
        typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
    }

    static Action<Form> Advanced(int timeout)
    {
        return settings =>
        {
            Named<NumericUpDown>(settings, "COM_Timeout").Value = timeout;
            Named<Button>(settings, "OK_button").PerformClick();
        };
    }

    static IProtocol Driver(string name)
    {
        return (IProtocol)FactoryRegistry.GetObject("NetworkDriver", name);
    }

    [Fact]
    public void J15_NetworksConnectedFromTheMainWindowOnThePtyAndOnTcpAreScannedUpToTheKeyCheck()
    {
        string serial = @"\\.\" + standIn.Pty, tcp = "127.0.0.1 " + standIn.Port + " 1";
        string missing = new System.Resources.ResourceManager("CoreModules.Resources.Coremodule", typeof(NetworkHandler).Assembly).GetString("NA_ProductkeyMissingError");
        ConcurrentDictionary<string, string> refused = new ConcurrentDictionary<string, string>();
        EventHandler onUnit = (s, e) =>
        {
            NamedEventArgs unit = (NamedEventArgs)e;
            var info = unit.Value("UnitInformation", (object)null) as System.Collections.Specialized.StringDictionary;
            refused[unit.Value("Network", "") + "|" + info["UnitID"]] = info["Error"];
        };
        EventBus.GetObject("Unit").Event("NetworkAnalyzer.Error.New").Add(onUnit);
        try
        {
            OnUi(() =>
            {
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    ToolStripItem connect = ((ToolStripMenuItem)form.MainMenuStrip.Items["Network"]).DropDownItems["ConnectNetwork"];
                    // The pty: the baud rate is chosen in Configure, whose OK connects the network.
                    Driving(connect.PerformClick,
                        dialog =>
                        {
                            Choose(Field<ComboBox>(dialog, "ConectUsing_comboBox"), standIn.Pty);
                            Field<Button>(dialog, "Configure_button").PerformClick();
                            Field<Button>(dialog, "Cancel_button").PerformClick();
                        },
                        configure =>
                        {
                            Choose(Field<ComboBox>(configure, "ConectUsing_comboBox"), standIn.Pty);
                            Assert.Equal("19200", Named<ComboBox>(configure, "COM_Baud").Text);
                            Click(Field<LinkLabel>(configure, "linklbl_AdvSettings"));
                            Field<TextBox>(configure, "Name_TextBox").Text = "Pump line";
                            Field<Button>(configure, "OK_button").PerformClick();
                        },
                        Advanced(500));
                    // TCP: server and port in ConnectNetwork itself.
                    Driving(connect.PerformClick, dialog =>
                    {
                        Choose(Field<ComboBox>(dialog, "ConectUsing_comboBox"), "TCP/IP (Socket)");
                        Field<ComboBox>(dialog, "server_comboBox").Text = "127.0.0.1";
                        Field<NumericUpDown>(dialog, "Port_numericUpDown").Value = standIn.Port;
                        Field<TextBox>(dialog, "Description_textBox").Text = "Bench";
                        Field<Button>(dialog, "OK_button").PerformClick();
                    });
                    for (int i = 0; i < 200 && refused.Count < 4; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(100);
                    }
                    Assert.Equal("500", Driver(serial).Settings["COM_Timeout"]);
                    Assert.Equal("Bench", ((SystemConfiguration)FactoryRegistry.GetObject("SystemConfiguration")).GetElement(tcp, "host_description", ""));
                    form.Close();
                }
            });
            foreach (string network in new[] { serial, tcp })
                foreach (string unit in new[] { "DU200-0001", "DU200-0002" })
                    Assert.Equal(missing, refused[network + "|" + unit]);
        }
        finally
        {
            EventBus.GetObject("Unit").Event("NetworkAnalyzer.Error.New").Remove(onUnit);
            EventBus.GetObject("Network." + serial).Event("Terminate").Raise(this, null);
            EventBus.GetObject("Network." + tcp).Event("Terminate").Raise(this, null);
            // The handlers drop their drivers as they end.
            Assert.True(SpinWait.SpinUntil(() => Driver(serial) == null && Driver(tcp) == null, 15000));
        }
    }

    [Fact]
    public void SecondTcpLinkIsRefusedOnAClashingNodeRangeAndAnUnknownHostAndTakenWithARangeOfItsOwn()
    {
        string first = "127.0.0.1 " + standIn.Port + " 1", second = "127.0.0.1 " + standIn.Port + " 2";
        string unknownHost = Assert.ThrowsAny<System.Net.Sockets.SocketException>(() => System.Net.Dns.GetHostAddresses("no-such-host.invalid")).Message;
        List<string> published = new List<string>(), messages = new List<string>();
        EventHandler onNew = (s, e) => published.Add(((NamedEventArgs)e).Value("Name", ""));
        // The link already open, with the default node range 1 to 2.
        FactoryRegistry.GetObject("NetworkDriver", first, "Modbus/TCP");
        EventBus.GetObject("Network").Event("New").Add(onNew);
        try
        {
            OnUi(() =>
            {
                using (ConnectNetwork connect = new ConnectNetwork())
                    Driving(() => connect.ShowDialog(),
                        dialog =>
                        {
                            Choose(Field<ComboBox>(dialog, "ConectUsing_comboBox"), "TCP/IP (Socket)");
                            ComboBox server = Field<ComboBox>(dialog, "server_comboBox");
                            server.Text = "127.0.0.1";
                            Field<NumericUpDown>(dialog, "Port_numericUpDown").Value = standIn.Port;
                            Field<Button>(dialog, "OK_button").PerformClick();
                            server.Text = "no-such-host.invalid";
                            Field<Button>(dialog, "OK_button").PerformClick();
                            Field<Button>(dialog, "Configure_button").PerformClick();
                            Field<Button>(dialog, "Cancel_button").PerformClick();
                        },
                        box => messages.Add(Answer(box)),
                        box => messages.Add(Answer(box)),
                        configure =>
                        {
                            Choose(Field<ComboBox>(configure, "ConectUsing_comboBox"), "TCP/IP (Socket)");
                            Field<ComboBox>(configure, "server_comboBox1").Text = "127.0.0.1";
                            Field<NumericUpDown>(configure, "Port_numericUpDown1").Value = standIn.Port;
                            Named<NumericUpDown>(configure, "COM_FirstNode").Value = 3;
                            Named<NumericUpDown>(configure, "COM_LastNode").Value = 4;
                            Click(Field<LinkLabel>(configure, "linklbl_AdvSettings"));
                            Field<Button>(configure, "OK_button").PerformClick();
                        },
                        Advanced(700));
            });
            string alreadyOpen = new System.Resources.ResourceManager("MMIPlugin.Resources.MMIPlug-in", typeof(ConnectNetwork).Assembly).GetString("CN_AlreadyOpen");
            Assert.Equal(new[] { alreadyOpen, unknownHost }, messages);
            Assert.Equal(new[] { second }, published);
            IProtocol link = Driver(second);
            Assert.Equal(new[] { 3, 4 }, new[] { link.FirstNode, link.LastNode });
            Assert.Equal("700", link.Settings["COM_Timeout"]);
            // Closed and made again, the second link gets back its 3 to 4, which the first one
            // now encloses with 1 to 10.
            FactoryRegistry.GetObject("NetworkDriver", second, "");
            Driver(first).SetSetting("COM_LastNode", "10");
            OnUi(() =>
            {
                using (ConnectNetwork connect = new ConnectNetwork())
                    Driving(() => connect.ShowDialog(),
                        dialog =>
                        {
                            Choose(Field<ComboBox>(dialog, "ConectUsing_comboBox"), "TCP/IP (Socket)");
                            Field<ComboBox>(dialog, "server_comboBox").Text = "127.0.0.1";
                            Field<NumericUpDown>(dialog, "Port_numericUpDown").Value = standIn.Port;
                            Field<Button>(dialog, "OK_button").PerformClick();
                            Field<Button>(dialog, "Cancel_button").PerformClick();
                        },
                        box => messages.Add(Answer(box)));
            });
            Assert.Equal(new[] { alreadyOpen, unknownHost, alreadyOpen }, messages);
            Assert.Null(Driver(second));
        }
        finally
        {
            Driver(first).SetSetting("COM_LastNode", "2");
            EventBus.GetObject("Network").Event("New").Remove(onNew);
            FactoryRegistry.GetObject("NetworkDriver", first, "");
            FactoryRegistry.GetObject("NetworkDriver", second, "");
        }
    }
}
