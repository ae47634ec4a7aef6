/*
 * Static helpers shared by the application's windows: screen-resolution and DPI scaling, Win32
 * window styling, account combo-box upkeep fed from the SettingInfo singleton, keyword search with
 * text normalisation, password-based string encryption, tag trimming, tweet-count ranking,
 * registry lookups, and time and path formatting. Shared state lives in static fields. GetDpiRatio
 * must run once for each direction before ConvertToCurrentDpi is used, because both ratios start
 * at 0 and the conversion multiplies by them. mIE and needBrowserTopMost link TopMostBrowser to
 * the navigation-complete handler. Many methods catch exceptions, log them through AppLog and
 * return a fallback value, so callers see defaults rather than errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SHDocVw;
using Microsoft.VisualBasic;
using twitterAPforSV.Model;
using twitterAPforSV.Properties;

namespace twitterAPforSV.Common
{
    /// <summary>
    /// 共通プロシージャ
    /// </summary>
    public class CommonProc
    {
        /// <summary>
        /// Browser object used by TopMostBrowser and the navigation handler. While it is null,
        /// TopMostBrowser returns at once, and ie_OnQuit sets it back to null when the browser
        /// quits.
        /// </summary>
        private static InternetExplorerClass mIE = null;
        /// <summary>
        /// Stroke brush for the active-window frame. UpdateActiveWindowFrame replaces it with
        /// another brush whenever the 3.21 version check passes, and nothing restores the first
        /// one, so the replacement persists for every later call.
        /// </summary>
        private static SolidColorBrush mActiveWndBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xff, 0xff, 0x00));
        /// <summary>
        /// タグ区切りに使用する文字
        /// </summary>
        private static readonly string[] TAG_DELIMITERS = { " ", "　" };
        /// <summary>
        /// タグ先頭チェック時の区切りに使用する文字
        /// </summary>
        private static readonly string[] CHECKTAG_DELIMITERS = { " ", "　", "#", "＃" };

        /// <summary>
        /// ブラウザTOP表示要求フラグ
        /// </summary>
        public static bool needBrowserTopMost = false;

        /// <summary>
        /// DpiX値(96dpi / DpiX)
        /// </summary>
        public static double mDpiXRatio = 0;
        /// <summary>
        /// DpiY値(96dpi / DpiY)
        /// </summary>
        public static double mDpiYRatio = 0;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CommonProc()
        {
        }

        /// <summary>
        /// 解像度取得
        /// </summary>
        /// <returns>解像度区分</returns>
        public static AppConst.DisplayResolutionType GetResolutionType()
        {
            // Middle is the fallback: it is returned for screens between the two thresholds and
            // also when reading the screen throws.
            AppConst.DisplayResolutionType resolution = AppConst.DisplayResolutionType.Middle;

            try
            {
                // Only the primary screen is measured; other monitors play no part in the result.
                System.Drawing.Rectangle screenSize = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

                // Both dimensions must reach the threshold. For example, 1920×1200 gives HD, while
                // 2560×1000 fails the height test here, also fails the WXGA test below, and stays
                // Middle.
                if (screenSize.Width >= 1920 && screenSize.Height >= 1080)
                {
                    resolution = AppConst.DisplayResolutionType.HD;
                }
                else if (screenSize.Width <= 1366 && screenSize.Height <= 768)
                {
                    // Both dimensions must be at or below 1366×768. A 1280×1024 screen has a
                    // height above 768 and therefore stays Middle.
                    resolution = AppConst.DisplayResolutionType.WXGA;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "解像度取得失敗 " + ex.Message);
            }
            return resolution;
        }
        #region 画面表示関連
        /// <summary>
        /// アクティブ状態枠表示更新
        /// </summary>
        /// <param name="svWinMode">ウインドウモード</param>
        /// <param name="window">画面</param>
        /// <param name="rectangle">アクティブ枠表示Rectangle</param>
        /// <param name="isActive">アクティブ状態か</param>
        public static void UpdateActiveWindowFrame(AppConst.SVWindowMode svWinMode, System.Windows.Window window, System.Windows.Shapes.Rectangle rectangle, bool isActive)
        {
            try
            {
                SettingInfo.ConfigData configData = new SettingInfo.ConfigData();
                // The config struct is filled through ref and read fresh on every call, so a
                // changed setting shows on the next frame update.
                SettingInfo.GetInstance().GetConfigData(ref configData);

                // In TwoFeet mode the frame is hidden unless dispActiveFrameOn2ft is Display,
                // whatever isActive says. Other modes go straight to the isActive check.
                if (svWinMode == AppConst.SVWindowMode.TwoFeet &&
                    configData.dispActiveFrameOn2ft != SettingInfo.DisplayType.Display)
                {
                    //２Ｆによりアクティブ枠非表示
                    rectangle.Stroke = System.Windows.Media.Brushes.Transparent;
                }
                else
                {
                    if (isActive)
                    {
                        // With no second argument, ContainsSVVersion compares against the version
                        // read from the registry. The shared brush is only ever replaced here,
                        // never reset.
                        if (CommonProc.ContainsSVVersion("3.21"))
                        {
                            //アクティブ名称を2.00以前では黒背景に黄色だったのを、3.21(U18)以降は白背景に黄色に変更
                            mActiveWndBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xde, 0xce, 0x00));
                        }
                        // The same static brush instance is assigned to every active frame
                        // rectangle.
                        rectangle.Stroke = mActiveWndBrush;
                    }
                    else
                    {
                        // An inactive window keeps its rectangle but with a transparent stroke, so
                        // layout does not change between the two states.
                        rectangle.Stroke = System.Windows.Media.Brushes.Transparent;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, for example a null rectangle or a settings read failure, are logged and
                // the stroke is left as it was.
                AppLog.OutLog(AppLog.LogLevel.Error, "twitterAPforSV.CommonProc.UpdateActiveWindowFrame " + ex.Message);
            }
        }

        /// <summary>
        /// DPI補正Resize量取得
        ///  ※Resize量は96dpi /DpiX、96dpi /DpiY
        /// </summary>
        /// <param name="direction"></param>
        public static void GetDpiRatio(AppConst.DpiDirection direction)
        {
            // The DPI is read from a GDI+ Graphics created for the main window's handle. These
            // four lines sit outside the try block, so a failure here reaches the caller instead
            // of being logged.
            WindowInteropHelper helper = new WindowInteropHelper(System.Windows.Application.Current.MainWindow);
            System.Drawing.Graphics gra = System.Drawing.Graphics.FromHwnd(helper.Handle);
            float DpiX = gra.DpiX;
            float DpiY = gra.DpiY;
            try
            {
                // Only the ratio for the requested direction is updated, so callers need one call
                // per direction to set both fields.
                if (direction == AppConst.DpiDirection.DpiX)
                {
                    // When the UHDSupport registry value is 1, no scaling is applied and the ratio
                    // is fixed at 1.
                    if (CommonProc.IsSupportedUHD())
                    {
                        mDpiXRatio = 1;
                    }
                    else
                    {
                        // Worked example: at 144 dpi the ratio is 96/144 ≈ 0.667, so
                        // ConvertToCurrentDpi later turns a 300-pixel length into 200.
                        mDpiXRatio = 96d / DpiX;
                    }
                }
                else
                {
                    if (CommonProc.IsSupportedUHD())
                    {
                        mDpiYRatio = 1;
                    }
                    else
                    {
                        // Same derivation for the vertical axis. At 96 dpi the ratio is exactly 1,
                        // and conversions then pass sizes through unchanged.
                        mDpiYRatio = 96d / DpiY;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "CommonProc.GetDpiRatio " + ex.Message);
            }
            finally
            {
                // A ratio still at 0, for example when an exception struck before the first
                // assignment, is forced to 1. Later conversions then leave sizes as they are
                // instead of multiplying them down to zero.
                if (direction == AppConst.DpiDirection.DpiX)
                {
                    if (mDpiXRatio == 0)
                    {
                        mDpiXRatio = 1;
                    }
                }
                if (direction == AppConst.DpiDirection.DpiY)
                {
                    if (mDpiYRatio == 0)
                    {
                        mDpiYRatio = 1;
                    }
                }
            }
        }

        /// <summary>
        /// ディスプレイのDPIに合わせたサイズを取得
        /// </summary>
        /// <param name="pixel">元のサイズ</param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public static double ConvertToCurrentDpi(double pixel, AppConst.DpiDirection direction)
        {
            // Scaling applies when either ratio differs from 1, and then the ratio for the
            // requested direction is used. With X at 0.75 and Y at 1, an X value of 100 returns 75
            // and a Y value of 100 still returns 100.
            if (mDpiXRatio != 1 || mDpiYRatio != 1)
            {
                if (direction == AppConst.DpiDirection.DpiX)
                {
                    return pixel * mDpiXRatio;
                }
                else
                {
                    return pixel * mDpiYRatio;
                }
            }
            return pixel;
        }

        /// <summary>
        /// ディスプレイのDPIに合わせた画像を取得
        /// </summary>
        /// <param name="bmpOrg">元の画像</param>
        /// <returns></returns>
        public static IntPtr ConvertToCurrentDpi(System.Drawing.Bitmap bmpOrg)
        {
            // Bitmaps already at 96 dpi on both axes pass through unscaled. Any other stored
            // resolution triggers a redraw.
            float orgHorizontalRes = bmpOrg.HorizontalResolution;
            float orgVerticalRes = bmpOrg.VerticalResolution;
            if (orgHorizontalRes != 96 || orgVerticalRes != 96)
            {
                System.Drawing.Bitmap bmp = null;
                System.Drawing.Graphics grp = null;
                try
                {
                    // The target size comes from the screen DPI ratios, not from the bitmap's own
                    // resolution, and the int cast truncates. For example, 101 × 0.667 = 67.4
                    // becomes 67.
                    int width = (int)ConvertToCurrentDpi(bmpOrg.Width, AppConst.DpiDirection.DpiX);
                    int height = (int)ConvertToCurrentDpi(bmpOrg.Height, AppConst.DpiDirection.DpiY);

                    bmp = new System.Drawing.Bitmap(width, height);
                    // The new bitmap is marked as 96 dpi, so passing it to this method again would
                    // take the pass-through branch.
                    bmp.SetResolution(96, 96);
                    grp = System.Drawing.Graphics.FromImage(bmp);
                    grp.DrawImage(bmpOrg, 0, 0, width, height);
                }
                catch (Exception ex)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, "CommonProc.ConvertToCurrentDpi " + ex.ToString());
                }
                finally
                {
                    try
                    {
                        // If creating the bitmap failed, grp is still null, and the empty catch
                        // absorbs the exception that Dispose then raises.
                        grp.Dispose();
                    }
                    catch { }
                }

                // If no scaled bitmap was made, the original is converted instead. GetHbitmap
                // creates a GDI bitmap handle that the caller owns and must release with
                // DeleteObject; this method does not release it.
                return bmp != null ? bmp.GetHbitmap() : bmpOrg.GetHbitmap();
            }
            else
            {
                return bmpOrg.GetHbitmap();
            }
        }

        /// <summary>
        /// ウインドウのCloseボタンを非表示
        /// </summary>
        /// <param name="win">対象ウインドウ</param>
        public static void HiddenWindowCloseButton(Window win)
        {
            try
            {
                // WindowInteropHelper yields a zero handle until the native window exists, so this
                // only takes effect once the window has been created.
                var hwnd = new WindowInteropHelper(win).Handle;
                var windowStyle = WinApi.GetWindowLong(hwnd, WinApi.GWL_STYLE);
                // Reads the current style, clears the bit marked by the inline comment and writes
                // the style back, leaving all other style bits untouched.
                windowStyle &= ~0x00080000;  //  システムメニュー
                WinApi.SetWindowLong(hwnd, WinApi.GWL_STYLE, windowStyle);
            }
            catch (Exception e)
            {
                // Failures are logged and the window keeps its original style.
                AppLog.OutLog(AppLog.LogLevel.Error, "CommonProc.HiddenWindowCloseButton " + e.ToString());
            }
        }

        /// <summary>
        /// Windowの標準ウインドウに対する拡張サイズ取得
        ///  ※フォーカス時に枠が追加表示された分の大きさを確認
        /// </summary>
        /// <param name="hWnd">対象ウインドウハンドル</param>
        /// <param name="width">拡張幅</param>
        /// <param name="height">拡張高さ</param>
        public static void GetAeroExtendedSize(IntPtr hWnd, ref int width, ref int height)
        {
            try
            {
                // Both outputs start at 0, so they read 0 on OS major versions below 6 and
                // whenever an exception occurs after this point.
                width = 0;
                height = 0;
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    var tRect = new AppConst.RECT();
                    // A failed GetWindowRect is only logged; the computation below still runs.
                    if (!WinApi.GetWindowRect(hWnd, ref tRect))
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error, "CommonProc.GetWindowRect 失敗");
                    }
                    var fRect = new AppConst.RECT();
                    try
                    {
                        // DWMWA_EXTENDED_FRAME_BOUNDS returns the frame as drawn by the desktop
                        // window manager. If the call throws, the window rect is reused and both
                        // differences become 0.
                        WinApi.DwmGetWindowAttribute(hWnd, WinApi.DWMWA_EXTENDED_FRAME_BOUNDS, ref fRect, (uint)System.Runtime.InteropServices.Marshal.SizeOf(fRect));
                    }
                    catch
                    {
                        fRect = tRect;
                    }

                    // Worked example: a window rect 800 wide with an extended frame 816 wide gives
                    // width 16. A frame smaller than the window rect would give a negative value,
                    // which the checks below clamp to 0.
                    width = (fRect.right - fRect.left) - (tRect.right - tRect.left);
                    height = (fRect.bottom - fRect.top) - (tRect.bottom - tRect.top);
                    if (width < 0)
                    {
                        width = 0;
                    }

                    if (height < 0)
                    {
                        height = 0;
                    }
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "CommonProc.GetAeroExtendedSize " + e.ToString());
            }
        }
        #endregion
        #region Browser関連

        /// <summary>
        /// ブラウザ
        /// </summary>
        public enum BrowserSize
        {
            /// <summary>
            /// サイズ小
            /// </summary>
            Small = 0,
            /// <summary>
            /// サイズ大
            /// </summary>
            Big = 1,
            /// <summary>
            /// サイズ小固定
            /// </summary>
            ForWxga = 2,
            /// <summary>
            /// サイズ大固定
            /// </summary>
            ForFullHD = 3
        }

        /// <summary>
        /// ブラウザ表示
        /// </summary>
        /// <param name="url">表示URL</param>
        /// <param name="targetWindow">親ウインドウ</param>
        /// <param name="size">サイズ区分</param>
        public static void DispBrowser(string url, Window targetWindow, BrowserSize size)
        {
            // The window is reduced to its screen rectangle from Left, Top and the rendered
            // ActualWidth and ActualHeight before the call is delegated.
            Rect targetWndArea = new Rect(targetWindow.Left, targetWindow.Top, targetWindow.ActualWidth, targetWindow.ActualHeight);

            DispBrowser(url, targetWndArea, size);
        }

        /// <summary>
        ///  ブラウザ表示
        /// </summary>
        /// <param name="url">表示URL</param>
        /// <param name="targetWndArea">親ウインドウ表示領域</param>
        /// <param name="size">サイズ区分</param>
        public static void DispBrowser(string url, Rect targetWndArea, BrowserSize size)
        {
            try
            {
                // Process.Start with a URL hands it to the shell, which opens it with the system's
                // registered handler. Failures, such as having no handler for the scheme, are
                // logged and not thrown.
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "CommonProc.DispBrowser " + ex.Message);
            }
        }

        /// <summary>
        /// ページロード完了時
        /// </summary>
        /// <param name="pDisp"></param>
        /// <param name="URL"></param>
        private static void mIE_NavigateComplete2(object pDisp, ref object URL)
        {
            //NavigateComplete2付近にブラウザがTOP表示されるようXP対応で追加したい処理(暫定、ブラウザTOP表示なしになったため)
            if (needBrowserTopMost)
            {
                // Runs only after TopMostBrowser asked for topmost. It re-applies HWND_TOPMOST to
                // the browser window, and the flag is cleared below, so only the first navigation
                // completion after the request acts on it.
                var result = WinApi.SetWindowPos((IntPtr)mIE.HWND, WinApi.HWND_TOPMOST, 0, 0, 0, 0, WinApi.NO_SIZE_MOVE_FLAGS);
                // A failed SetWindowPos is only logged; the flag is still cleared afterwards.
                if (!result)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, "CommonProc.TopMostBrowser Failed");
                }
            }
            //NavigateComplete2の検知は１回
            needBrowserTopMost = false;
        }

        /// <summary>
        /// ブラウザ TOP可否設定
        /// </summary>
        /// <param name="topMost"></param>
        public static void TopMostBrowser(bool topMost)
        {
            try
            {
                // With no browser object there is nothing to reorder, and needBrowserTopMost is
                // left unchanged.
                if (mIE == null)
                {
                    return;
                }
                // HWND_NOTOPMOST takes the window out of the topmost band and places it above the
                // other non-topmost windows.
                var insertAfter = WinApi.HWND_NOTOPMOST; //最背面

                if (topMost)
                {
                    insertAfter = WinApi.HWND_TOPMOST;
                    // Setting the flag makes mIE_NavigateComplete2 repeat the topmost call once,
                    // after the next page load completes.
                    needBrowserTopMost = true;      //NavigateComplete2付近にブラウザがTOP表示されるようXP対応で追加
                }
                // Both cases call SetWindowPos with zero coordinates and the same flags; only the
                // insert-after target differs.
                var result = WinApi.SetWindowPos((IntPtr)mIE.HWND, insertAfter, 0, 0, 0, 0, WinApi.NO_SIZE_MOVE_FLAGS);
                if (!result)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, "CommonProc.TopMostBrowser Failed");
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, "CommonProc.TopMostBrowser " + e.ToString());
            }
        }

        /// <summary>
        /// ブラウザ閉じた検出
        /// </summary>
        private static void ie_OnQuit()
        {
            // Clearing the reference makes later TopMostBrowser calls return early instead of
            // touching a closed browser.
            mIE = null;
        }
        #endregion
        #region Win32API関連

        /// <summary>
        /// アプリケーションをタスクバーに表示しない
        /// </summary>
        /// <param name="window"></param>
        public static void SetNoIconWindow(Window window)
        {
            // This method has no try block, so a failure in any Win32 call reaches the caller.
            var hwnd = new WindowInteropHelper(window).Handle;
            var exStyle = WinApi.GetWindowLong(hwnd, WinApi.GWL_EXSTYLE);
            // ORs bit 1 into the extended style and keeps every other extended-style bit as it
            // was.
            WinApi.SetWindowLong(hwnd, WinApi.GWL_EXSTYLE, exStyle | 1);
            // WM_SETICON is sent twice, with wParam 0 and then 1, each time with a zero icon
            // handle.
            WinApi.SendMessage(hwnd, WinApi.WM_SETICON, new IntPtr(0), IntPtr.Zero);
            WinApi.SendMessage(hwnd, WinApi.WM_SETICON, new IntPtr(1), IntPtr.Zero);
            // Zero position, zero size and a zero insert-after handle are passed with the flag
            // value 0x27u.
            WinApi.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, 0x27u);
        }
        #endregion
        #region アプリ内共通処理

        /// <summary>
        /// 文字サイズ取得
        /// </summary>
        /// <param name="reso">解像度</param>
        /// <param name="mode">ウインドウモード</param>
        /// <returns></returns>
        public static string GetFontSizeString(AppConst.DisplayResolutionType reso, AppConst.SVWindowMode mode)
        {
            // 10pt is returned only when the mode is neither TenFeet nor TwoFeet. Every matched
            // case picks a size from the fixed tables below.
            string fontSizeString = "10pt";

            SettingInfo.FontSize fontSize = SettingInfo.FontSize.SMALL;
            // The user's size setting defaults to SMALL until SettingInfo fills it through ref.
            SettingInfo.GetInstance().GetFontSize(ref fontSize);

            switch (reso)
            {
                // Middle and HD share one table. WXGA and any other resolution value fall to the
                // default table.
                case AppConst.DisplayResolutionType.Middle://1920×1080
                case AppConst.DisplayResolutionType.HD:
                    switch (mode)
                    {
                        case AppConst.SVWindowMode.TenFeet:
                            // TenFeet on Middle or HD: MIDIUM gives 13pt, BIG gives 16pt, and any
                            // other setting, SMALL included, gives 8pt.
                            fontSizeString = fontSize == SettingInfo.FontSize.MIDIUM ? "13pt" : (fontSize == SettingInfo.FontSize.BIG ? "16pt" : "8pt");
                            break;
                        case AppConst.SVWindowMode.TwoFeet:
                            // TwoFeet on Middle or HD: MIDIUM gives 10pt, BIG gives 13pt, and
                            // anything else gives 8pt.
                            fontSizeString = fontSize == SettingInfo.FontSize.MIDIUM ? "10pt" : (fontSize == SettingInfo.FontSize.BIG ? "13pt" : "8pt");
                            break;
                    }
                    break;
                default:
                    switch (mode)
                    {
                        case AppConst.SVWindowMode.TenFeet:
                            // On the default table both modes use the same steps: 10pt, 12pt, or
                            // 8pt for any other setting.
                            fontSizeString = fontSize == SettingInfo.FontSize.MIDIUM ? "10pt" : (fontSize == SettingInfo.FontSize.BIG ? "12pt" : "8pt");
                            break;
                        case AppConst.SVWindowMode.TwoFeet:
                            fontSizeString = fontSize == SettingInfo.FontSize.MIDIUM ? "10pt" : (fontSize == SettingInfo.FontSize.BIG ? "12pt" : "8pt");
                            break;
                    }
                    break;
            }
            return fontSizeString;
        }

        /// <summary>
        /// アカウントコンボボックスの表示を更新
        /// </summary>
        /// <param name="cbUser">対象コンボボックス</param>
        /// <param name="loggedInAccount">ログインアカウント</param>
        /// <returns>変更の有無</returns>
        public static bool UpdateAccountCombo(ComboBox cbUser, string loggedInAccount)
        {
            var acctListFromSetting = new List<SettingInfo.AccountData>();
            // Accounts are read from settings on every call, and the combo is rebuilt from
            // scratch, so items added by other code are dropped.
            SettingInfo.GetInstance().GetAccount(ref acctListFromSetting);

            // The previously shown text is captured before the items are cleared, so the return
            // value can report whether the visible selection changed.
            var oldScreenName = string.Empty;
            if (cbUser.SelectedItem != null)
            {   // #2016/11/29追加 ちらつき防止
                oldScreenName = ((ComboBoxItem)cbUser.SelectedItem).Content.ToString();
            }

            cbUser.Items.Clear();
            // Clearing the index as well guarantees that SelectedItem is null until one of the
            // branches below selects something.
            cbUser.SelectedIndex = -1;
            // With no registered accounts, one placeholder item from resources (Init0000) is added
            // and selected. ChangeSelectAccount treats that text as the initial state.
            if (acctListFromSetting == null || acctListFromSetting.Count == 0)
            {
                var item = new ComboBoxItem();
                item.Content = twitterAPforSV.Properties.Resources.Init0000;
                cbUser.Items.Add(item);
                cbUser.SelectedIndex = cbUser.Items.Count - 1;
            }
            else
            {
                ComboBoxItem loggedInItem = null;
                // Both helpers read the same settings list again and return null only when that
                // list is empty or reading it throws; .Value relies on them returning an account.
                var mostOldAccount = CommonProc.GetAccountMostOldRegist().Value;
                var lastLoginAccount = CommonProc.GetAccountDataLastLogin().Value;
                foreach (var acct in acctListFromSetting)
                {
                    var item = new ComboBoxItem();
                    // Items show the name with a single '@' in front, while settings store it as
                    // given; SetComboBoxSelectedValue strips the '@' again before comparing.
                    item.Content = CommonProc.ToDispScreenName(acct.screenName);    //画面表示時、"@"付きで表示に変更
                    // An item counts as the logged-in one only when the given account is in the
                    // list and is also the most recently logged-in account. In that case it is
                    // selected and false is returned at once, without comparing against the old
                    // text.
                    if (loggedInAccount == acct.screenName &&
                        loggedInAccount == lastLoginAccount.screenName)
                    {   // 少なくとも同じユーザならログイン中アイテムを保持(つぶやき画面起動時も含む)
                        loggedInItem = item;
                    }
                    cbUser.Items.Add(item);
                }

                if (loggedInItem != null)
                {   // 他で変更していない場合は、ログイン中アカウントを変更
                    loggedInItem.IsSelected = true;
                    return false;
                }

                // Otherwise, with an account name given, the choice depends on TweetPostWindow's
                // cached login date. If it is later than the stored last login, the
                // earliest-registered account is selected; if not, the last-logged-in account is
                // selected.
                if (!string.IsNullOrEmpty(loggedInAccount))
                {   //対象アカウントのIDチェックは親でチェック済み
                    if (TweetPostWindow.mLoginedUserData.lastLoginDate.CompareTo(lastLoginAccount.lastLoginDate) > 0)
                    {   // ログインの実施チェック(最終ログインの方が遅い場合）
                        // ログインしており
                        // 画面表示しているユーザが 
                        // ログイン中ユーザより最後にログインしていない
                        // つまり再ログイン時
                        CommonProc.SetComboBoxSelectedValue(cbUser, mostOldAccount.screenName);
                    }
                    else
                    {
                        // ユーザの選択変更(ユーザがログイン中よりもが先に画面を表示している状態の時のログイン変更ケース)
                        CommonProc.SetComboBoxSelectedValue(cbUser, lastLoginAccount.screenName);
                    }
                }
                else if (cbUser.SelectedItem == null)
                {
                    // 最終ログインに設定
                    CommonProc.SetComboBoxSelectedValue(cbUser, lastLoginAccount.screenName);
                }
            }
            // Compares the old display text with the new selection's "@name" content. For example,
            // "@alice" before and "@bob" after returns true, and an empty old text always counts
            // as a change.
            return !oldScreenName.Equals(((ComboBoxItem)cbUser.SelectedItem).Content);
        }

        /// <summary>
        /// カレント選択ユーザの形態が以下の場合はtrue
        /// 画面のTwitter初期化状態で今回はtrue、次回はfalse
        /// ユーザ追加で今回はfalse、次回はtrue
        /// TweetPostWindowの初期化時は一発目はfalse、ユーザ追加後のつぶやき画面表示で初めてtrue
        /// </summary>
        /// <param name="cbUser">対象コンボボックス</param>
        /// <returns>画面初期化状態か</returns>
        public static bool ChangeSelectAccount(Window owner, ComboBox cbUser, string beforeAccount)
        {
            string currentSelectedAcct = string.Empty;

            if (cbUser.SelectedItem != null)
            {
                // The '@' is stripped before any comparison, so an item shown as "@alice" is
                // matched as "alice".
                currentSelectedAcct = CommonProc.ToScreenName(((ComboBoxItem)cbUser.SelectedItem).Content.ToString());
            }
            // The two resource placeholders mark an initial, not-yet-logged-in state and return
            // true, the same as a registered account.
            if (currentSelectedAcct.Equals(twitterAPforSV.Properties.Resources.Init0000) ||
                currentSelectedAcct.Equals(twitterAPforSV.Properties.Resources.Init0002))
            {   // 初期化状態
                return true;
            }

            // SettingInfoから選択ユーザ情報取得
            var acctListFromSetting = new List<SettingInfo.AccountData>();
            SettingInfo.GetInstance().GetAccount(ref acctListFromSetting);
            // Any exact, case-sensitive match with a stored screen name returns true. An empty
            // selection or an unknown name returns false.
            foreach (var acct in acctListFromSetting)
            {
                if (currentSelectedAcct.Equals(acct.screenName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 選択指定
        /// </summary>
        /// <param name="cbx"></param>
        /// <param name="value"></param>
        public static void SetComboBoxSelectedValue(ComboBox cbx, string value)
        {
            // The cast expects every item to be a ComboBoxItem, as UpdateAccountCombo builds them.
            foreach (ComboBoxItem cbxItem in cbx.Items)
            {
                // Item content has '@' removed but value is compared as given, so value should be
                // passed without '@'. Only the first match is selected; if nothing matches, the
                // current selection is left as it is.
                if (CommonProc.ToScreenName(cbxItem.Content.ToString()) == value)
                {
                    cbxItem.IsSelected = true;
                    break;
                }
            }
        }
        #endregion
        #region Twitterメニュー専用処理

        /// <summary>
        /// hh:mm:ss形式の文字列をTimeSpanに変換
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public static TimeSpan ConvHMSToTimeSpan(string inStr)
        {
            // Null or empty input throws ArgumentNullException. Fewer than three colon-separated
            // parts throws FormatException.
            if (string.IsNullOrEmpty(inStr))
            {
                throw (new ArgumentNullException("ConvHMSToTimeSpan hh:mm:ssで指定してください"));
            }

            var timeAry = inStr.Split(':');
            if (timeAry.Count() < 3)
            {
                throw (new FormatException("ConvHMSToTimeSpan hh:mm:ssで指定してください"));
            }

            // Parts after the third are ignored and each part goes through Int32.Parse. For
            // example, "1:02:03" gives 1 h 2 min 3 s, "25:00:00" gives one day and one hour, and
            // "1:aa:0" throws FormatException.
            return new TimeSpan(Int32.Parse(timeAry[0]), Int32.Parse(timeAry[1]), Int32.Parse(timeAry[2]));
        }
        #endregion
        #region 暗号化処理
        /// <summary>
        /// 指定した文字列を暗号化する
        /// 暗号化のアルゴリズムはRijndaelManaged
        /// CBCモード、PKCS#7でのパディング
        /// </summary>
        /// <param name="sourceString">暗号化する文字列</param>
        /// <param name="password">暗号化に使用するパスワード</param>
        /// <returns>暗号化された文字列</returns>
        public static string EncryptString(string sourceString, string password)
        {
            //RijndaelManagedオブジェクトを作成
            //作成される時に、強力な乱数を生成してキーとIVを生成してくれる
            RijndaelManaged rijndael = new RijndaelManaged();

            //パスワードから共有キーと初期化ベクタを作成
            byte[] key, iv;
            // The random key and IV that RijndaelManaged generates are replaced with values
            // derived from the password. The same password and text therefore always give the same
            // Base64 output, and DecryptString can reverse it with the password alone.
            GenerateKeyFromPassword(password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);
            rijndael.Key = key;
            // With the default 256-bit key and 128-bit block, the derivation supplies 32 key bytes
            // and 16 IV bytes.
            rijndael.IV = iv;

            //文字列をバイト型配列に変換する
            byte[] strBytes = System.Text.Encoding.UTF8.GetBytes(sourceString);

            //対称暗号化オブジェクトの作成
            ICryptoTransform encryptor = rijndael.CreateEncryptor();
            //バイト型配列を暗号化する
            byte[] encBytes = encryptor.TransformFinalBlock(strBytes, 0, strBytes.Length);
            //後始末
            encryptor.Dispose();

            //バイト型配列を文字列に変換して返す
            return Convert.ToBase64String(encBytes);
        }

        /// <summary>
        /// 指定した文字列を復号化する
        /// 暗号化のアルゴリズムはRijndaelManaged
        /// CBCモード、PKCS#7でのパディング
        /// </summary>
        /// <param name="sourceString">復号化する文字列</param>
        /// <param name="password">復号化に使用するパスワード</param>
        /// <returns>復号化された文字列</returns>
        public static string DecryptString(string sourceString, string password)
        {
            //RijndaelManagedオブジェクトを作成
            //作成される時に、強力な乱数が生成され、キーとして設定される
            RijndaelManaged rijndael = new RijndaelManaged();

            //パスワードから共有キーと初期化ベクタを作成
            byte[] key, iv;
            // The derivation is the same as in EncryptString, so only the same password decrypts.
            // Invalid Base64 throws FormatException, a wrong password usually ends in
            // CryptographicException at TransformFinalBlock, and neither is caught here.
            GenerateKeyFromPassword(password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);
            rijndael.Key = key;
            rijndael.IV = iv;

            //文字列をバイト型配列を戻す
            byte[] strBytes = Convert.FromBase64String(sourceString);

            //対称暗号化オブジェクトの作成
            ICryptoTransform decryptor = rijndael.CreateDecryptor();
            //バイト型配列を復号化する
            //復号化に失敗すると例外CryptographicExceptionが発生
            byte[] decBytes = decryptor.TransformFinalBlock(strBytes, 0, strBytes.Length);
            //後始末
            decryptor.Dispose();

            //バイト型配列を文字列に戻して返す
            return System.Text.Encoding.UTF8.GetString(decBytes);
        }

        /// <summary>
        /// Derives the key and the IV from one Rfc2898DeriveBytes (PBKDF2) stream, using a constant
        /// UTF-8 salt and 1000 iterations. Any change to the salt, the iteration count or the byte
        /// order makes existing ciphertext undecryptable.
        /// </summary>
        private static void GenerateKeyFromPassword(string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
        {
            /////////////////////////////////////////////
            //パスワードからキーとして使用するのに適切な長さのハッシュを作成する
            //パスワードからハッシュを作成する時に使用するSalt
            //Saltは8バイト以上にすることが好ましい
            byte[] salt = System.Text.Encoding.UTF8.GetBytes("saltは必ず8バイト以上");

            var rfc = new Rfc2898DeriveBytes(password, salt);
            //パスワードから共有キーを作成する
            rfc.IterationCount = 1000;
            // The key takes the first keySize/8 bytes of the stream and the IV the bytes after
            // them. For a 256-bit key that means 32 bytes, followed by 16 for a 128-bit block.
            // Swapping the two calls would change both values.
            key = rfc.GetBytes(keySize / 8);
            //パスワードから初期化ベクタを作成する
            iv = rfc.GetBytes(blockSize / 8);
            ////////////////////////////////////////////
        }
        #endregion

        #region 共通処理
        /// <summary>
        /// ユーザ情報取得
        /// </summary>
        /// <param name="screenName"></param>
        /// <returns></returns>
        public static SettingInfo.AccountData? GetAccountDataByScreenName(string screenName)
        {
            SettingInfo setting = SettingInfo.GetInstance();
            List<SettingInfo.AccountData> list = new List<SettingInfo.AccountData>();
            // Each call reads a fresh copy of the account list from the settings singleton.
            setting.GetAccount(ref list);

            for (int i = 0; i < list.Count; i++)
            {
                // Linear search in list order using case-sensitive Equals. The first match wins,
                // so any duplicate after it is never returned.
                if (list[i].screenName.Equals(screenName))
                {
                    return list[i];
                }
            }

            // A miss is logged as a warning, and any failure while logging is swallowed, so an
            // unknown name always yields null.
            try
            {
                // Class and method names come from reflection and are used only to format the log
                // line.
                string fwName = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString();   // フレームワークにクラス名取得方法が無い
                string mtName = System.Reflection.MethodInfo.GetCurrentMethod().Name;       // フレームワークにメソッド名取得方法が無い
                string logTxt = TwCommon.TwAppLogFmt(fwName, mtName, string.Format("ユーザー情報未登録:{0}", screenName));
                AppLog.OutLog(AppLog.LogLevel.Warning, logTxt);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// 最後にログインしたユーザーを取得
        /// </summary>
        /// <returns>ユーザー情報</returns>
        public static SettingInfo.AccountData? GetAccountDataLastLogin()
        {
            string fwName = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString();   // フレームワークにクラス名取得方法が無い
            string mtName = System.Reflection.MethodInfo.GetCurrentMethod().Name;       // フレームワークにメソッド名取得方法が無い
            string logTxt = null;
            try
            {

                SettingInfo setting = SettingInfo.GetInstance();
                List<SettingInfo.AccountData> list = new List<SettingInfo.AccountData>();
                setting.GetAccount(ref list);

                // Picks the account with the latest lastLoginDate. The strict comparison keeps the
                // earlier entry on a tie, so two accounts with equal times yield the one that
                // comes first in the list.
                if (list.Count() > 0)
                {
                    SettingInfo.AccountData lastAcc = default(SettingInfo.AccountData);
                    lastAcc = list[0];
                    foreach (var acc in list)
                    {
                        if (DateTime.Compare(acc.lastLoginDate, lastAcc.lastLoginDate) > 0)
                        {
                            lastAcc = acc;
                        }
                    }
                    logTxt = TwCommon.TwAppLogFmt(fwName, mtName, string.Format("最終ログインユーザー：{0}", lastAcc.screenName));
                    AppLog.OutLog(AppLog.LogLevel.Info, logTxt);

                    // The list is non-empty here, so a value is always returned from this branch.
                    return lastAcc;
                }

                logTxt = TwCommon.TwAppLogFmt(fwName, mtName, string.Format("ユーザー情報未登録"));
                AppLog.OutLog(AppLog.LogLevel.Warning, logTxt);
            }
            catch
            {
            }
            // Null is returned for an empty list and for any exception, which is swallowed without
            // logging.
            return null;

        }

        /// <summary>
        /// 最古に登録したユーザーを取得
        /// </summary>
        /// <returns>ユーザー情報</returns>
        public static SettingInfo.AccountData? GetAccountMostOldRegist()
        {
            string fwName = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString();   // フレームワークにクラス名取得方法が無い
            string mtName = System.Reflection.MethodInfo.GetCurrentMethod().Name;       // フレームワークにメソッド名取得方法が無い
            string logTxt = null;

            try { 
                SettingInfo setting = SettingInfo.GetInstance();
                List<SettingInfo.AccountData> list = new List<SettingInfo.AccountData>();
                setting.GetAccount(ref list);

            if (list.Count() > 0)
            {
                SettingInfo.AccountData oldestAcc = default(SettingInfo.AccountData);
                oldestAcc = list[0];
                foreach (var acc in list)
                {
                    // Picks the account with the earliest registDate. The strict comparison again
                    // keeps the first of equally old entries.
                    if (DateTime.Compare(acc.registDate, oldestAcc.registDate) < 0)
                    {
                        oldestAcc = acc;
                    }
                }
                logTxt = TwCommon.TwAppLogFmt(fwName, mtName, string.Format("最古の登録ユーザー：{0}", oldestAcc.screenName));
                AppLog.OutLog(AppLog.LogLevel.Info, logTxt);

                return oldestAcc;
            }

            logTxt = TwCommon.TwAppLogFmt(fwName, mtName, string.Format("ユーザー情報未登録"));
            AppLog.OutLog(AppLog.LogLevel.Warning, logTxt);
            }
            catch
            {
            }
            // Null on an empty list or on a swallowed exception, the same as
            // GetAccountDataLastLogin.
            return null;

        }
        #endregion

        #region 文字列置換
        /// <summary>
        /// ハイライトの開始位置と長さが合わないのを補正
        /// </summary>
        public class HitPosition
        {
            /// <summary>
            /// 開始位置
            /// </summary>
            public int mPostion;
            /// <summary>
            /// 一致文字列長
            /// </summary>
            public int mLength;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public HitPosition()
            {
            }
        }

        /// <summary>
        /// 検索オプション
        /// </summary>
        public enum SearchOption : uint
        {
            /// <summary>
            /// 大文字/小文字の違い
            /// </summary>
            UPPER_LOWER_DIFF = 0x01,
            /// <summary>
            /// 半角/全角の違い
            /// </summary>
            FULL_HALF_DIFF = 0x02,
            /// <summary>
            /// ひらがな/カタカナの違い
            /// </summary>
            KANA_DIFF = 0x04,
            /// <summary>
            /// 空白区切りのAND検索をしない(キーワード全体で検索)
            /// </summary>
            NoSpaceAnd = 0x08,
            /// <summary>
            /// 指定なし
            /// </summary>
            DEFAULT_SERCH_OPT = 0x00
        };

        /// <summary>
        /// ヒットした文字の箇所をリストで返す
        /// </summary>
        /// <param name="target">文字列</param>
        /// <param name="search">検索キーワード</param>
        /// <param name="option">検索オプション</param>
        /// <returns>一致箇所リスト</returns>
        public static List<HitPosition> SearchKeyword(string target, string search, SearchOption option)
        {
            var hitList = new List<HitPosition>();
            string workTarget = target;
            int lastIndex = 0;

            // 空オブジェクト(見つからなかたと同意)
            if (string.IsNullOrEmpty(target) || string.IsNullOrEmpty(search))
            {
                // An empty target or keyword returns an empty list, meaning not found.
                return hitList;
            }
            string[] searchList;
            // workTarget is normalised per option (case, width, kana) while target is left
            // untouched. Hit positions are indices into the normalised workTarget.
            ChangeSearchKeyword(ref workTarget, search, option, out searchList);

            //必須ワードが１個でも無かったら処理終了
            for (int i = 0; i < searchList.Count(); i++)
            {
                // AND semantics: if any one word is missing from the whole text, no hits at all
                // are returned, even for the words that are present.
                if (workTarget.IndexOf(searchList[i]) == -1)
                {
                    return hitList;
                }
            }

            // Each pass finds the earliest occurrence of any word at or after lastIndex. lastIndex
            // is then set to that hit's start, and the loop's ++ moves one past it, so overlapping
            // matches are reported. For example, "aaa" searched for "aa" gives hits at 0 and 1.
            for (lastIndex = 0; lastIndex < target.Length; lastIndex++)
            {
                try
                {
                    var hit = new HitPosition();
                    // mPostion starts at target.Length as a "nothing found yet" marker that any
                    // real index undercuts, and an mLength of 0 means no hit.
                    hit.mPostion = target.Length;
                    hit.mLength = 0;
                    for (int i = 0; i < searchList.Count(); i++)
                    {
                        var posI = workTarget.IndexOf(searchList[i], lastIndex);
                        if (-1 != posI)
                        {
                            // On a tie in position the longer word wins. With the words "ab" and
                            // "abc" both at 0, the hit gets length 3.
                            if (hit.mPostion > posI || (hit.mPostion == posI && hit.mLength < searchList[i].Length))
                            {
                                hit.mPostion = posI;
                                hit.mLength = searchList[i].Length;
                            }
                        }
                    }
                    // A pass that found no word ends the scan, because no later index can match
                    // either.
                    if (hit.mLength != 0)
                    {
                        hitList.Add(hit);
                        lastIndex = hit.mPostion;
                    }
                    else
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    // An exception inside one pass is logged, and the loop goes on with the next
                    // index.
                    AppLog.OutLog(AppLog.LogLevel.Error, "検索失敗" + e.Message);
                }
            }
            return hitList;
        }

        /// <summary>
        /// ヒットした文字の箇所をリストで返す
        /// </summary>
        /// <param name="target"></param>
        /// <param name="search"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        public static List<HitPosition> SearchOrKeyword(string target, string search, SearchOption option)
        {
            var hitList = new List<HitPosition>();
            string workTarget = target;

            // The same scanning loop as SearchKeyword, but without the empty-input guard and the
            // all-words-present check. Any single word can produce hits (OR semantics).
            try
            {
                string[] searchList;
                ChangeSearchKeyword(ref workTarget, search, option, out searchList);

                // Overlapping matches are reported here in the same way: the next pass starts one
                // character after the previous hit's start.
                for (int lastIndex = 0; lastIndex < target.Length; lastIndex++)
                {
                    var hit = new HitPosition();
                    hit.mPostion = target.Length;
                    hit.mLength = 0;
                    for (int i = 0; i < searchList.Count(); i++)
                    {
                        var posI = workTarget.IndexOf(searchList[i], lastIndex);
                        if (-1 != posI)
                        {
                            if (hit.mPostion > posI || (hit.mPostion == posI && hit.mLength < searchList[i].Length))
                            {
                                hit.mPostion = posI;
                                hit.mLength = searchList[i].Length;
                            }
                        }
                    }
                    // A pass with no hit ends the scan and returns what was collected.
                    if (hit.mLength == 0)
                    {
                        break;
                    }
                    hitList.Add(hit);
                    lastIndex = hit.mPostion;
                }
            }
            catch (Exception e)
            {
                // Unlike SearchKeyword, an exception here stops the whole scan, and the hits
                // collected so far are returned.
                AppLog.OutLog(AppLog.LogLevel.Error, "検索失敗" + e.Message);
            }
            return hitList;
        }

        /// <summary>
        /// 検索ワードをオプションにあわせて整形
        ///  対象内容(targetWord)は検索オプションにあった形で変更する。非依存(new UPPER_LOWER_DIFF)したい場合は　先に大文字に変換
        /// </summary>
        /// <param name="targetWord">検索対象文字列</param>
        /// <param name="searchKeyword">検索キーワード</param>
        /// <param name="option">検索オプション</param>
        /// <param name="searchList">検索キーワードリスト</param>
        protected static void ChangeSearchKeyword(ref string targetWord, string searchKeyword,
                                                SearchOption option,
                                                out string[] searchList)
        {
            // Unless the option bit says case matters, both strings are upper-cased, so "Abc" and
            // "aBC" compare equal.
            if ((option & SearchOption.UPPER_LOWER_DIFF) != SearchOption.UPPER_LOWER_DIFF)
            {   // 指定なしの判定
                targetWord = targetWord.ToUpper();
                searchKeyword = searchKeyword.ToUpper();
            }

            // Unless width matters, both strings are converted to full width, so "A" and "Ａ"
            // compare equal.
            if ((option & SearchOption.FULL_HALF_DIFF) != SearchOption.FULL_HALF_DIFF)
            {   // 指定なしの判定
                targetWord = CommonProc.ToStrConv(targetWord, VbStrConv.Wide);
                searchKeyword = CommonProc.ToStrConv(searchKeyword, VbStrConv.Wide);
            }

            // Unless kana matters, both strings are converted to hiragana after the width step, so
            // カ and か compare equal.
            if ((option & SearchOption.KANA_DIFF) != SearchOption.KANA_DIFF)
            {   // 指定なしの判定
                targetWord = CommonProc.ToStrConv(targetWord, VbStrConv.Hiragana);
                searchKeyword = CommonProc.ToStrConv(searchKeyword, VbStrConv.Hiragana);
            }
            // With NoSpaceAnd the whole keyword is searched as one.
            if ((option & SearchOption.NoSpaceAnd) == SearchOption.NoSpaceAnd)
            {
                // With NoSpaceAnd the keyword is kept whole, spaces included, as a single search
                // word.
                searchList = new string[] { searchKeyword };
                return;
            }
            string[] delimiter = { " ", "　" };
            searchList = searchKeyword.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// カタカナ/ひらがな/全角/半角文字列変換
        ///  「？」「?」の区別がつかないので、全角に空いては
        /// </summary>
        /// <param name="word"></param>
        /// <param name="vbConv"></param>
        /// <returns></returns>
        public static string ToStrConv(string word, VbStrConv vbConv)
        {
            // retWord keeps the input, plus the Wide pre-replacements below. It is both the
            // exception fallback and the source of the original characters put back after
            // conversion.
            string retWord = word;
            string quWen = "？";
            string quH = "?";

            var originalPosList = new List<int>();
            var convertPosList = new List<int>();
            try
            {
                if (vbConv == VbStrConv.Wide)
                {   // バックスラッシュと半角""と半角'が全角へ変換時に消えるので、あらかじめ対応するものを全角へ変換
                    // These three characters are swapped for full-width forms before StrConv, so
                    // they appear in the output instead of being dropped.
                    retWord = retWord.Replace(@"\", "￥");
                    retWord = retWord.Replace("\"", "”");
                    retWord = retWord.Replace("'", "’");
                }
                var buf = Strings.StrConv(retWord, vbConv, 0);
                int pos = 0;

                // Collects, in order, the index of every half-width or full-width question mark in
                // the converted text. Each pass jumps to the nearer of the two marks found from
                // pos onward and stops when neither remains.
                if (buf.IndexOf(quH) >= 0 || buf.IndexOf(quWen) >= 0)
                {   // ？が含まれているか判定
                    for (pos = 0; pos <= buf.Length; pos++)
                    {
                        var p1 = buf.IndexOf(quH, pos);
                        var p2 = buf.IndexOf(quWen, pos);
                        if (p2 < p1 && p2 >= 0)
                        {
                            pos = p2;
                        }
                        else if (p1 >= 0)
                        {
                            pos = p1;
                        }
                        else
                        {
                            if (p2 < 0)
                            {
                                break;
                            }
                            pos = p2;
                        }
                        convertPosList.Add(pos);
                    }
                }

                // The same scan over the unconverted input, giving the positions of the marks that
                // were already there.
                if (word.IndexOf(quH) >= 0 || word.IndexOf(quWen) >= 0)
                {   // ？が含まれているか判定
                    for (pos = 0; pos <= word.Length; pos++)
                    {
                        var p1 = word.IndexOf(quH, pos);
                        var p2 = word.IndexOf(quWen, pos);
                        if (p2 < p1 && p2 >= 0)
                        {
                            pos = p2;
                        }
                        else if (p1 >= 0)
                        {
                            pos = p1;
                        }
                        else
                        {
                            if (p2 < 0)
                            {
                                break;
                            }
                            pos = p2;
                        }
                        originalPosList.Add(pos);
                    }
                }

                // 変換前後の「？或いは?」と同じ文字数なら終了
                if (convertPosList.Count == originalPosList.Count)
                {
                    // Only the counts are compared: equal counts return the converted text even if
                    // the marks sit at different indices.
                    return buf;
                }

                // convert時に「？或いは?」が削除された(２Bが１BのStrConvで発生)ので復元する
                int convPosNum;
                // Positions that also hold a mark in the original word are taken off the list,
                // from the last one back, so only the marks the conversion made are restored.
                for (convPosNum = convertPosList.Count - 1; convPosNum >= 0; convPosNum--)
                {
                    // For example, an input with a mark at index 1 and a character at index 3 that
                    // the conversion turned into a mark gives converted list [1, 3] and original
                    // list [1]. Index 1 is removed here, and index 3 is left to be restored.
                    for (pos = 0; pos < originalPosList.Count; pos++)
                    {
                        if (convertPosList[convPosNum] == originalPosList[pos])
                        {
                            convertPosList.RemoveAt(convPosNum);
                            break;
                        }
                    }
                }

                foreach (var posWen in convertPosList)
                {
                    // Each remaining position gets back the character at the same index in
                    // retWord, so the converted and original strings are expected to line up index
                    // for index.
                    buf = (buf.Substring(0, posWen) +
                                            buf.Substring(posWen, 1).Replace(buf.Substring(posWen, 1), retWord.Substring(posWen, 1)) +
                                            buf.Substring(posWen + 1, buf.Length - (posWen + 1)));
                }
                retWord = buf;
            }
            catch (Exception)
            {
                // On any exception the input is returned unconverted, with the Wide
                // pre-replacements applied if they had already run.
                return retWord;
            }
            finally
            {
                convertPosList.Clear();
                originalPosList.Clear();
            }
            return retWord;
        }
        #endregion

        #region パス関連

        /// <summary>
        /// 実行ファイルパス取得
        /// </summary>
        /// <returns>実行ファイルのパス</returns>
        public static string AppPath()
        {
            // Full path of the entry assembly, meaning the started executable including its file
            // name. AppDir strips the file name.
            Assembly entry = Assembly.GetEntryAssembly();
            // ロードされたアセンブリがある場所
            string asmLoadPath = entry.Location;
            return asmLoadPath;
        }

        /// <summary>
        /// 実行ファイルパス取得
        /// </summary>
        /// <returns>実行ファイルのフォルダ</returns>
        public static string AppDir()
        {
            // Gives the folder that contains the executable, without a trailing separator.
            string path = System.IO.Path.GetDirectoryName(AppPath());
            return path;
        }

        /// <summary>
        /// コモンユーザデータパス取得
        /// ファイルシステム上にある、アプリケーションを実行している全ユーザ共有のデータを保存するのに適したディレクトリのパス
        /// </summary>
        /// <returns>アプリケーション共有のデータフォルダ</returns>
        public static string CmnAppData()
        {
            // Machine-wide data folder shared by all users.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        /// <summary>
        /// 個人ユーザデータパス取得
        /// ユーザのアプリケーション固有データが保存されているディレクトリのパス
        /// </summary>
        /// <returns>ユーザのアプリケーション固有データフォルダ</returns>
        public static string UserAppData()
        {
            // Roaming application data folder of the current user.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        /// <summary>
        /// ローカルユーザデータパス取得
        /// ファイルシステム上にある、ユーザのアプリケーション固有データが保存されているディレクトリのパス
        /// </summary>
        /// <returns>ユーザのアプリケーション固有データフォルダ</returns>
        public static string LocalAppData()
        {
            // Non-roaming application data folder of the current user.
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }
        #endregion
        #region 内部エラー関連

        /// <summary>
        /// 画面表示用エラーコードに変換
        /// </summary>
        /// <param name="errCode">エラーコード)</param>
        /// <param name="errCase">処理区分</param>
        /// <returns>エラーコード</returns>
        public static AppConst.ErrCode ToDisplayErrCode(AppConst.ErrCode errCode, AppConst.ErrCase errCase)
        {
            // Maps generic error codes to operation-specific display codes. Only errCode values
            // are remapped, and errCase picks the operation.
            switch (errCode)
            {
                // API errors map to the base code of each operation. Any errCase not listed, for
                // example timeline fetching, falls to ErrTlGet.
                case AppConst.ErrCode.ErrTwAPI:
                    switch (errCase)
                    {
                        case AppConst.ErrCase.DeleteRecommend:
                            errCode = AppConst.ErrCode.ErrDelReco;
                            break;
                        case AppConst.ErrCase.UpdateTweet:
                        case AppConst.ErrCase.SendTweet:
                            errCode = AppConst.ErrCode.ErrTwUpdate;
                            break;
                        case AppConst.ErrCase.RegistFavorites:
                            errCode = AppConst.ErrCode.ErrFavRegist;
                            break;
                        case AppConst.ErrCase.ReTweet:
                            errCode = AppConst.ErrCode.ErrReTw;
                            break;
                        default:
                            errCode = AppConst.ErrCode.ErrTlGet;
                            break;
                    }
                    break;
                // Authentication errors map to the "2" variants; for example, ErrAuth during
                // ReTweet becomes ErrReTw2.
                case AppConst.ErrCode.ErrAuth:
                    switch (errCase)
                    {
                        case AppConst.ErrCase.DeleteRecommend:
                            errCode = AppConst.ErrCode.ErrDelReco2;
                            break;
                        case AppConst.ErrCase.UpdateTweet:
                        case AppConst.ErrCase.SendTweet:
                            errCode = AppConst.ErrCode.ErrTwUpdate2;
                            break;
                        case AppConst.ErrCase.RegistFavorites:
                            errCode = AppConst.ErrCode.ErrFavRegist2;
                            break;
                        case AppConst.ErrCase.ReTweet:
                            errCode = AppConst.ErrCode.ErrReTw2;
                            break;
                        default:
                            errCode = AppConst.ErrCode.ErrTlGet2;
                            break;
                    }
                    break;
                // Network and web-server errors share the "3" variants.
                case AppConst.ErrCode.ErrNetWk:
                case AppConst.ErrCode.ErrWebSv:
                    switch (errCase)
                    {
                        case AppConst.ErrCase.DeleteRecommend:
                            errCode = AppConst.ErrCode.ErrDelReco3;
                            break;
                        case AppConst.ErrCase.UpdateTweet:
                        case AppConst.ErrCase.SendTweet:
                            errCode = AppConst.ErrCode.ErrTwUpdate3;
                            break;
                        case AppConst.ErrCase.RegistFavorites:
                            errCode = AppConst.ErrCode.ErrFavRegist3;
                            break;
                        case AppConst.ErrCase.ReTweet:
                            errCode = AppConst.ErrCode.ErrReTw3;
                            break;
                        default:
                            errCode = AppConst.ErrCode.ErrTlGet3;
                            break;
                    }
                    break;
                // Any other errCode is returned unchanged, whatever errCase is.
                default:
                    break;
            }

            return errCode;
        }
        #endregion
        #region レジストリ操作

        /// <summary>
        /// レジストリからキー情報を取得
        /// </summary>
        /// <param name="rKey">ハイブ</param>
        /// <param name="name">ハイブからの相対パス</param>
        /// <param name="valueName">取得する情報名</param>
        /// <returns>取得できたオブジェクト</returns>
        public static object GetRegistryValue(RegistryKey rKey, string name, string valueName)
        {
            object result = null;
            try
            {
                // Only the opened subkey is disposed; the hive key passed in stays open and
                // belongs to the caller.
                using (RegistryKey rk = rKey.OpenSubKey(name))
                {
                    // A missing value name makes GetValue return null, which is passed on without
                    // logging. Only a missing subkey is logged.
                    if (rk != null)
                        result = rk.GetValue(valueName);
                    else
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error, String.Format("レジストリから{0}の読込に失敗(キーが存在しない)", valueName));
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions such as a denied access are logged, and null is returned.
                AppLog.OutLog(AppLog.LogLevel.Error, "GetRegistryValue() " + e.Message);
            }
            return result;
        }

        /// <summary>
        /// 引数で指定されたバージョンが含まれているか判定
        ///  SVレジストリの中身で比較する場合、引数はmainVersionは指定しない(省略する)
        /// </summary>
        /// <param name="chkVersion">判定バージョン(例ｔ"3.21")</param>
        /// <param name="mainVersion">比較対象バージョン</param>
        /// <returns>判定条件に合致しているならｔ、していないならｆ</returns>
        public static bool ContainsSVVersion(string chkVersion, string mainVersion = "")
        {
            // Returns true when the main version is at least chkVersion, as a comparison of
            // two-part versions.
            string[] delimiter = { "." };
            string[] chkVersions = chkVersion.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
            // An empty mainVersion means the installed version read from the registry. If that
            // value is missing, the result is an empty string and zero parts.
            string[] mainVersions = string.IsNullOrEmpty(mainVersion) ? GetSVVersion().Split(delimiter, StringSplitOptions.RemoveEmptyEntries) :
                                                                                mainVersion.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

            // Only two-part versions on both sides are compared. Anything else, such as "3.2.1" or
            // a missing registry value, returns false.
            if (chkVersions.Length == mainVersions.Length &&
                mainVersions.Length == 2)
            {
                int chkKey1, mainKey1;
                if (Int32.TryParse(chkVersions[0], out chkKey1) &&
                    Int32.TryParse(mainVersions[0], out mainKey1))
                {
                    // A higher major wins at once. If either major part is not a number, the
                    // majors are skipped and only the minors decide.
                    if (mainKey1 > chkKey1) return true;
                    if (mainKey1 < chkKey1) return false;
                }
                int chkKey2, mainKey2;
                // Minor parts are compared as integers. With chkVersion "3.21", "3.30" gives true,
                // "4.00" gives true, "2.99" gives false, and "3.3" also gives false, because 3 <
                // 21.
                if (Int32.TryParse(chkVersions[1], out chkKey2) &&
                    Int32.TryParse(mainVersions[1], out mainKey2) &&
                    chkKey2 <= mainKey2) return true;
            }
            return false;
        }

        /// <summary>
        /// SVメイン機能バージョン取得
        /// </summary>
        /// <returns>バージョン</returns>
        public static string GetSVVersion()
        {
            string version = string.Empty;
            // Reads MainVersion from the InstInfo key under the WOW6432Node branch of HKLM.
            var mv = CommonProc.GetRegistryValue(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\CALTETIX\SmartVision\InstInfo", "MainVersion");

            if (mv != null)
            {
                // The cast expects a string value. A value of another type would throw, and there
                // is no catch in this method.
                version = (string)mv;
            }
            return version;
        }

        /// <summary>
        /// HWタイプ取得
        /// </summary>
        /// <returns>HWタイプ</returns>
        public static string GetHWType()
        {
            string hwType = string.Empty;
            // Same InstInfo key as GetSVVersion. An empty string means the value or the key is
            // missing.
            var mv = CommonProc.GetRegistryValue(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\CALTETIX\SmartVision\InstInfo", "HWType");

            if (mv != null)
            {
                hwType = (string)mv;
            }
            return hwType;
        }

        /// <summary>
        /// 超ロング対応のSVか判定
        /// </summary>
        /// <param name="hwType">HWタイプ</param>
        /// <returns>判定結果</returns>
        public static bool IsSupportedSuperLongRec(string hwType)
        {
            bool result = false;
            // Exact, case-sensitive match against this fixed list of four hardware type strings.
            // The empty string that GetHWType returns when the value is missing gives false.
            List<string> supportHW = new List<string> { "ViXSXC5106_Enc", "ViXSXC4210_Enc", "ViXSXC4206_Enc", "ViXSXC5191_Enc" };
            foreach (var item in supportHW)
            {
                if (hwType.Equals(item))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        #endregion
        #region Twitter API向け処理

        /// <summary>
        /// 画面表示用＠付き名称取得
        /// </summary>
        /// <param name="screen_name">文字列</param>
        /// <returns></returns>
        public static string ToDispScreenName(string screen_name)
        {
            // Every '@' is removed first, so "alice" and "@alice" both become "@alice", and
            // repeated calls don't stack prefixes.
            return string.Format("@{0}", ToScreenName(screen_name));
        }

        /// <summary>
        /// ＠なし名称取得
        /// </summary>
        /// <param name="screen_name">文字列</param>
        /// <returns></returns>
        public static string ToScreenName(string screen_name)
        {
            // Removes every '@', not only a leading one; for example, "a@b" becomes "ab".
            return screen_name.Replace("@", "");
        }

        /// <summary>
        /// Twitter API向けのURLエンコード
        /// </summary>
        /// <param name="str">エンコードする文字列</param>
        /// <returns>エンコードした文字列</returns>
        public static string ToUrlEncode(string str)
        {
            // HttpUtility.UrlEncode writes spaces as '+'. Only that character is rewritten, so "a
            // b" becomes "a%20b". A literal '+' in the input is already encoded as %2b and is left
            // alone.
            string encode = System.Web.HttpUtility.UrlEncode(str);
            // 半角スペースは+ではなく%20とする
            return encode.Replace("+", "%20");
        }

        /// <summary>
        /// 相対時間取得
        /// </summary>
        /// <param name="time">時間情報</param>
        /// <returns>相対時間</returns>
        public static string GetRelativeTime(DateTime time)
        {
            string retStr = String.Empty;
            var now = DateTime.Now;
            // time is subtracted from the local DateTime.Now as it is, with no conversion by
            // DateTime.Kind.
            TimeSpan diff = now.Subtract(time);
            if (diff.TotalHours < 24)
            {
                // Worked example: 45 s ago gives "45秒", 90 s ago gives TotalMinutes 1.5 and so
                // "1分", and 23 h 59 min gives "23時間".
                if (diff.TotalSeconds < 60)
                {
                    retStr = string.Format("{0}秒", diff.Seconds);
                }
                else if (diff.TotalMinutes < 60)
                {
                    retStr = string.Format("{0}分", diff.Minutes);
                }
                else
                {
                    retStr = string.Format("{0}時間", diff.Hours);
                }
            }
            else
            {
                // From 24 hours on, only month and day are shown, with no year.
                retStr = time.ToString("MM月dd日");
            }
            return retStr;
        }

        /// <summary>
        /// 絶対時間取得
        /// </summary>
        /// <param name="time">時間情報</param>
        /// <returns>絶対時間</returns>
        public static string GetAbsoluteTime(DateTime time)
        {
            // Fixed Japanese date format with a 24-hour clock, independent of the current
            // culture's patterns.
            return time.ToString("yyyy年MM月dd日 HH:mm");
        }

        /// <summary>
        /// Twitter用タグ整形
        /// </summary>
        /// <param name="isChannel">チャンネル名を含めてチェック</param>
        /// <param name="tags">入力文字列</param>
        /// <returns>整形済み文字列</returns>
        public static string ToValidTags(Boolean isChannel, String tags)
        {
            List<string> dummyArray;
            // Convenience overload that discards the list of tags.
            return ToValidTags(isChannel, tags, out dummyArray);
        }

        /// <summary>
        /// Twitter用タグ整形
        /// </summary>
        /// <param name="isChannel">チャンネル名を含めてチェック</param>
        /// <param name="tags">入力文字列</param>
        /// <param name="tagList">整形済み文字リスト</param>
        /// <returns>整形済み文字列</returns>
        public static string ToValidTags(Boolean isChannel, String tags, out List<String> tagList)
        {
            var retstr = string.Empty;
            tagList = new List<string>();

            // A full-width '#' is normalised and a space is put before every '#', so "foo#bar
            // #baz" splits into "foo", "#bar" and "#baz".
            tags = tags.Replace("＃", "#");
            tags = tags.Replace("#", " #");
            string[] checkList = tags.Split(TAG_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

            string validTag;
            foreach (var check in checkList)
            {
                // Each piece is kept only when a non-empty tag comes back. With isChannel false
                // the example above gives "foo #bar #baz"; with isChannel true, "foo" is rejected
                // and the result is "#bar #baz".
                CommonProc.CheckTagAndTrimInvalidString(isChannel, check, out validTag);
                if (!string.IsNullOrEmpty(validTag))
                {
                    retstr += (validTag + " ");
                    tagList.Add(validTag);
                }
            }

            // Tags are joined with single spaces, and the trailing space is trimmed.
            return retstr.Trim();
        }

        /// <summary>
        /// タグのチェック(チャンネル名は除く)と不正文字列を除去・抽出
        ///  ユーザ指定で各々フラグがあるためタグチェックとチャンネルチェックを分ける
        /// </summary>
        /// <param name="isChannel">チャンネル名を含めてチェック</param>
        /// <param name="tag">入力文字列</param>
        /// <param name="validTag">整形済み文字列</param>
        /// <returns>成功=0、波線(2F)削除=1、以下のエラー対応=-1…補正不能、-2…例外</returns>
        public static int CheckTagAndTrimInvalidString(Boolean isChannel, string tag, out string validTag)
        {
            // Return values: 0 when unchanged, 1 or 2 when a channel cut and/or a trailing cut
            // changed the tag, -1 when nothing usable is left, and -2 on an exception. validTag is
            // empty in both negative cases.
            int retVal = 0;
            validTag = tag;
            try
            {
                tag = tag.Trim();
                // An empty input or a lone '#' of either width cannot be made into a tag and
                // returns -1.
                if (string.IsNullOrEmpty(tag) || tag.Equals("#") || tag.Equals("＃"))
                {
                    validTag = string.Empty;
                    return -1;  //補正不能
                }
                validTag = tag;

                //尚、整形ずみタグに#を含まれないことが判明しているので半角#付けは不要なはずだが
                //      余計なチェック処理走らせたくないのでそのままにしておく
                validTag = validTag.Replace("＃", "#");
                // Full-width spaces become half-width, so the splits below only need to handle one
                // space form.
                validTag = validTag.Replace("　", " ");

                if (isChannel)
                {
                    // チャンネル名も検索する場合
                    int sharp = validTag.IndexOf("#");
                    // Needs a '#' that is not the last character. "abc#news" gives '#' at index 3,
                    // validTag "#news" and retVal 1 because leading text was dropped. A tag with
                    // no '#', or one ending in '#', returns -1.
                    if (sharp >= 0 && sharp < validTag.Length - 1)
                    {   // （試しに入力したという前提で）1文字以上あり、2文字目以降にいず、チャンネル名が指定された場合次へ
                        // チャンネル名指定 [#NHK総合1・東京] を切り出し
                        validTag = validTag.Substring(sharp, validTag.Length - sharp);
                        if (sharp != 0)
                        {
                            retVal++;
                        }
                    }
                    else
                    {   // 対象外
                        validTag = string.Empty;
                        return -1;  //補正不能
                    }
                }

                // Without a second '#' after the first character and without a space, there is
                // nothing left to cut. "#news" returns 0 here.
                if (validTag.IndexOf("#", 1) == -1 &&
                    validTag.IndexOf(" ") == -1)
                {   // チェック対象外
                    return retVal;
                }

                // テキスト切り出し
                var sel_channel = validTag;
                Boolean sharpOn = false;
                var delimiter = CHECKTAG_DELIMITERS;
                // Keeps only the first space-separated word, removes a leading '#', and cuts at
                // the next space or '#' of either width. "#a#b" becomes "a" and then "#a".
                var sel_new_channelList = sel_channel.Split(TAG_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                if (sel_new_channelList.Length > 0)
                {
                    sel_channel = sel_new_channelList[0];
                    if (sel_channel.StartsWith("#"))
                    {
                        sel_channel = sel_channel.Substring(1);
                        sharpOn = true;
                    }
                    var sel_new_channel_lit = sel_channel.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                    if (sel_new_channel_lit.Length > 0)
                    {
                        sel_channel = sel_new_channel_lit[0];
                    }
                    else
                    {
                        sel_channel = string.Empty;
                    }
                }
                else
                {
                    sel_channel = string.Empty;
                }

                // For example, "##" loses its first '#' and then splits into no words, so it
                // returns -1.
                if (string.IsNullOrEmpty(sel_channel))
                {   //「#」を入力が不正だったため、入力文字列を除外
                    validTag = string.Empty;
                    return -1;  //補正不能
                }
                if (sharpOn)
                {   // 再度「#」付き文字列を再設定する必要がある場合設定
                    sel_channel = '#' + sel_channel;
                }

                // Equality means the cut removed nothing, and the count so far is returned.
                if (sel_channel.Equals(validTag, StringComparison.CurrentCultureIgnoreCase))
                {
                    return retVal;     //変更なし
                }

                // 指定がある場合切り出した物を指定する
                validTag = sel_channel;
                // The cut adds one change to any channel-cut count, so the result can reach 2.
                return ++retVal;         //変更あり
            }
            catch (Exception)
            {
                // Any exception, such as a null tag failing at Trim, gives an empty tag and -2.
                validTag = string.Empty;
                retVal = -2;    // 想定外のエラー
            }
            return retVal;
        }
        #endregion
        #region クライマックスツイート数ランキング設定メニュー

        /// <summary>
        ///  クライマックスツイートのランキング結果からチャンネル一覧を作成
        /// </summary>
        /// <param name="chList">ランキング順一覧</param>
        /// <param name="bestNo">ランキング上部取得数</param>
        /// <returns>ランキング一覧</returns>
        public static List<SettingInfo.RankChannelInfo> GetRankingChannelList(List<AppData.ChannelDataForClimax> chList, uint bestNo)
        {
            var rankList = new List<SettingInfo.RankChannelInfo>();
            try
            {
                // A null list gives an empty ranking.
                if (chList == null)
                {
                    return rankList;
                }

                // UInt32.MaxValue as bestNo is logged as "all" and in effect means no limit.
                AppLog.OutLog(AppLog.LogLevel.Info, String.Format("■盛り上がり順取得[対象Ch数:{0},取得順位(上位){1}]",
                                                                                            chList==null?"":chList.Count.ToString(),
                                                                                            bestNo==UInt32.MaxValue?"全件":bestNo.ToString()));

                // 降順で並び替えで並替え
                rankList = new List<SettingInfo.RankChannelInfo>();
                // Sorts the caller's list in place by tweetCount, highest first, so the caller
                // sees the new order afterwards.
                chList.Sort(delegate (AppData.ChannelDataForClimax ch1, AppData.ChannelDataForClimax ch2)
                {
                    return (int)(ch2.tweetCount - ch1.tweetCount);
                });

                // nRank is the dense rank of the current count group. nTweetCntPrev at 0 means no
                // group has started. samelist holds the channels tied at the current count.
                uint nRank = 0;
                uint nTweetCntPrev = 0;
                var samelist = new List<AppData.ChannelDataForClimax>();

                foreach (var item in chList)
                {                       
                    // The list is sorted, so the first zero count ends the scan, and channels
                    // without tweets are never ranked.
                    if (item.tweetCount == 0)
                    {
                        break;
                    }
                    if (nTweetCntPrev == 0)
                    {
                        nTweetCntPrev = item.tweetCount;
                        nRank = 1;
                    }
                    else
                    {
                        // A lower count closes the tie group: it is flushed with the current rank
                        // and the rank goes up by one. With bestNo 1 and counts 50, 50, 30, both
                        // 50s are added as rank 1 and the scan stops, so ties at the cut-off are
                        // all kept.
                        if (nTweetCntPrev > item.tweetCount)
                        {
                            AddSameRankingChannelList(nRank, rankList, samelist);
                            nRank++;
                            nTweetCntPrev = item.tweetCount;
                            // 目標順位になったら終了
                            //  ただし、同則は含めるため終了前に処理
                            if (rankList.Count >= bestNo)
                            {
                                break;
                            }
                        }
                        // The scan also stops once the rank number has passed bestNo.
                        if (nRank > bestNo)
                        {
                            break;
                        }
                    }
                    // The item joins the current tie group and is added to rankList only when the
                    // group is flushed.
                    samelist.Add(item);     //頭から入っているので、贔屓の番号添えで出力される

                    var dbgHashtag = string.Format("{0} {1}", item.hashTag, item.hashTag2);
                    AppLog.OutLog(AppLog.LogLevel.Info, string.Format("     {0}位 [放送局;{1}, ハッシュタグ:{2}, ツイート数:{3}]",
                                                                                                    nRank,
                                                                                                    item.broadcastingStation,
                                                                                                    dbgHashtag.Trim(),
                                                                                                    item.tweetCount));
                }
                // The last open group is flushed here, whether the loop ended by running out of
                // items or by reaching a zero count.
                if (samelist.Count() > 0)
                {   // 目標数に達していないチャンネルがのこっている場合、つめてい、超えて優先順位を決定する
                    AddSameRankingChannelList(nRank, rankList, samelist);
                }
            }
            catch (Exception e)
            {
                // Errors are logged, and whatever entries rankList already holds are returned.
                AppLog.OutLog(AppLog.LogLevel.Error, "GetRankingChannelList " + e.ToString());
            }
            return rankList;
        }
        /// <summary>
        /// 必要な順位分、もしくはランク以下のチャンネル数になるまでのチャンネルをランク順に整列
        /// </summary>       
        /// <param name="nRank">ランク</param>
        /// <param name="rankList">ランキング一覧</param>
        /// <param name="addList">ランキングチャンネル取得一覧</param>
        private static void AddSameRankingChannelList(uint nRank, List<SettingInfo.RankChannelInfo> rankList, List<AppData.ChannelDataForClimax> addList)
        {
            //EPG番号が若い順に（＝すでに指定したチャンネルが）並ぶように並び替え
            addList.Sort(delegate (AppData.ChannelDataForClimax ch1, AppData.ChannelDataForClimax ch2)
            {
                // Within one tie group, channels are ordered by ascending channelNo before being
                // appended with the shared rank.
                return (int)(ch1.channelNo - ch2.channelNo);
            });
            foreach (var ach in addList)
            {
                // Each entry copies rank, count and channel identifiers into a new RankChannelInfo
                // value.
                SettingInfo.RankChannelInfo rch = default(SettingInfo.RankChannelInfo);
                rch.ranking = nRank;
                rch.tweetCnt = ach.tweetCount;
                rch.networkID = ach.networkID;
                rch.serviceID = ach.serviceID;
                rch.channelNo = ach.channelNo;
                rankList.Add(rch);
            }
            // The group buffer is cleared, so the caller's samelist starts empty for the next
            // count.
            addList.Clear();
        }
        #endregion

        #region UHD動作判定

        /// <summary>
        /// UHD対応機か判定
        /// </summary>
        /// <returns>対応ならｔ</returns>
        public static bool IsSupportedUHD()
        {
            // Reads UHDSupport from the same InstInfo key that the version and hardware lookups
            // use.
            var mv = CommonProc.GetRegistryValue(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\CALTETIX\SmartVision\InstInfo", "UHDSupport");

            if (mv != null)
            {
                // Unboxes to int, which matches a DWORD value. Only 1 returns true; any other
                // number, a missing value or a missing key returns false.
                var v = mv != null ? (int)mv : 0;
                if (v == 1) return true;
            }
            return false;
        }
        #endregion
    }
}
