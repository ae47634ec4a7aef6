/*
 * Handles the tweet window's show-mode tabs, window state, context-menu commands and the hashtag
 * data for a file being played. The current mode lives in mCurrentShowMode, but only
 * tbDispMode_SelectionChanged assigns it. The two ChangeShowModeTab overloads just select tab
 * items, and that handler then updates the arrows, panels, scrolling and the library's view mode.
 * Font and hide-filter commands read the shared SettingInfo singleton inside a SettingInfoMutex,
 * write the change back and save it. Reply, retweet, favorite and delete commands go through
 * singleton managers and report failures through mMainWnd.DispError, and most first return early
 * while mMainWnd.IsLockMsg() is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using twitterAPforSV.Common;
using System.Windows.Interop;
using twitterAPforSV.Control;
using System.Drawing;
using twitterAPforSV.UIControl;
using twitterAPforSV.Model;

namespace twitterAPforSV
{
    /// <summary>
    /// TweetDispWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TweetDispWindow : Window
    {
        #region 公開メソッド
        /// <summary>
        /// filePlay()時にディスプレイに送ったパラメータを記録し、特定タイミングで呼び出してディスプレイに送る用
        /// </summary>
        /// <param name="svdPath"></param>
        public void UpdateHashTagForPlaying(string svdPath)
        {
            // Reset on every call, because only the Err0003 branch below sets it again; otherwise
            // a flag from the previously played file would remain.
            mIsOldRecFile = false;

            // RecordTagInfo is a struct-like holder that LoadRecordTag overwrites through its ref
            // parameter, so the fields read below come from that call even when it reports an
            // error.
            SettingInfo.RecordTagInfo recordTagInfo = new SettingInfo.RecordTagInfo();
            // タグ情報取得
            AppConst.ErrCode errCode = TwManagerTimeLine.GetInstance().LoadRecordTag(svdPath, ref recordTagInfo);
            // Err0003 is not logged. It only marks the file as the older single-tag format, so the
            // code further down takes the program/station-only path. Any other error is logged,
            // and processing continues with whatever recordTagInfo holds after the call.
            if ( errCode == AppConst.ErrCode.Err0003 )
            {
                // 複数タグ未対応の品質レコードツール生成ファイル
                mIsOldRecFile = true;
            }
            else if ( errCode != AppConst.ErrCode.NoError )
            {
                // The log text is labelled ChangeWindowTag(Playing) rather than this method's
                // name, so search the log for that label when tracing load failures.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ChangeWindowTag(Playing) Error=" + errCode);
            }

            // 連続表示フレームの部分
            if ( mCurrentShowMode == AppConst.TweetShowMode.Sequential )
            {
                // The label is blanked only when both values are empty. If only one is present,
                // the format string still runs, and the missing value is substituted as an empty
                // string.
                if ( string.IsNullOrEmpty(recordTagInfo.hashTag) &&
                      string.IsNullOrEmpty(recordTagInfo.broadcastingStation) )
                {
                    lblProgram.Text = string.Empty;
                }
                else
                {
                    // Argument 0 of the Init1006 resource format receives the hash tag and
                    // argument 1 receives the broadcasting station.
                    lblProgram.Text = string.Format(Properties.Resources.Init1006, recordTagInfo.hashTag, recordTagInfo.broadcastingStation);
                }

                // The second program line is refreshed in sequential mode whether or not the first
                // line was blanked. It uses the second tag's present tag and station.
                this.SetProgram2(recordTagInfo.hashTag2.presentTag, recordTagInfo.hashTag2.broadcastingStation);
            }

            // 再生中ファイルの情報を変数に格納 
            mPlaySvdPath = svdPath;
            // The tag history from the file is kept for later theme-tag updates during playback.
            // For old-format files it holds whatever LoadRecordTag left in the list.
            mPlayTagHistoryList = recordTagInfo.tagList;
            // The tooltip is reset to the playback-specific "no theme tag" text before the branch
            // below may refresh the theme tag.
            mThemeTagToolTip.Content = Properties.Resources.ThemeTagNullPlay;
            // Both hash tags are stored before the format check, so old-format files also leave
            // their loaded tags in these fields even though the display receives blanks.
            mHashTag1 = recordTagInfo.hashTag;
            mHashTag2 = recordTagInfo.hashTag2.presentTag;

            // New-format files refresh the theme tag, rebuild the tag pull-down and send the
            // complete tag info to the display, then return. The lines after this block run only
            // for old-format files.
            if ( !mIsOldRecFile )
            {
                UpdateThemeTagForPlay();

                // プルダウン更新
                UpdateDispTagList();

                // ディスプレイに送る
                mMainWnd.UpdateDisplayHashTag(recordTagInfo);
                return;
            }
            // 『番組名，放送局』をディスプレイに送る
            recordTagInfo.tagList = new List<SettingInfo.TagHistory>();
            // For old-format files the tag list and both hash tags are blanked before sending, so
            // the display receives only the program name and station.
            recordTagInfo.hashTag = string.Empty;
            recordTagInfo.hashTag2.presentTag = string.Empty;
            // The same recordTagInfo instance is sent, after the three assignments above have
            // replaced its tag data.
            mMainWnd.UpdateDisplayHashTag(recordTagInfo);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 追加テーマタグ editBox を画面に表示する
        /// </summary>
        /// <param name="tag"></param>
        private void SetAddThemeTag(string tag)
        {
            // mBeforeThemeTag is always set to the same text written into the edit box, so the two
            // start out equal after this call.
            tbxAddTag.Text = tag;
            mBeforeThemeTag = tag;
        }

        /// <summary>
        /// 表示モードのタブを左右によって移動させる
        /// </summary>
        /// <param name="moveRight"></param>
        private void ChangeShowModeTab(bool moveRight)
        {
            // Tab order from left to right is Sequential, AllChannel, SceneSearch, Recommend. The
            // AllChannel tab is skipped when disabled. Moving left from Sequential or right from
            // Recommend selects nothing and leaves isChange false.
            bool isChange = false;
            // The branch is chosen from the stored mode, not from the currently selected tab item.
            // The new mode takes effect only when the selection handler runs.
            if ( mCurrentShowMode == AppConst.TweetShowMode.Sequential )
            {
                // 連続表示
                if ( moveRight )
                {
                    // → 全chへ
                    if ( tabChannel.IsEnabled )
                    {
                        // Example: from Sequential moving right, the AllChannel tab is chosen when
                        // enabled; if it is disabled, the selection jumps straight to SceneSearch.
                        tabChannel.IsSelected = true;
                    }
                    else
                    {
                        // The disabled AllChannel tab is stepped over here, so a single move right
                        // from Sequential lands on SceneSearch.
                        tabSearch.IsSelected = true;
                    }
                    isChange = true;
                }
            }
            else if ( mCurrentShowMode == AppConst.TweetShowMode.AllChannel )
            {
                // 全ch表示
                if ( moveRight )
                {
                    // → シーン検索へ
                    tabSearch.IsSelected = true;
                }
                else
                {
                    // ← 連続表示へ
                    tabTimeline.IsSelected = true;
                }
                // Both directions from AllChannel always select a tab, so the auto-scroll flags
                // are always cleared for this mode.
                isChange = true;
            }
            else if ( mCurrentShowMode == AppConst.TweetShowMode.SceneSearch )
            {
                // シーン検索
                if ( moveRight )
                {
                    // → 推奨tweet
                    if ( this.mMainWnd.IsLockMsg() )
                        return;

                    // Entering Recommend is refused while mMainWnd.IsLockMsg() is true. That
                    // return exits before isChange is set, so the auto-scroll flags stay as they
                    // were.
                    tabRecommend.IsSelected = true;
                }
                else
                {
                    // ← 全chへ (or 連続表示へ)
                    if ( tabChannel.IsEnabled )
                    {
                        // Moving left from SceneSearch mirrors the right-hand skip: when
                        // AllChannel is disabled the selection goes back to Sequential.
                        tabChannel.IsSelected = true;
                    }
                    else
                    {
                        tabTimeline.IsSelected = true;
                    }
                }
                // Reached for both directions from SceneSearch, unless the lock check above
                // returned.
                isChange = true;
            }
            else
            {
                // 推奨tweet
                if ( !moveRight )
                {
                    // ← シーン検索へ
                    tabSearch.IsSelected = true;
                    // From Recommend only a move left changes the tab; a move right leaves
                    // isChange false.
                    isChange = true;
                }
            }

            // The scroll-by-add flags are cleared only when a tab was actually selected.
            if ( isChange )
            {
                // Clearing runs after the tab selection, so auto-scroll is switched off for the
                // tab being left as well as the one being entered.
                AllClearIsScrollByAddFlag();
            }
        }
        #endregion

        #region イベント
        /// <summary>
        /// 外部の動作による画面モード変更処理
        /// </summary>
        /// <param name="showMode">変更後の画面モード</param>
        public void ChangeShowModeTab(AppConst.TweetShowMode showMode)
        {
            // Meant for callers outside the UI thread: the work is marshalled through
            // Dispatcher.Invoke, and exceptions are logged at two levels rather than thrown back
            // to the caller.
            try
            {
                // Captured by the lambda below. Dispatcher.Invoke blocks until the lambda has run,
                // so the value read after the call is the one set inside it.
                Boolean isChange = false;
                // Logs both the old and the requested mode before any change, including requests
                // that turn out to be no-ops.
                AppLog.OutLog(AppLog.LogLevel.Info, this.GetType().FullName + string.Format(".ChangeShowModeTab 表示タブの変更 {0}→{1}",mCurrentShowMode.ToString(),showMode.ToString()) );

                // Synchronous Invoke is what lets isChange be read afterwards. BeginInvoke would
                // return before the lambda ran, and the flags would never be cleared.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // Unlike the arrow-key overload, this switch neither checks whether the
                        // AllChannel tab is enabled nor consults IsLockMsg before selecting
                        // Recommend.
                        switch ( showMode )
                        {
                            // Each case compares against the stored mode, so a request for the
                            // mode already shown selects nothing and leaves isChange false.
                            case AppConst.TweetShowMode.Sequential:
                                // 連続表示
                                if ( mCurrentShowMode != AppConst.TweetShowMode.Sequential )
                                {
                                    // 同じタブは選択しない
                                    this.tabTimeline.IsSelected = true;
                                    // Set only when a different tab was selected.
                                    isChange = true;
                                }
                                break;
                            // The AllChannel tab item is selected directly, even when it is
                            // disabled.
                            case AppConst.TweetShowMode.AllChannel:
                                // 全ch表示
                                if ( mCurrentShowMode != AppConst.TweetShowMode.AllChannel )
                                {
                                    // 同じタブは選択しない
                                    this.tabChannel.IsSelected = true;
                                    // Set only when a different tab was selected.
                                    isChange = true;
                                }
                                break;
                            // Same pattern as the other cases: the tab item is selected only when
                            // the stored mode differs.
                            case AppConst.TweetShowMode.SceneSearch:
                                // シーン検索
                                if ( mCurrentShowMode != AppConst.TweetShowMode.SceneSearch )
                                {
                                    // 同じタブは選択しない
                                    this.tabSearch.IsSelected = true;
                                    // Set only when a different tab was selected.
                                    isChange = true;
                                }
                                break;
                            // No lock check is made here, unlike the arrow-key path into
                            // Recommend.
                            case AppConst.TweetShowMode.Recommend:
                                // 推奨Tweet
                                if ( mCurrentShowMode != AppConst.TweetShowMode.Recommend )
                                {
                                    // 同じタブは選択しない
                                    this.tabRecommend.IsSelected = true;
                                    // Set only when a different tab was selected.
                                    isChange = true;
                                }
                                break;
                            // Any value outside the four modes is logged as a warning and nothing
                            // is selected.
                            default:
                                // This warning fires only for enum values the switch does not
                                // list.
                                AppLog.OutLog(AppLog.LogLevel.Warning, this.GetType().FullName + ".ChangeShowModeTab 指定された表示モードが定義されていません");
                                break;
                        }
                    }
                    catch ( Exception ex )
                    {
                        // Errors raised while selecting on the UI thread are logged here and do
                        // not reach the outer catch, so isChange may still be read afterwards.
                        AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ChangeShowModeTab Invoke " + ex.ToString());
                    }
                }
                ));
                // isChange is read on the calling thread after the synchronous Invoke has
                // finished.
                if ( isChange )
                {
                    //別スレッドで変更されたら、自動スクロールをはずしておく
                    AllClearIsScrollByAddFlag();
                }
            }
            catch ( Exception ex )
            {
                // Catches failures of Invoke itself and of the logging and flag-clearing steps
                // around it.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ChangeShowModeTab " + ex.ToString());
            }
        }
        /// <summary>
        /// カルーセル画面の状態が変更となったときの動作
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントデータ</param>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Holds the delegate queued below; the method does not read it again.
            Action action = null;
            try
            {
                // 最小化イベント
                if ( this.WindowState == WindowState.Minimized && this.IsVisible )
                {
                    // 親ウィンドウの方も最小化する
                    mMainWnd.MinimizeWindow(MainWindow.WindowKind.TweetDisp);
                    if ( this.mHistoryWindow != null )
                    {
                        // These size and position values are undone on restore by
                        // UpdateHistoryWindowPos.
                        mHistoryWindow.Width = 0;
                        mHistoryWindow.Height = 0;
                        mHistoryWindow.Top = -1000;
                        mHistoryWindow.Left = -1000;
                    }
                }

                // 通常イベント
                if ( this.WindowState == WindowState.Normal )
                {
                    // BeginInvoke queues the reposition to run after the state-change handling
                    // returns, rather than inside it.
                    this.Dispatcher.BeginInvoke(action = new Action(() =>
                    {
                        // 送信状況（子ウィンドウ）再配置
                        if ( mHistoryWindow != null )
                        {
                            // Recomputes the child's size and position, which the minimize branch
                            // had set to zero and -1000.
                            UpdateHistoryWindowPos();

                            // After restore the history window is moved to the top of the Z order;
                            // SWP_NOSIZE | SWP_NOMOVE keep the geometry set by
                            // UpdateHistoryWindowPos.
                            var h = new WindowInteropHelper(this.mHistoryWindow).Handle;
                            // Raises the child to the top of the Z order without altering the
                            // geometry just set.
                            WinApi.SetWindowPos(h, WinApi.HWND_TOP, 0, 0, 0, 0, WinApi.NO_SIZE_MOVE_FLAGS);
                        }

                    }));
                }
            }
            catch ( Exception ex )
            {
                // Errors here are logged and the window state change proceeds.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".Window_StateChanged " + ex.ToString());
            }
        }

        /// <summary>
        /// メニュー「表示モード」使用時処理
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントデータ</param>
        private void tbDispMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The mode is derived from which tab item is selected, not from the event args.
            // Sequential is the default when none of the other three tabs is selected.
            try
            {
                // Sequential is the fallback used when none of the later checks match.
                AppConst.TweetShowMode showMode = AppConst.TweetShowMode.Sequential;

                // 表示モードのタブを選択
                if ( !tabTimeline.IsSelected )
                {
                    // The flag is set on leaving the timeline tab, and this handler never resets
                    // it to false.
                    mAddTweetFirst = true;
                }

                if ( tabChannel.IsSelected )
                {
                    showMode = AppConst.TweetShowMode.AllChannel;
                    // Auto-scroll is switched off for every mode except Sequential.
                    SetAutoScroll(false);
                }
                else if ( tabSearch.IsSelected )
                {
                    showMode = AppConst.TweetShowMode.SceneSearch;
                    SetAutoScroll(false);

                    // The scene-search selection is remembered so later font changes can scroll it
                    // back into view; with no selection the remembered item is cleared.
                    if ( lbSceneSearch.SelectedIndex >= 0 )
                    {
                        mSelectedItem = lbSceneSearch.SelectedItem as ITweetControlBase;
                    }
                    else
                    {
                        mSelectedItem = null;
                    }
                }
                else if ( tabRecommend.IsSelected )
                {
                    showMode = AppConst.TweetShowMode.Recommend;
                    SetAutoScroll(false);
                }
                
                // The sequential keyword search is stopped when any other mode is shown, unless it
                // is already stopping. Sequential itself never triggers the stop.
                if (showMode != AppConst.TweetShowMode.Sequential && !mKeywordSearchStateTimeline.IsSearchStoppiing)
                {
                    StopKeywordSearchForSequential();
                }

                // 表示モード別の項目を表示制御
                if ( showMode == AppConst.TweetShowMode.Sequential )
                {
                    // 連続表示
                    this.tblNoTweet.Visibility = Visibility.Hidden;
                    // Only arrow lists are switched in this branch; the "no tweet" text is hidden
                    // just for Sequential.
                    this.mLeftAllowList[1].Visibility = Visibility.Hidden;
                    this.mLeftAllowList[2].Visibility = Visibility.Hidden;
                    this.mLeftAllowList[3].Visibility = Visibility.Hidden;
                    this.mRightAllowList[0].Visibility = Visibility.Visible;
                    this.mRightAllowList[1].Visibility = Visibility.Hidden;
                    this.mRightAllowList[2].Visibility = Visibility.Hidden;

                    // Panel 0 gets its own background, and the other three panels become
                    // transparent.
                    this.mCenterPanelList[0].Background = this.mCenterBgList[0];
                    this.mCenterPanelList[1].Background = System.Windows.Media.Brushes.Transparent;
                    this.mCenterPanelList[2].Background = System.Windows.Media.Brushes.Transparent;
                    this.mCenterPanelList[3].Background = System.Windows.Media.Brushes.Transparent;

                    // Clear before Add, because a visual can have only one parent and adding it
                    // again without clearing would fail.
                    this.mCenterPanelList[0].Children.Clear();
                    this.mCenterPanelList[0].Children.Add(this.mTabNormalList[0]);

                    // タブ切り替え時にキーワード状態を復元(連続表示→シーン検索→連続表示→シーン検索→・・・のための処理)
                    if ( mCurrentShowMode == AppConst.TweetShowMode.SceneSearch && mKeywordSearchStateTimeline.IsChanged )
                    {
                        // mCurrentShowMode still holds the previous mode here, since it is
                        // assigned further down. The condition therefore means "returning from
                        // scene search". The saved keyword is restored only when the box now shows
                        // different text.
                        if ( !tbxSearchKeyword.Text.Equals(mKeywordSearchStateTimeline.mSearchKeyword) )
                        {
                            SetSearchKeyword(mKeywordSearchStateTimeline.mSearchKeyword);
                            // Panel visibility is restored together with the keyword, and only in
                            // the same text-differs case.
                            DispKeywordSearchPanel(mKeywordSearchStateTimeline.IsDispPanel);
                        }
                    }
                }
                else if ( showMode == AppConst.TweetShowMode.AllChannel )
                {
                    // 全チャンネル
                    this.mLeftAllowList[1].Visibility = Visibility.Visible;
                    // The AllChannel branch shows left arrow 1 and right arrow 1 and hides the
                    // others.
                    this.mLeftAllowList[2].Visibility = Visibility.Hidden;
                    this.mLeftAllowList[3].Visibility = Visibility.Hidden;
                    this.mRightAllowList[0].Visibility = Visibility.Hidden;
                    this.mRightAllowList[1].Visibility = Visibility.Visible;
                    this.mRightAllowList[2].Visibility = Visibility.Hidden;

                    this.mCenterPanelList[0].Background = System.Windows.Media.Brushes.Transparent;
                    // Panel 1 gets its background; the other panels become transparent.
                    this.mCenterPanelList[1].Background = this.mCenterBgList[1];
                    this.mCenterPanelList[2].Background = System.Windows.Media.Brushes.Transparent;
                    this.mCenterPanelList[3].Background = System.Windows.Media.Brushes.Transparent;

                    // Same clear-then-add step as the Sequential branch, for panel 1.
                    this.mCenterPanelList[1].Children.Clear();
                    this.mCenterPanelList[1].Children.Add(this.mTabNormalList[1]);
                }
                else if ( showMode == AppConst.TweetShowMode.SceneSearch )
                {
                    // シーン検索
                    this.mLeftAllowList[1].Visibility = Visibility.Hidden;
                    // The SceneSearch branch shows left arrow 2 and right arrow 2.
                    this.mLeftAllowList[2].Visibility = Visibility.Visible;
                    this.mLeftAllowList[3].Visibility = Visibility.Hidden;
                    this.mRightAllowList[0].Visibility = Visibility.Hidden;
                    this.mRightAllowList[1].Visibility = Visibility.Hidden;
                    this.mRightAllowList[2].Visibility = Visibility.Visible;

                    this.mCenterPanelList[0].Background = System.Windows.Media.Brushes.Transparent;
                    this.mCenterPanelList[1].Background = System.Windows.Media.Brushes.Transparent;
                    // Panel 2 gets its background; the other panels become transparent.
                    this.mCenterPanelList[2].Background = this.mCenterBgList[2];
                    this.mCenterPanelList[3].Background = System.Windows.Media.Brushes.Transparent;

                    // Same clear-then-add step as the other branches, for panel 2.
                    this.mCenterPanelList[2].Children.Clear();
                    this.mCenterPanelList[2].Children.Add(this.mTabNormalList[2]);
                }
                else
                {
                    // 推奨Tweet
                    tblNoAccount.Visibility = Visibility.Hidden;
                    // The no-account notice is hidden first and shown again, with the Init1005
                    // text, only when the login account equals the Init0000 resource.
                    if ( mMainWnd.LoginAccount == Properties.Resources.Init0000 )
                    {
                        tblNoAccount.Text = Properties.Resources.Init1005;
                        tblNoAccount.Visibility = Visibility.Visible;
                    }

                    this.mLeftAllowList[1].Visibility = Visibility.Hidden;
                    this.mLeftAllowList[2].Visibility = Visibility.Hidden;
                    // Only left arrow 3 is shown for Recommend; all right arrows are hidden.
                    this.mLeftAllowList[3].Visibility = Visibility.Visible;
                    this.mRightAllowList[0].Visibility = Visibility.Hidden;
                    this.mRightAllowList[1].Visibility = Visibility.Hidden;
                    this.mRightAllowList[2].Visibility = Visibility.Hidden;

                    this.mCenterPanelList[0].Background = System.Windows.Media.Brushes.Transparent;
                    this.mCenterPanelList[1].Background = System.Windows.Media.Brushes.Transparent;
                    this.mCenterPanelList[2].Background = System.Windows.Media.Brushes.Transparent;
                    // Panel 3 gets its background; the other panels become transparent.
                    this.mCenterPanelList[3].Background = this.mCenterBgList[3];

                    // Same clear-then-add step as the other branches, for panel 3.
                    this.mCenterPanelList[3].Children.Clear();
                    this.mCenterPanelList[3].Children.Add(this.mTabNormalList[3]);
                }

                // The cached timeline scroll viewer is dropped in every non-sequential mode.
                if ( showMode != AppConst.TweetShowMode.Sequential )
                {
                    // スクロールバーのデータをnull初期化
                    mScrollViewerTimeline = null;
                }

                // 表示モードが重複して変化した場合は処理をスキップ
                if ( mCurrentShowMode == showMode )
                {
                    // The visual updates above still run when the mode has not changed. Only the
                    // library notification and the list clearing below are skipped.
                    return;
                }

                // 表示モードを変更する
                mCurrentShowMode = showMode;

                // The account name is passed only for Recommend; every other mode sends an empty
                // string.
                string accountName = string.Empty;
                if ( showMode == AppConst.TweetShowMode.Recommend )
                {
                    accountName = mMainWnd.LoginAccount;
                }

                // The library is told the new mode only after mCurrentShowMode has been updated,
                // and only when the mode really changed.
                TwitterAPControl.GetInstance().ChangeTweetViewMode(showMode, accountName);

                // シーン検索以外ならクリア
                if ( mCurrentShowMode != AppConst.TweetShowMode.SceneSearch )
                {
                    // 表示データのクリアを行う
                    ListBox lbTweet = GetCurrentListBox();
                    // The list box is fetched after the mode is updated. Every mode except
                    // SceneSearch starts empty, so only scene-search results survive a tab switch.
                    lbTweet.Items.Clear();
                    mSelectedItem = null;
                }
            }
            catch ( Exception ex )
            {
                // Failures in this handler are logged at Fatal level, unlike the Error level used
                // elsewhere in this class.
                AppLog.OutLog(AppLog.LogLevel.Fatal, this.GetType().FullName + ".tbDispMode_SelectionChanged " + ex.ToString());
            }
        }

        /// <summary>
        /// フォントサイズの更新
        /// </summary>
        /// <param name="newSize">更新後のフォントサイズ</param>
        private void UpdateFontSizeSetting(SettingInfo.FontSize newSize)
        {
            // The stored size is compared with the request, and the setting is written and saved
            // only when they differ. For example, stored SMALL and a BIG request causes
            // SetFontSize to save and the fonts to be re-applied, while a BIG request with BIG
            // stored only refreshes the menu checks.
            try
            {
                // Initial value before GetFontSize fills in the stored size.
                SettingInfo.FontSize fontSize = SettingInfo.FontSize.BIG;

                SettingInfo setting = SettingInfo.GetInstance();
                // The mutex guards the read, compare, write and save on the shared SettingInfo as
                // one unit.
                using ( SettingInfoMutex mutex = new SettingInfoMutex() )
                {
                    setting.GetFontSize(ref fontSize);
                    if ( fontSize != newSize )
                    {
                        setting.SetFontSize(ref newSize);

                        // 保存を行う
                        setting.Save();
                    }
                }

                // fontSize still holds the value read before the write, so this test repeats the
                // decision made inside the mutex, now outside the lock.
                if ( fontSize != newSize )
                {
                    // Fonts are re-applied after the mutex is released.
                    SetFontSize();

                    //リストをクリアするとmSelectedItemの値が変わるため、ScrollIntoViewでエラーが発生するため、直接リストボックスを引数より取得
                    if ( mSelectedItem != null )
                    {
                        // The remembered item is scrolled back into view in the list box for the
                        // current mode.
                        GetCurrentListBox().ScrollIntoView(mSelectedItem);
                    }
                }

                // Menu check marks are refreshed even when the size did not change.
                UpdateMenuFontChecked();
            }
            catch ( Exception ex )
            {
                // The log label here is UpdateFontSize.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UpdateFontSize " + ex.ToString());
            }
        }

        /// <summary>
        /// コンテキストメニュー「フォントサイズ」使用時処理(小)
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントデータ</param>
        private void mMenuSubFontS_Click(object sender, RoutedEventArgs e)
        {
            // Passes the SMALL size to the shared update routine.
            this.UpdateFontSizeSetting(SettingInfo.FontSize.SMALL);
        }

        /// <summary>
        /// コンテキストメニュー「フォントサイズ」使用時処理(中)
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントデータ</param>
        private void mMenuSubFontM_Click(object sender, RoutedEventArgs e)
        {
            // Passes the MIDIUM size to the shared update routine.
            this.UpdateFontSizeSetting(SettingInfo.FontSize.MIDIUM);
        }

        /// <summary>
        /// コンテキストメニュー「フォントサイズ」使用時処理(大)
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントデータ</param>
        private void mMenuSubFontL_Click(object sender, RoutedEventArgs e)
        {
            // Passes the BIG size to the shared update routine.
            UpdateFontSizeSetting(SettingInfo.FontSize.BIG);
        }

        /// <summary>
        /// コンテキストメニュー「全件削除」使用時処理
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントデータ</param>
        private void mMenuDeleteAllDM_Click(object sender, RoutedEventArgs e)
        {
            // The bulk delete runs only after an OK confirmation, inside a modal processing
            // window.
            try
            {
                // Any result other than OK leaves the list untouched.
                MessageBoxResult result = MessageBox.Show(
                    Properties.Resources.Conf1000,                              // 全クリアしますか?
                    Properties.Resources.CaptionConf,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Question
                );
                switch ( result )
                {
                    case MessageBoxResult.OK:
                        // 確認メッセージで「OK」ボタン押下時
                        var accountName = mMainWnd.LoginAccount;

                        // The processing type tells the processing window to delete all
                        // recommended tweets.
                        ProcessingWindow.ProcessingInfo obj = new ProcessingWindow.ProcessingInfo();
                        obj.mPsType = AppConst.ProcessingType.DeleteAllRecommend;

                        // The window receives the recommend list box and the login account read
                        // just before.
                        ProcessingWindow processingWindow = new ProcessingWindow(obj, this.lbRecommend, accountName);
                        // Owner makes the dialog belong to this window.
                        processingWindow.Owner = this;

                        // Invoke is synchronous, so the dialog has closed before the menu state is
                        // refreshed below.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                // ShowDialog blocks until the processing window closes.
                                processingWindow.ShowDialog();
                                // The processing window's last error code is passed to the parent
                                // after the dialog closes.
                                mMainWnd.SetServerErrDevelopingFlg(processingWindow.PreviousErrCode);
                                processingWindow = null;
                            }
                            catch ( Exception ex )
                            {
                                // Errors raised while the dialog runs are logged here and do not
                                // stop the menu refresh.
                                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".mMenuDeleteAllDM_Click Invoke " + ex.ToString());
                            
                            }
                        }
                        ));
                        // Menu enabled states are recomputed from the recommend list after the
                        // bulk delete.
                        UpdateMenuEnabled(this.lbRecommend);

                        // Leaves the switch after the bulk delete.
                        break;
                    // Cancel does nothing.
                    case MessageBoxResult.Cancel:
                        // 確認メッセージで「キャンセル」ボタン押下時
                        break;
                }
            }
            catch ( Exception ex )
            {
                // Errors outside the dialog, such as from the confirmation box, are logged here.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".mMenuDeleteAllDM_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// コンテキストメニュー「削除」使用時処理
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントデータ</param>
        private void mMenuDeleteDM_Click(object sender, RoutedEventArgs e)
        {
            // The selection is read only after an OK confirmation.
            try
            {
                // Only OK proceeds to the delete.
                MessageBoxResult result = MessageBox.Show(
                    Properties.Resources.Conf1001,                              // この項目を削除しますか？
                    Properties.Resources.CaptionConf,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Question
                );
                // Cancel and any other result fall through without changes.
                switch ( result )
                {
                    case MessageBoxResult.OK:
                        // 確認メッセージで「OK」ボタン押下時

                        int index = lbRecommend.SelectedIndex;
                        // The login account is used for the server-side delete.
                        string accountName = mMainWnd.LoginAccount;
                        // With no selection tweet is null, and the TweetId read throws before the
                        // inner try. The outer catch then logs the error, and nothing is deleted.
                        TweetControl tweet = lbRecommend.SelectedItem as TweetControl;
                        // The tweet id of the selected item is read before the server call.
                        var tweetId = tweet.TweetId;

                        // The inner try covers only the server call and what follows it.
                        try
                        {
                            // The server delete runs before the list is touched, so a failed
                            // delete leaves the item shown.
                            AppConst.ErrCode errCode = TwManagerRecommend.GetInstance().Destroy(accountName, tweetId);
                            // DispError receives every code here, including NoError.
                            mMainWnd.DispError(errCode, AppConst.ErrCase.DeleteRecommend);
                            // The item is removed from the list only after a successful server
                            // delete.
                            if ( errCode == AppConst.ErrCode.NoError )
                            {
                                // Removal uses the index captured before the server call.
                                lbRecommend.Items.RemoveAt(index);
                                // メニュー使用可否設定
                                UpdateMenuEnabled(this.lbRecommend);
                            }
                        }
                        catch ( Exception ex )
                        {
                            // An exception during the delete is shown as Err0001 for this error
                            // case, in addition to being logged.
                            mMainWnd.DispError(AppConst.ErrCode.Err0001, AppConst.ErrCase.DeleteRecommend);
                            AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".mMenuDeleteDM_Click{Destroy} " + ex.ToString());
                        }
                        // Leaves the switch after the delete attempt.
                        break;
                    // Cancel does nothing.
                    case MessageBoxResult.Cancel:
                        // 確認メッセージで「キャンセル」ボタン押下時
                        break;
                    // Any other result also does nothing.
                    default:
                        break;
                }
            }
            catch ( Exception ex )
            {
                // Errors before the inner try, such as a null selection, are logged here.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".mMenuDeleteDM_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// コンテキストメニュー「選択語句を非表示」使用時処理
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントデータ</param>
        private void mMenuHideKeyword_Click(object sender, RoutedEventArgs e)
        {
            // Adds the selected text to the keyword hide filter, saves it and then pushes the
            // filter to the library.
            try
            {
                // With no selected text the command is logged and ignored.
                if ( string.IsNullOrEmpty(mSelectString) )
                {
                    // Only a warning is logged; no message is shown.
                    AppLog.OutLog(AppLog.LogLevel.Warning, "選択文字列無しでキーワード非表示が実行された");
                    return;
                }

                // The read, duplicate check, write and save happen under one mutex.
                using ( SettingInfoMutex mutex = new SettingInfoMutex() )
                {
                    SettingInfo setting = SettingInfo.GetInstance();
                    // Filled from the stored filter on the next call.
                    SettingInfo.FilterData search = new SettingInfo.FilterData();

                    // フィルタ情報取得
                    setting.GetFilterData(ref search);

                    // データの追加
                    if ( mCurrentShowMode == AppConst.TweetShowMode.SceneSearch )
                    {
                        //部分指定のキーワードが登録済みの場合は、そのキーワードは除く
                        foreach ( string keyword in search.keyword )
                        {
                            // The match options are NoSpaceAnd and UPPER_LOWER_DIFF.
                            twitterAPforSV.Common.CommonProc.SearchOption opt = twitterAPforSV.Common.CommonProc.SearchOption.NoSpaceAnd | twitterAPforSV.Common.CommonProc.SearchOption.UPPER_LOWER_DIFF;
                            // The equal-length test plus a match means the whole registered
                            // keyword equals the selection under these options. Example: "abc"
                            // registered and "abc" selected gives a warning and no save, while
                            // "ab" registered and "abc" selected is added.
                            if ( keyword.Length == mSelectString.Length && twitterAPforSV.Common.CommonProc.SearchKeyword(keyword, mSelectString, opt).Count() > 0 )
                            {
                                // Returning here leaves the using block, so the mutex is released
                                // without saving.
                                System.Windows.MessageBox.Show(string.Format(Properties.Resources.RegHideAlreadyInfo), Properties.Resources.ApplicationName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                                // フィルタ情報再登録は行わない
                                return;
                            }
                        }

                        //シーン検索の時は重複は除く
                        search.keyword.Add(mSelectString);
                    }
                    else
                    {
                        // Outside scene search the keyword is appended without the duplicate
                        // check.
                        search.keyword.Add(mSelectString);
                    }

                    // フィルタ情報再登録
                    SettingInfo.GetInstance().SetFilterData(ref search);
                    // Saved while still holding the mutex.
                    setting.Save();
                }

                // ライブラリにフィルタ情報更新をかける
                UpdateFilter();

                // The confirmation dialog appears only in scene-search mode.
                if ( mCurrentShowMode == AppConst.TweetShowMode.SceneSearch )
                {
                    System.Windows.MessageBox.Show(string.Format(Properties.Resources.RegHideKeywordInfo), Properties.Resources.ApplicationName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
            }
            catch ( Exception ex )
            {
                // Errors are logged and nothing is thrown to the menu.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".mMenuHideKeyword_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// コンテキストメニュー「発言ユーザID を非表示」使用時処理
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントデータ</param>
        private void mMenuHideId_Click(object sender, RoutedEventArgs e)
        {
            // Adds the selected tweet's user ID to the account hide filter.
            try
            {
                // The tweet comes from the scene-search list in SceneSearch mode and from the
                // timeline list in every other mode.
                TweetControl tc;
                if ( mCurrentShowMode == AppConst.TweetShowMode.SceneSearch )
                {
                    // Scene-search selection.
                    tc = lbSceneSearch.SelectedItem as TweetControl;
                }
                else
                {
                    // Timeline selection, used for every mode other than SceneSearch.
                    tc = lbTimeline.SelectedItem as TweetControl;
                }
                // With no selection, or a selection that is not a TweetControl, the command is
                // logged and ignored.
                if ( tc == null )
                {
                    // Only a warning is logged; no message is shown.
                    AppLog.OutLog(AppLog.LogLevel.Warning, "ツイート選択無しでユーザID非表示が実行された");
                    return;
                }

                // The read, duplicate check, write and save happen under one mutex.
                using ( SettingInfoMutex mutex = new SettingInfoMutex() )
                {
                    SettingInfo setting = SettingInfo.GetInstance();
                    // Filled from the stored filter on the next call.
                    SettingInfo.FilterData search = new SettingInfo.FilterData();

                    // フィルタ情報取得
                    setting.GetFilterData(ref search);

                    // データの追加
                    if ( mCurrentShowMode == AppConst.TweetShowMode.SceneSearch )
                    {
                        // Duplicate check over the registered accounts, in scene-search mode only.
                        foreach ( string id in search.account )
                        {
                            // string.CompareTo is a culture-sensitive comparison, and 0 means an
                            // equal string.
                            if ( id.CompareTo(tc.UserId) == 0 )
                            {
                                // Returning here releases the mutex without saving.
                                MessageBox.Show(string.Format(Properties.Resources.RegHideAlreadyInfo), Properties.Resources.ApplicationName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                                // フィルタ情報再登録は行わない
                                return;
                            }
                        }

                        //シーン検索の時は重複は除く
                        search.account.Add(tc.UserId);
                    }
                    else
                    {
                        // Outside scene search the ID is appended without the duplicate check.
                        search.account.Add(tc.UserId);
                    }

                    // フィルタ情報再登録
                    SettingInfo.GetInstance().SetFilterData(ref search);
                    // Saved while still holding the mutex.
                    setting.Save();
                }

                // ライブラリにフィルタ情報更新をかける
                UpdateFilter();

                // The confirmation dialog appears only in scene-search mode.
                if ( mCurrentShowMode == AppConst.TweetShowMode.SceneSearch )
                {
                    MessageBox.Show(string.Format(Properties.Resources.RegHideUserInfo), Properties.Resources.ApplicationName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
            }
            catch ( Exception ex )
            {
                // The log label here reads mMenuHideKeyword_Click.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".mMenuHideKeyword_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// コンテキストメニュー「返信」使用時処理
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントデータ</param>
        private void mMenuReply_Click(object sender, RoutedEventArgs e)
        {
            // Reads the selection from the timeline list only, in every mode.
            try
            {
                // With no selection tc is null, and the TweetData access throws into the catch
                // below.
                TweetControl tc = lbTimeline.SelectedItem as TweetControl;

                // The lock check happens inside OnReply_Click.
                this.OnReply_Click(tc.TweetData);
            }
            catch ( Exception ex )
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".mMenuReply_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// コンテキストメニュー「リツイート」使用時処理
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントデータ</param>
        private void mMenuReTweet_Click(object sender, RoutedEventArgs e)
        {
            // Reads the selection from the timeline list only.
            try
            {
                // With no selection tc is null, and the id access throws into the catch below.
                TweetControl tc = lbTimeline.SelectedItem as TweetControl;

                // Confirmation and the lock check happen inside OnRetweet_Click.
                this.OnRetweet_Click(tc.TweetData.id);
            }
            catch ( Exception ex )
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".mMenuReTweet_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// コンテキストメニュー「お気に入り登録」使用時処理
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントデータ</param>
        private void mMenuRegistFavorites_Click(object sender, RoutedEventArgs e)
        {
            // Picks the list for the current mode, as the hide-ID command does.
            try
            {
                TweetControl tc;
                if ( mCurrentShowMode == AppConst.TweetShowMode.SceneSearch )
                {
                    // Scene-search selection.
                    tc = lbSceneSearch.SelectedItem as TweetControl;
                }
                else
                {
                    // Timeline selection, used for every mode other than SceneSearch.
                    tc = lbTimeline.SelectedItem as TweetControl;
                }

                // A null selection throws here and is logged by the catch below.
                this.OnRegistFavorites_Click(tc.TweetData.id);
            }
            catch ( Exception ex )
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".mMenuRegistFavorites_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// コンテキストメニュー「お気に入りを見る」使用時処理
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントデータ</param>
        private void mMenuBrowseFavorites_Click(object sender, RoutedEventArgs e)
        {
            // Opens the login account's favorites page in the browser.
            try
            {
                // Ignored while mMainWnd.IsLockMsg() is true.
                if ( this.mMainWnd.IsLockMsg() )
                    return;

                // The account name is inserted into the URL as given.
                string url = string.Format("https://twitter.com/#!/{0}/favorites", mMainWnd.LoginAccount);
                // The browser is launched asynchronously by ShowBrowser.
                ShowBrowser(url);
            }
            catch ( Exception ex )
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".mMenuBrowseFavorites_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// 返信用画面を表示する
        /// </summary>
        /// <param name="data">ツイート情報</param>
        private void OnReply_Click(AppData.TweetData data)
        {
            // Passes the tweet to the parent window, which sets up the reply.
            try
            {
                // Ignored while mMainWnd.IsLockMsg() is true.
                if ( this.mMainWnd.IsLockMsg() )
                    return;

                // The parent receives the text, screen name and id of the tweet being answered.
                this.mMainWnd.SetReplyInfo(data.text, data.screenName, data.id);
            }
            catch ( Exception ex )
            {
                // Errors are logged, including a null data argument.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".OnReply_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// リツイート処理
        /// </summary>
        /// <param name="id"></param>
        private void OnRetweet_Click(ulong id)
        {
            // Retweets the given tweet id for the login account after confirmation.
            try
            {
                // The lock check comes before the confirmation, so no dialog appears while locked.
                if ( this.mMainWnd.IsLockMsg() )
                    return;

                // Only OK proceeds.
                MessageBoxResult result = MessageBox.Show(
                    Properties.Resources.Conf1101,                              // 本当にリツイートしますか
                    Properties.Resources.CaptionConf,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Question
                );
                // Any result other than OK ends the method.
                if ( result != MessageBoxResult.OK )
                    return;

                string accountName = mMainWnd.LoginAccount;
                // Runs synchronously on the calling thread.
                AppConst.ErrCode ret = TwManagerSend.GetInstance().SendRetweet(accountName, id);
                // Unlike the single delete, DispError is called only for failures.
                if ( ret != AppConst.ErrCode.NoError )
                {
                    mMainWnd.DispError(ret, AppConst.ErrCase.ReTweet);
                }
            }
            catch ( Exception ex )
            {
                // Exceptions are logged and not shown to the user.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".OnRetweet_Click " + ex.ToString());

            }
        }

        /// <summary>
        /// お気に入り登録処理
        /// </summary>
        /// <param name="id"></param>
        private void OnRegistFavorites_Click(ulong id)
        {
            // Adds the given tweet to favorites for the login account after confirmation.
            try
            {
                // The lock check comes before the confirmation, so no dialog appears while locked.
                if ( this.mMainWnd.IsLockMsg() )
                    return;

                // Only OK proceeds.
                MessageBoxResult result = MessageBox.Show(
                    Properties.Resources.Conf1102,                              // お気に入り登録しますか
                    Properties.Resources.CaptionConf,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Question
                );
                // Any result other than OK ends the method.
                if ( result != MessageBoxResult.OK )
                    return;

                string accountName = mMainWnd.LoginAccount;
                // Runs synchronously on the calling thread.
                AppConst.ErrCode ret = TwManagerSend.GetInstance().SendFavorites(accountName, id);
                // DispError is called only for failures.
                if ( ret != AppConst.ErrCode.NoError )
                {
                    mMainWnd.DispError(ret, AppConst.ErrCase.RegistFavorites);
                }
            }
            catch ( Exception ex )
            {
                // Exceptions are logged and not shown to the user.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".OnRegistFavorites_Click " + ex.ToString());

            }
        }

        /// <summary>
        /// ブラウザを起動する
        /// </summary>
        /// <param name="url">起動するURL</param>
        public void ShowBrowser(string url)
        {
            // BeginInvoke makes this method return at once and lets it be called from any thread;
            // the launch runs later on this window's dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Errors during the launch are logged inside the queued action, because the caller
                // has already returned.
                try
                {
                    // カルーセル表示を最背面にする（ブラウザを前面に表示するため）
                    CommonProc.TopMostBrowser(false);

                    // ブラウザを起動する
                    CommonProc.DispBrowser(url, this.mSvRect, CommonProc.BrowserSize.Big);
                }
                catch ( Exception ex )
                {
                    // Logged with the full class name.
                    twitterAPforSV.Common.AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ShowBrowser Invoke " + ex.ToString());
                }
            }
            ));
        }

        /// <summary>
        /// ウィンドウクローズ時処理
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントデータ</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Notifies the parent and closes the history child window.
            try
            {
                // 親ウィンドウ側から閉じている場合、ウィンドウクローズ通知を行わない
                if ( this.mCloseFromParent == false )
                {
                    // Skipped when the parent started the close, so the parent is not notified
                    // about a close it is already handling.
                    this.mMainWnd.CloseOtherWindow(MainWindow.WindowKind.TweetDisp);
                }

                // The history child window is closed and released in both cases.
                if ( this.mHistoryWindow != null )
                {
                    this.mHistoryWindow.Close();
                    // Setting the field to null stops later code from touching the closed window.
                    this.mHistoryWindow = null;
                }
            }
            catch ( Exception ex )
            {
                // Errors are logged and the close continues.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".Window_Closed " + ex.ToString());
            }
        }

        #endregion
    }
}
