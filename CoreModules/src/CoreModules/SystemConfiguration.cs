using System;
using System.Xml;
using System.IO;

namespace CoreModules
{
	/// <summary>
	/// Manages the system configuration stored in an xml file.
	/// </summary>
	public class SystemConfiguration
	{

		#region Implementation

		/// <summary>
		/// Header to use on new xml configuration files
		/// </summary>
		private const string XmlFileHeader =
			"<?xml version='1.0' encoding='utf-8' ?>" +
			"<!DOCTYPE CONFIGURATION [" +
			"<!ELEMENT CONFIGURATION ANY>" +
			"<!ELEMENT Section ANY>" +
			"<!ELEMENT WorkingFolder (#PCDATA)>" +
            "<!ELEMENT FileName (#PCDATA)>" +
			"<!ATTLIST Section id ID #REQUIRED>" +
			"]>" +
			"<CONFIGURATION/>";

		/// <summary>
		/// Xml document used to store configuration
		/// </summary>
		private XmlDocument m_Document;

		/// <summary>
		/// File name where system configuration is stored
		/// </summary>
		private string m_xmlFileName;

        /// <summary>
        /// All loads prefer this local copy and Save only ever writes here; m_xmlFileName is just
        /// the seed source.
        /// </summary>
        private string m_workFile;

        /// <summary>
        /// Shared instance fields that GetXmlNodeByName overwrites on every call, so concurrent
        /// calls can interfere.
        /// </summary>
        XmlNodeList xmlNodeList = null;
        XmlNode xmlNodeToFind = null;
        string strMatchVal;

		#endregion

		#region Constructor

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="fileName">Name of file where configuration is stored</param>
		public SystemConfiguration(string fileName)
		{
			m_xmlFileName = fileName;
			m_Document = new XmlDocument();
			// The inline DTD makes Section ids real XML IDs, so GetElementById can find them.
			m_Document.XmlResolver = null;
			try
			{
                //Path to save configuration file locally
                string dirPathName = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tool4Cool");
                m_workFile = Path.Combine(dirPathName, Path.GetFileName(fileName));

				if (File.Exists(m_workFile))
				{
					m_Document.Load(m_workFile);
				}
                else if (File.Exists(fileName))
                {
                    m_Document.Load(fileName);
                }
				else
				{
					m_Document.LoadXml(XmlFileHeader);
				}
			}
			catch (Exception ex)
			{
				ALRATO.EventBus.Log("Info", "Configuration", "Loading of system configuration failed.", ex);
				// Any load error starts over from an empty configuration; the file is not touched
				// until Save.
				m_Document.LoadXml(XmlFileHeader);
			}
		}

		/// <summary>
		/// Saves the configuration
		/// </summary>
		public void Save()
		{
			lock (this)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(m_workFile));
				m_Document.Save(m_workFile);
			}
		}

		#endregion

		#region public methods

		/// <summary>
		/// Gets a xml element for the specified section
		/// </summary>
		/// <param name="sectionName">Name os section</param>
		/// <returns>A xml element</returns>
		public XmlElement GetSection(string sectionName)
		{
			XmlElement section;
			lock (this)
			{
				// Missing sections are created in memory, so reading a section changes the
				// document, although nothing is saved without Save.
				section = m_Document.GetElementById(sectionName);
				if (section == null)
				{
					section = m_Document.CreateElement("Section");
					section.SetAttribute("id", sectionName);
					m_Document.DocumentElement.AppendChild(section);
				}
			}
			return section;
		}

		/// <summary>
		/// Gets an element from the specified section
		/// </summary>
		/// <param name="sectionName">Name of section</param>
		/// <param name="elementName">Name of element</param>
		/// <param name="Default">Default value</param>
		/// <returns>Value or default if not found</returns>
		public string GetElement(string sectionName, string elementName, string Default)
		{
			XmlElement section = GetSection(sectionName);
			// Locks only this section; other threads can still change the document through
			// GetSection.
			lock (section)
			{
				// Element names are normalized, so "Baud Rate" and "baud_rate" refer to the same
				// element.
				string sElement = elementName.Replace(' ', '_').ToLower();
				XmlElement element = section[sElement];
				return (element != null) ? element.InnerText : Default;
			}
		}

        public string GetElement_NoDefault(string sectionName, string elementName)
        {
            XmlElement section = GetSection(sectionName);
            lock (section)
            {
                string sElement = elementName.Replace(' ', '_').ToLower();
                XmlElement element = section[sElement];
                return (element != null) ? element.InnerText : string.Empty;
            }
        }

        public string GetElement_baud(string sectionName, string elementName)
        {
            XmlElement section = GetSection(sectionName);
            lock (section)
            {
                string sElement = elementName.Replace(' ', '_').ToLower();
                XmlElement element = section[sElement];
                return (element != null) ? element.InnerText : string.Empty;
            }
        }

		/// <summary>
		/// Sets an element in the specified section. 
		/// </summary>
		public void SetElement(string sectionName, string elementName, string value)
		{
			XmlElement section = GetSection(sectionName);
			string sElement = elementName.Replace(' ', '_').ToLower();
			lock (section)
			{
				XmlElement element = section[sElement];
				if (element == null)
				{
					element = m_Document.CreateElement(sElement);
					section.AppendChild(element);
				}
				element.InnerText = value;
			}
		}


        /// <summary>
        /// Matches the given matchvalue against a selected element and sets an element for the matched section.
        /// </summary>
        public void SetElementToSection(string sectionNameToFind, string xmlMatchValueNodeName, string xmlMatchValue, int xmlMatchValueNodeType, string elementName, string value)
        {
            XmlNode section = GetSectionofNodeByName(sectionNameToFind, xmlMatchValueNodeName, xmlMatchValue, xmlMatchValueNodeType);
            XmlNode findNode;
            string sElement = elementName.Replace(' ', '_').ToLower();

            try
            {
                // Searches descendants as well, and removes the first match only when it is a
                // direct child; otherwise RemoveChild throws and that is logged.
                findNode = section.SelectSingleNode(".//" + sElement);
                if (findNode != null)
                {
                    section.RemoveChild(findNode);
                }
            }
            catch(Exception e)
            {
                ALRATO.EventBus.Log("Exception", "SystemConfiguration","saving  settings of: "+ sElement  +"to system configuration file", e);
            }
           
            lock (section)
            {
                
                // Because of the removal above, the element is normally recreated and appended as
                // the last child.
                XmlElement element = section[sElement];
                if (element == null)
                {
                    element = m_Document.CreateElement(sElement);
                    section.AppendChild(element);
                }

                element.InnerText = value;
            }
        }

        /// <summary>
        /// Matches the given matchvalue against a selected element and gets the element for the matched section.
        /// </summary>
        public string GetElementFromSection(string sectionNameToFind, string xmlMatchValueNodeName, string xmlMatchValue, int xmlMatchValueNodeType, string elementName, string Default) 
        {
            XmlNode section = GetSectionofNodeByName(sectionNameToFind, xmlMatchValueNodeName, xmlMatchValue, xmlMatchValueNodeType);
            

            lock (section)
            {
                string sElement = elementName.Replace(' ', '_').ToLower();
                XmlElement element = section[sElement];
                return (element != null) ? element.InnerText : Default;
            }
        }

        /// <summary>
        /// Finds the node in the xml document by the given matchvalue, creating it if missing
        /// </summary>
        public XmlNode GetSectionofNodeByName(string strNodeToFind, string xmlMatchValueNodeName, string xmlMatchValue, int xmlMatchValueNodeType)
        {
            lock (this)
            {
                // Nodes that have to be created always go under the AutoparaLog section, whatever
                // the search finds elsewhere.
                XmlElement section = GetSection("AutoparaLog");
                XmlNode nodeToFind = GetXmlNodeByName(strNodeToFind, xmlMatchValueNodeName, xmlMatchValue, xmlMatchValueNodeType);
                if (nodeToFind == null)
                {
                    XmlElement nodeInserted = m_Document.CreateElement(strNodeToFind);
                    // The match value is stored as the id attribute, so later lookups find the
                    // node only when they use type 1 with the name "id".
                    nodeInserted.SetAttribute("id", xmlMatchValue);
                    nodeToFind = section.AppendChild(nodeInserted);
                    return nodeToFind;
                }
                else
                {
                    return nodeToFind;
                }
            }
        }

        /// <summary>
        /// Gets the XMlNode by the given node name.
        /// The Value condition also need to be matched  
        /// </summary>
        public XmlNode GetXmlNodeByName(string strNodeToFind, string xmlMatchValueNodeName, string xmlMatchValue, int xmlMatchValueNodeType)
        {
            xmlNodeList = this.m_Document.GetElementsByTagName(strNodeToFind);
            foreach (XmlNode node in xmlNodeList)
            {
                // Type 1 matches an attribute and type 2 a child node. For any other type,
                // strMatchVal keeps the value from the previous call.
                if (xmlMatchValueNodeType == 1)
                {
                    // A node without that attribute is skipped.
                    XmlAttribute matchAttr = node.Attributes[xmlMatchValueNodeName];
                    if (matchAttr == null)
                        continue;
                    strMatchVal = matchAttr.InnerText;
                }
                else if (xmlMatchValueNodeType == 2)
                {
                    strMatchVal = node.SelectSingleNode(xmlMatchValueNodeName).InnerText;
                }
                
                //Check This Node is the node you're searching
                if (strMatchVal == xmlMatchValue)
                {
                    xmlNodeToFind = node;
                    return xmlNodeToFind;
                }
            }
            return null;
        }

        /// <summary>
        /// Delete XMLNode
        /// </summary>
        public void DeleteElement(string sectionNameToFind, string xmlMatchValueNodeName, string xmlMatchValue, int xmlMatchValueNodeType)
        {
            XmlNode node;
            // The lookup creates the node if it is absent, so node is never null here and a
            // missing node is added and then removed straight away.
            node = GetSectionofNodeByName(sectionNameToFind, xmlMatchValueNodeName, xmlMatchValue, xmlMatchValueNodeType);

            if (node != null)
                node.ParentNode.RemoveChild(node);
        }

        #endregion 
	}
}
