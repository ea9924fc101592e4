using System.Configuration;
using System.Xml;

namespace Renrenia
{
    /// <summary>
    /// This class returns a configuration section as its xml node
    /// </summary>
    public class XmlSectionHandler : IConfigurationSectionHandler
    {
        #region IConfigurationSectionHandler Members
        /// <summary>
        /// This function will return the section xml node 
        /// </summary>
        /// <param name="parent">parent xml node </param>
        /// <param name="configContext"></param>
        /// <param name="section">section xml node</param>
        /// <returns></returns>
        public object Create(object parent, object configContext, XmlNode section)
        {
            // The node is returned as it is, with no parsing and no merging with the parent
            // section.
            return section;
        }
        #endregion

    }
}
