/*
 * Hosts a chart display panel, a setup panel and a chart toolbar bound to the display's chart. The
 * view and configure buttons swap which panel is visible and announce the switch through the
 * "UnitPageControl" event module. LoadChart restores a saved plot from a binary stream. It reads
 * header values through a binder limited to int, bool and string, checks the version and requires
 * a valid product key for the unit type. It then hands the rest of the stream to the setup panel
 * and the display panel, in that order. Disposing the control also disposes both panels.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Renrenia;
using Xceed.Chart;
using ALRATO;
using Resources = MMIPlugin.Resources;
using Xceed.Chart.Standard;

namespace Plotter
{
    public class PlotterViewCtrl : UserControl
    {
        /// <summary>
        /// LoadChart rejects any stream whose version value differs from this, throwing
        /// UnknownFileFormatException.
        /// </summary>
        private const int PLOT_STREAM_VERSION = 1; 

        /// <summary>
        /// Set only by LoadChart, and null before then. Both button handlers use it to name the
        /// event they raise.
        /// </summary>
        private string m_unitName;
        private string m_unitType;               

        /// <summary>
        /// Decides whether the stream holds a setup block and whether the configure button is
        /// shown.
        /// </summary>
        private bool m_IsTempLogger;
        private bool m_IsTimeplot;

        private System.ComponentModel.IContainer components;
        private Xceed.Chart.ChartToolbarControl chartToolbarControl1;
        private System.Windows.Forms.Button configure_button;
        private System.Windows.Forms.Button view_button;
        private PlotterDisplayControl plotterDispalyControl1;
        private PlotterSetupControl plotterSetupControl1;

        /// <summary>
        /// Both panel toggles raise "Mmi.View" on this module, qualified by the unit name.
        /// </summary>
        EventModule Syncronized = new EventModule("UnitPageControl");


        private string m_Plottittle = string.Empty;

        public PlotterViewCtrl()
        {
            InitializeComponent();

            // The designer leaves ChartControl null, so the toolbar is bound here, after
            // InitializeComponent has created the display panel.
            chartToolbarControl1.ChartControl = plotterDispalyControl1.chartControl1;

            this.Disposed += new EventHandler(PlotterViewCtrl_Disposed);
        }

        public string UnitName 
        { 
            get { return m_unitName; } 
        }

        public string UnitType 
        { 
            get { return m_unitType; } 
        }

        /// <summary>
        /// Both panel fields are nulled after disposal, so any later handler must not use them.
        /// </summary>
        void PlotterViewCtrl_Disposed(object sender, EventArgs e)
        {
            plotterDispalyControl1.Dispose();
            plotterDispalyControl1 = null;

            plotterSetupControl1.Dispose();
            plotterSetupControl1 = null;
        }

        private void view_button_Click(object sender, EventArgs e)
        {
            // Only one of the two buttons is visible at a time: the one that switches to the panel
            // now hidden.
            this.plotterDispalyControl1.Visible = true;
            this.plotterSetupControl1.Visible = false;
            view_button.Visible = false;
            configure_button.Visible = true;
            // The payload names the mode that was switched to: "UnitPlot.view" here and
            // "UnitPlot.configure" in configure_button_Click.
            Syncronized.Event("Mmi.View", m_unitName).Raise(this, new NamedEventArgs("MenuItem", "UnitPlot.view"));       
        }

        private void configure_button_Click(object sender, EventArgs e)
        {
            this.plotterDispalyControl1.Visible = false;
            this.plotterSetupControl1.Visible = true;
            view_button.Visible = true;
            configure_button.Visible = false;
            Syncronized.Event("Mmi.View", m_unitName).Raise(this, new NamedEventArgs("MenuItem", "UnitPlot.configure"));
        }

        /// <summary>
        /// Reads in the order PlotterControl.SaveChart writes: unit name, version, unit name,
        /// unit type, temp-logger flag, time-plot flag,
        /// setup state (non-temp-loggers only), then display state. The stream is closed only when
        /// loading completes; if anything throws, the caller must close it.
        /// </summary>
        public void LoadChart(FileStream fs)
        {
            int version;          

            BinaryFormatter formatter = new BinaryFormatter();
            // The binder must be set before the first Deserialize so that every header read is
            // restricted.
            formatter.Binder = new HeaderBinder();
            // The first unit name is read and discarded; only the copy that follows the version is
            // kept.
            formatter.Deserialize(fs);
            version = (int)formatter.Deserialize(fs);

            if (version != PLOT_STREAM_VERSION)
            {

                throw new MMIPlugin.UnknownFileFormatException();
            }

            m_unitName = (string)formatter.Deserialize(fs);

            // The saved marker is appended only once. A name that already contains it, as from a
            // plot loaded and saved again, is kept as it is.
            if (!m_unitName.Contains(MMIPlugin.Resources.MMIPlug_in.PS_Saved))
                m_unitName = String.Format(@"{0} {1}", m_unitName, MMIPlugin.Resources.MMIPlug_in.PS_Saved);

            m_unitType = (string)formatter.Deserialize(fs);

            m_IsTempLogger = (bool)formatter.Deserialize(fs);
            m_IsTimeplot = (bool)formatter.Deserialize(fs);

            CoreModules.ProductKeys keys = Renrenia.FactoryRegistry.GetObject("ProductKeys") as CoreModules.ProductKeys;

            // Load the parameterfile for this device type
            string key = keys.Lookup(m_unitType);

            // A missing or invalid key throws before either panel reads from the stream, so the
            // panels keep their current state.
            if (String.IsNullOrEmpty(key))
            {
                throw new CoreModules.ProductKeyMissingException(m_unitType);
            }

            CoreModules.ProductKey pk = new CoreModules.ProductKey(key);
            if (!pk.Valid)
            {
                throw new CoreModules.ProductKeyInvalidException(m_unitType);
            }

            Renrenia.FactoryRegistry.GetObject("ParameterFileHandler", pk.ProductTypeID(m_unitType));

            // A temp-logger stream has no setup block, so reading one here would misalign the
            // display state that follows.
            if(!m_IsTempLogger)
            {
                // Clear the current plotter
                plotterSetupControl1.LoadControlState(fs);
                configure_button.Visible = true;
            }
            else
            {
                configure_button.Visible = false;
            }            

            plotterDispalyControl1.LoadControlState(fs);
            fs.Flush();
            fs.Close();  
        }

        // Only the simple header values of a saved plot may be read back
        private sealed class HeaderBinder : SerializationBinder
        {
            /// <summary>
            /// Accepts only assembly names starting with "mscorlib" together with one of three
            /// exact type names. "System.Int32" resolves, while "System.Int64" or a null assembly
            /// name throws SerializationException and ends LoadChart.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (assemblyName != null && assemblyName.StartsWith("mscorlib", StringComparison.Ordinal) &&
                    (typeName == "System.Int32" || typeName == "System.Boolean" || typeName == "System.String"))
                {
                    return Type.GetType(typeName);
                }
                throw new SerializationException("Unexpected type in plot file: " + typeName);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlotterViewCtrl));
            this.chartToolbarControl1 = new Xceed.Chart.ChartToolbarControl();
            this.configure_button = new System.Windows.Forms.Button();
            this.view_button = new System.Windows.Forms.Button();
            this.plotterSetupControl1 = new PlotterSetupControl();
            this.plotterDispalyControl1 = new PlotterDisplayControl();
            this.SuspendLayout();
            // 
            // chartToolbarControl1
            // 
            this.chartToolbarControl1.AccessibleDescription = null;
            this.chartToolbarControl1.AccessibleName = null;
            resources.ApplyResources(this.chartToolbarControl1, "chartToolbarControl1");
            this.chartToolbarControl1.BackColor = System.Drawing.Color.FromArgb(239, 236, 222);
            this.chartToolbarControl1.BackgroundImage = null;
            this.chartToolbarControl1.ButtonsConfig.Add((Xceed.Chart.ChartToolbarButtons)3);
            this.chartToolbarControl1.ButtonsConfig.Add((Xceed.Chart.ChartToolbarButtons)2);
            this.chartToolbarControl1.ChartControl = null;
            this.chartToolbarControl1.ChartSizeStep = 5F;
            this.chartToolbarControl1.ElevationStep = 10F;
            this.chartToolbarControl1.Font = null;
            this.chartToolbarControl1.Name = "chartToolbarControl1";
            this.chartToolbarControl1.OffsetStep = 5F;
            this.chartToolbarControl1.RotationStep = 10F;
            this.chartToolbarControl1.ZoomStep = 5F;
            // 
            // configure_button
            // 
            this.configure_button.AccessibleDescription = null;
            this.configure_button.AccessibleName = null;
            resources.ApplyResources(this.configure_button, "configure_button");
            this.configure_button.BackgroundImage = null;
            this.configure_button.Font = null;
            this.configure_button.Name = "configure_button";
            this.configure_button.UseVisualStyleBackColor = true;
            this.configure_button.Click += new System.EventHandler(this.configure_button_Click);
            // 
            // view_button
            // 
            this.view_button.AccessibleDescription = null;
            this.view_button.AccessibleName = null;
            resources.ApplyResources(this.view_button, "view_button");
            this.view_button.BackgroundImage = null;
            this.view_button.Font = null;
            this.view_button.Name = "view_button";
            this.view_button.UseVisualStyleBackColor = true;
            this.view_button.Click += new System.EventHandler(this.view_button_Click);
            // 
            // plotterSetupControl1
            // 
            this.plotterSetupControl1.AccessibleDescription = null;
            this.plotterSetupControl1.AccessibleName = null;
            resources.ApplyResources(this.plotterSetupControl1, "plotterSetupControl1");
            this.plotterSetupControl1.BackgroundImage = null;
            this.plotterSetupControl1.Font = null;
            this.plotterSetupControl1.Name = "plotterSetupControl1";
            // 
            // plotterDispalyControl1
            // 
            this.plotterDispalyControl1.AccessibleDescription = null;
            this.plotterDispalyControl1.AccessibleName = null;
            resources.ApplyResources(this.plotterDispalyControl1, "plotterDispalyControl1");
            this.plotterDispalyControl1.BackgroundImage = null;
            this.plotterDispalyControl1.Font = null;
            this.plotterDispalyControl1.IsActiveTempLogger = false;
            this.plotterDispalyControl1.Name = "plotterDispalyControl1";
            // 
            // PlotterViewCtrl
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.plotterSetupControl1);
            this.Controls.Add(this.plotterDispalyControl1);
            this.Controls.Add(this.view_button);
            this.Controls.Add(this.configure_button);
            this.Controls.Add(this.chartToolbarControl1);
            this.Font = null;
            this.Name = "PlotterViewCtrl";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
