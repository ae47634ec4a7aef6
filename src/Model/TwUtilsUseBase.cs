/*
 * Base class that holds the TwitterUtils instance and the OAuth credential fields shared by
 * derived classes. Its constructor loads the consumer key and secret from TwCommon, so every
 * instance has them before any authorization call.
 */
using twitterAPforSV.Common;
using twitterAPforSV.Model.TwUtils;

namespace twitterAPforSV.Model
{
    /// <summary>
    /// TwitterUtilsを使用する各クラスのベースクラス
    /// </summary>
    public class TwUtilsUseBase
    {
        protected TwitterUtils mTwUt;
        protected string mConsumerKey; // コンシューマーキー
        protected string mConsumerSecret; // コンシューマーシークレット
        protected string mAccessToken; // アクセストークン
        protected string mAccessTokenSecret; // アクセストークンシークレット
        protected string mUserId; // ユーザーID
        protected string mScreenName; // スクリーン名

        /// <summary>
        /// TwUtilsUseBaseコンストラクタ
        /// </summary>
        protected TwUtilsUseBase()
        {
            mConsumerKey = TwCommon.GetConsumerKey();
            mConsumerSecret = TwCommon.GetConsumerSecret();
        }
    }
}
