namespace MMIPlugin
{
    partial class ConfigureNetwork
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureNetwork));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.Options_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.ConectUsing_label = new System.Windows.Forms.Label();
            this.ConectUsing_comboBox = new System.Windows.Forms.ComboBox();
            this.Name_label = new System.Windows.Forms.Label();
            this.Name_TextBox = new System.Windows.Forms.TextBox();
            this.OK_button = new System.Windows.Forms.Button();
            this.Cancel_button = new System.Windows.Forms.Button();
            this.linklbl_AdvSettings = new System.Windows.Forms.LinkLabel();
            this.lLbl_TCPIP = new System.Windows.Forms.LinkLabel();
            this.Port_numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.label_Port1 = new System.Windows.Forms.Label();
            this.Server_label1 = new System.Windows.Forms.Label();
            this.server_comboBox1 = new System.Windows.Forms.ComboBox();
            this.gbox_tcpIp = new System.Windows.Forms.GroupBox();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Port_numericUpDown1)).BeginInit();
            this.gbox_tcpIp.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.Options_tableLayoutPanel);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // Options_tableLayoutPanel
            // 
            resources.ApplyResources(this.Options_tableLayoutPanel, "Options_tableLayoutPanel");
            this.Options_tableLayoutPanel.Name = "Options_tableLayoutPanel";
            // 
            // ConectUsing_label
            // 
            resources.ApplyResources(this.ConectUsing_label, "ConectUsing_label");
            this.ConectUsing_label.Name = "ConectUsing_label";
            // 
            // ConectUsing_comboBox
            // 
            this.ConectUsing_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ConectUsing_comboBox.FormattingEnabled = true;
            resources.ApplyResources(this.ConectUsing_comboBox, "ConectUsing_comboBox");
            this.ConectUsing_comboBox.Name = "ConectUsing_comboBox";
            this.ConectUsing_comboBox.SelectedIndexChanged += new System.EventHandler(this.ConectUsing_comboBox_SelectedIndexChanged);
            this.ConectUsing_comboBox.DropDown += new System.EventHandler(this.ConectUsing_comboBox_DropDown);
            // 
            // Name_label
            // 
            resources.ApplyResources(this.Name_label, "Name_label");
            this.Name_label.Name = "Name_label";
            // 
            // Name_TextBox
            // 
            resources.ApplyResources(this.Name_TextBox, "Name_TextBox");
            this.Name_TextBox.Name = "Name_TextBox";
            // 
            // OK_button
            // 
            resources.ApplyResources(this.OK_button, "OK_button");
            this.OK_button.Name = "OK_button";
            this.OK_button.UseVisualStyleBackColor = true;
            this.OK_button.Click += new System.EventHandler(this.OK_button_Click);
            // 
            // Cancel_button
            // 
            this.Cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.Cancel_button, "Cancel_button");
            this.Cancel_button.Name = "Cancel_button";
            this.Cancel_button.UseVisualStyleBackColor = true;
            this.Cancel_button.Click += new System.EventHandler(this.Cancel_button_Click);
            // 
            // linklbl_AdvSettings
            // 
            resources.ApplyResources(this.linklbl_AdvSettings, "linklbl_AdvSettings");
            this.linklbl_AdvSettings.LinkColor = System.Drawing.Color.DodgerBlue;
            this.linklbl_AdvSettings.Name = "linklbl_AdvSettings";
            this.linklbl_AdvSettings.TabStop = true;
            this.linklbl_AdvSettings.VisitedLinkColor = System.Drawing.Color.DodgerBlue;
            this.linklbl_AdvSettings.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linklbl_AdvSettings_LinkClicked);
            // 
            // lLbl_TCPIP
            // 
            resources.ApplyResources(this.lLbl_TCPIP, "lLbl_TCPIP");
            this.lLbl_TCPIP.LinkColor = System.Drawing.Color.DodgerBlue;
            this.lLbl_TCPIP.Name = "lLbl_TCPIP";
            this.lLbl_TCPIP.TabStop = true;
            this.lLbl_TCPIP.VisitedLinkColor = System.Drawing.Color.DodgerBlue;
            this.lLbl_TCPIP.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lLbl_TCPIP_LinkClicked);
            // 
            // Port_numericUpDown1
            // 
            resources.ApplyResources(this.Port_numericUpDown1, "Port_numericUpDown1");
            this.Port_numericUpDown1.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.Port_numericUpDown1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.Port_numericUpDown1.Name = "Port_numericUpDown1";
            this.Port_numericUpDown1.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label_Port1
            // 
            resources.ApplyResources(this.label_Port1, "label_Port1");
            this.label_Port1.Name = "label_Port1";
            // 
            // Server_label1
            // 
            resources.ApplyResources(this.Server_label1, "Server_label1");
            this.Server_label1.Name = "Server_label1";
            // 
            // server_comboBox1
            // 
            this.server_comboBox1.FormattingEnabled = true;
            resources.ApplyResources(this.server_comboBox1, "server_comboBox1");
            this.server_comboBox1.Name = "server_comboBox1";
            this.server_comboBox1.SelectedIndexChanged += new System.EventHandler(this.server_comboBox1_SelectedIndexChanged);
            this.server_comboBox1.TextChanged += new System.EventHandler(this.server_comboBox1_TextChanged);
            // 
            // gbox_tcpIp
            // 
            this.gbox_tcpIp.BackColor = System.Drawing.SystemColors.Window;
            this.gbox_tcpIp.Controls.Add(this.Port_numericUpDown1);
            this.gbox_tcpIp.Controls.Add(this.Server_label1);
            this.gbox_tcpIp.Controls.Add(this.server_comboBox1);
            this.gbox_tcpIp.Controls.Add(this.label_Port1);
            resources.ApplyResources(this.gbox_tcpIp, "gbox_tcpIp");
            this.gbox_tcpIp.Name = "gbox_tcpIp";
            this.gbox_tcpIp.TabStop = false;
            this.gbox_tcpIp.Enter += new System.EventHandler(this.gbox_tcpIp_Enter);
            // 
            // ConfigureNetwork
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.Cancel_button;
            this.Controls.Add(this.gbox_tcpIp);
            this.Controls.Add(this.lLbl_TCPIP);
            this.Controls.Add(this.linklbl_AdvSettings);
            this.Controls.Add(this.OK_button);
            this.Controls.Add(this.Cancel_button);
            this.Controls.Add(this.tabControl1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigureNetwork";
            this.ShowInTaskbar = false;
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Port_numericUpDown1)).EndInit();
            this.gbox_tcpIp.ResumeLayout(false);
            this.gbox_tcpIp.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TableLayoutPanel Options_tableLayoutPanel;
        private System.Windows.Forms.Button OK_button;
        private System.Windows.Forms.Button Cancel_button;
        private System.Windows.Forms.ComboBox ConectUsing_comboBox;
        private System.Windows.Forms.Label ConectUsing_label;
        private System.Windows.Forms.Label Name_label;
        private System.Windows.Forms.TextBox Name_TextBox;
        private System.Windows.Forms.LinkLabel linklbl_AdvSettings;
        private System.Windows.Forms.LinkLabel lLbl_TCPIP;
        private System.Windows.Forms.NumericUpDown Port_numericUpDown1;
        private System.Windows.Forms.Label label_Port1;
        private System.Windows.Forms.Label Server_label1;
        private System.Windows.Forms.ComboBox server_comboBox1;
        private System.Windows.Forms.GroupBox gbox_tcpIp;
    }
}
