// Stand-in for the maker's libmpv.OSDB subtitle client: searches a subtitles REST service by
// text and language and downloads the chosen file. BaseAddress is a setting, so a local server
// can stand in for the service.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using libmpv.OSDB.Models;
using Newtonsoft.Json;

namespace libmpv.OSDB
{
    public sealed class OsdbClient : IDisposable
    {
        public static string BaseAddress { get; set; } = "https://rest.opensubtitles.org/";
        public static string UserAgent { get; set; } = "TemporaryUserAgent";

        private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public OsdbClient()
        {
            _http.DefaultRequestHeaders.TryAddWithoutValidation("X-User-Agent", UserAgent);
        }

        /// <summary>Subtitles matching query; an empty lang searches every language.</summary>
        public async Task<IList<Subtitle>> SearchSubtitlesFromQueryAsync(string lang, string query)
        {
            var url = BaseAddress.TrimEnd('/') + "/search/query-" + Uri.EscapeDataString(query.ToLowerInvariant());
            if (!string.IsNullOrEmpty(lang)) url += "/sublanguageid-" + lang;
            var json = await _http.GetStringAsync(url);
            return JsonConvert.DeserializeObject<List<Subtitle>>(json) ?? new List<Subtitle>();
        }

        public void Dispose() => _http.Dispose();
    }
}

namespace libmpv.OSDB.Models
{
    public class Subtitle
    {
        public string SubFileName { get; set; }
        public string LanguageName { get; set; }
        public string SubRating { get; set; }
        public string MovieReleaseName { get; set; }
        public string SubDownloadLink { get; set; }

        /// <summary>Downloads the subtitle into folder (gzip or plain); its path, or null on failure.</summary>
        public async Task<string> DownloadAsync(string folder)
        {
            try
            {
                using var http = new HttpClient();
                var data = await http.GetByteArrayAsync(SubDownloadLink);
                if (data.Length > 1 && data[0] == 0x1F && data[1] == 0x8B)
                {
                    using var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);
                    using var plain = new MemoryStream();
                    await gz.CopyToAsync(plain);
                    data = plain.ToArray();
                }

                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, Path.GetFileName(SubFileName));
                await File.WriteAllBytesAsync(path, data);
                return path;
            }
            catch
            {
                return null;
            }
        }
    }

    public class SubtitleLanguage
    {
        public SubtitleLanguage(string code, string name)
        {
            Code = code;
            Name = name;
        }

        public string Code { get; }
        public string Name { get; }
        public override string ToString() => Name;
    }
}

namespace libmpv.OSDB.Helpers
{
    public static class Languages
    {
        public static IReadOnlyList<SubtitleLanguage> AllLanguages { get; } = new[]
        {
            new SubtitleLanguage("all", "All"), new SubtitleLanguage("ara", "Arabic"), new SubtitleLanguage("chi", "Chinese"),
            new SubtitleLanguage("cze", "Czech"), new SubtitleLanguage("dut", "Dutch"), new SubtitleLanguage("eng", "English"),
            new SubtitleLanguage("fre", "French"), new SubtitleLanguage("ger", "German"), new SubtitleLanguage("gre", "Greek"),
            new SubtitleLanguage("hun", "Hungarian"), new SubtitleLanguage("ita", "Italian"), new SubtitleLanguage("jpn", "Japanese"),
            new SubtitleLanguage("pol", "Polish"), new SubtitleLanguage("por", "Portuguese"), new SubtitleLanguage("rum", "Romanian"),
            new SubtitleLanguage("rus", "Russian"), new SubtitleLanguage("spa", "Spanish"), new SubtitleLanguage("swe", "Swedish"),
            new SubtitleLanguage("tur", "Turkish")
        };
    }
}
