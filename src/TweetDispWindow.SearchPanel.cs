/*
 * Drives the search UI of the tweet display window: a keyword search panel over the live timeline,
 * and a scene search panel whose progress arrives by callback. The keyword side toggles its panel,
 * runs next and previous searches through SearchKeywordTimeline, and keeps
 * mKeywordSearchStateTimeline in step with the keyword textbox. The scene side fills the filter
 * combos, mirrors mMainWnd.mSceneSearchState into the controls, and turns progress callbacks into
 * progress-bar updates and paged result requests. Those requests go through
 * RequestSearchResultDataToControl, which shares mRequestTweetProcessing and the skip counters
 * with the callback. Every handler catches and logs its own exceptions, so a UI failure is only
 * logged.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.Model;
using twitterAPforSV.Properties;
using twitterAPforSV.UIControl;

namespace twitterAPforSV
{
    /// <summary>
    /// TweetDispWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TweetDispWindow : Window
    {
        /// <summary>
        /// Shows or hides the keyword search row and flips the toggle button's caption; IsDispPanel
        /// in the timeline search state records the result.
        /// </summary>
        private void DispKeywordSearchPanel( bool isDisp )
        {
            try
            {
                if( isDisp == true )
                {
                    gdKeywordSearch.Visibility = Visibility.Visible;
                    // In WPF a NaN Height means Auto, so the row sizes to its content; the hide
                    // branch uses 0 to collapse it.
                    gdKeywordSearch.Height = double.NaN;
                    btnKeywordSearch.Content = "検索終了";
                    // ActualWidth still holds the last layout pass, so this fixes the button at
                    // its width from before the caption change.
                    btnKeywordSearch.Width = btnKeywordSearch.ActualWidth;

                    mKeywordSearchStateTimeline.IsDispPanel = true;
                }
                else
                {
                    // Clears the timeline search results before the row is hidden, so no results
                    // remain once the panel closes.
                    ClearSearchKeywordTimeline( true );

                    gdKeywordSearch.Visibility = Visibility.Hidden;
                    gdKeywordSearch.Height = 0;
                    btnKeywordSearch.Content = "キーワード検索";

                    mKeywordSearchStateTimeline.IsDispPanel = false;
                }
            }
            catch( Exception e )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".DispKeywordSearchArea " + e.ToString() ) );
            }
        }

        /// <summary>
        /// Toggles the panel based on its current on-screen visibility, so each click flips between
        /// the two states.
        /// </summary>
        private void btnKeywordSearch_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                if( gdKeywordSearch.IsVisible == false )
                {
                    DispKeywordSearchPanel( true );
                }
                else
                {
                    DispKeywordSearchPanel( false );
                }
            }
            catch( Exception ex )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".btnKeywordSearch_Click " + ex.ToString() ) );
            }
        }

        private void btnNextSearch_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                // Ignores the click while a keyword search is still running, so a second search
                // cannot start over the first.
                if( mKeywordSearchStateTimeline.IsSearching == true )
                {
                    return;
                }

                // The second argument picks the direction: true here for next, false in the
                // previous-search handler.
                SearchKeywordTimeline( tbxSearchKeyword.Text, true, false );
                // TL上随時ツイートが流れ続けていると上記の処理でキーワード検索が終わらずフォーカスがTLコントロールにセットされない対応で
                // 上記処理を関数化して中途半端に処理されていた部分をシーン検索と同じ処理フローにした。
                lbTimeline.Focus();
            }
            catch( Exception ex )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".btnNextSearch_Click " + ex.ToString() ) );
            }
        }

        private void btnPrevSearch_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                if( mKeywordSearchStateTimeline.IsSearching == true )
                {
                    return;
                }

                SearchKeywordTimeline( tbxSearchKeyword.Text, false, false );
                // TL上随時ツイートが流れ続けていると上記の処理でキーワード検索が終わらずフォーカスがTLコントロールにセットされない対応で
                // 上記処理を関数化して中途半端に処理されていた部分をシーン検索と同じ処理フローにした。
                lbTimeline.Focus();
            }
            catch( Exception ex )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".btnPrevSearch_Click " + ex.ToString() ) );
            }
        }

        /// <summary>
        /// Shows the busy indicator only in Sequential show mode; other modes return without
        /// touching it.
        /// </summary>
        private void StartSearchAnimation()
        {
            try
            {
                if( mCurrentShowMode != AppConst.TweetShowMode.Sequential )
                {
                    return;
                }
                // Invoke is synchronous, so the indicator is visible before this method returns to
                // a non-UI caller.
                this.Dispatcher.Invoke( ( Action )( () =>
                {
                    try
                    {
                        gdKurukuru.Visibility = Visibility.Visible;
                        pbKurukuru.Enabled = true;
                    }
                    catch( Exception e )
                    {
                        AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".StartSearchAnimation Invoke " + e.ToString() ) );
                    }
                } ) );
            }
            catch( Exception e )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".StartSearchAnimation " + e.ToString() ) );
            }
        }

        /// <summary>
        /// Unlike the start call, this hides the indicator in every mode and queues the work with
        /// BeginInvoke without waiting for it.
        /// </summary>
        private void StopSearchAnimation()
        {
            try
            {
                this.Dispatcher.BeginInvoke( ( Action )( () =>
                {
                    try
                    {
                        gdKurukuru.Visibility = Visibility.Hidden;
                        pbKurukuru.Enabled = false;
                    }
                    catch( Exception e )
                    {
                        AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".StopSearchAnimation Invoke " + e.ToString() ) );
                    }
                } ) );
            }
            catch( Exception e )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".StopSearchAnimation " + e.ToString() ) );
            }
        }

        /// <summary>
        /// SetSearchKeywordメソッド
        /// キーワードのセットと検索状態の更新を合わせて行う
        /// </summary>
        /// <param name="keyword">キーワード</param>
        private void SetSearchKeyword( string keyword )
        {
            // Setting Text fires tbxSearchKeyword_TextChanged when the text really changes, and
            // that handler clears the stored keyword and IsChanged. The two lines below must come
            // after it to restore them.
            tbxSearchKeyword.Text = keyword;
            mKeywordSearchStateTimeline.mSearchKeyword = keyword;
            mKeywordSearchStateTimeline.IsChanged = true;
        }

        private void tabSearch_MouseEnter( object sender, MouseEventArgs e )
        {
            try
            {
                ChangeTabImageMouseOver( AppConst.TweetShowMode.SceneSearch, true );
            }
            catch( Exception ex )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".tabSearch_MouseEnter " + ex.ToString() ) );
            }
        }

        private void tabSearch_MouseLeave( object sender, MouseEventArgs e )
        {
            try
            {
                ChangeTabImageMouseOver( AppConst.TweetShowMode.SceneSearch, false );
            }
            catch( Exception ex )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".tabSearch_MouseLeave " + ex.ToString() ) );
            }
        }

        /// <summary>
        /// Any edit to the keyword makes earlier results invalid: the change flag and result state
        /// are cleared. If a keyword was active, it is emptied and every highlight in the timeline
        /// is removed.
        /// </summary>
        private void tbxSearchKeyword_TextChanged( object sender, TextChangedEventArgs e )
        {
            try
            {
                mKeywordSearchStateTimeline.IsChanged = false;
                ClearSearchKeywordTimeline( false );

                // An empty stored keyword means no highlights were applied, so the pass over all
                // timeline items is skipped.
                if( mKeywordSearchStateTimeline.mSearchKeyword.Length > 0 )
                {
                    mKeywordSearchStateTimeline.mSearchKeyword = string.Empty;
                    for( int i = 0; i < lbTimeline.Items.Count; i++ )
                    {
                        TweetControl tweetCtrl = lbTimeline.Items[i] as TweetControl;

                        tweetCtrl.ClearHighlight();
                    }
                }
            }
            catch( Exception ex )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".tbxSearchKeyword_TextChanged " + ex.ToString() ) );
            }
        }

        /// <summary>
        /// Raises the stop flag in the shared search state for the running search and hides the
        /// busy indicator; it does not wait for the search to end.
        /// </summary>
        private void StopKeywordSearchForSequential()
        {
            try
            {
                mKeywordSearchStateTimeline.IsSearchStoppiing = true;
                StopSearchAnimation();
            }
            catch( Exception e )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".StopKeywordSearchForSequential " + e.ToString() ) );
            }
        }

        private void btnTestClimaxNotify_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                // Forwards to the climax manager's test notification; the button does no other
                // work.
                TwManagerClimax.GetInstance().TestClimaxNotify();
            }
            catch( Exception ex )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".btnTestClimaxNotify_Click " + ex.ToString() ) );
            }
        }

        /// <summary>
        /// Fills the three scene-search filter combos from their enums. Each loop runs from the All
        /// value up to the matching End constant, inclusive. The combo gets each entry's view text
        /// and the parallel info list gets the entry itself, so a combo index and a list index name
        /// the same enum value.
        /// </summary>
        private void InitSceneSearchQueryCombo()
        {
            try
            {
                // The combo and its list are cleared together so repeated calls do not duplicate
                // entries or break the index pairing.
                cbViewStatus.Items.Clear();
                mLookTypeInfoList.Clear();
                LookTypeInfo lookTypeInfo = null;
                for( SettingInfo.LookType lookType = SettingInfo.LookType.All ;
                     lookType <= LookTypeEnd ;
                     lookType++ )
                {
                    lookTypeInfo = new LookTypeInfo();
                    lookTypeInfo.value = lookType;
                    lookTypeInfo.view = lookTypeInfo.ToView( lookType );
                    cbViewStatus.Items.Add( lookTypeInfo.view );
                    mLookTypeInfoList.Add( lookTypeInfo );
                }
                // Index 0 is the first value the loop added, the All entry, so every filter starts
                // unrestricted.
                cbViewStatus.SelectedIndex = 0;

                cbRecDate.Items.Clear();
                mRecordDateTypeInfoList.Clear();
                RecordDateTypeInfo recDateTypeInfo = null;
                for( SettingInfo.RecordDateType recDateType = SettingInfo.RecordDateType.All ;
                     recDateType <= RecordDateTypeEnd ;
                     recDateType++ )
                {
                    recDateTypeInfo = new RecordDateTypeInfo();
                    recDateTypeInfo.value = recDateType;
                    recDateTypeInfo.view = recDateTypeInfo.ToView( recDateType );
                    cbRecDate.Items.Add( recDateTypeInfo.view );
                    mRecordDateTypeInfoList.Add( recDateTypeInfo );
                }
                cbRecDate.SelectedIndex = 0;

                cbCategory.Items.Clear();
                mGenreInfoList.Clear();
                GenreInfo genreInfo = null;
                for( SettingInfo.GenreType genreType = SettingInfo.GenreType.All ;
                     genreType <= GenreTypeEnd ;
                     genreType++ )
                {
                    genreInfo = new GenreInfo();
                    genreInfo.value = genreType;
                    genreInfo.view = genreInfo.ToView( genreType );
                    cbCategory.Items.Add( genreInfo.view );
                    mGenreInfoList.Add( genreInfo );
                }
                cbCategory.SelectedIndex = 0;

            }
            catch( Exception ex )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".InitSceneSearchQueryCombo " + ex.ToString() ) );
            }
        }


        /// <summary>
        /// Copies mMainWnd.mSceneSearchState into the scene-search controls. While a search runs,
        /// the inputs are locked and the stop button shown; otherwise the reverse applies. The
        /// keyword, the filter combos, the detail panel and the multi-hit notice are then brought
        /// in line with the stored state.
        /// </summary>
        private void SetDispSceneSearchState()
        {
            try
            {
                if( mMainWnd.mSceneSearchState.isSearching )
                {
                    pbSceneSearh.Visibility = Visibility.Visible;
                    btnSceneSearchStop.Visibility = Visibility.Visible;
                    btnSceneSearchClear.Visibility = Visibility.Hidden;
                    tblSceneSearching.Visibility = Visibility.Visible;
                    btnSceneSearch.IsEnabled = false;
                    tbxSceneSearchKeyword.IsEnabled = false;
                    cbViewStatus.IsEnabled = false;
                    cbRecDate.IsEnabled = false;
                    cbCategory.IsEnabled = false;
                    btnAddQuery.IsEnabled = false;
                    btnDetailClose.IsEnabled = false;
                }
                else
                {
                    pbSceneSearh.Visibility = Visibility.Hidden;
                    // The progress bar goes back to zero when idle, so the next search starts its
                    // display from 0%.
                    pbSceneSearh.Value = 0;
                    btnSceneSearchStop.Visibility = Visibility.Hidden;
                    btnSceneSearchClear.Visibility = Visibility.Visible;
                    tblSceneSearching.Visibility = Visibility.Hidden;
                    btnSceneSearch.IsEnabled = true;
                    tbxSceneSearchKeyword.IsEnabled = true;
                    cbViewStatus.IsEnabled = true;
                    cbRecDate.IsEnabled = true;
                    cbCategory.IsEnabled = true;
                    btnAddQuery.IsEnabled = true;
                    btnDetailClose.IsEnabled = true;
                }

                //検索条件クリア状態の判断
                if( tbxSceneSearchKeyword.Text.Length > 0 ||
                    mMainWnd.mSceneSearchState.lookType != SettingInfo.LookType.All ||
                    mMainWnd.mSceneSearchState.recDateType != SettingInfo.RecordDateType.All ||
                    mMainWnd.mSceneSearchState.genreType != SettingInfo.GenreType.All )
                {
                    // Clearing is offered only when some criterion differs from its default: a
                    // keyword, or any filter other than All.
                    btnSceneSearchClear.IsEnabled = true;
                }
                else
                {
                    btnSceneSearchClear.IsEnabled = false;
                }

                if( ( string.IsNullOrEmpty( tbxSceneSearchKeyword.Text ) )
                    && ( false == string.IsNullOrEmpty( mMainWnd.mSceneSearchState.keyword ) ) )
                {
                    // Fills an empty textbox from the stored keyword, so reopening the window
                    // shows the last scene search. A keyword the user has typed is left alone.
                    tbxSceneSearchKeyword.Text = mMainWnd.mSceneSearchState.keyword;
                }

                // スペースのみの場合は検索ボタン無効化
                if( string.IsNullOrEmpty( tbxSceneSearchKeyword.Text.Trim() ) )
                {
                    // This runs after both branches above, so a blank or space-only keyword
                    // disables the search button even when idle.
                    btnSceneSearch.IsEnabled = false;
                }

                // The combo items are the view strings themselves, so selecting by the string from
                // ToView picks the entry for the stored value.
                cbViewStatus.SelectedValue = new LookTypeInfo().ToView( mMainWnd.mSceneSearchState.lookType );
                AppLog.OutLog(
                    AppLog.LogLevel.Info ,
                    String.Format( "    SetDispScenSearchState : 視聴状態(value={0}, view={1})" ,
                                   mMainWnd.mSceneSearchState.lookType ,
                                   cbViewStatus.SelectedValue.ToString()
                                 )
                             );

                cbRecDate.SelectedValue = new RecordDateTypeInfo().ToView( mMainWnd.mSceneSearchState.recDateType );

                cbCategory.SelectedValue = new GenreInfo().ToView( mMainWnd.mSceneSearchState.genreType );

                if( mMainWnd.mSceneSearchState.lookType != SettingInfo.LookType.All ||
                    mMainWnd.mSceneSearchState.recDateType != SettingInfo.RecordDateType.All ||
                    mMainWnd.mSceneSearchState.genreType != SettingInfo.GenreType.All )
                {
                    // The detail panel opens only when a filter other than All is active;
                    // otherwise it stays collapsed and the add-query button shows.
                    DispSceneSearchDetailPanel( true );
                }
                else
                {
                    DispSceneSearchDetailPanel( false );
                }

                // ツイート複数ヒット時はキーワードシーン複数検索の旨を表示する
                if( mMainWnd.mSceneSearchState.tweetCnt >= 2 )
                {
                    // Tweet複数ヒット(番組情報システムなしでは番組内のbox複数ヒットも含む)
                    tblMoreKeyword.Visibility = Visibility.Visible;
                }
                else
                {
                    // Collapsed, not Hidden, so the notice takes no layout space when fewer than
                    // two tweets matched.
                    tblMoreKeyword.Visibility = Visibility.Collapsed;
                }

            }
            catch( Exception e )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".SetDispSceneSearchState " + e.ToString() ) );
            }
        }

        /// <summary>
        /// Shows or collapses the detail filter area. The add-query button is visible only while
        /// the area is closed, so the button and the area never show together.
        /// </summary>
        private void DispSceneSearchDetailPanel( bool isShow )
        {
            try
            {
                if( isShow )
                {
                    // NaN Height is Auto, letting the area take its content height; the closed
                    // branch forces 0.
                    gdSearchDetail.Height = double.NaN;
                    gdSearchDetail.Visibility = Visibility.Visible;
                    // V1051 「キーワード追加」開閉のボタンに変更
                    btnAddQuery.Visibility = Visibility.Hidden;
                }
                else
                {
                    gdSearchDetail.Height = 0;
                    gdSearchDetail.Visibility = Visibility.Hidden;
                    btnAddQuery.Visibility = Visibility.Visible;
                }
            }
            catch( Exception e )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".DispSceneSearchDetailPanel " + e.ToString() ) );
            }
        }

        /// <summary>
        /// Progress callback for a scene search: confCnt of totalCnt items checked, hit counts so
        /// far, and endFlag on the last call. It logs the values, then does all UI work inside a
        /// synchronous Dispatcher.Invoke. That work updates the progress bar, stores counts in the
        /// shared state and, while fewer results are loaded than needed, asks for more.
        /// </summary>
        public void SceneSearchStateCallback( ulong confCnt, ulong totalCnt, ulong hitTweetCnt, ulong hitEventCnt, bool endFlag )
        {
            string logStr;
            try
            {
                logStr = string.Format( "[シーン検索]検索状況コールバック {0}/{1} Tweet数={2}, 番組数={3}, 終了フラグ={4}" ,
                                        confCnt.ToString() ,
                                        totalCnt.ToString() ,
                                        hitTweetCnt.ToString() ,
                                        hitEventCnt.ToString() ,
                                        endFlag.ToString() );
                AppLog.OutLog( AppLog.LogLevel.Info ,
                               logStr );

                // Cleared on every callback; only the end-of-search shortfall check below sets it
                // again.
                mIsSceneResultRetry = false;
                int readCnt = 0;
                this.Dispatcher.Invoke( new Action( () =>
                {
                    try
                    {
                        double percentage = 0;
                        // Example: confCnt 30 of totalCnt 120 gives 25. With totalCnt 0, the bar
                        // reads 100 only if confCnt is also 0, and otherwise stays at 0.
                        if( totalCnt != 0 )
                        {
                            percentage = ( double )confCnt / ( double )totalCnt;
                            percentage *= 100;
                        }
                        else
                        {
                            if( confCnt == 0 )
                            {
                                percentage = 100;
                            }
                        }
                        pbSceneSearh.Value = percentage;

                        // Read before programCnt is updated below, so this is the number of
                        // programs hit since the last callback. Example: stored 5, now 8, gives 3
                        // new ones to fetch.
                        UInt64 pastUnreadCnt = hitEventCnt - mMainWnd.mSceneSearchState.programCnt;

                        if( endFlag )
                        {
                            // The search is marked finished and the final counts stored before
                            // SetDispSceneSearchState runs, so the controls unlock and show the
                            // final totals.
                            mMainWnd.mSceneSearchState.isSearching = false;
                            mMainWnd.mSceneSearchState.tweetCnt = hitTweetCnt;
                            mMainWnd.mSceneSearchState.programCnt = hitEventCnt;
                            SetDispSceneSearchState();
                            // No tweet hits: the no-result message is shown instead of a count
                            // summary.
                            if( 0 == hitTweetCnt )
                            {
                                tblSearchResult.Text = Properties.Resources.Info1003;
                                tblSearchResult.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                string strHit;
                                // In the collapsed view the summary uses the program and tweet
                                // totals. In the expanded view it uses the hit count of the first
                                // program control in the panel.
                                if( MainWnd.mSceneSearchState.isOpen == false )
                                {
                                    strHit = String.Format( Properties.Resources.Init1008 , hitEventCnt , hitTweetCnt );
                                    tblSearchResult.Text = strHit;
                                }
                                else
                                {
                                    SearchResultProgramControl programControl = spProgramDispPanel.Children[0] as SearchResultProgramControl;
                                    string hitCnt = String.Empty;
                                    if( programControl != null )
                                    {
                                        hitCnt = String.Format( Properties.Resources.Init1009 , programControl.SearchResultData.hitCnt );
                                    }
                                    tblSearchResult.Text = hitCnt;
                                }
                                tblSearchResult.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            // Mid-search only the program count is saved, so the next callback's
                            // difference counts just the newer hits.
                            mMainWnd.mSceneSearchState.programCnt = hitEventCnt;
                            // ツイート複数ヒット時はキーワードシーン複数検索の旨を表示する
                            if( hitTweetCnt >= 2 )
                            {
                                // Tweet複数ヒット(番組情報システムなしでは番組内のbox複数ヒットも含む)
                                tblMoreKeyword.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                tblMoreKeyword.Visibility = Visibility.Collapsed;
                            }
                        }

                        // Paging continues from the ID of the last item in the result list; with
                        // an empty list it starts from 0.
                        UInt64 searchId = 0;
                        if( lbSceneSearch.Items.Count > 0 )
                        {
                            ITweetControlBase key = lbSceneSearch.Items[lbSceneSearch.Items.Count - 1] as ITweetControlBase;
                            searchId = key.GetID();
                        }
                        // Final callback in the collapsed view only: check whether the loaded list
                        // falls short of the hits.
                        if( endFlag && ( MainWnd.mSceneSearchState.isOpen == false ) )
                        {
                            // 取得件数不足の場合は再度取得トライ
                            if( lbSceneSearch.Items.Count / 2 < 200 && lbSceneSearch.Items.Count / 2 < (int)hitEventCnt )
                            {
                                readCnt = ( 200 > hitEventCnt ) ? ( int )hitEventCnt : 200;
                                mSceneSearchRequestSkippedId = 0;
                                // Because this flag is now true, the incremental request block
                                // below is skipped on this call.
                                mIsSceneResultRetry = true;
                                mSceneRetryCnt = 0;
                            }
                            else
                            {
                                // 検索状態の結果処理は終了としてreturn
                                return;
                            }
                        }
                        // Incremental fetching stops once half the list count reaches 200.
                        if( lbSceneSearch.Items.Count / 2 < 200 && !mIsSceneResultRetry )
                        {
                            if( pastUnreadCnt > 0 || mSceneSearchRequestSkippedId > 0 )
                            {
                                // An earlier request that was not sent is resumed from its saved
                                // ID. Its saved count is added, so the hits it missed are asked
                                // for along with the new ones.
                                if( mSceneSearchRequestSkippedId > 0 )
                                {
                                    // 検索結果取得を以前スキップした場合は、そのIDを取得する
                                    searchId = mSceneSearchRequestSkippedId;
                                    pastUnreadCnt += mSceneSearchRequestSkippedCount;
                                }
                                bool ret = false;

                                // At most two attempts, with a 250 ms pause between them. This
                                // runs inside Invoke, so the UI thread waits through the pause.
                                for( int i = 0, l = 2 ; ( false == ret ) && ( i < l ) ; ++i )
                                {
                                    ret = RequestSearchResultDataToControl( searchId, true, mMainWnd.mSceneSearchState.svdPath, ( int )pastUnreadCnt );
                                    if( false == ret )
                                    {
                                        Thread.Sleep( 250 );
                                    }
                                }

                                // After two failures the ID and count are kept, so the next
                                // callback retries them even if it brings no new hits.
                                if( false == ret )
                                {
                                    // 検索結果取得に失敗した場合は、次回処理を行うための準備をする
                                    mSceneSearchRequestSkippedId = searchId;
                                    mSceneSearchRequestSkippedCount = pastUnreadCnt;
                                }
                                else
                                {
                                    // A sent request clears the pending skip so it is not
                                    // requested twice.
                                    mSceneSearchRequestSkippedId = 0;
                                    mSceneSearchRequestSkippedCount = 0;
                                }
                            }
                        }
                    }
                    catch( Exception e )
                    {
                        AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".SceneSearchStateCallback Invoke " + e.ToString() ) );
                    }
                } ) );
            }
            catch( Exception e )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".SceneSearchStateCallback " + e.ToString() ) );
            }
        }

        /// <summary>
        /// Sends one page request for scene search results from searchId, toward the future when
        /// isNext is true and toward the past otherwise. It returns true only when the request was
        /// handed to TwitterAPControl. A false return makes the callback retry and, failing that,
        /// save the request for later.
        /// </summary>
        private bool RequestSearchResultDataToControl( ulong searchId, bool isNext, string svdPath, int readCount )
        {
            bool result = false;
            try
            {
                // While an earlier request is still marked in progress, up to five calls in a row
                // are skipped. Example: the count goes 0 to 5 over five skipped calls, then the
                // sixth call passes and resets it to 0.
                if( mRequestTweetProcessing && mRequestSkipForWaitingCount < 5 )
                {
                    AppLog.OutLog( AppLog.LogLevel.Debug, "シーン検索結果取得 前回要求処理中のためスキップ" );
                    mRequestSkipForWaitingCount++;
                    return result;
                }
                mRequestSkipForWaitingCount = 0;
                // UInt64.MaxValue is refused as a start ID with no request sent.
                if( searchId == UInt64.MaxValue )
                {
                    return result;
                }

                // The last request's ID and direction are recorded and the same-request counter
                // reset, for comparison with later requests.
                mBeforeSearchRequest.mSearchId = searchId;
                mBeforeSearchRequest.mIsUp = isNext;
                mSameRequestCount = 0;

                // The expanded view needs an svd file path; without one the request is dropped and
                // logged.
                if( string.IsNullOrEmpty( svdPath ) && mMainWnd.mSceneSearchState.isOpen )
                {
                    AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".RequestSearchResultDataToControl [シーン検索結果取得要求]展開表示でsvdファイル指定無しのため、SKIP" ) );
                    return false;
                }

                if( isNext )
                {
                    // readCount is cast to UInt16; the callback passes at most the 200 cap plus
                    // any saved skipped count.
                    TwitterAPControl.GetInstance().SearchKeywordRequest( searchId, AppConst.SearchVector.Future, ( UInt16 )readCount, mMainWnd.mSceneSearchState.isOpen, svdPath );
                    AppLog.OutLog( AppLog.LogLevel.Debug, "シーン検索結果取得 上(未来)要求 " + searchId.ToString() );
                }
                else
                {
                    TwitterAPControl.GetInstance().SearchKeywordRequest( searchId, AppConst.SearchVector.Past, ( UInt16 )readCount, mMainWnd.mSceneSearchState.isOpen, svdPath );
                    AppLog.OutLog( AppLog.LogLevel.Debug, "ツイート検索結果取得 下(過去)要求 " + searchId.ToString() );
                }

                // Set only after a request is sent, so the guard at the top can hold off
                // overlapping requests.
                mRequestTweetProcessing = true;

                result = true;
            }
            catch( Exception e )
            {
                AppLog.OutLog( AppLog.LogLevel.Error, ( GetType().FullName + ".RequestSearchResultDataToControl " + e.ToString() ) );
            }

            return result;
        }

        /// <summary>
        /// Inclusive upper bounds for the loops in InitSceneSearchQueryCombo; each combo lists its
        /// enum values from All up to and including these.
        /// </summary>
        private const SettingInfo.LookType LookTypeEnd = ( SettingInfo.LookType )2;
        private const SettingInfo.RecordDateType RecordDateTypeEnd = ( SettingInfo.RecordDateType )2;
        private const SettingInfo.GenreType GenreTypeEnd = ( SettingInfo.GenreType )13;
    }
}
