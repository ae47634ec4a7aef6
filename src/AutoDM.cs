/*
 * Declares a callback type that carries an exit flag, an error flag and a message text.
 */
using System;
using System.Windows.Forms;
using static System.Net.Mime.MediaTypeNames;
using twitterAPforSV.Model;
namespace twitterAPforSV
{
    public delegate void NotifyAutoDM(Boolean isExit, Boolean isErr, string sMsg);


}
