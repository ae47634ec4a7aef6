/*
 * Event handlers for the tweet display window. They keep activation state, keyboard and mouse
 * input, window position and the theme tag text box in step with the rest of the window.
 * Activation and deactivation fan out to the handler for the current show mode, redraw the frame,
 * and keep the start and history windows in front. Key presses, clicks at the timeline's top or
 * bottom edge and wheel moves either move the selection or ask for more tweets around the edge
 * item. Theme tag edits are tracked through mBeforeThemeTag and mUpdateThemeTag, committed by
 * SetThemeTag, and turned into the mDispTagList used by CheckTagFilter.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Interop;
using SHDocVw;
using twitterAPforSV.Common;
using twitterAPforSV.Control;
using static twitterAPforSV.AppData;
using twitterAPforSV.UIControl;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace twitterAPforSV
{
    /// <summary> 

    /// TweetDispWindow.xaml の相互作用ロジック

    /// </summary>
    /// 

    public partial class TweetDispWindow : Window
    {
        /// <summary>
        /// Runs each time the window gains focus. The startup dialog check runs only after the
        /// first display is done. Closing the other windows on Cancel returns early, so the mode
        /// views and the frame are not switched to the active look for a window that is going away.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Debug, this.GetType().FullName + " ツイート表示画面 アクティブ化");
                TwitterAPControl.GetInstance().NotifyTwitterUIActiveWindow(true);

                // While the state is still First, the start dialog is shown here. Its result is
                // read back from the same static field right after the call.
                if (true == mDoneInitialDisp)
                {
                    if (MainWindow.mStartupDialog == MainWindow.StartupDialog.First)
                    {
                        mMainWnd.ShowStartDialog();
                        if (MainWindow.mStartupDialog == MainWindow.StartupDialog.Cancel)
                        {
                            // UIを終了する
                            mMainWnd.CloseOtherWindow(MainWindow.WindowKind.TweetDisp);
                            return;
                        }
                    }
                }

                // Sequential, AllChannel and SceneSearch each have their own activation call. Any
                // other mode, Recommend included, falls through to the recommend handler.
                switch (mCurrentShowMode)
                {
                    case AppConst.TweetShowMode.Sequential:
                        ChangeActivateTimeline(true);
                        break;

                    case AppConst.TweetShowMode.AllChannel:
                        ChangeActivateAllChannel(true);
                        break;

                    case AppConst.TweetShowMode.SceneSearch:
                        ChangeActivateSceneSearch(true);
                        break;

                    default:
                        ChangeActivateRecommend(true);
                        break;
                }

                CommonProc.UpdateActiveWindowFrame(mMainWnd.mSvWindowMode, this, rectWinActive, true);

                // The start window is re-activated only while it is visible, so it stays above
                // this window after this window takes focus.
                if (mMainWnd.mStartWindow != null)
                {
                    if (mMainWnd.mStartWindow.IsVisible)
                    {
                        mMainWnd.mStartWindow.Activate();
                    }
                }

                // mHistoryWindow is non-null only while the modal theme tag history dialog is
                // open. Re-activating it keeps that dialog in front when this window is focused
                // again.
                if (mHistoryWindow != null)
                {
                    mHistoryWindow.Activate();
                }

                // 表示切替時のタイトル不一致の対応
                if (CommonProc.ContainsSVVersion("3.21", ""))
                {
                    mTitleName.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
                }

            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".Window_Activated " + ex.ToString());
            }
        }

        /// <summary>
        /// Mirror of Window_Activated. It is public, and a null sender skips the notice to
        /// TwitterAPControl while still switching the mode view, the search animation, the frame
        /// and the title colour to the inactive look.
        /// </summary>
        public void Window_Deactivated(object sender, EventArgs e)
        {
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Debug, this.GetType().FullName + " ツイート表示画面 非アクティブ化");

                if (sender != null)
                {
                    TwitterAPControl.GetInstance().NotifyTwitterUIActiveWindow(false);
                }

                switch (mCurrentShowMode)
                {
                    case AppConst.TweetShowMode.Sequential:
                        ChangeActivateTimeline(false);
                        break;

                    case AppConst.TweetShowMode.AllChannel:
                        ChangeActivateAllChannel(false);
                        break;

                    case AppConst.TweetShowMode.SceneSearch:
                        ChangeActivateSceneSearch(false);
                        break;

                    default:
                        ChangeActivateRecommend(false);
                        break;
                }
                // The search animation is stopped on every deactivation, whatever the show mode
                // is.
                StopSearchAnimation();

                CommonProc.UpdateActiveWindowFrame(mMainWnd.mSvWindowMode, this, rectWinActive, false);

                // 表示切替時のタイトル不一致の対応
                if (CommonProc.ContainsSVVersion("3.21", ""))//3.21対応
                {
                    // Inactive title colour. It is set only under the same version check as the
                    // white colour set on activation, so both states stay paired.
                    mTitleName.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(161, 161, 177));
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".Window_Deactivated " + ex.ToString());
            }
        }

        /// <summary>
        /// Preview handler, so it sees keys before the focused child control does. Left and Right
        /// switch tabs only when none of the three text boxes has focus, so arrow keys still move
        /// the caret while typing.
        /// </summary>
        public void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    case Key.Left:
                        // テキストボックスにフォーカスがない時の「←」キー処理
                        if (!tbxAddTag.IsFocused && !tbxSceneSearchKeyword.IsFocused && !tbxSearchKeyword.IsFocused)
                        {
                            ChangeShowModeTab(false);
                            e.Handled = true;
                        }

                        break;
                    case Key.Right:
                        // テキストボックスにフォーカスがない時の「→」キー処理
                        if (!tbxAddTag.IsFocused && !tbxSceneSearchKeyword.IsFocused && !tbxSearchKeyword.IsFocused)
                        {
                            ChangeShowModeTab(true);
                            e.Handled = true;
                        }

                        break;
                    case Key.Return:
                        // Return is passed on to the selected item's own key handler. Handled is
                        // not set here, so the key continues to route normally.
                        if (!tbxAddTag.IsFocused && !tbxSceneSearchKeyword.IsFocused && !tbxSearchKeyword.IsFocused
                                                    && mSelectedItem != null)
                        {
                            mSelectedItem.UserControl_PreviewKeyDown(sender, e);
                        }
                        break;
                    case Key.Up:
                        // Up and Down are always marked handled, which stops the list box's
                        // built-in navigation. The selection moves through MoveControlSelect
                        // unless mIgnoreUpDownKey is set; Window_PreviewKeyUp and a mouse-up on
                        // the timeline clear that flag.
                        if (false == mIgnoreUpDownKey)
                        {
                            MoveControlSelect(true);
                        }
                        e.Handled = true;
                        break;
                    case Key.Down:
                        if (false == mIgnoreUpDownKey)
                        {
                            MoveControlSelect(false);
                        }
                        e.Handled = true;
                        break;
                    case Key.BrowserBack:
                        e.Handled = true;
                        AppLog.OutLog(AppLog.LogLevel.Info, this.GetType().FullName + " BrowserBackキー押下→UI終了");
                        Close();
                        break;
                    // Home gives focus back to the main application through TwitterAPControl. End
                    // is swallowed with no action.
                    case Key.Home:
                        // メインウィンドウにフォーカス遷移
                        e.Handled = true;
                        TwitterAPControl.GetInstance().SetFocusToSmartVision(false);

                        break;
                    case Key.End:
                        e.Handled = true;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".Window_PreviewKeyDown " + ex.ToString());
            }
        }

        /// <summary>
        /// On release of Up or Down, the ignore flag is cleared first, whatever happens next.
        /// Fetching tweets at the edges of the list happens here rather than on key down, so it
        /// fires once per press and not on key repeat.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    case Key.Up:
                    case Key.Down:
                        //復帰処理
                        mIgnoreUpDownKey = false;
                        // No edge fetch runs while a keyword search over the timeline is active.
                        if (mKeywordSearchStateTimeline.IsSearching == true )
                        {
                            break;
                        }
                        if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)//タイムラインのみ有効にする
                        {
                            if (mSvStatus == AppConst.SVStatus.Playing || mSvStatus == AppConst.SVStatus.TimeShift)//放送中とタイムシフト再生中のみ有効にする
                            {
                                if (lbTimeline.SelectedIndex != -1)
                                {
                                    TweetControl ctrlItem =lbTimeline.SelectedItem as TweetControl;

                                    // Up released on the first item asks for tweets beyond the
                                    // top, using that item's time and id, with the last argument
                                    // true.
                                    if (e.Key == Key.Up && lbTimeline.SelectedIndex == 0)
                                    {
                                        RequestTweetDataToControl(false, ctrlItem.TweetTime, ctrlItem.TweetId, true);
                                    }
                                    else if (e.Key == Key.Down)
                                    {
                                        ctrlItem = lbTimeline.Items[lbTimeline.Items.Count - 1] as TweetControl;
                                        // The last list item may be a dummy. Example: 5 items,
                                        // item 4 dummy, selection at 3: the first test matches,
                                        // item 3 becomes the anchor, and tweets past the bottom
                                        // are requested with the last argument false.
                                        if ((ctrlItem.IsDummy() && lbTimeline.SelectedIndex == (lbTimeline.Items.Count - 2))
                                            || lbTimeline.SelectedIndex == (lbTimeline.Items.Count - 1))
                                        {
                                            if (ctrlItem.IsDummy() && lbTimeline.Items.Count > 1)
                                            {
                                                ctrlItem = lbTimeline.Items[lbTimeline.Items.Count - 2] as TweetControl;
                                            }
                                            RequestTweetDataToControl(false, ctrlItem.TweetTime, ctrlItem.TweetId, false);
                                        }
                                    }
                                }
                            }
                        }                        
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".Window_PreviewKeyUp " + ex.ToString());
            }
        }

        /// <summary>
        /// Swaps a tab's image between its rollover and normal versions. Roll-over is skipped for
        /// the tab of the current mode. Leave always restores the normal image. The AllChannel tab
        /// ignores both enter and leave while the status is Playing.
        /// </summary>
        private void ChangeTabImageMouseOver(AppConst.TweetShowMode mode, bool isRollOver)
        {
            try
            {
                if (isRollOver == true)
                {
                    if (mCurrentShowMode == mode)
                    {
                        return;
                    }
                }
                // Panel index: 0 for Sequential and any mode not listed, 1 for AllChannel, 2 for
                // SceneSearch, 3 for Recommend. The same index selects the panel, the rollover
                // image and the normal image.
                int idx = 0;
                switch (mode)
                {
                    case AppConst.TweetShowMode.AllChannel:
                        if (mSvStatus == AppConst.SVStatus.Playing)
                        {
                            return;
                        }
                        idx = 1;
                        break;

                    case AppConst.TweetShowMode.SceneSearch:
                        idx = 2;
                        break;

                    case AppConst.TweetShowMode.Recommend:
                        idx = 3;
                        break;

                    default:
                        break;
                }

                // The panel's children are cleared before the new image is added, so it holds
                // exactly one image, and layout is updated at once so the swap shows without
                // waiting for the next pass.
                mCenterPanelList[idx].Children.Clear();
                if (isRollOver == true)
                {
                    mCenterPanelList[idx].Children.Add(mTabRollOverList[idx]);
                }
                else
                {
                    mCenterPanelList[idx].Children.Add(mTabNormalList[idx]);
                }

                mCenterPanelList[idx].UpdateLayout();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ChangeTabImage " + ex.ToString());
            }
        }

        private void tabTimeline_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                ChangeTabImageMouseOver(AppConst.TweetShowMode.Sequential, true);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".tabTimeline_MouseEnter " + ex.ToString());
            }
        }

        private void tabTimeline_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                ChangeTabImageMouseOver(AppConst.TweetShowMode.Sequential, false);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".tabTimeline_MouseLeave " + ex.ToString());
            }
        }

        private void tabChannel_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                ChangeTabImageMouseOver(AppConst.TweetShowMode.AllChannel, true);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".tabChannel_MouseEnter " + ex.ToString());
            }
        }

        private void tabChannel_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                ChangeTabImageMouseOver(AppConst.TweetShowMode.AllChannel, false);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".tabChannel_MouseLeave " + ex.ToString());
            }
        }

        private void tabRecommend_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                ChangeTabImageMouseOver(AppConst.TweetShowMode.Recommend, true);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".tabRecommend_MouseEnter " + ex.ToString());
            }
        }

        private void tabRecommend_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                ChangeTabImageMouseOver(AppConst.TweetShowMode.Recommend, false);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".tabRecommend_MouseLeave " + ex.ToString());
            }
        }

        /// <summary>
        /// Tooltips open only when the current-user registry value read here equals 1. A missing
        /// value counts as 0 and blocks them. Any exception, such as a value that is not a boxed
        /// int failing the cast, also blocks them.
        /// </summary>
        private void ToolTipOpeningHandler(object sender, ToolTipEventArgs e)
        {
            try
            {
                object set = CommonProc.GetRegistryValue(Registry.CurrentUser, rKeyName, rGetValueName);
                int getData = set != null ? (int)set : 0;
                if (getData != 1)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ToolTipOpeningHandler " + ex.ToString());
                e.Handled = true;
            }
        }

        /// <summary>
        /// After a mouse click on the timeline, asks for more tweets when the list is scrolled to
        /// an edge. It works only in Sequential mode, while Playing or TimeShift, with a non-empty
        /// list, no keyword search running and a scroll viewer found. It clears mIgnoreUpDownKey
        /// before any of these checks.
        /// </summary>
        private void lbTimeline_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                mIgnoreUpDownKey = false;
                if (mCurrentShowMode != AppConst.TweetShowMode.Sequential)//タイムラインのみ有効にする
                {
                    return;
                }
                if (mSvStatus != AppConst.SVStatus.Playing && mSvStatus != AppConst.SVStatus.TimeShift)
                {
                    return;
                }
                if (lbTimeline.Items.Count == 0)
                {
                    return;
                }
                if (mKeywordSearchStateTimeline.IsSearching)
                {
                    return;
                }
                ScrollViewer sv = GetCurrentScrollViewer();
                if (sv == null)
                {
                    return;
                }
                // Edges are compared within DOUBLE_EQUAL_MARGIN because scroll offsets are
                // doubles. Offset 0 is the top: item 0 is the anchor, with the last argument true.
                if (Math.Abs(sv.VerticalOffset - 0) <= DOUBLE_EQUAL_MARGIN)
                {
                    TweetControl ctrlItem = lbTimeline.Items[0] as TweetControl;
                    RequestTweetDataToControl(false, ctrlItem.TweetTime, ctrlItem.TweetId, true);
                }
                else if (Math.Abs(sv.VerticalOffset - sv.ScrollableHeight) <= DOUBLE_EQUAL_MARGIN)
                {
                    // At the bottom, a trailing dummy item is passed over in favour of the one
                    // before it, as in the key-up handler. With a single item that is a dummy, the
                    // dummy itself is used.
                    TweetControl ctrlItem = lbTimeline.Items[lbTimeline.Items.Count - 1] as TweetControl;
                    if (ctrlItem.IsDummy() && lbTimeline.Items.Count > 1)
                    {
                        ctrlItem = lbTimeline.Items[lbTimeline.Items.Count - 2] as TweetControl;
                    }

                    RequestTweetDataToControl(false, ctrlItem.TweetTime, ctrlItem.TweetId, false);
                }
                else
                {
                    TweetControl ctrlItem = lbTimeline.SelectedItem as TweetControl;
                    if (ctrlItem != null)
                    {
                        // Away from either edge, a request is made only when
                        // mIsScrollDownNoControl is set and the selected item is a real tweet,
                        // with the last argument false. The log line records the selected id and
                        // the last id in mTweetList either way.
                        if ((true == mIsScrollDownNoControl) && (false == ctrlItem.IsDummy()))
                        {
                            RequestTweetDataToControl(false, ctrlItem.TweetTime, ctrlItem.TweetId, false);
                        }
                        AppLog.OutLog(AppLog.LogLevel.Info, string.Format("★★★マウス左ボタンUP 選択ツイート {2} ctrl.TweetId={0}, Last.id={1}", ctrlItem.TweetId, mTweetList.Last().id,
                                            mIsScrollDownNoControl && (false == ctrlItem.IsDummy()) ? "下スクロールで該当コントロール無しの為、「前」取得要求" : ""));
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".lbTimeline_PreviewMouseLeftButtonUp " + ex.ToString());
            }
        }
               
        /// <summary>
        /// Before a click or a wheel move is processed, the flags for scrolling done by adding
        /// items are cleared. Any scroll that follows is then treated as the user's own.
        /// </summary>
        private void lbTimeline_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                AllClearIsScrollByAddFlag();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".lbTimeline_PreviewMouseLeftButtonDown " + ex.ToString());
            }
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Drops the reference to the main window when this window unloads.
            mMainWnd = null;
        }
        private void lbTimeline_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                AllClearIsScrollByAddFlag();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".lbTimeline_PreviewMouseWheel " + ex.ToString());
            }
        }

        /// <summary> 画面表示位置初期化 </summary>
        public void InitWindowLocation()
        {
            // -1 on both axes is the "no position decided" sentinel that Window_LocationChanged
            // checks, so the window can be moved freely until DecideWindowLocation is called.
            mWindowLocation.X = -1;
            mWindowLocation.Y = -1;
        }

        /// <summary> 画面表示位置設定 </summary>
        public void DecideWindowLocation(double X, double Y)
        {
            // Once set, these coordinates are what Window_LocationChanged snaps the window back
            // to.
            mWindowLocation.X = X;
            mWindowLocation.Y = Y;
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                // The history dialog is repositioned first, so it follows this window even while
                // this window's own position is still open.
                UpdateHistoryWindowPos();
                // 座標確定前
                if ((mWindowLocation.X < 0) && (mWindowLocation.Y < 0))
                {
                    return;
                }

                // 座標確定
                Left = mWindowLocation.X;
                Top = mWindowLocation.Y;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".Window_LocationChanged " + ex.ToString());
            }

        }

        private void imgHashTagOn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Each tag toggle flips only its own display flag and passes the other two
                // unchanged.
                ChangeTagOnOff(!mHashTag1DispOn, mHashTag2DispOn, mThemeTagDispOn);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".imgHashTagOn_MouseLeftButtonDown " + ex.ToString());
            }
        }

        private void imgHashTagOn2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ChangeTagOnOff(mHashTag1DispOn, !mHashTag2DispOn, mThemeTagDispOn);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".imgHashTagOn2_MouseLeftButtonDown " + ex.ToString());
            }
        }

        private void imgThemeTagOn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ChangeTagOnOff(mHashTag1DispOn, mHashTag2DispOn, !mThemeTagDispOn);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".imgThemeTagOn_MouseLeftButtonDown " + ex.ToString());
            }
        }
       
        /// <summary>
        /// フォーカスを獲得した時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxAddTag_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Snapshot of the text on entry. The lost-focus and key-down handlers compare
                // against it, after trimming, to decide whether the tag really changed.
                mBeforeThemeTag = tbxAddTag.Text;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".tbxAddTag_GotFocus " + ex.ToString());
            }
        }

        /// <summary>
        /// テーマタグのテキストボックスからフォーカスが外れた時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxAddTag_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focusable is turned off when focus leaves, and the tag is committed only if the
                // trimmed text differs from the snapshot. Leaving with unchanged text does not
                // touch the history or the filters.
                tbxAddTag.Focusable = false;

                if (!mBeforeThemeTag.Trim().Equals(tbxAddTag.Text.Trim()))
                {
                    mUpdateThemeTag = true;
                    SetThemeTag();
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".tbxAddTag_LostFocus " + ex.ToString());
            }
        }

        /// <summary>
        /// テーマタグのテキストボックスでキー押下された時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxAddTag_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // テキスト変更の有無セット
                if (!mBeforeThemeTag.Trim().Equals(tbxAddTag.Text.Trim()))
                {
                    // 未確定なので、フラグがfalseで値が変更がされている場合のみtrue
                    if (!mUpdateThemeTag)
                    {
                        mUpdateThemeTag = true;
                    }
                }
                else
                {
                    // 確定済なので、フラグがtrueで値が変更がされていない場合のみtrue
                    if (mUpdateThemeTag)
                    {
                        mUpdateThemeTag = false;
                    }
                }

                // Return commits only when the flag says the text differs, then drops focusability
                // so that Focusable being off makes the following focus loss skip re-entry.
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    if (mUpdateThemeTag)
                    {
                        SetThemeTag();
                    }
                    tbxAddTag.Focusable = false;// GotFocus,LostFocus入れ子防止
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".tbxAddTag_KeyDown " + ex.ToString());
            }
        }

        /// <summary>
        /// テーマタグ設定
        /// </summary>
        private void SetThemeTag()
        {
            // Commits the theme tag text. It does nothing while Playing; that status uses the
            // per-tag history flags instead, as in btnThemeTagClear_Click and
            // HistorySelectCallback.
            try
            {
                if (mSvStatus == AppConst.SVStatus.Playing)
                {
                    return;
                }

                // The untrimmed text is kept in themeTag and used for the history, the snapshot
                // and AddHushTag. Only the box is rewritten as the trimmed text plus one trailing
                // space, such as "  #a #b" becoming "#a #b ".
                string themeTag = tbxAddTag.Text;
                // 一行化ツイート位置ズレ対応
                tbxAddTag.Text = themeTag.Trim() + " ";  // 空白区切りで再表示

                if (mUpdateThemeTag == true)
                {
                    // テーマタグ履歴保存
                    using (var mutex = new SettingInfoMutex())
                    {
                        var setting = SettingInfo.GetInstance();
                        List<SettingInfo.TagHistory> tagHistoryList = null;
                        setting.AddTagHistoryData(themeTag, ref tagHistoryList);
                        setting.Save();

                        mUpdateThemeTag = false;
                        mBeforeThemeTag = themeTag;
                    }
                }

                TwitterAPControl.GetInstance().AddHushTag(themeTag);
                if (mSvStatus == AppConst.SVStatus.Live || mSvStatus == AppConst.SVStatus.TimeShift)
                {
                    // 一行化ツイート位置ズレ対応
                    mMainWnd.UpdateDisplayHashTag(mHashTag1, mHashTag2);
                }

                // In TimeShift the tweets are requested again from the current play time with id
                // 0, so the list reflects the new tag.
                if (mSvStatus == AppConst.SVStatus.TimeShift)
                {
                    RequestTweetDataToControl(true, mPlayTime, 0, false);
                }

                // The display tag list is rebuilt from the rewritten box text before the filter is
                // updated.
                UpdateDispTagList();
                UpdateTagFilter();

            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".SetThemeTag " + ex.ToString());
            }
        }

        /// <summary>
        /// テーマタグの消去ボタンを押下した時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnThemeTagClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing empties the box. Outside Playing, the empty text is committed like any
                // edit, which saves it and pushes it through SetThemeTag. While Playing, each
                // entry of the playback tag history is instead switched off with false, then the
                // filter is refreshed.
                tbxAddTag.Text = string.Empty;

                if (mSvStatus != AppConst.SVStatus.Playing)
                {
                    // テーマタグを確定し、消去する。
                    mUpdateThemeTag = true;
                    SetThemeTag();
                }
                else if (mSvStatus == AppConst.SVStatus.Playing)
                {
                    for (int historyCount = mPlayTagHistoryList.Count, i = 0; i < historyCount; ++i)
                    {
                        SettingInfo.TagHistory tagHistory = mPlayTagHistoryList[i];
                        // タグ利用処理
                        SetRecordPlayThemeTag(tagHistory, false);
                    }
                    UpdateTagFilter();
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".btnThemeTagClear_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// テーマタグの履歴ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnThemeTagHistory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // While Playing, the history dialog opens in its recorded-playback type and is
                // given the current playback tag list; otherwise it shows the normal theme tag
                // history.
                HistoryWindow.HistoryType histry = HistoryWindow.HistoryType.ThemeTagHistory;
                if (mSvStatus == AppConst.SVStatus.Playing)
                {
                    histry = HistoryWindow.HistoryType.ThemeTagHistoryRecPlay;
                }

                mHistoryWindow = new HistoryWindow(histry, HistorySelectCallback, mMainWnd);
                if (histry == HistoryWindow.HistoryType.ThemeTagHistoryRecPlay)
                {
                    mHistoryWindow.SetTagListForPlaying(mPlayTagHistoryList);
                }

                UpdateHistoryWindowPos();
                mHistoryWindow.Topmost = true;

                // ShowDialog blocks until the dialog closes. mHistoryWindow stays set for that
                // whole time, so this window's activation and move handlers can bring the dialog
                // forward and reposition it. It is cleared afterwards and focus comes back here.
                mHistoryWindow.ShowDialog();

                this.Focus();
                mHistoryWindow = null;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".btnThemeTagHistory_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// テーマタグ履歴ウィンドウの表示位置変更
        /// </summary>
        private void UpdateHistoryWindowPos()
        {
            // Sizes the dialog to two thirds of the timeline's width and fixes that width with the
            // min and max. Its left edge is one third of the way across the timeline, and its top
            // is half the history button's height below the button's top.
            try
            {
                if (mHistoryWindow != null)
                {
                    mHistoryWindow.InitWindowLocation();
                    mHistoryWindow.Width = lbTimeline.ActualWidth * 2 / 3;
                    mHistoryWindow.MinWidth = mHistoryWindow.Width;
                    mHistoryWindow.MaxWidth = mHistoryWindow.Width;

                    //4Kで弾幕じゃない画面に移行すると、テーマタグ履歴呼び出し時の表示位置がズレた状態になることが判明した為
                    System.Windows.Point lbTimelinePoint = lbTimeline.PointToScreen(new System.Windows.Point(0, 0));
                    System.Windows.Point btnHistoryPoint = btnThemeTagHistory.PointToScreen(new System.Windows.Point(0, 0));                      
                    // When UHD is supported, the screen point is first scaled to 96 dpi. Example:
                    // X = 1000 at 192 dpi gives 1000 / 192 * 96 = 500, truncated to an int, before
                    // ConvertToCurrentDpi maps it back for placement.
                    if (CommonProc.IsSupportedUHD())
                    {
                        float dpiX;
                        float dpiY;
                        WindowInteropHelper interopHelper = new WindowInteropHelper(Application.Current.MainWindow);
                        System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(interopHelper.Handle);
                        dpiX = graphics.DpiX;
                        dpiY = graphics.DpiY;

                        lbTimelinePoint.X =(int)((float)lbTimelinePoint.X / dpiX * 96f);
                        btnHistoryPoint.Y = (int)((float)btnHistoryPoint.Y / dpiY * 96f);

                        AppLog.OutLog(AppLog.LogLevel.Debug, this.GetType().FullName + " lbTimelinePoint.X=" + lbTimelinePoint.X);
                        AppLog.OutLog(AppLog.LogLevel.Debug, this.GetType().FullName + " btnHistoryPoint.Y=" + btnHistoryPoint.Y);
                    }

                    mHistoryWindow.Left = CommonProc.ConvertToCurrentDpi(lbTimelinePoint.X, AppConst.DpiDirection.DpiX) + (lbTimeline.ActualWidth * 1 / 3);
                    mHistoryWindow.Top = CommonProc.ConvertToCurrentDpi(btnHistoryPoint.Y, AppConst.DpiDirection.DpiY) + (btnThemeTagHistory.ActualHeight / 2);

                    mHistoryWindow.Height = lbTimeline.ActualHeight;
                    mHistoryWindow.MaxHeight = lbTimeline.ActualHeight;
                    mHistoryWindow.MinHeight = lbTimeline.ActualHeight;

                    // The recorded-playback dialog gets half the timeline's height, with min and
                    // max halved to match.
                    if (mHistoryWindow.GetHistoryType() == HistoryWindow.HistoryType.ThemeTagHistoryRecPlay)
                    {
                        mHistoryWindow.Height /= 2;
                        mHistoryWindow.MaxHeight /= 2;
                        mHistoryWindow.MinHeight = mHistoryWindow.Height;
                    }
                    // InitWindowLocation at the start and DecideWindowLocation at the end frame
                    // the moves made in between; the final Left and Top are passed to
                    // DecideWindowLocation once all moves are done.
                    mHistoryWindow.DecideWindowLocation(mHistoryWindow.Left, mHistoryWindow.Top);
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UpdateHistoryWindowPos " + ex.ToString());
            }
        }

        /// <summary>
        /// テーマタグ履歴選択コールバック
        /// </summary>
        /// <param name="history"></param>
        /// <param name="isUse"></param>
        private bool HistorySelectCallback(SettingInfo.TagHistory history, bool isUse)
        {
            // Starts as true and stays true for other statuses and on exceptions. Only AddThemeTag
            // rejecting a too-long tag returns false.
            bool result = true;
            try
            {
                if (mSvStatus == AppConst.SVStatus.Live || mSvStatus == AppConst.SVStatus.TimeShift)
                {
                    result = AddThemeTag(history.themeTag);
                }
                else if (mSvStatus == AppConst.SVStatus.Playing)
                {
                    // 録画再生中には、テーマタグ履歴利用フラグの更新をする。
                    if (SetRecordPlayThemeTag(history, isUse) == AppConst.ErrCode.NoError)
                    {
                        // A successful playback tag change resets mFromDate and requests tweets
                        // again. The time of the last loaded tweet is used, or the play time when
                        // nothing is loaded, with id 0.
                        mBeforeRequest.mFromDate = false;
                        if (mTweetList.Count > 0)
                        {
                            RequestTweetDataToControl(true, mTweetList.Last().time, 0, false);
                        }
                        else
                        {
                            RequestTweetDataToControl(true, mPlayTime, 0, false);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".HistorySelectCallback " + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Appends a history tag to the box text and commits it. It returns false and shows a
        /// warning when the trimmed text, a space and the tag together exceed 140 characters.
        /// </summary>
        private bool AddThemeTag(string tag)
        {
            bool result = true;
            try
            {
                StringBuilder addTagName = new StringBuilder();
                addTagName.Append(tbxAddTag.Text.Trim());
                addTagName.Append(" ");
                addTagName.Append(tag);
                // Example: trimmed text of 3 characters plus a space plus a 136-character tag
                // gives exactly 140, which is accepted. At exactly 140 no trailing space is added;
                // below 140 one space is appended, so the result never exceeds 140.
                if (addTagName.Length > 140)
                {
                    MessageBox.Show(this, "タグの文字数の合計が140文字を超えるため、テーマタグに追加できません。", Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    result = false;
                }
                else
                {
                    // 前の単語と空白がない場合は、空白を一つ入れる。　　前の単語に空白がある場合は、つなげるだけ
                    if (addTagName.Length < 140)
                    {
                        addTagName.Append(" ");
                    }
                    // The pending flag is set before SetThemeTag, so the added tag is always
                    // written to the history, even if SetThemeTag then returns early.
                    mUpdateThemeTag = true;
                    tbxAddTag.Text = addTagName.ToString();
                    SetThemeTag();
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".JudgeCanAddThemeTag " + ex.ToString());
            }
            return result;
        }
        private void tbxAddTag_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }
        /// <summary>
        /// Returns true when mDispTagList is empty or nothing matches. It returns false as soon as
        /// any tag equals the tweet's screen name, ignoring case, or appears anywhere in the tweet
        /// text, ignoring case.
        /// </summary>
        private bool CheckTagFilter(TweetData tweet)
        {
            bool result = true;

            try
            {
                if (mDispTagList.Count == 0)
                {
                    return true;
                }
                foreach (string tag in mDispTagList)
                {
                    if (tweet.screenName.Equals(tag, StringComparison.CurrentCultureIgnoreCase)
                        || tweet.text.IndexOf(tag, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        // 大文字小文字を区別せずにHITした場合、一致とする
                        result = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".CheckTagFilter " + ex.ToString());
            }

            return result;
        }
        private void ClearDispTagList()
        {
            mDispTagList.Clear();
        }
        /// <summary>
        /// 表示候補TagList更新
        /// </summary>
        private void UpdateDispTagList()
        {
            try
            {
                // Rebuilt from scratch on each call. Hash tag 1 and 2 are added only when their
                // display flag is on and they are non-empty. Example: tag 1 "#a" with its flag on
                // and tag 2 empty gives ["#a"] before the theme tags are added.
                mDispTagList.Clear();
                if (mHashTag1DispOn && !string.IsNullOrEmpty(mHashTag1))
                {
                    mDispTagList.Add(mHashTag1);
                }

                if (mHashTag2DispOn && !string.IsNullOrEmpty(mHashTag2))
                {
                    mDispTagList.Add(mHashTag2);
                }

                if (mThemeTagDispOn)
                {
                    // テーマタグをスペース区切りでリスト化して、フィルター用リストに追加
                    string[] dispThemeTags = tbxAddTag.Text.Split(mTagDelimiters, StringSplitOptions.RemoveEmptyEntries);
                    if (dispThemeTags.Length > 0)
                    {
                        mDispTagList.AddRange(dispThemeTags.ToList());
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UpdateDispTagList " + ex.ToString());
            }
        }
    }
}
