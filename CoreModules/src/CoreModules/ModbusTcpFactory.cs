using System;
using Renrenia;

namespace CoreModules
{
	public class ModbusTcpFactory
		:
	IFactory
	{
		public object GetObject(object[] args)
		{
			if (args.Length > 0)
			{
				string ipAddress = args[0] as string;
				if (!string.IsNullOrEmpty(ipAddress))
				{
					// Accepts "host", "host port" or "host port unit", separated by spaces. Port
					// defaults to 502 and unit to 1. Other counts return null, and a non-numeric
					// port or unit throws.
					string[] elements = ipAddress.Split(' ');
					switch (elements.Length)
					{
						case 1: return new ModbusTcp(ipAddress, 502, 1);
						case 2: return new ModbusTcp(elements[0], int.Parse(elements[1]), 1);
						case 3: return new ModbusTcp(elements[0], int.Parse(elements[1]), int.Parse(elements[2]));
					}
				}
			}
			return null;
		}

		public string Name
		{
			get { return "Modbus/TCP"; }
		}
	}
}
