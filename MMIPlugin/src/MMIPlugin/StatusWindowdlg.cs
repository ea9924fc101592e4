/*
 * Shows the status of an operation on one unit: its ID, type, configuration and network, a colored
 * status label, and a progress bar driven by a background timer. Callers set the write-only
 * properties before showing the form, because the Load handler copies them into the labels,
 * applies the initial status and subscribes to named events keyed by the unit name and network.
 * Later Status events refresh the fields and the status. Status 0 starts the worker, which
 * estimates progress from the size of the configuration section, and codes 1 to 3 cancel it. Close
 * events only enable button1, which closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using Renrenia;
using CoreModules;
using MMIPlugin.Resources;



namespace MMIPlugin
{
    public partial class StatusWindowdlg : Form
    {
        //Static form variables
        Renrenia.EventModule Syncronized = new Renrenia.EventModule("StatusWindowdlg");
        TestAndConfiguration testAndConfiguration = new TestAndConfiguration(null, null);
        BackgroundWorker backgroundWorker;

        /// <summary>
        /// Filled through the setters or by OnShowstatus; Load and OnShowstatus copy them into the
        /// value labels.
        /// </summary>
        private string m_unitName;
        private string m_unitType;
        private string m_unitNetwork;
        private string m_configuration;

        private string m_Error;
        /// <summary>
        /// Status code: 0 in progress, 1 failed, 2 succeeded, 3 disconnected, as mapped by
        /// Getcoloredlblstatus.
        /// </summary>
        private int m_Result;
        private bool m_CompletedStatus;

        //Constructors
        public StatusWindowdlg()
        {
            InitializeComponent();

             // The worker reports progress and honours cancellation; DoWork polls
             // CancellationPending once a second.
             backgroundWorker = new BackgroundWorker();
             backgroundWorker.WorkerSupportsCancellation = true;
             backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorker_DoWork);
            backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
        }


        #region Private properties
        /// <summary>
        /// Initial status code, applied by the Load handler, so it must be set before the form is
        /// shown.
        /// </summary>
        public int Status
        {
            set { m_Result = value; }
        }

        public string UnitID
        {
            set { m_unitName = value; }
        }

        public string UnitType
        {
            set
            {

                m_unitType = value;

            }

        }
        public string Configuration
        {
            set { m_configuration = value; }
        }
        public string Network
        {
            set
            {
                m_unitNetwork = value;

            }

        }


        public string ErrorDescription
        {
            set { m_Error = value; }
        }
        #endregion


        #region Get colored label status



        /// <summary>
        /// Maps a status code to the label color and text and drives the worker. 0 paints yellow
        /// and starts it; 1 red, 2 green with the bar forced to 100, and 3 gray each cancel it.
        /// DoWork reads the color to decide what to report when it stops. Any other code returns
        /// with nothing changed.
        /// </summary>
        public void Getcoloredlblstatus(int status)
        {
            int res = status;
            switch (res)
            {
                case 0:
                    label10.BackColor = Color.Yellow;
                    // RunWorkerAsync throws if the worker is still running, so a second 0 arriving
                    // before the previous run ends raises an exception to the caller.
                    backgroundWorker.RunWorkerAsync();
                    label10.Text = MMIPlug_in.AP_Status_InProgress;
                    m_Error = String.Empty;
                    break;
                case 1:
                    label10.BackColor = Color.Red;
                    backgroundWorker.CancelAsync();
                    label10.Text = MMIPlug_in.AP_Status_Failed;
                    m_Error = MMIPlug_in.AP_Status_Failed;
                    break;
                case 2:
                    label10.BackColor = Color.Green;
                    backgroundWorker.CancelAsync();
                    progressBar1.Value = 100;
                    label10.Text = MMIPlug_in.AP_Status_Succeeded;
                    m_Error = MMIPlug_in.AP_Status_Succeeded;
                    break;
                case 3:
                    backgroundWorker.CancelAsync();
                    label10.BackColor = Color.Gray;
                    label10.Text = MMIPlug_in.AP_Status_Disconneted;
                    m_Error = MMIPlug_in.AP_Status_Disconneted;
                    break;
                default:
                    return;

            }
               
            



        }
        #endregion
    #region Background  Worker Start


        /// <summary>
        /// Estimates progress without real feedback: it ticks once a second and reports the tick
        /// count. count is the number of child nodes in the configuration section, and the loop
        /// runs while count*percent/100 &lt; count-5. For example, count 20 stops when percent
        /// reaches 75, after 74 ticks with the bar at 74. A count of 6 or less never enters the
        /// loop. The reported value stays below 100.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
           

            // The configuration object is looked up by unit type, so UnitType and Configuration
            // must be set before status 0 starts the worker.
            TestAndConfiguration test1 = FactoryRegistry.GetObject("TestAndConfiguration", m_unitType) as TestAndConfiguration;


            System.Xml.XmlElement services = test1.GetSection(m_configuration);
            int count = services.ChildNodes.Count;
            int percentCount = 0;
            int percent = 1;
            double check;
            check = 1;
            while (check < (count - 5))
            {
                percent = percent + 1;
                percentCount = percentCount + 1;
                System.Threading.Thread.Sleep(1000);
                // On cancellation the label color set by Getcoloredlblstatus picks the final
                // value: green fills the bar to 100, while red and gray leave it at the current
                // tick. With any other color, the loop keeps running.
                if (backgroundWorker.CancellationPending)
                {
                    if (label10.BackColor == Color.Green)
                    {
                        e.Cancel = true;
                        backgroundWorker.ReportProgress(100);

                        
                        return;
                    }
                    else if (label10.BackColor == Color.Red)
                    {
                        e.Cancel = true;
                        backgroundWorker.ReportProgress(percentCount);


                        return;
                    }
                    else if (label10.BackColor == Color.Gray)
                    {
                        e.Cancel = true;
                        backgroundWorker.ReportProgress(percentCount);
                        return;
                    }

                }
                else
                {
                    //Update the progress bar
                    backgroundWorker.ReportProgress(percentCount);
                }
                check = count * (percent * .01);
                
            }

        }

        /// <summary>
        /// BackgroundWorker raises this through the synchronization context captured at
        /// RunWorkerAsync. When started from the UI thread, it runs there and can set progressBar1
        /// directly.
        /// </summary>
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }
               #endregion


 

        #region Events


        /// <summary>
        /// Loading the form for status display
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StatusWindowdlg_Load(object sender, EventArgs e)
        {
           
            txtUnitType.Text = m_unitType;
            txtUnitID.Text = m_unitName;
            txtConfig.Text = m_configuration;
            txtNetwork.Text = m_unitNetwork;

            lblUnitID.Text = MMIPlug_in.AP_UnitID;
            lblUnitType.Text = MMIPlug_in.AP_UnitType;
            lblConfigurationName.Text = MMIPlug_in.AP_ConfigurationName;
            lblNetwork.Text = MMIPlug_in.AP_StatusNetwork;
            // The initial status is applied after the value labels are filled, so a 0 starts the
            // worker with the unit type and configuration already in place.
            Getcoloredlblstatus(this.m_Result);
            FormattControls();
            // The Status and Status.Close subscriptions pass the unit name, and AutoparaLog.stop
            // passes the network. UnitID and Network must therefore be set before the form loads;
            // both close events route to OnClose.
            Syncronized.Subscribe("Status", m_unitName, new ALRATO.NamedEventHandler(OnShowstatus));
            Syncronized.Subscribe("Status.Close", m_unitName, new ALRATO.NamedEventHandler(OnClose));
            Syncronized.Subscribe("AutoparaLog.stop", m_unitNetwork, new ALRATO.NamedEventHandler(OnClose));

		

           
        }
        /// <summary>
        /// Value labels get a white background with black text, matching the form's white back
        /// color.
        /// </summary>
        private void FormattControls()
        {
            //-----------------------
            //text boxes
            //-----------------------
            txtUnitID.BackColor = Color.White;
            txtUnitID.ForeColor = Color.Black;

            txtUnitType.BackColor = Color.White;
            txtUnitType.ForeColor = Color.Black;


            txtConfig.BackColor = Color.White;
            txtConfig.ForeColor = Color.Black;



            txtNetwork.BackColor = Color.White;
            txtNetwork.ForeColor = Color.Black;

      
        }

        /// <summary>
        /// Takes every field from the event payload, with "" or 0 given as defaults, refreshes the
        /// labels and reapplies the status. Exceptions, including RunWorkerAsync refusing a second
        /// start, are logged rather than thrown.
        /// </summary>
        public void OnShowstatus(object sender, ALRATO.NamedEventArgs baseValue)
        {       
            String unit = baseValue.Value("UnitID", "");
			try {    
				m_Result = baseValue.Value("Status", 0);
                m_unitType = baseValue.Value("Type", "");
                m_unitNetwork = baseValue.Value("Network", "");
                m_unitName = baseValue.Value("UnitID", "");
                m_configuration = baseValue.Value("Name", "");
				m_Error = baseValue.Value("ErrorDescription", "");
                txtUnitType.Text = m_unitType;
                txtUnitID.Text = m_unitName;
                txtConfig.Text = m_configuration;
                txtNetwork.Text = m_unitNetwork;
                Getcoloredlblstatus((int)m_Result);
			}catch (Exception ex){ 
				Syncronized.Log("Exception", "Showing status of autoparametizing failed", ex);
            }
            
        }
        /// <summary>
        /// Only enables button1; with the form's control box hidden, that button is the form's own
        /// close control.
        /// </summary>
        public void OnClose(object sender, ALRATO.NamedEventArgs baseValue)
        {
            button1.Enabled = true;
        }
        private void txtError_TextChanged(object sender, EventArgs e)
        {

        }
        #endregion

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

       
    }
}
