using System;
using System.Windows.Forms;
using Renrenia;

namespace Shell
{
    /// <summary>
    /// Starts the modules listed in the "moduleloader" section of App.config, shows the main
    /// window and stops the modules when it closes.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            DemzStop loader = new DemzStop();
            loader.Start();
            Application.Run(new MainForm());
            loader.Stop();
            DemZTest.Stop();
        }
    }
}
