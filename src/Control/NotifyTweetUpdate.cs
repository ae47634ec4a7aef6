/*
 * Callback type that hands one TwNotifyParam object to its handler.
 */
using System.Windows.Media.Animation;
using twitterAPforSV.Model;

namespace twitterAPforSV.Control
{
    public delegate void NotifyTweetUpdate(TwNotifyParam param);
}
