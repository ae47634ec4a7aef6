/*
 * Filters and redraws the timeline list from three tag-display switches, builds the timeline
 * context menu, updates theme tags stored with a recording, and runs keyword search over the
 * timeline items. ChangeTagOnOff saves the switches to settings. During playback or time shift it
 * then asks for a fresh load anchored at the newest post in mTweetList; otherwise it calls
 * UpdateTagFilter, which removes items that CheckTagFilter matches. Keyword search highlights
 * matching TweetControl items and steps from the current selection toward either end. When nothing
 * matches outside live mode, it requests another batch through RequestTweetDataToControl, and
 * SearchKeywordInUpdateTweet rebuilds the list from such a batch and searches again. The methods
 * share mKeywordSearchStateTimeline, mTagOnOffChanging, mTweetList and mPlayTagHistoryList.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using twitterAPforSV.Common;
using twitterAPforSV.Model;
using twitterAPforSV.UIControl;

namespace twitterAPforSV
{
    /// <summary>
    /// TweetDispWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TweetDispWindow : Window
    {
        // ---------------------------------------------------
        private void UpdateTagFilter()
        {
            // Removes timeline items that CheckTagFilter matches, keeps the selection on a
            // surviving item, and then sets the "no posts" label. It is called by ChangeTagOnOff
            // only when no reload was requested, after UpdateDispTagList has run.
            AppLog.OutLog(AppLog.LogLevel.Debug,
                 GetType().FullName + ".UpdateTagFilter");
            try
            {
                // Only the sequential view of a current-format record file is filtered here. Other
                // show modes, and old record files, return with the list untouched.
                if (
                  (mCurrentShowMode != AppConst.TweetShowMode.Sequential)
                  ||  (mIsOldRecFile)
                  ) return;

                // An empty display tag list clears every item and shows the Init1001 text instead
                // of running the filter.
                if (mDispTagList.Count == 0)
                {
                    lbTimeline.Items.Clear();
                    tblNoTweet.Text = Properties.Resources.Init1001;
                    tblNoTweet.Visibility = Visibility.Visible;
                    return;
                }
                // One TweetData is reused for every item, and only text and screenName are filled
                // in, so CheckTagFilter sees just those two fields.
                AppData.TweetData tweetData_ = new AppData.TweetData();

                // wasSelect lets the selection fall back to the first item when the removals push
                // the selected index below zero.
                bool wasSelect = false;
                if (lbTimeline.SelectedIndex >= 0)
                    wasSelect = true;

                int selIndex = GetCurrentListBox().SelectedIndex;
                // The loop walks backward so RemoveAt only shifts items that have already been
                // checked. Each removal at or above the selection moves selIndex down by one.
                // Example: items 0 to 4 with 3 selected, and items 3 and 1 removed; at i=3
                // selIndex becomes 2, at i=1 it becomes 1, which is the old item 2.
                for (int i = lbTimeline.Items.Count - 1; i >= 0; i--)
                {
                    TweetControl item
                        = lbTimeline.Items[i] as TweetControl;
                    tweetData_.text = item.TweetContent;
                    tweetData_.screenName = item.UserId;
                    // Dummy items stay in the list even when the filter matches them.
                    if ((CheckTagFilter(tweetData_))
                        && (!item.IsDummy()))
                    {
                        lbTimeline.Items.RemoveAt(i);
                        if (selIndex >= i)
                            selIndex--;
                    }
                }

                // If the selected item was at index 0 and was removed, selIndex is -1 here, and
                // the first remaining item is selected instead.
                if ((wasSelect) && (selIndex == -1)
                 && (lbTimeline.Items.Count > 0))
                    selIndex = 0;
                ;
                if (selIndex >= 0)
                {
                    ChangeControlSelect(lbTimeline, selIndex);
                    lbTimeline.ScrollIntoView(lbTimeline.Items[selIndex]);
                }

                // Outside playback an empty list goes to UpdateTimelineNoTweetLabel. During
                // playback a single remaining item counts as empty, because playback keeps a
                // trailing empty-data item in the list (see SetTimelineEmptyData in
                // SearchKeywordInUpdateTweet).
                if (
                      (lbTimeline.Items.Count == 0)
                   && (mSvStatus != AppConst.SVStatus.Playing))
                {
                    AppLog.OutLog(AppLog.LogLevel.Debug,
                        GetType().FullName
                        + ".UpdateTagFilter [つぶやき無し表示]録画再生時以外でつぶやきリストが空");
                    UpdateTimelineNoTweetLabel();
                }
                else if (
                        (lbTimeline.Items.Count == 1)
                     && (mSvStatus == AppConst.SVStatus.Playing))
                {
                    AppLog.OutLog(AppLog.LogLevel.Debug,
                        GetType().FullName
                        + ".UpdateTagFilter [つぶやき無し表示]録画再生時でつぶやきリストが空");
                    //録画再生中でつぶやきが見つからなかった
                    tblNoTweet.Text = Properties.Resources.Init1002;
                    tblNoTweet.Visibility = Visibility.Visible;
                }
                else
                {
                    // Any other count hides the label, including an empty list while playback is
                    // running.
                    tblNoTweet.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error,
                    GetType().FullName + ".UpdateTagFilter " + ex.ToString());
            }
        }

        // ---------------------------------------------------
        private void mMenuOpenTagHistory_Click(
              object sender, RoutedEventArgs e)
        {
            // The menu entry reuses the tag history button handler. Exceptions are logged here and
            // are not passed on to WPF.
            try
            {
                btnThemeTagHistory_Click(sender, e);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error,
                    GetType().FullName + ".mMenuOpenTagHistory_Click "
                     + ex.ToString());
            }
        }
        // ---------------------------------------------------
        private void mMenuClearThemeTag_Click(
              object sender, RoutedEventArgs e)
        {
            try
            {
                // The menu entry reuses the clear button's handler, so both entry points clear the
                // theme tag the same way.
                btnThemeTagClear_Click(sender, e);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error,
                    GetType().FullName + ".mMenuClearThemeTag_Click "
                     + ex.ToString());
            }
        }
        private void mMenuTagOnAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An item that is already checked means its combination is active, so the click
                // does nothing. "All" turns on both channel tags and the theme tag.
                if (mMenuTagOnAll.IsChecked)
                    return;
                ChangeTagOnOff(true, true, true);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error,
                    GetType().FullName + ".mMenuTagOnAll_Click " + ex.ToString());
            }
        }

        private void mMenuTagOnChannelOnly_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // "Channel only" turns on both channel tags and turns the theme tag off.
                if (mMenuTagOnChannelOnly.IsChecked)
                    return;
                ChangeTagOnOff(true, true, false);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error,
                    GetType().FullName + ".mMenuTagOnChannelOnly_Click " + ex.ToString());
            }
        }
        private void mMenuTagOnThemeOnly_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // "Theme only" turns both channel tags off and leaves only the theme tag on.
                if (mMenuTagOnThemeOnly.IsChecked)
                    return;
                ChangeTagOnOff(false, false, true);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error,
                    GetType().FullName + ".mMenuTagOnThemeOnly_Click " + ex.ToString());
            }
        }
        /// <summary>
        /// Applies a new combination of the three tag-display switches. It saves them to settings,
        /// reloads posts or filters locally depending on mSvStatus, and then refreshes icons, menu
        /// checks and the main window's tag display.
        /// </summary>
        private void ChangeTagOnOff(bool hashTag1On, bool hashTag2On, bool themeTagOn)
        {
            string log = string.Format("hashTag1={0}, hashTag2={1}, themeTag={2}",
                       hashTag1On.ToString(), hashTag2On.ToString(), themeTagOn.ToString());
            // mTagOnOffChanging drops any call made while another change is in progress; the call
            // is not queued. Every return inside the delegate clears the flag first.
            if (mTagOnOffChanging)
            {
                AppLog.OutLog(AppLog.LogLevel.Info, "ChangeTagOnOff Start-End 他で処理中のため何もしない " + log);
                return;
            }

            // The work runs through the window's Dispatcher at Loaded priority, and Invoke waits
            // until the delegate finishes.
            Dispatcher.Invoke(() =>
            {
                try
                {
                    mTagOnOffChanging = true;
                    AppLog.OutLog(AppLog.LogLevel.Info, "ChangeTagOnOff Start " + log);

                    // An unchanged combination returns before anything is saved or redrawn.
                    if ((mHashTag1DispOn == hashTag1On) && (mHashTag2DispOn == hashTag2On) && (mThemeTagDispOn == themeTagOn))
                    {
                        AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName
                            + ".ChangeTagOnOff 現在の設定と変わらないので処理しない");
                        AppLog.OutLog(AppLog.LogLevel.Info, "ChangeTagOnOff End (更新無し)");
                        mTagOnOffChanging = false;
                        return;
                    }


                    SettingInfo.ConfigData conf = new SettingInfo.ConfigData();
                    // In playback or time shift, a tweet request that is still being processed
                    // blocks the change. Settings stay untouched, so a second load is not stacked
                    // on the first.
                    if ((mSvStatus == AppConst.SVStatus.Playing)
                        || (mSvStatus == AppConst.SVStatus.TimeShift))
                    {
                        if (mRequestTweetProcessing)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Info, "ChangeTagOnOff End (更新無し 要求処理中)");
                            mTagOnOffChanging = false;
                            return;
                        }
                    }

                    // The settings are read, changed and saved under SettingInfoMutex so the three
                    // flags are written together. The error code from Save is only logged and does
                    // not stop the change.
                    using (SettingInfoMutex a = new SettingInfoMutex())
                    {
                        SettingInfo.GetInstance().GetConfigData(ref conf);
                        conf.visibleChannelTag = hashTag1On;
                        conf.visibleChannelTag2 = hashTag2On;
                        conf.visibleThemeTag = themeTagOn;
                        SettingInfo.GetInstance().SetConfigData(ref conf);
                        AppConst.ErrCode err = SettingInfo.GetInstance().Save();

                        AppLog.OutLog(AppLog.LogLevel.Info, "ChangeTagOnOff タグON/OFF情報書き込み完了 err=" + err.ToString());
                    }

                    bool isSkipUpdateTagFilter = false;

                    if ((mSvStatus == AppConst.SVStatus.Playing)
                        || (mSvStatus == AppConst.SVStatus.TimeShift))
                    {
                        // The load is anchored at the time of the last entry in mTweetList.
                        // mPlayTime is used only when that list is empty.
                        DateTime pastTime = mPlayTime;   //mPlayTimeにはつぶやきリストの最新のつぶやきの時刻が入ってないため
                        if (mTweetList.Count > 0)
                        {
                            pastTime = mTweetList.Last().time;
                        }

                        //タグ切り替えは今表示している画面から切り替えを行う
                        AppLog.OutLog(AppLog.LogLevel.Info,
                            "時間指定でつぶやき読み込み処理（強制読み込み指示)");
                        // The new flags are saved before this forced request is made. If the
                        // request is refused, the block below writes the unchanged in-memory flags
                        // back, so the stored settings match what is shown again.
                        bool ret = RequestTweetDataToControl(true, pastTime, 0, true, true);
                        if (!ret)
                        {
                            using (SettingInfoMutex b = new SettingInfoMutex())
                            {
                                SettingInfo.GetInstance().GetConfigData(ref conf);
                                conf.visibleChannelTag = mHashTag1DispOn;
                                conf.visibleChannelTag2 = mHashTag2DispOn;
                                conf.visibleThemeTag = mThemeTagDispOn;
                                SettingInfo.GetInstance().SetConfigData(ref conf);
                                AppConst.ErrCode err = SettingInfo.GetInstance().Save();
                                AppLog.OutLog(AppLog.LogLevel.Info, "ChangeTagOnOff タグON/OFF情報(戻し)書き込み完了 err=" + err.ToString());
                            }
                            AppLog.OutLog(AppLog.LogLevel.Info,
                                "ChangeTagOnOff End (更新無し 設定変更戻し)");
                            mTagOnOffChanging = false;
                            return;
                        }

                        // A request that was accepted reloads the list itself, so the local
                        // UpdateTagFilter pass is skipped.
                        isSkipUpdateTagFilter = true;
                    }

                    // The in-memory flags change only here, after the save and any reload request
                    // have succeeded.
                    mHashTag1DispOn = hashTag1On;
                    mHashTag2DispOn = hashTag2On;
                    mThemeTagDispOn = themeTagOn;
                    if (mHashTag1DispOn)
                        imgHashTagOn.Source = mMainWnd.dwTagDispOn.Source;
                    else
                        imgHashTagOn.Source = mMainWnd.dwTagDispOff.Source;

                    // The second channel tag has two icons. HD resolution uses imgHashTag2HOn;
                    // every other resolution uses imgHashTag2VOn.
                    if (mHashTag2DispOn)
                    {
                        if (mReso == AppConst.DisplayResolutionType.HD)
                            imgHashTag2HOn.Source = mMainWnd.dwTagDispOn.Source;
                        else
                            imgHashTag2VOn.Source = mMainWnd.dwTagDispOn.Source;
                    }
                    else
                    {
                        if (mReso == AppConst.DisplayResolutionType.HD)
                            imgHashTag2HOn.Source = mMainWnd.dwTagDispOff.Source;
                        else
                            imgHashTag2VOn.Source = mMainWnd.dwTagDispOff.Source;
                    }

                    if (mThemeTagDispOn)
                        imgThemeTagOn.Source = mMainWnd.dwTagDispOn.Source;
                    else
                        imgThemeTagOn.Source = mMainWnd.dwTagDispOff.Source;

                    // UpdateDispTagList runs before UpdateTagFilter, which reads mDispTagList.
                    UpdateMenuTagOnOff();
                    UpdateDispTagList();

                    if (!isSkipUpdateTagFilter)
                        UpdateTagFilter();

                    // Live and time shift pass the two tag strings to the main window. Playback
                    // instead builds a RecordTagInfo from the current tags and a copy of
                    // mPlayTagHistoryList.
                    if ((mSvStatus == AppConst.SVStatus.Live)
                        || (mSvStatus == AppConst.SVStatus.TimeShift))
                    {
                        mMainWnd.UpdateDisplayHashTag(mHashTag1, mHashTag2);
                    }
                    else if (mSvStatus == AppConst.SVStatus.Playing)
                    {
                        SettingInfo.RecordTagInfo tagInfo = new SettingInfo.RecordTagInfo();
                        tagInfo.hashTag = mHashTag1;
                        tagInfo.hashTag2.presentTag = mHashTag2;
                        tagInfo.tagList = new System.Collections.Generic.List<SettingInfo.TagHistory>(mPlayTagHistoryList);
                        mMainWnd.UpdateDisplayHashTag(tagInfo);
                    }

                    AppLog.OutLog(AppLog.LogLevel.Info, "ChangeTagOnOff End");
                    mTagOnOffChanging = false;
                }
                catch (Exception ex)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error,
                        GetType().FullName + ".ChangeTagOnOff Invoke " + ex.ToString());
                }

            }, System.Windows.Threading.DispatcherPriority.Loaded);
        }
        private void UpdateMenuTagOnOff()
        {
            // Sets the three radio-like menu checks from the current switches. If a second channel
            // tag exists and its switch differs from the first, no menu entry fits, so all three
            // are cleared.
            if ((!string.IsNullOrEmpty(mHashTag2)) && (mHashTag1DispOn != mHashTag2DispOn))
            {
                mMenuTagOnAll.IsChecked = false;
                mMenuTagOnChannelOnly.IsChecked = false;
                mMenuTagOnThemeOnly.IsChecked = false;
                return;
            }

            // Otherwise the second channel switch is not read. Channel tag 1 plus theme checks
            // "All", channel tag 1 alone checks "Channel only", theme alone checks "Theme only",
            // and neither clears all three. Example: channel on, theme off gives "Channel only".
            if ((mHashTag1DispOn) && (mThemeTagDispOn))
            {
                mMenuTagOnAll.IsChecked = true;
                mMenuTagOnChannelOnly.IsChecked = false;
                mMenuTagOnThemeOnly.IsChecked = false;
            }
            else if (mHashTag1DispOn)
            {
                mMenuTagOnAll.IsChecked = false;
                mMenuTagOnChannelOnly.IsChecked = true;
                mMenuTagOnThemeOnly.IsChecked = false;
            }
            else if (mThemeTagDispOn)
            {
                mMenuTagOnAll.IsChecked = false;
                mMenuTagOnChannelOnly.IsChecked = false;
                mMenuTagOnThemeOnly.IsChecked = true;
            }
            else
            {
                mMenuTagOnAll.IsChecked = false;
                mMenuTagOnChannelOnly.IsChecked = false;
                mMenuTagOnThemeOnly.IsChecked = false;
            }
        }
        private void menuTagInTweet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The header is either a user id or a hashtag, set in mContextMenuTimeline_Opened,
                // and it is added as a theme tag.
                MenuItem item = sender as MenuItem;
                if (item == null) return;

                AddThemeTag((string)item.Header);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error,
                    GetType().FullName + ".menuTagInTweet_Click" + ex.ToString());
            }
        }
        private void mContextMenuTimeline_Opened(object sender, RoutedEventArgs e)
        {
            try
            {
                // The remote-control flag lasts for one opening. It hides reply, retweet, both
                // favorites menus and the first Separator, then resets, so the next opening shows
                // them again.
                if (mIsTvRemoteControlClick)
                {
                    mIsTvRemoteControlClick = false;
                    mMenuReply.Visibility = Visibility.Collapsed;
                    mMenuReTweet.Visibility = Visibility.Collapsed;
                    for (int i = 0; i < mMenuRegistFavorites.Length; i++)
                    {
                        mMenuRegistFavorites[i].Visibility = Visibility.Collapsed;
                    }
                    for (int i = 0; i < mMenuBrowseFavorites.Length; i++)
                    {
                        mMenuBrowseFavorites[i].Visibility = Visibility.Collapsed;
                    }
                    // Only the first Separator in the menu is toggled; the loop stops there.
                    for (int i = 0; i < mContextMenuTimeline.Items.Count; i++)
                    {
                        if (mContextMenuTimeline.Items[i].GetType() == typeof(Separator))
                        {
                            Separator sep = mContextMenuTimeline.Items[i] as Separator;
                            sep.Visibility = Visibility.Collapsed;
                            break;
                        }
                    }
                }
                else
                {
                    mMenuReply.Visibility = Visibility.Visible;
                    mMenuReTweet.Visibility = Visibility.Visible;
                    for (int i = 0; i < mMenuRegistFavorites.Length; i++)
                    {
                        mMenuRegistFavorites[i].Visibility = Visibility.Visible;
                    }
                    for (int i = 0; i < mMenuBrowseFavorites.Length; i++)
                    {
                        mMenuBrowseFavorites[i].Visibility = Visibility.Visible;
                    }
                    for (int i = 0; i < mContextMenuTimeline.Items.Count; i++)
                    {
                        if (mContextMenuTimeline.Items[i].GetType() == typeof(Separator))
                        {
                            Separator sep = mContextMenuTimeline.Items[i] as Separator;
                            sep.Visibility = Visibility.Visible;
                            break;
                        }
                    }

                }
                // The theme tag submenu is rebuilt on every opening. The selected post's user id
                // comes first, then each of its hashtags, and each entry is wired to
                // menuTagInTweet_Click.
                mMenuSelectThemeTag.Items.Clear();
                TweetControl control = lbTimeline.SelectedItem as TweetControl;
                if (control != null)
                {
                    //アカウント名メニューを追加
                    MenuItem menuAcc = new MenuItem();
                    menuAcc.Header = control.UserId;
                    menuAcc.Click += new RoutedEventHandler(menuTagInTweet_Click);
                    mMenuSelectThemeTag.Items.Add(menuAcc);
                    //ハッシュタグをツイートメニューに登録
                    System.Collections.Generic.List<string> lTags
                        = control.GetHashTagList();
                    foreach (string tag in lTags)
                    {
                        MenuItem menuItem = new MenuItem();
                        menuItem.Header = tag;
                        menuItem.Click += new RoutedEventHandler(menuTagInTweet_Click);
                        mMenuSelectThemeTag.Items.Add(menuItem);
                    }
                }
                // The submenu is always disabled during playback, and in other states it is
                // disabled when no entry was added because nothing is selected.
                if (mSvStatus == AppConst.SVStatus.Playing)
                {
                    mMenuSelectThemeTag.IsEnabled = false;
                }
                else if ((mMenuSelectThemeTag.Items.Count == 0))
                {
                    mMenuSelectThemeTag.IsEnabled = false;
                }
                else
                {
                    mMenuSelectThemeTag.IsEnabled = true;
                }

                // mMenuHideId[0] is only disabled here when the list is empty; it is not
                // re-enabled in this method.
                if (lbTimeline.Items.Count == 0)
                {
                    mMenuHideId[0].IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error,
                    GetType().FullName + ".mContextMenuTimeline_Opened "
                    + ex.ToString());
            }
        }

        private void tbxAddTag_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        // ---------------------------------------------------
        private void imgTwitterBird_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the service's home page through ShowBrowser. A failure is logged at Fatal
                // level.
                ShowBrowser("https://twitter.com/");
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Fatal,
                    GetType().FullName + ".imgTwitterBird_MouseLeftButtonDown "
                    + ex.ToString());
            }
        }
        // ---------------------------------------------------
        private AppConst.ErrCode SetRecordPlayThemeTag(
            SettingInfo.TagHistory tagData, bool isUse)
        {
            // Sets the use flag of one theme tag in the tag file of the recording at mPlaySvdPath,
            // writes the file back, and refreshes the playback tag display.
            SettingInfo.RecordTagInfo tagInfo = new SettingInfo.RecordTagInfo();

            // A missing path returns Warning without loading anything.
            if (string.IsNullOrEmpty(mPlaySvdPath))
            {
                //録画停止後の場合、mPlaySvdPathは空
                return AppConst.ErrCode.Warning;
            }

            TwManagerTimeLine mgr = new TwManagerTimeLine();
            AppConst.ErrCode err
                = mgr.LoadRecordTag(mPlaySvdPath, ref tagInfo);
            if (err != AppConst.ErrCode.NoError)
                return err;

            bool find = false;
            // Tags are matched by exact string equality on themeTag, and only the first match is
            // used. A flag that already equals isUse returns NoError without writing the file. A
            // changed entry also gets the current time as lastUseDate.
            for (int i = 0; i < tagInfo.tagList.Count(); i++)
            {
                if (tagInfo.tagList[i].themeTag == tagData.themeTag)
                {
                    if (tagData.useFlag == isUse)
                        return AppConst.ErrCode.NoError;
                    tagData.useFlag = isUse;
                    tagData.lastUseDate = DateTime.Now;
                    tagInfo.tagList[i] = tagData;
                    find = true;
                    break;
                }
            }

            // A tag that is not in the file returns Warning, and nothing is written.
            if (!find)
                return AppConst.ErrCode.Warning;

            // If the write fails, the error is logged and returned, but the in-memory list and the
            // display are still updated from tagInfo.
            err = mgr.UpdateUseRecordTag(mPlaySvdPath, tagInfo);
            if (err != AppConst.ErrCode.NoError)
            {
                AppLog.OutLog(AppLog.LogLevel.Error,
                    GetType().FullName + ".SetRecordPlayThemeTag 録画用テーマタグファイル更新失敗 "
                    + err.ToString());
            }

            mPlayTagHistoryList = tagInfo.tagList;
            UpdateThemeTagForPlay();
            mMainWnd.UpdateDisplayHashTag(tagInfo);
            return err;
        }

        // ---------------------------------------------------
        private void UpdateThemeTagForPlay()
        {
            // Runs only during playback. It joins the theme tags whose useFlag is set, walking
            // from the end of mPlayTagHistoryList, with one space between tags. Example: [a used,
            // b unused, c used] gives "c a ".
            if (mSvStatus == AppConst.SVStatus.Playing)
            {
                string tags = string.Empty;
                for (int i = mPlayTagHistoryList.Count - 1; i >= 0; i--)
                {
                    if (mPlayTagHistoryList[i].useFlag)
                        tags += (mPlayTagHistoryList[i].themeTag + " ");
                }
                // Outside the sequential view the string is built but not applied.
                if (mCurrentShowMode != AppConst.TweetShowMode.Sequential)
                    return;

                tbxAddTag.IsEnabled = true;
                // TrimEnd removes the trailing space before the tags go to the add-tag box.
                SetAddThemeTag(tags.TrimEnd());
                UpdateDispTagList();
            }
        }
        // ---------------------------------------------------
        private void gdTimelineTab_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A click on the tab area makes the add-tag box unfocusable. tbxAddTag_MouseEnter
                // makes it focusable again when the pointer returns.
                tbxAddTag.Focusable = false;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error,
                    GetType().FullName + ".gdTimelineTab_MouseDown "
                    + ex.ToString());
            }
        }
        // ---------------------------------------------------
        private void tbxAddTag_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                tbxAddTag.Focusable = true;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error,
                    GetType().FullName + ".gdTimelineTab_MouseDown "
                    + ex.ToString());
            }
        }
        private void ClearSearchKeywordTimeline(bool isClearKeyword)
        {
            // Always ends the search and its animation. Only when isClearKeyword is set does it
            // also reset the keyword, the found position and the search box text.
            mKeywordSearchStateTimeline.IsSearching = false;

            if (isClearKeyword)
            {
                // Highlights are cleared only in the sequential view and only when a keyword was
                // set.
                if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
                {
                    if (!string.IsNullOrEmpty(mKeywordSearchStateTimeline.mSearchKeyword))
                    {
                        //タイムラインのつぶやきハイライトを解除
                        for (int i = 0; i < lbTimeline.Items.Count; i++)
                        {
                            TweetControl ctrl = lbTimeline.Items[i] as TweetControl;
                            ctrl.ClearHighlight();
                        }
                    }
                }

                mKeywordSearchStateTimeline.mSearchKeyword = string.Empty;
                mKeywordSearchStateTimeline.IsChanged = false;
                mKeywordSearchStateTimeline.IsSvdPlayed = false;
                mKeywordSearchStateTimeline.mSvdFilePath = string.Empty;
                mKeywordSearchStateTimeline.mFindIndex = -1;
                mKeywordSearchStateTimeline.mFindTweetControl = null;

                tbxSearchKeyword.Text = string.Empty;
            }

            StopSearchAnimation();
        }

        /// <summary>
        /// Handles a batch of posts loaded for keyword search. If no post in the batch contains the
        /// keyword, it requests the next batch. If one does, it replaces the timeline with the
        /// batch and continues the search. It returns whether the batch had a hit.
        /// </summary>
        private bool SearchKeywordInUpdateTweet(AppData.SearchTweetData srchTweetData)
        {
            bool bFind = false;

            bool isPast = false;
            // isPast is taken from the batch and decides both which end the next request starts
            // from and which direction the search runs.
            if (srchTweetData.PlaySearchTweetIDPast())
                isPast = true;
            try
            {
                // Only the current channel's posts are copied and searched.
                List<AppData.TweetData> tweetData_ = new List<AppData.TweetData>(srchTweetData.channelData[(int)srchTweetData.currentChannelNo].tweetData);

                //更新検索でキーワードがヒットするか調べる
                foreach (AppData.TweetData td in tweetData_)
                {
                    List<CommonProc.HitPosition> ret
                        = CommonProc.SearchKeyword(td.text, mKeywordSearchStateTimeline.mSearchKeyword,
                                CommonProc.SearchOption.DEFAULT_SERCH_OPT);
                    if (ret.Count > 0)
                    {
                        bFind = true;
                        break;
                    }
                }

                //見つからない場合は次を検索する
                if (!bFind)
                {
                    // For a past search the next request starts from the first post's id with
                    // isNext false; otherwise it starts from the last post's id with isNext true.
                    ulong TweetID = tweetData_[0].id;
                    bool isNext = false;
                    if (!isPast)
                    {
                        TweetID = tweetData_[tweetData_.Count - 1].id;
                        isNext = true;
                    }
                    AppLog.OutLog(AppLog.LogLevel.Debug, "キーワード検索、つぶやき更新リストに見つからなかった");
                    // A refused request ends the search and shows the Info1003 auto-hiding
                    // message.
                    if (!RequestTweetDataToControl(false, DateTime.MinValue, TweetID, isNext))
                    {
                        mKeywordSearchStateTimeline.IsSearching = false;
                        StopSearchAnimation();
                        new AutoHideMessageWindow(Properties.Resources.Info1003, 3) { Owner = this }.ShowDialog();
                    }
                    return bFind;
                }

                //つぶやきリストから
                AppLog.OutLog(AppLog.LogLevel.Debug, "キーワード検索、つぶやき更新リストに見つかった");
                // On a hit, mTweetList is emptied and refilled from the batch, and every existing
                // TweetControl is removed.
                mTweetList.Clear();
                MargeTweetList(srchTweetData);

                //一旦作ったTweetControlを全て削除
                lbTimeline.Items.Clear();

                string fontSize = CommonProc.GetFontSizeString(mReso, mMainWnd.mSvWindowMode);
                //逆順に追加
                for (int i = tweetData_.Count - 1; i >= 0; i--)
                {
                    TweetControl tweet2 = null;
                    if (mSvStatus == AppConst.SVStatus.TimeShift)
                    {
                        tweet2 = new TweetControl(TweetControl.TweetControlType.Tweet, false, mContextMenuTimeline);
                    }
                    else //キーワード検索ではここに来ないためTvRemoteControlClickは無視
                    {
                        tweet2 = new TweetControl(TweetControl.TweetControlType.TweetPlay, false, mContextMenuTimeline);
                    }
                    tweet2.SetData(tweetData_[i]);
                    tweet2.SetFontSize(fontSize);
                    tweet2.HighlightKeyword(mKeywordSearchStateTimeline.mSearchKeyword);
                    lbTimeline.Items.Insert(0, tweet2);
                }

                // Playback adds a trailing empty-data item, so the last real post is at Count - 2.
                if (mSvStatus == AppConst.SVStatus.Playing)
                {
                    SetTimelineEmptyData(lastAdd: true);
                }

                // A past search selects the first post and searches toward higher indices.
                // Otherwise the last real post is selected and the search runs toward lower
                // indices. isTargetSelected is true in both cases, so the selected post itself is
                // checked first.
                if (isPast)
                {
                    lbTimeline.SelectedIndex = 0;
                }
                else
                {
                    if (mSvStatus == AppConst.SVStatus.Playing)
                        lbTimeline.SelectedIndex = lbTimeline.Items.Count - 2;
                    else
                        lbTimeline.SelectedIndex = lbTimeline.Items.Count - 1;
                }
                SearchKeywordTimeline(mKeywordSearchStateTimeline.mSearchKeyword, isPast, true);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error,
                    this.GetType().FullName + ". " + ex.ToString());
            }
            return bFind;
        }

        private void OutScrollIntoViewLog(string method, int index, TweetControl control)
        {
        }

        //キーワード検索処理
        private void SearchKeywordTimeline(string keyword, bool isNext, bool isTargetSelected)
        {
            // Runs on the list's dispatcher. It highlights the keyword, finds the next highlighted
            // item from the selection in the given direction, and loads another batch when none is
            // found outside live mode.
            lbTimeline.Dispatcher.Invoke(() =>
            {
                try
                {
                    // An empty timeline ends the call before any search state changes.
                    if (IsEmptyTimelineList()) return;

                    //検索中の2度目の発動は違うキーワードでの発動のみ許可
                    if (mKeywordSearchStateTimeline.IsSearching)
                    {
                        if (!keyword.Trim().Equals(mKeywordSearchStateTimeline.mSearchKeyword))
                            return;
                    }

                    bool isSearching = mKeywordSearchStateTimeline.IsSearching;
                    if (!isSearching)
                    {
                        StartSearchAnimation();
                    }

                    keyword = keyword.Trim();
                    // A changed keyword first clears the previous highlights on every item.
                    if (mKeywordSearchStateTimeline.mSearchKeyword.Length > 0)
                    {
                        if (!mKeywordSearchStateTimeline.mSearchKeyword.Equals(keyword))
                        {
                            //前回のキーワードのハイライトを解除
                            for (int i = 0; i < lbTimeline.Items.Count; i++)
                            {
                                TweetControl tmp_ctrl = lbTimeline.Items[i] as TweetControl;
                                tmp_ctrl.ClearHighlight();
                            }
                        }

                    }
                    // An all-blank keyword clears the stored keyword and stops the animation
                    // without searching.
                    if (keyword.Length == 0)
                    {
                        mKeywordSearchStateTimeline.mSearchKeyword = string.Empty;
                        StopSearchAnimation();
                        return;
                    }

                    // A new keyword highlights every item and forces isTargetSelected, so the
                    // selected item can be the first hit.
                    if (!mKeywordSearchStateTimeline.mSearchKeyword.Equals(keyword))
                    {
                        //新規キーワード検索
                        isTargetSelected = true; //選択アイテムも検索対象とする
                        //検索する文字列のハイライトを行う
                        for (int i = 0; i < lbTimeline.Items.Count; i++)
                        {
                            TweetControl ctrl = lbTimeline.Items[i] as TweetControl;
                            ctrl.HighlightKeyword(keyword);
                        }
                    }
                    mKeywordSearchStateTimeline.IsSearching = true;
                    mKeywordSearchStateTimeline.mSearchKeyword = keyword;

                    int selectIndex = lbTimeline.SelectedIndex;

                    int findIndex = -1;
                    // With no selection the scan starts at index 0.
                    if (selectIndex == -1)
                    {
                        selectIndex = 0;
                    }

                    // Without isTargetSelected the scan skips the selected item. Example: with
                    // item 4 selected, a forward scan starts at 5 and a backward scan starts at 3.
                    // If there was no selection, a backward scan starts at -1 and checks nothing.
                    if (isNext)
                    {
                        if (!isTargetSelected)
                            selectIndex++;
                        for (int i = selectIndex; i < lbTimeline.Items.Count; i++)
                        {
                            TweetControl ctrl = lbTimeline.Items[i] as TweetControl;
                            if (ctrl.IsHighlight())
                            {
                                findIndex = i;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (!isTargetSelected)
                            selectIndex--;
                        for (int i = selectIndex; i >= 0; i--)
                        {
                            TweetControl ctrl = lbTimeline.Items[i] as TweetControl;
                            if (ctrl.IsHighlight())
                            {
                                findIndex = i;
                                break;
                            }
                        }
                    }

                    mKeywordSearchStateTimeline.mFindIndex = findIndex;
                    // A hit selects and scrolls to the item, then ends the search state and the
                    // animation.
                    if (findIndex >= 0)
                    {
                        mKeywordSearchStateTimeline.mFindTweetControl
                                = lbTimeline.Items[findIndex] as TweetControl;

                        AppLog.OutLog(AppLog.LogLevel.Info, ".SearchKeywordTimeline "
                            + String.Format("◆スクロール開始◆\r\n   Keyword={0}, {1}, \r\n   選択ツイート(index={2},time={3}, tweet={4})",
                                mKeywordSearchStateTimeline.mSearchKeyword,
                                (isSearching ? "再検索" : "初回検索"),
                                findIndex,
                                mKeywordSearchStateTimeline.mFindTweetControl.TweetTime.ToString(),
                                mKeywordSearchStateTimeline.mFindTweetControl.TweetContent));

                        ChangeControlSelect(lbTimeline, findIndex);

                        lbTimeline.ScrollIntoView(lbTimeline.Items[findIndex]);

                        //取得が完了した段階でフラグを倒す
                        mKeywordSearchStateTimeline.IsSearching = false;
                        StopSearchAnimation();
                    }
                    else //現在のつぶやきリストで終り場合は次のつぶやき読み込みを行う
                    {
                        // In live mode no more posts can be requested, so the search ends with the
                        // keyword kept and the Info1003 message is shown.
                        if (mSvStatus == AppConst.SVStatus.Live)
                        {
                            ClearSearchKeywordTimeline(isClearKeyword: false);
                            new AutoHideMessageWindow(Properties.Resources.Info1003, 3) { Owner = this }.ShowDialog();
                        }
                        else
                        {
                            bool ret = false;
                            // When isNext is true, loading starts from the last post's id toward the
                            // past. Otherwise it starts from the first post's id with isNext set.
                            // Both requests are forced past the duplicate-request check.
                            if (isNext)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Info, "ツイートロード指示　キーワード検索処理（過去）");
                                ret = RequestTweetDataToControl(
                                    false, DateTime.MinValue, mTweetList[mTweetList.Count - 1].id, isNext: false, forceRead: true);
                            }
                            else
                            {
                                AppLog.OutLog(AppLog.LogLevel.Info, "ツイートロード指示　キーワード検索処理（未来）");
                                ret = RequestTweetDataToControl(
                                    false, DateTime.MinValue, mTweetList[0].id, isNext: true, forceRead: true);
                            }
                            // After an accepted request, IsSearching stays true and the animation
                            // keeps running while the load is pending. A refused request ends the
                            // search with the keyword kept.
                            if (!ret)
                            {
                                ClearSearchKeywordTimeline(isClearKeyword: false);
                                new AutoHideMessageWindow(Properties.Resources.Info1003, 3) { Owner = this }.ShowDialog();
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error,
                        this.GetType().FullName + ".SearchKeywordTimeline " + ex.ToString());
                }
            });

        }
    }
}
