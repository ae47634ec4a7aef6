/*
 * Defines the data contract classes for direct message events. DirectMessageEvents carries the
 * event type, its ID, its timestamp and message_create, and message_create in turn carries the
 * sender, the recipient target and the message text with its entities. jsonTweetBase supplies
 * shared ID and timestamp accessors that subclasses override.
 */
using System;
using System.Runtime.Serialization;

namespace twitterAPforSV.Model.json
{
    /// <summary>
    /// ダイレクトメッセージの受信/送信に関係するクラス。
    /// https://dev.twitter.com/streaming/overview/messages-types#direct_message_events
    /// </summary>
    [DataContract]
    [Serializable]
    public class jsonTweetBase
    {
        /// <summary>
        /// These defaults apply when a subclass does not override them; DirectMessageEvents
        /// overrides ID and CreatedTimestamp but not CreateAt, which stays empty.
        /// </summary>
        public virtual UInt64? ID => 0;
        public virtual string CreateAt => "";
        public virtual string CreatedTimestamp => "";
    }

    /// <summary>
    /// ユーザからの送受信ダイレクトメッセージ情報。
    /// </summary>
    [DataContract]
    public class DirectMessageEvents : jsonTweetBase
    {
        [DataMember]
        public string type;
        [DataMember]
        public string id;
        [DataMember]
        public string created_timestamp;
        [DataMember]
        public MessageCreate message_create;

        /// <summary>
        /// Parses the id string: "123" gives 123, a null id gives 0, and non-numeric text throws
        /// FormatException.
        /// </summary>
        public override UInt64? ID => Convert.ToUInt64(id);
        public override string CreatedTimestamp => created_timestamp;
    }

    /// <summary>
    /// ダイレクトメッセージの作成に関する情報。
    /// </summary>
    [DataContract]
    public class MessageCreate
    {
        [DataMember]
        public MessageCreateTarget target;
        [DataMember]
        public string sender_id;
        [DataMember]
        public MessageCreateMessageData message_data;
        /// <summary>
        /// These three fields have no DataMember attribute, so data contract deserialization leaves
        /// them unset.
        /// </summary>
        public string sender_screen_name;
        public string sender_name;
        public string sender_profile_image_url;
    }

    /// <summary>
    /// ダイレクトメッセージの作成先情報。
    /// </summary>
    [DataContract]
    public class MessageCreateTarget
    {
        /// <summary>
        /// メッセージ作成先ユーザのユーザ ID。
        /// </summary>
        [DataMember]
        public string recipient_id;
    }

    /// <summary>
    /// ダイレクトメッセージを構成するデータ。
    /// </summary>
    [DataContract]
    public class MessageCreateMessageData
    {
        /// <summary>
        /// ダイレクトメッセージの本文。
        /// </summary>
        [DataMember]
        public string text;
        [DataMember]
        public TweetEntities entities;
    }
}
