/*
 * Registers a Twitter account through a PIN flow: the user opens the authorization page in a
 * browser, types the numeric PIN, and the window exchanges it through the shared TwAppAuth
 * instance for a screen name, user ID and access token pair. The same tu object serves GetUrl and
 * GetUserInfo, so both calls belong to one session until the window closes and drops it. The
 * results go into fields that SaveSetting merges into the SettingInfo account list under a
 * SettingInfoMutex before the settings are saved. Used as a startup wizard step, the window
 * reports its outcome through MainWindow.mStartupDialog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace twitterAPforSV
{
    using twitterAPforSV.Common;

    /// <summary>
    /// AccountRegistWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AccountRegistWindow : Window
    {
        // 関連クラスオブジェクト
        private twitterAPforSV.Model.TwAppAuth tu = new twitterAPforSV.Model.TwAppAuth();

        private const string START_TITLE = "つぶやきプラスの初期設定（３／３）";

        // 内部変数
        private List<SettingInfo.AccountData> mAccountSetting;
        /// <summary>
        /// Before holds the configuration read at save time and After the one written back. Both
        /// are passed to UpdateConfigData so the control can compare old and new.
        /// </summary>
        private SettingInfo.ConfigData mConfigDataBefore;
        private SettingInfo.ConfigData mConfigDataAfter;

        /// <summary>
        /// Filled by bGetAccessToken after a successful PIN exchange and read by SaveSetting; they
        /// stay at these initial values until then.
        /// </summary>
        private string mScreenName = String.Empty;
        private string mAccessToken = String.Empty;
        private string mAccessTokenSecret = String.Empty;
        private ulong mUserId;
        private string mIconURL = String.Empty;
        private bool mLocked = false;

        /// <summary>
        /// AccountRegistWindow
        /// </summary>
        public AccountRegistWindow()
        {
            InitializeComponent();

            // The font is replaced only when ContainsSVVersion reports a match for these
            // arguments; otherwise the XAML font stays.
            if (CommonProc.ContainsSVVersion("3.21", ""))
            {
                this.FontFamily = new System.Windows.Media.FontFamily("メイリオ");
            }

            // Register stays disabled until tbxPinCode_TextChanged sees text in the PIN box.
            btnRegister.IsEnabled = false;

            // Outside the wizard the account-creation explanation and button are removed. The
            // rectangle is Hidden rather than Collapsed, so it still takes its layout space.
            tblExpVisit.Visibility = System.Windows.Visibility.Collapsed;
            btnVisit.Visibility = System.Windows.Visibility.Collapsed;
            recExpVisit.Visibility = System.Windows.Visibility.Hidden;
        
            tblExpClose.Text = "ユーザー登録を中止する場合は[キャンセル]ボタンを押下してください。";
        }

        /// <summary>
        /// AccountRegistWindow
        /// </summary>
        /// <param name="startupDialog">起動ダイアログ</param>
        public AccountRegistWindow(MainWindow.StartupDialog startupDialog)
        {
            InitializeComponent();

            btnRegister.IsEnabled = false;
            // The wizard variant adds the back button that returns to the previous startup dialog.
            btnBack.Visibility = System.Windows.Visibility.Visible;

            Title = START_TITLE;
            // Preset to Cancel, so closing the window any way other than Back or a successful save
            // reports cancel to the startup flow.
            MainWindow.mStartupDialog = MainWindow.StartupDialog.Cancel;

            tblExpWindow.Visibility = Visibility.Hidden;
            tblExpStep.Text = "ツイッターIDの登録";
        }

        /// <summary>
        /// 入力されたアカウント情報を池子の設定情報に書き込む
        /// </summary>
        private void SaveSetting()
        {
            bool bExists = false;
            int index = 0;

            // The configuration and account list are read fresh here rather than when the window
            // opened, so data saved by other holders of the mutex is kept when this merge is
            // written back.
            SettingInfo.GetInstance().GetConfigData(ref mConfigDataBefore);
            mConfigDataAfter = mConfigDataBefore;

            SettingInfo.GetInstance().GetAccount(ref mAccountSetting);

            // アカウントが既に登録されているかチェック
            for (int iCnt = 0; iCnt < mAccountSetting.Count; iCnt++)
            {
                // Matching is on the exact screen name through string.Equals, so it is
                // case-sensitive, and the first match wins.
                if (mAccountSetting[iCnt].screenName.Equals(mScreenName))
                {
                    index = iCnt;
                    bExists = true;
                    break;
                }
            }

            // 再登録（一度削除したアカウントを再登録する場合）
            if (bExists)
            {
                // Re-registration refreshes only the tokens, user ID, icon URL and last login
                // time. Password, notification, recording quality, registration date and lock flag
                // keep their stored values.
                SettingInfo.AccountData data = mAccountSetting[index];
                data.token = mAccessToken;
                data.tokenSecret = mAccessTokenSecret;
                data.twitterID = mUserId;
                data.iconURL = mIconURL;
                data.lastLoginDate = DateTime.Now;

                // The edited record is stored back at its index so the list holds the new values.
                mAccountSetting[index] = data;
            }
            // 新規登録
            else
            {
                // A new account starts with an empty password, notifications on, DIRECT recording
                // quality, and both dates set to now.
                SettingInfo.AccountData data = new SettingInfo.AccountData();
                data.password = String.Empty;
                data.screenName = mScreenName;
                data.twitterID = mUserId;
                data.token = mAccessToken;
                data.tokenSecret = mAccessTokenSecret;
                data.noticeEnable = true;
                data.recordingQuality = SettingInfo.RecordingQuality.DIRECT;
                data.iconURL = mIconURL;
                data.registDate = DateTime.Now;
                data.lastLoginDate = DateTime.Now;
                data.locked = mLocked;
                mAccountSetting.Add(data);

                // The account-exists flag is raised only on this branch; on re-registration the
                // configuration is written back as it was read.
                mConfigDataAfter.isExistAcount = true;
            }

            // These setters hand the merged data to SettingInfo; btnRegister_Click calls Save
            // afterwards, inside the same mutex.
            SettingInfo.GetInstance().SetAccount(ref mAccountSetting);
            SettingInfo.GetInstance().SetConfigData(ref mConfigDataAfter);
        }

        /// <summary>
        /// Twitter上のアプリケーションにアクセスするためのPIN CODE取得画面起動(IE版)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBeginRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failure either in building the URL or in opening the browser ends in the
                // Err0010 message and an error log entry.
                string strUrl = tu.GetUrl();

                CommonProc.DispBrowser(strUrl, this, CommonProc.BrowserSize.Small);
                // The browser is kept on top so the PIN stays readable while this window is open;
                // registration and closing send it back.
                CommonProc.TopMostBrowser(true);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(twitterAPforSV.Properties.Resources.Err0010,
                            twitterAPforSV.Properties.Resources.CaptionError,
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".btnBeginRegister_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// アクセスキー入力欄にテキストが入力されたときにボタンの活性状態を切り替える
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxPinCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // IsNullOrEmpty covers both a cleared box and no text, so Register can only be pressed
            // with at least one character.
            if (String.IsNullOrEmpty(tbxPinCode.Text))
            {
                btnRegister.IsEnabled = false;
            }
            else
            {
                btnRegister.IsEnabled = true;
            }
        }

        /// <summary>
        /// 「登録」ボタンを押されたときのProc
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String pinCode = tbxPinCode.Text;

                // 入力チェック
                if (!bCheckFormatNumeric(tbxPinCode))
                {
                    return;
                }

                if (bGetAccessToken(pinCode))
                {
                    // ブラウザを最背面に戻す
                    CommonProc.TopMostBrowser(false);
                    // The success message shows the screen name through ToDispScreenName, before
                    // anything is saved.
                    System.Windows.MessageBox.Show(this, String.Format(twitterAPforSV.Properties.Resources.Info1200, CommonProc.ToDispScreenName(mScreenName)),
                        twitterAPforSV.Properties.Resources.CaptionConf,
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    AppConst.ErrCode eResult = AppConst.ErrCode.NoError;

                    // Settings are saved only after the token exchange succeeded; a failure here
                    // leaves the window open for another try.
                    try
                    {
                        // 設定情報の取得
                        using (SettingInfoMutex mutex = new SettingInfoMutex())
                        {
                            // SaveSetting and Save run under one mutex so the read, merge and
                            // write of the settings cannot interleave with another holder.
                            SaveSetting();
                            eResult = SettingInfo.GetInstance().Save();
                        }

                        if (eResult == AppConst.ErrCode.NoError)
                        {
                            // Setting DialogResult closes a window shown with ShowDialog, but the
                            // statements below still run in this handler.
                            this.DialogResult = true;

                            // The control gets the old and new configuration, then Before is
                            // aligned so both now hold the saved state.
                            Control.TwitterAPControl.GetInstance().UpdateConfigData(mConfigDataBefore, mConfigDataAfter);
                            mConfigDataBefore = mConfigDataAfter;
                            MainWindow.mStartupDialog = MainWindow.StartupDialog.End;
                        }
                        else
                        {
                            // The error text is looked up in the resources by the name of the
                            // error code, e.g. a code Err0001 reads the resource Err0001.
                            System.Windows.MessageBox.Show(twitterAPforSV.Properties.Resources.ResourceManager.GetString(eResult.ToString()),
                                twitterAPforSV.Properties.Resources.CaptionError,
                                MessageBoxButton.OK, MessageBoxImage.Error);
                            AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".btnRegister_Click{Save} " + twitterAPforSV.Properties.Resources.ResourceManager.GetString(eResult.ToString()));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception during the merge or save is reported as the generic
                        // Err0001 message; the details go only to the log.
                        System.Windows.MessageBox.Show(twitterAPforSV.Properties.Resources.ResourceManager.GetString((AppConst.ErrCode.Err0001).ToString()),
                                twitterAPforSV.Properties.Resources.CaptionError,
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".btnRegister_Click{Save(Err0001)} " + ex.Message);
                    }
                }
                else
                {
                    // Reached when bGetAccessToken returns false, for example a wrong or expired
                    // PIN.
                    System.Windows.MessageBox.Show(twitterAPforSV.Properties.Resources.Err1303,
                        twitterAPforSV.Properties.Resources.CaptionError,
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                // Unexpected errors outside the save block are only logged; the user sees no
                // message.
                AppLog.OutLog(AppLog.LogLevel.Fatal, this.GetType().FullName + ".btnRegister_Click " + ex.Message);
            }
        }

        /// <summary>
        /// ユーザー情報を取得する
        /// </summary>
        /// <param name="pinCode"></param>
        /// <returns></returns>
        private bool bGetAccessToken(String pinCode)
        {
            bool bResult = false;

            // アクセストークン等を取得する
            try
            {
                // GetUserInfo performs the exchange; its results are then read from the tu
                // properties. A non-numeric UserId makes ulong.Parse throw, which is caught and
                // returns false, although the screen name has already been stored by then.
                tu.GetUserInfo(pinCode);

                mScreenName = tu.ScreenName;
                mUserId = ulong.Parse(tu.UserId);
                mAccessToken = tu.AccessToken;
                mAccessTokenSecret = tu.AccessTokenSecret;

                bResult = true;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Fatal, this.GetType().FullName + ".bGetAccessToken " + ex.Message);
            }
            return bResult;
        }

        /// <summary>
        /// PIN CODE形式チェック
        /// 数字のみを許可
        /// </summary>
        /// <param name="tbx">数字チェック対象項目</param>
        /// <returns></returns>
        private bool bCheckFormatNumeric(TextBox tbx)
        {
            string checkString = tbx.Text;
            // The class accepts ASCII digits and full-width digits, and each character is tested
            // alone, so "12３4" passes while "12a4" fails at index 2.
            Regex re = new Regex(@"[0-9０-９]");

            // An empty string runs no iterations and returns true; the disabled Register button
            // keeps empty input from reaching this.
            for (int cnt = 0; cnt < checkString.Length; cnt++)
            {
                String check = checkString.Substring(cnt, 1);
                if (!re.IsMatch(check))
                {
                    // Clearing the box raises TextChanged, which disables Register until a new PIN
                    // is typed.
                    tbx.Text = String.Empty;
                    System.Windows.MessageBox.Show(twitterAPforSV.Properties.Resources.Err1302, twitterAPforSV.Properties.Resources.CaptionError, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Windowが閉じた時のProc
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // The authorization session is released and the browser is sent back, whichever
                // way the window closed.
                tu = null;
                CommonProc.TopMostBrowser(false);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Fatal, this.GetType().FullName + ".Window_Closed " + ex.Message);
            }
        }

        /// <summary>
        /// OnSourceInitialized
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Runs once the window handle exists, which SetNoIconWindow needs.
            CommonProc.SetNoIconWindow(this);
        }

        /// <summary>
        /// 「アカウントを作成する」ボタンを押されたときのProc
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVisit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The browser leaves topmost mode before the larger sign-up page opens in it.
                CommonProc.TopMostBrowser(false);

                // ブラウザで指定のURLを表示する
                CommonProc.DispBrowser("https://twitter.com/", this, CommonProc.BrowserSize.Big);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Fatal, this.GetType().FullName + ".btnVisit_Click " + ex.Message);
            }
        }

        /// <summary>
        /// 「＜戻る」ボタンを押されたときのProc
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               // ダイアログ2へ戻る
                MainWindow.mStartupDialog = MainWindow.StartupDialog.Second;
                // The Second value set just above tells the startup flow to show the previous
                // dialog after this window closes.
                Close();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Fatal, this.GetType().FullName + ".btnBack_Click " + ex.Message);
            }
        }
    }
}
