using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CoreModules;
using Renrenia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The unit stand-in (stubs/modbus/modbusunit with units.txt) on TCP at 127.0.0.1 and on one end
/// of a socat pty pair; the drivers use the other end. The serial port list reads a registry
/// store in a temporary folder.
/// </summary>
public class UnitStandIn : IDisposable
{
    public readonly string Stubs, Pty, Registry;
    readonly string tmp;
    public readonly int Port;
    static readonly string SharedRegistry = Path.Combine(Path.GetTempPath(), "ModbusTestsRegistry" + Guid.NewGuid().ToString("N"));
    readonly Process socat, unit;

    public UnitStandIn() : this(null)
    {
    }

    /// <summary>The stand-in on the given data file, or on stubs/modbus/units.txt.</summary>
    protected UnitStandIn(string data)
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "modbus")))
            dir = Path.GetDirectoryName(dir);
        Stubs = Path.Combine(dir, "stubs");
        tmp = Path.Combine(Path.GetTempPath(), "ModbusTests" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tmp);
        if (Environment.GetEnvironmentVariable("XDG_DATA_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", tmp);
        // Mono's registry reads the store's path once per process, so every fixture shares one.
        Registry = SharedRegistry;
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
        Pty = Path.Combine(tmp, "ttyDRIVE");
        string unitSide = Path.Combine(tmp, "ttyUNIT");
        socat = Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", Pty, unitSide));
        for (int i = 0; i < 100 && !(File.Exists(Pty) && File.Exists(unitSide)); i++)
            System.Threading.Thread.Sleep(50);
        Port = FreePort();
        unit = Start(Path.Combine(Stubs, "modbus", "modbusunit"),
            string.Format("{0} -t {1} -s {2}", data ?? Path.Combine(Stubs, "modbus", "units.txt"), Port, unitSide));
        unit.StandardOutput.ReadLine();
        unit.StandardOutput.ReadLine();
        FactoryRegistry.RegisterFactory(new ConfigurationFactory());
        FactoryRegistry.RegisterFactory(new ModbusRtuFactory());
        FactoryRegistry.RegisterFactory(new ModbusTcpFactory());
        FactoryRegistry.RegisterFactory(new NetworkDriverFactory());
    }

    public static int FreePort()
    {
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        return port;
    }

    public static Process Start(string file, string args)
    {
        ProcessStartInfo info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true };
        return Process.Start(info);
    }

    public void Dispose()
    {
        unit.Kill();
        socat.Kill();
        Directory.Delete(tmp, true);
        if (Environment.GetEnvironmentVariable("XDG_DATA_HOME") == tmp)
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
    }
}

/// <summary>
/// The unit stand-in on tests/licensed-units.txt: two units of type 101N0700V01.00, which a
/// built-in default key covers.
/// </summary>
public class LicensedStandIn : UnitStandIn
{
    public LicensedStandIn() : base(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "licensed-units.txt"))
    {
    }
}

/// <summary>
/// J6 (Modbus RTU and TCP drivers as the program gets them from NetworkDriver) and J7 (serial
/// port list).
/// </summary>
public class ModbusTests : IClassFixture<UnitStandIn>
{
    readonly UnitStandIn standIn;

    public ModbusTests(UnitStandIn standIn)
    {
        this.standIn = standIn;
    }

    IProtocol Tcp(int port)
    {
        return (IProtocol)FactoryRegistry.GetObject("NetworkDriver", "127.0.0.1 " + port, "Modbus/TCP");
    }

    IProtocol Rtu()
    {
        IProtocol driver = (IProtocol)FactoryRegistry.GetObject("NetworkDriver", standIn.Pty, "Modbus/RTU");
        driver.SetSetting("COM_Baud", "19200");
        return driver;
    }

    static string ErrorOf(Action action)
    {
        return Assert.Throws<ProtocolException>(action).ErrorID;
    }

    /// <summary>Open, identification, registers and a file record written and read back, close.</summary>
    static void RoundTrip(IProtocol driver, int unit)
    {
        driver.Open();
        Assert.True(driver.IsOpen());
        StringDictionary type = driver.GetTypeIdentification(unit);
        Assert.Equal("DU200", type["ProductCode"]);
        Assert.Equal("Pump " + unit, type["CustomName"]);
        Assert.Equal("DU200-000" + unit, driver.GetUnitIdentification(unit)["UnitId"]);

        byte[] data = new byte[70];
        new Random().NextBytes(data);
        driver.WriteMultipleRegisters(unit, 1, data, data.Length);
        Assert.Equal(data, driver.ReadMultipleRegisters(unit, 1, data.Length));
        driver.WriteFile(unit, 6, 1, 3, data, 40);
        Assert.Equal(data.Take(40), driver.ReadFile(unit, 6, 1, 3, 40));
        driver.Close();
        Assert.False(driver.IsOpen());
    }

    [Fact]
    public void J6_TcpDriverTalksToTheUnit()
    {
        RoundTrip(Tcp(standIn.Port), 1);
    }

    [Fact]
    public void J6_RtuDriverTalksToTheUnitOverTheSerialPort()
    {
        RoundTrip(Rtu(), 2);
    }

    [Fact]
    public void TcpErrorsAreNoAnswerAnExceptionAndAClosedPort()
    {
        IProtocol driver = Tcp(standIn.Port);
        driver.SetSetting("COM_Timeout", "500");
        driver.Open();
        Assert.Equal("protocol_reply_timeout_error", ErrorOf(() => driver.GetTypeIdentification(9)));
        Assert.Equal("protocol_illegal_data_address", ErrorOf(() => driver.ReadMultipleRegisters(1, 100, 2)));
        driver.Close();

        Assert.Equal("tcp_connect_error", ErrorOf(() => Tcp(UnitStandIn.FreePort()).Open()));
    }

    [Fact]
    public void RtuErrorsAreNoAnswerAnExceptionAndAClosedPort()
    {
        IProtocol driver = Rtu();
        driver.SetSetting("COM_Timeout", "500");
        driver.SetSetting("COM_Retry", "0");
        driver.Open();
        Assert.Equal("protocol_reply_timeout_error", ErrorOf(() => driver.GetTypeIdentification(9)));
        Assert.Equal("protocol_illegal_data_address", ErrorOf(() => driver.ReadFile(1, 6, 2, 1, 2)));
        driver.Close();
        Assert.Equal("serial_protocol_not_open", ErrorOf(() => driver.ReadMultipleRegisters(1, 1, 2)));
    }

    [Fact]
    public void J7_SerialPortListHoldsThePty()
    {
        UnitStandIn.Start("sh", Path.Combine(standIn.Stubs, "serialports", "serialcomm.sh") + " " + standIn.Pty).WaitForExit();
        Assert.Contains(standIn.Pty, SerialPorts.SerialPortList);
    }
}
