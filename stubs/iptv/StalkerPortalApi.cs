// Stand-in for the maker's iptv library (not on NuGet): a Stalker (MAG) portal client over HTTP and
// JSON (portal.php: handshake with the account's MAC, profile, genres, ordered lists, links, guide).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using iptv.Models;
using iptv.Xtream.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace iptv
{
    public class StalkerPortalApi
    {
        public static StalkerPortalApi Instance { get; private set; } = new StalkerPortalApi();

        private HttpClient _client;
        private string _portal, _mac, _token;

        /// <summary>Shakes hands with the portal, reads the profile and the genres, and makes this
        /// client the one the player uses. Throws ArgumentException for an empty or bad address and
        /// HttpRequestException when the portal can't be reached or gives no token.</summary>
        public static async Task<PlaylistData> LoginAsync(string address, string mac, string userAgent, string proxy,
            string headers, string cookie, CancellationToken token)
        {
            if (!Uri.TryCreate(address?.Trim(), UriKind.Absolute, out var uri) || !uri.Scheme.StartsWith("http"))
                throw new ArgumentException("Bad address: " + address);
            var path = uri.AbsolutePath.TrimEnd('/');
            if (path.EndsWith("/c")) path = path.Substring(0, path.Length - 2);
            var api = new StalkerPortalApi
            {
                _client = PortalHttp.Create(userAgent, proxy, headers, "mac=" + Uri.EscapeDataString(mac ?? "") + "; stb_lang=en; timezone=UTC" + (string.IsNullOrWhiteSpace(cookie) ? "" : "; " + cookie)),
                _portal = uri.GetLeftPart(UriPartial.Authority) + (path.EndsWith(".php") ? path : path + "/portal.php"),
                _mac = mac
            };
            await api.ReloadAccountAsync(token);
            if (api._token == null) throw new HttpRequestException("The portal gave no token.");
            var info = await api.GetUserInfoAsync(null, token);
            var genres = await api.ListAsync<StalkerGenre>("type=itv&action=get_genres", token);
            var vod = await api.ListAsync<StalkerCategory>("type=vod&action=get_categories", token);
            var series = await api.ListAsync<StalkerCategory>("type=series&action=get_categories", token);
            Instance = api;
            return new PlaylistData(info, genres, vod, series, null, PortalType.Stalker, null, null);
        }

        private async Task<JToken> CallAsync(string query, CancellationToken token)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, _portal + "?" + query + "&JsHttpRequest=1-xml");
            if (_token != null) request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + _token);
            using var response = await _client.SendAsync(request, token);
            response.EnsureSuccessStatusCode();
            return JToken.Parse(await response.Content.ReadAsStringAsync(token))["js"];
        }

        private async Task<List<T>> ListAsync<T>(string query, CancellationToken token) =>
            await CallAsync(query, token) is JArray array ? array.ToObject<List<T>>() : new List<T>();

        /// <summary>Asks the portal for a new token and sends the profile, as a box does after a restart.</summary>
        public async Task<bool> ReloadAccountAsync(CancellationToken token)
        {
            _token = null;
            _token = (string)(await CallAsync("type=stb&action=handshake&token=", token))?["token"];
            if (_token == null) return false;
            await CallAsync("type=stb&action=get_profile&hd=1&mac=" + Uri.EscapeDataString(_mac ?? ""), token);
            return true;
        }

        /// <summary>
        /// Without a link, the logged-in portal's account info. With one, the info of the account
        /// the link names (the user and password of an Xtream-style …/live/USER/PASS/… link, or
        /// of its query), asked of the link's server; null when the link names no account.
        /// </summary>
        public async Task<StalkerUserInfo> GetUserInfoAsync(string url, CancellationToken token)
        {
            try
            {
                if (url == null)
                {
                    var js = await CallAsync("type=account_info&action=get_main_info", token);
                    return new StalkerUserInfo { status = (string)js?["status"] ?? "1", exp_date = (string)js?["phone"] ?? (string)js?["end_date"] };
                }
                if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri) || !uri.Scheme.StartsWith("http")) return null;
                var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
                string user = query["username"], pass = query["password"];
                var parts = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
                var at = Array.FindIndex(parts, p => p is "live" or "movie" or "series" or "timeshift");
                if (string.IsNullOrEmpty(user) && at >= 0 && parts.Length > at + 3)
                {
                    user = Uri.UnescapeDataString(parts[at + 1]);
                    pass = Uri.UnescapeDataString(parts[at + 2]);
                }
                if (string.IsNullOrEmpty(user) || pass == null) return null;
                using var client = PortalHttp.Create(null, null, null, null);
                var login = JToken.Parse(await client.GetStringAsync(
                    $"{uri.GetLeftPart(UriPartial.Authority)}/player_api.php?username={Uri.EscapeDataString(user)}&password={Uri.EscapeDataString(pass)}", token));
                var info = login["user_info"];
                return info == null || (string)info["auth"] == "0" ? null : info.ToObject<StalkerUserInfo>();
            }
            catch (Exception e) when (e is HttpRequestException or JsonException or TaskCanceledException or InvalidCastException)
            {
                return null;
            }
        }

        private async Task<PlaylistData> OrderedAsync(string query, UrlTypeEnum type, CancellationToken token)
        {
            try
            {
                var list = new List<M3UEntry>();
                for (var page = 1; page < 100; page++)
                {
                    var js = await CallAsync(query + "&p=" + page, token);
                    var data = js?["data"] as JArray ?? (js as JArray);
                    if (data == null || data.Count == 0) break;
                    foreach (var x in data)
                        list.Add(new M3UEntry
                        {
                            Index = list.Count + 1,
                            Title = (string)x["name"],
                            Url = (string)x["cmd"],
                            LogoUrl = (string)x["logo"] ?? (string)x["screenshot_uri"],
                            Id = (string)x["id"],
                            GenreId = (string)x["tv_genre_id"] ?? (string)x["category_id"],
                            Description = (string)x["description"],
                            UseHttpTmpLink = (int?)x["use_http_tmp_link"] ?? 0,
                            IsSeries = (x["series"] as JArray)?.Count > 0,
                            // The page drills a series, its seasons and episodes by the category id it reads here.
                            StreamType = type == UrlTypeEnum.Live ? "live" : type == UrlTypeEnum.Series ? (string)x["category_id"] : "vod",
                            UrlType = type
                        });
                    var total = (int?)js["total_items"] ?? 0;
                    if (js is JArray || list.Count >= total) break;
                }
                return new PlaylistData(null, list, null, null, null, PortalType.Stalker, null, null);
            }
            catch (Exception e) when (e is HttpRequestException or JsonException or TaskCanceledException or InvalidCastException)
            {
                return null;
            }
        }

        public Task<PlaylistData> GetLiveOrderedAsync(string genreId, CancellationToken token) =>
            OrderedAsync("type=itv&action=get_ordered_list&genre=" + Uri.EscapeDataString(genreId ?? "*"), UrlTypeEnum.Live, token);

        public Task<PlaylistData> GetMagAllChannelsAsync(string genreId, CancellationToken token) =>
            OrderedAsync("type=itv&action=get_all_channels", UrlTypeEnum.Live, token);

        public Task<PlaylistData> GetVodOrderedAsync(string categoryId, int mode, CancellationToken token) =>
            OrderedAsync("type=vod&action=get_ordered_list&category=" + Uri.EscapeDataString(categoryId ?? "*"), UrlTypeEnum.Vod, token);

        /// <summary>
        /// At mode 1 (the page's first level) the series of a category; at mode 2 the seasons of
        /// the series whose id is given; from mode 3 the episodes of the season whose id
        /// ("SERIES:SEASON") is given.
        /// </summary>
        public Task<PlaylistData> GetSeriesOrderedAsync(string seriesName, string seriesId, string categoryId, int mode, CancellationToken token)
        {
            var ids = (seriesId ?? "").Split(':');
            var query = "type=series&action=get_ordered_list&category=" + Uri.EscapeDataString(categoryId ?? "*");
            if (mode >= 2)
                query += "&movie_id=" + Uri.EscapeDataString(ids[0]) + "&season_id=" + Uri.EscapeDataString(mode > 2 && ids.Length > 1 ? ids[1] : "0") + "&episode_id=0";
            return OrderedAsync(query, UrlTypeEnum.Series, token);
        }

        /// <summary>
        /// Asks the portal for a playable link; null when it gives none. A channel's link, live or
        /// archived, comes with the channel's (id's) short guide. A command may come escaped already.
        /// </summary>
        public async Task<PlayEntry> CreateLinkAsync(UrlTypeEnum type, string cmd, string series, string id, string protocol, CancellationToken token)
        {
            try
            {
                var kind = type == UrlTypeEnum.Live ? "itv" : type == UrlTypeEnum.TvArchive ? "tv_archive" : "vod";
                var js = await CallAsync($"type={kind}&action=create_link&cmd={Uri.EscapeDataString(Uri.UnescapeDataString(cmd ?? ""))}&series={Uri.EscapeDataString(series ?? "")}&forced_storage=0&disable_ad=0&download=0", token);
                var link = (string)js?["cmd"];
                if (string.IsNullOrWhiteSpace(link)) return null;
                return new PlayEntry(FixUrl(link), type is UrlTypeEnum.Live or UrlTypeEnum.TvArchive ? await GetShortEpgAsync(id, token) : null);
            }
            catch (Exception e) when (e is HttpRequestException or JsonException or TaskCanceledException or InvalidCastException)
            {
                return null;
            }
        }

        /// <summary>Drops the player prefix a portal puts before a link ("ffmpeg http://…" gives "http://…").</summary>
        public string FixUrl(string cmd)
        {
            if (string.IsNullOrWhiteSpace(cmd)) return cmd;
            var space = cmd.Trim().LastIndexOf(' ');
            return space >= 0 ? cmd.Trim().Substring(space + 1) : cmd.Trim();
        }

        public async Task<List<StalkerEpgItem>> GetShortEpgAsync(string channelId, CancellationToken token)
        {
            try
            {
                return await ListAsync<StalkerEpgItem>("type=itv&action=get_short_epg&size=10&ch_id=" + Uri.EscapeDataString(channelId ?? ""), token);
            }
            catch (Exception e) when (e is HttpRequestException or JsonException or TaskCanceledException)
            {
                return null;
            }
        }

        public async Task<List<StalkerEpgDataTableItem>> GetSimpleDataTableAsync(string channelId, string date, CancellationToken token)
        {
            try
            {
                var js = await CallAsync($"type=epg&action=get_simple_data_table&ch_id={Uri.EscapeDataString(channelId ?? "")}&date={date}&p=1", token);
                return (js?["data"] as JArray ?? js as JArray)?.ToObject<List<StalkerEpgDataTableItem>>() ?? new List<StalkerEpgDataTableItem>();
            }
            catch (Exception e) when (e is HttpRequestException or JsonException or TaskCanceledException)
            {
                return null;
            }
        }
    }
}
