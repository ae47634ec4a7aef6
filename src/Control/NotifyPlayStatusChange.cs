/*
 * Callback type that passes a single RecSearchSvdPlayStatus value to its handler.
 */
using static twitterAPforSV.AppData;
namespace twitterAPforSV.Control
{
    public delegate void NotifyPlayStatusChange(RecSearchSvdPlayStatus status);

}
