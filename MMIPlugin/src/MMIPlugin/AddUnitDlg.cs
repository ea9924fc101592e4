using System;
using System.Drawing;
using System.Windows.Forms;
using ALRATO;

namespace MMIPlugin
{
    /// <summary>
    /// Adds a unit to a network: the network handler looks for a unit at the address entered
    /// ("Network.&lt;name&gt;", "RefreshAddress") and announces it when one answers.
    /// </summary>
    public class AddUnitDlg : Form
    {
        private string m_network;
        private NumericUpDown m_address = new NumericUpDown();

        public AddUnitDlg(string network)
        {
            m_network = network;
            Label label = new Label();
            label.Text = "Unit address";
            label.Location = new Point(12, 15);
            label.AutoSize = true;
            m_address.Location = new Point(110, 12);
            m_address.Minimum = 1;
            m_address.Maximum = 247;
            Button ok = new Button();
            ok.Text = "OK";
            ok.Location = new Point(30, 50);
            ok.DialogResult = DialogResult.OK;
            ok.Click += new EventHandler(ok_Click);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.Location = new Point(120, 50);
            cancel.DialogResult = DialogResult.Cancel;
            this.Controls.AddRange(new Control[] { label, m_address, ok, cancel });
            this.AcceptButton = ok;
            this.CancelButton = cancel;
            this.Text = network;
            this.ClientSize = new Size(240, 90);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            NamedEventArgs args = new NamedEventArgs("Address", (int)m_address.Value);
            EventBus.GetObject(string.Format("Network.{0}", m_network)).Event("RefreshAddress").Raise(this, args);
        }
    }
}
