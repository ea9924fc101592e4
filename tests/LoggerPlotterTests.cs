using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using ALRATO;
using CoreModules;
using LogFile;
using Logger;
using Plotter;
using Xunit;
using Seen = NetworkTests.Seen;

/// <summary>
/// J25 logger pages and J26 plotter as the main window hosts them, on a UI thread of their own.
/// The stand-in's units are refused for lack of a product key (NetworkHandler.NewUnit), so a run
/// from the start ends with no unit to select. Behind that, the setup pages and the plot display
/// look the key up again as they take a unit (LoggerSetupPageControl.OnInitPage,
/// PlotterSetupControl.OnInitPage, PlotterDisplayControl.OnInitPage) and take their start, stop,
/// plot, save and print commands only under the key's product type: those steps end there. The
/// log display needs no key: it shows the unit's CSV as LogFileHandler writes it.
/// </summary>
public class LoggerPlotterTests
{
    const string Type = "DU200V1.04M200A31", Net = "127.0.0.1 502";

    static AEO Unit(string unit)
    {
        return new AEO("Network", Net, "Type", Type, "ProductName", "DU200", "UnitID", unit);
    }

    /// <summary>Handles what other threads hand to the controls until done holds.</summary>
    static void Pump(Func<bool> done)
    {
        Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return done(); }, 15000));
    }

    /// <summary>A log row as LoggerHandler publishes it.</summary>
    static void Row(string unit, int line)
    {
        NetworkTests.Publish("Log", unit + ".UnitLog.Entry", new AEO("UnitID", unit, "Type", Type, "Network", Net, "Data", new object[] { line, DateTime.Now, line * 10 }));
    }

    [Fact]
    public void J25_LogDisplayShowsTheUnitsCsvPagesThroughItsIndexFollowsNewRowsAndExportsThem()
    {
        const string unit = "J25-0001";
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        LogFileHandler files = new LogFileHandler();
        files.EndOpr("LogFileHandler");
        files.Ready.WaitOne();
        files.Reset();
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
                AEO start = new AEO("Parameters", columns, "Units", new NameValueCollection { { "Motor.Speed", "rpm" } },
                    "FileName", unit + ".csv", "Directory", dir, "UnitID", unit, "Type", Type, "Network", Net);
                start.Add("LogName", "UnitLog");
                NetworkTests.Publish("Log", "New", start);
                opened.WaitFor(a => a.Value("UnitID", "") == unit);
                for (int line = 1; line <= 401; line++)
                    Row(unit, line);
                written.WaitFor(a => a.Value("Data", "").StartsWith("401;"));

                NetworkTests.Publish("Navigation", "Select.Unit", Unit(unit));
                NetworkTests.Publish("Mmi.View", unit, new AEO("MenuItem", "UnitLog.view"));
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
        files.Start(5000);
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
                NetworkTests.Publish("Mmi", "Button.Start", new AEO("MenuItem", "UnitLog.start"));
                NetworkTests.Publish("Mmi.View", unit, new AEO("MenuItem", "UnitPlot.view"));
                Assert.Equal(0, logs.Count);
                Assert.Equal(0, plots.Count);
                Assert.Equal(new[] { ScreenTests.Text("PC_SavePlot"), ScreenTests.Text("PS_SaveFailedHeader") },
                    ScreenTests.Answering(() => NetworkTests.Publish("Mmi", "Menu", new AEO("MenuItem", "show_plot_export_dialog")), plot));
            }
        });
        File.Delete(plot);
    }

    /// <summary>
    /// A plot file begins as PlotterControl.SaveChart writes it; the viewer reads that header and
    /// stops at the key check of the file's unit type.
    /// </summary>
    [Fact]
    public void J26_ViewerReadsTheSavedPlotsHeaderAndStopsAtTheKeyCheck()
    {
        string file = Path.GetTempFileName();
        using (FileStream fs = File.Create(file))
            foreach (object value in new object[] { "J26-0001", 1, "J26-0001", Type, false, true })
                new BinaryFormatter().Serialize(fs, value);
        ScreenTests.OnUi(() =>
        {
            using (PlotterViewCtrl view = new PlotterViewCtrl())
            using (FileStream fs = File.OpenRead(file))
            {
                Assert.Equal(Type, Assert.Throws<ProductKeyMissingException>(() => view.LoadChart(fs)).Message);
                Assert.Equal("J26-0001 " + ScreenTests.Text("PS_Saved"), view.UnitName);
            }
        });
        File.Delete(file);
    }
}
