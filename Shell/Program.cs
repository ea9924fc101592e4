using System;
using System.Threading;
using System.Windows.Forms;
using ALRATO;
using Renrenia;

namespace Shell
{
    /// <summary>
    /// Starts the modules listed in the "moduleloader" section of App.config, shows the main
    /// window once they are loaded and stops the modules when it closes.
    /// </summary>
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            ModuleLoader loader = Load(new ModuleLoader());
            Application.Run(new MainForm());
            loader.Stop();
            ModuleList.Stop();
        }

        /// <summary>
        /// Starts the loader and returns once it has raised "ModuleLoader","Finished", so the
        /// pages find the factories registered.
        /// </summary>
        public static ModuleLoader Load(ModuleLoader loader)
        {
            ManualResetEvent finished = new ManualResetEvent(false);
            EventHandler done = delegate(object sender, EventArgs e) { if (sender == loader) finished.Set(); };
            IEvent loaded = EventBus.GetObject("ModuleLoader").Event("Finished");
            loaded.Add(done);
            loader.Start();
            finished.WaitOne();
            loaded.Remove(done);
            return loader;
        }
    }
}
