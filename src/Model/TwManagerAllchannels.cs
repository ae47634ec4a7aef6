/*
 * Polls the tweet search for all configured channels at once, splits the results back out per
 * channel, and separately counts matching tweets for a ranking list supplied by the caller.
 * StartTask builds one TwMngItemAllChannels per channel of the request while holding a lock on
 * mTaskItemList, sets the mSinceDt cutoff, and arms a timer on timerCallBack. GetTweetInterval
 * joins every channel's tags into one keyword and splits it into sub-queries. It searches each
 * sub-query, merges the posts newest first, and hands each post to every channel whose tags it
 * carries. GetRankChannelTweet locks the given list and runs GetRankChannelMain, which repeats
 * that search with the since state reset and only raises per-entry counts for posts that pass
 * SkipCheck. Both result loops read mSinceDt.Value, so StartTask or GetRankChannelTweet must set
 * it first, and both share mSinceIdList, which keeps one since ID per sub-query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.Model.json;
using static twitterAPforSV.AppConst;
using static twitterAPforSV.Model.TwCommon;

namespace twitterAPforSV.Model
{
    public class TwManagerAllchannels : TwManagerBase
    {
        /// <summary>
        /// Single shared instance, created lazily by GetInstance.
        /// </summary>
        private static TwManagerAllchannels mMyInstance;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static TwManagerAllchannels GetInstance()
        {
            if (mMyInstance == null)
            {
                mMyInstance = new TwManagerAllchannels();
            }
            return mMyInstance;
        }

        // 最終取得日差分
        protected readonly TimeSpan mRewindTime = AllChannelBackTime;
        /// <summary>
        /// Cutoff time: posts created before it are dropped when results are applied. It stays null
        /// until StartTask or GetRankChannelTweet sets it to now minus mRewindTime, and both result
        /// loops read its Value.
        /// </summary>
        protected DateTime? mSinceDt = null;

        public TwManagerAllchannels()
        {
            // Period that StartTask passes to the repeating timer.
            this.mCheckInterval = AllChannelCheckInterval;
        }

        // タスク開始処理
        //  Return：アプリケーションのエラーコード定義（ErrCode）
        public override ErrCode StartTask(int RequestId)
        {
            string CLASS_NAME = this.GetType().FullName;
            string METHOD_NAME = System.Reflection.MethodBase.GetCurrentMethod().Name;

            string outLog = TwAppLogFmt(CLASS_NAME, METHOD_NAME,
                                   string.Format(">>ReqId[{0}]", RequestId));
            AppLog.OutLog(AppLog.LogLevel.Info, outLog);

            try
            {
                // The lock keeps other users of mTaskItemList out while it is rebuilt. The inner
                // finally releases it even if building the items throws, and the outer catch turns
                // such an exception into Err0001.
                Monitor.Enter(this.mTaskItemList);
                try
                {
                    // A non-empty list only produces an error log: the method carries on and
                    // appends the new items after the entries still in the list.
                    if (this.mTaskItemList.Count() > 0)
                    {
                        outLog = TwAppLogFmt(CLASS_NAME, METHOD_NAME,
                                                      string.Format(" 前回要求が終了されていません"));
                        AppLog.OutLog(AppLog.LogLevel.Error, outLog);
                    }

                    // コンフィグファイルをリロードして使用するハッシュタグを最新に更新する
                    TwCommon.ReloadConfig();
                    hashTagCheckUtil.Refresh();

                    // パラメータに設定されるIDを保持
                    this.mAppSrchDataId = RequestId;

                    // 作業用チャンネルリスト構築
                    TwitterAPControlData apControlData = TwitterAPControlData.GetInstance();
                    // Builds one TwMngItemAllChannels per channel of the stored search request and
                    // passes the channel's index ii; a request with 3 channels yields items for
                    // indexes 0, 1 and 2.
                    AppData.SearchTweetData appSrchData = apControlData.GetSearchTweetData(RequestId);
                    for (int ii = 0; ii < appSrchData.channelData.Count; ii++)
                    {
                        AppData.ChannelData appChData = appSrchData.channelData[ii];
                        TwMngItemAllChannels twMngItem = new TwMngItemAllChannels(RequestId, appSrchData, ii, appChData);
                        this.mTaskItemList.Add(twMngItem);
                    }

                    // ログ用
                    foreach (TwMngItemAllChannels twMngItem in this.mTaskItemList)
                    {
                        outLog = TwCommon.TwAppLogFmt(CLASS_NAME, METHOD_NAME, RequestId, twMngItem.mAppChDataChNo,
                                        string.Format(":\tCh[{0}]\t[{1}]", twMngItem.mAppChData.broadcastingStation, twMngItem.mAppChData.defaultHashTag));
                        AppLog.OutLog(AppLog.LogLevel.Info, outLog);
                    }

                    // With the since IDs cleared, the first timer pass sees an empty list and
                    // falls back to the date window of now minus mRewindTime.
                    this.mSinceIdList.Clear();
                    this.mSinceDt = DateTime.Now - mRewindTime;
                    outLog = TwCommon.TwAppLogFmt(CLASS_NAME, METHOD_NAME, RequestId,
                                           string.Format("SinceFilter[{0}]", this.mSinceDt.Value.ToString("yyyy/MM/dd HH:mm:ss")));
                    AppLog.OutLog(AppLog.LogLevel.Info, outLog);

                    // The flags are reset before the timer is created, so the first callback,
                    // which can run at once because the due time is zero, sees them cleared; after
                    // that it repeats every mCheckInterval.
                    this.mSearchExitFlag = false;
                    this.mBusy = false;
                    this.mTimer = new System.Threading.Timer(timerCallBack);
                    this.mTimer.Change(new TimeSpan(0, 0, 0), this.mCheckInterval);
                }
                finally
                {
                    Monitor.Exit(this.mTaskItemList);
                }
            }
            catch (Exception ex)
            {
                // Any failure during setup is logged and reported as Err0001; by then the inner
                // finally has already released the lock.
                outLog = TwAppLogFmt(CLASS_NAME, METHOD_NAME, string.Format(" ReqId[{0}]{1}", RequestId, ex.MsgForLog()));
                AppLog.OutLog(AppLog.LogLevel.Error, outLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                return ErrCode.Err0001;
            }
            return ErrCode.NoError;
        }

        // （オーバーロード）TweetのSearch処理
        // Search（ツイート検索）API
        //  Return：アプリケーションのエラーコード定義（ErrCode）
        //  返却するテキストリストは、返信が古い順(within15sec)で格納する
        //  withinの指定なし：新しい順
        protected override ErrCode GetTweetInterval(ref TwNotifyParam ntfParam)
        {
            string CLASS_NAME = this.GetType().FullName;
            string METHOD_NAME = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string outLog = "";

            // ループ開始前に時間を取得しておく
            // sincedatetime に使用する
            DateTime tmNow = DateTime.Now;

            // コンフィグファイルをリロードして使用するハッシュタグを最新に更新する
            TwCommon.hashTagCheckUtil.Refresh();

            //　queryパラメータ設定のためのハッシュタグを作成
            //  OR条件（,区切り）
            //   複数指定の場合は()で囲む　(#aaa,#bbb)
            //  AND条件（半角空白区切り）
            //   キーワードを半角スペース結合
            //　パラメータ設定
            string keyword = JoinHashtag("", this.mTaskItemList, TwMngItemBase.SearchKeyworkMode.Interval);
            // With no tags in any channel, the parent is told through the notify callback with a
            // Warning code, no search is made, and the since state stays as it was.
            if (string.IsNullOrEmpty(keyword))
            {
                outLog = TwAppLogFmt(CLASS_NAME, METHOD_NAME,
                   string.Format("（全チャンネル）ハッシュタグ/キーワードが設定されてません"));
                AppLog.OutLog(AppLog.LogLevel.Warning, outLog);

                ntfParam.ErrCode = ErrCode.Warning;
                ntfParam.ErrDetail = string.Format("[{0}:{1}]{2}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(),
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    "（全チャンネル）ハッシュタグ/キーワードが設定されてません");

                if (this.mNotifyChangeFunction != null)
                {
                    CallNotifyChangeFunction(ntfParam);
                }
                return ntfParam.ErrCode;
            }

            // クエリを分割する
            List<string> divideList = TwApiWrapper.DivideQuery(keyword);
            // DivideQuery may return several sub-queries; each one is searched separately and owns
            // the slot with the same index in mSinceIdList. From here keyword holds only the
            // current sub-query.
            keyword = divideList[0];

            // Query分割時の1モジュールのページ数最大値
            int module1PageMax = TwCommon.SearchApiPageMax_AllChannel;
            // A different page budget applies while TwManagerTimeLine reports a recording task,
            // and whichever applies is shared out among the sub-queries. With a budget of 10 and 3
            // sub-queries each gets 10 / 3 = 3 pages; with a budget of 2 and 3 sub-queries the
            // result 0 is raised to 1.
            if (TwManagerTimeLine.IsExistRecordTask() == true)
            {
                module1PageMax = TwCommon.SearchApiPageMax_AllChannelWithRec;
            }
            module1PageMax = module1PageMax / divideList.Count;
            if (module1PageMax <= 0)
            {
                module1PageMax = 1;
            }

            // 前回取得時の最終日设定
            DateTime? sinceDate = null;
            // A date limit is used only when no since IDs are kept, that is, on the first pass
            // after StartTask or after the list was cleared. This is decided before the size check
            // below, so a pass whose check clears the list searches with neither a since ID nor a
            // since date.
            if (this.mSinceIdList.Count() == 0)
            {
                sinceDate = tmNow - mRewindTime;
            }

            // 前回取得時のリストの個数をチェック
            // ※クエリのハッシュタグが変更された場合、以前のリストのデータが不要になる
            if (mSinceIdList.Count() != divideList.Count())
            {
                // ここでのクリアは次回取得で-24hの取得になることが問題。Dropoutと似たような動作になる。
                this.mSinceIdList.Clear();
            }

            // クエリ
            ulong? sinceId;
            TweetSearchResult appSearchResult;

            // 前回取得時のリストの個数分確保
            // ※クエリが独立したとしても前回のIDで取得したい想定
            List<ulong?> SinceIdList = new List<ulong?>();
            // One slot per sub-query, filled with the since ID each search returns. It replaces
            // mSinceIdList only after every search succeeds, so an error return keeps the old IDs
            // for the next pass.
            for (int ii = 0; ii < divideList.Count(); ii++)
            {
                SinceIdList.Add(null);
            }
            sinceId = null;
            // A kept list always has one entry per sub-query because of the size check above, so
            // every index read later exists.
            if (this.mSinceIdList.Count() > 0)
            {
                // 先頭要素のIDを使用
                sinceId = this.mSinceIdList[0];
            }

            SettingInfo.AccountData? LastLoginAccountData = CommonProc.GetAccountDataLastLogin();

            // Without a logged-in account the pass ends with ErrAuth before any search, and the
            // notify callback is not called.
            if (LastLoginAccountData is null)
            {
                return ErrCode.ErrAuth;
            }

            string accessToken = LastLoginAccountData.Value.token;
            string accessTokenSecret = LastLoginAccountData.Value.tokenSecret;
            string consumerKey = TwCommon.GetConsumerKey();
            string consumerKeySecret = TwCommon.GetConsumerSecret();

            // ■1つ目のクエリ
            {
                // APIを呼び出し
                //  ツイートの取得
                ulong? SinceIdWk;
                // On an error the parent is notified with ntfParam, which went to the wrapper by
                // ref, and the pass stops without touching the channel lists.
                ErrCode ret = this.twApiWrapper.TwApSearchAll(keyword, sinceId, null, sinceDate, null, consumerKey, consumerKeySecret, accessToken, accessTokenSecret,
                                                                out SinceIdWk, out appSearchResult, ref ntfParam, module1PageMax,
                                                                SearchApiPageMaxMaxId_AllChannel);
                if (ret != ErrCode.NoError)
                {
                    CallNotifyChangeFunction(ntfParam);
                    return ret;
                }

                // ツイート取得IDの更新
                SinceIdList[0] = SinceIdWk;
            }

            // ■2つ目以降のクエリ
            for (int ii = 1; ii < divideList.Count(); ii++)
            {
                // When no IDs were kept, sinceId stays null for every later sub-query; when they
                // were kept, each sub-query uses its own stored ID.
                if (this.mSinceIdList.Count() > ii)
                {
                    // 前回のIDで再取得
                    sinceId = this.mSinceIdList[ii];
                }

                keyword = divideList[ii];
                ulong? wkSinceId = 0;
                TweetSearchResult wkTweetSearchResult;

                // APIを呼び出し
                //  ツイートの取得
                ErrCode ret = this.twApiWrapper.TwApSearchAll(keyword, sinceId, null, sinceDate, null, consumerKey, consumerKeySecret, accessToken, accessTokenSecret,
                                                                out wkSinceId, out wkTweetSearchResult, ref ntfParam, module1PageMax,
                                                                SearchApiPageMaxMaxId_AllChannel);
                if (ret != ErrCode.NoError)
                {
                    // ツイート取得を終了して親へ通知
                    CallNotifyChangeFunction(ntfParam);
                    return ret;
                }

                // ツイート統合
                if (appSearchResult == null) { appSearchResult = wkTweetSearchResult; }
                else if (wkTweetSearchResult != null && wkTweetSearchResult.statuses != null)
                {
                    // Posts from later sub-queries are appended to the first result; if the first
                    // result came back null, the first later result takes its place.
                    appSearchResult.statuses.AddRange(wkTweetSearchResult.statuses);
                }

                // ツイート取得IDの更新
                SinceIdList[ii] = wkSinceId;
            }

            // マージしたものから最新から順に並び替え
            if (divideList.Count() > 1)
            {
                // The comparer returns 1 when item2 has the larger id, so larger ids come first:
                // for ids 5 and 9, 9 sorts ahead of 5. A null id on either side returns 0, so it
                // counts as equal to anything. With a single sub-query there is no sort, and the
                // order is the one the wrapper returned.
                appSearchResult.statuses.Sort((item1, item2) =>
                {
                    int ret = 0;
                    if (item2.id > item1.id && item2.id != null && item1.id != null)
                    {
                        ret = 1;
                    }
                    else if (item2.id < item1.id && item2.id != null && item1.id != null)
                    {
                        ret = -1;
                    }

                    return ret;
                }
                );
            }

            // マージ後は更新する
            this.mSinceIdList = SinceIdList;

            // 処理開始前の時間で計算する
            //  取得間隔20秒(60秒)に対して24時間分の時間で計算する
            sinceDate = null;

            // 保持ツイートのクリア
            for (int ii = 0; ii < this.mTaskItemList.Count(); ii++)
            {
                // ClearTweetInnerList runs on every channel before any post is handed out, and
                // MergeTweetToAppList runs on every channel only after all posts are handed out.
                TwMngItemBase twItemBase = mTaskItemList[ii];
                twItemBase.ClearTweetInnerList();
            }

            // countTotal counts the posts that pass the date and checker steps, whether or not
            // they match a channel. After 200 such posts, later ones are still added to channel
            // lists but no longer raise the climax counts.
            int countTotal = 0;
            for (int ii = 0; ii < this.mTaskItemList.Count(); ii++)
            {
                // mTweetCountForClimax restarts at zero for this pass.
                this.mTaskItemList[ii].mTweetCountForClimax = 0;
            }

            // Search（ツイート検索）結果設定
            if (appSearchResult != null && appSearchResult.statuses != null)
            {
                foreach (TweetUserTimeLine appUserTimeline in appSearchResult.statuses)
                {
                    // 受信可済みのツイートはSkip
                    DateTime dt = CreateAtToDateTime(appUserTimeline.created_at);
                    // Compare is positive when mSinceDt is later than the post: with a cutoff of
                    // 10:00, a post from 09:59 is skipped.
                    if (DateTime.Compare(mSinceDt.Value, dt) > 0)
                    {
                        continue;
                    }

                    // フィルター用
                    Regex tagchecker = CreateChannelTagChecker(appUserTimeline);
                    // A null checker drops the post before the channel loop, so it is not assigned
                    // to any channel and not counted in countTotal.
                    if (tagchecker == null)
                    {
                        continue;
                    }

                    // 各チャンネル
                    string tags = string.Empty;
                    // A post goes to every channel whose main or present tag it carries, so one
                    // post can land in several channels' lists. Unlike the rank path, no SkipCheck
                    // is applied here, and the checker comes from the post itself, not from its
                    // retweeted original.
                    for (int ii = 0; ii < this.mTaskItemList.Count(); ii++)
                    {
                        TwMngItemBase twMngItem = this.mTaskItemList[ii];

                        // フィルターを適用（メインタグ＋プレゼントタグ）
                        // フィルター内部で大文字小文字無視している
                        string hasTags = string.Format("{0} {1}", twMngItem.mAppChData.defaultHashTag, twMngItem.mAppChData.hashTag2.presentTag);
                        tags = FormatChannelTagString(hasTags);
                        if (CheckChannnelTag(tagchecker, tags) == true)
                        {
                            // 一致したらカウント、メインタグ/プレゼント別でカウントを分ける
                            UInt64 retInner = ((TwMngItemAllChannels)twMngItem).AddTweetInnerList(appUserTimeline as ResultItem);
                            // A return above zero from AddTweetInnerList counts as accepted. The
                            // main-tag check then picks the counter, so a post that matched only
                            // through the present tag raises mTweetCountForClimax2.
                            if (retInner > 0 && countTotal < 200)
                            {
                                if (CheckChannnelTag(tagchecker, FormatChannelTagString(twMngItem.mAppChData.defaultHashTag)))
                                {
                                    twMngItem.mTweetCountForClimax += 1;
                                }
                                else
                                {
                                    twMngItem.mTweetCountForClimax2 += 1;
                                }
                                AppLog.OutLog(AppLog.LogLevel.Debug, "フィルタ問題無しカウント Total:" + countTotal.ToString());
                            }
                            else
                            {
                                AppLog.OutLog(AppLog.LogLevel.Debug, "フィルタ適用で除外された Total:" + countTotal.ToString());
                            }
                        }
                    }
                    countTotal++;
                }
            }

            // ツイートを該当チャンネルのキャッシュへ登録
            foreach (TwMngItemAllChannels ch in this.mTaskItemList)
            {
                // Each channel's collected posts go on to its application list; the parent is
                // notified only after every channel has been merged.
                ch.MergeTweetToAppList();
            }

            // ツイート取得を終了して親へ通知
            CallNotifyChangeFunction(ntfParam);

            return ErrCode.NoError;
        }

        // 順位取得用のツイート取得
        // Search（ツイート検索）API
        //  Return：アプリケーションのエラーコード定義（ErrCode）
        public ErrCode GetRankChannelTweet(List<AppData.ChannelDataForClimax> channelList, ref int totalReceiveTweetCnt)
        {
            string CLASS_NAME = this.GetType().FullName;
            string METHOD_NAME = System.Reflection.MethodBase.GetCurrentMethod().Name;

            string outLog = TwAppLogFmt(CLASS_NAME, METHOD_NAME, "");
            AppLog.OutLog(AppLog.LogLevel.Info, outLog);

            ErrCode appErr = ErrCode.NoError;

            // totalReceiveTweetCnt is zeroed here, so the caller gets the count for this call
            // alone.
            try
            {
                // 取得したツイート件数初期化
                totalReceiveTweetCnt = 0;

                // 検索用制御パラメータ初期化
                mSinceIdList.Clear();
                // Clearing mSinceIdList makes GetRankChannelMain search the full window that
                // starts at now minus mRewindTime. The list and mSinceDt are shared with
                // GetTweetInterval, so its next pass also restarts from this rewind window.
                this.mSinceDt = DateTime.Now - mRewindTime;
                outLog = TwCommon.TwAppLogFmt(CLASS_NAME, METHOD_NAME, 0,
                                       string.Format("SinceFilter[{0}]", this.mSinceDt.Value.ToString("yyyy/MM/dd HH:mm:ss")));
                AppLog.OutLog(AppLog.LogLevel.Info, outLog);

                // 新しい盛り上がりチャンネルリストでクリアする
                Monitor.Enter(channelList);
                // channelList stays locked while the search runs and its counts are rewritten. The
                // finally releases the lock even when GetRankChannelMain throws, and that
                // exception becomes Err0001.
                AppLog.OutLog(AppLog.LogLevel.Info, "[Search API]盛り上がりチャンネルリスト Moniter.Enter▼");

                // コンフィグファイルをリロードして使用するハッシュタグを最新に更新する
                TwCommon.ReloadConfig();

                try
                {
                    appErr = GetRankChannelMain(channelList, ref totalReceiveTweetCnt);
                }
                catch (Exception ex1)
                {
                    appErr = ErrCode.Err0001;
                    AppLog.OutLog(AppLog.LogLevel.Error, "GetRankChannelMain [例外] " + ex1.ToString());
                }
                finally
                {
                    AppLog.OutLog(AppLog.LogLevel.Info, "[Search API]盛り上がりチャンネルリスト Moniter.Exit▲");
                    Monitor.Exit(channelList);
                }
            }
            catch (Exception ex2)
            {
                // Any other exception raised in this method is logged and returned as Err0001.
                AppLog.OutLog(AppLog.LogLevel.Error, "GetRankChannelTweet : " + ex2.ToString());
                appErr = ErrCode.Err0001;
            }

            return appErr;
        }

        // 順位取得用のツイート取得本体
        // Search（ツイート検索）API
        //  Return：アプリケーションのエラーコード定義（ErrCode）
        //  返却するテキストリストは、返信が古い順(within15sec)で格納する
        //  withinの指定なし：新しい順
        protected ErrCode GetRankChannelMain(List<AppData.ChannelDataForClimax> channelList, ref int totalReceiveTweetCnt)
        {
            string CLASS_NAME = this.GetType().FullName;
            string METHOD_NAME = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string outLog = "";

            // ループ開始前に時間を取得しておく
            // sincedatetime に使用する
            DateTime tmNow = DateTime.Now;

            ErrCode appErr = ErrCode.NoError;

            // コンフィグファイルをリロードして使用するハッシュタグを最新に更新する
            TwCommon.hashTagCheckUtil.Refresh();

            // queryパラメータ設定のためのハッシュタグを作成
            //  OR条件（,区切り）
            //   複数指定の場合は()で囲む　(#aaa,#bbb)
            //  AND条件（半角空白区切り）
            //   キーワードを半角スペース結合
            // パラメータ設定
            string keyword = string.Empty;

            // フィルター用
            List<TwMngItemBase> itemList = new List<TwMngItemBase>();
            // Each entry is wrapped in a bare TwMngItemBase that holds only its main and second
            // tag, so that JoinHashtag can build the keyword from them in Interval mode.
            foreach (AppData.ChannelDataForClimax chDataClimax in channelList)
            {
                var item = new TwMngItemBase();
                item.mAppChData = new AppData.ChannelData();

                item.mAppChData.defaultHashTag = chDataClimax.hashTag;
                item.mAppChData.hashTag2.presentTag = chDataClimax.hashTag2;

                itemList.Add(item);
            }
            keyword = JoinHashtag("", itemList, TwMngItemBase.SearchKeyworkMode.Interval);

            // No tags returns Warning without notifying anyone, and the counts in channelList keep
            // their previous values.
            if (string.IsNullOrEmpty(keyword)) 
            {
                outLog = TwAppLogFmt(CLASS_NAME, METHOD_NAME,
                    string.Format("（全チャンネル:順位取得）ハッシュタグ/キーワードが設定されてません"));
                AppLog.OutLog(AppLog.LogLevel.Warning, outLog);

                return ErrCode.Warning;
            }

            // クエリを分割する
            List<string> divideList = TwApiWrapper.DivideQuery(keyword);
            keyword = divideList[0];

            // Query分割時の1モジュールのページ数最大値
            int module1PageMax = TwCommon.SearchApiPageMax_AllChannel;
            // The page budget is split the same way as in GetTweetInterval.
            if (TwManagerTimeLine.IsExistRecordTask() == true)
            {
                module1PageMax = TwCommon.SearchApiPageMax_AllChannelWithRec;
            }
            module1PageMax = module1PageMax / divideList.Count;
            if (module1PageMax <= 0)
            {
                module1PageMax = 1;
            }

            // sinceid, maxid はこの時点でNULL
            ulong? sinceId = null;
            ulong? maxId = null;

            // 前回取得時の最終日设定
            DateTime? sinceDate = null;
            // When called through GetRankChannelTweet the list is always empty here, so sinceDate
            // is now minus mRewindTime and sinceId stays null for every sub-query.
            if (this.mSinceIdList.Count() == 0)
            {
                sinceDate = tmNow - mRewindTime;
            }

            // 前回取得時のリストの個数をチェック
            // ※クエリのハッシュタグが変更された場合、以前のリストのデータが不要になる
            if (mSinceIdList.Count() != divideList.Count())
            {
                // ここでのクリアは次回取得で-24hの取得になることが問題。Dropoutと似たような動作になる。
                this.mSinceIdList.Clear();
            }

            // クエリ
            TweetSearchResult appSearchResult;

            // 前回取得時のリストの個数分確保
            // ※クエリが独立したとしても前回のIDで取得したい想定
            List<ulong?> SinceIdList = new List<ulong?>();
            for (int ii = 0; ii < divideList.Count(); ii++)
            {
                SinceIdList.Add(null);
            }

            sinceId = null;
            if (this.mSinceIdList.Count() > 0)
            {
                // 先頭要素のIDを使用
                sinceId = this.mSinceIdList[0];
            }

            SettingInfo.AccountData? LastLoginAccountData = CommonProc.GetAccountDataLastLogin();

            if (LastLoginAccountData is null)
            {
                // A missing account returns Err1304 here, where the interval path returns ErrAuth.
                return ErrCode.Err1304;
            }

            string accessToken = LastLoginAccountData.Value.token;
            string accessTokenSecret = LastLoginAccountData.Value.tokenSecret;
            string consumerKey = TwCommon.GetConsumerKey();
            string consumerKeySecret = TwCommon.GetConsumerSecret();
            // A local ntfParam fills the wrapper's ref parameter. It is never passed to a notify
            // callback, so errors reach the caller only through the returned code.
            TwNotifyParam ntfParam = new TwNotifyParam();

            // ■1つ目のクエリ
            {
                // APIを呼び出し
                ulong? wkSinceId;

                //  ツイートの取得
                ErrCode ret = this.twApiWrapper.TwApSearchAll(keyword, sinceId, null, sinceDate, maxId, consumerKey, consumerKeySecret, accessToken, accessTokenSecret,
                                                                out wkSinceId, out appSearchResult, ref ntfParam, module1PageMax,
                                                                SearchApiPageMaxMaxId_AllChannel);
                if (ret != ErrCode.NoError)
                {
                    return ret;
                }

                // ツイート取得IDの更新
                SinceIdList[0] = wkSinceId;
            }

            // ■2つ目以降のクエリ
            for (int ii = 1; ii < divideList.Count(); ii++)
            {
                if (this.mSinceIdList.Count() > ii)
                {
                    // 前回のIDで再取得
                    sinceId = this.mSinceIdList[ii];
                }

                keyword = divideList[ii];
                ulong? wkSinceId = 0;
                TweetSearchResult wkTweetSearchResult;

                // APIを呼び出し
                //  ツイートの取得
                ErrCode ret = this.twApiWrapper.TwApSearchAll(keyword, sinceId, null, sinceDate, maxId, consumerKey, consumerKeySecret, accessToken, accessTokenSecret,
                                                                out wkSinceId, out wkTweetSearchResult, ref ntfParam, module1PageMax,
                                                                SearchApiPageMaxMaxId_AllChannel);
                if (ret != ErrCode.NoError)
                {
                    return ret;
                }

                // ツイート統合
                if (appSearchResult == null) { appSearchResult = wkTweetSearchResult; }
                else if (wkTweetSearchResult != null && wkTweetSearchResult.statuses != null)
                {
                    appSearchResult.statuses.AddRange(wkTweetSearchResult.statuses);
                }

                // ツイート取得IDの更新
                SinceIdList[ii] = wkSinceId;
            }

            // マージしたものから最新から順に並び替え
            if (divideList.Count() > 1)
            {
                // Same newest-first ordering by id as in GetTweetInterval.
                appSearchResult.statuses.Sort((item1, item2) =>
                                        {
                                            int ret = 0;
                                            if (item2.id > item1.id && item2.id != null && item1.id != null)
                                            {
                                                ret = 1;
                                            }
                                            else if (item2.id < item1.id && item2.id != null && item1.id != null)
                                            {
                                                ret = -1;
                                            }
                                            return ret;
                                        }
                                        );
            }

            // 処理開始前の時間で計算しない
            //  取得件数のみで取得範囲を決定する
            sinceDate = null;

            // 取得ツイート件数クリア
            foreach (AppData.ChannelDataForClimax chDataClimax in channelList)
            {
                // Counts are zeroed only after all searches succeed, so an earlier error return
                // leaves the previous counts in place.
                chDataClimax.tweetCount = 0;
            }

            if (appSearchResult != null && appSearchResult.statuses != null && appSearchResult.statuses.Count > 0)
            {
                outLog = string.Format("【全チャンネル:順位取得】(フィルタ前) total:{0}, newDate:{1}, oldDate:{2}", appSearchResult.statuses.Count, TwCommon.CreateAtToDateTime(appSearchResult.statuses.First().created_at), TwCommon.CreateAtToDateTime(appSearchResult.statuses.Last().created_at));
                AppLog.OutLog(AppLog.LogLevel.Info, outLog);
            }

            string firstTweet = string.Empty;
            string lastTweet = string.Empty;
            string targetTweetList = string.Empty;

            // Search（ツイート検索）結果設定
            if (appSearchResult != null && appSearchResult.statuses != null)
            {
                foreach (TweetUserTimeLine appUserTimeline in appSearchResult.statuses)
                {
                    // 受信可済みのツイートはSkip
                    DateTime dt = CreateAtToDateTime(appUserTimeline.created_at);
                    if (DateTime.Compare(mSinceDt.Value, dt) > 0)
                    {
                        continue;
                    }

                    // The first post past the date filter is logged at once. lastTweet is
                    // overwritten for each such post and logged after the loop, so together the
                    // two lines show the range that passed.
                    if (string.IsNullOrEmpty(firstTweet))
                    {
                        firstTweet = string.Format("▼(フィルタ後) first tweet [ID:{0}, Date:{1}, Text:{2}]", appUserTimeline.id_str, dt, appUserTimeline.text);
                        AppLog.OutLog(AppLog.LogLevel.Info, firstTweet);
                    }
                    lastTweet = string.Format("▲(フィルタ後) last tweet  [ID:{0}, Date:{1}, Text:{2}]", appUserTimeline.id_str, dt, appUserTimeline.text);

                    // ツイートごとにカウント(チャンネル）
                    int cntChannel = 0;
                    string strChTags = string.Empty;

                    // フィルター用・スキップチェック用
                    bool skip = SkipCheck(appUserTimeline, true);
                    // SkipCheck runs with chkJpn true, so the Japanese-only setting applies here.
                    // For a retweet the checker is built from the retweeted original, the same
                    // post whose text and user SkipCheck reads.
                    TweetUserTimeLine check = appUserTimeline.retweeted_status == null ? appUserTimeline : appUserTimeline.retweeted_status;
                    Regex tagchecker = CreateChannelTagChecker(check);
                    if (tagchecker != null && skip == false)
                    {
                        string tags = string.Empty;
                        // Every entry whose tags match is counted, so one post can raise several
                        // entries: a post carrying a tag shared by entries A and B gives
                        // cntChannel 2, and both entries' tags end up in strChTags.
                        foreach (AppData.ChannelDataForClimax chDataClimax in channelList)
                        {
                            // フィルターを適用（メインタグ＋プレゼントタグ）
                            // フィルター内部で大文字小文字無視している
                            string hasTags = string.Format("{0} {1} ",
                                string.IsNullOrEmpty(chDataClimax.hashTag) ? "" : chDataClimax.hashTag,
                                string.IsNullOrEmpty(chDataClimax.hashTag2) ? "" : chDataClimax.hashTag2);
                            tags = FormatChannelTagString(hasTags);
                            if (CheckChannnelTag(tagchecker, tags) == true)
                            {
                                // 一致したらカウント
                                chDataClimax.tweetCount++;
                                cntChannel++;
                                strChTags += hasTags;
                            }
                        }

                        // totalReceiveTweetCnt counts every post that passed the filters,
                        // including one that matched no entry, so it is not the sum of the
                        // entries' tweetCount. Each log line reads like [001] (CH[CNT=02/TAG=...])
                        // : text, with the number padded to three digits and the count to two.
                        totalReceiveTweetCnt++;

                        // リツイートなら先(retweeted_status)のテキストを使う）
                        targetTweetList += string.Format("\r\n    [{0:D3}] (CH[CNT={1:D2}/TAG={2}]) : {3}",
                            totalReceiveTweetCnt, cntChannel, strChTags.Trim(), appUserTimeline.retweeted_status == null ? appUserTimeline.text : appUserTimeline.retweeted_status.text);
                    }
                }
            }

            // The whole list goes out as a single log line after the loop, followed by the last
            // post that passed the date filter.
            AppLog.OutLog(AppLog.LogLevel.Info, string.Format("[RANK:AllSearch] 盛り上がり対象ツイート一覧(TweetCnt={0}) * 複数のチャンネルで同じハッシュタグを使用している場合、TAGが重複します。{1}", totalReceiveTweetCnt, targetTweetList));
            AppLog.OutLog(AppLog.LogLevel.Info, lastTweet);

            return ErrCode.NoError;
        }

        /// <summary>
        /// Returns true when a post must be ignored. Any exception while reading it, such as a
        /// missing user, also means skip.
        /// </summary>
        private bool SkipCheck(TweetUserTimeLine decRes, bool chkJpn = false)
        {
            // リツイートの場合は retweeted_status 側の内容で判定する
            try
            {
                // 不要なツイートの除外処理(日本語以外は除外)
                string text = decRes.retweeted_status == null ? decRes.text : decRes.retweeted_status.text;
                string lang = decRes.retweeted_status == null ? decRes.user.lang : decRes.retweeted_status.user.lang;
                // Non-Japanese posts, and posts without a language, are dropped only when the
                // config asks for Japanese only and the caller passed chkJpn.
                if (!"ja".Equals(lang))
                {
                    // With chkJpn false, or without the Japanese-only setting, a non-Japanese post
                    // only gets a debug line and goes on to the user and word checks.
                    bool japanOnly = hashTagCheckUtil.isJapanOnly();
                    if (japanOnly == true)
                    {
                        if (chkJpn)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Debug, $"[AllSearch]日本語以外のツイートSkip(lang={lang}) : {text}");
                            return true;
                        }
                    }

                    AppLog.OutLog(AppLog.LogLevel.Debug, $"[AllSearch]日本語フィルタ({(japanOnly ? "日本語のみ" : "フィルタ指定無し")},{(chkJpn ? "有効" : "無効")}) Not Skip:{text}");
                }

                // 除外対象ユーザーの場合にskip
                string screen = decRes.retweeted_status == null ? decRes.user.screen_name : decRes.retweeted_status.user.screen_name;
                // The screen name comes from the retweeted original, so a retweet of an excluded
                // user's post is skipped even when the retweeter is not excluded.
                if (hashTagCheckUtil.isNGUser(screen))
                {
                    AppLog.OutLog(AppLog.LogLevel.Debug, "[AllSearch]除外ユーザーSkip：" + screen);
                    return true;
                }

                // 除外対象ワードの場合にskip
                if (hashTagCheckUtil.isNGWord(text))
                {
                    AppLog.OutLog(AppLog.LogLevel.Debug, "[AllSearch]除外ワードSkip：" + text);
                    return true;
                }
            }
            catch (Exception)
            {
                return true;
            }
            return false;
        }
    }
}
