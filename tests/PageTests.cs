using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ALRATO;
using CoreModules;
using MMIPlugin;
using Renrenia;
using Shell;
using Xunit;

/// <summary>
/// J16 (network info page) and J17 (network analyzer page) as the main window hosts them, fed by
/// a NetworkHandler scanning the unit stand-in; a network is selected through the tree's method
/// that its page calls. Mono's WebBrowser has no engine, so each page's browser is given the
/// loaded document (PageEngine) and the test reads the HTML the control wrote into it.
/// </summary>
public class PageTests : IClassFixture<UnitStandIn>
{
    readonly UnitStandIn standIn;

    public PageTests(UnitStandIn standIn)
    {
        this.standIn = standIn;
        FactoryRegistry.RegisterFactory(new ProductKeysFactory());
        FactoryRegistry.RegisterFactory(new ParameterFileNamesFactory());
        FactoryRegistry.RegisterFactory(new NetworkHandlerFactory());
    }

    /// <summary>
    /// Stands in for the browser engine that Mono lacks, with the page loaded: it keeps the HTML
    /// written into the body ("body") and into the elements found by id, their attributes
    /// ("id@name") and the scripts the page is asked to run ("script"); with reloadCompletes a
    /// reload completes the document again, as an engine would.
    /// </summary>
    internal sealed class PageEngine : RealProxy
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        static readonly FieldInfo Host = typeof(WebBrowserBase).GetField("webHost", Private), Ready = typeof(WebBrowserBase).GetField("documentReady", Private);
        readonly WebBrowser browser;
        readonly Dictionary<string, string> html;
        readonly string id;
        readonly bool reloadCompletes;

        PageEngine(Type type, WebBrowser browser, Dictionary<string, string> html, string id, bool reloadCompletes) : base(type)
        {
            this.browser = browser;
            this.html = html;
            this.id = id;
            this.reloadCompletes = reloadCompletes;
        }

        /// <summary>Loads the page of the named browser under the control and returns the HTML by element.</summary>
        public static Dictionary<string, string> Load(Control owner, string browserName, bool reloadCompletes = false)
        {
            WebBrowser browser = (WebBrowser)owner.Controls.Find(browserName, true)[0];
            Dictionary<string, string> html = new Dictionary<string, string> { { "body", "" }, { "script", "" } };
            Host.SetValue(browser, new PageEngine(Host.FieldType, browser, html, null, reloadCompletes).GetTransparentProxy());
            Completed(browser);
            return html;
        }

        static void Completed(WebBrowser browser)
        {
            Ready.SetValue(browser, true);
            typeof(WebBrowser).GetMethod("OnDocumentCompleted", Private).Invoke(browser, new object[] { new WebBrowserDocumentCompletedEventArgs(null) });
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            Type type = ((MethodInfo)call.MethodBase).ReturnType;
            object result = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            if (call.MethodName == "get_Body" || call.MethodName == "GetElementById")
                result = new PageEngine(type, browser, html, call.ArgCount == 0 ? "body" : (string)call.Args[0], reloadCompletes).GetTransparentProxy();
            else if (call.MethodName == "get_InnerHTML" || call.MethodName == "GetAttribute")
                result = html.TryGetValue(id + (call.ArgCount == 0 ? "" : "@" + call.Args[0]), out string text) ? text : null;
            else if (call.MethodName == "set_InnerHTML")
                html[id] = (string)call.Args[0];
            else if (call.MethodName == "SetAttribute")
                html[id + "@" + call.Args[0]] = (string)call.Args[1];
            else if (call.MethodName == "InvokeScript")
                html["script"] += string.Join("|", call.Args.Select(a => a is object[] ? string.Join("|", (object[])a) : a)) + "\n";
            else if (call.MethodName == "Reload" && reloadCompletes)
                browser.BeginInvoke(new Action(() => Completed(browser)));
            else if (call.MethodName == "Reload")
                Ready.SetValue(browser, true);
            else if (type.IsInterface)
                result = new PageEngine(type, browser, html, null, reloadCompletes).GetTransparentProxy();
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    /// <summary>
    /// Runs the window until the condition holds, closing each modal window the code opens as a
    /// user would (the copy status dialog closes itself) and keeping their captions; returns how
    /// many were closed.
    /// </summary>
    internal static int Until(Func<bool> condition, List<string> shown = null, int ms = 20000)
    {
        HashSet<Form> closed = new HashSet<Form>();
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                foreach (Form modal in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !(f is CopyApplicationDlg) && closed.Add(f)).ToList())
                {
                    shown?.Add(modal.Text);
                    modal.Close();
                }
            };
            timer.Start();
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
        Assert.True(condition());
        return closed.Count;
    }

    /// <summary>The main window shown with the tree's page loaded; returns the tree.</summary>
    static DorreviaTreeControl Show(MainForm form)
    {
        form.Show();
        PageEngine.Load(form, "DorreviaTree_webBrowser");
        return (DorreviaTreeControl)form.Controls.Find("DorreviaTreeControl", true)[0];
    }

    static NetworkHandler Connect(string net, string protocol)
    {
        ((SystemConfiguration)FactoryRegistry.GetObject("SystemConfiguration")).SetElement(net, "COM_Protocol", protocol);
        return (NetworkHandler)FactoryRegistry.GetObject("NetworkHandler", net);
    }

    static void Terminate(NetworkHandler handler, string net)
    {
        EventBus.GetObject("Network." + net).Event("Terminate").Raise(null, new NamedEventArgs());
        Assert.True(SpinWait.SpinUntil(() => !handler.Thread.IsAlive, 10000));
    }

    /// <summary>The text of each table row's cells, header row first.</summary>
    static List<string[]> Rows(string html)
    {
        return Regex.Matches(html, "<tr>(.*?)</tr>").Cast<Match>()
            .Select(r => Regex.Matches(r.Groups[1].Value, "<t[hd][^>]*>(.*?)</t[hd]>").Cast<Match>().Select(c => c.Groups[1].Value).ToArray())
            .ToList();
    }

    /// <summary>Runs the analyzer's handler of a bus event on the arguments the bus passes it.</summary>
    static void Handle(Control analyzer, string handler, NamedEventArgs args)
    {
        typeof(NetworkAnalyzerControl).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(analyzer, new object[] { null, args });
    }

    [Fact]
    public void J16_SelectingAConnectedNetworkShowsItsSettingsAndNodeRange()
    {
        string net = standIn.Pty;
        ((SystemConfiguration)FactoryRegistry.GetObject("SystemConfiguration")).SetElement(net + "_RTU", "COM_Baud", "19200");
        using (MainForm form = new MainForm())
        {
            DorreviaTreeControl tree = Show(form);
            Dictionary<string, string> page = PageEngine.Load(form, "NetworkInfo_webBrowser");
            NetworkHandler handler = Connect(net, "Modbus/RTU");
            Until(() => ((IProtocol)FactoryRegistry.GetObject("NetworkDriver", net))?.IsOpen() == true);
            tree.OnSelectNetwork(net);
            Until(() => page["body"].Contains("<table"));
            Assert.Equal(new[] { net + "|", "Status|Connected", "Protocol|Modbus/RTU", "Baud rate|19200", "Data bits|8", "Stop bits|1",
                "Parity|EVEN", "RS485|FALSE", "Retry count|1", "Timeout [ms]|1000", "First node|1", "Last node|2", "Refresh network|ON",
                "Refresh rate [s]|20" }, Rows(page["body"]).Select(r => string.Join("|", r)));
            Terminate(handler, net);
            form.Close();
        }
    }

    /// <summary>
    /// The units refused for lack of a key are listed with their response times and error, each
    /// error popped up once; the counters a registered unit gets behind the key check (published as
    /// the handler does) stand under their headings; the page follows the selection to another
    /// network and back (neither name has the \\.\COMn form); a unit delete for a network without
    /// rows, and an error delete after its network was deleted, are taken without fault.
    /// </summary>
    [Fact]
    public void J17_AnalyzerListsTheRefusedUnitsWithResponseTimesAndErrorCounters()
    {
        string net = "127.0.0.1 " + standIn.Port;
        using (MainForm form = new MainForm())
        {
            DorreviaTreeControl tree = Show(form);
            TabPage tab = (TabPage)form.Controls.Find("NetworkAnalyzer", true)[0];
            ((TabControl)tab.Parent).SelectedTab = tab;
            Until(() => tab.Controls[0].IsHandleCreated);
            Dictionary<string, string> page = PageEngine.Load(form, "NetworkAnalyzer_webBrowser");
            tree.OnSelectNetwork(net);
            NetworkHandler handler = Connect(net, "Modbus/TCP");
            Assert.Equal(2, Until(() => page["body"].Contains("DU200-0001") && page["body"].Contains("DU200-0002")));
            List<string[]> rows = Rows(page["body"]);
            int replyTimeouts = Array.IndexOf(rows[0], "Reply timeouts"), telegramErrors = Array.IndexOf(rows[0], "Telegram errors");
            foreach (int unit in new[] { 1, 2 })
            {
                Assert.Equal(new[] { unit.ToString(), "Pump " + unit, "DU200-000" + unit, "DU200", "1.04", "0", "0", "0" }, rows[unit].Take(8));
                Assert.True(double.TryParse(rows[unit][8], out double ms));
                Assert.Equal("Automated unit configuration requires valid product key.", rows[unit][9]);
            }

            EventBus.GetObject("Network").Event("Error.Counter").Raise(null, new NamedEventArgs("Network", net, "ErrorCounter",
                new Dictionary<int, Dictionary<string, int>> { { 1, new Dictionary<string, int> { { "protocol_reply_timeout_error", 3 }, { "protocol_packet_checksum_error", 1 } } } }));
            Assert.Equal("3", Rows(page["body"])[1][replyTimeouts]);
            Assert.Equal("1", Rows(page["body"])[1][telegramErrors]);

            tree.OnSelectNetwork(standIn.Pty);
            Assert.DoesNotContain("DU200", page["body"]);
            tree.OnSelectNetwork(net);
            Assert.Contains("DU200-0002", page["body"]);
            Handle(tab.Controls[0], "OnDeleteUnit", new NamedEventArgs("Network", standIn.Pty, "NodeAddress", 1));
            Handle(tab.Controls[0], "OnDeleteNetwork", new NamedEventArgs("Name", net));
            Handle(tab.Controls[0], "OnDeleteError", new NamedEventArgs("Network", net, "NodeAddress", 1));
            Terminate(handler, net);
            form.Close();
        }
    }
}
