/*
 * Gathers the shared pieces of a tweet-collecting service: names for cross-process mutexes and
 * saved XML files, static tuning values, and helpers for text, time, mutex and log formatting.
 * ReloadConfig copies the tuning values from SettingInfo; until it runs, the static fields hold
 * their built-in defaults. HashTagCheckUtil caches hashtag and NG filter settings under a
 * reader-writer lock, and the static hashTagCheckUtil instance is shared by callers; its Refresh
 * must fill the cache before any check can match. IsValidReserveMessage decides whether a tweet is
 * a recording request and passes it to ReserveFormatCheck. Its Check normalizes the text and pulls
 * title, date, time, quality, channel and priority into a ReserveMessageParseData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using twitterAPforSV.Common;
using twitterAPforSV.Model;
using System.Globalization;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Threading;
using System.Security.Principal;
using System.Web;

namespace twitterAPforSV.Model
{
    public class TwCommon
    {
        /// <summary>
        /// Prefixed onto mutex names by the Global helpers below, so each name lives in the Windows
        /// global kernel namespace and is visible to processes in every session, not only the
        /// caller's.
        /// </summary>
        public const String GLOBAL_PREFIX = @"Global\";
        public const String MTXNAME_RESERV_TOKEN = "TwitterAP_Reservation_Token";
        public const String MTXNAME_RESERV_BUSY = "TwitterAP_Reservation_Busy";
        public const String MTXNAME_RESERV_DATA = "TwitterAP_Reservation_Data";
        public const String MTXNAME_AC_LV = "TwAP_ACC_LV_{0}";      //0：検索データID
        public const String MTXNAME_AC_TS = "TwAP_ACC_TS_{0}";      //0：検索データID
        public const String MTXNAME_USE_LV = "TwAP_USE_LV_{0}";      //0：検索データID
        public const String MTXNAME_USE_TS = "TwAP_USE_TS_{0}";      //0：検索データID
        public const String MTXNAME_USE_TA = "TwAP_USE_AD_{0}";      //0：検索データID

        // 情報ファイル名
        public const String INFO_FILE_NAME = "TWI00000_00000000000000_0000000000000000.xml";        // ファイル名
        /// <summary>
        /// Matches INFO_FILE_NAME: TWI, five characters, underscore, fourteen characters,
        /// underscore, then any tail ending in .xml.
        /// </summary>
        public const String INF_FILE_WILDCARD = "TWI?????_??????????????_*.xml";        // ファイル名

        // 記憶ファイル名(録画予定チャンネルのツイート保存)
        public const String REC_FILE_TMPNAME = "TWR00000_99991231235959_FFFFFFFFFFFFFFFF.xml";        // 記憶ファイル名
        /// <summary>
        /// Fills the 14-character slot with year through second and the tail with a 16-digit
        /// upper-case hex value, so every name it produces fits REC_FILE_WILDCARD, as does
        /// REC_FILE_TMPNAME; for example a value of 255 becomes 00000000000000FF.
        /// </summary>
        public const String REC_FILE_FORMAT = "TWR00000_{0:yyyyMMddHHmmss}_{1:X16}.xml";        // 記憶ファイル名
        public const String REC_FILE_WILDCARD = "TWR?????_??????????????_*.xml";        // 記憶ファイル名

        // 追加ファイル名(録画予定外のツイート保存)
        public const string ADD_FILE_FORMAT = "TWA{0:D5}_{1:yyyyMMddHHmmss}_{2:X16}.xml";
        /// <summary>
        /// ADD_FILE_FORMAT pads its first argument to five digits with D5 (7 becomes 00007), so TWA
        /// is followed by exactly the five characters this wildcard expects.
        /// </summary>
        public const string ADD_FILE_WILDCARD = "TWA?????_??????????????_*.xml";

        public const int RESERVE_APP_SEARCH_DATA_ID = 0;
        public const int RESERVE_APP_CHDATA_NO = 0;

        /// <summary>
        /// Caches hashtag, NG keyword, NG account and Japanese-only settings from SettingInfo and
        /// answers filter questions about tweets. Refresh rebuilds everything under the writer
        /// lock, and every query takes the reader lock, so a query never sees a half-rebuilt cache.
        /// ReaderWriterLock reports a lock timeout by throwing ApplicationException; each method
        /// catches and logs it, and each query then returns false.
        /// </summary>
        public class HashTagCheckUtil
        {
            /// <summary>
            /// Milliseconds each lock call waits before ReaderWriterLock gives up with
            /// ApplicationException.
            /// </summary>
            private const int mRWLockTimeoutMS = 10000;
            private ReaderWriterLock mRWLockForCh = new ReaderWriterLock();
            /// <summary>
            /// Each of the four maps holds, per broadcast key, the tags of every matching setting
            /// row joined by single spaces and padded with one space at each end; Refresh shows the
            /// key format of each map.
            /// </summary>
            private Dictionary<string, string> ListDg = new Dictionary<string, string>();
            private Dictionary<string, string> ListBs = new Dictionary<string, string>();
            private Dictionary<string, string> ListCs = new Dictionary<string, string>();
            private Dictionary<string, string> ListDg2 = new Dictionary<string, string>();
            /// <summary>
            /// Public lists of NG keywords and NG accounts. Refresh adds only non-empty entries,
            /// which keeps empty strings out of KeywordCount, where an empty word would match every
            /// text.
            /// </summary>
            public List<String> mKeyword = new List<string>();
            public List<String> mAccount = new List<string>();

            public bool mIsJaOnly;

            /// <summary>
            /// Clears all cached data and reloads it from SettingInfo while holding the writer
            /// lock, so readers wait until the rebuild is complete. Clearing first makes rows
            /// removed from the settings disappear from the cache. If the lock times out, nothing
            /// is cleared and the old cache stays as it was.
            /// </summary>
            public void Refresh()
            {
                SettingInfo c_setting = null;

                try
                {
                    this.mRWLockForCh.AcquireWriterLock(HashTagCheckUtil.mRWLockTimeoutMS);

                    try
                    {
                        this.ListDg.Clear();
                        this.ListBs.Clear();
                        this.ListCs.Clear();
                        this.ListDg2.Clear();
                        this.mKeyword.Clear();
                        this.mAccount.Clear();
                        this.mIsJaOnly = false;

                        c_setting = SettingInfo.GetInstance();

                        List<SettingInfo.HashTag> c_HashTag = new List<SettingInfo.HashTag>();
                        c_setting.GetHashTag(ref c_HashTag);

                        // Rows are routed by sourceName, and a row matching none of the three
                        // names is skipped. When a key repeats, the existing value is trimmed and
                        // the new tag appended: tags #a then #b for the same network give ' #a '
                        // and then ' #a #b '.
                        foreach (SettingInfo.HashTag r in c_HashTag)
                        {
                            if (r.sourceName == "地上デジタル")
                            {
                                // The cast to uint makes the key the unsigned decimal form of the
                                // ID.
                                string key = ((uint)r.networkID).ToString();
                                if (!this.ListDg.ContainsKey(key))
                                {
                                    this.ListDg.Add(key, " " + r.defaultTag + " ");
                                }
                                else
                                {
                                    this.ListDg[key] = " " + this.ListDg[key].Trim() + " " + r.defaultTag + " ";
                                }
                            }
                            if (r.sourceName == "BS")
                            {
                                // BS keys combine both IDs with a hyphen, e.g. transport stream 5
                                // and service 101 give '5-101'.
                                string key = r.transportStreamID + "-" + ((uint)r.serviceID).ToString();
                                if (!this.ListBs.ContainsKey(key))
                                {
                                    this.ListBs.Add(key, " " + r.defaultTag + " ");
                                }
                                else
                                {
                                    this.ListBs[key] = " " + this.ListBs[key].Trim() + " " + r.defaultTag + " ";
                                }
                            }
                            if (r.sourceName == "CS")
                            {
                                // CS rows are keyed by service ID alone, so CS rows sharing a
                                // service ID merge into one entry.
                                string key = ((uint)r.serviceID).ToString();
                                if (!this.ListCs.ContainsKey(key))
                                {
                                    this.ListCs.Add(key, " " + r.defaultTag + " ");
                                }
                                else
                                {
                                    this.ListCs[key] = " " + this.ListCs[key].Trim() + " " + r.defaultTag + " ";
                                }
                            }
                        }

                        List<SettingInfo.HashTag2> c_HashTag2 = new List<SettingInfo.HashTag2>();
                        c_setting.GetHashTag2(ref c_HashTag2);
                        foreach (SettingInfo.HashTag2 r in c_HashTag2)
                        {
                            // The second tag table is keyed by hashTag2ID and merged the same way,
                            // but from presentTag.
                            string key = ((uint)r.hashTag2ID).ToString();
                            if (!this.ListDg2.ContainsKey(key))
                            {
                                this.ListDg2.Add(key, " " + r.presentTag + " ");
                            }
                            else
                            {
                                this.ListDg2[key] = " " + this.ListDg2[key].Trim() + " " + r.presentTag + " ";
                            }
                        }


                        SettingInfo.FilterData c_SetFiltData = new SettingInfo.FilterData();
                        c_setting.GetFilterData(ref c_SetFiltData);
                        // Either setting list may be null; a null list is skipped, and inside a
                        // list empty items are dropped.
                        if (c_SetFiltData.keyword != null)
                        {
                            //配列のまま渡すと配列単位で保存するので停止
                            foreach (string item in c_SetFiltData.keyword)
                            {
                                if (!String.IsNullOrEmpty(item))
                                {
                                    this.mKeyword.Add(item);
                                }
                            }
                        }
                        if (c_SetFiltData.account != null)
                        {
                            //配列のまま渡すと配列単位で保存するので停止
                            foreach (string item in c_SetFiltData.account)
                            {
                                if (!String.IsNullOrEmpty(item))
                                {
                                    this.mAccount.Add(item);
                                }
                            }
                        }

                        //日本語のみ取得
                        SettingInfo.ConfigData c_Conf = new SettingInfo.ConfigData();
                        c_setting.GetConfigData(ref c_Conf);
                        // Read under the same writer lock, so isJapanOnly reports the value from
                        // the same refresh as the lists.
                        this.mIsJaOnly = c_Conf.japanOnly;
                    }
                    finally
                    {
                        this.mRWLockForCh.ReleaseWriterLock();
                    }
                }
                catch (ApplicationException exc)
                {
                    // Reached mainly when the writer lock times out. The catch sits outside the
                    // inner try, so ReleaseWriterLock is not called for a lock that was never
                    // taken. Exception types other than ApplicationException propagate to the
                    // caller.
                    string className = this.GetType().FullName;
                    string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error,
                                                        TwCommon.TwAppLogFmt(className, methodName, exc.MsgForLog()));
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Debug,
                                                        TwCommon.TwAppLogFmt(className, methodName, exc.ToString()));
                }
            }


            /// <summary>
            /// Splits AdKey on half- and full-width spaces, with double quotes grouping a phrase
            /// and being removed. It returns true if any resulting word occurs in the tweet, and
            /// both sides are widened first so half-width 'abc' matches full-width text. For
            /// example AdKey 'abc "x y"' yields the words abc and 'x y'. An empty AdKey yields no
            /// words and so false.
            /// </summary>
            public Boolean IsInAddKey(string AdKey, String tweetText)
            {
                string className = this.GetType().FullName;
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

                Boolean ret = false;

                try
                {
                    this.mRWLockForCh.AcquireReaderLock(HashTagCheckUtil.mRWLockTimeoutMS);

                    try
                    {
                        string[] adKeyAry = TwCommon.SplitEx(AdKey, true, true);
                        if (KeywordCount(adKeyAry, tweetText, true) > 0)
                        {
                            ret = true;
                        }
                    }
                    finally
                    {
                        this.mRWLockForCh.ReleaseReaderLock();
                    }
                }
                catch (ApplicationException exc)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error,
                                                        TwCommon.TwAppLogFmt(className, methodName, exc.MsgForLog()));
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Debug,
                                                        TwCommon.TwAppLogFmt(className, methodName, exc.ToString()));
                }
                return ret;
            }

            /// <summary>
            /// True when sender equals any NG account, ignoring case. The first match is logged at
            /// Info and ends the scan. A lock timeout also gives false.
            /// </summary>
            public Boolean isNGUser(String sender)
            {
                string className = this.GetType().FullName;
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

                Boolean ret = false;

                try
                {
                    this.mRWLockForCh.AcquireReaderLock(HashTagCheckUtil.mRWLockTimeoutMS);

                    try
                    {
                        foreach (string item in this.mAccount)
                        {
                            if (String.Compare(item, sender, true) == 0)
                            {
                                ret = true;
                                string outMsg = TwCommon.TwAppLogFmt(className, methodName, string.Format("NG[{0}]", sender));
                                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, outMsg);
                                break;
                            }
                        }
                    }
                    finally
                    {
                        this.mRWLockForCh.ReleaseReaderLock();
                    }
                }
                catch (ApplicationException exc)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error,
                                                        TwCommon.TwAppLogFmt(className, methodName, exc.MsgForLog()));
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Debug,
                                                        TwCommon.TwAppLogFmt(className, methodName, exc.ToString()));
                }

                return ret;
            }
            /// <summary>
            /// True when any NG keyword appears in the tweet as a substring, ignoring case. There
            /// is no widening here, so unlike IsInAddKey, half- and full-width forms of a keyword
            /// do not match each other.
            /// </summary>
            public Boolean isNGWord(String tweetText)
            {
                string className = this.GetType().FullName;
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

                Boolean ret = false;

                try
                {
                    this.mRWLockForCh.AcquireReaderLock(HashTagCheckUtil.mRWLockTimeoutMS);

                    try
                    {
                        //キーワードあり(NG)判定
                        if (KeywordCount(this.mKeyword.ToArray(), tweetText, false) > 0)
                        {
                            ret = true;
                        }
                    }
                    finally
                    {
                        this.mRWLockForCh.ReleaseReaderLock();
                    }
                }
                catch (ApplicationException exc)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error,
                                                        TwCommon.TwAppLogFmt(className, methodName, exc.MsgForLog()));
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Debug,
                                                        TwCommon.TwAppLogFmt(className, methodName, exc.ToString()));
                }

                return ret;
            }

            /// <summary>
            /// Counts any text containing 'RT @' anywhere, in any case, so a retweet quoted
            /// mid-text also counts. A null tweetText throws NullReferenceException, which the
            /// ApplicationException handler does not catch.
            /// </summary>
            public Boolean isRetweeted(string tweetText)
            {
                string className = this.GetType().FullName;
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

                Boolean ret = false;

                try
                {
                    this.mRWLockForCh.AcquireReaderLock(HashTagCheckUtil.mRWLockTimeoutMS);

                    try
                    {
                        //RT:ツイートの場合は無視に該当する
                        if (tweetText.IndexOf("RT @", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        {
                            ret = true;
                        }
                    }
                    finally
                    {
                        this.mRWLockForCh.ReleaseReaderLock();
                    }
                }
                catch (ApplicationException exc)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error,
                                                        TwCommon.TwAppLogFmt(className, methodName, exc.MsgForLog()));
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Debug,
                                                        TwCommon.TwAppLogFmt(className, methodName, exc.ToString()));
                }

                return ret;
            }

            /// <summary>
            /// Returns the flag set by the last Refresh; it is false before any refresh or when the
            /// reader lock times out.
            /// </summary>
            public Boolean isJapanOnly()
            {
                string className = this.GetType().FullName;
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

                Boolean ret = false;

                try
                {
                    this.mRWLockForCh.AcquireReaderLock(HashTagCheckUtil.mRWLockTimeoutMS);

                    try
                    {
                        ret = this.mIsJaOnly;
                    }
                    finally
                    {
                        this.mRWLockForCh.ReleaseReaderLock();
                    }
                }
                catch (ApplicationException exc)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error,
                                                        TwCommon.TwAppLogFmt(className, methodName, exc.MsgForLog()));
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Debug,
                                                        TwCommon.TwAppLogFmt(className, methodName, exc.ToString()));
                }

                return ret;
            }

            public bool IsNGHashTags(string[] useingTags)
            {
                // 放送局固定ハッシュタグ同士を比較するNGHashTag検索は行わないので、
                // ここでは、false を返却する
                return false;
            }
        }

        /// <summary>
        /// Parses a recording request's free text into ReserveMessageParseData. Check normalizes
        /// the text, takes a title, then walks the rest token by token. Each is* matcher is
        /// anchored at the start of the remaining text, returns its match length as the step, and
        /// records its field in a Koumoku as a side effect. A field already at LongOrFix is never
        /// overwritten, so the first firm value wins. Koumoku state persists on the instance, so a
        /// second Check on it keeps earlier values.
        /// </summary>
        public class ReserveFormatCheck
        {
            /// <summary>
            /// Normalized text produced by Check's conversions; the fallback title is cut from it.
            /// </summary>
            private String mCkBaseTextW;
            private string mOrgText;
            private Koumoku Koumoku_Name = new Koumoku();
            private Koumoku Koumoku_date = new Koumoku();
            private Koumoku Koumoku_time = new Koumoku();
            private Koumoku Koumoku_quality = new Koumoku();
            private Koumoku Koumoku_sourceName = new Koumoku();
            private Koumoku Koumoku_channelNo = new Koumoku();
            private Koumoku Koumoku_priority = new Koumoku();
            private AppData.ReserveMessageParseData mParseData = new AppData.ReserveMessageParseData();

            public ReserveFormatCheck(string orgText)
            {
                // Only stores the raw text; nothing is parsed until Check. A null orgText makes
                // string.Copy throw.
                this.mOrgText = string.Copy(orgText);
            }
            public AppData.ReserveMessageParseData Check()
            {
                mParseData.originalText = this.mOrgText;

                // Drops everything up to the last 録画 that is followed by a space, a full-width
                // space or an opening bracket, and keeps that separator. The greedy .* with
                // Singleline picks the last such 録画 even across lines. For example '#tag 録画「A」'
                // becomes '「A」'. Text without such a 録画 passes through unchanged.
                string ckBaseText_noTag = System.Text.RegularExpressions.Regex.Replace(this.mOrgText.Trim(),
                                                                                       "(^.*録画)([ 　「｢].*)",
                                                                                       "${2}",
                                                                                       System.Text.RegularExpressions.RegexOptions.IgnoreCase |
                                                                                       System.Text.RegularExpressions.RegexOptions.Singleline |
                                                                                       System.Text.RegularExpressions.RegexOptions.CultureInvariant);

                string sw = string.Copy(ckBaseText_noTag.Trim());
                // Upper-cases the text, then widens every half-width character, including spaces
                // and ｢, to full width so that literals such as ＢＳ and 「 in the matchers apply.
                // Full-width spaces still count as \s in the patterns. Digits, colon and slash are
                // narrowed back next so the [0-9], ':' and '/' patterns still match.
                sw = Microsoft.VisualBasic.Strings.StrConv(sw, Microsoft.VisualBasic.VbStrConv.Uppercase, 0);
                sw = TwCommon.ToWideChar(sw);

                //数値半角変換
                sw = sw.Replace("０", "0");
                sw = sw.Replace("１", "1");
                sw = sw.Replace("２", "2");
                sw = sw.Replace("３", "3");
                sw = sw.Replace("４", "4");
                sw = sw.Replace("５", "5");
                sw = sw.Replace("６", "6");
                sw = sw.Replace("７", "7");
                sw = sw.Replace("８", "8");
                sw = sw.Replace("９", "9");
                sw = sw.Replace("：", ":");
                sw = sw.Replace("／", "/");

                this.mCkBaseTextW = sw;

                int checkPos = 0;

                //タイトル名
                string workString = string.Empty;
                workString = string.Copy(this.mCkBaseTextW);
                int naviPos = 0;

                bool blnExitFlg = false;

                //予約データをツメてないので事前チェック
                if (!workString.StartsWith("「"))
                {
                    // Text not opening with 「 gets an empty title marked firm, which also stops
                    // the loop below from choosing a title.
                    blnExitFlg = true;
                    this.Koumoku_Name.mValue = "";
                    this.Koumoku_Name.mValStatus = Koumoku.status.LongOrFix;
                }
                else
                {
                    // Takes the leading bracketed block as the title candidate. checkPos becomes
                    // the index just past it, or stays 0 when no closing bracket paired up.
                    string part_1 = GetPairParenthesis(workString, out checkPos);
                    if (!string.IsNullOrEmpty(part_1))
                    {
                        int gPos = checkPos;

                        // A leading block that is itself a date or channel item is not a title, so
                        // the title is left empty, while the matcher's side effect still records
                        // the date or channel. checkPos is restored to the block's end because the
                        // matcher overwrote it with its own match length.
                        if (this.isDate(part_1, out checkPos))
                        {
                            blnExitFlg = true;
                            this.Koumoku_Name.mValue = "";
                            this.Koumoku_Name.mValStatus = Koumoku.status.LongOrFix;
                            checkPos = gPos;
                        }
                        else if (this.isSourceAndNo(part_1, out checkPos))
                        {
                            blnExitFlg = true;
                            this.Koumoku_Name.mValue = "";
                            this.Koumoku_Name.mValStatus = Koumoku.status.LongOrFix;
                            checkPos = gPos;
                        }
                        else
                        {
                            blnExitFlg = true;
                            // Strips the surrounding brackets, e.g. '「ニュース」' gives 'ニュース'.
                            this.Koumoku_Name.mValue = part_1.Substring(1, part_1.Length - 2);
                            this.Koumoku_Name.mValStatus = Koumoku.status.LongOrFix;
                            checkPos = gPos;
                        }
                    }
                }

                //上記情報が取得できない場合
                string candidate = string.Empty;
                // baseTextW keeps the whole normalized text so candidate can be cut at the
                // absolute position naviPos. Meanwhile sw shrinks to the unread remainder, and
                // checkPos is always relative to that remainder.
                String baseTextW = sw;
                var blnSetDate = false;
                while (checkPos < sw.Length)
                {
                    //残存文字列の生成
                    sw = sw.Substring(checkPos);
                    naviPos = naviPos + checkPos;

                    // The text before the current token, by absolute position; it becomes the
                    // title when no bracket pair gave one.
                    candidate = baseTextW.Substring(0, naviPos);        // タイトル部分の抽出

                    // Matchers run in a fixed order and the first hit decides, so an item fitting
                    // two forms is read as the earlier one. A matcher that fails records nothing.
                    if (this.isDate(sw, out checkPos))
                    {
                        blnSetDate = true;
                    }
                    else if (this.isTime(sw, out checkPos))
                    {
                        blnSetDate = true;
                    }
                    else if (this.isQuality(sw, out checkPos))
                    {
                        blnSetDate = true;
                    }
                    else if (this.isSourceAndNo(sw, out checkPos))
                    {
                        blnSetDate = true;
                    }
                    else if (this.isReserveProirity(sw, out checkPos))
                    {
                        blnSetDate = true;
                    }
                    else
                    {
                        this.findNextPos(sw, out checkPos);
                    }

                    // The title is set only once, at the first recognized item, because blnSetDate
                    // is never reset and later passes change nothing. Substring(1) drops the
                    // candidate's leading 「, and a one-character candidate is kept as is.
                    if (!blnExitFlg)
                    {
                        if (blnSetDate)
                        {
                            blnExitFlg = true;
                            this.Koumoku_Name.mValue = candidate;
                            if (candidate.Length > 1)
                            {
                                this.Koumoku_Name.mValue = candidate.Substring(1);
                            }
                            this.Koumoku_Name.mValStatus = Koumoku.status.LongOrFix;
                        }
                    }
                }
                // Reached only when the text starts with 「, no bracket pair was found and no item
                // was recognized. The title then falls back to the text after the first character,
                // cut at the position of the last 」, or to empty when there is no 」.
                if (!blnExitFlg)
                {
                    int lastParenPos = this.mCkBaseTextW.LastIndexOf("」");
                    if (lastParenPos < 0)
                    {
                        this.Koumoku_Name.mValue = "";
                        this.Koumoku_Name.mValStatus = Koumoku.status.LongOrFix;
                        blnExitFlg = true;
                    }
                    else
                    {
                        this.Koumoku_Name.mValue = mCkBaseTextW.Substring(1, lastParenPos);
                        this.Koumoku_Name.mValStatus = Koumoku.status.LongOrFix;
                        blnExitFlg = true;
                    }
                }

                // Copies only the fields some matcher set; the others in mParseData are left
                // untouched.
                if (this.Koumoku_Name.mValStatus != Koumoku.status.UnSet)
                {
                    mParseData.titleName = this.Koumoku_Name.mValue;
                }

                if (this.Koumoku_date.mValStatus != Koumoku.status.UnSet)
                {
                    mParseData.sourceDate = this.Koumoku_date.mValue;
                }

                if (this.Koumoku_time.mValStatus != Koumoku.status.UnSet)
                {
                    mParseData.sourceStart = this.Koumoku_time.mValue;
                }

                if (this.Koumoku_sourceName.mValStatus != Koumoku.status.UnSet)
                {
                    mParseData.sourceName = this.Koumoku_sourceName.mValue;
                }

                if (this.Koumoku_channelNo.mValStatus != Koumoku.status.UnSet)
                {
                    mParseData.channelNo = this.Koumoku_channelNo.mValue;
                }

                if (this.Koumoku_quality.mValStatus != Koumoku.status.UnSet)
                {
                    mParseData.recordingQuality = this.Koumoku_quality.mValue;
                }

                if (this.Koumoku_priority.mValStatus != Koumoku.status.UnSet)
                {
                    mParseData.priority = this.Koumoku_priority.mValue;
                }

                return mParseData;
            }

            /// <summary>
            /// Returns the leading bracket block by counting nesting depth, with 「 adding one and 」
            /// subtracting one, and stopping where the depth first returns to zero; nextIndex is
            /// the index after the block. For input not starting with 「 the depth is already 0 at
            /// index 0, so the result is empty and nextIndex is 0. When the depth never returns to
            /// zero, the block ends at the last 」. If an option item directly follows the first 」,
            /// it ends instead at the second-to-last 」 before that item's end.
            /// </summary>
            public string GetPairParenthesis(string inString, out int nextIndex)
            {
                nextIndex = 0;
                string result = string.Empty;
                var chars = inString.ToCharArray();

                int pairCount = 0;
                int pairPos = 0;
                List<int> closeParenPosList = new List<int>();
                for (int i = 0; i < chars.Count(); ++i)
                {
                    if (chars[i] == '」')
                    {
                        closeParenPosList.Add(i);
                        pairCount--;
                    }
                    else if (chars[i] == '「')
                    {
                        pairCount++;
                    }
                    if (pairCount == 0)
                    {
                        pairPos = i;
                        break;
                    }
                }

                // Example: '「X「Y」「ＢＳ」' ends at depth 1, with 」 at indexes 4 and 8. The text after
                // index 4 starts with the channel item '「ＢＳ」', so opt_pos is 5+4 = 9. Scanning
                // back, 8 is skipped as the first 」 below 9 and 4 is taken, giving '「X「Y」' and
                // nextIndex 5. The option check also records that channel as a side effect. With
                // only one 」 below opt_pos, pairPos stays 0 and the result is empty.
                if (pairCount != 0 && closeParenPosList.Count > 0)
                {
                    int opt_pos = 0;
                    if (isExistOptionCheck(inString, closeParenPosList[0] + 1, out opt_pos))
                    {
                        int i_cnt = 0;
                        for (int i = closeParenPosList.Count - 1; i >= 0; --i)
                        {
                            if (closeParenPosList[i] < opt_pos)
                            {
                                if (i_cnt == 0)
                                {
                                    i_cnt++;
                                }
                                else
                                {
                                    pairPos = closeParenPosList[i];
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        pairPos = closeParenPosList[closeParenPosList.Count - 1];
                    }
                }

                // pairPos 0 means no block was found: a block needs both 「 and 」, so it can never
                // end at index 0.
                if (pairPos > 0)
                {
                    result = new string(chars, 0, pairPos + 1);

                    nextIndex = pairPos + 1;
                }

                return result;
            }

            /// <summary>
            /// Checks whether the text from startPos, after Trim, begins with a date, time,
            /// quality, channel or priority item. On a miss firstPos stays at the last index. As
            /// with the matchers themselves, a hit records the item's field. Any exception is
            /// logged and reported as false.
            /// </summary>
            private bool isExistOptionCheck(string inString, int startPos, out int firstPos)
            {
                string methodLog = string.Empty;
                bool ret = false;
                firstPos = inString.Length - 1;

                int rm_cnt = 0;

                try
                {
                    methodLog = string.Format("オプション有無判定対象文字列(開始位置={0})：{1}", startPos.ToString(), inString);

                    string wk = inString.Remove(0, startPos);
                    int l_1 = wk.Length;
                    wk = wk.Trim();
                    int l_2 = wk.Length;
                    rm_cnt = l_1 - l_2;


                    int secondPos = 0;

                    if (this.isDate(wk, out secondPos))
                    {
                        methodLog += string.Format("    日付有り[pos={0}]\r\n", secondPos);
                        if (firstPos > secondPos)
                        {
                            firstPos = secondPos;
                        }
                        ret = true;
                    }
                    else if (this.isTime(wk, out secondPos))
                    {
                        methodLog += string.Format("    開始時刻有り[pos={0}]\r\n", secondPos);
                        if (firstPos > secondPos)
                        {
                            firstPos = secondPos;
                        }
                        ret = true;
                    }
                    else if (this.isQuality(wk, out secondPos))
                    {
                        methodLog += string.Format("    画質有り[pos={0}]\r\n", secondPos);
                        if (firstPos > secondPos)
                        {
                            firstPos = secondPos;
                        }
                        ret = true;
                    }
                    else if (this.isSourceAndNo(wk, out secondPos))
                    {
                        methodLog += string.Format("    チャンネル有り[pos={0}]\r\n", secondPos);
                        if (firstPos > secondPos)
                        {
                            firstPos = secondPos;
                        }
                        ret = true;
                    }
                    else if (this.isReserveProirity(wk, out secondPos))
                    {
                        methodLog += string.Format("    予約優先度有り[pos={0}]\r\n", secondPos);
                        if (firstPos > secondPos)
                        {
                            firstPos = secondPos;
                        }
                        ret = true;
                    }

                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error,
                                                        String.Format("{0}.{1}() {2}return={3}",
                                                            this.GetType().FullName,
                                                            System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                            methodLog,
                                                            ret.ToString()));
                }
                catch (Exception ex)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error,
                                                        String.Format("{0}.{1}() {2}",
                                                            this.GetType().FullName,
                                                            System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                            ex.ToString()));
                    return false;
                }

                if (ret)
                {
                    // Turns the match length measured on the trimmed remainder into an index in
                    // inString: a 4-character item at startPos 5 with nothing trimmed gives 9.
                    firstPos = firstPos + (startPos + rm_cnt);
                }

                return ret;
            }

            private bool findNextPos(string inString, out int nextPosIdx)
            {
                bool ret = false;
                string pattern = @"(?<=(」+|\s+))[^\s」]";

                var matched = System.Text.RegularExpressions.Regex.Match(inString, pattern);
                if (!matched.Success)
                {
                    nextPosIdx = int.MaxValue;
                }
                else
                {
                    nextPosIdx = matched.Index;
                    ret = true;
                }

                return ret;
            }

            /// <summary>
            /// Recognizes a date item at the start of the text in six forms: year-month-day,
            /// month-day or day, each written with 年/月/日 or with slashes, inside a 日「, 日付「 or bare
            /// 「 bracket. The slash day-only form needs a label, so a bare 「5」 is not a date. The
            /// year has 2 or 4 digits and is copied as written; month and day have 1 or 2 digits
            /// and are not padded.
            /// </summary>
            private bool isDate(String inString, out int nextPosIdx)
            {
                var ret = false;
                nextPosIdx = 0;
                string matchStr = string.Empty;
                System.Text.RegularExpressions.Match matched;


                bool blnDate = false;

                string yearformat = @"(\s*)(?<year>([0-9]{2}|[0-9]{4}))(\s*)";
                string monthformat = @"(\s*)(?<month>[0-9]{1,2})(\s*)";
                string dayformat = @"(\s*)(?<day>[0-9]{1,2})(\s*)";

                string[] sPatterns = new[]
                {   @"^(日「|日付「|「)" + yearformat + "年" + monthformat + "月" + dayformat + @"日(\s*)」",    //年月日
                    @"^(日「|日付「|「)" + monthformat + "月" + dayformat + @"日(\s*)」",                           //月日
                    @"^(日「|日付「|「)" + dayformat + @"日(\s*)」",                                                //日
                    @"^(日「|日付「|「)" + yearformat + "/" + monthformat + "/" + dayformat + "」",                 //年月日
                    @"^(日「|日付「|「)" + monthformat + "/" + dayformat + "」",                                    //月日
                    @"^(日「|日付「)" + dayformat + "」",                                                           //日
                };

                int index = -1;
                for (int i = 0; i < sPatterns.Count(); ++i)
                {
                    matched = System.Text.RegularExpressions.Regex.Match(inString, sPatterns[i]);
                    if (matched.Success)
                    {
                        ret = true;
                        nextPosIdx = matched.Length;
                        matchStr = matched.Value;
                        index = i;
                        if (matchStr.StartsWith("「"))
                        {
                            blnDate = false;
                        }
                        else
                        {
                            blnDate = true;
                        }
                        break;
                    }
                }

                // Rebuilds the value as year/month/day text: a month-and-day item gets 0000 as its
                // year, and a day-only item gets 0000/00 in front of the day. Regex.Replace with
                // the same anchored pattern rewrites the whole string, since matchStr is exactly
                // what that pattern matched.
                if (index >= 0)
                {
                    string lfieldvalue = string.Empty;
                    switch (index)
                    {
                        case 0:
                        case 3:
                            lfieldvalue = Regex.Replace(matchStr, sPatterns[index], "${year}/${month}/${day}");
                            break;
                        case 1:
                        case 4:
                            lfieldvalue = Regex.Replace(matchStr, sPatterns[index], "0000/${month}/${day}");
                            break;
                        case 2:
                        case 5:
                            lfieldvalue = Regex.Replace(matchStr, sPatterns[index], "0000/00/${day}");
                            break;
                    }
                    // A labelled date (日「 or 日付「) is firm and overrides a bare one. A bare bracket
                    // date is stored as Short only if no date is set yet, so the first bare date
                    // stays until a labelled one appears.
                    if (this.Koumoku_date.mValStatus != Koumoku.status.LongOrFix)
                    {
                        if (blnDate)
                        {
                            this.Koumoku_date.mValStatus = Koumoku.status.LongOrFix;
                            this.Koumoku_date.mValue = lfieldvalue;
                        }
                        else if (this.Koumoku_date.mValStatus == Koumoku.status.UnSet)
                        {
                            this.Koumoku_date.mValStatus = Koumoku.status.Short;
                            this.Koumoku_date.mValue = lfieldvalue;
                        }
                    }
                }
                return ret;
            }

            /// <summary>
            /// Recognizes a 時「, 時間「 or 時刻「 item as hour and minute with 時/分 or a colon, or as hour
            /// only with 時. Minutes must be exactly two digits, so 時「9:5」 fails. The value is
            /// hour:minute, with :00 for the hour-only form, e.g. 時「9時」 gives 9:00. The first time
            /// found is kept.
            /// </summary>
            private bool isTime(String inString, out int nextPosIdx)
            {
                bool ret = false;
                nextPosIdx = 0;
                string matchStr = string.Empty;
                System.Text.RegularExpressions.Match matched;

                string hourformat = @"(\s*)(?<hour>[0-9]{1,2})(\s*)";
                string minuteformat = @"(\s*)(?<minute>[0-9]{2})(\s*)";

                string[] sPatterns = new[]
                {   @"^(時「|時間「|時刻「)" + hourformat + "時" + minuteformat + @"分((\s*)」)",  //時分
                    @"^(時「|時間「|時刻「)" + hourformat + ":" + minuteformat + @"((\s*)」)",     //時:分
                    @"^(時「|時間「|時刻「)" + hourformat + "時" + @"((\s*)」)",                   //00時
                };

                int index = -1;
                for (int i = 0; i < sPatterns.Count(); ++i)
                {
                    matched = System.Text.RegularExpressions.Regex.Match(inString, sPatterns[i]);
                    if (matched.Success)
                    {
                        ret = true;
                        nextPosIdx = matched.Length;
                        matchStr = matched.Value;
                        index = i;

                        break;
                    }
                }

                if (index >= 0)
                {
                    string lfieldvalue = string.Empty;
                    switch (index)
                    {
                        case 0:
                        case 1:
                            lfieldvalue = Regex.Replace(matchStr, sPatterns[index], "${hour}:${minute}");
                            break;
                        case 2:
                            lfieldvalue = Regex.Replace(matchStr, sPatterns[index], "${hour}:00");
                            break;
                    }
                    if (this.Koumoku_time.mValStatus != Koumoku.status.LongOrFix)
                    {
                        this.Koumoku_time.mValStatus = Koumoku.status.LongOrFix;
                        this.Koumoku_time.mValue = lfieldvalue;
                    }
                }

                return ret;
            }

            /// <summary>
            /// Accepts 画質「…」 or 録画画質「…」 whose content starts with one of the listed letters, and
            /// maps it to a quality name by those leading letters. ファインロ is tested before フ, so
            /// 'ファインロング' maps to ファインロング while 'ファイン' maps to ファイン. Content starting with ス reaches
            /// the last branch, スーパーロング. The first quality found is kept.
            /// </summary>
            private bool isQuality(String inString, out int nextPosIdx)
            {
                bool ret = false;
                nextPosIdx = 0;

                string sPattern = string.Empty;

                sPattern = @"^(画質|録画画質)「(\s*)(ダ|ファインロ|フ|セ|ロ|ス)([^」]*)((\s*)」)";

                var matched = System.Text.RegularExpressions.Regex.Match(inString, sPattern);
                if (matched.Success)
                {
                    ret = true;
                    nextPosIdx = matched.Length;
                    string matchStr = matched.Value;
                    if (this.Koumoku_quality.mValStatus != Koumoku.status.LongOrFix)
                    {
                        string sPatternDq = @"^(画質|録画画質)「(\s*)(ダ)(.*)((\s*)」)";
                        string sPatternFL = @"^(画質|録画画質)「(\s*)(ファインロ)(.*)((\s*)」)";
                        string sPatternF = @"^(画質|録画画質)「(\s*)(フ)(.*)((\s*)」)";
                        string sPatternSf = @"^(画質|録画画質)「(\s*)(セ)(.*)((\s*)」)";
                        string sPatternL = @"^(画質|録画画質)「(\s*)(ロ)(.*)((\s*)」)";

                        if (System.Text.RegularExpressions.Regex.IsMatch(matchStr, sPatternDq))
                        {
                            this.Koumoku_quality.mValue = "ダイレクト";
                        }
                        else if (System.Text.RegularExpressions.Regex.IsMatch(matchStr, sPatternFL))
                        {
                            this.Koumoku_quality.mValue = "ファインロング";
                        }
                        else if (System.Text.RegularExpressions.Regex.IsMatch(matchStr, sPatternF))
                        {
                            this.Koumoku_quality.mValue = "ファイン";
                        }
                        else if (System.Text.RegularExpressions.Regex.IsMatch(matchStr, sPatternSf))
                        {
                            this.Koumoku_quality.mValue = "セミファインロング";
                        }
                        else if (System.Text.RegularExpressions.Regex.IsMatch(matchStr, sPatternL))
                        {
                            this.Koumoku_quality.mValue = "ロング";
                        }
                        else
                        {
                            this.Koumoku_quality.mValue = "スーパーロング";
                        }
                        this.Koumoku_quality.mValStatus = Koumoku.status.LongOrFix;
                    }
                }
                return ret;
            }

            private bool isSourceAndNo(String inString, out int nextPosIdx)
            {
                bool ret = false;
                nextPosIdx = 0;

                System.Text.RegularExpressions.Match cname;
                string strSourceBS = "ＢＳ";
                string strSourceCS = "ＣＳ";

                string chnofmt = @"[0-9]{1,3}";

                string sPattern = @"(^「(\s*))((地上デジタル|地デジ|地上Ｄ|ＢＳ|ＣＳ))((\s+)([0-9]{1,3}))*((\s*)」)";

                cname = System.Text.RegularExpressions.Regex.Match(inString, sPattern);
                if (cname.Success)
                {
                    ret = true;
                    nextPosIdx = cname.Length;
                    if (this.Koumoku_sourceName.mValStatus != Koumoku.status.LongOrFix)
                    {
                        string namestr = cname.Value;

                        if (namestr.IndexOf(strSourceBS) >= 0)
                        {
                            this.Koumoku_sourceName.mValue = "BS";
                        }
                        else if (namestr.IndexOf(strSourceCS) >= 0)
                        {
                            this.Koumoku_sourceName.mValue = "CS";
                        }
                        else
                        {
                            this.Koumoku_sourceName.mValue = "地上デジタル";
                        }

                        this.Koumoku_sourceName.mValStatus = Koumoku.status.LongOrFix;

                        cname = System.Text.RegularExpressions.Regex.Match(namestr, chnofmt);
                        if (!cname.Success)
                        {
                            this.Koumoku_channelNo.mValue = "";
                            this.Koumoku_channelNo.mValStatus = Koumoku.status.LongOrFix;
                        }
                        else
                        {
                            this.Koumoku_channelNo.mValue = cname.Value;
                            this.Koumoku_channelNo.mValStatus = Koumoku.status.LongOrFix;
                        }
                    }
                }
                return ret;
            }

            /// <summary>
            /// Accepts 優先「高」 or 「優先」, with spaces allowed inside the brackets, and sets the
            /// priority to 高; no form sets any other level.
            /// </summary>
            private bool isReserveProirity(String inString, out int nextPosIdx)
            {
                bool ret = false;
                nextPosIdx = 0;
                string sPattern = string.Empty;

                sPattern = @"(^優先「(\s*)高(\s*)」|^「(\s*)優先(\s*)」)";

                var matched = System.Text.RegularExpressions.Regex.Match(inString, sPattern);
                if (matched.Success)
                {
                    nextPosIdx = matched.Length;

                    if (this.Koumoku_priority.mValStatus != Koumoku.status.LongOrFix)
                    {
                        this.Koumoku_priority.mValue = "高";
                        this.Koumoku_priority.mValStatus = Koumoku.status.LongOrFix;
                    }
                    ret = true;
                }

                return ret;
            }

            /// <summary>
            /// One parsed field and how firmly it is set: UnSet until a matcher fills it, Short for
            /// a weak value that a firm one may replace, and LongOrFix once final. A new instance
            /// starts at UnSet, the enum's first member.
            /// </summary>
            private class Koumoku
            {
                public enum status
                {
                    UnSet,
                    Short,
                    LongOrFix,
                };

                public status mValStatus;
                public string mValue = string.Empty;

                public Koumoku()
                {
                }
            }
        }


        #region プロパティ

        private static volatile string mConsumerKey = String.Empty;
        private static volatile string mConsumerSecret = String.Empty;

        /// <summary>
        /// Writer lock taken by ReloadConfig while it reassigns the settings fields; the timeout
        /// below is in milliseconds.
        /// </summary>
        private static System.Threading.ReaderWriterLock mRWLockConf = new ReaderWriterLock();
        private static int mRwLockConfTimeoutMs = 10000;


        /// <summary>
        /// タイムライン更新間隔(Fore)(thread処理間隔)
        /// </summary>
        public static TimeSpan mTimeLineCheckIntervalFore = CommonProc.ConvHMSToTimeSpan("00:00:30");

        /// <summary>
        /// タイムライン更新間隔(Back)(thread処理間隔)
        /// </summary>
        public static TimeSpan mTimeLineCheckIntervalBack = CommonProc.ConvHMSToTimeSpan("00:01:00");

        /// <summary>
        /// タイムライン更新の一回あたりの取得(max_id)数
        /// </summary>
        public static volatile int SearchApiPageMaxMaxId = 1;
        /// <summary>
        /// Search API での取得ページ数(録画)
        /// </summary>
        public static volatile int SearchApiPageMaxRecord = 2;
        /// <summary>
        /// Search API での取得ページ数(ライブ)
        /// </summary>
        public static volatile int SearchApiPageMaxLive = 1;
        /// <summary>
        /// Search API での取得ページ数(開始時)
        /// </summary>
        public static volatile int SearchApiPageMaxStart = 10;

        /// <summary>
        /// 全チャンネルのツイートリストの一回あたりの取得(max_id)数
        /// </summary>
        public static volatile int SearchApiPageMaxMaxId_AllChannel = 1;

        /// <summary>
        /// 全チャンネルのツイートリストの一回あたりの取得最大ページ数
        /// </summary>
        public static volatile int SearchApiPageMax_AllChannel = 10;

        /// <summary>
        /// 全チャンネルのツイートリストの一回あたりの取得最大ページ数(録画あり)
        /// </summary>
        public static volatile int SearchApiPageMax_AllChannelWithRec = 2;

        /// <summary>
        /// Search APIの一回の呼び出しに取得するツイート取得件数。
        /// </summary>
        public static volatile int SearchApiQueryMax = 400;

        /// <summary>
        /// ライブ時の過去取得ツイート数
        /// </summary>
        public static volatile int TimeLineBackCountLive = 200;

        /// <summary>
        /// ライブ時に一つのキーワードで保持するツイート数
        /// </summary>
        public static volatile int TimeLineMaxCountLive = 200;

        /// <summary>
        /// ライブ時の過去取得要求時間
        /// </summary>
        public static TimeSpan mTimeLineBackTimeLive = CommonProc.ConvHMSToTimeSpan("00:30:00");

        /// <summary>
        /// タイムライン更新間隔(Timerオブジェクトのイベント発生間隔)
        /// </summary>
        public static TimeSpan mTimeLineTimerInterval = CommonProc.ConvHMSToTimeSpan("00:00:10");

        /// <summary>
        /// タイムライン更新でデータを保持する時間
        /// </summary>
        public static TimeSpan mTimeLineKeepTimeTmSh = CommonProc.ConvHMSToTimeSpan("00:90:00");

        /// <summary>
        /// 全チャンネル更新の過去取得要求時間
        /// </summary>
        public static TimeSpan mAllChannelBackTime = CommonProc.ConvHMSToTimeSpan("00:05:00");

        /// <summary>
        /// 全チャンネル更新間隔(thread処理間隔)
        /// </summary>
        public static TimeSpan mAllChannelCheckInterval = CommonProc.ConvHMSToTimeSpan("00:05:00");

        /// <summary>
        /// 周期処理での録画情報取得処理チェック時間
        /// </summary>
        public static TimeSpan mReserveCheckInterval = CommonProc.ConvHMSToTimeSpan("00:15:00");

        /// <summary>
        /// 周期処理でEPG再取得を開始する事前時間設定
        /// </summary>
        public static TimeSpan mReserveTimerInterval = CommonProc.ConvHMSToTimeSpan("00:01:00");

        /// <summary>
        /// クライマックス検出の判定値(割合%)
        /// </summary>
        public static volatile int mClimaxDetectPercntage = 50;
        /// <summary>
        /// クライマックス検出の判定値(件数)
        /// </summary>
        public static volatile int mClimaxDetectCount = 200;

        /// <summary>
        /// 時刻指定での読込ツイート数
        /// </summary>
        public static volatile int ReadTweetCountFromTime = 150;

        /// <summary>
        /// 時刻指定での最大読込ツイート数
        /// </summary>
        public static volatile int ReadTweetMaxCountFromTime = 150;

        /// <summary>
        /// 時刻指定での過去読込ツイート数
        /// </summary>
        public static volatile int ReadTweetBackCountFromTime = 50;

        /// <summary>
        /// 時刻指定での過去最大読込ツイート数
        /// </summary>
        public static volatile int ReadTweetMaxBackCountFromTime = 50;

        /// <summary>
        /// 次前移動での読込ツイート数
        /// </summary>
        public static volatile int ReadTweetCountFromNextPrev = 50;

        /// <summary>
        /// ツイート保管機能での前後保存数(ツイート)
        /// </summary>
        public static volatile int TimeLineSaveCount = 50;

        /// <summary>
        /// ツイート保管機能での前後保存秒数(秒)　※6000秒＝100分
        /// </summary>
        public static volatile int TimeLineSaveInfoCount = 12000;

        /// <summary>
        /// EPG情報の取得日数：予約番組
        /// </summary>
        public static volatile int reserveBack = 7;
        /// <summary>
        /// EPG情報の取得日数：おすすめ番組
        /// </summary>
        public static volatile int recommendBack = 7;

        /// <summary>
        /// 保存機能有効/無効
        /// </summary>
        public static volatile bool IsSaveEnable = true;

        /// <summary>
        /// 番組単位のツイート取得数最大値
        /// </summary>
        public static volatile int TimeLineMaxCountProgram = 5000;

        /// <summary>
        /// Shared filter cache; its lists start empty and stay so until Refresh is called.
        /// </summary>
        public static TwCommon.HashTagCheckUtil hashTagCheckUtil = new TwCommon.HashTagCheckUtil();

        /// <summary>
        /// タイムライン更新間隔(Fore)(thread処理間隔)
        /// </summary>
        public static TimeSpan TimeLineCheckIntervalFore
        {
            get
            {
                return mTimeLineCheckIntervalFore;
            }
        }

        /// <summary>
        /// タイムライン更新間隔(Back)(thread処理間隔)
        /// </summary>
        public static TimeSpan TimeLineCheckIntervalBack
        {
            get
            {
                return mTimeLineCheckIntervalBack;
            }
        }

        /// <summary>
        /// ライブ時の過去取得要求時間
        /// </summary>
        public static TimeSpan TimeLineBackTimeLive
        {
            get
            {
                return mTimeLineBackTimeLive;
            }
        }

        /// <summary>
        /// タイムライン更新間隔(Timerオブジェクトのイベント発生間隔)
        /// </summary>
        public static TimeSpan TimeLineTimerInterval
        {
            get
            {
                return mTimeLineTimerInterval;
            }
        }

        /// <summary>
        /// タイムライン更新でデータを保持する時間
        /// </summary>
        public static TimeSpan TimeLineKeepTimeTmSh
        {
            get
            {
                return mTimeLineKeepTimeTmSh;
            }
        }

        /// <summary>
        /// 全チャンネル更新の過去取得要求時間
        /// </summary>
        public static TimeSpan AllChannelBackTime
        {
            get
            {
                return mAllChannelBackTime;
            }
        }

        /// <summary>
        /// 全チャンネル更新間隔(thread処理間隔)
        /// </summary>
        public static TimeSpan AllChannelCheckInterval
        {
            get
            {
                return mAllChannelCheckInterval;
            }
        }

        /// <summary>
        /// 周期処理で録画情報取得処理チェック時間
        /// </summary>
        public static TimeSpan ReserveCheckInterval
        {
            get
            {
                return mReserveCheckInterval;
            }
        }

        /// <summary>
        /// 周期処理でEPG再取得を開始する事前時間設定
        /// </summary>
        public static TimeSpan ReserveTimerInterval
        {
            get
            {
                return mReserveTimerInterval;
            }
        }
        #endregion

        /// <summary>
        /// 設定情報の再読込
        /// </summary>
        public static void ReloadConfig()
        {
            // Copies the current SettingInfo configuration into the static fields. Fields are
            // assigned one by one, so if a conversion throws partway, earlier fields already hold
            // new values and the rest keep their old ones. A writer-lock timeout surfaces as
            // ApplicationException and is logged as Error; any other failure is logged as Warning.
            // Neither is rethrown.
            try
            {
                mRWLockConf.AcquireWriterLock(TwCommon.mRwLockConfTimeoutMs);
                try
                {
                    SettingInfo setting = SettingInfo.GetInstance();
                    SettingInfo.ConfigData c_SetConfigData = new SettingInfo.ConfigData();
                    setting.GetConfigData(ref c_SetConfigData);

                    IsSaveEnable = (c_SetConfigData.saveEnable == SettingInfo.SaveEnable.ENABLE) ? true : false;

                    TimeLineBackCountLive = c_SetConfigData.timeLineBackCountLive;
                    TimeLineMaxCountLive = c_SetConfigData.timeLineMaxCountLive;

                    mTimeLineBackTimeLive = CommonProc.ConvHMSToTimeSpan(c_SetConfigData.timeLineBackTimeLive);
                    mTimeLineCheckIntervalFore = CommonProc.ConvHMSToTimeSpan(c_SetConfigData.timeLineCheckIntervalFore);
                    mTimeLineCheckIntervalBack = CommonProc.ConvHMSToTimeSpan(c_SetConfigData.timeLineCheckIntervalBack);
                    mTimeLineTimerInterval = CommonProc.ConvHMSToTimeSpan(c_SetConfigData.timeLineTimerInterval);
                    mTimeLineKeepTimeTmSh = CommonProc.ConvHMSToTimeSpan(c_SetConfigData.timeLineKeepTimeTS);

                    mAllChannelBackTime = CommonProc.ConvHMSToTimeSpan(c_SetConfigData.allChannelBackTime);
                    mAllChannelCheckInterval = CommonProc.ConvHMSToTimeSpan(c_SetConfigData.allChannelCheckInterval);

                    mReserveCheckInterval = CommonProc.ConvHMSToTimeSpan(c_SetConfigData.reserveCheckInterval);
                    mReserveTimerInterval = CommonProc.ConvHMSToTimeSpan(c_SetConfigData.reserveTimerInterval);

                    TimeLineMaxCountProgram = c_SetConfigData.timeLineMaxCountTWM;

                    reserveBack = c_SetConfigData.reserveBack;
                    recommendBack = c_SetConfigData.recommendBack;
                    ReadTweetCountFromTime = c_SetConfigData.readTweetCountFromTime;
                    ReadTweetMaxCountFromTime = c_SetConfigData.readTweetMaxCountFromTime;
                    ReadTweetBackCountFromTime = c_SetConfigData.readTweetBackCountFromTime;
                    ReadTweetMaxBackCountFromTime = c_SetConfigData.readTweetMaxBackCountFromTime;
                    ReadTweetCountFromNextPrev = c_SetConfigData.readTweetCountFromNextPrev;
                    TimeLineSaveCount = c_SetConfigData.timeLineSaveCount;           // ツイート保管機能での前後保存数(ツイート)
                    TimeLineSaveInfoCount = c_SetConfigData.timeLineSaveInfoCount;       // ツイート保管機能での前後保存秒数(秒)　※6000秒＝100分

                    // climaxDetectLevel is one-based, so level 1 reads climaxInfoList[0]. A level
                    // of 0 gives index -1, which throws and is caught below, leaving both climax
                    // values unchanged.
                    int level = (int)c_SetConfigData.climaxDetectLevel - 1;
                    mClimaxDetectPercntage = c_SetConfigData.climaxInfoList[level].climaxDetectPercntage;
                    mClimaxDetectCount = c_SetConfigData.climaxInfoList[level].climaxDetectCount;
                }
                finally
                {
                    mRWLockConf.ReleaseWriterLock();
                }
            }
            catch (ApplicationException exc)
            {
                String className = MethodBase.GetCurrentMethod().DeclaringType.ToString();
                String methodName = MethodBase.GetCurrentMethod().Name;

                AppLog.OutLog(AppLog.LogLevel.Error, TwAppLogFmt(className, methodName, exc.MsgForLog()));
                AppLog.OutLog(AppLog.LogLevel.Debug, TwAppLogFmt(className, methodName, exc.ToString()));
            }
            catch (Exception ex)
            {
                String className = MethodBase.GetCurrentMethod().DeclaringType.ToString();
                String methodName = MethodBase.GetCurrentMethod().Name;
                string appLog = TwCommon.TwAppLogFmt(className, methodName, "設定情報の取得でエラーが発生しています。" + ex.MsgForLog());

                AppLog.OutLog(AppLog.LogLevel.Warning, appLog);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
            }
        }





        public static Mutex GetNewGlobalMutex(string mutexName)
        {
            string gMutexName = TwCommon.GLOBAL_PREFIX + mutexName;
            return GetNewMutex(gMutexName);
        }

        //重複データの作成に対応するために作り直して対応
        protected static Mutex GetNewMutex(string mutexName)
        {
            // Creates a named mutex and takes ownership of it only when OpenExisting finds none;
            // when one already exists it returns null. Despite its name, isMutexExist is true in
            // the not-found case. The check and the creation are separate steps, and the Mutex
            // constructor grants initial ownership only when it really creates the object.
            bool isMutexExist = false;
            try
            {
                Mutex curMutex = Mutex.OpenExisting(mutexName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                Console.WriteLine("Mutex does not exist.");
                isMutexExist = true;
            }

            if (isMutexExist)
            {
                bool mutexWasCreated = false;
                MutexSecurity mSec = new MutexSecurity();
                // Grants Everyone (the World SID) Modify and Synchronize, enough to wait on and
                // release the mutex, so processes under other accounts can share it.
                MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                           MutexRights.Modify | MutexRights.Synchronize,
                                                           AccessControlType.Allow);
                mSec.AddAccessRule(rule);
                Mutex newMutex = new Mutex(true, mutexName, out mutexWasCreated, mSec);

                return newMutex;
            }

            return null;
        }

        //デフォルト処理
        public static Mutex GetGlobalMutex(string mutexName, bool initiallyOwned)
        {
            // An empty name is only logged; the call goes on with just the prefix as the name.
            if (String.IsNullOrEmpty(mutexName))
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Debug,
                                                    "GetGlobalMutex 名称が設定されていません");
            }

            string gMutexName = TwCommon.GLOBAL_PREFIX + mutexName;
            return GetMutex(gMutexName, initiallyOwned);
        }

        //デフォルト処理
        protected static Mutex GetMutex(string mutexName, bool initiallyOwned)
        {
            // Opens the named mutex or creates it. initiallyOwned takes effect only when this call
            // creates the mutex, so a caller that merely opened it must still wait to own it.
            bool mutexWasCreated = false;

            if (String.IsNullOrEmpty(mutexName))
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Debug,
                                                    "GetMutex 名称が設定されていません");
            }

            MutexSecurity mSec = new MutexSecurity();
            MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                       MutexRights.Modify | MutexRights.Synchronize,
                                                       AccessControlType.Allow);
            mSec.AddAccessRule(rule);
            Mutex newMutex = new Mutex(initiallyOwned, mutexName, out mutexWasCreated, mSec);

            return newMutex;
        }

        //Mutex獲得待ち(解放せずに終了したプロセスのMutexも獲得済みとして扱う)
        public static void WaitMutex(Mutex mutex)
        {
            // Blocks with no timeout. Even when AbandonedMutexException is thrown, this thread
            // ends up owning the mutex, so after return the caller always owns it and must call
            // ReleaseMutex.
            try
            {
                mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
            }
        }

        //重複データの作成に対応するために作り直して対応
        public static Boolean IsExistGlobalMutex(string mutexName)
        {
            if (String.IsNullOrEmpty(mutexName))
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Debug,
                                                    "IsExistGlobalMutex 名称が設定されていません");
                return false;
            }

            string gMutexName = TwCommon.GLOBAL_PREFIX + mutexName;
            return IsExistMutex(gMutexName);
        }

        //重複データの作成に対応するために作り直して対応
        protected static Boolean IsExistMutex(string mutexName)
        {
            if (String.IsNullOrEmpty(mutexName))
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Debug,
                                                    "IsExistMutex 名称が設定されていません");
                return false;
            }

            try
            {
                // Only probes: the handle is closed at once, so the answer can be stale as soon as
                // it is returned. A mutex that exists but cannot be opened for lack of rights
                // raises UnauthorizedAccessException, which is not caught here.
                Mutex curMutex = Mutex.OpenExisting(mutexName);
                curMutex.Close();
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// ConsumerKey取得
        /// </summary>
        /// <returns></returns>
        public static String GetConsumerKey()
        {
            // The first check that passes picks the value, so 3.17 is tested before 3.14; any
            // other result falls to the last branch.
            if (CommonProc.ContainsSVVersion("3.17", ""))
            {
                return "YOUR_CONSUMER_KEY_V317";
            }
            else if (CommonProc.ContainsSVVersion("3.14", ""))
            {
                return "YOUR_CONSUMER_KEY_V314";
            }
            else
            {
                return "YOUR_CONSUMER_KEY";
            }
        }

        /// <summary>
        /// ConsumerSecret取得
        /// </summary>
        /// <returns></returns>
        public static String GetConsumerSecret()
        {
            // Branches the same way as GetConsumerKey, so the key and the secret are chosen by the
            // same version checks.
            if (CommonProc.ContainsSVVersion("3.17", ""))
            {
                return "YOUR_CONSUMER_SECRET_V317";
            }
            else if (CommonProc.ContainsSVVersion("3.14", ""))
            {
                return "YOUR_CONSUMER_SECRET_V314";
            }
            else
            {
                return "YOUR_CONSUMER_SECRET";
            }
        }

        /// <summary>
        /// 時刻文字列(create_at)のフォーマット->DateTimeに変換
        /// </summary>
        /// <param name="created_at"></param>
        /// <returns>変換した日時</returns>
        public static DateTime CreateAtToDateTime(String created_at)
        {
            // The zzz specifier parses offsets written with a colon, so +0000 is first rewritten
            // as +00:00. The first format is the comma form with the day before the month; the
            // second puts the month first and the year last. Only the second uses ParseExact, so
            // text matching neither throws FormatException. Because the string carries an offset
            // and no style flag is given, the result is converted to local time.
            string targetDateString = created_at.Replace("+0000", "+00:00");

            DateTime posted = default(DateTime);
            var parse_dto = DateTime.TryParseExact(targetDateString,
                                                  "ddd, dd MMM yyyy HH:mm:ss zzz",
                                                  CultureInfo.CreateSpecificCulture("en-US"),
                                                  DateTimeStyles.None,
                                                  out posted);
            if (!parse_dto)
            {
                posted = DateTime.ParseExact(targetDateString,
                                             "ddd MMM dd HH:mm:ss zzz yyyy",
                                              CultureInfo.CreateSpecificCulture("en-US"),
                                              DateTimeStyles.None);
            }
            return posted;
        }

        /// <summary>
        /// 時刻文字列(unix time ミリ秒 例:1427927525571)->DateTimeに変換
        /// </summary>
        /// <param name="create_timeStamp"></param>
        /// <returns>変換した日時</returns>
        public static DateTime CreatedTimestampToDateTime(String create_timeStamp)
        {
            // Adds the milliseconds as ticks to the epoch after CurrentTimeZone.ToLocalTime.
            // Appending four zeros multiplies by 10,000, the number of ticks per millisecond, so
            // '5' becomes 50,000 ticks, i.e. 5 ms. Non-numeric input makes long.Parse throw.
            DateTime posted = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long lTicks = long.Parse(create_timeStamp + "0000");
            TimeSpan ts = new System.TimeSpan(lTicks);
            return posted.Add(ts);
        }

        //録画情報(特定の形式)を判定する
        public static Boolean IsValidReserveMessage(string text, AppData.ReserveMessageParseData defaultDat, out AppData.ReserveMessageParseData outRsvMsgDat)
        {
            // Returns true for any text containing 録画 followed by a space, a full-width space or a
            // bracket, except text beginning with the 'no recordable program' reply. Parsing
            // problems never turn the result into false. outRsvMsgDat is never null; it is a fresh
            // empty instance when the result is false.
            String className = MethodBase.GetCurrentMethod().DeclaringType.ToString();
            String methodName = MethodBase.GetCurrentMethod().Name;
            string appLog = string.Empty;

            outRsvMsgDat = new AppData.ReserveMessageParseData();

            Boolean isRsvMsg = Regex.IsMatch(text.Trim(), "^.*録画[ 　「｢]", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            if (isRsvMsg)
            {
                string pattern = string.Format(@"^{0}", @"次のリモート予約に該当する録画可能な番組はありませんでした。");
                Boolean result = Regex.IsMatch(text.Trim(), pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (result)
                {
                    isRsvMsg = false;
                }
            }


            appLog = TwAppLogFmt(className, methodName, string.Format("録画[{0}] In[{1}]",
                                                                        isRsvMsg, text));
            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Debug, appLog);

            if (!isRsvMsg)
            {
                return false;
            }

            TwCommon.ReserveFormatCheck chk = new TwCommon.ReserveFormatCheck(text);
            outRsvMsgDat = chk.Check();


            // Defaults apply only when defaultDat is given. An empty parsed quality takes the
            // default, and then スーパーロング is replaced by ダイレクト when App.IsSupportedSLong is false.
            // Without defaultDat the parsed quality is returned as is, possibly empty.
            if (defaultDat != null)
            {
                if (string.IsNullOrEmpty(outRsvMsgDat.recordingQuality))
                {
                    outRsvMsgDat.recordingQuality = defaultDat.recordingQuality;
                }

                //スーパーロング対応
                if (outRsvMsgDat.recordingQuality.Equals("スーパーロング") && !App.IsSupportedSLong)
                {
                    outRsvMsgDat.recordingQuality = "ダイレクト";
                }
            }

            return true;
        }


        //TweetTextのデコード
        public static String DecordTweetText(String inString)
        {
            //  実体参照のデコード->制御文字削除
            return RemoveCtrlCode(DecordHtmlEncode(inString));
        }

        //実態参照のみをデコード
        public static String DecordHtmlEncode(String inString)
        {
            // Turns entities such as &amp; and numeric references into characters. DecordTweetText
            // runs this before RemoveCtrlCode, so control characters produced by numeric
            // references are then replaced as well.
            return System.Web.HttpUtility.HtmlDecode(inString);
        }


        //制御文字のみを置換
        public static String RemoveCtrlCode(string inString)
        {
            // \t\n\rを除いた制御文字を空白に置換
            return Regex.Replace(inString,
                @"[\x00-\x08\x0B-\x0C\x0E-\x1F\x7F]",
                " ",
                RegexOptions.None);
        }


        /// <summary>
        /// 区切り文字間を以下の規則で検索。区切り文字が２つ並んでいる時はそのブロックは無視。２つの区切り文字に挟まれた部分を検索対象にする。
        /// </summary>
        /// <param name="target">検索対象</param>
        /// <param name="bZenkakuSp">全角スペース検出するにはTrue(探さない：false)</param>
        /// <param name="bDq">演算子の単語として「”」不要にするにはTrue（つかないと演算子扱い）</param>
        /// <returns></returns>
        public static string[] SplitEx(string target, bool bZenkakuSp, bool bDq)
        {
            // Splits on half-width spaces, and also on full-width spaces when bZenkakuSp is true,
            // except inside double quotes. A quote opens or closes a quoted run; bDq true drops
            // the quote marks, and false keeps them in the word. Example with bDq true: 'a "b c"
            // d' gives a, 'b c' and d. Consecutive separators produce empty entries, which are
            // removed at the end.
            var targetAry = new List<string>();
            char[] chkChars = target.ToCharArray();
            string oneBlock = String.Empty;
            bool isBlockStart = false;      // 分割位置の検索開始条件
            bool isBlockEnd = true;      // 分割位置の検索要求。（’””で文字くくり抜いた場合は検索なし）

            for (int i = 0; i < target.Length; ++i)
            {
                // Spaces split only while isBlockEnd is true, that is outside a quoted run; inside
                // a run they become part of the word.
                if ((chkChars[i].ToString() == " ") && (isBlockEnd != false))
                {
                    targetAry.Add(oneBlock);           //中身を保存して
                    // Resetting to null is harmless, because concatenating onto null acts like
                    // concatenating onto empty, and the final check skips a trailing null block
                    // when the text ends with a separator.
                    oneBlock = null;    //ブロック文字列の初期化
                    isBlockStart = false;  // 検索状態を初期化
                }
                else if ((chkChars[i].ToString() == "　") && (bZenkakuSp != false) &&
                         (isBlockEnd != false))
                {
                    targetAry.Add(oneBlock);           //中身を保存して
                    oneBlock = null;    //ブロック文字列の初期化
                    isBlockStart = false;  // 検索状態を初期化
                }
                else if (chkChars[i].ToString() == "\"")
                {
                    if (bDq == false)
                    {
                        oneBlock = oneBlock + chkChars[i].ToString();
                    }

                    // After a closing quote, isBlockStart stays true until the next separator, so
                    // another quote before that separator opens no new quoted run.
                    if (isBlockStart == false)
                    {
                        isBlockStart = true;
                        isBlockEnd = false;
                    }
                    else
                        if ((isBlockStart == true) && (isBlockEnd == false))
                    {
                        isBlockEnd = true;
                    }
                }
                else
                {
                    oneBlock = oneBlock + chkChars[i].ToString();  // ブロック文字列に追加
                }
            }
            if (oneBlock != null)
            {
                targetAry.Add(oneBlock);       //中身を保存して
                oneBlock = null;                 //ブロック文字列の初期化
            }

            //-----空文字を消しきる―――――――――――――――――――――――
            for (int i = (targetAry.Count - 1); i >= 0; --i)
            {
                // Walks backward, so a removal never shifts an index that is still to be visited.
                if (String.IsNullOrEmpty(targetAry[i]))
                {
                    targetAry.Remove(targetAry[i]);
                }
            }
            //-----------------------------------------------------------

            return targetAry.ToArray();
        }

        /// <summary>
        /// 検索対象文字列に含まれる検索ワードの件数を返却する
        /// </summary>
        /// <param name="wordList">検索ワード</param>
        /// <param name="target">検索対象文字列</param>
        /// <param name="toWideCheck"></param>
        /// <returns></returns>
        public static int KeywordCount(string[] wordList, string target, Boolean toWideCheck)
        {
            // Counts how many words occur at least once, not how many times they occur: words [a,
            // b] in 'aaa' give 1. Matching ignores case in the current culture. With toWideCheck
            // both sides are widened first, so half- and full-width forms match. An empty word
            // matches any text.
            int idx = 0;
            int cnt = 0;

            for (int i = 0; i < wordList.Length; ++i)
            {
                if (toWideCheck)
                {
                    idx = ToWideChar(target).IndexOf(ToWideChar(wordList[i]), StringComparison.CurrentCultureIgnoreCase);
                }
                else
                {
                    idx = target.IndexOf(wordList[i], StringComparison.CurrentCultureIgnoreCase);
                }
                if (idx >= 0)
                {
                    cnt++;
                }
            }
            return cnt;
        }

        /// <summary>
        /// 文字列の半角は全角文字に変換
        /// </summary>
        /// <param name="inString"></param>
        /// <returns>全角文字に変換した文字列</returns>
        public static string ToWideChar(string inString)
        {
            string retString;
            try
            {
                // LocaleID 0 uses the default locale. On failure the input is returned unchanged
                // after a Warning log.
                retString = Microsoft.VisualBasic.Strings.StrConv(inString, Microsoft.VisualBasic.VbStrConv.Wide, 0);
            }
            catch (Exception exc)
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Warning,
                                                    "ToWideChar:" + exc.MsgForLog());
                retString = inString;
            }

            return retString;
        }

        /// <summary>
        /// 文字列の全角文字列を半角文字に変換
        /// </summary>
        /// <param name="inString"></param>
        /// <returns>半角文字に変換した文字列</returns>
        public static string ToNarrowChar(string inString)
        {
            string retString;
            try
            {
                // Same fallback as ToWideChar: on failure the unconverted input is returned.
                retString = Microsoft.VisualBasic.Strings.StrConv(inString, Microsoft.VisualBasic.VbStrConv.Narrow, 0);
            }
            catch (Exception exc)
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Warning,
                                                    "ToWideChar:" + exc.MsgForLog());
                retString = inString;
            }

            return retString;
        }

        /// <summary>
        /// 新規のキーワードのみを抽出
        /// </summary>
        /// <param name="oldString">既存のキーワード（空白区切り）</param>
        /// <param name="newString">新規のキーワード（空白区切り）</param>
        /// <returns>返却値）string[]：新規のキーワード</returns>
        public static string[] getNewKeywords(string oldString, string newString)
        {
            // Returns the words of newString that are not among oldString's words, compared
            // exactly and case-sensitively; both strings are split with quote marks kept. Old 'a
            // b' and new 'b c' give [c]. An empty newString gives an empty array, and an empty
            // oldString returns every new word.
            if (String.IsNullOrEmpty(newString))
            {
                return new string[0];
            }

            string[] newTargetAry = SplitEx(newString, true, false);

            if (String.IsNullOrEmpty(oldString))
            {
                return newTargetAry;
            }

            string[] oldTargetAry = SplitEx(oldString, true, false);


            List<string> list = new List<string>();
            // Padding with spaces makes the search match whole words only: ' b ' is found in ' a b
            // ', but ' a ' is not found in ' ab '.
            string oldStr = " " + String.Join(" ", oldTargetAry) + " ";
            foreach (string newWord in newTargetAry)
            {
                if (oldStr.IndexOf(" " + newWord.Trim() + " ") < 0)
                {
                    list.Add(newWord);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        ///  フルパス文字列をDictKeyに使う文字列に変換する
        /// </summary>
        /// <param name="pathString"></param>
        /// <returns></returns>
        public static String MakePathKeyName(String pathString)
        {
            // Normalizes the path by dropping trailing backslashes and upper-casing it, so
            // 'C:\Rec\' and 'c:\rec' give the same key. It then hashes the UTF-16 bytes with SHA-1
            // and returns 40 upper-case hex characters.
            pathString = pathString.TrimEnd(new char[] { '\\' });
            pathString = pathString.ToUpper();

            byte[] baseChars;
            var unicEnc = new System.Text.UnicodeEncoding();
            byte[] unicChars = unicEnc.GetBytes(pathString);
            var sha1 = new SHA1Managed();
            baseChars = sha1.ComputeHash(unicChars);

            var sb = new StringBuilder();
            foreach (var ch in baseChars)
            {
                sb.AppendFormat("{0:X2}", ch);
            }

            sha1.Clear();

            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Debug,
                                                string.Format("MakeKey[{0}]->[{1}]", pathString, sb.ToString()));
            return sb.ToString();
        }

        /// <summary>
        /// 古いデータを破棄する。
        /// </summary>
        /// <param name="list"></param>
        /// <param name="nowTime"></param>
        /// <param name="backPeriod"></param>
        public static Boolean TrimList(ref TweetList.TweetDictionary<UInt64, TweetList.TweetDataEx> list,
                                       DateTime nowTime, TimeSpan backPeriod)
        {
            // Removes entries whose time is strictly before nowTime minus backPeriod and reports
            // whether any were removed. The keys are copied to an array first, so the dictionary
            // is not changed while the query enumerates it. With now at 12:00 and 30 minutes back,
            // an entry at 11:29 is removed and one at 11:30 is kept. A null list returns false.
            Boolean retVal = false;

            if (list == null)
            {
                return false;
            }

            DateTime deletePostingTime = nowTime - backPeriod;

            var deleteIDs = list.Where(twd => twd.Value.time < deletePostingTime).OrderBy(twd => twd.Key).Select(twd => twd.Key);

            var deleteIds = deleteIDs.ToArray();
            if (deleteIds.Count() > 0)
            {
                retVal = true;
                foreach (var delID in deleteIds)
                {
                    list.Remove(delID);
                }
            }

            return retVal;
        }

        /// <summary>
        /// 画像URLをファイル名に変換する
        /// </summary>
        public static string ConvertImageUrlToFileName(String url)
        {
            string fname = string.Empty;

            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            // * を ＊ に変換（ファイルパスで使えない文字のため）
            url = url.Replace('*', '＊');
            // UrlEncode percent-encodes characters such as / and : but leaves * as is. Swapping *
            // for full-width ＊ first gets it encoded too, as its UTF-8 bytes.
            fname = HttpUtility.UrlEncode(url);
            return fname;
        }


        /// <summary>
        /// ログ出力用の文字列を整形する
        /// </summary>
        /// <returns></returns>
        public static String TwAppLogFmt(string className, String methodName, string data)
        {
            String data2 = String.Empty;

            try
            {
                // Produces 'Class.Method data'; if formatting throws, the bare data is returned,
                // so this helper does not throw.
                data2 = String.Format("{0}.{1} {2}", className, methodName, data);
            }
            catch
            {
                return data;
            }
            return data2;
        }

        /// <summary>
        /// ログ出力用の文字列を整形する(検索データID付き)
        /// </summary>
        /// <returns></returns>
        public static String TwAppLogFmt(string className, String methodName, int? appSrchDataId, string data)
        {
            String data2 = String.Empty;

            try
            {
                // A null ID prints as empty brackets, 'C.M ReqId[] text', while 3 gives 'C.M
                // ReqId[3] text'.
                String appSrchDataId2 = !appSrchDataId.HasValue ? "" :
                                                                  appSrchDataId.ToString();
                data2 = String.Format("{0}.{1} ReqId[{2}] {3}",
                                        className, methodName,
                                        appSrchDataId2,
                                        data);
            }
            catch
            {
                return data;
            }
            return data2;
        }

        /// <summary>
        /// ログ出力用の文字列を整形する(検索データID、チャンネル番号付き)
        /// </summary>
        /// <returns></returns>
        public static String TwAppLogFmt(string className, String methodName, int? appSrchDataId, int? appChDataChNo, string data)
        {
            String data2 = String.Empty;

            try
            {
                // Like the previous overload, with the channel number in a second bracket: ID 3
                // and channel 5 give 'ReqId[3][5]'. Either value being null leaves its bracket
                // empty.
                String appSrchDataId2 = !appSrchDataId.HasValue ? "" :
                                                                  appSrchDataId.ToString();
                String appChDataChNo2 = !appChDataChNo.HasValue ? "" :
                                                                  appChDataChNo.ToString();
                data2 = String.Format("{0}.{1} ReqId[{2}][{3}] {4}",
                                        className, methodName,
                                        appSrchDataId2,
                                        appChDataChNo2,
                                        data);
            }
            catch
            {
                return data;
            }
            return data2;
        }
    }

}
