/*
 * A WPF test window that manually exercises the application's dialogs, main-window callbacks, tag
 * and version helpers, settings-file load, save and backup, a thread stress test, and the tweet,
 * timeline, delete and DM routines of a shared static TestAutoTweet. Button handlers run on the UI
 * thread and start the work. Background work reports back through Dispatcher.BeginInvoke so that
 * the lambdas touching controls run on the UI thread. Handlers share state through static fields
 * (mIsActiveDestroy, mIsThreadTestStop, mThreadExitErrCnt, mRecordEndWait) and instance flags such
 * as m_IsLoadSuccess. Backup needs a successful load first in the same window, and closing this
 * window ends the whole process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace twitterAPforSV
{
    /// <summary>
    /// TwitterTest.xaml の相互作用ロジック
    /// </summary>
    public partial class TwitterTest : System.Windows.Window
    {
        /// <summary>
        /// The DM button's own label is its run state. btnAutoDMStart_Click_1 treats a Content that
        /// contains AUTO_DM_START as "start", and anything else as "stop". NotifyAutoDM puts
        /// AUTO_DM_START back when an exit is reported. Changing either text without the other
        /// breaks the toggle.
        /// </summary>
        private const string AUTO_DM_START = "●自動DM開始";
        private const string AUTO_DM_STOP = "■自動DM停止";

        #region フィールド
        /// <summary>ウィンドウサイズ変更テストの切替用カウンタ</summary>
        private static int resizeCounter = 0;

        /// <summary>メインウィンドウ</summary>
        private MainWindow mMainWnd;

        /// <summary>自動ツイート処理</summary>
        private static TestAutoTweet mTestAutoTweet = new TestAutoTweet();

        /// <summary>自動DM実行中かどうか</summary>
        private bool mIsAutoDM;

        /// <summary>ファイル読込が成功したかどうか</summary>
        private volatile bool m_IsLoadSuccess;

        /// <summary>ツイート削除処理が実行中かどうか</summary>
        private static bool mIsActiveDestroy = false;

        /// <summary>スレッドテストの終了を示すフラグ。</summary>
        private static bool mIsThreadTestStop = false;

        /// <summary>スレッドテスト中に何か問題があったときのカウント。</summary>
        private static int mThreadExitErrCnt = 0;

        /// <summary>スレッドテストで終了待ちのスレッド情報のリスト。</summary>
        private static List<RecordEndInfo> mRecordEndWait = new List<RecordEndInfo>();

        /// <summary>スレッドテストの対象スレッドの情報</summary>
        private class RecordEndInfo
        {
            /// <summary>スレッド変数</summary>
            public Thread waitThread;

            /// <summary>スレッドテストのID</summary>
            public int reqId;

            /// <summary>スレッドテストに使用したチューナーID。</summary>
            public uint tunerID;

            /// <summary>コンストラクタ</summary>
            public RecordEndInfo()
            {
            }
        }

        /// <summary>プログレスバーメッセージの状態を保持するクラス</summary>
        private ProcessingWindow.ProcessingInfo mPsInfo = new ProcessingWindow.ProcessingInfo();

        #endregion


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TwitterTest(MainWindow mainWnd)
        {
            // This must run before anything below, because the named controls (btnAutoTweetStart,
            // chkAutoInterval and so on) are created here; touching them earlier would throw a
            // NullReferenceException.
            this.InitializeComponent();

            // 何かと使うので親ウィンドウを参照する
            this.mMainWnd = mainWnd;

            // ToolTip文の作成と設定
            string toolTipStr = "自動ツイートを開始します。\r\n" +
                                "フォーマットは、下記の通り\r\n" +
                                "「■Auto Tweet■\r\n投稿時間[HH:mm:ss]」";
            // The tooltip gives the post format the auto tweet uses: a header line, then the post
            // time in HH:mm:ss.
            this.btnAutoTweetStart.ToolTip = toolTipStr;

            // When this box is checked, btnAutoTweetStart_Click_1 passes isShort = true to
            // AutoTweetStart. The tooltip says this shortens the interval from two minutes to one
            // second, and that many posts hit the statuses/update rate limit sooner.
            string toolTip2 = "チェック無し：２分間隔で自動ツイートの投稿を行います。\r\n" +
                              "チェック有り：投稿間隔を２分から１秒に変更します。\r\n" +
                              "※多くのツイートを投稿する場合、statuses/updateのRate Limitsの上限に達しやすくなります。";
            this.chkAutoInterval.ToolTip = toolTip2;

            // UIの初期化
            UpdateAutoTweetInfo("Idle");

            // ボタン制御
            ChangeStateAutoTweet(false);
            // Delete stays disabled until a user-timeline fetch has put at least one entry into
            // lbUserTL. NotifyUserTimeLine turns it on at that point.
            this.btnAutoTweetDel.IsEnabled = false;
        }

        #region ドッグフーディング
        /// <summary>
        /// アカウント登録時の設定情報を編集するウィンドウの確認用テスト
        /// </summary>
        private void button1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // ShowDialog blocks this window until the dialog closes, and its result is ignored.
            AccountSettingWindow dialog = new AccountSettingWindow();
            dialog.ShowDialog();
        }

        /// <summary>
        /// アカウント登録ウィンドウの確認用テスト
        /// </summary>
        private void button2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AccountRegistWindow dialog = new AccountRegistWindow();
            dialog.ShowDialog();
        }

        /// <summary>
        /// ツイートのカスタマイズを行う画面の確認用テスト
        /// </summary>
        private void button4_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The dialog is built from a fixed test screen name and password, not from a
            // registered account.
            AccountDetailSettingWindow dialog = new AccountDetailSettingWindow("スクリーン名0", "password");
            dialog.ShowDialog();
        }


        /// <summary>
        /// ツイート投稿画面の確認用テスト
        /// </summary>
        private void button5_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The post window gets the main window reference and is opened with Show below, not
            // ShowDialog. It stays modeless, so this test window remains usable while it is open.
            TweetPostWindow dialog = new TweetPostWindow(this.mMainWnd);

            SettingInfo.RecordTagInfo tagInfo = new SettingInfo.RecordTagInfo();
            tagInfo.broadcastingStation = "日本テレビ";
            tagInfo.hashTag = "#ntv";
            tagInfo.hashTag2.presentTag = "#日本テレビ";
            List<SettingInfo.TagHistory> themeTags = new List<SettingInfo.TagHistory>();
            SettingInfo.TagHistory themeTag = new SettingInfo.TagHistory();
            themeTag.useFlag = true;
            themeTag.themeTag = "#140文字を超えるハッシュタグを考えるのって結構難しいとおもうんですよね";
            themeTags.Add(themeTag);
            themeTag.themeTag = "#140文字を超えるハッシュタグは合計でもいいとおもうけど途中で切れたら意味ないよね";
            themeTags.Add(themeTag);
            themeTag.themeTag = "#合計140文字を超える時の試験をしたいからたくさんハッシュタグは必要なんですけども";
            themeTags.Add(themeTag);
            themeTag.themeTag = "#ハッシュタグリストのテスト用ハッシュタグ";
            themeTags.Add(themeTag);

            // The status is set before Show, so the window already has the Playing state when it
            // appears.
            dialog.SetSvStatus(AppConst.SVStatus.Playing);

            dialog.Show();
        }

        /// <summary>
        /// タイムラインの確認用テスト
        /// </summary>
        private void button6_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            TweetDispWindow dialog = new TweetDispWindow(this.mMainWnd);
            dialog.Show();
        }

        /// <summary>
        /// 全部のダイアログを出してみるテスト
        /// </summary>
        private void button7_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Every dialog is constructed up front and then shown in turn. Each ShowDialog blocks
            // until that dialog closes. dialog3 and dialog4 use Show, which returns at once, so
            // those two stay open beside dialog5 and dialog6.
            AccountSettingWindow dialog = new AccountSettingWindow();
            AccountRegistWindow dialog1 = new AccountRegistWindow();
            AccountDetailSettingWindow dialog2 = new AccountDetailSettingWindow("スクリーン名0", "password");
            TweetPostWindow dialog3 = new TweetPostWindow(this.mMainWnd);
            TweetDispWindow dialog4 = new TweetDispWindow(this.mMainWnd);
            SettingWindow dialog5 = new SettingWindow(this.mMainWnd);
            ProgramListWidow dialog6 = new ProgramListWidow(TestData.mReserveProgramList);

            dialog.ShowDialog();
            dialog1.ShowDialog();
            dialog2.ShowDialog();
            dialog3.Show();
            dialog4.Show();
            dialog5.ShowDialog();
            dialog6.ShowDialog();
            
        }


        /// <summary>
        /// メインの設定の確認用テスト
        /// </summary>
        private void button9_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SettingWindow dialog = new SettingWindow(this.mMainWnd);
            dialog.ShowDialog();
        }


        /// <summary>
        /// 予約番組一覧画面の確認用テスト
        /// </summary>
        private void button10_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // ShowDialog returns bool?. Comparing with true treats both false and null as a
            // cancel, so the index is reported only when the dialog ends with a positive result.
            ProgramListWidow dialog = new ProgramListWidow(TestData.mReserveProgramList);
            bool? result = dialog.ShowDialog();
            // キャンセル時以外に、選択された番組があれば情報処理する
            if (result == true)
            {
                MessageBox.Show("選択された番組のインデックス番号：" + dialog.mSelectedIndex);
            }
        }
       

        /// <summary>
        /// アカウント詳細情報のパスワード確認画面の確認テスト
        /// </summary>
        private void button11_Click(object sender, RoutedEventArgs e)
        {
            PasswordConfirmWindow dialog = new PasswordConfirmWindow(TestData.mScreenName, TestData.mPassword);
            bool result = (bool)dialog.ShowDialog();

            // The DialogResult is shown with the error caption and the warning icon whatever its
            // value; the dialog exists only to display the outcome.
            System.Windows.MessageBox.Show("DialogResult = " + result, Properties.Resources.CaptionError,
                                                MessageBoxButton.OK, MessageBoxImage.Warning);
        }


        /// <summary>
        /// ツイートの送信中に表示するプログレスバーの表示テスト
        /// </summary>
        private void button8_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // mPsInfo is a field reused by every click. Its type is set to DeleteTweet before the
            // window is built, so the window receives that state.
            mPsInfo.mPsType = AppConst.ProcessingType.DeleteTweet;

            ProcessingWindow process = new ProcessingWindow(mPsInfo);
            process.ShowDialog(); // ダイアログ表示 
        }

        /// <summary>
        /// [テストウィンドウ].Closeと関連付けている。
        /// [テストウィンドウ]の×ボタンが押されたときにメインウィンドウを非表示にして、アプリケーションを終了させるための措置
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing this window takes the whole tool down. The main window's UI is hidden and
            // the window is closed, then the application shuts down with code 0.
            // Environment.Exit(0) then ends the process at once, including any foreground threads
            // still running, such as those from the thread test.
            this.mMainWnd.ShowUICallback(false);
            this.mMainWnd.Close();

            Application.Current.Shutdown(0);
            System.Environment.Exit(0); // ツール終了
        }
        #endregion

        #region メッセージ系ダイアログ

        /// <summary>
        /// メッセージをIDで指定し、該当メッセージをエラーダイアログウィンドウで表示する
        /// </summary>
        private void btnErrMsg_Click(object sender, RoutedEventArgs e)
        {
            // The text box holds a resource name. An empty box does nothing. For a name that is
            // not in the resources, ResourceManager.GetString returns null, so the dialog shows no
            // message text.
            string errMsgId = tbxMsgID.Text;
            if (errMsgId.Length > 0)
            {
                System.Resources.ResourceManager rm = Properties.Resources.ResourceManager;
                string text = rm.GetString(errMsgId);

                MessageBox.Show(text, "エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// 確認メッセージをIDで指定し、該当メッセージを確認ダイアログウィンドウで表示する
        /// </summary>
        private void btnConfMsg_Click(object sender, RoutedEventArgs e)
        {
            // Same lookup as btnErrMsg_Click, but shown with the information caption and icon.
            string infoMsgId = tbxMsgID.Text;
            if (infoMsgId.Length > 0)
            {
                System.Resources.ResourceManager rm = Properties.Resources.ResourceManager;
                string text = rm.GetString(infoMsgId);

                MessageBox.Show(text, "情報", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        
        #endregion

        #region UI制御テスト

        /// <summary>
        /// APIテスト画面の表示
        /// </summary>
        private void button3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The API test form is shown modeless, and nothing here holds a reference to it.
            ApiTest.TestView.frmMain form = new ApiTest.TestView.frmMain();
            form.Show();
        }

        /// <summary>
        /// 選択された項目に応じてメインウィンドウのUIを制御するテスト
        /// </summary>
        private void btnTestRun_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The as cast gives null when nothing is selected, or when the selected entry is not a
            // ComboBoxItem; in those cases the run does nothing.
            ComboBoxItem item = this.cmbControlToUI.SelectedItem as ComboBoxItem;
            if (item == null)
            {
                return;
            }

            // The branches match the displayed Content text exactly. Renaming an item in the XAML
            // silently makes its branch unreachable, and an unmatched item does nothing.
            if ((string)item.Content == "UI開始")
            {
                this.mMainWnd.ShowUICallback(true);
            }
            else if ((string)item.Content == "UI終了")
            {
                this.mMainWnd.ShowUICallback(false);
            }
            else if ((string)item.Content == "ウィンドウ最小化")
            {
                this.mMainWnd.SetSvWindowInfoCallback(System.Windows.Forms.FormWindowState.Minimized, new Point(0, 0), new Point(1, 1));
            }
            else if ((string)item.Content == "ウィンドウ最大化")
            {
                this.mMainWnd.SetSvWindowInfoCallback(System.Windows.Forms.FormWindowState.Maximized, new Point(0, 0), new Point(1, 1));
            }
            else if ((string)item.Content == "ウィンドウサイズ変更")
            {
                // 初回と２回目以降でサイズを変える
                if (resizeCounter == 0)
                {
                    // resizeCounter is static and is incremented only in this branch. Only the
                    // first click in the process passes (1000, 600); every later click passes
                    // (1000, 550), even from a new TwitterTest instance, because the counter stays
                    // at 1.
                    this.mMainWnd.SetSvWindowInfoCallback(System.Windows.Forms.FormWindowState.Normal, new Point(0, 0), new Point(1000, 600));
                    resizeCounter++;
                }
                else
                {
                    this.mMainWnd.SetSvWindowInfoCallback(System.Windows.Forms.FormWindowState.Normal, new Point(0, 0), new Point(1000, 550));
                }
            }
            else if ((string)item.Content == "ChannelTweet表示")
            {
                // This fills lbChannel in this window with test channel data. The main window is
                // not affected.
                ShowChannelTweet();
            }
            else if ((string)item.Content == "TimeLine表示")
            {
                ShowTimeLine();
            }
        }

        /// <summary>
        /// リモコン操作のエミュレート
        /// </summary>
        private void btnRemoconEmu_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// ウィンドウ読込時の処理
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// テストデータでChannelTweetを表示する
        /// </summary>
        private void ShowChannelTweet()
        {
            // The freshly built ChannelData is replaced by TestData.GetChannelData() two lines
            // down. The loop then adds two ChannelTweetControl items, each tied to the same
            // dispWnd and given the same data, so the list shows the channel twice.
            AppData.ChannelData channelData = new AppData.ChannelData();
            this.lbChannel.Items.Clear();
            TweetDispWindow dispWnd = new TweetDispWindow(this.mMainWnd);
            channelData = TestData.GetChannelData();

            for (int i = 0; i < 2; i++)
            {
                UIControl.ChannelTweetControl control = new UIControl.ChannelTweetControl(dispWnd);
                // The control is added to the list before SetData is called on it.
                this.lbChannel.Items.Add(control);
                control.SetData(channelData);
            }
        }

        /// <summary>
        /// テストデータでタイムラインを表示する
        /// </summary>
        private void ShowTimeLine()
        {
            // The list is cleared first, so timeline and channel views replace each other instead
            // of piling up.
            AppData.ChannelData channelData = new AppData.ChannelData();
            this.lbChannel.Items.Clear();
            new TweetDispWindow(this.mMainWnd);
            channelData = TestData.GetChannelData();

            foreach (AppData.TweetData tweet in channelData.tweetData)
            {
                UIControl.TweetControl control = new UIControl.TweetControl(UIControl.TweetControl.TweetControlType.Tweet, false, null);
                // Inserting at index 0 reverses the order. For tweetData [A, B, C], the list ends
                // up as C, B, A, with the last tweet on top.
                this.lbChannel.Items.Insert(0, control);
                control.SetData(tweet);
            }
        }

        #endregion

        #region TestSuite

        /// <summary>
        /// 【関数名】btnStart_Click_1
        /// 【概要】１、２、３ページのダイアログを表示する関数
        /// </summary>
        private void btnStart_Click_1(object sender, RoutedEventArgs e)
        {
            // This drives the first-run wizard as a state machine over the static
            // MainWindow.mStartupDialog. Each page's dialog writes the next state into that field
            // before it closes. The loop ends when the state reaches End, or when bStageFlag is
            // cleared after a cancel. Setting First here restarts the wizard from page one on
            // every click.
            MainWindow.mStartupDialog = MainWindow.StartupDialog.First;

            StartWindow setList;
            bool bStageFlag = true;
            // bChk carries the agree checkbox from one page to the next. For example, page one
            // checked makes page two open with true.
            bool bChk = false; // ページ間の同意情報チェック用。

            // 初回起動時の初期設定を全て行うまでループ
            while (MainWindow.mStartupDialog != MainWindow.StartupDialog.End)
            {
                // Pages one and two share one case. The page shown is picked by the current
                // mStartupDialog value passed to StartWindow.
                switch (MainWindow.mStartupDialog)
                {
                    case MainWindow.StartupDialog.First:  // 初回起動時の初期設定(１ページ目)
                    case MainWindow.StartupDialog.Second: // 初回起動時の初期設定(２ページ目)
                        {
                            setList = new StartWindow(MainWindow.mStartupDialog, bChk);
                            setList.Owner = this;
                            setList.Focusable = true;
                            setList.ShowActivated = true;
                            // ShowDialog blocks until the page closes. The page has changed
                            // mStartupDialog by then, and the check below reads that new value.
                            setList.ShowDialog();

                            // "Cancel"されたなら、初期設定を中断する。
                            if (MainWindow.mStartupDialog == MainWindow.StartupDialog.Cancel)
                            {
                                // Clearing the flag makes the check after the switch break out of
                                // the loop. The agree state is then not read.
                                bStageFlag = false;
                            }
                            else
                            {
                                // 同意するチェックボックス情報を次ページへ引き渡し。
                                bChk = setList.chkAgree.IsChecked.Value;
                            }

                            break;
                        }

                    case MainWindow.StartupDialog.Third:  // 初回起動時の初期設定(３ページ目 = アカウント情報の設定)
                        {
                            // The account page gets the current state. It closes with End to
                            // finish, or with Second to go back, which lets the loop show page two
                            // again.
                            AccountRegistWindow setAccount = new AccountRegistWindow(MainWindow.mStartupDialog);
                            setAccount.Owner = this;
                            setAccount.Topmost = true;
                            setAccount.ShowDialog();
                            
                            // 完了でも２ページ目への戻りでもないなら、初期設定を中断する。
                            if (MainWindow.mStartupDialog != MainWindow.StartupDialog.End &&
                                    MainWindow.mStartupDialog != MainWindow.StartupDialog.Second)
                            {
                                bStageFlag = false;
                            }

                            break;
                        }

                    default:
                        break;
                }

                // This is the only exit besides the state reaching End.
                if (!bStageFlag)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// ハッシュ処理の動作確認用。
        /// </summary>
        private void btnCheckHash_Click(object sender, RoutedEventArgs e)
        {
            string input = this.tbxInputTag.Text;
            string output;
            bool isHash = this.cbHash.IsChecked.Value;

            // Shows CheckTagAndTrimInvalidString's converted text, or "(Empty)" when that text is
            // null or empty, together with its integer return code. The checkbox decides whether
            // the input is handled as a hash tag.
            int result = Common.CommonProc.CheckTagAndTrimInvalidString(isHash, input, out output);

            string resultTxt = string.Empty;
            resultTxt = string.Format("【変換結果】\r\n{0}\r\n【戻り値】\r\n{1}", 
                                         string.IsNullOrEmpty(output)?"(Empty)":output, result);

            this.tblOutHash.Text = resultTxt;
        }

        /// <summary>
        /// タグ処理の動作確認用。
        /// </summary>
        private void btnCheckTags_Click(object sender, RoutedEventArgs e)
        {
            string input = this.tbxInputTag.Text;
            string output;
            bool isHash = this.cbHash.IsChecked.Value;

            List<string> tags;
            // ToValidTags returns the converted string and gives the parsed tags through the out
            // list. Only the tag count is shown.
            output = Common.CommonProc.ToValidTags(isHash, input, out tags);

            string resultTxt = string.Empty;
            resultTxt = string.Format("【変換結果】\r\n{0}\r\n【タグ数】\r\n{1}",
                                         string.IsNullOrEmpty(output) ? "(Empty)" : output, tags.Count());

            this.tblOutHash.Text = resultTxt;
        }

        /// <summary>
        /// チェックボックス設定時、比較対象のMainVersionの入力欄を表示する。
        /// </summary>
        private void chkMainChg_Checked_1(object sender, RoutedEventArgs e)
        {
            // The else branch hides the input whenever the handler runs while the box is
            // unchecked. Hidden, unlike Collapsed, keeps the space the box takes in the layout.
            if (this.chkMainChg.IsChecked == true)
            {
                this.tbxMainVersion.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.tbxMainVersion.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// 指定のVersionとMainVersionの比較テスト用
        /// </summary>
        private void btnCheckVersion_Click_1(object sender, RoutedEventArgs e)
        {
            bool isMain = (this.chkMainChg.IsChecked == true) ? true : false;
            bool isOk = false;
            // When checked, the version typed in the box is the comparison base. Otherwise the
            // application's own version from GetSVVersion is used.
            string mainVersion = (isMain) ? this.tbxMainVersion.Text : Common.CommonProc.GetSVVersion();

            isOk = Common.CommonProc.ContainsSVVersion(this.tbxChkVersion.Text, mainVersion);

            this.tbxVersionOut.Text = string.Format("比較対象のVersion：{0}\r\nMainVersion：{1}\r\n結果：{2}",
                                                        this.tbxChkVersion.Text, mainVersion, isOk.ToString());
        }

        /// <summary>
        /// 非同期処理テスト用
        /// </summary>
        private void btnThreadTest_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button text doubles as the run state. "●開始" means idle, and the first click
                // resets the shared counters and starts ThreadTestMain. A later click only sets
                // mIsThreadTestStop. ThreadTestMain's finally block restores the label when the
                // run actually ends.
                if (this.btnThreadTest.Content.ToString().Equals("●開始"))
                {
                    // 初期化
                    mIsThreadTestStop = false;
                    mThreadExitErrCnt = 0;

                    // スレッド処理のテストは非同期で行いたいので別スレッドを立てる
                    Thread th = new Thread(this.ThreadTestMain);
                    // ThreadTestMain takes an object, so this is a parameterized thread start, and
                    // Start() with no argument passes null. The thread is a foreground thread.
                    th.Start();

                    // 以下、ラベル設定
                    this.tblThreadTest.Text = "";
                    this.btnThreadTest.Content = "×停止";
                }
                else
                {
                    // Stop is only a request. ThreadTestMain reads the flag after each round's
                    // 1.5-second sleep, so up to one more round's threads may still start.
                    mIsThreadTestStop = true;
                }
            }
            catch (System.Exception exp)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出\r\n{0}", exp.ToString()));
            }
        }

        /// <summary>
        /// スレッドテストのメイン処理
        /// </summary>
        private void ThreadTestMain(object obj)
        {
            try
            {
                // Each round starts 4 sub threads 10 ms apart, then sleeps 1500 ms. A full run is
                // 500 × 4 = 2000 threads over roughly 500 × 1540 ms, about 13 minutes. Each sub
                // thread lives 550 to 700 ms.
                int totatlCnt = 500;        // 500回の高負荷のスレッドテスト
                int totalId = 0;

                // スレッドで誘発するエラーの情報をクリアする
                mRecordEndWait.Clear();

                for (int lpCnt = 0; lpCnt < totatlCnt; lpCnt++)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        RecordEndInfo endInfo = new RecordEndInfo();
                        endInfo.reqId = totalId;
                        endInfo.tunerID = (uint)i;
                        // The name is the lookup key for ContainsRecordEndWaitThread. The trailing
                        // totalId keeps it unique within a run, even when DateTime.Now gives the
                        // same text for several threads.
                        endInfo.waitThread = new Thread(this.ThreadTestSub);
                        endInfo.waitThread.Name = DateTime.Now.ToString() + "_" + totalId.ToString();

                        object paramObj = endInfo;
                        // The thread starts before its entry is added to mRecordEndWait. The sub
                        // thread sleeps at least 550 ms before it looks itself up, which is far
                        // longer than the step between Start and Add here.
                        endInfo.waitThread.Start(paramObj);

                        mRecordEndWait.Add(endInfo);
                        Thread.Sleep(10);
                        totalId++;
                    }

                    // The lambda reads lpCnt and totalId when the dispatcher runs it, not when it
                    // is queued. totalId is already 4 past the round's last ID here; after round
                    // one it shows 4.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.tblThreadTest.Text = string.Format("{0}回目／ID={1} 開始",
                                                                        lpCnt + 1, totalId);
                        }));

                    // This pause is the only spot where a stop request is noticed.
                    Thread.Sleep(1500);
                    if (mIsThreadTestStop)
                    {
                        break;
                    }
                }
            }
            catch (System.Exception)
            {
                // 処理無し
            }
            finally
            {
                // The finally block queues this whether the loop finished, was stopped, or threw.
                // The error count shown is the value when the lambda runs, and sub threads still
                // sleeping may add to it afterwards.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.btnThreadTest.Content = "●開始";
                    this.tblThreadTest.Text += string.Format("\r\n◇終了(失敗回数:{0})", mThreadExitErrCnt);
                }));
            }
        }

        /// <summary>
        /// スレッドテスト時の負荷用のスレッド
        /// </summary>
        private void ThreadTestSub(Object obj)
        {
            RecordEndInfo endInfo = new RecordEndInfo();
            try
            {
                endInfo = obj as RecordEndInfo;

                // チューナーIDに応じた時間スリープ
                int wait = 500 + (Math.Abs((int)endInfo.tunerID - 4) * 50);
                // The sleep shrinks as the tuner ID grows: 500 + |id − 4| × 50 gives 700 ms for
                // tuner 0, 650 for 1, 600 for 2 and 550 for 3.
                Thread.Sleep(wait);
            }
            catch (System.Exception)
            {
                // 処理無し
            }
            finally
            {
                // The lookup also removes the entry. Because this thread is still running its own
                // finally block, its IsAlive is true, so success means its entry was found. Not
                // finding it counts as a failure in mThreadExitErrCnt and is logged with the
                // current list size.
                if (ContainsRecordEndWaitThread(endInfo.waitThread.Name, true))
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.tblThreadTest.Text += "\r\n" +
                                                    string.Format("exit id:{0}, tunerID:{1}, filePath:{2}",
                                                                    endInfo.reqId,
                                                                    endInfo.tunerID,
                                                                    endInfo.waitThread.Name);
                    }));
                }
                else
                {
                    mThreadExitErrCnt++;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.tblThreadTest.Text += "\r\n" +
                                                    string.Format("【！】Failed id:{0}, tunerID:{1}, filePath:{2}, [残リスト:{3}]",
                                                                    endInfo.reqId,
                                                                    endInfo.tunerID,
                                                                    endInfo.waitThread.Name,
                                                                    mRecordEndWait.Count);
                    }));
                }
            }
        }

        /// <summary>
        /// スレッドを終了させた際に、正常に通知されたかどうか調べるメソッド。（スレッド名で判断している）
        /// 通知されなかった場合、ハングしていると当たりが付けられる。
        /// </summary>
        private bool ContainsRecordEndWaitThread(string filePath, bool isDel = false)
        {
            // Monitor.Enter/Exit in try/finally has the same effect as a lock statement, so the
            // search and the removal run under the list's lock. Enter is called before try so Exit
            // is never reached without ownership.
            Monitor.Enter(mRecordEndWait);
            try
            {
                for (int i = 0; i < mRecordEndWait.Count; i++)
                {
                    RecordEndInfo info = mRecordEndWait[i];
                    // Only the first entry whose thread name equals the given name is considered.
                    if (info.waitThread.Name.Equals(filePath))
                    {
                        if (isDel)
                        {
                            // Removal happens before the liveness check, so a matching entry is
                            // dropped even when the result turns out false. The loop ends right
                            // after this, so the removal does not disturb iteration.
                            mRecordEndWait.Remove(info);
                        }

                        // A match whose thread has already ended breaks out and returns false, the
                        // same result as no match.
                        if (info.waitThread.IsAlive == false) break;

                        return true;
                    }
                }
            }
            finally
            {
                Monitor.Exit(mRecordEndWait);
            }
            return false;
        }

        /// <summary>
        /// OSバージョン取得。
        /// </summary>
        private void btnShowWinVersion_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the major and minor parts of Environment.OSVersion.Version are shown.
                Version ver = Environment.OSVersion.Version;

                string text = string.Format("Major Version:{0}, Minor Version:{1}", 
                                                ver.Major, ver.Minor);
                this.tblWinVersion.Text = text;
            }
            catch (System.Exception exp)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出(btnShowWinVersion_Click_1)\r\n{0}", exp.ToString()));
            }
        }

        #endregion

        #region ファイル処理

        /// <summary>
        /// 【関数名】btnFileLoad_Click
        /// 【概要】Setting.binの読込テストメソッド
        /// </summary>
        private void btnFileLoad_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared before the attempt, so an error code or an exception leaves it
            // false and blocks btnFileBackUp_Click until a later load succeeds.
            string loadResult = string.Empty;
            try
            {
                // 事前にファイル読込が成功したかどうか判定するフラグを「失敗」でセットしておく
                m_IsLoadSuccess = false;

                // 下の処理で、Mutex制御に関わる例外をキャッチした場合は、Mutex未取得なのでskip
                using (SettingInfoMutex settingInfoMutex = new SettingInfoMutex())
                {
                    // Settingファイル読込
                    AppConst.ErrCode err = SettingInfo.GetInstance().Load();

                    // 失敗
                    if (err != AppConst.ErrCode.NoError)
                    {
                        // The error enum's name is used as a resource key to get the message text.
                        loadResult = Properties.Resources.ResourceManager.GetString(err.ToString());
                    }
                        // 成功
                    else
                    {
                        loadResult = "ファイル読込 : 正常終了";

                        // ファイル読込が成功したことをマーク（バックアップを使わないことで、バックアップファイルへの上書き防止）
                        m_IsLoadSuccess = true;
                    }
                }
            } // try 結構大きな例外
            catch (Exception ex)
            {
                // Exceptions from creating the mutex or from Load both land here. The finally
                // block then writes whichever result text was set.
                System.Windows.MessageBox.Show(string.Format("例外検出(btnFileLoad_Click)\r\n{0}", ex.ToString()));
                loadResult = "例外発生\r\n" + ex.ToString();
            }
            finally
            {
                this.tbxFileCheckResult.Text = loadResult;
            }
        }

        /// <summary>
        /// 【関数名】btnFileSave_Click
        /// 【概要】Setting.binの書込みテストメソッド
        /// </summary>
        private void btnFileSave_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as btnFileLoad_Click, but with Save. m_IsLoadSuccess is not changed
            // here.
            string saveResult = string.Empty;
            try
            {
                // 下の処理で、Mutex制御に関わる例外をキャッチした場合は、Mutex未取得なのでskip
                using (SettingInfoMutex settingInfoMutex = new SettingInfoMutex())
                {
                    // Settingファイル書込
                    AppConst.ErrCode err = SettingInfo.GetInstance().Save();

                    // 失敗
                    if (err != AppConst.ErrCode.NoError)
                    {
                        saveResult = Properties.Resources.ResourceManager.GetString(err.ToString());
                    }
                    // 成功
                    else
                    {
                        saveResult = "ファイル書込 : 正常終了";
                    }
                }
            } // try 結構大きな例外
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出(btnFileSave_Click)\r\n{0}", ex.ToString()));
                saveResult = "例外発生\r\n" + ex.ToString();
            }
            finally
            {
                this.tbxFileCheckResult.Text = saveResult;

            }
        }

        /// <summary>
        /// 【関数名】btnFileBackUp_Click
        /// 【概要】Setting.binのバックアップテストメソッド
        /// </summary>
        private void btnFileBackUp_Click(object sender, RoutedEventArgs e)
        {
            // Backup runs only after a successful load in this window instance. On the refused
            // path backUpResult stays empty, so the finally block clears the result box while the
            // warning dialog explains why.
            string backUpResult = string.Empty;
            try
            {
                // ファイル読込チェックボタンで読込に成功している時のみバックアップを作成
                if (m_IsLoadSuccess)
                {
                    // Settingファイルのバックアップ作成。読込失敗時はバックアップ作成を行わない。
                    AppConst.ErrCode err = SettingInfo.GetInstance().BackUp();

                    // 失敗
                    if (err != AppConst.ErrCode.NoError)
                    {
                        backUpResult = Properties.Resources.ResourceManager.GetString(err.ToString());
                    }
                    // 成功
                    else
                    {
                        backUpResult = "バックアップ : 正常終了";
                    }
                }
                else
                {
                    // ファイル読込が成功した痕跡がなければ、バックアップ処理はしない（ダイアログ出すので下の処理でやらない）
                    System.Windows.MessageBox.Show("ファイルが正常に読み込まれた実績が確認できないため、バックアップできません。", "実行不可",
                                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            } // try 結構大きな例外
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出(btnFileBackUp_Click)\r\n{0}", ex.ToString()));
                backUpResult = "例外発生\r\n" + ex.ToString();
            }
            finally
            {
                this.tbxFileCheckResult.Text = backUpResult;
            }
        }

        /// <summary>
        /// 【関数名】btnFileStampCheck_Click
        /// 【概要】更新確認テストメソッド
        /// </summary>
        private void btnFileStampCheck_Click(object sender, RoutedEventArgs e)
        {
            // The try block is empty, so this handler only clears the result box.
            string stampCheckResult = string.Empty;
            try
            {
            }
            finally
            {
                this.tbxFileCheckResult.Text = stampCheckResult;
            }
        }
        #endregion

        /// <summary>
        /// 自動ツイート開始
        /// </summary>
        private void btnAutoTweetStart_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checkbox picks the short interval (see the chkAutoInterval tooltip).
                bool isShort = (this.chkAutoInterval.IsChecked == true) ? true : false;
                // The buttons switch to the running state only when AutoTweetStart reports true.
                // ExitAutoTweetCallBack switches them back when the run ends.
                if (mTestAutoTweet.AutoTweetStart(ExitAutoTweetCallBack, isShort))
                {
                    ChangeStateAutoTweet(true);
                }
            }
            catch (System.Exception exp)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出\r\n{0}", exp.ToString()));
            }
        }

        /// <summary>自動ツイート中断</summary>
        private void btnAutoTweetStop_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stop is only requested here; the buttons are not changed. They return to idle
                // only once the callback reports isExit.
                mTestAutoTweet.AutoTweetStop();
            }
            catch (System.Exception exp)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出\r\n{0}", exp.ToString()));
            }
        }

        /// <summary>
        /// 投稿主タイムライン取得（削除用に情報を表示）
        /// </summary>
        private void btnUserTimeLine_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both buttons are disabled and the list is cleared before the fetch.
                // NotifyUserTimeLine re-enables the fetch button on exit or on error, and enables
                // delete only when entries arrived.
                this.btnUserTimeLine.IsEnabled = false;
                this.btnAutoTweetDel.IsEnabled = false;
                this.lbUserTL.Items.Clear();

                mTestAutoTweet.GetUserTimeLine(NotifyUserTimeLine);
            }
            catch (System.Exception exp)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出\r\n{0}", exp.ToString()));
            }
        }
        
        /// <summary>
        /// ツイート削除処理
        /// </summary>
        private void btnAutoTweetDel_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // 未実行時
                if (mIsActiveDestroy == false)
                {
                    // mIsActiveDestroy is static and set after the request is made. The next click
                    // takes the stop branch until NotifyTweetDestroy reports an exit and clears
                    // it.
                    string delStr = this.tbxAutoDelStr.Text;
                    mTestAutoTweet.DestoryUserTL(NotifyTweetDestroy, delStr);
                    mIsActiveDestroy = true;
                    this.btnAutoTweetDel.Content = "ツイート削除中断";
                }
                else // 動作中のとき
                {
                    // Stopping leaves the flag and the label unchanged; both are reset by the exit
                    // notification.
                    mTestAutoTweet.StopDestoryTweet();
                }
            }
            catch (System.Exception exp)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出\r\n{0}", exp.ToString()));
            }
        }

        /// <summary>
        /// 【自動ツイート】ログインアカウントと状態の表示を更新する。
        /// </summary>
        private void UpdateAutoTweetInfo(string info)
        {
            try
            {
                // A null or empty screen name is shown as "未登録"; otherwise the name is shown with
                // a leading "@".
                string screenName = mTestAutoTweet.GetLoginScreenName();
                string Account = (string.IsNullOrEmpty(screenName)) ? "未登録" : "@" + screenName;

                this.tblAutoTweetInfo.Text = string.Format("[ログインアカウント：{0}]\r\n{1}", Account, info);
            }
            catch (System.Exception exp)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出\r\n{0}", exp.ToString()));
            }
        }

        /// <summary>
        /// 【自動ツイート】開始状態、停止状態でボタン制御を切り替える。
        /// </summary>
        private void ChangeStateAutoTweet(bool auto)
        {
            try
            {
                // 自動ツイートボタンの処理（ボタンの開始／停止処理）
                this.btnAutoTweetStart.IsEnabled = !auto;
                // Exactly one of the two buttons is enabled at any time: Start while idle, Stop
                // while running.
                this.btnAutoTweetStop.IsEnabled = auto;
            }
            catch (System.Exception exp)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出\r\n{0}", exp.ToString()));
            }
        }

        /// <summary>
        /// 【自動ツイート】自動ツイートの情報通知用メソッド。
        /// </summary>
        private void ExitAutoTweetCallBack(bool isExit, string sMsg)
        {
            try
            {
                // The callback may come from another thread, so the work is queued to the
                // dispatcher. On exit the buttons are reset and the message is appended. Otherwise
                // UpdateAutoTweetInfo rewrites the whole text, which drops anything appended
                // earlier.
                this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            // 自動ツイートが終了した場合
                                            if (isExit)
                                            {
                                                // コントロールの有効／無効
                                                ChangeStateAutoTweet(false);

                                                // 自動ツイート情報表示
                                                this.tblAutoTweetInfo.Text += "\r\n自動ツイート終了\r\n" + sMsg;
                                            }
                                            // 自動ツイートが正常に行われている場合、進行状況を示す表示を更新
                                            else
                                            {
                                                // Progress messages replace the status line below
                                                // the account line instead of adding to it.
                                                UpdateAutoTweetInfo(sMsg);
                                            }
                                        }));
            }
            catch (System.Exception exp)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出\r\n{0}", exp.ToString()));
            }
        }

        /// <summary>
        /// 【自動ツイート】投稿者のタイムライン情報を表示。
        /// </summary>
        private void NotifyUserTimeLine(bool isExit, string text, bool isErr = false)
        {
            try
            {
                // There are three outcomes. On error the fetch button is re-enabled and the
                // message shown, while delete stays disabled. On exit the fetch button is
                // re-enabled and the summary shown. Otherwise each call adds one timeline entry to
                // lbUserTL.
                this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            if (isErr)
                                            {
                                                this.btnUserTimeLine.IsEnabled = true;
                                                System.Windows.MessageBox.Show(string.Format("Error!\r\n{0}", text));
                                            }
                                            else
                                            {
                                                if (isExit)
                                                {
                                                    this.btnUserTimeLine.IsEnabled = true;
                                                    System.Windows.MessageBox.Show(text);

                                                    // Delete becomes available only when at least one
                                                    // entry was listed. An empty timeline leaves it
                                                    // disabled.
                                                    if (this.lbUserTL.Items.Count > 0)
                                                    {
                                                        this.btnAutoTweetDel.IsEnabled = true;
                                                    }
                                                }
                                                else
                                                {
                                                    this.lbUserTL.Items.Add(text);
                                                }
                                            }
                                        }));
            }
            catch (System.Exception exp)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出\r\n{0}", exp.ToString()));
            }
        }

        /// <summary>
        /// 【自動ツイート】自動ツイートのツイート削除処理通知用メソッド
        /// </summary>
        private void NotifyTweetDestroy(bool isExit, string delInfo, string clearStr, int cntNoClear, bool isErr = false)
        {
            try
            {
                // On exit the summary is shown, the running flag is cleared and the label is
                // reset. A progress call removes the deleted tweet's entry from the list.
                this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            if (isExit)
                                            {
                                                System.Windows.MessageBox.Show(delInfo);

                                                // A zero count of tweets not deleted disables the
                                                // delete button; any remaining count leaves it
                                                // enabled for another pass.
                                                if(cntNoClear == 0)
                                                {
                                                    this.btnAutoTweetDel.IsEnabled = false;
                                                }

                                                mIsActiveDestroy = false;
                                                this.btnAutoTweetDel.Content = "×ツイート削除";
                                            }
                                            else
                                            {
                                                // 同一のId_strをリストより消す
                                                if (this.lbUserTL.Items.Count > 0)
                                                {
                                                    for (int i = 0; i < this.lbUserTL.Items.Count; i++)
                                                    {
                                                        // Matching is by substring. Only the first entry
                                                        // whose text contains clearStr is removed, and break
                                                        // stops the loop before the shifted indexes matter.
                                                        // An empty clearStr matches every entry, so the top
                                                        // entry would be removed.
                                                        if (this.lbUserTL.Items[i].ToString().Contains(clearStr))
                                                        {
                                                            this.lbUserTL.Items.Remove(this.lbUserTL.Items[i]);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }));
            }
            catch (System.Exception exp)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出\r\n{0}", exp.ToString()));
            }
        }

        /// <summary>
        /// 自動DM開始
        /// </summary>
        private void btnAutoDMStart_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The content text is the toggle. The first click starts the DM run with the
                // format text and changes the label to AUTO_DM_STOP. Later clicks only ask for a
                // stop, and NotifyAutoDM restores the label on exit.
                if (this.btnAutoDMStart.Content.ToString().Contains(AUTO_DM_START))
                {
                    mIsAutoDM = true;
                    // The format text is read once, when the run starts.
                    mTestAutoTweet.AutoDMStart(NotifyAutoDM, this.tbxAutoDMFormat.Text);
                    this.btnAutoDMStart.Content = AUTO_DM_STOP;
                }
                else // 動作中のとき
                {
                    mTestAutoTweet.AutoDMStop();
                }
            }
            catch (System.Exception exp)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出\r\n{0}", exp.ToString()));
            }
        }

        private void btnGetDM_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                string outStr = string.Empty;

                // GetMyDMList writes its result text through the ref argument. The boolean picks
                // the information or error icon.
                bool isOk = mTestAutoTweet.GetMyDMList(ref outStr);

                System.Windows.MessageBox.Show(outStr, "DM取得結果", 
                                                MessageBoxButton.OK, (isOk) ? MessageBoxImage.Information : MessageBoxImage.Error);
            }
            catch (System.Exception exp)
            {
                System.Windows.MessageBox.Show(string.Format("例外検出\r\n{0}", exp.ToString()));
            }
        }
        /// <summary>
        /// 【自動DM】自動DMの情報通知用メソッド。
        /// </summary>
        private void NotifyAutoDM(bool isExit, bool isErr, string sMsg)
        {
            try
            {
                // Errors and exits each show a dialog, and progress only updates the status text.
                // The label resets only on exit, so an error without exit leaves the button in its
                // stop state. Exceptions from queuing are swallowed here, unlike in the other
                // callbacks.
                this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            if (isErr)
                                            {
                                                System.Windows.MessageBox.Show(sMsg, "自動DM投稿", MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                            }
                                            else if (isExit)
                                            {
                                                System.Windows.MessageBox.Show(sMsg, "自動DM投稿", MessageBoxButton.OK, MessageBoxImage.Information);
                                            }
                                            else
                                            {
                                                this.tblAutoDMState.Text = sMsg;
                                            }
                                            // This runs after the dialog above closes, so an error
                                            // reported together with an exit also resets the
                                            // button.
                                            if(isExit)
                                            {
                                                mIsAutoDM = false;
                                                this.btnAutoDMStart.Content = AUTO_DM_START;
                                            }
                                        }));
            }
            catch (System.Exception)
            {
            }
        }
    }
}
