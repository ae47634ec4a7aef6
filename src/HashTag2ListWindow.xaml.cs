/*
 * Edits the per-station hashtag settings in a DataGrid and writes them back when the window
 * closes. prepareWindow reads the settings from SettingInfo, keeps a pre-edit copy, and binds the
 * grid to a DataTable built from them, while mHashTag2 holds each row's current tag at the same
 * index. When a row edit ends, the tag is normalized, and the reset button puts selected rows back
 * to their default tag. On close, the tags are merged by ID into freshly read settings under a
 * SettingInfoMutex, saved only if some tag changed, and then passed with the old copy to
 * TwitterAPControl.UpdateHashTag2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using twitterAPforSV.Common;
using twitterAPforSV.Control;
using twitterAPforSV.Properties;

namespace twitterAPforSV
{
    /// <summary>
    /// HashTag2ListWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class HashTag2ListWindow : Window
    {
        /// <summary>
        /// ユーザ設定情報 (2)
        /// </summary>
        private List<SettingInfo.HashTag2> mHashTag2Setting;

        /// <summary>
        /// ユーザ設定情報 (2): 編集前の状態
        /// </summary>
        private List<SettingInfo.HashTag2> mBeforeHashTag2Setting;

        /// <summary>
        /// Holds one row per setting with the columns HashTag2ID, BroadcastingStation, Tag and
        /// DefaultTag; the handlers reach cells by position, so Tag is index 2 and DefaultTag is
        /// index 3.
        /// </summary>
        private readonly DataTable mHashTag2Table = new DataTable();
        /// <summary>
        /// Holds the current tag text for each table row, at the same index as mHashTag2Table.Rows;
        /// SaveSetting reads tags from this list, not from the table.
        /// </summary>
        private readonly List<string> mHashTag2 = new List<string>();

        #region インスタンス化と初期化
        ///--------------------------------------------------------------------
        /// <summary>
        ///     インスタンス化処理 </summary>
        ///--------------------------------------------------------------------
        public HashTag2ListWindow()
        {
            this.InitializeComponent();

            // Must follow InitializeComponent, because it reads dgEditHashTag2's columns.
            prepareWindow();
        }

        #region ウインドウ表示
        ///--------------------------------------------------------------------
        /// <summary>
        ///     ウィンドウを表示するための準備をします。</summary>
        ///--------------------------------------------------------------------
        private void prepareWindow()
        {
            // #を編集中にdatagrid横に出ている赤X印を消す処理
            // x:TypeArgumentsでメモリリーク大量発生しClose時落ちる。
            Style style = new Style(typeof(TextBox));
            // Limits typing in the editing TextBox of grid column 1 to HASHTAG_LENGTH_MAX
            // characters; RowEditEnding checks the length again, since a "#" may be prepended
            // afterwards.
            style.Setters.Add(new Setter(TextBox.MaxLengthProperty, AppConst.HASHTAG_LENGTH_MAX));
            ((DataGridTextColumn)(dgEditHashTag2.Columns[1])).EditingElementStyle = style;

            // Fills mHashTag2Setting through the ref argument.
            SettingInfo.GetInstance().GetHashTag2(ref mHashTag2Setting);
            // Copies the list before any edit; btnClose_Click compares against this copy to decide
            // whether to save, and passes it to UpdateHashTag2 as the old state.
            mBeforeHashTag2Setting = new List<SettingInfo.HashTag2>(mHashTag2Setting);
            // The grid is bound to a DataView over mHashTag2Table, so committed cell edits are
            // written into the table rows.
            dgEditHashTag2.ItemsSource = CreateHashTag2Table(mHashTag2Setting);
        }

        /// <summary>
        /// Sizes the two visible columns to half the grid width each and then shows the grid; the
        /// sizing is queued at Loaded priority so that ActualWidth has already been measured when
        /// it runs.
        /// </summary>
        private void dgEditHashTag2_Loaded(object sender, RoutedEventArgs e)
        {
            //dgColAirwave、dgColHashTagのWidthを変更
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    dgColAirwave.Width = this.dgEditHashTag2.ActualWidth / 2;
                    dgColHashTag.Width = dgColAirwave.Width;
                    dgEditHashTag2.Visibility = Visibility.Visible;
                }
                catch (Exception ex)
                {
                    AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".dgEditHashTag2_Loaded Invoke " + ex.ToString());
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);

            // Runs before the queued sizing; selecting the first row raises SelectionChanged,
            // which enables the reset button.
            dgEditHashTag2.SelectedIndex = 0;
        }

        /// <summary>
        /// Adds the four columns and one row per list entry, turning null or empty strings into
        /// empty strings. The columns are added on every call, and prepareWindow makes that call
        /// once. If an entry throws, the rows added so far stay and a view is still returned.
        /// </summary>
        System.Data.DataView CreateHashTag2Table(List<SettingInfo.HashTag2> list)
        {
            mHashTag2Table.TableName = "HashTag2Table";
            mHashTag2Table.Columns.Add("HashTag2ID", typeof(int));
            mHashTag2Table.Columns.Add("BroadcastingStation", typeof(string));
            mHashTag2Table.Columns.Add("Tag", typeof(string));
            mHashTag2Table.Columns.Add("DefaultTag", typeof(string));
            DataRow row;

            try
            {
                for (int i = 0; i < list.Count; i++)
                {
                    row = mHashTag2Table.NewRow();
                    row["HashTag2ID"] = list[i].hashTag2ID;
                    row["BroadcastingStation"] = !string.IsNullOrEmpty(list[i].broadcastingStation) ? list[i].broadcastingStation : string.Empty;
                    row["Tag"] = !string.IsNullOrEmpty(list[i].presentTag) ? list[i].presentTag : string.Empty;
                    row["DefaultTag"] = !string.IsNullOrEmpty(list[i].defaultTag) ? list[i].defaultTag : string.Empty;
                    mHashTag2Table.Rows.Add(row);

                    // Keeps mHashTag2 index-aligned with the row just added.
                    mHashTag2.Add(row["Tag"].ToString());
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".CreateHashTag2Table " + ex.Message);
            }

            DataView dvTemp = new DataView(mHashTag2Table);
            return dvTemp;
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int iRowCount = mHashTag2Table.Rows.Count;

                int cntSelected = dgEditHashTag2.SelectedItems.Count;
                // Finds the position h of each selected item among the grid Items and uses h to
                // index both the table rows and mHashTag2, so it relies on grid item order
                // matching table row order.
                for (int iCnt = 0; iCnt < cntSelected; iCnt++)
                {
                    for (int h = 0; h < iRowCount; h++)
                    {
                        if (dgEditHashTag2.Items[h] == dgEditHashTag2.SelectedItems[iCnt])
                        {
                            // ハッシュタグテーブルの対象行を初期値に変更（DefaultTag）
                            mHashTag2Table.Rows[h][2] = 
                                string.IsNullOrEmpty(mHashTag2Table.Rows[h][3].ToString()) ? Properties.Resources.Init0001 : mHashTag2Table.Rows[h][3];
                            // ハッシュタグリストの対象行をハッシュタグテーブルに合わせて初期値に変更（DefaultTag）
                            mHashTag2[h] = mHashTag2Table.Rows[h][3].ToString();
                            // Stops scanning once the selected item is found, so each selected
                            // item changes at most one row.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".btnReset_Click " + ex.Message);
            }
        }

        /// <summary>
        /// Saves and applies the edited tags, then closes the window. Example: if one row's tag
        /// went from "#a" to "#b", bChanged becomes true, the settings file is saved, and
        /// UpdateHashTag2 gets both lists. If no tag changed, nothing is saved.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            AppConst.ErrCode ret = AppConst.ErrCode.NoError;

            try
            {
                // Mutex取得
                using (new SettingInfoMutex())
                {
                    // ユーザ設定情報をSettingInfoに格納
                    SaveSetting();

                    // 変更有無チェック
                    bool bChanged = false;
                    // Pairs each merged entry with the pre-edit entry of the same ID and stops at
                    // the first presentTag that differs.
                    foreach (SettingInfo.HashTag2 st in mHashTag2Setting)
                    {
                        // 変更前設定から変更後の値を特定
                        foreach (SettingInfo.HashTag2 bst in mBeforeHashTag2Setting)
                        {
                            if (st.hashTag2ID == bst.hashTag2ID)
                            {
                                if (st.presentTag.Equals(bst.presentTag))
                                {
                                    // 変更なし
                                    break;
                                }
                                else
                                {
                                    bChanged = true;
                                    break;
                                }
                            }
                        }
                        if (bChanged) break;
                    }
                    // When no tag changed, the method returns before Save; the finally block still
                    // closes the window.
                    if (!bChanged) return;

                    // ユーザ設定情報を保存（ファイル）
                    ret = SettingInfo.GetInstance().Save();
                }

                // A Save result other than NoError skips UpdateHashTag2 and shows no message.
                if (ret == AppConst.ErrCode.NoError)
                {
                    // 設定情報を更新
                    TwitterAPControl twitterapControl = TwitterAPControl.GetInstance();
                    twitterapControl.UpdateHashTag2(mBeforeHashTag2Setting, mHashTag2Setting);
                }
            }
            catch (Exception ex)
            {
                // 保存エラーメッセージ表示
                MessageBox.Show(Properties.Resources.ResourceManager.GetString(AppConst.ErrCode.Err0001.ToString()), Properties.Resources.CaptionError, MessageBoxButton.OK, MessageBoxImage.Error);
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".btnClose_Click{Save(Err0001)} " + ex.Message);
            }
            finally
            {
                // Runs on every path: no change, saved, failed or thrown.
                this.Close();
            }
        }
        #endregion

        ///--------------------------------------------------------------------
        /// <summary>
        ///     ユーザ設定情報の保存（SettingInfoのみ更新） </summary>
        ///--------------------------------------------------------------------
        private void SaveSetting()
        {
            // Re-reads the settings inside the caller's mutex, then overwrites presentTag only on
            // entries whose ID matches a table row; every other field keeps the value just read.
            SettingInfo.GetInstance().GetHashTag2(ref mHashTag2Setting);

            for (int i = 0; i < mHashTag2Table.Rows.Count; i++)
            {
                for (int j = 0; j < mHashTag2Setting.Count; j++)
                {
                    var ht2 = mHashTag2Setting[j];
                    // Rows are paired with settings by HashTag2ID, so each row updates only the
                    // setting of its own station.
                    if ((int)mHashTag2Table.Rows[i][0] == ht2.hashTag2ID)
                    {
                        ht2.presentTag = mHashTag2[i];
                        // Stores the updated ht2 back at index j so the list holds the new tag.
                        mHashTag2Setting[j] = ht2;
                        break;
                    }
                }
            }

            // Updates SettingInfo in memory only; writing the file is left to SettingInfo.Save in
            // btnClose_Click.
            SettingInfo.GetInstance().SetHashTag2(ref mHashTag2Setting);
        }
        #endregion

        /// --------------------------------------------------------------------
        /// <summary>
        ///     ソースが初期化されるときに呼び出されます。</summary>
        /// <param name="e">
        ///     イベント データ</param>
        /// --------------------------------------------------------------------
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Runs here because the native window handle exists once OnSourceInitialized is
            // called.
            CommonProc.SetNoIconWindow(this);
        }

        ///--------------------------------------------------------------------
        /// <summary>
        /// アクセラレータキー許可制御 </summary>
        ///--------------------------------------------------------------------
        private void dgEditHashTag2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // DELETEキーは無効にする
            switch (e.Key)
            {
                case Key.Delete:
                    // PreviewKeyDown tunnels from the grid down to the cell, so marking Delete
                    // handled also keeps it from reaching the editing TextBox, not just from
                    // deleting rows.
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        ///--------------------------------------------------------------------
        /// <summary>
        /// 選択行が変更された時のイベント </summary>
        ///--------------------------------------------------------------------
        private void dgEditHashTag2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 選択項目があるときだけ初期値ボタンを押せるようにする
            btnReset.IsEnabled = (dgEditHashTag2.SelectedIndex == -1 ? false : true);
        }

        ///--------------------------------------------------------------------
        /// <summary>
        /// 編集終了時のイベント </summary>
        ///--------------------------------------------------------------------
        private void dgEditHashTag2_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // まとめて選択行に対してイベント処理を行う
            int iRowCount = mHashTag2Table.Rows.Count;

            // Applies the same cleanup to every selected row, finding each row's index h as
            // btnReset_Click does.
            int cntSelected = dgEditHashTag2.SelectedItems.Count;
            try
            {
                for (int iCnt = 0; iCnt < cntSelected; iCnt++)
                {
                    for (int h = 0; h < iRowCount; h++)
                    {
                        if (dgEditHashTag2.Items[h] == dgEditHashTag2.SelectedItems[iCnt])
                        {
                            // ハッシュタグテーブルの対象行と、現在値ハッシュタグを同時修正する
                            var tag = mHashTag2Table.Rows[h][2].ToString();

                            // 文字列前後の半角&全角スペースを除去する
                            tag = tag.Trim();

                            // 文字列先頭に＃が付いていなかったら補う
                            tag = AppendCapitalLetterSharp(tag);

                            string trimStr;
                            // A null or empty trimStr sends the edit to the else branch, which
                            // discards it.
                            CommonProc.CheckTagAndTrimInvalidString(true, tag, out trimStr);
                            if (!string.IsNullOrEmpty(trimStr))
                            {
                                List<string> result;
                                CommonProc.ToValidTags(false, tag, out result);
                                // When the text yields more than one tag, a warning is shown, but
                                // the edit is still stored as trimStr.
                                if (result.Count() > 1)
                                {
                                    MessageBox.Show(Properties.Resources.Err1501, Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                                mHashTag2Table.Rows[h][2] = trimStr;
                                // Keeps mHashTag2 in step with the table cell, since SaveSetting
                                // reads from the list.
                                mHashTag2[h] = (string)mHashTag2Table.Rows[h][2];

                                // 上記で＃入力で2重に＃が入る不具合修正したがリソースに書き方が(orz)なのでタグは60文字まで
                                if (mHashTag2[h].Length > AppConst.HASHTAG_LENGTH_MAX)
                                {
                                    MessageBox.Show(Properties.Resources.Err1500, Properties.Resources.CaptionError, MessageBoxButton.OK, MessageBoxImage.Warning);
                                    // Cancels the row commit and reopens the tag cell of row h for
                                    // editing so it can be shortened; the over-long text remains
                                    // in both the table and mHashTag2.
                                    e.Cancel = true;

                                    this.dgEditHashTag2.CurrentCell = new DataGridCellInfo(dgEditHashTag2.Items[h], dgEditHashTag2.Columns[2]);
                                    this.dgEditHashTag2.BeginEdit();
                                }
                            }
                            else
                            {
                                // Discards the edit by restoring the previous tag from mHashTag2,
                                // or Init0001 when that tag is empty.
                                mHashTag2Table.Rows[h][2] = string.IsNullOrEmpty(mHashTag2[h]) ? Properties.Resources.Init0001 : mHashTag2[h];
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".dgEditHashTag2_RowEditEnding " + ex.Message);
            }
        }

        /// <summary>
        /// Makes the tag start with a half-width "#". Examples: "abc" becomes "#abc", "#abc" stays
        /// as it is, and "" becomes "#". When the text starts with the full-width "＃", every
        /// full-width "＃" in it is replaced, so "＃a＃b" becomes "#a#b".
        /// </summary>
        private string AppendCapitalLetterSharp(string strTarget)
        {
            var outStr = string.Empty;

            if (strTarget.StartsWith("＃"))
            {
                outStr = strTarget.Replace("＃", "#");
            }
            else if (!strTarget.StartsWith("#"))
            {
                outStr = strTarget.Insert(0, "#");
            }
            else
            {
                outStr = strTarget;
            }

            return outStr;
        }
    }
}
