/*
 * Lists every stored account in a grid and lets the user register, delete or edit accounts through
 * child dialogs. LoadSetting pulls the account list and config data from SettingInfo. It rebuilds
 * a DataTable whose rows are in the same order as mAccountDataSetting, so one grid index picks
 * both a row and a list entry. Registering, or a confirmed detail edit, reloads everything.
 * Deleting removes the row and the list entry, saves both the account list and the config under
 * SettingInfoMutex, then notifies TwAccountManager and TwitterAPControl. mConfigDataBefore and
 * mConfigDataAfter hold the config before and after a change for UpdateConfigData.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using twitterAPforSV.Common;

namespace twitterAPforSV
{
    /// <summary>
    /// アカウント設定ウィンドウ クラス
    /// </summary>
    public partial class AccountSettingWindow : Window
    {
        /// <summary>
        /// アカウント設定
        /// </summary>
        private List<SettingInfo.AccountData> mAccountDataSetting;

        /// <summary>
        /// 更新前コンフィグ情報
        /// </summary>
        private SettingInfo.ConfigData mConfigDataBefore;

        /// <summary>
        /// 更新後コンフィグ情報
        /// </summary>
        private SettingInfo.ConfigData mConfigDataAfter;

        /// <summary>
        /// アカウントテーブル
        /// </summary>
        private System.Data.DataTable mAccountTable;

        /// <summary>
        /// パスワード設定状態テキスト
        /// </summary>
        readonly string[] mIsPassword = { "なし", "あり" };

        /// <summary>
        /// 有効通知テキスト
        /// </summary>
        readonly string[] mNoticeEnableList = { "通知する", "通知しない" };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AccountSettingWindow()
        {
            InitializeComponent();

            // LoadSetting fills the grid before InitControl hides it, so the data is in place by
            // the time dgAccount_Loaded makes it visible.
            LoadSetting();

            InitControl();
        }

        /// <summary>
        /// コントロール初期化
        /// </summary>
        private void InitControl()
        {
            // Both buttons stay disabled until dgAccount_SelectionChanged sees a real account row.
            btnDelete.IsEnabled = false;
            btnDetailSetting.IsEnabled = false;

            // The grid stays hidden until dgAccount_Loaded has sized its columns.
            dgAccount.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// アカウントリストLoadイベント
        /// </summary>
        private void dgAccount_Loaded(object sender, RoutedEventArgs e)
        {
            // Sizing is queued at Loaded priority, so it runs after layout has given dgAccount an
            // ActualWidth.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Example: an ActualWidth of 420 gives wWidth 400, so the columns get 200, 100 and
                // 100, a 50/25/25 percent split.
                double wWidth = dgAccount.ActualWidth - 20;
                dgColTwitterID.Width = (DataGridLength)(wWidth * 50 / 100);
                dgColPassword.Width = (DataGridLength)(wWidth * 25 / 100);
                dgColNotice.Width = (DataGridLength)(wWidth * 25 / 100);

                dgAccount.Visibility = Visibility.Visible;
            }),
            System.Windows.Threading.DispatcherPriority.Loaded);

            // Selecting row 0 raises SelectionChanged, which sets the buttons for the first row.
            dgAccount.SelectedIndex = 0;
        }
		
        /// <summary>
        /// アカウントデータを表示テーブルで保持
        /// </summary>
        /// <param name="list">アカウント情報</param>
        /// <returns>アカウント情報</returns>
        private System.Data.DataView CreateAccountTable(List<SettingInfo.AccountData> list)
        {
            // The table is rebuilt on every call and kept in mAccountTable, so the selection and
            // delete handlers can read and remove rows by grid index.
            mAccountTable = new System.Data.DataTable();
            mAccountTable.TableName = "AccountTable";
            mAccountTable.Columns.Add("ScreenName", typeof(string));
            mAccountTable.Columns.Add("Password", typeof(string));
            mAccountTable.Columns.Add("NoticeEnable", typeof(string));
            // ScreenName is the primary key, so two accounts with the same display name make
            // Rows.Add throw a ConstraintException.
            System.Data.DataColumn[] Keys = { mAccountTable.Columns["ScreenName"] };
            mAccountTable.PrimaryKey = Keys;

            System.Data.DataRow row;
            // With no accounts, a single placeholder row holding Init0000 is shown. The other
            // handlers recognize it by comparing column 0 with that resource text.
            if (list.Count == 0)
            {
                row = mAccountTable.NewRow();
                row["ScreenName"] = Properties.Resources.Init0000;
                mAccountTable.Rows.Add(row);
            }
            else
            {
                for (int i = 0; i < list.Count; i++)
                {
                    row = mAccountTable.NewRow();
                    // A null screen name shows as empty text; any other name is shown through
                    // CommonProc.ToDispScreenName.
                    row["ScreenName"] = list[i].screenName != null ? CommonProc.ToDispScreenName(list[i].screenName) : string.Empty;
                    // Only whether a password is stored is shown, never its value: the first text
                    // for null or empty, the second otherwise.
                    row["Password"] = string.IsNullOrEmpty(list[i].password)
                                    ? mIsPassword[0] : mIsPassword[1];
                    row["NoticeEnable"] = list[i].noticeEnable
                                        ? mNoticeEnableList[0] : mNoticeEnableList[1];

                    mAccountTable.Rows.Add(row);
                }
            }

            // The grid binds to a view over mAccountTable, so rows deleted from the table drop out
            // of the grid.
            System.Data.DataView view = new System.Data.DataView(mAccountTable);
            return view;
        }

        /// <summary>
        /// 設定情報読み込み
        /// </summary>
        private void LoadSetting()
        {
            // The order of this list matches the table rows, and later handlers index both with
            // the same grid index.
            SettingInfo.GetInstance().GetAccount(ref mAccountDataSetting);
            SettingInfo.GetInstance().GetConfigData(ref mConfigDataBefore);
            // Both start equal; only the delete handler changes mConfigDataAfter.
            mConfigDataAfter = mConfigDataBefore;

            dgAccount.ItemsSource = this.CreateAccountTable(mAccountDataSetting);
        }

        /// <summary>
		/// 登録ボタンクリック時イベント
        /// </summary>
        /// <param name="sender">イベント発生元 Object</param>
        /// <param name="e">RoutedEvent引数</param>
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountRegistWindow accountRegistWindow = new AccountRegistWindow();
                // Topmost and Owner keep the registration dialog above this window.
                accountRegistWindow.Topmost = true;
                accountRegistWindow.Owner = this;
                bool? result = accountRegistWindow.ShowDialog();
                if (result == true && result != null)
                {
                    // Only a confirmed registration reloads the list and rebuilds the table.
                    LoadSetting();
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error,
                    this.GetType().FullName + ".btnRegister_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// アカウントリスト行選択変更時イベント
        /// </summary>
        /// <param name="sender">イベント発生元 Object</param>
        /// <param name="e">SelectionChangedEventArgs引数</param>
        private void dgAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                int index = dgAccount.SelectedIndex;
                // An index of -1, or the placeholder row, keeps both buttons off.
                if (index != -1 && !mAccountTable.Rows[index][0].Equals(Properties.Resources.Init0000))
                {
                    btnDelete.IsEnabled = true;
                    btnDetailSetting.IsEnabled = true;
                }
                else
                {
                    btnDelete.IsEnabled = false;
                    btnDetailSetting.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged, and the buttons keep their previous state.
                AppLog.OutLog(AppLog.LogLevel.Error,
                    this.GetType().FullName + ".dgAccount_SelectionChanged " + ex.ToString());
            }
        }

        /// <summary>
        /// 削除ボタンクリック時イベント
        /// </summary>
        /// <param name="sender">イベント発生元 Object</param>
        /// <param name="e">RoutedEvent引数</param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult result;

                int deleteIndex = dgAccount.SelectedIndex;
                // Counted before the deletion. A count of 1 means the last row is going, which
                // chooses the other confirmation text and later re-adds the placeholder.
                int rowCount = mAccountTable.Rows.Count;
                // Column 0 holds the display form of the screen name, used here only in the
                // message text.
                string selectedScreenName = mAccountTable.Rows[deleteIndex][0].ToString();
                // アカウント削除 確認ダイアログ
                if (rowCount == 1)
                {
                    result = MessageBox.Show(this, Properties.Resources.Conf1201,
                                         Properties.Resources.CaptionConf, MessageBoxButton.OKCancel, MessageBoxImage.Question);
                }
                else
                {
                    // Conf1200 gets the selected name as its format argument.
                    result = MessageBox.Show(this, string.Format(Properties.Resources.Conf1200, selectedScreenName),
                                         Properties.Resources.CaptionConf, MessageBoxButton.OKCancel, MessageBoxImage.Question);
                }

                if (result == MessageBoxResult.OK)
                {
                    AppConst.ErrCode code = AppConst.ErrCode.NoError;

                    // リストから削除
                    try
                    {
                        // The same index removes both the row and the list entry. This relies on
                        // both being in the order CreateAccountTable built.
                        mAccountTable.Rows[deleteIndex].Delete();
                        mAccountDataSetting.Remove(mAccountDataSetting[deleteIndex]);

                        // アカウント未登録判定
                        if (mAccountDataSetting.Count == 0)
                        {
                            // With no accounts left, the config flag is cleared, and the finally
                            // block then closes the window.
                            mConfigDataAfter.isExistAcount = false;
                        }

                        // 最後の一件を削除したらブランクを追加
                        if (rowCount == 1)
                        {
                            // The placeholder row brings back the empty-list display that
                            // CreateAccountTable uses.
                            System.Data.DataRow row = mAccountTable.NewRow();
                            row["ScreenName"] = Properties.Resources.Init0000;
                            mAccountTable.Rows.Add(row);
                        }

                        // Selection moves to the row above. Example: deleting index 3 selects 2,
                        // while deleting index 0 selects the new first row.
                        if (deleteIndex == 0)
                        {
                            dgAccount.SelectedIndex = 0;
                        }
                        else
                        {
                            dgAccount.SelectedIndex = deleteIndex - 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while changing the table or list is logged, but the save below
                        // still runs.
                        AppLog.OutLog(AppLog.LogLevel.Fatal,
                            this.GetType().FullName + ".btnDelete_Click " + ex.ToString());
                    }

                    // アカウント設定保存
                    try
                    {
                        // The account list and config are both handed to SettingInfo and saved
                        // while the mutex is held.
                        using (SettingInfoMutex mutex = new SettingInfoMutex())
                        {
                            SaveSetting();
                            code = SettingInfo.GetInstance().Save();
                        }

                        // These calls run after the mutex is released, whatever Save returned.
                        Control.TwAccountManager.SyncDeleteAccount();
                        Control.TwitterAPControl.GetInstance().UpdateConfigData(mConfigDataBefore, mConfigDataAfter);
                        // Later deletions then compare against the config just applied.
                        mConfigDataBefore = mConfigDataAfter;

                        if (code != AppConst.ErrCode.NoError)
                        {
                            // 保存失敗
                            MessageBox.Show(Properties.Resources.ResourceManager.GetString(code.ToString()),
                                Properties.Resources.CaptionError, MessageBoxButton.OK, MessageBoxImage.Error);
                            AppLog.OutLog(AppLog.LogLevel.Error,
                                this.GetType().FullName + ".btnDelete_Click{Save " + Properties.Resources.ResourceManager.GetString(code.ToString()));
                        }
                    }
                    catch (Exception ex)
                    {
                        // 保存失敗
                        MessageBox.Show(Properties.Resources.ResourceManager.GetString(AppConst.ErrCode.Err0001.ToString()),
                            Properties.Resources.CaptionError, MessageBoxButton.OK, MessageBoxImage.Error);
                        AppLog.OutLog(AppLog.LogLevel.Error,
                            this.GetType().FullName + ".btnDelete_Click{Save " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure is logged at Fatal level.
                AppLog.OutLog(AppLog.LogLevel.Fatal,
                    this.GetType().FullName + ".btnDelete_Click " + ex.Message);
            }
            finally
            {
                // アカウント一つも登録なしの場合、ウィンドウ閉じる
                if (mConfigDataAfter.isExistAcount == false)
                {
                    // Runs on every exit path, including Cancel. The window closes whenever the
                    // config says no account exists.
                    Close();
                }
            }
        }

		/// <summary>
        /// アカウント詳細設定クリック時イベント
        /// </summary>
        /// <param name="sender">イベント発生元 Object</param>
        /// <param name="e">RoutedEvent引数</param>
        private void btnDetailSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid index is used on mAccountDataSetting directly. The button is enabled
                // only for real account rows.
                int index = dgAccount.SelectedIndex;
                var screenName = mAccountDataSetting[index].screenName;
                // This is the stored password, passed unchanged to both child windows.
                var password = mAccountDataSetting[index].password;
                bool result = false;
                // An empty or null stored password skips the confirmation step.
                if (!string.IsNullOrEmpty(password))
                {
                    // パスワード設定されている場合、パスワード確認画面を表示
                    PasswordConfirmWindow passwordConfirmWindow = new PasswordConfirmWindow(screenName, password);
                    passwordConfirmWindow.Owner = this;
                    // Only an explicit true from the confirmation dialog leads on to the detail
                    // window.
                    bool? confirmResult = passwordConfirmWindow.ShowDialog();
                    if (confirmResult == true
                        && confirmResult != null)
                    {
                        // ShowDialog().Value is true only when the detail window set DialogResult
                        // true after a successful save.
                        result = new AccountDetailSettingWindow(screenName, password)
                        {
                            Owner = this
                        }.ShowDialog().Value;
                    }
                    else
                    {
                        // キャンセルの場合、アカウント設定画面にて処理終了
                        return;
                    }
                }
                else
                {
                    result = new AccountDetailSettingWindow(screenName, password)
                    {
                        Owner = this
                    }.ShowDialog().Value;
                }

                // アカウント詳細設定保存が正常に行われた場合のみ、このウインドウを再読込み
                if (result == true)
                {
                    // Reloading picks up the saved change and rebuilds the table.
                    LoadSetting();
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Fatal,
                    this.GetType().FullName + ".btnDetailSetting_Click " + ex.Message);
            }
        }

        /// <summary>
        /// 設定情報保存
        /// </summary>
        private void SaveSetting()
        {
            // These calls only hand data to SettingInfo. SettingInfo.Save writes it, so callers
            // call Save afterwards inside the same mutex.
            SettingInfo.GetInstance().SetAccount(ref mAccountDataSetting);
            SettingInfo.GetInstance().SetConfigData(ref mConfigDataAfter);
        }

        /// <summary>
        /// Twitterサイト表示ボタンクリック時イベント
        /// </summary>
        /// <param name="sender">イベント発生元 Object</param>
        /// <param name="e">RouteEdEvent引数</param>
        private void btnVisit_Click(object sender, RoutedEventArgs e)
		{
			try
			{
                CommonProc.TopMostBrowser(false);
                CommonProc.DispBrowser("https://twitter.com/", this, CommonProc.BrowserSize.Big);
            }
			catch (Exception ex)
			{
				// A failure to open the site is only logged.
				AppLog.OutLog(AppLog.LogLevel.Fatal,
					this.GetType().FullName + ".btnVisit_Click " + ex.Message);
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
