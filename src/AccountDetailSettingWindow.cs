/*
 * Lets the user edit one stored account's password, recording quality and notification setting in
 * a modal dialog. The constructor fills the two combo boxes first. It then loads the account whose
 * screen name equals the one passed in and shows its decrypted password in both password boxes. On
 * OK the two boxes must match. SaveSetting then re-reads the account list from SettingInfo, writes
 * the encrypted password, quality index and notice flag into the matched entry, and
 * SettingInfo.Save writes it out while a SettingInfoMutex is held. DialogResult becomes true only
 * when that save returns NoError.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using twitterAPforSV.Common;

namespace twitterAPforSV
{
    /// <summary>
    /// アカウント詳細設定ウィンドウ クラス
    /// </summary>
    public partial class AccountDetailSettingWindow : Window
    {
        /// <summary>
        /// アカウント設定
        /// </summary>
        private List<SettingInfo.AccountData> mAccountSetting;

        /// <summary>
        /// 録画画質
        /// </summary>
        private ulong mRecordingQuality;

        /// <summary>
        /// 通知有効
        /// </summary>
        private bool mNoticeEnable;

        /// <summary>
        /// 対象アカウントのインデックス
        /// </summary>
        private int mFindScreenNameIndex;

        /// <summary>
        /// 録画画質テキスト
        /// </summary>
        readonly string[] mRecordingQualityList = { "ダイレクト", "ファイン", "ファインロング", "セミファインロング", "ロング" };

        /// <summary>
        /// 有効通知テキスト
        /// </summary>
        readonly string[] mNoticeEnableList = { "通知する", "通知しない" };

        /// <summary>
        /// スーパーロング画質テキスト
        /// </summary>
        readonly string mRecSuperLong = "スーパーロング";

        /// <summary>
        /// スクリーンネーム
        /// </summary>
        private string mScreenName = string.Empty;

        /// <summary>
        /// パスワード
        /// </summary>
        private string mPassword = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="screenName">スクリーンネーム</param>
        /// <param name="password">パスワード</param>
        public AccountDetailSettingWindow(string screenName, string password)
        {
            InitializeComponent();

            // Null and empty input both become an empty string, so LoadSetting always compares
            // stored names against a non-null value.
            this.mScreenName = string.IsNullOrEmpty(screenName) ? string.Empty : screenName;
            // AccountSettingWindow passes the stored password here. LoadSetting replaces it with
            // the decrypted text when a matching account is found.
            this.mPassword = string.IsNullOrEmpty(password) ? string.Empty : password;

            // InitControl must run before LoadSetting, because LoadSetting selects combo box
            // entries by index and by text, and those entries exist only after InitControl adds
            // them.
            InitControl();

            LoadSetting();
        }

        /// <summary>
        /// コントロール初期化
        /// </summary>
        private void InitControl()
        {
            // Both boxes are capped at 20 characters, the same limit PasswordConfirmWindow puts on
            // its input.
            pwbxInputID.MaxLength = 20;
            pwbxReInputID.MaxLength = 20;

            // An item's position is the stored recording quality value. LoadSetting selects index
            // (int)recordingQuality and SaveSetting stores SelectedIndex back, so this order must
            // follow SettingInfo.RecordingQuality.
            foreach (string quality in mRecordingQualityList)
            {
                cbxRecodingQuality.Items.Add(quality);
            }

            // スーパーロング対応機種の場合のみ追加
            if (App.IsSupportedSLong)
            {
                // The extra option becomes index 5, after the five fixed entries. It can be chosen
                // only when App.IsSupportedSLong is true.
                cbxRecodingQuality.Items.Add(mRecSuperLong);
            }

            // Index 0 means notify. SaveSetting turns SelectedIndex == 0 into noticeEnable true.
            foreach (string notice in mNoticeEnableList)
            {
                cbxNoticeEnable.Items.Add(notice);
            }
        }

        /// <summary>
        /// 設定情報読み込み
        /// </summary>
        private void LoadSetting()
        {
            // 暗号化パスワード
            string encryptStr = string.Empty;
            // 復号後パスワード
            string decryptStr = string.Empty;

            // A fresh list is passed by ref for GetAccount to fill. With no accounts, the method
            // returns and the controls stay empty.
            mAccountSetting = new List<SettingInfo.AccountData>();
            SettingInfo.GetInstance().GetAccount(ref mAccountSetting);
            if (mAccountSetting.Count == 0)
            {
                return;
            }

            // 対象アカウント検索
            bool isFound = false;
            // Linear search using exact, case-sensitive string equality. The first match wins, and
            // its index is kept for SaveSetting.
            for (int i = 0; i < mAccountSetting.Count; i++)
            {
                if (mAccountSetting[i].screenName.Equals(mScreenName))
                {
                    mFindScreenNameIndex = i;
                    isFound = true;
                    break;
                }
            }
            // When no account matches, the controls stay empty and mFindScreenNameIndex keeps its
            // default of 0.
            if (!isFound)
            {
                return;
            }

            encryptStr = mAccountSetting[mFindScreenNameIndex].password;
            // An empty stored password means none is set, so decryption is skipped and both boxes
            // show empty text.
            if (!string.IsNullOrEmpty(encryptStr))
            {
                decryptStr = CommonProc.DecryptString(encryptStr, "twitterAPforSV");
            }
            else
            {
                decryptStr = string.Empty;
            }

            // mPassword now holds plain text. SaveSetting only tests whether it is empty, to
            // decide whether the lock state is kept.
            mPassword = decryptStr;
            mRecordingQuality = (ulong)mAccountSetting[mFindScreenNameIndex].recordingQuality;
            mNoticeEnable = mAccountSetting[mFindScreenNameIndex].noticeEnable;

            pwbxInputID.Password = mPassword;
            pwbxReInputID.Password = mPassword;

            // Example: a stored quality of 2 selects the third entry, "ファインロング".
            cbxRecodingQuality.SelectedIndex = (int)mRecordingQuality;
            // If the assignment leaves no selection, the first entry is used instead.
            if (cbxRecodingQuality.SelectedIndex < 0)
            {
                cbxRecodingQuality.SelectedIndex = 0;
            }

            // The entry is chosen by its text, not its index. True shows the first entry.
            cbxNoticeEnable.Text = mNoticeEnable ? mNoticeEnableList[0] : mNoticeEnableList[1];
        }

        /// <summary>
        /// 設定情報保存
        /// </summary>
        private void SaveSetting()
        {
            // 暗号化後パスワード
            string encryptStr = string.Empty;
            // 入力パスワード
            string inputPassword = string.Empty;
            // ロック状態解除フラグ
            bool isResetLock = true;

            // Re-reads the list so other changes in SettingInfo since the window opened are kept.
            // Only the entry at mFindScreenNameIndex is then replaced.
            SettingInfo.GetInstance().GetAccount(ref mAccountSetting);

            inputPassword = pwbxInputID.Password;
            // Empty input clears the stored password, and isResetLock stays true, so the account
            // ends up unlocked.
            if (!string.IsNullOrEmpty(inputPassword))
            {
                // 変更前もパスワード設定ありの場合、ロック状態を維持
                if (!string.IsNullOrEmpty(mPassword))
                {
                    // The lock is kept only when a password existed before and a new one is typed.
                    isResetLock = false;
                }
                encryptStr = CommonProc.EncryptString(inputPassword, "twitterAPforSV");
            }
            else
            {
                encryptStr = string.Empty;
            }

            // mPassword now holds the encrypted form, or empty, which is the value written to the
            // account.
            mPassword = encryptStr;
            mRecordingQuality = (ulong)cbxRecodingQuality.SelectedIndex;
            // True when the first entry, "通知する", is selected.
            mNoticeEnable = cbxNoticeEnable.SelectedIndex == 0;

            // The entry is read, changed and assigned back at the same index before the whole list
            // goes to SetAccount.
            SettingInfo.AccountData account = mAccountSetting[mFindScreenNameIndex];
            account.password = mPassword;
            account.recordingQuality = (SettingInfo.RecordingQuality)mRecordingQuality;
            account.noticeEnable = mNoticeEnable;
            // The old locked value survives only when isResetLock is false. Example: a password
            // existed and a new one was typed, so locked is unchanged. If the password was
            // cleared, or set for the first time, locked becomes false.
            account.locked = !isResetLock && account.locked;
            mAccountSetting[mFindScreenNameIndex] = account;

            // SetAccount only updates SettingInfo. btnOk_Click calls Save afterwards to write it
            // out.
            SettingInfo.GetInstance().SetAccount(ref mAccountSetting);
        }

        /// <summary>
        /// OKボタンクリック時イベント
        /// </summary>
        /// <param name="sender">イベント発生元 Object</param>
        /// <param name="e">RoutedEvent引数</param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // パスワード一致確認
                if (pwbxInputID.Password.Equals(pwbxReInputID.Password))
                {
                    AppConst.ErrCode code = AppConst.ErrCode.NoError;

                    try
                    {
                        // The mutex covers both SaveSetting and Save, so the list update and the
                        // write happen while it is held.
                        using (SettingInfoMutex mutex = new SettingInfoMutex())
                        {
                            SaveSetting();
                            code = SettingInfo.GetInstance().Save();
                        }

                        if (code == AppConst.ErrCode.NoError)
                        {
                            // Setting DialogResult closes the dialog and makes ShowDialog return
                            // true, which AccountSettingWindow uses to reload its list.
                            DialogResult = true;
                        }
                        else
                        {
                            // 保存失敗
                            MessageBox.Show(Properties.Resources.ResourceManager.GetString(code.ToString()),
                                Properties.Resources.CaptionError, MessageBoxButton.OK, MessageBoxImage.Error);
                            // The resource key is the error code's name, so the message box and
                            // the log share one lookup.
                            AppLog.OutLog(AppLog.LogLevel.Error,
                                this.GetType().FullName + ".btnOk_Click{Save} " + Properties.Resources.ResourceManager.GetString(code.ToString()));
                        }
                    }
                    catch (Exception ex)
                    {
                        // 保存失敗
                        MessageBox.Show(Properties.Resources.ResourceManager.GetString(AppConst.ErrCode.Err0001.ToString()),
                            Properties.Resources.CaptionError, MessageBoxButton.OK, MessageBoxImage.Error);
                        // An exception during the save shows the generic Err0001 message, and the
                        // dialog stays open.
                        AppLog.OutLog(AppLog.LogLevel.Error,
                            this.GetType().FullName + ".btnOk_Click{Save(Err0001)} " + ex.Message);
                    }
                }
                else
                {
                    // パスワード不一致
                    MessageBox.Show(Properties.Resources.Err1401,
                        Properties.Resources.CaptionError, MessageBoxButton.OK, MessageBoxImage.Warning);
                    // On a mismatch both boxes are cleared, so the user must type the password
                    // twice again.
                    pwbxInputID.Password = string.Empty;
                    pwbxReInputID.Password = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // The outer catch only logs; nothing is shown to the user.
                AppLog.OutLog(AppLog.LogLevel.Fatal,
                    this.GetType().FullName + ".btnOk_Click " + ex.Message);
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
