/*
 * Provides the single ProductKeys instance, registered as "ProductKeys". The instance is created
 * under a lock on first request and returned to every later caller; the arguments are ignored.
 */
using System;
using Tools;

namespace CoreModules
{
    /// <summary>
    /// A class to handle retrieval of product keys.
    /// </summary>
    public class ProductKeysFactory : Renrenia.IFactory
    {
        #region Private Data

        private ProductKeys m_ProductKeys;

        #endregion
        #region IRealObject Members

        /// <summary>
        /// Retrieves the product keys instance.
        /// </summary>
        /// <param name="args">No arguments required.</param>
        /// <returns></returns>
        public object GetObject(object[] args)
        {
            lock (this)
            {
                if (m_ProductKeys == null)
                {
                    SystemConfiguration systemConfig = Renrenia.FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
                    // The file name comes from the "ProductKeys" FileName setting, defaulting to
                    // ProductKeys.xml; a relative name resolves against the current directory,
                    // while an absolute one replaces it.
                    string fileName = System.IO.Path.Combine(System.Environment.CurrentDirectory,systemConfig.GetElement("ProductKeys", "FileName", "ProductKeys.xml"));

                    m_ProductKeys = new ProductKeys(fileName);
                }
                return m_ProductKeys;
            }

        }

        #endregion

        #region IFactory Members

        public string Name
        {
            get { return "ProductKeys"; }
        }

        #endregion
    }
}
