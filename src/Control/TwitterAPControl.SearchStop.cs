/*
 * Stops and starts the tweet searches tied to playback, recording and scene keyword extraction,
 * and confirms each stop through a handshake. Every stop calls mTwManagerRoot.EndTask for a search
 * ID and then blocks in WaitForStopedSearchTweet. That method takes confirmed IDs from
 * mStopedSearchTweetIDQueue and uses mWaitStopedIdList and mStopedIdList to pass an ID dequeued by
 * one thread to the thread waiting for it. Playback stops run under mSearchListLock. Stopping a
 * search whose status is Recoding is handed to a thread named after the file, tracked in
 * mRecordEndWait, which ends by calling NotifyRecordEnd. A TimeShift view found in mPlayingList
 * has its searches stopped before a recording search starts or stops, and is restarted afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using twitterAPforSV.Common;
using static twitterAPforSV.Common.CommonProc;
using AppLog = twitterAPforSV.Common.AppLog;

namespace twitterAPforSV.Control
{
    //-------------------
    // TwitterAPControl
    //   TwitterAPのコントロールを行う
    //-------------------
    public partial class TwitterAPControl
    {
        //-------------------------------------------
        // メソッド
        //------

        //視聴検索
        // 検索停止処理が必要なときは　StopSearchForPlaying　を呼び出す MainThreadから
        // 検索中(M_Search_Thread)の場合、StopSearchRequest呼び出し後、EndTweetSearch通知受信を待つ

        //----------------------
        // 再生検索用の停止用スレッド
        //---------------------
        void StopSearchForPlayingThreadMain(object obj)
        {
            // Thread body that stops all playback searches and then, depending on strt.type,
            // starts the new playback or tweet-display search. The whole sequence holds
            // mSearchListLock, so no other code locking it can run between the stop and the
            // restart. The same thread re-enters that lock inside StopSearchForPlaying. Any
            // exception, including a failed cast of obj, is logged by the outer catch, which skips
            // the ▲Exit debug log but not the final Info log.
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Warning, GetType().FullName + ".StopSearchForPlayingThreadMain ◆mSearchListLock Try lock");
                lock (mSearchListLock)
                {
                    AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".StopSearchForPlayingThreadMain lock(mSearchListLock) ▼Start");

                    // obj must be a StopSearchStruct, and for both handled types strt.obj is cast
                    // to SVStatusInfomation; any other type value only performs the stop.
                    StopSearchStruct strt = (StopSearchStruct)obj;
                    //キーワード検索検索開始
                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("▼Start▼ 【type={0}】{1}",strt.type, Thread.CurrentThread.Name));

                    //共通停止処理
                    StopSearchForPlaying();

                    switch (strt.type)
                    {
                        case StopSearchType.StartPlay: //再生開始用
                            //停止含めて、再生のスレッドを起動する(ロックオブジェクトで制御）
                            SVStatusInfomation startInfo = (SVStatusInfomation)strt.obj;
                            // false is passed as the second argument here, while the recording
                            // paths pass true when they resume a view.
                            StartSearchForPlaying(startInfo, false);
                            // Only AllChannel mode touches the program-info update timer, which is
                            // stopped and started again after the new search starts.
                            if (startInfo.showMode == AppConst.TweetShowMode.AllChannel)
                            {
                                StopProgramInfoUpdateTimer();
                                StartProgramInfoUpdateTimer();
                            }
                            break;
                        case StopSearchType.ChangeTweet:  //つぶやき表示変更
                            SVStatusInfomation chgInfo = (SVStatusInfomation)strt.obj;
                            // The finally runs RemoveStartPlayList on every exit from this block:
                            // a normal start, the break for a missing account, SceneSearch mode,
                            // and an exception, which is rethrown to the outer catch.
                            try
                            {
                                // つぶやき表示アカウントのスクリーンネーム取得
                                string scrName = GetAccountDataLastLogin().Value.screenName;
                                // The screen name above comes from .Value of a nullable, which
                                // throws InvalidOperationException when there is no last-login
                                // account; the finally still removes chgInfo before the outer
                                // catch logs it.
                                SettingInfo.AccountData? account;
                                // The mode checks read the field mTweetShowMode, not
                                // chgInfo.showMode. In Recommend mode the screen name must resolve
                                // to an account; otherwise break leaves the switch without
                                // starting anything.
                                if (mTweetShowMode.Equals(AppConst.TweetShowMode.Recommend))
                                {
                                    account = CommonProc.GetAccountDataByScreenName(scrName);
                                    if (account is null)
                                    {
                                        break;
                                    }
                                }
                                // シーン検索の場合、起動しない
                                if (!mTweetShowMode.Equals(AppConst.TweetShowMode.SceneSearch))
                                {
                                    // This overload takes the screen name, whereas the StartPlay
                                    // case uses the one without it; in SceneSearch mode nothing is
                                    // started.
                                    StartSearchForPlaying(chgInfo, scrName, false);
                                }
                            }
                            catch
                            {
                                throw;
                            }
                            finally
                            {
                                RemoveStartPlayList(chgInfo);
                            }
                            break;
                    }
                }
                AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".StopSearchForPlayingThreadMain lock(mSearchListLock) ▲Exit");
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error,  "StopSearchForPlayingThreadMain " + e.ToString());
            }
            finally
            {
                // Logged on every exit, including after an exception.
                AppLog.OutLog(AppLog.LogLevel.Info, "▲Exit▲ " + System.Threading.Thread.CurrentThread.Name);
            }
        }

        //--------------------
        // 再生検索(再生)の検索停止処理
        //--------------------
        bool StopSearchForPlaying()
        {
            // Stops every non-recording search listed in mPlayingList and returns true in all
            // cases, including when nothing runs or an error is logged. Nothing happens while
            // mActivePlayStatus is Wait. Recording searches are stopped by
            // StopSearchForRecodingSub, not here. Callers include the stop thread, which already
            // holds mSearchListLock, and the recording paths, which acquire it here.
            AppLog.OutLog(AppLog.LogLevel.Warning, GetType().FullName + ".StopSearchForPlaying ◆mSearchListLock Try lock");
            lock (mSearchListLock)
            {
                AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".StartSearchForPlaying lock(mSearchListLock) ▼Start");

                if (mActivePlayStatus != AppConst.SVStatus.Wait)
                {
                    // UI切り替え時、終了時間補正を解除
                    mReviseTimeFlag = false;

                    TwitterAPControlData twAPData = TwitterAPControlData.GetInstance();

                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".StopSearchForPlaying ▼検索停止開始▼ | mPlayingList.Count=" + mPlayingList.Count().ToString());

                    // Iterates over a copy because entries are removed from mPlayingList inside
                    // the loop; removing from the list being indexed would shift later items and
                    // skip one.
                    List<SVStatusInfomation> playList = new List<SVStatusInfomation>(mPlayingList);

                    try
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, string.Format("停止前 mActivePlayStatus |{0}, mActiveTuner | {1}", mActivePlayStatus, mActiveTuner));
                        // analyzeStatus becomes Wait only when a playListID search is stopped, and
                        // it is written back only after the loop, so an exception midway leaves
                        // mActivePlayStatus unchanged. Example: a single entry with playListID=-1
                        // and saveListID=3 stops search 3 but leaves the status as it was.
                        AppConst.SVStatus analyzeStatus = mActivePlayStatus;
                        int cnt = playList.Count;
                        for (var i = 0; i < cnt; i++)
                        {
                            SVStatusInfomation info = playList[i];
                            AppLog.OutLog(AppLog.LogLevel.Info, string.Format(" check[{0}]: playListID={1}, saveListID={2}, status={3}, tunerID={4}, serviceID={5}, filePath={6}", i, info.playListID, info.saveListID, info.status, info.tunerID, info.serviceID, info.filePath));
                            bool playFlg = false;
                            // Entries with status Recoding are skipped entirely and keep both IDs.
                            if (info.status != AppConst.SVStatus.Recoding)
                            {
                                //検索中の場合
                                if ((info.playListID >= 0))
                                {
                                    // info is held in mEndPlayList only between EndTask and the
                                    // confirmed stop, marking it as being stopped.
                                    mEndPlayList.Add(info);
                                    mTwManagerRoot.EndTask(info.playListID);
                                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format(" 検索ID停止待ち ▽Start(要求ID:{0}, status:{1}, showMode:{2})", info.playListID, info.status, info.showMode));
                                    //   EndTweetSearchイベント待ち
                                    int stopedPlayId = WaitForStopedSearchTweet(info.playListID, false);
                                    // With isWait=false the wait returns the first confirmed ID
                                    // from the queue, which can belong to another search;
                                    // stopedPlayId, not info.playListID, is the ID whose search
                                    // data is removed below.
                                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format(" 検索ID停止待ち △End  (応答ID:{0})", stopedPlayId));
                                    //   検索停止したらつぶやきListから削除(ここでは表示しているつぶやききListの場合のみ削除)
                                    mPlayingList.Remove(info);
                                    AppLog.OutLog(AppLog.LogLevel.Info, "視聴リスト削除");

                                    mEndPlayList.Remove(info);

                                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("mPlayingList.Count |{0}, mEndPlayList.Count | {1}", mPlayingList.Count, mEndPlayList.Count));

                                    playFlg = true;

                                    analyzeStatus = AppConst.SVStatus.Wait;

                                    twAPData.RemoveSearchTweetData(stopedPlayId);

                                    AppLog.OutLog(AppLog.LogLevel.Info, "つぶやき検索情報（再生）リスト削除");
                                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("stopedID |{0}", stopedPlayId));
                                    // -1 marks the entry as having no running playback search,
                                    // matching the >= 0 test above.
                                    info.playListID = -1;

                                }
                                //解析も終了する場合は、解析停止も行う
                                if (info.saveListID >= 0)
                                {
                                    //検索中の場合
                                    mEndPlayList.Add(info);
                                    // Same stop sequence for the save search of a non-recording
                                    // entry; here the entry is removed from mPlayingList only if
                                    // the playback branch has not already removed it.
                                    mTwManagerRoot.EndTask(info.saveListID);
                                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format(" 検索ID停止待ち ▽Start(要求ID:{0})", info.saveListID));
                                    //   EndTweetSearchイベント待ち
                                    int stopedSaveId = WaitForStopedSearchTweet(info.saveListID, false);
                                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format(" 検索ID停止待ち △End  (応答ID:{0})", stopedSaveId));
                                    //   検索停止したらつぶやきListから削除(ここでは表示しているつぶやききListの場合のみ削除)
                                    if (!playFlg)
                                    {
                                        mPlayingList.Remove(info);
                                        AppLog.OutLog(AppLog.LogLevel.Info, "視聴リスト削除");
                                    }
                                    mEndPlayList.Remove(info);

                                    twAPData.RemoveSearchTweetData(stopedSaveId);

                                    // The log compares the confirmed ID with the requested one,
                                    // showing when the queue returned a different search's ID.
                                    AppLog.OutLog(AppLog.LogLevel.Info, "つぶやき検索情報（保存）リスト削除 " + (stopedSaveId == info.saveListID ? "○一致" : "●不一致"));

                                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("stopedID |{0}", stopedSaveId));
                                    info.saveListID = -1;
                                }
                            }
                        }
                        mActivePlayStatus = analyzeStatus;
                    }
                    catch (Exception e)
                    {
                        // Errors are logged and swallowed, and the method still returns true.
                        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".StopSearchForPlaying " + e.ToString());
                    }
                    finally
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".StopSearchForPlaying ▲検索停止終了▲ | mPlayingList.Count=" + mPlayingList.Count().ToString());
                    }
                }
            }

            AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".StartSearchForPlaying lock(mSearchListLock) ▲Exit");

            return true;
        }

        //----------------------------
        // 録画検索開始スレッドを起動　（録画開始イベント起動）
        //---------------------------
        void StartSearchForRecodingStart(SVStatusInfomation startInfo)
        {
            // Runs StartSearchForRecodingMain on a new thread with startInfo as its argument and
            // returns at once; only a failure to create or start the thread is logged here.
            try
            {
                //スレッドスタート
                object param = startInfo;
                System.Threading.Thread th;
                th = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(StartSearchForRecodingMain));
                th.Start(param);
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "StartSearchForRecodingStart " + e.ToString());
            }
        }

        //---------------------------
        // 録画検索開始用スレッドメインルーチン
        //---------------------------
        void StartSearchForRecodingMain(object obj)
        {
            // Thread body that registers a save search for a recording that has begun. obj is read
            // with as, so an argument of another type becomes null and the first member access
            // throws into the catch, which logs it.
            SVStatusInfomation startInfo = obj as SVStatusInfomation;
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Info, "StartSearchForRecodingMain ▼Start▼");

                // 放送局リストの取得
                List<AppData.ChannelData> channelData = new List<AppData.ChannelData>();
                CreateSearchTweetChannelData(startInfo.showMode, startInfo.sourceID ,startInfo.serviceID, out channelData);

                // With no channel data for the source and service, no search is registered and the
                // method returns.
                if (channelData.Count() < 1)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".StartSearchForRecoding ハッシュタグリストに該当する情報が見つかりません。 ソースID：" + startInfo.sourceID.ToString()+ " サービスID:" + startInfo.serviceID.ToString());
                    return;
                }

                TwitterAPControlData twAPData = TwitterAPControlData.GetInstance();

                // 同一tunerIdの視聴情報を取得
                SVStatusInfomation info = GetStatusItem(mPlayingList, mActiveTuner);

                // info above is the playback entry for mActiveTuner, not for startInfo.tunerID. It
                // is looked up before anything changes so it can be stopped and resumed around the
                // registration.
                uint uRet;
                DateTime startTime;
                // 開始時間を取得
                uRet = mTwitterAPToSV.GetStartDateTime(MarshalTool.ToSvdFilePath(startInfo.filePath), out startTime);
                // GetStartDateTime reports success as 0; any other code is logged in hex and the
                // recording is not registered.
                if (uRet != 0)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error,GetType().FullName + ".StartSearchForRecoding TwitterAPToSV.GetStartDateTime()でエラー"
                        + uRet.ToString("x") );

                    return;
                }

                // Both start times come from the recording file, and totalRecTime is reset to 0
                // for the new recording.
                startInfo.recodingStart = startTime;
                startInfo.timeshiftStart = startTime;    // 夜間解析用
                startInfo.totalRecTime = 0;

                // 録画中の情報のため　recodingStart　が必要
                AppData.SearchTweetData searchInfo = new AppData.SearchTweetData();

                // Describes a Save search in Recoding state that starts at the file's start time,
                // covers the collected channels and begins at channel index 0.
                searchInfo.showMode = startInfo.showMode;
                searchInfo.currentChannelNo = 0;
                searchInfo.tunerID = startInfo.tunerID; //マルチチューナーID(video2ts.exe)
                searchInfo.type = AppConst.SearchType.Save;
                searchInfo.status = AppConst.SVStatus.Recoding;
                searchInfo.addHushTagFilePath = "";
                searchInfo.recodingFilePath = startInfo.filePath;
                searchInfo.startTime = startInfo.recodingStart;
                searchInfo.channelData = channelData;
                searchInfo.addHushTag = "";
                // GetRecordTagData fills the list by ref. If it leaves the list null, the foreach
                // below throws and the outer catch ends the method before anything is registered.
                List<string> addHushTagList = null;
                SettingInfo.GetInstance().GetRecordTagData(ref addHushTagList);

                // Joins the tags with single spaces: tags A and B give "A B " and TrimEnd makes it
                // "A B".
                foreach (string str in addHushTagList)
                {
                    searchInfo.addHushTag += str + " ";
                }
                searchInfo.addHushTag = searchInfo.addHushTag.TrimEnd();

                //録画中にコールされた場合は、録画中データ登録時に分析担当を停止し、
                //再開する。
                if (info != null)
                {
                    // A TimeShift view is stopped before the save search is added and restarted
                    // after the recording is listed; other statuses are left alone.
                    if (info.status == AppConst.SVStatus.TimeShift)
                    {
                        StopSearchForPlaying();
                    }
                }

                // AddSearchTweetData returns the search ID kept as saveListID, and StartTask must
                // come after it. StopSearchForRecodingSub later finds this entry in mRecodingList
                // by tuner and stops this ID.
                startInfo.saveListID = twAPData.AddSearchTweetData(searchInfo);

                string logStr = string.Format("◇◇◇録画開始通知 [検索ID={0}, filePath={1}, tunerID={2}]", startInfo.saveListID, startInfo.filePath,startInfo.tunerID);
                AppLog.OutLog(AppLog.LogLevel.Info, logStr);

                mTwManagerRoot.StartTask(startInfo.saveListID);

                //録画中リストに登録
                mRecodingList.Add(startInfo);
                // The same view is resumed with true as the second argument, unlike the StartPlay
                // path, which passes false.
                if (info != null)
                {
                    //視聴中の場合は、チューナが空いたので視聴を再開する
                    if (info.status == AppConst.SVStatus.TimeShift)
                    {
                        //視聴を再開する
                        StartSearchForPlaying(info, true);
                    }
                }

            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "StartSearchForRecodingMain " + e.ToString());
            }
            finally
            {
                AppLog.OutLog(AppLog.LogLevel.Info, "StartSearchForRecodingMain ▲End▲");
            }
        }

        //---------------------
        // 録画検索停止
        //---------------------
        bool StopSearchForRecoding(SVStatusInfomation stopInfo)
        {
            //録画中のデータの場合は、録画終了時間後に停止
            if (stopInfo.status == AppConst.SVStatus.Recoding)
            {
                // 録画終了待ち用スレッド起動中確認
                if (ContainsRecordEndWaitThread(stopInfo.filePath)){
                    // 停止中のため、何もしない
                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName +
                        string.Format("StopSearchForRecoding 録画終了待機用Thread起動中[filePath={0}, tunerID={1}]",stopInfo.filePath, stopInfo.tunerID));
                    // A search whose status is Recoding is not stopped here. A waiting thread
                    // named after the file is started instead and the method returns true at once.
                    // If a live thread for the same filePath already exists, nothing more is
                    // started. A matching record whose thread has ended does not count, so a new
                    // thread is created.
                    return true;
                }

                //まずスレッドを起動し、スレッド内で終了イベントをWaitする。
                RecordEndInfo info = new RecordEndInfo();
                // WaitRecordEndThread runs StopSearchForRecodingSub with isWait=true, so the
                // blocking stop happens on that thread rather than the caller's.
                info.waitThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(WaitRecordEndThread));
                info.tunerID = stopInfo.tunerID;

                SVStatusInfomation startInfo = GetStatusItem(mRecodingList, stopInfo.tunerID);
                // reqId holds the save search ID of the recording listed for this tuner, or -1 if
                // none is listed.
                info.reqId = (startInfo != null) ? startInfo.saveListID : -1;
                // ContainsRecordEndWaitThread matches records on this name, both for the duplicate
                // check and for the thread's own removal when it finishes.
                info.waitThread.Name = stopInfo.filePath; // スレッド名にファイルパス吸着させる

                // 情報セット
                object param = stopInfo;
                // true is returned whether or not AddRecordEndWait gets the list lock within its
                // one-second limit.
                info.waitThread.Start(param);
                // 開始スレッド待機中リストに追加
                AddRecordEndWait(info);
                return true;
            }

            //録画中でない場合は、即停止
            return StopSearchForRecodingSub(stopInfo, false);
        }

        //---------
        // 録画検索停止処理　実体
        //-------
        bool StopSearchForRecodingSub(SVStatusInfomation stopInfo, bool isWait = true)
        {
            // Stops the save search of the recording on stopInfo.tunerID and removes that
            // recording from mRecodingList. Returns false and does nothing when no recording is
            // listed for that tuner or its saveListID is already negative. Otherwise it returns
            // true, even if the final removal finds nothing. isWait passes through to
            // WaitForStopedSearchTweet: the recording-end thread uses the default true, the
            // immediate path false.
            SVStatusInfomation info = null;
            SVStatusInfomation playInfo = null;

            //録画APのインスタンスを記憶用データから検索
            TwitterAPControlData twAPData = TwitterAPControlData.GetInstance();

            info = GetStatusItem(mRecodingList, stopInfo.tunerID);
            if (info == null || info.saveListID < 0)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".StopSearchForRecoding 録画リストに該当する情報が見つかりません。 チューナID：" + stopInfo.tunerID.ToString());
                return false;
            }

            // 視聴中確認　
            playInfo = GetStatusItem(mPlayingList, stopInfo.tunerID);
            // A TimeShift view on the same tuner triggers StopSearchForPlaying, which stops all
            // non-recording entries, not just this tuner's; the view is restarted after the save
            // search ends.
            if (playInfo != null)
            {
                if (playInfo.status == AppConst.SVStatus.TimeShift)
                {
                    //リアルタイム視聴中のときは、視聴は中断する
                    StopSearchForPlaying();
                }
            }

            //   停止要求は行わない
            mTwManagerRoot.EndTask(info.saveListID);

            // Endがかかるのを待つ
            AppLog.OutLog(AppLog.LogLevel.Info, string.Format(" 検索ID停止待ち ▽Start(要求ID:{0}) [Record]", info.saveListID));
            List<Int32> stopIdList;
            // With isWait=true this keeps taking confirmed IDs until stopId is seen or the exit
            // flag is set. stopIdList receives only the first confirmed ID. It stays null if
            // stopId was already recorded as stopped or the first dequeue gave -1.
            int stopedId = WaitForStopedSearchTweet(info.saveListID, out stopIdList, isWait);
            AppLog.OutLog(AppLog.LogLevel.Info, string.Format(" 検索ID停止待ち △End  (応答ID:{0}) [Record]", stopedId));
            //   検索停止したらつぶやきListから削除(ここでは表示しているつぶやききListの場合のみ削除)
            twAPData.RemoveSearchTweetData(stopedId);

            // 過去ID検索要求リストに一時IDで登録してあるが、
            // 完了通知時に、本来のID（DB情報と同じID）に差し替わっているため、
            // 上記で差し替えられたIDも削除する
            // RemoveSearchTweetItemは値がないIDを削除しようとすると例外が出るため、
            // 事前にリストが存在することを確認する
            try
            {
                // When the first dequeued ID differs from stopedId, its search data is removed as
                // well, so the data for both IDs is cleared. Errors here are logged and the stop
                // continues.
                if (stopIdList != null)
                {
                    string logStr = @"◆検索情報から削除したID:";
                    foreach (Int32 tmpId in stopIdList)
                    {
                        if (tmpId != stopedId)
                        {
                            twAPData.RemoveSearchTweetData(tmpId);
                        }
                        logStr += tmpId + ", ";
                    }
                    AppLog.OutLog(AppLog.LogLevel.Info, logStr);
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".StopSearchForRecodingSub " + e.ToString());
            }

            if (playInfo != null)
            {
                if (playInfo.status == AppConst.SVStatus.TimeShift)
                {
                    //視聴を再開する
                    StartSearchForPlaying(playInfo, true);
                }
            }

            // Removes the entry found by tuner at the start. A false result only means the entry
            // was no longer listed, and the method still returns true.
            bool ret = RemoveStatusItem(mRecodingList, info);

            string logStr2 = string.Format("録画リスト削除[{0}/残リスト:{1}]", ret ? "成功" : "失敗", mRecodingList.Count);
            AppLog.OutLog(AppLog.LogLevel.Info, logStr2);

            return true;
        }

        //-----------------------------
        // 録画終了待機リストに終了スレッドを登録
        //-----------------------------
        bool AddRecordEndWait(RecordEndInfo endInfo)
        {
            // 録画終了待ちリストのロック
            bool ret = System.Threading.Monitor.TryEnter(mRecordEndWait, 1000);
            // Adds a waiting-thread record under the mRecordEndWait monitor, waiting at most 1000
            // ms for it; on timeout or error it returns false and the record is not added. The
            // finally releases the monitor only when TryEnter succeeded, since Monitor.Exit
            // without ownership throws SynchronizationLockException.
            try
            {
                if (ret == false)
                {
                    AppLog.OutLog(AppLog.LogLevel.Debug, string.Format("×TryEnter(mRecordEndWait) TimeOver"));
                    return false;
                }

                AppLog.OutLog(AppLog.LogLevel.Debug, string.Format("▼Enter(mRecordEndWait)"));


                mRecordEndWait.Add(endInfo);

            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ContainsRecordEndWaitThread " + e.ToString());
                return false;
            }
            finally
            {
                if (ret)
                {
                    System.Threading.Monitor.Exit(mRecordEndWait);
                }
                AppLog.OutLog(AppLog.LogLevel.Debug, string.Format("▲Exit(mRecordEndWait)"));
            }

            return true;
        }

        //-----------------------------
        // 待機リストに対象の終了スレッドがあるか確認
        //   isDel = true の場合、対象の情報をリストから除去する（呼び出しもとは終了時と開始処理の停止時）
        //-----------------------------
        bool ContainsRecordEndWaitThread(string filePath, bool isDel = false)
        {
            // Finds the first record in mRecordEndWait whose thread name equals filePath and
            // returns true only if that thread is still alive. With isDel=true the matching record
            // is removed, alive or not. The loop exits immediately after the removal, so the
            // shifted list is never indexed again. No match, or any error (which is logged), gives
            // false.
            try
            {
                // 録画終了待ちリストのロック
                System.Threading.Monitor.Enter((mRecordEndWait));
                try
                {
                    AppLog.OutLog(AppLog.LogLevel.Debug, string.Format(">>Enter 録画終了待ちリスト : {0}", mRecordEndWait.Count));

                    for (var i = 0; i < mRecordEndWait.Count; i++)
                    {
                        RecordEndInfo tmpInfo = mRecordEndWait[i];

                        if (tmpInfo.waitThread.Name.Equals(filePath))
                        {
                            //生きていたら、trueで帰る。
                            if (isDel)
                            {
                                //終了スレッド削除要求があったら削除
                                mRecordEndWait.Remove(tmpInfo);
                            }

                            // 生きているかを含めて判断する。
                            if (!tmpInfo.waitThread.IsAlive)
                            {
                                break;
                            }
                            return true;
                        }
                    }


                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    System.Threading.Monitor.Exit(mRecordEndWait);
                    AppLog.OutLog(AppLog.LogLevel.Debug, string.Format(">>Exit  録画終了待ちリスト : {0}", mRecordEndWait.Count));
                }

            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ContainsRecordEndWaitThread " + e.ToString());
            }

            return false;
        }

        //------------------------------
        // 録画終了カウンタ終了用スレッド
        //------------------------------
        void WaitRecordEndThread(object obj)
        {
            // Thread body started by StopSearchForRecoding. Its finally runs whether the stop
            // succeeded, returned false or threw. The finally removes this thread's own record by
            // filePath and then calls NotifyRecordEnd for the tuner.
            SVStatusInfomation stopInfo = obj as SVStatusInfomation;

            try
            {
                AppLog.OutLog(AppLog.LogLevel.Info, string.Format("▽▽▽WaitRecordEndThread 録画終了待機用Thread開始[filePath={0}, tunerID={1}]", stopInfo.filePath, stopInfo.tunerID));
                //録画中の終了処理はここから（録画中は教えてくれない）
                StopSearchForRecodingSub(stopInfo);
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".WaitRecordEndThread " + e.ToString());
            }
            finally
            {
                try
                {
                    // 待機リストから除去
                    ContainsRecordEndWaitThread(stopInfo.filePath, true);

                    mTwitterAPToSV.NotifyRecordEnd(stopInfo.tunerID);
                }
                catch (Exception e)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".WaitRecordEndThread(finally) " + e.ToString());
                }

                AppLog.OutLog(AppLog.LogLevel.Info, string.Format("△△△WaitRecordEndThread 録画終了待機用Thread終了[filePath={0}, tunerID={1}]", stopInfo.filePath, stopInfo.tunerID));
            }
        }

        //-----------------------------
        // 「録画終了」の受信の処理停止
        //----------------------------
        void StopSceneSearchThreadStart()
        {
            // Starts StopSceneSearchThreadMain on a new thread and returns. Start() without an
            // argument passes null as obj, which the thread body does not read. Thread-creation
            // errors are rethrown to the caller.
            try
            {
                // Thread生成
                Thread thrd = new Thread(new ParameterizedThreadStart(StopSceneSearchThreadMain));

                // Thread開始
                thrd.Start();
            }
            catch
            {
                throw;
            }
        }

        //-----------------------------
        // 「録画終了」の受信の処理停止
        // SVに対してシーン情報をアップロードした終了処理
        //-----------------------------
        void StopSceneSearchThreadMain(object obj)
        {
            // Holds the mRecTweetSearchReqInfoList lock for the whole stop, so other code that
            // locks the list cannot change it while it is enumerated and cleared. Errors inside
            // are logged, and the lock statement still releases the monitor.
            try
            {
                lock (mRecTweetSearchReqInfoList)
                {
                    try
                    {
                        StopSearchKeywordFromRecTweet();
                    }
                    catch (Exception e)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".StopSearchKeywordFromRecTweet() " + e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".StopSearchKeywordFromRecTweet() Enter Failed " + e.ToString());
            }
        }

        //-------------------
        // キーワード抽出の停止
        //-------------------
        bool StopSearchKeywordFromRecTweet()
        {
            // Stops each scene-keyword search request in turn, removes the search data for the
            // confirmed ID, marks the request with -1, and then empties the list.
            // StopSceneSearchThreadMain calls it while holding the list's lock. An exception
            // during the loop skips Clear and leaves the requests listed. Returns true when it
            // completes.
            TwitterAPControlData twAPData = TwitterAPControlData.GetInstance();

            Int32 stopedId;
            foreach (RecTweetSearchReqInfo info in mRecTweetSearchReqInfoList)
            {
                mTwManagerRoot.EndTask(info.mReqId);
                AppLog.OutLog(AppLog.LogLevel.Info, string.Format(" 検索ID停止待ち ▽Start(要求ID:{0}) [シーン検索]", info.mReqId));
                // isWait stays false, so the confirmed ID may be another search's; the returned ID
                // is the one whose data is removed.
                stopedId = WaitForStopedSearchTweet(info.mReqId);
                AppLog.OutLog(AppLog.LogLevel.Info, string.Format(" 検索ID停止待ち △End  (応答ID:{0}) [シーン検索]", stopedId));
                twAPData.RemoveSearchTweetData(stopedId);
                info.mReqId = -1;
            }
            mRecTweetSearchReqInfoList.Clear();

            return true;
        }

        //-------------------
        // 検索停止待ちステータスをチェック
        // 処理に失敗した場合は、異常のためfalseを返す。
        //-------------------
        public Boolean ContainsStopedIdDelete(int stopId)
        {
            // Reports whether stopId has already been confirmed for a waiter and, if so, consumes
            // that confirmation by removing it from mStopedIdList and mWaitStopedIdList, so each
            // recorded confirmation yields true only once. The locks are taken in the order
            // mWaitStopedIdList, then mStopedIdList. An exception is logged and the result found
            // so far is returned.
            Boolean isFind = false;
            try
            {
                lock (mWaitStopedIdList)
                {
                    lock (mStopedIdList)
                    {
                        isFind = mStopedIdList.Contains(stopId);
                        if (isFind)
                        {
                            mStopedIdList.Remove(stopId);
                            if (mWaitStopedIdList.Contains(stopId))
                            {
                                mWaitStopedIdList.Remove(stopId);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "ContainsStopedIdDelete " + e.ToString());
            }



            return isFind;
        }

        //------------------
        // 停止の応答
        // TwitterManager　から呼ばれる
        //    戻り値 durationは現時点では未作成
        //
        // 動作：
        //  キューが空き時 ： 応答が来るまでロックしウエイトする
        //  キューにデータ時：戻り値を応答して、解析結果Controlループの続行を指示する
        //-----------------
        private int WaitForStopedSearchTweet(int stopId, bool isWait = false)
        {
            // Overload that discards the list of dequeued IDs.
            List<int> stopIdList;

            int ret = WaitForStopedSearchTweet(stopId, out stopIdList, isWait);

            return ret;
        }

        /// <summary>
        /// Waits for the stop confirmation of stopId. It returns stopId at once if another thread
        /// already recorded it. Otherwise it registers stopId as awaited, dequeues one confirmed ID
        /// (blocking while the queue is empty), and returns stopId if a check finds it recorded.
        /// With isWait=false it otherwise returns the dequeued ID. Example: waiting for 5 with the
        /// queue holding 7, which nobody awaits, returns 7. With the queue holding 5, the dequeue
        /// records 5 because it is awaited, and 5 is returned.
        /// </summary>
        private int WaitForStopedSearchTweet(int stopId, out List<int> stopIdList, bool isWait = false)
        {
            int ret = -1;
            stopIdList = null;
            try
            {
                //待ちIDリストを参照
                //  スキップIDならすぐ戻す
                if (ContainsStopedIdDelete(stopId))
                {
                    return stopId;
                }

                // 待機IDリストのロック
                lock (mWaitStopedIdList)
                {
                    //  それ以外は、待ちIDリストに入れる
                    if (!mWaitStopedIdList.Contains(stopId))
                    {
                        // Registration must precede the dequeue. The inner
                        // WaitForStopedSearchTweet records a dequeued ID in mStopedIdList only
                        // when it is in mWaitStopedIdList, and that record is how this or another
                        // waiting thread later recognises it.
                        mWaitStopedIdList.Add(stopId);
                    }
                }

                //戻りのID:-1の場合 ※本来ありえない
                try
                {
                    ret = WaitForStopedSearchTweet();

                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("WaitForStopedSearchTweet ■要求ID：{0}、停止ID：{1}", stopId, ret));

                    //ヌル以外
                    if (ret != -1)
                    {
                        // Only this first dequeued ID is collected; IDs taken in the retry loop
                        // are not added.
                        if (stopIdList == null)
                        {
                            stopIdList = new List<int>();
                        }
                        stopIdList.Add(ret);
                    }

                    //停止中のスレッドID もしくは スルーIDを探す
                    int loopCount = 0;
                    // Each pass first checks whether stopId has been recorded, by this thread's
                    // dequeue or another's. It then checks the exit flag, which returns the last
                    // dequeued ID.
                    while (true)
                    {
                        //スルーする要求が来ていないか確認
                        if (ContainsStopedIdDelete(stopId))
                        {
                            //スルーする要求があったら戻る。
                            return stopId;
                        }

                        //終了フラグがあれば戻る。(WM_DESTROYが来てるため）
                        if (mThreadExitFlag)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Warning, string.Format("【!】Endイベント受信済みのため、要求IDを待機しない 要求ID：{0}、停止ID：{1}", stopId, ret));
                            //Endイベント完了済みのため、待機しない
                            return ret;
                        }

                        // With isWait, an ID nobody awaits (or -1) makes this thread dequeue
                        // again. An ID another thread awaits is left for that thread to claim, and
                        // this thread polls every 100 ms. Once it is claimed, the ID leaves
                        // mWaitStopedIdList and this thread dequeues again.
                        if (isWait)
                        {
                            //待機IDが含まれていないか
                            if (!mWaitStopedIdList.Contains(ret))
                            {
                                ret = WaitForStopedSearchTweet();

                                AppLog.OutLog(AppLog.LogLevel.Info, string.Format("WaitForStopedSearchTweet Retry ■要求ID：{0}、停止ID：{1}", stopId, ret));
                            }
                            else
                            {
                                Thread.Sleep(100);
                            }
                        }
                        else
                        {
                            //待機しない場合、すぐに戻る
                            break;
                        }
                        loopCount++;
                    }
                }
                finally
                {
                    //戻りの前に、待機中リストから削除
                    lock (mWaitStopedIdList)
                    {
                        // On every exit from the waiting block stopId is removed from the awaited
                        // list, so a later dequeue of it is not recorded for a waiter that has
                        // gone.
                        try
                        {
                            if (mWaitStopedIdList.Contains(stopId))
                            {
                                mWaitStopedIdList.Remove(stopId);
                            }
                        }
                        catch
                        {
                            throw;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and the last value of ret is returned, which is -1 if nothing
                // was dequeued.
                AppLog.OutLog(AppLog.LogLevel.Error, "WaitForStopedSearchTweet " + e.ToString());
            }

            return ret;
        }

        //------------------
        // 停止の応答の本体
        //------------------
        private int WaitForStopedSearchTweet()
        {
            // Takes one confirmed stop ID from mStopedSearchTweetIDQueue in arrival order,
            // blocking in Monitor.Wait while the queue is empty. The wait ends only after the
            // queue is pulsed by whoever enqueues. The loop re-checks the count after each wake-up
            // and also ends when mThreadExitFlag is set.
            int ret = -1;

            // 過去IDキューのロック
            try
            {
                System.Threading.Monitor.Enter(mStopedSearchTweetIDQueue);
                {
                    try
                    {
                        AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".WaitForStopedSearchTweet mStopedSearchTweetIDQueue.Count=" + mStopedSearchTweetIDQueue.Count.ToString());
                        //このメソッド呼び出し時にQueueには入っているとき、最初にQueueに入ったやつを返す
                        if (mStopedSearchTweetIDQueue.Count > 0)
                        {
                            ret = (int)mStopedSearchTweetIDQueue.Dequeue();
                        }
                        else
                        {
                            //キューがこのメソッド呼び出し時に空の場合
                            //キューにデータが入った(返事があった）ら処理再開
                            do
                            {
                                System.Threading.Monitor.Wait(mStopedSearchTweetIDQueue);
                            } while (mStopedSearchTweetIDQueue.Count == 0 && !mThreadExitFlag);
                            // If the loop ended on the exit flag with an empty queue, Dequeue
                            // throws InvalidOperationException, the empty catch swallows it and -1
                            // is returned.
                            ret = (int)mStopedSearchTweetIDQueue.Dequeue();
                        }
                    }
                    catch
                    {

                    }
                    finally
                    {
                        // After the queue is released, a dequeued ID that some thread is waiting
                        // for is added once to mStopedIdList. ContainsStopedIdDelete can then hand
                        // it to that thread.
                        System.Threading.Monitor.Exit(mStopedSearchTweetIDQueue);

                        // 停止IDリストのロック
                        lock(mStopedIdList)
                        {
                            if (mWaitStopedIdList.Contains(ret) && !mStopedIdList.Contains(ret))
                            {
                                mStopedIdList.Add(ret);
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".WaitForStopedSearchTweet " + e.ToString());
            }

            AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".WaitForStopedSearchTweet wakeup");
            return ret;
        }

        //-------------
        //　リスト中のItemのチューナIDを検索して、IDを返す。（存在しない場合は、-1を返す）
        //--------------
        int GetStatusListIndex(List<SVStatusInfomation> list, UInt32 tunerID)
        {
            // Linear search returning the index of the first entry with the given tuner ID, or -1.
            // Unlike GetStatusItem, it takes no lock.
            int ret = -1;
            for (var i = 0; i < list.Count; i++)
            {
                if (list[i].tunerID.Equals(tunerID))
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        //-------------
        //　リスト中のItemのチューナIDを検索して、情報を返す。
        //--------------
        SVStatusInfomation GetStatusItem(List<SVStatusInfomation> list, UInt32 tunerID)
        {
            // Returns the first entry whose tunerID matches while holding the list's own monitor,
            // so only one entry per tuner is ever found even if several exist. Errors are
            // swallowed and give null, the same as no match.
            try
            {
                //　リストのロックを追加。
                lock (list)
                {
                    try
                    {
                        foreach (var info in list)
                        {
                            if (info.tunerID.Equals(tunerID))
                            {
                                return info;
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }
            //検索情報がなければ、ヌルで帰る。
            return null;
        }

        //-------------
        //　録画リスト中のItemを検索して、削除を行う
        //--------------
        bool RemoveStatusItem(List<SVStatusInfomation> list, SVStatusInfomation item)
        {
            // Removes item from the list under the list's monitor and returns true only if it was
            // present; errors are swallowed and give false.
            bool bret = false;
            try
            {
                //　リストのロックを追加。
                lock (list)
                {
                    try
                    {
                        if (list.Contains(item))
                        {
                            list.Remove(item);
                            bret = true;
                        }
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }

            return bret;
        }
    }
}
