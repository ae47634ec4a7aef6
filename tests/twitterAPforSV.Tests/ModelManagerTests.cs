/*
 * Drives the model managers end to end through the TwManagerRoot singleton. Each job test posts or
 * sends direct messages, registers a search in TwitterAPControlData, starts its task, polls the
 * shared data until the expected posts appear, then ends the task and waits for its end
 * notification. Change and end notifications arrive in two lists that are guarded by locks and
 * read by WaitForPosts and End. Changed settings (save count, climax levels, filters, line cap)
 * live in shared singletons, so they are restored in finally blocks or right after use. Each test
 * uses its own tags and keywords so that its searches find only its own posts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.Model;
using Xunit;

namespace twitterAPforSV.Tests
{
    /// <summary>
    /// The model managers' jobs, driven through TwManagerRoot as TwitterAPControl drives them,
    /// against the API stand-in.
    /// </summary>
    [Collection("api")]
    public class ModelManagerTests
    {
        /// <summary>
        /// Fixture shared by the "api" collection; xUnit runs tests in one collection one at a
        /// time, so the singletons are not driven by two tests at once.
        /// </summary>
        private readonly ApiStandIn mApi;
        private readonly TwManagerRoot mRoot;
        /// <summary>
        /// Account that Post sends from by default; the recommend test also sends direct messages
        /// to it.
        /// </summary>
        private readonly SettingInfo.AccountData mViewer;
        /// <summary>
        /// Filled by the change callback and drained by WaitForPosts; the callback may run on a
        /// manager thread, so every access takes the lock.
        /// </summary>
        private readonly List<TwNotifyParam> mChanges = new List<TwNotifyParam>();
        private readonly List<TwNotifyParam> mEnds = new List<TwNotifyParam>();

        public ModelManagerTests(ApiStandIn api)
        {
            // Runs before TwManagerRoot.GetInstance so that a manager created for the first time
            // here reads the one-second timers.
            ShortIntervals();
            mApi = api;
            mViewer = api.SignIn("t5viewer");
            mRoot = TwManagerRoot.GetInstance();
            // Registered again for each test instance, so the notifications go to this instance's
            // lists.
            mRoot.RegistNotifyFunction(p => { lock (mChanges) mChanges.Add(p); }, p => { lock (mEnds) mEnds.Add(p); });
        }

        [Fact]
        public void TimelineTaskNotifiesChannelTagAndKeywordPostsNewestFirstWithoutDuplicates()
        {
            Post("#t5tl one");
            Post("#t5tl two t5kw");
            var search = Search(AppConst.TweetShowMode.Sequential, AppConst.SearchType.Play, AppConst.SVStatus.Live, "#t5tl");
            search.addHushTag = "t5kw";
            int id = TwitterAPControlData.GetInstance().AddSearchTweetData(search);

            Assert.Equal(AppConst.ErrCode.NoError, mRoot.StartTask(id));
            // Newest first: "two" was posted after "one", and it matches both the channel tag and
            // the added keyword but is shown once.
            Assert.Equal(new[] { "#t5tl two t5kw", "#t5tl one" }, WaitForPosts(id, 0, 2));

            Post("#t5tl three");
            Post("t5kx four");
            search.addHushTag = "t5kw t5kx";
            // "t5kx four" has no channel tag and appears only once "t5kx" is added to the keywords
            // and AddKeyword asks the task to search again.
            mRoot.UpdateTask(id, TwManagerBase.UpdateType.AddKeyword);
            Assert.Equal(new[] { "t5kx four", "#t5tl three", "#t5tl two t5kw", "#t5tl one" }, WaitForPosts(id, 0, 4));

            // Past the display cap (TweetLineMax, checked after each post is added) the newest posts stay.
            TwitterAPControlData data = TwitterAPControlData.GetInstance();
            int lineMax = data.TweetLineMax;
            // The cap is lowered on the shared data object and restored in finally so that other
            // tests keep the usual cap.
            data.TweetLineMax = 2;
            try
            {
                Post("#t5tl five");
                mRoot.UpdateTask(id, TwManagerBase.UpdateType.AddKeyword);
                WaitFor(() => data.GetSearchTweetData(id).channelData[0].tweetData.FirstOrDefault()?.text == "#t5tl five");
                Assert.Equal(new[] { "#t5tl five", "t5kx four", "#t5tl three" }, data.GetSearchTweetData(id).channelData[0].tweetData.Select(t => t.text));
            }
            finally
            {
                data.TweetLineMax = lineMax;
            }

            End(id);
        }

        [Fact]
        public void AllChannelsTaskSortsPostsToTheirChannelsAndCountsThemForTheRanking()
        {
            Post("#t5ca a1");
            Post("#t5cb b1");
            Post("#t5ca a2");
            int id = TwitterAPControlData.GetInstance().AddSearchTweetData(
                Search(AppConst.TweetShowMode.AllChannel, AppConst.SearchType.Play, AppConst.SVStatus.Live, "#t5ca", "#t5cb"));

            Assert.Equal(AppConst.ErrCode.NoError, mRoot.StartTask(id));
            // Channel 0 (#t5ca) receives only its own two posts, newest first; #t5cb's post goes
            // to channel 1.
            Assert.Equal(new[] { "#t5ca a2", "#t5ca a1" }, WaitForPosts(id, 0, 2));
            var channels = TwitterAPControlData.GetInstance().GetSearchTweetData(id).channelData;
            Assert.Equal(new[] { "#t5cb b1" }, channels[1].tweetData.Select(t => t.text));
            // tweetCountForClimax counts the posts sorted into each channel: 2 for #t5ca and 1 for
            // #t5cb.
            Assert.Equal(new uint[] { 2, 1 }, channels.Select(c => c.tweetCountForClimax));
            End(id);

            // The ranking, as TwitterAPControl runs it with climax detection off.
            var rankChannels = new List<AppData.ChannelDataForClimax>
            {
                new AppData.ChannelDataForClimax { channelNo = 1, hashTag = "#t5cb", hashTag2 = "" },
                new AppData.ChannelDataForClimax { channelNo = 2, hashTag = "#t5ca", hashTag2 = "" },
            };
            int total = -1;
            // Climax detection is off and no climax callback is given; total starts at -1, so the
            // wait ends at the first ranking callback.
            TwManagerClimax.GetInstance().StartRankChList(rankChannels, false, null, true, (err, count, list) => total = count);
            WaitFor(() => total >= 0);
            TwManagerClimax.GetInstance().StopClimaxDetect();
            Assert.Equal(3, total);
            var ranking = CommonProc.GetRankingChannelList(rankChannels, uint.MaxValue);
            // Ranked by count: channel 2 (#t5ca, 2 posts) is first and channel 1 (#t5cb, 1 post)
            // is second; the reported total of 3 is their sum.
            Assert.Equal(new[] { (2u, 1u, 2ul), (1u, 2u, 1ul) }, ranking.Select(r => (r.channelNo, r.ranking, r.tweetCnt)));
        }

        [Fact]
        public void RecommendTaskHandsTheProgrammesRecommendedByDirectMessageToTheWindow()
        {
            var friend = mApi.SignIn("t5friend");
            // Only this message has the 録画「…」 日「…」 時「…」 form and goes to the viewer; the greeting
            // has no such form and the next message goes the other way, so Single expects exactly
            // one recommendation.
            Send(friend, mViewer, "録画「おすすめ番組」 日「12/24」 時「21:00」");
            Send(friend, mViewer, "t5 ただの挨拶");
            Send(mViewer, friend, "録画「t5自分の予約」");
            var search = Search(AppConst.TweetShowMode.Recommend, AppConst.SearchType.Play, AppConst.SVStatus.Live, "#t5rc");
            search.screenName = mViewer.screenName;
            int id = TwitterAPControlData.GetInstance().AddSearchTweetData(search);

            Assert.Equal(AppConst.ErrCode.NoError, mRoot.StartTask(id));
            WaitForPosts(id, 0, 1);
            var recommended = TwitterAPControlData.GetInstance().GetSearchTweetData(id).channelData[0].tweetData.Single().rsvMsgData;
            // userID is the sender's id, while screenName is the viewer's, the account whose
            // messages were read.
            Assert.Equal((AppConst.ReserveType.Select, friend.twitterID.ToString(), mViewer.screenName, "おすすめ番組", "0000/12/24", "21:00"),
                         (recommended.type, recommended.userID, recommended.screenName, recommended.titleName, recommended.sourceDate, recommended.sourceStart));
            End(id);
        }

        [Fact]
        public void RemoteReservationHandsAWellFormedOwnMessageOrPostParsedToTheRecorderAndLeavesOthers()
        {
            var owner = mApi.SignIn("t5owner");
            // The trailing 「BS 101」 part parses into sourceName "BS" and channelNo "101".
            Send(owner, owner, "録画「遠隔番組」 日「12/25」 時「20:00」 「BS 101」");
            Send(owner, owner, "t5 録画予約をお願い");
            Post("録画「投稿予約」 日「12/26」 時「21:00」", owner.screenName);
            var reserved = new List<AppData.ReserveMessageParseData>();
            int rounds = 0;
            // rounds counts only the notifications with start false, the ends of reservation
            // rounds, so rounds > 0 means at least one full round has run.
            mRoot.RemoteReserveRegistNotifyFunction((start, userSetTime) => { if (!start) Interlocked.Increment(ref rounds); },
                                                    data => { lock (reserved) reserved.Add(data); });

            Assert.Equal(AppConst.ErrCode.NoError, mRoot.RemoteReserveStart());
            WaitFor(() => rounds > 0);
            Assert.Equal(AppConst.ErrCode.NoError, mRoot.RemoteReserveStop());
            // The remote reservation job reports its end with AppSrchDataId 0 rather than with a
            // search id.
            WaitFor(() => { lock (mEnds) return mEnds.Any(p => p.AppSrchDataId == 0); });

            // reserved may also hold reservations for other accounts signed in to the fixture, so
            // only the owner's are checked.
            var byOwner = reserved.Where(d => d.screenName == owner.screenName).ToList();
            var parsed = byOwner.Single(d => d.titleName == "遠隔番組");
            Assert.Equal((AppConst.ReserveType.Remote, owner.twitterID.ToString(), "遠隔番組", "0000/12/25", "20:00", "BS", "101"),
                         (parsed.type, parsed.userID, parsed.titleName, parsed.sourceDate, parsed.sourceStart, parsed.sourceName, parsed.channelNo));
            // A post is answered by direct message too, to its author's id.
            var posted = byOwner.Single(d => d.titleName == "投稿予約");
            Assert.Equal((AppConst.ReserveType.Remote, owner.twitterID.ToString()), (posted.type, posted.userID));
            // The handled message is deleted; the other one stays, and the program sends no reply for it.
            Assert.Equal(new[] { "t5 録画予約をお願い" }, DirectMessages(owner));
        }

        [Fact]
        public void ClimaxDetectionReportsTheChannelWhosePostsRiseAndStopsWhenAsked()
        {
            var conf = new SettingInfo.ConfigData();
            SettingInfo.GetInstance().GetConfigData(ref conf);
            var levels = conf.climaxInfoList;
            var rise = new SettingInfo.ClimaxInfo { climaxDetectPercntage = 50, climaxDetectCount = 2 };
            // All three levels ask for a 50 percent rise over 2 counts; the original list is kept
            // in levels and restored in finally.
            conf.climaxInfoList = new List<SettingInfo.ClimaxInfo> { rise, rise, rise };
            SettingInfo.GetInstance().SetConfigData(ref conf);
            // calm gets its one post before detection starts and none after, so its count never
            // rises.
            Post("#t5calm c1");
            var hot = new AppData.ChannelDataForClimax { channelNo = 1, broadcastingStation = "hot", hashTag = "#t5hot", hashTag2 = "" };
            var calm = new AppData.ChannelDataForClimax { channelNo = 2, broadcastingStation = "calm", hashTag = "#t5calm", hashTag2 = "" };
            var climaxes = new List<List<AppData.ChannelDataForClimax>>();
            int ranks = 0;
            TwManagerClimax climax = TwManagerClimax.GetInstance();
            try
            {
                climax.StartRankChList(new List<AppData.ChannelDataForClimax> { calm, hot }, true, list => { lock (climaxes) climaxes.Add(list); },
                                       true, (err, total, list) => Interlocked.Increment(ref ranks));
                // Waiting for the first ranking before posting means hot rises from its earlier
                // count instead of starting with three posts.
                WaitFor(() => ranks > 0);
                Post("#t5hot h1");
                Post("#t5hot h2");
                Post("#t5hot h3");
                WaitFor(() => { lock (climaxes) return climaxes.Count > 0; });
                climax.StopClimaxDetect();
            }
            finally
            {
                conf.climaxInfoList = levels;
                SettingInfo.GetInstance().SetConfigData(ref conf);
            }

            Assert.Equal(new[] { "hot" }, climaxes[0].Select(c => c.broadcastingStation));
            // tweetCount is written into the channel objects passed in: hot ends at 3 posts, calm
            // at 1.
            Assert.Equal((3u, 1u), (hot.tweetCount, calm.tweetCount));
            int ranksAtStop = ranks;
            Post("#t5hot h4");
            // After StopClimaxDetect, neither a ranking callback nor a climax report follows, even
            // after a new hot post and 1.5 seconds.
            Thread.Sleep(1500);
            Assert.Equal(ranksAtStop, ranks);
            Assert.Single(climaxes);
        }

        [Fact]
        public void RecordedPostsAreFiledWithTheirIndexAndFoundAgainByKeywordInBothDirections()
        {
            string rec = Path.Combine(TempFolder(), "rec1");
            var counts = new List<(string, uint)>();
            // Receives the recording's .svd path and its post count when the recording task files
            // its posts.
            mRoot.RegistNotifySetTweetCnt((svd, count) => { lock (counts) counts.Add((svd, count)); });
            var search = Search(AppConst.TweetShowMode.Sequential, AppConst.SearchType.Save, AppConst.SVStatus.Recoding, "#t5rec");
            search.recodingFilePath = rec;
            search.startTime = DateTime.Now.AddMinutes(-1);
            foreach (string text in new[] { "#t5rec 野球 一", "#t5rec 天気 二", "#t5rec 野球 三 R&D", "#t5rec 野球 四" })
            {
                Post(text);
            }
            int id = TwitterAPControlData.GetInstance().AddSearchTweetData(search);
            Assert.Equal(AppConst.ErrCode.NoError, mRoot.StartTask(id));
            // Recorded posts are filed as TWR*.xml files in a twAPData folder under the recording
            // path.
            WaitFor(() => Directory.GetFiles(Path.Combine(rec, "twAPData"), "TWR*.xml").Length > 0);
            End(id);

            // Exactly one count report: the recording path with ".svd" added, and all 4 posts.
            Assert.Equal(new[] { (rec + ".svd", 4u) }, counts);
            var index = new TweetFileInfoList(Path.Combine(rec, "twAPData"));
            Assert.True(index.ReLoadFileList());
            // GetFutureFiles(0) lists the files from id 0 onwards; four posts fit in one file at
            // the usual save count.
            TweetFileInfo file = index.GetFutureFiles(0).Single();
            Model.TweetList.TweetDataEx.ReadFile(Path.Combine(rec, "twAPData", file.FileName), out var filed);
            // The index's FromId and ToId equal the first and last post ids in the file.
            Assert.Equal((filed.First().Key, filed.Last().Key, 4), (file.FromId, file.ToId, filed.Count));

            ulong hits = 0, programmes = 0;
            bool searched = false;
            var recordings = new List<TwManagerRecTweetSearch.TargetInfo> { new TwManagerRecTweetSearch.TargetInfo { mSvdPath = rec + ".svd", mProgramName = "番組", mServiceName = "局", mStartTime = search.startTime } };
            mRoot.SearchKeywordFromRecTweet(new List<string> { "野球" }, new List<string>(), 4,
                (conf, total, hitTweets, hitEvents, end) => { hits = hitTweets; programmes = hitEvents; searched = end; }, recordings);
            WaitFor(() => searched);
            Assert.Equal((3ul, 1ul), (hits, programmes));

            var scene = Search(AppConst.TweetShowMode.SceneSearch, AppConst.SearchType.Play, AppConst.SVStatus.Playing, "");
            scene.tweetExpanding = true;
            scene.svdFilePath = rec + ".svd";
            scene.readTweetCnt = 10;
            scene.searchId = 1;
            // The search mode sits in the upper 16 bits and the direction in the lower bits.
            scene.playingSearchMode = (AppConst.PLAY_TWEET_SEARCH_MODE_TWEETID << 16) | AppConst.PLAY_TWEET_SEARCH_VECTOR_FUTURE;
            id = TwitterAPControlData.GetInstance().AddSearchTweetData(scene);
            Assert.Equal(AppConst.ErrCode.NoError, mRoot.StartTask(id));
            Assert.Equal(new[] { "#t5rec 野球 四", "#t5rec 野球 三 R&D" }, WaitForPosts(id, 0, 2));
            scene.searchId = 3;
            scene.playingSearchMode = (AppConst.PLAY_TWEET_SEARCH_MODE_TWEETID << 16) | AppConst.PLAY_TWEET_SEARCH_VECTOR_PAST;
            // Same task, new start id and direction: SearchRequest runs the search again without
            // restarting the task.
            mRoot.UpdateTask(id, TwManagerBase.UpdateType.SearchRequest);
            Assert.Equal(new[] { "#t5rec 野球 三 R&D", "#t5rec 野球 一" }, WaitForPosts(id, 0, 2));
            End(id);

            // The exclusion word is looked for in the decoded text, as the keyword is ("&" comes escaped).
            searched = false;
            // The "R&D" post is now excluded, leaving 2 of the 3 keyword hits.
            mRoot.SearchKeywordFromRecTweet(new List<string> { "野球" }, new List<string> { "R&D" }, 4,
                (conf, total, hitTweets, hitEvents, end) => { hits = hitTweets; searched = end; }, recordings);
            WaitFor(() => searched);
            Assert.Equal(2ul, hits);
            // Removes the whole temp folder, the parent of the recording path.
            Directory.Delete(Path.GetDirectoryName(rec), true);
        }

        #region rules the jobs rest on
        /// <summary>
        /// With the interval flag off the item is not due even when asked to run now; with it on, a
        /// request is due at once, and without one it is due at 30 seconds elapsed but not at 29.
        /// </summary>
        [Theory]
        [InlineData(false, true, 60, false)]
        [InlineData(true, true, 0, true)]
        [InlineData(true, false, 30, true)]
        [InlineData(true, false, 29, false)]
        public void TimelineTaskIsDueOnRequestOrOnceItsIntervalHasPassed(bool intervalOn, bool execNow, int elapsedSeconds, bool due)
        {
            var item = new TwMngItemTimeLine(1, Search(AppConst.TweetShowMode.Sequential, AppConst.SearchType.Play, AppConst.SVStatus.Live, "#t5iv"));
            DateTime last = DateTime.Now;
            item.LastExecDt = last;
            item.mInterval = TimeSpan.FromSeconds(30);
            item.mIntervalExecFlag = intervalOn;
            item.mExecNow = execNow;

            Assert.Equal(due, item.CheckInterval(last.AddSeconds(elapsedSeconds)));
        }

        [Fact]
        public void RecordingStartsANewFileEachTimeTheSaveCountIsReachedAndIndexesEveryFile()
        {
            var conf = new SettingInfo.ConfigData();
            SettingInfo.GetInstance().GetConfigData(ref conf);
            int saveCount = conf.timeLineSaveCount;
            // A save count of 2 splits the 5 posts over at least 3 files; the old count is
            // restored in finally.
            conf.timeLineSaveCount = 2;
            SettingInfo.GetInstance().SetConfigData(ref conf);
            string rec = Path.Combine(TempFolder(), "rec2");
            var search = Search(AppConst.TweetShowMode.Sequential, AppConst.SearchType.Save, AppConst.SVStatus.Recoding, "#t5roll");
            search.recodingFilePath = rec;
            search.startTime = DateTime.Now.AddMinutes(-1);
            var posted = Enumerable.Range(1, 5).Select(n => "#t5roll " + n).ToList();
            posted.ForEach(text => Post(text));
            int id = TwitterAPControlData.GetInstance().AddSearchTweetData(search);
            try
            {
                mRoot.StartTask(id);
                // Waits for at least 3 files, the fewest that can hold 5 posts at 2 per file.
                WaitFor(() => Directory.GetFiles(Path.Combine(rec, "twAPData"), "TWR*.xml").Length >= 3);
                End(id);
            }
            finally
            {
                conf.timeLineSaveCount = saveCount;
                SettingInfo.GetInstance().SetConfigData(ref conf);
            }

            string folder = Path.Combine(rec, "twAPData");
            var index = new TweetFileInfoList(folder);
            index.ReLoadFileList();
            var files = index.GetFutureFiles(0);
            // The rebuilt index lists the same file names as the folder, order aside.
            Assert.Equal(Directory.GetFiles(folder, "TWR*.xml").Select(Path.GetFileName).OrderBy(n => n), files.Select(f => f.FileName).OrderBy(n => n));
            var texts = new List<string>();
            foreach (TweetFileInfo file in files)
            {
                Model.TweetList.TweetDataEx.ReadFile(Path.Combine(folder, file.FileName), out var filed);
                Assert.InRange(filed.Count, 1, 2);
                Assert.Equal((filed.First().Key, filed.Last().Key), (file.FromId, file.ToId));
                texts.AddRange(filed.Values.Select(t => t.text));
            }
            // "#t5roll 1" to "#t5roll 5" sort in posting order, so this proves every post was
            // filed exactly once across the files.
            Assert.Equal(posted, texts.OrderBy(t => t));
            Directory.Delete(Path.GetDirectoryName(rec), true);
        }

        [Fact]
        public void APostFetchedAgainByALaterPollOrByBothChannelTagAndKeywordIsShownOnce()
        {
            var search = Search(AppConst.TweetShowMode.Sequential, AppConst.SearchType.Play, AppConst.SVStatus.Live, "#t5dup");
            search.addHushTag = "t5dupkw";
            int id = TwitterAPControlData.GetInstance().AddSearchTweetData(search);
            var item = new TwMngItemTimeLine(id, search);
            // created_at uses the API's "ddd MMM dd HH:mm:ss +0000 yyyy" form; the invariant
            // culture keeps the day and month names in English, and the hashtag text has no '#'.
            var post = new Model.json.ResultItem
            {
                id = 77, created_at = DateTime.UtcNow.ToString("ddd MMM dd HH:mm:ss '+0000' yyyy", System.Globalization.CultureInfo.InvariantCulture),
                text = "#t5dup t5dupkw", user = new Model.json.TweetUser { screen_name = "t5someone" },
                entities = new Model.json.TweetEntities { hashtags = new List<Model.json.hashtagsEntityItem> { new Model.json.hashtagsEntityItem { text = "t5dup" } } },
            };

            // Two polls; each adds the same post twice to the tag list and once to the keyword
            // list, then merges, and only id 77 may remain.
            for (int poll = 0; poll < 2; poll++)
            {
                item.ClearTweetInnerList(true, false, true, true);
                item.AddTweetInnerList(post);
                item.AddTweetInnerList(post);
                item.AddTweetInnerListAddKey(post);
                item.MergeTweetToAppList(TwMngItemBase.SearchKeyworkMode.Interval);
            }

            Assert.Equal(new ulong[] { 77 }, TwitterAPControlData.GetInstance().GetSearchTweetData(id).channelData[0].tweetData.Select(t => t.id));
        }

        [Theory]
        [InlineData("t5kw", "今日はＴ５ＫＷです", true)]
        [InlineData("foo bar", "only bar here", true)]
        [InlineData("foo　bar", "only bar here", true)]
        [InlineData("\"foo bar\"", "foo and bar", false)]
        [InlineData("\"foo bar\"", "so foo bar", true)]
        [InlineData("", "anything", false)]
        public void AddedKeywordsMatchAnyWordIgnoringCaseAndWidth(string addKeywords, string text, bool match)
        {
            // Full-width "Ｔ５ＫＷ" matches "t5kw"; words split by an ASCII or ideographic space each
            // match on their own; a quoted phrase must appear whole; an empty keyword string
            // matches nothing.
            Assert.Equal(match, new TwCommon.HashTagCheckUtil().IsInAddKey(addKeywords, text));
        }

        [Fact]
        public void FilterSettingsHideUsersByNameAndPostsByWordIgnoringCase()
        {
            var filter = new SettingInfo.FilterData();
            SettingInfo.GetInstance().GetFilterData(ref filter);
            var saved = filter;
            filter.account = new List<string> { "T5Spammer" };
            filter.keyword = new List<string> { "ネタバレ", "Spoiler" };
            SettingInfo.GetInstance().SetFilterData(ref filter);
            var check = new TwCommon.HashTagCheckUtil();
            // Refresh reads the filter while the test values are set; the settings are restored at
            // once, and the checks below use what Refresh read.
            check.Refresh();
            SettingInfo.GetInstance().SetFilterData(ref saved);

            // Names match whole, ignoring case: "t5spammer2" is not caught by "T5Spammer".
            Assert.Equal(new[] { true, false }, new[] { check.isNGUser("t5spammer"), check.isNGUser("t5spammer2") });
            Assert.Equal(new[] { true, true, false }, new[] { check.isNGWord("これはネタバレ注意"), check.isNGWord("a SPOILER!"), check.isNGWord("平和な投稿") });
        }

        [Theory]
        [InlineData("abc", "#ABC", true)]
        [InlineData("abc", "#ab", false)]
        [InlineData("ａｂｃ", "#abc", true)]
        [InlineData("xyz", "#ab #xyz", true)]
        public void APostBelongsToAChannelWhenOneOfItsHashtagsIsAChannelTag(string postTag, string channelTags, bool belongs)
        {
            TwManagerBase manager = TwManagerAllchannels.GetInstance();
            var post = new Model.json.ResultItem
            {
                entities = new Model.json.TweetEntities { hashtags = new List<Model.json.hashtagsEntityItem> { new Model.json.hashtagsEntityItem { text = postTag } } },
            };

            // A tag matches a whole channel tag ignoring case and width, so "abc" does not match
            // "#ab"; a space-separated list matches on any one of its tags.
            Assert.Equal(belongs, manager.CheckChannnelTag(manager.CreateChannelTagChecker(post), manager.FormatChannelTagString(channelTags)));
        }
        #endregion

        #region helpers
        /// <summary>
        /// The manager timers and intervals, set as the setting window sets them (SettingInfo
        /// config) and read by TwCommon.ReloadConfig, before the managers are first made.
        /// </summary>
        private static void ShortIntervals()
        {
            var conf = new SettingInfo.ConfigData();
            SettingInfo.GetInstance().GetConfigData(ref conf);
            // Each timer is an "hh:mm:ss" string; one second keeps the waits short.
            conf.timeLineTimerInterval = "00:00:01";
            conf.timeLineCheckIntervalFore = "00:00:01";
            conf.timeLineCheckIntervalBack = "00:00:01";
            conf.allChannelCheckInterval = "00:00:01";
            conf.reserveTimerInterval = "00:00:01";
            SettingInfo.GetInstance().SetConfigData(ref conf);
            // Applies the saved settings to the managers' timers and intervals.
            TwCommon.ReloadConfig();
        }

        /// <summary>A new empty folder under the temp folder.</summary>
        private static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "t5-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private void Post(string text, string screenName = "t5viewer")
        {
            // The two null arguments are not used by any test here.
            Assert.Equal(AppConst.ErrCode.NoError, mRoot.SendTweet(text, screenName, null, null));
        }

        private void Send(SettingInfo.AccountData from, SettingInfo.AccountData to, string text)
        {
            // The recipient is given by id and screen name, the sender by screen name only.
            Assert.Equal(AppConst.ErrCode.NoError, mRoot.SendDirectMessage(to.twitterID.ToString(), to.screenName, text, from.screenName));
        }

        private static string[] DirectMessages(SettingInfo.AccountData account)
        {
            var ntf = new TwNotifyParam();
            // Reads the account's direct messages in DM mode; each text comes from
            // message_create.message_data.
            Assert.Equal(AppConst.ErrCode.NoError, new TwApiWrapper().TwApiMultiPage(TwApiWrapper.API_MODE.DM, account.screenName, null, null, null,
                                                                                   out ulong? idMax, out var messages, ref ntf));
            return messages.Cast<Model.json.DirectMessageEvents>().Select(m => m.message_create.message_data.text).ToArray();
        }

        private static AppData.SearchTweetData Search(AppConst.TweetShowMode showMode, AppConst.SearchType type, AppConst.SVStatus status, params string[] tags)
        {
            // An empty addHushTag adds no keywords, since IsInAddKey matches nothing for an empty
            // string.
            var search = new AppData.SearchTweetData { showMode = showMode, type = type, status = status, startTime = DateTime.Now, addHushTag = "" };
            foreach (string tag in tags)
            {
                // Each tag becomes one channel, named after the tag and with an empty second tag.
                search.channelData.Add(new AppData.ChannelData { broadcastingStation = tag, defaultHashTag = tag, hashTag2 = new SettingInfo.HashTag2 { presentTag = "" } });
            }
            return search;
        }

        /// <summary>Waits for a change notification after which the channel holds count posts, and returns their texts.</summary>
        private string[] WaitForPosts(int id, int channel, int count)
        {
            string[] texts = null;
            WaitFor(() =>
            {
                lock (mChanges)
                {
                    // Waits for a change notification for this search before reading, so an
                    // earlier read of the channel cannot satisfy the wait.
                    if (!mChanges.Any(p => p.AppSrchDataId == id))
                    {
                        return false;
                    }
                    // Clearing means the next call needs a new notification, even when this read
                    // still holds fewer than count posts.
                    mChanges.Clear();
                }
                texts = TwitterAPControlData.GetInstance().GetSearchTweetData(id).channelData[channel].tweetData.Select(t => t.text).ToArray();
                // At least count posts: the caller's assertion checks the exact list.
                return texts.Length >= count;
            });
            return texts;
        }

        private void End(int id)
        {
            Assert.Equal(AppConst.ErrCode.NoError, mRoot.EndTask(id));
            // EndTask returns before the task stops; its end notification confirms the stop, so a
            // following step does not run alongside it.
            WaitFor(() => { lock (mEnds) return mEnds.Any(p => p.AppSrchDataId == id); });
        }

        private static void WaitFor(Func<bool> done, int timeoutMs = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                // Polls every 50 ms and fails the test with "timed out" once timeoutMs (15 seconds
                // by default) has passed.
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out");
                Thread.Sleep(50);
            }
        }
        #endregion
    }
}
