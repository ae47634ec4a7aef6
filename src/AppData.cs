/*
 * Defines the plain data classes the application passes between its components: tweets with their
 * entities, channel and program details, search requests, parsed reservation messages, climax
 * counts and UI search states. Most classes are public fields with no logic. The exceptions are
 * the shallow Clone methods, the bit tests on SearchTweetData.playingSearchMode, the text form of
 * ChannelDataForClimax, and the clear methods of ApCommonData and KeywordSearchState.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace twitterAPforSV
{
    /// <summary>
    /// アプリケーションデータ定義クラス
    /// </summary>
    public class AppData
    {
        /// <summary>
        /// ツイートデータ
        /// </summary>
        public class TweetData
        {
            public ulong id;
            public DateTime time;
            public string iconFilePath;
            public string text;
            public string screenName;
            public string name;
            public bool favorited;
            public bool retweeted;
            /// <summary>
            /// A nested TweetData, so a tweet can carry another tweet's full data, including that
            /// tweet's own entity lists.
            /// </summary>
            public TweetData retweeted_data;
            /// <summary>
            /// The entity lists have no initializer and start as null, unlike the lists in
            /// ChannelData and SearchTweetData.
            /// </summary>
            public List<UrlsEntity> urlsEntity;
            public List<HashtagsEntity> hashtagsEntity;
            public List<UserEntity> userEntity;
            public List<MediaEntity> mediaEntity;
            public ReserveMessageParseData rsvMsgData;
            public bool isFiltering;
            public bool isHead;
            public SearchResultEntity searchResultEntity;

            /// <summary>
            /// URL情報
            /// </summary>
            public class UrlsEntity
            {
                public string url;
                public string display_url;
                public string expanded_url;
                /// <summary>
                /// The array starts as null, and each element is a nullable int, so any single
                /// element may also be null.
                /// </summary>
                public int?[] indices;
            }

            /// <summary>
            /// ハッシュタグ情報
            /// </summary>
            public class HashtagsEntity
            {
                public string text;
                public int?[] indices;
            }

            /// <summary>
            /// ユーザ情報
            /// </summary>
            public class UserEntity
            {
                /// <summary>
                /// Nullable, unlike TweetData.id, so a user entity may have no ID.
                /// </summary>
                public ulong? id;
                public string screenName;
                public string name;
                public int?[] indices;
            }

            /// <summary>
            /// メディア情報
            /// </summary>
            public class MediaEntity
            {
                public string media_url;
                public string media_url_https;
                public string url;
                public string display_url;
                public string expanded_url;
                public string type;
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
                /// <summary>
                /// A uint counter that starts at 0 when the object is created.
                /// </summary>
                public uint hitCnt;
            }
        }

        /// <summary>
        /// 番組データ
        /// </summary>
        public class ProgramData
        {
            public string programName;
            public DateTime programStartTime;
        }

        /// <summary>
        /// チャンネル詳細情報
        /// </summary>
        public class ChannelDetailInfo
        {
            /// <summary>
            /// Initialized here, so every new ChannelDetailInfo has an empty program list rather
            /// than null.
            /// </summary>
            public List<ProgramData> programList = new List<ProgramData>();
        }

        /// <summary>
        /// チャンネルデータ
        /// </summary>
        public class ChannelData
        {
            public string broadcastingStation;
            public string defaultHashTag;
            public SettingInfo.HashTag2 hashTag2;
            public uint networkID;
            public uint serviceID;
            public ushort channelNo;
            public uint tweetCountForClimax;
            public uint tweetCountForClimax2;
            /// <summary>
            /// Both members start as new empty objects, so code that adds tweets or programs to a
            /// freshly created ChannelData needs no null check.
            /// </summary>
            public ChannelDetailInfo detailInfo = new ChannelDetailInfo();
            public List<TweetData> tweetData = new List<TweetData>();
        }

        /// <summary>
        /// ツイート検索データ
        /// </summary>
        public class SearchTweetData
        {
            public AppConst.TweetShowMode showMode;
            public uint currentChannelNo;
            public uint tunerID;
            public AppConst.SearchType type;
            public AppConst.SVStatus status;
            public string addHushTagFilePath;
            public string recodingFilePath;
            public DateTime startTime;
            public string addHushTag;
            public string screenName;
            /// <summary>
            /// Packs two groups of flags. In the bits from 16 upward, bit 16 selects search by play
            /// time and bit 17 search by tweet ID. In the low bits, bit 0 means past and bit 1
            /// means future. The four Play methods below test these bits.
            /// </summary>
            public uint playingSearchMode;
            public DateTime playingSearchTime;
            public ulong playingSearchTweetID;
            public ulong searchId;
            public ushort readTweetCnt;
            public bool tweetExpanding;
            public string svdFilePath;
            /// <summary>
            /// Starts as an empty list. Clone copies only the reference, so a clone and its source
            /// share this list and the ChannelData objects in it.
            /// </summary>
            public List<ChannelData> channelData = new List<ChannelData>();

            /// <summary>
            /// 複製
            /// </summary>
            /// <returns>複製したデータ</returns>
            public SearchTweetData Clone()
            {
                // MemberwiseClone is shallow: value fields and string references are copied, but
                // the clone shares channelData and its ChannelData objects with the source.
                // Changes made to them through the clone therefore appear in the original.
                return (SearchTweetData)MemberwiseClone();
            }

            /// <summary>
            /// 再生時刻による検索か
            /// </summary>
            public bool PlaySearchModePlayTime()
            {
                // Tests bit 16. For example, a mode of 0x20001 has bits 17 and 0 set, so this
                // returns false, PlaySearchModeTweetID returns true, PlaySearchTweetIDPast returns
                // true and PlaySearchTweetIDFuture returns false.
                if (((playingSearchMode >> 16) & 1u) == 0u)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// ツイートIDによる検索か
            /// </summary>
            public bool PlaySearchModeTweetID()
            {
                // Tests bit 17 only. It and PlaySearchModePlayTime read separate bits, so both can
                // be true at once, or both false when the upper bits are 0.
                if (((playingSearchMode >> 16) & 2u) == 0u)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// 過去方向の検索か
            /// </summary>
            public bool PlaySearchTweetIDPast()
            {
                // Tests bit 0 and ignores the kind bits, so it can be true even when
                // PlaySearchModeTweetID is false.
                if ((playingSearchMode & 1u) == 0u)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// 未来方向の検索か
            /// </summary>
            public bool PlaySearchTweetIDFuture()
            {
                // Tests bit 1. Past and future are independent bits, so a low value of 3 makes
                // this method and PlaySearchTweetIDPast both return true.
                if ((playingSearchMode & 2u) == 0u)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 予約メッセージ解析データ
        /// </summary>
        public class ReserveMessageParseData
        {
            public AppConst.ReserveType type;
            public string userID;
            public string screenName;
            public string titleName;
            /// <summary>
            /// The date and the start are kept as raw strings here, while CandidateReserveProgram
            /// holds its times as DateTime values.
            /// </summary>
            public string sourceDate;
            public string sourceStart;
            public string sourceName;
            public string channelNo;
            public string recordingQuality;
            public string priority;
            public string originalText;
        }

        /// <summary>
        /// 予約候補番組
        /// </summary>
        public class CandidateReserveProgram
        {
            public string titleName;
            public DateTime sourceStart;
            public DateTime sourceEnd;
            public string sourceName;
            public uint networkID;
            public uint serviceID;
            public uint channelNo;
        }

        /// <summary>
        /// 盛り上がり用チャンネルデータ
        /// </summary>
        public class ChannelDataForClimax
        {
            public uint sourceID;
            public uint networkID;
            public uint transportStreamID;
            public uint serviceID;
            public uint channelNo;
            public string broadcastingStation;
            public string hashTag;
            public string hashTag2;
            public uint tweetCount;

            /// <summary>
            /// 文字列化
            /// </summary>
            /// <returns>内容文字列</returns>
            public override string ToString()
            {
                // Builds one line of "[label:value]" pairs with no separators between them, for
                // example "[networkID:4][tsID:1]...". channelNo is not among the fields written.
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("[sroucdID:{0}]", sourceID);
                sb.AppendFormat("[networkID:{0}]", networkID);
                sb.AppendFormat("[tsID:{0}]", transportStreamID);
                sb.AppendFormat("[serviceID:{0}]", serviceID);
                sb.AppendFormat("[放送局名:{0}]", broadcastingStation);
                sb.AppendFormat("[hashTag:{0}]", hashTag);
                sb.AppendFormat("[hashTag2:{0}]", hashTag2);
                sb.AppendFormat("[tweetCount:{0}]", tweetCount);
                return sb.ToString();
            }
        }

        /// <summary>
        /// AP共通データ
        /// </summary>
        public class ApCommonData
        {
            /// <summary>
            /// Starts as an empty string rather than null, and ClearBySVUI sets it back to empty.
            /// </summary>
            public string AddHashTag = string.Empty;

            /// <summary>
            /// 複製
            /// </summary>
            /// <returns>複製したデータ</returns>
            public ApCommonData Clone()
            {
                // Shallow copy, but the only field is a string, so assigning a new value in the
                // clone leaves the source unchanged.
                return (ApCommonData)MemberwiseClone();
            }

            /// <summary>
            /// SVUIによるクリア
            /// </summary>
            public void ClearBySVUI()
            {
                AddHashTag = string.Empty;
            }
        }

        /// <summary>
        /// キーワード検索状態
        /// </summary>
        public class KeywordSearchState
        {
            private bool mIsDispPanel;
            private bool mIsSearching;
            private bool mIsSearchStopping;
            private bool mIsChanged;
            private bool mIsSvdPlayed;
            public twitterAPforSV.UIControl.TweetControl mFindTweetControl;
            public string mSvdFilePath = string.Empty;
            public string mSearchKeyword = string.Empty;
            /// <summary>
            /// Starts at -1, and SearchClear leaves it unchanged.
            /// </summary>
            public int mFindIndex = -1;

            public bool IsDispPanel
            {
                get { return mIsDispPanel; }
                set { mIsDispPanel = value; }
            }

            public bool IsSearching
            {
                get { return mIsSearching; }
                set { mIsSearching = value; }
            }

            public bool IsSearchStoppiing
            {
                get { return mIsSearchStopping; }
                set { mIsSearchStopping = value; }
            }

            public bool IsChanged
            {
                get { return mIsChanged; }
                set { mIsChanged = value; }
            }

            public bool IsSvdPlayed
            {
                get { return mIsSvdPlayed; }
                set { mIsSvdPlayed = value; }
            }

            /// <summary>
            /// 検索状態クリア
            /// </summary>
            public void SearchClear()
            {
                // Resets the searching, stopping, changed and played flags and empties the keyword
                // and the SVD path. Panel visibility, mFindTweetControl and mFindIndex keep their
                // values.
                mIsSearching = false;
                mIsSearchStopping = false;
                mSearchKeyword = string.Empty;
                mIsChanged = false;
                mIsSvdPlayed = false;
                mSvdFilePath = string.Empty;
            }
        }

        /// <summary>
        /// 録画検索SVD再生状態
        /// </summary>
        public class RecSearchSvdPlayStatus
        {
            public string mSvdPath;
            /// <summary>
            /// A plain path-and-flag pair with no initializers, so mSvdPath starts as null and
            /// mLooked as false.
            /// </summary>
            public bool mLooked;
        }

        /// <summary>
        /// シーン検索状態
        /// </summary>
        public class SceneSearchState
        {
            public bool isSearching;
            public SettingInfo.LookType lookType;
            public SettingInfo.RecordDateType recDateType;
            public SettingInfo.GenreType genreType;
            public bool isOpen;
            public ulong programCnt;
            public ulong tweetCnt;
            public ulong collectMinId;
            public ulong expandMinId;
            /// <summary>
            /// Initialized to empty strings rather than null. The counters and IDs above start at
            /// 0, and the flags start as false.
            /// </summary>
            public string keyword = string.Empty;
            public string svdPath = string.Empty;
        }
    }
}
