/*
 * Converts between a product key string and the settings it carries: access level, product type,
 * password and four feature flags. Each key character stands for 5 bits, given by its position in
 * a 32-character alphabet; the bits, lowest first, form a flag byte, two access bytes, a type
 * length, the type text and then the password. The string constructor decodes the key and compares
 * a 4-bit checksum to set Valid, while Encrypt builds the same layout from the properties and
 * encodes it back.
 */
using System;
using Tools;

namespace CoreModules
{
    /// <summary>
    /// A simple wrapper for the product key to allow simplier access to the product key data.
    /// </summary>
    public class ProductKey
    {
        #region Private Data
        /// <summary>
        /// Bit values in the low nibble of the flag byte; the high nibble holds the checksum.
        /// </summary>
        private enum FLAGS
        {
            PermanentKey = 1,
            DownloadParmDef = 2,
            ImportXml = 4,
            IndividualType = 8

        }

        /// <summary>
        /// Byte positions in the decoded key; TYPE is where the type text starts, and the password
        /// follows it directly.
        /// </summary>
        private enum PRODKEY
        {
            FLAG,
            ACCESS_L,
            ACCESS_H,
            TYPE_LEN,
            TYPE
        }

        /// <summary>
        /// A character's index in this string is its 5-bit value, so decoding and Encrypt both
        /// depend on the same 32 characters in the same order.
        /// </summary>
        private static string m_EncStr = "T3IORVB6KDPS1E2MA9YUWNJQLZXFGHC8";
        private int m_Access;
        private bool m_DownloadParameterDefinitions;
        private bool m_importXml;
        private bool m_individualType;
        private bool m_ValidKey = false;
        private string m_ProductType = "";
        private string m_Password = "";
        private bool m_PermanentKey = true;
        #endregion

        #region Constructors

        public ProductKey(string key)
        {
            // Keys of four characters or fewer are rejected, leaving every field at its default
            // and Valid false.
            if (key.Length <= 4)
                return;
            byte[] lKey = new byte[key.Length];
            Array.Clear(lKey, 0, lKey.Length);
            int index;
            int bit = 0;
            int temp = 0;
            int byteslen = 0;
            int ilen = 0;
            int i = 0;
            // Each pass builds one byte: bit is that byte's first bit and i = bit / 5 is the
            // character holding it. For byte 1, bit is 8, so it takes the top 2 bits of character
            // 1, all of character 2 shifted left by 2, and the low bit of character 3 shifted left
            // by 7.
            while (i < key.Length)
            {
                index = m_EncStr.IndexOf(key[i++]);
                // A character outside the alphabet ends decoding with Valid false.
                if (index >= 0)
                {
                    temp = (index >> (bit % 5));
                    if (i < key.Length)
                    {
                        index = m_EncStr.IndexOf(key[i++]);
                        if (index < 0)
                            return;
                        temp |= (index << (5 - (bit % 5)));
                    }
                    // A third character is needed only when bit % 5 is 3 or 4, where the first two
                    // characters give just 7 or 6 bits; i is not advanced because that character
                    // also starts the next byte.
                    if ((i < key.Length) && ((10 - (bit % 5)) < 8))
                    {
                        index = m_EncStr.IndexOf(key[i]);
                        if (index < 0)
                            return;
                        temp |= (index << (10 - (bit % 5)));
                    }
                    // Bits above 8 are masked off here; the next pass re-reads them by restarting
                    // at i = bit / 5.
                    lKey[byteslen++] |= (byte)(temp & 0xff);
                    bit = byteslen * 8;
                    i = bit / 5;
                }
                else
                    return;
            }
            // ilen counts the whole bytes in the key: 8 characters give 40 bits and ilen 5. A 9th
            // character makes a partial sixth byte that must be zero, so nonzero padding bits
            // reject the key.
            ilen = (key.Length * 5) / 8;
            if ((ilen < byteslen) && (lKey[ilen] != 0))
                return;
            int typeLen = lKey[(int)PRODKEY.TYPE_LEN];
            if (typeLen >= ilen)
                return;
            System.IO.Path.GetInvalidFileNameChars();
            i = 4;
            // Type and password characters must be 7-bit and not control characters; any other
            // character ends decoding with Valid false.
            while (i < typeLen + 4)
            {
                char c = (char)lKey[i];
                m_ProductType += c;
                if (char.IsControl(c) || 0 != (c & 0x80))
                    return;
                ++i;
            }
            if (typeLen >= ilen)
                return;
            // The password runs from the end of the type text to the last whole byte, so its
            // length follows from the key length.
            i = typeLen + (int)PRODKEY.TYPE;
            while (i < ilen)
            {
                char c = (char)lKey[i];
                m_Password += c;
                if (char.IsControl(c) || 0 != (c & 0x80))
                    return;
                ++i;
            }
            // The checksum sits in the flag byte's high nibble and is cleared before summing,
            // which matches Encrypt summing before writing it; only the low 4 bits of the sum are
            // compared.
            int j = (lKey[(int)PRODKEY.FLAG] >> 4);
            lKey[(int)PRODKEY.FLAG] &= 0x0f;
            int k = 0;
            i = 0;
            while (i < ilen)
                k += lKey[i++];
            k &= 0x0f;
            m_ValidKey = j == k;
            // Access is stored low byte first: bytes 0x02 then 0x01 give 0x0102.
            m_Access = lKey[(int)PRODKEY.ACCESS_L] | (lKey[(int)PRODKEY.ACCESS_H] << 8);
            m_PermanentKey = 0 != (lKey[(int)PRODKEY.FLAG] & 1);
            m_DownloadParameterDefinitions = 0 != (lKey[(int)PRODKEY.FLAG] & 2);
            m_importXml = 0 != (lKey[(int)PRODKEY.FLAG] & 4);
            m_individualType = 0 != (lKey[(int)PRODKEY.FLAG] & 8);

        }

        /// <summary>
        /// Starts with Valid false, PermanentProductKey true and an empty type and password, ready
        /// for the setters and Encrypt.
        /// </summary>
        public ProductKey()
        {
        }

        #endregion

        #region Public Functions

        public string Encrypt()
        {
            int TypeLen = m_ProductType.Length;
            // The buffer holds the 4 header bytes plus one byte per type and password character,
            // each character stored as its low byte.
            byte[] lKey = new byte[((TypeLen + m_Password.Length) + (int)PRODKEY.TYPE)];
            lKey[(int)PRODKEY.TYPE_LEN] = (byte)TypeLen;
            int i = 0;
            for (int j = (int)PRODKEY.TYPE; j < (TypeLen + (int)PRODKEY.TYPE); ++j)
                lKey[j] = (byte)m_ProductType[i++];
            i = 0;
            for (int j = TypeLen + (int)PRODKEY.TYPE; j < lKey.Length; ++j)
                lKey[j] = (byte)m_Password[i++];
            lKey[(int)PRODKEY.ACCESS_L] = (byte)m_Access;
            lKey[(int)PRODKEY.ACCESS_H] = (byte)(m_Access >> 8);
            lKey[(int)PRODKEY.FLAG] = 0;
            lKey[(int)PRODKEY.FLAG] |= (byte)(m_PermanentKey ? (int)FLAGS.PermanentKey : 0);
            lKey[(int)PRODKEY.FLAG] |= (byte)(m_DownloadParameterDefinitions ? (int)FLAGS.DownloadParmDef : 0);
            lKey[(int)PRODKEY.FLAG] |= (byte)(m_importXml ? (int)FLAGS.ImportXml : 0);
            lKey[(int)PRODKEY.FLAG] |= (byte)(m_individualType ? (int)FLAGS.IndividualType : 0);
            // Example: flag 0x05, access 0x10 0x00, type length 1 and type 'A' (0x41) sum to 87
            // (0x57); only the low nibble 7 survives the shift and byte cast, so the flag byte
            // becomes 0x75, which decodes to checksum 7 and flags 5.
            int chksum = 0;
            foreach (byte b in lKey)
                chksum += b;
            lKey[(int)PRODKEY.FLAG] |= (byte)(chksum << 4);
            int bit = 0;
            int temp = 0;
            string strenc = "";
            i = 0;
            // Emits one character per 5 bits, lowest bits first, so 5 bytes give 8 characters. A
            // group that starts above bit 3 of a byte spills into the next byte, so i advances
            // early; past the last byte the missing high bits are zero.
            while (i < lKey.Length)
            {
                temp = lKey[i] >> (bit % 8);
                if ((bit % 8) > 3)
                {
                    ++i;
                    if (i < lKey.Length)
                        temp |= lKey[i] << (8 - (bit % 8));
                }
                strenc += m_EncStr[temp & 0x1f];
                bit += 5;
                // A group that ends exactly on a byte boundary caused no early advance, so i moves
                // on here.
                if ((bit % 8) == 0)
                    ++i;
            }
            return strenc;
        }
        #endregion

        #region Public Properties
        public int Access
        {
            get { return m_Access; }
            set { m_Access = value; }
        }

        public string ProductType
        {
            get { return m_ProductType; }
            set { m_ProductType = value; }
        }

        /// <summary>
        /// Gets the correct ID for this type.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public string ProductTypeID(string type)
        {
            // With the individual-type flag set, each unit type gets its own ID; otherwise every
            // type using this key shares the key's product type.
            return m_individualType ? type : m_ProductType;
        }
        public string ProductPassword
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        public bool DownloadParameterDefinitions
        {
            get { return m_DownloadParameterDefinitions; }
            set { m_DownloadParameterDefinitions = value; }
        }

        public bool ImportXmlDefinitions
        {
            get { return m_importXml; }
            set { m_importXml = value; }
        }

        public bool PermanentProductKey
        {
            get { return m_PermanentKey; }
            set { m_PermanentKey = value; }
        }

        public bool IndividualType
        {
            get { return m_individualType; }
            set { m_individualType = value; }
        }

        public bool Valid
        {
            get { return m_ValidKey; }
        }

        /// <summary>
        /// The password must be at most 16 characters; their low bytes fill the start of the array
        /// and the rest stays zero.
        /// </summary>
        public byte[] Key
        {
            get
            {
                int i = 0;
                byte[] lKey = new byte[16] {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
                foreach (char c in m_Password)
                    lKey[i++] = (byte)c;
                return lKey;
            }
        }
        #endregion
    }
}
