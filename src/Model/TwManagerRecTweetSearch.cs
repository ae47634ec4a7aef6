/*
 * Searches the tweets saved with each recording for a keyword on a background thread and writes
 * the hits as XML result files; it also serves manager task requests that load recorded-tweet
 * results. Start packs the keywords and targets and launches a thread that first clears and
 * recreates the result folder, then reads each recording's tweet files batch by batch. Each batch
 * is filtered by the NG checks and the keywords, hits are flushed per program in blocks of 50, and
 * each program with hits adds one representative entry to a shared whole-search file. Counters,
 * the cancel and exit flags and the current result objects are static fields shared by the thread,
 * Cancel and RemoveSearchResult. StartTask and UpdateTask work under a lock on the task item list
 * and run the loading of a task item's tweets asynchronously.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.Model.TweetList;

namespace twitterAPforSV.Model
{
    /// <summary>
    /// 録画ツイート検索の制御を行う
    /// </summary>
    public class TwManagerRecTweetSearch : TwManagerBase
    {
        /// <summary> 検索結果出力フォルダ名 </summary>
        public const string SEARCH_TWEET_FOLDER_NAME = "RecTweetSearchResult";
        /// <summary> 検索全体結果出力フォルダ名 </summary>
        public const string SEARCH_TWEET_ONE_FOLDER_NAME = "one";
        /// <summary> 検索実施番組名出力フォルダ名 </summary>
        public const string SEARCH_TWEET_PRG_FOLDER_NAME = "program";
        /// <summary> 検索結果ファイル [iD]_[FromID]_[ToID].xml </summary>
        public const string SEARCH_RESULT_FILE_WILDCARD = "TWSR_????????_????????.xml";
        /// <summary> 検索結果ファイル [iD]_[FromID]_[ToID].xml </summary>
        public const string SEARCH_RESULT_FILE_FORMAT = "TWSR_{0:X8}_{1:X8}.xml";
        /// <summary> 検索番組一覧ファイル [ID].xml </summary>
        public const string SEARCH_RESULT_FILE_FORMAT_ONE = "TWSR_{0:X8}.xml";

        /// <summary> 検索ワードが含まれた録画ツイートのID最小値 </summary>
        private const UInt16 SEARCH_ID_INIT = 1;
        /// <summary> 検索結果の初回表示ツイート数 </summary>
        private const uint SEARCH_RESULT_FIRST_CNT = 150;
        /// <summary> スクロール表示ツイート数 </summary>
        private const uint SEARCH_RESULT_SCROLL_CNT = 50;
        /// <summary> フォルダ削除リトライ回数 </summary>
        private const int DIR_DELETE_RETRY_CNT = 5;

        /// <summary> ツイート検索キャンセルフラグ </summary>
        private static bool mSearchCancel = false;
        /// <summary> ツイート検索通知フラグ </summary>
        private static bool mNotifyByCancel = true;
        /// <summary> 検索結果出力フォルダパス </summary>
        private static string mSearchResultFolderPath = String.Empty;
        /// <summary> 検索実施番組出力フォルダパス </summary>
        private static string mProgramFolderPath = String.Empty;
        /// <summary> 終了フラグ trueで各メソッド終了前に戻る </summary>
        private static Boolean mExitFlag = false;
        /// <summary> 検索実施1番組分の検索結果 </summary>
        private static SearchResultInfo mProgramTweet = null;
        /// <summary> 検索全体の検索結果 </summary>
        private static SearchResultInfo mOneTweet = null;
        /// <summary> 対象録画ツイート総件数 </summary>
        private static ulong mTargetTweetTotalCount = 0;
        /// <summary> 現在件数（検索対象録画ツイート件数） </summary>
        private static ulong mSearchTweetTotalCount = 0;
        /// <summary> 現在件数（検索ツイート件数） </summary>
        private static ulong mHitTweetTotalCount = 0;
        /// <summary> 検索処理用スレッド </summary>
        private static Thread mSearchThread = null;
        
        /// <summary>
        /// Lazily created shared instance returned by GetInstance; the search state itself is held
        /// in static fields, so every instance would see the same counters, flags and result
        /// objects.
        /// </summary>
        private static TwManagerRecTweetSearch mMyInstance = null;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static TwManagerRecTweetSearch GetInstance()
        {
            if (mMyInstance == null)
            {
                mMyInstance = new TwManagerRecTweetSearch();
            }
            return mMyInstance;
        }

        /// <summary> イベント通知メソッド </summary>
        private static NotifySearchKeywordState mNotifySearchKeywordState = null;

        /// <summary>
        /// Named mutex taken around each write of the whole-search result file and its file list;
        /// Initial obtains it under a name built from that folder's path.
        /// </summary>
        protected Mutex mAccCtrlOneMutex;

        /// <summary> 検索全体結果アクセス制御用Mutex名 </summary>
        protected string mAccCtrlOneMutexName = string.Empty;

        /// <summary>
        /// Signature that StartTask uses to run GetRecTweetResult asynchronously through
        /// BeginInvoke.
        /// </summary>
        private delegate void dlgExecuteResult(TwMngItemBase taskItem);

        /// <summary>
        /// 対象情報
        /// </summary>
        public class TargetInfo
        {
            /// <summary>
            /// Service, program name and start time are copied unchanged into the search result
            /// entity of every hit tweet from this recording.
            /// </summary>
            public String mServiceName;    
            public String mProgramName;
            public DateTime mStartTime;     
            /// <summary>
            /// Path of the recording file; the folder searched and the per-program result folder
            /// are both derived from it.
            /// </summary>
            public String mSvdPath; 
        }

        /// <summary>
        /// 検索結果情報
        /// </summary>
        private class SearchResultInfo
        {
            /// <summary> 検索結果ID </summary>
            public UInt64 mId;
            /// <summary> 検索ヒットツイート件数（全体） </summary>
            public int mTotalCnt;
            /// <summary> 検索結果格納フォルダ </summary>
            public string mFolderPath;
            /// <summary> 検索結果データ（単位：録画ファイル＝番組） </summary>
            public TweetDictionary<UInt64, TweetDataEx> mTweetList;
            /// <summary>
            /// Left null by InitialSearchResultInfo and created on the first write in
            /// WriteSearchResultFile, which then merges and saves one entry per written file.
            /// </summary>
            public TweetFileInfoList mFileInfoList;
        }

        /// <summary>
        /// キーワード検索データ
        /// </summary>
        private struct SearchInfo
        {
            /// <summary>
            /// Only the first entry is used as the search word by SearchTweetFile.
            /// </summary>
            public List<String> mSearchKeyword;
            /// <summary>
            /// Only the first entry, if any, is used; an empty list disables exclusion.
            /// </summary>
            public List<String> mExclusionKeyword;
            /// <summary>
            /// Recordings are searched in list order.
            /// </summary>
            public List<TargetInfo> mRecInfoList;
        }

        /// <summary>
        /// 録画ツイートのキーワード検索処理
        /// </summary>
        /// <param name="searchKeyword">キーワード</param>
        /// <param name="exclusion">除外キーワード</param>
        /// <param name="totalTweet">対象となるツイート数</param>
        /// <param name="callback">進捗通知</param>
        /// <param name="recInfoList">対象録画情報リスト</param>
        public void Start(List<String> searchKeyword, List<String> exclusion, UInt64 totalTweet, NotifySearchKeywordState callback, List<TargetInfo> recInfoList)
        {
            // A second Start while the search thread is still running is ignored without notifying
            // the new callback, so the running search keeps its own callback and state.
            if (mSearchThread != null && mSearchThread.IsAlive)
            {
                return;
            }
            AppLog.OutLog(AppLog.LogLevel.Info, String.Format("{0}.{1} 開始", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            // Stored statically; every progress and end notification of this run passes through
            // NotifySearchKeywordStateSub to it.
            mNotifySearchKeywordState = callback;

            SearchInfo info = new SearchInfo();
            info.mSearchKeyword = searchKeyword;
            info.mExclusionKeyword = exclusion;
            info.mRecInfoList = recInfoList;

            // This total is only reported as the denominator in notifications; it is never
            // compared with the number of tweets actually examined.
            mTargetTweetTotalCount = totalTweet;

            // The struct is boxed into an object because ParameterizedThreadStart takes one object
            // argument; StartRecSearchThread unboxes it.
            mSearchThread = new Thread(new ParameterizedThreadStart(this.StartRecSearchThread));
            object threadObj = info;
            mSearchThread.Start(threadObj);
        }

        /// <summary>
        /// 録画ツイートのキーワード検索実行
        /// </summary>
        private void StartRecSearchThread(object obj)
        {
            // Unboxing copies the struct, but the lists inside still refer to the caller's list
            // objects.
            SearchInfo info = (SearchInfo)obj;

            String recSubFolder = "";

            // If the result folders cannot be prepared, the callback gets a single end
            // notification with zero progress and the thread ends.
            if (!Initial())
            {
                NotifySearchKeywordStateSub(0, mTargetTweetTotalCount, 0, 0, true);
                return;
            }

            // A recording whose folder is missing, or whose path cannot be parsed, is logged and
            // skipped without a progress notification.
            foreach (TargetInfo recInfo in info.mRecInfoList)
            {
                //各件ごとのフォルダ名作成
                try
                {
                    // The folder sits next to the recording file and has its name without the
                    // extension, e.g. dir\show.svd gives dir\show.
                    recSubFolder = Path.Combine(Path.GetDirectoryName(recInfo.mSvdPath), Path.GetFileNameWithoutExtension(recInfo.mSvdPath));
                    if (!Directory.Exists(recSubFolder))
                    {
                        AppLog.OutLog(AppLog.LogLevel.Warning, String.Format("{0}.{1} 指定フォルダ無し :{2}", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, recSubFolder));
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    AppLog.OutLog(AppLog.LogLevel.Warning, String.Format("{0}.{1}() {2}", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
                    continue;
                }

                // 録画ツイート取得または照合処理
                try
                {
                    SearchFromRecFolder(info.mSearchKeyword, info.mExclusionKeyword,recSubFolder, recInfo);

                    // Set inside SearchFromRecFolder when a cancel was seen; breaking here still
                    // reaches the final end notification below.
                    if (mExitFlag)
                        break;

                    // Progress after each recording: tweets examined so far, the given total, hit
                    // tweets and recordings with at least one hit; the hit counters are narrowed
                    // to uint for the call.
                    NotifySearchKeywordStateSub(mSearchTweetTotalCount, mTargetTweetTotalCount, (uint)mHitTweetTotalCount, (uint)mOneTweet.mTotalCnt, false);
                }
                catch (Exception ex)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, String.Format("{0}.{1}() {2}", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
                    // Any exception from one recording ends the whole search with an end
                    // notification carrying the counts reached so far; later recordings are not
                    // searched.
                    NotifySearchKeywordStateSub(mSearchTweetTotalCount, mTargetTweetTotalCount, (uint)mHitTweetTotalCount, (uint)mOneTweet.mTotalCnt, true);
                    return;
                }
            }

            // Set on both normal completion and cancel, so the flag reads true once the thread has
            // finished.
            mExitFlag = true;
            NotifySearchKeywordStateSub(mSearchTweetTotalCount, mTargetTweetTotalCount, (uint)mHitTweetTotalCount, (uint)mOneTweet.mTotalCnt, true);
            AppLog.OutLog(AppLog.LogLevel.Info, String.Format("{0}.{1} 終了", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
        }
        /// <summary>
        /// 初期処理
        /// </summary>
        protected bool Initial()
        {
            // The result folder lies under the application data path; results left from an earlier
            // run are removed first, so each search starts with an empty folder.
            try
            {
                // 出力フォルダパス作成
                mSearchResultFolderPath = String.Format(@"{0}\{1}\{2}", CommonProc.CmnAppData(), @"CALTETIX\TwitterAPforSV", SEARCH_TWEET_FOLDER_NAME);
                // 「結果フォルダ」が存在する場合は削除
                if (System.IO.Directory.Exists(mSearchResultFolderPath))
                {
                    // Deletion is tried up to five times; each failure except the last logs a
                    // retry and waits 100 ms, and the fifth failure makes Initial return false so
                    // no search starts.
                    const int RETRY_CNT_MAX = 5;
                    for (int retryCount = 0; retryCount < RETRY_CNT_MAX; retryCount++)
                    {
                        try
                        {
                            System.IO.Directory.Delete(mSearchResultFolderPath, true);
                            break;
                        }
                        catch (Exception e)
                        {
                            if (retryCount < RETRY_CNT_MAX - 1)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Debug, String.Format("{0}.{1} 結果フォルダ削除失敗の為、リトライ({2}/{3})", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, retryCount + 1, RETRY_CNT_MAX));
                                Thread.Sleep(100);
                            }
                            else
                            {
                                AppLog.OutLog(AppLog.LogLevel.Debug, String.Format("{0}.{1} (結果フォルダ削除失敗) {2}", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.ToString()));
                                return false;
                            }
                        }
                    }
                }

                // 検索実施番組フォルダ
                mProgramFolderPath = Path.Combine(mSearchResultFolderPath, SEARCH_TWEET_PRG_FOLDER_NAME);

                // 検索実施全体情報
                bool ret = InitialSearchResultInfo(ref mOneTweet, Path.Combine(mSearchResultFolderPath, SEARCH_TWEET_ONE_FOLDER_NAME));
                // The whole-search folder "one" is created at this point; the per-program folders
                // under "program" are created later, one per recording, by SearchFromRecFolder.
                if(!ret)return ret;

                // The mutex name is derived from the whole-search folder path, so any code that
                // opens a mutex under the same name shares the lock taken in
                // WriteSearchResultFile.
                mAccCtrlOneMutexName = String.Format("TwAP_ACC_LV_{0}", TwCommon.MakePathKeyName(mOneTweet.mFolderPath));
                mAccCtrlOneMutex = TwCommon.GetGlobalMutex(mAccCtrlOneMutexName, false);

                // Reloaded so the NG user, NG word and hashtag checks that SkipCheck calls use the
                // current settings for this run.
                TwCommon.ReloadConfig();
                TwCommon.hashTagCheckUtil.Refresh();
            }
            catch (Exception ex)
            {
                // Any exception aborts initialization before the counters and flags below are
                // reset.
                AppLog.OutLog(AppLog.LogLevel.Error, String.Format("{0}.{1} {2}", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString()));
                return false;
            }

            // 各種初期化
            mSearchTweetTotalCount = 0;
            // The hit count doubles as the searchId of each hit, so ids restart from 1 for every
            // search.
            mHitTweetTotalCount = 0;
            // Cancel and notification flags left from a previous run are cleared for the new one.
            mSearchCancel = false;
            mNotifyByCancel = true;
            // False until a cancel is seen or the thread finishes.
            mExitFlag = false;

            return true;
        }

        /// <summary>
        /// 検索結果情報 初期化
        /// </summary>
        /// <param name="info">初期化する検索結果情報</param>
        /// <param name="folderPath">出力フォルダパス</param>
        private bool InitialSearchResultInfo(ref SearchResultInfo info, string folderPath)
        {
            // Replaces the caller's reference with a fresh object, so nothing buffered in the
            // previous object carries over.
            info = new SearchResultInfo();

            info.mFolderPath = folderPath;
            info.mId = 0;
            // Starting at zero matters because WriteSearchResultFile writes nothing while
            // mTotalCnt is zero.
            info.mTotalCnt = 0;
            info.mTweetList = new TweetDictionary<UInt64, TweetDataEx>();
            info.mFileInfoList = null;

            int RETRY_CNT_MAX = 5;
            // Folder creation is tried up to five times, 500 ms apart; on the fifth failure the
            // method returns false and the caller skips this result set.
            for (int retryCount = 0; retryCount < RETRY_CNT_MAX; retryCount++)
            {
                try
                {
                    CreateOutDirectory(info.mFolderPath);
                }
                catch (Exception e)
                {
                    if (retryCount < RETRY_CNT_MAX - 1)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Debug, String.Format("{0}.{1} CreateOutDirectory({2}) ディレクトリ作成失敗の為、リトライ({3}/{4})", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name,info.mFolderPath, retryCount + 1, RETRY_CNT_MAX));
                        Thread.Sleep(500);
                    }
                    else
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error, String.Format("{0}.{1} CreateOutDirectory({2}) Failed:{3}", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, info.mFolderPath, e.ToString()));
                        return false;
                    }
                    // Goes to the next attempt; the break below is reached only after a successful
                    // create.
                    continue;
                }

                break;
            }

            return true;
        }

        /// <summary>
        /// 検索結果格納フォルダ作成
        /// </summary>
        /// <param name="folderPath">作成したいフォルダのパス</param>
        protected void CreateOutDirectory(String folderPath)
        {
            // An existing folder is reused as is.
            if (Directory.Exists(folderPath))
            {
                return;
            }
            // CreateDirectory also creates missing parent folders, so the "program" folder appears
            // together with the first per-program folder.
            Directory.CreateDirectory(folderPath);
        }

        /// <summary>
        /// キーワード検索実行通知コールバック
        /// </summary>
        /// <param name="confCnt">確認済み件数</param>
        /// <param name="totalCnt">録画ツイート件数</param>
        /// <param name="hitTweetCnt">ヒットツイート件数</param>
        /// <param name="hitEventCnt">ヒット番組件数</param>
        /// <param name="endFlag">終了フラグ</param>
        private void NotifySearchKeywordStateSub(ulong confCnt, ulong totalCnt, ulong hitTweetCnt, ulong hitEventCnt, bool endFlag)
        {
            // Notifications are sent unless a cancel was requested with isNotify false; in that
            // case even the final end notification is suppressed.
            if (!mSearchCancel || mNotifyByCancel)
            {
                mNotifySearchKeywordState(confCnt, totalCnt, hitTweetCnt, hitEventCnt, endFlag);
            }
        }

        /// <summary>
        /// キーワード検索実行処理
        /// </summary>
        /// <param name="searchKeyword">一致検索文字列</param>
        /// <param name="exclusion">除外検索文字列</param>
        /// <param name="recFolder">録画ツイート保存フォルダ</param>
        /// <param name="recInfo">録画情報</param>
        protected void SearchFromRecFolder(List<String> searchKeyword, List<String> exclusion, String recFolder,
                                            TargetInfo recInfo)
        {
            // Holds only the current batch's hits; it is cleared before each pass and its entries
            // are moved into mProgramTweet after it.
            TweetDictionary<UInt64, TweetDataEx> tweetList = new TweetDictionary<UInt64, TweetDataEx>();
            // 番組単位で最初にヒットしたツイートデータ保存
            TweetDataEx endTweet = new TweetDataEx();

            // 対象ファイル
            List<TweetFileInfo> fileInfoList = new List<TweetFileInfo>();

            string twAPDataFolder = "";
            // Total hits in this recording across all batches; it becomes the hitCnt of the
            // recording's representative entry.
            int matchingTweetCount = 0;

            //入り口コメント
            AppLog.OutLog(AppLog.LogLevel.Info, "[IN] SearchFromRecFolder() " + recFolder);

            // 管理ファイル取得
            twAPDataFolder = System.IO.Path.Combine(recFolder, "twAPData");
            // A recording without a twAPData subfolder produces no result and no program folder.
            if (!Directory.Exists(twAPDataFolder))
            {
                AppLog.OutLog(AppLog.LogLevel.Warning, GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + " 指定フォルダ無し " + twAPDataFolder);
                return;
            }
            // Management file list that describes this recording's tweet files; if it cannot be
            // loaded the recording is skipped.
            TweetFileInfoList twFileList = new TweetFileInfoList(twAPDataFolder);
            if (!twFileList.ReLoadFileList())
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + " 管理ファイル読込失敗 " + twAPDataFolder);
                return;
            }

            //番組結果フォルダパス作成
            Boolean ret = InitialSearchResultInfo(ref mProgramTweet
                                                                    , Path.Combine(mProgramFolderPath
                                                                                        , Path.GetFileNameWithoutExtension(recInfo.mSvdPath)
                                                                                                ));
            // The per-program result folder is named after the recording file without its
            // extension; if it cannot be created the recording is skipped.
            if (!ret)return;

            // 録画フォルダ ファイル読み込みループ
            ulong id = 0;
            // Upper bound of the current batch, replaced on each pass by the ToId of the first
            // file returned.
            ulong toid = 0xFFFFFFFFFFFFFFFF;
            List<TweetFileInfo> advFileInfoList = new List<TweetFileInfo>();
            List<TweetFileInfo> preFileInfoList = new List<TweetFileInfo>();
            // Each pass reads one range of tweets, from the current id up to the first returned
            // file's ToId, and searches it; the loop ends on cancel, when no files remain, when no
            // file name matches, or when id does not move.
            while (true)
            {
                // Cancel is only noticed here, between batches, so a batch that has started always
                // finishes.
                if (mSearchCancel)
                    break;

                // 今回検索対象ファイル取得
                advFileInfoList = twFileList.GetFutureFiles(id);

                if (advFileInfoList.Count <= 0)
                    break;

                fileInfoList.Clear();//１つ目からチェックするはずだけど、もし違ったらダメだからいれました。
                // The first returned file's ToId bounds this pass, and GetPastFiles(toid + 1)
                // supplies the candidates from which the batch's files are taken.
                toid = advFileInfoList[0].ToId;
                preFileInfoList = twFileList.GetPastFiles(toid + 1);
                // Without candidates the range cannot be resolved, so this recording stops with
                // whatever it has found so far.
                if (preFileInfoList.Count() == 0)
                {
                    AppLog.OutLog(AppLog.LogLevel.Warning, String.Format("{0}.{1} 指定ID取得不可", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                    break;
                }

                // ファイル情報リスト 作成
                for (int files = 0; files < advFileInfoList.Count; files++)
                {
                    // 一時ファイルは処理対象外とする
                    foreach (TweetFileInfo fileInfoBase in preFileInfoList)
                    {
                        // string.Equals compares exactly and case-sensitively.
                        if (advFileInfoList[files].FileName.Equals(fileInfoBase.FileName))
                        {
                            // 一時ファイルを拾っていた場合（可能性はかなり低いが）、処理対象外とする
                            if (fileInfoBase.FileName.IndexOf("TWR00000_99991231235959_FFFFFFFFFFFFFFFF.xml") >= 0)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Info, String.Format("{0}.{1} 一時ファイル SKIP", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                                // Moves on to the next candidate, so the temporary file is never
                                // added.
                                continue;
                            }
                            fileInfoList.Add(fileInfoBase);
                            break;
                        }
                    }
                }
                
                // Emptied before the next read; the previous batch's hits were already copied into
                // mProgramTweet.
                tweetList.Clear();
                
                // 録画管理ｘｍｌファイルが存在しない場合
                if (fileInfoList.Count < 1)
                    break;


                // 前回検索開始ID
                ulong prevId = id;

                // On return id holds the key of the last tweet gathered, or is unchanged if none
                // was gathered; because the next pass starts at that key again, a pass that
                // reaches no later tweet leaves id unchanged and ends the loop.
                SearchTweetFile(searchKeyword, exclusion, twAPDataFolder, recInfo, ref id, toid, fileInfoList, ref tweetList);
                
                // 検索開始位置が進まなかった場合は抜ける
                if (id.Equals(prevId))
                    break;

                // 条件に一致したツイートの有無
                if (tweetList.Count() != 0)
                {
                    // 番組内で最初にヒットしたツイート情報保存
                    if (matchingTweetCount == 0)
                    {
                        // The recording's first hit becomes its representative in the whole-search
                        // results; SearchTweetFile has already filled its entity with the program
                        // details.
                        endTweet = tweetList.First().Value;
                    }

                    // 取得件数
                    matchingTweetCount += tweetList.Count();

                    // Hits are appended in ascending searchId order; each time the buffer reaches
                    // 50 it is written to its own program file and cleared, e.g. 120 hits give
                    // files of 50, 50 and, after the loop, 20.
                    foreach (var tweetData in tweetList)
                    {
                        mProgramTweet.mTweetList.Add(tweetData.Value.searchResultEntity.searchId, tweetData.Value);
                        if (mProgramTweet.mTweetList.Count == SEARCH_RESULT_SCROLL_CNT)
                        {
                            WriteSearchResultFile(ref mProgramTweet);
                        }
                    }
                }

            }
            // After a cancel the hits gathered so far are still written below, and mExitFlag makes
            // StartRecSearchThread stop after this recording.
            if (mSearchCancel == true)
            {
                AppLog.OutLog(AppLog.LogLevel.Info, String.Format("{0}.{1} Cancel", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                mExitFlag = true;
            }

            if (matchingTweetCount > 0)
            {
                //残った番組結果を番組結果XMLに書き込み
                WriteSearchResultFile(ref mProgramTweet);


                // 録画検索結果ツイート保存
                {
                    // The representative carries the recording's total hit count; it is added to
                    // the whole-search list and written once for each recording that has hits.
                    endTweet.searchResultEntity.hitCnt = (UInt32)matchingTweetCount;
                    mOneTweet.mTweetList.Add(endTweet.searchResultEntity.searchId, endTweet);
                    mOneTweet.mTotalCnt++;
                    mOneTweet.mId++;
                    WriteSearchResultFile(ref mOneTweet);
                }
            }
            else
            {
                // With no hits the empty program folder is removed; Directory.Delete without the
                // recursive flag only removes an empty folder, and a failure is only logged.
                try
                {
                    //番組単位の結果フォルダが結果が無いのに存在している場合は削除
                    System.IO.Directory.Delete(mProgramTweet.mFolderPath);
                }
                catch (Exception ex)
                {
                    AppLog.OutLog(AppLog.LogLevel.Info, String.Format("{0}.{1} (不要なフォルダ削除に失敗しただけなのでスルー) {2}", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString()));
                }
            }

            AppLog.OutLog(AppLog.LogLevel.Info, "[OUT] SearchFromRecFolder() TotalCount = " + mSearchTweetTotalCount.ToString());
        }

        /// <summary>
        /// 検索結果をファイルへ保存
        /// </summary>
        /// <param name="recInfo">録画情報</param>
        private void WriteSearchResultFile(ref SearchResultInfo recInfo)
        {
            // Writes the buffered tweets of one result set to an XML file and registers the file
            // in that folder's file list; it is called with the per-program object or with
            // mOneTweet.
            TweetFileInfo fileInfo = null;
            string fileNameFull = "";

            // 対象ツイートなし
            if (recInfo.mTotalCnt == 0)
            {
                // A zero mTotalCnt means nothing was found for this result set, so no file is
                // written.
                AppLog.OutLog(AppLog.LogLevel.Warning, "WriteSearchResultFile() ツイートなし");
                return;
            }

            // 対象ツイートデータ無し
            if (recInfo.mTweetList.Count() == 0)
            {
                AppLog.OutLog(AppLog.LogLevel.Warning, "WriteSearchResultFile() mTweetList.Count=0");
                return;
            }

            // このXMLでのファイルID
            UInt64 fromID = recInfo.mTweetList.First().Value.searchResultEntity.searchId;
            // The file ids come from the first and last buffered entries, e.g. entries with
            // searchIds 1 to 50 give fromID 1 and toID 50.
            UInt64 toID   = recInfo.mTweetList.Last().Value.searchResultEntity.searchId;

            //保存フォルダパス作成
            if (!Directory.Exists(recInfo.mFolderPath))
            {
                // The folder is created here if it does not exist yet.
                System.IO.Directory.CreateDirectory(recInfo.mFolderPath);
            }

            // 出力ファイル名作成
            Boolean writeFlg = true;    //ファイル出力OKフラグ
            Boolean isOneXmlWrite = false;
            // SearchResultInfo does not override Equals, so this is a reference check that tells
            // the whole-search object apart from the per-program one.
            if (recInfo.Equals(mOneTweet))
            {
                isOneXmlWrite = true;
                // The whole-search list stays in memory and is written again on every call;
                // writeFlg is true only at a multiple of 50 recordings or once the run has ended,
                // e.g. false after 49 recordings and true after 50.
                if ((recInfo.mTotalCnt % SEARCH_RESULT_SCROLL_CNT != 0) && false == mExitFlag)
                {
                    writeFlg = false;
                }
            }
            if (isOneXmlWrite)
            {
                // Named from the first entry's searchId only, e.g. searchId 51 gives
                // TWSR_00000033.xml, so repeated writes of the same block of entries go to that
                // one file.
                fileNameFull = Path.Combine(recInfo.mFolderPath, string.Format(SEARCH_RESULT_FILE_FORMAT_ONE, fromID));
            }
            else
            {
                // Per-program files carry both ids, e.g. searchIds 1 to 50 give
                // TWSR_00000001_00000032.xml; if a file with that name already exists, nothing is
                // written and the buffer is kept.
                fileNameFull = Path.Combine(recInfo.mFolderPath, string.Format(SEARCH_RESULT_FILE_FORMAT, fromID, toID));
                if (System.IO.File.Exists(fileNameFull))
                {
                    AppLog.OutLog(AppLog.LogLevel.Warning, "    WriteSearchResultFile() ファイル書込み失敗(既に存在するファイル)：" + fileNameFull.ToString());
                    return;
                }
            }

            // ファイル保存
            if (isOneXmlWrite)
            {
                // Only the whole-search file is written under the mutex; the finally block
                // releases it whether or not the write succeeds.
                TwCommon.WaitMutex(mAccCtrlOneMutex);
            }

            try
            {
                TweetDataEx.WriteFile(fileNameFull, recInfo.mTweetList, false);

                if (recInfo.mFileInfoList == null)
                {
                    // The file list object is created on the first write to this folder.
                    recInfo.mFileInfoList = new TweetFileInfoList(recInfo.mFolderPath);
                }
                fileNameFull = Path.GetFileName(fileNameFull);
                fileInfo = recInfo.mFileInfoList.GetNewItem();
                fileInfo.FileType = TweetFileInfo.FileTypeValue.HashTag;
                // The entry records the file name, the writeFlg value, the id range and the times
                // of the first and last tweets, and it is merged into the list before the list is
                // saved.
                fileInfo.Set(fileNameFull, TweetFileInfo.FileTypeValue.HashTag, writeFlg, fromID, toID, recInfo.mTweetList.First().Value.time, recInfo.mTweetList.Last().Value.time);
                recInfo.mFileInfoList.MergeFileInfo(fileInfo);
                recInfo.mFileInfoList.SaveFileList();
            }
            catch (Exception ex)
            {
                // A failed write is only logged; the caller gets no sign of it.
                AppLog.OutLog(AppLog.LogLevel.Error, "    WriteSearchResultFile() " + ex.ToString());
            }
            finally
            {
                if (isOneXmlWrite)
                {
                    mAccCtrlOneMutex.ReleaseMutex();
                }
            }
            // Clearing depends only on writeFlg, not on whether the write succeeded; a kept buffer
            // is written again together with the next entry.
            if (writeFlg)
            {
                recInfo.mTweetList.Clear();
            }
        }

        /// <summary>
        /// 検索ワードを含むかのチェック
        /// </summary>
        /// <param name="searchKeyword">検索ワード</param>
        /// <param name="exclusion">除外文字列</param>
        /// <param name="recFolderPath">録画時保存先フォルダパス</param>
        /// <param name="recInfo">番組情報</param>
        /// <param name="fromId">取得開始ツイートID（呼び込み側で指定、呼び込み終了後は実施終了位置が設定される想定）</param>
        /// <param name="toId">取得終了ツイートID（呼び込み側で指定）</param>
        /// <param name="fileInfoList">対象Fileシリーズ名リスト</param>
        /// <param name="tweetList">検索ワード一致ツイートデータ</param>
        protected void SearchTweetFile(List<String> searchKeyword, List<String> exclusion,
                                       String recFolderPath, TargetInfo recInfo, ref ulong fromId, ulong toId,
                                       List<TweetFileInfo> fileInfoList, 
                                        ref TweetDictionary<UInt64, TweetDataEx> tweetList)
        {
            String strKeyword = "";
            List<CommonProc.HitPosition> hitPosList = null;
            TweetDictionary<UInt64, TweetDataEx> tempTweetList;             // 取得ツイートデータ
            TweetDictionary<UInt64, TweetDataEx> oneFileTweetList = new TweetDictionary<UInt64, TweetDataEx>();             // 取得ツイートデータ

            // Gathers the tweets with keys from fromId to toId out of the given files, then checks
            // each one; each hit gets a search result entity and is added to tweetList under a new
            // searchId.
            try
            {
                // fromIdからtoIdまでのツイートを結合
                foreach (TweetFileInfo fInfo in fileInfoList)
                {
                    // File names in the list are relative to the twAPData folder passed in.
                    string fileName = Path.Combine(recFolderPath, fInfo.FileName);
                    // When the only file lies entirely inside the range, its whole dictionary is
                    // used as is and no merging is done.
                    TweetDataEx.ReadFile(fileName, out tempTweetList);

                    // 取得できるデータの最初が、検索開始IDより大きい
                    if (tempTweetList.First().Key >= fromId)
                    {
                        // 取得できるデータの最後が、検索終了Idより小さい
                        if (tempTweetList.Last().Key <= toId)
                        {
                            // 対象ファイルが1ファイルの場合、既に必要な全てのツイートデータを取得しているとみなし、そのまま終了
                            if (fileInfoList.Count == 1)
                            {
                                oneFileTweetList = tempTweetList;
                                break;
                            }
                        }
                    }

                    // ２ファイル以上結合が必要な場合の処理
                    foreach (var tw in tempTweetList)
                    {
                        // Stops at the first key above toId, relying on each file's tweets being
                        // read in ascending key order.
                        if (tw.Key > toId)
                            break;

                        if (tw.Key >= fromId)
                        {
                            // A tweet found in more than one file is kept once, the first copy
                            // winning.
                            if (!oneFileTweetList.ContainsKey(tw.Key))
                            {
                                oneFileTweetList.Add(tw.Key, tw.Value);
                            }
                        }
                    }
                }

                // 取得可能なツイートが無い場合は抜ける
                if (oneFileTweetList.Count() == 0)
                {
                    // Returning without changing fromId makes the caller's loop end.
                    return;
                }

                // 一致チェック 開始ID
                fromId = oneFileTweetList.Last().Key;

                // fromId was moved to the last gathered key before matching, so the caller still
                // advances if matching stops on an exception; every gathered tweet counts as
                // examined, including those SkipCheck drops.
                foreach (var tempTweet in oneFileTweetList)
                {
                    mSearchTweetTotalCount++;

                    if (SkipCheck(tempTweet, true, true, true) == true)
                        continue;

                    // リツイートの場合はリツイート元の本文を検索対象とする
                    string searchTargetText = tempTweet.Value.retweeted_data == null ? tempTweet.Value.DecordText : tempTweet.Value.retweeted_data.DecordText;
                    // Only the first keyword is searched; with an empty keyword list the indexer
                    // throws, which the catch below logs, ending this pass.
                    strKeyword = searchKeyword[0];
                    hitPosList = CommonProc.SearchKeyword(searchTargetText, strKeyword, CommonProc.SearchOption.DEFAULT_SERCH_OPT);
                    // 検索ワードが含まれない場合はスキップ
                    if (hitPosList.Count == 0)
                    {
                        continue;
                    }

                    // With an empty exclusion list this step is skipped; otherwise only its first
                    // entry can exclude a tweet.
                    if (exclusion.Count > 0)
                    {
                        strKeyword = exclusion[0];
                        // The exclusion word is checked against the same text as the keyword,
                        // the decoded text of the retweeted original when there is one.
                        hitPosList = CommonProc.SearchKeyword(searchTargetText, strKeyword, CommonProc.SearchOption.DEFAULT_SERCH_OPT);

                        // 除外ワードが含まれる場合はスキップ
                        if (hitPosList.Count > 0)
                        {
                            continue;
                        }
                    }

                    // The global counter is incremented first, so searchIds start at 1 and keep
                    // rising across recordings, e.g. 3 hits in the first recording and 2 in the
                    // second give 1 to 3 and 4 to 5.
                    mHitTweetTotalCount++;

                    // A new entity replaces any earlier one on the tweet object and carries the
                    // recording's details into the result files.
                    tempTweet.Value.searchResultEntity = new TweetDataEx.SearchResultEntity();
                    tempTweet.Value.searchResultEntity.searchId = mHitTweetTotalCount;
                    tempTweet.Value.searchResultEntity.programName = recInfo.mProgramName;
                    tempTweet.Value.searchResultEntity.serviceName = recInfo.mServiceName;
                    tempTweet.Value.searchResultEntity.startTime = recInfo.mStartTime;
                    tempTweet.Value.searchResultEntity.svdPath = recInfo.mSvdPath;

                    tweetList.Add(mHitTweetTotalCount, tempTweet.Value);
                    // The per-program total must be non-zero before WriteSearchResultFile writes
                    // the program file.
                    mProgramTweet.mTotalCnt++;
                    mProgramTweet.mId++;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; tweetList keeps the hits that were added before
                // the failure.
                AppLog.OutLog(AppLog.LogLevel.Error, "    SearchTweetFileTimeLine() " + ex.ToString());
            }
        }
        /// <summary>
        /// Returns true when the tweet should be ignored: the author, or the retweeted author, is
        /// an NG user, the text or retweeted text contains an NG word, or the hashtags form an NG
        /// set. Each check runs only when its flag is set; any exception is logged and the tweet is
        /// not skipped.
        /// </summary>
        private bool SkipCheck(KeyValuePair<ulong, TweetDataEx> twt, bool NGUserCheck, bool NGKeywordCheck, bool MultiChannelCheck)
        {
            string class_name = GetType().FullName;
            string funcname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string trcInfo = string.Empty;

            try
            {
                string text;
                // NGユーザーチェック
                if (NGUserCheck)
                {
                    trcInfo = string.Format("NG User Check:[screenName={0}]", twt.Value.screenName);
                    // リツイートの場合はリツイート元のユーザーでチェック
                    text = twt.Value.retweeted_data == null ? twt.Value.screenName : twt.Value.retweeted_data.screenName;
                    if (TwCommon.hashTagCheckUtil.isNGUser(text))
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, String.Format("{0}.{1}() {2}\r\n    {3}", class_name, funcname, trcInfo, "Skip."));

                        return true;
                    }
                }

                // NGキーワードチェック
                // リツイートの場合はリツイート元の本文でチェック
                string text2;
                if (NGKeywordCheck)
                {
                    trcInfo = string.Format("NG Word Check:[DecordText={0}]", twt.Value.DecordText);
                    text2 = ((twt.Value.retweeted_data == null) ? twt.Value.DecordText : twt.Value.retweeted_data.DecordText);
                    if (TwCommon.hashTagCheckUtil.isNGWord(text2))
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, String.Format("{0}.{1}() {2}\r\n    {3}", class_name, funcname, trcInfo, "Skip."));
                        return true;
                    }
                }

                // 多重チャンネルチェック（マルチハッシュタグのチェック）
                if (MultiChannelCheck)
                {
                    trcInfo = string.Format("NG Ch Check:", new object[0]);
                    List<string> list = new List<string>();
                    // Each tag is wrapped as " #tag " before the check; the tweet's own hashtag
                    // entities are used, for retweets as well.
                    foreach (TweetDataEx.HashtagsEntity hash in twt.Value.hashtagsEntity)
                    {
                        list.Add(" #" + hash.text + " ");
                    }
                    trcInfo = trcInfo + "Count=" + list.Count().ToString() + ",ToArray=" + list.ToArray().ToString();
                    if (TwCommon.hashTagCheckUtil.IsNGHashTags(list.ToArray()))
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, String.Format("{0}.{1}() {2}\r\n    {3}", class_name, funcname, trcInfo, "Skip."));
                        return true;
                    }
                }                
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, String.Format("{0}.{1}() {2}\r\n    {3}", class_name, funcname, trcInfo, ex.ToString()));
            }

            return false;
        }
        #region キーワード検索の中断実行

        /// <summary>
        /// キーワード検索の中断処理
        /// </summary>
        /// <param name="isNotify">サーバ接続待ち中に遷移したならfalse</param>
        public void Cancel(bool isNotify)
        {
            // Acts only while the search thread is alive; the thread sees the flag between batches
            // in SearchFromRecFolder.
            if (mSearchThread != null && mSearchThread.IsAlive)
            {
                AppLog.OutLog(AppLog.LogLevel.Info, String.Format("{0}.{1} 検索中断受付(isNotify={2})", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, isNotify));
                mNotifyByCancel = isNotify;
                mSearchCancel = true;

                // With isNotify false the caller blocks until the thread ends and gets no further
                // notifications, the end one included.
                if (!isNotify)
                {
                    mSearchThread.Join();
                }
            }
        }

        /// <summary>
        /// 録画ツイート検索結果削除（保存フォルダ削除）
        /// </summary>
        public void RemoveSearchResult()
        {
            // Deletion is skipped while the search thread is alive; otherwise the whole result
            // folder is removed, program and whole-search results alike.
            bool ret = true;

            // スレッドが動作していない場合のみ処理
            if (mSearchThread != null && mSearchThread.IsAlive)
            {
                ret = false;
            }

            if (ret)
            {
                try
                {
                    if (System.IO.Directory.Exists(mSearchResultFolderPath))
                    {
                        // A recursive delete, tried once with no retry as in Initial; a failure is
                        // only logged.
                        System.IO.Directory.Delete(mSearchResultFolderPath, true);
                    }
                    else
                    {
                        AppLog.OutLog(AppLog.LogLevel.Warning, String.Format("{0}.{1} 出力フォルダがありません。 {2}", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, mSearchResultFolderPath));
                    }
                }
                catch (Exception ex)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, String.Format("{0}.{1} {2}", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString()));
                }
            }
        }

        #endregion キーワード検索の中断実行

        #region マネージャ本体仕掛中の状態管理メソッド

        /// <summary>
        /// マネージャ初期化
        /// </summary>
        /// <param name="RequestId">リクエストID</param>
        /// <returns>エラーコード</returns>
        public override AppConst.ErrCode StartTask(int RequestId)
        {
            string class_name = this.GetType().FullName;
            string funcname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string trcInfo = TwCommon.TwAppLogFmt(class_name, funcname, ">>ReqId[" + RequestId + "]");

            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, trcInfo);

            try
            {
                // The task list lock is held while the item is created and queued;
                // GetRecTweetResult takes the same lock, so it cannot start its work before this
                // method releases it.
                System.Threading.Monitor.Enter(this.mTaskItemList);
                try
                {
                    //最新設定状態をReloadし検索メソッドの設定値を更新
                    TwCommon.ReloadConfig();
                    TwCommon.hashTagCheckUtil.Refresh();

                    mAppSrchDataId = RequestId;

                    //共通情報抽出
                    TwitterAPControlData twit_data_cotrol = TwitterAPControlData.GetInstance();
                    // Search data for this request is read from the shared control data and handed
                    // to the new task item.
                    AppData.SearchTweetData appSrchData = twit_data_cotrol.GetSearchTweetData(RequestId);

                    //マネージャ要求情報割り当て
                    TwMngItemRecTweetSearch taskItem = new TwMngItemRecTweetSearch(RequestId, appSrchData);

                    //マネージャ本体通知先処理メソッドの登録
                    taskItem.RegistNtfTaskChangeFunction(mNotifyChangeFunction);
                    // The change and end functions come from base class fields and are registered
                    // before the item is queued.
                    taskItem.RegistNotifyTaskEndFunction(mNotifyEndFunction);

                    //マネージャ本体中のタスク一時保存
                    mTaskItemList.Add(taskItem);

                    //一時保存した情報参照し処理を継続
                    dlgExecuteResult longtask_delegate = GetRecTweetResult;
                    AsyncCallback allback_function = executeResultEndCallback;
                    // Runs GetRecTweetResult on a thread pool thread; the delegate is passed as
                    // the state so executeResultEndCallback can call EndInvoke on it.
                    longtask_delegate.BeginInvoke(taskItem, allback_function, longtask_delegate);
                }
                catch (Exception ex)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, string.Format("{0}.{1} {2}", class_name, funcname, ex.ToString()));
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this.mTaskItemList);
            }

            // NoError is returned even when setup failed, since the exception was caught and
            // logged above.
            return AppConst.ErrCode.NoError;
        }

        /// <summary>
        /// マネージャ更新
        /// </summary>
        /// <param name="RequestId">リクエストID</param>
        /// <param name="updateType">更新種別</param>
        /// <returns>エラーコード</returns>
        public override AppConst.ErrCode UpdateTask(int RequestId, UpdateType updateType)
        {
            string class_name = this.GetType().FullName;
            string funcname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string trcInfo = TwCommon.TwAppLogFmt(class_name, funcname, ">>ReqId[" + RequestId + "]");

            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, trcInfo);

            try
            {
                // Queues UpdateRecTweetResult asynchronously with the base class EndCallback1;
                // Err0001 is returned only if queuing itself throws.
                dlgEndWait1 longtask_delegate = UpdateRecTweetResult;
                AsyncCallback allback_function = EndCallback1;
                longtask_delegate.BeginInvoke(RequestId, allback_function, longtask_delegate);
                return AppConst.ErrCode.NoError;
            }
            catch
            {
                return AppConst.ErrCode.Err0001;
            }
        }

        /// <summary>
        /// Completes the asynchronous GetRecTweetResult call; EndInvoke rethrows any exception from
        /// it, which is logged here.
        /// </summary>
        private void executeResultEndCallback(IAsyncResult ar)
        {
            try
            {
                dlgExecuteResult del = (dlgExecuteResult)ar.AsyncState;
                del.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "Error(AsyncCb):" + ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
            }
        }

        /// <summary>
        /// 録画ツイート取得出力
        /// </summary>
        /// <param name="inTaskItem">タスクで使用するデータ</param>
        protected void GetRecTweetResult(TwMngItemBase inTaskItem)
        {
            // Loads the task item's tweets and merges them into the application list under the
            // task list lock, then raises a change. It is entered from StartTask's asynchronous
            // call and from UpdateRecTweetResult, which already holds the lock; Monitor is
            // reentrant, so the nested Enter succeeds.
            string class_name = this.GetType().FullName;
            string funcname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string trcInfo = TwCommon.TwAppLogFmt(class_name, funcname, inTaskItem.mAppSrchDataId, "");

            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, trcInfo);

            TwMngItemRecTweetSearch taskItem = inTaskItem as TwMngItemRecTweetSearch;
            TwNotifyParam notifyParam = new TwNotifyParam();
            System.Threading.Monitor.Enter(this.mTaskItemList);
            // Exceptions in this block are swallowed without a log; only the lock is released.
            try
            {
                // A task marked for exit is left as it is.
                if (taskItem.mExitFlag)
                    return;
                // Every inner list is emptied before loading; after the merge only innerAll is
                // cleared again, leaving the other loaded lists in place.
                taskItem.ClearTweetInnerList(inner: true, innerAll: true, innerAd: true, innerAdAll: true);
                taskItem.LoadInnerList();
                taskItem.MergeTweetToAppList();
                taskItem.ClearTweetInnerList(inner: false, innerAll: true, innerAd: false, innerAdAll: false);
                // The change flag is raised before the registered change function is called.
                taskItem.mReqNtfChg = true;
                taskItem.CallNtfTaskChange();

                trcInfo = TwAppLogFmt(class_name, funcname, "end.");
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, trcInfo);
            }
            catch
            {
            }
            finally
            {
                System.Threading.Monitor.Exit(this.mTaskItemList);
            }
        }
        /// <summary>
        /// マネージャ内部バッファから指定のリクエストIDの参照を取得する。
        /// </summary>
        /// <param name="RequestId">検索対象のリクエストID</param>
        /// <param name="iTaskItemList">リクエストIDを検索する検索対象のリスト</param>
        /// <returns>対象の参照（存在しない場合はnull）</returns>
        protected TwMngItemBase GetTaskItemRef(int RequestId, List<TwMngItemBase> iTaskItemList)
        {
            //対象の参照取得
            for (int i = 0; i < iTaskItemList.Count; i++)
            {
                // A linear scan: the first item with this request id is returned, and null means
                // no item matches.
                if (iTaskItemList[i].mAppSrchDataId == RequestId)
                {
                    return iTaskItemList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// 録画ツイート結果更新
        /// </summary>
        /// <param name="RequestId">タスクで使用するデータ</param>
        protected void UpdateRecTweetResult(int RequestId)
        {
            // Refreshes a queued task's search settings from the current control data and reruns
            // GetRecTweetResult for it under the task list lock; a missing or exiting task is
            // logged and left alone.
            string class_name = this.GetType().FullName;
            string funcname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string trcInfo = TwCommon.TwAppLogFmt(class_name, funcname, RequestId, "");

            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, trcInfo);

            TwMngItemRecTweetSearch taskItem = null;
            TwNotifyParam notifyParam = new TwNotifyParam();
            try
            {
                System.Threading.Monitor.Enter(this.mTaskItemList);
                try
                {
                    trcInfo = TwAppLogFmt(class_name, funcname, "▼Monitor.Enter");
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Debug, trcInfo);
                    //対象の参照取得
                    taskItem = (TwMngItemRecTweetSearch)GetTaskItemRef(RequestId, this.mTaskItemList);
                    // The direct cast above throws if the item is not a TwMngItemRecTweetSearch,
                    // and the outer catch swallows that exception.
                    if (taskItem == null)
                    {
                        trcInfo = TwCommon.TwAppLogFmt(class_name, funcname, RequestId, "対象タスクが（すでに）存在しません");
                        twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, trcInfo);
                        return;
                    }
                    if (taskItem.mExitFlag)
                    {
                        trcInfo = TwCommon.TwAppLogFmt(class_name, funcname, RequestId, "終了要求検出");
                        twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, trcInfo);
                        return;
                    }

                    //最新情報の再取得
                    TwitterAPControlData twit_data_cotrol = TwitterAPControlData.GetInstance();
                    AppData.SearchTweetData appSrchData = taskItem.mAppSrchData;
                    // A clone of the latest search data replaces the item's copy, and
                    // SetSearchParam applies it before the tweets are loaded again.
                    taskItem.mAppSrchData = twit_data_cotrol.GetSearchTweetData(RequestId).Clone();
                    taskItem.SetSearchParam();

                    GetRecTweetResult(taskItem);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this.mTaskItemList);
                }
            }
            catch
            {
            }
        }

        #endregion マネージャ本体仕掛中の状態管理メソッド
    }
}
