/*
 * Sets up the application process at startup and holds process-wide state for other code.
 * OnStartup takes a named mutex to detect a second instance, turns on log tracing from a registry
 * value, sets the allowed TLS versions and records whether the hardware supports super-long
 * recording. Static flags for disk-full, the recovery message and waiting for end control are
 * shared through static properties. Unhandled UI exceptions and Windows session end are logged,
 * and OnExit closes the log only when tracing was started.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Windows;
using twitterAPforSV.Common;
using twitterAPforSV.Properties;
using Microsoft.Win32;
using System.Threading;
using System.Net;

namespace twitterAPforSV
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Without a "Global\" prefix, Windows puts this mutex name in the session-local namespace,
        /// so the single-instance check applies per logon session.
        /// </summary>
        public const string PROCESS_START_MUTEX_NAME = "TwitterAPforSV_ProcessStart";

        private bool mIsLogTrace = false;

        /// <summary>
        /// Kept in a field so the owned mutex stays referenced while the process runs, keeping the
        /// name taken.
        /// </summary>
        private Mutex mAppProcessStartMutex;

        // *************
        // shutdownメソッド実行処理移行判定フラグ
        // *************
        public static bool isShutdownProcStart = false;
        // スーパーロングのハードサポート有無
        private static bool mIsSupportedSLong = false;

        // ディスクフルフラグ
        private static bool mIsDiskFull = false;

        // ディスクフル復帰時メッセージ表示済フラグ
        private static bool mDispRecoverDiskFullMsg = false;

        // 終了処理が終わるまで待ち状態ならtrue
        private static bool mIsWaitEndControl = false;

#region プロパティ

        /// <summary>
        /// Read-only outside this class; false until OnStartup's hardware check succeeds.
        /// </summary>
        public static bool IsSupportedSLong
        {
            get { return mIsSupportedSLong; }
        }

        public static bool IsDiskFull
        {
            get { return mIsDiskFull; }
            set { mIsDiskFull = value; }
        }

        public static bool DispRecoverDiskFullMsg
        {
            get { return mDispRecoverDiskFullMsg; }
            set { mDispRecoverDiskFullMsg = value; }
        }

        public static bool IsWaitEndControl
        {
            get { return mIsWaitEndControl; }
            set { mIsWaitEndControl = value; }
        }
#endregion

        /// <summary>
        /// e.Handled is left false, so after logging the exception still follows WPF's default
        /// unhandled path.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // ログ出力
            string msg = string.Format("未処理例外キャッチ：{0}\n{1}", twitterAPforSV.Properties.Resources.Err0001, e.Exception.Message);
            AppLog.OutLog(AppLog.LogLevel.Error, msg);
            AppLog.OutLog(AppLog.LogLevel.Debug, e.Exception.ToString());
        }


        /// <summary>
        /// アプリケーション開始時処理
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // 多重起動禁止
                bool createNew;
                // initiallyOwned is true, so the first instance both creates and owns the mutex;
                // createNew is false when another process already made it.
                mAppProcessStartMutex = new System.Threading.Mutex(true, PROCESS_START_MUTEX_NAME, out createNew);
                if (!createNew)
                {
                    Shutdown();
                }

                // ログトレース実行有無の取得
                mIsLogTrace = false;
                object logTrace = CommonProc.GetRegistryValue(Microsoft.Win32.Registry.LocalMachine
                                                                , "SOFTWARE\\Wow6432Node\\CALTETIX\\SmartVision\\LogTrace\\twitterAPforSV"
                                                                , "LogTrace");
                if (logTrace != null)
                {
                    // Any non-zero DWORD turns tracing on; a missing value leaves it off.
                    mIsLogTrace = ((int)logTrace != 0)? true : false;
                }

                if (mIsLogTrace)
                {
                    // Logging starts only when tracing is enabled, and OnExit calls End under the
                    // same flag, so Start and End stay paired.
                    AppLog.Start(AppLog.LogLevel.Info);
                    Assembly assemblyInfo = System.Reflection.Assembly.GetEntryAssembly();
                    FileVersionInfo info1 = FileVersionInfo.GetVersionInfo(assemblyInfo.Location);
                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("========== アプリケーション起動（{0}） ==========", info1.FileVersion));
                }

                // TLS1.0/1.1/1.2を利用するよう指定
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "App.OnStartUp " + ex.ToString());
            }

            // A separate try block, so a failure in the block above does not skip the hardware
            // check, and a failure here leaves mIsSupportedSLong false.
            try
            {
                // ハードウェア種別の取得
                string hwType = CommonProc.GetHWType();

                // ハードサポートしているかチェック                
                App.mIsSupportedSLong = CommonProc.IsSupportedSuperLongRec(hwType);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "スーパーロングのサポート有無取得失敗" + ex.ToString());
            }

        }

        /// <summary>
        /// アプリケーション終了時処理
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // ※スタートアップで多重起動防止を行っているため外す処理を削除

            AppLog.OutLog(AppLog.LogLevel.Info, "========== アプリケーション終了 ==========");
            // Matches the guarded AppLog.Start in OnStartup.
            if(mIsLogTrace)
            {
                AppLog.End();
            }
        }

        /// <summary>
        /// Applicationクラスに定義されている終了時イベントハンドラ
        /// </summary>
        private void Application_SessionEnding(object sender, System.Windows.SessionEndingCancelEventArgs e)
        {
            // Errors are swallowed and e.Cancel is not touched, so logging never blocks or cancels
            // the session ending.
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Info, "========== Windowsセッション終了イベント受信 ==========");
            }
            catch
            {

            }
        }
    }
}
