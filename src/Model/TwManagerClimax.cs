/*
 * Counts tweets per channel and reports the counts as a ranking and sharp rises as climaxes.
 * GetInstance hands out one shared instance. StartRankChList stores the channels, flags and
 * callbacks under the lock on mTaskItemList and starts a timer if none exists; later calls swap
 * the settings and reset the baseline. GetTweetInterval has TwManagerAllchannels update the
 * channels' counts, sends the ranking callback, then compares each count with the previous one
 * kept in mPrevTweetCount. StopClimaxDetect calls EndWait and clears the baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using twitterAPforSV.Common;
using static twitterAPforSV.AppConst;
using static twitterAPforSV.AppData;

namespace twitterAPforSV.Model
{
    /// <summary>
    /// 盛り上がり検出とチャンネルランキングの制御を行う
    /// </summary>
    /// <remarks>
    /// 全チャンネル更新間隔ごとに、全チャンネル検索(TwManagerAllchannels.GetRankChannelTweet)で
    /// チャンネル毎のツイート数を数え、ランキングとして通知する。
    /// 前回から増えたツイート数が、前回の数の判定割合(%)と判定件数のいずれか大きいほう以上になった
    /// チャンネルを、ツイート数の多い順に盛り上がりとして通知する。
    /// </remarks>
    public class TwManagerClimax : TwManagerBase
    {
        /// <summary>盛り上がり検出通知</summary>
        public delegate void NotifyClimaxDetect(List<ChannelDataForClimax> channelList);

        /// <summary>チャンネルランキング取得通知</summary>
        public delegate void NotifyRankDetect(ErrCode errCode, int totalTweetCnt, List<ChannelDataForClimax> channelList);

        private static TwManagerClimax mMyInstance;

        public static TwManagerClimax GetInstance()
        {
            if (mMyInstance == null)
            {
                mMyInstance = new TwManagerClimax();
            }
            return mMyInstance;
        }

        /// <summary>対象チャンネル</summary>
        private List<ChannelDataForClimax> mChannelList;
        /// <summary>盛り上がり検出を行う</summary>
        private bool mIsDetectClimax;
        /// <summary>ランキング取得を行う</summary>
        private bool mIsRankChannel;
        private NotifyClimaxDetect mNotifyClimaxDetect;
        private NotifyRankDetect mNotifyRankDetect;
        /// <summary>前回取得時のチャンネル毎のツイート数</summary>
        private Dictionary<ChannelDataForClimax, uint> mPrevTweetCount = new Dictionary<ChannelDataForClimax, uint>();

        public TwManagerClimax()
        {
            this.mCheckInterval = TwCommon.AllChannelCheckInterval;
        }

        /// <summary>
        /// ランキング取得・盛り上がり検出の開始
        /// 実行中なら対象と通知先を入れ替えて続ける
        /// </summary>
        public void StartRankChList(List<ChannelDataForClimax> channelList, bool isDetectClimax, NotifyClimaxDetect notifyClimaxDetect,
                                    bool isRankChannel, NotifyRankDetect notifyRankDetect)
        {
            string CLASS_NAME = this.GetType().FullName;
            string METHOD_NAME = System.Reflection.MethodBase.GetCurrentMethod().Name;
            AppLog.OutLog(AppLog.LogLevel.Info, TwAppLogFmt(CLASS_NAME, METHOD_NAME,
                                    string.Format("Ch[{0}] Climax[{1}] Rank[{2}]", channelList.Count, isDetectClimax, isRankChannel)));

            // The settings are replaced under the lock on mTaskItemList, which CancelNotifyClimax
            // also takes.
            Monitor.Enter(this.mTaskItemList);
            try
            {
                this.mChannelList = channelList;
                this.mIsDetectClimax = isDetectClimax;
                this.mNotifyClimaxDetect = notifyClimaxDetect;
                this.mIsRankChannel = isRankChannel;
                this.mNotifyRankDetect = notifyRankDetect;
                // Clearing the previous counts means the first cycle after any start only records
                // a baseline and cannot report a climax.
                this.mPrevTweetCount.Clear();

                // If mTimer is already set, it keeps running with the new settings. Otherwise the
                // exit and busy flags are reset and a timer is created.
                if (this.mTimer == null)
                {
                    this.mCheckInterval = TwCommon.AllChannelCheckInterval;
                    this.mSearchExitFlag = false;
                    this.mBusy = false;
                    // 初回は即時に取得する
                    this.mTimer = new Timer(timerCallBack);
                    // A due time of zero fires the first callback at once, then once every
                    // mCheckInterval.
                    this.mTimer.Change(new TimeSpan(0, 0, 0), this.mCheckInterval);
                }
            }
            finally
            {
                Monitor.Exit(this.mTaskItemList);
            }
        }

        /// <summary>
        /// ランキング取得・盛り上がり検出の停止(実行中の取得の終了を待つ)
        /// </summary>
        public void StopClimaxDetect()
        {
            string CLASS_NAME = this.GetType().FullName;
            string METHOD_NAME = System.Reflection.MethodBase.GetCurrentMethod().Name;
            AppLog.OutLog(AppLog.LogLevel.Info, TwAppLogFmt(CLASS_NAME, METHOD_NAME, ""));

            EndWait();
            this.mPrevTweetCount.Clear();
        }

        /// <summary>
        /// 盛り上がり検出のみ止める(ランキング取得は続ける)
        /// </summary>
        public void CancelNotifyClimax()
        {
            string CLASS_NAME = this.GetType().FullName;
            string METHOD_NAME = System.Reflection.MethodBase.GetCurrentMethod().Name;
            AppLog.OutLog(AppLog.LogLevel.Info, TwAppLogFmt(CLASS_NAME, METHOD_NAME, ""));

            Monitor.Enter(this.mTaskItemList);
            try
            {
                // Only the climax flag is cleared, so ranking callbacks continue and the counts
                // keep updating each cycle.
                this.mIsDetectClimax = false;
            }
            finally
            {
                Monitor.Exit(this.mTaskItemList);
            }
        }

        /// <summary>
        /// 通知テスト：直近の取得で最もツイート数の多いチャンネルを盛り上がりとして通知する
        /// </summary>
        public void TestClimaxNotify()
        {
            // The list and callback are copied to locals, so the check and the call use the same
            // values even if StartRankChList swaps them meanwhile.
            List<ChannelDataForClimax> channelList = this.mChannelList;
            NotifyClimaxDetect notifyClimaxDetect = this.mNotifyClimaxDetect;
            if (channelList == null || channelList.Count == 0 || notifyClimaxDetect == null)
            {
                AppLog.OutLog(AppLog.LogLevel.Info, "TestClimaxNotify() 盛り上がり検出が開始されていません");
                return;
            }
            // The channel with the highest tweetCount is sent alone, with no rise check; on a tie
            // the earlier one in the list wins, because OrderByDescending is stable.
            notifyClimaxDetect(channelList.OrderByDescending(ch => ch.tweetCount).Take(1).ToList());
        }

        /// <summary>
        /// 定期取得：チャンネル毎のツイート数を数えてランキングと盛り上がりを通知する
        /// </summary>
        protected override ErrCode GetTweetInterval(ref TwNotifyParam ntfParam)
        {
            string CLASS_NAME = this.GetType().FullName;
            string METHOD_NAME = System.Reflection.MethodBase.GetCurrentMethod().Name;

            int totalTweetCnt = 0;
            // The channel list and totalTweetCnt are handed to GetRankChannelTweet; afterwards
            // each channel's tweetCount is read as the current count.
            ErrCode ret = TwManagerAllchannels.GetInstance().GetRankChannelTweet(this.mChannelList, ref totalTweetCnt);

            // The ranking callback receives the result code even on failure; the climax checks
            // below run only on success.
            if (this.mIsRankChannel && this.mNotifyRankDetect != null)
            {
                this.mNotifyRankDetect(ret, totalTweetCnt, this.mChannelList);
            }
            // 取得できなかった回は判定しない
            if (ret != ErrCode.NoError)
            {
                // A failed cycle leaves mPrevTweetCount untouched, so the next successful cycle
                // compares against the last successful one.
                return ret;
            }

            List<ChannelDataForClimax> climaxList = new List<ChannelDataForClimax>();
            foreach (ChannelDataForClimax ch in this.mChannelList)
            {
                uint prevCount;
                // 初回(前回の数が無い)は判定しない
                if (this.mPrevTweetCount.TryGetValue(ch, out prevCount) && ch.tweetCount > prevCount)
                {
                    long upCount = ch.tweetCount - prevCount;
                    // The threshold is the larger of a percentage of the previous count and a
                    // fixed minimum, multiplied as long. With 50 % and a minimum of 30, a previous
                    // 200 gives max(100, 30) = 100, so a new count of 320 (rise 120) is a climax.
                    // A previous 20 gives max(10, 30) = 30, so 45 (rise 25) is not.
                    long detectCount = Math.Max((long)prevCount * TwCommon.mClimaxDetectPercntage / 100, TwCommon.mClimaxDetectCount);
                    if (upCount >= detectCount)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, TwAppLogFmt(CLASS_NAME, METHOD_NAME,
                                                string.Format("盛り上がり検出 {0} [{1}->{2}]", ch.broadcastingStation, prevCount, ch.tweetCount)));
                        climaxList.Add(ch);
                    }
                }
                this.mPrevTweetCount[ch] = ch.tweetCount;
            }

            if (this.mIsDetectClimax && climaxList.Count > 0 && this.mNotifyClimaxDetect != null)
            {
                // ツイート数の多い順
                // 通知は別スレッドで行う。通知先は停止処理と同じ排他を取るため、この検索のロック中に待つと停止処理と互いに待ち合う
                this.mNotifyClimaxDetect.BeginInvoke(climaxList.OrderByDescending(ch => ch.tweetCount).ToList(),
                                                     new AsyncCallback(NotifyClimaxDetectEnd), this.mNotifyClimaxDetect);
            }
            return ret;
        }

        /// <summary>
        /// 盛り上がり検出通知の終了
        /// </summary>
        private static void NotifyClimaxDetectEnd(IAsyncResult ar)
        {
            // EndInvoke completes the call started by BeginInvoke, whose AsyncState is the
            // delegate itself. An exception thrown by the callback surfaces here and is logged.
            try
            {
                ((NotifyClimaxDetect)ar.AsyncState).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "Error(AsyncCb):" + ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
            }
        }
    }
}
