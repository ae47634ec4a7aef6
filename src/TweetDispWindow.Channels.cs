/*
 * Rebuilds the all-channel list from tweet search results and ranks its rows by combined climax
 * tweet counts, and copies program info into each channel row. It fills the recommend list without
 * duplicate tweets and takes a recommend entry through a progress dialog and a candidate list to a
 * reservation. It also handles timeline seeks, tab state per playback status, list selection, the
 * settings dialog, window loading and hash tag display. The methods share window fields such as
 * mCurrentChannelData, mProgramInfo, mCurrentShowMode and the hash tag fields. UpdateChannelInfo
 * and ChangeActivateAllChannel read mCurrentChannelData, which UpdateAllChannelTweet or
 * ChangeCurrentChannel sets. Most methods log exceptions through AppLog instead of letting them
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.UIControl;

namespace twitterAPforSV
{
    /// <summary>
    /// TweetDispWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TweetDispWindow : Window
    {
        /// <summary>
        /// タイムラインのコールバック関数
        /// </summary>
        /// <param name="tweetTime">ツイートの時間</param>
        public void DecideTimelineTweetCallback(DateTime tweetTime)
        {
            // Everything, including the settings read and the calls into TwitterAPControl, sits
            // inside this try. A failure is logged at Fatal level and does not reach the caller.
            try
            {
                // A tapped timeline tweet seeks only in the Playing or TimeShift status. In every
                // other status the tap does nothing.
                if (mSvStatus.Equals(AppConst.SVStatus.Playing)
                    || mSvStatus.Equals(AppConst.SVStatus.TimeShift))
                {
                    // Moves the playback position to the time of the tapped tweet.
                    TwitterAPControl.GetInstance().SetPlayPosition(tweetTime);
                    // A fresh ConfigData is filled by ref on every call, so a change to the focus
                    // setting applies from the next tap.
                    var config = new SettingInfo.ConfigData();
                    SettingInfo.GetInstance().GetConfigData(ref config);
                    // Focus is moved only when moveSVFocusOnSceneJump is MoveFocus, and only after
                    // the seek has been requested.
                    if (config.moveSVFocusOnSceneJump == SettingInfo.MoveSvFocusType.MoveFocus)
                    {
                        TwitterAPControl.GetInstance().SetFocusToSmartVision(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // The log entry carries the full type name and the exception text.
                AppLog.OutLog(AppLog.LogLevel.Fatal, GetType().FullName + ".DecideTimelineTweetCallback " + ex);
            }
        }

        /// <summary>
        /// 再生中EmptyViewリストビュー追加用メソッド
        /// </summary>
        /// <param name="lastAdd">末尾への追加フラグ</param>
        public void SetTimelineEmptyData(bool lastAdd)
        {
            // The control is built with the TweetPlay type and the timeline context menu, the same
            // menu the normal timeline items use.
            TweetControl tweet = new TweetControl(TweetControl.TweetControlType.TweetPlay, true, mContextMenuTimeline);
            // Setting the height to the list's current ActualHeight lets this single item fill the
            // visible area of lbTimeline.
            tweet.Height = lbTimeline.ActualHeight;
            // When lastAdd is false the list is cleared first, so this item becomes the only
            // entry. When it is true, the item is appended after the existing tweets.
            if (!lastAdd)
            {
                lbTimeline.Items.Clear();
            }
            lbTimeline.Items.Add(tweet);
        }

        /// <summary>
        /// 盛り上がり順位表示用メソッド
        /// </summary>
        /// <param name="climaxChannels">盛り上がり順位リスト</param>
        private void DispClimaxOrder(List<ChannelTweetControl> climaxChannels)
        {
            try
            {
                // Ranks are dense: tied channels share a rank and the next lower count gets the
                // next number. For combined counts 10, 7, 7, 3 the ranks are 1, 2, 2, 3. order
                // starts at 0 and is increased before it is assigned, so the top channel gets 1.
                int order = 0;
                // Starting at uint.MaxValue makes the first channel fall into the "smaller than
                // previous" branch in the normal case, which assigns it rank 1.
                uint prevClimaxTweetCnt = uint.MaxValue;

                for (int i = 0; i < climaxChannels.Count; i++)
                {
                    // A channel's climax count is the sum of both of its climax counters.
                    // DispClimaxOrder and the insertion sort in UpdateAllChannelTweet use the same
                    // sum.
                    uint curClimaxTweetCnt = climaxChannels[i].ChannelData.tweetCountForClimax + climaxChannels[i].ChannelData.tweetCountForClimax2;
                    if (prevClimaxTweetCnt == curClimaxTweetCnt) //ひとつ前と盛り上がりツイート回数が同じ
                    {
                        // The count equals the previous channel's count, so this channel shares
                        // its rank, and prevClimaxTweetCnt stays unchanged.
                        climaxChannels[i].SetOrder(order);
                    }
                    else if (prevClimaxTweetCnt > curClimaxTweetCnt) //ひとつ前より盛り上がりツイート回数が小さい
                    {
                        // The rank rises by exactly one, however many ties came before. This is
                        // what gives dense ranking instead of 1, 2, 2, 4.
                        order++;
                        climaxChannels[i].SetOrder(order);
                        prevClimaxTweetCnt = curClimaxTweetCnt;
                    }
                    else
                    {
                        // The list has to arrive sorted by descending combined count. A count
                        // larger than the one before it gets no rank and is only reported as a
                        // warning.
                        AppLog.OutLog(AppLog.LogLevel.Warning, GetType().FullName + ".DispClimaxOrder 盛り上がり順位リストの並び順がおかしい！");
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception in the middle of the loop leaves the earlier rows ranked and the
                // later ones unchanged.
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".DispClimaxOrder " + ex);
            }
        }

        /// <summary>
        /// 「全番組」表示のつぶやき更新メソッド
        /// </summary>
        /// <param name="srchTweetData">つぶやき検索用情報</param>
        private void UpdateAllChannelTweet(AppData.SearchTweetData srchTweetData)
        {
            // Called when new search results arrive for the all-channel view. It rebuilds
            // lbChannel, ranks the rows, updates the guide image, restores the selection and
            // program info, and then sorts the display.
            AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".UpdateAllChannelTweet");

            try
            {
                // Collects every row control created in this pass, kept in descending order of
                // combined climax count. This satisfies the precondition of DispClimaxOrder.
                var climaxChannels = new List<ChannelTweetControl>();
                // An empty result returns before lbChannel is touched, so the rows from the
                // previous update stay on screen.
                if (srchTweetData.channelData.Count == 0)
                {
                    AppLog.OutLog(AppLog.LogLevel.Warning,
                        GetType().FullName + ".UpdateAllChannelTweet つぶやき検索情報が空のため表示更新無");
                    return;
                }

                // mCurrentChannelData is replaced from channelData[currentChannelNo] only when
                // nothing is current yet or lbChannel is empty. Otherwise the current channel
                // stays as it is and both service IDs are only written to the debug log, so a
                // refresh does not move the current channel.
                var debugMsg = string.Empty;
                //mCurrentChannelDataはAll修正後にChannelData型変数として定義してある箇所を置換済
                if (mCurrentChannelData == null || lbChannel.Items.Count == 0)
                {
                    //最初のServiceIDになるのでとりあえず通しておく?
                    mCurrentChannelData = srchTweetData.channelData[(int) srchTweetData.currentChannelNo];
                    debugMsg = string.Format("\r\n[Set]mCurrentChannelData.serviceID={0}",
                        mCurrentChannelData.serviceID.ToString());
                }
                else
                {
                    //インスタンスの保持
                    debugMsg = string.Format(
                        "\r\n[元の値]mCurrentChannelData.serviceID={0}\r\n[変更候補]mCurrentChannelData.serviceID={1}"
                        , mCurrentChannelData.serviceID.ToString()
                        , srchTweetData.channelData[(int) srchTweetData.currentChannelNo].serviceID.ToString());
                }

                // Only a debug trace. It has no effect on the rebuild.
                AppLog.OutLog(AppLog.LogLevel.Debug,
                    GetType().FullName + ".UpdateAllChannelTweet 【mCurrentChannelData変更確認】" + debugMsg);


                // The selected row is captured before any rows are removed and reinserted. Further
                // down, a null here decides whether the current channel is selected again.
                ChannelTweetControl selectedChannel = lbChannel.SelectedItem as ChannelTweetControl;
                if (selectedChannel != null)
                {
                    uint selectNetworkID = selectedChannel.NetWorkId;
                    uint selectServiceID = selectedChannel.ServiceId;
                }

                // addedIndex is pre-incremented on each insert, so the fresh rows occupy indices
                // 0, 1, 2 … in channelData order. Old rows that have no match in this result are
                // pushed below them.
                int addedIndex = -1;
                // Set when any channel in the result has a non-empty second tag. It controls the
                // visibility of imgAllChannelGraphGuide after the loop.
                var existSecondTag = false;
                for (var i = 0; i < srchTweetData.channelData.Count; i++)
                {
                    //Channelツイートの設定
                    if (!string.IsNullOrEmpty(srchTweetData.channelData[i].hashTag2.presentTag))
                    {
                        // A single channel with a second tag is enough to show the guide.
                        existSecondTag = true;
                    }

                    // Stays null unless a new row is created in this iteration. Only non-null rows
                    // enter the ranking list.
                    ChannelTweetControl sortChannel = null;

                    // The shutdown flag is checked before each channel. Returning here leaves
                    // lbChannel partly rebuilt and skips the ranking, the guide update and the
                    // sorting.
                    if (App.isShutdownProcStart)
                    {
                        //シャットダウン処理中のため終了
                        AppLog.OutLog(AppLog.LogLevel.Info, "ツイート表示リスト更新処理(全チャンネル)　シャットダウンのため終了");
                        return;
                    }

                    var one = false;
                    // Starts as empty program data. It is replaced by the program info of an
                    // existing row for the same channel, so that info carries over to the new row.
                    var programData = new AppData.ChannelData();
                    // Existing rows are matched on both networkID and serviceID. A matching row is
                    // removed so that the new control replaces it and no duplicate row remains.
                    for (var j = 0; j < lbChannel.Items.Count; j++)
                    {
                        //同じチャンネルを消さないように
                        ChannelTweetControl cc = lbChannel.Items[j] as ChannelTweetControl;
                        if (cc.NetWorkId == srchTweetData.channelData[i].networkID &&
                            cc.ServiceId == srchTweetData.channelData[i].serviceID
                        )
                        {
                            // Program info is taken from the old row before the row is removed,
                            // because the old row is not used afterwards.
                            programData = cc.ProgramData;
                            lbChannel.Items.Remove(cc);
                            cc = null;
                            break;
                        }
                    }

                    if (!one)
                    {
                        //新規追加
                        var n = new ChannelTweetControl(this);
                        // The new row is inserted at the next front position before SetData and
                        // SetProgramInfo fill it with the search data and the carried-over program
                        // info.
                        lbChannel.Items.Insert(++addedIndex, n);
                        n.SetData(srchTweetData.channelData[i]);
                        n.SetProgramInfo(programData);
                        sortChannel = n;
                    }

                    if (sortChannel != null)
                    {
                        // The first row seeds the ranking list, since the insertion loop below
                        // needs at least one entry to compare against.
                        if (climaxChannels.Count == 0)
                        {
                            climaxChannels.Add(sortChannel);
                        }
                        else
                        {
                            //リストに格納して降順ソート
                            for (var k = 0; k < climaxChannels.Count(); k++)
                            {
                                // Insertion sort on the combined count: the new row goes before
                                // the first saved row whose count is less than or equal to its
                                // own. With saved counts [9, 5], a new 5 is inserted at index 1,
                                // giving [9, 5(new), 5]. A new 2 passes both entries and is
                                // appended, giving [9, 5, 2].
                                uint curClimaxCnt = sortChannel.ChannelData.tweetCountForClimax +
                                                    sortChannel.ChannelData.tweetCountForClimax2;
                                uint savedClimaxCnt = climaxChannels[k].ChannelData.tweetCountForClimax +
                                                      climaxChannels[k].ChannelData.tweetCountForClimax2;
                                // Because the comparison uses <=, a tie places the newer row ahead
                                // of the older one with the same count.
                                if (savedClimaxCnt <= curClimaxCnt)
                                {
                                    //リストに格納しているツイートより回数が少ないか同じだったのでそのindexに格納
                                    climaxChannels.Insert(k, sortChannel);
                                    break;
                                }
                                else
                                {
                                    //最後のIndexまで格納されているツイートより回数が多い場合はリストの末端に格納
                                    if (k == climaxChannels.Count - 1)
                                    {
                                        // Reached only on the last index, when every saved count
                                        // is larger than the new one. The break stops the loop
                                        // after the append.
                                        climaxChannels.Add(sortChannel);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                //セカンドタグの有無ではみ出しガイドを表示制御
                if (existSecondTag)
                {
                    //チャンネルガイド表示
                    imgAllChannelGraphGuide.Visibility = Visibility.Visible;
                }

                else
                {
                    //チャンネルガイド「非」表示
                    imgAllChannelGraphGuide.Visibility = Visibility.Collapsed;
                }

                // Ranks are assigned after every row exists, using the list sorted in descending
                // order.
                DispClimaxOrder(climaxChannels);

                // 前回選択していた項目を反選択します
                if (selectedChannel == null)
                {
                    // With no earlier selection, the index is cleared, and
                    // ChangeActivateAllChannel(true) then takes its -1 path. That path selects and
                    // scrolls to the row that matches mCurrentChannelData.
                    lbChannel.SelectedIndex = -1;
                    ChangeActivateAllChannel(true);
                }

                //保持している番組情報を反映
                if (mProgramInfo != null)
                {
                    // mProgramInfo holds program info that arrived while lbChannel was still
                    // empty. Now that rows exist it is applied, and UpdateChannelInfo sets
                    // mProgramInfo to null because the list is no longer empty.
                    UpdateChannelInfo(mProgramInfo);
                }

                // The final display order is handed to SortAllChannelDisp, according to the
                // sortAllChannelByClimax value in mConfigDataFix.
                SortAllChannelDisp(mConfigDataFix.sortAllChannelByClimax);
            } //try

            catch (Exception ex)
            {
                // Exceptions from any stage of the rebuild, including a missing currentChannelNo
                // index, end up here and are logged.
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".UpdateAllChannelTweet " + ex);
            }
        }

        /// <summary>
        /// 「全番組」を選択したときの動作設定メソッド
        /// </summary>
        /// <param name="isActivated">activated=true</param>
        private void ChangeActivateAllChannel(bool isActivated)
        {
            // Called with true when the all-channel view becomes active and with false when it
            // loses activation.
            ChannelTweetControl tweetCtrl = null;

            // The selected index is read before the try block and used by both branches.
            var selectIndex = lbChannel.SelectedIndex;

            try
            {
                //true:選択 false:非選択
                if (isActivated)
                {
                    // When activated with a selection, that row is selected again and scrolled
                    // into view.
                    if (selectIndex != -1)
                    {
                        ChangeControlSelect(lbChannel, selectIndex);
                        lbChannel.ScrollIntoView(lbChannel.Items[selectIndex]);
                    }
                    else
                    {
                        // Without a selection, each row whose network and service IDs match
                        // mCurrentChannelData is selected and scrolled into view. If
                        // mCurrentChannelData is null, the comparison throws and the catch below
                        // logs it.
                        foreach (ChannelTweetControl tweet in lbChannel.Items)
                        {
                            if (mCurrentChannelData.networkID == tweet.NetWorkId &&
                                mCurrentChannelData.serviceID == tweet.ServiceId)
                            {
                                ChangeControlSelect(lbChannel, tweet);
                                lbChannel.ScrollIntoView(tweet);
                            }
                        }
                    }
                }
                else
                {
                    // Deactivation only calls LostFocus on the selected row. The selection itself
                    // is kept for the next activation.
                    if (selectIndex != -1)
                    {
                        tweetCtrl = lbChannel.Items[selectIndex] as ChannelTweetControl;
                        tweetCtrl.LostFocus();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from either branch are logged at Error level.
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ChangeActivateAllChannel " + ex);
            }
        }

        /// <summary>
        /// おすすめ画面チャンネル選択コールバック
        /// </summary>
        /// <param name="networkID">選択チャンネルネットワークID</param>
        /// <param name="serviceID">選択チャンネルサービスID</param>
        public void DecideChannelCallback(uint networkID, uint serviceID)
        {
            // The channel change is requested first, and focus is handed over with the argument
            // false afterwards.
            TwitterAPControl.GetInstance().ChangeChannel(networkID, serviceID);
            TwitterAPControl.GetInstance().SetFocusToSmartVision(false);
        }

        /// <summary>
        /// カレントチャンネル更新
        /// </summary>
        /// <param name="networkID">ネットワークサービスID</param>
        /// <param name="mainServiceID">メインサービスID</param>
        /// <param name="currentServiceID">カレントサービスID</param>
        /// <param name="hashTag2">取得したハッシュタグ</param>
        /// <returns>取得した番組ハッシュタグ</returns>
        public string ChangeCurrentChannel(uint networkID, uint mainServiceID, uint currentServiceID,
            ref SettingInfo.HashTag2 hashTag2)
        {
            // The defaults are an empty first tag and a fresh HashTag2. If nothing matches or an
            // exception occurs, the caller gets these values and the fields below are set from
            // them.
            var hashTag1 = string.Empty;
            hashTag2 = new SettingInfo.HashTag2();
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Debug,
                    GetType().FullName + ".ChangeCurrentChannel mainSVID=" + mainServiceID.ToString() +
                    " curSVID=" + currentServiceID.ToString());

                // The three IDs are stored before the lookup, so they reflect the new channel even
                // when no row or setting matches. UpdateChannelInfo reads mTrueCurrentServiceID.
                mTrueCurrentServiceID = currentServiceID;
                mMainServiceID = mainServiceID;
                mCurrentNetworkID = networkID;
                // The keyword search timeline is cleared on every channel change, before the tags
                // are looked up.
                ClearSearchKeywordTimeline(true);

                // In the all-channel view the tags come from the lbChannel row that matches the
                // network and the main service ID, not currentServiceID. The row also becomes the
                // selected, scrolled-to current channel.
                if (mCurrentShowMode == AppConst.TweetShowMode.AllChannel)
                {
                    for (int i = 0; i < lbChannel.Items.Count; i++)
                    {
                        ChannelTweetControl channel = lbChannel.Items[i] as ChannelTweetControl;
                        if (channel.NetWorkId == networkID && channel.ServiceId == mainServiceID)
                        {
                            // mCurrentChannelData changes only when a row matches. Otherwise it
                            // keeps the previous channel.
                            mCurrentChannelData = channel.ChannelData;
                            AppLog.OutLog(AppLog.LogLevel.Debug,
                                GetType().FullName + ".ChangeCurrentChannel [Set]mCurrentChannelData.serviceID=" +
                                mCurrentChannelData.serviceID.ToString());
                            ChangeControlSelect(lbChannel, i);
                            lbChannel.ScrollIntoView(channel);

                            hashTag1 = mCurrentChannelData.defaultHashTag;
                            hashTag2 = mCurrentChannelData.hashTag2;
                            break;
                        }
                    }
                }
                else
                {
                    // In the other views the tags come from the stored hash tag settings, matched
                    // on network and main service ID. The second tag is resolved through the
                    // entry's channelTag2ID.
                    List<SettingInfo.HashTag> hashTagList = new List<SettingInfo.HashTag>();
                    SettingInfo.GetInstance().GetHashTag(ref hashTagList);
                    foreach (SettingInfo.HashTag hTag in hashTagList)
                    {
                        if (hTag.networkID == networkID && hTag.serviceID == mainServiceID)
                        {
                            hashTag1 = hTag.presentTag;
                            hashTag2 = SettingInfo.GetInstance().GetHashTag2FromID(hTag.channelTag2ID);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ChangeCurrentChannel " + ex);
            }

            // These assignments run after the try block, so the fields are updated even after an
            // exception, using whatever was found before it occurred.
            mHashTag1 = hashTag1;
            mHashTag2 = hashTag2.presentTag;
            // Only the first tag is returned. The second tag reaches the caller through the ref
            // parameter.
            return hashTag1;
        }

        /// <summary>
        /// 番組情報表示更新のメソッド
        /// </summary>
        /// <param name="channelData">番組情報リスト</param>
        public void UpdateChannelInfo(List<AppData.ChannelData> channelData)
        {
            try
            {
                // Program info is applied only in the all-channel view. Calls in the other views
                // have no effect.
                if (mCurrentShowMode == AppConst.TweetShowMode.AllChannel)
                {
                    // When lbChannel has no rows yet, the info is kept in mProgramInfo so that
                    // UpdateAllChannelTweet can apply it once rows exist. Otherwise it is applied
                    // now and the kept copy is discarded.
                    if (lbChannel.Items.Count == 0)
                    {
                        mProgramInfo = channelData;
                    }
                    else
                    {
                        mProgramInfo = null;
                    }

                    // For each row, the entries are scanned in the order of channelData.
                    for (int i = 0; i < lbChannel.Items.Count; i++)
                    {
                        ChannelTweetControl ctrl = lbChannel.Items[i] as ChannelTweetControl;

                        foreach (AppData.ChannelData chData in channelData)
                        {
                            string DebugInfo = string.Empty;
                            DebugInfo = string.Format(
                                "\r\n 【放送局の情報】   mCurrentChannelData.serviceID = {0}, mTrueCurrentServiceID = {1}, chData.serviceID = {2}, ctrl.ServiceId = {3}\r\n"
                                , mCurrentChannelData.serviceID, mTrueCurrentServiceID, chData.serviceID, ctrl.ServiceId);
                            for (int k = 0; k < chData.detailInfo.programList.Count(); k++)
                            {
                                DebugInfo += string.Format("   index[{0}], 番組名[{1}]\r\n", k,
                                    chData.detailInfo.programList[k].programName);
                            }

                            // The row of the current main service first takes any entry with the
                            // same service ID that has programs. It then takes the entry for
                            // mTrueCurrentServiceID and stops. Example: main 101 and true current
                            // 102; entry 101 is applied, then entry 102 is applied and ends the
                            // scan, so the row shows 102's programs.
                            if (ctrl.ServiceId == mCurrentChannelData.serviceID)
                            {
                                if ((chData.detailInfo.programList.Count > 0) && (ctrl.ServiceId == chData.serviceID))
                                {
                                    // The scan continues after this call, so a later entry for the
                                    // true current service can still overwrite it.
                                    ctrl.SetProgramInfo(chData);
                                }

                                if (mTrueCurrentServiceID == chData.serviceID)
                                {
                                    ctrl.SetProgramInfo(chData);
                                    break;
                                }
                            }
                            else
                            {
                                // Every other row takes the first entry with the same service ID,
                                // even when that entry's program list is empty, and stops there.
                                if (ctrl.ServiceId == chData.serviceID)
                                {
                                    ctrl.SetProgramInfo(chData);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".UpdateChannelInfo " + ex);
            }
        }

        /// <summary>
        /// 、ステートに合わせたタブ選択メソッド
        /// </summary>
        /// <param name="svStatus">AppConst.SVStatus型</param>
        public void SetAllChannelTab(AppConst.SVStatus svStatus)
        {
            // The Playing status disables the all-channel tab. Every other status enables it
            // again.
            switch (svStatus)
            {
                case AppConst.SVStatus.Playing:
                    // If the tab is already disabled, nothing is changed, so the placeholder is
                    // not added a second time.
                    if (!tabChannel.IsEnabled)
                    {
                        break;
                    }

                    // If the all-channel view is on screen, the timeline tab is selected first, so
                    // the view does not stay on a tab that is about to be disabled.
                    if (mCurrentShowMode == AppConst.TweetShowMode.AllChannel)
                    {
                        //全番組表示タブを非アクティブ化するので、切り替わる順列タブを表示させる
                        tabTimeline.IsSelected = true;
                    }

                    //全番組タブを非アクティブ化する(ダミーを表示)
                    mCenterPanelList[1].Children.Clear();
                    // The content of center panel 1 is swapped for the mTabDisable placeholder.
                    // The default branch puts mTabNormalList[1] back into the same panel.
                    mCenterPanelList[1].Children.Add(mTabDisable);
                    tabChannel.IsEnabled = false;
                    break;
                default:
                    //全番組タブをアクティブ化する
                    mCenterPanelList[1].Children.Clear();
                    // Clearing first makes sure the panel holds only the normal list, whichever
                    // content it had before.
                    mCenterPanelList[1].Children.Add(mTabNormalList[1]);
                    tabChannel.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// おすすめ番組表示更新メソッド
        /// </summary>
        /// <param name="srchTweetData">つぶやき検索用情報</param>
        private void UpdateRecommend(AppData.SearchTweetData srchTweetData)
        {
            // Adds new recommend tweets to the top of lbRecommend and skips any tweet ID that is
            // already listed.
            AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".UpdateRecommend");

            try
            {
                // Results are used only when their screen name equals the logged-in account.
                // Results for any other account are ignored.
                if (mMainWnd.LoginAccount != srchTweetData.screenName)
                {
                    return;
                }

                for (var i = 0; i < srchTweetData.channelData.Count; i++)
                {
                    var tweetDatas = srchTweetData.channelData[i];
                    // Reverse reorders the tweet list inside srchTweetData in place. Each tweet is
                    // then inserted at index 0, so the original order comes back at the top: [a,
                    // b, c] is reversed to [c, b, a], and inserting those one by one gives a, b, c
                    // from the top.
                    tweetDatas.tweetData.Reverse();
                    //現状複数Tweetが来ることがない(公式アカウント)
                    for (var j = 0; j < tweetDatas.tweetData.Count; j++)
                    {
                        // The shutdown flag is checked before each tweet, and the method returns
                        // without the font and menu refresh.
                        if (App.isShutdownProcStart)
                        {
                            //シャットダウン処理中のため終了
                            AppLog.OutLog(AppLog.LogLevel.Info, "ツイート表示リスト更新処理(おすすめ番組)　シャットダウンのため終了");
                            return;
                        }

                        // A control is built and filled for every tweet, even one that turns out
                        // to be a duplicate and is not added.
                        TweetControl tweet =
                            new TweetControl(TweetControl.TweetControlType.Recommend, false, mContextMenuRecommend);
                        tweet.SetData(tweetDatas.tweetData[j]);

                        //予約済みかどうかを調査して予約済みならば背景色を変更する
                        for (int tweetindex = 0; tweetindex < mMainWnd.mReservedRecommendInfoList.Count; tweetindex++)
                        {
                            // If the tweet ID appears among the reserved entries of the main
                            // window, the row gets the reserved background.
                            MainWindow.ReserveRecommendEntity saveEntity =
                                mMainWnd.mReservedRecommendInfoList[tweetindex];
                            if (tweetDatas.tweetData[j].id == saveEntity.tweetId)
                            {
                                tweet.ChangeBackGround();
                                break;
                            }
                        }

                        // cnt is captured before the loop. The loop stops at the first row with
                        // the same tweet ID. If it reaches the last index without a match, the
                        // tweet is inserted at the top, and that is the final iteration.
                        var cnt = lbRecommend.Items.Count;
                        for (var k = 0; k < cnt; k++)
                        {
                            //既に追加済みならスキップ
                            var check = lbRecommend.Items[k] as TweetControl;
                            if (check.TweetId == tweetDatas.tweetData[j].id)
                            {
                                break;
                            }

                            // This uses the live Items.Count, which still equals cnt at the last
                            // index because no insert has happened yet.
                            if (k == lbRecommend.Items.Count - 1)
                            {
                                lbRecommend.Items.Insert(0, tweet);
                            }
                        }

                        // With an empty list the duplicate loop never runs, so the tweet is
                        // inserted here instead.
                        if (cnt == 0)
                        {
                            lbRecommend.Items.Insert(0, tweet);
                        }
                    }
                }

                // Font size is applied again so that the newly created controls pick it up, and
                // menu items are enabled according to the list's new contents.
                SetFontSize();
                UpdateMenuEnabled(lbRecommend);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".UpdateRecommend " + ex);
            }
        }

        /// <summary>
        /// 「おすすめ番組」を選択したときの動作設定メソッド
        /// </summary>
        /// <param name="isActivated">activated=true</param>
        private void ChangeActivateRecommend(bool isActivated)
        {
            TweetControl tweetCtrl = null;

            // The item count decides in both branches whether there is anything to select or
            // defocus.
            var cnt = lbRecommend.Items.Count;

            AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".ChangeActivateRecommend");

            try
            {
                //true:選択 false:非選択
                if (isActivated)
                {
                    // On activation, the existing selection is restored. If nothing is selected,
                    // the first item is selected and scrolled into view.
                    if (cnt != 0)
                    {
                        var select = lbRecommend.SelectedIndex;
                        if (select != -1)
                        {
                            ChangeControlSelect(lbRecommend, select);
                            lbRecommend.ScrollIntoView(lbRecommend.Items[select]);
                        }
                        else
                        {
                            ChangeControlSelect(lbRecommend, 0);
                            lbRecommend.ScrollIntoView(lbRecommend.Items[0]);
                        }
                    }
                }
                else
                {
                    // On deactivation, only LostFocus is called on the selected item, and the
                    // selection is kept.
                    if (cnt != 0)
                    {
                        var select = lbRecommend.SelectedIndex;
                        if (select != -1)
                        {
                            tweetCtrl = lbRecommend.Items[select] as TweetControl;
                            tweetCtrl.LostFocus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ChangeActivateRecommend " + ex);
            }
        }

        /// <summary>
        /// おすすめ予約コールバック
        /// </summary>
        /// <param name="tweetId"></param>
        /// <param name="rsvMsgData">予約メッセージ parse 済みデータ</param>
        public void DecideRecommendCallback(ulong tweetId, AppData.ReserveMessageParseData rsvMsgData)
        {
            try
            {
                // The shared processing info is reset and marked as candidate program retrieval
                // before the progress window is created with it.
                mMainWnd.mPsInfoGetProgramList.mCompleteFlg = false;
                mMainWnd.mPsInfoGetProgramList.mPsType = AppConst.ProcessingType.GetCandidateProgram; //処理中、候補番組取得

                // The progress window is owned by this window.
                var psPrg = new ProcessingWindow(mMainWnd.mPsInfoGetProgramList);
                psPrg.Owner = this;
                // mTweetData.channelData is replaced with an empty list before the candidate
                // request is made.
                mTweetData.channelData = new List<AppData.ChannelData>();
                // The request for candidate programs goes out with the parsed reservation message.
                TwitterAPControl.GetInstance().GetCandidateProgram(rsvMsgData);

                var ret = false;
                // ShowDialog runs through the application dispatcher and blocks until the progress
                // dialog closes. Its result is stored in ret. If the result is null, .Value
                // throws, and the inner catch logs it while ret stays false.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        ret = psPrg.ShowDialog().Value;
                        psPrg = null;
                    }
                    catch (Exception ex)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error,
                            GetType().FullName + ".DecideRecommendCallback Invoke " + ex);
                    }
                });

                // Only a true result from the progress dialog leads to the candidate list. Any
                // other result ends the flow here.
                if (ret)
                {
                    //予約候補番組表示
                    var wnd2 = new ProgramListWidow(mMainWnd.mCandidateProgramList);

                    // The candidate list is shown modally, owned by this window. On a true result,
                    // the chosen index is recorded together with the screen name and tweet ID, and
                    // the reservation of that index is requested.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            wnd2.Owner = this;
                            var dlgRet = wnd2.ShowDialog();
                            if ((dlgRet == true) && (dlgRet != null))
                            {
                                mMainWnd.SetCandidateReserveInfo(wnd2.mSelectedIndex, rsvMsgData.screenName, tweetId);
                                TwitterAPControl.GetInstance().SetReserveProgram(wnd2.mSelectedIndex);
                            }
                        }
                        catch (Exception ex)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Error,
                                GetType().FullName + ".DecideRecommendCallback Invoke " + ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".DispProgramList " + ex);
            }
        }

        /// <summary>
        /// 予約処理完了後にリスト背景色を変更するメソッド
        /// </summary>
        /// <param name="candidateReserveProgram"></param>
        public void ReserveEndProcessing(AppData.CandidateReserveProgram candidateReserveProgram)
        {
            //リストの背景色を変更する
            TweetControl ctrl = lbRecommend.SelectedItem as TweetControl;
            // The item recolored is whatever is currently selected in lbRecommend, so the reserved
            // tweet must still be selected when this runs.
            ctrl.ChangeBackGround();
        }

        /// <summary>
        /// 表示メインから閉じられた時の特殊処理も行うところなので，やっぱり呼ばなくちゃだめ．
        /// </summary>
        public void CloseWindow()
        {
            // Set before anything else, so the flag is already true when Close runs at the end.
            mCloseFromParent = true;
            try
            {
                // Only the list of the current show mode is cleared. The scene search list is also
                // cleared when it has items.
                switch (mCurrentShowMode)
                {
                    case AppConst.TweetShowMode.Sequential:
                        lbTimeline.Items.Clear();
                        break;
                    case AppConst.TweetShowMode.AllChannel:
                        lbChannel.Items.Clear();
                        break;
                    case AppConst.TweetShowMode.Recommend:
                        lbRecommend.Items.Clear();
                        break;
                }

                if (lbSceneSearch.Items.Count > 0)
                {
                    lbSceneSearch.Items.Clear();
                }
            }
            catch (Exception)
            {
            }

            // The empty catch above lets Close run even when clearing a list threw.
            Close();
        }

        /// <summary>
        /// 設定画面のコールバック
        /// </summary>
        public void ApplySettingCallback()
        {
            // The registered update delegate runs first. Font size and the font menu checks are
            // refreshed after it.
            if (mUpdateSetting != null)
            {
                mUpdateSetting();
            }

            SetFontSize();
            UpdateMenuFontChecked();
        }


        /// <summary>
        /// 設定ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ハッシュタグを保持しておく
                string preHashtag1 = string.Empty;
                string preHashtag2 = string.Empty;
                // Both tags are read before the dialog opens, so they can be compared with the
                // values afterwards.
                GetCurrentHashTag(ref preHashtag1, ref preHashtag2);

                // 設定画面表示
                var settingWnd = new SettingWindow(mMainWnd);
                // The dialog is given ApplySettingCallback to call, and it is topmost and owned by
                // this window.
                settingWnd.RegUpdateSetting(ApplySettingCallback);
                settingWnd.Topmost = true;
                settingWnd.Owner = this;
                // ShowDialog blocks until the dialog closes. The filter is updated after that,
                // whatever the result of the dialog.
                settingWnd.ShowDialog();
                UpdateFilter();
                // ハッシュタグが変更されていたら、メイン画面のハッシュタグを更新する
                string newHashtag1 = string.Empty;
                string newHashtag2 = string.Empty;
                GetCurrentHashTag(ref newHashtag1, ref newHashtag2);
                // The main window's tag display is updated only when at least one of the two tags
                // changed.
                if (preHashtag1 != newHashtag1 || preHashtag2 != newHashtag2)
                {
                    mHashTag1 = newHashtag1;
                    mHashTag2 = newHashtag2;
                    mMainWnd.UpdateDisplayHashTag(mHashTag1, mHashTag2);
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".btnSetting_Click " + ex);
            }
        }



        /// <summary>
        /// リストビューが選択された時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The body runs synchronously through this window's dispatcher. It works on the list
            // returned by GetCurrentListBox rather than on sender.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Only the first added item and the first removed item are handled.
                    var listBox = GetCurrentListBox();
                    if (e.AddedItems.Count > 0)
                    {
                        // 追加されたアイテムを取得
                        try
                        {
                            // A user selection clears the scroll-on-add flags and turns off
                            // auto-scroll before anything else.
                            AllClearIsScrollByAddFlag();
                            mAutoScroll = false;
                            ITweetControlBase itemControl = e.AddedItems[0] as ITweetControlBase;
                            try
                            {
                                // The item's top-left corner is converted to screen coordinates
                                // and back into list coordinates, which gives its vertical offset
                                // in the list. A failure is logged as a warning and selection
                                // handling continues.
                                var itemPosInWin = listBox.PointFromScreen(((UIElement)itemControl).PointToScreen(
                                    new Point(0.0, 0.0)));
                                SaveSelectedItemOffset(itemPosInWin.Y);
                            }
                            catch
                            {
                                AppLog.OutLog(AppLog.LogLevel.Warning,
                                    "listBox_SelectionChanged PointToScreen Exception!!");
                            }

                            // For a real item, focus follows whether this window is active. The
                            // previously selected item is deselected, and the new item is selected
                            // and remembered in mSelectedItem.
                            if (!itemControl.IsDummy())
                            {
                                // 選択されたアイテムのフォーカスを取得
                                if (IsActive)
                                {
                                    itemControl.GotFocus();
                                }
                                else
                                {
                                    itemControl.LostFocus();
                                }

                                // 選択されたアイテムの背景色を変更
                                if (mSelectedItem != null)
                                {
                                    mSelectedItem.Select(false);
                                }

                                itemControl.Select(true);
                                mSelectedItem = itemControl;
                            }
                            else
                            {
                                // When a dummy item is chosen and the list has more than one item,
                                // the selection moves to index Count-2. For example, with 5 items
                                // index 3 is selected.
                                if (listBox.Items.Count > 1)
                                {
                                    ChangeControlSelect(listBox, listBox.Items.Count - 2);
                                    // Returning skips the removed-item handling and the scene
                                    // search menu update in this call.
                                    return;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Error,
                                GetType().FullName + ".listBox_SelectionChanged(add) " + ex);
                        }
                    }

                    // The first removed item has its selected state cleared.
                    if (e.RemovedItems.Count > 0)
                    {
                        // 削除されたアイテムを取得
                        try
                        {
                            ITweetControlBase itemControl = e.RemovedItems[0] as ITweetControlBase;
                            itemControl.Select(false);
                        }
                        catch (Exception ex)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Error,
                                GetType().FullName + ".listBox_SelectionChanged(remove) " + ex);
                        }
                    }

                    // Menu items are updated here only for the scene search list.
                    if (listBox == lbSceneSearch)
                    {
                        UpdateMenuEnabled(lbSceneSearch);
                    }
                }
                catch (Exception ex)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".listBox_SelectionChanged " + ex);
                }
            });
        }


        /// <summary>
        /// ウィンドウの初期化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window position and size come from the main window's rectangle. The mode is
                // set next and the DPI conversion is applied after both.
                SetWindowPosAndSize(mMainWnd.SvWindowRect);
                SetSvWindowMode(mMainWnd.mSvWindowMode);
                ConvertToCurrentDpi();

                // All four settings buttons share the same tooltip resource.
                btnSetting1.ToolTip = Properties.Resources.Init1007;
                btnSetting2.ToolTip = Properties.Resources.Init1007;
                btnSetting3.ToolTip = Properties.Resources.Init1007;
                btnSettingSearch.ToolTip = Properties.Resources.Init1007;
                // SettingInfoMutex is held while the configuration is read and the tag toggles are
                // applied. It is released at the end of the using block.
                using (new SettingInfoMutex())
                {
                    var config = new SettingInfo.ConfigData();
                    SettingInfo.GetInstance().GetConfigData(ref config);

                    // Each display flag is stored and then decides between the on and off images
                    // of the main window. The second tag has a horizontal and a vertical image,
                    // and both are set.
                    mHashTag1DispOn = config.visibleChannelTag;
                    imgHashTagOn.Source = mHashTag1DispOn ? mMainWnd.dwTagDispOn.Source : mMainWnd.dwTagDispOff.Source;

                    mHashTag2DispOn = config.visibleChannelTag2;
                    imgHashTag2HOn.Source = mHashTag2DispOn
                        ? mMainWnd.dwTagDispOn.Source
                        : mMainWnd.dwTagDispOff.Source;
                    imgHashTag2VOn.Source = mHashTag2DispOn
                        ? mMainWnd.dwTagDispOn.Source
                        : mMainWnd.dwTagDispOff.Source;

                    mThemeTagDispOn = config.visibleThemeTag;
                    imgThemeTagOn.Source = mThemeTagDispOn
                        ? mMainWnd.dwTagDispOn.Source
                        : mMainWnd.dwTagDispOff.Source;

                    // The theme tag box starts empty and disabled. ChangeWindowTag enables it when
                    // nothing is playing.
                    SetAddThemeTag(string.Empty);
                    tbxAddTag.IsEnabled = false;

                    // The menu check and the all-channel sort mode both follow the same
                    // sortAllChannelByClimax setting.
                    UpdateMenuSortClimaxOrder(config.sortAllChannelByClimax);
                    UpdateDispAllChannelSortMode(config.sortAllChannelByClimax);
                }

                // The theme tag tooltip text depends on whether the status at load time is
                // Playing.
                if (AppConst.SVStatus.Playing == mSvStatus)
                {
                    mThemeTagToolTip.Content = Properties.Resources.ThemeTagNullPlay;
                }
                else
                {
                    mThemeTagToolTip.Content = Properties.Resources.ThemeTagNullNoPlay;

                }

                // The keyword search panel starts hidden while its button stays enabled.
                DispKeywordSearchPanel(false);
                btnKeywordSearch.IsEnabled = true;

                // シーン検索 クエリ指定初期化処理
                InitSceneSearchQueryCombo();
                //シーン検索状態の設定
                SetDispSceneSearchState();

                // The pbKurukuru image is chosen by the result of CommonProc.ContainsSVVersion.
                if (CommonProc.ContainsSVVersion("3.21", ""))
                {
                    pbKurukuru.Image = Properties.Resources.kurukuru24_SV321;
                }
                else
                {
                    pbKurukuru.Image = Properties.Resources.kurukuru24;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".Window_Loaded " + ex);
            }
        }

        /// <summary>
        /// チャンネルタグ２の表示/非表示設定
        /// </summary>
        /// <param name="isDisp">True:表示　False:非表示</param>
        private void DispChannelTag2(bool isDisp)
        {
            try
            {
                if (isDisp)
                {
                    // HD resolution uses the horizontal tag layout. Every other resolution uses
                    // the vertical grid.
                    if (mReso == AppConst.DisplayResolutionType.HD)
                    {
                        // 横ハッシュタグ2の表示"する"ボタンの表示
                        imgHashTag2HOn.Width = Double.NaN;
                        // A width of NaN returns the image to automatic sizing before it is shown.
                        imgHashTag2HOn.Visibility = Visibility.Visible;
                        // 横 ハッシュタグ文字の表示
                        lblProgram2H.Width = Double.NaN;
                        lblProgram2H.Visibility = Visibility.Visible;
                        // Column 3 sizes to its content, and column 4 copies column 2's width, so
                        // the spacing around the second tag matches the spacing around the first.
                        gdTagDispPanel.ColumnDefinitions[3].Width = GridLength.Auto;
                        gdTagDispPanel.ColumnDefinitions[4].Width = gdTagDispPanel.ColumnDefinitions[2].Width;
                    }
                    else
                    {
                        // 縦 ハッシュタグ文字の表示
                        gdChannelTag2V.Height = Double.NaN;
                        // In the vertical layout, a height of NaN lets the second tag row size to
                        // its content again.
                        gdChannelTag2V.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    if (mReso == AppConst.DisplayResolutionType.HD)
                    {
                        // 横ハッシュタグ2の表示"する"ボタンの非表示
                        imgHashTag2HOn.Width = 0.0;
                        // Collapsing alone is not relied on: the image and label widths are also
                        // set to 0.
                        imgHashTag2HOn.Visibility = Visibility.Collapsed;
                        // 横 もう1つのハッシュタグ文字列の非表示
                        lblProgram2H.Width = 0.0;
                        lblProgram2H.Visibility = Visibility.Collapsed;
                        // Columns 3 and 4 are set to zero so that no gap remains where the second
                        // tag was.
                        gdTagDispPanel.ColumnDefinitions[3].Width = new GridLength(0.0);
                        gdTagDispPanel.ColumnDefinitions[4].Width = new GridLength(0.0);
                    }
                    else
                    {
                        // 縦 もう1つのハッシュタグ文字列の非表示
                        gdChannelTag2V.Height = 0.0;
                        // In the vertical layout, the row height is set to 0 and the row is
                        // collapsed, so the row takes no space.
                        gdChannelTag2V.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".DispChannelTag2 " + ex);
            }
        }

        /// <summary>
        /// 保存している番組のハッシュタグの取得
        /// </summary>
        /// <param name="isPlay">true:再生中取得 false:停止中取得</param>
        /// <param name="svdPath">再生番組のパス</param>
        private void ChangeWindowTag(bool isPlay, string svdPath)
        {
            List<SettingInfo.TagHistory> hist = null;
            var lastStr = string.Empty;

            // Text the user has typed in tbxAddTag is never overwritten. Whitespace-only text
            // counts as empty because of TrimEnd.
            if (!string.IsNullOrEmpty(tbxAddTag.Text.TrimEnd()))
            {
                return;
            }

            // 旧SVD処理
            mIsOldRecFile = false;

            // While playing, the tags are taken from the path of the playing file through
            // UpdateHashTagForPlaying.
            if (isPlay) // 再生中
            {
                UpdateHashTagForPlaying(svdPath);
            }
            else
            {
                // When stopped, the play path is cleared and the stopped tooltip is set. The last
                // tag from the history is read under the settings mutex, and mUpdateThemeTag is
                // cleared.
                mPlaySvdPath = string.Empty;
                mThemeTagToolTip.Content = Properties.Resources.ThemeTagNullNoPlay;
                using (new SettingInfoMutex())
                {
                    SettingInfo.GetInstance().GetTagHistoryData(ref lastStr, ref hist);
                    mUpdateThemeTag = false;
                }

                // The box is enabled again, filled with the last history tag, and then SetThemeTag
                // applies it.
                tbxAddTag.IsEnabled = true;
                SetAddThemeTag(lastStr);
                SetThemeTag();
            }
        }
    }
}
