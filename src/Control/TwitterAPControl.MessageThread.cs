/*
 * Runs a worker loop that takes messages from mCopyDataStructQueue one at a time and acts on each.
 * The upper 16 bits of dwData pick a category, the lower 16 bits a subcode, and lpData carries the
 * payload. The queue is guarded by its own monitor, which is released before a message is handled,
 * so new messages can be queued during processing. Handlers read and update shared fields such as
 * mShowWindowFlag, mCurrentSourceID, mPlayingList and mActiveTuner, start or stop search tasks
 * through mTwManagerRoot, and run UI callbacks synchronously on the WPF dispatcher. The loop ends
 * when it next sees mThreadExitFlag set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using twitterAPforSV.Common;
using twitterAPforSV.Model;
using Point = System.Windows.Point;

namespace twitterAPforSV.Control
{
    /// <summary>
    /// バックグラウンドで常時動作しているコントローラ
    /// </summary>
    public partial class TwitterAPControl
    {
        //=====================================================================
        // SVメッセージ解析スレッド
        //=====================================================================
        #region SVメッセージ解析スレッド

        private void ParseMessageThread()
        {
            // There are two layers of catch. The inner one, per message, logs and lets the loop go
            // on. This outer one only catches what escapes the loop itself; the thread then logs
            // at Fatal level and ends.
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread Start");
                // mThreadExitFlag is tested only here, at the top of each pass. A thread parked in
                // Monitor.Wait below does not see the flag until the queue object is pulsed, so
                // whoever sets the flag must also pulse mCopyDataStructQueue for the thread to end
                // promptly.
                while (!mThreadExitFlag)
                {
                    // 受信データが来るまで待機
                    Monitor.Enter(mCopyDataStructQueue);
                    // The monitor is held from here until one of the two Exit calls below, and
                    // each normal path through the following branches releases it once.
                    if (mCopyDataStructQueue.Count == 0)
                    {
                        // Wait releases the monitor and blocks with no timeout until another
                        // thread calls Monitor.Pulse or PulseAll on this same queue object. It
                        // reacquires the lock before returning.
                        Monitor.Wait(mCopyDataStructQueue);
                    }
                    else
                    {
                        // The queue already held messages, so no wait is needed. This happens when
                        // several messages arrived while the previous one was being handled.
                        AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".ParseMessageThread continue... count=" + mCopyDataStructQueue.Count);
                    }
                    // Count is checked again because a wake-up does not guarantee an item. A pulse
                    // sent only to end the thread, for example, leaves the queue empty; the loop
                    // then just releases the lock and goes back to test the exit flag.
                    if (mCopyDataStructQueue.Count == 0)
                    {
                        Monitor.Exit(mCopyDataStructQueue);
                    }
                    else
                    {
                        // Logged once for each message about to be handled, while the lock is
                        // still held.
                        AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread Monitor Wakeup");
                        try
                        {
                            ParseSVMessage.COPYDATASTRUCT mmsg;
                            try
                            {
                                // Exactly one message is taken per pass. Any further messages stay
                                // queued and are picked up on the next pass without waiting,
                                // through the branch that skips Wait.
                                mmsg = mCopyDataStructQueue.Dequeue();
                            }
                            catch
                            {
                                throw;
                            }
                            finally
                            {
                                // The finally releases the monitor right after the dequeue, even
                                // if Dequeue throws. The handlers below therefore run without the
                                // queue lock, and producers are not blocked while a handler runs.
                                Monitor.Exit(mCopyDataStructQueue);
                            }
                            // 上位16ビット: 大分類
                            uint dwWParam = (mmsg.dwData >> 16) & 0xFFFF;
         
                            // 下位16ビット: 中分類
                            uint dwLParam = mmsg.dwData & 0xFFFF;
                            // Example: dwData 0x00050002 gives dwWParam 0x0005 and dwLParam
                            // 0x0002. dwWParam selects the case below. Several cases also read
                            // dwLParam, either as a start/end flag or, for the view change, as a
                            // show mode value. A category with no matching case does nothing
                            // except free lpData after the switch.
                            switch (dwWParam)
                            {
                                // UI起動／終了通知
                                case ParseSVMessage.TWAP_UI:
                                    // Any subcode other than TWAP_START is handled as the UI
                                    // ending.
                                    if (dwLParam == ParseSVMessage.TWAP_START)
                                    {
                                        AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread UI起動");
                                        // A start is ignored while the window is already shown, so
                                        // a repeated start message does not repeat setup or
                                        // restart searches.
                                        if (!mShowWindowFlag)
                                        {
                                            Point min;
                                            Point max;
                                            // The dispatcher is fetched once and reused for all UI
                                            // calls in this handler.
                                            var dsipatcher = Application.Current.Dispatcher;
                                            SVStatusInfomation startInfo = new SVStatusInfomation();
                                            // On a nonzero error code, startInfo keeps the values
                                            // of a new SVStatusInfomation and setup still
                                            // continues with them. Only the success branch copies
                                            // SV's current play state into it.
                                            var err = mTwitterAPToSV.GetPlayStatus(out TwitterAPToSV.TwitPlayStatus pStsPlay);
                                            if (err != 0)
                                            {
                                                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ParseMessageThread GetPlayStatus()でエラー" + err.ToString("x"));
                                            }
                                            else
                                            {
                                                // The raw play status is logged at Debug level
                                                // before mapping. dwMode is turned into the status
                                                // through MarshalTool.ToSVStatus.
                                                AppLog.OutLog(AppLog.LogLevel.Debug, pStsPlay.ToString());
                                                startInfo.status = MarshalTool.ToSVStatus(pStsPlay.dwMode);
                                                // A new UI session starts in Sequential mode with no
                                                // play or save search list. The -1 IDs mark those
                                                // lists as absent, and later handlers test them
                                                // before touching a list.
                                                startInfo.showMode = AppConst.TweetShowMode.Sequential;
                                                startInfo.playListID = -1;
                                                startInfo.saveListID = -1;
                                                startInfo.sourceID = pStsPlay.dwSourceId;
                                                startInfo.tunerID = pStsPlay.byTunerIndex;
                                                startInfo.serviceID = pStsPlay.wServiceId;
                                                startInfo.filePath = pStsPlay.filePath;
                                                // sStart is used for all three start times, so at UI
                                                // launch the recording and timeshift start times
                                                // equal the source start.
                                                startInfo.sourceStart = pStsPlay.sStart;
                                                startInfo.recodingStart = pStsPlay.sStart;
                                                startInfo.timeshiftStart = pStsPlay.sStart;
                                            }
                                            // Set even when GetPlayStatus failed; in that case it
                                            // holds whatever a new SVStatusInfomation carries.
                                            mCurrentSourceID = startInfo.sourceID;

                                            // 設定情報取得
                                            SettingInfo settingInfo = SettingInfo.GetInstance();
                                            SettingInfo.ConfigData configData = new SettingInfo.ConfigData();
                                            // GetConfigData fills configData by reference. The
                                            // revise interval and the timeline line limit are then
                                            // copied into the controller's field and the shared
                                            // control data singleton.
                                            settingInfo.GetConfigData(ref configData);
                                            mReviseTimeInterval = configData.reviseTimeInterval;

                                            TwitterAPControlData paramData = TwitterAPControlData.GetInstance();
                                            paramData.TweetLineMax = configData.timeLineMaxCountUI;

                                            // 彩UI停止
                                            mNActMode = mTwitterAPToSV.GetNonActiveEffect();
                                            AppLog.OutLog(AppLog.LogLevel.Info, string.Format("彩設定開始 彩プラス設定={0}", mNActMode));
                                            // A mode value of 0 is switched to 1, and the saved
                                            // flag is set to true to record that this code made
                                            // the change. Any other value leaves the mode alone
                                            // and saves false. The UI end handler reads this flag
                                            // to decide whether to switch the mode back to 0.
                                            if (mNActMode == 0)
                                            {
                                                mTwitterAPToSV.NotifyChangeNActMode(1);
                                                SettingInfo.GetInstance().SetirodoriSetting(true);
                                                SettingInfo.GetInstance().Save();
                                            }
                                            else
                                            {
                                                SettingInfo.GetInstance().SetirodoriSetting(false);
                                                SettingInfo.GetInstance().Save();
                                            }

                                            // Invoke is synchronous: this thread waits until the
                                            // window has been shown and reset on the UI thread.
                                            // The playing search below therefore only starts after
                                            // the UI is in its starting state.
                                            dsipatcher.Invoke(() =>
                                            {
                                                mShowTwitterAP(true);
                                                mResetUI(startInfo.status, String.Empty);
                                            });

                                            // Starts the playing search for startInfo, which holds
                                            // default values if the play status query failed.
                                            StartSearchForPlayingThreadStart(startInfo);

                                            // The SV window bounds are read once and handed to the
                                            // UI with a window state: Minimized when the SV window
                                            // is iconic, Maximized otherwise.
                                            mTwitterAPToSV.GetSVWindowRect(out min, out max);
                                            bool isIconic = mTwitterAPToSV.IsSvWindowIconic();
                                            if (isIconic)
                                            {
                                                AppLog.OutLog(AppLog.LogLevel.Info, string.Format("call SetSvWindowInfoCallback(SV最小化)"));

                                                dsipatcher.Invoke(() =>
                                                {
                                                    // Both branches pass the same bounds; only the
                                                    // window state differs.
                                                    mChangeUIWindowStatus(System.Windows.Forms.FormWindowState.Minimized, min, max);
                                                });
                                            }
                                            else
                                            {
                                                AppLog.OutLog(AppLog.LogLevel.Info, string.Format("call SetSvWindowInfoCallback(SV最大化)"));

                                                dsipatcher.Invoke(() =>
                                                {
                                                    mChangeUIWindowStatus(System.Windows.Forms.FormWindowState.Maximized, min, max);
                                                });
                                            }
                                            // The shown flag is set only after all setup has run.
                                            // Messages are handled one at a time on this thread,
                                            // so no second start can be processed before it is
                                            // set.
                                            NotifyChangeChannelToUI(startInfo.sourceID, startInfo.serviceID);
                                            mShowWindowFlag = true;
                                            mTwitterAPToSV.NotifyTwitterUIShowWindow(true);
                                        }
                                    }
                                    else
                                    {
                                        // The program info timer is stopped on every end message,
                                        // even when the window is not shown. The rest of the
                                        // teardown runs only if a start was handled earlier.
                                        AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread UI終了");
                                        // 番組情報取得タイマー停止
                                        StopProgramInfoUpdateTimer();
                                        if (mShowWindowFlag)
                                        {
                                            // SVによって彩を停止した場合は、彩を有効に戻す
                                            var mode = mTwitterAPToSV.GetNonActiveEffect();
                                            AppLog.OutLog(AppLog.LogLevel.Info, string.Format("彩設定終了 彩プラス設定={0} 設定有無={1}", mode
                                                                                                                              , SettingInfo.GetInstance().GetirodoriSetting()));
                                            // Mode 0 is restored only when the current mode is 1
                                            // and the saved flag says the start handler changed it
                                            // itself. Example: mode 0 at start becomes 1 with the
                                            // flag true, so at end it returns to 0. Mode 1 at
                                            // start saves false, so at end it stays at 1.
                                            if (mode == 1 && SettingInfo.GetInstance().GetirodoriSetting())
                                            {
                                                mTwitterAPToSV.NotifyChangeNActMode(0);
                                            }
                                            // The saved flag is cleared and saved for any mode
                                            // except 2. With mode 2, the flag keeps whatever value
                                            // it had.
                                            if (mode != 2)
                                            {
                                                SettingInfo.GetInstance().SetirodoriSetting(false);
                                                SettingInfo.GetInstance().Save();
                                            }

                                            var dsipatcher = Application.Current.Dispatcher;
                                            dsipatcher.Invoke(() =>
                                            {
                                                mShowTwitterAP(false);
                                            });
                                            // After hiding, the flag is cleared and SV is told.
                                            // Keyword search, scene search and the playing search
                                            // are then stopped, and the per-session fields are
                                            // reset, so the next start begins from Sequential with
                                            // no current source.
                                            mShowWindowFlag = false;
                                            mTwitterAPToSV.NotifyTwitterUIShowWindow(false);
                                            mTwManagerRoot.CancelSearchKeywordFromRecTweet(false);
                                            StopSceneSearchThreadStart();
                                            mCurrentStartPlay = null;
                                            StopSearchForPlayingThreadStart(StopSearchType.EndUI, null);
                                            mCurrentSourceID = 0;
                                            mTweetShowMode = AppConst.TweetShowMode.Sequential;
                                            // When the disk is full and an end is pending, the
                                            // controller ends itself here, after the teardown.
                                            // IsWaitEndControl is cleared first, so End is
                                            // requested once.
                                            if (App.IsDiskFull && App.IsWaitEndControl)
                                            {
                                                App.IsWaitEndControl = false;
                                                this.End();
                                            }
                                        }
                                    }
                                    break;

                                // チャンネル一覧更新通知
                                case ParseSVMessage.TWAP_CHANGE_CHANNELLIST:
                                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread チャンネル一覧更新通知");
                                    // All three channel lists are emptied before UpdateChannelList
                                    // runs, so the rebuild starts from empty lists.
                                    mChannelList.dgChannelList.Clear();
                                    mChannelList.bsChannelList.Clear();
                                    mChannelList.csChannelList.Clear();
                                    UpdateChannelList();
                                    break;

                                // 視聴開始通知
                                case ParseSVMessage.TWAP_PLAY_START:
                                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread 視聴開始通知");
                                    // The payload is converted into play info. If it matches the
                                    // current info, the message is dropped before any other work,
                                    // including the play status query.
                                    SVStatusInfomation startPlayInfo = ParseSVMessage.ToSVStatusInfomationForPlay(mmsg.lpData);
                                    if (IsChangedStatusInfo(startPlayInfo) == false)
                                    {
                                        AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread 視聴情報が、現在と同じため視聴開始通知を無視します。");
                                        break;
                                    }

                                    // When GetPlayStatus succeeds, the source ID and both start
                                    // times are taken from SV rather than from the message. On
                                    // failure, the values parsed from the message stay.
                                    var ret = mTwitterAPToSV.GetPlayStatus(out TwitterAPToSV.TwitPlayStatus pSts);
                                    if (ret != 0)
                                    {
                                        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ParseMessageThread GetPlayStatus()でエラー" + ret.ToString("x"));
                                    }
                                    else
                                    {
                                        startPlayInfo.sourceID = pSts.dwSourceId;
                                        startPlayInfo.recodingStart = pSts.sStart;
                                        startPlayInfo.timeshiftStart = pSts.sStart;
                                    }
                                    // An out argument is assigned even when the call reports an
                                    // error, so this runs either way. A recording found in
                                    // mSvdPlayStatusList is reported once, the first time its
                                    // status is Playing, because mLooked is then set to true. This
                                    // runs before the hidden window check, so it also happens with
                                    // the UI closed.
                                    string svdPath = pSts.filePath + ".svd";
                                    int nIndex = mSvdPlayStatusList.FindIndex(p => p.mSvdPath == svdPath);
                                    if (nIndex >= 0 && mSvdPlayStatusList.ElementAt(nIndex).mLooked == false &&
                                                                               startPlayInfo.status == AppConst.SVStatus.Playing)
                                    {
                                        mSvdPlayStatusList.ElementAt(nIndex).mLooked = true;
                                        mNotifyPlayStatusChange(mSvdPlayStatusList[nIndex]);
                                    }

                                    // With the UI hidden, nothing beyond the recording bookkeeping
                                    // above is done for a play start.
                                    if (mShowWindowFlag == false)
                                    {
                                        AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread UI非表示のため、視聴開始通知を無視します。");
                                        break;
                                    }

                                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread " + startPlayInfo.status.ToString() + "視聴開始");

                                    // The new play inherits the current view mode. The previous
                                    // source ID is kept so the AllChannel check below can compare
                                    // old and new.
                                    startPlayInfo.showMode = mTweetShowMode;

                                    uint backup_mCurrentSourceID = mCurrentSourceID;
                                    mCurrentSourceID = startPlayInfo.sourceID;
                                    // The UI is told about the channel change before the code
                                    // decides whether the search must restart.
                                    NotifyChangeChannelToUI(startPlayInfo.sourceID, startPlayInfo.serviceID);
                                    // In AllChannel view during Live play, staying on the same
                                    // source, or moving between source IDs 11 and 12 in either
                                    // direction, counts as the same source. The existing playing
                                    // entry is then updated in place and the search keeps running.
                                    // Example: previous 11 and new 12 take this path; previous 11
                                    // and new 5 fall through to a full restart.
                                    if ((startPlayInfo.showMode == AppConst.TweetShowMode.AllChannel)
                                        && (startPlayInfo.status == AppConst.SVStatus.Live))
                                    {
                                        if ((startPlayInfo.sourceID == backup_mCurrentSourceID)
                                            || (((startPlayInfo.sourceID == 11) && (backup_mCurrentSourceID == 12))
                                            || ((startPlayInfo.sourceID == 12) && (backup_mCurrentSourceID == 11))))
                                        {
                                            // Stores a clone of the new play info as the current
                                            // play start.
                                            mCurrentStartPlay = (SVStatusInfomation)startPlayInfo.Clone();

                                            // GetStatusItem looks up the playing entry for
                                            // mActiveTuner in mPlayingList; the null check handles
                                            // the case where it finds none.
                                            SVStatusInfomation backupPlayInfo = GetStatusItem(mPlayingList, mActiveTuner);
                                            // If the active tuner no longer has an entry, only a
                                            // log is written, and control falls through to the
                                            // full restart below.
                                            if (backupPlayInfo == null)
                                            {
                                                string logString = "◇前回と同じ視聴情報だがリスト削除済みのため、再検索実施\r\n"
                                                    + (string.IsNullOrEmpty(startPlayInfo.filePath) ? "" : string.Format("  filePath = {0}", startPlayInfo.filePath))
                                                    + string.Format("   serviceID = {0}\r\n", startPlayInfo.serviceID)
                                                    + string.Format("   sourceID = {0}\r\n", startPlayInfo.sourceID)
                                                    + string.Format("   tunerID = {0}\r\n", startPlayInfo.tunerID)
                                                    + string.Format("   status = {0}\r\n", startPlayInfo.status)
                                                    + (startPlayInfo.sourceStart.Equals(DateTime.MinValue) ? "" : string.Format("  sourceStart = {0}\r\n", startPlayInfo.sourceStart))
                                                    + (startPlayInfo.timeshiftStart.Equals(DateTime.MinValue) ? "" : string.Format("  timeshiftStart = {0}\r\n", startPlayInfo.timeshiftStart))
                                                    + (startPlayInfo.recodingStart.Equals(DateTime.MinValue) ? "" : string.Format("  timeshiftStart = {0}\r\n", startPlayInfo.recodingStart))
                                                    + string.Format("   totalRecTime = {0}", startPlayInfo.totalRecTime);
                                                AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread " + logString);
                                            }
                                            else
                                            {
                                                // The listed fields are copied onto the entry
                                                // returned for the active tuner. Its playListID,
                                                // saveListID and showMode are not touched, so the
                                                // running searches keep their IDs.
                                                backupPlayInfo.filePath = startPlayInfo.filePath;
                                                backupPlayInfo.serviceID = startPlayInfo.serviceID;
                                                backupPlayInfo.sourceID = startPlayInfo.sourceID;
                                                backupPlayInfo.tunerID = startPlayInfo.tunerID;
                                                backupPlayInfo.status = startPlayInfo.status;
                                                backupPlayInfo.sourceStart = startPlayInfo.sourceStart;
                                                backupPlayInfo.timeshiftStart = startPlayInfo.timeshiftStart;
                                                backupPlayInfo.recodingStart = startPlayInfo.recodingStart;
                                                backupPlayInfo.totalRecTime = startPlayInfo.totalRecTime;
                                                int index = this.GetStatusListIndex(mPlayingList, mActiveTuner);
                                                // The debug log compares the list slot at the
                                                // tuner's index with the updated entry, to show
                                                // whether the write reached the list.
                                                AppLog.OutLog(AppLog.LogLevel.Debug, string.Format("mPlayingList[{0}] 書き換え : {1}", index, mPlayingList[index].Equals(backupPlayInfo) ? "成功" : "失敗"));
                                                // continue goes straight back to the top of the
                                                // loop. It skips the scene search stop, restart, tab
                                                // change and time revise that a real change gets
                                                // below.
                                                continue;
                                            }
                                        }
                                    }
                                    // Full restart for a changed play: scene search is stopped,
                                    // the new play is registered, and the playing search is
                                    // stopped and restarted with StartPlay as the reason. Finally
                                    // the UI switches to the Sequential tab and revises its time
                                    // from the recording start to now.
                                    StopSceneSearchThreadStart();
                                    AddStartPlayList(startPlayInfo);
                                    StopSearchForPlayingThreadStart(StopSearchType.StartPlay, startPlayInfo);
                                    var dispatcher = Application.Current.Dispatcher;
                                    dispatcher.Invoke(() =>
                                    {
                                        mNotifyChangeShowTab(AppConst.TweetShowMode.Sequential);
                                        mReviseTime(startPlayInfo.recodingStart, DateTime.Now);
                                    });
                                    break;

                                // 録画通知
                                case ParseSVMessage.TWAP_RECODING:
                                    // The payload is parsed the same way for start and end. Only
                                    // the subcode decides between starting a search for the
                                    // recording and stopping it.
                                    SVStatusInfomation recodingNotifyInfo = ParseSVMessage.ToSVStatusInfomationForRecoding(mmsg.lpData);
                                    if (dwLParam == ParseSVMessage.TWAP_START)
                                    {
                                        AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread 録画開始通知");
                                        StartSearchForRecodingStart(recodingNotifyInfo);
                                    }
                                    else
                                    {
                                        AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread 録画終了通知");
                                        StopSearchForRecoding(recodingNotifyInfo);
                                    }
                                    break;

                                // 予約終了通知
                                case ParseSVMessage.TWAP_COMPLETE_RECODING:
                                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread 予約終了通知");
                                    string recodingPath = "";
                                    // NotifyCompleteRecoding runs only when the payload yields a
                                    // path.
                                    if (ParseSVMessage.ToSVReserveComplete(mmsg.lpData, ref recodingPath))
                                    {
                                        NotifyCompleteRecoding(recodingPath);
                                    }
                                    break;

                                // 個人情報初期化要求
                                case ParseSVMessage.TWAP_INITIALIZE_ACCOUNT:
                                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread 個人情報初期化要求");
                                    var accountSettingInfo = SettingInfo.GetInstance();
                                    List<SettingInfo.AccountData> list = null;
                                    // The read, clear, write-back and save all run inside the
                                    // SettingInfoMutex scope, and the using block releases the
                                    // mutex even on error. Account deletion is synced only after
                                    // the mutex is released.
                                    using (SettingInfoMutex smx = new SettingInfoMutex())
                                    {
                                        accountSettingInfo.GetAccount(ref list);
                                        list.Clear();
                                        accountSettingInfo.SetAccount(ref list);
                                        accountSettingInfo.Save();
                                    }
                                    TwAccountManager.SyncDeleteAccount();
                                    break;

                                // SmartVision終了通知
                                case ParseSVMessage.TWAP_END_SMARTVISION:
                                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread SmartVision終了通知");
                                    // This teardown is like the UI end handler, but it runs
                                    // whether or not the window was shown and does not touch the
                                    // mode or the saved flag.
                                    TwitterAPControlData.GetInstance().GetCommonData().ClearBySVUI();
                                    // 番組情報取得タイマー停止
                                    StopProgramInfoUpdateTimer();
                                    // The shown state is captured before the flag is cleared, so
                                    // SV is told about the window closing only if the window was
                                    // actually open.
                                    bool showWindow = mShowWindowFlag;
                                    var dispatcher2 = Application.Current.Dispatcher;
                                    // Two synchronous dispatcher calls run in order: the end
                                    // notification completes on the UI thread before the window is
                                    // hidden.
                                    dispatcher2.Invoke(() =>
                                    {
                                        mNotifyEndSmartVision();
                                    });
                                    dispatcher2.Invoke(() =>
                                    {
                                        mShowTwitterAP(false);
                                    });
                                    // With the flag cleared, a later UI end message finds the
                                    // window not shown and skips its own teardown.
                                    mShowWindowFlag = false;
                                    mTwManagerRoot.CancelSearchKeywordFromRecTweet(false);
                                    StopSceneSearchThreadStart();
                                    mCurrentStartPlay = null;
                                    // The playing search is stopped with EndSV as the reason, and
                                    // the current source is reset to 0.
                                    StopSearchForPlayingThreadStart(StopSearchType.EndSV, null);
                                    if (showWindow)
                                    {
                                        mTwitterAPToSV.NotifyTwitterUIShowWindow(false);
                                    }
                                    mCurrentSourceID = 0;
                                    break;

                                // ハッシュタグ追加要求
                                case ParseSVMessage.TWAP_ADD_HUSHTAG:
                                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread ハッシュタグ追加");
                                    // This payload is a BSTR, not an HGLOBAL block. It is read,
                                    // freed with FreeBSTR, and the local pointer is set to zero,
                                    // so the FreeHGlobal after the switch skips it. The timeshift
                                    // start message uses the same pattern.
                                    var hashTag = Marshal.PtrToStringBSTR(mmsg.lpData);       // ハッシュタグ取得
                                    Marshal.FreeBSTR(mmsg.lpData);                           // メモリ解放
                                    mmsg.lpData = IntPtr.Zero;
                                    // A tag equal to the stored one does nothing, so repeated
                                    // messages do not update search tasks.
                                    if (!TwitterAPControlData.GetInstance().GetCommonData().AddHashTag.Equals(hashTag))
                                    {
                                        TwitterAPControlData.GetInstance().GetCommonData().AddHashTag = hashTag;

                                        // Only Live and TimeShift play push the tag to running
                                        // searches. In other states the tag is only stored in the
                                        // common data.
                                        if ((mActivePlayStatus == AppConst.SVStatus.Live) || (mActivePlayStatus == AppConst.SVStatus.TimeShift))
                                        {
                                            try
                                            {
                                                SVStatusInfomation rewriteStatusItem = GetStatusItem(mPlayingList, mActiveTuner);
                                                TwitterAPControlData ctrlData = TwitterAPControlData.GetInstance();
                                                // -1 marks a missing list. The save search and the
                                                // play search each receive the tag and an AddKeyword
                                                // update when their ID is set. Any exception,
                                                // including from a missing entry for the active
                                                // tuner, is logged, and the message ends normally.
                                                if (rewriteStatusItem.saveListID != -1)
                                                {
                                                    AppData.SearchTweetData searchData = ctrlData.GetSearchTweetData(rewriteStatusItem.saveListID);
                                                    searchData.addHushTag = hashTag;
                                                    mTwManagerRoot.UpdateTask(rewriteStatusItem.saveListID, twitterAPforSV.Model.TwManagerBase.UpdateType.AddKeyword);
                                                }
                                                if (rewriteStatusItem.playListID != -1)
                                                {
                                                    AppData.SearchTweetData searchData = ctrlData.GetSearchTweetData(rewriteStatusItem.playListID);
                                                    searchData.addHushTag = hashTag;
                                                    mTwManagerRoot.UpdateTask(rewriteStatusItem.playListID, twitterAPforSV.Model.TwManagerBase.UpdateType.AddKeyword);
                                                }

                                            }
                                            catch (Exception ex)
                                            {
                                                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ParseMessageThread ハッシュタグ追加 " + ex.ToString());
                                            }
                                        }              
                                    }
                                    break;

                                // 追加ツイートハッシュ設定変更通知
                                case ParseSVMessage.TWAP_CHANGE_CHANNEL_HUSHTAG:
                                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread ハッシュタグ変更");
                                    // 1：追加ツイートハッシュ設定ON
                                    mTwitterAPToSV.SetTwitterSettingNotify(1);
                                    UpdateSeachHashTag(mPlayingList);
                                    UpdateSeachHashTag(mRecodingList);
                                    UpdateChannelList();
                                    this.JudgeClimaxDetectStartOrStop(true, false);
                                    break;

                                // TwitterAP表示指示通知
                                case ParseSVMessage.TWAP_CHANGE_TWEET_VIEW:

                                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread 表示モード(時系列／全チャンネル切り替え／つぶやきシーン検索／おすすめ)変更");
                                    // The subcode is the new show mode value itself. Example: a
                                    // dwLParam equal to the numeric value of AllChannel selects
                                    // AllChannel. This value is used to build play info only when
                                    // no playing entry exists for the active tuner.
                                    var changedShowMode = (AppConst.TweetShowMode)dwLParam;
                                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread 表示モード=" + changedShowMode); ;

                                    SVStatusInfomation playInfo = null;
                                    // The lookup uses the active tuner, like the other handlers,
                                    // and the log records whether an entry was found.
                                    playInfo = GetStatusItem(mPlayingList, mActiveTuner);

                                    AppLog.OutLog(AppLog.LogLevel.Info,
                                        string.Format("    mPlayList.Count={0}, playInfo={1}, 視聴チューナ={2}",
                                        mPlayingList.Count, playInfo == null ? "Null" : "NotNull", mActiveTuner));

                                    // Without an entry, play info is rebuilt from SV's current
                                    // state, or left as a new blank SVStatusInfomation if that
                                    // query fails. With an entry, the entry itself is used and its
                                    // showMode is set from mTweetShowMode.
                                    if (playInfo == null)
                                    {
                                        var ret2 = mTwitterAPToSV.GetPlayStatus(out TwitterAPToSV.TwitPlayStatus pStsPlay2);
                                        if (ret2 != 0)
                                        {
                                            AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ParseMessageThread GetPlayStatus()でエラー" + ret2.ToString("x"));
                                            playInfo = new SVStatusInfomation();
                                        }
                                        else
                                        {
                                            playInfo = new SVStatusInfomation();
                                            playInfo.status = MarshalTool.ToSVStatus(pStsPlay2.dwMode);
                                            playInfo.showMode = changedShowMode;
                                            playInfo.playListID = -1;
                                            playInfo.saveListID = -1;
                                            playInfo.sourceID = pStsPlay2.dwSourceId;
                                            playInfo.tunerID = pStsPlay2.byTunerIndex;
                                            playInfo.serviceID = pStsPlay2.wServiceId;
                                            playInfo.filePath = pStsPlay2.filePath;
                                            playInfo.sourceStart = pStsPlay2.sStart;
                                            playInfo.recodingStart = pStsPlay2.sStart;
                                            playInfo.timeshiftStart = pStsPlay2.sStart;
                                        }
                                    }
                                    else
                                    {
                                        playInfo.showMode = mTweetShowMode;
                                    }

                                    string id = string.Empty;
                                    // The optional ID arrives as cbData bytes of UTF-16 text.
                                    // Example: cbData 10 gives 5 characters. A null pointer leaves
                                    // id empty.
                                    if (mmsg.lpData != System.IntPtr.Zero)
                                    {
                                        // UNICODE文字ベースでの読取りに変換
                                        byte[] IDByteArray = new byte[mmsg.cbData];
                                        // Marshal.Copy copies exactly cbData bytes.
                                        // Encoding.Unicode is little-endian UTF-16, two bytes per
                                        // character, so an odd byte count leaves a trailing byte
                                        // that cannot form a whole character.
                                        Marshal.Copy(mmsg.lpData, IDByteArray, 0, (int)mmsg.cbData);
                                        id = System.Text.Encoding.Unicode.GetString(IDByteArray);
                                    }

                                    // The search restarts only for Live, TimeShift or Playing
                                    // status, or when mTweetShowMode is Recommend and an ID was
                                    // sent. Otherwise the view change only affects the program
                                    // info timer below.
                                    if ((playInfo.status == AppConst.SVStatus.Live) ||
                                        (playInfo.status == AppConst.SVStatus.TimeShift) ||
                                        (playInfo.status == AppConst.SVStatus.Playing) ||
                                        (mTweetShowMode == AppConst.TweetShowMode.Recommend && (!string.IsNullOrEmpty(id))))
                                    {
                                        // Follows the same order as a play start: scene search
                                        // stops, the play is registered, the playing search
                                        // restarts with ChangeTweet as the reason, and the UI is
                                        // reset synchronously with the status and file path.
                                        StopSceneSearchThreadStart();
                                        AddStartPlayList(playInfo);
                                        StopSearchForPlayingThreadStart(StopSearchType.ChangeTweet, playInfo);
                                        var dispatcher3 = Application.Current.Dispatcher;
                                        dispatcher3.Invoke(() =>
                                        {
                                            mResetUI(playInfo.status, playInfo.filePath);
                                        });
                                    }

                                    // 番組情報取得
                                    if (playInfo.showMode == AppConst.TweetShowMode.AllChannel)
                                    {
                                        // The program info timer runs only while playInfo's show
                                        // mode is AllChannel; every other mode stops it.
                                        StartProgramInfoUpdateTimer();
                                    }
                                    else
                                    {
                                        StopProgramInfoUpdateTimer();
                                    }
                                    break;

                                // タイムシフト先頭時刻更新通知
                                case ParseSVMessage.TWAP_CHANGE_TIMESHIFT_START:
                                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread タイムシフト先頭時刻更新");
                                    // The timestamp arrives as BSTR text and is freed right after
                                    // reading. DateTime.Parse uses the current culture and throws
                                    // on text it cannot parse. That exception is caught by the
                                    // per-message handler, and the message is dropped.
                                    var time = Marshal.PtrToStringBSTR(mmsg.lpData);       // 受信したタイムスタンプ
                                    Marshal.FreeBSTR(mmsg.lpData);                           // メモリ解放
                                    mmsg.lpData = IntPtr.Zero;
                                    var tsStartTime = DateTime.Parse(time);

                                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread タイムシフト先頭時刻 " + tsStartTime.ToString());

                                    // Only TimeShift play updates the searches. The new start time
                                    // goes into the save search data when saveListID is not -1 and
                                    // into the play search data, each followed by a
                                    // ChangeTimeShiftStart update.
                                    if (mActivePlayStatus == AppConst.SVStatus.TimeShift)
                                    {
                                        SVStatusInfomation rewriteStatusItem = GetStatusItem(mPlayingList, mActiveTuner);
                                        if (rewriteStatusItem != null)
                                        {
                                            TwitterAPControlData ctrlData = TwitterAPControlData.GetInstance();
                                            if (rewriteStatusItem.saveListID != -1)
                                            {
                                                AppData.SearchTweetData searchData = ctrlData.GetSearchTweetData(rewriteStatusItem.saveListID);
                                                searchData.startTime = tsStartTime;
                                                mTwManagerRoot.UpdateTask(rewriteStatusItem.saveListID, twitterAPforSV.Model.TwManagerBase.UpdateType.ChangeTimeShiftStart);
                                            }
                                            {
                                                AppData.SearchTweetData searchData = ctrlData.GetSearchTweetData(rewriteStatusItem.playListID);
                                                searchData.startTime = tsStartTime;
                                                mTwManagerRoot.UpdateTask(rewriteStatusItem.playListID, twitterAPforSV.Model.TwManagerBase.UpdateType.ChangeTimeShiftStart);
                                            }
                                        }
                                    }
                                    break;

                                // つぶやき検索要求
                                case ParseSVMessage.TWAP_SERACH_REQUEST:
                                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread つぶやき検索要求");
                                    // つぶやき検索要求
                                    SearchRequestData searchRequstData = new SearchRequestData();
                                    // PtrToStructure copies the unmanaged payload into a new
                                    // SearchRequestData, replacing the instance created on the
                                    // line before.
                                    searchRequstData = (SearchRequestData)Marshal.PtrToStructure(mmsg.lpData, typeof(SearchRequestData));

                                    //つぶやき検索要求　画面にある番組情報を検索条件に含める

                                    if ((mActivePlayStatus == AppConst.SVStatus.TimeShift) ||
                                        (mActivePlayStatus == AppConst.SVStatus.Playing))
                                    {
                                        // This handler applies the request only in TimeShift and
                                        // Playing states; in other states, including Live, the
                                        // request is parsed but not used. The search mode, playing
                                        // time and tweet ID are written into the save search when
                                        // it exists and into the play search, each followed by a
                                        // SearchRequest update.
                                        SVStatusInfomation rewriteStatusItem = GetStatusItem(mPlayingList, mActiveTuner);
                                        if (rewriteStatusItem != null)
                                        {

                                            TwitterAPControlData ctrlData = TwitterAPControlData.GetInstance();
                                            if (rewriteStatusItem.saveListID != -1)
                                            {
                                                AppData.SearchTweetData searchData = ctrlData.GetSearchTweetData(rewriteStatusItem.saveListID);
                                                searchData.playingSearchMode = searchRequstData.playingSearchMode;
                                                searchData.playingSearchTime = searchRequstData.playingTime;
                                                searchData.playingSearchTweetID = searchRequstData.tweetID;
                                                AppLog.OutLog(AppLog.LogLevel.Debug, "保存側つぶやき検索情報");
                                                AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 再生時刻検索モード   :" + (searchData.PlaySearchModePlayTime() ? "ON" : "OFF"));
                                                AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイートID検索モード  :" + (searchData.PlaySearchModeTweetID() ? "ON" : "OFF"));
                                                AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイート検索方向(過去):" + (searchData.PlaySearchTweetIDPast() ? "ON" : "OFF"));
                                                AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイート検索方向(未来):" + (searchData.PlaySearchTweetIDFuture() ? "ON" : "OFF"));
                                                AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 再生中時刻" + searchData.playingSearchTime.ToString());
                                                AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイートID" + searchData.playingSearchTweetID.ToString());
                                                mTwManagerRoot.UpdateTask(rewriteStatusItem.saveListID, twitterAPforSV.Model.TwManagerBase.UpdateType.SearchRequest);
                                            }
                                            {
                                                AppData.SearchTweetData searchData = ctrlData.GetSearchTweetData(rewriteStatusItem.playListID);
                                                searchData.playingSearchMode = searchRequstData.playingSearchMode;
                                                searchData.playingSearchTime = searchRequstData.playingTime;
                                                searchData.playingSearchTweetID = searchRequstData.tweetID;
                                                AppLog.OutLog(AppLog.LogLevel.Debug, "再生側つぶやき検索情報");
                                                AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 再生時刻検索モード   :" + (searchData.PlaySearchModePlayTime() ? "ON" : "OFF"));
                                                AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイートID検索モード  :" + (searchData.PlaySearchModeTweetID() ? "ON" : "OFF"));
                                                AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイート検索方向(過去):" + (searchData.PlaySearchTweetIDPast() ? "ON" : "OFF"));
                                                AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイート検索方向(未来):" + (searchData.PlaySearchTweetIDFuture() ? "ON" : "OFF"));
                                                AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 再生中時刻" + searchData.playingSearchTime.ToString());
                                                AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイートID" + searchData.playingSearchTweetID.ToString());
                                                mTwManagerRoot.UpdateTask(rewriteStatusItem.playListID, twitterAPforSV.Model.TwManagerBase.UpdateType.SearchRequest);
                                            }
                                        }
                                    }
                                    break;

                                //録画済みツイート検索要求
                                case ParseSVMessage.TWAP_SEARCH_KEYWORD_REQUEST:
                                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread 録画済みツイート検索結果取得要求");
                                    SearchKeywordRequestData searchKeywordRequstData = new SearchKeywordRequestData();
                                    // The request is copied from unmanaged memory the same way as
                                    // the play search request.
                                    searchKeywordRequstData = (SearchKeywordRequestData)Marshal.PtrToStructure(mmsg.lpData, typeof(SearchKeywordRequestData));

                                    {
                                        TwitterAPControlData ctrlData = TwitterAPControlData.GetInstance();
                                        AppData.ChannelData channelData = new AppData.ChannelData();
                                        channelData.tweetData = new List<AppData.TweetData>();
                                        TwitterAPControl.RecTweetSearchReqInfo recInfo = new RecTweetSearchReqInfo();
                                        recInfo.mReqId = -1;
                                        recInfo.mSvdPath = searchKeywordRequstData.svdPath;

                                        try
                                        {
                                            // Requests are matched by svd path under the list
                                            // lock. An entry with the same path is reused;
                                            // otherwise the new entry with mReqId -1 is added. An
                                            // exception here is logged, and the entry held at that
                                            // point is used.
                                            lock (mRecTweetSearchReqInfoList)
                                            {
                                                foreach (var listItem in mRecTweetSearchReqInfoList)
                                                {
                                                    if (listItem.mSvdPath == recInfo.mSvdPath)
                                                    {
                                                        // The first entry with a matching path wins; later
                                                        // entries are not checked.
                                                        recInfo = listItem;
                                                        break;
                                                    }
                                                }
                                                // Contains is checked so that a reused entry is not
                                                // added a second time.
                                                if (!mRecTweetSearchReqInfoList.Contains(recInfo))
                                                {
                                                    mRecTweetSearchReqInfoList.Add(recInfo);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ParseMessageThread TWAP_SEARCH_KEYWORD_REQUEST " + ex.ToString());
                                        }

                                        AppData.SearchTweetData searchData;
                                        // mReqId -1 means no search exists yet for this path, so
                                        // new search data is created. Otherwise the data already
                                        // registered under that ID is reused and overwritten.
                                        if (recInfo.mReqId == -1)
                                        {
                                            searchData = new AppData.SearchTweetData();
                                        }
                                        else
                                        {
                                            searchData = ctrlData.GetSearchTweetData(recInfo.mReqId);
                                        }

                                        searchData.channelData.Add(channelData);
                                        searchData.channelData.Add(channelData);
                                        searchData.playingSearchMode = searchKeywordRequstData.playingSearchMode;
                                        searchData.searchId = searchKeywordRequstData.searchId;
                                        searchData.readTweetCnt = searchKeywordRequstData.readTweetCnt;
                                        // Any positive value counts as true. Example: 3 or 1 gives
                                        // true, and 0 gives false. The show mode for this request
                                        // is always SceneSearch.
                                        searchData.tweetExpanding = (searchKeywordRequstData.tweetExpanding > 0) ? true : false;
                                        searchData.svdFilePath = searchKeywordRequstData.svdPath;
                                        searchData.showMode = AppConst.TweetShowMode.SceneSearch;

                                        AppLog.OutLog(AppLog.LogLevel.Debug, "録画済みツイート検索情報");
                                        AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイートID検索モード  :ON");
                                        AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイート検索方向(過去):" + (searchData.PlaySearchTweetIDPast() ? "ON" : "OFF"));
                                        AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイート検索方向(未来):" + (searchData.PlaySearchTweetIDFuture() ? "ON" : "OFF"));
                                        AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 検索ID                :" + searchData.searchId.ToString());
                                        AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 読込ツイート数        :" + searchData.readTweetCnt.ToString());
                                        AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 " + (searchData.tweetExpanding ? "(指定番組ツイート)" : "(1番組1ツイート)"));
                                        AppLog.OutLog(AppLog.LogLevel.Debug, searchData.tweetExpanding ? "つぶやき検索要求 svdファイルパス       :" + searchData.svdFilePath : "");
                                        
                                        // A new search is registered to obtain its ID, which is
                                        // stored in recInfo, and its task is started. An existing
                                        // search has its data replaced under the same ID and is
                                        // sent a SearchRequest update.
                                        if (recInfo.mReqId == -1)
                                        {
                                            recInfo.mReqId = ctrlData.AddSearchTweetData(searchData);
                                            mTwManagerRoot.StartTask(recInfo.mReqId);
                                        }
                                        else
                                        {
                                            ctrlData.UpdateSearchTweetData(recInfo.mReqId, searchData);
                                            mTwManagerRoot.UpdateTask(recInfo.mReqId, twitterAPforSV.Model.TwManagerBase.UpdateType.SearchRequest);
                                        }
                                    }
                                    break;
                            }
                            // HGLOBAL payloads are freed here, once, after the handler. Handlers
                            // that freed a BSTR payload themselves set the pointer to zero, so
                            // this step skips them.
                            if (mmsg.lpData != IntPtr.Zero)
                            {
                                Marshal.FreeHGlobal(mmsg.lpData);
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception while handling one message is logged with its message
                            // text only, and the loop goes on to the next message.
                            AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ParseMessageThread()で例外発生をchatchしました。  " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only for exceptions outside the per-message handler. The stack trace is
                // logged, and the thread ends.
                AppLog.OutLog(AppLog.LogLevel.Fatal, GetType().FullName + ".ParseMessageThread " + ex.Message + " " + ex.StackTrace.ToString());
            }
            // Written on both normal and fatal exit.
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseMessageThread End");
        }
        #endregion
    }
}
