/*
 * Factory registered as "Modbus/RTU" that builds a new ModbusRtu for the network name given as the
 * first argument, returning null when there are no arguments or the first is not a non-empty
 * string.
 */
using System;
using Renrenia;

namespace CoreModules
{
    public class ModbusRtuFactory : IFactory
    {

        #region IRealObject Members
        public object GetObject(object[] args)
        {
            if (args.Length > 0)
            {
                string network = args[0] as string;
                if (!String.IsNullOrEmpty(network))
                {
                    return new ModbusRtu(network);
                }
            }
            return null;
        }

        #endregion

        #region IFactory Members

        public string Name
        {
            get { return "Modbus/RTU"; }
        }

        #endregion
    }
}
