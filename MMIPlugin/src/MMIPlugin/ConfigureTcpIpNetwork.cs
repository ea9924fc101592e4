/*
 * A Windows Forms dialog that asks for a host and a port for a TCP/IP socket connection. The
 * constructor builds all controls, and the OK and Cancel buttons close the dialog with their own
 * result when it is shown modally.
 */
#region

using System;
using System.Windows.Forms;

#pragma warning disable 1591

#endregion

namespace MMIPlugin
{
    public class ConfigureTcpIpNetwork : Form
    {
        #region Private Fields

        private System.ComponentModel.IContainer components;
        private TabControl tabControl_TCPIP;
        private TabPage tbtcpip;
        /// <summary>
        /// Limited to 1–65535 with a starting value of 1, and created disabled along with its
        /// label, so the port cannot be edited until code enables it.
        /// </summary>
        private NumericUpDown Port_numericUpDown;
        private Label label_Port;
        private Label Server_label;
        private ComboBox server_comboBox;
        /// <summary>
        /// Because DialogResult is set, clicking OK or Cancel closes a modal dialog and ShowDialog
        /// returns that value, with no click handler needed.
        /// </summary>
        private Button OK_button;
        private Button Cancel_button;

        #endregion Private Fields

        #region Protected Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it can be null here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl_TCPIP = new System.Windows.Forms.TabControl();
            this.tbtcpip = new System.Windows.Forms.TabPage();
            this.Port_numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label_Port = new System.Windows.Forms.Label();
            this.Server_label = new System.Windows.Forms.Label();
            this.server_comboBox = new System.Windows.Forms.ComboBox();
            this.OK_button = new System.Windows.Forms.Button();
            this.Cancel_button = new System.Windows.Forms.Button();
            this.tabControl_TCPIP.SuspendLayout();
            this.tbtcpip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Port_numericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl_TCPIP
            // 
            this.tabControl_TCPIP.Controls.Add(this.tbtcpip);
            this.tabControl_TCPIP.Location = new System.Drawing.Point(15, 12);
            this.tabControl_TCPIP.Name = "tabControl_TCPIP";
            this.tabControl_TCPIP.SelectedIndex = 0;
            this.tabControl_TCPIP.Size = new System.Drawing.Size(228, 137);
            this.tabControl_TCPIP.TabIndex = 18;
            // 
            // tbtcpip
            // 
            this.tbtcpip.Controls.Add(this.Port_numericUpDown);
            this.tbtcpip.Controls.Add(this.label_Port);
            this.tbtcpip.Controls.Add(this.Server_label);
            this.tbtcpip.Controls.Add(this.server_comboBox);
            this.tbtcpip.Location = new System.Drawing.Point(4, 22);
            this.tbtcpip.Name = "tbtcpip";
            this.tbtcpip.Padding = new System.Windows.Forms.Padding(3);
            this.tbtcpip.Size = new System.Drawing.Size(220, 111);
            this.tbtcpip.TabIndex = 0;
            this.tbtcpip.Text = "Connect Network Using TCP/IP (Socket)";
            this.tbtcpip.UseVisualStyleBackColor = true;
            // 
            // Port_numericUpDown
            // 
            this.Port_numericUpDown.Enabled = false;
            this.Port_numericUpDown.Location = new System.Drawing.Point(66, 70);
            this.Port_numericUpDown.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.Port_numericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.Port_numericUpDown.Name = "Port_numericUpDown";
            this.Port_numericUpDown.Size = new System.Drawing.Size(75, 20);
            this.Port_numericUpDown.TabIndex = 21;
            this.Port_numericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.Port_numericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label_Port
            // 
            this.label_Port.AutoSize = true;
            this.label_Port.Enabled = false;
            this.label_Port.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label_Port.Location = new System.Drawing.Point(9, 70);
            this.label_Port.Name = "label_Port";
            this.label_Port.Size = new System.Drawing.Size(29, 13);
            this.label_Port.TabIndex = 20;
            this.label_Port.Text = "Port:";
            // 
            // Server_label
            // 
            this.Server_label.AutoSize = true;
            this.Server_label.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.Server_label.Location = new System.Drawing.Point(9, 34);
            this.Server_label.Name = "Server_label";
            this.Server_label.Size = new System.Drawing.Size(32, 13);
            this.Server_label.TabIndex = 19;
            this.Server_label.Text = "Host:";
            // 
            // server_comboBox
            // 
            this.server_comboBox.FormattingEnabled = true;
            this.server_comboBox.Location = new System.Drawing.Point(66, 31);
            this.server_comboBox.Name = "server_comboBox";
            this.server_comboBox.Size = new System.Drawing.Size(140, 21);
            this.server_comboBox.TabIndex = 18;
            // 
            // OK_button
            // 
            this.OK_button.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OK_button.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.OK_button.Location = new System.Drawing.Point(170, 165);
            this.OK_button.Name = "OK_button";
            this.OK_button.Size = new System.Drawing.Size(75, 23);
            this.OK_button.TabIndex = 20;
            this.OK_button.Text = "&OK";
            this.OK_button.UseVisualStyleBackColor = true;
            // 
            // Cancel_button
            // 
            this.Cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel_button.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.Cancel_button.Location = new System.Drawing.Point(90, 164);
            this.Cancel_button.Name = "Cancel_button";
            this.Cancel_button.Size = new System.Drawing.Size(75, 23);
            this.Cancel_button.TabIndex = 19;
            this.Cancel_button.Text = "&Cancel";
            this.Cancel_button.UseVisualStyleBackColor = true;
            // 
            // ConfigureTcpIpNetwork
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(257, 206);
            this.Controls.Add(this.OK_button);
            this.Controls.Add(this.Cancel_button);
            this.Controls.Add(this.tabControl_TCPIP);
            this.Name = "ConfigureTcpIpNetwork";
            this.Text = "ConfigureTcpIpNetwork";
            this.Load += new System.EventHandler(this.ConfigureTcpIpNetwork_Load);
            this.tabControl_TCPIP.ResumeLayout(false);
            this.tbtcpip.ResumeLayout(false);
            this.tbtcpip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Port_numericUpDown)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion Private Methods

        #region Public Constructors

        public ConfigureTcpIpNetwork()
        {
            // Creates the controls and subscribes the Load handler, so it must run before any
            // control field is used.
            InitializeComponent();
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Runs before the form is first shown and changes nothing.
        /// </summary>
        private void ConfigureTcpIpNetwork_Load(object sender, EventArgs e)
        {
        }

        #endregion Private Methods
    }
}

#pragma warning restore 1591
