// Stand-in for the Internet Explorer COM interop library (SHDocVw), which cannot be had here.
// The program only reads the window handle of an Internet Explorer instance it never creates.

namespace SHDocVw
{
    /// <summary>
    /// Internet Explorer のインスタンス
    /// </summary>
    public class InternetExplorerClass
    {
        /// <summary>
        /// ウィンドウハンドル
        /// </summary>
        public int HWND { get; }
    }
}
