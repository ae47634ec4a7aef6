/*
 * Runs one timeline task for a search entry. It picks a task kind from the entry's type and
 * status, then sets up the search window, the record or time-shift folder, the file index and
 * named global mutexes. Live tasks pass fetched tweets to the shared app data. Playback kinds
 * reload saved XML tweet files into mInnerTweetAllList. Recording kinds add fetched tweets to that
 * same buffer and write it out in fixed-size files, with an index kept in mFileInfoList. File and
 * index work runs under mAccCtrlMutex, and the record-tag XML is guarded by a static named mutex
 * plus a cache keyed on the file's path and last-write time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.Model.TweetList;
using twitterAPforSV.Model.json;

namespace twitterAPforSV.Model
{
    /// <summary>
    /// ツイート検索情報の監視管理クラスの
    /// タイムラインタスク管理情報
    /// </summary>
    public class TwMngItemTimeLine : twitterAPforSV.Model.TwMngItemBase
    {
        /// <summary>
        /// File name of the record-tag XML inside a twAPData folder. SaveRecordTag,
        /// UpdateUseRecordTag, LoadRecordTag and CheckTagFilter all build their path from it.
        /// </summary>
        private const string REC_TAG_DATA = "RecordTagData.xml";
        /// <summary>
        /// Name of the system mutex created at type load for mRecTagAccessMutex. Because the mutex
        /// is named, every instance of this class and any other process opening the same name share
        /// one lock on record-tag file access.
        /// </summary>
        private const string MUTEX_TWITTERAP_RECTAG_ACCESS = "TwitterAP For SmartVision Record Tag Access";

        #region 1.プロパティ系
        /// <summary>
        /// The setter derives five values from one base path. For value D:\rec it stores
        /// D:\rec\twAPData, the image folder D:\rec\twAPData\Img, and two mutex names keyed on the
        /// twAPData path. The getter therefore returns the twAPData folder, not the value that was
        /// assigned.
        /// </summary>
        public string SaveDirRecord
        {
            get => mSaveDirRecord;
            set
            {
                // An empty value clears every derived field, so a task kind with no record folder
                // keeps no path or mutex name left over from an earlier assignment.
                if (string.IsNullOrEmpty(value))
                {
                    mSvdPath = string.Empty;
                    mSaveDirRecord = string.Empty;
                    mSaveDirRecordImg = string.Empty;
                    mAccCtrlRecPlayingMutexName = string.Empty;
                    mUseDirRecLvMutexName = string.Empty;
                }
                else
                {
                    // The SVD path is built from the raw value, not from the twAPData subfolder.
                    // FlashInnerAll hands it to mDlgSetTweetCnt when recording ends.
                    mSvdPath = MarshalTool.ToSvdFilePath(value);
                    mSaveDirRecord = mSaveDirRecord =  Path.Combine(value, "twAPData");
                    mSaveDirRecordImg = Path.Combine(value, "twAPData\\Img");
                    // Both names come from MakePathKeyName applied to the same twAPData path. Any
                    // task pointed at the same folder therefore opens the same named access mutex
                    // and usage mutex.
                    mAccCtrlRecPlayingMutexName = string.Format("TwAP_ACC_LV_{0}", TwCommon.MakePathKeyName(mSaveDirRecord));
                    mUseDirRecLvMutexName = string.Format("TwAP_USE_LV_{0}", TwCommon.MakePathKeyName(mSaveDirRecord));
                }
            }
        }
        public string SvdFilePath
        {
            get => mSvdPath;
        }
        public string SaveDirRecordImg
        {
            get => mSaveDirRecordImg;
        }
        public string AccCtrlRecPlayingMutexName
        {
            get => mAccCtrlRecPlayingMutexName;
        }
        public string UseDirRecLvMutexName
        {
            get => mUseDirRecLvMutexName;
        }

        /// <summary>
        /// Works like SaveDirRecord but for the time-shift folder. It yields no image folder and no
        /// SVD path, and its mutex names use the TS prefixes, so they never clash with the
        /// record-folder names for the same path.
        /// </summary>
        public string SaveDirTsRecord
        {
            get => mSaveDirTsRecord;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    mSaveDirTsRecord = string.Empty;
                    mAccCtrlTSRecPlayingMutexName = string.Empty;
                    mUseDirRecTsMutexName = string.Empty;
                }
                else
                {
                    mSaveDirTsRecord = Path.Combine(value, "twAPData");
                    mAccCtrlTSRecPlayingMutexName = string.Format("TwAP_ACC_TS_{0}", TwCommon.MakePathKeyName(mSaveDirTsRecord));
                    mUseDirRecTsMutexName = string.Format("TwAP_USE_TS_{0}", TwCommon.MakePathKeyName(mSaveDirTsRecord));
                }
            }
        }
        public string AccCtrlTSRecPlayingMutexName
        {
            get => mAccCtrlTSRecPlayingMutexName;
        }
        public string UseDirRecTsMutexName
        {
            get => mUseDirRecTsMutexName;
        }
        #endregion

        #region 2.フィールド系

        #region 2.1.IS-API検索条件

        /// <summary>
        /// Stays true for Live and the three recording kinds. SetInitParam sets it to false for the
        /// three playback kinds.
        /// </summary>
        public bool mOnline = true;                                      // IS-API検索条件 オンライン

        #endregion


        #region 2.2.IS-API検索条件(タスク内制御用)
        /// <summary>
        /// Public so callers can set it; this class itself neither reads nor writes it.
        /// </summary>
        public string mAddKeywordNew = string.Empty; // 追加の検索キーワード抜出用
        /// <summary>
        /// Filled only by AddTweetInnerListAddKey, which drops duplicate ids. In Live mode
        /// MergeTweetToAppList copies it into app data without filtering. The innerAd flag of the
        /// clear methods empties it.
        /// </summary>
        protected TweetList.TweetDictionary<ulong, TweetList.TweetDataEx> mInnerTweetListAddKey = new TweetList.TweetDictionary<ulong, TweetList.TweetDataEx>();// タスク内保持用のツイートリスト

        #endregion

        #region 3.Twitter APIの抜き取り条件
        /// <summary>
        /// データ抜き取り最大数
        /// </summary>
        public int? mMaxCount = default(int?);
        /// <summary>
        /// Subtracted from the start time to give mSinceDt. The live default comes from
        /// TimeLineBackTimeLive; the playback and recording kinds reset it to zero.
        /// </summary>
        public TimeSpan? mRewindTime = default(TimeSpan?);              // 過去ツイートの取得範囲
        /// <summary>
        /// SkipCheck drops any tweet strictly older than this value when loading saved files.
        /// </summary>
        public DateTime? mSinceDt = default(DateTime?);                 // 検索開始を指定日付以降のツイートに限定
        public ulong? mSinceId = default(ulong?);                       // 検索開始を指定ID以上のツイートに限定

        // プレイ(Playing)モード時の検索条件
        public TaskType mTaskType;                                      // タスク種別
        /// <summary>
        /// Decides in LoadInnerList whether saved files are read around a time
        /// (LoadInnerListByTime) or around a tweet id (LoadInnerListFuture or LoadInnerListPast).
        /// </summary>
        public PlayingSearchMode mPlayingSearchMode = PlayingSearchMode.byTime;	// プレイ開始位置時刻/ID
        public DateTime mPlayingSearchTime;                             // プレイ指定開始時刻
        public ulong mPlayingSearchTweetID;                             // プレイ指定ツイートID
        /// <summary>
        /// Only read when mPlayingSearchMode is ById. Time-based loading reads in both directions.
        /// </summary>
        public SerchDirection mPlayingSearchDirection = SerchDirection.FUTURE; // プレイ指定方向
        /// <summary>
        /// Becomes the five-digit counter in TWA file names built by MakeFileName. For example, 3
        /// gives the prefix TWA00003.
        /// </summary>
        public int mAddKeywordFileId;                     // 追加キーワード検索のファイル連番

        // 共通
        private TweetFileInfoList mFileInfoList;                        // 保存ファイルの管理情報
        /// <summary>
        /// Obtained in SetInitParam for all six playback and recording kinds, and left unassigned
        /// for Wait and Live. LoadInnerList, MergeInnerAllAndSave, FlashInnerAll and
        /// DeleteOldTweetFile wait on it and release it in a finally block, so index and file
        /// changes from tasks sharing the folder do not interleave.
        /// </summary>
        protected Mutex mAccCtrlMutex;                          // LiveViewアクセスmutex
        /// <summary>
        /// Created with GetNewGlobalMutex only by the three recording kinds, which abort
        /// construction if it comes back null. Dispose closes it together with the access mutex.
        /// </summary>
        protected Mutex mUseDirRecMutex;                        // 利用情報通知mutex
        /// <summary>
        /// Counts tweets written to files. MergeInnerAllAndSave adds each full chunk, and
        /// FlashInnerAll adds the final remainder and reports the total at RecordEnd.
        /// </summary>
        protected uint mTweetCnt = 0;                                   // ツイート数をカウント

        #endregion
        #region 4. 記録状況系
        /// <summary>
        /// The folder that the file index, the loaders and the writers all work in. It is the
        /// record folder for Playing and Recoding, and the time-shift folder for the other four
        /// file-using kinds.
        /// </summary>
        public string mRecordDirPathName = string.Empty;				// 保存先フォルダ
        // 管理フォルダ
        protected string mSaveDirRecord = string.Empty;          // 保存先ディレクトリ
        protected string mSaveDirRecordImg = string.Empty;          // 保存先ディレクトリ
        protected string mSaveDirTsRecord = string.Empty;              // 保存先ディレクトリ(タイムシフト)

        protected string mAccCtrlRecPlayingMutexName = string.Empty;               // LiveView保存アクセスmutex名
        protected string mAccCtrlTSRecPlayingMutexName = string.Empty;               // タイムシフト保存アクセスmutex名
        protected string mUseDirRecLvMutexName = string.Empty;                         // LiveView保存利用中通知mutex名
        protected string mUseDirRecTsMutexName = string.Empty;                     // タイムシフト保存利用中通知mutex名
        protected string mSvdPath = string.Empty;
        // 記録終了
        public DlgSetTweetCnt mDlgSetTweetCnt = null;
        public bool mIsRecordEnd = false;               // 記録完了時はtrue
        public bool mSearchedAccount = false;

        #endregion

        #endregion

        #region 5.インターフェース定義
        /// <summary>
        /// All real setup happens in SetInitParam, so construction can throw ArgumentException
        /// (from judgeType) or InvalidOperationException (when a usage mutex cannot be created).
        /// </summary>
        public TwMngItemTimeLine(int id, AppData.SearchTweetData appSrchData) :
            base(id, appSrchData)
        {
            // 2. 抜き取り条件
            SetInitParam(appSrchData);

        }
        /// <summary>
        /// First sets live defaults and the start time, then overrides them per task kind. With a
        /// rewind of 30 minutes and a start of 12:00, a Live task gets mSinceDt 11:30. The playback
        /// and recording kinds set the rewind to zero, so their mSinceDt is 12:00.
        /// </summary>
        public void SetInitParam(AppData.SearchTweetData appSrchData)
        {
            string selfNm = MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;
            string logBuf = string.Empty;

            mMaxCount = TwCommon.TimeLineBackCountLive;
            mRewindTime = TwCommon.TimeLineBackTimeLive;
            DateTime dt = appSrchData.startTime;
            // DateTime.MinValue marks an unset start. Subtracting a positive rewind from it would
            // throw ArgumentOutOfRangeException, so the current time is used instead.
            if (dt == DateTime.MinValue)
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("startTimeが不正→現在時刻に補正"));
                AppLog.OutLog(AppLog.LogLevel.Warning, logBuf);
                dt = DateTime.Now;
            }

            mSinceDt = dt - mRewindTime;
            mSinceId = null;
            // mInterval is the base-class polling period that CheckInterval compares against.
            mInterval = TwCommon.TimeLineCheckIntervalFore; // ver3.3 監視間隔 (過去モード以外は前面)
            mOnline = true;                     // ver3.3 IS-API検索条件 オンライン


            // 10. 記録利用情報
            mTaskType = judgeType(appSrchData);
            // プレイ検索の条件読み込み
            SetPlaySearchParam();
            mTweetCnt = 0;

            // Unknown values fall into the Wait case. Wait and Live both keep the defaults above
            // and assign no folder, file index or mutex.
            switch (mTaskType)
            {
                default:
                case TaskType.Wait:
                    // 待機するのでここでは何もしない
                    break;

                case TaskType.Live:
                    break;

                // Playback reads the record folder. It takes only the access mutex, because
                // nothing is written, and explicitly sets no usage mutex.
                case TaskType.Playing:
					// 3. 抜き取り条件
					mMaxCount = null;
                    mRewindTime = new TimeSpan(0, 0, 0);
                    mSinceDt = dt - mRewindTime;
                    mSinceId = null;
                    mInterval = TwCommon.TimeLineCheckIntervalFore; // ver3.3 監視間隔 (過去モード以外は前面)
                    SaveDirRecord = appSrchData.recodingFilePath;
                    SaveDirTsRecord = "";      // ver3.3 TS未使用
                    mRecordDirPathName = SaveDirRecord;
                    mFileInfoList = new TweetFileInfoList(mRecordDirPathName);
                    mAccCtrlMutex = TwCommon.GetGlobalMutex(AccCtrlRecPlayingMutexName, false);
                    mUseDirRecMutex = null;
                    // Clears the extra hashtag on the search-data object that was passed in. Only
                    // the app's own display uses it; nothing is recorded.
                    appSrchData.addHushTag = "";    // アプリ内表記のみで記録には記録しない
                    mOnline = false;                // IS-API検索条件 オンライン
                    break;

                // Reads only from the time-shift folder. CheckTsKeepTime moves the start forward
                // so playback never begins before the retention window.
                case TaskType.TimeShiftPlay:
					// 3. 抜き取り条件
					mMaxCount = null;
					mRewindTime = new TimeSpan(0, 0, 0);
					mSinceDt = dt - mRewindTime;
                    mSinceDt = CheckTsKeepTime(mSinceDt);
                    mSinceId = null;
                    mInterval = TwCommon.TimeLineCheckIntervalFore; // ver3.3 監視間隔 (過去モード以外は前面)
                    // With SaveDirRecord empty, the loaders' Path.Combine(SaveDirRecord,
                    // iconFileLocalPath) returns the stored relative icon path unchanged.
                    SaveDirRecord = "";      // ver3.3 TSのみプレイの場合は記録先は無し
                    SaveDirTsRecord = appSrchData.addHushTagFilePath;
                    mRecordDirPathName = SaveDirTsRecord;
                    mFileInfoList = new TweetFileInfoList(mRecordDirPathName);
                    mAccCtrlMutex = TwCommon.GetGlobalMutex(AccCtrlTSRecPlayingMutexName, false);
                    mOnline = false;                     // ver3.3 IS-API検索条件 オンライン
                    break;

                // Both folders are set, but reading goes through the time-shift folder and its
                // access mutex. SaveDirRecord is still used for icon paths and the image folder.
                case TaskType.TimeShiftAndRecodingPlay:
					// 3. 抜き取り条件
					mMaxCount = null;
                    mRewindTime = new TimeSpan(0, 0, 0);
                    mSinceDt = dt - mRewindTime;
                    mSinceId = null;
                    mInterval = TwCommon.TimeLineCheckIntervalFore; // ver3.3 監視間隔 (過去モード以外は前面)
                    SaveDirRecord = appSrchData.recodingFilePath;
                    SaveDirTsRecord = appSrchData.addHushTagFilePath;
                    mRecordDirPathName = SaveDirTsRecord;
                    mFileInfoList = new TweetFileInfoList(mRecordDirPathName);
                    mAccCtrlMutex = TwCommon.GetGlobalMutex(AccCtrlTSRecPlayingMutexName, false);
                    mOnline = false;                     // ver3.3 IS-API検索条件 オンライン
                    break;

                // The only kind that uses the background polling interval. It writes into the
                // record folder and must hold the record usage mutex.
                case TaskType.Recoding:
                    // 3. 抜き取り条件
                    mMaxCount = null;
                    mRewindTime = new TimeSpan(0, 0, 0);
                    mSinceDt = dt - mRewindTime;
                    mSinceId = null;
                    mInterval = TwCommon.TimeLineCheckIntervalBack; // ver3.3 監視間隔
                    SaveDirRecord = appSrchData.recodingFilePath;   // ver3.3 
                    SaveDirTsRecord = "";      // ver3.3 
                    mRecordDirPathName = SaveDirRecord;
                    mFileInfoList = new TweetFileInfoList(mRecordDirPathName);
                    mAccCtrlMutex = TwCommon.GetGlobalMutex(AccCtrlRecPlayingMutexName, false);
                    // A null result is treated as failure and the exception ends construction. The
                    // access mutex obtained just above stays in the field for Dispose to close.
                    mUseDirRecMutex = TwCommon.GetNewGlobalMutex(UseDirRecLvMutexName);
                    if (mUseDirRecMutex == null)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error, "保存利用通知mutexを取得できません(R)）");
                        throw new InvalidOperationException("保存利用通知mutexを取得できません(R)）");
                    }
                    mOnline = true;                     // ver3.3 IS-API検索条件 オンライン
                    break;

                // Records into the time-shift folder only. Its start is clamped to the retention
                // window like TimeShiftPlay.
                case TaskType.TimeShiftRecord:
                    // 3. 抜き取り条件
                    mMaxCount = null;
                    mRewindTime = new TimeSpan(0, 0, 0);
                    mSinceDt = dt - mRewindTime;
                    mSinceDt = CheckTsKeepTime(mSinceDt);
                    mSinceId = null;
                    mInterval = TwCommon.TimeLineCheckIntervalFore; // ver3.3 監視間隔 (過去モード以外は前面)
                    SaveDirRecord = "";                             // ver3.3 記録先はTSのみ
                    SaveDirTsRecord = appSrchData.addHushTagFilePath;
                    mRecordDirPathName = SaveDirTsRecord;
                    mFileInfoList = new TweetFileInfoList(mRecordDirPathName);
                    mAccCtrlMutex = TwCommon.GetGlobalMutex(AccCtrlTSRecPlayingMutexName, false);
                    mUseDirRecMutex = TwCommon.GetNewGlobalMutex(UseDirRecTsMutexName);
                    if (mUseDirRecMutex == null)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error, "保存利用通知mutexを取得できません(TS)）");
                        throw new InvalidOperationException("保存利用通知mutexを取得できません(TS)）");
                    }
                    mOnline = true;                     // ver3.3 IS-API検索条件 オンライン
                    break;

                // Writes into the time-shift folder and holds the time-shift usage mutex.
                // SaveDirRecord is still set, so SaveRecordTag and the image folder point at the
                // record folder.
                case TaskType.TimeShiftAndRecodingRecord:
                    // 3. 抜き取り条件
                    mMaxCount = null;
                    mRewindTime = new TimeSpan(0, 0, 0);
                    mSinceDt = dt - mRewindTime;
                    mSinceId = null;
                    mInterval = TwCommon.TimeLineCheckIntervalFore; // ver3.3 監視間隔 (過去モード以外は前面)
                    SaveDirRecord = appSrchData.recodingFilePath;
                    SaveDirTsRecord = appSrchData.addHushTagFilePath;
                    mRecordDirPathName = SaveDirTsRecord;
                    mFileInfoList = new TweetFileInfoList(mRecordDirPathName);
                    mAccCtrlMutex = TwCommon.GetGlobalMutex(AccCtrlTSRecPlayingMutexName, false);
                    mUseDirRecMutex = TwCommon.GetNewGlobalMutex(UseDirRecTsMutexName);
                    if (mUseDirRecMutex == null)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error, "保存利用通知mutexを取得できません(TS)）");
                        throw new InvalidOperationException("保存利用通知mutexを取得できません(TS)）");
                    }
                    mOnline = true;                     // ver3.3 IS-API検索条件 オンライン
                    break;
            }
        }

        /// <summary>
        /// Returns whichever is later, the input or now minus the time-shift retention period. With
        /// 24 hours retention at 10:00, an input of 08:00 the previous day becomes 10:00 the
        /// previous day, while 09:00 today is kept. A null input is returned unchanged.
        /// </summary>
        public static DateTime? CheckTsKeepTime(DateTime? inSinceDt)
        {
            // タイムシフト保持制限を超過する場合、その日時に設定する
            DateTime keepTimeLimit = DateTime.Now - TwCommon.TimeLineKeepTimeTmSh;
            if (inSinceDt.HasValue && DateTime.Compare(keepTimeLimit, inSinceDt.Value) > 0)
            {
                return keepTimeLimit;
            }
            else
            {
                return inSinceDt;
            }
        }

        /// <summary>
        /// The tweet-id test runs after the time test, so if both modes report true, ById wins.
        /// Within ById, FUTURE is checked last and wins over PAST. If neither mode matches, the
        /// field defaults stay: byTime, FUTURE and a default start time.
        /// </summary>
        public void SetPlaySearchParam()
        {
            try
            {
                if (mAppSrchData.PlaySearchModePlayTime())
                {
                    mPlayingSearchMode = PlayingSearchMode.byTime;
                    mPlayingSearchTime = mAppSrchData.playingSearchTime;
                }

                if (mAppSrchData.PlaySearchModeTweetID())
                {
                    mPlayingSearchMode = PlayingSearchMode.ById;
                    mPlayingSearchTweetID = mAppSrchData.playingSearchTweetID;
                    if (mAppSrchData.PlaySearchTweetIDPast())
                    {
                        mPlayingSearchDirection = SerchDirection.PAST;
                    }
                    if (mAppSrchData.PlaySearchTweetIDFuture())
                    {
                        mPlayingSearchDirection = SerchDirection.FUTURE;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception leaves whatever was already assigned before it and is otherwise
                // ignored.
                ;
            }
        }

        /// <summary>
        /// タスク種別判定
        /// </summary>
        /// <param name="appSrchData"></param>
        /// <returns></returns>
        public static TaskType judgeType(AppData.SearchTweetData appSrchData)
        {
            string selfNm = MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;
            string logBuf = "";

            // Live is the starting value, but every path below either assigns a kind, returns Wait
            // or throws ArgumentException. Type Play maps statuses to Live, Playing or a
            // time-shift play kind; every other type maps to recording kinds.
            TaskType taskType = TaskType.Live;
            switch (appSrchData.type)
            {
                case AppConst.SearchType.Play:
                    switch (appSrchData.status)
                    {
                        // Returns before the closing Info log, so a Wait result is never logged.
                        case AppConst.SVStatus.Wait:
                            // 待機は戻ったときの状態で再生する. 
                            // その為、ここでは再生しない情報を返却
                            return TaskType.Wait;
                        case AppConst.SVStatus.Live:
                            taskType = TaskType.Live;
                            break;
                        case AppConst.SVStatus.Playing:
                            taskType = TaskType.Playing;
                            break;
                        case AppConst.SVStatus.Recoding:
                            // Recording status under a Play request is rejected without a log
                            // line, unlike the two cases below.
                            throw new ArgumentException();
                        case AppConst.SVStatus.TimeShift:
                            // Compares the two path strings by value. Equal strings (for example
                            // both D:\a) mean a time-shift-only task; different strings mean
                            // record and time-shift folders are both in use.
                            if (appSrchData.recodingFilePath != appSrchData.addHushTagFilePath)
                            {
                                taskType = TaskType.TimeShiftAndRecodingPlay;
                            }
                            else
                            {
                                taskType = TaskType.TimeShiftPlay;
                            }
                            break;
                        case AppConst.SVStatus.TimeShiftAndRecoding:
                            logBuf = TwCommon.TwAppLogFmt(selfNm, selfMethodNm, string.Format("In:[{0}-{1}]", ((AppConst.SearchType)appSrchData.type).ToString(), ((AppConst.SVStatus)appSrchData.status).ToString()));
                            AppLog.OutLog(AppLog.LogLevel.Info, logBuf);
                            throw new ArgumentException();
                        default:
                            logBuf = TwCommon.TwAppLogFmt(selfNm, selfMethodNm, string.Format("In:[{0}-{1}]", ((AppConst.SearchType)appSrchData.type).ToString(), ((AppConst.SVStatus)appSrchData.status).ToString()));
                            AppLog.OutLog(AppLog.LogLevel.Info, logBuf);
                            throw new ArgumentException();
                    }
                    break;
                // Any search type other than Play is treated as a recording request, so Live and
                // Playing statuses are rejected here.
                default:
                    switch (appSrchData.status)
                    {
                        case AppConst.SVStatus.Wait:
                            // 待機は戻ったときの状態で再生する. 
                            // その為、ここでは再生しない情報を返却
                            return TaskType.Wait;
                        case AppConst.SVStatus.Live:
                            throw new ArgumentException();
                        case AppConst.SVStatus.Playing:
                            throw new ArgumentException();
                        case AppConst.SVStatus.Recoding:
                            taskType = TaskType.Recoding;
                            break;
                        case AppConst.SVStatus.TimeShift:
                            if (appSrchData.recodingFilePath != appSrchData.addHushTagFilePath)
                            {
                                taskType = TaskType.TimeShiftAndRecodingRecord;
                            }
                            else
                            {
                                taskType = TaskType.TimeShiftRecord;
                            }
                            break;
                        case AppConst.SVStatus.TimeShiftAndRecoding:
                            logBuf = TwCommon.TwAppLogFmt(selfNm, selfMethodNm, string.Format("In:[{0}-{1}]", ((AppConst.SearchType)appSrchData.type).ToString(), ((AppConst.SVStatus)appSrchData.status).ToString()));
                            AppLog.OutLog(AppLog.LogLevel.Info, logBuf);
                            throw new ArgumentException();
                        default:
                            logBuf = TwCommon.TwAppLogFmt(selfNm, selfMethodNm, string.Format("In:[{0}-{1}]", ((AppConst.SearchType)appSrchData.type).ToString(), ((AppConst.SVStatus)appSrchData.status).ToString()));
                            AppLog.OutLog(AppLog.LogLevel.Info, logBuf);
                            throw new ArgumentException();
                    }
                    break;
            }

            // Logs the input pair and the chosen kind, which is the only record of how the task
            // was classified.
            logBuf = TwCommon.TwAppLogFmt(selfNm, selfMethodNm, string.Format("In:[{0}-{1}]Out:[{2}]", ((AppConst.SearchType)appSrchData.type).ToString(), ((AppConst.SVStatus)appSrchData.status).ToString(), ((TaskType)taskType).ToString()));
            AppLog.OutLog(AppLog.LogLevel.Info, logBuf);

            return taskType;
        }

        /// <summary>
        /// 検索実施判定
        /// 3.更新間隔(min)を経過しているか確認する。
        /// </summary>
        /// <param name="checkTime"></param>
        /// <returns></returns>
        public override bool CheckInterval(DateTime checkTime)
        {
            string selfNm = GetType().FullName;
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;

            // mIntervalExecFlag gates all polling and mExecNow forces an immediate run. Both come
            // from the base class.
            if (mIntervalExecFlag)
            {
                if (mExecNow)
                {
                    return true;
                }

                // When any recording task exists, the background interval replaces this task's own
                // interval. For example, with mInterval 10 s, a background interval of 60 s and a
                // recording task present, a run 30 s after the last one returns false.
                TimeSpan chkLimt = mInterval;
                // 記録タスクが存在する場合は、バックグラウンドの監視間隔を使う
                if (TwManagerTimeLine.IsExistRecordTask())
                {
                    chkLimt = TwCommon.TimeLineCheckIntervalBack;
                }

                // Elapsed time since the last run recorded in the base class; an interval exactly
                // reached counts as due.
                TimeSpan timeSpan = checkTime - mLastExecDt;
                if (timeSpan >= chkLimt)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 内部バッファをクリア
        /// </summary>
        /// <returns></returns>
        public virtual AppConst.ErrCode ClearTweetInnerList(bool inner, bool innerAll, bool innerAd, bool innerAdAll)
        {
            // The inner flag goes through the base class's clear routine, whereas
            // ClearOnlyTweetInnerList clears mInnerTweetList directly. Otherwise the two methods
            // behave the same.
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
                mInnerTweetAllList.Clear();
            }

            return AppConst.ErrCode.NoError;
        }

        /// <summary>
        /// 内部バッファをクリア
        /// </summary>
        /// <returns></returns>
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
                mInnerTweetAllList.Clear();
            }

            return AppConst.ErrCode.NoError;
        }

        /// <summary>
        /// ツイート情報を追加キーワード用の内部リストに追加
        /// </summary>
        /// <param name="jsTweet"></param>
        /// <returns></returns>
        public virtual ulong AddTweetInnerListAddKey(ResultItem jsTweet)
        {
            // The cast to TweetUserTimeLine throws InvalidCastException for any other result type.
            // When the id is already present, the first stored copy is kept, but the id is still
            // returned.
            TweetDataEx newTweet = new TweetDataEx((TweetUserTimeLine)jsTweet);
            if (!mInnerTweetListAddKey.ContainsKey(newTweet.id))
            {
                mInnerTweetListAddKey.Add(newTweet.id, newTweet);
            }
            return newTweet.id;
        }

        /// <summary>
        /// 保存データ読み込み
        ///   保存先から、条件に合致する最新データを読み込む
        /// </summary>
        public virtual AppConst.ErrCode LoadInnerList()
        {
            string selfNm = GetType().FullName;
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;
            string strLog = string.Empty;
            AppConst.ErrCode retErrCode = AppConst.ErrCode.NoError;
            try
            {
                // Holding the access mutex keeps the index reload and the file reads consistent
                // with a recording task writing the same folder. The early return below still
                // releases it through the finally block.
                TwCommon.WaitMutex(mAccCtrlMutex);
                try
                {
                    // A false result means the index has not changed since the last load, so the
                    // buffer is left as it is and no files are read.
                    bool modified = mFileInfoList.ReLoadFileList();
                    if (!modified)
                    {
                        return AppConst.ErrCode.NoError;
                    }
                    if (mPlayingSearchMode == PlayingSearchMode.byTime)
                    {
                        LoadInnerListByTime(mPlayingSearchTime);
                    }
                    else
                    {
                        if (mPlayingSearchDirection == SerchDirection.FUTURE)
                        {
                            LoadInnerListFuture(mPlayingSearchTweetID);
                        }
                        else
                        {
                            LoadInnerListPast(mPlayingSearchTweetID);
                        }
                    }
                }
                finally
                {
                    // 保存アクセス報告
                    mAccCtrlMutex.ReleaseMutex();
                }
                return retErrCode;
            }
            catch (DirectoryNotFoundException ex)
            {
                // A missing folder is only a warning. Like the general catch below, this path
                // returns NoError, so callers cannot tell a failed load from an empty one.
                AppLog.OutLog(AppLog.LogLevel.Warning, ex.MsgForLog());
                return retErrCode;
            }
            catch (Exception ex)
            {
                strLog = TwAppLogFmt(selfNm, selfMethodNm, string.Format(" TweetFileの読込みでError:{0}", ex.MsgForLog()));
                AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());

                return retErrCode;
            }

        }

        /// <summary>
        /// Returns true when the tweet must be dropped. The checks run in order: lower date bound,
        /// retention window for TimeShiftPlay, NG user, NG word, then the theme-tag pass, then the
        /// other-station hashtag check.
        /// </summary>
        private bool SkipCheck(KeyValuePair<ulong, TweetDataEx> twt, bool AdKeyCheck, bool NGUserCheck, bool NGKeywordCheck, bool MultiChannelCheck)
        {
            string selfNm = GetType().FullName;
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;
            string logBuf = string.Empty;

            // 下限日時をチェック
            if (DateTime.Compare((DateTime)mSinceDt, twt.Value.time) > 0)
            {
                return true;
            }
            // The limit is measured against the current time at each check, so during
            // TimeShiftPlay tweets age out as playback continues. TimeShiftAndRecodingPlay does
            // not apply this limit.
            if (mTaskType == TaskType.TimeShiftPlay)
            {
                DateTime keepTimeLimit = DateTime.Now - TwCommon.TimeLineKeepTimeTmSh;
                if (DateTime.Compare(keepTimeLimit, twt.Value.time) > 0)
                {
                    return true;
                }
            }
            // NGユーザーのチェック
            if (NGUserCheck)
            {
                // リツイートは元ツイートのユーザーで判定する
                string uinm = twt.Value.retweeted_data == null ? twt.Value.screenName : twt.Value.retweeted_data.screenName;
                if (TwCommon.hashTagCheckUtil.isNGUser(uinm))
                {
                    return true;
                }
            }
            // NGキーワードのチェック
            if (NGKeywordCheck)
            {
                // リツイートは元ツイートの本文で判定する
                string text = twt.Value.retweeted_data == null ? twt.Value.DecordText : twt.Value.retweeted_data.DecordText;
                if (TwCommon.hashTagCheckUtil.isNGWord(text))
                {
                    return true;
                }
            }
            // A theme-tag match skips only the multi-station check. The NG user and NG word checks
            // above have already run.
            if (AdKeyCheck)
            {
                // 追加キーワードに合致していたら無条件に通過する
                return false;
            }
            // 多局化ツイートの除外のチェック
            if (MultiChannelCheck)
            {
                // 他局ハッシュタグのチェック
                List<string> hashTags = new List<string>();
                foreach (TweetList.TweetDataEx.HashtagsEntity hashData in twt.Value.hashtagsEntity)
                {
                    // Each tag is passed as space-padded text with its hash sign, for example "
                    // #news ", which is the form IsNGHashTags receives.
                    hashTags.Add(" #" + hashData.text + " ");
                }
                if (TwCommon.hashTagCheckUtil.IsNGHashTags(hashTags.ToArray()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 保存データ読み込み
        ///   保存先から、指定ポストIDより新しいツイートを含むファイルを選択して読み込む。
        /// </summary>
        public virtual AppConst.ErrCode LoadInnerListFuture(ulong LastId)
        {
            string selfNm = MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;
            string logBuf = string.Empty;

            // MaxValue means no upper cap yet. The cap is set once the buffer fills, and later
            // tweets with ids at or above it are not read.
            ulong loadedMaxId = ulong.MaxValue;

            // ファイル情報取得
            List<TweetFileInfo> fileList = mFileInfoList.GetFutureFiles(LastId);
            // 設定情報を取得
            SettingInfo.ConfigData conf = new SettingInfo.ConfigData();
            SettingInfo.GetInstance().GetConfigData(ref conf);

            foreach (TweetFileInfo fileInfo in fileList)
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("fileInfo[{0}]", fileInfo.ToLogString()));
                AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                // 読み済みなら終了
                if (loadedMaxId < fileInfo.FromId)
                {
                    break;
                }

                string filePath = System.IO.Path.Combine(mRecordDirPathName, fileInfo.FileName);
                // A missing folder or file only logs a warning and moves on to the next file, so
                // one missing folder logs once per listed file.
                if (!System.IO.Directory.Exists(mRecordDirPathName))
                {
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format(" not found:{0}", mRecordDirPathName));
                    AppLog.OutLog(AppLog.LogLevel.Warning, logBuf);
                }
                else if (!System.IO.File.Exists(filePath))
                {
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format(" not found:{0}", filePath));
                    AppLog.OutLog(AppLog.LogLevel.Warning, logBuf);
                }
                else
                {
                    TweetDataEx.ReadFile(filePath, out TweetDictionary<ulong, TweetDataEx> list);
                    foreach (KeyValuePair<ulong, TweetDataEx> twt in list)
                    {
                        // 読込範囲を超えたら終了
                        if (loadedMaxId <= twt.Value.id)
                        {
                            break;
                        }

                        // 読込済で無い場合
                        if ((twt.Value.id > LastId) && !mInnerTweetAllList.ContainsKey(twt.Key))
                        {
                            bool isThemeTag = false;
                            // The tag filter runs first. Its theme-tag result then tells SkipCheck
                            // to bypass the multi-station check.
                            if (CheckTagFilter(twt, conf, ref isThemeTag))
                            {
                                if (SkipCheck(twt, isThemeTag, true, true, true))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }

                            // ファイルパスを再構成
                            if (!string.IsNullOrEmpty(twt.Value.iconFileLocalPath))
                            {
                                string newPicPath = System.IO.Path.Combine(SaveDirRecord, twt.Value.iconFileLocalPath);
                                twt.Value.iconFilePath = newPicPath;
                            }

                            mInnerTweetAllList.Add(twt.Key, twt.Value);
                        }
                    }
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("Count1[{0}]", mInnerTweetAllList.Count()));
                    AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                    // 内部バッファ件数上限時は、新しい情報を削除
                    while (mInnerTweetAllList.Count() > TwCommon.ReadTweetCountFromNextPrev)
                    {
                        KeyValuePair<ulong, TweetDataEx> lastTweet = mInnerTweetAllList.Last();
                        ulong lastId = lastTweet.Key;
                        mInnerTweetAllList.Remove(lastId);
                    }
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("Count2[{0}]", mInnerTweetAllList.Count()));
                    AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                    // The cap is set only once the buffer is full. For a limit of 100 with 130
                    // tweets read, the 30 newest are removed and the cap becomes the id of the
                    // newest remaining tweet.
                    if (mInnerTweetAllList.Count() >= TwCommon.ReadTweetCountFromNextPrev)
                    {
                        KeyValuePair<ulong, TweetDataEx> lastTweet = mInnerTweetAllList.Last();
                        loadedMaxId = lastTweet.Key;
                        logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("maxId[{0}]", loadedMaxId));
                        AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                    }
                }
            }
            // Summary log of first and last ids, their times and the count.
            if (mInnerTweetAllList.Count() > 0)
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("*-Id[{0}]-[{1}] Date[{2}]-[{3}] Count[{4}]", mInnerTweetAllList.First().Key, mInnerTweetAllList.Last().Key, mInnerTweetAllList.First().Value.time, mInnerTweetAllList.Last().Value.time, mInnerTweetAllList.Count()));
            }
            else
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("*-Id[-]-[-] Date[-]-[-] Count[{0}]", 0));
            }
            AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
            return AppConst.ErrCode.NoError;
        }
        /// <summary>
        /// 保存データ読み込み
        ///   保存先から、指定ポストIDより古いツイートを含むファイルを選択して読み込む。
        /// </summary>
        public virtual AppConst.ErrCode LoadInnerListPast(ulong LastId)
        {
            string selfNm = MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;
            string logBuf = string.Empty;

            // Zero means no lower floor yet. This method mirrors LoadInnerListFuture in the other
            // direction, taking ids below the requested one and trimming from the oldest end.
            ulong loadedMinId = 0;

            // ファイル情報取得
            List<TweetFileInfo> fileList = mFileInfoList.GetPastFiles(LastId);
            // 設定情報を取得
            SettingInfo.ConfigData conf = new SettingInfo.ConfigData();
            SettingInfo.GetInstance().GetConfigData(ref conf);


            foreach (TweetFileInfo fileInfo in fileList)
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("fileInfo[{0}]", fileInfo.ToLogString()));
                AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                // 過去読み済みなら終了
                if (loadedMinId > fileInfo.ToId)
                {
                    break;
                }

                string filePath = System.IO.Path.Combine(mRecordDirPathName, fileInfo.FileName);
                if (!System.IO.Directory.Exists(mRecordDirPathName))
                {
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format(" not found:{0}", mRecordDirPathName));
                    AppLog.OutLog(AppLog.LogLevel.Warning, logBuf);
                }
                else if (!System.IO.File.Exists(filePath))
                {
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format(" not found:{0}", filePath));
                    AppLog.OutLog(AppLog.LogLevel.Warning, logBuf);
                }
                else
                {
                    TweetDataEx.ReadFile(filePath, out TweetDictionary<ulong, TweetDataEx> list);
                    // Enumerates each file newest-first, so tweets just below the requested id are
                    // considered first.
                    foreach (KeyValuePair<ulong, TweetDataEx> twt in list.Reverse())
                    {
                        // 読込範囲を超えたら終了
                        if (loadedMinId >= twt.Value.id)
                        {
                            break;
                        }

                        // 読込済で無い場合
                        if ((twt.Value.id < LastId) && !mInnerTweetAllList.ContainsKey(twt.Key))
                        {
                            bool isThemeTag = false;
                            if (CheckTagFilter(twt, conf, ref isThemeTag))
                            {
                                if (SkipCheck(twt, isThemeTag, true, true, true))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }

                            // ファイルパスを再構成
                            if (!string.IsNullOrEmpty(twt.Value.iconFileLocalPath))
                            {
                                string newPicPath = System.IO.Path.Combine(SaveDirRecord, twt.Value.iconFileLocalPath);
                                twt.Value.iconFilePath = newPicPath;

                            }
                            mInnerTweetAllList.Add(twt.Key, twt.Value);
                        }
                    }
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("Count1[{0}]", mInnerTweetAllList.Count()));
                    AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                    // 内部バッファ件数上限時は、古い情報を削除
                    while (mInnerTweetAllList.Count() > TwCommon.ReadTweetCountFromNextPrev)
                    {
                        KeyValuePair<ulong, TweetDataEx> secondOldtTweet = mInnerTweetAllList.First();
                        ulong lastId = secondOldtTweet.Key;
                        mInnerTweetAllList.Remove(lastId);
                    }
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("Count2[{0}]", mInnerTweetAllList.Count()));
                    AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                    // Once the buffer reaches its limit, the oldest kept id becomes the floor that
                    // stops further files and tweets.
                    if (mInnerTweetAllList.Count() >= TwCommon.ReadTweetCountFromNextPrev)
                    {
                        KeyValuePair<ulong, TweetDataEx> lastTweet = mInnerTweetAllList.First();
                        loadedMinId = lastTweet.Key;
                        logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("minId[{0}]", loadedMinId));
                        AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                    }
                }
            }
            if (mInnerTweetAllList.Count() > 0)
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("*-Id[{0}]-[{1}] Date[{2}]-[{3}] Count[{4}]", mInnerTweetAllList.First().Key, mInnerTweetAllList.Last().Key, mInnerTweetAllList.First().Value.time, mInnerTweetAllList.Last().Value.time, mInnerTweetAllList.Count()));
            }
            else
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("*-Id[-]-[-] Date[-]-[-] Count[{0}]", 0));
            }

            AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
            return AppConst.ErrCode.NoError;
        }


        /// <summary>
        /// 保存データ読み込み 未来分パート 指定時刻より後のツイートを含むファイルを選択して読み込む。
        /// </summary>
        protected virtual AppConst.ErrCode LoadInnerListByTime_FuturePart(DateTime LastTime)
        {
            string selfNm = MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;
            string logBuf = string.Empty;

            // LoadedMaxDate is overwritten before any use. Only loadedMaxId limits reading.
            ulong loadedMaxId = ulong.MaxValue;
            DateTime LoadedMaxDate = DateTime.MaxValue;

            // ファイル情報取得
            List<TweetFileInfo> fileList = mFileInfoList.GetFutureFilesByTime(LastTime);
            // 設定情報を取得
            SettingInfo.ConfigData conf = new SettingInfo.ConfigData();
            SettingInfo.GetInstance().GetConfigData(ref conf);

            foreach (TweetFileInfo fileInfo in fileList)
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("fileInfo[{0}]", fileInfo.ToLogString()));
                AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                // 読み済みなら終了
                if (loadedMaxId < fileInfo.FromId)
                {
                    break;
                }

                string filePath = System.IO.Path.Combine(mRecordDirPathName, fileInfo.FileName);
                if (!System.IO.Directory.Exists(mRecordDirPathName))
                {
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format(" not found:{0}", mRecordDirPathName));
                    AppLog.OutLog(AppLog.LogLevel.Warning, logBuf);
                }
                else if (!System.IO.File.Exists(filePath))
                {
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format(" not found:{0}", filePath));
                    AppLog.OutLog(AppLog.LogLevel.Warning, logBuf);
                }
                else
                {
                    TweetDataEx.ReadFile(filePath, out TweetDictionary<ulong, TweetDataEx> list);
                    foreach (KeyValuePair<ulong, TweetDataEx> twt in list)
                    {
                        // 読込範囲を超えたら終了
                        if (loadedMaxId <= twt.Value.id)
                        {
                            break;
                        }

                        // 読込済で無い場合
                        if ((twt.Value.time > LastTime) && !mInnerTweetAllList.ContainsKey(twt.Key))
                        {
                            bool isThemeTag = false;
                            if (CheckTagFilter(twt, conf, ref isThemeTag))
                            {
                                if (SkipCheck(twt, isThemeTag, true, true, true))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                            // ファイルパスを再構成
                            if (!string.IsNullOrEmpty(twt.Value.iconFileLocalPath))
                            {
                                string newPicPath = System.IO.Path.Combine(SaveDirRecord, twt.Value.iconFileLocalPath);
                                twt.Value.iconFilePath = newPicPath;

                            }

                            mInnerTweetAllList.Add(twt.Key, twt.Value);
                        }
                    }
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("Count1[{0}]", mInnerTweetAllList.Count()));
                    AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                    // 内部バッファ件数上限時は、新しい情報を削除
                    if (mInnerTweetAllList.Count() >= TwCommon.ReadTweetCountFromTime)
                    {
                        KeyValuePair<ulong, TweetDataEx> pair = mInnerTweetAllList.ElementAt(TwCommon.ReadTweetCountFromTime - 1);
                        twitterAPforSV.Model.TweetList.TweetDataEx twtDat = pair.Value;
                        LoadedMaxDate = twtDat.time;
                        var keysToRemove = mInnerTweetAllList.Where(item => item.Value.time > LoadedMaxDate).Select(item => item.Key).ToList();
                        foreach (var key in keysToRemove)
                        {
                            mInnerTweetAllList.Remove(key);
                        }


                        logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("Count2[{0}]", mInnerTweetAllList.Count()));
                        AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                        // A hard cap for when many tweets share the cut-off second. The newest are
                        // removed until the count is within ReadTweetMaxCountFromTime.
                        while (mInnerTweetAllList.Count() > TwCommon.ReadTweetMaxCountFromTime)
                        {
                            KeyValuePair<ulong, TweetDataEx> lastTweet = mInnerTweetAllList.Last();
                            ulong _lastId = lastTweet.Key;
                            mInnerTweetAllList.Remove(_lastId);
                        }
                        logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("Count3[{0}]", mInnerTweetAllList.Count()));
                        AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                        // The newest kept id becomes the cap that stops reading later files and
                        // tweets.
                        KeyValuePair<ulong, TweetDataEx> lastOldTweet = mInnerTweetAllList.Last();
                        loadedMaxId = lastOldTweet.Key;
                        logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("maxId[{0}]", loadedMaxId));
                        AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                    }
                }
            }
            if (mInnerTweetAllList.Count() > 0)
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("--Id[{0}]-[{1}] Date[{2}]-[{3}] Count[{4}]", mInnerTweetAllList.First().Key, mInnerTweetAllList.Last().Key, mInnerTweetAllList.First().Value.time, mInnerTweetAllList.Last().Value.time, mInnerTweetAllList.Count()));
            }
            else
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("--Id[-]-[-] Date[-]-[-] Count[{0}]", 0));
            }
            AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);

            return AppConst.ErrCode.NoError;
        }

        /// <summary>
        /// 保存データ読み込み 過去分パート
        ///   保存先から、指定時刻以前のツイートを含むファイルを選択し、
        ///　読込済の件数に加えて過去分の件数分だけ残して読み込む
        /// </summary>
        protected virtual AppConst.ErrCode LoadInnerListByTime_PastPartAdd(DateTime LastTime)
        {
            string selfNm = MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;
            string logBuf = string.Empty;

            // Zero means no floor yet. The floor is set only after this pass has added its full
            // quota.
            ulong loadedMinId = 0;
            DateTime LoadedMinDate = DateTime.MinValue;

            // ファイル情報取得
            List<TweetFileInfo> fileList = mFileInfoList.GetPastEqualFilesByTime(LastTime);
            // The count already loaded (mostly the future part) is added to each threshold, so the
            // quotas below apply only to the tweets this pass adds.
            int TwCountLoaded = mInnerTweetAllList.Count();
            // 設定情報を取得
            SettingInfo.ConfigData conf = new SettingInfo.ConfigData();
            SettingInfo.GetInstance().GetConfigData(ref conf);

            foreach (TweetFileInfo fileInfo in fileList)
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("fileInfo[{0}]", fileInfo.ToLogString()));
                AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                // 過去読み済みなら終了
                if (loadedMinId > fileInfo.ToId)
                {
                    break;
                }

                string filePath = System.IO.Path.Combine(mRecordDirPathName, fileInfo.FileName);
                if (!System.IO.Directory.Exists(mRecordDirPathName))
                {
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format(" not found:{0}", mRecordDirPathName));
                    AppLog.OutLog(AppLog.LogLevel.Warning, logBuf);
                }
                else if (!System.IO.File.Exists(filePath))
                {
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format(" not found:{0}", filePath));
                    AppLog.OutLog(AppLog.LogLevel.Warning, logBuf);
                }
                else
                {
                    TweetDataEx.ReadFile(filePath, out TweetDictionary<ulong, TweetDataEx> list);
                    foreach (KeyValuePair<ulong, TweetDataEx> twt in list.Reverse())
                    {
                        // 読込範囲を超えたら終了
                        if (loadedMinId >= twt.Value.id)
                        {
                            break;
                        }

                        // 読込済で無い場合
                        if ((twt.Value.time <= LastTime) && !mInnerTweetAllList.ContainsKey(twt.Key))
                        {
                            bool isThemeTag = false;
                            if (CheckTagFilter(twt, conf, ref isThemeTag))
                            {
                                if (SkipCheck(twt, isThemeTag, true, true, true))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }

                            // ファイルパスを再構成
                            if (!string.IsNullOrEmpty(twt.Value.iconFileLocalPath))
                            {
                                string newPicPath = System.IO.Path.Combine(SaveDirRecord, twt.Value.iconFileLocalPath);
                                twt.Value.iconFilePath = newPicPath;

                            }
                            mInnerTweetAllList.Add(twt.Key, twt.Value);
                        }
                    }
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("Count1[{0}]", mInnerTweetAllList.Count()));
                    AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                    // With 55 already loaded and a quota of 20, a buffer of 90 picks the entry at
                    // index 90-75=15. Everything older than its time is removed, which keeps
                    // same-second tweets together.
                    if (mInnerTweetAllList.Count() >= TwCommon.ReadTweetBackCountFromTime + TwCountLoaded)
                    {
                        KeyValuePair<ulong, TweetDataEx> pair5 = mInnerTweetAllList.ElementAt(mInnerTweetAllList.Count() - (TwCommon.ReadTweetBackCountFromTime + TwCountLoaded));
                        TweetDataEx twtDat = pair5.Value;
                        LoadedMinDate = twtDat.time;
                        var keysToRemove = mInnerTweetAllList.Where(item => item.Value.time < LoadedMinDate).Select(item => item.Key).ToList();
                        foreach (var key in keysToRemove)
                        {
                            mInnerTweetAllList.Remove(key);
                        }
                        logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("Count2[{0}]", mInnerTweetAllList.Count()));
                        AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                        // Caps the past tweets at ReadTweetMaxBackCountFromTime above the earlier
                        // count, removing from the oldest end.
                        while (mInnerTweetAllList.Count() > TwCommon.ReadTweetMaxBackCountFromTime + TwCountLoaded)
                        {
                            KeyValuePair<ulong, TweetDataEx> secondOldtTweet = mInnerTweetAllList.First();
                            ulong lastId4 = secondOldtTweet.Key;
                            mInnerTweetAllList.Remove(lastId4);

                        }
                        logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("Count3[{0}]", mInnerTweetAllList.Count()));
                        AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                        // The oldest remaining id becomes the floor for the following files.
                        KeyValuePair<ulong, TweetDataEx> lastTweet = mInnerTweetAllList.First();
                        loadedMinId = lastTweet.Key;

                        logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("minId[{0}]", loadedMinId));
                        AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
                    }
                }
            }
            if (mInnerTweetAllList.Count() > 0)
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("--Id[{0}]-[{1}] Date[{2}]-[{3}] Count[{4}]", mInnerTweetAllList.First().Key, mInnerTweetAllList.Last().Key, mInnerTweetAllList.First().Value.time, mInnerTweetAllList.Last().Value.time, mInnerTweetAllList.Count()));
            }
            else
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("--Id[-]-[-] Date[-]-[-] Count[{0}]", 0));
            }

            AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
            return AppConst.ErrCode.NoError;
        }

        /// <summary>
        /// 保存データ読み込み
        ///   指定時刻より後の未来分を読み込み、
        ///　続いて指定時刻以前の過去分を追加で読み込む
        /// </summary>
        public virtual AppConst.ErrCode LoadInnerListByTime(DateTime LastTime)
        {
            string selfNm = MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;
            string logBuf = string.Empty;

            // 未来方向に読出し
            LoadInnerListByTime_FuturePart(LastTime);

            // 過去方向に追加で読出し
            LoadInnerListByTime_PastPartAdd(LastTime);

            ulong pastId;
            // The final cap removes from the newest end. For example, 60 future plus 30 past
            // tweets with a maximum of 60 loses the 30 newest future tweets.
            while (mInnerTweetAllList.Count() > TwCommon.ReadTweetMaxCountFromTime)
            {
                KeyValuePair<ulong, TweetDataEx> lastTweet = mInnerTweetAllList.Last();
                pastId = lastTweet.Key;
                mInnerTweetAllList.Remove(pastId);
            }
            if (mInnerTweetAllList.Count() > 0)
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("*-Id[{0}]-[{1}] Date[{2}]-[{3}] Count[{4}]", mInnerTweetAllList.First().Key, mInnerTweetAllList.Last().Key, mInnerTweetAllList.First().Value.time, mInnerTweetAllList.Last().Value.time, mInnerTweetAllList.Count()));
            }
            else
            {
                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("*-Id[-]-[-] Date[-]-[-] Count[{0}]", 0));
            }

            AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
            return AppConst.ErrCode.NoError;
        }

        /// <summary>
        /// バッファから未取得分をマージ
        /// </summary>
        /// <returns></returns>
        public virtual AppConst.ErrCode MergeTweetToAppList(TwMngItemBase.SearchKeyworkMode getMode)
        {
            string selfNm = MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;
            string logBuf = string.Empty;

            logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("TwCnt innLst[{0}/{1}]adLst[{2}]", mInnerTweetList.Count(), mInnerTweetAllList.Count(), mInnerTweetListAddKey.Count()));
            AppLog.OutLog(AppLog.LogLevel.Info, logBuf);
            AppConst.ErrCode retErrCode = AppConst.ErrCode.NoError;

            // Shared app-data singleton that the display side reads.
            TwitterAPControlData MngAppData = TwitterAPControlData.GetInstance();

            switch (mTaskType)
            {
                // Filtered fetched tweets and unfiltered add-key tweets both go to app data. The
                // result is then cut to TimeLineMaxCountLive and a change notification is
                // requested.
                case TaskType.Live:
					InnerListToAppDataWithFilter(mInnerTweetList, (int)mAppSrchDataId, (int)mAppChDataChNo);
					InnerListToAppData(mInnerTweetListAddKey, (int)mAppSrchDataId, (int)mAppChDataChNo);
					MngAppData.TrimTweetData((int)mAppSrchDataId, (int)mAppChDataChNo, TwCommon.TimeLineMaxCountLive);
                    mReqNtfChg = true;
                    break;
                // Playback replaces the channel's tweet list with the whole reload buffer on each
                // call rather than appending.
                case TaskType.Playing:
                    TwitterAPControlData.GetInstance().ClearTweetData((int)mAppSrchDataId, (int)mAppChDataChNo);
                    InnerListToAppData(mInnerTweetAllList, (int)mAppSrchDataId, (int)mAppChDataChNo);
                    mReqNtfChg = true;
                    break;
                case TaskType.TimeShiftPlay:
                case TaskType.TimeShiftAndRecodingPlay:
                    TwitterAPControlData.GetInstance().ClearTweetData((int)mAppSrchDataId, (int)mAppChDataChNo);
                    InnerListToAppData(mInnerTweetAllList, (int)mAppSrchDataId, (int)mAppChDataChNo);
                    mReqNtfChg = true;
                    break;
                // Recording writes files only, so no display notification is requested.
                case TaskType.Recoding:
                    mReqNtfChg = false;
                    MergeInnerAllAndSave(getMode);
                    break;
                case TaskType.TimeShiftRecord:
                case TaskType.TimeShiftAndRecodingRecord:
                    mReqNtfChg = false;
                    MergeInnerAllAndSave(getMode);
                    break;
            }

            AppData.SearchTweetData appSrchData = MngAppData.GetSearchTweetData((int)mAppSrchDataId);
            // Logs only the count of the first channel of this search entry.
            logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("AppDataCount:{0}", appSrchData.channelData[0].tweetData.Count().ToString()));
            AppLog.OutLog(AppLog.LogLevel.Info, logBuf);
            return retErrCode;

        }

        // ファイル名を TWR00000_yyyyMMddHHmmss_ID.xml (追加キーワード時は TWAnnnnn_yyyyMMddHHmmss_ID.xml) で作成
        public static string MakeFileName(SearchKeyworkMode getMode, int AddKeyFileId, TweetList.TweetDictionary<ulong, TweetList.TweetDataEx>  list)
        {
            // A file is named after the first buffer entry, with the time as yyyyMMddHHmmss and
            // the id as 16 uppercase hex digits: id 255 gives 00000000000000FF. The add-key prefix
            // carries AddKeyFileId, so 3 gives TWA00003. The fixed widths make the names sort by
            // time and then by id, and list.First() requires a non-empty list.
            string strFileName = string.Empty;

            string format = string.Empty;
            if (getMode == SearchKeyworkMode.KeywordAdd)
            {
                format = "TWA{0:D5}_{1:yyyyMMddHHmmss}_{2:X16}.xml";
                ulong? tweetID = (ulong?)list.First().Key;
                DateTime? creat = list.First().Value.time;
                strFileName = string.Format(format, AddKeyFileId, creat, tweetID);
            }
            else
            {
                format = "TWR00000_{0:yyyyMMddHHmmss}_{1:X16}.xml";
                ulong? tweetID = (ulong?)list.First().Key;
                DateTime? creat = list.First().Value.time;
                strFileName = string.Format(format, creat, tweetID);
            }

            string selfNm = MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;
            string logBuf = string.Empty;

            logBuf = TwCommon.TwAppLogFmt(selfNm, selfMethodNm, string.Format("FileName[{0}]", strFileName));
            AppLog.OutLog(AppLog.LogLevel.Info, logBuf);

            return strFileName;
        }

        /// <summary>
        /// 内部リストのツイート情報を保存用リストにマージし、上限件数ごとにファイルへ保存
        /// </summary>
        /// <param name="getMode"></param>
        /// <returns></returns>
        protected AppConst.ErrCode MergeInnerAllAndSave(SearchKeyworkMode getMode)
        {
            string selfNm = MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;
            string logBuf = string.Empty;
            AppConst.ErrCode retErrCode = AppConst.ErrCode.NoError;
            bool isSave = false;

            // The access mutex keeps readers of the same folder from seeing a half-updated index
            // while chunks are written.
            TwCommon.WaitMutex(mAccCtrlMutex);
            try
            {
                List<KeyValuePair<ulong, TweetList.TweetDataEx>> TweetInnerList;
                // Start and add-keyword runs walk the fetched list in reverse, so chunks fill from
                // the opposite end compared with ordinary runs.
                if (getMode == SearchKeyworkMode.Start || getMode == SearchKeyworkMode.KeywordAdd)
                {
                    TweetInnerList = mInnerTweetList.Reverse().ToList();
                }
                else
                {
                    TweetInnerList = mInnerTweetList.ToList();
                }
                foreach (KeyValuePair<ulong, TweetList.TweetDataEx> tweet in TweetInnerList)
                {
                    if (!mInnerTweetAllList.ContainsKey(tweet.Key))
                    {
                        mInnerTweetAllList.Add(tweet.Key, tweet.Value);
                        // When the buffer reaches TimeLineSaveCount, it is written as one file and
                        // then cleared. With a size of 100, 95 pending and 12 new tweets, one file
                        // is written on the fifth new tweet and 7 remain for a later call or for
                        // FlashInnerAll.
                        if (mInnerTweetAllList.Count() >= TwCommon.TimeLineSaveCount)
                        {
                            isSave = true;
                            string fileName = MakeFileName(getMode, mAddKeywordFileId, mInnerTweetAllList);
                            string filePath = System.IO.Path.Combine(mRecordDirPathName, fileName);
                            logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("Save(ListFull)[{0}]", filePath));
                            AppLog.OutLog(AppLog.LogLevel.Info, logBuf);
                            TweetList.TweetDataEx.WriteFile(filePath, mInnerTweetAllList, false);
                            TweetFileInfo newItem = mFileInfoList.GetNewItem();
                            TweetFileInfo.FileTypeValue type = TweetFileInfo.FileTypeValue.HashTag;
                            if (getMode == SearchKeyworkMode.KeywordAdd)
                            {
                                type = TweetFileInfo.FileTypeValue.NewKey;
                            }
                            // Indexes the file with its first and last ids and times, which
                            // GetFutureFiles, GetPastFiles and the time-based lookups later use to
                            // choose files.
                            newItem.Set(fileName, type, true,
                               (ulong)(mInnerTweetAllList.First().Key),
                               (ulong)(mInnerTweetAllList.Last().Key),
                                mInnerTweetAllList.First().Value.time,
                                mInnerTweetAllList.Last().Value.time
                            );
                            mFileInfoList.MergeFileInfo(newItem);
                            mTweetCnt += (uint)mInnerTweetAllList.Count();
                            mInnerTweetAllList.Clear();
                        }
                    }
                }

                //終端マークファイルを登録
                if (isSave)
                {
                    string filePath = System.IO.Path.Combine(mRecordDirPathName, "TWR00000_99991231235959_FFFFFFFFFFFFFFFF.xml");
                    TweetList.TweetDictionary<ulong, TweetList.TweetDataEx> termList = new TweetList.TweetDictionary<ulong, TweetDataEx>();
                    TweetList.TweetDataEx.WriteFile(filePath, termList, false);
                    TweetFileInfo newItem = mFileInfoList.GetNewItem();
                    TweetFileInfo.FileTypeValue type = TweetFileInfo.FileTypeValue.HashTag;
                    if (getMode == SearchKeyworkMode.KeywordAdd)
                    {
                        type = TweetFileInfo.FileTypeValue.NewKey;
                    }
                    newItem.Set("TWR00000_99991231235959_FFFFFFFFFFFFFFFF.xml", type, true);
                    mFileInfoList.MergeFileInfo(newItem);
                }

                // 保存ファイル情報の更新
                mFileInfoList.SaveFileList();

            }
            catch (DirectoryNotFoundException ex)
            {
                // A missing folder is only a warning and returns NoError. Other failures return
                // Err0005 and set the notification data so the storage error reaches the display
                // side.
                AppLog.OutLog(AppLog.LogLevel.Warning, ex.MsgForLog());
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                // SD関連の不具合を通知する
                AppConst.ErrCode errCode = AppConst.ErrCode.Err0005;
                mReqNtfChg = true;
                mLastNtfParam.SetErr(errCode, ex, null);
                return errCode;
            }
            finally
            {
                mAccCtrlMutex.ReleaseMutex();
            }
            return retErrCode;
        }

        public AppConst.ErrCode FlashInnerAll(SearchKeyworkMode getMode)
        {
            string selfNm = MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;
            string logBuf = string.Empty;
            AppConst.ErrCode retErrCode = AppConst.ErrCode.NoError;
            TwCommon.WaitMutex(mAccCtrlMutex);
            try
            {

                bool saveFlag = false;
                // RecordEnd, Start and KeywordAdd are final writes: the buffer is saved under a
                // real name, counted and cleared. In any other mode the pending tweets go to the
                // end-marker file and stay buffered for the next merge.
                if (getMode == SearchKeyworkMode.RecordEnd || getMode == SearchKeyworkMode.Start || getMode == SearchKeyworkMode.KeywordAdd)
                {
                    saveFlag = true;
                }
                if (mInnerTweetAllList.Count() > 0)
                {
                    string fileName = string.Empty;
                    string filePath = string.Empty;
                    // With saveFlag false, the pending tweets are written under the end-marker
                    // name and indexed with the final flag off, so a reader can see tweets not yet
                    // saved in a full chunk.
                    if (saveFlag)
                    {
                        fileName = MakeFileName(getMode, mAddKeywordFileId, mInnerTweetAllList);
                        filePath = System.IO.Path.Combine(mRecordDirPathName, fileName);
                    }
                    else
                    {
                        // ver3.3 記録途中の場合は終端ファイル名で保存
                        fileName = "TWR00000_99991231235959_FFFFFFFFFFFFFFFF.xml";
                        filePath = System.IO.Path.Combine(mRecordDirPathName, "TWR00000_99991231235959_FFFFFFFFFFFFFFFF.xml");
                    }
                    logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("Save(pend/comp)[{0}]", filePath));
                    AppLog.OutLog(AppLog.LogLevel.Info, logBuf);
                    TweetList.TweetDataEx.WriteFile(filePath, mInnerTweetAllList, false);
                    TweetFileInfo newItem = mFileInfoList.GetNewItem();
                    newItem.FileType = TweetFileInfo.FileTypeValue.HashTag;
                    TweetFileInfo.FileTypeValue type = TweetFileInfo.FileTypeValue.HashTag;
                    if (getMode == SearchKeyworkMode.KeywordAdd)
                    {
                        type = TweetFileInfo.FileTypeValue.NewKey;
                    }
                    newItem.Set(fileName, type, saveFlag,
                       (ulong)(mInnerTweetAllList.First().Key),
                       (ulong)(mInnerTweetAllList.Last().Key),
                        mInnerTweetAllList.First().Value.time,
                        mInnerTweetAllList.Last().Value.time
                    );
                    mFileInfoList.MergeFileInfo(newItem);
                    mFileInfoList.SaveFileList();
                }

                // At RecordEnd and Start the end marker is removed from disk and from the index.
                // Any pending tweets were already saved under a real name above, so removing the
                // marker loses nothing. KeywordAdd does not remove it.
                if (getMode == SearchKeyworkMode.RecordEnd || getMode == SearchKeyworkMode.Start)
                {
                    string fileName = "TWR00000_99991231235959_FFFFFFFFFFFFFFFF.xml";
                    string filePath = System.IO.Path.Combine(mRecordDirPathName, "TWR00000_99991231235959_FFFFFFFFFFFFFFFF.xml");
                    // 記録開始・終了時は 臨時終了地点ファイルを削除しておく
                    if (System.IO.Directory.Exists(mRecordDirPathName))
                    {
                        if (System.IO.File.Exists(filePath))
                        {
                            // Separate try blocks: a failed delete still lets the index entry be
                            // removed, and neither failure ends the flush.
                            try
                            {
                                // ファイルを削除
                                System.IO.File.Delete(filePath);
                            }
                            catch (Exception ex)
                            {
                                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("Delete TempFile Error:" + ex.MsgForLog()));
                                AppLog.OutLog(AppLog.LogLevel.Warning, logBuf);
                                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                            }
                            try
                            {
                                mFileInfoList.RemoveFileInfo(fileName);
                                mFileInfoList.SaveFileList();
                            }
                            catch (Exception ex)
                            {
                                logBuf = TwAppLogFmt(selfNm, selfMethodNm, string.Format("Remove TempFileInfo Error:" + ex.MsgForLog()));
                                AppLog.OutLog(AppLog.LogLevel.Warning, logBuf);
                                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                            }
                        }
                    }
                }
                // 記録完了通知
                if (saveFlag)
                {
                    AppLog.OutLog(AppLog.LogLevel.Info, "FlashInnerAll() (getMode=" + getMode.ToString() + ")");
                    mTweetCnt += (uint)mInnerTweetAllList.Count();
                    // The total is reported through the delegate only at RecordEnd, with the SVD
                    // path, after the final remainder has been added.
                    if (getMode == SearchKeyworkMode.RecordEnd)
                    {
                        mDlgSetTweetCnt(mSvdPath, mTweetCnt);
                    }
                    mInnerTweetAllList.Clear();
                    mFileInfoList.LogWriteList();
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Warning, ex.MsgForLog());
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                // SD関連の不具合を通知する
                AppConst.ErrCode errCode = AppConst.ErrCode.Err0005;
                mReqNtfChg = true;
                mLastNtfParam.SetErr(errCode, ex, null);
                return errCode;
            }
            finally
            {
                mAccCtrlMutex.ReleaseMutex();
            }
            return retErrCode;
        }


        /// <summary>
        /// 期限切れのツイートファイルの削除
        /// </summary>
        /// <returns></returns>
        public AppConst.ErrCode DeleteOldTweetFile()
        {
            string selfNm = GetType().FullName;
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;
            string logBuf = "";
            AppConst.ErrCode retErrCode = AppConst.ErrCode.NoError;

            // 保存ファイルの管理情報を保護
            TwCommon.WaitMutex(mAccCtrlMutex);
            try
            {
                // 期限切れのファイル情報を取得
                DateTime keepTimeLimit = DateTime.Now - TwCommon.TimeLineKeepTimeTmSh;
                List<TweetFileInfo> fileList = mFileInfoList.GetOldFiles(keepTimeLimit);

                foreach (TweetFileInfo fileInfo in fileList)
                {
                    if (System.IO.Directory.Exists(mRecordDirPathName))
                    {
                        string filePath = System.IO.Path.Combine(mRecordDirPathName, fileInfo.FileName);
                        if (System.IO.File.Exists(filePath))
                        {
                            try
                            {
                                // ファイルを削除
                                System.IO.File.Delete(filePath);
                            }
                            catch (DirectoryNotFoundException ex)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Warning, ex.MsgForLog());
                            }
                            catch (Exception ex)
                            {
                                logBuf = TwCommon.TwAppLogFmt(selfNm, selfMethodNm, ex.MsgForLog());
                                AppLog.OutLog(AppLog.LogLevel.Warning, logBuf);
                                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                            }
                        }
                    }
                }
                // FileInfoのほうも消しておく。
                foreach (TweetFileInfo fileInfo in fileList)
                {
                    mFileInfoList.RemoveFileInfo(fileInfo);
                }

                // 保存ファイル情報の更新
                mFileInfoList.SaveFileList();
            }
            catch (DirectoryNotFoundException ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Warning, ex.MsgForLog());
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                // SD関連の不具合を通知する
                AppConst.ErrCode errCode = AppConst.ErrCode.Err0005;
                mReqNtfChg = true;
                mLastNtfParam.SetErr(errCode, ex, null);
                return errCode;
            }
            finally
            {
                // 保存アクセス報告
                mAccCtrlMutex.ReleaseMutex();
            }
            return retErrCode;
        }

        /// <summary>
        /// Web上のプロフィール画像に対応したローカルファイルのパスを取得
        /// </summary>
        /// <param name="image_url">プロフィール画像</param>
        /// <param name="localPath">ローカルファイルのパス</param>
        /// <returns></returns>
        public AppConst.ErrCode GetLocalProfileImagePath(string image_url, out string localPath, TwApiWrapper twApiWrapper)
        {
            string selfNm = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string selfMethodNm = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logBuf = string.Empty;

            localPath = string.Empty;

            // 登録済みプロファイル一覧からファイル名を検索
            if (mInnerTweetAllList != null && mInnerTweetAllList.Count > 0)
            {
                var pathItems = mInnerTweetAllList.Where(n => n.Value.iconFileOrgUrl == image_url).Select(n => n.Value.iconFileLocalPath).Take(1);
                if (pathItems.Count() > 0)
                {
                    localPath = pathItems.First();
                    return AppConst.ErrCode.NoError;
                }
            }
            if (mInnerTweetList != null && mInnerTweetList.Count > 0)
            {
                var pathItems = mInnerTweetList.Where(n => n.Value.iconFileOrgUrl == image_url).Select(n => n.Value.iconFileLocalPath).Take(1);
                if (pathItems.Count() > 0)
                {
                    localPath = pathItems.First();
                    return AppConst.ErrCode.NoError;
                }
            }

            string fileName = TwCommon.ConvertImageUrlToFileName(image_url);
            string fileNameFullPath = Path.Combine(SaveDirRecordImg, fileName);
            string fileNameRelativePath = Path.Combine("Img", fileName);
            // A missing image folder, for example in time-shift-only kinds where SaveDirRecordImg
            // is empty, returns NoError with an empty path and no download.
            if (!System.IO.Directory.Exists(SaveDirRecordImg))
            {
                logBuf = TwCommon.TwAppLogFmt(selfNm, selfMethodNm, string.Format("DLができません(フォルダ無)：{0}", image_url));
                AppLog.OutLog(AppLog.LogLevel.Warning, logBuf);
                return AppConst.ErrCode.NoError;
            }

            // 画像ファイルが保存されていない場合は取得する
			if (!File.Exists(fileNameFullPath))
			{
				System.Exception dlexep = null;
				// Downloads only when the file is not already there. On failure the path stays
				// empty and ErrWebSv is returned.
				if (twApiWrapper.DownLoadFile(image_url, fileNameFullPath, out dlexep) != AppConst.ErrCode.NoError)
				{
					// エラーが発生したらスキップ
					logBuf = TwCommon.TwAppLogFmt(selfNm, selfMethodNm, string.Format("DLができません：{0}", image_url));
					AppLog.OutLog(AppLog.LogLevel.Warning, logBuf);
					return AppConst.ErrCode.ErrWebSv;
				}
			}

			// Returns the relative Img path, which the loaders later rebuild against
			// SaveDirRecord.
			localPath = fileNameRelativePath;
            return AppConst.ErrCode.NoError;
        }

        /// <summary>
        /// ツイートファイルの削除
        /// </summary>
        /// <returns></returns>
        public AppConst.ErrCode DeleteTweetFile()
        {
            string selfNm = GetType().FullName;
            string selfMethodNm = MethodBase.GetCurrentMethod().Name;

            string logBuf = TwCommon.TwAppLogFmt(selfNm, selfMethodNm, "");
            AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);

            // Only the two time-shift recording kinds clear their folder. All other kinds log Skip
            // and leave files in place.
            if ((mTaskType == TaskType.TimeShiftRecord) || (mTaskType == TaskType.TimeShiftAndRecodingRecord))
            {
                if (!string.IsNullOrEmpty(SaveDirTsRecord))
                {
                    // Each pattern matches the prefix followed by the five-character counter and
                    // the fourteen-character time used by MakeFileName. TWR and TWA are the
                    // prefixes MakeFileName produces.
                    deleteFiles(SaveDirTsRecord, "TWR?????_??????????????_*.xml");
                }

                if (!string.IsNullOrEmpty(SaveDirTsRecord))
                {
                    deleteFiles(SaveDirTsRecord, "TWA?????_??????????????_*.xml");
                }

                if (!string.IsNullOrEmpty(SaveDirTsRecord))
                {
                    deleteFiles(SaveDirTsRecord, "TWI?????_??????????????_*.xml");
                }
            }
            else
            {
                logBuf = TwCommon.TwAppLogFmt(selfNm, selfMethodNm, "Skip");
                AppLog.OutLog(AppLog.LogLevel.Debug, logBuf);
            }
            return AppConst.ErrCode.NoError;
        }
        protected void deleteFiles(string path, string wildCard)
        {
            // An empty path is skipped silently. A missing folder is logged as a warning.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            if (!System.IO.Directory.Exists(path))
            {
                AppLog.OutLog(AppLog.LogLevel.Warning, string.Format(".deleteFiles Skip(path not found:{0})", path));
                return;
            }
            string[] files = System.IO.Directory.GetFiles(path, wildCard);
            foreach (string filePath in files)
            {
                // A failed delete is logged and the loop continues, so one locked file does not
                // stop the others.
                try
                {
                    AppLog.OutLog(AppLog.LogLevel.Debug, string.Format(" fileDelete:{0}", filePath));
                    System.IO.File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    AppLog.OutLog(AppLog.LogLevel.Warning, string.Format(" fileDeleteError:{0}({1})", filePath, ex.MsgForLog()));
                }
            }
        }

        /// <summary>
        /// managedオブジェクトとunmanagedオブジェクトのクリーンアップ
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Both global mutexes are closed and set to null so a second Dispose skips
                    // them. A failure is logged, and the base cleanup below runs either way.
                    if (mAccCtrlMutex != null)
                    {
                        mAccCtrlMutex.Close();
                        mAccCtrlMutex = null;
                    }
                    if (mUseDirRecMutex != null)
                    {
                        mUseDirRecMutex.Close();
                        mUseDirRecMutex = null;
                    }
                }
                catch (Exception ex)
                {
                    string selNm = GetType().FullName;
                    string methodNm = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    string strLog = TwCommon.TwAppLogFmt(selNm, methodNm, "排他オブジェクトの解放に失敗:" + ex.MsgForLog());
                    AppLog.OutLog(AppLog.LogLevel.Error, strLog);
                    AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                }

            }

            //　継承クラス関係ない物は基底クラスでクリーンアップ
            base.Dispose(disposing);
        }

        #region 記録系
        /// <summary>
        /// Static, so all instances share one handle, one lock and one cache. Being created with
        /// initial ownership false means no instance owns it until it calls WaitMutex.
        /// </summary>
        private static System.Threading.Mutex mRecTagAccessMutex = new System.Threading.Mutex(false, MUTEX_TWITTERAP_RECTAG_ACCESS);
        /// <summary>
        /// Last-write time of the tag file when it was last read or written by this class.
        /// LoadRecordTag reuses mRecordTagInfo only while the file still has this time.
        /// </summary>
        private static DateTime mTimeStampTagFile = DateTime.MinValue;
        private static string mLoadRecordTagPath = string.Empty;
        /// <summary>
        /// Cached tag info that LoadRecordTag returns when the file path and timestamp are
        /// unchanged. Callers receive this shared object itself, not a copy.
        /// </summary>
        private static SettingInfo.RecordTagInfo mRecordTagInfo = new SettingInfo.RecordTagInfo();

        /// <summary>
        /// 記録先にタグ情報(放送局・ハッシュタグ・追加キータグ)を保存
        /// </summary>
        /// <param name="broadcastingStation"></param>
        /// <param name="addTag"></param>
        /// <returns></returns>
        public AppConst.ErrCode SaveRecordTag(string broadcastingStation, string hashTag, SettingInfo.HashTag2 hashTag2, string addTag)
        {
            // タグ情報
            SettingInfo.RecordTagInfo recordTag = new SettingInfo.RecordTagInfo();

            // 記録用のタグリスト
            List<SettingInfo.TagHistory> recTagList = new List<SettingInfo.TagHistory>();

            // レコードタグファイルのストリーム
            FileStream fileStream = null;

            // レコードタグファイルのパス
            string recTagFilePath = string.Empty;

            AppConst.ErrCode retErrCode = AppConst.ErrCode.NoError;

            // The lock is taken before the try block, and the finally block releases it on every
            // path, including the early return when the file already exists.
            TwCommon.WaitMutex(mRecTagAccessMutex);

            try
            {
                // 記録対象テーマタグの生成
                string[] delimiter = { @" ", @"　" };
                string[] useTagList = addTag.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < useTagList.Length; i++)
                {
                    SettingInfo.TagHistory wkTag = new SettingInfo.TagHistory();
                    wkTag.lastUseDate = DateTime.MinValue;
                    wkTag.recFlag = true;
                    wkTag.themeTag = useTagList[i];
                    wkTag.useFlag = false;
                    recTagList.Add(wkTag);
                }

                //=== 記録用の構造体を構成 ===//
                // 放送局名
                recordTag.broadcastingStation = broadcastingStation;
                // 放送局ハッシュタグ
                recordTag.hashTag = hashTag;
                // 多局化ハッシュタグ
                recordTag.hashTag2 = hashTag2;
                // 記録用のテーマタグ
                recordTag.tagList = recTagList;

                recTagFilePath = System.IO.Path.Combine(SaveDirRecord, REC_TAG_DATA);

                // すでにある場合は更新しない
                if (System.IO.File.Exists(recTagFilePath))
                {
                    return AppConst.ErrCode.NoError;
                }


                XmlSerializer xmlSerializer = new XmlSerializer(typeof(SettingInfo.RecordTagInfo));
                // FileMode.Create truncates any file that appears between the existence check and
                // this call.
                fileStream = new FileStream(recTagFilePath, FileMode.Create);
                fileStream.SetLength(0);
                xmlSerializer.Serialize(fileStream, recordTag);

                mRecordTagInfo = recordTag;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".SaveRecordTag() 例外発生 " + ex.ToString());
                retErrCode = AppConst.ErrCode.Err0005;
            }
            finally
            {
                try
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }
                    // The timestamp and path are stored only when this call wrote the file and
                    // cached its tags, so a failed or skipped write never makes a stale cache look current.
                    if (retErrCode == AppConst.ErrCode.NoError && object.ReferenceEquals(mRecordTagInfo, recordTag))
                    {
                        // 情報ファイルの最終更新日データを保持
                        mTimeStampTagFile = System.IO.File.GetLastWriteTime(recTagFilePath);
                        mLoadRecordTagPath = recTagFilePath;
                    }

                    // 記録
                    mRecTagAccessMutex.ReleaseMutex();
                }
                catch (Exception ex2)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".SaveRecordTagの例外処理内 " + ex2.ToString());
                }
            }
            return retErrCode;
        }


        /// <summary>
        /// 記録先のタグ情報を更新
        /// </summary>
        /// <param name="recSvdPath"></param>
        /// <param name="recordTagData"></param>
        /// <returns></returns>
        public static AppConst.ErrCode UpdateUseRecordTag(string recSvdPath, SettingInfo.RecordTagInfo recordTagData)
        {
            FileStream fileStream = null;

            // 記録タグファイルのパス
            string recTagFilePath = string.Empty;

            AppConst.ErrCode retErrCode = AppConst.ErrCode.NoError;

            // Both static methods share the mutex with SaveRecordTag, so a reader never sees a
            // half-written tag file.
            TwCommon.WaitMutex(mRecTagAccessMutex);

            try
            {
                recTagFilePath = recSvdPath;
                // The twAPData folder is appended only when the path does not already contain that
                // text (case-sensitive). D:\rec becomes D:\rec\twAPData\RecordTagData.xml, while
                // D:\rec\twAPData gets only the file name.
                if (-1 == recSvdPath.IndexOf("twAPData"))
                {
                    recTagFilePath = Path.Combine(recTagFilePath, "twAPData");
                }
                recTagFilePath = Path.Combine(recTagFilePath, REC_TAG_DATA);

                // A missing file returns Err0003 without creating it, and the finally block then
                // leaves the cached timestamp and path unchanged.
                if (!System.IO.File.Exists(recTagFilePath))
                {
                    // ファイルがない場合はエラー
                    retErrCode = AppConst.ErrCode.Err0003;
                    return retErrCode;
                }

                // ファイル情報アップデート
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(SettingInfo.RecordTagInfo));
                // Opens the existing file for exclusive writing and truncates it, so the new XML
                // fully replaces the old content.
                fileStream = new FileStream(recTagFilePath, FileMode.Open, FileAccess.Write, FileShare.None);
                fileStream.SetLength(0);
                xmlSerializer.Serialize(fileStream, recordTagData);

                // The cache is refreshed so the next LoadRecordTag call can skip reading the file
                // it just wrote.
                mRecordTagInfo = recordTagData;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "UpdateUseRecordTag() 例外発生 " + ex.ToString());
                retErrCode = AppConst.ErrCode.Err0005;
            }
            finally
            {
                try
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }
                    if (retErrCode == AppConst.ErrCode.NoError)
                    {
                        // 情報ファイルの最終更新日データを保持
                        mTimeStampTagFile = System.IO.File.GetLastWriteTime(recTagFilePath);
                        mLoadRecordTagPath = recTagFilePath;
                    }

                    // 記録
                    mRecTagAccessMutex.ReleaseMutex();

                }
                catch (Exception ex2)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, "TwMngItemTimeLine.UpdateUseRecordTagの例外処理内 " + ex2.ToString());
                }
            }
            return retErrCode;
        }

        /// <summary>
        /// 記録先に保存したタグ情報を読み出す
        /// </summary>
        /// <param name="recSvdPath"></param>
        /// <param name="recordTagInfo"></param>
        /// <returns></returns>
        public static AppConst.ErrCode LoadRecordTag(string recSvdPath, ref SettingInfo.RecordTagInfo recordTagInfo)
        {
            FileStream fileStream = null;

            // 記録タグファイルのパス
            string recTagFilePath = string.Empty;

            AppConst.ErrCode retErrCode = AppConst.ErrCode.NoError;
            TwCommon.WaitMutex(mRecTagAccessMutex);

            try
            {
                recTagFilePath = recSvdPath;
                if (-1 == recSvdPath.IndexOf("twAPData"))
                {
                    recTagFilePath = Path.Combine(recTagFilePath, "twAPData");
                }
                recTagFilePath = Path.Combine(recTagFilePath, REC_TAG_DATA);

                if (!System.IO.File.Exists(recTagFilePath))
                {
                    // ファイルがない場合はエラー
                    retErrCode = AppConst.ErrCode.Err0003;
                    return retErrCode;
                }

                // 前回読み出し時からタイムスタンプが変更された
                if ((mTimeStampTagFile != System.IO.File.GetLastWriteTime(recTagFilePath)) || (mLoadRecordTagPath != recTagFilePath) || (mTimeStampTagFile == DateTime.MinValue) || (mLoadRecordTagPath == string.Empty) || (mRecordTagInfo.tagList == null))
                {
                }
                else
                {
                    // ファイルの更新がないので読み出し処理をする必要がありません。
                    recordTagInfo = mRecordTagInfo;
                    return retErrCode;
                }

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(SettingInfo.RecordTagInfo));
                // A failed deserialization leaves the caller's variable unassigned by this call
                // and returns Err0001.
                fileStream = new FileStream(recTagFilePath, FileMode.Open, FileAccess.Read, FileShare.None);
                recordTagInfo = (SettingInfo.RecordTagInfo)xmlSerializer.Deserialize(fileStream);

                mRecordTagInfo = recordTagInfo;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "LoadRecordTag() 例外発生 " + ex.ToString());
                retErrCode = AppConst.ErrCode.Err0001;
            }
            finally
            {
                try
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }
                    // Only a successful read or cache hit records the file's current timestamp and
                    // path, which makes the next call's cache check valid.
                    if (retErrCode == AppConst.ErrCode.NoError)
                    {
                        // 情報ファイルの最終更新日データを保持
                        mTimeStampTagFile = System.IO.File.GetLastWriteTime(recTagFilePath);
                        mLoadRecordTagPath = recTagFilePath;
                    }

                    // 記録
                    mRecTagAccessMutex.ReleaseMutex();

                }
                catch (Exception ex2)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, "TwMngItemTileLine.LoadRecordTagの例外処理内 " + ex2.ToString());
                }
            }

            return retErrCode;
        }
        #endregion

		#region ハッシュタグフィルター
		/// <summary>
		/// ハッシュタグフィルター
		/// </summary>
		/// <param name="twt">ツイートデータ</param>
		/// <param name="conf">SVD初期選択条件</param>
		/// <param name="isThemeTag">テーマタグの場合はtrue</param>
		/// <returns></returns>
		private bool CheckTagFilter(KeyValuePair<ulong, TweetDataEx> twt, SettingInfo.ConfigData conf ,  ref bool isThemeTag)
        {
            try
            {
                // Returns true when the tweet may be shown. isThemeTag reports a theme-tag match,
                // which lets SkipCheck bypass the multi-station check.
                isThemeTag = false;

                // 再生以外は、フィルター必要なし
                if (   (mTaskType != TaskType.Playing) 
                    && (mTaskType != TaskType.TimeShiftPlay) 
                    && (mTaskType != TaskType.TimeShiftAndRecodingPlay) 
                  )
                {
                    return true;
                }
                // With all three display options off, every tweet is hidden.
                if (!conf.visibleChannelTag && !conf.visibleChannelTag2 && !conf.visibleThemeTag)
                {
                    return false;
                }

                if (mTaskType == TaskType.Playing)
                {
                    // SaveDirRecord already contains twAPData, so LoadRecordTag adds only the file
                    // name. Repeated calls reuse its cache instead of reading the file for every
                    // tweet.
                    string recInfoPath = Path.Combine(SaveDirRecord, REC_TAG_DATA);
                    if (!System.IO.File.Exists(recInfoPath))
                    {
                        // 記録tag情報無しの場合は「記録中」か「記録予定」
                        return true;
                    }

                    // 記録SVDのtag情報を読込
                    SettingInfo.RecordTagInfo recordTag = new SettingInfo.RecordTagInfo();
                    // Both a missing file and a read error let the tweet through unfiltered rather
                    // than hiding it.
                    AppConst.ErrCode ret = LoadRecordTag(SaveDirRecord, ref recordTag);
                    if (ret == AppConst.ErrCode.Err0003)
                    {
                        return true;
                    }
                    if (ret != AppConst.ErrCode.NoError)
                    {
                        return true;
                    }
                    // 放送局ハッシュタグを構成
                    string bcHashTag = recordTag.hashTag;

                    // 登録テーマタグとの突き合わせ
                    if (conf.visibleThemeTag)
                    {
                        // Only tags marked as in use count. A tag matches when it equals the
                        // screen name exactly or appears anywhere in the text, ignoring case.
                        foreach (SettingInfo.TagHistory item in recordTag.tagList)
                        {
                            // 記録SVDで利用されているとき
                            if (item.useFlag)
                            {
                                // 登録テーマタグとツイートと一致するか
                                if (item.themeTag == twt.Value.screenName)
                                {
                                    isThemeTag = true;
                                    return true;
                                }
                                // ハッシュタグを含む場合
                                if (twt.Value.text.ToUpper().IndexOf(item.themeTag.ToUpper()) >= 0)
                                {
                                    isThemeTag = true;
                                    return true;
                                }
                            }
                        }
                    }
                    // 放送局ハッシュタグとの突き合わせ
                    if (conf.visibleChannelTag)
                    {
                        // Each entity is prefixed with a hash sign and compared, ignoring case,
                        // with the station tag saved at recording time.
                        foreach (TweetList.TweetDataEx.HashtagsEntity hashData in twt.Value.hashtagsEntity)
                        {
                            string hashTag = "#" + hashData.text;

                            if (hashTag.ToUpper() == bcHashTag.ToUpper())
                            {
                                return true;
                            }
                        }
                    }

                    // 多局化ハッシュタグとの突き合わせ
                    string bcHashTag2 = recordTag.hashTag2.presentTag;
                    // The multi-station tag is compared only when the display option is on and the
                    // saved tag is not empty.
                    if (conf.visibleChannelTag2 && !string.IsNullOrEmpty(bcHashTag2))
                    {
                        foreach (TweetList.TweetDataEx.HashtagsEntity hashData in twt.Value.hashtagsEntity)
                        {
                            string hashTag = "#" + hashData.text;

                            if (hashTag.ToUpper() == bcHashTag2.ToUpper())
                            {
                                return true;
                            }

                        }
                    }
                    return false;
                }
                else if ((mTaskType == TaskType.TimeShiftPlay) || (mTaskType == TaskType.TimeShiftAndRecodingPlay))
                {
                    // 登録テーマタグとの突き合わせ
                    if (conf.visibleThemeTag)
                    {
                        // Time-shift playback uses the task's own add-key text and channel tags
                        // instead of a saved tag file. Screen name and text are decoded before
                        // IsInAddKey checks them.
                        if (TwCommon.hashTagCheckUtil.IsInAddKey(mAppSrchData.addHushTag, TwCommon.DecordTweetText(twt.Value.screenName))
                            ||
                            TwCommon.hashTagCheckUtil.IsInAddKey(mAppSrchData.addHushTag, TwCommon.DecordTweetText(twt.Value.text)))
                        {
                            isThemeTag = true;
                            return true;
                        }
                    }

                    // 放送局ハッシュタグとの突き合わせ
                    if (conf.visibleChannelTag)
                    {
                        foreach (TweetList.TweetDataEx.HashtagsEntity hashData in twt.Value.hashtagsEntity)
                        {
                            string hashTag = "#" + hashData.text;
                            // Compared, ignoring case, with the channel's default hashtag from the
                            // current settings, not from data saved with the recording.
                            if (hashTag.ToUpper() == mAppChData.defaultHashTag.ToUpper())
                            {
                                return true;
                            }
                        }
                    }
                    // 多局化ハッシュタグとの突き合わせ
                    if (conf.visibleChannelTag2 && !string.IsNullOrEmpty(mAppChData.hashTag2.presentTag))
                    {
                        foreach (TweetList.TweetDataEx.HashtagsEntity hashData in twt.Value.hashtagsEntity)
                        {
                            string hashTag = "#" + hashData.text;
                            if (hashTag.ToUpper() == mAppChData.hashTag2.presentTag.ToUpper())
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "CheckTagFilter() " + ex.ToString());
                // Any exception hides the tweet.
                return false;
            }
            return true;
        }
        #endregion
		#endregion

        /// <summary>
        /// プレイ開始位置の指定方法
        /// </summary>
        public enum PlayingSearchMode : int
        {
            /// <summary>
            /// byTime reads around mPlayingSearchTime in both directions. ById reads from
            /// mPlayingSearchTweetID in the one direction given by SerchDirection.
            /// </summary>
            byTime = 0,
            ById = 1,
        }

        /// <summary>
        /// プレイ指定方向
        /// </summary>
        public enum SerchDirection : int
        {
            PAST = 0,
            FUTURE = 1,
        }

        /// <summary>
        /// タスク種別
        /// </summary>
        public enum TaskType : int
        {
            /// <summary>
            /// Wait and Live keep the live defaults from SetInitParam. The three kinds ending in
            /// Play only read saved files, while Recoding and the two kinds ending in Record write
            /// them.
            /// </summary>
            Wait = 0,
            Live = 1,
            Playing = 2,
            TimeShiftPlay = 3,
            TimeShiftAndRecodingPlay = 4,
            Recoding = 5,
            TimeShiftRecord = 6,
            TimeShiftAndRecodingRecord = 7,
        }
	}
}
