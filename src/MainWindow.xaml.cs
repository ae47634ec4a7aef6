/*
 * Keeps a tweet display window and a tweet post window laid out beside the SV window from a hidden
 * WPF window, following the SV state that arrives through TwitterAPControl callbacks and through
 * window messages caught in WndHookProc. Window_Loaded registers those callbacks, hooks the
 * message loop and starts two polling threads. ErrorDispThread shows the error chosen by DispError
 * through the shared mDispErrCode and mPsInfoErrDisp, and DiskFreeSpaceChkThread closes the tweet
 * UI when the system drive runs low. ShowUICallback(true) creates the two windows, and the next
 * Maximized report to SetSvWindowInfoCallback places them from mSvRect and may mark the first-run
 * dialog as due; ShowUICallback(false) and MinimizeWindow tear them down or hide them. The
 * mIsEndProcessed flag, set once on WM_CLOSE or WM_ENDSESSION, makes several entry points return
 * early, and Window_Closed stops both threads while still pumping the UI queue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using Microsoft.Win32;

using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.Model;

namespace twitterAPforSV
{
    /// <summary>
    /// twitterAPforSV MainWindow Class
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 定数

        /// <summary>
        /// Standard Win32 message ids. WndHookProc runs the shutdown path for the first of either
        /// one and lets that message continue to normal processing.
        /// </summary>
        private const int WM_ENDSESSION = 0x0016;
        private const int WM_CLOSE = 0x0010;
        /// <summary>
        /// Standard Win32 ids for WM_COPYDATA and the start of the WM_APP range. WndHookProc hands
        /// both of them, together with some of the custom ids below, to
        /// TwitterAPControl.ParseWindowsMessage.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;
        private const int WM_APP = 0x8000;
        /// <summary>
        /// Custom message ids. Each one is matched by a case in WndHookProc, which decides whether
        /// the message is logged, handled here or forwarded.
        /// </summary>
        private const int WM_HIDEN_CONTROLLER_NOTIFY = 0x8064;
        private const int WM_MSG_ACTIVE_NOTIFY = 0xA815;
        private const int WM_MSG_SV_NOTIFY1 = 0xA818;
        private const int WM_MSG_SV_NOTIFY2 = 0xA819;
        private const int WM_MSG_SV_NOTIFY3 = 0xA821;
        private const int WM_MSG_SV_REQUEST = 0xA9B0;
        /// <summary>
        /// Virtual-key code of the Escape key. It is compared with the lParam of
        /// WM_HIDEN_CONTROLLER_NOTIFY so that Escape closes the display window's sub-menu.
        /// </summary>
        private const int VK_ESCAPE = 0x1B;
        /// <summary>
        /// SetWindowPos flag that moves and sizes a window without activating it, so placing the
        /// two windows in SetWindowPosAndSize does not take focus.
        /// </summary>
        private const uint SWP_NOACTIVATE = 0x0010;
        #endregion
        #region イメージリソース

        /// <summary>
        /// Bitmaps for two layouts, one set suffixed 1366 and one suffixed 1920. MakeImage fills
        /// every field in this region, from either the _SV321 resources or the plain ones, and all
        /// of them are exposed as public fields.
        /// </summary>
        public System.Windows.Media.ImageBrush postwindowbackgrand1366;
        public System.Windows.Media.ImageBrush postwindowbackgrand1920;
        public System.Windows.Media.ImageBrush dispwindowbackgrand1366;
        public System.Windows.Media.ImageBrush dispwindowbackgrand1920;
        public System.Windows.Media.ImageBrush dwcurrenttabbg1366;
        public System.Windows.Media.ImageBrush dwcurrenttabbg1920;
        public System.Windows.Controls.Image dwtabitembg1366;
        public System.Windows.Controls.Image dwtabitembg1920;
        public System.Windows.Controls.Image dwleftallow;
        public System.Windows.Controls.Image dwrightallow;
        public System.Windows.Controls.Image dwtabdisable1366;
        public System.Windows.Controls.Image dwtabdisable1920;
        /// <summary>
        /// Four-slot arrays. Going by the resources MakeImage loads into each slot, index 0 is
        /// timeline, 1 is all channel, 2 is search and 3 is recommend, and the normal and rollover
        /// arrays use the same order.
        /// </summary>
        public System.Windows.Controls.Image[] dwtabnomal1366;
        public System.Windows.Controls.Image[] dwtabnomal1920;
        public System.Windows.Controls.Image[] dwtabrollover1366;
        public System.Windows.Controls.Image[] dwtabrollover1920;
        public System.Windows.Controls.Image dwTagDispOn;
        public System.Windows.Controls.Image dwTagDispOff;
        //20171213 Mod ↓ 20180204累積Rev
        public System.Windows.Controls.Image dwHistoryLeftAllow;
        public System.Windows.Controls.Image dwHistoryRightAllow;
        public System.Windows.Controls.Image dwHistoryTrashCan;
        public System.Windows.Controls.Image dwHistoryTrashCanSelect;
        public System.Windows.Controls.Image dwHistoryRecOn;
        public System.Windows.Controls.Image dwHistoryRecOff;
        //20171213 Mod ↑
        public System.Windows.Controls.Image dwLockOn;
        public System.Windows.Controls.Image dwLockOff;
        public System.Windows.Controls.Image allChannelGraphGuide;
        #endregion

        #region メンバー変数

        /// <summary>
        /// Static current step of the first-run dialog flow. ShowStartDialog loops on it and reads
        /// it again after each modal dialog closes, SetSvWindowInfoCallback sets it to First when
        /// no account exists, and because it is static it can be reached without a MainWindow
        /// reference.
        /// </summary>
        public static StartupDialog mStartupDialog;

        /// <summary>
        /// ウィンドウメッセージ送受信用ハンドラ
        /// </summary>
        private HwndSource mSource;
        /// <summary>
        /// ツイート投稿ウィンドウ
        /// </summary>
        private TweetPostWindow mTweetPostWin;
        /// <summary>
        /// ツイート表示ウィンドウ
        /// </summary>
        private TweetDispWindow mTweetDispWin;
        /// <summary>
        /// first or second起動のSTARTWindow
        /// </summary>
        public StartWindow mStartWindow;
        /// <summary>
        /// 登録アカウントWindow
        /// </summary>
        public AccountRegistWindow mAccountRegistwindow;
        /// <summary>
        /// 登録を試みているおすすめ情報
        /// </summary>
        private ReserveRecommendEntity mTryReserveRecommendInfo;
        /// <summary>
        /// UI表示処理中フラグ
        /// </summary>
        private bool mUIShowProcessing;
        /// <summary>
        /// 終了処理済フラグ
        /// </summary>
        private bool mIsEndProcessed;
        /// <summary>
        /// SVのウィンドウ状態
        /// </summary>
        private System.Windows.Forms.FormWindowState mSvWndState;
        /// <summary>
        /// 設定情報
        /// </summary>
        private SettingInfo.ConfigData mConfigDataSetting;
        /// <summary>
        /// ウィンドウを最前面に表示し直す必要があるか
        /// </summary>
        private bool mNeedDispTopLevel = true;
        /// <summary>
        /// SVの表示モード
        /// </summary>
        public AppConst.SVWindowMode mSvWindowMode = AppConst.SVWindowMode.TwoFeet;
        /// <summary>
        /// 番組リスト取得の処理状態
        /// </summary>
        public ProcessingWindow.ProcessingInfo mPsInfoGetProgramList = new ProcessingWindow.ProcessingInfo();
        /// <summary>
        /// おすすめツイートの番組検索結果
        /// </summary>
        public List<AppData.CandidateReserveProgram> mCandidateProgramList = new List<AppData.CandidateReserveProgram>();
        /// <summary>
        /// 登録したおすすめ情報
        /// </summary>
        public List<ReserveRecommendEntity> mReservedRecommendInfoList = new List<ReserveRecommendEntity>();
        /// <summary>
        /// シーン検索の実行状態
        /// </summary>
        public AppData.SceneSearchState mSceneSearchState = new AppData.SceneSearchState();
        #endregion

        /// <summary>
        /// ログインアカウント
        /// </summary>
        private string mLoginAccount = string.Empty;
        /// <summary>
        /// 初回ログイン実行済フラグ
        /// </summary>
        private bool mIsFirstLoginState = true;
        /// <summary>
        /// 設定画面でアカウント付替え前のアカウント情報（おすすめに付替え前のアカウントを渡す必要があるため）
        /// </summary>
        private string mLoginAccountBeforeSettingId = string.Empty;
        /// <summary>
        /// SVウィンドウ描画領域
        /// </summary>
        private Rect mSvRect = new Rect(0, 0, 1036, 613);

        /// <summary>
        /// Builds the XAML content, tags the error-display info, queries the DPI ratio for both
        /// axes and then loads every image through MakeImage. Any failure is logged and swallowed,
        /// so construction finishes even if some image fields are left null.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            try
            {
                // mPsInfoErrDisp is the info object that ErrorDispThread passes to
                // ProcessingWindow. Its type is fixed once here, and DispError later writes its
                // code and completion flag.
                mPsInfoErrDisp.mPsType = AppConst.ProcessingType.DispError;
                CommonProc.GetDpiRatio(AppConst.DpiDirection.DpiX);
                CommonProc.GetDpiRatio(AppConst.DpiDirection.DpiY);

                // MakeImage runs after the DPI queries above, and it converts every bitmap with
                // CommonProc.ConvertToCurrentDpi.
                MakeImage();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + "MainWindow() " + ex.ToString());
            }
        }

        #region 初回起動関連メソッド
        /// <summary>
        /// 初回起動ダイアログ表示
        /// </summary>
        /// <returns></returns>
        public bool ShowStartDialog()
        {
            // Runs the first-run dialogs on the UI thread and returns false when the flow was
            // cancelled or could not be shown. If the settings already hold an account, the step
            // is set to End and the method returns true. If the settings file did not load, no
            // dialog is shown. Otherwise each pass shows the dialog for the current step, and the
            // loop stops when the step reaches End or rc turns false.
            bool rc = true;
            bool agreeCheck = false;    // 本アプリの利用規約への同意チェック状態 2011/11/08

            //ユーザ登録されている場合は、以降の処理は無し
            SettingInfo.GetInstance().GetConfigData(ref mConfigDataSetting);
            // isExistAcount comes from the config read just above, so an account registered in an
            // earlier session skips every dialog and returns true.
            if (mConfigDataSetting.isExistAcount)
            {
                mStartupDialog = StartupDialog.End;
                return rc;
            }

            //設定ファイルが読み込めていなければ、初回起動ダイアログを表示せず、初期値で動作
            if (SettingInfo.GetInstance().LastLoadStatus != SettingInfo.LoadStatus.Success)
            {
                // Returns false before the dispatcher call, with the step left at Cancel, and no
                // dialog is created.
                AppLog.OutLog(AppLog.LogLevel.Warning, GetType().FullName + ".ShowStartDialog 設定ファイルの読み込みエラーにより、初期ダイアログ表示不可");
                mStartupDialog = StartupDialog.Cancel;
                return false;
            }

            // Invoke is synchronous, so rc and agreeCheck, which the delegate captures, already
            // hold the dialog results when the method returns at the end.
            Dispatcher.Invoke(new Action(delegate()
            {
                try
                {
                    // A modal dialog may change the static mStartupDialog, and the loop reads it
                    // again after the dialog closes, so the value left behind picks the next step.
                    // Example: First shows StartWindow. If the step then reads Third, the next
                    // pass shows AccountRegistWindow. If the step reads Second after that,
                    // StartWindow is shown again.
                    while (mStartupDialog != StartupDialog.End)
                    {
                        switch (mStartupDialog)
                        {
                            case StartupDialog.First:
                            case StartupDialog.Second:
                                // agreeCheck carries the terms checkbox state from one StartWindow
                                // to the next, so going back to the First or Second step keeps
                                // what the user ticked.
                                mStartWindow = new StartWindow(mStartupDialog, agreeCheck);
                                // The display window becomes the owner only when it exists; a
                                // dialog shown before ShowUICallback(true) has no owner.
                                if (mTweetDispWin != null)
                                {
                                    mStartWindow.Owner = mTweetDispWin;
                                }
                                mStartWindow.Focusable = true;
                                mStartWindow.ShowActivated = true;
                                mStartWindow.ShowDialog();

                                // Cancel from StartWindow ends the flow with false. Any other
                                // value keeps the checkbox state and lets the loop read the new
                                // step.
                                if (mStartupDialog == StartupDialog.Cancel)
                                {
                                    rc = false;
                                }
                                else
                                {
                                    // IsChecked is read only after a close that is not a cancel,
                                    // so the next StartWindow is created with the box state the
                                    // user left.
                                    agreeCheck = (bool)mStartWindow.chkAgree.IsChecked;
                                }
                                break;
                            case StartupDialog.Third:
                                // AccountRegistWindow is set Topmost so the registration step
                                // stays in front of other windows while it is modal.
                                mAccountRegistwindow = new AccountRegistWindow(mStartupDialog);
                                mAccountRegistwindow.Topmost = true;
                                if (mTweetDispWin != null)
                                {
                                    mAccountRegistwindow.Owner = mTweetDispWin;
                                }
                                mAccountRegistwindow.ShowDialog();

                                // After registration, End refreshes the post window's account
                                // state and Second goes back to StartWindow on the next pass. Any
                                // other step, Cancel for example, ends the flow with false.
                                if (mStartupDialog == StartupDialog.End)
                                {
                                    //アクティブ状態を設定する
                                    mTweetPostWin.Update();
                                }
                                else if (mStartupDialog == StartupDialog.Second)
                                {
                                    //一つ前に戻る場合

                                }
                                else
                                {
                                    rc = false;
                                }
                                break;
                            default:
                                break;
                        }

                        // A false rc stops the loop even when the step is not End. The step keeps
                        // whatever value the dialog set.
                        if (rc == false)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while the dialogs are shown is logged, and it turns the flow
                    // into Cancel with a false result.
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ShowStartDialog Invoke " + ex.ToString());
                    mStartupDialog = StartupDialog.Cancel;
                    rc = false;
                }
            }));

            return rc;
        }
        #endregion

        #region イメージリソースの取得

        /// <summary>
        /// ワイプデザイン用イメージリソースの作成
        /// </summary>
        private void MakeImage()
        {
            // Creates every brush and image used by the display and post windows. The
            // CommonProc.ContainsSVVersion check chooses either the _SV321-suffixed resources or
            // the unsuffixed ones. Both branches assign the same fields in the same order, so code
            // that reads them never needs to know which set was loaded.
            IntPtr ptr;

            //ワイプデザインの場合
            if (CommonProc.ContainsSVVersion("3.21", ""))
            {
                //ツイート投稿画面 背景
                postwindowbackgrand1366 = new System.Windows.Media.ImageBrush();
                // Stretch.Fill scales the background to the whole target area and ignores the
                // bitmap's aspect ratio.
                postwindowbackgrand1366.Stretch = System.Windows.Media.Stretch.Fill;
                // ConvertToCurrentDpi yields an HBITMAP handle, which the next line wraps into a
                // WPF BitmapSource. ptr is reused for each bitmap in turn.
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_post_bg_SV321);
                // IntPtr.Zero means no palette and Int32Rect.Empty means the whole bitmap, so the
                // full image is converted with default options.
                postwindowbackgrand1366.ImageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                postwindowbackgrand1920 = new System.Windows.Media.ImageBrush();
                postwindowbackgrand1920.Stretch = System.Windows.Media.Stretch.Fill;
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_post_bg_SV321);
                postwindowbackgrand1920.ImageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 背景
                dispwindowbackgrand1366 = new System.Windows.Media.ImageBrush();
                dispwindowbackgrand1366.Stretch = System.Windows.Media.Stretch.Fill;
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_disp_bg_SV321);
                dispwindowbackgrand1366.ImageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dispwindowbackgrand1920 = new System.Windows.Media.ImageBrush();
                dispwindowbackgrand1920.Stretch = System.Windows.Media.Stretch.Fill;
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_disp_bg_SV321);
                dispwindowbackgrand1920.ImageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 TAB CURRENT 背景
                dwcurrenttabbg1366 = new System.Windows.Media.ImageBrush();
                dwcurrenttabbg1366.Stretch = System.Windows.Media.Stretch.Fill;
                // The current-tab brush is also centred horizontally inside its target.
                dwcurrenttabbg1366.AlignmentX = System.Windows.Media.AlignmentX.Center;
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_disp_tab_current_bg_SV321);
                dwcurrenttabbg1366.ImageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwcurrenttabbg1920 = new System.Windows.Media.ImageBrush();
                dwcurrenttabbg1920.Stretch = System.Windows.Media.Stretch.Fill;
                dwcurrenttabbg1920.AlignmentX = System.Windows.Media.AlignmentX.Center;
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_disp_tab_current_bg_SV321);
                dwcurrenttabbg1920.ImageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 TAB CONTROLLER 背景
                dwtabitembg1366 = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_disp_tab_ctrl_bg_SV321);
                dwtabitembg1366.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabitembg1920 = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_disp_tab_ctrl_bg_SV321);
                dwtabitembg1920.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 タブコントローラー矢印
                dwleftallow = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.tweet_disp_left_allow_SV321);
                dwleftallow.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwrightallow = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.tweet_disp_right_allow_SV321);
                dwrightallow.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 タブコントローラー 無効
                dwtabdisable1366 = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tab_disable_all_channel_SV321);
                dwtabdisable1366.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabdisable1920 = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tab_disable_all_channel_SV321);
                dwtabdisable1920.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 タブコントローラー アイテム
                //ツイート表示画面 タブコントローラー アイテムON(通常)
                dwtabnomal1366 = new System.Windows.Controls.Image[4];
                dwtabnomal1920 = new System.Windows.Controls.Image[4];
                // Slots 0 to 3 get the timeline, all channel, search and recommend images, and the
                // 1366 and 1920 arrays are filled side by side.
                dwtabnomal1366[0] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_disp_tab_timeline_SV321);
                dwtabnomal1366[0].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabnomal1920[0] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_disp_tab_timeline_SV321);
                dwtabnomal1920[0].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabnomal1366[1] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_disp_tab_all_channel_SV321);
                dwtabnomal1366[1].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabnomal1920[1] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_disp_tab_all_channel_SV321);
                dwtabnomal1920[1].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabnomal1366[2] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_disp_tab_search_SV321);
                dwtabnomal1366[2].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabnomal1920[2] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_disp_tab_search_SV321);
                dwtabnomal1920[2].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabnomal1366[3] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_disp_tab_recommend_SV321);
                dwtabnomal1366[3].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabnomal1920[3] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_disp_tab_recommend_SV321);
                dwtabnomal1920[3].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 タブコントローラー アイテムON(ロールオーバー)
                dwtabrollover1366 = new System.Windows.Controls.Image[4];
                // The rollover images use the same slot order as the normal tab images above, so
                // one index selects both states of a tab.
                dwtabrollover1920 = new System.Windows.Controls.Image[4];
                dwtabrollover1366[0] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tab_over_timeline_SV321);
                dwtabrollover1366[0].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabrollover1920[0] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tab_over_timeline_SV321);
                dwtabrollover1920[0].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabrollover1366[1] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tab_over_all_channel_SV321);
                dwtabrollover1366[1].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabrollover1920[1] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tab_over_all_channel_SV321);
                dwtabrollover1920[1].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabrollover1366[2] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tab_over_search_SV321);
                dwtabrollover1366[2].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabrollover1920[2] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tab_over_search_SV321);
                dwtabrollover1920[2].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabrollover1366[3] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tab_over_recommend_SV321);
                dwtabrollover1366[3].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabrollover1920[3] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tab_over_recommend_SV321);
                dwtabrollover1920[3].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 タイトル Dispボタン
                dwTagDispOn = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.tweet_disp_on_SV321);
                dwTagDispOn.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwTagDispOff = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.tweet_disp_off_SV321);
                dwTagDispOff.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面の番組表履歴
                dwHistoryLeftAllow = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.history_left_alllow_SV321);
                dwHistoryLeftAllow.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwHistoryRightAllow = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.history_right_allow_SV321);
                dwHistoryRightAllow.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwHistoryTrashCan = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.history_trash_can_SV321);
                dwHistoryTrashCan.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwHistoryTrashCanSelect = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.history_trash_can_select_SV321);
                dwHistoryTrashCanSelect.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwHistoryRecOn = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.history_rec_on_SV321);
                dwHistoryRecOn.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwHistoryRecOff = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.history_rec_off_SV321);
                dwHistoryRecOff.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //放送波ガイドボタン
                allChannelGraphGuide = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.all_channel_graph_guide_SV321);
                allChannelGraphGuide.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 タイトル Lock
                dwLockOn = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.lock_on_SV321);
                dwLockOn.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwLockOff = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.lock_off_SV321);
                dwLockOff.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            //ワイプデザインではない場合
            else
            {
                //ツイート投稿画面 背景
                postwindowbackgrand1366 = new System.Windows.Media.ImageBrush();
                // Same field list as the branch above, loaded from the unsuffixed resources.
                postwindowbackgrand1366.Stretch = System.Windows.Media.Stretch.Fill;
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_post_bg);
                postwindowbackgrand1366.ImageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                postwindowbackgrand1920 = new System.Windows.Media.ImageBrush();
                postwindowbackgrand1920.Stretch = System.Windows.Media.Stretch.Fill;
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_post_bg);
                postwindowbackgrand1920.ImageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 背景
                dispwindowbackgrand1366 = new System.Windows.Media.ImageBrush();
                dispwindowbackgrand1366.Stretch = System.Windows.Media.Stretch.Fill;
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_disp_bg);
                dispwindowbackgrand1366.ImageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dispwindowbackgrand1920 = new System.Windows.Media.ImageBrush();
                dispwindowbackgrand1920.Stretch = System.Windows.Media.Stretch.Fill;
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_disp_bg);
                dispwindowbackgrand1920.ImageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 TAB CURRENT 背景
                dwcurrenttabbg1366 = new System.Windows.Media.ImageBrush();
                dwcurrenttabbg1366.Stretch = System.Windows.Media.Stretch.Fill;
                dwcurrenttabbg1366.AlignmentX = System.Windows.Media.AlignmentX.Center;
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_disp_tab_current_bg);
                dwcurrenttabbg1366.ImageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwcurrenttabbg1920 = new System.Windows.Media.ImageBrush();
                dwcurrenttabbg1920.Stretch = System.Windows.Media.Stretch.Fill;
                dwcurrenttabbg1920.AlignmentX = System.Windows.Media.AlignmentX.Center;
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_disp_tab_current_bg);
                dwcurrenttabbg1920.ImageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 TAB CONTROLLER 背景
                dwtabitembg1366 = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_disp_tab_ctrl_bg);
                dwtabitembg1366.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabitembg1920 = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_disp_tab_ctrl_bg);
                dwtabitembg1920.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 タブコントローラー矢印
                dwleftallow = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.tweet_disp_left_allow);
                dwleftallow.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwrightallow = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.tweet_disp_right_allow);
                dwrightallow.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 タブコントローラー 無効
                dwtabdisable1366 = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tab_disable_all_channel);
                dwtabdisable1366.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabdisable1920 = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tab_disable_all_channel);
                dwtabdisable1920.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 タブコントローラー アイテム
                //ツイート表示画面 タブコントローラー アイテムON(通常)
                dwtabnomal1366 = new System.Windows.Controls.Image[4];
                dwtabnomal1920 = new System.Windows.Controls.Image[4];
                dwtabnomal1366[0] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_disp_tab_timeline);
                dwtabnomal1366[0].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabnomal1920[0] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_disp_tab_timeline);
                dwtabnomal1920[0].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabnomal1366[1] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_disp_tab_all_channel);
                dwtabnomal1366[1].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabnomal1920[1] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_disp_tab_all_channel);
                dwtabnomal1920[1].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabnomal1366[2] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_disp_tab_search);
                dwtabnomal1366[2].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabnomal1920[2] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_disp_tab_search);
                dwtabnomal1920[2].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabnomal1366[3] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tweet_disp_tab_recommend);
                dwtabnomal1366[3].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabnomal1920[3] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tweet_disp_tab_recommend);
                dwtabnomal1920[3].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 タブコントローラー アイテムON(ロールオーバー)
                dwtabrollover1366 = new System.Windows.Controls.Image[4];
                dwtabrollover1920 = new System.Windows.Controls.Image[4];
                dwtabrollover1366[0] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tab_over_timeline);
                dwtabrollover1366[0].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabrollover1920[0] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tab_over_timeline);
                dwtabrollover1920[0].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabrollover1366[1] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tab_over_all_channel);
                dwtabrollover1366[1].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabrollover1920[1] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tab_over_all_channel);
                dwtabrollover1920[1].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabrollover1366[2] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tab_over_search);
                dwtabrollover1366[2].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabrollover1920[2] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tab_over_search);
                dwtabrollover1920[2].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabrollover1366[3] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1366_tab_over_recommend);
                dwtabrollover1366[3].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwtabrollover1920[3] = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources._1920_tab_over_recommend);
                dwtabrollover1920[3].Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 タイトル Dispボタン
                dwTagDispOn = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.tweet_disp_on);
                dwTagDispOn.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwTagDispOff = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.tweet_disp_off);
                dwTagDispOff.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面の番組表履歴
                dwHistoryLeftAllow = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.history_left_alllow);
                dwHistoryLeftAllow.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwHistoryRightAllow = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.history_right_allow);
                dwHistoryRightAllow.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwHistoryTrashCan = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.history_trash_can);
                dwHistoryTrashCan.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwHistoryTrashCanSelect = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.history_trash_can_select);
                dwHistoryTrashCanSelect.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwHistoryRecOn = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.history_rec_on);
                dwHistoryRecOn.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwHistoryRecOff = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.history_rec_off);
                dwHistoryRecOff.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //放送波ガイドボタン
                allChannelGraphGuide = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.all_channel_graph_guide);
                allChannelGraphGuide.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                //ツイート表示画面 タイトル Lock
                dwLockOn = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.lock_on);
                dwLockOn.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                dwLockOff = new System.Windows.Controls.Image();
                ptr = CommonProc.ConvertToCurrentDpi(Properties.Resources.lock_off);
                dwLockOff.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }

        #endregion

        #region インターフェース
        #region SV→Twitter

        /// <summary>
        /// SVアクティブ通知
        /// </summary>
        /// <param name="isActive"></param>
        public void NotifyTwitterUIActiveWindow(bool isActive)
        {
            // Forwards SV active or inactive notices to TwitterAPControl and does nothing once
            // shutdown has started. An inactive notice is dropped while either tweet window is
            // active, so moving focus between the two tweet windows is not reported as losing
            // activation.
            try
            {
                if (mIsEndProcessed)
                {
                    return;
                }
                //URLチェックダイアログが開いてる場合は、アクティブAPIが効かないため、自らアクティブ要求を行う
                if (isActive == false)
                {
                    //強制的にアクティブ状態のSVのみを表示する
                    if (mTweetDispWin.IsActive == true ||
                        mTweetPostWin.IsActive == true)
                    {
                        // Both windows are dereferenced here, so this check relies on
                        // ShowUICallback having created them. An exception is only logged.
                        AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".NotifyTwitterUIActiveWindow 片方がアクティブなので非アクティブ通知しない");
                        return;
                    }
                }
                // Only active notices, and inactive notices while neither tweet window is active,
                // reach TwitterAPControl.
                TwitterAPControl.GetInstance().NotifyTwitterUIActiveWindow(isActive);
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".NotifyTwitterUIActiveWindow " + e.ToString());
            }
        }
        #endregion

        #region ClearTwitter→Twitter
        /// <summary>
        /// UI表示/非表示
        /// </summary>
        /// <param name="isShow"></param>
        public void ShowUICallback(bool isShow)
        {
            // Shows or tears down the two tweet windows. Showing only creates missing windows and
            // sets mUIShowProcessing and mNeedDispTopLevel; the windows are placed and shown
            // later, when SetSvWindowInfoCallback receives Maximized. Hiding closes and drops both
            // windows, returns focus to SV only if at least one existed, and resets the run state
            // of the scene search.
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".ShowUICallback call");

                if (isShow)
                {
                    // The next Maximized report in SetSvWindowInfoCallback reads this flag: it
                    // forces a redraw, marks mDoneInitialDisp, checks for the first-run dialog and
                    // then clears the flag.
                    mUIShowProcessing = true;
                    mNeedDispTopLevel = true;
                    // Existing windows are reused, so repeated show calls do not create
                    // duplicates.
                    if (mTweetDispWin == null)
                    {
                        mTweetDispWin = new TweetDispWindow(this);
                    }
                    if (mTweetPostWin == null)
                    {
                        mTweetPostWin = new TweetPostWindow(this);
                    }
                }
                else
                {
                    bool done = true;

                    //ウィンドウが開いていない場合は、フォーカスをSVに戻さない(何もしない)
                    if (mTweetDispWin == null && mTweetPostWin == null)
                    {
                        // Nothing was open, so focus is not handed back to SV.
                        done = false;
                    }

                    //終了処理
                    if (mTweetDispWin != null)
                    {
                        mTweetDispWin.CloseWindow();
                        // The DataContext is cleared and the reference dropped, so a later show
                        // call builds fresh windows.
                        mTweetDispWin.DataContext = null;
                        mTweetDispWin = null;
                    }
                    if (mTweetPostWin != null)
                    {
                        mTweetPostWin.CloseWindow();
                        mTweetPostWin.DataContext = null;
                        mTweetPostWin = null;
                    }

                    //SmartVisionにフォーカスを戻す
                    if (done == true)
                    {
                        // Focus goes back to SV only after both windows have been closed.
                        TwitterAPControl.GetInstance().SetFocusToSmartVision(true);
                    }

                    //シーン検索の状態を初期化
                    mSceneSearchState.isSearching = false;
                    // Only the run state of the scene search is reset. keyword, lookType,
                    // recDateType and genreType are left as they are; Window_Loaded loads them
                    // from the settings and UpdateSceneSearchConfig saves them.
                    mSceneSearchState.isOpen = false;
                    mSceneSearchState.svdPath = string.Empty;
                    mSceneSearchState.programCnt = 0;
                    mSceneSearchState.tweetCnt = 0;
                    mSceneSearchState.collectMinId = 0;
                    mSceneSearchState.expandMinId = 0;
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ShowUICallback " + e.Message);
            }
        }

        /// <summary>
        /// SV画面表示モード設定
        /// </summary>
        /// <param name="mode"></param>
        public void SetSvWindowModeCallback(AppConst.SVWindowMode mode)
        {
            // Stores the SV display mode and pushes it to whichever tweet windows exist.
            // mSvWindowMode keeps the latest mode as a public field.
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".SetSvWindowModeCallback call");

                mSvWindowMode = mode;
                if (mTweetDispWin != null)
                {
                    mTweetDispWin.SetSvWindowMode(mode);
                }
                if (mTweetPostWin != null)
                {
                    mTweetPostWin.SetSvWindowMode(mode);
                }
            }
            catch (Exception e)
            {
                // A failure is shown through DispError as Err0001 for the UpdateTweet case, as the
                // other callbacks in this region do.
                DispError(AppConst.ErrCode.Err0001, AppConst.ErrCase.UpdateTweet);

                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetSvWindowModeCallback " + e.Message);
            }
        }

        /// <summary>
        /// SV画面状態設定
        /// </summary>
        /// <param name="state"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public void SetSvWindowInfoCallback(System.Windows.Forms.FormWindowState state, Point min, Point max)
        {
            // Handles SV window state reports. Minimized hides the tweet windows. Maximized
            // recomputes mSvRect from min and max when they pass a range check, lays out and shows
            // both windows, and raises any first-run dialog again. On the first report after
            // ShowUICallback(true) it also finishes the initial display. Other states only update
            // mSvWndState.
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".SetSvWindowInfoCallback ▼Start▼");
                AppLog.OutLog(AppLog.LogLevel.Info, string.Format("     state:{0}, min:{1}, max:{2}", state, min, max));
                AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".SetSvWindowInfoCallback call state=" + state.ToString());

                // After shutdown has started, even the state is not recorded.
                if (mIsEndProcessed)
                {
                    return;
                }
                // MinimizeWindow reads mSvWndState so that it does not ask an SV that is already
                // minimized to minimize again.
                mSvWndState = state;

                switch (state)
                {
                    case System.Windows.Forms.FormWindowState.Minimized:
                        // WindowKind.SV minimizes both tweet windows and never asks SV to change
                        // its state, so this report cannot loop back here.
                        MinimizeWindow(WindowKind.SV);
                        // When TwitterAPControl reports the UI as being in the background, focus
                        // is handed back to SV with false.
                        if (TwitterAPControl.GetInstance().IsBackgroundUIbySV)
                        {
                            TwitterAPControl.GetInstance().SetFocusToSmartVision(false);
                        }
                        break;
                    case System.Windows.Forms.FormWindowState.Maximized:
                        // svRedraw is passed through MaximizeWindow to the focus call on
                        // TwitterAPControl. It is true on the first display after
                        // ShowUICallback(true), or when the display window is not Normal, for
                        // example when it was minimized.
                        bool svRedraw = false;

                        if (mUIShowProcessing == true)
                        {
                            //まだ表示されていない場合は再描画する
                            svRedraw = true;
                        }
                        if (mTweetDispWin != null && mTweetPostWin != null && mTweetDispWin.WindowState != System.Windows.WindowState.Normal)
                        {
                            svRedraw = true;
                        }

                        // The report is accepted only if neither corner coordinate of min is below
                        // -12 and both the corner and the size are positive. Otherwise the
                        // previous mSvRect is kept, which starts as 1036 x 613 at 0,0. Example:
                        // min (-6,-6) and max (1030,607) pass the check and give a 1036 x 613
                        // area.
                        if (min.X >= -12.0 && min.Y >= -12.0 && max.X > 0.0 && max.Y > 0.0
                            && (max.X - min.X) > 0.0 && (max.Y - min.Y) > 0.0)
                        {
                            mSvRect.Location = min;
                            //ワイプデザイン時は幅・高さを補正する
                            if (CommonProc.ContainsSVVersion("3.21", ""))
                            {
                                // With the _SV321 design, 12 is taken off both the width and the
                                // height, so the example above becomes 1024 x 601, while the
                                // location stays at min.
                                mSvRect.Width = (max.X - min.X) - 12.0;
                                mSvRect.Height = (max.Y - min.Y) - 12.0;
                            }
                            else
                            {
                                mSvRect.Width = (max.X - min.X);
                                mSvRect.Height = (max.Y - min.Y);
                            }
                        }
                        // Order matters here: SetWindowPosAndSize shows the windows at the new
                        // geometry, and then MaximizeWindow restores their state and raises them.
                        SetWindowPosAndSize();
                        MaximizeWindow(svRedraw);

                        // A first-run dialog still referenced here is made topmost again without
                        // being moved or resized, so it stays above the windows just raised.
                        if (mStartWindow != null)
                        {
                            IntPtr prio = new WindowInteropHelper(mStartWindow).Handle;
                            WinApi.SetWindowPos(prio, WinApi.HWND_TOPMOST, 0, 0, 0, 0, WinApi.NO_SIZE_MOVE_FLAGS);
                        }

                        if (mAccountRegistwindow != null)
                        {
                            IntPtr prio = new WindowInteropHelper(mAccountRegistwindow).Handle;
                            WinApi.SetWindowPos(prio, WinApi.HWND_TOPMOST, 0, 0, 0, 0, WinApi.NO_SIZE_MOVE_FLAGS);
                        }

                        // Only the first Maximized report after ShowUICallback(true) enters this
                        // block. Clearing mUIShowProcessing makes later reports skip it.
                        if (mUIShowProcessing == true)
                        {
                            mTweetDispWin.mDoneInitialDisp = true;

                            mUIShowProcessing = false;

                            //初回起動ダイアログ
                            SettingInfo.GetInstance().GetConfigData(ref mConfigDataSetting);
                            // With no account saved, the step is set to First. The dialogs
                            // themselves are shown by ShowStartDialog, not here.
                            if (mConfigDataSetting.isExistAcount == false)
                            {
                                mStartupDialog = StartupDialog.First;

                                //アクティブ状態を設定する
                                Dispatcher.BeginInvoke(new Action(delegate()
                                {
                                    // BeginInvoke at Loaded priority defers the activation until
                                    // queued work of higher priority has run, such as layout and
                                    // rendering of the windows just shown.
                                    try
                                    {
                                        if (mTweetDispWin != null &&
                                            mTweetDispWin.IsVisible == true)
                                        {
                                            mTweetDispWin.Activate();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetSvWindowInfoCallback Invoke " + e.ToString());
                                    }
                                }), System.Windows.Threading.DispatcherPriority.Loaded);
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Any failure in the layout path is shown as Err0001 and logged, and the finally
                // block always logs the exit.
                DispError(AppConst.ErrCode.Err0001, AppConst.ErrCase.UpdateTweet);

                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetSvWindowInfoCallback " + e.ToString());
            }
            finally
            {
                AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".SetSvWindowInfoCallback ▲Exit▲");
            }
        }

        /// <summary>
        /// SVの状態設定
        /// </summary>
        /// <param name="svStatus"></param>
        public void SetSvStatus(AppConst.SVStatus svStatus)
        {
            // Passes the SV status to both windows: the display window adjusts its all-channel tab
            // and the post window updates its own state. A window that does not exist is skipped.
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".SetSvStatus call svStatus=" + svStatus.ToString());

                if (mTweetDispWin != null)
                {
                    mTweetDispWin.SetAllChannelTab(svStatus);
                }
                if (mTweetPostWin != null)
                {
                    mTweetPostWin.SetSvStatus(svStatus);
                }
            }
            catch (Exception e)
            {
                DispError(AppConst.ErrCode.Err0001, AppConst.ErrCase.UpdateTweet);

                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetSvStatus " + e.Message);
            }
        }

        /// <summary>
        /// 時刻設定
        /// </summary>
        /// <param name="time"></param>
        /// <param name="getTime"></param>
        public void SetTimeCallback(DateTime time, DateTime getTime)
        {
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".SetTimeCallback " + time.ToString());

                if (mTweetDispWin != null)
                {
                    // time and getTime go straight through with two fixed flags. Nothing happens
                    // while the display window is closed.
                    mTweetDispWin.SetTime(time, getTime, true, false);
                }
            }
            catch (Exception e)
            {
                DispError(AppConst.ErrCode.Err0001, AppConst.ErrCase.UpdateTweet);

                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetTimeCallback " + e.Message);
            }
        }

        /// <summary>
        /// 候補番組関連
        /// </summary>
        /// <param name="list"></param>
        public void SetTargetProgramListCallback(List<AppData.CandidateReserveProgram> list)
        {
            // Result side of a program search. It stores the list and marks mPsInfoGetProgramList
            // complete, so code that checks that flag can read mCandidateProgramList.
            // SetReserveResult later reads this list by index.
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".SetTargetProgramListCallback call");

                // The caller's list object is kept as it is, not copied, and the next callback
                // replaces it.
                mCandidateProgramList = list;
                mPsInfoGetProgramList.mCompleteFlg = true;
            }
            catch (Exception e)
            {
                DispError(AppConst.ErrCode.Err0001, AppConst.ErrCase.UpdateTweet);

                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetTargetProgramListCallback " + e.Message);
            }
        }

        /// <summary>
        /// ツイート情報更新
        /// </summary>
        /// <param name="param"></param>
        public void UpdateTweetCallback(Model.TwNotifyParam param)
        {
            // Routes a tweet update to the display window. An error is shown through DispError
            // unless the update belongs to a time-shift or playback all-channel search and has a
            // NoError or Warning result. Successful results then update the tweets, and error
            // results clear the all-channel tweets.
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0}.UpdateTweetCallback ", GetType().FullName);
                sb.AppendFormat("AppSrchDataId[{0}]", param.AppSrchDataId);
                AppLog.OutLog(AppLog.LogLevel.Debug, sb.ToString());

                if (mTweetDispWin != null)
                {
                    bool forceNotify = false;

                    // param.AppSrchDataId is nullable. Reading Value on a null id throws, and the
                    // catch below then shows Err0001.
                    AppData.SearchTweetData searchTweetData = TwitterAPControlData.GetInstance().GetSearchTweetData(param.AppSrchDataId.Value);
                    if (searchTweetData != null)
                    {
                        // forceNotify becomes true only when three things hold: the status is
                        // TimeShift or Playing, the show mode is AllChannel, and the code is
                        // NoError or Warning. Example: Playing, AllChannel and Warning skip
                        // DispError, so an error already stored in mDispErrCode stays. Playing,
                        // Sequential and NoError call DispError(NoError), which resets it.
                        if (searchTweetData.status == AppConst.SVStatus.TimeShift || searchTweetData.status == AppConst.SVStatus.Playing)
                        {
                            if (searchTweetData.showMode == AppConst.TweetShowMode.AllChannel)
                            {
                                if (param.ErrCode == AppConst.ErrCode.NoError || param.ErrCode == AppConst.ErrCode.Warning)
                                {
                                    forceNotify = true;
                                }
                            }
                        }
                    }

                    if (forceNotify == false)
                    {
                        //エラー表示
                        DispError(param.ErrCode, AppConst.ErrCase.UpdateTweet);
                    }

                    // Warning counts as success here, so the window is updated rather than
                    // cleared.
                    if (param.ErrCode == AppConst.ErrCode.NoError || param.ErrCode == AppConst.ErrCode.Warning)
                    {
                        //正常 or ツイート件数ゼロ件の場合
                        mTweetDispWin.UpdateTweet(param);
                    }
                    else
                    {
                        //エラー
                        mTweetDispWin.ClearAllChannelTweet(param);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure anywhere above, including a null search id, is shown as Err0001 and
                // logged.
                DispError(AppConst.ErrCode.Err0001, AppConst.ErrCase.UpdateTweet);

                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".UpdateTweetCallback " + e.ToString());
            }
        }

        /// <summary>
        /// ツイートクリア
        /// </summary>
        public void ClearTweetCallback(AppConst.SVStatus svStatus, string playSvdFile)
        {
            // Clears the display window's tweets for the given SV status and recording file. On an
            // exception it only logs, unlike the callbacks above.
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".ClearTweetCallback call svStatus=" + svStatus.ToString());

                if (mTweetDispWin != null)
                {
                    mTweetDispWin.ClearTweet(svStatus, playSvdFile);
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ClearTweetCallback " + e.ToString());
            }
        }

        /// <summary>
        /// Twitter終了処理
        /// </summary>
        public void EndSmartVisionCallback()
        {
            // Runs when SV ends. It saves the current login as previousAccount, forgets the login,
            // withdraws the recommendations registered in this session and clears the server-error
            // flag.
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".EndSmartVisionCallback call");

                // The read, the change and the save all happen inside one SettingInfoMutex using
                // block, which disposes the mutex object even when an exception is thrown.
                using (new SettingInfoMutex())
                {
                    SettingInfo.ConfigData configData = new SettingInfo.ConfigData();
                    configData = new SettingInfo.ConfigData();
                    SettingInfo.GetInstance().GetConfigData(ref configData);

                    // The other config fields are written back with the values just read, so only
                    // previousAccount changes.
                    configData.previousAccount = mLoginAccount;
                    SettingInfo.GetInstance().SetConfigData(ref configData);

                    SettingInfo.GetInstance().Save();
                }

                //ログインユーザを初期化
                mLoginAccount = string.Empty;

                //登録したおすすめの削除
                DeleteReservedRecommend();

                // mLoginAccount was cleared directly, which skips the LoginAccount setter, so the
                // post window's account selection is not changed and DeleteReservedRecommend is
                // called explicitly instead. NoError here turns mServerErrDevelopingFlg off.
                SetServerErrDevelopingFlg(AppConst.ErrCode.NoError);
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".EndSmartVisionCallback " + e.ToString());
            }
        }

        /// <summary>
        /// 現在視聴チャンネル情報変更
        /// </summary>
        /// <param name="networkID"></param>
        /// <param name="mainServiceID"></param>
        /// <param name="currentServiceID"></param>
        public void ChangeCurrentChannelCallback(uint networkID, uint mainServiceID, uint currentServiceID)
        {
            // Asks the display window for the default hashtags of the new channel and passes them
            // to the post window together with the network ID and the main service ID. Without a
            // display window, the post window gets an empty hashtag and a new HashTag2.
            try
            {
                string defaultHashTag = string.Empty;
                SettingInfo.HashTag2 defaultHashTag2 = new SettingInfo.HashTag2();
                if (mTweetDispWin != null)
                {
                    // The first hashtag comes back as the return value, and the second arrives
                    // through the ref argument.
                    defaultHashTag = mTweetDispWin.ChangeCurrentChannel(networkID, mainServiceID, currentServiceID, ref defaultHashTag2);
                }
                if (mTweetPostWin != null)
                {
                    AppData.ChannelData channelData = new AppData.ChannelData();
                    channelData.networkID = networkID;
                    // The post window is given mainServiceID, not currentServiceID;
                    // currentServiceID goes only to the display window.
                    channelData.serviceID = mainServiceID;
                    channelData.defaultHashTag = defaultHashTag;
                    channelData.hashTag2 = defaultHashTag2;
                    mTweetPostWin.SetChannelInfo(channelData);
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ChangeCurrentChannelCallback " + e.ToString());
            }
        }

        /// <summary>
        /// チャンネル情報更新
        /// </summary>
        public void UpdateChannelInfoCallback(List<AppData.ChannelData> channelData)
        {
            // Passes the channel list to the display window when it exists. Errors are only
            // logged.
            try
            {
                if (mTweetDispWin != null)
                {
                    mTweetDispWin.UpdateChannelInfo(channelData);
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".UpdateChannelInfoCallback " + e.ToString());
            }
        }

        /// <summary>
        /// 録画再生状態通知
        /// </summary>
        /// <param name="status"></param>
        public void ChangePlayStatusCallback(AppData.RecSearchSvdPlayStatus status)
        {
            // Forwards the recording playback status to the display window, if there is one.
            try
            {
                if (mTweetDispWin != null)
                {
                    mTweetDispWin.ChangePlayStatus(status);
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ChangePlayStatusCallback " + e.ToString());
            }
        }

        /// <summary>
        /// ハッシュタグ切替時タブ表示時の現在ページ表示切り替え
        /// </summary>
        /// <param name="showMode"></param>
        public void ChangeShowTabCallback(AppConst.TweetShowMode showMode)
        {
            // There is no try/catch here, so an exception from ChangeShowModeTab reaches the
            // caller.
            if (mTweetDispWin != null)
            {
                mTweetDispWin.ChangeShowModeTab(showMode);
            }
        }

        // 20171204 Add ↓ 20180204累積Rev
        /// <summary>
        /// デフォルトハッシュタグの変更
        /// </summary>
        public void UpdateDisplayHashTag(string defaultHashTag, string defaultHashTag2)
        {

            // Logs whether the post window exists and then forwards the two default hashtags to
            // it. Without a post window the call does nothing.
            AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".UpdateDisplayHashTag mTweetPostWin" + (mTweetPostWin == null ? "is null." : ".UpdateDisplayHashTag"));
            if (mTweetPostWin != null)
            {
                mTweetPostWin.UpdateDisplayHashTag(defaultHashTag, defaultHashTag2);
            }
        }

        /// <summary>
        /// デフォルトハッシュタグの変更録画再生用
        /// </summary>
        public void UpdateDisplayHashTag(SettingInfo.RecordTagInfo recInfo)
        {
            // Overload for recording playback that passes the recording's tag info instead of two
            // strings.
            AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".UpdateDisplayHashTag(録画再生用)  mTweetPostWin" + (mTweetPostWin == null ? "is null." : ".UpdateDisplayHashTag"));
            if (mTweetPostWin != null)
            {
                mTweetPostWin.UpdateDisplayHashTag(recInfo);
            }
        }
        // 20171204 Add ↑ 20180204累積Rev
        #endregion
        #region ウィンドウ間のUI制御関連

        /// <summary>
        /// 設定変更時にもう片方のウィンドウのアカウントコンボを更新する
        /// </summary>
        public void UpdateOtherAccountCombo(WindowKind self)
        {
            // Refreshes the account combo of the other window after one of them changes settings.
            // A change from the display window calls Update on a visible post window; a change
            // from the post window performs no update. Nothing runs after shutdown has started.
            AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".UpdateOtherAccountCombo call");

            if (mIsEndProcessed)
            {
                return;
            }
            switch (self)
            {
                case WindowKind.TweetDisp:
                    if (mTweetPostWin != null && mTweetPostWin.IsVisible)
                    {
                        mTweetPostWin.Update();
                    }
                    break;
                case WindowKind.TweetPost:
                    if (mTweetDispWin != null && mTweetDispWin.IsVisible)
                    {
                        ;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 片方が設定画面を起動した場合、他方を終了する
        /// </summary>
        public void CloseOtherWindow(WindowKind self)
        {
            // Closes the other tweet window when it is visible, then ends the tweet UI through
            // TwitterAPControl.TwitterAPUIEnd. That call runs whether or not a window was closed.
            try
            {
                switch (self)
                {
                    case WindowKind.TweetDisp:
                        // Both references are dropped, not only the closed one, so neither the
                        // closed window nor its partner is used again as an owner. The next
                        // ShowUICallback(true) creates both windows anew.
                        if (mTweetPostWin != null && mTweetPostWin.IsVisible)
                        {
                            mTweetPostWin.Close();
                            mTweetPostWin = null;
                            mTweetDispWin = null; // TweetDispWindowが閉じているとOwnerを開けず「System.InvalidOperationExceptionオブジェクトが使われています」エラー
                        }
                        break;
                    case WindowKind.TweetPost:
                        if (mTweetDispWin != null && mTweetDispWin.IsVisible)
                        {
                            mTweetDispWin.Close();
                            mTweetDispWin = null;
                            mTweetPostWin = null; // TweetDispWindowが閉じているとOwnerを開けず「System.InvalidOperationExceptionオブジェクトが使われています」エラー
                        }
                        break;
                    default:
                        break;
                }
                // Example: DiskFreeSpaceChkThread calls ShowUICallback(false) first, which already
                // nulls both windows, so in that path only this call takes effect.
                TwitterAPControl.GetInstance().TwitterAPUIEnd();
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".CloseOtherWindow " + e.ToString());
            }
        }

        /// <summary>
        /// おすすめ登録結果の通知
        /// </summary>
        /// <param name="reserved"></param>
        public void SetReserveResult(bool reserved)
        {
            // Completes a recommendation registration begun by SetCandidateReserveInfo. On
            // success, the display window is told which candidate was registered, and the pending
            // entry moves into mReservedRecommendInfoList so it can be removed later. The pending
            // index is reset to -1 for both outcomes.
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".SetReserveResult call reserved=" + reserved.ToString());

                if (reserved == true)
                {
                    if (mTweetDispWin != null)
                    {
                        // mTryReserveTweetIndex is an index into mCandidateProgramList, so
                        // SetCandidateReserveInfo must have set it for the current list. An
                        // exception here is caught and logged.
                        mTweetDispWin.ReserveEndProcessing(mCandidateProgramList[mTryReserveTweetIndex]);
                    }

                    //登録したおすすめ情報を保持
                    if (mTryReserveRecommendInfo != null)
                    {
                        // Entries are added only on a successful result, so
                        // DeleteReservedRecommend later withdraws only registrations that went
                        // through.
                        mReservedRecommendInfoList.Add(mTryReserveRecommendInfo);
                        mTryReserveRecommendInfo = null;
                        mTryReserveTweetIndex = -1;
                    }
                }

                // Reset for both outcomes. After a failure the pending entity stays in place until
                // the next SetCandidateReserveInfo replaces it.
                mTryReserveTweetIndex = -1;
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetReserveResult " + e.Message);
            }
        }
        /// <summary>
        /// フォントサイズの更新
        /// </summary>
        public void SetFontSize()
        {
            // Only the display window updates its fonts; the post window is left unchanged.
            AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".SetFontSize call");

            if (mTweetDispWin != null)
            {
                mTweetDispWin.SetFontSize();
            }
        }
        #endregion
        #region プロパティ

        /// <summary>
        /// SVウィンドウ描画領域
        /// </summary>
        public Rect SvWindowRect
        {
            // Rect is a struct, so callers get a copy of the current area and cannot change
            // mSvRect through it.
            get { return mSvRect; }
        }

        /// <summary>
        /// ウィンドウハンドル
        /// </summary>
        public IntPtr WindowHandle
        {
            get
            {
                // mSource is set in Window_Loaded; before that, reading this property throws
                // NullReferenceException.
                return mSource.Handle;
            }
        }

        /// <summary>
        /// ログアカウント
        /// </summary>
        private int mTryReserveTweetIndex = -1;
        /// <summary>
        /// Setting a different account is ignored after shutdown has started. Otherwise the first
        /// login is marked as done when the previous account was a real one, the post window's
        /// selection is updated, the value is stored and this session's recommendations are
        /// removed. Setting the same value does nothing. Example: "" to A keeps IsFirstLoginState
        /// true, and A to B sets it false.
        /// </summary>
        public string LoginAccount
        {
            get
            {
                return mLoginAccount;
            }
            set
            {
                if (mLoginAccount != value)
                {
                    if (mIsEndProcessed)
                    {
                        return;
                    }

                    //初回ログイン判定を行うため、初期化 
                    if (
                           string.IsNullOrEmpty(mLoginAccount) == false
                        && mLoginAccount.Equals(twitterAPforSV.Properties.Resources.Init0000) == false
                        && mIsFirstLoginState == true
                       )
                    {
                        //初回ログイン実行済
                        mIsFirstLoginState = false;
                    }

                    //アカウントが切り替わった場合は、コンボボックスを更新する
                    if (mTweetPostWin != null)
                    {
                        // The post window is updated before mLoginAccount changes, so during this
                        // call LoginAccount still returns the old account.
                        mTweetPostWin.ChangeSelectAccount(value);
                    }

                    // DeleteReservedRecommend runs after the switch. Each entry carries its own
                    // screenName, so removal uses the account that registered it.
                    mLoginAccount = value;

                    //登録したおすすめの削除
                    DeleteReservedRecommend();
                }
            }
        }

        /// <summary>
        /// 初回ログイン判定フラグ
        /// </summary>
        public bool IsFirstLoginState
        {
            // The public setter lets other code change the first-login flag directly, without the
            // account check in LoginAccount.
            get
            {
                return mIsFirstLoginState;
            }
            set
            {
                mIsFirstLoginState = value;
            }
        }
        /// <summary>
        /// コンボから付替え用にシステムIDを選択した場合に
        /// 付替え前のアカウント情報を保持する
        /// </summary>
        public string LoginAccountBeforeSettingId { get { return mLoginAccountBeforeSettingId; } set { mLoginAccountBeforeSettingId = value; } }

        /// <summary>
        /// ログイン済であるかを判定
        /// </summary>
        /// <returns></returns>
        public bool IsLogin()
        {
            // True only for a non-empty account that differs from each of the Init0000, Init0001
            // and Init0002 resource strings.
            bool login = true;
            if (string.IsNullOrEmpty(mLoginAccount))
            {
                login = false;
            }
            else if (mLoginAccount.Equals(twitterAPforSV.Properties.Resources.Init0000) ||
                     mLoginAccount.Equals(twitterAPforSV.Properties.Resources.Init0001) ||
                     mLoginAccount.Equals(twitterAPforSV.Properties.Resources.Init0002))
            {
                login = false;
            }
            return login;
        }

        /// <summary>
        /// 録画表示かどうかのフラグ
        /// </summary>
        private bool mIsLocked = false;
        /// <summary>
        /// Plain flag with no side effects; IsLockMsg reads it.
        /// </summary>
        public bool IsLocked { get { return mIsLocked; } set { mIsLocked = value; } }

        /// <summary>
        /// 録画表示だったらメッセージ表示し,trueを返す
        /// </summary>
        /// <returns></returns>
        public bool IsLockMsg()
        {
            //録画オーバーレイだったらメッセージ表示
            if (IsLocked)
            {
                // When locked, shows a modal warning and returns true after the user closes it.
                // Otherwise it returns false without any UI.
                System.Windows.MessageBox.Show(twitterAPforSV.Properties.Resources.Info1302, twitterAPforSV.Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return true;           
            }
            return false;
        }

        /// <summary>
        /// 現在表示中のタブ(Sequential/AllChannel/Search/Recommend)
        /// Accountコンボボックス変更時に使用する
        /// </summary>
        public AppConst.TweetShowMode CurrentTweetShowMode
        {
            get
            {
                // Falls back to Sequential while no display window exists.
                if (mTweetDispWin != null)
                {
                    return mTweetDispWin.CurrentShowMode;
                }
                return AppConst.TweetShowMode.Sequential;
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Queues the minimize on the UI thread and returns at once. kind names where the request
        /// came from: SV minimizes both tweet windows, TweetPost minimizes the display window and
        /// TweetDisp minimizes the post window, each together with its owned windows. Both tweet
        /// windows are then hidden, and a request that did not come from SV asks SV to minimize as
        /// well.
        /// </summary>
        public void MinimizeWindow(WindowKind kind)
        {
            Dispatcher.BeginInvoke(new Action(delegate()
            {
                try
                {
                    string msg = string.Format("ウィンドウ最小化(fromUI:{0})", kind.ToString());
                    AppLog.OutLog(AppLog.LogLevel.Info, msg);

                    // After this hide, the next MaximizeWindow raises the windows to the top
                    // again.
                    mNeedDispTopLevel = true;
                    if (kind == WindowKind.SV || kind == WindowKind.TweetPost)
                    {
                        //Owned表示のウィンドウを最小化
                        if (mTweetDispWin != null && mTweetDispWin.IsVisible == true)
                        {
                            // Owned windows are minimized before their owner.
                            foreach (System.Windows.Window ownedWin in mTweetDispWin.OwnedWindows)
                            {
                                ownedWin.WindowState = System.Windows.WindowState.Minimized;
                            }
                            if (mTweetDispWin.WindowState != System.Windows.WindowState.Minimized)
                            {
                                mTweetDispWin.WindowState = System.Windows.WindowState.Minimized;
                            }
                        }
                    }
                    if (kind == WindowKind.SV || kind == WindowKind.TweetDisp)
                    {
                        //Owned表示のウィンドウを最小化
                        if (mTweetPostWin != null && mTweetPostWin.IsVisible == true)
                        {
                            foreach (System.Windows.Window ownedWin in mTweetPostWin.OwnedWindows)
                            {
                                ownedWin.WindowState = System.Windows.WindowState.Minimized;
                            }
                            if (mTweetPostWin.WindowState != System.Windows.WindowState.Minimized)
                            {
                                mTweetPostWin.WindowState = System.Windows.WindowState.Minimized;
                            }
                        }
                    }

                    // Both windows are hidden whether or not the branches above minimized them, so
                    // every kind of request ends in the same hidden state.
                    if (mTweetDispWin != null)
                    {
                        mTweetDispWin.Hide();
                    }
                    if (mTweetPostWin != null)
                    {
                        mTweetPostWin.Hide();
                    }

                    // A request from SV already matches SV's state. mSvWndState, last set by
                    // SetSvWindowInfoCallback, prevents asking an SV that is already minimized to
                    // minimize again.
                    if (kind != WindowKind.SV)
                    {
                        //SVの状態を最小化に変更する
                        if (mSvWndState != System.Windows.Forms.FormWindowState.Minimized)
                        {
                            TwitterAPControl.GetInstance().ChangeWindowStatus(System.Windows.Forms.FormWindowState.Minimized);
                        }
                    }
                }
                catch (Exception e)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".MinimizeWindow Invoke " + e.ToString());
                }
            }));
        }

        /// <summary>
        /// 登録したおすすめ情報を保持
        /// </summary>
        public class ReserveRecommendEntity
        {
            /// <summary>
            /// Identifies a registered recommendation by account screen name and tweet id.
            /// DeleteReservedRecommend passes both to TwManagerRecommend.Destroy.
            /// </summary>
            public string screenName;
            public ulong tweetId;
        }

        /// <summary>
        /// 登録したおすすめ情報を保持
        /// 　　※プラス予約結果の通知を受けて登録する
        /// </summary>
        public void SetCandidateReserveInfo(int index, string screenName, ulong tweetId)
        {
            // First half of a recommendation registration: it records the candidate index, screen
            // name and tweet id as pending. SetReserveResult then completes or discards the entry,
            // and a second call before the result overwrites it.
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".SetCandidateReserveInfo call");

                mTryReserveRecommendInfo = new ReserveRecommendEntity();
                mTryReserveRecommendInfo.screenName = screenName;
                mTryReserveRecommendInfo.tweetId = tweetId;
                // This index is later read against mCandidateProgramList in SetReserveResult, so
                // it must refer to the list stored at that time.
                mTryReserveTweetIndex = index;
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetCandidateReserveInfo " + e.Message);
            }
        }

        /// <summary>
        /// 返信テキストを投稿用にセットする
        /// </summary>
        /// <param name="text"></param>
        public void SetReplyInfo(string text, string toUserScreenName, ulong? tweetId)
        {
            // Activates the post window and fills in the reply. Nothing happens when the post
            // window is closed.
            if (mTweetPostWin != null)
            {
                mTweetPostWin.Activate();
                mTweetPostWin.SetReply(text, toUserScreenName, tweetId);
            }
        }

        /// <summary>
        /// 利用規約表示モード
        /// 0 : 他
        /// 1 : 初回起動
        /// 2 : アカウント登録セカンド起動
        /// 3 : アカウント登録中
        /// 4 : アカウント登録終了(見切り発車)
        /// 5 : キャンセル
        /// </summary>
        public enum StartupDialog
        {
            /// <summary>
            /// Steps of the first-run dialog flow, stored in mStartupDialog. ShowStartDialog shows
            /// StartWindow for First and Second and AccountRegistWindow for Third, stops at End and
            /// treats Cancel as failure; Other has no case there.
            /// </summary>
            Other = 0,
            First = 1,
            Second = 2,
            Third = 3,
            End = 4,
            Cancel = 5,
        }

        /// <summary>
        /// ウィンドウ種別
        /// </summary>
        public enum WindowKind
        {
            /// <summary>
            /// Origin of a window request, read by MinimizeWindow, UpdateOtherAccountCombo and
            /// CloseOtherWindow.
            /// </summary>
            TweetDisp = 0,
            TweetPost = 1,
            SV = 2,
        }

        /// <summary>
        /// エラーダイアログ表示スレッド
        /// </summary>
        private Thread mErrorDispThread;

        /// <summary>
        /// エラーダイアログ表示スレッド終了フラグ
        /// </summary>
        private volatile bool mErrorDispThreadEnd;

        /// <summary>
        /// エラー表示のエラーコード
        /// </summary>
        private AppConst.ErrCode mDispErrCode;

        /// <summary>
        /// エラー表示の処理情報
        /// </summary>
        private ProcessingWindow.ProcessingInfo mPsInfoErrDisp = new ProcessingWindow.ProcessingInfo();

        /// <summary>
        /// サーバー異常による開発中表記が出力中であるかのフラグ(番組表などの操作を不要にする)
        /// </summary>
        private bool mServerErrDevelopingFlg;

        /// <summary>
        /// 空き容量確認スレッド
        /// </summary>
        private Thread mDiskFreeSpaceChkThread;

        /// <summary>
        /// 空き容量確認スレッド終了フラグ
        /// </summary>
        private volatile bool mDiskFreeSpaceChkThreadEnd;

        /// <summary>
        /// 空き容量確認スレッドの連続回数
        /// </summary>
        private static int mDiskFullRetryCnt;
        /// <summary>
        /// エラーダイアログ表示スレッド
        /// </summary>
        [STAThread]
        private void ErrorDispThread()
        {
            // Polls mDispErrCode every 100 ms until mErrorDispThreadEnd is set. For an error code
            // it updates mServerErrDevelopingFlg and then, on the UI thread, shows one modal
            // ProcessingWindow owned by the display window; the code is cleared when that dialog
            // closes. Example: the first Err1000 turns the flag on and shows the dialog if the
            // display window is visible, and while the flag stays on, further Err1000 reports show
            // nothing.
            ProcessingWindow psWin = null; // 重複起動の防止のために利用している変数で、プロセス情報クラスでは無い null初期化
            while (!(mErrorDispThreadEnd))
            {
                try
                {
                    // NoError and Warning never open a dialog.
                    if (mDispErrCode != AppConst.ErrCode.NoError && mDispErrCode != AppConst.ErrCode.Warning)
                    {
                        if (!(mDispErrCode == AppConst.ErrCode.Err1000 && mServerErrDevelopingFlg))
                        {
                            //ひなぞう開局ブロック用エラー以外は、エラー表示
                            SetServerErrDevelopingFlg(mDispErrCode);

                            // Invoke blocks this thread until the delegate returns, including the
                            // modal dialog, so polling pauses meanwhile. That is why Window_Closed
                            // joins this thread while pumping the UI queue.
                            Application.Current.Dispatcher.Invoke(new Action(delegate()
                            {
                                try
                                {
                                    // With the display window hidden or closed, nothing is shown
                                    // and mDispErrCode stays set, so the next poll tries again.
                                    if (psWin == null && mTweetDispWin != null && mTweetDispWin.IsVisible == true)
                                    {
                                        psWin = new ProcessingWindow(mPsInfoErrDisp);
                                        psWin.Topmost = true;
                                        psWin.Owner = mTweetDispWin;
                                        // mPsInfoErrDisp is shared with DispError, which writes
                                        // its code and completion flag while the dialog may be
                                        // open. Window_Closed marks it complete before stopping
                                        // this thread.
                                        psWin.ShowDialog();
                                        psWin = null; // 重複起動の防止のために利用している変数で、プロセス情報クラスでは無い null初期化
                                        //エラーをクリア
                                        mDispErrCode = AppConst.ErrCode.NoError; // エラー(禁止ワードやスパム等)クリアでメニューを閉じやすくするため
                                    }
                                }
                                catch (Exception e)
                                {
                                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ErrorDispThread Invoke " + e.ToString());
                                }
                            }));
                        }
                    }

                    // The 100 ms sleep sets the polling interval and limits how long shutdown
                    // waits after mErrorDispThreadEnd is set, unless a dialog is still open.
                    Thread.Sleep(100);
                }
                catch (Exception e)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".DispError " + e.Message);
                }
            }
        }

        /// <summary>
        /// mDispErrCodeと連携する画面へのエラー結果表示
        /// </summary>
        /// <param name="errCode"></param>
        public void DispError(AppConst.ErrCode errCode, AppConst.ErrCase errCase)
        {
            // Maps the raw code through CommonProc.ToDisplayErrCode and stores it in mDispErrCode,
            // which ErrorDispThread polls. An error code is also copied into mPsInfoErrDisp and
            // marked incomplete. NoError or Warning completes the shared info and updates the
            // server-error flag only when the last code kept there is Err1000, Err1001 or Err1002;
            // otherwise the flag changes only for the GetMyInfo case.
            AppConst.ErrCode tempErrCode = CommonProc.ToDisplayErrCode(errCode, errCase);
            mDispErrCode = tempErrCode;

            switch (tempErrCode)
            {
                case AppConst.ErrCode.NoError:
                case AppConst.ErrCode.Warning:
                    // mPsInfoErrDisp.mDispErrCode is not reset here, so it keeps the last error
                    // even after clearing. Example: after Err1001 and then NoError, the flag goes
                    // off and the info is marked complete. A later Warning takes the same branch
                    // but leaves the flag, because SetServerErrDevelopingFlg ignores Warning.
                    switch (mPsInfoErrDisp.mDispErrCode)
                    {
                        //致命的な通信エラー表示中ならば解除
                        case AppConst.ErrCode.Err1000:
                        case AppConst.ErrCode.Err1001:
                        case AppConst.ErrCode.Err1002:
                            //UI起動中のエラーフラグ変化
                            SetServerErrDevelopingFlg(mDispErrCode);
                            mPsInfoErrDisp.mCompleteFlg = true;
                            break;
                        //上記以外はExecTweetResultでメッセージリセットフラグ切替えのため
                        default:
                            if (errCase == AppConst.ErrCase.GetMyInfo)
                            {
                                SetServerErrDevelopingFlg(mDispErrCode);
                            }
                            break;
                    }
                    break;
                default:
                    // Each new error overwrites the code in the shared info and reopens it with
                    // mCompleteFlg set to false.
                    mPsInfoErrDisp.mDispErrCode = mDispErrCode;
                    mPsInfoErrDisp.mCompleteFlg = false;
                    break;
            } 
        }

        /// <summary>
        /// サーバー異常による開発中表記が出力中であるかのフラグ
        /// </summary>
        /// <param name="errCode"></param>
        public void SetServerErrDevelopingFlg(AppConst.ErrCode errCode)
        {
            // Err1000, Err1003 and Err1100 turn the flag on and NoError turns it off; every other
            // code, Warning included, leaves it unchanged. ErrorDispThread reads the flag to skip
            // repeated Err1000 dialogs.
            switch (errCode)
            {
                    //致命的なシステムエラー表示中ならばフラグオン
                case AppConst.ErrCode.Err1000:
                case AppConst.ErrCode.Err1003:
                case AppConst.ErrCode.Err1100:
                mServerErrDevelopingFlg = true;
                break;
                    //上記以外はメッセージリセット
                case AppConst.ErrCode.NoError:
                    mServerErrDevelopingFlg = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// TwitterUIウィンドウの位置とサイズを設定する
        /// </summary>
        private void SetWindowPosAndSize()
        {
            // Runs synchronously on the UI thread and does nothing unless both tweet windows
            // exist. It shows them owned by this window and sets them to Normal. It then sizes
            // them around mSvRect inside the working area of the screen that contains (0,0),
            // corrects them with SetWindowPos for the extended frame, and records the final
            // location with DecideWindowLocation.
            Dispatcher.Invoke(new Action(delegate()
            {
                try
                {
                    AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + ".SetWindowPosAndSize call");

                    if (mTweetDispWin == null || mTweetPostWin == null)
                    {
                        return;
                    }

                    // for HiDPI >>>
                    mTweetDispWin.InitWindowLocation();
                    // Both windows reset their stored location before the new layout is computed.
                    mTweetPostWin.InitWindowLocation();
                    // for HiDPI <<<

                    Show();
                    // WPF refuses an owner window that has never been shown, so this window is
                    // shown briefly, assigned as owner and hidden again once both child windows
                    // are visible.
                    mTweetPostWin.Owner = this;
                    mTweetDispWin.Owner = this;
                    mTweetPostWin.Show();
                    mTweetDispWin.Show();
                    Hide();

                    mTweetPostWin.WindowState = System.Windows.WindowState.Normal;
                    mTweetDispWin.WindowState = System.Windows.WindowState.Normal;

                    //ワークエリアの取得
                    System.Drawing.Point pos = new System.Drawing.Point(0, 0);
                    // Working area of the monitor that contains the point (0,0), which leaves out
                    // the taskbar. Both tweet windows are sized against it.
                    int screenWorkHeight = System.Windows.Forms.Screen.GetWorkingArea(pos).Height;
                    int screenWorkWidth = System.Windows.Forms.Screen.GetWorkingArea(pos).Width;

                    // for HiDPI >>>
                    mTweetPostWin.SizeToContent = SizeToContent.Manual;
                    //投稿ウィンドウのサイズ設定
                    mTweetPostWin.Width = mSvRect.Width;
                    // The post window fills the space below SV. Example: a work height of 1040 and
                    // an SV height of 613 give 427. If the result is below
                    // TWEET_POST_WIN_MIN_HEIGHT, or is not smaller than the work height, the
                    // minimum height is used.
                    mTweetPostWin.Height = screenWorkHeight - mSvRect.Height;
                    if (mTweetPostWin.Height < AppConst.TWEET_POST_WIN_MIN_HEIGHT || mTweetPostWin.Height >= screenWorkHeight)
                    {
                        mTweetPostWin.Height = AppConst.TWEET_POST_WIN_MIN_HEIGHT;
                    }
                    // The post window sits directly under SV and is left-aligned with it.
                    mTweetPostWin.Top = mSvRect.Top + mSvRect.Height;
                    mTweetPostWin.Left = mSvRect.Left;

                    //表示ウィンドウのサイズ設定
                    mTweetDispWin.Height = screenWorkHeight;
                    // The display window spans the full work height from SV's top and starts at
                    // SV's right edge. Example: an SV area at 0,0 that is 1036 wide, on a
                    // 1920-wide working area, gives Left 1036 and Width 884.
                    mTweetDispWin.Top = mSvRect.Top;
                    mTweetDispWin.Left = mSvRect.Left + mSvRect.Width;
                    //ワイプデザイン時は左・上座標を補正する
                    if (CommonProc.ContainsSVVersion("3.21", ""))
                    {
                        // The _SV321 layout shifts both windows 6 right and 6 down, which is half
                        // of the 12 taken off SV's size in SetSvWindowInfoCallback.
                        mTweetPostWin.Top += 6;
                        mTweetPostWin.Left += 6;

                        mTweetDispWin.Top += 6;
                        mTweetDispWin.Left += 6;
                    }
                    mTweetDispWin.Width = screenWorkWidth - mSvRect.Width;
                    // for HiDPI <<<

                    mTweetPostWin.ResizeControl();

                    // width and height receive the extended frame size from GetAeroExtendedSize
                    // and are overwritten for the second window below.
                    int width = 0;
                    int height = 0;

                    // for HiDPI >>>
                    //表示ブロックまわり作業
                    CommonProc.GetAeroExtendedSize(new WindowInteropHelper(mTweetDispWin).Handle, ref width, ref height);
                    IntPtr prio = new WindowInteropHelper(mTweetDispWin).Handle;
                    // Moves the window by half the frame size and shrinks its width by the whole
                    // frame width, with HWND_TOP z-order and no activation. Example: a frame width
                    // of 16 moves Left 8 to the right and takes 16 off the width. The height is
                    // the full work height, and a false return is only logged.
                    bool ret = WinApi.SetWindowPos(prio, WinApi.HWND_TOP, (int)(mTweetDispWin.Left + width / 2.0), (int)(mTweetDispWin.Top + height / 2.0), (int)(mTweetDispWin.Width - width), screenWorkHeight, SWP_NOACTIVATE);
                    if (ret == false)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + "ツイート表示画面 SetWindowPos失敗");
                    }

                    //投稿ブロックまわり作業
                    CommonProc.GetAeroExtendedSize(new WindowInteropHelper(mTweetPostWin).Handle, ref width, ref height);
                    prio = new WindowInteropHelper(mTweetPostWin).Handle;
                    // The post window keeps SV's width and loses the frame height from its own
                    // height. A false return is only logged.
                    ret = WinApi.SetWindowPos(prio, WinApi.HWND_TOP, (int)(mTweetPostWin.Left + width / 2.0), (int)(mTweetPostWin.Top + height / 2.0), (int)mSvRect.Width, (int)(mTweetPostWin.Height - height), SWP_NOACTIVATE);
                    if (ret == false)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + "ツイート投稿画面 SetWindowPos失敗");
                    }
                    // for HiDPI <<<


                    // for HiDPI >>>
                    mTweetDispWin.DecideWindowLocation(mTweetDispWin.Left, mTweetDispWin.Top);
                    // Records each window's final position after the SetWindowPos corrections.
                    mTweetPostWin.DecideWindowLocation(mTweetPostWin.Left, mTweetPostWin.Top);
                    // for HiDPI <<<

                }
                catch (Exception e)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SetWindowPosAndSize " + e.ToString());
                }
            }));
        }

        /// <summary>
        /// TwitterUIウィンドウを最大化する。最小化状態だったら通常に戻す
        /// </summary>
        /// <param name="svRedraw"></param>
        private void MaximizeWindow(bool svRedraw)
        {

            // Does nothing unless both tweet windows exist. It restores minimized windows and
            // their owned windows to Normal, raises them once when mNeedDispTopLevel is set, hands
            // focus to SV with svRedraw and resumes the display window's auto-scroll.
            if (mTweetPostWin != null && mTweetDispWin != null)
            {
                //最小化の場合は元の状態に戻す
                if (mTweetPostWin.WindowState != System.Windows.WindowState.Normal)
                {
                    mTweetPostWin.WindowState = System.Windows.WindowState.Normal;
                }
                if (mTweetDispWin.WindowState != System.Windows.WindowState.Normal)
                {
                    mTweetDispWin.WindowState = System.Windows.WindowState.Normal;
                }
                foreach (System.Windows.Window ownedWin in mTweetPostWin.OwnedWindows)
                {
                    ownedWin.WindowState = System.Windows.WindowState.Normal;
                }
                foreach (System.Windows.Window ownedWin in mTweetDispWin.OwnedWindows)
                {
                    ownedWin.WindowState = System.Windows.WindowState.Normal;
                }

                // mNeedDispTopLevel is set by ShowUICallback(true) and by MinimizeWindow. The
                // raise below runs once after each of those, and later Maximized reports skip it.
                if (mNeedDispTopLevel == true)
                {
                    Show();
                    mTweetPostWin.Owner = this;
                    mTweetDispWin.Owner = this;

                    // Turning Topmost on around Show and off right after brings the window above
                    // the others without leaving it permanently topmost. The post window is raised
                    // first, then the display window.
                    mTweetPostWin.Topmost = true;
                    mTweetPostWin.Show();
                    mTweetPostWin.Topmost = false;
                    mTweetDispWin.Topmost = true;
                    mTweetDispWin.Show();
                    mTweetDispWin.Topmost = false;
                    Hide();

                    mNeedDispTopLevel = false;
                }

                // Focus goes back to SV after the windows are raised, with svRedraw passed to the
                // focus call on TwitterAPControl.
                TwitterAPControl.GetInstance().SetFocusToSmartVision(svRedraw);

                //ツイートタブの自動更新が再開するように
                if (mTweetDispWin != null)
                {
                    mTweetDispWin.SetAutoScroll(true);
                }
            }
        }

        /// <summary>
        /// 登録したおすすめを削除
        /// </summary>
        private void DeleteReservedRecommend()
        {
            // Withdraws every recommendation registered in this session through
            // TwManagerRecommend.Destroy. Entries whose removal fails stay in the list and are
            // tried again on the next call from LoginAccount or EndSmartVisionCallback.
            try
            {
                TwManagerRecommend mgr = TwManagerRecommend.GetInstance();
                // Walking backwards keeps the remaining indexes valid while successful entries are
                // removed. Example: with entries 0, 1 and 2, removing 2 and then 1 leaves index 0
                // where it was.
                for (int i = mReservedRecommendInfoList.Count - 1; i >= 0; --i)
                {
                    ReserveRecommendEntity info = mReservedRecommendInfoList[i];
                    AppConst.ErrCode ec = mgr.Destroy(info.screenName, info.tweetId);
                    if (ec != AppConst.ErrCode.NoError)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error, ec.ToString());
                    }
                    else
                    {
                        // ReserveRecommendEntity does not override Equals, so Remove compares by
                        // reference and removes exactly this entry.
                        mReservedRecommendInfoList.Remove(info);
                    }
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".DeleteReservedRecommend " + e.Message);
            }
        }
        #region イベントハンドラ
        /// <summary>
        /// ウィンドウのLoadedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Startup sequence: it starts the error-dialog and disk-check threads, hooks this
            // window's message loop, registers the callbacks with TwitterAPControl, subscribes to
            // power events, starts TwitterAPControl and loads the saved scene search conditions.
            // The window is hidden at the end even when a step failed.
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".Window_Loaded ▼Start▼");
                //エラーダイアログ制御スレッド実行
                mErrorDispThread = new Thread(new ThreadStart(ErrorDispThread));
                // Neither thread is marked as a background thread, so each keeps running until
                // Window_Closed sets its end flag and joins it.
                mErrorDispThread.Start();

                //空き容量確認スレッド
                mDiskFreeSpaceChkThread = new Thread(new ThreadStart(DiskFreeSpaceChkThread));
                mDiskFreeSpaceChkThread.Start();

                // The handle exists once the window has loaded. From here on WndHookProc sees
                // every message for this window, and WindowHandle reads mSource.
                mSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                mSource.AddHook(new HwndSourceHook(WndHookProc));

                //TwitterAPに、画面側の関数を登録
                TwitterAPControl twitterAPControl = TwitterAPControl.GetInstance();
                // All callbacks are registered before twitterAPControl.Start is called below.
                twitterAPControl.RegNotifySVStatus(SetSvStatus);
                twitterAPControl.RegChangeUIWindowStatus(SetSvWindowInfoCallback);
                twitterAPControl.RegNotifyCandidateProgram(SetTargetProgramListCallback);
                twitterAPControl.RegResetUI(ClearTweetCallback);
                twitterAPControl.RegReviseTime(SetTimeCallback);
                twitterAPControl.RegShowTwitterAP(ShowUICallback);
                twitterAPControl.RegNotifyTweetUpdate(UpdateTweetCallback);
                twitterAPControl.RegNotifyEndSmartVision(EndSmartVisionCallback);
                twitterAPControl.RegNotifyReserveProgram(SetReserveResult);
                twitterAPControl.RegNotifySVWindowMode(SetSvWindowModeCallback);
                twitterAPControl.RegNotifyChannelChange(ChangeCurrentChannelCallback); 
                twitterAPControl.RegNotifyChannelInfo(UpdateChannelInfoCallback);
                twitterAPControl.RegNotifyPlayStatusChange(ChangePlayStatusCallback);
                twitterAPControl.RegNotifyChangeShowTab(ChangeShowTabCallback);

                Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

                twitterAPControl.Start();

                SettingInfo.ConfigData configData = new SettingInfo.ConfigData();
                SettingInfo.GetInstance().GetConfigData(ref configData);

                // Restores the scene search conditions that UpdateSceneSearchConfig saved. The
                // run-state fields keep their defaults.
                mSceneSearchState.keyword = configData.keyword;
                mSceneSearchState.lookType = configData.lookType;
                mSceneSearchState.recDateType = configData.recDateType;
                mSceneSearchState.genreType = configData.genreType;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".Window_Loaded " + ex.Message);
            }
            finally
            {
                AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".Window_Loaded ▲End▲");
            }
            // Runs after the finally block, so the main window is hidden whether loading succeeded
            // or failed. It is shown only briefly, when owners are assigned.
            Hide();

            //開発者用テストハーネス(起動引数 /test)はメインウィンドウと共に表示する
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "/test") > 0)
            {
                // Index 0 of GetCommandLineArgs is the program itself, so only a /test argument at
                // position 1 or later opens the test window.
                new TwitterTest(this).Show();
            }
        }

        /// <summary>
        /// ディスク空き容量確認
        /// </summary>
        private void DiskFreeSpaceChkThread()
        {
            // Compares the free space on the system drive with 300 MB, 314,572,800 bytes, every 10
            // seconds. Low readings are counted up to AppConst.DISK_FULL_RETRY_COUNT, and the next
            // low reading after that sets App.IsDiskFull, shows a message and closes the tweet UI.
            // A normal reading resets the count and, once after a confirmed shortage, shows a
            // recovery message.
            App.IsDiskFull = false;
            App.DispRecoverDiskFullMsg = false;
            while (!mDiskFreeSpaceChkThreadEnd)
            {
                try
                {
                    // ドライブ情報による容量取得
                    string diskPath = Environment.GetEnvironmentVariable("SystemDrive");
                    // SystemDrive is a value such as "C:", and its first character is the drive
                    // letter that DriveInfo accepts.
                    string diskDrive = diskPath.Substring(0, 1); // ドライブ名取得(先頭の「C」を取得)
                    DriveInfo driveInfo = new DriveInfo(diskDrive);
                    if (driveInfo.TotalFreeSpace < 300 * 1024 * 1024L) //容量 300M
                    {
                        // Example: with a retry count of 3, readings 1 to 3 only log, and the
                        // fourth consecutive low reading, about 30 seconds after the first,
                        // confirms the shortage.
                        if (mDiskFullRetryCnt < AppConst.DISK_FULL_RETRY_COUNT)
                        {
                            mDiskFullRetryCnt += 1;
                            AppLog.OutLog(AppLog.LogLevel.Info, string.Format("<<<DiskFull検出 Retry:{0}回目, 空き容量:{1}KB>>>", mDiskFullRetryCnt, driveInfo.TotalFreeSpace / 1024L));
                        }
                        else
                        {
                            // The shortage is confirmed only once; later low readings find
                            // IsDiskFull already set and do nothing.
                            if (!App.IsDiskFull)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Info, string.Format("<<<DiskFull検出確定(Retry上限) 空き容量:{0}KB>>>", driveInfo.TotalFreeSpace / 1024L));
                                App.IsDiskFull = true;
                                // Invoke keeps this thread waiting until the ten-second message
                                // closes, and the UI is then shut down in a second Invoke.
                                if (mTweetDispWin != null)
                                {
                                    this.Dispatcher.Invoke(new Action(delegate()
                                    {
                                        // エラー
                                        AutoHideMessageWindow win = new AutoHideMessageWindow(
                                            Properties.Resources.Err0008,   // ディスク空き容量不足表示メッセージ
                                            10                       // 10秒後に表示終了
                                        );
                                        win.Owner = mTweetDispWin;
                                        win.Topmost = true;
                                        win.ShowDialog();
                                    }));
                                }
                                //保持待機中の制御を終了
                                App.IsWaitEndControl = true;
                                // IsWaitEndControl is set before the windows close.
                                // ShowUICallback(false) then drops both windows, so
                                // CloseOtherWindow finds nothing visible and only ends the tweet
                                // UI.
                                this.Dispatcher.Invoke(new Action(delegate()
                                {
                                    //TWITTERウィンドウを閉じる
                                    ShowUICallback(false);
                                    //他方のウィンドウも閉じる
                                    CloseOtherWindow(WindowKind.TweetDisp);
                                }));
                            }
                        }
                    }
                    else
                    {
                        // Any normal reading resets the consecutive count, so the low readings
                        // must follow one another without a break to confirm a shortage.
                        if (mDiskFullRetryCnt > 0)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Info, string.Format("<<<DiskFull解除, 空き容量:{0}KB>>>", driveInfo.TotalFreeSpace / 1024L));
                            mDiskFullRetryCnt = 0;
                        }
                        // This method sets App.IsDiskFull back to false only when the thread
                        // starts, so DispRecoverDiskFullMsg limits the recovery message to once
                        // per thread run.
                        if (App.IsDiskFull && !App.DispRecoverDiskFullMsg)
                        {
                            this.Dispatcher.Invoke(new Action(delegate()
                            {
                                // エラー
                                AutoHideMessageWindow win = new AutoHideMessageWindow(
                                    Properties.Resources.Err0009,   // ディスク空き容量不足回復メッセージ
                                    10                       // 10秒後に表示終了
                                );
                                win.Owner = mTweetDispWin;
                                win.ShowDialog();
                            }));
                            App.DispRecoverDiskFullMsg = true;
                        }
                    }
                    // 5秒スリープ
                    Thread.Sleep(5 * 1000);
                    // The 10-second wait is split into two halves with a check in between, so
                    // after the end flag is set, shutdown waits about 5 seconds at most for this
                    // thread.
                    if (mDiskFreeSpaceChkThreadEnd)
                    {
                        // 終了フラグが立っていたらスリープせずに終了
                        break;
                    }
                    // Exceptions in the loop are swallowed, and the loop continues with the next
                    // check.
                    Thread.Sleep(5 * 1000);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// ウィンドウハンドルのコールバック関数
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndHookProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //全ての処理を自分で行う
            handled = true;
            // Every message starts out marked as handled. While App.IsDiskFull is set, every
            // message is dropped here with handled still true, WM_CLOSE and WM_ENDSESSION
            // included.
            if (App.IsDiskFull)
            {
                // ディスク空き容量不足時スルー
                return IntPtr.Zero;
            }

            try
            {
                // Cases that leave handled true keep WPF from processing the message. Only the
                // default case and the first close or session-end message pass the message on.
                switch (msg)
                {
                    case WM_CLOSE:
                    case WM_ENDSESSION:
                        if (msg == WM_CLOSE)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + " WM_CLOSE受信");
                        }
                        else
                        {
                            AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + " WM_ENDSESSION受信");
                        }
                        // The shutdown path runs once. mIsEndProcessed sends later close or
                        // session-end messages to the else branch, where handled stays true and
                        // the message is swallowed.
                        if (mIsEndProcessed == false)
                        {
                            //20180410フリーズ
                            App.isShutdownProcStart = true;

                            //Twitterにフォーカスがない場合OnClosedが呼ばれない為WindowsShutdown判定をここでも行う
                            mIsEndProcessed = true;
                            // Setting handled to false lets the close or session end continue
                            // through normal processing after the cleanup below.
                            handled = false;

                            // UI teardown runs before TwitterAPControl.End, so the windows are
                            // gone and focus has been handed back first.
                            ShowUICallback(false);
                            TwitterAPControl.GetInstance().End();
                        }
                        else
                        {
                            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + " 終了処理済みなので何もしない");
                        }

                        break;

                    case WM_MSG_ACTIVE_NOTIFY:
                        AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + " SVアクティブ通知Msg受信 wParam=" + wParam.ToString("X"));

                        // With no display window the notice is ignored. This check comes before
                        // the shutdown check.
                        if (mTweetDispWin == null)
                        {
                            break;
                        }
                        if (mIsEndProcessed == true) //SVロックダウン時には基本的に全ての処理を停止
                        {
                            return IntPtr.Zero;
                        }

                        // The high 16 bits of wParam carry the status. Example: wParam 0x00010000
                        // gives 1, and wParam 0x0001 gives 0.
                        int activeNotifyStatus = (int)((int)wParam >> 16);
                        bool forceActive = false;
                        // A non-zero status raises each visible tweet window by turning Topmost on
                        // and off, and sets forceActive only when neither tweet window is already
                        // active. The display window then handles the change, so only one window
                        // decides about focus.
                        if (activeNotifyStatus != 0)
                        {
                            //Twitterウィンドウがアクティブでない場合は
                            if (mTweetDispWin.IsActive == false && mTweetPostWin.IsActive == false)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + " TwitterAPがアクティブでは無いので、SVアクティブを受理");
                                forceActive = true;
                            }

                            //Twitter表示画面がVisble == Trueの場合に強制アクティブ
                            if (mTweetDispWin.IsVisible == true)
                            {
                                //強制アクティブ
                                mTweetDispWin.Topmost = true;
                                mTweetDispWin.Topmost = false;
                            }
                            if (mTweetPostWin.IsVisible == true)
                            {
                                //強制アクティブ
                                mTweetPostWin.Topmost = true;
                                mTweetPostWin.Topmost = false;
                            }
                        }

                        //ウィンドウ間でフォーカスの取り合いを防ぐため、メインウィンドウで処理
                        mTweetDispWin.ChangeSVActive(forceActive);

                        break;
                    //Beがセットしたメッセージのリターンはここに来ます
                    case WM_COPYDATA:
                    // These messages are logged with wParam and lParam and then parsed by
                    // TwitterAPControl, with handled left true.
                    case WM_MSG_SV_NOTIFY1:
                    case WM_MSG_SV_NOTIFY2:
                    case WM_MSG_SV_NOTIFY3:
                        AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + " Msg受信 ID=" + msg.ToString() + " wParam=" + wParam.ToString("X") + " lParam=" + lParam.ToString("X"));

                        TwitterAPControl.GetInstance().ParseWindowsMessage(msg, wParam, lParam);
                        break;

                    case WM_APP:
                    case WM_MSG_SV_REQUEST:
                        // Parsed the same way, without the log line.
                        TwitterAPControl.GetInstance().ParseWindowsMessage(msg, wParam, lParam);
                        break;

                    case WM_HIDEN_CONTROLLER_NOTIFY:
                        AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + " リモコン制御Msg受信 lParam=" + lParam.ToString("X"));

                        if (mIsEndProcessed == true) //SVロックダウン時には基本的に全ての処理を停止
                        {
                            return IntPtr.Zero;
                        }

                        // Only wParam 0 with Escape in lParam, while the display window is active,
                        // closes its sub-menu. Every other controller message is swallowed.
                        if (
                               (int)wParam == 0
                            && (int)lParam == VK_ESCAPE
                            && mTweetDispWin.IsActive == true
                           )
                        {
                            //ESC押下でツイートメニュー等を閉じる(Visibility.Hiddenに設定)
                            mTweetDispWin.OnClickSubMenu();
                            break;
                        }
                        break;

                    default:
                        // Messages not listed above go on to normal WPF processing.
                        handled = false;
                        break;
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".WndHookProc " + e.Message);
            }

            // Every path returns zero.
            return IntPtr.Zero;
        }

        /// <summary>
        /// ウィンドウ破棄時のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Detaches the static power event handler and stops both worker threads, waiting for
            // each one while the UI queue keeps running.
            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".Window_Closed() [IN]");

            // SystemEvents is static, so a subscription left in place would keep this window
            // referenced and call it after it had closed.
            Microsoft.Win32.SystemEvents.PowerModeChanged -= new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

            // With the code cleared and the shared info marked complete, ErrorDispThread finds
            // nothing to show on its last passes.
            mDispErrCode = AppConst.ErrCode.NoError;
            mPsInfoErrDisp.mCompleteFlg = true;
            mErrorDispThreadEnd = true;
            if (mErrorDispThread != null)
            {
                // The thread may be waiting in Dispatcher.Invoke for this UI thread, so it is
                // joined through JoinWithDispatch rather than a plain Join.
                JoinWithDispatch(mErrorDispThread);
            }

            //空き容量確認スレッド終了
            mDiskFreeSpaceChkThreadEnd = true;
            if (mDiskFreeSpaceChkThread != null)
            {
                JoinWithDispatch(mDiskFreeSpaceChkThread);
            }

            AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".Window_Closed() [OUT]");
        }

        /// <summary>
        /// スレッド終了待ち(待機中もUIスレッドのキューを処理する)
        /// </summary>
        /// <param name="thread"></param>
        private void JoinWithDispatch(Thread thread)
        {
            // Joins in 100 ms steps. Between steps it synchronously runs an empty
            // Background-priority item, which makes the dispatcher first process pending work of
            // higher priority, such as a worker thread's Invoke. A plain Join on the UI thread
            // would block that Invoke, and both threads would wait forever.
            while (!thread.Join(100))
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate() { }));
            }
        }

        /// <summary>
        /// ウィンドウアクティブ時のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Activated(object sender, EventArgs e)
        {
            // Activation of the hidden main window is passed on to the display window, unless
            // shutdown has started.
            AppLog.OutLog(AppLog.LogLevel.Debug, "メインウィンドウ アクティブ化");
            if (mIsEndProcessed) //SVロックダウン時には基本的に全ての処理を停止
            {
                return;
            }

            if (mTweetDispWin != null)
            {
                mTweetDispWin.Activate();
            }
        }

        /// <summary>
        /// サスペンド/レジューム通知共通処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Suspend is passed to TwitterAPControl.Suspend. Resume first clears any displayed
            // error with DispError(NoError), which can also reset the server-error flag, and then
            // calls TwitterAPControl.Resume. Other modes are ignored.
            try
            {
                switch (e.Mode)
                {
                    case Microsoft.Win32.PowerModes.Suspend:
                        AppLog.OutLog(AppLog.LogLevel.Info, "サスペンドを検知");
                        twitterAPforSV.Control.TwitterAPControl.GetInstance().Suspend();
                        break;
                    case Microsoft.Win32.PowerModes.Resume:
                        AppLog.OutLog(AppLog.LogLevel.Info, "レジュームを検知");
                        //ERR_SYS_014のエラー表示を解除
                        DispError(AppConst.ErrCode.NoError, AppConst.ErrCase.UpdateTweet);
                        twitterAPforSV.Control.TwitterAPControl twitterAPControl = twitterAPforSV.Control.TwitterAPControl.GetInstance();
                        twitterAPControl.Resume();
                        break;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SystemEvents_PowerModeChanged " + ex.ToString());
            }
        }

        /// <summary>
        /// シーン検索の結果を破棄し、次のシーン検索を再実行する状態にする
        /// </summary>
        public void ClearSceneSearchState()
        {
            // Resets the scene search to no keyword and to All for look type, recording date and
            // genre, stops the search state, and saves these cleared conditions through
            // UpdateSceneSearchConfig.
            try
            {
                //シーン検索条件を初期化する
                mSceneSearchState.isSearching = false;
                mSceneSearchState.keyword = string.Empty;
                mSceneSearchState.lookType = SettingInfo.LookType.All;
                mSceneSearchState.recDateType = SettingInfo.RecordDateType.All;
                mSceneSearchState.genreType = SettingInfo.GenreType.All;

                //シーン検索条件の更新
                UpdateSceneSearchConfig();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".ClearSceneSearchState " + ex.ToString());
            }
        }

        /// <summary>
        /// シーン検索条件の更新
        /// </summary>
        public void UpdateSceneSearchConfig()
        {
            // Reads the whole config, replaces the four scene search fields with the values in
            // mSceneSearchState, writes the config back and saves it. Window_Loaded reads the same
            // four fields back at start.
            try
            {
                SettingInfo settingInfo = SettingInfo.GetInstance();

                SettingInfo.ConfigData configData = new SettingInfo.ConfigData();
                settingInfo.GetConfigData(ref configData);

                //シーン検索条件の更新
                configData.keyword = mSceneSearchState.keyword;
                configData.lookType = mSceneSearchState.lookType;
                configData.recDateType = mSceneSearchState.recDateType;
                configData.genreType = mSceneSearchState.genreType;
                settingInfo.SetConfigData(ref configData);

                //シーン検索条件を保存
                settingInfo.Save();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".UpdateSceneSearchConfig " + ex.ToString());
            }
        }

        /// <summary>
        /// シーン検索結果を破棄する
        /// </summary>
        public void DeleteSceneSearchResult()
        {
            // Asks TwManagerRecTweetSearch to remove its search result. The conditions in
            // mSceneSearchState are left unchanged, and failures are only logged.
            try
            {
                twitterAPforSV.Model.TwManagerRecTweetSearch.GetInstance().RemoveSearchResult();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".DeleteSceneSearchResult " + ex.ToString());
            }
        }
        #endregion

    }
}
