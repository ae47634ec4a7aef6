/*
 * Performs write operations against the Twitter API on behalf of one configured account: posting a
 * tweet, sending a direct message, retweeting and favouriting, plus a credential check. Each
 * operation takes the same path. It logs the request, finds the account's token pair by screen
 * name, reads the consumer key and secret, calls twApiWrapper, then logs according to the returned
 * code. A Warning from the wrapper is logged and reported to the caller as NoError. Any other code
 * passes through unchanged, and exceptions become Err0001. The credential check takes the account
 * directly by ref and writes the profile image URL back into it.
 */
using System;
using System.Linq;
using twitterAPforSV.Common;

namespace twitterAPforSV.Model
{
    /// <summary>
    /// ツイートの送受信機能を提供する機能
    /// </summary>
    public class TwManagerSend : TwManagerBase
    {
        #region define

        /// <summary>
        /// Cached object returned by GetInstance. The constructor is public, so new still creates
        /// separate instances.
        /// </summary>
        private static TwManagerSend mMyInstance = null;

        #endregion

        #region private member

        #endregion

        #region method

        /// <summary>
        /// シングルトン
        /// </summary>
        /// <returns></returns>
        public static TwManagerSend GetInstance()
        {
            // Created on the first call, and every later call returns that same object.
            if (mMyInstance == null)
            {
                mMyInstance = new TwManagerSend();
            }
            return mMyInstance;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TwManagerSend()
        {
        }

        /// <summary>
        /// ツイート送信
        /// </summary>
        /// <param name="text">ツイートテキスト</param>
        /// <param name="fromUserScreenName">ツイート元のスクリーン名（OAuth認証で使用）</param>
        /// <param name="toUserScreenName">返信先のスクリーン名(返信ツイートの時に使用)</param>
        /// <param name="tweetId">返信先のツイートID（返信ツイートの時に使用）</param>
        /// <returns></returns>
        public AppConst.ErrCode SendTweet(string text, string fromUserScreenName, 
            string toUserScreenName, ulong? tweetId)
        {
            string className = this.GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // Only the sender's screen name is logged at Info. The tweet text is not logged here.
            string trLog = TwCommon.TwAppLogFmt(className, methodName, (string.Format("from{0} ", fromUserScreenName)));
            AppLog.OutLog(AppLog.LogLevel.Info, trLog);

            AppConst.ErrCode ret = AppConst.ErrCode.NoError;
            try
            {
                // ツイート元のスクリーン名からアカウント情報を取得
                SettingInfo.AccountData? data = CommonProc.GetAccountDataByScreenName(fromUserScreenName);

                // A screen name with no configured account returns NoError without any API call,
                // so the caller cannot tell this case from a successful post.
                if (!data.HasValue)
                {
                    return AppConst.ErrCode.NoError;
                }

                // The user token pair together with the consumer key and secret are the four
                // values used to sign an OAuth 1.0a request.
                string userToken = data.Value.token;
                string userTokenSec = data.Value.tokenSecret;
                string cKey = TwCommon.GetConsumerKey();
                string cSecret = TwCommon.GetConsumerSecret();
                ulong? rt_toTweetid = tweetId;

                //リプライ時は TrimUser パラメーターを指定して、フォロワー情報を一部抜いている。(過去からの処理に合わせて)
                json.TweetUserTimeLine tweet;
                System.Exception exOut;
                // The arguments after the nulls are the same fixed flags on every call. Failure
                // detail reaches the log only through the returned code.
                ret = twApiWrapper.StatusesUpdate(text, rt_toTweetid,/*照会パラメータ*/ null, null, null, false, false,
                                                  true, true, cKey, cSecret, userToken, userTokenSec, false, out tweet,
                                                  out exOut);
                if (ret == AppConst.ErrCode.NoError)
                {
                    // On success, the log uses the display name and the id string from the tweet
                    // returned by the wrapper.
                    trLog = TwCommon.TwAppLogFmt(className, methodName,
                                         string.Format("StatusesUpdate[{0}]:{1}", tweet.user.name, tweet.id_str));
                    AppLog.OutLog(AppLog.LogLevel.Info, trLog);
                }
                else if (ret == AppConst.ErrCode.Warning)
                {
                    trLog = TwCommon.TwAppLogFmt(className, methodName, string.Format("StatusesUpdate[{0}]:{1}:{2}",
                                                                               fromUserScreenName, "？",
                                                                               ret.ToString()));
                    AppLog.OutLog(AppLog.LogLevel.Warning, trLog);
                    // A Warning is logged and then downgraded, so callers treat it as success.
                    ret = AppConst.ErrCode.NoError;
                }
                else
                {
                    // Any other code is logged as an error and returned to the caller unchanged.
                    trLog = TwCommon.TwAppLogFmt(className, methodName,
                                                 string.Format("StatusesUpdate[{0}]:Error{1}", fromUserScreenName,
                                                               ret.ToString()));
                    AppLog.OutLog(AppLog.LogLevel.Error, trLog);
                }
            }
            catch (System.Exception ex)
            {
                // An exception from the lookup, the wrapper or the success logging ends up here
                // and returns Err0001.
                trLog = TwCommon.TwAppLogFmt(className, methodName, ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Error, trLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                ret = AppConst.ErrCode.Err0001;
            }

            return ret;
        }

        /// <summary>
        /// ダイレクトメッセージ送信
        /// </summary>
        /// <param name="fromUserScreenName">ツイート元のスクリーン名（OAuth認証で使用）</param>
        /// <param name="toUserID">メッセージ送信先のユーザＩＤ</param>
        /// <param name="toUserScreenName">メッセージ送信先のユーザー名</param>
        /// <param name="text">メッセージ本文</param>
        public AppConst.ErrCode SendDirectMessage(string toUserID, string toUserScreenName, string text, string fromUserScreenName)
        {
            string className = this.GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // Unlike the other send methods, this one logs the recipient's name and ID and the
            // message text at Info.
            string trLog = TwCommon.TwAppLogFmt(className, methodName, (string.Format("from{0} to{1}/{2} text:{3}", fromUserScreenName, toUserScreenName, toUserID, text)));
            AppLog.OutLog(AppLog.LogLevel.Info, trLog);

            AppConst.ErrCode ret = AppConst.ErrCode.NoError;
            try
            {
                SettingInfo.AccountData? data = CommonProc.GetAccountDataByScreenName(fromUserScreenName);
                // As in SendTweet, an unknown sender returns NoError and no message is sent.
                if (!data.HasValue)
                {
                    return AppConst.ErrCode.NoError;
                }

                string userToken = data.Value.token;
                string userTokenSec = data.Value.tokenSecret;
                string cKey = TwCommon.GetConsumerKey();
                string cSecret = TwCommon.GetConsumerSecret();

                json.TwitterDirectMessage responseItem;
                System.Exception exOut;
                // The recipient is given both as a user ID and as a screen name, and the request
                // is signed with the sender's tokens.
                ret = twApiWrapper.DirectMessageNew(toUserID, toUserScreenName, text, cKey, cSecret, userToken, userTokenSec, 
                                                    false, out responseItem, out exOut);
                if (ret == AppConst.ErrCode.NoError)
				{
                    // Guards against a null response, null events or an empty event list. In those
                    // cases NoError is returned and no success line is written.
                    if (responseItem != null && responseItem.events != null && responseItem.events.Count() > 0)
                    {
                        // trLog is overwritten on each pass, so only the last event is logged at
                        // the line below. For example, with two events only the second event's
                        // recipient and sender IDs appear.
                        foreach (json.DirectMessageEvents message in responseItem.events)
                        {
                            trLog = TwCommon.TwAppLogFmt(className, methodName, string.Format("DirectMessageNew -->[{0}->{1}]", message.message_create.target.recipient_id, message.message_create.sender_id));
                        }

                        AppLog.OutLog(AppLog.LogLevel.Info, trLog);
                    }
				}
				else if (ret == AppConst.ErrCode.Warning)
				{
                    trLog = TwCommon.TwAppLogFmt(className, methodName, string.Format("DirectMessageNew[{0}->{1}]:{2}:ErrCode{3}",
                                                                                                  fromUserScreenName, toUserScreenName, "？", ret.ToString()));
					AppLog.OutLog(AppLog.LogLevel.Warning, trLog);
					// A Warning is logged and then returned as NoError, as in the other send
					// methods.
					ret = AppConst.ErrCode.NoError;
				}
				else
				{
                    // Any other code is logged with both screen names and returned unchanged.
                    trLog = TwCommon.TwAppLogFmt(className, methodName, string.Format("DirectMessageNew[{0}->{1}]:Error{2}",
                                                                                          fromUserScreenName, toUserScreenName, ret.ToString()));
					AppLog.OutLog(AppLog.LogLevel.Error, trLog);
				}
            }
            catch (System.Exception ex)
            {
                // Exceptions, including any thrown while reading the response events, become
                // Err0001.
                trLog = TwCommon.TwAppLogFmt(className, methodName, ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Error, trLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                ret = AppConst.ErrCode.Err0001;
            }

            return ret;
        }

        /// <summary>
        /// ツイートリツイート
        /// </summary>
        /// <param name="fromUserScreenName">ツイート元のスクリーン名（OAuth認証で使用）</param>
        /// <param name="toTweetId">リツイートのツイートID</param>
        public AppConst.ErrCode SendRetweet(string fromUserScreenName, ulong toTweetId)
        {
            string className = this.GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // Only the retweeting account is logged at the start, not the target tweet ID.
            string trLog = TwCommon.TwAppLogFmt(className, methodName, (string.Format("from{0} ", fromUserScreenName)));
            AppLog.OutLog(AppLog.LogLevel.Info, trLog);

            AppConst.ErrCode ret = AppConst.ErrCode.NoError;
            try
            {
                // ツイート元のスクリーン名からアカウント情報を取得
                SettingInfo.AccountData? data = CommonProc.GetAccountDataByScreenName(fromUserScreenName);

                // An unknown screen name returns NoError without calling the API.
                if (!data.HasValue)
                {
                    return AppConst.ErrCode.NoError;
                }

                string userToken = data.Value.token;
                string userTokenSec = data.Value.tokenSecret;
                string cKey = TwCommon.GetConsumerKey();
                string cSecret = TwCommon.GetConsumerSecret();
                
                json.TweetUserTimeLine tweet;
                System.Exception exOut;
                // The wrapper takes the screen name along with the signing keys and the ID of the
                // tweet to retweet.
                ret = twApiWrapper.Retweet(fromUserScreenName, toTweetId, cKey, cSecret, userToken, userTokenSec, false, out tweet,
                                           out exOut);
                if (ret == AppConst.ErrCode.NoError)
                {
                    // Logs the screen_name of the returned tweet's user, whereas SendTweet logs
                    // the display name.
                    trLog = TwCommon.TwAppLogFmt(className, methodName,
                                         string.Format("Retweet[{0}]:{1}", tweet.user.screen_name, tweet.id_str));
                    AppLog.OutLog(AppLog.LogLevel.Info, trLog);
                }
                else if (ret == AppConst.ErrCode.Warning)
                {
                    trLog = TwCommon.TwAppLogFmt(className, methodName, string.Format("Retweet[{0}]:{1}:{2}",
                                                                               fromUserScreenName, "？",
                                                                               ret.ToString()));
                    AppLog.OutLog(AppLog.LogLevel.Warning, trLog);
                    // A Warning is logged and then reported as success.
                    ret = AppConst.ErrCode.NoError;
                }
                else
                {
                    // Any other code is logged and returned unchanged.
                    trLog = TwCommon.TwAppLogFmt(className, methodName,
                                                 string.Format("Retweet[{0}]:Error{1}", fromUserScreenName, ret.ToString()));
                    AppLog.OutLog(AppLog.LogLevel.Error, trLog);
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and returned as Err0001.
                trLog = TwCommon.TwAppLogFmt(className, methodName, ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Error, trLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                ret = AppConst.ErrCode.Err0001;
            }

            return ret;
        }

        /// <summary>
        /// ふぁぼる
        /// </summary>
        /// <param name="fromUserScreenName">ツイート元のスクリーン名（OAuth認証で使用）</param>
        /// <param name="toTweetId">お気に入りにするツイートID</param>
        public AppConst.ErrCode SendFavorites(string fromUserScreenName, ulong toTweetId)
        {
            string className = this.GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // Only the acting account is logged, not the tweet being favourited.
            string trLog = TwCommon.TwAppLogFmt(className, methodName, (string.Format("from{0} ", fromUserScreenName)));
            AppLog.OutLog(AppLog.LogLevel.Info, trLog);

            AppConst.ErrCode ret = AppConst.ErrCode.NoError;
            try
            {
                // ツイート元のスクリーン名からアカウント情報を取得
                SettingInfo.AccountData? data = CommonProc.GetAccountDataByScreenName(fromUserScreenName);

                // An unknown screen name returns NoError and no favourite is made.
                if (!data.HasValue)
                {
                    return AppConst.ErrCode.NoError;
                }

                string userToken = data.Value.token;
                string userTokenSec = data.Value.tokenSecret;
                string cKey = TwCommon.GetConsumerKey();
                string cSecret = TwCommon.GetConsumerSecret();

                json.TweetUserTimeLine tweet;
                System.Exception exOut;
                // Uses the same argument pattern as Retweet: the screen name, the tweet ID, then
                // the four signing values.
                ret = twApiWrapper.Favorites(fromUserScreenName, toTweetId, cKey, cSecret, userToken, userTokenSec, false,
                                             out tweet, out exOut);
                if (ret == AppConst.ErrCode.NoError)
                {
                    // On success, logs the screen name and id string of the tweet returned by the
                    // wrapper.
                    trLog = TwCommon.TwAppLogFmt(className, methodName,
                                         string.Format("Favorites[{0}]:{1}", tweet.user.screen_name, tweet.id_str));
                    AppLog.OutLog(AppLog.LogLevel.Info, trLog);
                }
                else if (ret == AppConst.ErrCode.Warning)
                {
                    trLog = TwCommon.TwAppLogFmt(className, methodName, string.Format("Favorites[{0}]:{1}:{2}",
                                                                               fromUserScreenName, "？",
                                                                               ret.ToString()));
                    AppLog.OutLog(AppLog.LogLevel.Warning, trLog);
                    // A Warning is downgraded to NoError after it is logged.
                    ret = AppConst.ErrCode.NoError;
                }
                else
                {
                    // Any other code is logged and returned unchanged.
                    trLog = TwCommon.TwAppLogFmt(className, methodName,
                                                 string.Format("Favorites[{0}]:Error{1}", fromUserScreenName, ret.ToString()));
                    AppLog.OutLog(AppLog.LogLevel.Error, trLog);
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and returned as Err0001.
                trLog = TwCommon.TwAppLogFmt(className, methodName, ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Error, trLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                ret = AppConst.ErrCode.Err0001;
            }

            return ret;
        }

        /// <summary>
        /// AccountData is a value type, since it is used as a Nullable, so the ref parameter is
        /// what lets the updated iconURL reach the caller's copy. Unlike the send methods, this one
        /// takes the account directly and performs no screen-name lookup.
        /// </summary>
        public AppConst.ErrCode GetAccoutVerifyCrentials(ref SettingInfo.AccountData data)
        {
            string className = this.GetType().FullName;
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string trLog = TwCommon.TwAppLogFmt(className, methodName, (string.Format("from {0} ", data.screenName)));
            AppLog.OutLog(AppLog.LogLevel.Info, trLog);

            AppConst.ErrCode ret = AppConst.ErrCode.NoError;
            try
            {
                // Wrapping the struct in a Nullable always gives HasValue true here. The tokens
                // come straight from the supplied account.
                SettingInfo.AccountData? acData = data;

                string userToken = acData.Value.token;
                string userTokenSec = acData.Value.tokenSecret;
                string cKey = TwCommon.GetConsumerKey();
                string cSecret = TwCommon.GetConsumerSecret();

                json.TweetUser user;
                System.Exception exOut;
                // Checks the supplied token pair against the API and returns the account's user
                // object.
                ret = twApiWrapper.AccountVerifyCredentials(cKey, cSecret, userToken, userTokenSec, false, out user, out exOut);
                if (ret == AppConst.ErrCode.NoError)
                {
                    // iconURL is the only field written, and only on NoError. After a Warning, an
                    // error or an exception, data stays as it was passed in.
                    data.iconURL = user.profile_image_url;
                    trLog = TwCommon.TwAppLogFmt(className, methodName,
                                         string.Format("AccountVerifyCredentials[{0}]:{1}", user.screen_name, user.profile_image_url));
                    AppLog.OutLog(AppLog.LogLevel.Info, trLog);
                }
                else if (ret == AppConst.ErrCode.Warning)
                {
                    trLog = TwCommon.TwAppLogFmt(className, methodName, string.Format("AccountVerifyCredentials[{0}]:{1}:{2}",
                                                                               data.screenName, "？",
                                                                               ret.ToString()));
                    AppLog.OutLog(AppLog.LogLevel.Warning, trLog);
                    // A Warning is reported as NoError, so the caller sees success while iconURL
                    // is left unchanged.
                    ret = AppConst.ErrCode.NoError;
                }
                else
                {
                    trLog = TwCommon.TwAppLogFmt(className, methodName,
                                                 string.Format("AccountVerifyCredentials[{0}]:Error{1}", data.screenName, ret.ToString()));
                    // Any other code is logged with the account's screen name and returned
                    // unchanged.
                    AppLog.OutLog(AppLog.LogLevel.Error, trLog);
                }
            }
            catch (System.Exception ex)
            {
                trLog = TwCommon.TwAppLogFmt(className, methodName, ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Error, trLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                // Exceptions are logged and returned as Err0001, and the ref account is not
                // modified.
                ret = AppConst.ErrCode.Err0001;
            }

            return ret;
        }
        #endregion
    }
}
