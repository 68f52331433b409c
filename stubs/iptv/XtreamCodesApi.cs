// Stand-in for the maker's iptv library (not on NuGet): an Xtream Codes client over HTTP and JSON
// (player_api.php and the live/, movie/ and series/ stream links).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using iptv.Models;
using iptv.Xtream.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace iptv.Xtream
{
    public class XtreamCodesApi
    {
        public static XtreamCodesApi Instance { get; private set; } = new XtreamCodesApi();

        private HttpClient _client;
        private string _base, _user, _pass;

        /// <summary>Logs in to the server and makes this client the one the player uses. Throws
        /// ArgumentException for an empty or bad address and HttpRequestException when the server
        /// can't be reached or refuses the account.</summary>
        public static async Task<PlaylistData> LoginAsync(string address, string username, string password, string userAgent,
            string proxy, string headers, string cookie, CancellationToken token)
        {
            if (!Uri.TryCreate(address?.Trim(), UriKind.Absolute, out var uri) || !uri.Scheme.StartsWith("http"))
                throw new ArgumentException("Bad address: " + address);
            var api = new XtreamCodesApi
            {
                _client = PortalHttp.Create(userAgent, proxy, headers, cookie),
                _base = uri.GetLeftPart(UriPartial.Authority),
                _user = Uri.EscapeDataString(username ?? ""),
                _pass = Uri.EscapeDataString(password ?? "")
            };
            var login = await api.GetAsync(null, token) as JObject;
            var info = login?["user_info"]?.ToObject<StalkerUserInfo>();
            if (info == null || login["user_info"]?["auth"]?.ToString() == "0")
                throw new HttpRequestException("The server refused the account.");
            var live = await api.GetListAsync<XtreamCategory>("get_live_categories", token);
            var vod = await api.GetListAsync<XtreamCategory>("get_vod_categories", token);
            var series = await api.GetListAsync<XtreamCategory>("get_series_categories", token);
            Instance = api;
            return new PlaylistData(info, live, vod, series, null, PortalType.Xtream, null, null);
        }

        private async Task<JToken> GetAsync(string action, CancellationToken token)
        {
            var url = $"{_base}/player_api.php?username={_user}&password={_pass}" + (action == null ? "" : "&action=" + action);
            var text = await _client.GetStringAsync(url, token);
            return JToken.Parse(text);
        }

        private async Task<List<T>> GetListAsync<T>(string action, CancellationToken token) =>
            (await GetAsync(action, token)) is JArray array ? array.ToObject<List<T>>() : new List<T>();

        private async Task<PlaylistData> StreamsAsync(string action, string categoryId, UrlTypeEnum type, CancellationToken token)
        {
            try
            {
                var streams = await GetListAsync<XtreamStream>(action + (categoryId == null ? "" : "&category_id=" + Uri.EscapeDataString(categoryId)), token);
                var list = streams.Select((s, i) => new M3UEntry
                {
                    Index = i + 1,
                    Title = s.name,
                    Url = type == UrlTypeEnum.Series ? null : s.stream_id,
                    LogoUrl = s.stream_icon ?? s.cover,
                    Id = type == UrlTypeEnum.Live ? s.stream_id : type == UrlTypeEnum.Vod ? s.container_extension : s.series_id,
                    GenreId = s.category_id,
                    StreamType = s.stream_type ?? (type == UrlTypeEnum.Vod ? "movie" : type == UrlTypeEnum.Series ? "series" : "live"),
                    Description = s.plot,
                    IsSeries = type == UrlTypeEnum.Series,
                    UrlType = type
                }).ToList();
                return new PlaylistData(null, list, null, null, null, PortalType.Xtream, null, null);
            }
            catch (Exception e) when (e is HttpRequestException or JsonException or TaskCanceledException or NullReferenceException)
            {
                return null;
            }
        }

        public Task<PlaylistData> GetXtreamLiveAsync(string categoryId, CancellationToken token) =>
            StreamsAsync("get_live_streams", categoryId, UrlTypeEnum.Live, token);

        public Task<PlaylistData> GetXtreamVodAsync(string categoryId, CancellationToken token) =>
            StreamsAsync("get_vod_streams", categoryId, UrlTypeEnum.Vod, token);

        /// <summary>At mode 1 (the page's first level) the series of a category; from mode 2 the episodes of the series whose id is given.</summary>
        public async Task<PlaylistData> GetXtreamSeriesAsync(string categoryId, int mode, CancellationToken token)
        {
            if (mode < 2) return await StreamsAsync("get_series", categoryId, UrlTypeEnum.Series, token);
            try
            {
                var info = await GetAsync("get_series_info&series_id=" + Uri.EscapeDataString(categoryId), token);
                var list = new List<M3UEntry>();
                foreach (var season in (info["episodes"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                    foreach (var ep in season.Value)
                        list.Add(new M3UEntry
                        {
                            Index = list.Count + 1,
                            Title = (string)ep["title"],
                            Url = (string)ep["id"],
                            Id = (string)ep["container_extension"],
                            GenreId = categoryId,
                            StreamType = "series",
                            UrlType = UrlTypeEnum.Series
                        });
                return new PlaylistData(null, list, null, null, null, PortalType.Xtream, null, null);
            }
            catch (Exception e) when (e is HttpRequestException or JsonException or TaskCanceledException or NullReferenceException)
            {
                return null;
            }
        }

        /// <summary>The stream link: live/ with the extension given, movie/ and series/ with theirs,
        /// timeshift/ for an archive link whose start time follows the id after a '|'. A saved link
        /// of a live stream (a favourite, which keeps only the stream id) is the channel's live/ .ts link.</summary>
        public string GenerateUrlFrom(string id, UrlTypeEnum type, string streamType, string extension)
        {
            switch (type)
            {
                case UrlTypeEnum.Vod: return $"{_base}/movie/{_user}/{_pass}/{id}.{extension}";
                case UrlTypeEnum.Series: return $"{_base}/series/{_user}/{_pass}/{id}.{extension}";
                case UrlTypeEnum.TvArchive:
                    var parts = id.Split('|');
                    return $"{_base}/timeshift/{_user}/{_pass}/{(parts.Length > 2 ? parts[2] : "60")}/{(parts.Length > 1 ? parts[1] : "")}/{parts[0]}.ts";
                case UrlTypeEnum.Url when streamType == "live": return $"{_base}/live/{_user}/{_pass}/{id}.ts";
                default: return $"{_base}/live/{_user}/{_pass}/{id}.{extension}";
            }
        }

        public async Task<XtreamShortEpg> GetShortEpgAsync(string streamId)
        {
            try
            {
                return (await GetAsync("get_short_epg&stream_id=" + Uri.EscapeDataString(streamId ?? ""), CancellationToken.None)).ToObject<XtreamShortEpg>();
            }
            catch (Exception e) when (e is HttpRequestException or JsonException or TaskCanceledException or NullReferenceException)
            {
                return null;
            }
        }
    }
}
