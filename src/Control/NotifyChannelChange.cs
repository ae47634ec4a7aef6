/*
 * Callback type that passes three unsigned 32-bit network and service identifiers.
 */
using System;

namespace twitterAPforSV.Control
{
    public delegate void NotifyChannelChange(UInt32 networdkID, UInt32 mainServiceID, UInt32 currentServiceID);

}
