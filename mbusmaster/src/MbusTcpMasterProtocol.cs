using System;
using System.Runtime.InteropServices;
using mbusmaster;

namespace FieldTalk
{
    /// <summary>
    /// Modbus TCP master: requests in MBAP frames over a TCP connection.
    /// </summary>
    public class MbusTcpMasterProtocol : MbusMasterFunctions
    {
        #region "C external library calls"

        [DllImport("libmbusmaster.dll")]
        static extern private IntPtr mbusMaster_createTcpProtocol();

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_openTcp(IntPtr mbusHdl, string hostName, int port);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_getDevResTime(IntPtr mbusHdl);

        #endregion

        public MbusTcpMasterProtocol()
        {
            mbusHdl = mbusMaster_createTcpProtocol();
        }

        /// <summary>
        /// Connect to a slave
        /// </summary>
        /// <param name="hostName">Host name or IP address</param>
        /// <param name="port">TCP port</param>
        /// <returns>0 on success, else an error code</returns>
        public int openProtocol(string hostName, int port)
        {
            return mbusMaster_openTcp(mbusHdl, hostName, port);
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
