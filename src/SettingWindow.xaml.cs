/*
 * Runs the settings dialog: it loads the stored settings from the SettingInfo singleton into the
 * controls, lets the user edit them, and writes them back when changes are confirmed. The
 * constructor calls InitControl and then LoadSetting. LoadSetting copies config, hashtag, font and
 * filter data into fields and builds three DataTables that back the grids. Control change handlers
 * go through EnableBtnConfirm, which marks the dialog dirty. btnConfirm_Click then calls
 * SaveSetting to copy control and table state back into the setting structures, persists them
 * under a SettingInfoMutex, and passes before and after snapshots to TwitterAPControl before
 * running the registered callback. The hashtag table and the mHashTag list are kept in the same
 * row order, and several handlers index both with one row number.
 */
using twitterAPforSV.Common;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using twitterAPforSV.Control;

namespace twitterAPforSV {
  /// <summary>
  /// SettingWindow.xaml の相互作用ロジック
  /// </summary>
  public partial class SettingWindow : Window {

    /// <summary>
    /// Pairs each string shown in cbxClimaxDetectLevel with its enum value. SaveSetting can only
    /// read the combo's text, so it looks up the level through this pairing.
    /// </summary>
    private class ClimaxDetectLevelInfo
    {
      public string view;
      public SettingInfo.ClimaxDetectLevel value;
    }

    /// <summary>
    /// Signature of the parameterless callback that is run after settings have been saved
    /// successfully.
    /// </summary>
    public delegate void UpdateSetting();
    /// <summary>
    /// Static, so the value is shared by every SettingWindow instance. The last RegUpdateSetting
    /// call on any instance decides what btnConfirm_Click invokes.
    /// </summary>
    private static UpdateSetting mUpdateSetting;
    /// <summary>
    /// Choices for cbxIsSaveTweet. Index 0 means saveEnable 1 and any other index means 0.
    /// LoadSetting selects index 0 only when the stored value is 1.
    /// </summary>
    private readonly string[] mSaveEnableList = new string[] {
      "保存する", 
      "保存しない"
    };
    private readonly string[] mFontSizeList = new string[] {
      "大", 
      "中", 
      "小"
    };

    /// <summary>
    /// Snapshots taken in SaveSetting from the values just read from SettingInfo, before the
    /// dialog's edits are applied. btnConfirm_Click passes them to TwitterAPControl as the old
    /// state.
    /// </summary>
    private SettingInfo.ConfigData mBeforeConfigDataSetting;
    /// <summary>
    /// Built as a new List in SaveSetting, so it keeps its own element slots when
    /// mHashTagSetting[j] is reassigned during the edit loop.
    /// </summary>
    private List<SettingInfo.HashTag> mBeforHashTagSetting;
    private SettingInfo.FilterData mBeforeFilterDataSetting;
    
    /// <summary>
    /// Working copies filled by SettingInfo's Get methods through ref in LoadSetting and
    /// SaveSetting, and written back by the Set methods at the end of SaveSetting.
    /// </summary>
    private SettingInfo.ConfigData mConfigDataSetting;
    private List<SettingInfo.HashTag> mHashTagSetting;
    /// <summary>
    /// Hashtag 2 entries addressed by 1-based channelTag2ID: ID n is element n-1, and ID 0 means no
    /// hashtag 2. The list is read only in LoadSetting.
    /// </summary>
    private List<SettingInfo.HashTag2> mHashTag2Setting;
    private SettingInfo.FontSize mFontSizeSetting;
    private SettingInfo.FilterData mFilterDataSetting;

    // サーバー設定保存判定
    private int? mSaveEnable = null;
    // 起動時間実行判定
    private bool mIsWakeTime;
    // 起動時間
    private List<DateTime> mWakeTime;
    // フォントサイズ
    private int? mFontSize = null;
    // ハッシュタグ
    private List<string> mHashTag;
    // ユーザーミュート 
    private List<string> mAccount;
    // キーワードミュート
    private List<string> mKeyword;
    // ハッシュタグ一覧取得
    private DataTable mHashTagTable;
    // ユーザーミュート一覧取得
    private DataTable mMuteAccountTable;
    // キーワードミュート一覧取得
    private DataTable mMuteKeywordTable;
    // 盛り上がり通知レベルドロップダウン設定情報
    private List<ClimaxDetectLevelInfo> mClimaxDetectLevelList;
    
    /// <summary>
    /// Owner window, cast in the constructor. After the account dialog closes it is used to refresh
    /// the main window's account combo.
    /// </summary>
    private MainWindow mMainWnd;

    /// <summary>
    /// The owner must be a MainWindow. Otherwise the cast throws, the exception is logged, and
    /// LoadSetting never runs.
    /// </summary>
    public SettingWindow(Window owner)
    {
      // InitControl must run before LoadSetting. LoadSetting selects combo items by value, which
      // requires the items InitControl adds, and it overwrites the defaults InitControl sets.
      try {
        InitializeComponent();
        mMainWnd = (MainWindow)owner;

        // Fills cbxIsSaveTweet and cbxClimaxDetectLevel and disables every action button. Handlers
        // enable the buttons again as the user edits.
        InitControl();
        LoadSetting();
      } catch (Exception e) {
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SettingWindow " + e.ToString());
      }
    }

    /// <summary>
    /// 初期描画
    /// </summary>
    private void InitControl()
    {
      // DataGridの非表示
      dgEditHashTag.Visibility = Visibility.Hidden;

      // TextBoxプロパティ
      tbxMuteKeyword.MaxLength = AppConst.MUTE_KEYWORD_LENGTH_MAX;
      // Caps typed input at the configured maximum length, so over-long keywords and accounts
      // never reach the add handlers.
      tbxMuteAccount.MaxLength = AppConst.MUTE_ACOUNT_LENGTH_MAX;

      // 編集構文
      Style style = new Style(typeof(TextBox));
      // The editing TextBox style applies to Columns[2], the Tag column. Edits there are capped at
      // HASHTAG_LENGTH_MAX, the same limit RowEditEnding checks.
      style.Setters.Add(new Setter(TextBox.MaxLengthProperty, AppConst.HASHTAG_LENGTH_MAX));
      ((DataGridTextColumn)dgEditHashTag.Columns[2]).EditingElementStyle = style;
      // チャンネルタグ２の選択肢(ハッシュタグ2編集後は HashTag2List.getInstance() で更新する)
      dgColHashTag2.ItemsSource = new HashTag2List();

      // 選択肢(ツイート保存の有効設定)を表示する
      foreach (string s in mSaveEnableList)
      {
        // The item strings double as values: LoadSetting sets SelectedValue to one of these exact
        // strings.
        cbxIsSaveTweet.Items.Add(s);
      }
      // ウィンドウ変更時にウィンドウサイズ適応を待ちたいが、処理が終わらず
      // TextBoxのコントロールの段組みが不正になる場合があるため、非同期実行
      Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(delegate
      {
        // Runs at Loaded priority, after the window layout pass. An exception here is only logged,
        // because the constructor's try block has already returned.
        try {
          // TextBoxの時刻を表示
          lbxTimeList.Visibility = Visibility.Visible;
          // dtpWakeTime is controlled through Visible, Enabled and Text properties rather than WPF
          // Visibility and IsEnabled.
          dtpWakeTime.Visible = true;
      } catch (Exception e) {
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".InitControl Invoke " + e.ToString());
      }

      }));

      // ハッシュタグ編集のグリッド上の選択
      dgEditHashTag.SelectedIndex = 0;

      // 「起動時刻」の追尾実行有効設定
      chkStartUpTime.IsChecked = false;
      // Starts from an empty time list. LoadSetting refills it through SetTimeList.
      lbxTimeList.Items.Clear();

      // Initial picker value. IsEnableAddTime parses this text, so it must stay a time that
      // DateTime.Parse accepts.
      dtpWakeTime.Text = "00:00";

      // ダイアログの設定
      btnConfirm.IsEnabled = false;
      // Every action button starts disabled. The confirm button is enabled only through
      // EnableBtnConfirm, and the others follow selection or text changes.
      btnReset.IsEnabled = false;
      btnAddMuteKeyword.IsEnabled = false;
      btnAddMuteAccount.IsEnabled = false;
      btnDeleteMuteKeyword.IsEnabled = false;
      btnDeleteMuteAccount.IsEnabled = false;
      btnAddTime.IsEnabled = false;
      btnDelTime.IsEnabled = false;

      // Defaults only. LoadSetting replaces these from the stored config, and disables and
      // unchecks them when no account exists.
      chkClimaxUse.IsChecked = true;
      rbClmxAlways.IsChecked= true;
      rbClmxStarting.IsChecked= false;
      rbClmxEnding.IsChecked= false;
      mClimaxDetectLevelList = new List<ClimaxDetectLevelInfo>();
      // Counts down over the enum, so the combo lists LEVEL03 first and LEVEL01 last. This depends
      // on the enum values being consecutive in that order.
      for (var i = SettingInfo.ClimaxDetectLevel.LEVEL03; i >= SettingInfo.ClimaxDetectLevel.LEVEL01; i--)
      {
        var item = new ClimaxDetectLevelInfo();
        item.value = i;
        // The display string stored here must equal the one LoadSetting gets from ToStringExt,
        // because LoadSetting selects the combo item by that text.
        item.view = SettingInfo.ToStringExt(i);
        mClimaxDetectLevelList.Add(item);
        cbxClimaxDetectLevel.Items.Add(item.view);
      }

    }

    /// <summary>
    /// 初期データバインド(ハッシュタグ編集のソース名表示)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgEditHashTag_Loaded(object sender, RoutedEventArgs e)
    {
      // ウィンドウ変更時にウィンドウサイズ適応を待ちたいが、処理が終わらず
      // TextBoxのコントロールの段組みが不正になる場合があるため、非同期実行
      Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(delegate
      {
        try {
        // The grid width minus 20 is split evenly across the four columns. For example, an
        // ActualWidth of 820 gives each column 200.
        double ui = dgEditHashTag.ActualWidth - 20;
        // 表示列数に20引いた値を４で割る
        dgColAirwave.Width = ui / 4;
        // 表示列数に20引いた値を４で割る
        dgColKyoku.Width = dgColAirwave.Width;
        // 表示列数に20引いた値を４で割る
        dgColHashTag.Width = dgColAirwave.Width;
        // 表示列数に20引いた値を４で割る
        dgColHashTag2.Width = dgColAirwave.Width;

        // DataGridの表示
        dgEditHashTag.Visibility = Visibility.Visible;
      } catch (Exception e1) {
        // The grid becomes visible only after widths are set, which is why InitControl hides it.
        // If the layout action throws, the error is logged and the grid stays hidden.
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".dgEditHashTag_Loaded Invoke " + e1.ToString());
      }

      }));
      // ハッシュタグ編集のグリッド上の選択
      dgEditHashTag.SelectedIndex = 0;
    }

    /// <summary>
    /// 初期データバインド(キーワードミュート)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgMuteKeyword_Loaded(object sender, RoutedEventArgs e)
    {
      // ウィンドウ変更時にウィンドウサイズ適応を待ちたいが、処理が終わらず
      // TextBoxのコントロールの段組みが不正になる場合があるため、非同期実行
      Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(delegate
      {
        // Deferred like the other width handlers so that ActualWidth is measured. The single
        // column takes the grid width minus 20.
        try {
        // 表示列数に20引いた値
        double ui = dgMuteKeyword.ActualWidth - 20;
        // キーワードミュート
        dgColMuteKeyword.Width = ui;

      } catch (Exception e1) {
        // Failures only affect the column width and are logged.
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".dgMuteKeyword_Loaded Invoke " + e1.ToString());
      }

      }));

      // キーワードミュートのグリッド上の選択
      dgMuteKeyword.SelectedIndex = 0;
    }
    
    /// <summary>
    /// 初期データバインド(ユーザーミュート)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgMuteAccount_Loaded(object sender, RoutedEventArgs e)
    {
      // ウィンドウ変更時にウィンドウサイズ適応を待ちたいが、処理が終わらず
      // TextBoxのコントロールの段組みが不正になる場合があるため、非同期実行
      Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(delegate
      {
        // Same deferred width rule as the keyword grid, applied to the single account column.
        try {
        double ui = dgMuteAccount.ActualWidth - 20;
        // ユーザーミュート
        dgColAccount.Width = ui;
      } catch (Exception e1) {
        // Failures only affect the column width and are logged.
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".dgMuteAccount_Loaded Invoke " + e1.ToString());
      }

      }));
      // ユーザーミュートのグリッド上の選択
      dgMuteAccount.SelectedIndex = 0;
    }

    /// <summary>
    /// アップデート設定登録
    /// </summary>
    /// <param name="func"></param> 
    public void RegUpdateSetting(UpdateSetting func)
    {
      // Replaces any previously registered callback. Passing null stops btnConfirm_Click from
      // notifying anyone.
      mUpdateSetting = func;
    }

    

    /// <summary>
    /// ハッシュタグ一覧作成
    /// </summary>
    /// <returns></returns>
    private DataView CreateHashTagTable(List<SettingInfo.HashTag> list)
    {
      // Column order matters: other code reads cells by position (0 SourceName, 2 Tag, 3
      // TransportStreamID, 4 ServiceID, 5 DefaultTag, 7 HashTag2, 8 HashTag2Disp).
      // SortHashTagTable must build the same schema.
      mHashTagTable = new DataTable();
      mHashTagTable.TableName = "HashTagTable";
      mHashTagTable.Columns.Add("SourceName", typeof(string));
      mHashTagTable.Columns.Add("BroadcastingStation", typeof(string));
      mHashTagTable.Columns.Add("Tag", typeof(string));
      mHashTagTable.Columns.Add("TransportStreamID", typeof(string));
      mHashTagTable.Columns.Add("ServiceID", typeof(string));
      mHashTagTable.Columns.Add("DefaultTag", typeof(string));
      mHashTagTable.Columns.Add("ChannelNo", typeof(UInt16));
      mHashTagTable.Columns.Add("HashTag2", typeof(UInt32));
      mHashTagTable.Columns.Add("HashTag2Disp", typeof(string));

      // One try block covers all rows, so a failing entry stops the loop. The rows added so far
      // are still sorted and returned.
      try {
        // 情報行をテーブルに格納
        for (int i = 0; i < list.Count; i++) {
          // Only enabled entries get rows, so the table can hold fewer rows than mHashTagSetting.
          // SaveSetting therefore matches rows back by IDs, not by position.
          if (list[i].enable) {

            DataRow row = mHashTagTable.NewRow();
            row["SourceName"] = (!string.IsNullOrEmpty(list[i].sourceName)) ? list[i].sourceName : string.Empty;
            row["BroadcastingStation"] = (!string.IsNullOrEmpty(list[i].broadcastingStation)) ? list[i].broadcastingStation : string.Empty;
            // The IDs are stored in string columns. SaveSetting compares them against the ToString
            // output of the setting fields.
            row["TransportStreamID"] = list[i].transportStreamID;
            row["ServiceID"] = list[i].serviceID;
            row["DefaultTag"] = (!string.IsNullOrEmpty(list[i].defaultTag)) ? list[i].defaultTag : string.Empty;
            row["ChannelNo"] = list[i].channelNo;
            // 引継ぎハッシュタグが空でないならば
            if (string.IsNullOrEmpty(list[i].presentTag)) {
              row["Tag"] = Properties.Resources.Init0001;
            } else {
              row["Tag"] = list[i].presentTag;
            }
            // The raw ID goes into the UInt32 column. Column 8 holds only its display text.
            row["HashTag2"] = list[i].channelTag2ID;
            // Only terrestrial rows ("地上デジタル") display a hashtag 2 choice. BS, CS and any other
            // source always show the marker, even when an ID is stored.
            if (list[i].sourceName.Equals("地上デジタル")) {
              if (list[i].channelTag2ID == 0) {
                row["HashTag2Disp"] = Properties.Resources.Init0001;
              } else {
                // IDs are 1-based. For example, ID 3 reads element 2 and is shown as
                // "presentTag（broadcastingStation）" with full-width parentheses, which
                // RowEditEnding parses back into an ID.
                SettingInfo.HashTag2 tag = mHashTag2Setting[(int)list[i].channelTag2ID - 1];
                row["HashTag2Disp"] = string.Format("{0}（{1}）", tag.presentTag, tag.broadcastingStation);
              }
            } else {
              row["HashTag2Disp"] = Properties.Resources.Init0001;
            }
            mHashTagTable.Rows.Add(row);
          }
        }
      } catch (Exception e) {
        // Only the message is logged. The partially filled table continues to the sort.
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".CreateHashTagTable " + e.Message);
      }
      // 地上デジタル、BS、CSの順でソートして表示
      mHashTagTable = SortHashTagTable(mHashTagTable);
      
      // テーブルをデータビューにして返す
      DataView dataView = new DataView(mHashTagTable);
      return dataView;
    }

    /// <summary>
    /// ハッシュタグ一覧ソート順（地上デジタル、BS、CSの順）
    /// </summary>
    /// <param name="dataTable"></param>
    /// <returns></returns>
    private DataTable SortHashTagTable(DataTable table) {

      // A fresh table with the same schema receives the rows in display order. mHashTag is rebuilt
      // alongside it, one entry per imported row.
      DataTable dataTable = new DataTable();
      // mHashTag entries are filled in the same order rows are imported, keeping index i in both.
      mHashTag = new List<string>();

      // ハッシュタグ一覧作成について
      dataTable.TableName = "HashTagTable";
      dataTable.Columns.Add("SourceName", typeof(string));           // 放送波
      dataTable.Columns.Add("BroadcastingStation", typeof(string));  // 局検索
      dataTable.Columns.Add("Tag", typeof(string));                  // 引継ぎハッシュタグ
      dataTable.Columns.Add("TransportStreamID", typeof(string));    // TransportStreamID
      dataTable.Columns.Add("ServiceID", typeof(string));            // ServiceID
      dataTable.Columns.Add("DefaultTag", typeof(string));           // 補助ハッシュタグ
      dataTable.Columns.Add("ChannelNo", typeof(UInt16));            // チャンネルNo
      dataTable.Columns.Add("HashTag2", typeof(UInt32));             // HashTag2タグ
      dataTable.Columns.Add("HashTag2Disp", typeof(string));         // チャンネルタグ２表示

      try {
        // 放送波で地上デジタルを選択し、チャンネルNo順で並び替えて表示
        try {
          // Select filters on the source and sorts by channel number. CopyToDataTable throws when
          // nothing matches, and the empty catch lets that broadcast type be skipped.
          DataTable dataTableArchive = table.Select("SourceName = '地上デジタル'", "ChannelNo ASC").CopyToDataTable();

          // 放送局名取得
          foreach (DataRow row in dataTableArchive.Rows) {
            // ImportRow copies the row's values into the new table.
            dataTable.ImportRow(row);
            // Column 2 is Tag. The Init0001 marker becomes an empty string, so mHashTag holds only
            // real tag text.
            mHashTag.Add((row[2].ToString() != Properties.Resources.Init0001) ? row[2].ToString() : string.Empty);
          }
        } catch {
        }

        // 放送波でBSを選択し、チャンネルNo順で並び替えて表示
        try {
          // Runs after the terrestrial rows, so BS rows follow them. Rows whose SourceName is none
          // of the three values are not copied at all.
          DataTable dataTableArchive = table.Select("SourceName = 'BS'", "ChannelNo ASC").CopyToDataTable();

          // 放送局名を末尾から追加する
          foreach (DataRow row in dataTableArchive.Rows) {
            dataTable.ImportRow(row);
            mHashTag.Add((row[2].ToString() != Properties.Resources.Init0001) ? row[2].ToString() : string.Empty);
          }
        } catch {
        }

        // 放送波でCSを選択し、チャンネルNo順で並び替えて表示
        try {
          // CS rows come last. Each block has its own catch, so an empty CS set does not affect
          // the rows already copied.
          DataTable dataTableArchive = table.Select("SourceName = 'CS'", "ChannelNo ASC").CopyToDataTable();

          // 放送局名を末尾から追加する
          foreach (DataRow row in dataTableArchive.Rows) {
            dataTable.ImportRow(row);
            mHashTag.Add((row[2].ToString() != Properties.Resources.Init0001) ? row[2].ToString() : string.Empty);
          }
        } catch {
        }
      } catch (Exception e) {
        // The outer catch only logs. The table is returned with whatever rows were imported.
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".CreateMuteKeywordTable " + e.Message);
      }

      // テーブルを返す
      return dataTable;
    }

    /// <summary>
    /// デフォルト設定で帰ってくる、キーワードのリスト作成
    /// </summary>
    /// <param name="list"></param>
    /// <returns></returns>
    private DataView CreateMuteKeywordTable(List<string> list)
    {
      // The table always holds either the single Init0000 row or only real entries. The add,
      // delete and save handlers all depend on that.
      mMuteKeywordTable = new DataTable();
      mMuteKeywordTable.TableName = "MuteKeywordTable";
      mMuteKeywordTable.Columns.Add("Keyword", typeof(string));

      // 重複したレコードを連続して入力するとページが表示されないため、予め重複するキーを許可しないように設定する
      var dataColumn = new DataColumn[] { mMuteKeywordTable.Columns["Keyword"] };
      // With Keyword as the primary key, adding a duplicate raises ConstraintException.
      // btnAddMuteKeyword_Click catches and logs it, so the duplicate is not added.
      mMuteKeywordTable.PrimaryKey = dataColumn;

      try {
        // 情報行をテーブルに格納
        if (list.Count == 0) {
          DataRow row = mMuteKeywordTable.NewRow();
          row["Keyword"] = Properties.Resources.Init0000;
          mMuteKeywordTable.Rows.Add(row);
        } else {
          for (int i = 0; i < list.Count; i++) {
            DataRow row = mMuteKeywordTable.NewRow();
            // Null or empty entries become empty strings. A second empty entry breaks the key
            // constraint and ends the loop at the catch.
            row["Keyword"] = (!string.IsNullOrEmpty(list[i])) ? list[i] : string.Empty;
            mMuteKeywordTable.Rows.Add(row);
          }
        }
      } catch (Exception e) {
        // A failure is logged and the rows added so far are kept.
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".SortHashTagTable " + e.Message);
      }

      // テーブルをデータビューにして返す
      DataView dataView = new DataView(mMuteKeywordTable);
      return dataView;
    }

    /// <summary>
    /// デフォルト設定で帰ってくる、アカウントのリスト作成
    /// </summary>
    /// <param name="list"></param>
    /// <returns></returns>
    private DataView CreateMuteAccountTable(List<string> list)
    {
      // The same structure as the keyword table: a single-column table that holds either one
      // Init0000 row or only real accounts.
      mMuteAccountTable = new DataTable();
      mMuteAccountTable.TableName = "MuteAccountTable";
      mMuteAccountTable.Columns.Add("Account", typeof(string));

      // 重複したレコードを連続して入力するとページが表示されないため、予め重複するキーを許可しないように設定する
      var dataColumn = new DataColumn[] { mMuteAccountTable.Columns["Account"] };
      // Duplicate accounts are rejected by the primary key, just as with keywords.
      mMuteAccountTable.PrimaryKey = dataColumn;

      try {
        // 情報行をテーブルに格納
        if (list.Count == 0) {
          DataRow row = mMuteAccountTable.NewRow();
          // An empty list yields the single Init0000 row that SaveSetting and the selection
          // handler recognise as no entries.
          row["Account"] = Properties.Resources.Init0000;
          mMuteAccountTable.Rows.Add(row);
        } else {
          for (int i = 0; i < list.Count; i++) {
            DataRow row = mMuteAccountTable.NewRow();
            row["Account"] = (!string.IsNullOrEmpty(list[i])) ? list[i] : string.Empty;
            mMuteAccountTable.Rows.Add(row);
          }
        }
      } catch (Exception e) {
        // A failure is logged and the partial table is still returned.
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".CreateMuteAccountTable " + e.Message);
      }

      // テーブルをデータビューにして返す
      DataView dataView = new DataView(mMuteAccountTable);
      return dataView;
    }

    /// <summary>
    /// 設定情報読み出し
    /// </summary>
    private void LoadSetting()
    {
      // 情報アカウント情報の初期化処理中で、設定情報の読み込みを保持する
      SettingInfo.GetInstance().GetConfigData(ref mConfigDataSetting);
      // Each Get call fills the field through ref. The dialog's whole state is rebuilt from these
      // results, and the account dialog's close handler calls this method again.
      SettingInfo.GetInstance().GetHashTag(ref mHashTagSetting);
      SettingInfo.GetInstance().GetHashTag2(ref mHashTag2Setting);
      SettingInfo.GetInstance().GetFontSize(ref mFontSizeSetting);
      // The filter data supplies the keyword and account lists used below.
      SettingInfo.GetInstance().GetFilterData(ref mFilterDataSetting);
      
	  // サーバー設定保存
      mSaveEnable = (int)mConfigDataSetting.saveEnable;

	  // 起動時間実行判定
      mIsWakeTime = mConfigDataSetting.isWakeTimes;
 
      // 起動時間
      mWakeTime = new List<DateTime>(mConfigDataSetting.wakeTime);

      // フォントサイズ
      mFontSize = (int)mFontSizeSetting;
      
	  // ユーザーミュート、キーワードミュートリスト
      mKeyword = mFilterDataSetting.keyword;
      // These fields now refer to the filter data's lists. SaveSetting later replaces them with
      // newly built lists instead of editing them.
      mAccount = mFilterDataSetting.account;

      // 「ツイート」の表示・非表示
      cbxIsSaveTweet.SelectedValue = (mSaveEnable == 1) ? mSaveEnableList[0] : mSaveEnableList[1];

      // 「起動時刻」の追尾実行有効設定
      chkStartUpTime.IsChecked = mIsWakeTime;

      // 時間リストを時刻順にソートする
      mWakeTime.Sort(delegate (DateTime time1, DateTime time2) {
        // Sorts ascending so the list box shows times in order. Entries with equal times compare
        // as 0.
        return DateTime.Compare(time1, time2);
      });

      // 受信した起動時刻を表示
      SetTimeList(mWakeTime);
      
      // 起動時刻の有効選択状態を表示
      ChangeEnableStartTimeControl();

      // Both checkboxes mirror the stored booleans. Setting them here raises Checked or Unchecked,
      // but EnableBtnConfirm ignores events before the window is loaded.
      if (mConfigDataSetting.japanOnly)
      {
        cbLangJapan.IsChecked = true;
      }
      else
      {
        cbLangJapan.IsChecked = false;
      }

      // Stored value for the retweet checkbox, read back in SaveSetting.
      if (mConfigDataSetting.DisableRetweet)
      {
        cbDisableRetweet.IsChecked = true;
      }
      else
      {
        cbDisableRetweet.IsChecked = false;
      }

      // ハッシュタグ一覧作成
      dgEditHashTag.ItemsSource = CreateHashTagTable(mHashTagSetting);
      // キーワードミュート一覧作成
      dgMuteKeyword.ItemsSource = CreateMuteKeywordTable(mKeyword);
      // ユーザーミュート一覧作成
      dgMuteAccount.ItemsSource = CreateMuteAccountTable(mAccount);

      // Exactly one radio button is set only when useClimaxDetectCase holds one of the three known
      // values. Otherwise all three end up unchecked.
      chkClimaxUse.IsChecked = mConfigDataSetting.climaxDetectEnable;
      rbClmxAlways.IsChecked =
        (mConfigDataSetting.useClimaxDetectCase == SettingInfo.UseClimaxDetectCase.ALWAYS) ? true : false;
      rbClmxStarting.IsChecked =
        (mConfigDataSetting.useClimaxDetectCase == SettingInfo.UseClimaxDetectCase.ONLY_SV_STARTING) ? true : false;
      rbClmxEnding.IsChecked =
        (mConfigDataSetting.useClimaxDetectCase == SettingInfo.UseClimaxDetectCase.ONLY_SV_ENDING) ? true : false;
      // The level is selected by its display text, which must match the strings InitControl placed
      // in the combo.
      var levelStr = SettingInfo.ToStringExt(mConfigDataSetting.climaxDetectLevel);
      cbxClimaxDetectLevel.SelectedValue = levelStr;
      var isExist = mConfigDataSetting.isExistAcount;
      // Without an account, the checkbox is disabled, unchecked and its detail controls are
      // greyed. SaveSetting then leaves every climax setting unchanged.
      chkClimaxUse.IsEnabled = isExist;
      if ((isExist) && (mConfigDataSetting.climaxDetectEnable))
      {
        ChangeClimaxUseEnable(true);
      }
      else
      {
        ChangeClimaxUseEnable(false);
      }
      // Applied after ChangeClimaxUseEnable, so the stored climaxDetectEnable is still saved
      // unchanged when no account exists.
      if (!isExist)
      {
        chkClimaxUse.IsChecked = false;
      }

    }

    /// <summary>
    /// 設定情報保存
    /// </summary>
    private void SaveSetting()
    {
      // 情報アカウント情報の初期化処理中で、設定情報の読み込みを保持する
      SettingInfo.GetInstance().GetConfigData(ref mConfigDataSetting);
      // Re-reading the stored settings first keeps every field the dialog does not show. Only the
      // edited parts are overwritten below.
      SettingInfo.GetInstance().GetHashTag(ref mHashTagSetting);
      SettingInfo.GetInstance().GetFontSize(ref mFontSizeSetting);
      SettingInfo.GetInstance().GetFilterData(ref mFilterDataSetting);

      // 設定情報更新処理用の元設定情報データ更新
      mBeforeConfigDataSetting = mConfigDataSetting;
      // The hashtag snapshot is a new list taken before the edit loop reassigns elements of
      // mHashTagSetting.
      mBeforHashTagSetting = new List<SettingInfo.HashTag>(mHashTagSetting);
      mBeforeFilterDataSetting = mFilterDataSetting;

      // 表示選択の状態で設定情報のサーバー設定保存有効値を変更する
      mSaveEnable = (cbxIsSaveTweet.SelectedIndex != 0) ? 0 : 1;

      // TextBox表示から、時刻にパースし、リストにして格納をする
      // TextBoxの時刻を取得
      mIsWakeTime = chkStartUpTime.IsChecked == true;

      // 新規リストを生成
      mWakeTime = new List<DateTime>();
      // TextBoxから時刻を取得
      for (int i = 0; i < lbxTimeList.Items.Count; i++)
      {
        // Each item is an "HH:mm" string from SetTimeList. DateTime.Parse gives that time on the
        // current date, for example "07:30" becomes today at 07:30.
        if (!string.IsNullOrEmpty(lbxTimeList.Items.GetItemAt(i).ToString()))
        {
          DateTime timeTemp = new DateTime();
          timeTemp = DateTime.Parse(lbxTimeList.Items.GetItemAt(i).ToString());
          mWakeTime.Add(timeTemp);
        }
      }

      // 日本のみ検索
      if (cbLangJapan.IsChecked == true)
      {
        // The checkbox's true state is copied directly. Unchecked and indeterminate both save
        // false.
        mConfigDataSetting.japanOnly = true;
      }
      else
      {
        mConfigDataSetting.japanOnly = false;
      }

      // RT禁止
      if (cbDisableRetweet.IsChecked == true)
      {
        // Same conversion for the retweet option.
        mConfigDataSetting.DisableRetweet = true;
      }
      else
      {
        mConfigDataSetting.DisableRetweet = false;
      }

      // 避けるリストに格納
      mKeyword = new List<string>();
      // When Rows[0] is the Init0000 marker, the list stays empty. Otherwise every row is copied,
      // so rows "a" and "b" give ["a", "b"].
      if (!mMuteKeywordTable.Rows[0][0].Equals(Properties.Resources.Init0000))
      {
        for (int i = 0; i < mMuteKeywordTable.Rows.Count; i++)
        {
          mKeyword.Add(mMuteKeywordTable.Rows[i][0].ToString());
        }
      }

      // 除外するアカウントリストに格納
      mAccount = new List<string>();
      // The same marker rule for accounts.
      if (!mMuteAccountTable.Rows[0][0].Equals(Properties.Resources.Init0000))
      {
        for (int i = 0; i < mMuteAccountTable.Rows.Count; i++)
        {
          mAccount.Add(mMuteAccountTable.Rows[i][0].ToString());
        }
      }

      // 設定情報に設定をする
      mConfigDataSetting.saveEnable = (SettingInfo.SaveEnable)mSaveEnable;
      // The new wake time list is copied again, so the config does not share mWakeTime.
      mConfigDataSetting.isWakeTimes = mIsWakeTime;
      mConfigDataSetting.wakeTime = new List<DateTime>(mWakeTime);

      // ハッシュタグ取得用
      for (int i = 0; i < mHashTagTable.Rows.Count; i++)
      {
        // For each table row i, finds the setting with the same TransportStreamID and ServiceID as
        // strings. It takes the tag from mHashTag[i] and the ID from column 7, then stops at the
        // first match.
        for (int j = 0; j < mHashTagSetting.Count; j++)
        {
          SettingInfo.HashTag hashTag = mHashTagSetting[j];
          // もとデータ、取得データのTransportStreamID、ServiceIDが一致した場合
          if (mHashTagTable.Rows[i][3].Equals(hashTag.transportStreamID.ToString())
            && mHashTagTable.Rows[i][4].Equals(hashTag.serviceID.ToString()))
          {
            // ハッシュタグを格納
            hashTag.presentTag = mHashTag[i];
            // Column 7 is typed UInt32, so the boxed value unboxes to UInt32 directly.
            hashTag.channelTag2ID = (UInt32)mHashTagTable.Rows[i][7];
            // 設定情報に着目している情報を格納
            mHashTagSetting[j] = hashTag;
            // Assigning the entry back to mHashTagSetting[j] is what stores the edit in the list.
            break;
          }
        }
      }
      
      // フォントサイズ
      mFontSizeSetting = (SettingInfo.FontSize)mFontSize;

      // 除外アカウントを設定情報に格納
      mFilterDataSetting.keyword = mKeyword;
      // Both filter lists are replaced with the lists built above from the grids.
      mFilterDataSetting.account = mAccount;

      // Climax options are written only when an account exists. This matches LoadSetting, which
      // disables those controls otherwise.
      if (mConfigDataSetting.isExistAcount)
      {
        mConfigDataSetting.climaxDetectEnable = chkClimaxUse.IsChecked == true;
      
        // If no radio button is checked, useClimaxDetectCase keeps its stored value.
        if (rbClmxAlways.IsChecked == true)
        {
          mConfigDataSetting.useClimaxDetectCase = SettingInfo.UseClimaxDetectCase.ALWAYS;
        }
        else if (rbClmxStarting.IsChecked == true)
        {
          mConfigDataSetting.useClimaxDetectCase = SettingInfo.UseClimaxDetectCase.ONLY_SV_STARTING;
        }
        else if (rbClmxEnding.IsChecked == true)
        {
          mConfigDataSetting.useClimaxDetectCase = SettingInfo.UseClimaxDetectCase.ONLY_SV_ENDING;
        }
        
        // Maps the combo text back to an enum value. If no entry matches the text, the stored
        // level is kept.
        foreach (var item in mClimaxDetectLevelList)
        {
          if (cbxClimaxDetectLevel.Text.Equals(item.view))
          {
            mConfigDataSetting.climaxDetectLevel = item.value;
            break;
          }
        }
      }


      // 設定情報ファイルに書き込む
      SettingInfo.GetInstance().SetConfigData(ref mConfigDataSetting);
      // These calls only hand the data to SettingInfo. Saving to disk happens in btnConfirm_Click
      // through Save.
      SettingInfo.GetInstance().SetHashTag(ref mHashTagSetting);
      SettingInfo.GetInstance().SetFontSize(ref mFontSizeSetting);
      SettingInfo.GetInstance().SetFilterData(ref mFilterDataSetting);
    }

#region "イベントハンドラー"

    /// <summary>
    /// Pending changes are applied only when the confirm button is enabled, meaning something
    /// changed since loading or the last confirm. The window closes even if the save failed.
    /// </summary>
    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      // OKボタン押下
      if (btnConfirm.IsEnabled) {
        btnConfirm_Click(sender, e);
      }

      Close();
    }

    /// <summary>
    /// 確定ボタン有効
    /// </summary>
    private void EnableBtnConfirm()
    {
      // The IsLoaded guard keeps the Checked and SelectionChanged events raised by LoadSetting
      // during construction from marking the dialog as changed.
      if (IsLoaded)
      {
        btnConfirm.IsEnabled = true;
      }
    }
    
    #region "[001]ツイート保存の有効設定ドロップダウン"
    /// <summary>
    /// 確定ボタンの表示
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cbxIsSaveTweet_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Every dirty-marking handler in this window goes through EnableBtnConfirm.
      EnableBtnConfirm();
    }
    #endregion

    #region "[002]確定ボタン"
    /// <summary>
    /// 確定ボタン押下
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnConfirm_Click(object sender, RoutedEventArgs e)
    {
      // Stays NoError unless Save returns an error code.
      AppConst.ErrCode errCode = AppConst.ErrCode.NoError;
      
      try
      {
        // The mutex is held across both SaveSetting and Save, and released by the using block
        // before other components are notified.
        using (var mInfoMutex = new SettingInfoMutex())
        {
          // 設定情報更新
          SaveSetting();

          // 設定情報保存
          errCode = SettingInfo.GetInstance().Save();
        }

        // 設定情報書き込み処理
        if (errCode == AppConst.ErrCode.NoError)
        {
          // 情報アカウント情報の取得
          twitterAPforSV.Control.TwitterAPControl mTweetMngentry = twitterAPforSV.Control.TwitterAPControl.GetInstance();

          // 設定情報をアップデートする
          mTweetMngentry.UpdateConfigData(mBeforeConfigDataSetting, mConfigDataSetting);
          // ハッシュタグ情報をアップデートする
          mTweetMngentry.UpdateHashTag(mBeforHashTagSetting, mHashTagSetting);
          
          // 設定情報の更新
          if (mUpdateSetting != null)
          {
            // The callback runs only after a successful save and after TwitterAPControl has
            // received the updated configuration and hashtags.
            mUpdateSetting();
          }

          // 格納を終了する
          btnConfirm.IsEnabled = false;
        }
        else
        {
          // The error code's enum name is used as a resource key to look up the message text.
          MessageBox.Show(Properties.Resources.ResourceManager.GetString(errCode.ToString()),
            Properties.Resources.CaptionError, MessageBoxButton.OK, MessageBoxImage.Hand);

          // log
          AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".btnConfirm_Click{Save} " +
            Properties.Resources.ResourceManager.GetString(errCode.ToString()));
        }
      }
      catch (Exception ex)
      {
        // Any exception, whether from SaveSetting, Save or the update calls, is reported with the
        // Err0001 message. The confirm button stays enabled so the user can retry.
        MessageBox.Show(Properties.Resources.ResourceManager.GetString(AppConst.ErrCode.Err0001.ToString()),
          Properties.Resources.CaptionError, MessageBoxButton.OK, MessageBoxImage.Hand);

        // log
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".btnConfirm_Click{Save(Err0001)} " + ex.Message);
      }
    }
    #endregion

    #region "[003]キーワード入力テキストエリア"
    /// <summary>
    /// TextBoxでのキー入力ごとにミュートキーワードボタン有効状態にする
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void tbxMuteKeyword_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Enables the add button for any non-empty text. Whitespace-only text enables it too, but
      // the click handler trims and then ignores it.
      if (!string.IsNullOrEmpty(tbxMuteKeyword.Text))
      {
        btnAddMuteKeyword.IsEnabled = true;
      }
      else
      {
        btnAddMuteKeyword.IsEnabled = false;
      }
    }
    #endregion

    #region "[004]ユーザーID入力テキストエリア"
    /// <summary>
    /// TextBoxでのキー入力ごとにミュートアカウントボタン有効状態にする
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void tbxMuteAccount_TextChanged(object sender, TextChangedEventArgs e)
    {
      // The same rule for the account text box.
      if (!string.IsNullOrEmpty(tbxMuteAccount.Text))
      {
        btnAddMuteAccount.IsEnabled = true;
      }
      else
      {
        btnAddMuteAccount.IsEnabled = false;
      }
    }
    #endregion

    #region "[006]キーワードミュート追加ボタン"
    /// <summary>
    /// キーワードミュート追加ボタン押下
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnAddMuteKeyword_Click(object sender, RoutedEventArgs e)
    {
      int count = mMuteKeywordTable.Rows.Count;
      string keyword = tbxMuteKeyword.Text;
      // Leading and trailing spaces are removed, so " abc " and "abc" count as the same key.
      keyword = keyword.Trim();
      
      // 編集が空の場合は処理しない
      if (string.IsNullOrEmpty(keyword))
      {
        // Also covers whitespace-only input. The text box is not cleared in this case, because the
        // return comes before the try block.
        return;
      }

      // Rows[0] always exists because the table is never left empty.
      try
      {
        // 1つも無い場合は
        if (mMuteKeywordTable.Rows[0][0].Equals(Properties.Resources.Init0000))
        {
          // The marker row is overwritten rather than kept, so the marker never appears next to
          // real entries.
          mMuteKeywordTable.Rows[0][0] = keyword;
          // Once a real keyword exists, the delete button becomes usable.
          btnDeleteMuteKeyword.IsEnabled = true;
        }
        else
        {
          // A duplicate keyword makes Rows.Add throw because of the primary key. The catch logs it
          // and nothing is added.
          DataRow row = mMuteKeywordTable.NewRow();
          row["Keyword"] = keyword;
          mMuteKeywordTable.Rows.Add(row);
        }        

        // 一番最後の行のインデックス番号を取得する
        dgMuteKeyword.SelectedIndex = mMuteKeywordTable.Rows.Count - 1;

        // 選択された追加された行データまでスクロールする
        dgMuteKeyword.ScrollIntoView(dgMuteKeyword.SelectedItem, null);

        // Only reached when the keyword was actually stored.
        EnableBtnConfirm();
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".btnAddMuteKeyword_Click " + ex.Message);
      }
      finally
      {
        // The input is cleared whether the add succeeded or failed.
        tbxMuteKeyword.Text = string.Empty;
        
      }
    }
    #endregion

    #region "[007]ユーザーミュート追加ボタン"
    /// <summary>
    /// ユーザーミュート追加ボタン押下
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnAddMuteAccount_Click(object sender, RoutedEventArgs e)
    {
      int count = mMuteAccountTable.Rows.Count;
      string account = tbxMuteAccount.Text;
      // Trimmed like keywords, so the primary key compares account names without surrounding
      // spaces.
      account = account.Trim();

      // 編集が空の場合は処理しない
      if (string.IsNullOrEmpty(account))
      {
        return;
      }

      try
      {
        // 何も入っていない時は上書き、そうでなければ下につける
        if (mMuteAccountTable.Rows[0][0].Equals(Properties.Resources.Init0000))
        {
          // The marker row becomes the first real account.
          mMuteAccountTable.Rows[0][0] = account;
          btnDeleteMuteAccount.IsEnabled = true;
        }
        else
        {
          DataRow row = mMuteAccountTable.NewRow();
          row["Account"] = account;
          // A duplicate account throws here and is logged by the catch below.
          mMuteAccountTable.Rows.Add(row);
        }

        // 一番最後の行のインデックス番号を取得する
        dgMuteAccount.SelectedIndex = mMuteAccountTable.Rows.Count - 1;

        // 選択された追加された行データまでスクロールする
        dgMuteAccount.ScrollIntoView(dgMuteAccount.SelectedItem, null);
        
        EnableBtnConfirm();
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".btnAddMuteAccount_Click " + ex.Message);
      }
      finally
      {
        // The input is cleared after every attempt that passes the empty check.
        tbxMuteAccount.Text = string.Empty;
        
      }
    }
    #endregion

    #region "[008]キーワードミュート入力テキストボックスキー入力イベント処理"
    /// <summary>
    /// キーワードミュート入力テキストボックスキー入力イベント処理
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void tbxMuteKeyword_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // リターンキーを押下し、ボタンの状態が"Enabled"の状態ならば「追加」ボタンの押下イベントを起動する
      if ((e.Key == Key.Return) && (btnAddMuteKeyword.IsEnabled))
      {
        // 追加イベント起動
        btnAddMuteKeyword_Click(sender, e);
      }
    }
    #endregion

    #region "[009]ユーザーミュート入力テキストボックスキー入力イベント処理"
    /// <summary>
    /// ユーザーミュート入力テキストボックスキー入力イベント処理
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void tbxMuteAccount_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // リターンキーを押下し、ボタンの状態が"Enabled"の状態ならば「追加」ボタンの押下イベントを起動する
      if ((e.Key == Key.Return) && (btnAddMuteAccount.IsEnabled))
      {
        // 追加イベント起動
        btnAddMuteAccount_Click(sender, e);
      }
    }
    #endregion

    #region "[010]キーワードミュート一覧の「削除」ボタンの有効状態を切り替える"
    /// <summary>
    /// キーワードミュート一覧の任意の行選択イベント
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgMuteKeyword_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

      try
      {
        // 選択している行のインデックスを取得する
        // 取得結果がエラーだった場合は非選択状態なので、削除ボタンを無効化する
        int index = dgMuteKeyword.SelectedIndex;
        // Delete is disabled when nothing is selected (index -1) or when the marker row is
        // selected. Removing the marker would empty the table.
        if ((index != -1) && !mMuteKeywordTable.Rows[index][0].Equals(Properties.Resources.Init0000))
        {
          btnDeleteMuteKeyword.IsEnabled = true;
        }
        else
        {
          btnDeleteMuteKeyword.IsEnabled = false;
        }
      }
      catch (Exception ex)
      {
        // For example, a selection index beyond the table's rows throws, and the error is logged
        // here.
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".dgMuteKeyword_SelectionChanged " + ex.Message);
      }
    }
    #endregion

    #region "[011]ユーザーミュート一覧の「削除」ボタンの有効状態を切り替える"
    /// <summary>
    /// ユーザーミュート一覧の任意の行選択イベント
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgMuteAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

      try
      {
        // 選択している行のインデックスを取得する
        // 取得結果がエラーだった場合は非選択状態なので、削除ボタンを無効化する
        int index = dgMuteAccount.SelectedIndex;
        // The same rule for accounts: no selection or the Init0000 row disables delete.
        if ((index != -1) && !mMuteAccountTable.Rows[index][0].Equals(Properties.Resources.Init0000))
        {
          btnDeleteMuteAccount.IsEnabled = true;
        }
        else
        {
          btnDeleteMuteAccount.IsEnabled = false;
        }
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".dgMuteAccount_SelectionChanged " + ex.Message);
      }
    }
    #endregion

    #region "[012]キーワードミュートの削除ボタン押下"
    /// <summary>
    /// キーワードミュートの削除ボタン押下
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnDeleteMuteKeyword_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // The row count is captured before deleting and bounds the scan over the grid items.
        int count = mMuteKeywordTable.Rows.Count;
        int loopCnt = dgMuteKeyword.SelectedItems.Count;
        // The first selected index is captured before anything is removed. It decides which row is
        // selected afterwards.
        int selectedIndex = dgMuteKeyword.SelectedIndex;
        // The original selection size, kept because loopCnt counts down during deletion.
        int tempCnt = loopCnt;

        // 削除すべき行分だけループする
        for (int i = 0; i < loopCnt; i++)
        {
          // 表示されているレコード全てを確認し、一致したならテーブルからも削除する
          for (int j = 0; j < count; j++)
          {
            // Grid items and selected items are the same row view objects, so reference equality
            // finds the table row at the same index.
            if (dgMuteKeyword.Items[j] == dgMuteKeyword.SelectedItems[i])
            {
              mMuteKeywordTable.Rows[j].Delete();
              // After each deletion the outer loop restarts from SelectedItems[0] and loopCnt
              // drops by one. With three rows selected, the loop ends after the third deletion.
              loopCnt--;
              // これで軽くするのは無理とおもう。SelectedItems.Countの仕様が原因です。
              i = -1;
              break;
            }
          }
        }

        // 全て削除された場合は初期表示の行を追加する
        if (mMuteKeywordTable.Rows.Count == 0)
        {
          // If every keyword was removed, the marker row is restored to keep the table non-empty.
          DataRow row = mMuteKeywordTable.NewRow();
          row["Keyword"] = Properties.Resources.Init0000;
          mMuteKeywordTable.Rows.Add(row);
        }
        
        // 選択された行が1行だったら、1つ上、そうでなければ先頭を選択する
        if ((tempCnt == 1) && (selectedIndex != 0))
        {
          // After deleting a single row at index k > 0, row k-1 is selected; for example, deleting
          // row 3 selects row 2. Multi-row deletes and deleting row 0 select the first row.
          dgMuteKeyword.SelectedIndex = selectedIndex - 1;
        }
        else
        {
          dgMuteKeyword.SelectedIndex = 0;
        }
        
        // 選択された行データまでスクロールする
        dgMuteKeyword.ScrollIntoView(dgMuteKeyword.SelectedItem, null);
        
        // Reached only when deletion finished without an exception.
        EnableBtnConfirm();
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".btnDeleteMuteKeyword_Click " + ex.Message);
      }
    }
    #endregion

    #region "[013]ユーザーミュートの削除ボタン押下"
    /// <summary>
    /// ユーザーミュートの削除ボタン押下
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnDeleteMuteAccount_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        int count = mMuteAccountTable.Rows.Count;
        // The account delete follows the same restart-after-each-deletion scheme as the keyword
        // delete.
        int loopCnt = dgMuteAccount.SelectedItems.Count;
        int selectedIndex = dgMuteAccount.SelectedIndex;
        int tempCnt = loopCnt;

        // 削除すべき行分だけループする
        for (int i = 0; i < loopCnt; i++)
        {
          // 表示されているレコード全てを確認し、一致したならテーブルからも削除する
          for (int j = 0; j < count; j++)
          {
            if (dgMuteAccount.Items[j] == dgMuteAccount.SelectedItems[i])
            {
              // Removes the table row whose view matches the selected item.
              mMuteAccountTable.Rows[j].Delete();
              loopCnt--;
              // これで軽くするのは無理とおもう。SelectedItems.Countの仕様が原因です。
              i = -1;
              break;
            }
          }
        }

        // 全て削除された場合は初期表示の行を追加する
        if (mMuteAccountTable.Rows.Count == 0)
        {
          // The Init0000 row is restored when no accounts remain.
          DataRow row = mMuteAccountTable.NewRow();
          row["Account"] = Properties.Resources.Init0000;
          mMuteAccountTable.Rows.Add(row);
        }

        // 選択された行が1行だったら、1つ上、そうでなければ先頭を選択する
        if ((tempCnt == 1) && (selectedIndex != 0))
        {
          // A single deletion selects the row above it. Otherwise the first row is selected.
          dgMuteAccount.SelectedIndex = selectedIndex - 1;
        }
        else
        {
          dgMuteAccount.SelectedIndex = 0;
        }

        // 選択された行データまでスクロールする
        dgMuteAccount.ScrollIntoView(dgMuteAccount.SelectedItem, null);

        EnableBtnConfirm();
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".btnDeleteMuteAccount_Click " + ex.Message);
      }
    }
    #endregion

    #region "[014]サーバー保護 > ツイートの保護の削除ボタン押下"
    /// <summary>
    /// サーバー保護 > ツイートの保護の削除ボタン押下
    /// 確認ダイアログを表示。OKならツイート削除処理ダイアログを表示する
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnDeleteTweet_Click(object sender, RoutedEventArgs e)
    {
      // 確認ダイアログ表示
      var result = MessageBox.Show(Properties.Resources.Conf1500, Properties.Resources.CaptionConf,
                                   MessageBoxButton.OKCancel, MessageBoxImage.Question);
      // Only OK opens the processing window. Cancel or closing the message box does nothing.
      switch (result)
      {
      case MessageBoxResult.OK:
        // 処理中ダイアログ(ツイート削除処理中)
        var psInfo = new ProcessingWindow.ProcessingInfo();
        // The processing type tells ProcessingWindow to run tweet deletion.
        psInfo.mPsType = AppConst.ProcessingType.DeleteTweet;
        var win = new ProcessingWindow(psInfo);
        // With this window as owner, the modal processing window stays in front of the settings
        // dialog.
        win.Owner = this;
        // ShowDialog blocks inside this delegate until the processing window closes. Errors it
        // raises are logged.
        Application.Current.Dispatcher.Invoke(new Action(() => {
          try {
          win.ShowDialog();
          win = null;
        } catch (Exception e1) {
          AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".btnDeleteTweet_Click Invoke " + e1.ToString());
      }
        }));
        break;
      case MessageBoxResult.Cancel:
        break;
      }
    }
    #endregion
    
    #region アカウント設定ダイアログを開く
    /// <summary>
    /// アカウント設定ダイアログを開く
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnAccountSetting_Click(object sender, RoutedEventArgs e)
    {
      AccountSettingWindow accountSetting = new AccountSettingWindow();
      // Owned by this window, so the account dialog opens modally on top of it.
      accountSetting.Owner = this;
      // Modal. The post window's account combo is refreshed after the accounts may have changed.
      accountSetting.ShowDialog();
      // アカウントの追加で変わった設定(アカウント有無など)を読み直す
      LoadSetting();
      // LoadSetting rebuilds every table and control value from stored settings, so unconfirmed
      // edits made in this dialog are replaced. The main window's account combo is refreshed
      // afterwards.
      mMainWnd.UpdateOtherAccountCombo(MainWindow.WindowKind.TweetDisp);
    }
    #endregion

    #region [015]ハッシュタグ2編集ダイアログを開く
    /// <summary>
    /// ハッシュタグ2編集ダイアログを開く
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnEditHashTag2_Click(object sender, RoutedEventArgs e)
    {
      HashTag2ListWindow editHashTag2 = new HashTag2ListWindow();
      editHashTag2.Owner = this;
      // The code below runs only after the hashtag 2 dialog has closed.
      editHashTag2.ShowDialog();
      // The shared choice list is refreshed first. The grid rows' display text is then rebuilt
      // from the stored IDs.
      try {
        // 表示値を更新する
        HashTag2List.getInstance().UpdateHashTag2ComboBox();

        // ハッシュタグ2情報一覧を更新
        UpdateHashTag2InDataGrid();
      } catch (Exception ex) {
        // log
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".btnEditHashTag2_Click " + ex.Message);
      }
    }
    #endregion

    #region "[015]「リセット」ボタン有効適用"
    /// <summary>
    /// ハッシュタグ一覧の任意の行選択イベント
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgEditHashTag_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // 選択している行のインデックスを取得する
      // 取得結果がエラーだった場合は非選択状態なので、リセットボタンを無効化する
      int index = dgEditHashTag.SelectedIndex;
      // Reset is enabled whenever any row is selected. Unlike the mute grids, this grid has no
      // marker row to exclude.
      if ((index != -1))
      {
        btnReset.IsEnabled = true;
      }
      else
      {
        btnReset.IsEnabled = false;
      }
    }
    #endregion
        
    #region "[016]"リセット"ボタン押下"
    /// <summary>
    /// ハッシュタグ編集の「リセット」ボタン押下
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnReset_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // The scan uses the row count taken at the start. Resetting values removes no rows, so the
        // count stays valid.
        int count = mHashTagTable.Rows.Count;
        int loopCnt = dgEditHashTag.SelectedItems.Count;
        
        // 選択行分だけループする
        for (int i = 0; i < loopCnt; i++)
        {
          // 表示されているレコード全てを確認し、一致したならテーブルの値をリセットする
          for (int j = 0; j < count; j++)
          {
            // Column 2 returns to column 5's DefaultTag, or to the Init0001 marker when there is
            // no default. mHashTag[j] gets the default text, which is empty when none exists.
            if (dgEditHashTag.Items[j] == dgEditHashTag.SelectedItems[i])
            {
              // 初期データが無い放送局データの場合
              mHashTagTable.Rows[j][2] = 
                (string.IsNullOrEmpty(mHashTagTable.Rows[j][5].ToString())) 
                  ? Properties.Resources.Init0001
                  : mHashTagTable.Rows[j][5];
              // ハッシュタグリスト(mHashTag)も更新する
              mHashTag[j] = mHashTagTable.Rows[j][5].ToString();
              // チャンネルタグ2の値も更新
              if (mHashTagTable.Rows[j][0].Equals("BS") || mHashTagTable.Rows[j][0].Equals("CS")) {
                // BS and CS rows keep their channel tag 2 values. The break ends the search for
                // this selected item.
                break;
              } 
              // Terrestrial rows also lose their hashtag 2: ID 0 and the marker display.
              mHashTagTable.Rows[j][7] = 0;
              mHashTagTable.Rows[j][8] = Properties.Resources.Init0001;
              
              break;
            }
          }
        }

        // Marks the dialog dirty even when the reset changed no value.
        EnableBtnConfirm();
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".btnReset_Click " + ex.Message);
      }
    }
    #endregion

    #region "[017]ハッシュタグ編集Data入力開始ごとの入力テキスト削除イベント"
    /// <summary>
    /// ハッシュタグ編集ハッシュタグ列のデータ入力開始ごとの入力テキスト削除イベント
    /// "-"を入力して入力モードに入ったら入力テキストを削除するようにする
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgEditHashTag_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
    {
      // When editing starts, any selected row whose Tag is the Init0001 marker gets an empty cell,
      // so the editor opens blank. RowEditEnding puts the marker back if the cell is left empty.
      int count = mHashTagTable.Rows.Count;
      int loopCnt = dgEditHashTag.SelectedItems.Count;

      // 指定した分だけループする
      for (int i = 0; i < loopCnt; i++)
      {
        // ハッシュタグ編集テーブルにある情報数繰り返す
        for (int j = 0; j < count; j++)
        {
          // itemsソースと指定した列が一致したら
          if (dgEditHashTag.Items[j] == dgEditHashTag.SelectedItems[i])
          {
            // ３列目が「-」だった場合は空にする。それ以外は通常
            if (mHashTagTable.Rows[j][2].Equals(Properties.Resources.Init0001))
            {
              // Only the displayed cell changes. mHashTag already holds an empty string for marker
              // rows.
              mHashTagTable.Rows[j][2] = string.Empty;
            }
            break;
          }
        }
      }
    }
    #endregion
    
    #region "[018]ハッシュタグ編集の確定ボタン有効状態にする"
    /// <summary>
    /// ハッシュタグ編集の編集後の確定ボタン制御
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgEditHashTag_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
    {
      // Each selected row is matched to its table index and normalised: it is trimmed, given a
      // leading "#", and checked for valid tags, and its hashtag 2 display is mapped back to an
      // ID.
      int count = mHashTagTable.Rows.Count;
      int loopCnt = dgEditHashTag.SelectedItems.Count;

      try
      {
        // 指定した分だけループする
        for (int i = 0; i < loopCnt; i++)
        {
          // ハッシュタグ編集テーブルにある情報数繰り返す
          for (int j = 0; j < count; j++)
          {
            // itemsソースと指定した列が一致したら
            if (dgEditHashTag.Items[j] == dgEditHashTag.SelectedItems[i])
            {
              // Column 2 holds the text the user just typed.
              string str = mHashTagTable.Rows[j][2].ToString();
              // 前後に空白を付けていた場合、トリムする
              str = str.Trim();

              // Unicodeの半角＃を全角＃に変換する(ハッシュタグ以外に利用している状況のため、VacantCharの利用はNG)
              str = AppendCapitalLetterSharp(str);
              // ハッシュタグ列内容が空、もしくは"-"ではない場合
              // 無効な文字列チェック。１つもサポート済み有効文字列（実装済み時のみ）を含んでいないか
              string vStr = str;
              // str is replaced by the checked output. An empty result is treated as no tag.
              // Because an empty cell has already been prefixed, CheckTagAndTrimInvalidString
              // receives "#" here rather than an empty string.
              var mCheckResult = CommonProc.CheckTagAndTrimInvalidString(true, vStr, out str);
              // 条件に当てはまるハッシュタグを探す
              if (!string.IsNullOrEmpty(str))
                {
                // 追加したハッシュタグの中の有効なタグ文字列を取得
                List<string> mValidTags =null;
                // Lists the tags found in the prefixed input. More than one triggers the Err1501
                // warning, but the checked str is still stored.
                CommonProc.ToValidTags(false, vStr, out mValidTags);
                if (mValidTags.Count() > 1)
                {
                  // 「入力されたテキストにハッシュタグタグ文字列が複数見つかった場合は、mValidHashTag[0]を優先します。」
                  MessageBox.Show(Properties.Resources.Err1501, Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                //入力された文字列をテーブルに反映する
                mHashTagTable.Rows[j][2] = str;
                // ハッシュタグリストも
                mHashTag[j] = (string)mHashTagTable.Rows[j][2];
                // 入力された文字列をテーブルに反映したものを、ハッシュタグリストでチェックする
                if (mHashTag[j].Length > AppConst.HASHTAG_LENGTH_MAX)
                {
                  // Over-long text cancels the commit and reopens the same Tag cell, so the user
                  // must shorten it before leaving the row.
                  MessageBox.Show(Properties.Resources.Err1500, Properties.Resources.CaptionError,
                  MessageBoxButton.OK, MessageBoxImage.Exclamation);
                  e.Cancel = true;

                  // 編集中のセルで再度編集を開始する
                  dgEditHashTag.CurrentCell = new DataGridCellInfo(
                    dgEditHashTag.Items[j], dgEditHashTag.Columns[2]);
                  // BeginEdit applies to the CurrentCell set on the line above.
                  dgEditHashTag.BeginEdit();
                }
              }
              else
              {
                // ハッシュタグリストが空白であれば
                mHashTag[j] = string.Empty;
                // No valid tag puts the marker back in the cell and an empty string in mHashTag.
                mHashTagTable.Rows[j][2] = Properties.Resources.Init0001;
              }

              // チャンネルタグ2、切り替え処理
              string channelTag2 = mHashTagTable.Rows[j][8].ToString();
              // A marker display means no hashtag 2, so the ID becomes 0. The break ends the
              // search for this selected item.
              if (channelTag2.Equals(Properties.Resources.Init0001)) {
                // 「-」の場合はIDに0を設定
                mHashTagTable.Rows[j][7] = 0;
                break;
              }

              // ハッシュタグ2入力値から、必要項目をピックアップする
              channelTag2 = channelTag2.Substring(channelTag2.LastIndexOf("（") + 1, channelTag2.Length - channelTag2.LastIndexOf("（") - 2);
              // The ID is the 1-based position of the first entry whose broadcastingStation equals
              // the extracted text. With no match, column 7 keeps its previous ID.
              int idx = 0;
              foreach (SettingInfo.HashTag2 tag in mHashTag2Setting) {
                idx++;
                if (tag.broadcastingStation.Equals(channelTag2)) {
                  mHashTagTable.Rows[j][7] = idx;
                  break;
                }
              }
              // One table row matches each selected item, so the search stops here.
              break;
            }
          }
        }
        
        // Runs for every edit commit, even when the text did not change.
        EnableBtnConfirm();
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".dgEditHashTag_RowEditEnding " + ex.Message);
      }
    }
    #endregion

    #region "[019]プレビューキーダウン時のイベント"
    /// <summary>
    /// プレビューキーダウン時のイベント、タグ編集欄でDeleteキーを押すと元に戻る問題の対処
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgEditHashTag_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      try
      {
        // 選択したインデックスの取得
        int selectedIndex = dgEditHashTag.SelectedIndex;
        // Only Down and Delete are handled. All other keys pass through to the grid unchanged.
        switch (e.Key)
        {
        // On Down in the channel tag 2 column, when the next row is BS, the current cell moves to
        // this row's Tag column before the next row is selected.
        case Key.Down:
          // 既に選択しているか、最終行でなければ以下の処理をする
          if ((selectedIndex != -1) && (selectedIndex != dgEditHashTag.Items.Count - 1))
          {
            // チャンネルタグ２の列かつ
            if (dgEditHashTag.CurrentCell.Column.Header.Equals("チャンネルタグ２") && 
                // 現在編集対象のデータの１つ下のセルのデータが"BS"だった場合
                mHashTagTable.Rows[selectedIndex + 1][0].ToString().Equals("BS")) 
            {
              // ↓キーのままだとハッシュタグを編集する状態となってしまうため、編集状態を元に戻す
              // 同じ行のチャンネルタグ１セル上へ
              dgEditHashTag.CurrentCell = new DataGridCellInfo(
                  dgEditHashTag.Items[selectedIndex], dgEditHashTag.Columns[2]);
              // 下の行選択状態にする(selectedIndex + 1)
              dgEditHashTag.SelectedIndex = selectedIndex + 1;
            }
          }
          break;
        // Marking Delete as handled keeps the DataGrid from processing it in this grid.
        case Key.Delete:
          // 削除キーを押したときのプレビューを、処理しない
          e.Handled = true;
          break;
        }
      }
      catch (Exception ex) {
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".dgEditHashTag_PreviewKeyDown " + ex.ToString());
      }
    }
    #endregion

    #region "ハッシュタグ追加にて追加した文字列の文頭に大文字＃または#がない場合、#を追加する処理"
    /// <summary>
    /// ハッシュタグ追加にて追加した文字列の文頭に大文字＃または#がない場合、#を追加する処理
    /// ハッシュタグの扱いが「大文字＃は可、#必要」から「#は任意で可」に修正
    /// strTargetに#または＃入力した場合は#に統一する。#の後にハッシュタグ本体の文字列
    /// Unicodeの半角＃を全角＃に変換する(ハッシュタグ以外に利用している状況のため、VacantCharの利用はNG)
    /// を入力された場合は
    /// <param name="strTarget">対象文字列</param>
    /// <returns>処理後文字列</returns>
    private string AppendCapitalLetterSharp(string strTarget) 
    {
      // 処理後文字列
      string strAfter = string.Empty;

      // A leading full-width "＃" triggers Replace, which converts every full-width "＃" in the
      // text. For example, "＃a＃b" becomes "#a#b".
      if (strTarget.StartsWith("＃"))
      {
        strAfter = strTarget.Replace("＃", "#");
      }
      else if (!strTarget.StartsWith("#"))
      {
        // Text without either prefix gets "#" in front: "abc" becomes "#abc". An empty string
        // becomes "#".
        strAfter = strTarget.Insert(0, "#");
      }
      else
      {
        // Text already starting with "#" is returned unchanged.
        strAfter = strTarget;
      }      

      return strAfter;
    }
    #endregion

    #region "起動時間選択チェック時の確定ボタンの有効状態にする"
    /// <summary>
    /// 起動時間選択選択時イベント
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void chkStartUpTime_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        // Marks the dialog dirty, then updates the enabled state of the time controls.
        EnableBtnConfirm();

        ChangeEnableStartTimeControl();

        // The information message appears only for a user click. The check applied by LoadSetting
        // during construction happens before IsLoaded is true.
        if (IsLoaded)
        {
          MessageBox.Show(Properties.Resources.Info1203,
            Properties.Resources.CaptionConf, MessageBoxButton.OK, MessageBoxImage.Information);
        }
      }
      catch (Exception ex)
      {
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".chkStartUpTime_Checked " + ex.ToString());
      }
    }
    #endregion

    #region "起動時間選択解除時の確定ボタンの有効状態にする"
    /// <summary>
    /// 起動時間選択解除時イベント
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void chkStartUpTime_Unchecked(object sender, RoutedEventArgs e)
    {
      // Unchecking disables the time list, picker and both time buttons through
      // ChangeEnableStartTimeControl.
      EnableBtnConfirm();
      ChangeEnableStartTimeControl();
    }
    #endregion

    #region "起動時間関連のボタンの有効状態表示切り替え"
    /// <summary>
    /// 起動時刻の有効選択状態を表示
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ChangeEnableStartTimeControl()
    {
      // Only a true IsChecked enables the controls. Null (indeterminate) counts as off.
      bool isEnable = (chkStartUpTime.IsChecked == true);

      lblStartUpTime.IsEnabled = isEnable;
      lbxTimeList.IsEnabled = isEnable;

      // The picker exposes Enabled rather than WPF's IsEnabled.
      dtpWakeTime.Enabled = isEnable;
      if (isEnable)
      {
        lblStartUpTime.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
      }
      else
      {
        lblStartUpTime.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Gray);
      }
      
      // 起動時間リストが選択されていなくて、適応時刻がリストの要素でない
      if (isEnable)
      {
        // When enabled, Add depends on whether the picker's time is already listed, and Delete
        // depends on whether any list item is selected.
        btnAddTime.IsEnabled = IsEnableAddTime();
        btnDelTime.IsEnabled = (lbxTimeList.SelectedItems.Count > 0);
      }
      else
      {
        // Both time buttons are forced off while wake times are disabled.
        btnAddTime.IsEnabled = isEnable;
        btnDelTime.IsEnabled = isEnable;
      }
    }
    #endregion

    #region "起動時間の「追加」ボタンの利用可否を判定する"
    /// <summary>
    /// 起動時間の「追加」ボタンが有効か判定
    /// </summary>
    /// <returns></returns>
    private bool IsEnableAddTime()
    {
      // An empty picker text skips the search and the method returns true. Unparsable text makes
      // DateTime.Parse throw to the caller.
      bool isListed = false;

      // TextBoxの値が空でない場合
      if (!string.IsNullOrEmpty(dtpWakeTime.Text.ToString()))
      {
        // TextBoxの値取得
        DateTime dTime = DateTime.Parse(dtpWakeTime.Text);
        // Only TimeOfDay is compared, so the dates that parsing adds do not matter. For example,
        // "07:30" matches an existing "07:30" item.
        for (int i = 0; i < lbxTimeList.Items.Count; i++)
        {
          // ListBoxの値とTextBoxの値が等しい場合
          if (DateTime.Parse(lbxTimeList.Items.GetItemAt(i).ToString()).TimeOfDay.CompareTo(dTime.TimeOfDay) == 0)
          {
            isListed = true;
            break;
          }
        }
      }

      // The result is true only for a time not yet in the list.
      return !isListed;
    }
    #endregion

    #region "起動時間リスト選択時に確定ボタンの有効状態にする"
    /// <summary>
    /// 起動時間リスト選択時イベント
    /// lbxTimeList.Items.Countは、Count数を取得する際に値が増えるのでカレントインデックスで参照し、typOfexを発生さしてしまう問題が発生
    /// lbxTimeList.SelectedItemsを調べて、起動時刻を格納する
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void lbxTimeList_SelectionChanged(object sender, RoutedEventArgs e)
    {
      // 値が入っていたら
      if (lbxTimeList.SelectedItems.Count > 0)
      {
        // Delete is usable exactly while something is selected.
        btnDelTime.IsEnabled = true;
      } 
      else
      {
        btnDelTime.IsEnabled = false;
      }
    }
    #endregion

    #region "起動時間の「追加」ボタンを押下　押下時に呼び出す"
    /// <summary>
    /// 起動時間の「追加」ボタンを押下
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnAddTime_Click(object sender, RoutedEventArgs e)
    {
      // 押下時に取得
      DateTime dTime = DateTime.Parse(dtpWakeTime.Text);
      // 予め起動時間が50個エントリされているか
      if (lbxTimeList.Items.Count == 50)
      {
        // A full list of 50 entries shows CountTimeOver and adds nothing.
        MessageBox.Show(Properties.Resources.CountTimeOver, Properties.Resources.CaptionError, 
          MessageBoxButton.OK, MessageBoxImage.Exclamation);
        return;
      }

      // 新規項目追加
      AddTimeList(dTime);

      // ボタンの有効状態切り替え
      ChangeEnableStartTimeControl();

      // 確定ボタンの有効状態にする
      EnableBtnConfirm();

      // フォーカスを戻す
      dtpWakeTime.Focus();
    }

    /// <summary>
    /// 時刻リストの追加
    /// </summary>
    /// <param name="dTime">原型(DateTime型)</param>
    private void AddTimeList(DateTime dTime)
    {
      // The list is rebuilt from the displayed strings, with the new time added and sorted, then
      // redisplayed in full.
      List<DateTime> timeList = new List<DateTime>();

      // リストの時刻を格納
      for (int i = 0; i < lbxTimeList.Items.Count; i++)
      {
        // 起動時刻の中から同じ値で一致しているものがあれば終了する
        if (dTime.CompareTo(DateTime.Parse(lbxTimeList.Items.GetItemAt(i).ToString())) == 0)
        {
          // Both sides were parsed on the current date, so an equal time returns early and nothing
          // is added.
          return;
        }
        DateTime timeTemp = new DateTime();
        timeTemp = DateTime.Parse(lbxTimeList.Items.GetItemAt(i).ToString());
        // Every existing entry is kept so the redisplay loses nothing.
        timeList.Add(timeTemp);
      }

      // 値格納
      timeList.Add(dTime);

      // 時間リストを時刻順にソートする
      timeList.Sort(delegate (DateTime time1, DateTime time2)
      {
        // Sorted ascending. For example, adding 07:30 to [06:00, 09:00] gives [06:00, 07:30,
        // 09:00].
        return DateTime.Compare(time1, time2);
      });

      // Replaces the list box contents with the sorted list.
      SetTimeList(timeList);
    }

    /// <summary>
    /// 時刻リストの表示
    /// </summary>
    /// <param name="timeList">TextBoxに表示するリスト(DateTime型)</param>
    private void SetTimeList(List<DateTime> timeList)
    {
      // Clearing first makes the list box show exactly the given list.
      lbxTimeList.Items.Clear();
      foreach (DateTime dTime in timeList)
      {
        // "HH:mm" is 24-hour and zero-padded; for example, 7:05 pm becomes "19:05". The save and
        // duplicate checks parse this same form back.
        lbxTimeList.Items.Add(dTime.ToString("HH:mm"));
      }
    }
    #endregion

    #region "起動時間の「削除」ボタンを押下　押下時に呼び出す"
    /// <summary>
    /// 起動時間の「削除」ボタンを押下
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnDelTime_Click(object sender, RoutedEventArgs e)
    {
      // Removes the current SelectedIndex repeatedly until nothing is selected, which deletes
      // every selected entry one at a time.
      while (lbxTimeList.SelectedIndex > -1)
      {
        lbxTimeList.Items.RemoveAt(lbxTimeList.SelectedIndex);
      }

      // ボタンの有効状態切り替え
      ChangeEnableStartTimeControl();

      // 確定ボタンの有効状態にする
      EnableBtnConfirm();

      // フォーカスを戻す
      dtpWakeTime.Focus();
    }
    #endregion

    #region "アイコンを表示しない"
    /// <summary>
    /// アイコンを表示しない
    /// </summary>
    /// <param name="e"></param>
    protected override void OnSourceInitialized(EventArgs e)
    {
      // The base call runs first. SetNoIconWindow is applied here because the window's native
      // handle exists by this point.
      base.OnSourceInitialized(e);
      CommonProc.SetNoIconWindow(this);
    }
    #endregion

    #region "起動時間追加ボタンの有効状態の処理を呼び出す"
    /// <summary>
    /// 起動時刻変更時に「追加」ボタンの有効状態を判定
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dtpWakeTime_ValueChanged(object sender, EventArgs e)
    {
      // Re-evaluated on every picker change, so Add turns off as soon as the chosen time is
      // already listed.
      bool isEnable = IsEnableAddTime();
      btnAddTime.IsEnabled = isEnable;
    }
    #endregion
    #endregion

    #region "日本のみ検索"
    /// <summary>
    /// 日本のみ検索チェック時の確定ボタンの有効状態にする
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cbLangJapan_Checked(object sender, RoutedEventArgs e)
    {
      // Checking or unchecking only marks the dialog dirty. The value is read in SaveSetting.
      EnableBtnConfirm();
    }
    #endregion

    #region "日本のみ検索解除時の確定ボタンの有効状態にする"
    /// <summary>
    /// 日本のみ検索解除時イベント
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cbLangJapan_Unchecked(object sender, RoutedEventArgs e)
    {
      // Same dirty-marking as the checked case.
      EnableBtnConfirm();
    }
    #endregion

    #region "RT検索しない"
    /// <summary>
    /// RT検索しないチェック時の確定ボタンの有効状態にする
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cbDisableRetweet_Checked(object sender, RoutedEventArgs e)
    {
      // Read back in SaveSetting as DisableRetweet.
      EnableBtnConfirm();
    }
    #endregion

    #region "RT検索しない解除時の確定ボタンの有効状態にする"
    /// <summary>
    /// RT検索しない解除時イベント
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cbDisableRetweet_Unchecked(object sender, RoutedEventArgs e)
    {
      // Same dirty-marking as the checked case.
      EnableBtnConfirm();
    }
    #endregion

    #region "盛り上がり通知機能"
    /// <summary>
    /// Enables or greys the timing radio buttons, their labels and the level combo together.
    /// chkClimaxUse itself is left alone, because its enabled state depends on whether an account
    /// exists.
    /// </summary>
    private void ChangeClimaxUseEnable(bool isEnable)
    {
      rbClmxAlways.IsEnabled = isEnable;
      rbClmxStarting.IsEnabled = isEnable;
      rbClmxEnding.IsEnabled = isEnable;
      if (isEnable)
      {
        tblNotificationTiming.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
        tblNotificationLevel.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
      }
      else
      {
        tblNotificationTiming.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Gray);
        tblNotificationLevel.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Gray);
      }
      // The level combo follows the same enabled state as the radio buttons.
      cbxClimaxDetectLevel.IsEnabled = isEnable;
    }

    /// <summary>
    /// [Check]
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void chkClimaxUse_Checked(object sender, RoutedEventArgs e)
    {
      EnableBtnConfirm();
      // The checkbox's current state decides whether the detail controls are enabled, not the
      // event type.
      bool isEnable = chkClimaxUse.IsChecked == true;
      ChangeClimaxUseEnable(isEnable);
    }
    
    /// <summary>
    /// [Uncheck]
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void chkClimaxUse_Unchecked(object sender, RoutedEventArgs e)
    {
      EnableBtnConfirm();
      bool isEnable = chkClimaxUse.IsChecked == true;
      // Uses the same rule as the Checked handler.
      ChangeClimaxUseEnable(isEnable);
    }

    /// <summary>
    /// Switching radio buttons raises Unchecked on one and Checked on another. Both only mark the
    /// dialog dirty.
    /// </summary>
    private void rbClmxAlways_Checked(object sender, RoutedEventArgs e)
    {
      EnableBtnConfirm();
    }

    private void rbClmxAlways_Unchecked(object sender, RoutedEventArgs e)
    {
      EnableBtnConfirm();
    }

    private void rbClmxStarting_Checked(object sender, RoutedEventArgs e)
    {
      EnableBtnConfirm();
    }

    private void rbClmxStarting_Unchecked(object sender, RoutedEventArgs e)
    {
      EnableBtnConfirm();
    }

    private void rbClmxEnding_Checked(object sender, RoutedEventArgs e)
    {
      EnableBtnConfirm();
    }

    private void rbClmxEnding_Unchecked(object sender, RoutedEventArgs e)
    {
      EnableBtnConfirm();
    }

    /// <summary>
    /// A level change only marks the dialog dirty. SaveSetting maps the combo text back to the
    /// enum.
    /// </summary>
    private void cbxClimaxDetectLevel_SelectionChanged(object sender, RoutedEventArgs e)
    {
      EnableBtnConfirm();
    }
    #endregion

    #region "ハッシュタグ2情報一覧を更新"
    /// <summary>
    /// ハッシュタグ2情報一覧を更新
    /// </summary>
    private void UpdateHashTag2InDataGrid()
    {
      // Rebuilds each terrestrial row's hashtag 2 display from its stored ID, so renamed entries
      // show current text.
      for (int i = 0; i < mHashTagTable.Rows.Count; i++) {
        // BS and CS rows keep the marker display and are skipped.
        if (mHashTagTable.Rows[i][0].Equals("BS") || mHashTagTable.Rows[i][0].Equals("CS")) {
          continue;
        }

        // 更新前に設定したハッシュタグ2情報のIDで、選択肢の中から設定したハッシュタグ2の情報を特定する
        int id = (int)(UInt32)mHashTagTable.Rows[i][7];
        // ID 0 shows the marker.
        if (id == 0) {
          // IDが0は先頭の「-」になる
          mHashTagTable.Rows[i][8] = Properties.Resources.Init0001;            
        } else {
          // Any other ID n reads element n-1 and is formatted with the same full-width parentheses
          // that RowEditEnding parses.
          SettingInfo.HashTag2 tag = mHashTag2Setting[id - 1];

          // 表示更新をする(再更新)
          mHashTagTable.Rows[i][8] = string.Format("{0}（{1}）", tag.presentTag, tag.broadcastingStation);   
        }
      }
    }
    #endregion

    #region "ハッシュタグ一覧の編集した箇所を見つけ、その行が「BS」「CS」だった場合に「ハッシュタグ1」入力セルを選択状態にする"
    /// <summary>
    /// ハッシュタグ一覧の編集した箇所を見つけ、その行が「BS」「CS」だった場合に「ハッシュタグ1」入力セルを選択状態にする
    /// 処理的に実装方法はマズイのだけど、これ以上有効なテーブルバインドの方法が見つからなかった。
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgEditHashTag_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Before a click is processed, a BS or CS row whose current column is at display index 3 has
      // its current cell moved to the Tag column. Those rows do not use hashtag 2.
      try {
        // 情報取得用
        int iIdx = dgEditHashTag.SelectedIndex;
        // If there is no current column, the dereference throws and the catch below logs it.
        int iHeaderIdx = dgEditHashTag.CurrentColumn.DisplayIndex;

        if ((iIdx != -1) && (iHeaderIdx == 3)) {
          // チャンネルタグ２の列かつ
          // 現在編集対象の行のデータが"BS"または"CS"だった場合
          if (mHashTagTable.Rows[iIdx][0].Equals("BS") || mHashTagTable.Rows[iIdx][0].Equals("CS")) {
            // 同じ行のチャンネルタグ１セル上へ
            dgEditHashTag.CurrentCell = new DataGridCellInfo(
                dgEditHashTag.Items[iIdx], dgEditHashTag.Columns[2]);
          }
        }
      } catch (Exception ex) {
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".dgEditHashTag_PreviewMouseLeftButtonDown " + ex.Message);
      }
    }

    /// <summary>
    /// ハッシュタグタグ２の編集を行った直後に処理される処理
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgEditHashTag_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // After the click, the BS/CS rule is applied again, so the current cell still ends up on the
      // Tag column.
      try {
        // 情報取得用
        int iIdx = dgEditHashTag.SelectedIndex;
        // A null CurrentColumn throws here and is logged, the same as in the mouse-down handler.
        int iHeaderIdx = dgEditHashTag.CurrentColumn.DisplayIndex;

        if ((iIdx != -1) && (iHeaderIdx == 3)) {
          // チャンネルタグ２の列かつ
          // 現在編集対象の行のデータが"BS"または"CS"だった場合
          if (mHashTagTable.Rows[iIdx][0].Equals("BS") || mHashTagTable.Rows[iIdx][0].Equals("CS")) {
            // 同じ行のチャンネルタグ１セル上へ
            dgEditHashTag.CurrentCell = new DataGridCellInfo(
                dgEditHashTag.Items[iIdx], dgEditHashTag.Columns[2]);
          }
        }
      } catch (Exception ex) {
        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".dgEditHashTag_PreviewMouseLeftButtonUp " + ex.Message);
      }
    }
    #endregion
  }
}
