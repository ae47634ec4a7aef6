using twitterAPforSV.Model;
using static twitterAPforSV.AppData;
using twitterAPforSV_upd_tweet;
namespace twitterAPforSV.Model
{
    /// <summary>
    /// Two flags: the processing mode and whether the time was set by the user.
    /// </summary>
    public delegate void DlgHandlerRemoteReserveProcess(bool mode, bool isUserSetTime);
}
