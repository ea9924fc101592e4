namespace Renrenia
{
    /// <summary>
    /// Registry of named object factories.
    /// </summary>
    public class FactoryRegistry
    {
        /// <summary>
        /// Keyed by factory name; all access is static and unsynchronized.
        /// </summary>
        static System.Collections.Hashtable m_Factories = new System.Collections.Hashtable();

        public static void RegisterFactory(IFactory factory)
        {
            // Registering a second factory under the same name replaces the first.
            m_Factories[factory.Name] = factory;
        }

        /// <summary>
        /// Calls the factory registered under the given name, if there is one.
        /// </summary>
        /// <param name="Name">Factory name</param>
        /// <param name="args">Factory parameters</param>
        /// <returns>An object, or null depending on the factory target</returns>
        public static object GetObject(string Name, params object[] args)
        {
            // An unknown name gives null instead of throwing.
            object factory = m_Factories[Name];
            if (factory != null)
            {
                IFactory realizer = factory as IFactory;
                // Anything stored here came in through RegisterFactory, so the cast to IFactory is
                // expected to succeed.
                return realizer.GetObject(args);
            }
            else
                return null;
        }
    }
}
