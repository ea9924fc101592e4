using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using ALRATO;
using CoreModules;
using LogFile;
using Renrenia;
using Xunit;
using Seen = NetworkTests.Seen;

/// <summary>
/// J11-J13 on the licensed stand-in: its network registers both units, whose type a built-in
/// default key covers, and they are announced to the type's parameter handler, which holds the
/// test's own definition (as the network tree does); the key grants the definition's access
/// class 0. Configurations run against a unit (nested TEST sections, SLEEP, SET, GET, EVAL) and
/// are uploaded from it, the network's automatic parametrising configures both units in turn
/// and writes the network CSV, and the unit logger writes the unit's values. A type without a
/// key is still refused at the check, and its logger rows show "-".
/// </summary>
public class ConfigTests : IClassFixture<LicensedStandIn>
{
    const string Type = NetworkTests.LicensedType, Unit1 = "101N-0001", Unit2 = "101N-0002";
    const string Definition = @"<ECC><GROUP>
<GROUP name=""Motor"" dname=""#Motor""><PM name=""Speed"" dname=""#Speed"" address=""2"" min=""10"" max=""1000""/><PM name=""Mode"" dname=""#Mode"" address=""3""/></GROUP>
</GROUP><ACCESS><CLASS name=""0""><PM name=""Motor"" access=""R""/><PM name=""Motor.Speed"" access=""CL""/><PM name=""Motor.Mode"" access=""CL""/></CLASS></ACCESS></ECC>";

    readonly LicensedStandIn licensed;

    static ConfigTests()
    {
        if (Environment.GetEnvironmentVariable("XDG_DATA_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "ConfigTests" + Guid.NewGuid().ToString("N")));
    }

    public ConfigTests(LicensedStandIn licensed)
    {
        this.licensed = licensed;
        FactoryRegistry.RegisterFactory(new ConfigurationFactory());
        FactoryRegistry.RegisterFactory(new ProductKeysFactory());
        FactoryRegistry.RegisterFactory(new ParameterFileNamesFactory());
        FactoryRegistry.RegisterFactory(new ParameterFileFactory());
        FactoryRegistry.RegisterFactory(new ParameterFileHandlerFactory());
        FactoryRegistry.RegisterFactory(new NetworkHandlerFactory());
        FactoryRegistry.RegisterFactory(new TestAndConfigurationFactory());
        FactoryRegistry.RegisterFactory(new AutoConfigurationFactory());
    }

    /// <summary>
    /// The licensed network with both units announced to the type's parameter handler, which gets
    /// the test's definition through the ParameterFile factory and "Parameter.Object".
    /// </summary>
    sealed class Bench : IDisposable
    {
        public readonly string Net;
        readonly NetworkHandler network;
        readonly ModuleBase parameters;

        public Bench(LicensedStandIn standIn, bool define = true)
        {
            Net = "127.0.0.1 " + standIn.Port;
            NamedEventArgs[] units;
            using (Seen added = new Seen("Unit", "New"))
            {
                network = NetworkTests.ConnectLicensed(Net);
                units = new[] { added.WaitFor(a => a.Value("UnitID", "") == Unit1), added.WaitFor(a => a.Value("UnitID", "") == Unit2) };
            }
            parameters = (ModuleBase)FactoryRegistry.GetObject("ParameterFileHandler", Type);
            foreach (NamedEventArgs unit in units)
                NetworkTests.Publish("Unit.Parameter.New", Type, unit);
            if (define)
                Define();
        }

        public void Define()
        {
            NetworkTests.HandIn(Type, ToolsTests.Load(Definition));
        }

        public void Dispose()
        {
            NetworkTests.Publish("Terminate", Type, new NamedEventArgs());
            Assert.True(SpinWait.SpinUntil(() => !parameters.Thread.IsAlive, 10000));
            NetworkTests.Publish("Network." + Net, "Terminate", new NamedEventArgs());
            Assert.True(SpinWait.SpinUntil(() => !network.Thread.IsAlive, 10000));
        }
    }

    /// <summary>Records the rows of one bus event in order.</summary>
    sealed class Rows : IDisposable
    {
        readonly IEvent ev;
        readonly EventHandler handler;
        readonly List<object[]> rows = new List<object[]>();

        public Rows(string obj, string name)
        {
            ev = EventBus.GetObject(obj).Event(name);
            handler = (s, e) => { lock (rows) rows.Add((object[])((NamedEventArgs)e).Value("Data", (object)null)); };
            ev.Add(handler);
        }

        public object[][] All { get { lock (rows) return rows.ToArray(); } }

        public void Dispose() { ev.Remove(handler); }
    }

    static T Start<T>(T module, string name) where T : ModuleBase
    {
        module.Init(name);
        module.Ready.WaitOne();
        module.Reset();
        return module;
    }

    internal static string CnfFile(string type)
    {
        return ((ParameterFileNames)FactoryRegistry.GetObject("ParameterFileNames")).Lookup(type) + "_cnf.xml";
    }

    /// <summary>A section of the type's configurations, as the configure page makes one, with the given steps.</summary>
    internal static TestAndConfiguration Section(string name, string steps)
    {
        TestAndConfiguration config = (TestAndConfiguration)FactoryRegistry.GetObject("TestAndConfiguration", Type);
        config.DeleteSection(name);
        XmlDocumentFragment body = config.Document.CreateDocumentFragment();
        body.InnerXml = steps;
        config.CreateSection(name).AppendChild(body);
        config.Save();
        return config;
    }

    /// <summary>Runs a configuration on a unit as the configure page starts it; returns its result.</summary>
    static NamedEventArgs Run(string unit, string net, NamedEventArgs start, Action started = null, UnitConfigurationHandler handler = null)
    {
        handler = Start(handler ?? new UnitConfigurationHandler(Type, unit, net), "UnitTest" + unit);
        using (Seen result = new Seen("TestLog.Result", unit))
        {
            start.Add("UnitID", unit);
            start.Add("Network", net);
            start.Add("Type", Type);
            NetworkTests.Publish("TestLog.Start", unit, start);
            if (started != null)
                started();
            NamedEventArgs done = result.WaitFor(a => true, 30000);
            Assert.True(SpinWait.SpinUntil(() => !handler.Thread.IsAlive, 5000));
            return done;
        }
    }

    static string Step(object[] row)
    {
        return row[2] + " " + row[3];
    }

    [Fact]
    public void J11_ConfigurationHandlerOfATypeWithoutAKeyIsRefusedAtTheKeyCheck()
    {
        using (Seen fatal = new Seen("Log", "Fatal"))
        {
            UnitConfigurationHandler handler = new UnitConfigurationHandler("DU200V1.04M200A31", "DU200-0001", "127.0.0.1 502");
            handler.Init("UnitTest DU200-0001");
            fatal.WaitFor(a => a.Value("Exception", (object)null) is ProductKeyMissingException);
            Assert.True(SpinWait.SpinUntil(() => !handler.Thread.IsAlive, 5000));
            handler.UnSubscribe();
        }
    }

    [Fact]
    public void J11_ConfigurationRunsItsStepsAgainstTheUnitAndUploadSavesTheValuesItThenHolds()
    {
        using (Bench bench = new Bench(licensed))
        {
            Section("Run", @"<TEST name='Outer' loop='2'><TEST name='Inner' loop='3'><!-- settle --><SLEEP>100</SLEEP><EVAL parameter='Motor.Speed' min='10'/></TEST><!-- new speed -->
<SET parameter='Motor.Speed'>600</SET></TEST><GET parameter='Motor.Speed'/><EVAL parameter='Motor.Speed' min='600' max='600'/>");
            using (Rows log = new Rows("Log", Unit1 + ".TestLog.Entry"))
            {
                Assert.True(Run(Unit1, bench.Net, new NamedEventArgs("Name", "Run")).Value("Success", false));
                Assert.Equal(new[] { "START Run", "TEST Outer", "TEST Inner", "EVAL Motor - Speed", "END Inner", "SET Motor - Speed", "END Outer",
                                     "GET Motor - Speed", "EVAL Motor - Speed", "END Run", "RESULT " }, log.All.Select(Step));
                Assert.Equal(500.0, log.All[3][5]);
                Assert.Equal(600.0, log.All[8][5]);
            }

            Section("FromUnit", "<SET parameter='Motor.Speed'>1</SET>");
            Assert.True(Run(Unit1, bench.Net, new NamedEventArgs("Name", "FromUnit", "Upload", true)).Value("Success", false));
            TestAndConfiguration file = new TestAndConfiguration("", CnfFile(Type));
            Assert.Equal(Type, file.ProductType);
            XmlElement saved = file.GetSection("FromUnit");
            Assert.Equal(new[] { "Motor.Speed", "Motor.Mode" }, saved.SelectNodes("SET").Cast<XmlElement>().Select(e => e.GetAttribute("parameter")));
            XmlElement speed = (XmlElement)saved.FirstChild;
            Assert.Equal("600", speed.InnerText);
            Assert.Equal("Motor - Speed", speed.GetAttribute("text"));
        }
    }

    /// <summary>
    /// A run started before the type's definition arrives begins when it does; a failing EVAL
    /// with onfail CONTINUE lets the run go on, which then fails; a SET above the parameter's max
    /// is refused and ends the run before its next step.
    /// </summary>
    [Fact]
    public void ARunWaitsForTheDefinitionAndAFailingStepEndsItUnlessItContinues()
    {
        using (Bench bench = new Bench(licensed, false))
        using (Rows log = new Rows("Log", Unit2 + ".TestLog.Entry"))
        {
            Section("Rules", "<EVAL parameter='Motor.Speed' max='100' onfail='CONTINUE'/><SET parameter='Motor.Speed'>2000</SET><SLEEP>100</SLEEP>");
            Assert.False(Run(Unit2, bench.Net, new NamedEventArgs("Name", "Rules"), bench.Define).Value("Success", true));
            Assert.Equal(new[] { "START Rules", "EVAL Speed", "SET Motor - Speed", "RESULT " }, log.All.Select(Step));
            Assert.Equal("term_eval_fail", log.All[1][8]);
            Assert.Equal("inf_value_above_max", log.All[2][8]);
        }
    }

    /// <summary>
    /// An upload from a unit that refuses its parameter request fails and its log ends with the
    /// refused request; one whose request is never answered fails when the request times out.
    /// </summary>
    [Fact]
    public void AnUploadFailsWhenItsRequestIsRefusedOrNotAnswered()
    {
        const string unit = "101N-0009", net = "127.0.0.1 1";
        Action define = () => NetworkTests.Publish("Parameter.Object", Type, new NamedEventArgs("Type", Type, "Parameter", ToolsTests.Load(Definition)));
        Section("Unanswered", "");
        using (Seen asked = new Seen("Unit.Parameter.Request", Type))
        using (Rows log = new Rows("Log", unit + ".TestLog.Entry"))
        {
            Assert.False(Run(unit, net, new NamedEventArgs("Name", "Unanswered", "Upload", true), () =>
            {
                define();
                NamedEventArgs request = asked.WaitFor(a => true);
                ((EventHandler)request.Value("AckHandler", (object)null)).Invoke(null, new NamedEventArgs("Name", request.Value("Name", ""), "Ack", false, "Info", "refused"));
            }).Value("Success", true));
            Assert.Equal(new[] { "START Unanswered", "RESULT ", "REQ Motor - Speed" }, log.All.Select(Step));
        }
        UnitConfigurationHandler handler = new UnitConfigurationHandler(Type, unit, net);
        typeof(UnitConfigurationHandler).GetField("m_requestParameterTimeout", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(handler, 200);
        Assert.False(Run(unit, net, new NamedEventArgs("Name", "Unanswered", "Upload", true), define, handler).Value("Success", true));
    }

    [Fact]
    public void J12_AutomaticParametrisingConfiguresBothUnitsInTurnAndTheNetworkCsvGetsTheirRows()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        AutoConfigureLogFileHandler files = Start(new AutoConfigureLogFileHandler(), "AutoConfigureLogFileHandler");
        using (Bench bench = new Bench(licensed))
        using (Seen opened = new Seen("Log", "AutoparaLog.Open"), complete = new Seen("AutoparaLog.UnitConfigComplete", bench.Net),
                    result = new Seen("AutoparaLog.Result", bench.Net), written = new Seen("AutoparaLog.Entry", bench.Net))
        {
            Section("Auto", "<SET parameter='Motor.Mode'>1</SET><EVAL parameter='Motor.Mode' min='1' max='1'/>");
            NameValueCollection columns = new NameValueCollection();
            foreach (string key in new[] { "line.number", "pc.time", "TL_UnitType", "TL_UnitID", "TL_Configuration", "TL_Result", "error.text" })
                columns.Add(key, key.Replace("TL_", ""));
            NetworkTests.Publish("APLog", "New", new NamedEventArgs("UnitID", "", "Network", bench.Net, "Type", "", "Directory", dir, "APFileName", "network.csv",
                "AutoParameters", columns, "APLogName", "AutoparaLog", "AutoConfigure", "True"));
            opened.WaitFor(a => a.Value("Network", "") == bench.Net);
            // As the auto parametrising page runs each unit: its handler, TestLog.Start, then AutoparaLog.start.
            int no = 0;
            foreach (string unit in new[] { Unit1, Unit2 })
            {
                no++;
                UnitConfigurationHandler handler = Start(new UnitConfigurationHandler(Type, unit, bench.Net, no, no), "UnitTest " + unit);
                handler.NetworkUnitcount = 2;
                NetworkTests.Publish("TestLog.Start", unit, new NamedEventArgs("Name", "Auto", "UnitID", unit, "Network", bench.Net, "Type", Type, "AutoConfigure", true,
                    "APLogName", "AutoparaLog", "ShowStatus", false));
                NamedEventArgs start = new NamedEventArgs("UnitID", unit, "Network", bench.Net, "Type", Type, "Directory", dir, "APFileName", "network.csv", "APLogName", "AutoparaLog");
                start.Add("AutoConfigure", "True");
                start.Add("Name", "Auto");
                start.Add("LastUnit", 2);
                NetworkTests.Publish("AutoparaLog.start", bench.Net, start);
                complete.WaitFor(a => a.Value("UnitID", "") == unit, 30000);
                Assert.True(SpinWait.SpinUntil(() => !handler.Thread.IsAlive, 5000));
                Assert.Equal(no - 1, result.Count);
            }
            Assert.True(result.WaitFor(a => a.Value("UnitID", "") == Unit2).Value("Success", false));
            written.WaitFor(a => a.Value("UnitID", "") == Unit2);
        }
        files.Terminate(5000);
        string[] lines = File.ReadAllLines(Path.Combine(dir, "network.csv"));
        Assert.Equal("line.number;pc.time;UnitType;UnitID;Configuration;Result;error.text", lines[0]);
        Assert.Matches("^1;.*;" + Type + ";" + Unit1 + ";Auto;SUCCESS;-$", lines[1]);
        Assert.Matches("^2;.*;" + Type + ";" + Unit2 + ";Auto;SUCCESS;-$", lines[2]);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void J13_UnitLoggerWritesTheUnitsValuesToTheUnitCsvUntilStopped()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        LogFileHandler files = Start(new LogFileHandler(), "LogFileHandler");
        using (Bench bench = new Bench(licensed))
        {
            LoggerHandler logger = Start(new LoggerHandler(Unit2, Type, bench.Net), "Logger" + Unit2);
            NamedEventArgs start = LogStart(Unit2, dir, bench.Net);
            using (Seen opened = new Seen("Log", "UnitLog.Open"), written = new Seen("UnitLog.Entry", Unit2))
            {
                NetworkTests.Publish("Log", "New", start);
                opened.WaitFor(a => a.Value("UnitID", "") == Unit2);
                NetworkTests.Publish("UnitLog.Start", Unit2, start);
                written.WaitFor(a => a.Value("Data", "").StartsWith("2;"));
                NetworkTests.Publish("UnitLog.Stop", Unit2, new NamedEventArgs("UnitID", Unit2));
                Assert.True(SpinWait.SpinUntil(() => !logger.Thread.IsAlive, 5000));
            }
        }
        files.Terminate(5000);
        string[] lines = File.ReadAllLines(Path.Combine(dir, Unit2));
        Assert.Equal("Line;Time;Speed", lines[0]);
        Assert.StartsWith("1;", lines[1]);
        Assert.EndsWith(";200", lines[1]);
        Assert.StartsWith("2;", lines[2]);
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// A log file that already holds rows keeps them when a log opens it again, for the unit log
    /// and the network's auto parametrising log; the new rows follow in the file's own encoding.
    /// </summary>
    [Fact]
    public void ReopenedLogFilesKeepTheirRowsAndAppendTheNewOnes()
    {
        const string net = "127.0.0.1 5099";
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, Unit2), "Line;Time;Speed\r\n1;earlier;100\r\n", System.Text.Encoding.Unicode);
        File.WriteAllText(Path.Combine(dir, "network.csv"), "Line;Result\r\n1;SUCCESS\r\n", System.Text.Encoding.Unicode);
        LogFileHandler files = Start(new LogFileHandler(), "LogFileHandler");
        AutoConfigureLogFileHandler networkFiles = Start(new AutoConfigureLogFileHandler(), "AutoConfigureLogFileHandler");
        using (Seen opened = new Seen("Log", "UnitLog.Open"), networkOpened = new Seen("Log", "AutoparaLog.Open"),
                    written = new Seen("UnitLog.Entry", Unit2), networkWritten = new Seen("AutoparaLog.Entry", net))
        {
            NetworkTests.Publish("Log", "New", LogStart(Unit2, dir, net));
            NameValueCollection columns = new NameValueCollection { { "line.number", "Line" }, { "TL_Result", "Result" } };
            NetworkTests.Publish("APLog", "New", new NamedEventArgs("UnitID", "", "Network", net, "Type", "", "Directory", dir, "APFileName", "network.csv",
                "AutoParameters", columns, "APLogName", "AutoparaLog"));
            opened.WaitFor(a => a.Value("UnitID", "") == Unit2);
            networkOpened.WaitFor(a => a.Value("Network", "") == net);
            NetworkTests.Publish("Log", Unit2 + ".UnitLog.Entry", new NamedEventArgs("UnitID", Unit2, "Data", new object[] { 2, "now", 200 }));
            NetworkTests.Publish("Log", net + ".AutoparaLog.Entry", new NamedEventArgs("UnitID", Unit2, "Network", net, "Data", new object[] { 2, "SUCCESS" }));
            written.WaitFor(a => true);
            networkWritten.WaitFor(a => true);
        }
        files.Terminate(5000);
        networkFiles.Terminate(5000);
        Assert.Equal(new[] { "Line;Time;Speed", "1;earlier;100", "2;now;200" }, File.ReadAllLines(Path.Combine(dir, Unit2)));
        Assert.Equal(new[] { "Line;Result", "1;SUCCESS", "2;SUCCESS" }, File.ReadAllLines(Path.Combine(dir, "network.csv")));
        Directory.Delete(dir, true);
    }

    static object[] Row(NamedEventArgs a)
    {
        return (object[])a.Value("Data", (object)null);
    }

    static NamedEventArgs LogStart(string unit, string dir, string net)
    {
        NameValueCollection columns = new NameValueCollection();
        columns.Add("line.number", "Line");
        columns.Add("pc.time", "Time");
        columns.Add("Motor.Speed", "Speed");
        NamedEventArgs start = new NamedEventArgs("Parameters", columns, "FileName", unit, "Directory", dir, "LogInterval", 1, "UnitID", unit, "Network", net, "Type", Type);
        start.Add("LogName", "UnitLog");
        return start;
    }

    [Fact]
    public void J12_SavedConfigurationsListTheirProductIdsOnce()
    {
        new TestAndConfiguration("J12A", CnfFile("J12A")).Save();
        new TestAndConfiguration("J12B", CnfFile("J12B")).Save();
        new TestAndConfiguration("J12A", CnfFile("J12C")).Save();
        string[] list = ((AutoConfigurations)FactoryRegistry.GetObject("AutoConfigurations")).GetUnitNameList();
        Assert.Single(list, "J12A");
        Assert.Contains("J12B", list);
    }

    /// <summary>
    /// line.number counts the rows written and pc.time is the PC's time; the unit announced before
    /// the start leaves the logger to its start, and while the unit is away no row is written. A
    /// type without a key has no log access, so its parameter columns show "-".
    /// </summary>
    [Fact]
    public void LoggerRowsCarryTheirPseudoColumnsStartAfterAnEarlyAnnouncementAndPauseWhileTheUnitIsAway()
    {
        const string unit = "J13-0002", type = "DU200V1.04M200A31";
        LoggerHandler logger = Start(new LoggerHandler(unit, type, "127.0.0.1 502"), "Logger" + unit);
        using (Seen rows = new Seen("Log", unit + ".UnitLog.Entry"))
        {
            NetworkTests.Publish("Parameter.Object", type, new NamedEventArgs("Type", type, "Parameter", NetworkTests.LoadDefinition()));
            NetworkTests.Publish("Unit", "New", new NamedEventArgs("UnitID", unit));
            NetworkTests.Publish("UnitLog.Start", unit, LogStart(unit, "", "127.0.0.1 502"));
            object[] first = Row(rows.WaitFor(a => Row(a)[0].Equals(1)));
            Assert.IsType<DateTime>(first[1]);
            Assert.Equal("-", first[2]);
            rows.WaitFor(a => Row(a)[0].Equals(2));

            NetworkTests.Publish("Unit", "Delete", new NamedEventArgs("UnitID", unit));
            Thread.Sleep(1200);
            int paused = rows.Count;
            Thread.Sleep(1200);
            Assert.Equal(paused, rows.Count);
            NetworkTests.Publish("Unit", "New", new NamedEventArgs("UnitID", unit));
            rows.WaitFor(a => Row(a)[0].Equals(paused + 1), 3000);
            NetworkTests.Publish("UnitLog.Stop", unit, new NamedEventArgs("UnitID", unit));
            Assert.True(SpinWait.SpinUntil(() => !logger.Thread.IsAlive, 5000));
        }
    }
}
