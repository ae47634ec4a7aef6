/*
 * Data-contract classes for the entities object of a tweet or user: lists of media, URLs, user
 * mentions and hashtags. Field names match the input keys because no DataMember gives a Name. Each
 * item keeps its link or text fields plus an indices array.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace twitterAPforSV.Model.json
{
    [DataContract]
    public class TweetEntities
    {
        /// <summary>
        /// Any list stays null when its key is absent from the input, so callers need to check
        /// before iterating.
        /// </summary>
        [DataMember] public List<mediaEntityItem> media;
        [DataMember] public List<urlsEntityItem> urls;
        [DataMember] public List<user_mentionsEntityItem> user_mentions;
        [DataMember] public List<hashtagsEntityItem> hashtags;
    }

    [DataContract]
    public class mediaEntityItem
    {
        [DataMember] public String media_url;
        [DataMember] public String media_url_https;
        [DataMember] public String url;
        [DataMember] public String display_url;
        [DataMember] public String expanded_url;
        [DataMember] public String type;

        /// <summary>
        /// The elements of indices are nullable, so a null entry in the array still deserializes.
        /// </summary>
        [DataMember] public int?[] indices;
    }

    [DataContract]
    public class urlsEntityItem
    {
        [DataMember] public String url;
        [DataMember] public String display_url;
        [DataMember] public String expanded_url;

        [DataMember] public int?[] indices;
    }

    [DataContract]
    public class user_mentionsEntityItem
    {
        /// <summary>
        /// id is nullable, so a missing or null id reads as null rather than 0.
        /// </summary>
        [DataMember] public ulong? id;
        [DataMember] public String id_str;
        [DataMember] public String screen_name;
        [DataMember] public String name;

        [DataMember] public int?[] indices;
    }

    [DataContract]
    public class hashtagsEntityItem
    {
        [DataMember] public String text;

        [DataMember] public int?[] indices;
    }
}
