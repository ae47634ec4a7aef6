/*
 * Data contracts for tweet payloads. A search result wraps a list of status items, and each status
 * nests its author and entities, plus the retweeted original when there is one. Statuses expose
 * their id and creation time through jsonTweetBase overrides. A direct-message page pairs a cursor
 * with a list of event objects.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace twitterAPforSV.Model.json
{
    [DataContract]
    public class TweetSearchResult
    {
        [DataMember]
        public List<ResultItem> statuses;
    }

    [DataContract]
    public class TweetUserTimeLine : jsonTweetBase
    {
        /// <summary>
        /// favorited and retweeted are not nullable, so a missing key leaves them false.
        /// </summary>
        [DataMember]
        public bool favorited;
        [DataMember]
        public String created_at;
        [DataMember]
        public ulong? id;
        [DataMember]
        public String id_str;
        [DataMember]
        public String text;
        [DataMember]
        public bool retweeted;
        [DataMember]
        public ulong? in_reply_to_user_id;
        [DataMember]
        public String in_reply_to_screen_name;
        [DataMember]
        public ulong? in_reply_to_status_id;
        [DataMember]
        public TweetEntities entities;
        [DataMember]
        public TweetUser user;
        /// <summary>
        /// This field is self-referential: a retweet carries the original status in the same shape,
        /// and the field stays null when the key is absent.
        /// </summary>
        [DataMember]
        public TweetUserTimeLine retweeted_status;

        /// <summary>
        /// ID and CreateAt let code typed against jsonTweetBase read id and created_at without
        /// knowing the concrete class.
        /// </summary>
        public override ulong? ID
        { get { return this.id; } }

        public override string CreateAt
        { get { return this.created_at; } }
    }

    /// <summary>
    /// ResultItem adds no members and reuses the timeline status shape for search results.
    /// </summary>
    [DataContract]
    public class ResultItem : TweetUserTimeLine
    {
        
    }

    [DataContract]
    public class TweetUser : jsonTweetBase
    {
        [DataMember] public String name;
        [DataMember] public String profile_image_url;
        [DataMember] public String profile_image_url_https;
        [DataMember] public ulong? id;
        [DataMember] public String id_str;
        [DataMember] public String lang;
        [DataMember] public TweetEntities entities;
        [DataMember] public String screen_name;
    }

    [DataContract]
    public class TwitterDirectMessage : jsonTweetBase
    {
        [DataMember]
        public String next_cursor;
        [DataMember]
        public List<DirectMessageEvents> events;
    }
}
