using System.Windows.Forms;

namespace Shell
{
    /// <summary>
    /// The program's main window.
    /// </summary>
    public class MainForm : Form
    {
        public MainForm()
        {
            Text = "Drive unit configurator";
            ClientSize = new System.Drawing.Size(800, 600);
        }
    }
}
