/*
 * Reads module entries from the application's "moduleloader" configuration section and builds one
 * shared system configuration on request. GetConfiguration fetches the section as an XML node, and
 * the constructor turns each "module" element into a ModuleInfo with its assembly, class and any
 * extra attributes. ConfigurationFactory creates a SystemConfiguration from an XML file the first
 * time GetObject is called and returns that same object on every later call.
 */
namespace Renrenia {
    using System;
    using System.Configuration;
    using System.Xml;
    using System.Collections;
    public class ModuleLoaderConfiguration {
        /// <summary>
        /// Node containing the configuration information
        /// </summary>
        private const string TAG_MODULERUNNER = "moduleloader";
        private const string TAG_MODULE = "module";
        private const string ATTR_ASSEMBLY = "assembly";
        private const string ATTR_CLASS = "class";
        private System.Collections.ArrayList modules = new System.Collections.ArrayList();
        /// <summary>
        /// If the section is absent and GetConfig returns null, the cast passes null through and
        /// the constructor leaves Modules empty.
        /// </summary>
        public static ModuleLoaderConfiguration GetConfiguration() {
            return new ModuleLoaderConfiguration(((System.Xml.XmlNode)(System.Configuration.ConfigurationSettings.GetConfig(TAG_MODULERUNNER))));
        }

        /// <summary>
        /// A node that is not an element is ignored, so the list stays empty rather than throwing.
        /// </summary>
        public ModuleLoaderConfiguration(System.Xml.XmlNode node) {
            System.Xml.XmlElement elem = node as System.Xml.XmlElement;
            if ((elem != null)) {
                // GetElementsByTagName matches "module" elements at any depth below the section,
                // not only its direct children.
                System.Xml.XmlNodeList nodelist = elem.GetElementsByTagName(TAG_MODULE);
                this.modules.Clear();
                // Capacity is sized for every matched element, although entries lacking an
                // assembly or class are later skipped.
                this.modules.Capacity = nodelist.Count;
                System.Collections.IEnumerator enumerator1 = nodelist.GetEnumerator();
                try {
                    while (enumerator1.MoveNext()) {
                        System.Xml.XmlNode item = ((System.Xml.XmlNode)(enumerator1.Current));
                        System.Xml.XmlElement item_element = item as System.Xml.XmlElement;
                        if ((item_element != null)) {
                            System.String asmfile = null;
                            System.String classname = null;
                            // Stays null when the element has only the assembly and class
                            // attributes, so consumers of Properties must handle null.
                            System.Collections.IDictionary properties = null;
                            System.Collections.IEnumerator enumerator = item_element.Attributes.GetEnumerator();
                            try {
                                while (enumerator.MoveNext()) {
                                    System.Xml.XmlAttribute attr = ((System.Xml.XmlAttribute)(enumerator.Current));
                                    System.String index_1 = attr.Name;
                                    switch (index_1) {
                                        case ModuleLoaderConfiguration.ATTR_ASSEMBLY:
                                            asmfile = attr.Value;
                                            break;
                                        case ModuleLoaderConfiguration.ATTR_CLASS:
                                            classname = attr.Value;
                                            break;
                                        // Any other attribute becomes a string property, e.g.
                                        // timeout="5" adds key "timeout" with value "5".
                                        default:
                                            if ((properties == null)) {
                                                properties = new System.Collections.Hashtable();
                                            }
                                            properties.Add(attr.Name, attr.Value);
                                            break;
                                    }
                                }
                            }
                            finally {
                                System.IDisposable disposable = enumerator as System.IDisposable;
                                if ((disposable != null)) {
                                    disposable.Dispose();
                                }
                            }
                            // Entries with a missing or empty assembly or class are dropped
                            // without error, so a typo in either attribute silently removes that
                            // module.
                            if ((((asmfile != null) 
                                   && ((classname != null) 
                                   && (!(asmfile == "") 
                                   && (!(classname == ""))))))) {
                                ModuleInfo minfo = new ModuleLoaderConfiguration.ModuleInfo(asmfile, classname, properties);
                                this.modules.Add(minfo);
                            }
                        }
                    }
                }
                finally {
                    System.IDisposable disposable = enumerator1 as System.IDisposable;
                    if ((disposable != null)) {
                        disposable.Dispose();
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the live internal list rather than a copy; its items are ModuleInfo, which is
        /// internal, so only code in this assembly can read their fields.
        /// </summary>
        public System.Collections.ICollection Modules {
            get {
                return this.modules;
            }
        }
        
        /// <summary>
        /// Immutable record of one configured module, holding the assembly file, the class name and
        /// the optional property table exactly as read from the attributes.
        /// </summary>
        internal class ModuleInfo {
            private string assemblyFile;
            private string className;
            private System.Collections.IDictionary properties;
            public ModuleInfo(string assemblyFile, string className, System.Collections.IDictionary properties) {
                this.assemblyFile = assemblyFile;
                this.className = className;
                this.properties = properties;
            }

            public string AssemblyFile {
                get {
                    return this.assemblyFile;
                }
            }
            
            public string ClassName {
                get {
                    return this.className;
                }
            }
            
            public System.Collections.IDictionary Properties {
                get {
                    return this.properties;
                }
            }

            public override string ToString() {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("Class name: ");
                sb.Append(this.className);
                sb.Append("Assembly name: ");
                sb.Append(this.assemblyFile);
                return sb.ToString();
            }
        }
    }
}
namespace CoreModules {
    using System.Threading;
    using Renrenia;
    
    
    public class ConfigurationFactory : Renrenia.IFactory {
        private SystemConfiguration m_configuration;

        /// <summary>
        /// Builds the configuration lazily under a lock on this factory, so concurrent first calls
        /// create only one instance.
        /// </summary>
        public object GetObject(object[] args) {
            Monitor.Enter(this);
            try {
                if ((m_configuration == null)) {
                    string szArg = "SystemConfiguration";
                    // Only the first successful call's argument picks the file; later arguments
                    // are ignored once the instance exists. With no arguments the file is
                    // "SystemConfiguration.xml".
                    if ((args.Length > 0)) {
                        szArg = (args[0] as string);
                    }

                    m_configuration = new SystemConfiguration(string.Format("{0}.xml", szArg));
                }
                return m_configuration;
            }
            finally {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Matches the default file base name used by GetObject.
        /// </summary>
        public string Name {
            get {
                return "SystemConfiguration";
            }
        }
    }
}
