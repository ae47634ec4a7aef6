/*
 * Loads recorded tweet-search results from per-search files on disk into an in-memory list, then
 * hands that list to the shared application data for display. SetInitParam derives the record
 * directory, the named mutex and the file index from the search settings, in that order.
 * LoadInnerList takes the mutex and picks the future or past loader from mSearchDirection. Each
 * loader walks the indexed files from the search id outward and stops once mMaxCount tweets are
 * held. MergeTweetToAppList then replaces the channel's tweets in TwitterAPControlData with that
 * list. TwNotifyParam carries the error code, exception and detail reported through mLastNtfParam.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Threading;

using System.Security.Authentication;
using System.IO;

using System.Security.Cryptography;
using System.Web;

using System.Reflection;
using System.Data.SqlTypes;

using twitterAPforSV;
using twitterAPforSV.Model;
using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.Model.json;
using twitterAPforSV.Model.TweetList;


namespace twitterAPforSV.Model
{
    /// <summary>
    /// Error state for one search entry; AppSrchDataId ties it to a search, and a null id leaves it
    /// unbound.
    /// </summary>
    public class TwNotifyParam
    {
        public AppConst.ErrCode ErrCode;
        public Exception Exception;
        public string ErrDetail = string.Empty;public int? AppSrchDataId = null;

        public TwNotifyParam(int? id)
        {
            AppSrchDataId = id;
        }
        public TwNotifyParam()
        {
        }

        /// <summary>
        /// Builds a new instance field by field; the Exception reference is shared, not cloned, and
        /// a null or empty ErrDetail comes out as string.Empty.
        /// </summary>
        public static TwNotifyParam MyCopy(TwNotifyParam ntfParam)
        {
            TwNotifyParam rtnParam = new TwNotifyParam();
            rtnParam.ErrCode = ntfParam.ErrCode;
            if (!string.IsNullOrEmpty(ntfParam.ErrDetail))
            {
                rtnParam.ErrDetail = String.Copy(ntfParam.ErrDetail);
            }
            if (ntfParam.Exception != null)
            {
                rtnParam.Exception = ntfParam.Exception;
            }
            rtnParam.AppSrchDataId = ntfParam.AppSrchDataId;
            return rtnParam;
        }

        /// <summary>
        /// Exception and ErrCode are always overwritten, so passing no exception clears an earlier
        /// one, while a null descript keeps the previous ErrDetail.
        /// </summary>
        public void SetErr(AppConst.ErrCode ercd, Exception ex = null, string descript = null)
        {
            if (descript != null)
            {
                ErrDetail = descript;
            }
            Exception = ex;
            ErrCode = ercd;
        }
    }

    /// <summary>
    /// Scene-search manager that reads recorded result files instead of calling the network,
    /// keeping loaded tweets in the base class's mInnerTweetList keyed by tweet key.
    /// </summary>
    public class TwMngItemRecTweetSearch : TwMngItemBase
    {
        public enum SerchDirection
        {
            PAST   // 過去
            ,FUTURE // 未来
        };

        /// <summary>
        /// Index of result files in mRecordDirPathName; rebuilt only by SetInitParam, so it must be
        /// re-created when the record directory changes.
        /// </summary>
        TweetFileInfoList mFileInfoList;
        /// <summary>
        /// Setting this also sets the mutex name, so every instance pointing at the same directory
        /// gets the same name and shares one lock; an empty or null value clears both.
        /// </summary>
        public string SaveDirRecord
        {
            get { return mSaveDirRecord; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    mSaveDirRecord = string.Empty;
                    mAccCtrlRecPlayingMutexName = string.Empty;
                }
                else
                {
                    mSaveDirRecord = value;
                    mAccCtrlRecPlayingMutexName = string.Format("TwAP_ACC_LV_{0}", TwCommon.MakePathKeyName(mSaveDirRecord));
                }
            }
        }


        public string AccCtrlRecPlayingMutexName
        {
            get { return mAccCtrlRecPlayingMutexName; }
        }

        /// <summary>
        /// Boundary id for loading: future loads keep ids strictly greater, past loads keep ids
        /// strictly smaller.
        /// </summary>
        public ulong mSearchTweetID;
        /// <summary>
        /// Held while the file list is reloaded and read so other holders of the same name do not
        /// see a half-written directory.
        /// </summary>
        protected System.Threading.Mutex mAccCtrlMutex;

        // ツイート保持クラス　ツイートギャザー　内部リスト追加
        protected TweetDictionary<ulong, TweetDataEx> mInnerTweetListAddKey = new TweetDictionary<ulong, TweetDataEx>();
        /// <summary>
        /// Cap on tweets held in mInnerTweetList; when null, every comparison "mMaxCount &lt;=
        /// count" is false, so loading is unlimited.
        /// </summary>
        public int? mMaxCount = null;
        public ulong? mSinceId = null;
        public TwMngItemRecTweetSearch.SerchDirection mSearchDirection = SerchDirection.FUTURE;

        public string mRecordDirPathName = string.Empty;
        protected string mSaveDirRecord = string.Empty;
        protected string mAccCtrlRecPlayingMutexName = string.Empty;

        /// <summary>
        /// The base constructor runs first, so the search settings read by SetInitParam must
        /// already be in place there.
        /// </summary>
        public TwMngItemRecTweetSearch(int id, AppData.SearchTweetData appSrchData)
            : base(id, appSrchData)
        {
            SetInitParam(appSrchData);
        }

        /// <summary>
        /// Resets the since-id, then reads the search settings from mAppSrchData rather than from
        /// the parameter.
        /// </summary>
        public void SetInitParam(AppData.SearchTweetData appSrchData)
        {
            mSinceId = null;

            // Must come first: the next three lines all depend on the mRecordDirPathName it sets.
            SetSearchParam();
            SaveDirRecord = mRecordDirPathName;
            mFileInfoList = new TweetFileInfoList(mRecordDirPathName);
            // The mutex is looked up by the name derived one line above, so the record directory
            // and the lock always agree.
            mAccCtrlMutex = TwCommon.GetGlobalMutex(AccCtrlRecPlayingMutexName, false);
        }

        // 検索条件設定
        public void SetSearchParam()
        {
            // Builds a fixed result folder under the CommonProc.CmnAppData() directory and copies
            // id, count and direction from mAppSrchData; on an exception it only logs, leaving any
            // fields not yet set at their old values.
            try
            {
                // 保存場所の設定
                String strAppdataPath = CommonProc.CmnAppData();
                String configPath = strAppdataPath + "\\" + "CALTETIX\\TwitterAPforSV";
                String recordtDirPath = configPath + "\\" + "RecTweetSearchResult";
                // Scene searches all share the "one" subfolder, whereas expanding searches get one
                // folder per recording.
                if (!mAppSrchData.tweetExpanding)
                {   // シーン検索
                    mRecordDirPathName = System.IO.Path.Combine(recordtDirPath, "one");
                }
                else
                {   // 回遊検索
                    // Example: svdFilePath "D:\rec\show01.svd" gives
                    // ...\RecTweetSearchResult\program\show01.
                    mRecordDirPathName = System.IO.Path.Combine(recordtDirPath, System.IO.Path.Combine("program", System.IO.Path.GetFileNameWithoutExtension(mAppSrchData.svdFilePath)));
                }
                mSearchTweetID = mAppSrchData.searchId;
                // readTweetCnt is cast to int, so this limit is never null once this line runs.
                mMaxCount = (int)mAppSrchData.readTweetCnt;

                if (mAppSrchData.PlaySearchTweetIDPast())
                {
                    mSearchDirection = SerchDirection.PAST; // 過去
                }
                // Checked after PAST, so if both flags are set FUTURE wins; if neither is set the
                // previous direction is kept.
                if (mAppSrchData.PlaySearchTweetIDFuture())
                {
                    mSearchDirection = SerchDirection.FUTURE; // 未来
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + "."
                    + System.Reflection.MethodBase.GetCurrentMethod().Name + " " + ex.ToString());
            }
        }



        /// <summary>
        /// Each flag clears one list independently: inner goes through the base class, innerAd
        /// clears the add-key list and innerAll clears mInnerTweetList directly; the result is
        /// always NoError.
        /// </summary>
        public virtual AppConst.ErrCode ClearTweetInnerList(bool inner, bool innerAll, bool innerAd, bool innerAdAll)
        {
            if (inner)
            {
                base.ClearTweetInnerList();
            }
            if (innerAd)
            {
                mInnerTweetListAddKey.Clear();
            }
            if (innerAll)
            {
                mInnerTweetList.Clear();
            }
            return AppConst.ErrCode.NoError;
        }


        /// <summary>
        /// Variant that clears mInnerTweetList directly instead of calling the base class; inner
        /// and innerAll both clear that same list.
        /// </summary>
        public virtual AppConst.ErrCode ClearOnlyTweetInnerList(bool inner, bool innerAll, bool innerAd)
        {
            if (inner)
            {
                mInnerTweetList.Clear();
            }
            if (innerAd)
            {
                mInnerTweetListAddKey.Clear();
            }
            if (innerAll)
            {
                mInnerTweetList.Clear();
            }
            return AppConst.ErrCode.NoError;
        }

        // 追加キーリストへの追加
        public virtual ulong AddTweetInnerListAddKey(json.ResultItem jsTweet)
        {
            // Converts the JSON item through TweetUserTimeLine into the extended tweet form keyed
            // by its search id.
            TweetDataEx tweet = new TweetDataEx((TweetUserTimeLine)jsTweet);

            // The first tweet stored under an id wins; a repeat is ignored but its id is still
            // returned to the caller.
            if (!mInnerTweetListAddKey.ContainsKey(tweet.searchResultEntity.searchId))
            {
                mInnerTweetListAddKey.Add(tweet.searchResultEntity.searchId, tweet);
            }
            return tweet.searchResultEntity.searchId;
        }

        // TweetFileリストからの内部リスト生成。
        public virtual AppConst.ErrCode LoadInnerList()
        {
            // Entry point for loading: locks the record directory, refreshes the file index and
            // dispatches by direction; directory-missing errors count as success, and other
            // failures become Err0004 in mLastNtfParam.
            string ThisClassFullName = this.GetType().FullName;
            string ThisMethod = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logStr = string.Empty;
            AppConst.ErrCode iRet = AppConst.ErrCode.NoError;

            try
            {
                // Waits outside the inner try, so the finally below releases only a mutex that was
                // actually acquired.
                TwCommon.WaitMutex(mAccCtrlMutex);    // 排他開始

                try
                {
                    bool bRet = mFileInfoList.ReLoadFileList();
                    if (!bRet)
                    {
                        // Nothing to read; the finally still releases the mutex before this return
                        // leaves.
                        return AppConst.ErrCode.NoError;
                    }

                    if (mSearchDirection == SerchDirection.FUTURE)
                    { // 未来
                        LoadInnerListFuture(mSearchTweetID);
                    }
                    else
                    { // 過去
                        LoadInnerListPast(mSearchTweetID);
                    }
                }
                finally
                {
                    mAccCtrlMutex.ReleaseMutex();    // 排他終了
                }
                return iRet;
            }
            catch (DirectoryNotFoundException ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Warning, ex.MsgForLog());
                return iRet;
            }
            catch (Exception ex)
            {
                logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format(" TweetFileの読込みでError:{0}", ex.MsgForLog()));
                AppLog.OutLog(AppLog.LogLevel.Error, logStr);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                // Flags the change so the stored error in mLastNtfParam is picked up and reported.
                mReqNtfChg = true;
                mLastNtfParam.SetErr(AppConst.ErrCode.Err0004, ex, null);
                return mLastNtfParam.ErrCode;
            }
        }


        /// <summary>
        /// Returns true when a tweet should be dropped; each flag enables one filter. With every
        /// flag false, as both loaders pass, no check runs and the result is false.
        /// </summary>
        private bool SkipCheck(KeyValuePair<ulong, TweetDataEx> twt, bool AdKeyCheck, bool NGUserCheck, bool NGKeywordCheck, bool MultiChannelCheck)
        {
            string ThisClassFullName = this.GetType().FullName;
            string ThisMethod = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logStr = string.Empty;

            // 広告キーワードチェック
            if (AdKeyCheck)
            {
                // A match on the ad hashtags returns false here, ending the checks early without
                // skipping the tweet.
                if (TwCommon.hashTagCheckUtil.IsInAddKey(mAppSrchData.addHushTag, TwCommon.DecordTweetText(twt.Value.text)))
                {
                    return false;
                }
            }

            if (NGUserCheck)
            {
                // For retweets the original author is tested, not the account that retweeted.
                string chkUser = twt.Value.retweeted_data == null ? twt.Value.screenName : twt.Value.retweeted_data.screenName;
                if (TwCommon.hashTagCheckUtil.isNGUser(chkUser))
                {
                    logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("NG Skip(U):[{0}]", twt.Value.searchResultEntity.searchId));
                    AppLog.OutLog(AppLog.LogLevel.Info, logStr);
                    return true;
                }
            }

            if (NGKeywordCheck)
            {
                string chkKeyWord = twt.Value.retweeted_data == null ? twt.Value.DecordText : twt.Value.retweeted_data.DecordText;
                if (TwCommon.hashTagCheckUtil.isNGWord(chkKeyWord))
                {
                    logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("NG Skip(W):[{0}]", twt.Value.searchResultEntity.searchId));
                    AppLog.OutLog(AppLog.LogLevel.Info, logStr);
                    return true;
                }
            }

            // Each hashtag is wrapped as " #tag " before being handed to IsNGHashTags.
            if (MultiChannelCheck)
            {
                List<string> chkhashTags = new List<string>();
                foreach (TweetDataEx.HashtagsEntity hashTagEx in twt.Value.hashtagsEntity)
                {
                    chkhashTags.Add(" #" + hashTagEx.text + " ");
                }
                if (TwCommon.hashTagCheckUtil.IsNGHashTags(chkhashTags.ToArray()))
                {
                    logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("NG Skip(#):[{0}]", twt.Value.searchResultEntity.searchId));
                    AppLog.OutLog(AppLog.LogLevel.Info, logStr);
                    return true;
                }
            }

            return false;
        }

        // 新着ツイートのみ
        public virtual AppConst.ErrCode LoadInnerListFuture(ulong LastId)
        {
            // Loads tweets newer than LastId in file-index order. Example with mMaxCount 3, LastId
            // 100 and searchIds 99, 101, 102, 103, 104: 99 is skipped, 101 to 103 are added, and
            // the loop stops at 104.
            string ThisClassFullName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string ThisMethod = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logStr = string.Empty;

            var tweetFiles = mFileInfoList.GetFutureFiles(LastId);
            foreach (TweetFileInfo info in tweetFiles)
            {
                logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("fileInfo[{0}]", info.ToLogString()));
                AppLog.OutLog(AppLog.LogLevel.Debug, logStr);
                // Checked before opening each file so no file is read once the cap is reached.
                if (mMaxCount <= (int)mInnerTweetList.Count())
                {
                    break; // 件数達成
                }

                string tweetPath = System.IO.Path.Combine(mRecordDirPathName, info.FileName);

                // Missing folders or files are skipped with a warning so one gap does not stop the
                // rest.
                if (!System.IO.Directory.Exists(mRecordDirPathName))
                {
                    logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format(" not found:{0}", mRecordDirPathName));
                    AppLog.OutLog(AppLog.LogLevel.Warning, logStr);
                    continue;
                }
                if (!System.IO.File.Exists(tweetPath))
                {
                    logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format(" not found:{0}", tweetPath));
                    AppLog.OutLog(AppLog.LogLevel.Warning, logStr);
                    continue;
                }

                // Reads the whole file into tweetList before any entry is tested.
                TweetDataEx.ReadFile(tweetPath, out TweetDictionary<ulong, TweetDataEx> tweetList); // ファイルからロード

                // これがメイン処理
                foreach (KeyValuePair<ulong, TweetDataEx> twt in tweetList)
                {
                    if (mMaxCount <= (int)mInnerTweetList.Count())
                    {   // 件数達成
                        break;
                    }

                    // Age is judged by searchResultEntity.searchId, while duplicates below are
                    // judged by the dictionary key.
                    if (twt.Value.searchResultEntity.searchId <= LastId)
                    {   // 検索キーより古いツイート(skip)
                        logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("skip(tweet:old)"));
                        AppLog.OutLog(AppLog.LogLevel.Debug, logStr);
                    }
                    else if (mInnerTweetList.ContainsKey(twt.Key))
                    {   // 内部リストに追加済み(skip)
                        logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("skip(tweet:contain)"));
                        AppLog.OutLog(AppLog.LogLevel.Debug, logStr);
                    }
                    else if (SkipCheck(twt, false, false, false, false)) // 広告(skip)、フィルタ単位(NGUser、NGキーワード、同一シーンをツイートした別アカウント)
                    {   // 除外対象(skip)
                        logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("skip(tweet:filter)"));
                        AppLog.OutLog(AppLog.LogLevel.Debug, logStr);
                    }

                    else
                    {
                        // For a retweet the icon path is set on the retweeted tweet, since that is
                        // the author being shown.
                        TweetDataEx checkTweet = twt.Value.retweeted_data == null ? twt.Value : twt.Value.retweeted_data;
                        if (!string.IsNullOrEmpty(checkTweet.iconFileLocalPath))
                        {
                            string iconDirPath = checkTweet.searchResultEntity.svdPath;
                            // Strips the last four characters, as for ".svd"; a path shorter than
                            // four characters makes Substring throw. Example: "D:\rec\a.svd"
                            // becomes "D:\rec\a\twAPData".
                            iconDirPath = iconDirPath.Substring(0, (iconDirPath.Length - (".svd").Length)); // 拡張子除外
                            iconDirPath = string.Format(@"{0}\{1}", iconDirPath, "twAPData");
                            string iconFilePath = System.IO.Path.Combine(iconDirPath, checkTweet.iconFileLocalPath);
                            checkTweet.iconFilePath = iconFilePath;
                        }
                        // The stored value is the outer tweet even when checkTweet was the
                        // retweeted one.
                        mInnerTweetList.Add(twt.Key, twt.Value);
                    }

                }
                logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("Count1[{0}]", mInnerTweetList.Count()));
                AppLog.OutLog(AppLog.LogLevel.Debug, logStr);
            }

            // Summary log of first and last keys and times; the count check keeps First() and
            // Last() from throwing on an empty list.
            if (mInnerTweetList.Count() > 0)
            {
                logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("*-Id[{0}]-[{1}] Date[{2}]-[{3}] Count[{4}]", mInnerTweetList.First().Key, mInnerTweetList.Last().Key, mInnerTweetList.First().Value.time, mInnerTweetList.Last().Value.time, mInnerTweetList.Count()));
            }
            else
            {
                logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("*-Id[-]-[-] Date[-]-[-] Count[{0}]", 0));
            }
            AppLog.OutLog(AppLog.LogLevel.Debug, logStr);

            return AppConst.ErrCode.NoError;
        }

        // 過去ツイートのみ
        public virtual AppConst.ErrCode LoadInnerListPast(ulong LastId)
        {
            // Mirror of LoadInnerListFuture for older tweets. Example with mMaxCount 2, LastId 100
            // and searchIds 97, 98, 99, 100 in a file: the reversed walk skips 100, then adds 99
            // and 98 and stops.
            string ThisClassFullName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string ThisMethod = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logStr = string.Empty;

            // Files are taken from GetPastFiles, which looks backward from LastId rather than
            // forward.
            var tweetFiles = mFileInfoList.GetPastFiles(LastId);
            foreach (TweetFileInfo info in tweetFiles)
            {
                logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("fileInfo[{0}]", info.ToLogString()));
                AppLog.OutLog(AppLog.LogLevel.Debug, logStr);
                if (mMaxCount <= (int)mInnerTweetList.Count())
                {
                    break; // 件数達成
                }

                string tweetPath = System.IO.Path.Combine(mRecordDirPathName, info.FileName);

                if (!System.IO.Directory.Exists(mRecordDirPathName))
                {
                    logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format(" not found:{0}", mRecordDirPathName));
                    AppLog.OutLog(AppLog.LogLevel.Warning, logStr);
                    continue;
                }
                if (!System.IO.File.Exists(tweetPath))
                {
                    logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format(" not found:{0}", tweetPath));
                    AppLog.OutLog(AppLog.LogLevel.Warning, logStr);
                    continue;
                }

                TweetDataEx.ReadFile(tweetPath, out TweetDictionary<ulong, TweetDataEx> tweetList); // ファイルからロード

                // これがメイン処理
                foreach (KeyValuePair<ulong, TweetDataEx> twt in tweetList.Reverse())
                {
                    // Each file's entries are walked in reverse so the ones closest to LastId are
                    // taken first before the cap is reached.
                    if (mMaxCount <= (int)mInnerTweetList.Count())
                    {   // 件数達成
                        break;
                    }

                    // Only ids strictly below LastId are kept, so the search tweet itself is never
                    // included.
                    if (twt.Value.searchResultEntity.searchId >= LastId)
                    {   // 検索キーより新しいツイート(skip)
                        logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("skip(tweet:new)"));
                        AppLog.OutLog(AppLog.LogLevel.Debug, logStr);
                    }
                    else if (mInnerTweetList.ContainsKey(twt.Key))
                    {   // 内部リストに追加済み(skip)
                        logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("skip(tweet:contain)"));
                        AppLog.OutLog(AppLog.LogLevel.Debug, logStr);
                    }
                    else if (SkipCheck(twt, false, false, false, false)) // 広告(skip)、フィルタ単位(NGUser、NGキーワード、同一シーンをツイートした別アカウント)
                    {   // 除外対象(skip)
                        logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("skip(tweet:filter)"));
                        AppLog.OutLog(AppLog.LogLevel.Debug, logStr);
                    }

                    else
                    {
                        TweetDataEx checkTweet = twt.Value.retweeted_data == null ? twt.Value : twt.Value.retweeted_data;
                        if (!string.IsNullOrEmpty(checkTweet.iconFileLocalPath))
                        {
                            string iconDirPath = checkTweet.searchResultEntity.svdPath;
                            iconDirPath = iconDirPath.Substring(0, (iconDirPath.Length - (".svd").Length)); // 拡張子除外
                            iconDirPath = string.Format(@"{0}\{1}", iconDirPath, "twAPData");
                            string iconFilePath = System.IO.Path.Combine(iconDirPath, checkTweet.iconFileLocalPath);
                            checkTweet.iconFilePath = iconFilePath;
                        }
                        // Same icon handling as in the future loader; the outer tweet is stored
                        // under its key.
                        mInnerTweetList.Add(twt.Key, twt.Value);
                    }

                }
                logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("Count1[{0}]", mInnerTweetList.Count()));
                AppLog.OutLog(AppLog.LogLevel.Debug, logStr);
            }

            if (mInnerTweetList.Count() > 0)
            {
                logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("*-Id[{0}]-[{1}] Date[{2}]-[{3}] Count[{4}]", mInnerTweetList.First().Key, mInnerTweetList.Last().Key, mInnerTweetList.First().Value.time, mInnerTweetList.Last().Value.time, mInnerTweetList.Count()));
            }
            else
            {
                logStr = TwAppLogFmt(ThisClassFullName, ThisMethod, String.Format("*-Id[-]-[-] Date[-]-[-] Count[{0}]", 0));
            }
            AppLog.OutLog(AppLog.LogLevel.Debug, logStr);

            return AppConst.ErrCode.NoError;
        }

        // デコード済みツイート情報(SearchParam、InnerList)より、AppTweetData生成確定し、AppDataへ登録
        public override int MergeTweetToAppList()
        {
            // Replaces rather than appends: the channel's app tweets are cleared, then the whole
            // inner list is added again; returns the number added.
            string ThisClassFullName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string ThisMethod = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logStr = string.Empty;

            logStr = TwAppLogFmt(ThisClassFullName, ThisMethod,
                String.Format("TwCnt innLst[{0}/{1}]adLst[{2}]"
                    , mInnerTweetList.Count(), mInnerTweetList.Count(), mInnerTweetListAddKey.Count())
                );
            AppLog.OutLog(AppLog.LogLevel.Info, logStr);

            int iRet = 0;
            TwitterAPControlData twAPCtrlData = TwitterAPControlData.GetInstance();
            // mAppSrchDataId and mAppChDataChNo must both have values, or .Value throws
            // InvalidOperationException.
            twitterAPforSV.Control.TwitterAPControlData.GetInstance().ClearTweetData(mAppSrchDataId.Value, mAppChDataChNo.Value);
            iRet = InnerListToAppDataForSceneSearch(mInnerTweetList, mAppSrchDataId.Value, mAppChDataChNo.Value);
            // Set after the data is replaced so listeners read the new list.
            mReqNtfChg = true;

            // The logged count is taken from channel index 0, whatever channel number was written.
            AppData.SearchTweetData Param = twAPCtrlData.GetSearchTweetData(mAppSrchDataId.Value);
            logStr = TwAppLogFmt(ThisClassFullName, ThisMethod,
                String.Format("AppDataCount:{0}", Param.channelData[0].tweetData.Count().ToString())
                );
            AppLog.OutLog(AppLog.LogLevel.Info, logStr);

            return iRet;
        }

        protected int InnerListToAppDataForSceneSearch(TweetDictionary<ulong, TweetDataEx> innerTweetList, int appSrchDataId, int appChDataChNo)
        {
            // Converts each inner tweet in enumeration order and registers them all in one call,
            // so the app side receives the same order as mInnerTweetList.
            string ThisClassFullName = this.GetType().FullName;
            string ThisMethod = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logStr = null;

            twitterAPforSV.Control.TwitterAPControlData twAPCtrlData = twitterAPforSV.Control.TwitterAPControlData.GetInstance();

            List<AppData.TweetData> tweetDataList = new List<AppData.TweetData>();

            int iRet = 0;
            // 内部リストから、App側に登録
            foreach (KeyValuePair<ulong, TweetDataEx> twt in innerTweetList)
            {
                tweetDataList.Add(twt.Value.ToAppTweetData());
                iRet++;
            }
            // One batch call, not one per tweet; the returned count always equals innerTweetList's
            // size.
            twAPCtrlData.AddTweetDataForSceneSearch(appSrchDataId, appChDataChNo, tweetDataList);
            logStr = TwAppLogFmt(ThisClassFullName, ThisMethod,
                String.Format("InnerAdd[{1}->{0}]"
                    , iRet, innerTweetList.Count()
                    ));
            AppLog.OutLog(AppLog.LogLevel.Info, logStr);
            return iRet;
        }
        /// <summary>
        /// Closes the mutex handle only on explicit dispose and nulls it so a second dispose skips
        /// it; a close failure is logged, not rethrown.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (mAccCtrlMutex != null)
                    {
                        mAccCtrlMutex.Close();
                        mAccCtrlMutex = null;
                    }
                }
                catch (Exception ex)
                {
                    string ProcName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    string logStr = TwCommon.TwAppLogFmt(this.GetType().FullName, ProcName, "排他オブジェクトの解放に失敗:" + ex.MsgForLog());
                    AppLog.OutLog(AppLog.LogLevel.Error, logStr);
                    AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                }
            }
            // Runs whether or not the mutex close failed, so base resources are always released.
            base.Dispose(disposing);
        }
    }
}
