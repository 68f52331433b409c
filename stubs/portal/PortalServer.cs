// Stand-in for an Xtream server and a Stalker (MAC) portal, so accounts can be tried on this machine.
// It answers player_api.php and portal.php from the JSON files of a data folder and serves the
// folder's other files (an M3U playlist, for one) as they are.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Portal
{
    public sealed class PortalServer : IDisposable
    {
        private const int PageSize = 14;
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _data;
        private readonly string _token = Guid.NewGuid().ToString("N");

        /// <summary>Listens on http://localhost:port/ and answers from the data folder.</summary>
        public PortalServer(int port, string dataFolder)
        {
            _data = dataFolder;
            Prefix = $"http://localhost:{port}/";
            _listener.Prefixes.Add(Prefix);
            _listener.Start();
            _ = Task.Run(LoopAsync);
        }

        public string Prefix { get; }

        private async Task LoopAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception e) when (e is HttpListenerException or ObjectDisposedException) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url!.AbsolutePath.TrimStart('/');
                var query = context.Request.QueryString;
                string body;
                if (path.EndsWith("player_api.php")) body = Xtream(query)?.ToString();
                else if (path.EndsWith("portal.php") || path.EndsWith("load.php")) body = Stalker(query, context.Request.Headers["Authorization"]);
                else body = File.Exists(DataFile(path)) ? File.ReadAllText(DataFile(path)) : null;
                if (body == null) response.StatusCode = 404;
                var bytes = Encoding.UTF8.GetBytes(body ?? "");
                response.ContentType = path.EndsWith(".m3u") || path.EndsWith(".m3u8") ? "audio/x-mpegurl" : "application/json";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e) when (e is IOException or HttpListenerException or Newtonsoft.Json.JsonException)
            {
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private string DataFile(string name) => Path.Combine(_data, name.Replace('/', Path.DirectorySeparatorChar));

        private JToken Read(string name) => File.Exists(DataFile(name)) ? JToken.Parse(File.ReadAllText(DataFile(name))) : new JArray();

        private static JArray Where(JToken list, string field, string value) =>
            new JArray(list.Where(x => string.IsNullOrEmpty(value) || value == "*" || (string)x[field] == value));

        /// <summary>Logs in with the user of xtream/login.json; each action reads xtream/ACTION.json.</summary>
        private JToken Xtream(System.Collections.Specialized.NameValueCollection query)
        {
            var login = (JObject)Read("xtream/login.json");
            var user = login["user_info"]!;
            if ((string)user["username"] != query["username"] || (string)user["password"] != query["password"])
                return new JObject { ["user_info"] = new JObject { ["auth"] = 0 } };
            var action = query["action"];
            switch (action)
            {
                case null: return login;
                case "get_live_streams":
                case "get_vod_streams":
                case "get_series":
                    return Where(Read($"xtream/{action}.json"), "category_id", query["category_id"]);
                case "get_series_info":
                    return Read("xtream/get_series_info.json")[query["series_id"] ?? ""] ?? new JObject();
                case "get_short_epg":
                    return new JObject { ["epg_listings"] = Read("xtream/get_short_epg.json")[query["stream_id"] ?? ""] ?? new JArray() };
                default:
                    return Read($"xtream/{Path.GetFileName(action)}.json");
            }
        }

        /// <summary>Hands out a token on handshake and wants it on every other call; lists come from stalker/*.json in pages.</summary>
        private string Stalker(System.Collections.Specialized.NameValueCollection query, string authorization)
        {
            var type = query["type"];
            var action = query["action"];
            JToken js;
            if (type == "stb" && action == "handshake") js = new JObject { ["token"] = _token };
            else if (authorization != "Bearer " + _token) return "Authorization failed.";
            else if (type == "stb" && action == "get_profile") js = new JObject { ["id"] = 1, ["status"] = 0 };
            else if (type == "account_info") js = Read("stalker/main_info.json");
            else if (action == "get_genres" || action == "get_categories") js = Read($"stalker/{type}_{action}.json");
            else if (action == "get_all_channels") js = new JObject { ["data"] = Read("stalker/itv.json") };
            else if (action == "get_ordered_list")
            {
                var list = type == "itv" ? Where(Read("stalker/itv.json"), "tv_genre_id", query["genre"])
                    : type == "series" && query["movie_id"] != null ? SeriesPart(query["movie_id"], query["season_id"])
                    : Where(Read($"stalker/{type}.json"), "category_id", query["category"]);
                var page = int.TryParse(query["p"], out var p) && p > 0 ? p : 1;
                js = new JObject { ["total_items"] = list.Count, ["max_page_items"] = PageSize, ["data"] = new JArray(list.Skip((page - 1) * PageSize).Take(PageSize)) };
            }
            else if (action == "create_link") js = new JObject { ["cmd"] = CreateLink(type, query["cmd"], query["series"]) };
            else if (action == "get_short_epg") js = Read("stalker/epg.json")[query["ch_id"] ?? ""] ?? new JArray();
            else if (action == "get_simple_data_table") js = new JObject { ["data"] = Read("stalker/epg.json")[query["ch_id"] ?? ""] ?? new JArray() };
            else js = null;
            return new JObject { ["js"] = js }.ToString();
        }

        /// <summary>A series' seasons (season 0 asked) or one season's episodes, each with the series' category.</summary>
        private JArray SeriesPart(string movieId, string seasonId)
        {
            var series = Read("stalker/series.json").FirstOrDefault(s => (string)s["id"] == movieId);
            var seasons = series?["seasons"] ?? new JArray();
            if (string.IsNullOrEmpty(seasonId) || seasonId == "0")
                return new JArray(seasons.Select(s => new JObject { ["id"] = s["id"], ["name"] = s["name"], ["cmd"] = s["cmd"], ["series"] = s["series"], ["category_id"] = series!["category_id"] }));
            var season = seasons.FirstOrDefault(s => (string)s["id"] == movieId + ":" + seasonId);
            return new JArray((season?["series"] ?? new JArray()).Select(n => new JObject
                { ["id"] = (string)n, ["name"] = "Episode " + n, ["cmd"] = season!["cmd"], ["category_id"] = series!["category_id"] }));
        }

        /// <summary>
        /// The link for a command, with the play token: an archived programme ("auto /media/ID.mpg"
        /// whose guide entry is marked for the archive) gets the archive's link, a season's command
        /// the episode asked for (series=N) if the season has it, anything else the command itself.
        /// Null when there is nothing to play.
        /// </summary>
        private string? CreateLink(string? type, string? cmd, string? episode)
        {
            if (string.IsNullOrEmpty(cmd)) return null;
            if (type == "tv_archive")
            {
                var id = Path.GetFileNameWithoutExtension(cmd.Split(' ').Last());
                var programme = Read("stalker/epg.json").Children<JProperty>().SelectMany(c => c.Value)
                    .FirstOrDefault(x => (string)x["id"] == id && (int?)x["mark_archive"] == 1);
                if (programme == null) return null;
                cmd = $"ffmpeg {Prefix}archive/{programme["ch_id"]}/{programme["start_timestamp"]}.mpg";
            }
            var season = Read("stalker/series.json").SelectMany(s => s["seasons"] ?? new JArray()).FirstOrDefault(s => (string)s["cmd"] == cmd);
            if (season != null)
            {
                if (!season["series"]!.Any(n => (string)n == episode)) return null;
                cmd += "?series=" + episode;
            }
            return cmd + (cmd.Contains('?') ? "&" : "?") + "play_token=" + _token;
        }

        public void Dispose() => _listener.Close();
    }
}
