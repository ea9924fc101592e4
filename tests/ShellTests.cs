using System;
using System.Windows.Forms;
using System.Xml;
using ALRATO;
using CoreModules;
using Renrenia;
using Shell;
using Xunit;

/// <summary>
/// J14: the main window as the program opens it once the modules are loaded.
/// </summary>
public class ShellTests
{
    [Fact]
    public void J14_MainWindowRestoresNetworksShowsPagesAndButtonsAndSendsTheirCommands()
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<moduleloader>" +
            "<module assembly='CoreModules.dll' class='CoreModules.ConfigurationFactory'/>" +
            "<module assembly='CoreModules.dll' class='CoreModules.ProductKeysFactory'/>" +
            "</moduleloader>");
        Program.Load(new ModuleLoader(new ModuleLoaderConfiguration(doc.DocumentElement)));
        SystemConfiguration config = (SystemConfiguration)FactoryRegistry.GetObject("SystemConfiguration");
        config.SetElement("Networks", "Names", "J14");
        config.SetElement("Networks", "Display", "J14 line");
        NamedEventArgs restored = null, started = null, menu = null;
        EventHandler onNew = (s, e) => restored = (NamedEventArgs)e, onStart = (s, e) => started = (NamedEventArgs)e, onMenu = (s, e) => menu = (NamedEventArgs)e;
        EventBus.GetObject("Network").Event("New").Add(onNew);
        EventBus.GetObject("Mmi").Event("Button.Start").Add(onStart);
        EventBus.GetObject("Mmi").Event("Menu").Add(onMenu);

        using (MainForm form = new MainForm())
        {
            form.Show();
            Assert.Equal("J14 line", restored.Value("Display", ""));

            TabPage page = (TabPage)form.Controls.Find("ParameterPage", true)[0];
            Assert.NotSame(page, ((TabControl)page.Parent).SelectedTab);
            EventBus.GetObject("Mmi").Event("Page").Raise(this, new NamedEventArgs("MenuItem", "ParameterPage", "Visible", true));
            Assert.Same(page, ((TabControl)page.Parent).SelectedTab);

            ToolStrip buttons = (ToolStrip)form.Controls.Find("Buttons", true)[0];
            EventBus.GetObject("Mmi").Event("Button.Show").Raise(this, new NamedEventArgs("MenuItem", "UnitLog.start_button", "Visible", true));
            ToolStripItem button = buttons.Items["UnitLog.start_button"];
            Assert.True(button.Visible);
            button.PerformClick();
            Assert.Equal("UnitLog.start", started.Value("MenuItem", ""));
            EventBus.GetObject("Mmi").Event("Button.Show").Raise(this, new NamedEventArgs("MenuItem", "UnitLog.start_button", "Visible", false));
            Assert.False(button.Visible);

            ((ToolStripMenuItem)form.MainMenuStrip.Items["Page"]).DropDownItems["show_plot_export_dialog"].PerformClick();
            Assert.Equal("show_plot_export_dialog", menu.Value("MenuItem", ""));
            form.Close();
        }
        EventBus.GetObject("Network").Event("New").Remove(onNew);
        EventBus.GetObject("Mmi").Event("Button.Start").Remove(onStart);
        EventBus.GetObject("Mmi").Event("Menu").Remove(onMenu);
        config.SetElement("Networks", "Names", "");
    }
}
