/*
 * Holds what is recorded about one tweet file: its name, whether it is a hash-tag or new-key file,
 * a closed flag, and the id and date range it covers. TweetFileInfoList keeps these entries in a
 * list that it serializes to XML, finds them by name through EqByName, and selects them by range
 * through the id and date properties.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace twitterAPforSV.Model
{
    public class TweetFileInfo
    {
        private bool mClosed;
        private FileTypeValue mType;
        public enum FileTypeValue
        {
            HashTag,
            NewKey,
        }
        public string FileName { get; set; }

        /// <summary>
        /// 古い数字順番号取得ファイル
        /// </summary>
        public bool Closed
        {
            get { return mClosed; }
            set { mClosed = value; }
        }
        public FileTypeValue FileType
        {
            get { return this.mType; }
            set { this.mType = value; }
        }

        public UInt64 FromId { get; set; }
        public UInt64 ToId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }

        /// <summary>
        /// Kept parameterless because XmlSerializer needs it to rebuild entries when the list file
        /// is read.
        /// </summary>
        public TweetFileInfo()
        {
        }
        public TweetFileInfo(TweetFileInfo from)
        {
            FileName = from.FileName;
            FileType = from.FileType;
            Closed = from.Closed;
            FromId = from.FromId;
            ToId = from.ToId;
            FromDate = from.FromDate;
            ToDate = from.ToDate;
        }
        /// <summary>
        /// Starts with a tab and puts a tab before each field, giving one line per entry for the
        /// debug dumps in TweetFileInfoList.
        /// </summary>
        public string ToLogString()
        {
            return
                "\t" + FileName +
                "\t" + FileType.ToString() +
                "\t" + Closed.ToString() +
                "\t" + FromId.ToString() +
                "\t" + ToId.ToString() +
                "\t" + FromDate.ToString("yyyy/MM/dd HH:mm:ss") +
                "\t" + ToDate.ToString("yyyyMMdd HH:mm:ss");
        }
        public void Set(string inFileName, FileTypeValue inType, bool inClosed, UInt64 inFromId, UInt64 inToId, DateTime inFromDate, DateTime inToDate)
        {
            FileName = inFileName;
            FileType = inType;
            Closed = inClosed;
            FromId = inFromId;
            ToId = inToId;
            FromDate = inFromDate;
            ToDate = inToDate;
        }
        /// <summary>
        /// Ids and dates keep their current values, which are zero and DateTime.MinValue on a new
        /// instance.
        /// </summary>
        public void Set(string inFileName, FileTypeValue inType, bool inClosed)
        {
            FileName = inFileName;
            FileType = inType;
            Closed = inClosed;
        }
        /// <summary>
        /// Matches Predicate&lt;TweetFileInfo&gt;, so List.FindIndex can take it directly; names
        /// are compared by ordinal string equality, and two null names count as equal.
        /// </summary>
        public bool EqByName(TweetFileInfo it)
        {
            if (FileName == it.FileName)
            {
                return true;
            }
            return false;
        }
    }
}
