/*
 * Stores product keys per type ID in an XML document kept in a subfolder of the local application
 * data folder, and seeds it with built-in defaults on first run. Type IDs may contain '?'
 * wildcards; they are saved as XML ID attributes with a leading '_' and each '?' turned into '_',
 * and List turns them back. Lookup tries in-memory temporary keys first, then an exact ID in the
 * document, then the matching pattern with the fewest wildcards. Add saves permanent keys to the
 * file at once and keeps others only in memory, and Lookup, Add, Delete and List all lock on the
 * instance.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace CoreModules
{
    /// <summary>
    /// This class manages the product keys stored in a local file
    /// </summary>
    public class ProductKeys
    {
        #region Implementation

        /// <summary>
        /// Header to use on new xml configuration files
        /// </summary>
        private const string XmlFileHeader =
            "<?xml version='1.0' encoding='utf-8' ?>" +
            "<!DOCTYPE Products [" +
            "<!ELEMENT Products ANY>" +
            "<!ELEMENT TypeID (#PCDATA)>" +
            "<!ATTLIST TypeID id ID #REQUIRED>" +
            "]>" +
            "<Products></Products>";

        /// <summary>
        /// Xml document used to store product keys
        /// </summary>
        private XmlDocument m_Document;

        //Note for next product key, add at the end of defaultProductKeys dictionary that contains default product keys
        private string m_ModuleName = "ProductKeys";
        /// <summary>
        /// Built-in type-ID patterns and their keys; they are written to the document only when no
        /// local file exists yet.
        /// </summary>
        private Dictionary<string, string> defaultProductKeys = new Dictionary<string, string>();
        /// <summary>
        /// File name where product keys are stored
        /// </summary>
        public string m_xmlFileName;
        /// <summary>
        /// Holds keys that ProductKey does not mark permanent, under their encoded id. These keys
        /// are never saved, and Lookup consults them before the document, while Delete and List
        /// ignore them.
        /// </summary>
        private Dictionary<string, string> m_tempKeys;

        #endregion

        #region Constructor

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="xmlFileName">Name of file to store product keys</param>
        public ProductKeys(string xmlFileName)
        {
            try
            {
                if (defaultProductKeys.Count <= 0)
                {
                    defaultProductKeys.Add("101N????V??.??", "ZH3TT6RBAD1GW8G68ZM1N8G62ZMCORVB3OEGBL12UZNAR");

                    defaultProductKeys.Add("101N071?V??.??", "ZX3TT6RBAD1GRLGB9ZM1N8G62ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("101N0720V??.??", "ZF3TT6RBAD1GRLGBY311N8G62ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("101N0730V??.??", "DG3TT6RBAD1GRLGBU311N8G62ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("101N0732V??.??", "DH3TT6RBAD1GRLGBU911N8G62ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("101N0820V??.??", "DG3TT6RBAD1GRLT6Y311N8G62ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("101N1010V??.??", "DL3TT6RBAD1GWLTB9311N8G62ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("105N54??V0?.??", "MCTTT6RBADEGWXAB8ZM1VLG62ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("105N541?V01.??", "MLTTT6RBADEGWXAB9ZM1VLRB2ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("105N542?V01.??", "8LTTT6RBADEGWXABYZM1VLRB2ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("105N548?V01.??", "8FTTT6RBADEGWXABLZM1VLRB2ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("105N53??V0?.??", "8HTTT6RBADEGWX1B8ZM1VLG62ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("105N531?V01.??", "8CTTT6RBADEGWX1B9ZM1VLG62ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("105N532?V01.??", "MLTTT6RBADEGWX1BYZM1VLRB2ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("105N538?V01.??", "MFTTT6RBADEGWX1BLZM1VLRB2ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("105N539?V01.??", "8FTTT6RBADEGWX1BZZM1VLRB2ZMCOO916IER6GH2YZEIR");

                    defaultProductKeys.Add("105N5020V01.1?", "ZGOTT6RBADEBWLTBWDE1N8G62ZMCOO916IER6GH2YZEIR ");

                    defaultProductKeys.Add("105N5020V01.0?", "HFOTT6RBADEGWXTBYZM1VLRB2ZMCOO916IER6GH2YZEIR ");
                }

                m_tempKeys = new Dictionary<string, string>();
                m_Document = new XmlDocument();
                // With no resolver no external entities are fetched while loading. The internal
                // DTD still declares the id attribute as an ID, which GetElementById relies on.
                m_Document.XmlResolver = null;
                //Path to save product keys file locally
                string dirPathName = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tool4Cool");
                if (!Directory.Exists(dirPathName))
                {
                    Directory.CreateDirectory(dirPathName);
                }
                // Only the file name part of the argument is kept, so the working copy always
                // lives in the local application data folder; the full argument path serves only
                // as a fallback source to load from.
                m_xmlFileName = Path.Combine(dirPathName, Path.GetFileName(xmlFileName));
                if (File.Exists(m_xmlFileName))
                {
                    m_Document.Load(m_xmlFileName);
                }
                else if (File.Exists(xmlFileName))
                {
                    m_Document.Load(xmlFileName);
                }
                else
                {
                    m_Document.LoadXml(XmlFileHeader);
                }

                //if the product key xml document is not created before, then  write product keys to local xml file
                if (!File.Exists(m_xmlFileName))
                {
                    // Defaults are added only when no local copy existed, on top of whatever came
                    // from the fallback file or the empty template; the result is then saved to
                    // the local path.
                    foreach (var element in defaultProductKeys.Keys)
                    {
                        XmlElement pk = m_Document.CreateElement("TypeID");
                        // The leading '_' keeps the value a legal XML ID, which cannot start with
                        // a digit; for example "12?4" is stored as "_12_4".
                        pk.SetAttribute("id", "_" + element.Replace('?', '_'));
                        pk.InnerText = defaultProductKeys[element];
                        m_Document.DocumentElement.AppendChild(pk);
                    }
                }
                m_Document.Save(m_xmlFileName);
            }
            catch (Exception ex)
            {
                // On any failure the document falls back to an empty, unsaved one, so Lookup then
                // finds only temporary keys.
                ALRATO.EventBus.Log("Error", m_ModuleName, "Could not read configuration.", ex);
                m_Document.LoadXml(XmlFileHeader);
            }
        }

        #endregion

        #region public methods

        public string Lookup(string typeID)
        {
            string key = null;

            lock (this)
            {
                string pattern;
                // Uses the same '_' prefix as stored ids so exact matches compare directly; a '?'
                // in typeID is not converted here.
                string typeID1 = '_' + typeID;

                if (m_tempKeys.TryGetValue(typeID1, out key))
                {
                    return key;
                }

                // Among temporary wildcard entries the first match in dictionary order wins, with
                // none of the ranking used for document entries below.
                foreach (var item in m_tempKeys.Keys)
                {
                    if ((!string.IsNullOrEmpty(item)) && (item.Length == typeID1.Length))
                    {
                        // Each '_' becomes the regex '.', which matches any single character. The
                        // equal-length check plus the \A anchor make the pattern span the whole
                        // ID, so stored "_12_4" gives "\A.12.4", which matches "_1234".
                        pattern = string.Format(@"\A{0}", item.Replace('_', '.'));
                        if (Regex.IsMatch(typeID1, pattern))
                            return m_tempKeys[item];
                    }
                }

                //Check for exact match first
                XmlElement element = m_Document.GetElementById(typeID1);
                if (element == null)
                {
                    //Check for pattern match
                    int keyRank = Int32.MaxValue;
                    XmlNodeList tidNodes = m_Document.GetElementsByTagName("TypeID");
                    foreach (XmlElement elem in tidNodes)
                    {
                        string id = elem.GetAttribute("id");
                        if ((!string.IsNullOrEmpty(id)) && (id.Length == typeID1.Length))
                        {
                            //Create pattern replacing '_' with '.'
                            pattern = string.Format(@"\A{0}", id.Replace('_', '.'));
                            if (Regex.IsMatch(typeID1, pattern))
                            {
                                // The rank counts the '_' characters, prefix included, so "_12_4"
                                // ranks 2 and "_123_" also ranks 2. The lowest rank wins, and on a
                                // tie the earlier element in document order is kept.
                                int rank = id.Split('_').Length - 1;
                                if (rank < keyRank)
                                {
                                    keyRank = rank;
                                    key = elem.InnerText;
                                }
                            }
                        }
                    }
                }
                else
                {
                    key = element.InnerText;
                }
            }
            return key;
        }

        /// <summary>
        /// Picks the key from caller-supplied elements with the same rank as Lookup: fewest '_'
        /// characters wins and elements without an id are skipped. A null or empty list gives null,
        /// and the method takes no lock and does no pattern matching.
        /// </summary>
        public string GetMoreSpecificKey(List<XmlElement> typeMatchElements)
        {
            string key = null;
            int keyRank = Int32.MaxValue;
            if (typeMatchElements != null)
            {
                foreach (var elem in typeMatchElements)
                {
                    string id = elem.GetAttribute("id");
                    if (!string.IsNullOrEmpty(id))
                    {
                        int rank = id.Split('_').Length - 1;
                        if (rank < keyRank)
                        {
                            keyRank = rank;
                            key = elem.InnerText;
                        }
                    }
                }
            }
            return key;
        }

        /// <summary>
        /// Adds a product key
        /// </summary>
        public void Add(string TypeID, string Key)
        {
            lock (this)
            {
                // Encoded the same way as the constructor's defaults, so adding an existing ID
                // updates that element in place.
                string skey = '_' + TypeID.Replace('?', '_');
                ProductKey pkey = new ProductKey(Key);

                // ProductKey decides where the key goes: a permanent key is written to the
                // document and the file is rewritten at once, and any other key stays in
                // m_tempKeys for the life of this instance.
                if (pkey.PermanentProductKey)
                {

                    XmlElement element = m_Document.GetElementById(skey);

                    if (element == null)
                    {
                        XmlElement pk = m_Document.CreateElement("TypeID");
                        pk.SetAttribute("id", skey);
                        pk.InnerText = Key;
                        m_Document.DocumentElement.AppendChild(pk);
                    }
                    else
                    {
                        element.InnerText = Key;
                    }
                    m_Document.Save(m_xmlFileName);
                }
                else
                {
                    m_tempKeys[skey] = Key;
                }
                // Raised after either branch while the lock is still held, so listeners hear of
                // temporary keys too, although List does not return them.
                ALRATO.EventBus.GetObject("ProductKey").Event("List").Raise(this, null);
            }
        }

        /// <summary>
        /// Deletes a product key
        /// </summary>
        public void Delete(string TypeID)
        {
            lock (this)
            {
                // Only document entries are deleted; a temporary key under the same id remains and
                // Lookup still returns it.
                string skey = '_' + TypeID.Replace('?', '_');
                XmlElement element = m_Document.GetElementById(skey);
                XmlNodeList Products = m_Document.GetElementsByTagName("Products");
                if (element != null)
                {
                    Products[0].RemoveChild(element);
                    m_Document.Save(m_xmlFileName);
                }
            }
        }

        /// <summary>
        /// Returns a list of available product keys
        /// </summary>
		public Dictionary<string, string> List()
        {
            Dictionary<string, string> List = new Dictionary<string, string>();
            lock (this)
            {
                XmlNodeList nodes = m_Document.GetElementsByTagName("TypeID");
                foreach (XmlElement element in nodes)
                {
                    // Reverses the stored encoding: "_12_4" becomes "?12?4" and dropping the first
                    // character leaves "12?4". Any '_' that was in the original ID also comes back
                    // as '?'.
                    List[element.GetAttribute("id").Replace('_', '?').Remove(0, 1)] = element.InnerText;
                }
            }
            return List;
        }

        #endregion
    }
}
