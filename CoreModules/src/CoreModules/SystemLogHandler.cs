using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using ALRATO;
using Renrenia;

namespace CoreModules
{
	public class SystemLogHandler : EventModule
	{
		private const string XmlFileHeader = 
			@"<?xml version='1.0' encoding='utf-8' ?>" +
			@"<!DOCTYPE Log [" +
			@"<!ELEMENT Entry ANY><!ELEMENT Entry EMPTY><!ATTLIST Entry Time CDATA #REQUIRED Module CDATA #REQUIRED Type CDATA #REQUIRED Text CDATA #REQUIRED>" +
			@"<!ELEMENT Exception ANY><!ELEMENT Exception EMPTY><!ATTLIST Exception Message CDATA #IMPLIED StackTrace CDATA #IMPLIED Source CDATA #IMPLIED>" +
			@"]>" +
			@"<Log/>";

		/// <summary>
		/// Garbage collector timer resource.
		/// </summary>
		private TimerCallback  m_GcHandler;
		private Timer          m_GcTimer;
		
		private XmlDocument    m_Document;
		
		// Store file names in members to be accessable on termination (in log files).
		private string m_xmlFileName;
		private string m_WorkingFolder;
		
		/// <summary>
		/// Initializes a new instance of the LogHandler module.
		/// </summary>
		public SystemLogHandler()
			: base(1000, 1000, true)
		{
		}
		
		/// <summary>
		/// Initialize module objects (timer).
		/// </summary>
		protected override void InitInstance()
		{
			// Runs on the worker thread. The GC timer is created disabled (-1) and is only enabled
			// in Start.
			Subscribe("Log", "All", new NamedEventHandler (this.OnLogHandler));
			
			// Through the wrapper, each tick is queued and the collection runs on the module
			// thread.
			m_GcHandler = WrapTimer(new TimerCallback(this.OnGcHandler));
			m_GcTimer = new Timer(m_GcHandler, null, -1, -1);
		}
		
		/// <summary>
		/// Close the current file that are written to, if any (default close handlers).
		/// </summary>
		protected override void ExitInstance()
		{
			// Save logg to be sure we terminated.
			OnLogHandler(this, new NamedEventArgs("Type", "Info", "Error", "Module terminated.", "Module", m_ModuleName));
			
			// Written before this point, so the termination entry lands in the current file.
			m_Document = null;
			base.ExitInstance();
		}
		
		/// <summary>
		/// Starts Log and attaches to tool.
		/// </summary>
		protected override void Start()
		{
			// Start runs on the caller's thread and needs m_GcTimer from InitInstance, so wait on
			// Ready before calling it. These entries are written before base.Start releases the
			// loop.
			OnLogHandler(this, new NamedEventArgs("Type", "Info", "Error", "Module started.", "Module", m_ModuleName));
			
			try {
				OnLogHandler(this, new NamedEventArgs("Type", "Info", "Error", string.Format("User: {0} PC: {1} OS Version: {2}", Environment.UserName, Environment.MachineName, Environment.OSVersion), "Module", m_ModuleName));
			} catch (Exception ex) {
				Log("Exception", "Un-expected exception!", ex);
			}

			// First collection after 15 s, then every 15 s (15 * 1000 ms).
			m_GcTimer.Change(15 * 1000, 15 * 1000);
			
			base.Start();
		}
		
		/// <summary>
		/// Called when log handler is requested.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="baseValue"></param>
		private void OnLogHandler(object sender, NamedEventArgs baseValue)
		{
			object NothingT = null;
			// A null document means a new file. The first entry after start, or after
			// ExitInstance, begins a fresh file.
			if (m_Document == null) {
				// Create a new file to log to.
				DateTime dt  = System.DateTime.Now;
				string dtStr = dt.ToString();
				// ':' and '/' are not allowed in file names. For example, "10:15:00" becomes
				// "10_15_00".
				dtStr        = dtStr.Replace(':', '_');
				dtStr        = dtStr.Replace('/', '_');
				
				// Set the logging file path.
				// This will be a system special folder under Microsoft Windows 201X, which
				// will end up like this for Windows Vista: C:\ProgramData\Tool4Cool\SystemLog
				string tool4CoolSystemLogFolder       = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tool4Cool");
				tool4CoolSystemLogFolder              = Path.Combine(tool4CoolSystemLogFolder, "SystemLog");
				
				try {
					// Read new file name from system configuration.
					SystemConfiguration scop    = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
                    // {0} is the working folder and {1} the timestamp text.
                    string defaultFileName      = scop.GetElement(m_ModuleName, "FileName", "{0}\\Log {1}.xml");
					
					// Open an instance to the working folder.
					m_WorkingFolder = Path.Combine(tool4CoolSystemLogFolder, scop.GetElement(m_ModuleName, "WorkingFolder", tool4CoolSystemLogFolder));
					m_xmlFileName   = string.Format(defaultFileName, m_WorkingFolder, dtStr);
				} catch (Exception ex) {
					// Fall back to the default system log folder.
					m_WorkingFolder = tool4CoolSystemLogFolder;
					m_xmlFileName = string.Format("{0}\\Log {1}.xml", m_WorkingFolder, dtStr);

					Log("Error", "Could not read system configuration.", ex);
				}
				
				try {
					// Create the folder if it doesn't already exists.
					Directory.CreateDirectory(m_WorkingFolder);
					
					m_Document = new XmlDocument();
					m_Document.LoadXml(XmlFileHeader);
				} catch (Exception ex) {
					Log("Error", "Initializing of System Log failed.", ex);
					
					// Disable log handling upon file failure.
					m_Document = null;
					// Drops the log subscription so failing entries stop arriving. m_Document
					// stays null, so a direct call retries the setup.
					UnSubscribeAll();
				}
			}
			
			if (m_Document != null) {
				try {
					string type   = baseValue.Value("Type", "");
					string error  = baseValue.Value("Error", "");
					string module = baseValue.Value("Module", "");
					
					Exception ex;
					ex = (baseValue.Value("Exception", NothingT) as Exception);
					
					XmlElement LogEntry = m_Document.CreateElement("Entry");
					XmlElement exception;
					
					LogEntry.SetAttribute("Time", DateTime.Now.ToString());
					LogEntry.SetAttribute("Type", type);
					LogEntry.SetAttribute("Text", error);
					LogEntry.SetAttribute("Module", module);
					
					XmlElement exEntry = LogEntry;
					// Each inner exception is nested inside the entry of the exception that wraps
					// it.
					while(ex != null) {
						exception = m_Document.CreateElement("Entry");
						
						if (!string.IsNullOrEmpty(ex.Message)) {
							exception.SetAttribute("Exception", ex.Message);
						}
						if (!string.IsNullOrEmpty(ex.Source)) {
							exception.SetAttribute("Source", ex.Source);
						}
						if (!string.IsNullOrEmpty(ex.StackTrace)) {
							exception.SetAttribute("StackTrace", ex.StackTrace);
						}
						exEntry.AppendChild(exception);
						
						ex = ex.InnerException;
						
						exEntry = exception;
					}
					m_Document.DocumentElement.AppendChild(LogEntry);
					
					// The whole document is rewritten on every entry, so each save grows with the
					// log.
					m_Document.Save(m_xmlFileName);
					
					// Any failure while writing is swallowed, and that entry is lost.
					Event("log", "updated").Raise(this, null);
				} catch {}
			}
		}

		private void OnTerminate(object sender, NamedEventArgs baseValue)
		{
			Thread.Sleep(1000);
			Stop();
		}
		
		private void OnGcHandler(object state)
		{
			GC.Collect();
		}
	}
}
