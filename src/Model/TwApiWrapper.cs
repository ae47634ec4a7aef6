/*
 * Builds multi-request operations on top of TwitterUtils. DivideQuery splits an " OR "-joined
 * search query into pieces whose URL-encoded length stays within the limit. SearchPages pages one
 * piece backwards by max_id and hands each page to a caller-supplied delegate; TwApSearchAll's
 * delegate simply gathers the pages. TwApiMultiPage pages direct messages by cursor or a user
 * timeline by max_id. Failures go to the log and the notify parameter through SetErr, IsRetryError
 * maps a WebException to an error code and a retry decision, and the static DecAndCheck methods
 * decode JSON text into the model types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using twitterAPforSV.Common;
using twitterAPforSV.Model.json;
using twitterAPforSV.Model.TwUtils;
using static twitterAPforSV.AppConst;

namespace twitterAPforSV.Model
{
    /// <summary>
    /// Twitter API ラッパー。単発のAPIは TwitterUtils のものをそのまま使い、
    /// 複数ページの取得、検索クエリの分割、応答のデコード、エラーの分類を行う
    /// </summary>
    public class TwApiWrapper : TwitterUtils
    {
        #region 定義

        /// <summary>
        /// 複数ページ取得の対象
        /// </summary>
        public enum API_MODE
        {
            /// <summary>ダイレクトメッセージ (direct_messages/events/list)</summary>
            DM,
            /// <summary>ユーザータイムライン (statuses/user_timeline)</summary>
            USER_TL,
        }

        /// <summary>search/tweets の1ページの最大件数</summary>
        private const int SEARCH_COUNT_MAX = 100;
        /// <summary>statuses/user_timeline の1ページの最大件数</summary>
        private const int USER_TL_COUNT_MAX = 200;
        /// <summary>direct_messages/events/list の1ページの最大件数</summary>
        private const int DM_COUNT_MAX = 50;
        /// <summary>検索クエリのキーワード区切り (TwManagerBase.JoinHashtag と同じ)</summary>
        private const string QUERY_OR = " OR ";

        /// <summary>
        /// 1件のダイレクトメッセージの応答 ({"event": {...}})
        /// </summary>
        [DataContract]
        private class DirectMessageEvent
        {
            /// <summary>
            /// The response wraps the message in a JSON key named "event", which this member maps
            /// onto the field message; DecAndCheckForDM unwraps it.
            /// </summary>
            [DataMember(Name = "event")]
            public DirectMessageEvents message;
        }

        #endregion

        #region デコード

        /// <summary>
        /// JSON をデコードする。デコードできない時は null
        /// </summary>
        private static T DecodeJson<T>(string inString) where T : class
        {
            // Any failure, whether malformed JSON, a null input string or a result of another
            // type, is logged and turns into null, so callers need only a null check.
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(inString)))
                {
                    return serializer.ReadObject(ms) as T;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, string.Format("DecodeJson<{0}>() {1}", typeof(T).Name, ex.MsgForLog()));
                return null;
            }
        }

        /// <summary>ツイート1件 → TweetUserTimeLine</summary>
        public static object DecAndCheckForTL(string inString)
        {
            return DecodeJson<TweetUserTimeLine>(inString);
        }

        /// <summary>ツイートの配列 → List&lt;TweetUserTimeLine&gt;</summary>
        public static object DecAndCheckForTLList(string inString)
        {
            return DecodeJson<List<TweetUserTimeLine>>(inString);
        }

        /// <summary>検索結果 → TweetSearchResult</summary>
        public static object DecAndCheckForSearch(string inString)
        {
            return DecodeJson<TweetSearchResult>(inString);
        }

        /// <summary>ダイレクトメッセージ1件 ({"event": {...}}) → DirectMessageEvents</summary>
        public static object DecAndCheckForDM(string inString)
        {
            DirectMessageEvent decData = DecodeJson<DirectMessageEvent>(inString);
            return decData?.message;
        }

        /// <summary>送信したダイレクトメッセージ ({"event": {...}}) → TwitterDirectMessage (events にその1件)</summary>
        public static object DecAndCheckForDMNew(string inString)
        {
            // Reuses the single-event decoder and wraps its message as the only element of events,
            // giving the same shape as a list response. A failed decode stays null rather than
            // becoming an empty wrapper.
            DirectMessageEvents message = DecAndCheckForDM(inString) as DirectMessageEvents;
            if (message == null)
            {
                return null;
            }
            return new TwitterDirectMessage { events = new List<DirectMessageEvents> { message } };
        }

        /// <summary>ダイレクトメッセージ一覧 → TwitterDirectMessage</summary>
        public static object DecAndCheckForDMList(string inString)
        {
            return DecodeJson<TwitterDirectMessage>(inString);
        }

        /// <summary>ユーザーの配列 → List&lt;TweetUser&gt;</summary>
        public static object DecAndCheckForDMUsers(string inString)
        {
            return DecodeJson<List<TweetUser>>(inString);
        }

        /// <summary>ユーザー1件 → TweetUser</summary>
        public static object DecAndCheckForUsers(string inString)
        {
            return DecodeJson<TweetUser>(inString);
        }

        #endregion

        #region エラー判定

        /// <summary>
        /// WebException をエラーコードに分類し、リトライするかを返す
        /// </summary>
        /// <param name="wex">発生した例外</param>
        /// <param name="outErcd">エラーコード</param>
        /// <returns>true:リトライする false:リトライしない</returns>
        public static bool IsRetryError(WebException wex, out ErrCode outErcd)
        {
            // 応答をデコードできない (途中で切れた応答など)
            if (wex is TwApWebExcepion)
            {
                // Checked before the status code, so this exception type is always a retryable API
                // error, whatever its Status or Response holds.
                outErcd = ErrCode.ErrTwAPI;
                return true;
            }

            // Only a protocol error that carries an HTTP response is classified by status code; a
            // protocol error without one falls through to the last branch.
            HttpWebResponse response = wex.Response as HttpWebResponse;
            if ((wex.Status == WebExceptionStatus.ProtocolError) && (response != null))
            {
                // 401 gives ErrAuth and 404 gives Warning, both without retry. 420 and 429 give
                // ErrTwAPI with retry. 500, 502, 503 and 504 give ErrWebSv with retry. Any other
                // code, for example 403, gives ErrTwAPI without retry.
                switch ((int)response.StatusCode)
                {
                    case 401:   // 認証エラー
                        outErcd = ErrCode.ErrAuth;
                        return false;
                    case 404:   // 対象が無い (削除済みなど)
                        outErcd = ErrCode.Warning;
                        return false;
                    case 420:   // API制限
                    case 429:
                        outErcd = ErrCode.ErrTwAPI;
                        return true;
                    case 500:   // サーバーエラー
                    case 502:
                    case 503:
                    case 504:
                        outErcd = ErrCode.ErrWebSv;
                        return true;
                    default:
                        outErcd = ErrCode.ErrTwAPI;
                        return false;
                }
            }

            // 応答が遅い
            if (wex.Status == WebExceptionStatus.Timeout)
            {
                outErcd = ErrCode.ErrNetWk;
                return true;
            }

            // 接続できない
            outErcd = ErrCode.ErrWebSv;
            // Every remaining case, such as a failed name lookup, a refused connection or a
            // protocol error with no response, ends as a retryable ErrWebSv.
            return true;
        }

        #endregion

        #region 検索

        /// <summary>
        /// 検索クエリ ("a OR b OR ...") を、URLエンコード後の長さが TwCommon.SearchApiQueryMax 以下になるように分ける
        /// </summary>
        /// <param name="query">検索クエリ</param>
        /// <returns>分けたクエリ (1つ以上)</returns>
        public static List<string> DivideQuery(string query)
        {
            // Keywords are added greedily to the current part, and a new part starts when
            // appending would push the URL-encoded length past TwCommon.SearchApiQueryMax. For
            // example, with a limit that fits "a OR b" but not "a OR b OR c", the query "a OR b OR
            // c" becomes ["a OR b", "c"].
            List<string> divideList = new List<string>();
            string part = string.Empty;
            foreach (string keyword in query.Split(new string[] { QUERY_OR }, StringSplitOptions.RemoveEmptyEntries))
            {
                string joined = string.IsNullOrEmpty(part) ? keyword : part + QUERY_OR + keyword;
                // A part is never closed while empty, so a keyword whose encoded length alone
                // exceeds the limit still becomes a part by itself instead of being dropped.
                if (!string.IsNullOrEmpty(part) && (CommonProc.ToUrlEncode(joined).Length > TwCommon.SearchApiQueryMax))
                {
                    divideList.Add(part);
                    joined = keyword;
                }
                part = joined;
            }
            // The last part is always added, so the result has at least one entry; a query with no
            // keywords, such as an empty string, yields one empty string.
            divideList.Add(part);
            return divideList;
        }

        /// <summary>
        /// 検索 (クエリは分けずに使う)。全ページの結果をまとめて返す
        /// </summary>
        /// <param name="query">検索クエリ</param>
        /// <param name="sinceId">このIDより新しいものを取得する。null:指定なし</param>
        /// <param name="count">取得件数の上限。null:上限なし</param>
        /// <param name="sinceDate">これより古いツイートに達したらページ送りをやめる。null:指定なし</param>
        /// <param name="maxId">このID以前を取得する。null:指定なし</param>
        /// <param name="outSinceId">取得した最新ID (取得なしの時は sinceId)</param>
        /// <param name="decData">取得結果 (新しい順)</param>
        /// <param name="ntfParam">エラー時にエラー情報を設定する</param>
        /// <param name="pageMax">max_id 1回あたりのページ数</param>
        /// <param name="pageMaxMaxId">max_id の回数</param>
        /// <returns>エラーコード</returns>
        public ErrCode TwApSearchAll(string query, ulong? sinceId, int? count, DateTime? sinceDate, ulong? maxId,
                                     string ConsumerKey, string ConsumerSecret, string AccessToken, string AccessTokenSecret,
                                     out ulong? outSinceId, out TweetSearchResult decData, ref TwNotifyParam ntfParam,
                                     int pageMax, int pageMaxMaxId)
        {
            // decData is set to the shared accumulator before searching, so on an error the caller
            // still receives the pages gathered so far.
            TweetSearchResult allResult = new TweetSearchResult { statuses = new List<ResultItem>() };
            decData = allResult;
            // The query is searched as one piece, without DivideQuery. The page limit passed down
            // is pageMax times pageMaxMaxId, so 5 and 3 allow at most 15 requests.
            ErrCode ret = SearchPages(query, sinceId, count, sinceDate, maxId, ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret,
                                      out outSinceId, out ResultItem newest,
                                      (List<TwMngItemBase> taskItemList, TwMngItemBase.SearchKeyworkMode getMode, TweetSearchResult decRes, ref TwNotifyParam pageNtfParam) =>
                                      {
                                          // The callback ignores its task list and mode arguments
                                          // and only appends each page's statuses in the order the
                                          // pages arrive.
                                          allResult.statuses.AddRange(decRes.statuses);
                                          return ErrCode.NoError;
                                      },
                                      null, TwMngItemBase.SearchKeyworkMode.Interval, ref ntfParam, pageMax * pageMaxMaxId);
            return ret;
        }

        /// <summary>
        /// 検索 (クエリは DivideQuery で分ける)。1ページ取得するごとに dlgDivideResult を呼ぶ
        /// </summary>
        /// <param name="query">検索クエリ</param>
        /// <param name="sinceId">このIDより新しいものを取得する。null:指定なし</param>
        /// <param name="count">分けたクエリごとの取得件数の上限。null:上限なし</param>
        /// <param name="sinceDate">これより古いツイートに達したらページ送りをやめる。null:指定なし</param>
        /// <param name="maxId">このID以前を取得する。null:指定なし</param>
        /// <param name="idMax">取得した最新ID (取得なしの時は sinceId)</param>
        /// <param name="decRes">取得した最新のツイート (取得なしの時は空の ResultItem)</param>
        /// <param name="dlgDivideResult">1ページごとの結果展開</param>
        /// <param name="taskItemList">dlgDivideResult に渡すタスク</param>
        /// <param name="getMode">dlgDivideResult に渡す検索キーワード取得モード</param>
        /// <param name="ntfParam">エラー時にエラー情報を設定する</param>
        /// <param name="pageMax">max_id 1回あたりのページ数</param>
        /// <param name="pageMaxMaxId">max_id の回数</param>
        /// <returns>エラーコード</returns>
        public ErrCode TwApSearchCallbackType(string query, ulong? sinceId, int? count, DateTime? sinceDate, ulong? maxId,
                                              string ConsumerKey, string ConsumerSecret, string AccessToken, string AccessTokenSecret,
                                              out ulong? idMax, out ResultItem decRes,
                                              TwManagerBase.DlgDivideResult dlgDivideResult, List<TwMngItemBase> taskItemList,
                                              TwMngItemBase.SearchKeyworkMode getMode, ref TwNotifyParam ntfParam,
                                              int pageMax, int pageMaxMaxId)
        {
            idMax = sinceId;
            decRes = new ResultItem();
            // Every piece uses the same sinceId, maxId and count, so count limits each piece
            // separately, and pages from all pieces reach dlgDivideResult as they come.
            foreach (string divQuery in DivideQuery(query))
            {
                ErrCode ret = SearchPages(divQuery, sinceId, count, sinceDate, maxId, ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret,
                                          out ulong? divIdMax, out ResultItem divNewest,
                                          dlgDivideResult, taskItemList, getMode, ref ntfParam, pageMax * pageMaxMaxId);
                if (ret != ErrCode.NoError)
                {
                    // The first failing piece ends the loop. Pages from earlier pieces have
                    // already gone to dlgDivideResult, and idMax and decRes hold what was merged
                    // before the failure.
                    return ret;
                }
                // The newest ID and tweet are the maximum over all pieces, with a null ID counted
                // as 0; pieces returning 120 and 150 give idMax 150.
                if ((divIdMax ?? 0) > (idMax ?? 0))
                {
                    idMax = divIdMax;
                }
                if ((divNewest.id ?? 0) > (decRes.id ?? 0))
                {
                    decRes = divNewest;
                }
            }
            return ErrCode.NoError;
        }

        /// <summary>
        /// 1つのクエリを max_id でページ送りしながら検索する。
        /// Search API 1.1 のページ送りは max_id だけなので、pageMax ページを pageMaxMaxId 回で pageLimit ページまで送る
        /// </summary>
        private ErrCode SearchPages(string query, ulong? sinceId, int? count, DateTime? sinceDate, ulong? maxId,
                                    string ConsumerKey, string ConsumerSecret, string AccessToken, string AccessTokenSecret,
                                    out ulong? idMax, out ResultItem newest,
                                    TwManagerBase.DlgDivideResult dlgDivideResult, List<TwMngItemBase> taskItemList,
                                    TwMngItemBase.SearchKeyworkMode getMode, ref TwNotifyParam ntfParam, int pageLimit)
        {
            // idMax starts at sinceId and newest at an empty item, so a search that finds nothing
            // reports sinceId and a tweet with no id.
            idMax = sinceId;
            newest = new ResultItem();
            int? restCount = count;
            ulong? pageMaxId = maxId;

            for (int page = 0; page < pageLimit; page++)
            {
                TweetSearchResult pageResult;
                Exception ex;
                // Each request asks for up to 100 results, fewer when less remain. With count 250
                // and full pages, the requests ask for 100, 100 and 50, and restCount then reaches
                // 0.
                ErrCode ret = Search(query, null, null, null, "recent", Math.Min(restCount ?? SEARCH_COUNT_MAX, SEARCH_COUNT_MAX),
                                     pageMaxId, sinceId, null, null,
                                     ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, true,
                                     out pageResult, out ex);
                if (ret != ErrCode.NoError)
                {
                    // The error is recorded in ntfParam under this method's name before returning;
                    // pages already passed to dlgDivideResult stay delivered.
                    SetErr(ntfParam, ret, ex, MethodBase.GetCurrentMethod().Name);
                    return ret;
                }
                // 結果なし (since_id と max_id が逆転した時も結果なし)
                if ((pageResult == null) || (pageResult.statuses == null) || (pageResult.statuses.Count == 0))
                {
                    break;
                }

                // Each non-empty page goes to the caller's delegate before paging continues, and
                // any result other than NoError stops the search and is returned unchanged.
                ret = dlgDivideResult(taskItemList, getMode, pageResult, ref ntfParam);
                if (ret != ErrCode.NoError)
                {
                    return ret;
                }

                ResultItem oldest = pageResult.statuses.OrderBy(s => s.id).First();
                ResultItem pageNewest = pageResult.statuses.OrderBy(s => s.id).Last();
                if ((pageNewest.id ?? 0) > (newest.id ?? 0))
                {
                    newest = pageNewest;
                }

                // 次のページはこのページの最古より前
                if ((oldest.id ?? 0) == 0)
                {
                    // An oldest ID of null or 0 gives no usable bound, and subtracting 1 from an
                    // unsigned 0 would wrap around, so paging stops.
                    break;
                }
                // The next request covers only tweets strictly older than this page: an oldest ID
                // of 1000 makes max_id 999.
                pageMaxId = oldest.id - 1;
                if (restCount.HasValue)
                {
                    restCount -= pageResult.statuses.Count;
                    if (restCount <= 0)
                    {
                        break;
                    }
                }
                // The date test uses the page's oldest tweet, so the page that crosses sinceDate
                // is still delivered in full, including its older tweets.
                if (sinceDate.HasValue && (TwCommon.CreateAtToDateTime(oldest.created_at) < sinceDate.Value))
                {
                    break;
                }
            }

            if ((newest.id ?? 0) > (idMax ?? 0))
            {
                idMax = newest.id;
            }
            return ErrCode.NoError;
        }

        #endregion

        #region 複数ページ取得

        /// <summary>
        /// アカウントのダイレクトメッセージ、またはユーザータイムラインを複数ページ取得する。
        /// sinceId 以前か sinceDate より古いものに達するか、次のページが無くなるまで送る
        /// </summary>
        /// <param name="mode">取得対象</param>
        /// <param name="screenName">アカウントのスクリーン名 (認証と、ユーザータイムラインの対象)</param>
        /// <param name="sinceId">取得済みのID。これ以前は返さない。null:指定なし</param>
        /// <param name="maxId">このID以前を取得する (ユーザータイムラインのみ)。null:指定なし</param>
        /// <param name="sinceDate">これより古いものに達したらページ送りをやめる。null:指定なし</param>
        /// <param name="idMax">取得した最新ID (取得なしの時は sinceId)</param>
        /// <param name="tweetList">取得結果 (新しい順)。DM は DirectMessageEvents、ユーザータイムラインは TweetUserTimeLine</param>
        /// <param name="ntfParam">エラー時にエラー情報を設定する</param>
        /// <returns>エラーコード</returns>
        public ErrCode TwApiMultiPage(API_MODE mode, string screenName, ulong? sinceId, ulong? maxId, DateTime? sinceDate,
                                      out ulong? idMax, out List<jsonTweetBase> tweetList, ref TwNotifyParam ntfParam)
        {
            idMax = null;
            tweetList = null;

            // The account is looked up by screen name to get its access token pair. An unknown
            // name returns ErrAuth before any API call, leaving both outputs null.
            SettingInfo.AccountData? account = CommonProc.GetAccountDataByScreenName(screenName);
            if (!account.HasValue)
            {
                SetErr(ntfParam, ErrCode.ErrAuth, null, MethodBase.GetCurrentMethod().Name);
                return ErrCode.ErrAuth;
            }
            string consumerKey = TwCommon.GetConsumerKey();
            string consumerSecret = TwCommon.GetConsumerSecret();
            string accessToken = account.Value.token;
            string accessTokenSecret = account.Value.tokenSecret;

            List<jsonTweetBase> list = new List<jsonTweetBase>();
            string nextCursor = null;
            while (true)
            {
                ErrCode ret;
                Exception ex;
                List<jsonTweetBase> page = null;
                if (mode == API_MODE.DM)
                {
                    TwitterDirectMessage dmData;
                    ret = DirectMessages(null, null, nextCursor, DM_COUNT_MAX, null, null, null,
                                         consumerKey, consumerSecret, accessToken, accessTokenSecret, true,
                                         out dmData, out ex);
                    page = dmData?.events?.Cast<jsonTweetBase>().ToList();
                    nextCursor = dmData?.next_cursor;
                }
                else
                {
                    List<TweetUserTimeLine> tlData;
                    // The timeline request carries sinceId and maxId, and maxId is narrowed after
                    // each page. Direct messages get neither; they advance by nextCursor, starting
                    // from null, and rely on the sinceId check below.
                    ret = StatusesUser_Timeline(null, screenName, USER_TL_COUNT_MAX, sinceId, maxId, null, null, null, null, null, null,
                                                consumerKey, consumerSecret, accessToken, accessTokenSecret, true,
                                                out tlData, out ex);
                    page = tlData?.Cast<jsonTweetBase>().ToList();
                }
                if (ret != ErrCode.NoError)
                {
                    SetErr(ntfParam, ret, ex, MethodBase.GetCurrentMethod().Name);
                    return ret;
                }
                if ((page == null) || (page.Count == 0))
                {
                    break;
                }

                // sinceId 以前は取得済み
                bool reachedSinceId = false;
                // Items at or below sinceId are already known, so they are dropped, and meeting
                // one marks that older pages need not be fetched.
                foreach (jsonTweetBase item in page)
                {
                    if (sinceId.HasValue && (item.ID <= sinceId))
                    {
                        reachedSinceId = true;
                        continue;
                    }
                    list.Add(item);
                }

                // The oldest item by ID supplies the date for the sinceDate test and the bound for
                // the next timeline page. Direct messages are dated by CreatedTimestamp, and
                // timeline tweets by CreateAt.
                jsonTweetBase oldest = page.OrderBy(t => t.ID).First();
                DateTime oldestDate = (mode == API_MODE.DM) ? TwCommon.CreatedTimestampToDateTime(oldest.CreatedTimestamp)
                                                            : TwCommon.CreateAtToDateTime(oldest.CreateAt);
                // Paging stops once a page reached sinceId or its oldest item predates sinceDate;
                // the page's newer items have already been added.
                if (reachedSinceId || (sinceDate.HasValue && (oldestDate < sinceDate.Value)))
                {
                    break;
                }

                // 次のページ
                if (mode == API_MODE.DM)
                {
                    if (string.IsNullOrEmpty(nextCursor))
                    {
                        break;
                    }
                }
                else
                {
                    if ((oldest.ID ?? 0) == 0)
                    {
                        break;
                    }
                    // As in SearchPages, an oldest ID of 1000 makes the next maxId 999, and a null
                    // or 0 ID ends paging so the unsigned subtraction cannot wrap.
                    maxId = oldest.ID - 1;
                }
            }

            tweetList = list;
            // idMax is the largest ID kept, or sinceId when nothing new was found, so passing it
            // back as the next sinceId resumes where this run ended.
            idMax = (list.Count > 0) ? list.Max(t => t.ID) : sinceId;
            return ErrCode.NoError;
        }

        #endregion

        #region ファイル

        /// <summary>
        /// ファイル (プロフィール画像など) をダウンロードして保存する
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="fileName">保存先のパス</param>
        /// <param name="ex">エラー時の例外</param>
        /// <returns>エラーコード</returns>
        public ErrCode DownLoadFile(string url, string fileName, out Exception ex)
        {
            ex = null;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, fileName);
                }
                return ErrCode.NoError;
            }
            catch (WebException wex)
            {
                ex = wex;
                // Only the error code is used here; the retry flag from IsRetryError is discarded.
                IsRetryError(wex, out ErrCode ercd);
                return ercd;
            }
            catch (Exception e)
            {
                ex = e;
                // Anything other than a WebException, such as an invalid path or a failed file
                // write, is reported as Err0001.
                return ErrCode.Err0001;
            }
        }

        #endregion

        /// <summary>
        /// API エラーを通知情報に設定し、ログに出す
        /// </summary>
        private void SetErr(TwNotifyParam ntfParam, ErrCode ercd, Exception ex, string methodName)
        {
            // The detail reads like "[Namespace.TwApiWrapper:SearchPages]message". GetType() names
            // the runtime type, so a derived instance shows the subclass, and a null ex leaves the
            // message part empty.
            string detail = string.Format("[{0}:{1}]{2}", GetType().FullName, methodName, ex?.Message);
            AppLog.OutLog(AppLog.LogLevel.Error, string.Format("{0}:{1}", detail, ercd.ToString()));
            ntfParam.SetErr(ercd, ex, detail);
        }
    }
}
