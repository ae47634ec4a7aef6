using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace twitterAPforSV.Model.TweetList
{
    /// <summary>
    /// 保存用ツイートデータ
    /// </summary>
    /// <remarks>
    /// ツイートファイル(TWR/TWA/TWSR_*.xml)には一覧の値をこのクラスのXML配列で保存する。
    /// キーは保存しない。読込時、検索結果情報を持つものは検索結果ID、それ以外はツイートIDをキーにする。
    /// </remarks>
    public class TweetDataEx
    {
        /// <summary>
        /// ツイート種別
        /// </summary>
        public enum TweetKind
        {
            Tweet,
            DirectMessage
        }

        public TweetKind mTweetKind;
        public ulong id;
        public DateTime time;
        public string iconFilePath;
        public string iconFileOrgUrl;                   // プロフィール画像のURL
        public string iconFileLocalPath;                // 保存先フォルダからのプロフィール画像の相対パス
        public string text;
        public string screenName;
        public string name;
        public bool favorited;
        public bool retweeted;
        public TweetDataEx retweeted_data;
        public List<AppData.TweetData.UrlsEntity> urlsEntity = new List<AppData.TweetData.UrlsEntity>();
        public List<HashtagsEntity> hashtagsEntity = new List<HashtagsEntity>();
        public List<AppData.TweetData.UserEntity> userEntity = new List<AppData.TweetData.UserEntity>();
        public List<AppData.TweetData.MediaEntity> mediaEntity = new List<AppData.TweetData.MediaEntity>();
        public AppData.ReserveMessageParseData mRsvMsgData;
        public SearchResultEntity searchResultEntity;

        /// <summary>
        /// ハッシュタグ情報
        /// </summary>
        public class HashtagsEntity
        {
            public string text;
            public int?[] indices;
        }

        /// <summary>
        /// 検索結果情報
        /// </summary>
        public class SearchResultEntity
        {
            public ulong searchId;
            public string serviceName;
            public string programName;
            public DateTime startTime;
            public string svdPath;
            public uint hitCnt;
        }

        /// <summary>
        /// 実体参照と制御文字をデコードした本文
        /// </summary>
        public string DecordText => TwCommon.DecordTweetText(text);

        public TweetDataEx()
        {
        }

        /// <summary>
        /// ツイート(タイムライン、検索結果)から作成
        /// </summary>
        public TweetDataEx(json.TweetUserTimeLine jsTweet)
        {
            mTweetKind = TweetKind.Tweet;
            id = jsTweet.id.GetValueOrDefault();
            time = TwCommon.CreateAtToDateTime(jsTweet.created_at);
            text = jsTweet.text;
            favorited = jsTweet.favorited;
            retweeted = jsTweet.retweeted;
            if (jsTweet.user != null)
            {
                screenName = jsTweet.user.screen_name;
                name = jsTweet.user.name;
                iconFileOrgUrl = jsTweet.user.profile_image_url;
            }
            if (jsTweet.retweeted_status != null)
            {
                retweeted_data = new TweetDataEx(jsTweet.retweeted_status);
                // リツイートのプロフィール画像は元ツイートのユーザーのもの(記録時に保存する画像と同じ)
                iconFileOrgUrl = retweeted_data.iconFileOrgUrl;
            }
            iconFilePath = iconFileOrgUrl;
            SetEntities(jsTweet.entities);
        }

        /// <summary>
        /// ダイレクトメッセージから作成
        /// </summary>
        public TweetDataEx(json.DirectMessageEvents jsTweet)
        {
            mTweetKind = TweetKind.DirectMessage;
            id = jsTweet.ID.GetValueOrDefault();
            time = TwCommon.CreatedTimestampToDateTime(jsTweet.created_timestamp);
            text = jsTweet.message_create.message_data.text;
            screenName = jsTweet.message_create.sender_screen_name;
            name = jsTweet.message_create.sender_name;
            iconFileOrgUrl = jsTweet.message_create.sender_profile_image_url;
            iconFilePath = iconFileOrgUrl;
            SetEntities(jsTweet.message_create.message_data.entities);
        }

        private void SetEntities(json.TweetEntities entities)
        {
            // 無いキーの一覧はnullのため、空の一覧のままにする
            if (entities == null)
            {
                return;
            }
            if (entities.urls != null)
            {
                urlsEntity = entities.urls.Select(n => new AppData.TweetData.UrlsEntity() { url = n.url, display_url = n.display_url, expanded_url = n.expanded_url, indices = n.indices }).ToList();
            }
            if (entities.hashtags != null)
            {
                hashtagsEntity = entities.hashtags.Select(n => new HashtagsEntity() { text = n.text, indices = n.indices }).ToList();
            }
            if (entities.user_mentions != null)
            {
                userEntity = entities.user_mentions.Select(n => new AppData.TweetData.UserEntity() { id = n.id, screenName = n.screen_name, name = n.name, indices = n.indices }).ToList();
            }
            if (entities.media != null)
            {
                mediaEntity = entities.media.Select(n => new AppData.TweetData.MediaEntity() { media_url = n.media_url, media_url_https = n.media_url_https, url = n.url, display_url = n.display_url, expanded_url = n.expanded_url, type = n.type, indices = n.indices }).ToList();
            }
        }

        /// <summary>
        /// アプリケーション用のツイートデータに変換
        /// </summary>
        public AppData.TweetData ToAppTweetData()
        {
            AppData.TweetData appTweet = new AppData.TweetData();
            appTweet.id = id;
            appTweet.time = time;
            appTweet.iconFilePath = iconFilePath;
            appTweet.text = DecordText;
            appTweet.screenName = screenName;
            appTweet.name = name;
            appTweet.favorited = favorited;
            appTweet.retweeted = retweeted;
            appTweet.retweeted_data = retweeted_data == null ? null : retweeted_data.ToAppTweetData();
            appTweet.urlsEntity = urlsEntity;
            appTweet.hashtagsEntity = hashtagsEntity.Select(n => new AppData.TweetData.HashtagsEntity() { text = n.text, indices = n.indices }).ToList();
            appTweet.userEntity = userEntity;
            appTweet.mediaEntity = mediaEntity;
            appTweet.rsvMsgData = mRsvMsgData;
            if (searchResultEntity != null)
            {
                appTweet.searchResultEntity = new AppData.TweetData.SearchResultEntity()
                {
                    searchId = searchResultEntity.searchId,
                    serviceName = searchResultEntity.serviceName,
                    programName = searchResultEntity.programName,
                    startTime = searchResultEntity.startTime,
                    svdPath = searchResultEntity.svdPath,
                    hitCnt = searchResultEntity.hitCnt
                };
            }
            return appTweet;
        }

        /// <summary>
        /// ツイートファイルへ保存
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="list">保存するツイート一覧</param>
        /// <param name="append">trueなら既存ファイルの内容に追加して保存</param>
        public static void WriteFile(string filePath, TweetDictionary<ulong, TweetDataEx> list, bool append)
        {
            TweetDictionary<ulong, TweetDataEx> writeList = list;
            if (append && File.Exists(filePath))
            {
                ReadFile(filePath, out writeList);
                foreach (KeyValuePair<ulong, TweetDataEx> pair in list)
                {
                    writeList[pair.Key] = pair.Value;
                }
            }

            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<TweetDataEx>));
                serializer.Serialize(fs, writeList.Values.ToList());
            }
        }

        /// <summary>
        /// ツイートファイルの読込
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="list">読み込んだツイート一覧</param>
        public static void ReadFile(string filePath, out TweetDictionary<ulong, TweetDataEx> list)
        {
            List<TweetDataEx> readList;
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<TweetDataEx>));
                readList = (List<TweetDataEx>)serializer.Deserialize(fs);
            }

            list = new TweetDictionary<ulong, TweetDataEx>();
            foreach (TweetDataEx tweet in readList)
            {
                list[tweet.searchResultEntity == null ? tweet.id : tweet.searchResultEntity.searchId] = tweet;
            }
        }
    }
}
