using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace ALRATO
{
    /// <summary>
    /// Class to contain all EventArgs. To make sure all EventArgs act similar
    /// the named values are held in a single class.
    /// </summary>
    [Serializable]
    public class NamedEventArgs : EventArgs
    {
        #region "Variables (non-static)"

        private Hashtable m_Data;

        #endregion

        #region "Constructors / Init / Dispose"

        /// <summary>
        /// When a single parameter is to be passed in the EventArgs
        /// </summary>
        /// <param name="ArgName1">Parameter Name</param>
        /// <param name="Data1">Parameter Value</param>
        public NamedEventArgs(string ArgName1, object Data1)
        {
            m_Data = new Hashtable();
            // Hashtable.Add throws on a null name or a duplicate name, so every name in a
            // constructor call must be different.
            m_Data.Add(ArgName1, Data1);
        }

        /// <summary>
        /// When no parameter is to be passed in the EventArgs
        /// </summary>
        public NamedEventArgs()
        {
            m_Data = new Hashtable();
        }

        /// <summary>
        /// When a Hashtable is passed in, and no further parameter need to be added.
        /// </summary>
        public NamedEventArgs(Hashtable Data)
        {
            // The given Hashtable is kept rather than copied, so later changes by the caller show
            // through here, and a null argument makes Add and the lookups throw.
            m_Data = Data;
        }

        /// <summary>
        /// When two parameters are to be passed in the EventArgs
        /// </summary>
        /// <param name="ArgName1">First Parameter Name</param>
        /// <param name="Data1">First Parameter Value</param>
        /// <param name="ArgName2">Second Parameter Name</param>
        /// <param name="Data2">Second Parameter Value</param>
        public NamedEventArgs(string ArgName1, object Data1, string ArgName2, object Data2)
        {
            m_Data = new Hashtable();
            m_Data.Add(ArgName1, Data1);
            m_Data.Add(ArgName2, Data2);
        }

        /// <summary>
        /// When three parameters are to be passed in the EventArgs
        /// </summary>
        /// <param name="ArgName1">First Parameter Name</param>
        /// <param name="Data1">First Parameter Value</param>
        /// <param name="ArgName2">Second Parameter Name</param>
        /// <param name="Data2">Second Parameter Value</param>
        /// <param name="ArgName3">Third Parameter Name</param>
        /// <param name="Data3">Third Parameter Value</param>
        public NamedEventArgs(string ArgName1, object Data1,
                    string ArgName2, object Data2,
                    string ArgName3, object Data3)
        {
            m_Data = new Hashtable();
            m_Data.Add(ArgName1, Data1);
            m_Data.Add(ArgName2, Data2);
            m_Data.Add(ArgName3, Data3);
        }

        /// <summary>
        /// When four parameters are to be passed in the EventArgs
        /// </summary>
        /// <param name="ArgName1">First Parameter Name</param>
        /// <param name="Data1">First Parameter Value</param>
        /// <param name="ArgName2">Second Parameter Name</param>
        /// <param name="Data2">Second Parameter Value</param>
        /// <param name="ArgName3">Third Parameter Name</param>
        /// <param name="Data3">Third Parameter Value</param>
        /// <param name="ArgName4">Fourth Parameter Name</param>
        /// <param name="Data4">Fourth Parameter Value</param>
        public NamedEventArgs( string ArgName1, object Data1, 
                    string ArgName2, object Data2, 
                    string ArgName3, object Data3,
                    string ArgName4, object Data4)
		{
            m_Data = new Hashtable();
            m_Data.Add(ArgName1, Data1);
            m_Data.Add(ArgName2, Data2);
            m_Data.Add(ArgName3, Data3);
            m_Data.Add(ArgName4, Data4);
		}

        /// <summary>
        /// When five parameters are to be passed in the EventArgs
        /// </summary>
        /// <param name="ArgName1">First Parameter Name</param>
        /// <param name="Data1">First Parameter Value</param>
        /// <param name="ArgName2">Second Parameter Name</param>
        /// <param name="Data2">Second Parameter Value</param>
        /// <param name="ArgName3">Third Parameter Name</param>
        /// <param name="Data3">Third Parameter Value</param>
        /// <param name="ArgName4">Fourth Parameter Name</param>
        /// <param name="Data4">Fourth Parameter Value</param>
        /// <param name="ArgName5">Fifth Parameter Name</param>
        /// <param name="Data5">Fifth Parameter Value</param>
        public NamedEventArgs(string ArgName1, object Data1,
                    string ArgName2, object Data2,
                    string ArgName3, object Data3,
                    string ArgName4, object Data4,
                    string ArgName5, object Data5)
        {
            m_Data = new Hashtable();
            m_Data.Add(ArgName1, Data1);
            m_Data.Add(ArgName2, Data2);
            m_Data.Add(ArgName3, Data3);
            m_Data.Add(ArgName4, Data4);
            m_Data.Add(ArgName5, Data5);
        }

        /// <summary>
        /// When six parameters are to be passed in the EventArgs
        /// </summary>
        /// <param name="ArgName1">First Parameter Name</param>
        /// <param name="Data1">First Parameter Value</param>
        /// <param name="ArgName2">Second Parameter Name</param>
        /// <param name="Data2">Second Parameter Value</param>
        /// <param name="ArgName3">Third Parameter Name</param>
        /// <param name="Data3">Third Parameter Value</param>
        /// <param name="ArgName4">Fourth Parameter Name</param>
        /// <param name="Data4">Fourth Parameter Value</param>
        /// <param name="ArgName5">Fifth Parameter Name</param>
        /// <param name="Data5">Fifth Parameter Value</param>
        /// <param name="ArgName6">Sixth Parameter Name</param>
        /// <param name="Data6">Sixth Parameter Value</param>
        public NamedEventArgs(string ArgName1, object Data1,
                    string ArgName2, object Data2,
                    string ArgName3, object Data3,
                    string ArgName4, object Data4,
                    string ArgName5, object Data5,
                    string ArgName6, object Data6)
		{
			m_Data = new Hashtable();

            m_Data.Add(ArgName1, Data1);
            m_Data.Add(ArgName2, Data2);
            m_Data.Add(ArgName3, Data3);
            m_Data.Add(ArgName4, Data4);
            m_Data.Add(ArgName5, Data5);
            m_Data.Add(ArgName6, Data6);
		}

        /// <summary>
        /// When seven parameters are to be passed in the EventArgs
        /// </summary>
        /// <param name="ArgName1">First Parameter Name</param>
        /// <param name="Data1">First Parameter Value</param>
        /// <param name="ArgName2">Second Parameter Name</param>
        /// <param name="Data2">Second Parameter Value</param>
        /// <param name="ArgName3">Third Parameter Name</param>
        /// <param name="Data3">Third Parameter Value</param>
        /// <param name="ArgName4">Fourth Parameter Name</param>
        /// <param name="Data4">Fourth Parameter Value</param>
        /// <param name="ArgName5">Fifth Parameter Name</param>
        /// <param name="Data5">Fifth Parameter Value</param>
        /// <param name="ArgName6">Sixth Parameter Name</param>
        /// <param name="Data6">Sixth Parameter Value</param>
        /// <param name="ArgName7">Seventh Parameter Name</param>
        /// <param name="Data7">Seventh Parameter Value</param>
        public NamedEventArgs(string ArgName1, object Data1,
                    string ArgName2, object Data2,
                    string ArgName3, object Data3,
                    string ArgName4, object Data4,
                    string ArgName5, object Data5,
                    string ArgName6, object Data6,
                    string ArgName7, object Data7)
        {
            m_Data = new Hashtable();

            m_Data.Add(ArgName1, Data1);
            m_Data.Add(ArgName2, Data2);
            m_Data.Add(ArgName3, Data3);
            m_Data.Add(ArgName4, Data4);
            m_Data.Add(ArgName5, Data5);
            m_Data.Add(ArgName6, Data6);
            m_Data.Add(ArgName7, Data7);
        }

        /// <summary>
        /// When eight parameters are to be passed in the EventArgs
        /// </summary>
        /// <param name="ArgName1">First Parameter Name</param>
        /// <param name="Data1">First Parameter Value</param>
        /// <param name="ArgName2">Second Parameter Name</param>
        /// <param name="Data2">Second Parameter Value</param>
        /// <param name="ArgName3">Third Parameter Name</param>
        /// <param name="Data3">Third Parameter Value</param>
        /// <param name="ArgName4">Fourth Parameter Name</param>
        /// <param name="Data4">Fourth Parameter Value</param>
        /// <param name="ArgName5">Fifth Parameter Name</param>
        /// <param name="Data5">Fifth Parameter Value</param>
        /// <param name="ArgName6">Sixth Parameter Name</param>
        /// <param name="Data6">Sixth Parameter Value</param>
        /// <param name="ArgName7">Seventh Parameter Name</param>
        /// <param name="Data7">Seventh Parameter Value</param>
        /// <param name="ArgName8">Eighth Parameter Name</param>
        /// <param name="Data8">Eighth Parameter Value</param>
        public NamedEventArgs(string ArgName1, object Data1,
                    string ArgName2, object Data2,
                    string ArgName3, object Data3,
                    string ArgName4, object Data4,
                    string ArgName5, object Data5,
                    string ArgName6, object Data6,
                    string ArgName7, object Data7,
                    string ArgName8, object Data8)
        {
            m_Data = new Hashtable();

            m_Data.Add(ArgName1, Data1);
            m_Data.Add(ArgName2, Data2);
            m_Data.Add(ArgName3, Data3);
            m_Data.Add(ArgName4, Data4);
            m_Data.Add(ArgName5, Data5);
            m_Data.Add(ArgName6, Data6);
            m_Data.Add(ArgName7, Data7);
            m_Data.Add(ArgName8, Data8);
        }

        #endregion

        #region "Subs / Functions"

        /// <summary>
        /// Adding a name that already exists throws; to replace a value, use Data[name].
        /// </summary>
        public void Add(string ArgName, object Data)
        {
            m_Data.Add(ArgName, Data);
        }

        /// <summary>
        /// A missing name and a name stored with a null value both return Default.
        /// </summary>
        private object GetObject( string Name, object Default)
        {
            object Obj = m_Data[Name];
            if (Obj == null)	return Default;
            return Obj;
        }

        #endregion

        #region "Operators"

        /// <summary>
        /// Returns null when the name is missing or the stored value is of another type.
        /// </summary>
        public System.EventHandler As_EventHandler(string Name)
        { return m_Data[Name] as System.EventHandler; }

        public System.IO.MemoryStream As_MemoryStream(string Name)
        { return m_Data[Name] as System.IO.MemoryStream; }

        #endregion

        #region "Properties"

        public System.Collections.Hashtable Data
        {
            get { return m_Data; }
        }

        /// <summary>
        /// Convert.ToBoolean also accepts strings such as "True" and numbers, where nonzero means
        /// true; other strings throw FormatException.
        /// </summary>
        public bool Value(string Name, bool Default)
        { return System.Convert.ToBoolean(GetObject(Name, Default)); }

        /// <summary>
        /// A stored non-string value gives null here rather than Default.
        /// </summary>
        public string Value(string Name, string Default)
        { return GetObject(Name, Default) as string; }

        public object Value(string Name, Object Default)
        { return GetObject(Name, Default); }

        /// <summary>
        /// Convert.ToInt32 parses strings and rounds doubles to the nearest even number, so 2.5
        /// gives 2; values out of range throw OverflowException.
        /// </summary>
        public int Value(string Name, int Default)
        { return System.Convert.ToInt32(GetObject(Name, Default)); }

        /// <summary>
        /// The stored value must be of type T, or the cast throws.
        /// </summary>
        public T Value<T>(string Name, T Default)
        { return (T)GetObject(Name, Default); }

        #endregion
    }
}
