/*
 * Coordinates reads and writes of the since-ID records file between processes by wrapping every
 * load-change-save cycle in a named global mutex. A singleton instance holds the mutex handle and
 * an in-memory ReserveIdList. SyncAccount reloads the file, backs it up, adds records for new
 * accounts and drops those not in the given list; GetIDInfo then serves records from memory. Save
 * rereads the file and writes back only the since-ID values from memory, so records changed by
 * other processes are kept. SyncDeleteAccount prunes with a short-lived private instance, and
 * ReleseInstance releases the lock and the handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using twitterAPforSV.Common;
using twitterAPforSV.Model;
using System.Xml.Serialization;
using System.Reflection;
using System.Threading;

namespace twitterAPforSV.Control
{
    public class TwAccountManager
    {
        #region シングルトン
        /// <summary>
        /// Created lazily on the first GetInstance call; ReleseInstance closes it and clears the
        /// field, so the next call builds a new instance with a new mutex handle.
        /// </summary>
        private static TwAccountManager mMe;
        /// <summary>
        /// シングルトン
        /// </summary>
        /// <returns></returns>
        public static TwAccountManager GetInstance()
        {
            if (mMe == null)
            {
                mMe = new TwAccountManager();
            }

            return mMe;
        }

        /// <summary>
        /// 終了・Dispose
        /// </summary>
        public static void ReleseInstance()
        {
            if (mMe != null)
            {
                // Close releases the mutex only if this instance still holds it, then disposes the
                // handle.
                mMe.Close();
            }

            mMe = null;
        }

        /// <summary>
        /// アカウント削除の同期取得
        /// </summary>
        public static void SyncDeleteAccount()
        {
            string ClassName = MethodBase.GetCurrentMethod().DeclaringType.ToString();
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string logmessage = TwCommon.TwAppLogFmt(ClassName, MethodName, $"");
            AppLog.OutLog(AppLog.LogLevel.Info, logmessage);

            // A separate instance is used instead of the singleton, so this pruning has its own
            // mutex handle and list and leaves the singleton's in-memory records untouched; it is
            // closed in the finally below.
            TwAccountManager me = new TwAccountManager();

            try
            {
                me.StartLock();

                try
                {
                    //----------------------------------------------------
                    // SinceId情報内のデータがアカウント情報にない場合削除

                    bool UpdateFlag = false;
                    // The load result is not checked: on failure the list stays as the empty list
                    // from the constructor, the loop removes nothing and no save happens.
                    me.mReserveIdList.Load();
                    List<SettingInfo.AccountData> acclist = new List<SettingInfo.AccountData>();
                    SettingInfo.GetInstance().GetAccount(ref acclist);
                    // A null account list is treated as empty, which makes every record count as
                    // missing; e.g. three stored records and no accounts means all three are
                    // removed and the file is saved.
                    if (acclist == null)
                    {
                        acclist = new List<SettingInfo.AccountData>();
                    }

                    // Walks backwards so RemoveAt does not shift indexes still to be visited;
                    // records are matched by screenName only, while SyncAccount also compares
                    // twitterID.
                    for (int i = me.mReserveIdList.List.Count() - 1; i >= 0; i--)
                    {
                        ReserveIdList.AccountReserveData item = me.mReserveIdList.List[i];

                        var selAccData = acclist
                            .Where(n
                            => n.screenName == item.screenName);

                        // 見つからなかったら
                        if (selAccData.Count() == 0)
                        {
                            // SinceIdデータを削除
                            me.mReserveIdList.List.RemoveAt(i);
                            UpdateFlag = true;  //要更新
                        }
                    }

                    if(UpdateFlag)
                    {
                        me.mReserveIdList.Save();
                    }
                    acclist = null;//解放
                    //----------------------------------------------------
                }
                finally
                {
                    try
                    {
                        // EndLock clears mLock, so the EndLock inside Close finds nothing to
                        // release and ReleaseMutex is not called twice.
                        me.EndLock();
                        me.Close();
                    }
                    catch (Exception e)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error, "TwAccountManager.SyncDeleteAccountの例外処理内 " + e.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from StartLock or the work above ends up here and is logged, not
                // rethrown.
                logmessage = TwCommon.TwAppLogFmt(ClassName, MethodName, $"{ex.MsgForLog()}");
                AppLog.OutLog(AppLog.LogLevel.Error, logmessage);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// 予約取得SinceIdリストファイル名
        /// </summary>
        public const string RESERVEID_DATA = "ReserveIdData.xml";

        /// <summary>
        /// Every process that constructs this class opens the mutex by this same name, which is
        /// what makes the lock span processes.
        /// </summary>
        private const string MY_MUTEX_NAME = "TwitterAP_Reservation_Data";

        private Mutex mMutex = null;
        /// <summary>
        /// True only between StartLock and EndLock; it lets EndLock and Close call ReleaseMutex at
        /// most once per acquisition, since releasing a mutex the thread does not own throws
        /// ApplicationException.
        /// </summary>
        private bool mLock = false;

        /// <summary>
        /// Starts empty and only Load fills it, so GetIDInfo before the first SyncAccount finds no
        /// records.
        /// </summary>
        private ReserveIdList mReserveIdList = new ReserveIdList();

        private TwAccountManager()
        {
            // The handle is obtained here but not waited on; the lock is taken only in StartLock.
            mMutex = TwCommon.GetGlobalMutex(MY_MUTEX_NAME, false);
        }

        private void Close()
        {
            if (mMutex != null)
            {
                // EndLock runs first so a lock still held is released before the handle is
                // disposed.
                EndLock();

                mMutex.Close();
                mMutex = null;
            }
        }

        private void StartLock()
        {
            string ClassName = this.GetType().FullName;
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            String logmessage = TwCommon.TwAppLogFmt(ClassName, MethodName, $"----Start");
            AppLog.OutLog(AppLog.LogLevel.Info, logmessage);

            if (mMutex != null)
            {
                // This waits with no timeout. If the holding process exits without releasing,
                // WaitOne throws AbandonedMutexException, but this thread then owns the mutex.
                TwCommon.WaitMutex(mMutex);
            }
            // The flag is set even when the handle is null, in which case EndLock only clears it.
            this.mLock = true;

            logmessage = TwCommon.TwAppLogFmt(ClassName, MethodName, $"----End");
            AppLog.OutLog(AppLog.LogLevel.Info, logmessage);
        }

        private void EndLock()
        {
            string ClassName = this.GetType().FullName;
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            String logmessage = TwCommon.TwAppLogFmt(ClassName, MethodName, $"----Start");
            AppLog.OutLog(AppLog.LogLevel.Info, logmessage);

            if (this.mLock)
            {
                this.mLock = false;
                if (this.mMutex != null)
                {
                    this.mMutex.ReleaseMutex();
                }
            }

            logmessage = TwCommon.TwAppLogFmt(ClassName, MethodName, $"----End");
            AppLog.OutLog(AppLog.LogLevel.Info, logmessage);
        }

        /// <summary>
        /// 指定されたアカウント情報に一致するDM(メッセージ機能?)受信一覧取得を行うためのSinceIdを
        /// 管理リストへ追加
        /// </summary>
        /// <param name="inAccountList"></param>
        public void SyncAccount(List<SettingInfo.AccountData> inAccountList)
        {
            // Set when a record is added or removed; the file is written only if it ends up true.
            bool UpdateFlag = false;

            // StartLock sits outside the try, so if waiting throws, the finally never runs and no
            // release is attempted.
            this.StartLock();

            try
            {
                // j runs from 0 to 3, giving up to four load attempts; the first success triggers
                // a backup and ends the loop, so the backup only ever copies a file that was just
                // read successfully. If all four fail, the merge below works on whatever the list
                // held before.
                for (int j = 0; j <= 3; j++)
                {
                    AppConst.ErrCode ret = this.mReserveIdList.Load();
                    if (ret == AppConst.ErrCode.NoError)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, "◎情報読み込みが正常終了（バックアップファイル保存実行）");

                        //----------------------------------------------------
                        /// SinceIdリストファイルのパックアップ処理
                        /// 正常に読み込みできたらパックアップファイルを更新する
                        this.mReserveIdList.BackUp();
                        //----------------------------------------------------

                        break;
                    }
                }
                //----------------------------------------------------
                // SinceIdリスト
                List<ReserveIdList.AccountReserveData> saveDataList
                    = this.mReserveIdList.List;
                //----------------------------------------------------

                //----------------------------------------------------
                // SinceIdリスト（今回）
                List<ReserveIdList.AccountReserveData> AddDataList
                    = new List<ReserveIdList.AccountReserveData>();
                //----------------------------------------------------

                //----------------------------------------------------
                for (int i = 0; i < inAccountList.Count; i++)
                {
                    SettingInfo.AccountData account
                        = inAccountList[i];

                    //----------------------------------------------------
                    // 保存リスト内から一致するIDを探す
                    int Index = saveDataList.FindIndex(

                        dat => dat.screenName == account.screenName
                            && dat.twitterID == account.twitterID);

                    // A record matches only when both screenName and twitterID are equal; e.g. a
                    // stored record A with ID 5 and an account A with ID 6 do not match, so a new
                    // record with zero since-IDs is added and the old one is removed below because
                    // its existFlag stays false.
                    if (Index >= 0)
                    {
                        // 見つかったら登録作業見送りします
                        saveDataList[Index].existFlag = true;
                    }
                    else
                    {
                        // 見つからなかったので今回登録用リストに追加
                        ReserveIdList.AccountReserveData newdat
                            = new ReserveIdList.AccountReserveData();
                        // New records collect in a separate list and are appended only after the
                        // loop, so FindIndex above searches only records that came from the file.
                        AddDataList.Add(newdat);

                        // SinceIDは取得していない状態をあらわす
                        newdat.screenName = account.screenName;
                        newdat.twitterID = account.twitterID;   // IDも一応登録
                        newdat.ReserveDmSinceId = 0;
                        newdat.ReserveStSinceId = 0;
                        newdat.existFlag = true;

                        // 保存リストと　今回登録用リストにSinceIdが
                        // 見つからなかったので保存処理を行う
                        UpdateFlag = true;
                    }
                    //----------------------------------------------------
                }

                // 保存リストに今回登録用リストを追加
                saveDataList.AddRange(AddDataList);
                AddDataList.Clear();

                // 保存リストから指定IDを持つSinceIdが見つからなかったら
                // 保存リストデータを削除
                for (int i = saveDataList.Count() - 1; i >= 0; i--)
                {
                    var item = saveDataList[i];

                    // existFlag is not stored in the file, so every loaded record starts false and
                    // only those matched above or just added are true; the rest belong to accounts
                    // absent from inAccountList and are dropped, walking backwards so RemoveAt
                    // skips nothing.
                    if (!item.existFlag)
                    {
                        // SinceIdデータを削除
                        saveDataList.RemoveAt(i);
                        UpdateFlag = true;  //要更新
                    }
                }
                //----------------------------------------------------

                //----------------------------------------------------
                // 現在情報と、今回の変更情報を参照し
                // 変更点があれば保存を行う
                if (UpdateFlag)
                {
                    // Writes the list directly through ReserveIdList.Save rather than the merging
                    // Save of this class, while the lock is still held.
                    this.mReserveIdList.Save();
                }
                //----------------------------------------------------
            }
            finally
            {
                try
                {
                    this.EndLock();
                }
                catch (Exception e)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, "TwAccountManager.SyncAccountの例外処理内 " + e.ToString());
                }
            }
        }

        /// <summary>
        /// 保存しているSinceId情報を取得
        /// </summary>
        /// <returns></returns>
        public ReserveIdList.AccountReserveData GetIDInfo(
            string screenName
            )
        {
            // 保存リスト内から一致するIDを探す
            int Index = this.mReserveIdList.List.FindIndex(

                dat => dat.screenName == screenName);

            // No lock is taken and the file is not read; the lookup sees only what the last Load
            // left in memory.
            if (Index >= 0)
            {
                return this.mReserveIdList.List[Index];
            }
            else
            {
                // An unknown name gets a fresh record with zero since-IDs that is not added to the
                // list, so values set on it are never written by Save.
                ReserveIdList.AccountReserveData ret
                    = new ReserveIdList.AccountReserveData();
                ret.screenName = screenName;
                return ret;
            }
        }

        /// <summary>
        /// SinceIdリスト情報をプロセス間で共有するため
        /// 現在情報同士のマージを行い、保存リストデータを
        /// 最新化してから保存処理を行う
        /// </summary>
        /// <returns></returns>
        public AppConst.ErrCode Save()
        {
            //----------------------------------------------------
            // プロセス間同期

            this.StartLock();

            // Rereads the file under the lock instead of writing memory directly, so records added
            // or removed by another process since this one loaded are kept. The result of
            // rilModel.Save is not checked, so NoError is returned even if writing fails, and
            // mReserveIdList is not refreshed from the merged copy.
            try
            {
                //----------------------------------------------------
                // 現在情報が有る場合は一度取り込む
                ReserveIdList rilModel = new ReserveIdList();
                // A failed Load leaves rilModel empty, so nothing is saved in that case.
                AppConst.ErrCode loadRet = rilModel.Load();
                // Returning from inside the try still runs the finally, so the lock is released.
                if (loadRet != AppConst.ErrCode.NoError)
                {
                    return loadRet;
                }
                // Only since-IDs are copied, and only into records already in the file; e.g. file
                // {A:5/7, B:2/3} and memory {A:9/8, C:1/1} save as {A:9/8, B:2/3}. If memory holds
                // two records with one name, First takes the earlier one.
                foreach (ReserveIdList.AccountReserveData item in rilModel.List)
                {
                    var selAccData = this.mReserveIdList.List
                        .Where(n
                        => n.screenName == item.screenName);

                    // 見つかったら
                    if (selAccData.Count() > 0)
                    {
                        item.ReserveDmSinceId
                            = selAccData.First().ReserveDmSinceId;
                        item.ReserveStSinceId
                            = selAccData.First().ReserveStSinceId;
                    }
                }
                //----------------------------------------------------

                //----------------------------------------------------
                // 保存する
                rilModel.Save();
                //----------------------------------------------------
            }
            finally
            {
                try
                {
                    this.EndLock();
                }
                catch (Exception e)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, "TwAccountManager.Saveの例外処理内 " + e.ToString());
                }
            }
            //----------------------------------------------------

            return AppConst.ErrCode.NoError;
        }
    }
}
