/*
 * Callback type that passes an SVStatus value along with the playSvdFile string.
 */
using twitterAPforSV.Model;
using System.Data.SqlClient;
using static twitterAPforSV.AppConst;

namespace twitterAPforSV.Control
{
    public delegate void ResetUI(SVStatus svStatus, string playSvdFile);
}
