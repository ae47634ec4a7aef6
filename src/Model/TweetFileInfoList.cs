/*
 * Keeps the list of TweetFileInfo entries for one folder and stores it as a single XML file in
 * that folder. SaveFileList writes the list and LoadFileList reads it back, and both record the
 * file's last write time in mLoadFileDate so that ReLoadFileList rereads only when the file on
 * disk has changed. MergeFileInfo and the RemoveFileInfo overloads change only the list in memory,
 * and nothing reaches disk until SaveFileList is called. The query methods pick entries by id or
 * date relative to a key and return them in a new sorted list; on an error they log it and return
 * an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace twitterAPforSV.Model
{
    class TweetFileInfoList
    {
        /// <summary>
        /// Full path of the list file, set by the constructor to a fixed file name inside
        /// mFolderPath.
        /// </summary>
        public string filePathName = string.Empty;
        public string mFolderPath = string.Empty;
        /// <summary>
        /// MergeFileInfo replaces an entry by FileName rather than adding a second one, and stops
        /// adding once the list reaches TwCommon.TimeLineSaveInfoCount entries.
        /// </summary>
        List<TweetFileInfo> mFileList = new List<TweetFileInfo>();
        /// <summary>
        /// Last write time of the list file as of the latest save or load by this instance; it
        /// stays DateTime.MinValue until one of them succeeds.
        /// </summary>
        DateTime mLoadFileDate = DateTime.MinValue;

        public TweetFileInfoList(string folderPath)
        {
            mFolderPath = folderPath;
            this.filePathName = System.IO.Path.Combine(mFolderPath, "TWI00000_00000000000000_0000000000000000.xml");

        }
        public void SaveFileList()
        {
            string cName = GetType().FullName;
            string mName = MethodBase.GetCurrentMethod().Name;
            TwCommon.TwAppLogFmt(cName, mName, "");

            try
            {
                // When the folder is missing, the method logs a warning and returns without
                // creating the folder, so the list exists only in memory.
                string FolderPath = Path.GetDirectoryName(filePathName);
                if (Directory.Exists(FolderPath) != true)
                {
                    twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Warning, ".WriteFile Skip(folder not found)");
                    return;
                }

                // FileMode.Create truncates an existing file, and FileShare.None keeps other
                // readers and writers out while the XML is written.
                using (FileStream fs = new FileStream(filePathName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<TweetFileInfo>));
                    serializer.Serialize(fs, mFileList);
                }
                // Storing the new write time stops the next ReLoadFileList from rereading the file
                // this instance has just written.
                this.mLoadFileDate = File.GetLastWriteTime(this.filePathName);
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so callers get no sign that the save did
                // not complete.
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Error, TwCommon.TwAppLogFmt(cName, mName, ex.MsgForLog()));
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, ex.ToString());
            }
        }
        protected void LoadFileList()
        {
            string cName = GetType().FullName;
            string mName = MethodBase.GetCurrentMethod().Name;
            TwCommon.TwAppLogFmt(cName, mName, "");
            try
            {
                // Because the list is cleared first, a missing file leaves it empty, and a read
                // that throws also leaves it empty before the exception is rethrown.
                mFileList.Clear();
                if (File.Exists(this.filePathName))
                {
                    using (FileStream fs = new FileStream(this.filePathName, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(List<TweetFileInfo>));
                        // Deserialize builds a new list object, which replaces the cleared one.
                        mFileList = (List<TweetFileInfo>)serializer.Deserialize(fs);
                    }
                    this.mLoadFileDate = File.GetLastWriteTime(this.filePathName);
                }
            }
            catch (Exception ex)
            {
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Error, TwCommon.TwAppLogFmt(cName, mName, ex.MsgForLog()));
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, ex.ToString());
                // Unlike the other methods, this one lets load errors propagate, so callers of
                // ReLoadFileList receive them.
                throw;
            }
        }
        /// <summary>
        /// Writes the entries at Debug level in list order, between two dashed lines.
        /// </summary>
        public void LogWriteList()
        {
            twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, "------------------------");
            foreach (var item in mFileList)
            {
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, item.ToLogString());
            }
            twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, "------------------------");
        }
        /// <summary>
        /// ファイル情報一覧のファイルが更新されていたら再読み込みを行う
        /// </summary>
        /// <returns></returns>
        public bool ReLoadFileList()
        {
            // Returns true whenever the file exists, whether or not it was reread, and false when
            // it is missing, in which case the list in memory is left as it is.
            DateTime lastWriteDate;

            if (File.Exists(this.filePathName))
            {
                lastWriteDate = File.GetLastWriteTime(this.filePathName);
                // Any difference in write time, earlier or later, triggers a full reload that
                // discards changes made in memory but not yet saved.
                if (this.mLoadFileDate != lastWriteDate)
                {
                    this.LoadFileList();
                    return true;
                }
                return true;
            }
            else
            {
                string cName = GetType().FullName;
                string mName = MethodBase.GetCurrentMethod().Name;
                string Msg = TwCommon.TwAppLogFmt(cName, mName, "InfoFile Not Found");
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Warning, Msg);
                return false;
            }
        }
        /// <summary>
        /// List.Remove uses the default equality of TweetFileInfo, which does not override Equals,
        /// so only that same instance is removed; a separate object with the same name does not
        /// match.
        /// </summary>
        public void RemoveFileInfo(TweetFileInfo trgItem)
        {
            try
            {
                mFileList.Remove(trgItem);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Builds a probe entry that carries only the name, so that EqByName can serve as the
        /// FindIndex predicate; only the first entry with that name is removed, and an absent name
        /// changes nothing.
        /// </summary>
        public void RemoveFileInfo(string fileName)
        {
            try
            {
                TweetFileInfo trgItem = GetNewItem();
                trgItem.FileName = fileName;
                int pos = mFileList.FindIndex(trgItem.EqByName);
                if (pos >= 0)
                {
                    mFileList.RemoveAt(pos);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the first entry with the same FileName at its current position, or appends
        /// newItem when the name is new; the object stored is newItem itself. Once the list holds
        /// TwCommon.TimeLineSaveInfoCount entries, an append is refused with a warning. For
        /// example, with a limit of 3 and three entries, a fourth new name is dropped, while an
        /// existing name is still replaced.
        /// </summary>
        public void MergeFileInfo(TweetFileInfo newItem)
        {
            string cName = GetType().FullName;
            string mName = MethodBase.GetCurrentMethod().Name;
            string Msg = TwCommon.TwAppLogFmt(cName, mName, "");
            try
            {
                int pos = -1;
                pos = mFileList.FindIndex(newItem.EqByName);


                if (pos >= 0)
                {
                    mFileList[pos] = newItem;
                }
                else
                {
                    //先にサイズチェック
                    if (this.mFileList.Count < TwCommon.TimeLineSaveInfoCount)
                    {
                        this.mFileList.Add(newItem);
                    }
                    else
                    {
                        //これ以上カウント出来ないよ
                        Msg = string.Format(TwCommon.TwAppLogFmt(cName, mName, "管理リスト件数上限に到達しています"));
                        twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Warning, Msg);
                    }
                }
            }
            catch (Exception ex)
            {
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Error, TwCommon.TwAppLogFmt(cName, mName, ex.MsgForLog()));
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, ex.ToString());
            }

        }
        public TweetFileInfo GetNewItem()
        {
            return new TweetFileInfo();
        }
        /// <summary>
        /// Selects entries whose date range holds KeyTime, with FromDate inclusive and ToDate
        /// exclusive, plus entries that start after KeyTime, ordered by FromId and then ToId
        /// ascending. With KeyTime 10:00, an entry from 09:00 to 11:00 and an entry from 12:00 to
        /// 13:00 qualify, while one from 09:00 to 10:00 does not. The operators &amp; and |
        /// evaluate both sides, but on these bools they give the same result as &amp;&amp; and ||.
        /// </summary>
        public List<TweetFileInfo> GetFutureFilesByTime(DateTime KeyTime)
        {
            string cName = GetType().FullName;
            string mName = MethodBase.GetCurrentMethod().Name;
            string Msg = TwCommon.TwAppLogFmt(cName, mName, string.Format("key:{0}", KeyTime.ToString("yyyy/MM/dd HH:mm:ss")));
            try
            {
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, Msg);
                var mList = (from item in mFileList
                                where (item.FromDate <= KeyTime & KeyTime < item.ToDate) |
                                       (KeyTime < item.FromDate)
                             orderby item.FromId, item.ToId
                             select item).ToList();

                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, " --KEY-" + KeyTime.ToString("yyyy/MM/dd HH:mm:ss") + "-");
                foreach (var item in mList)
                {
                    twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, item.ToLogString());
                }
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, " --------------------------");
                return mList;
            }
            catch (Exception ex)
            {
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Error, TwCommon.TwAppLogFmt(cName, mName, ex.MsgForLog()));
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, ex.ToString());
                var mList = new List<TweetFileInfo>();
                return mList;
            }
        }
        /// <summary>
        /// 指定日付から、過去ファイルを検索し、
        /// 取得した数字番号の逆順にリストを作る
        /// </summary>
        /// <param name="KeyTime"></param>
        public List<TweetFileInfo> GetPastEqualFilesByTime(DateTime KeyTime)
        {
            string cName = GetType().FullName;
            string mName = MethodBase.GetCurrentMethod().Name;
            string Msg = TwCommon.TwAppLogFmt(cName, mName, string.Format("key:{0}", KeyTime.ToString("yyyy/MM/dd HH:mm:ss")));
            try
            {
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, Msg);
                // Takes both date bounds as inclusive and adds entries that end at or before
                // KeyTime, so an entry ending exactly at KeyTime qualifies. Results run from the
                // highest ToId down, with ties ordered by FromId descending.
                var mList = (from item in mFileList
                             where (item.FromDate <= KeyTime & KeyTime <= item.ToDate) |
                                     ((item.ToDate <= KeyTime))
                             orderby item.ToId descending, item.FromId descending
                             select item).ToList();

                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, " --KEY-" + KeyTime.ToString("yyyy/MM/dd HH:mm:ss") + "-");
                foreach (var item in mList)
                {
                    twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, item.ToLogString());
                }
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, " --------------------------");
                return mList;

            }
            catch (Exception ex)
            {
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Error, TwCommon.TwAppLogFmt(cName, mName, ex.MsgForLog()));
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, ex.ToString());
                var mList = new List<TweetFileInfo>();
                return mList;
            }
        }
        /// <summary>
        /// 数字番号から、ここから先のファイルの一覧を取得する
        /// </summary>
        /// <param name="KeyId"></param>
        /// <returns></returns>
        public List<TweetFileInfo> GetFutureFiles(UInt64 KeyId)
        {
            string cName = GetType().FullName;
            string mName = MethodBase.GetCurrentMethod().Name;
            string Msg = TwCommon.TwAppLogFmt(cName, mName, string.Format("key:{0}", KeyId));
            try
            {
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, Msg);
                // Makes the same choice as GetFutureFilesByTime, but on ids: FromId is inclusive,
                // ToId is exclusive, and entries starting above KeyId are added. With KeyId 100,
                // an entry from 100 to 200 is included and one from 50 to 100 is not. Unlike the
                // date queries, this method writes no per-entry debug list.
                var mList = (from item in mFileList
                             where (item.FromId <= KeyId & KeyId < item.ToId) | (KeyId < item.FromId)
                             orderby item.FromId, item.ToId
                             select item).ToList();
                return mList;
            }
            catch (Exception ex)
            {
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Error, TwCommon.TwAppLogFmt(cName, mName, ex.MsgForLog()));
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, ex.ToString());
                var mList = new List<TweetFileInfo>();
                return mList;
            }
        }
        /// <summary>
        /// 数字番号から、範囲外になる過去のファイルの一覧を取得する
        /// </summary>
        /// <param name="KeyId"></param>
        /// <returns></returns>
        public List<TweetFileInfo> GetPastFiles(UInt64 KeyId)
        {
            string cName = GetType().FullName;
            string mName = MethodBase.GetCurrentMethod().Name;
            string Msg = TwCommon.TwAppLogFmt(cName, mName, string.Format("key:{0}", KeyId));
            try
            {
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, Msg);
                // Mirrors GetFutureFiles with FromId exclusive and ToId inclusive, and adds
                // entries that end below KeyId, highest ToId first. With KeyId 100, an entry from
                // 50 to 100 is included and one from 100 to 200 is not.
                var mList = (from item in mFileList
                             where (item.FromId < KeyId & KeyId <= item.ToId) | ( item.ToId < KeyId)
                             orderby item.ToId descending, item.FromId descending
                             select item).ToList();
                return mList;
            }
            catch (Exception ex)
            {
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Error, TwCommon.TwAppLogFmt(cName, mName, ex.MsgForLog()));
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, ex.ToString());
                var mList = new List<TweetFileInfo>();
                return mList;
            }
        }
        /// <summary>
        /// 指定日付より以前の削除可能な古いファイルを検索し、
        /// 終了日付で昇順にリストを作って返す
        /// </summary>
        /// <param name="KeyTime"></param>
        public List<TweetFileInfo> GetOldFiles(DateTime KeyTime)
        {
            string cName = GetType().FullName;
            string mName = MethodBase.GetCurrentMethod().Name;
            string Msg = TwCommon.TwAppLogFmt(cName, mName, "");
            try
            {
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, Msg);
                // Returns only closed entries whose ToDate is strictly before KeyTime, earliest
                // end first; an entry that is not closed is left out however old it is.
                var mList = (from item in mFileList
                             where item.ToDate < KeyTime & item.Closed
                             orderby item.ToDate
                             select item).ToList();

                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, "-OldFiles-KEY-" + KeyTime.ToString("yyyy/MM/dd HH:mm:ss") + "-");
                foreach (var item in mList)
                {
                    twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, item.ToLogString());
                }
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, "------------------------");
                return mList;

            }
            catch (Exception ex)
            {
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Error, TwCommon.TwAppLogFmt(cName, mName, ex.MsgForLog()));
                twitterAPforSV.Common.AppLog.OutLog(Common.AppLog.LogLevel.Debug, ex.ToString());
                var mList = new List<TweetFileInfo>();
                return mList;
            }
        }
    }
}
