using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Xsl;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.IO;
using ALRATO;
using Renrenia;

namespace CoreModules
{
	/// <summary>
	/// Named CONFIGURATION sections with a PRODUCTID, kept in one XML file.
	/// </summary>
	public class TestAndConfiguration
	{
		private const string PRODUCTID_TAG         = "PRODUCTID";
		private const string CONFIGURATION_TAG     = "CONFIGURATION";
		
		private const string XmlFileHeader =
			@"<?xml version='1.0' encoding='utf-8' ?>" +
			@"<!DOCTYPE CNF [" +
			@"<!ELEMENT PRODUCTID (#PCDATA)><!ELEMENT PRODUCTID ANY>" +
			@"<!ELEMENT CONFIGURATION (#PCDATA)><!ELEMENT CONFIGURATION ANY><!ATTLIST CONFIGURATION name ID #REQUIRED>" +
			@"<!ELEMENT SET (#PCDATA)><!ELEMENT SET ANY><!ATTLIST SET parameter CDATA #REQUIRED>" +
			@"<!ELEMENT SLEEP (#PCDATA)><!ELEMENT SLEEP ANY>" +
			@"]>" +
			@"<CNF/>";
		
		private XmlDocument m_Document;
		private string      m_FileName;
		private string      m_productId;
		
		/// <summary>
		/// Gets a reference to the underlying XmlDocument loaded in this configuration.
		/// </summary>
		public XmlDocument Document
		{
			get { return m_Document; }
		}
		
		public TestAndConfiguration(string ProductType, string file)
		{
			m_Document = new XmlDocument();
			// No external entities or DTDs are fetched while loading.
			m_Document.XmlResolver = null;
			m_FileName = file;
			m_productId = ProductType;
			if (File.Exists(file)) {
				try {
					m_Document.Load(file);
					
					XmlNodeList productIdNodes = m_Document.GetElementsByTagName(PRODUCTID_TAG);
					if (productIdNodes.Count > 0) {
						// A PRODUCTID in an existing file overrides the ProductType argument.
						m_productId = productIdNodes[0].InnerText;
					}
				} catch (Exception ex) {
					EventBus.Log("Exception", "TestAndConfiguration", "Unable to load configuration: " + file, ex);
					
					// An unreadable file is replaced in memory by an empty document. Save then
					// overwrites the file.
					m_Document.LoadXml(XmlFileHeader);
					
					XmlElement product = m_Document.CreateElement(PRODUCTID_TAG);
					product.InnerText = ProductType;
					m_Document.DocumentElement.AppendChild(product);
				}
			}
			else {
				m_Document.LoadXml(XmlFileHeader);
				
				XmlElement product = m_Document.CreateElement(PRODUCTID_TAG);
				product.InnerText = ProductType;
				m_Document.DocumentElement.AppendChild(product);
			}
		}
		
		public string[] GetNameList()
		{
			StringCollection list = new StringCollection();
			string nameIdTag;
			
			XmlNodeList Configurations = m_Document.GetElementsByTagName(CONFIGURATION_TAG);
			foreach (XmlElement ConfigurationNode in Configurations) {
				// Sections without a name attribute are left out.
				nameIdTag = ConfigurationNode.GetAttribute("name");
				if (!string.IsNullOrEmpty(nameIdTag))
					list.Add(nameIdTag);
			}

			// Put the collection into a string array and return it.
			
			string[] nameIdTags = new string[list.Count];
			list.CopyTo(nameIdTags, 0);
			return nameIdTags;
		}
		
		public XmlElement GetSection(string nodeName)
		{
			string nameIdTag;
			XmlNodeList ConfigureSections = m_Document.GetElementsByTagName(CONFIGURATION_TAG);
			foreach (XmlElement Section in ConfigureSections) {
				nameIdTag = Section.GetAttribute("name");
				// Returns the first matching section.
				if (!string.IsNullOrEmpty(nameIdTag) && nameIdTag == nodeName)
					return Section;
			}
			return null;
		}
		
		public XmlElement CreateSection(string nodeName)
		{
			XmlElement Section = null;
			// Returns null when the name already exists, and nothing is added.
			if (GetSection(nodeName) == null)
			{
				Section = m_Document.CreateElement(CONFIGURATION_TAG);
				// Set before any child element is appended. Setting InnerText later would replace
				// the children.
				Section.InnerText = this.ProductType;
				Section.SetAttribute("name", nodeName);
				m_Document.DocumentElement.AppendChild(Section);
			}
			
			return Section;
		}

		public bool DeleteSection(string nodeName)
		{
			XmlElement Section = GetSection(nodeName);
			
			if (Section != null) {
				m_Document.DocumentElement.RemoveChild(Section);
				return true;
			}
			return false;
		}
		
		public void AddElementToSection(XmlElement section, string nodeName, string name, string value, string display)
		{
			XmlElement item = m_Document.CreateElement(nodeName);
			item.SetAttribute("parameter", name);
			
			if (!string.IsNullOrEmpty(display))
				item.SetAttribute("text", display);
			
			item.InnerText = value;
			section.AppendChild(item);
		}
		
		public void AddElementToSection(XmlElement section, string nodeName, string name, int index, string value, string display)
		{
			XmlElement item = m_Document.CreateElement(nodeName);
			item.SetAttribute("parameter", name);
			item.SetAttribute("index", index.ToString());
			
			// The display text is written only on the element with index 0.
			if (!string.IsNullOrEmpty(display) && index == 0)
				item.SetAttribute("text", display);
			
			item.InnerText = value;
			section.AppendChild(item);
		}
		
		public string ProductType
		{
			get { return m_productId; }
		}
		
		public void Save()
		{
			// Writes to the file named at construction, overwriting it.
			m_Document.Save(m_FileName);
		}
	}
}
