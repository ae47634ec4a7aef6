/*
 * Holds the shared state of the tweet display window: constants and per-tab fields for the
 * timeline, tags, scrolling, scene search, tabs and menus, plus the constructor and the public
 * entry points. The constructor reads the resolution and the settings, then builds the background
 * and the context menus. ClearTweet resets the timeline buffers, the request bookkeeping and the
 * theme tag whenever the SV status changes, so the next update starts from an empty state. The
 * font-size, window-mode and activity methods push display changes to every tweet list or to the
 * active-window frame. Each public method logs its exceptions instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.Model;
using twitterAPforSV.UIControl;

namespace twitterAPforSV
{
    /// <summary>
    /// TweetDispWindow.xaml の相互作用ロジック(フィールド・コンストラクタ・外部公開メンバ)
    /// </summary>
    public partial class TweetDispWindow : Window
    {
        #region 定数

        /// <summary>スクロール位置(double)の一致判定の許容誤差</summary>
        private const double DOUBLE_EQUAL_MARGIN = 0.5;

        /// <summary>再生時刻に対する表示遅れの許容秒数</summary>
        private const int PLAY_TIME_DILAY_MARGIN = 60;

        /// <summary>ライブツイートをリストへ追加する間隔(ms)</summary>
        private const int TWEET_ADD_TO_LIST_INTERVAL = 100;

        /// <summary>再生時刻へ追従する際の最大スクロール回数</summary>
        private const int TWEET_SCROLL_COUNT_MAX = 10;

        /// <summary>ツールチップ表示設定のレジストリキー(HKEY_CURRENT_USER)</summary>
        private const string rKeyName = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";

        /// <summary>ツールチップ表示設定のレジストリ値名(1:表示)</summary>
        private const string rGetValueName = "ShowInfoTip";

        #endregion

        #region フィールド

        /// <summary>メイン画面</summary>
        private MainWindow mMainWnd;

        /// <summary>画面解像度</summary>
        private AppConst.DisplayResolutionType mReso;

        /// <summary>画面表示時の設定情報</summary>
        private SettingInfo.ConfigData mConfigDataFix = new SettingInfo.ConfigData();

        /// <summary>SVウィンドウ描画領域</summary>
        private Rect mSvRect;

        /// <summary>確定した画面表示位置(未確定は負値)</summary>
        private Point mWindowLocation = new Point(-1, -1);

        /// <summary>初回表示完了(メイン画面が設定する)</summary>
        public bool mDoneInitialDisp = false;

        /// <summary>メイン画面からのクローズ</summary>
        private bool mCloseFromParent = false;

        /// <summary>設定変更時の通知先</summary>
        private UpdateSetting mUpdateSetting;

        /// <summary>テーマタグ履歴画面</summary>
        private HistoryWindow mHistoryWindow;

        /// <summary>SVの状態</summary>
        private AppConst.SVStatus mSvStatus = AppConst.SVStatus.Wait;

        /// <summary>表示中のタブ</summary>
        private AppConst.TweetShowMode mCurrentShowMode = AppConst.TweetShowMode.Sequential;

        /// <summary>SVからアクティブにされた</summary>
        private bool mIsSvActive = false;

        /// <summary>自動スクロール中</summary>
        private bool mAutoScroll = true;

        /// <summary>上下キーを無視する(ツイート取得要求中)</summary>
        private bool mIgnoreUpDownKey = false;

        /// <summary>リモコンからのサブメニュー表示</summary>
        private bool mIsTvRemoteControlClick = false;

        /// <summary>選択中のツイートコントロール</summary>
        private ITweetControlBase mSelectedItem;

        /// <summary>選択中ツイートで選択された文字列</summary>
        private string mSelectString = string.Empty;

        /// <summary>最後に通知されたツイート</summary>
        private AppData.SearchTweetData mTweetData;

        /// <summary>選択中のチャンネル(全番組)</summary>
        private AppData.ChannelData mCurrentChannelData;

        /// <summary>全番組リスト作成前に届いた番組情報</summary>
        private List<AppData.ChannelData> mProgramInfo;

        /// <summary>ネットワークID</summary>
        private uint mCurrentNetworkID;

        /// <summary>メインサービスID</summary>
        private uint mMainServiceID;

        /// <summary>カレントサービスID</summary>
        private uint mTrueCurrentServiceID;

        #endregion

        #region フィールド(時系列)

        /// <summary>録画再生・タイムシフト時の保持ツイート(新しい順)</summary>
        private List<AppData.TweetData> mTweetList = new List<AppData.TweetData>();

        /// <summary>ライブ時の表示待ちツイート</summary>
        private List<AppData.TweetData> mTweetListLive = new List<AppData.TweetData>();

        /// <summary>ライブツイート追加タイマ</summary>
        private System.Threading.Timer mLiveTweetAddListTimer;

        /// <summary>ライブツイート追加タイマで1回に追加する件数</summary>
        private int mTweetAddUnit = 1;

        /// <summary>次の更新はツイートを直接追加する</summary>
        private bool mAddTweetFirst = true;

        /// <summary>ライブ時に最後に表示したツイートID</summary>
        private ulong mLastNotifyMaxId = 0;

        /// <summary>ツイートリストのマージ結果</summary>
        private TweetMargeResult mMargeResult = new TweetMargeResult();

        /// <summary>前回のツイート取得要求</summary>
        private RequestTweetDataInfo mBeforeRequest = new RequestTweetDataInfo();

        /// <summary>前回のシーン検索結果取得要求</summary>
        private RequestSearchDataInfo mBeforeSearchRequest = new RequestSearchDataInfo();

        /// <summary>ツイート取得要求中</summary>
        private bool mRequestTweetProcessing = false;

        /// <summary>要求中のためスキップした回数</summary>
        private int mRequestSkipForWaitingCount = 0;

        /// <summary>同じ要求をスキップした回数</summary>
        private int mSameRequestCount = 0;

        /// <summary>再生時刻</summary>
        private DateTime mPlayTime = DateTime.MinValue;

        /// <summary>前回の再生時刻</summary>
        private DateTime mBeforePlayPosition = DateTime.MinValue;

        /// <summary>前回の再生時刻を取得した時刻</summary>
        private DateTime mBeforePlayPosGetTime = DateTime.MinValue;

        /// <summary>タイムシフトのツイート取得開始時刻</summary>
        private DateTime mTimeShiftStartTime = DateTime.MinValue;

        /// <summary>再生中の番組ファイル</summary>
        private string mPlaySvdPath = string.Empty;

        /// <summary>複数タグ未対応の録画ファイル</summary>
        private bool mIsOldRecFile = false;

        /// <summary>適用ボタン押下後</summary>
        private bool mIsBtnApplyDownFlg = false;

        /// <summary>下スクロールで選択できるコントロールが無かった</summary>
        private bool mIsScrollDownNoControl = false;

        /// <summary>キーワード検索状態(時系列)</summary>
        private AppData.KeywordSearchState mKeywordSearchStateTimeline = new AppData.KeywordSearchState();

        #endregion

        #region フィールド(タグ)

        /// <summary>チャンネルタグ</summary>
        private string mHashTag1 = string.Empty;

        /// <summary>チャンネルタグ2</summary>
        private string mHashTag2 = string.Empty;

        /// <summary>チャンネルタグ表示ON</summary>
        private bool mHashTag1DispOn = true;

        /// <summary>チャンネルタグ2表示ON</summary>
        private bool mHashTag2DispOn = true;

        /// <summary>テーマタグ表示ON</summary>
        private bool mThemeTagDispOn = true;

        /// <summary>タグ表示ON/OFF切替中</summary>
        private bool mTagOnOffChanging = false;

        /// <summary>表示対象のタグ</summary>
        private List<string> mDispTagList = new List<string>();

        /// <summary>テーマタグの区切り文字</summary>
        private string[] mTagDelimiters = { " ", "　" };

        /// <summary>確定済みのテーマタグ</summary>
        private string mBeforeThemeTag = string.Empty;

        /// <summary>テーマタグが変更された</summary>
        private bool mUpdateThemeTag = false;

        /// <summary>再生中番組のテーマタグ履歴</summary>
        private List<SettingInfo.TagHistory> mPlayTagHistoryList = new List<SettingInfo.TagHistory>();

        #endregion

        #region フィールド(スクロール)

        /// <summary>各リストのスクロールビューワ</summary>
        private ScrollViewer mScrollViewerTimeline;
        /// <summary>
        /// Each tab list has its own scroll viewer. The same four-way split by tab repeats in the
        /// height, offset, selected-item and scroll-by-add field groups below.
        /// </summary>
        private ScrollViewer mScrollViewerAllChannel;
        private ScrollViewer mScrollViewerSceneSearch;
        private ScrollViewer mScrollViewerRecommend;

        /// <summary>各リストの表示領域の高さ</summary>
        private double mTimelineScrollViewportHeight;
        private double mAllChannelScrollViewportHeight;
        private double mSceneSearchScrollViewportHeight;
        private double mRecommendScrollViewportHeight;

        /// <summary>各リストのスクロール位置</summary>
        private double mBeforeVerticalOffsetTimeline;
        private double mBeforeVerticalOffsetAllChannel;
        private double mBeforeVerticalOffsetSceneSearch;
        private double mBeforeVerticalOffsetRecommend;

        /// <summary>各リストの選択アイテムの位置(スクロール位置保持時)</summary>
        private double mBeforeSelectItemOffsetTimeline;
        private double mBeforeSelectItemOffsetAllChannel;
        private double mBeforeSelectItemOffsetSceneSearch;
        private double mBeforeSelectItemOffsetRecommend;

        /// <summary>各リストの選択アイテムの位置</summary>
        private double mItemOffsetTimeline;
        private double mItemOffsetAllChannel;
        private double mItemOffsetSceneSearch;
        private double mItemOffsetRecommend;

        /// <summary>各リストのアイテム追加によるスクロール</summary>
        private bool mIsScrollByAddTimeline;
        private bool mIsScrollByAddAllChannel;
        private bool mIsScrollByAddSceneSearch;
        private bool mIsScrollByAddRecommend;

        #endregion

        #region フィールド(シーン検索)

        /// <summary>視聴状態の選択肢</summary>
        private List<LookTypeInfo> mLookTypeInfoList = new List<LookTypeInfo>();

        /// <summary>録画日の選択肢</summary>
        private List<RecordDateTypeInfo> mRecordDateTypeInfoList = new List<RecordDateTypeInfo>();

        /// <summary>ジャンルの選択肢</summary>
        private List<GenreInfo> mGenreInfoList = new List<GenreInfo>();

        /// <summary>検索結果の再取得</summary>
        private bool mIsSceneResultRetry = false;

        /// <summary>検索結果の再取得回数</summary>
        private int mSceneRetryCnt = 0;

        /// <summary>取得をスキップした検索結果のID</summary>
        private ulong mSceneSearchRequestSkippedId = 0;

        /// <summary>取得をスキップした検索結果の件数</summary>
        private UInt64 mSceneSearchRequestSkippedCount = 0;

        #endregion

        #region フィールド(タブ・メニュー)

        /// <summary>タブ(時系列・全番組・シーン検索・おすすめ)の画像</summary>
        private Grid[] mCenterPanelList = new Grid[4];
        /// <summary>
        /// These arrays have four slots each, one per tab in the same order as mCenterPanelList.
        /// </summary>
        private ImageBrush[] mCenterBgList = new ImageBrush[4];
        private Image[] mTabNormalList = new Image[4];
        private Image[] mTabRollOverList = new Image[4];
        private Image[] mLeftAllowList = new Image[4];
        private Image[] mRightAllowList = new Image[4];

        /// <summary>全番組タブ無効時の画像</summary>
        private Image mTabDisable;

        /// <summary>コンテキストメニュー</summary>
        private ContextMenu mContextMenuTimeline;
        private ContextMenu mContextMenuAllChannel;
        private ContextMenu mContextMenuSearch;
        private ContextMenu mContextMenuSearchExpand;
        private ContextMenu mContextMenuRecommend;

        /// <summary>メニュー項目(0:時系列 1:シーン検索 2:シーン検索展開)</summary>
        private MenuItem[] mMenuHideId = new MenuItem[3];
        /// <summary>
        /// These arrays have three slots, like mMenuHideId, so indexes 0 to 2 map to the timeline,
        /// scene-search and expanded scene-search menus. The all-channel and recommended menus have
        /// no slot here.
        /// </summary>
        private MenuItem[] mMenuHideKeyword = new MenuItem[3];
        private MenuItem[] mMenuRegistFavorites = new MenuItem[3];
        private MenuItem[] mMenuBrowseFavorites = new MenuItem[3];

        /// <summary>文字サイズメニュー(0:時系列 1:全番組 2:シーン検索 3:シーン検索展開 4:おすすめ)</summary>
        private MenuItem[] mMenuFont = new MenuItem[5];
        /// <summary>
        /// These arrays have five slots, one per context menu listed for mMenuFont. Unlike the hide
        /// and favorites arrays, they include the all-channel and recommended menus.
        /// </summary>
        private MenuItem[] mMenuSubFontL = new MenuItem[5];
        private MenuItem[] mMenuSubFontM = new MenuItem[5];
        private MenuItem[] mMenuSubFontS = new MenuItem[5];

        /// <summary>メニュー項目</summary>
        private MenuItem mMenuDeleteDM;
        private MenuItem mMenuDeleteAllDM;
        private MenuItem mMenuSelectThemeTag;
        private MenuItem mMenuOpenTagHistory;
        private MenuItem mMenuClearThemeTag;
        private MenuItem mMenuChangeTagOnOff;
        private MenuItem mMenuTagOnAll;
        private MenuItem mMenuTagOnChannelOnly;
        private MenuItem mMenuTagOnThemeOnly;
        private MenuItem mMenuReply;
        private MenuItem mMenuReTweet;
        private MenuItem mMenuCloseExpand;
        private MenuItem mMenuSortClimaxOrder;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="mainWnd">メイン画面</param>
        public TweetDispWindow(MainWindow mainWnd)
        {
            // InitializeComponent runs outside the try, so a XAML load failure goes to the caller
            // instead of being logged.
            InitializeComponent();

            try
            {
                mMainWnd = mainWnd;
                mReso = CommonProc.GetResolutionType();
                // The empty ConfigData from the field initializer is passed by ref for
                // GetConfigData to fill.
                SettingInfo.GetInstance().GetConfigData(ref mConfigDataFix);
                mTitleName.Text = Properties.Resources.ApplicationName;

                // Both calls share one try block. If SetBackGroundImage throws, MakeContextMenu is
                // skipped and only a log entry records it.
                SetBackGroundImage();
                MakeContextMenu();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".TweetDispWindow " + ex.ToString());
            }
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// メイン画面
        /// </summary>
        public MainWindow MainWnd
        {
            get { return mMainWnd; }
        }

        /// <summary>
        /// 表示中のタブ
        /// </summary>
        public AppConst.TweetShowMode CurrentShowMode
        {
            get { return mCurrentShowMode; }
        }

        #endregion

        #region 公開メソッド

        /// <summary>
        /// SVの状態が変わった時に、時系列のツイートをクリアする
        /// </summary>
        /// <param name="svStatus">SVの状態</param>
        /// <param name="playSvdFile">再生中の番組ファイル</param>
        public void ClearTweet(AppConst.SVStatus svStatus, string playSvdFile)
        {
            try
            {
                AppLog.OutLog(AppLog.LogLevel.Debug, this.GetType().FullName + ".ClearTweet svStatus=" + svStatus.ToString());

                // The live add timer is stopped before the status, the file path and the buffers
                // change below.
                StopAddTweetLiveTimer();
                mSvStatus = svStatus;
                mPlaySvdPath = playSvdFile;

                // 保持ツイートと取得要求の状態を初期化
                mTweetList.Clear();
                mTweetListLive.Clear();
                // mLastNotifyMaxId = 0 and mAddTweetFirst = true put the live handling back to the
                // initial values from the field declarations.
                mLastNotifyMaxId = 0;
                mAddTweetFirst = true;
                // The previous request, the waiting flag and both skip counters go back to their
                // initial values, so no request bookkeeping from the old status carries over.
                mBeforeRequest = new RequestTweetDataInfo();
                mSameRequestCount = 0;
                mRequestTweetProcessing = false;
                mRequestSkipForWaitingCount = 0;
                // DateTime.MinValue is the same unset value these fields start with.
                mBeforePlayPosition = DateTime.MinValue;
                mTimeShiftStartTime = DateTime.MinValue;

                // シーン検索から引き継いだキーワードは、その番組の再生開始時だけ残す
                if (svStatus == AppConst.SVStatus.Playing && !mKeywordSearchStateTimeline.IsSvdPlayed
                    && playSvdFile == mKeywordSearchStateTimeline.mSvdFilePath)
                {
                    // The keyword is kept only when the status is Playing, the state is not yet
                    // marked as played, and the file matches the stored path. Setting IsSvdPlayed
                    // sends the next ClearTweet into the else branch. For example, starting
                    // playback of the stored file keeps the keyword once, and starting that same
                    // file again clears it.
                    mKeywordSearchStateTimeline.IsSvdPlayed = true;
                }
                else
                {
                    // Every other status or file clears the timeline keyword.
                    ClearSearchKeywordTimeline(true);
                }

                // テーマタグは次のツイート更新時に状態に合わせて設定し直す
                SetAddThemeTag(string.Empty);
                // The flag is cleared right after SetAddThemeTag(string.Empty), so emptying the
                // tag is not recorded as a theme-tag change, and the tag box is disabled.
                mUpdateThemeTag = false;
                tbxAddTag.IsEnabled = false;
                // The tooltip text depends only on whether the status is Playing; any other
                // status, Wait included, gets the not-playing text.
                mThemeTagToolTip.Content = (svStatus == AppConst.SVStatus.Playing) ? Properties.Resources.ThemeTagNullPlay : Properties.Resources.ThemeTagNullNoPlay;

                // The selection is dropped because the timeline is reset just below.
                mSelectedItem = null;
                tblNoTweet.Visibility = Visibility.Hidden;
                // Only the Playing status keeps a timeline that is not empty. Every other status
                // empties the list outright.
                if (svStatus == AppConst.SVStatus.Playing)
                {
                    // 録画再生中は「ここにジャンプ」を常設
                    SetTimelineEmptyData(false);
                }
                else
                {
                    // In states other than Playing the list is simply emptied, so no jump entry
                    // appears.
                    lbTimeline.Items.Clear();
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ClearTweet " + ex.ToString());
            }
        }

        /// <summary>
        /// 全番組表示のツイート取得エラー時に、全番組のツイートをクリアする
        /// </summary>
        /// <param name="param">ツイート更新通知</param>
        public void ClearAllChannelTweet(TwNotifyParam param)
        {
            try
            {
                AppData.SearchTweetData srchTweetData = TwitterAPControlData.GetInstance().GetSearchTweetData(param.AppSrchDataId.Value);
                // The list is cleared only when both the failed search data and the tab now shown
                // are AllChannel. An unknown id, an error for another mode, or an all-channel
                // error that arrives after the user switched tabs leaves the list as it is.
                if (srchTweetData == null || srchTweetData.showMode != AppConst.TweetShowMode.AllChannel
                    || mCurrentShowMode != AppConst.TweetShowMode.AllChannel)
                {
                    return;
                }

                lbChannel.Items.Clear();
                // The selection is dropped along with the items, since it may point to a control
                // that was just removed.
                mSelectedItem = null;
                // The graph guide is collapsed together with the items, so it is not left over an
                // empty list.
                imgAllChannelGraphGuide.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ClearAllChannelTweet " + ex.ToString());
            }
        }

        /// <summary>
        /// 表示中のツイートに文字サイズを反映する
        /// </summary>
        public void SetFontSize()
        {
            try
            {
                // One font-size string, built from mReso and the main window's current
                // mSvWindowMode, is applied to all four lists.
                string fontSizeStr = CommonProc.GetFontSizeString(mReso, mMainWnd.mSvWindowMode);
                foreach (ListBox listBox in new ListBox[] { lbTimeline, lbChannel, lbSceneSearch, lbRecommend })
                {
                    // The foreach casts each item to ITweetControlBase. An item that does not
                    // implement it throws InvalidCastException, and the catch then stops the loop
                    // partway, so the lists already done keep the new size.
                    foreach (ITweetControlBase item in listBox.Items)
                    {
                        item.SetFontSize(fontSizeStr);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".SetFontSize " + ex.ToString());
            }
        }

        /// <summary>
        /// SV画面表示モード設定
        /// </summary>
        /// <param name="mode">SV画面表示モード</param>
        public void SetSvWindowMode(AppConst.SVWindowMode mode)
        {
            // The mode argument is used only for the frame. SetFontSize reads
            // mMainWnd.mSvWindowMode instead, so the main window must already hold the new mode
            // for the font sizes to match.
            try
            {
                // アクティブ枠と文字サイズは表示モードで変わる
                CommonProc.UpdateActiveWindowFrame(mode, this, rectWinActive, IsActive);
                SetFontSize();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".SetSvWindowMode " + ex.ToString());
            }
        }

        /// <summary>
        /// SVのアクティブ状態を設定する
        /// </summary>
        /// <param name="isActive">SVがアクティブ</param>
        public void ChangeSVActive(bool isActive)
        {
            try
            {
                // この画面が使われている間はSVはアクティブではない
                mIsSvActive = isActive && !IsActive;
                // If isActive is true while this window has focus, mIsSvActive stays false and
                // auto scroll is not resumed. A false argument never turns auto scroll off here;
                // it only clears the flag.
                if (mIsSvActive)
                {
                    // ツイートタブの自動更新を再開
                    SetAutoScroll(true);
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ChangeSVActive " + ex.ToString());
            }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 画面をSVウィンドウの右隣に配置する
        /// </summary>
        /// <param name="svRect">SVウィンドウ描画領域</param>
        private void SetWindowPosAndSize(Rect svRect)
        {
            try
            {
                // SVウィンドウ描画領域はブラウザ表示位置にも使用する
                mSvRect = svRect;

                // The window's left edge is put on SV's right edge. For example, an SV rect with
                // Left 0 and Width 1280 gives Left 1280.
                Top = svRect.Top;
                Left = svRect.Left + svRect.Width;
                // The height comes from the Windows Forms working area of the screen that contains
                // point (0,0), which is the primary monitor, not from svRect. On a multi-monitor
                // setup the window still takes that screen's height.
                Height = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point(0, 0)).Height;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".SetWindowPosAndSize " + ex.ToString());
            }
        }

        #endregion
    }
}
