/*
 * Returns the test-and-configuration object for a unit type, but only when a valid product key
 * exists for it. The key string comes from the registered ProductKeys; a missing key raises
 * ProductKeyMissingException and an invalid one raises ProductKeyInvalidException. Objects are
 * cached under ProductKey.ProductTypeID, so types sharing a non-individual key share one object.
 */
using System;
using System.Collections.Generic;

namespace CoreModules
{
    public class TestAndConfigurationFactory : Renrenia.IFactory
    {
        private Dictionary<string, TestAndConfiguration> m_files = new Dictionary<string, TestAndConfiguration>();
        #region IRealObject Members

        public object GetObject(object[] args)
        {
            // get the product Id key.
            string type = args[0] as string;
            ProductKeys keys = Renrenia.FactoryRegistry.GetObject("ProductKeys") as ProductKeys;
            string key = keys.Lookup( type );
            if( !String.IsNullOrEmpty( key ) )
            {
                ProductKey prdKey = new ProductKey( key );
                if( prdKey.Valid )
                {
                    TestAndConfiguration tConfig;
                    string filename;
                    lock ( m_files )
                    {
                        // For a shared key, the first type requested decides the file: a type "X"
                        // under product type "P" caches "X"'s file under "P" for every later type.
                        if( !m_files.TryGetValue( prdKey.ProductTypeID( type ), out tConfig ) )
                        {

                            ParameterFileNames names = Renrenia.FactoryRegistry.GetObject("ParameterFileNames") as ParameterFileNames;
                            // ParameterFileNames.Lookup returns the stored base path for the type,
                            // allocating and saving a new one if the type is unknown.
                            filename = String.Format( "{0}_cnf.xml", names.Lookup( type )  );
                            tConfig = new TestAndConfiguration( prdKey.ProductTypeID(type), filename );
                            m_files[prdKey.ProductTypeID(type)] = tConfig;
                        }
                    }
                    return tConfig;
                }
                throw new ProductKeyInvalidException(type);
            }
            throw new ProductKeyMissingException(type);

        }

       #endregion

        #region IFactory Members

        public string Name
        {
            get { return "TestAndConfiguration"; }
        }

        #endregion
    }
}
