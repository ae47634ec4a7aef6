// A stand-in for the social network's REST API 1.1 and its OAuth 1.0a PIN sign-in, which cannot be
// had here. It answers on http://127.0.0.1:<port>/ the paths the program calls (TwitterUtils), checks
// every request's HMAC-SHA1 signature against the one consumer it is given and the token secrets it
// issued, and keeps accounts, posts, favourites, retweets and direct messages in memory. Every answer
// is computed from that stored state. Accounts come into being on the authorize page of the PIN flow.
// No follow graph is kept (no endpoint makes one), so every account's home timeline holds the posts
// of all accounts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace TwitterApi
{
    /// <summary>
    /// The stand-in REST server. Start listens on 127.0.0.1 with the given port; Stop ends it.
    /// </summary>
    public class TwitterApiServer
    {
        #region stored state
        private class Account
        {
            public ulong Id;
            public string ScreenName;
            public DateTime CreatedAt;
        }

        private class Status
        {
            public ulong Id;
            public Account User;
            public string Text;
            public DateTime CreatedAt;
            public ulong? InReplyToStatusId;
            public Account InReplyToUser;
            /// <summary>The original post when this post is a retweet, otherwise null.</summary>
            public Status RetweetOf;
            public HashSet<ulong> FavoritedBy = new HashSet<ulong>();
        }

        private class DirectMessage
        {
            public ulong Id;
            public Account Sender;
            public Account Recipient;
            public string Text;
            public DateTime CreatedAt;
            /// <summary>Users who deleted the message; it stays visible to the other party.</summary>
            public HashSet<ulong> DeletedBy = new HashSet<ulong>();
        }

        private class Token
        {
            public string Secret;
            public Account User;
            /// <summary>The PIN, set when the user authorizes a request token.</summary>
            public string Verifier;
        }

        private readonly object mLock = new object();
        private readonly List<Account> mAccounts = new List<Account>();
        private readonly List<Status> mStatuses = new List<Status>();
        private readonly List<DirectMessage> mMessages = new List<DirectMessage>();
        private readonly Dictionary<string, Token> mRequestTokens = new Dictionary<string, Token>();
        private readonly Dictionary<string, Token> mAccessTokens = new Dictionary<string, Token>();
        private ulong mLastId;
        #endregion

        private readonly int mPort;
        private readonly string mConsumerKey;
        private readonly string mConsumerSecret;
        private HttpListener mListener;
        private Thread mThread;

        /// <summary>
        /// The server accepts requests signed with this one consumer key and secret.
        /// </summary>
        public TwitterApiServer(int port, string consumerKey, string consumerSecret)
        {
            mPort = port;
            mConsumerKey = consumerKey;
            mConsumerSecret = consumerSecret;
        }

        public void Start()
        {
            mListener = new HttpListener();
            // The stub listens on plain HTTP on the loopback address, while the real API answers
            // only over HTTPS.
            mListener.Prefixes.Add($"http://127.0.0.1:{mPort}/");
            mListener.Start();
            mThread = new Thread(Listen) { IsBackground = true };
            mThread.Start();
        }

        public void Stop()
        {
            mListener.Close();
            mThread.Join();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = mListener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed by Stop.
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        #region request handling
        /// <summary>An error answered as {"errors":[{"code":..,"message":..}]} with an HTTP status.</summary>
        private class ApiError : Exception
        {
            public int HttpStatus;
            public int Code;
            public ApiError(int httpStatus, int code, string message) : base(message)
            {
                HttpStatus = httpStatus;
                Code = code;
            }
        }

        private class Request
        {
            public string Method;
            public string Path;
            public string BaseUri;
            public string Body;
            /// <summary>Query and form body parameters, decoded.</summary>
            public List<KeyValuePair<string, string>> Params = new List<KeyValuePair<string, string>>();
            /// <summary>The parameters of the Authorization header, decoded (realm left out).</summary>
            public List<KeyValuePair<string, string>> Header = new List<KeyValuePair<string, string>>();

            public string Param(string name)
            {
                foreach (var p in Params.Concat(Header))
                {
                    if (p.Key == name) return p.Value;
                }
                return null;
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            var res = ctx.Response;
            int status = 500;
            Request req = null;
            try
            {
                req = ReadRequest(ctx.Request);
                lock (mLock)
                {
                    status = Route(req, res);
                }
            }
            catch (ApiError e)
            {
                status = e.HttpStatus;
                var body = ToJson(new Dictionary<string, object> { ["errors"] = new[] { new Dictionary<string, object> { ["code"] = e.Code, ["message"] = e.Message } } });
                Write(res, status, "application/json; charset=utf-8", body);
            }
            catch (Exception e)
            {
                status = 500;
                var body = ToJson(new Dictionary<string, object> { ["errors"] = new[] { new Dictionary<string, object> { ["code"] = 131, ["message"] = "Internal error" } } });
                Write(res, status, "application/json; charset=utf-8", body);
                Console.Error.WriteLine(e);
            }
            Console.WriteLine($"{req?.Method} {req?.Path} -> {status}");
        }

        private static Request ReadRequest(HttpListenerRequest http)
        {
            var req = new Request { Method = http.HttpMethod.ToUpperInvariant() };
            string raw = http.RawUrl;
            int q = raw.IndexOf('?');
            req.Path = q < 0 ? raw : raw.Substring(0, q);
            if (q >= 0)
            {
                AddForm(req.Params, raw.Substring(q + 1));
            }
            req.BaseUri = http.Url.Scheme.ToLowerInvariant() + "://" + http.Url.Authority.ToLowerInvariant() + req.Path;
            using (var reader = new StreamReader(http.InputStream, Encoding.UTF8))
            {
                req.Body = reader.ReadToEnd();
            }
            // Only a form-encoded body takes part in the signature (RFC 5849 3.4.1.3.1).
            if ((http.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                AddForm(req.Params, req.Body);
            }
            string auth = http.Headers["Authorization"];
            if (auth != null && auth.StartsWith("OAuth ", StringComparison.OrdinalIgnoreCase))
            {
                foreach (Match m in Regex.Matches(auth.Substring(6), @"([\w\-.~%]+)\s*=\s*""([^""]*)"""))
                {
                    string key = Uri.UnescapeDataString(m.Groups[1].Value);
                    if (key != "realm")
                    {
                        req.Header.Add(new KeyValuePair<string, string>(key, Uri.UnescapeDataString(m.Groups[2].Value)));
                    }
                }
            }
            return req;
        }

        private static void AddForm(List<KeyValuePair<string, string>> list, string form)
        {
            foreach (var pair in form.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                list.Add(new KeyValuePair<string, string>(FormDecode(key), FormDecode(value)));
            }
        }

        private static string FormDecode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private static void Write(HttpListenerResponse res, int status, string contentType, string body)
        {
            res.StatusCode = status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                res.ContentType = contentType;
                res.ContentLength64 = bytes.Length;
                res.OutputStream.Write(bytes, 0, bytes.Length);
            }
            res.Close();
        }

        private int Route(Request req, HttpListenerResponse res)
        {
            string key = req.Method + " " + req.Path;
            string body;
            string contentType = "application/json; charset=utf-8";
            int status = 200;
            Match m;
            switch (key)
            {
                case "GET /oauth/request_token":
                case "POST /oauth/request_token":
                    body = RequestToken(req);
                    contentType = "application/x-www-form-urlencoded";
                    break;
                case "GET /oauth/authorize":
                case "POST /oauth/authorize":
                    status = Authorize(req, out body);
                    contentType = "text/html; charset=utf-8";
                    break;
                case "GET /oauth/access_token":
                case "POST /oauth/access_token":
                    status = AccessToken(req, out body);
                    contentType = status == 200 ? "application/x-www-form-urlencoded" : "text/plain; charset=utf-8";
                    break;
                case "POST /1.1/statuses/update.json":
                    body = ToJson(StatusesUpdate(req, Authenticate(req)));
                    break;
                case "GET /1.1/statuses/home_timeline.json":
                    body = ToJson(HomeTimeline(req, Authenticate(req)));
                    break;
                case "GET /1.1/statuses/user_timeline.json":
                    body = ToJson(UserTimeline(req, Authenticate(req)));
                    break;
                case "POST /1.1/favorites/create.json":
                    body = ToJson(FavoritesCreate(req, Authenticate(req)));
                    break;
                case "GET /1.1/search/tweets.json":
                    body = ToJson(SearchTweets(req, Authenticate(req)));
                    break;
                case "GET /1.1/users/lookup.json":
                case "POST /1.1/users/lookup.json":
                    body = ToJson(UsersLookup(req, Authenticate(req)));
                    break;
                case "GET /1.1/account/verify_credentials.json":
                    body = ToJson(UserJson(Authenticate(req)));
                    break;
                case "GET /1.1/direct_messages/events/list.json":
                    body = ToJson(EventsList(req, Authenticate(req)));
                    break;
                case "POST /1.1/direct_messages/events/new.json":
                    body = ToJson(EventsNew(req, Authenticate(req)));
                    break;
                case "DELETE /1.1/direct_messages/events/destroy.json":
                    EventsDestroy(req, Authenticate(req));
                    body = null;
                    status = 204;
                    break;
                default:
                    if ((m = Regex.Match(key, @"^POST /1\.1/statuses/destroy/(\d+)\.json$")).Success)
                    {
                        body = ToJson(StatusesDestroy(req, Authenticate(req), ulong.Parse(m.Groups[1].Value)));
                    }
                    else if ((m = Regex.Match(key, @"^POST /1\.1/statuses/retweet/(\d+)\.json$")).Success)
                    {
                        body = ToJson(StatusesRetweet(req, Authenticate(req), ulong.Parse(m.Groups[1].Value)));
                    }
                    else
                    {
                        throw new ApiError(404, 34, "Sorry, that page does not exist.");
                    }
                    break;
            }
            // Responses carry no x-rate-limit-* headers and no call is ever limited, unlike the
            // real API, which counts calls per window and answers 429 once the limit is used up.
            Write(res, status, contentType, body);
            return status;
        }
        #endregion

        #region OAuth 1.0a
        /// <summary>
        /// Checks the request's signature (RFC 5849, HMAC-SHA1) with the consumer secret and the
        /// secret of the token it names in the given table (none for tokens == null), and returns
        /// that token.
        /// </summary>
        private Token CheckSignature(Request req, Dictionary<string, Token> tokens)
        {
            string consumerKey = req.Param("oauth_consumer_key");
            string signature = req.Param("oauth_signature");
            if (consumerKey == null || signature == null)
            {
                throw new ApiError(400, 215, "Bad Authentication data.");
            }
            if (consumerKey != mConsumerKey || req.Param("oauth_signature_method") != "HMAC-SHA1")
            {
                throw new ApiError(401, 32, "Could not authenticate you.");
            }
            Token token = null;
            if (tokens != null)
            {
                string tokenKey = req.Param("oauth_token");
                if (tokenKey == null || !tokens.TryGetValue(tokenKey, out token))
                {
                    throw new ApiError(401, 89, "Invalid or expired token.");
                }
            }
            // oauth_timestamp and oauth_nonce are only signed here, never checked, so an old
            // timestamp or a repeated nonce is accepted; the real API rejects a timestamp far from
            // its own clock.
            string normalized = string.Join("&", req.Params.Concat(req.Header)
                .Where(p => p.Key != "oauth_signature")
                .Select(p => new KeyValuePair<string, string>(Enc(p.Key), Enc(p.Value)))
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value));
            string baseString = req.Method + "&" + Enc(req.BaseUri) + "&" + Enc(normalized);
            string signingKey = Enc(mConsumerSecret) + "&" + Enc(token?.Secret ?? "");
            string expected;
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(signingKey)))
            {
                expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
            }
            if (expected != signature)
            {
                throw new ApiError(401, 32, "Could not authenticate you.");
            }
            return token;
        }

        /// <summary>Checks a REST call and returns the account its access token belongs to.</summary>
        private Account Authenticate(Request req)
        {
            return CheckSignature(req, mAccessTokens).User;
        }

        /// <summary>RFC 3986 percent-encoding of the UTF-8 bytes, as RFC 5849 3.6 asks.</summary>
        private static string Enc(string s)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        private static string NewSecret(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var bytes = new byte[length];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        private string RequestToken(Request req)
        {
            // The stub neither asks for nor checks oauth_callback yet always answers
            // oauth_callback_confirmed=true, whereas the real endpoint requires oauth_callback
            // ("oob" for the PIN flow).
            CheckSignature(req, null);
            string key = NewSecret(27);
            var token = new Token { Secret = NewSecret(32) };
            mRequestTokens[key] = token;
            return $"oauth_token={key}&oauth_token_secret={token.Secret}&oauth_callback_confirmed=true";
        }

        /// <summary>
        /// GET shows the sign-in form for a request token; POST (oauth_token, screen_name) signs in
        /// as that account, creating it when the name is new, and shows the PIN.
        /// </summary>
        private int Authorize(Request req, out string html)
        {
            string tokenKey = req.Param("oauth_token") ?? "";
            if (!mRequestTokens.TryGetValue(tokenKey, out Token token))
            {
                html = Page("Invalid request token", "<p>This request token is not valid or has already been used.</p>");
                return 403;
            }
            string screenName = req.Method == "POST" ? req.Param("screen_name") ?? "" : null;
            if (screenName == null || !Regex.IsMatch(screenName, "^[A-Za-z0-9_]{1,15}$"))
            {
                string note = screenName == null ? "" : "<p>A user name is 1 to 15 letters, digits or underscores.</p>";
                html = Page("Authorize application", note +
                    "<form method=\"post\" action=\"/oauth/authorize\">" +
                    $"<input type=\"hidden\" name=\"oauth_token\" value=\"{WebUtility.HtmlEncode(tokenKey)}\">" +
                    "<label>User name <input type=\"text\" name=\"screen_name\"></label> " +
                    "<input type=\"submit\" value=\"Authorize app\"></form>");
                return 200;
            }
            // Any well-formed name signs in with no password, and an unknown name becomes a new
            // account; the real authorize page signs in only existing accounts with their
            // credentials.
            var user = mAccounts.FirstOrDefault(a => string.Equals(a.ScreenName, screenName, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                user = new Account { Id = NextId(), ScreenName = screenName, CreatedAt = DateTime.UtcNow };
                mAccounts.Add(user);
            }
            var digits = new byte[7];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(digits);
            }
            token.User = user;
            token.Verifier = new string(digits.Select(b => (char)('0' + b % 10)).ToArray());
            html = Page("Authorized", $"<p>You have authorized the application as @{WebUtility.HtmlEncode(user.ScreenName)}. " +
                $"Enter this PIN in the application:</p><div id=\"oauth_pin\"><kbd><code>{token.Verifier}</code></kbd></div>");
            return 200;
        }

        private static string Page(string title, string content)
        {
            return $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h1>{title}</h1>{content}</body></html>";
        }

        /// <summary>
        /// Exchanges an authorized request token and its PIN (oauth_verifier) for the account's
        /// access token; the same account signing in again gets the same access token.
        /// </summary>
        private int AccessToken(Request req, out string body)
        {
            var token = CheckSignature(req, mRequestTokens);
            if (token.Verifier == null || req.Param("oauth_verifier") != token.Verifier)
            {
                body = "Error processing your OAuth request: Invalid oauth_verifier parameter";
                return 401;
            }
            mRequestTokens.Remove(req.Param("oauth_token"));
            var access = mAccessTokens.FirstOrDefault(p => p.Value.User == token.User);
            if (access.Value == null)
            {
                access = new KeyValuePair<string, Token>($"{token.User.Id}-{NewSecret(40)}", new Token { Secret = NewSecret(45), User = token.User });
                mAccessTokens.Add(access.Key, access.Value);
            }
            body = $"oauth_token={access.Key}&oauth_token_secret={access.Value.Secret}&user_id={token.User.Id}&screen_name={token.User.ScreenName}";
            return 200;
        }
        #endregion

        #region statuses, favorites, search
        private Dictionary<string, object> StatusesUpdate(Request req, Account me)
        {
            string text = req.Param("status");
            if (string.IsNullOrEmpty(text))
            {
                throw new ApiError(400, 170, "Missing required parameter: status.");
            }
            // No length check is made here, so text of any length is stored, where the real API
            // rejects a post longer than its character limit.
            if (mStatuses.Any(s => s.User == me && s.RetweetOf == null && s.Text == text))
            {
                throw new ApiError(403, 187, "Status is a duplicate.");
            }
            var status = new Status { Id = NextId(), User = me, Text = text, CreatedAt = DateTime.UtcNow };
            // A reply to a post that does not exist is posted as an ordinary post.
            var replyTo = FindStatus(ULongParam(req, "in_reply_to_status_id"));
            if (replyTo != null)
            {
                status.InReplyToStatusId = replyTo.Id;
                status.InReplyToUser = replyTo.User;
            }
            mStatuses.Add(status);
            return StatusJson(req, status, me);
        }

        private Dictionary<string, object> StatusesDestroy(Request req, Account me, ulong id)
        {
            var status = FindStatus(id) ?? throw new ApiError(404, 144, "No status found with that ID.");
            if (status.User != me)
            {
                throw new ApiError(403, 183, "You may not delete another user's status.");
            }
            var json = StatusJson(req, status, me);
            mStatuses.RemoveAll(s => s == status || s.RetweetOf == status);
            return json;
        }

        private Dictionary<string, object> StatusesRetweet(Request req, Account me, ulong id)
        {
            var original = FindStatus(id) ?? throw new ApiError(404, 144, "No status found with that ID.");
            original = original.RetweetOf ?? original;
            if (mStatuses.Any(s => s.RetweetOf == original && s.User == me))
            {
                throw new ApiError(403, 327, "You have already retweeted this Tweet.");
            }
            var status = new Status
            {
                Id = NextId(),
                User = me,
                Text = $"RT @{original.User.ScreenName}: {original.Text}",
                CreatedAt = DateTime.UtcNow,
                RetweetOf = original
            };
            mStatuses.Add(status);
            return StatusJson(req, status, me);
        }

        private Dictionary<string, object> FavoritesCreate(Request req, Account me)
        {
            if (req.Param("id") == null)
            {
                throw new ApiError(400, 38, "id parameter is missing.");
            }
            var status = FindStatus(ULongParam(req, "id")) ?? throw new ApiError(404, 144, "No status found with that ID.");
            status = status.RetweetOf ?? status;
            if (!status.FavoritedBy.Add(me.Id))
            {
                throw new ApiError(403, 139, "You have already favorited this status.");
            }
            return StatusJson(req, status, me);
        }

        private List<object> HomeTimeline(Request req, Account me)
        {
            var list = Newest(mStatuses);
            if (BoolParam(req, "exclude_replies", false))
            {
                list = list.Where(s => s.InReplyToStatusId == null);
            }
            return Bounded(req, list).Take(IntParam(req, "count", 20, 200)).Select(s => (object)StatusJson(req, s, me)).ToList();
        }

        private List<object> UserTimeline(Request req, Account me)
        {
            Account user = me;
            if (req.Param("user_id") != null || req.Param("screen_name") != null)
            {
                user = mAccounts.FirstOrDefault(a => a.Id.ToString() == req.Param("user_id") ||
                                                     string.Equals(a.ScreenName, req.Param("screen_name"), StringComparison.OrdinalIgnoreCase))
                       ?? throw new ApiError(404, 34, "Sorry, that page does not exist.");
            }
            var list = Newest(mStatuses).Where(s => s.User == user);
            if (!BoolParam(req, "include_rts", true))
            {
                list = list.Where(s => s.RetweetOf == null);
            }
            if (BoolParam(req, "exclude_replies", false))
            {
                list = list.Where(s => s.InReplyToStatusId == null);
            }
            // Retweets and replies are dropped before count is taken, so a page can still hold
            // count posts; the real API applies count first and removes them afterwards, so it can
            // return fewer.
            return Bounded(req, list).Take(IntParam(req, "count", 20, 200)).Select(s => (object)StatusJson(req, s, me)).ToList();
        }

        /// <summary>
        /// Standard search: q is matched against the stored posts (see MatchQuery), newest first,
        /// bounded by since_id (exclusive), max_id (inclusive), until (a date) and count.
        /// </summary>
        private Dictionary<string, object> SearchTweets(Request req, Account me)
        {
            var started = DateTime.UtcNow;
            string q = req.Param("q");
            if (string.IsNullOrWhiteSpace(q))
            {
                throw new ApiError(400, 25, "Query parameters are missing.");
            }
            var match = MatchQuery(q);
            // Every stored post is searched however old, while the real standard search covers
            // only about the last seven days.
            var list = Newest(mStatuses).Where(match);
            if (TryParseDate(req.Param("until"), out DateTime until))
            {
                list = list.Where(s => s.CreatedAt < until);
            }
            int count = IntParam(req, "count", 15, 100);
            var all = Bounded(req, list).ToList();
            var page = all.Take(count).ToList();
            ulong sinceId = ULongParam(req, "since_id") ?? 0;
            ulong maxId = page.Count > 0 ? page[0].Id : 0;
            var metadata = new Dictionary<string, object>
            {
                ["completed_in"] = Math.Round((DateTime.UtcNow - started).TotalSeconds, 3),
                ["max_id"] = maxId,
                ["max_id_str"] = maxId.ToString()
            };
            if (all.Count > page.Count)
            {
                metadata["next_results"] = $"?max_id={page[page.Count - 1].Id - 1}&q={Uri.EscapeDataString(q)}&count={count}&include_entities=1";
            }
            metadata["query"] = Uri.EscapeDataString(q);
            metadata["refresh_url"] = $"?since_id={maxId}&q={Uri.EscapeDataString(q)}&include_entities=1";
            metadata["count"] = count;
            metadata["since_id"] = sinceId;
            metadata["since_id_str"] = sinceId.ToString();
            return new Dictionary<string, object>
            {
                ["statuses"] = page.Select(s => StatusJson(req, s, me)).ToList(),
                ["search_metadata"] = metadata
            };
        }

        /// <summary>
        /// The query language of standard search, as far as the program uses it: words and
        /// "phrases" (found in the text or the author's screen name), #hashtags (one of the post's
        /// hashtags), terms side by side (all must match), OR between terms, ( ) groups, -term,
        /// and since:/until: with yyyy-MM-dd (UTC). Comparison ignores case and character width.
        /// </summary>
        private Func<Status, bool> MatchQuery(string q)
        {
            var tokens = Regex.Matches(q, @"""[^""]*""|\(|\)|[^\s()]+").Cast<Match>().Select(m => m.Value).ToList();
            int pos = 0;

            Func<Status, bool> ParseOr()
            {
                var left = ParseAnd();
                while (pos < tokens.Count && tokens[pos] == "OR")
                {
                    pos++;
                    var l = left;
                    var right = ParseAnd();
                    left = s => l(s) || right(s);
                }
                return left;
            }

            Func<Status, bool> ParseAnd()
            {
                Func<Status, bool> all = s => true;
                while (pos < tokens.Count && tokens[pos] != ")" && tokens[pos] != "OR")
                {
                    var a = all;
                    var term = ParseTerm();
                    all = s => a(s) && term(s);
                }
                return all;
            }

            Func<Status, bool> ParseTerm()
            {
                string tok = tokens[pos++];
                if (tok == "(")
                {
                    var group = ParseOr();
                    if (pos < tokens.Count && tokens[pos] == ")") pos++;
                    return group;
                }
                bool negate = tok.Length > 1 && tok[0] == '-';
                if (negate) tok = tok.Substring(1);
                Func<Status, bool> term;
                if (tok.StartsWith("since:") && TryParseDate(tok.Substring(6), out DateTime since))
                {
                    term = s => s.CreatedAt >= since;
                }
                else if (tok.StartsWith("until:") && TryParseDate(tok.Substring(6), out DateTime until))
                {
                    term = s => s.CreatedAt < until;
                }
                else if (tok.Length > 1 && (tok[0] == '#' || tok[0] == '＃'))
                {
                    string tag = Fold(tok.Substring(1));
                    term = s => HashtagPattern.Matches(s.Text).Cast<Match>().Any(h => Fold(h.Groups[1].Value) == tag);
                }
                else
                {
                    string word = Fold(tok.Trim('"'));
                    term = s => Fold(s.Text).Contains(word) || Fold(s.User.ScreenName).Contains(word);
                }
                return negate ? (s => !term(s)) : term;
            }

            return ParseOr();
        }

        private static string Fold(string s)
        {
            return s.Normalize(NormalizationForm.FormKC).ToLowerInvariant();
        }

        private static bool TryParseDate(string s, out DateTime date)
        {
            return DateTime.TryParseExact(s ?? "", new[] { "yyyy-MM-dd", "yyyy-MM-dd_HH:mm:ss_'UTC'" }, CultureInfo.InvariantCulture,
                                          DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date);
        }
        #endregion

        #region users, direct messages
        private List<object> UsersLookup(Request req, Account me)
        {
            var ids = (req.Param("user_id") ?? "").Split(',');
            var names = (req.Param("screen_name") ?? "").Split(',');
            // There is no cap on how many ids or names one call may list; the real endpoint takes
            // at most 100 users per request.
            var users = mAccounts.Where(a => ids.Contains(a.Id.ToString()) ||
                                             names.Any(n => string.Equals(n, a.ScreenName, StringComparison.OrdinalIgnoreCase))).ToList();
            if (users.Count == 0)
            {
                throw new ApiError(404, 17, "No user matches for specified terms.");
            }
            return users.Select(a => (object)UserJson(a)).ToList();
        }

        /// <summary>
        /// The messages sent and received by the user in the last 30 days, newest first, count
        /// (at most 50) at a time; next_cursor names where the next page begins.
        /// </summary>
        private Dictionary<string, object> EventsList(Request req, Account me)
        {
            var list = mMessages.AsEnumerable().Reverse()
                .Where(d => (d.Sender == me || d.Recipient == me) && !d.DeletedBy.Contains(me.Id) && d.CreatedAt >= DateTime.UtcNow.AddDays(-30));
            if (ulong.TryParse(req.Param("cursor"), out ulong cursor))
            {
                list = list.Where(d => d.Id <= cursor);
            }
            var all = list.ToList();
            var page = all.Take(IntParam(req, "count", 20, 50)).ToList();
            var json = new Dictionary<string, object>();
            if (all.Count > page.Count)
            {
                json["next_cursor"] = all[page.Count].Id.ToString();
            }
            json["events"] = page.Select(d => EventJson(d)).ToList();
            return json;
        }

        /// <summary>Reads {"event":{"type":"message_create","message_create":{"target":{"recipient_id":..},"message_data":{"text":..}}}}.</summary>
        private Dictionary<string, object> EventsNew(Request req, Account me)
        {
            object parsed = null;
            try
            {
                parsed = new JavaScriptSerializer().DeserializeObject(req.Body ?? "");
            }
            catch (ArgumentException)
            {
            }
            object Member(object o, string name)
            {
                var members = o as Dictionary<string, object>;
                return members != null && members.TryGetValue(name, out object v) ? v : null;
            }
            // event.type is never read, so a body with any type is handled as a message_create,
            // unlike the real endpoint.
            var create = Member(Member(parsed, "event"), "message_create");
            string recipientId = Member(Member(create, "target"), "recipient_id")?.ToString();
            string text = Member(Member(create, "message_data"), "text") as string;
            if (recipientId == null)
            {
                throw new ApiError(400, 38, "event.message_create.target.recipient_id parameter is missing.");
            }
            if (string.IsNullOrEmpty(text))
            {
                throw new ApiError(400, 38, "event.message_create.message_data.text parameter is missing.");
            }
            // Any existing account can message any other, and itself; the real API refuses a
            // recipient who does not accept messages from the sender.
            var recipient = mAccounts.FirstOrDefault(a => a.Id.ToString() == recipientId) ?? throw new ApiError(404, 108, "Cannot find specified user.");
            var dm = new DirectMessage { Id = NextId(), Sender = me, Recipient = recipient, Text = text, CreatedAt = DateTime.UtcNow };
            mMessages.Add(dm);
            return new Dictionary<string, object> { ["event"] = EventJson(dm) };
        }

        /// <summary>Deletes the message for the requesting user only, as the API does.</summary>
        private void EventsDestroy(Request req, Account me)
        {
            var dm = mMessages.FirstOrDefault(d => d.Id.ToString() == req.Param("id") && (d.Sender == me || d.Recipient == me) && !d.DeletedBy.Contains(me.Id))
                     ?? throw new ApiError(404, 34, "Sorry, that page does not exist.");
            dm.DeletedBy.Add(me.Id);
        }
        #endregion

        #region JSON shapes
        private static string ToJson(object value)
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(value);
        }

        private static string CreatedAt(DateTime time)
        {
            return time.ToString("ddd MMM dd HH:mm:ss '+0000' yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>A post as seen by viewer (favorited / retweeted are the viewer's own).</summary>
        private Dictionary<string, object> StatusJson(Request req, Status s, Account viewer)
        {
            var original = s.RetweetOf ?? s;
            // Post objects omit fields the real API sends, such as source, lang and place.
            var json = new Dictionary<string, object>
            {
                ["created_at"] = CreatedAt(s.CreatedAt),
                ["id"] = s.Id,
                ["id_str"] = s.Id.ToString(),
                // The text comes with &, < and > escaped as HTML entities, as the API sends it.
                ["text"] = s.Text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"),
                ["truncated"] = false
            };
            if (BoolParam(req, "include_entities", true))
            {
                json["entities"] = EntitiesJson(s.Text);
            }
            json["in_reply_to_status_id"] = s.InReplyToStatusId;
            json["in_reply_to_status_id_str"] = s.InReplyToStatusId?.ToString();
            json["in_reply_to_user_id"] = s.InReplyToUser?.Id;
            json["in_reply_to_user_id_str"] = s.InReplyToUser?.Id.ToString();
            json["in_reply_to_screen_name"] = s.InReplyToUser?.ScreenName;
            json["user"] = BoolParam(req, "trim_user", false)
                ? new Dictionary<string, object> { ["id"] = s.User.Id, ["id_str"] = s.User.Id.ToString() }
                : UserJson(s.User);
            if (s.RetweetOf != null)
            {
                json["retweeted_status"] = StatusJson(req, s.RetweetOf, viewer);
            }
            json["retweet_count"] = mStatuses.Count(r => r.RetweetOf == original);
            json["favorite_count"] = original.FavoritedBy.Count;
            json["favorited"] = original.FavoritedBy.Contains(viewer.Id);
            json["retweeted"] = mStatuses.Any(r => r.RetweetOf == original && r.User == viewer);
            return json;
        }

        private Dictionary<string, object> UserJson(Account a)
        {
            // User objects omit followers_count, friends_count and other fields the real API
            // sends, and name is always the screen name rather than a separate display name.
            return new Dictionary<string, object>
            {
                ["id"] = a.Id,
                ["id_str"] = a.Id.ToString(),
                ["name"] = a.ScreenName,
                ["screen_name"] = a.ScreenName,
                ["location"] = "",
                ["description"] = "",
                ["url"] = null,
                ["protected"] = false,
                ["created_at"] = CreatedAt(a.CreatedAt),
                ["favourites_count"] = mStatuses.Count(s => s.FavoritedBy.Contains(a.Id)),
                ["statuses_count"] = mStatuses.Count(s => s.User == a),
                ["lang"] = null,
                // Accounts here never upload a picture, so they carry the default profile image.
                ["profile_image_url"] = "http://abs.twimg.com/sticky/default_profile_images/default_profile_normal.png",
                ["profile_image_url_https"] = "https://abs.twimg.com/sticky/default_profile_images/default_profile_normal.png",
                ["default_profile_image"] = true
            };
        }

        private Dictionary<string, object> EventJson(DirectMessage d)
        {
            return new Dictionary<string, object>
            {
                ["type"] = "message_create",
                ["id"] = d.Id.ToString(),
                ["created_timestamp"] = ((long)(d.CreatedAt - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString(),
                ["message_create"] = new Dictionary<string, object>
                {
                    ["target"] = new Dictionary<string, object> { ["recipient_id"] = d.Recipient.Id.ToString() },
                    ["sender_id"] = d.Sender.Id.ToString(),
                    ["message_data"] = new Dictionary<string, object> { ["text"] = d.Text, ["entities"] = EntitiesJson(d.Text) }
                }
            };
        }

        /// <summary>A #hashtag (a tag holds at least one letter); group 1 is the tag.</summary>
        private static readonly Regex HashtagPattern = new Regex(@"(?<![\w&])[#＃](\w*[^\W\d_]\w*)");

        /// <summary>hashtags and user_mentions (of existing accounts) with code point indices.</summary>
        private Dictionary<string, object> EntitiesJson(string text)
        {
            int CodePoint(int index) => index - text.Take(index).Count(char.IsLowSurrogate);
            var hashtags = HashtagPattern.Matches(text).Cast<Match>()
                .Select(m => (object)new Dictionary<string, object>
                {
                    ["text"] = m.Groups[1].Value,
                    ["indices"] = new[] { CodePoint(m.Index), CodePoint(m.Index + m.Length) }
                }).ToList();
            var mentions = new List<object>();
            foreach (Match m in Regex.Matches(text, @"(?<![\w@])[@＠](\w{1,15})"))
            {
                var user = mAccounts.FirstOrDefault(a => string.Equals(a.ScreenName, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                if (user != null)
                {
                    mentions.Add(new Dictionary<string, object>
                    {
                        ["screen_name"] = user.ScreenName,
                        ["name"] = user.ScreenName,
                        ["id"] = user.Id,
                        ["id_str"] = user.Id.ToString(),
                        ["indices"] = new[] { CodePoint(m.Index), CodePoint(m.Index + m.Length) }
                    });
                }
            }
            // symbols and urls are always empty because no $cashtags or links are detected,
            // whereas the real API lists them and gives each link its shortened t.co form.
            return new Dictionary<string, object>
            {
                ["hashtags"] = hashtags,
                ["symbols"] = new object[0],
                ["user_mentions"] = mentions,
                ["urls"] = new object[0]
            };
        }
        #endregion

        #region helpers
        /// <summary>
        /// Ids are made as the API makes them (milliseconds since its epoch, shifted left 22 bits),
        /// so a later post always has a larger id.
        /// </summary>
        private ulong NextId()
        {
            ulong id = (ulong)((DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 1288834974657L) << 22);
            mLastId = Math.Max(id, mLastId + 1);
            return mLastId;
        }

        private Status FindStatus(ulong? id)
        {
            return mStatuses.FirstOrDefault(s => s.Id == id);
        }

        private static IEnumerable<Status> Newest(List<Status> statuses)
        {
            return statuses.AsEnumerable().Reverse();
        }

        /// <summary>The posts of the list after since_id (exclusive) up to max_id (inclusive).</summary>
        private static IEnumerable<Status> Bounded(Request req, IEnumerable<Status> list)
        {
            ulong? sinceId = ULongParam(req, "since_id");
            ulong? maxId = ULongParam(req, "max_id");
            return list.Where(s => (sinceId == null || s.Id > sinceId) && (maxId == null || s.Id <= maxId));
        }

        private static ulong? ULongParam(Request req, string name)
        {
            return ulong.TryParse(req.Param(name), out ulong value) ? value : (ulong?)null;
        }

        private static int IntParam(Request req, string name, int defaultValue, int maxValue)
        {
            return int.TryParse(req.Param(name), out int value) && value > 0 ? Math.Min(value, maxValue) : defaultValue;
        }

        /// <summary>true, t and 1 (any case) are true; a missing parameter gives defaultValue.</summary>
        private static bool BoolParam(Request req, string name, bool defaultValue)
        {
            string value = req.Param(name);
            return value == null ? defaultValue : new[] { "true", "t", "1" }.Contains(value.ToLowerInvariant());
        }
        #endregion
    }
}
