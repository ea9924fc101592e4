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
/// J8: networks connected through NetworkHandler on the unit stand-in (TCP and the pty). The
/// stand-in's units have no product key, so every run ends at the key check with the unit
/// refused. J9 begins behind the check where the code takes what follows it from the bus: a
/// definition loaded by the test is handed to the ParameterFile factory and published as
/// "Parameter.Object" (as NetworkHandler does after an upload) and the unit is announced with
/// "Unit.Parameter.New" (as the network tree does after "Unit","New"). Reads from the unit, writes
/// and J10's file transfers stay behind the key and are refused.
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
        Brimevel.RegisterFactory(new ProductKeysFactory());
        Brimevel.RegisterFactory(new ParameterFileNamesFactory());
        Brimevel.RegisterFactory(new ParameterFileFactory());
        Brimevel.RegisterFactory(new NetworkHandlerFactory());
    }

    /// <summary>Records the arguments of one bus event.</summary>
    internal sealed class Seen : IDisposable
    {
        readonly Esi ev;
        readonly EventHandler handler;
        readonly List<AEO> items = new List<AEO>();

        public Seen(string obj, string name)
        {
            ev = AEONum.TestIntegrity(obj).Event(name);
            handler = (s, e) => { if (e is AEO) lock (items) items.Add((AEO)e); };
            ev.Add(handler);
        }

        public AEO WaitFor(Func<AEO, bool> match, int ms = 15000)
        {
            AEO found = null;
            SpinWait.SpinUntil(() => { lock (items) found = items.FirstOrDefault(match); return found != null; }, ms);
            Assert.NotNull(found);
            return found;
        }

        public int Count { get { lock (items) return items.Count; } }

        public void Clear() { lock (items) items.Clear(); }

        public void Dispose() { ev.Remove(handler); }
    }

    static SystemConfiguration Config { get { return (SystemConfiguration)Brimevel.GetObject("SystemConfiguration"); } }

    internal static void Publish(string obj, string name, AEO args)
    {
        AEONum.TestIntegrity(obj).Event(name).ItemSet(null, args);
    }

    static NetworkHandler Connect(string net, string protocol)
    {
        Config.SetElement(net, "COM_Protocol", protocol);
        return (NetworkHandler)Brimevel.GetObject("NetworkHandler", net);
    }

    static void Terminate(NetworkHandler handler, string net)
    {
        Publish("Network." + net, "Terminate", new AEO());
        Assert.True(SpinWait.SpinUntil(() => !handler.Thread.IsAlive, 10000));
    }

    static StringDictionary Info(AEO a)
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
            AEO second = refused.WaitFor(a => Info(a)["address"] == "2");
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
    /// file, which NewUnit only checks for, and the rescan registers the units.
    /// </summary>
    internal static NetworkHandler ConnectLicensed(string net)
    {
        using (Seen log = new Seen("Log", "All"), added = new Seen("Unit", "New"))
        {
            NetworkHandler handler = Connect(net, "Modbus/TCP");
            log.WaitFor(a => a.Value("Error", "").StartsWith("An attempt to request a Parameter Definition file from unit 101N-0001"));
            foreach (string name in ((ParameterFileNames)Brimevel.GetObject("ParameterFileNames")).List().Values)
                File.WriteAllBytes(name + ".enc", Encoding.ASCII.GetBytes("tests' own definition file"));
            Publish("Network." + net, "Rescan", new AEO());
            added.WaitFor(a => a.Value("UnitID", "") == "101N-0001");
            added.WaitFor(a => a.Value("UnitID", "") == "101N-0002");
            return handler;
        }
    }

    [Fact]
    public void J8_TcpNetworkIdentifiesItsUnitsAndRefusesThemWithoutAKey()
    {
        ScanRefusesBothUnits("127.0.0.1 " + standIn.Port, "Modbus/TCP");
    }

    [Fact]
    public void J8_NetworkRegistersTheUnitsOfALicensedType()
    {
        string net = "127.0.0.1 " + licensed.Port;
        using (Seen added = new Seen("Unit", "New"))
        {
            NetworkHandler handler = ConnectLicensed(net);
            AEO first = added.WaitFor(a => a.Value("UnitID", "") == "101N-0001");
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
            Publish("Network." + net, "Rescan", new AEO());
            refused.WaitFor(a => Info(a)["address"] == "1", 2500);
            refused.Clear();
            Publish("Network." + net, "RefreshAddress", new AEO("Address", 1));
            refused.WaitFor(a => Info(a)["address"] == "1", 1500);

            AEO configuration = null;
            EventHandler subscriber = (s, e) => configuration = (AEO)e;
            Esi ev = AEONum.TestIntegrity("Network." + net).Event("Configuration");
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
            AEO counted = counter.WaitFor(a => a.Value("Network", "") == net);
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
    static AEO Ask(string ev, string type, AEO args)
    {
        AEO ack = null;
        args.Add("AckHandler", new EventHandler((s, e) => ack = (AEO)e));
        Publish(ev, type, args);
        Assert.True(SpinWait.SpinUntil(() => ack != null, 10000));
        return ack;
    }

    [Fact]
    public void J9_UnitParametersBehindTheCheckRunTheInitSectionServeComputedValuesAndRefuseUnitAccessWithoutAKey()
    {
        const string type = "J9V1.00", unit = "DU200-0001";
        string net = "127.0.0.1 " + standIn.Port;
        NetworkHandler network = Connect(net, "Modbus/TCP");
        Brimevel.RegisterFactory(new ParameterFileHandlerFactory());
        Brimevel.GetObject("ParameterFileHandler", type);
        using (Seen loaded = new Seen("Unit.Parameter.Object", type), sets = new Seen("Unit.Parameter.Set", type),
                    errors = new Seen("Error.unit", unit), values = new Seen("Unit.Value.List", unit))
        {
            Parameters p = LoadDefinition();
            Brimevel.GetObject("ParameterFile", false, type, p);
            Publish("Parameter.Object", type, new AEO("Type", type, "Parameter", p));
            loaded.WaitFor(a => a.Value("Parameter", (object)null) == p);
            Publish("Unit.Parameter.New", type, new AEO("UnitID", unit, "Type", type, "Network", net, "Info", new StringDictionary()));

            // The init section is set for the new unit; without a key there is no write access.
            sets.WaitFor(a => a.Value("Name", "") == "initialize.Mode");
            errors.WaitFor(a => a.Value("EventID", "") == "parameter_access_denied");

            AEO rated = Ask("Unit.Parameter.Request", type, new AEO("Name", "Motor.Rated", "UnitID", unit));
            Assert.True(rated.Value("Ack", false));
            values.WaitFor(a => ((Dictionary<string, ParameterDataItem>)a.Value("ValueList", (object)null)).ContainsKey("Motor.Rated"));

            // The unit was refused by the network, so a value of the unit cannot be read from it.
            AEO speed = Ask("Unit.Parameter.Request", type, new AEO("Name", "Motor.Speed", "UnitID", unit));
            Assert.False(speed.Value("Ack", true));
            Assert.Equal("inf_communication_error", speed.Value("Info", ""));

            // Access is checked before the limits: even a value above max is refused for access.
            AEO set = Ask("Unit.Parameter.Set", type, new AEO("Name", "Motor.Speed", "UnitID", unit, "Data", 2000));
            Assert.Equal("inf_access_denied", set.Value("Info", ""));
        }
        Publish("Terminate", type, new AEO());
        Terminate(network, net);
    }

    [Fact]
    public void J10_UploadAndDownloadOfADefinitionFileAreRefusedForAUnitWithoutAKey()
    {
        const string type = "DU200V1.04M200A31", unit = "DU200-0001";
        string net = "127.0.0.1 " + standIn.Port, dest = Path.GetTempFileName();
        File.Delete(dest);
        using (Seen upload = new Seen("Unit.Parameter.File.Upload.Error", type), download = new Seen("Unit.Parameter.File.Download.Error", type))
        {
            NetworkHandler network = Connect(net, "Modbus/TCP");
            Publish("Network." + net, "Request.Parameter.File", new AEO("UnitID", unit, "Type", type, "Destination", dest));
            upload.WaitFor(a => a.Value("UnitID", "") == unit);
            Publish("Network." + net, "Download.Parameter.File", new AEO("UnitID", unit, "Type", type));
            download.WaitFor(a => a.Value("UnitID", "") == unit);
            Assert.False(File.Exists(dest));
            Terminate(network, net);
        }
    }
}
