/*
 * Signature for handlers that receive a sender and a ParameterAccessEventArgs.
 */
namespace Tools
{
    public delegate void ParameterAccessHandler(object sender, ParameterAccessEventArgs baseValue);
}
