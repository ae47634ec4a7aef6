/*
 * Callback type that hands over a list of ChannelData entries.
 */
using System.Collections.Generic;
using static twitterAPforSV.AppData;
namespace twitterAPforSV.Control
{
    public delegate void NotifyChannelInfo(List<ChannelData> list);

}
