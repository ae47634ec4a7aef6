/*
 * Filters tweet update notifications and draws them in this tweet display window, and also handles
 * list selection, sub-menu toggling, per-mode auto-scroll flags and the building of tab headers at
 * the right size for the screen. UpdateTweet looks up stored search data by id and drops it when
 * its status, service or mode does not match the window. Otherwise it stores the data in
 * mTweetData, calls the draw method for its mode and pushes hashtag changes to mMainWnd. The
 * selection methods share mSelectedItem and mAutoScroll with the list boxes. SetBackGroundImage
 * reads tab images from mMainWnd, picks an HD or FullHD layout from the desktop width, and fills
 * the per-tab image arrays that the arrow and hover visuals use.
 */
#pragma warning disable 1591

using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.Model;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Drawing.Imaging;
using System.Web;
using System.Windows.Controls;
using twitterAPforSV.UIControl;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Data;
using System.Linq;
using Microsoft.VisualBasic;
using System.ServiceModel.Channels;

namespace twitterAPforSV
{
    /// <summary>
    /// TweetDispWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TweetDispWindow : Window
    {
        /// <summary>
        /// ツイート更新通知
        /// </summary>
        /// <param name="param"></param>
        public void UpdateTweet(TwNotifyParam param)
        {
            AppData.SearchTweetData dummyTweetData = new AppData.SearchTweetData();
            // The notification carries only an id, and the data is read from the shared
            // TwitterAPControlData instance. A null result ends the method with mTweetData and
            // every other field unchanged.
            dummyTweetData = TwitterAPControlData.GetInstance().GetSearchTweetData(param.AppSrchDataId.Value);

            if (dummyTweetData == null)
            {
                // ツイートデータが異常(念のため)
                return;
            }
            // Only Sequential (timeline) mode checks status and source before accepting the data.
            // In every other mode the data goes straight to the mode check further down.
            if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
            {
                // A status mismatch is logged at Info level and dropped before mTweetData is
                // touched, so the previous data stays current.
                if (dummyTweetData.status != this.mSvStatus)
                {
                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".UpdateTweet ステータス違いのため未処理 " +
                        "mSvStatus=" + mSvStatus + " TweetData.status=" + dummyTweetData.status);
                    return;
                }
                // With no channel data the channel checks are skipped, and so is the hashtag
                // step further down.
                if (0 < dummyTweetData.channelData.Count)
                {
                    // While a recording plays, the data's recording file path must equal
                    // mPlaySvdPath. A null or empty mPlaySvdPath accepts any file.
                    if (mSvStatus == AppConst.SVStatus.Playing)
                    {
                        // 再生確認
                        if (!string.IsNullOrEmpty(this.mPlaySvdPath) && !this.mPlaySvdPath.Equals(dummyTweetData.recodingFilePath))
                        {
                            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".UpdateTweet 異なるサービスsvdファイル mPlaySvdPath=" + this.mPlaySvdPath + " dummyTweetData.recodingFilePath=" + dummyTweetData.recodingFilePath);
                            return;
                        }
                    }
                    else
                    {
                        // もしくはTV視聴
                        if (mTrueCurrentServiceID != dummyTweetData.channelData[(int)dummyTweetData.currentChannelNo].serviceID &&
                            mMainServiceID != dummyTweetData.channelData[(int)dummyTweetData.currentChannelNo].serviceID)
                        {
                            // Reached only when the current channel's serviceID matches neither
                            // mTrueCurrentServiceID nor mMainServiceID. A match with either one is
                            // enough to accept the data. currentChannelNo is cast to int and used
                            // as an index, so it must lie inside channelData.
                            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".UpdateTweet 異なるサービスID mTrueCurrentServiceID=" + mTrueCurrentServiceID +
                                "(mMainServiceID=" + mMainServiceID + ") dummyTweetData.status=" + dummyTweetData.channelData[(int)dummyTweetData.currentChannelNo].serviceID);
                            return;
                        }
                    }
                }
            }

            // 更新データ保存
            this.mTweetData = dummyTweetData;

            // シーン検索の場合下記チェックしない
            if (this.mTweetData.showMode != AppConst.TweetShowMode.SceneSearch)
            {
                // モードが違う場合は処理終了
                if (this.mCurrentShowMode != this.mTweetData.showMode)
                {
                    // mTweetData has already been replaced above, so data from a different mode is
                    // still stored even though this return skips drawing it. Scene search data
                    // never reaches this check.
                    AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".UpdateTweet モード違いのため未処理 CurrentMode=" + mCurrentShowMode +
                        " TweetData.showMode=" + mTweetData.showMode);
                    return;
                }
            }

            // ハッシュタグ反映要求
            bool RequestHashTag = false;
            // TV視聴時
            if (mSvStatus != AppConst.SVStatus.Playing &&
                mTweetData.showMode != AppConst.TweetShowMode.SceneSearch &&
                0 < mTweetData.channelData.Count)
            {
                // A hashtag request is raised only when live viewing (not Playing), outside scene
                // search, with channel data present, and when either tag of the current channel
                // differs from the cached mHashTag1 or mHashTag2.
                if ((mHashTag1 != mTweetData.channelData[(int)mTweetData.currentChannelNo].defaultHashTag) ||
                    (mHashTag2 != mTweetData.channelData[(int)mTweetData.currentChannelNo].hashTag2.presentTag))
                {
                    // The cache is updated at once, so a later notification with the same tags
                    // raises no new request.
                    RequestHashTag = true;
                    // ハッシュタグ設定
                    mHashTag1 = mTweetData.channelData[(int)mTweetData.currentChannelNo].defaultHashTag;
                    mHashTag2 = mTweetData.channelData[(int)mTweetData.currentChannelNo].hashTag2.presentTag;
                }
            }

            // Draws with the method for the data's own mode. SceneSearch has no case here and is
            // drawn after the hashtag step; any other mode draws nothing.
            switch (this.mTweetData.showMode)
            {
                case AppConst.TweetShowMode.Sequential:
                    this.UpdateTimeLineTweet(this.mTweetData);
                    break;
                case AppConst.TweetShowMode.AllChannel:
                    this.UpdateAllChannelTweet(this.mTweetData);
                    break;
                case AppConst.TweetShowMode.Recommend:
                    this.UpdateRecommend(this.mTweetData);
                    break;
            }


            // ハッシュタグ反映処理
            if (RequestHashTag &&
                mSvStatus != AppConst.SVStatus.Playing &&
                mSvStatus != AppConst.SVStatus.TimeShiftAndRecoding)
            {
                // The request flag can only be set when the status is not Playing, so this extra
                // condition also holds back TimeShiftAndRecoding. In that status the cache is
                // still updated, so the same tags are not requested again later.
                mMainWnd.UpdateDisplayHashTag(mHashTag1, mHashTag2);
            }

            if (this.mTweetData.showMode == AppConst.TweetShowMode.SceneSearch)
            {
                // Scene search data is drawn whatever mCurrentShowMode is, because the mode check
                // was skipped for it.
                this.UpdateSceneSearchTweet(this.mTweetData);
            }
            // ツイート表示後アクティブ設定
            ChangeSVActive(mIsSvActive);
        }

        /// <summary>
        /// ツイート一覧で選択中コントロールを変更する
        /// </summary>
        /// <param name="index">選択control index</param>
        public void ChangeControlSelect(System.Windows.Controls.ListBox listBox, int index)
        {
            // An index past the last item is ignored without a log entry. A negative index, or an
            // item that is not an ITweetControlBase, throws, and the catch logs the error.
            try
            {
                if (index <= listBox.Items.Count - 1)
                {
                    ChangeControlSelect(listBox, (ITweetControlBase)listBox.Items[index]);
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ChangeControlSelect " + ex.ToString());
            }
        }

        /// <summary>
        /// ツイート一覧で選択中コントロールを変更する
        /// </summary>
        /// <param name="control">選択control</param>
        public void ChangeControlSelect(System.Windows.Controls.ListBox listBox, ITweetControlBase control)
        {
            try
            {
                // The old selection is cleared even when auto-scroll mode returns next. In that
                // case no item stays highlighted, while mSelectedItem still refers to the old
                // control.
                if (this.mSelectedItem != null)
                {
                    this.mSelectedItem.Select(false);
                }
                if (this.mAutoScroll)
                {
                    AppLog.OutLog(AppLog.LogLevel.Debug, "自動スクロールモードのためツイート選択しない");
                    return;
                }
                // Controls that report IsDummy are not highlighted, but they still get focus
                // styling and become the list box selection and mSelectedItem.
                if (!control.IsDummy())
                {
                    control.Select(true);
                }
                // The focused or unfocused look follows whether this window is the active one.
                if (this.IsActive)
                {
                    control.GotFocus();
                }
                else
                {
                    control.LostFocus();
                }

                // The list box selection and mSelectedItem are kept in step, so the next call
                // knows which control to deselect.
                listBox.SelectedItem = control;
                this.mSelectedItem = control;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ChangeControlSelect " + ex.ToString());
            }
        }

        /// <summary>
        /// ツイート一覧で選択中コントロールを 上下 に移動する
        /// </summary>
        /// <param name="isUp">trueであれば一つ上　falseであれば一つ下に移動する</param>
        public void MoveControlSelect(bool isUp)
        {
            try
            {
                // Moves are ignored while a tweet request is being processed, or before anything
                // has been selected.
                if (this.mRequestTweetProcessing)
                {
                    return;
                }
                if (this.mSelectedItem == null)
                {
                    return;
                }
                System.Windows.Controls.ListBox currentListBox = this.GetCurrentListBox();
                // Returns when the list is empty, when its only item is a dummy, or when moving
                // down from the second-to-last item while the last is a dummy. Example: 5 items,
                // last a dummy, SelectedIndex 3 and isUp false returns here, so the trailing dummy
                // cannot be reached by moving down.
                if (currentListBox.Items.Count == 0 ||
                   (currentListBox.Items.Count == 1 && ((ITweetControlBase)currentListBox.Items[currentListBox.Items.Count - 1]).IsDummy()) ||
                   ((!isUp) && currentListBox.SelectedIndex == currentListBox.Items.Count - 2 && ((ITweetControlBase)currentListBox.Items[currentListBox.Items.Count - 1]).IsDummy()))
                {
                    return;
                }
                int selectIndex = currentListBox.SelectedIndex;
                // Index 0 moving up, or the last index moving down, stays where it is, but it is
                // still assigned and scrolled into view. A SelectedIndex of -1 becomes 0 on a
                // downward move.
                if (isUp && selectIndex > 0)
                {
                    selectIndex--;
                }
                else if (!isUp && selectIndex < currentListBox.Items.Count - 1)
                {
                    selectIndex++;
                }
                // Selection is changed through the list box itself rather than through
                // ChangeControlSelect. The item is then scrolled into view and the list box takes
                // keyboard focus.
                currentListBox.SelectedIndex = selectIndex;
                currentListBox.ScrollIntoView(currentListBox.Items[selectIndex]);
                currentListBox.Focus();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".MoveControlSelect " + ex.ToString());
            }
        }

        /// <summary>
        /// サブメニューを押下時動作
        /// </summary>
        public void OnClickSubMenu()
        {

            // Each mode toggles its own context menu: an open menu is closed and a closed one is
            // opened. Only the Sequential and SceneSearch openings set mIsTvRemoteControlClick;
            // AllChannel and the default branch do not. The default branch covers Recommend and
            // any other mode.
            switch (mCurrentShowMode)
            {
                case AppConst.TweetShowMode.Sequential:
                    if (mContextMenuTimeline.IsOpen)
                    {
                        mContextMenuTimeline.IsOpen = false;
                    }else
                    {
                        mIsTvRemoteControlClick = true;
                        mContextMenuTimeline.IsOpen = true;
                    }
                    break;
                case AppConst.TweetShowMode.AllChannel:
                    if (mContextMenuAllChannel.IsOpen)
                    {
                        mContextMenuAllChannel.IsOpen = false;
                    }else
                    {
                        mContextMenuAllChannel.IsOpen = true;
                    }
                    break;
                case AppConst.TweetShowMode.SceneSearch:
                    {
                        // In scene search, mMainWnd's scene search state chooses between the
                        // expanded menu and the regular one.
                        if (mMainWnd.mSceneSearchState.isOpen)
                        {
                            if (mContextMenuSearchExpand.IsOpen)
                            {
                                mContextMenuSearchExpand.IsOpen = false;
                            }
                            else
                            {
                                mIsTvRemoteControlClick = true;
                                mContextMenuSearchExpand.IsOpen = true;
                            }
                        }else
                        {
                            if (mContextMenuSearch.IsOpen)
                            {
                                mContextMenuSearch.IsOpen = false;
                            }
                            else
                            {
                                mIsTvRemoteControlClick = true;
                                mContextMenuSearch.IsOpen = true;
                            }
                        }
                    }
                    break;
                default:
                    if (mContextMenuRecommend.IsOpen)
                    {
                        mContextMenuRecommend.IsOpen = false;
                    }else
                    {
                        mContextMenuRecommend.IsOpen = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// TweetDispWindow.Closedイベント時から呼出される
        /// </summary>
        /// <param name="func"></param>
        public void RegUpdateSetting(UpdateSetting func)
        {
            // Only one callback is kept; a later registration replaces the earlier one.
            mUpdateSetting = func;
        }

        /// <summary>
        /// ツイート追加に伴い、スクロールを最端までスクロールするかどうかのフラグ
        /// </summary>
        private bool IsScrollByAddItem
        {
            // Each mode keeps its own auto-scroll flag, chosen by mCurrentShowMode at the time of
            // access. Any mode other than Sequential, AllChannel and SceneSearch reads and writes
            // the Recommend flag. After a mode switch, reading gives that mode's stored value, not
            // the one last written.
            get
            {
                if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
                {
                    return this.mIsScrollByAddTimeline;
                }
                else if (mCurrentShowMode == AppConst.TweetShowMode.AllChannel)
                {
                    return this.mIsScrollByAddAllChannel;
                }
                else if (mCurrentShowMode == AppConst.TweetShowMode.SceneSearch)
                {
                    return this.mIsScrollByAddSceneSearch;
                }
                return this.mIsScrollByAddRecommend;
            }
            set
            {
                if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
                {
                    this.mIsScrollByAddTimeline = value;
                }
                else if (mCurrentShowMode == AppConst.TweetShowMode.AllChannel)
                {
                    this.mIsScrollByAddAllChannel = value;
                }
                else if (mCurrentShowMode == AppConst.TweetShowMode.SceneSearch)
                {
                    this.mIsScrollByAddSceneSearch = value;
                }
                else
                {
                    this.mIsScrollByAddRecommend = value;
                }
            }
        }

        /// <summary>
        /// 全モードの自動スクロールするフラグを false に設定する
        /// </summary>
        private void AllClearIsScrollByAddFlag()
        {
            // All four flags are cleared whatever the current mode is.
            this.mIsScrollByAddTimeline = false;
            this.mIsScrollByAddAllChannel = false;
            this.mIsScrollByAddSceneSearch = false;
            this.mIsScrollByAddRecommend = false;
        }

        /// <summary>
        /// 背景をセットする
        /// </summary>
        private void SetBackGroundImage()
        {
            try
            {
                double height = 0;
                double width = 0;
                double margin = 0;
                double subMarginLeft = 3.5d;

                /** スクリーンの解像度を取得*/
                // UHDの場合は、96dpiに換算したスクリーン解像度を取得する
                WindowInteropHelper hwndSource = new WindowInteropHelper(System.Windows.Application.Current.MainWindow);
                // The main window's X DPI is read here. It converts the working-area width to
                // 96-DPI units and later scales the window width back.
                System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(hwndSource.Handle);
                float orgDpiX = graphics.DpiX;

                // When UHD is supported, the width is normalised to 96 DPI. Example: a 3840
                // working width at 192 DPI gives 3840 / 192 * 96 = 1920.
                int deskTopWidth = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
                if (CommonProc.IsSupportedUHD()){
                    deskTopWidth = (int)(deskTopWidth / orgDpiX * 96f);
                    AppLog.OutLog(AppLog.LogLevel.Debug, this.GetType().FullName + "deskTopWidth=" + deskTopWidth.ToString());
                }


                // mTabDisable is rebuilt on each call. dummy is used only to measure the first tab
                // image's width for the label margins. Widths below 1556 choose the HD assets (tab
                // cell 60 high and 49 wide, margin 14, subMarginLeft lowered to 2.0); otherwise
                // the FullHD assets are used (83 high, 92 wide, margin 15, subMarginLeft 3.5).
                mTabDisable = new Image();
                Image dummy = new Image();
                // HD
                if (deskTopWidth < 1556)
                {
                    // ウィンドウ横幅をHDサイズへ
                    this.Width = AppConst.WXGA_WINDOW_WIDTH;

                    height = 60;
                    imgTabItemBackground.Height = 60;
                    width = 49;
                    margin = 14;

                    mTabDisable.Source = mMainWnd.dwtabdisable1366.Source;
                    imgTabItemBackground.Source = mMainWnd.dwtabitembg1366.Source;
                    this.Background = mMainWnd.dispwindowbackgrand1366;

                    dummy.Source = mMainWnd.dwtabnomal1366[0].Source;
                    subMarginLeft -= 1.5d;
                }
                // FullHD
                else
                {
                    this.Width = AppConst.FULLHD_WINDOW_WIDTH;
                    height = 83;
                    imgTabItemBackground.Height = 83;
                    width = 92;
                    margin = 15;

                    mTabDisable.Source = mMainWnd.dwtabdisable1920.Source;
                    imgTabItemBackground.Source = mMainWnd.dwtabitembg1920.Source;
                    this.Background = mMainWnd.dispwindowbackgrand1920;

                    dummy.Source = mMainWnd.dwtabnomal1920[0].Source;
                }

                mTabDisable.Margin = new Thickness(0);
                mTabDisable.Stretch = System.Windows.Media.Stretch.None;
                mTabDisable.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                mTabDisable.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                // The sizes above are given in 96-DPI units and scaled to the current DPI here.
                // imgTabItemBackground.Height is reset to its base value in each branch first, so
                // it is scaled only once per call.
                height = CommonProc.ConvertToCurrentDpi(height, AppConst.DpiDirection.DpiY);
                width = CommonProc.ConvertToCurrentDpi(width, AppConst.DpiDirection.DpiX);
                margin = CommonProc.ConvertToCurrentDpi(margin, AppConst.DpiDirection.DpiX);
                imgTabItemBackground.Height = CommonProc.ConvertToCurrentDpi(imgTabItemBackground.Height, AppConst.DpiDirection.DpiY);
                subMarginLeft = CommonProc.ConvertToCurrentDpi(subMarginLeft, AppConst.DpiDirection.DpiY);

                // UHDの場合はウィンドウ横幅をUHD解像度合わせ
                if (CommonProc.IsSupportedUHD())
                {
                    // Undoes the normalisation for the window itself. Example: at 144 DPI the
                    // chosen width is multiplied by 1.5.
                    this.Width = this.Width * orgDpiX / (double)96;
                }

                imgAllChannelGraphGuide.Source = mMainWnd.allChannelGraphGuide.Source;
                imgAllChannelGraphGuide.Visibility = System.Windows.Visibility.Collapsed;

                // Each tab takes wholeWidth: the cell width, margins on both sides and
                // subMarginLeft. The labels are shifted by whole multiples of it. subMarginRight
                // centres a label under its tab image. Example at ratio 1 with width 92, margin 15
                // and an 80-wide image: 15 + (92 - 80) / 2 = 21.
                double wholeWidth = width + margin * 2 + subMarginLeft;
                double subMarginRight = margin + (width - dummy.Source.Width) / 2;

                tblTimeline.Margin = new Thickness(subMarginRight, 2, 5, 5);
                tblAllChannel.Margin = new Thickness((wholeWidth + subMarginRight), 2, 5, 5);
                tblSearch.Margin = new Thickness((wholeWidth * 2 + subMarginRight), 2, 5, 5);
                // The Recommend label is moved only in the FullHD layout; in HD it keeps its XAML
                // placement.
                if (deskTopWidth >= 1556)
                {
                    tblRecommend.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    tblRecommend.Margin = new Thickness((wholeWidth * 3 + subMarginRight), 2, 5, 5);
                }

                // The position in this list is the index i used for the per-tab arrays and for
                // mMainWnd's per-tab image arrays.
                List<TabItem> tabItemList = new List<TabItem>();
                tabItemList.Add(tabTimeline);
                tabItemList.Add(tabChannel);
                tabItemList.Add(tabSearch);
                tabItemList.Add(tabRecommend);

                // 高さをセット
                for (int i = 0; i < tabItemList.Count; i++)
                {
                    // Each tab header becomes a one-row, three-column grid: left arrow, centre
                    // panel holding the tab image, and right arrow. The columns are margin, width
                    // and margin wide.
                    TabItem ti = tabItemList[i];
                    ti.Height = height;
                    Grid grid = null;
                    grid = new Grid();
                    grid.Margin = new Thickness(0);

                    ColumnDefinition columnDefinition1 = new ColumnDefinition();
                    columnDefinition1.Width = new GridLength(margin, GridUnitType.Pixel);
                    ColumnDefinition columnDefinition2 = new ColumnDefinition();
                    columnDefinition2.Width = new GridLength(width, GridUnitType.Pixel);
                    ColumnDefinition columnDefinition3 = new ColumnDefinition();
                    columnDefinition3.Width = new GridLength(margin, GridUnitType.Pixel);
                    grid.ColumnDefinitions.Add(columnDefinition1);
                    grid.ColumnDefinitions.Add(columnDefinition2);
                    grid.ColumnDefinitions.Add(columnDefinition3);

                    RowDefinition rowDefinition1 = new RowDefinition();
                    rowDefinition1.Height = new GridLength(height, GridUnitType.Pixel);
                    grid.RowDefinitions.Add(rowDefinition1);

                    // 左
                    if (i > 0)
                    {
                        // The first tab gets no left arrow, so mLeftAllowList[0] is not assigned
                        // here. Arrows start hidden and take no hit space while invisible, but
                        // they keep their layout space.
                        mLeftAllowList[i] = new Image();
                        mLeftAllowList[i].Width = CommonProc.ConvertToCurrentDpi(12d, AppConst.DpiDirection.DpiX);
                        mLeftAllowList[i].Source = mMainWnd.dwleftallow.Source;
                        mLeftAllowList[i].Margin = new Thickness(0);
                        mLeftAllowList[i].Stretch = System.Windows.Media.Stretch.Uniform;
                        mLeftAllowList[i].HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        Grid.SetColumn(this.mLeftAllowList[i], 0);
                        Grid.SetRow(this.mLeftAllowList[i], 0);
                        grid.Children.Add(this.mLeftAllowList[i]);

                        this.mLeftAllowList[i].Visibility = Visibility.Hidden;
                    }

                    // 中央
                    mCenterPanelList[i] = new Grid();
                    mCenterPanelList[i].Margin = new Thickness(0);
                    mCenterPanelList[i].VerticalAlignment = VerticalAlignment.Stretch;
                    mCenterPanelList[i].HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

                    // NaN leaves the panel's size unset, so it stretches to fill its grid column.
                    mCenterPanelList[i].Height = double.NaN;
                    mCenterPanelList[i].Width = double.NaN;

                    // 中央
                    mTabNormalList[i] = new Image();
                    // The rollover image is only prepared and stored here; the normal image is the
                    // one added to the centre panel.
                    mTabRollOverList[i] = new Image();
                    // HD
                    if (deskTopWidth < 1556)
                    {
                        // The same current-tab background object is stored for every tab of the
                        // chosen resolution.
                        mCenterBgList[i] = mMainWnd.dwcurrenttabbg1366;
                        mTabNormalList[i].Source = mMainWnd.dwtabnomal1366[i].Source;
                        mTabRollOverList[i].Source = mMainWnd.dwtabrollover1366[i].Source;
                    }
                    // FullHD
                    else
                    {
                        mCenterBgList[i] = mMainWnd.dwcurrenttabbg1920;
                        mTabNormalList[i].Source = mMainWnd.dwtabnomal1920[i].Source;
                        mTabRollOverList[i].Source = mMainWnd.dwtabrollover1920[i].Source;
                    }

                    mTabNormalList[i].Margin = new Thickness(0);
                    mTabNormalList[i].Stretch = System.Windows.Media.Stretch.None;
                    mTabNormalList[i].HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    mTabNormalList[i].VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    this.mCenterPanelList[i].Children.Add(mTabNormalList[i]);

                    mTabRollOverList[i].Margin = new Thickness(0);
                    mTabRollOverList[i].Stretch = System.Windows.Media.Stretch.None;
                    mTabRollOverList[i].HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    mTabRollOverList[i].VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    Grid.SetColumn(this.mCenterPanelList[i], 1);
                    Grid.SetRow(this.mCenterPanelList[i], 0);
                    grid.Children.Add(this.mCenterPanelList[i]);

                    // 右
                    if (i < 3)
                    {
                        // The last tab (i = 3) gets no right arrow, so mRightAllowList[3] is not
                        // assigned here.
                        mRightAllowList[i] = new Image();
                        mRightAllowList[i].Width = CommonProc.ConvertToCurrentDpi(12d, AppConst.DpiDirection.DpiX);
                        mRightAllowList[i].Source = mMainWnd.dwrightallow.Source;
                        mRightAllowList[i].Margin = new Thickness(0);
                        mRightAllowList[i].Stretch = System.Windows.Media.Stretch.Uniform;
                        mRightAllowList[i].HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        Grid.SetColumn(this.mRightAllowList[i], 2);
                        Grid.SetRow(this.mRightAllowList[i], 0);

                        this.mRightAllowList[i].Visibility = Visibility.Hidden;
                        grid.Children.Add(this.mRightAllowList[i]);
                    }

                    // The header is replaced as a whole, so a repeated call rebuilds every header
                    // rather than adding to it.
                    ti.Header = grid;

                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType() + ".SetBackGroundImage " + ex.ToString());
            }
        }

        /// <summary>
        /// 動的生成のBitmapを現在のDPIに変換(HD⇔FHD等)する
        /// </summary>
        private void ConvertToCurrentDpi()
        {
            // Nothing is scaled when both DPI ratios are 1. Otherwise each value is read,
            // converted and written back in place: the window's minimum height and font size, and
            // each tab's minimum width and height.
            if (CommonProc.mDpiXRatio != 1d || CommonProc.mDpiYRatio != 1d)
            {
                MinHeight = CommonProc.ConvertToCurrentDpi(MinHeight, AppConst.DpiDirection.DpiY);
                FontSize = CommonProc.ConvertToCurrentDpi(FontSize, AppConst.DpiDirection.DpiX);
                tabTimeline.MinWidth = CommonProc.ConvertToCurrentDpi(tabTimeline.MinWidth, AppConst.DpiDirection.DpiX);
                tabTimeline.MinHeight = CommonProc.ConvertToCurrentDpi(tabTimeline.MinHeight, AppConst.DpiDirection.DpiY);
                tabChannel.MinWidth = CommonProc.ConvertToCurrentDpi(tabChannel.MinWidth, AppConst.DpiDirection.DpiX);
                tabChannel.MinHeight = CommonProc.ConvertToCurrentDpi(tabChannel.MinHeight, AppConst.DpiDirection.DpiY);
                tabSearch.MinWidth = CommonProc.ConvertToCurrentDpi(tabSearch.MinWidth, AppConst.DpiDirection.DpiX);
                tabSearch.MinHeight = CommonProc.ConvertToCurrentDpi(tabSearch.MinHeight, AppConst.DpiDirection.DpiY);
                tabRecommend.MinWidth = CommonProc.ConvertToCurrentDpi(tabRecommend.MinWidth, AppConst.DpiDirection.DpiX);
                tabRecommend.MinHeight = CommonProc.ConvertToCurrentDpi(tabRecommend.MinHeight, AppConst.DpiDirection.DpiY);
            }
        }

#pragma warning restore
    }
}
