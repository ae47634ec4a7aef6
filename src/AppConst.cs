using System;
using System.Windows;
using System.Windows.Media;

namespace twitterAPforSV
{
    /// <summary>
    /// アプリケーションで使用する定数クラス
    /// </summary>
    public static class AppConst
    {
        /// <summary>
        /// コンシューマーキー(開発者がアプリ毎に発行。認証処理に使用)
        /// </summary>
        public const string CONSUMER_KEY = "YOUR_CONSUMER_KEY";

        /// <summary>
        /// コンシューマーシークレット(開発者がアプリ毎に発行。認証処理に使用)
        /// </summary>
        public const string CONSUMER_SECRET = "YOUR_CONSUMER_SECRET";

        /// <summary>
        /// [CY1.34Q(3.14)]コンシューマーキー
        /// </summary>
        public const string CONSUMER_KEY_CY134Q = "YOUR_CONSUMER_KEY_CY134Q";

        /// <summary>
        /// [CY1.34Q(3.14)]コンシューマーシークレット
        /// </summary>
        public const string CONSUMER_SECRET_CY134Q = "YOUR_CONSUMER_SECRET_CY134Q";

        /// <summary>
        /// [CY1.44Q(3.17)]コンシューマーキー
        /// </summary>
        public const string CONSUMER_KEY_CY144Q = "YOUR_CONSUMER_KEY_CY144Q";

        /// <summary>
        /// [CY1.44Q(3.17)]コンシューマーシークレット
        /// </summary>
        public const string CONSUMER_SECRET_CY144Q = "YOUR_CONSUMER_SECRET_CY144Q";

        /// <summary>
        /// アプリ フォルダ
        /// </summary>
        public const string APP_FOLDAR_NAME = @"CALTETIX\TwitterAPforSV";

        /// <summary>
        /// ログ フォルダ
        /// </summary>
        public const string APP_LOG_FOLDAR_NAME = "Log";

        /// <summary>
        /// 設定ファイルのバックアップ用フォルダ
        /// </summary>
        public const string APP_SETTING_BACKUP_FOLDAR_NAME = "BackUp";

        /// <summary>
        /// 設定ファイルのデフォルト値保存フォルダ
        /// </summary>
        public const string APP_SETTING_DEFAULT_FOLDAR_NAME = "default";

        #region mutex名

        /// <summary>
        /// TwitterAPのメインウィンドウ アクティヴ判定mutex名
        /// </summary>
        public const string MUTEX_TWITTERAP_WINDOW_ACTIVE = "TwitterAP For SmartVision ActiveWindow";

        /// <summary>
        /// 管理情報ファイル取得・更新mutex名
        /// </summary>
        public const string MUTEX_TWITTERAP_DATAFILE_ACCESS = "TwitterAP For SmartVision Data Access";

        /// <summary>
        /// 管理情報ファイル同期用mutex名
        /// </summary>
        public const string MUTEX_TWITTERAP_DATAFILE_SYNC = "TwitterAP For SmartVision Data Synchro";

        /// <summary>
        /// TwitterAPのウインドウを表示するためのmutex名
        /// </summary>
        public const string MUTEX_TWITTERAP_SHOW_WINDOW = "TwitterAP For SmartVision ShowWindow";

        #endregion

        /// <summary>
        /// Twitterの言語情報 (日本)
        /// </summary>
        public const string TWEET_LANG_JAPAN = "ja";

        /// <summary>
        /// ディスク容量エラー検出サイズ (Byte)
        /// </summary>
        public const long DISK_FULL_DETECT_SIZE = 
            1024L * // Byte -> KB
            1024L * // KB   -> MB
            100L;   // MB   -> 100MB

        /// <summary>
        /// ディスク容量エラー発生判定に要する時間（秒単位）
        /// </summary>
        public const int DISK_FULL_JUDGE_INTERVAL = 10;  // 10秒毎

        /// <summary>
        /// ディスク容量エラー発生判定時のリトライ回数
        /// </summary>
        public const int DISK_FULL_RETRY_COUNT = 3;      // 3回

        #region CY2以降の文字フォントサイズ

        /// <summary>
        /// 文字フォントサイズ BIG(10Ft＆高解像度)
        /// </summary>
        public const string FONT_SIZE_BIG_10FT_HIGH_RESOLUTION = "16pt";

        /// <summary>
        /// 文字フォントサイズ NORMAL(10Ft＆高解像度)
        /// </summary>
        public const string FONT_SIZE_NORMAL_10FT_HIGH_RESOLUTION = "13pt";

        /// <summary>
        /// 文字フォントサイズ SMALL(10Ft＆高解像度)
        /// </summary>
        public const string FONT_SIZE_SMALL_10FT_HIGH_RESOLUTION = "8pt";

        /// <summary>
        /// 文字フォントサイズ BIG(2Ft＆高解像度)
        /// </summary>
        public const string FONT_SIZE_BIG_2FT_HIGH_RESOLUTION = "13pt";

        /// <summary>
        /// 文字フォントサイズ NORMAL(2Ft＆高解像度)
        /// </summary>
        public const string FONT_SIZE_NORMAL_2FT_HIGH_RESOLUTION = "10pt";

        /// <summary>
        /// 文字フォントサイズ SMALL(2Ft＆高解像度)
        /// </summary>
        public const string FONT_SIZE_SMALL_2FT_HIGH_RESOLUTION = "8pt";

        /// <summary>
        /// 文字フォントサイズ BIG(10Ft＆低解像度)
        /// </summary>
        public const string FONT_SIZE_BIG_10FT_LOW_RESOLUTION = "12pt";

        /// <summary>
        /// 文字フォントサイズ NORMAL(10Ft＆低解像度)
        /// </summary>
        public const string FONT_SIZE_NORMAL_10FT_LOW_RESOLUTION = "10pt";

        /// <summary>
        /// 文字フォントサイズ SMALL(10Ft＆低解像度)
        /// </summary>
        public const string FONT_SIZE_SMALL_10FT_LOW_RESOLUTION = "8pt";

        /// <summary>
        /// 文字フォントサイズ BIG(2Ft＆低解像度)
        /// </summary>
        public const string FONT_SIZE_BIG_2FT_LOW_RESOLUTION = "12pt";

        /// <summary>
        /// 文字フォントサイズ NORMAL(2Ft＆低解像度)
        /// </summary>
        public const string FONT_SIZE_NORMAL_2FT_LOW_RESOLUTION = "10pt";

        /// <summary>
        /// 文字フォントサイズ SMALL(2Ft＆低解像度)
        /// </summary>
        public const string FONT_SIZE_SMALL_2FT_LOW_RESOLUTION = "8pt";

        #endregion

        #region Twitterコントロールの時刻表示形式

        /// <summary>
        /// 絶対時刻表示フォーマット (秒あり）
        /// </summary>
        public const string ABS_TIME_FORMAT_SEC = "yyyy年MM月dd日 HH:mm:ss";

        /// <summary>
        /// 絶対時刻表示フォーマット (秒なし）
        /// </summary>
        public const string ABS_TIME_FORMAT = "yyyy年MM月dd日 HH:mm";

        /// <summary>
        /// 相対時刻表示フォーマット（1分以内）
        /// </summary>
        public const string REL_TIME_FORMAT_SEC = "{0}秒";

        /// <summary>
        /// 相対時刻表示フォーマット（1分以上～1時間以内）
        /// </summary>
        public const string REL_TIME_FORMAT_MIN = "{0}分";

        /// <summary>
        /// 相対時刻表示フォーマット（1時間以上）
        /// </summary>
        public const string REL_TIME_FORMAT_HOUR = "{0}時間";

        /// <summary>
        /// 相対時刻表示フォーマット（日時表示への切り替え時）
        /// </summary>
        public const string REL_TIME_FORMAT_DATE = "MM月dd日";

        #endregion

        #region リモート予約のメッセージ表示
        // リモート予約で予約通知メッセージを未送信の場合のメッセージ
        public const string MSG_REMOTE_RESERVE_NONE                         = "次のリモート予約に該当する録画可能な番組はありませんでした。";
        #endregion

        #region つぶやき総数制限

        /// <summary>
        /// 最大表示件数
        /// </summary>
        public const int TWEET_DISP_COUNT_MAX = 200;

        /// <summary>
        /// 最大表示件数(録画映像再生中およびタイムシフト再生中)
        /// </summary>
        public const int TWEET_DISP_COUNT_MAX_PLAY_TIMESHIFT = 200;

        /// <summary>
        /// 最大表示期間(ライブ再生中）
        /// </summary>
        public const int TWEET_DISP_LIVE_OLD_TIME_MAX = 30;         // 30分

        /// <summary>
        /// 最大表示期間(タイムシフト再生中）
        /// </summary>
        public const int TWEET_DISP_TIMESHIFT_OLD_TIME_MAX = 90;    // 90分

        /// <summary>
        /// つぶやき文字数の最大値
        /// </summary>
        public const int TWEET_LENGTH_MAX = 140;

        /// <summary>
        /// Twitter認証時のPIN入力最大文字数
        /// </summary>
        public const int PASSWORD_LENGTH_MAX = 20;

        /// <summary>
        /// ハッシュタグの最大文字数(ハッシュ付き全形文字列)
        /// </summary>
        public const int HASHTAG_LENGTH_MAX = 60;

        /// <summary>
        /// 追加キーワードの最大文字数(全形文字列)
        /// </summary>
        public const int ADD_KEYWORD_LENGTH_MAX = 140;

        /// <summary>
        /// ミュートキーワードの最大文字数(全形文字列)
        /// </summary>
        public const int MUTE_KEYWORD_LENGTH_MAX = 140;

        /// <summary>
        /// ミュートスクリーンネームの最大文字数(半角文字列)
        /// </summary>
        public const int MUTE_ACOUNT_LENGTH_MAX = 20;
        #endregion

        #region 公式ページ/ユーザーページ/ツイートページURL

        /// <summary>
        /// Twitter公式ページURL
        /// </summary>
        public const string TWITTER_OFFICIAL_PAGE = "https://twitter.com/";

        /// <summary>
        /// Twitter「いいね♡」ページURL
        /// </summary>
        public const string TWITTER_FAVORITES_PAGE = "https://twitter.com/#!/{0}/favorites";

        /// <summary>
        /// Twitterユーザーページ URL
        /// </summary>
        public const string TWITTER_USER_PROFILE = "https://twitter.com/{0}";

        /// <summary>
        /// Twitter検索ページ URL
        /// </summary>
        public const string TWITTER_WEB_SEARCH = @"https://twitter.com/search?q={0}&src=hash";

        /// <summary>
        /// Twitterツイートページ URL
        /// </summary>
        public const string TWITTER_SHOW_TWEET = @"https://twitter.com/{0}/status/{1}";

        #endregion

        /// <summary>
        /// パスワードキー
        /// </summary>
        public const string PASSWORD_KEY = "YOUR_PASSWORD_KEY";

        /// <summary>
        /// つぶやき格納フォルダ
        /// </summary>
        public const string TWEET_FOLDER_NAME = @"twAPData";

        /// <summary>
        /// つぶやきイメージ格納フォルダ
        /// </summary>
        public const string TWEET_IMG_FOLDER_NAME = @"twAPData\Img";

        /// <summary>
        /// つぶやきイメージ格納フォルダ(SuccessReserve.htmlで参照するフォルダ名）
        /// </summary>
        public const string TWEET_IMG_FOLDER_SUBNAME = @"Img";

        #region TVソース表示名

        /// <summary>
        /// 地デジ名
        /// </summary>
        public const string SOURCE_NAME_GROUND_WAVE = "地上デジタル";

        /// <summary>
        /// BS名
        /// </summary>
        public const string SOURCE_NAME_BS = "BS";

        /// <summary>
        /// CS名
        /// </summary>
        public const string SOURCE_NAME_CS = "CS";

        #endregion

        /// <summary>
        /// 実況勢いグラフ MAX本数
        /// </summary>
        public const int TWEET_COUNT_MAX_FOR_CLIMAX = 200;

        /// <summary>
        /// 実況勢いグラフ 基準件数(最小値)
        /// </summary>
        public const int TWEET_COUNT_BASE_MIN = 1;

        /// <summary>
        /// 実況勢いグラフ 基準件数(最大値)
        /// </summary>
        public const int TWEET_COUNT_BASE_MAX = 999;

        /// <summary>
        /// 実況勢いグラフ ツイート割合表示 書式
        /// </summary>
        public const string TWEET_RATIO_FORMAT = "{0}%以上";

        /// <summary>
        /// テロップ用イベント名の表示文字数
        /// </summary>
        public const int TOAST_EVENT_NAME_LENGTH_MAX = 20;

        /// <summary>
        /// テロップ用放送局の表示文字数
        /// </summary>
        public const int TOAST_BROADCAST_LENGTH_MAX = 12;

        /// <summary>
        /// 動作確認済みSmartVisionバージョン(CY1.34Q CC対応)
        /// </summary>
        public const string SV_MAINVERSION_CY134Q = "3.14";

        /// <summary>
        /// 人気ランキング機能がサポートされている SVメインバージョン
        /// </summary>
        public const string USE_RANK_MAINVERSION = SV_MAINVERSION_CY134Q;

        /// <summary>
        /// 動作確認済みSmartVisionバージョン(CY1.44Q CC対応)
        /// </summary>
        public const string SV_MAINVERSION_CY144Q = "3.17";

        /// <summary>
        /// 動作確認済みSmartVisionバージョン(CY1.72Q CC対応)
        /// </summary>
        public const string SV_MAINVERSION_CY172Q = "3.21";

        /// <summary>
        /// 1週間 (単位: 時間)
        /// </summary>
        public const uint ONE_WEEK_HOURS = 7 * 24;

        /// <summary>
        /// リモート予約開始時間を探索する、開始時間からのステップ数
        /// </summary>
        public const uint REMOTE_START_UP_TIME_COUNT_MAX = 50;

        /// <summary>
        /// プログラム情報を取得する間隔(単位 分)
        /// </summary>
        public const int PROGRAM_LIST_GET_INTERVAL = 1;

        #region ダイアログ関連
        /// <summary>
        /// Colours are static readonly rather than const because Color is a struct, and C# allows
        /// no struct as a compile-time constant. Every colour here is fully opaque: FromRgb sets
        /// alpha to 255, and so do the named Colors entries.
        /// </summary>
        public static readonly System.Windows.Media.Color TWEET_CONTENT_COLOR             = System.Windows.Media.Colors.Black;
        /// <summary>
        /// In WPF ARGB notation FromRgb(0, 132, 180) is #FF0084B4.
        /// </summary>
        public static readonly System.Windows.Media.Color HYPER_LINK_COLOR               = System.Windows.Media.Color.FromRgb(  0, 132, 180);    // RGB(  0, 132, 180)
        public static readonly System.Windows.Media.Color USER_ID_COLOR                  = System.Windows.Media.Colors.Gray;
        public static readonly System.Windows.Media.Color USER_NAME_COLOR                = System.Windows.Media.Colors.Black;
        public static readonly System.Windows.Media.Color TWEET_HIGHLIGHT_COLOR          = System.Windows.Media.Colors.Yellow;
        public static readonly System.Windows.Media.Color SELECTED_TWEET_COLOR           = System.Windows.Media.Color.FromRgb(255, 190,   0);    // RGB(255, 190,   0)
        public static readonly System.Windows.Media.Color UNSELECTED_TWEET_COLOR         = System.Windows.Media.Color.FromRgb(128, 128, 128);    // RGB(128, 128, 128)
        public static readonly System.Windows.Media.Color RESERVED_RECOMMEND_COLOR       = System.Windows.Media.Colors.Pink;
        /// <summary>
        /// Unlike its neighbours this line has no RGB note; in ARGB notation (255, 64, 0) is
        /// #FFFF4000.
        /// </summary>
        public static readonly System.Windows.Media.Color ACCOUNT_AND_TAG_FOCUS_COLOR    = System.Windows.Media.Color.FromRgb(255,  64,   0);
        /// <summary>
        /// START and END are named as a pair. Both have full red and green and differ only in blue,
        /// 208 against 0.
        /// </summary>
        public static readonly System.Windows.Media.Color ACCOUNT_LOCKED_START           = System.Windows.Media.Color.FromRgb(255, 255, 208);    // RGB(255, 255, 208)
        public static readonly System.Windows.Media.Color ACCOUNT_LOCKED_END             = System.Windows.Media.Color.FromRgb(255, 255,   0);    // RGB(255, 255,   0)
        public static readonly System.Windows.Media.Color ACCOUNT_LOCKED_SOLIDCOLOR      = System.Windows.Media.Color.FromRgb(136, 123,  38);    // RGB(136, 123,  38)

        // 各ウィンドウ幅
        public static readonly int WXGA_WINDOW_WIDTH                                     = 330;
        /// <summary>
        /// These static readonly values are read at run time, so callers in other assemblies see a
        /// changed value without a rebuild; a const would be copied into them at compile time. The
        /// FULLHD width of 516 is 186 more than the WXGA width of 330.
        /// </summary>
        public static readonly int FULLHD_WINDOW_WIDTH                                   = 516;
        /// <summary>
        /// 470 lies between the two window widths: it is wider than WXGA (330) and narrower than
        /// FULLHD (516).
        /// </summary>
        public static readonly int BROWSER_MINIMUM_WIDTH                                 = 470;
        // 実況チャンネルつぶやき数のグラフ上の線の最小幅
        public static readonly int CHANNEL_TWEET_CLIMAX_GRAPH_MINWIDTH                   = 10;
        // ツイート入力ウインドウの最小高さ
        public static readonly int TWEET_POST_WIN_MIN_HEIGHT                             = 110;

        /// <summary>
        /// Together with the two duplicate-count values below, this group uses each number from 1
        /// to 6 exactly once: failure 1, duplicate OK 2, duplicate NG 3, overlap 4, delete count 5,
        /// success 6.
        /// </summary>
        public static readonly int SUCCESS_PROGRAM_COUNT                                 = 6;    // 番組情報取得の正常終了値
        public static readonly int SUCCESS_DELETE_PROGRAM_COUNT                          = 5;    // 1度の予約削除でまとめて削除した件数
        public static readonly int FAILURE_PROGRAM_COUNT                                 = 1;    // 番組情報取得の異常終了値
        public static readonly int FAILURE_OVERLAP_PROGRAM_COUNT                         = 4;    // 予約ダイアログ OKボタン押下時の予約処理 予約時間が重複していた場合の結果コード
    
        public static readonly int DUPLICATE_PRG_DISP_COUNT_RSV_OK                       = 2;    // 予約完了ダイアログ表示時番組の重複数
        public static readonly int DUPLICATE_PRG_DISP_COUNT_RSV_NG                       = 3;    // 予約完了ダイアログ件数(リモート)
        #endregion

        /// <summary>
        /// イベント検索時パラメータ(再生時イメージ)
        /// </summary>
        public const ushort PLAY_TWEET_SEARCH_MODE_PLAYTIME = 1;

        /// <summary>
        /// イベント検索時パラメータ(つぶやきID)
        /// </summary>
        public const ushort PLAY_TWEET_SEARCH_MODE_TWEETID = 2;

        /// <summary>
        /// イベント検索時のベクトル(過去)
        /// </summary>
        public const ushort PLAY_TWEET_SEARCH_VECTOR_PAST = 1;

        /// <summary>
        /// イベント検索時のベクトル(未来)
        /// </summary>
        public const ushort PLAY_TWEET_SEARCH_VECTOR_FUTURE = 2;

        /// <summary>
        /// SmartVision API 正常終了値(S_OK)
        /// </summary>
        public const uint SV_SOK = 0;

        /// <summary>
        /// リモート予約における予約通知メッセージの通知終了のID
        /// </summary>
        public const int ID_TW_REMOTE_RESERVE_NOTIFY_END                                = 0;

        /// <summary>
        /// 録画品質
        /// </summary>
        public class RecordingQualityString
        {
            /// <summary>ダイレクト</summary>
            public const string DIRECT = "ダイレクト";
            /// <summary>ファイン</summary>
            public const string FINE = "ファイン";
            /// <summary>ファインロング</summary>
            public const string FINE_LONG = "ファインロング";
            /// <summary>セミファインロング</summary>
            public const string SEMI_FINE_LONG = "セミファインロング";
            /// <summary>ロング</summary>
            public const string LONG = "ロング";
            /// <summary>スーパーロング</summary>
            public const string SUPER_LONG = "スーパーロング";
        }

        // 種類
        public enum ControlType
        {
            /// <summary>
            /// Only Tweet has an explicit value. The rest count up from it, ChannelTweet = 1
            /// through SearchResultEdge = 7, so inserting or reordering a member renumbers every
            /// later one. Add new members at the end if the numbers are stored or compared.
            /// </summary>
            Tweet = 0,              // ツイートコントロール
            ChannelTweet,           // 公式実況コントロール
            Reccomend,              // 予約のオススメコントロール
            Dummy,                  // ロードマーク用ダミーコントロール
            SearchResultTweetClose,    // シーン検索ツイートコントロール（コントロール未生成時）
            SearchResultTweetOpen,     // シーン検索ツイートコントロール（コントロール生成時）
            SearchResultProgram,    // シーン検索番組コントロール
            SearchResultEdge,       // シーン検索エッジコントロール
        }

        // SV本体状態
        public enum SVStatus
        {
            /// <summary>
            /// Wait = 0 is what an unassigned SVStatus field holds. The rest count up implicitly,
            /// so TimeShiftAndRecoding is 5, and new states belong at the end to keep those
            /// numbers.
            /// </summary>
            Wait = 0,               //待機中
            Live,                   //ライブ視聴中
            TimeShift,              //タイムシフト視聴中
            Recoding,               //録画中
            Playing,                //録画再生中
            TimeShiftAndRecoding,   //タイムシフト視聴録画中
        }

        // SV表示サイズ
        public enum SVWindowMode
        {
            // 10FT
            TenFeet = 0x2,

            // 2FT
            TwoFeet = 0x1,
        }

        /// <summary>
        /// 現在の解像度設定番号
        /// </summary>
        public enum DisplayResolutionType
        {
            /// <summary>
            /// 1280 x 720 / 1280 x 800（横長表示）
            /// </summary>
            WXGA = 0,

            /// <summary>
            /// 1366 x 768 / 1600 x 900（横長表示）
            /// WSXGAやWUXGAを考慮しても横長解像度だが、FullHD未満の解像度向けのスタイルを適用
            /// </summary>
            Middle = 1,

            /// <summary>
            /// 1920 x 1080 / 1920 x 1200（横長表示）
            /// </summary>
            HD = 2,
        }

        /// <summary>
        /// dpi の方向指定
        /// </summary>
        public enum DpiDirection
        {
            // X 座標の dpi
            DpiX = 0,

            // Y 座標の dpi
            DpiY,
        }

        /// <summary>
        /// 検索履歴登録モード
        /// </summary>
        public enum SearchType
        {
            // 再生用
            Play,

            // 保存用
            Save
        }

        /// <summary>
        /// 放送波の種類
        /// </summary>
        public enum SourceType
        {
            // 地デジ
            GroundWaveDigital,
            // BS
            BS,
            // CS 1
            CS1,
            // CS 2
            CS2
        }

        // 表示モード
        public enum TwitterAPShowMode
        {
            /// <summary>
            /// Show and Hide are 0x1 and 0x2, so default(TwitterAPShowMode), which is 0, is neither
            /// of them. A field that is never assigned holds no named mode.
            /// </summary>
            TwitterAPShow = 0x1,
            TwitterAPHide = 0x2,
        }

        // エラーの種類
        public enum ErrCase 
        {
            /// <summary>
            /// Values 0 to 5 are implicit. The first five members follow the same order as the 9100
            /// to 9140 display-code blocks in ErrCode, so the block is 9100 + 10 × value; for
            /// example SendTweet (1) lines up with 9110. GetMyInfo (5) would fall on 9150, and no
            /// block is defined there.
            /// </summary>
            UpdateTweet = 0,        // つぶやき情報の検索時にエラー
            SendTweet,              // ツイート送信時にエラー
            ReTweet,                // リツイート時にエラー
            RegistFavorites,        // お気に入り登録時にエラー
            DeleteRecommend,        // ドラック＆ドロップにて推奨情報更新APIのエラー発生時（お試し予約も含む）
            GetMyInfo,              // 自分のアカウント情報取得時にエラー
        }

        // 検索方法
        public enum SearchVector
        {
            // 過去
            Past = 0,

            // 未来
            Future
        }

        // TweetList SearchType
        public enum TweetShowMode { 
            /// <summary>
            /// Numbering starts at 1, so 0, the value of an unassigned field, matches no mode.
            /// </summary>
            Sequential  = 1,
            AllChannel  = 2,
            SceneSearch = 3,
            Recommend   = 4
        }

        // つぶやき内の要素の種類
        public enum TweetType
        {
            /// <summary>
            /// Tweet = 0, so an unassigned TweetType reads as plain body text.
            /// </summary>
            Tweet = 0,              // 本文
            HashTag,                // ハッシュタグ
            ScreenName,             // スクリーンネーム
            Media,                  // メディア
            Hyperlink,              // ハイパーリンク
        }

        // SocketClientErrorCodeのエラー番号
        public enum ErrCode
        {
            //番号【0000 ～ 0999】共通（オプション・サーバ処理に依存しない端末単体動作タイプ）
            NoError  = 0,       // エラーなし
            /// <summary>
            /// Member values are running ordinals, not the number in the name: Err0001 is 1,
            /// Err0003 is 2, and Err1701 is 28. There is no Err0002, so the name and the value part
            /// ways from the start. Compare and store by member, not by the digits in the name. C#
            /// accepts duplicate values in an enum, so a member added here with an explicit value
            /// that collides would make two names equal.
            /// </summary>
            Err0001  = 1,       // 処理対象の情報が存在しない
            Err0003  = 2,       // SmartVisionが録画中の性質を持つ鑑賞状態である
            Err0004  = 3,       // 両方チューナが放送波の受信不可状態である
            Err0005  = 4,       // 保存されている情報がすべて削除される
            Err0006  = 5,       // パラメータが不正
            Err0007  = 6,       // パラメータ数が異常値
            //番号【1000 ～ 1999】共通（オプション・サーバ処理に依存するサーバ連携タイプ）
            Err1000  = 7,       // 内部処理に失敗
            Err1001  = 8,       // サーバが応答なし
            Err1002  = 9,       // サーバの応答がない
            Err1003  = 10,      // サーバが利用不可
            Err1004  = 11,      // パラメータ不整合
            Err1005  = 12,      // 該当データなし
            //番号【1100 ～ 1199】番組取得系
            Err1100  = 13,      // ネットワークに接続されていない
            Err1101  = 14,      // 普及電波受信設定がされていない
            Err1102  = 15,      // 取得データ不正
            Err1110  = 16,      // 番組データなし
            Err1111  = 17,      // 取得した番組情報に重複
            Err1112  = 18,      // 番組表データチェックサムエラー
            Err1113  = 19,      // 取得結果と一致するデータがすでに取得済み
            Err1114  = 20,      // 取得データが最新の状態でありダウンロードしない
            Err1115  = 21,      // ダウンロード失敗
            //番号【1200 ～ 1299】追っかけ録画系
            Err1201  = 22,      // 追っかけ録画未設定
            //番号【1300 ～ 1399】チャンネル切換
            Err1302  = 23,      // チャンネルスキャン中エラー
            Err1303  = 24,      // CATVのErrCodeセット不正
            Err1304  = 25,      // チューナロックエラー
            //番号【1400 ～ 1499】チャンネルロゴ
            Err1401  = 26,      // 読み込み失敗
            //番号【1500 ～ 1599】テレビ装置の映像音声ファイル系
            Err1500  = 27,      // 再生開始失敗または再生終了失敗
            // 【1700 ～ 1799】リモート予約
            Err1701  = 28,      // 該当番組なし
            //番号【9000 ～ 】アラート
            Warning  = 9000,    // 警告
            /// <summary>
            /// From Warning onward each value equals the number in its name, so 9001 is both the
            /// value and the label.
            /// </summary>
            ErrTwAPI = 9001,    // Twitter API エラー
            ErrAuth  = 9002,    // Twitter 認証エラー
            ErrNetWk = 9003,    // Twitterのレスポンスが遅い
            ErrWebSv = 9004,    // Twitter サーバーエラー
            //番号【9100 ～ 9199】画面表示用（CommonProc.ToDisplayErrCodeで処理区分ごとに変換）
            ErrTlGet      = 9100,   // つぶやき取得時 Twitter API エラー
            ErrTlGet2     = 9101,   // つぶやき取得時 Twitter 認証エラー
            ErrTlGet3     = 9102,   // つぶやき取得時 Twitter 応答・サーバーエラー
            ErrTwUpdate   = 9110,   // つぶやき更新時 Twitter API エラー
            ErrTwUpdate2  = 9111,   // つぶやき更新時 Twitter 認証エラー
            ErrTwUpdate3  = 9112,   // つぶやき更新時 Twitter 応答・サーバーエラー
            ErrReTw       = 9120,   // リツイート時 Twitter API エラー
            ErrReTw2      = 9121,   // リツイート時 Twitter 認証エラー
            ErrReTw3      = 9122,   // リツイート時 Twitter 応答・サーバーエラー
            ErrFavRegist  = 9130,   // お気に入り登録時 Twitter API エラー
            ErrFavRegist2 = 9131,   // お気に入り登録時 Twitter 認証エラー
            ErrFavRegist3 = 9132,   // お気に入り登録時 Twitter 応答・サーバーエラー
            ErrDelReco    = 9140,   // おすすめ削除時 Twitter API エラー
            ErrDelReco2   = 9141,   // おすすめ削除時 Twitter 認証エラー
            ErrDelReco3   = 9142,   // おすすめ削除時 Twitter 応答・サーバーエラー
            //番号【9999】エラー
            Err9999  = 9999     // エラー
        }

        // 処理種別
        public enum ProcessingType
        {
            /// <summary>
            /// The values are implicit, 0 to 3, with DispError last at 3. Adding members at the end
            /// keeps the existing numbers.
            /// </summary>
            GetCandidateProgram = 0,                                                // おすすめ番組情報の取得
            DeleteTweet,                                                            // おすすめ番組情報の削除
            DeleteAllRecommend,                                                     // すべてのおすすめ番組情報の削除
            DispError                                                               // 一定時間エラー通知を抑止
        }

        // 予約種別
        public enum ReserveType
        {
            /// <summary>
            /// Select is 0, so an unassigned ReserveType reads as Select, not Remote.
            /// </summary>
            Select,
            Remote
        }

        // Win32API用
        public struct RECT
        {
            /// <summary>
            /// Keep the field order and the Int32 width as they are. The struct's default
            /// sequential layout is what lets it stand for the Win32 RECT, which holds four 32-bit
            /// values in this order.
            /// </summary>
            public Int32 left;
            public Int32 top;
            public Int32 right;
            /// <summary>
            /// In Win32 right and bottom lie just past the last pixel, so width is right - left and
            /// height is bottom - top. For example, left 10 and right 340 give a width of 330.
            /// </summary>
            public Int32 bottom;
        }
    }
}
