/*
 * Callback type that passes a single TweetShowMode value.
 */
using static twitterAPforSV.AppConst;

namespace twitterAPforSV.Control
{
    public delegate void NotifyChangeShowTab(TweetShowMode showMode);
}
