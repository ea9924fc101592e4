using System;
using Renrenia;

namespace CoreModules
{
	public class AutoConfigurationFactory: IFactory
	{
		private AutoConfigurations m_AutoConfiguration = null;
		
		public object GetObject(object[] args)
		{
			// One shared instance, created on first call. The lock prevents two instances being
			// created.
			lock(this) {
				if(m_AutoConfiguration == null) {
					m_AutoConfiguration = new AutoConfigurations();
				}
				
				return m_AutoConfiguration;
			}
		}
		
		public String Name
		{
			get { return "AutoConfigurations"; }
		}
	}
}
