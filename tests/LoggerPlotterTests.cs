using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using ALRATO;
using CoreModules;
using LogFile;
using Logger;
using Plotter;
using Renrenia;
using Xceed.Chart.Core;
using Xunit;
using Seen = NetworkTests.Seen;

/// <summary>
/// J25 logger pages and J26 plotter as the main window hosts them, on a UI thread of their own.
/// The DU200 units are refused for lack of a product key (NetworkHandler.NewUnit); given such a
/// unit anyway, the pages look the key up again as they take it (LoggerSetupPageControl,
/// PlotterSetupControl and PlotterDisplayControl OnInitPage), so no log starts and no plot is set
/// up or saved, and the viewer refuses a saved plot of its type. Behind the check, the licensed
/// stand-in's unit 101N-0001 is registered by its network and its handler gets a definition the
/// test loaded; the pages' browsers are given a loaded document (PageEngine) and the user's
/// choices are made through the methods the pages' script calls. The log display needs no key: it
/// shows the unit's CSV as LogFileHandler writes it.
/// </summary>
public class LoggerPlotterTests : IClassFixture<LicensedStandIn>
{
    readonly LicensedStandIn licensed;

    public LoggerPlotterTests(LicensedStandIn licensed)
    {
        this.licensed = licensed;
        FactoryRegistry.RegisterFactory(new ProductKeysFactory());
        FactoryRegistry.RegisterFactory(new ParameterFileNamesFactory());
        FactoryRegistry.RegisterFactory(new ParameterFileFactory());
        FactoryRegistry.RegisterFactory(new NetworkHandlerFactory());
    }

    const string Type = "DU200V1.04M200A31", Net = "127.0.0.1 502";

    static NamedEventArgs Unit(string unit)
    {
        return new NamedEventArgs("Network", Net, "Type", Type, "ProductName", "DU200", "UnitID", unit);
    }

    /// <summary>Handles what other threads hand to the controls until done holds.</summary>
    static void Pump(Func<bool> done)
    {
        Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return done(); }, 15000));
    }

    /// <summary>A log row as LoggerHandler publishes it.</summary>
    static void Row(string unit, int line)
    {
        NetworkTests.Publish("Log", unit + ".UnitLog.Entry", new NamedEventArgs("UnitID", unit, "Type", Type, "Network", Net, "Data", new object[] { line, DateTime.Now, line * 10 }));
    }

    const string LicensedType = NetworkTests.LicensedType, Licensed = "101N-0001";

    /// <summary>Class 0 may log and plot the Motor group and Speed in it, not Rated.</summary>
    const string Definition = @"<ECC><GROUP><GROUP name=""Motor"" dname=""#Motor"">
<PM name=""Speed"" address=""1"" unit=""#rpm""/><PM name=""Rated"" address=""2""/>
</GROUP></GROUP><ACCESS><CLASS name=""0""><PM name=""Motor"" access=""P""/><PM name=""Motor.Speed"" access=""P""/></CLASS></ACCESS></ECC>";

    /// <summary>
    /// Connects the licensed stand-in, whose units are registered at once as the definition file
    /// that the network only checks for holds the test's bytes, and hands the unit's handler a
    /// definition loaded by the test, as the network tree and an upload do. Returns the network.
    /// </summary>
    static NetworkHandler ConnectWithDefinition(string net)
    {
        File.WriteAllBytes(((ParameterFileNames)FactoryRegistry.GetObject("ParameterFileNames")).Lookup(LicensedType) + ".enc", Encoding.ASCII.GetBytes("tests' own definition file"));
        ((SystemConfiguration)FactoryRegistry.GetObject("SystemConfiguration")).SetElement(net, "COM_Protocol", "Modbus/TCP");
        NetworkHandler network;
        using (Seen added = new Seen("Unit", "New"))
        {
            network = (NetworkHandler)FactoryRegistry.GetObject("NetworkHandler", net);
            added.WaitFor(a => a.Value("UnitID", "") == Licensed);
        }
        NetworkTests.StartParameters(net, Licensed, ToolsTests.Load(Definition));
        return network;
    }

    /// <summary>The points of Speed's line in the plot.</summary>
    static ArrayList Points(PlotterDisplayControl display)
    {
        return ScreenTests.Field<Dictionary<string, LineSeries>>(display, "m_LineSeries").TryGetValue("Motor.Speed", out LineSeries line) ? line.Values : new ArrayList();
    }

    static LogFileHandler StartFiles()
    {
        LogFileHandler files = new LogFileHandler();
        files.Init("LogFileHandler");
        files.Ready.WaitOne();
        files.Reset();
        return files;
    }

    static void Terminate(NetworkHandler network, string net)
    {
        NetworkTests.Publish("Terminate", LicensedType, new NamedEventArgs());
        NetworkTests.Publish("Network." + net, "Terminate", new NamedEventArgs());
        Assert.True(SpinWait.SpinUntil(() => !network.Thread.IsAlive, 10000));
    }

    /// <summary>
    /// Selects the licensed unit on the shown pages; the logger page offers Speed, not Rated, and
    /// the user ticks it, types an interval of 0 and presses start, which raises the interval to 1.
    /// </summary>
    static void StartLog(LoggerControl logger, string net)
    {
        Dictionary<string, string> page = PageTests.PageEngine.Load(logger, "Logger_webBrowser", true);
        NetworkTests.Publish("Navigation", "Select.Unit", new NamedEventArgs("Network", net, "Type", LicensedType, "UnitID", Licensed));
        Pump(() => page.ContainsKey("script") && page["script"].Contains("selectParameter(\"Motor.Speed\")"));
        Assert.DoesNotContain("Motor.Rated", page["script"]);
        ScreenTests.Field<LoggerSetupPageControl>(logger, "loggerSetupPage").OnSelectParameter("Motor.Speed", "TRUE");
        page["loginterval@value"] = "0";
        NetworkTests.Publish("Mmi", "Button.Start", new NamedEventArgs("MenuItem", "UnitLog.start"));
        Pump(() => page["loginterval@value"] == "1");
    }

    [Fact]
    public void J25_LogDisplayShowsTheUnitsCsvPagesThroughItsIndexFollowsNewRowsAndExportsThem()
    {
        const string unit = "J25-0001";
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        LogFileHandler files = StartFiles();
        ScreenTests.OnUi(() =>
        {
            using (Form host = new Form())
            using (Seen opened = new Seen("Log", "UnitLog.Open"), written = new Seen("UnitLog.Entry", unit))
            {
                LoggerControl page = new LoggerControl();
                host.Controls.Add(page);
                host.Show();
                // The log as the setup page starts it, then more rows than one page shows.
                NameValueCollection columns = new NameValueCollection { { "line.number", "Line" }, { "pc.time", "Time" }, { "Motor.Speed", "Speed" } };
                NamedEventArgs start = new NamedEventArgs("Parameters", columns, "Units", new NameValueCollection { { "Motor.Speed", "rpm" } },
                    "FileName", unit + ".csv", "Directory", dir, "UnitID", unit, "Type", Type, "Network", Net);
                start.Add("LogName", "UnitLog");
                NetworkTests.Publish("Log", "New", start);
                opened.WaitFor(a => a.Value("UnitID", "") == unit);
                for (int line = 1; line <= 401; line++)
                    Row(unit, line);
                written.WaitFor(a => a.Value("Data", "").StartsWith("401;"));

                NetworkTests.Publish("Navigation", "Select.Unit", Unit(unit));
                NetworkTests.Publish("Mmi.View", unit, new NamedEventArgs("MenuItem", "UnitLog.view"));
                LoggerDisplayControl display = ScreenTests.Field<LoggerDisplayControl>(page, "UnitLog");
                Func<StringCollection> shown = () => ScreenTests.Field<StringCollection>(display, "m_logData");
                Pump(() => shown() != null && shown().Count == 401);
                Assert.Equal(File.ReadAllLines(Path.Combine(dir, unit + ".csv")).Skip(1), shown().Cast<string>());
                Assert.True(ScreenTests.Field<bool>(display, "m_showIndex"));

                // The index's last row (400..400) opens a page, which follows the next row.
                display.SetPage("400", "400");
                Assert.False(ScreenTests.Field<bool>(display, "m_showIndex"));
                Row(unit, 402);
                Pump(() => shown().Count == 402);
                Assert.Equal(401, ScreenTests.Field<int>(display, "m_selectLastLine"));

                // The export writes the page template from the program's folder, then this table.
                string export = Path.Combine(dir, "export.htm");
                using (StreamWriter sw = new StreamWriter(export))
                    typeof(LoggerDisplayControl).GetMethod("WriteLogPage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(display, new object[] { sw });
                string[] table = File.ReadAllLines(export);
                Assert.Contains(">Speed <nobr>[rpm]", table[0]);
                Assert.Equal(402, table.Count(l => l.StartsWith("<tr>")));
                Assert.StartsWith("<tr><td class='tableCol0' style='text-align: center;'><nobr>402&nbsp;", table[402]);
                Assert.Contains("<nobr>4020&nbsp;", table[402]);
            }
        });
        files.Terminate(5000);
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Up to the pages' key check: the logger page offers its start button and the plot page its
    /// view, but without a key for the type no log is started, no plot set up is sent and the plot
    /// cannot be saved.
    /// </summary>
    [Fact]
    public void J25_J26_StartLivePlotAndSaveEndAtThePagesKeyCheck()
    {
        const string unit = "J25-0002";
        string plot = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".plt");
        ScreenTests.OnUi(() =>
        {
            using (Form host = new Form())
            using (Seen buttons = new Seen("Mmi", "Button.Show"), logs = new Seen("Log", "New"), plots = new Seen("UnitPlot.Start", unit))
            {
                host.Controls.Add(new LoggerControl());
                host.Controls.Add(new PlotterControl());
                host.Show();
                NetworkTests.Publish("Navigation", "Select.Unit", Unit(unit));
                buttons.WaitFor(a => a.Value("MenuItem", "") == "UnitLog.start_button" && a.Value("Visible", false));
                NetworkTests.Publish("Mmi", "Button.Start", new NamedEventArgs("MenuItem", "UnitLog.start"));
                NetworkTests.Publish("Mmi.View", unit, new NamedEventArgs("MenuItem", "UnitPlot.view"));
                Assert.Equal(0, logs.Count);
                Assert.Equal(0, plots.Count);
                Assert.Equal(new[] { ScreenTests.Text("PC_SavePlot"), ScreenTests.Text("PS_SaveFailedHeader") },
                    ScreenTests.Answering(() => NetworkTests.Publish("Mmi", "Menu", new NamedEventArgs("MenuItem", "show_plot_export_dialog")), plot));
            }
        });
        File.Delete(plot);
    }

    /// <summary>
    /// The logger page takes the unit, its definition and the user's choices and starts the log:
    /// the CSV gets a row each second with Speed as the unit holds it. Stop ends the rows and
    /// offers start again.
    /// </summary>
    [Fact]
    public void J25_LoggerPageStartsALogOfTheLicensedUnitWhoseRowsCarryItsValues()
    {
        string net = "127.0.0.1 " + licensed.Port, dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        LogFileHandler files = StartFiles();
        ScreenTests.OnUi(() =>
        {
            ((SystemConfiguration)FactoryRegistry.GetObject("SystemConfiguration")).SetElement("LoggerPage", "Directory", dir);
            NetworkHandler network = ConnectWithDefinition(net);
            using (Form host = new Form())
            using (Seen buttons = new Seen("Mmi", "Button.Show"), rows = new Seen("UnitLog.Entry", Licensed))
            {
                LoggerControl logger = new LoggerControl();
                host.Controls.Add(logger);
                host.Show();
                StartLog(logger, net);
                Pump(() => rows.Count >= 3);
                buttons.WaitFor(a => a.Value("MenuItem", "") == "UnitLog.stop_button");
                buttons.Clear();
                NetworkTests.Publish("Mmi", "Button.Start", new NamedEventArgs("MenuItem", "UnitLog.stop"));
                Pump(() => buttons.Count > 0);
                Assert.Equal("UnitLog.start_button", buttons.WaitFor(a => a.Value("Visible", false)).Value("MenuItem", ""));
                Thread.Sleep(1200);
                int written = rows.Count;
                Thread.Sleep(1500);
                Assert.Equal(written, rows.Count);
                string[] csv = File.ReadAllLines(Directory.GetFiles(dir).Single());
                Assert.Equal("Line;Time;Motor / Motor.Speed [rpm]", csv[0]);
                Assert.Equal(new[] { "1", "2", "3" }, csv.Skip(1).Take(3).Select(l => l.Split(';')[0]));
                Assert.All(csv.Skip(1), l => Assert.EndsWith(";1500", l));
            }
            Terminate(network, net);
        });
        files.Terminate(5000);
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// With the log running, the plot setup offers the logged parameter with a line colour; Speed
    /// ticked and the plot viewed, the display draws each new row, the plot is saved through the
    /// menu, and the viewer opens the saved file with its points.
    /// </summary>
    [Fact]
    public void J26_PlotOfTheLicensedUnitFollowsTheLogIsSavedAndOpensInTheViewer()
    {
        string net = "127.0.0.1 " + licensed.Port, dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string plot = Path.Combine(dir, "fan.plt");
        Directory.CreateDirectory(dir);
        LogFileHandler files = StartFiles();
        ScreenTests.OnUi(() =>
        {
            ((SystemConfiguration)FactoryRegistry.GetObject("SystemConfiguration")).SetElement("LoggerPage", "Directory", dir);
            NetworkHandler network = ConnectWithDefinition(net);
            using (Form host = new Form())
            using (Seen buttons = new Seen("Mmi", "Button.Show"), plots = new Seen("UnitPlot.Start", Licensed))
            {
                LoggerControl logger = new LoggerControl();
                PlotterControl plotter = new PlotterControl();
                host.Controls.Add(logger);
                host.Controls.Add(plotter);
                host.Show();
                Dictionary<string, string> setupPage = PageTests.PageEngine.Load(plotter, "setup_webBrowser", true);
                StartLog(logger, net);
                Pump(() => setupPage.ContainsKey("script") && setupPage["script"].Contains("SetLineColor('Motor.Speed'"));
                Assert.Contains("SetView", setupPage["header0"]);
                PlotterSetupControl setup = ScreenTests.Field<PlotterSetupControl>(plotter, "PlotterSetup");
                setup.OnSelectParameter("Motor.Speed", "TRUE");
                buttons.WaitFor(a => a.Value("MenuItem", "") == "UnitPlot.view_button" && a.Value("Visible", false));
                NetworkTests.Publish("Mmi.View", Licensed, new NamedEventArgs("MenuItem", "UnitPlot.view"));
                Pump(() => plots.Count > 0);
                PlotterDisplayControl display = ScreenTests.Field<PlotterDisplayControl>(plotter, "Plotter");
                Func<StringCollection> data = () => ScreenTests.Field<StringCollection>(display, "m_logData");
                Pump(() => data().Count >= 3 && Points(display).Count >= 2);
                Assert.All(Points(display).Cast<object>(), y => Assert.Equal(1500.0, y));
                Assert.Equal(new[] { ScreenTests.Text("PC_SavePlot") },
                    ScreenTests.Answering(() => NetworkTests.Publish("Mmi", "Menu", new NamedEventArgs("MenuItem", "show_plot_export_dialog")), plot));
                NetworkTests.Publish("Mmi", "Button.Start", new NamedEventArgs("MenuItem", "UnitLog.stop"));

                // The viewer drops rows less than a second after the one before, then plots the rest.
                using (PlotterViewCtrl view = new PlotterViewCtrl())
                {
                    view.LoadChart(File.OpenRead(plot));
                    Assert.Equal(Licensed + " " + ScreenTests.Text("PS_Saved"), view.UnitName);
                    PlotterDisplayControl shown = ScreenTests.Field<PlotterDisplayControl>(view, "plotterDispalyControl1");
                    string[] rows = ScreenTests.Field<StringCollection>(shown, "m_logData").Cast<string>().ToArray();
                    Assert.Equal(data()[0], rows[0]);
                    Assert.All(rows.Zip(rows.Skip(1), (a, b) => DateTime.Parse(b.Split(';')[1]) - DateTime.Parse(a.Split(';')[1])), d => Assert.True(d.TotalSeconds >= 1));
                    Assert.Equal(Enumerable.Repeat((object)1500.0, rows.Length), Points(shown).Cast<object>());

                    // Its setup and back: the plot is drawn again from the saved rows.
                    ScreenTests.Field<Button>(view, "configure_button").PerformClick();
                    Assert.Equal(0, Points(shown).Count);
                    ScreenTests.Field<Button>(view, "view_button").PerformClick();
                    Assert.Equal(rows.Length, Points(shown).Count);
                }
            }
            Terminate(network, net);
        });
        files.Terminate(5000);
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Behind the check, a start with no parameter chosen starts no log: the page warns and offers
    /// start again.
    /// </summary>
    [Fact]
    public void J25_StartWithNothingChosenWarnsAndStartsNoLog()
    {
        ScreenTests.OnUi(() =>
        {
            using (Form host = new Form())
            using (Seen buttons = new Seen("Mmi", "Button.Show"), logs = new Seen("Log", "New"))
            {
                LoggerControl logger = new LoggerControl();
                host.Controls.Add(logger);
                host.Show();
                PageTests.PageEngine.Load(logger, "Logger_webBrowser", true);
                NetworkTests.Publish("Navigation", "Select.Unit", new NamedEventArgs("Network", Net, "Type", LicensedType, "UnitID", "101N-0009"));
                Pump(() => buttons.Count > 0);
                ScreenTests.Field<LoggerSetupPageControl>(logger, "loggerSetupPage").OnSelectParameter("Motor.Speed", "FALSE");
                buttons.Clear();
                Assert.Equal(new[] { ScreenTests.Text("LG_NoSelectionHeader") }, ScreenTests.Answering(() =>
                {
                    NetworkTests.Publish("Mmi", "Button.Start", new NamedEventArgs("MenuItem", "UnitLog.start"));
                    Pump(() => buttons.Count > 0);
                }));
                Assert.Equal("UnitLog.start_button", buttons.WaitFor(a => a.Value("Visible", false)).Value("MenuItem", ""));
                Assert.Equal(0, logs.Count);
            }
        });
    }

    /// <summary>
    /// The viewer refuses a plot file whose header holds another stream version, a type other than
    /// text, number or flag, or a unit type without a key (the DU200), before it reads any plot.
    /// </summary>
    [Fact]
    public void J26_ViewerRefusesAnotherVersionForeignTypesAndAnUnlicensedType()
    {
        string file = Path.GetTempFileName();
        Func<object[], Exception> open = header =>
        {
            using (FileStream fs = File.Create(file))
                foreach (object value in header)
                    new BinaryFormatter().Serialize(fs, value);
            Exception refused = null;
            ScreenTests.OnUi(() =>
            {
                using (PlotterViewCtrl view = new PlotterViewCtrl())
                using (FileStream fs = File.OpenRead(file))
                    refused = Record.Exception(() => view.LoadChart(fs));
            });
            return refused;
        };
        Assert.IsType<MMIPlugin.UnknownFileFormatException>(open(new object[] { "J26-0001", 2 }));
        Assert.IsType<SerializationException>(open(new object[] { DateTime.Now, 1 }));
        Assert.Equal(Type, Assert.IsType<ProductKeyMissingException>(open(new object[] { "J26-0001", 1, "J26-0001", Type, false, true })).Message);
        File.Delete(file);
    }
}
