using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Resources;

namespace CoreModules
{
    /// <summary>
    /// Maps unit types to parameter file names in an XML file that is saved after each new mapping.
    /// </summary>
    public class ParameterFileNames
    {
        // We store the file names each time a new file name is required.
        // This allows multiple instances of the application to share the configured file names.
        // The names are stored in an xml configuration file.
        private const string XmlFileHeader = "<?xml version='1.0' encoding='utf-8' ?><!DOCTYPE FileNames [<!ELEMENT FileName (#PCDATA)><!ELEMENT FileNames ANY><!ATTLIST FileName id ID #REQUIRED>]><FileNames/>";
        /// <summary>
        /// For example, with folder C:\Data and number 3 this gives "C:\Data\Parm3".
        /// </summary>
        private const string m_DefaultName = @"{0}\Parm{1}";
        private const string m_DefaultSearchName = @"Parm{0}*";

        private string m_WorkingFolder;
        private XmlDocument m_Document;
        private int m_FileNumber;
        private string m_xmlFileName;
        private string m_ModuleName = "ParameterFileNames";

        public ParameterFileNames()
            : base()
        {
            m_WorkingFolder = "ParameterFileNames";
            string defaultxmlFileName = "ParameterFileNames.xml";

            try
            {
                // If the configuration cannot be read, m_WorkingFolder stays the relative
                // "ParameterFileNames" and m_xmlFileName is placed in that folder.
                SystemConfiguration systemConfig = Renrenia.FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
                string xmlFileName = systemConfig.GetElement(m_ModuleName, "FileName", "ParameterFileNames.xml");
                // The XML path - Determine the path (Local app data\Tool4Cool\ParameterFileNames)  
                m_WorkingFolder = System.IO.Path.Combine
                    (System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tool4Cool");
                m_xmlFileName = System.IO.Path.Combine(m_WorkingFolder, xmlFileName);
                // we store the unit cfg in the parameter files folder.
                m_WorkingFolder = Path.Combine(m_WorkingFolder, "ParameterFileNames");
                // A copy of the file in the current directory is used as the starting list when
                // the per-user file does not yet exist.
                defaultxmlFileName = System.IO.Path.Combine(System.Environment.CurrentDirectory, xmlFileName);
            }
            catch (Exception e)
            {
                ALRATO.EventBus.Log("Error", m_ModuleName, "Could not read configuration.", e);
                if (m_xmlFileName == null)
                    m_xmlFileName = Path.Combine(m_WorkingFolder, defaultxmlFileName);
            }
            // Trailing backslashes are removed so that the names built with m_DefaultName have
            // exactly one separator.
            m_WorkingFolder = m_WorkingFolder.Trim().TrimEnd(new char[] { '\\' });

            // Create the folders
            Directory.CreateDirectory(m_WorkingFolder);
            m_Document = new XmlDocument();
            m_Document.XmlResolver = null;
            // Check to see if there is an file already in existence For the file names.
            if (File.Exists(m_xmlFileName))
            {
                // Attempt to read the saved file names from the XML file.
                m_Document.Load(m_xmlFileName);
            }
            else
            {
                // check if the first config file existed.
                if (File.Exists(defaultxmlFileName))
                {
                    m_Document.Load(defaultxmlFileName);
                }
                else
                {
                    // Could not load existing file names - create a new Xml document.
                    m_Document.LoadXml(XmlFileHeader);
                }
            }
        }

        /// <summary>
        /// Use to find the parameter file name associated with a unit type
        /// </summary>
        /// <param name="TypeID">The Type of unit for which you want its parameter file name.</param>
        /// <returns>The fully qualified name of the parameter file associated with the unit type.</returns>
        public string Lookup(string TypeID)
        {
            string retVal;
            // ID values cannot hold '?' and cannot start with a digit, so '?' becomes '_' and a
            // leading '_' is added; for example "A?1" becomes "_A_1".
            string elementName = String.Format("_{0}", TypeID.Replace('?', '_'));
            lock (this)
            {
                XmlElement result = m_Document.GetElementById(elementName);

                if (result != null)
                {
                    retVal = result.InnerText;
                }
                else
                {
                    // An unknown type gets a new file name, which is saved straight away, so the
                    // next lookup of the same type returns the same name.
                    retVal = this.NewFileName();

                    Add(TypeID, retVal);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Adds a file to the list of Unit types and file names .
        /// </summary>
        /// <param name="TypeID">The type of unit.</param>
        /// <param name="FileName">The unique name of the file.</param>
        public void Add(string TypeID,string FileName)
        {
            string elementName = String.Format("_{0}", TypeID.Replace('?', '_'));
            XmlElement element = m_Document.GetElementById(elementName);
            if (element == null)
            {
                element = m_Document.CreateElement("FileName");
                element.SetAttribute("id", elementName);
            }
            element.InnerText = FileName;
            // Appending an element that is already in the document moves it to the end rather than
            // adding a copy.
            m_Document.DocumentElement.AppendChild(element);
            // save any changes.
            m_Document.Save(this.m_xmlFileName);
        }

        /// <summary>
        /// Numbers are counted from m_FileNumber, which starts at 0 for each instance, until a name
        /// is neither in the document nor present on disk under "Parm&lt;n&gt;*".
        /// </summary>
        private string NewFileName()
        {
            string[] Files;       // Names to use
            string retVal;

            XmlNodeList nodeList = m_Document.GetElementsByTagName("FileName");
            StringCollection names = new StringCollection();

            foreach (XmlElement element in nodeList)
            {
                names.Add(element.InnerText);
            }

            while (true)
            {
                m_FileNumber++;
                retVal = String.Format(m_DefaultName, m_WorkingFolder, m_FileNumber);
                if (!names.Contains(retVal))
                {
                    string searchName = String.Format(m_DefaultSearchName, m_FileNumber);
                    // The search pattern also matches longer numbers, so "Parm1*" finds Parm12 as
                    // well and skips number 1 while such a file exists.
                    Files = Directory.GetFiles(m_WorkingFolder, searchName);
                    if (Files.Length <= 0)
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns a dictionary with the list of type:filename pairs used for configuring units.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> List()
        {
            Dictionary<string, string> retVal = new Dictionary<string, string>();
            lock (this)
            {
                XmlNodeList nodeList = m_Document.GetElementsByTagName("FileName");

                foreach (XmlElement element in nodeList)
                {
                    // This reverses the ID encoding by dropping the leading '_' and turning '_'
                    // back into '?', so a type that really contained '_' comes back with '?'
                    // instead.
                    retVal[element.GetAttribute("id").Replace('_', '?').Remove(0, 1)] = element.InnerText;
                }
            }
            return retVal;
        }
    }
}
