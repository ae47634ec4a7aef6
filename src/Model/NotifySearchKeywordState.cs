/*
 * Callback type with four 64-bit counts and an end flag, the same parameter list as
 * NotifySearchKeywordStateCtrl.
 */
using System;
using static twitterAPforSV.AppData;
namespace twitterAPforSV.Model
{
    public delegate void NotifySearchKeywordState(UInt64 confCnt, UInt64 totalCnt, UInt64 hitTweetCnt, UInt64 hitEventCnt, bool endFlag);
}
