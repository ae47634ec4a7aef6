/*
 * Declares a callback type that carries an exit flag and a message string.
 */
using System;


using static System.Net.Mime.MediaTypeNames;

namespace twitterAPforSV
{
    public delegate void NotifyAutoTweet(Boolean isExit, string sMsg);


}
