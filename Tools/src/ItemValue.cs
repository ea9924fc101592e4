/*
 * Read-only leaf that sits in the IValue tree beside ItemStruc: each constructor stores a name and
 * one value and picks the ObjType from the overload chosen. The getters return or convert that
 * value whatever attribute is asked for. It has no attributes or dependencies and cannot be set,
 * so Update does nothing, IsDependentOn is false and SetValue throws.
 */
using System;

namespace Tools
{
    public class ItemValue: IValue
    {
        private string m_objectName;
        private object m_Value;
        private ObjType m_type;


        public ItemValue(string Name, string Value)
        {
            m_objectName = Name;
            m_Value = Value;
            m_type = ObjType.STRING;
        }
        public ItemValue(string Name, int Value)
        {
            m_objectName = Name;
            m_Value = Value;
            m_type = ObjType.INT;
        }

        /// <summary>
        /// A uint is tagged INT like an int, though the stored value stays a boxed uint that Double
        /// still converts.
        /// </summary>
        public ItemValue(string Name, uint Value)
        {
            m_objectName = Name;
            m_Value = Value;
            m_type = ObjType.INT;
        }

        public ItemValue(string Name, double Value)
        {
            m_objectName = Name;
            m_Value = Value;
            m_type = ObjType.DOUBLE;
        }

        public ItemValue(string Name, object Value)
        {
            m_objectName = Name;
            m_Value = Value;
            m_type = ObjType.OBJECT;
        }

        #region IValue Members

        public string Name
        {
            get { return m_objectName; }
        }

        public ObjType Type
        {
            get { return m_type; }
        }

        public IAttributes Attributes
        {
            // A structure path that tries to continue through an ItemValue fails here with
            // InvalidOperationException.
            get { throw new InvalidOperationException(); }
        }

        public object Object(string attribute, ParameterData ParamInfo)
        {
            return m_Value;
        }

        public double Double(string attribute, ParameterData ParamInfo)
        {
            return Convert.ToDouble(m_Value);
        }

        public string String(string attribute, ParameterData ParamInfo)
        {
            return m_Value.ToString();
        }

        public void Update(string attribute, ParameterData ParamInfo, IValue dependson)
        {
        }

        public bool IsDependentOn(string attribute, IValue item)
        {
            return false;
        }

        public void SetValue(object value, ParameterData ParamInfo)
        {
            throw new InvalidOperationException();
        }
        #endregion
    }
}
