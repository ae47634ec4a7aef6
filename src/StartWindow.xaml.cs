/*
 * Runs the first two pages of a three-step setup wizard in one window class. The constructor lays
 * the window out as either the explanation page or the terms page, and the Next and Back handlers
 * write the page to show next into the static MainWindow.mStartupDialog before closing. Whoever
 * opens the window reads that field after it closes and passes the agreement checkbox state back
 * in, so the checkbox keeps its state between pages. Next is enabled on the terms page only while
 * the agreement box is checked.
 */
using System;
using System.Windows;
using twitterAPforSV.Common;

namespace twitterAPforSV
{
    /// <summary>
    /// StartWindow.xaml の相互作用ロジック
    /// 初回起動時の初期設定(１／３：説明、２／３：利用規約への同意)
    /// </summary>
    public partial class StartWindow : Window
    {
        /// <summary>
        /// 表示中のページ(First または Second)
        /// </summary>
        private MainWindow.StartupDialog mPage;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="startupDialog">表示するページ</param>
        /// <param name="agreeCheck">利用規約への同意チェック状態(ページ間の引き継ぎ)</param>
        public StartWindow(MainWindow.StartupDialog startupDialog, bool agreeCheck)
        {
            InitializeComponent();

            // The font family is replaced only when CommonProc.ContainsSVVersion returns true for
            // these arguments; otherwise the font from the XAML stays.
            if (CommonProc.ContainsSVVersion("3.21", ""))
            {
                this.FontFamily = new System.Windows.Media.FontFamily("メイリオ");
            }

            mPage = startupDialog;
            chkAgree.IsChecked = agreeCheck;

            // Cancel is set in advance, as in AccountRegistWindow, so closing the window by any
            // route other than Next or Back reports the wizard as cancelled.
            MainWindow.mStartupDialog = MainWindow.StartupDialog.Cancel;

            // Any value other than First is laid out as the terms page. On the first page the
            // agreement panel is collapsed, and Back is hidden but still keeps its layout space.
            if (mPage == MainWindow.StartupDialog.First)
            {
                Title = string.Format("{0}の初期設定（１／３）", Properties.Resources.ApplicationName);
                spAgree.Visibility = Visibility.Collapsed;
                btnBack.Visibility = Visibility.Hidden;
            }
            else
            {
                Title = string.Format("{0}の初期設定（２／３）", Properties.Resources.ApplicationName);
                tblExpFirst.Visibility = Visibility.Collapsed;
            }
            // This runs after chkAgree is set so that Next reflects a restored agreement. For
            // example, returning to page two with agreeCheck true leaves Next enabled.
            UpdateNextButton();
        }

        /// <summary>
        /// [次へ＞]は利用規約のページでは同意した場合のみ押下できる
        /// </summary>
        private void UpdateNextButton()
        {
            // IsChecked is a nullable bool, so comparing it with true treats an indeterminate null
            // state as not agreed.
            btnNext.IsEnabled = (mPage == MainWindow.StartupDialog.First) || (chkAgree.IsChecked == true);
        }

        /// <summary>
        /// 同意チェックの変更
        /// </summary>
        private void chkAgree_Changed(object sender, RoutedEventArgs e)
        {
            UpdateNextButton();
        }

        /// <summary>
        /// 「次へ＞」ボタン押下
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On the terms page without agreement neither branch runs, so the preset Cancel
                // stays in place when Close runs.
                if (mPage == MainWindow.StartupDialog.First)
                {
                    MainWindow.mStartupDialog = MainWindow.StartupDialog.Second;
                }
                else if (chkAgree.IsChecked == true)
                {
                    // アカウント登録(３／３)へ
                    MainWindow.mStartupDialog = MainWindow.StartupDialog.Third;
                }
                Close();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Fatal, this.GetType().FullName + ".btnNext_Click " + ex.Message);
            }
        }

        /// <summary>
        /// 「＜戻る」ボタン押下
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Back always leads to the first page, which is the page before the terms page.
                MainWindow.mStartupDialog = MainWindow.StartupDialog.First;
                Close();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Fatal, this.GetType().FullName + ".btnBack_Click " + ex.Message);
            }
        }
    }
}
