namespace MMIPlugin
{
    partial class StatusWindowdlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusWindowdlg));
            this.Export_button = new System.Windows.Forms.Button();
            this.Configuration_comboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.ProductKey_comboBox = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.lblNetwork = new System.Windows.Forms.Label();
            this.lblConfigurationName = new System.Windows.Forms.Label();
            this.lblUnitType = new System.Windows.Forms.Label();
            this.lblUnitID = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.txtUnitID = new System.Windows.Forms.Label();
            this.txtConfig = new System.Windows.Forms.Label();
            this.txtNetwork = new System.Windows.Forms.Label();
            this.txtUnitType = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // Export_button
            // 
            resources.ApplyResources(this.Export_button, "Export_button");
            this.Export_button.Name = "Export_button";
            this.Export_button.UseVisualStyleBackColor = true;
            // 
            // Configuration_comboBox
            // 
            this.Configuration_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.Configuration_comboBox, "Configuration_comboBox");
            this.Configuration_comboBox.FormattingEnabled = true;
            this.Configuration_comboBox.Name = "Configuration_comboBox";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ProductKey_comboBox
            // 
            this.ProductKey_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.ProductKey_comboBox, "ProductKey_comboBox");
            this.ProductKey_comboBox.FormattingEnabled = true;
            this.ProductKey_comboBox.Name = "ProductKey_comboBox";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            this.label7.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // lblNetwork
            // 
            resources.ApplyResources(this.lblNetwork, "lblNetwork");
            this.lblNetwork.Name = "lblNetwork";
            // 
            // lblConfigurationName
            // 
            resources.ApplyResources(this.lblConfigurationName, "lblConfigurationName");
            this.lblConfigurationName.Name = "lblConfigurationName";
            // 
            // lblUnitType
            // 
            resources.ApplyResources(this.lblUnitType, "lblUnitType");
            this.lblUnitType.Name = "lblUnitType";
            // 
            // lblUnitID
            // 
            resources.ApplyResources(this.lblUnitID, "lblUnitID");
            this.lblUnitID.Name = "lblUnitID";
            // 
            // label10
            // 
            this.label10.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.label10.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.label10, "label10");
            this.label10.ForeColor = System.Drawing.Color.Black;
            this.label10.Name = "label10";
            // 
            // txtUnitID
            // 
            this.txtUnitID.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.txtUnitID, "txtUnitID");
            this.txtUnitID.Name = "txtUnitID";
            // 
            // txtConfig
            // 
            this.txtConfig.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.txtConfig, "txtConfig");
            this.txtConfig.Name = "txtConfig";
            // 
            // txtNetwork
            // 
            this.txtNetwork.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.txtNetwork, "txtNetwork");
            this.txtNetwork.Name = "txtNetwork";
            // 
            // txtUnitType
            // 
            this.txtUnitType.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.txtUnitType, "txtUnitType");
            this.txtUnitType.Name = "txtUnitType";
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // StatusWindowdlg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ControlBox = false;
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.txtUnitType);
            this.Controls.Add(this.txtNetwork);
            this.Controls.Add(this.txtConfig);
            this.Controls.Add(this.txtUnitID);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.lblNetwork);
            this.Controls.Add(this.lblConfigurationName);
            this.Controls.Add(this.lblUnitType);
            this.Controls.Add(this.lblUnitID);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StatusWindowdlg";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.StatusWindowdlg_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button Export_button;
        private System.Windows.Forms.ComboBox Configuration_comboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox ProductKey_comboBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label lblNetwork;
        private System.Windows.Forms.Label lblConfigurationName;
        private System.Windows.Forms.Label lblUnitType;
        private System.Windows.Forms.Label lblUnitID;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label txtUnitID;
        private System.Windows.Forms.Label txtConfig;
        private System.Windows.Forms.Label txtNetwork;
        private System.Windows.Forms.Label txtUnitType;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ProgressBar progressBar1;
    }
}
