/*
 * Callback type that passes one SVWindowMode value to its handler.
 */
using static twitterAPforSV.AppConst;
namespace twitterAPforSV.Control
{
    public delegate void NotifySVWindowMode(SVWindowMode mode);

}
