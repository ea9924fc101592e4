namespace MMIPlugin {
    using System;
    
    public partial class ConnectNetwork {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage ConnectTo_tabPage;
        private System.Windows.Forms.ComboBox ConectUsing_comboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label Protocol_label;
        private System.Windows.Forms.ComboBox Protocol_comboBox;
        private System.Windows.Forms.Button Cancel_button;
        private System.Windows.Forms.Button OK_button;
        private System.Windows.Forms.Button Configure_button;
        private System.Windows.Forms.ComboBox server_comboBox;
        private System.Windows.Forms.Label Server_label;
        private System.Windows.Forms.NumericUpDown Port_numericUpDown;
        private System.Windows.Forms.Label label_Port;
        private System.Windows.Forms.Label Description_label;
        private System.Windows.Forms.TextBox Description_textBox;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectNetwork));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.ConnectTo_tabPage = new System.Windows.Forms.TabPage();
            this.Description_label = new System.Windows.Forms.Label();
            this.Description_textBox = new System.Windows.Forms.TextBox();
            this.Port_numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label_Port = new System.Windows.Forms.Label();
            this.Server_label = new System.Windows.Forms.Label();
            this.server_comboBox = new System.Windows.Forms.ComboBox();
            this.Configure_button = new System.Windows.Forms.Button();
            this.Protocol_label = new System.Windows.Forms.Label();
            this.Protocol_comboBox = new System.Windows.Forms.ComboBox();
            this.ConectUsing_comboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.Cancel_button = new System.Windows.Forms.Button();
            this.OK_button = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.ConnectTo_tabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Port_numericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.ConnectTo_tabPage);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // ConnectTo_tabPage
            // 
            this.ConnectTo_tabPage.Controls.Add(this.Description_label);
            this.ConnectTo_tabPage.Controls.Add(this.Description_textBox);
            this.ConnectTo_tabPage.Controls.Add(this.Port_numericUpDown);
            this.ConnectTo_tabPage.Controls.Add(this.label_Port);
            this.ConnectTo_tabPage.Controls.Add(this.Server_label);
            this.ConnectTo_tabPage.Controls.Add(this.server_comboBox);
            this.ConnectTo_tabPage.Controls.Add(this.Configure_button);
            this.ConnectTo_tabPage.Controls.Add(this.Protocol_label);
            this.ConnectTo_tabPage.Controls.Add(this.Protocol_comboBox);
            this.ConnectTo_tabPage.Controls.Add(this.ConectUsing_comboBox);
            this.ConnectTo_tabPage.Controls.Add(this.label1);
            resources.ApplyResources(this.ConnectTo_tabPage, "ConnectTo_tabPage");
            this.ConnectTo_tabPage.Name = "ConnectTo_tabPage";
            this.ConnectTo_tabPage.UseVisualStyleBackColor = true;
            // 
            // Description_label
            // 
            resources.ApplyResources(this.Description_label, "Description_label");
            this.Description_label.Name = "Description_label";
            // 
            // Description_textBox
            // 
            resources.ApplyResources(this.Description_textBox, "Description_textBox");
            this.Description_textBox.Name = "Description_textBox";
            // 
            // Port_numericUpDown
            // 
            resources.ApplyResources(this.Port_numericUpDown, "Port_numericUpDown");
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
            this.Port_numericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label_Port
            // 
            resources.ApplyResources(this.label_Port, "label_Port");
            this.label_Port.Name = "label_Port";
            // 
            // Server_label
            // 
            resources.ApplyResources(this.Server_label, "Server_label");
            this.Server_label.Name = "Server_label";
            // 
            // server_comboBox
            // 
            this.server_comboBox.FormattingEnabled = true;
            resources.ApplyResources(this.server_comboBox, "server_comboBox");
            this.server_comboBox.Name = "server_comboBox";
            this.server_comboBox.SelectedIndexChanged += new System.EventHandler(this.server_comboBox_SelectedIndexChanged);
            this.server_comboBox.TextChanged += new System.EventHandler(this.server_comboBox_TextChanged);
            // 
            // Configure_button
            // 
            resources.ApplyResources(this.Configure_button, "Configure_button");
            this.Configure_button.Name = "Configure_button";
            this.Configure_button.UseVisualStyleBackColor = true;
            this.Configure_button.Click += new System.EventHandler(this.Configure_button_Click);
            // 
            // Protocol_label
            // 
            resources.ApplyResources(this.Protocol_label, "Protocol_label");
            this.Protocol_label.Name = "Protocol_label";
            // 
            // Protocol_comboBox
            // 
            this.Protocol_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.Protocol_comboBox, "Protocol_comboBox");
            this.Protocol_comboBox.FormattingEnabled = true;
            this.Protocol_comboBox.Name = "Protocol_comboBox";
            this.Protocol_comboBox.Sorted = true;
            this.Protocol_comboBox.SelectedIndexChanged += new System.EventHandler(this.Protocol_comboBox_SelectedIndexChanged);
            // 
            // ConectUsing_comboBox
            // 
            this.ConectUsing_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ConectUsing_comboBox.FormattingEnabled = true;
            resources.ApplyResources(this.ConectUsing_comboBox, "ConectUsing_comboBox");
            this.ConectUsing_comboBox.Name = "ConectUsing_comboBox";
            this.ConectUsing_comboBox.SelectedIndexChanged += new System.EventHandler(this.ConectUsing_comboBox_SelectedIndexChanged);
            this.ConectUsing_comboBox.DropDownClosed += new System.EventHandler(this.ConectUsing_comboBox_DropDownClosed);
            this.ConectUsing_comboBox.DropDown += new System.EventHandler(this.ConectUsing_comboBox_DropDown);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // Cancel_button
            // 
            this.Cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.Cancel_button, "Cancel_button");
            this.Cancel_button.Name = "Cancel_button";
            this.Cancel_button.UseVisualStyleBackColor = true;
            // 
            // OK_button
            // 
            resources.ApplyResources(this.OK_button, "OK_button");
            this.OK_button.Name = "OK_button";
            this.OK_button.UseVisualStyleBackColor = true;
            this.OK_button.Click += new System.EventHandler(this.OK_button_Click);
            // 
            // ConnectNetwork
            // 
            this.AcceptButton = this.OK_button;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.Cancel_button;
            this.Controls.Add(this.OK_button);
            this.Controls.Add(this.Cancel_button);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectNetwork";
            this.ShowInTaskbar = false;
            this.tabControl1.ResumeLayout(false);
            this.ConnectTo_tabPage.ResumeLayout(false);
            this.ConnectTo_tabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Port_numericUpDown)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
