using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ALRATO;
using CoreModules;
using LogFile;
using MMIPlugin;
using Renrenia;
using Shell;
using Tools;
using Xunit;
using Seen = NetworkTests.Seen;

/// <summary>
/// J21, J27 and J28 in the main window as the program opens it, run on a UI thread of its own,
/// behind the key check with the licensed stand-in's units (type 101N0700V01.00, which a built-in
/// default key covers): the network registers them, a definition loaded by the test is handed in
/// as "Parameter.Object" and the units are announced to the parameter handler as the tree does.
/// The tree and the pages draw into their documents, which Mono's browser does not have, so a unit
/// is selected with "Navigation","Select.Unit" as the tree publishes it and a page's script is
/// followed through the public methods it calls; where the page reads what the user typed into
/// its document, the stand-in page engine of PageTests holds it. The export writes a saved
/// configuration of the type, a configuration chosen on the unit page runs against the unit, a new
/// one named on the page is made from the unit, the auto parametrising page configures every unit
/// of the network with its status window and the network log. A type without a key still ends at
/// the check.
/// </summary>
public class ConfigurePageTests : IClassFixture<ConfigurePageTests.Window>, IClassFixture<LicensedStandIn>
{
    const string Type = NetworkTests.LicensedType, Unit1 = "101N-0001", Unit2 = "101N-0002";
    const string Refused = "DU200V1.04M200A31", OtherNet = "127.0.0.1 502";
    // Speed may be configured, so a configuration may set it; Rated may only be read.
    const string Definition = @"<ECC><GROUP><GROUP name=""Motor""><PM name=""Rated"" address=""1""/><PM name=""Speed"" address=""2"" min=""10"" max=""1000""/></GROUP></GROUP>
<ACCESS><CLASS name=""0""><PM name=""Motor"" access=""R""/><PM name=""Motor.Rated"" access=""R""/><PM name=""Motor.Speed"" access=""C""/></CLASS></ACCESS></ECC>";

    /// <summary>The main window with the factories the loader registers, on its own UI thread.</summary>
    public sealed class Window : IDisposable
    {
        public MainForm Form;
        readonly Thread ui;

        public Window()
        {
            if (Environment.GetEnvironmentVariable("XDG_DATA_HOME") == null)
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "ConfigurePageTests" + Guid.NewGuid().ToString("N")));
            ManualResetEvent shown = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                // Ending a message loop raises Application.ApplicationExit, on which the pages of
                // windows that earlier tests left behind drop their bus events, as at the program's
                // exit; so do this window's pages when it closes.
                using (Form ended = new Form())
                {
                    ended.Shown += (s, e) => ended.Close();
                    Application.Run(ended);
                }
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<moduleloader>" + string.Concat(new[] { "Configuration", "ProductKeys", "ParameterFileNames", "ParameterFile", "ParameterFileHandler", "NetworkHandler", "TestAndConfiguration", "AutoConfiguration" }
                    .Select(f => "<module assembly='CoreModules.dll' class='CoreModules." + f + "Factory'/>")) + "</moduleloader>");
                Program.Load(new ModuleLoader(new ModuleLoaderConfiguration(doc.DocumentElement)));
                Form = new MainForm();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.WaitOne(30000));
        }

        /// <summary>
        /// The pages drop the unit they were given, so later tests' buttons do not reach them; the
        /// licensed type's parameter handler ends and the window closes with whatever it still
        /// shows.
        /// </summary>
        public void Dispose()
        {
            NetworkTests.Publish("Terminate", Type, new NamedEventArgs());
            Form.Invoke(() => NetworkTests.Publish("Navigation", "Select.Network", new NamedEventArgs("Network", "")));
            Form.Invoke(() =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList())
                    open.Close();
                Form.Close();
            });
            Assert.True(ui.Join(10000));
        }
    }

    readonly Window window;
    readonly string Net;

    public ConfigurePageTests(Window window, LicensedStandIn licensed)
    {
        this.window = window;
        Net = "127.0.0.1 " + licensed.Port;
    }

    void Ui(Action act)
    {
        window.Form.Invoke(act);
    }

    static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    static string Text(string key)
    {
        return new System.Resources.ResourceManager("MMIPlugin.Resources.MMIPlug-in", typeof(ExportConfigurationDlg).Assembly).GetString(key);
    }

    Control Page(string tab)
    {
        return window.Form.Controls.Find(tab, true).OfType<TabPage>().Single().Controls[0];
    }

    /// <summary>
    /// Brings a page forward with no unit or network given to the pages yet, so that the page is
    /// not drawn into its document as it comes forward.
    /// </summary>
    void Show(string tab)
    {
        Ui(() => NetworkTests.Publish("Navigation", "Select.Network", new NamedEventArgs("Network", "")));
        Ui(() => ((TabControl)Page(tab).Parent.Parent).SelectedTab = (TabPage)Page(tab).Parent);
    }

    ToolStripItem Button(string name)
    {
        return ((ToolStrip)window.Form.Controls.Find("Buttons", true)[0]).Items[name];
    }

    static IEnumerable<Control> All(Control parent)
    {
        foreach (Control child in parent.Controls)
            foreach (Control c in new[] { child }.Concat(All(child)))
                yield return c;
    }

    /// <summary>
    /// Runs act on the UI thread and closes each modal window it opens, as a user answering them,
    /// until none has come for a while and done holds; at most 30 seconds. Returns their captions.
    /// </summary>
    List<string> Answer(Action act, Func<bool> done = null)
    {
        List<string> captions = new List<string>();
        window.Form.BeginInvoke(act);
        Stopwatch quiet = Stopwatch.StartNew(), all = Stopwatch.StartNew();
        while (quiet.ElapsedMilliseconds < 1500 || (done != null && !done()))
        {
            Assert.True(all.ElapsedMilliseconds < 30000, "still waiting after " + string.Join(", ", captions));
            Thread.Sleep(100);
            Ui(() =>
            {
                foreach (Form modal in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    captions.Add(modal.Text);
                    modal.Close();
                    quiet.Restart();
                }
            });
        }
        return captions;
    }

    /// <summary>Waits for a modal window that matches.</summary>
    Form Modal(Func<Form, bool> match)
    {
        Form found = null;
        Assert.True(SpinWait.SpinUntil(() => { Ui(() => found = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && match(f))); return found != null; }, 10000));
        return found;
    }

    /// <summary>
    /// The licensed stand-in's network with both units registered and announced to the type's
    /// parameter handler with the test's definition. The tree reports that the definition file
    /// the handler found does not load, once per handler.
    /// </summary>
    NetworkHandler Licensed()
    {
        NetworkHandler network = NetworkTests.ConnectLicensed(Net);
        FactoryRegistry.GetObject("ParameterFileHandler", Type);
        Answer(() => { });
        NetworkTests.HandIn(Type, ToolsTests.Load(Definition));
        foreach (string unit in new[] { Unit1, Unit2 })
            NetworkTests.Publish("Unit.Parameter.New", Type, new NamedEventArgs("UnitID", unit, "Type", Type, "Network", Net, "Info", new StringDictionary()));
        return network;
    }

    void Terminate(NetworkHandler network)
    {
        NetworkTests.Publish("Network." + Net, "Terminate", new NamedEventArgs());
        Assert.True(SpinWait.SpinUntil(() => !network.Thread.IsAlive, 10000));
    }

    /// <summary>Motor.Speed as the stand-in holds it for the unit at the address.</summary>
    int Speed(int address)
    {
        IProtocol driver = (IProtocol)FactoryRegistry.GetObject("NetworkDriver", Net, "Modbus/TCP");
        driver.Open();
        byte[] data = driver.ReadMultipleRegisters(address, 2, 2);
        driver.Close();
        return data[0] << 8 | data[1];
    }

    /// <summary>The rows logged on "Log",name from the column after the time on.</summary>
    sealed class Rows : IDisposable
    {
        readonly IEvent ev;
        readonly EventHandler add;
        readonly List<string> items = new List<string>();

        public Rows(string name)
        {
            ev = EventBus.GetObject("Log").Event(name);
            add = (s, e) => { lock (items) items.Add(string.Join(";", ((object[])((NamedEventArgs)e).Value("Data", (object)null)).Skip(2))); };
            ev.Add(add);
        }

        public string[] Items { get { lock (items) return items.ToArray(); } }

        public void Dispose() { ev.Remove(add); }
    }

    /// <summary>Selects a unit of the licensed network as the tree does.</summary>
    void SelectUnit(string unit)
    {
        Ui(() => NetworkTests.Publish("Navigation", "Select.Unit", new NamedEventArgs("Network", Net, "Type", Type, "ProductName", "Fan drive", "UnitID", unit)));
    }

    /// <summary>
    /// The export dialog that the network menu opens offers the selected unit's type with its saved
    /// configurations and writes the chosen one alone to the file named in the save dialog; a type
    /// without a key is listed with no configuration.
    /// </summary>
    [Fact]
    public void J21_SavedConfigurationOfTheUnitsTypeIsExportedToTheFileChosen()
    {
        TestAndConfiguration saved = ConfigTests.Section("Basic Setup", "<SET parameter='Motor.Speed'>700</SET>");
        ((ParameterFileNames)FactoryRegistry.GetObject("ParameterFileNames")).Lookup(Refused);
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        SelectUnit(Unit1);
        window.Form.BeginInvoke(() => ((ToolStripMenuItem)window.Form.MainMenuStrip.Items["Network"]).DropDownItems["ExportConfiguration"].PerformClick());
        ExportConfigurationDlg dialog = (ExportConfigurationDlg)Modal(f => f is ExportConfigurationDlg);
        ComboBox types = Field<ComboBox>(dialog, "ProductKey_comboBox"), configs = Field<ComboBox>(dialog, "Configuration_comboBox");
        Button export = Field<Button>(dialog, "Export_button");
        Ui(() =>
        {
            Assert.Equal(Type, types.SelectedItem);
            types.SelectedItem = Refused;
            Assert.Empty(configs.Items);
            types.SelectedItem = Type;
            Assert.Equal(saved.GetNameList(), configs.Items.Cast<string>());
            Assert.False(export.Enabled);
            configs.SelectedItem = "Basic Setup";
        });
        window.Form.BeginInvoke(export.PerformClick);
        Form save = Modal(f => f != dialog);
        Ui(() =>
        {
            ComboBox name = All(save).OfType<ComboBox>().Single(c => c.DropDownStyle != ComboBoxStyle.DropDownList);
            Assert.Equal("Basic_Setup.XML", name.Text);
            name.Text = Path.Combine(dir, "fans");
            All(save).OfType<Button>().Single(b => b.Text == "Save").PerformClick();
        });
        Assert.True(SpinWait.SpinUntil(() => { bool open = true; Ui(() => open = dialog.Visible); return !open; }, 10000));

        TestAndConfiguration exported = new TestAndConfiguration("", Path.Combine(dir, "fans.xml"));
        Assert.Equal(Type, exported.ProductType);
        Assert.Equal(new[] { "Basic Setup" }, exported.GetNameList());
        Assert.Equal(saved.GetSection("Basic Setup").InnerXml, exported.GetSection("Basic Setup").InnerXml);
        Assert.Equal(dir, ((SystemConfiguration)FactoryRegistry.GetObject("SystemConfiguration")).GetElement("export_config", "path", ""));
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// The configuration chosen in the unit page's menu sets a value in the unit, and a nested test
    /// waits, reads it back and checks it; each step is logged and the page reports the result.
    /// </summary>
    [Fact]
    public void J27_ConfigurationChosenOnTheUnitPageRunsAgainstTheUnit()
    {
        ConfigTests.Section("Speed", "<SET parameter='Motor.Speed'>700</SET><TEST name='Check' loop='1'><SLEEP>100</SLEEP><GET parameter='Motor.Speed'/>" +
            "<EVAL parameter='Motor.Speed' min='600' max='800'/></TEST>");
        NetworkHandler network = Licensed();
        Show("TestLog");
        Configure.ConfigureSetupControl setup = Field<Configure.ConfigureSetupControl>(Page("TestLog"), "SetupTest");
        using (Rows entries = new Rows(Unit1 + ".TestLog.Entry"))
        using (Seen result = new Seen("TestLog.Result", Unit1))
        {
            SelectUnit(Unit1);
            Ui(() => ((ToolStripMenuItem)window.Form.MainMenuStrip.Items["Unit"]).DropDownItems["TestLog.configure"].PerformClick());
            Ui(() => setup.OnMenuChange("Speed"));
            List<string> answered = Answer(Button("TestLog.start_button").PerformClick, () => result.Count > 0);
            Assert.Equal(new[] { "downloading", Text("TL_TestTerminatedHeader") }, answered);
            Assert.True(result.WaitFor(a => true).Value("Success", false));
            Assert.True(SpinWait.SpinUntil(() => entries.Items.Any(r => r.StartsWith("RESULT")), 5000));
            Assert.Equal(new[] { "START;Speed;;;;;", "SET;Motor.Speed;;700;;True;", "TEST;Check;;1;;;", "GET;Motor.Speed;;;;True;",
                "EVAL;Motor.Speed;600;700;800;True;", "END;Check;;;;;", "END;Speed;;;;;", "RESULT;;;;;True;" }, entries.Items);
        }
        Terminate(network);
        Assert.Equal(700, Speed(1));
    }

    /// <summary>
    /// A new configuration named on the page (in its document, which the stand-in page engine
    /// holds) is made from the unit: the start uploads the unit's values into a section of that
    /// name in the type's configurations.
    /// </summary>
    [Fact]
    public void J27_NewConfigurationNamedOnThePageIsMadeFromTheUnit()
    {
        NetworkHandler network = Licensed();
        Show("TestLog");
        Configure.ConfigureSetupControl setup = Field<Configure.ConfigureSetupControl>(Page("TestLog"), "SetupTest");
        Dictionary<string, string> page = null;
        Ui(() => page = PageTests.PageEngine.Load(setup, "ConfigureSetup_webBrowser"));
        using (Seen result = new Seen("TestLog.Result", Unit2))
        {
            SelectUnit(Unit2);
            Ui(() => ((ToolStripMenuItem)window.Form.MainMenuStrip.Items["Unit"]).DropDownItems["TestLog.configure"].PerformClick());
            Ui(() => setup.onDownload());
            page["configname@value"] = "From unit";
            Answer(Button("TestLog.start_button").PerformClick, () => result.Count > 0);
        }
        Terminate(network);
        XmlElement made = new TestAndConfiguration("", ConfigTests.CnfFile(Type)).GetSection("From unit");
        Assert.Equal(Speed(2).ToString(), made.SelectSingleNode("SET[@parameter='Motor.Speed']").InnerText);
    }

    /// <summary>
    /// The configuration chosen on the auto parametrising page for the units' type is run on each
    /// unit of the network in turn. A status window follows each unit, the next unit's takes the
    /// place of the last one, and the last one is closed once its run is over; each unit's result
    /// goes to the network's log file.
    /// </summary>
    [Fact]
    public void J28_AutoParametrisingConfiguresEachUnitOfTheNetworkWithTheStatusWindow()
    {
        ConfigTests.Section("Fans", "<SET parameter='Motor.Speed'>800</SET><EVAL parameter='Motor.Speed' min='800' max='800'/>");
        NetworkHandler network = Licensed();
        AutoParaConfigure.AutoParaSetupConfigureControl page = (AutoParaConfigure.AutoParaSetupConfigureControl)Page("AutoparaSetup");
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        ((SystemConfiguration)FactoryRegistry.GetObject("SystemConfiguration")).SetElementToSection("Network", "id", Net, 1, "directory", dir);
        AutoConfigureLogFileHandler files = new AutoConfigureLogFileHandler();
        files.Init("AutoConfigureLogFileHandler");
        files.Ready.WaitOne();
        files.Reset();
        List<string> shown = new List<string>();
        using (Seen result = new Seen("AutoparaLog.Result", Net), written = new Seen("AutoparaLog.Entry", Net))
        {
            Show("AutoparaSetup");
            Ui(() => NetworkTests.Publish("Navigation", "Select.Network", new NamedEventArgs("Network", Net, "Display", Net)));
            // As the page's script calls them: the configuration for the type, the status window.
            Ui(() => { page.OnMenuChange("Fans", Type); page.Showstatuswindow(Net, "true"); });
            window.Form.BeginInvoke(Button("AutoparaLog.start_button").PerformClick);
            Stopwatch all = Stopwatch.StartNew();
            while (!shown.Any(s => s.StartsWith(Unit2) && s.EndsWith("True")))
            {
                Assert.True(all.ElapsedMilliseconds < 30000, string.Join(", ", shown));
                Thread.Sleep(100);
                Ui(() =>
                {
                    foreach (StatusWindowdlg status in Application.OpenForms.OfType<StatusWindowdlg>().Where(f => f.Visible))
                    {
                        string state = string.Join(" ", new[] { "txtUnitID", "txtConfig", "label10" }.Select(n => Field<Control>(status, n).Text)) + " " + Field<Button>(status, "button1").Enabled;
                        if (!shown.Contains(state))
                            shown.Add(state);
                    }
                });
            }
            Ui(() =>
            {
                StatusWindowdlg last = Application.OpenForms.OfType<StatusWindowdlg>().Single();
                Assert.Equal(100, Field<ProgressBar>(last, "progressBar1").Value);
                Field<Button>(last, "button1").PerformClick();
                Assert.False(last.Visible);
            });
            result.WaitFor(a => a.Value("Success", false));
            Assert.True(SpinWait.SpinUntil(() => written.Count == 2, 5000));
        }
        files.Terminate(5000);
        Terminate(network);

        // Each window shows its unit in progress until the result comes; only the last one waits
        // for its button.
        string done = Text("AP_Status_Succeeded");
        Assert.Equal(new[] { Unit1 + " Fans " + done, Unit2 + " Fans " + done }, shown.Select(s => s.Substring(0, s.LastIndexOf(' '))).Where(s => s.EndsWith(done)).Distinct());
        Assert.Equal(Unit2 + " Fans " + done + " True", shown.Last());
        string[] csv = File.ReadAllLines(Directory.GetFiles(dir).Single());
        Assert.Equal(new[] { Type + ";" + Unit1 + ";Fans;SUCCESS;-", Type + ";" + Unit2 + ";Fans;SUCCESS;-" }, csv.Skip(1).Select(l => string.Join(";", l.Split(';').Skip(2))));
        Assert.Equal(800, Speed(1));
        Assert.Equal(800, Speed(2));
        Directory.Delete(dir, true);
        // A unit that comes to the network later is taken by the new-unit timer's pass over that
        // network, also while another network is selected.
        using (Seen status = new Seen("APObject", "APStatus"))
        {
            Ui(() => NetworkTests.Publish("Navigation", "Select.Network", new NamedEventArgs("Network", OtherNet, "Display", OtherNet)));
            NetworkTests.Publish("Unit", "New", new NamedEventArgs("UnitID", "J28-0003", "Network", Net, "Type", Refused, "ProductName", "DU200"));
            Assert.Equal(Net, status.WaitFor(a => a.Value("ISAPRunning", false), 20000).Value("Network", ""));
        }
    }

    [Fact]
    public void J27_RunForATypeWithoutAKeyIsStartedAndItsHandlerIsRefusedAtTheKeyCheck()
    {
        const string unit = "J27-0001";
        // Brought forward before the unit is given: bringing the setup forward later draws it into
        // the page's document at once.
        Show("TestLog");
        Control page = Page("TestLog");
        Configure.ConfigureSetupControl setup = Field<Configure.ConfigureSetupControl>(page, "SetupTest");
        using (Seen fatal = new Seen("Log", "Fatal"), started = new Seen("TestLog.Start", unit))
        {
            Ui(() => NetworkTests.Publish("Navigation", "Select.Unit", new NamedEventArgs("Network", OtherNet, "Type", Refused, "ProductName", "DU200", "UnitID", unit)));
            Ui(() => ((ToolStripMenuItem)window.Form.MainMenuStrip.Items["Unit"]).DropDownItems["TestLog.configure"].PerformClick());
            Ui(() => Assert.True(setup.Visible && !Field<Control>(page, "TestLog").Visible));

            ToolStripItem start = Button("TestLog.start_button");
            Assert.Contains("Download settings:", Answer(start.PerformClick));
            Assert.Equal(0, started.Count);

            Ui(() => setup.OnMenuChange("Speed"));
            window.Form.BeginInvoke(start.PerformClick);
            NamedEventArgs run = started.WaitFor(a => a.Value("Name", "") == "Speed");
            Assert.Contains("downloading", Answer(() => { }));
            Assert.Equal("TestLog", run.Value("LogName", ""));
            Assert.StartsWith(unit + " ", run.Value("FileName", ""));
            fatal.WaitFor(a => a.Value("Module", "") == "UnitTest" + unit && a.Value("Exception", (object)null) is ProductKeyMissingException);
        }
    }

    /// <summary>
    /// The network page follows the selected network: it is drawn again when that network
    /// connects, and a result of another network leaves the selected network's settings.
    /// </summary>
    [Fact]
    public void J28_NetworkPageIsDrawnAgainOnItsNetworksConnectAndNotForAnotherNetworksResult()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Control page = Page("AutoparaSetup");
        Show("AutoparaSetup");
        foreach (string net in new[] { OtherNet, Net })
            Ui(() => NetworkTests.Publish("Navigation", "Select.Network", new NamedEventArgs("Network", net, "Display", net)));
        ((SystemConfiguration)FactoryRegistry.GetObject("SystemConfiguration")).SetElementToSection("Network", "id", Net, 1, "directory", dir);
        Ui(() => NetworkTests.Publish("Network." + Net, "Connected", new NamedEventArgs("Network", Net, "Status", true)));
        Assert.Equal(dir, Field<Logger.UnitLoggerSetupState>(page, "m_settings").Directory);
        Ui(() => NetworkTests.Publish("AutoparaLog.Result", OtherNet, new NamedEventArgs("Network", OtherNet, "UnitID", "")));
        Assert.Equal(dir, Field<Logger.UnitLoggerSetupState>(page, "m_settings").Directory);
    }

    [Fact]
    public void J28_NetworkPageOffersItsStartAndRefusesARunWithoutAConfiguredUnit()
    {
        Show("AutoparaSetup");
        Ui(() => NetworkTests.Publish("Navigation", "Select.Network", new NamedEventArgs("Network", OtherNet, "Display", OtherNet)));
        ToolStripItem start = Button("AutoparaLog.start_button");
        Assert.True(start.Visible);
        Assert.Contains(Text("LG_Configuration"), Answer(start.PerformClick));
        Assert.True(start.Visible);
    }

    /// <summary>
    /// A run's log longer than a page is read back as an index, also before any entry of the run
    /// has reached the display.
    /// </summary>
    [Fact]
    public void J28_NetworkLogWritesEachResultToTheCsvThatTheLogDisplayReadsBack()
    {
        const string unit = "J28-0002";
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Ui(() => NetworkTests.Publish("Navigation", "Select.Network", new NamedEventArgs("Network", OtherNet, "Display", OtherNet)));
        Control page = Page("AutoparaSetup");
        NameValueCollection columns = new NameValueCollection(Field<Logger.UnitLoggerSetupState>(page, "m_settings").APParameterSettings);
        string file = Field<StringDictionary>(page, "APFilesDict")[OtherNet];
        AutoConfigureLogFileHandler files = new AutoConfigureLogFileHandler();
        files.Init("AutoConfigureLogFileHandler");
        files.Ready.WaitOne();
        files.Reset();
        NamedEventArgs data = null;
        EventHandler take = (s, e) => data = (NamedEventArgs)e;
        using (Seen opened = new Seen("Log", "AutoparaLog.Open"), written = new Seen("AutoparaLog.Entry", OtherNet), shown = new Seen("Mmi", "Button.Show"))
        {
            // As the page announces a run and the configuration handler logs each unit's result.
            NamedEventArgs log = new NamedEventArgs("UnitID", "", "Network", OtherNet, "Type", "", "Directory", dir, "APFileName", file, "AutoParameters", columns, "APLogName", "AutoparaLog");
            NetworkTests.Publish("APLog", "New", log);
            opened.WaitFor(a => a.Value("Network", "") == OtherNet);
            for (int line = 1; line <= 401; line++)
                NetworkTests.Publish("Log", OtherNet + ".AutoparaLog.Entry", new NamedEventArgs("UnitID", unit, "Network", OtherNet, "TotalUnits", 1,
                    "Data", new object[] { line, DateTime.Now, Refused, unit, "Speed", line % 2 == 0 ? "SUCCESS" : "FAIL", line % 2 == 0 ? "" : "term_eval_fail" }));
            Assert.True(SpinWait.SpinUntil(() => written.Count == 401, 15000));

            // The display takes the log as its page subscribes it.
            EventBus.GetObject("Log").Event(OtherNet + ".AutoparaLog").Add(take);
            Assert.True(SpinWait.SpinUntil(() => data != null, 5000));
            EventBus.GetObject("Log").Event(OtherNet + ".AutoparaLog").Remove(take);
            Logger.AutoParaLoggerDisplayControl display = (Logger.AutoParaLoggerDisplayControl)Page("AutoparaLog");
            Ui(() => { try { display.OnLoggerDataStart(null, data); } catch (NullReferenceException) { } });
            shown.WaitFor(a => a.Value("MenuItem", "") == "AutoparaLog.index_button" && a.Value("Visible", false));
            files.Terminate(5000);

            string[] csv = File.ReadAllLines(Path.Combine(dir, file));
            Assert.Equal(string.Join(";", columns.AllKeys.Select(k => columns[k])), csv[0]);
            Assert.EndsWith(";" + Refused + ";" + unit + ";Speed;FAIL;" + Text("term_eval_fail"), csv[1]);
            Assert.Equal(csv.Skip(1), Field<StringCollection>(display, "m_logData").Cast<string>());
        }
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// The log display's index button indexes a log of whole pages read from file, and live
    /// entries that arrive while the index is shown add their row after the file's.
    /// </summary>
    [Fact]
    public void J28_LogDisplayIndexesTheFilesWholePagesAndTheLiveEntriesAfterThem()
    {
        const string net = "J28-index";
        Ui(() =>
        {
            Logger.AutoParaLoggerDisplayControl display = new Logger.AutoParaLoggerDisplayControl();
            Dictionary<string, string> html = PageTests.PageEngine.Load(display, "AutoParaLogger_webBrowser");
            typeof(Logger.AutoParaLoggerDisplayControl).GetMethod("OnInitPage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(display, new object[] { null, new NamedEventArgs("Network", net) });
            Func<int, string> entry = n => n + ";" + DateTime.Today.AddSeconds(n) + ";SUCCESS";
            NameValueCollection columns = new NameValueCollection { { "line.number", "Line" }, { "pc.time", "Time" }, { "TL_Result", "Result" } };
            display.OnLoggerDataStart(null, new NamedEventArgs("AutoParameters", columns, "Data", Enumerable.Range(1, 800).Select(entry).ToArray()));
            // The index's second row opens its page, then the index button goes back.
            display.SetPage("400", "799");
            Assert.DoesNotContain("SetPage", html["body"]);
            NetworkTests.Publish("Mmi", display.Name + ".index", new NamedEventArgs());
            Assert.Contains("SetPage(\"400\",\"799\")", html["body"]);
            // The second live entry after the file's 800 starts the index's third row.
            display.OnLogEntry(null, new NamedEventArgs("Network", net, "Data", entry(801)));
            display.OnLogEntry(null, new NamedEventArgs("Network", net, "Data", entry(802)));
            Assert.Contains("SetPage(\"800\",\"801\")", html["body"]);
        });
    }
}
