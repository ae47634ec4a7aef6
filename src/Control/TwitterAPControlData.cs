/*
 * Keeps one process-wide store of search records (SearchTweetData) keyed by integer ids, plus one
 * shared ApCommonData. Callers register a search with AddSearchTweetData and keep the returned id.
 * They pass that id, with a channel index, to the methods that merge, trim or clear that channel's
 * tweet list. Every method that touches the dictionary or a record's lists takes a Monitor lock on
 * the dictionary object itself, so calls from different threads run one at a time. Most methods
 * swallow exceptions, so an unknown id or an out-of-range channel index leaves the data as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static twitterAPforSV.AppData;
using twitterAPforSV.Common;

namespace twitterAPforSV.Control
{
    class TwitterAPControlData
    {
        /// <summary>
        /// Lazily created single instance handed out by GetInstance; the constructor is private, so
        /// this is the only way to obtain the store.
        /// </summary>
        private static TwitterAPControlData mObj;
        /// <summary>
        /// Last id handed out; static, so numbering continues across the process and the first
        /// added search gets 1.
        /// </summary>
        private static int mDictionaryID = 0;
        /// <summary>
        /// Upper bound used by both merge methods when they rebuild a channel list; public so
        /// callers can change it at runtime.
        /// </summary>
        public int TweetLineMax = 1000;

        /// <summary>
        /// Search records by id; also the lock object for every method below, so it is created once
        /// in the constructor and never replaced.
        /// </summary>
        private Dictionary< int, SearchTweetData> mSearchTweetDataDictionary;
        private ApCommonData mApCommonData = new ApCommonData();

        // ctor
        private TwitterAPControlData()
        {
            mSearchTweetDataDictionary = new Dictionary<int, SearchTweetData>();
        }

        // インスタンス取得
        public static TwitterAPControlData GetInstance()
        {
            // Creates the instance on the first call and returns that same object on every later
            // call; on an exception the caller gets null.
            try
            {
                if (mObj == null)
                {
                    mObj = new TwitterAPControlData();
                }

                return mObj;
            }
            catch
            {
                return null;
            }
        }

        // 検索情報追加
        public int AddSearchTweetData(SearchTweetData data)
        {
            int newId = -1;
            Monitor.Enter(mSearchTweetDataDictionary);

            try
            {
                // The counter is advanced before use, so ids start at 1 and 0 is never handed out.
                mDictionaryID++;

                // Handles integer wrap-around: when the increment yields int.MaxValue, adding 1
                // wraps to a negative value, so the id is reset to 1 and int.MaxValue itself is
                // never used. If that id is still registered, Add throws and the method returns
                // -1.
                if(mDictionaryID+1 < 0)
                {
                    mDictionaryID = 1;
                }

                mSearchTweetDataDictionary.Add(mDictionaryID, data);
                newId = mDictionaryID;
            }
            catch
            {
                // -1 is the failure marker; successful calls return a positive id.
                return -1;
            }
            finally 
            {
                Monitor.Exit(mSearchTweetDataDictionary);
            }

            return newId;
        }

        // 検索情報削除
        public void RemoveSearchTweetData(int id)
        {
            Monitor.Enter(mSearchTweetDataDictionary);

            try
            {
                // Removing an unknown id does nothing.
                if(mSearchTweetDataDictionary.ContainsKey(id))
                {
                    mSearchTweetDataDictionary.Remove(id);
                }
            }
            catch
            {
            }
            finally
            {
                Monitor.Exit(mSearchTweetDataDictionary);
            }
        }

        // 検索情報取得
        public SearchTweetData GetSearchTweetData(int id)
        {
            SearchTweetData data = null;

            Monitor.Enter(mSearchTweetDataDictionary);

            try
            {
                // Returns null for an id that is not registered.
                if (mSearchTweetDataDictionary.ContainsKey(id))
                {
                    mSearchTweetDataDictionary.TryGetValue(id, out data);
                }
            }
            catch
            {
            }
            finally
            {
                Monitor.Exit(mSearchTweetDataDictionary);
            }

            return data;
        }

        // 検索情報更新
        public bool UpdateSearchTweetData(int id, SearchTweetData data)
        {
            Monitor.Enter(mSearchTweetDataDictionary);

            try
            {
                // Replace-or-insert: an existing record is dropped and the new one stored under
                // the same id, so an id not yet present is also accepted; false only if Add
                // throws.
                if (mSearchTweetDataDictionary.ContainsKey(id))
                {
                    mSearchTweetDataDictionary.Remove(id);
                }

                mSearchTweetDataDictionary.Add(id, data);
            }
            catch
            {
                return false;
            }
            finally
            {
                Monitor.Exit(mSearchTweetDataDictionary);
            }

            return true;
        }

        // ツイート追加
        public void AddTweetData(int id, int channelListNo, List<TweetData> tweetData, uint tweetCountForClimax, uint tweetCountForClimax2)
        {
            Monitor.Enter(mSearchTweetDataDictionary);

            try
            {
                // Unknown ids are ignored, and in that case the tweetCountForClimax values are not
                // stored either.
                if (mSearchTweetDataDictionary.ContainsKey(id))
                {
                    SearchTweetData data;
                    mSearchTweetDataDictionary.TryGetValue(id, out data);

                    // Merge buffer keyed by tweet id: the sorted keys order the combined list, and
                    // the key also detects duplicates.
                    SortedDictionary<UInt64, TweetData> tmpList = new SortedDictionary<UInt64, TweetData>();

                    // 既存分を登録
                    foreach (TweetData baseTweetData in data.channelData[channelListNo].tweetData)
                    {
                        // Existing entries go in with Add, so an id repeated within the channel
                        // list throws; the catch swallows it and the channel keeps its old
                        // contents, because it has not been cleared yet.
                        tmpList.Add(baseTweetData.id,baseTweetData);
                    }

                    // 追加分を登録
                    for (int i = 0; i < tweetData.Count; i++)
                    {
                        // An incoming tweet whose id is already present is dropped, so the copy
                        // already in the list wins.
                        if (!tmpList.ContainsKey(tweetData[i].id))
                        {
                            tmpList.Add(tweetData[i].id, tweetData[i]);
                        }
                    }

                    // 重複を排除
                    data.channelData[channelListNo].tweetData.Clear();
                    foreach (KeyValuePair<UInt64, TweetData> val in tmpList.Reverse())
                    {
                        // Ids are walked from high to low and each one is appended at the end,
                        // so the list ends with the highest id first. Example: ids 5, 7, 9 become
                        // [9, 7, 5].
                        data.channelData[channelListNo].tweetData.Add(val.Value);

                        // 表示件数制限(max)を超えた時
                        if (data.channelData[channelListNo].tweetData.Count() > TweetLineMax)
                        {
                            // The count is checked after each add, so the list stops at
                            // TweetLineMax + 1 entries (1001 with the default), keeping the
                            // highest ids and dropping the lower ones.
                            AppLog.OutLog(AppLog.LogLevel.Warning, "＜＜表示件数制限に到達しました＞＞");
                            break;
                        }
                    }

                    // 件数制限解除用の値を更新
                    data.channelData[channelListNo].tweetCountForClimax = tweetCountForClimax;
                    // Both values are stored after the rebuild, including when the limit was
                    // reached.
                    data.channelData[channelListNo].tweetCountForClimax2 = tweetCountForClimax2;
                }
            }
            catch
            {
            }
            finally
            {
                Monitor.Exit(mSearchTweetDataDictionary);
            }
        }

        // シーン検索結果ツイート追加
        public void AddTweetDataForSceneSearch(int id, int channelListNo, List<TweetData> tweetData)
        {
            Monitor.Enter(mSearchTweetDataDictionary);

            try
            {
                if (mSearchTweetDataDictionary.ContainsKey(id))
                {
                    SearchTweetData data;
                    mSearchTweetDataDictionary.TryGetValue(id, out data);

                    // Same merge as AddTweetData, but keyed by searchResultEntity.searchId instead
                    // of the tweet id, so only tweets that came from a scene search can be kept.
                    SortedDictionary<UInt64, TweetData> tmpList = new SortedDictionary<UInt64, TweetData>();

                    // 既存分を登録
                    foreach (TweetData baseTweetData in data.channelData[channelListNo].tweetData)
                    {
                        // Entries without a searchResultEntity have no key, so they are left out
                        // of the rebuilt list and a warning is logged.
                        if(baseTweetData.searchResultEntity == null)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Warning, "検索結果として無効なデータです(1)");
                            continue;
                        }

                        tmpList.Add(baseTweetData.searchResultEntity.searchId, baseTweetData); // 時系列順で並び替えた時にIDが重複すると登録されない恐れあり
                    }

                    // 追加分を登録
                    for (int i = 0; i < tweetData.Count; i++)
                    {
                        if (tweetData[i].searchResultEntity == null)
                        {
                            AppLog.OutLog(AppLog.LogLevel.Warning, "検索結果として無効なデータです(2)");
                            continue;
                        }

                        if (!tmpList.ContainsKey(tweetData[i].searchResultEntity.searchId)) // 時系列順で並び替えた時にIDが重複すると登録されない恐れあり
                        {
                            tmpList.Add(tweetData[i].searchResultEntity.searchId, tweetData[i]);
                        }
                    }

                    // tweetExpanding picks the final order. Here ids are walked from high to low
                    // and each is inserted at the front, so the list ends ascending: searchIds 5,
                    // 7, 9 give [5, 7, 9]. When the limit is hit, the highest searchIds are the
                    // ones kept.
                    if (!data.tweetExpanding)
                    {
                        // 重複を排除
                        data.channelData[channelListNo].tweetData.Clear();
                        foreach (KeyValuePair<UInt64, TweetData> val in tmpList.Reverse()) // 古い日付のデータを先にして、新しい日付のデータが後に来るようにする（Tweet()内で新しい日時の情報を反映させるため）
                        {
                            data.channelData[channelListNo].tweetData.Insert(0, val.Value);

                            // 表示件数制限(max)を超えた時
                            if (data.channelData[channelListNo].tweetData.Count() > TweetLineMax)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Warning, "＜＜表示件数制限に到達しました＞＞");
                                break;
                            }
                        }
                    }
                    else
                    {
                        // 重複を排除
                        data.channelData[channelListNo].tweetData.Clear();
                        // Walked from low to high and inserted at the front, so the list ends
                        // descending: searchIds 5, 7, 9 give [9, 7, 5]. When the limit is hit, the
                        // lowest searchIds are kept.
                        foreach (KeyValuePair<UInt64, TweetData> val in tmpList) // 新しい日付のデータを先にして、古い日付のデータが後に来るようにする
                        {
                            data.channelData[channelListNo].tweetData.Insert(0, val.Value);

                            // 表示件数制限(max)を超えた時
                            if (data.channelData[channelListNo].tweetData.Count() > TweetLineMax)
                            {
                                AppLog.OutLog(AppLog.LogLevel.Warning, "＜＜表示件数制限に到達しました＞＞");
                                break;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Unlike the other methods, failures here are logged; a searchId repeated among
                // the existing entries ends up here before the list is cleared, so the channel
                // keeps its old contents.
                AppLog.OutLog(AppLog.LogLevel.Error, "AddTweetDataForSceneSearch() " + ex.ToString());
            }
            finally
            {
                Monitor.Exit(mSearchTweetDataDictionary);
            }
        }

        // 画像付きツイートリストのクリア
        public void ClearTweetData(int id,int channelListNo)
        {
            Monitor.Enter(mSearchTweetDataDictionary);

            try
            {
                if (mSearchTweetDataDictionary.ContainsKey(id))
                {
                    SearchTweetData data;
                    mSearchTweetDataDictionary.TryGetValue(id, out data);

                    // Empties only the given channel; the record and its other channels stay.
                    data.channelData[channelListNo].tweetData.Clear();
                }
            }
            catch
            {
            }
            finally
            {
                Monitor.Exit(mSearchTweetDataDictionary);
            }
        }

        // ツイート削除
        public void TrimTweetData(int id, int channelListNo, int count)
        {
            Monitor.Enter(mSearchTweetDataDictionary);

            try
            {
                if (mSearchTweetDataDictionary.ContainsKey(id))
                {
                    SearchTweetData data;
                    mSearchTweetDataDictionary.TryGetValue(id, out data);

                    // Keeps the first count entries. Example: with 10 entries and count 4, 6
                    // entries are removed starting at index 4; a count at or above the list size
                    // leaves the list as it is.
                    if (data.channelData[channelListNo].tweetData.Count() > count)
                    {
                        int removecount = data.channelData[channelListNo].tweetData.Count() - count;
                        data.channelData[channelListNo].tweetData.RemoveRange(count, removecount);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                Monitor.Exit(mSearchTweetDataDictionary);
            }
        }

        // ツイート一覧のクリア
        public void ClaerTweetData(int id)
        {
            Monitor.Enter(mSearchTweetDataDictionary);

            try
            {
                if (mSearchTweetDataDictionary.ContainsKey(id))
                {
                    SearchTweetData data;
                    mSearchTweetDataDictionary.TryGetValue(id, out data);

                    // Empties the tweet list of every channel of the record; the record itself
                    // stays registered under its id.
                    for (int i = 0; i < data.channelData.Count(); i++)
                    {
                        data.channelData[i].tweetData.Clear();
                    }
                }
            }
            catch
            {
            }
            finally
            {
                Monitor.Exit(mSearchTweetDataDictionary);
            }
        }
        
        // 共通設定取得
        public ApCommonData GetCommonData()
        {
            // Returns the same ApCommonData object on each call, so changes made through it by one
            // caller are seen by all others.
            return mApCommonData;
        }
    }
}
