/*
 * Signature for handlers that receive a sender and a ParameterSetValueEventArgs.
 */
namespace Tools
{
    public delegate void ParameterSetValueHandler(object sender, ParameterSetValueEventArgs baseValue);
}
