/*
 * Event handling for the tweet display window's scene search panel and window chrome, plus small
 * nested holders for request parameters and for the options shown in the search-detail combo
 * boxes. The view/value option classes map display strings to SettingInfo enum values and fall
 * back to the enum's All member when nothing matches. The three filter combo boxes all route
 * through EnableBtnSceneSearch, which sets the search and clear buttons from the trimmed keyword
 * and the selected indexes. In most handlers exceptions are caught and written to AppLog instead
 * of propagating to WPF.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using twitterAPforSV.Common;

namespace twitterAPforSV
{
    /// <summary>
    /// TweetDispWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TweetDispWindow : Window
    {
        #region タイムラインツイートの取得情報

        // ツイートの取得情報
        class TweetMargeResult
        {
            public enum MargeType
            {
                Before,
                After,
                Update
            }

            // 追加か？
            public MargeType mType;

            // 追加数
            public int mAddCount;

            // 削除数
            public int mDelCount;
        }

        /// <summary>
        /// Holds the parameters of one tweet request, so a new request can be checked against the
        /// last one.
        /// </summary>
        class RequestTweetDataInfo
        {
            /// <summary>
            /// A fresh instance has fromDate true, time DateTime.MinValue, id 0 and isNext true, so
            /// Compare on a new instance is true only for exactly those arguments.
            /// </summary>
            public bool mFromDate = true;
            public DateTime mTime = DateTime.MinValue;
            public ulong mTweetId = 0;
            public bool mIsNext = true;

            /// <summary>
            /// True only when all four fields equal the arguments; DateTime equality compares
            /// ticks, so two times differing only in Kind still match.
            /// </summary>
            public bool Compare(bool fromDate, DateTime time, ulong tweetId, bool isNext)
            {
                if (mFromDate == fromDate &&
                    mTime == time &&
                    mTweetId == tweetId &&
                    mIsNext == isNext)
                {
                    return true;
                }

                return false;
            }
        }

        // ツイートの取得情報
        class RequestSearchDataInfo
        {
            /// <summary>
            /// Starts at id 0 with the direction flag true until a caller sets them.
            /// </summary>
            public ulong mSearchId = 0;
            public bool mIsUp = true;
        }

        #endregion

        #region 検索詳細の設定情報
        // 番組の見た/見てないの選択肢
        class LookTypeInfo
        {
            public string view;
            public SettingInfo.LookType value;

            /// <summary>
            /// Uses none of the instance fields; it only returns SettingInfo.ToStringExt for the
            /// given value.
            /// </summary>
            public string ToView(SettingInfo.LookType e)
            {
                return SettingInfo.ToStringExt(e);
            }

            /// <summary>
            /// Linear scan in which the first entry whose view compares equal via CompareTo wins;
            /// every entry's view must be non-null, and no match returns LookType.All.
            /// </summary>
            public SettingInfo.LookType ToValue(string view, List<LookTypeInfo> list)
            {
                SettingInfo.LookType ret;

                foreach (var e in list)
                {
                    if (e.view.CompareTo(view) == 0)
                    {
                        ret = e.value;
                        return ret;
                    }

                }

                return SettingInfo.LookType.All;
            }
        }

        // 録画日の選択肢
        public class RecordDateTypeInfo
        {
            public string view;
            public SettingInfo.RecordDateType value;

            public string ToView(SettingInfo.RecordDateType value)
            {
                return SettingInfo.ToStringExt(value);
            }

            /// <summary>
            /// Unlike LookTypeInfo.ToValue this uses string ==, an ordinal comparison, so a null
            /// view matches an entry whose view is also null; no match returns RecordDateType.All.
            /// </summary>
            public SettingInfo.RecordDateType ToValue(string view, List<RecordDateTypeInfo> list)
            {
                SettingInfo.RecordDateType ret;

                foreach (var e in list)
                {
                    if (e.view == view)
                    {
                        ret = e.value;
                        return ret;
                    }

                }

                return SettingInfo.RecordDateType.All;
            }

        }

        // ジャンルの選択肢
        class GenreInfo
        {
            public string view;
            public SettingInfo.GenreType value;

            public string ToView(SettingInfo.GenreType value)
            {
                return SettingInfo.ToStringExt(value);
            }

            /// <summary>
            /// Same first-match scan with ordinal ==; an unknown or empty view string yields
            /// GenreType.All.
            /// </summary>
            public SettingInfo.GenreType ToValue(string view, List<GenreInfo> list)
            {
                SettingInfo.GenreType ret;

                foreach (var e in list)
                {
                    if (e.view == view)
                    {
                        ret = e.value;
                        return ret;
                    }

                }

                return SettingInfo.GenreType.All;
            }
        }

        #endregion

        public delegate void UpdateSetting();

        #region シーン検索リストの変更検出
        /// <summary>
        /// Preview runs before the list itself scrolls, so AllClearIsScrollByAddFlag resets those
        /// flags on any wheel movement over the scene search list.
        /// </summary>
        private void lbSceneSearch_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                AllClearIsScrollByAddFlag();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".lbSceneSearch_PreviewMouseWheel " + ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Every size change of this window calls UpdateHistoryWindowPos.
        /// </summary>
        private void Window_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            try
            {
                UpdateHistoryWindowPos();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + "Window_SizeChanged_1 " + ex.ToString());
            }
        }

        #region シーン検索の条件変更時の処理

        // シーン検索の条件が変更された
        private void cbViewStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // All three filter combo boxes share this handler logic, so their selection changes
            // only re-evaluate the button states.
            EnableBtnSceneSearch();
        }

        private void cbRecDate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableBtnSceneSearch();
        }

        private void cbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableBtnSceneSearch();
        }

        // シーン検索の適用ボタン制御
        private void EnableBtnSceneSearch()
        {
            try
            {

                // Trimmed, so a keyword of only spaces counts as empty.
                var keyword = tbxSceneSearchKeyword.Text.Trim();

                // Index 0 in each combo box is the only selection that counts as no filter here.
                if (keyword.Length > 0
                    || cbViewStatus.SelectedIndex != 0
                    || cbRecDate.SelectedIndex != 0
                    || cbCategory.SelectedIndex != 0)
                {
                    // Searching needs a keyword even when filters are set; for example, an empty
                    // keyword with cbRecDate at index 2 leaves search disabled but clear enabled.
                    btnSceneSearch.IsEnabled = keyword.Length == 0 ? false : true;
                    btnSceneSearchClear.IsEnabled = true;

                }
                else
                {
                    // Reached only when the keyword is empty and all three boxes are at index 0,
                    // so there is nothing to search or clear.
                    btnSceneSearch.IsEnabled = false;
                    btnSceneSearchClear.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".EnableBtnSceneSearch " + ex.ToString());
            }
        }

        // シーン検索の絞り込み詳細ロード時
        private void gdSearchDetail_Loaded(object sender, RoutedEventArgs e)
        {
            // 高DPIで発生する不具合対応
            if (CommonProc.mDpiXRatio != 1)
            {
                if (gdSearchDetail.Margin.Left == 50) // 250*200/1000(拡大率)=50
                {
                    // After this the left margin is 25, so later Loaded events no longer match 50
                    // and the margin is not shrunk twice.
                    gdSearchDetail.Margin = new Thickness(25, 5, 0, 0); // 125*200/1000(拡大率)=25
                }
            }
        }

        #endregion

        private void tbxSceneSearchKeyword_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    case Key.Enter:
                        // Enter with an empty or whitespace-only keyword does nothing; otherwise
                        // the click handler is called directly with null event args, so it must
                        // not read its event argument.
                        var keyword = tbxSceneSearchKeyword.Text.Trim();
                        if (string.IsNullOrEmpty(keyword))
                        {
                            return;
                        }
                        else
                        {
                            btnSceneSearch_Click(btnSceneSearch, null);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".tbxSceneSearchKeyword_KeyDown " + ex.ToString());
            }
        }

        private void tbxSearchKeyword_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    case Key.Enter:

                        // The bitwise test is true for any modifier combination that includes
                        // Shift, such as Ctrl+Shift+Enter, which then goes to the previous search;
                        // both branches pass btnSceneSearch as sender.
                        if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0)
                        {
                            btnPrevSearch_Click(btnSceneSearch, null);
                        }
                        else
                        {
                            btnNextSearch_Click(btnSceneSearch, null);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".tbxSceneSearchKeyword_KeyDown " + ex.ToString());
            }
        }

        private void tabRecommend_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Returns early while the main window reports IsLockMsg; neither branch sets
                // e.Handled.
                if (mMainWnd.IsLockMsg())
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + "tabRecommend_PreviewMouseLeftButtonDown " + ex.ToString());
            }
        }

        #region 最小最大化・移動処理

        private void btn_Clo_Click(object sender, RoutedEventArgs e)
        {
            // Close goes through the normal Closing and Closed events of the window.
            Close();
        }

        private void btn_Min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        #endregion
    }
}
