/*
 * Hosts a plot display and a plot setup control for the selected unit and can save their state to
 * a file. Selecting a unit stores its ID and type and re-subscribes to that unit's view events.
 * Those events toggle between the display and the setup control and broadcast the display's
 * visibility. The export menu item calls SaveChart, which writes a header of unit fields followed
 * by the setup and display state to one binary stream.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MMIPlugin;
using System.IO;
using Renrenia;
using System.Runtime.Serialization.Formatters.Binary;
using CoreModules;
using MMIPlugin.Resources;
using ALRATO;

namespace Plotter
{
    public class PlotterControl : UserControl
    {
        EventModule Syncronized = new EventModule("UnitPageControl");
        /// <summary>
        /// Subscription to the Mmi.View events of the current unit; it is replaced whenever another
        /// unit is selected.
        /// </summary>
        private EventHandler m_view;
        /// <summary>
        /// File name last chosen in the save dialog, without the default extension; it is offered
        /// again on the next save.
        /// </summary>
        private string m_userFileName = "";
        private string m_unitName;
        private string m_unitType;
        /// <summary>
        /// Stream layout version written as the second item of every saved file.
        /// </summary>
        private const int PLOT_STREAM_VERSION = 1;
        private bool m_IsTempLogger;
        private bool isTimePlot;
        private System.ComponentModel.IContainer components;
        private PlotterDisplayControl Plotter;
        private PlotterSetupControl PlotterSetup;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;

        public PlotterControl()
        {
            this.InitializeComponent();
            Syncronized.Subscribe("Navigation", "Select.Unit", new NamedEventHandler(OnInitPage));
            Syncronized.Subscribe("Mmi", "Menu", new NamedEventHandler(OnMmiMenu));
            Application.ApplicationExit += Syncronized.WrapHandler(new EventHandler(delegate(object sender, EventArgs e) 
            {
                Syncronized.EndLoop = true;
                Syncronized.UnSubscribe();
            }));

        }

        /// <summary>
        /// Asks for a file and writes the plot to it. The default name is the unit name with dots,
        /// colons and spaces turned into underscores (Unit 1.2:A gives Unit_1_2_A), and it fills
        /// the filter and default-extension formats. The method returns true after a save or a
        /// cancelled dialog, and false after any exception, whose message is shown in a box. With
        /// no unit selected, m_unitName is null, so Replace throws and the method takes that error
        /// path.
        /// </summary>
        public bool SaveChart()
        {
            bool result = true;
            try
            {
                string defaultName = m_unitName.Replace('.', '_').Replace(':', '_').Replace(' ', '_');
                this.saveFileDialog1.SupportMultiDottedExtensions = true;
                saveFileDialog1.Filter = String.Format(MMIPlug_in.PC_Filter, defaultName);
                this.saveFileDialog1.Title = MMIPlug_in.PC_SavePlot;
                this.saveFileDialog1.FileName = m_userFileName;
                if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    string defExt = String.Format(MMIPlug_in.PC_DefaultExt, defaultName);
                    // The default extension text is removed from the full path before the file
                    // name is taken, so the next dialog shows the bare name.
                    m_userFileName = Path.GetFileName(this.saveFileDialog1.FileName.Replace(defExt, ""));
                    FileStream fs = new FileStream(this.saveFileDialog1.FileName, FileMode.Create);
                    BinaryFormatter binaryfmt = new BinaryFormatter();
                    // Header order is unit name, version, unit name again, unit type, temp-logger
                    // flag and time-plot flag, followed by the setup and then the display state; a
                    // reader must deserialize in the same order.
                    binaryfmt.Serialize(fs, m_unitName);
                    binaryfmt.Serialize(fs, PLOT_STREAM_VERSION);
                    binaryfmt.Serialize(fs, m_unitName);
                    binaryfmt.Serialize(fs, m_unitType);
                    binaryfmt.Serialize(fs, m_IsTempLogger);
                    binaryfmt.Serialize(fs, this.isTimePlot);
                    this.PlotterSetup.SaveControlState(fs);
                    this.Plotter.SaveControlState(fs);
                    fs.Flush();
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(this, e.Message, MMIPlug_in.PS_SaveFailedHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Switches between the plot and its configuration for the unit this handler is subscribed
        /// to. It raises UnitPlot/visible with true only when the plot itself is shown, and other
        /// menu items are ignored.
        /// </summary>
        void OnView(object sender, NamedEventArgs baseValue)
        {
            string menuItem;
            menuItem = baseValue.Value("MenuItem", "");
            switch (menuItem)
            {
                case "UnitPlot.view":
                    this.Plotter.Visible = true;
                    this.PlotterSetup.Visible = false;
                    Syncronized.Event("UnitPlot", "visible").Raise(this, new NamedEventArgs("visible", true));
                    break;
                case "UnitPlot.configure":
                    this.Plotter.Visible = false;
                    this.PlotterSetup.Visible = true;
                    Syncronized.Event("UnitPlot", "visible").Raise(this, new NamedEventArgs("visible", false));
                    break;
            }
        }

        /// <summary>
        /// Only a visible control that sits in a form answers the export item, and SaveChart's
        /// result is ignored here.
        /// </summary>
        void OnMmiMenu(object sender, NamedEventArgs baseValue)
        {
            if (this.Visible && this.ParentForm != null)
            {
                string menuItem;
                menuItem = baseValue.Value("MenuItem", "");
                switch (menuItem)
                {
                    case "show_plot_export_dialog":
                        this.SaveChart();
                        break;
                }
            }
        }

        /// <summary>
        /// Stores the selected unit and moves the view subscription to the Mmi.View events named by
        /// its ID, so view commands for other units no longer reach this control.
        /// </summary>
        void OnInitPage(object sender, NamedEventArgs baseValue)
        {
            m_unitName = baseValue.Value("UnitID", "");
            m_unitType = baseValue.Value("Type", "");
            if (m_view != null)
            {
                Syncronized.UnSubscribe(m_view);
            }
            m_view = Syncronized.Subscribe("Mmi.View", m_unitName, new NamedEventHandler(OnView));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated: layout values for both child controls and for the control itself
        /// come from the resource file.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlotterControl));
            this.PlotterSetup = new PlotterSetupControl();
            this.Plotter = new PlotterDisplayControl();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // PlotterSetup
            // 
            resources.ApplyResources(this.PlotterSetup, "PlotterSetup");
            this.PlotterSetup.Name = "PlotterSetup";
            // 
            // Plotter
            // 
            resources.ApplyResources(this.Plotter, "Plotter");
            this.Plotter.Name = "Plotter";
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "t4c";
            this.saveFileDialog1.SupportMultiDottedExtensions = true;
            // 
            // PlotterControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.PlotterSetup);
            this.Controls.Add(this.Plotter);
            this.Name = "PlotterControl";
            this.ResumeLayout(false);
        }
    }
}
