/*
 * Callback type that passes one SVStatus value to its handler.
 */
using twitterAPforSV.Model;
using System.Data.SqlClient;
using static twitterAPforSV.AppConst;

namespace twitterAPforSV.Control
{
    public delegate void NotifySVStatus(SVStatus svStatus);

}
