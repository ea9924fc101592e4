/*
 * Implements a named group node in a dot-separated tree of parameters, acting both as a value and
 * as its own attribute store. Child values are kept by segment name in one dictionary and the
 * group's own attributes in another. A lookup splits the path on dots, lets each PMGroup consume
 * the segment equal to the last part of its name, then hands the rest to the matching child
 * through Attributes, so resolution recurses group by group. Errors along the typed lookups are
 * wrapped with the start of the XmlNode stored under "@THIS", and Update and IsDependentOn walk
 * the children the same way.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Tools
{
    /// <summary>
    /// Index is the only layout property that is stored. Size, DataType, ObjSize, Len, Refresh,
    /// FileRef and Address throw InvalidOperationException, as do SetValue and the value readers
    /// that take no path.
    /// </summary>
    public class PMGroup : IValue,IAttributes
    {
        private int m_index;
        private string m_objectName;
        /// <summary>
        /// Last dot segment of the full name; it is the path segment a lookup must match to enter
        /// this group, and it is empty when the name is empty or ends in a dot.
        /// </summary>
        private string m_subDirName;

        /// <summary>
        /// Children keyed by their bare segment name, exposed through Items.
        /// </summary>
        private Dictionary<string, IValue> m_ParameterDefinitions = new Dictionary<string, IValue>();
        private Dictionary<string, IValue> m_AttributDefinitions = new Dictionary<string, IValue>();

        public PMGroup(String Name)
        {
            // Example: "Plant.Drive.Motor" gives m_subDirName "Motor" and keeps the full name in
            // m_objectName, while a name without dots is used whole.
            m_subDirName = Name.Split(new char[] { '.' })[Name.Split(new char[] { '.' }).Length - 1];
            m_objectName = Name;
        }

        public Dictionary<string, IValue> Items
        {
            get
            {
                return m_ParameterDefinitions;
            }
        }

        public Dictionary<string, IValue> Attr
        {
            get
            {
                return m_AttributDefinitions;
            }
        }

        public IValue Item
        {
            get
            {
                return this;
            }
        }

        public string Name
        {
            get
            {
                return m_objectName;
            }
        }

        public ObjType Type
        {
            get
            {
                return ObjType.PMGROUP;
            }
        }

        public int Index
        {
            get
            {
                return m_index;
            }
            set
            {
                m_index = value;
            }
        }

        public int Size
        {
            get
            {
                // Not Used
                throw new InvalidOperationException();
            }

            set
            {
                // Not Used
                throw new InvalidOperationException();
            }

        }

        public DataType DataType
        {
            get
            {
                // Not Used
                throw new InvalidOperationException();
            }

            set
            {
                // Not Used
                throw new InvalidOperationException();
            }

        }

        public int ObjSize
        {
            get
            {
                // Not Used
                throw new InvalidOperationException();
            }

            set
            {
                // Not Used
                throw new InvalidOperationException();
            }

        }
        public int Len
        {
            get
            {
                // Not Used
                throw new InvalidOperationException();
            }

            set
            {
                // Not Used
                throw new InvalidOperationException();
            }

        }

        public int Refresh
        {
            get
            {
                // Not Used
                throw new InvalidOperationException();
            }

            set
            {
                // Not Used
                throw new InvalidOperationException();
            }

        }

        public int FileRef
        {
            get
            {
                // Not Used
                throw new InvalidOperationException();
            }

            set
            {
                // Not Used
                throw new InvalidOperationException();
            }

        }

        /// <summary>
        /// Returns null rather than throwing for an unknown attribute name.
        /// </summary>
        public IValue Attribute(string attribute)
        {
            if (m_AttributDefinitions.ContainsKey(attribute))
                return m_AttributDefinitions[attribute];

            return null;
        }

        /// <summary>
        /// Trims the whole path, then splits it on dots into at most 100 segments, so any extra
        /// parts stay joined in the last segment.
        /// </summary>
        public IValue Object(string objectName)
        {
            return Object(objectName.Trim().Split(new char[] { '.' }, 100), 0);
        }

        /// <summary>
        /// Resolves a path to a value without reading an attribute, and here the group's own
        /// segment is optional. In a group whose last name part is Motor, both "Motor.Speed" and
        /// "Speed" find the child Speed, while "Motor" alone returns null rather than the group. An
        /// unknown segment gives null instead of an exception.
        /// </summary>
        public IValue Object(String[] objectName, int level)
        {

            IValue childobj = null;

            if (m_subDirName != "")
            {
                if ((objectName.Length - level) > 0 && m_subDirName.Equals(objectName[level].Trim()))
                    level++;
            }
            else
                if (objectName[level] == "")
            {
                // A group whose last name part is empty matches an empty leading segment, such as
                // in a path starting with a dot, and then becomes the result itself.
                childobj = this;
                level++;
            }

            // Child keys are compared untrimmed here, unlike the typed lookups below, which trim
            // each segment.
            if ((objectName.Length - level) > 0 && m_ParameterDefinitions.ContainsKey(objectName[level]))
            {
                childobj = m_ParameterDefinitions[objectName[level]];
                level++;
            }

            // Segments left after a found child go to that child's attribute store with level
            // already past the child's key, whereas the typed overloads pass level without
            // advancing it.
            if ((objectName.Length - level) > 0 && level > 0 && childobj != null)
            {
                return childobj.Attributes.Object(objectName, level);
            }

            return childobj;
        }

        public IAttributes Attributes
        {
            get
            {
                return this;
            }
        }

        public int Address
        {
            get
            {
                // Not Used
                throw new InvalidOperationException();
            }

            set
            {
                // Not Used
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// An empty path reads the attribute straight from Attr through the dictionary indexer, so
        /// an unknown name throws KeyNotFoundException. Otherwise the trimmed path is split as in
        /// Object(string).
        /// </summary>
        public object Object(String objectName, String attribute, ParameterData ParamInfo)
        {
           if(objectName == "")
               return m_AttributDefinitions[attribute].Object(attribute,ParamInfo);

            return Object(objectName.Trim().Split(new char[] { '.' }, 100), 0,attribute,ParamInfo);
        }
        /// <summary>
        /// Same routing as the Object overload above but ending in a double; the String overload
        /// below does the same for text.
        /// </summary>
        public double Double(String objectName, String attribute, ParameterData ParamInfo)
        {

            if (objectName == "")
                return m_AttributDefinitions[attribute].Double(attribute, ParamInfo);

            return Double(objectName.Trim().Split(new char[] { '.' }, 100), 0, attribute, ParamInfo);
        }
        public string String(String objectName, String attribute, ParameterData ParamInfo)
        {
            if (objectName == "")
                return m_AttributDefinitions[attribute].String(attribute, ParamInfo);
            
            return String(objectName.Trim().Split(new char[] { '.' }, 100), 0, attribute, ParamInfo);
        }
        public object Object(string attribute, ParameterData ParamInfo)
        {
            // Not used
            throw new InvalidOperationException();
        }
        public double Double(string attribute, ParameterData ParamInfo)
        {
             // Not used
            throw new InvalidOperationException();
        }
        public string String(string attribute, ParameterData ParamInfo)
        {
             // Not used
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Resolves a path strictly and reads one attribute at its end. This group must consume the
        /// next segment as its own name, or UnknownItemException is thrown. If a segment remains,
        /// the child found under its trimmed name receives the same level, so a child PMGroup
        /// checks that segment against its own name part. For example, with group "A.Motor", a
        /// child group named "A.Motor.Speed" stored under Speed, and path "Motor.Speed": Motor
        /// matches here and Speed is found and passed level 1. The child matches Speed, has no
        /// segments left, and reads its own attribute.
        /// </summary>
        public object Object(String[] objectName, int level, String attribute, ParameterData ParamInfo)
        {
            IValue childobj;
            XmlNode node;

            try
            {

                if (m_subDirName != "")
                {
                    if ((objectName.Length - level) > 0)
                    {
                        if (m_subDirName.Equals(objectName[level].Trim()))
                            level++;
                        else
                            throw new UnknownItemException(objectName[level]);
                    }
                    else
                        throw new UnknownItemException();
                }


                // A name with no matching child is an error here, unlike the null result of
                // Object(String[], int).
                if ((objectName.Length - level) > 0)
                {
                    if (m_ParameterDefinitions.TryGetValue(objectName[level].Trim(), out childobj))
                    {
                        return childobj.Attributes.Object(objectName, level, attribute, ParamInfo);
                    }
                    else
                        throw new UnknownItemException(objectName[level]);
                }

                return Attribute(attribute).Object(attribute, ParamInfo);
            }
            catch (Exception Ex)
            {
                // Any error other than exactly ParameterMissingException is rewrapped in an
                // ApplicationException whose message is the first 80 characters of the "@THIS"
                // node's OuterXml, or all of it if shorter, with the original as inner exception.
                // Because every group on the path does this, a deep failure arrives as a chain
                // with one XML excerpt per level. "@THIS" is read through the indexer, so it must
                // be present.
                if (!(Ex.GetType() == typeof(ParameterMissingException)) && (node = Attr["@THIS"].Object(null, null) as XmlNode) != null)
                    throw new ApplicationException((node.OuterXml.Substring(0, Math.Min(80, node.OuterXml.Length))), Ex);
                else
                    throw Ex;
            }
        }


        /// <summary>
        /// Same strict path walk and error wrapping as the Object overload, ending in the
        /// attribute's Double value.
        /// </summary>
        public double Double(String[] objectName, int level, String attribute, ParameterData ParamInfo)
        {
            IValue childobj;
            XmlNode node;

            try
            {

                if (m_subDirName != "")
                {
                    if ((objectName.Length - level) > 0)
                    {
                        if (m_subDirName.Equals(objectName[level].Trim()))
                            level++;
                        else
                            throw new UnknownItemException(objectName[level]);
                    }
                    else
                        throw new UnknownItemException();
                }


                if ((objectName.Length - level) > 0)
                {
                    if (m_ParameterDefinitions.TryGetValue(objectName[level].Trim(), out childobj))
                        return childobj.Attributes.Double(objectName, level, attribute, ParamInfo);
                    else
                        throw new UnknownItemException(objectName[level]);
                }

                return Attribute(attribute).Double(attribute, ParamInfo);
            }
            catch (Exception Ex)
            {
                if (!(Ex.GetType() == typeof(ParameterMissingException)) && (node = Attr["@THIS"].Object(null, null) as XmlNode) != null)
                    throw new ApplicationException((node.OuterXml.Substring(0, Math.Min(80, node.OuterXml.Length))), Ex);
                else
                    throw Ex;
            }
        }

        /// <summary>
        /// Same strict path walk and error wrapping as the Object overload, ending in the
        /// attribute's String value.
        /// </summary>
        public string String(String[] objectName, int level, String attribute, ParameterData ParamInfo)
        {
            IValue childobj;
            XmlNode node;

            try
            {

                if (m_subDirName != "")
                {
                    if ((objectName.Length - level) > 0)
                    {
                        if (m_subDirName.Equals(objectName[level].Trim()))
                            level++;
                        else
                            throw new UnknownItemException(objectName[level]);
                    }
                    else
                        throw new UnknownItemException();
                }



                if ((objectName.Length - level) > 0)
                {
                    if (m_ParameterDefinitions.TryGetValue(objectName[level].Trim(), out childobj))
                        return childobj.Attributes.String(objectName, level, attribute, ParamInfo);
                    else
                        throw new UnknownItemException(objectName[level]);
                }

                return Attribute(attribute).String(attribute, ParamInfo);
            }
            catch (Exception Ex)
            {
                if (!(Ex.GetType() == typeof(ParameterMissingException)) && (node = Attr["@THIS"].Object(null, null) as XmlNode) != null)
                    throw new ApplicationException((node.OuterXml.Substring(0, Math.Min(80, node.OuterXml.Length))), Ex);
                else
                    throw Ex;
            }
        }
        /// <summary>
        /// Passes the change to every child except dependson itself. When dependson is a STRUC,
        /// each non-group child is first updated once per member of its Items and then for
        /// dependson as a whole. Group children receive only the whole value and expand it
        /// themselves through this same method.
        /// </summary>
        public void Update(string attribute, ParameterData ParamInfo, IValue dependson)
        {
            foreach (IValue val in m_ParameterDefinitions.Values)
            {
                if (val != dependson)
                {
                    if(dependson.Type == ObjType.STRUC && val.Type != ObjType.PMGROUP)
                    {
                        foreach (IValue val1 in dependson.Attributes.Items.Values)
                        {
                            val.Update(attribute, ParamInfo, val1);
                        }
                    }
                    val.Update(attribute, ParamInfo, dependson);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as a child is item or depends on it; a STRUC item also counts when
        /// a non-group child depends on any of its members. An empty group returns false.
        /// </summary>
        public Boolean IsDependentOn(string attribute, IValue item)
        {
            Boolean value = false;
            foreach (IValue val in m_ParameterDefinitions.Values)
            {
                value = (item == val);
                if (!value)
                {
                    if (item.Type == ObjType.STRUC && val.Type != ObjType.PMGROUP)
                    {
                        foreach (IValue val1 in item.Attributes.Items.Values)
                        {
                            if(val.IsDependentOn(attribute, val1))
                                return true;
                        }
                    }
                    value = val.IsDependentOn(attribute, item);
                }
                if (value)
                    break;
            }
            return value;
        }


        public void SetValue(object value, ParameterData ParamInfo)
        {
            // Not used
            throw new InvalidOperationException();
        }
    }
}
