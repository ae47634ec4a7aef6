using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using twitterAPforSV.Model;
using TwitterApi;
using Xunit;

namespace twitterAPforSV.Tests
{
    /// <summary>
    /// Starts the stand-in REST server at the address of the app setting TwitterApiBase (App.config)
    /// and signs accounts in through the program's own PIN flow.
    /// </summary>
    public sealed class ApiStandIn : IDisposable
    {
        /// <summary>
        /// This is read once, when the type is first used; if the setting is missing, new Uri(null)
        /// throws.
        /// </summary>
        public static readonly Uri BaseAddress = new Uri(ConfigurationManager.AppSettings["TwitterApiBase"]);

        public TwitterApiServer Server { get; }

        public ApiStandIn()
        {
            // The server gets the program's own consumer key and secret, so it can check the
            // signatures of the program's requests.
            Server = new TwitterApiServer(BaseAddress.Port, TwCommon.GetConsumerKey(), TwCommon.GetConsumerSecret());
            Server.Start();
        }

        /// <summary>
        /// Signs in as AccountRegistWindow does (TwAppAuth.GetUrl, the PIN shown by the authorize
        /// page, TwAppAuth.GetUserInfo) and registers the account in SettingInfo as it does.
        /// </summary>
        public SettingInfo.AccountData SignIn(string screenName)
        {
            var auth = new TwAppAuth();
            string url = auth.GetUrl();
            // The request token is taken from the query of the authorize URL.
            string token = HttpUtilityQuery(url, "oauth_token");
            string page;
            using (var client = new WebClient())
            {
                // The token and the screen name are posted as a form; the page that comes back
                // shows the PIN in a code element.
                page = Encoding.UTF8.GetString(client.UploadValues(new Uri(BaseAddress, "oauth/authorize"),
                    new NameValueCollection { { "oauth_token", token }, { "screen_name", screenName } }));
            }
            string pin = Regex.Match(page, "<code>(\\d+)</code>").Groups[1].Value;
            auth.GetUserInfo(pin);

            var account = new SettingInfo.AccountData
            {
                screenName = auth.ScreenName,
                twitterID = ulong.Parse(auth.UserId),
                token = auth.AccessToken,
                tokenSecret = auth.AccessTokenSecret,
                registDate = DateTime.Now,
                lastLoginDate = DateTime.Now,
            };
            var accounts = new List<SettingInfo.AccountData>();
            SettingInfo.GetInstance().GetAccount(ref accounts);
            // Any earlier entry with the same screen name is removed first, so signing in twice
            // replaces the account instead of adding it again.
            accounts.RemoveAll(a => a.screenName == account.screenName);
            accounts.Add(account);
            SettingInfo.GetInstance().SetAccount(ref accounts);
            return account;
        }

        private static string HttpUtilityQuery(string url, string name)
        {
            // System.Web parses the query and decodes any percent-escapes in the token.
            return System.Web.HttpUtility.ParseQueryString(new Uri(url).Query)[name];
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    /// <summary>
    /// xUnit makes one ApiStandIn for every class in the "api" collection and does not run those
    /// classes in parallel with each other.
    /// </summary>
    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiStandIn>
    {
    }
}
