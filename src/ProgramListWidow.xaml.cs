/*
 * Shows a list of candidate programs in a DataGrid and lets the user pick one; after DialogResult
 * is true the caller reads mSelectedIndex. The list is turned into a DataTable of display strings
 * whose view feeds the grid, and the grid stays hidden until the Loaded handler has sized its
 * columns. The OK button is enabled only while a row is selected, while PreviewKeyDown routes Up
 * and Down to PushUpDownKey and Enter to the OK handler. An empty list is shown as an empty grid,
 * and confirming it closes with false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace twitterAPforSV
{
    /// <summary>
    /// ProgramListWidow.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgramListWidow : Window
    {
        /// <summary>
        /// Never null after the constructor; a null argument becomes an empty list so Count checks
        /// below are safe.
        /// </summary>
        private List<AppData.CandidateReserveProgram> mProgramList;
        private System.Data.DataTable mProgramTable;
        /// <summary>
        /// Index of the chosen grid row, still -1 unless OK closed the dialog with a non-empty
        /// list. Rows are added in list order, so in an unsorted grid it is also the list index.
        /// </summary>
        public int mSelectedIndex = -1;

        /// <summary>
        /// ProgramListWidow
        /// </summary>
        /// <param name="programList">番組リスト</param>
        public ProgramListWidow(List<AppData.CandidateReserveProgram> programList)
        {
            InitializeComponent();
            // A null argument becomes an empty list, so the later Count checks never see null.
            this.mProgramList = programList == null ? new List<AppData.CandidateReserveProgram>() : programList;

            InitControl();
        }

        /// <summary>
        /// コントロール初期化
        /// </summary>
        private void InitControl()
        {
            // OK starts disabled; dgRecommend_SelectionChanged enables it once a row is selected.
            this.btnConfirm.IsEnabled = false;
            this.dgRecommend.ItemsSource = this.CreateProgramTable(this.mProgramList);
            // The grid is hidden until dgRecommend_Loaded has set the column widths, so the user
            // never sees them jump.
            this.dgRecommend.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// DataGridリストをロードした時発行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgRecommend_Loaded(object sender, RoutedEventArgs e)
        {
            // DataGridのテンプレートを更新するため
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (this.mProgramList.Count != 0)
                    {
                        // Runs at Loaded priority so the ActualWidth values are measured. Widths:
                        // Channel 1.2 data widths, Kyoku one, Bangumi the rest after 20 is
                        // reserved. With grid 800, data 100 and show time 120: base 780, Channel
                        // 120, Kyoku 100, Bangumi 780 - 320 - 120 = 340, and the five columns
                        // total 780.
                        double baseWidth = this.dgRecommend.ActualWidth - 20;
                        double dataWidth = this.dgColData.ActualWidth;
                        double showTimeWidth = this.dgColShowTime.ActualWidth;
                        this.dgColChannel.Width = dataWidth * 1.2;
                        this.dgColKyoku.Width = dataWidth;
                        this.dgColBangumi.Width = baseWidth - (dataWidth * 3.2) - showTimeWidth;
                    }
                    else
                    {
                        // With no rows the other columns keep their widths and Bangumi takes what
                        // is left, less the same 20.
                        this.dgColBangumi.Width = dgRecommend.ActualWidth - (this.dgColChannel.ActualWidth + this.dgColData.ActualWidth + this.dgColKyoku.ActualWidth + this.dgColShowTime.ActualWidth) - 20;
                    }
                    this.dgRecommend.Visibility = Visibility.Visible;
                }
                catch (Exception ex)
                {
                    Common.AppLog.OutLog(Common.AppLog.LogLevel.Error, this.GetType().FullName + ".dgRecommend_Loaded Invoke " + ex.ToString());
                }

            }), System.Windows.Threading.DispatcherPriority.Loaded);
            // These run at once, before the queued width code, so the first row is selected and OK
            // enabled as soon as the grid loads.
            this.dgRecommend.SelectedIndex = 0;
            this.dgRecommend.Focus();
        }

        /// <summary>
        /// dgRecommend用のDataTable生成
        /// </summary>
        /// <param name="list">番組リスト</param>
        private System.Data.DataView CreateProgramTable(List<AppData.CandidateReserveProgram> list)
        {
            string strCannel = String.Empty;
            string strBroadcastingStation = String.Empty;
            string strTitleName = String.Empty;
            string strDate = String.Empty;
            string strTime = String.Empty;

            System.Data.DataRow dataRow;
            this.mProgramTable = new System.Data.DataTable();
            this.mProgramTable.TableName = "ReserveProgramTable";

            this.mProgramTable.Columns.Add("Cannel", typeof(string));
            this.mProgramTable.Columns.Add("BroadcastingStation", typeof(string));
            this.mProgramTable.Columns.Add("TitleName", typeof(string));
            this.mProgramTable.Columns.Add("Date", typeof(string));
            this.mProgramTable.Columns.Add("Time", typeof(string));

            for (int cnt = 0; cnt < list.Count; cnt++)
            {
                // One source name is shortened for display; every other source name is shown as it
                // is.
                strCannel = list[cnt].sourceName == "地上デジタル" ? "地デジ" : list[cnt].sourceName;
                string channelNo = list[cnt].channelNo.ToString();
                // Channel numbers are zero-padded to three digits: 5 becomes "005", 12 becomes
                // "012", and 123 or longer stays as is, so a row reads like "<source> 005CH".
                channelNo = channelNo.Length == 1 ? "00" + channelNo : (channelNo.Length == 2 ? "0" + channelNo : channelNo);
                strCannel = strCannel + " " + channelNo + "CH";
                strBroadcastingStation = Control.TwitterAPControl.GetInstance().GetBroadcastingStation(list[cnt]);
                strTitleName = list[cnt].titleName;
                strDate = list[cnt].sourceStart.ToString("yyyy/MM/dd");
                // The time column shows only hours and minutes of start and end, e.g.
                // "21:00-22:54"; the date comes from the start time alone.
                strTime = list[cnt].sourceStart.ToString("HH:mm") + "-" + list[cnt].sourceEnd.ToString("HH:mm");

                // DataTableに行を追加する。
                dataRow = this.mProgramTable.NewRow();
                dataRow["Cannel"] = strCannel;
                dataRow["BroadcastingStation"] = strBroadcastingStation;
                dataRow["TitleName"] = strTitleName;
                dataRow["Date"] = strDate;
                dataRow["Time"] = strTime;
                this.mProgramTable.Rows.Add(dataRow);
            }
            System.Data.DataView dataView = new System.Data.DataView(this.mProgramTable);
            return dataView;
        }

        /// <summary>
        /// SelectedIndexが変わったとき発行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgRecommend_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, which is also the case for an empty
            // grid.
            if (this.dgRecommend.SelectedIndex != -1)
            {
                this.btnConfirm.IsEnabled = true;
            }
            else
            {
                this.btnConfirm.IsEnabled = false;
            }
        }

        /// <summary>
        /// ＯＫボタン押下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfirm_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With an empty list there is nothing to return, so the dialog closes with false and
            // mSelectedIndex stays -1.
            if (this.mProgramList.Count != 0)
            {
                this.mSelectedIndex = this.dgRecommend.SelectedIndex;
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }
        }

        /// <summary>
        /// キャンセルボタン押下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Window_PreviewKeyDownイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:    //↑キー
                case Key.Down:  //↓キー
                    // Both arrow keys go through PushUpDownKey, which stops at the first and last
                    // rows.
                    this.PushUpDownKey(e);
                    break;
                case Key.Return: //Enterキー
                    // Enter calls the handler directly, except while a non-empty list has no
                    // selection. With an empty list this closes the dialog with false.
                    if (this.mProgramList.Count == 0 || this.dgRecommend.SelectedIndex != -1)
                    {
                        this.btnConfirm_Click(sender, e);
                    }
                    break;
                case Key.Right: //→キー
                    break;
            }
        }

        /// <summary>
        /// [↑][↓]キー押下
        /// </summary>
        /// <param name="e"></param>
        private void PushUpDownKey(System.Windows.Input.KeyEventArgs e)
        {
            int selectedIndex = this.dgRecommend.SelectedIndex;
            // Without a current selection the arrows do nothing here.
            if (selectedIndex == -1)
            {
                return;
            }
            switch (e.Key)
            {
                case Key.Up:     //↑キー
                    {
                        if (0 < selectedIndex)
                        {
                            // The current cell is set on the row being left before the selection
                            // moves, keeping the two in step. At index 0 Up does nothing.
                            this.dgRecommend.CurrentCell = new DataGridCellInfo(this.dgRecommend.Items[selectedIndex], this.dgRecommend.Columns[0]);
                            this.dgRecommend.SelectedIndex = selectedIndex - 1;
                        }
                    }
                    break;
                case Key.Down:  //↓キー
                    {
                        // At the last row Down does nothing, e.g. with 3 rows and index 2 the
                        // selection stays put.
                        if (selectedIndex != this.dgRecommend.Items.Count - 1)
                        {
                            this.dgRecommend.CurrentCell = new DataGridCellInfo(this.dgRecommend.Items[selectedIndex], this.dgRecommend.Columns[0]);
                            this.dgRecommend.SelectedIndex = selectedIndex + 1;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// OnSourceInitialized
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Called after the window handle exists, which SetNoIconWindow works on.
            Common.CommonProc.SetNoIconWindow(this);
        }
    }
}
