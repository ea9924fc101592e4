using System;
using System.IO;


namespace CoreModules
{
	public class Logwriting
	{
		private string logFilePath = @"C:\T4C\Logs.txt";
		
		public void writeLog(string textToWrite)
		{
			try {
				// Create the log file if it doesn't exist.
				if (!File.Exists(logFilePath))
					File.Create(logFilePath).Dispose();
				
				// Write the log to the log file.
				using (StreamWriter sw = new StreamWriter(logFilePath, true)) {
					// Any failure is swallowed, and that entry is lost.
					if (sw.BaseStream != null)
						sw.WriteLine("\n" + DateTime.Now + " : " + textToWrite);
				}
			} catch(Exception) {}
		}
	}
}
