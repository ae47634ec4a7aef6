/*
 * Callback type that passes a TwNotifyParam object to its handler.
 */
using twitterAPforSV.Model;
using twitterAPforSV.UIControl;
namespace twitterAPforSV.Model
{
    public delegate void DlgTwModuleNotifyFunc(TwNotifyParam obj);
}
