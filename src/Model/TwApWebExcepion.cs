/*
 * Exception derived from WebException that also carries an error kind; the kind defaults to
 * ApError_JsonDecord unless a caller sets it.
 */
using System;

namespace twitterAPforSV.Model
{
    public class TwApWebExcepion : System.Net.WebException
    {
        public WebErrKind ErrKind
        {
            get { return mWebErrKind; }
            set { mWebErrKind = value; }
        }

        private WebErrKind mWebErrKind = WebErrKind.ApError_JsonDecord;

        /// <summary>
        /// The parameterless constructor supplies a fixed default message.
        /// </summary>
        public TwApWebExcepion() : base("デコードエラーが発生しました")
        {

        }

        public TwApWebExcepion(String message)
            : base (message)
        {

        }
    }
}
