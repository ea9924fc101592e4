using System;
using System.Runtime.InteropServices;
using mbusmaster;

namespace FieldTalk
{
    /// <summary>
    /// Serial master: opens a serial port with the given line settings; the derived class creates
    /// the driver handle for its framing.
    /// </summary>
    public abstract class MbusSerialMasterProtocol : MbusMasterFunctions
    {
        #region "C external library calls"

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_openSerial(IntPtr mbusHdl, string portName, int baudRate, int dataBits, int stopBits, int parity);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_enableRs485Mode(IntPtr mbusHdl, int rtsDelay);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_getDevResTime(IntPtr mbusHdl);

        #endregion

        /// <summary>
        /// Open a serial port
        /// </summary>
        /// <param name="portName">Serial device, e.g. COM1 or /dev/ttyS0</param>
        /// <param name="baudRate">Bits per second</param>
        /// <param name="dataBits">7 or 8</param>
        /// <param name="stopBits">1 or 2</param>
        /// <param name="parity">0 none, 1 odd, 2 even</param>
        /// <returns>0 on success, else an error code</returns>
        public int openProtocol(string portName, int baudRate, int dataBits, int stopBits, int parity)
        {
            return mbusMaster_openSerial(mbusHdl, portName, baudRate, dataBits, stopBits, parity);
        }

        /// <summary>
        /// Enable RS485 mode; the RTS line is held for rtsDelay milliseconds after sending, 0 turns it off.
        /// </summary>
        public int enableRs485Mode(int rtsDelay)
        {
            return mbusMaster_enableRs485Mode(mbusHdl, rtsDelay);
        }

        /// <summary>
        /// Time in milliseconds the device took to answer the last request
        /// </summary>
        public int devResTime
        {
            get { return mbusMaster_getDevResTime(mbusHdl); }
        }
    }
}
