using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using twitterAPforSV.Control;
using twitterAPforSV.Model;
using twitterAPforSV.Model.json;
using twitterAPforSV.Model.TwUtils;
using Xunit;

namespace twitterAPforSV.Tests
{
    /// <summary>
    /// TwitterAPControl started as MainWindow.Window_Loaded starts it: an Application whose dispatcher
    /// runs on its own thread, the window's callbacks registered (here they record what reaches them),
    /// then Start. Messages come in as the host sends them (WM_COPYDATA through ParseWindowsMessage,
    /// the data in unmanaged memory); at the end the host's end message and WM_CLOSE (End) follow.
    /// The dispatcher's thread holds the remote reservation's fetch right (the machine-wide token
    /// mutex) while the fixture lives, as another running instance would: a mutex closed without
    /// release stays with the thread that took it, so the pool thread of the control's reserve
    /// manager would keep it after End, and no later remote-reservation start in this process
    /// could take it.
    /// </summary>
    public sealed class HostControl : IDisposable
    {
        private const int WM_COPYDATA = 0x4A;
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private readonly List<KeyValuePair<string, object[]>> mCalls = new List<KeyValuePair<string, object[]>>();
        private readonly Thread mDispatcherThread;

        public TwitterAPControl Control { get; }

        /// <summary>The host stand-in the control talks to, for reading back what it was told.</summary>
        public TwitterAPToSV Host { get; }

        /// <summary>The host's recordings.</summary>
        public List<TwManagerRecTweetSearch.TargetInfo> Videos { get; }

        public HostControl()
        {
            var ready = new ManualResetEventSlim();
            mDispatcherThread = new Thread(() =>
            {
                new Application();
                using (Mutex token = TwCommon.GetGlobalMutex(TwCommon.MTXNAME_RESERV_TOKEN, false))
                {
                    bool owned;
                    try
                    {
                        owned = token.WaitOne(0);
                    }
                    catch (AbandonedMutexException)
                    {
                        owned = true;
                    }
                    ready.Set();
                    Dispatcher.Run();
                    if (owned)
                    {
                        token.ReleaseMutex();
                    }
                }
            }) { IsBackground = true };
            mDispatcherThread.Start();
            ready.Wait();

            Control = TwitterAPControl.GetInstance();
            Control.RegNotifySVStatus(status => Record("SVStatus", status));
            Control.RegChangeUIWindowStatus((state, min, max) => Record("WindowStatus", state));
            Control.RegNotifyCandidateProgram(list => Record("Candidates", list));
            Control.RegResetUI((status, file) => Record("ResetUI", status, file));
            Control.RegReviseTime((time, getTime) => Record("ReviseTime", time));
            Control.RegShowTwitterAP(show => Record("Show", show));
            Control.RegNotifyTweetUpdate(param => Record("TweetUpdate", param.AppSrchDataId));
            Control.RegNotifyEndSmartVision(() => Record("EndSV"));
            Control.RegNotifyReserveProgram(reserved => Record("Reserved", reserved));
            Control.RegNotifySVWindowMode(mode => Record("WindowMode", mode));
            Control.RegNotifyChannelChange((networkID, mainServiceID, currentServiceID) => Record("Channel", networkID, mainServiceID, currentServiceID));
            Control.RegNotifyChannelInfo(list => Record("ChannelInfo", list));
            Control.RegNotifyPlayStatusChange(status => Record("PlayStatus", status));
            Control.RegNotifyChangeShowTab(mode => Record("ShowTab", mode));
            Control.Start();

            Host = (TwitterAPToSV)typeof(TwitterAPControl).GetField("mTwitterAPToSV", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var playStatus = new List<AppData.RecSearchSvdPlayStatus>();
            Host.GetVideoList(false, SettingInfo.LookType.All, SettingInfo.RecordDateType.All, SettingInfo.GenreType.All,
                out uint count, out List<TwManagerRecTweetSearch.TargetInfo> videos, ref playStatus);
            Videos = videos;
        }

        private void Record(string name, params object[] args)
        {
            lock (mCalls)
            {
                mCalls.Add(new KeyValuePair<string, object[]>(name, args));
                Monitor.PulseAll(mCalls);
            }
        }

        /// <summary>Where the calls recorded from now on begin.</summary>
        public int Mark
        {
            get { lock (mCalls) { return mCalls.Count; } }
        }

        public List<KeyValuePair<string, object[]>> CallsSince(int mark)
        {
            lock (mCalls) { return mCalls.Skip(mark).ToList(); }
        }

        /// <summary>Waits for a call to the named callback, recorded since mark, that matches.</summary>
        public object[] WaitFor(string name, int mark, Func<object[], bool> match = null)
        {
            DateTime end = DateTime.Now + Timeout;
            lock (mCalls)
            {
                while (true)
                {
                    var call = mCalls.Skip(mark).FirstOrDefault(c => c.Key == name && (match == null || match(c.Value)));
                    if (call.Key != null)
                    {
                        return call.Value;
                    }
                    Assert.True(DateTime.Now < end, "no " + name + " call; calls since the mark: " + string.Join(" ", mCalls.Skip(mark).Select(c => c.Key)));
                    Monitor.Wait(mCalls, 100);
                }
            }
        }

        /// <summary>
        /// The number of viewing searches the program runs for the window (its playing list): the
        /// host's open, close and end messages start and stop them on threads of their own.
        /// </summary>
        private static int PlayingSearches
        {
            get { return ((System.Collections.ICollection)typeof(TwitterAPControl).GetField("mPlayingList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count; }
        }

        /// <summary>Waits until the window's viewing searches have stopped.</summary>
        public void WaitForSearchesStopped()
        {
            WaitUntil(() => PlayingSearches == 0);
        }

        public static void WaitUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now + Timeout;
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The search the program registered for its window (TwitterAPControlData, read as
        /// MainWindow.UpdateTweetCallback reads it); null once the search has been removed.
        /// </summary>
        public static AppData.SearchTweetData SearchData(int id)
        {
            Type type = typeof(TwitterAPControl).Assembly.GetType("twitterAPforSV.Control.TwitterAPControlData");
            object data = type.GetMethod("GetInstance").Invoke(null, null);
            return (AppData.SearchTweetData)type.GetMethod("GetSearchTweetData").Invoke(data, new object[] { id });
        }

        /// <summary>Waits for a post update, recorded since mark, of a search that matches; returns its id.</summary>
        public int WaitForSearch(int mark, Func<AppData.SearchTweetData, bool> match)
        {
            object[] args = WaitFor("TweetUpdate", mark, a => a[0] is int id && SearchData(id) is AppData.SearchTweetData data && match(data));
            return (int)args[0];
        }

        /// <summary>
        /// Sends a WM_COPYDATA message as the host does: the COPYDATASTRUCT (laid out as
        /// ParseSVMessage reads it) and the data in unmanaged memory, freed once the call returns.
        /// </summary>
        public void Send(uint kind, uint sub, byte[] data)
        {
            var copyData = new CopyData { dwData = (kind << 16) | sub };
            if (data != null)
            {
                copyData.cbData = (uint)data.Length;
                copyData.lpData = Marshal.AllocHGlobal(data.Length);
                Marshal.Copy(data, 0, copyData.lpData, data.Length);
            }
            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(copyData));
            Marshal.StructureToPtr(copyData, lParam, false);
            Control.ParseWindowsMessage(WM_COPYDATA, IntPtr.Zero, lParam);
            Marshal.FreeHGlobal(lParam);
            if (copyData.lpData != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(copyData.lpData);
            }
        }

        /// <summary>
        /// The host opens the post window (message 1/1) unless it is open; waits until the window has
        /// been reset and its search has started.
        /// </summary>
        public void OpenUI()
        {
            if (!Host.TwitterUIShown)
            {
                int mark = Mark;
                Send(1, 1, null);
                WaitFor("SVStatus", mark);
                WaitUntil(() => Host.TwitterUIShown);
                WaitUntil(() => PlayingSearches > 0);
            }
        }

        /// <summary>
        /// The window asks the host to play a recording (as TweetDispWindow's scene search does),
        /// and the host reports the play start; returns the id of the search the program starts.
        /// </summary>
        public int PlayRecording(TwManagerRecTweetSearch.TargetInfo video)
        {
            int mark = Mark;
            Control.SetPlayProgramAndPosition(video.mSvdPath, video.mStartTime, video.mStartTime.AddMinutes(10));
            Host.GetPlayStatus(out TwitterAPToSV.TwitPlayStatus status);
            Send(5, 0, HostMessage.PlayStart(3, status.dwSourceId, status.wServiceId, video.mStartTime, video.mSvdPath));
            WaitFor("SVStatus", mark, a => (AppConst.SVStatus)a[0] == AppConst.SVStatus.Playing);
            return WaitForSearch(mark, data => data.type == AppConst.SearchType.Play && data.recodingFilePath == FilePath(video.mSvdPath));
        }

        /// <summary>A recording's path as the program keeps it, without ".svd".</summary>
        public static string FilePath(string svdPath)
        {
            return svdPath.Substring(0, svdPath.Length - ".svd".Length);
        }

        public void Dispose()
        {
            int mark = Mark;
            Send(10, 0, null);
            WaitFor("EndSV", mark);
            var end = new Thread(Control.End) { IsBackground = true };
            end.Start();
            Assert.True(end.Join(Timeout), "End did not return");
            Application.Current.Dispatcher.InvokeShutdown();
            mDispatcherThread.Join();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CopyData
        {
            public uint dwData;
            public uint cbData;
            public IntPtr lpData;
        }
    }

    /// <summary>
    /// The data of the host's messages, laid out as the host sends them (packed, Shift-JIS text).
    /// </summary>
    public static class HostMessage
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct RecordingData
        {
            public byte tunerID;
            public ushort sourceID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)] public byte[] titleName;
            public ushort channelNo;
            public ushort serviceID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 110)] public byte[] broadcastingStation;
            public MarshalTool.SYSTEMTIME sourceStart;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 270)] public byte[] svdFilePath;
        }

        /// <summary>Recording start or end (message 7/1, 7/2).</summary>
        public static byte[] Recording(uint tunerID, uint sourceID, uint serviceID, DateTime start, string svdPath)
        {
            return Bytes(new RecordingData
            {
                tunerID = (byte)tunerID,
                sourceID = (ushort)sourceID,
                titleName = new byte[260],
                serviceID = (ushort)serviceID,
                broadcastingStation = new byte[110],
                sourceStart = MarshalTool.ToConvertSystemTime(start),
                svdFilePath = Text(svdPath, 270),
            });
        }

        /// <summary>
        /// Play start on the viewing tuner (message 5): the status (0 standby, 1 live, 2 time shift,
        /// 3 playback of a recording), then the fields of the recording message.
        /// </summary>
        public static byte[] PlayStart(uint status, uint sourceID, uint serviceID, DateTime start, string svdPath)
        {
            return BitConverter.GetBytes(status).Concat(Recording(0, sourceID, serviceID, start, svdPath)).ToArray();
        }

        private static byte[] Text(string text, int size)
        {
            var buffer = new byte[size];
            MarshalTool.SetByte(text, ref buffer);
            return buffer;
        }

        private static byte[] Bytes<T>(T data)
        {
            var bytes = new byte[Marshal.SizeOf(typeof(T))];
            IntPtr p = Marshal.AllocHGlobal(bytes.Length);
            Marshal.StructureToPtr(data, p, false);
            Marshal.Copy(p, bytes, 0, bytes.Length);
            Marshal.FreeHGlobal(p);
            return bytes;
        }
    }

    /// <summary>
    /// The host-program jobs: the host's messages and the program's calls to the host, through
    /// TwitterAPControl as MainWindow and the windows drive it. In the "api" collection because the
    /// remote reservation's reply goes out as a direct message and live searches go online.
    /// </summary>
    [Collection("api")]
    public class HostControlTests : IClassFixture<HostControl>
    {
        private readonly HostControl mHost;
        private readonly ApiStandIn mApi;

        public HostControlTests(HostControl host, ApiStandIn api)
        {
            mHost = host;
            mApi = api;
        }

        [Fact]
        public void PlayStartNotifiesPlayingAndSearchesTheRecording()
        {
            mHost.OpenUI();
            var video = mHost.Videos[0];

            int id = mHost.PlayRecording(video);

            var search = HostControl.SearchData(id);
            Assert.Equal(AppConst.SVStatus.Playing, search.status);
            Assert.Equal(video.mStartTime, search.startTime);
        }

        [Fact]
        public void PlayEndNotifiesWaitAndStopsTheSearch()
        {
            mHost.OpenUI();
            int id = mHost.PlayRecording(mHost.Videos[3]);
            int mark = mHost.Mark;

            mHost.Send(5, 0, HostMessage.PlayStart(0, 0, 0, DateTime.MinValue, string.Empty));

            mHost.WaitFor("SVStatus", mark, a => (AppConst.SVStatus)a[0] == AppConst.SVStatus.Wait);
            Assert.Null(HostControl.SearchData(id));
        }

        [Fact]
        public void RecordingStartSearchesTheRecordingAndItsEndStopsIt()
        {
            mHost.OpenUI();
            var video = mHost.Videos[2];
            byte[] message = HostMessage.Recording(1, 11, 55, video.mStartTime, video.mSvdPath);   // CSシネマ, the recording's channel
            int mark = mHost.Mark;

            mHost.Send(7, 1, message);
            int id = mHost.WaitForSearch(mark, data => data.type == AppConst.SearchType.Save);
            var search = HostControl.SearchData(id);
            mHost.Send(7, 2, message);

            Assert.Equal(AppConst.SVStatus.Recoding, search.status);
            Assert.Equal(HostControl.FilePath(video.mSvdPath), search.recodingFilePath);
            HostControl.WaitUntil(() => mHost.Host.NotifyLog.Contains("NotifyRecordEnd(1)"));
            Assert.Null(HostControl.SearchData(id));
        }

        [Fact]
        public void ChannelChangeReachesTheWindowAndSearchesTheChannelsHashtag()
        {
            ChangeTags(tags => tags.Select(tag => tag.sourceID == 13 && tag.networkID == 0x7FE0 ? WithPresentTag(tag, "#t6hikari") : tag).ToList());
            mHost.OpenUI();
            int mark = mHost.Mark;
            mHost.Host.ChangeChannel(6, 0x410);
            mHost.Send(5, 0, HostMessage.PlayStart(1, 13, 0x410, DateTime.Now, string.Empty));
            mHost.WaitForSearch(mark, data => data.type == AppConst.SearchType.Play && data.channelData.Any(c => c.serviceID == 0x410));
            mark = mHost.Mark;

            mHost.Control.ChangeChannel(0x7FE0, 0x400);
            mHost.Host.GetPlayStatus(out TwitterAPToSV.TwitPlayStatus status);
            mHost.Send(5, 0, HostMessage.PlayStart(1, 13, 0x400, DateTime.Now, string.Empty));

            Assert.Equal(0x400, status.wServiceId);
            mHost.WaitFor("Channel", mark, a => a.SequenceEqual(new object[] { 0x7FE0u, 0x400u, 0u }));
            mHost.WaitFor("Channel", mark, a => a.SequenceEqual(new object[] { 0x7FE0u, 0x400u, 0x400u }));
            int id = mHost.WaitForSearch(mark, data => data.type == AppConst.SearchType.Play && data.channelData.Any(c => c.serviceID == 0x400));
            var search = HostControl.SearchData(id);
            Assert.Equal(AppConst.SVStatus.Live, search.status);
            Assert.Equal("#t6hikari", search.channelData.Single().defaultHashTag);
        }

        /// <summary>
        /// A tag in the settings for a host channel takes the channel's number and name and is
        /// enabled; one for a channel the host does not have is kept, disabled. Terrestrial tags are
        /// matched by network, BS tags by transport stream, CS tags by service.
        /// </summary>
        [Theory]
        [InlineData(13u, 0x7FE0u, 0u, 0x400u, true, "ひかりテレビ", 11)]
        [InlineData(10u, 4u, 0x4010u, 101u, true, "BSひかり", 101)]
        [InlineData(11u, 6u, 0u, 55u, true, "CSシネマ", 55)]
        [InlineData(13u, 0x7FF0u, 0u, 0x500u, false, "old", 0)]
        public void ChannelListUpdatePairsTheHostsChannelsWithTheSettingsHashtags(uint sourceID, uint networkID, uint transportStreamID, uint serviceID, bool enabled, string name, int channelNo)
        {
            string tag = "#t6ch" + serviceID;
            var stale = new SettingInfo.HashTag
            {
                sourceID = sourceID, networkID = networkID, transportStreamID = transportStreamID, serviceID = serviceID,
                broadcastingStation = "old", presentTag = tag, enable = !enabled,
            };
            ChangeTags(tags => tags.Where(t => !(t.sourceID == sourceID && t.networkID == networkID) && t.presentTag != tag).Concat(new[] { stale }).ToList());

            mHost.Send(2, 0, null);

            HostControl.WaitUntil(() => Tags().Any(t => t.presentTag == tag && t.enable == enabled));
            var paired = Tags().Single(t => t.presentTag == tag);
            Assert.Equal(name, paired.broadcastingStation);
            Assert.Equal(channelNo, paired.channelNo);
        }

        private static List<SettingInfo.HashTag> Tags()
        {
            var tags = new List<SettingInfo.HashTag>();
            SettingInfo.GetInstance().GetHashTag(ref tags);
            return tags.ToList();
        }

        /// <summary>Changes the hashtags in the settings and saves them, as the settings window does.</summary>
        private static void ChangeTags(Func<List<SettingInfo.HashTag>, List<SettingInfo.HashTag>> change)
        {
            using (new SettingInfoMutex())
            {
                var tags = change(Tags());
                SettingInfo.GetInstance().SetHashTag(ref tags);
                SettingInfo.GetInstance().Save();
            }
        }

        private static SettingInfo.HashTag WithPresentTag(SettingInfo.HashTag tag, string presentTag)
        {
            tag.presentTag = presentTag;
            return tag;
        }

        /// <summary>
        /// The reply to a remote reservation (a direct message to the user who asked) tells what the
        /// host did: reserved; reserved and an overlapping reservation of lower priority taken off;
        /// not reserved because of an overlapping reservation of no lower priority.
        /// </summary>
        [Theory]
        [InlineData("ゴルフ中継", 2, "", null, 0,
            new[] { "次の番組をリモート予約しました。『ゴルフ中継』" })]
        [InlineData("映画 三本立て", 3, "高", "午後のドラマ", 0,
            new[] { "次の番組をリモート予約しました。『映画 三本立て』", "リモート予約したため重複する次の予約は取り消しました。『午後のドラマ』" })]
        [InlineData("名作映画", 4, "", "昼のバラエティ", 1,
            new[] { "次の番組は他の予約と重複するためリモート予約できませんでした。『名作映画』\r\n重複番組『昼のバラエティ』" })]
        public void RemoteReservationResultIsRepliedToTheUser(string title, int days, string priority, string reservedTitle, byte reservedPriority, string[] replies)
        {
            var user = mApi.SignIn("t6remote");
            DateTime day = DateTime.Today.AddDays(days);
            if (reservedTitle != null)
            {
                mHost.Host.SearchProgram(reservedTitle, MarshalTool.ToConvertSystemTime(day.AddHours(12)), 0, 0, 0, 0x07, out List<TwitterAPToSV.TwitRsvInfo> reserved);
                mHost.Host.SetRemoteReserve(reserved, reservedPriority, 0, "t6user", out List<TwitterAPToSV.TwitRsvResultInfo> results);
            }

            mHost.Control.HandlerReserveRecodingRemote(new AppData.ReserveMessageParseData
            {
                type = AppConst.ReserveType.Remote,
                userID = user.twitterID.ToString(),
                screenName = user.screenName,
                titleName = title,
                sourceDate = day.ToString("yyyy/M/d"),
                sourceStart = "12:00",
                priority = priority,
                originalText = "録画「" + title + "」",
            });

            HostControl.WaitUntil(() => replies.All(DirectMessages(user).Contains));
        }

        /// <summary>The texts of the user's direct messages, read through the program's API client.</summary>
        private static List<string> DirectMessages(SettingInfo.AccountData user)
        {
            new TwitterUtils().DirectMessages(null, null, null, 50, null, null, null, TwCommon.GetConsumerKey(), TwCommon.GetConsumerSecret(),
                user.token, user.tokenSecret, true, out TwitterDirectMessage messages, out Exception ex);
            return messages?.events?.Select(e => e.message_create.message_data.text).ToList() ?? new List<string>();
        }

        [Fact]
        public void ChosenCandidateIsReservedOnTheHost()
        {
            DateTime start = DateTime.Today.AddDays(5).AddHours(18);
            int mark = mHost.Mark;

            mHost.Control.GetCandidateProgram(new AppData.ReserveMessageParseData
            {
                type = AppConst.ReserveType.Select,
                titleName = "音楽の夕べ",
                sourceDate = start.ToString("yyyy/M/d"),
                sourceStart = "18:00",
            });
            var candidates = (List<AppData.CandidateReserveProgram>)mHost.WaitFor("Candidates", mark)[0];
            mHost.Control.SetReserveProgram(candidates.FindIndex(c => c.titleName == "音楽の夕べ" && c.sourceStart == start));

            Assert.True((bool)mHost.WaitFor("Reserved", mark)[0]);
            var reservation = mHost.Host.Reservations.Single(r => r.program.sCmn.byProgName == "音楽の夕べ" && r.program.sCmn.sStart == start);
            Assert.Equal("recommend", reservation.tag);
        }

        /// <summary>
        /// With "not today" set for today, every climax judgment of the day leaves detection off,
        /// not only the first one (which also sets the midnight timer).
        /// </summary>
        [Fact]
        public void NotTodayKeepsClimaxDetectionOffOnEveryJudgmentThatDay()
        {
            var before = new SettingInfo.ConfigData();
            SettingInfo.GetInstance().GetConfigData(ref before);
            var conf = before;
            conf.isExistAcount = true;
            conf.climaxDetectEnable = true;
            conf.notNotifyToday = true;
            conf.notNotifyTodayDate = DateTime.Today;
            SettingInfo.GetInstance().SetConfigData(ref conf);
            try
            {
                for (int judgment = 0; judgment < 2; judgment++)
                {
                    mHost.Control.JudgeClimaxDetectStartOrStop(false);
                    ((Thread)typeof(TwitterAPControl).GetField("mClimaxThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mHost.Control)).Join();
                    Assert.Null(typeof(TwManagerBase).GetField("mTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TwManagerClimax.GetInstance()));
                }
            }
            finally
            {
                SettingInfo.GetInstance().SetConfigData(ref before);
            }
        }

        [Fact]
        public void PlayPositionReachesTheHostsPlayback()
        {
            mHost.OpenUI();
            var video = mHost.Videos[1];
            mHost.PlayRecording(video);

            mHost.Control.SetPlayPosition(video.mStartTime.AddMinutes(30));

            mHost.Host.GetPlayPosition(out TwitterAPToSV.TwitPlayPosition position);
            Assert.InRange(position.dwRelativeTime, 30 * 60u, 30 * 60u + 5);
        }

        [Fact]
        public void HostErrorLeavesThePlaybackAsItWas()
        {
            mHost.OpenUI();
            var video = mHost.Videos[2];
            int id = mHost.PlayRecording(video);

            mHost.Control.SetPlayPosition(video.mStartTime.AddHours(-1));

            mHost.Host.GetPlayPosition(out TwitterAPToSV.TwitPlayPosition position);
            Assert.InRange(position.dwRelativeTime, 10 * 60u, 10 * 60u + 5);
            Assert.NotNull(HostControl.SearchData(id));
        }

        [Fact]
        public void UnknownMessageKindIsIgnored()
        {
            mHost.OpenUI();
            int mark = mHost.Mark;

            mHost.Send(0x99, 1, new byte[16]);
            mHost.Send(1, 0, null);

            mHost.WaitFor("Show", mark);
            Assert.Equal(new object[] { false }, mHost.CallsSince(mark).First(c => c.Key != "TweetUpdate" && c.Key != "ReviseTime").Value);
            mHost.WaitForSearchesStopped();
        }

        [Fact]
        public void EndMessageReachesTheEndCallback()
        {
            mHost.OpenUI();
            int mark = mHost.Mark;

            mHost.Send(10, 0, null);

            mHost.WaitFor("Show", mark, a => (bool)a[0] == false);
            Assert.Equal(new[] { "EndSV", "Show" }, mHost.CallsSince(mark).Select(c => c.Key).Where(n => n == "EndSV" || n == "Show"));
            HostControl.WaitUntil(() => !mHost.Host.TwitterUIShown);
            mHost.WaitForSearchesStopped();
        }
    }
}
