using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace CoreModules
{
	/// <summary>
	/// Lists the serial ports named under the SERIALCOMM device map, read through the managed
	/// registry API and through raw advapi32 calls.
	/// </summary>
	public class SerialPorts
	{
		private const uint HKEY_LOCAL_MACHINE = 0x80000002;
		private const uint ERROR_SUCCESS = 0x0;
		private const String SERIALCOMM = "HARDWARE\\DEVICEMAP\\SERIALCOMM";
		
		/// <summary>
		/// Registry access rights to use in calling registry APIs.
		/// </summary>
		private enum RegistryRights
		{
			ReadKey = 0x20019,
			WriteKey = 0x20006,
		}

		private enum REGTYPE
		{
			REG_NONE = 0, //No value type
			REG_SZ = 1, //Unicode nul terminated string
			REG_EXPAND_SZ = 2, //Unicode nul terminated string w/  environment var
			REG_BINARY = 3, //Free form binary
			REG_DWORD = 4, //32-bit number
			REG_DWORD_LITTLE_ENDIAN = 4, //32-bit number (same as REG_DWORD)
			REG_DWORD_BIG_ENDIAN = 5, //32-bit number
			REG_LINK = 6, //Symbolic Link (unicode)
			REG_MULTI_SZ = 7, //Multiple Unicode strings
		}

		private enum SamDesired
		{
			KEY_QUERY_VALUE = 0x0001,
			KEY_SET_VALUE = 0x0002,
			KEY_CREATE_SUB_KEY = 0x0004,
			KEY_ENUMERATE_SUB_KEYS = 0x0008,
			KEY_NOTIFY = 0x0010,
			KEY_CREATE_LINK = 0x0020,
			KEY_WOW64_32KEY = 0x0200,
			KEY_WOW64_64KEY = 0x0100,
			KEY_WOW64_RES = 0x0300,
		}

		[DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode, SetLastError = false)]
		private static extern int RegOpenKeyEx(UIntPtr hKey, String subKey, uint options, int sam, out UIntPtr phkResult);

		[DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int RegQueryValueEx(UIntPtr hKey, String lpValueName, int lpReserved, out uint lpType, StringBuilder lpData, ref uint lpcbData);

		[DllImport("advapi32")]
		private static extern int RegCloseKey(UIntPtr hKey);

		private static UIntPtr OpenKey()
		{
			UIntPtr HKey;
			// The options argument is zero and the read access mask goes in the sam
			// argument; returns UIntPtr.Zero on any failure so callers test a single value.
			if (RegOpenKeyEx((UIntPtr)HKEY_LOCAL_MACHINE, SERIALCOMM, 0, (int)RegistryRights.ReadKey, out HKey) != ERROR_SUCCESS)
			{
				return UIntPtr.Zero;
			}
			else
			{
				return HKey;
			}
		}

		private static string ReadKey(UIntPtr hKey, String keyName)
		{
			// lenData is a byte count while the StringBuilder capacity counts characters, so 1024
			// bytes leaves room for 512 UTF-16 characters at most.
			uint lenData = 1024;
			StringBuilder DataBuf = new StringBuilder((int)lenData);
			
			uint Type = 0;
			int ret = RegQueryValueEx(hKey, keyName, 0, out Type, DataBuf, ref lenData);
			if (ret == ERROR_SUCCESS)
			{
				return DataBuf.ToString();
			}
			// A value that fails to read becomes an empty string, so the returned array stays the
			// same length as the value name list.
			return String.Empty;
		}

		private static String[] ReadList()
		{   
			String[] names = null;
			UIntPtr hKey = UIntPtr.Zero;

			try
			{
				// If the key is missing, rk is null and GetValueNames throws; the catch below
				// turns that into a null result.
				RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SERIALCOMM, RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.ExecuteKey);
				string[] valueNames = rk.GetValueNames();
				rk.Close();
				// No values means no ports, and that is reported as null rather than as an empty
				// array.
				if ((valueNames == null) || (valueNames.Length == 0))
				{
					return null;
				}

				// If the raw key will not open, names stays null even though value names were
				// found.
				hKey = OpenKey();
				if (hKey != UIntPtr.Zero)
				{
					names = new String[valueNames.Length];
					for (int i = 0; i < valueNames.Length; i++)
					{
						names[i] = ReadKey(hKey, valueNames[i]);
					}
				}
			}
			catch (Exception ex)
			{
				ALRATO.EventBus.Log("Info", "SerialPorts", "Reading registry failed.", ex);
				names = null;
			}

			// Runs after both the normal and the exception path, so an opened handle is always
			// closed.
			if (hKey != UIntPtr.Zero)
			{
				RegCloseKey(hKey);
			}
			return names;
		}

		/// <summary>
		/// Reads the registry again on every get; the result may be null.
		/// </summary>
		public static String[] SerialPortList
		{
			get
			{
				return ReadList();
			}
		}
	}
}
