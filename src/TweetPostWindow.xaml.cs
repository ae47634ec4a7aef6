/*
 * Drives the tweet posting window. An account combo logs in with the chosen account and saves it,
 * the typed text is combined with status-dependent hashtags, and the Post button sends through
 * TwManagerRoot. Callers supply channel or recording tags, the SV status and reply targets; each
 * change runs UpdateHashTag or UpdateCount, which recompute the tag line, the remaining-character
 * count and whether Post is enabled. Window events report activation, minimizing and
 * user-initiated closing back to the main window. Once a screen position is decided, it pins the
 * window against moves.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using twitterAPforSV.Common;
using twitterAPforSV.Model;

namespace twitterAPforSV
{
    /// <summary>
    /// TweetPostWindow.xaml の相互作用ロジック
    /// SV画面の下に表示するツイート投稿画面
    /// </summary>
    public partial class TweetPostWindow : Window
    {
        /// <summary>
        /// 投稿画面でログインしたアカウント情報
        /// </summary>
        public static SettingInfo.AccountData mLoginedUserData;

        /// <summary>
        /// メインウィンドウ
        /// </summary>
        private MainWindow mMainWnd;

        /// <summary>
        /// SV本体状態
        /// </summary>
        private AppConst.SVStatus mSvStatus = AppConst.SVStatus.Wait;

        /// <summary>
        /// SV表示サイズ
        /// </summary>
        private AppConst.SVWindowMode mSvWindowMode = AppConst.SVWindowMode.TwoFeet;

        /// <summary>
        /// 解像度
        /// </summary>
        private AppConst.DisplayResolutionType mReso = AppConst.DisplayResolutionType.Middle;

        /// <summary>
        /// 視聴中チャンネルのハッシュタグ(ライブ、タイムシフト視聴時に付与)
        /// </summary>
        private string mChannelHashTag = string.Empty;

        /// <summary>
        /// 再生中の録画番組のタグ(録画再生時に付与)
        /// </summary>
        private string mRecordHashTag = string.Empty;

        /// <summary>
        /// 返信先のスクリーン名
        /// </summary>
        private string mReplyScreenName;

        /// <summary>
        /// 返信先のツイートID
        /// </summary>
        private ulong? mReplyTweetId;

        /// <summary>
        /// 親ウィンドウから閉じられたか
        /// </summary>
        private bool mCloseFromParent;

        /// <summary>
        /// Negative X and Y together mean no position has been decided; InitWindowLocation sets
        /// this same value.
        /// </summary>
        private System.Windows.Point mWindowLocation = new System.Windows.Point(-1, -1);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="owner">メインウィンドウ</param>
        public TweetPostWindow(Window owner)
        {
            try
            {
                // InitializeComponent sits inside the try here, so a XAML failure is logged rather
                // than thrown to the caller.
                InitializeComponent();
                // The owner must be a MainWindow, as for SettingWindow. Any other owner makes this
                // cast throw, and the catch below only logs it.
                mMainWnd = (MainWindow)owner;

                // The font family is replaced only when CommonProc.ContainsSVVersion returns true
                // for these arguments.
                if (CommonProc.ContainsSVVersion("3.21", ""))
                {
                    this.FontFamily = new System.Windows.Media.FontFamily("メイリオ");
                }
                Title = Properties.Resources.ApplicationName;
                // The mode is read from the main window once; after this only SetSvWindowMode
                // changes mSvWindowMode.
                mSvWindowMode = mMainWnd.mSvWindowMode;
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".TweetPostWindow " + e.ToString());
            }
        }

        #region アカウント

        /// <summary>
        /// アカウントコンボを設定情報から更新する
        /// </summary>
        public void Update()
        {
            try
            {
                // 選択が変われば cbUser_SelectionChanged でログインする
                CommonProc.UpdateAccountCombo(cbUser, mMainWnd.LoginAccount);
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".Update " + e.ToString());
            }
        }

        /// <summary>
        /// ログインアカウントの変更をアカウントコンボに反映する
        /// </summary>
        /// <param name="account">スクリーン名</param>
        public void ChangeSelectAccount(string account)
        {
            CommonProc.SetComboBoxSelectedValue(cbUser, account);
        }

        /// <summary>
        /// アカウントコンボの選択変更：選択したアカウントでログインする
        /// </summary>
        private void cbUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cbUser.SelectedItem == null)
                {
                    return;
                }
                // 登録されていないアカウントではログインしない
                if (!CommonProc.ChangeSelectAccount(this, cbUser, mMainWnd.LoginAccount))
                {
                    return;
                }

                // The cast requires every combo entry to be a ComboBoxItem. Its displayed text is
                // turned back into a screen name with ToScreenName.
                string screenName = CommonProc.ToScreenName(((ComboBoxItem)cbUser.SelectedItem).Content.ToString());
                // 選択したアカウントを最終ログインにして保存する
                using (new SettingInfoMutex())
                {
                    // The SettingInfoMutex is held for both the login-date update and the save,
                    // and the using disposes it even when Save throws. The accounts list that
                    // comes back through ref is not used after the call.
                    List<SettingInfo.AccountData> accounts = null;
                    SettingInfo.GetInstance().SetUserLoginDate(screenName, ref mLoginedUserData, ref accounts);
                    SettingInfo.GetInstance().Save();
                }
                // The main window's account is set only after the save; UpdateCount then rechecks
                // the Post button against the login state.
                mMainWnd.LoginAccount = screenName;

                UpdateCount();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".cbUser_SelectionChanged " + ex.ToString());
            }
        }

        #endregion

        #region ハッシュタグ・返信

        /// <summary>
        /// 視聴中チャンネルの設定
        /// </summary>
        /// <param name="channelData">チャンネルデータ</param>
        public void SetChannelInfo(AppData.ChannelData channelData)
        {
            // channelData and its hashTag2 are dereferenced directly and this method has no try,
            // so a null here reaches the caller.
            UpdateDisplayHashTag(channelData.defaultHashTag, channelData.hashTag2.presentTag);
        }

        /// <summary>
        /// 投稿に付けるチャンネルのハッシュタグを更新する
        /// </summary>
        /// <param name="defaultHashTag">チャンネルタグ</param>
        /// <param name="defaultHashTag2">チャンネルタグ２</param>
        public void UpdateDisplayHashTag(string defaultHashTag, string defaultHashTag2)
        {
            // JoinTags drops empty tags, so for example ("#a", "") becomes "#a" and ("#a", "#b")
            // becomes "#a #b".
            mChannelHashTag = JoinTags(new List<string>() { defaultHashTag, defaultHashTag2 });
            UpdateHashTag();
        }

        /// <summary>
        /// 投稿に付ける録画番組のタグを更新する(録画再生用)
        /// </summary>
        /// <param name="recInfo">録画番組のタグ情報</param>
        public void UpdateDisplayHashTag(SettingInfo.RecordTagInfo recInfo)
        {
            // The channel tags come first, then each theme tag whose useFlag is true, in list
            // order. A null tagList yields just the channel tags.
            List<string> tags = new List<string>() { recInfo.hashTag, recInfo.hashTag2.presentTag };
            if (recInfo.tagList != null)
            {
                // 利用中のテーマタグも付ける
                foreach (SettingInfo.TagHistory tag in recInfo.tagList)
                {
                    if (tag.useFlag)
                    {
                        tags.Add(tag.themeTag);
                    }
                }
            }
            // The channel and recording tags are kept in separate fields and GetPostHashTag
            // chooses between them by status, so setting one does not clear the other.
            mRecordHashTag = JoinTags(tags);
            UpdateHashTag();
        }

        /// <summary>
        /// SV本体状態の設定
        /// </summary>
        /// <param name="svStatus">SV本体状態</param>
        public void SetSvStatus(AppConst.SVStatus svStatus)
        {
            // A status change can switch which stored tags are posted, so the tag line and the
            // count are refreshed at once.
            mSvStatus = svStatus;
            UpdateHashTag();
        }

        /// <summary>
        /// 返信先の設定
        /// </summary>
        /// <param name="text">返信先のツイート本文</param>
        /// <param name="toUserScreenName">返信先のスクリーン名</param>
        /// <param name="tweetId">返信先のツイートID</param>
        public void SetReply(string text, string toUserScreenName, ulong? tweetId)
        {
            try
            {
                mReplyScreenName = toUserScreenName;
                mReplyTweetId = tweetId;

                // The reply line shows the display form of the name followed by the original text.
                // The text box is replaced with just that name and a space, so any draft already
                // typed is discarded.
                tblReply.Text = CommonProc.ToDispScreenName(toUserScreenName) + " " + text;
                tbxTweet.Text = CommonProc.ToDispScreenName(toUserScreenName) + " ";
                tbxTweet.CaretIndex = tbxTweet.Text.Length;
                tbxTweet.Focus();
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetReply " + e.ToString());
            }
        }

        /// <summary>
        /// 空でないタグを空白区切りでつなぐ
        /// </summary>
        private string JoinTags(List<string> tags)
        {
            // Only null and empty entries are removed, so a tag made only of whitespace is still
            // joined in.
            return string.Join(" ", tags.FindAll(tag => !string.IsNullOrEmpty(tag)));
        }

        /// <summary>
        /// 投稿に付けるタグ(録画再生中は録画番組のタグ、視聴中はチャンネルのハッシュタグ)
        /// </summary>
        private string GetPostHashTag()
        {
            // Playing posts the recording tags and Wait posts none. Every other status falls to
            // default and posts the channel tags.
            switch (mSvStatus)
            {
                case AppConst.SVStatus.Playing:
                    return mRecordHashTag;
                case AppConst.SVStatus.Wait:
                    return string.Empty;
                default:
                    return mChannelHashTag;
            }
        }

        /// <summary>
        /// 投稿する文字列(本文とタグ)
        /// </summary>
        private string GetPostText()
        {
            string tags = GetPostHashTag();
            string text = tbxTweet.Text.Trim();
            // The body is trimmed and the tags are appended after one space. For example, body "
            // hi " with tags "#a" gives "hi #a"; with no tags the result is just "hi".
            return (tags.Length == 0) ? text : text + " " + tags;
        }

        /// <summary>
        /// タグ表示を更新する
        /// </summary>
        private void UpdateHashTag()
        {
            tblHashTag.Text = GetPostHashTag();
            UpdateCount();
        }

        /// <summary>
        /// 残り文字数と投稿ボタンの状態を更新する
        /// </summary>
        private void UpdateCount()
        {
            // The count covers the body plus the tags, measured by string Length in UTF-16 code
            // units. A negative rest such as -3 is still shown.
            int rest = AppConst.TWEET_LENGTH_MAX - GetPostText().Length;
            tblCount.Text = rest.ToString();
            // Tags alone never enable Post. The trimmed body must be non-empty, the user must be
            // logged in and rest must be zero or more.
            btnPost.IsEnabled = mMainWnd.IsLogin() && tbxTweet.Text.Trim().Length > 0 && rest >= 0;
        }

        #endregion

        #region 投稿

        /// <summary>
        /// 本文の変更
        /// </summary>
        private void tbxTweet_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                UpdateCount();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".tbxTweet_TextChanged " + ex.ToString());
            }
        }

        /// <summary>
        /// 「投稿」ボタン押下：ログイン中のアカウントで投稿する
        /// </summary>
        private void btnPost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mMainWnd.IsLockMsg())
                {
                    return;
                }

                // The reply fields are sent as they stand, so after SetReply every post goes out
                // as that reply until a successful send clears them.
                AppConst.ErrCode errCode = TwManagerRoot.GetInstance().SendTweet(GetPostText(), mMainWnd.LoginAccount, mReplyScreenName, mReplyTweetId);
                // DispError is called with every result, NoError included. Only NoError clears the
                // draft and the reply state, so a failed send keeps the text for another try.
                mMainWnd.DispError(errCode, AppConst.ErrCase.SendTweet);
                if (errCode == AppConst.ErrCode.NoError)
                {
                    tbxTweet.Text = string.Empty;
                    tblReply.Text = string.Empty;
                    mReplyScreenName = null;
                    mReplyTweetId = null;
                }
            }
            catch (Exception ex)
            {
                // An exception is reported as Err0001 through the same path as send errors, and
                // the draft is kept.
                mMainWnd.DispError(AppConst.ErrCode.Err0001, AppConst.ErrCase.SendTweet);
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".btnPost_Click " + ex.ToString());
            }
        }

        #endregion

        #region ウィンドウ

        /// <summary>
        /// 解像度とSV表示サイズに合わせて背景と文字サイズを変更する
        /// </summary>
        public void ResizeControl()
        {
            try
            {
                // The resolution is read again on each call. Only HD gets postwindowbackgrand1920;
                // every other type gets postwindowbackgrand1366.
                mReso = CommonProc.GetResolutionType();
                if (mReso == AppConst.DisplayResolutionType.HD)
                {
                    this.Background = mMainWnd.postwindowbackgrand1920;
                }
                else
                {
                    this.Background = mMainWnd.postwindowbackgrand1366;
                }
                // ConvertFromString returns object, so its result is cast to double before it
                // becomes the window font size.
                this.FontSize = (double)new FontSizeConverter().ConvertFromString(CommonProc.GetFontSizeString(mReso, mSvWindowMode));
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ResizeControl " + e.ToString());
            }
        }

        /// <summary>
        /// SV表示サイズの設定
        /// </summary>
        /// <param name="mode">SV表示サイズ</param>
        public void SetSvWindowMode(AppConst.SVWindowMode mode)
        {
            // The mode is stored before ResizeControl, because ResizeControl reads mSvWindowMode
            // for the font size.
            mSvWindowMode = mode;
            ResizeControl();
            CommonProc.UpdateActiveWindowFrame(mSvWindowMode, this, rectWinActive, IsActive);
        }

        /// <summary>
        /// 表示メインから閉じる
        /// </summary>
        public void CloseWindow()
        {
            // Set before Close so the closing handler can tell that the parent started the close.
            mCloseFromParent = true;
            Close();
        }

        /// <summary>
        /// This puts back the undecided (-1,-1) value, which stops Window_LocationChanged from
        /// pinning the window.
        /// </summary>
        public void InitWindowLocation()
        {
            this.mWindowLocation.X = -1;
            this.mWindowLocation.Y = -1;
        }

        /// <summary>
        /// This stores the position that Window_LocationChanged enforces. Pinning starts unless
        /// both values are negative, so (-1, 100) still pins the window.
        /// </summary>
        public void DecideWindowLocation(double X, double Y)
        {
            this.mWindowLocation.X = X;
            this.mWindowLocation.Y = Y;
        }

        /// <summary>
        /// Pins the window to the decided position, like HistoryWindow.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                // ウィンドウの初期値が(-1,-1)なので、無視する
                if (mWindowLocation.X < 0 && mWindowLocation.Y < 0)
                {
                    return;
                }

                // Assigning Left can raise LocationChanged again, but Left already equals the
                // decided X by then, so repeating the assignments changes nothing more.
                this.Left = mWindowLocation.X;
                this.Top = mWindowLocation.Y;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".Window_LocationChanged " + ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // On load the background and font are set, the account combo is filled, and the
                // tag line and count are computed from the status and tags set so far.
                ResizeControl();
                Update();
                UpdateHashTag();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".Window_Loaded " + ex.ToString());
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            try
            {
                // Activation is reported and the active frame is drawn; Window_Deactivated
                // reverses both with false.
                mMainWnd.NotifyTwitterUIActiveWindow(true);
                CommonProc.UpdateActiveWindowFrame(mSvWindowMode, this, rectWinActive, true);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".Window_Activated " + ex.ToString());
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            try
            {
                mMainWnd.NotifyTwitterUIActiveWindow(false);
                CommonProc.UpdateActiveWindowFrame(mSvWindowMode, this, rectWinActive, false);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".Window_Deactivated " + ex.ToString());
            }
        }

        /// <summary>
        /// 最小化された時は親ウィンドウの方も最小化する
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            try
            {
                // Because of the IsVisible check, a state change while the window is hidden does
                // not minimize the main window.
                if (this.WindowState == WindowState.Minimized && this.IsVisible)
                {
                    mMainWnd.MinimizeWindow(MainWindow.WindowKind.TweetPost);
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".Window_StateChanged " + ex.ToString());
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // 親ウィンドウ側から閉じている場合、ウィンドウクローズ通知を行わない
                if (this.mCloseFromParent == false)
                {
                    // Only a close started by the user notifies the main window. CloseWindow sets
                    // mCloseFromParent first, so a close started by the parent skips this.
                    this.mMainWnd.CloseOtherWindow(MainWindow.WindowKind.TweetPost);
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".Window_Closed " + ex.ToString());
            }
        }

        #endregion
    }
}
