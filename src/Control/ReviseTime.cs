/*
 * Callback type that passes two DateTime values, time and getTime.
 */
using System;

namespace twitterAPforSV.Control
{
    public delegate void ReviseTime(DateTime time, DateTime getTime);

}
