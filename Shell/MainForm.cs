using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using ALRATO;
using Renrenia;
using MMIPlugin;

namespace Shell
{
    /// <summary>
    /// The program's main window: the network tree on the left; on the right the navigation bar,
    /// the buttons the pages ask for and one tab per page of the plug-in. The pages subscribe to
    /// the bus themselves; the window brings forward the page the bus asks for, shows the
    /// requested buttons and sends the commands of its buttons and menu.
    /// </summary>
    public class MainForm : Form
    {
        #region Variables
        EventModule Syncronized = new EventModule("MainForm");
        ResourceManager m_resources = new ResourceManager("MMIPlugin.Resources.MMIPlug-in", typeof(Navigation).Assembly);
        DorreviaTreeControl m_tree;
        ToolStrip m_buttons;
        TabControl m_pages;
        Dictionary<string, TabPage> m_pageLookup = new Dictionary<string, TabPage>();
        ToolStripMenuItem m_viewMenu;
        /// <summary>
        /// The unit selected in the tree; "" while none is selected.
        /// </summary>
        string m_unitName = "";
        // Its type, which the export dialog preselects.
        string m_unitType = "";
        #endregion

        #region Construction
        public MainForm()
        {
            Text = "Drive unit configurator";
            ClientSize = new System.Drawing.Size(1000, 700);

            m_tree = new DorreviaTreeControl();
            m_tree.Dock = DockStyle.Fill;
            m_buttons = new ToolStrip();
            m_buttons.Name = "Buttons";
            m_buttons.GripStyle = ToolStripGripStyle.Hidden;
            m_pages = new TabControl();
            m_pages.Dock = DockStyle.Fill;
            Navigation navigation = new Navigation();
            navigation.Dock = DockStyle.Top;

            // Subscribed before the pages exist, so a button a page asks for while it is created
            // is not missed.
            Syncronized.Subscribe("Mmi", "Page", new NamedEventHandler(OnPage));
            Syncronized.Subscribe("Mmi", "Button.Show", new NamedEventHandler(OnButtonShow));
            Syncronized.Subscribe("Navigation", "Select.Network", new NamedEventHandler(OnSelectNetwork));
            Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnSelectUnit));

            AddPage("NetworkInfo", ResourceText("NI_Title"), false, new NetworkInfoControl());
            AddPage("NetworkAnalyzer", "Network analyzer", false, new NetworkAnalyzerControl());
            AddPage("AutoparaSetup", "Auto parametrising", false, new AutoParaConfigure.AutoParaSetupConfigureControl());
            // The log display takes the events and buttons of "AutoparaLog" by its name.
            Logger.AutoParaLoggerDisplayControl autoparaLog = new Logger.AutoParaLoggerDisplayControl();
            autoparaLog.Name = "AutoparaLog";
            AddPage("AutoparaLog", "Auto parametrising log", false, autoparaLog);
            AddPage("ParameterPage", "Parameters", true, new ParameterPageControl());
            AddPage("UnitLog", "Logger", true, new Logger.LoggerControl());
            AddPage("UnitPlot", "Plotter", true, new Plotter.PlotterControl());
            AddPage("TestLog", "Test", true, new Configure.ConfigureControl());

            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            split.FixedPanel = FixedPanel.Panel1;
            split.Panel1.Controls.Add(m_tree);
            // Docked in reverse order: the navigation bar on top, the buttons below it.
            split.Panel2.Controls.Add(m_pages);
            split.Panel2.Controls.Add(m_buttons);
            split.Panel2.Controls.Add(navigation);

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem network = MenuItem("Network", "&Network", null);
            network.DropDownItems.Add(MenuItem("ConnectNetwork", ResourceText("NT_ConnectNetwork") + "...", OnConnectNetwork));
            network.DropDownItems.Add(new ToolStripSeparator());
            network.DropDownItems.Add(MenuItem("ProductKeyManagement", "Product keys...", OnProductKeys));
            network.DropDownItems.Add(MenuItem("CreateProductKey", "Create product key...", OnCreateProductKey));
            network.DropDownItems.Add(MenuItem("ExportConfiguration", ResourceText("EC_Header") + "...", OnExportConfiguration));
            ToolStripMenuItem pageMenu = MenuItem("Page", "&Page", null);
            pageMenu.DropDownItems.Add(MenuItem("show_page_setup_dialog", "Page setup...", OnMmiMenu));
            pageMenu.DropDownItems.Add(MenuItem("show_print_dialog", "Print...", OnMmiMenu));
            pageMenu.DropDownItems.Add(MenuItem("show_print_preview_dialog", "Print preview...", OnMmiMenu));
            pageMenu.DropDownItems.Add(MenuItem("show_export_dialog", "Export...", OnMmiMenu));
            pageMenu.DropDownItems.Add(MenuItem("show_plot_export_dialog", ResourceText("PC_SavePlot") + "...", OnMmiMenu));
            pageMenu.DropDownItems.Add(MenuItem("OpenPlot", "Open plot...", OnOpenPlot));
            m_viewMenu = MenuItem("Unit", "&Unit", null);
            m_viewMenu.Enabled = false;
            m_viewMenu.DropDownItems.Add(MenuItem("UnitLog.view", "Log", OnView));
            m_viewMenu.DropDownItems.Add(MenuItem("UnitLog.configure", ResourceText("LG_LogFileSetup"), OnView));
            m_viewMenu.DropDownItems.Add(MenuItem("UnitPlot.view", "Plot", OnView));
            m_viewMenu.DropDownItems.Add(MenuItem("UnitPlot.configure", ResourceText("PS_PlotSetup"), OnView));
            m_viewMenu.DropDownItems.Add(MenuItem("TestLog.view", "Test log", OnView));
            m_viewMenu.DropDownItems.Add(MenuItem("TestLog.configure", ResourceText("CF_LogFileSetup"), OnView));
            menu.Items.AddRange(new ToolStripItem[] { network, pageMenu, m_viewMenu });

            Controls.Add(split);
            Controls.Add(menu);
            MainMenuStrip = menu;
            split.SplitterDistance = 250;
        }

        /// <summary>
        /// The saved networks are restored once the window is up, as the tree page does when it
        /// has loaded.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A page takes its bus events on this thread only once it has a window handle; a page
            // on a tab not yet shown gets one here.
            foreach (TabPage tab in m_pages.TabPages)
                tab.Controls[0].Handle.ToString();
            m_tree.OnFinishedLoading();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Syncronized.EndLoop = true;
            Syncronized.UnSubscribe();
            base.OnFormClosed(e);
        }

        string ResourceText(string key)
        {
            return m_resources.GetString(key);
        }

        ToolStripMenuItem MenuItem(string name, string text, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text, null, click);
            item.Name = name;
            return item;
        }

        /// <summary>
        /// A page of the unit group or the network group, docked in a tab of its own.
        /// </summary>
        void AddPage(string name, string text, bool unitPage, Control page)
        {
            TabPage tab = new TabPage(text);
            tab.Name = name;
            tab.Tag = unitPage;
            page.Dock = DockStyle.Fill;
            tab.Controls.Add(page);
            m_pages.TabPages.Add(tab);
            m_pageLookup[name] = tab;
        }
        #endregion

        #region Bus events
        /// <summary>
        /// Brings forward the page asked for; a page the window does not hold is left to its
        /// owner.
        /// </summary>
        void OnPage(object sender, NamedEventArgs baseValue)
        {
            TabPage tab;
            if (baseValue.Value("Visible", true) && m_pageLookup.TryGetValue(baseValue.Value("MenuItem", ""), out tab))
                m_pages.SelectedTab = tab;
        }

        /// <summary>
        /// Shows or hides the button "&lt;Page&gt;.&lt;command&gt;_button", adding it on first
        /// request.
        /// </summary>
        void OnButtonShow(object sender, NamedEventArgs baseValue)
        {
            string menuItem = baseValue.Value("MenuItem", "");
            ToolStripItem[] found = m_buttons.Items.Find(menuItem, false);
            ToolStripItem button;
            if (found.Length > 0)
            {
                button = found[0];
            }
            else
            {
                button = new ToolStripButton(menuItem.Replace("_button", "").Replace('.', ' '), null, OnButton);
                button.Name = menuItem;
                m_buttons.Items.Add(button);
            }
            button.Visible = baseValue.Value("Visible", false);
        }

        /// <summary>
        /// A network page is shown for a network unless one already is.
        /// </summary>
        void OnSelectNetwork(object sender, NamedEventArgs baseValue)
        {
            m_unitName = "";
            m_unitType = "";
            m_viewMenu.Enabled = false;
            if ((bool)m_pages.SelectedTab.Tag)
                m_pages.SelectedTab = m_pageLookup["NetworkInfo"];
        }

        /// <summary>
        /// A unit page is shown for a unit unless one already is.
        /// </summary>
        void OnSelectUnit(object sender, NamedEventArgs baseValue)
        {
            m_unitName = baseValue.Value("UnitID", "");
            m_unitType = baseValue.Value("Type", "");
            m_viewMenu.Enabled = m_unitName != "";
            if (!(bool)m_pages.SelectedTab.Tag)
                m_pages.SelectedTab = m_pageLookup["ParameterPage"];
        }
        #endregion

        #region Buttons and menu
        /// <summary>
        /// Sends the command of button "X.cmd_button" where its page listens: view and configure
        /// on "Mmi.View" of the unit, index on "Mmi","X.index", close on "Mmi","Button.Close",
        /// start, stop and any other on "Mmi","Button.Start".
        /// </summary>
        void OnButton(object sender, EventArgs e)
        {
            string menuItem = ((ToolStripItem)sender).Name;
            string command = menuItem.Replace("_button", "");
            switch (command.Substring(command.LastIndexOf('.') + 1))
            {
                case "view":
                case "configure":
                    Syncronized.Event("Mmi.View", m_unitName).Raise(this, new NamedEventArgs("MenuItem", command));
                    break;
                case "index":
                    Syncronized.Event("Mmi", command).Raise(this, new NamedEventArgs("MenuItem", command));
                    break;
                case "close":
                    Syncronized.Event("Mmi", "Button.Close").Raise(this, new NamedEventArgs("MenuItem", menuItem));
                    break;
                default:
                    Syncronized.Event("Mmi", "Button.Start").Raise(this, new NamedEventArgs("MenuItem", command));
                    break;
            }
        }

        void OnMmiMenu(object sender, EventArgs e)
        {
            Syncronized.Event("Mmi", "Menu").Raise(this, new NamedEventArgs("MenuItem", ((ToolStripItem)sender).Name));
        }

        /// <summary>
        /// Brings the unit's page forward and switches it to the view asked for.
        /// </summary>
        void OnView(object sender, EventArgs e)
        {
            string menuItem = ((ToolStripItem)sender).Name;
            m_pages.SelectedTab = m_pageLookup[menuItem.Substring(0, menuItem.IndexOf('.'))];
            Syncronized.Event("Mmi.View", m_unitName).Raise(this, new NamedEventArgs("MenuItem", menuItem));
        }

        void OnConnectNetwork(object sender, EventArgs e)
        {
            using (ConnectNetwork dialog = new ConnectNetwork())
                dialog.ShowDialog(this);
        }

        void OnProductKeys(object sender, EventArgs e)
        {
            using (ProductKeyManagement dialog = new ProductKeyManagement())
                dialog.ShowDialog(this);
        }

        /// <summary>
        /// The selected unit's type is preselected; without a unit every type is offered.
        /// </summary>
        void OnExportConfiguration(object sender, EventArgs e)
        {
            using (ExportConfigurationDlg dialog = new ExportConfigurationDlg(m_unitType))
                dialog.ShowDialog(this);
        }

        /// <summary>
        /// A saved plot is shown in a window of its own; a file the viewer refuses is reported.
        /// </summary>
        void OnOpenPlot(object sender, EventArgs e)
        {
            using (OpenFileDialog open = new OpenFileDialog())
            {
                open.Filter = string.Format(ResourceText("PC_Filter"), "*");
                if (open.ShowDialog(this) != DialogResult.OK)
                    return;
                Plotter.PlotterViewCtrl view = new Plotter.PlotterViewCtrl();
                using (FileStream fs = File.OpenRead(open.FileName))
                {
                    try
                    {
                        view.LoadChart(fs);
                    }
                    catch (Exception ex)
                    {
                        view.Dispose();
                        MessageBox.Show(this, ex.Message, ResourceText("PS_LoadFailedHeader"));
                        return;
                    }
                }
                Form window = new Form();
                window.Text = view.UnitName;
                window.ClientSize = view.Size;
                view.Dock = DockStyle.Fill;
                window.Controls.Add(view);
                window.Show(this);
            }
        }

        /// <summary>
        /// CreateProductKey is a control; it is shown in a dialog of its size.
        /// </summary>
        void OnCreateProductKey(object sender, EventArgs e)
        {
            using (Form dialog = new Form())
            {
                CreateProductKey page = new CreateProductKey();
                dialog.Text = ((ToolStripItem)sender).Text.TrimEnd('.');
                dialog.ClientSize = page.Size;
                page.Dock = DockStyle.Fill;
                dialog.Controls.Add(page);
                dialog.ShowDialog(this);
            }
        }
        #endregion
    }
}
