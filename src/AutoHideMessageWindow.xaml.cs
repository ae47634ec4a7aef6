using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

using twitterAPforSV.Common;

namespace twitterAPforSV
{
    /// <summary>
    /// AutoHideMessageWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AutoHideMessageWindow : Window
    {
        /// <summary>
        /// デフォルトの自動終了までの時間
        /// </summary>
        public const int AUTO_CLOSE_TIMER_SEC_DEFAULT = 3;

        /// <summary>
        /// Window自動クローズ用タイマー
        /// </summary>
        private DispatcherTimer mDspTimer = null;

        /// <summary>
        /// 自動終了時間
        /// </summary>
        private int mAutoCloseTimerSec = 0;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="msg">表示文言</param>
        /// <param name="sec">自動終了までの時間</param>
        public AutoHideMessageWindow(string msg, int sec)
        {
            this.InitializeComponent();

            if (CommonProc.ContainsSVVersion("3.21", ""))
            {
                this.FontFamily = new System.Windows.Media.FontFamily("メイリオ");

                // アイコン設定
                Uri uri = new Uri("pack://application:,,,/twitterAPforSV;component/icon/SvFrmUI_SV321.ico", UriKind.RelativeOrAbsolute);
                this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(uri);
            }

            // 画面初期化処理
            InitControl(msg, sec);
        }

        /// <summary>
        /// 画面初期化処理
        /// </summary>
        /// <param name="msg">表示メッセージ内容</param>
        /// <param name="sec">自動終了までの時間</param>
        private void InitControl(string msg, int sec)
        {
            // メッセージ表示
            this.lblMessage.Content = msg;

            // 自動で閉じるまでの時間を決定
            if (0 >= sec)
            {
                // Zero or negative seconds fall back to the default of 3 seconds, so the window
                // always closes on its own.
                this.mAutoCloseTimerSec = AUTO_CLOSE_TIMER_SEC_DEFAULT;
            }
            else
            {
                this.mAutoCloseTimerSec = sec;
            }

            this.wAutoHideMessage.Title = Properties.Resources.ApplicationName;
        }

        /// <summary>
        /// イベント：画面ロード完了時
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">パラメータ</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // タイマー生成
            mDspTimer = new DispatcherTimer(DispatcherPriority.Normal);

            // 間隔を指定
            mDspTimer.Interval = new TimeSpan(0, 0, this.mAutoCloseTimerSec);

            // タイマー処理ハンドラ
            mDspTimer.Tick += new EventHandler(mDspTimer_Trick);

            // タイマー開始
            mDspTimer.Start();
        }

        /// <summary>
        /// イベント：閉じるボタン押下
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">パラメータ</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // 自ウィンドウを閉じる
            this.Close();
        }

        /// <summary>
        /// イベント：自ウィンドウを閉じる場合
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">パラメータ</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // タイマーが進行している場合
            if (mDspTimer.IsEnabled)
            {
                // タイマー停止
                // 手動で閉じた時も停止されないといけない
                mDspTimer.Stop();
            }
        }

        /// <summary>
        /// タイマー経過後イベント
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">パラメータ</param>
        private void mDspTimer_Trick(object sender, EventArgs e)
        {
            // 自ウィンドウを閉じる
            this.Close();
        }
    }
}
