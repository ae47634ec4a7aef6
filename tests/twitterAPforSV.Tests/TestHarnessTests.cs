/*
 * Drives TestAutoTweet's auto-post, timeline listing, bulk delete and auto direct-message jobs
 * through their callbacks and checks what they report. Each job reports through a callback that
 * may run on another thread, so every test collects messages under a lock and polls with WaitFor
 * until the exit call supplies the closing text. Bulk delete is run only after ListUserTimeLine in
 * these tests, and it works over the posts that harness last listed. Post writes directly through
 * TwManagerSend for a screen name signed in with mApi.SignIn.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using twitterAPforSV.Model;
using Xunit;

namespace twitterAPforSV.Tests
{
    /// <summary>
    /// The developer test harness's jobs (TestAutoTweet, called as TwitterTest's buttons call it)
    /// against the API stand-in: automatic posting, user-timeline listing, bulk delete and
    /// automatic direct message. Each test signs in its own account, which the harness takes as
    /// the last-login account.
    /// </summary>
    [Collection("api")]
    public class TestHarnessTests
    {
        /// <summary>
        /// Shared by the tests of the "api" collection through xUnit's collection fixture, so
        /// sign-ins persist across tests; each test uses its own screen names to keep posts apart.
        /// </summary>
        private readonly ApiStandIn mApi;

        public TestHarnessTests(ApiStandIn api)
        {
            mApi = api;
        }

        [Fact]
        public void AutoTweetPostsEverySecondUntilStopped()
        {
            mApi.SignIn("h_auto");
            var harness = new TestAutoTweet();
            var progress = new List<string>();
            string end = null;

            // An isExit call carries the closing message and any other call carries one progress
            // line; both are written under the lock because the test thread reads them while the
            // job runs.
            Assert.True(harness.AutoTweetStart((isExit, msg) => { lock (progress) { if (isExit) end = msg; else progress.Add(msg); } }, true));
            // A second harness is expected to be refused while the first run is active.
            Assert.False(new TestAutoTweet().AutoTweetStart((isExit, msg) => { }, true));
            // Waiting for the first progress line ensures at least one post exists before
            // stopping.
            WaitFor(() => { lock (progress) return progress.Any(m => m.StartsWith("cnt=1, text=■Auto Tweet■")); });
            harness.AutoTweetStop();
            WaitFor(() => end != null);

            // The closing text carries the post count, e.g. 中断により終了(ツイート数:3) yields 3, and the
            // timeline must then hold exactly that many auto posts.
            int posted = int.Parse(Regex.Match(end, @"^中断により終了\(ツイート数:(\d+)\)$").Groups[1].Value);
            Assert.True(posted >= 1);
            Assert.Equal(posted, ListUserTimeLine(harness).Count(text => text.StartsWith("■Auto Tweet■\r\n投稿時間 [")));
        }

        [Fact]
        public void UserTimeLineListsTheSignedInAccountsOwnPostsNewestFirst()
        {
            // Another account's post is added first, so the listing is shown to keep only the
            // signed-in account's posts.
            mApi.SignIn("h_tl_other");
            Post("h_tl_other", "not mine");
            mApi.SignIn("h_tl");
            Post("h_tl", "first");
            Post("h_tl", "second");
            var harness = new TestAutoTweet();

            string end;
            Assert.Equal(new[] { "second", "first" }, ListUserTimeLine(harness, out end));
            Assert.StartsWith("正常終了\r\n総ツイート数(最大200件):2\r\n", end);
        }

        [Fact]
        public void HarnessOpenedBeforeTheFirstSignInListsWithTheAccountSignedInLater()
        {
            // The stored accounts are saved, emptied while the harness is constructed, then
            // restored, so the harness starts knowing no account and must use the one signed in
            // afterwards.
            var accounts = new List<SettingInfo.AccountData>();
            SettingInfo.GetInstance().GetAccount(ref accounts);
            var none = new List<SettingInfo.AccountData>();
            SettingInfo.GetInstance().SetAccount(ref none);
            var harness = new TestAutoTweet();
            SettingInfo.GetInstance().SetAccount(ref accounts);
            mApi.SignIn("h_first");
            Post("h_first", "after the first start");

            Assert.Equal(new[] { "after the first start" }, ListUserTimeLine(harness));
        }

        [Fact]
        public void BulkDeleteRemovesTheListedPostsHoldingTheKeywordOnly()
        {
            mApi.SignIn("h_del");
            Post("h_del", "keep this");
            Post("h_del", "delete me 1");
            Post("h_del", "delete me 2");
            var harness = new TestAutoTweet();
            ListUserTimeLine(harness);

            var run = Delete(harness, "delete me");

            // Three posts were listed and two hold the keyword, giving 3, 2 and 0 with one
            // unmatched; Cleared follows the listing order, newest first.
            Assert.Equal("削除結果\r\n総UserTimeLine数 : 3\r\n削除したツイート数 : 2\r\n失敗したツイート数 : 0", run.Info);
            Assert.False(run.Failed);
            Assert.Equal(1, run.Unmatched);
            Assert.Equal(new[] { "delete me 2", "delete me 1" }, run.Cleared);
            Assert.Equal(new[] { "keep this" }, ListUserTimeLine(harness));
        }

        [Fact]
        public void BulkDeleteCountsAPostGoneFromTheServerAsFailedAndKeepsItForTheNextRun()
        {
            mApi.SignIn("h_del_gone");
            Post("h_del_gone", "delete me a");
            Post("h_del_gone", "delete me b");
            var harness = new TestAutoTweet();
            ListUserTimeLine(harness);
            // A second harness deletes "delete me a" from the server first, so the first harness's
            // listing still holds a post that is already gone.
            var other = new TestAutoTweet();
            ListUserTimeLine(other);
            Delete(other, "delete me a");

            var run = Delete(harness, "delete me");
            Assert.Equal("削除結果\r\n総UserTimeLine数 : 2\r\n削除したツイート数 : 1\r\n失敗したツイート数 : 1", run.Info);
            Assert.True(run.Failed);

            // The failed post stays listed: total 1, deleted 0, failed 1 again.
            run = Delete(harness, "delete me");
            Assert.Equal("削除結果\r\n総UserTimeLine数 : 1\r\n削除したツイート数 : 0\r\n失敗したツイート数 : 1", run.Info);
        }

        [Fact]
        public void AutoDMSendsToTheOwnAccountEverySecondUntilStopped()
        {
            mApi.SignIn("h_dm");
            var harness = new TestAutoTweet();
            var progress = new List<string>();
            string end = null;
            // Starts true so the check below fails unless the exit call reports success.
            bool endErr = true;

            harness.AutoDMStart((isExit, isErr, msg) => { lock (progress) { if (isExit) { endErr = isErr; end = msg; } else progress.Add(msg); } }, "dm test");
            // Also stops waiting if the run ends early, so an error exit is reported by the
            // assertion with its message.
            WaitFor(() => { lock (progress) return progress.Contains("投稿数:1") || end != null; });
            harness.AutoDMStop();
            WaitFor(() => end != null);

            Assert.False(endErr, end);
            int sent = int.Parse(Regex.Match(end, @"^DM投稿完了\(総投稿数:(\d+)\)").Groups[1].Value);
            Assert.True(sent >= 1);
            string listed = string.Empty;
            Assert.True(harness.GetMyDMList(ref listed), listed);
            // The own-DM count must equal the count the exit message reported.
            Assert.Equal("一週間以内のDM投稿数:" + sent, listed);
        }

        /// <summary>Posts as TwitterTest's post path does (TwManagerSend, the account by screen name).</summary>
        private static void Post(string screenName, string text)
        {
            Assert.Equal(AppConst.ErrCode.NoError, TwManagerSend.GetInstance().SendTweet(text, screenName, "", null));
        }

        /// <summary>The callbacks of one bulk-delete run.</summary>
        private sealed class DeleteRun
        {
            public List<string> Cleared = new List<string>();
            public string Info;
            public int Unmatched;
            public bool Failed;
        }

        /// <summary>Runs the harness's bulk delete of the listed posts holding keyword to its end.</summary>
        private static DeleteRun Delete(TestAutoTweet harness, string keyword)
        {
            var run = new DeleteRun();
            string info = null;
            // The exit call carries the summary text, unmatched count and error flag; each other
            // call carries one deleted post's text.
            harness.DestoryUserTL((isExit, delInfo, clearStr, cntNoClear, isErr) =>
            {
                lock (run)
                {
                    if (isExit) { run.Unmatched = cntNoClear; run.Failed = isErr; info = delInfo; }
                    else run.Cleared.Add(clearStr);
                }
            }, keyword);
            // info stays null until the exit call, which is what WaitFor polls for.
            WaitFor(() => info != null);
            run.Info = info;
            return run;
        }

        private static List<string> ListUserTimeLine(TestAutoTweet harness)
        {
            string end;
            return ListUserTimeLine(harness, out end);
        }

        /// <summary>Runs the harness's user-timeline listing and returns the texts it listed.</summary>
        private static List<string> ListUserTimeLine(TestAutoTweet harness, out string end)
        {
            var listed = new List<string>();
            string last = null;
            bool failed = false;
            // Progress calls add one post text each; the exit call carries the closing text and
            // error flag.
            harness.GetUserTimeLine((isExit, text, isErr) => { lock (listed) { if (isExit) { failed = isErr; last = text; } else listed.Add(text); } });
            WaitFor(() => last != null);
            // A failed listing fails the test with its closing text as the message.
            Assert.False(failed, last);
            end = last;
            return listed;
        }

        private static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                // Each wait is capped at 20 seconds, polling every 20 ms.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
