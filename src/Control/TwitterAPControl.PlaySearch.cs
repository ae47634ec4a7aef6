/*
 * Starts and checks tweet searches that follow what the viewer is playing. A start request is
 * queued in mStartPlayList, and its clone is kept in mCurrentStartPlay. StartSearchForPlaying then
 * builds a SearchTweetData and registers it with the TwitterAPControlData singleton. It starts the
 * task through mTwManagerRoot, appends the status to mPlayingList and records mActivePlayStatus
 * and mActiveTuner. IsChangedStatusInfo compares a new request with that active state to decide
 * whether a new connection is needed, and UpdateSeachHashTag pushes fresh hash tags into searches
 * already registered. Start and stop work each run on a new thread, and the shared lists are
 * guarded by Monitor locks and mSearchListLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using twitterAPforSV.Model;
using twitterAPforSV.Common;

namespace twitterAPforSV.Control
{
    /// <summary>
    /// Twitter API と SVcustomize の橋渡し
    /// </summary>
    public partial class TwitterAPControl
    {
        /// <summary>
        /// For each playing entry not in Recommend mode, rebuilds channel data from its showMode,
        /// sourceID and serviceID, then copies the tags into both its play-side and save-side
        /// searches. Each search actually found is reported to mTwManagerRoot with
        /// ChangeChannelTag. Returns true if at least one search was updated; any exception is
        /// logged and the result gathered so far is returned.
        /// </summary>
        private Boolean UpdateSeachHashTag(List<SVStatusInfomation> playingList)
        {
            Boolean isRet = false;
            try
            {
                // The monitor on playingList is held for the whole loop, so code that locks the
                // same list object cannot add or remove entries while the loop indexes it by i.
                System.Threading.Monitor.Enter(playingList);
                try
                {                    
                    for (int i = 0; i < playingList.Count; i++)
                    {
                        SVStatusInfomation info = playingList[i];
                        // Recommend entries are skipped, so their registered searches keep their
                        // current tags.
                        if (info.showMode != AppConst.TweetShowMode.Recommend)
                        {
                            TwitterAPControlData twData = TwitterAPControlData.GetInstance();
                            List<AppData.ChannelData> newChData = new List<AppData.ChannelData>();
                            // The same channel list is used for both IDs below, because the play
                            // and save searches of one entry share source and service.
                            this.CreateSearchTweetChannelData(info.showMode, info.sourceID, info.serviceID, out newChData);

                            int Id = info.playListID;
                            Boolean ret = this.ReplacSearchDataHashTag(Id, newChData);
                            if (ret == true)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Info, this.GetType().FullName + ".UpdateSeachHashTag ：検索情報(playListID)を処理しました。" + " ID:" + Id.ToString());
                                mTwManagerRoot.UpdateTask(Id, TwManagerBase.UpdateType.ChangeChannelTag);
                                isRet = true;
                            }

                            // saveListID is -1 when no save-side search was registered (see the
                            // non-sequential TimeShift branch), and ReplacSearchDataHashTag
                            // returns false for -1, so no update is sent.
                            Id = info.saveListID;
                            ret = this.ReplacSearchDataHashTag(Id, newChData);
                            if (ret == true)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Info, this.GetType().FullName + ".UpdateSeachHashTag ：検索情報(saveListID)を処理しました。" + " ID:" + Id.ToString());
                                mTwManagerRoot.UpdateTask(Id, TwManagerBase.UpdateType.ChangeChannelTag);
                                isRet = true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Rethrowing lets the finally release the monitor first; the outer catch then
                    // logs the error, so no exception leaves this method.
                    throw;
                }
                finally
                {
                    System.Threading.Monitor.Exit(playingList);
                }

            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UpdateSeachHashTag " + ex.ToString());
            }
            
            return isRet;
        }

        /// <summary>
        /// Looks up the registered search by Id and, for each of its channel entries, takes the
        /// first entry in newChList with the same networkID and serviceID. It copies that entry's
        /// defaultHashTag and hashTag2 across. Existing channels with no match keep their old tags,
        /// and new entries with no existing counterpart are not added. Returns true whenever the
        /// search exists, even if no tag changed; returns false for -1 or an unknown Id.
        /// </summary>
        private Boolean ReplacSearchDataHashTag(int Id, List<AppData.ChannelData> newChList)
        {
            Boolean isRet = false;
            // -1 marks a list ID that was never assigned, so the lookup is skipped.
            if (Id == -1)
            {
                return isRet;
            }

            TwitterAPControlData twData = TwitterAPControlData.GetInstance();
            AppData.SearchTweetData data = twData.GetSearchTweetData(Id);

            if (data != null)
            {
                foreach (var chData in data.channelData)
                {
                    // Example: an existing channel (networkID 4, serviceID 101) and new entries
                    // (4,101) and (4,102): only the (4,101) entry supplies tags. The query is
                    // deferred, so Count() and First() each walk newChList.
                    var list1 = newChList.Where(newChDat => newChDat.networkID == chData.networkID && newChDat.serviceID == chData.serviceID)
                                         .Select(newChDat => newChDat.defaultHashTag);
                    if (list1.Count() > 0)
                    {
                        chData.defaultHashTag = list1.First();
                    }

                    // hashTag2 is matched with the same key but in a separate query, so each tag
                    // is taken from the first matching entry independently.
                    var list = newChList.Where(newChDat => newChDat.networkID == chData.networkID && newChDat.serviceID == chData.serviceID)
                                        .Select(newChDat => newChDat.hashTag2);

                    if (list.Count() > 0)
                    {
                        chData.hashTag2 = list.First();
                    }
                }

                isRet = true;
            }

            return isRet;
        }

        /// <summary>
        /// 再生情報の変更チェック
        /// </summary>
        /// <param name="startInfo">要求を受けた再生情報</param>
        /// <returns>true:変更あり/false:変更なし</returns>
        /// <remarks>
        /// 再生情報に変更がある場合はTwitter接続情報の変更が必須となる。
        /// </remarks>
        private Boolean IsChangedStatusInfo(SVStatusInfomation startInfo)
        {
            //継続して再生要求(連続しての再生要求指示、Tunerが同じで継続は例があるので、それをチェックする)
            if (startInfo.status != mActivePlayStatus)
            {
                // The checks run in a fixed order (status, tuner, list entry, file path, source,
                // service), and the first difference found returns true. The log line names the
                // reason.
                AppLog.OutLog(AppLog.LogLevel.Info, string.Format("IsChangedStatusInfo = true(変更理由:視聴状態が異なる(status={0},mActivePlayStatus = {1})) ", startInfo.status, mActivePlayStatus));
                return true;
            }

            if (startInfo.tunerID != mActiveTuner)
            {
                AppLog.OutLog(AppLog.LogLevel.Info, string.Format("IsChangedStatusInfo = true(変更理由:チューナが異なる(tunerID={0},mActiveTuner = {1})) ", startInfo.tunerID, mActiveTuner));
                return true;
            }

            //リストの位置を再取得する（リストの途中で検索情報が削除されても有効な検索を取り出すため）
            var index = -1;

            //作業複製作って、そのコピーしたのを使用する
            List<SVStatusInfomation> temp = new List<SVStatusInfomation>(mPlayingList);

            // IndexOf uses the default equality of SVStatusInfomation; when there is no match, the
            // entry for the active tuner is used instead.
            index = temp.IndexOf(startInfo);
            if (index < 0)
            {
                //同一の再生要求情報がリスト内にないならリストからは取得しない
                index = GetStatusListIndex(temp, mActiveTuner);
                // A negative index or one past the snapshot's end means nothing can be compared,
                // which counts as a change.
                if (index < 0 || temp.Count <= index)
                {
                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("IsChangedStatusInfo = true(変更理由:一致する検索情報が無い(mPlayingList.Count={0})) ", temp.Count));
                    return true;
                }
            }

            SVStatusInfomation nowInfo = temp[index];

            // mCurrentStartPlay is the clone of the most recently queued start request. When it
            // differs from the list entry, the comparison is made against that pending request
            // instead of the entry.
            if ((mCurrentStartPlay != null) && !mCurrentStartPlay.IsEqual(nowInfo))
            {
                AppLog.OutLog(AppLog.LogLevel.Info, string.Format("IsChangedStatusInfo NowPlay情報を変更(Now:status={0}→Current:status={1})。", mCurrentStartPlay.status, nowInfo.status));
                nowInfo = mCurrentStartPlay;
            }

            // The file path only matters for Playing; for Live and TimeShift, a different filePath
            // alone does not count as a change.
            if (startInfo.status == AppConst.SVStatus.Playing)
            {
                //記録ファイルの切り替え確認
                if (!startInfo.filePath.Equals(nowInfo.filePath))
                {
                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("IsChangedStatusInfo = true(変更理由:ファイルパスが異なる(filePath={0}, (list).filePath = {1})) ", startInfo.filePath, nowInfo.filePath));
                    return true;
                }
            }

            //視聴サービスの切り替え確認
            if (startInfo.sourceID != nowInfo.sourceID)
            {
                AppLog.OutLog(AppLog.LogLevel.Info, string.Format("IsChangedStatusInfo = true(変更理由:ソースIDが異なる(sourceID={0}, (list).sourceID = {1})) ", startInfo.sourceID, nowInfo.sourceID));
                return true;
            }

            //視聴サービスの切り替え確認
            if (startInfo.serviceID != nowInfo.serviceID)
            {
                AppLog.OutLog(AppLog.LogLevel.Info, string.Format("IsChangedStatusInfo = true(変更理由:サービスIDが異なる(serviceID={0}, (list).serviceID = {1})) ", startInfo.serviceID, nowInfo.serviceID));
                return true;
            }

            // Reaching here means status, tuner, source, service and (for Playing) file all match,
            // so no reconnection is needed; both sides are logged for comparison.
            AppLog.OutLog(AppLog.LogLevel.Info, this.GetType().FullName + ".IsChangedStatusInfo 視聴開始指示の内容は現在に同じです。");
            AppLog.OutLog(AppLog.LogLevel.Info, string.Format("Now     視聴状態   |{0}", nowInfo.status.ToString()));
            AppLog.OutLog(AppLog.LogLevel.Info, string.Format("Now     チューナ   |{0}", nowInfo.tunerID.ToString()));
            AppLog.OutLog(AppLog.LogLevel.Info, string.Format("Now     ソースID   |{0}", nowInfo.sourceID.ToString()));
            AppLog.OutLog(AppLog.LogLevel.Info, string.Format("Now     サービスID |{0}", nowInfo.serviceID.ToString()));
            AppLog.OutLog(AppLog.LogLevel.Info, string.Format("Receive 視聴状態   |{0}", startInfo.status.ToString()));
            AppLog.OutLog(AppLog.LogLevel.Info, string.Format("Receive チューナ   |{0}", startInfo.tunerID.ToString()));
            AppLog.OutLog(AppLog.LogLevel.Info, string.Format("Receive ソースID   |{0}", startInfo.sourceID.ToString()));
            AppLog.OutLog(AppLog.LogLevel.Info, string.Format("Receive サービスID |{0}", startInfo.serviceID.ToString()));

            return false;
        }


        /// <summary>
        /// 再生時ツイッターと繋がる処理を起動する
        /// </summary>
        /// <param name="startInfo">SVからの再生情報</param>
        /// <remarks>
        /// 起動する処理は別スレッドになる
        /// </remarks>
        private void StartSearchForPlayingThreadStart(SVStatusInfomation startInfo)
        {
            // Runs StartSearchForPlayingThreadMain on a new thread, passing startInfo as its
            // argument. Only a failure to create or start the thread reaches the caller.
            try
            {
                System.Threading.Thread threadPlayStart = new System.Threading.Thread(StartSearchForPlayingThreadMain);
                object args = startInfo;

                threadPlayStart.Start(args);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 別スレッドで動作させる再生開始関数
        /// </summary>
        /// <param name="obj">SVからの再生情報</param>
        private void StartSearchForPlayingThreadMain(object obj)
        {
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Info, this.GetType().FullName + ".StartSearchForPlayingThreadMain ▼Start▼");
                
                // The as cast yields null for any other object type. Exceptions from the start
                // work are caught and logged here, because an unhandled exception on a thread
                // would end the process.
                SVStatusInfomation startInfo = obj as SVStatusInfomation;

                // Uses the default isAdd = true, so the request is queued in mStartPlayList before
                // the search starts.
                this.StartSearchForPlaying(startInfo);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".StartSearchForPlayingThreadMain " + ex.ToString());
            }
            finally
            {
                AppLog.OutLog(AppLog.LogLevel.Info, this.GetType().FullName + ".StartSearchForPlayingThreadMain ▲ End ▲");
            }
        }

        /// <summary>
        /// 検索開始処理本体
        /// </summary>
        /// <param name="startInfo">SVからの再生情報</param>
        /// <param name="isAdd">true:リストに追加する、false:リストに追加しない</param>
        /// <returns></returns>
        private Boolean StartSearchForPlaying(SVStatusInfomation startInfo, Boolean isAdd = true)
        {
            // Convenience overload with no recommended-user screen name.
            return this.StartSearchForPlaying(startInfo, string.Empty, isAdd);
        }

        /// <summary>
        /// 検索開始処理本体
        /// </summary>
        /// <param name="startInfo">SVからの再生情報</param>
        /// <param name="screenName">推薦ユーザのスクリーンネーム</param>
        /// <param name="isAdd">true:リストに追加する、false:リストに追加しない</param>
        /// <returns></returns>
        private Boolean StartSearchForPlaying(SVStatusInfomation startInfo, string screenName, Boolean isAdd = true)
        {
            // Returns false for each early exit: a duplicate pending request, a request replaced
            // by a newer one, a failed native call, a Recommend request with an unsupported
            // status, or an unhandled status. Otherwise it returns true.
            Boolean isRet = false;

            // With isAdd true this is a fresh request. It is dropped only if it equals the pending
            // clone and is still in mStartPlayList, meaning the same start is already waiting.
            // That early return leaves the list entry in place for the start that owns it.
            if (isAdd == true)
            {
                //開始要求テーブルに登録
                if (mCurrentStartPlay != null && mCurrentStartPlay.IsEqual(startInfo) && mStartPlayList.Contains(startInfo))
                {
                    AppLog.OutLog(AppLog.LogLevel.Warning, this.GetType().FullName + ".StartSearchForPlaying 既に視聴待ちの為、開始しません。" +
                        "\r\n" + string.Format("    {0} {1}", "Req", startInfo.ToStringPram()) +
                        "\r\n" + string.Format("    {0} {1}", "Cur", mCurrentStartPlay.ToStringPram()));
                    return isRet;
                }
                AddStartPlayList(startInfo);
            }
            else
            {
                // With isAdd false this is a retry of an earlier request. If a newer request has
                // replaced mCurrentStartPlay, the retry is removed from the waiting list and
                // abandoned.
                if (mCurrentStartPlay != null && !mCurrentStartPlay.IsEqual(startInfo))
                {
                    AppLog.OutLog(AppLog.LogLevel.Warning, this.GetType().FullName + ".StartSearchForPlaying 視聴情報が更新された為、開始しません。" +
                        "\r\n" + string.Format("    {0} {1}", "Req", startInfo.ToStringPram()) +
                        "\r\n" + string.Format("    {0} {1}", "Cur", mCurrentStartPlay.ToStringPram()));
                    RemoveStartPlayList(startInfo);
                    return isRet;
                }
            }

            try
            {
                AppLog.OutLog(AppLog.LogLevel.Warning, this.GetType().FullName + ".StartSearchForPlaying ◆mSearchListLock Try lock");
                //ツイッターの情報の取り扱いが非スレッドセーフ
                lock (mSearchListLock)
                {
                    AppLog.OutLog(AppLog.LogLevel.Debug, this.GetType().FullName + ".StartSearchForPlaying lock(mSearchListLock) ▼Start");
 
                    //検索条件を指定
                    TwitterAPControlData twData = TwitterAPControlData.GetInstance();
                    AppData.SearchTweetData searchData = new AppData.SearchTweetData();

                    //通知処理はUIスレッドで実行する
                    if (mNotifySVStatus != null)
                    {
                        System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
                        // Dispatcher.Invoke is synchronous, so this thread waits, still holding
                        // mSearchListLock, until the UI thread has run the status callback.
                        dispatcher.Invoke(new Action(() =>
                        {
                            mNotifySVStatus(startInfo.status);
                        }));
                    }

                    // Sets the start time for each status: Live starts now, TimeShift starts at
                    // the head of the recorded stream, and every other status uses the recording
                    // start read from the file.
                    if (startInfo.status == AppConst.SVStatus.Live)
                    {
                        startInfo.sourceStart = DateTime.Now;
                    }
                    else if (startInfo.status == AppConst.SVStatus.TimeShift)
                    {
                        //時間ずらしは開始指示の時刻ではなく、bonDriverの記録済みTSの先頭時刻を指定する
                        DateTime tsStart = startInfo.sourceStart;
                        DateTime beforeTopTime = DateTime.MinValue;
                        // GetTsTopTime returns 0 on success, and any other code aborts with false.
                        // The head time found is then used as both timeshiftStart and
                        // recodingStart.
                        UInt32 ret = mTwitterAPToSV.GetTsTopTime(tsStart, out beforeTopTime);
                        if (ret != 0x0)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".StartSearchForPlaying TwitterAPToSV.GetTsTopTime()でエラー" + ret.ToString("x"));
                            return isRet;
                        }

                        // MinValue is kept unchanged as the revise time; otherwise 10 minutes are
                        // added, e.g. a head time of 20:00 gives 20:10.
                        if(beforeTopTime == DateTime.MinValue)
                        {
                            mTimeShiftTopReviseTime = beforeTopTime;
                            AppLog.OutLog(AppLog.LogLevel.Warning, this.GetType().FullName + ".StartSearchForPlaying TwitterAPToSV.GetTsTopTime()で取得したTS先頭時刻は最小値です");
                        }
                        else
                        {
                            mTimeShiftTopReviseTime = beforeTopTime.AddMinutes(10);
                        }

                        startInfo.timeshiftStart = beforeTopTime;
                        startInfo.recodingStart = beforeTopTime;
                        startInfo.totalRecTime = 0;
                    }
                    else
                    {
                        DateTime recStart = DateTime.Now;
                        // The file path is converted with MarshalTool.ToSvdFilePath before the
                        // native call; a nonzero result aborts without registering anything.
                        UInt32 ret = mTwitterAPToSV.GetStartDateTime(MarshalTool.ToSvdFilePath(startInfo.filePath), out recStart);
                        if (ret != 0x0)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".StartSearchForPlaying TwitterAPToSV.GetStartDateTime()でエラー" + ret.ToString("x"));
                            return isRet;
                        }
                        startInfo.timeshiftStart = recStart;
                        startInfo.recodingStart = recStart;
                        startInfo.totalRecTime = 0;
                    }

                    searchData.showMode = startInfo.showMode;
                    searchData.currentChannelNo = 0;
                    searchData.tunerID = startInfo.tunerID;
                    searchData.type = AppConst.SearchType.Play;
                    
                    // Live only: the latest tag is read from the stored tag history under
                    // SettingInfoMutex (released by using) and becomes the common AddHashTag.
                    // Other statuses reuse whatever AddHashTag is already set.
                    if (startInfo.status == AppConst.SVStatus.Live)
                    {
                        //libSVヒストリの最新のタグを取得する(SVの起動中に表示したタグをリアルタイム表示に使う)
                        //SVは再生状態が変わっても同じヒストリを使い続けるので、Liveへ変化(再生開始)の場合のみ取得する
                        string defHashTag = string.Empty;
                        List<SettingInfo.TagHistory> libSVTagHistory = null;
                        using (SettingInfoMutex mutex = new SettingInfoMutex())
                        {
                            SettingInfo.GetInstance().GetTagHistoryData(ref defHashTag, ref libSVTagHistory);
                        }

                        //ツイッターのマスター側にlibSVの最新のタグを設定
                        twData.GetCommonData().AddHashTag = defHashTag;
                    }

                    searchData.addHushTag = twData.GetCommonData().AddHashTag;

                    // For Sequential mode on TimeShift or Playing, the search starts at the
                    // current play position. The player's relative time is converted to an
                    // absolute time.
                    if (startInfo.showMode == AppConst.TweetShowMode.Sequential
                        && (startInfo.status == AppConst.SVStatus.TimeShift || startInfo.status == AppConst.SVStatus.Playing))
                    {
                        TwitterAPToSV.TwitPlayPosition position;
                        UInt32 ret = mTwitterAPToSV.GetPlayPosition(out position);

                        //検索を開始するポジションを設定
                        if (ret != 0x0)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".StartSearchForPlaying TwitterAPToSV.GetPlayPosition()でエラー" + ret.ToString("x"));
                            return isRet;
                        }

                        DateTime convertTime;

                        // The base is chosen from mActivePlayStatus, the status before this
                        // request. recodingStart and timeshiftStart were both given the same value
                        // above, so either base gives the same result here.
                        if (mActivePlayStatus == AppConst.SVStatus.Playing)
                        {
                            ret = mTwitterAPToSV.TranslateTimeRelativeToAbsolute(position.dwRelativeTime, startInfo.recodingStart, out convertTime);
                        }
                        else
                        {
                            ret = mTwitterAPToSV.TranslateTimeRelativeToAbsolute(position.dwRelativeTime, startInfo.timeshiftStart, out convertTime);
                        }

                        if (ret != 0x0)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".StartSearchForPlaying TwitterAPToSV.TranslateTimeRelativeToAbsolute()でエラー" + ret.ToString("x"));
                            return isRet;
                        }

                        // A play-time search mode with tweet ID 0 is used here. Every other case
                        // uses mode 0 and MinValue, and the PlaySearchMode helpers logged below
                        // read these fields.
                        searchData.playingSearchMode = 0x10000;
                        searchData.playingSearchTime = convertTime;
                        searchData.playingSearchTweetID = 0;
                    }
                    else
                    {
                        searchData.playingSearchMode = 0;
                        searchData.playingSearchTime = DateTime.MinValue;
                        searchData.playingSearchTweetID = 0;
                    }

                    // Fills searchData.channelData through the out parameter. A non-negative
                    // return becomes currentChannelNo, e.g. 2 gives channel 2, and a negative
                    // return leaves 0.
                    Int32 ret2 = this.CreateSearchTweetChannelData(searchData.showMode, startInfo.sourceID, startInfo.serviceID, out searchData.channelData);
                    if (ret2 >= 0)
                    {
                        searchData.currentChannelNo = (uint)ret2;
                    }

                    // Recommend searches carry the screen name and accept only Live, TimeShift or
                    // Playing. They skip the switch, so status, file paths and start time keep
                    // their defaults.
                    if (startInfo.showMode == AppConst.TweetShowMode.Recommend)
                    {
                        searchData.screenName = screenName;

                        if (startInfo.status != AppConst.SVStatus.Live
                            && startInfo.status != AppConst.SVStatus.TimeShift
                            && startInfo.status != AppConst.SVStatus.Playing)
                        {
                            return isRet;
                        }
                    }
                    else
                    {
                        switch (startInfo.status)
                        {
                            // Live uses no files, and its start time is the sourceStart set to now
                            // above.
                            case AppConst.SVStatus.Live:
                                mReviseTimeFlag = false;
                                searchData.status = AppConst.SVStatus.Live;
                                searchData.addHushTagFilePath = "";
                                searchData.recodingFilePath = "";
                                searchData.startTime = startInfo.sourceStart;
                                break;
                            case AppConst.SVStatus.TimeShift:
                                // Sequential TimeShift registers two searches, a Save-type one for
                                // the recording and the Play-type one. The second copies the
                                // play-position fields, so both start from the same point.
                                if(searchData.showMode == AppConst.TweetShowMode.Sequential)
                                {
                                    // A non-sequential TimeShift skips this block, sets saveListID
                                    // to -1 and leaves searchData with default status, file paths
                                    // and start time.
                                    mReviseTimeFlag = true;
                                    searchData.status = AppConst.SVStatus.TimeShift;
                                    searchData.addHushTagFilePath = startInfo.filePath;
                                    searchData.recodingFilePath = startInfo.filePath;
                                    searchData.startTime = startInfo.timeshiftStart;

                                    //同一のチューナIDで録画をしているので、現在録画中のファイルを特定し、接続しているPC向けに接続を開始する
                                    //録画検索情報
                                    AppData.SearchTweetData searchDataRec = new AppData.SearchTweetData();
                                    searchDataRec.showMode = searchData.showMode;
                                    searchDataRec.currentChannelNo = 0;
                                    searchDataRec.tunerID = startInfo.tunerID;
                                    searchDataRec.type = AppConst.SearchType.Save;
                                    searchDataRec.status = AppConst.SVStatus.TimeShift;
                                    searchDataRec.addHushTag = twData.GetCommonData().AddHashTag;
                                    searchDataRec.addHushTagFilePath = startInfo.filePath;
                                    searchDataRec.recodingFilePath = startInfo.filePath;
                                    searchDataRec.startTime = startInfo.timeshiftStart;
                                    searchDataRec.playingSearchMode = searchData.playingSearchMode;
                                    searchDataRec.playingSearchTime = searchData.playingSearchTime;
                                    searchDataRec.playingSearchTweetID = searchData.playingSearchTweetID;

                                    try
                                    {
                                        // Locked so the recording list is read consistently. An
                                        // error here is logged, and registration goes on using
                                        // startInfo's own file path and timeshiftStart.
                                        System.Threading.Monitor.Enter(mRecodingList);
                                        try
                                        {
                                            int recIndex = GetStatusListIndex(mRecodingList, startInfo.tunerID);

                                            // -1 means no recording on this tuner. When one
                                            // exists, both searches take that recording's file and
                                            // start time.
                                            if(recIndex != -1)
                                            {
                                                searchData.recodingFilePath = mRecodingList[recIndex].filePath;
                                                searchData.startTime = mRecodingList[recIndex].recodingStart;

                                                searchDataRec.recodingFilePath = mRecodingList[recIndex].filePath;
                                                searchDataRec.startTime = mRecodingList[recIndex].recodingStart;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            throw;
                                        }
                                        finally
                                        {
                                            System.Threading.Monitor.Exit(mRecodingList);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        AppLog.OutLog(AppLog.LogLevel.Error, "StartSearchForPlaying() [mRecodingList] " + ex.ToString());
                                    }

                                    // The save search gets its own channel list built from the
                                    // same source and service.
                                    ret2 = this.CreateSearchTweetChannelData(searchDataRec.showMode, startInfo.sourceID, startInfo.serviceID, out searchDataRec.channelData);
                                    if (ret2 >= 0)
                                    {
                                        searchDataRec.currentChannelNo = (uint)ret2;
                                    }

                                    //ツイートドライバーに録画検索を登録する
                                    startInfo.saveListID = twData.AddSearchTweetData(searchDataRec);

                                    //検索情報をログに出力
                                    AppLog.OutLog(AppLog.LogLevel.Info, "保存検索データ");
                                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("saveListID         |{0}", startInfo.saveListID));
                                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("type               |{0}", searchDataRec.type));
                                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("cahnnel data count |{0}", searchDataRec.channelData.Count));

                                    AppLog.OutLog(AppLog.LogLevel.Debug, "保存側つぶやき検索情報");
                                    AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 再生時刻検索モード   :" + (searchDataRec.PlaySearchModePlayTime()    ? "ON" : "OFF"));
                                    AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイートID検索モード  :" + (searchDataRec.PlaySearchModeTweetID()    ? "ON" : "OFF"));
                                    AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイート検索方向(過去):" + (searchDataRec.PlaySearchTweetIDPast()   ? "ON" : "OFF"));
                                    AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイート検索方向(未来):" + (searchDataRec.PlaySearchTweetIDFuture() ? "ON" : "OFF"));
                                    AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 再生中時刻" + searchDataRec.playingSearchTime.ToString());
                                    AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイートID" + searchDataRec.playingSearchTweetID.ToString());

                                    //指定したタスクは更新せずに開始要求のみ実行
                                    mTwManagerRoot.StartTask(startInfo.saveListID);
                                }
                                else
                                {
                                    mReviseTimeFlag = false;
                                    startInfo.saveListID = -1;
                                }

                                break;
                            case AppConst.SVStatus.Playing:
                                // Playing reads from the recorded file and starts at its recording
                                // start; the common AddHashTag is copied again here.
                                mReviseTimeFlag = true;
                                searchData.status = AppConst.SVStatus.Playing;
                                searchData.addHushTag = twData.GetCommonData().AddHashTag;
                                searchData.addHushTagFilePath = "";
                                searchData.recodingFilePath = startInfo.filePath;
                                searchData.startTime = startInfo.recodingStart;
                                break;
                            default:
                                // Any other status registers nothing; the finally still removes
                                // the request from the waiting list.
                                return isRet;
                        }
                    }

                    //ツイートドライバーに再生を登録する
                    startInfo.playListID = twData.AddSearchTweetData(searchData);

                    //検索情報をログに出力
                    AppLog.OutLog(AppLog.LogLevel.Info, "再生検索データ");
                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("playListID         |{0}", startInfo.playListID));
                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("type               |{0}", searchData.type));
                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("cahnnel data count |{0}", searchData.channelData.Count));

                    AppLog.OutLog(AppLog.LogLevel.Debug, "再生側つぶやき検索情報");
                    AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 再生時刻検索モード   :" + (searchData.PlaySearchModePlayTime()    ? "ON" : "OFF"));
                    AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイートID検索モード  :" + (searchData.PlaySearchModeTweetID()    ? "ON" : "OFF"));
                    AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイート検索方向(過去):" + (searchData.PlaySearchTweetIDPast()   ? "ON" : "OFF"));
                    AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイート検索方向(未来):" + (searchData.PlaySearchTweetIDFuture() ? "ON" : "OFF"));
                    AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 再生中時刻" + searchData.playingSearchTime.ToString());
                    AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき検索要求 ツイートID" + searchData.playingSearchTweetID.ToString());

                    //指定したタスクは更新せずに開始要求のみ実行
                    mTwManagerRoot.StartTask(startInfo.playListID);

                    //再生リストに追加
                    mPlayingList.Add(startInfo);
                    AppLog.OutLog(AppLog.LogLevel.Info, "視聴リスト追加");
                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("mPlayingList.Count |{0}", mPlayingList.Count.ToString()));


                    // These are set last; IsChangedStatusInfo compares against them, and the next
                    // sequential start uses the status as its time base.
                    this.mActivePlayStatus = startInfo.status;
                    mActiveTuner = startInfo.tunerID;
                }
                AppLog.OutLog(AppLog.LogLevel.Debug, this.GetType().FullName + ".StartSearchForPlaying lock(mSearchListLock) ▲Exit");
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "StartSearchForPlaying() " + ex.ToString());
            }
            finally
            {
                // Runs for every path that reached the try, including the early returns inside the
                // lock, so a request never stays waiting after this call.
                RemoveStartPlayList(startInfo);
            }

            // Reached after the lock block completes or after an exception in it is logged; both
            // cases return true.
            return isRet = true;
        }

        /// <summary>
        /// Under the monitor on mStartPlayList, a request not already present is added. A clone of
        /// it becomes mCurrentStartPlay, taken before StartSearchForPlaying writes start times and
        /// list IDs into startInfo. Returns true only when the request was added; an already
        /// present request leaves mCurrentStartPlay unchanged.
        /// </summary>
        private Boolean AddStartPlayList(SVStatusInfomation startInfo)
        {
            Boolean ret = false;
            try
            {
                System.Threading.Monitor.Enter(mStartPlayList);
                try
                {
                    String log = "×追加済";
                    // Contains uses the default equality of SVStatusInfomation, the same test
                    // StartSearchForPlaying uses for its duplicate check.
                    if (!mStartPlayList.Contains(startInfo))
                    {
                        log = "●視聴開始待ちリストに追加";
                        mCurrentStartPlay = (SVStatusInfomation)startInfo.Clone();
                        mStartPlayList.Add(startInfo);
                        ret = true;
                    }
                    AppLog.OutLog(AppLog.LogLevel.Info, "AddStartPlayList " + log);
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    System.Threading.Monitor.Exit(mStartPlayList);
                }

            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "AddStartPlayList " + ex.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Removes the request under the same monitor. A request not in the list is a no-op, and
        /// errors are logged, not thrown.
        /// </summary>
        private void RemoveStartPlayList(SVStatusInfomation startInfo)
        {
            try
            {
                System.Threading.Monitor.Enter(mStartPlayList);
                try
                {
                    mStartPlayList.Remove(startInfo);
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    System.Threading.Monitor.Exit(mStartPlayList);
                }

            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "RemoveStartPlayList " + ex.ToString());
            }
        }

        #region 検索情報の停止操作
        /// <summary>
        /// つぶやき表示停止操作を別スレッドで動作させる
        /// </summary>
        private void StopSearchForPlayingThreadStart(StopSearchType type, object obj = null)
        {
            try
            {
                // The stop type and its optional argument are packed into one StopSearchStruct,
                // because the thread start accepts a single object.
                StopSearchStruct info;
                info.type = type;
                info.obj = obj;

                System.Threading.Thread threadSearchStop = new System.Threading.Thread(StopSearchForPlayingThreadMain);
                // mStopIndex is incremented on each call, so every stop thread gets a distinct
                // name in logs and debuggers.
                threadSearchStop.Name = string.Format("StopSearchForPlaying Index[{0}]", mStopIndex++);
                threadSearchStop.Start(info);
            }
            catch (Exception ex)
            {
                // Unlike the start version, a failure to create the thread is logged here and not
                // passed back to the caller.
                AppLog.OutLog(AppLog.LogLevel.Error, "StopSearchForPlayingThreadStart " + ex.ToString());
            }
        }
        #endregion
    }
}
