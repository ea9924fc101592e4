using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ALRATO;
using CoreModules;
using MMIPlugin;
using Renrenia;
using Tools;
using Xunit;

/// <summary>
/// J18 parameter page, J22 copy application, J24 download definitions, behind the key check. A
/// window holds the network tree and the parameter page as the main window does; the tree
/// connects the licensed stand-in (two units of a type that a built-in default key covers), and
/// a unit and its pages are selected through the tree's methods that its page calls. The
/// parameter page gets the definition the test loaded ("Parameter.Object" on the type the tree
/// gives the unit). Mono's WebBrowser has no engine and the page's handlers write into its
/// document from the first selection on, so a loaded document is stood in for (PageEngine). The
/// page shows the unit's values read from the stand-in, writes and steps one as its script does.
/// The copy is between two applications of one unit: the definition's COPY command, run by the
/// unit's parameter handler, raises "Unit.Application.Copy", and the page reads the source's
/// registers and writes them to the destination's. The copy's status dialog is driven by the bus
/// as the page sends it. The tree offers the download of definitions only where the key of the
/// unit's type grants it; the product's default key does not, so the menu item is disabled.
/// </summary>
public class ParameterPageTests : IClassFixture<LicensedStandIn>
{
    readonly LicensedStandIn licensed;

    public ParameterPageTests(LicensedStandIn licensed)
    {
        this.licensed = licensed;
        FactoryRegistry.RegisterFactory(new ProductKeysFactory());
        FactoryRegistry.RegisterFactory(new ParameterFileNamesFactory());
        FactoryRegistry.RegisterFactory(new ParameterFileFactory());
        FactoryRegistry.RegisterFactory(new ParameterFileHandlerFactory());
        FactoryRegistry.RegisterFactory(new NetworkHandlerFactory());
        // The page encodes its HTML with System.Web's HttpUtility. Under Mono, the encoder it takes
        // from the web configuration replaces the process's configuration system, after which a
        // module loader started later in the test run finds no "moduleloader" section; the
        // default encoder, which that configuration would name, is set beforehand.
        Type encoder = Type.GetType("System.Web.Util.HttpEncoder, System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
        encoder.GetProperty("Current").SetValue(null, encoder.GetProperty("Default").GetValue(null));
    }

    static string Text(string key)
    {
        return new ResourceManager("MMIPlugin.Resources.MMIPlug-in", typeof(CopyApplicationDlg).Assembly).GetString(key);
    }

    /// <summary>
    /// Motor: Speed (limits 10..1000, step 50) and Rated, read only. Apps: two applications of two
    /// registers, the source and destination chosen by number, and a command whose entry 1 copies
    /// "App"+From to "App"+To.
    /// </summary>
    const string Definition = @"<ECC><DEFINES><ENUM name=""Copy""><ITEM name=""0"">#Idle</ITEM><ITEM name=""1"" command=""COPY(@Apps.From,@Apps.To,@Apps.Prefix)"">#Copy</ITEM></ENUM></DEFINES>
<GROUP><GROUP name=""Motor"" dname=""#Parameter"" display=""#Value""><PM name=""Speed"" address=""1"" min=""10"" max=""1000"" step=""50""/><PM name=""Rated"" address=""2""/></GROUP>
<GROUP name=""Apps"" dname=""#Parameter"" display=""#Value""><PM name=""From"" address=""11""/><PM name=""To"" address=""12""/><PM name=""Prefix"" init=""#App""/>
<PM name=""App1"" address=""5"" array=""2""/><PM name=""App2"" address=""7"" array=""2""/><PM name=""Copy"" address=""13"" display=""$Copy[@Apps.Copy]""/></GROUP></GROUP>
<ACCESS><CLASS name=""0""><PM name=""Motor.Speed"" access=""RWD""/><PM name=""Motor.Rated"" access=""RD""/><PM name=""Apps.From"" access=""RWD""/>
<PM name=""Apps.To"" access=""RWD""/><PM name=""Apps.Copy"" access=""RWD""/><PM name=""Apps.App1"" access=""RWD""/><PM name=""Apps.App2"" access=""RWD""/></CLASS></ACCESS></ECC>";

    static void DropDefinitionFiles()
    {
        foreach (string name in ((ParameterFileNames)FactoryRegistry.GetObject("ParameterFileNames")).List().Values)
            File.Delete(name + ".enc");
    }

    static void PutDefinitionFiles()
    {
        foreach (string name in ((ParameterFileNames)FactoryRegistry.GetObject("ParameterFileNames")).List().Values)
            File.WriteAllBytes(name + ".enc", Encoding.ASCII.GetBytes("tests' own definition file"));
    }

    /// <summary>
    /// The tree and the parameter page in a window, their documents loaded; the licensed network
    /// is connected through the tree ("Network","New"), unit 101N-0001 is selected, the test's
    /// definition is handed in on the unit's type, and the body runs with the tree, the page and
    /// the page's HTML. A unit is registered only where a definition file of its type
    /// exists (NetworkHandler.NewUnit); the file is the test's own bytes, which the type's
    /// parameter handler, created by the tree for the first unit, fails to load and deletes
    /// (reported in a message box), so it is put back for the second unit.
    /// </summary>
    void OnLicensedUnit(Action<DorreviaTreeControl, ParameterPageControl, Dictionary<string, string>> body, Action<DorreviaTreeControl> beforeSelect = null)
    {
        string net = "127.0.0.1 " + licensed.Port, type = null;
        ((SystemConfiguration)FactoryRegistry.GetObject("SystemConfiguration")).SetElement(net, "COM_Protocol", "Modbus/TCP");
        DropDefinitionFiles();
        using (NetworkTests.Seen log = new NetworkTests.Seen("Log", "All"), added = new NetworkTests.Seen("Unit", "New"),
                    loadFailed = new NetworkTests.Seen("Error", "product.type"), selected = new NetworkTests.Seen("Navigation", "Select.Unit"))
        using (Form form = new Form())
        using (DorreviaTreeControl tree = new DorreviaTreeControl { Dock = DockStyle.Left })
        using (ParameterPageControl parameters = new ParameterPageControl { Dock = DockStyle.Fill })
        {
            try
            {
                form.Controls.Add(parameters);
                form.Controls.Add(tree);
                form.Show();
                PageTests.PageEngine.Load(form, "DorreviaTree_webBrowser");
                Dictionary<string, string> page = PageTests.PageEngine.Load(form, "Parameter_WebBrowser");
                NetworkTests.Publish("Network", "New", new NamedEventArgs("Name", net, "Display", "Bench"));
                log.WaitFor(a => a.Value("Error", "").StartsWith("An attempt to request a Parameter Definition file from unit 101N-0001"));
                PutDefinitionFiles();
                NetworkTests.Publish("Network." + net, "Rescan", new NamedEventArgs());
                PageTests.Until(() => added.Count > 0 && loadFailed.Count > 0);
                PutDefinitionFiles();
                NetworkTests.Publish("Network." + net, "Rescan", new NamedEventArgs());
                added.WaitFor(a => a.Value("UnitID", "") == "101N-0002");

                beforeSelect?.Invoke(tree);
                tree.OnSelectUnit(net, "101N-0001");
                type = selected.WaitFor(a => a.Value("UnitID", "") == "101N-0001").Value("Type", "");
                Parameters p = ToolsTests.Load(Definition);
                FactoryRegistry.GetObject("ParameterFile", false, type, p);
                NetworkTests.Publish("Parameter.Object", type, new NamedEventArgs("Type", type, "Parameter", p));
                body(tree, parameters, page);
            }
            finally
            {
                NetworkTests.Publish("Network", "Delete", new NamedEventArgs("Name", net));
                PageTests.Until(() => FactoryRegistry.GetObject("NetworkDriver", net) == null);
                if (type != null)
                    NetworkTests.Publish("Terminate", type, new NamedEventArgs());
                DropDefinitionFiles();
                form.Close();
            }
        }
    }

    [Fact]
    public void J18_ParameterPageShowsTheUnitsValuesAndWritesAndStepsOneWithinItsLimits()
    {
        OnLicensedUnit((tree, page, html) =>
        {
            using (NetworkTests.Seen errors = new NetworkTests.Seen("Error.unit", "101N-0001"))
            {
                tree.OnSelectUnitMenu("127.0.0.1 " + licensed.Port, "101N-0001", "Motor");
                // Speed as the unit holds it, above the definition's maximum; Rated read only.
                PageTests.Until(() => html["body"].Contains("id='Motor.Rated'"));
                Assert.Matches("<input class='numInputAboweMax' type='text' value=\"1500\"[^>]*title=\"Range: 10 to 1000\"", html["body"]);
                Assert.Matches("<p title=\"[^\"]*\" class='numInput'>500</p>", html["body"]);

                page.SetItemValue("Motor.Speed", "600");
                PageTests.Until(() => html["script"].Contains("SetEntry(\"Motor.Speed\",\"600\",\"numInput\""));
                page.SetItemValue("Motor.Speed", "5");
                Assert.Equal("parameter_below_min", errors.WaitFor(a => true).Value("EventID", ""));
                Assert.DoesNotContain("SetEntry(\"Motor.Speed\",\"5\"", html["script"]);

                // A step is shown at once and written once the steps stop; none goes past a limit.
                page.OnItemDown("Motor.Speed", "600");
                Assert.Contains("SetValue(\"Motor.Speed\",\"550\")", html["script"]);
                PageTests.Until(() => html["script"].Contains("SetEntry(\"Motor.Speed\",\"550\""));
                page.OnItemUp("Motor.Speed", "990");
                page.OnItemDown("Motor.Speed", "40");
                Assert.DoesNotContain("\"1040\"", html["script"]);
                Assert.DoesNotContain("\"-10\"", html["script"]);
            }
        });
    }

    /// <summary>
    /// The source and destination chosen on the page, the definition's copy command has the unit's
    /// parameter handler raise "Unit.Application.Copy"; the page reads App1 from the unit and
    /// writes it to App2 of the same unit, and sends the result once the data written back
    /// matches. The same application as source and destination is refused with a warning.
    /// </summary>
    [Fact]
    public void J22_CopyCommandCopiesOneApplicationOfTheUnitToAnother()
    {
        OnLicensedUnit((tree, page, html) =>
        {
            List<string> shown = new List<string>();
            using (NetworkTests.Seen copy = new NetworkTests.Seen("Unit.Application.Copy", "CopyApplication"),
                        status = new NetworkTests.Seen("CopyApplication", "Status.Show"))
            {
                tree.OnSelectUnitMenu("127.0.0.1 " + licensed.Port, "101N-0001", "Apps");
                PageTests.Until(() => html["body"].Contains("id='Apps.App2'"));
                page.SetItemValue("Apps.From", "1");
                page.SetItemValue("Apps.To", "1");
                page.SetItemValue("Apps.Copy", "1");
                // Both applications have the same size, so the warning is the one for the same application.
                PageTests.Until(() => shown.Count > 0, shown);
                Assert.Equal(Text("CA_Header"), shown.Single());
                Assert.Equal(0, status.Count);

                copy.Clear();
                page.SetItemValue("Apps.To", "2");
                page.SetItemValue("Apps.Copy", "1");
                NamedEventArgs started = copy.WaitFor(a => true);
                Assert.Equal("App1", started.Value("Source", ""));
                Assert.Equal("App2", started.Value("Destination", ""));
                PageTests.Until(() => status.Count > 0);
                Assert.Equal(CopyAppStats.SUCCESS, status.WaitFor(a => true).Value("Status", -1));

                NamedEventArgs read = null;
                NetworkTests.Publish("Unit.Parameter.Request", NetworkTests.LicensedType, new NamedEventArgs("Name", "Apps.App2", "UnitID", "101N-0001",
                    "AckHandler", new EventHandler((s, e) => read = (NamedEventArgs)e)));
                PageTests.Until(() => read != null);
                Assert.Equal(new byte[] { 0, 5, 0, 6 }, ((Dictionary<string, ParameterDataItem>)read.Value("ValueList", (object)null))["Apps.App2"].Data);
            }
        });
    }

    static ToolStripItem DownloadItem(DorreviaTreeControl tree)
    {
        tree.OnUnitContext();
        WebBrowser browser = (WebBrowser)tree.Controls.Find("DorreviaTree_webBrowser", true)[0];
        ToolStripItem download = browser.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Name == "downloadToolStripMenuItem");
        tree.OnUnitContextEnd();
        return download;
    }

    /// <summary>
    /// The unit's menu offers the download of definitions (enabled as built) only where the key
    /// of the unit's type grants it (DorreviaTreeControl.OnSelectUnit); the product's default key
    /// does not, so selecting the unit disables it.
    /// </summary>
    [Fact]
    public void J24_DownloadOfDefinitionsIsNotOfferedForTheDefaultKey()
    {
        OnLicensedUnit((tree, page, html) => Assert.False(DownloadItem(tree).Enabled), tree => Assert.True(DownloadItem(tree).Enabled));
    }

    [Fact]
    public void J22_CopyStatusDialogShowsProgressThenTheResultSentOnTheBusAndClosesItself()
    {
        string progress = null, result = null;
        Color color = Color.Empty;
        Exception error = null;
        Thread ui = new Thread(() =>
        {
            try
            {
                using (CopyApplicationDlg dialog = new CopyApplicationDlg())
                {
                    Label status = (Label)dialog.Controls["lblStatus"];
                    dialog.Status = CopyAppStats.WAITING;
                    // The page sends the result from its own thread once the data written back matches.
                    dialog.Shown += (s, e) =>
                    {
                        progress = status.Text;
                        ThreadPool.QueueUserWorkItem(_ => EventBus.GetObject("CopyApplication").Event("Status.Show")
                            .Raise(null, new NamedEventArgs("Status", CopyAppStats.SUCCESS)));
                    };
                    dialog.ShowDialog();
                    result = status.Text;
                    color = status.BackColor;
                }
            }
            catch (Exception ex) { error = ex; }
        });
        ui.IsBackground = true;
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        Assert.True(ui.Join(20000), "the dialog did not close itself");
        Assert.Null(error);
        Assert.Equal(Text("CA_Status_InProgress"), progress);
        Assert.Equal(Text("CA_Status_Succeeded"), result);
        Assert.Equal(Color.Green, color);
    }

    [Fact]
    public void PathChosenInTheNavigationBarBecomesTheUnitsCurrentPage()
    {
        FactoryRegistry.RegisterFactory(new ProductKeysFactory());
        using (NetworkTests.Seen current = new NetworkTests.Seen("UnitPage", "Current"))
        using (Navigation bar = new Navigation())
        {
            NetworkTests.Publish("Navigation", "Select.Unit", new NamedEventArgs("UnitPage", "", "Type", NetworkTests.LicensedType, "UnitID", "101N-0001", "Network", "bench"));
            bar.SetDirectory("Motor");
            NamedEventArgs page = current.WaitFor(a => a.Value("UnitPage", "") == "Motor");
            Assert.Equal("101N-0001", page.Value("UnitID", ""));
            Assert.Equal("bench", page.Value("Network", ""));
        }
    }
}
