/*
 * Describes how one parameter value is laid out in a ParameterDataItem and converts it in both
 * directions. The constructor parses a letter string into a value kind, a byte size, and signed,
 * byte order and word swap flags. Min, Max and Size report on that kind. GetObject, GetDouble and
 * SetObject pass the flags to the item's GetBytes and SetBytes and convert the bytes with
 * BitConverter or Convert. An unknown letter raises UnknownParameterDataTypeException, which Min
 * and Max also throw for a kind their switch does not list.
 */
using System;
using System.Text;

namespace Tools
{
    /// <summary>
    /// Exception thrown when unkown parameter data type is encountered
    /// </summary>
    public class UnknownParameterDataTypeException : Exception
    {
        public UnknownParameterDataTypeException()
        {
        }
    }

    /// <summary>
    /// Defaults describe a signed two-byte INT with the byte order flag true and no word swap; the
    /// constructor changes only what its letters name.
    /// </summary>
    public class ParameterDataType
    {
        private Boolean m_unsigned = false;
        /// <summary>
        /// Set only by a W letter and only passed on to GetBytes and SetBytes; no property exposes
        /// it.
        /// </summary>
        private Boolean m_workSwap = false;
        /// <summary>
        /// True unless the type string contains R, and passed as the byte order argument of every
        /// GetBytes and SetBytes call.
        /// </summary>
        private Boolean m_bigIndian = true;

        private int m_size = 2;
        private DataType m_type = DataType.INT;

        /// <summary>
        /// Creates a new ParamterDataType object
        /// </summary>
        /// <param name="dataTypeStr">Datatype string specifier, one letter per flag. For example: "RUI"</param>
        public ParameterDataType(String dataTypeStr)
        {
            // Letters are matched after upper-casing, so "rui" equals "RUI". A null string throws
            // NullReferenceException here, and an empty one keeps all defaults.
            String dataTypeStrLocal = dataTypeStr.ToUpper();
            for (int i = 0; i < dataTypeStrLocal.Length; i++)
            {
                switch ((DataType)dataTypeStrLocal[i])
                {
                    case DataType.BIG_INDIAN:
                        m_bigIndian = false;
                        break;
                    case DataType.CHAR:
                        m_type = DataType.CHAR;
                        break;
                    case DataType.STRING:
                        m_type = DataType.STRING;
                        break;
                    case DataType.ANSISTRING:
                        m_type = DataType.ANSISTRING;
                        m_size = 1;
                        break;
                    case DataType.DATETIME:
                        m_type = DataType.DATETIME;
                        m_size = 4;
                        break;
                    case DataType.INT:
                        m_type = DataType.INT;
                        break;
                    case DataType.LONG:
                        m_type = DataType.LONG;
                        m_size = 4;
                        break;
                    case DataType.UNSIGNED:
                        m_unsigned = true;
                        break;
                    case DataType.DOUBLE:
                        m_size = 8;
                        m_type = DataType.DOUBLE;
                        break;
                    case DataType.FLOAT:
                        m_size = 4;
                        m_type = DataType.FLOAT;
                        break;
                    case DataType.BYTE:
                        m_size = 1;
                        m_type = DataType.BYTE;
                        break;
                    case DataType.WORDSWAP:
                        m_workSwap = true;
                        break;
                    case DataType.OBJECT:
                        m_type = DataType.OBJECT;
                        break;
                    default:
                        // Any other character, including a space or digit, stops parsing.
                        throw new UnknownParameterDataTypeException();
                }
            }
        }

        /// <summary>
        /// The minimum representable value of the datatype
        /// </summary>
        public object Min
        {
            get
            {
                // Returns boxed values of different CLR types per kind (Int16, UInt16, Int32,
                // UInt32, SByte, Byte, Single, Double, Char, DateTime), and an int 0 for the
                // string and object kinds, so callers must convert before comparing.
                switch (m_type)
                {
                    case DataType.CHAR:
                        return char.MinValue;
                    case DataType.OBJECT:
                        return 0;
                    case DataType.STRING:
                        return 0;
                    case DataType.ANSISTRING:
                        return 0;
                    case DataType.DATETIME:
                        return DateTime.MinValue;
                    case DataType.INT:
                        if (!m_unsigned)
                            return (Int16.MinValue);
                        else
                            return (UInt16.MinValue);
                    case DataType.LONG:
                        if (!m_unsigned)
                            return Int32.MinValue;
                        else
                            return UInt32.MinValue;
                    case DataType.DOUBLE:
                        return Double.MinValue;
                    case DataType.FLOAT:
                        return Single.MinValue;
                    // BYTE reports SByte or Byte limits, while GetObject returns the same byte
                    // widened to Int16 or UInt16.
                    case DataType.BYTE:
                        if (!m_unsigned)
                            return SByte.MinValue;
                        else
                            return Byte.MinValue;
                    // Reached only when m_type holds a flag letter such as UNSIGNED, which the
                    // constructor never stores but the DataType setter can.
                    default:
                        throw new UnknownParameterDataTypeException();
                }

            }
        }

        /// <summary>
        /// The maximum representable value of the datatype
        /// </summary>
        public object Max
        {
            get
            {
                // Mirrors Min with the same boxed types; the string and object kinds report 0, so
                // they carry no usable range.
                switch (m_type)
                {
                    case DataType.CHAR:
                        return char.MaxValue;
                    case DataType.STRING:
                        return 0;
                    case DataType.ANSISTRING:
                        return 0;
                    case DataType.OBJECT:
                        return 0;
                    case DataType.DATETIME:
                        return DateTime.MaxValue;
                    case DataType.INT:
                        if (!m_unsigned)
                            return Int16.MaxValue;
                        else
                            return UInt16.MaxValue;
                    case DataType.LONG:
                        if (!m_unsigned)
                            return Int32.MaxValue;
                        else
                            return UInt32.MaxValue;
                    case DataType.DOUBLE:
                        return Double.MaxValue;
                    case DataType.FLOAT:
                        return Single.MaxValue;
                    case DataType.BYTE:
                        if (!m_unsigned)
                            return SByte.MaxValue;
                        else
                            return Byte.MaxValue;
                    default:
                        throw new UnknownParameterDataTypeException();
                }
            }
        }

        /// <summary>
        /// The byte size of the datatype
        /// </summary>
        public int Size
        {
            // Fixed at construction; the DataType setter does not update it.
            get
            {
                return m_size;
            }
        }
        /// <summary>
        /// Determines the value of an object at the index specified from parameter data
        /// </summary>
        /// <param name="obj">Data container</param>
        /// <param name="arrayIndex">Array index</param>
        /// <returns>The value of the object at the index</returns>
        public object GetObject(ParameterDataItem obj, int arrayIndex, int len)
        {
            // Each numeric case asks obj for exactly its width in bytes starting at arrayIndex,
            // then decodes them with BitConverter, which reads the array in the machine's byte
            // order. len is used only by the two string kinds.
            switch (m_type)
            {
                case DataType.INT:
                    if (m_unsigned)
                        return BitConverter.ToUInt16(obj.GetBytes(arrayIndex, 2, m_bigIndian, m_workSwap), 0);
                    else
                        return BitConverter.ToInt16(obj.GetBytes(arrayIndex, 2, m_bigIndian, m_workSwap), 0);
                case DataType.LONG:
                    if (m_unsigned)
                        return BitConverter.ToUInt32(obj.GetBytes(arrayIndex, 4, m_bigIndian, m_workSwap), 0);
                    else
                        return BitConverter.ToInt32(obj.GetBytes(arrayIndex, 4, m_bigIndian, m_workSwap), 0);
                case DataType.FLOAT:
                    return BitConverter.ToSingle(obj.GetBytes(arrayIndex, 4, m_bigIndian, m_workSwap), 0);
                case DataType.DOUBLE:
                    return BitConverter.ToDouble(obj.GetBytes(arrayIndex, 8, m_bigIndian, m_workSwap), 0);
                // Reads at most len two-byte characters, advancing arrayIndex by 2 each time and
                // stopping at the first zero character. For example, len 4 over 'A', 'B', 0, 'C'
                // yields "AB" after three reads.
                case DataType.STRING:
                    String resultStr = "";
                    char readChar;
                    for (int i = 0; i < len; i++)
                    {
                        readChar = BitConverter.ToChar(obj.GetBytes(arrayIndex, 2, m_bigIndian, m_workSwap), 0);
                        arrayIndex += 2;
                        if (readChar == 0)
                            break;
                        resultStr += readChar;
                    }
                    return resultStr;
                        // Fetches all len bytes in one call and maps each byte to the char with
                        // the same code (0 to 255), stopping at the first zero byte; len 0 returns
                        // an empty string.
                        case DataType.ANSISTRING:
                    string resultStr2 = "";
                    char readChar2;
                    byte[] ptr = obj.GetBytes(arrayIndex, len, m_bigIndian, m_workSwap);
                    for (int i = 0; i < len; i++)
                    {
                        readChar2 = Convert.ToChar(ptr[i]);

                        if (readChar2 == 0)
                            break;
                        resultStr2 += readChar2;
                    }
                    return resultStr2;
                case DataType.CHAR:
                    return BitConverter.ToChar(obj.GetBytes(arrayIndex, 2, m_bigIndian, m_workSwap), 0);
                // The single byte is widened: a signed read goes through SByte into Int16, so 0xFF
                // gives -1, while an unsigned read gives UInt16 255.
                case DataType.BYTE:
                    if (!m_unsigned)
                        return Convert.ToInt16((SByte)obj.GetBytes(arrayIndex, 1, m_bigIndian, m_workSwap)[0]);
                    else
                        return Convert.ToUInt16(obj.GetBytes(arrayIndex, 1, m_bigIndian, m_workSwap)[0]);
                case DataType.OBJECT:
                    return obj.Object;
                // DATETIME has no case here, so despite its size of 4 and its Min and Max it
                // returns null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Determines the value of an object at the index specified from parameter data
        /// </summary>
        /// <param name="obj">Data container</param>
        /// <param name="arrayIndex">Array index</param>
        /// <returns>The value of the object at the index</returns>
        public double GetDouble(ParameterDataItem obj, int arrayIndex)
        {
                return Convert.ToDouble(GetObject(obj,arrayIndex,1));
        }


        /// <summary>
        /// Sets the object value to the parameter data
        /// </summary>
        /// <param name="objval">The value to be set</param>
        /// <param name="obj">Data container</param>
        /// <param name="arrayIndex">Array index</param>
        public void SetObject(object objval, ParameterDataItem obj, int arrayIndex, int len)
        {
            // Mirrors GetObject: each value is converted to the kind's CLR type, turned into bytes
            // by BitConverter in machine order, and handed to SetBytes at arrayIndex with the same
            // flags.
            switch (m_type)
            {
                case DataType.INT:
                    // The unsigned path goes through Int64 and a cast, which in an unchecked
                    // context keeps the low 16 bits, so 70000 becomes 4464 and -1 becomes 65535.
                    // The signed path uses Convert.ToInt16 and throws OverflowException outside
                    // -32768 to 32767.
                    if (m_unsigned)
                        obj.SetBytes(arrayIndex, BitConverter.GetBytes((UInt16)Convert.ToInt64(objval)), m_bigIndian, m_workSwap);
                    else
                        obj.SetBytes(arrayIndex, BitConverter.GetBytes(Convert.ToInt16(objval)), m_bigIndian, m_workSwap);
                    break;
                case DataType.BYTE:
                    // Unsigned keeps the low 8 bits of the Int64 value, so 300 becomes 44. Signed
                    // requires -128 to 127 and stores the two's complement byte, so -1 is written
                    // as 255.
                    if(m_unsigned)
                        obj.SetBytes(arrayIndex, new Byte[] { (Byte)Convert.ToInt64(objval)}, m_bigIndian, m_workSwap);
                    else
                        obj.SetBytes(arrayIndex, new Byte[] { (Byte)Convert.ToSByte(objval) }, m_bigIndian, m_workSwap);
                    break;
                case DataType.LONG:
                    // Same pattern as INT at 32 bits: the unsigned cast wraps, while
                    // Convert.ToInt32 throws on overflow.
                    if (m_unsigned)
                        obj.SetBytes(arrayIndex, BitConverter.GetBytes((UInt32)Convert.ToInt64(objval)), m_bigIndian, m_workSwap);
                    else
                        obj.SetBytes(arrayIndex, BitConverter.GetBytes(Convert.ToInt32(objval)), m_bigIndian, m_workSwap);
                    break;
                case DataType.FLOAT:
                        obj.SetBytes(arrayIndex, BitConverter.GetBytes(Convert.ToSingle(objval)), m_bigIndian, m_workSwap);
                    break;
                case DataType.DOUBLE:
                    obj.SetBytes(arrayIndex, BitConverter.GetBytes(Convert.ToDouble(objval)), m_bigIndian, m_workSwap);
                    break;
                // Writes exactly len two-byte characters, padding with '\0' past the end of the
                // string and cutting longer strings. objval must be a String, since the as cast
                // yields null for anything else.
                case DataType.STRING:
                    String strval = objval as String;
                    for (int i = 0; i < len; i++)
                    {
                        char ch = '\0';
                        if(i < strval.Length)
                            ch = strval[i];
                        obj.SetBytes(arrayIndex, BitConverter.GetBytes(ch), m_bigIndian, m_workSwap);
                        arrayIndex += 2;
                    }
                    break;

                case DataType.ANSISTRING:
                    String strval2 = objval as String;

                    // lenset counts the characters written and lenval is the write position; a
                    // string longer than len is cut to its first len characters.
                    int lenset = 0;
                    int lenval = arrayIndex;
                    Byte[] convByte = new Byte[1];
                    // Writes len bytes padded with zeros; characters above 255 make Convert.ToByte
                    // throw. Positions start at arrayIndex.
                    while (lenset < len)
                    {
                        char ch = '\0';
                        if(lenset < strval2.Length)
                            ch = strval2[lenset];
                        lenset++;
                        convByte[0] = Convert.ToByte(ch);
                        obj.SetBytes(lenval, convByte, m_bigIndian, m_workSwap);
                        lenval++;
                    }
                    break;
                case DataType.CHAR:
                    obj.SetBytes(arrayIndex, BitConverter.GetBytes(Convert.ToChar(objval)), m_bigIndian, m_workSwap);
                    break;
                // OBJECT stores the value itself, while DATETIME, having no case, writes nothing.
                case DataType.OBJECT:
                    obj.Object = objval;
                    break;
            }
        }


        /// <summary>
        /// Replaces only the kind; Size and the flags stay as parsed, so switching INT to DOUBLE
        /// keeps a size of 2.
        /// </summary>
        public DataType DataType
        {
            get
            {
                return this.m_type;
            }
            set
            {
                this.m_type = value;
            }
        }

        /// <summary>
        /// Is the most significant byte stored first
        /// </summary>
        public Boolean BigIndian
        {
            get
            {
                return this.m_bigIndian;
            }
            // Takes effect on the next GetObject or SetObject call, since every read and write
            // passes m_bigIndian along.
            set
            {
                this.m_bigIndian = value;
            }
        }

        /// <summary>
        /// Is the datatype unsigned
        /// </summary>
        public Boolean Unsigned
        {
            get
            {
                return m_unsigned;
            }
            // Switches INT, LONG and BYTE between their signed and unsigned branches in Min, Max,
            // GetObject and SetObject; other kinds ignore it.
            set
            {
                this.m_unsigned = value;
            }
        }
    }


}
