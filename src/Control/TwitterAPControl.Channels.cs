/*
 * Keeps the in-memory terrestrial, BS and CS channel tables in step with the tuner channel list
 * and the stored hash tag settings, and answers lookups against them. The code's own comments
 * label these sources 13 (terrestrial), 10 (BS) and 11 or 12 (CS). UpdateChannelList refills the
 * three sorted tables from mTwitterAPToSV, merges them with the saved hash tags through
 * SetNewHashTagList, saves the result and rebuilds the view and climax lists. GetSVChannel,
 * GetHashTag, CreateSearchTweetChannelData, ToReserveParam and ToChannelNo read those tables to
 * resolve channels, tags and reservation parameters. A one-minute System.Threading.Timer drives
 * UpdateProgramInfo, which fetches current programs for mCurrentSourceID and hands them to
 * mNotifyChannelInfo on the WPF UI thread, while recording-complete text goes out as direct
 * messages to accounts with notices enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using twitterAPforSV.Common;

namespace twitterAPforSV.Control{
    /// <summary>
    /// Twitter連携をまとめるクラス
    /// </summary>
    public partial class TwitterAPControl{

        /// <summary>
        /// チャンネルリストからSmartVisionチャンネル情報を取得する
        /// </summary>
        /// <param name="sourceID">地上デジ,BS/CS</param>
        /// <param name="serviceID">サービスID</param>
        /// <returns>SmartVisionチャンネル情報</returns>
        private SmartVisionChannel GetSVChannel(uint sourceID, uint serviceID){
            // Source 10 selects the BS table and 13 the terrestrial table. Every other value,
            // including 11, 12 and unknown IDs, falls through to the CS table.
            SortedDictionary<ulong, SmartVisionChannel> sortedList;
            switch (sourceID){
                case 10:
                    sortedList = mChannelList.bsChannelList;
                    break;
                case 13:    //地上デジ
                    sortedList = mChannelList.dgChannelList;
                    break;
                default:
                    sortedList = mChannelList.csChannelList;
                    break;
            }

            // Linear scan in ascending key order, and the first channel whose service ID matches
            // wins. A service ID repeated under another key is therefore shadowed, and null is
            // returned when the table is empty or nothing matches.
            foreach (SmartVisionChannel sChannel in sortedList.Values){
                if (serviceID == sChannel.serviceID){
                    return sChannel;
                }
            }
            return null;
        }
        /// <summary>
        /// ハッシュタグのリストからチャンネルに合致する情報を抽出する
        /// </summary>
        /// <param name="sourceID">地上デジ,BS/CS</param>
        /// <param name="networkID">ネットワークID</param>
        /// <param name="transportID">トランスポートストリームID</param>
        /// <param name="serviceID">サービスID</param>
        /// <param name="hashTag">該当データを格納するデータ領域</param>
        /// <returns>true:該当あり false:該当なし</returns>
        private bool GetHashTag(uint sourceID, uint networkID, uint transportID, uint serviceID, ref SettingInfo.HashTag hashTag){
            // A fresh copy of the stored hash tag list is fetched on every call, so matches
            // reflect the current settings. The first entry in list order that satisfies the rule
            // for the source wins, and hashTag is written only then; it stays untouched when false
            // is returned.
            List<SettingInfo.HashTag> localHashTagList = new List<SettingInfo.HashTag>();
            SettingInfo.GetInstance().GetHashTag(ref localHashTagList);

            for (int iCh = 0; iCh < localHashTagList.Count; iCh++)
            {
                // Terrestrial entries match on network ID alone and the service ID is not
                // compared, so one entry stands for all services of that network.
                if ((sourceID == 13) && (sourceID == localHashTagList[iCh].sourceID) && (localHashTagList[iCh].networkID == networkID))
                {
                    hashTag = localHashTagList[iCh];
                    return true;
                }
                else if (sourceID == 10 && sourceID == localHashTagList[iCh].sourceID)
                {
                    //特定のトランスポートストリームはサービスIDまで照合し、それ以外はトランスポートストリームIDのみで照合する
                    if ((transportID == 0x4310 || transportID == 0x4311))
                    {
                        // For the two listed transport stream IDs, both the transport stream ID
                        // and the service ID must match, so each service needs its own entry. For
                        // any other BS transport stream, one entry per transport stream covers all
                        // its services.
                        if (transportID == localHashTagList[iCh].transportStreamID && serviceID == localHashTagList[iCh].serviceID)
                        {
                            hashTag = localHashTagList[iCh];
                            return true;
                        }
                    }
                    else
                    {
                        if (transportID == localHashTagList[iCh].transportStreamID)
                        {
                            hashTag = localHashTagList[iCh];
                            return true;
                        }
                    }
                }
                else if (sourceID == 11 || sourceID == 12)
                {
                    // Sources 11 and 12 are treated as one pool: a request with either ID matches
                    // an entry with either ID and the same service ID.
                    if (serviceID == localHashTagList[iCh].serviceID ){
                        if (localHashTagList[iCh].sourceID == 11 || localHashTagList[iCh].sourceID == 12){
                            hashTag = localHashTagList[iCh];
                            return true;
                        }
                    }
                }
            }
            // Reached on an empty list or when no entry fits the source's rule.
            return false;
        }
        /// <summary>
        /// ツイート検索の材料になるチャンネル情報を作成する
        /// </summary>
        /// <param name="showMode">チャンネル表示モード</param>
        /// <param name="sourceID">地上デジ,BS/CS</param>
        /// <param name="serviceID">サービスID</param>
        /// <param name="channelDataList">チャンネル情報リスト</param>
        /// <returns>-1:失敗 0:全チャンネル表示以外 0以上:全チャンネル表示</returns>
        private int CreateSearchTweetChannelData(AppConst.TweetShowMode showMode, uint sourceID, uint serviceID, out List<AppData.ChannelData> channelDataList){
            // channelDataList is always assigned, so callers get an empty list even on the -1
            // return.
            channelDataList = new List<AppData.ChannelData>();
            int channelNoIndex = -1;
            SettingInfo settingInfo = SettingInfo.GetInstance();
            //CSのsourceIDを統一する
            if (12 == sourceID){
                // 12 is folded into 11 before any lookup. GetSVChannel maps both IDs to the CS
                // table anyway, but the all-channel scan below compares sourceID with ==, so
                // stored entries with source 12 are not listed there.
                sourceID = 11;
            }

            // The blank default tag lets the code below continue with empty values when the
            // channel is not found in the tuner table.
            SettingInfo.HashTag hashTag = new SettingInfo.HashTag();
            hashTag.defaultTag = string.Empty;
            SmartVisionChannel sChannel = GetSVChannel(sourceID, serviceID);
            if (sChannel != null){
                UInt32 networkID = sChannel.networkID;
                UInt32 transportID = sChannel.transportStreamID;
                bool isGetHashTag = GetHashTag(sourceID,networkID,transportID,serviceID,ref hashTag);
                if (!isGetHashTag){//チャンネルリストとタグ情報が合致しない場合

                    // -1 is returned only when the channel exists in the tuner table but has no
                    // matching hash tag. A channel absent from the table skips this check and
                    // continues with the blank tag.
                    return channelNoIndex;
                }
            }

            //指定チャンネルのみ表示
            if (showMode != AppConst.TweetShowMode.AllChannel){
                // Single-channel mode always yields exactly one entry at index 0. It is built from
                // the matched or blank tag, with the second tag resolved by GetHashTag2FromID.
                channelNoIndex = 0;
                AppData.ChannelData channelData = new AppData.ChannelData();
                channelData.broadcastingStation = hashTag.broadcastingStation;
                channelData.defaultHashTag = hashTag.presentTag;
                channelData.hashTag2 = SettingInfo.GetInstance().GetHashTag2FromID(hashTag.channelTag2ID);
                channelData.networkID = hashTag.networkID;
                channelData.serviceID = hashTag.serviceID;
                channelData.channelNo = hashTag.channelNo;
                channelDataList.Add(channelData);
            }
            //全チャンネル表示
            else{
                List<SettingInfo.HashTag> localHashTagList = new List<SettingInfo.HashTag>();
                SettingInfo.GetInstance().GetHashTag(ref localHashTagList);
                for (int iCh = 0; iCh < localHashTagList.Count; iCh++)
                {
                    // Every stored entry of the same source is scanned. Disabled entries are left
                    // out of the output but can still set the index.
                    if (localHashTagList[iCh].sourceID == sourceID)
                    {
                        if (localHashTagList[iCh].serviceID == hashTag.serviceID)
                        {
                            // The index is the output position the matching entry would take,
                            // counted before it is added. Example: two enabled entries are already
                            // in the list and the third stored entry matches the service ID and is
                            // enabled, so the index is 2 and the entry lands at position 2. If
                            // several entries share the service ID the last one wins, and if none
                            // matches, -1 is returned.
                            channelNoIndex = channelDataList.Count;
                            AppLog.OutLog(AppLog.LogLevel.Debug, GetType().FullName + string.Format(".CreateSearchTweetChannelData [Get] index={0}, serviceID={1}, hashTag={2}", channelNoIndex, localHashTagList[iCh].serviceID, localHashTagList[iCh].presentTag));
                        }

                        if (localHashTagList[iCh].enable)
                        {
                            AppData.ChannelData channelData = new AppData.ChannelData();
                            channelData.broadcastingStation = localHashTagList[iCh].broadcastingStation;
                            channelData.defaultHashTag = localHashTagList[iCh].presentTag;
                            channelData.networkID = localHashTagList[iCh].networkID;
                            channelData.serviceID = localHashTagList[iCh].serviceID;
                            channelData.channelNo = localHashTagList[iCh].channelNo;
                            channelData.hashTag2 = SettingInfo.GetInstance().GetHashTag2FromID(localHashTagList[iCh].channelTag2ID);
                            channelDataList.Add(channelData);
                        }
                    }
                }
            }

            return channelNoIndex;
        }
        /// <summary>
        /// リストのサービスIDからチャンネルテーブルを作成する
        /// </summary>
        private void UpdateChannelList()
        {
            // Retrieval order is terrestrial, BS, then both CS source IDs, and the two CS IDs
            // share one table.
            UInt32[] sourceIDList = new UInt32[] { 13, 10, 11, 12 };
            try
            {
                UInt32 returnCode;

                SettingInfo settingInfo = SettingInfo.GetInstance();

                //既存リストのクリア
                mChannelList.dgChannelList.Clear();
                // The three tables and the climax list are emptied before refilling, so an
                // exception part-way through leaves them partly rebuilt; the catch at the end only
                // logs it.
                mChannelList.bsChannelList.Clear();
                mChannelList.csChannelList.Clear();
                mAllChannelList.Clear();

                //新規リストの取得と作成
                for (int iSourceID = 0; iSourceID < sourceIDList.Length; iSourceID++)
                {
                    List<TwitterAPToSV.TwitChannelInfo> twitChannelList;
                    returnCode = mTwitterAPToSV.GetChannelList(sourceIDList[iSourceID], out twitChannelList);
                    // A non-zero return code is logged in hex, and the loop then goes on with
                    // whatever list was returned.
                    if (returnCode != 0)
                    {
                        AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".UpdateChannelList TwitterAPToSV.GetChannelList()でエラー" + returnCode.ToString("x"));
                    }
                    SortedDictionary<ulong, SmartVisionChannel> sortedChannelList;

                    // Same routing as GetSVChannel: 10 goes to BS, 13 to terrestrial and
                    // everything else to CS.
                    switch (sourceIDList[iSourceID])
                    {
                        case 10:
                            sortedChannelList = mChannelList.bsChannelList;
                            break;
                        case 13:    //地上デジ
                            sortedChannelList = mChannelList.dgChannelList;
                            break;
                        default:
                            sortedChannelList = mChannelList.csChannelList;
                            break;
                    }

                    for (int iChannel = 0; iChannel < twitChannelList.Count; iChannel++)
                    {
                        //SmartVisionのチャンネルリスト情報を作成
                        SmartVisionChannel svChannel = new SmartVisionChannel();
                        svChannel.sourrceID = sourceIDList[iSourceID];
                        svChannel.channleNo = twitChannelList[iChannel].wChannelNo;
                        svChannel.presetNo = twitChannelList[iChannel].byPresetChannel;
                        svChannel.networkID = twitChannelList[iChannel].wNetworkId;
                        svChannel.transportStreamID = twitChannelList[iChannel].wTransportStreamId;
                        svChannel.serviceID = twitChannelList[iChannel].wServiceId;
                        svChannel.serviceName = twitChannelList[iChannel].byServiceName;

                        //チャンネルリストの追加判定
                        UInt64 tvNo;
                        if (sourceIDList[iSourceID] == 13)
                        {   //地上
                            // The terrestrial key puts the network ID in the high 32 bits and the
                            // service ID in the low 32 bits. Example: network 0x7FE0 and service
                            // 0x0400 give 0x00007FE000000400, so the table sorts by network and
                            // then by service.
                            tvNo = ((UInt64)(svChannel.networkID) << 32) | (UInt64)svChannel.serviceID;
                        }
                        else if (sourceIDList[iSourceID] == 10)
                        {   //BS
                            // The BS key puts the transport stream ID in the high half, so BS
                            // entries sort by transport stream and then by service.
                            tvNo = ((UInt64)(svChannel.transportStreamID) << 32) | (UInt64)svChannel.serviceID;
                        }
                        else
                        {   //CS
                            // The CS key is the service ID alone, so sources 11 and 12 share one
                            // key space, and a service ID seen under 11 blocks the same ID under
                            // 12.
                            tvNo = (UInt64)(svChannel.serviceID);
                        }
                        //チャンネルリスト追加
                        if (!sortedChannelList.ContainsKey(tvNo))
                        {
                            // On a duplicate key the first channel seen is kept.
                            sortedChannelList.Add(tvNo, svChannel);
                        }
                    }
                }

                // ハッシュリストの更新
                List<SettingInfo.HashTag> hashTagList = new List<SettingInfo.HashTag>();
                // The settings mutex is held from reading the stored tags until the climax list is
                // built, covering SetHashTag and Save. Disposal by the using block releases it
                // even when an exception is thrown.
                using (new SettingInfoMutex())
                {

                    settingInfo.GetHashTag(ref hashTagList);

                    // These temporary tables use keys coarser than the channel tables: network ID
                    // only for terrestrial, transport stream (plus service for the two listed IDs)
                    // for BS, and service ID for CS.
                    SortedDictionary<ulong, SettingInfo.HashTag> sortedTerrestrialHashTagList = new SortedDictionary<ulong, SettingInfo.HashTag>();
                    SortedDictionary<ulong, SettingInfo.HashTag> sortedBSHashTagList= new SortedDictionary<ulong, SettingInfo.HashTag>();
                    SortedDictionary<ulong, SettingInfo.HashTag> sortedCSHashTagList = new SortedDictionary<ulong, SettingInfo.HashTag>();

                    //同じキーではサービスIDの小さいものを優先して一時テーブルを作成する
                    for (int iHash = 0; iHash < hashTagList.Count; iHash++)
                    {
                        //ネットワークIDをキーにハッシュテーブルをSortedListに収納し、
                        //Keyの昇順になるようにする
                        if (hashTagList[iHash].sourceID == 13)
                        {
                            if (sortedTerrestrialHashTagList.ContainsKey(hashTagList[iHash].networkID))
                            {
                                //既にデータがある
                                if (sortedTerrestrialHashTagList[hashTagList[iHash].networkID].serviceID > hashTagList[iHash].serviceID)
                                {
                                    //サービスIDの小さいものを優先して入れ替える
                                    sortedTerrestrialHashTagList[hashTagList[iHash].networkID] = hashTagList[iHash];
                                }
                            }
                            else
                            {
                                //未登録なので追加
                                sortedTerrestrialHashTagList.Add(hashTagList[iHash].networkID, hashTagList[iHash]);
                            }
                        }//TransportIDをキーにハッシュテーブルをSortedListに収納し、
                        //Keyの昇順になるようにする
                        else if (hashTagList[iHash].sourceID == 10)
                        {
                            UInt64 tempTransportStreamID;
                            if (hashTagList[iHash].transportStreamID == 0x4310 || hashTagList[iHash].transportStreamID == 0x4311)
                            {
                                // Same split as in GetHashTag: the two listed transport stream IDs
                                // keep one slot per service, and the others keep one slot per
                                // transport stream with the low half left zero.
                                tempTransportStreamID = ((UInt64)hashTagList[iHash].transportStreamID << 32) | hashTagList[iHash].serviceID;
                            }
                            else
                            {
                                tempTransportStreamID = ((UInt64)hashTagList[iHash].transportStreamID << 32);
                            }

                            if (sortedBSHashTagList.ContainsKey(tempTransportStreamID))
                            {
                                //既にデータがある
                                if (sortedBSHashTagList[tempTransportStreamID].serviceID > hashTagList[iHash].serviceID)
                                {
                                    //サービスIDの小さいものを優先して入れ替える
                                    sortedBSHashTagList[tempTransportStreamID] = hashTagList[iHash];
                                }
                            }
                            else
                            {
                                //未登録なので追加
                                sortedBSHashTagList.Add(tempTransportStreamID, hashTagList[iHash]);
                            }
                        }
                        //ServiceIDをキーにハッシュテーブルをSortedListに収納し、
                        //Keyの昇順になるようにする
                        else if (hashTagList[iHash].sourceID == 11 || hashTagList[iHash].sourceID == 12)
                        {
                            // CS keeps the first stored entry per service ID. Stored tags whose
                            // source ID is none of 10 to 13 fall into no branch and are not
                            // carried into the rebuilt list.
                            if (sortedCSHashTagList.ContainsKey(hashTagList[iHash].serviceID))
                            {
                                //既にデータがある場合は先に登録されたものを残す
                            }
                            else
                            {
                                //未登録なので追加
                                sortedCSHashTagList.Add(hashTagList[iHash].serviceID, hashTagList[iHash]);
                            }
                        }
                    }

                    //既存リスト情報のクリア
                    mViewHashTagList.Clear();

                    //地上デジチャンネルリストの情報からデータを積み直す
                    List<SettingInfo.HashTag> newTwitHashTagList = new List<SettingInfo.HashTag>();
                    // SetNewHashTagList appends to both newTwitHashTagList and mViewHashTagList,
                    // so the three calls accumulate terrestrial, BS and CS entries into the same
                    // lists. CS passes 11 for both CS source IDs.
                    SetNewHashTagList(ref newTwitHashTagList, 13, mChannelList.dgChannelList, sortedTerrestrialHashTagList);

                    //BSチャンネルリストの情報からデータを積み直す
                    SetNewHashTagList(ref newTwitHashTagList, 10, mChannelList.bsChannelList, sortedBSHashTagList);

                    //CSチャンネルリストの情報からデータを積み直す
                    SetNewHashTagList(ref newTwitHashTagList, 11, mChannelList.csChannelList, sortedCSHashTagList);
                    
                    //変換したハッシュリスト情報を保存
                    settingInfo.SetHashTag(ref newTwitHashTagList);
                    // SetHashTag stores the rebuilt list before Save persists it, and before the
                    // loop below, whose GetHashTag calls read tags through SettingInfo.
                    settingInfo.Save();

                    //表示用のハッシュタグのリストの更新
                    for (int iHash = 0; iHash < mViewHashTagList.Count; iHash++)
                    {
                        //タグが未設定の場合は設定情報から補う
                        SettingInfo.HashTag hashTag = mViewHashTagList.ElementAt(iHash);
                        // Only view entries with no default tag are patched. Their tag, current
                        // tag and second-tag ID come from the stored entry found by GetHashTag, or
                        // stay at the fresh object's defaults when nothing matches.
                        if (String.IsNullOrEmpty(mViewHashTagList[iHash].defaultTag))
                        {
                            SettingInfo.HashTag settingHashTag = new SettingInfo.HashTag();
                            GetHashTag(mViewHashTagList[iHash].sourceID, mViewHashTagList[iHash].networkID, mViewHashTagList[iHash].transportStreamID, mViewHashTagList[iHash].serviceID, ref settingHashTag);
                            hashTag.defaultTag = settingHashTag.defaultTag;
                            hashTag.presentTag = settingHashTag.presentTag;
                            hashTag.channelTag2ID = settingHashTag.channelTag2ID;

                            mViewHashTagList.RemoveAt(iHash);
                            // Removing and inserting at the same index writes the updated value
                            // back without changing order or count, so iHash still advances
                            // correctly.
                            mViewHashTagList.Insert(iHash,hashTag);
                        }
                    }

                    //画面表示向けにチャンネルNoの昇順に再度ソート
                    mViewHashTagList.Sort(delegate(SettingInfo.HashTag tag1, SettingInfo.HashTag tag2) { return tag1.channelNo - tag2.channelNo; });
                    // The view list was just sorted by ascending channel number through a
                    // subtracting comparer. List.Sort is not stable, so entries with equal channel
                    // numbers may change places.
                    settingInfo.SaveViewHashTag(mViewHashTagList);

                    // Emptying the view list after the save means it holds data only while
                    // UpdateChannelList runs.
                    mViewHashTagList.Clear();

                    List<SettingInfo.HashTag2> hashTagList2 = new List<SettingInfo.HashTag2>();
                    // Second tags are loaded once and matched by ID for each enabled entry below.
                    SettingInfo.GetInstance().GetHashTag2(ref hashTagList2);
                    //クライマックスページ用に有効なチャンネルの情報を作成する
                    foreach (SettingInfo.HashTag hashTag in newTwitHashTagList){
                        // Only enabled entries reach mAllChannelList: those matched to a tuner
                        // channel or added from the channel table.
                        if (hashTag.enable){
                            AppData.ChannelDataForClimax channelDataForClimax = new AppData.ChannelDataForClimax();
                            channelDataForClimax.serviceID = hashTag.serviceID;
                            channelDataForClimax.sourceID = hashTag.sourceID;
                            channelDataForClimax.networkID = hashTag.networkID;
                            channelDataForClimax.channelNo = hashTag.channelNo;
                            channelDataForClimax.hashTag = hashTag.presentTag;
                            // ID 0 means no second tag. A non-zero ID with no matching HashTag2
                            // leaves hashTag2 at its default value.
                            if (hashTag.channelTag2ID == 0)
                            {
                                channelDataForClimax.hashTag2 = string.Empty;
                            }else{
                                foreach (SettingInfo.HashTag2 hashTag2Data2 in hashTagList2){
                                    if (hashTag.channelTag2ID == hashTag2Data2.hashTag2ID)
                                    {
                                        channelDataForClimax.hashTag2 = hashTag2Data2.presentTag;
                                        break;
                                    }
                                }
                            }
                            channelDataForClimax.transportStreamID = hashTag.transportStreamID;
                            channelDataForClimax.broadcastingStation = hashTag.broadcastingStation;

                            mAllChannelList.Add(channelDataForClimax);
                        }
                    }
                }
            }catch(Exception ex){
                // Any exception aborts the rebuild and is only logged, so callers cannot tell that
                // it failed.
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".UpdateChannelList()で例外発生をchatchしました。  " + ex.Message);
            }
        }
        /// <summary>
        /// チャンネルの情報とハッシュタグの情報を合致させる作業を実施する
        /// </summary>
        /// <param name="newHashTagList">作成するハッシュタグリスト</param>
        /// <param name="sourceID">地上デジ,BS/CS</param>
        /// <param name="sortedChannelList">チャンネルリスト</param>
        /// <param name="sortedHashList">既存のハッシュタグリスト</param>
        private void SetNewHashTagList(ref List<SettingInfo.HashTag> newHashTagList, uint sourceID, SortedDictionary<ulong, SmartVisionChannel> sortedChannelList, SortedDictionary<ulong, SettingInfo.HashTag> sortedHashList)
        {
            //ハッシュタグがチャンネル情報に含まれるかどうかをチェックする
            UInt64 networkId = 0;
            // First pass: each stored tag of this source is turned into a channel-table key and
            // marked enabled or disabled, depending on whether the tuner reported that channel.
            // Every stored tag is appended to newHashTagList either way.
            foreach (KeyValuePair<ulong, SettingInfo.HashTag> pair in sortedHashList)
            {

                SettingInfo.HashTag hashTag = new SettingInfo.HashTag();
                hashTag = pair.Value;

                UInt32 networkID = hashTag.networkID;
                UInt32 serviceID = hashTag.serviceID;

                UInt32 transportStreamID = hashTag.transportStreamID;
                if (sourceID == 13)
                {
                    // Rebuilds the full terrestrial channel key from the tag's own network and
                    // service IDs. This matches the key format of UpdateChannelList rather than
                    // the network-only key of sortedHashList.
                    networkId = (UInt64)networkID << 32 | (UInt64)serviceID;
                }
                else if (sourceID == 10)
                {
                    // Rebuilds the BS channel key as transport stream high and service low, as in
                    // UpdateChannelList.
                    networkId = (UInt64)transportStreamID << 32 | (UInt64)serviceID;
                }
                else
                    networkId = pair.Key;

                // For CS, the temporary key already equals the channel key, the service ID. On a
                // hit, the tag takes the tuner's IDs, channel number and service name, and a
                // ToCopy of it is added to mViewHashTagList.
                if (sortedChannelList.ContainsKey(networkId))
                {
                    hashTag.enable = true;

                    SmartVisionChannel svChannel = new SmartVisionChannel();
                    svChannel = sortedChannelList[networkId];

                    hashTag.networkID = svChannel.networkID;
                    hashTag.serviceID = svChannel.serviceID;
                    hashTag.transportStreamID = svChannel.transportStreamID;
                    hashTag.channelNo = (UInt16)svChannel.channleNo;
                    hashTag.broadcastingStation = svChannel.serviceName;
                    //有効なチャンネルなので表示用リストに追加
                    SettingInfo.HashTag hashTagForView = new SettingInfo.HashTag().ToCopy(hashTag);
                    mViewHashTagList.Add(hashTagForView);
                }
                else
                {
                    //チャンネル情報にないので無効にする
                    hashTag.enable = false;
                }
                // Disabled tags stay in the rebuilt list, so their stored text is saved again.
                newHashTagList.Add(hashTag);
            }

            //ハッシュタグ登録がないチャンネル情報を追加する
            foreach (KeyValuePair<ulong, SmartVisionChannel> par in sortedChannelList)
            {
                // Second pass: each tuner channel of this source gets a blank view entry if the
                // first pass added none. It also gets a blank stored entry if sortedHashList has
                // no slot for it.
                SmartVisionChannel svChannel = new SmartVisionChannel();
                svChannel = par.Value;

                if (sourceID == 13)
                {
                    // The key here is reduced to match sortedHashList's coarser keys; for
                    // terrestrial that is the network ID alone.
                    networkId = svChannel.networkID;
                }
                else if(sourceID == 10){
                    if ((svChannel.transportStreamID == 0x4310 || svChannel.transportStreamID == 0x4311))
                    {
                        // BS uses the transport stream in the high half, plus the service ID only
                        // for the two listed IDs, as in UpdateChannelList.
                        networkId = (UInt64)svChannel.transportStreamID << 32 | (UInt64)svChannel.serviceID;
                    }
                    else
                    {
                        networkId = (UInt64)svChannel.transportStreamID << 32;
                    }
                }
                else
                    networkId = par.Key;

                // isExist stays true only when no view entry has the same network and service ID,
                // and true then means the channel still needs a view entry.
                bool isExist = true;
                foreach (SettingInfo.HashTag hashTag in mViewHashTagList)
                {
                    if (hashTag.networkID == svChannel.networkID && hashTag.serviceID == svChannel.serviceID)
                    {
                        isExist = false;
                        break;
                    }
                }

                if (isExist)
                {
                    //ハッシュタグの情報がなかった場合追加する
                    SettingInfo.HashTag hashTag = new SettingInfo.HashTag();
                    // The blank view entry is enabled and has empty default and current tags, so
                    // the fill loop in UpdateChannelList looks up stored tags for it.
                    hashTag.enable = true;
                    hashTag.sourceID = sourceID;
                    hashTag.serviceID = svChannel.serviceID;
                    hashTag.channelNo = (UInt16)svChannel.channleNo;
                    hashTag.broadcastingStation = svChannel.serviceName;
                    hashTag.networkID = svChannel.networkID;
                    hashTag.transportStreamID = svChannel.transportStreamID;
                    hashTag.defaultTag = "";
                    hashTag.presentTag = "";
                    mViewHashTagList.Add(hashTag);
                }

                //ハッシュタグ管理情報に未登録の場合、データに書込み
                if (!sortedHashList.ContainsKey(networkId)){

                    // Reached when the stored tags have no slot for this channel's coarse key, for
                    // example a terrestrial network with no tag at all. The new blank entry is
                    // then checked against the accumulated newHashTagList.
                    SettingInfo.HashTag hashTag = new SettingInfo.HashTag();
                    hashTag.enable = true;
                    hashTag.sourceID = sourceID;
                    hashTag.serviceID = par.Value.serviceID;
                    hashTag.channelNo = (UInt16)par.Value.channleNo;

                    hashTag.broadcastingStation = par.Value.serviceName;
                    hashTag.networkID = par.Value.networkID;
                    hashTag.transportStreamID = par.Value.transportStreamID;

                    // When mSourceNameList has no entry for the source, TryGetValue sets
                    // sourceName to its default value.
                    mSourceNameList.TryGetValue(sourceID, out hashTag.sourceName);
                    hashTag.defaultTag = "";
                    hashTag.presentTag = "";

                    // duplicate 0 adds the entry, 1 replaces the entry at duplicateIndex and 2
                    // drops it.
                    int duplicate = 0;
                    int duplicateIndex = -1;

                    for (int i = 0; i < newHashTagList.Count; i++)
                    {
                        if (sourceID == 13)
                        {
                            if ((newHashTagList[i].sourceID == 13) && (newHashTagList[i].networkID == hashTag.networkID))
                            {
                                // For terrestrial, the first list entry with the same network
                                // decides: if its service ID is larger it is replaced by this one,
                                // otherwise this one is dropped. Example: the list holds a
                                // network's service 0x0410 and the new channel has 0x0400, so the
                                // new entry replaces it.
                                if (newHashTagList[i].serviceID > hashTag.serviceID)
                                {
                                    duplicate = 1;  //Replace
                                    duplicateIndex = i;
                                    break;
                                }
                                else
                                {
                                    duplicate = 2;  //Start Over
                                    break;
                                }
                            }
                        }
                        else if (sourceID == 10)
                        {
                            if ((hashTag.transportStreamID == 0x4310) || (hashTag.transportStreamID == 0x4311))
                            {
                                // For the two listed transport streams, an exact match on
                                // transport stream and service drops the new entry, and there is
                                // no replace case.
                                if ((newHashTagList[i].sourceID == 10) && (newHashTagList[i].transportStreamID == hashTag.transportStreamID) && (newHashTagList[i].serviceID == hashTag.serviceID))
                                {
                                    duplicate = 2;  //Start Over
                                    break;
                                }
                            }
                            else
                            {
                                if ((newHashTagList[i].sourceID == 10) && (newHashTagList[i].transportStreamID == hashTag.transportStreamID))
                                {
                                    if (newHashTagList[i].serviceID > hashTag.serviceID)
                                    {
                                        duplicate = 1;  //Replace
                                        duplicateIndex = i;
                                        break;
                                    }
                                    else
                                    {
                                        duplicate = 2;  //Start Over
                                        break;
                                    }
                                }
                            }
                        }
                        else if ((newHashTagList[i].sourceID == 11) || (newHashTagList[i].sourceID == 12))
                        {
                            // For CS sources, a list entry of source 11 or 12 with the same
                            // service ID drops the new entry.
                            if ((newHashTagList[i].serviceID == hashTag.serviceID))
                            {
                                duplicate = 2;  //Start Over
                                break;
                            }
                        }
                    }

                    // An empty list, or no conflicting entry, leads to an add.
                    if (duplicate == 0)
                    {    //Add
                        newHashTagList.Add(hashTag);
                    }
                    else if (duplicate == 1)
                    {    //Replace
                        // Replacing keeps the list position, and the sort by channel number that
                        // follows reorders the whole accumulated list anyway.
                        newHashTagList[duplicateIndex] = hashTag;

                    }
                }
            }

            //チャンネルNoの昇順に再度ソート
            newHashTagList.Sort(delegate(SettingInfo.HashTag tag1, SettingInfo.HashTag tag2) { return tag1.channelNo - tag2.channelNo; });

        }

        /// <summary>
        /// ツイートのパラメータを予約で使用するパラメータに変換する
        /// </summary>
        /// <param name="parseData">ツイートのパラメータ列</param>
        /// <param name="titleName">タイトル名</param>
        /// <param name="startTime">開始日時</param>
        /// <param name="sourceID">地上デジ,BS/CS</param>
        /// <param name="networkID">ネットワークID</param>
        /// <param name="serviceID">サービスID</param>
        /// <param name="useProgram">有効なパラメータを示すビット</param>
        private void ToReserveParam(AppData.ReserveMessageParseData parseData, out string titleName, out MarshalTool.SYSTEMTIME startTime, out uint sourceID, out UInt16 networkID, out UInt16 serviceID, out uint useProgram)
        {
            //Bit1:タイトル名の有効
            //Bit2:日付の有効
            //Bit3:開始時刻の有効
            //Bit4:source_idの有効
            //Bit5:ネットワークID/サービスIDの有効
            startTime = new MarshalTool.SYSTEMTIME();
            // All outputs start at zero, so a missing field leaves its flag clear and its value 0;
            // titleName is set on both branches below.
            sourceID = 0;
            networkID = 0;
            serviceID = 0;
            useProgram = 0;
            if (!string.IsNullOrEmpty(parseData.titleName))
            {
                titleName = parseData.titleName;
                // Each recognised field ORs its own flag into useProgram. For example, a title and
                // a start time with no date give 0x1 | 0x4 = 0x5.
                useProgram |= 0x00000001;
            }
            else
            {
                titleName = "";
            }
            if (!string.IsNullOrEmpty(parseData.sourceDate))
            {
                useProgram |= 0x00000002;

                // The date is read as year/month/day. Fewer than three parts or non-numeric text
                // throw, and nothing here catches it, so the exception reaches the caller.
                String[] dateTemp = parseData.sourceDate.Split('/');
                startTime.wYear = UInt16.Parse(dateTemp[0]);
                startTime.wMonth = UInt16.Parse(dateTemp[1]);
                startTime.wDay = UInt16.Parse(dateTemp[2]);
                // The condition holds whenever the year is 0, with or without a month, and a given
                // month is kept.
                if ((startTime.wYear == 0 && startTime.wMonth == 0) || ((startTime.wYear == 0 && startTime.wMonth != 0)))
                {
                    //年、または年月が省略されている場合は現在日時から補う
                    DateTime nowDayTime = DateTime.Now;
                    // A missing month is taken as the current month. The date counts as past when
                    // its month is before the current one, or when it is the current month and the
                    // day is before today.
                    int targetMonth = ((startTime.wMonth) == 0) ? nowDayTime.Month : startTime.wMonth;
                    DateTime tempDateTime = nowDayTime;
                    // Example with current month 3 and day 20: 0/0/5 is past, so the month becomes
                    // 4 (a month-12 date rolls into the next year). 0/2/10 is past, so the next
                    // year is used with month 2, and 0/0/25 is not past and keeps the current year
                    // and month.
                    if (targetMonth < nowDayTime.Month || (targetMonth == nowDayTime.Month && startTime.wDay < (UInt16)nowDayTime.Day))
                    {   //指定日が過去の場合は翌月または翌年とする
                        if (startTime.wYear == 0 && startTime.wMonth == 0)
                        {
                            tempDateTime = nowDayTime.AddMonths(1);
                            startTime.wYear = (UInt16)tempDateTime.Year;
                            startTime.wMonth = (UInt16)tempDateTime.Month;
                        }
                        else
                        {
                            tempDateTime = nowDayTime.AddYears(1);
                            startTime.wYear = (UInt16)tempDateTime.Year;
                        }
                    }
                    // Writes the year, and the month when it was omitted, from tempDateTime. That
                    // is now when the date is not past and the advanced date otherwise, so for
                    // past dates the values set above are repeated.
                    if (startTime.wYear == 0 && startTime.wMonth == 0)
                    {
                        startTime.wYear = (UInt16)tempDateTime.Year;
                        startTime.wMonth = (UInt16)tempDateTime.Month;
                    }
                    else
                    {
                        startTime.wYear = (UInt16)tempDateTime.Year;
                    }
                }
            }
            if (!string.IsNullOrEmpty(parseData.sourceStart))
            {
                useProgram |= 0x00000004;
                // The start time is read as hour:minute; seconds are not read, and malformed text
                // throws as the date does.
                String[] timeTemp = parseData.sourceStart.Split(':');

                startTime.wHour = UInt16.Parse(timeTemp[0]);
                startTime.wMinute = UInt16.Parse(timeTemp[1]);
            }

            // Full-width, half-width katakana and short spellings of the terrestrial name all map
            // to 13. Unrecognised names leave sourceID at 0 with the 0x8 flag clear.
            if ((parseData.sourceName == "地上デジタル") ||
                    (parseData.sourceName == "地デジ") ||
                    (parseData.sourceName == "地上ﾃﾞｼﾞﾀﾙ") ||
                    (parseData.sourceName == "地ﾃﾞｼﾞ") ||
                    (parseData.sourceName == "地上D") ||
                    (parseData.sourceName == "地上Ｄ"))
            {
                sourceID = 13;
                useProgram |= 0x00000008;
            }
            else if ((parseData.sourceName == "CS") || (parseData.sourceName == "ＣＳ") || (parseData.sourceName == "cs"))
            {
                // CS text always maps to 11, never to 12.
                sourceID = 11;
                useProgram |= 0x00000008;
            }
            else if ((parseData.sourceName == "BS") || (parseData.sourceName == "ＢＳ") || (parseData.sourceName == "bs"))
            {
                sourceID = 10;
                useProgram |= 0x00000008;
            }

            // A null table means no source was recognised, and the number is then searched in all
            // three tables below.
            SortedDictionary<ulong, SmartVisionChannel> sortedList = null;
            switch (sourceID)
            {
                case 13: sortedList = mChannelList.dgChannelList; break;
                case 10: sortedList = mChannelList.bsChannelList; break;
                case 11:
                case 12: sortedList = mChannelList.csChannelList; break;
                default: sortedList = null; break;
            }

            if (!string.IsNullOrEmpty(parseData.channelNo))
            {

                int no;
                string channelstrtemp = parseData.channelNo.Trim();
                // int.Parse throws on non-numeric text. The trimmed digit count decides the
                // meaning: "011" has three characters and is looked up as channel number 11, while
                // "11" is looked up as preset 11.
                no = int.Parse(channelstrtemp);
                if (channelstrtemp.Length >= 3)
                {   //3桁以上はチャンネルNoで検索
                    if (null != sortedList)
                    {
                        if(SearchChannelNo(sortedList, no, ref networkID, ref serviceID)){
                            useProgram |= 0x00000010;
                        }
                    }
                    else
                    {
                        // With no source given, terrestrial is tried first, then BS, then CS, and
                        // the first table with a match supplies the IDs.
                        if (SearchChannelNo(mChannelList.dgChannelList, no, ref networkID, ref serviceID))
                        {
                            useProgram |= 0x00000010;
                        } 
                        else if (SearchChannelNo(mChannelList.bsChannelList, no, ref networkID, ref serviceID))
                        {
                            useProgram |= 0x00000010;
                        }
                        else if (SearchChannelNo(mChannelList.csChannelList, no, ref networkID, ref serviceID))
                        {
                            useProgram |= 0x00000010;
                        }
                    }
                }
                else
                {   //3桁未満はプリセットNoで検索
                    if (null != sortedList)
                    {
                        if (SearchPresetNo(sortedList, no, ref networkID, ref serviceID))
                        {
                            useProgram |= 0x00000010;
                        }
                    }
                    else
                    {
                        // Preset numbers use the same fallback order: terrestrial, BS, then CS.
                        if (SearchPresetNo(mChannelList.dgChannelList, no, ref networkID, ref serviceID))
                        {
                            useProgram |= 0x00000010;
                        }
                        else if (SearchPresetNo(mChannelList.bsChannelList, no, ref networkID, ref serviceID))
                        {
                            useProgram |= 0x00000010;
                        }
                        else if (SearchPresetNo(mChannelList.csChannelList, no, ref networkID, ref serviceID))
                        {
                            useProgram |= 0x00000010;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 指定したチャンネル内検索で入力された値がチャンネル情報に含まれるかどうかをチェックする
        /// </summary>
        /// <param name="list">ソート済みのチャンネルリスト</param>
        /// <param name="no">検索する値</param>
        /// <param name="networkID">ネットワークID(発見時Change)</param>
        /// <param name="serviceID">サービスID(発見時Change)</param>
        /// <returns>true発見 false未発見</returns>
        private bool SearchChannelNo(SortedDictionary<ulong, SmartVisionChannel> list, int no, ref UInt16 networkID, ref UInt16 serviceID)
        {
            bool isFound = false;
            foreach (KeyValuePair<ulong, SmartVisionChannel> kvp in list)
            {
                // Scans in key order and stops at the first channel whose number equals no.
                // networkID and serviceID are cut to 16 bits and written only on a match, so on
                // false the caller's values stay unchanged.
                if ((long)kvp.Value.channleNo == no)
                {
                    networkID = (UInt16)kvp.Value.networkID;
                    serviceID = (UInt16)kvp.Value.serviceID;
                    isFound = true;
                    break;
                }
            }
            return isFound;
        }
        /// <summary>
        /// 指定したプリセット内検索で入力された値がチャンネル情報に含まれるかどうかをチェックする
        /// </summary>
        /// <param name="list">ソート済みのチャンネルリスト</param>
        /// <param name="no">検索する値</param>
        /// <param name="networkID">ネットワークID(発見時Change)</param>
        /// <param name="serviceID">サービスID(発見時Change)</param>
        /// <returns>true発見 false未発見</returns>
        private bool SearchPresetNo(SortedDictionary<ulong, SmartVisionChannel> list, int no, ref UInt16 networkID, ref UInt16 serviceID)
        {
            bool isFound = false;
            foreach (KeyValuePair<ulong, SmartVisionChannel> kvp in list)
            {
                // Same scan as SearchChannelNo, but comparing the preset number.
                if ((long)kvp.Value.presetNo == no)
                {
                    networkID = (UInt16)kvp.Value.networkID;
                    serviceID = (UInt16)kvp.Value.serviceID;
                    isFound = true;
                    break;
                }
            }

            return isFound;
        }
        /// <summary>
        /// ソースIDとサービスIDからチャンネルNoを求める
        /// </summary>
        /// <param name="sourceID">地上デジ,BS/CS</param>
        /// <param name="serviceID">サービスID</param>
        /// <returns>チャンネルNo</returns>
        private uint ToChannelNo(uint sourceID, uint serviceID)
        {

            SortedDictionary<ulong, SmartVisionChannel> sortedChannelList = null;
            // 0 is returned for an unknown source or when no channel has the service ID. Only the
            // service ID is compared, so the first channel in key order with that ID wins.
            uint channelNo = 0;
            if (sourceID == 13)
            {
                sortedChannelList = mChannelList.dgChannelList;
            }else if (sourceID == 10){
                sortedChannelList = mChannelList.bsChannelList;
            }else if ((sourceID == 11) || sourceID == 12){
                sortedChannelList = mChannelList.csChannelList;
            }else{
                //未知のsource
                return channelNo;
            }

            foreach (KeyValuePair<UInt64, SmartVisionChannel> kvp in sortedChannelList){
                if (kvp.Value.serviceID == serviceID){
                    channelNo = kvp.Value.channleNo;
                    break;
                }
            }
            return channelNo;
        }

        /// <summary>
        /// 番組情報更新タイマーを開始する
        /// </summary>
        private void StartProgramInfoUpdateTimer()
        {
            try{
                // Restarting disposes any running timer first, so mUpdatePrgInfoTimer holds at
                // most the one timer created here.
                if (mUpdatePrgInfoTimer != null)
                {
                    StopProgramInfoUpdateTimer();
                }
                //とりあえず一度取得
                UpdateProgramInfo(null);

                //1分おき取得 現在時刻の分境界からタイマー処理
                DateTime nowDateTime = DateTime.Now;
                // After one synchronous refresh, the first tick is aligned to the next whole
                // minute by dropping seconds and milliseconds and adding 60 seconds. Example: at
                // 12:34:45.300 the due time is 12:35:00.000, a delay of 14.7 seconds, and ticks
                // follow every minute.
                DateTime dueDateTime = new DateTime(nowDateTime.Year, nowDateTime.Month, nowDateTime.Day, nowDateTime.Hour, nowDateTime.Minute, 0, 0);

                dueDateTime = dueDateTime.AddSeconds(60);
                TimeSpan dueTimeSpan = dueDateTime - nowDateTime;

                // System.Threading.Timer runs UpdateProgramInfo on thread-pool threads, not the UI
                // thread. The reference is kept so StopProgramInfoUpdateTimer can dispose it.
                mUpdatePrgInfoTimer = new Timer(UpdateProgramInfo, null, dueTimeSpan, new TimeSpan(0, 1, 0));
            }catch(Exception e){
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".StartProgramInfoUpdateTimer " + e.Message);
            }
        }
        /// <summary>
        /// 番組情報更新タイマーを終了する
        /// </summary>
        private void StopProgramInfoUpdateTimer()
        {
            if (mUpdatePrgInfoTimer != null)
            {
                mUpdatePrgInfoTimer.Dispose();
                // Nulling the field lets StartProgramInfoUpdateTimer see that no timer is running.
                mUpdatePrgInfoTimer = null;
            }
        }

        /// <summary>
        /// 番組情報を更新する
        /// </summary>
        /// <param name="state">タイマーの状態オブジェクト</param>
        private void UpdateProgramInfo(Object state){
            // mProgramList is cleared before fetching, so a failed or empty fetch leaves it empty
            // and sends no notification.
            try{
                List<TwitterAPToSV.TwitProgramInfoSet> list;

                //番組情報リストの作成
                mProgramList.Clear();

                //現在の視聴ソースのチャンネルリストを選択
                SortedDictionary<ulong, SmartVisionChannel> sortedChannelList = null;
                list = new List<TwitterAPToSV.TwitProgramInfoSet>();

                // Any source other than 13 or 10 uses the CS table.
                switch (mCurrentSourceID){
                    case 13:
                        sortedChannelList = mChannelList.dgChannelList; break;
                    case 10:
                        sortedChannelList = mChannelList.bsChannelList; break;
                    case 11:
                    case 12:
                        sortedChannelList = mChannelList.csChannelList; break;
                    default:
                        sortedChannelList = mChannelList.csChannelList; break;
                }

                uint result = 0;
                // Terrestrial and BS request every service in the table in one call with the
                // current source ID.
                if (mCurrentSourceID == 13 || mCurrentSourceID == 10){
                    List<UInt16> serviceIDList = new List<UInt16>();
                    foreach (SmartVisionChannel channel in sortedChannelList.Values){
                        //取得対象のサービスIDを設定
                        serviceIDList.Add((UInt16)channel.serviceID);
                    }
                    result = mTwitterAPToSV.GetCurrentProgramList(mCurrentSourceID, ref serviceIDList, out list);

                }else{
                    List<UInt16> csList = new List<UInt16>();
                    List<UInt16> notCsList = new List<UInt16>();

                    //sourceIDごとに分けたリスト
                    List<TwitterAPToSV.TwitProgramInfoSet> tempList = new List<TwitterAPToSV.TwitProgramInfoSet>();

                    // The CS table holds channels of both CS source IDs, so their service IDs are
                    // split by each channel's own source and fetched in two calls.
                    foreach (SmartVisionChannel channel in sortedChannelList.Values)
                    {
                        if (channel.sourrceID == 11){
                            csList.Add((UInt16)channel.serviceID);
                        }else{
                            notCsList.Add((UInt16)channel.serviceID);
                        }
                    }
                    result = mTwitterAPToSV.GetCurrentProgramList(11, ref csList, out list);
                    UInt32 resultNotCS = mTwitterAPToSV.GetCurrentProgramList(12, ref notCsList, out tempList);
                    // The second call's programs are appended only on success. A failure there
                    // replaces result, and a failure of the first call stays in result, so either
                    // failure stops the update below.
                    if (resultNotCS == 0)
                    {
                        list.AddRange(tempList);
                    }
                    else
                    {
                        result = resultNotCS;
                    }
                }

                if (result != 0){
                    //取得が失敗した場合、何もしない
                    AppLog.OutLog(AppLog.LogLevel.Warning, GetType().FullName + ".UpdateProgramInfo GetCurrentProgramList Failed");
                    return;
                }

                if (list.Count == 0){
                    //番組情報取得に失敗しました。
                    AppLog.OutLog(AppLog.LogLevel.Warning, GetType().FullName + ".UpdateProgramInfo 放送中の番組情報取得に失敗しました(番組情報リスト０)");
                    return;
                }

                // Each service yields one ChannelData carrying only the service ID and its program
                // names and start times.
                foreach (TwitterAPToSV.TwitProgramInfoSet twitProgramInfo in list){
                    //番組情報リストの作成
                    AppData.ChannelData prgData = new AppData.ChannelData();
                    prgData.serviceID = twitProgramInfo.wServiceId;
                    foreach (TwitterAPToSV.TwitProgramInfo twitPrg in twitProgramInfo.stProgramInfo){
                        AppData.ProgramData progData = new AppData.ProgramData();
                        progData.programName = twitPrg.strEventName;
                        progData.programStartTime = twitPrg.StartTime;
                        prgData.detailInfo.programList.Add(progData);
                    }
                    mProgramList.Add(prgData);
                }

                //UIスレッドで番組情報を通知する
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Dispatcher.Invoke blocks this timer thread until mNotifyChannelInfo has run
                    // on the UI thread, which is handed the shared mProgramList reference.
                    mNotifyChannelInfo(mProgramList);
                });
            }catch(Exception e){
                // Exceptions, including ones from the dispatcher call, are logged and the timer
                // keeps ticking.
                AppLog.OutLog(AppLog.LogLevel.Error, GetType().FullName + ".UpdateProgramInfo " + e.Message);
            }
        }

        /// <summary>
        /// 録画完了通知
        /// </summary>
        /// <param name="message">通知メッセージ</param>
        private void NotifyCompleteRecoding(string message)
        {
            SettingInfo settingInfo = SettingInfo.GetInstance();
            List<SettingInfo.AccountData> accountList = new List<SettingInfo.AccountData>();
            settingInfo.GetAccount(ref accountList);
            for(int iCnt=0;iCnt<accountList.Count;iCnt++){
                if(accountList[iCnt].noticeEnable){
                    // Each account with notices enabled gets the same message as a direct message.
                    // Its Twitter ID is passed as text and its screen name in two argument
                    // positions.
                    mTwManagerRoot.SendDirectMessage(accountList[iCnt].twitterID.ToString(), accountList[iCnt].screenName, message, accountList[iCnt].screenName);
                }
            }
        }
    }

}
