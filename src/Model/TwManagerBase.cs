/*
 * Base class for periodic search tasks. It holds the task item list, the since and max IDs, the
 * notification callbacks and a timer, and subclasses fill in StartTask, GetTweetInterval and
 * DivideResults. The timer callback runs GetTweetInterval while holding a lock on mTaskItemList.
 * EndTask runs EndWait asynchronously; EndWait takes the same lock to stop the timer, waits for
 * pending callbacks, clears the task list and then raises the end notification. Register the
 * change and end notification functions before work starts, because the notifications are raised
 * on timer and async threads and are skipped when nothing is registered. Helpers also build
 * OR-joined search keyword strings and hashtag regex checkers for channel tag matching.
 */
namespace twitterAPforSV.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Controls;
    using twitterAPforSV.Common;
    using twitterAPforSV.Model.json;
    using twitterAPforSV.Properties;

    /// <summary>検索タスク基本クラス</summary>
    /// <remarks>定期バッチ処理用。追加検索の処理に使用している</remarks>
    public abstract class TwManagerBase : IDisposable
    {
        #region メンバ変数

        #region handler & event

        /// <summary>変更通知(通知関数のポインタ)</summary>
        protected DlgTwModuleNotifyFunc mNotifyChangeFunction;

        /// <summary>終了通知(通知関数のポインタ)</summary>
        protected DlgTwModuleNotifyFunc mNotifyEndFunction;

        #endregion handler & event

        #region finalize

        /// <summary>APIラッパー</summary>
        protected TwApiWrapper twApiWrapper;

        /// <summary>検索区切り時間</summary>
        protected TimeSpan mCheckInterval;

        /// <summary>記録終了検索有効ID情報を格納します</summary>
        protected RecordEndIdInfo mRecordEndMaxIdInfo;

        /// <summary>終了フラグ</summary>
        protected volatile bool mSearchExitFlag;

        /// <summary>処理中フラグ</summary>
        protected bool mBusy;

        /// <summary>タイマーオブジェクト</summary>
        protected Timer mTimer;

        /// <summary>タイマー停止同期クラス</summary>
        protected AutoResetEvent mTimerDisposeEvent;

        /// <summary>破棄中</summary>
        private bool disposed = false;

        #endregion finalize

        /// <summary>結果展開デリゲート</summary>
        public delegate AppConst.ErrCode DlgDivideResult(List<TwMngItemBase> taskItemList, TwMngItemBase.SearchKeyworkMode getMode, TweetSearchResult decRes, ref TwNotifyParam ntfParam);

        #endregion メンバ変数

        #region 定義

        /// <summary>記録終了検索で使用する最大IDの情報を格納する構造体です</summary>
        protected struct RecordEndIdInfo
        {
            /// <summary>最大のID</summary>
            public ulong? id;

            /// <summary>最大のIDのツイート日付</summary>
            public DateTime? date;
        }

        #endregion 定義

        #region メンバ変数

        /// <summary>検索タスク</summary>
        protected List<TwMngItemBase> mTaskItemList = new List<TwMngItemBase>();

        /// <summary>検索契機 ツイートのID</summary>
        protected ulong? mSinceId = null;

        /// <summary>検索契機 ツイートのIDリスト</summary>
        protected List<ulong?> mSinceIdList = new List<ulong?>();

        /// <summary>取得最近ツイート_最大ID</summary>
        protected ulong? mMaxId = null;

        /// <summary>最後の通達情報</summary>
        protected TwNotifyParam mLastNtfParam = new TwNotifyParam();

        /// <summary>検索キーワード追加 新規登録ワード</summary>
        protected List<string> mAddTagList = new List<string>();

        /// <summary>検索キーワード追加 新規登録ワード</summary>
        protected string mAddTags = string.Empty;

        #endregion メンバ変数

        /// <summary>展開結果の振り分け</summary>
        /// <param name="taskItemList">ターゲット項目リスト</param>
        /// <param name="getMode">検索キーワード取得モード</param>
        /// <param name="decRes">展開結果コレクション</param>
        /// <param name="ntfParam">通知情報</param>
        /// <returns>エラーコード</returns>
        public virtual AppConst.ErrCode DivideResults(List<TwMngItemBase> taskItemList,
                                                      TwMngItemBase.SearchKeyworkMode getMode,
                                                      TweetSearchResult decRes,
                                                      ref TwNotifyParam ntfParam)
        {
            // The base implementation distributes nothing and reports success; derived managers
            // override this to split a search result across the task items.
            return AppConst.ErrCode.NoError;
        }

        #region 記録終了検索用記録 関連

        /// <summary>記録終了検索有効最大IDの取得をします</summary>
        /// <param name="checkTime">有効日付.nullならば、無条件の値が返る。指定した場合、tw検索バッチ以後の場合nullを返す</param>
        /// <returns>最大ID</returns>
        protected ulong? GetRecordEndMaxId(DateTime? checkTime = null)
        {
            // When checkTime is given and is later than the stored tweet date, the stored ID and
            // date are discarded. For example, stored 10:00 and checkTime 10:05 gives a positive
            // compare, so both fields are cleared and null is returned; checkTime 09:55 keeps the
            // stored ID. If no date is stored, the compare against a boxed null is positive, so
            // the result is still null.
            if(checkTime != null)
            {
                int res = checkTime.Value.CompareTo(mRecordEndMaxIdInfo.date);
                if(res > 0)
                {
                    mRecordEndMaxIdInfo.id = null;
                    mRecordEndMaxIdInfo.date = null;
                }
            }
            // Returns null when no ID has been set, or when it was just cleared above.
            return mRecordEndMaxIdInfo.id;
        }

        /// <summary>記録終了検索有効最大IDの登録をします</summary>
        /// <param name="id">登録ID</param>
        /// <param name="date">登録ツイート日時</param>
        public void SetRecordEndMaxId(ulong id, DateTime date)
        {
            // Both fields are overwritten unconditionally; no check is made that the new ID is
            // larger than the stored one.
            mRecordEndMaxIdInfo.id = id;
            mRecordEndMaxIdInfo.date = date;
        }

        #endregion 記録終了検索用記録 関連

        #region メンバ変数

        /// <summary>検索ID</summary>
        protected int? mAppSrchDataId = null;

        /// <summary>Twitterチャンネル番号</summary>
        protected int? mAppChDataChNo = null;

        #endregion メンバ変数

        #region 列挙子定義

        /// <summary>取得通知結果更新種別</summary>
        public enum UpdateType
        {
            /// <summary>新規追加</summary>
            AddKeyword,

            /// <summary>チャンネルタグ変更</summary>
            ChangeChannelTag,

            /// <summary>時間指定開始変更</summary>
            ChangeTimeShiftStart,

            /// <summary>検索要求</summary>
            SearchRequest,
        }

        #endregion 列挙子定義

        #region コンストラクタ/デストラクタ

        /// <summary>初期化を行います</summary>
        public TwManagerBase()
        {
            // Each manager instance creates and keeps its own API wrapper.
            twApiWrapper = new TwApiWrapper();
        }

        #endregion コンストラクタ/デストラクタ

        #region 開始/終了/開始後更新

        /// <summary>開始処理をします</summary>
        /// <param name="RequestId">リクエストID</param>
        /// <returns>エラーコード</returns>
        public virtual AppConst.ErrCode StartTask(int RequestId)
        {
            // The base start does nothing and reports success; starting the timer and searching
            // belong to overrides.
            return AppConst.ErrCode.NoError;
        }

        /// <summary>終了処理をします</summary>
        /// <param name="RequestId">リクエストID</param>
        /// <returns>エラーコード</returns>
        public virtual AppConst.ErrCode EndTask(int RequestId)
        {
            // EndTask only logs and starts EndWait on a thread-pool thread through the delegate's
            // BeginInvoke, then returns at once. Completion, including any error during shutdown,
            // is reported later through the end notification function.
            string className = this.GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logmsg = TwCommon.TwAppLogFmt(className, methodName, string.Format(">>ReqId[{0}]", RequestId));
            AppLog.OutLog(AppLog.LogLevel.Info, logmsg);

            try
            {
                // The delegate is passed as the async state so the static EndCallback can cast it
                // back and call EndInvoke on it.
                dlgEndWait dlg = new dlgEndWait(EndWait);
                AsyncCallback cb = new AsyncCallback(EndCallback);
                dlg.BeginInvoke(cb, dlg);
                return AppConst.ErrCode.NoError;
            }
            catch(Exception ex)
            {
                logmsg = TwCommon.TwAppLogFmt(className, methodName, string.Format(" ReqId[{0}]{1}", RequestId, ex.MsgForLog()));
                AppLog.OutLog(AppLog.LogLevel.Error, logmsg);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                // Err0001 is returned only if the asynchronous call could not be started; errors
                // raised inside EndWait are reported through the notification instead.
                return AppConst.ErrCode.Err0001;
            }
        }

        /// <summary>開始後処理をします</summary>
        /// <param name="RequestId">リクエストID</param>
        /// <param name="updateType">更新種別</param>
        /// <returns>エラーコード</returns>
        public virtual AppConst.ErrCode UpdateTask(int RequestId, UpdateType updateType)
        {
            // The base version only writes a log line; "(※base)" in the message shows the base was
            // called rather than an override.
            string className = this.GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            string logmsg = TwCommon.TwAppLogFmt(className, methodName, string.Format(">>ReqId[{0}](※base)", RequestId));
            AppLog.OutLog(AppLog.LogLevel.Info, logmsg);

            return AppConst.ErrCode.NoError;
        }

        #endregion 開始/終了/開始後更新

        #region 内部処理呼出し用 デリゲート/関数 定義

        /// <summary>内部処理呼出し用デリゲート</summary>
        protected delegate void dlgEndWait();

        /// <summary>デリゲート終了通知</summary>
        /// <param name="ar">非同期プログラミングモデルの状態を表す</param>
        protected static void EndCallback(IAsyncResult ar)
        {
            try
            {
                // EndInvoke completes the asynchronous call and rethrows any exception that
                // escaped EndWait, so it is logged here instead of being lost on the pool thread.
                dlgEndWait procDlg = (dlgEndWait)ar.AsyncState;
                procDlg.EndInvoke(ar);
            }
            catch(Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "Error(AsyncCb):" + ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
            }
        }

        /// <summary>内部処理呼出し用デリゲート</summary>
        protected delegate void dlgEndWait1(int RequestId);

        /// <summary>デリゲート終了通知</summary>
        /// <param name="ar">非同期プログラミングモデルの状態を表す</param>
        protected static void EndCallback1(IAsyncResult ar)
        {
            try
            {
                // Same completion handling as EndCallback, for calls made through the one-argument
                // dlgEndWait1 delegate, which must be passed as the async state.
                dlgEndWait1 procDlg = (dlgEndWait1)ar.AsyncState;
                procDlg.EndInvoke(ar);
            }
            catch(Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "Error(AsyncCb):" + ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
            }
        }

        #endregion 内部処理呼出し用 デリゲート/関数 定義

        #region コンストラクタから呼出時用

        /// <summary>終了待ち処理</summary>
        protected virtual void EndWait()
        {
            string className = this.GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logmsg = string.Empty;
            // The notification carries the search ID and stays error-free unless stopping throws.
            TwNotifyParam ntfParam = new TwNotifyParam(mAppSrchDataId);
            try
            {
                try
                {
                    bool exec = false;
                    // ★回復ポイント1★終了中タイマー停止(Lock:mTaskItemList)
                    Monitor.Enter(mTaskItemList);
                    try
                    {
                        // A null mTimer means the timer was never started or was already stopped,
                        // so exec stays false and no wait is done. The lock is the same one
                        // timerCallBack holds, so this block runs only when no search is in
                        // progress.
                        if (mTimer != null)
                        {
                            exec = true;
                            // The event must exist before Dispose(WaitHandle) is called, because
                            // the timer signals it once all queued callbacks have finished.
                            mTimerDisposeEvent = new AutoResetEvent(false);
                            // The exit flag is set while holding the lock, so a callback that is
                            // already queued and waiting for the lock returns without searching.
                            mSearchExitFlag = true;
                            // Stops any further firing before the timer is disposed.
                            mTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            // Timer.Dispose(WaitHandle) signals mTimerDisposeEvent when the
                            // callbacks still pending have completed.
                            mTimer.Dispose(mTimerDisposeEvent);
                            mTimer = null;
                        }
                    }
                    finally
                    {
                        // ★回復ポイント1★
                        Monitor.Exit(mTaskItemList);
                    }

                    // ★回復ポイント1★タイマー停止を待つ
                    if (exec == true)
                    {
                        // The wait happens after the lock is released, so a callback blocked on
                        // mTaskItemList can enter, see the exit flag and finish. The wait gives up
                        // after 10000 ms (10 seconds) and continues either way.
                        mTimerDisposeEvent.WaitOne(10000);
                        mTimerDisposeEvent.Close();
                        mTimerDisposeEvent = null;
                    }
                }
                finally
                {
                    // The list is cleared in a finally block, so it is emptied even if stopping
                    // the timer throws. This happens outside the lock.
                    mTaskItemList.Clear();
                }
            }
            catch (Exception ex)
            {
                logmsg = TwCommon.TwAppLogFmt(className, methodName, string.Format(" ReqId[{0}]{1}", mAppSrchDataId, ex.MsgForLog()));
                AppLog.OutLog(AppLog.LogLevel.Error, logmsg);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                // The error is stored in the notification, and the end notification below is sent
                // on both the success path and the failure path.
                ntfParam.SetErr(AppConst.ErrCode.Err0001, ex, null);
            }

            // 呼出し
            CallNotifyEndFunction(ntfParam);
        }

        /// <summary>タイマーコールバック</summary>
        /// <param name="state">値</param>
        protected virtual void timerCallBack(object state)
        {
            // The busy flag makes a tick return at once while the previous search is still
            // running, for example when a search takes longer than the timer interval.
            string className = this.GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logmsg = string.Empty;
            TwNotifyParam ntfParam = new TwNotifyParam(mAppSrchDataId);

            // チェック
            if (mBusy == true)
            {
                return;
            }

            try
            {
                // mBusy is set before the lock is taken, so overlapping ticks are turned away
                // instead of queuing on the lock.
                mBusy = true;
                Monitor.Enter(mTaskItemList);
                try
                {
                    // チェック
                    if (mSearchExitFlag == true)
                    {
                        // Returning here still runs the finally block, which clears mBusy and
                        // releases the lock.
                        return;
                    }

                    // 終了フラグ無し
                    GetTweetInterval(ref ntfParam); // 定期検索実行
                }
                finally
                {
                    // Clearing the flag and releasing the lock in finally keeps both consistent on
                    // return, on normal completion and on exceptions.
                    mBusy = false;
                    Monitor.Exit(mTaskItemList);
                }
            }
            catch (Exception ex)
            {
                logmsg = TwCommon.TwAppLogFmt(className, methodName, ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Error, logmsg);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                ntfParam.SetErr(AppConst.ErrCode.Err0001, ex, "");

                // Only the exception path sends a change notification from this method; the error
                // code is Err0001 with an empty detail string.
                CallNotifyChangeFunction(ntfParam);
            }
        }

        /// <summary>定期取得呼出し検索</summary>
        /// <param name="ntfParam">通知情報</param>
        /// <returns>エラーコード</returns>
        protected virtual AppConst.ErrCode GetTweetInterval(ref TwNotifyParam ntfParam)
        {
            // The base periodic search does nothing; overrides run while timerCallBack holds the
            // lock on mTaskItemList.
            return AppConst.ErrCode.NoError;
        }

        #region 通知

        /// <summary>変更通知デリゲート登録</summary>
        /// <param name="func">通知関数のポインタ</param>
        /// <returns>エラーコード</returns>
        public virtual AppConst.ErrCode RegistNotifyChangeFunction(DlgTwModuleNotifyFunc func)
        {
            // Replaces any earlier registration. Passing null turns change notifications off,
            // because the caller checks for null before invoking.
            mNotifyChangeFunction = func;
            return AppConst.ErrCode.NoError;
        }

        /// <summary>終了通知デリゲート登録</summary>
        /// <param name="func">通知関数のポインタ</param>
        /// <returns>エラーコード</returns>
        public virtual AppConst.ErrCode RegistNotifyEndFunction(DlgTwModuleNotifyFunc func)
        {
            mNotifyEndFunction = func;
            return AppConst.ErrCode.NoError;
        }

        /// <summary>変更通知をします</summary>
        /// <param name="obj">通知オブジェクト</param>
        public virtual void CallNotifyChangeFunction(TwNotifyParam obj)
        {
            // DeclaringType gives the declaring class rather than the runtime subclass. The log
            // line is written even when no function is registered.
            string fromName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logmsg = TwAppLogFmt(fromName, methodName, String.Format("CallChangeNtf({0})", obj.ErrCode.ToString()));
            AppLog.OutLog(AppLog.LogLevel.Info, logmsg);

            // コールバック
            if(mNotifyChangeFunction != null)
            {
                // The callback runs synchronously on the calling thread, which may be the timer
                // thread. Afterwards a copy of obj is stored in mLastNtfParam, even when no
                // function is registered.
                mNotifyChangeFunction(obj);
            }

            // バックアップ
            mLastNtfParam = TwNotifyParam.MyCopy(obj);
        }

        /// <summary>終了通知をします</summary>
        /// <param name="obj">通知オブジェクト</param>
        public virtual void CallNotifyEndFunction(TwNotifyParam obj)
        {
            string fromName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // Unlike the change notification, logging happens only when a function is registered,
            // and no copy of the notification is kept.
            if(mNotifyEndFunction != null)
            {
                string logmsg = TwAppLogFmt(fromName, methodName, String.Format("CallEndNtf({0})", obj.ErrCode.ToString()));
                AppLog.OutLog(AppLog.LogLevel.Info, logmsg);

                // コールバック
                mNotifyEndFunction(obj);
            }
        }

        #endregion 通知

        #endregion コンストラクタから呼出時用

        #region Disposable処理

        /// <summary>スレッドを破棄します</summary>
        public void Dispose()
        {
            // Finalization is suppressed before disposing, so the finalizer will not run
            // Dispose(false) later.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>デストラクタ</summary>
        ~TwManagerBase()
        {
            // Runs only if Dispose() was never called, because Dispose() suppresses finalization.
            Dispose(false);
        }

        /// <summary>アンマネージオブジェクトを開放します</summary>
        /// <param name="disposing">true: 破棄中 false:ファイナライザ</param>
        protected virtual void Dispose(Boolean disposing)
        {
            // チェック
            if (disposed)
            {
                // A second call returns here, so repeated Dispose calls do nothing.
                return;
            }

            // The base only sets the disposed flag; derived classes override this method to
            // release their own resources.
            disposed = true;
        }

        /// <summary>破棄済みチェックを行います</summary>
        protected void ThrowExceptionIfDisposed()
        {
            if (disposed == true)
            {
                // Lets members refuse to work after disposal by throwing with the runtime type
                // name.
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        #endregion Disposable処理

        #region ＵＩ設定関連

        /// <summary>キーワードを生成します</summary>
        /// <param name="AddKeywords">初回登録される追加キーワード</param>
        /// <param name="taskItemList">タスク</param>
        /// <param name="getMode">検索キーワード取得モード</param>
        /// <returns>生成キーワード</returns>
        protected string JoinHashtag(string AddKeywords, List<TwMngItemBase> taskItemList, TwMngItemBase.SearchKeyworkMode getMode)
        {
            // The keyword string is built with a leading space before each part. Interval, Start
            // and RecordEnd build the same string: each item's default hashtag and present tag,
            // plus AddKeywords. KeywordAdd uses only each item's newly added keywords and ignores
            // AddKeywords. Any other mode leaves the string empty.
            string className = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string value = "";
            switch (getMode)
            {
                case TwMngItemBase.SearchKeyworkMode.Interval:
                case TwMngItemBase.SearchKeyworkMode.Start:
                    foreach (TwMngItemBase taskItem in taskItemList)
                    {
                        // デフォルト
                        value += " " + taskItem.mAppChData.defaultHashTag;

                        // T系列
                        value += " " + taskItem.mAppChData.hashTag2.presentTag;
                    }
                    // 追加
                    value += " " + AddKeywords;
                    break;
                case TwMngItemBase.SearchKeyworkMode.KeywordAdd:
                    // 新規登録されたキーワードのみを登録する
                    foreach (TwMngItemBase taskItem in taskItemList)
                    {
                        // The as-cast requires every item in this mode to be a TwMngItemTimeLine;
                        // any other type yields null here.
                        value += " " + (taskItem as TwMngItemTimeLine).mAddKeywordNew;
                    }
                    break;
                case TwMngItemBase.SearchKeyworkMode.RecordEnd:
                    foreach (TwMngItemBase taskItem in taskItemList)
                    {
                        // デフォルト
                        value += " " + taskItem.mAppChData.defaultHashTag;

                        // T系列
                        value += " " + taskItem.mAppChData.hashTag2.presentTag;
                    }
                    // 追加
                    value += " " + AddKeywords;
                    break;
            }
            // 前後のスペースを削除
            string[] keyWords = TwCommon.SplitEx(value.Trim(), true, false);

            // 重複分除外
            List<string> tagList = new List<string>();
            // Duplicates are removed by exact, case-sensitive string comparison, and the first
            // occurrence keeps its position. For example, if the split yields #a, #b and #a, the
            // list becomes #a and #b.
            foreach (string keywork in keyWords)
            {
                string stag = keywork.Trim();
                if (tagList.Contains(stag) == false)
                {
                    tagList.Add(stag);
                }
            }

            // キーワードを一行に結合
            string retValue = string.Join(" OR ", tagList.ToArray());
            // 最大処理数によるトリミングを行わない。個数は取得先Api関数側で判定して分ける
            AppLog.OutLog(AppLog.LogLevel.Info, className + "." + methodName + " " + String.Format("{0}条件={1}", getMode.ToString(), retValue));

            return retValue;
        }

        /// <summary>対象のチャンネルタグ文字列と比較用のチェッカーを作成します</summary>
        /// <param name="twItem">ツイート情報</param>
        /// <returns>比較用クラス。無しの場合null</returns>
        public Regex CreateChannelTagChecker(ResultItem twItem)
        {
            string className = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logmsg = string.Empty;
            Regex chTag = null;
            StringBuilder sTags = new StringBuilder();

            // Returns null when the tweet or its entities are missing or when it has no hashtags,
            // so callers must check for null before calling CheckChannnelTag.
            if ((twItem != null) && (twItem.entities != null) && (twItem.entities.hashtags != null) && (twItem.entities.hashtags.Count() > 0))
            {
                sTags.Clear();
                foreach (hashtagsEntityItem hashTag in twItem.entities.hashtags)
                {
                    // Each alternative is "#" plus the tag text, converted to wide characters,
                    // followed by a space. For tags x and y the builder holds "#x |#y |" in wide
                    // form, and removing the last character leaves "#x |#y ". Each alternative
                    // therefore matches only when a space follows the tag, which
                    // FormatChannelTagString provides.
                    sTags.Append(TwCommon.ToWideChar(@"#" + hashTag.text) + " |");
                }
                // 最後の|を消す
                sTags.Remove(sTags.Length - 1, 1);
                // Twitterの仕様では、大文字小文字を区別しないで処理される(2013/5/13)
                chTag = new Regex(sTags.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }

            return chTag;
        }

        /// <summary>対象のチャンネルタグ文字列と比較用のチェッカーを作成します</summary>
        /// <param name="twItem">ツイート情報</param>
        /// <returns>比較用クラス。無しの場合null</returns>
        public Regex CreateChannelTagChecker(TweetUserTimeLine twItem)
        {
            string className = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logmsg = string.Empty;
            Regex chTag = null;
            StringBuilder sTags = new StringBuilder();

            // Same construction as the ResultItem overload, for user-timeline tweets; it returns
            // null under the same conditions.
            if ((twItem != null) && (twItem.entities != null) && (twItem.entities.hashtags != null) && (twItem.entities.hashtags.Count() > 0))
            {
                sTags.Clear();
                foreach (hashtagsEntityItem hashTag in twItem.entities.hashtags)
                {
                    sTags.Append(TwCommon.ToWideChar(@"#" + hashTag.text) + " |");
                }
                // 最後の|を消す
                sTags.Remove(sTags.Length - 1, 1);
                // Twitterの仕様では、大文字小文字を区別しないで処理される(2013/5/13)
                chTag = new Regex(sTags.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }

            return chTag;
        }

        /// <summary>チャンネルタグ文字列を整形します</summary>
        /// <param name="channelTags">チャンネルタグ文字列</param>
        /// <returns>整形されたチャンネルタグ文字列</returns>
        /// <remarks>文字列の前後にスペースが一文字分入ります</remarks>
        public string FormatChannelTagString(string channelTags)
        {
            // channelTags must not be null because Trim is called on it. Each split tag is
            // converted to wide characters so it compares against the checker's wide-form
            // patterns.
            string[] tags = TwCommon.SplitEx(channelTags.Trim(), true, false);
            for (int i = 0; i < tags.Count(); i++)
            {
                tags[i] = TwCommon.ToWideChar(tags[i]);
            }
            string wt = string.Join(" ", tags);
            // Only a trailing space is added, and the start is not padded. The trailing space lets
            // the last tag match the checker's "tag followed by space" alternatives.
            wt += " ";
            return wt;
        }

        /// <summary>チャンネルタグチェックを行います</summary>
        /// <param name="regex">チェッカー</param>
        /// <param name="channelTags">対象のチャンネルタグ文字列</param>
        /// <returns>true:合致 false:不合致</returns>
        public bool CheckChannnelTag(Regex regex, string channelTags)
        {
            bool ret = false;
            // regex must not be null; a null checker from CreateChannelTagChecker has to be
            // handled before calling this.
            ret = regex.IsMatch(channelTags);
            return ret;
        }

        /// <summary>指定した情報を、Tw検索系共通のログ出力文字列に変換する</summary>
        /// <param name="className">クラス名</param>
        /// <param name="methodName">メソッド名</param>
        /// <param name="data">検索エリアリソースデータ</param>
        /// <returns>フォーマット後ログ文字列</returns>
        public string TwAppLogFmt(string className, string methodName, string data)
        {
            // Uses the four-argument TwCommon formatter so every log line also carries this
            // manager's search ID.
            return TwCommon.TwAppLogFmt(className, methodName, this.mAppSrchDataId, data);
        }

        #endregion ＵＩ設定関連
    }
}
