// Stand-in for the maker's libmpv.Network.Http and libmpv.FastJson: a small HTTP GET client and
// a JSON reader, handed on to System.Net.Http and Newtonsoft.Json.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace libmpv.Network.Http
{
    public class HttpSetting
    {
        /// <summary>Timeout in milliseconds.</summary>
        public int Timeout { get; set; } = 100000;
        public IWebProxy Proxy { get; set; }
    }

    public class HttpClient
    {
        private readonly HttpSetting _settings;

        public HttpClient(HttpSetting settings) => _settings = settings ?? new HttpSetting();

        /// <summary>Prepares a GET of url with the given user agent (null for none) and referer.</summary>
        public HttpRequestContext GetString(string url, string userAgent, string referer)
        {
            var handler = new HttpClientHandler { Proxy = _settings.Proxy, UseProxy = _settings.Proxy != null };
            var client = new System.Net.Http.HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(_settings.Timeout) };
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (!string.IsNullOrEmpty(userAgent)) request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
            if (!string.IsNullOrEmpty(referer)) request.Headers.Referrer = new Uri(referer);
            return new HttpRequestContext(client, request);
        }
    }

    public sealed class HttpRequestContext : IDisposable
    {
        private readonly System.Net.Http.HttpClient _client;
        private readonly HttpRequestMessage _request;

        internal HttpRequestContext(System.Net.Http.HttpClient client, HttpRequestMessage request)
        {
            _client = client;
            _request = request;
        }

        /// <summary>Sends the request; the body as text, or an exception for a failed status.</summary>
        public async Task<string> SendAsync()
        {
            using var response = await _client.SendAsync(_request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        public void Dispose()
        {
            _request.Dispose();
            _client.Dispose();
        }
    }
}

namespace libmpv.FastJson
{
    public static class JsonConvert
    {
        public static T Deserialize<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
    }
}
