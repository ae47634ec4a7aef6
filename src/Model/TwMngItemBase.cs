/*
 * Runs one search task: it holds its search and channel settings, collects tweets into an id-keyed
 * inner dictionary, and decides through the interval flags when a run is due. The merge methods
 * then replace that search/channel's tweets in the shared TwitterAPControlData store with the
 * buffered ones, filtered or not. Callbacks registered by the owner report changes and task end. A
 * run typically clears the inner list, adds tweets one by one, then merges; mAppSrchDataId must be
 * set before merging, because the merge methods read its Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using twitterAPforSV.Control;
using twitterAPforSV.Model.TweetList;

namespace twitterAPforSV.Model
{
	public class TwMngItemBase : IDisposable
	{
		protected DlgTwModuleNotifyFunc mNtfTaskChangeFunction;
		protected DlgTwModuleNotifyFunc mNtfTaskEndFunction;

		public int? mAppSrchDataId;
		public AppData.SearchTweetData mAppSrchData;

		/// <summary>
		/// Stays 0 when the search has no channels; mAppChData is then null.
		/// </summary>
		public int? mAppChDataChNo = 0;
		public AppData.ChannelData mAppChData;

		public TwNotifyParam mLastNtfParam = new TwNotifyParam();
		public TwNotifyParam mBkupNtfParam = new TwNotifyParam();

		protected TweetDictionary<ulong, TweetDataEx> mInnerTweetList = new TweetDictionary<ulong, TweetDataEx>();
		protected TweetDictionary<ulong, TweetDataEx> mInnerTweetAllList = new TweetDictionary<ulong, TweetDataEx>();

		public uint mTweetCountForClimax = 0;
		public uint mTweetCountForClimax2 = 0;

		public enum SearchKeyworkMode
		{
			Interval,
			Start,
			KeywordAdd,
			RecordEnd
		}

		/// <summary>
		/// With this default any elapsed time meets the interval, so CheckInterval only depends on
		/// mIntervalExecFlag and mExecNow.
		/// </summary>
		public System.TimeSpan mInterval = TimeSpan.MinValue;
		protected DateTime mLastExecDt = System.DateTime.MinValue;
		public DateTime LastExecDt
		{
			get
			{
				return mLastExecDt;
			}
			// Recording a run time also clears mExecNow, so a request for an immediate run is used
			// up by the run that sets this.
			set
			{
				mLastExecDt = value;
				mExecNow = false;
			}
		}
		public bool mReqNtfChg = false;
		public volatile bool mIntervalExecFlag = false;
		public volatile bool mExecNow = false;
		public volatile bool mExitFlag = false;

		public TwMngItemBase() { }
		/// <summary>
		/// Only the first channel is selected; a search with an empty channelData list leaves
		/// mAppChData null.
		/// </summary>
		public TwMngItemBase(int id, AppData.SearchTweetData appSrchData)
		{
			mAppSrchDataId = id;
			mAppSrchData = appSrchData;

			if(mAppSrchData.channelData.Count > 0)
			{
				mAppChDataChNo = 0;
				mAppChData = mAppSrchData.channelData[0];
			}
		}


		public virtual bool CheckEnable()
		{
			return true;
		}
		/// <summary>
		/// 更新間隔(mInterval)を経過しているか確認する
		/// </summary>
		public virtual bool CheckInterval(DateTime checkTime)
		{
			// mExecNow skips the time check. Example: mInterval 30 s, last run 10:00:00, check at
			// 10:00:45 gives 45 s >= 30 s, so it is true if mIntervalExecFlag is set.
			return mIntervalExecFlag && (mExecNow || (checkTime - mLastExecDt) >= mInterval);
		}
		public virtual int ClearTweetInnerList()
		{
			// Resetting mReqNtfChg stops CallNtfTaskChange from notifying until a later step sets
			// it again.
			mReqNtfChg = false;
			mInnerTweetList.Clear();
			this.mTweetCountForClimax = 0;
			this.mTweetCountForClimax2 = 0;
			return 0;
		}

		public virtual ulong AddTweetInnerList(json.ResultItem jsTweet)
		{
			return this.AddTweetInnerList(jsTweet, null);
		}

		/// <summary>
		/// The id is returned even for a duplicate. The tweet already stored is kept and the new
		/// one is dropped, so its imgSubPath is ignored too.
		/// </summary>
		public virtual ulong AddTweetInnerList(json.ResultItem jsTweet, string imgSubPath)
		{
			TweetDataEx tweetData = new TweetDataEx(jsTweet);
			if(mInnerTweetList.ContainsKey(tweetData.id) == false)
			{
				if (imgSubPath != null)
				{
					tweetData.iconFileLocalPath = imgSubPath;
				}

				mInnerTweetList.Add(tweetData.id, tweetData);
			}
			return tweetData.id;
		}

		/// <summary>
		/// Same first-wins rule as the other overloads. The reserve-message data is attached only
		/// to a newly stored entry.
		/// </summary>
		public virtual ulong AddTweetInnerList(json.DirectMessageEvents jsTweet, AppData.ReserveMessageParseData rsvTwDat)
		{
			TweetDataEx tweetData = new TweetDataEx(jsTweet);
			if (mInnerTweetList.ContainsKey(tweetData.id) == false)
			{
				tweetData.mRsvMsgData = rsvTwDat;
				mInnerTweetList.Add(tweetData.id, tweetData);
			}
			return tweetData.id;
		}

		public virtual ulong AddTweetInnerList(json.TweetUserTimeLine jsTweet, AppData.ReserveMessageParseData rsvTwDat)
		{
			TweetDataEx tweetData = new TweetDataEx(jsTweet);
			if (mInnerTweetList.ContainsKey(tweetData.id) == false)
			{
				tweetData.mRsvMsgData = rsvTwDat;
				mInnerTweetList.Add(tweetData.id, tweetData);
			}
			return tweetData.id;
		}
		public virtual int MergeTweetToAppList()
		{
			TwitterAPControlData apCtlData = TwitterAPControlData.GetInstance();

			// The store entries for this search and channel are cleared first, so a merge replaces
			// them rather than appending.
			apCtlData.ClearTweetData(mAppSrchDataId.Value, mAppChDataChNo.Value);
			return InnerListToAppData(mInnerTweetList, mAppSrchDataId.Value, mAppChDataChNo.Value);
		}
		public virtual int MergeTweetToAppListWithFilter()
		{
			TwitterAPControlData apCtlData = TwitterAPControlData.GetInstance();

			apCtlData.ClearTweetData(mAppSrchDataId.Value, mAppChDataChNo.Value);
			return InnerListToAppDataWithFilter(mInnerTweetList, mAppSrchDataId.Value, mAppChDataChNo.Value);
		}


		/// <summary>
		/// Returns how many tweets passed the NG user, word and hashtag checks and were handed to
		/// the store. Skipped tweets are logged by id.
		/// </summary>
		protected int InnerListToAppDataWithFilter(TweetDictionary<ulong, TweetDataEx> innerTweetList, int appSrchDataId, int appChDataChNo)
		{
			string strClassName = this.GetType().FullName;
			string strMethodName = MethodBase.GetCurrentMethod().Name;
			string wk = null;

			TwitterAPControlData apCtlData = TwitterAPControlData.GetInstance();

			int ret = 0;
			List<AppData.TweetData> appTweets = new List<AppData.TweetData>();
			foreach (KeyValuePair<ulong, TweetDataEx> innerData in innerTweetList)
			{
				// For a retweet, the original author and text are checked, not the retweeter's.
				string chkNg = innerData.Value.retweeted_data == null ? innerData.Value.screenName : innerData.Value.retweeted_data.screenName;

				if (TwCommon.hashTagCheckUtil.isNGUser(chkNg))
				{
					wk = TwAppLogFmt(strClassName, strMethodName, string.Format("NG Skip(U):[{0}]", innerData.Value.id));
					Common.AppLog.OutLog(Common.AppLog.LogLevel.Info, wk);
					continue;
				}

				string chkNgstr = innerData.Value.retweeted_data == null ? innerData.Value.DecordText : innerData.Value.retweeted_data.DecordText;
				if (TwCommon.hashTagCheckUtil.isNGWord(chkNgstr))
				{
					wk = TwAppLogFmt(strClassName, strMethodName, string.Format("NG Skip(W):[{0}]", innerData.Value.id));
					Common.AppLog.OutLog(Common.AppLog.LogLevel.Info, wk);
					continue;
				}

				List<string> ts = new List<string>();
				foreach (TweetDataEx.HashtagsEntity hashtags in innerData.Value.hashtagsEntity)
				{
					// Each tag is wrapped as " #tag ", for example "abc" becomes " #abc ", before
					// the NG hashtag check.
					ts.Add(" #" + hashtags.text + " ");
				}

				if (TwCommon.hashTagCheckUtil.IsNGHashTags(ts.ToArray()))
				{
					wk = TwAppLogFmt(strClassName, strMethodName, string.Format("NG Skip(#):[{0}]", innerData.Value.id));
					Common.AppLog.OutLog(Common.AppLog.LogLevel.Info, wk);
					continue;
				}

				appTweets.Add(innerData.Value.ToAppTweetData());
				ret++;
			}

			// The climax counters are passed along with the batch. ClearTweetInnerList resets
			// them.
			apCtlData.AddTweetData(appSrchDataId, appChDataChNo, appTweets, this.mTweetCountForClimax, this.mTweetCountForClimax2);

			// Logs the buffered count, then the kept count. For example, 10 buffered with 2
			// skipped logs "InnerAdd[10->8]".
			wk = TwAppLogFmt(strClassName, strMethodName, string.Format("InnerAdd[{1}->{0}]", ret, innerTweetList.Count()));
			Common.AppLog.OutLog(Common.AppLog.LogLevel.Info, wk);

			return ret;
		}

		/// <summary>
		/// Same as the filtered variant, but every buffered tweet is converted and added, so the
		/// result equals the inner list's count.
		/// </summary>
		protected int InnerListToAppData(TweetDictionary<ulong, TweetDataEx> innerTweetList, int appSrchDataId, int appChDataChNo)
		{
			string strClassName = this.GetType().FullName;
			string strMethodName = MethodBase.GetCurrentMethod().Name;
			string wk = null;


			TwitterAPControlData apCtlData = TwitterAPControlData.GetInstance();

			List<AppData.TweetData> appTweets = new List<AppData.TweetData>();
			int ret = 0;
			foreach(KeyValuePair<ulong, TweetDataEx> innerData in innerTweetList)
			{
				appTweets.Add(innerData.Value.ToAppTweetData());
				ret++;
			}

			apCtlData.AddTweetData(appSrchDataId, appChDataChNo, appTweets, this.mTweetCountForClimax, this.mTweetCountForClimax2);

			wk = TwAppLogFmt(strClassName, strMethodName, string.Format("InnerAdd[{1}->{0}]", ret, innerTweetList.Count()));
			Common.AppLog.OutLog(Common.AppLog.LogLevel.Info, wk);
			return ret;
		}
		public virtual void RegistNtfTaskChangeFunction(DlgTwModuleNotifyFunc func)
		{
			mNtfTaskChangeFunction = func;
		}
		public virtual void RegistNotifyTaskEndFunction(DlgTwModuleNotifyFunc func)
		{
			mNtfTaskEndFunction = func;
		}

		public virtual void CallNtfTaskChange()
		{
			// DeclaringType gives this base class name even in subclasses, whereas the merge
			// methods log the runtime type through GetType().
			string strClassName = MethodBase.GetCurrentMethod().DeclaringType.ToString();
			string strMethodName = MethodBase.GetCurrentMethod().Name;

			if (mReqNtfChg)
			{
				// The search id is written into the stored parameter object itself, which is the
				// object passed to the callback.
				mLastNtfParam.AppSrchDataId = this.mAppSrchDataId;
				string wk = TwAppLogFmt(strClassName, strMethodName, string.Format("CallChangeNtf({0})", this.mLastNtfParam.ErrCode.ToString()));
				Common.AppLog.OutLog(Common.AppLog.LogLevel.Info, wk);

				if (mNtfTaskChangeFunction != null)
				{
					mNtfTaskChangeFunction.Invoke(mLastNtfParam);
				}
			}
		}

		public virtual void CallNtfTaskChangeForce(TwNotifyParam obj)
		{
			string strClassName = MethodBase.GetCurrentMethod().DeclaringType.ToString();
			string strMethodName = MethodBase.GetCurrentMethod().Name;

			// The copy replaces mLastNtfParam, so a later CallNtfTaskChange resends this
			// parameter.
			mLastNtfParam = TwNotifyParam.MyCopy(obj);
			mLastNtfParam.AppSrchDataId = this.mAppSrchDataId;
			string wk = TwAppLogFmt(strClassName, strMethodName, string.Format("CallChangeNtf({0})", this.mLastNtfParam.ErrCode.ToString()));
			Common.AppLog.OutLog(Common.AppLog.LogLevel.Info, wk);
			if (mNtfTaskChangeFunction != null)
			{
				mNtfTaskChangeFunction.Invoke(mLastNtfParam);
			}
		}

		/// <summary>
		/// The callback gets a copy stamped with this search id; mLastNtfParam is left unchanged.
		/// The log reads the error code from the caller's obj.
		/// </summary>
		public virtual void CallNtfTaskEnd(TwNotifyParam obj)
		{
			string strClassName = MethodBase.GetCurrentMethod().DeclaringType.ToString();
			string strMethodName = MethodBase.GetCurrentMethod().Name;
			TwNotifyParam copyParam = TwNotifyParam.MyCopy(obj);
			copyParam.AppSrchDataId = this.mAppSrchDataId;
			string wk = TwAppLogFmt(strClassName, strMethodName, string.Format("CallEndNtf({0})", obj.ErrCode.ToString()));
			Common.AppLog.OutLog(Common.AppLog.LogLevel.Info, wk);
			if (mNtfTaskEndFunction != null)
			{
				mNtfTaskEndFunction.Invoke(copyParam);
			}
		}

		#region IDisposable


		public void Dispose()
		{
			// Finalization is suppressed before cleanup, so the finalizer will not run
			// Dispose(false) later.
			GC.SuppressFinalize(this);

			Dispose(true);
		}

		~TwMngItemBase()
		{
			this.Dispose(false);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls return immediately.
			if (this.disposed)
			{
				return;
			}

			this.disposed = true;
		}

		protected void ThrowExceptionIfDisposed()
		{
			if (this.disposed)
			{
				// The exception message carries the runtime type name, so a subclass's name is
				// reported.
				throw new ObjectDisposedException((this.GetType().FullName));
			}
		}

		private bool disposed = false;
		#endregion IDisposable

		public string TwAppLogFmt(string className, string methodName, string data)
		{
			// Every log line from this task carries its search id and channel number.
			return TwCommon.TwAppLogFmt(className, methodName, mAppSrchDataId, mAppChDataChNo, data);
		}

	}
}
