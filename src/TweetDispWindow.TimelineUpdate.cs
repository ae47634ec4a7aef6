/*
 * Rebuilds the timeline list box from a SearchTweetData snapshot, taking one of two routes
 * depending on the window's status. In Playing and TimeShift status it merges incoming tweets into
 * mTweetList, then applies the merge result to lbTimeline by inserting at the top, appending or
 * rebuilding, and afterwards restores the earlier selection. In the other statuses (the live
 * route) it keeps tweets from the last 30 minutes that are newer than the last one shown. These
 * are inserted at once on the first update, or queued in mTweetListLive for a one-shot timer, and
 * in Live status the list is trimmed against a 200-item limit. Shared window state is read and
 * reset along the way: mRequestTweetProcessing, mLastNotifyMaxId, mAddTweetFirst and the
 * keyword-search state. A helper keeps the no-tweet label in step with the list count.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using twitterAPforSV.Common;
using twitterAPforSV.Model;
using static twitterAPforSV.AppData;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using twitterAPforSV.UIControl;

namespace twitterAPforSV
{
    public partial class TweetDispWindow : Window
    {
        /// <summary>
        /// 画面更新
        /// </summary>
        /// <param name="srchTweetData"></param>
        private void UpdateTimeLineTweet(SearchTweetData srchTweetData)
        {
            // Any exception is logged at Error level and swallowed, so the caller never sees a
            // failure and the list may be left partly updated.
            try
            {
                // Up/down key handling is re-enabled at the start of every update, before any
                // early return.
                mIgnoreUpDownKey = false;
                tblNoTweet.Visibility = System.Windows.Visibility.Hidden;

                // Debug trace of the current channel's first and last tweet ids; with three tweets
                // a, b, c it logs id=[a]-[c], and an empty list logs "Tweet 0".
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0}.UpdateTimeLineTweet ", this.GetType().FullName);
                if (srchTweetData.channelData[(int)srchTweetData.currentChannelNo].tweetData.Count > 0)
                {
                    sb.AppendFormat("id=[{0}]-[{1}]"
                        , srchTweetData.channelData[(int)srchTweetData.currentChannelNo].tweetData[0].id.ToString()
                        , srchTweetData.channelData[(int)srchTweetData.currentChannelNo].tweetData[srchTweetData.channelData[(int)srchTweetData.currentChannelNo].tweetData.Count - 1].id.ToString());
                }
                else
                {
                    sb.Append("Tweet 0");
                }
                AppLog.OutLog(AppLog.LogLevel.Debug, sb.ToString());

                // This flag only controls keyword highlighting on newly created controls; whether
                // a search is actually running is tracked separately by IsSearching.
                bool isKeywordSearching = false;

                if (!string.IsNullOrEmpty(mKeywordSearchStateTimeline.mSearchKeyword))
                {
                    isKeywordSearching = true;
                }

                // Captured once, so every 30-minute comparison in the live route uses the same
                // instant.
                DateTime current = DateTime.Now;

                int currentCannel = (int)srchTweetData.currentChannelNo;
                string broadcastingStation = srchTweetData.channelData[currentCannel].broadcastingStation;       // 変更有りチャネルの放送局名
                string defaultHashTag = srchTweetData.channelData[currentCannel].defaultHashTag;                 // デフォルトのハッシュタグ
                // The program label is only rewritten when a station name is present; otherwise it
                // keeps its previous text.
                if (!string.IsNullOrEmpty(broadcastingStation))
                {
                    lblProgram.Text = string.Format(Properties.Resources.Init1006, defaultHashTag, broadcastingStation);
                }

                SettingInfo.HashTag2 hashTag2 = srchTweetData.channelData[currentCannel].hashTag2;

                if (mSvStatus != AppConst.SVStatus.Playing)
                {
                    SetProgram2(hashTag2.hashTag2ID);
                }

                // The selected tweet's id is saved here so that selection can be restored after
                // the list is edited; both a selected item and a valid SelectedIndex are required.
                ulong cIndex = 0;
                bool isCrIndex = false;

                if (mSelectedItem != null)
                {
                    if (lbTimeline.SelectedIndex != -1)
                    {
                        isCrIndex = true;
                        TweetControl tweet = (TweetControl)mSelectedItem;
                        cIndex = tweet.TweetId;
                    }
                }

                List<TweetData> timeline = null;

                // The window tag is switched on whether recorded playback is active, along with
                // the recording file path.
                ChangeWindowTag(mSvStatus == AppConst.SVStatus.Playing, srchTweetData.recodingFilePath);

                if (mSvStatus != AppConst.SVStatus.Playing)
                {
                    // The main window is only told to redraw its hashtags when the default tag
                    // actually changed; the cached tags are then refreshed from the current
                    // channel.
                    if (mHashTag1 != srchTweetData.channelData[(int)srchTweetData.currentChannelNo].defaultHashTag)
                    {
                        mMainWnd.UpdateDisplayHashTag(srchTweetData.channelData[(int)srchTweetData.currentChannelNo].defaultHashTag, srchTweetData.channelData[(int)srchTweetData.currentChannelNo].hashTag2.presentTag);
                    }

                    mHashTag1 = srchTweetData.channelData[(int)srchTweetData.currentChannelNo].defaultHashTag;
                    mHashTag2 = srchTweetData.channelData[(int)srchTweetData.currentChannelNo].hashTag2.presentTag;  // ツイート画面上部のハッシュタグ表記
                }

                UpdateDispTagList();

                // Existing items get their relative time refreshed before any items are added or
                // removed below.
                for (int i = 0; i < lbTimeline.Items.Count; i++)
                {
                    ((TweetControl)lbTimeline.Items[i]).UpdateRelativeTime();
                }

                // Playback and time-shift route; every path through this block returns, so the
                // live code after it never runs in these statuses.
                if (mSvStatus == AppConst.SVStatus.Playing || mSvStatus == AppConst.SVStatus.TimeShift)
                {
                    if (mSvStatus == AppConst.SVStatus.TimeShift)
                    {
                        mTimeShiftStartTime = srchTweetData.startTime;
                    }

                    if (mKeywordSearchStateTimeline.IsSearching)
                    {
                        // While a keyword search runs and either call returns true, this update is
                        // handed to the search handling instead of the normal merge.
                        if (srchTweetData.PlaySearchTweetIDFuture() || srchTweetData.PlaySearchTweetIDPast())       // キーワード検索で、新しい日時がセットされた時は遅延処理
                        {
                            // An inactive window drops its keyword search here.
                            if (!IsActive)
                            {
                                ClearSearchKeywordTimeline(false);
                            }

                            mRequestTweetProcessing = false;

                            // A pending stop request ends the search and returns without touching
                            // the list.
                            if (mKeywordSearchStateTimeline.IsSearchStoppiing)
                            {
                                StopSearchAnimation();

                                mKeywordSearchStateTimeline.IsSearching = false;
                                mKeywordSearchStateTimeline.IsSearchStoppiing = false;
                                AppLog.OutLog(AppLog.LogLevel.Debug, "キーワード検索中の検索中止による、検索状態解除");
                                return;
                            }

                            timeline = srchTweetData.channelData[(int)srchTweetData.currentChannelNo].tweetData;

                            // A search with no hits ends the search, shows an auto-hiding notice
                            // modally owned by this window, and gives focus back to the list.
                            if (timeline.Count == 0)
                            {
                                mKeywordSearchStateTimeline.IsSearching = false;
                                StopSearchAnimation();

                                AutoHideMessageWindow awin = new AutoHideMessageWindow(Properties.Resources.Info1003, 3);
                                awin.Owner = this;
                                awin.ShowDialog();

                                lbTimeline.Focus();

                                AppLog.OutLog(AppLog.LogLevel.Debug, "キーワード検索中のつぶやき更新が０件、検索中状態解除");
                                return;
                            }
                            else
                            {
                                // With hits, the list update is delegated to
                                // SearchKeywordInUpdateTweet and the merge below is skipped.
                                SearchKeywordInUpdateTweet(srchTweetData);
                                return;
                            }
                        }
                    }

                    // Emptiness is taken before the merge because the later jump-to-end only
                    // applies to a list that was empty when this update began.
                    bool isEmptyLbox = IsEmptyTimelineList();

                    // The result's mType, mAddCount and mDelCount drive the list-box edits below,
                    // and mTweetList is read afterwards as the merged list.
                    TweetMargeResult margeResult = MargeTweetList(srchTweetData);

                    AppLog.OutLog(AppLog.LogLevel.Debug, "大量データ マージ後の内部ツイートリスト＝ " + mTweetList.Count.ToString());

                    // All three must hold: no incoming tweets, PlaySearchModePlayTime true, and an
                    // empty merged list; then the list is cleared and the zero-count message is
                    // shown.
                    if (srchTweetData.channelData[(int)srchTweetData.currentChannelNo].tweetData.Count == 0 && srchTweetData.PlaySearchModePlayTime() && mTweetList.Count == 0)
                    {
                        lbTimeline.Items.Clear();

                        if (!tblNoTweet.IsVisible)
                        {
                            tblNoTweet.Text = Properties.Resources.Init1001;      // 0件メッセージ
                            tblNoTweet.Visibility = System.Windows.Visibility.Visible;
                        }

                        // In TimeShift with no default tag and no display tags, the
                        // hashtag-request text replaces the zero-count text.
                        if (string.IsNullOrEmpty(defaultHashTag) && mSvStatus == AppConst.SVStatus.TimeShift && mDispTagList.Count == 0)
                        {
                            tblNoTweet.Text = Properties.Resources.Init1003;        // ハッシュタグ入力依頼
                            tblNoTweet.Visibility = System.Windows.Visibility.Visible;
                        }

                        mRequestTweetProcessing = false;

                        return;
                    }

                    object topItem = null;

                    // After: the new tweets are the first mAddCount entries of mTweetList and are
                    // inserted at the top in the same order; with mAddCount = 3, entries 0, 1 and
                    // 2 land at rows 0, 1 and 2.
                    if (margeResult.mType == TweetMargeResult.MargeType.After)       // 全入替え or 前スライド or 末尾追加有り
                    {
                        if (lbTimeline.Items.Count > 0)
                        {
                            // Only set in this branch, so the scroll adjustment near the end runs
                            // only for After merges on a list that already had rows.
                            topItem = lbTimeline.Items[0];
                        }

                        int addCounter = 0;
                        for (int i = 0; i < margeResult.mAddCount; i++)
                        {
                            // Shutdown is checked on every iteration; returning here leaves the
                            // list partly filled and mRequestTweetProcessing unchanged.
                            if (App.isShutdownProcStart)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Info, "ツイート表示リスト更新処理(時系列)　シャットダウンのため終了");
                                return;
                            }

                            TweetControl tc = null;

                            // TimeShift uses the Tweet control type; the only other status here,
                            // Playing, uses TweetPlay.
                            if (mSvStatus == AppConst.SVStatus.TimeShift)
                            {
                                tc = new TweetControl(TweetControl.TweetControlType.Tweet, false, mContextMenuTimeline);
                            }
                            else
                            {
                                tc = new TweetControl(TweetControl.TweetControlType.TweetPlay, false, mContextMenuTimeline);       // 録画再生中は時刻を見せない
                            }

                            tc.SetData(mTweetList[i]);

                            if (isKeywordSearching)
                            {
                                tc.HighlightKeyword(mKeywordSearchStateTimeline.mSearchKeyword);
                            }

                            lbTimeline.Items.Insert(addCounter, tc);
                            addCounter++;
                        }

                        // Surplus rows are removed from the bottom. With delBaseIndex = 2 in
                        // Playing the last row stays in place; for example, with rows 0–9 and
                        // mDelCount = 2, RemoveAt(8) runs twice and removes the original rows 8
                        // and 7.
                        if (margeResult.mDelCount > 0)
                        {
                            int delBaseIndex = 1;
                            if (mSvStatus == AppConst.SVStatus.Playing)
                            {
                                delBaseIndex = 2;     // 録画再生時はジャンプを常設　→　1個多く見る
                            }

                            for (int i = 0; i < margeResult.mDelCount; i++)
                            {
                                lbTimeline.Items.RemoveAt(lbTimeline.Items.Count - delBaseIndex);
                            }
                        }
                    }
                    else if (margeResult.mType == TweetMargeResult.MargeType.Before)    // 前挿入 or 後スライド有り
                    {
                        // Before: the new tweets are the last mAddCount entries of mTweetList;
                        // with 50 entries and mAddCount = 5, entries 45–49 are used. In Playing
                        // they are inserted just above the last row, and the index is advanced so
                        // they keep their order.
                        int timelineIndex = lbTimeline.Items.Count - 1;

                        for (int i = 0; i < margeResult.mAddCount; i++)
                        {
                            if (App.isShutdownProcStart)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Info, "ツイート表示リスト更新処理(時系列)　シャットダウンのため終了");
                                return;
                            }

                            TweetControl tc = null;

                            if (mSvStatus == AppConst.SVStatus.TimeShift)
                            {
                                tc = new TweetControl(TweetControl.TweetControlType.Tweet, false, mContextMenuTimeline);
                            }
                            else
                            {
                                tc = new TweetControl(TweetControl.TweetControlType.TweetPlay, false, mContextMenuTimeline);       // 録画再生中は時刻を見せない
                            }

                            tc.SetData(mTweetList[mTweetList.Count - margeResult.mAddCount + i]);

                            if (isKeywordSearching)
                            {
                                tc.HighlightKeyword(mKeywordSearchStateTimeline.mSearchKeyword);
                            }

                            if (mSvStatus == AppConst.SVStatus.Playing)
                            {
                                // 録画再生時
                                // 現行位置に表示中の「録画再生中はここにジャンプ」の上に時間昇順で表示する。
                                lbTimeline.Items.Insert(timelineIndex, tc);
                                timelineIndex++;
                            }
                            else
                            {
                                lbTimeline.Items.Add(tc);
                            }
                        }

                        // Surplus rows for this merge type come off the top.
                        if (margeResult.mDelCount > 0)
                        {
                            for (int i = 0; i < margeResult.mDelCount; i++)
                            {
                                lbTimeline.Items.RemoveAt(0);
                            }
                        }
                    }
                    else                                                        // 全入替え or 前スライド or 後スライドのみ or 変更なし（=mAddCount0、mDelCount0）
                    {
                        // Any other merge type rebuilds the whole list from mTweetList.
                        lbTimeline.Items.Clear();

                        for (int i = 0; i < mTweetList.Count; i++)
                        {
                            if (App.isShutdownProcStart)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Info, "ツイート表示リスト更新処理(時系列)　シャットダウンのため終了");
                                return;
                            }

                            TweetControl tc = null;

                            if (mSvStatus == AppConst.SVStatus.TimeShift)
                            {
                                tc = new TweetControl(TweetControl.TweetControlType.Tweet, false, mContextMenuTimeline);
                            }
                            else
                            {
                                tc = new TweetControl(TweetControl.TweetControlType.TweetPlay, false, mContextMenuTimeline);       // 録画再生中は時刻を見せない
                            }

                            tc.SetData(mTweetList[i]);

                            if (isKeywordSearching)
                            {
                                tc.HighlightKeyword(mKeywordSearchStateTimeline.mSearchKeyword);
                            }

                            lbTimeline.Items.Add(tc);
                        }

                        // Only Playing calls SetTimelineEmptyData(true), and only after the
                        // rebuild has finished.
                        if (mSvStatus == AppConst.SVStatus.Playing)
                        {
                            SetTimelineEmptyData(true);
                        }
                    }

                    // Called once after all list edits in this route.
                    SetFontSize();

                    bool scrolled = false;

                    // The saved id is searched from the top. If a row with a smaller id is met
                    // first, the saved tweet is gone and the row above it is selected, or row 0
                    // when i is 0. For example, saved 105 against ids 110, 108, 103 selects row 1.
                    // If neither case occurs, nothing is selected and scrolled stays false.
                    if (isCrIndex)      // 選択位置があった
                    {
                        for (int i = 0; i < lbTimeline.Items.Count; i++)
                        {
                            TweetControl tw = lbTimeline.Items[i] as TweetControl;
                            if (cIndex == tw.TweetId)
                            {
                                ChangeControlSelect(lbTimeline, i);
                                lbTimeline.ScrollIntoView(tw);
                                scrolled = true;
                                OutScrollIntoViewLog("UpdateTimeLineTweet", i, tw);
                                break;
                            }
                            else
                            {
                                if (cIndex > tw.TweetId)
                                {
                                    // 以前に選択していたツイートが消された場合
                                    if (i > 0)
                                    {
                                        ChangeControlSelect(lbTimeline, i - 1);
                                        tw = lbTimeline.Items[i - 1] as TweetControl; 
                                        scrolled = true;
                                    }
                                    else
                                    {
                                        ChangeControlSelect(lbTimeline, i);
                                        tw = lbTimeline.Items[i] as TweetControl;
                                        scrolled = true;
                                    }
                                    lbTimeline.ScrollIntoView(tw);
                                    OutScrollIntoViewLog("UpdateTimeLineTweet(2)", i, tw);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no saved selection, jumping to the end only happens when
                        // auto-scroll is on, the list was empty before the update, and status is
                        // Playing.
                        if (mAutoScroll)
                        {
                            if (isEmptyLbox)
                            {
                                if (mSvStatus == AppConst.SVStatus.Playing)
                                {
                                    GetCurrentScrollViewer().ScrollToEnd();
                                    scrolled = true;
                                }
                            }
                        }
                    }

                    // When nothing was scrolled and auto-scroll is off, the view is repositioned
                    // through SetTime using the current play time.
                    if (!scrolled)
                    {
                        if (!mAutoScroll)
                        {
                            SetTime(mPlayTime, DateTime.MinValue, false, true);
                        }
                    }

                    UpdateTimelineNoTweetLabel();
                    UpdateMenuEnabled(lbTimeline);

                    if (topItem != null)
                    {
                        // The view goes to the end first and then back up to the last inserted
                        // row, so the scroll position lands on the boundary between new and old
                        // rows instead of the very top. Scroll failures are only logged.
                        if (margeResult.mAddCount > 0)      // maxId をキーとして遡っていった為 追加されたツイートは降順なので、上にスライドする
                        {
                            try
                            {
                                GetCurrentScrollViewer().ScrollToEnd();
                                lbTimeline.ScrollIntoView(lbTimeline.Items[margeResult.mAddCount - 1]);
                            }
                            catch (Exception e)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Error, "録画再生、TS時のツイート更新時スクロール調整 " + e.ToString());
                            }

                        }
                    }

                    // The processing flag is cleared only on normal completion of this route; the
                    // shutdown returns above leave it set.
                    mRequestTweetProcessing = false;

                    return;
                }

                // Live route: any running add timer is stopped and disposed first; a new one is
                // created below only if tweets are queued again.
                StopAddTweetLiveTimer();

                SettingInfo.FilterData filter = new SettingInfo.FilterData();

                #region[ライブモードツイート　ツイート欄の有るタブ]

                // Queued tweets are flushed first. Each one is inserted at row 0, so the last
                // queued tweet ends on top; filtered ones are dropped. Filter settings are re-read
                // on every iteration.
                if (mTweetListLive.Count > 0)
                {
                    // The font size string is computed once and set on each flushed control
                    // directly, unlike the other routes, which call SetFontSize afterwards.
                    string fontSizeString = CommonProc.GetFontSizeString(mReso, mMainWnd.mSvWindowMode);

                    for (int i = 0; i < mTweetListLive.Count; i++)
                    {
                        SettingInfo.GetInstance().GetFilterData(ref filter);

                        if (CheckFilter(filter, mTweetListLive[i]) || CheckTagFilter(mTweetListLive[i]))
                        {
                            continue;
                        }

                        TweetControl tc = new TweetControl(TweetControl.TweetControlType.Tweet, false, mContextMenuTimeline);
                        tc.SetData(mTweetListLive[i]);
                        tc.SetFontSize(fontSizeString);
                        if (!string.IsNullOrEmpty(mKeywordSearchStateTimeline.mSearchKeyword))
                        {
                            tc.HighlightKeyword(mKeywordSearchStateTimeline.mSearchKeyword);
                        }
                        lbTimeline.Items.Insert(0, tc);
                    }

                    // The whole queue is cleared, including tweets that were filtered out.
                    mTweetListLive.Clear();
                }

                #endregion

                // Only tweets strictly newer than 30 minutes ago are kept; at 12:00, a tweet from
                // 11:30:00 is dropped and one from 11:30:01 is kept.
                timeline = new List<TweetData>();

                for (int i = 0; i < srchTweetData.channelData[currentCannel].tweetData.Count; i++)
                {
                    DateTime tweetTime = srchTweetData.channelData[currentCannel].tweetData[i].time;
                    if (current.AddMinutes(-30).CompareTo(tweetTime) < 0)
                    {
                        timeline.Add(srchTweetData.channelData[currentCannel].tweetData[i]);
                    }
                }

                // Index 0 is the newest tweet. The range startIndex..endIndex covers the tweets to
                // add: by default all of them, but if the last notified id is found at i, only
                // rows above it. For example, ids 50, 40, 30, 20 with last id 30 give startIndex
                // 1, which adds 40 and then 50. A match at i = 0 gives -1, which adds nothing.
                int endIndex = 0;
                ulong checkMaxId = mLastNotifyMaxId;

                int cnt = lbTimeline.Items.Count;
                int allTweet = timeline.Count;

                int startIndex = allTweet - 1;
                for (int i = 0; i < allTweet; i++)
                {
                    if (checkMaxId == timeline[i].id)
                    {
                        startIndex = i - 1;
                        break;
                    }
                }

                // With an empty filtered list, the last notified id keeps its old value.
                if (allTweet > 0)
                {
                    // 一番新しいツイート(描画で使用するIndexは0)
                    mLastNotifyMaxId = timeline[0].id;
                }

                bool isAdd = false;

                TweetControl tweetFirst = null;

                // Rows are counted from the bottom until the first one within the last 30 minutes.
                // This check uses <=, so a row exactly 30 minutes old is kept, whereas the filter
                // above drops a tweet of that age.
                if (mSvStatus == AppConst.SVStatus.Live)
                {
                    int delCount = 0;
                    for (int i = lbTimeline.Items.Count - 1; i >= 0; i--)
                    {
                        tweetFirst = lbTimeline.Items[i] as TweetControl;
                        if (current.AddMinutes(-30).CompareTo(tweetFirst.TweetTime) <= 0)
                        {
                            break;
                        }
                        delCount++;
                    }

                    // The new range is capped at 200; for example, startIndex 249 and endIndex 0
                    // give 250 > 200, so startIndex becomes 249 - 250 + 200 = 199, keeping the 200
                    // newest.
                    if (startIndex - endIndex + 1 > 200)
                    {
                        startIndex = startIndex - (startIndex - endIndex + 1) + 200;
                    }

                    // Projected size is the rows left plus the new ones before filtering. For
                    // example, 150 rows with 10 stale and 100 new gives 240, so delCount rises to
                    // 10 + 40 = 50. An empty range (startIndex -1) adds 0.
                    int cntCheck = lbTimeline.Items.Count - delCount + (startIndex - endIndex) + 1;
                    if (cntCheck > 200)
                    {
                        delCount = delCount + (cntCheck - 200);
                    }

                    // isAdd is set when the selected row lies in the part about to be deleted. For
                    // example, cnt 150, delCount 50 and selection 120 give 100 <= 120, so the
                    // selection later moves to the last row.
                    if (lbTimeline.SelectedIndex >= 0)
                    {
                        if (cnt - delCount <= lbTimeline.SelectedIndex)
                        {
                            isAdd = true;
                        }
                    }

                    if (lbTimeline.Items.Count > 0)
                    {
                        for (int i = 0; i < delCount; i++)
                        {
                            lbTimeline.Items.RemoveAt(lbTimeline.Items.Count - 1);
                        }
                    }
                }

                int addCount = 0;
                // Tweets are walked from oldest to newest and each is inserted at row 0, so the
                // newest ends on top. On later updates (mAddTweetFirst false) they are queued
                // instead, and filtering waits until the flush.
                for (int i = startIndex; i >= endIndex; i--)
                {
                    if (App.isShutdownProcStart)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, "ツイート表示リスト更新処理(時系列ライブ)　シャットダウンのため終了");
                        return;
                    }

                    SettingInfo.GetInstance().GetFilterData(ref filter);
                    if (mAddTweetFirst)
                    {
                        if (CheckFilter(filter, timeline[i]) || CheckTagFilter(timeline[i]))
                        {
                            continue;
                        }

                        TweetControl tc = new TweetControl(TweetControl.TweetControlType.Tweet, false, mContextMenuTimeline);
                        tc.SetData(timeline[i]);

                        if (isKeywordSearching)
                        {
                            tc.HighlightKeyword(mKeywordSearchStateTimeline.mSearchKeyword);
                        }

                        lbTimeline.Items.Insert(0, tc);
                    }
                    else
                    {
                        mTweetListLive.Add(timeline[i]);      // ファイナライズで表示されていないツイートに追加
                        addCount++;                  // 一時格納したツイート数
                    }
                }

                // The number of tweets per tick is derived from the check interval. For example,
                // with 60 s and 50 queued: safetyTime 5, availableSecond 55, placeCounter 18, so
                // mTweetAddUnit = ceil(50/18) = 3. The guards keep availableSecond at 1 or more
                // and a non-positive unit at 1.
                if (addCount > 0)
                {
                    AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき更新 内部バッファへ格納したツイート数：" + addCount.ToString());

                    SettingInfo.ConfigData config = new SettingInfo.ConfigData();
                    SettingInfo.GetInstance().GetConfigData(ref config);

                    int timeLineCheckIntervalSec = (int)CommonProc.ConvHMSToTimeSpan(config.timeLineCheckIntervalFore).TotalSeconds;

                    // While a recording task exists, the longer background interval is used in
                    // place of the foreground one.
                    if (TwManagerTimeLine.IsExistRecordTask())      // 録画中の場合
                    {
                        timeLineCheckIntervalSec = (int)CommonProc.ConvHMSToTimeSpan(config.timeLineCheckIntervalBack).TotalSeconds;   // バック間隔に伸ばされる
                    }

                    int safetyTime = (int)(addCount * 0.1);                                             // 最低待ち時間
                    int availableSecond = timeLineCheckIntervalSec - safetyTime;                        // 最短追加可能待ち時間
                    if (availableSecond <= 0)
                    {
                        availableSecond = 1;
                    }
                    int placeCounter = (int)(availableSecond / 3.0);                                    // 3秒間隔

                    mTweetAddUnit = (int)Math.Ceiling((double)addCount / (double)placeCounter);         // 1回に表示するツイート数（逆算）

                    if (mTweetAddUnit <= 0)
                    {
                        mTweetAddUnit = 1;
                    }
                    AppLog.OutLog(AppLog.LogLevel.Debug, "つぶやき更新 タイマで1回に追加するツイート数：" + mTweetAddUnit.ToString());

                    // Due time 0 with an infinite period, so the callback fires once immediately
                    // and has no repeat period of its own.
                    mLiveTweetAddListTimer = new System.Threading.Timer(AddTweetLiveTimer, null, 0, System.Threading.Timeout.Infinite);
                }

                // Font size is only applied here when tweets were inserted directly rather than
                // queued.
                if (mAddTweetFirst)
                {
                    SetFontSize();
                }

                // With no default tag and status neither Playing nor Live, the hashtag-request
                // text is shown only when there are no display tags.
                if (string.IsNullOrEmpty(defaultHashTag) && mSvStatus != AppConst.SVStatus.Playing && string.IsNullOrEmpty(defaultHashTag) && mSvStatus != AppConst.SVStatus.Live)
                {
                    if (mDispTagList.Count == 0)
                    {
                        tblNoTweet.Text = Properties.Resources.Init1003;        // ハッシュタグ入力依頼
                        tblNoTweet.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    // Queued tweets count as content, so the zero-count message is held back while
                    // any are waiting.
                    if (lbTimeline.Items.Count == 0 && mTweetListLive.Count == 0)
                    {
                        tblNoTweet.Text = Properties.Resources.Init1001;      // 0件メッセージ
                        tblNoTweet.Visibility = System.Windows.Visibility.Visible;
                    }
                }

                // The selected row was deleted, so the selection moves to the last row; on an
                // empty list, SelectedIndex becomes -1.
                if (isAdd)
                {
                    lbTimeline.SelectedIndex = lbTimeline.Items.Count - 1;
                    if (lbTimeline.Items.Count > 0)
                    {
                        TweetControl tc = lbTimeline.Items[lbTimeline.Items.Count - 1] as TweetControl;
                        lbTimeline.ScrollIntoView(tc);
                        OutScrollIntoViewLog("UpdateTimeLineTweet(3)", lbTimeline.Items.Count - 1, tc);
                    }
                }
                else
                {
                    // Otherwise the kept selection is scrolled into view, or in Live status with
                    // no selection the view returns to the top row.
                    if (isCrIndex)
                    {
                        lbTimeline.ScrollIntoView(mSelectedItem);
                        OutScrollIntoViewLog("UpdateTimeLineTweet(No Scroll)", -1, mSelectedItem as TweetControl);
                    }
                    else
                    {
                        if (mSvStatus == AppConst.SVStatus.Live)
                        {
                            if (lbTimeline.Items.Count > 0)
                            {
                                lbTimeline.ScrollIntoView(lbTimeline.Items[0]);
                                OutScrollIntoViewLog("UpdateTimeLineTweet(TOP)", 0, lbTimeline.Items[0] as TweetControl);
                            }
                        }
                    }
                }
                // One-shot request: the top row is selected and shown, and the flag is cleared
                // even when the list is empty.
                if (mIsBtnApplyDownFlg)
                {
                    if (lbTimeline.Items.Count > 0)
                    {
                        ChangeControlSelect(lbTimeline, 0);
                        lbTimeline.ScrollIntoView(lbTimeline.Items[0]);
                        OutScrollIntoViewLog("UpdateTimeLineTweet(TOP2)", 0, lbTimeline.Items[0] as TweetControl);
                    }
                    mIsBtnApplyDownFlg = false;
                }

                // The filters and tag filters are re-applied to the list before the no-tweet label
                // is recalculated.
                UpdateFilter();

                UpdateTagFilter();

                UpdateTimelineNoTweetLabel();

                // From here on, new live tweets are queued for the timer instead of being inserted
                // at once.
                mAddTweetFirst = false;     // 一時格納OFF

                UpdateMenuEnabled(lbTimeline);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UpdateTimeLineTweet " + ex.ToString());
            }
        }

        /// <summary>
        /// ツイートの順番チェック
        /// </summary>
        /// <param name="lbox">対象リスト</param>
        /// <param name="tweet">追加するツイート</param>
        /// <returns>true:異常あり false:異常なし</returns>
        private bool CheckTweetItem(ListBox lbox, TweetControl tweet)
        {
            // Only the top row (row 0) is compared: the result is true when its id is equal to or
            // greater than the new tweet's id. An empty list gives false, and any exception is
            // swallowed, returning the value reached so far.
            bool isSame = false;
            try
            {
                if (lbox.Items.Count > 0)
                {
                    TweetControl tlast = (TweetControl)lbox.Items[0];
                    if (tlast != null)
                    {
                        if (tlast.TweetId >= tweet.TweetId)
                        {
                            isSame = true;
                        }
                    }
                }

                if (isSame)
                {
                    AppLog.OutLog(AppLog.LogLevel.Debug, string.Format("◇◇◇ツイートの時系列に問題有りの為、SKIP tweetId={0}, time={1}", tweet.TweetId, tweet.TweetTime));
                }
            }
            catch
            {

            }

            return isSame;
        }

        /// <summary>
        /// ツイート欄の０件ラベル
        /// </summary>
        private void UpdateTimelineNoTweetLabel()
        {
            try
            {
                // && binds tighter than ||, so this reads (Playing and one row) or zero rows: in
                // Playing, a single remaining row counts as empty.
                if (mSvStatus == AppConst.SVStatus.Playing && lbTimeline.Items.Count == 1 || lbTimeline.Items.Count == 0)
                {
                    // The hashtag-request text is shown only outside Playing, when hashtag 1
                    // display is on but mHashTag1 is empty, and the theme tag is either off or
                    // blank after trimming; otherwise the zero-count text is shown.
                    if ((mSvStatus != AppConst.SVStatus.Playing && mHashTag1DispOn && string.IsNullOrEmpty(mHashTag1)) && (!mThemeTagDispOn || string.IsNullOrEmpty(tbxAddTag.Text.Trim())))
                    {
                        tblNoTweet.Text = Properties.Resources.Init1003;        // ハッシュタグ入力依頼
                        tblNoTweet.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        tblNoTweet.Text = Properties.Resources.Init1001;      // 0件メッセージ
                        tblNoTweet.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    tblNoTweet.Text = string.Empty;
                    tblNoTweet.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UpdateTimelineNoTweetLabel " + ex.ToString());
            }
        }

        #region[ライブツイート格納先]

        /// <summary>
        /// ライブモードツイート格納タイマ　停止
        /// </summary>
        private void StopAddTweetLiveTimer()
        {
            try
            {
                // Change(-1, -1) stops further callbacks before disposal; the field is then set to
                // null, so a repeated call does nothing.
                if (mLiveTweetAddListTimer != null)
                {
                    mLiveTweetAddListTimer.Change(-1, -1);
                    mLiveTweetAddListTimer.Dispose();
                    mLiveTweetAddListTimer = null;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".StopAddTweetLiveTimer " + ex.ToString());
            }
        }

        #endregion
    }
}
