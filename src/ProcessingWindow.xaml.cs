using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.Model;
using twitterAPforSV.UIControl;

namespace twitterAPforSV
{
    /// <summary>
    /// ProcessingWindow.xaml の相互作用ロジック
    /// 別スレッドの処理が終わるまで表示する処理中ダイアログ(エラー表示にも使う)
    /// </summary>
    public partial class ProcessingWindow : Window
    {
        /// <summary>
        /// 処理情報(処理側が完了フラグを立てるとダイアログが閉じる)
        /// </summary>
        public class ProcessingInfo
        {
            /// <summary>
            /// 処理種別
            /// </summary>
            public AppConst.ProcessingType mPsType;

            /// <summary>
            /// 完了フラグ
            /// </summary>
            public volatile bool mCompleteFlg;

            /// <summary>
            /// 表示するエラー(処理種別がエラー表示の時)
            /// </summary>
            public AppConst.ErrCode mDispErrCode;
        }

        /// <summary>
        /// 完了確認の間隔(ms)
        /// </summary>
        private const int COMPLETE_CHECK_INTERVAL = 100;

        /// <summary>
        /// 処理情報
        /// </summary>
        private ProcessingInfo mPsInfo;

        /// <summary>
        /// 全件削除するおすすめのリスト
        /// </summary>
        private ListBox mTargetList;

        /// <summary>
        /// おすすめを削除するアカウント
        /// </summary>
        private string mAccountName;

        /// <summary>
        /// 完了確認用タイマー
        /// </summary>
        private DispatcherTimer mCheckTimer;

        /// <summary>
        /// 直前の処理結果のエラーコード
        /// </summary>
        private AppConst.ErrCode mPreviousErrCode = AppConst.ErrCode.NoError;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="psInfo">処理情報</param>
        public ProcessingWindow(ProcessingInfo psInfo)
        {
            InitializeComponent();

            // The font changes only when ContainsSVVersion matches. Otherwise the font set in the
            // XAML is kept.
            if (CommonProc.ContainsSVVersion("3.21", ""))
            {
                this.FontFamily = new System.Windows.Media.FontFamily("メイリオ");
            }

            mPsInfo = psInfo;
            Title = Properties.Resources.ApplicationName;

            // Any type not listed, including the error display type, falls to default and shows
            // the resource string named after mDispErrCode.
            switch (mPsInfo.mPsType)
            {
                case AppConst.ProcessingType.GetCandidateProgram:
                    tblMessage.Text = "番組情報を取得しています。しばらくお待ちください。";
                    btnClose.Content = "キャンセル";
                    break;
                case AppConst.ProcessingType.DeleteTweet:
                    tblMessage.Text = "保存したツイートを削除しています。しばらくお待ちください。";
                    btnClose.Visibility = Visibility.Collapsed;
                    break;
                case AppConst.ProcessingType.DeleteAllRecommend:
                    tblMessage.Text = "おすすめ番組情報を削除しています。しばらくお待ちください。";
                    btnClose.Visibility = Visibility.Collapsed;
                    break;
                default:
                    // The resource key is the enum name, so each ErrCode needs a resource of that
                    // name. GetString returns null for a missing key, and the message is then
                    // blank.
                    tblMessage.Text = Properties.Resources.ResourceManager.GetString(mPsInfo.mDispErrCode.ToString());
                    pbProcessing.Visibility = Visibility.Collapsed;
                    btnClose.Content = "OK";
                    break;
            }
        }

        /// <summary>
        /// コンストラクタ(おすすめの全件削除)
        /// </summary>
        /// <param name="psInfo">処理情報</param>
        /// <param name="targetList">削除するおすすめのリスト</param>
        /// <param name="accountName">アカウント</param>
        public ProcessingWindow(ProcessingInfo psInfo, ListBox targetList, string accountName) : this(psInfo)
        {
            mTargetList = targetList;
            mAccountName = accountName;
        }

        /// <summary>
        /// 直前の処理結果のエラーコード
        /// </summary>
        public AppConst.ErrCode PreviousErrCode
        {
            get { return mPreviousErrCode; }
        }

        /// <summary>
        /// 画面ロード時：処理の開始と完了確認の開始
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // 処理中は×ボタンで閉じさせない
                CommonProc.HiddenWindowCloseButton(this);

                // Only these two types start a worker here. For every other type this window only
                // polls the flag, which someone else must set, or the user closes it with the
                // button.
                switch (mPsInfo.mPsType)
                {
                    case AppConst.ProcessingType.DeleteTweet:
                        // Cleared before the thread starts, so a true left over from an earlier
                        // use of the same ProcessingInfo cannot close the dialog on the first
                        // tick.
                        mPsInfo.mCompleteFlg = false;
                        new Thread(DeleteTweet) { IsBackground = true }.Start();
                        break;
                    case AppConst.ProcessingType.DeleteAllRecommend:
                        mPsInfo.mCompleteFlg = false;
                        // 削除対象はUIスレッドで取り出しておく
                        List<TweetControl> targets = new List<TweetControl>();
                        foreach (object item in mTargetList.Items)
                        {
                            // Every item must be a TweetControl. Any other type throws here, the
                            // catch logs it, and no thread is started.
                            targets.Add((TweetControl)item);
                        }
                        // The items are copied into targets on the UI thread. The worker then
                        // loops over this copy and never over mTargetList.Items, which it shrinks
                        // through the Dispatcher.
                        new Thread(() => DeleteAllRecommend(targets)) { IsBackground = true }.Start();
                        break;
                }

                // The timer starts for every type, so the dialog closes on the first tick after
                // mCompleteFlg becomes true.
                mCheckTimer = new DispatcherTimer(DispatcherPriority.Normal);
                mCheckTimer.Interval = TimeSpan.FromMilliseconds(COMPLETE_CHECK_INTERVAL);
                mCheckTimer.Tick += mCheckTimer_Tick;
                mCheckTimer.Start();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".Window_Loaded " + ex.ToString());
            }
        }

        /// <summary>
        /// 完了確認
        /// </summary>
        private void mCheckTimer_Tick(object sender, EventArgs e)
        {
            if (mPsInfo.mCompleteFlg)
            {
                mCheckTimer.Stop();
                // Setting DialogResult closes the modal window, and ShowDialog returns true to the
                // caller.
                DialogResult = true;
            }
        }

        /// <summary>
        /// 「キャンセル」「OK」ボタン押下
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mCheckTimer.Stop();
                // False reports a cancel or dismissal. The worker thread is not stopped by this
                // and keeps running.
                DialogResult = false;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".btnClose_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// 画面クローズ時
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Null when Window_Loaded threw before the timer was created.
            if (mCheckTimer != null)
            {
                mCheckTimer.Stop();
            }
        }

        /// <summary>
        /// 保存したツイートの削除(録画フォルダのツイートデータを削除する)
        /// </summary>
        private void DeleteTweet()
        {
            try
            {
                List<string> folderList;
                TwitterAPControl.GetInstance().GetRecFolderList(out folderList);

                TwManagerRoot root = TwManagerRoot.GetInstance();
                mPreviousErrCode = root.DeleteDirectorys(folderList);
                if (mPreviousErrCode == AppConst.ErrCode.NoError)
                {
                    // 削除は非同期で行われるので終わるまで待つ
                    while (root.DeleteDirectorysBusy)
                    {
                        Thread.Sleep(COMPLETE_CHECK_INTERVAL);
                    }
                    // Read only after the busy flag drops, so it holds the result of this
                    // deletion.
                    mPreviousErrCode = root.DeleteDirectorysResult.ErrCode;
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported to the caller as Err0001.
                mPreviousErrCode = AppConst.ErrCode.Err0001;
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".DeleteTweet " + ex.ToString());
            }
            // Set after mPreviousErrCode on every path. The volatile write keeps that order, so
            // the dialog never closes before the result is stored.
            mPsInfo.mCompleteFlg = true;
        }

        /// <summary>
        /// おすすめの全件削除(削除できたものからリストから外す)
        /// </summary>
        /// <param name="targets">削除するおすすめ</param>
        private void DeleteAllRecommend(List<TweetControl> targets)
        {
            try
            {
                foreach (TweetControl target in targets)
                {
                    // Stops at the first failure. The failed item and all items after it stay in
                    // the list.
                    mPreviousErrCode = TwManagerRecommend.GetInstance().Destroy(mAccountName, target.TweetId);
                    if (mPreviousErrCode != AppConst.ErrCode.NoError)
                    {
                        break;
                    }
                    // The ListBox belongs to the UI thread, so the removal is marshalled there.
                    // Invoke waits, so the next delete starts only after the row is gone.
                    Dispatcher.Invoke(new Action(() => mTargetList.Items.Remove(target)));
                }
            }
            catch (Exception ex)
            {
                mPreviousErrCode = AppConst.ErrCode.Err0001;
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".DeleteAllRecommend " + ex.ToString());
            }
            mPsInfo.mCompleteFlg = true;
        }
    }
}
