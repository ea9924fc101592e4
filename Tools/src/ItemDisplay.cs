/*
 * Builds display text by filling a format string with the current values of a list of other
 * values. The format comes from the "pmlist" attribute of the format value. Each list entry
 * supplies its "value" attribute as one positional argument, so the list order must match the
 * placeholders {0}, {1} and so on. The object and numeric readers derive from that text, and
 * Update and IsDependentOn follow only the list entries.
 */
using System;
using System.Collections.Generic;

namespace Tools
{
    public class ItemDisplay:IValue 
    {
        private String m_objectName;
        private List<IValue> m_pmitems;
        private IValue m_format;

        public ItemDisplay(String Name,IValue format,List<IValue> pmitems ) 
        {
            m_objectName = Name;
            m_format = format;
            m_pmitems = pmitems;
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
                return ObjType.DISPLAY;
            }
        }


        public IAttributes Attributes
        {
            get
            {
                // Not used
                throw new InvalidOperationException();
            }
        }

        public object Object(string attribute, ParameterData ParamInfo)
        {
            return String(attribute, ParamInfo);
        }

        public double Double(string attribute, ParameterData ParamInfo)
        {
            return Convert.ToDouble(String(attribute, ParamInfo));
        }

        /// <summary>
        /// The attribute argument is ignored. For example, the format "{0} of {1}" with entries
        /// whose values are 3 and 10 yields "3 of 10", and a placeholder past the list length makes
        /// string.Format throw FormatException. With a null list the format is returned
        /// unformatted, so its braces stay literal.
        /// </summary>
        public string String(string attribute, ParameterData ParamInfo)
        {
            String format = m_format.String("pmlist", ParamInfo);
            if (m_pmitems != null)
            {
                object[] args = new object[m_pmitems.Count];
                for(int i = 0;i < m_pmitems.Count;i++)
                    args[i] = m_pmitems[i].Object("value", ParamInfo);

                return string.Format(format, args);
            }
            return format;
        }
        /// <summary>
        /// Does nothing when dependson is this display, and never forwards a change back to the
        /// entry it came from.
        /// </summary>
        public void Update(string attribute, ParameterData ParamInfo, IValue dependson)
        {
            if (this != dependson)
            {
                foreach (IValue val in m_pmitems)
                {
                    if (val != dependson)
                        val.Update(attribute, ParamInfo, dependson);
                }
            }
        }

        /// <summary>
        /// Checks only the list entries, not the format value, and returns false for an empty list.
        /// </summary>
        public Boolean IsDependentOn(string attribute, IValue item)
        {
            Boolean value = false;
            foreach (IValue val in m_pmitems)
            {
                value = (item == val);
                if (!value)
                    value = val.IsDependentOn(attribute, item);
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
