/*
 * Polls one Twitter account's direct messages for reservation-style messages, and also offers
 * one-off DM deletion and DM-partner lookup for an account. StartTask registers a per-request item
 * in the shared mTaskItemList under a lock and arms a timer with timerCallBack. GetTweetInterval
 * overrides the base step. It walks the registered items, fetches DMs dated from a configured
 * number of days back, filters them, and hands valid reserve messages to the item, which merges
 * them into the application list before listeners are notified. Destroy and GetDMUserInfo each
 * resolve the account's OAuth tokens by screen name and call the API wrapper directly, turning a
 * Warning result into success.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using System.Linq;

using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.Model.json;
using static twitterAPforSV.AppConst;
using static twitterAPforSV.AppData;
using twitterAPforSV.Model;


namespace twitterAPforSV.Model
{
    public class TwManagerRecommend : TwManagerBase
    {
        #region メンバ変数

        /// <summary>
        /// マネージャのシングルトン用インスタンス
        /// </summary>
        static TwManagerRecommend mMyInstance;
        /// <summary>
        /// シングルトンインスタンスを取得する
        /// </summary>
        /// <returns></returns>
        public static TwManagerRecommend GetInstance()
        {
            // Created lazily on the first call; later calls return the same object.
            if (mMyInstance == null)
                mMyInstance = new TwManagerRecommend();
            return (mMyInstance);
        }
        #endregion


        #region コンストラクタ・デストラクタ

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public TwManagerRecommend() : base() { }

        #endregion

        /// <summary>
        /// 処理を開始します.
        /// </summary>
        /// <param name="RequestId"></param>
        public override ErrCode StartTask(int RequestId)
        {
            //クラス名取得
            string clsNm = this.GetType().FullName;
            //メソッド名取得
            string fncNm = MethodBase.GetCurrentMethod().Name;

            string strLog = TwCommon.TwAppLogFmt(clsNm, fncNm
                , string.Format(">>ReqId[{0}]", RequestId));
            AppLog.OutLog(AppLog.LogLevel.Info, strLog);

            try
            {
                // The lock on mTaskItemList is held for the whole setup and released in finally,
                // so other code locking the same list never sees the new item half-registered.
                Monitor.Enter(this.mTaskItemList);
                // A leftover item from an earlier request only produces an error log; setup
                // carries on and the new item is appended beside it, so the next interval
                // processes both.
                if (this.mTaskItemList.Count() > 0)
                {
                    strLog = TwCommon.TwAppLogFmt(clsNm, fncNm
                        , string.Format(" 前回要求が終了されていません"));
                    AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                }

                //設定をリロード(フレンドの更新間隔対応)
                TwCommon.ReloadConfig();

                // The notification parameter is rebuilt for this request id before any fetching
                // starts.
                this.mLastNtfParam = new TwNotifyParam(RequestId);

                //アプリデータ取得
                TwitterAPControlData tda = TwitterAPControlData.GetInstance();

                this.mAppSrchDataId = RequestId;
                // The search data is keyed by the same request id that is kept in mAppSrchDataId.
                var srchData = tda.GetSearchTweetData(RequestId);

                TwMngItemRecommend mi = new TwMngItemRecommend(RequestId, srchData);

                this.mTaskItemList.Add(mi);

                // The flags are reset before the timer exists, so the first callback starts from a
                // clean state.
                this.mSearchExitFlag = false;
                this.mBusy = false;
                TimerCallback timerDelegate = new TimerCallback(timerCallBack);
                this.mTimer = new Timer(timerDelegate);
                // A due time of 0 with an infinite period fires the callback once, immediately;
                // any repeat has to be scheduled again by the callback side.
                this.mTimer.Change(0, Timeout.Infinite);

                return (ErrCode.NoError);
            }
            catch (Exception e)
            {
                strLog = TwCommon.TwAppLogFmt(clsNm, fncNm
                    , string.Format(" ReqId[{0}]{1}", RequestId, e.MsgForLog()));
                AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, e.ToString());

                // Any exception during setup yields Err0001, and the finally block still releases
                // the lock.
                return (ErrCode.Err0001);
            }
            finally
            {
                Monitor.Exit(this.mTaskItemList);
            }
        }

        /// <summary>
        /// ツイートの取得を行います.
        /// </summary>
        /// <param name="ntfParam">通知用のパラメータ</param>
        /// <returns></returns>
        protected override ErrCode GetTweetInterval(ref TwNotifyParam ntfParam)
        {
            //クラス名取得
            string clsNm = this.GetType().FullName;
            //メソッド名取得
            string fncNm = MethodBase.GetCurrentMethod().Name;
            string strLog = string.Empty;

            // Items are handled in list order; an early return below leaves later items
            // unprocessed for this interval.
            foreach (TwMngItemRecommend mi in mTaskItemList)
            {
                string wUser = mi.mAppSrchData.screenName;
                strLog = TwAppLogFmt(clsNm, fncNm
                    , string.Format(">>Check User(Recomend):{0}", wUser));
                AppLog.OutLog(AppLog.LogLevel.Info, strLog);

                //通知設定の読込
                var wAccData = twitterAPforSV.Common.CommonProc.GetAccountDataByScreenName(wUser);
                // A missing account is not treated as a failure: listeners are notified with
                // NoError and the method returns at once.
                if (wAccData == null)
                {
                    strLog = TwAppLogFmt(clsNm, fncNm
                        , string.Format("アカウント情報が不正です（または見つかりません）。", wUser));
                    AppLog.OutLog(AppLog.LogLevel.Warning, strLog);
                    ntfParam.SetErr(ErrCode.NoError, null, null);
                    CallNotifyChangeFunction(ntfParam);
                    return (ntfParam.ErrCode);
                }


                ulong? sinceId = null;
                ulong? nextCursor = null;
                List<jsonTweetBase> DMEvents = null;
                // With recommendBack set to 3, for example, since is midnight three days before
                // today, so DMs from that whole day onward count.
                var since = DateTime.Today.AddDays(-TwCommon.recommendBack);
                // sinceId is passed as null, so the fetch is bounded by the since date rather than
                // by a message id.
                ErrCode rslt = this.twApiWrapper.TwApiMultiPage(
                    TwApiWrapper.API_MODE.DM
                    , wUser
                    , sinceId
                    , null
                    , since
                    , out nextCursor
                    , out DMEvents
                    , ref ntfParam);
                // On an API failure, listeners get ntfParam as the wrapper left it and the
                // wrapper's code is returned unchanged.
                if (rslt != ErrCode.NoError)
                {
                    strLog = TwAppLogFmt(clsNm, fncNm
                        , string.Format(" Error(DM):{0}", rslt.ToString()));
                    AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                    CallNotifyChangeFunction(ntfParam);
                    return (rslt);
                }

                if (DMEvents != null && DMEvents.Count > 0)
                {

                    // mSinceId is updated from nextCursor only when at least one event came back.
                    this.mSinceId = nextCursor.Value;

                    //取得したツイートを分類する
                    foreach (DirectMessageEvents dm in DMEvents)
                    {
                        // スキップするか判定
                        string createdTimestamp = dm.CreatedTimestamp;
                        var dt = TwCommon.CreatedTimestampToDateTime(createdTimestamp);
                        // Compare returns a positive value only when dt is earlier than since; a
                        // DM stamped exactly at since is kept.
                        if (DateTime.Compare(since, dt) > 0)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Info
                                , $"skip oldTweet [{dm.id}]({dt.ToString("yyyy/MM/dd HH:mm:ss")})");
                            continue;
                        }

                        //ターゲットにするユーザのツイート(今は自分からのDM)はスキップ
                        if (dm.message_create.sender_id.Equals(wAccData?.twitterID.ToString()))
                        {
                            // The sender id is compared as a string with the account's own id, so
                            // DMs the watched account sent itself are dropped.
                            AppLog.OutLog(AppLog.LogLevel.Error, $"Recommend 自分からのDMの場合はスキップ");
                            continue;
                        }

                        ReserveMessageParseData RMParseData = null;
                        string txt = TwCommon.DecordTweetText(dm.message_create.message_data.text);
                        // RMParseData was just set to null, so only IsValidReserveMessage decides.
                        // An accepted text gets the Select type, the sender's id and the watched
                        // account's name before it is queued on the item.
                        if (RMParseData == null && TwCommon.IsValidReserveMessage(txt, null, out RMParseData))
                        {
                            RMParseData.type = ReserveType.Select;
                            RMParseData.userID = dm.message_create.sender_id;
                            RMParseData.screenName = wUser;
                            mi.AddTweetInnerList(dm, RMParseData);
                        }
                    }
                }

                // The merge and the notification run for every processed item, even when no DMs
                // were fetched.
                mi.MergeTweetToAppList();

                CallNotifyChangeFunction(ntfParam);
            }

            return ErrCode.NoError;
        }

        /// <summary>
        /// DMを削除します.
        /// </summary>
        /// <returns></returns>
        public ErrCode Destroy(string screenName, ulong id)
        {
            //クラス名取得
            string clsNm = this.GetType().FullName;
            //メソッド名取得
            string fncNm = MethodBase.GetCurrentMethod().Name;

            string strLog = TwCommon.TwAppLogFmt(clsNm, fncNm
                , string.Format(">>name:{0} id:{1}", screenName, id));
            AppLog.OutLog(AppLog.LogLevel.Info, strLog);
            ErrCode wRslt = ErrCode.NoError;
            try
            {
                //通知設定の読込
                var wAccData = twitterAPforSV.Common.CommonProc.GetAccountDataByScreenName(screenName);
                // An unknown screen name returns NoError without calling the API.
                if (wAccData == null)
                    return (ErrCode.NoError);
                string oAuthToken = wAccData.Value.token;
                string oAuthTokenSecret = wAccData.Value.tokenSecret;
                string cKey = TwCommon.GetConsumerKey();
                string cSecret = TwCommon.GetConsumerSecret();

                Exception outEx = null;
                // The app-wide consumer key and secret are paired with this account's token and
                // token secret for the delete call.
                wRslt = this.twApiWrapper.DirectMessagesDestroy(id, cKey, cSecret
                    , oAuthToken, oAuthTokenSecret, false, out outEx);

                if (wRslt == ErrCode.NoError)
                {
                    // On success, the entry message built above is logged a second time.
                    AppLog.OutLog(AppLog.LogLevel.Info, strLog);
                }
                else if (wRslt == ErrCode.Warning)
                {
                    //skipした時に呼ばれることがある
                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("DirectMessagesDestroy:{0}->{1}:{2}:Error{3}"
                    , screenName, "？", id.ToString(), wRslt.ToString()));
                    // A Warning from the wrapper is logged and then downgraded to NoError, so
                    // callers see it as success.
                    AppLog.OutLog(AppLog.LogLevel.Warning, strLog);
                    wRslt = ErrCode.NoError;
                }
                else
                {
                    // Any other code is logged and returned to the caller as is; nothing is
                    // thrown.
                    strLog = TwCommon.TwAppLogFmt(clsNm, fncNm
                        , string.Format("DirectMessagesDestroy[{0}:{1}]:Error{2}"
                                        , screenName, id.ToString(), wRslt.ToString()));
                    AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                    // ここでエラーで終了すると、
                    // 　再度twitterよりXXXからのユーザーロードが動かなくなる。
                }
            }
            catch (Exception e)
            {
                strLog = TwCommon.TwAppLogFmt(clsNm, fncNm, e.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, e.ToString());
                // Exceptions are caught here and reported as Err0001.
                wRslt = ErrCode.Err0001;
            }
            return (wRslt);
        }

        /// <summary>
        /// DM相手のユーザー情報を取得します
        /// </summary>
        /// <param name="screenName"></param>
        /// <returns></returns>
        public ErrCode GetDMUserInfo(string screenName, string DMUserId)
        {
            //クラス名取得
            string clsNm = this.GetType().FullName;
            //メソッド名取得
            string fncNm = MethodBase.GetCurrentMethod().Name;

            string strLog = TwCommon.TwAppLogFmt(clsNm, fncNm
                , $"from{screenName} ");
            AppLog.OutLog(AppLog.LogLevel.Info, strLog);
            ErrCode wRslt = ErrCode.NoError;
            try
            {
                //通知設定の読込
                var wAccData = twitterAPforSV.Common.CommonProc.GetAccountDataByScreenName(screenName);
                // As in Destroy, an unknown screen name returns NoError without a lookup.
                if (wAccData == null)
                    return (ErrCode.NoError);
                string oAuthToken = wAccData.Value.token;
                string oAuthTokenSecret = wAccData.Value.tokenSecret;
                string cKey = TwCommon.GetConsumerKey();
                string cSecret = TwCommon.GetConsumerSecret();
                
                List<TweetUser> users;
                Exception outEx = null;
                // DMUserId is looked up with the account's own tokens and the app's consumer
                // credentials.
                wRslt = this.twApiWrapper.DMUsersLookUp(DMUserId, cKey, cSecret
                    , oAuthToken, oAuthTokenSecret, false, out users, out outEx);
                
                if (wRslt == ErrCode.NoError)
                {
                    // On success, users[0] is read only for this log line; the user list is
                    // neither stored nor returned, so the caller gets just the code.
                    strLog = TwCommon.TwAppLogFmt(clsNm, fncNm
                        , string.Format("Get User[{0}:{1}"
                        , users[0].screen_name, users[0].name));
                    AppLog.OutLog(AppLog.LogLevel.Info, strLog);
                }
                else if (wRslt == ErrCode.Warning)
                {
                    //skipした時に呼ばれることがある
                    strLog = TwCommon.TwAppLogFmt(clsNm, fncNm
                        , string.Format("Get User[{0}]:{1}:{2}"
                                        , screenName, "？", wRslt.ToString()));
                    AppLog.OutLog(AppLog.LogLevel.Warning, strLog);
                    // A Warning is treated as success, as in Destroy.
                    wRslt = ErrCode.NoError;
                }
                else
                {
                    strLog = TwCommon.TwAppLogFmt(clsNm, fncNm
                        , string.Format("Get User[{0}]:Error{1}"
                                        , screenName, wRslt.ToString()));
                    AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                    // ここでエラーで終了すると、
                    // 　再度twitterよりXXXからのユーザーロードが動かなくなる。
                }
            }
            catch (Exception e)
            {
                strLog = TwCommon.TwAppLogFmt(clsNm, fncNm, e.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, e.ToString());
                // Exceptions map to Err0001.
                wRslt = ErrCode.Err0001;
            }
            return (wRslt);
        }

        /// <summary>
        /// 検索プロパティ毎のアイテム
        /// </summary>
        class TwMngItemRecommend : TwMngItemBase
        {
            /// <summary>
            /// Adds nothing to the base item; the request id and search data go straight to the
            /// base constructor.
            /// </summary>
            public TwMngItemRecommend(int requestId, AppData.SearchTweetData searchData)
                : base(requestId, searchData)
            {
            }
        }

    }
}
