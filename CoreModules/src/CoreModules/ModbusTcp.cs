/*
 * Talks Modbus/TCP as a master to one network host and port, wrapping an MbusTcpMasterProtocol
 * stack behind the IProtocol members. The constructor loads string settings from the
 * SystemConfiguration section named after the network, port and configuration number. Open then
 * builds a fresh stack, applies the timeout and retry settings and connects, so it must run before
 * any read or write. The register and file methods convert between byte arrays and 16-bit
 * registers and send at most m_maxRegisters registers per request. On TCP_IO_ERR they reconnect
 * and retry, and any other non-zero code goes to HandleError, which always throws a
 * ProtocolException.
 */
using System;
using System.Collections.Generic;
using FieldTalk;
using System.Configuration;
using System.Collections.Specialized;
using Renrenia;
using System.Threading;

namespace CoreModules
{
    /// <summary>
    /// Master end of an instance of the ModbusTCP Class.
    /// </summary>
    public class ModbusTcp : IProtocol
    {
        #region Constants
        /// <summary>
        /// Defaults are kept as strings because they are the fallback argument to config.GetElement
        /// and are stored in the StringDictionary m_Settings.
        /// </summary>
        private const string TCP_RETRYCOUNT = "1";
        private const string TCP_TIMEOUT = "2000";
        private const int TCP_MAXREGISTER = 15;

        /// <summary>
        /// The FirstNode, LastNode and refresh properties parse these defaults when the stored
        /// setting is not a valid integer.
        /// </summary>
        private const string TCP_FIRSTNODE = "1";
        private const string TCP_LASTNODE = "2";
        private const string TCP_NETWORKSCAN = "ON";
        private const string TCP_REFRESHRATE = "20";
        private const string TCP_CONNECTEDREFRESHRATE = "2";

        /// <summary>
        /// PROTOCOLNAME goes into every ProtocolException. The COM_ names are keys both in the
        /// configuration section and in m_Settings and m_Options.
        /// </summary>
        private const string PROTOCOLNAME = "Modbus/TCP";
        private const string PROTOCOL = "COM_Protocol";
        private const string RETRYCOUNT = "COM_Retry";
        private const string TIMEOUT = "COM_Timeout";
        private const string PORTNO = "COM_PortNo";
        
        private const string FIRSTNODE = "COM_FirstNode";
        private const string LASTNODE = "COM_LastNode";
        private const string NETWORKSCAN = "COM_NetworkScan";
        private const string REFRESHRATE = "COM_RefreshRate";
        private const string CONNECTEDREFRESHRATE = "COM_ConRefreshRate";

        /// <summary>
        /// Status codes returned by the stack calls. HandleError also uses 64 and 128 as bit masks:
        /// 65 to 74 have bit 64 set, 129 to 171 have bit 128 set but not bit 64, and 1 and 2 have
        /// neither.
        /// </summary>
        private const int TCP_NO_ERR = 0;
        private const int TCP_BAD_ARGUMENTS = 1;
        private const int TCP_PORT_NOT_OPEN = 2;
        private const int TCP_IO_ERROR_CLASS = 64;
        private const int TCP_IO_ERR = 65;
        private const int TCP_NO_SOCKET = 66;
        private const int TCP_CONNECT_ERR = 68;
        private const int TCP_CONNECTION_CLOSED = 69;
        private const int TCP_SOCK_LIB_ERROR = 70;
        private const int TCP_PORT_BIND_ERROR = 71;
        private const int TCP_HOSTNAME_INVALID = 72;
        private const int TCP_ACCESS_ERR = 74;
        private const int TCP_PROTOCOL_ERROR_CLASS = 128;
        private const int TCP_INVALID_CRC = 129;
        private const int TCP_INVALID_FRAME = 130;
        private const int TCP_INVALID_REPLY = 131;
        private const int TCP_READ_TIMEOUT = 132;
        private const int TCP_EXCEPTION_RESPONSE = 160;
        private const int TCP_ILLEGAL_FUNCTION = 161;
        private const int TCP_ILLEGAL_DATA_ADDR = 162;
        private const int TCP_ILLEGAL_DATA_VALUE = 163;
        private const int TCP_SLAVE_DEVICE_FAILURE = 164;
        private const int TCP_GATEWAY_PATH_UNAVAIL = 170;
        private const int TCP_GATEWAY_TARGET_NOTRESPONDING = 171;

        /// <summary>
        /// OBJECTNAMES is indexed by public object id (0 to 6), and PRIVATEOBJECTNAMES by id minus
        /// 128. ISOBJECTUNICODE runs parallel to PRIVATEOBJECTNAMES, so only CustomName is decoded
        /// as UTF-16.
        /// </summary>
        private string[] OBJECTNAMES = { "VendorName", "ProductCode", "MajorMinorRevision", "VendorUrl", "ProductName", "ModelName", "UserApplicationName" };
        private string[] PRIVATEOBJECTNAMES = { "UnitId", "ParameterFileAddress", "CustomName", "SubType" };
        private bool[] ISOBJECTUNICODE = { false, false, true, false};

        /// <summary>
        /// Open replaces m_protocolStack each time it runs, so Close and IsOpen act on whichever
        /// stack was created last.
        /// </summary>
        private MbusTcpMasterProtocol m_protocolStack;
        private StringDictionary m_Settings;
        private Dictionary<string, object[]> m_Options;

        private string m_NetworkName;
        private int m_port;
        private int m_retryCount;
        private string m_ConfigSettings;
        /// <summary>
        /// Caps the registers sent in one request and sizes the scratch arrays used for each chunk.
        /// </summary>
        private int m_maxRegisters = TCP_MAXREGISTER;
        /// <summary>
        /// Set by ReadDeviceIdentification after each request and reported by
        /// GetUnitIdentification. It is zero when the last request timed out.
        /// </summary>
        private double m_DeviceResponseTime;

        /// <summary>
        /// The numeric entries hold three values each, and OPTIONS_NETWORKSCAN lists its two
        /// accepted strings. This class only stores them in m_Options and never reads them back.
        /// </summary>
        private static object[] OPTIONS_RETRY = { 0, 10, 1 };
        private static object[] OPTIONS_TIMEOUT = { 500, 60000, 100 };
        private static object[] OPTIONS_PORT = { 1, 65535, 1 };

        private static object[] OPTIONS_FIRSTNODE = { 1, 247, 1 };
        private static object[] OPTIONS_LASTNODE = { 1, 247, 1 };
        private static object[] OPTIONS_NETWORKSCAN = { "ON", "OFF" };
        private static object[] OPTIONS_REFRESHRATE = { 1, 65535, 60 };
        private static object[] OPTIONS_CONNECTEDREFRESHRATE = { 1, 65535, 1 };
        #endregion

        #region Modbus error handling
        /// <summary>
        /// Reads up to objectLength two-byte characters starting at index, using BitConverter's
        /// machine byte order. It stops at the first NUL character, which marks the padding. The
        /// caller passes half the byte length, so a 10-byte object gives at most 5 characters.
        /// </summary>
        private string GetUnicodeString(byte[] buffer, int index, int objectLength)
        {
            string utfString = "";

            for (int i = 0; i < objectLength; i += 1)
            {
                char b = BitConverter.ToChar(buffer, index);
                index += 2;//move index to next value if there is one
                if (b == 0)
                {
                    break;//end must be null terminator - strings are padded with null
                }

                utfString += b;
            }

            return utfString;
        }

        /// <summary>
        /// Turns each byte straight into the char with the same code and stops at a NUL byte or
        /// after objectLength bytes, whichever comes first.
        /// </summary>
        private string GetAnsiString(byte[] buffer, int index, int objectLength)
        {
            string nameString = "";

            while (objectLength-- > 0)
            {
                char b = (char)buffer[index++];
                if (b == 0)
                {
                    break;//end must be null terminator - strings are padded with null
                }
                nameString += b;
            }


            return nameString;
        }

        /// <summary>
        /// Requests identification objects from a slave with the given readDeviceId code, starting
        /// at nextObjectID, into a 300-byte buffer. It adds each object to the caller's dictionary
        /// and repeats while the device reports that more objects follow. When findObjectId is
        /// given, it returns as soon as that key is present.
        /// </summary>
        private void ReadDeviceIdentification(int slaveAddr, int readDeviceId, int nextObjectID, StringDictionary Identification, string findObjectId)
        {
            int error;
            bool moreObjects = true;
            byte[] deviceIdResponse = new byte[300];
            do
            {
                // After an IO error it closes, waits one second, reopens and asks again, up to
                // m_retryCount times. A throw from Close or Open also uses up an attempt. If the
                // error outlasts the retries, HandleError below throws it.
                int retryCnt = m_retryCount;
                error = m_protocolStack.readDeviceIdentification(slaveAddr, readDeviceId, nextObjectID, deviceIdResponse);
                while ((error == TCP_IO_ERR) && (retryCnt > 0))
                {
                    try
                    {
                        Close();
                        Thread.Sleep(1000);
                        Open();

                        error = m_protocolStack.readDeviceIdentification(slaveAddr, readDeviceId, nextObjectID, deviceIdResponse);
                        retryCnt--;
                    }
                    catch (ProtocolException )
                    {
                        retryCnt--;
                    }
                    catch (Exception )
                    {
                        retryCnt--;
                    }
                }
                // The stack's response time is kept unless the request timed out.
                if (error != TCP_READ_TIMEOUT)
                    m_DeviceResponseTime = m_protocolStack.devResTime;
                else
                    m_DeviceResponseTime = 0;

                // HandleError throws on every non-zero code, so the parsing below only runs on a
                // successful reply.
                HandleError(error, "ReadDeviceIdentification");

                // The code reads the header as: byte 0 as a byte count (one is added to give the
                // bound), byte 1 as the conformity level, byte 2 as the more-follows flag (255
                // means more), byte 3 as the next object id, and byte 4 as the object count. Each
                // object follows as an id byte, a length byte and then the value bytes.
                int	responseByteCnt	= deviceIdResponse[0] + 1;
                int conformityLevel = deviceIdResponse[1];
                // nextObjectID is overwritten here so the next pass of the do loop resumes where
                // the device stopped.
                moreObjects = deviceIdResponse[2] == 255;
                nextObjectID = deviceIdResponse[3];
                int	numberOfObjects	= deviceIdResponse[4];
                int objCnt = 0;
                int frameOffset = 5;//skip first bytes

                while (numberOfObjects > objCnt)
                {
                    int id	    = deviceIdResponse[frameOffset++];
                    int objectLength	= deviceIdResponse[frameOffset++];

                    // Rejects an object whose value would run past the declared reply length. For
                    // example, with byte 0 equal to 20 the bound is 21, so an object at offset 15
                    // with length 8 throws protocol_invalid_reply_error.
                    if(frameOffset + objectLength > responseByteCnt)HandleError(TCP_INVALID_REPLY, "ReadDeviceIdentification");

                    string objectValue="";
                    string objectName="";
                    
                    // Ids below 128 are public and named from OBJECTNAMES, or stored under their
                    // number (for example "9") when unknown. Ids 128 to 131 are private names. Any
                    // higher id is stored as ANSI text under its decimal number.
                    if (id < 128)
                    {
                        // regular (public) object
                        objectValue = GetAnsiString(deviceIdResponse, frameOffset, objectLength);
                        
                        //store reponse
                        objectName = (id < OBJECTNAMES.Length)?OBJECTNAMES[id]:id.ToString();
                        
                    }
                    else if (id - 128 < PRIVATEOBJECTNAMES.Length)
                    {
                        // private object
                        objectName = PRIVATEOBJECTNAMES[id-128];
                        if (ISOBJECTUNICODE[id - 128])
                        {
                            objectValue = GetUnicodeString(deviceIdResponse, frameOffset, objectLength / 2);
                        }
                        else
                        {
                            objectValue = GetAnsiString(deviceIdResponse, frameOffset, objectLength);
                        }
                        
                    }
                    else
                    {
                        objectValue = GetAnsiString(deviceIdResponse, frameOffset, objectLength);
                        objectName = id.ToString();
                    }

                    // The offset moves by the full declared length, even when decoding stopped
                    // early at a NUL.
                    frameOffset += objectLength;//move index to next object


                    //store response
                    Identification[objectName] = objectValue;

                    objCnt++;
                }

                // StringDictionary keys are case-insensitive, so this finds the entry whatever
                // case the name was stored with.
                if (!string.IsNullOrEmpty(findObjectId) && Identification.ContainsKey(findObjectId))
                {
                    return;
                }
            } while (moreObjects);//get the next class of objects
        }

        /// <summary>
        /// Handles all errors encountered when using the ModbusTCP protocol.
        /// If error equals 0 (TCP_NO_ERR) no action is taken.
        /// </summary>
        /// <param name="error">Error code of error encountered.</param>
        /// <param name="function">Method that encountered the error.</param>
        private void HandleError(int error, string function)
        {
            // Maps a status code to a message key and an error area, then always throws. Only
            // TCP_NO_ERR returns normally.
            string errorStr = "";
            switch (error)
            {
                case TCP_NO_ERR:
                    return;
                case TCP_CONNECT_ERR:
                    errorStr = "tcp_connect_error";
                    break;
                case TCP_CONNECTION_CLOSED:
                    errorStr = "tcp_connection_closed_error";
                    // Closing first means IsOpen reports false once the exception reaches the
                    // caller.
                    Close();
                    break;
                case TCP_SOCK_LIB_ERROR:
                    errorStr = "tcp_socket_lib_error";
                    break;
                case TCP_PORT_BIND_ERROR:
                    errorStr = "tcp_port_already_bound_error";
                    break;
                case TCP_BAD_ARGUMENTS:
                case TCP_HOSTNAME_INVALID:
                    errorStr = "tcp_argument_error";
                    break;
                case TCP_PORT_NOT_OPEN:
                    errorStr = "tcp_protocol_not_open";
                    break;
                case TCP_IO_ERR:
                    errorStr = "tcp_port_io_err";
                    break;
                case TCP_NO_SOCKET:
                    errorStr = "tcp_no_socket";
                    break;
                case TCP_ACCESS_ERR:
                    errorStr = "tcp_port_no_access";
                    break;
                case TCP_INVALID_CRC:
                    errorStr = "protocol_packet_checksum_error";
                    break;
                case TCP_INVALID_FRAME:
                    errorStr = "protocol_packet_frame_error";
                    break;
                case TCP_INVALID_REPLY:
                    errorStr = "protocol_invalid_reply_error";
                    break;
                case TCP_READ_TIMEOUT:
                    errorStr = "protocol_reply_timeout_error";
                    break;
                case TCP_EXCEPTION_RESPONSE:
                    errorStr = "protocol_reply_exception_response";
                    break;
                case TCP_ILLEGAL_DATA_ADDR:
                    errorStr = "protocol_illegal_data_address";
                    break;
                case TCP_ILLEGAL_FUNCTION:
                    errorStr = "protocol_illegal_function_response";
                    break;
                case TCP_ILLEGAL_DATA_VALUE:
                    errorStr = "protocol_illegal_value_response";
                    break;
                case TCP_SLAVE_DEVICE_FAILURE:
                    errorStr = "protocol_slave_failure_response";
                    break;
                case TCP_GATEWAY_PATH_UNAVAIL:
                    errorStr = "gateway_path_unavailable";
                    break;
                case TCP_GATEWAY_TARGET_NOTRESPONDING:
                    errorStr = "gateway_target_device_failed_to_respond";
                    break;
                // Codes without a case, such as 75, keep their number in the message text.
                default:
                    errorStr = "protocol_unknown_error: " + error.ToString();
                    break;
            }

            {

                string errArea;
                // The IO bit is checked first. For example, 68 & 64 gives io_error; 131 & 64 is
                // zero but 131 & 128 gives protocol_error; and 1 gives general_error.
                if ((error & TCP_IO_ERROR_CLASS)>0)
                {
                    errArea="io_error";
                }
                else if((error & TCP_PROTOCOL_ERROR_CLASS)>0)
                {
                    errArea="protocol_error ";
                    
                }
                else
                {
                    errArea="general_error";
                }

                throw new ProtocolException(errorStr, function, PROTOCOLNAME, m_NetworkName, errArea);

            }
        }
        #endregion

        #region Constructors and destructors
        /// <summary>
        /// Master end of an instance of the ModbusTCP Class.
        /// </summary>
        /// <param name="network">Network name to be created</param>
        /// <param name="port">Port number used to communicate.</param>
        /// <param name="cnfNumber">Configuration number used in the name of the settings section.</param>
        public ModbusTcp(string network, int port, int cnfNumber)
        {
            //Create stack object and get system configuration object
            m_Options = new Dictionary<string, object[]>();
            // Settings come from configuration, while option ranges are fixed per key. The first
            // stack object created here lets Close and IsOpen work before the first Open.
            m_Settings = new StringDictionary();

            m_protocolStack = new MbusTcpMasterProtocol();

            m_NetworkName = network;
            m_port = port;

            // For example, network "net", port 502 and cnfNumber 1 give the section name
            // "net_TCP502_1".
            m_ConfigSettings = String.Format("{0}_TCP{1}_{2}", m_NetworkName, port, cnfNumber);

            // Each GetElement call passes the matching TCP_ constant as its third argument.
            SystemConfiguration config = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;

            m_Settings[RETRYCOUNT] = config.GetElement(m_ConfigSettings, RETRYCOUNT, TCP_RETRYCOUNT);
            m_Settings[TIMEOUT] = config.GetElement(m_ConfigSettings, TIMEOUT, TCP_TIMEOUT);
            // The port is taken from the constructor argument, not from configuration. Open
            // connects with m_port, not with this entry.
            m_Settings[PORTNO] = m_port.ToString();

            //New settings TCP Configuration
            m_Settings[FIRSTNODE] = config.GetElement(m_ConfigSettings, FIRSTNODE, TCP_FIRSTNODE);
            m_Settings[LASTNODE] = config.GetElement(m_ConfigSettings, LASTNODE, TCP_LASTNODE);
            m_Settings[NETWORKSCAN] = config.GetElement(m_ConfigSettings, NETWORKSCAN, TCP_NETWORKSCAN);
            m_Settings[REFRESHRATE] = config.GetElement(m_ConfigSettings, REFRESHRATE, TCP_REFRESHRATE);
            m_Settings[CONNECTEDREFRESHRATE] = config.GetElement(m_ConfigSettings, CONNECTEDREFRESHRATE, TCP_CONNECTEDREFRESHRATE);


            // PORTNO gets a setting but no entry in m_Options.
            m_Options.Add(RETRYCOUNT, OPTIONS_RETRY);
            m_Options.Add(TIMEOUT, OPTIONS_TIMEOUT);

            //New settings TCP Configuration
            m_Options.Add(FIRSTNODE, OPTIONS_FIRSTNODE);
            m_Options.Add(LASTNODE, OPTIONS_LASTNODE);
            m_Options.Add(NETWORKSCAN, OPTIONS_NETWORKSCAN);
            m_Options.Add(REFRESHRATE, OPTIONS_REFRESHRATE);
            m_Options.Add(CONNECTEDREFRESHRATE, OPTIONS_CONNECTEDREFRESHRATE);

            //Parse options to avoid exceptions later
            m_retryCount = Convert.ToInt32(m_Settings[RETRYCOUNT]);
            
        }

        #endregion

        #region IProtocol Members

        public string ProtocolName
        {
            get { return PROTOCOLNAME; }
        }

        public Dictionary<string, object[]> Options
        {
            get { return m_Options; }
        }

        public StringDictionary Settings
        {
            get { return m_Settings; }
        }

        /// <summary>
        /// Accepts only keys the constructor put in m_Settings. It writes the value to
        /// configuration and to memory, and reopens an open connection so Open picks up the new
        /// timeout and retry values. If the reopen throws, config.Save is not reached.
        /// </summary>
        public void SetSetting(string name, string value)
        {
            if (!m_Settings.ContainsKey(name))
            {
                throw new ProtocolException("serial_argument_error", "SetSetting", PROTOCOLNAME, m_NetworkName, String.Format("Invalid setting: {0}",name));
            }

            SystemConfiguration config = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
            config.SetElement(m_ConfigSettings, name, value);

            m_Settings[name] = value;

            if (IsOpen())
            {
                Close();
                System.Threading.Thread.Sleep(1000);
                Open();
            }
            config.Save();
        }

        /// <summary>
        /// Reads Unit Identification properties
        /// </summary>
        /// <returns></returns>
        public StringDictionary GetUnitIdentification(int slaveAddr)
        {
            StringDictionary Identification = new StringDictionary();
            // Code 3 starting at object 0x80 (128, the first private id) reads the private
            // objects. The call stops once UnitId is found, so later objects may be left unread.
            ReadDeviceIdentification(slaveAddr, 3, 0x80, Identification, PRIVATEOBJECTNAMES[0]);//UnitId is private so reqest this object with stream 3
            Identification["DeviceResponseTime"] = m_DeviceResponseTime.ToString();
            return Identification;
        }

        /// <summary>
        /// Returns all Vendor and Product Properties
        /// </summary>
        /// <param name="slaveAddr"></param>
        /// <returns></returns>
        public StringDictionary GetTypeIdentification(int slaveAddr)
        {
            StringDictionary Identification = new StringDictionary();
            // The network name and node address are stored before any request, so they appear even
            // when only the first request succeeds.
            Identification["NetworkName"] = this.m_NetworkName;
            Identification["NodeAddress"] = slaveAddr.ToString();


            // This first request is not wrapped in try, so if it fails the whole call throws.
            ReadDeviceIdentification(slaveAddr, 1, 0, Identification, null);//base identification - VendorName, ProductCode, MajorMinorRevision

            try
            {
                // This starts at object id 3, where the first request's names end in OBJECTNAMES.
                ReadDeviceIdentification(slaveAddr, 2, 3, Identification, null);//request for VendorUrl, ProductName, ModelName, UserApplicationName
            }
            catch (ProtocolException) { }//may not be supported

            try
            {

                ReadDeviceIdentification(slaveAddr, 3, 0x80, Identification, null);//UnitId, ParameterFileAddress, CustomName, SubType
            }
            catch (ProtocolException) { }//may not be supported

            //ignore unsupported (exceptions)
            return Identification;
        }

        /// <summary>
        /// Opens the protocol.
        /// </summary>
        public void Open()
        {
            // Any existing stack is closed, then a new one is built. Because the constructor
            // already created a stack, every call to Open closes one first.
            if (m_protocolStack != null)
            {
                Close();//close any existing socket
            }

            m_protocolStack = new MbusTcpMasterProtocol();

            int err;
            try
            {
                // A parse failure is wrapped in a ProtocolException that keeps the original
                // exception as its inner exception.
                int timeout = Int32.Parse(m_Settings[TIMEOUT]);
                m_protocolStack.timeout = timeout;
            }
            catch (Exception e)
            {
                throw new ProtocolException("serial_argument_error", "Open", PROTOCOLNAME, m_NetworkName, String.Format("Invalid format of bits timeout: {0}", m_Settings[TIMEOUT]),e);
            }

            try
            {
                m_protocolStack.retryCnt = Int32.Parse(m_Settings[RETRYCOUNT]);
            }
            catch (Exception e)
            {
                throw new ProtocolException("serial_argument_error", "Open", PROTOCOLNAME, m_NetworkName, String.Format("Invalid format of retry count: {0}", m_Settings[RETRYCOUNT]), e);
            }
            // m_NetworkName is used as the host passed to openProtocol.
            err = m_protocolStack.openProtocol(m_NetworkName, (short)m_port);
            HandleError(err, "Open");
        }


        /// <summary>
        /// Closes the protocol.
        /// </summary>
        public void Close()
        {
            // Acts on the current stack, which Open may have replaced.
            m_protocolStack.closeProtocol();
        }

        /// <summary>
        /// Determines if the protocol is open.
        /// </summary>
        /// <returns></returns>
        public bool IsOpen()
        {
            return m_protocolStack.isOpen();
        }

        /// <summary>
        /// refCnt counts bytes, and each pair of bytes becomes one register, high byte first. An
        /// odd last byte becomes the low byte of the final register. For example, bytes 0x12 0x34
        /// 0x56 with refCnt 3 give endRef 2 and registers 0x1234 and 0x0056.
        /// </summary>
        public void WriteMultipleRegisters(int slaveAddr, int startRef, byte[] byteArr, int refCnt)
        {
            int error = 0;
            int cnt;
            int startIndex=0;
            string func = "writeMultipleRegisters";
            int endRef = (refCnt / 2) + (refCnt % 2);
            short[] regArr = new short[endRef];
            short[] regArrPart = new short[m_maxRegisters];
            bool writeSingleEnabled = true;
            bool writeMultipleEnabled = true;

            int i;
            for (i = 0; i < (refCnt/2); i++)
            {
                regArr[i] = (short)((byteArr[i * 2] << 8) + byteArr[(i * 2) + 1]);
            }
            if ((refCnt % 2) > 0) regArr[i] = byteArr[i * 2];
            

            // Each pass writes one chunk of up to m_maxRegisters registers. Single chunks, or
            // every chunk once multiple writes are disabled, go through writeSingleRegister one
            // register at a time. When the device answers either function with an illegal-function
            // or exception response, that path is turned off and continue retries the same chunk
            // the other way. When both are off, neither branch runs and HandleError throws the
            // last error.
            while (endRef > 0)
            {
                int retryCnt = m_retryCount;
                // For example, 20 registers are sent as a chunk of 15 and then a chunk of 5.
                cnt = endRef > m_maxRegisters ? m_maxRegisters : endRef;
                if((cnt == 1 || writeMultipleEnabled == false)
                        && writeSingleEnabled == true)
                {
                    cnt = 1;
                    error = m_protocolStack.writeSingleRegister(slaveAddr, startRef, regArr[startIndex]);
                    while ((error == TCP_IO_ERR) && (retryCnt > 0))
                    {
                        try
                        {
                            Close();
                            Thread.Sleep(1000);
                            Open();

                            error = m_protocolStack.writeSingleRegister(slaveAddr, startRef, regArr[startIndex]);
                            retryCnt--;
                        }
                        catch (ProtocolException )
                        {
                            retryCnt--;
                        }
                        catch (Exception )
                        {
                            retryCnt--;
                        }
                    }
                    if (error != TCP_NO_ERR)
                    {
                        func = "writeSingleRegister";
                        if(error==TCP_ILLEGAL_FUNCTION
                                || error==TCP_EXCEPTION_RESPONSE)
                        {
                            writeSingleEnabled=false;
                            // Skips the advance below so the same register is sent again, this
                            // time by writeMultipleRegisters when that path is still enabled.
                            continue;
                        }
                    }
                }
                else if( writeMultipleEnabled == true)
                {
                Array.Copy(regArr, startIndex, regArrPart, 0, cnt);

                error = m_protocolStack.writeMultipleRegisters(slaveAddr, startRef, regArrPart, cnt);
                while ((error == TCP_IO_ERR) && (retryCnt > 0))
                {
                    try
                    {
                        Close();
                        Thread.Sleep(1000);
                        Open();

                        error = m_protocolStack.writeMultipleRegisters(slaveAddr, startRef, regArrPart, cnt);
                        retryCnt--;
                    }
                    catch (ProtocolException )
                    {
                        retryCnt--;
                    }
                    catch (Exception )
                    {
                        retryCnt--;
                    }
                }
                if (error != TCP_NO_ERR)
                {
                    func = "writeMultipleRegisters";
                    if(error==TCP_ILLEGAL_FUNCTION
                        || error==TCP_EXCEPTION_RESPONSE)
                    {
                        writeMultipleEnabled=false;
                        continue;
                    }

                }
                }
                // The position only advances after a successful write. Any remaining error goes to
                // HandleError, which always throws and ends the loop.
                if (error == TCP_NO_ERR)
                {
                    startIndex += cnt;
                    endRef -= cnt;
                    startRef += cnt;
                }
                else
                {
                    HandleError(error, func);
                }
            }
        }

        /// <summary>
        /// Reads values of "refCnt" contiguous 16 bit registers starting at address "startRef"
        /// using the Modbus 3 (Read Multiple Registers) function.
        /// </summary>
        /// <param name="startRef">Address of first register to be read.</param>
        /// <param name="refCnt">Number of reference addresses to be read.</param>
        /// <returns>Byte array containing the values of the registers read.</returns>
        public byte[] ReadMultipleRegisters(int slaveAddr, int startRef, int refCnt)
        {
            int error=0;
            // refCnt counts bytes, and the buffer is rounded up to a whole number of registers.
            // For example, refCnt 5 gives a 6-byte array and 3 registers, so the returned array
            // can be one byte longer than refCnt.
            byte[] byteArr = new byte[refCnt + refCnt % 2];
            // The same scratch array is reused for every chunk, because each chunk is unpacked
            // into byteArr before the next read.
            short[] regArr = new short[m_maxRegisters];
            int cnt;
            int startIndex=0;

            int endRef = (refCnt/2) + (refCnt % 2);

            while (endRef > 0)
            {
                int retryCnt = m_retryCount;
                cnt = endRef > m_maxRegisters ? m_maxRegisters : endRef;
                error = m_protocolStack.readMultipleRegisters(slaveAddr, startRef, regArr, cnt);
                while ((error == TCP_IO_ERR) && (retryCnt > 0))
                {
                    try
                    {
                        Close();
                        Thread.Sleep(1000);
                        Open();

                        error = m_protocolStack.readMultipleRegisters(slaveAddr, startRef, regArr, cnt);
                        retryCnt--;
                    }
                    catch (ProtocolException )
                    {
                        retryCnt--;
                    }
                    catch (Exception )
                    {
                        retryCnt--;
                    }
                }
                if (error == TCP_NO_ERR)
                {
                    for (int i = 0; i < cnt; i++)
                    {
                        // Each register is unpacked high byte first, the same order
                        // WriteMultipleRegisters packs them.
                        byteArr[(startIndex + i) * 2 + 1] = (byte)(regArr[i] & 0xFF);
                        byteArr[(startIndex + i) * 2] = (byte)(regArr[i] >> 8);
                    }
                    startIndex += cnt;
                    endRef -= cnt;
                    startRef += cnt;
                }
                else
                {
                    HandleError(error, "ReadMultipleRegisters");
                }
            }
            return byteArr;
        }
        
        /// <summary>
        /// Writes values of "refCnt" contiguous 16 bit registers starting at address "startRef"
        /// using the Modbus 21 (Write file) function.
        /// </summary>
        /// <param name="startRef">Address of first register to be written.</param>
        /// <param name="fileNumber">Number of file containing register to be written.</param>
        /// <param name="byteArr">Array containing the values to be written.</param>
        /// <param name="refCnt">Number of reference addresses to be written.</param>
        public void WriteFile(int slaveAddr, int referenceType, int fileNumber, int startRef, byte[] byteArr, int refCnt)
        {
            // Packs bytes into registers like WriteMultipleRegisters, then writes them as file
            // records. startRef is a 1-based address spanning files of 10000 records, and a chunk
            // is clipped so it never crosses a file boundary.
            int error = 0;
            short[] data = new short[m_maxRegisters];
            int cnt;
            int addr;
            int len;
            int endRef = (refCnt / 2) + (refCnt % 2);
            int startIndex = 0;
            short[] regArr = new short[endRef];

            if (regArr == null)
                throw new ProtocolException("serial_argument_error", "writeFile", PROTOCOLNAME, m_NetworkName, "Argument null (regArr==null).");

            //convert to shortarray
            int i;
            for (i = 0; i < (refCnt / 2); i++)
            {
                regArr[i] = (short)((byteArr[i * 2] << 8) + byteArr[(i * 2) + 1]);
            }
            if ((refCnt % 2) > 0) regArr[i] = byteArr[i*2];

            int retryCnt;
            while (endRef > 0)
            {
                retryCnt = m_retryCount;
                // For example, startRef 10005 with fileNumber 4 gives addr 5 and len 5.
                addr = (startRef - 1) % 10000 + 1;
                len = (startRef - 1) / 10000 + fileNumber;
                cnt = endRef > m_maxRegisters ? m_maxRegisters : endRef;
                // For example, addr 9995 with 15 registers left cuts cnt to 6, covering records
                // 9995 to 10000. The next pass then starts at record 1 of the next file.
                if(cnt+addr > 10001)
                    cnt = 10001 - addr;

                Array.Copy(regArr, startIndex, data, 0, cnt);
                error = m_protocolStack.writeFileRecord(slaveAddr, referenceType, len, addr, data, cnt);
                while ((error == TCP_IO_ERR) && (retryCnt > 0))
                {
                    try
                    {
                        // Unlike the other retry loops, the counter drops before reconnecting,
                        // with no pause between Close and Open. A throw also costs a second
                        // decrement.
                        retryCnt--;
                        Close();
                        Open();
                        error = m_protocolStack.writeFileRecord(slaveAddr, referenceType, len, addr, data, cnt);
                    }
                    catch
                    {
                        retryCnt--;
                    }
                }
                // After a failed write, HandleError throws, so a chunk is never skipped.
                if (error == TCP_NO_ERR)
                {
                    startIndex += cnt;
                    endRef -= cnt;
                    startRef += cnt;
                }
                else
                {
                    HandleError(error, "WriteFile");
                }
            }
        }

        /// <summary>
        /// Reads values of "refCnt" contiguous 16 bit registers starting at address "startRef"
        /// using the Modbus 20 (Read File) function.
        /// </summary>
        /// <param name="startRef">Address of first register to be read.</param>
        /// <param name="fileNumber">Number of file containing register to be read.</param>
        /// <param name="refCnt">Number of reference addresses to be read.</param>
        /// <returns>Byte array containing the values of the registers read.</returns>
        public byte[] ReadFile(int slaveAddr, int referenceType, int fileNumber, int startRef, int refCnt)
        {
            // Mirrors WriteFile's addressing and clipping, and returns bytes high byte first like
            // ReadMultipleRegisters. The rounding up to an even length works the same way.
            int error = 0;
            byte[] byteArr = new byte[refCnt + refCnt % 2];
            short[] data = new short[m_maxRegisters];
            int cnt;
            int addr;
            int len;
            int startIndex=0;

            int endRef = (refCnt / 2) + (refCnt % 2);

            while (endRef > 0)
            {
                int retryCnt = m_retryCount;
                addr = (startRef - 1) % 10000 + 1;
                len = (startRef - 1) / 10000 + fileNumber;
                cnt = endRef > m_maxRegisters ? m_maxRegisters : endRef;
                if(cnt+addr > 10001)
                    cnt = 10001 - addr;

                // len, computed above from fileNumber and startRef, is passed to readFileRecord
                // together with the record address inside the file.
                error = m_protocolStack.readFileRecord(slaveAddr, referenceType, len, addr, data, cnt);
                while ((error == TCP_IO_ERR) && (retryCnt > 0))
                {
                    try
                    {
                        Close();
                        Thread.Sleep(1000);
                        Open();

                        error = m_protocolStack.readFileRecord(slaveAddr, referenceType, len, addr, data, cnt);
                        retryCnt--;
                    }
                    catch
                    {
                        retryCnt--;
                    }
                }
                if (error == TCP_NO_ERR)
                {
                    for (int i = 0; i < cnt; i++)
                    {
                        byteArr[(startIndex + i) * 2 + 1] = (byte)(data[i] & 0xFF);
                        byteArr[(startIndex + i) * 2] = (byte)(data[i] >> 8);
                    }
                    startIndex += cnt;
                    endRef -= cnt;
                    startRef += cnt;
                }
                else
                {
                    HandleError(error, "ReadFile");
                }
            }
            // Every chunk has been unpacked here, because any error before this point has already
            // thrown.
            return byteArr;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the First Node to start scanning for units.
        /// </summary>
        public int FirstNode { get { try { return Int32.Parse(m_Settings[FIRSTNODE]); } catch { return Int32.Parse(TCP_FIRSTNODE); } } }
        /// <summary>
        /// Gets the Last Node to scan for units.
        /// </summary>
        public int LastNode { get { try { return Int32.Parse(m_Settings[LASTNODE]); } catch { return Int32.Parse(TCP_LASTNODE); } } }
        /// <summary>
        /// Enables or disables the network scanning.
        /// </summary>
        public bool RefreshNetwork { get { return m_Settings[NETWORKSCAN] == TCP_NETWORKSCAN; } }
        /// <summary>
        /// Gets the refresh rate used to identify unknown units.
        /// </summary>
        public int RefreshRate { get { try { return Int32.Parse(m_Settings[REFRESHRATE]); } catch { return Int32.Parse(TCP_REFRESHRATE); } } }
        /// <summary>
        /// Gets the refresh rate used to identify network units.
        /// </summary>
        public int ConnectionRefreshRate { get { try { return Int32.Parse(m_Settings[CONNECTEDREFRESHRATE]); } catch { return Int32.Parse(TCP_CONNECTEDREFRESHRATE); } } }

        #endregion

    }
}
