/*
 * Builds a NetworkHandler for the network name in args[0], initializes it with that name, blocks
 * until its Ready event is set, resets it and returns it.
 */
using Renrenia;

namespace CoreModules
{
    public class NetworkHandlerFactory : IFactory
    {
        public object GetObject(object[] args)
        {
            string network = args[0] as string;
            IModule ifoo = new NetworkHandler(network);
            ifoo.Init(network);
            ifoo.Ready.WaitOne();
            ifoo.Reset();
            return ifoo;
        }

        public string Name
        {
            get { return "NetworkHandler"; }
        }
    }
}
