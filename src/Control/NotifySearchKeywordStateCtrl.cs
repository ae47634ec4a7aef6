/*
 * Callback type that carries four unsigned 64-bit counts and an end flag.
 */
using System;

namespace twitterAPforSV.Control
{
    public delegate void NotifySearchKeywordStateCtrl(UInt64 confCnt, UInt64 totalCnt, UInt64 hitTweetCnt, UInt64 hitEventCnt, bool endFlag);

}
