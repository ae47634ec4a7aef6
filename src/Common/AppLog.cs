/*
 * Buffers log messages in memory and writes them to a daily file from one background thread. Start
 * creates the single instance, whose constructor starts the writer thread, then sets the minimum
 * level and removes old files. OutLog filters messages by level and queues them under a mutex that
 * it shares with the writer. The writer wakes every 100 ms and appends up to 10 queued entries per
 * pass, and End asks it to flush everything and stop. Start must come first, because OutLog and
 * End do nothing while there is no instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.IO;

namespace twitterAPforSV.Common
{
    /// <summary>
    /// ログ書き込み制御クラス
    /// </summary>
    internal class AppLog
    {
        /// <summary>
        /// ログ出力情報
        /// </summary>
        private class LogObject
        {
            /// <summary>
            /// ログ出力プロセスID
            /// </summary>
            public int mProcessId;
            /// <summary>
            /// ログ出力スレッドID
            /// </summary>
            public int mThreadId;
            /// <summary>
            /// ログ出力日時
            /// </summary>
            public DateTime mTime;
            /// <summary>
            /// ログレベル
            /// </summary>
            public LogLevel mLevel;
            /// <summary>
            /// ログ内容
            /// </summary>
            public string mContent;
        }

        /// <summary>
        /// ログレベル(enumのintの値小さいほど情報絞込み度合が低くなり出力される情報量は多くなる)
        /// </summary>
        public enum LogLevel : int
        {
            /// <summary>
            /// デバッグ
            /// </summary>
            Debug = 0,
            /// <summary>
            /// 情報
            /// </summary>
            Info = 1,
            /// <summary>
            /// 警告
            /// </summary>
            Warning = 2,
            /// <summary>
            /// エラー
            /// </summary>
            Error = 3,
            /// <summary>
            /// 致命的
            /// </summary>
            Fatal = 4,
        }

        /// <summary>
        /// スレッド終了待ち最大時間[ms]
        /// </summary>
        private const int LOG_THREAD_TIMEOUT = 1000 * 10;
        /// <summary>
        /// ログ出力まとめ数
        /// </summary>
        private const int ONCE_OUT_COUNT = 10;
        /// <summary>
        /// 削除対象とするログの経過日数[日]
        /// </summary>
        private const double DELETE_TARGET_BEFORE_DAYS = 10;
        /// <summary>
        /// 自インスタンス
        /// </summary>
        private static AppLog mObj = null;
        /// <summary>
        /// ログレベル
        /// </summary>
        private AppLog.LogLevel mLogLevel;
        /// <summary>
        /// ログ出力先ディレクトリ
        /// </summary>
        private string mLogDir = string.Empty;
        /// <summary>
        /// ログ出力用スレッド
        /// </summary>
        private Thread mLogOutThread;

        /// <summary>
        /// スレッド処理終了指示
        /// </summary>
        private static volatile bool mThreadEnd;
        /// <summary>
        /// ログ出力データリスト
        /// </summary>
        private List<LogObject> mLogList = new List<LogObject>();
        /// <summary>
        /// ローカル排他制御用
        /// </summary>
        private Mutex mLocalMutex;

        /// <summary>
        /// プロセスID
        /// </summary>
        private int mProcessId;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private AppLog()
        {
            // The process ID is stored in every entry, but a written line holds only the time,
            // thread ID, level and content.
            mProcessId = Process.GetCurrentProcess().Id;
            // The writer thread creates this directory only when it has something to write, so on
            // a first run DeleteOldLogs at Start finds no directory and deletes nothing.
            mLogDir = CommonProc.CmnAppData() + "\\" + "CALTETIX\\TwitterAPforSV" + "\\" + "Log";
            // An unnamed Mutex, so it only coordinates access to mLogList among the threads of
            // this process.
            mLocalMutex = new Mutex();
            mThreadEnd = false;
            // A thread created this way is a foreground thread, and its loop exits only after
            // mThreadEnd is set, so the process keeps running until End is called.
            mLogOutThread = new Thread(new ThreadStart(LogOutThread));
            mLogOutThread.Start();
        }

        /// <summary>
        /// ログ出力スレッド
        /// </summary>
        private void LogOutThread()
        {
            // Set on the first pass after mThreadEnd is seen. That pass writes the whole queue and
            // the pass after it breaks out, so the final flush happens once.
            bool lastThreadOut = false;
            while (true)
            {
                try
                {

                    // スリープ
                    Thread.Sleep(100);

                    // 処理完了チェック
                    if (mThreadEnd)
                    {
                        // 最後にもう一回だけ出力してから終了
                        if (lastThreadOut)
                        {
                            break;
                        }

                        lastThreadOut = true;
                    }

                    // 排他制御
                    if (mLocalMutex.WaitOne())
                    {
                        // 無ければ何もしない
                        if (mLogList.Count == 0)
                        {
                            // The mutex must be released before continue, because a missed
                            // ReleaseMutex would make every OutLogProc call from other threads
                            // wait forever.
                            mLocalMutex.ReleaseMutex();
                            continue;
                        }

                        // ログ出力先ディレクトリを作る
                        try
                        {
                            // CreateDirectory does nothing when the directory already exists. If
                            // it fails, the entries stay queued and are tried again on the next
                            // pass.
                            System.IO.Directory.CreateDirectory(mLogDir);
                        }
                        catch
                        {
                            mLocalMutex.ReleaseMutex();
                            continue;
                        }

                        try
                        {
                            // ログファイル名生成
                            using (StreamWriter sw = new System.IO.StreamWriter(MakeLogFileName(), true))
                            {
                                // ログ出力できるだけ出力する
                                int outCnt = ONCE_OUT_COUNT;
                                // A normal pass writes at most ONCE_OUT_COUNT entries, so with the
                                // 100 ms sleep the steady rate is at most about 100 entries per
                                // second. The final pass writes everything that is left.
                                if (lastThreadOut)
                                {
                                    outCnt = mLogList.Count;
                                }
                                for (int i = 0; i < outCnt; i++)
                                {
                                    if (mLogList.Count == 0)
                                    {
                                        break;
                                    }
                                    // Each line has the date and time with milliseconds, "thID:"
                                    // with the managed thread ID, the level name in parentheses,
                                    // and then the message. Entries are taken from the front of
                                    // the list, so they are written in the order they were queued.
                                    sw.WriteLine("{0} thID:{1} ({2}): {3}",
                                        mLogList[0].mTime.ToString("yyyy/MM/dd HH:mm:ss.fff"),
                                        mLogList[0].mThreadId, mLogList[0].mLevel.ToString(), mLogList[0].mContent);
                                    // An entry is removed only after its WriteLine returns, so a
                                    // WriteLine that throws leaves that entry at the front for the
                                    // next pass.
                                    mLogList.RemoveAt(0);
                                }
                                sw.Close();
                                sw.Dispose();
                            }
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            // Released in finally, so a failed file open still frees the queue for
                            // OutLogProc.
                            mLocalMutex.ReleaseMutex();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        private void EndProc()
        {
            try
            {
            // The flag makes the writer do its final flush, and Join waits up to
            // LOG_THREAD_TIMEOUT, which is 10,000 ms.
            mThreadEnd = true;
            if (mLogOutThread.Join(LOG_THREAD_TIMEOUT))
            {
                mLogOutThread.Abort();
            }
            }
            catch
            {
                // スレッド停止時のエラーは握りつぶす
            }
            finally
            {
                try
                {
                // Once the mutex is closed, WaitOne in OutLogProc throws ObjectDisposedException,
                // which its outer catch swallows, so messages logged after End are dropped. mObj
                // stays set, so a later Start returns at once and does not restart logging.
                mLocalMutex.Close();
            }
                catch
                {
                    // スレッド停止時のエラーは握りつぶす
                }
            }
        }

        /// <summary>
        /// ログ出力実処理
        /// </summary>
        /// <param name="level">ログレベル</param>
        /// <param name="msg">ログメッセージ</param>
        private void OutLogProc(AppLog.LogLevel level, string msg)
        {
            // Levels are compared by int value. With Info (1) configured, Debug (0) is discarded
            // and Warning (2) is queued.
            try
            {
                // テンポラリ
                if (level < mLogLevel)
                {
                    return;
                }

                // ログデータ保管
                LogObject lo = new LogObject();
                lo.mProcessId = mProcessId;
                lo.mThreadId = Thread.CurrentThread.ManagedThreadId;
                // The time is taken when the message is queued, not when it is written, so the
                // timestamp can come 100 ms or more before the write.
                lo.mTime = DateTime.Now;
                lo.mLevel = level;
                lo.mContent = msg;
                // WaitOne with no timeout blocks until the writer releases the mutex, so a caller
                // may wait for a whole write pass to finish.
                if (mLocalMutex.WaitOne() == false)
                {
                    return;
                }
                try
                {
                    mLogList.Add(lo);
                }
                catch (ObjectDisposedException odEx)
                {
                    // ログ出力終了済ではエラーは停止する
                }
                catch (Exception ex)
                {
                    // ログ出力終了済ではエラーは停止する
                }
                finally
                {
                    mLocalMutex.ReleaseMutex();
                }
            }
            catch
            {
                // ログの出力処理ください強制終了しないように握りつぶす
            }
        }

        /// <summary>
        /// ログファイル名作成
        /// </summary>
        /// <returns>作成したファイル名</returns>
        /// <remarks>
        /// ファイル名はログを出力した日時で決定される　※要望により変更
        /// </remarks>
        private string MakeLogFileName()
        {
            // Called on every write pass, so output moves to a new file when the date changes. An
            // entry queued just before midnight but written after it goes into the next day's file
            // and keeps its earlier timestamp.
            StringBuilder ret = new StringBuilder();
            ret.Append(mLogDir);
            ret.Append(Path.DirectorySeparatorChar);
            ret.Append(DateTime.Now.ToString("yyyyMMdd"));
            ret.Append(".log");

            return ret.ToString();
        }

        /// <summary>
        /// 指定された日付よりも古いログファイル削除
        /// </summary>
        private void DeleteOldLogs()
        {
            try
            {
                // A file's age is judged by its last write time against now minus 10 days, and
                // every file in the directory counts, not only .log files. If the directory is
                // missing, GetFiles throws and the exception is ignored.
                DateTime cmpTime = DateTime.Now.AddDays(-DELETE_TARGET_BEFORE_DAYS);	// 判定用日時
                string[] fileList = Directory.GetFiles(mLogDir);

                foreach (string fileName in fileList)
                {
                    DateTime lastWrite = System.IO.File.GetLastWriteTime(fileName);
                    if (lastWrite.CompareTo(cmpTime) < 0)
                    {
                        try
                        {
                            // A file that cannot be deleted, such as one still held open, is
                            // skipped, and the remaining files are still checked.
                            System.IO.File.Delete(fileName);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }

         #region 外部公開処理

        /// <summary>
        /// ログ出力開始
        /// </summary>
        /// <param name="logLevel">ログレベル</param>
         public static void Start(LogLevel logLevel)
        {
            // A second Start is ignored and keeps the first level. The level is assigned after the
            // constructor has already started the writer thread, which never reads it.
            if (mObj != null)
            {
                return;
            }

            mObj = new AppLog();
            mObj.mLogLevel = logLevel;
            mObj.DeleteOldLogs();
        }

        /// <summary>
        /// ログ出力終了
        /// </summary>
        public static void End()
        {
            if (mObj == null)
            {
                return;
            }

            mObj.EndProc();
        }

        /// <summary>
        /// ログ出力
        /// </summary>
        /// <param name="level">ログレベル</param>
        /// <param name="msg">ログメッセージ</param>
         public static void OutLog(LogLevel level, String msg)
        {
            if (mObj == null)
            {
                return;
            }
            // Checked before the level filter, so while App.IsDiskFull is true every message is
            // dropped without being queued.
            if (App.IsDiskFull)
            {
                return;
            }
            mObj.OutLogProc(level, msg);
        }

        #endregion 外部公開処理
    }
}
