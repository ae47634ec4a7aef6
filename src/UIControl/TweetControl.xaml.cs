/*
 * Shows one tweet as a row in a list. The constructor fixes the row's kind and whether it is an
 * empty placeholder. SetData stores the tweet and fills the name, icon, time and body.
 * UpdateContent rebuilds the body each time the tweet or the highlight keyword changes, turning
 * URL entities into hyperlinks whose clicks go to the owning TweetDispWindow. The selection frame
 * follows two flags set through ITweetControlBase. Enter and double click call Decide, which picks
 * a window callback by kind, and placeholder rows are skipped by selection, Decide and the
 * context-menu notification.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using twitterAPforSV.Common;

namespace twitterAPforSV.UIControl
{
    /// <summary>
    /// TweetControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TweetControl : UserControl, ITweetControlBase
    {
        /// <summary>
        /// ツイートコントロールの種類
        /// </summary>
        public enum TweetControlType
        {
            Tweet = 0,              // タイムライン
            TweetPlay,              // タイムライン(録画再生中)
            Recommend,              // おすすめ
            SearchResultClose,      // シーン検索(まとめ表示)
            SearchResultOpen,       // シーン検索(展開表示)
        }

        /// <summary>
        /// 種類
        /// </summary>
        private TweetControlType mControlType;

        /// <summary>
        /// ロードマーク用ダミーか
        /// </summary>
        private bool mIsDummy;

        /// <summary>
        /// 表示中のツイート(ロードマーク用ダミーの本文は空)
        /// </summary>
        private AppData.TweetData mTweetData = new AppData.TweetData() { text = string.Empty };

        /// <summary>
        /// ハイライトするキーワード
        /// </summary>
        private string mKeyword = string.Empty;

        /// <summary>
        /// キーワードが本文にヒットしているか
        /// </summary>
        private bool mIsHighlight;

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
        /// <param name="type">種類</param>
        /// <param name="isDummy">ロードマーク用ダミーか</param>
        /// <param name="contextMenu">右クリックメニュー</param>
        public TweetControl(TweetControlType type, bool isDummy, ContextMenu contextMenu)
        {
            // InitializeComponent has to run first because it creates rtbContent and gdTweet,
            // which the following lines use.
            InitializeComponent();

            mControlType = type;
            mIsDummy = isDummy;
            this.ContextMenu = contextMenu;
            // Setting the menu on the rich text box as well replaces the box's own default editing
            // menu, so a right click on the body shows the same menu as the rest of the row.
            rtbContent.ContextMenu = contextMenu;

            // ダミーは高さだけを持つ空の行
            if (mIsDummy)
            {
                // Hidden rather than Collapsed keeps the grid's layout space, so the placeholder
                // still takes a tweet row's height while drawing nothing.
                gdTweet.Visibility = Visibility.Hidden;
            }
        }

        #region プロパティ

        /// <summary>
        /// ツイートID
        /// </summary>
        public ulong TweetId
        {
            // These getters read whatever SetData last stored; before SetData they read the
            // placeholder TweetData built at the field, whose text is empty.
            get { return mTweetData.id; }
        }

        /// <summary>
        /// ツイート時刻
        /// </summary>
        public DateTime TweetTime
        {
            get { return mTweetData.time; }
        }

        /// <summary>
        /// 発言ユーザID(スクリーン名)
        /// </summary>
        public string UserId
        {
            get { return mTweetData.screenName; }
        }

        /// <summary>
        /// ツイート本文
        /// </summary>
        public string TweetContent
        {
            get { return mTweetData.text; }
        }

        /// <summary>
        /// ツイートデータ
        /// </summary>
        public AppData.TweetData TweetData
        {
            get { return mTweetData; }
        }

        #endregion

        /// <summary>
        /// ツイートを表示する
        /// </summary>
        /// <param name="data">ツイートデータ</param>
        public void SetData(AppData.TweetData data)
        {
            // Any exception below is logged and swallowed, so callers never see it; mTweetData is
            // assigned first, so after a failure the getters already report the new tweet even if
            // the display is only partly filled.
            try
            {
                mTweetData = data;

                tblName.Text = data.name;
                tblName.Foreground = new SolidColorBrush(AppConst.USER_NAME_COLOR);
                tblScreenName.Text = CommonProc.ToDispScreenName(data.screenName);
                tblScreenName.Foreground = new SolidColorBrush(AppConst.USER_ID_COLOR);

                // With a null or empty path the image source is left untouched, so whatever icon
                // was shown before stays.
                if (!string.IsNullOrEmpty(data.iconFilePath))
                {
                    // RelativeOrAbsolute lets the path be either a full URI or file path or a
                    // relative one.
                    imgIcon.Source = new BitmapImage(new Uri(data.iconFilePath, UriKind.RelativeOrAbsolute));
                }

                // Both calls read mTweetData, so they must come after the assignment above.
                UpdateRelativeTime();
                UpdateContent();
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".SetData " + ex.ToString());
            }
        }

        /// <summary>
        /// 時刻表示を更新する
        /// </summary>
        public void UpdateRelativeTime()
        {
            // Timeline rows show time relative to now, so their text only changes when this method
            // is called again; Recommend and both search-result kinds fall to default and show
            // absolute time.
            switch (mControlType)
            {
                case TweetControlType.Tweet:
                    tblTime.Text = CommonProc.GetRelativeTime(mTweetData.time);
                    break;
                case TweetControlType.TweetPlay:
                    // 録画再生中は時刻を見せない
                    tblTime.Text = string.Empty;
                    break;
                default:
                    tblTime.Text = CommonProc.GetAbsoluteTime(mTweetData.time);
                    break;
            }
        }

        /// <summary>
        /// キーワードをハイライトする
        /// </summary>
        /// <param name="keyword">キーワード</param>
        public void HighlightKeyword(string keyword)
        {
            // The keyword only takes effect through the rebuild, which also recomputes
            // mIsHighlight.
            mKeyword = keyword;
            UpdateContent();
        }

        /// <summary>
        /// ハイライトを解除する
        /// </summary>
        public void ClearHighlight()
        {
            // Rebuilds with an empty keyword; mIsHighlight is then whatever SearchKeyword's hits
            // for an empty keyword make it.
            mKeyword = string.Empty;
            UpdateContent();
        }

        /// <summary>
        /// キーワードがハイライトされているか
        /// </summary>
        public bool IsHighlight()
        {
            // Reflects the last UpdateContent: true when that pass found at least one hit.
            return mIsHighlight;
        }

        /// <summary>
        /// ツイート内のハッシュタグ一覧("#"付き)
        /// </summary>
        public List<string> GetHashTagList()
        {
            // A new list on every call, empty when there is no hashtag entity list; tags keep
            // entity order, duplicates included, each prefixed with "#".
            List<string> tags = new List<string>();
            if (mTweetData.hashtagsEntity != null)
            {
                foreach (AppData.TweetData.HashtagsEntity hashtag in mTweetData.hashtagsEntity)
                {
                    tags.Add("#" + hashtag.text);
                }
            }
            return tags;
        }

        /// <summary>
        /// 予約済みのおすすめとして背景色を変更する
        /// </summary>
        public void ChangeBackGround()
        {
            // Only the background changes; UpdateSelectFrame sets BorderBrush, so the selection
            // frame still works, and nothing in this control sets the background back.
            bdrSelect.Background = new SolidColorBrush(AppConst.RESERVED_RECOMMEND_COLOR);
        }

        /// <summary>
        /// 本文を表示する(キーワードのハイライトとURLのリンク付き)
        /// </summary>
        private void UpdateContent()
        {
            // A null body is treated as empty, so both per-character arrays have length 0, the
            // grouping loop never runs and the paragraph stays empty.
            string text = mTweetData.text ?? string.Empty;

            // ハイライト位置
            bool[] highlight = new bool[text.Length];
            // Reset before searching so that a keyword with no hits clears the flag left by an
            // earlier keyword.
            mIsHighlight = false;
            foreach (CommonProc.HitPosition hit in CommonProc.SearchKeyword(text, mKeyword, CommonProc.SearchOption.DEFAULT_SERCH_OPT))
            {
                // The loop is capped at the text length, so a hit running past the end marks only
                // what exists: in a 6-character text, a hit at 4 with length 5 marks indices 4 and
                // 5.
                for (int i = hit.mPostion; i < hit.mPostion + hit.mLength && i < text.Length; i++)
                {
                    highlight[i] = true;
                }
                // Set for any hit returned, even one that marked no characters.
                mIsHighlight = true;
            }

            // リンク位置(リンク先URL)
            string[] link = new string[text.Length];
            // One slot per character holding that character's link target, null meaning no link;
            // media entities run after URL entities and overwrite the same slots if their short
            // URL is the same.
            if (mTweetData.urlsEntity != null)
            {
                foreach (AppData.TweetData.UrlsEntity url in mTweetData.urlsEntity)
                {
                    SetLink(link, text, url.url, url.expanded_url);
                }
            }
            if (mTweetData.mediaEntity != null)
            {
                foreach (AppData.TweetData.MediaEntity media in mTweetData.mediaEntity)
                {
                    SetLink(link, text, media.url, media.expanded_url);
                }
            }

            // ハイライトとリンクが同じ区間ごとにまとめる
            Paragraph paragraph = new Paragraph();
            // start is the first index of the current segment; the loop runs up to text.Length so
            // the last segment is always flushed. Example: "ab " followed by an 8-character URL
            // (length 11, link on 3..10) gives the plain run "ab " when i reaches 3, then the
            // hyperlink run when i reaches 11.
            int start = 0;
            for (int i = 1; i <= text.Length; i++)
            {
                // String == compares values, so adjacent characters whose separate entities point
                // to the same target merge into one run.
                if (i < text.Length && highlight[i] == highlight[start] && link[i] == link[start])
                {
                    continue;
                }
                Run run = new Run(text.Substring(start, i - start));
                if (highlight[start])
                {
                    // The background is on the run itself, so highlighting also shows inside a
                    // link.
                    run.Background = new SolidColorBrush(AppConst.TWEET_HIGHLIGHT_COLOR);
                }
                if (link[start] != null)
                {
                    Hyperlink hyperlink = new Hyperlink(run);
                    hyperlink.Foreground = new SolidColorBrush(AppConst.HYPER_LINK_COLOR);
                    // Tag carries the target that Hyperlink_Click reads back and passes to the
                    // window.
                    hyperlink.Tag = link[start];
                    hyperlink.Click += Hyperlink_Click;
                    paragraph.Inlines.Add(hyperlink);
                }
                else
                {
                    paragraph.Inlines.Add(run);
                }
                start = i;
            }

            // A new document replaces the old one each time, dropping the earlier runs and
            // hyperlinks with their handlers; zero padding removes the FlowDocument's default page
            // padding.
            FlowDocument document = new FlowDocument(paragraph);
            document.PagePadding = new Thickness(0);
            document.Foreground = new SolidColorBrush(AppConst.TWEET_CONTENT_COLOR);
            rtbContent.Document = document;
        }

        /// <summary>
        /// 本文中の短縮URLの区間にリンク先を設定する
        /// </summary>
        private void SetLink(string[] link, string text, string url, string expandedUrl)
        {
            // Entities without a short URL, or whose short URL is not in the body, link nothing.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            // Only the first occurrence is linked; if the same short URL appears twice, the second
            // stays plain text.
            int pos = text.IndexOf(url);
            if (pos < 0)
            {
                return;
            }
            for (int i = pos; i < pos + url.Length; i++)
            {
                // The expanded URL is preferred and the short one used when it is missing; a
                // 5-character short URL found at 3 sets slots 3 to 7.
                link[i] = string.IsNullOrEmpty(expandedUrl) ? url : expandedUrl;
            }
        }

        /// <summary>
        /// 決定(Enterキー、ダブルクリック)
        /// </summary>
        private void Decide()
        {
            // Only a row hosted in a TweetDispWindow can decide; in any other window, or for a
            // placeholder, nothing happens.
            TweetDispWindow owner = Window.GetWindow(this) as TweetDispWindow;
            if (owner == null || mIsDummy)
            {
                return;
            }

            switch (mControlType)
            {
                case TweetControlType.Tweet:
                case TweetControlType.TweetPlay:
                    // Both timeline kinds pass only the tweet time.
                    owner.DecideTimelineTweetCallback(mTweetData.time);
                    break;
                case TweetControlType.Recommend:
                    owner.DecideRecommendCallback(mTweetData.id, mTweetData.rsvMsgData);
                    break;
                // Both search-result kinds land here and read searchResultEntity; if it is null
                // the exception reaches the calling handler, which logs it.
                default:
                    owner.DecideSceneSearchCallback(mTweetData.searchResultEntity.searchId, mTweetData.searchResultEntity.svdPath,
                                                    mTweetData.searchResultEntity.startTime, mTweetData.time);
                    break;
            }
        }

        /// <summary>
        /// 選択枠を更新する
        /// </summary>
        private void UpdateSelectFrame()
        {
            // An unselected row gets a transparent frame whatever its focus; a selected row uses
            // one of two colours depending on mIsFocused.
            if (!mIsSelected)
            {
                bdrSelect.BorderBrush = Brushes.Transparent;
            }
            else
            {
                bdrSelect.BorderBrush = new SolidColorBrush(mIsFocused ? AppConst.SELECTED_TWEET_COLOR : AppConst.UNSELECTED_TWEET_COLOR);
            }
        }

        #region イベント

        /// <summary>
        /// 本文中のURLクリック
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TweetDispWindow owner = Window.GetWindow(this) as TweetDispWindow;
                if (owner != null)
                {
                    // The cast is to string because Tag is only ever set to a string link target
                    // when the hyperlink is built.
                    owner.OnClickUrlCallback((string)((Hyperlink)sender).Tag);
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".Hyperlink_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// 本文をクリックしてもリストの選択を移す
        /// </summary>
        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This is a preview (tunneling) event, so it runs before the rich text box handles the
            // press; e.Handled stays false, so the box still gets the click. Only works when the
            // row is a direct child of a ListBox.
            ListBox listBox = this.Parent as ListBox;
            if (listBox != null && !mIsDummy)
            {
                listBox.SelectedItem = this;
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

        /// <summary>
        /// 右クリックメニューを開く前に、ハイライト中の文字列を通知する
        /// </summary>
        private void UserControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                TweetDispWindow owner = Window.GetWindow(this) as TweetDispWindow;
                if (owner != null && !mIsDummy)
                {
                    // Selection.Text is the part of the body the user selected, empty if none;
                    // GetID makes search rows report their search number instead of the tweet id.
                    owner.OnSelectedTweetText(GetID(), rtbContent.Selection.Text);
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UserControl_ContextMenuOpening " + ex.ToString());
            }
        }

        #endregion

        #region ITweetControlBase

        /// <summary>
        /// 文字サイズ変更
        /// </summary>
        public void SetFontSize(string fontSizeStr)
        {
            // FontSizeConverter accepts plain numbers or units, turning "12pt" into 16
            // device-independent pixels; a string it cannot parse throws out of this method.
            this.FontSize = (double)new FontSizeConverter().ConvertFromString(fontSizeStr);
        }

        /// <summary>
        /// ダミーか？
        /// </summary>
        public bool IsDummy()
        {
            return mIsDummy;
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
            // mIsFocused changes only through this method and LostFocus; new hides the inherited
            // GotFocus member of the same name.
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
                // Key.Return and Key.Enter are the same key value.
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
            // A placeholder reports Dummy whatever kind it was built with; Tweet and TweetPlay
            // both fall to default and report Tweet.
            if (mIsDummy)
            {
                return AppConst.ControlType.Dummy;
            }
            switch (mControlType)
            {
                case TweetControlType.Recommend:
                    return AppConst.ControlType.Reccomend;
                case TweetControlType.SearchResultClose:
                    return AppConst.ControlType.SearchResultTweetClose;
                case TweetControlType.SearchResultOpen:
                    return AppConst.ControlType.SearchResultTweetOpen;
                default:
                    return AppConst.ControlType.Tweet;
            }
        }

        /// <summary>
        /// ID(シーン検索では検索番号、それ以外はツイートID)
        /// </summary>
        public UInt64 GetID()
        {
            // Both search-result kinds return the search number, read from searchResultEntity;
            // every other kind returns the tweet id.
            if (mControlType == TweetControlType.SearchResultClose || mControlType == TweetControlType.SearchResultOpen)
            {
                return mTweetData.searchResultEntity.searchId;
            }
            return mTweetData.id;
        }

        #endregion
    }
}
