/*
 * Callback type that takes two boolean flags, mode and isUserSetTime.
 */
using twitterAPforSV.Model;
using static twitterAPforSV.AppData;
namespace twitterAPforSV.Model
{
    public delegate void DlgHandlerRemoteReserveProcess(bool mode, bool isUserSetTime);
}
