/*
 * Named structure node of an IValue tree that holds child items and attribute definitions in two
 * dictionaries and serves as its own IAttributes. The path overloads split a dot-separated name,
 * skip the segment naming this structure and hand the rest to the matching child's Attributes. At
 * the last segment they read the requested attribute. Failures other than
 * ParameterMissingException are rethrown with the start of the @THIS attribute's XML as the
 * message. SetValue parses comma-separated bytes into a ParameterDataItem kept in
 * ParameterData.Values under this structure's name, creating that item on first use.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Tools
{
    public class ItemStruc: IValue, IAttributes
    {
        private int m_index;
        private int m_size;
        private int m_objSize;
        /// <summary>
        /// Defaults to 1, so the buffer built in SetValue holds one Size-byte element unless Len is
        /// set.
        /// </summary>
        private int m_len = 1;
        private int m_address;
        private int m_refresh;
        private int m_fileRef;

        private string m_objectName;
        /// <summary>
        /// Child items keyed by their own path segment; the path overloads index it directly, so an
        /// unknown segment raises KeyNotFoundException, which the catch blocks then wrap.
        /// </summary>
        private Dictionary<string, IValue> m_StrucItemMap = new Dictionary<string, IValue>();
        private Dictionary<string, IValue> m_AttributDefinitions = new Dictionary<string, IValue>();

        public ItemStruc(string Name)
        {
            m_objectName = Name;
        }

        #region accessors
        public Dictionary<string, IValue> Items
        {
            get { return m_StrucItemMap; }
        }

        public Dictionary<string, IValue> Attr
        {
            get { return m_AttributDefinitions; }
        }

        public IValue Item { get { return this; } }

        public int Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public int ObjSize
        {
            get { return m_objSize; }
            set { m_objSize = value; }
        }

        public int Len
        {
            get { return m_len; }
            set { m_len = value; }
        }

        public int Refresh
        {
            get { return m_refresh; }
            set { m_refresh = value; }
        }

        public int FileRef
        {
            get { return m_fileRef; }
            set { m_fileRef = value; }
        }

        /// <summary>
        /// Reading or setting DataType on a structure always throws InvalidOperationException.
        /// </summary>
        public DataType DataType
        {
            get { throw new InvalidOperationException(); }
            set { throw new InvalidOperationException(); }
        }

        public int Address
        {
            get { return m_address; }
            set { m_address = value; }
        }

        /// <summary>
        ///  Return array of items that has attribute
        /// </summary>
        /// <param name="attribute">Attribute to search for</param>
        /// <returns></returns>
        public IValue[] GetItems(string attribute, bool address)
        {
            return new IValue[0];
        }
        #endregion

        #region IValue Members

        public string Name
        {
            get { return m_objectName; }
        }

        public ObjType Type
        {
            get { return ObjType.STRUC; }
        }

        public int Index
        {
            get { return m_index; }
            set { m_index = value; }
        }

        /// <summary>
        /// Returns this, so child.Attributes calls made during the path walk reach a nested
        /// ItemStruc's own lookup methods.
        /// </summary>
        public IAttributes Attributes
        {
            get { return this; }
        }

        #endregion

        #region IAttributes Members

        /// <summary>
        /// Returns null rather than throwing when no definition has that name.
        /// </summary>
        public IValue Attribute(string attribute)
        {
            if (m_AttributDefinitions.ContainsKey(attribute))
                return m_AttributDefinitions[attribute];
            else
                return null;
        }

        public IValue Object(string objectName)
        {
            // A leading "." makes the first segment empty, standing in for this structure's name,
            // so the lookup starts at the second segment. At most 100 segments are split; the rest
            // stays in the last one.
            string[] nameParts = objectName.Trim().Insert(0, ".").Split(new char[] { '.' }, 100);
            return Object(nameParts, 1);
        }

        /// <summary>
        /// Resolves exactly one segment: the child named by objectName[level] when that index
        /// exists and is in the map, otherwise null.
        /// </summary>
        public IValue Object(String[] objectName, int level)
        {
            if (objectName.Length - level > 0 && m_StrucItemMap.ContainsKey(objectName[level]))
                return m_StrucItemMap[objectName[level++]];
            else
                return null;
        }

        /// <summary>
        /// Asks the named attribute definition for its "value"; Double and String below do the
        /// same.
        /// </summary>
        public object Object(string attribute, ParameterData ParamInfo)
        {
            return Attribute(attribute).Object("value", ParamInfo);
        }

        public double Double(string attribute, ParameterData ParamInfo)
        {
            return Attribute(attribute).Double("value", ParamInfo);
        }

        public string String(string attribute, ParameterData ParamInfo)
        {
            return Attribute(attribute).String("value", ParamInfo);
        }

        /// <summary>
        /// While segments remain after the incremented level, the matching child continues the walk
        /// with the same array and level; at the end, this structure's attribute is asked for
        /// itself by name.
        /// </summary>
        public object Object(string[] objectName, int level, string attribute, ParameterData ParamInfo)
        {
            try
            {
                // Each level first steps past the segment that named this structure, so a path
                // starts with this structure's own name. For "S.a.b", S looks up "a" and a nested
                // structure is given level 1.
                level++;
                // Example: parts [S, a] with attribute min: S reaches level 1 and delegates to a;
                // a reaches level 2, 2 - 2 = 0, so a returns its own min attribute.
                if (objectName.Length - level > 0)
                {
                    IValue item = m_StrucItemMap[objectName[level]];
                    if (item != null)
                        return item.Attributes.Object(objectName, level, attribute, ParamInfo);
                    // Reached only when the map holds a null entry for that name; the catch below
                    // wraps it like other failures.
                    throw new ArgumentNullException();
                }
                else
                    return Attribute(attribute).Object(attribute, ParamInfo);
            }
            catch (Exception ex)
            {
                // An exact type comparison: only ParameterMissingException itself passes through
                // unchanged, while its subclasses and all other exceptions are wrapped.
                if (ex.GetType() != typeof(ParameterMissingException) )
                {
                    // The new message is the first 80 characters of this structure's XML, or all
                    // of it if shorter, with the original as InnerException; if @THIS gives no
                    // XmlNode, the original is rethrown.
                    XmlNode node = Attr["@THIS"].Object(null, null) as XmlNode;
                    if (node != null)
                        throw new Exception(node.OuterXml.Substring(0, Math.Min(80, node.OuterXml.Length)), ex);
                    else
                        throw ex;
                }
                else
                    throw ex;
            }
        }

        /// <summary>
        /// Same walk as the object overload, ending in the attribute's Double conversion.
        /// </summary>
        public double Double(string[] objectName, int level, string attribute, ParameterData ParamInfo)
        {
            try
            {
                level++;
                if (objectName.Length - level > 0)
                {
                    IValue item = m_StrucItemMap[objectName[level]];
                    if (item != null)
                        return item.Attributes.Double(objectName, level, attribute, ParamInfo);
                    else
                        throw new ArgumentNullException();
                }
                else
                    return Attribute(attribute).Double(attribute, ParamInfo);
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(ParameterMissingException))
                {
                    XmlNode node = Attr["@THIS"].Object(null, null) as XmlNode;
                    if (node != null)
                        throw new Exception(node.OuterXml.Substring(0, Math.Min(80, node.OuterXml.Length)), ex);
                    else
                        throw ex;
                }
                else
                    throw ex;
            }
        }

        /// <summary>
        /// Same walk again, ending in the attribute's String form, with errors wrapped the same
        /// way.
        /// </summary>
        public string String(string[] objectName, int level, string attribute, ParameterData ParamInfo)
        {
            try
            {
                level++;
                if (objectName.Length - level > 0)
                {
                    IValue item = m_StrucItemMap[objectName[level]];
                    if (item != null)
                        return item.Attributes.String(objectName, level, attribute, ParamInfo);
                    else
                        throw new ArgumentNullException();
                }
                else
                    return Attribute(attribute).String(attribute, ParamInfo);
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(ParameterMissingException))
                {
                    XmlNode node = Attr["@THIS"].Object(null, null) as XmlNode;
                    if (node != null)
                        throw new Exception(node.OuterXml.Substring(0, Math.Min(80, node.OuterXml.Length)), ex);
                    else
                        throw ex;
                }
                else
                    throw ex;
            }
        }

        /// <summary>
        /// Unlike the one-argument Object lookup, no leading dot is added, so objectName starts
        /// with this structure's own name, which level 0 then skips; splitting stops at 100
        /// segments.
        /// </summary>
        public object Object(string objectName, string attribute, ParameterData ParamInfo)
        {
            string[] nameParts = objectName.Trim().Split(new char[] { '.' }, 100);
            return Object(nameParts, 0, attribute, ParamInfo);
        }

        public double Double(string objectName, string attribute, ParameterData ParamInfo)
        {
            string[] nameParts = objectName.Trim().Split(new char[] { '.' }, 100);
            return Double(nameParts, 0, attribute, ParamInfo);
        }

        public string String(string objectName, string attribute, ParameterData ParamInfo)
        {
            string[] nameParts = objectName.Trim().Split(new char[] { '.' }, 100);
            return String(nameParts, 0, attribute, ParamInfo);
        }

        #endregion

        #region IValue Members


        /// <summary>
        /// Passes the update to every child except dependson, and does nothing when this structure
        /// is itself dependson.
        /// </summary>
        public void Update(string attribute, ParameterData ParamInfo, IValue dependson)
        {
            if (this != dependson)
                foreach (IValue item in m_StrucItemMap.Values)
                    if (item != dependson)
                        item.Update(attribute, ParamInfo, dependson);
        }

        /// <summary>
        /// True when item is a direct child or any child, searched depth-first, reports a
        /// dependency; the loop stops at the first hit, and an empty structure returns false.
        /// </summary>
        public bool IsDependentOn(string attribute, IValue item)
        {
            bool result = false;
            foreach (IValue iitem in m_StrucItemMap.Values)
            {
                result = item == iitem;
                if (!result)
                    result = iitem.IsDependentOn(attribute, item);
                if (result)
                    break;
            }

            return result;
        }

        #endregion

        #region methods which are Object type speciffic

        /// <summary>
        /// Only a value whose exact type is string is accepted; any other type is out of range.
        /// </summary>
        public void SetValueSTRUC(object Value, ParameterData ParamInfo, ParameterDataItem dataItem)
        {
            // Stucture can only be assigned byte arrays (comma seperated bytes)
            if (Value.GetType() == typeof(String))
            {
                // Example: "10,20,255" gives three bytes written from offset 0; a piece above 255
                // or below 0 makes Convert.ToByte throw OverflowException, which SetValue turns
                // into ParameterOutOfRangeException, while non-numeric or empty pieces throw
                // FormatException, which passes through.
                string[] val_arr = (Value as string).Split(new char[]{','});
                // More pieces than dataItem.Data has bytes is rejected before any byte is written.
                if (val_arr.Length <= dataItem.Data.Length)
                {
                    byte[] arr = new byte[val_arr.Length];
                    for (int i = 0; i < val_arr.Length; i++ )
                        arr[i] = Convert.ToByte(val_arr[i]);
                    dataItem.SetBytes(0, arr);
                }
                else
                    throw new ParameterOutOfRangeException(m_objectName, Value);
            }
            else
                throw new ParameterOutOfRangeException(m_objectName, Value);
        }
        #endregion


        #region SetValue
        public void SetValue(object value, ParameterData ParamInfo)
        {
            try
            {
                ParameterDataItem dataItem;
                // Find value item and/or create if not exists
                if (!ParamInfo.Values.TryGetValue(m_objectName, out dataItem))
                {
                    // Len elements of Size bytes, plus one byte when Size is odd: Len 3 and Size 5
                    // give 15 + 1 = 16 bytes.
                    byte[] data = new byte[Attributes.Len *Attributes.Size + Attributes.Size %2];
                    Array.Clear(data, 0, data.Length);

                    // The new item is stored in Values before parsing, so a parse that fails still
                    // leaves the zeroed item there.
                    dataItem = new ParameterDataItem(data, 0x00, Address);
                    ParamInfo.Values[m_objectName] = dataItem;
                }
                SetValueSTRUC(value, ParamInfo, dataItem);
            }
            catch (OverflowException)
            {
                throw new ParameterOutOfRangeException(m_objectName, value);
            }
        }

        #endregion
    }
}
