using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using iptv;
using iptv.Models;
using iptv.Xtream;
using iptv.Xtream.Entities;
using Portal;
using Xunit;

namespace BelreRen.Tests
{
    /// <summary>Accounts loaded through the iptv clients from the local portal stand-in.</summary>
    public class PortalTests : IDisposable
    {
        private readonly PortalServer _server = new PortalServer(FreePort(), Path.Combine(AppContext.BaseDirectory, "portal-data"));

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() => _server.Dispose();

        [Fact]
        public async Task M3UUrlLoadsGroups()
        {
            var dict = await M3UFile.Instance.LoadFromUrlAsync(_server.Prefix + "playlist.m3u", "test", null, null, null, CancellationToken.None);
            Assert.Equal(new[] { "News", "Films" }, dict[M3UFile.GroupsName].Select(g => g.Title));
            Assert.Equal("Local Film", dict["Films"][0].Title);
        }

        [Fact]
        public async Task XtreamAccountLoadsListsLinksAndShortEpg()
        {
            var data = await XtreamCodesApi.LoginAsync(_server.Prefix, "demo", "demo", null, null, null, null, CancellationToken.None);
            Assert.Equal(PortalType.Xtream, data.EntryType);
            Assert.Equal(new[] { "News", "Sport" }, data.Entry.Cast<XtreamCategory>().Select(c => c.category_name));
            Assert.Equal("Films", data.VodCategories.Cast<XtreamCategory>().Single().category_name);

            var live = await XtreamCodesApi.Instance.GetXtreamLiveAsync("2", CancellationToken.None);
            var entry = live.Entry.Cast<M3UEntry>().Single();
            Assert.Equal("Sport One", entry.Title);
            Assert.Equal(_server.Prefix + "live/demo/demo/201.ts", XtreamCodesApi.Instance.GenerateUrlFrom(entry.Id, UrlTypeEnum.Live, "live", "ts"));

            var episodes = await XtreamCodesApi.Instance.GetXtreamSeriesAsync("701", 3, CancellationToken.None);
            Assert.Equal(2, episodes.Entry.Count);

            var epg = await XtreamCodesApi.Instance.GetShortEpgAsync("101");
            Assert.Equal(1798200000, epg.epg_listings.Single().start_timestamp);
        }

        [Fact]
        public async Task StalkerAccountLoadsListsLinksAndEpg()
        {
            var data = await StalkerPortalApi.LoginAsync(_server.Prefix + "c/", "00:1A:79:00:00:01", null, null, null, null, CancellationToken.None);
            Assert.Equal("2027-12-31", data.AccountInfo.exp_date);
            Assert.Equal(new[] { "News", "Sport" }, data.Entry.Cast<StalkerGenre>().Select(g => g.title));

            var channels = await StalkerPortalApi.Instance.GetLiveOrderedAsync("1", CancellationToken.None);
            var channel = channels.Entry.Cast<M3UEntry>().Single();
            Assert.Equal("Portal News", channel.Title);

            var link = await StalkerPortalApi.Instance.CreateLinkAsync(UrlTypeEnum.Live, channel.Url, null, channel.Id, null, CancellationToken.None);
            Assert.StartsWith("http://localhost:8080/ch/11?play_token=", link.Link);

            Assert.Equal("Morning News", (await StalkerPortalApi.Instance.GetShortEpgAsync("11", CancellationToken.None)).Single().name);
            Assert.Equal(1, (await StalkerPortalApi.Instance.GetSimpleDataTableAsync("11", "2026-12-25", CancellationToken.None)).Single().mark_archive);
        }

        [Theory]
        [InlineData("")]
        [InlineData("not an address")]
        [InlineData("ftp://localhost/")]
        public async Task BadAddressIsRefused(string address)
        {
            await Assert.ThrowsAsync<ArgumentException>(() => XtreamCodesApi.LoginAsync(address, "demo", "demo", null, null, null, null, CancellationToken.None));
            await Assert.ThrowsAsync<ArgumentException>(() => StalkerPortalApi.LoginAsync(address, "00:1A:79:00:00:01", null, null, null, null, CancellationToken.None));
        }

        [Fact]
        public async Task WrongPasswordAndUnreachablePortalFail()
        {
            await Assert.ThrowsAsync<HttpRequestException>(() => XtreamCodesApi.LoginAsync(_server.Prefix, "demo", "wrong", null, null, null, null, CancellationToken.None));
            var nowhere = $"http://localhost:{FreePort()}/";
            await Assert.ThrowsAsync<HttpRequestException>(() => StalkerPortalApi.LoginAsync(nowhere, "00:1A:79:00:00:01", null, null, null, null, CancellationToken.None));
            Assert.Null(await M3UFile.Instance.LoadFromUrlAsync(nowhere + "playlist.m3u", "test", null, null, null, CancellationToken.None));
        }
    }
}
