/*
 * Runs the controller's background worker loops and its notification handlers, and moves results
 * between them through shared queues and flags. Reserve requests are taken from
 * mReserveProgramDataQueue by ReserveProgramThread, which searches the program guide, reserves
 * programs and queues reply messages. RemoteResultMessageThread then sends those replies as direct
 * messages, pausing between sends. ReviseTimeThread polls the play position, turns it into an
 * absolute time for the dialog and, during timeshift, queues a start-time correction in
 * mCopyDataStructQueue. The handlers call UI callbacks through the WPF dispatcher, and
 * mThreadExitFlag stops every loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using twitterAPforSV.Model;
using twitterAPforSV.Common;

namespace twitterAPforSV.Control
{
    /// <summary>
    /// Twitter-API、TwitterAPに関する制御クラス
    /// </summary>
    public partial class TwitterAPControl
    {
        /// <summary>
        /// HandlerTwitterUpdate Twitter受信時の通知処理
        /// </summary>
        public void HandlerTwitterUpdate(TwNotifyParam param)
        {
            AppLog.OutLog(AppLog.LogLevel.Info,  GetType().FullName + ".HandlerTwitterUpdate ");
            try
            {
                // When no window is shown the update is dropped and logged, not kept for later, so
                // a window opened afterwards will not receive it.
                if (mShowWindowFlag)
                {
                    Dispatcher disPatcher = Application.Current.Dispatcher;
                    // Invoke is synchronous, so the calling thread blocks until mNotifyTweetUpdate
                    // has finished on the UI thread; any exception from the callback reaches the
                    // catch below.
                    disPatcher.Invoke(
                        new Action(() =>
                        {
                            //ツイートステータスを更新する
                            mNotifyTweetUpdate(param);
                        }));
                }
                else
                {
                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".HandlerTwitterUpdate(Skip)");
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".HandlerTwitterUpdate()で例外発生をchatchしました。  " + e.Message);
            }
        }

        /// <summary>
        /// HandlerRemoteReserve	リモート予約検索中状態通知処理
        /// </summary>
        public void HandlerRemoteReserveProcess(bool mode, bool isUserSetTime)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, string.Format("{0}.HandlerRemoteReserveProcess mode={1},isUserSetTime={2}", GetType().FullName, mode.ToString(), isUserSetTime.ToString()));

            try
            {
                // Only the end notification (mode false) waits; the start notification is passed
                // to TwitterAPToSV at once.
                if (mode == false)
                {
                    //リモート予約終了通知の場合
                    //各スレッドの処理終了(予約要求キューを空にする)まで待つ(UI止まっちゃう？)
                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".HandlerRemoteReserveProcess リモート予約処理終了待ち");
                    // Checking the queue alone is not enough, because ReserveProgramThread
                    // dequeues a request before it processes it. mResrveBusyeFlag stays true until
                    // EndReserveProcess has run, so the loop only ends once no request is queued
                    // and none is in progress. The calling thread polls every millisecond and is
                    // blocked for that whole time.
                    while (mReserveProgramDataQueue.Count != 0 || mResrveBusyeFlag == true)
                    {
                        Thread.Sleep(1);
                    }
                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".HandlerRemoteReserveProcess リモート予約処理終了待ちWakeup");
                }

                //TwitterAPにリモート予約処理の開始・終了を通知する
                AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".HandlerRemoteReserveProcess リモート予約検索の" + (mode ? "開始を通知" : "終了を通知"));
                // Start and end are both reported through the same call; isUserSetTime is passed
                // through unchanged.
                var err = mTwitterAPToSV.NotifyTwitterState(mode, isUserSetTime);
                if (err != (uint)TwitErrCode.TWITERR_SUCCESS)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".HandlerRemoteReserveProcess TwitterAPToSV.NotifyTwitterState()でエラー" + err.ToString("x"));
                    // On a non-success code the error is only logged, and the caller gets no sign
                    // of the failure.
                    return;
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".HandlerRemoteReserveProcess()で例外発生をchatchしました。  " + e.Message);
            }
            return;
        }

        /// <summary>
        /// NotifyChangeChannelToUI	チャンネル変更通知
        /// </summary>
        private void NotifyChangeChannelToUI(UInt32 sourceID, UInt32 serviceID)
        {
            // With no matching channel the method returns after logging, so neither
            // mCurrentChannelInfo nor the UI is updated.
            SmartVisionChannel svChannel = GetSVChannel(sourceID, serviceID);
            if (svChannel == null)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".NotifyChangeChannelToUI GetSvChannel Failed sourceID=" + sourceID + " serviceID=" + serviceID);
                return;
            }

            UInt32 networkID = svChannel.networkID;
            UInt32 transportStreamID = svChannel.transportStreamID;

            //HashTag情報からネットワークIDとトランスポートストリームIDを取得する
            SettingInfo.HashTag hashTag = new SettingInfo.HashTag();
            // Only when a hash-tag entry is found are networkID and transportStreamID overwritten
            // with its values; otherwise mCurrentChannelInfo keeps the values from the previous
            // channel for those two fields.
            bool find = GetHashTag(sourceID, networkID, transportStreamID, serviceID, ref hashTag);
            if (find)
            {
                mCurrentChannelInfo.networkID = hashTag.networkID;
                mCurrentChannelInfo.transportStreamID = hashTag.transportStreamID;
            }
            else
            {
                AppLog.OutLog(AppLog.LogLevel.Warning, GetType().FullName + ".NotifyChangeChannelToUI Not Find In HashTagList srcID="
                    + sourceID + ", nwID="
                    + networkID + ", trsID=" + transportStreamID);
            }
            // serviceID is always taken from the channel record, whether or not a hash-tag entry
            // was found.
            mCurrentChannelInfo.serviceID = svChannel.serviceID;

            Dispatcher disPatcher = Application.Current.Dispatcher;
            disPatcher.Invoke(
                new Action(() =>
                {
                    // The callback receives three values from different sources: the channel
                    // record's network ID, the hash-tag's service ID (whatever the new hashTag
                    // holds when GetHashTag did not fill it), and the serviceID argument
                    // unchanged.
                    mNotifyChannelChange(svChannel.networkID, hashTag.serviceID, serviceID);
                }));
        }

        /// <summary>
        /// ReviseTimeThread タイムラインライブ補正時刻スレッド
        /// </summary>
        private void ReviseTimeThread()
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ReviseTimeThread Start");

            // Each pass either sleeps 100 ms while idle or does one correction and then sleeps
            // mReviseTimeInterval; the exit flag is checked only at the top of a pass.
            while (mThreadExitFlag == false)
            {
                // Live and Wait have no correction to do, so the thread idles in 100 ms steps
                // until another status or exit.
                if (mActivePlayStatus == AppConst.SVStatus.Live ||
                    mActivePlayStatus == AppConst.SVStatus.Wait)
                {
                    Thread.Sleep(100);
                    continue;
                }

                // mReviseTimeFlag switches the correction on and off without stopping the thread.
                if (mReviseTimeFlag == false)
                {
                    Thread.Sleep(100);
                    continue;
                }

                try
                {
                    //アクティブチューナの再生状態を取得する
                    SVStatusInfomation status = GetStatusItem(mPlayingList, mActiveTuner);
                    // The active tuner has no entry in mPlayingList, so there is no start time to
                    // measure against; the thread waits 100 ms and tries again.
                    if (status == null)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Warning, GetType().FullName + ".ReviseTimeThread 視聴リストに有効な検索情報が入っていません");
                        Thread.Sleep(100);
                        continue;
                    }

                    UInt32 err = AppConst.SV_SOK;

                    //TwitterAPToSVから現在の再生位置相対時刻を取得する
                    TwitterAPToSV.TwitPlayPosition playPos;
                    err = mTwitterAPToSV.GetPlayPosition(out playPos);
                    if (err != (uint)TwitErrCode.TWITERR_SUCCESS)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ReviseTimeThread TwitterAPToSV.GetPlayPosition()でエラー" + err.ToString("x"));
                        continue;
                    }

                    //TransportStream開始時刻を基点に考え必要であれば基点を修正する
                    DateTime now;
                    // The wall-clock time is taken before the conversion and sent with absTime, so
                    // the dialog gets both the playback's absolute time and the moment that
                    // position was sampled.
                    now = DateTime.Now;

                    DateTime absTime;
                    // The same relative position gives a different absolute time depending on the
                    // base: Playing counts from the recording start, every other status reaching
                    // here counts from the timeshift start. For example, a relative time of 90 s
                    // with a timeshift start of 20:00:00 should give 20:01:30, provided the
                    // translation simply adds the offset.
                    if (mActivePlayStatus == AppConst.SVStatus.Playing)
                    {
                        err = mTwitterAPToSV.TranslateTimeRelativeToAbsolute(playPos.dwRelativeTime, status.recodingStart, out absTime); //相対時刻に相当する絶対時刻を取得する
                    }
                    else
                    {
                        err = mTwitterAPToSV.TranslateTimeRelativeToAbsolute(playPos.dwRelativeTime, status.timeshiftStart, out absTime); //相対時刻に相当する絶対時刻を取得する
                    }
                    if (err != (uint)TwitErrCode.TWITERR_SUCCESS)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ReviseTimeThread TwitterAPToSV.TranslateTimeRelativeToAbsolute()でエラー" + err.ToString("x"));
                        continue;
                    }

                    Dispatcher disPatcher = Application.Current.Dispatcher;
    				// mReviseTime is called straight from this worker thread and not through the
    				// dispatcher.
    				mReviseTime(absTime, now); //ダイヤログにUI更新通知する
                    // The wait comes after the notification, so the first correction is sent as
                    // soon as the status allows it, and the timeshift start check below runs only
                    // after one interval.
                    Thread.Sleep(mReviseTimeInterval);

                    //タイムシフトの場合先頭時刻チェック（タイムシフトで起動時ただちに行うと、１の位が0になってしまうため）
                    if (mActivePlayStatus == AppConst.SVStatus.TimeShift && mTimeShiftTopReviseTime != DateTime.MinValue)
                    {
                        // If exit was requested during the sleep, continue goes back to the loop
                        // condition, which ends the thread.
                        if (mThreadExitFlag)
                        {
                            //ライブ補正時刻スレッド終了
                            continue;
                        }

                        // The check is not due yet; the thread goes back to the next correction
                        // pass.
                        if(mTimeShiftTopReviseTime > DateTime.Now)
                        {
                            continue;
                        }

                        AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ReviseTimeThread タイムシフト先頭時刻確認");
                        // The next check is set ten minutes after the previous due time, not after
                        // now. If the check was due at 12:00 and runs at 12:03, the next one is
                        // due at 12:10.
                        mTimeShiftTopReviseTime = mTimeShiftTopReviseTime.AddMinutes(10);

                        //再生中ソース開始時刻を取得
                        DateTime initStartTime = status.sourceStart;

                        DateTime topTime;
                        // The source start time is passed as the search base for the start time of
                        // the transport stream.
                        err = mTwitterAPToSV.GetTsTopTime(initStartTime, out topTime);
                        if (err != (uint)TwitErrCode.TWITERR_SUCCESS)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ReviseTimeThread TwitterAPToSV.GetTsTopTime()でエラー" + err.ToString("x"));
                        }

                        if (topTime == DateTime.MinValue)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Warning, GetType().FullName + ".ReviseTimeThread TwitterAPToSV.GetTsTopTime()で取得したTS先頭時刻は最小値です");
                        }

                        // A message is queued only when the found start differs from the recorded
                        // timeshiftStart, so an unchanged start produces no traffic.
                        if (topTime != status.timeshiftStart)
                        {
                            string topTimeStr = topTime.ToString();
                            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ReviseTimeThread タイムシフト先頭時刻補正 " + topTimeStr);

                            ParseSVMessage.COPYDATASTRUCT data = new ParseSVMessage.COPYDATASTRUCT();

                            // The message code is shifted into the upper 16 bits of dwData, and
                            // the lower 16 bits stay zero.
                            data.dwData = ParseSVMessage.TWAP_CHANGE_TIMESHIFT_START << 16;
                            // StringToBSTR allocates unmanaged memory; it is not freed in this
                            // method, and the pointer goes out with the queued structure.
                            IntPtr lpData = Marshal.StringToBSTR(topTimeStr);
                            // cbData is the byte count of the UTF-16 text without the terminator:
                            // a 19-character time string gives 38 bytes.
                            data.cbData = (uint)topTimeStr.Length * 2;
                            data.lpData = lpData;

                            // The queue is used as the monitor, so the enqueue and PulseAll happen
                            // under its lock, and PulseAll wakes any thread waiting on that queue.
                            lock (mCopyDataStructQueue)
                            {
                                mCopyDataStructQueue.Enqueue(data);
                                Monitor.PulseAll(mCopyDataStructQueue);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ReviseTimeThread()で例外発生をchatchしました。  " + e.Message);
                }

            }//スレッド終了

            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ReviseTimeThread End");
        }

        /// <summary>
        /// RemoteResultMessageThread リモート予約結果送信スレッド
        /// </summary>
        private void RemoteResultMessageThread()
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".RemoteResultMessageThread Start");

            // The try encloses the whole loop, so any exception, a failed send for example, is
            // logged and ends the thread for good.
            try
            {
                // Setting mThreadExitFlag is not enough on its own while the thread waits in
                // Monitor.Wait; the queue must also be pulsed so the loop can reach this check.
                while (mThreadExitFlag == false)
                {
                    RemoteResultMessageData data = null;

                    // The lock is held only to take one item, and sending happens outside it, so
                    // producers can keep enqueuing during the slow send and the pause after it.
                    lock (mRemoteResultMessageQueue)
                    {
                        if (mRemoteResultMessageQueue.Count > 0)
                        {
                            data = mRemoteResultMessageQueue.Dequeue();
                            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".RemoteResultMessageThread nowait data dequeue");
                        }
                        else
                        {
                            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".RemoteResultMessageThread wait");
                            // Wait releases the lock until another thread pulses the queue, then
                            // takes it back before returning.
                            Monitor.Wait(mRemoteResultMessageQueue);

                            // A pulse can arrive while the queue is empty, for example to wake the
                            // thread for exit, so the count is checked again before Dequeue.
                            if (mRemoteResultMessageQueue.Count > 0)
                            {
                                data = mRemoteResultMessageQueue.Dequeue();
                                AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".RemoteResultMessageThread wakeup data dequeue");
                            }
                        }
                    }
                    // When woken with nothing to send, the loop starts again and so checks the
                    // exit flag.
                    if (data == null)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".RemoteResultMessageThread 　continue");
                        continue;
                    }

                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".RemoteResultMessageThread 予約結果通知[" + data.screenName + "] [" + data.message + "]");
                    // screenName is passed twice, once as the recipient and once as the final
                    // argument.
                    mTwManagerRoot.SendDirectMessage(data.userID, data.screenName, data.message, data.screenName);
                    //ダイレクトメッセージが送れない対策としてwaitを入れる
                    Thread.Sleep(DIRECT_MESSAGE_INTERVAL);
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".RemoteResultMessageThread()で例外発生をchatchしました。  " + e.ToString());
            }

            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".RemoteResultMessageThread End");
        }

        /// <summary>
        /// ReserveProgramThread 番組検索&予約スレッド
        /// </summary>
        private void ReserveProgramThread()
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ReserveProgramThread Start");
            // The lock is held for the whole loop, and it is released only while waiting in
            // Monitor.Wait. Threads that enqueue under the same lock therefore block while a
            // request is being processed.
            lock (mReserveProgramDataQueue)
            {
                // The try is inside the lock and outside the loop, so an exception is logged and
                // the thread ends; any requests still queued stay unprocessed.
                try
                {
                    while (mThreadExitFlag == false)
                    {
                        ReserveProgramData data = null;
                        if (mReserveProgramDataQueue.Count > 0)
                        {
                            data = mReserveProgramDataQueue.Dequeue();
                        }
                        else
                        {
                            // A pulse with an empty queue, from an exit request for example, leads
                            // back to the loop condition and does not dequeue.
                            Monitor.Wait(mReserveProgramDataQueue);
                            if (mReserveProgramDataQueue.Count <= 0)
                            {
                                continue;
                            }
                            data = mReserveProgramDataQueue.Dequeue();
                        }

                        // The flag is raised right after the dequeue and lowered only after
                        // EndReserveProcess, and HandlerRemoteReserveProcess waits on it.
                        mResrveBusyeFlag = true;
                        AppLog.OutLog(AppLog.LogLevel.Info, "番組検索＆予約の開始>>>>");

                        // StartReserveProcess is matched by one EndReserveProcess on every path
                        // that continues the loop: each search failure below, and the normal end
                        // of the pass.
                        mTwitterAPToSV.StartReserveProcess();
                        UInt32 err = AppConst.SV_SOK;

                        //リモート予約パース結果
                        AppData.ReserveMessageParseData pData = data.parseData;

                        //検索 or 検索予約
                        if (data.procType == ReserveProcType.Search || data.procType == ReserveProcType.SearchAndReserve)
                        {
                            //リモート予約パース結果をSV API引数に変換する
                            String titleName;
                            MarshalTool.SYSTEMTIME startTime;
                            UInt32 sourceID;
                            UInt16 networkID;
                            UInt16 serviceID;
                            UInt32 useProgram;
                            // ToReserveParam turns the parsed tweet into the search arguments,
                            // including the sourceID and useProgram values tested and passed
                            // below.
                            ToReserveParam(pData, out titleName, out startTime, out sourceID, out networkID, out serviceID, out useProgram);
                            AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ReserveProgramThread ToReserveParam完了");

                            //番組ガイド情報から予約情報を検索する
                            err = mTwitterAPToSV.SearchProgram(titleName, startTime, sourceID, networkID, serviceID, useProgram, out this.mSVCandidateProgram);
                            if (err != (uint)TwitErrCode.TWITERR_SUCCESS)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ReserveProgramThread TwitterAPToSV.SearchProgram()でエラー" + err.ToString("x"));
                                // The reserve process is ended and the busy flag lowered before
                                // moving on to the next request.
                                mTwitterAPToSV.EndReserveProcess();
                                mResrveBusyeFlag = false;
                                continue;
                            }
                            AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ReserveProgramThread mTwitterAPToSV.SearchProgram()完了");

                            //放送終了した番組を検索対象として放送時刻指定なしが指定された場合は放送予定の番組と放送終了番組を検索する
                            if (sourceID == 11)
                            {
                                List<TwitterAPToSV.TwitRsvInfo> endedPrograms = new List<TwitterAPToSV.TwitRsvInfo>();
                                err = mTwitterAPToSV.SearchProgram(titleName, startTime, 12, networkID, serviceID, useProgram, out endedPrograms);
                                // A failure in the second search ends the whole request, even
                                // though the first search has already replaced
                                // mSVCandidateProgram.
                                if (err != (uint)TwitErrCode.TWITERR_SUCCESS)
                                {
                                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ReserveProgramThread TwitterAPToSV.SearchProgram()でエラー" + err.ToString("x"));
                                    mTwitterAPToSV.EndReserveProcess();
                                    mResrveBusyeFlag = false;
                                    continue;
                                }
                                //放送終了番組を放送予定番組の後に連結する
                                this.mSVCandidateProgram.AddRange(endedPrograms);
                            }
                        }

                        //検索のみの場合は画面にに検索結果を返却する
                        if (data.procType == ReserveProcType.Search)
                        {
                            List<AppData.CandidateReserveProgram> programList = new List<AppData.CandidateReserveProgram>();
                            for (int i = 0; i < mSVCandidateProgram.Count; i++)
                            {
                                AppData.CandidateReserveProgram
                                programData = new AppData.CandidateReserveProgram();
                                programData.titleName = mSVCandidateProgram[i].sCmn.byProgName;
                                programData.sourceStart = mSVCandidateProgram[i].sCmn.sStart;
                                programData.sourceEnd = mSVCandidateProgram[i].sCmn.sEnd;
                                programData.sourceName = MarshalTool.ToSourceName(mSVCandidateProgram[i].dwSourceId);
                                programData.networkID = mSVCandidateProgram[i].sCmn.wMedia;
                                // The channel is cast to UInt16 for serviceID, but ToChannelNo
                                // gets the uncast value together with the source ID.
                                programData.serviceID = (UInt16)mSVCandidateProgram[i].sCmn.wChannel;
                                programData.channelNo = ToChannelNo(mSVCandidateProgram[i].dwSourceId, mSVCandidateProgram[i].sCmn.wChannel);
                                programList.Add(programData);
                            }

                            Dispatcher disPatcher = Application.Current.Dispatcher;
                            // The thread blocks, still holding the queue lock, until the dialog
                            // has taken the list on the UI thread.
                            disPatcher.Invoke(
                                new Action(() =>
                                {
                                    mNotifyCandidateProgram(programList); //番組一覧表示ダイヤログをUI更新する。
                                }));
                        }
                        else if (data.procType == ReserveProcType.Reserve)
                        {
                            //予約の場合
                            //予約ボタン押下による一件予約の場合は、リモート予約でリコメンド経由の予約済み番組が一つでもあると全件予約不可となってしまうため
                            //一回予約で代用する。
                            //※リモート予約者が本来設定したいタグは引数params1へ代入する。
                            //　本対応によりリモート予約者の意図しない番組予約がされてしまう。
                            Byte rsvType = 1;
                            String params1 = "recommend";

                            //リモート予約実行
                            List<TwitterAPToSV.TwitRsvInfo> searchResult = new List<TwitterAPToSV.TwitRsvInfo>();
                            // selectDataIndex must be a valid index into the list from the most
                            // recent search, because Reserve does no search of its own and reads
                            // whatever mSVCandidateProgram holds now.
                            searchResult.Add(mSVCandidateProgram[data.selectDataIndex]);
                            List<TwitterAPToSV.TwitRsvResultInfo> reserveResults;
                            // Priority 0 and the fixed tag are used here, whereas the remote path
                            // below passes the tweet's priority and the poster's screen name.
                            err = mTwitterAPToSV.SetRemoteReserve(searchResult, 0, rsvType, params1, out reserveResults);
                            bool notifyResult = true;
                            if (err != (uint)TwitErrCode.TWITERR_SUCCESS)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ReserveProgramThread IF4T_SetRemoteReserve()でエラー" + err.ToString("x"));
                                notifyResult = false;
                            }
                            else if (reserveResults.Count == 0 || reserveResults[0].dwResult != 0)
                            {
                                notifyResult = false;
                            }

                            Dispatcher disPatcher = Application.Current.Dispatcher;
                            disPatcher.Invoke(
                                new Action(() =>
                                {
                                    mNotifyReserveProgram(notifyResult); //番組一覧表示ダイヤログをUI更新する。
                                }));
                        }
                        else
                        {
                            //リモート予約の場合
                            Byte rsvType = 0;

                            List<TwitterAPToSV.TwitRsvResultInfo> results;

                            // This branch handles SearchAndReserve, and also any procType not
                            // matched above, without the candidate search having run for it.
                            AppLog.OutLog(AppLog.LogLevel.Info, "リモート予約候補件数=" + mSVCandidateProgram.Count);

                            //予約結果メッセージ生成
                            if (this.mSVCandidateProgram.Count < 1)
                            {
                                //番組検索結果件数が0の場合
                                string resultMessage = ParseSVMessage.ToRemoteReserveResultMessage(pData.originalText);

                                lock (mRemoteResultMessageQueue)
                                {
                                    RemoteResultMessageData rData = new RemoteResultMessageData();
                                    rData.userID = pData.userID;
                                    rData.screenName = pData.screenName;
                                    rData.message = resultMessage;
                                    mRemoteResultMessageQueue.Enqueue(rData);
                                    Monitor.PulseAll(mRemoteResultMessageQueue);
                                }
                            }
                            else
                            {
                                //引用RTで映像品質指定があった場合
                                results = new List<TwitterAPToSV.TwitRsvResultInfo>();
                                // The requested quality is converted once and set on each
                                // candidate before that candidate is reserved.
                                UInt32 tmpQuality = MarshalTool.ToSVQuality(pData.recordingQuality);
                                err = AppConst.SV_SOK;
                                // Each candidate is reserved by its own call. At the first failure
                                // the loop stops, so results holds only the earlier successes, and
                                // the error branch below sends no reply at all.
                                for (int i = 0; i < this.mSVCandidateProgram.Count; i++)
                                {
                                    List<TwitterAPToSV.TwitRsvInfo> searchResult = new  List<TwitterAPToSV.TwitRsvInfo>();
                                    TwitterAPToSV.TwitRsvInfo tmpSVProgram = mSVCandidateProgram[i];
                                    tmpSVProgram.sCmn.dwQuality = tmpQuality;
                                    searchResult.Add(tmpSVProgram);

                                    //リモート予約を実行する
                                    err = mTwitterAPToSV.SetRemoteReserve(searchResult, ParseSVMessage.ToSVPriority(pData.priority), rsvType, pData.screenName, out List<TwitterAPToSV.TwitRsvResultInfo> tmpResults);
                                    if (err != (uint)TwitErrCode.TWITERR_SUCCESS)
                                    {
                                        break;
                                    }

                                    results.AddRange(tmpResults);
                                }

                                if (err == (uint)TwitErrCode.TWITERR_SUCCESS)
                                {
                                    //リモート予約結果送信キューに予約結果通知のリクエストを入れる
                                    lock (mRemoteResultMessageQueue)
                                    {
                                        // An exception while building or queuing replies is caught
                                        // here, so the thread lives on and still reaches
                                        // EndReserveProcess below.
                                        try
                                        {
                                            List<RemoteResultMessageData> rDataList;
                                            // The reply messages are built from all candidates
                                            // together with the collected results, matched against
                                            // the requesting user.
                                            ParseSVMessage.ToRemoteReserveResultMessage(mSVCandidateProgram, results, pData.userID, pData.screenName, pData.originalText, out rDataList);

                                            for (int i = 0; i < rDataList.Count; i++)
                                            {
                                                RemoteResultMessageData rData = rDataList[i];
                                                mRemoteResultMessageQueue.Enqueue(rData);
                                            }

                                            // One PulseAll after all replies are queued wakes the
                                            // sender, which then takes them one per pass in queue
                                            // order.
                                            Monitor.PulseAll(mRemoteResultMessageQueue);
                                        }
                                        catch (Exception e)
                                        {
                                            AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".mRemoteResultMessageQueue()で例外発生をchatchしました。  " + e.ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ReserveProgramThread IF4T_SetRemoteReserve()でエラー" + err.ToString("x"));
                                }
                            }
                        }
                        // This is the normal end of a pass for every request type. After it the
                        // busy flag is cleared and HandlerRemoteReserveProcess can stop waiting.
                        mTwitterAPToSV.EndReserveProcess();
                        mResrveBusyeFlag = false;
                        AppLog.OutLog(AppLog.LogLevel.Info, "番組検索＆予約の終了<<<<");
                    }//while
                }
                catch (Exception e)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ReserveProgramThread()で例外発生をchatchしました。  " + e.ToString());
                }
            }//lock(mReserveProgramDataQueue)

            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ReserveProgramThread End");
        }
    }
}
