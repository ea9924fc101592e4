/*
 * Switches a unit page between a log view and a setup view in response to events on a named event
 * bus. When a unit is selected through Navigation/Select.Unit, the unit ID is stored and OnView is
 * subscribed to Mmi.View for that unit, after removing any earlier such subscription so only one
 * view handler is active. OnView toggles the visibility of the two child controls and raises
 * events that show or hide the index button and report whether the log view is visible. On
 * application exit the event module's loop is ended and its subscriptions are dropped.
 */
using System;
using ALRATO;
using System.Windows.Forms;

namespace Logger
{
    public partial class LoggerControl : UserControl
    {
        #region Variables
        Renrenia.EventModule Syncronized = new Renrenia.EventModule("UnitPageControl");
        /// <summary>
        /// Handle returned by the latest Mmi.View subscription. OnInitPage keeps it so it can
        /// remove that subscription before subscribing again for a newly selected unit; it is null
        /// until the first unit is selected.
        /// </summary>
        EventHandler m_view = null;
        string m_unitName;
        #endregion
        #region Construction
        public LoggerControl()
        {
            InitializeComponent();
            Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
            Application.ApplicationExit += Syncronized.WrapHandler(new EventHandler(Application_ApplicationExit));
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Syncronized.EndLoop = true;
            Syncronized.UnSubscribe();
        }

        private void OnView(object sender, NamedEventArgs baseValue)
        {
            string val = baseValue.Value("MenuItem", "");
            switch (val)
            {
                case "UnitLog.view":
                    {
                        UnitLog.Visible = true;
                        loggerSetupPage.Visible = false;
                        NamedEventArgs aeo = new NamedEventArgs("MenuItem", "UnitLog.index_button", "Visible", true);
                        Syncronized.Event("Mmi", "Button.Show").Raise(this, aeo);
                        Syncronized.Event("UnitLog", "visible").Raise(this, new NamedEventArgs("visible", true));
                    }
                    break;

                case "UnitLog.configure":
                    {
                        NamedEventArgs aeo = new NamedEventArgs("MenuItem", "UnitLog.index_button", "Visible", false);
                        Syncronized.Event("Mmi", "Button.Show").Raise(this, aeo);
                        Syncronized.Event("UnitLog", "visible").Raise(this, new NamedEventArgs("visible", false));
                        UnitLog.Visible = false;
                        loggerSetupPage.Visible = true;
                    }
                    break;
            }
        }

        private void OnInitPage(object sender, NamedEventArgs baseValue)
        {
            m_unitName = baseValue.Value("UnitID", "");
            if (m_view != null)
            {
                Syncronized.UnSubscribe(m_view);
            }
            m_view = Syncronized.Subscribe("Mmi.View", m_unitName, new NamedEventHandler(OnView));
        }
        #endregion
    }

}
