/*
 * Runs timeline tweet searches for each request id and keeps them as task items in two lists. The
 * online list is the base class's shared list: its items are fetched from the search API and
 * re-polled by one timer. The offline list holds play-type tasks, which are rebuilt from stored
 * tweet files instead. StartTask, EndTask and UpdateTask only choose a list and queue work with
 * BeginInvoke. Each worker then takes a Monitor lock on that list before touching items, so start,
 * update, stop and timer ticks for one list never overlap. The shared since id, the shared added
 * tags and the recording count carry state between calls. A separate worker deletes data folders
 * under its own lock, busy flag and cancel flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.Model.json;

using static twitterAPforSV.SettingInfo;
using static twitterAPforSV.Model.TwMngItemTimeLine;
using static twitterAPforSV.AppConst;
using static twitterAPforSV.Common.CommonProc;

namespace twitterAPforSV.Model
{
    /// <summary>
    /// タイムライン、ACのタスク管理クラス（派生元）
    /// </summary>
    public class TwManagerTimeLine :
        TwManagerBase
    {
        // =========================================================
        // 属性
        // =========================================================
        protected enum ResultOnlineSearch { None, Online, Offline }

        /// <summary>
        /// Signature of GetTweetNow. StartTask runs the first fetch through it with BeginInvoke,
        /// and passes the delegate as the async state so execNowEndCallback can call EndInvoke on
        /// it.
        /// </summary>
        private delegate void dlgExecNow(
            TwMngItemBase taskItem,
            TwMngItemBase.SearchKeyworkMode getMode,
            List<TwMngItemBase> SyncTaskItemList);

        /// <summary>
        /// Created on the first GetInstance call and returned on every later call. The constructor
        /// is public, so code that uses new gets a separate instance with its own lists and timer.
        /// </summary>
        private static TwManagerTimeLine mMyInstance = null;
        /// <summary>
        /// The constructor makes this the same list object as the base class's mTaskItemList.
        /// timerCallBack locks and walks it on each tick, and it is also the Monitor lock for
        /// online start, update and stop.
        /// </summary>
        protected List<TwMngItemBase> mTaskItemList_Online = null;
        /// <summary>
        /// Holds tasks whose search data judgeType maps to Playing, TimeShiftPlay or
        /// TimeShiftAndRecodingPlay. The timer never visits this list; its items are loaded from
        /// files by GetTweetOfflineSub.
        /// </summary>
        protected List<TwMngItemBase> mTaskItemList_Offline = null;
        /// <summary>
        /// Number of live Recoding tasks. StartTask adds one per Recoding task and EndWait
        /// subtracts one, clamping at zero. GetTweetOnlineSub reads it through IsExistRecordTask to
        /// choose the page limit for interval fetches.
        /// </summary>
        public static volatile int RecordTaskCount = 0;

        // 呼び出し側コールバック関数
        protected DlgSetTweetCnt mDlgSetTweetCnt = null;

        /// <summary>
        /// True while at least one Recoding task is registered. Interval-mode fetches then use
        /// SearchApiPageMaxRecord instead of SearchApiPageMaxLive.
        /// </summary>
        public static bool IsExistRecordTask()
        {
            return (RecordTaskCount > 0);
        }

        /// <summary>
        /// StartTask copies this callback into each task it creates, so tasks started before
        /// registration keep the earlier value. GetTweetOnlineSub also calls it directly to record
        /// a zero count at record end, and ExecDeleteDic calls it with uint.MaxValue for each
        /// scanned subfolder.
        /// </summary>
        public ErrCode RegistNotifySetTweetCnt(DlgSetTweetCnt func)
        {
            mDlgSetTweetCnt = func;
            return ErrCode.NoError;
        }


        #region "renmoveFolder"

        // 別スレッドの制御属性
        public volatile bool DeleteDirectorysBusy = false;
        /// <summary>
        /// Replaced by a fresh object on each DeleteDirectorys call. ExecDeleteDic writes Err1701
        /// and the exception into it when deletion throws. Callers read it once
        /// DeleteDirectorysBusy drops back to false.
        /// </summary>
        public volatile TwNotifyParam DeleteDirectorysResult = new TwNotifyParam();
        /// <summary>
        /// Checked by ExecDeleteDic before each folder in both its phases. CancelDeleteDirectorys
        /// sets it without taking the lock, and ExecDeleteDic resets it when it finishes.
        /// </summary>
        protected volatile bool reqDeleteDirectoryCancel = false;
        /// <summary>
        /// Copy of the caller's folder list. It is also the Monitor lock object, and ExecDeleteDic
        /// holds it for its whole run.
        /// </summary>
        protected List<string> mRootFoldersList = new List<string>();

        #endregion


        // =========================================================
        // メソッド
        // =========================================================
        /// <summary>
        /// インスタンス取得
        /// </summary>
        public static TwManagerTimeLine GetInstance()
        {
            if (mMyInstance == null)
            {
                mMyInstance = new TwManagerTimeLine();
            }
            return mMyInstance;
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TwManagerTimeLine()
        {
            // Used as both due time and period whenever the timer is started or rescheduled, in
            // GetTweetNow and UpdateNow.
            mCheckInterval = TwCommon.TimeLineTimerInterval;
            mTaskItemList_Offline = new List<TwMngItemBase>();
            // Aliases the base list instead of creating a new one, so base-class code that works
            // on mTaskItemList sees the same online tasks.
            mTaskItemList_Online = mTaskItemList;
        }

        /// <summary>
        /// リストの種別選択
        /// </summary>
        protected List<TwMngItemBase> SelectTaskList(int RequestId)
        {
            // A null result means the request id has no search data. Callers log it and stop
            // without touching either list.
            var resultCheck = ChkOnlineSearch(RequestId);

            // リスト選択
            switch (resultCheck)
            {
                case ResultOnlineSearch.Online:
                    return mTaskItemList_Online;
                case ResultOnlineSearch.Offline:
                    return mTaskItemList_Offline;
                default:
                    return null; // モード不明
            }
        }

        /// <summary>
        /// リストの種別選択（取得）
        /// </summary>
        protected static ResultOnlineSearch ChkOnlineSearch(int RequestId)
        {
            // Classification is worked out from the control data as it is at call time, not from
            // the stored task item. A change in the search data can therefore move later calls for
            // the same id to the other list.
            var sdi = Control.TwitterAPControlData.GetInstance()
                .GetSearchTweetData(RequestId);
            if (sdi == null)
            {
                return ResultOnlineSearch.None; // モード不明
            }
            // judgeType maps the search data to a TaskType. Only the three play types count as
            // offline; every other value, including Live, Recoding, the time-shift record types
            // and Wait, selects the online list.
            var type = judgeType(sdi);

            // リスト選択
            switch (type)
            {
                case TaskType.Playing:
                case TaskType.TimeShiftPlay:
                case TaskType.TimeShiftAndRecodingPlay:
                    return ResultOnlineSearch.Offline;
                default:
                    return ResultOnlineSearch.Online;
            }
        }

        /// <summary>
        /// 内部タスクから指定のIDをもつ要素の参照を取得する
        /// </summary>
        protected TwMngItemBase GetTaskItemRef(int RequestId, List<TwMngItemBase> iTaskItemList)
        {
            // Linear scan that returns the first item whose id equals RequestId. An item with a
            // null id never matches, because of the HasValue test.
            for (int ii = 0; ii < iTaskItemList.Count; ii++)
            {
                if ((iTaskItemList[ii].mAppSrchDataId == RequestId) &&
                     (iTaskItemList[ii].mAppSrchDataId.HasValue))
                {
                    return iTaskItemList[ii];
                }
            }
            return null;
        }

        /// <summary>
        /// 内部タスクから録画用タスクを抽出する
        /// </summary>
        protected List<TwMngItemBase> GetRecordTaskListRef(List<TwMngItemBase> iTaskItemList)
        {
            // Builds a new list holding references to the items whose search-data status is
            // Recoding. The items themselves are shared, not copied.
            List<TwMngItemBase> list = new List<TwMngItemBase>();
            foreach (var item in iTaskItemList)
            {
                if (item.mAppSrchData.status == AppConst.SVStatus.Recoding)
                {
                    list.Add(item);
                }
            }

            return list;
        }

        /// <summary>
        /// 内部タスクからオンライン用タスクを抽出する
        /// </summary>
        protected List<TwMngItemBase> GetOnlineTaskListRef(List<TwMngItemBase> iTaskItemList)
        {
            // Uses an as-cast, so every item must be a TwMngItemTimeLine. EndWait uses the result
            // to refetch all online tasks together before a recording stops.
            List<TwMngItemBase> list = new List<TwMngItemBase>();
            foreach (var wIAItem in iTaskItemList)
            {
                var item = wIAItem as TwMngItemTimeLine;
                if (item.mOnline)
                {
                    list.Add(item);
                }
            }

            return list;
        }

        /// <summary>
        /// タスク開始（派生先用）
        /// </summary>
        /// <param name="RequestId"></param>
        public override ErrCode StartTask(int RequestId)
        {
            // Runs synchronously up to the point where the first fetch is queued. A NoError result
            // only means the task was registered, or deliberately skipped; fetch results arrive
            // later through the task's notify callbacks.
            string className = GetType().FullName;
            string methodName = MethodBase.GetCurrentMethod().Name;

            // AppLogへ開始ログ出力
            string wMes = TwCommon.TwAppLogFmt(className, methodName,
                $">>ReqId[{RequestId}]");
            AppLog.OutLog(AppLog.LogLevel.Info, wMes);

            // Chooses the online or offline list from the current search data. Err0001 is returned
            // when the id has no search data at all.
            List<TwMngItemBase> wTaskItemList = SelectTaskList(RequestId);
            if (wTaskItemList == null)
            {
                // AppLogへエラーログ出力
                wMes = TwCommon.TwAppLogFmt(className, methodName, RequestId,
                        "対象タスクが取得できませんでした。");
                AppLog.OutLog(AppLog.LogLevel.Error, wMes);
                return ErrCode.Err0001;
            }

            // ===== 以下 mTaskItemList操作 =====
            Monitor.Enter(wTaskItemList);
            try
            {
                wMes = TwCommon.TwAppLogFmt(className, methodName, RequestId,
                        "▼Monitor.Enter");
                AppLog.OutLog(AppLog.LogLevel.Debug, wMes);

                // ここからログ(デバッグ用Trial)
                try
                {
                    // Dumps both task lists for diagnosis. The empty catch makes sure a failure
                    // while logging cannot stop the task from starting. The foreach casts every
                    // item to TwMngItemTimeLine.
                    AppLog.OutLog(AppLog.LogLevel.Info,
                        TwCommon.TwAppLogFmt(className, methodName, RequestId,
                        $"TaskList(On )({mTaskItemList_Online.Count()})"));
                    foreach (TwMngItemTimeLine item in mTaskItemList_Online)
                    {
                        var sWork = $"  SrchId[{item.mAppSrchDataId.ToString()}]";
                        sWork += $"Type[{item.mTaskType.ToString()}] ";

                        AppLog.OutLog(AppLog.LogLevel.Info,
                            TwCommon.TwAppLogFmt(className, methodName, RequestId, sWork));
                    }
                    AppLog.OutLog(AppLog.LogLevel.Info,
                        TwCommon.TwAppLogFmt(className, methodName, RequestId,
                        $"TaskList(Off)({mTaskItemList_Offline.Count()})"));
                    foreach (TwMngItemTimeLine item in mTaskItemList_Offline)
                    {
                        var sWork = $"  SrchId[{item.mAppSrchDataId.ToString()}]";
                        sWork += $"Type[{item.mTaskType.ToString()}] ";

                        AppLog.OutLog(AppLog.LogLevel.Info,
                            TwCommon.TwAppLogFmt(className, methodName, RequestId, sWork));
                    }
                }
                catch { }
                // ここまでログ(デバッグ用Trial)

                // 設定の再読込
                TwCommon.ReloadConfig();

                // ハッシュタグチェックの更新
                TwCommon.hashTagCheckUtil.Refresh();

                Control.TwitterAPControlData wTAPCtr =
                                    Control.TwitterAPControlData.GetInstance();
                // Read after the reload, while the lock is held. The task item is built from a
                // Clone of this object, and judgeType decides its type.
                AppData.SearchTweetData wAppSrchData = wTAPCtr.GetSearchTweetData(RequestId);
                var type = judgeType(wAppSrchData);

                // 開始指定「無し」→終了する？
                if (type == TaskType.Wait)
                {
                    // A Wait task is never added to a list. A later EndTask for this id therefore
                    // finds no item, and EndWait just sends the end notification.
                    wMes = TwCommon.TwAppLogFmt(className, methodName,
                        $"ReqId[{RequestId}]:Wait指定です");
                    AppLog.OutLog(AppLog.LogLevel.Info, wMes);
                    return ErrCode.NoError; // 後続処理は実行しない
                }

                // With saving disabled, a Recoding request is dropped the same way as Wait. It
                // also leaves RecordTaskCount unchanged.
                if(!TwCommon.IsSaveEnable && type == TaskType.Recoding)
                {
                    wMes = TwCommon.TwAppLogFmt(className, methodName,
                        $"ReqId[{RequestId}]:保存不可設定です");
                    AppLog.OutLog(AppLog.LogLevel.Info, wMes);
                    return ErrCode.NoError; // 後続処理は実行しない
                }

                // 運用表示データの作成
                var wTaskItem =
                                    new TwMngItemTimeLine(RequestId, wAppSrchData.Clone());

                // 最新の検索情報を取得
                var wAppSrchData2 = Control.TwitterAPControlData.GetInstance()
                                    .GetSearchTweetData(RequestId); // 最新情報
                // Channel data is checked on a second, fresh read of the search data. On failure
                // Err0001 is returned before the item is added to any list or counted, so nothing
                // needs to be undone.
                if (wAppSrchData2.channelData == null)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error,
                        TwCommon.TwAppLogFmt(className, methodName, RequestId,
                        $"検索情報 No channelData(Null)"));
                    return ErrCode.Err0001;
                }
                if (wAppSrchData2.channelData.Count == 0)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error,
                        TwCommon.TwAppLogFmt(className, methodName, RequestId,
                        $"検索情報 No channelData(Count=0)"));
                    return ErrCode.Err0001;
                }

                wMes = TwCommon.TwAppLogFmt(className, methodName, RequestId,
                    $"Type:[{wTaskItem.mTaskType.ToString()}]");
                AppLog.OutLog(AppLog.LogLevel.Info, wMes);

                // 本体処理との連携情報
                wTaskItem.RegistNtfTaskChangeFunction(mNotifyChangeFunction);
                wTaskItem.RegistNotifyTaskEndFunction(mNotifyEndFunction);

                // The task keeps its own copy of the tweet-count callback, so later calls to
                // RegistNotifySetTweetCnt do not reach tasks that already exist.
                wTaskItem.mDlgSetTweetCnt = mDlgSetTweetCnt;

                // Added while the lock is held, so the timer, UpdateNow and EndWait can find the
                // item by id as soon as this method releases the list.
                wTaskItemList.Add(wTaskItem);

                // 実行中数をインクリメントする
                if (wTaskItem.mTaskType == TaskType.Recoding)
                {

                    // Balanced by the decrement in EndWait, which runs only for tasks that reached
                    // this point.
                    RecordTaskCount++;

                }

                // Live用新規キーワードの抽出
                switch (wTaskItem.mTaskType)
                {
                    // mAddTags is a single field shared by all tasks. Each Live or time-shift
                    // start overwrites it with this task's addHushTag, and GetTweetOnlineSub adds
                    // it once to the combined query whenever such a task is in the batch.
                    case TaskType.Live:
                    case TaskType.TimeShiftPlay:
                    case TaskType.TimeShiftAndRecodingPlay:
                    case TaskType.TimeShiftRecord:
                    case TaskType.TimeShiftAndRecodingRecord:
                        mAddTags = wTaskItem.mAppSrchData.addHushTag;
                        break;
                }
                // ログ
                if (wTaskItem.mSinceDt.HasValue)
                {
                    wMes = TwCommon.TwAppLogFmt(className, methodName,
                        RequestId, $"SinceDt:[{wTaskItem.mSinceDt.Value.ToString("yyyy/MM/dd HH:mm:ss")}]");
                }
                else
                {
                    wMes = TwCommon.TwAppLogFmt(className, methodName,
                        RequestId, $"SinceDt:[{""}]");
                }
                AppLog.OutLog(AppLog.LogLevel.Info, wMes);

                if (wTaskItem.mTaskType == TaskType.Recoding)
                {
                    wMes = TwCommon.TwAppLogFmt(className, methodName,
                        RequestId, $"AdTag:(Record[{wTaskItem.mAppSrchData.addHushTag}])");
                }
                else
                {
                    wMes = TwCommon.TwAppLogFmt(className, methodName,
                        RequestId, $"AdTag:(Live[{mAddTags}])");
                }
                AppLog.OutLog(AppLog.LogLevel.Info, wMes);

                wMes = TwCommon.TwAppLogFmt(className, methodName,
                    RequestId, $"Path Rec:[{wTaskItem.SaveDirRecord}]");
                AppLog.OutLog(AppLog.LogLevel.Info, wMes);

                wMes = TwCommon.TwAppLogFmt(className, methodName,
                    RequestId, $"  RecImg:[{wTaskItem.SaveDirRecordImg}]");
                AppLog.OutLog(AppLog.LogLevel.Info, wMes);

                wMes = TwCommon.TwAppLogFmt(className, methodName,
                    RequestId, $"  Ts(Ad):[{wTaskItem.SaveDirTsRecord}]");
                AppLog.OutLog(AppLog.LogLevel.Info, wMes);

                // 保存フォルダ作成
                if (wTaskItem.mTaskType != TaskType.Playing)
                {
                    // Folders are created for every type except Playing. The time-shift folder is
                    // created whatever IsSaveEnable says; the record and image folders only when
                    // saving is enabled.
                    if (!string.IsNullOrEmpty(wTaskItem.SaveDirTsRecord))
                    {
                        Directory.CreateDirectory(wTaskItem.SaveDirTsRecord);
                    }
                    if (TwCommon.IsSaveEnable)
                    {
                        if (!string.IsNullOrEmpty(wTaskItem.SaveDirRecord))
                        {
                            Directory.CreateDirectory(wTaskItem.SaveDirRecord);

                            if (wTaskItem.mTaskType == TaskType.Recoding ||
                                wTaskItem.mTaskType == TaskType.TimeShiftAndRecodingRecord)
                            {
                                // Only Recoding and TimeShiftAndRecodingRecord tasks store the
                                // station, default hashtag, second hashtag and added tags
                                // alongside the record folder.
                                wTaskItem.SaveRecordTag(
                                    wTaskItem.mAppChData.broadcastingStation,
                                    wTaskItem.mAppChData.defaultHashTag,
                                    wTaskItem.mAppChData.hashTag2,
                                    wTaskItem.mAppSrchData.addHushTag);
                            }
                        }
                        if (!string.IsNullOrEmpty(wTaskItem.SaveDirRecordImg))
                        {
                            Directory.CreateDirectory(wTaskItem.SaveDirRecordImg);
                        }
                    }
                }

                // GetTweetNow runs on a pool thread. It blocks on Monitor.Enter for this same list
                // until the finally below releases it, so the first fetch always sees the item
                // fully set up.
                dlgExecNow wDlgExecNow = new dlgExecNow(GetTweetNow);
                AsyncCallback cb = new AsyncCallback(execNowEndCallback);
                var mode = TwMngItemBase.SearchKeyworkMode.Start;
                // Start mode makes GetTweetOnlineSub use the larger start page limit and lets a
                // time-shift record task fetch back from its since date.
                wDlgExecNow.BeginInvoke(wTaskItem, mode, wTaskItemList, cb, wDlgExecNow);

            }
            finally
            {
                wMes = TwCommon.TwAppLogFmt(className, methodName, RequestId,
                        "▲Monitor.Exit");
                AppLog.OutLog(AppLog.LogLevel.Debug, wMes);
                // Released in finally, so every early return above, and any exception, still frees
                // the list.
                Monitor.Exit(wTaskItemList);
            }

            return ErrCode.NoError;

        }

        /// <summary>
        /// タスク終了（派生先用）
        /// </summary>
        /// <param name="RequestId"></param>
        public override ErrCode EndTask(int RequestId)
        {
            string className = GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // AppLogへ開始ログ出力
            string work = TwCommon.TwAppLogFmt(className, methodName, $">>ReqId[{RequestId}]");
            AppLog.OutLog(AppLog.LogLevel.Info, work);

            try
            {
                // EndWait runs asynchronously. NoError here only means the stop was queued;
                // completion is reported through the notify-end callback, whether the stop
                // succeeds or fails.
                dlgEndWait1 dlg = new dlgEndWait1(EndWait);
                AsyncCallback cb = new AsyncCallback(EndCallback1);
                dlg.BeginInvoke(RequestId, cb, dlg);

                return AppConst.ErrCode.NoError;
            }
            catch (Exception ex)
            {
                work = TwCommon.TwAppLogFmt(className, methodName,
                    $" ReqId[{RequestId}]{ex.MsgForLog()}");
                AppLog.OutLog(AppLog.LogLevel.Error, work);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                return ErrCode.Err0001;
            }
        }

        /// <summary>
        /// タスク更新（派生先用）
        /// </summary>
        /// <param name="RequestId"></param>
        /// <param name="updateType">検索更新種別</param>
        public override ErrCode UpdateTask(int RequestId, UpdateType updateType)
        {
            string className = GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // AppLogへ開始ログ出力
            string work = TwCommon.TwAppLogFmt(className, methodName, $">>ReqId[{RequestId}]");
            AppLog.OutLog(AppLog.LogLevel.Info, work);

            try
            {

                dlgEndWait1 dlg = null;

                // A channel tag change or a time-shift start change is ignored on purpose, so the
                // task does not reconnect. A search request re-runs only for offline play tasks.
                // Every other update type goes to UpdateNow.
                if(updateType == UpdateType.ChangeChannelTag)
                {
                    // チャンネルタグ変更通知は何もしない（無駄な再接続をさせない）
                    return ErrCode.NoError;
                }
                else if (updateType == UpdateType.ChangeTimeShiftStart)
                {
                    // TS開始時刻変更通知
                    // 再接続をさせない。
                    return ErrCode.NoError;
                }
                else if (updateType == UpdateType.SearchRequest)
                {
                    // 再生タスクは特別扱い（再生検索の再実行）
                    if (ChkOnlineSearch(RequestId) == ResultOnlineSearch.Offline)
                    {
                        dlg = new dlgEndWait1(UpdateNowPlay);
                    }
                    else
                    {
                        return ErrCode.NoError;
                    }
                }
                else
                {
                    dlg = new dlgEndWait1(UpdateNow);
                }
                AsyncCallback cb = new AsyncCallback(EndCallback1);
                // Both update workers share EndCallback1, because dlgEndWait1 fits UpdateNow and
                // UpdateNowPlay as well as EndWait.
                dlg.BeginInvoke(RequestId, cb, dlg);

                return AppConst.ErrCode.NoError;
            }
            catch (Exception ex)
            {
                work = TwCommon.TwAppLogFmt(className, methodName, $" ReqId[{RequestId}]{ex.MsgForLog()}");
                AppLog.OutLog(AppLog.LogLevel.Error, work);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                return ErrCode.Err0001;
            }
        }

        /// <summary>
        /// 非同期実行の終了コールバック
        /// 例外もここで処理
        /// </summary>
        /// <param name="ar"></param>
        private void execNowEndCallback(IAsyncResult ar)
        {
            try
            {
                // EndInvoke rethrows any exception that escaped GetTweetNow. Here it is only
                // logged, because GetTweetNow already reports its own errors to the task.
                dlgExecNow dlg = (dlgExecNow)ar.AsyncState;
                dlg.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "Error(AsyncCb):" + ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
            }
        }

        /// <summary>
        /// 非同期呼び出し用
        /// </summary>
        /// <param name="inTaskItem"></param>
        /// <param name="getMode"></param>
        /// <param name="SyncTaskItemList"></param>
        protected void GetTweetNow(
            TwMngItemBase inTaskItem,
            TwMngItemBase.SearchKeyworkMode getMode,
            List<TwMngItemBase> SyncTaskItemList)
        {
            // Performs the first fetch for a newly started task, under the lock of the list
            // StartTask added it to. Online tasks are searched once and the shared timer is
            // started if needed; offline tasks are loaded from files.
            string className = GetType().FullName;
            string methodName = MethodBase.GetCurrentMethod().Name;

            // AppLogへ開始ログ出力
            string wMes = TwCommon.TwAppLogFmt(className, methodName, inTaskItem.mAppSrchDataId, "");
            AppLog.OutLog(AppLog.LogLevel.Info, wMes);

            // StartTask only passes TwMngItemTimeLine items, so the cast gives a usable reference.
            var wTaskItem = inTaskItem as TwMngItemTimeLine;

            TwNotifyParam wErrNtfParam = new TwNotifyParam();
            try
            {

                // Blocks until StartTask, or any other worker holding this list, has released it.
                Monitor.Enter(SyncTaskItemList);
                try
                {
                    wMes = TwAppLogFmt(className, methodName,
                        "▼Monitor.Enter");
                    AppLog.OutLog(AppLog.LogLevel.Debug, wMes);

                    // If EndWait already marked the task for exit before this worker got the lock,
                    // no fetch is made and no timer is started.
                    if (wTaskItem.mExitFlag)
                    {
                        wMes = TwCommon.TwAppLogFmt(className, methodName, inTaskItem.mAppSrchDataId,
                            "終了要求検出");
                        AppLog.OutLog(AppLog.LogLevel.Info, wMes);
                        return;
                    }

                    DateTime checkTime = DateTime.Now;

                    // 一時作成しておく。
                    List<TwMngItemBase> signalTaskItemList = new List<TwMngItemBase>();
                    // The fetch helpers take lists, so the single task is wrapped in a temporary
                    // list. The timer batches all online tasks separately.
                    signalTaskItemList.Add(wTaskItem);
                    if(wTaskItem.mOnline == true)
                    {
                        // The task's own since id, since date and count seed the first search.
                        // GetTweetOnlineSub writes the highest returned id back into wSinceId.
                        ulong? wSinceId = wTaskItem.mSinceId;
                        DateTime? wSinceDt = wTaskItem.mSinceDt;
                        int? wMaxCount = wTaskItem.mMaxCount;

                        // オンラインの「初回」取得なので前回キャプチャは削除する
                        wTaskItem.DeleteTweetFile();

                        // Before this search the previous capture file is deleted, so the first
                        // online result starts a fresh file.
                        GetTweetOnlineSub(signalTaskItemList, ref wSinceId, wSinceDt, wMaxCount, checkTime, getMode);
                        // The shared since id is only seeded when no other online task has set it
                        // yet. A running timer's position is never moved back by a newly started
                        // task.
                        if (!mSinceId.HasValue)
                        {
                            mSinceId = wSinceId;
                        }

                        // Lets the timer include this task in interval batches from now on.
                        wTaskItem.mIntervalExecFlag = true;

                        // Only the first online task creates the timer. The exit and busy flags
                        // are reset first so the callback is not blocked by state left by an
                        // earlier stop. The timer first fires after mCheckInterval and then
                        // repeats at that period.
                        if (mTimer == null)
                        {
                            mSearchExitFlag = false;
                            mBusy = false;

                            TimerCallback timerCallback = this.timerCallBack;

                            mTimer = new Timer(timerCallback);

                            mTimer.Change(mCheckInterval, mCheckInterval);
                        }

                    }
                    else
                    {
                        // Offline tasks are read from stored files and get no timer; they are
                        // reloaded only through UpdateNowPlay.
                        wTaskItem.mIntervalExecFlag = true;
                        GetTweetOfflineSub(signalTaskItemList, checkTime, getMode);
                    }
                }
                finally
                {
                    wMes = TwCommon.TwAppLogFmt(className, methodName, inTaskItem.mAppSrchDataId,
                        "▲Monitor.Exit");
                    AppLog.OutLog(AppLog.LogLevel.Debug, wMes);
                    Monitor.Exit(SyncTaskItemList);
                }
            }
            catch (Exception ex)
            {
                // Errors from the fetch or lock are pushed to the task with
                // CallNtfTaskChangeForce, so they are reported even when a normal change
                // notification would be suppressed.
                wMes = TwCommon.TwAppLogFmt(className, methodName, 
                    $" ReqId[{mAppSrchDataId}]{ex.MsgForLog()}");
                AppLog.OutLog(AppLog.LogLevel.Error, wMes);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());

                wErrNtfParam.SetErr(ErrCode.Err0001, ex);
                wTaskItem.CallNtfTaskChangeForce(wErrNtfParam);
            }
        }

        /// <summary>
        /// 非同期呼び出し用
        /// 更新系処理
        /// </summary>
        /// <param name="RequestId"></param>
        protected void UpdateNow(int RequestId)
        {
            // Applies a search-data update to one online Live or time-shift task. New added
            // keywords either trigger an immediate timer run (Live) or a separate KeywordAdd fetch
            // (time-shift record types).
            string className = GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // AppLogへ開始ログ出力
            string work = TwCommon.TwAppLogFmt(className, methodName, RequestId, "");
            AppLog.OutLog(AppLog.LogLevel.Info, work);

            // 通知パラメータ
            TwNotifyParam wErrNtfParam = new TwNotifyParam(RequestId);

            TwMngItemTimeLine wTaskItem = null;
            try
            {
                // Lists are chosen again from current data, so the item must still be in the list
                // the data now points to.
                List<TwMngItemBase> wTaskItemList = SelectTaskList(RequestId);
                if (wTaskItemList == null)
                {
                    // AppLogへ警告ログ出力
                    work = TwCommon.TwAppLogFmt(className, methodName, RequestId, "対象タスクが取得できませんでした。");
                    AppLog.OutLog(AppLog.LogLevel.Warning, work);

                    return; //後続処理は実行しない。
                }
                // ===== 以下 mTaskItemList操作 =====
                Monitor.Enter(wTaskItemList);
                try
                {
                    work = TwAppLogFmt(className, methodName, "▼Monitor.Enter");
                    AppLog.OutLog(AppLog.LogLevel.Debug, work);

                    // At most one of these becomes true, depending on the task type, and it
                    // decides which of the two follow-up actions below runs.
                    bool execSwInterval = false; // ウェイトリセット（頻度up・または即実行）フラグ
                    bool execSwNewKeyWord = false;

                    // 対象タスク（IDで絞込）
                    wTaskItem = (TwMngItemTimeLine)GetTaskItemRef(RequestId, wTaskItemList);
                    // EndWait may already have removed the item, because update and stop are
                    // queued independently.
                    if (wTaskItem == null)
                    {
                        // AppLogへログ出力
                        work = TwCommon.TwAppLogFmt(className, methodName, RequestId, "対象タスクが（すでに）存在しません");
                        AppLog.OutLog(AppLog.LogLevel.Info, work);
                        return; //後続処理は実行しない。
                    }

                    if (wTaskItem.mExitFlag)
                    {
                        work = TwCommon.TwAppLogFmt(className, methodName, RequestId,
                            "終了要求検出");
                        AppLog.OutLog(AppLog.LogLevel.Info, work);
                        return; //後続処理は実行しない。
                    }

                    // 処理を限定
                    if (wTaskItem.mTaskType != TaskType.Live &&
                        wTaskItem.mTaskType != TaskType.TimeShiftAndRecodingRecord &&
                        wTaskItem.mTaskType != TaskType.TimeShiftRecord &&
                        wTaskItem.mTaskType != TaskType.TimeShiftAndRecodingPlay &&
                        wTaskItem.mTaskType != TaskType.TimeShiftPlay  )
                    {
                        // Recoding, Playing and Wait tasks are left untouched here. For time-shift
                        // play types only the search data is swapped below.
                        return;
                    }

                    // 最新の検索情報を取り直す
                    Control.TwitterAPControlData wTAPCtr =
                                        Control.TwitterAPControlData.GetInstance();
                    // The task's previous search data is kept so its added tags can be compared
                    // with the new ones.
                    AppData.SearchTweetData oldAppSrchData = wTaskItem.mAppSrchData; // Backup部分
                    // The task stores the result of Clone, not the control object itself, so later
                    // edits in the control data do not reach the task until the next update.
                    var newAppSrchData = wTAPCtr.GetSearchTweetData(RequestId).Clone();

                    // Updates the shared added tags that GetTweetOnlineSub puts into every batch
                    // containing a Live or time-shift task.
                    mAddTags = newAppSrchData.addHushTag; // 前バージョンに合せる。

                    // wNewKeys holds the keywords that getNewKeywords reports as added between the
                    // old and the new addHushTag. An empty array means no follow-up fetch is
                    // needed.
                    string[] wNewKeys = TwCommon.getNewKeywords(oldAppSrchData.addHushTag, newAppSrchData.addHushTag);

                    work = TwCommon.TwAppLogFmt(className, methodName, RequestId, $"AdTag:[{mAddTags}]");
                    AppLog.OutLog(AppLog.LogLevel.Info, work);
                    work = TwCommon.TwAppLogFmt(className, methodName, RequestId, $"  new:[{string.Join(" ",wNewKeys)}]");
                    AppLog.OutLog(AppLog.LogLevel.Info, work);


                    // Live tasks are served by the timer, so new keywords only cause an earlier
                    // tick. Time-shift record tasks need an immediate keyword-specific fetch
                    // instead.
                    if (wTaskItem.mTaskType == TaskType.Live)
                    {

                        if (wNewKeys.Count() > 0)
                        {
                            execSwInterval = true;
                        }
                    }
                    else if (wTaskItem.mTaskType == TaskType.TimeShiftAndRecodingRecord ||
                        wTaskItem.mTaskType == TaskType.TimeShiftRecord)
                    {
                        if (wNewKeys.Count() > 0)
                        {
                            execSwNewKeyWord = true;
                        }
                    }

                    // The swap happens before either action, so both the immediate tick and the
                    // KeywordAdd fetch already use the new tags.
                    wTaskItem.mAppSrchData = newAppSrchData; // 実体交換

                    if (execSwInterval)
                    {
                        wTaskItem.mExecNow = true;
                        // A due time of zero makes the timer fire at once, after which it
                        // continues at the normal interval.
                        mTimer.Change(new TimeSpan(0, 0, 0), mCheckInterval); // 即時（継続用）
                    }
                    else if (execSwNewKeyWord)
                    {
                        // 変更指示
                        TwMngItemBase.SearchKeyworkMode getMode = TwMngItemBase.SearchKeyworkMode.KeywordAdd;

                        // The new keywords are stored space-joined, and the counter is increased
                        // on each addition. The KeywordAdd fetch below reads both from the task.
                        wTaskItem.mAddKeywordNew = string.Join(" ", wNewKeys);
                        wTaskItem.mAddKeywordFileId++;

                        List<TwMngItemBase> signalTaskItemList = new List<TwMngItemBase>();
                        signalTaskItemList.Add(wTaskItem);

                        // 実引数(実体の上書き)
                        ulong? _SinceId = wTaskItem.mSinceId;
                        DateTime? _SinceDt = wTaskItem.mSinceDt;
                        // For TimeShiftRecord the since date is first passed through
                        // CheckTsKeepTime, and the result replaces the task's own since date for
                        // this fetch.
                        if (wTaskItem.mTaskType == TaskType.TimeShiftRecord)
                        {
                            _SinceDt = TwMngItemTimeLine.CheckTsKeepTime(_SinceDt);
                        }
                        int? _MaxCount = wTaskItem.mMaxCount;
                        DateTime checkTime = DateTime.Now;

                        // The updated _SinceId is thrown away, so this one-off fetch neither moves
                        // the shared mSinceId nor the task's own since id. KeywordAdd mode also
                        // skips the shared theme tags.
                        GetTweetOnlineSub(signalTaskItemList,
                                ref _SinceId, _SinceDt, _MaxCount, checkTime, getMode);
                    }
                }
                finally
                {
                    work = TwAppLogFmt(className, methodName, "▲Monitor.Exit");
                    AppLog.OutLog(AppLog.LogLevel.Debug, work);
                    Monitor.Exit(wTaskItemList);
                }
            }
            catch (Exception ex)
            {
                work = TwCommon.TwAppLogFmt(className, methodName, $" ReqId[{RequestId}]{ex.MsgForLog()}");
                AppLog.OutLog(AppLog.LogLevel.Error, work);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());

                // If the item was found, the error goes through the task's forced notification.
                // Otherwise it goes to the manager-level change callback, tagged with the request
                // id.
                wErrNtfParam.SetErr(ErrCode.Err0001, ex);

                // 番組状態によっては通知されない場合があるので
                // 強制変更するように注意（wTaskItem.CallNtfTaskChangeForce）
                if (wTaskItem != null)
                {
                    wTaskItem.CallNtfTaskChangeForce(wErrNtfParam);
                }
                else
                {
                    wErrNtfParam.AppSrchDataId = RequestId;
                    CallNotifyChangeFunction(wErrNtfParam);
                }
            }
        }

        /// <summary>
        /// 非同期呼び出し用
        /// 更新系処理（再生系の処理のみ）
        /// </summary>
        /// <param name="RequestId"></param>
        protected void UpdateNowPlay(int RequestId)
        {
            // Re-runs a play task's file-based load after its play search settings change. Only
            // Playing and the two time-shift play types are accepted.
            string className = GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // AppLogへ開始ログ出力
            string work = TwCommon.TwAppLogFmt(className, methodName, RequestId, "");
            AppLog.OutLog(AppLog.LogLevel.Info, work);

            // 通知パラメータ
            TwNotifyParam wErrNtfParam = new TwNotifyParam(RequestId);

            TwMngItemTimeLine wTaskItem = null;
            try
            {
                List<TwMngItemBase> wTaskItemList = SelectTaskList(RequestId);
                if (wTaskItemList == null)
                {
                    // AppLogへ警告ログ出力
                    work = TwCommon.TwAppLogFmt(className, methodName, RequestId, "対象タスクが取得できませんでした。");
                    AppLog.OutLog(AppLog.LogLevel.Warning, work);

                    return; //後続処理は実行しない。
                }
                // ===== 以下 mTaskItemList操作 =====
                Monitor.Enter(wTaskItemList);
                try
                {
                    work = TwCommon.TwAppLogFmt(className, methodName, RequestId, "▼Monitor.Enter");
                    AppLog.OutLog(AppLog.LogLevel.Debug, work);

                    // 対象タスク（IDで絞込）
                    wTaskItem = (TwMngItemTimeLine)GetTaskItemRef(RequestId, wTaskItemList);
                    if (wTaskItem == null)
                    {
                        // AppLogへログ出力
                        work = TwCommon.TwAppLogFmt(className, methodName, RequestId, "対象タスクが（すでに）存在しません");
                        AppLog.OutLog(AppLog.LogLevel.Info, work);
                        return; //後続処理は実行しない。
                    }

                    if (wTaskItem.mExitFlag)
                    {
                        work = TwCommon.TwAppLogFmt(className, methodName, RequestId,
                            "終了要求検出");
                        AppLog.OutLog(AppLog.LogLevel.Info, work);
                        return; //後続処理は実行しない。
                    }

                    // 処理を限定
                    if (wTaskItem.mTaskType != TaskType.Playing &&
                        wTaskItem.mTaskType != TaskType.TimeShiftAndRecodingPlay &&
                        wTaskItem.mTaskType != TaskType.TimeShiftPlay)
                    {
                        work = TwCommon.TwAppLogFmt(className, methodName, RequestId, "not PlayTask");
                        AppLog.OutLog(AppLog.LogLevel.Debug, work);
                        return;
                    }

                    // 最新の検索情報を取り直す
                    Control.TwitterAPControlData wTAPCtr =
                                        Control.TwitterAPControlData.GetInstance();
                    // Unlike UpdateNow, the task's search data is not replaced. Only the three
                    // play search fields are copied onto it, and SetPlaySearchParam then
                    // recalculates the task's play parameters from them.
                    AppData.SearchTweetData newAppSrchData = wTAPCtr.GetSearchTweetData(RequestId);

                    // 再生用検索パラメータのみ上書きを行う。
                    wTaskItem.mAppSrchData.playingSearchMode = newAppSrchData.playingSearchMode;
                    wTaskItem.mAppSrchData.playingSearchTime = newAppSrchData.playingSearchTime;
                    wTaskItem.mAppSrchData.playingSearchTweetID = newAppSrchData.playingSearchTweetID;
                    wTaskItem.SetPlaySearchParam();

                    // 一時作成しておく。
                    List<TwMngItemBase> signalTaskItemList = new List<TwMngItemBase>();
                    signalTaskItemList.Add(wTaskItem);

                    DateTime checkTime = DateTime.Now;

                    TwMngItemBase.SearchKeyworkMode getMode = TwMngItemBase.SearchKeyworkMode.Interval;
                    // Interval mode is passed to MergeTweetToAppList, so the reload is merged the
                    // same way as a routine refresh rather than a start.
                    GetTweetOfflineSub(signalTaskItemList, checkTime, getMode);
                }
                finally
                {
                    work = TwCommon.TwAppLogFmt(className, methodName, RequestId, "▲Monitor.Exit");
                    AppLog.OutLog(AppLog.LogLevel.Debug, work);
                    Monitor.Exit(wTaskItemList);
                }
            }
            catch (Exception ex)
            {
                work = TwCommon.TwAppLogFmt(className, methodName, $" ReqId[{RequestId}]{ex.MsgForLog()}");
                AppLog.OutLog(AppLog.LogLevel.Error, work);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());

                wErrNtfParam.SetErr(ErrCode.Err0001, ex);

                // 番組状態によっては通知されない場合があるので
                // 強制変更するように注意（wTaskItem.CallNtfTaskChangeForce）
                if (wTaskItem != null)
                {
                    wTaskItem.CallNtfTaskChangeForce(wErrNtfParam);
                }
                else
                {
                    wErrNtfParam.AppSrchDataId = RequestId;
                    CallNotifyChangeFunction(wErrNtfParam);
                }
            }
        }

        /// <summary>
        /// 非同期呼び出し用
        /// 停止（待ち）処理
        /// </summary>
        /// <param name="RequestId"></param>
        private void EndWait(int RequestId)
        {
            // Stops one task. Recording tasks first get a final online fetch, then the task is
            // flagged for exit, its files are removed, it leaves the list, and the end
            // notification is sent. If this was the last online task, the timer is stopped too.
            string className = GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // AppLogへ開始ログ出力
            string work = TwCommon.TwAppLogFmt(className, methodName, RequestId, "");
            AppLog.OutLog(AppLog.LogLevel.Info, work);

            // 通知パラメータ
            TwNotifyParam wErrNtfParam = new TwNotifyParam(RequestId);

            // 処理終了の目印
            TwMngItemTimeLine wTaskItem = null;
            try
            {
                List<TwMngItemBase> wTaskItemList = SelectTaskList(RequestId);
                if (wTaskItemList == null)
                {
                    // AppLogへ警告ログ出力
                    work = TwCommon.TwAppLogFmt(className, methodName, RequestId, "対象タスクが取得できませんでした。");
                    AppLog.OutLog(AppLog.LogLevel.Warning, work);

                    return; //後続処理は実行しない。
                }

                // ここまで来させた時刻(録画停止前の最大ID取得用)
                DateTime checkTime = DateTime.Now;
                // Set only when this call disposes the timer. It is waited on after the lock is
                // released.
                AutoResetEvent wDisposeEvent = null;

                // ===== 以下 mTaskItemList操作 =====
                Monitor.Enter(wTaskItemList);
                try
                {
                    work = TwCommon.TwAppLogFmt(className, methodName, RequestId, "▼Monitor.Enter");
                    AppLog.OutLog(AppLog.LogLevel.Debug, work);

                    //ここからログ(デバッグ用Trial)
                    try
                    {
                        // The same empty-catch diagnostic dump as in StartTask, so a logging
                        // failure cannot block the stop.
                        AppLog.OutLog(AppLog.LogLevel.Info,
                            TwCommon.TwAppLogFmt(className, methodName, RequestId,
                            $"TaskList(On )({mTaskItemList_Online.Count()})"));
                        foreach (TwMngItemTimeLine item in mTaskItemList_Online)
                        {
                            var sWork = $"  SrchId[{item.mAppSrchDataId.ToString()}]";
                            sWork += $"Type[{item.mTaskType.ToString()}] ";

                            AppLog.OutLog(AppLog.LogLevel.Info,
                                TwCommon.TwAppLogFmt(className, methodName, RequestId, sWork));
                        }
                        AppLog.OutLog(AppLog.LogLevel.Info,
                            TwCommon.TwAppLogFmt(className, methodName, RequestId,
                            $"TaskList(Off)({mTaskItemList_Offline.Count()})"));
                        foreach (TwMngItemTimeLine item in mTaskItemList_Offline)
                        {
                            var sWork = $"  SrchId[{item.mAppSrchDataId.ToString()}]";
                            sWork += $"Type[{item.mTaskType.ToString()}] ";

                            AppLog.OutLog(AppLog.LogLevel.Info,
                                TwCommon.TwAppLogFmt(className, methodName, RequestId, sWork));
                        }
                    }
                    catch { }
                    // ここまでログ(デバッグ用Trial)

                    // 対象タスク（IDで絞込）
                    wTaskItem = (TwMngItemTimeLine)GetTaskItemRef(RequestId, wTaskItemList);
                    // A missing item, for example a Wait task or one already stopped, still gets
                    // the end notification, so the caller is never left waiting.
                    if (wTaskItem == null)
                    {
                        // AppLogへログ出力
                        work = TwCommon.TwAppLogFmt(className, methodName, RequestId, "対象タスクが（すでに）存在しません");
                        AppLog.OutLog(AppLog.LogLevel.Info, work);

                        // 停止処理完了の通知
                        CallNotifyEndFunction(wErrNtfParam);
                        return; //後続処理は実行しない。
                    }

                    // Takes the stopping task out of timer batches first, because the timer only
                    // runs fetches when some online item is due.
                    wTaskItem.mIntervalExecFlag = false;

                    // 停止フラグに合わせて動作内容を変更
                    if (wTaskItem.mTaskType == TaskType.Recoding)
                    {

                        // A recording must capture tweets up to the stop, so one more search is
                        // made for all online tasks together, bounded by checkTime. checkTime was
                        // taken before waiting for the lock.
                        work = TwCommon.TwAppLogFmt(className, methodName, RequestId,
                            $"録画停止前取得");
                        AppLog.OutLog(AppLog.LogLevel.Info, work);


                        // 録画用データを残して停止する必要があるので
                        //・録画停止前の最終取得を行い、必要な記録を行う。

                        // オンライン対象を抽出
                        List<TwMngItemBase> recordTaskList = GetOnlineTaskListRef(wTaskItemList);
                        // The other online tasks are paused during the final fetch and resumed
                        // afterwards. The list still includes the stopping task, which stays
                        // paused.
                        foreach (TwMngItemTimeLine item in recordTaskList)
                        {
                            //見つかった分
                            if (!item.Equals(wTaskItem))
                            {
                                item.mIntervalExecFlag = false;  // ウェイト停止
                            }
                        }

                        // 停止開始直前情報の取得
                        wTaskItem.mIsRecordEnd = true; // 録画停止記録作成用の印
                        // Starts from the shared since id, with no since date and no count. If no
                        // since id exists yet, GetTweetOnlineSub falls back to
                        // TimeLineBackCountLive.
                        ulong? wSinceId = mSinceId; // GetTweetOnlineSubの引数書式に合せた

                        DateTime? wSincedt = null;
                        int? wMaxCount = null;

                        TwMngItemBase.SearchKeyworkMode getMode = TwMngItemBase.SearchKeyworkMode.RecordEnd;

                        GetTweetOnlineSub(recordTaskList, ref wSinceId,
                                            wSincedt, wMaxCount, checkTime, getMode);
                        // The shared since id moves to the highest id of the final fetch, so the
                        // next timer tick continues from there instead of fetching again.
                        this.mSinceId = wSinceId; // 終了時最大IDを控えて次回間隔取得に繋げる
                        foreach (TwMngItemTimeLine item in recordTaskList)
                        {
                            //見つかった分
                            if (!item.Equals(wTaskItem))
                            {
                                item.mIntervalExecFlag = true;  // ウェイト再開
                            }
                        }
                    }

                    // 終了要求を出して
                    wTaskItem.mExitFlag = true;

                    // 不要ファイルを削除する
                    try
                    {
                        // A failure while deleting the task's temporary files is only logged, so
                        // the stop still completes.
                        wTaskItem.DeleteTweetFile();
                    }
                    catch (Exception ex)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                    }

                    // 実行中数をデクリメントする
                    if (wTaskItem.mTaskType == TaskType.Recoding)
                    {
                        // Clamped at zero, so a surplus stop cannot make IsExistRecordTask
                        // misreport.
                        RecordTaskCount--;
                        if(RecordTaskCount < 0)
                        {
                            RecordTaskCount = 0;
                        }
                    }

                    // 対象キーを内部タスクリストから削除する
                    bool NowRemove = wTaskItemList.Remove(wTaskItem);
                    // A false result is only logged at debug level. It happens if the item is no
                    // longer in the list.
                    if (NowRemove == false)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Debug, "内部タスクの削除に失敗しました");
                    }

                    // オンラインに連動する最大Id（前回リクエストでの）の初期化
                    if (ChkOnlineSearch(RequestId) == ResultOnlineSearch.Online)
                    {
                        // When no online item remains, the shared since id is cleared. The next
                        // online start then seeds it from its own since date or count.
                        var tarItems = wTaskItemList.Where(n => (n as TwMngItemTimeLine).mOnline);
                        if (tarItems.Count() == 0)
                        {
                            mSinceId = null;
                        }
                    }

                    // 最後の停止で、オンラインならタイマーも停止する。
                    if (wTaskItemList.Count == 0)
                    {
                        // With the list empty, the timer is stopped: the exit flag makes any
                        // callback that is already queued return early, Change(-1, -1) halts
                        // further ticks, and Dispose with the event signals once running callbacks
                        // finish.
                        if (ChkOnlineSearch(RequestId) == ResultOnlineSearch.Online && mTimer != null)
                        {
                            mSearchExitFlag = true;
                            mTimerDisposeEvent = new AutoResetEvent(false);
                            wDisposeEvent = mTimerDisposeEvent;
                            mTimer.Change(-1, -1);
                            mTimer.Dispose(mTimerDisposeEvent);
                            mTimer = null;
                        }

                        // Clears the now-empty list.
                        wTaskItemList.Clear(); // 最後に掃除
                    }
                }
                finally
                {
                    work = TwCommon.TwAppLogFmt(className, methodName, RequestId, "▲Monitor.Exit");
                    AppLog.OutLog(AppLog.LogLevel.Debug, work);
                    Monitor.Exit(wTaskItemList);
                }

                // The wait happens outside the lock because timerCallBack takes the same online
                // list. Waiting inside it would stop a running callback from finishing. The wait
                // is capped at ten seconds.
                if (ChkOnlineSearch(RequestId) != ResultOnlineSearch.Offline)
                {
                    if (wDisposeEvent != null)
                    {
                        wDisposeEvent.WaitOne(10000); // Timerのコールバック完了を待つ。
                        wDisposeEvent.Close();
                        // The field is cleared only if it still holds this call's event, so an
                        // event installed by a later stop is left alone.
                        if (mTimerDisposeEvent == wDisposeEvent)
                        {
                            mTimerDisposeEvent = null;
                        }
                    }
                }
                // End notification comes before disposal, so the receiver can still read the
                // task's state.
                wTaskItem.CallNtfTaskEnd(wErrNtfParam);

                wTaskItem.Dispose();
            }
            catch (Exception ex)
            {
                work = TwCommon.TwAppLogFmt(className, methodName, $" ReqId[{RequestId}]{ex.MsgForLog()}");
                AppLog.OutLog(AppLog.LogLevel.Error, work);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());

                wErrNtfParam.SetErr(ErrCode.Err0001, ex);

                // On failure the end notification is still sent, through the task if it was found
                // or through the manager callback with the id, so the caller always learns that
                // the stop finished.
                if (wTaskItem != null)
                {
                    wTaskItem.CallNtfTaskEnd(wErrNtfParam);
                }
                else
                {
                    wErrNtfParam.AppSrchDataId = RequestId;
                    CallNotifyEndFunction(wErrNtfParam);
                }
            }
        }

        /// <summary>
        /// タイマー側処理
        /// 現在タスク間隔での処理
        /// </summary>
        /// <param name="state"></param>
        protected override void timerCallBack(Object state)
        {
            // Runs on each timer tick. When any online task is due, every online task is searched
            // in one combined query, and the shared since id advances to the highest id returned.
            string className = GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string work = "";

            // 前回の処理が終わっていなければ処理を抜ける。

            if (mBusy)
            {
                return;
            }
            // mBusy is checked and set before the lock, so a tick that arrives while the previous
            // one still runs returns at once instead of queueing on the lock.
            mBusy = true;

            // ===== 以下 mTaskItemList操作 =====
            Monitor.Enter(mTaskItemList_Online);
            try
            {
                try
                {
                    // ハッシュタグチェックの更新
                    TwCommon.hashTagCheckUtil.Refresh();

                    // 終了要求済みなら処理しない
                    if (mSearchExitFlag)
                    {
                        // Set by EndWait before it disposes the timer, so a tick that was already
                        // queued does no work once the last online task has stopped.
                        return;
                    }

                    List<TwMngItemBase> wTaskItemList = new List<TwMngItemBase>();

                    // 時刻情報を取得
                    DateTime checkTime = DateTime.Now;

                    // 現在タスク間隔での処理
                    // 間隔時間が経過している時は同様の処理をまとめて実行する
                    bool ExistExecInterval = false;
                    // Only needs to find one online item whose CheckInterval is due. For example,
                    // with three online tasks of which one is due, all three join the batch below.
                    foreach (var pItem in mTaskItemList_Online)
                    {
                        var item = (TwMngItemTimeLine)pItem;

                        if ((item.mOnline) && (item.CheckInterval(checkTime)))
                        {
                            ExistExecInterval = true;
                            break;
                        }
                    }
                    if (ExistExecInterval)
                    {
                        foreach (var pItem in mTaskItemList_Online)
                        {
                            var item = (TwMngItemTimeLine)pItem;
                            if (item.mOnline)
                            {
                                wTaskItemList.Add(item);
                            }
                        }
                    }

                    // 実行指示があった場合は処理実行
                    if (wTaskItemList.Count > 0)
                    {

                        // Shared state: the batch continues from mSinceId and writes the new
                        // highest id back, so consecutive ticks do not fetch the same tweets
                        // again.
                        ulong? wSinceId = mSinceId; // GetTweetOnlineSubの引数書式に合せた

                        DateTime? wSincedt = null;
                        int? wMaxCount = null;

                        TwMngItemBase.SearchKeyworkMode getMode = TwMngItemBase.SearchKeyworkMode.Interval;

                        GetTweetOnlineSub(wTaskItemList, ref wSinceId, wSincedt, wMaxCount, checkTime, getMode);

                        // オンラインのSinceIdを保持：停止時の属性初期化で利用する
                        mSinceId = wSinceId;
                    }

                }
                catch (Exception ex)
                {
                    // int.MinValue marks an error that is not tied to a single request id, because
                    // the tick covers all online tasks.
                    TwNotifyParam wErrNtfParam = new TwNotifyParam(int.MinValue);

                    work = TwAppLogFmt(className, methodName, ex.MsgForLog());
                    AppLog.OutLog(AppLog.LogLevel.Error, work);
                    wErrNtfParam.ErrCode = ErrCode.Err0001;

                    CallNotifyChangeFunction(wErrNtfParam);
                }

            }
            finally
            {
                // Cleared in finally before the lock is released, so the next tick can run even
                // after an exception or an early return.
                mBusy = false;
                Monitor.Exit(mTaskItemList_Online);
            }

        }

        /// <summary>
        /// オンライン用サブ関数
        /// </summary>
        protected void GetTweetOnlineSub(
            List<TwMngItemBase> taskItemList,
            ref ulong? ioSinceId,
            DateTime? inSinceDt,
            int? inGetCount,
            DateTime checkTime,
            TwMngItemBase.SearchKeyworkMode getMode)
        {
            // Performs one search for a batch of online tasks. It builds a combined query, calls
            // the API wrapper with DivideResults as the result callback, flushes or merges each
            // task's results, and then sends notifications. ioSinceId is advanced only when the
            // search succeeds.
            string className = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // AppLogへ開始ログ出力
            string wMes = TwAppLogFmt(className, methodName, "");
            AppLog.OutLog(AppLog.LogLevel.Info, wMes);

            TwNotifyParam wErrNtfParam = new TwNotifyParam();
            try
            {

                // ---------------------------------------------------
                // 初期化を行う
                // ---------------------------------------------------
                // アカウント情報の存在チェック
                AccountData? wAccountData = CommonProc.GetAccountDataLastLogin();

                // アカウント情報がある場合は検索済みとする。
                bool wSearchedAccountFirst = (wAccountData != null) ? true : false;

                // wHaveTimeShiftTaskFlag becomes true if any task is Live or one of the time-shift
                // types. Recording tags are collected per task, each followed by a space.
                bool wHaveTimeShiftTaskFlag = false;
                string wRecordingTags = string.Empty;

                for (int ii = 0; ii < taskItemList.Count; ii++) // Monitorによる排他制御あり
                {
                    // The last notify state is backed up before it is reset. The backup lets the
                    // notify loop at the end detect a recovery from an earlier error.
                    taskItemList[ii].mBkupNtfParam = TwNotifyParam.MyCopy(taskItemList[ii].mLastNtfParam);
                    taskItemList[ii].mLastNtfParam = new TwNotifyParam();

                    // 最終検索時刻（前回の処理日時）をセットする
                    taskItemList[ii].LastExecDt = checkTime;

                    switch (((TwMngItemTimeLine)taskItemList[ii]).mTaskType)
                    {
                        case TwMngItemTimeLine.TaskType.Live:
                        case TwMngItemTimeLine.TaskType.TimeShiftPlay:
                        case TwMngItemTimeLine.TaskType.TimeShiftAndRecodingPlay:
                        case TwMngItemTimeLine.TaskType.TimeShiftRecord:
                        case TwMngItemTimeLine.TaskType.TimeShiftAndRecodingRecord:
                            wHaveTimeShiftTaskFlag = true;
                            break;

                        case TwMngItemTimeLine.TaskType.Recoding:
                            // 録画用キーワードの算出
                            if (!string.IsNullOrEmpty(taskItemList[ii].mAppSrchData.addHushTag))
                            {
                                // For example, two Recoding tasks with tags "#a" and "#b" give "#a
                                // #b ".
                                wRecordingTags += taskItemList[ii].mAppSrchData.addHushTag + " ";
                            }
                            break;
                    }

                    ((TwMngItemTimeLine)taskItemList[ii]).mSearchedAccount = wSearchedAccountFirst ||
                            ((TwMngItemTimeLine)taskItemList[ii]).mSearchedAccount;
                }

                // Continuing the example, with mAddTags "#x" and a Live task in the batch,
                // wAllTags becomes "#x #a #b ".
                string wAllTags = string.Empty;

                // TimeShiftは Live＋Recordをまとめて取る
                if (wHaveTimeShiftTaskFlag)
                {
                    wAllTags = wAllTags + mAddTags + " ";
                }

                wAllTags = wAllTags + wRecordingTags;

                string wCommonTags = string.Empty;
                // 追加キー
                if (getMode != TwMngItemBase.SearchKeyworkMode.KeywordAdd)
                {
                    // AddThemaTags upper-cases the tags and drops duplicates. KeywordAdd skips
                    // this step, so JoinHashtag gets empty common tags and builds the query from
                    // the task data alone.
                    AddThemaTags(ref wCommonTags, wAllTags);
                }

                // 検索クエリの作成
                string HashTagList = JoinHashtag(wCommonTags, taskItemList, getMode);
                // An empty query ends the call with a Warning pushed to every task. In RecordEnd
                // mode, a stopping recording task that has an account flag set also gets a zero
                // tweet count recorded.
                if (string.IsNullOrEmpty(HashTagList))
                {
                    wErrNtfParam.ErrCode = ErrCode.Warning;
                    wErrNtfParam.ErrDetail =
                        $"[{MethodBase.GetCurrentMethod().DeclaringType.ToString()}:" +
                        $"{MethodBase.GetCurrentMethod().Name}]" +
                        $"(時系列)ハッシュタグが設定されてません";

                    wMes = TwCommon.TwAppLogFmt(className, methodName,
                        $"(時系列)ハッシュタグ/キーワードが設定されてません");
                    AppLog.OutLog(AppLog.LogLevel.Warning, wMes);

                    for (int ii = 0; ii < taskItemList.Count; ii++)
                    {
                        taskItemList[ii].CallNtfTaskChangeForce(wErrNtfParam);

                        if(getMode == TwMngItemBase.SearchKeyworkMode.RecordEnd)
                        {
                            var wITaskItem = (TwMngItemTimeLine)taskItemList[ii];
                            if (wITaskItem.mIsRecordEnd == true && wITaskItem.mSearchedAccount)
                            {
                                // 件数0の記録を行う。
                                mDlgSetTweetCnt(wITaskItem.SvdFilePath, 0);
                            }
                        }
                    }
                    return;
                }

                // リクエスト前に内部リストをクリアする
                foreach (TwMngItemTimeLine item in taskItemList)
                {
                    // Inner lists are cleared before the request, so DivideResults only fills them
                    // with this search's statuses.
                    item.ClearTweetInnerList(true, false, true, true);
                }

                DateTime? wSinceDt = null;
                int? wGetCount = null;
                // A known since id wins, and the since date and count are ignored. If neither id,
                // date nor count is set, TimeLineBackCountLive sets how many tweets are fetched
                // back.
                if (!ioSinceId.HasValue)
                {
                    wSinceDt = inSinceDt;
                    wGetCount = inGetCount;
                }

                if (!ioSinceId.HasValue && !wSinceDt.HasValue && !wGetCount.HasValue)

                {
                    wGetCount = TwCommon.TimeLineBackCountLive;
                }

                ulong? wMax_Id = null; // 使用最大ID
                // In RecordEnd mode the search is capped with a max id looked up by checkTime, so
                // tweets posted after the stop request are left out.
                if(getMode == TwMngItemBase.SearchKeyworkMode.RecordEnd)
                {
                    wMax_Id = GetRecordEndMaxId(checkTime);
                }
                else
                {
                    wMax_Id = null;
                }

                // 取得ページ上限
                int wSearchApiPageMaxNow = TwCommon.SearchApiPageMaxLive;

                // Start, KeywordAdd and RecordEnd use SearchApiPageMaxStart. Interval uses
                // SearchApiPageMaxRecord while any recording task exists, and SearchApiPageMaxLive
                // otherwise.
                switch (getMode)
                {
                    case TwMngItemBase.SearchKeyworkMode.Start:
                    case TwMngItemBase.SearchKeyworkMode.KeywordAdd:
                    case TwMngItemBase.SearchKeyworkMode.RecordEnd:
                        wSearchApiPageMaxNow = TwCommon.SearchApiPageMaxStart;
                        break;

                    default:
                        if (IsExistRecordTask())
                        {
                            wSearchApiPageMaxNow = TwCommon.SearchApiPageMaxRecord;
                        }
                        break;
                }

                // Without a last-login account no search is made. A stopping recording task that
                // is marked for record end and flagged as account-searched is still flushed, so
                // its record is finished.
                if (!wSearchedAccountFirst)
                {
                    // アカウント情報が存在しなければここで実行終了
                    // 録画停止の処理だけは実行させておくこと
                    for (int ii = 0; ii < taskItemList.Count; ii++) // Monitorによる排他制御あり
                    {
                        var taskItem = (TwMngItemTimeLine)taskItemList[ii];
                        switch (taskItem.mTaskType)
                        {
                            case TwMngItemTimeLine.TaskType.Recoding:
                            case TwMngItemTimeLine.TaskType.TimeShiftAndRecodingRecord:
                                if((getMode == TwMngItemBase.SearchKeyworkMode.RecordEnd) &&
                                    (taskItem.mIsRecordEnd == true) &&
                                    (taskItem.mSearchedAccount == true))
                                {
                                    taskItem.FlashInnerAll(getMode);
                                }
                                break;
                        }
                    }
                    return;
                }

                string token = wAccountData.Value.token;
                string tokenSecret = wAccountData.Value.tokenSecret;
                string ConsumerKey = TwCommon.GetConsumerKey();
                string consumerKeySecret = TwCommon.GetConsumerSecret();

                // The wrapper calls DivideResults with the batch and returns the highest id in
                // wIdMax and a result item in decRes. Errors are written into wErrNtfParam.
                ErrCode wRet = twApiWrapper.TwApSearchCallbackType(HashTagList, ioSinceId,
                                wGetCount, wSinceDt, wMax_Id,
                                ConsumerKey, consumerKeySecret, token, tokenSecret,
                                out ulong? wIdMax, out ResultItem decRes,
                                new DlgDivideResult(DivideResults), taskItemList,
                                getMode, ref wErrNtfParam,
                                wSearchApiPageMaxNow, TwCommon.SearchApiPageMaxMaxId);

                // On failure every task gets a forced error notification, and record-type tasks
                // are still flushed. Exceptions during that flush are ignored. ioSinceId stays as
                // it was, so the next call retries from the same position.
                if (wRet != ErrCode.NoError)
                {
                    for (int ii = 0; ii < taskItemList.Count; ii++)
                    {
                        taskItemList[ii].CallNtfTaskChangeForce(wErrNtfParam);
                    }

                    // エラー時も内部状態を反映する
                    try
                    {
                        for (int ii = 0; ii < taskItemList.Count; ii++)
                        {
                            var taskItem = (TwMngItemTimeLine)taskItemList[ii];
                            switch(taskItem.mTaskType)
                            {
                                case TaskType.Recoding:
                                case TaskType.TimeShiftAndRecodingRecord:
                                    if(getMode == TwMngItemBase.SearchKeyworkMode.RecordEnd &&
                                        taskItem.mIsRecordEnd == false)
                                    {
                                        taskItem.FlashInnerAll(TwMngItemBase.SearchKeyworkMode.Interval);
                                    }
                                    else
                                    {
                                        taskItem.FlashInnerAll(getMode);
                                    }
                                    break;

                                case TaskType.TimeShiftRecord:
                                    taskItem.FlashInnerAll(getMode);
                                    taskItem.DeleteOldTweetFile();
                                    break;
                            }
                        }
                    }
                    catch(Exception)
                    {
                    }
                    return;
                }

                // Only a successful search moves the caller's since id forward.
                ioSinceId = wIdMax;

                wSinceDt = null;

                // For RecordEnd the newest status's id is stored as the max id for its creation
                // time, but only when none is registered for that time yet.
                if(getMode == TwMngItemBase.SearchKeyworkMode.RecordEnd)
                {
                    if(!string.IsNullOrEmpty(decRes.created_at))
                    {
                        var wWorkDt = TwCommon.CreateAtToDateTime(decRes.created_at);

                        // 未登録時のみ登録を行う。
                        if (!GetRecordEndMaxId(wWorkDt).HasValue)
                        {
                            SetRecordEndMaxId(decRes.id.Value, wWorkDt);
                        

                            AppLog.OutLog(AppLog.LogLevel.Info,
                                $"●Record End用 MaxId更新 : max_id={decRes.id}, date={wWorkDt}");

                        }
                    }
                }


                // Live tasks merge into the app list, recording tasks flush everything, and
                // TimeShiftRecord tasks flush and then remove old files. Other types are not
                // processed here.
                for (int ii = 0; ii < taskItemList.Count; ii++)
                {
                    var taskItem = (TwMngItemTimeLine)taskItemList[ii];
                    switch (taskItem.mTaskType)
                    {
                        case TwMngItemTimeLine.TaskType.Live:
                            taskItem.MergeTweetToAppList(getMode);
                            break;

                        case TwMngItemTimeLine.TaskType.Recoding:
                        case TwMngItemTimeLine.TaskType.TimeShiftAndRecodingRecord:
                            if (getMode == TwMngItemBase.SearchKeyworkMode.RecordEnd && !taskItem.mIsRecordEnd)
                            {
                                // A recording task in a RecordEnd batch that is not itself
                                // stopping flushes as a routine interval, not as a record end.
                                taskItem.FlashInnerAll(TwMngItemBase.SearchKeyworkMode.Interval);
                            }
                            else
                            {
                                taskItem.FlashInnerAll(getMode);
                            }
                            break;

                        case TwMngItemTimeLine.TaskType.TimeShiftRecord:
                            taskItem.FlashInnerAll(getMode);

                            // 古いファイルを削除する
                            taskItem.DeleteOldTweetFile();
                            break;
                    }
                }

                // 通知
                for (int ii = 0; ii < taskItemList.Count; ii++)
                {
                    var taskItem = (TwMngItemTimeLine)taskItemList[ii];

                    // 前回エラーから復帰した場合は反映を強制する。
                    if (taskItem.mReqNtfChg == false &&
                        (taskItem.mLastNtfParam.ErrCode == ErrCode.NoError) &&
                        taskItem.mBkupNtfParam.ErrCode != ErrCode.NoError)
                    {
                        // A task whose previous notification was an error and whose current one is
                        // clean counts as recovered. For recording types the change is then
                        // forced, so the display leaves the error state.
                        if (taskItem.mTaskType == TwMngItemTimeLine.TaskType.Recoding ||
                            taskItem.mTaskType == TwMngItemTimeLine.TaskType.TimeShiftRecord ||
                            taskItem.mTaskType == TwMngItemTimeLine.TaskType.TimeShiftAndRecodingRecord)
                        {
                            taskItem.mReqNtfChg = true; // 反映を強制する。
                        }
                    }

                    // Runs for every task in the batch after all flushing, so notifications
                    // reflect the merged results.
                    taskItem.CallNtfTaskChange();
                }

                wMes = TwAppLogFmt(className, methodName, "end.");
                AppLog.OutLog(AppLog.LogLevel.Info, wMes);
            }
            catch (Exception ex)
            {
                // Each task in the batch receives the same exception as a forced error
                // notification.
                for (int ii = 0; ii < taskItemList.Count; ii++)
                {
                    wMes = TwCommon.TwAppLogFmt(className, methodName, 
                        $" ReqId[{mAppSrchDataId}]{ex.MsgForLog()}");
                    AppLog.OutLog(AppLog.LogLevel.Error, wMes);
                    AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());

                    wErrNtfParam.SetErr(ErrCode.Err0001, ex);
                    taskItemList[ii].CallNtfTaskChangeForce(wErrNtfParam);
                }
            }
        }

        /// <summary>
        /// DLLコールバック実行関数
        /// 取得結果をタスクごとに分別し
        /// それぞれのリスト処理を実行する
        /// </summary>
        /// <param name="taskItemList">タスクリスト</param>
        /// <param name="getMode">取得モード</param>
        /// <param name="decRes">取得結果</param>
        /// <param name="ntfParam">エラー情報のUI側渡し先</param>
        /// <returns>エラー情報</returns>
        public override ErrCode DivideResults(
            List<TwMngItemBase> taskItemList, TwMngItemBase.SearchKeyworkMode getMode,
            TweetSearchResult decRes, ref TwNotifyParam ntfParam)
        {
            // Called back by the API wrapper with search results. It sorts each status into the
            // inner lists of the tasks it fits, by date, by added keyword and by channel tag, and
            // then merges the record-type tasks. It returns NoError on every path that does not
            // throw.
            string className = GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // AppLogへ開始ログ出力
            string work = TwCommon.TwAppLogFmt(className, methodName, "Start");
            AppLog.OutLog(AppLog.LogLevel.Info, work);

            // Record-type tasks have their tweet lists cleared on every call, so each merge below
            // only carries this call's statuses.
            foreach (var pTaskItem in taskItemList)
            {
                var taskItem = (TwMngItemTimeLine)pTaskItem;
                switch (taskItem.mTaskType)
                {
                    case TaskType.Recoding:
                    case TaskType.TimeShiftRecord:
                    case TaskType.TimeShiftAndRecodingRecord:
                        // 記録向けは毎回クリアする
                        taskItem.ClearOnlyTweetInnerList(true, false, true);
                        break;
                }
            }

            if (decRes != null &&
                decRes.statuses != null)
            {
                foreach (var status in decRes.statuses)
                {
                    // 各タスクにわける
                    Regex vTTChecker = CreateChannelTagChecker(status);

                    var wTweetStatusString = string.Empty;
                    foreach (var vItem in taskItemList)
                    {
                        TwMngItemTimeLine vTaskItem = (TwMngItemTimeLine)vItem;

                        // 取得開始時刻以降のものであること
                        DateTime wCapturedat = TwCommon.CreateAtToDateTime(status.created_at);
                        // Only statuses created at or after the task's since date are kept. For
                        // example, with a since date of 12:00:00, a status from 11:59:59 is
                        // skipped and one from 12:00:00 is kept. Every task must have mSinceDt
                        // set.
                        if (DateTime.Compare(vTaskItem.mSinceDt.Value, wCapturedat) <= 0)
                        {
                            // 追加キーワードに該当するものの採取
                            if (vTaskItem.mTaskType == TwMngItemTimeLine.TaskType.Live)
                            {
                                // Live tasks keep a status in the separate added-key list when
                                // their added tags match either the decoded text or the decoded
                                // screen name.
                                if (TwCommon.hashTagCheckUtil.IsInAddKey(vTaskItem.mAppSrchData.addHushTag, TwCommon.DecordTweetText(status.text)) ||
                                    TwCommon.hashTagCheckUtil.IsInAddKey(vTaskItem.mAppSrchData.addHushTag, TwCommon.DecordTweetText(status.user.screen_name)))
                                {
                                    vTaskItem.AddTweetInnerListAddKey(status);
                                }
                            }
                            // TimeShift, Record記録を行う。
                            else if (vTaskItem.mTaskType == TwMngItemTimeLine.TaskType.TimeShiftRecord ||
                                vTaskItem.mTaskType == TwMngItemTimeLine.TaskType.Recoding ||
                                vTaskItem.mTaskType == TwMngItemTimeLine.TaskType.TimeShiftAndRecodingRecord)
                            {
                                // Record-type tasks put added-tag matches straight into the main
                                // inner list.
                                if (TwCommon.hashTagCheckUtil.IsInAddKey(vTaskItem.mAppSrchData.addHushTag, TwCommon.DecordTweetText(status.text)) ||
                                    TwCommon.hashTagCheckUtil.IsInAddKey(vTaskItem.mAppSrchData.addHushTag, TwCommon.DecordTweetText(status.user.screen_name)))
                                {
                                    vTaskItem.AddTweetInnerList(status);
                                }
                            }

                            // チャンネルタグの処理
                            if (vTTChecker != null)
                            {
                                // The task's channel tags are its default hashtag plus the present
                                // tag of hashTag2, formatted before matching against the status.
                                string WorkRoomTag = vTaskItem.mAppChData.defaultHashTag + " " +
                                                     vTaskItem.mAppChData.hashTag2.presentTag;
                                wTweetStatusString = FormatChannelTagString(WorkRoomTag);

                                if (CheckChannnelTag(vTTChecker, wTweetStatusString))
                                {
                                    // 録画の記録時のみ、プロフィール画像を取得する。
                                    if (vTaskItem.mTaskType == TwMngItemTimeLine.TaskType.Recoding)
                                    {
                                        string WorkProfileImage = string.Empty;
                                        if (status.retweeted_status == null)
                                        {
                                            if (vTaskItem.GetLocalProfileImagePath(
                                                    status.user.profile_image_url, out WorkProfileImage, twApiWrapper) == 0)
                                            {
                                                vTaskItem.AddTweetInnerList(status, WorkProfileImage);
                                            }
                                            else
                                            {
                                                // 画像が取得できない場合は画像なしで追加する。
                                                vTaskItem.AddTweetInnerList(status);
                                            }
                                        }
                                        else
                                        {
                                            if (vTaskItem.GetLocalProfileImagePath(
                                                    status.retweeted_status.user.profile_image_url, out WorkProfileImage, twApiWrapper) == 0)
                                            {
                                                vTaskItem.AddTweetInnerList(status, WorkProfileImage);
                                            }
                                            else
                                            {
                                                // 画像が取得できない場合は画像なしで追加する。
                                                vTaskItem.AddTweetInnerList(status);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // 録画以外
                                        vTaskItem.AddTweetInnerList(status);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Merging happens once, after all statuses are sorted. As in GetTweetOnlineSub, a
            // recording task that is not stopping is merged in Interval mode during a RecordEnd
            // batch.
            foreach (TwMngItemTimeLine wTask in taskItemList)
            {
                switch (wTask.mTaskType)
                {
                    case TwMngItemTimeLine.TaskType.Recoding:
                    case TwMngItemTimeLine.TaskType.TimeShiftRecord:
                    case TwMngItemTimeLine.TaskType.TimeShiftAndRecodingRecord:
                        if (getMode == TwMngItemBase.SearchKeyworkMode.RecordEnd &&
                            wTask.mIsRecordEnd == false)
                        {
                            wTask.MergeTweetToAppList(TwMngItemBase.SearchKeyworkMode.Interval);
                        }
                        else
                        {
                            wTask.MergeTweetToAppList(getMode);
                        }
                        break;
                }
            }

            return ErrCode.NoError;
        }

        /// <summary>
        /// Rebuilds each offline task from stored data. It clears all inner lists, loads them,
        /// merges into the app list, clears one list again, and then notifies every task.
        /// </summary>
        protected void GetTweetOfflineSub(List<TwMngItemBase> taskItemList, DateTime checkTime, TwMngItemBase.SearchKeyworkMode getMode)
        {
            string className = GetType().FullName;
            string methodName = MethodBase.GetCurrentMethod().Name;

            // AppLogへ開始ログ出力
            string work = TwAppLogFmt(className, methodName, "");
            AppLog.OutLog(AppLog.LogLevel.Info, work);

            TwNotifyParam wErrNtfParam = new TwNotifyParam();
            try
            {

                for (int ii = 0; ii < taskItemList.Count; ii++)
                {
                    // Same backup and reset of notify state as in GetTweetOnlineSub, so both paths
                    // report in the same way.
                    taskItemList[ii].mBkupNtfParam = TwNotifyParam.MyCopy(taskItemList[ii].mLastNtfParam);
                    taskItemList[ii].mLastNtfParam = new TwNotifyParam();

                    // 最終検索時刻（前回の処理日時）をセットする
                    taskItemList[ii].LastExecDt = checkTime;
                }

                foreach (TwMngItemTimeLine taskItem in taskItemList)
                {
                    // 内部リストをクリア
                    taskItem.ClearTweetInnerList(true, true, true, true);

                    // The task's LoadInnerList fills the just-cleared lists; here that load
                    // replaces any API search.
                    taskItem.LoadInnerList(); // 内部リストへ追加

                    // 反映
                    taskItem.MergeTweetToAppList(getMode);

                    // クリア
                    taskItem.ClearTweetInnerList(false, true, false, false);
                }


                // 通知
                for (int taskIdx = 0; taskIdx < taskItemList.Count; taskIdx++)
                {
                    var taskItem = (TwMngItemTimeLine)taskItemList[taskIdx];
                    // Called for every task after all loads are done, including tasks whose merge
                    // added nothing.
                    taskItem.CallNtfTaskChange();
                }

                work = TwAppLogFmt(className, methodName, "end.");
                AppLog.OutLog(AppLog.LogLevel.Info, work);
            }
            catch (Exception ex)
            {
                // Each task gets the exception as a forced error notification, even those that had
                // already loaded without problems.
                for (int ii = 0; ii < taskItemList.Count; ii++)
                {
                    work = TwCommon.TwAppLogFmt(className, methodName, $" ReqId[{mAppSrchDataId}]{ex.MsgForLog()}");
                    AppLog.OutLog(AppLog.LogLevel.Error, work);
                    AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());

                    wErrNtfParam.SetErr(ErrCode.Err0001, ex);
                    taskItemList[ii].CallNtfTaskChangeForce(wErrNtfParam);
                }
            }
        }

        /// <summary>
        /// フォルダ削除スレッド（非同期処理）
        /// </summary>
        public AppConst.ErrCode DeleteDirectorys(List<string> folders)
        {
            // Queues deletion of the "twAPData" folder inside each subfolder of the given roots.
            // The result is read later from DeleteDirectorysResult once DeleteDirectorysBusy is
            // false.
            string className = this.GetType().FullName;
            string methodName = MethodBase.GetCurrentMethod().Name;

            // AppLogへ開始ログ出力
            string work = TwCommon.TwAppLogFmt(className, methodName, $"");
            AppLog.OutLog(AppLog.LogLevel.Info, work);

            // Checked before taking the lock. A call made while a deletion still runs returns
            // Err0001 and leaves the current run untouched.
            if (DeleteDirectorysBusy)
            {
                // AppLogへ警告ログ出力
                work = TwCommon.TwAppLogFmt(className, methodName, $"処理中です");
                AppLog.OutLog(AppLog.LogLevel.Warning, work);
                // 実行してはならない状態
                return ErrCode.Err0001; // 後続処理は実行しない。
            }

            // ===== 以下 mRootFoldersList操作 =====
            Monitor.Enter(mRootFoldersList);
            try
            {
                // Busy, cancel and result are reset under the lock, before the worker starts, so
                // the worker never sees state from an earlier run.
                DeleteDirectorysBusy = true;
                reqDeleteDirectoryCancel = false;
                DeleteDirectorysResult = new TwNotifyParam();

                // 対象フォルダの保存
                mRootFoldersList.Clear();
                foreach (var wStr in folders)
                {
                    mRootFoldersList.Add(wStr);
                }


                // ExecDeleteDic takes this same lock, so it starts only after this method's
                // finally releases it, and the copied folder list is complete by then.
                dlgEndWait dlg = new dlgEndWait(ExecDeleteDic);
                AsyncCallback cb = new AsyncCallback(EndCallback);
                dlg.BeginInvoke(cb, dlg);

                return AppConst.ErrCode.NoError;
            }
            catch (Exception ex)
            {
                work = TwCommon.TwAppLogFmt(className, methodName, $"{ex.MsgForLog()}");
                AppLog.OutLog(AppLog.LogLevel.Error, work);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                return ErrCode.Err0001; // 後続処理は実行しない。
            }
            finally
            {
                Monitor.Exit(mRootFoldersList);
            }
        }

        /// <summary>
        /// デリート処理
        /// </summary>
        private void ExecDeleteDic()
        {
            // Works in two phases under the folder-list lock: first it collects existing
            // "twAPData" folders under each root's subfolders, then it deletes those that are not
            // in use. The cancel flag is checked between folders.
            string className = GetType().FullName;
            string methodName = MethodBase.GetCurrentMethod().Name;

            // AppLogへ開始ログ出力
            string work = TwCommon.TwAppLogFmt(className, methodName, $"削除開始");
            AppLog.OutLog(AppLog.LogLevel.Info, work);

            List<string> mRemoteFolders = new List<string>(); // 削除対象フォルダ
            int delCnt = 0;

            // ===== 以下 folders(Delete予定フォルダ)操作 =====
            Monitor.Enter(mRootFoldersList);
            try
            {
                // ---------- 削除対象フォルダの探索 ----------
                mRemoteFolders.Clear();

                foreach (var rootFolder in mRootFoldersList)
                {
                    if (reqDeleteDirectoryCancel)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, $"中止します");
                        break;
                    }

                    // A root that does not exist is skipped silently. For every subfolder of an
                    // existing root, the tweet-count callback gets the svd path and uint.MaxValue,
                    // whether or not a "twAPData" folder is found.
                    if (Directory.Exists(rootFolder))
                    {
                        var sbjectDirs = Directory.GetDirectories(rootFolder);
                        foreach (var sbjectDir in sbjectDirs)
                        {
                            var remoteFolder = Path.Combine(sbjectDir, "twAPData");
                            if (Directory.Exists(remoteFolder))
                            {
                                AppLog.OutLog(AppLog.LogLevel.Info, $" -found Folder-{remoteFolder}");

                                mRemoteFolders.Add(remoteFolder);
                            }

                            var wSvdFilePath = MarshalTool.ToSvdFilePath(sbjectDir);
                            mDlgSetTweetCnt(wSvdFilePath, uint.MaxValue);
                        }
                    }
                }

                // ---------- フォルダ削除 ----------
                foreach (var remoteFolder in mRemoteFolders)
                {
                    if (reqDeleteDirectoryCancel)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, $"中止します");
                        break;
                    }

                    // 使用中は削除処理は行わせない。
                    string wKeyName = TwCommon.MakePathKeyName(remoteFolder);
                    // A folder is skipped when a global mutex exists under any of the three
                    // prefixed names built from its path key. Only folders with none of them are
                    // deleted.
                    string wEventKeyName = $"TwAP_USE_LV_{wKeyName}";

                    if (TwCommon.IsExistGlobalMutex(wEventKeyName))
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, $"削除スキップ：{remoteFolder}");
                        continue;
                    }

                    wEventKeyName = $"TwAP_USE_TS_{wKeyName}";
                    if (TwCommon.IsExistGlobalMutex(wEventKeyName))
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, $"削除スキップ：{remoteFolder}");
                        continue;
                    }

                    wEventKeyName = $"TwAP_USE_AD_{wKeyName}";
                    if (TwCommon.IsExistGlobalMutex(wEventKeyName))
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, $"削除スキップ：{remoteFolder}");
                        continue;
                    }

                    // The folder is checked again just before the recursive delete, and only
                    // deletions that actually ran are counted.
                    if (Directory.Exists(remoteFolder))
                    {
                        Directory.Delete(remoteFolder, true);
                        delCnt++;
                    }
                }

            }
            catch (Exception ex)
            {
                // The first exception ends both phases, so any remaining folders are left in
                // place. The error is reported as Err1701 with the exception.
                DeleteDirectorysResult.ErrCode = ErrCode.Err1701;
                DeleteDirectorysResult.Exception = ex;

                AppLog.OutLog(AppLog.LogLevel.Error, "フォルダ削除に失敗しました " + ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
            }
            finally
            {
                mRemoteFolders.Clear();

                // AppLogへ終了ログ出力
                work = TwCommon.TwAppLogFmt(className, methodName, $"削除終了({delCnt})");
                AppLog.OutLog(AppLog.LogLevel.Info, work);

                // Reset in finally, so a failed run still lets DeleteDirectorys start a new one.
                DeleteDirectorysBusy = false;
                reqDeleteDirectoryCancel = false;

                Monitor.Exit(mRootFoldersList);
            }
        }

        /// <summary>
        /// フォルダ削除スレッドキャンセル
        /// </summary>
        public void CancelDeleteDirectorys()
        {
            // Only sets the flag. The worker stops at its next per-folder check, and a deletion
            // already in progress finishes first.
            string className = this.GetType().FullName;
            string methodName = MethodBase.GetCurrentMethod().Name;

            // AppLogへ開始ログ出力
            string work = TwCommon.TwAppLogFmt(className, methodName, $"");
            AppLog.OutLog(AppLog.LogLevel.Info, work);

            // デッドロック回避のためロックせずに中断要求だけ出す
            reqDeleteDirectoryCancel = true;

        }

        #region "RecordTag"

        /// <summary>
        /// 番組情報の更新（外形）
        /// </summary>
        /// <param name="recSvdPath">svdファイルパス</param>
        /// <param name="recordTagData">記録向け番組情報</param>
        /// <returns>エラー情報</returns>
        public AppConst.ErrCode UpdateUseRecordTag(string recSvdPath, SettingInfo.RecordTagInfo recordTagData)
        {
            // Forwards to the static method of TwMngItemTimeLine, so callers that only hold the
            // manager can update a record's stored program information.
            return twitterAPforSV.Model.TwMngItemTimeLine.UpdateUseRecordTag(recSvdPath, recordTagData);
        }

        /// <summary>
        /// 番組情報のロード（外形）
        /// </summary>
        /// <param name="recSvdPath">svdファイルパス</param>
        /// <param name="recordTagInfo">記録番組情報エリア</param>
        /// <returns>エラー情報</returns>
        public AppConst.ErrCode LoadRecordTag(string recSvdPath, ref SettingInfo.RecordTagInfo recordTagInfo)
        {
            // Forwards to the static loader. The result is written through the ref parameter.
            return TwMngItemTimeLine.LoadRecordTag(recSvdPath, ref recordTagInfo);
        }

        #endregion



        /// <summary>
        /// 追加共通検索キーワードの追加
        /// </summary>
        /// <param name="commTags"></param>
        /// <param name="add"></param>
        protected void AddThemaTags(ref string commTags, string add)
        {
            // Both strings are upper-cased, so matching ignores case, and the result is returned
            // upper-cased.
            string wAdd = add.ToUpper();
            string wAll = commTags.ToUpper();

            // 追加キーワードの分割
            var nameParts = new[] { " ", "　" };
            // Keywords may be separated by ASCII spaces or full-width spaces.
            var targets = wAdd.Split(nameParts, StringSplitOptions.RemoveEmptyEntries);

            // 追加キーワードの検査
            for (int ii = 0; ii < targets.Count(); ii++)
            {
                // commTags is split again for every target, so a keyword repeated within add is
                // also added only once.
                var useds = wAll.Split(nameParts, StringSplitOptions.RemoveEmptyEntries);
                bool newOne = true;

                for (int jj = 0; jj < useds.Count(); jj++)
                {
                    if (useds[jj].Equals(targets[ii]))
                    {
                        newOne = false;
                    }
                }

                if (newOne)
                {
                    // Because wAll starts empty in GetTweetOnlineSub, the first append gives a
                    // leading space. For example, "" with "#a #b #a" becomes " #A", then " #A #B",
                    // and the second "#A" is skipped.
                    wAll = string.Format("{0} {1}", wAll, targets[ii]);
                        // 先頭に空白が付くケースがありうる
                }
            }

            // The merged, upper-cased list replaces the caller's string through the ref parameter.
            commTags = wAll;
        }

    }
}
