/*
 * Keeps the application's settings in memory and mirrors them to seven XML files, plus two files
 * written on their own. One named system mutex keeps separate processes from reading and writing
 * these files at the same time. A single lazily created instance builds every path once. Load
 * restores missing, empty or unreadable files from a backup or default copy, recreates any still
 * missing, deserializes them all and fills in zero-valued fields. Account, hash tag, config and
 * tag-history getters reload when a file's write time differs from the stamp taken at the last
 * Load or Save; setters change memory only, so Save must follow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using twitterAPforSV.Common;

namespace twitterAPforSV
{
    /// <summary>
    /// 設定情報格納クラス
    /// </summary>
    public class SettingInfo
    {
        /// <summary>
        /// Text size choice kept alone in the per-user view file; CreateDefaultFontFile starts it
        /// at MIDIUM, and GetFontSize returns it without any file timestamp check.
        /// </summary>
        public enum FontSize
        {
            BIG,
            MIDIUM,
            SMALL
        }

        //自動番組成否登録フラグ
        public enum SaveEnable
        {
            DISABLE, //自動取得禁止
            ENABLE, //自動取得可
            RESERVED //自動取得予約番組含めて可
        }

        /// <summary>
        /// UnDefined is the zero value, which is what a config file without this element
        /// deserializes to; Load replaces it with NoMoveFocus before anyone reads it.
        /// </summary>
        public enum MoveSvFocusType
        {
            UnDefined,  //未定義
            MoveFocus, //ツイッター情報画面にフォーカス移動する
            NoMoveFocus, //ツイッター情報画面にフォーカス移動しない
        } 
        /// <summary>
        /// As with MoveSvFocusType, UnDefined is the zero value and Load replaces it with Display,
        /// the DISP_ACTIVE_FRAME_ON_2FT_DEFAULT value.
        /// </summary>
        public enum DisplayType
        {
            UnDefined,  //未定義
            Display, //表示する
            NoDisplay, //表示しない
        } 

        //クライマックス通知本数
        public const int ALL_CHANNEL_CLIMAX_MAX_DEFAULT = 100;
        //クライマックス検知　通知を行う
        public const bool CLIMAX_DETECT_ENABLE_DEFAULT = true;
        //クライマックス検知　通知を行う　場合
        public enum UseClimaxDetectCase
        {
            ALWAYS,
            ONLY_SV_STARTING, //SV画面起動中
            ONLY_SV_ENDING, //スマートビジョン放送中
        }
        /// <summary>
        /// Applied both by CreateDefaultConfigFile and by Load whenever the stored detection level
        /// is unset, together with the level, its threshold list and the enable flag.
        /// </summary>
        public const UseClimaxDetectCase USE_CLIMAX_DETEC_CASE_DEFAULT = UseClimaxDetectCase.ALWAYS;
        //クライマックス検知レベル
        public enum ClimaxDetectLevel
        {
            /// <summary>
            /// Values start at 1, so 0, which a config file without this element yields, means
            /// unset; Load treats any stored value of 0 or below as that case and resets the climax
            /// settings.
            /// </summary>
            LEVEL03 = 3,
            LEVEL02 = 2,
            LEVEL01 = 1
        }

        public const ClimaxDetectLevel CLIMAX_DETECT_LEVEL_DEFAULT = ClimaxDetectLevel.LEVEL02;

        /// <summary>
        /// Maps each level to its settings-screen description. Any other value, such as 0 from an
        /// unset config, falls back to the level 2 text, the same level that
        /// CLIMAX_DETECT_LEVEL_DEFAULT selects.
        /// </summary>
        public static string ToStringExt(ClimaxDetectLevel e)
        {
            ClimaxDetectLevel climaxDetectLevel = e;
            if (climaxDetectLevel == ClimaxDetectLevel.LEVEL03)
            {
                return "レベル３：　特に大きく盛り上がったときに通知します";
            }
            else if (climaxDetectLevel == ClimaxDetectLevel.LEVEL02)
            {
                return "レベル２：　大きく盛り上がったときに通知します";
            }
            else if (climaxDetectLevel == ClimaxDetectLevel.LEVEL01)
            {
                return "レベル１：　少しの盛り上がりでも通知します";
            }
            else
            {
                return "レベル２：　大きく盛り上がったときに通知します";
            }
        }

        /// <summary>
        /// One detection threshold pair: a percentage rise and an absolute count rise in
        /// notifications; per the field note, whichever of the two is larger is applied.
        /// </summary>
        public struct ClimaxInfo
        {
            public int climaxDetectPercntage; //クライマックス検知する　通知数UP量の割合
            public int climaxDetectCount; //クライマックス検知　通知数UP量の値のいづれか大きいほうを適用して通知を行う
        }

        /// <summary>
        /// These defaults are the middle pair of the three-entry threshold lists built below and in
        /// ConfigData, between 30/100 and 70/300.
        /// </summary>
        public const int CLIMAX_DETECT_PERCNTAGE_DEFAULT = 50;
        public const int CLIMAX_DETECT_COUNT_DEFAULT = 200;

        /// <summary>
        /// Three threshold pairs ordered from lowest (30 percent, 100) to highest (70 percent,
        /// 300). CreateDefaultConfigFile writes an identical list into ConfigData, and Load writes
        /// one again when it finds the level unset.
        /// </summary>
        public List<ClimaxInfo> climaxInfoList = new List<ClimaxInfo>()
        {
            new ClimaxInfo() {climaxDetectPercntage = 30, climaxDetectCount = 100},
            new ClimaxInfo() {climaxDetectPercntage = CLIMAX_DETECT_PERCNTAGE_DEFAULT, climaxDetectCount = CLIMAX_DETECT_COUNT_DEFAULT},
            new ClimaxInfo() {climaxDetectPercntage = 70, climaxDetectCount = 300},
        };

        /// <summary>
        /// Returns the filter label for a viewing state; any value outside the three names falls
        /// back to the All text, the widest filter.
        /// </summary>
        public static string ToStringExt(LookType e)
        {
            LookType lookType = e;
            if (lookType == LookType.All)
            {
                return "すべて";
            }
            else if (lookType == LookType.UnLook)
            {
                return "未視聴";
            }
            else if (lookType == LookType.Looked)
            {
                return "視聴済み";
            }
            else
            {
                return "すべて";
            }
        }

        /// <summary>
        /// Week is labelled as within one week and Month as within four weeks, not a calendar
        /// month; any other value falls back to the All text.
        /// </summary>
        public static string ToStringExt(RecordDateType e)
        {
            RecordDateType recordDateType = e;
            if (recordDateType == RecordDateType.All)
            {
                return "すべて";
            }
            else if (recordDateType == RecordDateType.Week)
            {
                return "1週間以内";
            }
            else if (recordDateType == RecordDateType.Month)
            {
                return "4週間以内";
            }
            else
            {
                return "すべて";
            }
        }

        /// <summary>
        /// Returns the display label for each genre in enum order; any value outside the declared
        /// names, including an out-of-range integer cast to GenreType, falls back to the All label.
        /// </summary>
        public static string ToStringExt(GenreType e)
        {
            GenreType genreType = e;

            if (genreType == GenreType.All)
            {
                return "すべて";
            }
            else if (genreType == GenreType.News)
            {
                return "ニュース／報道";
            }
            else if (genreType == GenreType.Sports)
            {
                return "スポーツ";
            }
            else if (genreType == GenreType.Infomation)
            {
                return "情報";
            }
            else if (genreType == GenreType.Drama)
            {
                return "ドラマ";
            }
            else if (genreType == GenreType.Music)
            {
                return "音楽";
            }
            else if (genreType == GenreType.Variety)
            {
                return "バラエティ";
            }
            else if (genreType == GenreType.Movie)
            {
                return "映画";
            }
            else if (genreType == GenreType.Animation)
            {
                return "アニメ／特撮";
            }
            else if (genreType == GenreType.Culture)
            {
                return "教養／ドキュメンタリー";
            }
            else if (genreType == GenreType.Performance)
            {
                return "劇場／公演";
            }
            else if (genreType == GenreType.Hoby)
            {
                return "趣味／教育";
            }
            else if (genreType == GenreType.Welfare)
            {
                return "福祉";
            }
            else if (genreType == GenreType.Others)
            {
                return "その他";
            }
            else
            {
                return "すべて";
            }
        }

        //ジャンル：ContentRow1 は 上位ニブル
        public static GenreType ToTwitterUIValue(byte byGenre)
        {
            // Starts at Others so that any byte whose upper nibble is not mapped below still
            // yields a genre the UI can show.
            GenreType genreType1 = GenreType.Others;
            //上位ニブル部(ジャンル＝ContentRow1)
            int largeGenreNo = byGenre >> 4;

            //データが範囲外なら UI側ではGenre:Otherとして扱う
            if (largeGenreNo >= 0 && largeGenreNo <= 11)
            {
                // Adds one to skip All: nibble 0 becomes News (1) and nibble 11 becomes Welfare
                // (12). For example, byte 0x35 gives nibble 3, which is cast as 4, Drama.
                genreType1 = (GenreType)(largeGenreNo + 1);
            }
            // A byte shifted right by four is always 0 to 15, so the lower bound above always
            // holds, and nibbles 12 to 15 are returned as Others.
            return genreType1;
        }

        //ランクチャンネル取得ステータス
        public enum RankState
        {
            Normal,     //正常（ランキング表示中）
            Stanby,     //取得中（起動直後の取得ダイアログ表示中）
            Stopped,    //中断中（機能を停止している状態で12時間を過ぎた（通常はランキング更新中））
            NoRegist,   //ユーザーが未登録
            Error,      //異常
        }
        //ランクチャンネルデータ
        public struct RankChannelData
        {
            public RankState state; //ランクチャンネル取得ステータス
            /// <summary>
            /// Overwritten with the current time by SaveRankChannelData on every save, so a value
            /// the caller puts here never reaches the file.
            /// </summary>
            public DateTime update; //更新日時
            public ulong totalTweetCnt; //範囲（ネットワーク）内のツイート総数
            public List<RankChannelInfo> rankChList; //ランクチャンネルのリスト
        }
        //ランクチャンネル情報
        public struct RankChannelInfo
        {
            public uint ranking;    //デジタル放送チャンネル用のランキング1～10（TOP10）
            public ulong tweetCnt;     //ツイート数
            public uint networkID;  //ネットワークID
            public uint serviceID;  //サービスID
            public uint channelNo;  //サービスNO
        }

        //エラーコードからランクチャンネル取得ステータスへ変換
        public static RankState ToRankState(AppConst.ErrCode errCode)
        {
            // Only two codes are told apart: NoError gives Normal and Err1304 gives NoRegist;
            // every other code, known or not, becomes Error.
            AppConst.ErrCode code = errCode;
            if (code == AppConst.ErrCode.NoError)
            {
                return RankState.Normal;
            }
            else if (code == AppConst.ErrCode.Err1304)
            {
                return RankState.NoRegist;
            }
            else
            {
                return RankState.Error;
            }
        }

        //録画品質
        //録画番組情報プロパティの値に使用しています。必ず同じ値をセットしてください
        public enum RecordingQuality : ulong
        {
            DIRECT = 0,
            FINE, //1
            FINE_LONG, //2
            SEMI_FINE_LONG, //3
            LONG, //4
            SUPER_LONG, //5
        }

        /// <summary>
        /// Outcome of the latest Load, kept in a static field. ErrorDeserialize means a file could
        /// not be parsed and was restored; Error means an exception escaped; UnLoad is the zero
        /// value before any Load.
        /// </summary>
        public enum LoadStatus
        {
            UnLoad,
            Success,
            ErrorDeserialize,
            Error,
        }

        //アカウント情報を格納する構造体
        public struct AccountData
        {
            public string password;  //パスワード:ツイッター自体のログインパスワード
            public string screenName; //アカウント名
            public ulong twitterID;//一意のアカウントID
                                   //OAuth認証に使用する
            public string token; //トークン
                                 //OAuth認証に使用する
            public string tokenSecret; //OAuthトークンシークレット
                                       //OAuth認証に使用する
            public bool noticeEnable; //データBSの番組情報取得通知の有効／無効 true 有効 false 無効
            public RecordingQuality recordingQuality; //録画品質（DIRECT, FINE, FINE_LONG.. etc)
            public string iconURL;
            public DateTime registDate; //初回登録時間
            /// <summary>
            /// SetAccount sorts the account list by this value, newest first, and SetUserLoginDate
            /// stamps it with the current time when an account logs in.
            /// </summary>
            public DateTime lastLoginDate;  //最終ログイン日時
            public bool locked;  //アカウントロック true or false
        }

        //ハッシュタグ情報を格納する構造体:ChannelHashTag.xml
        public struct HashTag
        {
            public uint sourceID;                   //固有ソースID
            public uint networkID;                  //固有ネットワークID
            public uint transportStreamID;          //トランスポートストリームID
            public uint serviceID;                  //サービスID
            public string sourceName;               //ソース名(ファイル名部分)

            public string broadcastingStation;   //放送事業名称（表示＆ソート用のチャンネルタグ名）
            public string defaultTag;            //デフォルトのチャンネルハッシュタグ
            public string presentTag;            //ユーザが指定したチャンネルハッシュタグ
                                                 //defaultTagで初期化され設定画面で任意に変更された値（defaultTagと同じでも、違っていてもよい）
            public bool enable;                  //有効／無効  true ... 有効 false ... 無効
            public ushort channelNo;                 //チャンネルナンバー

            /// <summary>
            /// Resolved by GetHashTag2FromID; 0 means no link and makes that method return an entry
            /// whose hashTag2ID is 0.
            /// </summary>
            public uint channelTag2ID;      //ハッシュタグ２テーブルの紐付けID

            /// <summary>
            /// Ignores the instance it is called on and returns a field-by-field copy of baseHash.
            /// Every field is a value type or an immutable string, so the copy shares nothing
            /// mutable with its source.
            /// </summary>
            public HashTag ToCopy(HashTag baseHash)
            {
                return new HashTag()
                {
                    broadcastingStation = baseHash.broadcastingStation,
                    channelNo = baseHash.channelNo,
                    channelTag2ID = baseHash.channelTag2ID,
                    defaultTag = baseHash.defaultTag,
                    enable = baseHash.enable,
                    networkID = baseHash.networkID,
                    presentTag = baseHash.presentTag,
                    serviceID = baseHash.serviceID,
                    sourceID = baseHash.sourceID,
                    sourceName = baseHash.sourceName,
                    transportStreamID = baseHash.transportStreamID,
                };
            }
        }

        //ハッシュタグ情報を格納する構造体:ChannelHashTag2.xml
        public struct HashTag2
        {
            /// <summary>
            /// Key that GetHashTag2FromID searches for; the default file numbers entries from 1,
            /// which leaves 0 to mean none.
            /// </summary>
            public uint hashTag2ID;
            public string broadcastingStation;     //放送事業名称（HashTag.xmlのbroadcastingStationと同じ文字列）
            public string defaultTag;              //デフォルトのチャンネルハッシュタグ
            public string presentTag;              //ユーザが指定したチャンネルハッシュタグ
                                                   //defaultTagで初期化され設定画面で任意に変更された値（defaultTagと同じでも、違っていてもよい）
        }

        //設定情報を格納する構造体 ConfigData.xml
        public struct ConfigData
        {
            /// <summary>
            /// Save and CreateDefaultConfigFile write 0x00020001 (release 2, detail 1). A file
            /// without this element reads back as 0, which Load detects by testing the low 16 bits.
            /// </summary>
            public UInt64 version;                  //0xFFFF: Configデータの詳細バージョン
                                                    //0xFFFF0000: Configデータのリリースバージョン

            public int timeLineBackCountLive;       //タイムラインのTWAPの保持件数
            public int timeLineMaxCountLive;        //タイムラインのTWAPの保持件数
            /// <summary>
            /// Durations in this struct are stored as hours:minutes:seconds text such as 00:30:00,
            /// not as TimeSpan; of these, Load itself parses and corrects only
            /// reserveCheckInterval.
            /// </summary>
            public string timeLineBackTimeLive;     //タイムラインのTWAPの保持時間
            public string timeLineCheckIntervalFore; //タイムラインの規定間隔[時:分:秒]
            public string timeLineCheckIntervalBack; //タイムラインの規定間隔[時:分:秒]
            public string timeLineKeepTimeTS;       //タイムラインの保持時間(TS)
            public string timeLineTimerInterval;    //タイムライン取得のインターバル[時:分:秒]
            public string allChannelBackTime;       //全チャンネルの保持時間
            public string allChannelCheckInterval;  //全チャンネルの規定間隔[時:分:秒]
            /// <summary>
            /// Load raises anything shorter than RESERVECHECKINTERVAL_DEFAULT (00:15:00) to that
            /// value, so a stored 00:05:00 becomes 00:15:00.
            /// </summary>
            public string reserveCheckInterval;     //予約自動成否の規定間隔[時:分:秒]
            public string reserveTimerInterval;     //予約自動成否の監視間隔[時:分:秒]
            public int reserveBack;                 //予約自動成否の検索が可能な放送終了時間までを検索対象とする：指定データ以内の予約検索
            public int recommendBack;               //おすすめ番組の検索が可能な放送終了時間までを検索対象：指定データ以内の予約検索の最大取得件数

            /// <summary>
            /// Load replaces a stored 0 here with 1000, and a 0 in timeLineMaxCountTWM with 5000.
            /// </summary>
            public int timeLineMaxCountUI;          //UIの保持データ件数
            public int timeLineMaxCountTWM;         //TWMの保持データ件数

            public SaveEnable saveEnable;     //自動取得禁止／可否
            /// <summary>
            /// CreateDefaultConfigFile fills this with 16:00, 18:00 and 20:00, and sets isWakeTimes
            /// to false so these times start inactive.
            /// </summary>
            public List<DateTime> wakeTime;  //起床時刻設定
            public bool isWakeTimes;         //起床時刻によるEPG取得有効／無効

            /// <summary>
            /// Not set by the user: Load and Save both recompute it from whether the account list
            /// holds any entry.
            /// </summary>
            public bool isExistAcount;//アカウントが存在するか（AccountData.xmlの存在チェック用）
            public string previousAccount; //一つ前ログインアカウント

            /// <summary>
            /// Load replaces a stored 0 with REVISE_TIME_INTERVAL, 3000 ms.
            /// </summary>
            public int reviseTimeInterval; //受信中番組がない場合のジャンル判定間隔(msec)

            public int readTweetCountFromTime; //時刻からのツイート数
            public int readTweetMaxCountFromTime; //時刻からのツイート数
            public int readTweetBackCountFromTime; //時刻からのツイート数(後方含む)
            public int readTweetMaxBackCountFromTime; //時刻からのツイート数(後方含む)
            public int readTweetCountFromNextPrev; //前次に切り替えた時のツイート数

            public int timeLineSaveCount; //ツイートを保存する件数
            public int timeLineSaveInfoCount; //番組情報を保存する件数

            public bool japanOnly; //日本語のツイートのみ true 日本語のみ

            /// <summary>
            /// CreateDefaultConfigFile starts this at true; IsDisableReTweet reads it straight from
            /// memory.
            /// </summary>
            public bool DisableRetweet; //リツイートを許可しない true 許可しない

            /// <summary>
            /// Load switches all three tag displays on when the version's detail bits are 0,
            /// whatever values the file held.
            /// </summary>
            public bool visibleChannelTag;//チャンネルタグを表示 true 表示
            public bool visibleChannelTag2; //チャンネルタグ２を表示 true 表示
            public bool visibleThemeTag; //テーマ表示 true 表示

            public MoveSvFocusType moveSVFocusOnSceneJump; //ツイッター情報連動シーン選択時にSV画面にフォーカス移動するか

            public DisplayType dispActiveFrameOn2ft; //２画面区分表示時にフォーカス枠を表示するか

            /// <summary>
            /// Load resets 0 or a negative value to ALL_CHANNEL_CLIMAX_MAX_DEFAULT (100), and does
            /// the same for the graph width with the AppConst minimum.
            /// </summary>
            public int allChannelClimaxMax;                 //クライマックス通知本数
            public int allChannelClimaxGraphMinWidth;       //クライマックスグラフ最小幅
            public bool sortAllChannelByClimax;             //クライマックス順で並べ替え

            public bool climaxDetectEnable; //クライマックス検知　通知を行うかどうか true : 通知する
            public UseClimaxDetectCase useClimaxDetectCase; //いつクライマックス検知　通知を行うか
            public ClimaxDetectLevel climaxDetectLevel; //クライマックス判定レベル
            /// <summary>
            /// Replaced with the three default pairs whenever Load finds climaxDetectLevel unset,
            /// even if this list was present in the file.
            /// </summary>
            public List<ClimaxInfo> climaxInfoList;

            public bool notNotifyToday; //本日は通知しない場合 true 本日は通知しない
            public DateTime notNotifyTodayDate; //本日は通知しない場合の通知しない日付

            public string keyword; //絞り込みキーワード
            public LookType lookType; //視聴状態：未視聴/視聴済み/すべて
            public RecordDateType recDateType; //番組の時刻:1週間、4週間前、すべて
            public GenreType genreType; //ジャンル

            public bool irodoriSetting;          //iroDPF２のアプリバージョンアップで互換性がない場合のワークデータ保存領域
        }

        //ジャンルはピクチャーフレームのジャンル情報を必要なので定義追加
        public enum GenreType
        {
            /// <summary>
            /// Order matters: ToTwitterUIValue casts nibble + 1 into this enum, so News must stay 1
            /// and Welfare 12. Min and Max are aliases of All (0) and Others (13).
            /// </summary>
            All, //すべて
            News,//ニュース／報道
            Sports,//スポーツ
            Infomation,//情報
            Drama,//ドラマ
            Music,//音楽
            Variety,//バラエティ
            Movie,//映画
            Animation,//アニメ／特撮
            Culture,//教養／ドキュメンタリー
            Performance,//劇場／公演
            Hoby,//趣味／教育
            Welfare,//福祉
            Others,//その他

            Min = All,
            Max = Others,
        }

        public enum LookType
        {
            /// <summary>
            /// Min and Max alias the first and last names, 0 and 2; the same layout is used in
            /// RecordDateType.
            /// </summary>
            All,//すべて
            UnLook,//未視聴
            Looked,//視聴済み

            Min = All,
            Max = Looked,
        }

        public enum RecordDateType
        {
            All,//すべて
            Week,
            Month,

            Min = All,
            Max = Month,
        }

        //絞込みキーワードを格納する構造体 FilterData.xml
        public struct FilterData
        {
            /// <summary>
            /// CreateDefaultFilterFile starts both lists empty but not null; the filter file is
            /// per-user and has no timestamp reload.
            /// </summary>
            public List<string> keyword; //キーワード
            public List<string> account; //アカウント
        }

        //テーマタグを格納する構造体
        public struct RecordTagInfo
        {
            public string broadcastingStation; 	 // 放送事業名称
            public string hashTag; 				 // ハッシュタグ
            public HashTag2 hashTag2;            //　局タグ
            public List<TagHistory> tagList; 	 // 絞込みのタグ履歴を使用する
        }

        //テーマタグ履歴情報を格納する構造体 TagHistoryData.xml
        public struct TagHistory
        {
            /// <summary>
            /// AddTagHistoryData sets this only on the tags of the latest input and clears it on
            /// every older entry; GetTagHistoryData(ref string, ...) joins the names of flagged
            /// entries.
            /// </summary>
            public bool useFlag; //使用中フラグ(UI入力欄にデータがある状態)：recFlagと連動してAND検索、ORへの切り替えを実施する
            /// <summary>
            /// Kept through AddTagHistoryData even when the tag is typed again, spares the entry
            /// from the 100-entry cap, and ChangeRecTagHistoryData limits the flagged set, joined
            /// with spaces, to 140 characters.
            /// </summary>
            public bool recFlag; //録画タグ検索に使用するフラグ（絞り込みに使用）
            /// <summary>
            /// Load sorts the history by this value, newest first; AddTagHistoryData gives all tags
            /// of one input the same value and uses that exact equality to find them.
            /// </summary>
            public DateTime lastUseDate; //最終更新日時
            public string themeTag; //テーマタグ名
        }

        // ファイルが格納されているフォルダパスを格納する
        protected struct SettingFilePath
        {
            /// <summary>
            /// One path per settings file, so the backup and default folders mirror the main
            /// folder's file names one for one.
            /// </summary>
            public string fontData;
            public string filterData;
            public string accountData;
            public string hashTagData;
            public string hashTag2Data;
            public string configData;
            public string tagHistoryData;
        }

        /// <summary>
        /// Like the other zero-filled defaults in this group, this value seeds
        /// CreateDefaultConfigFile and replaces a stored 0 in Load.
        /// </summary>
        public const int REVISE_TIME_INTERVAL = 3000; //3sec
        public const int TWEET_LINE_MAX_UI_DEFAULT = 1000; //1ch分のUIの保持件数
        public const int TWEET_LINE_MAX_TW_DEFAULT = 5000; //1ch分のTWMの保持件数

        /// <summary>
        /// These two also serve both roles: starting values in CreateDefaultConfigFile and
        /// replacements for a stored 0 in Load.
        /// </summary>
        public const int RESERVE_BACK_DEFAULT = 7;
        public const int RECOMMEND_BACK_DEFAULT = 7;

        public const int TIMELINEBACKCOUNTLIVE_DEFAULT = 200; //TWAPの保持件数
        public const int TIMELINEMAXCOUNTLIVE_DEFAULT = 200; //ライブの最大保持件数
        /// <summary>
        /// Text defaults in hours:minutes:seconds form, copied verbatim into ConfigData by
        /// CreateDefaultConfigFile.
        /// </summary>
        public const string TIMELINEBACKTIMELIVE_DEFAULT = "00:30:00"; //三十分（ツイッター情報データ取得可能開始時間）

        public const string TIMELINECHECKINTERVALFORE_DEFAULT = "00:00:30"; //前方の番組毎のツイートの規定間隔
        public const string TIMELINECHECKINTERVALBACK_DEFAULT = "00:01:00"; //後方の番組毎のツイートの規定間隔

        public const string TIMELINEKEEPTIMETS_DEFAULT = "00:90:00"; //タイムラインの保持時間(TS)
        public const string TIMELINETIMERINTERVAL_DEFAULT = "00:00:10"; //タイムライン取得のインターバル
        public const string ALLCHANNELBACKTIME_DEFAULT = "00:05:00"; //全チャンネルの保持時間
        public const string ALLCHANNELCHECKINTERVAL_DEFAULT = "00:05:00"; //全チャンネルの規定間隔
        public const string RESERVECHECKINTERVAL_DEFAULT = "00:15:00";//予約自動成否の規定間隔[時:分:秒]
        public const string RESERVETIMERINTERVAL_DEFAULT = "00:01:00";//予約自動成否の監視間隔[時:分:秒]

        public const int READ_TWEET_COUNT_FROM_NEXTPREV_DEFAULT = 50; //前次ボタンから読み込む分TLの件数
        public const int READ_TWEET_COUNT_FROM_TIME_DEFAULT = 150; //時刻からTLの件数
        public const int READ_TWEET_MAXCOUNT_FROM_TIME_DEFAULT = 150; //時刻から読み込む最大分TLの件数
        public const int READ_TWEET_COUNT_FROM_TIME_BACK_MARGIN_DEFAULT = 50; //時刻から読み込む時のマージンTLの件数
        public const int READ_TWEET_MAXBACKCOUNT_FROM_TIME_BACK_MARGIN_DEFAULT = 50; //時刻から読み込む最大時のマージンTLの件数

        public const int TIMELINE_SAVE_COUNT_DEFAULT = 50; //ツイートを保存する件数
        public const int TIMELINE_SAVEINFO_COUNT_DEFAULT = 12000; //番組情報を保存する件数

        public const int SEARCHAPIPAGEMAXMAXID = 1;
        public const int SEARCHAPIPAGEMAXRECORD = 2;
        public const int SEARCHAPIPAGEMAXLIVE = 1;
        public const int SEARCHAPIPAGEMAXSTART = 10;
        public const int SEARCHAPIPAGEMAXMAXID_ALLCHANNEL = 1;
        public const int SEARCHAPIPAGEMAX_ALLCHANNEL = 10;
        public const int SEARCHAPIPAGEMAX_ALLCHANNELWITHREC = 2;
        public const int SEARCHAPIQUERYMAX = 400;
        /// <summary>
        /// A version value is release &lt;&lt; 16 | detail; with release 2 and detail 1 that is
        /// 0x00020001, while NO_VERSION (0) is what a file without the element yields.
        /// </summary>
        public const uint CONFIGDATA_NO_VERSION = 0x00000000;
        public const uint CONFIGDATA_RELEASE_VER_0001 = 0x00000001;
        public const uint CONFIGDATA_RELEASE_VER_0002 = 0x00000002;
        public const uint CONFIGDATA_DETAIL_VER_0001 = 0x00000001;
        /// <summary>
        /// Save and CreateDefaultConfigFile compose the version from RELEASE_VER_0002 and
        /// DETAIL_VER_0001, which equal these current values.
        /// </summary>
        public const uint CONFIGDATA_RELEASE_VER_CURRENT = 0x00000002;
        public const uint CONFIGDATA_DETAIL_VER_CURRENT = 0x00000001;

        public const MoveSvFocusType MOVE_SV_FOCUS_ON_SCENE_JUMP_DEFAULT = MoveSvFocusType.NoMoveFocus;
        public const DisplayType DISP_ACTIVE_FRAME_ON_2FT_DEFAULT = DisplayType.Display;

        /// <summary>
        /// The constructor prefixes VIEW_DATA and FILTER_DATA with the user name, giving each user
        /// a separate file; the other names are shared by all users of the folder.
        /// </summary>
        private const string VIEW_DATA = "ViewData.xml";
        private const string FILTER_DATA = "FilterData.xml";
        private const string ACCOUNT_DATA = "AccountData.xml";
        private const string HASH_TAG_DATA = "HashTagData.xml";
        private const string CONFIG_DATA = "ConfigData.xml";
        private const string TAG_HISTORY_DATA = "TagHistoryData.xml";
        private const string HASH_TAG_DATA2 = "HashTagData2.xml";

        /// <summary>
        /// This file and ViewHashTagData.xml are written by their own methods; Load, Save, BackUp
        /// and the restore logic do not touch them.
        /// </summary>
        private const string RANK_CH_DATA = "RankChannelData.xml";

        // インスタンス
        private static SettingInfo obj;

        // BigMidSmall
        private FontSize mFontSize;

        // 絞り込みキーワード
        private FilterData mFilterData;

        // アカウント情報
        private List<AccountData> mAccountData;

        // ハッシュタグ情報
        private List<HashTag> mHashTag;

        // 設定情報格納用
        private ConfigData mConfigData;

        // テーマタグ履歴情報格納用
        private List<TagHistory> mTagHistoryData;

        private List<HashTag2> mHashTag2;

        /// <summary>
        /// Main-folder paths built once by the constructor; Load, Save, BackUp and the getters'
        /// timestamp checks all address the same seven files through them.
        /// </summary>
        private string fontFilePath;
        private string filterFilePath;
        private string accountFilePath;
        private string hashFilePath;
        private string configFilePath;
        private string tagHistoryFilePath;
        private string hashFile2Path;

        // 更新日時
        private DateTime TimeStampAccount = DateTime.MinValue;
        /// <summary>
        /// Last-write times taken after Load or Save. Getters compare them with the file's current
        /// write time and call Load on any difference. MinValue never equals a real file time, so
        /// the first such getter call triggers a Load.
        /// </summary>
        private DateTime TimeStampHash = DateTime.MinValue;
        private DateTime TimeStampConfig = DateTime.MinValue;
        private DateTime TimeStampHash2 = DateTime.MinValue;
        private DateTime TimeStampTagHistory = DateTime.MinValue;

        private string mAppDataDir = string.Empty;
        private string mLocalApplicationDir = String.Empty;
        private string mAppDataBackupDir = string.Empty;
        private string mAppDataDefaultDir = string.Empty;

        //ファイルバックアップ用
        private SettingFilePath mBackUpFilePath;
        /// <summary>
        /// Fallback copies under the default folder. RestoreFile copies from here only when no
        /// backup exists and, unlike a backup, leaves the source in place for later restores.
        /// </summary>
        private SettingFilePath mDefaultFilePath;

        // 直近のロード情報保持用
        private static LoadStatus mLoadStatus;

        // 非排他制御でデータを処理するデータ項目の操作時の排他制御処理Mutex
        private Mutex mSettingFileMutex;

        private List<HashTag> mOutLogHashTag = new List<HashTag>();

        /// <summary>
        /// Reads a static field, so the value is the result of the most recent Load made through
        /// any instance in this process.
        /// </summary>
        public LoadStatus LastLoadStatus
        {
            get { return mLoadStatus; }
        }

        #region 構築／破棄＆初期化（Construction / Destruction & Initialize）

        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected SettingInfo()
        {
            // A named mutex is shared by every process that opens the same name. Load, Save,
            // BackUp and the rank and view-hash savers therefore exclude each other across
            // processes, not only threads; false means the constructor does not take ownership.
            this.mSettingFileMutex = new Mutex(false, "TwitterAP For SmartVision Data Access");

            // Every settings file lives under this folder; mLocalApplicationDir is built the same
            // way but is only exposed through LocalAppDataFolder.
            mAppDataDir = twitterAPforSV.Common.CommonProc.CmnAppData() + "\\CALTETIX\\TwitterAPforSV";
            mLocalApplicationDir = twitterAPforSV.Common.CommonProc.LocalAppData() + "\\CALTETIX\\TwitterAPforSV";

            // BackUp writes copies here, and RestoreFile prefers them over the default copies.
            mAppDataBackupDir = Path.Combine(mAppDataDir, "BackUp");

            string dirName = Path.GetDirectoryName(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
            string userName = new System.IO.DirectoryInfo(dirName).Name;

            //ファイル生成時にユーザ名付きにして作成する
            fontFilePath = Path.Combine(mAppDataDir, userName + "_" + VIEW_DATA);
            filterFilePath = Path.Combine(mAppDataDir, userName + "_" + FILTER_DATA);
            accountFilePath = Path.Combine(mAppDataDir, ACCOUNT_DATA);
            hashFilePath = Path.Combine(mAppDataDir, HASH_TAG_DATA);
            configFilePath = Path.Combine(mAppDataDir, CONFIG_DATA);
            tagHistoryFilePath = Path.Combine(mAppDataDir, TAG_HISTORY_DATA);
            hashFile2Path = Path.Combine(mAppDataDir, HASH_TAG_DATA2);

            // Backup paths reuse the same file names, including the user prefix, so each main file
            // has exactly one backup counterpart.
            mBackUpFilePath.fontData = Path.Combine(mAppDataBackupDir, userName + "_" + VIEW_DATA);
            mBackUpFilePath.filterData = Path.Combine(mAppDataBackupDir, userName + "_" + FILTER_DATA);
            mBackUpFilePath.accountData = Path.Combine(mAppDataBackupDir, ACCOUNT_DATA);
            mBackUpFilePath.hashTagData = Path.Combine(mAppDataBackupDir, HASH_TAG_DATA);
            mBackUpFilePath.configData = Path.Combine(mAppDataBackupDir, CONFIG_DATA);
            mBackUpFilePath.tagHistoryData = Path.Combine(mAppDataBackupDir, TAG_HISTORY_DATA);
            mBackUpFilePath.hashTag2Data = Path.Combine(mAppDataBackupDir, HASH_TAG_DATA2);

            // Default copies sit in a subfolder named default inside the main folder.
            mAppDataDefaultDir = Path.Combine(mAppDataDir, "default");

            mDefaultFilePath.fontData = Path.Combine(mAppDataDefaultDir, userName + "_" + VIEW_DATA);
            mDefaultFilePath.filterData = Path.Combine(mAppDataDefaultDir, userName + "_" + FILTER_DATA);
            mDefaultFilePath.accountData = Path.Combine(mAppDataDefaultDir, ACCOUNT_DATA);
            mDefaultFilePath.hashTagData = Path.Combine(mAppDataDefaultDir, HASH_TAG_DATA);
            mDefaultFilePath.configData = Path.Combine(mAppDataDefaultDir, CONFIG_DATA);
            mDefaultFilePath.tagHistoryData = Path.Combine(mAppDataDefaultDir, TAG_HISTORY_DATA);
            mDefaultFilePath.hashTag2Data = Path.Combine(mAppDataDefaultDir, HASH_TAG_DATA2);
        }

        /// <summary>
        /// Creates the single instance on first call. The constructor only builds paths and the
        /// mutex, so Load must still run before the data means anything. If construction throws,
        /// the error is logged, obj stays null and null is returned, so a later call tries again.
        /// </summary>
        public static SettingInfo GetInstance()
        {
            if (obj == null)
            {
                try
                {
                    obj = new SettingInfo();
                }
                catch (Exception ex)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, "SettingInfo.GetInstance " + ex.ToString());
                }
            }
            return obj;
        }

        //フラグを返却する
        public bool IsTweetLangJapanOnly()
        {
            // Reads the in-memory config directly, without the timestamp check GetConfigData
            // makes, so it reflects the last Load or SetConfigData.
            return mConfigData.japanOnly;
        }
        //フラグを返却する
        public bool IsDisableReTweet()
        {
            return mConfigData.DisableRetweet;
        }

        public string AppDataFolder
        {
            get { return (mAppDataDir); }
        }

        public string LocalAppDataFolder
        {
            get { return (mLocalApplicationDir); }
        }
        #endregion //構築／破棄＆初期化（Construction / Destruction & Initialize）

        #region 情報取得・設定メソッド（Public Methods）
        /// <summary>
        /// 設定情報読み込み
        /// </summary>
        /// <returns>正常／異常</returns>
        public AppConst.ErrCode Load()
        {
            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "---------------設定読み込み開始--------------");

            AppConst.ErrCode ret = AppConst.ErrCode.NoError;
            FileStream fs = null;
            FileStream fs2 = null;
            FileStream fs3 = null;
            FileStream fs4 = null;
            FileStream fs5 = null;
            FileStream fs6 = null;
            FileStream fs7 = null;

            // Assumed successful until a step below changes it; the finally block refreshes the
            // timestamps only when this is not ErrorDeserialize.
            mLoadStatus = LoadStatus.Success;
            try
            {
                //LogOut
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "○○○SettingInfo.Load() Mutex獲得>>>>>>");
                // Held for the whole load, including restores and the creation of default files,
                // and released in the finally block whatever happens.
                this.mSettingFileMutex.WaitOne();
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "○○○SettingInfo.Load() Mutex獲得▼▼▼");
                //リストア及び新規追加対応のため、必ず新規作成する
                FileInfo FileGetData = new FileInfo(configFilePath);
                // Each of the seven files goes through the same two steps. RestoreFile replaces a
                // missing or empty file from the backup, or else from the default copy, and
                // refreshes FileGetData; a file still missing or empty is written with built-in
                // defaults.
                RestoreFile(false, configFilePath, mBackUpFilePath.configData, mDefaultFilePath.configData, ref FileGetData);
                // Uses the FileGetData that RestoreFile refreshed. The CreateDefault* methods also
                // set the matching in-memory field, which the deserialization below then
                // overwrites with the same content.
                if (!File.Exists(configFilePath) || FileGetData.Length == 0)
                {
                    //新規作成
                    CreateDefaultConfigFile(configFilePath);
                }
                FileGetData = new FileInfo(hashFilePath);
                RestoreFile(false, hashFilePath, mBackUpFilePath.hashTagData, mDefaultFilePath.hashTagData, ref FileGetData);
                if (!File.Exists(hashFilePath) || FileGetData.Length == 0)
                {
                    //新規作成
                    CreateDefaultHashFile(hashFilePath);
                }
                FileGetData = new FileInfo(accountFilePath);
                RestoreFile(false, accountFilePath, mBackUpFilePath.accountData, mDefaultFilePath.accountData, ref FileGetData);
                if (!File.Exists(accountFilePath) || FileGetData.Length == 0)
                {
                    //新規作成
                    CreateDefaultAccountFile(accountFilePath);
                }
                FileGetData = new FileInfo(fontFilePath);
                RestoreFile(false, fontFilePath, mBackUpFilePath.fontData, mDefaultFilePath.fontData, ref FileGetData);
                if (!File.Exists(fontFilePath) || FileGetData.Length == 0)
                {
                    //新規作成
                    CreateDefaultFontFile(fontFilePath);
                }
                FileGetData = new FileInfo(filterFilePath);
                RestoreFile(false, filterFilePath, mBackUpFilePath.filterData, mDefaultFilePath.filterData, ref FileGetData);
                if (!File.Exists(filterFilePath) || FileGetData.Length == 0)
                {
                    //新規作成
                    CreateDefaultFilterFile(filterFilePath);
                }
                FileGetData = new FileInfo(tagHistoryFilePath);
                RestoreFile(false, tagHistoryFilePath, mBackUpFilePath.tagHistoryData, mDefaultFilePath.tagHistoryData, ref FileGetData);
                if (!File.Exists(tagHistoryFilePath) || FileGetData.Length == 0)
                {
                    //新規作成
                    CreateDefaultTagHistoryFile(tagHistoryFilePath);
                }
                FileGetData = new FileInfo(hashFile2Path);
                RestoreFile(false, hashFile2Path, mBackUpFilePath.hashTag2Data, mDefaultFilePath.hashTag2Data, ref FileGetData);
                if (!File.Exists(hashFile2Path) || FileGetData.Length == 0)
                {
                    //新規作成
                    CreateDefaultHash2File(hashFile2Path);
                }
                // All seven streams are opened before any deserialization, read-only with
                // FileShare.None, so no other open of these files succeeds until the finally block
                // closes them.
                XmlSerializer sr1 = new XmlSerializer(typeof(FontSize));
                fs = new FileStream(fontFilePath, FileMode.Open, FileAccess.Read,FileShare.None);
                XmlSerializer sr2 = new XmlSerializer(typeof(FilterData));
                fs2 = new FileStream(filterFilePath, FileMode.Open, FileAccess.Read, FileShare.None);
                XmlSerializer sr3 = new XmlSerializer(typeof(List<AccountData>));
                fs3 = new FileStream(accountFilePath, FileMode.Open, FileAccess.Read, FileShare.None);
                XmlSerializer sr4 = new XmlSerializer(typeof(List<HashTag>));
                fs4 = new FileStream(hashFilePath, FileMode.Open, FileAccess.Read, FileShare.None);
                XmlSerializer sr5 = new XmlSerializer(typeof(ConfigData));
                fs5 = new FileStream(configFilePath, FileMode.Open, FileAccess.Read, FileShare.None);
                XmlSerializer sr6 = new XmlSerializer(typeof(List<TagHistory>));
                fs6 = new FileStream(tagHistoryFilePath, FileMode.Open, FileAccess.Read, FileShare.None);
                XmlSerializer sr7 = new XmlSerializer(typeof(List<HashTag2>));
                fs7 = new FileStream(hashFile2Path, FileMode.Open, FileAccess.Read, FileShare.None);

                // Records whether any file failed; every file is still attempted, so each broken
                // one is restored in the same pass.
                bool isDeserializeErr = false;
                object so = null;

                // DeserializeRestore returns null after a failed parse and has already closed the
                // stream and restored the file; the matching field then keeps whatever it held
                // before.
                so = DeserializeRestore(sr1, fs, mBackUpFilePath.fontData, mDefaultFilePath.fontData);
                isDeserializeErr = so == null ? true : isDeserializeErr;
                if (so != null)
                {
                    this.mFontSize = (FontSize)so;
                }

                so = DeserializeRestore(sr2, fs2, mBackUpFilePath.filterData, mDefaultFilePath.filterData);
                isDeserializeErr = so == null ? true : isDeserializeErr;
                if (so != null)
                {
                    this.mFilterData = (FilterData)so;
                }

                so = DeserializeRestore(sr3, fs3, mBackUpFilePath.accountData, mDefaultFilePath.accountData);
                isDeserializeErr = so == null ? true : isDeserializeErr;
                if (so != null)
                {
                    this.mAccountData = (List<AccountData>)so;
                }
                so = DeserializeRestore(sr4, fs4, mBackUpFilePath.hashTagData, mDefaultFilePath.hashTagData);
                isDeserializeErr = so == null ? true : isDeserializeErr;
                if (so != null)
                {
                    this.mHashTag = (List<HashTag>)so;
                }
                so = DeserializeRestore(sr5, fs5, mBackUpFilePath.configData, mDefaultFilePath.configData);
                isDeserializeErr = so == null ? true : isDeserializeErr;
                if (so != null)
                {
                    this.mConfigData = (ConfigData)so;
                }
                so = DeserializeRestore(sr6, fs6, mBackUpFilePath.tagHistoryData, mDefaultFilePath.tagHistoryData);
                isDeserializeErr = so == null ? true : isDeserializeErr;
                if (so != null)
                {
                    this.mTagHistoryData = (List<TagHistory>)so;
                }
                so = DeserializeRestore(sr7, fs7, mBackUpFilePath.hashTag2Data, mDefaultFilePath.hashTag2Data);
                isDeserializeErr = so == null ? true : isDeserializeErr;
                if (so != null)
                {
                    this.mHashTag2 = (List<HashTag2>)so;
                }

                // Returns Err0004 before the fix-ups below run; fields whose files failed keep
                // their earlier values, and the others hold what was just read.
                if (isDeserializeErr)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".Load() 逆シリアライズ化に失敗したため、終了(ファイル復元済み）");
                    mLoadStatus = LoadStatus.ErrorDeserialize;
                    return AppConst.ErrCode.Err0004;
                }

                // Passing the arguments in reverse order gives a descending sort: entries used at
                // 10:00 and 12:00 end up with the 12:00 one first.
                this.mTagHistoryData.Sort(
                    delegate(TagHistory tag1, TagHistory tag2)
                    {
                        return DateTime.Compare(tag2.lastUseDate, tag1.lastUseDate);
                    }
                    );

                // A numeric element absent from the file deserializes as 0; each check below
                // replaces such a 0 with its default, so a file that lacks the field still gets a
                // usable value.
                if (this.mConfigData.reviseTimeInterval == 0)
                {
                    this.mConfigData.reviseTimeInterval = REVISE_TIME_INTERVAL;//デフォルト値で初期化
                }

                if (this.mConfigData.timeLineMaxCountUI == 0)
                {
                    this.mConfigData.timeLineMaxCountUI = TWEET_LINE_MAX_UI_DEFAULT;//デフォルト値で初期化
                }

                if (this.mConfigData.timeLineMaxCountTWM == 0)
                {
                    this.mConfigData.timeLineMaxCountTWM = TWEET_LINE_MAX_TW_DEFAULT;//デフォルト値で初期化
                }
                if (mConfigData.reserveBack == 0)
                {
                    mConfigData.reserveBack = RESERVE_BACK_DEFAULT;
                }
                if (mConfigData.recommendBack == 0)
                {
                    mConfigData.recommendBack = RECOMMEND_BACK_DEFAULT;
                }
                if (mConfigData.readTweetCountFromTime == 0)
                {
                    mConfigData.readTweetCountFromTime = READ_TWEET_COUNT_FROM_TIME_DEFAULT;
                }
                if (mConfigData.readTweetMaxCountFromTime == 0)
                {
                    mConfigData.readTweetMaxCountFromTime = READ_TWEET_MAXCOUNT_FROM_TIME_DEFAULT;
                }
                if (mConfigData.readTweetBackCountFromTime == 0)
                {
                    mConfigData.readTweetBackCountFromTime = READ_TWEET_COUNT_FROM_TIME_BACK_MARGIN_DEFAULT;
                }
                if (mConfigData.readTweetMaxBackCountFromTime == 0)
                {
                    mConfigData.readTweetMaxBackCountFromTime = READ_TWEET_MAXBACKCOUNT_FROM_TIME_BACK_MARGIN_DEFAULT;
                }
                if (mConfigData.readTweetCountFromNextPrev == 0)
                {
                    mConfigData.readTweetCountFromNextPrev = READ_TWEET_COUNT_FROM_NEXTPREV_DEFAULT;
                }
                if (mConfigData.timeLineSaveCount == 0)
                {
                    mConfigData.timeLineSaveCount = TIMELINE_SAVE_COUNT_DEFAULT;
                }
                if (mConfigData.timeLineSaveInfoCount == 0)
                {
                    mConfigData.timeLineSaveInfoCount = TIMELINE_SAVEINFO_COUNT_DEFAULT;
                }
                // Enum fields follow the same rule: UnDefined is the zero value, so an absent
                // element is replaced with the declared default.
                if (mConfigData.moveSVFocusOnSceneJump == MoveSvFocusType.UnDefined)
                {
                    mConfigData.moveSVFocusOnSceneJump = MOVE_SV_FOCUS_ON_SCENE_JUMP_DEFAULT;
                }
                if (mConfigData.dispActiveFrameOn2ft == DisplayType.UnDefined)
                {
                    mConfigData.dispActiveFrameOn2ft = DISP_ACTIVE_FRAME_ON_2FT_DEFAULT;
                }
                // Recomputed from the loaded list rather than trusted from the file, so it always
                // matches the account file just read.
                if (this.mAccountData.Count > 0)
                {
                    //アカウント存在有り
                    this.mConfigData.isExistAcount = true;
                }
                else
                {
                    //アカウント存在無し
                    this.mConfigData.isExistAcount = false;
                }
                // Only the detail bits are tested: 0x00020001 & 0xffff is 1 and keeps the stored
                // flags, while a file with no version element gives 0, and all three tag displays
                // are switched on.
                if ((this.mConfigData.version & 0xffff) == 0)
                {
                    this.mConfigData.visibleChannelTag = true;
                    this.mConfigData.visibleThemeTag = true;
                    this.mConfigData.visibleChannelTag2 = true;
                }

                // The test is <= 0 rather than == 0, so negative stored values are replaced as
                // well.
                if (this.mConfigData.allChannelClimaxMax <= 0)
                {
                    this.mConfigData.allChannelClimaxMax = ALL_CHANNEL_CLIMAX_MAX_DEFAULT;//デフォルト値
                }

                if (this.mConfigData.allChannelClimaxGraphMinWidth <= 0)
                {
                    this.mConfigData.allChannelClimaxGraphMinWidth = AppConst.CHANNEL_TWEET_CLIMAX_GRAPH_MINWIDTH;//デフォルト値
                }

                // An unset level means the climax settings were never stored. The level, its
                // threshold list, the enable flag and the when-to-notify case are reset together;
                // a stored level of 1 to 3 leaves all four as read.
                if ((int)this.mConfigData.climaxDetectLevel <= 0)
                {
                    this.mConfigData.climaxDetectLevel = CLIMAX_DETECT_LEVEL_DEFAULT;//デフォルト値
                    this.mConfigData.climaxInfoList =
                        new List<ClimaxInfo>()
                        {
                            new SettingInfo.ClimaxInfo() {climaxDetectPercntage = 30, climaxDetectCount = 100},
                            new SettingInfo.ClimaxInfo() {climaxDetectPercntage = CLIMAX_DETECT_PERCNTAGE_DEFAULT, climaxDetectCount = CLIMAX_DETECT_COUNT_DEFAULT},
                            new SettingInfo.ClimaxInfo() {climaxDetectPercntage = 70, climaxDetectCount = 300},
                        };

                    this.mConfigData.climaxDetectEnable = CLIMAX_DETECT_ENABLE_DEFAULT;
                    this.mConfigData.useClimaxDetectCase = USE_CLIMAX_DETEC_CASE_DEFAULT;
                }

                // Enforces a floor rather than a default: any stored interval shorter than
                // 00:15:00 is raised to it, and longer ones are kept.
                if(CommonProc.ConvHMSToTimeSpan(mConfigData.reserveCheckInterval) < CommonProc.ConvHMSToTimeSpan(RESERVECHECKINTERVAL_DEFAULT))
                {
                    mConfigData.reserveCheckInterval = RESERVECHECKINTERVAL_DEFAULT;
                }

                OutLogHashTag("Load");
            }
            catch (Exception ex)
            {
                // Any exception in the try block, including a failed restore, default creation or
                // stream open, ends here with Err0004 and Error status, and the fix-ups after that
                // point are skipped.
                ret = AppConst.ErrCode.Err0004;
                mLoadStatus = LoadStatus.Error;
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".Load()で例外発生をchatchしました。  " + ex.ToString());
            }
            finally
            {
                try
                {
                    // A stream already closed by DeserializeRestore after a failure is closed
                    // again here; Close on a closed FileStream does nothing.
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    if (fs2 != null)
                    {
                        fs2.Close();
                    }
                    if (fs3 != null)
                    {
                        fs3.Close();
                    }
                    if (fs4 != null)
                    {
                        fs4.Close();
                    }
                    if (fs5 != null)
                    {
                        fs5.Close();
                    }
                    if (fs6 != null)
                    {
                        fs6.Close();
                    }
                    if (fs7 != null)
                    {
                        fs7.Close();
                    }
                    // Skipped after a deserialization failure, so the stored stamps no longer
                    // match the restored files, and the next getter that checks a timestamp calls
                    // Load again.
                    if (mLoadStatus != LoadStatus.ErrorDeserialize)
                    {
                        //リストア対象以外
                        TimeStampAccount = File.GetLastWriteTime(accountFilePath);
                        TimeStampHash = File.GetLastWriteTime(hashFilePath);
                        TimeStampConfig = File.GetLastWriteTime(configFilePath);
                        TimeStampTagHistory = File.GetLastWriteTime(tagHistoryFilePath);
                        TimeStampHash2 = File.GetLastWriteTime(hashFile2Path);
                    }

                    //LogOut
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "○○○SettingInfo.Load() Mutex解放▲▲▲");
                    // Released on every path out of Load, once the streams are closed and the
                    // stamps are taken.
                    this.mSettingFileMutex.ReleaseMutex();
                }
                catch (Exception ex2)
                {
                    ret = AppConst.ErrCode.Err0004;
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".Load()の例外処理内で例外をchatchしました。  " + ex2.ToString());
                    // Keeps a more specific earlier status; only Success is downgraded to Error.
                    mLoadStatus = mLoadStatus == LoadStatus.Success ? LoadStatus.Error : mLoadStatus;

                }
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "---------------設定読み込み終了--------------");
            }
            return ret;
        }

        /// <summary>
        /// 設定情報書き込み
        /// </summary>
        /// <returns>正常／異常</returns>
        public AppConst.ErrCode Save()
        {
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;
            FileStream fs = null;
            FileStream fs2 = null;
            FileStream fs3 = null;
            FileStream fs4 = null;
            FileStream fs5 = null;
            FileStream fs6 = null;
            FileStream fs7 = null;

            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "[IN ]SettingInfo.Save()");

            try
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "○○○SettingInfo.Save() Mutex獲得>>>>>>");
                // Held until the finally block, so a concurrent Load in any process cannot read a
                // file while it is half written.
                this.mSettingFileMutex.WaitOne();
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "○○○SettingInfo.Save() Mutex獲得▼▼▼");

                // Every file is opened for writing before any is truncated, so a missing or locked
                // file throws before any content changes. FileMode.Open needs the files to exist,
                // which a prior Load ensures.
                XmlSerializer s1 = new XmlSerializer(typeof(FontSize));
                fs = new FileStream(fontFilePath, FileMode.Open, FileAccess.Write,FileShare.None);

                XmlSerializer s2 = new XmlSerializer(typeof(FilterData));
                fs2 = new FileStream(filterFilePath, FileMode.Open, FileAccess.Write, FileShare.None);

                XmlSerializer s3 = new XmlSerializer(typeof(List<AccountData>));
                fs3 = new FileStream(accountFilePath, FileMode.Open, FileAccess.Write, FileShare.None);

                XmlSerializer s4 = new XmlSerializer(typeof(List<HashTag>));
                fs4 = new FileStream(hashFilePath, FileMode.Open, FileAccess.Write, FileShare.None);

                XmlSerializer s5 = new XmlSerializer(typeof(ConfigData));
                fs5 = new FileStream(configFilePath, FileMode.Open, FileAccess.Write, FileShare.None);

                XmlSerializer s6 = new XmlSerializer(typeof(List<TagHistory>));
                fs6 = new FileStream(tagHistoryFilePath, FileMode.Open, FileAccess.Write, FileShare.None);

                XmlSerializer s7 = new XmlSerializer(typeof(List<HashTag2>));
                fs7 = new FileStream(hashFile2Path, FileMode.Open, FileAccess.Write, FileShare.None);

                // Needed because FileMode.Open keeps the old bytes; without truncation, a shorter
                // XML document would leave the old tail after it and break the next Load.
                fs.SetLength(0);
                fs2.SetLength(0);
                fs3.SetLength(0);
                fs4.SetLength(0);
                fs5.SetLength(0);
                fs6.SetLength(0);
                fs7.SetLength(0);

                //バージョンセット
                this.mConfigData.version = CONFIGDATA_RELEASE_VER_0002 << 16 | CONFIGDATA_DETAIL_VER_0001 << 0;

                // Recomputed before serialization so the config file agrees with the account list
                // written next to it.
                if (this.mAccountData.Count > 0)
                {
                    //アカウント存在有り
                    this.mConfigData.isExistAcount = true;
                }
                else
                {
                    //アカウント存在無し
                    this.mConfigData.isExistAcount = false;
                }

                // If one serializer throws, the files after it stay truncated to zero length; the
                // next Load treats them as empty and restores or recreates them.
                s1.Serialize(fs, this.mFontSize);
                s2.Serialize(fs2, this.mFilterData);
                s3.Serialize(fs3, this.mAccountData);
                // An empty hash tag list is not written, which leaves the file at zero length;
                // Load then restores it from the backup or default copy, or recreates an empty
                // list. The second hash list below behaves the same.
                if (this.mHashTag.Count > 0)
                {
                    s4.Serialize(fs4, this.mHashTag);
                }
                s5.Serialize(fs5, this.mConfigData);
                s6.Serialize(fs6, this.mTagHistoryData);
                if (this.mHashTag2.Count > 0)
                {
                    s7.Serialize(fs7, this.mHashTag2);
                }

                OutLogHashTag("Save");
            }
            catch (Exception ex)
            {
                // Err0005 marks a write failure here, while Load reports Err0004.
                ret = AppConst.ErrCode.Err0005;

                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".Save()で例外発生をchatchしました。  " + ex.Message);
            }
            finally
            {
                try
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    if (fs2 != null)
                    {
                        fs2.Close();
                    }
                    if (fs3 != null)
                    {
                        fs3.Close();
                    }
                    if (fs4 != null)
                    {
                        fs4.Close();
                    }
                    if (fs5 != null)
                    {
                        fs5.Close();
                    }
                    if (fs6 != null)
                    {
                        fs6.Close();
                    }
                    if (fs7 != null)
                    {
                        fs7.Close();
                    }
                    // Stamps are taken after the streams are closed, so they match the final write
                    // time, and the getters do not reload this process's own save.
                    TimeStampAccount = File.GetLastWriteTime(accountFilePath);
                    TimeStampHash = File.GetLastWriteTime(hashFilePath);
                    TimeStampConfig = File.GetLastWriteTime(configFilePath);
                    TimeStampTagHistory = File.GetLastWriteTime(tagHistoryFilePath);
                    TimeStampHash2 = File.GetLastWriteTime(hashFile2Path);

                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "○○○SettingInfo.Save() Mutex解放▲▲▲");
                    this.mSettingFileMutex.ReleaseMutex();
                }
                catch(Exception ex)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".Saveの例外処理内 " + ex.ToString());
                }
            }

            return ret;
        }

        //表示チャンネルのハッシュタグ情報を保存する
        public AppConst.ErrCode SaveViewHashTag(List<HashTag> saveHashTag)
        {
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;
            FileStream fs = null;
            try
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "○○○SettingInfo.SaveViewHashTag() Mutex獲得>>>>>>");
                this.mSettingFileMutex.WaitOne();
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "○○○SettingInfo.SaveViewHashTag() Mutex獲得▼▼▼");

                // A separate file outside Load, BackUp and the restore logic; each call rewrites
                // it whole.
                string viewHashDataPath = Path.Combine(mAppDataDir, "ViewHashTagData.xml");

                XmlSerializer s1 = new XmlSerializer(typeof(List<HashTag>));

                FileInfo FileGetData = new FileInfo(viewHashDataPath);
                // FileMode.Create is used only for a missing or empty file; otherwise the existing
                // file is opened and then truncated below.
                if (!File.Exists(viewHashDataPath) || FileGetData.Length == 0)
                {
                    //ファイル無しのため作成
                    fs = new FileStream(viewHashDataPath, FileMode.Create);
                }
                else
                {
                    fs = new FileStream(viewHashDataPath, FileMode.Open, FileAccess.Write, FileShare.None);
                }

                fs.SetLength(0);

                // An empty list leaves the file at zero length, which the next call again treats
                // as missing.
                if (saveHashTag.Count > 0)
                {
                    s1.Serialize(fs, saveHashTag);
                }
            }
            catch (Exception ex)
            {
                ret = AppConst.ErrCode.Err0005;

                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".SaveViewHashTag()で例外発生をchatchしました。  " + ex.Message);
            }
            finally
            {
                try
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "○○○SettingInfo.SaveViewHashTag() Mutex解放▲▲▲");
                    this.mSettingFileMutex.ReleaseMutex();
                }
                catch (Exception ex)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".SaveViewHashTag " + ex.ToString());
                }
            }
            return ret;
        }


        /// <summary>
        /// ファイルのリストア
        /// </summary>
        /// <param name="resFile">リストア先</param>
        /// <param name="bkFile">バックアップ情報</param>
        /// <param name="deaultFile">デフォルト情報</param>
        /// <returns>処理結果</returns>
        public AppConst.ErrCode RestoreFile(bool isRestore, string resFile, string bkFile, string deaultFile, ref FileInfo resFI)
        {
            // Acts when the target is missing, empty, or isRestore forces it. A backup wins over
            // the default copy and is deleted once copied, so it is used only once. With neither
            // available, an existing target is deleted so the caller can recreate it. resFI is
            // refreshed so the caller's Length check sees the result.
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            try
            {
                // resFI.Length is read only when the file exists, because || stops at the first
                // true operand; Length on a missing file would throw.
                if (!File.Exists(resFile) || resFI.Length == 0 || isRestore)
                {
                    //ファイルなし
                    //容量ゼロのファイル

                    if (File.Exists(bkFile))
                    {
                        //バックアップファイルが存在する
                        twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, GetType().FullName + String.Format(".RestoreFile() バックアップから復元：{0},バックアップファイル：{1}[{2}]", resFile, bkFile, File.Exists(bkFile) ? "ファイル有り" : "ファイル無し"));

                        FileInfo fileData = new FileInfo(bkFile);
                        CopyFile(fileData, resFile);
                        // Deleting the backup means a second failure on the same file falls
                        // through to the default copy.
                        fileData.Delete();
                    }
                    else if (File.Exists(deaultFile))
                    {
                        twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, GetType().FullName + String.Format(".RestoreFile() デフォルトから復元：{0},デフォルトファイル：{1}[{2}]", resFile, deaultFile, File.Exists(deaultFile) ? "ファイル有り" : "ファイル無し"));

                        FileInfo resData = new FileInfo(deaultFile);
                        CopyFile(resData, resFile);
                    }
                    else if (File.Exists(resFile))
                    {
                        twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, GetType().FullName + String.Format(".RestoreFile() リストア不可、破損ファイル削除：{0}[{1}]", resFile, File.Exists(deaultFile) ? "ファイル有り" : "ファイル無し"));
                        // With no copy to restore from, the unreadable file is removed; Load's
                        // next step then writes built-in defaults in its place.
                        resFI.Delete();
                    }
                }
                //成功も失敗もファイルセットの更新を実施
                resFI = new FileInfo(resFile);
            }
            catch (Exception ex)
            {
                // On an exception resFI is not refreshed, and the caller still holds the FileInfo
                // it passed in.
                ret = AppConst.ErrCode.Err0005;
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".RestoreFile()の例外処理内で例外をchatchしました。  " + ex.ToString());
            }

            return ret;
        }

        /// <summary>
        /// ファイルのバックアップ
        /// 
        /// バックアップ情報はBackUpディレクトリに格納する
        /// </summary>
        /// <returns>処理結果</returns>
        public AppConst.ErrCode BackUp()
        {
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            try
            {
                this.mSettingFileMutex.WaitOne();
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "○○○SettingInfo.BackUp() Mutex獲得▼▼▼");
                FileInfo FileSaveData = null;

                // FileInfo.CopyTo fails when the target folder does not exist, so the folder is
                // created first.
                if (!Directory.Exists(mAppDataBackupDir))
                {
                    //ディレクトリが存在しないので作成する
                    Directory.CreateDirectory(mAppDataBackupDir);
                }

                // CopyFile skips files that do not exist, which leaves any older backup of them in
                // place, and overwrites backups that do exist.
                FileSaveData = new FileInfo(fontFilePath);
                CopyFile(FileSaveData, mBackUpFilePath.fontData);

                FileSaveData = new FileInfo(filterFilePath);
                CopyFile(FileSaveData, mBackUpFilePath.filterData);

                FileSaveData = new FileInfo(accountFilePath);
                CopyFile(FileSaveData, mBackUpFilePath.accountData);

                FileSaveData = new FileInfo(hashFilePath);
                CopyFile(FileSaveData, mBackUpFilePath.hashTagData);

                FileSaveData = new FileInfo(configFilePath);
                CopyFile(FileSaveData, mBackUpFilePath.configData);

                FileSaveData = new FileInfo(tagHistoryFilePath);
                CopyFile(FileSaveData, mBackUpFilePath.tagHistoryData);

                FileSaveData = new FileInfo(hashFile2Path);
                CopyFile(FileSaveData, mBackUpFilePath.hashTag2Data);

            }
            catch (Exception ex)
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".BackUp() " + ex.ToString());
                ret = AppConst.ErrCode.Err0005;
            }
            finally
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "○○○SettingInfo.BackUp() Mutex解放▲▲▲");
                // Unlike Load and Save, this release sits in the finally block without its own
                // try.
                this.mSettingFileMutex.ReleaseMutex();
            }

            return ret;
        }

        public void CopyFile(FileInfo fInfo, string fileName)
        {
            // Does nothing when the source is missing; the true argument lets CopyTo overwrite an
            // existing destination.
            if (fInfo.Exists)
            {
                fInfo.CopyTo(fileName, true);
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, GetType().FullName + ".CopyFile() " + String.Format("コピーしたファイル：{0}", fileName));
            }
        }

        /// <summary>
        /// デシリアライズ
        /// </summary>
        /// <param name="sr">デシリアライズに使用するシリアライザ</param>
        /// <param name="fs">デシリアライズ元となるXMLファイルへのファイルストリーム</param>
        /// <param name="bkFile">バックアップファイル</param>
        /// <param name="deaultFile">デフォルトファイル</param>
        /// <returns>処理結果</returns>
        public object DeserializeRestore(XmlSerializer sr, FileStream fs, string bkFile, string deaultFile)
        {
            // Stays null when Deserialize throws, which is how Load detects a failed file.
            object ret = null;

            try
            {
                ret = sr.Deserialize(fs);
            }
            catch (Exception ex)
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + String.Format(".Deserialize() file={0}\r\n{1}", fs.Name, ex.ToString()));
            }
            finally
            {
                // The stream is closed first because it was opened with FileShare.None, and
                // RestoreFile must be able to overwrite or delete the same file.
                if (ret == null)
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }

                    FileInfo FileGetData = new FileInfo(fs.Name);
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Debug, String.Format("    file.Length={0}", FileGetData.Length));
                    // isRestore is true, so the file is replaced even though it exists and is not
                    // empty; the caller still receives null, and the restored content is read on a
                    // later Load.
                    RestoreFile(true, fs.Name, bkFile, deaultFile, ref FileGetData);
                }
            }

            return ret;
        }

        //rankChDataを永続化の処理　ファイル内容を全部更新する
        public AppConst.ErrCode SaveRankChannelData(RankChannelData chData)
        {
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;
            FileStream fs = null;

            try
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "○○○SettingInfo.SaveRankChannelData() Mutex獲得>>>>>>");
                this.mSettingFileMutex.WaitOne();
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "○○○SettingInfo.SaveRankChannelData() Mutex獲得▼▼▼");

                string rankChDataPath = Path.Combine(mAppDataDir, RANK_CH_DATA);

                XmlSerializer s1 = new XmlSerializer(typeof(RankChannelData));

                FileInfo FileGetData = new FileInfo(rankChDataPath);
                // As in SaveViewHashTag, the file is created when missing or empty and otherwise
                // opened and truncated, so each save replaces the whole content.
                if (!File.Exists(rankChDataPath) || FileGetData.Length == 0)
                {
                    //ファイル無しのため作成
                    fs = new FileStream(rankChDataPath, FileMode.Create);
                }
                else
                {
                    fs = new FileStream(rankChDataPath, FileMode.Open, FileAccess.Write, FileShare.None);
                }

                fs.SetLength(0);

                // chData is a struct passed by value, so the new time goes only into this copy and
                // the file; the caller's value is unchanged.
                chData.update = DateTime.Now; //更新日時取得
                s1.Serialize(fs, chData);
            }
            catch (Exception ex)
            {
                ret = AppConst.ErrCode.Err0005;
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".SaveRankChannelData()で例外発生をcatchしました。  " + ex.Message);
            }
            finally
            {
                try
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "○○○SettingInfo.SaveRankChannelData() Mutex解放▲▲▲");
                    this.mSettingFileMutex.ReleaseMutex();
                }
                catch (Exception ex)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".SaveRankChannelData " + ex.ToString());
                }
            }
            return ret;
        }

        public AppConst.ErrCode InitRankChannelFile(RankState state = RankState.Stanby)
        {
            // Writes an empty ranking with the given state, Stanby by default, and a total of 0;
            // SaveRankChannelData stamps the update time.
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            RankChannelData chData = new RankChannelData();
            chData.state = state;
            chData.totalTweetCnt = 0;
            chData.rankChList = new List<RankChannelInfo>();

            ret = SaveRankChannelData(chData);

            return ret;
        }

        /// <summary>
        /// 指定したメンバを取得
        /// </summary>
        /// <param name="fontsize"></param>
        public void GetFontSize(ref FontSize fontsize)
        {
            // No timestamp check: font and filter values come from memory as of the last Load or
            // setter call.
            fontsize = this.mFontSize;
        }

        /// <summary>
        /// 指定したメンバを取得
        /// </summary>
        /// <param name="accountData"></param>
        public void GetAccount(ref List<AccountData> accountData)
        {
            // A change to the account file reloads every file, not only accounts. Load's return
            // value is ignored, so after a failed reload the list returned is whatever memory
            // holds.
            DateTime dt = File.GetLastWriteTime(accountFilePath);

            if (TimeStampAccount != dt)
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, GetType().FullName + ".GetAccount() :設定情報リロード");
                this.Load();
            }

            if (mAccountData != null)
            {
                // Hands out the stored list itself, so changes the caller makes to it change the
                // stored data; when the field is null, the caller's variable is left as passed.
                accountData = this.mAccountData;
            }
        }

        /// <summary>
        /// 指定したメンバを取得
        /// </summary>
        /// <param name="hashTag"></param>
        public void GetHashTag(ref List<HashTag> hashTag)
        {
            // Same pattern as GetAccount: a changed hash tag file triggers a full Load, then the
            // stored list itself is handed out.
            DateTime dt = File.GetLastWriteTime(hashFilePath);

            if (TimeStampHash != dt)
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, GetType().FullName + ".GetHashTag() :設定情報リロード");
                this.Load();
            }

            if (mHashTag != null)
            {
                hashTag = this.mHashTag;
            }
        }

        /// <summary>
        /// 指定したメンバを取得
        /// </summary>
        /// <param name="hashTag2"></param>
        public void GetHashTag2(ref List<HashTag2> hashTag2)
        {
            // Same reload-then-share pattern, keyed on the second hash tag file's write time.
            DateTime dt = File.GetLastWriteTime(hashFile2Path);

            if (TimeStampHash2 != dt)
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, GetType().FullName + ".GetHashTag2() :設定情報リロード");
                this.Load();
            }

            if (mHashTag2 != null)
            {
                hashTag2 = this.mHashTag2;
            }
        }

        public HashTag2 GetHashTag2FromID(UInt32 id)
        {
            HashTag2 hashTag2 = new HashTag2();

            List<HashTag2> list = new List<HashTag2>();

            this.GetHashTag2(ref list);

            // Starts from an entry with ID 0 and null strings. Id 0 skips the search, and an id
            // with no match also returns this entry, so hashTag2ID == 0 means none.
            hashTag2 = new HashTag2() {
                hashTag2ID = 0
            };

            if (id != 0)
            {
                // Takes the first entry with a matching ID; the list comes from GetHashTag2, so a
                // changed file is reloaded before the search.
                foreach (HashTag2 item in list)
                {
                    if (item.hashTag2ID == id)
                    {
                        hashTag2 = item;
                        break;
                    }
                }
            }

            return hashTag2;
        }

        /// <summary>
        /// 指定したメンバを取得
        /// </summary>
        /// <param name="filterData"></param>
        public void GetFilterData(ref FilterData filterData)
        {
            filterData = this.mFilterData;
        }

        /// <summary>
        /// 指定したメンバを取得
        /// </summary>
        /// <param name="configData"></param>
        public void GetConfigData(ref ConfigData configData)
        {
            // Unlike the list getters, this returns a copy of the struct; its wakeTime and
            // climaxInfoList still refer to the same list objects as the stored config.
            DateTime dt = File.GetLastWriteTime(configFilePath);

            if (TimeStampConfig != dt)
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, GetType().FullName + ".GetConfigData() :設定情報リロード");
                this.Load();
            }
            configData = this.mConfigData;
        }

        /// <summary>
        /// 指定したメンバを取得
        /// </summary>
        /// <param name="tagHistoryData"></param>
        public void GetTagHistoryData(ref List<TagHistory> tagHistoryData)
        {
            // Reloads when the tag history file changed; after Load the list is sorted newest
            // first.
            DateTime dt = File.GetLastWriteTime(tagHistoryFilePath);

            if (TimeStampTagHistory != dt)
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, GetType().FullName + ".GetTagHistoryData() :テーマタグ履歴情報リロード");
                this.Load();
            }

            if (mTagHistoryData != null)
            {
                tagHistoryData = this.mTagHistoryData;
            }
        }

        /// <summary>
        /// 指定したメンバを取得
        /// </summary>
        /// <param name="useTag"></param>
        /// <param name="tagHistoryData"></param>
        public void GetTagHistoryData(ref string useTag, ref List<TagHistory> tagHistoryData)
        {
            // A null list means read the stored history, with its reload check; a non-null list is
            // read as given.
            useTag = String.Empty;

            if (tagHistoryData == null)
            {
                this.GetTagHistoryData(ref tagHistoryData);
            }

            // Walks from the end; since Load keeps the list newest first, flagged tags come out
            // oldest first. Flags on entries 0 (x) and 2 (z) give "z x" once the trailing space is
            // trimmed.
            for (int i = tagHistoryData.Count - 1; i >= 0; i--)
            {
                if (tagHistoryData[i].useFlag == true)
                {
                    useTag = useTag + tagHistoryData[i].themeTag + " ";
                }
            }
            useTag = useTag.TrimEnd();
        }

        /// <summary>
        /// 指定したメンバを取得
        /// </summary>
        /// <param name="tagList"></param>
        /// <returns>無し</returns>
        public void GetRecordTagData(ref List<string> tagList)
        {
            // Always returns a new list holding the themeTag of each recFlag entry, in history
            // order.
            tagList = new List<string>();

            List<TagHistory> tagHistoryData = new List<TagHistory>();

            this.GetTagHistoryData(ref tagHistoryData);

            foreach (TagHistory tag in tagHistoryData)
            {
                if (tag.recFlag == true)
                {
                    tagList.Add(tag.themeTag);
                }
            }
        }

        /// <summary>
        /// 指定したメンバを設定
        /// </summary>
        /// <param name="fontSize"></param>
        public void SetFontSize(ref FontSize fontSize)
        {
            // Setters change memory only; nothing reaches disk until Save, which writes all seven
            // files.
            this.mFontSize = fontSize;
        }

        /// <summary>
        /// 指定したメンバを設定
        /// </summary>
        /// <param name="accountData"></param>
        public void SetAccount(ref List<AccountData> accountData)
        {
            // Stores the caller's list itself and sorts it in place, so the caller sees the new
            // order too; a null list is stored as null and not sorted.
            this.mAccountData = accountData;

            if (this.mAccountData == null)
            {
                return;
            }

            // Sorts by lastLoginDate, newest first, only when there are at least two entries; an
            // exception from the sort is swallowed and the order stays as it was.
            if (this.mAccountData.Count > 1)
            {
                try
                {
                    this.mAccountData.Sort(
                        delegate(AccountData data1, AccountData data2)
                        {
                            return DateTime.Compare(data2.lastLoginDate, data1.lastLoginDate);
                        }
                        );
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 指定したメンバを設定
        /// </summary>
        /// <param name="hashTag"></param>
        public void SetHashTag(ref List<HashTag> hashTag)
        {
            // Replaces the stored hash tag list with the caller's list; Save later skips writing
            // it when it is empty.
            this.mHashTag = hashTag;

            OutLogHashTag("SetHashTag");
        }

        private void OutLogHashTag(string method)
        {
        }

        /// <summary>
        /// 指定したメンバを設定
        /// </summary>
        /// <param name="hashTag2"></param>
        public void SetHashTag2(ref List<HashTag2> hashTag2)
        {
            this.mHashTag2 = hashTag2;
        }

        /// <summary>
        /// 指定したメンバを設定
        /// </summary>
        /// <param name="filterData"></param>
        public void SetFilterData(ref FilterData filterData)
        {
            this.mFilterData = filterData;
        }

        /// <summary>
        /// 指定したメンバを設定
        /// </summary>
        /// <param name="configData"></param>
        public void SetConfigData(ref ConfigData configData)
        {
            this.mConfigData = configData;
        }

        /// <summary>
        /// 指定したメンバを設定
        /// </summary>
        /// <param name="tagHistoryData"></param>
        public void SetTagHistoryData(ref List<TagHistory> tagHistoryData)
        {
            this.mTagHistoryData = tagHistoryData;
        }

        /// <summary>
        /// 指定したメンバを設定
        /// </summary>
        /// <param name="tagText"></param>
        public void AddTagHistoryData(string tagText)
        {
            // Null asks the overload to start from the stored history instead of a caller-supplied
            // list.
            List<SettingInfo.TagHistory> tagHistoryData = null;

            this.AddTagHistoryData(tagText, ref tagHistoryData);
        }

        /// <summary>
        /// 指定したメンバを設定
        /// </summary>
        /// <param name="tagText"></param>
        /// <param name="tagHistoryData"></param>
        public void AddTagHistoryData(string tagText, ref List<TagHistory> tagHistoryData)
        {
            try
            {
                // Splits on both the ASCII space and the ideographic space U+3000, dropping empty
                // pieces, so runs of spaces produce no empty tags.
                string[] separator = { " ", "\u3000" }; // 半角／全角スペースで分割
                string[] tagList = tagText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                List<TagHistory> newTagHistoryData = new List<TagHistory>();
                 List<TagHistory> tagHistoryInfo = new List<TagHistory>();

                if (tagHistoryData == null)
                {
                    this.GetTagHistoryData(ref tagHistoryInfo);
                }
                else
                {
                    tagHistoryInfo = tagHistoryData;
                }

                // One timestamp is shared by every tag of this input; the merge loop below uses
                // exact equality with it to tell the new entries from the old ones.
                DateTime dt = DateTime.Now;
                TagHistory history;

                // Walks the input from last to first and skips case-insensitive duplicates of a
                // tag already taken. Input "a b A" yields A then b: the later spelling is kept,
                // and entries are in reverse input order.
                for (int i = tagList.Length - 1; i >= 0; i--)
                {
                    history = new TagHistory();
                    history.useFlag = true;
                    history.lastUseDate = dt;
                    history.themeTag = tagList[i];

                    bool isNew = true;
                    foreach (TagHistory newHistory in newTagHistoryData)
                    {
                        if (history.themeTag.ToUpper() == newHistory.themeTag.ToUpper())
                        {
                            isNew = false;
                        }
                    }

                    if (isNew == true)
                    {
                        newTagHistoryData.Add(history);
                    }
                }

                // Each old entry loses useFlag. A case-insensitive match with a new entry is
                // folded into it, keeping the new spelling and time but the old recFlag, and the
                // old entry is dropped; unmatched old entries follow the new ones in their
                // previous order.
                for (int i = 0; i < tagHistoryInfo.Count; i++)
                {
                    history = new TagHistory();
                    history = tagHistoryInfo[i];
                    history.useFlag = false;

                    bool isNew = true;

                    for (int j = 0; j < newTagHistoryData.Count; j++)
                    {
                        // New entries sit at the front with time dt, so the scan stops at the
                        // first entry with another time, and entries appended from the old history
                        // are not compared.
                        if (newTagHistoryData[j].lastUseDate.CompareTo(dt) != 0)
                        {
                            break;
                        }

                        if (history.themeTag.ToUpper() == newTagHistoryData[j].themeTag.ToUpper())
                        {
                            bool recFlag = history.recFlag;

                            history = newTagHistoryData[j];
                            history.recFlag = recFlag;

                            newTagHistoryData[j] = history;
                            isNew = false;
                            break;
                        }
                    }

                    if (isNew == true)
                    {
                        newTagHistoryData.Add(history);
                    }
                }

                // Caps the history at 100 entries. It removes
                // entries from the end, which are the oldest, and skips any with recFlag set. With
                // 103 entries and the last three unrecorded, those three go. Recorded entries are
                // never removed, so the count can stay above 100 when too few unrecorded entries
                // exist.
                if (newTagHistoryData.Count > 100)
                {
                    TagHistory remHistory = new TagHistory();

                    for (int i = newTagHistoryData.Count - 1; i >= 0; i--)
                    {
                        if (newTagHistoryData[i].recFlag != true)
                        {
                            remHistory = newTagHistoryData[i];
                            newTagHistoryData.Remove(remHistory);
                            if (newTagHistoryData.Count <= 100)
                            {
                                break;
                            }
                        }
                    }
                }

                // Replaces the stored history and returns it through tagHistoryData; if an
                // exception occurs earlier, both are left unchanged and the error is only logged.
                this.mTagHistoryData = newTagHistoryData;
                tagHistoryData = mTagHistoryData;
            }
            catch (Exception e)
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".AddTagHistoryData() 例外発生 " + e.ToString());
            }
        }

        /// <summary>
        /// 指定したメンバを設定
        /// </summary>
        /// <param name="tagData"></param>
        /// <param name="recUse"></param>
        /// <returns>正常／異常</returns>
        public bool ChangeRecTagHistoryData(ref TagHistory tagData, bool recUse)
        {
            try
            {
                // With no loaded history there is nothing to update, and false is returned before
                // tagData is touched.
                if (this.mTagHistoryData == null)
                {
                    return false;
                }

                // tagData is a ref parameter, so the caller's recFlag changes even when the method
                // later returns false.
                tagData.recFlag = recUse;

                string tag = String.Empty;
                int index = -1;

                // Matching is exact and case-sensitive here, unlike AddTagHistoryData. Clearing
                // the flag updates the first match and returns at once; setting it remembers the
                // last match and collects every other flagged tag.
                for (int i = 0; i < this.mTagHistoryData.Count; i++)
                {
                    if (this.mTagHistoryData[i].themeTag == tagData.themeTag)
                    {
                        if (recUse != true)
                        {
                            this.mTagHistoryData[i] = tagData;
                            return true;
                        }
                        else
                        {
                            index = i;
                        }
                    }
                    else
                    {
                        if (this.mTagHistoryData[i].recFlag == true)
                        {
                            if (recUse == true)
                            {
                                tag = tag + this.mTagHistoryData[i].themeTag + " ";
                            }
                        }
                    }
                }

                // A tag not found in the history cannot be flagged, so false is returned and
                // nothing is stored.
                if (index < 0)
                {
                    return false;
                }

                // The candidate set is the other flagged tags plus this one joined by spaces: with
                // "ab" and "cd" flagged and "ef" added, the text is "ab cd ef", 8 characters. Over
                // 140 returns false, leaving the stored history unchanged.
                tag += tagData.themeTag;

                if (tag.Length > 140)
                {
                    return false;
                }

                this.mTagHistoryData[index] = tagData;
            }
            catch (Exception e)
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".ChangeRecTagHistoryData() 例外発生 " + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 指定したメンバを設定
        /// </summary>
        /// <param name="loginAccount"></param>
        /// <param name="stAccount"></param>
        /// <param name="accountSetting"></param>
        /// <returns>無し</returns>
        public void SetUserLoginDate(String loginAccount, ref AccountData stAccount, ref List<AccountData> accountSetting)
        {
            try
            {
                //最終ログイン日時を格納
                accountSetting = new List<SettingInfo.AccountData>();
                // GetAccount hands back the stored list, so the element updated below is written
                // into the stored data directly; SetAccount then re-sorts it so this account comes
                // first. Nothing is saved to disk here.
                SettingInfo.GetInstance().GetAccount(ref accountSetting);

                for (int i = 0; i < accountSetting.Count; i++)
                {
                    // Takes the first exact screenName match; with no match, neither the list nor
                    // stAccount changes.
                    if (accountSetting[i].screenName.Equals(loginAccount))
                    {
                        stAccount = accountSetting[i];
                        stAccount.lastLoginDate = DateTime.Now;
                        accountSetting[i] = stAccount;
                        SettingInfo.GetInstance().SetAccount(ref accountSetting);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, ".SetUserLoginDate() 例外発生" + ex.ToString());
            }
        }
        public bool GetirodoriSetting()
        {
            return mConfigData.irodoriSetting;
        }
        public void SetirodoriSetting(bool irodori)
        {
            mConfigData.irodoriSetting = irodori;
        }

        #region 内部メソッド（Private Methods）
        #region 設定情報
        /// <summary>
        /// 設定ファイルをデフォルト値で作成する
        /// </summary>
        /// <param name="configFilePath">設定ファイルパス</param>
        /// <returns>処理結果</returns>
        private AppConst.ErrCode CreateDefaultConfigFile(string configFilePath)
        {
            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "CreateDefaultConfigFile()");

            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            // The same 0x00020001 version Save writes, so a freshly created file passes Load's
            // version check and keeps the tag display flags as written below.
            mConfigData.version = CONFIGDATA_RELEASE_VER_0002 << 16 | CONFIGDATA_DETAIL_VER_0001 << 0;
            mConfigData.timeLineBackCountLive = TIMELINEBACKCOUNTLIVE_DEFAULT;
            mConfigData.timeLineMaxCountLive = TIMELINEMAXCOUNTLIVE_DEFAULT;
            mConfigData.timeLineBackTimeLive = TIMELINEBACKTIMELIVE_DEFAULT;
            mConfigData.timeLineCheckIntervalFore = TIMELINECHECKINTERVALFORE_DEFAULT;
            mConfigData.timeLineCheckIntervalBack = TIMELINECHECKINTERVALBACK_DEFAULT;
            mConfigData.timeLineKeepTimeTS = TIMELINEKEEPTIMETS_DEFAULT;
            mConfigData.timeLineTimerInterval = TIMELINETIMERINTERVAL_DEFAULT;
            mConfigData.allChannelBackTime = ALLCHANNELBACKTIME_DEFAULT;
            mConfigData.allChannelCheckInterval = ALLCHANNELCHECKINTERVAL_DEFAULT;
            mConfigData.reserveCheckInterval = RESERVECHECKINTERVAL_DEFAULT;
            mConfigData.reserveTimerInterval = RESERVETIMERINTERVAL_DEFAULT;
            mConfigData.saveEnable = SaveEnable.ENABLE;
            mConfigData.isWakeTimes = false;
            // DateTime.Parse with only a time fills in today's date, so the stored values carry
            // the creation date alongside the times.
            mConfigData.wakeTime = new List<DateTime>() {DateTime.Parse("16:00"),DateTime.Parse("18:00"),DateTime.Parse("20:00")};
            mConfigData.isExistAcount = false;
            mConfigData.previousAccount = String.Empty;
            mConfigData.reviseTimeInterval = REVISE_TIME_INTERVAL;
            mConfigData.timeLineMaxCountUI = TWEET_LINE_MAX_UI_DEFAULT;
            mConfigData.timeLineMaxCountTWM = TWEET_LINE_MAX_TW_DEFAULT;
            mConfigData.reserveBack = RESERVE_BACK_DEFAULT;
            mConfigData.recommendBack = RECOMMEND_BACK_DEFAULT;
            mConfigData.readTweetCountFromTime = READ_TWEET_COUNT_FROM_TIME_DEFAULT;
            mConfigData.readTweetMaxCountFromTime = READ_TWEET_MAXCOUNT_FROM_TIME_DEFAULT;
            mConfigData.readTweetBackCountFromTime = READ_TWEET_COUNT_FROM_TIME_BACK_MARGIN_DEFAULT;
            mConfigData.readTweetMaxBackCountFromTime = READ_TWEET_MAXBACKCOUNT_FROM_TIME_BACK_MARGIN_DEFAULT;
            mConfigData.readTweetCountFromNextPrev = READ_TWEET_COUNT_FROM_NEXTPREV_DEFAULT;
            mConfigData.timeLineSaveCount = TIMELINE_SAVE_COUNT_DEFAULT;
            mConfigData.timeLineSaveInfoCount = TIMELINE_SAVEINFO_COUNT_DEFAULT;
            mConfigData.japanOnly = false;
            mConfigData.DisableRetweet = true;
            mConfigData.visibleChannelTag = true;
            mConfigData.visibleThemeTag = true;
            mConfigData.visibleChannelTag2 = true;
            mConfigData.moveSVFocusOnSceneJump = MOVE_SV_FOCUS_ON_SCENE_JUMP_DEFAULT;
            mConfigData.dispActiveFrameOn2ft = DISP_ACTIVE_FRAME_ON_2FT_DEFAULT;

            mConfigData.allChannelClimaxMax = ALL_CHANNEL_CLIMAX_MAX_DEFAULT;
            mConfigData.allChannelClimaxGraphMinWidth = AppConst.CHANNEL_TWEET_CLIMAX_GRAPH_MINWIDTH;
            mConfigData.sortAllChannelByClimax = false;

            mConfigData.climaxDetectEnable = CLIMAX_DETECT_ENABLE_DEFAULT;
            mConfigData.useClimaxDetectCase = USE_CLIMAX_DETEC_CASE_DEFAULT;
            mConfigData.climaxDetectLevel = CLIMAX_DETECT_LEVEL_DEFAULT;
            mConfigData.notNotifyToday = false;
            mConfigData.notNotifyTodayDate = DateTime.MinValue;
            mConfigData.climaxInfoList =
                new List<ClimaxInfo>()
                {
                    new SettingInfo.ClimaxInfo() {climaxDetectPercntage = 30, climaxDetectCount = 100},
                    new SettingInfo.ClimaxInfo() {climaxDetectPercntage = CLIMAX_DETECT_PERCNTAGE_DEFAULT, climaxDetectCount = CLIMAX_DETECT_COUNT_DEFAULT},
                    new SettingInfo.ClimaxInfo() {climaxDetectPercntage = 70, climaxDetectCount = 300},
                };

            mConfigData.keyword = string.Empty;
            mConfigData.lookType = LookType.All;
            mConfigData.recDateType = RecordDateType.All;
            mConfigData.genreType = GenreType.All;
            mConfigData.irodoriSetting = false;

            // Creates the settings folder on first run; the call does nothing when the folder
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(configFilePath));

            XmlSerializer sr = new XmlSerializer(typeof(ConfigData));
            // Opened outside the try, so a failure to create the file propagates to Load's catch;
            // a serialization failure instead returns Err0001, which Load does not check.
            FileStream fs = new FileStream(configFilePath, FileMode.Create);

            try
            {
                sr.Serialize(fs, mConfigData);
            }
            catch (Exception)
            {
                ret = AppConst.ErrCode.Err0001;
            }
            finally
            {
                try
                {
                    fs.Close();
                }
                catch (Exception ex)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".CreateDefaultConfigFile" + ex.ToString());
                }
            }
            return ret;
        }

        /// <summary>
        /// ハッシュタグファイルをデフォルト値で作成する
        /// </summary>
        /// <param name="hashFilePath">ハッシュタグファイル</param>
        /// <returns>処理結果</returns>
        private AppConst.ErrCode CreateDefaultHashFile(string hashFilePath)
        {
            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "CreateDefaultHashFile()");

            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            // An empty list is written, so the hash tag data starts with no channels.
            mHashTag = new List<HashTag>();

            Directory.CreateDirectory(Path.GetDirectoryName(hashFilePath));

            XmlSerializer sr = new XmlSerializer(typeof(List<HashTag>));
            FileStream fs = new FileStream(hashFilePath, FileMode.Create);

            try
            {
                sr.Serialize(fs, mHashTag);
            }
            catch (Exception)
            {
                ret = AppConst.ErrCode.Err0001;
            }
            finally
            {
                try
                {
                    fs.Close();
                }
                catch (Exception ex)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".CreateDefaultHashFile " + ex.ToString());
                }
            }

            return ret;
        }

        private AppConst.ErrCode CreateDefaultHash2File(string hashFile2Path)
        {
            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "CreateDefaultHash2File()");

            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            // Seeds five broadcaster entries with IDs 1 to 5, each with identical default and
            // present tags, so 0 stays free to mean no link.
            mHashTag2 = new List<HashTag2>();

            HashTag2 hash = new HashTag2()
            {
                hashTag2ID = 1,
                broadcastingStation = "日本テレビ",
                presentTag = "#ntv",
                defaultTag = "#ntv",
            }; mHashTag2.Add(hash);
            hash = new HashTag2()
            {
                hashTag2ID = 2,
                broadcastingStation = "テレビ朝日",
                presentTag = "#tvasahi",
                defaultTag = "#tvasahi",
            }; mHashTag2.Add(hash);
            hash = new HashTag2()
            {
                hashTag2ID = 3,
                broadcastingStation = "ＴＢＳ",
                presentTag = "#tbs",
                defaultTag = "#tbs",
            }; mHashTag2.Add(hash);
            hash = new HashTag2()
            {
                hashTag2ID = 4,
                broadcastingStation = "テレビ東京",
                presentTag = "#tvtokyo",
                defaultTag = "#tvtokyo",
            }; mHashTag2.Add(hash);
            hash = new HashTag2()
            {
                hashTag2ID = 5,
                broadcastingStation = "フジテレビ",
                presentTag = "#fujitv",
                defaultTag = "#fujitv",
            }; mHashTag2.Add(hash);

            Directory.CreateDirectory(Path.GetDirectoryName(hashFile2Path));

            XmlSerializer sr = new XmlSerializer(typeof(List<HashTag2>));
            FileStream fs = new FileStream(hashFile2Path, FileMode.Create);

            try
            {
                sr.Serialize(fs, mHashTag2);
            }
            catch (Exception)
            {
                ret = AppConst.ErrCode.Err0001;
            }
            finally
            {
                try
                {
                    fs.Close();
                }
                catch (Exception ex)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".CreateDefaultHash2File " + ex.ToString());
                }
            }

            return ret;
        }

        /// <summary>
        /// アカウントファイルをデフォルト値で作成する
        /// </summary>
        /// <param name="accountFilePath">アカウントファイル</param>
        /// <returns>処理結果</returns>
        private AppConst.ErrCode CreateDefaultAccountFile(string accountFilePath)
        {
            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "CreateDefaultAccountFile()");

            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            // An empty list is written, which makes Load set isExistAcount to false.
            mAccountData = new List<AccountData>();

            Directory.CreateDirectory(Path.GetDirectoryName(accountFilePath));

            XmlSerializer sr = new XmlSerializer(typeof(List<AccountData>));
            FileStream fs = new FileStream(accountFilePath, FileMode.Create);

            try
            {
                sr.Serialize(fs, mAccountData);
            }
            catch (Exception)
            {
                ret = AppConst.ErrCode.Err0001;
            }
            finally
            {
                try
                {
                    fs.Close();
                }
                catch (Exception ex)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".CreateDefaultAccountFile " + ex.ToString());
                }
            }
            return ret;
        }

        /// <summary>
        /// 文字サイズ（大中小情報）ファイルをデフォルト値で作成する
        /// </summary>
        /// <param name="fontFilePath">文字サイズ（大中小情報）ファイルパス</param>
        /// <returns>処理結果</returns>
        private AppConst.ErrCode CreateDefaultFontFile(string fontFilePath)
        {
            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "CreateDefaultFontFile()");

            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            // MIDIUM is the starting text size for a new user's view file.
            mFontSize = FontSize.MIDIUM;

            Directory.CreateDirectory(Path.GetDirectoryName(fontFilePath));

            XmlSerializer sr = new XmlSerializer(typeof(FontSize));
            FileStream fs = new FileStream(fontFilePath, FileMode.Create);

            try
            {
                sr.Serialize(fs, mFontSize);
            }
            catch (Exception)
            {
                ret = AppConst.ErrCode.Err0001;
            }
            finally
            {
                try
                {
                    fs.Close();
                }
                catch (Exception ex)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".CreateDefaultFontFile " + ex.ToString());
                }
            }
            return ret;
        }

        /// <summary>
        /// 絞り込みキーワードファイルをデフォルト値で作成する
        /// </summary>
        /// <param name="filterFilePath">絞り込みキーワードファイル</param>
        /// <returns>処理結果</returns>
        private AppConst.ErrCode CreateDefaultFilterFile(string filterFilePath)
        {
            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "CreateDefaultFilterFile()");

            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            // Only the two lists are set, both empty but not null, so code that reads them after
            // Load need not check for null.
            mFilterData.keyword = new List<string>();

            mFilterData.account = new List<string>();

            Directory.CreateDirectory(Path.GetDirectoryName(filterFilePath));

            XmlSerializer sr = new XmlSerializer(typeof(FilterData));
            FileStream fs = new FileStream(filterFilePath, FileMode.Create);

            try
            {
                sr.Serialize(fs, mFilterData);
            }
            catch (Exception)
            {
                ret = AppConst.ErrCode.Err0001;
            }
            finally
            {
                try
                {
                    fs.Close();
                }
                catch (Exception ex)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".CreateDefaultFilterFile " + ex.ToString());
                }
            }
            return ret;
        }
        #endregion //設定情報

        #region テーマタグ履歴
        /// <summary>
        /// テーマタグ履歴ファイルをデフォルト値で作成する
        /// </summary>
        /// <param name="tagHistoryFilePath">テーマタグ履歴ファイル</param>
        /// <returns>処理結果</returns>
        private AppConst.ErrCode CreateDefaultTagHistoryFile(string tagHistoryFilePath)
        {
            twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Info, "CreateDefaultTagHistoryFile()");

            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            // An empty history is written; AddTagHistoryData fills it as tags are entered.
            mTagHistoryData = new List<TagHistory>();

            Directory.CreateDirectory(Path.GetDirectoryName(tagHistoryFilePath));

            XmlSerializer sr = new XmlSerializer(typeof(List<TagHistory>));
            FileStream fs = new FileStream(tagHistoryFilePath, FileMode.Create);

            try
            {
                sr.Serialize(fs, mTagHistoryData);
            }
            catch (Exception)
            {
                ret = AppConst.ErrCode.Err0001;
            }
            finally
            {
                try
                {
                    fs.Close();
                }
                catch (Exception ex)
                {
                    twitterAPforSV.Common.AppLog.OutLog(twitterAPforSV.Common.AppLog.LogLevel.Error, GetType().FullName + ".CreateDefaultTagHistroyFile " + ex.ToString());
                }
            }
            return ret;
        }
        #endregion //テーマタグ履歴
        #endregion //内部メソッド（Private Methods）
        #endregion //情報取得・設定メソッド（Public Methods）

    }
}
