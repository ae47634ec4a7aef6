/*
 * Keeps, per account, a screen name, an ID and two since-ID values, and stores the whole list as
 * one XML document. The file sits in a fixed path under the common application data folder, with a
 * same-named copy in a BackUp subfolder. Load first asks SettingInfo to restore the main file from
 * the backup, writes an empty list if the file is still missing or zero-length, and then
 * deserializes it through SettingInfo with the backup path supplied. Save overwrites the file from
 * the in-memory list, and BackUp copies the file to the backup path. No locking is done here;
 * TwAccountManager calls these methods between taking and releasing its named mutex.
 */
using System;
using System.Collections.Generic;
using twitterAPforSV.Common;
using System.IO;
using System.Xml.Serialization;

namespace twitterAPforSV.Control
{
    public class ReserveIdList
    {
        /// <summary>
        /// Replaced as a whole by a successful Load and otherwise kept; the List property hands out
        /// this same object, so callers that add or remove items change what Save writes.
        /// </summary>
        private List<AccountReserveData> mList;
        public List<AccountReserveData> List
        {
            get
            {
                return this.mList;
            }
            set
            {
                this.mList = value;
            }
        }

        private string appDataDir = System.String.Empty;
        private string accountFilePath = System.String.Empty;
        private string bkAccountFilePath = System.String.Empty;

        /// <summary>
        /// Only builds the three paths and an empty list; nothing touches the disk until Load, Save
        /// or BackUp is called.
        /// </summary>
        public ReserveIdList()
        {
            appDataDir = Path.Combine(CommonProc.CmnAppData(), @"CALTETIX\TwitterAPforSV");
            accountFilePath = Path.Combine(appDataDir, TwAccountManager.RESERVEID_DATA);

            string appDataDirBk = Path.Combine(appDataDir, "BackUp");
            bkAccountFilePath = Path.Combine(appDataDirBk, TwAccountManager.RESERVEID_DATA);

            mList = new List<AccountReserveData>();
        }

        //----------------------------------------------------
        // XMLファイルの情報を保持するクラスのインスタンスを作成する
        public class AccountReserveData
        {
            /// <summary>
            /// XmlSerializer writes each public field as an element, so renaming a field changes
            /// the file format and existing files then load that field as 0 or null. existFlag is
            /// skipped by XmlIgnore, so every record read by Load starts with it false, which
            /// SyncAccount relies on to find records no longer in use.
            /// </summary>
            public String screenName;

            public UInt64 twitterID;
            public UInt64 ReserveDmSinceId;
            public UInt64 ReserveStSinceId;

            // 確認用、XMLには含めない
            [System.Xml.Serialization.XmlIgnore()]
            public bool existFlag;
        }
        //----------------------------------------------------

        private AppConst.ErrCode CreateDefaultFile()
        {
            // Writes an empty XML list so the deserialization in Load has a valid document to
            // read; Load ignores the code returned here.
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            List<AccountReserveData> AccountData = new List<AccountReserveData>();

            //----------------------------------------------------
            /// ファイル書き込みのため、きっかりclose()するように実装
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(accountFilePath));
            System.Xml.Serialization.XmlSerializer ReserveIdListXS
                = new System.Xml.Serialization.XmlSerializer(typeof(List<AccountReserveData>));

            // The stream is opened outside the try, so a failure to create the file propagates to
            // the caller instead of becoming Err0001; FileMode.Create truncates any existing
            // content.
            System.IO.FileStream ws
                = new System.IO.FileStream(accountFilePath, System.IO.FileMode.Create); try
            {
                ReserveIdListXS.Serialize(ws, AccountData);
            }
            catch (Exception)
            {
                ret = AppConst.ErrCode.Err0001;
            }
            finally
            {
                try
                {
                    ws.Close();
                    ws = null;
                }
                catch (Exception e)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, "TwAccountManager.CreateDefaultFileの例外処理内 " + e.ToString());
                }
            }

            return ret;
        }

        public AppConst.ErrCode Load()
        {
            // Returns Err0004 when deserialization yields null or anything throws; in both cases
            // mList keeps what it held before, such as the empty list from the constructor.
            AppLog.OutLog(AppLog.LogLevel.Info, "---------------ReservID情報読み込み開始--------------");
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            System.IO.FileStream rs = null;
            try
            {
                FileInfo finfo = new FileInfo(accountFilePath);
                // Restoring is requested before the existence check so that a file brought back
                // from the backup is read rather than replaced by an empty list; finfo is passed
                // by reference and then used in that check.
                SettingInfo.GetInstance().RestoreFile(false, accountFilePath, bkAccountFilePath, string.Empty, ref finfo);

                //----------------------------------------------------
                // ファイルが存在していない場合、自動で作成する
                if ((System.IO.File.Exists(accountFilePath) == false) || (finfo.Length == 0))
                {
                    // File.Exists is tested first, so finfo.Length, which throws for a missing
                    // file, is read only when the file exists.
                    CreateDefaultFile();
                }
                //----------------------------------------------------

                //----------------------------------------------------
                //逆シリアル化してSinceId情報を取得する
                System.Xml.Serialization.XmlSerializer ReserveIdListXS
                    = new System.Xml.Serialization.XmlSerializer(typeof(List<AccountReserveData>));

                // FileShare.None opens the file exclusively; if another handle has it open, the
                // constructor throws IOException and Load returns Err0004.
                rs = new System.IO.FileStream(accountFilePath,
                                                System.IO.FileMode.Open,
                                                System.IO.FileAccess.Read,
                                                System.IO.FileShare.None);
                // DeserializeRestore receives the backup path as well as the open stream; a null
                // result is treated as a failed load.
                Object obj = SettingInfo.GetInstance().DeserializeRestore(ReserveIdListXS, rs, bkAccountFilePath, string.Empty);

                if (obj == null)
                {
                    ret = AppConst.ErrCode.Err0004;
                }
                else
                {
                    // The list object itself is replaced, so references taken earlier through the
                    // List property still point to the old list.
                    this.mList = (List<AccountReserveData>)obj;
                }
                //----------------------------------------------------
            }
            catch (Exception ex)
            {
                ret = AppConst.ErrCode.Err0004;
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".Load()で例外発生をchatchしました。  " + ex.Message);
            }
            finally
            {
                try
                {
                    if (rs != null)
                    {
                        rs.Close();
                        rs = null;
                    }
                }
                catch (Exception e)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, "TwAccountManager.Loadの例外処理内 " + e.ToString());
                }
                AppLog.OutLog(AppLog.LogLevel.Info, "---------------ReservID情報読み込み終了--------------");
            }

            return ret;
        }

        public AppConst.ErrCode Save()
        {
            // Returns Err0005 if the file cannot be created or serialization throws; the folder is
            // not created here, so if it does not exist yet the FileStream constructor throws and
            // that code is returned.
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            System.IO.FileStream ws = null;
            try
            {
                //----------------------------------------------------
                // SinceId情報をシリアル化する
                System.Xml.Serialization.XmlSerializer ReserveIdListXS
                    = new System.Xml.Serialization.XmlSerializer(typeof(List<AccountReserveData>));

                //----------------------------------------------------
                // 指定したパス、ファイル名で、新しいファイルを作成する。
                ws = new System.IO.FileStream(accountFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
                // Writes the whole in-memory list as it stands, including any changes callers made
                // through List, without existFlag values.
                ReserveIdListXS.Serialize(ws, this.mList);
                //----------------------------------------------------
            }
            catch (Exception ex)
            {
                ret = AppConst.ErrCode.Err0005;
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".Save()で例外発生をchatchしました。  " + ex.Message);
            }
            finally
            {
                //----------------------------------------------------
                try
                {
                    if (ws != null)
                    {
                        ws.Close();
                        ws = null;
                    }
                }
                catch (Exception e)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, "TwAccountManager.Saveの例外処理内 " + e.ToString());
                }
            }
            return ret;
        }

        public AppConst.ErrCode BackUp()
        {
            // Copies the current main file to the backup path through SettingInfo; any exception
            // is logged and reported as Err0005, the same code Save uses.
            AppConst.ErrCode ret
                = AppConst.ErrCode.NoError;

            try
            {
                FileInfo finfo = new FileInfo(accountFilePath);

                //　ファイルのバックアップを行う;
                SettingInfo.GetInstance().CopyFile(finfo, bkAccountFilePath);
            }
            catch (Exception ex)
            {
                //----------------------------------------------------
                // ログに出力
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".BackUp() " + ex.ToString());
                ret = AppConst.ErrCode.Err0005;
                //----------------------------------------------------
            }

            return ret;
        }
    }
}
