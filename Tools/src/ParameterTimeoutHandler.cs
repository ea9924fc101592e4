/*
 * Signature for handlers that receive a sender and a ParameterTimeoutEventArgs.
 */
namespace Tools
{
    public delegate void ParameterTimeoutHandler(object sender, ParameterTimeoutEventArgs baseValue);
}
