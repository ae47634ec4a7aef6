/*
 * Runs a two-step PIN-based OAuth flow. GetUrl creates a fresh TwitterUtils, clears any earlier
 * credentials and returns the authorization URL. GetUserInfo then exchanges the PIN for an access
 * token, token secret, user ID and screen name, which the read-only properties expose. The shared
 * mTwUt field enforces the call order: GetUserInfo throws unless GetUrl ran first, and it clears
 * mTwUt whether it succeeds or fails, so each PIN attempt needs a new GetUrl call. Both steps log
 * failures and rethrow, and the extension helpers format exceptions for logs and add optional API
 * parameters.
 */
using System;
using System.Collections;
using System.Reflection;

using twitterAPforSV.Common;
using twitterAPforSV.Model.TwUtils;

namespace twitterAPforSV.Model
{
    /// <summary>
    /// twitterAPforSVアプリの認証クラス
    /// </summary>
    public class TwAppAuth : TwUtilsUseBase
    {
        /// <summary>
        /// TwAppAuthコンストラクタ
        /// </summary>
        public TwAppAuth()
        {
        }

        /// <summary>
        /// アクセストークン
        /// </summary>
        public string AccessToken { get { return this.mAccessToken; } }

        /// <summary>
        /// アクセストークンシークレット
        /// </summary>
        public string AccessTokenSecret { get { return this.mAccessTokenSecret; } }

        /// <summary>
        /// ユーザID
        /// </summary>
        public string UserId { get { return this.mUserId; } }

        /// <summary>
        /// スクリーン名
        /// </summary>
        public string ScreenName { get { return this.mScreenName; } }

        /// <summary>
        /// 認証URLを取得するメソッド
        /// </summary>
        /// <returns>認証URL</returns>
        public string GetUrl()
        {
            string oauthUrl = null;

            try
            {
                // ユーティリティ
                this.mTwUt = new TwitterUtils();

                // 認証情報の不要な値を初期化
                this.mAccessToken = null;
                // Clearing the earlier results means the properties never report credentials from
                // a previous authorization while a new one is in progress or after it fails.
                this.mAccessTokenSecret = null;
                this.mUserId = null;
                this.mScreenName = null;

                // Twitter認証から認証URLを取得
                oauthUrl = this.mTwUt.GetOAuthToken(this.mConsumerKey, this.mConsumerSecret);

                // 認証URLを返却
                return oauthUrl;
            }
            catch (Exception ex)
            {
                // エラーログ出力
                string msg = this.GetType().FullName;
                // The class and method names go into the Error line so it shows where the failure
                // happened; the full exception with its stack trace is logged only at Debug level.
                string funcName = MethodBase.GetCurrentMethod().Name;
                string logMsg = TwCommon.TwAppLogFmt(msg, funcName, "認証URLの取得でエラーが発生しています。" + ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Error, logMsg);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());

                // 呼出し元に例外スロー
                throw;
            }
        }

        /// <summary>
        /// アプリ認証を行うメソッド
        /// </summary>
        /// <param name="pinCode">PIN CODE</param>
        public void GetUserInfo(string pinCode)
        {
            // 始めにGetUrlを呼び出してください。
            if (this.mTwUt is null)
            {
                // Reached when GetUrl was never called or when an earlier GetUserInfo call already
                // released its TwitterUtils instance.
                throw new InvalidOperationException("メソッドの呼び出し順が不正です");
            }

            try
            {
                // ユーザー情報取得
                this.mTwUt.GetOAuthAccessTokenWithPIN(pinCode, this.mConsumerKey, this.mConsumerSecret, out this.mAccessToken, out this.mAccessTokenSecret, out this.mUserId, out this.mScreenName);
            }
            catch (Exception ex)
            {
                // エラーログ出力
                string msg = this.GetType().FullName;
                string funcName = MethodBase.GetCurrentMethod().Name;
                string logMsg = TwCommon.TwAppLogFmt(msg, funcName, "アプリ認証でエラーが発生しています。" + ex.MsgForLog());
                AppLog.OutLog(AppLog.LogLevel.Error, logMsg);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());

                // 呼出し元に例外スロー
                throw;
            }
            finally
            {
                // 後処理
                this.mTwUt = null;
            }
        }
    }

    /// <summary>
    /// 拡張メソッド
    /// </summary>
    static class ExtendMethod
    {
        /// <summary>
        /// ログ出力に適した形式の文字列に
        /// </summary>
        /// <param name="target">対象の Exception</param>
        public static string MsgForLog(this Exception target)
        {
            // For example, an InvalidOperationException with the message "abc" becomes
            // "(System.InvalidOperationException)abc".
            return $"({target.GetType().FullName}){target.Message}";
        }

        /// <summary>
        /// 値がある時だけ、書式に当てはめたパラメータを追加する
        /// </summary>
        /// <param name="target">パラメータ("名前=値")のリスト</param>
        /// <param name="format">書式 (例 "count={0}")</param>
        /// <param name="value">値。null ならば追加しない</param>
        public static void ChkAdd(this ArrayList target, string format, object value)
        {
            if (value == null)
            {
                // Only null is skipped, so unset optional parameters never reach the list, while
                // values such as 0 or an empty string are still added.
                return;
            }
            // bool は API の書式 (true/false) にする
            if (value is bool)
            {
                // Without this step string.Format would write "True" or "False"; with it, the
                // format "flag={0}" and the value true give "flag=true".
                value = ((bool)value) ? "true" : "false";
            }
            target.Add(string.Format(format, value));
        }
    }
}
