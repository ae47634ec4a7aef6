/*
 * Callback type with an exit flag, deletion info, a clear string, a count and an optional error
 * flag that defaults to false.
 */
using System;
using static System.Net.Mime.MediaTypeNames;
using twitterAPforSV.Model;

namespace twitterAPforSV
{
    public delegate void NotifyUserTLDel(Boolean isExit, string delInfo, string clearStr, int cntNoClear, Boolean isErr = false);

}
