/*
 * Acts as the single control point between the host viewer and the tweet, reservation and climax
 * plugins. The private constructor prepares lists, queues, two named global mutexes and the shared
 * program-info memory, and GetInstance hands out the one instance. Start builds the worker
 * threads, loads settings, registers manager callbacks and then starts the threads. End drains
 * activity, wakes each queue-blocked thread so it can see the exit flag, and joins them.
 * ParseWindowsMessage runs on the message thread and turns host messages into UI callbacks through
 * the WPF dispatcher, or into copied WM_COPYDATA payloads queued for the parse thread.
 */
using twitterAPforSV.Common;
using twitterAPforSV.Model;
using Forms = System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Xml.XPath;
using System.Web;

namespace twitterAPforSV.Control
{
	public partial class TwitterAPControl
	{
		#region 定数
		/// <summary>
		/// タイムシフト再生位置補正間隔
		/// </summary>
		public const uint TIME_SHIFT_REVISE_INTERVAL = 10;

		/// <summary>
		/// ダイレクトメッセージ取得間隔(ORでいかない場合はこれを維持する
		/// </summary>
		public const int DIRECT_MESSAGE_INTERVAL = 5000;	//5秒

		/// <summary>
		/// 可変長データ渡し用の共有メモリ情報
		/// </summary>

		public const uint WM_COPYDATA = 0x004A;
		public const uint WM_USER = 0x0400;

		/// <summary>
		/// Kernel object name; any process that creates or opens a mapping under this same name
		/// reaches the same memory.
		/// </summary>
		public const string CLIMAX_PROGRAM_INFO_COMMON_MEMORY_NAME = "TwitterAP ProgramComMem";

		/// <summary>
		/// Win32 code that GetLastError reports when CreateFileMapping opens a named mapping that
		/// already exists instead of creating it.
		/// </summary>
		private const int ERROR_ALREADY_EXISTS = 183;
		/// <summary>
		/// Opened in the constructor through TwCommon.GetGlobalMutex and closed in the finalizer.
		/// </summary>
		private const string CLIMAX_MUTEX_NAME = "TwitterAP ControlClimaxMutex";     //盛り上り度判定開始・終了関数用安全対策

		/// <summary>
		/// The load loop in Start runs while the counter is &lt;= this value, so settings are read
		/// at most 4 times: one first try plus 3 retries.
		/// </summary>
		private const int NUM_RETRY_LOADSETTING = 3;

        #endregion

        #region インポート
        /// <summary>
        /// SetLastError = true keeps the Win32 error code so that Marshal.GetLastWin32Error can
        /// read it after a failed mapping call.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr CreateFileMapping(UIntPtr hFile, IntPtr lpAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

		[DllImport("kernel32.dll")]
		private static extern void CopyMemory(IntPtr Destination, IntPtr Source ,uint Length);

		/// <summary>
		/// The finalizer unmaps the view before it closes the mapping handle; it releases them in
		/// that order.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

		[DllImport("kernel32.dll")]
		private static extern bool CloseHandle( IntPtr hObject);
        #endregion

        #region メンバー

        private	List<AppData.ChannelData>					mProgramList = new List<AppData.ChannelData>();
		private	List<AppData.RecSearchSvdPlayStatus>		mSvdPlayStatusList = new List<AppData.RecSearchSvdPlayStatus>();
		
		//状態
		private AppConst.SVStatus mActivePlayStatus;
		/// <summary>
		/// These static fields are reassigned by the constructor, so they are reset each time an
		/// instance is built.
		/// </summary>
		private static uint mActiveTuner;
		private	static List<SVStatusInfomation>		mPlayingList;
		private	static List<SVStatusInfomation>		mRecodingList;
		
		//チャンネル
		private SmartVisionChannelList mChannelList;
		private SortedDictionary<uint, string> mSourceNameList;
		private	List<TwitterAPToSV.TwitRsvInfo>					mSVCandidateProgram;	// SVから取得した、
		/// <summary>
		/// Volatile so that reads from other threads see the latest list reference; the constructor
		/// replaces the null with an empty list.
		/// </summary>
		private volatile List<RecTweetSearchReqInfo>		mRecTweetSearchReqInfoList	= null;
		private	SmartVisionChannel					mCurrentChannelInfo			= new SmartVisionChannel();
		private	static SVStatusInfomation 			mCurrentStartPlay 			= null;
		private	static List<SVStatusInfomation>		mStartPlayList;
		private	static List<SVStatusInfomation>		mEndPlayList;
		private	DateTime							mTimeShiftTopReviseTime 	= new DateTime();


		//イベント通知用リスト
		private	Queue<ParseSVMessage.COPYDATASTRUCT>	mCopyDataStructQueue = null;

		//リモート予約を一時的に保存するリスト
		private	Queue<RemoteResultMessageData>		mRemoteResultMessageQueue = null;

		//予約番組保留用キュー
		private Queue<ReserveProgramData> mReserveProgramDataQueue = null;

		private Queue<UInt32> mStopedSearchTweetIDQueue = null;
		private uint mNActMode = 2;
		
		//盛り上り関連
		private List<ClimaxProgramInfo> mClimaxProgramList = new List<ClimaxProgramInfo>();
		private List<ClimaxProgramInfo> mNotifiedProgramList = new List<ClimaxProgramInfo>();
		private List<AppData.ChannelDataForClimax> mAllChannelList = new List<AppData.ChannelDataForClimax>();
		private System.Threading.Timer mUpdatePrgInfoTimer = null;
		/// <summary>
		/// Set to true or false only by message 43041; while true, ParseWindowsMessage drops 43032
		/// size notifications.
		/// </summary>
		private bool mIsBackgroundUIbySV = false;				//「一時的な非アクティブ要求」「一時的な非アクティブ解除要求」で設定されるフラグ
		private Mutex mClimaxMutex = null;
		private Mutex mClimaxCommonMemoryMutex = null;
		/// <summary>
		/// The handle and view pointer stay Zero until a mapping succeeds, and the finalizer
		/// releases each only when it is non-Zero.
		/// </summary>
		private IntPtr mClimaxCommonMemoryHandle = System.IntPtr.Zero;
		private IntPtr mClimaxCommonMemoryPointer = System.IntPtr.Zero;
		/// <summary>
		/// End aborts this thread and replaces it with a fresh one that runs the stop routine.
		/// </summary>
		private Thread mClimaxThread;

		//盛り上り関連
		private List<SettingInfo.HashTag> mViewHashTagList = new List<SettingInfo.HashTag>();
		#endregion

		#region コンストラクタ、デストラクタ
		/// <summary>
		/// Private, so only GetInstance builds the object. Collections and queues are created
		/// first, then the settings and manager instances, then both global mutexes. The shared
		/// memory is set up last, once the mutexes exist.
		/// </summary>
		private TwitterAPControl()
		{
			//ログ
			AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".TwitterAPControl" + " コンストラクタ ▼Start▼");

			//状態初期化
			mActivePlayStatus = AppConst.SVStatus.Wait;
			mActiveTuner = 0;
			mPlayingList = new List<SVStatusInfomation>();
			mRecodingList = new List<SVStatusInfomation>();

			//チャンネルリスト
            mChannelList = new SmartVisionChannelList();
			mChannelList.dgChannelList		= new SortedDictionary<ulong, SmartVisionChannel>();
			mChannelList.bsChannelList		= new SortedDictionary<ulong, SmartVisionChannel>();
			mChannelList.csChannelList		= new SortedDictionary<ulong, SmartVisionChannel>();

			//盛り上り用初期化
			mClimaxProgramList				= new List<ClimaxProgramInfo>();
			mNotifiedProgramList			= new List<ClimaxProgramInfo>();
			mAllChannelList					= new List<AppData.ChannelDataForClimax>();

			//各リスト初期化
			mRecTweetSearchReqInfoList		= new List<RecTweetSearchReqInfo>();
			mStartPlayList					= new List<SVStatusInfomation>();
			mEndPlayList					= new List<SVStatusInfomation>();
			mWaitStopedIdList				= new List<int>();
			mStopedIdList					= new List<int>();
			mSearchListLock					= new Object();
			mRecordEndWait					= new List<RecordEndInfo>();

			// Maps numeric source codes to display labels; two different codes share the same CS
			// label.
			mSourceNameList = new SortedDictionary<uint, string>();
			{
				mSourceNameList.Add(13, "地上デジタル");
				mSourceNameList.Add(10, "BS");
				mSourceNameList.Add(11, "CS");
				mSourceNameList.Add(12, "CS");
			}

			//キュー初期化
			mRemoteResultMessageQueue = new Queue<RemoteResultMessageData>();

            //番組情報リスト初期化
			mCopyDataStructQueue = new Queue<ParseSVMessage.COPYDATASTRUCT>();

			//リモート予約保留キュー初期化
			mReserveProgramDataQueue = new Queue<ReserveProgramData>();

			//スレッド数調整用のキュー初期化
			mStopedSearchTweetIDQueue = new Queue<UInt32>();

			//各プラグインインスタンス生成
			mTwitterAPToSV = new TwitterAPToSV();

			AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".TwitterAPControl" + " call ~SettingInfo()");
			SettingInfo settingInfo = SettingInfo.GetInstance();

			AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".TwitterAPControl" + " call ~TwManagerRoot()");
			mTwManagerRoot = TwManagerRoot.GetInstance();

			AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".TwitterAPControl" + " 盛り上り判定用Mutex生成");
			// The second argument is false, as it is for the shared-memory mutex below.
			mClimaxMutex = TwCommon.GetGlobalMutex(CLIMAX_MUTEX_NAME, false);

			AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".TwitterAPControl" + " 共有メモリアクセス用Mutex生成");
			mClimaxCommonMemoryMutex = TwCommon.GetGlobalMutex("TwitterAP CommMemMutex", false);

			CreateMemoryProgramInfo();

			AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".TwitterAPControl" + " コンストラクタ ▲End▲");
		}

		/// <summary>
		/// Runs on the finalizer thread. Each resource is checked and then reset to Zero or null,
		/// so nothing is released twice even if this code runs again.
		/// </summary>
		~TwitterAPControl()
		{
			if (mClimaxCommonMemoryPointer != System.IntPtr.Zero)
			{
				UnmapViewOfFile(mClimaxCommonMemoryPointer);
				mClimaxCommonMemoryPointer = System.IntPtr.Zero;
			}

			if (mClimaxCommonMemoryHandle != System.IntPtr.Zero)
			{
				CloseHandle(mClimaxCommonMemoryHandle);
				mClimaxCommonMemoryHandle = System.IntPtr.Zero;
			}
			
			if (mClimaxMutex != null)
			{
				mClimaxMutex.Close();
				mClimaxMutex = null;
			}

			if (mClimaxCommonMemoryMutex != null)
			{
				mClimaxCommonMemoryMutex.Close();
				mClimaxCommonMemoryMutex = null;
			}
		}

		//シングルトンパターン
		public static TwitterAPControl GetInstance()
		{
			// Lazy creation: if the constructor throws, mObj stays null, the error is logged and
			// null is returned. Callers must therefore handle null, and the next call tries
			// construction again.
			try
			{
				if (mObj == null)
				{
					mObj = new TwitterAPControl();
				}
				return mObj;
			}
			catch (Exception ex)
			{
				twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error,
					"TwitterAPControl.GetInstance()で例外発生をchatchしました。 " + ex.Message);
				return null;
			}
		}
        #endregion

		#region メソッド
		/// <summary>
		/// Returns the live list itself, so callers see and share later changes to it.
		/// </summary>
		public bool IsBackgroundUIbySV { get { return mIsBackgroundUIbySV; } }
		public List<AppData.RecSearchSvdPlayStatus> GetSvdPlayStatus { get { return mSvdPlayStatusList; } }

		//コールバック登録
		public void RegShowTwitterAP(ShowTwitterAP func) { mShowTwitterAP = func; }
		/// <summary>
		/// Each Reg method replaces any earlier callback. mChangeUIWindowStatus and
		/// mNotifySVWindowMode are invoked without a null check, so they must be registered before
		/// window messages arrive.
		/// </summary>
		public void RegChangeUIWindowStatus(ChangeUIWindowStatus func) { mChangeUIWindowStatus = func; }
		public void RegNotifySVWindowMode(NotifySVWindowMode func) { mNotifySVWindowMode = func; }
		public void RegNotifySVStatus(NotifySVStatus func) { mNotifySVStatus = func; }
		public void RegResetUI(ResetUI func) { mResetUI = func; }
		public void RegReviseTime(ReviseTime func) { mReviseTime = func; }
		public void RegNotifyCandidateProgram(NotifyCandidateProgram func) { mNotifyCandidateProgram = func; }
		public void RegNotifyReserveProgram(NotifyReserveProgram func) { mNotifyReserveProgram = func; }
		public void RegNotifyTweetUpdate(NotifyTweetUpdate func) { mNotifyTweetUpdate = func; }
		public void RegNotifyEndSmartVision(NotifyEndSmartVision func) { mNotifyEndSmartVision = func; }
		public void RegNotifyChannelInfo(NotifyChannelInfo func) { mNotifyChannelInfo = func; }
		public void RegNotifyChannelChange(NotifyChannelChange func) { mNotifyChannelChange = func; }
		public void RegNotifyPlayStatusChange(NotifyPlayStatusChange func) { mNotifyPlayStatusChange = func; }
		public void RegNotifyChangeShowTab(NotifyChangeShowTab func) { mNotifyChangeShowTab = func; }

		//■メイン：スレッド生成
		public void Start()
			{
			AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".Start" + " ");
			// Threads are created inside the try but started in finally. If settings loading or
			// plugin setup throws, the workers still start and climax detection still begins.
			try
			{
			
				// Cleared before the threads exist; End sets it to true before it wakes and joins
				// them, and ParseWindowsMessage ignores messages while it is set.
				mThreadExitFlag = false;
				//イベント通知スレッド再開
				if (mCopyDataStructQueue != null)
				{
					// The constructor always creates these queues, so each of these threads is
					// normally created.
					mParseMessageThread = new Thread(ParseMessageThread);
				}
				//リモート予約一時保存リストスレッドを再開
				if (mRemoteResultMessageQueue != null)
				{
					mRemoteResultMessageThread = new Thread(RemoteResultMessageThread);
				}
				//予約番組保留リストスレッド再開
				if (mReserveProgramDataQueue != null)
				{
					mReserveProgramThread = new Thread(ReserveProgramThread);
				}
				//時刻補正スレッド再開
				mReviseTimeThread = new Thread(ReviseTimeThread);

				//各プラグインの初期化
				mTwitterAPToSV.Init();

				//データ保存フォルダのパーミッション設定
				SettingInfo settingInfo = SettingInfo.GetInstance();
				mTwitterAPToSV.ChangeFolderSecurityAndTakeOwnership(settingInfo.AppDataFolder, true);
				mTwitterAPToSV.ChangeFolderSecurityAndTakeOwnership(settingInfo.AppDataFolder, false);

				//設定情報読み込み
				int loadSettingRetry;
				AppConst.ErrCode err;
				// The settings mutex is held for every load attempt and for the backup, and the
				// using block releases it even if Load throws.
				using (new SettingInfoMutex())
				{
					// Stops at the first NoError and writes a backup only then. If all 4 attempts
					// fail, no backup is made and Start continues with whatever state Load left
					// behind.
					for (loadSettingRetry = 0; loadSettingRetry <= NUM_RETRY_LOADSETTING; loadSettingRetry++)
					{
						err = settingInfo.Load();
						
						//読み込み結果が正常ならbreak
						if(err == AppConst.ErrCode.NoError)
						{
							AppLog.OutLog(AppLog.LogLevel.Info, "◎設定読み込みが正常終了（バックアップファイル保存実行）");
							
							//バックアップファイル保存
							settingInfo.BackUp();
							break;
						}
					}
				}
				
				//番組表設定ファイル読み込み
				UpdateChannelList();

				//プラグインの各機能に関する通知処理関数の登録
				//録画設定关联
				mTwManagerRoot.RemoteReserveRegistNotifyFunction(HandlerRemoteReserveProcess, HandlerReserveRecodingRemote);
				//録画結果取得
				mTwManagerRoot.RegistNotifyFunction(HandlerTwitterUpdate, HandlerStopedTweet);
				//ツイート件数設定
				mTwManagerRoot.RegistNotifySetTweetCnt(SetTweetCntToVideo);
				// Handlers are registered before RemoteReserveStart, so notifications raised once
				// it starts already have receivers.
				mTwManagerRoot.RemoteReserveStart();

				uint uiNActEffect = mTwitterAPToSV.GetNonActiveEffect();
				AppLog.OutLog(AppLog.LogLevel.Info, string.Format("彩設定終了 彩プラス設定={0} 設定有無={1}", uiNActEffect, SettingInfo.GetInstance().GetirodoriSetting()));

				// The mode change to 0 happens only when the plugin reports 1 and the stored flag
				// is true. The flag is then cleared and saved whatever the outcome, so one set
				// flag causes at most one change.
				if( uiNActEffect == 1 && SettingInfo.GetInstance().GetirodoriSetting() )
					mTwitterAPToSV.NotifyChangeNActMode( 0 );

				SettingInfo.GetInstance().SetirodoriSetting(false);
				SettingInfo.GetInstance().Save();

				//SVバージョンによりランキングチャンネル対象かを判定
				mIsRankChannel = CommonProc.ContainsSVVersion("3.14", "");

			}
			catch (Exception ex)
			{
				AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".Start()で例外発生をchatchしました。  " + ex.ToString());
			}
			finally
			{

				// A separate try keeps a failed thread start from escaping the finally. Threads
				// start in this order: parse, time revise, remote result, reserve. After them,
				// JudgeClimaxDetectStartOrStop begins climax detection.
				try
				{
					//イベント通知スレッド再開
					if (mParseMessageThread != null)
					{
						// The empty while loop spins until the thread is running, so Start does
						// not move to the next thread before this one is alive.
						mParseMessageThread.Start();
						while (!mParseMessageThread.IsAlive) ;
					}
					//時刻補正スレッド再開
					if (mReviseTimeThread != null)
					{
						mReviseTimeThread.Start();
						while (!mReviseTimeThread.IsAlive) ;
					}
					//リモート予約一時保存リストスレッドを再開
					if (mRemoteResultMessageThread != null)
					{
						mRemoteResultMessageThread.Start();
						while (!mRemoteResultMessageThread.IsAlive) ;
					}
					//予約番組保留リストスレッド再開
					if (mReserveProgramThread != null)
					{
						mReserveProgramThread.Start();
						while (!mReserveProgramThread.IsAlive) ;
					}

					//盛り上り判定開始
					JudgeClimaxDetectStartOrStop(false, false);

				}
				catch (Exception ex)
				{
					AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".Startの例外処理内 " + ex.ToString());
				}


			}
		}

		//■メイン：スレッド終了
		public void End()
		{
			// Cleanup order matters: wait for activity, stop remote reservation, set the exit
			// flag, wake and join the threads, handle the climax thread, and only then terminate
			// the plugin.
			try
			{
				AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".End ▽start▽");

				// Rankで通知変更途中で終了した場合は通知を変更しておく
				if (mIsRankChannel && mRankChannelState != SettingInfo.RankState.NoRegist)
				{
					// The rank state is forced to Stopped and written to the settings file under
					// the settings mutex.
					mRankChannelState = SettingInfo.RankState.Stopped;
					using (new SettingInfoMutex())
					{
						SettingInfo.GetInstance().InitRankChannelFile(mRankChannelState);
					}
				}

				//録画中かを確認する。
				if (mRecodingList.Count() > 0 || mPlayingList.Count() > 0)
				{
					AppLog.OutLog(AppLog.LogLevel.Debug, "検索完了待機");

					// Polls once a second for at most 30 seconds. Shutdown goes on after that even
					// if recordings or playback remain in the lists.
					for (int loopCnt = 0; loopCnt < 30; loopCnt++)
					{
						if (!(mRecodingList.Count() > 0 || mPlayingList.Count() > 0))
							break;

						System.Threading.Thread.Sleep(1000);
					}
				}

				// リモート予約停止
				mTwManagerRoot.RemoteReserveStop();

				//検索結果のリストを削除
				TwManagerRecTweetSearch.GetInstance().RemoveSearchResult();

				AppLog.OutLog(AppLog.LogLevel.Info, string.Format(" End() 停止待ち ▽Start(要求ID:{0})", 0));
				// Waits for tweet searches with request ID 0; the returned ID is only logged.
				int iStopID = WaitForStopedSearchTweet(0, false /*終了時には考慮しない*/);
				AppLog.OutLog(AppLog.LogLevel.Info, string.Format(" End() 停止待ち △End  (応答ID:{0})", iStopID));

				//スレッド終了フラグをセットする
				mThreadExitFlag = true;

				//スレッドの終了待ち
				if (mReviseTimeThread != null)
				{
					// This thread gets no pulse, so it must notice mThreadExitFlag on its own
					// before Join returns.
					mReviseTimeThread.Join();
				}
				if (mRemoteResultMessageThread != null)
				{
					// Monitor.PulseAll requires owning the lock. The pulse wakes the thread
					// waiting on this queue so it rechecks the exit flag; without it, Join could
					// block forever.
					Monitor.Enter(mRemoteResultMessageQueue);
					Monitor.PulseAll(mRemoteResultMessageQueue);
					Monitor.Exit(mRemoteResultMessageQueue);
					mRemoteResultMessageThread.Join();
				}
				if (mReserveProgramThread != null)
				{
					Monitor.Enter(mReserveProgramDataQueue);
					Monitor.PulseAll(mReserveProgramDataQueue);
					Monitor.Exit(mReserveProgramDataQueue);
					mReserveProgramThread.Join();
				}

				if (mParseMessageThread != null)
				{
					// Same wake-up as above, but Join is limited to 10 seconds. On timeout only a
					// log line is written and shutdown continues.
					Monitor.Enter(mCopyDataStructQueue);
					Monitor.PulseAll(mCopyDataStructQueue);
					Monitor.Exit(mCopyDataStructQueue);
					
					// 何らかの原因でスレッドが終了しない場合があるため、10秒待っても終了しなければログを出す
					if(!mParseMessageThread.Join(10000))
					{
						AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".End mParseMessageThread join timeout");
					}
				}
				
				// 盛り上りスレッドは、PCの状態によって終了するまでに長い時間がかかる場合がある
				// スレッドの終了にかかった時間の分だけ、アプリの終了も待たされるという状態はあまり嬉しくない
				// そのため、スレッドの終了を待たずに最低限の終了関数だけ呼ぶ
				int loopCount = 0;
				// Any exception from Abort, Start or Join is caught and discarded, so the plugin
				// Term below still runs.
				try
				{
					if(mClimaxThread != null)
					{
						mClimaxThread.Abort();
						mClimaxThread = null;
						mClimaxThread = new Thread(ClimaxDetectStartOrStopThread);

						// The count is boxed because Thread.Start with a parameter takes an
						// object; the replacement thread runs the stop routine and is joined.
						object par = loopCount;
						mClimaxThread.Start(par);
						mClimaxThread.Join();
				   }
				}
				catch(Exception ex)
				{
					ex.ToString();
				}
				
				// After Term the field is null. The window-message branches that use it return
				// early because mThreadExitFlag is already true.
				if (mTwitterAPToSV != null)
				{
					mTwitterAPToSV.Term();
					mTwitterAPToSV = null;
				}

			    //log
				AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".End △end△");
				
				//必要かどうかはわからないが、End()に余裕を待たせる事で レジストリにアプリケーション設定が書き込まれなかった問題が解消できるかどうか。。。
				System.Threading.Thread.Sleep(10);

			}
			catch (Exception) { }
		}


		//=======================================================
		//Windowメッセージ受信
		//=======================================================
		public void ParseWindowsMessage(int msg, IntPtr wParam, IntPtr lParam)
		{
			//■■■■■■SVウィンドウ関連■■■■■■
			if ((msg == 43032) 
					|| (msg == 43033)
					|| (msg == 43041)
					)
			{
				// Ignored once End has set the exit flag, which also keeps mTwitterAPToSV from
				// being used after Term.
				if (mThreadExitFlag) return;

				uint dwParam = (uint)wParam.ToInt32();
				// SVウィンドウサイズ取得
				System.Windows.Point min, max;
				// The rectangle is fetched once and captured by every UI callback below.
				mTwitterAPToSV.GetSVWindowRect(out min, out max);
								
				if (msg == 43033)
				{
					AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseWindowsMessage" + " 10ft/2ft切替え通知 wParam[1:10ft]= " + dwParam.ToString());
					// 43033 first goes down the restore path (dwParam 0). The raw wParam is read
					// again further down to choose the display mode.
					dwParam = 0;	// 通常サイズ扱い
				}
				else if (msg == 43041)
				{
					// A wParam of 1 is mapped to the minimize path (1) and sets the background
					// flag; any other value is mapped to the maximize path (2) and clears it.
					if (dwParam == 1)
					{
						AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseWindowsMessage" + " 一時的な非アクティブ要求");
						dwParam = 1;
						mIsBackgroundUIbySV = true;	// SVからの変更
					}
					else
					{
						AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseWindowsMessage" + " 一時的な非アクティブ解除要求");
						dwParam = 2;
						mIsBackgroundUIbySV = false;	// SVからの変更
					}
				}
				else
				{
					AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseWindowsMessage" + " SVウィンドウサイズ種別変更通知 wParam[0:RSTORE, 1:MIN, 2:MAX]=" + dwParam.ToString());

					if (lParam.ToInt32() != 0)
					{
						// lParam packs width in the low 16 bits and height in the high 16 bits.
						// For example, 0x02D00500 gives width 0x500 = 1280 and height 0x2D0 = 720.
						// The size is only logged.
						uint dwWidth = ((uint)lParam.ToInt32() & 0xFFFF);
						uint dwHeight = ((uint)lParam.ToInt32() >> 16) & 0xFFFF;

						System.Windows.Point svSize = new System.Windows.Point(dwWidth, dwHeight);
						AppLog.OutLog(AppLog.LogLevel.Info, string.Format("SVサイズ(from通知Msg)＝({0},{1})", svSize.X, svSize.Y));

					}
				}

				// 43041 itself still passes here, because it is the message that changes the flag.
				if (mIsBackgroundUIbySV)
				{
					// SVから一時的非アクティブ指示が出ている間は、サイズ変更通知を無視する
					if (msg == 43032)
					{
						return;
					}
				}

				// Values 0 and 2 both send Maximized and 1 sends Minimized. A 43032 with any other
				// wParam reaches no callback.
				if (dwParam == 0)
				{
					AppLog.OutLog(AppLog.LogLevel.Info, string.Format("call SetSvWindowInfoCallback(" + "SVCTL_SIZE_RESTORED)"));

					// Dispatcher.Invoke is synchronous, so message handling waits until the UI
					// thread has run the callback.
					System.Windows.Application.Current.Dispatcher.Invoke(() => mChangeUIWindowStatus(Forms.FormWindowState.Maximized, min, max));
					
				}

				if (dwParam == 1)
				{
					AppLog.OutLog(AppLog.LogLevel.Info, string.Format("call SetSvWindowInfoCallback(" + "SVCTL_SIZE_MINIMIZED)"));
					System.Windows.Application.Current.Dispatcher.Invoke(() => mChangeUIWindowStatus(Forms.FormWindowState.Minimized, min, max));
				}

				if (dwParam == 2)
				{
					AppLog.OutLog(AppLog.LogLevel.Info, string.Format("call SetSvWindowInfoCallback(" + "SVCTL_SIZE_MAXIMIZED)"));
					System.Windows.Application.Current.Dispatcher.Invoke(() => mChangeUIWindowStatus(Forms.FormWindowState.Maximized, min, max));
				}



				//画面切替
				if (msg == 43033)
				{
					// dwParam was overwritten above, so wParam is read again. 2 selects TwoFeet, 1
					// selects TenFeet, and any other value sends no notification.
					dwParam = (uint)wParam.ToInt32();

					//10FT/2FT切替えコールバック関数を呼ぶ
					AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseWindowsMessage" + " SV表示モード変更(2ft、10ft)");

					if (dwParam == 2)
					{
						System.Windows.Application.Current.Dispatcher.Invoke(()	//Dispatcherのスレッドアフィニティに処理を委ねる
							=> mNotifySVWindowMode(AppConst.SVWindowMode.TwoFeet));
					}
					

					if (dwParam == 1)
					{
						System.Windows.Application.Current.Dispatcher.Invoke(() => mNotifySVWindowMode(AppConst.SVWindowMode.TenFeet));
					}
				}

				return;
			}

			//■■■■■■ラッパー経由でトースト表示(SETTOAST)■■■■■■
			if (msg == 43440)
			{
				if (mThreadExitFlag) return;

				uint id = (uint)wParam.ToInt32();
				uint kind = (uint)lParam.ToInt32();

				// The toast is raised with the id and kind taken directly from wParam and lParam.
				NotifyToastEvent(id, kind, 5);

				return;
			}

			//■■■■■■盛り上り度判定からのイベント■■■■■■
			if (msg == 32768)
			{
				if (mThreadExitFlag) return;

				// The whole wParam is passed on as the climax dialog result.
				uint notifyInfo = (uint)wParam.ToInt32();
				NotifyClimaxDialogResult(notifyInfo);

				return;
			}

			//■■■■■■番組表/マイリスト向け■■■■■■
			if (msg != WM_COPYDATA) return;

			// The sender's buffer is valid only while this message is handled, so the payload is
			// copied before it is queued for the parse thread.
			try
			{
				//COPYDATASTRUCT構造体に変換する
				ParseSVMessage.COPYDATASTRUCT copyData = new ParseSVMessage.COPYDATASTRUCT();
				ParseSVMessage.COPYDATASTRUCT copyDataStock = new ParseSVMessage.COPYDATASTRUCT();

				copyData = (ParseSVMessage.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(ParseSVMessage.COPYDATASTRUCT));
				// The status is the high word of dwData; for example, 0x00030001 gives 3. It is
				// only logged here, and dwData goes into the queue unchanged.
				uint pStatus = (copyData.dwData >> 16) & 0xffff;

				//解析メッセージ受信
				AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseWindowsMessage" + " WM_COPYDATA status=" + pStatus.ToString());
				AppLog.OutLog(AppLog.LogLevel.Info, GetType().FullName + ".ParseWindowsMessage" + " mCopyDataStructQueue.Count=" + mCopyDataStructQueue.Count().ToString());

				//dwDataは変更ないのでそのまま
				copyDataStock.dwData = copyData.dwData;
				if (copyData.cbData != 0)
				{
					//バトンパスされてデータは参照できなくなるので、データ用バッファを生成してコピー
					byte[] bytetmp = new byte[copyData.cbData];
					// Data is copied from the sender into a managed array and then into a new
					// HGlobal block. Nothing here frees that block; it travels with the queued
					// struct.
					Marshal.Copy(copyData.lpData, bytetmp, 0, (int)copyData.cbData);
					copyDataStock.cbData = copyData.cbData;
					copyDataStock.lpData = Marshal.AllocHGlobal((int)copyData.cbData);
					Marshal.Copy(bytetmp, 0, copyDataStock.lpData, (int)copyData.cbData);
				}
				else
				{
					//NULL設定してとくに何もしない
					copyDataStock.cbData = 0;
					// An empty payload is queued with a Zero pointer and length 0.
					copyDataStock.lpData = IntPtr.Zero;
				}

				try
				{
					// The item is enqueued and pulsed under the queue's monitor, which wakes the
					// waiting parse thread. The finally releases the lock even if Enqueue throws.
					Monitor.Enter(mCopyDataStructQueue);
					//キューに詰める
					mCopyDataStructQueue.Enqueue(copyDataStock);
					Monitor.PulseAll(mCopyDataStructQueue);

				}
				catch { throw; }
				finally { Monitor.Exit(mCopyDataStructQueue); }
			}

			catch (Exception ex)
			{
				// Failures are logged and not rethrown, so the message is dropped and the caller's
				// message handling goes on.
				AppLog.OutLog(AppLog.LogLevel.Error,
							  GetType().FullName + ".ParseWindowsMessage()で例外発生をchatchしました。  " + ex.Message);
			}
		}

		#region その他
		//■録画フォルダリスト

		public AppConst.ErrCode GetRecFolderList(out List<string> folderList)
		{

			// Reports NoError whatever the plugin call returns; only the out list carries the
			// result.
			mTwitterAPToSV.GetRecFolderList(out folderList);
			
			return AppConst.ErrCode.NoError;
		}
		#endregion
		#endregion
	}

}
