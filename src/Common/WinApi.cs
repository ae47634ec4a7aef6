/*
 * Constants and P/Invoke declarations for Win32 window calls in user32.dll and dwmapi.dll. They
 * cover changing Z order and window styles, setting a window icon by message, and reading a
 * window's rectangle either as GetWindowRect reports it or as the DWM extended frame bounds.
 */
using System;
using System.Runtime.InteropServices;

namespace twitterAPforSV.Common
{
    /// <summary>
    /// Win32API呼び出しクラス
    /// </summary>
    public static class WinApi
    {
        #region 定数

        /// <summary>
        /// 最前面(TOPMOST)に配置
        /// </summary>
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        /// <summary>
        /// 最前面(TOPMOST)を解除して配置
        /// </summary>
        public static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);

        /// <summary>
        /// Zオーダーの先頭に配置
        /// </summary>
        public static readonly IntPtr HWND_TOP = new IntPtr(0);

        /// <summary>
        /// サイズ・位置を変更しない(SWP_NOSIZE | SWP_NOMOVE)
        /// </summary>
        public const uint NO_SIZE_MOVE_FLAGS = 0x0001 | 0x0002;

        /// <summary>
        /// ウインドウスタイル
        /// </summary>
        public const int GWL_STYLE = -16;

        /// <summary>
        /// 拡張ウインドウスタイル
        /// </summary>
        public const int GWL_EXSTYLE = -20;

        /// <summary>
        /// アイコン設定メッセージ
        /// </summary>
        public const uint WM_SETICON = 0x0080;

        /// <summary>
        /// DWMの拡張フレーム領域
        /// </summary>
        public const int DWMWA_EXTENDED_FRAME_BOUNDS = 9;

        #endregion

        #region インポート

        /// <summary>
        /// Passing HWND_TOPMOST or HWND_NOTOPMOST as hWndInsertAfter with NO_SIZE_MOVE_FLAGS
        /// (0x0003) changes only the Z order, and X, Y, cx and cy are ignored. SetLastError lets
        /// Marshal.GetLastWin32Error read the cause after a false return.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetWindowRect(IntPtr hWnd, ref AppConst.RECT lpRect);

        /// <summary>
        /// Returns an HRESULT rather than a bool. With DWMWA_EXTENDED_FRAME_BOUNDS, cbAttribute
        /// must be the byte size of the RECT.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmGetWindowAttribute(IntPtr hwnd, int dwAttribute, ref AppConst.RECT pvAttribute, uint cbAttribute);

        #endregion
    }
}
