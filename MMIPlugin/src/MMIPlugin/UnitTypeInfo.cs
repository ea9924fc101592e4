/*
 * Holds a unit type with the product key looked up for it and whether that key is valid, plus a
 * parameter object and event handler set by callers. The lookup runs in the constructor and again
 * on each UpdateKey call.
 */
using System;
using Tools;
using Renrenia;
using CoreModules;

namespace MMIPlugin
{
    internal class UnitTypeInfo
    {
        private IParameter m_Parameter;
        private ProductKey m_ProductKey;
        private bool m_keyOk;

        public string Utype
        {
            get { return m_type; }
        }

        private string m_type;
        public UnitTypeInfo(string type) 
        {
            m_type = type;
            UpdateKey();                
        }

        public void UpdateKey()
        {
            m_keyOk = false;
            ProductKeys keys = FactoryRegistry.GetObject("ProductKeys") as ProductKeys;

            // A type with no registered key gets an empty string, so a ProductKey is still built;
            // m_keyOk is cleared first, so IsOk reads false if the lookup throws.
            string key = keys.Lookup(m_type);
            if (key == null)
            {
                key = "";
            }
            m_ProductKey = new ProductKey(key);

            m_keyOk = ProductKey.Valid;
        }

        public ProductKey ProductKey 
        {
            get { return m_ProductKey; }
        }

        public bool IsOk
        {
            get { return m_keyOk; }
        }

        public IParameter Parameter
        {
            get { return m_Parameter; }
            set { m_Parameter = value; }
        }

        private EventHandler m_typeHandler;
        public EventHandler Handler
        {
            get { return m_typeHandler; }
            set { m_typeHandler = value; }
        }
    }
}
