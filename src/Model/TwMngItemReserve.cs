/*
 * Holds the reservation posts gathered for one account and hands each parsed reservation to a
 * delegate. NotifyReserveData walks mInnerTweetList, which List exposes, logs every parsed
 * reservation and passes its mRsvMsgData to dlgReserveRecodingRemote when that delegate is set.
 */
using System.Collections.Generic;
using twitterAPforSV.Common;
using twitterAPforSV.Model.TweetList;
using static twitterAPforSV.AppConst;
using static twitterAPforSV.Model.TwCommon;

namespace twitterAPforSV.Model
{
    public class TwMngItemReserve : TwMngItemBase
    {
        public string mScreenName = null;

        // 最新のツイートStatusId
        public ulong mReserveStSinceId;

        // DM用のツイートStatusId
        public ulong mReserveDmSinceId;

        /// <summary>
        /// Returns the inherited inner dictionary itself, not a copy, so changes made through List
        /// show up in mInnerTweetList.
        /// </summary>
        public TweetDictionary<ulong, TweetDataEx> List => mInnerTweetList;

        public DlgReserveRecodingRemote dlgReserveRecodingRemote;

        public SettingInfo.RecordingQuality mRecQuality;

        // 予約データ通知通知
        public void NotifyReserveData()
        {
            string CLASS_NAME = this.GetType().FullName;
            string METHOD_NAME = System.Reflection.MethodBase.GetCurrentMethod().Name;

            string outLog = string.Empty;

            foreach (KeyValuePair<ulong, TweetDataEx> pair in this.mInnerTweetList)
            {
                AppData.ReserveMessageParseData rsvMsgData = new AppData.ReserveMessageParseData();
                rsvMsgData = pair.Value.mRsvMsgData;

                outLog = TwAppLogFmt(CLASS_NAME, METHOD_NAME,
                            string.Format("予約: type[{0}]screenName[{1}]titleName[{2}]sourceDate[{3}]sourceStart[{4}]sourceName[{5}]channelNo[{6}]recordingQuality[{7}]priority[{8}]originalText[{9}]",
                                            rsvMsgData.type, rsvMsgData.screenName, rsvMsgData.titleName, rsvMsgData.sourceDate,
                                            rsvMsgData.sourceStart, rsvMsgData.sourceName, rsvMsgData.channelNo, rsvMsgData.recordingQuality, rsvMsgData.priority, rsvMsgData.originalText)
                            );
                AppLog.OutLog(AppLog.LogLevel.Debug, outLog);

                // Without a delegate, reservations are only logged and nothing is forwarded, but
                // the loop still visits every entry.
                if (dlgReserveRecodingRemote != null)
                {
                    outLog = TwAppLogFmt(CLASS_NAME, METHOD_NAME, string.Format("予約依頼（通知）[{0}]({1})", rsvMsgData.screenName, pair.Value.id));
                    AppLog.OutLog(AppLog.LogLevel.Info, outLog);
                    // The delegate is invoked once for each entry.
                    dlgReserveRecodingRemote(rsvMsgData);
                }
            }
        }

    }
}
