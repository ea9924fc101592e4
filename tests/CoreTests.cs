using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using ALRATO;
using CoreModules;
using Renrenia;
using Xunit;

/// <summary>
/// Jobs J1-J4 of CoreModules and the rules they rest on. The modules come from the
/// "moduleloader" section of Tests.dll.config; user data and the system log go to a fresh
/// temporary folder.
/// </summary>
public class CoreTests
{
    static readonly string Root = Path.Combine(Path.GetTempPath(), "CoreTests" + Guid.NewGuid().ToString("N"));
    static readonly string LogDir = Path.Combine(Root, "SystemLog");

    static CoreTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        SystemConfiguration config = new SystemConfiguration("SystemConfiguration.xml");
        config.SetElement("SystemLogHandler", "WorkingFolder", LogDir);
        config.Save();
    }

    static ModuleLoader Load(ModuleLoader loader)
    {
        ManualResetEvent finished = new ManualResetEvent(false);
        EventHandler done = (s, e) => { if (s == loader) finished.Set(); };
        IEvent ev = EventBus.GetObject("ModuleLoader").Event("Finished");
        ev.Add(done);
        loader.Start();
        Assert.True(finished.WaitOne(10000));
        ev.Remove(done);
        return loader;
    }

    static string LogText()
    {
        try { return string.Concat(Directory.GetFiles(LogDir).Select(File.ReadAllText)); }
        catch (IOException) { return ""; }
    }

    [Fact]
    public void J1_LoaderRegistersFactoriesStartsNamedModulesAndStopsThem()
    {
        SystemLogHandler started = null;
        EventHandler updated = (s, e) => started = s as SystemLogHandler;
        EventBus.GetObject("log").Event("updated").Add(updated);
        ModuleLoader loader = Load(new ModuleLoader());
        EventBus.GetObject("log").Event("updated").Remove(updated);

        Assert.IsType<ProductKeys>(FactoryRegistry.GetObject("ProductKeys"));
        Assert.True(started.Thread.IsAlive);
        loader.Terminate();
        Assert.False(started.Thread.IsAlive);
    }

    [Fact]
    public void J2_LogEntryIsWrittenToTheSystemLogFile()
    {
        // Log files are named to the second: a second of its own keeps other loaders' handlers
        // from saving over this file.
        Thread.Sleep(1000);
        ModuleLoader loader = Load(new ModuleLoader());
        string text = "entry " + Guid.NewGuid();
        EventBus.Log("Info", "CoreTests", text);
        Assert.True(SpinWait.SpinUntil(() => LogText().Contains(text), 5000));
        loader.Terminate();
    }

    [Fact]
    public void J3_ConfigurationIsSavedAndReadBackFromItsFile()
    {
        ModuleLoader loader = Load(new ModuleLoader());
        SystemConfiguration config = (SystemConfiguration)FactoryRegistry.GetObject("SystemConfiguration");
        config.SetElement("CoreTests", "Baud Rate", "19200");
        config.Save();
        loader.Terminate();
        Assert.Equal("19200", new SystemConfiguration("SystemConfiguration.xml").GetElement("CoreTests", "baud_rate", ""));
    }

    [Fact]
    public void J4_ProductKeysAreAddedListedLookedUpAndDeletedAndAMalformedKeyIsRefused()
    {
        ModuleLoader loader = Load(new ModuleLoader());
        ProductKeys keys = (ProductKeys)FactoryRegistry.GetObject("ProductKeys");
        const string type = "999X0001V01.00";
        int listed = 0;
        EventHandler onList = (s, e) => listed++;
        EventBus.GetObject("ProductKey").Event("List").Add(onList);

        keys.Add("999X000?V01.??", "not a key");
        Assert.Equal(1, listed);
        Assert.Equal("not a key", keys.Lookup(type));
        Assert.Equal("not a key", keys.List()["999X000?V01.??"]);
        Assert.Throws<ProductKeyInvalidException>(() => FactoryRegistry.GetObject("TestAndConfiguration", type));

        keys.Delete("999X000?V01.??");
        Assert.Null(keys.Lookup(type));
        Assert.Throws<ProductKeyMissingException>(() => FactoryRegistry.GetObject("TestAndConfiguration", type));
        EventBus.GetObject("ProductKey").Event("List").Remove(onList);
        loader.Terminate();
    }

    [Fact]
    public void J13_LogFileModulesStartedByTheLoaderWriteUnitAndNetworkLogRows()
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<moduleloader>" +
            "<module assembly='CoreModules.dll' class='CoreModules.ConfigurationFactory'/>" +
            "<module assembly='MMIPlugin.dll' class='LogFile.LogFileHandler' name='LogFileHandler'/>" +
            "<module assembly='MMIPlugin.dll' class='LogFile.AutoConfigureLogFileHandler' name='AutoConfigureLogFileHandler'/>" +
            "</moduleloader>");
        ModuleLoader loader = Load(new ModuleLoader(new ModuleLoaderConfiguration(doc.DocumentElement)));
        Directory.CreateDirectory(Root);
        System.Collections.Specialized.NameValueCollection columns = new System.Collections.Specialized.NameValueCollection();
        columns.Add("speed", "Speed");
        columns.Add("torque", "Torque");
        Action<string, NamedEventArgs, string, string> check = (ev, setup, entry, file) =>
        {
            ManualResetEvent opened = new ManualResetEvent(false);
            EventHandler onOpen = (s, e) => opened.Set();
            EventBus.GetObject("Log").Event("J13.Open").Add(onOpen);
            setup.Add("Directory", Root);
            EventBus.GetObject(ev).Event("New").Raise(this, setup);
            Assert.True(opened.WaitOne(5000));
            EventBus.GetObject("Log").Event(entry).Raise(this, new NamedEventArgs("Data", new object[] { 1500, 25 }));
            Assert.True(SpinWait.SpinUntil(() => { try { return File.ReadAllText(Path.Combine(Root, file)).Contains("1500;25"); } catch (IOException) { return false; } }, 5000));
            Assert.StartsWith("Speed;Torque", File.ReadAllText(Path.Combine(Root, file)));
        };
        check("Log", new NamedEventArgs("LogName", "J13", "UnitID", "U1", "Network", "N1", "FileName", "unit.csv", "Parameters", columns), "U1.J13.Entry", "unit.csv");
        check("APLog", new NamedEventArgs("APLogName", "J13", "UnitID", "U1", "Network", "N1", "APFileName", "network.csv", "AutoParameters", columns), "N1.J13.Entry", "network.csv");
        loader.Terminate();
    }

    [Fact]
    public void ModuleSubscriptionRunsOnTheModuleThreadUntilUnsubscribed()
    {
        EventModule module = new EventModule(1000, 1000, true);
        module.Init("CoreTests");
        module.Ready.WaitOne();
        module.Reset();
        Thread ran = null;
        ManualResetEvent got = new ManualResetEvent(false);
        EventHandler wrapper = module.Subscribe("CoreTests", "Ping", new NamedEventHandler((s, e) => { ran = Thread.CurrentThread; got.Set(); }));
        IEvent ping = EventBus.GetObject("CoreTests").Event("Ping");

        Assert.True(ping.Raise(this, new NamedEventArgs()));
        Assert.True(got.WaitOne(5000));
        Assert.Same(module.Thread, ran);
        module.UnSubscribe(wrapper);
        Assert.False(ping.Raise(this, new NamedEventArgs()));
        module.Terminate(3000);
    }

    [Fact]
    public void LoaderDropsAModuleWithoutANameAndLoadsTheRest()
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<moduleloader>" +
            "<module assembly='CoreModules.dll' class='CoreModules.SystemLogHandler'/>" +
            "<module assembly='CoreModules.dll' class='CoreModules.AutoConfigurationFactory'/>" +
            "</moduleloader>");
        bool logged = false;
        EventHandler updated = (s, e) => logged = true;
        EventBus.GetObject("log").Event("updated").Add(updated);
        Load(new ModuleLoader(new ModuleLoaderConfiguration(doc.DocumentElement)));
        EventBus.GetObject("log").Event("updated").Remove(updated);

        Assert.False(logged);
        Assert.IsType<AutoConfigurations>(FactoryRegistry.GetObject("AutoConfigurations"));
    }

    [Fact]
    public void RegisteringAFactoryUnderATakenNameReplacesIt()
    {
        FactoryRegistry.RegisterFactory(new ConfigurationFactory());
        object first = FactoryRegistry.GetObject("SystemConfiguration");
        FactoryRegistry.RegisterFactory(new ConfigurationFactory());
        Assert.NotSame(first, FactoryRegistry.GetObject("SystemConfiguration"));
    }
}
