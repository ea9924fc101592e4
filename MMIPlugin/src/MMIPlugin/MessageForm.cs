using System;
using System.Drawing;
using System.Windows.Forms;

namespace MMIPlugin
{
    /// <summary>
    /// A small modal window that shows what is going on (e.g. "downloading") until the caller
    /// closes it.
    /// </summary>
    public class MessageForm : Form
    {
        public MessageForm(string message)
        {
            Label label = new Label();
            label.Text = message;
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(label);
            this.Text = message;
            this.ClientSize = new Size(240, 60);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
        }
    }
}
