/*
 * Keeps an observable list of display strings for a hashtag combo box, rebuilt from the hashtag
 * entries held in the settings; constructing one registers it as the shared instance that
 * getInstance returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using twitterAPforSV.Common;


namespace twitterAPforSV
{ 
    public class HashTag2List : ObservableCollection<string>
    {
        /// <summary>
        /// ハッシュタグ2一覧
        /// </summary>
        private List<SettingInfo.HashTag2> mHashTag2Setting;

        /// <summary>
        /// Set at the end of each constructor call, so the most recently constructed list is the
        /// one handed out.
        /// </summary>
        private static HashTag2List obj;
        /// <summary>
        /// インスタンスを取得
        /// </summary>
        /// <returns></returns>
        public static HashTag2List getInstance()
        {
            // Throws until a list has been constructed.
            if(obj == null)
            {
                throw new System.ArgumentNullException();
            }
            return obj;
        }
        /// <summary>
        /// クラス初期化
        /// </summary>
        public HashTag2List()
            : base()
        {

            UpdateHashTag2ComboBox(); // ハッシュタグ2一覧を更新
            obj = this;

        }

        /// <summary>
        /// ハッシュタグ2一覧を更新
        /// </summary>
        public void UpdateHashTag2ComboBox()
        {
            try
            {
                SettingInfo.GetInstance().GetHashTag2(ref this.mHashTag2Setting);
                // A null result from the settings becomes an empty list, so only the leading
                // resource entry is shown.
                if(mHashTag2Setting == null)
                {
                    mHashTag2Setting = new List<SettingInfo.HashTag2>();
                }
                this.Clear();


                // The resource string comes first, so the settings entry at index i appears at
                // index i+1.
                this.Add(Properties.Resources.Init0001);
                foreach (SettingInfo.HashTag2 hashTag2 in this.mHashTag2Setting) {
                    this.Add(string.Format("{0}（{1}）",hashTag2.presentTag, hashTag2.broadcastingStation));
                }
            }catch(Exception ex)
            {
                // Errors are logged, not rethrown, so the list may be left partly filled.
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".UpdateHashTag2ComboBox " + ex.ToString());
            }
        }
    }
}
