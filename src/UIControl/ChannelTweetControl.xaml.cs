/*
 * Shows one channel's row in the all-programs view: the station name, its hashtags, the current
 * program, its climax rank, a two-part tweet-count bar and the first tweet that passes the hide
 * filter. SetData stores the channel and redraws the bar and the tweet line, reading the filter
 * and config from the SettingInfo singleton. SetProgramInfo and SetOrder are called on their own
 * to fill the program and rank texts. The selection and focus flags together pick the border
 * colour. A double click or Enter passes this channel's network and service IDs to the owner
 * window's DecideChannelCallback.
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
    /// ChannelTweetControl.xaml の相互作用ロジック
    /// 「全番組」表示の1チャンネル分(公式実況)
    /// </summary>
    public partial class ChannelTweetControl : UserControl, ITweetControlBase
    {
        /// <summary>
        /// 表示しているツイート画面
        /// </summary>
        private TweetDispWindow mOwner;

        /// <summary>
        /// チャンネルデータ
        /// </summary>
        private AppData.ChannelData mChannelData = new AppData.ChannelData();

        /// <summary>
        /// 番組情報
        /// </summary>
        private AppData.ChannelData mProgramData = new AppData.ChannelData();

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
        public ChannelTweetControl(TweetDispWindow owner)
        {
            InitializeComponent();

            // The owner is only used when the user picks the channel by double click or Enter.
            mOwner = owner;
        }

        #region プロパティ

        /// <summary>
        /// チャンネルデータ
        /// </summary>
        public AppData.ChannelData ChannelData
        {
            get { return mChannelData; }
        }

        /// <summary>
        /// 番組情報
        /// </summary>
        public AppData.ChannelData ProgramData
        {
            get { return mProgramData; }
        }

        /// <summary>
        /// ネットワークID
        /// </summary>
        public uint NetWorkId
        {
            get { return mChannelData.networkID; }
        }

        /// <summary>
        /// サービスID
        /// </summary>
        public uint ServiceId
        {
            get { return mChannelData.serviceID; }
        }

        #endregion

        /// <summary>
        /// チャンネルを表示する
        /// </summary>
        /// <param name="channelData">チャンネルデータ</param>
        public void SetData(AppData.ChannelData channelData)
        {
            try
            {
                // The field is replaced before the texts are filled, so NetWorkId, ServiceId,
                // GetID and UpdateFilter read the new channel afterwards; if a later step throws,
                // the catch only logs it and the field still holds the new data.
                mChannelData = channelData;

                tblStation.Text = channelData.broadcastingStation;
                // Trim removes the joining space when the second tag is empty, so "#a" plus an
                // empty present tag gives "#a", not "#a ".
                tblHashTag.Text = (channelData.defaultHashTag + " " + channelData.hashTag2.presentTag).Trim();

                UpdateClimaxGraph();

                // The filter is read fresh on each SetData; UpdateFilter is also public, so a
                // caller can reapply a changed filter without passing the data again.
                SettingInfo.FilterData filterInfo = new SettingInfo.FilterData();
                SettingInfo.GetInstance().GetFilterData(ref filterInfo);
                UpdateFilter(filterInfo);
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".SetData " + ex.ToString());
            }
        }

        /// <summary>
        /// 番組情報を表示する
        /// </summary>
        /// <param name="programData">番組情報(先頭が放送中の番組)</param>
        public void SetProgramInfo(AppData.ChannelData programData)
        {
            mProgramData = programData;

            // Only the first program is shown; an empty list clears the text so an earlier program
            // does not stay on screen.
            if (programData.detailInfo.programList.Count > 0)
            {
                AppData.ProgramData program = programData.detailInfo.programList[0];
                // A program starting at 21:05 named X shows as "21:05～ X".
                tblProgram.Text = program.programStartTime.ToString("HH:mm") + "～ " + program.programName;
            }
            else
            {
                tblProgram.Text = string.Empty;
            }
        }

        /// <summary>
        /// 盛り上がり順位を表示する
        /// </summary>
        /// <param name="order">順位</param>
        public void SetOrder(int order)
        {
            // An order of 3 shows as "3位".
            tblOrder.Text = string.Format("{0}位", order);
        }

        /// <summary>
        /// 非表示設定を反映してツイートを表示する
        /// </summary>
        /// <param name="filterInfo">非表示設定</param>
        public void UpdateFilter(SettingInfo.FilterData filterInfo)
        {
            // Cleared first, so if the list is empty or every tweet is filtered out, the line
            // stays blank instead of keeping the previous channel's tweet.
            tblTweet.Text = string.Empty;
            // The tweets are checked in list order, and the loop stops at the first one that is
            // neither from a hidden account nor contains a hidden keyword.
            foreach (AppData.TweetData tweet in mChannelData.tweetData)
            {
                // 非表示のアカウント、キーワードを含むツイートは飛ばして最新の1件を表示
                if (filterInfo.account.Contains(tweet.screenName) ||
                    Model.TwCommon.KeywordCount(filterInfo.keyword.ToArray(), tweet.text, false) > 0)
                {
                    continue;
                }
                tblTweet.Text = CommonProc.ToDispScreenName(tweet.screenName) + " " + tweet.text;
                break;
            }
        }

        /// <summary>
        /// 盛り上がりグラフ(ハッシュタグ、ハッシュタグ2のツイート数)を更新する
        /// </summary>
        private void UpdateClimaxGraph()
        {
            SettingInfo.ConfigData config = new SettingInfo.ConfigData();
            SettingInfo.GetInstance().GetConfigData(ref config);

            // Both counts are tweet counts for the bar: the first for the main hashtag and the
            // second for hashtag 2.
            uint count1 = mChannelData.tweetCountForClimax;
            uint count2 = mChannelData.tweetCountForClimax2;
            // 通知本数を全幅とし、超えた分ははみ出さずに全幅で表示
            long rest = config.allChannelClimaxMax - (long)count1 - count2;

            // The three star columns share the row in proportion to count1, count2 and rest; with
            // a max of 100, counts of 30 and 20 give rest 50 and bars at 30% and 20% of the width.
            // With counts of 80 and 40, rest is -20 and is clamped to 0, so the two bars split the
            // full width 2:1.
            cdClimax1.Width = new GridLength(count1, GridUnitType.Star);
            // MinWidth keeps a nonzero count visible even when its share is tiny; a zero count
            // gets no minimum, so its column can shrink to nothing.
            cdClimax1.MinWidth = count1 > 0 ? config.allChannelClimaxGraphMinWidth : 0;
            cdClimax2.Width = new GridLength(count2, GridUnitType.Star);
            cdClimax2.MinWidth = count2 > 0 ? config.allChannelClimaxGraphMinWidth : 0;
            cdClimaxRest.Width = new GridLength(rest > 0 ? rest : 0, GridUnitType.Star);
        }

        /// <summary>
        /// 選択枠を更新する
        /// </summary>
        private void UpdateSelectFrame()
        {
            // An unselected row always has a transparent frame, whatever its focus; a selected row
            // shows the focused colour or the unfocused one.
            if (!mIsSelected)
            {
                bdrSelect.BorderBrush = Brushes.Transparent;
            }
            else
            {
                bdrSelect.BorderBrush = new SolidColorBrush(mIsFocused ? AppConst.SELECTED_TWEET_COLOR : AppConst.UNSELECTED_TWEET_COLOR);
            }
        }

        /// <summary>
        /// ダブルクリックでチャンネル選択
        /// </summary>
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The IDs come from the channel last passed to SetData; an exception from the
                // owner is logged and not rethrown.
                mOwner.DecideChannelCallback(NetWorkId, ServiceId);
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
            // FontSizeConverter parses the string as WPF font sizes do, so plain numbers and unit
            // forms such as "12pt" work; an unparseable string throws out of this method.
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
            // This method only records focus for the frame colour; it does not move keyboard
            // focus, and "new" hides the inherited GotFocus event name.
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
        /// キー入力(Enterでチャンネル選択)
        /// </summary>
        public void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Return acts; other keys are left unhandled and go on through normal
                // routing.
                if (e.Key == Key.Return)
                {
                    mOwner.DecideChannelCallback(NetWorkId, ServiceId);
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
            return AppConst.ControlType.ChannelTweet;
        }

        /// <summary>
        /// ID(サービスID)
        /// </summary>
        public UInt64 GetID()
        {
            // The ID is the service ID alone, widened to UInt64; the network ID is not part of it.
            return mChannelData.serviceID;
        }

        #endregion
    }
}
