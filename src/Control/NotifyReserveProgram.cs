/*
 * Callback type that reports a single boolean success result.
 */
namespace twitterAPforSV.Control
{
    public delegate void NotifyReserveProgram(bool success);

}
