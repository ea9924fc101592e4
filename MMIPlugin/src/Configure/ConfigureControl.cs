/*
 * Stacks a setup view and a log view, both docked to fill the same area, and shows one of them
 * according to view events for the currently selected unit. The constructor subscribes OnInitPage
 * to "Navigation"/"Select.Unit"; each selection stores the unit id and re-subscribes OnView on
 * "Mmi.View" under that id. OnView switches visibility and announces the new state through
 * "Mmi"/"Button.Show" and "TestLog"/"visible" events. On application exit the event module's
 * UnSubscribe is called.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ALRATO;

namespace Configure
{
    public class ConfigureControl : UserControl
    {
        private IContainer components;
        private ConfigureSetupControl SetupTest;
        private Logger.LoggerDisplayControl TestLog;
        private Renrenia.EventModule Syncronized = new Renrenia.EventModule("UnitPageControl");
        /// <summary>
        /// Handle from the last Subscribe in OnInitPage, kept so the next unit selection can drop
        /// it and OnView listens under one unit name at a time.
        /// </summary>
        private EventHandler m_view;
        private String m_unitName;

        public ConfigureControl()
        {
            InitializeComponent();
            Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
            Application.ApplicationExit += Syncronized.WrapHandler(new EventHandler(Application_ApplicationExit));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SetupTest = new ConfigureSetupControl();
            this.TestLog = new Logger.LoggerDisplayControl();
            this.SuspendLayout();
            // 
            // SetupTest
            // 
            this.SetupTest.Dock = DockStyle.Fill;
            this.SetupTest.Location = new Point(0, 0);
            this.SetupTest.Margin = new Padding(0);
            this.SetupTest.Name = "SetupTest";
            this.SetupTest.Size = new Size(503, 419);
            this.SetupTest.TabIndex = 0;
            // 
            // TestLog
            // 
            this.TestLog.Dock = DockStyle.Fill;
            this.TestLog.Location = new Point(0, 0);
            this.TestLog.Margin = new Padding(0);
            this.TestLog.Name = "TestLog";
            this.TestLog.Size = new Size(503, 419);
            this.TestLog.TabIndex = 1;
            // 
            // ConfigureControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.TestLog);
            this.Controls.Add(this.SetupTest);
            this.Margin = new Padding(0);
            this.Name = "ConfigureControl";
            this.Size = new Size(503, 419);
            this.ResumeLayout(false);
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Syncronized.UnSubscribe();
        }

        private void OnView(object sender, NamedEventArgs baseValue)
        {
            NamedEventArgs arg;
            // A missing "MenuItem" value gives "", which matches no case, so nothing changes; the
            // same holds for any other menu item.
            var type = baseValue.Value("MenuItem", "");

            switch (type)
            {
                case "TestLog.view":
                    {
                        TestLog.Visible = true;
                        SetupTest.Visible = false;
                        // The index button is shown while the log is visible and hidden in
                        // configure mode.
                        arg = new NamedEventArgs("MenuItem", "TestLog.index_button", "Visible", true);
                        Syncronized.Event("Mmi", "Button.Show").Raise(this, arg);
                        Syncronized.Event("TestLog", "visible").Raise(this, new NamedEventArgs("visible", true));
                        break;
                    }
                case "TestLog.configure":
                    {
                        TestLog.Visible = false;
                        SetupTest.Visible = true;
                        arg = new NamedEventArgs("MenuItem", "TestLog.index_button", "Visible", false);
                        Syncronized.Event("Mmi", "Button.Show").Raise(this, arg);
                        Syncronized.Event("TestLog", "visible").Raise(this, new NamedEventArgs("visible", false));
                        break;
                    }

            }
        }

        private void OnInitPage(object sender, NamedEventArgs baseValue)
        {
            m_unitName = baseValue.Value("UnitID", "");

            // On the first selection there is no earlier subscription to remove.
            if (m_view != null)
            {
                Syncronized.UnSubscribe(m_view);
            }

            m_view = Syncronized.Subscribe("Mmi.View", m_unitName, new NamedEventHandler(OnView));
        }
    }
}
