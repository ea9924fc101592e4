namespace Logger
{
    partial class LoggerControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.UnitLog = new Logger.LoggerDisplayControl();
            this.loggerSetupPage = new Logger.LoggerSetupPageControl();
            this.SuspendLayout();
            // 
            // UnitLog
            // 
            this.UnitLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UnitLog.Location = new System.Drawing.Point(0, 0);
            this.UnitLog.Margin = new System.Windows.Forms.Padding(0);
            this.UnitLog.Name = "UnitLog";
            this.UnitLog.Size = new System.Drawing.Size(531, 422);
            this.UnitLog.TabIndex = 0;
            this.UnitLog.Visible = false;
            // 
            // loggerSetupPage
            // 
            this.loggerSetupPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.loggerSetupPage.Location = new System.Drawing.Point(0, 0);
            this.loggerSetupPage.Margin = new System.Windows.Forms.Padding(0);
            this.loggerSetupPage.Name = "loggerSetupPage";
            this.loggerSetupPage.Size = new System.Drawing.Size(531, 422);
            this.loggerSetupPage.TabIndex = 1;
            // 
            // LoggerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.loggerSetupPage);
            this.Controls.Add(this.UnitLog);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "LoggerControl";
            this.Size = new System.Drawing.Size(531, 422);
            this.ResumeLayout(false);

        }

        #endregion

        private LoggerDisplayControl UnitLog;
        private LoggerSetupPageControl loggerSetupPage;
    }
}
