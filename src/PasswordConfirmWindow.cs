/*
 * Asks for an account's password, or for the unlock password, and sets DialogResult true only when
 * the typed text, passed through CommonProc.EncryptString with the key used when storing, equals
 * the stored string. The two-argument constructor shows the account's display name. The
 * one-argument constructor sets mIsUnLock and shows the lock message in place of the name. OK
 * stays disabled while the box is empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using twitterAPforSV.Common;

namespace twitterAPforSV
{
    /// <summary>
    /// パスワード確認ウィンドウ クラス
    /// </summary>
    public partial class PasswordConfirmWindow : Window
    {
        // ロック解除フラグ
        private bool mIsUnLock;

        // スクリーンネーム
        private string mScreenName = string.Empty;

        // パスワード
        private string mPassword = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="screenName">スクリーンネーム</param>
        /// <param name="password">パスワード</param>
        public PasswordConfirmWindow(string screenName, string password)
        {
            InitializeComponent();

            // An empty screen name or a null password returns before InitControl, so the name
            // text, length cap and OK disabling are not applied.
            if (!string.IsNullOrEmpty(screenName) && password != null)
            {
                this.mScreenName = CommonProc.ToDispScreenName(screenName);
                this.mPassword = password;
            }
            else
            {
                return;
            }

            InitControl();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="password">パスワード</param>
        public PasswordConfirmWindow(string password)
        {
            InitializeComponent();

            if (password != null)
            {
                // mIsUnLock makes InitControl skip filling tblIDName, which is hidden in this
                // mode.
                this.mIsUnLock = true;
                this.mScreenName = string.Empty;
                this.mPassword = password;
            }
            else
            {
                return;
            }

            // ロック解除用
            this.tblExpWindow.Visibility = Visibility.Hidden;
            this.tblIDName.Visibility = Visibility.Hidden;
            this.tblExpWindowLock.Visibility = Visibility.Visible;

            InitControl();
        }

        /// <summary>
        /// コントロール初期化
        /// </summary>
        private void InitControl()
        {
            if (!this.mIsUnLock)
            {
                this.tblIDName.Text = string.Format(Properties.Resources.Init1200, mScreenName);
            }
            // Same 20-character cap as AccountDetailSettingWindow.
            pwbxInputID.MaxLength = 20;
            pwbxInputID.Focus();
            btnOk.IsEnabled = false;
        }

        /// <summary>
        /// OKボタンクリック時イベント
        /// </summary>
        /// <param name="sender">イベント発生元 Object</param>
        /// <param name="e">RoutedEvent引数</param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // 入力パスワード
            string inputPassword = string.Empty;
            // 暗号化後入力password
            string encryptStr = string.Empty;

            inputPassword = pwbxInputID.Password;
            // The check is done on encrypted text, so it matches only if encrypting the input
            // again yields exactly the stored string.
            encryptStr = CommonProc.EncryptString(inputPassword, "twitterAPforSV");

            // パスワード比較
            if (encryptStr.Equals(this.mPassword))
            {
                DialogResult = true;
            }
            else
            {
                // The dialog stays open on a mismatch and the input is kept, so the user can
                // retry.
                MessageBox.Show(Properties.Resources.Err1201,
                    Properties.Resources.CaptionError, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// 入力パスワード変更時イベント
        /// </summary>
        /// <param name="sender">イベント発生元 Object</param>
        /// <param name="e">RoutedEvent引数</param>
        private void pwbxInputID_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // OK is enabled only for non-empty input. Since InitControl disables it first, an
            // empty password is never submitted.
            if (!string.IsNullOrEmpty(pwbxInputID.Password))
            {
                btnOk.IsEnabled = true;
            }
            else
            {
                btnOk.IsEnabled = false;
            }
        }

        /// <summary>
        /// SourceInitializedイベント処理
        /// </summary>
        /// <param name="e">イベント</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The icon is removed after the base call, once the window's native source exists.
            base.OnSourceInitialized(e);

            // アイコンを非表示
            // ALT＋TAB対応
            CommonProc.SetNoIconWindow(this);
        }

    }
}
