/*
 * Drives the recorded-tweet search manager from a test screen, in two separate flows. In the
 * first, SetParameter or SetParameterNothing stores the keyword lists and builds a fixed target
 * list, and then Execute or ExecuteReturn hands them to the TwManagerRecTweetSearch singleton,
 * which reports progress through a NotifySearchKeywordState callback. In the second, ShowOutData
 * registers one output request per SVD path with TwitterAPControlData and starts or updates its
 * task, and ExecuteEndTask later ends those tasks and drops them from the request list. Keywords,
 * counts, the program list and the running flag are static, so every instance shares them. The
 * target list and the request list belong to each instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

using twitterAPforSV.Common;
using twitterAPforSV.Model;
using AppData = twitterAPforSV.AppData;

namespace twitterAPforSV.ApiTest.TestView
{
    /// <summary>
    /// 録画ツイート検索イベントクラス
    /// </summary>
    class TestRecTweet
    {
        /// <summary>
        /// 録画番組フォルダパス
        /// </summary>
        private static string mRecPath = string.Empty;

        /// <summary>
        /// パラメータ設定フラグ
        /// </summary>
        private static bool mSetParamFlag = false;

        /// <summary>
        /// キーワードリスト
        /// </summary>
        private static List<string> mKeyword = null;

        /// <summary>
        /// 除外キーワードリスト
        /// </summary>
        private static List<string> mExclusion = null;

        /// <summary>
        /// 総件数
        /// </summary>
        private static ulong mTotalCnt = 0;

        /// <summary>
        /// 検索対象番組リスト
        /// </summary>
        private List<TwManagerRecTweetSearch.TargetInfo> mTarget;

        /// <summary>
        /// 実行中フラグ
        /// </summary>
        private static bool mExecute = false;

        /// <summary>
        /// 実行中フラグ プロパテイ
        /// </summary>
        public bool ExecuteFlag
        {
            // The backing field is static, so every instance reads and writes the same running
            // state. SetParameter and SetParameterNothing set it to true, and
            // ViewRecTweetSearchInfo clears it when the search reports its end.
            get
            {
                return mExecute;
            }
            set
            {
                mExecute = value;
            }
        }

        /// <summary>
        /// 録画済ツイート検索Managerクラス
        /// </summary>
        private static TwManagerRecTweetSearch mSearch = null;

        /// <summary>
        /// TwManagerRootクラス
        /// </summary>
        private static TwManagerRoot mMngRoot = null;

        /// <summary>
        /// RES検索リストクラス
        /// </summary>
        private class RecTweetSearchReqInfo
        {
            /// <summary>
            /// 検索リクエストID
            /// </summary>
            public int mReqId;
            /// <summary>
            /// Svd番組パス名
            /// </summary>
            public string mSvdPath;
        }

        /// <summary>
        /// RES検索用リスト
        /// </summary>
        private List<RecTweetSearchReqInfo> mRecTweetSearchReqInfoList
                                            = new List<RecTweetSearchReqInfo>();

        /// <summary>
        /// ProgramDataクラス
        /// </summary>
        public class ProgramData
        {
            /// <summary>
            /// 番組名
            /// </summary>
            public string mProgramName;
            /// <summary>
            /// SVDファイルパス
            /// </summary>
            public string mSvdPath;
        }
        /// <summary>
        /// ProgramDataクラスリスト
        /// </summary>
        private static List<ProgramData> mProgramList = null;

        /// <summary>
        /// RES検索用ProgramDataクラスリスト プロパティ
        /// </summary>
        public List<ProgramData> GetProgramList
        {
            // Returns the shared static list that CreateControlInfo fills. It is null until one of
            // the SetParameter methods has run on some instance.
            get { return mProgramList; }
        }

        /// <summary>
        /// 検索リクエストＩＤ
        /// </summary>
        private static int mRequestId = -1;

        /// <summary>
        /// 基本情報ブロック設定
        /// </summary>
        /// <param name="keyword">キーワードリスト</param>
        /// <param name="exclusion">除外キーワードリスト</param>
        /// <param name="controlInfoPath">制御情報ファイルパス</param>
        public void SetParameter(List<string> keyword, List<string> exclusion, string controlInfoPath)
        {
            // The lists are stored by reference, so anything the caller later changes in these
            // lists shows up in the next search started by Execute or ExecuteReturn.
            mKeyword = keyword;
            mExclusion = exclusion;

            //録画番組情報取得
            CreateControlInfo();

            // Execute and ExecuteReturn start nothing until this flag is set. No member of this
            // class sets it back to false, so once set it stays set for all instances.
            mSetParamFlag = true;
            mExecute = true;
        }

        /// <summary>
        /// 基本情報ブロック設定（検索対象番組なし）
        /// </summary>
        /// <param name="keyword">キーワードリスト</param>
        /// <param name="exclusion">除外キーワードリスト</param>
        /// <param name="controlInfoPath">制御情報ファイルパス</param>
        public void SetParameterNothing(List<string> keyword, List<string> exclusion, string controlInfoPath)
        {
            mKeyword = keyword;
            mExclusion = exclusion;

            //録画情報０件で、検索実施
            CreateControlInfo();
            // Emptying the target list after it is built leaves a search with no programs.
            // mProgramList still keeps its one entry, and mTotalCnt stays at 100.
            mTarget.Clear();

            mSetParamFlag = true;
            mExecute = true;
        }

        /// <summary>
        /// テスト用の制御情報作成
        /// </summary>
        protected void CreateControlInfo()
        {
            // Rebuilds the search targets from scratch: it creates a new mTarget list, empties or
            // creates the shared mProgramList, adds one program to both lists and fixes the total
            // count at 100.
            TwManagerRecTweetSearch.TargetInfo localTarget = null;

            // 対象リストを作成	
            mTarget = new List<TwManagerRecTweetSearch.TargetInfo>();

            // Each program's SVD path below is this folder joined with a file name through
            // Path.Combine.
            mRecPath = "D:\\work\\TestRecTwitterData";

            //テスト用リストクリア
            if (mProgramList == null)
            {
                // Creating the list on first use and clearing it afterwards keeps the same list
                // object, so a reference obtained earlier through GetProgramList stays current.
                mProgramList = new List<ProgramData>();
            }
            else
            {
                mProgramList.Clear();
            }

            // 番組1
            localTarget = new TwManagerRecTweetSearch.TargetInfo();

            localTarget.mSvdPath = System.IO.Path.Combine(mRecPath, "D20130127_205949.svd");
            localTarget.mProgramName = "アニメ";
            localTarget.mServiceName = "ＢＳアニマックス";
            // The start time is parsed by CreateDateTime from a 14-digit text in yyyyMMddHHmmss
            // order.
            localTarget.mStartTime = CreateDateTime("20130127205949");

            mTarget.Add(localTarget);
            // mProgramList receives a ProgramData that copies only the name and the path, so
            // GetProgramList callers never get the TargetInfo objects that are handed to the
            // search.
            CopyProgramData(localTarget);

            // Passed to TwManagerRecTweetSearch.Start as the total count, including when
            // SetParameterNothing has emptied the target list.
            mTotalCnt = 100;
        }

        /// <summary>
        /// 番組情報コピー
        /// </summary>
        /// <param name="localTarget">検索対象番組情報</param>
        private void CopyProgramData(TwManagerRecTweetSearch.TargetInfo localTarget)
        {
            // Only the program name and the SVD path are carried over; the service name and the
            // start time stay in the TargetInfo.
            ProgramData data = new ProgramData();

            data.mProgramName = localTarget.mProgramName;
            data.mSvdPath = localTarget.mSvdPath;

            mProgramList.Add(data);
        }

        /// <summary>
        /// 文字列から日時に変換
        /// </summary>
        /// <param name="date_str">変換対象文字列</param>
        /// <returns>変換した日時</returns>
        private DateTime CreateDateTime(string date_str)
        {
            // ParseExact with a null provider uses the current culture and throws FormatException
            // unless the text matches yyyyMMddHHmmss exactly. For example, a 12-digit text without
            // seconds fails instead of defaulting the seconds to zero.
            DateTime date = new DateTime();

            // 録画履歴の日付文字列(YYYYMMDDHHMMSS)
            string format_str = "yyyyMMddHHmmss";

            // 日付型に変換して返す
            date = System.DateTime.ParseExact(date_str, format_str, null);

            return date;
        }

        /// <summary>
        /// RES検索実行
        /// </summary>
        public void Execute()
        {

            // Without a SetParameter call, mKeyword, mExclusion and mTarget are not filled, so the
            // method shows a warning and returns without starting a search.
            if (!mSetParamFlag) // 基本情報ブロック設定をしていない場合
            {
                MessageBox.Show("パラメータを設定していません。",
                    "録画済ツイート検索", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // 録画済ツイート検索Managerクラスを取得
            mSearch = TwManagerRecTweetSearch.GetInstance();

            // TwManagerRootクラスを取得
            if (mMngRoot == null)
            {
                // The root manager is fetched only once and kept in the shared static field for
                // all instances.
                mMngRoot = TwManagerRoot.GetInstance();
            }

            // 検索開始処理
            mSearch.Start(mKeyword, mExclusion, mTotalCnt, new NotifySearchKeywordState(ViewRecTweetSearchInfo), mTarget);
        }

        /// <summary>
        /// テスト用の通知関数（途中経過用）
        /// </summary>
        public void STestNotify(TwNotifyParam obj)
        {
            if (obj.AppSrchDataId > 0)
            {
            }
            if (obj.Exception != null)
            {
            }
        }

        /// <summary>
        /// テスト用の通知関数（終了時用）
        /// </summary>
        public void STestEnd(TwNotifyParam obj)
        {
            if (obj.AppSrchDataId > 0)
            {
            }

            if (obj.Exception != null)
            {
            }
        }

        /// <summary>
        /// RES検索実行 コールバック
        /// </summary>
        /// <param name="callback">モジュールからコールで呼ばれる関数</param>
        public void ExecuteReturn(NotifySearchKeywordState callback)
        {

            // Same guard as Execute, but here the caller supplies the progress callback in place
            // of ViewRecTweetSearchInfo. This class then clears mExecute at the end of the search
            // only if that callback sets ExecuteFlag.
            if (!mSetParamFlag) // 基本情報ブロック設定をしていない場合
            {
                MessageBox.Show("パラメータを設定していません。", "録画済ツイート検索", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Returning here leaves mSearch unassigned if it was never set, so Cancel depends
                // on Execute or ExecuteReturn having passed this guard on some instance first.
                return;
            }

            // 録画済ツイート検索Managerクラスを取得
            mSearch = TwManagerRecTweetSearch.GetInstance();
            // 検索開始処理
            mSearch.Start(mKeyword, mExclusion, mTotalCnt, callback, mTarget);
        }

        /// <summary>
        /// RES検索キャンセル
        /// </summary>
        /// <param name="isNotify">通知実行</param>
        public void Cancel(bool isNotify)
        {
            // 録画済ツイート検索 検索中断処理
            mSearch.Cancel(isNotify);
        }

        /// <summary>
        /// RES検索結果表示
        /// </summary>
        /// <param name="confCnt">確認済件数</param>
        /// <param name="totalCnt">検索対象件数</param>
        /// <param name="hitTweetCnt">一致ツイート数</param>
        /// <param name="hitEventCnt">一致番組数</param>
        /// <param name="endFlag">終了フラグ</param>
        protected void ViewRecTweetSearchInfo(UInt64 confCnt, UInt64 totalCnt, UInt64 hitTweetCnt, UInt64 hitEventCnt, bool endFlag)
        {
            try
            {
                // Both counts are converted to double, so a zero total yields NaN or infinity and
                // does not throw. For example, 25 checked out of 100 gives 0.25, which the "P"
                // format shows as a percentage.
                double percent = (double)confCnt / (double)totalCnt;

                string message = string.Format("★進捗：{0}/{1}({2}), 一致ツイート：{3}, 一致番組：{4}"
                    , confCnt, totalCnt, percent.ToString("P"), hitTweetCnt, hitEventCnt);

                // Only the final notification clears the shared running flag; intermediate
                // progress calls leave ExecuteFlag true.
                if (endFlag)
                {
                    // 実行中フラグ切る
                    mExecute = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// リクエストＩＤ取得
        /// </summary>
        /// <param name="svdPath">SVDパス</param>
        /// <returns>リクエストＩＤ戻値</returns>
        private RecTweetSearchReqInfo GetRequestId(string svdPath)
        {
            // Looks up the request registered for an SVD path by plain string equality. When
            // nothing matches, it returns a new entry with ID -1 that has not yet been added to
            // mRecTweetSearchReqInfoList.
            RecTweetSearchReqInfo returnInfo = new RecTweetSearchReqInfo();

            returnInfo.mReqId = -1;
            returnInfo.mSvdPath = svdPath;

            foreach (RecTweetSearchReqInfo reqInfo in mRecTweetSearchReqInfoList)
            {
                if (reqInfo.mSvdPath == returnInfo.mSvdPath)
                {
                    // The stored entry itself is returned, not a copy, so a caller that sets
                    // mReqId on it updates the list directly.
                    returnInfo = reqInfo;
                    break;
                }
            }

            return returnInfo;
        }

        /// <summary>
        /// 出力データ(過去・未来)
        /// </summary>
        /// <param name="isNext">出力データの取得方向 true:未来方向</param>
        /// <param name="clearId">tweetIDのクリア false:前回分を次に利用する / true: クリアする</param>
        /// <param name="searchId">最新のツイートID/過去のツイートID<br/>0の場合もフリーで検索してよい<br/>再生再開時tweetIdも指定される</param>
        /// <param name="readTweetCnt">読取りツイート数<br/>０の場合メッセージ件数分結果取得<br/>この件数分回を読取り用に領域をバッファリングして返す</param>
        /// <param name="tweetExpanding">展開レスツイート取得<br/>true:取得<br/>false:非取得</param>
        /// <param name="svdPath">対象Svdパス</param>
        /// <param name="callback">モジュールからコールで呼ばれる関数</param>
        public void ShowOutData(bool isNext, bool clearId, UInt64 searchId, UInt16 readTweetCnt,
                                bool tweetExpanding, string svdPath, DlgTwModuleNotifyFunc callback)
        {

            // Twitter表示制御クラス取得
            Control.TwitterAPControlData clsAPControlData = Control.TwitterAPControlData.GetInstance();

            // アクセスデータの作成
            AppData.SearchTweetData srchTweetData = new AppData.SearchTweetData();
            // The request is a scene search holding one channel entry with an empty tweet list. Of
            // the arguments, only the search ID, read count, expansion flag and SVD path go into
            // it.
            srchTweetData.showMode = AppConst.TweetShowMode.SceneSearch; // シーン検索
            srchTweetData.channelData = new List<AppData.ChannelData>();
            AppData.ChannelData chData = new AppData.ChannelData();
            chData.tweetData = new List<AppData.TweetData>();
            srchTweetData.channelData.Add(chData);
            // isNext true picks the future-direction constant and false picks the past-direction
            // constant.
            UInt16 isNextTmp = isNext ? AppConst.PLAY_TWEET_SEARCH_VECTOR_FUTURE : AppConst.PLAY_TWEET_SEARCH_VECTOR_PAST;
            // The tweet-ID mode, shifted into the kind bits (16 and up) that PlaySearchModeTweetID
            // tests, selects search by tweet ID, and the direction value is ORed into the low bits
            // that PlaySearchTweetIDPast and PlaySearchTweetIDFuture test.
            srchTweetData.playingSearchMode = ((UInt32)AppConst.PLAY_TWEET_SEARCH_MODE_TWEETID << 16) | isNextTmp; // tweetIDで検索
            srchTweetData.searchId = searchId;
            srchTweetData.readTweetCnt = readTweetCnt;
            srchTweetData.tweetExpanding = tweetExpanding;
            srchTweetData.svdFilePath = svdPath;

            // 処理テスト A：Svd別にリクエスト登録
            //  録画済番組検索でのテスト実施のため、番組ごとにリクエスト登録
            RecTweetSearchReqInfo reqInfo = GetRequestId(svdPath);
            // Contains compares by reference, so a fresh entry from GetRequestId is added once,
            // and an entry that was found in the list is not added again.
            if (!mRecTweetSearchReqInfoList.Contains(reqInfo))
            {
                // 初回登録
                mRecTweetSearchReqInfoList.Add(reqInfo);
            }

            // A new TwManagerRoot is created on every call. Both branches register the same
            // callback in both notification slots before acting.
            TwManagerRoot tmpMngRoot = new TwManagerRoot();

            // ID -1 means this path has not been started yet: the data is added to the control
            // data, the returned ID is stored, and StartTask begins dequeuing. Otherwise, the
            // existing request's data is replaced under the same ID, and UpdateTask signals a new
            // search request.
            if (reqInfo.mReqId == -1)
            {
                // リクエスト登録
                tmpMngRoot.RegistNotifyFunction(new DlgTwModuleNotifyFunc(callback), new DlgTwModuleNotifyFunc(callback));
                // Storing the ID in reqInfo also updates the list entry added above. That is what
                // sends the next call for this path into the update branch, and what lets
                // ExecuteEndTask find the request.
                reqInfo.mReqId = clsAPControlData.AddSearchTweetData(srchTweetData);

                // デキューのみ実施するのでEndTaskは呼ばない

                // 処理開始（リクエスト分のデキューを開始)
                tmpMngRoot.StartTask(reqInfo.mReqId);
            }
            else
            {
                // 取込再開登録
                tmpMngRoot.RegistNotifyFunction(new DlgTwModuleNotifyFunc(callback), new DlgTwModuleNotifyFunc(callback));
                clsAPControlData.UpdateSearchTweetData(reqInfo.mReqId, srchTweetData);

                // 処理更新
                tmpMngRoot.UpdateTask(reqInfo.mReqId, TwManagerBase.UpdateType.SearchRequest);
            }
        }

        /// <summary>
        /// EndTask処理
        /// </summary>
        public void ExecuteEndTask()
        {
            // 録画済ツイート検索Managerクラスを作成
            TwManagerRecTweetSearch tmpEndMngr = new TwManagerRecTweetSearch();
            // Entries are collected first and removed in a second loop, because removing items
            // from a List during foreach throws InvalidOperationException.
            List<RecTweetSearchReqInfo> delList = new List<RecTweetSearchReqInfo>();

            foreach (RecTweetSearchReqInfo reqInfo in mRecTweetSearchReqInfoList)
            {
                // An entry still at -1 is reported with a warning and stays in the list. Each
                // entry whose task was ended is removed after the loop.
                if (reqInfo.mReqId == -1)
                {
                    MessageBox.Show("StartTaskを実行していません", "EndTask実行", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    // EndTask is called on a newly created TwManagerRecTweetSearch, not on the
                    // singleton that Execute uses.
                    tmpEndMngr.EndTask(reqInfo.mReqId);
                    delList.Add(reqInfo);
                }
            }

            foreach (RecTweetSearchReqInfo reqInfo in delList)
            {
                mRecTweetSearchReqInfoList.Remove(reqInfo);
            }
        }

        /// <summary>
        /// EndTask処理（パス指定）
        /// </summary>
        /// <param name="svdPath">SVDパス</param>
        public void ExecuteEndTask(string svdPath)
        {
            // 録画済ツイート検索Managerクラスを作成
            TwManagerRecTweetSearch tmpEndMngr = new TwManagerRecTweetSearch();

            // An unknown path yields a fresh entry with ID -1, so it takes the same warning branch
            // as a registered path whose task never started.
            RecTweetSearchReqInfo reqInfo = GetRequestId(svdPath);

            if (reqInfo.mReqId == -1)
            {
                MessageBox.Show("StartTaskを実行していません", "EndTask実行", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            tmpEndMngr.EndTask(reqInfo.mReqId);
            // Remove matches by reference, and that works here because GetRequestId returned the
            // stored entry itself.
            mRecTweetSearchReqInfoList.Remove(reqInfo);
        }

        /// <summary>
        /// RES検索結果件数取得
        /// </summary>
        /// <returns>ヒットツイート件数</returns>
        public string GetHitTweetCount()
        {
            // Always returns an empty string; no count is read.
            string retVal = "";

            return retVal;
        }
    }
}
