/*
 * Shows one program from the scene search results, either as a summary row with its hit count or
 * as the program header of the expanded view. Data comes from a search-result tweet through
 * SetData or from another instance through CopyData, and DispData fills the texts. ChangeDispMode
 * flips between the two modes. The selection and focus flags pick the frame colour. Enter or a
 * double click in a summary row asks the owner window to expand this program through
 * ChangeResultDispMode(true, this).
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
    /// SearchResultProgramControl.xaml の相互作用ロジック
    /// シーン検索結果の番組(まとめ表示の1行、展開表示の番組欄)
    /// </summary>
    public partial class SearchResultProgramControl : UserControl, ITweetControlBase
    {
        /// <summary>
        /// 表示しているツイート画面
        /// </summary>
        private TweetDispWindow mOwner;

        /// <summary>
        /// 検索結果情報
        /// </summary>
        private AppData.TweetData.SearchResultEntity mSearchResultData = new AppData.TweetData.SearchResultEntity();

        /// <summary>
        /// 視聴済みか
        /// </summary>
        private bool mLooked;

        /// <summary>
        /// 展開表示の番組欄か
        /// </summary>
        private bool mIsOpen;

        /// <summary>
        /// 選択中か
        /// </summary>
        private bool mIsSelected;

        /// <summary>
        /// フォーカスを持っているか
        /// </summary>
        private bool mIsFocused;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="owner">ツイート画面</param>
        /// <param name="contextMenu">右クリックメニュー</param>
        public SearchResultProgramControl(TweetDispWindow owner, ContextMenu contextMenu)
        {
            InitializeComponent();

            mOwner = owner;
            // The menu is supplied by the caller rather than built here.
            this.ContextMenu = contextMenu;
        }

        /// <summary>
        /// 検索結果情報
        /// </summary>
        public AppData.TweetData.SearchResultEntity SearchResultData
        {
            get { return mSearchResultData; }
        }

        /// <summary>
        /// 検索結果のツイートから番組を表示する
        /// </summary>
        /// <param name="data">検索結果のツイート</param>
        public void SetData(AppData.TweetData data)
        {
            // Only the tweet's search entity is kept; mLooked is left as it was, and DispData
            // redraws it with the new program.
            mSearchResultData = data.searchResultEntity;
            DispData();
        }

        /// <summary>
        /// 他の番組コントロールの表示内容を複製する
        /// </summary>
        /// <param name="source">複製元</param>
        public void CopyData(SearchResultProgramControl source)
        {
            // The search entity and the viewed flag are taken from the source, but mIsOpen,
            // selection and focus are not, so the copy keeps its own display mode.
            mSearchResultData = source.mSearchResultData;
            mLooked = source.mLooked;
            DispData();
        }

        /// <summary>
        /// まとめ表示の行と展開表示の番組欄を切り替える
        /// </summary>
        public void ChangeDispMode()
        {
            // Each call toggles the mode; a new control starts in summary mode, so the first call
            // switches it to the expanded header.
            mIsOpen = !mIsOpen;
            // 展開表示ではヒット件数を画面側で表示する
            tblHitCnt.Visibility = mIsOpen ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 視聴状態を表示する
        /// </summary>
        /// <param name="looked">視聴済みか</param>
        public void UpdateViewState(bool looked)
        {
            mLooked = looked;
            // The text comes from SettingInfo.ToStringExt for the matching LookType, and the flag
            // is kept so CopyData and DispData can reapply it.
            tblViewState.Text = SettingInfo.ToStringExt(looked ? SettingInfo.LookType.Looked : SettingInfo.LookType.UnLook);
        }

        /// <summary>
        /// 番組情報を表示する
        /// </summary>
        private void DispData()
        {
            tblProgramName.Text = mSearchResultData.programName;
            tblServiceName.Text = mSearchResultData.serviceName;
            tblStartTime.Text = CommonProc.GetAbsoluteTime(mSearchResultData.startTime);
            // A hit count of 5 shows as "5件".
            tblHitCnt.Text = string.Format("{0}件", mSearchResultData.hitCnt);
            // Reapplies the stored viewed flag so the state text matches after SetData or
            // CopyData.
            UpdateViewState(mLooked);
        }

        /// <summary>
        /// 決定(まとめ表示から番組のツイートを展開する)
        /// </summary>
        private void Decide()
        {
            // In the expanded header, deciding does nothing; only summary rows ask the owner to
            // expand.
            if (!mIsOpen)
            {
                mOwner.ChangeResultDispMode(true, this);
            }
        }

        /// <summary>
        /// 選択枠を更新する
        /// </summary>
        private void UpdateSelectFrame()
        {
            if (!mIsSelected)
            {
                bdrSelect.BorderBrush = Brushes.Transparent;
            }
            else
            {
                // As in the channel rows, an unselected row is transparent and a selected one
                // shows the focused or unfocused colour.
                bdrSelect.BorderBrush = new SolidColorBrush(mIsFocused ? AppConst.SELECTED_TWEET_COLOR : AppConst.UNSELECTED_TWEET_COLOR);
            }
        }

        /// <summary>
        /// ダブルクリックで決定
        /// </summary>
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Decide();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UserControl_MouseDoubleClick " + ex.ToString());
            }
        }

        #region ITweetControlBase

        /// <summary>
        /// 文字サイズ変更
        /// </summary>
        public void SetFontSize(string fontSizeStr)
        {
            this.FontSize = (double)new FontSizeConverter().ConvertFromString(fontSizeStr);
        }

        /// <summary>
        /// ダミーか？
        /// </summary>
        public bool IsDummy()
        {
            return false;
        }

        /// <summary>
        /// 選択状態の切替
        /// </summary>
        public void Select(bool isSelect)
        {
            mIsSelected = isSelect;
            UpdateSelectFrame();
        }

        /// <summary>
        /// フォーカス取得
        /// </summary>
        public new void GotFocus()
        {
            mIsFocused = true;
            UpdateSelectFrame();
        }

        /// <summary>
        /// フォーカス喪失
        /// </summary>
        public new void LostFocus()
        {
            mIsFocused = false;
            UpdateSelectFrame();
        }

        /// <summary>
        /// キー入力(Enterで決定)
        /// </summary>
        public void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Return acts; other keys are left unhandled.
                if (e.Key == Key.Return)
                {
                    Decide();
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UserControl_PreviewKeyDown " + ex.ToString());
            }
        }

        /// <summary>
        /// コントロールの種類
        /// </summary>
        public AppConst.ControlType GetControlType()
        {
            return AppConst.ControlType.SearchResultProgram;
        }

        /// <summary>
        /// ID(検索番号)
        /// </summary>
        public UInt64 GetID()
        {
            // Rows are identified by the search number of their result, not by any program or
            // service ID.
            return mSearchResultData.searchId;
        }

        #endregion
    }
}
