using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ALRATO;
using CoreModules;
using Renrenia;
using Tools;
using Xunit;

/// <summary>
/// J8: networks connected through NetworkHandler on the unit stand-in (TCP and the pty). The DU200
/// units of stubs/modbus/units.txt have no product key and are refused at the key check; the
/// units of tests/licensed-units.txt, of a type a built-in default key covers, are registered.
/// J9 and J10 run behind the check on those units: the test hands the definition it loaded itself
/// to the ParameterFile factory and publishes it as "Parameter.Object" (as NetworkHandler does
/// after an upload) and announces a unit with "Unit.Parameter.New" (as the network tree does after
/// "Unit","New"); values are read from and written to the stand-in, and a definition file is
/// downloaded to it and uploaded back, where the key cannot load the test's own bytes.
/// </summary>
public class NetworkTests : IClassFixture<UnitStandIn>, IClassFixture<LicensedStandIn>
{
    const string Definition = @"<ECC><GROUP>
<GROUP name=""initialize""><PM name=""Mode"" address=""2"" init=""1""/></GROUP>
<GROUP name=""Motor""><PM name=""Speed"" address=""1"" min=""10"" max=""1000""/><PM name=""Rated"" address=""0"" init=""1500""/></GROUP>
</GROUP><ACCESS><CLASS name=""0""><PM name=""Motor.Speed"" access=""RW""/></CLASS></ACCESS></ECC>";

    readonly UnitStandIn standIn, licensed;

    public NetworkTests(UnitStandIn standIn, LicensedStandIn licensed)
    {
        this.standIn = standIn;
        this.licensed = licensed;
        FactoryRegistry.RegisterFactory(new ProductKeysFactory());
        FactoryRegistry.RegisterFactory(new ParameterFileNamesFactory());
        FactoryRegistry.RegisterFactory(new ParameterFileFactory());
        FactoryRegistry.RegisterFactory(new NetworkHandlerFactory());
    }

    /// <summary>Records the arguments of one bus event.</summary>
    internal sealed class Seen : IDisposable
    {
        readonly IEvent ev;
        readonly EventHandler handler;
        readonly List<NamedEventArgs> items = new List<NamedEventArgs>();

        public Seen(string obj, string name)
        {
            ev = EventBus.GetObject(obj).Event(name);
            handler = (s, e) => { if (e is NamedEventArgs) lock (items) items.Add((NamedEventArgs)e); };
            ev.Add(handler);
        }

        public NamedEventArgs WaitFor(Func<NamedEventArgs, bool> match, int ms = 15000)
        {
            NamedEventArgs found = null;
            SpinWait.SpinUntil(() => { lock (items) found = items.FirstOrDefault(match); return found != null; }, ms);
            Assert.NotNull(found);
            return found;
        }

        public int Count { get { lock (items) return items.Count; } }

        public void Clear() { lock (items) items.Clear(); }

        public void Dispose() { ev.Remove(handler); }
    }

    static SystemConfiguration Config { get { return (SystemConfiguration)FactoryRegistry.GetObject("SystemConfiguration"); } }

    internal static void Publish(string obj, string name, NamedEventArgs args)
    {
        EventBus.GetObject(obj).Event(name).Raise(null, args);
    }

    static NetworkHandler Connect(string net, string protocol)
    {
        Config.SetElement(net, "COM_Protocol", protocol);
        return (NetworkHandler)FactoryRegistry.GetObject("NetworkHandler", net);
    }

    static void Terminate(NetworkHandler handler, string net)
    {
        Publish("Network." + net, "Terminate", new NamedEventArgs());
        Assert.True(SpinWait.SpinUntil(() => !handler.Thread.IsAlive, 10000));
    }

    static StringDictionary Info(NamedEventArgs a)
    {
        return (StringDictionary)a.Value("UnitInformation", (object)null);
    }

    /// <summary>Both units of the network are identified, their response times reported, and each is refused for lack of a key.</summary>
    static void ScanRefusesBothUnits(string net, string protocol)
    {
        using (Seen refused = new Seen("Unit", "NetworkAnalyzer.Error.New"), times = new Seen("Unit", "NetworkAnalyzer.DevRespTime"),
                    log = new Seen("Log", "All"), added = new Seen("Unit", "New"))
        {
            NetworkHandler handler = Connect(net, protocol);
            NamedEventArgs second = refused.WaitFor(a => Info(a)["address"] == "2");
            Assert.Equal("DU200-0002", Info(second)["unitid"]);
            Assert.Equal("DU200-0001", Info(refused.WaitFor(a => Info(a)["address"] == "1"))["unitid"]);
            times.WaitFor(a => a.Value("NodeAddress", 0) == 2 && a.Value("Network", "") == net);
            log.WaitFor(a => a.Value("Error", "") == "Product Key for type DU200V1.04M200A31 not found.");
            Terminate(handler, net);
            Assert.Equal(0, added.Count);
        }
    }

    /// <summary>The type of the licensed stand-in's units, covered by a built-in default key.</summary>
    internal const string LicensedType = "101N0700V01.00";

    /// <summary>
    /// Connects the licensed stand-in's network and returns once both units are registered. The
    /// first scan asks a unit for its definition file, which the key cannot load, and drops it;
    /// the test then puts bytes of its own under each name that the code chose for a definition
    /// file, which NewUnit only checks for, and the rescan registers the units. Files left by an
    /// earlier test are removed first.
    /// </summary>
    internal static NetworkHandler ConnectLicensed(string net)
    {
        using (Seen log = new Seen("Log", "All"), added = new Seen("Unit", "New"))
        {
            DefinitionFiles(null);
            NetworkHandler handler = Connect(net, "Modbus/TCP");
            log.WaitFor(a => a.Value("Error", "").StartsWith("An attempt to request a Parameter Definition file from unit 101N-0001"));
            DefinitionFiles(Encoding.ASCII.GetBytes("tests' own definition file"));
            Publish("Network." + net, "Rescan", new NamedEventArgs());
            added.WaitFor(a => a.Value("UnitID", "") == "101N-0001");
            added.WaitFor(a => a.Value("UnitID", "") == "101N-0002");
            return handler;
        }
    }

    /// <summary>Writes the bytes under each definition file name the code chose, or deletes the files.</summary>
    static void DefinitionFiles(byte[] bytes)
    {
        foreach (string name in ((ParameterFileNames)FactoryRegistry.GetObject("ParameterFileNames")).List().Values)
            if (bytes == null) File.Delete(name + ".enc"); else File.WriteAllBytes(name + ".enc", bytes);
    }

    [Fact]
    public void J8_NetworkRegistersTheUnitsOfALicensedType()
    {
        string net = "127.0.0.1 " + licensed.Port;
        using (Seen added = new Seen("Unit", "New"))
        {
            NetworkHandler handler = ConnectLicensed(net);
            NamedEventArgs first = added.WaitFor(a => a.Value("UnitID", "") == "101N-0001");
            Assert.Equal(LicensedType, first.Value("Type", ""));
            Assert.Equal(net, first.Value("Network", ""));
            Assert.Equal("Fan 1-1", first.Value("Display", ""));
            Assert.Equal("Fan drive v. 01.00", first.Value("ProductName", ""));
            Terminate(handler, net);
        }
    }

    [Fact]
    public void J8_RtuNetworkOnThePtyIdentifiesItsUnitsAndRefusesThemWithoutAKey()
    {
        Config.SetElement(standIn.Pty + "_RTU", "COM_Baud", "19200");
        ScanRefusesBothUnits(standIn.Pty, "Modbus/RTU");
    }

    [Fact]
    public void J8_RescanAndRefreshAddressIdentifyAgainAndTheConfigurationSubscriberGetsTheProtocol()
    {
        string net = "127.0.0.1 " + standIn.Port;
        using (Seen refused = new Seen("Unit", "NetworkAnalyzer.Error.New"))
        {
            NetworkHandler handler = Connect(net, "Modbus/TCP");
            refused.WaitFor(a => Info(a)["address"] == "2");
            // The next scan would start only seconds after the last node.
            refused.Clear();
            Publish("Network." + net, "Rescan", new NamedEventArgs());
            refused.WaitFor(a => Info(a)["address"] == "1", 2500);
            refused.Clear();
            Publish("Network." + net, "RefreshAddress", new NamedEventArgs("Address", 1));
            refused.WaitFor(a => Info(a)["address"] == "1", 1500);

            NamedEventArgs configuration = null;
            EventHandler subscriber = (s, e) => configuration = (NamedEventArgs)e;
            IEvent ev = EventBus.GetObject("Network." + net).Event("Configuration");
            ev.Add(subscriber);
            ev.Remove(subscriber);
            Assert.True(SpinWait.SpinUntil(() => configuration != null, 5000));
            Assert.Equal("Modbus/TCP", configuration.Value("Protocol", ""));
            Terminate(handler, net);
        }
    }

    [Fact]
    public void UnreachableNetworkCountsErrorsPerNodeAndShowsOffline()
    {
        string net = "127.0.0.1 " + UnitStandIn.FreePort();
        using (Seen counter = new Seen("Network", "Error.Counter"), connected = new Seen("Network", "Connected"))
        {
            NetworkHandler handler = Connect(net, "Modbus/TCP");
            NamedEventArgs counted = counter.WaitFor(a => a.Value("Network", "") == net);
            var errors = (Dictionary<int, Dictionary<string, int>>)counted.Value("ErrorCounter", (object)null);
            Assert.True(errors[1]["tcp_connect_error"] >= 1);
            connected.WaitFor(a => a.Value("Network", "") == net && !a.Value("Status", true));
            Terminate(handler, net);
        }
    }

    internal static Parameters LoadDefinition()
    {
        return ToolsTests.Load(Definition);
    }

    /// <summary>Publishes a request with an AckHandler and returns the ack.</summary>
    static NamedEventArgs Ask(string ev, string type, NamedEventArgs args)
    {
        NamedEventArgs ack = null;
        args.Add("AckHandler", new EventHandler((s, e) => ack = (NamedEventArgs)e));
        Publish(ev, type, args);
        Assert.True(SpinWait.SpinUntil(() => ack != null, 10000));
        return ack;
    }

    static NamedEventArgs Set(string unit, object data)
    {
        return Ask("Unit.Parameter.Set", LicensedType, new NamedEventArgs("Name", "Motor.Speed", "UnitID", unit, "Data", data));
    }

    static bool Holds(NamedEventArgs list, string name, params byte[] data)
    {
        ParameterDataItem item;
        return ((Dictionary<string, ParameterDataItem>)list.Value("ValueList", (object)null)).TryGetValue(name, out item) && item.Data.SequenceEqual(data);
    }

    /// <summary>
    /// Starts the parameter handler of the licensed type, hands in the definition and announces
    /// the unit. At its start the handler loads the local definition file with the key; the
    /// test's own bytes there do not load, so it is dropped before the definition is handed in.
    /// </summary>
    internal static void StartParameters(string net, string unit, Parameters p)
    {
        FactoryRegistry.RegisterFactory(new ParameterFileHandlerFactory());
        using (Seen failed = new Seen("Error", "product.type"))
        {
            FactoryRegistry.GetObject("ParameterFileHandler", LicensedType);
            failed.WaitFor(a => a.Value("EventID", "") == "parameter_file_load_failed");
        }
        HandIn(LicensedType, p);
        Publish("Unit.Parameter.New", LicensedType, new NamedEventArgs("UnitID", unit, "Type", LicensedType, "Network", net, "Info", new StringDictionary()));
    }

    /// <summary>
    /// Hands the type's parameter handler a definition loaded by the test, as NetworkHandler does
    /// after an upload: the ParameterFile factory, then "Parameter.Object"; returns once the
    /// handler has taken it.
    /// </summary>
    internal static void HandIn(string type, Parameters p)
    {
        using (Seen loaded = new Seen("Unit.Parameter.Object", type))
        {
            FactoryRegistry.GetObject("ParameterFile", false, type, p);
            Publish("Parameter.Object", type, new NamedEventArgs("Type", type, "Parameter", p));
            loaded.WaitFor(a => a.Value("Parameter", (object)null) == p);
        }
    }

    static IProtocol Driver(string net)
    {
        IProtocol driver = (IProtocol)FactoryRegistry.GetObject("NetworkDriver", net, "Modbus/TCP");
        driver.Open();
        return driver;
    }

    [Fact]
    public void J9_ParametersOfALicensedUnitAreReadFromAndWrittenToTheUnitWithinTheirLimits()
    {
        const string unit = "101N-0001";
        string net = "127.0.0.1 " + licensed.Port;
        NetworkHandler network = ConnectLicensed(net);
        using (Seen errors = new Seen("Error.unit", unit), values = new Seen("Unit.Value.List", unit))
        {
            StartParameters(net, unit, LoadDefinition());
            // The init section is set for the new unit; the definition grants no write right to it.
            errors.WaitFor(a => a.Value("EventID", "") == "parameter_access_denied");

            // Motor.Speed is read from the unit's first register, Motor.Rated computed from its init.
            Assert.True(Ask("Unit.Parameter.Request", LicensedType, new NamedEventArgs("Name", "Motor.Speed", "UnitID", unit)).Value("Ack", false));
            values.WaitFor(a => Holds(a, "Motor.Speed", 0x05, 0xDC));
            Assert.True(Ask("Unit.Parameter.Request", LicensedType, new NamedEventArgs("Name", "Motor.Rated", "UnitID", unit)).Value("Ack", false));
            values.WaitFor(a => Holds(a, "Motor.Rated", 0x05, 0xDC));

            NamedEventArgs set = Set(unit, 800);
            Assert.True(set.Value("Ack", false));
            Assert.Equal("", set.Value("Info", "?"));
            Assert.Equal("inf_value_above_max", Set(unit, 1001).Value("Info", ""));
            errors.WaitFor(a => a.Value("EventID", "") == "parameter_above_max");
            Assert.Equal("inf_value_below_min", Set(unit, 9).Value("Info", ""));
            errors.WaitFor(a => a.Value("EventID", "") == "parameter_below_min");
        }
        Publish("Terminate", LicensedType, new NamedEventArgs());
        Terminate(network, net);
        // The unit holds the value written, not the refused ones.
        IProtocol driver = Driver(net);
        Assert.Equal(new byte[] { 0x03, 0x20 }, driver.ReadMultipleRegisters(1, 1, 2));
        driver.Close();
    }

    [Fact]
    public void J9_AValueOfAUnitThatStopsAnsweringTimesOutAndItsReadDeletesTheUnits()
    {
        const string unit = "101N-0001";
        int port = UnitStandIn.FreePort();
        System.Diagnostics.Process own = UnitStandIn.Start(Path.Combine(licensed.Stubs, "modbus", "modbusunit"),
            string.Format("{0} -t {1}", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "licensed-units.txt"), port));
        own.StandardOutput.ReadLine();
        string net = "127.0.0.1 " + port;
        NetworkHandler network = ConnectLicensed(net);
        using (Seen timeouts = new Seen("Unit.Value.Timeout", unit), deleted = new Seen("Unit", "Delete"))
        {
            StartParameters(net, unit, ToolsTests.Load(Definition.Replace("min=", "refresh=\"1\" min=")));
            Assert.True(Ask("Unit.Parameter.Request", LicensedType, new NamedEventArgs("Name", "Motor.Speed", "UnitID", unit)).Value("Ack", false));
            own.Kill();
            own.WaitForExit();
            // The value is a second old; the page then reads it again, and the unit does not answer.
            timeouts.WaitFor(a => Holds(a, "Motor.Speed", 0x05, 0xDC));
            NamedEventArgs read = Ask("Unit.Parameter.Request", LicensedType, new NamedEventArgs("Name", "Motor.Speed", "UnitID", unit));
            Assert.False(read.Value("Ack", true));
            Assert.Equal("inf_communication_error", read.Value("Info", ""));
            deleted.WaitFor(a => a.Value("UnitID", "") == unit && a.Value("Network", "") == net);
            deleted.WaitFor(a => a.Value("UnitID", "") == "101N-0002" && a.Value("Network", "") == net);
        }
        own.Dispose();
        Publish("Terminate", LicensedType, new NamedEventArgs());
        Terminate(network, net);
    }

    [Fact]
    public void J10_ADefinitionFileIsDownloadedIntoTheUnitsFileRecordsAndItsUploadIsLoadedWithTheKey()
    {
        const string unit = "101N-0001";
        string net = "127.0.0.1 " + licensed.Port, dest = Path.GetTempFileName();
        File.Delete(dest);
        // A length of 32 in the two-byte header, then 32 bytes that are no definition.
        byte[] file = new byte[34];
        new Random(10).NextBytes(file);
        file[0] = 32;
        file[1] = 0;
        NetworkHandler network = ConnectLicensed(net);
        DefinitionFiles(file);
        using (Seen errors = new Seen("Error.unit", unit), download = new Seen("Unit.Parameter.File.Download.Error", LicensedType),
                    upload = new Seen("Unit.Parameter.File.Upload.Error", LicensedType), log = new Seen("Log", "Error"))
        {
            Publish("Network." + net, "Download.Parameter.File", new NamedEventArgs("UnitID", unit, "Type", LicensedType));
            // Download.Error is sent on every path; success shows on the unit's error event.
            download.WaitFor(a => a.Value("UnitID", "") == unit);
            errors.WaitFor(a => a.Value("EventID", "") == "download_succeded" && a.Value("Network", "") == net);

            Publish("Network." + net, "Request.Parameter.File", new NamedEventArgs("UnitID", unit, "Type", LicensedType, "Destination", dest));
            upload.WaitFor(a => a.Value("UnitID", "") == unit);
            log.WaitFor(a => a.Value("Error", "") == string.Format("Unable to store Parameter Definition file {0}.", dest) && a.Value("Exception", (object)null) is System.Xml.XmlException);
            Assert.False(File.Exists(dest));
        }
        DefinitionFiles(null);
        Terminate(network, net);
        // The unit's file records hold the file from record 1, header included.
        IProtocol driver = Driver(net);
        Assert.Equal(file, driver.ReadFile(1, 6, 1, 1, file.Length));
        driver.Close();
    }
}
