/*
 * Shows the status of a copy operation as a colored, captioned label in a small fixed dialog, and
 * keeps that label current from named events. On load it paints the status given through Status,
 * then subscribes to Status.Show and Status.Close under CopyApplication. Show events repaint the
 * label with their Status value, and Close events shut the dialog. Any painted status other than 0
 * is treated as final: the dialog waits three seconds, closes itself and unsubscribes. Status must
 * be set before the form loads, because it is only read in the Load handler and by later Show
 * events.
 */
namespace MMIPlugin
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Threading;
    
    using Renrenia;
	using Tools;

    public class CopyApplicationDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblStatus;
        /// <summary>
        /// Status code to paint; written by the Status setter before load and by each Status.Show
        /// event.
        /// </summary>
        private int m_Result;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Event module this dialog uses to subscribe, unsubscribe and log; one per dialog
        /// instance.
        /// </summary>
        Renrenia.EventModule Syncronized = new Renrenia.EventModule("CopyApplicationDlg");
        public CopyApplicationDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only; setting it after the form has loaded does not repaint the label.
        /// </summary>
        public int Status
        {
            set 
            {
                m_Result = value;
            }
        }


        /// <summary>
        /// Maps a code to color and localized text: 0 yellow in progress, 1 red failed, 2 green
        /// succeeded, 3 gray disconnected. Any other code leaves the label as it was but is still
        /// treated as final below.
        /// </summary>
        public void GetStatusColor(int status)
        {
            switch (status)
            {
                //In Progress
                case 0:
                    {
                        this.lblStatus.BackColor = Color.Yellow;
                        lblStatus.Text = MMIPlugin.Resources.MMIPlug_in.CA_Status_InProgress;
                        break;
                    }
                //Failed
                case 1:
                    {
                        this.lblStatus.BackColor = Color.Red;
                        lblStatus.Text = MMIPlugin.Resources.MMIPlug_in.CA_Status_Failed;
                        break;
                    }
                //Succeeded
                case 2:
                    {
                        this.lblStatus.BackColor = Color.Green;
                        lblStatus.Text = MMIPlugin.Resources.MMIPlug_in.CA_Status_Succeeded;
                        break;
                    }
                //Disconnected
                case 3:
                    {
                        this.lblStatus.BackColor = Color.Gray;
                        lblStatus.Text = MMIPlugin.Resources.MMIPlug_in.CA_Status_Disconnected;
                        break;
                    }
            }
            // Forces an immediate repaint so the new color is visible before the thread sleeps
            // below.
            lblStatus.Refresh();
            //wait for dialog box to disappear and self 
            if (status != 0)
            {
                // Blocks the calling thread for three seconds so the final state stays on screen,
                // then closes the dialog and unsubscribes its event module.
                Thread.Sleep(3000);
                this.Close();
                Syncronized.UnSubscribe();
            }
            
            
        }

        private void CopyApplicationDlg_Load(object sender, System.EventArgs e)
        {
            
            this.Text = MMIPlugin.Resources.MMIPlug_in.CA_StatusHeader;
            
            // Paints the status set through Status before any event has arrived.
            GetStatusColor(m_Result);
            Syncronized.Subscribe("CopyApplication", "Status.Show", new ALRATO.NamedEventHandler(OnShowStatus));
            //wait for dialog box to disappear and self destruct
            Syncronized.Subscribe("CopyApplication", "Status.Close", new ALRATO.NamedEventHandler(OnCloseStatus)); 
        }

        private void OnShowStatus(object sender, ALRATO.NamedEventArgs baseValue)
        {
            try
            {
               // Takes the event's Status entry, with 0 passed as the second argument, and
               // repaints. Errors are logged rather than passed back to the code that raised the
               // event.
               m_Result = baseValue.Value("Status",0);
               GetStatusColor(m_Result);
            }
            catch (Exception er)
            {
                Syncronized.Log("Exception", "Showing status of Copy Application failed", er);
            }
        }
        private void OnCloseStatus(object sender, ALRATO.NamedEventArgs baseValue)
        {
            // Closes without painting a final status, then unsubscribes so no further events reach
            // this dialog.
            Close();
            Syncronized.UnSubscribe();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
 
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CopyApplicationDlg));
            this.lblStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.BackColor = System.Drawing.Color.FromArgb(255, 255, 128);
            this.lblStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblStatus.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lblStatus.Location = new System.Drawing.Point(53, 28);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(163, 32);
            this.lblStatus.TabIndex = 0;
            this.lblStatus.Text = "In Progress...";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // CopyApplicationDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(268, 88);
            this.ControlBox = false;
            this.Controls.Add(this.lblStatus);
            this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CopyApplicationDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy Application Status";
            this.Load += new System.EventHandler(this.CopyApplicationDlg_Load);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
