/*
 * Runs the scene search list of the tweet window: it starts a filtered keyword search over
 * recorded tweets, merges each returned batch into lbSceneSearch, pages more results when the list
 * is scrolled to either end, switches between the collapsed view and the expanded view, and marks
 * programs as watched. The collapsed view holds a program control plus a tweet control for each
 * hit; the expanded view puts one program header in spProgramDispPanel and only that program's
 * tweets in the list. State is shared through mMainWnd.mSceneSearchState (isOpen, keyword,
 * filters, counts, collectMinId, expandMinId) and the mRequestTweetProcessing flag. isOpen must be
 * set before a request is made, because UpdateSceneSearchTweet drops any batch whose mode does not
 * match it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using static twitterAPforSV.SettingInfo;
using twitterAPforSV.Common;
using twitterAPforSV.UIControl;
using twitterAPforSV.Control;

namespace twitterAPforSV
{
	public partial class TweetDispWindow : Window
	{
        #region [UI更新処理関連]
        /// <summary>
        /// シーン検索結果の表示を更新します.
        /// </summary>
		/// <param name="srchTweetData"></param>
		private void UpdateSceneSearchTweet(AppData.SearchTweetData srchTweetData)
		{
			// Merges one result batch in a fixed order. It rejects a batch of the wrong mode,
			// drops tweets already in the displayed ID range, trims the list to its cap, inserts
			// the new controls, fixes the selection on a first display, and finally clears the
			// request flag and may re-request. Every exception is logged here instead of being
			// thrown to the caller.
			AppLog.OutLog(AppLog.LogLevel.Info, this.GetType().FullName + ".UpdateSceneSearchTweet Start");
			try {
                // エンドレスループに入られても困るので
                mIgnoreUpDownKey = false;

                // A batch for the other mode, such as a collapsed batch arriving after the user
                // expanded, is discarded; the finally block still runs, so mRequestTweetProcessing
                // is cleared and the retry check is still made.
                if (mMainWnd.mSceneSearchState.isOpen != srchTweetData.tweetExpanding) {
                    AppLog.OutLog(AppLog.LogLevel.Info, "[シーン検索]現在モードと更新データのモード違いにより終了");
                    return;
                }
				
				// 表示フォントサイズを取得
				string fontSizeStr = CommonProc.GetFontSizeString(mReso, mMainWnd.mSvWindowMode);

                // currentChannelNo picks which channelData entry carries this batch, and every
                // later read of tweetData goes through this index.
                int currentIndex = (int)srchTweetData.currentChannelNo;

				#region まとめ表示タブでの更新
				// 初回表示判断
				// 現在がまとめてから展開しているならば再度初回表示
				bool isFirstDisp = false;
                // Captured before anything is inserted, so the selection and scroll setup further
                // down only runs when the list was empty on entry.
                if (lbSceneSearch.Items.Count == 0) {
                    isFirstDisp = true;
				}

                // 一部未来側から取得要求が発生して、時系列的に間違った状態で
                // まとめ直しが発生するので、リストにあるデータを一度消去する
                if (lbSceneSearch.Items.Count >= 2) {
                    // The displayed ID range is read from the first and last items, stepping one
                    // item inward when an end holds a SearchResultEdge marker. Batch entries whose
                    // searchId falls in that inclusive range are removed. Example: with the list
                    // showing 10 to 30 and a batch of 28, 29, 30, 31 and 32, only 31 and 32
                    // survive.
                    var childControl0 = lbSceneSearch.Items[0] as ITweetControlBase;
                    if (childControl0.GetControlType() == AppConst.ControlType.SearchResultEdge) {
                        childControl0 = lbSceneSearch.Items[1] as ITweetControlBase;
                    }
                    var childControlMax = lbSceneSearch.Items[lbSceneSearch.Items.Count - 1] as ITweetControlBase;
                    if (childControlMax.GetControlType() == AppConst.ControlType.SearchResultEdge) {
                        childControlMax = lbSceneSearch.Items[lbSceneSearch.Items.Count - 2] as ITweetControlBase;
                    }

                    ulong id0Value = childControl0.GetID();
                    ulong idMaxValue = childControlMax.GetID();

                    // Iterating from the end lets RemoveAt shift only entries that have already
                    // been checked.
                    for (int i = srchTweetData.channelData[currentIndex].tweetData.Count - 1; i >= 0; i--) {
                        ulong idValue = srchTweetData.channelData[currentIndex].tweetData[i].searchResultEntity.searchId;
                        if (id0Value <= idValue && idValue <= idMaxValue) {
                            srchTweetData.channelData[currentIndex].tweetData.RemoveAt(i);
                        }
                    }
                }

                // 展開状態で直接一つ目を削除すると、検索リクエストは出来なくなり不正確データが出来るので、一つ削除で再度取りに行く処理判定は入れない
				int deleteCnt = 0;
                if (!srchTweetData.tweetExpanding) {
                    // In the collapsed view each hit adds two items, so the cap is 400 items (200
                    // pairs), while the expanded view caps at 200 tweets. Example: 380 items plus
                    // 20 collapsed hits gives 380 + 40 - 400 = 20 removals; a zero or negative
                    // result removes nothing.
                    deleteCnt = lbSceneSearch.Items.Count + (srchTweetData.channelData[currentIndex].tweetData.Count * 2) - 400;
                } else {
                    deleteCnt = lbSceneSearch.Items.Count + srchTweetData.channelData[currentIndex].tweetData.Count - 200;
                }
                try {
                    for (int i = 0; i < deleteCnt; i++) {
                        // Trims from the side opposite to where this batch will be inserted below.
                        // A collapsed future batch is appended, so the top goes; an expanded past
                        // batch is placed after the old items, so the top goes; otherwise items
                        // are taken from the bottom.
                        if ((srchTweetData.tweetExpanding == false && srchTweetData.PlaySearchTweetIDFuture()) ||
                            (srchTweetData.tweetExpanding == true && srchTweetData.PlaySearchTweetIDPast())) {
                            lbSceneSearch.Items.RemoveAt(0);
                        }
                        else {
                            lbSceneSearch.Items.RemoveAt(lbSceneSearch.Items.Count - 1);
                        }
                    }
                } catch (Exception ex) {
                    // If the count to remove exceeds the items left, RemoveAt throws on the empty
                    // list; catching it here ends trimming but still lets the new items be
                    // inserted.
                    AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UpdateSceneSearchTweet" + ex.ToString());
                }
                #endregion

                if (srchTweetData.tweetExpanding == false) {
					#region まとめ表示タブでの更新
                    AppLog.OutLog(AppLog.LogLevel.Info, this.GetType().FullName + ".UpdateSceneSearchTweet まとめ表示の更新");
					// 展開中ツイートのフォントがおかしくならないように
					ChangeVisibleTwitterBirdBar(false);

					// Each hit becomes a program control followed by its tweet control. A future
					// batch is appended in order; otherwise pair k goes to indexes 2k and 2k+1, so
					// a batch of three lands at 0 to 5 above the old items in batch order.
					for (int dataIndex = 0; dataIndex < srchTweetData.channelData[currentIndex].tweetData.Count; dataIndex++)
					{
						// プログラム情報を指しているのでコピーを作る必要はない
						AppData.TweetData data = srchTweetData.channelData[currentIndex].tweetData[dataIndex];
						SearchResultProgramControl programControl = new SearchResultProgramControl(this, mContextMenuSearch);
						programControl.SetData(data);

                        // SVD視聴状態を設定
                        programControl.UpdateViewState(this.GetSvdViewState(data.searchResultEntity.svdPath));
                        TweetControl tweetControl = new TweetControl(TweetControl.TweetControlType.SearchResultClose, false, mContextMenuSearch);
						tweetControl.SetData(data);
						tweetControl.SetFontSize(fontSizeStr);
                        if (srchTweetData.PlaySearchTweetIDFuture()) {
                            lbSceneSearch.Items.Add(programControl);
                            lbSceneSearch.Items.Add(tweetControl);
                        }
                        else {
                            lbSceneSearch.Items.Insert(dataIndex * 2, programControl);
                            lbSceneSearch.Items.Insert((dataIndex * 2) + 1, tweetControl);
                        }
                    }
						
					// 最後まで削除対象アイテムが残っているとおかしくなるので更新
					lbSceneSearch.UpdateLayout();
                    #endregion

                    #region 初回表示の場合はスクロール位置/選択位置を調整する

                    // On a first display after coming back from the expanded view, expandMinId
                    // holds the program's searchId set by ChangeResultDispMode. That item is
                    // selected and scrolled so its top meets the top of the viewport; with no
                    // remembered ID the first item is selected.
                    if (isFirstDisp && lbSceneSearch.Items.Count > 0) {
                        // 番組から戻った場合はその番組を中心に配置するようにする
                        if (mMainWnd.mSceneSearchState.expandMinId > 0) {
                            for (int i = 0; i < lbSceneSearch.Items.Count; i++) {
                                // 一致するものを選択して中央にくるようにスクロール
                                if (((ITweetControlBase)lbSceneSearch.Items[i]).GetID() == mMainWnd.mSceneSearchState.expandMinId) {
                                    lbSceneSearch.ScrollIntoView(lbSceneSearch.Items[i]);
                                    lbSceneSearch.UpdateLayout();
                                    ChangeControlSelect(lbSceneSearch, i);

                                    // The item's top is mapped into list coordinates and added to
                                    // the current offset. Example: an offset of 120 and an item at
                                    // y = 45 scrolls to 165.
                                    Point point = lbSceneSearch.PointFromScreen(((UIElement)lbSceneSearch.Items[i]).PointToScreen(new Point(0, 0)));
                                    mScrollViewerSceneSearch.ScrollToVerticalOffset(mScrollViewerSceneSearch.VerticalOffset + point.Y);
                                    this.SaveSelectedItemOffset(0);

                                    // 確実にUI更新を行う
                                    lbSceneSearch.UpdateLayout();
                                    break;
                                }
                                
                            }
                        }
                        // 下側から探してくるようにして上側を見つけるようにする
                        else {
                            ChangeControlSelect(lbSceneSearch, 0);
                            lbSceneSearch.ScrollIntoView(lbSceneSearch.Items[0]);
                        }
                    }
                    #endregion
				}
                else {
                    // Expanded view: the bird bar is shown and the list holds only tweets of the
                    // header's program.
                    AppLog.OutLog(AppLog.LogLevel.Info, this.GetType().FullName + ".UpdateSceneSearchTweet 展開表示の更新 tweetCnt=" + lbSceneSearch.Items.Count.ToString());
                    #region 展開表示タブでの更新
					// ツイッタータブのバーを動かしてツイートの先頭の要らない部分を隠す
					ChangeVisibleTwitterBirdBar(true);
                    // If index 0 of the panel is not a SearchResultProgramControl this is null,
                    // and a header is then built from the batch's first entry, which is the last
                    // one handled by the reverse loop.
                    var programControl = spProgramDispPanel.Children[0] as SearchResultProgramControl;
                    // 展開表示の文言を更新
                    this.spProgramDispPanel.Dispatcher.Invoke(new Action(
                    () => {
                        try {
                            // The original count is fixed before the loop. A non-future batch is
                            // inserted tweet by tweet at that one index while walking backward, so
                            // it ends up after the old items in batch order. A future batch
                            // inserted at 0 also keeps its order: for a, b, c it inserts c, then
                            // b, then a, giving a, b, c above the old items.
                            int orgSceneSearchCount = lbSceneSearch.Items.Count;
                            // 配列の最後から持って来るので番組情報を最後に持って来ることで、上に追加される
                            for (int dataIndex = srchTweetData.channelData[currentIndex].tweetData.Count - 1; dataIndex >= 0; dataIndex--) {
                                // プログラム情報を指しているのでコピーを作る必要はない
                                AppData.TweetData data = srchTweetData.channelData[currentIndex].tweetData[dataIndex];
                                if (programControl == null && dataIndex == 0) {
                                    // 引数の解釈は関連付いた番組ではなく当該ツイートからか関連付いた番組からの表示かを記憶
                                    SearchResultProgramControl programControl2 = new SearchResultProgramControl(this, mContextMenuSearchExpand);
                                    programControl2.SetData(data);
                                    spProgramDispPanel.Children.Add(programControl2);
                                }
                                TweetControl tweetControl = new TweetControl(TweetControl.TweetControlType.SearchResultOpen, false, mContextMenuSearchExpand);
                                tweetControl.SetData(data);
                                tweetControl.SetFontSize(fontSizeStr);
                                if (srchTweetData.PlaySearchTweetIDFuture()) {
                                    lbSceneSearch.Items.Insert(0, tweetControl);
                                }
                                else {
                                    lbSceneSearch.Items.Insert(orgSceneSearchCount, tweetControl);
                                }
                            }
                            // 初回表示の場合は最下部を初期選択とする
                            if (isFirstDisp) {
                                if (lbSceneSearch.Items.Count > 0) {
                                    int index = lbSceneSearch.Items.Count - 1;
                                    ChangeControlSelect(lbSceneSearch, index);
                                }
                            }
                        } catch (Exception ex) {
                            AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UpdateSceneSearchTweet invoke " + ex.ToString());
                        }
                    }));
                    #endregion
                }
			
				#region 読込完了時のログ出力

				StringBuilder info = new StringBuilder();
				info.AppendFormat(this.GetType().FullName + ".UpdateSceneSearchTweet ");
                if (srchTweetData.channelData[(int)srchTweetData.currentChannelNo].tweetData.Count > 0) {
                    info.AppendFormat("id=[{0}]-[{1}]", srchTweetData.channelData[(int)srchTweetData.currentChannelNo].tweetData[0].searchResultEntity.searchId.ToString(), srchTweetData.channelData[(int)srchTweetData.currentChannelNo].tweetData[srchTweetData.channelData[(int)srchTweetData.currentChannelNo].tweetData.Count - 1].id.ToString());
				}
				else {
					info.Append("Tweet 0");
				}
				#endregion
			}
			catch (Exception ex) {
				AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UpdateSceneSearchTweet " + ex.ToString());
			}
			finally {
                // Always cleared, even after an early return or an exception, so a new page
                // request can be made; the retry below sets it again if it issues a request.
                mRequestTweetProcessing = false;

				#region リストボックスの件数が少な過ぎる場合は、更に取りに行く

				// シーン検索件数が少なすぎるなバグった場合リカバー動作
                if (mIsSceneResultRetry == true && this.MainWnd.mSceneSearchState.isOpen == false && mSceneRetryCnt < 2) {
                    try {
						// 最大表示件数 か 検索での取得件数 まで表示できていないなら再取得
                        if ((lbSceneSearch.Items.Count / 2 < 200) && 
                            ((lbSceneSearch.Items.Count / 2 < (int)mMainWnd.mSceneSearchState.programCnt))){
							
							// 番組単位で取得しているので、まとめ表示なら番組数で取りに行く
							TwitterAPControl.GetInstance().SearchKeywordRequest(
								0, 
                                AppConst.SearchVector.Future, 
								(ushort)mMainWnd.mSceneSearchState.programCnt, 
                                mMainWnd.mSceneSearchState.isOpen,
                                string.Empty); // まとめ表示で取り直し

                            AppLog.OutLog(AppLog.LogLevel.Debug, "シーン検索結果 再取得(まとめ表示) " + 
                                string.Format("表示中の番組数:{0}／検索にヒットした番組数:{1}", lbSceneSearch.Items.Count / 2, mMainWnd.mSceneSearchState.programCnt));
                            mRequestTweetProcessing = true;
                            mSceneRetryCnt++;
                        }
                    }
                    catch (Exception ex) {
                        AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UpdateSceneSearchTweet (結果再取得失敗)" + ex.ToString());
                    }
                }
				#endregion
			}
		}

        #endregion
        #region [UI画面切り替えイベント]

        /// <summary>
        /// Plays the chosen scene: it asks the control to play the SVD at the tweet's position,
        /// hands the scene keyword and SVD path to the timeline's keyword state, and switches to
        /// the Sequential tab. Failures are only logged.
        /// </summary>
        public void DecideSceneSearchCallback(ulong id, string svdFilePath, DateTime recStartTime, DateTime tweetTime)
        {
            // シーン検索一覧で決定キー操作
            try
            {
                string strLog = string.Format("UI シーン再生要求 svdPath={0}, recStart={1}, time={2}", svdFilePath, recStartTime, tweetTime);
                AppLog.OutLog(AppLog.LogLevel.Info, strLog);

                // 再生する番組と再生位置を設定する
                TwitterAPControl.GetInstance().SetPlayProgramAndPosition(svdFilePath, recStartTime, tweetTime);

                // タイムライン側の設定を変更して、次回のキーワード検索確認でキーワードが有効になる
                mKeywordSearchStateTimeline.mSearchKeyword = mMainWnd.mSceneSearchState.keyword;
                // The flags mark the timeline state as changed, as showing its panel, and as not
                // yet played for the new path.
                mKeywordSearchStateTimeline.IsChanged = true;
                mKeywordSearchStateTimeline.IsDispPanel = true;
                mKeywordSearchStateTimeline.IsSvdPlayed = false;
                mKeywordSearchStateTimeline.mSvdFilePath = svdFilePath;
                ChangeShowModeTab(AppConst.TweetShowMode.Sequential);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".DecideSceneSearchCallback " + ex.ToString());
            }
        }
        #endregion

        #region SVD視聴状態対応

        /// <summary>
        /// 番組視聴状態を取得します.
        /// </summary>
        /// <param name="svdPath"></param>
        /// <returns></returns>
        private bool GetSvdViewState(string svdPath)
        {
            // Scans the play status records in order and returns mLooked of the first record whose
            // path equals svdPath. With no match, or with an exception such as a null svdPath
            // failing at Equals, a warning is logged and false is returned.
            try
            {
                // SVDパスが一致する視聴状態を探す
                foreach (var record in TwitterAPControl.GetInstance().GetSvdPlayStatus)
                {
                    if (svdPath.Equals(record.mSvdPath))
                    {
                        return record.mLooked;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".GetViewState " + ex.ToString());
            }

            AppLog.OutLog(AppLog.LogLevel.Warning, "視聴状態が取得出来ない " + svdPath);
            return false;
        }

        /// <summary>
        /// 視聴状態が変更されたことを通知する
        /// </summary>
        /// <param name="status"></param>
        public void ChangePlayStatus(AppData.RecSearchSvdPlayStatus status)
        {
            // Marks the program with the given SVD path as watched in whichever view is shown. It
            // always sets the state to true and never clears it. The work is marshalled to the UI
            // thread with Dispatcher.Invoke.
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Info, "    視聴状態更新:" + status.mSvdPath);

                // UIスレッドに制御を戻して描画が行われるようにイベント実行させる
                this.Dispatcher.Invoke(
                    () =>
                    {
                        try
                        {
                            // Collapsed view: only program controls are checked, and the loop
                            // stops at the first matching path, so only one entry is updated.
                            if (mMainWnd.mSceneSearchState.isOpen == false)
                            {
                                // 表示中の要素を更新して、内部処理と表示会ツイートの視聴状態を合わせる
                                for (int i = 0; i < lbSceneSearch.Items.Count; i++)
                                {
                                    if (((ITweetControlBase)lbSceneSearch.Items[i]).GetControlType() == AppConst.ControlType.SearchResultProgram)
                                    {
                                        SearchResultProgramControl searchResult = lbSceneSearch.Items[i] as SearchResultProgramControl;
                                        if (searchResult.SearchResultData.svdPath.Equals(status.mSvdPath))
                                        {
                                            searchResult.UpdateViewState(true);
                                            // 一致するSVDは一度だけ
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // 展開表示
                                if (spProgramDispPanel.Children.Count == 0)
                                {
                                    AppLog.OutLog(AppLog.LogLevel.Warning, "展開表示なのに番組名表示コントロールが無い！");
                                    // Returns from the dispatched lambda only; the outer try has
                                    // nothing further to do.
                                    return;
                                }
                                // In the expanded view only the header control can show the
                                // watched state.
                                SearchResultProgramControl searchResult = spProgramDispPanel.Children[0] as SearchResultProgramControl;
                                if (searchResult != null && searchResult.SearchResultData.svdPath.Equals(status.mSvdPath))
                                {
                                    searchResult.UpdateViewState(true);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ChangePlayStatus Invoke " + ex.ToString());
                        }
                    }
                );
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".GetViewState " + ex.ToString());
            }
        }
        #endregion


        #region [キーワード検索関連]

        /// <summary>
        /// シーン検索画面のキーワード入力から検索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSceneSearch_Click(object sender, RoutedEventArgs e)
        {
			// Starts a new search. It cancels any pending page request, forces the collapsed view,
			// stores the keyword and the three filter values, saves them through
			// UpdateSceneSearchConfig, clears the old results and counts, and calls
			// SearchKeywordFromRecTweet with SceneSearchStateCallback.
			try {
                mRequestTweetProcessing = false;

                // 検索中で終わっていない場合を考慮
                mMainWnd.mSceneSearchState.isOpen = false;

                // 検索パネル側の状態更新
                this.spProgramDispPanel.Children.Clear();
                ChangeVisibleTwitterBirdBar(false);

                // シーン検索条件を記憶する
                mMainWnd.mSceneSearchState.keyword = tbxSceneSearchKeyword.Text;

                // Each combo box must have a selection: a null SelectedValue makes ToString throw,
                // and the catch below logs it with no search started. ToValue maps the shown text
                // to the stored value through the matching info list.
                mMainWnd.mSceneSearchState.lookType = new LookTypeInfo().ToValue(cbViewStatus.SelectedValue.ToString(), mLookTypeInfoList);
                AppLog.OutLog(AppLog.LogLevel.Info, string.Format("    btnSceneSearch_Click : 視聴状態(value={0}, view={1})", this.mMainWnd.mSceneSearchState.lookType, cbViewStatus.SelectedValue.ToString()));

                mMainWnd.mSceneSearchState.recDateType = new RecordDateTypeInfo().ToValue(cbRecDate.SelectedValue.ToString(), mRecordDateTypeInfoList);
                mMainWnd.mSceneSearchState.genreType = new GenreInfo().ToValue(cbCategory.SelectedValue.ToString(), mGenreInfoList);

                // 新しいキーワードとしてシーンリストに登録しておく
                mMainWnd.UpdateSceneSearchConfig();

                // シーン検索要求
                List<string> keywords = new List<string>();
                // The necessary keyword list is passed empty, so only the single keyword in
                // keywords applies.
                List<string> necessaryKeywords = new List<string>();
                keywords.Add(mMainWnd.mSceneSearchState.keyword);

                StringBuilder info = new StringBuilder();
				info.Append("シーン検索開始\r\n");
				info.AppendFormat("  キーワード：{0}", mMainWnd.mSceneSearchState.keyword);
				info.AppendFormat("  視聴状態：{0}", mMainWnd.mSceneSearchState.lookType.ToString());
				info.AppendFormat("  録画日：{0}", mMainWnd.mSceneSearchState.recDateType.ToString());
				info.AppendFormat("  ジャンル：{0}", mMainWnd.mSceneSearchState.genreType.ToString());
				AppLog.OutLog(AppLog.LogLevel.Info, info.ToString());
				
                // 既存検索結果のクリア
                lbSceneSearch.Items.Clear();
                mMainWnd.mSceneSearchState.tweetCnt = 0;
                mMainWnd.mSceneSearchState.programCnt = 0;

                tblSearchResult.Visibility = Visibility.Hidden;
                bool isSearching = TwitterAPControl.GetInstance().SearchKeywordFromRecTweet(keywords, necessaryKeywords, SceneSearchStateCallback,
                    mMainWnd.mSceneSearchState.lookType,     // value = 0 全部、1 視聴済、2 未視聴
                    mMainWnd.mSceneSearchState.recDateType,  // value = -1 全部、0 今日、3日以内、7日以内、31日以内、180日以内、365日以内
                    mMainWnd.mSceneSearchState.genreType);    // value = -1 全部、0 ニュース、1 スポーツ、2 情報、3 バラエティ、4 ドラマ・映画、5 音楽、6 アニメ・特撮、 7 アダルト、99 その他(未使用だが検索では使用する)
				
                // When the search cannot start, isSearching is left false and the Info1003 message
                // is shown, so the screen does not wait on a search that will never report back.
                if (isSearching)
                {
                    mMainWnd.mSceneSearchState.isSearching = true;
                }
                else
                {
                    // 多重処理中は検索結果がなく終了して固まらないように対策
                    mMainWnd.mSceneSearchState.isSearching = false;
					tblSearchResult.Text = Properties.Resources.Info1003;
					tblSearchResult.Visibility = Visibility.Visible;
                }

                // The display state is refreshed after isSearching is set, so the screen reflects
                // the new search state.
                this.SetDispSceneSearchState();
                lbSceneSearch.Focus();
            }
			catch (Exception ex) {
				AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".btnSceneSearch_Click " + ex.ToString());
			}
        }

        /// <summary>
        /// シーン検索画面の絞込み条件入力を閉じる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDetailClose_Click(object sender, RoutedEventArgs e)
        {
			try {
				// Closing the detail panel also resets the three filters to their first entries,
				// so hidden filters cannot narrow the next search.
				DispSceneSearchDetailPanel(false);
                cbViewStatus.SelectedIndex = 0;
                cbCategory.SelectedIndex = 0;
                cbRecDate.SelectedIndex = 0;
			}
			catch (Exception ex) {
				AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".btnDetailClose_Click " + ex.ToString());
			}
        }

        /// <summary>
        /// シーン検索の検索を止める
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSceneSearchStop_Click(object sender, RoutedEventArgs e)
        {
			try {
                // Only asks the control to cancel; completion is still reported through the search
                // callback.
                TwitterAPControl.GetInstance().CancelSearchKeywordFromRecTweet();
			}
			catch (Exception ex) {
				AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".btnSceneSearchStop_Click " + ex.ToString());
			}
        }

        /// <summary>
        /// シーン検索の状態と入力条件をクリアする
        /// </summary>
        private void btnSceneSearchClear_Click(object sender, RoutedEventArgs e)
        {
			try {
                // Resets the stored search state, then the inputs; clearing the keyword text
                // raises TextChanged, which re-evaluates the search button.
                mMainWnd.ClearSceneSearchState();
                btnSceneSearchClear.IsEnabled = false;

                tbxSceneSearchKeyword.Text = string.Empty;
                cbViewStatus.SelectedIndex = 0;
                cbRecDate.SelectedIndex = 0;
                cbCategory.SelectedIndex = 0;
				
			}
			catch (Exception ex) {
				AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".btnSceneSearchClear_Click " + ex.ToString());
			}
        }

        /// <summary>
        /// シーン検索画面で絞込みの条件入力を開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddQuery_Click(object sender, RoutedEventArgs e)
        {
			try {
				// After the detail panel opens, the selected item is scrolled back into view.
				DispSceneSearchDetailPanel(true);
                if (mSelectedItem != null)
                {
                    lbSceneSearch.ScrollIntoView(mSelectedItem);
                }
			}
			catch (Exception ex) {
				AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".btnAddQuery_Click " + ex.ToString());
			}
        }

        /// <summary>
        /// まとめ→展開のボタンを押してそのコントロールをクリックされた際はスクロールさせない展開にしたい、
        /// そのために押下時に状態をリセットする必要が在る
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lbSceneSearch_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try {
                // Clears the scroll-by-add flags on press, so an expand triggered by this click
                // does not scroll the list.
                AllClearIsScrollByAddFlag();
			}
			catch (Exception ex) {
				AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".lbSceneSearch_PreviewMouseLeftButtonDown " + ex.ToString());
			}
        }
		
		/// <summary>
		/// リストボックスのステータスに応じて処理を振り分ける
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lbSceneSearch_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try {
                // Pages more results when the mouse is released with the list scrolled to an end.
                // It only acts in SceneSearch mode with a non-empty list and a scroll viewer.
                mIgnoreUpDownKey = false;

                if (mCurrentShowMode != AppConst.TweetShowMode.SceneSearch) {
                    return;
                }

                if (lbSceneSearch.Items.Count == 0) {
                    // 未アイテム
                    return;
                }

                // 現在のスクロールビュアーを取得

                ScrollViewer crtScrollViewer = GetCurrentScrollViewer();
                if (crtScrollViewer == null) {
                    return;
                }

                ulong minSearchId = 0;
                string programFile = string.Empty;
                bool isUpperListAdd = true;
					// An offset within DOUBLE_EQUAL_MARGIN of 0 counts as the top. A list that
					// does not scroll has ScrollableHeight 0, so it always takes this top branch.
					if (Math.Abs(crtScrollViewer.VerticalOffset - 0) <= DOUBLE_EQUAL_MARGIN)
					{
						// 上に到達
						if (CheckEnableUpDownSearchResult(ref minSearchId, true, ref programFile))
						{
                            if (mMainWnd.mSceneSearchState.isOpen) {
                                // 展開表示 上を見ているので番組を足す（後ろに足すと見ている先頭が戻る）
                                isUpperListAdd = true;
                            }
                            else {
                                // まとめ表示 上を見ているので後に戻って差が付く
                                isUpperListAdd = false;
                            }
							// At the top, the expanded view adds above and the collapsed view
							// requests in the other direction; reaching the bottom reverses both
							// choices. Each request asks for readTweetCountFromNextPrev items.
							RequestSearchResultDataToControl(minSearchId, isUpperListAdd, programFile, mConfigDataFix.readTweetCountFromNextPrev);
						}
					}
					else if (Math.Abs(crtScrollViewer.VerticalOffset - crtScrollViewer.ScrollableHeight) <= DOUBLE_EQUAL_MARGIN)
					{
						// 下に到達
						if (CheckEnableUpDownSearchResult(ref minSearchId, false, ref programFile))
						{
                            if (mMainWnd.mSceneSearchState.isOpen) {
                                // 展開表示 下を見ているので先頭差し戻し前提（前に足すと戻りなしで進んで差が出来ない）
                                isUpperListAdd = false;
                            }
                            else {
                                // まとめ表示 下を見ているので先頭差し戻し前提（前に足すと戻りなしで進んで差が出来ない）
                                isUpperListAdd = true;
                            }
							RequestSearchResultDataToControl(minSearchId, isUpperListAdd, programFile, mConfigDataFix.readTweetCountFromNextPrev);
						}
					}
			}
			catch (Exception ex) {
				AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".lbSceneSearch_PreviewMouseLeftButtonUp " + ex.ToString());
			}
        }

        private void lbSceneSearch_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }
        #endregion

        #region [UI制御]

        /// <summary>
        /// キーワード検索（展開）表示のON/OFFを切り替えを行います.
        /// </summary>
        public void ChangeResultDispMode(bool isOpen, object target)
		{
			// Switches between the expanded and collapsed views. It cancels pending page work,
			// selects target, and returns when the mode is unchanged. isOpen is set before any
			// request so UpdateSceneSearchTweet accepts the batches that follow, then the list is
			// rebuilt from a request placed just before the relevant search ID.
			AppLog.OutLog(AppLog.LogLevel.Info, "[シーン検索]展開／まとめ表示切替 " + isOpen.ToString());
			try {
				// 中途処理自体をキャンセルする
				mRequestTweetProcessing = false;

				// 今表示している番組を対象に選択されるようにする 
				if (target != null) {
					ChangeControlSelect(lbSceneSearch, (ITweetControlBase)target);
				}

				// 表示状態が変化しない変更不要
				if (mMainWnd.mSceneSearchState.isOpen == isOpen) {
					AppLog.OutLog(AppLog.LogLevel.Error, "[シーン検索]展開／まとめ表示切替 現状のモードと変わらないので無視します");
					return;
				}

				this.mMainWnd.mSceneSearchState.isOpen = isOpen;
				
				SetDispSceneSearchState();
					
				if (isOpen == true) {
					#region 検索結果：展開

					ChangeVisibleTwitterBirdBar(true);
					
					// 現在データで表示されている物から最小の検索番号を持っておく

					ITweetControlBase tweetControl = null;

					// 最小のツイートID
					if (lbSceneSearch.Items.Count > 0) {
						// The first item's ID is kept as collectMinId so that collapsing later can
						// re-request from the same place.
						tweetControl = lbSceneSearch.Items[0] as ITweetControlBase;
						this.mMainWnd.mSceneSearchState.collectMinId = tweetControl.GetID();
					}

					spProgramDispPanel.Children.Clear();

					// Expanding needs a selected program; with no selection the method stops after
					// the header panel has been cleared.
					if(lbSceneSearch.SelectedIndex < 0) {
						AppLog.OutLog(AppLog.LogLevel.Error, "[シーン検索]展開／まとめ表示切替 まとめ表示なのに選択がない！");
						return;
					}
					
					// ステータスに持たせてもよいかもしれないが、取得して検索完了結果に合わせて表示へ内容や件数を出しているので、
					// ここでは必ず取得して更新する必要がある（モードがツイッタータブの時）
					SearchResultProgramControl basePrgCon = lbSceneSearch.Items[lbSceneSearch.SelectedIndex] as SearchResultProgramControl;
					// The selected program control is captured before the list is cleared; its
					// data is copied into a new header that uses the expanded context menu.
					lbSceneSearch.Items.Clear();

					SearchResultProgramControl progCon = new SearchResultProgramControl(this, mContextMenuSearchExpand);
					progCon.CopyData(basePrgCon);
					progCon.ChangeDispMode();	// 表示形態は独自に代える
					spProgramDispPanel.Children.Add(progCon);

					// Init1009 is formatted with the header program's hit count.
					tblSearchResult.Text = string.Format(Properties.Resources.Init1009, progCon.SearchResultData.hitCnt);
					
					// 番組情報を最小にしたかったけど無かったので、1つ前から持ってきて次に即時に消す
					RequestSearchResultDataToControl(basePrgCon.SearchResultData.searchId - 1, true, basePrgCon.SearchResultData.svdPath, mConfigDataFix.readTweetCountFromTime);

					#endregion
				} else {
					#region 検索結果：まとめ

					ChangeVisibleTwitterBirdBar(false);
					lbSceneSearch.Items.Clear();

					// 今見ている番組を特定する
					SearchResultProgramControl progCon = spProgramDispPanel.Children[0] as SearchResultProgramControl;

					// 展開表示を消す
					spProgramDispPanel.Children.Clear();

					// Init1008 is formatted with the program count and the tweet count of the
					// search.
					tblSearchResult.Text = string.Format(Properties.Resources.Init1008, mMainWnd.mSceneSearchState.programCnt, mMainWnd.mSceneSearchState.tweetCnt);

					// 現在表示している番組を番頭取得で再取得してくると、番組だけで再取得しないで収まってしまう不具合を回避するため3つ前から取得して、２つ消す（番組情報２つ分）
					ulong tweetID = progCon.SearchResultData.searchId;

					// 展開後に展開前と位置調整するために番組側のIDを記録する
					if (this.mMainWnd.mSceneSearchState.collectMinId >0) {
						tweetID = this.mMainWnd.mSceneSearchState.collectMinId;
						this.mMainWnd.mSceneSearchState.expandMinId = progCon.SearchResultData.searchId;
					}
					// UIの状態を確立してからリストごとデータを取得する

					// 先頭は番組情報が来る
					RequestSearchResultDataToControl(tweetID -1, true, null, mConfigDataFix.readTweetCountFromTime);

					#endregion
				}
			} catch (Exception ex) {
				AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ChangeResultDispMode " + ex.ToString());
			}
        }

        /// <summary>
        /// ツイッター表示用に見えない上の部分を下げる
        /// </summary>
        /// <param name="isVisible"></param>
        private void ChangeVisibleTwitterBirdBar(bool isVisible)
        {
            // Visible sets the panel two units taller than the bird image; hidden sets it to
            // Hidden with height 0 so it takes no space.
            if (isVisible) {
                this.spTwitterBirdBackPanel2.Visibility = Visibility.Visible;
                this.spTwitterBirdBackPanel2.Height = this.imgTwitterBird2.Height + 2;
            }
            else {
                this.spTwitterBirdBackPanel2.Visibility = Visibility.Hidden;
                this.spTwitterBirdBackPanel2.Height = 0;
            }
        }

        /// <summary>
        /// シーン検索リストのアクティブ状態を切り替える
        /// </summary>
        /// <param name="isActivated"></param>
        private void ChangeActivateSceneSearch(bool isActivated)
        {
            // On activation, the selected control gets GotFocus, or with no selection the bottom
            // item (expanded) or top item (collapsed) is selected. On deactivation the selected
            // control gets LostFocus. Errors are logged.
            int selectIndex = -1;
            AppLog.OutLog(AppLog.LogLevel.Debug, this.GetType().FullName + ".ChangeActivateSceneSearch");
            try {
                selectIndex = lbSceneSearch.SelectedIndex;


                // アクティブになった場合は表示するだけ
                if (isActivated == true) {
                    // 選択状態にするとアクティブにならなくなった場合にフォーカスするのと自動的にスクロールさせない
                    if (selectIndex != -1) {
                        ITweetControlBase itc = lbSceneSearch.Items[selectIndex] as ITweetControlBase;
                        itc.GotFocus();
                    }
                    else {
                        // シーン検索後はどちらか見たいのエリアを見比べるので選択指定する
                        if (mMainWnd.mSceneSearchState.isOpen) {
                            // 展開表示なので最下部を選択する
                            ChangeControlSelect(lbSceneSearch, lbSceneSearch.Items.Count - 1);
                        }
                        else {
                            // まとめ表示なので先頭を選択する
                            ChangeControlSelect(lbSceneSearch, 0);
                        }
                    }
                }
                else {
                    if (selectIndex != -1) {
                        ITweetControlBase itc = lbSceneSearch.Items[selectIndex] as ITweetControlBase;
                        itc.LostFocus();
                    }
                }
            }
            catch (Exception ex) {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ChangeActivateTimeline " + ex.ToString());
            }
        }


        #endregion

        private void tbxSceneSearchKeyword_TextChanged(object sender, TextChangedEventArgs e)
        {
			// Every edit of the keyword re-evaluates the search button through
			// EnableBtnSceneSearch.
			try {
                // 無効に切り替えるのはクリアボタンと1つ以上の検索結果が残っている場合
                EnableBtnSceneSearch();
			}
			catch (Exception ex) {
				AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".tbxSceneSearchKeyword_TextChanged " + ex.ToString());
			}
        }

        #region [キーワードツイート検索の前後移動]

        /// <summary>
        /// 指定したキーワード部分記録ツイート一致遡り/前転確認
        /// </summary>
        /// <param name="searchId">取得が決まったら取得する最小の番号</param>
        /// <param name="isUp">上方向に検索する場合はtrue</param>
        /// <param name="svdPath">展開表示の場合は表示中の番組のSVDパスを返す</param>
        /// <returns>新規データ取得するならtrue</returns>
        private bool CheckEnableUpDownSearchResult(ref ulong searchId, bool isUp, ref string svdPath)
        {
            // Both outputs are reset first, so a false result always leaves searchId 0 and svdPath
            // null. The result is true only when a page exists in the asked direction, with
            // searchId set to the ID of the item at that end.
            try {
                searchId = 0;
                svdPath = null;

                if (lbSceneSearch.Items.Count == 0) {
                    // 件数0なら番組情報そのものがないのでダメ
                    return false;
                }

                // アイテムの番組情報を元に検索と挿入をするメソッドを作る
                if (this.mMainWnd.mSceneSearchState.isOpen == true) {
                    #region [検索結果：展開]
                    // Expanded view: an end holding a SearchResultEdge marker means that direction
                    // has no more data; otherwise the end item's ID and the header's SVD path are
                    // returned.
                    SearchResultProgramControl resultProgramData = spProgramDispPanel.Children[0] as SearchResultProgramControl;
                    if (isUp == true) {
                        // 上方向の遡り（リストには下方向データが続いているが、追加すると挙動がおかしいので見せないリストで処理する
                        ITweetControlBase itbase = lbSceneSearch.Items[0] as ITweetControlBase;
                        // エッジは除く
                        if (itbase.GetControlType() != AppConst.ControlType.SearchResultEdge) {
                            searchId = itbase.GetID();
                            svdPath = resultProgramData.SearchResultData.svdPath;
                            return true;
                        }
                    }
                    else {
                        // 下方向の前転
                        ITweetControlBase itbase = lbSceneSearch.Items[lbSceneSearch.Items.Count - 1] as ITweetControlBase;
                        // エッジは除く
                        if (itbase.GetControlType() != AppConst.ControlType.SearchResultEdge) {
                            searchId = itbase.GetID();
                            svdPath = resultProgramData.SearchResultData.svdPath;
                            return true;
                        }
                    }
                    #endregion
                }
                else {
                    #region [検索結果：まとめ]
                    // 各検索IDで遡り
                    if (isUp == true) {
                        // 上方向の遡り
                        ITweetControlBase itbase = lbSceneSearch.Items[0] as ITweetControlBase;

                        // 1が最小
                        if (itbase.GetID() > 1) {
                            searchId = itbase.GetID();
                            return true;
                        }
                    }
                    else {
                        // 下方向の前転
                        ITweetControlBase itbase = lbSceneSearch.Items[lbSceneSearch.Items.Count - 1] as ITweetControlBase;

                        // 持っているデータの判定が出来ないため、取りあえず１つ後ろに取りに行くようにする
                        if (itbase.GetID() < mMainWnd.mSceneSearchState.tweetCnt) {
                            searchId = itbase.GetID();
                            return true;
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex) {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".CheckCanUpDownSearchResult " + ex.ToString());
            }
            // Reached when the end item gives no page, and after any exception, which is logged.
            return false;
        }
        #endregion
    }

}
