/*
 * Periodically fetches recording reservations that each configured account has sent itself as
 * direct messages or posted on its own timeline, hands the parsed reservations on, and then
 * deletes the source messages. StartTask reloads configuration and starts a timer that fires at
 * once and then every ReserveTimerInterval. GetTweetInterval does one pass, gated first by
 * CheckToken, which tries without waiting to own the named token mutex, and then by CheckInterval,
 * which allows a pass when ReserveCheckInterval has elapsed since mLastCheckDate or a configured
 * wake time has been crossed. Per-account since IDs are read from and saved back to
 * TwAccountManager, and during a pass a named busy mutex is created and closed again while the
 * registered remote-process handler is told when the pass starts and ends. EndWait and Dispose
 * close the mutexes, and StartTask reopens the token mutex when it finds it closed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using twitterAPforSV.Common;
using twitterAPforSV.Model.json;
using twitterAPforSV.Control;

namespace twitterAPforSV.Model
{
    /// <summary>
    /// Holds the reservation pass state as a singleton; the token mutex and its ownership flag are
    /// public and are changed by CheckToken, StartTask, EndWait and Dispose.
    /// </summary>
    public class TwManagerReserve : TwManagerBase
    {
        #region クラス変数

        /// <summary>
        /// Created on the first call to GetInstance; the constructor is also public, so an instance
        /// made with new is a different object from this one.
        /// </summary>
        private static TwManagerReserve mMyInstance;            // Singleton管理インスタンス

        private TwAccountManager mTwAccountMan;
        /// <summary>
        /// Named token mutex: while this instance owns it (mGetReserveToken true) passes fetch
        /// reservations, otherwise they return at once. It is null after EndWait or Dispose, or
        /// when opening it in the constructor threw.
        /// </summary>
        public Mutex mMutexReserveToken;
        /// <summary>
        /// Set true only by CheckToken, after WaitOne succeeds or the mutex turns out abandoned;
        /// once true CheckToken stops trying, and only StartTask (when it reopens the mutex) and
        /// Dispose set it back to false.
        /// </summary>
        public bool mGetReserveToken;

        /// <summary>
        /// Created fresh by GetNewGlobalMutex at the start of each fetch and closed in
        /// GetTweetInterval's finally block, so it is open only while a pass runs; Dispose closes
        /// it if it is still open.
        /// </summary>
        public Mutex mMutexReserveBusy;
        /// <summary>
        /// 予約データ更新通知時の遠隔録画中ハンドラー
        /// </summary>
        protected DlgReserveRecodingRemote dlgReserveRecodingRemote;
        /// <summary>
        /// Invoked with true before the account loop and with false in the finally block, each time
        /// passing whether a wake time triggered the pass; the false call happens only if the true
        /// call was made.
        /// </summary>
        protected DlgHandlerRemoteReserveProcess dlgHandlerRemoteReserveProcess;
        #endregion

        #region 予約処理実行管理シングルトン関数

        /// <summary>
        /// 予約処理実行管理シングルトン Get
        /// </summary>
        /// <returns>予約処理実行管理シングルトン</returns>
        public static TwManagerReserve GetInstance()
        {
            // The first call constructs the instance and later calls return that same object.
            if (mMyInstance == null)
            {
                mMyInstance = new TwManagerReserve();
            }
            return mMyInstance;
        }

        /// <summary>
        /// Stores both delegates, replacing any set earlier, and always returns NoError. A null
        /// process handler makes passes skip the start and end notices; the recording delegate is
        /// copied into every task item built in GetTweetInterval, so a change takes effect from the
        /// next pass.
        /// </summary>
        public AppConst.ErrCode RegistNotifyFunction(DlgHandlerRemoteReserveProcess handlerRemoteReserveProcess, DlgReserveRecodingRemote reserveRecodingRemote)
        {
            // 遠隔録画中ハンドラー
            dlgReserveRecodingRemote = reserveRecodingRemote;
            dlgHandlerRemoteReserveProcess = handlerRemoteReserveProcess;

            return AppConst.ErrCode.NoError;
        }
        #endregion

        #region テンポラリ

        #endregion

        #region private

        /// <summary>
        /// MinValue marks that no pass has run since StartTask, which makes CheckInterval allow the
        /// next pass at once; otherwise it holds the local time at which the last allowed pass
        /// began.
        /// </summary>
        private DateTime mLastCheckDate = DateTime.MinValue;
        /// <summary>
        /// Minimum spacing between fetch passes, compared in whole minutes by CheckInterval; it is
        /// separate from mCheckInterval, the timer period that decides how often the check itself
        /// runs.
        /// </summary>
        private TimeSpan mReserveCheckInterval = TwCommon.ReserveCheckInterval;

        #endregion

        #region constructor

        /// <summary>
        /// constructor
        /// </summary>
        public TwManagerReserve() : base()
        {
            // Timer period; StartTask reads it again after ReloadConfig, so this value only
            // matters until the first request starts.
            mCheckInterval = TwCommon.ReserveTimerInterval;

            // EndWait releases this singleton and nulls the field; StartTask fetches it again when
            // it finds null.
            this.mTwAccountMan = TwAccountManager.GetInstance();
            try
            {
                // Ownership is taken later by CheckToken, not here. If opening throws, the error
                // is logged and the field stays null, and StartTask retries the open because it
                // checks for null.
                this.mMutexReserveToken = TwCommon.GetGlobalMutex("TwitterAP_Reservation_Token", false);
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".TwManagerReserve :" + e.MsgForLog());
            }
        }
        #endregion

        #region Request開始/中止

        /// <summary>
        /// Resets per-request state, reloads configuration and starts a new timer. Returns NoError,
        /// or Err0001 if any step throws, in which case the timer may not have been started;
        /// RequestId is used only in log lines.
        /// </summary>
        public override AppConst.ErrCode StartTask(int RequestId)
        {
            string sClss = GetType().FullName;
            string sFn = System.Reflection.MethodInfo.GetCurrentMethod().Name;
            string strLog = "";

            strLog = TwCommon.TwAppLogFmt(sClss, sFn, string.Format(">>ReqId[{0}]", RequestId));
            AppLog.OutLog(AppLog.LogLevel.Info, strLog);
            AppConst.ErrCode errCode = AppConst.ErrCode.NoError;

            try
            {
                //---検索結果初期化
                this.mAppSrchDataId = 0;
                // Both values are copied into every task item, and mAppSrchDataId seeds the notify
                // parameters, so passes report zero until something else sets them.
                this.mAppChDataChNo = 0;

                if (this.mTwAccountMan == null)
                {
                    this.mTwAccountMan = TwAccountManager.GetInstance();
                }
                // EndWait closes the token mutex; it is opened again here, not yet owned, as the
                // constructor opens it.
                if (this.mMutexReserveToken == null)
                {
                    this.mMutexReserveToken = TwCommon.GetGlobalMutex("TwitterAP_Reservation_Token", false);
                    this.mGetReserveToken = false;
                }
                // mLastNtfParam starts fresh here; each pass copies it before replacing it, and
                // the check at the end of the pass compares the copy with the replacement.
                this.mLastNtfParam = new TwNotifyParam((int?)(this.mAppSrchDataId));
                // A non-null timer means an earlier request was not ended; this is only logged,
                // and the field is then overwritten with a new timer below.
                if (this.mTimer != null)
                {
                    strLog = TwCommon.TwAppLogFmt(sClss, sFn, string.Format(" 前回要求が終了されていません"));
                    AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                }
                // Configuration is reloaded before both intervals are read, so a new request picks
                // up changed settings.
                TwCommon.ReloadConfig();

                this.mReserveCheckInterval = TwCommon.ReserveCheckInterval;
                this.mCheckInterval = TwCommon.ReserveTimerInterval;

                // Resetting to MinValue makes CheckInterval pass on the first tick, which together
                // with the zero due time below means reservations are fetched right after start.
                this.mLastCheckDate = DateTime.MinValue;
                // These base-class flags are cleared before the timer exists, so its first
                // callback sees them reset.
                this.mSearchExitFlag = false;
                this.mBusy = false;

                TimerCallback timerDelegate = new TimerCallback(timerCallBack);
                // Created without a schedule; the Change call sets a due time of zero and a period
                // of mCheckInterval.
                this.mTimer = new Timer(timerDelegate);

                //---チェック開始（起動時にすぐに予約を取得する）
                this.mTimer.Change(new TimeSpan(0), this.mCheckInterval);

            }
            catch (Exception ex)
            {
                strLog = TwCommon.TwAppLogFmt(sClss, sFn, string.Format(" ReqId[{0}]{1}", RequestId, ex.MsgForLog()));
                AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                // Any exception during start-up is reported to the caller only through this code.
                errCode = AppConst.ErrCode.Err0001;
            }
            return errCode;
        }

        /// <summary>
        /// Ends the request: runs base.EndWait with the end-notify delegate detached, then closes
        /// the token mutex, releases the account manager and sends one end notice. Each cleanup
        /// step has its own try, so a failure in one still lets the later ones run.
        /// </summary>
        protected override void EndWait()
        {
            string sClss = GetType().FullName;
            string sFn = System.Reflection.MethodInfo.GetCurrentMethod().Name;
            string strLog = TwAppLogFmt(sClss, sFn, "");
            DlgTwModuleNotifyFunc orgNtf;

            // The delegate is saved and the field nulled before base.EndWait, and the finally
            // block puts it back even if base.EndWait throws, so the CallNotifyEndFunction call at
            // the end can use it.
            orgNtf = this.mNotifyEndFunction;
            this.mNotifyEndFunction = null;

            try
            {
                // 通知途中で微妙に発生しないように外して通知する
                base.EndWait();

            }
            catch (Exception e)
            {
                strLog = TwAppLogFmt(sClss, sFn, e.MsgForLog() ?? "");
                AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, e.ToString());
            }

            finally
            {
                this.mNotifyEndFunction = orgNtf;

                orgNtf = null;

                try
                {
                    // 実行権を開放
                    if (this.mMutexReserveToken != null)
                    {
                        // Nulling the field is what makes StartTask reopen the mutex on the next
                        // request; mGetReserveToken is not touched here, but StartTask resets it
                        // when reopening.
                        this.mMutexReserveToken.Close();
                        this.mMutexReserveToken = null;
                    }
                }
                catch (Exception e)
                {
                    strLog = TwAppLogFmt(sClss, sFn, "実行権Mutexの解放で問題" + e.MsgForLog());
                    AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                    AppLog.OutLog(AppLog.LogLevel.Debug, e.ToString());
                }

                try
                {
                    // The singleton is released and the field nulled; StartTask gets the instance
                    // again when it sees null.
                    TwAccountManager.ReleseInstance();
                    this.mTwAccountMan = null;
                    // The end notice carries search id 0 whatever mAppSrchDataId holds.
                    TwNotifyParam ntfParam = new TwNotifyParam((int?)0);
                    CallNotifyEndFunction(ntfParam);

                }
                catch (Exception ex)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error,
                        GetType().FullName + ".EndWaitの例外処理内 " + ex.ToString());
                }
            }

        }
        #endregion

        #region 予約処理を実施
        /// <summary>
        /// One fetch pass. It returns NoError early when the token is not held, no account is
        /// configured or CheckInterval rejects the time, and returns the error set on ntfParam when
        /// the busy mutex cannot be created; otherwise it returns NoError, and per-account failures
        /// are reported through ntfParam and CallNotifyChangeFunction instead. Exceptions from the
        /// body are not caught here; the finally block only closes the busy mutex and sends the end
        /// notice.
        /// </summary>
        protected override AppConst.ErrCode GetTweetInterval(ref TwNotifyParam ntfParam)
        {
            string sClss = GetType().FullName;
            string sFn = System.Reflection.MethodInfo.GetCurrentMethod().Name;
            string strLog = string.Empty;
            // Filled by CheckInterval and passed unchanged to both calls of the remote-process
            // handler.
            bool isUserSetTime = false;
            // Records whether the start notice went out, so the finally block sends the end notice
            // only to pair with it.
            bool ntfFlg = false;
            try
            {
                // CheckToken does nothing once the token is held, so only passes that have not yet
                // got it make the attempt.
                CheckToken();
                // Every tick returns here without doing any work until this instance owns the
                // token. A null token mutex means opening it failed, and this instance then does
                // not fetch.
                if (this.mMutexReserveToken == null || !this.mGetReserveToken)
                {
                    // 予約取得権を取れなかった
                    return AppConst.ErrCode.NoError;
                }

                // Captured once and used both for the interval check and as the new
                // mLastCheckDate, so both see the same moment.
                DateTime nowTime = System.DateTime.Now;
                strLog = TwAppLogFmt(sClss, sFn, string.Format("予約取得条件チェック"));
                AppLog.OutLog(AppLog.LogLevel.Info, strLog);

                SettingInfo settingInfo = SettingInfo.GetInstance();
                SettingInfo.ConfigData confData = new SettingInfo.ConfigData();
                settingInfo.GetConfigData(ref confData);
                List<SettingInfo.AccountData> accounts = new List<SettingInfo.AccountData>();
                settingInfo.GetAccount(ref accounts);

                // Returning here leaves mLastCheckDate unchanged, so once accounts exist the
                // interval is still measured from the last real pass.
                if (accounts.Count == 0)
                {
                    strLog = TwAppLogFmt(sClss, sFn, string.Format(" no User"));
                    AppLog.OutLog(AppLog.LogLevel.Debug, strLog);
                    return AppConst.ErrCode.NoError;
                }

                bool ok = CheckInterval(nowTime, confData,ref isUserSetTime);
                if (!ok)
                {
                    strLog = TwAppLogFmt(sClss, sFn, string.Format(" not CheckTime"));
                    AppLog.OutLog(AppLog.LogLevel.Debug, strLog);
                    return AppConst.ErrCode.NoError;
                }
                // Set before any fetch, so a pass that later fails still counts as done for the
                // interval check.
                this.mLastCheckDate = nowTime;

                //---前回通知パラメータコピー
                TwNotifyParam orgNtfParam = TwNotifyParam.MyCopy(mLastNtfParam);
                //---前回の通知パラメータ初期化
                mLastNtfParam = new TwNotifyParam(mAppSrchDataId);

                strLog = TwAppLogFmt(sClss, sFn, string.Format("▼予約取得開始:({0})", "Global\\TwitterAP_Reservation_Busy"));
                AppLog.OutLog(AppLog.LogLevel.Info, strLog);

                // A null result ends the pass before the start notice, so ntfFlg stays false and
                // no end notice is sent; mLastCheckDate has already moved on, so the next try
                // waits for the interval or a wake time.
                this.mMutexReserveBusy = TwCommon.GetNewGlobalMutex("TwitterAP_Reservation_Busy");
                if (this.mMutexReserveBusy == null)
                {
                    strLog = TwAppLogFmt(sClss, sFn, string.Format("予約処理中mutexが作成できません({0})", "Global\\TwitterAP_Reservation_Busy"));
                    AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                    ntfParam.SetErr(AppConst.ErrCode.Err0001);
                    CallNotifyChangeFunction(ntfParam);
                    return ntfParam.ErrCode;
                }

                ntfFlg = false;

                if (this.dlgHandlerRemoteReserveProcess != null)
                {
                    strLog = TwAppLogFmt(sClss, sFn, string.Format("開始通知依頼"));
                    AppLog.OutLog(AppLog.LogLevel.Debug, strLog);
                    this.dlgHandlerRemoteReserveProcess.Invoke(true, isUserSetTime);
                    ntfFlg = true;
                }

                //---リスト更新（追加・削除）
                mTwAccountMan.SyncAccount(accounts);

                //---タスクリスト初期化
                mTaskItemList.Clear();

                //---タスクリスト作成
                TwMngItemReserve item;
                // One task item per configured account, seeded with the since IDs stored by
                // TwAccountManager; items are rebuilt every pass, so only those stored IDs carry
                // over between passes.
                foreach (SettingInfo.AccountData aitem in accounts)
                {
                    item = new TwMngItemReserve();
                    item.mAppSrchDataId = this.mAppSrchDataId;
                    item.mAppChDataChNo = this.mAppChDataChNo;

                    var acInfo = mTwAccountMan.GetIDInfo(aitem.screenName);
                    item.mScreenName = aitem.screenName;
                    item.mReserveDmSinceId = acInfo.ReserveDmSinceId;
                    item.mReserveStSinceId = acInfo.ReserveStSinceId;

                    // Each item receives the recording delegate registered through
                    // RegistNotifyFunction at the time of this pass.
                    item.dlgReserveRecodingRemote = dlgReserveRecodingRemote;
                    item.mRecQuality = aitem.recordingQuality;

                    this.mTaskItemList.Add(item);
                }
                // From here on only mTaskItemList is used.
                accounts = null;

                string tgtScrName;

                AppData.ReserveMessageParseData parseData;
                UInt64? newLatestsDmTweetID;
                List<json.jsonTweetBase> dmTweetBestList;

                UInt64? newLatestsTlTweetID;
                List<json.jsonTweetBase> userTlTweetBestList;

                AppConst.ErrCode iRet;
                string createdAt;
                DateTime reserveUntilDate;
                SettingInfo.AccountData? ac;

                AppData.ReserveMessageParseData txtAnalyzedData;
                string cnvTweetText;
                // For each account: fetch DMs, fetch the timeline only if the DM fetch succeeded,
                // and save since IDs and delete collected messages only if the timeline fetch
                // succeeded too.
                foreach (TwMngItemReserve tskItm in this.mTaskItemList)
                {
                    // The error on ntfParam is cleared for each account, so one account's error
                    // does not show in the next account's reports.
                    ntfParam.SetErr(AppConst.ErrCode.NoError);
                    strLog = TwAppLogFmt(sClss, sFn, string.Format(">>Check User:[{0}]", tskItm.mScreenName));
                    AppLog.OutLog(AppLog.LogLevel.Info, strLog);

                    // DM処理
                    //---ユーザー名

                    tgtScrName = tskItm.mScreenName;

                    parseData = new AppData.ReserveMessageParseData();
                    // The quality label goes into parseData, which IsValidReserveMessage receives
                    // for every message of this account; an unlisted value gets the same label as
                    // DIRECT.
                    switch (tskItm.mRecQuality)
                    {
                        case SettingInfo.RecordingQuality.DIRECT:
                            parseData.recordingQuality = "ダイレクト";
                            break;
                        case SettingInfo.RecordingQuality.FINE:
                            parseData.recordingQuality = "ファイン";
                            break;
                        case SettingInfo.RecordingQuality.FINE_LONG:
                            parseData.recordingQuality = "ファインロング";
                            break;
                        case SettingInfo.RecordingQuality.LONG:
                            parseData.recordingQuality = "ロング";
                            break;
                        case SettingInfo.RecordingQuality.SEMI_FINE_LONG:
                            parseData.recordingQuality = "セミファインロング";
                            break;
                        case SettingInfo.RecordingQuality.SUPER_LONG:
                            parseData.recordingQuality = "スーパーロング";
                            break;
                        default:
                            parseData.recordingQuality = "ダイレクト";
                            break;
                    }

                    //---SinceID
                    UInt64? sinceId = null;
                    // A stored since ID of 0 means none, so null is passed and the fetch is not
                    // bounded by ID.
                    if (tskItm.mReserveDmSinceId != 0)
                    {
                        sinceId = tskItm.mReserveDmSinceId;
                    }

                    //---取得情報格納箱
                    dmTweetBestList = null;
                    newLatestsDmTweetID = null;


                    // Cutoff is midnight reserveBack days before today in local time, used for
                    // both fetches; e.g. with reserveBack 1 any message created before the start
                    // of yesterday is skipped below.
                    DateTime? untilDate = System.DateTime.Today.AddDays(-1 * TwCommon.reserveBack);
                    //---ツイートユーザータイムラインAPI
                    iRet = this.twApiWrapper.TwApiMultiPage(TwApiWrapper.API_MODE.DM,
                        tgtScrName, sinceId, null, untilDate, out newLatestsDmTweetID, out dmTweetBestList, ref ntfParam);

                    // On a DM error the timeline fetch, the since ID save and all deletions for
                    // this account are skipped for this pass.
                    if (iRet != AppConst.ErrCode.NoError)
                    {
                        strLog = TwAppLogFmt(sClss, sFn, string.Format(" Error(DM):{0}", iRet.ToString()));
                        AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                        CallNotifyChangeFunction(ntfParam);
                    }
                    else
                    {
                        if (dmTweetBestList != null)
                        {
                            if (dmTweetBestList.Count > 0)
                            {
                                // The since ID moves forward as soon as a non-empty list arrives,
                                // even if every message is then skipped; it reaches storage only
                                // if the timeline branch succeeds.
                                tskItm.mReserveDmSinceId = (UInt64)newLatestsDmTweetID;
                                foreach (json.DirectMessageEvents tweetItem in dmTweetBestList)
                                {

                                    createdAt = tweetItem.CreatedTimestamp;
                                    reserveUntilDate = TwCommon.CreatedTimestampToDateTime(createdAt);

                                    // Compare greater than 0 means the cutoff is later than the
                                    // creation time, so older messages are skipped while one
                                    // created exactly at the cutoff is kept.
                                    if (DateTime.Compare((DateTime)untilDate, reserveUntilDate) > 0)
                                    {
                                        AppLog.OutLog(AppLog.LogLevel.Info, String.Format("skip oldTweet [{0}]({1})", tweetItem.id, reserveUntilDate.ToString("yyyy/MM/dd HH:mm:ss")));
                                        continue;
                                    }

                                    ac = CommonProc.GetAccountDataByScreenName(tgtScrName);
                                    // Only DMs whose sender ID string equals this account's own
                                    // twitterID are kept, so only messages the account sent can
                                    // become reservations.
                                    if (!tweetItem.message_create.sender_id.Equals(ac.Value.twitterID.ToString()))
                                    {
                                        AppLog.OutLog(AppLog.LogLevel.Info, "Reserve 自分からのDMではない場合はスキップ");
                                        continue;
                                    }

                                    txtAnalyzedData = null;
                                    cnvTweetText = TwCommon.DecordTweetText(tweetItem.message_create.message_data.text);
                                    // Messages that parse as a reservation are added to the item,
                                    // typed Remote with sender and screen name filled in; the rest
                                    // are ignored and are not deleted later.
                                    if (TwCommon.IsValidReserveMessage(cnvTweetText, parseData, out txtAnalyzedData))
                                    {
                                        txtAnalyzedData.type = AppConst.ReserveType.Remote;
                                        txtAnalyzedData.userID = tweetItem.message_create.sender_id;
                                        txtAnalyzedData.screenName = tskItm.mScreenName;

                                        tskItm.AddTweetInnerList(tweetItem, txtAnalyzedData);
                                    }
                                }
                            }
                        }

                        // TL処理
                        //---ユーザー名
                        tgtScrName = tskItm.mScreenName;

                        //---SinceID
                        sinceId = null;
                        if (tskItm.mReserveStSinceId != 0)
                        {
                            sinceId = tskItm.mReserveStSinceId;
                        }

                        //---取得情報格納箱
                        userTlTweetBestList = null;
                        newLatestsTlTweetID = null;

                        //---ツイートユーザータイムラインAPI
                        iRet = this.twApiWrapper.TwApiMultiPage(TwApiWrapper.API_MODE.USER_TL,
                            tgtScrName, sinceId, null, untilDate, out newLatestsTlTweetID, out userTlTweetBestList, ref ntfParam);

                        if (iRet != AppConst.ErrCode.NoError)
                        {
                            strLog = TwAppLogFmt(sClss, sFn, string.Format(" Error(TL):{0}", iRet.ToString()));
                            AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                            CallNotifyChangeFunction(ntfParam);
                        }
                        else
                        {
                            if (userTlTweetBestList != null)
                            {
                                if (userTlTweetBestList.Count > 0)
                                {
                                    // Same rule as for DMs: the timeline since ID advances on any
                                    // non-empty result, before the messages are filtered.
                                    tskItm.mReserveStSinceId = (UInt64)newLatestsTlTweetID;
                                    foreach (json.TweetUserTimeLine tweetItem in userTlTweetBestList)
                                    {

                                        createdAt = (string)tweetItem.CreateAt;
                                        reserveUntilDate = TwCommon.CreateAtToDateTime(createdAt);

                                        if (DateTime.Compare((DateTime)untilDate, reserveUntilDate) > 0)
                                        {
                                            AppLog.OutLog(AppLog.LogLevel.Info, String.Format("skip oldTweet [{0}]({1})", tweetItem.id, reserveUntilDate.ToString("yyyy/MM/dd HH:mm:ss")));
                                            continue;
                                        }
                                        txtAnalyzedData = null;
                                        cnvTweetText = TwCommon.DecordTweetText(tweetItem.text);
                                        if (TwCommon.IsValidReserveMessage(cnvTweetText, parseData, out txtAnalyzedData))
                                        {
                                            txtAnalyzedData.type = AppConst.ReserveType.Remote;
                                            // Timeline tweets are not compared with the account's
                                            // ID; the tweet's own user id is recorded as the
                                            // sender.
                                            txtAnalyzedData.userID = tweetItem.user.id_str;
                                            txtAnalyzedData.screenName = tskItm.mScreenName;
                                            tskItm.AddTweetInnerList(tweetItem, txtAnalyzedData);
                                        }
                                    }
                                }


                            }
                            // Both since IDs are written back and saved only here, after DM and
                            // timeline fetches both succeeded; when either failed, the advanced
                            // IDs stay in the item, which is discarded at the end of the pass, so
                            // the next pass asks again from the stored IDs.
                            var iddata = mTwAccountMan.GetIDInfo(tskItm.mScreenName);
                            iddata.ReserveDmSinceId = tskItm.mReserveDmSinceId;
                            iddata.ReserveStSinceId = tskItm.mReserveStSinceId;
                            this.mTwAccountMan.Save();
                            //削除
                            ac = CommonProc.GetAccountDataByScreenName(tskItm.mScreenName);
                            // Deletion needs the account's stored tokens; if the screen name is no
                            // longer found, nothing is deleted and NotifyReserveData is not called
                            // for this item.
                            if (ac.HasValue)
                            {
                                string token = ac.Value.token;
                                string tokenSecret = ac.Value.tokenSecret;
                                string consumerKey = TwCommon.GetConsumerKey();
                                string consumerSecret = TwCommon.GetConsumerSecret();

                                // Every collected reservation message is deleted with the API for
                                // its kind; a failure on one is reported and the loop goes on to
                                // the next.
                                foreach (KeyValuePair<UInt64, TweetList.TweetDataEx> p in tskItm.List)
                                {
                                    // Reset per message, so a kind that is neither Tweet nor
                                    // DirectMessage counts as success without any call.
                                    iRet = AppConst.ErrCode.NoError;
                                    Exception checkedEx = null;
                                    UInt64 delID = p.Value.id;
                                    //---ツイートを取得APIを利用して各ツイートデータを作成
                                    if (p.Value.mTweetKind == TweetList.TweetDataEx.TweetKind.Tweet)
                                    {
                                        json.TweetUserTimeLine tlTweetStatuses = null;

                                        iRet = twApiWrapper.StatusesDestroy(delID, false, false,
                                            consumerKey, consumerSecret, token, tokenSecret, false,
                                            out tlTweetStatuses, out checkedEx);
                                    }
                                    else if (p.Value.mTweetKind == TweetList.TweetDataEx.TweetKind.DirectMessage)
                                    {
                                        iRet = twApiWrapper.DirectMessagesDestroy(delID, consumerKey, consumerSecret,
                                            token, tokenSecret, false, out checkedEx);
                                    }

                                    if (iRet == AppConst.ErrCode.NoError)
                                    {
                                        AppLog.OutLog(AppLog.LogLevel.Info, String.Format("MessagesDestroy:[{0}:{1}]", tgtScrName, delID));
                                        AppLog.OutLog(AppLog.LogLevel.Info, strLog);
                                    }
                                    else if (iRet == AppConst.ErrCode.Warning)
                                    {
                                        // Warning is logged at Info and turned into NoError, so it
                                        // is neither set on ntfParam nor reported below.
                                        AppLog.OutLog(AppLog.LogLevel.Info, String.Format("MessagesDestroy[{0}:{1}]:Error{2}", tgtScrName, delID.ToString(), iRet.ToString()));
                                        AppLog.OutLog(AppLog.LogLevel.Warning, strLog);
                                        iRet = AppConst.ErrCode.NoError;
                                    }
                                    else
                                    {
                                        // The error and the exception from the call are set on
                                        // ntfParam and reported just below.
                                        strLog = TwCommon.TwAppLogFmt(sClss, sFn, string.Format("MessagesDestroy[{0}:{1}]:Error{2}", tgtScrName, delID.ToString(), iRet.ToString()));
                                        AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                                        ntfParam.SetErr(iRet, checkedEx);
                                    }

                                    if (iRet != AppConst.ErrCode.NoError)
                                    {
                                        strLog = TwAppLogFmt(sClss, sFn, string.Format(" Error(Dest):{0}:{1}", p.Value.mTweetKind.ToString(), iRet.ToString()));
                                        AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                                        CallNotifyChangeFunction(ntfParam);
                                    }
                                }
                                // Runs after all deletions, whether or not they succeeded, to hand
                                // on the reservations collected for this account.
                                tskItm.NotifyReserveData();
                            }
                        }
                    }
                }
                //---エラーがなければ再度分析
                if ((orgNtfParam.ErrCode != AppConst.ErrCode.NoError) && (mLastNtfParam.ErrCode == AppConst.ErrCode.NoError))
                {
                    // Sends a new notice for the current search id when the copy from the previous
                    // pass held an error and mLastNtfParam, replaced at the start of this pass,
                    // holds none, so listeners learn of the recovery.
                    CallNotifyChangeFunction(new TwNotifyParam((int?)this.mAppSrchDataId));
                }
                //---タスクリスト初期化
                mTaskItemList.Clear();
            }
            finally
            {
                try
                {
                    // Runs on every exit from the pass, including the early returns and
                    // exceptions, so the busy mutex never stays open past a pass.
                    if (this.mMutexReserveBusy != null)
                    {
                        this.mMutexReserveBusy.Close();
                        this.mMutexReserveBusy = null;
                    }
                    // ntfFlg pairs this call with the start notice; a pass that returned before
                    // sending it sends no end notice.
                    if (ntfFlg && this.dlgHandlerRemoteReserveProcess != null)
                    {
                        strLog = TwAppLogFmt(sClss, sFn, string.Format("終了通知依頼"));
                        AppLog.OutLog(AppLog.LogLevel.Debug, strLog);
                        this.dlgHandlerRemoteReserveProcess.Invoke(false, isUserSetTime);
                    }
                }
                catch (Exception ex)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error,
                        GetType().FullName + ".GetTweetIntervalの例外処理内 " + ex.ToString());
                }
            }
            // Per-account errors never reach this return value.
            return AppConst.ErrCode.NoError;
        }

        #endregion
        #region スレッド動作可否チェック

        /// <summary>
        /// 条件をチェックし、スレッドを動作させるか判定する
        /// </summary>
        /// <param name="checkTimeNow">チェックすべき時間</param>
        /// <returns>true：開始　false：開始しない</returns>
        private bool CheckInterval(DateTime checkTimeNow,SettingInfo.ConfigData confData,ref bool isUserSetTime)
        {
            string sClss = GetType().FullName;
            string sFn = System.Reflection.MethodInfo.GetCurrentMethod().Name;
            string strLog = string.Empty;
            bool ok = false;
            isUserSetTime = false;
            // The first pass after StartTask always runs. Otherwise the pass runs when the whole
            // minutes between the last check and now reach mReserveCheckInterval, or, with wake
            // times enabled, when a wake time lies after the last check and at or before now; only
            // the wake-time case sets isUserSetTime.
            if (this.mLastCheckDate == DateTime.MinValue)
            {
                ok = true;
            }
            else
            {
                // Seconds are dropped from both times; e.g. last 10:05:40 and now 10:35:10 become
                // 10:05 and 10:35, so a 30-minute interval is reached although only 29 minutes 30
                // seconds really passed.
                DateTime last = new DateTime(this.mLastCheckDate.Year, this.mLastCheckDate.Month, this.mLastCheckDate.Day, this.mLastCheckDate.Hour, this.mLastCheckDate.Minute, 0);
                DateTime now = new DateTime(checkTimeNow.Year, checkTimeNow.Month, checkTimeNow.Day, checkTimeNow.Hour, checkTimeNow.Minute, 0);
                if ((now - last) >= this.mReserveCheckInterval)
                {
                    ok = true;
                }
                else
                {
                    // Without wake times enabled, an interval not yet reached ends the check here.
                    if (!confData.isWakeTimes)
                    {
                        return false;
                    }

                    int cnt;
                    DateTime tdt;
                    TimeSpan tt;
                    // Same day: e.g. last 09:50, wake time 10:00, now 10:02 gives 09:50 < 10:00 <=
                    // 10:02, so the pass runs. Only each wake time's time of day is used, and a
                    // wake time equal to the last check time does not match again.
                    if (this.mLastCheckDate.Date == checkTimeNow.Date)
                    {
                        for (cnt = 0; cnt < confData.wakeTime.Count; cnt++)
                        {
                            tdt=confData.wakeTime[cnt];
                            tt = tdt.TimeOfDay;
                            if ((this.mLastCheckDate.TimeOfDay < tt)
                                && (tt <= checkTimeNow.TimeOfDay))
                            {
                                strLog = TwAppLogFmt(sClss, sFn, string.Format(" JustTime(A)"));
                                AppLog.OutLog(AppLog.LogLevel.Info, strLog);
                                ok = true;
                                isUserSetTime = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        TimeSpan ht;
                        for (cnt = 0; cnt < confData.wakeTime.Count; cnt++)
                        {
                            ht = confData.wakeTime[cnt].TimeOfDay;

                            // Across midnight a wake time matches when it is after the last
                            // check's time of day or at or before now's; && binds tighter than ||,
                            // so the two clauses stand apart. E.g. last 23:50, now 00:05: wake
                            // 23:55 matches by the first clause, 00:03 by the second, 06:00 by
                            // neither.
                            if ((
                                    (this.mLastCheckDate.TimeOfDay < ht) && ht <= (new TimeSpan(24, 0, 0))
                                    ||
                                    ((new TimeSpan(0, 0, 0)) <= ht) && ht <= (checkTimeNow.TimeOfDay)
                                 ))
                            {
                                strLog = TwAppLogFmt(sClss, sFn, string.Format(" JustTime(B)"));
                                AppLog.OutLog(AppLog.LogLevel.Info, strLog);
                                ok = true;
                                isUserSetTime = true;
                                break;
                            }
                        }
                    }
                }
            }
            return ok;
        }
        /// <summary>
        /// Tries to take the token mutex without waiting, only while it is open and not yet held;
        /// called at the start of every pass.
        /// </summary>
        private void CheckToken()
        {
            string sClss = GetType().FullName;
            string sFn = System.Reflection.MethodInfo.GetCurrentMethod().Name;
            string strLog = string.Empty;

            if ((this.mMutexReserveToken != null) && !this.mGetReserveToken)
            {
                try
                {
                    // A timeout of 0 makes WaitOne return at once: true if this thread now owns
                    // the mutex, false if another holder has it.
                    this.mGetReserveToken = this.mMutexReserveToken.WaitOne(0, false);

                }
                catch (AbandonedMutexException ae)
                {
                    AppLog.OutLog(AppLog.LogLevel.Warning,
                        GetType().FullName + ".CheckToken:" + ae.Message);
                    // AbandonedMutexException means the previous owner ended without releasing the
                    // mutex; the wait still acquires it in that case, so the token is taken over.
                    this.mGetReserveToken = true;
                }
                catch (Exception e)
                {
                    // Any other failure leaves mGetReserveToken false, and the next pass tries
                    // again.
                    AppLog.OutLog(AppLog.LogLevel.Error,
                        GetType().FullName + ".CheckToken:" + e.Message);
                    AppLog.OutLog(AppLog.LogLevel.Debug, e.ToString());
                }

                if (!this.mGetReserveToken)
                {
                    strLog = TwAppLogFmt(sClss, sFn, string.Format("予約取得権を待機({0})", "Global\\TwitterAP_Reservation_Token"));
                    AppLog.OutLog(AppLog.LogLevel.Debug, strLog);
                }
                else
                {
                    strLog = TwAppLogFmt(sClss, sFn, string.Format("予約取得権を取得/引継({0})", "Global\\TwitterAP_Reservation_Token"));
                    AppLog.OutLog(AppLog.LogLevel.Info, strLog);
                }
            }
        }
        #endregion

        #region 終了処理

        /// <summary>
        /// When disposing, closes the busy and token mutexes and clears mGetReserveToken before the
        /// base class disposes; with disposing false only the base runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                //---実行権Mutexの解放
                if (this.mMutexReserveBusy != null)
                {
                    this.mMutexReserveBusy.Close();
                    this.mMutexReserveBusy = null;
                }
                if (this.mMutexReserveToken != null)
                {
                    this.mMutexReserveToken.Close();
                    this.mMutexReserveToken = null;
                    this.mGetReserveToken = false;
                }
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
