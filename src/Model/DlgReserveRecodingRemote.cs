using twitterAPforSV.Model;
using static twitterAPforSV.AppData;
using twitterAPforSV_upd_tweet;
namespace twitterAPforSV.Model
{
    /// <summary>
    /// Receives parsed reservation message data for a remote recording request.
    /// </summary>
    public delegate void DlgReserveRecodingRemote(ReserveMessageParseData data);
}
