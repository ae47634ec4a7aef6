using System.Windows.Media.Animation;
using static twitterAPforSV.AppConst;

namespace twitterAPforSV.Model
{
    /// <summary>
    /// Web error categories; numeric values follow declaration order starting from zero.
    /// </summary>
    public enum WebErrKind
    {
        /// <summary>
        /// Zero is the default, so an unset value reads as Other.
        /// </summary>
        Other = 0    ,
    
        /// <summary>
        /// Web通信エラー
        /// </summary>
        WebException  ,
        /// <summary>
        /// アプリケーションエラー（Json をデコードできないなど）
        /// </summary>
        ApError_JsonDecord ,


    }
}
