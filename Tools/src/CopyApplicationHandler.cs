/*
 * Signature for handlers that receive a sender and a CopyApplicationEventArgs.
 */
namespace Tools
{
    public delegate void CopyApplicationHandler(object sender, CopyApplicationEventArgs baseValue);

}
