/*
 * Reads or writes a wrapped value at a computed index. The index expression is evaluated, and the
 * result is bound under the wrapped value's name in the shared ParamInfo.Index map for the length
 * of one read or write. Whatever binding was there before is then restored. Updates and dependency
 * checks are passed on to both the index and the wrapped value.
 */
using System;
using System.Collections.Generic;

namespace Tools
{
    /// <summary>
    /// Class used in calculating equations.
    /// </summary>
    internal class ItemIndexVar : IValue
    {
        /// <summary>
        /// The expression whose reads and writes are redirected; its Name is the key used in
        /// ParamInfo.Index.
        /// </summary>
        IValue m_value;
        /// <summary>
        /// Expression read with the "value" attribute to get the index; its result must convert to
        /// an int.
        /// </summary>
        IValue m_index;

        public ItemIndexVar(IValue value, IValue index)
        {
			m_value = value;
			m_index = index;        
        }

        #region IValue Members

        public string Name
        {
            get { return m_value.Name; }
        }

        public ObjType Type
        {
            get { return ObjType.FUNC; }
        }

        /// <summary>
        /// There is no attribute set for this item, so any access throws.
        /// </summary>
        public IAttributes Attributes
        {
            get { throw new InvalidOperationException(); }
        }

        public object Object(string attribute, ParameterData ParamInfo)
        {
            int oldIndex;
            // The prior entry is saved so that an outer lookup on the same name keeps its own
            // index. Example: with Name "x" and Index holding x=2, an index of 5 reads m_value at
            // 5, then x is put back to 2; if x was absent, it is removed again.
            bool inHash = ParamInfo.Index.TryGetValue(m_value.Name, out oldIndex);
            object thisIndex = m_index.Object("value", ParamInfo);
            ParamInfo.Index[m_value.Name] = Convert.ToInt32(thisIndex);
            object result = m_value.Object(attribute, ParamInfo);

            if (inHash)
                ParamInfo.Index[m_value.Name] = oldIndex;
            else
                ParamInfo.Index.Remove(m_value.Name);
            return result;
        }

        public double Double(string attribute, ParameterData ParamInfo)
        {
            return Convert.ToDouble(Object(attribute, ParamInfo));
        }

        public string String(string attribute, ParameterData ParamInfo)
        {
            return Object(attribute, ParamInfo).ToString();
        }

        public void Update(string attribute, ParameterData ParamInfo, IValue dependson)
        {
            // Skipping the item that triggered the update keeps the update from being passed back
            // into its source.
            if (this != dependson)
            {
                if (m_index != dependson)
                    m_index.Update(attribute, ParamInfo, dependson);
                if (m_value != dependson)
                    m_value.Update(attribute, ParamInfo, dependson);
            }
        }

        public bool IsDependentOn(string attribute, IValue item)
        {
            if (this == item || item == m_index || item == m_value)
                return true;
            if (m_index.IsDependentOn(attribute, item))
                return true;
            return m_value.IsDependentOn(attribute, item);
        }

        public void SetValue(object value, ParameterData ParamInfo)
        {
            int oldIndex;
            // Same save, bind and restore sequence as Object, but it writes through m_value at the
            // computed index.
            bool inHash = ParamInfo.Index.TryGetValue(m_value.Name, out oldIndex);
            object thisIndex = m_index.Object("value", ParamInfo);
            ParamInfo.Index[m_value.Name] = Convert.ToInt32(thisIndex);
            m_value.SetValue(value, ParamInfo);
            if (inHash)
                ParamInfo.Index[m_value.Name] = oldIndex;
            else
                ParamInfo.Index.Remove(m_value.Name);
        }
        #endregion
    }
}
