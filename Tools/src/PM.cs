/*
 * Reads and writes one parameter stored in a byte buffer that ParameterData.Values keeps under the
 * parameter's name; expressions in the attribute map supply its type, limits, validation and init
 * step. Reads go through Object or Double. These first honour the Min and Max requests on
 * ParamInfo, then find the buffer, run any "init" expression and decode at offset index times
 * stride plus m_index. Writes go through SetValue, which creates the buffer on demand and routes
 * to SetValueArray or SetValuePM. SetValueArray drives SetValuePM once per element by setting the
 * name's entry in ParamInfo.Index. Update re-evaluates the attribute expression that a changed
 * value feeds and writes the result back.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Tools
{
	/// <summary>
	/// Parameter item (addresses and parameters as PM)
	/// </summary>
    public class PM : IValue, IAttributes
{
                /// <summary>
                /// Byte offset added after index times stride in every read and write, and added to
                /// the length of a buffer created by SetValue.
                /// </summary>
                private int m_index = 0;        // Index in Attribute: address
                private int m_address = 0;      // Address in PM array
                private int m_refresh = 0;      // How often is the parameter read
                private int m_fileRef = 0;      // The file reference
                private string m_objectName;    // Name of the parameter PM(xxxCP)

                private int m_size = 2;         // size of each PM array item in bytes
                /// <summary>
                /// The stride between array elements is the larger of m_objSize and m_size; for
                /// example, size 2 and objSize 4 give a stride of 4.
                /// </summary>
                private int m_objSize = 2;      // size of total items (i.e. including 'offset') in bytes
                /// <summary>
                /// Also the element count an array write must match, and the maximum character
                /// count of a string value.
                /// </summary>
                private int m_len = 1;          // how many items (length) per real PM array item
                /// <summary>
                /// Only the string checks before Double's Min and Max branches read this; decoding
                /// and writes take the type from the "type" expression.
                /// </summary>
                private DataType m_dataType = DataType.INT;     // The default data type
                
                private Dictionary<string, IValue> m_ParameterDefinitions = new Dictionary<string, IValue>();       // Definition of the parameter attributes

                public PM(string Name)
                {
                        m_objectName = Name;
                }

                public Dictionary<string, IValue> Attr { 
                        get { 
                                return m_ParameterDefinitions; }
                }

		/// <summary>
		/// A parameter has no sub-items, so this is null.
		/// </summary>
		public Dictionary<string,IValue> Items { get { return null; } }
		public IValue Item { get { return this; } }

                public int Size { get { return m_size; } set { m_size = value; } }
                public int ObjSize { get { return m_objSize; } set { m_objSize = value; } }

                public int Len { get { return m_len; } set { m_len = value; } }

                public int Refresh { get { return m_refresh; } set { m_refresh = value; } }
                public int FileRef { get { return m_fileRef; } set { m_fileRef = value; } }

                public int Address { get { return m_address; } set { m_address = value; } }

                public DataType DataType { get { return m_dataType; } set { m_dataType = value; } }

                public string Name { get { return m_objectName; } } 
                public ObjType Type { get { return ObjType.PM; } }

		public int Index {
			get { return m_index; }
			set { m_index = value; }
		}

		public IAttributes Attributes {
			get { return this; }
		}

                /// <summary>
                /// Unknown names give null rather than throwing, which the write checks rely on to
                /// skip absent limits.
                /// </summary>
                public IValue Attribute(String attribute) {

                        IValue item;
                        if (m_ParameterDefinitions.TryGetValue(attribute, out item)) {
                                return item;
                        } else {
                                return null;
                        }
                }

                        public IValue Object(String objectName) {
                                return null;
                                }
                        public IValue Object(string[] objectName, int level) {
                                return null;
                                }
                        /// <summary>
                        /// The path and level are ignored and the read goes straight to the
                        /// attribute-based accessors.
                        /// </summary>
                        public object Object(string[] objectName, int level, string attribute, ParameterData ParamInfo)
			{
				return Object(attribute, ParamInfo);
			}
                        public double Double(string[] objectName, int level, string attribute, ParameterData ParamInfo)
			{
				return Double(attribute, ParamInfo);
			}
                        public string String(string[] objectName, int level, string attribute, ParameterData ParamInfo)
			{
				return Object(attribute, ParamInfo).ToString();
			}
                        /// <summary>
                        /// Dotted-name lookups are not supported on a parameter and throw
                        /// InvalidOperationException.
                        /// </summary>
                        public object Object(string objectName, string attribute, ParameterData ParamInfo)
			{
				throw new InvalidOperationException();
			}
                        public double Double(string objectName, string attribute, ParameterData ParamInfo)
			{
				throw new InvalidOperationException();
			}
                        public string String(string objectName, string attribute, ParameterData ParamInfo)
			{
				throw new InvalidOperationException();
			}

        /// <summary>
        /// Set to the incoming value before the write is attempted, so it holds that value even
        /// when the write then fails.
        /// </summary>
        public object MyVal { get; set; }

		#region Value accessor Methods

		public object Object(string attribute, ParameterData ParamInfo)
		{
			try {
				IValue iv;
                                string dataType = "";
                                
				if (m_ParameterDefinitions.TryGetValue(attribute, out iv))
				{
					return iv.Object(attribute, ParamInfo);
				}
				else if (attribute == "value")
				{
					// With ParamInfo.Min set, the "min" expression is evaluated with the flag
					// cleared, so that its own "value" reads return data rather than minimums; the
					// flag is restored on both success and failure. Without a "min" expression the
					// type's Min is returned, except for string types, which fall through to the
					// Max check and then to the stored value.
					if (ParamInfo.Min == true) {
						if (m_ParameterDefinitions.TryGetValue("min", out iv)) {
                                                        try {
							ParamInfo.Min = false;
							object o = iv.Object(attribute, ParamInfo);
							ParamInfo.Min = true;
                                                        return o;
                                                        } catch (Exception e) {
                                                                ParamInfo.Min = true;
                                                                throw e;
                                                        }
						} else {
                                                        if (m_ParameterDefinitions.TryGetValue("type", out iv)) {
                                                                dataType = iv.String(attribute, ParamInfo);
                                                                }
                                                        ParameterDataType paramType = new ParameterDataType(dataType);
                                                        if ((paramType.DataType != DataType.ANSISTRING)  && (paramType.DataType != DataType.STRING)) {
                                                                return paramType.Min;
                                                                }
                                                }
                                        }
					// Mirrors the Min branch for the upper limit, using the "max" expression or
					// the type's Max.
					if (ParamInfo.Max == true) {
						if (m_ParameterDefinitions.TryGetValue("max", out iv)) {
                                                        try {
							ParamInfo.Max = false;
							object o = iv.Object(attribute, ParamInfo);
							ParamInfo.Max = true;
                                                        return o;
                                                        } catch (Exception e) {
                                                                ParamInfo.Max = true;
                                                                throw e;
                                                        }
						} else {
                                                        if (m_ParameterDefinitions.TryGetValue("type", out iv)) {
                                                                dataType = iv.String(attribute, ParamInfo);
                                                                }
                                                        ParameterDataType paramType = new ParameterDataType(dataType);
                                                        if ((paramType.DataType != DataType.ANSISTRING)  && (paramType.DataType != DataType.STRING)) {
                                                                return paramType.Max;
                                                                }
                                                }
                                        }

					ParameterDataItem pdItem;
                                        if (ParamInfo.Values.TryGetValue(m_objectName, out pdItem))
					{
						// A timed-out value with no request pending raises the timeout event but
						// is still decoded and returned.
						if (pdItem.IsTimeOut() && !pdItem.IsRequested) {
							ParamInfo.FireParameterTimeout(m_objectName);
						}
						// The "init" expression runs only for its side effects; its result is
						// discarded.
						if (m_ParameterDefinitions.TryGetValue("init", out iv)) {
							iv.Object("value", ParamInfo);
						}
						// Example: m_size 2, m_objSize 4, m_index 1 and a ParamInfo.Index entry of
						// 3 read at offset 3 * 4 + 1 = 13. Without an index entry the offset is
						// just m_index.
						int si = m_objSize > m_size ? m_objSize : m_size;
                                                if (m_ParameterDefinitions.TryGetValue("type", out iv)) {
                                                                dataType = iv.String(attribute, ParamInfo);
                                                                }
						int index = 0;
						// SetValueArray sets this entry for each element; a missing map or a
						// missing entry means element 0.
						if ((ParamInfo.Index == null) || (!ParamInfo.Index.TryGetValue(m_objectName,out index))) {
							index = 0;
						}
                                                ParameterDataType paramType = new ParameterDataType(dataType);
						return paramType.GetObject(pdItem, index * si + m_index, m_len);
					}
					else
					{
						// The catch below rethrows this exception without wrapping it.
						throw new ParameterMissingException(m_objectName);
					}
				}
				else
				{
					throw new AttributeMissingException(string.Format("Requested attribute={0}", attribute));
				}
			} catch (Exception e)
			{
				if (e is ParameterMissingException) {
					throw e;
				}
				// The "@THIS" expression is called with null arguments. Only when it yields an
				// XmlNode does that node's XML become the message of the wrapping exception;
				// otherwise the original error is rethrown.
				XmlNode node = Attr["@THIS"].Object(null,null) as XmlNode;
				if (node != null) {
					throw new Exception(node.OuterXml, e);
				} else {
					throw e;
				}
			}
		}

                /// <summary>
                /// Follows Object, with four differences. The Min and Max branches are skipped for
                /// string types as given by the DataType property. A missing "min" or "max"
                /// expression returns the type's limit converted to double. Each value read found
                /// in ParamInfo.Values re-enables refresh on its item. Decoding uses GetDouble
                /// without the length.
                /// </summary>
                public double Double(String attribute, ParameterData ParamInfo)
		{
			try {
				IValue iv;
				if (m_ParameterDefinitions.TryGetValue(attribute, out iv))
				{
					return iv.Double(attribute, ParamInfo);
				}
				else if (attribute == "value")
				{
                                        String dataType = "";
					if (ParamInfo.Min == true && (this.DataType != DataType.ANSISTRING) && (this.DataType != DataType.STRING)) {
						if (m_ParameterDefinitions.TryGetValue("min", out iv)) {
                                                        try {
							ParamInfo.Min = false;
							double value = iv.Double(attribute, ParamInfo);
							ParamInfo.Min = true;
							return value;
                                                        } catch (Exception e)
                                                        {
                                                                ParamInfo.Min = true;
                                                                throw e;
                                                                }
                                                } else {
                                                        if (m_ParameterDefinitions.TryGetValue("type", out iv)) {
                                                                dataType = iv.String(attribute, ParamInfo);
                                                                }
                                                        ParameterDataType paramType = new ParameterDataType(dataType);
                                                        return Convert.ToDouble(paramType.Min);
                                                }
                                        }
					if (ParamInfo.Max == true && (this.DataType != DataType.ANSISTRING) && (this.DataType != DataType.STRING)) {
						if (m_ParameterDefinitions.TryGetValue("max", out iv)) {
                                                        try {
							ParamInfo.Max = false;
							double value = iv.Double(attribute, ParamInfo);
							ParamInfo.Max = true;
							return value;
                                                        } catch (Exception e)
                                                        {
                                                                ParamInfo.Max = true;
                                                                throw e;
                                                                }
                                                } else {
                                                        if (m_ParameterDefinitions.TryGetValue("type", out iv)) {
                                                                dataType = iv.String(attribute, ParamInfo);
                                                                }
                                                        ParameterDataType paramType = new ParameterDataType(dataType);
                                                        return Convert.ToDouble(paramType.Max);
                                                }
                                        }

					ParameterDataItem pdItem;
                                        if (ParamInfo.Values.TryGetValue(m_objectName, out pdItem))
					{
						pdItem.IsRefreshDisabled = false;
						if (pdItem.IsTimeOut() && !pdItem.IsRequested) {
							ParamInfo.FireParameterTimeout(m_objectName);
						}
						if (m_ParameterDefinitions.TryGetValue("init", out iv)) {
							iv.Object("value", ParamInfo);
						}
                                                
                                               int si = m_objSize > m_size ? m_objSize : m_size;
                                                if (m_ParameterDefinitions.TryGetValue("type", out iv)) {
                                                                dataType = iv.String(attribute, ParamInfo);
                                                                }
                                                ParameterDataType paramType = new ParameterDataType(dataType);
						int index = 0;
						if ((ParamInfo.Index == null) || (!ParamInfo.Index.TryGetValue(m_objectName,out index))) {
							index = 0;
						}
						return paramType.GetDouble(pdItem, index * si + m_index);
					}
					else
					{
						throw new ParameterMissingException(m_objectName);
					}
				}
				else
				{
					throw new AttributeMissingException(string.Format("Requested attribute={0}", attribute));
				}
			} catch (Exception e)
			{
				if (e is ParameterMissingException) {
					throw e;
				}
				XmlNode node = Attr["@THIS"].Object(null, null) as XmlNode;
				if (node != null) {
					throw new Exception(node.OuterXml, e);
				} else {
					throw e;
				}
			}
		}

                /// <summary>
                /// Built on Object, so String reads share its limit handling, error wrapping and
                /// decoding.
                /// </summary>
                public string String(String attribute, ParameterData ParamInfo)
		{
			return Object(attribute, ParamInfo).ToString();
		}

		#endregion

		#region Expression handling

		#region Read value from PM/xXx/Var: Object/Double/String

		/// <summary>
		/// Acts only when the expression under this attribute name depends on the changed item.
		/// That expression is updated, evaluated as "value" and written back through SetValue, so
		/// its result passes the usual limit checks.
		/// </summary>
		public void Update(string attribute, ParameterData ParamInfo, IValue dependson)
		{
			if (IsDependentOn(attribute, dependson)) {
				IValue iv = Attribute(attribute);
				if (iv != null) {
					iv.Update(attribute, ParamInfo, dependson);
					object o = iv.Object("value", ParamInfo);
					SetValue(o, ParamInfo);
				}
			}
		}

		/// <summary>
		/// Only the expression stored under the given attribute name is checked, both directly and
		/// through its own dependencies; a missing expression means no dependency.
		/// </summary>
		public bool IsDependentOn(string attribute, IValue item)
		{
                        bool dependent = false;

                        IValue iv = Attribute(attribute);
                        if (iv != null) {
                                dependent = (item == iv);
                                if (!dependent) {
                                        dependent = iv.IsDependentOn(attribute, item);
                                }
                        }
			return dependent;
		}

		#endregion

		#region Write value to PM/xXx/Var: SetValue

		/// <summary>
		/// Checks run in this order: string length, "valid", "display", "min", "max". Setting
		/// ParamInfo.IgnoreLimits skips all of them. A failed check throws before the buffer is
		/// written; the trial write for "valid" is undone before the checks go on.
		/// </summary>
		public void SetValuePM(object Value, ParameterData ParamInfo, ParameterDataItem dataItem, ParameterDataType paramType)
		{
			// ensure within limits
			double min;
			double max;
			IValue iv;

			int index = 0;
			if ((ParamInfo.Index == null) || (!ParamInfo.Index.TryGetValue(m_objectName,out index))) {
				index = 0;
			}
			int si = m_objSize > m_size ? m_objSize : m_size;
			
			if (!ParamInfo.IgnoreLimits) {
				// String values longer than Len are rejected; for example, Len 8 allows at most
				// eight characters.
				if ((paramType.DataType == DataType.ANSISTRING) || (paramType.DataType == DataType.STRING)) {
					String val = Value as String;
					if (val.Length > Len) {
						throw new ParameterOutOfRangeException(m_objectName, Value);
					}
				}

				// The "valid" expression is evaluated with the new value already in the buffer. A
				// nonzero result after truncation accepts the value at once and skips the later
				// checks. A result such as 0.7, which truncates to 0, restores the previous value
				// and leaves the decision to the remaining checks.
				iv = Attribute("valid");
				if (iv != null)
				{
					object previous = paramType.GetObject(dataItem, index * si + m_index, m_len);
					paramType.SetObject(Value, dataItem, index * si + m_index, m_len);
					if (Math.Truncate(iv.Double("value", ParamInfo)) != 0) {
						return;
					}
					paramType.SetObject(previous, dataItem, index * si + m_index, m_len);
				}

				// An enum "display" limits values to its item keys, compared with the value's
				// string form; keys "0" and "1", for example, reject 2.
				iv = Attribute("display");
				if ((iv != null) && 
				    (iv.Type == ObjType.ENUM) &&
				    (!iv.Attributes.Items.ContainsKey(Value.ToString())))
				{
					throw new ParameterOutOfRangeException(m_objectName, Value);
				}

				// A "min" expression takes priority. Otherwise the type's Min applies only when it
				// is nonzero, so a type minimum of 0 imposes no lower bound.
				iv = Attribute("min");
				if (iv != null)
				{
					min = iv.Double("value", ParamInfo);
					if (Convert.ToDouble(Value) < min)
					{
						throw new ParameterBelowMinException(m_objectName, Value, min);
					}
				}
				else if ((Convert.ToDouble(paramType.Min) != 0.0) && 
				         (Convert.ToDouble(Value) < Convert.ToDouble(paramType.Min)))
				{
					throw new ParameterBelowMinException(m_objectName, Value, paramType.Min);
				}

				// Same rule as for min: without a "max" expression, a type Max of 0 means no upper
				// bound.
				iv = Attribute("max");
				if (iv != null)
				{
					max = iv.Double("value", ParamInfo);
					if (Convert.ToDouble(Value) > max)
					{
						throw new ParameterAboveMaxException(m_objectName, Value, max);
					}
				}
				else if ((Convert.ToDouble(paramType.Max) != 0.0) && 
				         (Convert.ToDouble(Value) > Convert.ToDouble(paramType.Max)))
				{
					throw new ParameterAboveMaxException(m_objectName, Value, paramType.Max);
				}
			}

			paramType.SetObject(Value, dataItem, index * si + m_index, m_len);
		}

		/// <summary>
		/// The string is split on commas and must give exactly Len parts. Each part is written as
		/// element i by setting the name's ParamInfo.Index entry to i. With Len 3, "5,6,7" writes
		/// three elements, while "5,6" throws ParameterOutOfRangeException. The index entry is
		/// removed on success and failure so later reads fall back to element 0. Elements written
		/// before a failing one stay written.
		/// </summary>
		public void SetValueArray(string strList, ParameterData ParamInfo, ParameterDataItem dataItem, ParameterDataType paramType)
		{
			try {
				string[] list = strList.Split(new char[] {','});
				if (list.Length == Len) {
					for (int i = 0; i < list.Length; ++i)
					{
						ParamInfo.Index[m_objectName] = i;
						SetValuePM(list[i], ParamInfo, dataItem, paramType);
					}
				} else {
					throw new ParameterOutOfRangeException(m_objectName, strList);
				}
			} catch (Exception e) {
				ParamInfo.Index.Remove(m_objectName);
				throw e;
			}
			ParamInfo.Index.Remove(m_objectName);
		}

		/// <summary>
		/// Same as the string form, with the elements given directly and their count compared with
		/// Len.
		/// </summary>
		public void SetValueArray(object[] objArr, ParameterData ParamInfo, ParameterDataItem dataItem, ParameterDataType paramType)
		{
			try {
				if (objArr.Length == Len) {
					for (int i = 0; i < objArr.Length; ++i)
					{
						ParamInfo.Index[m_objectName] = i;
						SetValuePM(objArr[i], ParamInfo, dataItem, paramType);
					}
				} else {
					throw new ParameterOutOfRangeException(m_objectName, objArr);
				}
			} catch (Exception e) {
				ParamInfo.Index.Remove(m_objectName);
				throw e;
			}
			ParamInfo.Index.Remove(m_objectName);
		}
        
		/// <summary>
		/// Non-string types with Len above 1 need either a comma-separated string or an object[]
		/// and are written element by element; any other value type throws
		/// ParameterOutOfRangeException. An overflow while converting is reported as
		/// ParameterOutOfRangeException too.
		/// </summary>
		public void SetValue(object Value, ParameterData ParamInfo)
		{
			try
			{
                        MyVal = Value;
                        ParameterDataItem dataItem;
                        if (!ParamInfo.Values.TryGetValue(m_objectName, out dataItem)) {
                                // On the fly creation of parameterDataItem
                                int stride = m_objSize > m_size ? m_objSize : m_size;
                                // The buffer holds Len strides, plus m_index, plus one byte when
                                // Size is odd. Len 4, stride 2, m_index 0 and Size 2 give 8 bytes.
                                // Len 1, Size 3, objSize 2 and m_index 1 give 3 + 1 + 1 = 5 bytes.
                                Byte[] buffer = new Byte[Attributes.Len * stride + m_index + Attributes.Size % 2];
                                Array.Clear(buffer, 0, buffer.Length);
                                // Stored in ParamInfo.Values under the parameter name, so later
                                // reads and writes reuse the same buffer.
                                dataItem = new ParameterDataItem(buffer, 0, Address);
                                ParamInfo.Values[m_objectName] = dataItem;
                        }

                        string dataType = "";
                        // Without a "type" expression, the type is built from the empty string.
                        IValue iv = Attribute("type");
                        if (iv != null) {
                                dataType = iv.String("value", ParamInfo);
                                }
                        ParameterDataType paramType = new ParameterDataType(dataType);
                        
                        if ((paramType.DataType != DataType.ANSISTRING) && (paramType.DataType != DataType.STRING) && (Len > 1)) {
                                if (Value.GetType() == typeof(string)) {
                                        SetValueArray(Value as string, ParamInfo, dataItem, paramType);
                                } else if (Value.GetType() == typeof(object[])) {
                                        SetValueArray(Value as object[], ParamInfo, dataItem, paramType);
                                } else {
																throw new ParameterOutOfRangeException(m_objectName, Value);
				}
						} else {
                                SetValuePM(Value, ParamInfo, dataItem, paramType);
                        }
            }
            catch (OverflowException)
            {
                throw new ParameterOutOfRangeException(m_objectName, Value);
            }
		}

        #endregion
        #endregion
}
}
