/*
 * Routes start, end and update requests for a request ID to one of four mode-specific managers,
 * choosing by the show mode that the shared control data holds for that ID. The constructor
 * collects every manager once through its GetInstance, so all later dispatches and registrations
 * reach those same objects. Notification callbacks registered here are passed on to the managers.
 * The end callback is also kept locally, so the root can send an end notification itself when
 * ending a task throws. Sending, remote reservation, directory deletion and recorded-tweet search
 * are forwarded to the matching manager with no logic added, and dispatch exceptions are logged
 * and returned as Err0001 instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using twitterAPforSV.Common;
using static twitterAPforSV.AppData;

namespace twitterAPforSV.Model
{
    /// <summary>
    /// ツイートマネージャ
    /// </summary>
    public class TwManagerRoot
    {
        #region define

        /// <summary>
        /// Cached object returned by GetInstance. Because the constructor is public, an instance
        /// made with new is separate from this one and keeps its own registered end callback.
        /// </summary>
        private static TwManagerRoot mMyInstance = null;

        #endregion

        #region private member

        /// <summary>
        /// Set once in the constructor. StartTask, EndTask and UpdateTask choose among the
        /// all-channel, recommend, timeline and scene-search managers. The reserve and send
        /// managers are reached only through the dedicated forwarding methods further down.
        /// </summary>
        protected TwManagerAllchannels mManagerAllChannels;
        protected TwManagerRecommend mManagerRecommend;
        protected TwManagerReserve mManagerReserve;
        protected TwManagerSend mManagerSend;
        protected TwManagerTimeLine mManagerTimeLine;
        protected TwManagerRecTweetSearch mManagerRecTweetSearch;
        protected DlgTwModuleNotifyFunc mRtNotifyChangeFunction = null;
        /// <summary>
        /// Stored by RegistNotifyFunction and read only in EndTask's catch block. While it is null,
        /// the fallback end notification is skipped.
        /// </summary>
        protected DlgTwModuleNotifyFunc mRtNotifyEndFunction = null;

        /// <summary>
        /// Shared store queried per request ID. Its SearchTweetData.showMode decides which manager
        /// handles a request.
        /// </summary>
        private Control.TwitterAPControlData mApCcontrolData;

        #endregion

        #region method

        /// <summary>
        /// シングルトン
        /// </summary>
        /// <returns></returns>
        public static TwManagerRoot GetInstance()
        {
            // Created on the first call, and every later call returns that same object.
            if (mMyInstance == null)
            {
                mMyInstance = new TwManagerRoot();
            }
            return mMyInstance;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TwManagerRoot()
        {
            // The control data and every manager are fetched here rather than on each call, so
            // registrations made through RegistNotifyFunction land on the same manager objects
            // that later handle the tasks.
            mApCcontrolData = Control.TwitterAPControlData.GetInstance();
            mManagerAllChannels = TwManagerAllchannels.GetInstance();
            mManagerRecommend = TwManagerRecommend.GetInstance();
            mManagerReserve = TwManagerReserve.GetInstance();
            mManagerSend = TwManagerSend.GetInstance();
            mManagerTimeLine = TwManagerTimeLine.GetInstance();
            mManagerRecTweetSearch = TwManagerRecTweetSearch.GetInstance();
        }
        
        /// <summary>
        /// タスク開始
        /// </summary>
        /// <param name="RequestId">リクエストＩＤ</param>
        /// <returns>errCode</returns>
        public AppConst.ErrCode StartTask(int RequestId)
        {
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;
            
            try
            {
                // An exception from this lookup or from the chosen manager is caught below and
                // turned into Err0001 rather than rethrown.
                SearchTweetData data = mApCcontrolData.GetSearchTweetData(RequestId);

                // For example, showMode Sequential sends the request to the timeline manager. Any
                // mode with no case here returns Err0001 without calling any manager.
                switch (data.showMode)
                {
                    case AppConst.TweetShowMode.AllChannel:
                        ret = mManagerAllChannels.StartTask(RequestId);
                        break;
                    case AppConst.TweetShowMode.Recommend:
                        ret = mManagerRecommend.StartTask(RequestId);
                        break;
                    case AppConst.TweetShowMode.Sequential:
                        ret = mManagerTimeLine.StartTask(RequestId);
                        break;
                    case AppConst.TweetShowMode.SceneSearch:
                        ret = mManagerRecTweetSearch.StartTask(RequestId);
                        break;
                    default:
                        ret = AppConst.ErrCode.Err0001;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                ret = AppConst.ErrCode.Err0001;
                // The class name and the reflected method name (StartTask) form the log prefix, so
                // each log line can be traced to this dispatch.
                string className = this.GetType().FullName;
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                string trLog = TwCommon.TwAppLogFmt(className, methodName, string.Format("ReqId:[{0}]:{1}", RequestId, ex.MsgForLog()));
                AppLog.OutLog(AppLog.LogLevel.Error, trLog);
                // The Error line holds only the short message together with the request ID. The
                // full exception text, including the stack trace, goes out at Debug level only.
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
            }

            return ret;
        }

        /// <summary>
        /// タスク終了
        /// </summary>
        /// <param name="RequestId">リクエストＩＤ</param>
        /// <returns>errCode</returns>
        public AppConst.ErrCode EndTask(int RequestId)
        {
            // Declared before the try block because the catch block and its nested fallback both
            // reuse them for several log lines.
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;
            string className = this.GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string trLog = string.Empty;

            try
            {
                SearchTweetData data = mApCcontrolData.GetSearchTweetData(RequestId);

                // The routing is the same as in StartTask, except that each manager's EndTask is
                // called.
                switch (data.showMode)
                {
                    case AppConst.TweetShowMode.AllChannel:
                        ret = mManagerAllChannels.EndTask(RequestId);
                        break;
                    case AppConst.TweetShowMode.Recommend:
                        ret = mManagerRecommend.EndTask(RequestId);
                        break;
                    case AppConst.TweetShowMode.Sequential:
                        ret = mManagerTimeLine.EndTask(RequestId);
                        break;
                    case AppConst.TweetShowMode.SceneSearch:
                        ret = mManagerRecTweetSearch.EndTask(RequestId);
                        break;
                    default:
                        ret = AppConst.ErrCode.Err0001;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // This catch covers a failed lookup as well as a throwing manager EndTask, so in
                // both cases the manager may never have sent its own end notification.
                ret = AppConst.ErrCode.Err0001;
                trLog = TwCommon.TwAppLogFmt(className, methodName, string.Format("ReqId:[{0}]:{1}", RequestId, ex.MsgForLog()));
                AppLog.OutLog(AppLog.LogLevel.Error, trLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());

                //TWManagerの終了に失敗したら、画面更新終了として終了通知する
                try
                {
                    //終了通知
                    if (this.mRtNotifyEndFunction != null)
                    {
                        // A Warning records that the end notification came from the root rather
                        // than from a manager.
                        trLog = TwCommon.TwAppLogFmt(className, methodName, string.Format("ReqId:[{0}]: NotifyEnd From TWRootMethod", RequestId));
                        AppLog.OutLog(AppLog.LogLevel.Warning, trLog);

                        //非同期通知引数作成
                        TwNotifyParam notifyParam = new TwNotifyParam(RequestId);
                        // The notification carries Err0001 and the caught exception, so the
                        // receiver gets the failure code rather than NoError.
                        notifyParam.ErrCode = ret;
                        notifyParam.Exception = ex;

                        //終了通知
                        this.mRtNotifyEndFunction(notifyParam);
                    }
                }
                catch (System.Exception)
                {
                }
            }

            // Returns Err0001 after a failed dispatch whether the fallback notification ran, was
            // skipped, or itself threw, because the inner catch discards callback exceptions.
            return ret;
        }

        /// <summary>
        /// 表示内容を更新
        /// </summary>
        /// <param name="RequestId">リクエストＩＤ</param>
        /// <returns>errCode</returns>
        public AppConst.ErrCode UpdateTask(int RequestId, TwManagerBase.UpdateType upDateType)
        {
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            try
            {
                SearchTweetData data = mApCcontrolData.GetSearchTweetData(RequestId);

                // The routing is the same as in StartTask. upDateType is passed to the chosen
                // manager unchanged.
                switch (data.showMode)
                {
                    case AppConst.TweetShowMode.AllChannel:
                        ret = mManagerAllChannels.UpdateTask(RequestId, upDateType);
                        break;
                    case AppConst.TweetShowMode.Recommend:
                        ret = mManagerRecommend.UpdateTask(RequestId, upDateType);
                        break;
                    case AppConst.TweetShowMode.Sequential:
                        ret = mManagerTimeLine.UpdateTask(RequestId, upDateType);
                        break;
                    case AppConst.TweetShowMode.SceneSearch:
                        ret = mManagerRecTweetSearch.UpdateTask(RequestId, upDateType);
                        break;
                    default:
                        ret = AppConst.ErrCode.Err0001;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // Handled like StartTask: the failure is logged and Err0001 is returned, and no
                // end notification is sent.
                ret = AppConst.ErrCode.Err0001;
                string className = this.GetType().FullName;
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                string trLog = TwCommon.TwAppLogFmt(className, methodName, string.Format("ReqId:[{0}]:{1}", RequestId, ex.MsgForLog()));
                AppLog.OutLog(AppLog.LogLevel.Error, trLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
            }

            return ret;
        }

        /// <summary>
        /// 通知関数の登録
        /// </summary>
        /// <param name="ntfChangeFunc">表示内容変更通知関数</param>
        /// <param name="ntfEndFunc">終了通知関数</param>
        /// <returns>errCode</returns>
        public AppConst.ErrCode RegistNotifyFunction(DlgTwModuleNotifyFunc ntfChangeFunc, DlgTwModuleNotifyFunc ntfEndFunc)
        {
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            // ret is overwritten by each call, so the value returned is the result of the last
            // registration only.
            ret = mManagerAllChannels.RegistNotifyChangeFunction(ntfChangeFunc);
            ret = mManagerRecommend.RegistNotifyChangeFunction(ntfChangeFunc);
            ret = mManagerTimeLine.RegistNotifyChangeFunction(ntfChangeFunc);
            ret = mManagerRecTweetSearch.RegistNotifyChangeFunction(ntfChangeFunc);
            
            // The reserve manager gets the end callback but not the change callback. The send
            // manager gets neither callback.
            ret = mManagerAllChannels.RegistNotifyEndFunction(ntfEndFunc);
            ret = mManagerRecommend.RegistNotifyEndFunction(ntfEndFunc);
            ret = mManagerTimeLine.RegistNotifyEndFunction(ntfEndFunc);
            ret = mManagerReserve.RegistNotifyEndFunction(ntfEndFunc);
            ret = mManagerRecTweetSearch.RegistNotifyEndFunction(ntfEndFunc);

            // Kept so that EndTask can still notify an end when the dispatch to a manager throws.
            this.mRtNotifyEndFunction = ntfEndFunc;

            return ret;
        }

        /// <summary>
        /// The tweet-count callback is registered only with the timeline manager.
        /// </summary>
        public AppConst.ErrCode RegistNotifySetTweetCnt(DlgSetTweetCnt func)
        {
            return this.mManagerTimeLine.RegistNotifySetTweetCnt(func);
        }

        /// <summary>
        /// 遠隔予約開始
        /// </summary>
        /// <returns>ErrorCode</returns>
        public AppConst.ErrCode RemoteReserveStart()
        {
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            // The reserve manager is driven with the fixed request ID 0 rather than an ID from the
            // caller. RemoteReserveStop uses the same 0.
            ret = mManagerReserve.StartTask(0);

            return ret;
        }

        /// <summary>
        /// 遠隔予約停止
        /// </summary>
        /// <returns>ErrorCode</returns>
        public AppConst.ErrCode RemoteReserveStop()
        {
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            // Ends the task that RemoteReserveStart started under request ID 0.
            ret = mManagerReserve.EndTask(0);

            return ret;
        }

        /// <summary>
        /// 遠隔予約通知関数の登録
        /// </summary>
        /// <param name="handlerRemoteReserveProcess">予約処理通知関数</param>
        /// <param name="reserveRecodingRemote">録画依頼通知関数</param>
        /// <returns>errCode</returns>
        public AppConst.ErrCode RemoteReserveRegistNotifyFunction(DlgHandlerRemoteReserveProcess handlerRemoteReserveProcess,
                                                                  DlgReserveRecodingRemote reserveRecodingRemote)
        {
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            // Both reservation callbacks are passed to the reserve manager only.
            ret = mManagerReserve.RegistNotifyFunction(handlerRemoteReserveProcess, reserveRecodingRemote);
            return ret;
        }

        /// <summary>
        /// ツイート送信
        /// </summary>
        /// <param name="text">ツイートテキスト</param>
        /// <param name="fromUserScreenName">ツイート元のスクリーン名（OAuth認証で使用）</param>
        /// <param name="toUserScreenName">返信先のスクリーン名(返信ツイートの時に使用)</param>
        /// <param name="tweetId">返信先のツイートID（返信ツイートの時に使用）</param>
        /// <returns></returns>
		public AppConst.ErrCode SendTweet(string text, string fromUserScreenName, string toUserScreenName, ulong? tweetId)
        {
            // Pure delegation. Account lookup, logging and the Warning-to-NoError conversion all
            // happen inside the send manager.
            return mManagerSend.SendTweet(text, fromUserScreenName, toUserScreenName, tweetId);
        }

        /// <summary>
        /// ダイレクトメッセージ送信
        /// </summary>
        /// <param name="fromUserScreenName">ツイート元のスクリーン名（OAuth認証で使用）</param>
        /// <param name="toUserID">メッセージ送信先のユーザＩＤ</param>
        /// <param name="toUserScreenName">メッセージ送信先のユーザー名</param>
        /// <param name="text">メッセージ本文</param>
		public AppConst.ErrCode SendDirectMessage(string toUserID, string toUserScreenName, string text, string fromUserScreenName)
        {
            return mManagerSend.SendDirectMessage(toUserID, toUserScreenName, text, fromUserScreenName);
        }

        /// <summary>
        /// ツイートリツイート
        /// </summary>
        /// <param name="fromUserScreenName">ツイート元のスクリーン名（OAuth認証で使用）</param>
        /// <param name="toTweetId">リツイートのツイートID</param>
		public AppConst.ErrCode SendRetweet(string fromUserScreenName, ulong toTweetId)
        {
            return mManagerSend.SendRetweet(fromUserScreenName, toTweetId);
        }

        /// <summary>
        /// ふぁぼる
        /// </summary>
        /// <param name="fromUserScreenName">ツイート元のスクリーン名（OAuth認証で使用）</param>
        /// <param name="toTweetId">お気に入りにするツイートID</param>
		public AppConst.ErrCode SendFavorites(string fromUserScreenName, ulong toTweetId)
        {
            return mManagerSend.SendFavorites(fromUserScreenName, toTweetId);
        }

        /// <summary>
        /// ダイレクトメッセージを削除
        /// </summary>
        /// <param name="screenName">ツイート元のスクリーン名（OAuth認証で使用）</param>
        /// <param name="id">削除するダイレクトメッセージのID</param>
		public AppConst.ErrCode Destroy(string screenName, ulong id)
        {
            // Deleting a direct message goes through the recommend manager, not the send manager.
            return mManagerRecommend.Destroy(screenName, id);
        }

        /// <summary>
        /// The root keeps no copy of this flag. Reads and writes go straight to the timeline
        /// manager, so the value always reflects that manager's deletion state.
        /// </summary>
        public bool DeleteDirectorysBusy
        {
            get
            {
                return mManagerTimeLine.DeleteDirectorysBusy;
            }
            set
            {
                //削除処理中は使われる。
                mManagerTimeLine.DeleteDirectorysBusy = value;
            }
        }
        /// <summary>
        /// Like DeleteDirectorysBusy, the result object is read from and written to the timeline
        /// manager directly.
        /// </summary>
        public TwNotifyParam DeleteDirectorysResult
        {
            get
            {
                return mManagerTimeLine.DeleteDirectorysResult;
            }
            set
            {
                //削除処理中は使われる。
                mManagerTimeLine.DeleteDirectorysResult = value;
            }
        }
        //TL DeleteDirectorysBusyが使われる。
        public AppConst.ErrCode DeleteDirectorys(List<string> folders)
        {
            // The whole folder list is handed to the timeline manager, which owns the busy flag
            // and the result above.
            return mManagerTimeLine.DeleteDirectorys(folders);
        }

        /// <summary>
        /// Cancellation is forwarded to the same timeline manager that runs DeleteDirectorys.
        /// </summary>
        public void CancelDeleteDirectorys()
        {
            mManagerTimeLine.CancelDeleteDirectorys();
        }

        #endregion

        #region rec検索

        /// <summary>
        /// キーワードで検索する
        /// </summary>
        /// <param name="searchKeyword">検索キーワード、マルチは行に分けたもの</param>
        /// <param name="exclusion">除外キーワード、行区切り</param>
        /// <param name="totalTweet">記録件数（0なら無制限）</param>
        /// <param name="callback">結果通知コールバック</param>
        public void SearchKeywordFromRecTweet(List<string> searchKeyword, List<string> exclusion, ulong totalTweet,
            NotifySearchKeywordState callback,
            List<TwManagerRecTweetSearch.TargetInfo> recInfoList)
        {
            // If there are no keywords or no targets, the method returns without starting a search
            // and without calling the callback. A null list throws ArgumentNullException from
            // Count(). The exclusion list is not checked here.
            if (searchKeyword.Count() == 0 || recInfoList.Count() == 0)
            {
                return;
            }

            // All arguments go to the scene-search manager unchanged.
            mManagerRecTweetSearch.Start(searchKeyword, exclusion, totalTweet, callback, recInfoList);
        }

        /// <summary>
        /// 検索キャンセル
        /// </summary>
        /// <param name="isNotify">返り値を通知するかどうか</param>
        public void CancelSearchKeywordFromRecTweet(bool isNotify)
        {
            // isNotify is passed through, so the search manager decides whether the callback hears
            // about the cancellation.
            mManagerRecTweetSearch.Cancel(isNotify);
        }

        #endregion
    }
}
