using twitterAPforSV.Model.TweetList;

namespace twitterAPforSV.Model
{
    /// <summary>
    /// 全チャンネル検索のチャンネル毎のアイテム
    /// </summary>
    public class TwMngItemAllChannels : TwMngItemBase
    {
        public TwMngItemAllChannels(int id, AppData.SearchTweetData appSrchData, int chNo, AppData.ChannelData appChData)
            : base(id, appSrchData)
        {
            mAppChDataChNo = chNo;
            mAppChData = appChData;
        }

        /// <summary>
        /// ツイート情報を内部リストに追加
        /// </summary>
        /// <returns>追加したツイートのID。追加済み、またはNGユーザー/NGワードに該当して追加しない場合は0</returns>
        public override ulong AddTweetInnerList(json.ResultItem jsTweet)
        {
            TweetDataEx tweetData = new TweetDataEx(jsTweet);
            // リツイートは元ツイートのユーザーと本文で判定する
            TweetDataEx checkTweet = tweetData.retweeted_data == null ? tweetData : tweetData.retweeted_data;
            if (mInnerTweetList.ContainsKey(tweetData.id) ||
                TwCommon.hashTagCheckUtil.isNGUser(checkTweet.screenName) ||
                TwCommon.hashTagCheckUtil.isNGWord(checkTweet.DecordText))
            {
                return 0;
            }
            mInnerTweetList.Add(tweetData.id, tweetData);
            return tweetData.id;
        }
    }
}
