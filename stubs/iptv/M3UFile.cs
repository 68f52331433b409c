// Stand-in for the maker's iptv library (not on NuGet): reads and writes M3U playlists for real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using iptv.Models;
using libmpv.Collections;

namespace iptv
{
    public class M3UFile
    {
        /// <summary>The key under which a playlist with groups keeps its list of groups.</summary>
        public const string GroupsName = "#GROUPS#";

        /// <summary>The group, and its id, of the entries that name none.</summary>
        private const string Ungrouped = "Other";

        private static readonly Regex Attribute = new Regex("([\\w-]+)=\"([^\"]*)\"", RegexOptions.Compiled);

        public static M3UFile Instance { get; } = new M3UFile();

        public bool IsLogo { get; set; } = true;
        public double LogoSize { get; set; } = 40;
        public int TotalChannels { get; set; }

        public async Task<ISafeDictionary<string, List<M3UEntry>>> LoadFromFileAsync(string path, CancellationToken token)
        {
            try
            {
                return Parse(await File.ReadAllTextAsync(path, token), token);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
            {
                return null;
            }
        }

        /// <summary>Downloads and parses a playlist; null when it can't be had.</summary>
        public async Task<ISafeDictionary<string, List<M3UEntry>>> LoadFromUrlAsync(string url, string userAgent, string proxy,
            string headers, string cookie, CancellationToken token)
        {
            try
            {
                using var client = PortalHttp.Create(userAgent, proxy, headers, cookie);
                return Parse(await client.GetStringAsync(url, token), token);
            }
            catch (Exception e) when (e is HttpRequestException or InvalidOperationException or UriFormatException or TaskCanceledException)
            {
                return null;
            }
        }

        /// <summary>Splits an M3U text into groups; null when it is not a playlist.</summary>
        public ISafeDictionary<string, List<M3UEntry>> Parse(string text, CancellationToken token = default)
        {
            if (text == null || !text.TrimStart('\uFEFF', ' ', '\r', '\n').StartsWith("#EXTM3U", StringComparison.OrdinalIgnoreCase))
                return null;

            var groups = new Dictionary<string, List<M3UEntry>>();
            var order = new List<string>();
            string info = null;
            foreach (var raw in text.Split('\n'))
            {
                token.ThrowIfCancellationRequested();
                var line = raw.Trim();
                if (line.StartsWith("#EXTINF", StringComparison.OrdinalIgnoreCase))
                    info = line;
                else if (line.Length > 0 && !line.StartsWith("#"))
                {
                    var attributes = Attribute.Matches(info ?? "").ToDictionary(m => m.Groups[1].Value.ToLowerInvariant(), m => m.Groups[2].Value);
                    var comma = info == null ? -1 : info.LastIndexOf(',');
                    var title = comma >= 0 ? info.Substring(comma + 1).Trim() : Path.GetFileName(line);
                    if (!attributes.TryGetValue("group-title", out var group) || group.Length == 0) group = Ungrouped;
                    if (!groups.TryGetValue(group, out var list))
                    {
                        groups[group] = list = new List<M3UEntry>();
                        order.Add(group);
                    }
                    list.Add(new M3UEntry
                    {
                        Index = list.Count + 1,
                        Title = title,
                        Url = line,
                        LogoUrl = attributes.TryGetValue("tvg-logo", out var logo) ? logo : null,
                        LogoSize = LogoSize,
                        Id = attributes.TryGetValue("tvg-id", out var id) ? id : null,
                        GenreId = group,
                        StreamType = "live",
                        UrlType = UrlTypeEnum.M3U
                    });
                    info = null;
                }
            }

            if (order.Count == 0) return null;
            TotalChannels = groups.Values.Sum(l => l.Count);
            var result = new SafeDictionary<string, List<M3UEntry>>();
            if (order.Count > 1 || order[0] != Ungrouped)
                result.Add(GroupsName, order.Select((g, i) => new M3UEntry
                {
                    Index = i + 1, Title = g, Id = g, LogoSize = LogoSize, UrlType = UrlTypeEnum.Index
                }).ToList());
            foreach (var group in order) result.Add(group, groups[group]);
            return result;
        }

        /// <summary>Writes every entry but the group list as an M3U file.</summary>
        public async Task WritePlaylistAsync(string path, ISafeDictionary<string, List<M3UEntry>> dict, CancellationToken token)
        {
            var sb = new StringBuilder("#EXTM3U\n");
            foreach (var pair in dict)
            {
                if (pair.Key == GroupsName || pair.Key == "*") continue;
                foreach (var e in pair.Value.Where(e => !string.IsNullOrEmpty(e.Url)))
                    sb.Append("#EXTINF:-1 tvg-id=\"").Append(e.Id).Append("\" tvg-logo=\"").Append(e.LogoUrl)
                      .Append("\" group-title=\"").Append(pair.Key).Append("\",").Append(e.Title).Append('\n').Append(e.Url).Append('\n');
            }
            await File.WriteAllTextAsync(path, sb.ToString(), token);
        }
    }

    /// <summary>Builds the HTTP client a portal or playlist request goes through.</summary>
    internal static class PortalHttp
    {
        public static HttpClient Create(string userAgent, string proxy, string headers, string cookie)
        {
            var handler = new HttpClientHandler { UseCookies = false };
            if (!string.IsNullOrWhiteSpace(proxy)) handler.Proxy = new WebProxy(proxy.Trim());
            var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(15) };
            if (!string.IsNullOrWhiteSpace(userAgent)) client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", userAgent);
            if (!string.IsNullOrWhiteSpace(cookie)) client.DefaultRequestHeaders.TryAddWithoutValidation("Cookie", cookie);
            foreach (var header in (headers ?? "").Split(new[] { '\n', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var colon = header.IndexOf(':');
                if (colon > 0) client.DefaultRequestHeaders.TryAddWithoutValidation(header.Substring(0, colon).Trim(), header.Substring(colon + 1).Trim());
            }
            return client;
        }
    }
}
