/*
 * Turns requests from the UI side into work for the rest of TwitterAPControl, either by calling
 * the mTwitterAPToSV bridge directly or by placing an item on one of three shared queues that
 * other threads drain. Reservation requests go to mReserveProgramDataQueue as ReserveProgramData
 * records. Messages go to mCopyDataStructQueue as COPYDATASTRUCT values whose dwData carries a
 * signal code shifted into the upper 16 bits. Stop notifications go to mStopedSearchTweetIDQueue
 * as ids. Every enqueue happens while holding the queue object's monitor and is followed by
 * Monitor.PulseAll so waiting threads wake. Bridge calls whose result is checked treat a uint 0 as
 * success and log any other value in hex.
 */
namespace twitterAPforSV.Control
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using twitterAPforSV;
    using twitterAPforSV.Common;
    using twitterAPforSV.Model;
    using twitterAPforSV.Control;
    using System.Windows;
    using System.Windows.Threading;

	public partial class TwitterAPControl
	{
        /// <summary>
        /// 候補番組の検索要求をキューに追加する
        /// </summary>
        /// <param name="data">パース済み予約データ</param>
        public void GetCandidateProgram(AppData.ReserveMessageParseData data)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".GetCandidateProgram ");

            try
            {
                // The monitor on the queue object is held while the request is built and queued,
                // because Monitor.PulseAll below may only be called by the lock's owner and
                // otherwise throws SynchronizationLockException.
                Monitor.Enter(mReserveProgramDataQueue);
                ReserveProgramData reserveProgramData = new ReserveProgramData();
                // A Search request carries the parsed reservation message in parseData and leaves
                // selectDataIndex at its default.
                reserveProgramData.procType = ReserveProcType.Search;
                reserveProgramData.parseData = data;

                mReserveProgramDataQueue.Enqueue(reserveProgramData);
                // Wakes every thread blocked in Monitor.Wait on this queue object; they can only
                // resume once the lock is released in the finally block.
                Monitor.PulseAll(mReserveProgramDataQueue);
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".GetCandidateProgram()で例外発生をchatchしました。 " + e.Message);
            }
            finally
            {
                // Releases the queue monitor on both the normal and the exception path, so a
                // failure while building the request does not leave other threads locked out of
                // the queue.
                Monitor.Exit(mReserveProgramDataQueue);
            }
        }


        /// <summary>
        /// 予約を実行する
        /// <summary>
        /// <param name="selectIndex">選択したメニューのIndex</param>
        public void SetReserveProgram(int selectIndex)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".SetReserveProgram ");

            try
            {
                Monitor.Enter(mReserveProgramDataQueue);

                ReserveProgramData reserveProgramData = new ReserveProgramData();
                // A Reserve request carries only selectDataIndex, the position of the menu entry
                // the user picked; parseData stays unset.
                reserveProgramData.procType = ReserveProcType.Reserve;
                reserveProgramData.selectDataIndex = selectIndex;

                mReserveProgramDataQueue.Enqueue(reserveProgramData);
                Monitor.PulseAll(mReserveProgramDataQueue);
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    +".SetReserveProgram()で例外発生をchatchしました。 "+ e.Message);
            }
            finally
            {
                Monitor.Exit(mReserveProgramDataQueue);
            }
        }


        /// <summary>
        /// 現在選択しているサポートチューナからチャンネルを変更する
        /// <summary>
        public void ChangeChannel(uint networkID, uint serviceID)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName+ ".ChangeChannel ");

            // The channel is looked up by mCurrentSourceID and serviceID; networkID plays no part
            // in the lookup and is only passed on to the change notification at the end.
            SmartVisionChannel channel = GetSVChannel(mCurrentSourceID, serviceID);
            if (channel == null)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".ChangeChannel GetSVChannel Failed sourceID="+mCurrentSourceID.ToString()+" serviceID="+serviceID.ToString());
                    return;
            }
            ushort sourceId = 0;
            // Maps the channel's own source id onto the id handed to the bridge: 10 gives 1, 11
            // gives 2, 12 gives 3 and 13 gives 6. A channel with sourrceID 11 is therefore
            // switched with sourceId 2. Any other value logs and ends the method without changing
            // the channel.
            switch (channel.sourrceID)
            {
                case 13:
                    sourceId = 6;
                    break;
                case 10:
                    sourceId = 1;
                    break;
                case 11:
                    sourceId = 2;
                    break;
                case 12:
                    sourceId = 3;
                    break;
                default:
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName +
                         ".ChangeChannel Invalid mCurrentSourceID=" + mCurrentSourceID.ToString());
                    return;
            }
            // serviceID is narrowed to ushort, so only its low 16 bits reach the bridge; a nonzero
            // result returns before the UI is notified.
            uint ret = mTwitterAPToSV.ChangeChannel(sourceId, (ushort)serviceID);
            if ( ret != 0 )
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".ChangeChannel TwitterAPToSV.ChangeChannel()でエラー" + ret.ToString("x"));
                return;
            }

            // Dispatcher.Invoke runs the notification synchronously on the WPF UI thread, so this
            // caller blocks until mNotifyChannelChange returns; it is reached only after the
            // bridge reported success.
            Application.Current.Dispatcher.Invoke(() =>
            {
                mNotifyChannelChange(networkID, serviceID, 0);
            });
        }


        /// <summary>
        /// 録画再生位置変更要求
        /// <summary>
        public void SetPlayPosition(DateTime time)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".SetPlayPosition ");

            // Looks up the status of mActiveTuner in mPlayingList; when nothing is found the
            // method returns silently, with no log and no seek.
            SVStatusInfomation statusItem = GetStatusItem(mPlayingList, mActiveTuner);
            if (statusItem != null)
            {
                // 相対再生位置の算出
                uint ret;  // 関数の戻り値
                uint relativeTotalRecTime = 0; // 算出された相対再生位置

                // Turns the absolute time into an offset relative to statusItem.recodingStart,
                // which the seek call below takes instead of a DateTime.
                ret = mTwitterAPToSV.TranslateTimeAbsoluteToRelative(
                    time,
                    statusItem.recodingStart,
                    out relativeTotalRecTime);

                // A failed conversion stops before any seek is attempted.
                if (ret != 0)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                        + ".SetPlayPosition TwitterAPToSV.TranslateTimeAbsoluteToRelative()でエラー" + ret.ToString("x"));
                    return;
                }

                // The seek is described by the recording start, the timeshift start, the new
                // relative offset and the current total recorded time, all taken from the same
                // status item.
                ret = mTwitterAPToSV.SetPlayPosition(
                    statusItem.recodingStart,
                    statusItem.timeshiftStart,
                    relativeTotalRecTime,
                    statusItem.totalRecTime);

                if (ret != 0)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                        + ".SetPlayPosition TwitterAPToSV.SetPlayPosition()でエラー" + ret.ToString("x"));
                }
            }
        }


        /// <summary>
        /// 指定した番組、再生位置にする
        /// <summary>
        public void SetPlayProgramAndPosition(string svdPath, DateTime recStart, DateTime time)
        {
            // Logs the SVD path and both times formatted as HH:mm, so the seconds and dates of
            // recStart and time do not appear in the log.
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName
                + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + string.Format(" SVDパス={0}, 開始時刻={1}, 再生時刻={2}", svdPath, recStart.ToString("HH:mm"), time.ToString("HH:mm")));

            uint ret;  // 関数の戻り値

            // 相対再生位置の算出
            ret = mTwitterAPToSV.TranslateTimeAbsoluteToRelative(
                time,
                recStart,
                out uint relativeTotalRecTime);

            // If the offset cannot be computed, the program is not opened at all.
            if (ret != 0)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + " TwitterAPToSV.TranslateTimeAbsoluteToRelative()でエラー" + ret.ToString("x"));
                return;
            }           
            // recStart is passed for both the recording start and the timeshift start, and 0 for
            // the last argument; SetPlayPosition instead takes these values from the live status
            // item. The offset is relative to recStart.
            ret = mTwitterAPToSV.SetPlayProgramAndPosition(svdPath, recStart, recStart, relativeTotalRecTime, 0);
            if (ret != 0)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + " TwitterAPToSV.SetPlayPosition()でエラー" + ret.ToString("x"));
            }
        }


        /// <summary>
        /// スマートビジョンのウィンドウ状態変更の通知
        /// <summary>
        public void ChangeWindowStatus(System.Windows.Forms.FormWindowState state)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ChangeWindowStatus state=" + state.ToString());

            try
            {
                // The WinForms window state is forwarded unchanged; a nonzero status is logged in
                // hex.
                uint ret = mTwitterAPToSV.NotifyChangeWindowState(state);
                if (ret != 0)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                        + ".ChangeWindowStatus TwitterAPToSV.NotifyChangeWindowState()でエラー" + ret.ToString("x"));
                    return;
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".ChangeWindowStatus()で例外発生をchatchしました。  "+ e.Message);
            }
        }


        /// <summary>
        /// TwitterAPウィンドウアクティブ／非アクティブ設定
        /// <summary>
        public void NotifyTwitterUIActiveWindow(bool active)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName
                + ".NotifyTwitterUIActiveWindow TwittertAPウィンドウアクティブ/非アクティブ設定");

            try
            {
                // The bridge's result is not inspected here; only an exception is logged.
                mTwitterAPToSV.NotifyTwitterUIActiveWindow(active);
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".NotifyTwitterUIActiveWindow()で例外発生をchatchしました。  " + e.Message);
            }
        }


        /// <summary>
        /// スマートビジョンへのフォーカス移動
        /// <summary>
        public void SetFocusToSmartVision(bool redrawSv)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName
                + ".SetFocusToSmartVision SmartVisionへのフォーカス移動");

            try
            {
                // redrawSv is handed through unchanged; as above, only exceptions are logged.
                mTwitterAPToSV.SetFocusToSmartVision(redrawSv);
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".SetFocusToSmartVision()で例外発生をchatchしました。  " + e.Message);
            }
        }


        /// <summary>
        /// twitterAPUI終了
        /// <summary>
        public void TwitterAPUIEnd()
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName
                + ".TwitterAPUIEnd UI終了");

            try
            {
                // The UI is not ended here directly: a message is queued on mCopyDataStructQueue
                // for the thread that drains it.
                ParseSVMessage.COPYDATASTRUCT copyData = new ParseSVMessage.COPYDATASTRUCT();
                // dwData puts TWAP_UI in the upper 16 bits and ORs TWAP_END into the lower 16
                // bits. The message has no payload, so cbData is 0 and lpData is a null pointer.
                copyData.dwData = (ParseSVMessage.TWAP_UI << 16) | ParseSVMessage.TWAP_END;
                copyData.cbData = 0;
                copyData.lpData = (System.IntPtr)0;

                // 受信バッファ追加
                Monitor.Enter(mCopyDataStructQueue);
                // Monitor.Enter sits outside this try, so the finally's Monitor.Exit runs only
                // after the lock was actually taken.
                try
                {
                    mCopyDataStructQueue.Enqueue(copyData);
                    Monitor.PulseAll(mCopyDataStructQueue);
                }
                finally
                {
                    Monitor.Exit(mCopyDataStructQueue);
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".TwitterAPUIEnd " + e.Message);
            }
        }


        /// <summary>
        /// SVにキー送信要求
        /// <summary>
        public void SendKeyToSV(string keys)
        {
            try
            {
                // No entry log is written for key sends; a failure logs e.ToString(), which
                // includes the stack trace, rather than just the message.
                mTwitterAPToSV.SendKey(keys);
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".SendKeyToSV " + e.ToString());
            }
        }

        /// <summary>
        /// ハッシュタグ追加
        /// <summary>
        /// parma hashTag ハッシュ追加をする文字列
        public void AddHushTag(string hashTag)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName
                + ".AddHushTag ハッシュタグ追加");

            try
            {
                ParseSVMessage.COPYDATASTRUCT copyData = new ParseSVMessage.COPYDATASTRUCT();
                // Only the upper 16 bits carry the TWAP_ADD_HUSHTAG signal; the lower bits stay 0
                // because the tag text travels in the payload.
                copyData.dwData = ParseSVMessage.TWAP_ADD_HUSHTAG << 16;
                // StringToBSTR copies the tag into unmanaged memory and returns its pointer; this
                // method does not free it, and the pointer goes into the queue with the message.
                System.IntPtr b = Marshal.StringToBSTR(hashTag);
                // cbData is the UTF-16 byte count without a terminator, two bytes per char, so
                // "#abc" gives 8. A null tag makes this line throw, and the exception is only
                // logged.
                copyData.cbData = (uint)hashTag.Length * 2;
                copyData.lpData = b;

                // 受信バッファ追加
                Monitor.Enter(mCopyDataStructQueue);
                try
                {
                    mCopyDataStructQueue.Enqueue(copyData);
                    Monitor.PulseAll(mCopyDataStructQueue);
                }
                finally
                {
                    Monitor.Exit(mCopyDataStructQueue);
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".AddHushTag()で例外発生をchatchしました。  " + e.Message);
            }
        }


        /// <summary>
        /// つぶやき表示形式の変更
        /// <summary>
        /// param mode つぶやき表示形式
        /// param screenName スクリーンネーム(個人指定かつ自局のみの時nullは指定不可
        public void ChangeTweetViewMode(AppConst.TweetShowMode mode, string screenName)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName
                + ".ChangeTweetViewMode つぶやき表示モード変更=" + mode.ToString());

            try
            {
                // The show mode is stored before the message is built, so the field holds the new
                // mode even if queuing later fails.
                mTweetShowMode = mode;

                ParseSVMessage.COPYDATASTRUCT copyData = new ParseSVMessage.COPYDATASTRUCT();
                // The enum value is cast to uint unchanged; for example, a mode whose value is 2
                // ends up as 2 in the low bits of dwData.
                UInt32 wParam = (UInt32)mode;
                // The mode value is ORed into the low bits of the signal. This only works if the
                // mode values do not overlap the signal bits of TWAP_CHANGE_TWEET_VIEW.
                copyData.dwData = (ParseSVMessage.TWAP_CHANGE_TWEET_VIEW << 16) | wParam;
                copyData.cbData = 0;

                copyData.lpData = (System.IntPtr)0;

                // Without a screen name, the message keeps lpData null and cbData 0, so only the
                // mode in dwData is carried.
                if (screenName != null && screenName != string.Empty)
                {
                    // Encoding.Unicode produces UTF-16 little-endian bytes with no terminator; for
                    // example, "abc" becomes 6 bytes.
                    byte[] screenNameBuffer = System.Text.Encoding.Unicode.GetBytes(screenName);

                    // The bytes are copied into a new HGlobal block, and its address and length
                    // travel in the queued message; nothing here frees the block.
                    copyData.lpData = System.Runtime.InteropServices.Marshal.AllocHGlobal(screenNameBuffer.Length);
                    System.Runtime.InteropServices.Marshal.Copy(screenNameBuffer, 0, copyData.lpData, screenNameBuffer.Length);
                    copyData.cbData = (uint)screenNameBuffer.Length;
                }

                // 受信バッファ追加
                Monitor.Enter(mCopyDataStructQueue);
                try
                {
                    mCopyDataStructQueue.Enqueue(copyData);
                    Monitor.PulseAll(mCopyDataStructQueue);
                }
                finally
                {
                    Monitor.Exit(mCopyDataStructQueue);
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".ChangeTweetViewMode()で例外発生をchatchしました。  " + e.Message);
            }
        }


        /// <summary>
        /// コンフィグデータ更新
        /// </summary>
        public void UpdateConfigData(SettingInfo.ConfigData before, SettingInfo.ConfigData after)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName
                + ".UpdateConfigData コンフィグデータ更新");

            // The revise interval is copied unconditionally before any comparison, so it takes
            // effect even when nothing else in the config changed.
            mReviseTimeInterval = after.reviseTimeInterval;

            // 起床時刻の更新通告判定
            bool wakeUpTimeChanged = false; // twitterAP.dllへ更新通告フラグ
            bool isEnable = false; // isWakeUp変更内容判定用	
            bool isExistAcount = false; // アカウント存在状態の変更

            // isEnable records whether wake times are in use after the change; it is read later to
            // force a notification when account existence toggles.
            isEnable = after.isWakeTimes; // ここは無条件で必要だからここで取る

            // A difference in count or in the use flag is enough to mark the wake times changed,
            // without comparing individual entries.
            if (before.wakeTime.Count != after.wakeTime.Count)
            {
                // 起床時刻数が異なっている
                wakeUpTimeChanged = true;
            }
            else if (before.isWakeTimes != after.isWakeTimes)
            {
                // 使用通知が異なっている
                wakeUpTimeChanged = true;
            }
            else
            {
                // 起床時刻数と使用通知が同じ場合は中身も調べる
                // １つでも違っていれば、更新通告する
                int equalCnt = 0;
                // For each old time, looks for a new time with the same hour and minute and counts
                // at most one match per old time; seconds and dates are ignored. Example: before
                // 7:00 and 12:30, after 7:00 and 12:45 gives equalCnt 1, which is not the count 2,
                // so a change is flagged. Before 7:00 and 7:00 against after 7:00 and 8:00 gives
                // equalCnt 2 and no change.
                foreach (DateTime oldTime in before.wakeTime)
                {
                    foreach (DateTime newTime in after.wakeTime)
                    {
                        if (newTime.Hour.CompareTo(oldTime.Hour) == 0)
                        {
                            if (newTime.Minute.CompareTo(oldTime.Minute) == 0)
                            {
                                equalCnt++;
                                break;
                            }
                        }
                    }
                }

                if (before.wakeTime.Count != equalCnt)
                {
                    // 一致しない時刻があった
                    wakeUpTimeChanged = true;
                }
            }

            // isExistAcount here means the account-existence flag toggled, not that an account
            // exists; after.isExistAcount holds the actual new state.
            if (before.isExistAcount != after.isExistAcount)
            {
                // アカウント存在状態が異なっている
                isExistAcount = true;
            }
            
            // When account existence toggled, both branches end the same way. If wake times are in
            // use, the notification is forced on; otherwise the result of the comparison above is
            // kept. JudgeClimaxDetectStartOrStop is then called with (false, false).
            if (isExistAcount)
            {
                if (after.isExistAcount)
                {
                    if (!wakeUpTimeChanged && !isEnable)
                    {
                        // 起床時刻、使用通知が同じ
                        wakeUpTimeChanged = false;
                    }
                    else if (isEnable)
                    {
                        // 起床時刻、使用通知に変化がある
                        wakeUpTimeChanged = true;
                    }

                    JudgeClimaxDetectStartOrStop(false, false);
                }
                else
                {
                    if (!wakeUpTimeChanged && !isEnable)
                    {
                        // 起床時刻、使用通知が同じ
                        wakeUpTimeChanged = false;
                    }
                    else if (isEnable)
                    {
                        // 起床時刻、使用通知に変化がある
                        wakeUpTimeChanged = true;
                    }

                    JudgeClimaxDetectStartOrStop(false, false);
                }
            }
            else
            {
                // With no toggle and no account, any wake-time difference is discarded and no
                // notification is sent.
                if (!after.isExistAcount)
                {
                    // アカウント存在状態に変更がなく、アカウントが無い場合は
                    // 起床時刻の更新通告をしない
                    wakeUpTimeChanged = false;
                }

                // クライマックス機能利用有無の変更
                if (before.climaxDetectEnable != after.climaxDetectEnable)
                {
                    // A change of the climax detection setting is handled only when account
                    // existence did not toggle; the toggle branches above call
                    // JudgeClimaxDetectStartOrStop themselves.
                    JudgeClimaxDetectStartOrStop(false, true);
                }
            }

            // NotifyWakeupTime takes no arguments; a nonzero status is logged but does not skip
            // the japanOnly check below.
            if (wakeUpTimeChanged)
            {
                // 起床時刻更新通知
                uint ret = mTwitterAPToSV.NotifyWakeupTime();
                if (ret != 0)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                        + ".UpdateConfigData TwitterAPToSV.NotifyWakeupTime()でエラー" + ret.ToString("x"));
                }
            }

            if (before.japanOnly != after.japanOnly)
            {
                // The japanOnly change is reported with the fixed code 2, and the bridge's result
                // is not checked.
                mTwitterAPToSV.SetTwitterSettingNotify(2);
            }

        }


        /// <summary>
        /// ハッシュタグデータ更新
        /// <summary>
        public void UpdateHashTag(List<SettingInfo.HashTag> before, List<SettingInfo.HashTag> after)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".UpdateHashTag ハッシュタグデータ更新");

            bool changeFlag = false;

            try
            {
                // 変更されているか調べる
                IEnumerable<SettingInfo.HashTag> isChenge;
                // Each before entry is matched to after entries by sourceID, networkID,
                // transportStreamID and serviceID. A hit means such an entry now has a different
                // channelTag2ID or presentTag. A before entry with no matching key in after
                // produces no hit, and entries present only in after are never used as keys.
                foreach (var chData in before)
                {
                    isChenge = from afterChDat in after
                               where (afterChDat.sourceID == chData.sourceID
                               && afterChDat.networkID == chData.networkID
                               && afterChDat.transportStreamID == chData.transportStreamID
                               && afterChDat.serviceID == chData.serviceID
                               && ((afterChDat.channelTag2ID != chData.channelTag2ID) || (afterChDat.presentTag != chData.presentTag)))
                               select afterChDat;

                    // Count() runs the deferred query for this entry; the loop stops at the first
                    // change, since one hit is enough for the single notification.
                    if (isChenge.Count() > 0)
                    {
                        // 変更されていた
                        changeFlag = true;
                        break;
                    }
                }

                // No message is queued when nothing changed, so an unchanged or empty before list
                // sends nothing.
                if (changeFlag)
                {
                    ParseSVMessage.COPYDATASTRUCT copyData = new ParseSVMessage.COPYDATASTRUCT();
                    // Both tag updates send the same TWAP_CHANGE_CHANNEL_HUSHTAG signal with no payload, so
                    // the receiver rereads all tags.
                    copyData.dwData = ParseSVMessage.TWAP_CHANGE_CHANNEL_HUSHTAG << 16;
                    copyData.cbData = 0; 

                    copyData.lpData = (System.IntPtr)0;

                    // 受信バッファ追加
                    Monitor.Enter(mCopyDataStructQueue);
                    try
                    {
                        mCopyDataStructQueue.Enqueue(copyData);
                        Monitor.PulseAll(mCopyDataStructQueue);
                    }
                    finally
                    {
                        Monitor.Exit(mCopyDataStructQueue);
                    }
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".UpdateHashTag()で例外発生をchatchしました。  " + e.Message);
            }
        }


        /// <summary>
        /// チャンネルタグ2データ更新
        /// <summary>
        public void UpdateHashTag2(List<SettingInfo.HashTag2> before, List<SettingInfo.HashTag2> after)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".UpdateHashTag2 チャンネルタグ2データ更新");

            bool changeFlag = false;

            try
            {
                // 変更されているか調べる
                IEnumerable<SettingInfo.HashTag2> isChenge;
                // The flag is raised when the query finds any after entry whose hashTag2ID or
                // presentTag differs from chData; an empty before list leaves it false, and
                // nothing is sent.
                foreach (var chData in before)
                {
                    isChenge = from afterChDat in after
                               where (afterChDat.hashTag2ID != chData.hashTag2ID)
                               || (afterChDat.presentTag != chData.presentTag)
                               select afterChDat;

                    if (isChenge.Count() > 0)
                    {
                        // 変更されていた
                        changeFlag = true;
                        break;
                    }
                }

                if (changeFlag)
                {
                    ParseSVMessage.COPYDATASTRUCT copyData = new ParseSVMessage.COPYDATASTRUCT();
                    copyData.dwData = ParseSVMessage.TWAP_CHANGE_CHANNEL_HUSHTAG << 16;
                    copyData.cbData = 0;

                    copyData.lpData = (System.IntPtr)0;

                    // 受信バッファ追加
                    Monitor.Enter(mCopyDataStructQueue);
                    try
                    {
                        mCopyDataStructQueue.Enqueue(copyData);
                        Monitor.PulseAll(mCopyDataStructQueue);
                    }
                    finally
                    {
                        Monitor.Exit(mCopyDataStructQueue);
                    }
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".UpdateHashTag2()で例外発生をchatchしました。  " + e.Message);
            }
        }


        /// <summary>
        /// つぶやき検索要求（時刻指定）
        /// <summary>
        public void SearchRequest(DateTime playTime)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".SearchRequest つぶやき検索要求（時刻）=" + playTime.ToString());

            try
            {
                ParseSVMessage.COPYDATASTRUCT copyData = new ParseSVMessage.COPYDATASTRUCT();
                // Both SearchRequest overloads use the TWAP_SERACH_REQUEST signal; the search
                // details go in a SearchRequestData payload rather than in the low bits of dwData.
                copyData.dwData = ParseSVMessage.TWAP_SERACH_REQUEST << 16;
                copyData.cbData = 0;

                SearchRequestData data = new SearchRequestData();
                // TIME mode carries playTime as the search key, with tweetID fixed at 0.
                data.playingSearchMode = (uint)TwitterAPToSV.PLAYING_SEARCH_MODE.TIME;
                data.playingTime = playTime;
                data.tweetID = 0;  // 時刻指定の場合は0の固定とする

                // The struct is marshalled into a new HGlobal block sized by Marshal.SizeOf; its
                // pointer is queued and not freed here.
                copyData.lpData = Marshal.AllocHGlobal(Marshal.SizeOf(data));
                Marshal.StructureToPtr(data, copyData.lpData, true);

                // 受信バッファ追加
                Monitor.Enter(mCopyDataStructQueue);
                try
                {
                    mCopyDataStructQueue.Enqueue(copyData);
                    Monitor.PulseAll(mCopyDataStructQueue);
                }
                finally
                {
                    Monitor.Exit(mCopyDataStructQueue);
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".SearchRequest つぶやき検索要求（時刻）で例外発生をchatchしました。  " + e.Message);
            }
        }


        /// <summary>
        /// つぶやき検索要求
        /// <summary>
        public void SearchRequest(ulong tweetID, AppConst.SearchVector vector)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName
                + ".SearchRequest つぶやき検索要求（ツイートID）=" + tweetID.ToString() + ((vector == AppConst.SearchVector.Past) ? "(過去)" : "(未来)"));

            try
            {
                ParseSVMessage.COPYDATASTRUCT copyData = new ParseSVMessage.COPYDATASTRUCT();
                copyData.dwData = ParseSVMessage.TWAP_SERACH_REQUEST << 16;
                copyData.cbData = 0;

                SearchRequestData data = new SearchRequestData();
                // The mode is the ID flag ORed with one direction flag: PAST for SearchVector.Past
                // and FUTURE for any other vector value.
                data.playingSearchMode = (uint)(TwitterAPToSV.PLAYING_SEARCH_MODE.ID | ((vector == AppConst.SearchVector.Past)
                     ? TwitterAPToSV.PLAYING_SEARCH_MODE.PAST : TwitterAPToSV.PLAYING_SEARCH_MODE.FUTURE));

                data.playingTime = DateTime.MinValue; // TweetIDが指定されるため設定不要なので、DateTime.MinValueを設定しておく
                data.tweetID = tweetID;

                // Marshalled the same way as the time-based overload, with its own HGlobal block
                // for each request.
                copyData.lpData = Marshal.AllocHGlobal(Marshal.SizeOf(data));
                Marshal.StructureToPtr(data, copyData.lpData, true);

                // 受信バッファ追加
                Monitor.Enter(mCopyDataStructQueue);
                try
                {
                    mCopyDataStructQueue.Enqueue(copyData);
                    Monitor.PulseAll(mCopyDataStructQueue);
                }
                finally
                {
                    Monitor.Exit(mCopyDataStructQueue);
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".SearchRequest つぶやき検索要求（ツイートID）で例外発生をchatchしました。  " + e.Message);
            }
        }


        /// <summary>
        /// つぶやき件数を設定する
        /// <summary>
        public void SetTweetCntToVideo(string svdPath, uint tweetCnt)
        {
            // Straight pass-through to the bridge: there is no log and no exception handling, and
            // the result is not checked.
            mTwitterAPToSV.SetTweetCntToVideo(svdPath, tweetCnt);
        }


        /// <summary>
        /// つぶやきのキーワード(２項演算)検索
        /// <summary>
        public bool SearchKeywordFromRecTweet(
            List<string> searchKeyword, List<string> exclusion,
            NotifySearchKeywordStateCtrl callback,
            SettingInfo.LookType lookType,
            SettingInfo.RecordDateType recType,
            SettingInfo.GenreType genreType)
        {
            List<TwManagerRecTweetSearch.TargetInfo> targetInfoList = null;
            UInt32 getTargetCnt = 0;

            // GetVideoList fills the target count and list through out parameters and also updates
            // mSvdPlayStatusList by reference.
            uint ret = mTwitterAPToSV.GetVideoList(true, lookType, recType, genreType, out getTargetCnt, out targetInfoList, ref mSvdPlayStatusList);
            if (ret == TwitterAPToSV.OK)
            {
                // 検索対象(録画-放送済み)番組の取得成功
                if (targetInfoList.Count > 0)
                {
                    // 視聴した時刻の降順
                    targetInfoList.Sort(
                        delegate (TwManagerRecTweetSearch.TargetInfo tar1, TwManagerRecTweetSearch.TargetInfo tar2)
                        {
                            // Comparing tar2 with tar1 reverses the order, so the latest
                            // mStartTime comes first; starts at 10:00 and 12:00 end up with 12:00
                            // ahead.
                            return tar2.mStartTime.CompareTo(tar1.mStartTime);
                        }
                        );
                }
            }
            else
            {
                getTargetCnt = 0;
                targetInfoList.Clear();
            }

            // With no target programs, the method returns false before the callback is stored or
            // any search starts.
            if (targetInfoList.Count == 0)
            {
                AppLog.OutLog(AppLog.LogLevel.Info, "[シーン検索] 検索対象録画番組が無いので検索せずに終了");
                return false;
            }

            /// 検索状態の通知を受け取るコールバック
            mNotifySearchStateCtrl = callback;
            /// 進捗通知コールバック
            NotifySearchKeywordState notifySearchKeywordState = NotifySearchKeywordStateCallBack;
            // The search reports progress through NotifySearchKeywordStateCallBack, which relays
            // to the callback stored just above. Returning true only means the search was handed
            // to mTwManagerRoot; results arrive through the callback.
            mTwManagerRoot.SearchKeywordFromRecTweet(searchKeyword, exclusion, getTargetCnt, notifySearchKeywordState, targetInfoList);

            return true;
        }

        /// <summary>
        /// Relays progress to whatever callback mNotifySearchStateCtrl holds when the report
        /// arrives, so starting a new search redirects reports to the new caller; while the field
        /// is null, reports are dropped.
        /// </summary>
        protected void NotifySearchKeywordStateCallBack(ulong confCnt, ulong totalCnt, ulong hitTweetCnt, ulong hitEventCnt, bool endFlag)
        {
            if (mNotifySearchStateCtrl != null)
            {
                mNotifySearchStateCtrl(confCnt, totalCnt, hitTweetCnt, hitEventCnt, endFlag);
            }
        }

        /// <summary>
        /// つぶやきのキーワード(２項演算)検索の中止
        /// <summary>
        public void CancelSearchKeywordFromRecTweet()
        {
            // Delegates cancellation to mTwManagerRoot with the flag true; the stored callback is
            // left in place.
            mTwManagerRoot.CancelSearchKeywordFromRecTweet(true);
        }



        
        /// <summary>
        /// つぶやきのキーワード(２項演算)検索
        /// <summary>
        public void SearchKeywordRequest(ulong tweetID, AppConst.SearchVector vector, UInt16 readTweetCnt, bool tweetExpanding, string svdPath)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName
                + ".SearchKeywordRequest 録画済みツイートキーワード検索要求（ツイートID指定））="
                + tweetID.ToString() + ((vector == AppConst.SearchVector.Past) ? "(過去)" : "(未来)")
                + "読込ツイート数 =" + readTweetCnt + (tweetExpanding? "(指定番組のツイート)":"(1番組1ツイート)")
                + (tweetExpanding ? "(SVDファイルパス) =" + svdPath : "") ) ;

            try
            {
                ParseSVMessage.COPYDATASTRUCT copyData = new ParseSVMessage.COPYDATASTRUCT();
                // Uses the TWAP_SEARCH_KEYWORD_REQUEST signal, with the request carried in a
                // SearchKeywordRequestData payload.
                copyData.dwData = ParseSVMessage.TWAP_SEARCH_KEYWORD_REQUEST << 16;
                copyData.cbData = 0;

                SearchKeywordRequestData data = new SearchKeywordRequestData();

                // Direction flags are combined exactly as in the tweet-ID SearchRequest overload.
                data.playingSearchMode = (uint)(TwitterAPToSV.PLAYING_SEARCH_MODE.ID | ((vector == AppConst.SearchVector.Past)
                    ? TwitterAPToSV.PLAYING_SEARCH_MODE.PAST : TwitterAPToSV.PLAYING_SEARCH_MODE.FUTURE));

                data.searchId = tweetID;
                data.readTweetCnt = readTweetCnt;
                // The bool is stored as the UInt16 1 for true and 0 for false.
                data.tweetExpanding = (UInt16)(tweetExpanding ? 1 : 0);
                // svdPath is copied into the payload whether or not tweetExpanding is set; only
                // the log above omits it when tweetExpanding is false.
                data.svdPath = svdPath;

                // Marshalled into a fresh HGlobal block, like the SearchRequest payloads.
                copyData.lpData = Marshal.AllocHGlobal(Marshal.SizeOf(data));
                Marshal.StructureToPtr(data, copyData.lpData, true);

                // 受信バッファ追加
                Monitor.Enter(mCopyDataStructQueue);
                try
                {
                    mCopyDataStructQueue.Enqueue(copyData);
                    Monitor.PulseAll(mCopyDataStructQueue);
                }
                finally
                {
                    Monitor.Exit(mCopyDataStructQueue);
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".SearchKeywordRequest 録画済みツイートキーワード検索要求（ツイートID）で例外発生をcatchしました。  " + e.ToString());
            }
        }



        /// <summary>
        /// twitterAPUIに対し、停止要求したつぶやき検索の停止通知が到着すると、
        /// 本メソッドが呼び出されます。
        /// <summary>
        /// param param 停止したつぶやき検索情報を保持する TwNotifyParam 公開データ構造体
        public void HandlerStopedTweet(TwNotifyParam param)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".HandlerStopedTweet ");

            bool tunerLocked = false;

            try
            {
                // A missing AppSrchDataId marks an error notification: the error code, detail and
                // exception text are logged and nothing is queued.
                if (!param.AppSrchDataId.HasValue)
                {
                    // エラー通知を受けとった。
                    string detail, exception;
                    // Detail and exception text fall back to fixed placeholders when absent, so
                    // the error log line has both parts.
                    if (param.ErrDetail == string.Empty)
                    {
                        detail = " Detailなし";
                    }
                    else
                    {
                        detail = " Detail=" + param.ErrDetail;
                    }
                    if (param.Exception == null)
                    {
                        exception = " Exceptionなし";
                    }
                    else
                    {
                        exception = " Exception=" + param.Exception.Message;
                    }
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".HandlerStopedTweet twitterモジュールでエラーが発生しました。(エラーコード=" + param.ErrCode + detail + exception);
                    return;
                }
                // The search id is cast to uint before it is queued.
                uint stopedID = (uint)param.AppSrchDataId.Value;

                // つぶやき検索停止通知情報を格納しているキュー編集排他制御開始
                Monitor.Enter(mStopedSearchTweetIDQueue);
                // The flag is set right after Monitor.Enter, so the finally block exits the
                // monitor only when the lock was taken, including when the error path returned
                // early without locking.
                tunerLocked = true;
                mStopedSearchTweetIDQueue.Enqueue(stopedID);
                Monitor.PulseAll(mStopedSearchTweetIDQueue);
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".HandlerStopedTweet()で例外発生をchatchしました。  " + e.Message);
            }
            finally
            {
                if (tunerLocked)
                {
                    // つぶやき検索停止通知情報を格納しているキュー編集排他制御完了
                    Monitor.Exit(mStopedSearchTweetIDQueue);
                    tunerLocked = false;
                }
            }

        }


        /// <summary>
        /// リモート予約要求処理
        /// </summary>
        /// <param name="data">パース済みリモート予約データ</param>
        public void HandlerReserveRecodingRemote(AppData.ReserveMessageParseData data)
        {
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName
                + ".HandlerReserveRecodingRemote ");

            try
            {
                Monitor.Enter(mReserveProgramDataQueue);
                ReserveProgramData reserveProgramData = new ReserveProgramData();
                // Remote reservation uses SearchAndReserve with the parsed message, on the same
                // queue and lock as GetCandidateProgram and SetReserveProgram, so all three
                // request kinds share one queue.
                reserveProgramData.procType = ReserveProcType.SearchAndReserve;
                reserveProgramData.parseData = data;

                mReserveProgramDataQueue.Enqueue(reserveProgramData);
                Monitor.PulseAll(mReserveProgramDataQueue);
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName
                    + ".ReserveRecodingRemote()で例外発生をchatchしました。  " + e.Message);
            }
            finally
            {
                Monitor.Exit(mReserveProgramDataQueue);
            }
        }
    }
}
