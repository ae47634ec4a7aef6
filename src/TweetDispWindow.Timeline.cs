/*
 * Feeds, filters and scrolls the window's time-ordered post list (lbTimeline) and asks the server
 * for more posts during playback and time shift. A one-shot threading timer (AddTweetLiveTimer)
 * moves a few posts at a time from the pending queue mTweetListLive onto the top of the list,
 * dropping any that the account, keyword or hashtag filters hide. UpdateFilter prunes the list
 * again when filters change. SetTime maps the play time to a row, then jumps or scrolls step by
 * step toward it, and calls RequestTweetDataToControl when the time leaves the loaded range of
 * mTweetList. Because the timer and SetTime's step loop run off the UI thread, all list work goes
 * through the synchronous lbTimeline.Dispatcher.Invoke, and results come back through captured
 * locals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.UIControl;

namespace twitterAPforSV
{
	public partial class TweetDispWindow : Window
	{
		/// <summary>
		/// Timer callback that moves up to mTweetAddUnit posts from the head of mTweetListLive to
		/// index 0 of lbTimeline. It sleeps TWEET_ADD_TO_LIST_INTERVAL after each inserted post and
		/// re-arms itself as a one-shot timer while posts remain.
		/// </summary>
		[STAThread]
		void AddTweetLiveTimer(Object state)
		{
			string		fontSizeStr;
			int			cnt, i;
			
			try
			{
				// Returning here also skips the re-arm at the end, so the timer chain stops for
				// good.
				if( App.isShutdownProcStart == true )
				{
					AppLog.OutLog(AppLog.LogLevel.Info, "ツイート遅延追加タイマー　シャットダウンのため終了");
					return ;
				}

				// Computed once per run and captured by every dispatcher delegate in the batch.
				fontSizeStr = CommonProc.GetFontSizeString(mReso, mMainWnd.mSvWindowMode);

				if( mTweetListLive.Count > 0 )
				{
					// 一気にリストにツイート追加すると表示崩れが起きることがあるのでTWEET_ADD_TO_LIST_INTERVALms間隔でTweet_Add_UNITずつ追加
					SettingInfo.FilterData		filterInfo = new SettingInfo.FilterData();
					// Filter settings are read once per batch, and the same snapshot is used for
					// the pre-check and for the re-check inside the delegate.
					SettingInfo.GetInstance().GetFilterData(ref filterInfo);
					for( i = 0; i < mTweetAddUnit; i++)
					{
						// A post dropped by a filter still uses up one of the mTweetAddUnit slots,
						// because continue advances i. An emptied queue ends the batch early.
						if( mTweetListLive.Count <= 0 )
						{
							break;
						}
						if( CheckFilter(filterInfo, mTweetListLive[0]) == true )			// アカウント非表示判断
						{
							mTweetListLive.RemoveAt(0);
							continue;
						}
						if( CheckTagFilter(mTweetListLive[0]) == true )                     // ハッシュタグ非表示設定
                        {
							mTweetListLive.RemoveAt(0);
							continue;
						}

						// Invoke blocks until the delegate finishes, so the RemoveAt(0) inside it
						// is done before the next pass reads mTweetListLive[0].
						lbTimeline.Dispatcher.Invoke( delegate()
							{
								try
								{
									if( tblNoTweet.Visibility == Visibility.Visible )
									{
										tblNoTweet.Visibility = Visibility.Hidden;
									}

									TweetControl	tweetCtrl = new TweetControl(TweetControl.TweetControlType.Tweet, false, mContextMenuTimeline);
									tweetCtrl.SetData(mTweetListLive[0]);
									tweetCtrl.SetFontSize(fontSizeStr);
									if (string.IsNullOrEmpty(mKeywordSearchStateTimeline.mSearchKeyword) == false)
									{
										tweetCtrl.HighlightKeyword(mKeywordSearchStateTimeline.mSearchKeyword);
									}
									if (CheckTweetItem(lbTimeline, tweetCtrl) == false)			// 再描画の時に下から追加してあるので除外する
									{
										lbTimeline.Items.Insert(0, tweetCtrl);
									}

									// The head is removed only after the control was built and
									// inserted. If SetData or the insert throws, the catch logs,
									// the head stays queued, and the next pass retries the same
									// post.
									AppData.TweetData	tdTemp = mTweetListLive[0];
									mTweetListLive.RemoveAt(0);
									if (CheckFilter(filterInfo, tdTemp) == true)
                                    {
                                        // アカウント非表示になったので消す
										lbTimeline.Items.RemoveAt(0);
									}
									if (CheckTagFilter(tdTemp) == true)
                                    {
                                        // ハッシュタグ非表示になったので消す
										lbTimeline.Items.RemoveAt(0);
									}
								}
								catch( Exception e )
								{
									AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".AddTweetLiveTimer Invoke " + e.ToString());
								}
							}
						);
						// This sleep blocks the timer thread, not the UI thread, so one batch
						// lasts about mTweetAddUnit times the interval.
						System.Threading.Thread.Sleep(TWEET_ADD_TO_LIST_INTERVAL);
					}

					if( mTweetListLive.Count > 0 )
					{
						mLiveTweetAddListTimer.Dispose();
						// The due time is TWEET_ADD_TO_LIST_INTERVAL × 30 (50 × 3 / 5). With a 100
						// ms interval, for example, the next batch starts 3000 ms later. The
						// Infinite period makes each timer fire once.
						mLiveTweetAddListTimer = new System.Threading.Timer(AddTweetLiveTimer, null, TWEET_ADD_TO_LIST_INTERVAL * 50 * 3 / 5 , System.Threading.Timeout.Infinite);
					}
				}
			}
			catch( Exception e )
			{
				AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".AddTweetLiveTimer " + e.ToString());
			}
		}

		/// <summary>
		/// On activation, turns auto-scroll off and puts focus back on the earlier selection, or
		/// picks a row if none. On deactivation, removes focus from the selected control and lets
		/// the hashtag box finish its pending input.
		/// </summary>
		private void ChangeActivateTimeline(bool isActivated)
		{
			var tweetCtrl	= (TweetControl)null;
			int index = -1;
            AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".ChangeActivateTimeline");

			try
			{
				if (isActivated == true)
				{
					// アクティベート
					SetAutoScroll(false);

					// フォーカス
					// フォーカスのみ再設定して選択はしない、以前までの選択を保持する
					index = lbTimeline.SelectedIndex;
					// In Playing state the list's last row is not a normal post, and SetTime skips
					// it as well. So focus needs more than one item there, but only one item in
					// other states.
					if( (mSvStatus == AppConst.SVStatus.Playing && lbTimeline.Items.Count > 1)
					 || (mSvStatus != AppConst.SVStatus.Playing && lbTimeline.Items.Count > 0) )
					{
						if (index != -1)
						{
							this.ChangeControlSelect(lbTimeline, index);
							lbTimeline.ScrollIntoView(index);
							OutScrollIntoViewLog("ChangeActiveTimeline(index)", index, lbTimeline.Items[index] as TweetControl);
						}
						else if (mSvStatus == AppConst.SVStatus.Playing || mSvStatus == AppConst.SVStatus.TimeShift)
						{
                            // With no selection during playback or time shift, a row inside the
                            // visible area is chosen instead of forcing the top.
                            SelectListItemInDisplay(lbTimeline, true);
						}
						else
						{
							this.ChangeControlSelect(lbTimeline, 0);
							lbTimeline.ScrollIntoView(0);
							OutScrollIntoViewLog("ChangeActiveTimeline(TOP)", 0, lbTimeline.Items[0] as TweetControl);
						}
					}
				}
				else
				{
					// ディアクティベート
					index = lbTimeline.SelectedIndex;
					if (index != -1)
					{
						tweetCtrl	= lbTimeline.Items[index] as TweetControl;
						tweetCtrl.LostFocus();
                    }

					// ハッシュタグ欄のフォーカス解除 テキストが未入力ならタグを追加しない
					tbxAddTag.Focusable	= false;
					// The handler is called directly with null event args. Focusable is cleared
					// first so the box cannot take focus back.
					tbxAddTag_LostFocus(this, null);
				}
			}
			catch( Exception e )
			{
				AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ChangeActivateTimeline " + e.ToString());
			}
		}

		/// <summary>
		/// Stores the auto-scroll flag and does nothing if it is unchanged. Turning it on in
		/// Playing or TimeShift clears the selection and re-runs SetTime with mPlayTime. Because
		/// getTime is DateTime.MinValue, SetTime treats that call as a jump and leaves
		/// mBeforePlayPosition alone.
		/// </summary>
		public void SetAutoScroll(bool isAuto)
		{
			if (mAutoScroll == isAuto)
			{
				return ;
			}
			mAutoScroll = isAuto;
			if (mAutoScroll == true)
			{
				// 自動スクロールフラグ初期化
				AllClearIsScrollByAddFlag();
			}

			// mAutoScroll is already stored at this point, so the new value still applies when the
			// mode changes back to Sequential.
			if (mCurrentShowMode != AppConst.TweetShowMode.Sequential)
			{
				// 時系列表示の時以外は自動スクロールは動作しないのでフォーカスを操作しない
				return ;
			}

			switch (mSvStatus)
			{
			case AppConst.SVStatus.Playing:
				if (mAutoScroll == true)
				{
					// Playing needs more than one item, for the same extra-last-row reason used in
					// ChangeActivateTimeline.
					if (lbTimeline.Items.Count > 1)
					{
						lbTimeline.SelectedIndex = -1;
						this.SetTime(mPlayTime, DateTime.MinValue, false, false);
					}
				}
				break;
			case AppConst.SVStatus.TimeShift:
				if (mAutoScroll == true)
				{
					if (lbTimeline.Items.Count > 0)
					{
						lbTimeline.SelectedIndex = -1;
						this.SetTime(mPlayTime, DateTime.MinValue, false, false);
					}
				}
				break;
			default:
				if (lbTimeline.Items.Count > 0)
				{
					if (mAutoScroll == true)
					{
						lbTimeline.SelectedIndex = -1;
						lbTimeline.ScrollIntoView(lbTimeline.Items[0]);
						OutScrollIntoViewLog("SetAutoScroll(Auto)", 0, lbTimeline.Items[0] as TweetControl);
					}
					else if (mIsSvActive)
					{
						mIsSvActive = false;
						lbTimeline.SelectedIndex = -1;
						lbTimeline.ScrollIntoView(lbTimeline.Items[0]);
						OutScrollIntoViewLog("SetAutoScroll(SV)", 0, lbTimeline.Items[0] as TweetControl);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Applies the current filter settings to the visible posts. In Sequential playback or time
		/// shift it also throws away loaded data and reloads it. In AllChannel mode, each channel
		/// control filters itself.
		/// </summary>
		private void UpdateFilter()
		{
			AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".UpdateFilter");
			try
			{
				if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
				{
					if (mSvStatus == AppConst.SVStatus.Playing || mSvStatus == AppConst.SVStatus.TimeShift)
					{
						Model.TwCommon.hashTagCheckUtil.Refresh();


						// ローデータはフィルター通ってないので見られると漏れるので全部捨てる
						var tm = this.mPlayTime;
						// The reload starts from the time of mTweetList's last entry, or from
						// mPlayTime if the list is empty. forceRead true lets it pass the
						// duplicate-request checks.
						if (this.mTweetList.Count > 0)
                        {
							tm = mTweetList.Last().time;
						}
						AppLog.OutLog(AppLog.LogLevel.Info, "ツイートロード指示　UpdateFilterから");
						RequestTweetDataToControl(true, tm, 0, true, true);
					}
				}

				// 現在の選択状態
				bool isSelected = false;
				if (lbTimeline.SelectedIndex >= 0)
				{
					isSelected = true;
				}

				SettingInfo		settingInfo	= SettingInfo.GetInstance();
				SettingInfo.FilterData	filterInfo	= new SettingInfo.FilterData();
				settingInfo.GetFilterData(ref filterInfo);

				// SelectedIndexがすでに設定されているのを前提に書いているが、なにも選択されていない場合は-1がselectedindexに保存されている
				int selectIndex = GetCurrentListBox().SelectedIndex;

				switch (mCurrentShowMode)
				{
				case AppConst.TweetShowMode.Sequential:
					// Walking from the bottom up means RemoveAt(i) only shifts rows that have
					// already been checked.
					for (int i = lbTimeline.Items.Count - 1; i >= 0; i--)
					{
						var tweetCtrl = lbTimeline.Items[i] as TweetControl;

						// Here the account and text come from the control's UserId and
						// TweetContent, while CheckFilter looks at the retweet source when one
						// exists.
						if (filterInfo.account.Contains(tweetCtrl.UserId) == true)
						{
							// アカウントで非表示指定
							lbTimeline.Items.RemoveAt(i);
						}
						else
						{
							if (Model.TwCommon.KeywordCount(filterInfo.keyword.ToArray(), tweetCtrl.TweetContent, false) <= 0)
							{
								continue;
							}
							// キーワードで非表示指定
							lbTimeline.Items.RemoveAt(i);
						}

						// Lowering selectIndex by one when the selected row or one above it is
						// removed keeps it on the same post, or, for the selected row itself, points
						// at the next item toward the top, since new posts are inserted at index 0.
						if (selectIndex >= i)
						{
							// 選択中のインデックスを消したので直近下のツイートを選択
							selectIndex--;
						}
					}
					// 削除によって選択不能状態になっているかもしれないので再選択確定のために設定
					if (isSelected && selectIndex == -1 && lbTimeline.Items.Count > 0)
					{
						// Example: with row 0 selected and row 0 removed, selectIndex falls to -1.
						// It is set back to 0 so that a selection survives while rows remain.
						selectIndex = 0;
					}
					lbTimeline.SelectedIndex = selectIndex;

					// With an empty list the no-post label is set by UpdateTimelineNoTweetLabel.
					// In Playing, a single remaining item is only the extra last row, so the label
					// is shown with Init1002.
					if (lbTimeline.Items.Count == 0)
					{
						AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".UpdateFilter [つぶやき無し表示]録画再生時以外");
						UpdateTimelineNoTweetLabel();
					}
					else if (lbTimeline.Items.Count == 1 && mSvStatus == AppConst.SVStatus.Playing)
					{
						AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".UpdateFilter [つぶやき無し表示]録画再生時");
						tblNoTweet.Text = Properties.Resources.Init1002;
						tblNoTweet.Visibility = Visibility.Visible;
					}
					UpdateMenuEnabled(lbTimeline);
					break;

				// Each ChannelTweetControl receives the same filter snapshot and prunes its own
				// contents.
				case AppConst.TweetShowMode.AllChannel:
					// 全チャンネル同時表示
					for (int i = 0; i < lbChannel.Items.Count; i++)
					{
						var chCtrl = lbChannel.Items[i] as ChannelTweetControl;
						chCtrl.UpdateFilter(filterInfo);
					}
					break;
				}
			}
			catch (Exception e)
			{
				AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".UpdateFilter " + e.ToString());
			}
		}
        /// <summary>
        /// Returns true when the post should be hidden. For a retweet, the original's account and
        /// text are tested. Any exception yields false, so the post is shown.
        /// </summary>
        private bool CheckFilter(SettingInfo.FilterData filter, AppData.TweetData tweet)
		{
			try
			{
				string srcAcount = tweet.retweeted_data == null ? tweet.screenName : tweet.retweeted_data.screenName;
				string text      = tweet.retweeted_data == null ? tweet.text : tweet.retweeted_data.text;

				if (filter.account.Contains(srcAcount) == true)
				{
					// ユーザーアカウントで非表示判定
					return true;
				}
				if (Model.TwCommon.KeywordCount(filter.keyword.ToArray(), text, false) > 0)
				{
					// 本文にキーワードがあった
					return true;
				}
			}
			catch (Exception e)
			{
				// ユーザーアカウントが改竄されていた場合などcatchして表示可能にすることで常に表示する
				AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".CheckFilter " + e.ToString());
			}
			return false;
        }

		/// <summary>
		/// Looks up the first HashTag2 entry whose hashTag2ID matches and shows its tag and station
		/// as the second program label. ID 0 hides the label. An ID with no match leaves both
		/// strings empty, and the string overload then hides the label too.
		/// </summary>
		private void SetProgram2(uint channel2ID)
		{
			try
			{
				List<SettingInfo.HashTag2> hashTag2list = new List<SettingInfo.HashTag2>();
				SettingInfo.GetInstance().GetHashTag2(ref hashTag2list);

				if (channel2ID == 0)
				{
					DispChannelTag2(false);
					return;
				}

				string hashTag2 = string.Empty, broadcastingStation2 = string.Empty;

				for (int i = 0; i < hashTag2list.Count; i++)
				{
					if (channel2ID == hashTag2list[i].hashTag2ID)
					{
						hashTag2 = hashTag2list[i].presentTag;
						broadcastingStation2 = hashTag2list[i].broadcastingStation;
						break;
					}
				}

				SetProgram2(hashTag2, broadcastingStation2);
			}
			catch (Exception e)
			{
				AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetProgram2 " + e.ToString());
			}
		}

		private void SetProgram2(string hashTag2, string broadcastingStation2)
		{
			try
			{
				if ((string.IsNullOrEmpty(hashTag2) == true) && (string.IsNullOrEmpty(broadcastingStation2) == true))
				{
					DispChannelTag2(false);
					return;
				}

				// Init1006 receives the tag and station as its two format arguments. The result
				// goes to the HD label or the V label depending on mReso.
				string programName2 = string.Format(Properties.Resources.Init1006, hashTag2, broadcastingStation2);

				if (mReso == AppConst.DisplayResolutionType.HD)
				{
					lblProgram2H.Text = programName2;
				}
				else
				{
					lblProgram2V.Text = programName2;
				}

				DispChannelTag2(true);
			}
			catch (Exception e)
			{
				AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetProgram2 " + e.ToString());
			}
		}

		/// <summary>
		/// Convenience form with forceRead false, so the duplicate-request checks below apply.
		/// </summary>
		private bool RequestTweetDataToControl(bool fromDate, DateTime time, UInt64 tweetId, bool isNext)
        {
			return this.RequestTweetDataToControl(fromDate, time, tweetId, isNext, false);
        }

        /// <summary>
        /// タイムシフト、録画再生タイム時にTCPに要求
		/// 時間を指定して＋指定ツイートの未来側のみ取得
        /// </summary>
        /// <param name="forceRead">キャッシュが有効な広範囲のためロードする。日付指定ロード完了後は基本false</param>
        private bool RequestTweetDataToControl(bool fromDate, DateTime time, UInt64 tweetId, bool isNext, bool forceRead)
		{
			// Returns true only when a request was actually sent. Skips, invalid arguments and
			// exceptions all give false.
			var ret = false;
			try
			{
				// While a request is in progress, at most five calls in a row are skipped. The
				// counter reaches 5 on the fifth skip, so the sixth call goes through and resets
				// the counter.
				if (mRequestTweetProcessing == true && mRequestSkipForWaitingCount < 5)
				{
					AppLog.OutLog(AppLog.LogLevel.Debug, "ツイート取得 前回要求処理中のためスキップ");
					++mRequestSkipForWaitingCount;
					return ret;
				}
				mRequestTweetProcessing = true;
				mRequestSkipForWaitingCount = 0;

				// With neither a date nor a post ID there is nothing to ask for. The in-progress
				// flag is cleared so later calls are not skipped.
				if( fromDate == false && tweetId == 0 )
				{
					mRequestTweetProcessing = false;
					return ret;
				}

				// サーバー要求重複チェック
				if (forceRead == false && mBeforeRequest.Compare(fromDate, time, tweetId, isNext) == true && mSameRequestCount < 3)
				{
					++mSameRequestCount;
					AppLog.OutLog(AppLog.LogLevel.Debug, "ツイート取得 前回と同じ要求のためスキップ " + mSameRequestCount);
					mRequestTweetProcessing = false;
					return ret;
				}

                // A date request whose time lies at or after the last requested time but before
                // mTweetList's last entry is taken as already covered by that load. It shares
                // mSameRequestCount with the check above, so it is also skipped at most three
                // times.
                if (fromDate == true && mTweetList.Count > 0 && forceRead == false && mBeforeRequest.mFromDate == true && time >= mBeforeRequest.mTime && time < mTweetList[mTweetList.Count - 1].time && mSameRequestCount < 3)
				{
					++mSameRequestCount;
					AppLog.OutLog(AppLog.LogLevel.Debug, "ツイート取得 前回要求時刻と内部リストの先頭時刻の間の時間指定なのでスキップ");
					mRequestTweetProcessing = false;
					return ret;
				}

				// The last request is recorded only when it is really sent, so skipped calls never
				// become the comparison target.
				mBeforeRequest.mFromDate = fromDate;
				mBeforeRequest.mTime = time;
				mBeforeRequest.mTweetId = tweetId;
				mBeforeRequest.mIsNext = isNext;
				mSameRequestCount = 0;

				// サーバーへ要求
				if( fromDate == true )
				{
					// A date request searches by time. An ID request searches Future or Past from
					// that post depending on isNext.
					TwitterAPControl.GetInstance().SearchRequest(time);
					AppLog.OutLog(AppLog.LogLevel.Debug, "ツイート取得 時間指定で要求 " + time.ToString());
				}
				else
				{
					if( isNext == true )
					{
						TwitterAPControl.GetInstance().SearchRequest(tweetId, AppConst.SearchVector.Future);
						AppLog.OutLog(AppLog.LogLevel.Debug, "ツイート取得 ID指定で次要求 " + tweetId.ToString());
					}
					else
					{
						TwitterAPControl.GetInstance().SearchRequest(tweetId, AppConst.SearchVector.Past);
						AppLog.OutLog(AppLog.LogLevel.Debug, "ツイート取得 ID指定で前要求 " + tweetId.ToString());
					}
				}
				ret = true;
			}
			catch( Exception e )
			{
				AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".RequestTweetData " + e.ToString());
			}
			return ret;
		}

		///<summary>再生時刻を更新する。たれ流し状態の時はここで表示も更新する</summary>
		///<param name="forceSelect">trueなら自動スクロールやたれ流し状態でなくてもジャンプする（高速ωボタンを押した時、前回再生時刻加算などの機能を利用する）</param>
		public void SetTime(DateTime time, DateTime getTime, bool isNoRequest, bool forceSelect)
		{
			try
			{
				// mPlayTime is stored before any early exit, so even calls that change nothing
				// else keep the play time current.
				mPlayTime = time;

				// These locals are written inside the synchronous Invoke and read after it
				// returns.
				bool returnFlg = false;
				var SelectingTopTweet = false;
				TweetControl scrollTargetTweet = null;
				int scrollTragetIndex = -1;
				lbTimeline.Dispatcher.Invoke(
					new Action(() =>
					{
						try
						{
							// && binds tighter than ||. So the call exits when the mode is not
							// Sequential, or when auto-scroll is off, the call is not forced and
							// the list has rows.
							if (mAutoScroll == false && forceSelect == false && IsEmptyTimelineList() == false || mCurrentShowMode != AppConst.TweetShowMode.Sequential)
							{
								AppLog.OutLog(AppLog.LogLevel.Debug, "再生位置更新 自動スクロールじゃないかつ強制選択OFFかつ表示が０件以上ある または時系列じゃないので終了");
								returnFlg = true;
								return;
							}
							if (mTagOnOffChanging == true || (mHashTag1DispOn == false && mHashTag2DispOn == false && mThemeTagDispOn == false))
							{
								AppLog.OutLog(AppLog.LogLevel.Info, "タグON/OFF中またはタグ表示全OFFなのでスキップ");
								returnFlg = true;
								return;
							}

							// 初回またはたれ流し状態でたれ流し上の再生時刻が前回より過去の場合は表示を前回より過去に移動するために要求するが、
							// 左右キーで移動した場合やクリック選択した場合、
							// 録画再生中に素材シークバーを動かした場合など選択状態で常にたれ流し状態にしない時も
							// サーバにロードを要求するとまずいので、forceSelectが追加され、
							// たれ流し状態または高速ω再生状態（この場合はforceSelectがON）の時だけ
							// 再生時刻によるたれ流しを有効とする
							bool isPreJump = false;
							// Jump or smooth scroll: a jump happens on the first call, when time
							// stays the same or goes back, when the call is forced, or when
							// getTime is MinValue. Otherwise the list scrolls step by step.
							if (mBeforePlayPosition == DateTime.MinValue)                       // たれ流し中しかみないので初回は必ず要求することで遅延を加味する
							{
								isPreJump = true;
								AppLog.OutLog(AppLog.LogLevel.Debug, "ジャンプ開始　前回再生時間が未設定");
							}
							else if (mBeforePlayPosition >= time || forceSelect == true || getTime == DateTime.MinValue)
							{
								isPreJump = true;
								AppLog.OutLog(AppLog.LogLevel.Debug, "ジャンプ開始　前回再生時間より今回時間が過去の場合（同じ場合も含む）または強制選択ONの場合、または再生時間取得時間が未設定の場合");
                            }

                            // Only calls that carry a getTime update the last position. Calls with
                            // MinValue, such as the one from SetAutoScroll, always jump and leave
                            // it unchanged.
                            if (getTime != DateTime.MinValue)
							{
								mBeforePlayPosition = time;
								mBeforePlayPosGetTime = getTime;
							}
							var nextTweet = (TweetControl)null;
							// In Playing the extra last row is left out of the search.
							var endOfIndex = lbTimeline.Items.Count - 1;
							if (mSvStatus == AppConst.SVStatus.Playing)
                            {
								--endOfIndex;
							}
							// Scans upward from the bottom. nextTweet tracks the highest row so
							// far whose TweetTime is not after time, and the first later row ends
							// the scan. Example: rows from top to bottom at 10:05, 10:03, 10:01
							// with time 10:04 give row 1 (10:03) as the target, with
							// scrollTragetIndex 1.
							for (var i = endOfIndex; i >= 0; i--)
							{
								var tweetCtrl = lbTimeline.Items[i] as TweetControl;

								// 再生時間の時間比較だが、ちょっとジャンプ早めのほうがいいので秒以下情報はいらない
								// 再生時刻の実体は秒以下も保持しているがバラツキがあるので比較対象から除外するのみ。再生位置は必要。
								if (time < tweetCtrl.TweetTime)
								{
									if (nextTweet != null)
									{	// 再生時刻過去のツイートが見つかった
										AppLog.OutLog(AppLog.LogLevel.Debug, "目標ツイートが見つかった");
										if (isPreJump == true)
										{
											// ジャンプ
											GetCurrentScrollViewer().ScrollToEnd();
											lbTimeline.ScrollIntoView(nextTweet);
											if (forceSelect == true)
											{
												ChangeControlSelect(lbTimeline, nextTweet);
											}
											AppLog.OutLog(AppLog.LogLevel.Debug, "ジャンプ完了　目標のツイートへ");
										}
										else
										{
											// スクロール
											AppLog.OutLog(AppLog.LogLevel.Debug, "スクロール開始");
											scrollTargetTweet = nextTweet;
										}
										break;
									}
									else
									{	// 再生時刻未来のツイートしかリストに存在しない

										AppLog.OutLog(AppLog.LogLevel.Debug, "リスト内のツイートはすべて目標より未来");
										if (mSvStatus == AppConst.SVStatus.Playing)
										{
											// 本来ダミーツイートがあるはずだが念のため残っていてもスクロール
											GetCurrentScrollViewer().ScrollToEnd();
											AppLog.OutLog(AppLog.LogLevel.Debug, "ジャンプ完了　ダミーへ");
										}
										else
										{
											GetCurrentScrollViewer().ScrollToEnd();
											AppLog.OutLog(AppLog.LogLevel.Debug, "ジャンプ完了　リスト下端へ");
										}

										if (forceSelect == true)
										{
											ChangeControlSelect(lbTimeline, tweetCtrl);
										}

										break;
									}
								}
								nextTweet = tweetCtrl;
								scrollTragetIndex = i;
								// Reaching row 0 without meeting a later row makes the top row the
								// target. SelectingTopTweet lets the loading step below request by
								// ID.
								if (i == 0)
								{	// 全ツイートが再生時刻の未来状態
									AppLog.OutLog(AppLog.LogLevel.Debug, "リスト内に目標のツイートが見つからなかった");
									if (isPreJump == true)
									{
										// ジャンプ
										lbTimeline.ScrollIntoView(nextTweet);
										SelectingTopTweet = true;
										AppLog.OutLog(AppLog.LogLevel.Debug, "ジャンプ完了　リスト先頭へ");
									}
									else
									{
										// スクロール
										AppLog.OutLog(AppLog.LogLevel.Debug, "スクロール開始　リスト先頭へ");
										scrollTargetTweet = nextTweet;
									}
									break;
								}
							}
						}
						catch (Exception eSub1)
						{
							AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + "SetTime_1 " + eSub1.ToString());
						}
					}
					)
				);

				if (returnFlg == true)
				{
					return;
				}

                

				// Smooth scroll: first find the topmost non-dummy row whose top edge is at or
				// below the list's top. If none is found, the start stays at the last index.
				if(  scrollTargetTweet != null )
                {
					int currentDispTweetIndex = lbTimeline.Items.Count - 1;
					lbTimeline.Dispatcher.Invoke(
						new Action(() =>
						{
							try
							{
								for (int i = 0; i < lbTimeline.Items.Count; i++)
								{
									var element = lbTimeline.Items[i] as FrameworkElement;
									Point p = element.PointToScreen(new Point(0, 0));
									if (lbTimeline.PointFromScreen(p).Y >= 0)
									{	// Y座標ゼロ以下は非表示なので高さは見ない
										if (((ITweetControlBase)element).IsDummy() == false)
										{
											currentDispTweetIndex = i;
											break;
										}
									}
								}
							}
							catch (Exception eSub1)
							{
								AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + "SetTime_2 " + eSub1.ToString());
							}
						}
						)
					);

					int scrollCount = 0;
					// Steps upward one row per pass with ScrollIntoView, sleeping between steps,
					// until scrollTragetIndex or TWEET_SCROLL_COUNT_MAX steps are reached.
					// Example: start 6, target 3 makes four steps (6, 5, 4, 3). With a cap of 3 it
					// stops after rows 6, 5 and 4.
					for (int i = currentDispTweetIndex; i >= 0; i--)
					{
						// The visible top row is already above the target, so stepping would move
						// away from it, and the code jumps instead.
						if (i < scrollTragetIndex)
                        {
							// オーバーした
							lbTimeline.Dispatcher.Invoke(new Action(() =>
							{
								try
								{
									GetCurrentScrollViewer().ScrollToEnd();
									lbTimeline.ScrollIntoView(scrollTargetTweet);
								}
								catch (Exception eSub1)
								{
									AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetTime Invoke " + eSub1.ToString());
								}
							}));
							
							AppLog.OutLog(AppLog.LogLevel.Debug, "ジャンプ完了　スクロールしようとしたが表示中最新ツイートは目標のツイートを超えているのでジャンプ");
							break;
						}
						var tweetCtrl = lbTimeline.Items[i] as TweetControl;
						AppLog.OutLog(AppLog.LogLevel.Debug, "tweetID=" + tweetCtrl.TweetId + " 目標TweetID=" + scrollTargetTweet.TweetId);
						lbTimeline.Dispatcher.Invoke(
							new Action(() =>
							{
								try
								{
									lbTimeline.ScrollIntoView(tweetCtrl);
								}
								catch (Exception eSub1)
								{
									AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetTime Invoke " + eSub1.ToString());
								}
							}),System.Windows.Threading.DispatcherPriority.Send	// 表示順序が: 実行(ScrollIntoView), ループ最後に行うスリープ100ms, DispatcherPrioritySend実行, ... になることがあるので
																					// スリープの前に描画してほしいので優先度を上げて前に解析させる
						);
						++scrollCount;

						if (i <= scrollTragetIndex)
						{
							AppLog.OutLog(AppLog.LogLevel.Debug, "スクロール完了　表示中最新ツイートは目標のツイート");
							if (i == 0)
							{
								AppLog.OutLog(AppLog.LogLevel.Debug, "かつ表示中のツイートはリスト上端");
								SelectingTopTweet = true;
							}
							break;
						}
                        else
                        {
							AppLog.OutLog(AppLog.LogLevel.Debug, "ツイートスクロール");

							if (scrollCount >= TWEET_SCROLL_COUNT_MAX)
							{
								AppLog.OutLog(AppLog.LogLevel.Debug, "スクロール完了　最大回数スクロールした");
								break;
							}

							System.Threading.Thread.Sleep(TWEET_ADD_TO_LIST_INTERVAL);      // 表示の順番に同期があるのでリストを進めるときはスリープを使用
						}

					}
				}

				// Loading applies only to Playing and TimeShift, and only when isNoRequest is
				// true. An empty mTweetList starts a date load. A time older than its last entry
				// loads the past. A time newer than its first entry either loads forward by ID
				// from the top row, or, when more than PLAY_TIME_DILAY_MARGIN seconds behind,
				// reloads by date.
				lbTimeline.Dispatcher.Invoke(
					new Action(() =>
					{
						try
						{
							if (mSvStatus == AppConst.SVStatus.Playing || mSvStatus == AppConst.SVStatus.TimeShift)
							{
								// 録画再生した時はすでにロード済みのデータを利用してツイートを表示していくので
								// ロードしている最中のデータリストの範囲外の再生時刻を指示されたら新たにロードを要求する
								if (isNoRequest == true)
								{
									if (mTweetList.Count == 0)
									{
										// 初回
										if ((mSvStatus == AppConst.SVStatus.TimeShift) && (mTweetList.Count == 0) && (mTimeShiftStartTime > DateTime.MinValue))
										{
											// タイムシフト表示の場合で、かつ、一つもツイート情報を取得していないときは、取得を開始したタイミングを基準にする
											time = mTimeShiftStartTime;
										}
										// Resetting the last position makes the next SetTime call
										// jump rather than scroll once the new data arrives.
										mBeforePlayPosition = DateTime.MinValue;
										AppLog.OutLog(AppLog.LogLevel.Debug, "①時間指定ツイートロード開始　ツイートが空なので");
										RequestTweetDataToControl(true, time, 0, true, false);
									}
									else if (time < mTweetList[mTweetList.Count - 1].time)
									{
										// 履歴かつ前のデータ取ってない
										if ((mSvStatus == AppConst.SVStatus.TimeShift) && (mTweetList.Count == 0) && (mTimeShiftStartTime > DateTime.MinValue))
										{
											// タイムシフト表示の場合で、かつ、一つもツイート情報を取得していないときは、取得を開始したタイミングを基準にする
											time = mTimeShiftStartTime;
										}
										mBeforePlayPosition = DateTime.MinValue;
										AppLog.OutLog(AppLog.LogLevel.Debug, "②時間指定ツイートロード開始　過去方向をロード");
										RequestTweetDataToControl(true, time, 0, true, false);
									}
									else if (time > mTweetList[0].time)
									{	// 表示完了ツイートが遅延ありのたれ流し上の再生時刻に対して遅れた場合には、サーバーから再取得する

										var subTime = time.Subtract(mTweetList[0].time);

										if (SelectingTopTweet == true)
										{
											// 先頭が表示されているとき
											var tweetCtrlA = lbTimeline.Items[0] as TweetControl;
											AppLog.OutLog(AppLog.LogLevel.Debug, "③順送り指定ツイートロード開始　先頭が表示されている場合");
											// The four-argument form is used here, so repeating
											// this forward request is throttled by the duplicate
											// check.
											RequestTweetDataToControl(false, tweetCtrlA.TweetTime, tweetCtrlA.TweetId, true);
										}
										else if (subTime.TotalSeconds > PLAY_TIME_DILAY_MARGIN)
										{
											// 表示が遅れすぎている
											if ((mSvStatus == AppConst.SVStatus.TimeShift) && (mTweetList.Count == 0) && (mTimeShiftStartTime > DateTime.MinValue))
											{
												// タイムシフト表示の場合で、かつ、一つもツイート情報を取得していないときは、取得を開始したタイミングを基準にする
												time = mTimeShiftStartTime;
											}
											mBeforePlayPosition = DateTime.MinValue;
											AppLog.OutLog(AppLog.LogLevel.Debug, "④時間指定ツイートロード開始　表示が遅れすぎている");
											RequestTweetDataToControl(true, time, 0, true, false);
										}
									}
								}
							}
						}
						catch (Exception eSub1)
						{
							AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + "SetTime_3 " + eSub1.ToString());
						}
						return;
					}
					)
				);
			}
			catch (Exception e)
			{
				AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetTime " + e.ToString());
			}
		}

		/// <summary>
		/// Selects the first item whose ID matches, skipping search-result rows and dummies. It
		/// then keeps selStr for the context menu and enables the hide-keyword item only when text
		/// is selected: item 0 in Sequential mode, items 1 and 2 in SceneSearch.
		/// </summary>
		public void OnSelectedTweetText(UInt64 id, string selStr)
		{
			try
			{
				if (mCurrentShowMode != AppConst.TweetShowMode.Sequential && mCurrentShowMode != AppConst.TweetShowMode.SceneSearch)
				{
					return;
				}

				ListBox lb = this.GetCurrentListBox();
				// タイムライン（自分のツイート表示）内部でハイライトしていたツイートで右クリックしたことになる
				for (int i = 0; i < lb.Items.Count; ++i)
				{
					var itemCtrl = lb.Items[i] as ITweetControlBase;
					if(itemCtrl.GetControlType() == AppConst.ControlType.SearchResultEdge || itemCtrl.GetControlType() == AppConst.ControlType.SearchResultProgram)
                    {
						// 検索結果のコントロールならスルー
						continue;
                    }
					if (itemCtrl.IsDummy() == true)
                    {
						// ダミーならスルー
						continue;
                    }

					if (itemCtrl.GetID() == id)
					{
						lb.SelectedIndex = i;
						break;
					}
				}

				// 右クリックメニューのハイライト中の文字をもってないボタンはクリックさせない
				mSelectString = selStr;
				if (string.IsNullOrEmpty(mSelectString) == false)
				{
					if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
					{
						// 時系列表示
						mMenuHideKeyword[0].IsEnabled = true;
					}
					else
					{
						// 時系列表示以外
						mMenuHideKeyword[1].IsEnabled = true;
						mMenuHideKeyword[2].IsEnabled = true;
					}
				}
				else
				{
					if (mCurrentShowMode == AppConst.TweetShowMode.Sequential)
					{
						// 時系列表示
						mMenuHideKeyword[0].IsEnabled = false;
					}
					else
					{
						// 時系列表示以外
						mMenuHideKeyword[1].IsEnabled = false;
						mMenuHideKeyword[2].IsEnabled = false;
					}
				}
			}
			catch (Exception e)
			{
				AppLog.OutLog(AppLog.LogLevel.Fatal, GetType().FullName + ".OnSelectedTweetText " + e.ToString());
			}
		}

		/// <summary>
		/// Link clicks from post controls open the URL through ShowBrowser. Failures are logged at
		/// Fatal level and not rethrown.
		/// </summary>
		public void OnClickUrlCallback(string url)
		{
			try
			{
				// ブラウザを表示
				ShowBrowser(url);
			}
			catch( Exception e )
			{
				AppLog.OutLog(AppLog.LogLevel.Fatal, GetType().FullName + ".OnClickUrlCallback " + e.ToString());
			}
        }
	}
}
