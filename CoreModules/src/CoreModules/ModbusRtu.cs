/*
 * Drives a Modbus RTU serial link as master and exposes its port settings, register transfers,
 * file-record transfers and device identification to callers. The constructor loads every port
 * setting as text from a configuration section tied to the network name and registers the allowed
 * values for each. Open then reads an auto-connect flag and stored baud rates from an auto-check
 * XML file, validates the remaining settings and opens a fresh protocol stack, so Open must run
 * before any transfer. The transfer methods pack byte arrays into 16-bit registers, move them in
 * chunks of at most m_maxRegisters, and pass every nonzero stack result to HandleError, which
 * throws ProtocolException.
 */
namespace CoreModules
{
    #region using

    using Renrenia;
    using FieldTalk;
    using System;
    using System.Collections.Specialized;
    using System.Collections.Generic;
    using System.IO;

    using System.Xml;
    #endregion using

    public class ModbusRtu : IProtocol
    {
        /// <summary>
        /// Baud rate taken from the SelectedBDR entry when auto-connect is on; Open stores it here
        /// as text.
        /// </summary>
        string Auto_BaudRate = string.Empty;
        /// <summary>
        /// Names for identification object ids below 128, indexed by the id itself, so id 0 is
        /// "VendorName"; ids below 128 past the end of this list are stored under their number as
        /// text.
        /// </summary>
        readonly string[] OBJECTNAMES = { "VendorName", "ProductCode", "MajorMinorRevision", "VendorUrl", "ProductName", "ModelName", "UserApplicationName" };

        /// <summary>
        /// Names for object ids 128 and up, indexed by id minus 128, so id 130 maps to "CustomName"
        /// and id 132 or higher falls back to its number.
        /// </summary>
        readonly string[] PRIVATEOBJECTNAMES = { "UnitId", "ParameterFileAddress", "CustomName", "SubType" };
        /// <summary>
        /// Parallel to PRIVATEOBJECTNAMES: true means that object's value is decoded as 2-byte
        /// characters, which here applies only to CustomName.
        /// </summary>
        readonly bool[] ISOBJECTUNICODE = { false, false, true, false };
        /// <summary>
        /// Upper bound on registers per request; every read and write loop cuts a transfer into
        /// chunks of this size, and the scratch register arrays are allocated with this length.
        /// </summary>
        private int m_maxRegisters = 32;

        // auto connect flag read from the AutoCheckConfigFile
        string AutoConnectStatus = "False";
        #region constants

        #region ---------serial settings

        /// <summary>
        /// Fallback values the constructor passes to the configuration lookup when a setting is
        /// absent.
        /// </summary>
        private const string SERIAL_DATABITS = "8";
        private const string SERIAL_STOPBITS = "1";
        private const string SERIAL_BITSPRSECOND = "19200";
        private const string SERIAL_PARITY = "EVEN";
        private const string SERIAL_RS485 = "FALSE";
        private const string SERIAL_RETRYCOUNT = "1";
        private const string SERIAL_TIMEOUT = "1000";
        private const int SERIAL_MAXREGISTER = 32;
        private const string SERIAL_FIRSTNODE = "1";
        private const string SERIAL_LASTNODE = "2";
        private const string SERIAL_NETWORKSCAN = "ON";
        private const string SERIAL_REFRESHRATE = "20";
        private const string SERIAL_CONNECTEDREFRESHRATE = "2";

        /// <summary>
        /// Setting keys: the same strings name the elements in the configuration section, the
        /// entries in m_Settings and the entries in m_Options.
        /// </summary>
        private const string PROTOCOL = "COM_Protocol";
        private const string BITSPRSECOND = "COM_Baud";
        private const string DATABITS = "COM_DataBits";
        private const string PARITY = "COM_Parity";
        private const string STOPBITS = "COM_StopBits";
        private const string RS485 = "COM_RS485";
        private const string RETRYCOUNT = "COM_Retry";
        /// <summary>
        /// Protocol name carried by every ProtocolException this class throws.
        /// </summary>
        private const string PROTOCOLNAME = "Ftalk Modbus/RTU";

        private const string TIMEOUT = "COM_Timeout";
        private const string FIRSTNODE = "COM_FirstNode";
        private const string LASTNODE = "COM_LastNode";
        private const string NETWORKSCAN = "COM_NetworkScan";
        private const string REFRESHRATE = "COM_RefreshRate";

        #endregion ---------serial settings

        #region ---------protocol errors

        /// <summary>
        /// Result codes returned by the protocol stack. TYPE_IO_ERROR and TYPE_PROTOCOL_ERROR act
        /// as category bits that HandleError tests, for example 65 has bit 64 set and 130 has bit
        /// 128 set.
        /// </summary>
        private const int NO_ERROR = 0;
        private const int SERIAL_ARGUMENT_ERROR = 1;
        private const int SERIAL_PROTOCOL_NOT_OPEN = 2;
        private const int TYPE_IO_ERROR = 64;
        private const int SERIAL_PORT_IO_ERROR = 65;
        private const int SERIAL_NO_PORT = 66;
        private const int SERIAL_PORT_ALREADY_OPEN = 67;
        private const int SERIAL_PORT_IO_NO_ACCESS = 74;
        private const int TYPE_PROTOCOL_ERROR = 128;
        private const int PROTOCOL_PACKET_CHECKSUM_ERROR = 129;
        private const int PROTOCOL_PACKET_FRAME_ERROR = 130;
        private const int PROTOCOL_INVALID_REPLY = 131;
        private const int PROTOCOL_REPLY_TIMEOUT = 132;
        private const int PROTOCOL_SEND_TIMEOUT = 133;
        private const int PROTOCOL_EXCEPTION_RESPONSE = 160;
        private const int PROTOCOL_ILLEGAL_FUNCTION = 161;
        private const int PROTOCOL_ILLEGAL_DATA_ADDRESS = 162;
        private const int PROTOCOL_ILLEGAL_VALUE = 163;
        private const int PROTOCOL_SLAVE_FAILURE = 164;
        private const int GATEWAY_PATH_NOT_AVAILABLE = 170;
        private const int GATEWAY_TARGET_DEVICE_FAILED_TO_RESPOND = 171;

        #endregion ---------protocol errors

        #region ---------serial options

        /// <summary>
        /// Each options array has one of two shapes: a list of allowed values, or three numbers
        /// giving MIN, MAX and STEP as the comments below state.
        /// </summary>
        static object[] OPTIONS_DATABITS = new object[] { SERIAL_DATABITS }; // exactly 1 argument and that is default value
        static object[] OPTIONS_BITSPRSECOND = new object[] { "1200", "2400", "9600", "19200", "38400", "57600", "115200" };
        static object[] OPTIONS_STOPBITS = new object[] { SERIAL_STOPBITS, "2" };
        static object[] OPTIONS_PARITY = new object[] { "Even", "Odd", "None" };
        static object[] OPTIONS_RS485 = new object[] { "True", "False" };
        static object[] OPTIONS_RETRY = new object[] { 0, 10, 1 };  // MIN, MAX & STEP
        static object[] OPTIONS_TIMEOUT = new object[] { 500, 10000, 100 };  // MIN, MAX & STEP

        /// <summary>
        /// Node address ranges use the same MIN, MAX, STEP shape, bounded at 1 and 247.
        /// </summary>
        static object[] OPTIONS_FIRSTNODE = new object[] { 1, 247, 1 };
        static object[] OPTIONS_LASTNODE = new object[] { 1, 247, 1 };
        static object[] OPTIONS_NETWORKSCAN = new object[] { "ON", "OFF" };
        /// <summary>
        /// Refresh rate range in the same MIN, MAX, STEP shape.
        /// </summary>
        static object[] OPTIONS_REFRESHRATE = new object[] { 2, 65535, 60 };

        #endregion ---------serial options

        #endregion constants

        #region members

        /// <summary>
        /// Created in the constructor and replaced by a new instance on every Open, so timeout,
        /// retry and RS485 mode are applied to that new instance before its port is opened.
        /// </summary>
        private MbusSerialMasterProtocol m_protocolStack;
        /// <summary>
        /// Current setting values as text, keyed by the COM_ constants; SetSetting accepts only
        /// keys already present, so the constructor fixes the set of keys.
        /// </summary>
        private StringDictionary m_Settings;
        private Dictionary<string, object[]> m_Options;
        private string m_NetworkName;
        /// <summary>
        /// Name of the configuration section, built from the network name; for example "\\.\COM3"
        /// becomes "COM3_RTU".
        /// </summary>
        private string m_ConfigSettings;

        #endregion members

        #region constructors

        /// <summary>
        /// Loads each setting from the section for this network, using the SERIAL_ defaults where a
        /// value is missing, then registers the options list for each setting key.
        /// </summary>
        public ModbusRtu(string network)
        {
            m_Options = new Dictionary<string, object[]>();
            m_Settings = new StringDictionary();
            m_protocolStack = new MbusRtuMasterProtocol();
            m_NetworkName = network;
            // Only the exact prefix "\\.\" is removed, so a name without it keeps all its
            // characters before "_RTU" is appended.
            m_ConfigSettings = string.Format("{0}_RTU", m_NetworkName.Replace(@"\\.\", ""));
            SystemConfiguration config = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
            // The baud rate is read with no fallback; Open parses this value only when
            // auto-connect is off and the auto-check file has no baud entry for this network.
            m_Settings[BITSPRSECOND] = config.GetElement_NoDefault(m_ConfigSettings, BITSPRSECOND);
            m_Settings[DATABITS] = config.GetElement(m_ConfigSettings, DATABITS, SERIAL_DATABITS);
            m_Settings[PARITY] = config.GetElement(m_ConfigSettings, PARITY, SERIAL_PARITY);
            m_Settings[STOPBITS] = config.GetElement(m_ConfigSettings, STOPBITS, SERIAL_STOPBITS);
            m_Settings[RS485] = config.GetElement(m_ConfigSettings, RS485, SERIAL_RS485);
            m_Settings[RETRYCOUNT] = config.GetElement(m_ConfigSettings, RETRYCOUNT, SERIAL_RETRYCOUNT);

            m_Settings[TIMEOUT] = config.GetElement(m_ConfigSettings, TIMEOUT, SERIAL_TIMEOUT);
            m_Settings[FIRSTNODE] = config.GetElement(m_ConfigSettings, FIRSTNODE, SERIAL_FIRSTNODE);
            m_Settings[LASTNODE] = config.GetElement(m_ConfigSettings, LASTNODE, SERIAL_LASTNODE);
            m_Settings[NETWORKSCAN] = config.GetElement(m_ConfigSettings, NETWORKSCAN, SERIAL_NETWORKSCAN);
            m_Settings[REFRESHRATE] = config.GetElement(m_ConfigSettings, REFRESHRATE, SERIAL_REFRESHRATE);
            // Dictionary.Add throws on a repeated key, and each key is added exactly once here.
            m_Options.Add(BITSPRSECOND, OPTIONS_BITSPRSECOND);
            m_Options.Add(DATABITS, OPTIONS_DATABITS);
            m_Options.Add(STOPBITS, OPTIONS_STOPBITS);
            m_Options.Add(PARITY, OPTIONS_PARITY);
            m_Options.Add(RS485, OPTIONS_RS485);
            m_Options.Add(RETRYCOUNT, OPTIONS_RETRY);

            m_Options.Add(TIMEOUT, OPTIONS_TIMEOUT);
            m_Options.Add(FIRSTNODE, OPTIONS_FIRSTNODE);
            m_Options.Add(LASTNODE, OPTIONS_LASTNODE);
            m_Options.Add(NETWORKSCAN, OPTIONS_NETWORKSCAN);
            m_Options.Add(REFRESHRATE, OPTIONS_REFRESHRATE);
        }

        /// <summary>
        /// Reads up to objectLength characters of two bytes each starting at index, stopping at the
        /// first zero character. BitConverter.ToChar uses the platform's byte order. objectLength
        /// counts characters, so a caller holding a 10-byte field passes 5.
        /// </summary>
        private string GetUnicodeString(byte[] buffer, int index, int objectLength)
        {
            
            string str = "";
            {
                char chr;
                for (int i = 0; i < objectLength; i++)
                {
                    chr = BitConverter.ToChar(buffer, index);
                    index += 2;
                    if (chr == 0) break;
                    str += chr;
                }
            }
            return str;
        }

        
        /// <summary>
        /// Maps each byte straight to the char with the same code and stops at a zero byte or after
        /// objectLength bytes; bytes 'A', 'B', 0, 'C' with length 4 give "AB".
        /// </summary>
        private string GetAnsiString(byte[] buffer, int index, int objectLength)
        {
            string str = "";
            while (objectLength-- > 0)
            {
                char chr = (char)buffer[index++];
                if (chr == 0) break;
                str += chr;
            }
            return str;
        }

        public void logsForBDR()
        {
            
        }

        /// <summary>
        /// Repeats identification requests for one device category and stores each returned object
        /// in Identification under its name. The reply buffer holds the length minus one at [0],
        /// the conformity level at [1], a more-follows flag (0xFF) at [2], the next object id at
        /// [3], the object count at [4], then for each object its id, its length and its bytes.
        /// Requests continue from the reply's next object id until the device reports no more, or
        /// until findObjectId is present. A failing request throws from HandleError, leaving
        /// whatever was already stored in Identification.
        /// </summary>
        private void ReadDeviceIdentification(int slaveAddr, int readDeviceId, int nextObjectID,
                                              StringDictionary Identification, string findObjectId)
        {
            int error;
            int length;
            bool more = true;
            int j, i, objectLength, objectId;
            string objectValue, objectName;

            // Reply buffer handed to the stack; every offset read below lies inside these 300
            // bytes.
            byte[] buffer = new byte[300];

            while (more)
            {
                // The response time is captured before HandleError so that it is updated even when
                // the call is about to throw; after a reply timeout it is reset to 0.
                error = m_protocolStack.readDeviceIdentification(slaveAddr, readDeviceId, nextObjectID, buffer);
                if (error != PROTOCOL_REPLY_TIMEOUT)
                {
                    m_DeviceResponseTime = m_protocolStack.devResTime;
                }
                else
                {
                    m_DeviceResponseTime = 0;
                }
                HandleError(error, "ReadDeviceIdentification");
                // Used as the bound for object data: an object whose bytes would end past this
                // length is treated as an invalid reply.
                length = buffer[0] + 1;
                int conformityLevel = buffer[1];
                more = buffer[2] == 0xFF;
                nextObjectID = buffer[3];  // valid only if more == true
                int nrObjects = buffer[4];
                i = 0;
                j = 5;
                // Walks the object list; for example with buffer[5] = 0 and buffer[6] = 3, bytes 7
                // to 9 become the VendorName text and the next object starts at index 10.
                for (; i < nrObjects; i++)
                {
                    objectId = buffer[j++];
                    objectLength = buffer[j++];
                    if ((j + objectLength) > length)
                    {
                        // HandleError always throws for this code, so parsing stops at the first
                        // object that overruns the reply.
                        HandleError(PROTOCOL_INVALID_REPLY, "ReadDeviceIdentification");
                    }
                    // Ids below 128 are always decoded as single-byte text; ids from 128 use the
                    // private name and encoding tables.
                    if (objectId < 128)
                    {
                        objectValue = GetAnsiString(buffer, j, objectLength);
                        objectName = (objectId < OBJECTNAMES.Length) ? OBJECTNAMES[objectId] : objectId.ToString();
                    }
                    else
                        if ((objectId - 128) < PRIVATEOBJECTNAMES.Length)
                        {
                            objectName = PRIVATEOBJECTNAMES[objectId - 128];
                            if (ISOBJECTUNICODE[objectId - 128])
                            {
                                // The object length is in bytes, so halving it gives the number of
                                // 2-byte characters.
                                objectValue = GetUnicodeString(buffer, j, (objectLength / 2));
                            }
                            else
                            {
                                objectValue = GetAnsiString(buffer, j, objectLength);
                            }
                        }
                        else  // unknown object id
                        {
                            objectValue = GetAnsiString(buffer, j, objectLength);
                            objectName = objectId.ToString();
                        }
                    j += objectLength;
                    // A later object with the same name overwrites the earlier value;
                    // StringDictionary also stores keys in lowercase.
                    Identification[objectName] = objectValue;
                }
                // The search check runs only after a whole reply has been parsed; with a null or
                // empty findObjectId the loop runs until the more-follows flag is clear.
                if (!String.IsNullOrEmpty(findObjectId) && Identification.ContainsKey(findObjectId)) return;
            }
        }

        /// <summary>
        /// Stores bdrate as the text of an element named after the network under
        /// Configuration/AutoConnectNetwork in the auto-check XML file, then writes the file back.
        /// Any exception is caught here and not passed on.
        /// </summary>
        private static void AddNetworkNode(string networkName,string bdrate)
        {
            try
            {
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(fs);
                // Every backslash and dot is removed, so "\\.\COM3" becomes "COM3" and the element
                // is "COM3_RTU".
                string hashedNetworkName = networkName.Replace("\\", "");
                hashedNetworkName = hashedNetworkName.Replace(".", "");
                XmlElement node = xmldoc.CreateElement(hashedNetworkName+"_RTU");
                node.InnerText = bdrate;
                XmlNode xmlnode = xmldoc.SelectSingleNode("Configuration/AutoConnectNetwork");
                XmlNodeList nl = xmldoc.GetElementsByTagName(hashedNetworkName + "_RTU");
                // An existing element with that name is updated in place; otherwise the new
                // element goes before the last child of AutoConnectNetwork.
                if(nl.Count>0)// node is there then just update
                {
                    nl.Item(0).InnerText = bdrate;
                }
                else// add the new node
                {
                    xmlnode.InsertBefore(node, xmlnode.LastChild);
                }
                
                // The read stream is closed first, releasing its handle before Save reopens the
                // same file by path.
                fs.Close();
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");

            }
            catch (Exception ex)
            { }
        }
      
        /// <summary>
        /// Searches every AutoConnectNetwork element for a child named "checked" in any letter
        /// case; the first match decides, returning true only if its text is "TRUE" in any case. No
        /// match or any exception gives false.
        /// </summary>
        private static bool GetAutoConnectStatus()
        {
            try
            {
                //here for auto connect
                XmlDataDocument xmldocAutoConnect = new XmlDataDocument();
                XmlNodeList xmlnodeAutoConnect;
                int i = 0;

                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                xmldocAutoConnect.XmlResolver = null;
                xmldocAutoConnect.Load(fs);
                xmlnodeAutoConnect = xmldocAutoConnect.GetElementsByTagName("AutoConnectNetwork");

                for (i = 0; i <= xmlnodeAutoConnect.Count - 1; i++)
                {
                    for (int j = 0; j < xmlnodeAutoConnect[i].ChildNodes.Count; j++)
                    {
                        if (xmlnodeAutoConnect[i].ChildNodes.Item(j).Name.ToUpper() == "checked".ToUpper())
                        {
                            string Autoconnectvalue = xmlnodeAutoConnect[i].ChildNodes.Item(j).InnerText;                            
                            fs.Close();

                            if (Autoconnectvalue.ToUpper() == "TRUE")
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            { }
            return false;
        }



        #endregion constructors

        #region IProtocol Members

        /// <summary>
        /// Returns only for NO_ERROR and throws ProtocolException for every other code, so code
        /// after a call to it runs only on success. The message comes from the code, and the
        /// category from its bits: 65 gives "serial_port_io_err" with io_error, 160 gives
        /// protocol_error, and 1 or 2 have neither bit and give general_error.
        /// </summary>
        private void HandleError(int error, string function)
        {
            string msg = "";
            switch (error)
            {
                case NO_ERROR:
                    return;
                case SERIAL_ARGUMENT_ERROR:
                    msg = "serial_argument_error";  // ftalk error
                    break;
                case SERIAL_PROTOCOL_NOT_OPEN:
                    msg = "serial_protocol_not_open";  // ftalk error
                    break;
                case SERIAL_PORT_IO_ERROR:
                    msg = "serial_port_io_err";  // ftalk error
                    break;
                case SERIAL_NO_PORT:
                    msg = "serial_no_port";  // ftalk error
                    break;
                case SERIAL_PORT_ALREADY_OPEN:
                    msg = "serial_port_already_open";  // ftalk error
                    break;
                case SERIAL_PORT_IO_NO_ACCESS:  // Port access denied
                    msg = "serial_port_no_access";  // ftalk error
                    break;

                case PROTOCOL_PACKET_CHECKSUM_ERROR:
                    msg = "protocol_packet_checksum_error";  // ftalk error
                    break;
                case PROTOCOL_PACKET_FRAME_ERROR:
                    msg = "protocol_packet_frame_error";  // ftalk error
                    break;
                case PROTOCOL_INVALID_REPLY:
                    msg = "protocol_invalid_reply_error";  // ftalk error
                    break;
                case PROTOCOL_REPLY_TIMEOUT:
                    msg = "protocol_reply_timeout_error";  // ftalk error
                    break;
                case PROTOCOL_SEND_TIMEOUT:
                    msg = "protocol_send_timeout_error";  // ftalk error
                    break;

                case PROTOCOL_EXCEPTION_RESPONSE:
                    msg = "protocol_reply_exception_response";  // ftalk error
                    break;
                case PROTOCOL_ILLEGAL_FUNCTION:
                    msg = "protocol_illegal_function_response";  // ftalk error
                    break;
                case PROTOCOL_ILLEGAL_VALUE:
                    msg = "protocol_illegal_value_response";  // ftalk error
                    break;
                case PROTOCOL_ILLEGAL_DATA_ADDRESS:
                    msg = "protocol_illegal_data_address";  // ftalk error
                    break;
                case PROTOCOL_SLAVE_FAILURE:
                    msg = "protocol_slave_failure_response";  // ftalk error
                    break;
                case GATEWAY_PATH_NOT_AVAILABLE:
                    msg = "gateway_path_unavailable";  // ftalk error
                    break;
                case GATEWAY_TARGET_DEVICE_FAILED_TO_RESPOND:
                    msg = "gateway_target_device_failed_to_respond";  // ftalk error
                    break;
                default:
                    // Codes without their own case, including the bare category values 64 and 128,
                    // get a message carrying the number.
                    msg=String.Format("protocol_unknown_error: {0}", error);
                    break;
            }
            String name = "general_error";
            // The IO bit is tested first, so a code with both bits set would be reported as
            // io_error.
            if ((error & TYPE_IO_ERROR) > 0)
            {
                name = "io_error";
            }
            else if ((error & TYPE_PROTOCOL_ERROR) > 0)
            {
                name = "protocol_error";
            }
            throw new ProtocolException(msg, function, PROTOCOLNAME, m_NetworkName, name);
        }

        public string ProtocolName
        {
            get { return "Modbus/RTU"; }
        }

        /// <summary>
        /// Returns the same dictionary instance the class holds, so changes made through it affect
        /// this object.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object[]> Options
        {
            get { return m_Options; }
        }

        public StringDictionary Settings
        {
            get { return m_Settings; }
        }

        /// <summary>
        /// Writes a known setting to the configuration section and to m_Settings, then saves the
        /// configuration. Port parameters are applied only inside Open, so a change takes effect on
        /// the next Open. An unknown key throws with the key named in the message.
        /// </summary>
        public void SetSetting(string name, string value)
        {
            if (m_Settings.ContainsKey(name))
            {
                SystemConfiguration config = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;

                config.SetElement(m_ConfigSettings, name, value);
                m_Settings[name] = value;
                IsOpen();
                config.Save();
            }
            else
            {
                throw new ProtocolException("serial_argument_error", "SetSetting", PROTOCOLNAME, m_NetworkName,
                        string.Format("Invalid setting: {0}", name));
            }
        }

        /// <summary>
        /// Set by each identification request from the stack's response time and reset to 0 after a
        /// reply timeout; GetUnitIdentification reports the value left by the last request.
        /// </summary>
        private double m_DeviceResponseTime = 0;

        /// <summary>
        /// Requests extended identification (category 3) starting at object 0x80, the first private
        /// object, and stops once the UnitId entry is present. The last request's response time is
        /// added as text; any protocol error propagates.
        /// </summary>
        public StringDictionary GetUnitIdentification(int slaveAddr)
        {
            StringDictionary Identification = new StringDictionary();
            ReadDeviceIdentification(slaveAddr, 3, 0x80, Identification, PRIVATEOBJECTNAMES[0]);
            Identification["DeviceResponseTime"] = m_DeviceResponseTime.ToString();
            return Identification;
        }

        /// <summary>
        /// Basic identification (category 1 from object 0) must succeed or its exception reaches
        /// the caller. Regular (category 2 from object 3) and extended (category 3 from 0x80)
        /// requests are optional: their ProtocolException is dropped, keeping any objects already
        /// stored. Network name and node address are added before the reads.
        /// </summary>
        public StringDictionary GetTypeIdentification(int slaveAddr)
        {
            StringDictionary Identification = new StringDictionary();
            Identification["NetworkName"] = m_NetworkName;
            Identification["NodeAddress"] = slaveAddr.ToString();
            ReadDeviceIdentification(slaveAddr, 1, 0, Identification, null);
            try
            {
                ReadDeviceIdentification(slaveAddr, 2, 3, Identification, (null));
            }
            catch (ProtocolException) { }
            try
            {
                ReadDeviceIdentification(slaveAddr, 3, 0x80, Identification, (null));
            }
            catch (ProtocolException) { }
            return Identification;
        }

        /// <summary>
        /// Reads the auto-check XML file and sets AutoConnectStatus to the text of the first child
        /// of each AutoConnectNetwork element, whatever that child is named; with several such
        /// elements the last one wins. Exceptions are not caught here, so Open fails if the file
        /// cannot be opened or has no such child.
        /// </summary>
        public void getAutoConnectStatus()
        {
            //here for auto connect
            XmlDataDocument xmldocAutoConnect = new XmlDataDocument();
            XmlNodeList xmlnodeAutoConnect;
            int i = 0;

            FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            xmldocAutoConnect.XmlResolver = null;
            xmldocAutoConnect.Load(fs);
            xmlnodeAutoConnect = xmldocAutoConnect.GetElementsByTagName("AutoConnectNetwork");

            for (i = 0; i <= xmlnodeAutoConnect.Count - 1; i++)
            {
                AutoConnectStatus = xmlnodeAutoConnect[i].ChildNodes.Item(0).InnerText;
            }
            fs.Close();
        }

        /// <summary>
        /// Applies settings in a fixed order: auto-connect flag, new stack, baud rate, timeout,
        /// retry count, data bits, parity, stop bits and RS485 mode, then opens the port. Any
        /// invalid value throws ProtocolException before openProtocol runs. A port error is also
        /// thrown through HandleError.
        /// </summary>
        public void Open()
        {
            getAutoConnectStatus();       //get the value either auto connnect is true or false
            
            m_protocolStack = new MbusRtuMasterProtocol();
            int bits = 19200;

            try
            {
                // In auto-connect mode the SelectedBDR entry is used, and 19200 stays in place
                // when no such entry is found.
                if (AutoConnectStatus.ToUpper() == "TRUE")
                {
                    bits = GetSelectedBdr(bits);
                    Auto_BaudRate = bits.ToString();
                }
                else
                {
                    // Otherwise the baud stored for this network in the auto-check file wins, and
                    // the configured setting is used only when that entry is missing or empty.
                    string bdrate = GetBdr(m_NetworkName);
                    if (string.IsNullOrEmpty(bdrate))
                    {
                        bits = int.Parse(m_Settings[BITSPRSECOND]);
                    }
                    else
                    {
                        bits = int.Parse(bdrate);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ProtocolException("serial_argument_error", "Open", PROTOCOLNAME, m_NetworkName,
                        string.Format("Invalid format of bits per seconds: {0}", m_Settings[BITSPRSECOND]), ex);
            }

            int timeOut; 
            try
            {
                // Timeout and retry count are set on the stack before openProtocol.
                timeOut = int.Parse(m_Settings[TIMEOUT]);
                m_protocolStack.timeout = timeOut;

            }
            catch (Exception ex)
            {
                throw new ProtocolException("serial_argument_error", "Open", PROTOCOLNAME, m_NetworkName,
                        string.Format("Invalid format of bits timeout: {0}", m_Settings[TIMEOUT]), ex);
            }

            try
            {
                m_protocolStack.retryCnt = int.Parse(m_Settings[RETRYCOUNT]);
            }
            catch (Exception ex)
            {
                throw new ProtocolException("serial_argument_error", "Open", PROTOCOLNAME, m_NetworkName,
                        string.Format("Invalid format of retry count: {0}", m_Settings[RETRYCOUNT]), ex);
            }

            // Only the exact strings "7" and "8" are accepted for data bits.
            string databitsStr = m_Settings[DATABITS];
            int databits;
            switch (databitsStr)
            {
                case "7":
                    databits = 7;
                    break;
                case "8":
                    databits = 8;
                    break;
                default:
                    throw new ProtocolException("serial_argument_error", "Open", PROTOCOLNAME, m_NetworkName,
                        string.Format("Invalid Data Bits: {0}", databitsStr));
            }
            // Parity is matched without regard to case and converted to the codes openProtocol
            // takes: none 0, odd 1, even 2.
            string parityStr = m_Settings[PARITY];
            int parity;
            switch (parityStr.ToUpper())
            {
                case "NONE":
                    parity = 0;
                    break;
                case "EVEN":
                    parity = 2;
                    break;
                case "ODD":
                    parity = 1;
                    break;
                default:
                    throw new ProtocolException("serial_argument_error", "Open", PROTOCOLNAME, m_NetworkName,
                        string.Format("Unknown Parity: {0}", parityStr));
            }

            string stopBitsStr = m_Settings[STOPBITS];
            int stopBits;
            switch (stopBitsStr)
            {
                case "1":
                    stopBits = 1;
                    break;
                case "2":
                    stopBits = 2;
                    break;
                default:
                    throw new ProtocolException("serial_argument_error", "Open", PROTOCOLNAME, m_NetworkName,
                        string.Format("Invalid Stop Bits: {0}", stopBitsStr));
            }
            string rs485Str = m_Settings[RS485];
            // RS485 mode is matched without regard to case; any other text throws.
            switch (rs485Str.ToUpper())
            {
                case "TRUE":
                    m_protocolStack.enableRs485Mode(500);
                    break;
                case "FALSE":
                    m_protocolStack.enableRs485Mode(0);
                    break;
                default:
                    throw new ProtocolException("serial_argument_error", "Open", PROTOCOLNAME, m_NetworkName,
                    string.Format("Invalid RS485 mode: {0}", rs485Str));
            }

            // Example: a port that is already open returns 67, which HandleError throws as an
            // io_error.
            int error = m_protocolStack.openProtocol(m_NetworkName, bits, databits, stopBits, parity);
            HandleError(error, "Open");
        }

        /// <summary>
        /// Returns the number in the SelectedBDR child of AutoConnectNetwork, or baudRate unchanged
        /// when there is no such child, the file cannot be read or the text is not a number. The
        /// break leaves only the inner loop, so a later AutoConnectNetwork element can replace the
        /// value. The document is saved back after reading.
        /// </summary>
        private static int GetSelectedBdr(int baudRate)
        {
            try
            {
                XmlDataDocument xmldoc = new XmlDataDocument();             
                XmlNodeList xmlnode;
                int i = 0;
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                xmldoc.XmlResolver = null;
                xmldoc.Load(fs);
                xmlnode = xmldoc.GetElementsByTagName("AutoConnectNetwork");

                for (i = 0; i <= xmlnode.Count - 1; i++)
                {
                    for (int j = 0; j < xmlnode[i].ChildNodes.Count;j++ )
                    {
                        if(xmlnode[i].ChildNodes.Item(j).Name.ToUpper() == "SelectedBDR".ToUpper())
                        {
                            string SelectedBDR = xmlnode[i].ChildNodes.Item(j).InnerText;
                            baudRate = int.Parse(SelectedBDR);
                            break;
                        }
                    }
                }                

                fs.Close();
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");               
            }
            catch (Exception ex)
            { }

            return baudRate;
        }
     
        /// <summary>
        /// Sets the text "Tried" on the child named "BDR_" plus baudRate in each TriedBaudRate
        /// element, for example BDR_9600 for "9600". Only the first two children of each element
        /// are checked, and any exception is caught here.
        /// </summary>
        private static void AddBaudRate(string baudRate)
        {
            try
            { 
                XmlDataDocument xmldoc = new XmlDataDocument();
                XmlNodeList xmlnode;
                int i = 0;
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                xmldoc.XmlResolver = null;
                xmldoc.Load(fs);
                xmlnode = xmldoc.GetElementsByTagName("TriedBaudRate");
                for (i = 0; i <= xmlnode.Count - 1; i++)
                {
                    if (xmlnode[i].ChildNodes.Item(0).Name.ToString() == "BDR_" + baudRate)
                    {
                        xmlnode[i].ChildNodes.Item(0).InnerText = "Tried";
                    }
                    else if (xmlnode[i].ChildNodes.Item(1).Name.ToString() == "BDR_" + baudRate)
                    {
                        xmlnode[i].ChildNodes.Item(1).InnerText = "Tried";
                    }
                }
                fs.Close();
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Empties the text of the child named "BDR_" plus baudRate, using the same
        /// first-two-children lookup as AddBaudRate.
        /// </summary>
        private static void ClearBaudRate(string baudRate)
        {
            try
            {
                XmlDataDocument xmldoc = new XmlDataDocument();                
                XmlNodeList xmlnode;
                int i = 0;
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                xmldoc.XmlResolver = null;
                xmldoc.Load(fs);
                xmlnode = xmldoc.GetElementsByTagName("TriedBaudRate");

                for (i = 0; i <= xmlnode.Count - 1; i++)
                {
                    if (xmlnode[i].ChildNodes.Item(0).Name.ToString() == "BDR_" + baudRate)
                    {
                        xmlnode[i].ChildNodes.Item(0).InnerText = "";
                    }
                    else if (xmlnode[i].ChildNodes.Item(1).Name.ToString() == "BDR_" + baudRate)
                    {
                        xmlnode[i].ChildNodes.Item(1).InnerText = "";
                    }
                }
                fs.Close();
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Returns the text of the AutoConnectNetwork child whose name matches the network name
        /// with backslashes and dots removed plus "_RTU", compared without regard to case. It
        /// returns an empty string when no child matches or any exception occurs.
        /// </summary>
        private static string GetBdr(string network)
        {
            string bdr = string.Empty;

            try
            {
                XmlDataDocument xmldoc = new XmlDataDocument();
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                xmldoc.XmlResolver = null;
                xmldoc.Load(fs);
                XmlNodeList xmlnode = xmldoc.GetElementsByTagName("AutoConnectNetwork");
                string hashedNetworkName = network.Replace("\\", "");
                hashedNetworkName = hashedNetworkName.Replace(".", "");
                for (int i = 0; i <= xmlnode.Count - 1; i++)
                {
                    for (int j = 0; j < xmlnode[i].ChildNodes.Count; j++ )
                    {
                        if (xmlnode[i].ChildNodes.Item(j).Name.ToUpper() == hashedNetworkName.ToUpper() + "_RTU")
                        {                            
                            bdr = xmlnode[i].ChildNodes.Item(j).InnerText;
                            break;
                        }
                    }
                }
                fs.Close();
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
            }
            catch (Exception ex)
            { }
            return bdr;
        }

        List<string> bdr = new List<string>();
        private Dictionary<string, string> triedBD = new Dictionary<string, string>();


        /// <summary>
        /// Opens the current stack instance with the given baud rate and fixed framing; a
        /// non-numeric rate throws FormatException from int.Parse rather than ProtocolException.
        /// </summary>
        private void openProtocolTest(int dataBits, int parity, int stopBits, string br)
        {
            int error = m_protocolStack.openProtocol(m_NetworkName, int.Parse(br), dataBits, stopBits, parity);
            HandleError(error, "Open");
        }
        

        public void Close()
        {
            m_protocolStack.closeProtocol();
        }

        public bool IsOpen()
        {
            return m_protocolStack.isOpen();
        }

        /// <summary>
        /// refCnt counts bytes. Each pair is packed high byte first, and an odd last byte becomes a
        /// register by itself with that byte as its value. The first attempt uses a
        /// multiple-register write, or a single write when only one register is pending. If the
        /// device answers a multiple write with an illegal-function or exception response, every
        /// remaining register is written one at a time. If the single write draws such an answer,
        /// multiple writes of one register are used instead. Any other error throws.
        /// </summary>
        public void WriteMultipleRegisters(int slaveAddr, int startRef, byte[] byteArr, int refCnt)
        {
            int error = 0;
            int writeContCnt, i = 0;
            string function = "writeMultipleRegisters";
            int idx = 0;

            // Rounds the byte count up to whole registers: 5 bytes give 3 registers.
            int arrLength = refCnt / 2 + refCnt % 2;
            short[] regArr = new short[arrLength];
            short[] byteArrContainer = new short[m_maxRegisters];

            bool firstTime = true;
            bool firstTimeMul = true;

            for (i = 0; i < refCnt / 2; i++)
            {
                // Bytes 0x12 and 0x34 become the register 0x1234.
                regArr[i] = (short)((byteArr[i * 2] << 8) | byteArr[i * 2 + 1]);
            }
            if ((refCnt % 2) > 0)
            {
                regArr[i] = byteArr[i * 2];
            }

            while (arrLength > 0)
            {
                writeContCnt = (arrLength > m_maxRegisters) ? m_maxRegisters : arrLength;

                // A single write is chosen when just one register is pending or multiple writes
                // were refused, as long as single writes have not been refused themselves.
                if ((writeContCnt == 1 || firstTimeMul == false) && firstTime)
                {
                    writeContCnt = 1;
                    error = m_protocolStack.writeSingleRegister(slaveAddr, startRef, regArr[idx]);
                    if (error == NO_ERROR) { }
                    else
                    {
                        function = "writeSingleRegister";
                        // Only these two codes switch method and retry the same registers; every
                        // other error reaches HandleError below and throws.
                        if ((error == PROTOCOL_ILLEGAL_FUNCTION) || (error == PROTOCOL_EXCEPTION_RESPONSE))
                        {
                            firstTime = false;
                            continue;
                        }
                    }
                }
                else if (firstTimeMul == true)
                {
                    Array.Copy(regArr, idx, byteArrContainer, 0, writeContCnt);
                    error = m_protocolStack.writeMultipleRegisters(slaveAddr, startRef, byteArrContainer, writeContCnt);
                    if (error != NO_ERROR)
                    {
                        function = "writeMultipleRegisters";
                        if ((error == PROTOCOL_ILLEGAL_FUNCTION) || (error == PROTOCOL_EXCEPTION_RESPONSE))
                        {
                            firstTimeMul = false;
                            continue;
                        }
                    }
                }

                // After a success the source index, remaining count and register address all
                // advance together; with 70 registers and chunks of 32 the writes start at
                // startRef, startRef + 32 and startRef + 64.
                if (error == NO_ERROR)
                {
                    idx = idx + writeContCnt;
                    arrLength = arrLength - writeContCnt;
                    startRef = startRef + writeContCnt;
                }
                else
                {
                    HandleError(error, function);
                }
            }
        }

        /// <summary>
        /// refCnt counts bytes and is rounded up to whole registers, so refCnt 5 reads 3 registers
        /// into a 6-byte array. Each register is unpacked high byte first. Any error throws, so a
        /// partially read array is never returned.
        /// </summary>
        public byte[] ReadMultipleRegisters(int slaveAddr, int startRef, int refCnt)
        {
            int error = 0;
            byte[] byteArr = new byte[refCnt + (refCnt % 2)];
            short[] regArr = new short[m_maxRegisters];
            int readContCnt;
            int idx = 0;

            int arrLength = refCnt / 2 + refCnt % 2;
            while (arrLength > 0)
            {
                readContCnt = (arrLength > m_maxRegisters) ? m_maxRegisters : arrLength;
                error = m_protocolStack.readMultipleRegisters(slaveAddr, startRef, regArr, readContCnt);
                if (error == NO_ERROR)
                {
                    for (int i = 0; i < readContCnt; i++)
                    {
                        // Register 0x1234 becomes bytes 0x12 then 0x34; the casts keep only the
                        // low eight bits, so negative shorts unpack correctly.
                        byteArr[(idx + i) * 2 + 1] = (byte)(regArr[i] & 0XFF);
                        byteArr[(idx + i) * 2] = (byte)(regArr[i] >> 8);
                    }
                    idx = idx + readContCnt;
                    arrLength = arrLength - readContCnt;
                    startRef = startRef + readContCnt;
                    continue;
                }
                HandleError(error, "ReadMultipleRegisters");
            }
            return byteArr;
        }

        /// <summary>
        /// Writes bytes as registers into file records. startRef is a 1-based position that spans
        /// files of 10000 records each: the record is ((startRef - 1) % 10000) + 1 and the file is
        /// fileNumber plus (startRef - 1) / 10000. For example startRef 10005 with fileNumber 4
        /// writes record 5 of file 5. Bytes are packed as in WriteMultipleRegisters, and any error
        /// throws.
        /// </summary>
        public void WriteFile(int slaveAddr, int referenceType, int fileNumber, int startRef, byte[] byteArr, int refCnt)
        {
            int error = 0;
            // Scratch array sized to m_maxRegisters, into which each chunk is copied before the
            // call.
            short[] places = new short[m_maxRegisters];
            int arrLength = refCnt / 2 + refCnt % 2;
            short[] regArr = new short[arrLength];
            int count, idx = 0;

            if (regArr == null)
            {
                throw new ProtocolException("serial_argument_error", "writeFile", PROTOCOLNAME, m_NetworkName,
                        "Argument null (regArr==null).");
            }

            int i;
            for (i = 0; i < (refCnt / 2); i++)
            {
                regArr[i] = (short)((byteArr[i * 2] << 8) | byteArr[i * 2 + 1]);
            }
            if ((refCnt % 2) > 0)
            {
                regArr[i] = byteArr[i * 2];
            }

            while (arrLength > 0)
            {
                int adr = (((startRef - 1) % 10000) + 1);
                int fn = ((startRef - 1) / 10000) + fileNumber;

                count = (arrLength > m_maxRegisters) ? m_maxRegisters : arrLength;
                // A chunk is cut so it never runs past record 10000: starting at record 9990 with
                // 32 registers pending gives 11, covering 9990 to 10000, and the next chunk starts
                // at record 1 of the next file.
                if ((count + adr) > 10001)
                {
                    count = 10001 - adr;
                }
                Array.Copy(regArr, idx, places, 0, count);
                error = m_protocolStack.writeFileRecord(slaveAddr, referenceType, fn, adr, places, count);
                if (error == NO_ERROR)
                {
                    idx = idx + count;
                    arrLength = arrLength - count;
                    startRef = startRef + count;
                    continue;
                }
                HandleError(error, "WriteFile");
            }
        }

        /// <summary>
        /// Reads registers from file records with the same startRef to file and record mapping and
        /// 10000-record cut as WriteFile, unpacking each register high byte first. A reply timeout
        /// returns the array as filled so far, with unread bytes left at zero; any other error
        /// throws.
        /// </summary>
        public byte[] ReadFile(int slaveAddr, int referenceType, int fileNumber, int startRef, int refCnt)
        {
            int error = 0;
            byte[] byteArr = new byte[refCnt + (refCnt % 2)];
            short[] regArr = new short[m_maxRegisters];
            int count;
            int idx = 0;

            int arrLength = refCnt / 2 + refCnt % 2;
            while (arrLength > 0)
            {
                int adr = ((startRef - 1) % 10000) + 1;
                int fn = ((startRef - 1) / 10000) + fileNumber;

                count = (arrLength > m_maxRegisters) ? m_maxRegisters : arrLength;
                if ((count + adr) > 10001)
                {
                    count = 10001 - adr;
                }

                error = m_protocolStack.readFileRecord(slaveAddr, referenceType, fn, adr, regArr, count);
                if (error == NO_ERROR)
                {
                    for (int i = 0; i < count; i++)
                    {
                        byteArr[(idx + i) * 2 + 1] = (byte)(regArr[i] & 0XFF);
                        byteArr[(idx + i) * 2] = (byte)(regArr[i] >> 8);
                    }
                    idx = idx + count;
                    arrLength = arrLength - count;
                    startRef = startRef + count;
                }
                // After a successful chunk the error is 0, so HandleError returns and the loop
                // continues.
                if (error == PROTOCOL_REPLY_TIMEOUT)
                {
                    return byteArr;
                }
                HandleError(error, "ReadFile");
            }
            return byteArr;
        }

        /// <summary>
        /// Parses the stored first node address and falls back to 1 when the setting is missing or
        /// not a number.
        /// </summary>
        public int FirstNode
        {
            get
            {
                try
                {
                    return int.Parse(m_Settings[FIRSTNODE]);
                }
                catch { return int.Parse(SERIAL_FIRSTNODE); }
            }
        }

        /// <summary>
        /// Parses the stored last node address and falls back to 2 when the setting is missing or
        /// not a number.
        /// </summary>
        public int LastNode
        {
            get
            {
                try
                {
                    return int.Parse(m_Settings[LASTNODE]);
                }
                catch { return int.Parse(SERIAL_LASTNODE); }
            }
        }

        /// <summary>
        /// True only for the exact text "ON"; the comparison is case-sensitive, unlike the parity
        /// and RS485 checks in Open.
        /// </summary>
        public bool RefreshNetwork
        {
            get
            {
                return m_Settings[NETWORKSCAN] == SERIAL_NETWORKSCAN;
            }
        }

        /// <summary>
        /// Parses the stored refresh rate and falls back to 20 when the setting is missing or not a
        /// number.
        /// </summary>
        public int RefreshRate
        {
            get
            {
                try
                {
                    return int.Parse(m_Settings[REFRESHRATE]);
                }
                catch { return int.Parse(SERIAL_REFRESHRATE); }
            }
        }

        /// <summary>
        /// Always 2, taken from the constant rather than any stored setting.
        /// </summary>
        public int ConnectionRefreshRate
        {
            get { return int.Parse(SERIAL_CONNECTEDREFRESHRATE); }
        }


        #endregion
    }
}
