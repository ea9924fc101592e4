/*
 * Selects one of several named items by the current text of a selector value and answers reads
 * through the selected item. Reads with or without a dotted path end in the three attribute-based
 * accessors. Each asks the selector for its "value" string, looks that string up as a key in the
 * item map, falls back to the key "default", and throws otherwise. Update and IsDependentOn walk
 * the selector and the items. Size, address and write members throw.
 */
using System;
using System.Collections.Generic;

namespace Tools
{
	public class ItemEnum : IValue, IAttributes
		{
			private int m_index;                                            // Index for PM array and xTx items
                        /// <summary>
                        /// Maps selector strings to the item returned for them; the key "default"
                        /// serves any selector string that has no entry of its own.
                        /// </summary>
                        private Dictionary<string, IValue> m_EnumItemMap;
                        private Dictionary<string, IValue> m_AttributDefinitions;
                        /// <summary>
                        /// Selector whose "value" string picks the item. It stays null with the
                        /// name-only constructor, so the reads and IsDependentOn need an instance
                        /// built with the four-argument constructor.
                        /// </summary>
                        private IValue m_arg1 = null;
                        private string m_objectName;
			
                        public ItemEnum(string Name)
			{
				m_EnumItemMap = new Dictionary<string, IValue>();
				m_AttributDefinitions = new Dictionary<string, IValue>();
				m_objectName = Name;
			}
			
                        /// <summary>
                        /// Keeps the passed dictionaries without copying them, so later changes the
                        /// caller makes to them show up here.
                        /// </summary>
                        public ItemEnum(string Name, IValue arg, Dictionary<string, IValue> items, Dictionary<string, IValue> attributes)
			{
				m_EnumItemMap = items;
				m_AttributDefinitions = attributes;
				m_objectName = Name;
			        m_arg1 = arg;
			}
			
			public Dictionary<string,IValue> Items
			{
				get {
					return m_EnumItemMap;
				}
			}
			public Dictionary<string, IValue> Attr
			{
				get {
					return m_AttributDefinitions;
				}

			}

			public IValue Item { get { return this; } }

			#region Noop Property

                        /// <summary>
                        /// Layout members have no meaning for a selector; getting or setting any of
                        /// them throws InvalidOperationException.
                        /// </summary>
                        public int Len { get { throw new InvalidOperationException(); } set { throw new InvalidOperationException(); } }
                        public int Size { get { throw new InvalidOperationException(); } set { throw new InvalidOperationException(); } }
			
                        public DataType DataType
                        { get { throw new InvalidOperationException(); } set { throw new InvalidOperationException(); } }
			
                        public int ObjSize { get { throw new InvalidOperationException(); } set { throw new InvalidOperationException(); } }
			
                        public int Refresh { get { throw new InvalidOperationException(); } set { throw new InvalidOperationException(); } }
			
                        public int FileRef { get { throw new InvalidOperationException(); } set { throw new InvalidOperationException(); } }
			
			public int Index {
				get { return m_index; }
				set { m_index = value; }
			}

			public int Address { get { throw new InvalidOperationException(); } set { throw new InvalidOperationException(); } }

			#endregion

			#region Methods

			/// <summary>
			/// A null or empty attribute name yields the selector itself; other names come from the
			/// attribute definitions, and unknown names give null.
			/// </summary>
			public IValue Attribute(string attribute)
			{
				if (string.IsNullOrEmpty(attribute)) {
					return m_arg1;
				}
				if (m_AttributDefinitions.ContainsKey(attribute)) {
					return m_AttributDefinitions[attribute];
				}
				
				return null;
			}

			public IValue Object(String objectName) {
				return null;
				}
			public IValue Object(string[] objectName, int level) {
				return null;
				}

                        /// <summary>
                        /// The path and level are ignored and only the attribute is passed on, so
                        /// any path resolves to the currently selected item.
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
				return String(attribute, ParamInfo);
			}

                        /// <summary>
                        /// The name is trimmed and split on dots into at most 100 parts, but the
                        /// array overload drops the parts again, so the result equals
                        /// Object(attribute, ParamInfo).
                        /// </summary>
                        public object Object(string objectName, string attribute, ParameterData ParamInfo)
			{
				return Object(objectName.Trim().Split(new char[] { '.' },100), 0, attribute, ParamInfo);
			}

                        public double Double(string objectName, string attribute, ParameterData ParamInfo)
			{
				return Double(objectName.Trim().Split(new char[] { '.' }, 100), 0, attribute, ParamInfo);
			}

                        public string String(string objectName, string attribute, ParameterData ParamInfo)
			{
				return String(objectName.Trim().Split(new char[] { '.' }, 100), 0, attribute, ParamInfo);
			}

			public IValue[] GetItems(string attribute, bool address)
			{
				return new IValue[0];
			}

			#endregion

			#region Expression Members

			public string Name { get { return m_objectName; } }
                        public ObjType Type { get { return ObjType.ENUM; } }

                        public IAttributes Attributes { get { return this; } }


			/// <summary>
			/// Example: with map keys "2" and "default", a selector reading "2" returns the "2"
			/// item's value, and "7" uses the "default" item. Without "default", "7" throws
			/// ArgumentNullException named after the selector string. The attribute argument is
			/// ignored and the item is read as "value".
			/// </summary>
			public object Object(string attribute, ParameterData ParamInfo)
			{
				string s = m_arg1.String("value", ParamInfo);
                                IValue iv;
                                
				if (m_EnumItemMap.TryGetValue(s, out iv)) {
					return iv.Object("value", ParamInfo);
				} else if (m_EnumItemMap.TryGetValue("default", out iv)) {
					return iv.Object("value", ParamInfo);
				}
				
                                throw new ArgumentNullException(s);
			}

			/// <summary>
			/// Same lookup and fallback as Object, returning the chosen item's Double value.
			/// </summary>
			public double Double(string attribute, ParameterData ParamInfo)
			{
				string s = m_arg1.String("value", ParamInfo);
                                IValue iv;

				if (m_EnumItemMap.TryGetValue(s, out iv)) {
					return iv.Double("value", ParamInfo);
				} else if (m_EnumItemMap.TryGetValue("default", out iv)) {
					return iv.Double("value", ParamInfo);
				}
				
                                throw new ArgumentNullException(s);
			}

			public string String(string attribute, ParameterData ParamInfo)
			{
				string s = m_arg1.String("value", ParamInfo);
                                IValue iv;
                                
				if (m_EnumItemMap.TryGetValue(s, out iv)) {
					return iv.String("value", ParamInfo);
				} else if (m_EnumItemMap.TryGetValue("default", out iv)) {
					return iv.String("value", ParamInfo);
				}
				
                                throw new ArgumentNullException(s);
			}

			/// <summary>
			/// Refreshes the selector first, unless it is the source of the change, so that the
			/// selector string read next is current. When that string has no entry of its own, the
			/// "default" item is not updated.
			/// </summary>
			public void Update(string attribute, ParameterData ParamInfo, IValue dependson)
			{
				if (m_arg1 != null) {
					if (m_arg1 != dependson) {
						m_arg1.Update(attribute, ParamInfo, dependson);
					}
					// Here the key is the selector's String form, as used by the reads; Update on the
					// chosen item is skipped when it is the source itself, to avoid looping back.
					string s = m_arg1.String("value", ParamInfo);
					IValue iv;
					
					if (m_EnumItemMap.TryGetValue(s, out iv) && iv != dependson) {
						iv.Update(attribute, ParamInfo, dependson);
					}
				}
			}

			/// <summary>
			/// Returns true when the item is the selector or feeds it, or when the item is, or
			/// feeds, any entry in the map. Every entry is checked, not only the one selected now;
			/// the loop stops at the first match.
			/// </summary>
			public bool IsDependentOn(string attribute, IValue item)
			{
                                bool dependent = (item == m_arg1);
                                
                                if (!dependent) {
                                        dependent = m_arg1.IsDependentOn(attribute, item);
                                }
				if (!dependent) {
					foreach (IValue iv in m_EnumItemMap.Values) {
						dependent = (item == iv);
						if (!dependent) {
							dependent = iv.IsDependentOn(attribute, item);
						}
						if (dependent) {
							break;
						}
					}
				}

				return dependent;
			}

			#endregion

			#region Write value to PM/xXx/Var: SetValue

			/// <summary>
			/// Writing through an enum is not supported; any value throws
			/// InvalidOperationException.
			/// </summary>
			public void SetValue(object value, ParameterData ParamInfo)
			{
				throw new InvalidOperationException();
			}

			#endregion
	}
}
