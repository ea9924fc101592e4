/*
 * Keeps one protocol driver per connection id and hands drivers out through the factory registry,
 * which stores this factory under the name "NetworkDriver". A call with an id and a protocol name
 * reuses the cached driver when its protocol matches. Otherwise it closes and drops that driver
 * and builds a new one through the factory registered under the protocol name. A call with only
 * the id is a pure lookup.
 */
using System.Collections.Generic;

namespace CoreModules
{
    public class NetworkDriverFactory : Renrenia.IFactory
    {
        /// <summary>
        /// Maps each connection id to its current driver; only the two-argument form of GetObject
        /// adds or replaces entries.
        /// </summary>
        private Dictionary<string, IProtocol> m_NetworkDrivers;

        public NetworkDriverFactory()
        {
            m_NetworkDrivers = new Dictionary<string, IProtocol>();
        }
        #region IFactory Members
        /// <summary>
        /// Creates instances of IProtocol objects.
        /// </summary>
        /// <param name="args">The first parameter is the socket connection id, the optional second one is the name of the protocol.</param>
        /// <returns></returns>
        public object GetObject(object[] args)
        {
            IProtocol element = null;
            if (args.Length == 2)
            {
                string id = args[0] as string;
                string name = args[1] as string;

                // A cached driver for another protocol is closed if still open and then discarded.
                // With a null or empty name this discards any driver whose ProtocolName differs,
                // and the call then returns null.
                if (m_NetworkDrivers.TryGetValue(id, out element) && element.ProtocolName != name)
                {
                    if (element.IsOpen())
                    {
                        element.Close();
                    }
                    element = null;
                    m_NetworkDrivers.Remove(id);
                }

                if (!string.IsNullOrEmpty(name) && element == null)
                {
                    // The protocol name selects the registered factory and the connection id is
                    // its only argument; a missing factory or a non-IProtocol result leaves the id
                    // without an entry.
                    element = Renrenia.FactoryRegistry.GetObject(name, id) as IProtocol;
                    if (element != null)
                    {
                        m_NetworkDrivers[id] = element;
                    }
                    else
                    {
                        m_NetworkDrivers.Remove(id);
                    }
                }
            }
            else if (args.Length == 1)
            {
                string id = args[0] as string;
                // One argument never creates a driver; an unknown id, or any other argument count,
                // gives null.
                if (!(m_NetworkDrivers.TryGetValue(id, out element)))
                {
                    element = null;
                }
            }
            return element;
        }

        #endregion
        #region ProductInfo Members

        public string Name
        {
            get { return "NetworkDriver"; }
        }

        #endregion
    }
}
