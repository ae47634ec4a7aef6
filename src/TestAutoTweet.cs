/*
 * Drives background jobs against the logged-in Twitter account: a repeating self-tweet loop, a
 * fetch of the account's own timeline, a keyword-based bulk delete of that fetched timeline, and a
 * repeating direct message loop, plus a synchronous count of recent DMs. Each job is started by a
 * public method that stores a callback and any input in fields, then runs a private worker on a
 * new Thread. The worker reports progress through that callback and sends a final call whose first
 * argument is true. The consumer key pair is set in the constructor, and the access token pair is
 * loaded lazily by GetLoginScreenName from the last login. The delete job works only on
 * mUserTLList, so GetUserTimeLine must have finished first. Stops are requested through static
 * flags that the workers poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using twitterAPforSV.Model;
using twitterAPforSV.Model.json;
using twitterAPforSV.Model.TwUtils;
using twitterAPforSV.Common;
using System.Threading;
using static twitterAPforSV.SettingInfo;
using static twitterAPforSV.AppConst;

namespace twitterAPforSV
{
    class TestAutoTweet
    {
        /// <summary>
        /// Text of each auto tweet; {0} receives DateTime.Now, so each posted text differs by its
        /// posting time.
        /// </summary>
        private const string TWEET_AUTO_TWEET_FORMAT = "■Auto Tweet■\r\n"
                                                        + "投稿時間 [{0}]";
        /// <summary>
        /// DM body: {0} is the text supplied to AutoDMStart and {1} the time of sending.
        /// </summary>
        private const string TWEET_AUTO_DM_FORMAT = "{0}\r\n"
                                                        + "投稿時間 [{1}]";
        /// <summary>
        /// Default pause between auto tweets, in seconds; AutoTweetStart replaces it with 1 when
        /// isNoLimit is set.
        /// </summary>
        private const int TWEET_TIMESPAN_SEC = 120;
        /// <summary>
        /// One-second sleep unit, used both for the per-second countdown in the tweet loop and for
        /// the pause between DMs.
        /// </summary>
        private const int TIMESPAN_MILLI_SEC = 1000;

        /// <summary> 次回ツイートまで間隔(秒) </summary>
        private int mTweetTimeSpanSec = TWEET_TIMESPAN_SEC;
        /// <summary> 自動ツイート状態フラグ </summary>
        private static bool mIsAutoTweet = false;
        /// <summary> 自動ツイートキャンセル指示フラグ </summary>
        private static bool mIsAutoTweetCancel = false;
        /// <summary> ツイート投稿数 </summary>
        private int mTweetCnt = 0;
        /// <summary> 自動ツイートスレッド </summary>
        private System.Threading.Thread mAutoTweetThread = null;
        /// <summary> コールバック関数 </summary>
        private NotifyAutoTweet mNotifyExit = null;

        /// <summary> ユーザータイムライン取得スレッド </summary>
        private System.Threading.Thread mUserTLThread = null;
        /// <summary> コールバック関数 </summary>
        private NotifyUserTimeLine mNotifyUserTL = null;
        /// <summary> ユーザータイムライン情報のリスト </summary>
        private List<UserTLInfo> mUserTLList = new List<UserTLInfo>();

        /// <summary> ユーザータイムライン一括削除スレッド </summary>
        private System.Threading.Thread mUserTLDelThread = null;
        /// <summary> コールバック関数 </summary>
        private NotifyUserTLDel mNotifyUserTLDel = null;
        /// <summary> スレッド停止指示情報 </summary>
        private static bool mIsStopDestroy = false;
        /// <summary> 検索文字列 </summary>
        private string mDestoryTweetFormat = string.Empty;

        /// <summary> DM自動投稿停止指示フラグ </summary>
        private static bool mIsAutoDMStop = false;
        /// <summary> DM自動投稿スレッド </summary>
        private System.Threading.Thread mAutoDMThread = null;
        /// <summary> コールバック関数 </summary>
        private NotifyAutoDM mNotifyAutoDM = null;
        /// <summary> DM投稿文 </summary>
        private string mAutoDMMsg = string.Empty;

        /// <summary> 認証情報 </summary>
        private string ConsumerKey;
        private string ConsumerSecret;
        /// <summary>
        /// AccessToken and AccessTokenSecret stay unset until GetLoginScreenName loads the
        /// last-login account data; only the consumer pair is set directly in the constructor.
        /// </summary>
        private string AccessToken;
        private string AccessTokenSecret;
        /// <summary> アカウント情報 </summary>
        private AccountData mAccountData = new AccountData();


        /// <summary>
        /// 次回ツイートまでの間隔取得処理
        /// </summary>
        private int GetStatusesUpdateSpan
        {
            get
            {
                // Read on every access, so the countdown loop in AutoTweetThread uses whatever
                // span the latest AutoTweetStart chose.
                return mTweetTimeSpanSec;
            }
        }

        public bool IsAutoTweet
        {
            get
            {
                // Returns the static flag that AutoTweetStart sets and AutoTweetThread clears once
                // its loop has ended.
                return mIsAutoTweet;
            }
        }


        public TestAutoTweet()
        {
            ConsumerKey = TwCommon.GetConsumerKey();
            ConsumerSecret = TwCommon.GetConsumerSecret();

            // Calling it here loads the last-login account and its access token pair up front, so
            // the credential fields are filled before any worker runs.
            GetLoginScreenName();
        }

        #region 自動ツイート

        /// <summary>
        /// 自動ツイート
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="isNoLimit"></param>
        /// <returns></returns>
        public bool AutoTweetStart(NotifyAutoTweet callback, bool isNoLimit = false)
        {
            try
            {
                // A second start is refused while a run is active; the flag is static, so this
                // check spans every instance.
                if (mIsAutoTweet)
                {
                    return false;
                }

                // Counter and cancel flag are reset before mIsAutoTweet is raised, so the new run
                // starts from zero and is not ended by an earlier cancel request.
                mTweetCnt = 0;
                mIsAutoTweetCancel = false;
                mIsAutoTweet = true;

                mNotifyExit = callback;

                // With the default of 120 the worker waits 120 one-second steps between tweets;
                // isNoLimit cuts that to a single step.
                mTweetTimeSpanSec = isNoLimit ? 1 : TWEET_TIMESPAN_SEC;

                // The worker ignores its object parameter, and Start is called without one.
                mAutoTweetThread = new Thread(new ParameterizedThreadStart(AutoTweetThread));
                mAutoTweetThread.Start();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// ツイート投稿処理
        /// </summary>
        private void AutoTweetThread(object obj)
        {
            string sMsg = string.Empty;

            try
            {
                // The screen name is read once per run and reused for every tweet.
                string myLoingScreenName = GetLoginScreenName();

                // The run ends when a stop is requested or 200 sends have succeeded; failed sends
                // are not counted toward the 200.
                while (!mIsAutoTweetCancel && mTweetCnt < 200)
                {
                    string tweetingText = string.Format(TWEET_AUTO_TWEET_FORMAT, DateTime.Now);

                    string sResultMsg = "";

                    string sLastMsg = "";

                    ErrCode errNo = TwManagerSend.GetInstance().SendTweet(tweetingText,
                        myLoingScreenName, "", null);

                    // Only NoError counts as a post; any other code is shown by its enum name in
                    // the progress text.
                    if (errNo == ErrCode.NoError)
                    {
                        // 成功
                        mTweetCnt++;
                        sResultMsg = string.Format("cnt={0}, text={1}", mTweetCnt, tweetingText);

                    }
                    else
                    {
                        sResultMsg = string.Format("cnt={0}, Error!\r\n{1}", mTweetCnt, errNo.ToString());
                    }

                    // One callback per second of waiting, so with a span of 120 the shown
                    // countdown goes 120, 119, ... 1, and a cancel request is seen within about a
                    // second.
                    for (int i = 0; i < GetStatusesUpdateSpan; i++)
                    {
                        // A one-second span has no countdown worth showing, so the remaining count
                        // is reported instead, e.g. 195 after 5 successful posts.
                        if (GetStatusesUpdateSpan <= 1)
                        {
                            sLastMsg = string.Format("\r\n残りツイート回数：{0}回", 200 - mTweetCnt);
                        }
                        else
                        {
                            sLastMsg = string.Format("\r\n次回ツイートまで：{0}秒", GetStatusesUpdateSpan - i);
                        }
                        mNotifyExit.Invoke(false, sResultMsg + sLastMsg);

                        Thread.Sleep(TIMESPAN_MILLI_SEC);

                        if (mIsAutoTweetCancel)
                        {
                            // This only leaves the wait loop; the outer while then reads the same
                            // flag and ends the run.
                            break;
                        }
                    }

                }

                // Cancel and reaching the 200 limit leave the same loop, so the flag is checked
                // again to tell them apart.
                if (mIsAutoTweetCancel)
                {
                    sMsg = string.Format("中断により終了(ツイート数:{0})", mTweetCnt);
                }
                else
                {
                    sMsg = string.Format("自動ツイート完了");
                }

                // The flag is cleared before the final callback, so a caller reacting to the end
                // can start a new run at once.
                mIsAutoTweet = false;
                mNotifyExit.Invoke(true, sMsg);

            }
            catch (Exception e)
            {
                sMsg = "※例外発生※\r\n" + e.ToString();
                // An exception still produces a final callback, carrying the exception text.
                mNotifyExit.Invoke(true, sMsg);
            }
        }

        /// <summary>
        /// ツイート投稿処理強制停止
        /// </summary>
        public void AutoTweetStop()
        {
            // Sets the cancel flag and then blocks with Join until the worker finishes its current
            // one-second sleep and sends its final callback.
            if (mIsAutoTweet)
            {
                if (mAutoTweetThread != null)
                {
                    mIsAutoTweetCancel = true;

                    if (mAutoTweetThread.IsAlive)
                    {
                        mAutoTweetThread.Join();
                    }
                }
                // Only the thread reference is cleared here; the static flags are reset by the
                // next AutoTweetStart.
                mAutoTweetThread = null;
            }
        }

        #endregion

        #region ユーザータイムライン取得処理

        /// <summary>
        /// ユーザータイムライン取得処理
        /// </summary>
        /// <param name="callback">コールバック関数</param>
        public void GetUserTimeLine(NotifyUserTimeLine callback)
        {
            try
            {
                // Stored before the thread starts because the worker calls back through this
                // field.
                mNotifyUserTL = callback;

                mUserTLThread = new Thread(new ParameterizedThreadStart(GetUserTLThread));
                mUserTLThread.Start();
            }
            catch (Exception)
            {
            }
        }

        private void GetUserTLThread(object obj)
        {
            try
            {
                bool isEnd = false;
                string sMsg = string.Empty;

                string myLoingScreenName = GetLoginScreenName();

                // Each fetch replaces the cached list that DestoryUserTL later works through.
                mUserTLList.Clear();

                //twitter上のユーザー名
                ulong? pUserId = null;
                // Uses the account data loaded by the GetLoginScreenName call just above.
                string pScreen_name = mAccountData.screenName;
                //http://dev.twitter.com/pages/every_developer#rate-lim　参照
                int? pCount = 200;
                ulong? pMax_id = null;
                ulong? pSince_id = null;
                int? pPage = 1;
                bool? pInclude_rts = null;
                bool? pExclude_rts = null;
                bool? pExclude_replies = false;
                bool? pContributor_details = null;
                bool? pInclude_entities = null;
                // A single request for up to 200 tweets from page 1 with replies kept; the final
                // message reports this 200 cap.
                bool pIsSigned = false;


                TwitterUtils util = new TwitterUtils();
                List<TweetUserTimeLine> pResult;
                Exception pException;
                ErrCode sResult = util.StatusesUser_Timeline(pUserId, pScreen_name,
                                                            pCount, pMax_id, pSince_id, pPage, pInclude_rts, pExclude_rts,
                                                            pExclude_replies, pContributor_details, pInclude_entities,
                                                            ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, pIsSigned,
                                                            out pResult, out pException);
                isEnd = true;

                if (sResult == ErrCode.NoError)
                {
                    // Each tweet is cached with its id and text and sent to the callback one by
                    // one, with a 50 ms pause between them.
                    int cnt = pResult.Count();
                    DateTime date = new DateTime();

                    for (int i = 0; i < cnt; i++)
                    {
                        UserTLInfo tweet = default(UserTLInfo);
                        tweet.id = pResult[i].id.Value;
                        tweet.text = pResult[i].text;

                        mUserTLList.Add(tweet);

                        mNotifyUserTL.Invoke(false, tweet.text, false);
                        Thread.Sleep(50);

                        // date is overwritten on each pass, so it ends holding the last element's
                        // created_at, which the final message labels as the oldest post; with no
                        // results it stays at the DateTime default.
                        date = TwCommon.CreateAtToDateTime(pResult[i].created_at);
                    }
                    sMsg = string.Format("正常終了\r\n総ツイート数(最大200件):{0}\r\n最古ツイート投稿日時：{1}", cnt, date);

                    mNotifyUserTL.Invoke(isEnd, sMsg, false);
                }
                else
                {
                    // The third argument true marks this text as an error, and the cached list is
                    // left empty for the delete job.
                    mNotifyUserTL.Invoke(isEnd, pException.ToString(), true);
                    return;
                }
            }
            catch (Exception) { }
        }
        #endregion

        #region ユーザータイムライン一括削除

        /// <summary>
        /// ツイート削除処理
        /// </summary>
        /// <param name="callback">コールバック関数</param>
        /// <param name="clearStr">削除対象キーワード</param>
        /// <returns>true：正常、false：失敗</returns>
        public bool DestoryUserTL(NotifyUserTLDel callback, string clearStr)
        {
            bool sResult = true;

            try
            {
                //データ保存
                mNotifyUserTLDel = callback;
                // Each cached tweet text is tested with Contains against this keyword, an ordinal,
                // case-sensitive match.
                mDestoryTweetFormat = clearStr;

                // 停止指示フラグリセット
                mIsStopDestroy = false;

                mUserTLDelThread = new Thread(new ParameterizedThreadStart(DestoryUserTLThread));
                mUserTLDelThread.Start();
            }
            catch (Exception) { }

            return sResult;
        }

        /// <summary>
        /// ツイート削除処理
        /// </summary>
        /// <param name="obj"></param>
        private void DestoryUserTLThread(object obj)
        {
            string sErrMsg = string.Empty;
            int i = 0;
            int iFailCount = 0;
            // Taken before any removal, so the summary reports the original list size.
            int iTotal = mUserTLList.Count();
            int iUnmatch = 0;
            bool isClear = false;
            bool isErrorOccur = false;
            try
            {
                // Count is reread on each pass because successful deletes shrink the list.
                for (int index = 0; index < mUserTLList.Count; index++)
                {
                    if (mIsStopDestroy)
                    {
                        break;
                    }

                    UserTLInfo UserTlInfo = mUserTLList[index];

                    // Unmatched tweets stay in the list and are tallied in iUnmatch, which is
                    // passed with every callback.
                    if (!UserTlInfo.text.Contains(mDestoryTweetFormat))
                    {
                        // 削除文字列を含まない場合はスルー
                        iUnmatch++;
                        continue;
                    }

                    // Reset per tweet so the progress callback flags only this tweet, while
                    // isClear stays set once any delete has failed and is passed to the final
                    // callback.
                    isErrorOccur = false;

                    // ツイート削除
                    ulong id = UserTlInfo.id;
                    bool? trim_user = false;
                    bool? include_entities = false;
                    bool isSigend = false;
                    TweetUserTimeLine pResult;
                    Exception pException;

                    TwitterUtils util = new TwitterUtils();
                    // One API call per matching tweet, each through a new TwitterUtils.
                    ErrCode sResult = util.StatusesDestroy(id, trim_user, include_entities, ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, isSigend, out pResult, out pException);
                    if (sResult == ErrCode.NoError)
                    {
                        i++;
                    }
                    else
                    {
                        iFailCount++;
                        isErrorOccur = true;
                        isClear = true;
                    }

                    // sErrMsg is still empty at this point; the summary text is built only in
                    // finally.
                    mNotifyUserTLDel.Invoke(false, sErrMsg, UserTlInfo.text, iUnmatch, isErrorOccur);

                    // 成功したら TimeLineList から対象ツイートを削除
                    if (sResult == ErrCode.NoError)
                    {
                        // Removing the current item shifts the next one into this slot, so index
                        // steps back to read it; e.g. deleting item 3 of 10 moves item 4 into slot
                        // 3. Failed deletes stay in the list and are attempted again by a later
                        // run.
                        mUserTLList.Remove(UserTlInfo);
                        index--;
                    }

                    // 250 ms pause after each matching tweet; unmatched tweets are passed over
                    // without a pause.
                    Thread.Sleep(250);
                }
            }
            catch (Exception) { }
            finally
            {
                // Runs after a stop or an exception as well, so there is always one summary: i
                // counts successful deletes, iFailCount failed ones.
                sErrMsg = string.Format("削除結果\r\n総UserTimeLine数 : {0}\r\n削除したツイート数 : {1}\r\n失敗したツイート数 : {2}",
                                           iTotal, i, iFailCount);
                mNotifyUserTLDel.Invoke(true, sErrMsg, "", iUnmatch, isClear);
            }
        }

        /// <summary>
        /// ツイート削除強制停止
        /// </summary>
        public void StopDestoryTweet()
        {
            // Only raises the flag; the worker checks it at the top of each pass, so the current
            // delete and its 250 ms pause still complete first.
            mIsStopDestroy = true;
        }
        #endregion

        #region 自動DM

        /// <summary>
        /// DM自動投稿開始処理
        /// </summary>
        /// <param name="callback">コールバック関数</param>
        /// <param name="sMsg">DM投稿文</param>
        public void AutoDMStart(NotifyAutoDM callback, string sMsg)
        {
            try
            {
                //データ保存
                mNotifyAutoDM = callback;
                mAutoDMMsg = sMsg;
                // Reset on each start so an earlier stop request does not end the new run at once.
                mIsAutoDMStop = false;

                mAutoDMThread = new Thread(new ParameterizedThreadStart(AutoDMThread));
                mAutoDMThread.Start();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// DM自動投稿スレッド
        /// </summary>
        /// <param name="obj"></param>
        private void AutoDMThread(object obj)
        {
            string sErrMsg = string.Empty;
            bool isErrorOccur = false;
            try
            {
                int i = 0;
                // No count limit: the loop sends one message per second until a send fails or
                // AutoDMStop is called.
                while (!isErrorOccur && !mIsAutoDMStop)
                {
                    // 投稿メッセージ
                    string message = string.Format(TWEET_AUTO_DM_FORMAT, mAutoDMMsg, DateTime.Now);
                    // The message is sent to the logged-in account itself, addressed by its user
                    // id: the API takes only the recipient's id.
                    string sScreenName = GetLoginScreenName();

                    Exception pException;
                    TwitterUtils util = new TwitterUtils();
                    TwitterDirectMessage pResult = null;
                    ErrCode sResult = util.DirectMessageNew(mAccountData.twitterID.ToString(), sScreenName, message,
                                                   ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret,
                                                   false, out pResult, out pException);

                    if (sResult == ErrCode.NoError)
                    {
                        // 成功
                        i++;
                        sErrMsg = string.Format("投稿数:{0}", i);
                        mNotifyAutoDM.Invoke(false, false, sErrMsg);

                        // The pause follows only a success; a failure leaves the loop at once.
                        Thread.Sleep(TIMESPAN_MILLI_SEC);
                    }
                    else
                    {
                        // 失敗
                        isErrorOccur = true;
                        // i here is the number of DMs sent before the failure.
                        sErrMsg = string.Format("DM投稿エラー(総投稿数:{0})\r\n{1}", i, pException.ToString());
                        break;
                    }
                }

                // Reached without an error only when the stop flag ended the loop.
                if (!isErrorOccur)
                {
                    sErrMsg = string.Format("DM投稿完了(総投稿数:{0})\r\n", i);
                }

            }
            catch (Exception e)
            {
                sErrMsg = "ERROR:" + e.ToString();
                isErrorOccur = true;
            }
            finally
            {
                // finally guarantees exactly one final callback, with isErrorOccur telling an
                // error apart from a stop.
                mNotifyAutoDM.Invoke(true, isErrorOccur, sErrMsg);
            }
        }

        /// <summary>
        /// DM自動投稿強制停止
        /// </summary>
        public void AutoDMStop()
        {
            // Only raises the flag; the worker sees it before the next send, after its current
            // one-second sleep.
            mIsAutoDMStop = true;
        }

        /// <summary>
        /// DM取得
        /// </summary>
        /// <param name="sMsg">結果メッセージ</param>
        /// <returns>{TRUE}成功, {FALSE}失敗</returns>
        public bool GetMyDMList(ref string sMsg)
        {
            bool isNormal = true;

            try
            {
                int iCount = 0;
                TwitterDirectMessage pResult;
                Exception pException;

                TwitterUtils util = new TwitterUtils();
                // Fetches up to 200 DM events in one request; only those created within the last
                // seven days are counted.
                ErrCode sResult = util.DirectMessages(null, null, string.Empty, 200, 1,
                                               null, null, ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret,
                                               false, out pResult, out pException);

                if (sResult == ErrCode.NoError)
                {
                    //一週間経過
                    DateTime date = DateTime.Now.AddDays(-7);
                    DateTime result;
                    foreach (DirectMessageEvents item in pResult.events)
                    {
                        result = TwCommon.CreatedTimestampToDateTime(item.created_timestamp);
                        //比較
                        if (result.CompareTo(date) >= 0)
                        {
                            iCount++;
                        }
                    }
                    // Exactly 200 is shown as 200 or more, since one request returns at most 200
                    // and the real number may be higher.
                    sMsg = string.Format("一週間以内のDM投稿数:{0}", iCount == 200 ? "200件以上" : iCount.ToString());
                }
                else
                {
                    isNormal = false;
                    sMsg = string.Format("DM取得エラー\r\n{0}", pException.ToString());
                }
            }
            catch (Exception)
            {
                // On an exception sMsg keeps whatever value the caller passed in.
                isNormal = false;
            }

            return isNormal;
        }
        #endregion

        #region その他メソッド
        /// <summary>
        /// ログイン画像のスクリーンネーム取得処理
        /// </summary>
        /// <returns></returns>
        public string GetLoginScreenName()
        {
            string sScreenName = string.Empty;
            try
            {
                // Account data is loaded only while the cached screen name is empty, so later
                // calls reuse the first load together with its token pair.
                if (string.IsNullOrEmpty(mAccountData.screenName))
                {
                    mAccountData = CommonProc.GetAccountDataLastLogin().Value;
                    AccessToken = mAccountData.token;
                    AccessTokenSecret = mAccountData.tokenSecret;
                }

                sScreenName = mAccountData.screenName;
            }
            catch (Exception) { }
            return sScreenName;
        }
        #endregion

        #region 内部構造体
        /// <summary> ユーザータイムライン情報 </summary>
        private struct UserTLInfo
        {
            /// <summary> ツイートID </summary>
            public ulong id;
            /// <summary> ツイート本文 </summary>
            public string text;
        }
        #endregion
    }
}
