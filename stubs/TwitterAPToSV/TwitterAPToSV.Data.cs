// Stand-in for the TV host program's interface library: the channels, the daily programme
// schedule and the recordings the stand-in answers from.

using System;
using System.Collections.Generic;
using System.Linq;

namespace twitterAPforSV
{
    public partial class TwitterAPToSV
    {
        #region データ
        // ジャンル
        private const SettingInfo.GenreType NEWS = SettingInfo.GenreType.News, SPORTS = SettingInfo.GenreType.Sports, INFOMATION = SettingInfo.GenreType.Infomation,
            DRAMA = SettingInfo.GenreType.Drama, MUSIC = SettingInfo.GenreType.Music, VARIETY = SettingInfo.GenreType.Variety, MOVIE = SettingInfo.GenreType.Movie,
            ANIMATION = SettingInfo.GenreType.Animation, CULTURE = SettingInfo.GenreType.Culture, HOBY = SettingInfo.GenreType.Hoby, OTHERS = SettingInfo.GenreType.Others;

        /// <summary>
        /// 1日の番組枠（放送日の0時からの分、長さ：分）。放送日は5時に始まり翌5時に終わる。
        /// </summary>
        private static readonly int[] SLOT_START = { 300, 540, 720, 1080, 1380 };
        private static readonly int[] SLOT_MINUTES = { 240, 180, 360, 300, 360 };

        /// <summary>
        /// チャンネル（ソース 13:地上デジタル 10:BS 11:CS1 12:CS2）と番組枠ごとの番組
        /// </summary>
        private static readonly ChannelEntry[] CHANNELS =
        {
            new ChannelEntry(13, 11, 1, 0x7FE0, 0x7FE0, 0x0400, "ひかりテレビ",
                NEWS, "朝のニュース", INFOMATION, "情報ワイド ひかり", VARIETY, "昼のバラエティ", DRAMA, "ドラマ「港の灯」", MOVIE, "深夜映画劇場"),
            new ChannelEntry(13, 41, 4, 0x7FE2, 0x7FE2, 0x0410, "みなとテレビ",
                NEWS, "おはよう みなと", HOBY, "きょうの料理教室", DRAMA, "午後のドラマ", SPORTS, "プロ野球中継", ANIMATION, "深夜アニメ劇場"),
            new ChannelEntry(10, 101, 1, 4, 0x4010, 101, "BSひかり",
                NEWS, "世界のニュース", CULTURE, "紀行 海辺の町", MOVIE, "名作映画", MUSIC, "音楽の夕べ", CULTURE, "深夜ドキュメント"),
            new ChannelEntry(10, 211, 11, 4, 0x4310, 211, "BSみなと",
                DRAMA, "朝の連続ドラマ", VARIETY, "旅の散歩道", DRAMA, "時代劇 再放送", SPORTS, "大相撲中継", OTHERS, "ショッピング"),
            new ChannelEntry(11, 55, 1, 6, 0x6020, 55, "CSシネマ",
                MOVIE, "朝の名画座", MOVIE, "アクション映画", MOVIE, "映画 三本立て", MOVIE, "今夜の映画", MOVIE, "深夜の名画座"),
            new ChannelEntry(12, 296, 2, 7, 0x7040, 296, "CSスポーツ",
                SPORTS, "サッカー ハイライト", SPORTS, "テニス中継", SPORTS, "ゴルフ中継", SPORTS, "サッカー中継", SPORTS, "スポーツニュース"),
        };

        /// <summary>
        /// チャンネル切替で使うチューナ側のソース番号 → ソースID
        /// </summary>
        private static readonly Dictionary<ushort, uint> TUNER_SOURCES = new Dictionary<ushort, uint> { { 6, 13 }, { 1, 10 }, { 2, 11 }, { 3, 12 } };

        private const int EPG_DAYS = 7;                     // 番組表の日数
        private const byte VIEW_TUNER_INDEX = 0;            // 視聴チューナ
        private const uint NON_ACTIVE_EFFECT = 0;           // 非アクティブ時の表示効果（初期値）
        private const int TIME_SHIFT_BUFFER_MINUTES = 180;  // タイムシフト用バッファの長さ
        private const string REC_FOLDER = @"C:\TVRec";      // 録画フォルダ
        private static readonly System.Windows.Point WINDOW_MIN = new System.Windows.Point(0, 0);
        private static readonly System.Windows.Point WINDOW_MAX = new System.Windows.Point(1280, 720);

        /// <summary>
        /// 録画番組（チャンネル、何日前の放送日か、番組枠、視聴済みか）
        /// </summary>
        private readonly List<VideoEntry> mVideos = new List<VideoEntry>
        {
            new VideoEntry(CHANNELS[0], 1, 3, false),
            new VideoEntry(CHANNELS[2], 3, 2, true),
            new VideoEntry(CHANNELS[4], 10, 3, false),
            new VideoEntry(CHANNELS[1], 20, 4, true),
        };
        #endregion

        #region データの型
        private class ChannelEntry
        {
            public uint sourceId;
            public ushort channelNo;
            public byte presetNo;
            public ushort networkId;
            public ushort transportStreamId;
            public ushort serviceId;
            public string name;
            public SettingInfo.GenreType[] genres;
            public string[] titles;

            /// <param name="programs">番組枠ごとのジャンルと番組名</param>
            public ChannelEntry(uint sourceId, ushort channelNo, byte presetNo, ushort networkId, ushort transportStreamId, ushort serviceId, string name, params object[] programs)
            {
                this.sourceId = sourceId;
                this.channelNo = channelNo;
                this.presetNo = presetNo;
                this.networkId = networkId;
                this.transportStreamId = transportStreamId;
                this.serviceId = serviceId;
                this.name = name;
                genres = programs.Where((item, i) => i % 2 == 0).Cast<SettingInfo.GenreType>().ToArray();
                titles = programs.Where((item, i) => i % 2 == 1).Cast<string>().ToArray();
            }
        }

        private class ProgramEntry
        {
            public ushort eventId;
            public DateTime start;
            public int minutes;
            public string title;
            public SettingInfo.GenreType genre;
        }

        private class VideoEntry
        {
            public ChannelEntry channel;
            public ProgramEntry program;
            public string svdPath;
            public bool looked;

            public VideoEntry(ChannelEntry channel, int daysBefore, int slot, bool looked)
            {
                this.channel = channel;
                program = ProgramOf(channel, BroadcastDay(DateTime.Now).AddDays(-daysBefore), slot);
                svdPath = REC_FOLDER + @"\" + channel.serviceId + "_" + program.start.ToString("yyyyMMddHHmm") + ".svd";
                this.looked = looked;
            }
        }
        #endregion

        #region データの参照
        /// <summary>
        /// 時刻の属する放送日（0時）
        /// </summary>
        private static DateTime BroadcastDay(DateTime time)
        {
            return time.AddMinutes(-SLOT_START[0]).Date;
        }

        private static ProgramEntry ProgramOf(ChannelEntry channel, DateTime broadcastDay, int slot)
        {
            ProgramEntry program = new ProgramEntry();
            program.start = broadcastDay.AddMinutes(SLOT_START[slot]);
            program.eventId = (ushort)((program.start.DayOfYear << 3) | slot);
            program.minutes = SLOT_MINUTES[slot];
            program.title = channel.titles[slot];
            program.genre = channel.genres[slot];
            return program;
        }

        private static DateTime EndOf(ProgramEntry program)
        {
            return program.start.AddMinutes(program.minutes);
        }

        /// <summary>
        /// from から to までの間に放送される番組（開始順）
        /// </summary>
        private static IEnumerable<ProgramEntry> Programs(ChannelEntry channel, DateTime from, DateTime to)
        {
            for (DateTime day = BroadcastDay(from); day < to; day = day.AddDays(1))
            {
                for (int slot = 0; slot < SLOT_START.Length; slot++)
                {
                    ProgramEntry program = ProgramOf(channel, day, slot);
                    if (EndOf(program) > from && program.start < to)
                    {
                        yield return program;
                    }
                }
            }
        }

        private static ChannelEntry FindChannel(uint sourceId, uint serviceId)
        {
            return CHANNELS.FirstOrDefault(ch => ch.sourceId == sourceId && ch.serviceId == serviceId);
        }

        private VideoEntry FindVideo(string svdPath)
        {
            return mVideos.FirstOrDefault(video => string.Equals(video.svdPath, svdPath, StringComparison.OrdinalIgnoreCase));
        }
        #endregion
    }
}
