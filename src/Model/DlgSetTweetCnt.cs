/*
 * Callback type that pairs an svd path string with an unsigned tweet count.
 */
using twitterAPforSV.Model;
using static twitterAPforSV.AppData;
namespace twitterAPforSV.Model
{
    public delegate void DlgSetTweetCnt(string svdPath, uint tweetCnt);
}
