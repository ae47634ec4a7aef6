/*
 * Parameterless void callback type; invoking it passes no data beyond the call itself.
 */
namespace twitterAPforSV.Control
{
    public delegate void NotifyEndSmartVision();

}
