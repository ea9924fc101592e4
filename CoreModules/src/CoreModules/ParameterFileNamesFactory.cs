using System;
using Renrenia;

namespace CoreModules
{
	/// <summary>
	/// The ParameterFileNamesFactory object fetches a parameter file names object, which holds the current parameter file.
	/// </summary>
	public class ParameterFileNamesFactory : IFactory
	{
		private ParameterFileNames m_FileNameXml = null;
		
		/// <summary>
		/// Returns the parameter file names object, created on first use.
		/// </summary>
		/// <param name="args"> No arguments needed. </param>
		public object GetObject(object[] args)
		{
			// Lazily creates one shared instance. The lock keeps concurrent first calls from
			// creating two.
			lock(this) {
				if(m_FileNameXml == null) {
					m_FileNameXml = new ParameterFileNames();
				}
				
				return m_FileNameXml;
			}
		}
		
		/// <summary>
		/// The name of this factory.
		/// </summary>
		public String Name
		{
			get { return "ParameterFileNames"; }
		}
	}
}
