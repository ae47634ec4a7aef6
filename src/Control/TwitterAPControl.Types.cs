/*
 * Holds the shared static state of the partial TwitterAPControl class (callback delegates,
 * cross-thread flags, worker thread handles, ID lists) and the nested types that carry data
 * between SmartVision messages and the tweet side. ParseSVMessage turns a raw pointer into packed
 * interop structs with Marshal.PtrToStructure, then converts them into SVStatusInfomation
 * snapshots or user-facing strings. For remote reservations it sorts per-program results into
 * success, deleted-duplicate and failure groups, orders each group with CompareRsvInfo, shortens
 * names, and joins each non-empty group into one reply message. NotifyClimaxDialogResult holds
 * mClimaxMutex while it prunes dialog-shown entries from mClimaxProgramList and may switch the
 * tweet tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using twitterAPforSV.Common;
using twitterAPforSV.Model;
using System.Security.Cryptography;

namespace twitterAPforSV.Control
{
	public partial class TwitterAPControl
	{
		private static object mSearchListLock = null;
		private static TwitterAPControl mObj;
		private static TwitterAPToSV mTwitterAPToSV;
		private static TwManagerRoot mTwManagerRoot = null;
		private static ShowTwitterAP mShowTwitterAP;
		private static ChangeUIWindowStatus mChangeUIWindowStatus;
		private static NotifySVWindowMode mNotifySVWindowMode;
		private static NotifySVStatus mNotifySVStatus;
		private static ResetUI mResetUI;
		private static ReviseTime mReviseTime;
		private static NotifyCandidateProgram mNotifyCandidateProgram;
		private static NotifyReserveProgram mNotifyReserveProgram;
		private static NotifyTweetUpdate mNotifyTweetUpdate;
		private static NotifyEndSmartVision mNotifyEndSmartVision;
		private static NotifyChannelInfo mNotifyChannelInfo;
		private static NotifyChannelChange mNotifyChannelChange;
		private static NotifySearchKeywordStateCtrl mNotifySearchStateCtrl = null;
		private static NotifyPlayStatusChange mNotifyPlayStatusChange;
		/// <summary>
		/// NotifyClimaxDialogResult invokes this delegate to return the view to Sequential mode
		/// after the watch button is pressed.
		/// </summary>
		private static NotifyChangeShowTab mNotifyChangeShowTab;
		/// <summary>
		/// Volatile because NotifyClimaxDialogResult reads it without a lock while other threads
		/// may set it, so each read sees the latest written value.
		/// </summary>
		private static volatile bool mShowWindowFlag;
		private static volatile bool mThreadExitFlag;
		private static volatile bool mReviseTimeFlag;
		private static volatile bool mResrveBusyeFlag;

		//スレッドハンドル
		private static Thread mReviseTimeThread;
		private static Thread mRemoteResultMessageThread;
		private static Thread mReserveProgramThread;
		private static Thread mParseMessageThread;

		//番組終了停止待ち中状態になった録画ツイッターIDを管理するリスト
		private static List<int> mWaitStopedIdList = null;
		//停止状態になった録画ツイッターIDを管理するリスト
		private static List<int> mStopedIdList = null;
		//録画終了通知監視情報
		private static List<RecordEndInfo> mRecordEndWait = null;

		/// <summary>
		/// Starts in Sequential mode; NotifyClimaxDialogResult compares against Sequential to
		/// decide whether a tab change is needed.
		/// </summary>
		private static volatile AppConst.TweetShowMode mTweetShowMode = AppConst.TweetShowMode.Sequential;
		private static volatile uint mCurrentSourceID;
		private static volatile int mReviseTimeInterval = 60000;      // 日付変更監視間隔（初期値 60 秒）

		// 日付またぎチェック用Timerクラス
		private static System.Threading.Timer mDateChangeTimer = null;

		//起動時フラグ 起動時=true
		private static bool mIsResume = false;

		//スマートビジョン　群放送か確認する
		private static bool mIsRankChannel = true;

		//群放送取得用状態
		private static SettingInfo.RankState mRankChannelState = SettingInfo.RankState.Stanby;

		/// <summary>
		/// Created with the type but not running; elapsed time stays zero until Start is called.
		/// </summary>
		private static System.Diagnostics.Stopwatch mRankStopWatch = new System.Diagnostics.Stopwatch();

		private static int mStopIndex = 0;

		// SmartVisionチャンネル情報
		private class SmartVisionChannelList
		{
			/// <summary>
			/// One SortedDictionary per channel group, each keyed by a UInt64, so enumeration
			/// always runs in ascending key order.
			/// </summary>
			public SortedDictionary<UInt64, SmartVisionChannel> dgChannelList;
			public SortedDictionary<UInt64, SmartVisionChannel> bsChannelList;
			public SortedDictionary<UInt64, SmartVisionChannel> csChannelList;
		}
		/// <summary>
		/// Plain holder for one channel; all numeric fields are UInt32 even where the incoming
		/// message structs carry ushort or byte values.
		/// </summary>
		private class SmartVisionChannel
		{
			public UInt32 sourrceID;
			public UInt32 channleNo;
			public UInt32 presetNo;
			public UInt32 networkID;
			public UInt32 transportStreamID;
			public UInt32 serviceID;
			public String serviceName;
		}

		// SmartVisionステータス情報 open/closeまで保持
		// 初期化/open/close系以外で使用することは考慮外
		private class SVStatusInfomation : ICloneable
		{
			public AppConst.SVStatus status;
			public AppConst.TweetShowMode showMode;
			public int playListID;
			public int saveListID;
			public UInt32 sourceID;
			public UInt32 tunerID;
			public UInt32 serviceID;
			public DateTime sourceStart;
			public DateTime recodingStart;
			public DateTime timeshiftStart;
			public UInt32 totalRecTime;
			public string filePath;
			/// <summary>
			/// MemberwiseClone gives a shallow copy, but every field is a value type or an
			/// immutable string, so the clone shares nothing mutable with the source.
			/// </summary>
			public object Clone()
			{
				return this.MemberwiseClone();
			}
			/// <summary>
			/// Compares every field except playListID and saveListID, so two snapshots that differ
			/// only in list IDs count as equal; a null argument throws NullReferenceException on
			/// the first field access.
			/// </summary>
			public bool IsEqual(SVStatusInfomation info)
			{
				if ((this.status != info.status) ||
					(this.showMode != info.showMode) ||
					(this.sourceID != info.sourceID) ||
					(this.tunerID != info.tunerID) ||
					(this.serviceID != info.serviceID) ||
					(this.sourceStart != info.sourceStart) ||
					(this.recodingStart != info.recodingStart) ||
					(this.timeshiftStart != info.timeshiftStart) ||
					(this.totalRecTime != info.totalRecTime) ||
					(this.filePath != info.filePath))
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Formats the same fields that IsEqual compares as name:value pairs; the two list IDs
			/// are left out here as well.
			/// </summary>
			public string ToStringPram()
			{
				string resultStr = string.Empty;
				resultStr = string.Format(
					"status:{0}, showMode:{1}, sourceID:{2}, tunerID:{3}, serviceID:{4}, sourceStart:{5},recodingStart:{6}, timeshiftStart:{7}, totalRecTime:{8}, filePath:{9}",
					status,
					showMode,
					sourceID,
					tunerID,
					serviceID,
					sourceStart,
					recodingStart,
					timeshiftStart,
					totalRecTime,
					filePath);
				return resultStr;
			}
		}

		// 予約リクエスト依頼パラメータ
		private struct CommonProgramData
		{
			public uint sourceID;
			public uint serviceID;
			public uint eventID;
			public uint discriminationID;
		}
		private class ReserveProgramData
		{
			public ReserveProcType procType;
			public int selectDataIndex;
			public AppData.ReserveMessageParseData parseData;
		}

		// 予約リクエストタイプ
		private enum ReserveProcType
		{
			/// <summary>
			/// Later members take the next values, so Search is 1 and SearchAndReserve is 2.
			/// </summary>
			Reserve = 0,
			Search,
			SearchAndReserve,
		}

		// リモート予約→ツイート依頼パラメータ
		private class RemoteResultMessageData
		{
			public string userID;
			public string screenName;
			public string message;
		}

		// 2択ダイアログ通知ステータス
		private enum ToastNotifyStatus
		{
			NoNotify = 0,			// 未通知
			NotifyToast = 1,		// 通知済み（通知エリア）
			DummyNotifyToast = 2,
			ShowDiag = 3,			// 表示済み（ダイアログ）
		}
		/// <summary>
		/// The status field drives cleanup: entries that reach ShowDiag are removed from
		/// mClimaxProgramList when a dialog result arrives.
		/// </summary>
		private class ClimaxProgramInfo
		{
			public AppData.ChannelDataForClimax channelInfo;
			public uint eventID;
			public string eventName;
			public DateTime startTime;
			public uint duration;
			public ToastNotifyStatus status;
			public uint discriminationID;
		}

		// スマートビジョン総合メッセージ構造体定義
        private class ParseSVMessage
        {
			/// <summary>
			/// Mirrors the field order of the Windows COPYDATASTRUCT: a caller-defined tag, a byte
			/// count, and a pointer to the payload.
			/// </summary>
			public struct COPYDATASTRUCT
			{
				public uint dwData;
				public uint cbData;
				public IntPtr lpData;
			}

			// WM_USER
			public const uint TWAP_UI = 0x00000001;
			/// <summary>
			/// Message kinds 0x01–0x0b are consecutive, while the later kinds step by 0x10, so no
			/// two codes in this block are equal.
			/// </summary>
			public const uint TWAP_CHANGE_CHANNELLIST = 0x00000002;
			public const uint TWAP_SV_WINDOW_STATUS = 0x00000003;
			public const uint TWAP_CHANGE_WINDOW_STATUS = 0x00000004;
			public const uint TWAP_PLAY_START = 0x00000005;
			public const uint TWAP_PLAY_STATUS = 0x00000006;
			public const uint TWAP_RECODING = 0x00000007;
			public const uint TWAP_COMPLETE_RECODING = 0x00000008;
			public const uint TWAP_INITIALIZE_ACCOUNT = 0x00000009;
			public const uint TWAP_END_SMARTVISION = 0x0000000a;
			public const uint TWAP_UI_ACTIVE = 0x0000000b;
			public const uint TWAP_ADD_HUSHTAG = 0x00000010;
			public const uint TWAP_CHANGE_TWEET_VIEW = 0x00000020;
			public const uint TWAP_CHANGE_CHANNEL_HUSHTAG = 0x00000030;
			public const uint TWAP_CHANGE_TIMESHIFT_START = 0x00000040;
			public const uint TWAP_SERACH_REQUEST = 0x00000050;
			public const uint TWAP_SEARCH_KEYWORD_REQUEST = 0x00000060;

			// メッセージ文字列長
			const int MSG_TITLE_NAME_LEN = 260;
			/// <summary>
			/// With MSG_TITLE_NAME_LEN these fix the byte sizes of the ByValArray fields; they must
			/// match the sender's layout exactly, or every field after a mismatched array is read
			/// from the wrong offset.
			/// </summary>
			const int MSG_STATION_LEN = 110;
            const int MSG_PATH_LEN = 270;

			/// <summary>
			/// TWAP_START/TWAP_ACTIVE and TWAP_END/TWAP_DEACTIVE share the values 1 and 2, so which
			/// meaning applies depends on the field being read, not on the number.
			/// </summary>
			public const uint TWAP_START = 0x00000001;
			public const uint TWAP_END = 0x00000002;
			public const uint TWAP_ACTIVE = 0x00000001;
			public const uint TWAP_DEACTIVE = 0x00000002;

			/// <summary>
			/// Pack = 1 removes all padding, so offsets are plain running sums: status occupies
			/// bytes 0–3, tunerID byte 4, sourceID bytes 5–6, and titleName starts at byte 7.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Pack = 1)]
			public struct SVMessagePlayStart
			{
				public uint status;
				public byte tunerID;
				public ushort sourceID;
				[MarshalAs(UnmanagedType.ByValArray, SizeConst = MSG_TITLE_NAME_LEN)]
				public byte[] titleName;
				public ushort channelNo;
				public ushort serviceID;
				[MarshalAs(UnmanagedType.ByValArray, SizeConst = MSG_STATION_LEN)]
				public byte[] broadcastingStation;
				public MarshalTool.SYSTEMTIME sourceStart;
				[MarshalAs(UnmanagedType.ByValArray, SizeConst = MSG_PATH_LEN)]
				public byte[] svdFilePath;
			}

			/// <summary>
			/// Same layout as SVMessagePlayStart without the leading status, so every offset is 4
			/// bytes lower: tunerID at 0, sourceID at 1, titleName at 3.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Pack = 1)]
			public struct SVMessageRecoding
			{
				public byte tunerID;
				public ushort sourceID;
				[MarshalAs(UnmanagedType.ByValArray, SizeConst = MSG_TITLE_NAME_LEN)]
				public byte[] titleName;
				public ushort channelNo;
				public ushort serviceID;
				[MarshalAs(UnmanagedType.ByValArray, SizeConst = MSG_STATION_LEN)]
				public byte[] broadcastingStation;
				public MarshalTool.SYSTEMTIME sourceStart;
				[MarshalAs(UnmanagedType.ByValArray, SizeConst = MSG_PATH_LEN)]
				public byte[] svdFilePath;
			}

			/// <summary>
			/// Packed offsets: kind 0, result 4, titleName 8, channelNo 268, serviceID 270,
			/// broadcastingStation 272, sourceStart 382.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Pack = 1)]
			public struct SVMessageReserveComplete
			{
				public uint kind;
				public uint result;
				[MarshalAs(UnmanagedType.ByValArray, SizeConst = MSG_TITLE_NAME_LEN)]
				public byte[] titleName;
				public ushort channelNo;
				public ushort serviceID;
				[MarshalAs(UnmanagedType.ByValArray, SizeConst = MSG_STATION_LEN)]
				public byte[] broadcastingStation;
				public MarshalTool.SYSTEMTIME sourceStart;
			}

			/// <summary>
			/// Copies the packed block at lpData into a managed struct, so lpData must point to a
			/// full SVMessagePlayStart. Only the status, IDs, start time and file path are carried
			/// over. Title, channel and station are read but dropped. List IDs are set to -1, and
			/// recodingStart, timeshiftStart and totalRecTime keep their defaults
			/// (DateTime.MinValue and 0).
			/// </summary>
			public static SVStatusInfomation ToSVStatusInfomationForPlay(IntPtr lpData)
			{
				SVMessagePlayStart svPlayStart = new SVMessagePlayStart();
				svPlayStart = (SVMessagePlayStart)Marshal.PtrToStructure(lpData, typeof(SVMessagePlayStart));

				SVStatusInfomation info = new SVStatusInfomation()
				{
					status = MarshalTool.ToSVStatus(svPlayStart.status),
					showMode = AppConst.TweetShowMode.Sequential,
					playListID = -1,
					saveListID = -1,
					tunerID = svPlayStart.tunerID,
					sourceID = svPlayStart.sourceID,
					serviceID = svPlayStart.serviceID,
					sourceStart = MarshalTool.ToConvertDateTime(svPlayStart.sourceStart),
					filePath = MarshalTool.ToFilePath(svPlayStart.svdFilePath)};

				return info;
			}

			/// <summary>
			/// Same conversion as the play variant, but the status is always Recoding, because this
			/// struct has no status field to read.
			/// </summary>
			public static SVStatusInfomation ToSVStatusInfomationForRecoding(IntPtr lpData)
			{
				SVMessageRecoding svRecoding = new SVMessageRecoding();
				svRecoding = (SVMessageRecoding)Marshal.PtrToStructure(lpData, typeof(SVMessageRecoding));

				SVStatusInfomation info = new SVStatusInfomation()
				{
					status = AppConst.SVStatus.Recoding,
					showMode = AppConst.TweetShowMode.Sequential,
					playListID = -1,
					saveListID = -1,
					tunerID = svRecoding.tunerID,
					sourceID = svRecoding.sourceID,
					serviceID = svRecoding.serviceID,
					sourceStart = MarshalTool.ToConvertDateTime(svRecoding.sourceStart),
					filePath = MarshalTool.ToFilePath(svRecoding.svdFilePath)
				};

				return info;
			}

			/// <summary>
			/// Reads a packed SVMessageReserveComplete; kind is not inspected. Only result 0 counts
			/// as success.
			/// </summary>
			public static Boolean ToSVReserveComplete(IntPtr lpData, ref string message)
            {
				SVMessageReserveComplete sVMessageReserveComplete = new SVMessageReserveComplete();
				sVMessageReserveComplete = (SVMessageReserveComplete)Marshal.PtrToStructure(lpData, typeof(SVMessageReserveComplete));

				DateTime start = MarshalTool.ToConvertDateTime(sVMessageReserveComplete.sourceStart);
				string titleName = MarshalTool.ToString(sVMessageReserveComplete.titleName);

				// Cleared before the check so that a failed result always leaves the caller with
				// an empty string.
				message = "";

				//0は予約成功
				if (sVMessageReserveComplete.result == 0)
				{
					// The start is formatted as month/day and 24-hour time, so the text shows the
					// title and the time the program starts.
					message = "『" + titleName + "』（" + start.ToString("MM/dd HH:mm") + "～）を録画しました。";
					return true;
				}
				else
				{
					return false;
				}
			}

			// 優先度文字列をSV用の値に変換
			public static byte ToSVPriority(string priority)
			{
				// Only these two exact strings map to 1; any other text, including null, yields 0
				// without throwing.
				if (priority == "高" || priority == "優先")
				{
					return 1;
				}
				return 0;
			}

			// 検索予約
			public static string ToRemoteReserveResultMessage(string originalTextMessege)
			{
				AppLog.OutLog(AppLog.LogLevel.Info, "TwitterAPToSV.Control.TwitterAPControl.ParseSVMessage.ToRemoteReserveResultMessage NoCandidate");

				string message = "";
				string messageTemplate = "次のリモート予約に該当する録画可能な番組はありませんでした。『{0}』";

				// Trim throws on a null message, so callers must pass text.
				originalTextMessege = originalTextMessege.Trim();
				// Text up to 50 characters is kept whole; anything longer becomes its first 49
				// characters plus "…", so a 60-character request is shown as 50 characters.
				if (originalTextMessege.Length > 50)
				{
					message = string.Format(messageTemplate, originalTextMessege.Substring(0, 49) + "…");
				}
				else
				{
					message = string.Format(messageTemplate, originalTextMessege);
				}

				return message;
			}

			// 通常予約
			public static void ToRemoteReserveResultMessage(List<TwitterAPToSV.TwitRsvInfo> program, List<TwitterAPToSV.TwitRsvResultInfo> result, string userID, string screenName, string originalTextMessege, out List<RemoteResultMessageData> resultMessageList)
			{
				resultMessageList = new List<RemoteResultMessageData>();

				List<String> successProgram = new List<String>();		// 予約成功
				List<String> deleteProgram = new List<String>();		// 重複予約削除
				List<String> failureProgram = new List<String>();		// 予約失敗
				List<String> overlapProgram = new List<String>();		// 予約失敗の原因

				List<TwitterAPToSV.TwitRsvInfo> successTwitRsvInfo = new List<TwitterAPToSV.TwitRsvInfo>();
				List<TwitterAPToSV.TwitRsvInfo> deleteTwitRsvInfo = new List<TwitterAPToSV.TwitRsvInfo>();
				List<TwitterAPToSV.TwitRsvInfo> failureTwitRsvInfo = new List<TwitterAPToSV.TwitRsvInfo>();
				List<TwitterAPToSV.TwitRsvInfo> overlapTwitRsvInfo = new List<TwitterAPToSV.TwitRsvInfo>();

				for (int i = 0; i < program.Count; i++)
				{
					switch (result[i].dwResult)
					{
						case 0:     // 正常終了
							successTwitRsvInfo.Add(program[i]);
							// dwDeleteCnt bounds the read from stDeleteInfo, so it must not exceed
							// that array's length; the same holds for dwOverlapCnt below.
							for (Int32 j = 0; j < result[i].dwDeleteCnt; j++)
							{
								deleteTwitRsvInfo.Add(result[i].stDeleteInfo[j]);
							}
							break;
						case 2147549184:	// 失敗　重複
							failureTwitRsvInfo.Add(program[i]);
							for (Int32 j = 0; j < result[i].dwOverlapCnt; j++)
							{
								overlapTwitRsvInfo.Add(result[i].stOverlapInfo[j]);
							}
							break;
						case 2148466688:	// 失敗　通知しない
							AppLog.OutLog(AppLog.LogLevel.Info, "TwitterAPToSV.Control.TwitterAPControl.ParseSVMessage.ToRemoteReserveResultMessage 予約に失敗したが通知しない(セーフティネット対策)");
							break;
						default:    // 想定外
							// Width 0 adds no padding, and X8 prints eight uppercase hex digits,
							// so a result of 1 is logged as 00000001.
							string typeOfError = "想定外のエラーを検出しました。({0,0:X8})\r\n";
							string strError = string.Format(typeOfError, result[i].dwResult);
							AppLog.OutLog(AppLog.LogLevel.Error, "TwitterAPToSV.Control.TwitterAPControl.ParseSVMessage.ToRemoteReserveResultMessage " + strError);
							break;
					}
				}

				//========================================
				// ソート
				//========== 予約成功 ==========
				if (successTwitRsvInfo.Count > 1)
				{
					// Sorting is skipped for 0 or 1 items because there is nothing to reorder;
					// List.Sort is not stable, so equal keys may swap.
					successTwitRsvInfo.Sort(CompareRsvInfo);
				}
				//========== 重複予約削除 ==========
				if (deleteTwitRsvInfo.Count > 1)
				{
					deleteTwitRsvInfo.Sort(CompareRsvInfo);
				}
				//========== 予約失敗 ==========
				if (failureTwitRsvInfo.Count > 1)
				{
					failureTwitRsvInfo.Sort(CompareRsvInfo);
				}
				//========== 予約失敗の原因 ==========
				if (overlapTwitRsvInfo.Count > 1)
				{
					overlapTwitRsvInfo.Sort(CompareRsvInfo);
				}


				//========================================
				// 番組名文字列作成
				//========== 予約成功 ==========
				for (int i = 0; i < successTwitRsvInfo.Count; i++)
				{
					string message = "『" + AdjustProgramName(successTwitRsvInfo[i].sCmn.byProgName) + "』";
					successProgram.Add(message);
				}
				//========== 重複予約削除 ==========
				String topMessage = "";
				// Only adjacent duplicates are dropped, so a repeated name is collapsed only when
				// the sort places the copies next to each other. Names are compared after
				// shortening, so two long titles that share their first 14 characters also
				// collapse into one entry.
				for (int i = 0; i < deleteTwitRsvInfo.Count; i++)
				{
					String message = "『" + AdjustProgramName(deleteTwitRsvInfo[i].sCmn.byProgName) + "』";
					if (topMessage.CompareTo(message) != 0)
					{
						deleteProgram.Add(message);
						topMessage = message;
					}
				}
				//========== 予約失敗 ==========
				for (int i = 0; i < failureTwitRsvInfo.Count; i++)
				{
					// Failed programs are not de-duplicated, unlike deleted and overlapping ones.
					string message = "『" + AdjustProgramName(failureTwitRsvInfo[i].sCmn.byProgName) + "』";
					failureProgram.Add(message);
				}
				//========== 予約失敗の原因 ==========
				topMessage = "";
				for (int i = 0; i < overlapTwitRsvInfo.Count; i++)
				{
					string message = "『" + AdjustProgramName(overlapTwitRsvInfo[i].sCmn.byProgName) + "』";
					if (topMessage.CompareTo(message) != 0)
					{
						overlapProgram.Add(message);
						topMessage = message;
					}
				}

				//========================================
				//========== メッセージ作成 ==========
				//========== 予約成功 ==========
				if (successProgram.Count != 0)
				{
					string message = "次の番組をリモート予約しました。";
					Int32 count = successProgram.Count;
					// The message lists at most the configured number of names joined by "、"; for
					// example, with a cap of 3 and 5 names, three names are followed by "、他2件。".
					// Lists at or under the cap get no closing "。".
					if (successProgram.Count > AppConst.SUCCESS_PROGRAM_COUNT)
					{
						count = AppConst.SUCCESS_PROGRAM_COUNT;
					}
					for (Int32 i = 0; i < count; i++)
					{
						message += successProgram[i];
						if (i < (count - 1))
						{
							message += "、";
						}
					}
					if (successProgram.Count > count)
					{
						int other = successProgram.Count - count;
						message = (message + "、他" + other.ToString() + "件。");
					}

					RemoteResultMessageData item = new RemoteResultMessageData();
					item.message = message;
					item.userID = userID;
					item.screenName = screenName;
					resultMessageList.Add(item);
				}
				//========== 重複予約削除 ==========
				if (deleteProgram.Count != 0)
				{
					string message = "リモート予約したため重複する次の予約は取り消しました。";
					Int32 count = deleteProgram.Count;
					if (deleteProgram.Count > AppConst.SUCCESS_DELETE_PROGRAM_COUNT)
					{
						count = AppConst.SUCCESS_DELETE_PROGRAM_COUNT;
					}
					for (Int32 i = 0; i < count; i++)
					{
						message += deleteProgram[i];
						if (i < (count - 1))
						{
							message += "、";
						}
					}
					if (deleteProgram.Count > count)
					{
						int other = deleteProgram.Count - count;
						message = (message + "、他" + other.ToString() + "件。");
					}

					RemoteResultMessageData item = new RemoteResultMessageData();
					item.message = message;
					item.userID = userID;
					item.screenName = screenName;
					resultMessageList.Add(item);
				}
				//========== 予約失敗 ==========
				if (failureProgram.Count != 0)
				{
					string message = "次の番組は他の予約と重複するためリモート予約できませんでした。";
					Int32 count = failureProgram.Count;
					if (failureProgram.Count > AppConst.FAILURE_PROGRAM_COUNT)
					{
						count = AppConst.FAILURE_PROGRAM_COUNT;
					}
					for (Int32 i = 0; i < count; i++)
					{
						message += failureProgram[i];
						if (i < (count - 1))
						{
							message += "、";
						}
					}
					if (failureProgram.Count > count)
					{
						int other = failureProgram.Count - count;
						message = (message + "、他" + other.ToString() + "件。");
					}

					// The overlapping programs that caused the failures follow on a new line in
					// the same message, capped and summarised the same way.
					message += ("\r\n" + "重複番組");

					count = overlapProgram.Count;
					if (overlapProgram.Count > AppConst.FAILURE_OVERLAP_PROGRAM_COUNT)
					{
						count = AppConst.FAILURE_OVERLAP_PROGRAM_COUNT;
					}
					for (int i = 0; i < count; i++)
					{
						message += overlapProgram[i];
						if (i < (count - 1))
						{
							message += "、";
						}
					}
					if (overlapProgram.Count > count)
					{
						int other = overlapProgram.Count - count;
						message = (message + "、他" + other.ToString() + "件。");
					}


					RemoteResultMessageData item = new RemoteResultMessageData();
					item.message = message;
					item.userID = userID;
					item.screenName = screenName;
					resultMessageList.Add(item);
				}
			}

			/// <summary>
			/// Titles longer than 15 characters become their first 14 characters plus "…", so the
			/// result is never longer than 15; a null title throws.
			/// </summary>
			private static string AdjustProgramName(string programName)
			{
				string adjustedProgramName = programName;
				if (programName.Length > 15)
				{
					adjustedProgramName = programName.Substring(0, 14) + "…";
				}

				return adjustedProgramName;
			}
		}

        /// <summary>
        /// Runs under mClimaxMutex, which the finally block releases. Exceptions inside the try are
        /// logged and swallowed.
        /// </summary>
        public void NotifyClimaxDialogResult(uint eventId)
        {
			AppLog.OutLog(AppLog.LogLevel.Info, "NotifyClimaxDialogResult() ダイアログ操作イベント通知受信 (eventId=" + eventId.ToString() + ")");
			TwCommon.WaitMutex(mClimaxMutex);

			try
            {
				//----- リストに残ったダイアログ表示済み番組を消す -----
				for (Int32 i = mClimaxProgramList.Count() - 1; i >= 0; i--)
				{
					if (mClimaxProgramList[i].status == ToastNotifyStatus.ShowDiag)
					{
						AppLog.OutLog(AppLog.LogLevel.Info, "ダイアログ表示終了 盛りあがりリストから削除 [番組名]=" + mClimaxProgramList[i].eventName);
						mClimaxProgramList.Remove(mClimaxProgramList[i]);
					}
				}

				AppLog.OutLog(AppLog.LogLevel.Info, "２択ダイアログ操作結果 eventId=" + eventId.ToString());
				if (eventId == 2)
                {
					AppLog.OutLog(AppLog.LogLevel.Info, "   [視聴する]ボタン押下");
					// [視聴する]ボタン押下(2) 表示モードを切り替える
					if ((true == mShowWindowFlag) && (mTweetShowMode != AppConst.TweetShowMode.Sequential))
                    {
						mNotifyChangeShowTab(AppConst.TweetShowMode.Sequential);
                    }
                }
                else
                {
					AppLog.OutLog(AppLog.LogLevel.Info, "   その他イベント([視聴しない]ボタン押下 or クリックイベントなし)");
					// [視聴する]以外の場合は何もしない
				}

				//----- 残っている盛りあがりキーワードがあればToast通知表示 -----
				ShowToastForClimax();
            }
			catch (Exception e)
            {
				AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".NotifyClimaxDialogResult()でエラー" + e.Message);
			}
			finally
			{
				mClimaxMutex.ReleaseMutex();
				AppLog.OutLog(AppLog.LogLevel.Info, "NotifyClimaxDialogResult() End.");
			}
        }

		// 予約情報の並び替え比較（開始時刻、チャンネル、ソース種別の順）
		private static int CompareRsvInfo(TwitterAPToSV.TwitRsvInfo x, TwitterAPToSV.TwitRsvInfo y)
		{
			int result = x.sCmn.sStart.CompareTo(y.sCmn.sStart);
			if (result == 0)
			{
				result = x.sCmn.wChannel.CompareTo(y.sCmn.wChannel);
				if (result == 0)
				{
					switch (x.dwSourceId)
					{
						case 13:
							if (x.dwSourceId != y.dwSourceId)
							{
								result = -1;
							}
							break;
						case 10:
							if (y.dwSourceId == 11 || y.dwSourceId == 12)
							{
								result = -1;
							}
							else if (y.dwSourceId == 13)
							{
								result = 1;
							}
							break;
						case 11:
							if (y.dwSourceId == 12)
							{
								result = -1;
							}
							else if (y.dwSourceId == 13 || y.dwSourceId == 10)
							{
								result = 1;
							}
							break;
						default:
							result = 1;
							break;
					}
				}
			}
			return result;
		}

        private class RecTweetSearchReqInfo
        {
            public int mReqId;
            public string mSvdPath;
        }

        private struct SearchRequestData
		{
			public uint playingSearchMode;
			public DateTime playingTime;
			public ulong tweetID;
		}

        /// <summary>
        /// With no StructLayout attribute the struct uses sequential layout and ANSI characters;
        /// ByValTStr embeds svdPath as a fixed 260-character buffer, so the marshalled string keeps
        /// at most 259 characters plus the terminator.
        /// </summary>
        private struct SearchKeywordRequestData
        {
            public uint playingSearchMode;
            public ulong searchId;
            public ushort readTweetCnt;
            public ushort tweetExpanding;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string svdPath;
        }

        // 検索停止要求
        private struct StopSearchStruct
        {
            public StopSearchType type;
            /// <summary>
            /// Untyped payload whose meaning depends on type; callers must cast it to whatever that
            /// stop reason carries.
            /// </summary>
            public object obj;
        }

        // 検索停止要因
        private enum StopSearchType
        {
            EndUI = 0,
            EndSV,
            StartPlay,
            StartRecording,
            ChangeTweet,
            Other,
        }

        // 録画完了通知用
        private class RecordEndInfo
        {
            // 録画完了通知受信待ちスレッドのスレッドハンドル(録画単位で保持)
            public Thread waitThread;
            // 録画単位で一元管理しているreqId
            public int reqId;
            public uint tunerID;
        }
    }
}
