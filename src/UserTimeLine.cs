/*
 * Callback type with an exit flag, a text and an optional error flag that defaults to false.
 */
using System;
using static System.Net.Mime.MediaTypeNames;
using twitterAPforSV.Model;

namespace twitterAPforSV
{
    public delegate void NotifyUserTimeLine(Boolean isExit, string text, Boolean isErr = false);

}
