using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using twitterAPforSV.Common;
using twitterAPforSV.Model;
using twitterAPforSV.Model.json;
using Xunit;
using static twitterAPforSV.AppConst;

namespace twitterAPforSV.Tests
{
    /// <summary>
    /// The jobs that read and post, through the classes the windows and managers call, against the
    /// API stand-in.
    /// </summary>
    [Collection("api")]
    public class ApiJobsTests
    {
        private readonly ApiStandIn mApi;

        /// <summary>
        /// xUnit passes in the one ApiStandIn shared by every class in the "api" collection, so
        /// accounts and posts on the server outlive each test; this is why every name is made
        /// unique.
        /// </summary>
        public ApiJobsTests(ApiStandIn api)
        {
            mApi = api;
        }

        private static string Unique(string prefix)
        {
            // The result is always 15 characters: the prefix plus the first 15-minus-prefix-length
            // hex digits of a GUID in "N" form (32 digits). For example, "signin" (6 characters)
            // takes 9 digits. A prefix longer than 15 characters makes Substring throw.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 15 - prefix.Length);
        }

        /// <summary>The account's user timeline, newest first, as TwManagerReserve reads it.</summary>
        private static List<TweetUserTimeLine> UserTimeline(string screenName)
        {
            var ntf = new TwNotifyParam();
            // Reads one day back, from yesterday onward. The NoError check makes a failed read
            // fail the test here rather than return an empty list.
            Assert.Equal(ErrCode.NoError, new TwApiWrapper().TwApiMultiPage(TwApiWrapper.API_MODE.USER_TL, screenName, null, null,
                DateTime.Today.AddDays(-1), out ulong? idMax, out List<jsonTweetBase> list, ref ntf));
            // Cast throws InvalidCastException during enumeration if an item in the list is not a
            // TweetUserTimeLine.
            return list.Cast<TweetUserTimeLine>().ToList();
        }

        /// <summary>The account's direct messages, newest first, as TwManagerRecommend reads them.</summary>
        private static List<DirectMessageEvents> DirectMessages(string screenName)
        {
            var ntf = new TwNotifyParam();
            Assert.Equal(ErrCode.NoError, new TwApiWrapper().TwApiMultiPage(TwApiWrapper.API_MODE.DM, screenName, null, null,
                DateTime.Today.AddDays(-1), out ulong? idMax, out List<jsonTweetBase> list, ref ntf));
            return list.Cast<DirectMessageEvents>().ToList();
        }

        [Fact]
        public void SignInByPinGivesWhatAccountRegistWindowStores()
        {
            string name = Unique("signin");
            var account = mApi.SignIn(name);

            Assert.Equal(name, account.screenName);
            Assert.NotEqual(0UL, account.twitterID);
            Assert.False(string.IsNullOrEmpty(account.token));
            Assert.False(string.IsNullOrEmpty(account.tokenSecret));
            // The stored tokens are the ones the account posts with.
            Assert.Equal(ErrCode.NoError, TwManagerRoot.GetInstance().SendTweet("signed in", name, null, null));
            // Single fails if the new account has no post or more than one.
            Assert.Equal("signed in", UserTimeline(name).Single().text);
        }

        [Fact]
        public void WrongPinThrowsSoTheWindowShowsThePinError()
        {
            var auth = new TwAppAuth();
            // GetUrl starts the PIN flow and must come before GetUserInfo.
            auth.GetUrl();

            Assert.Throws<WebException>(() => auth.GetUserInfo("0000000"));
            // After a failed PIN exchange no user or token is set, so nothing half signed in can
            // be stored.
            Assert.Null(auth.ScreenName);
            Assert.Null(auth.AccessToken);
        }

        [Fact]
        public void PostIsReadBackInTheTimelineWithItsText()
        {
            string name = Unique("post");
            mApi.SignIn(name);
            // The text mixes non-ASCII with &, <, >, %, + and quotes, characters that need
            // escaping on the way out and may come back entity-encoded.
            string text = "今夜の番組 A&B <特集> 100% + \"予告\"";

            Assert.Equal(ErrCode.NoError, TwManagerRoot.GetInstance().SendTweet(text, name, null, null));

            var post = UserTimeline(name).Single();
            // The timeline text is decoded before it is compared, because what comes back may be
            // entity-encoded.
            Assert.Equal(text, TwCommon.DecordTweetText(post.text));
            Assert.Equal(name, post.user.screen_name);
        }

        [Fact]
        public void RefusedPostShowsThePostingError()
        {
            string name = Unique("dup");
            mApi.SignIn(name);
            // The result of the first post is not checked; only the identical second post is meant
            // to be refused.
            TwManagerRoot.GetInstance().SendTweet("same text", name, null, null);

            // The raw code is then mapped for display with ErrCase.SendTweet, which turns it into
            // ErrTwUpdate.
            ErrCode ret = TwManagerRoot.GetInstance().SendTweet("same text", name, null, null);

            // As TweetPostWindow hands the result to MainWindow.DispError.
            Assert.Equal(ErrCode.ErrTwUpdate, CommonProc.ToDisplayErrCode(ret, ErrCase.SendTweet));
        }

        [Fact]
        public void ReplyIsPostedToTheTweetItAnswers()
        {
            string alice = Unique("rpa");
            string bob = Unique("rpb");
            mApi.SignIn(alice);
            mApi.SignIn(bob);
            TwManagerRoot.GetInstance().SendTweet("question", alice, null, null);
            ulong questionId = UserTimeline(alice).Single().id.Value;

            // The last two arguments name the account and the post being answered; both come back
            // as the reply's in_reply_to fields.
            Assert.Equal(ErrCode.NoError, TwManagerRoot.GetInstance().SendTweet("@" + alice + " answer", bob, alice, questionId));

            var reply = UserTimeline(bob).Single();
            Assert.Equal(questionId, reply.in_reply_to_status_id);
            Assert.Equal(alice, reply.in_reply_to_screen_name);
        }

        [Fact]
        public void HashtagSearchFindsThePostsOfEveryAccount()
        {
            string alice = Unique("hsa");
            string bob = Unique("hsb");
            // The channel tag holds non-ASCII text, so the query is sent with it percent-encoded;
            // Unique("t") adds 14 hex digits.
            string channelTag = "#番組" + Unique("t");
            string addedTag = "#" + Unique("tag");
            mApi.SignIn(alice);
            var bobAccount = mApi.SignIn(bob);
            TwManagerRoot.GetInstance().SendTweet("one " + channelTag, alice, null, null);
            TwManagerRoot.GetInstance().SendTweet("two " + addedTag, bob, null, null);
            TwManagerRoot.GetInstance().SendTweet("three, no tag", bob, null, null);

            // The query as TwManagerBase.JoinHashtag joins the channel tag and the added words.
            var ntf = new TwNotifyParam();
            // The search runs with bob's tokens and looks back one hour. It finds alice's post
            // too, because a search is not limited to the caller's own posts.
            ErrCode ret = new TwApiWrapper().TwApSearchAll(channelTag + " OR " + addedTag, null, null, DateTime.Now.AddHours(-1), null,
                TwCommon.GetConsumerKey(), TwCommon.GetConsumerSecret(), bobAccount.token, bobAccount.tokenSecret,
                out ulong? sinceId, out TweetSearchResult result, ref ntf, TwCommon.SearchApiPageMax_AllChannel, 1);

            Assert.Equal(ErrCode.NoError, ret);
            // The results come newest first, and the untagged post is left out.
            Assert.Equal(new[] { "two " + addedTag, "one " + channelTag }, result.statuses.Select(s => s.text));
            // The returned sinceId is the id of the newest result.
            Assert.Equal(result.statuses[0].id, sinceId);
        }

        [Fact]
        public void DirectMessageIsSentListedAndDeleted()
        {
            string alice = Unique("dma");
            string bob = Unique("dmb");
            var aliceAccount = mApi.SignIn(alice);
            var bobAccount = mApi.SignIn(bob);
            // The remote-reserve answer quotes the user's own request text, which may hold quotes
            // and line breaks.
            string text = "次のリモート予約に該当する録画可能な番組はありませんでした。『\"ニュース\"\n予約』";

            Assert.Equal(ErrCode.NoError,
                TwManagerRoot.GetInstance().SendDirectMessage(bobAccount.twitterID.ToString(), bob, text, alice));

            var message = DirectMessages(bob).Single();
            Assert.Equal(text, TwCommon.DecordTweetText(message.message_create.message_data.text));
            Assert.Equal(aliceAccount.twitterID.ToString(), message.message_create.sender_id);

            // The recipient deletes the message by its event id, after which bob's list comes back
            // empty.
            Assert.Equal(ErrCode.NoError, TwManagerRoot.GetInstance().Destroy(bob, message.ID.Value));
            Assert.Empty(DirectMessages(bob));
        }

        [Fact]
        public void RetweetAndFavouriteShowOnTheRetweetersTimeline()
        {
            string alice = Unique("rta");
            string bob = Unique("rtb");
            mApi.SignIn(alice);
            mApi.SignIn(bob);
            TwManagerRoot.GetInstance().SendTweet("worth sharing", alice, null, null);
            ulong postId = UserTimeline(alice).Single().id.Value;

            // Bob favourites the post before retweeting it. His timeline then holds only the
            // retweet, whose flags show both actions.
            Assert.Equal(ErrCode.NoError, TwManagerRoot.GetInstance().SendFavorites(bob, postId));
            Assert.Equal(ErrCode.NoError, TwManagerRoot.GetInstance().SendRetweet(bob, postId));

            var retweet = UserTimeline(bob).Single();
            Assert.Equal(postId, retweet.retweeted_status.id);
            Assert.True(retweet.favorited);
            Assert.True(retweet.retweeted);
        }

        [Fact]
        public void DestroyRemovesThePostAsTheReserveManagerDeletesHandledCommands()
        {
            string name = Unique("del");
            var account = mApi.SignIn(name);
            TwManagerRoot.GetInstance().SendTweet("to be deleted", name, null, null);
            ulong id = UserTimeline(name).Single().id.Value;

            // StatusesDestroy is called directly with the account's own tokens; the deleted post
            // is returned in the out parameter.
            ErrCode ret = new TwApiWrapper().StatusesDestroy(id, false, false, TwCommon.GetConsumerKey(), TwCommon.GetConsumerSecret(),
                account.token, account.tokenSecret, false, out TweetUserTimeLine deleted, out Exception ex);

            Assert.Equal(ErrCode.NoError, ret);
            Assert.Equal(id, deleted.id);
            Assert.Empty(UserTimeline(name));
        }

        /// <summary>
        /// The three ways the destroy call is made to fail: a tampered secret, an id that is not a
        /// real post (MissingTweet uses 1), and a real post that belongs to another account.
        /// </summary>
        public enum Fault { WrongTokenSecret, MissingTweet, OthersTweet }

        /// <summary>
        /// A 401 (bad signature) gives ErrAuth, a 404 Warning and a 403 ErrTwAPI; none is retried,
        /// so the call comes back before the pause between attempts would end.
        /// </summary>
        [Theory]
        [InlineData(Fault.WrongTokenSecret, ErrCode.ErrAuth)]
        [InlineData(Fault.MissingTweet, ErrCode.Warning)]
        [InlineData(Fault.OthersTweet, ErrCode.ErrTwAPI)]
        public void ClientAndAuthErrorsAreNotRetried(Fault fault, ErrCode expected)
        {
            string other = Unique("oth");
            mApi.SignIn(other);
            // A post by another account is made in every case, but only OthersTweet uses its id.
            TwManagerRoot.GetInstance().SendTweet("not yours", other, null, null);
            ulong id = fault == Fault.OthersTweet ? UserTimeline(other).Single().id.Value : 1UL;
            var account = mApi.SignIn(Unique("err"));
            var wrapper = new TwApiWrapper { ApParamTimeOutSleep = 10000 };
            // Appending a character changes the secret, so the request's signature no longer
            // matches the one the server computes.
            string secret = fault == Fault.WrongTokenSecret ? account.tokenSecret + "x" : account.tokenSecret;
            var watch = Stopwatch.StartNew();

            ErrCode ret = wrapper.StatusesDestroy(id, false, false, TwCommon.GetConsumerKey(), TwCommon.GetConsumerSecret(),
                account.token, secret, false, out TweetUserTimeLine deleted, out Exception ex);

            Assert.Equal(expected, ret);
            Assert.True(watch.ElapsedMilliseconds < wrapper.ApParamTimeOutSleep, $"took {watch.ElapsedMilliseconds} ms");
            Assert.IsType<WebException>(ex);
        }

        /// <summary>
        /// A server that cannot be reached is retried after the pause: a post made while it is down
        /// goes through when it is back in time, and gives ErrWebSv when it stays down.
        /// </summary>
        [Fact]
        public void UnreachableServerIsRetriedAfterThePause()
        {
            string name = Unique("retry");
            var account = mApi.SignIn(name);
            var wrapper = new TwApiWrapper { ApParamTimeOutSleep = 1000 };
            // A local function so that both posts use the same wrapper, with its 1,000 ms pause,
            // and the same tokens.
            ErrCode Post(string text) => wrapper.StatusesUpdate(text, null, null, null, null, false, false, true, true,
                TwCommon.GetConsumerKey(), TwCommon.GetConsumerSecret(), account.token, account.tokenSecret, false,
                out TweetUserTimeLine posted, out Exception ex);

            mApi.Server.Stop();
            // This call runs on the test thread while the server stays stopped, through every
            // attempt, and ends with ErrWebSv.
            ErrCode whileDown = Post("while down");
            Task<ErrCode> post = Task.Run(() => Post("back in time"));
            System.Threading.Thread.Sleep(300);
            // The server starts again about 300 ms after the background post's first attempt
            // fails, so its retry after the 1,000 ms pause reaches the server.
            mApi.Server.Start();

            Assert.Equal(ErrCode.ErrWebSv, whileDown);
            Assert.Equal(ErrCode.NoError, post.Result);
            // Only the background post reaches the timeline; the post made while the server was
            // down never arrives.
            Assert.Equal("back in time", UserTimeline(name).Single().text);
        }
    }
}
