/*
 * Declares the members a protocol implementation exposes: its name, settings and options, a node
 * range, refresh rates, identification lookups by slave address, and opening, closing and block
 * reads and writes of registers and files.
 */
using System;
using System.Collections.Specialized;

using System.Collections.Generic;

namespace CoreModules
{
	public interface IProtocol
	{
		string ProtocolName { get; }
		StringDictionary Settings { get; }

		int FirstNode { get; }
		int LastNode { get; }

		bool RefreshNetwork { get; }
		int RefreshRate { get; }
		int ConnectionRefreshRate { get; }

		Dictionary<string, Object[]> Options { get; }

		void SetSetting(string name, string value);

		StringDictionary GetTypeIdentification(int slaveAddr);
		StringDictionary GetUnitIdentification(int slaveAddr);

		void Open();
		bool IsOpen();
		void Close();
		/// <summary>
		/// Register data travels as a byte array together with a separate reference count.
		/// </summary>
		void WriteMultipleRegisters(int slaveAddr, int startRef, byte[] regArr, int refCnt);
		byte[] ReadMultipleRegisters(int slaveAddr, int startRef, int refCnt);
		void WriteFile(int slaveAddr, int referenceType, int fileNumber, int startRef, byte[] regArr, int refCnt);
		byte[] ReadFile(int slaveAddr, int referenceType, int fileNumber, int startRef, int refCnt);
	}
}
