/*
 * Builds channel data for the API test screens. GetChannelData fills a static ChannelData once
 * with fixed station values, then starts a TestRecTweet search and waits for its end callback
 * before attaching mTweetList as the channel's tweet data. All state is static and shared;
 * ViewRecTweetSearchInfo signals completion through the volatile mEndFlag that GetChannelData
 * polls.
 */
using static twitterAPforSV.AppConst;
using static twitterAPforSV.AppData;
using static twitterAPforSV.SettingInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using twitterAPforSV.ApiTest.TestView;
using twitterAPforSV.Common;
using twitterAPforSV.Model;
using twitterAPforSV.Model.json;
using twitterAPforSV.Model.TwUtils;

namespace twitterAPforSV
{
    class TestData
    {
        #region 放送局視聴予約モジュールからの情報
        /// <summary>
        /// 放送局視聴予約モジュールからの取得した予約番組情報リストを保持しているフィールド
        /// </summary>
        public static List<CandidateReserveProgram> mReserveProgramList = null;
        #endregion
        #region Twitter認証情報
        /// <summary> 認証情報：アカウント情報(ユーザ名) </summary>
        public static string mScreenName = null;
        /// <summary> 認証情報：アカウント情報(パスワード) </summary>
        public static string mPassword = null;
        #endregion

        #region メンバ変数
        /// <summary> CH情報 </summary>
        private static ChannelData mChannelData = new ChannelData();
        /// <summary> テスト動画検索用クラス </summary>
        private static TestRecTweet mTestRecTweet = new TestRecTweet();
        /// <summary> テスト動画検索 終了フラグ </summary>
        private static volatile bool mEndFlag = false;
        /// <summary> ツイートした情報をリストで保持しているフィールド </summary>
        private static List<TweetData> mTweetList = new List<TweetData>();
        #endregion

        #region CH情報データ作成
        /// <summary>
        /// ツイートデータ取得処理
        /// </summary>
        private static void GetTweetData()
        {
            // A fresh searcher per build, so no parameters from an earlier run carry over.
            mTestRecTweet = new TestRecTweet();

            List<string> orSearchWord = new List<string>();
            List<string> notSearchWord = new List<string>();

            // "RT" is the only OR keyword; the NOT list and the third parameter are empty.
            orSearchWord.Add("RT");

            mTestRecTweet.SetParameter(orSearchWord, notSearchWord,  string.Empty);

            // ViewRecTweetSearchInfo is passed as the progress callback; of its arguments only
            // endFlag is used.
            mTestRecTweet.ExecuteReturn(new NotifySearchKeywordState(ViewRecTweetSearchInfo));
        }

        protected static void ViewRecTweetSearchInfo(
            ulong confCnt,
            ulong totalCnt,
            ulong hitTweetCnt,
            ulong hitEventCnt,
            bool endFlag)
        {
            try
            {
                // The counts are ignored; only the end signal matters, written to a volatile field
                // so the polling loop in GetChannelData sees it.
                if (endFlag)
                {
                    mEndFlag = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// CH情報データ生成処理
        /// </summary>
        /// <returns>生成したCH情報データ</returns>
        public static ChannelData GetChannelData()
        {
            // The data is rebuilt whenever tweetData is empty, including after a build whose tweet
            // list stayed empty; otherwise the cached object is returned unchanged.
            if (mChannelData.tweetData.Count() <= 0)
            {
                mChannelData.broadcastingStation = "ＮＨＫ総合１・東京";
                mChannelData.channelNo = 11;
                mChannelData.defaultHashTag = "#nhk";
                mChannelData.hashTag2 = default(SettingInfo.HashTag2);
                mChannelData.networkID = 32736;
                mChannelData.serviceID = 1024;
                mChannelData.tweetData = new List<TweetData>();


                // Cleared before the search starts so the wait below cannot end on a signal from
                // an earlier run.
                mEndFlag = false;
                mTweetList.Clear();
                GetTweetData();

                Thread.Sleep(500);


                bool mIsCancel = false;
                // After a 500 ms pause the search is cancelled once, and the loop then spins until
                // the end callback sets mEndFlag.
                while (!mEndFlag)
                {
                    if (!mIsCancel)
                    {
                        mTestRecTweet.Cancel(true);
                        mIsCancel = true;
                    }
                }

                // The list object itself is assigned, so later changes to mTweetList also show in
                // the channel data.
                mChannelData.tweetData = mTweetList;
            }
            return mChannelData;
        }

        /// <summary>
        /// CreateAtToDateTime作成用
        /// </summary>
        private static DateTime CreateDateTime(string date_str)
        {
            DateTime createDateTime = new DateTime();
            string sFormat = "yyyyMMddHHmmss";

            // The input must match yyyyMMddHHmmss exactly, fourteen digits, or ParseExact throws
            // FormatException to the caller; the null provider means the current culture is used.
            createDateTime = DateTime.ParseExact(date_str, sFormat, null);

            return createDateTime;
        }
        #endregion

    }
}
