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
using Xunit;
using Seen = NetworkTests.Seen;

/// <summary>
/// J21, J27 and J28 in the main window as the program opens it, run on a UI thread of its own.
/// The stand-in's units are refused for lack of a product key (NetworkTests), so no unit reaches
/// the tree: the unit page begins behind that check with "Navigation","Select.Unit" as the tree
/// publishes it. Configurations come only through the TestAndConfiguration factory, which refuses
/// a type without a key, so the export, the configuration menus and every configuration run end
/// there. What needs no key runs for real: the network log that AutoConfigureLogFileHandler
/// writes and the log display reads back, and the status window fed as the configuration handler
/// feeds it. Without a browser engine a page's own drawing stops at its document.
/// </summary>
public class ConfigurePageTests : IClassFixture<ConfigurePageTests.Window>
{
    const string Net = "127.0.0.1 502", Type = "DU200V1.04M200A31";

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
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<moduleloader>" + string.Concat(new[] { "Configuration", "ProductKeys", "ParameterFileNames", "TestAndConfiguration", "AutoConfiguration" }
                    .Select(f => "<module assembly='CoreModules.dll' class='CoreModules." + f + "Factory'/>")) + "</moduleloader>");
                Program.Load(new DemzStop(new TestFezDemo(doc.DocumentElement)));
                Form = new MainForm();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.WaitOne(30000));
        }

        /// <summary>The pages drop the unit they were given, so later tests' buttons do not reach them.</summary>
        public void Dispose()
        {
            Form.Invoke((Action)(() => NetworkTests.Publish("Navigation", "Select.Network", new AEO("Network", ""))));
            Form.Invoke((Action)Form.Close);
            ui.Join(10000);
        }
    }

    readonly Window window;

    public ConfigurePageTests(Window window)
    {
        this.window = window;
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

    void Show(string tab)
    {
        Ui(() => ((TabControl)Page(tab).Parent.Parent).SelectedTab = (TabPage)Page(tab).Parent);
    }

    ToolStripItem Button(string name)
    {
        return ((ToolStrip)window.Form.Controls.Find("Buttons", true)[0]).Items[name];
    }

    /// <summary>
    /// Runs act on the UI thread and closes each modal window it opens, as a user answering them,
    /// until none has come for a while. Returns their captions.
    /// </summary>
    List<string> Answer(Action act)
    {
        List<string> captions = new List<string>();
        window.Form.BeginInvoke(act);
        Stopwatch quiet = Stopwatch.StartNew();
        while (quiet.ElapsedMilliseconds < 1500)
        {
            Thread.Sleep(100);
            Ui(() =>
            {
                foreach (Form modal in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    captions.Add(modal.Text);
                    modal.Close();
                    quiet.Restart();
                }
            });
        }
        return captions;
    }

    [Fact]
    public void J21_ExportDialogFromTheNetworkMenuListsTheTypesButNoConfigurationOfATypeWithoutAKey()
    {
        ParameterFileNames names = (ParameterFileNames)Brimevel.GetObject("ParameterFileNames");
        TestAndConfiguration saved = new TestAndConfiguration("J21B", names.Lookup("J21B") + "_cnf.xml");
        saved.CreateSection("Basic Setup");
        saved.Save();
        names.Lookup("J21A");
        Ui(() => NetworkTests.Publish("Navigation", "Select.Unit", new AEO("Network", Net, "Type", "J21B", "ProductName", "J21", "UnitID", "J21-0001")));

        window.Form.BeginInvoke((Action)(() => ((ToolStripMenuItem)window.Form.MainMenuStrip.Items["Network"]).DropDownItems["ExportConfiguration"].PerformClick()));
        ExportConfigurationDlg dialog = null;
        Assert.True(SpinWait.SpinUntil(() => { Ui(() => dialog = Application.OpenForms.OfType<ExportConfigurationDlg>().FirstOrDefault()); return dialog != null; }, 10000));
        Ui(() =>
        {
            ComboBox types = Field<ComboBox>(dialog, "ProductKey_comboBox");
            List<object> listed = types.Items.Cast<object>().ToList();
            Assert.InRange(listed.IndexOf("J21A"), 0, listed.IndexOf("J21B") - 1);
            // The selected unit's type is offered, but not its saved configuration: the factory
            // refuses the type.
            Assert.Equal("J21B", types.SelectedItem);
            Assert.Empty(Field<ComboBox>(dialog, "Configuration_comboBox").Items);
            Assert.False(Field<Button>(dialog, "Export_button").Enabled);
            dialog.Close();
            // The unit pages give the unit up again.
            NetworkTests.Publish("Navigation", "Select.Network", new AEO("Network", Net));
        });
    }

    [Fact]
    public void J27_ChosenConfigurationIsStartedForTheUnitAndItsHandlerIsRefusedAtTheKeyCheck()
    {
        const string unit = "J27-0001";
        // Brought forward before the unit is given: bringing the setup forward later draws it into
        // the page's document at once.
        Show("TestLog");
        Control page = Page("TestLog");
        Configure.ConfigureSetupControl setup = Field<Configure.ConfigureSetupControl>(page, "SetupTest");
        using (Seen fatal = new Seen("Log", "Fatal"), started = new Seen("TestLog.Start", unit))
        {
            Ui(() => NetworkTests.Publish("Navigation", "Select.Unit", new AEO("Network", Net, "Type", Type, "ProductName", "DU200", "UnitID", unit)));
            Ui(() => ((ToolStripMenuItem)window.Form.MainMenuStrip.Items["Unit"]).DropDownItems["TestLog.configure"].PerformClick());
            Ui(() => Assert.True(setup.Visible && !Field<Control>(page, "TestLog").Visible));

            ToolStripItem start = Button("TestLog.start_button");
            Assert.Contains("Download settings:", Answer(start.PerformClick));
            Assert.Equal(0, started.Count);

            Ui(() => setup.OnMenuChange("Speed"));
            window.Form.BeginInvoke((Action)start.PerformClick);
            AEO run = started.WaitFor(a => a.Value("Name", "") == "Speed");
            Assert.Contains("downloading", Answer(() => { }));
            Assert.Equal("TestLog", run.Value("LogName", ""));
            Assert.StartsWith(unit + " ", run.Value("FileName", ""));
            fatal.WaitFor(a => a.Value("Module", "") == "UnitTest" + unit && a.Value("Exception", (object)null) is ProductKeyMissingException);
        }
    }

    [Fact]
    public void J28_NetworkPageOffersItsStartAndRefusesARunWithoutAConfiguredUnit()
    {
        Show("AutoparaSetup");
        Ui(() => NetworkTests.Publish("Navigation", "Select.Network", new AEO("Network", Net, "Display", Net)));
        ToolStripItem start = Button("AutoparaLog.start_button");
        Assert.True(start.Visible);
        Assert.Contains(Text("LG_Configuration"), Answer(start.PerformClick));
        Assert.True(start.Visible);
    }

    [Fact]
    public void J28_StatusWindowTakesTheUnitsResultAndIsClosedOnceTheRunIsOver()
    {
        const string unit = "J28-0001";
        StatusWindowdlg dialog = null;
        window.Form.BeginInvoke((Action)(() =>
        {
            dialog = new StatusWindowdlg { UnitID = unit, UnitType = Type, Network = Net, Configuration = "Speed", ErrorDescription = "" };
            dialog.ShowDialog(window.Form);
        }));
        Func<string, Control> field = name => Field<Control>(dialog, name);
        Assert.True(SpinWait.SpinUntil(() => { bool up = false; Ui(() => up = dialog != null && dialog.Visible); return up; }, 10000));
        Ui(() => Assert.Equal(new[] { unit, Type, "Speed", Net, Text("AP_Status_InProgress"), "False" },
            new[] { "txtUnitID", "txtUnitType", "txtConfig", "txtNetwork", "label10" }.Select(n => field(n).Text).Concat(new[] { field("button1").Enabled.ToString() })));

        NetworkTests.Publish("Status", unit, new AEO("UnitID", unit, "Network", Net, "Type", Type, "Name", "Speed", "ErrorDescription", "", "Status", 2));
        NetworkTests.Publish("Status.Close", unit, new AEO("UnitID", unit, "Completed", "true", "Count", 1, "Status", "2"));
        Assert.True(SpinWait.SpinUntil(() => { bool done = false; Ui(() => done = field("button1").Enabled); return done; }, 5000));
        Ui(() =>
        {
            Assert.Equal(Text("AP_Status_Succeeded"), field("label10").Text);
            Assert.Equal(100, ((ProgressBar)field("progressBar1")).Value);
            ((Button)field("button1")).PerformClick();
            Assert.False(dialog.Visible);
        });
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
        Ui(() => NetworkTests.Publish("Navigation", "Select.Network", new AEO("Network", Net, "Display", Net)));
        Control page = Page("AutoparaSetup");
        NameValueCollection columns = new NameValueCollection(Field<Logger.UnitLoggerSetupState>(page, "m_settings").APParameterSettings);
        string file = Field<StringDictionary>(page, "APFilesDict")[Net];
        AutoConfigureLogFileHandler files = new AutoConfigureLogFileHandler();
        files.EndOpr("AutoConfigureLogFileHandler");
        files.Ready.WaitOne();
        files.Reset();
        AEO data = null;
        EventHandler take = (s, e) => data = (AEO)e;
        using (Seen opened = new Seen("Log", "AutoparaLog.Open"), written = new Seen("AutoparaLog.Entry", Net), shown = new Seen("Mmi", "Button.Show"))
        {
            // As the page announces a run and the configuration handler logs each unit's result.
            AEO log = new AEO("UnitID", "", "Network", Net, "Type", "", "Directory", dir, "APFileName", file, "AutoParameters", columns, "APLogName", "AutoparaLog");
            NetworkTests.Publish("APLog", "New", log);
            opened.WaitFor(a => a.Value("Network", "") == Net);
            for (int line = 1; line <= 401; line++)
                NetworkTests.Publish("Log", Net + ".AutoparaLog.Entry", new AEO("UnitID", unit, "Network", Net, "TotalUnits", 1,
                    "Data", new object[] { line, DateTime.Now, Type, unit, "Speed", line % 2 == 0 ? "SUCCESS" : "FAIL", line % 2 == 0 ? "" : "term_eval_fail" }));
            Assert.True(SpinWait.SpinUntil(() => written.Count == 401, 15000));

            // The display takes the log as its page subscribes it.
            AEONum.TestIntegrity("Log").Event(Net + ".AutoparaLog").Add(take);
            Assert.True(SpinWait.SpinUntil(() => data != null, 5000));
            AEONum.TestIntegrity("Log").Event(Net + ".AutoparaLog").Remove(take);
            Logger.AutoParaLoggerDisplayControl display = (Logger.AutoParaLoggerDisplayControl)Page("AutoparaLog");
            Ui(() => { try { display.OnLoggerDataStart(null, data); } catch (NullReferenceException) { } });
            shown.WaitFor(a => a.Value("MenuItem", "") == "AutoparaLog.index_button" && a.Value("Visible", false));
            files.Start(5000);

            string[] csv = File.ReadAllLines(Path.Combine(dir, file));
            Assert.Equal(string.Join(";", columns.AllKeys.Select(k => columns[k])), csv[0]);
            Assert.EndsWith(";" + Type + ";" + unit + ";Speed;FAIL;" + Text("term_eval_fail"), csv[1]);
            Assert.Equal(csv.Skip(1), Field<StringCollection>(display, "m_logData").Cast<string>());
        }
        Directory.Delete(dir, true);
    }
}
