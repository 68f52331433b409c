// Stand-in for the maker's iptv library (not on NuGet): the playlist and portal models.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using iptv.Xtream.Entities;
#if WINDOWS
using ImageSource = System.Windows.Media.ImageSource;
using Visibility = System.Windows.Visibility;
#else
using ImageSource = System.Object;
using Visibility = System.Int32;
#endif

namespace iptv.Models
{
    /// <summary>The kind of account a list came from; the names used for one kind share its value.</summary>
    public enum PortalType
    {
        Xtream,
        XtreamCodesApi = Xtream,
        XTREME_API = Xtream,
        Stalker,
        StalkerPortal = Stalker,
        Mac = Stalker,
        // The player page lists a Stalker portal's genres under this name, beside Xtream's.
        M3UFile = Stalker,
        // M3U playlists, from a file or a link.
        M3UUrl
    }

    /// <summary>The kind of link an entry holds; the names used for one kind share its value.</summary>
    public enum UrlTypeEnum
    {
        Live,
        Video = Live,
        Index = Live,
        Vod,
        VOD = Vod,
        Series,
        TvArchive,
        M3U,
        File,
        Url,
        Stalker,
        Radio,
        Other
    }

    /// <summary>One row of a list: a channel, film, episode or category. The logo, loaded after the row is shown, is announced.</summary>
    public class M3UEntry : INotifyPropertyChanged
    {
        private ImageSource _logo;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Index { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string LogoUrl { get; set; }
        public ImageSource Logo
        {
            get => _logo;
            set
            {
                _logo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Logo)));
            }
        }

        public double LogoSize { get; set; }
        public Visibility LogoVisible { get; set; }
        public Visibility FavoriteVisibility { get; set; }
        public bool IsFavorite { get; set; }
        public string Id { get; set; }
        public string GenreId { get; set; }
        public string Series { get; set; }
        public bool? IsSeries { get; set; }
        public string StreamType { get; set; }
        public string Description { get; set; }
        public string Protocol { get; set; }
        public int HasFiles { get; set; }
        public string SubtitlePath { get; set; }
        public string Referrer { get; set; }
        public string UserAgent { get; set; }
        public int UseHttpTmpLink { get; set; }
        public UrlTypeEnum UrlType { get; set; }

        /// <summary>A copy with no listeners of its own yet.</summary>
        public M3UEntry Clone()
        {
            var copy = (M3UEntry)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }
    }

    /// <summary>What an account load gives the player page.</summary>
    public class PlaylistData
    {
        public PlaylistData(StalkerUserInfo accountInfo, IList entry, IList vodCategories, IList seriesCategories,
            IList favoriteEntry, PortalType entryType, List<string> hideGroupList, string message)
        {
            AccountInfo = accountInfo;
            Entry = entry;
            VodCategories = vodCategories;
            SeriesCategories = seriesCategories;
            FavoriteEntry = favoriteEntry;
            EntryType = entryType;
            HideGroupList = hideGroupList;
            Message = message;
        }

        public StalkerUserInfo AccountInfo { get; }
        public IList Entry { get; }
        public IList VodCategories { get; }
        public IList SeriesCategories { get; }
        public IList FavoriteEntry { get; }
        public PortalType EntryType { get; }
        public List<string> HideGroupList { get; }
        public string Message { get; }
    }

    /// <summary>A playable link with the short guide that came with it.</summary>
    public class PlayEntry
    {
        public PlayEntry(string link, IList<StalkerEpgItem> epg)
        {
            Link = link;
            Epg = epg;
        }

        public string Link { get; }
        public IList<StalkerEpgItem> Epg { get; }

        public StalkerEpgItem EpgFirstOrDefault(Func<StalkerEpgItem, bool> match) => Epg?.FirstOrDefault(match);
    }
}

namespace iptv.Xtream.Entities
{
    public class XtreamCategory
    {
        public string category_id { get; set; }
        public string category_name { get; set; }
        public int parent_id { get; set; }
    }

    public class XtreamStream
    {
        public string num { get; set; }
        public string name { get; set; }
        public string stream_type { get; set; }
        public string stream_id { get; set; }
        public string series_id { get; set; }
        public string stream_icon { get; set; }
        public string cover { get; set; }
        public string category_id { get; set; }
        public string container_extension { get; set; }
        public string plot { get; set; }
        public int tv_archive { get; set; }
    }

    public class XtreamEpgListing
    {
        public string title { get; set; }
        public string description { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        public string stop { get; set; }
        public long start_timestamp { get; set; }
        public long stop_timestamp { get; set; }
    }

    public class XtreamShortEpg
    {
        public List<XtreamEpgListing> epg_listings { get; set; }
    }

    public class StalkerGenre
    {
        public string id { get; set; }
        public string title { get; set; }
    }

    public class StalkerCategory
    {
        public string id { get; set; }
        public string title { get; set; }
    }

    public class StalkerChannel
    {
        public string id { get; set; }
        public string name { get; set; }
        public string cmd { get; set; }
        public string logo { get; set; }
        public string tv_genre_id { get; set; }
        public int use_http_tmp_link { get; set; }
    }

    public class StalkerEpgItem
    {
        public string name { get; set; }
        public string descr { get; set; }
        public string time { get; set; }
        public string time_to { get; set; }
        public string t_time { get; set; }
        public string t_time_to { get; set; }
        public long start_timestamp { get; set; }
        public long stop_timestamp { get; set; }
    }

    public class StalkerEpgDataTableItem
    {
        public string id { get; set; }
        public string ch_id { get; set; }
        public string name { get; set; }
        public string category { get; set; }
        public string descr { get; set; }
        public string time { get; set; }
        public string t_time { get; set; }
        public string t_time_to { get; set; }
        public string time_to { get; set; }
        public long start_timestamp { get; set; }
        public long stop_timestamp { get; set; }
        public int mark_archive { get; set; }
    }

    public class StalkerUserInfo
    {
        public string status { get; set; }
        public string exp_date { get; set; }
        public string active_cons { get; set; }
        public string max_connections { get; set; }
    }
}
