/*
 * Shows one row of the theme-tag history list as a close button, a history tag, a tag during
 * recorded playback or a recording-target tag; the type is fixed at construction and sets which
 * icons show and how far the arrow keys move. Rows report actions through five static callbacks
 * shared by every instance, so the host screen must register them with the Reg methods before rows
 * are used, and a new registration replaces the old one for all rows. Enter, double click and icon
 * clicks all lead to Decide, ChangeRecTarget or ChangeDeleteTarget. These update the TagHistory
 * flags or the delete mark and then redraw the icons from images held by the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using twitterAPforSV.Common;

namespace twitterAPforSV.UIControl
{
    /// <summary>
    /// HistoryControl.xaml の相互作用ロジック
    /// テーマタグ履歴画面の1行(閉じるボタン、タグ名、録画用タグ、削除)
    /// </summary>
    public partial class HistoryControl : UserControl
    {
        /// <summary>
        /// 種類
        /// </summary>
        public enum ControlType
        {
            CloseButton = 0,            // 閉じるボタン
            ThemeTagHistory,            // テーマタグ履歴
            ThemeTagHistoryRecPlay,     // テーマタグ履歴(録画再生中)
            ThemeTagForRec,             // 録画用タグ
        }

        /// <summary>
        /// 行内の操作対象(左から順)
        /// </summary>
        private enum FocusPart
        {
            /// <summary>
            /// Left and right keys step through these values with ++ and -- and compare them
            /// against Name and mLastPart, so the members must stay in left-to-right order with
            /// Name first.
            /// </summary>
            Name = 0,                   // タグ名
            Rec,                        // 録画用タグ(録画再生中は利用中)
            TrashCan,                   // 削除
        }

        /// <summary>
        /// 削除対象の変更通知
        /// </summary>
        public delegate bool ChangeDeleteTargetCallback(string keyword, bool isDelete);

        /// <summary>
        /// タグ名クリック通知
        /// </summary>
        public delegate void OnClickNameCallback(HistoryControl historyCtrl);

        /// <summary>
        /// 録画用タグの変更通知(falseなら変更しない)
        /// </summary>
        public delegate bool ChangeRecTargetCallback(SettingInfo.TagHistory history, bool isTarget);

        /// <summary>
        /// 閉じるボタン決定通知
        /// </summary>
        public delegate void DecideCloseCallback();

        /// <summary>
        /// タグ決定通知(trueなら受け付けた)
        /// </summary>
        public delegate bool DecideSelectedCallback(SettingInfo.TagHistory history, bool isUse);

        /// <summary>
        /// These are static, so the last registered callback serves every row; calling one before
        /// it is registered throws, which the event handlers catch and log.
        /// </summary>
        private static ChangeDeleteTargetCallback mChangeDeleteTargetCallback;
        private static OnClickNameCallback mOnClickNameCallback;
        private static ChangeRecTargetCallback mChangeRecTargetCallback;
        private static DecideCloseCallback mDecideCloseCallback;
        private static DecideSelectedCallback mDecideSelectedCallback;

        /// <summary>
        /// 種類
        /// </summary>
        private ControlType mControlType;

        /// <summary>
        /// 画像リソースを持つメインウィンドウ
        /// </summary>
        private MainWindow mMainWnd;

        /// <summary>
        /// 表示中のタグ履歴
        /// </summary>
        private SettingInfo.TagHistory mHistory;

        /// <summary>
        /// 削除対象か
        /// </summary>
        private bool mIsDelete;

        /// <summary>
        /// 選択中か
        /// </summary>
        private bool mIsSelected;

        /// <summary>
        /// 左右キーで選んでいる操作対象
        /// </summary>
        private FocusPart mFocusPart = FocusPart.Name;

        /// <summary>
        /// 右端の操作対象
        /// </summary>
        private FocusPart mLastPart = FocusPart.Name;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="type">種類</param>
        /// <param name="mainWnd">メインウィンドウ</param>
        public HistoryControl(ControlType type, MainWindow mainWnd)
        {
            InitializeComponent();

            mControlType = type;
            mMainWnd = mainWnd;

            // The arrow images reuse Sources held by the main window instead of loading their own.
            imgLeftAllow.Source = mMainWnd.dwHistoryLeftAllow.Source;
            imgRightAllow.Source = mMainWnd.dwHistoryRightAllow.Source;

            // CloseButton keeps only the name. ThemeTagHistory is the only type that shows the
            // trash can, and the only one whose mLastPart reaches past Name, so arrow keys can
            // move only in these rows. Other types keep the rec icon visible but reach it only by
            // click or by Decide.
            switch (type)
            {
                case ControlType.CloseButton:
                    bdrRec.Visibility = Visibility.Collapsed;
                    bdrTrashCan.Visibility = Visibility.Collapsed;
                    break;
                case ControlType.ThemeTagHistory:
                    mLastPart = FocusPart.TrashCan;
                    break;
                default:
                    bdrTrashCan.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        #region コールバック登録

        /// <summary>
        /// Each Reg method replaces the callback for all rows, not just for rows created
        /// afterwards.
        /// </summary>
        public static void RegChangeDeleteTargetCallback(ChangeDeleteTargetCallback callback)
        {
            mChangeDeleteTargetCallback = callback;
        }

        public static void RegOnClickNameCallback(OnClickNameCallback callback)
        {
            mOnClickNameCallback = callback;
        }

        public static void RegChangeRecTargetCallback(ChangeRecTargetCallback callback)
        {
            mChangeRecTargetCallback = callback;
        }

        public static void RegDecideCloseCallback(DecideCloseCallback callback)
        {
            mDecideCloseCallback = callback;
        }

        public static void RegDecideSelectedCallback(DecideSelectedCallback callback)
        {
            mDecideSelectedCallback = callback;
        }

        #endregion

        /// <summary>
        /// タグ履歴を表示する
        /// </summary>
        /// <param name="history">タグ履歴(閉じるボタンは表示名のみ)</param>
        public void SetData(SettingInfo.TagHistory history)
        {
            // Decide, the click handlers and UpdateImage all read mHistory, so SetData must be
            // called before the row is shown or used; this holds for close-button rows too, since
            // UpdateImage runs here.
            mHistory = history;
            tblName.Text = history.themeTag;
            UpdateImage();
        }

        /// <summary>
        /// 選択状態の切替
        /// </summary>
        public void Select(bool isSelect)
        {
            // Selecting does not reset mFocusPart, so a row that is selected again keeps the part
            // last chosen.
            mIsSelected = isSelect;
            UpdateFocusPart();
        }

        /// <summary>
        /// キー入力(Enterで決定、左右で操作対象の移動)
        /// </summary>
        public void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    case Key.Return:
                        Decide();
                        break;
                    case Key.Left:
                        // Left stops at Name; the frame is still redrawn even when nothing moved.
                        if (mFocusPart > FocusPart.Name)
                        {
                            mFocusPart--;
                        }
                        UpdateFocusPart();
                        break;
                    case Key.Right:
                        // Right stops at mLastPart, so in a ThemeTagHistory row it moves Name,
                        // then Rec, then TrashCan; in other rows mLastPart is Name and nothing
                        // moves.
                        if (mFocusPart < mLastPart)
                        {
                            mFocusPart++;
                        }
                        UpdateFocusPart();
                        break;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UserControl_PreviewKeyDown " + ex.ToString());
            }
        }

        /// <summary>
        /// 決定
        /// </summary>
        private void Decide()
        {
            switch (mControlType)
            {
                case ControlType.CloseButton:
                    // The close row needs no history data; it only signals the host.
                    mDecideCloseCallback();
                    break;
                case ControlType.ThemeTagHistory:
                    // In a history row, the part chosen by the arrow keys picks the action, and
                    // Name reports the tag as selected for use.
                    switch (mFocusPart)
                    {
                        case FocusPart.Rec:
                            ChangeRecTarget();
                            break;
                        case FocusPart.TrashCan:
                            ChangeDeleteTarget();
                            break;
                        default:
                            mDecideSelectedCallback(mHistory, true);
                            break;
                    }
                    break;
                case ControlType.ThemeTagHistoryRecPlay:
                    // 録画再生中はタグの利用/未利用を切り替える
                    if (mDecideSelectedCallback(mHistory, !mHistory.useFlag))
                    {
                        mHistory.useFlag = !mHistory.useFlag;
                        UpdateImage();
                    }
                    break;
                default:
                    // The default case covers ThemeTagForRec rows, where Enter toggles the
                    // recording flag.
                    ChangeRecTarget();
                    break;
            }
        }

        /// <summary>
        /// 録画用タグの切替
        /// </summary>
        private void ChangeRecTarget()
        {
            // The host can refuse the change: for example, with recFlag false it is asked about
            // isTarget true, and only a true reply sets the flag and redraws.
            bool isTarget = !mHistory.recFlag;
            if (mChangeRecTargetCallback(mHistory, isTarget))
            {
                mHistory.recFlag = isTarget;
                UpdateImage();
            }
        }

        /// <summary>
        /// 削除対象の切替
        /// </summary>
        private void ChangeDeleteTarget()
        {
            // Unlike the rec toggle, the delete mark flips locally whatever the callback returns,
            // and the host gets only the tag text, not the history object.
            mIsDelete = !mIsDelete;
            mChangeDeleteTargetCallback(mHistory.themeTag, mIsDelete);
            UpdateImage();
        }

        /// <summary>
        /// 録画用タグ(録画再生中は利用中)と削除の画像を更新する
        /// </summary>
        private void UpdateImage()
        {
            // In playback rows the rec icon shows useFlag; in all other rows it shows recFlag.
            bool isOn = (mControlType == ControlType.ThemeTagHistoryRecPlay) ? mHistory.useFlag : mHistory.recFlag;
            imgRec.Source = isOn ? mMainWnd.dwHistoryRecOn.Source : mMainWnd.dwHistoryRecOff.Source;
            imgTrashCan.Source = mIsDelete ? mMainWnd.dwHistoryTrashCanSelect.Source : mMainWnd.dwHistoryTrashCan.Source;
        }

        /// <summary>
        /// 選択枠、操作対象の枠と左右の矢印を更新する
        /// </summary>
        private void UpdateFocusPart()
        {
            // A new brush is built on each call and is used only for the part frames.
            Brush focusBrush = new SolidColorBrush(AppConst.ACCOUNT_AND_TAG_FOCUS_COLOR);

            bdrSelect.BorderBrush = mIsSelected ? new SolidColorBrush(AppConst.SELECTED_TWEET_COLOR) : Brushes.Transparent;
            // 操作対象が複数ある行だけ、選んでいる対象に枠を付ける
            bool isPartFocus = mIsSelected && mLastPart != FocusPart.Name;
            bdrName.BorderBrush = (isPartFocus && mFocusPart == FocusPart.Name) ? focusBrush : Brushes.Transparent;
            bdrRec.BorderBrush = (isPartFocus && mFocusPart == FocusPart.Rec) ? focusBrush : Brushes.Transparent;
            bdrTrashCan.BorderBrush = (isPartFocus && mFocusPart == FocusPart.TrashCan) ? focusBrush : Brushes.Transparent;

            // Hidden rather than Collapsed keeps the arrows' space in the layout, so the row does
            // not shift as they appear and disappear.
            imgLeftAllow.Visibility = (isPartFocus && mFocusPart > FocusPart.Name) ? Visibility.Visible : Visibility.Hidden;
            imgRightAllow.Visibility = (isPartFocus && mFocusPart < mLastPart) ? Visibility.Visible : Visibility.Hidden;
        }

        #region イベント

        /// <summary>
        /// タグ名クリック(閉じるボタンは閉じる、タグはダブルクリックで決定)
        /// </summary>
        private void tblName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A close row closes on a single click. Other rows get a ClickCount 1 event first,
                // which reaches mOnClickNameCallback, and then a ClickCount 2 event, which selects
                // the tag.
                if (mControlType == ControlType.CloseButton)
                {
                    mDecideCloseCallback();
                }
                else if (e.ClickCount == 2)
                {
                    // The focus part is forced to Name so a double click selects the tag even if
                    // the keys had moved to Rec or TrashCan; it stays on Name afterwards.
                    mFocusPart = FocusPart.Name;
                    Decide();
                }
                else
                {
                    mOnClickNameCallback(this);
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".tblName_MouseLeftButtonDown " + ex.ToString());
            }
        }

        /// <summary>
        /// 録画用タグ(録画再生中は利用中)クリック
        /// </summary>
        private void imgRec_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // In playback rows a rec click goes through Decide to toggle useFlag via the host;
                // in other rows it toggles recFlag whatever part has focus.
                if (mControlType == ControlType.ThemeTagHistoryRecPlay)
                {
                    Decide();
                }
                else
                {
                    ChangeRecTarget();
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".imgRec_MouseLeftButtonUp " + ex.ToString());
            }
        }

        /// <summary>
        /// 削除クリック
        /// </summary>
        private void imgTrashCan_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The trash can is shown only in ThemeTagHistory rows, so only those rows receive
                // this click.
                ChangeDeleteTarget();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".imgTrashCan_MouseLeftButtonUp " + ex.ToString());
            }
        }

        #endregion
    }
}
