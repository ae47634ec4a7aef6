// Stand-in for the TV host program's interface library (TwitterAPToSV), which cannot be had here.
// It answers from the small channel, programme and recording list kept with it (TwitterAPToSV.Data.cs)
// and keeps what the program tells it (play state and position, window state, reservations,
// notifications) so that a caller can read it back. The host program itself is not rebuilt.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using twitterAPforSV.Control;
using twitterAPforSV.Model;

namespace twitterAPforSV
{
    /// <summary>
    /// ホスト連携の戻り値
    /// </summary>
    public enum TwitErrCode : uint
    {
        TWITERR_SUCCESS = 0x00000000,
        TWITERR_INVALIDARG = 0x80070057,    // 引数不正
        TWITERR_NOTFOUND = 0x80070490,      // 該当なし
    }

    /// <summary>
    /// ホスト（TV視聴・録画プログラム）とのインターフェース
    /// </summary>
    public partial class TwitterAPToSV
    {
        #region 定数・型
        /// <summary>
        /// 正常終了
        /// </summary>
        public const uint OK = (uint)TwitErrCode.TWITERR_SUCCESS;

        /// <summary>
        /// 再生中つぶやき検索モード（上位16ビット：検索種別、下位16ビット：検索方向）
        /// </summary>
        public enum PLAYING_SEARCH_MODE : uint
        {
            PAST = 0x00000001,
            FUTURE = 0x00000002,
            TIME = 0x00010000,
            ID = 0x00020000,
        }

        /// <summary>
        /// ホストのウィンドウ種別
        /// </summary>
        public enum WindowHandleType
        {
            Message,
        }

        /// <summary>
        /// チャンネル情報
        /// </summary>
        public struct TwitChannelInfo
        {
            public ushort wChannelNo;
            public byte byPresetChannel;
            public ushort wNetworkId;
            public ushort wTransportStreamId;
            public ushort wServiceId;
            public string byServiceName;
        }

        /// <summary>
        /// 番組情報（dwDuration は上位16ビット：分、下位16ビット：秒）
        /// </summary>
        public struct TwitProgramInfo
        {
            public ushort wEventId;
            public string strEventName;
            public DateTime StartTime;
            public uint dwDuration;
        }

        /// <summary>
        /// サービス毎の番組情報
        /// </summary>
        public struct TwitProgramInfoSet
        {
            public ushort wServiceId;
            public List<TwitProgramInfo> stProgramInfo;
        }

        /// <summary>
        /// 再生位置（相対時刻：秒）
        /// </summary>
        public struct TwitPlayPosition
        {
            public uint dwRelativeTime;
        }

        /// <summary>
        /// 再生状態（dwMode 0:待機 1:ライブ 2:タイムシフト 3:録画再生）
        /// </summary>
        public struct TwitPlayStatus
        {
            public uint dwMode;
            public uint dwSourceId;
            public byte byTunerIndex;
            public ushort wServiceId;
            public string filePath;
            public DateTime sStart;
        }

        /// <summary>
        /// 予約番組の共通情報（wMedia：ネットワークID、wChannel：サービスID）
        /// </summary>
        public struct TwitRsvCmnInfo
        {
            public string byProgName;
            public DateTime sStart;
            public DateTime sEnd;
            public ushort wMedia;
            public ushort wChannel;
            public uint dwQuality;
        }

        /// <summary>
        /// 予約番組情報
        /// </summary>
        public struct TwitRsvInfo
        {
            public uint dwSourceId;
            public TwitRsvCmnInfo sCmn;
        }

        /// <summary>
        /// 予約結果（dwResult 0:成功 0x80010000:重複により失敗）
        /// </summary>
        public struct TwitRsvResultInfo
        {
            public uint dwResult;
            public uint dwDeleteCnt;
            public TwitRsvInfo[] stDeleteInfo;
            public uint dwOverlapCnt;
            public TwitRsvInfo[] stOverlapInfo;
        }

        /// <summary>
        /// 受け付けた予約
        /// </summary>
        public class Reservation
        {
            public TwitRsvInfo program;
            public byte priority;
            public byte reserveType;
            public string tag;
        }

        private const uint RSV_RESULT_OVERLAP = 0x80010000;

        private const uint MODE_WAIT = 0;
        private const uint MODE_LIVE = 1;
        private const uint MODE_TIMESHIFT = 2;
        private const uint MODE_PLAY = 3;
        #endregion

        #region メンバー
        private readonly object mLock = new object();

        private bool mIsRunning;
        private GCHandle mMessageHandle;

        // 再生状態
        private uint mMode = MODE_WAIT;
        private uint mSourceId;
        private ushort mServiceId;
        private string mFilePath = string.Empty;
        private DateTime mStartTime;
        private DateTime mPlayPosition;         // 位置を指定された時点の再生位置（絶対時刻）
        private DateTime mPlayPositionSetTime;  // 位置を指定された時刻

        // ウィンドウ
        private FormWindowState mWindowState = FormWindowState.Normal;
        private bool mTwitterUIShown;
        private bool mTwitterUIActive;
        private uint mNonActiveEffect = NON_ACTIVE_EFFECT;

        // リモート予約
        private bool mRemoteReserveSearching;
        private bool mUserSetTime;
        private bool mReserveProcessing;
        private readonly List<Reservation> mReservations = new List<Reservation>();

        // 録画・通知
        private readonly Dictionary<string, uint> mTweetCounts = new Dictionary<string, uint>();
        private readonly Dictionary<uint, string> mToasts = new Dictionary<uint, string>();
        private uint mLastToastId;
        private readonly List<string> mNotifyLog = new List<string>();
        #endregion

        #region 開始・終了
        /// <summary>
        /// 接続開始（最初のチャンネルのライブ視聴で始まる）
        /// </summary>
        public uint Init()
        {
            lock (mLock)
            {
                mIsRunning = true;
                mMessageHandle = GCHandle.Alloc(this);
                StartLive(CHANNELS[0]);
                return OK;
            }
        }

        /// <summary>
        /// 接続終了
        /// </summary>
        public uint Term()
        {
            lock (mLock)
            {
                mIsRunning = false;
                if (mMessageHandle.IsAllocated)
                {
                    mMessageHandle.Free();
                }
                mMode = MODE_WAIT;
                return OK;
            }
        }

        /// <summary>
        /// フォルダのアクセス権変更と所有権取得（受けた指示を記録する）
        /// </summary>
        public uint ChangeFolderSecurityAndTakeOwnership(string folderPath, bool takeOwnership)
        {
            return Notify("ChangeFolderSecurityAndTakeOwnership", folderPath, takeOwnership);
        }

        /// <summary>
        /// ホストのウィンドウハンドル（ホストは自前のウィンドウを持たないので、動作中は自身へのハンドルを返す）
        /// </summary>
        public IntPtr GetWindowHandle(WindowHandleType type)
        {
            lock (mLock)
            {
                return mIsRunning ? GCHandle.ToIntPtr(mMessageHandle) : IntPtr.Zero;
            }
        }
        #endregion

        #region チャンネル・番組
        /// <summary>
        /// ソース（13:地上デジタル 10:BS 11,12:CS）のチャンネル一覧
        /// </summary>
        public uint GetChannelList(uint sourceId, out List<TwitChannelInfo> channelList)
        {
            channelList = new List<TwitChannelInfo>();
            foreach (ChannelEntry channel in CHANNELS.Where(ch => ch.sourceId == sourceId))
            {
                TwitChannelInfo info = new TwitChannelInfo();
                info.wChannelNo = channel.channelNo;
                info.byPresetChannel = channel.presetNo;
                info.wNetworkId = channel.networkId;
                info.wTransportStreamId = channel.transportStreamId;
                info.wServiceId = channel.serviceId;
                info.byServiceName = channel.name;
                channelList.Add(info);
            }
            return (channelList.Count == 0) ? (uint)TwitErrCode.TWITERR_INVALIDARG : OK;
        }

        /// <summary>
        /// 指定サービスの放送中と次の番組（該当しないサービスIDは飛ばす）
        /// </summary>
        public uint GetCurrentProgramList(uint sourceId, ref List<ushort> serviceIdList, out List<TwitProgramInfoSet> programList)
        {
            programList = new List<TwitProgramInfoSet>();
            DateTime now = DateTime.Now;
            foreach (ushort serviceId in serviceIdList)
            {
                ChannelEntry channel = FindChannel(sourceId, serviceId);
                if (channel == null)
                {
                    continue;
                }
                TwitProgramInfoSet infoSet = new TwitProgramInfoSet();
                infoSet.wServiceId = serviceId;
                infoSet.stProgramInfo = new List<TwitProgramInfo>();
                foreach (ProgramEntry program in Programs(channel, now, now.AddDays(1)).Take(2))
                {
                    TwitProgramInfo info = new TwitProgramInfo();
                    info.wEventId = program.eventId;
                    info.strEventName = program.title;
                    info.StartTime = program.start;
                    info.dwDuration = (uint)program.minutes << 16;
                    infoSet.stProgramInfo.Add(info);
                }
                programList.Add(infoSet);
            }
            return OK;
        }

        /// <summary>
        /// 番組表から録画できる（終了前の）番組を検索する
        /// useFlags Bit1:番組名 Bit2:日付 Bit3:開始時刻 Bit4:ソース Bit5:ネットワークID/サービスID が有効
        /// </summary>
        public uint SearchProgram(string titleName, MarshalTool.SYSTEMTIME startTime, uint sourceId, ushort networkId, ushort serviceId, uint useFlags, out List<TwitRsvInfo> programList)
        {
            programList = new List<TwitRsvInfo>();
            DateTime now = DateTime.Now;

            foreach (ChannelEntry channel in CHANNELS)
            {
                if ((useFlags & 0x08) != 0 && channel.sourceId != sourceId)
                {
                    continue;
                }
                if ((useFlags & 0x10) != 0 && (channel.networkId != networkId || channel.serviceId != serviceId))
                {
                    continue;
                }
                foreach (ProgramEntry program in Programs(channel, now, now.AddDays(EPG_DAYS)))
                {
                    if ((useFlags & 0x01) != 0 && !program.title.Contains(titleName))
                    {
                        continue;
                    }
                    if ((useFlags & 0x02) != 0 && (program.start.Year != startTime.wYear || program.start.Month != startTime.wMonth || program.start.Day != startTime.wDay))
                    {
                        continue;
                    }
                    if ((useFlags & 0x04) != 0 && (program.start.Hour != startTime.wHour || program.start.Minute != startTime.wMinute))
                    {
                        continue;
                    }
                    programList.Add(ToRsvInfo(channel, program));
                }
            }
            return OK;
        }
        #endregion

        #region 視聴・再生
        /// <summary>
        /// チャンネル切替（ソースはチューナ側の番号 6:地上デジタル 1:BS 2:CS1 3:CS2）
        /// </summary>
        public uint ChangeChannel(ushort tunerSource, ushort serviceId)
        {
            lock (mLock)
            {
                uint sourceId;
                if (!TUNER_SOURCES.TryGetValue(tunerSource, out sourceId))
                {
                    return (uint)TwitErrCode.TWITERR_INVALIDARG;
                }
                ChannelEntry channel = FindChannel(sourceId, serviceId);
                if (channel == null)
                {
                    return (uint)TwitErrCode.TWITERR_NOTFOUND;
                }
                StartLive(channel);
                return OK;
            }
        }

        /// <summary>
        /// 再生状態
        /// </summary>
        public uint GetPlayStatus(out TwitPlayStatus playStatus)
        {
            lock (mLock)
            {
                playStatus = new TwitPlayStatus();
                playStatus.dwMode = mMode;
                playStatus.dwSourceId = mSourceId;
                playStatus.byTunerIndex = VIEW_TUNER_INDEX;
                playStatus.wServiceId = mServiceId;
                playStatus.filePath = mFilePath;
                playStatus.sStart = mStartTime;
                return OK;
            }
        }

        /// <summary>
        /// 現在の再生位置（ライブは現在時刻、タイムシフトはTS先頭から、録画再生は録画開始からの秒数）
        /// </summary>
        public uint GetPlayPosition(out TwitPlayPosition playPosition)
        {
            lock (mLock)
            {
                playPosition = new TwitPlayPosition();
                DateTime now = DateTime.Now;
                DateTime position;
                DateTime top;
                switch (mMode)
                {
                    case MODE_LIVE:
                        position = now;
                        top = mStartTime;
                        break;
                    case MODE_TIMESHIFT:
                        position = mPlayPosition + (now - mPlayPositionSetTime);
                        top = TsTopTime(mStartTime, now);
                        break;
                    case MODE_PLAY:
                        position = mPlayPosition + (now - mPlayPositionSetTime);
                        top = mStartTime;
                        break;
                    default:
                        return (uint)TwitErrCode.TWITERR_NOTFOUND;
                }
                playPosition.dwRelativeTime = (position > top) ? (uint)(position - top).TotalSeconds : 0;
                return OK;
            }
        }

        /// <summary>
        /// 再生位置の変更（ライブ視聴中ならタイムシフト再生になる）
        /// </summary>
        public uint SetPlayPosition(DateTime recStart, DateTime timeShiftStart, uint relativeTime, uint totalRecTime)
        {
            lock (mLock)
            {
                if (mMode == MODE_WAIT)
                {
                    return (uint)TwitErrCode.TWITERR_NOTFOUND;
                }
                if (mMode == MODE_LIVE)
                {
                    mMode = MODE_TIMESHIFT;
                }
                mPlayPosition = recStart.AddSeconds(relativeTime);
                mPlayPositionSetTime = DateTime.Now;
                return OK;
            }
        }

        /// <summary>
        /// 録画番組を指定位置から再生する（再生した録画は視聴済みになる）
        /// </summary>
        public uint SetPlayProgramAndPosition(string svdPath, DateTime recStart, DateTime timeShiftStart, uint relativeTime, uint totalRecTime)
        {
            lock (mLock)
            {
                VideoEntry video = FindVideo(svdPath);
                if (video == null)
                {
                    return (uint)TwitErrCode.TWITERR_NOTFOUND;
                }
                video.looked = true;
                mMode = MODE_PLAY;
                mSourceId = video.channel.sourceId;
                mServiceId = video.channel.serviceId;
                mFilePath = svdPath.Substring(0, svdPath.Length - ".svd".Length);
                mStartTime = video.program.start;
                mPlayPosition = recStart.AddSeconds(relativeTime);
                mPlayPositionSetTime = DateTime.Now;
                return OK;
            }
        }

        /// <summary>
        /// 絶対時刻を基準時刻からの相対時刻（秒）に変換する
        /// </summary>
        public uint TranslateTimeAbsoluteToRelative(DateTime time, DateTime baseTime, out uint relativeTime)
        {
            relativeTime = 0;
            if (time < baseTime)
            {
                return (uint)TwitErrCode.TWITERR_INVALIDARG;
            }
            relativeTime = (uint)(time - baseTime).TotalSeconds;
            return OK;
        }

        /// <summary>
        /// 基準時刻からの相対時刻（秒）を絶対時刻に変換する
        /// </summary>
        public uint TranslateTimeRelativeToAbsolute(uint relativeTime, DateTime baseTime, out DateTime time)
        {
            time = baseTime.AddSeconds(relativeTime);
            return OK;
        }

        /// <summary>
        /// タイムシフト用に記録済みのTSの先頭時刻（バッファを超えた分は捨てられている）
        /// </summary>
        public uint GetTsTopTime(DateTime sourceStart, out DateTime topTime)
        {
            topTime = TsTopTime(sourceStart, DateTime.Now);
            return OK;
        }
        #endregion

        #region 録画
        /// <summary>
        /// 録画フォルダ一覧
        /// </summary>
        public uint GetRecFolderList(out List<string> folderList)
        {
            folderList = new List<string> { REC_FOLDER };
            return OK;
        }

        /// <summary>
        /// 録画ファイル（.svd）の録画開始時刻
        /// </summary>
        public uint GetStartDateTime(string svdPath, out DateTime startTime)
        {
            lock (mLock)
            {
                VideoEntry video = FindVideo(svdPath);
                startTime = (video == null) ? DateTime.MinValue : video.program.start;
                return (video == null) ? (uint)TwitErrCode.TWITERR_NOTFOUND : OK;
            }
        }

        /// <summary>
        /// 録画番組の一覧（視聴状態・録画日（1週間、4週間）・ジャンルで絞る）
        /// targetCnt は対象録画に記録されたつぶやき件数の合計。
        /// </summary>
        public uint GetVideoList(bool finishedOnly, SettingInfo.LookType lookType, SettingInfo.RecordDateType recordDateType, SettingInfo.GenreType genreType,
            out uint targetCnt, out List<TwManagerRecTweetSearch.TargetInfo> targetList, ref List<AppData.RecSearchSvdPlayStatus> playStatusList)
        {
            lock (mLock)
            {
                targetCnt = 0;
                targetList = new List<TwManagerRecTweetSearch.TargetInfo>();
                playStatusList = new List<AppData.RecSearchSvdPlayStatus>();
                DateTime now = DateTime.Now;
                foreach (VideoEntry video in mVideos)
                {
                    if (finishedOnly && EndOf(video.program) > now)
                    {
                        continue;
                    }
                    if ((lookType == SettingInfo.LookType.UnLook && video.looked) || (lookType == SettingInfo.LookType.Looked && !video.looked))
                    {
                        continue;
                    }
                    if ((recordDateType == SettingInfo.RecordDateType.Week && video.program.start < now.AddDays(-7)) || (recordDateType == SettingInfo.RecordDateType.Month && video.program.start < now.AddDays(-28)))
                    {
                        continue;
                    }
                    if (genreType != SettingInfo.GenreType.All && video.program.genre != genreType)
                    {
                        continue;
                    }

                    TwManagerRecTweetSearch.TargetInfo target = new TwManagerRecTweetSearch.TargetInfo();
                    target.mServiceName = video.channel.name;
                    target.mProgramName = video.program.title;
                    target.mStartTime = video.program.start;
                    target.mSvdPath = video.svdPath;
                    targetList.Add(target);

                    AppData.RecSearchSvdPlayStatus playStatus = new AppData.RecSearchSvdPlayStatus();
                    playStatus.mSvdPath = video.svdPath;
                    playStatus.mLooked = video.looked;
                    playStatusList.Add(playStatus);

                    uint tweetCnt;
                    if (mTweetCounts.TryGetValue(video.svdPath, out tweetCnt))
                    {
                        targetCnt += tweetCnt;
                    }
                }
                return OK;
            }
        }

        /// <summary>
        /// 録画番組のつぶやき件数を記録する
        /// </summary>
        public uint SetTweetCntToVideo(string svdPath, uint tweetCnt)
        {
            lock (mLock)
            {
                mTweetCounts[svdPath] = tweetCnt;
                return OK;
            }
        }

        /// <summary>
        /// 録画終了の通知
        /// </summary>
        public uint NotifyRecordEnd(uint tunerId)
        {
            return Notify("NotifyRecordEnd", tunerId);
        }
        #endregion

        #region リモート予約
        /// <summary>
        /// リモート予約検索中状態の通知
        /// </summary>
        public uint NotifyTwitterState(bool remoteReserveSearching, bool isUserSetTime)
        {
            lock (mLock)
            {
                mRemoteReserveSearching = remoteReserveSearching;
                mUserSetTime = isUserSetTime;
                return OK;
            }
        }

        /// <summary>
        /// 番組検索・予約処理の開始
        /// </summary>
        public uint StartReserveProcess()
        {
            lock (mLock)
            {
                mReserveProcessing = true;
                return OK;
            }
        }

        /// <summary>
        /// 番組検索・予約処理の終了
        /// </summary>
        public uint EndReserveProcess()
        {
            lock (mLock)
            {
                mReserveProcessing = false;
                return OK;
            }
        }

        /// <summary>
        /// 予約する（録画チューナは1つ）。時間の重なる予約は、優先度が新しい予約より低ければ取り消し、
        /// そうでなければ重複として失敗にする。同じ番組の予約は置き換える。
        /// </summary>
        public uint SetRemoteReserve(List<TwitRsvInfo> programList, byte priority, byte reserveType, string tag, out List<TwitRsvResultInfo> resultList)
        {
            lock (mLock)
            {
                resultList = new List<TwitRsvResultInfo>();
                foreach (TwitRsvInfo program in programList)
                {
                    mReservations.RemoveAll(rsv => IsSameProgram(rsv.program, program));
                    List<Reservation> overlaps = mReservations.FindAll(rsv => rsv.program.sCmn.sStart < program.sCmn.sEnd && program.sCmn.sStart < rsv.program.sCmn.sEnd);
                    List<Reservation> blocks = overlaps.FindAll(rsv => rsv.priority >= priority);

                    TwitRsvResultInfo result = new TwitRsvResultInfo();
                    if (blocks.Count > 0)
                    {
                        result.dwResult = RSV_RESULT_OVERLAP;
                        result.stOverlapInfo = blocks.Select(rsv => rsv.program).ToArray();
                        result.dwOverlapCnt = (uint)result.stOverlapInfo.Length;
                    }
                    else
                    {
                        mReservations.RemoveAll(rsv => overlaps.Contains(rsv));
                        result.stDeleteInfo = overlaps.Select(rsv => rsv.program).ToArray();
                        result.dwDeleteCnt = (uint)result.stDeleteInfo.Length;

                        Reservation reservation = new Reservation();
                        reservation.program = program;
                        reservation.priority = priority;
                        reservation.reserveType = reserveType;
                        reservation.tag = tag;
                        mReservations.Add(reservation);
                    }
                    resultList.Add(result);
                }
                return OK;
            }
        }
        #endregion

        #region ウィンドウ
        /// <summary>
        /// ホストのウィンドウ位置（左上、右下）
        /// </summary>
        public uint GetSVWindowRect(out System.Windows.Point min, out System.Windows.Point max)
        {
            min = WINDOW_MIN;
            max = WINDOW_MAX;
            return OK;
        }

        /// <summary>
        /// ホストのウィンドウ状態の変更
        /// </summary>
        public uint NotifyChangeWindowState(FormWindowState state)
        {
            lock (mLock)
            {
                mWindowState = state;
                return OK;
            }
        }

        /// <summary>
        /// ホストのウィンドウが最小化されているか
        /// </summary>
        public bool IsSvWindowIconic()
        {
            lock (mLock)
            {
                return mWindowState == FormWindowState.Minimized;
            }
        }

        /// <summary>
        /// つぶやき画面の表示／非表示の通知
        /// </summary>
        public uint NotifyTwitterUIShowWindow(bool show)
        {
            lock (mLock)
            {
                mTwitterUIShown = show;
                return OK;
            }
        }

        /// <summary>
        /// つぶやき画面のアクティブ／非アクティブの通知
        /// </summary>
        public uint NotifyTwitterUIActiveWindow(bool active)
        {
            lock (mLock)
            {
                mTwitterUIActive = active;
                return OK;
            }
        }

        /// <summary>
        /// ホストへフォーカスを移す
        /// </summary>
        public uint SetFocusToSmartVision(bool redraw)
        {
            return Notify("SetFocusToSmartVision", redraw);
        }

        /// <summary>
        /// ホストへキーを送る
        /// </summary>
        public uint SendKey(string keys)
        {
            return Notify("SendKey", keys);
        }

        /// <summary>
        /// 非アクティブ時の表示効果の設定値
        /// </summary>
        public uint GetNonActiveEffect()
        {
            lock (mLock)
            {
                return mNonActiveEffect;
            }
        }

        /// <summary>
        /// 非アクティブ時の表示効果の変更
        /// </summary>
        public uint NotifyChangeNActMode(uint mode)
        {
            lock (mLock)
            {
                mNonActiveEffect = mode;
                return OK;
            }
        }
        #endregion

        #region 通知
        /// <summary>
        /// 起床時刻の更新通知
        /// </summary>
        public uint NotifyWakeupTime()
        {
            return Notify("NotifyWakeupTime");
        }

        /// <summary>
        /// 設定変更の通知（1:追加ツイートハッシュ 2:日本語のみ）
        /// </summary>
        public uint SetTwitterSettingNotify(uint kind)
        {
            return Notify("SetTwitterSettingNotify", kind);
        }

        /// <summary>
        /// ランキングチャンネル更新の通知
        /// </summary>
        public uint NotifyUpdateRankChannel()
        {
            return Notify("NotifyUpdateRankChannel");
        }

        /// <summary>
        /// トースト表示（識別IDを振って記録する）
        /// </summary>
        public uint ShowToast(ref uint discriminationId, string message)
        {
            lock (mLock)
            {
                discriminationId = ++mLastToastId;
                mToasts.Add(discriminationId, message);
                return OK;
            }
        }

        /// <summary>
        /// 盛り上がり番組の2択ダイアログ表示（表示したトーストに対してのみ）
        /// </summary>
        public uint ShowDialogForClimax(uint discriminationId, uint wParam)
        {
            lock (mLock)
            {
                if (!mToasts.ContainsKey(discriminationId))
                {
                    return (uint)TwitErrCode.TWITERR_NOTFOUND;
                }
            }
            return Notify("ShowDialogForClimax", discriminationId, wParam);
        }
        #endregion

        #region 読み出し（受けた指示・状態）
        public bool IsRunning { get { lock (mLock) { return mIsRunning; } } }
        public FormWindowState WindowState { get { lock (mLock) { return mWindowState; } } }
        public bool TwitterUIShown { get { lock (mLock) { return mTwitterUIShown; } } }
        public bool TwitterUIActive { get { lock (mLock) { return mTwitterUIActive; } } }
        public bool RemoteReserveSearching { get { lock (mLock) { return mRemoteReserveSearching; } } }
        public bool UserSetTime { get { lock (mLock) { return mUserSetTime; } } }
        public bool ReserveProcessing { get { lock (mLock) { return mReserveProcessing; } } }
        public List<Reservation> Reservations { get { lock (mLock) { return new List<Reservation>(mReservations); } } }
        public Dictionary<string, uint> TweetCounts { get { lock (mLock) { return new Dictionary<string, uint>(mTweetCounts); } } }
        public Dictionary<uint, string> Toasts { get { lock (mLock) { return new Dictionary<uint, string>(mToasts); } } }
        /// <summary>
        /// 状態を持たない通知の記録（"名前(引数,...)"）
        /// </summary>
        public List<string> NotifyLog { get { lock (mLock) { return new List<string>(mNotifyLog); } } }
        #endregion

        #region 内部処理
        private uint Notify(string name, params object[] args)
        {
            lock (mLock)
            {
                mNotifyLog.Add(name + "(" + string.Join(",", args) + ")");
                return OK;
            }
        }

        private void StartLive(ChannelEntry channel)
        {
            mMode = MODE_LIVE;
            mSourceId = channel.sourceId;
            mServiceId = channel.serviceId;
            mFilePath = string.Empty;
            mStartTime = DateTime.Now;
        }

        private DateTime TsTopTime(DateTime sourceStart, DateTime now)
        {
            DateTime bufferTop = now.AddMinutes(-TIME_SHIFT_BUFFER_MINUTES);
            return (sourceStart < bufferTop) ? bufferTop : sourceStart;
        }

        private static bool IsSameProgram(TwitRsvInfo x, TwitRsvInfo y)
        {
            return x.dwSourceId == y.dwSourceId && x.sCmn.wChannel == y.sCmn.wChannel && x.sCmn.sStart == y.sCmn.sStart;
        }

        private static TwitRsvInfo ToRsvInfo(ChannelEntry channel, ProgramEntry program)
        {
            TwitRsvInfo info = new TwitRsvInfo();
            info.dwSourceId = channel.sourceId;
            info.sCmn.byProgName = program.title;
            info.sCmn.sStart = program.start;
            info.sCmn.sEnd = EndOf(program);
            info.sCmn.wMedia = channel.networkId;
            info.sCmn.wChannel = channel.serviceId;
            return info;
        }
        #endregion
    }
}
