/*
 * Calls Twitter REST and streaming endpoints through one OAuthTwitter object that the instance
 * creates and keeps. Each API method builds an endpoint address and a parameter string, or for one
 * method a JSON body. It hands them to a retry loop, which calls a low-level helper that stores
 * the given credentials on the shared oAuth and sends the request. Most loops pass the response
 * text to a TwApiWrapper decode delegate. A retryable WebException leads to a pause and another
 * attempt. The result comes back as an ErrCode, and the decoded object arrives through an out
 * parameter cast to the expected type. The OAuth PIN flow uses the same oAuth, so token state
 * stays on it from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using twitterAPforSV.Common;
using twitterAPforSV.Model.json;
using System.Web;
using System.Collections;
using System.Diagnostics;
using static twitterAPforSV.AppConst;
using static System.Net.Mime.MediaTypeNames;

namespace twitterAPforSV.Model.TwUtils
{
    public class TwitterUtils
    {
        #region props
        /// <summary>
        /// Reads and writes the user agent held on the shared oAuth, so a value set here applies to
        /// every later request made through this instance.
        /// </summary>
        public string ApParamUserAgnet
        { 
            get { return oAuth.ApParamUserAgnet; } 
            set { oAuth.ApParamUserAgnet = value; } 
        }
        /// <summary>
        /// Nullable timeout stored on oAuth rather than here; the retry loops never read it, they
        /// only react to the WebException that a timed-out request raises.
        /// </summary>
        public int? ApParamTimeOutSet
        { 
            get { return oAuth.ApParamTimeOutSet; } 
            set { oAuth.ApParamTimeOutSet = value; } 
        }
        /// <summary>
        /// Pause between attempts, passed to Thread.Sleep, so it is in milliseconds; the default of
        /// 5000 gives a five-second wait before each retry.
        /// </summary>
        public int ApParamTimeOutSleep { get => mApParamTimeOutSleep; set => mApParamTimeOutSleep = value; }
        /// <summary>
        /// Number of extra attempts after the first, not the total: the default 1 allows two
        /// requests, 0 allows one, and a negative value makes every retry loop skip the request and
        /// return Err0001.
        /// </summary>
        public int ApParamTimeOutRetry { get => mApParamTimeOutRetry; set => mApParamTimeOutRetry = value; }
        #endregion



        #region When API Limit
        // 連続リトライ可
        private int ChkRetry(WebException wex,int counter, out ErrCode outErcd)
        {
		
			// Turns one failed attempt into the next counter value for the retry loops. If
			// TwApiWrapper.IsRetryError says the exception is not retryable, it returns -1 at
			// once, which makes the caller stop. Either way outErcd carries the ErrCode that
			// IsRetryError chose, and the loops return that code.
			bool ret = TwApiWrapper.IsRetryError(wex, out outErcd);
			if (ret == false)
            {
                return -1;
            }
			// A retryable error spends one retry. With counter 1 the result is 0, so the loop
			// sleeps and tries again; with counter 0 the result is -1 and the loop gives up. The
			// clamp keeps any result below zero at exactly -1.
			counter--;
			if (counter < 0) counter = -1;

            return counter;
        }
        #endregion
        /// <summary>
        /// Unsigned GET with retries: GetData sends the request and the optional decoder turns the
        /// text into an object. With no decoder, the raw response string itself becomes decordData.
        /// Only WebException is caught here, and ex is set only when a WebException ends the loop.
        /// </summary>
        private AppConst.ErrCode GetData_ApForSv(string url, string parameter, DecAndCheck dlgtDecCheck, out object decordData, out Exception ex)
        {
            decordData = null;
            ex = null;
            string strResponseBuff = null;
            // Counter starts at the configured retry count and goes down only through ChkRetry;
            // with the default 1 there are at most two requests and one pause between them.
            int counter = ApParamTimeOutRetry;

            while (counter >= 0)
            {
                try
                {
                    strResponseBuff = GetData(url, parameter);
                    if (dlgtDecCheck != null)
                    {
                        // The decoder returns null to reject a response, so a non-null object is
                        // the only thing that counts as success when a decoder is given.
                        decordData = dlgtDecCheck(strResponseBuff);
                        if (decordData == null)
                        {
                            // A rejected decode is raised as TwApWebExcepion. Only the
                            // WebException catch below handles exceptions in this loop, so whether
                            // a bad decode is retried or escapes to the caller depends on that
                            // exception type.
                            throw new TwApWebExcepion();
                        }
                    }
                    else
                    {
                        decordData = strResponseBuff;
                    }
                    return (ErrCode.NoError);  //正常
                }
                catch (WebException wex)
                {
                    ErrCode wexErc;
                    // A non-retryable error makes ChkRetry return -1, so the method returns
                    // immediately with no pause. A retryable one returns the reduced counter, and
                    // the loop then falls through to the sleep below.
                    counter = ChkRetry(wex, counter, out wexErc);

                    if (counter < 0)
                    {
                        ex = wex;
                        return (wexErc);
                    } 

                }
 
                // Reached only after a retryable WebException that left retries; success and final
                // failure both return before this line.
                System.Threading.Thread.Sleep(ApParamTimeOutSleep);

            }
            // Every loop pass either returns or leaves counter at zero or above, so this line runs
            // only when ApParamTimeOutRetry was negative from the start. In that case ex stays
            // null.
            return (ErrCode.Err0001);
        } 
        /// <summary>
        /// Same retry pattern as GetData_ApForSv but for an unsigned POST; the credentials go to
        /// PostData, which stores them on oAuth before each attempt.
        /// </summary>
        private AppConst.ErrCode PostData_ApForSv(string url, string mes, string ConsumerKey, string ConsumerSecret, string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader, DecAndCheck dlgtDecCheck, out object decordData, out Exception ex)
        {
            decordData = null;
            ex = null;
           int counter = ApParamTimeOutRetry;

            while (counter >= 0) 
            {
                string strResponseBuff = null;
                try
                {
                    // The last argument is a constant false, so the isStream parameter of PostData
                    // is never true on this path.
                    strResponseBuff = PostData(url, mes, ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader, false);
                    if (dlgtDecCheck != null)
                    {
                        decordData = dlgtDecCheck(strResponseBuff);
                        if (decordData == null)
                        {
                            throw new TwApWebExcepion();
                        }
                    }
                    else
                    {
                        decordData = strResponseBuff;
                    }

                    return (ErrCode.NoError);  //正常
                }
                catch (WebException wex)
                {
                    ErrCode wexErc;
                    counter = ChkRetry(wex, counter, out wexErc);

                    if (counter < 0)
                    {
                        ex = wex;
                        return (wexErc);
                    } 
 
                }
 
                System.Threading.Thread.Sleep(ApParamTimeOutSleep);
            }
            return (ErrCode.Err0001);
        }

        #region OAuth処理
       

        /// <summary>
        /// Retry loop for signed GET requests. It differs from the unsigned loop in one way: a
        /// non-WebException is logged and followed by the same pause and another pass. Such an
        /// exception uses up a retry, as a retryable WebException does.
        /// </summary>
        private AppConst.ErrCode GetDataOAuth_ApForSv(string url, string parameter,
                                                     string ConsumerKey, string ConsumerSecret, string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader, DecAndCheck dlgtDecCheck, out object decordData, out Exception ex, bool isStream)
        {
            decordData = null;
            ex = null;

            // Unlike the unsigned loops, this one has a general catch below. Both catches spend a
            // retry, so the loop can run out by exhausting the counter as well as by returning
            // from the WebException path.
            int counter = ApParamTimeOutRetry;

            while (counter >= 0) 
            {
                string strResponseBuff = null; ;
                try
                {
                    strResponseBuff = GetDataOAuth(url, parameter,
                                                    ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader, isStream);
                    if (dlgtDecCheck != null)
                    {
                        decordData = dlgtDecCheck(strResponseBuff);
                        if (decordData == null)
                        {
                            // Because the two catches below cover every exception type, a rejected
                            // decode always counts as a failed attempt here. With a
                            // non-WebException type it is logged and retried.
                            throw new TwApWebExcepion();
                        }
                    }
                    else
                    {
                        decordData = strResponseBuff;
                    }

                    return (ErrCode.NoError);  //正常
                }
                catch (WebException wex)
                {
                    ErrCode wexErc;
                    counter = ChkRetry(wex, counter, out wexErc);

                    if (counter < 0)
                    {
                        ex = wex;
                        return (wexErc);
                    }  

                }
                catch (Exception _ex)
                {
                    // The full exception text is written at Error level, and ex is not set. Only a
                    // WebException ever fills the out parameter.
                    AppLog.OutLog(AppLog.LogLevel.Error, $"GetDataOAuth_ApForSv() {_ex.ToString()}");
                    // Default retry 1, with two non-web failures in a row: the counter goes 1 to
                    // 0, a pause, then 0 to -1 and another pause. The loop then ends and returns
                    // Err0001 with ex null, so this path sleeps even after its last attempt.
                    counter--;
                }

                System.Threading.Thread.Sleep(ApParamTimeOutSleep);

            }
            // Err0001 here means the retries ran out through the general catch, or the retry count
            // was negative to begin with.
            return (ErrCode.Err0001);

        }
        /// <summary>
        /// Signed POST with retries. isStream goes to oAuthWebRequest and also changes the success
        /// rule below, while isJSONPost is only forwarded so the body can be sent as JSON.
        /// </summary>
        private AppConst.ErrCode PostDataOAuth_ApForSv(string url, string mes,
                                                     string ConsumerKey, string ConsumerSecret, string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader, DecAndCheck dlgtDecCheck, out object decordData, out Exception ex, bool isStream, bool isJSONPost)
        {
            decordData = null;
            ex = null;

            int counter = ApParamTimeOutRetry;

            while (counter >= 0) 
            {
                string strResponseBuff = null; ;
                try
                {
                    strResponseBuff = PostDataOAuth(url, mes,
                                                    ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader, isStream, isJSONPost);
                    if (dlgtDecCheck != null)
                    {
                        decordData = dlgtDecCheck(strResponseBuff);
                        // On a streaming call a null decode result is still counted as success, so
                        // decordData may be null together with NoError. Filter relies on this and
                        // looks only at the returned code.
                        if ((isStream == false) && (decordData == null))
                        {
                            throw new TwApWebExcepion();
                        }
                    }
                    else
                    {
                        decordData = strResponseBuff;
                    }

                    return (ErrCode.NoError);  //正常
                }
                catch (WebException wex)
                {
                    ErrCode wexErc;
                    counter = ChkRetry(wex, counter, out wexErc);

                    if (counter < 0)
                    {
                        ex = wex;
                        return (wexErc);
                    } 
  
                }
                catch (Exception _ex)
                {
                    // As in the GET loop, the exception is only logged and ex stays null. If these
                    // failures use up the retries, the caller sees Err0001 rather than the
                    // exception.
                    AppLog.OutLog(AppLog.LogLevel.Error, $"PostDataOAuth_ApForSv() {_ex.ToString()}");
                    counter--;
                }
 
                System.Threading.Thread.Sleep(ApParamTimeOutSleep);
            }
            return (ErrCode.Err0001);
        }

        /// <summary>
        /// Signed DELETE with retries. There is no decoder and no out data: the response text from
        /// DeleteDataOAuth is discarded, and success means only that no exception was thrown.
        /// </summary>
        private AppConst.ErrCode DeleteDataOAuth_ApForSv(string url, string parameter,
                                                     string ConsumerKey, string ConsumerSecret, string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader, out Exception ex, bool isStream)
        {
            ex = null;
            int counter = ApParamTimeOutRetry;

            while (counter >= 0) 
            {
                try
                {
                    DeleteDataOAuth(url, parameter,
                                                    ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader, isStream);
                    // The address is logged at Debug level only after the request returned without
                    // an exception; failed attempts do not log the url.
                    AppLog.OutLog(AppLog.LogLevel.Debug, $"DeleteDataOAuth_ApForSv() url={url}");

                    return (ErrCode.NoError);  //正常
                }
                catch (WebException wex)
                {
                    ErrCode wexErc;
                    counter = ChkRetry(wex, counter, out wexErc);

                    if (counter < 0)
                    {
                        ex = wex;
                        return (wexErc);
                    }  

                }
                catch (Exception _ex)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, $"DeleteDataOAuth_ApForSv() {_ex.ToString()}");
                    counter--;
                }
 
                System.Threading.Thread.Sleep(ApParamTimeOutSleep);
            }
            return (ErrCode.Err0001);

        }
        #endregion





        #region Twitterデータ取得

        #region 自分の呟きをタイムLine処理
        /// <summary>
        /// Twitter API
        /// GET	statuses/user_timeline
        ///  タイムラインに投稿されたステータスを取得する。
        ///
        /// [リクエスト]
        ///      Optional	種類	説明
        ///      user_id	Optional	Long	
        ///                  取得対象とするユーザーのID。
        ///                  省略時は認証ユーザー。
        ///      screen_name	Optional	String	
        ///                  取得対象とするユーザーのスクリーン名。
        ///                  省略時は認証ユーザー。
        ///      count	Optional	Int	取得する件数
        ///      since_id	Optional	Long	前回取得済みの末尾のID。指定すると以降の情報を取得する。
        ///      max_id	Optional	Long	末尾のID。指定すると当該IDより前の情報を取得する。
        ///      page	Optional	Int	
        ///                  含まれる結果のページ； since_idを使い切った後に留意すること
        ///      trim_user	Optional	Boolean	
        ///                  trueである場合ユーザー属性情報はリクエストから除外される
        ///      include_rts	Optional	Boolean	
        ///                  trueである場合リツイート結果に含むステータスが含まれる
        ///                    ※従前の取得済み RT-ステータスについて取得可能なステータスがなくなる
        ///      include_entities	Optional	Boolean
        ///                  trueである場合エンティティ情報がステータスに含まれる
        ///      exclude_replies	Optional	Boolean	trueである場合投稿データにリプライを含まない
        ///      contributor_details	Optional	Boolean
        ///                  trueである場合返却データにcontributors要素を含む
        /// </summary>
        public AppConst.ErrCode StatusesUser_Timeline(
                                                    ulong? user_id,
                                                    string screen_name,
                                                    int? count,
                                                    ulong? since_id,
                                                    ulong? max_id,
                                                    int? page,
                                                    bool? trim_user,
                                                    bool? include_rts,
                                                    bool? include_entities,
                                                    bool? exclude_replies,
                                                    bool? contributor_details,
                                                    string ConsumerKey, string ConsumerSecret,
                                                    string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                                    out List<TweetUserTimeLine> decData,
                                                    out Exception ex)
        {
            var apiFmt = APIFMT.JSON;
            decData = null;
            ex = null;
            string url = string.Empty;
            string parameter = string.Empty;
            // Each name=value pair goes through the ChkAdd extension in the order written here.
            // The final parameter string keeps that order, for example user_id, screen_name,
            // since_id, count and so on.
            ArrayList alParameter = new ArrayList();

            alParameter.ChkAdd("user_id={0}", user_id);
            alParameter.ChkAdd("screen_name={0}", screen_name);
            alParameter.ChkAdd("since_id={0}", since_id);
            alParameter.ChkAdd("count={0}", count);
            alParameter.ChkAdd("max_id={0}", max_id);
            alParameter.ChkAdd("page={0}", page);
            alParameter.ChkAdd("trim_user={0}", trim_user);
            alParameter.ChkAdd("include_rts={0}", include_rts);
            alParameter.ChkAdd("include_entities={0}", include_entities);
            alParameter.ChkAdd("exclude_replies={0}", exclude_replies);
            alParameter.ChkAdd("contributor_details={0}", contributor_details);

            // ArrayList.ToArray(typeof(string)) builds a real string[], so the cast succeeds. A
            // non-string element would make ToArray throw instead. For example, entries
            // "since_id=5" and "count=20" join to "since_id=5&count=20", and an empty list gives
            // an empty string.
            parameter = string.Join("&", alParameter.ToArray(typeof(string)) as string[]);

            object objDecData;
            ErrCode eRet = GetDataOAuth_ApForSv(this.STATUSES_USER_TIMELINE + ApiFormatString[(int)apiFmt],
                                                    parameter,
                                                    ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader,
                                                    TwApiWrapper.DecAndCheckForTLList,
                                                    out objDecData, out ex, false);
            // decData is null whenever the loop failed or the decoder returned another type, so
            // callers must check the returned code and also check for null.
            decData = objDecData as List<TweetUserTimeLine>;
            return (eRet);
        }

        // ツイート
        // パラメーター
        //  (field)	 type  	(description)
        //  status	      string  	ツイートの実際のテキスト（ダイレクトメッセージには適用されない）
        //  in_reply_to_status_id	string(option)	リプライ先の id
        //  lat                     string(option)	緯度
        //  long                     string(option)	経度
        //  place_id                    string(option)	位置情報の id
        //  display_coordinates      bool(option)	使わない
        //  trim_user                   bool(option)	返却データにユーザー情報を含まない
        //  wrap_links                   bool(option)	自動的にリンクを折返す
        //  include_entities             bool(option)	使わない
        // レスポンス
        //      ステータス
        public AppConst.ErrCode StatusesUpdate(string status,
                                                        ulong? in_reply_to_status_id,
                                                        string latitude, string longitude, string place_id,
                                                        bool? display_coordinates, bool? trim_user, bool? wrap_links,
                                                        bool? include_entities,
                                                        string ConsumerKey, string ConsumerSecret,
                                                        string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                                        out TweetUserTimeLine decData,
                                                        out Exception ex)
        {
            var apiFmt = APIFMT.JSON;
            decData = null;
            ex = null;
            string url = string.Empty;
            string parameter = string.Empty;
            ArrayList alParameter = new ArrayList();

            // Only the status text is URL-encoded here, with HttpUtility.UrlEncode, so a space
            // becomes "+". The other values go to ChkAdd exactly as they were passed.
            var _status = HttpUtility.UrlEncode(status);
            alParameter.ChkAdd("status={0}",_status);
            alParameter.ChkAdd("in_reply_to_status_id={0}", in_reply_to_status_id);
            alParameter.ChkAdd("lat={0}", latitude);
            alParameter.ChkAdd("long={0}", longitude);
            alParameter.ChkAdd("place_id={0}", place_id);
            alParameter.ChkAdd("display_coordinates={0}", display_coordinates);
            alParameter.ChkAdd("trim_user={0}", trim_user);
            alParameter.ChkAdd("include_entities={0}", include_entities);
            alParameter.ChkAdd("wrap_links={0}", wrap_links);

            parameter = string.Join("&", alParameter.ToArray(typeof(string)) as string[]);


            object objDecData;
            // The parameter string becomes the POST body, not a query string, because
            // PostDataOAuth sends mes as the request body and passes an empty query.
            ErrCode eRet = PostDataOAuth_ApForSv(this.STATUSES_UPDATE + ApiFormatString[(int)apiFmt],
                                                        parameter,
                                                        ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader,
                                                        TwApiWrapper.DecAndCheckForTL,
                                                        out objDecData, out ex, false, false);
            decData = objDecData as TweetUserTimeLine;
            return (eRet);
        }

        // 削除
        // パラメーター
        //  (field)	 type  	(description)
        //   id	long	削除対象のツイートの ID
        //   trim_user	bool(option)	返却データにユーザー情報を含まない
        //   include_entities	bool(option)	使わない

        public AppConst.ErrCode StatusesDestroy(ulong id, bool? include_entities, bool? trim_user,
                                                        string ConsumerKey, string ConsumerSecret,
                                                        string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                                        out TweetUserTimeLine decData,
                                                        out Exception ex)
        {
            var apiFmt = APIFMT.JSON;
            decData = null;
            ex = null;
            string url = string.Empty;
            string parameter = string.Empty;
            ArrayList alParameter = new ArrayList();

            alParameter.ChkAdd("include_entities={0}", include_entities);
            alParameter.ChkAdd("trim_user={0}", trim_user);
            parameter = string.Join("&", alParameter.ToArray(typeof(string)) as string[]);

            var strApi = string.Format(STATUSES_DESTROY, id);
            object objDecData;
            ErrCode eRet = PostDataOAuth_ApForSv(strApi + ApiFormatString[(int)apiFmt],
                                                        parameter,
                                                        ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader,
                                                        TwApiWrapper.DecAndCheckForTL,
                                                        out objDecData, out ex, false, false);
            decData = objDecData as TweetUserTimeLine;
            return (eRet);

        }
        #endregion

        #region ツイート検索
        // 検索
        // セキュリティとレートリミットが増補されたTwitter Search API
        //   API
        // GET	search/tweets
        //   パラメータ
        //      (field)	(required)	(type)	(description)
        //      q	                Requred	 string                        検索するクエリ文字列。クエリ演算子にリンクあり。
        //      geocode	            Optional String                      返される結果を制限するために、地理的緯度、経度、半径を指定するために使用します。
        //      lang	            Optional String                      返される結果を特定の言語に制限するオプションのISO 639-1言語コード。
        //      locale	            Optional String                      使用していません。から返されるメタデータフィールドに影響はありません。
        //      result_type	optional	string	objectで返す検索結果。recent|popular|realtime
        //      count	optional	int	APIが返す最大結果数。100は上限。
        //      until	optional	string	返されるステータスは、指定された日付より古い日付のみを含む。
        //                              この日付は、ツイートが作成されたときの日付です。
        //      since_id	optional	long	新しいステータスのみを検索するのに役立つ整数。
        //      max_id	optional	long	これは過去のステータスのみを見つけるのに役立つ整数である。
        //      include_entities	optional	bool	想定しているのが含まれている場合URL文字列などの構造を含む "エントリ" ノードがJSON内に含まれています
        // レスポンス
        //tweet_search_result.cs

        // 検索
        public AppConst.ErrCode Search(string query,
                                        string geo_code,
                                        string lang, string locale,
                                        string result_type,
                                        int? count, ulong? max_id, ulong? since_id, string until,
                                        bool? include_entities,
                                        string ConsumerKey, string ConsumerSecret,
                                        string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                        out TweetSearchResult decData,
                                        out Exception ex)
        {
            var apiFmt = APIFMT.JSON;
            decData = null;
            ex = null;

            // The query and both id bounds are logged at Debug level before any checks, so calls
            // that stop early are logged as well.
            var printSb = new StringBuilder();
            printSb.Append("★★Searchパラメータ");
            printSb.AppendFormat("\r\n  query={0}", query);
            printSb.AppendFormat("\r\n  max_id={0}", max_id);
            printSb.AppendFormat("\r\n  since_id={0}", since_id);
            AppLog.OutLog(AppLog.LogLevel.Debug, printSb.ToString());

            string url = string.Empty;
            string parameter = string.Empty;
            ArrayList alParameter = new ArrayList();

            // since_id と max_idが逆転する場合、終了する
            if ((since_id != null) && (max_id != null))
            {
                ulong? wk1 = since_id;
                ulong? wk2 = max_id;
                // If since_id is equal to or above max_id, the id range holds nothing, so no
                // request is sent. The method returns NoError with decData still null. For
                // example, since_id 500 with max_id 500 or 400 stops here, while since_id 400 with
                // max_id 500 goes on.
                if ((wk1 >= wk2) && wk1.HasValue && wk2.HasValue)
                {
                    AppLog.OutLog(AppLog.LogLevel.Debug, "■Search API : max_idがsince_idより未来ではないため、検索を中断します。");
                    return AppConst.ErrCode.NoError;
                }
            }

            // The query text alone is encoded, through CommonProc.ToUrlEncode and not HttpUtility.
            // The other values go to ChkAdd unchanged, so encoding rules can differ between q and
            // the rest.
            var _query = CommonProc.ToUrlEncode(query);
            alParameter.ChkAdd("q={0}", _query);
            alParameter.ChkAdd("geocode={0}", geo_code);
            alParameter.ChkAdd("lang={0}", lang);
            alParameter.ChkAdd("locale={0}", locale);
            alParameter.ChkAdd("result_type={0}", result_type);
            alParameter.ChkAdd("count={0}", count);
            alParameter.ChkAdd("max_id={0}", max_id);
            alParameter.ChkAdd("since_id={0}", since_id);
            alParameter.ChkAdd("until={0}", until);
            alParameter.ChkAdd("include_entities={0}", include_entities);

            parameter = string.Join("&", alParameter.ToArray(typeof(string)) as string[]);

            ErrCode eRet;
            object objDecData;

            // The request goes to SEARCH_TWEETS, which is built with the versioned API base,
            // giving /1.1/search/tweets.json. It does not use the older SEARCH address declared
            // below.
            eRet = GetDataOAuth_ApForSv(SEARCH_TWEETS + ApiFormatString[(int)apiFmt],
                                                    parameter,
                                                    ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader,
                                                    TwApiWrapper.DecAndCheckForSearch,
                                                    out objDecData, out ex, false);
            decData = objDecData as TweetSearchResult;
            return (eRet);
        }
        #endregion

        #region ビューア・オープン・データ取得

        // ストリーム用
        public HttpWebRequest HttpWebRequestToStrem
        {
            // Returns oAuth.WebRequestStream from the instance shared by every call, so it
            // reflects that object's state and not anything held by TwitterUtils itself.
            get { return this.oAuth.WebRequestStream; }
        }

        /* Streaming API filter endpoint. A long-polling endpoint that returns public statuses based on the parameters supplied.
            Matching statuses will be delivered as they are created. (Note that not all statuses will be matched, 
            some delivered statuses will be dropped by Twitter) */

        public AppConst.ErrCode Filter(int? count, string delimited,
                                                    string track,
                                                    string follow,
                                                    string loccations,
                                                    string ConsumerKey, string ConsumerSecret,
                                                    string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                                    out Exception ex)
        {
            var apiFmt = APIFMT.JSON;
            ex = null;
            string parameter = string.Empty;
            ArrayList alParameter = new ArrayList();


            // ストリーム
            if (!(String.IsNullOrEmpty(track)))
            {
                // UrlEncode turns braces into %7b and %7d, so the encoded text has no braces. The
                // string.Format around the interpolated string therefore finds no placeholders and
                // leaves the text unchanged.
                var _track = HttpUtility.UrlEncode(track);
                // When track is null or empty this line is skipped, and the POST body stays the
                // empty string.
                parameter = string.Format($"track={_track}");
            }

            object objDecData;
            // isStream is true, so a null decode result still counts as success. The decoded
            // object is dropped, and the caller gets only the code; any streamed data is reached
            // through HttpWebRequestToStrem.
            ErrCode eRet = PostDataOAuth_ApForSv(this.STATUSES_FILTER + ApiFormatString[(int)apiFmt],
                                parameter,
                                ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader,
                                TwApiWrapper.DecAndCheckForDM,
                                out objDecData, out ex, true, false);
            return (eRet);

        }

        // Direct Message (送信)
        //
        // POST new DirectMessage(ja) https://dev.twitter.com/docs/api/1.1/post/direct_messages/new
        // param
        //  (field)	 type  	(description)
        //  screen_name	string 	メッセージを受信するユーザーのユーザー名 (optional if user_id is provided)
        //  user_id	string	メッセージを受信するユーザーのユーザー ID(optional if screen_name is provided)
        //  text	string	ツイートの実際のテキスト
        //  wrap_links	boolean	URL を折り返します
        // return
        //      twitter_direct_message
        public AppConst.ErrCode DirectMessageNew(
                                                    string user_id,
                                                    string screen_name,
                                                    string text,
                                                    string ConsumerKey, string ConsumerSecret,
                                                    string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                                    out TwitterDirectMessage decData,
                                                    out Exception ex)
        {
            var apiFmt = APIFMT.JSON;
            decData = null;
            ex = null;

            // The JSON body is built by concatenation; text goes through JavaScriptStringEncode so
            // quotes, backslashes and control characters stay inside the JSON string. For example,
            // He said "hi" becomes He said \"hi\". user_id is inserted into the recipient_id
            // string as given.
            string parameter = "{\"event\": {\"type\": \"message_create\", \"message_create\": {\"target\": {\"recipient_id\": \"" + user_id + "\"}, \"message_data\": {\"text\": \"" + HttpUtility.JavaScriptStringEncode(text) + "\"}}}}";
            
            object objDecData;
            // Authorization-header signing is forced to true whatever the caller passed in
            // useAuthorizationHeader. isJSONPost is true, so oAuthWebRequest is told the body is
            // JSON and not form data.
            ErrCode eRet = PostDataOAuth_ApForSv(this.DIRECT_MESSAGE_NEW + ApiFormatString[(int)apiFmt],
                                                        parameter,
                                                        ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, true,
                                                        TwApiWrapper.DecAndCheckForDMNew,
                                                        out objDecData, out ex, false, true);
            decData = objDecData as TwitterDirectMessage;
            return (eRet);
        }

        // Direct Message (受信)
        // https://dev.twitter.com/docs/api/1.1/get/direct_messages/events/list
        // (field)	 type  	(description)
        // count	optional	Int	取得件数 (max 200)
        // cursor	optional	String	次ページ取得用のカーソル
        public AppConst.ErrCode DirectMessages(ulong? since_id, ulong? max_id, string next_cursor,
                                                        int? count, int? page,
                                                        bool? include_entities, bool? skip_status,
                                                        string ConsumerKey, string ConsumerSecret,
                                                        string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                                        out TwitterDirectMessage decData,
                                                        out Exception ex)
        {
            var apiFmt = APIFMT.JSON;
            decData = null;
            ex = null;
            string url = string.Empty;
            string parameter = string.Empty;
            ArrayList alParameter = new ArrayList();

            // count always goes through ChkAdd. The cursor pair is added only for a non-empty
            // cursor, so the first page is requested with just count.
            alParameter.ChkAdd("count={0}", count);
            if (!(string.IsNullOrEmpty(next_cursor)))
            {
                alParameter.ChkAdd("cursor={0}", next_cursor);
            }

            parameter = string.Join("&", alParameter.ToArray(typeof(string)) as string[]);

            object objDecData = null;
            ErrCode eRet = ErrCode.NoError;
            // Signed GET on the events/list endpoint; the decoded list comes back as one
            // TwitterDirectMessage object, not as a List.
            eRet = this.GetDataOAuth_ApForSv(this.DIRECT_MESSAGES + ApiFormatString[(int)apiFmt],
                                                        parameter,
                                                        ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader,
                                                        TwApiWrapper.DecAndCheckForDMList,
                                                        out objDecData, out ex,false);
            decData = objDecData as TwitterDirectMessage;
            return (eRet);
        }

        // Direct Message (送信)
        // https://dev.twitter.com/docs/api/1.1/get/direct_messages/events/list
        // (field)	 type  	(description)
        // since_id optional	Long	取得した末尾のエントリ ID
        // max_id	optional	Long	取得する末尾のエントリ ID
        // count	optional	Int	取得件数 (max 200)
        // page	 optional  Int	含まれる結果のページ； since_idを使い切った後に留意すること
        // include_entities	optional	Boolean	v 使わない

        public AppConst.ErrCode DirectMessagesSent(ulong? since_id, ulong? max_id,
                                                            int? count, int? page,
                                                            bool? include_entities,
                                                            string ConsumerKey, string ConsumerSecret,
                                                            string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                                            out TwitterDirectMessage decData,
                                                            out Exception ex)
        {
            var apiFmt = APIFMT.JSON;
            decData = null;
            ex = null;
            string url = string.Empty;
            string parameter = string.Empty;
            ArrayList alParameter = new ArrayList();

            // These pairs become the query for DIRECT_MESSAGES_SENT. That field holds the same
            // events/list address as DIRECT_MESSAGES, so the request differs from DirectMessages
            // only in its parameters.
            alParameter.ChkAdd("since_id={0}", since_id);
            alParameter.ChkAdd("max_id={0}", max_id);
            alParameter.ChkAdd("count={0}", count);
            alParameter.ChkAdd("page={0}", page);
            alParameter.ChkAdd("include_entities={0}", include_entities);
            parameter = string.Join("&", alParameter.ToArray(typeof(string)) as string[]);

            object objDecData;
            ErrCode eRet = GetDataOAuth_ApForSv(DIRECT_MESSAGES_SENT + ApiFormatString[(int)apiFmt],
                                                        parameter,
                                                        ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader,
                                                        TwApiWrapper.DecAndCheckForDMList,
                                                        out objDecData, out ex, false);
            decData = objDecData as TwitterDirectMessage;
            return (eRet);
        }

        /// <summary>
        /// Deletes one direct-message event by id with a signed DELETE; there is no decoded result,
        /// only the code and the exception.
        /// </summary>
        public AppConst.ErrCode DirectMessagesDestroy(ulong id,
                                                                string ConsumerKey, string ConsumerSecret,
                                                                string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                                                out Exception ex)
        {
            ex = null;
            string strApi = string.Format(this.DIRECT_MESSAGES_DESTROY, id);

            ErrCode eRet = DeleteDataOAuth_ApForSv(strApi,
                                                            string.Empty,
                                                             ConsumerKey,
                                                             ConsumerSecret,
                                                             AccessToken,
                                                             AccessTokenSecret,
                                                             useAuthorizationHeader,
                                                             out ex,
                                                             false);
            return (eRet);
        }
        #endregion

        #region ツイートに対する処理
        //リツイートする
        public AppConst.ErrCode Retweet(string accountScreenName, ulong toTweetID,
                                            string ConsumerKey, string ConsumerSecret,
                                            string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                            out TweetUserTimeLine decData,
                                            out Exception ex)
        {
            var apiFmt = APIFMT.JSON;
            var alParameter = new ArrayList();

            var strApi = string.Format(this.STATUSES_RETWEET, $"{toTweetID}{ApiFormatString[(int)apiFmt]}");
            object objDecData;
            ErrCode eRet = PostDataOAuth_ApForSv(strApi,
                                                        string.Empty,
                                                        ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader,
                                                        TwApiWrapper.DecAndCheckForTL,
                                                        out objDecData, out ex,
                                                        false, false);
            decData = objDecData as TweetUserTimeLine;
            return (eRet);
        }

        // いいねする
        public AppConst.ErrCode Favorites(string accountScreenName, ulong toTweetID,
                                            string ConsumerKey, string ConsumerSecret,
                                            string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                            out TweetUserTimeLine decData,
                                            out Exception ex)
        {
            var alParameter = new ArrayList();

            // The template holds favorites/create.json?id={0}, so the tweet id ends up in the
            // query string of the POST, and the body is empty.
            var strApi = string.Format(this.STATUSES_FAVORITES_CREATE, toTweetID);
            object objDecData;
            ErrCode eRet = PostDataOAuth_ApForSv(strApi,
                                                        string.Empty,
                                                        ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader,
                                                        TwApiWrapper.DecAndCheckForTL,
                                                        out objDecData, out ex,
                                                        false, false);
            decData = objDecData as TweetUserTimeLine;
            return (eRet);
        }

        #endregion


        //DM IDの問い合わせ
        public AppConst.ErrCode DMUsersLookUp(string DMUserID,
                                                    string ConsumerKey, string ConsumerSecret,
                                                    string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                                    out List<TweetUser> decData,
                                                    out Exception ex)
        {
            var apiFmt = APIFMT.JSON;
            decData = null;
            ex = null;

            var parameter = string.Empty;
            ArrayList alParameter = new ArrayList();
            // The given id is sent as the user_id query pair of a signed GET on users/lookup.json;
            // the decoder builds a List of TweetUser.
            alParameter.ChkAdd("user_id={0}", DMUserID);
            parameter = string.Join("&", alParameter.ToArray(typeof(string)) as string[]);

            object objDecData;
            ErrCode eRet = GetDataOAuth_ApForSv(USERS_LOOKUP + ApiFormatString[(int)apiFmt],
                                                        parameter,
                                                        ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader,
                                                        TwApiWrapper.DecAndCheckForDMUsers,
                                                        out objDecData, out ex, false);
            decData = objDecData as List<TweetUser>;
            return (eRet);
        }

        public AppConst.ErrCode AccountVerifyCredentials(
                                                        string ConsumerKey, string ConsumerSecret,
                                                        string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                                        out TweetUser decData,
                                                        out Exception ex)
        {
            var apiFmt = APIFMT.JSON;
            decData = null;
            ex = null;

            object objDecData;
            // The parameter string is empty, so GetDataOAuth sends a signed GET to
            // account/verify_credentials.json with no query; the decoder yields one TweetUser.
            ErrCode eRet = GetDataOAuth_ApForSv(ACCOUNT_VERIFY_CREDENTIALS + ApiFormatString[(int)apiFmt],
                                                        "",
                                                        ConsumerKey, ConsumerSecret, AccessToken, AccessTokenSecret, useAuthorizationHeader,
                                                        TwApiWrapper.DecAndCheckForUsers,
                                                        out objDecData, out ex, false);
            decData = objDecData as TweetUser;
            return (eRet);
        }
        #endregion

        #region とりあえず変更しない
        /// <summary>
        /// The numeric values are positions in ApiFormatString, so (int)APIFMT.JSON = 2 selects
        /// ".json". A new member needs a matching entry at the same index, or the lookup throws
        /// IndexOutOfRangeException.
        /// </summary>
        public enum APIFMT { XML = 0, ATOM = 1, JSON = 2, RSS = 3 }
        /// <summary>
        /// Static and shared by all instances; every method here indexes it with APIFMT.JSON.
        /// </summary>
        private static string[] ApiFormatString = new string[] { ".xml", ".atom", ".json", ".rss" };

        /* Twitter API static constants */

        /// <summary>
        /// The app setting "TwitterApiBase" (e.g. http://127.0.0.1:8080) points every address of
        /// this class and of OAuthTwitter at that server; when it is absent the hosts below are used.
        /// </summary>
        private static readonly string API_BASE_SETTING = System.Configuration.ConfigurationManager.AppSettings["TwitterApiBase"];
        /// <summary>
        /// OAuthTwitter also builds the oauth/* addresses from this base.
        /// </summary>
        internal static readonly string TWITTER_API_BASE = API_BASE_SETTING ?? "https://api.twitter.com";
        /// <summary>
        /// A const, so static-field order does not matter for it; CreateEndPointURL places it
        /// between the base and the resource, as in base/1.1/resource.
        /// </summary>
        private const string TWITTER_API_VERSION = "1.1";

        /// <summary>
        /// Only a path fragment, with no host or version, unlike the full addresses built below.
        /// </summary>
        public const string STATUSES_USER_TIMELINE_APISTRING = "/statuses/user_timeline";
        /// <summary>
        /// Instance fields, but they run after static initialization, so CreateEndPointURL already
        /// sees the final TWITTER_API_BASE. Each value is fixed for the life of the instance.
        /// </summary>
        private readonly string STATUSES_UPDATE = CreateEndPointURL("statuses/update");
        private readonly string STATUSES_MENTIONS = CreateEndPointURL("statuses/mentions");
        private readonly string STATUSES_USER_TIMELINE = CreateEndPointURL("statuses/user_timeline");
        private readonly string STATUSES_HOME_TIMELINE = CreateEndPointURL("statuses/home_timeline");
        private readonly string STATUSES_DESTROY = CreateEndPointURL("statuses/destroy/{0}");
        private readonly string STATUSES_RETWEET = CreateEndPointURL("statuses/retweet/{0}");
        private readonly string USERS_LOOKUP = CreateEndPointURL("users/lookup");
        private readonly string ACCOUNT_VERIFY_CREDENTIALS = CreateEndPointURL("account/verify_credentials");
        /// <summary>
        /// The query string is part of the resource, so callers format the id in and must not add a
        /// format suffix afterwards.
        /// </summary>
        private readonly string STATUSES_FAVORITES_CREATE = CreateEndPointURL("favorites/create.json?id={0}");

        private readonly string STATUSES_FILTER = string.Format("{0}/{1}/statuses/filter", API_BASE_SETTING ?? "https://stream.twitter.com", TWITTER_API_VERSION);

        /// <summary>
        /// Static field initializers run in textual order, so this reads API_BASE_SETTING after it
        /// is set. Moving it above that field would make it see null and always fall back to the
        /// fixed search host. Unlike the others it has no version segment.
        /// </summary>
        private static readonly string SEARCH = (API_BASE_SETTING ?? "https://search.twitter.com") + "/search";
        /// <summary>
        /// This versioned address, not SEARCH, is the one the Search method uses.
        /// </summary>
        private readonly string SEARCH_TWEETS = CreateEndPointURL("search/tweets");

        ////////////////////////////////////////////////////////////////////
        // Direct Message処理 2012年8月以降
        ////////////////////////////////////////////////////////////////////
        // Direct Message (受信)
        // https://dev.twitter.com/docs/api/1.1/get/direct_messages/events/list
        private readonly string DIRECT_MESSAGES = CreateEndPointURL("direct_messages/events/list");
        // Direct Message (送信)
        // https://dev.twitter.com/docs/api/1.1/get/direct_messages/events/list
        private readonly string DIRECT_MESSAGES_SENT = CreateEndPointURL("direct_messages/events/list");
        // Direct Message (新規送信)
        private readonly string DIRECT_MESSAGE_NEW = CreateEndPointURL("direct_messages/events/new");

        /// <summary>
        /// Already contains .json and an id query placeholder, so DirectMessagesDestroy only
        /// formats the id into it.
        /// </summary>
        private readonly string DIRECT_MESSAGES_DESTROY = CreateEndPointURL("direct_messages/events/destroy.json?id={0}");

        #region OAuth呼び出し

        /// <summary>
        /// Stores the consumer key and secret on the shared oAuth and returns whatever address
        /// AuthorizationLinkGet produces. Whatever that call leaves on oAuth stays on this instance
        /// for the next step.
        /// </summary>
        public string GetOAuthToken(string ConsumerKey, string ConsumerSecret)
        {
            //アプリの認証用情報を設定
            this.oAuth.ConsumerKey = ConsumerKey;
            this.oAuth.ConsumerSecret = ConsumerSecret;

            string url = this.oAuth.AuthorizationLinkGet();
            return (url);
        }

        /// <summary>
        /// Completes the PIN step on the same oAuth and copies four results out of it. Unlike the
        /// request helpers, it does not set Token or TokenSecret before the call.
        /// </summary>
        public void GetOAuthAccessTokenWithPIN(
                                                            string PIN,
                                                            string ConsumerKey, string ConsumerSecret,
                                                            out string AccessToken, out string AccessTokenSecret,
                                                            out string UserId, out string ScreenName
                                                            )
        {
            //アプリの認証用情報を設定
            this.oAuth.ConsumerKey = ConsumerKey;
            this.oAuth.ConsumerSecret = ConsumerSecret;

            // Passes the OAuthToken that the shared oAuth holds at this moment, so the result
            // depends on what earlier calls on this same TwitterUtils left there, for example
            // GetOAuthToken.
            this.oAuth.AccessTokenGetWithPIN(PIN, this.oAuth.OAuthToken);

            // These values are read after AccessTokenGetWithPIN returns, so they are the ones that
            // call left on oAuth.
            AccessToken = this.oAuth.Token;
            AccessTokenSecret = this.oAuth.TokenSecret;
            UserId = this.oAuth.UserId;
            ScreenName = this.oAuth.ScreenName;
        }
        #endregion



        /// <summary>
        /// データ取得
        /// </summary>
        /// <param name="url"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private string GetData(string url, string parameter)
        {
            // A null parameter would throw here, because Length is read before any check. An empty
            // string sends the url unchanged.
            if (parameter.Length > 0)
            {
                // Joins the parameters with & if the url already has a query and with ? if it does
                // not: ".../a.json" plus "count=5" gives ".../a.json?count=5", and
                // ".../a.json?id=1" gives ".../a.json?id=1&count=5". A ? at position 0 counts as
                // no query.
                if (url.IndexOf("?") > 0)
                {
                    url += "&";
                }
                else
                {
                    url += "?";
                }
                url += parameter;
            }
            // Sent through the plain WebRequest path with no credentials set here, so it uses
            // whatever the shared oAuth already holds.
            string res = this.oAuth.WebRequest(OAuthTwitter.Method.GET, url, string.Empty, false, false);
            return (res);
        }

        /// <summary>
        /// データ登録
        /// </summary>
        /// <param name="url"></param>
        /// <param name="mes"></param>
        /// <returns></returns>
        private string PostData(string url, string mes, string ConsumerKey, string ConsumerSecret,
                                                string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                                bool isStream)
        {
            // Sets all four credentials on the shared oAuth before each POST, so the request uses
            // these values and not ones left by an earlier call. useAuthorizationHeader is
            // accepted but not passed on.
            string res = "";

            //アプリの認証用情報を設定
            this.oAuth.ConsumerKey = ConsumerKey;
            this.oAuth.ConsumerSecret = ConsumerSecret;
            this.oAuth.Token = AccessToken;
            this.oAuth.TokenSecret = AccessTokenSecret;

            //指定したパスを呼び出し
            res = this.oAuth.WebRequest(OAuthTwitter.Method.POST, url, mes, isStream, false);

            return (res);

        }





        private string GetDataOAuth(string url, string parameter,
                                                    string ConsumerKey, string ConsumerSecret,
                                                    string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                                    bool isStream)
        {
            //アプリの認証用情報を設定
            this.oAuth.ConsumerKey = ConsumerKey;
            // Each call overwrites the credentials on the one shared oAuth, so a request is signed
            // with whatever values were set last on this instance.
            this.oAuth.ConsumerSecret = ConsumerSecret;
            this.oAuth.Token = AccessToken;
            this.oAuth.TokenSecret = AccessTokenSecret;

            //　指定したパスを呼び出し
            string res = this.oAuth.oAuthWebRequest(OAuthTwitter.Method.GET, url, parameter, "", false, useAuthorizationHeader, isStream, false);
            // The parameters go in the query argument and the body argument is empty, which
            // matches a GET; isStream is forwarded and the JSON flag is always false.
            return (res);
        }

        private string PostDataOAuth(string url, string mes,
                                     string ConsumerKey, string ConsumerSecret,
                                     string AccessToken, string AccessTokenSecret,
                                     bool useAuthorizationHeader,
                                     bool isStream,
                                     bool isJsonPost)
        {
            string res = "";

            //アプリの認証用情報を設定
            this.oAuth.ConsumerKey = ConsumerKey;
            // Same credential setup as GetDataOAuth, done on every attempt of the retry loop, so
            // each retry signs with the same values.
            this.oAuth.ConsumerSecret = ConsumerSecret;
            this.oAuth.Token = AccessToken;
            this.oAuth.TokenSecret = AccessTokenSecret;

            //指定したパスを呼び出し
            res = this.oAuth.oAuthWebRequest(OAuthTwitter.Method.POST, url, string.Empty, mes, false,
                                                useAuthorizationHeader, isStream, isJsonPost);
            // Here the query argument is empty and mes is the body; isJsonPost chooses how
            // oAuthWebRequest treats that body.
            return (res);

        }

        private string DeleteDataOAuth(string url, string parameter,
                                                    string ConsumerKey, string ConsumerSecret,
                                                    string AccessToken, string AccessTokenSecret, bool useAuthorizationHeader,
                                                    bool isStream)
        {
            //アプリの認証用情報を設定
            this.oAuth.ConsumerKey = ConsumerKey;
            // Credentials are overwritten on the shared oAuth in the same way before the DELETE is
            // signed.
            this.oAuth.ConsumerSecret = ConsumerSecret;
            this.oAuth.Token = AccessToken;
            this.oAuth.TokenSecret = AccessTokenSecret;

            //　指定したパスを呼び出し
            string res = this.oAuth.oAuthWebRequest(OAuthTwitter.Method.DELETE, url, parameter, "", false, useAuthorizationHeader, isStream, false);
            // The response text is returned, but DeleteDataOAuth_ApForSv ignores it.
            return (res);
        }

        /// <summary>
        /// Static, so the instance fields above can call it in their initializers; it reads the
        /// static base and version.
        /// </summary>
        private static string CreateEndPointURL(string resource)
        {
            string url = string.Empty;
            url = string.Format("{0}/{1}/{2}", TWITTER_API_BASE, TWITTER_API_VERSION, resource);

            return (url);
        }
        #endregion





        //=========================================================


        private OAuthTwitter oAuth;

        /// <summary>
        /// Creates the one OAuthTwitter that every request, property and OAuth step on this
        /// instance shares.
        /// </summary>
        public TwitterUtils()
        {
            this.oAuth = new OAuthTwitter();
        }

        /// <summary>
        /// Default pause of 5000 milliseconds between attempts of any retry loop.
        /// </summary>
        private int mApParamTimeOutSleep = 5000;
        /// <summary>
        /// Default of one retry, so a retryable failure gives exactly two requests in total.
        /// </summary>
        private int mApParamTimeOutRetry = 1;

    }
}
