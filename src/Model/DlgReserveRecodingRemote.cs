/*
 * Callback type that receives one ReserveMessageParseData object.
 */
using twitterAPforSV.Model;
using static twitterAPforSV.AppData;
namespace twitterAPforSV.Model
{
    public delegate void DlgReserveRecodingRemote(ReserveMessageParseData data);
}
