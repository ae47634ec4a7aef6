/*
 * Converts values between the app's managed types and the fixed-size structures, numeric codes and
 * Shift-JIS byte buffers exchanged with an external DLL. Strings go out through SetByte into
 * caller-owned byte arrays and come back through ToString, which reads up to the first zero byte.
 * ToFilePath and ToSvdFilePath strip and re-add the .svd extension on paths read that way. Quality
 * names, play status codes and guide source types are mapped by fixed tables. DateTime is
 * converted to and from the SYSTEMTIME layout, with DateTime.MinValue and an all-zero SYSTEMTIME
 * standing in for each other. All members are static and keep no state.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace twitterAPforSV.Control
{
    /// <summary>
    /// Marshalツール
    /// </summary>
    public class MarshalTool
    {
        #region 構造体
        /// <summary>
        /// SYSTEMTIME
        /// @see https://msdn.microsoft.com/ja-jp/library/cc436433.aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SYSTEMTIME
        {
            /// <summary>
            /// Sequential layout with Pack = 1 keeps these eight 16-bit fields at 16 bytes in
            /// exactly this order, which is the layout the native side reads; adding, removing or
            /// reordering fields shifts every later value.
            /// </summary>
            public UInt16 wYear;
            public UInt16 wMonth;
            /// <summary>
            /// Neither ToConvertSystemTime nor ToConvertDateTime touches wDayOfWeek: it stays 0 on
            /// output and is ignored on input.
            /// </summary>
            public UInt16 wDayOfWeek;
            public UInt16 wDay;
            public UInt16 wHour;
            public UInt16 wMinute;
            public UInt16 wSecond;
            public UInt16 wMilliseconds;
        };
        /// <summary>
        /// ULARGE_INTEGER
        /// @see https://msdn.microsoft.com/ja-jp/library/cc230310.aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ULARGE_INTEGER
        {
            /// <summary>
            /// The single 64-bit field makes the struct 8 bytes with no padding.
            /// </summary>
            public UInt64 QuadPart;
        }
        #endregion

        #region 定義
        /// <summary>
        /// なし
        /// </summary>
        public const uint SV_STATUS_NONE = 0x00;
        /// <summary>
        /// ライブ
        /// </summary>
        public const uint SV_STATUS_LIVE = 0x01;
        /// <summary>
        /// タイムシフト
        /// </summary>
        public const uint SV_STATUS_TIMESHIFT = 0x02;
        /// <summary>
        /// 再生中
        /// </summary>
        public const uint SV_STATUS_PLAY = 0x03;
        #endregion

        #region Public
        /// <summary>
        /// 文字列を外部DLL用へ変換
        /// </summary>
        /// <param name="quality">文字列</param>
        /// <returns>変換データ</returns>
        public static uint ToSVQuality(String quality)
        {
            // Starts at zero, which is also the result for null, empty or any name not matched
            // exactly below; string == is ordinal and case-sensitive, so a name with a trailing
            // space also gives 0.
            UInt32 mtQuality = (UInt32)0;
            // 空の場合は変換しない
            if (String.IsNullOrEmpty(quality))
            {
                return mtQuality;
            }
            // ファイン
            if (quality == "ファイン")
            {
                mtQuality = 0x02000000;
            }
            // ファインロング
            else if (quality == "ファインロング")
            {
                mtQuality = 0x04000000;
            }
            // ロング
            else if (quality == "ロング")
            {
                mtQuality = 0x06000000;
            }
            // セミファインロング
            else if (quality == "セミファインロング")
            {
                mtQuality = 0x08000000;
            }
            // スーパーロング
            else if (quality == "スーパーロング")
            {
                mtQuality = 0x0A000000;
            }

            return mtQuality;
        }

        /// <summary>
        /// 再生モードの値を任せるためEnumに変換する
        /// </summary>
        /// <param name="status">uint型</param>
        /// <returns>SVStatus型</returns>
        public static AppConst.SVStatus ToSVStatus(UInt32 status)
        {
            UInt32 _status = status;
            // Values arrive from the native side as plain numbers. The four defined codes map one
            // to one, and any other value, for example 7, falls to the default and is reported as
            // Live rather than raising an error.
            switch (_status)
            {
                case SV_STATUS_LIVE:        // ライブ/インスタントレックモード=1
                    return AppConst.SVStatus.Live;

                case SV_STATUS_TIMESHIFT:   // タイムシフト再生モード=2
                    return AppConst.SVStatus.TimeShift;

                case SV_STATUS_PLAY:        // 通常再生モード=3
                    return AppConst.SVStatus.Playing;

                case SV_STATUS_NONE:        // 再生待機モード=0
                    return AppConst.SVStatus.Wait;
                default:
                    return AppConst.SVStatus.Live;
            }
        }

        /// <summary>
        /// 録画中ファイルのファイルパス変換
        /// </summary>
        /// <param name="svdFilePath">再生モードでファイルパス</param>
        /// <returns>録画中ファイルパス（変換不可＝String.Empty）</returns>
        public static String ToFilePath(byte[] svdFilePath)
        {
            // ToString stops at the first zero byte, so a buffer whose first byte is zero gives an
            // empty string, the path step is skipped and String.Empty is returned.
            String filePath = ToString(svdFilePath);
            if (!String.IsNullOrEmpty(filePath))
            {
                // f:\data\EPG\6060\6060pri.svd → f:\data\EPG\6060\6060pri
                filePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filePath), System.IO.Path.GetFileNameWithoutExtension(filePath));
            }
            // Only the last extension is dropped and the directory is kept, so a name like
            // x.tmp.svd becomes x.tmp in the same folder.
            return filePath;
        }

        /// <summary>
        /// SVD再生用のファイルパスに変換
        /// </summary>
        /// <param name="filePath">SVを通したファイルパス（拡張子無し）</param>
        /// <returns>SVD再生用ファイルパス（.svd付き）</returns>
        public static String ToSvdFilePath(String filePath)
        {
            // f:\data\EPG\6060\6060pri → f:\data\EPG\6060\6060pri.svd
            String svdFilePath = filePath + ".svd";
            // Appends the extension unconditionally, so a path already ending in .svd gives
            // .svd.svd and a null path gives just ".svd"; it reverses ToFilePath only for paths
            // produced by it.
            return svdFilePath;
        }

        /// <summary>
        /// 文字列を変換
        /// </summary>
        /// <param name="byteData">Shift-JIS文字列</param>
        /// <returns>変換データ</returns>
        public static string ToString(byte[] byteData)
        {
            String strData = "";
            // lastID ends as the count of bytes before the first zero, or the whole length if
            // there is none; e.g. {0x41, 0x42, 0x00, 0x43} gives lastID 2 and the result "AB". A
            // null array throws at byteData.Length.
            int lastID = 0;
            for (int i = 0; i < byteData.Length; i++)
            {
                if (byteData[i] == 0)
                {
                    break;
                }
                lastID = i + 1;
            }
            // An empty array or one starting with zero returns "" here without touching the
            // encoders.
            if (lastID == 0)
            {
                return strData;
            }
            // Only bytes before the terminator are copied, so trailing zeros or leftover bytes in
            // a fixed-size native buffer never reach the decoder.
            byte[] sjisByte = new byte[lastID]; //Shift-JIS用
            for (int j = 0; j < lastID; j++)
            {
                sjisByte[j] = byteData[j];
            }

            //unicode文字列への変換
            Encoding unicode = Encoding.Unicode;
            Encoding sjis = Encoding.GetEncoding("Shift_JIS");
            // Shift-JIS is first re-encoded to UTF-16 bytes and then decoded to chars; the char
            // array is sized from GetCharCount so GetChars fills it exactly.
            byte[] unicodeByte = Encoding.Convert(sjis, unicode, sjisByte);
            char[] unicodeChar = new char[unicode.GetCharCount(unicodeByte, 0, unicodeByte.Length)];
            unicode.GetChars(unicodeByte, 0, unicodeByte.Length, unicodeChar, 0);

            strData = new string(unicodeChar);
            return strData;
        }

        /// <summary>
        /// 外部DLLへ変換
        /// </summary>
        /// <param name="sourceData">Unicode文字列</param>
        /// <param name="destData">Shift-JIS文字列</param>
        public static void SetByte(String sourceData, ref byte[] destData)
        {
            //Unicode → Shift-JIS
            Encoding unicode = Encoding.Unicode;
            // The encoding is looked up by name on each call, and GetEncoding throws if Shift_JIS
            // is not available in the running framework.
            Encoding sjis = Encoding.GetEncoding("Shift_JIS");
            byte[] unicodeByte = Encoding.Unicode.GetBytes(sourceData);
            byte[] sjisByte = Encoding.Convert(unicode, sjis, unicodeByte);

            // Copies at most destData.Length bytes; on overflow it logs a warning and stops,
            // leaving a truncated prefix. No zero terminator is written and bytes past the copied
            // length keep their old values, so ToString finds the intended end only if the
            // caller's buffer is zero there.
            for (int j = 0; j < sjisByte.Length; j++)
            {
                if (j >= destData.Length)
                {
                    Common.AppLog.OutLog(Common.AppLog.LogLevel.Warning, "MarshalTool.SetByte sjisByte.Length=" + sjisByte.Length + " destData.Length=" + destData.Length);
                    break;
                }
                destData[j] = sjisByte[j];
            }
        }

        /// <summary>
        /// 番組表ソースID取得
        /// </summary>
        /// <param name="type">アプリ独自ソース</param>
        /// <returns>番組表ソースIDに変換</returns>
        public static uint ToSourceID(AppConst.SourceType type)
        {

            // Maps each application source type to the guide source ID passed to the native side;
            // CS1 and CS2 share 0x0b, and every other type gets 0x0e.
            switch (type)
            {
                case AppConst.SourceType.GroundWaveDigital:
                    return 0x0d;
                case AppConst.SourceType.BS:
                    return 0x0a;
                case AppConst.SourceType.CS1:
                case AppConst.SourceType.CS2:
                    return 0x0b;
                default:
                    return 0x0e;
            }
        }

        /// <summary>
        /// 番組表ソースID取得
        /// </summary>
        /// <param name="id">ソースID</param>
        /// <returns>番組表ソース名称</returns>
        public static string ToSourceName(uint id)
        {
            string name = "";
            // Reverse lookup for display: 0x0b and 0x0c both give "CS", and any other id, 0x0e
            // included, leaves the name empty.
            switch (id)
            {
                case 0x0d:
                    name = "地上デジタル";
                    break;
                case 0x0a:
                    name = "BS";
                    break;
                case 0x0b:
                case 0x0c:
                    name = "CS";
                    break;
                default:
                    break;
            }
            return name;
        }
        #endregion

        #region CommonProc.GetConvertDateTime()から移管
        /// <summary>
        ///「System.DateTime」をアンマネージコードの日付時刻構造体「SYSTEMTIME」に変換する。
        /// </summary>
        /// <param name="dt">変換対象の「System.DateTime」</param>
        /// <returns>変換された日付時刻構造体「SystemTime」</returns>
        public static SYSTEMTIME ToConvertSystemTime(DateTime dt)
        {
            // new SYSTEMTIME() has every field zero, which ToConvertDateTime turns back into
            // default(DateTime), so MinValue survives a round trip.
            SYSTEMTIME time = new SYSTEMTIME();

            // 1601年1月1日0:00より前のため
            if (DateTime.MinValue == dt)
            {
                return time;
            }

            // Every DateTime component fits in UInt16, with the year at most 9999, so these casts
            // never truncate.
            time.wYear = (UInt16)dt.Year;
            time.wMonth = (UInt16)dt.Month;
            time.wDay = (UInt16)dt.Day;
            time.wHour = (UInt16)dt.Hour;
            time.wMinute = (UInt16)dt.Minute;
            time.wSecond = (UInt16)dt.Second;
            time.wMilliseconds = (UInt16)dt.Millisecond;

            return time;
        }

        /// <summary>
        /// アンマネージコードの日付時刻構造体「SYSTEMTIME」を「System.DateTime」に変換して返す
        /// </summary>
        /// <param name="sTime">SYSTEMTIME構造体</param>
        /// <returns>変換後のDateTime</returns>
        public static DateTime ToConvertDateTime(SYSTEMTIME sTime)
        {
            // 0xFFで初期化される場合がある。
            // 無応答時は参照することはないがZERO初期化する
            if (sTime.wYear == 0
                && sTime.wMonth == 0
                && sTime.wDay == 0
                && sTime.wHour == 0
                && sTime.wMinute == 0
                && sTime.wSecond == 0
                && sTime.wMilliseconds == 0)
            {
                // new DateTime() equals DateTime.MinValue, the same value ToConvertSystemTime maps
                // to an all-zero structure.
                return new DateTime();
            }

            // Any other combination goes straight to the DateTime constructor, which throws
            // ArgumentOutOfRangeException for values it rejects, such as month 0 or a field left
            // at 0xFFFF.
            DateTime dt = new DateTime((Int32)sTime.wYear, (Int32)sTime.wMonth, (Int32)sTime.wDay, (Int32)sTime.wHour, (Int32)sTime.wMinute, (Int32)sTime.wSecond, (Int32)sTime.wMilliseconds);
            return dt;
        }
        #endregion
    }
}
