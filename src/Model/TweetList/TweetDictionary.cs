using System.Collections.Generic;

namespace twitterAPforSV.Model.TweetList
{
    /// <summary>
    /// ツイート一覧(キーの昇順。ツイートIDなら古い順)
    /// </summary>
    public class TweetDictionary<TKey, TValue> : SortedDictionary<TKey, TValue>
    {
    }
}
