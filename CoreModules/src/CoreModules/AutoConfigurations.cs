/*
 * Collects the distinct product IDs named in the unit configuration files kept under the local
 * application data folder Tool4Cool\ParameterFileNames. Each file whose path contains "_cnf.xml"
 * after its first character is loaded as XML, and the text of its first PRODUCTID element is added
 * once. A missing folder, or a single file that fails to load, yields an empty array rather than a
 * partial list.
 */
using System;
using System.Collections.Generic;
using Renrenia;
using System.Xml;
using System.Xml.Serialization;
using ALRATO;
using System.Resources;
using System.Collections.Specialized;
using System.IO;


namespace CoreModules
{
    public class AutoConfigurations
    {
        #region local variables

        private const string PRODUCTID_TAG = "PRODUCTID";
        private string m_FileName;
        private XmlDocument m_Document;
        StringCollection strProducts = new StringCollection();

        #endregion

        #region Constructors

        public AutoConfigurations()
        {
        }
        #endregion
        public string[] GetUnitNameList()
        {
            StringCollection names = new StringCollection();
            try
            {
                // ParameterFileNames keeps its parameter files in this same folder when its
                // configuration loads, and TestAndConfigurationFactory appends "_cnf.xml" to those
                // names, so the files matched here are the ones it creates.
                string strCommonFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)+"\\Tool4Cool";
                string strXMLFolder = strCommonFolder + "\\ParameterFileNames";
                string[] strFileNames = System.IO.Directory.GetFiles(strXMLFolder);

                if(strFileNames != null )
                {
                    foreach(string strFName in strFileNames )
                    {
                        if( strFName.IndexOf( "_cnf.xml" ) > 0 )
                        {
                            m_FileName = strFName;
                            // A file can disappear between the listing and the load; it is skipped
                            // so it cannot fail the whole call.
                            if (!File.Exists(m_FileName))
                                continue;
                            try
                            {
                                m_Document = new XmlDocument();
                                // With no resolver, external resources referenced by the document
                                // are not fetched during Load.
                                m_Document.XmlResolver = null;
                                m_Document.Load(m_FileName);
                                XmlNodeList ProductIdNodes = m_Document.GetElementsByTagName("PRODUCTID");
                                if (ProductIdNodes.Count > 0)
                                {
                                    string strProduct = ProductIdNodes[0].InnerText;
                                    // Each ID is added once, in the order it is first met in the
                                    // listing.
                                    if (!names.Contains(strProduct))
                                        names.Add(strProduct);
                                }
                            }
                            catch
                            {
                                // One unreadable file discards every ID found so far and returns
                                // an empty array.
                                string[] temp = new string[0];
                                return temp;
                            }
                        }
                    }
                    string[] returnVal = new string[names.Count];

                    names.CopyTo( returnVal, 0 );
                    return returnVal;
                }
                else
                {
                    string[] temp = new string[0];
                    return temp;
                }
                
                
            }
            catch (Exception e)
            {
                string[] temp = new string[0];
                return temp;
            }
        }
    }
}
