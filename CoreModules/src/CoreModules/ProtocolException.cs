/*
 * Exception raised for protocol communication failures, carrying an error ID, the failing
 * function, the protocol and the network next to the usual message and inner exception. The four
 * context values are set only by the constructors and are read through get-only properties.
 */
using System;
using System.Runtime.Serialization;

namespace CoreModules
{
    public class ProtocolException : System.ApplicationException
    {
        #region Private fileds
        private string m_errorID;
        private string m_function;
        private string m_protocol;
        private string m_network;
        #endregion

        #region Public properties
        public string ErrorID
        {
            get { return m_errorID; }
        }
        public string FunctionName
        {
            get { return m_function; }
        }
        public string Protocol
        {
            get { return m_protocol; }
        }
        public string Network
        {
            get { return m_network; }
        }
        #endregion

        #region Object construction
        /// <summary>
        /// Leaves ErrorID, FunctionName, Protocol and Network null.
        /// </summary>
        public ProtocolException()
            : base()
        {
        }
        /// <summary>
        /// The message goes to the base class, so Message returns it unchanged.
        /// </summary>
        public ProtocolException(string errorId, string function, string protocol, string network, string message)
            : base(message)
        {
            m_errorID = errorId;
            m_function = function;
            m_protocol = protocol;
            m_network = network;
        }
        /// <summary>
        /// The inner exception is reachable through InnerException, so the underlying failure is
        /// kept with the protocol context.
        /// </summary>
        public ProtocolException(string errorId, string function, string protocol, string network, string message, Exception inner)
            : base(message, inner)
        {
            m_errorID = errorId;
            m_function = function;
            m_protocol = protocol;
            m_network = network;
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Serialization constructor for base custom exception class
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        /// <remarks>
        /// All derived exception classes must implement and call this constructor
        /// </remarks> 
        protected ProtocolException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
