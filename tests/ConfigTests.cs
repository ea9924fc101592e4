using System;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Xml;
using ALRATO;
using CoreModules;
using LogFile;
using Renrenia;
using Xunit;
using Seen = NetworkTests.Seen;

/// <summary>
/// J11-J13. The stand-in's unit type has no product key, so UnitConfigurationHandler ends at the
/// key check as it starts (the TestAndConfiguration factory refuses the type), and with it every
/// configuration run and the network's automatic parametrising. What needs no key runs for real:
/// a configuration saved under the type's file name and read back, the product ids listed from
/// the saved files, and the unit logger with its CSV, whose parameter columns show "-" because
/// log access comes from the key.
/// </summary>
public class ConfigTests
{
    const string Type = "DU200V1.04M200A31", Net = "127.0.0.1 502";

    static ConfigTests()
    {
        if (Environment.GetEnvironmentVariable("XDG_DATA_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "ConfigTests" + Guid.NewGuid().ToString("N")));
    }

    public ConfigTests()
    {
        Brimevel.RegisterFactory(new ConfigurationFactory());
        Brimevel.RegisterFactory(new ProductKeysFactory());
        Brimevel.RegisterFactory(new ParameterFileNamesFactory());
        Brimevel.RegisterFactory(new TestAndConfigurationFactory());
        Brimevel.RegisterFactory(new AutoConfigurationFactory());
    }

    static T Start<T>(T module, string name) where T : Demo
    {
        module.EndOpr(name);
        module.Ready.WaitOne();
        module.Reset();
        return module;
    }

    static string CnfFile(string type)
    {
        return ((ParameterFileNames)Brimevel.GetObject("ParameterFileNames")).Lookup(type) + "_cnf.xml";
    }

    static object[] Row(AEO a)
    {
        return (object[])a.Value("Data", (object)null);
    }

    static AEO LogStart(string unit, string dir)
    {
        NameValueCollection columns = new NameValueCollection();
        columns.Add("line.number", "Line");
        columns.Add("pc.time", "Time");
        columns.Add("Motor.Speed", "Speed");
        AEO start = new AEO("Parameters", columns, "FileName", unit, "Directory", dir, "LogInterval", 1, "UnitID", unit, "Network", Net, "Type", Type);
        start.Add("LogName", "UnitLog");
        NetworkTests.Publish("Parameter.Object", Type, new AEO("Type", Type, "Parameter", NetworkTests.LoadDefinition()));
        return start;
    }

    [Fact]
    public void J11_ConfigurationHandlerIsRefusedAtTheKeyCheckAndAConfigurationSavedUnderTheTypesFileReadsBack()
    {
        using (Seen fatal = new Seen("Log", "Fatal"))
        {
            UnitConfigurationHandler handler = new UnitConfigurationHandler(Type, "DU200-0001", Net);
            handler.EndOpr("UnitTest DU200-0001");
            fatal.WaitFor(a => a.Value("Exception", (object)null) is ProductKeyMissingException);
            Assert.True(SpinWait.SpinUntil(() => !handler.Thread.IsAlive, 5000));
            handler.Test();
        }

        string file = CnfFile(Type);
        TestAndConfiguration saved = new TestAndConfiguration(Type, file);
        saved.AddElementToSection(saved.CreateSection("Speed"), "SET", "Motor.Speed", "500", "Motor - Speed");
        saved.Save();
        TestAndConfiguration read = new TestAndConfiguration("", file);
        Assert.Equal(Type, read.ProductType);
        Assert.Equal(new[] { "Speed" }, read.GetNameList());
        XmlElement set = (XmlElement)read.GetSection("Speed").LastChild;
        Assert.Equal("Motor.Speed", set.GetAttribute("parameter"));
        Assert.Equal("500", set.InnerText);
    }

    [Fact]
    public void J12_SavedConfigurationsListTheirProductIdsOnce()
    {
        new TestAndConfiguration("J12A", CnfFile("J12A")).Save();
        new TestAndConfiguration("J12B", CnfFile("J12B")).Save();
        new TestAndConfiguration("J12A", CnfFile("J12C")).Save();
        string[] list = ((AutoConfigurations)Brimevel.GetObject("AutoConfigurations")).GetUnitNameList();
        Assert.Single(list, "J12A");
        Assert.Contains("J12B", list);
    }

    [Fact]
    public void J13_UnitLoggerWritesARowPerIntervalToTheUnitCsvUntilStopped()
    {
        const string unit = "J13-0001";
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        LogFileHandler files = Start(new LogFileHandler(), "LogFileHandler");
        LoggerHandler logger = Start(new LoggerHandler(unit, Type, Net), "Logger" + unit);
        AEO start = LogStart(unit, dir);
        using (Seen opened = new Seen("Log", "UnitLog.Open"), rows = new Seen("Log", unit + ".UnitLog.Entry"))
        {
            NetworkTests.Publish("Log", "New", start);
            opened.WaitFor(a => a.Value("UnitID", "") == unit);
            NetworkTests.Publish("UnitLog.Start", unit, start);
            rows.WaitFor(a => Row(a)[0].Equals(2));
            NetworkTests.Publish("UnitLog.Stop", unit, new AEO("UnitID", unit));
            Assert.True(SpinWait.SpinUntil(() => !logger.Thread.IsAlive, 5000));
        }
        files.Start(5000);
        string[] lines = File.ReadAllLines(Path.Combine(dir, unit));
        Assert.Equal("Line;Time;Speed", lines[0]);
        Assert.StartsWith("1;", lines[1]);
        Assert.EndsWith(";-", lines[1]);
        Assert.StartsWith("2;", lines[2]);
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// line.number counts the rows written and pc.time is the PC's time; the unit announced before
    /// the start leaves the logger to its start, and while the unit is away no row is written.
    /// </summary>
    [Fact]
    public void LoggerRowsCarryTheirPseudoColumnsStartAfterAnEarlyAnnouncementAndPauseWhileTheUnitIsAway()
    {
        const string unit = "J13-0002";
        LoggerHandler logger = Start(new LoggerHandler(unit, Type, Net), "Logger" + unit);
        using (Seen rows = new Seen("Log", unit + ".UnitLog.Entry"))
        {
            AEO start = LogStart(unit, "");
            NetworkTests.Publish("Unit", "New", new AEO("UnitID", unit));
            NetworkTests.Publish("UnitLog.Start", unit, start);
            object[] first = Row(rows.WaitFor(a => Row(a)[0].Equals(1)));
            Assert.IsType<DateTime>(first[1]);
            Assert.Equal("-", first[2]);
            rows.WaitFor(a => Row(a)[0].Equals(2));

            NetworkTests.Publish("Unit", "Delete", new AEO("UnitID", unit));
            Thread.Sleep(1200);
            int paused = rows.Count;
            Thread.Sleep(1200);
            Assert.Equal(paused, rows.Count);
            NetworkTests.Publish("Unit", "New", new AEO("UnitID", unit));
            rows.WaitFor(a => Row(a)[0].Equals(paused + 1), 3000);
            NetworkTests.Publish("UnitLog.Stop", unit, new AEO("UnitID", unit));
            Assert.True(SpinWait.SpinUntil(() => !logger.Thread.IsAlive, 5000));
        }
    }
}
