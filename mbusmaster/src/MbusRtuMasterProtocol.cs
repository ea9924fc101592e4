using System;
using System.Runtime.InteropServices;

namespace FieldTalk
{
    /// <summary>
    /// Modbus RTU master over a serial port.
    /// </summary>
    public class MbusRtuMasterProtocol : MbusSerialMasterProtocol
    {
        [DllImport("libmbusmaster.dll")]
        static extern private IntPtr mbusMaster_createRtuProtocol();

        public MbusRtuMasterProtocol()
        {
            mbusHdl = mbusMaster_createRtuProtocol();
        }
    }
}
