/*
 * Keeps scroll position, selection and paging in step across four tweet lists: timeline
 * (Sequential), all-channel, scene search and recommend. Each helper switches on mCurrentShowMode,
 * and any mode that is not one of the first three falls through to the recommend fields. Each
 * list's ScrollChanged event is forwarded to ListBox_ScrollChanged only while that list's mode is
 * current. That handler caches the mode's ScrollViewer and viewport height, then takes one of two
 * paths: an extent change (content height changed) restores the selected item's screen position,
 * and a plain scroll requests more tweets or search pages at the edges and keeps a visible item
 * selected. MargeTweetList merges search results into mTweetList and reports what it added and
 * removed through the shared mMargeResult.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using static twitterAPforSV.AppData;
using static twitterAPforSV.SettingInfo;
using twitterAPforSV.Common;
using twitterAPforSV.UIControl;

namespace twitterAPforSV
{
    /// <summary>
    /// TweetDispWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TweetDispWindow : Window
    {
        /// <summary>リストボックスの現在表示領域を高さを取得する</summary>
        /// <param name="なし"></param>
        /// <returns>リストボックスの現在表示領域の高さ</returns>
        private double GetScrollViewportHeight()
        {
            // Returns the height cached for the active mode; ListBox_ScrollChanged stores it
            // through SetScrollViewportHeight from each event's ViewportHeight.
            if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
            {
                return mTimelineScrollViewportHeight;
            }
            else if (mCurrentShowMode == AppConst.TweetShowMode.AllChannel)
            {
                return mAllChannelScrollViewportHeight;
            }
            else if (mCurrentShowMode == AppConst.TweetShowMode.SceneSearch)
            {
                return mSceneSearchScrollViewportHeight;
            }
            else
            {
                return mRecommendScrollViewportHeight;
            }
        }

        /// <summary>スクロールビューワオブジェクトの取得</summary>
        /// <param name="なし"></param>
        /// <returns>スクロールビューワオブジェクト</returns>
        private ScrollViewer GetCurrentScrollViewer()
        {
            // Returns the viewer cached by SetScrollViewer, which stays null for a mode until a
            // scroll event from that mode has supplied a viewer whose vertical bar is Visible.
            if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
            {
                return mScrollViewerTimeline;
            }
            else if (mCurrentShowMode == AppConst.TweetShowMode.AllChannel)
            {
                return mScrollViewerAllChannel;
            }
            else if (mCurrentShowMode == AppConst.TweetShowMode.SceneSearch)
            {
                return mScrollViewerSceneSearch;
            }
            else
            {
                return mScrollViewerRecommend;
            }
        }

        /// <summary>現在のモードに対応するスクロールビューワをリストへ保持</summary>
        /// <param name="obj">OriginalSource オブジェクト</param>
        private void SetScrollViewer(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }

                // If the source is not a ScrollViewer, the cast yields null, the next line throws,
                // and the catch below logs the error without caching anything.
                ScrollViewer scrTarget = obj as ScrollViewer;
                // Only a viewer whose vertical bar is explicitly Visible is cached, so other
                // scroll viewers that raise the event are filtered out.
                if (scrTarget.VerticalScrollBarVisibility != ScrollBarVisibility.Visible)
                {
                    return;
                }

                if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
                {
                    // The first viewer captured for a mode is kept, and later events never replace
                    // it.
                    if (mScrollViewerTimeline == null)
                    {
                        mScrollViewerTimeline = scrTarget;
                    }
                }
                else if (mCurrentShowMode == AppConst.TweetShowMode.AllChannel)
                {
                    if (mScrollViewerAllChannel == null)
                    {
                        mScrollViewerAllChannel = scrTarget;
                    }
                }
                else if (mCurrentShowMode == AppConst.TweetShowMode.SceneSearch)
                {
                    if (mScrollViewerSceneSearch == null)
                    {
                        mScrollViewerSceneSearch = scrTarget;
                    }
                }
                else
                {
                    if (mScrollViewerRecommend == null)
                    {
                        mScrollViewerRecommend = scrTarget;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".SetScrollViewer " + ex.ToString());
            }
        }


        /// <summary>スクロール位置保持</summary>
        /// <param name="vOffset">垂直方向のスクロール位置</param>
        /// <returns>なし</returns>
        /// <remarks>現在参照しているリストボックスの垂直方向のスクロール位置を保持する</remarks>
        private void SetVerticalOffset(double vOffset)
        {
            // Records where the current list was scrolled and, if an item is selected, how far the
            // item's top is from the list box's top.
            ListBox lbTarget = GetCurrentListBox();

            FrameworkElement feSelect = null;
            Point pSelectItemOffset = new Point(0.0d, 0.0d);
            if (lbTarget.SelectedItem != null)
            {
                // Items are cast directly to FrameworkElement, so the list holds the tweet
                // controls themselves rather than data objects.
                feSelect = lbTarget.SelectedItem as FrameworkElement;
            }

            if (feSelect != null)
            {
                try
                {
                    // Maps the item's origin to screen coordinates and back into list box
                    // coordinates, which gives its Y position relative to the list box.
                    pSelectItemOffset = lbTarget.PointFromScreen(feSelect.PointToScreen(new Point(0.0d, 0.0d)));
                }
                catch
                {
                    AppLog.OutLog(AppLog.LogLevel.Warning, "★★ SetVerticalOffset PointToScreen 失敗");
                    // When the item cannot be mapped, for example because it is not connected to a
                    // presentation source, the method returns before storing anything, so the
                    // scroll offset is not stored either.
                    return;
                }
            }

            // The scroll offset is always stored for the mode, but the item offset is stored only
            // when something is selected; otherwise the previous value stays.
            if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
            {
                mBeforeVerticalOffsetTimeline = vOffset;

                if (feSelect != null)
                {
                    mBeforeSelectItemOffsetTimeline = pSelectItemOffset.Y;
                }
            }
            else if (mCurrentShowMode == AppConst.TweetShowMode.AllChannel)
            {
                mBeforeVerticalOffsetAllChannel = vOffset;

                if (feSelect != null)
                {
                    mBeforeSelectItemOffsetAllChannel = pSelectItemOffset.Y;
                }
            }
            else if (mCurrentShowMode == AppConst.TweetShowMode.SceneSearch)
            {
                mBeforeVerticalOffsetSceneSearch = vOffset;

                if (feSelect != null)
                {
                    mBeforeSelectItemOffsetSceneSearch = pSelectItemOffset.Y;
                }
            }
            else
            {
                mBeforeVerticalOffsetRecommend = vOffset;

                if (feSelect != null)
                {
                    mBeforeSelectItemOffsetRecommend = pSelectItemOffset.Y;
                }
            }
        }


        /// <summary>リストの高さ位置を保存</summary>
        /// <param name="offsetY">Y方向オフセット量</param>
        private void SaveSelectedItemOffset(double offsetY)
        {
            // Stores the selected item's Y within the list for the current mode. The extent-change
            // path of ListBox_ScrollChanged reads it back through GetSelectedItemOffset to return
            // the item to the same screen height.
            if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
            {
                mItemOffsetTimeline = offsetY;
            }
            else if (mCurrentShowMode == AppConst.TweetShowMode.AllChannel)
            {
                mItemOffsetAllChannel = offsetY;
            }
            else if (mCurrentShowMode == AppConst.TweetShowMode.SceneSearch)
            {
                mItemOffsetSceneSearch = offsetY;
            }
            else
            {
                mItemOffsetRecommend = offsetY;
            }
        }


        /// <summary>リストの高さ位置を取得</summary>
        /// <returns>Y方向オフセット量</returns>
        private double GetSelectedItemOffset()
        {
            double offsetY;

            // Returns the value last saved by SaveSelectedItemOffset for the mode, or the field's
            // current value if nothing has been saved.
            if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
            {
                offsetY = mItemOffsetTimeline;
            }
            else if (mCurrentShowMode == AppConst.TweetShowMode.AllChannel)
            {
                offsetY = mItemOffsetAllChannel;
            }
            else if (mCurrentShowMode == AppConst.TweetShowMode.SceneSearch)
            {
                offsetY = mItemOffsetSceneSearch;
            }
            else
            {
                offsetY = mItemOffsetRecommend;
            }

            return offsetY;
        }


        /// <summary>着目コントロールが現在表示スクロール範囲内にるか判定する</summary>
        /// <param name="listBox">判定するリストボックス</param>
        /// <param name="item">リストボックスの着目ツイートコントロール</param>
        /// <param name="viewPortHeight">垂直方向の現在の表示スクロール高さ</param>
        /// <returns>着目コントロールが現在表示スクロール範囲内にるか判定する</returns>
        private bool JudgeListItemInDisplay(ListBox listBox, ITweetControlBase item, double viewPortHeight)
        {
            // Converts the item's top-left corner into the list box's coordinate space.
            Point p = listBox.PointFromScreen(((FrameworkElement)item).PointToScreen(new Point(0, 0)));

            // An item counts as visible when its top is not above the list and its bottom, with 3
            // units of slack, lies within the viewport. With a viewport of 500 and Y = 420, a
            // height of 82 gives 499 and counts as visible, while a height of 84 gives 501 and
            // does not.
            if (p.Y >= 0 && p.Y + ((FrameworkElement)item).ActualHeight - 3 <= viewPortHeight)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// All four lists raise ScrollChanged. Forwarding only the current mode's events keeps a
        /// hidden list from overwriting the current mode's cached viewer, offsets and selection,
        /// because the shared helpers key on mCurrentShowMode.
        /// </summary>
        private void lbTimeline_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
            {
                ListBox_ScrollChanged(sender, e);
            }
        }

        private void lbChannel_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (mCurrentShowMode == AppConst.TweetShowMode.AllChannel)
            {
                ListBox_ScrollChanged(sender, e);
            }
        }

        private void lbSceneSearch_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (mCurrentShowMode == AppConst.TweetShowMode.SceneSearch)
            {
                ListBox_ScrollChanged(sender, e);
            }
        }

        private void lbRecommend_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (mCurrentShowMode == AppConst.TweetShowMode.Recommend)
            {
                ListBox_ScrollChanged(sender, e);
            }
        }


        /// <summary>リストボックスがスクロールした場合のイベントハンドラー</summary> 
        /// <param name="sender">イベントを起こしたオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        /// <returns>なし</returns>
        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // スクロールビューワならリストへ保持
                SetScrollViewer(e.OriginalSource);
                // Caches the viewport height for the current mode on every event, whichever branch
                // runs below.
                SetScrollViewportHeight(e.ViewportHeight);

                ListBox lbTarget = GetCurrentListBox();

                // A nonzero ExtentHeightChange means the content height changed, for example when
                // items are added or removed. The else branch handles scrolls where the content
                // size stayed the same.
                if (e.ExtentHeightChange != 0)
                {
                    System.Windows.Threading.Dispatcher d = lbTarget.Dispatcher;

                    // Dispatcher.Invoke runs the delegate synchronously, and it runs inline when
                    // the call is already on the list's UI thread; the lambda uses the captured
                    // event data and list box.
                    d.Invoke(new Action(() =>
                    {
                        try
                        {
                            // Records the offset before any adjustment below changes it.
                            SetVerticalOffset(e.VerticalOffset);

                            // While auto scroll is on, only the offset is recorded and the
                            // selection is left alone.
                            if (!mAutoScroll)
                            {
                                // When nothing is selected, the first item is selected unless a
                                // live keyword search is scanning its results.
                                if (lbTarget.SelectedIndex == -1)
                                {
                                    if (mSvStatus == AppConst.SVStatus.Live && mKeywordSearchStateTimeline.IsSearching)
                                    {
                                        // ダミーTweetコントロールがセットされ、検索結果を走査中なら下記スクロール処理発行は行わない
                                        return;
                                    }
                                    // In Playing status one item is not enough, which matches
                                    // IsEmptyTimelineList treating a single item as empty in that
                                    // status; other statuses need at least one item.
                                    if ((mSvStatus != AppConst.SVStatus.Playing && lbTarget.Items.Count > 0) ||
                                        (mSvStatus == AppConst.SVStatus.Playing && lbTarget.Items.Count > 1))
                                    {
                                        ChangeControlSelect(lbTarget, 0);
                                    }
                                }
                                else
                                {
                                    // キーボード操作画面のSV切替ボタンによってリストのスクロールViewerが変更された？
                                    ScrollViewer scrollTarget = e.OriginalSource as ScrollViewer;
                                    // Continues only if the event came from the viewer cached for
                                    // the current mode, so a viewer that belongs to another list
                                    // is ignored.
                                    if (scrollTarget.Equals(GetCurrentScrollViewer()) == false)
                                    {
                                        return;
                                    }

                                    // キーワード検索のジャンプの場合、またはライブ視聴中には対象リストボックスの選択コントロールへスクロールさせない
                                    if (mKeywordSearchStateTimeline.mFindTweetControl == null
                                        || mSvStatus == AppConst.SVStatus.Live
                                        || mCurrentShowMode != AppConst.TweetShowMode.Sequential)
                                    {
                                        // Runs when there is no keyword-jump target, when viewing
                                        // live, or when the mode is not Sequential. It brings the
                                        // selected item into view and then adjusts the scroll so
                                        // the item returns to the height saved earlier.
                                        lbTarget.ScrollIntoView(lbTarget.SelectedItem);

                                        try
                                        {
                                            // If the saved offset is 120 and the item now sits at
                                            // 420 after new items were inserted above it, the
                                            // difference is 300, and the viewer scrolls down by
                                            // 300 to put the item back at 120.
                                            Point pSelect = lbTarget.PointFromScreen(((FrameworkElement)lbTarget.SelectedItem).PointToScreen(new Point(0.0d, 0.0d)));

                                            // 現在スクロール位置との差分を算出
                                            double diffOffset = pSelect.Y - GetSelectedItemOffset();

                                            // スクロール位置調整
                                            scrollTarget.ScrollToVerticalOffset(scrollTarget.VerticalOffset + diffOffset);
                                        }
                                        catch
                                        {
                                            AppLog.OutLog(AppLog.LogLevel.Warning, "listBoxScrollChanged PointToScreen Exception!");
                                        }
                                    }

                                    // Forces a layout pass, so positions reflect the scroll
                                    // adjustment before the mouse capture is toggled.
                                    lbTarget.UpdateLayout();

                                    // スクロールしたらマウスキャプチャ開放時にイベントが発生し選択位置が変わるのでマウスキャプチャの開放・再取得を行いイベントを発生させる
                                    // 要はマウスキャプチャをしているフリ
                                    if (mSvStatus != AppConst.SVStatus.Live || mCurrentShowMode == AppConst.TweetShowMode.SceneSearch)
                                    {
                                        this.CaptureMouse();
                                        this.ReleaseMouseCapture();
                                    }

                                    // While this flag stays true, later scroll changes without an
                                    // extent change are marked handled and return early, skipping
                                    // the paging and selection logic below.
                                    IsScrollByAddItem = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ListBoxScrollChanged Invoke " + ex.ToString());
                        }
                    }));
                }
                else
                {
                    // A change with no vertical movement, such as a viewport-only change, has
                    // nothing to react to.
                    if (e.VerticalChange.Equals(0.0))
                    {
                        return;
                    }

                    if (IsScrollByAddItem)
                    {
                        e.Handled = true;
                        return;
                    }


                    // 時系列ツイートはスクロールしたのでデータを更新する
                    if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
                    {
                        // Timeline paging runs only in Playing or TimeShift status. TimeShift
                        // needs at least one item; Playing needs more than one item and no keyword
                        // search in progress.
                        if (mSvStatus == AppConst.SVStatus.Playing || mSvStatus == AppConst.SVStatus.TimeShift)
                        {
                            if ((mSvStatus == AppConst.SVStatus.TimeShift && lbTimeline.Items.Count > 0) ||
                                (mSvStatus == AppConst.SVStatus.Playing && lbTimeline.Items.Count > 1 && mKeywordSearchStateTimeline.IsSearching == false))
                            {
                                ScrollViewer scvTarget = GetCurrentScrollViewer();

                                // At the top (offset within DOUBLE_EQUAL_MARGIN of 0) while
                                // scrolling upward, a request is made from the first item's ID
                                // with the final flag true. The bottom case below passes the last
                                // real item's ID with the flag false.
                                if (Math.Abs(scvTarget.VerticalOffset - 0) <= DOUBLE_EQUAL_MARGIN && e.VerticalChange < 0)
                                {
                                    ulong topTweetID = ((TweetControl)lbTimeline.Items[0]).TweetId;
                                    RequestTweetDataToControl(false, DateTime.MinValue, topTweetID, true);

                                    // mIgnoreUpDownKey is set after each data request made from
                                    // this handler.
                                    mIgnoreUpDownKey = true;
                                }
                                else if (Math.Abs(scvTarget.VerticalOffset - 0) > DOUBLE_EQUAL_MARGIN && e.VerticalChange > 0)
                                {
                                    // A dummy control may be the last entry; in that case the item
                                    // before it is used as the last real tweet.
                                    TweetControl tweetControl = lbTimeline.Items[lbTimeline.Items.Count - 1] as TweetControl;
                                    if (tweetControl.IsDummy() == true)
                                    {
                                        tweetControl = lbTimeline.Items[lbTimeline.Items.Count - 2] as TweetControl;
                                    }

                                    // The bottom request is made only once the last real tweet is
                                    // fully visible, as judged by JudgeListItemInDisplay.
                                    if (JudgeListItemInDisplay(lbTimeline, tweetControl, scvTarget.ViewportHeight) == true)
                                    {
                                        RequestTweetDataToControl(false, DateTime.MinValue, tweetControl.TweetId, false);

                                        mIgnoreUpDownKey = true;
                                    }
                                }
                            }
                        }
                    }
                    // Scene search paging is checked independently, but the modes are exclusive,
                    // so at most one of these blocks does any work.
                    if (mCurrentShowMode == AppConst.TweetShowMode.SceneSearch)
                    {
                        bool reqRead = true;

                        // With the scene search state open, at least three items are required
                        // before reading more; otherwise any item at all allows it.
                        if (mMainWnd.mSceneSearchState.isOpen == true)
                        {
                            if (lbSceneSearch.Items.Count < 3)
                            {
                                reqRead = false;
                            }
                        }
                        else
                        {
                            // 0履歴では要求しない
                            if (lbSceneSearch.Items.Count == 0)
                            {
                                reqRead = false;
                            }
                        }

                        if (reqRead == true)
                        {
                            ulong pageNoForUpDown = 0;
                            string keywordForUpDown = string.Empty;
                            bool isNewTweet = true;

                            ScrollViewer scvTarget = GetCurrentScrollViewer();

                            // At the top, CheckEnableUpDownSearchResult is asked with true and
                            // fills the page number and keyword by reference. isNewTweet is true
                            // when the search state is open and false otherwise, and the bottom
                            // case below uses the inverse.
                            if (Math.Abs(scvTarget.VerticalOffset - 0) <= DOUBLE_EQUAL_MARGIN)
                            {
                                if (CheckEnableUpDownSearchResult(ref pageNoForUpDown, true, ref keywordForUpDown) == true)
                                {
                                    if (mMainWnd.mSceneSearchState.isOpen == true)
                                    {
                                        isNewTweet = true;
                                    }
                                    else
                                    {
                                        isNewTweet = false;
                                    }

                                    RequestSearchResultDataToControl(pageNoForUpDown, isNewTweet, keywordForUpDown, mConfigDataFix.readTweetCountFromNextPrev);
                                    mIgnoreUpDownKey = true;
                                }
                            }
                            else
                            {
                                // This check runs for any nonzero movement away from the top, in
                                // either direction, and it fires once the last item is fully in
                                // view.
                                ITweetControlBase tweetControl = lbSceneSearch.Items[lbSceneSearch.Items.Count - 1] as ITweetControlBase;

                                if (JudgeListItemInDisplay(lbSceneSearch, tweetControl, scvTarget.ViewportHeight) == true)
                                {
                                    if (mMainWnd.mSceneSearchState.isOpen == true)
                                    {
                                        isNewTweet = false;
                                    }
                                    else
                                    {
                                        isNewTweet = true;
                                    }

                                    if (CheckEnableUpDownSearchResult(ref pageNoForUpDown, false, ref keywordForUpDown) == true)
                                    {
                                        // Both edges request the same number of results,
                                        // readTweetCountFromNextPrev, from the fixed
                                        // configuration.
                                        RequestSearchResultDataToControl(pageNoForUpDown, isNewTweet, keywordForUpDown, mConfigDataFix.readTweetCountFromNextPrev);
                                        mIgnoreUpDownKey = true;
                                    }
                                }
                            }
                        }
                    }

                    // Without auto scroll, the selection follows the view. This is skipped in
                    // Playing status with a single item, which is treated as empty there.
                    if (mAutoScroll == false)
                    {
                        // オートスクロール中でなければ見ている位置のアイテムを選択状態にする
                        if ((mSvStatus == AppConst.SVStatus.Playing && lbTarget.Items.Count == 1) == false)
                        {
                            // If the selected item is still fully visible, its current Y is saved
                            // as the position the extent-change path restores. Otherwise
                            // SelectListItemInDisplay moves the selection, with true for a
                            // downward scroll and false for an upward one.
                            if (lbTarget.SelectedIndex != -1 && mSelectedItem != null && JudgeListItemInDisplay(lbTarget, mSelectedItem, e.ViewportHeight) == true)
                            {
                                // 選択されたツイートコントロールが表示領域内にある場合
                                // 選択されているツイートコントロールのオフセット量を保存
                                Point p = lbTarget.PointFromScreen(((FrameworkElement)mSelectedItem).PointToScreen(new Point(0, 0)));
                                SaveSelectedItemOffset(p.Y);
                            }
                            else
                            {
                                // 選択されたツイートコントロールが表示領域外にある場合、スクロール方向により選択状態を変更する
                                if (e.VerticalChange > 0)
                                {
                                    // 画面下
                                    SelectListItemInDisplay(lbTarget, true);
                                }
                                else if (e.VerticalChange < 0)
                                {
                                    // 画面上
                                    SelectListItemInDisplay(lbTarget, false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ListBox_ScrollChanged " + ex.ToString());
            }
        }


        #region ツイートデータ更新


        /// <summary>ツイートデータの比較</summary>
        /// <param name="obj1">比較元</param>
        /// <param name="obj2">比較先</param>
        /// <returns>比較結果</returns>
        private static int CompareTweetData(AppData.TweetData obj1, AppData.TweetData obj2)
        {
            // Orders tweets by ascending id, with the signature of a Comparison delegate usable
            // with List.Sort.
            return obj1.id.CompareTo(obj2.id);
        }




        /// <summary>検索結果データを現在保持ツイートへマージ</summary>
        /// <param name="srchTweetData">検索結果データ</param>
        /// <returns>マージ結果</returns>
        /// <remarks>現在保持しているツイートリスト(200件以下)へ検索結果をマージする。</remarks>
        private TweetMargeResult MargeTweetList(SearchTweetData srchTweetData)
        {
            // mMargeResult is a single shared instance that is reset and returned on every call,
            // so a caller that keeps the result will see it change on the next merge.
            try
            {
                // 検索結果リストの指定チャンネルのTweetData参照
                List<AppData.TweetData> tweetListRead = srchTweetData.channelData[(int)srchTweetData.currentChannelNo].tweetData;

                // The delete count is cleared here, and the add count is set again in the two
                // branches below that fill it.
                mMargeResult.mAddCount = 0;
                mMargeResult.mDelCount = 0;


                // ツイートリストが空だったら、
                if (mTweetList.Count == 0)
                {
                    // 先頭へ追加のみ
                    mMargeResult.mType = TweetMargeResult.MargeType.Update;
                    // On an empty list, every result is appended and the merge is reported as
                    // Update.
                    mMargeResult.mAddCount = tweetListRead.Count;

                    mTweetList.AddRange(tweetListRead);
                }
                else if (srchTweetData.PlaySearchModeTweetID() == true)      // 引数の指定ID起点のデータ取得
                {
                    // ツイートリストが空じゃなく、検索結果に対象とするツイートIDがあり、
                    mMargeResult.mAddCount = tweetListRead.Count;

                    {
                        // With an ID-anchored search, future results are inserted at the front and
                        // reported as After, and the list is then trimmed from the end to 200. For
                        // example, 180 held plus 50 read makes 230, so 30 are removed starting at
                        // index 200.
                        if (srchTweetData.PlaySearchTweetIDFuture() == true)
                        {
                            // 指定IDより前へ挿入のみ
                            mMargeResult.mType = TweetMargeResult.MargeType.After;

                            mTweetList.InsertRange(0, tweetListRead);

                            if (mTweetList.Count > 200)
                            {
                                mMargeResult.mDelCount = (mTweetList.Count - 200);
                                mTweetList.RemoveRange(200, mMargeResult.mDelCount);
                            }
                        }

                        else
                        {
                            // 指定IDより後へ追加のみ
                            mMargeResult.mType = TweetMargeResult.MargeType.Before;

                            // Past results are appended and reported as Before, and the list is
                            // trimmed from the front instead. For example, 230 entries lose their
                            // first 30.
                            mTweetList.AddRange(tweetListRead);

                            if (mTweetList.Count > 200)
                            {
                                mMargeResult.mDelCount = (mTweetList.Count - 200);
                                mTweetList.RemoveRange(0, mMargeResult.mDelCount);
                            }
                        }
                    }
                }
                else
                {
                    // ツイートリストが空じゃなく、検索結果に対象とするツイートIDがない場合、
                    // 初回検索、などが該当
                    // 全クリア後の追加のみ
                    mMargeResult.mType = TweetMargeResult.MargeType.Update;

                    // 件数取得クリア
                    mTweetList.Clear();

                    // Without an ID anchor, the list is replaced outright. The 200 cap is applied
                    // only in the two anchored branches above.
                    mTweetList.AddRange(tweetListRead);
                }
            }
            catch (Exception ex)
            {
                // After an exception, the partly updated mMargeResult is still returned.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".MargeTweetList " + ex.ToString());
            }

            return mMargeResult;
        }


        /// <summary>タイムリストにアイテムがあるか判定する情報を取得する</summary>
        /// <param name="なし"></param>
        /// <returns>判定結果　アイテムが空ならTrue、違うならFalse</returns>
        private bool IsEmptyTimelineList()
        {
            // In Playing status, a timeline holding only one item is reported as empty; in any
            // other status, only zero items counts as empty.
            if (this.mSvStatus == AppConst.SVStatus.Playing)
            {
                if (lbTimeline.Items.Count <= 1)
                {
                    return true;
                }
            }
            else
            {
                if (lbTimeline.Items.Count == 0)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
