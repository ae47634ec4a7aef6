/*
 * Shows tag history entries as HistoryControl items and reports the user's choice back through a
 * SelectedCallback supplied by the opener. The HistoryType given to the constructor decides
 * whether the second row is shown and whether a close button is placed first in spRow1. It also
 * decides where Window_Loaded takes its entries from: the stored tag history in SettingInfo, or a
 * list passed earlier through SetTagListForPlaying. Clicks and toggles inside each HistoryControl
 * come back through handlers registered with HistoryControl in the constructor. Delete marks are
 * only collected in mDeleteList and are written to SettingInfo when the window closes, while key
 * handling moves the selection between the close button and the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using twitterAPforSV.Common;
using twitterAPforSV.UIControl;
using twitterAPforSV.Properties;

namespace twitterAPforSV
{
    public partial class HistoryWindow : Window
    {
        /// <summary>
        /// Window modes, numbered from 0 in declaration order; the constructor, Window_Loaded and
        /// the key handler branch on this value.
        /// </summary>
        public enum HistoryType
        {
            ThemeTagHistory = 0,
            ThemeTagHistoryRecPlay,
            ThemeTagForRec,
            SceneSearchHistory,
        }

        public HistoryType GetHistoryType()
        {
            return mControlType;
        }

        /// <summary>
        /// Signature of the opener's handler for a chosen entry; returning true lets the window
        /// close.
        /// </summary>
        public delegate bool SelectedCallback(SettingInfo.TagHistory history, bool isUse);

        /// <summary>
        /// Instance field, so it is false for every new window and the constructor always performs
        /// the registration.
        /// </summary>
        private bool isRegistCallback = false;
        private SelectedCallback mSelectedCallback = null;
        private MainWindow mMainWnd = null;
        private HistoryType mControlType;
        /// <summary>
        /// Viewport height compared against item bottoms in SelectListItemInDisplay; starts at 0.
        /// </summary>
        private double mScrollViewportHeight = 0.0;
        /// <summary>
        /// Theme tags marked for deletion; the same tag can appear more than once, and marks are
        /// used up when the window closes.
        /// </summary>
        private List<string> mDeleteList = new List<string>();
        /// <summary>
        /// Entries shown in ThemeTagHistoryRecPlay mode; they must be set through
        /// SetTagListForPlaying before the window loads, because Window_Loaded reads them only
        /// once.
        /// </summary>
        private List<SettingInfo.TagHistory> mTagListForPlaying;
        /// <summary>
        /// (-1, -1) means no fixed position; see Window_LocationChanged_1.
        /// </summary>
        private System.Windows.Point mWindowLocation = new System.Windows.Point(-1, -1);

        public HistoryWindow(HistoryType type, SelectedCallback callback, MainWindow mainWnd)
        {
            try
            {
                InitializeComponent();

                mMainWnd = mainWnd;
                mSelectedCallback = callback;

                mControlType = type;

            // Windows10のWatsonがfont-family:Microsoft Yahei(ヒラギノ角ゴ互換だが全角文字の情報に問題)のままだとハングするようなので応急処置
            if (CommonProc.ContainsSVVersion("3.21", ""))
            {
                this.FontFamily = new FontFamily("メイリオ");
            }

                // Only ThemeTagHistory keeps the second row; the other modes hide it and set its
                // height to 0, so it also gives up its space in the layout.
                switch (type)
                {
                    case HistoryType.ThemeTagHistory:
                        break;
                    case HistoryType.ThemeTagHistoryRecPlay:
                    case HistoryType.ThemeTagForRec:
                    case HistoryType.SceneSearchHistory:
                        this.spRow2.Visibility = Visibility.Hidden;
                        this.spRow2.Height = 0.0;
                        break;
                }

                // ×ボタン表示
                if (type == HistoryType.ThemeTagHistory || type == HistoryType.ThemeTagHistoryRecPlay)
                {
                    // In these two modes the close button becomes the first child of spRow1;
                    // Window_Loaded, the selection handler and the key handler all read
                    // spRow1.Children[0] expecting it there.
                    HistoryControl hisCtrl = new HistoryControl(HistoryControl.ControlType.CloseButton, mMainWnd);
                    SettingInfo.TagHistory history = new SettingInfo.TagHistory();
                    history.themeTag = "閉じる";
                    hisCtrl.SetData(history);
                    this.spRow1.Children.Add(hisCtrl);
                }

                if (!isRegistCallback)
                {
                    // Registers this window's handlers with HistoryControl, through which the
                    // items report name clicks, delete and recording toggles, close requests and
                    // selections.
                    HistoryControl.RegChangeDeleteTargetCallback(ChangeDeleteTargetCallback);
                    HistoryControl.RegOnClickNameCallback(ClickNameCallback);
                    HistoryControl.RegChangeRecTargetCallback(ChangeRecTargetCallback);
                    HistoryControl.RegDecideCloseCallback(DecideCloseCallback);
                    HistoryControl.RegDecideSelectedCallback(DecideSelectedCallback);

                    isRegistCallback = true;
                }
            }
            catch (Exception e)
            {
                // Errors during construction are only logged, so the window can still open with
                // only part of its setup done.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".HistoryWindow " + e.ToString());
            }
        }

        public void DecideCloseCallback()
        {
            try
            {
                this.Close();
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".DecideCloseCallback " + e.ToString());
            }
        }

        public void ClickNameCallback(HistoryControl historyCtrl)
        {
            try
            {
                // Makes the clicked item the list selection, which then runs
                // lbHistory_SelectionChanged to update the highlighting.
                this.lbHistory.SelectedItem = historyCtrl;
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ClickNameCallback " + e.ToString());
            }
        }

        public bool DecideSelectedCallback(SettingInfo.TagHistory history, bool isUse)
        {
            bool isSuccess = true;

            try
            {
                // With no handler set, the result stays true and the window stays open.
                if (mSelectedCallback != null)
                {
                    // The window closes only when the handler reports success; on false it stays
                    // open for another choice.
                    isSuccess = mSelectedCallback(history, isUse);

                    if (isSuccess)
                    {
                        this.Close();
                    }
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".DecideSelectedCallback " + e.ToString());
            }

            return isSuccess;
        }

        public bool ChangeRecTargetCallback(SettingInfo.TagHistory history, bool isTarget)
        {
            bool isSuccess = true;

            try
            {
                // SettingInfo may refuse the change; its flag is returned to the HistoryControl,
                // and a warning is shown when the change is refused.
                isSuccess = SettingInfo.GetInstance().ChangeRecTagHistoryData(ref history, isTarget);

                if (!isSuccess)
                {
                    MessageBox.Show(this, "タグの文字数の合計が140文字を超えるため、録画用タグにできません。", Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ChangeRecTargetCallback " + e.ToString());
            }

            return isSuccess;
        }

        public bool ChangeDeleteTargetCallback(string keyword, bool isDelete)
        {
            try
            {
                // Marking adds the tag; unmarking removes only the last matching occurrence, so
                // each unmark cancels one mark. The method returns true in every case.
                if (isDelete)
                {
                    this.mDeleteList.Add(keyword);
                }
                else
                {
                    for (int i = this.mDeleteList.Count - 1; i >= 0; i--)
                    {
                        if (this.mDeleteList[i].Equals(keyword))
                        {
                            this.mDeleteList.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".ChangeDeleteTargetCallback " + e.ToString());
            }

            return true;
        }

        public void SetTagListForPlaying(List<SettingInfo.TagHistory> tagList)
        {
            try
            {
                this.mTagListForPlaying = tagList;
            }
            catch (Exception e)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".SetTagListForPlaying " + e.ToString());
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // SceneSearchHistory has no case here and keeps the ThemeTagHistory control type.
                HistoryControl.ControlType ctrlType = HistoryControl.ControlType.ThemeTagHistory;

                switch (mControlType)
                {
                    case HistoryType.ThemeTagHistoryRecPlay:
                        ctrlType = HistoryControl.ControlType.ThemeTagHistoryRecPlay;
                        break;
                    case HistoryType.ThemeTagForRec:
                        ctrlType = HistoryControl.ControlType.ThemeTagForRec;
                        break;
                }

                List<SettingInfo.TagHistory> dataTemp = new List<SettingInfo.TagHistory>();

                // Only these two modes fill the list; ThemeTagForRec and SceneSearchHistory open
                // with it empty, and in RecPlay mode a null list also leaves it empty.
                if (this.mControlType == HistoryType.ThemeTagHistory)
                {
                    SettingInfo.GetInstance().GetTagHistoryData(ref dataTemp);

                    for (int i = 0; i < dataTemp.Count; i++)
                    {
                        HistoryControl ctrl = new HistoryControl(ctrlType, mMainWnd);
                        ctrl.SetData(dataTemp[i]);
                        lbHistory.Items.Add(ctrl);
                    }
                }
                else if (this.mControlType == HistoryType.ThemeTagHistoryRecPlay && this.mTagListForPlaying != null)
                {
                    for (int i = 0; i < this.mTagListForPlaying.Count; i++)
                    {
                        HistoryControl ctrl = new HistoryControl(ctrlType, mMainWnd);
                        ctrl.SetData(this.mTagListForPlaying[i]);
                        lbHistory.Items.Add(ctrl);
                    }
                }

                // Starts on the first entry; with an empty list the close button, if present, is
                // highlighted instead.
                if (lbHistory.Items.Count > 0)
                {
                    lbHistory.SelectedIndex = 0;
                }
                else if (this.spRow1.Children.Count > 0)
                {
                    HistoryControl closeCtrl = this.spRow1.Children[0] as HistoryControl;

                    if (closeCtrl != null)
                    {
                        closeCtrl.Select(true);
                    }
                }

                this.lbHistory.Focus();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".Window_Loaded " + ex.ToString());
            }
        }

        private void Window_Closed_1(object sender, EventArgs e)
        {
            try
            {
                SettingInfo setting = SettingInfo.GetInstance();

                // Matches history entries against delete marks from the end: each mark removes at
                // most one matching entry and is then used up. Example: history [a, b, c] with
                // marks [b] becomes [a, c].
                if (this.mControlType == HistoryType.ThemeTagHistory)
                {
                    List<SettingInfo.TagHistory> dataTemp = new List<SettingInfo.TagHistory>();
                    setting.GetTagHistoryData(ref dataTemp);

                    for (int i = dataTemp.Count - 1; i >= 0; i--)
                    {
                        for (int k = this.mDeleteList.Count - 1; k >= 0; k--)
                        {
                            if (dataTemp[i].themeTag.Equals(this.mDeleteList[k]))
                            {
                                dataTemp.RemoveAt(i);
                                this.mDeleteList.RemoveAt(k);
                                break;
                            }
                        }
                    }
                    setting.SetTagHistoryData(ref dataTemp);
                }

                // Settings are saved on close in every mode, not only when entries were deleted.
                setting.Save();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".Window_Closed_1 " + ex.ToString());
            }
        }

        private void lbHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Keeps each HistoryControl's own highlight in step with the ListBox selection:
                // the added item is highlighted and scrolled into view, and the removed one is
                // cleared below.
                if (e.AddedItems.Count > 0)
                {
                    HistoryControl newSelected = e.AddedItems[0] as HistoryControl;
                    newSelected.Select(true);
                    lbHistory.ScrollIntoView(newSelected);

                    if (this.mControlType == HistoryType.ThemeTagHistory || this.mControlType == HistoryType.ThemeTagHistoryRecPlay) 
                    {
                        // 先頭にいるはずの閉じるボタンを非選択にする
                        HistoryControl closeCtrl = this.spRow1.Children[0] as HistoryControl;

                        if (closeCtrl != null)
                        {
                            closeCtrl.Select(false);
                        }
                    }
                }

                if (e.RemovedItems.Count > 0)
                {
                    HistoryControl newSelected = e.RemovedItems[0] as HistoryControl;
                    newSelected.Select(false);
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".lbHistory_SelectionChanged " + ex.ToString());
            }
        }
        private void lbHistory_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        private void lbHistory_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Window_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            try
            {
                // Keys act on the selected list item, or on the close button when nothing in the
                // list is selected.
                HistoryControl target = null;

                if (this.lbHistory.SelectedItem != null)
                {
                    target = this.lbHistory.SelectedItem as HistoryControl;
                }
                else if (this.spRow1.Children.Count > 0)
                {
                    target = this.spRow1.Children[0] as HistoryControl;
                }

                switch (e.Key)
                {
                    // Enter and the left and right arrows are passed to the target control and
                    // marked handled, so the ListBox does not react to them as well.
                    case Key.Return:
                    case Key.Left:
                    case Key.Right:
                        if (target != null)
                        {
                            target.UserControl_PreviewKeyDown(sender, e);
                            e.Handled = true;
                        }
                        break;
                    case Key.Down:
                        // Down moves from the close button (index -1) to the first item and stops
                        // at the last item; the key is marked handled in every mode, so the
                        // ListBox's own arrow handling never runs.
                        if (this.mControlType == HistoryType.ThemeTagHistory || this.mControlType == HistoryType.ThemeTagHistoryRecPlay)
                        {
                            int nextSelectedIndex = this.lbHistory.SelectedIndex;

                            if (nextSelectedIndex == -1)
                            {
                                if (this.lbHistory.Items.Count > 0)
                                {
                                    this.lbHistory.SelectedIndex = 0;
                                }
                            }
                            else
                            {
                                nextSelectedIndex++;

                                if (nextSelectedIndex < this.lbHistory.Items.Count)
                                {
                                    this.lbHistory.SelectedIndex = nextSelectedIndex;
                                }
                            }
                        }
                        e.Handled = true;
                        break;
                    case Key.Up:
                        if (this.mControlType == HistoryType.ThemeTagHistory || this.mControlType == HistoryType.ThemeTagHistoryRecPlay)
                        {
                            // Up from the first item leaves the list, then highlights and focuses
                            // the close button; from the close button (index -1) the key is left
                            // unhandled.
                            if (this.lbHistory.SelectedIndex == 0)
                            {
                                this.lbHistory.SelectedIndex = -1;
                                this.lbHistory.SelectedItem = null;

                                HistoryControl closeCtrl = this.spRow1.Children[0] as HistoryControl;

                                if (closeCtrl != null)
                                {
                                    closeCtrl.Select(true);
                                    closeCtrl.Focus();
                                }

                                e.Handled = true;
                            }
                            else if (this.lbHistory.SelectedIndex > 0)
                            {
                                this.lbHistory.SelectedIndex = this.lbHistory.SelectedIndex - 1;
                                e.Handled = true;
                            }
                        }
                        break;
                    case Key.End:
                    case Key.Home:
                        {
                            // Home and End go to the owner's key handler when the owner is a
                            // TweetDispWindow, and are marked handled either way.
                            TweetDispWindow tweetWnd = this.Owner as TweetDispWindow;

                            if(tweetWnd != null)
                            {
                                tweetWnd.Window_PreviewKeyDown(sender, e);
                            }
                            
                            e.Handled = true;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".Window_PreviewKeyDown_1 " + ex.ToString());
            }
        }

        /// <summary>
        /// Selects the topmost or bottommost visible item. Item positions are mapped from screen
        /// coordinates into the ListBox, so Y 0 is its top edge; items must be FrameworkElements
        /// that implement ITweetControlBase.
        /// </summary>
        private void SelectListItemInDisplay(ListBox listBox, bool isTop)
        {
            if (isTop)
            {
                for (int i = 0; i < listBox.Items.Count; i++)
                {
                    FrameworkElement item = listBox.Items[i] as FrameworkElement;
                    Point itemPos = listBox.PointFromScreen(item.PointToScreen(new Point(0, 0)));

                    // Takes the first item whose top is at or below the ListBox top, skipping
                    // dummy items.
                    if (itemPos.Y >= 0)
                    {
                        if ((item as ITweetControlBase).IsDummy()) continue;

                        listBox.SelectedIndex = i;
                        return;
                    }
                }
            }
            else
            {
                for (int i = (listBox.Items.Count - 1); i >= 0; i--)
                {
                    FrameworkElement item = listBox.Items[i] as FrameworkElement;
                    Point itemPos = listBox.PointFromScreen(item.PointToScreen(new Point(0, 0)));

                    // Takes the last item whose bottom lies within mScrollViewportHeight, with 1.5
                    // units of slack. Example: an item at Y 100 with height 30 fits once the
                    // viewport is 128.5 or taller.
                    if (itemPos.Y + item.ActualHeight - 1.5 <= this.mScrollViewportHeight)
                    {
                        if (i == (listBox.Items.Count - 1))
                        {
                            ITweetControlBase last = listBox.Items[i] as ITweetControlBase;
                            bool isDummy = last.IsDummy();                            
                        }

                        listBox.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        private void lbHistory_ScrollChanged_1(object sender, ScrollChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clears the fixed position, so later moves are no longer reverted.
        /// </summary>
        public void InitWindowLocation()
        {
            this.mWindowLocation.X = -1;
            this.mWindowLocation.Y = -1;
        }

        /// <summary>
        /// Fixes the window at (X, Y); from then on every location change moves it back there.
        /// </summary>
        public void DecideWindowLocation(double X,double Y)
        {
            this.mWindowLocation.X = X;
            this.mWindowLocation.Y = Y;
        }
        
        private void Window_LocationChanged_1(object sender, EventArgs e)
        {
            try
            {
                // ウィンドウの初期値が(-1,-1)なので、無視する
                if (mWindowLocation.X < 0 && mWindowLocation.Y < 0)
                {
                    return;
                }

                // Moves the window back to the fixed position on each move; this is skipped only
                // when both coordinates are negative, so (-1, 200) still pins the window.
                this.Left = mWindowLocation.X;
                this.Top = mWindowLocation.Y;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".Window_LocationChanged_1 " + ex.Message);
            }
        }
    }
}
