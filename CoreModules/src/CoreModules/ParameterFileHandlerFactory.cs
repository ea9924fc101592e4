/*
 * Hands out one UnitParameterFileHandler per configuration file path. On the first request for a
 * path it creates the handler, calls Init with the path, blocks until Ready is signalled, calls
 * Reset and caches the handler; later requests return the cached instance.
 */
using System.Collections.Generic;

namespace CoreModules
{
    public class ParameterFileHandlerFactory : Renrenia.IFactory
    {

        private Dictionary<string, Renrenia.IModule> Handlers = new Dictionary<string,Renrenia.IModule>();

        #region IRealObject Members

        /// <summary>
        /// Allows creation and retrieval of ParameterFileHandlers.
        /// </summary>
        /// <param name="args">The config file path.</param>
        /// <returns></returns>
        public object GetObject(object[] args)
        {
            Renrenia.IModule retVal;
            string configFilePath = args[0] as string;
            // The whole start sequence runs under the lock, so concurrent callers for one path
            // wait and get the same fully started handler. The first argument must be a non-null
            // string, because a null dictionary key throws.
            lock (this)
            {
                if ( !Handlers.TryGetValue( configFilePath, out retVal ) )
                {
                    retVal = new UnitParameterFileHandler( configFilePath );
                    retVal.Init( configFilePath );
                    retVal.Ready.WaitOne();
                    retVal.Reset();
                    Handlers.Add( configFilePath, retVal );
                }
            }
            return retVal;
        }

        #endregion

        #region IFactory Members

        public string Name
        {
            get { return "ParameterFileHandler"; }
        }

        #endregion
    }
}
