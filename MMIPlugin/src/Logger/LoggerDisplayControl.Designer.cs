namespace Logger
{
    partial class LoggerDisplayControl
    {
        // Required designer variable.
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser logger_webBrowser;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;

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
            this.logger_webBrowser = new System.Windows.Forms.WebBrowser();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // logger_webBrowser
            // 
            this.logger_webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logger_webBrowser.Location = new System.Drawing.Point(0, 0);
            this.logger_webBrowser.Margin = new System.Windows.Forms.Padding(0);
            this.logger_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.logger_webBrowser.Name = "logger_webBrowser";
            this.logger_webBrowser.Size = new System.Drawing.Size(465, 371);
            this.logger_webBrowser.TabIndex = 1;
            //
            // saveFileDialog1
            //
            this.saveFileDialog1.Filter = "Log File  (*.htm)|*.htm";
            this.saveFileDialog1.SupportMultiDottedExtensions = true; 
            // 
            // LoggerDisplayControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.logger_webBrowser);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "LoggerDisplayControl";
            this.Size = new System.Drawing.Size(465, 371);
            this.VisibleChanged += new System.EventHandler(this.LoggerDisplayControl_VisibleChanged);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
