/*
 * Runs the climax-detection and toast-notification flow for TwitterAPControl, and resolves station
 * names from the channel lists. JudgeClimaxDetectStartOrStop reads the settings under
 * SettingInfoMutex and picks a status code. It packs that code with the enable flag into one int
 * and starts a fresh ClimaxDetectStartOrStopThread, which stops or starts TwManagerClimax.
 * Detection results come back through ClimaxDetectCallback, which queues programs airing now in
 * mClimaxProgramList. ShowToastForClimax then toasts the top queued entry and copies it into
 * mNotifiedProgramList. NotifyToastEvent reacts to toast events by writing the program into shared
 * memory, opening the dialog, dropping the entry and showing the next toast. mClimaxMutex guards
 * both lists, and nested calls such as ShowToastForClimax from ClimaxDetectCallback take it again
 * on the same thread, each paired with its own release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using twitterAPforSV.Common;
using twitterAPforSV.Model;
using static twitterAPforSV.AppData;
using static twitterAPforSV.AppConst;
using static twitterAPforSV.SettingInfo;
using static twitterAPforSV.Common.CommonProc;
using static twitterAPforSV.Common.AppLog;
using static twitterAPforSV.TwitterAPToSV;

namespace twitterAPforSV.Control
{
    public partial class TwitterAPControl
    {
        /// <summary>
        /// 放送局名取得
        /// </summary>
        /// <returns>放送局名</returns>
        /// チャンネルリストから同一のsourceIDとserviceIDのINDEXの値から名称を取得する。EPGで取得できる局名では、地デジ等の先頭の「Ｅ」やBS局の類似名が乱立しており使用できない。
        #region GetBroadcastingStation
        public string GetBroadcastingStation(CandidateReserveProgram crProgram)
        {
            // Stays empty until a channel matches; the finally block replaces any empty result
            // with the serviceID text, so even a missing list, an unknown source or an exception
            // still yields a non-empty name.
            string broadcastingStation = string.Empty;
            try
            {
                // Returning here still runs finally, so a missing channel list logs the warning
                // and returns the serviceID as text.
                if (mChannelList == null)
                {
                    return broadcastingStation;
                }

                SortedDictionary<ulong, SmartVisionChannel> channelList = null;
                // The exact sourceName picks one of three lists; any other source leaves
                // channelList null and falls through to the serviceID fallback.
                if (crProgram.sourceName.Equals("地上デジタル"))
                {
                    channelList = mChannelList.dgChannelList;
                }
                else if (crProgram.sourceName.Equals("BS"))
                {
                    channelList = mChannelList.bsChannelList;
                }
                else if (crProgram.sourceName.Equals("CS"))
                {
                    channelList = mChannelList.csChannelList;
                }

                if (channelList != null)
                {
                    // Only serviceID is compared, because the source is already fixed by the
                    // chosen list; the first match in key order wins.
                    foreach (SmartVisionChannel ch in channelList.Values)
                    {
                        if (ch.serviceID.Equals(crProgram.serviceID))
                        {
                            broadcastingStation = ch.serviceName;
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            { 
                // Errors are only logged, and finally still supplies the fallback name.
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".GetBroadcastingStation " + exception.ToString());
            }
            finally
            {
                if (string.IsNullOrEmpty(broadcastingStation))
                {
                    AppLog.OutLog(AppLog.LogLevel.Warning, GetType().FullName + ".GetBroadcastingStation チャンネルリストが取得できていません。");
                    // For example, serviceID 1024 with no matching channel gives "1024".
                    broadcastingStation = crProgram.serviceID.ToString();
                }
            }
            return broadcastingStation;
        }
        #endregion

        #region Climax関連
        #region 開始停止判定
        /// <summary>
        /// Status codes used below: 0 stops detection only, 1 starts it and stops the current one
        /// only when resuming, 2 stops and then restarts, and 3 cancels pending climax
        /// notifications while ranking goes on. isChangeClimax means the climax setting was
        /// toggled, and isUpdateHashTag forces a restart.
        /// </summary>
        public void JudgeClimaxDetectStartOrStop(bool isUpdateHashTag, bool isChangeClimax=false)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, "JudgeClimaxDetectStartOrStop() 盛り上がり判定処理開始 ▼");
            int status = 1;  //0:無効, 1:削除 + Stanby開始, 2:削除 + 開始, 3:チャンネルリスト
            // Holding mClimaxMutex through the decision and the thread swap makes the new worker,
            // which waits on the same mutex first, run only after this method releases it.
            TwCommon.WaitMutex(mClimaxMutex);
            try
            {
                SettingInfo.ConfigData configData = new SettingInfo.ConfigData();
                using (new SettingInfoMutex())
                {
                    SettingInfo.GetInstance().GetConfigData(ref configData);
                    //状態文字列をリセット
                    mRankChannelState = RankState.Stanby;
                    // Without a registered account nothing runs, whatever the other flags say.
                    if (!configData.isExistAcount)
                    {
                        status = 0;
                        mRankChannelState = RankState.NoRegist;
                    }
                    else if (isChangeClimax)
                    {
                        if (configData.climaxDetectEnable)
                        {
                            status = 2;
                        }
                        else
                        {
                            // When climax detection is switched off but ranking is still wanted,
                            // status 3 cancels climax work without stopping ranking; otherwise
                            // everything stops.
                            status = (mIsRankChannel) ? 3 : 0;
                        }
                    }
                    else if (!configData.climaxDetectEnable && !mIsRankChannel)
                    {
                        status = 0;
                    }
                    else
                    {
                        if (configData.notNotifyToday)
                        {
                            // Suppression applies only on the day it was set; a date from an
                            // earlier day is treated as expired in the else branch.
                            if (DateTime.Today.Equals(configData.notNotifyTodayDate))
                            {
                                status = 0;
                                // Creates a one-shot timer for the next midnight that re-runs the
                                // judgement. The -1 ms period disables repeats. At 22:30, for
                                // example, t1 is 1 h 30 min. The null check avoids stacking
                                // timers.
                                if (mDateChangeTimer == null)
                                {
                                    DateTime nextDate = DateTime.Today.AddDays(1);
                                    TimeSpan t1 = nextDate - DateTime.Now;
                                    TimeSpan t2 = new TimeSpan(0, 0, 0, 0, -1);
                                    TimerCallback callback = new TimerCallback(DateChangeTimerCallback);
                                    mDateChangeTimer = new Timer(callback);
                                    mDateChangeTimer.Change(t1, t2);
                                }
                            }
                            else
                            {
                                // The stale flag is cleared and saved, and evaluation goes on as
                                // if it had never been set.
                                configData.notNotifyToday = false;
                                configData.notNotifyTodayDate = DateTime.MinValue;
                                SettingInfo.GetInstance().SetConfigData(ref configData);
                                SettingInfo.GetInstance().Save();
                            }
                        }

                        // A hashtag change forces a stop-and-restart, unless the day is
                        // suppressed.
                        if (isUpdateHashTag && status != 0)
                        {
                            status = 2;
                        }
                    }

                    // The rank file is rewritten with the current state whenever ranking is used,
                    // except for status 3, where ranking goes on and its file is kept.
                    if (mIsRankChannel && status != 3)
                    {
                        SettingInfo.GetInstance().InitRankChannelFile(mRankChannelState);
                    }
                }

                // Bit 4 carries the enable flag and the low nibble the status. Enabled with status
                // 2 gives 0x12; disabled with status 3 gives 0x03.
                int data = configData.climaxDetectEnable ? 1 : 0;
                data <<= 4;
                data += (status & 0x0f);

                //現行スレッドを停止
                if (mClimaxThread != null)
                {
                    // The previous worker is aborted so that mClimaxThread only ever tracks the
                    // newest one.
                    mClimaxThread.Abort();
                    mClimaxThread = null;
                }

                //検出開始/停止はThreadを使って行う
                mClimaxThread = new Thread(ClimaxDetectStartOrStopThread);
                // Boxed because Thread.Start passes one object to a ParameterizedThreadStart.
                object obj = data;
                mClimaxThread.Start(obj);
            }
            catch (Exception exception)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".JudgeClimaxDetectStartOrStop " + exception.Message);
            }
            finally
            {
                mClimaxMutex.ReleaseMutex();
                AppLog.OutLog(AppLog.LogLevel.Info, "JudgeClimaxDetectStartOrStop() 盛り上がり判定処理終了 ▲");
            }
        }
        #endregion

        #region 検出開始/停止スレッド
        /// <summary>
        /// Unpacks the int built by JudgeClimaxDetectStartOrStop, or the 0 sent by Suspend, and
        /// drives TwManagerClimax while holding mClimaxMutex.
        /// </summary>
        private void ClimaxDetectStartOrStopThread(object obj)
        {
            TwCommon.WaitMutex(mClimaxMutex);
            AppLog.OutLog(AppLog.LogLevel.Info, "ClimaxDetectStartOrStopThread() 盛り上がり検出停止／開始処理▽▽▽");
            
            try
            {
                int dataInt = (int)obj;
                // The upper nibble holds the enable flag in its lowest bit; 0x12 decodes to
                // enabled and status 2.
                int dataDetect = (dataInt & 0xf0) >> 4;
                bool isDetectClimaxDetect = ((dataDetect & 0x01) == 0x01);
                int flag = (dataInt & 0x0f);
                TwManagerClimax tmc = TwManagerClimax.GetInstance();
                AppLog.OutLog(AppLog.LogLevel.Info, string.Format("    obj=0x{0:x}, Detect={1}, Rank={2}, status={3}",
                            dataInt, dataDetect, mIsRankChannel, flag));
                // Statuses 0 and 2 always stop detection first. Statuses 1 and 3 stop it only
                // after Resume has set mIsResume, so a resumed session restarts from a clean
                // state.
                switch (flag)
                {
                    case 0: //無効または削除のみ
                    case 2: //削除 + 再開始
                        tmc.StopClimaxDetect();
                        mIsResume = false;
                        break;
                    default:
                        if (mIsResume)
                        {
                            tmc.StopClimaxDetect();
                        }
                        break;
                }
                // Cleared in every case so that only one worker acts on a given Resume.
                mIsResume = false;

                // Both starting statuses pass the whole channel list. The enable flag decides
                // whether climax detection runs and mIsRankChannel whether ranking runs, and
                // results come back through the two callbacks.
                if (flag == 1 || flag == 2)
                {
                    // Times the whole-channel search until RankChannelDetectCallback stops and
                    // logs it.
                    mRankStopWatch.Start();
                    tmc.StartRankChList(mAllChannelList, isDetectClimaxDetect,
                                            new TwManagerClimax.NotifyClimaxDetect(ClimaxDetectCallback),
                                            mIsRankChannel,
                                            new TwManagerClimax.NotifyRankDetect(RankChannelDetectCallback));
                }
                else if (flag == 3)
                {
                    //ランキング取得が不要な状態での処理自体が終了していない場合は、処理をキャンセルして終了する。
                    tmc.CancelNotifyClimax();
                }
             }
            catch (Exception exception)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ClimaxDetectStartOrStopThread " + exception.ToString());
            }
            finally
            {
                mClimaxMutex.ReleaseMutex();
                AppLog.OutLog(AppLog.LogLevel.Info, "ClimaxDetectStartOrStopThread() 盛り上がり検出停止／開始処理△△△");
            }
        }
        #endregion

        #region チャンネルランキング取得コールバック
        /// <summary>
        /// Receives ranking results, logs how long the search took, saves the ranking as settings
        /// data and tells the viewer to refresh.
        /// </summary>
        public void RankChannelDetectCallback(ErrCode errCode, int totalTweetCnt, List<ChannelDataForClimax> channelList)
        {
            try
            {
                if (mRankStopWatch.IsRunning)
                {
                    mRankStopWatch.Stop();
                    string logStr = string.Format("    全CH検索処理終了☆☆☆ 処理時間 :{0}", mRankStopWatch.Elapsed.ToString());
                    AppLog.OutLog(AppLog.LogLevel.Info, "ClimaxAllChDetectCallback() 全放送波検索完了(Search API) ▲\r\n" + logStr);
                    mRankStopWatch.Reset();
                }
                // Results that arrive once the state is Stopped are dropped without saving or
                // notifying.
                if (mRankChannelState == RankState.Stopped)
                {
                    AppLog.OutLog(AppLog.LogLevel.Info, "ClimaxAllChDetectCallback() ■終了処理済みのため、更新通知無効");
                    return;
                }

                // Saved under SettingInfoMutex like the other settings writes; the viewer is
                // notified only after the lock is released.
                using (SettingInfoMutex mutexForAccess = new SettingInfoMutex())
                {
                    RankChannelData rankChannelData = new RankChannelData();
                    rankChannelData.state = ToRankState(errCode);
                    rankChannelData.totalTweetCnt = (ulong)totalTweetCnt;
                    rankChannelData.rankChList = CommonProc.GetRankingChannelList(channelList, uint.MaxValue);
                    SettingInfo.GetInstance().SaveRankChannelData(rankChannelData);
                }
                mTwitterAPToSV.NotifyUpdateRankChannel();
            }
            catch (Exception exception)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "ClimaxAllChDetectCallback() " + exception.ToString());
            }
        }
        #endregion

        #region 日付変更コールバック
        /// <summary>
        /// Fires once at midnight on a timer thread, so the suppression for the day ends without
        /// user action.
        /// </summary>
        private void DateChangeTimerCallback(object state)
        {
            ReJudgeClimaxDetectStartOrStop();
        }
        #endregion

        #region 再判定処理
        private void ReJudgeClimaxDetectStartOrStop()
        {
            if (mDateChangeTimer != null)
            {
                // Stops the timer and clears the field so that JudgeClimaxDetectStartOrStop may
                // schedule a new one if suppression still applies.
                mDateChangeTimer.Change(-1, -1);
                mDateChangeTimer = null;
            }
            // Both flags false means a plain re-evaluation with no forced restart.
            JudgeClimaxDetectStartOrStop(false, false);
        }
        #endregion

        #region 中断/再開
        /// <summary>
        /// Acts only if a worker has been created before; it then starts a worker with status 0,
        /// which stops detection. This method does not wait on mClimaxMutex itself, and the new
        /// worker waits on it.
        /// </summary>
        public void Suspend()
        {
            int statusSusp = 0;
            //中断する場合は何もしない（ブロック防止）
            if (mClimaxThread != null)
            {
                if (mClimaxThread != null)
                {
                    mClimaxThread.Abort();
                    mClimaxThread = null;
                }
                mClimaxThread = new Thread(ClimaxDetectStartOrStopThread);
                AppLog.OutLog(AppLog.LogLevel.Info, "Suspend ◆盛り上り検出処理中断");
                // 0 decodes to enable off and status 0, which calls StopClimaxDetect and clears
                // mIsResume.
                object obj = statusSusp;
                mClimaxThread.Start(obj);
            }
        }

        public void Resume()
        {
            // Set before re-judging so that the next worker stops the old detection even for
            // status 1 or 3.
            mIsResume = true;
            ReJudgeClimaxDetectStartOrStop();
        }
        #endregion

        #region 盛り上がりコールバック
        /// <summary>
        /// Queues every program airing now on the reported channels, skipping those already queued
        /// or already toasted, and shows a toast only if the queue was empty before.
        /// </summary>
        public void ClimaxDetectCallback(List<ChannelDataForClimax> channelList)
        {
            TwCommon.WaitMutex(mClimaxMutex);
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Info, "ClimaxDetectCallback() Start. channelList.Count=" + channelList.Count().ToString());
                // Sorts by status, highest value first, using the enum difference as the
                // comparison.
                mClimaxProgramList.Sort((info1, info2) => info2.status - info1.status);

                // Iterating backwards keeps the indices valid while entries whose end time has
                // passed are removed.
                for (int idx = mClimaxProgramList.Count()-1; idx >= 0; idx--)
                {
                    DateTime endTime = AddDurationTime(mClimaxProgramList[idx].startTime, mClimaxProgramList[idx].duration);
                    if (DateTime.Now.CompareTo(endTime) > 0)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, "   mClimaxProgramList Remove : eventName=" + mClimaxProgramList[idx].eventName);
                        mClimaxProgramList.Remove(mClimaxProgramList[idx]);
                    }
                }

                // Taken before new entries are added. If entries were already queued, this
                // callback shows no toast, and new entries wait for ShowToastForClimax to be
                // called from NotifyToastEvent.
                bool isNotifyToast = (mClimaxProgramList.Count() != 0);

                List<TwitterAPToSV.TwitProgramInfoSet> twProgInfoSetList;
                List<ushort> serviceIDs;
                uint ret;
                foreach (ChannelDataForClimax climaxCh in channelList)
                {
                    twProgInfoSetList = null;
                    serviceIDs = new List<ushort>();
                    serviceIDs.Add((ushort)climaxCh.serviceID);
                    // One service per query; a non-zero return or an empty result skips that
                    // channel.
                    ret = mTwitterAPToSV.GetCurrentProgramList(climaxCh.sourceID, ref serviceIDs, out twProgInfoSetList);
                    AppLog.OutLog(AppLog.LogLevel.Info, "盛り上がり通知 番組情報取得 ret=" + ret + ", count=" + twProgInfoSetList.Count());
                    if (twProgInfoSetList.Count() == 0 || ret != 0)
                    {
                        continue;
                    }

                    foreach (TwitterAPToSV.TwitProgramInfoSet info in twProgInfoSetList)
                    {
                        //情報を時間でソートして確実に放送中のを通知に使う
                        info.stProgramInfo.Sort((info1, info2) => DateTime.Compare(info2.StartTime, info1.StartTime));

                        foreach (TwitterAPToSV.TwitProgramInfo pInfo in info.stProgramInfo)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Info, "盛り上がり通知 番組情報取得 内容=" + pInfo.ToString());
                            // Only programs with start ≤ now ≤ end are used; future and finished
                            // ones are skipped.
                            if (pInfo.StartTime.CompareTo(DateTime.Now)>0)
                            {
                                continue;
                            }
                            DateTime pEndTime = AddDurationTime(pInfo.StartTime, pInfo.dwDuration);
                            if (pEndTime.CompareTo(DateTime.Now) < 0)
                            {
                                continue;
                            }

                            // A new entry waits as NoNotify with discriminationID 0 until
                            // ShowToast assigns its toast ID.
                            ClimaxProgramInfo notifyInfo = new ClimaxProgramInfo();
                            notifyInfo.channelInfo = climaxCh;
                            notifyInfo.eventID = pInfo.wEventId;
                            notifyInfo.eventName = pInfo.strEventName;
                            notifyInfo.startTime = pInfo.StartTime;
                            notifyInfo.duration = pInfo.dwDuration;
                            notifyInfo.discriminationID = 0;
                            notifyInfo.status = ToastNotifyStatus.NoNotify;

                            AppLog.OutLog(AppLog.LogLevel.Info, "mClimaxProgramList   重複チェック");
                            // Checking both lists means a program is toasted at most once until it
                            // ends and is pruned from the notified list.
                            if (IsContainClimaxProgram(notifyInfo, mClimaxProgramList))
                            {
                                continue;
                            }
                            AppLog.OutLog(AppLog.LogLevel.Info, "mNotifiedProgramList 重複チェック");
                            if (IsContainClimaxProgram(notifyInfo, mNotifiedProgramList))
                            {
                                continue;
                            }

                            mClimaxProgramList.Add(notifyInfo);
                            // At most one program is queued per program-info set.
                            break;

                        }
                    }
                }

                if (!isNotifyToast)
                {
                    ShowToastForClimax();
                }
            }
            catch (Exception exception)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ClimaxDetectCallback()でエラー" + exception.Message);
            }
            finally
            {
                mClimaxMutex.ReleaseMutex();
                AppLog.OutLog(AppLog.LogLevel.Info, "ClimaxDetectCallback() End");
            }
        }
        #endregion

        #region IsContainClimaxProgram
        /// <summary>
        /// Two entries are the same program only when serviceID, eventID, eventName and startTime
        /// all match. Every compared entry is logged.
        /// </summary>
        private bool IsContainClimaxProgram(ClimaxProgramInfo info, List<ClimaxProgramInfo> cInfoList)
        {
            bool isSame = false;
            foreach (ClimaxProgramInfo showInfo in cInfoList)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName 
                    + string.Format("   serviceID={0}, eventID={1}, eventName=\"{2}\", startTime={3}",
                                                    showInfo.channelInfo.serviceID, showInfo.eventID,
                                                    showInfo.eventName, showInfo.startTime)
                    );
                if ((showInfo.channelInfo.serviceID == info.channelInfo.serviceID)
                    && (showInfo.eventID == info.eventID)
                    && (showInfo.eventName.CompareTo(info.eventName) == 0)
                    && (showInfo.startTime.CompareTo(info.startTime) == 0)
                    )
                {
                    isSame = true;
                    break;
                }
            }
            if (isSame)
            {
                AppLog.OutLog(AppLog.LogLevel.Info, "   リストに登録済み：" + info.eventName);
            }
            return isSame;
        }
        #endregion

        #region ShowToastForClimax
        /// <summary>
        /// Shows a toast for the queued entry with the most tweets, if no toast is already active
        /// and the settings allow it. The shown entry is then recorded in mNotifiedProgramList.
        /// </summary>
        private void ShowToastForClimax()
        {
            bool isNotify = false;
            uint id = 0;
            TwCommon.WaitMutex(mClimaxMutex);
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Info, "ShowToastForClimax() Start. mClimaxProgramList.Count=" + mClimaxProgramList.Count());
                // With nothing queued, only expired notified entries are pruned; the return still
                // runs finally.
                if (mClimaxProgramList.Count()==0)
                {
                    DeleteTimeOverNotifiedProgramList();
                    return;
                }

                //放送波のツイート数で並び替え
                mClimaxProgramList.Sort((info1, info2) => (int)(info2.channelInfo.tweetCount - info1.channelInfo.tweetCount));

                ClimaxProgramInfo showClimaxProgramInfo = null;
                int idx = 0;
                // Only index 0 is ever inspected. If it is no longer NoNotify, a toast is already
                // active and the method returns; otherwise it is taken, and idx stays 0 for the
                // write-back below.
                for (idx = 0; idx < mClimaxProgramList.Count(); idx++)
                {
                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("    mClimaxProgramList[{0}](status={1}, 番組名=\"{2}\")",
                                idx, mClimaxProgramList[idx].status, mClimaxProgramList[idx].eventName));
                    if (mClimaxProgramList[idx].status != ToastNotifyStatus.NoNotify)
                    {
                        return;
                    }
                    if (showClimaxProgramInfo == null)
                    {
                        showClimaxProgramInfo = mClimaxProgramList[idx];
                        break;
                    }
                }
                SettingInfo.ConfigData configData = new SettingInfo.ConfigData();
                SettingInfo.GetInstance().GetConfigData(ref configData);
                // With notifications off, the entry stays NoNotify and is not toasted.
                if (!configData.climaxDetectEnable)
                {
                    AppLog.OutLog(AppLog.LogLevel.Info, "盛り上がり通知を利用しない設定のため終了");
                    return;
                }

                IntPtr mainWinHandleMSG = mTwitterAPToSV.GetWindowHandle(WindowHandleType.Message);
                bool isSVExe = (mainWinHandleMSG != IntPtr.Zero);
                // A non-zero message-window handle means SV is running. ONLY_SV_ENDING toasts only
                // while SV is absent, ONLY_SV_STARTING only while it is running, and any other
                // setting toasts in both cases.
                if (configData.useClimaxDetectCase == UseClimaxDetectCase.ONLY_SV_ENDING)
                {
                    if (isSVExe)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, "盛り上がり通知 SV起動以外のみ通知設定でSV起動中のため終了");
                        return;
                    }
                }
                else if (configData.useClimaxDetectCase == UseClimaxDetectCase.ONLY_SV_STARTING)
                {
                    if (!isSVExe)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, "盛り上がり通知 SV起動中のみ通知設定でSVが起動していないため終了");
                        return;
                    }
                }

                if (showClimaxProgramInfo != null)
                {
                    //トーストに表示するメッセージ
                    DateTime endTime = AddDurationTime(showClimaxProgramInfo.startTime, showClimaxProgramInfo.duration);
                    AppLog.OutLog(AppLog.LogLevel.Info, "    終了時間 :" + endTime.ToString("HH:mm"));
                    string programName = GetProgramNameForShowToast(showClimaxProgramInfo.eventName);
                    AppLog.OutLog(AppLog.LogLevel.Info, "    番組名   :" + programName);
                    string broadcastingStation = GetBroadcastingStationForShowToast(showClimaxProgramInfo.channelInfo.broadcastingStation);
                    AppLog.OutLog(AppLog.LogLevel.Info, "    放送局名 : " + broadcastingStation);
                    // Name and station are cut to display width first; the times are shown as
                    // HH:mm, from the start to the computed end.
                    string showToastMessage = string.Format("「{0}」\r\n{1}　{2}～{3}\r\nが盛り上がっています。（SmartVisionから通知）",
                                                        programName,
                                                        broadcastingStation,
                                                        showClimaxProgramInfo.startTime.ToString("HH:mm"),
                                                        endTime.ToString("HH:mm")
                                                        );
                    AppLog.OutLog(AppLog.LogLevel.Info, "    ◆Toast表示◆\r\n" + showToastMessage);
                    AppLog.OutLog(AppLog.LogLevel.Info, "    [Call] mTwitterAPToSV()");
                    // ShowToast fills discriminationID through ref. NotifyToastEvent later uses it
                    // as toastMsgId to find this entry.
                    uint ret = mTwitterAPToSV.ShowToast(
                        ref showClimaxProgramInfo.discriminationID,
                        showToastMessage);
                    // 0 marks a real toast as NotifyToast. 2 marks a dummy one and queues a
                    // simulated click. Any other value returns with the entry still NoNotify, so a
                    // later call retries it.
                    if (ret != 0)
                    {
                        if (ret == 2)   //戻り値2はシミュレータから。テスト用。
                        {
                            isNotify = true;
                            id = showClimaxProgramInfo.discriminationID;
                            showClimaxProgramInfo.status = ToastNotifyStatus.DummyNotifyToast;
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        showClimaxProgramInfo.status = ToastNotifyStatus.NotifyToast;
                    }
                    mClimaxProgramList[idx].status = showClimaxProgramInfo.status;
                    mClimaxProgramList[idx].discriminationID = showClimaxProgramInfo.discriminationID;
                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("    mClimaxProgramList[{0}](status={1}, 番組名=\"{2}\")",
                                idx, mClimaxProgramList[idx].status, mClimaxProgramList[idx].eventName));

                    AppLog.OutLog(AppLog.LogLevel.Info, "    [Call] NotifiedProgramListAddAndUpdate()");
                    // Also recorded as notified, so duplicate checks still see the program after
                    // it leaves mClimaxProgramList.
                    NotifiedProgramListAddAndUpdate(showClimaxProgramInfo);
                }
                return;
            }
            catch (Exception exception)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ShowToastForClimax()でエラー " + exception.ToString());
                // No simulated click is raised after an error.
                isNotify = false;
            }
            finally
            {
                mClimaxMutex.ReleaseMutex();
                AppLog.OutLog(AppLog.LogLevel.Info, "ShowToastForClimax() End.");
                // The simulated click uses eventId 0, the toast's ID and wParam 2; it is raised
                // from finally after this method's release, and it goes down the DummyNotifyToast
                // branch of NotifyToastEvent.
                if (isNotify)
                {
                    //ダミー通知
                    NotifyToastEvent(0, id, 0x0000002);
                }
            }
        }
        #endregion

        #region NotifiedProgramList更新
        /// <summary>
        /// Prunes expired entries first, so the notified list holds only programs still on air plus
        /// the new one.
        /// </summary>
        private void NotifiedProgramListAddAndUpdate(ClimaxProgramInfo addInfo)
        {
            DeleteTimeOverNotifiedProgramList();

            TwCommon.WaitMutex(mClimaxMutex);
            try
            {
                mNotifiedProgramList.Add(addInfo);
            }
            catch (Exception exception)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".NotifiedProgramListAddAndUpdate " + exception.ToString());
            }
            finally
            {
                mClimaxMutex.ReleaseMutex();
            }
        }

        private void DeleteTimeOverNotifiedProgramList()
        {
            TwCommon.WaitMutex(mClimaxMutex);
            try
            {
                // Backward iteration lets expired entries be removed by index without skipping
                // any.
                for (int idx = mNotifiedProgramList.Count-1; idx >= 0 ; idx--)
                {
                    DateTime endTime = AddDurationTime(mNotifiedProgramList[idx].startTime, mNotifiedProgramList[idx].duration);
                    if (DateTime.Now.CompareTo(endTime) > 0)
                    {
                        string removeInfo = string.Format("番組名：{0}\r\n放送終了時間：{1}",
                            mNotifiedProgramList[idx].eventName, endTime);
                        AppLog.OutLog(AppLog.LogLevel.Info, "通知済み番組情報リストから下記番組を削除しました。\r\n" + removeInfo);
                        mNotifiedProgramList.Remove(mNotifiedProgramList[idx]);
                    }
                }
            }
            catch (Exception exception)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".DeleteTimeOverNotifiedProgramList " + exception.ToString());
            }
            finally
            {
                mClimaxMutex.ReleaseMutex();
            }
        }
        #endregion

        #region 時間関連
        /// <summary>
        /// duration holds minutes in its upper 16 bits and seconds in its lower 16; 0x003C001E adds
        /// 60 minutes and 30 seconds.
        /// </summary>
        private DateTime AddDurationTime(DateTime baseTime, uint duration)
        {
            DateTime retTime = baseTime;
            retTime = retTime.AddMinutes(duration >> 16);
            retTime = retTime.AddSeconds(duration & 0xffff);
            return retTime;
        }

        private string GetProgramNameForShowToast(string eventName)
        {
            // Cut to AppConst.TOAST_EVENT_NAME_LENGTH_MAX width units, with an ellipsis when cut.
            string programName = GetByteRemoveString(eventName, AppConst.TOAST_EVENT_NAME_LENGTH_MAX, true);

            return programName;
        }

        private string GetBroadcastingStationForShowToast(string broadcastingStation)
        {
            // Same truncation with AppConst.TOAST_BROADCAST_LENGTH_MAX as the limit.
            string retString = GetByteRemoveString(broadcastingStation, AppConst.TOAST_BROADCAST_LENGTH_MAX, true);

            return retString;
        }

        /// <summary>
        /// Measures width per char: one Shift_JIS byte counts 0.5 and anything else counts 1. At
        /// the first char that pushes the total past len, the string is cut before that char, and
        /// "…" is appended when isLeader is set; the ellipsis itself is not counted. With len 3,
        /// "ABCDEFG" reaches 3.5 at G and gives "ABCDEF…", and "あいうえ" gives "あいう…".
        /// </summary>
        private string GetByteRemoveString(string strBase, int len, bool isLeader)
        {
            Encoding enc = Encoding.GetEncoding("Shift_JIS");
            string retStr = strBase;
            double calcLen = 0;
            for (int i = 0; i < strBase.Length; i++)
            {
                string target = strBase.Substring(i, 1);
                int cnt = enc.GetByteCount(target);
                if (cnt == 1)
                {
                    calcLen += 0.5;
                }
                else
                {
                    calcLen += 1;
                }

                if (calcLen > len)
                {
                    retStr = strBase.Remove(i);
                    if (isLeader)
                    {
                        retStr += "…";
                    }
                    break;
                }
            }
            return retStr;
        }
        #endregion

        #region NotifyToastEvent
        /// <summary>
        /// Toastのコールバック関数
        /// </summary>
        /// <param name="eventId">イベントID</param>
        /// <param name="toastMsgId">Toast識別ID</param>
        /// <param name="wParam">共通メモリアクセス識別番号(0が通知元連携プログラム)</param>
        public void NotifyToastEvent(uint eventId, uint toastMsgId, uint wParam)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, "NotifyToastEvent() Toastイベント通知受信 (eventId=" + eventId.ToString() + ",toastMsgId=" + toastMsgId.ToString() + ")");
            TwCommon.WaitMutex(mClimaxMutex);
            try
            {
                // A click on a toast is matched to a notified entry by discriminationID, and the
                // entry's status selects the dummy path or the real path.
                if (eventId == 0)   //eventID = 0(TOAST_TWITTERAPTOSV_EVENTID_CLICK : クリック)
                {
                    bool bItemHit = false;
                    foreach (ClimaxProgramInfo info in mNotifiedProgramList)
                    {
                        if ((info.discriminationID == toastMsgId)
                            && (info.status == ToastNotifyStatus.DummyNotifyToast))
                        {
                            //テスト用
                            bItemHit = true;
                            // The shared memory is written before the dialog opens, so the process
                            // showing it can read the program's identifiers.
                            WriteMemoryProgramInfo(info);
                            uint ret = mTwitterAPToSV.ShowDialogForClimax(info.discriminationID, wParam);
                            // On success, the status becomes ShowDiag in both lists;
                            // mClimaxProgramList is matched by toast ID.
                            if (ret == 0)
                            {
                                info.status = ToastNotifyStatus.ShowDiag;
                                foreach (ClimaxProgramInfo climaxInfo in mClimaxProgramList)
                                {
                                    if (climaxInfo.discriminationID == toastMsgId)
                                    {
                                        climaxInfo.status = ToastNotifyStatus.ShowDiag;
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                        else if ((info.discriminationID == toastMsgId) 
                            && (info.status == ToastNotifyStatus.NotifyToast))
                        {
                                bItemHit = true;
                                WriteMemoryProgramInfo(info);
                                mTwitterAPToSV.ShowDialogForClimax(info.discriminationID, wParam);

                                // While the tweet window is shown, it is switched to Sequential
                                // mode.
                                if (mShowWindowFlag)
                                {
                                    if (mTweetShowMode != TweetShowMode.Sequential)
                                    {
                                        mNotifyChangeShowTab(TweetShowMode.Sequential);
                                    }
                                }

                                // Removes the NotifyToast entry nearest the end, matched by status
                                // and not by toastMsgId, and then toasts the next queued entry.
                                for (int idx = mClimaxProgramList.Count() - 1; idx >= 0; idx--)
                                {
                                    if (mClimaxProgramList[idx].status == ToastNotifyStatus.NotifyToast)
                                    {
                                        AppLog.OutLog(AppLog.LogLevel.Info, 
                                            "Toastクリック完了 盛り上がりリストから削除 id=" + mClimaxProgramList[idx].discriminationID);
                                        mClimaxProgramList.Remove(mClimaxProgramList[idx]);
                                        break;
                                    }
                                }
                                ShowToastForClimax();
                                break;
                        }
                    }
                    if (!bItemHit)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, "   toastMsgIdと一致する番組情報がありませんでした。");
                    }
                }
                else
                {
                    // Any other event removes the matching entry only if it is still NotifyToast,
                    // then tries to toast the next one.
                    for (int idx = mClimaxProgramList.Count() - 1; idx >= 0; idx--)
                    {
                        if (mClimaxProgramList[idx].discriminationID == toastMsgId)
                        {
                            if (mClimaxProgramList[idx].status == ToastNotifyStatus.NotifyToast)
                            {
                                mClimaxProgramList.Remove(mClimaxProgramList[idx]);
                            }
                            break;
                        }
                    }
                    ShowToastForClimax();
                }
            }
            catch (Exception exception)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".NotifyToastEvent()でエラー" + exception.Message);
            }
            finally
            {
                mClimaxMutex.ReleaseMutex();
                AppLog.OutLog(AppLog.LogLevel.Info, "NotifyToastEvent() End.");
            }
            return;
        }
        #endregion

        #region 共有メモリアクセス関連

        #region CreateMemoryProgramInfo
        /// <summary>
        /// Climax共有メモリ生成処理
        /// </summary>
        /// <returns>true:正常 false:異常</returns>
        private bool CreateMemoryProgramInfo()
        {
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Info, "CreateMemoryProgramInfo() 番組情報の共有メモリ生成");
                const uint PAGE_READWRITE = 0x04;
                // Maps an anonymous shared section backed by the paging file (an
                // INVALID_HANDLE_VALUE file handle) under a fixed name, so the viewer process can
                // open the same memory by that name. The low size word 0x0400 makes the section
                // that many bytes long; CommonProgramData must fit within it.
                mClimaxCommonMemoryHandle = CreateFileMapping(
                    (UIntPtr)UInt32.MaxValue, 
                    IntPtr.Zero,
                    PAGE_READWRITE,
                    0,
                    0x0400,
                    CLIMAX_PROGRAM_INFO_COMMON_MEMORY_NAME);
                
                // The standard Win32 FILE_MAP_ALL_ACCESS mask; passing 0 as the length below maps
                // the whole section.
                const uint FILE_MAP_ALL_ACCESS = 0x000F0000 | 0x0001 | 0x0002 | 0x0004 | 0x0008 | 0x0010;
                mClimaxCommonMemoryPointer = MapViewOfFile(mClimaxCommonMemoryHandle, FILE_MAP_ALL_ACCESS, 0, 0, 0);

                // If the section already existed, its current contents are kept and not
                // overwritten.
                bool isCreated = Marshal.GetLastWin32Error() == ERROR_ALREADY_EXISTS;
                if (!isCreated)
                {
                    ClimaxProgramInfo info = new ClimaxProgramInfo();
                    // channelInfo is set because WriteMemoryProgramInfo reads its sourceID and
                    // serviceID.
                    info.channelInfo = new ChannelDataForClimax();
                    WriteMemoryProgramInfo(info);
                }
                return true;
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Info, "CreateMemoryProgramInfo() Failed:" + e.ToString());
            }
            // Failures are logged at Info level and reported as false.
            return false;
        }
        #endregion

        #region WriteMemoryProgramInfo
        /// <summary>
        /// Copies the four identifiers into the shared view under mClimaxCommonMemoryMutex; the
        /// view must already be mapped by CreateMemoryProgramInfo. Exceptions propagate to the
        /// caller after the mutex is released.
        /// </summary>
        private void WriteMemoryProgramInfo(ClimaxProgramInfo info)
        {
            TwCommon.WaitMutex(mClimaxCommonMemoryMutex);
            try
            {
                CommonProgramData data = new CommonProgramData();
                data.sourceID = info.channelInfo.sourceID;
                data.serviceID = info.channelInfo.serviceID;
                data.eventID = info.eventID;
                data.discriminationID = info.discriminationID;
                Marshal.StructureToPtr(data, mClimaxCommonMemoryPointer, true);
            }
            finally
            {
                mClimaxCommonMemoryMutex.ReleaseMutex();
            }
        }
        #endregion
        #endregion
        #endregion


    }
}
