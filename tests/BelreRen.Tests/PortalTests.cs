/*
 * Drives the Xtream, Stalker and M3U clients over HTTP against a PortalServer that listens on a
 * free loopback port and serves the portal-data folder beside the test binaries. xUnit builds a
 * new class instance for each test, so each test gets its own server, and Dispose shuts it down.
 * The tests cover logins, category and channel lists, link building, short and full EPG, series
 * drilling, and the errors given for bad addresses, wrong passwords and unreachable hosts.
 */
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
        /// <summary>
        /// The port is picked when the field initialises, so each instance has its own port.
        /// </summary>
        private readonly PortalServer _server = new PortalServer(FreePort(), Path.Combine(AppContext.BaseDirectory, "portal-data"));

        private static int FreePort()
        {
            // Binding to port 0 makes the OS choose a free port, and the listener is stopped at
            // once so the port can be handed to someone else.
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
            // Groups come back in the order the served playlist lists them.
            Assert.Equal(new[] { "News", "Films" }, dict[M3UFile.GroupsName].Select(g => g.Title));
            Assert.Equal("Local Film", dict["Films"][0].Title);
        }

        [Fact]
        public async Task XtreamAccountLoadsListsLinksAndShortEpg()
        {
            // The username and password "demo" reappear as path segments in the live links
            // generated below.
            var data = await XtreamCodesApi.LoginAsync(_server.Prefix, "demo", "demo", null, null, null, null, CancellationToken.None);
            Assert.Equal(PortalType.Xtream, data.EntryType);
            Assert.Equal(new[] { "News", "Sport" }, data.Entry.Cast<XtreamCategory>().Select(c => c.category_name));
            Assert.Equal("Films", data.VodCategories.Cast<XtreamCategory>().Single().category_name);

            // Category "2" holds a single channel, Sport One.
            var live = await XtreamCodesApi.Instance.GetXtreamLiveAsync("2", CancellationToken.None);
            var entry = live.Entry.Cast<M3UEntry>().Single();
            Assert.Equal("Sport One", entry.Title);
            // A live link is built as the prefix, then "live", the username, the password, and the
            // stream id with the given extension.
            Assert.Equal(_server.Prefix + "live/demo/demo/201.ts", XtreamCodesApi.Instance.GenerateUrlFrom(entry.Id, UrlTypeEnum.Live, "live", "ts"));

            // The page asks for a category's series at its level 1 and a series' episodes at level 2.
            Assert.Equal("701", (await XtreamCodesApi.Instance.GetXtreamSeriesAsync("*", 1, CancellationToken.None)).Entry.Cast<M3UEntry>().Single().Id);
            var episodes = await XtreamCodesApi.Instance.GetXtreamSeriesAsync("701", 2, CancellationToken.None);
            // An episode's Url holds its episode id, not an address.
            Assert.Equal(new[] { "7011", "7012" }, episodes.Entry.Cast<M3UEntry>().Select(e => e.Url));

            // A favourite restored at the next start keeps the stream id and plays the channel's live link.
            var liveLink = XtreamCodesApi.Instance.GenerateUrlFrom("101", UrlTypeEnum.Url, "live", "101");
            Assert.Equal(_server.Prefix + "live/demo/demo/101.ts", liveLink);

            // Account info is asked of the server the playing link names; a link naming no account gives none.
            Assert.Equal("1", (await StalkerPortalApi.Instance.GetUserInfoAsync(liveLink, CancellationToken.None)).max_connections);
            Assert.Null(await StalkerPortalApi.Instance.GetUserInfoAsync(_server.Prefix + "ch/11", CancellationToken.None));

            var epg = await XtreamCodesApi.Instance.GetShortEpgAsync("101");
            // The listing's start_timestamp is compared as the raw number the portal serves.
            Assert.Equal(1798200000, epg.epg_listings.Single().start_timestamp);
        }

        [Fact]
        public async Task StalkerAccountLoadsListsLinksAndEpg()
        {
            // The Stalker login goes to the "c/" path and identifies itself with a MAC address
            // instead of a username and password.
            var data = await StalkerPortalApi.LoginAsync(_server.Prefix + "c/", "00:1A:79:00:00:01", null, null, null, null, CancellationToken.None);
            Assert.Equal("2027-12-31", data.AccountInfo.exp_date);
            Assert.Equal(new[] { "News", "Sport" }, data.Entry.Cast<StalkerGenre>().Select(g => g.title));

            var channels = await StalkerPortalApi.Instance.GetLiveOrderedAsync("1", CancellationToken.None);
            var channel = channels.Entry.Cast<M3UEntry>().Single();
            Assert.Equal("Portal News", channel.Title);

            // The channel's command and id produce a link on the fixed host localhost:8080, not on
            // _server.Prefix, with a play token appended.
            var link = await StalkerPortalApi.Instance.CreateLinkAsync(UrlTypeEnum.Live, channel.Url, null, channel.Id, null, CancellationToken.None);
            Assert.StartsWith("http://localhost:8080/ch/11?play_token=", link.Link);
            Assert.Equal("Morning News", link.Epg[0].name);

            Assert.Equal("Morning News", (await StalkerPortalApi.Instance.GetShortEpgAsync("11", CancellationToken.None))[0].name);
            // In the timetable for "11" on the given day, the first programme is marked as
            // archived (1) and the second is not (0).
            var table = await StalkerPortalApi.Instance.GetSimpleDataTableAsync("11", "2026-12-25", CancellationToken.None);
            Assert.Equal(new[] { 1, 0 }, table.Select(p => p.mark_archive));

            // A timetable programme plays from the archive, as the page escapes its command; one not archived gives no link.
            var archive = await StalkerPortalApi.Instance.CreateLinkAsync(UrlTypeEnum.TvArchive, "auto%20%2Fmedia%2F1.mpg", "", "11", null, CancellationToken.None);
            // The archive link names channel 11 and carries a play token like the live link.
            Assert.StartsWith(_server.Prefix + "archive/11/1798185600.mpg?play_token=", archive.Link);
            Assert.Equal("Morning News", archive.Epg[0].name);
            // The second programme, which is not archived, gives null rather than a link.
            Assert.Null(await StalkerPortalApi.Instance.CreateLinkAsync(UrlTypeEnum.TvArchive, "auto%20%2Fmedia%2F2.mpg", "", "11", null, CancellationToken.None));

            // Series, seasons and episodes, drilled as the page does: by Id, with the category read from StreamType.
            var series = (await StalkerPortalApi.Instance.GetSeriesOrderedAsync("Drama", null, "40", 1, CancellationToken.None)).Entry.Cast<M3UEntry>().Single();
            // The series' StreamType is passed as the category for the next level, and level 2
            // yields the seasons.
            var seasons = (await StalkerPortalApi.Instance.GetSeriesOrderedAsync(series.Title, series.Id, series.StreamType, 2, CancellationToken.None)).Entry.Cast<M3UEntry>().ToList();
            Assert.Equal(new[] { "Season 1", "Season 2" }, seasons.Select(s => s.Title));
            var episodes = (await StalkerPortalApi.Instance.GetSeriesOrderedAsync(seasons[0].Title, seasons[0].Id, seasons[0].StreamType, 3, CancellationToken.None)).Entry.Cast<M3UEntry>().ToList();
            Assert.Equal(new[] { "1", "2" }, episodes.Select(e => e.Id));
            // The episode id is passed twice, and the link carries it back as series=2.
            var episode = await StalkerPortalApi.Instance.CreateLinkAsync(UrlTypeEnum.Series, episodes[1].Url, episodes[1].Id, episodes[1].Id, null, CancellationToken.None);
            Assert.StartsWith("http://localhost:8080/series/41/s1.mkv?series=2&play_token=", episode.Link);
        }

        /// <summary>
        /// The cases are an empty string, text that is not an address, and a non-HTTP scheme.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("not an address")]
        [InlineData("ftp://localhost/")]
        public async Task BadAddressIsRefused(string address)
        {
            // Both login paths refuse each bad address with ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => XtreamCodesApi.LoginAsync(address, "demo", "demo", null, null, null, null, CancellationToken.None));
            await Assert.ThrowsAsync<ArgumentException>(() => StalkerPortalApi.LoginAsync(address, "00:1A:79:00:00:01", null, null, null, null, CancellationToken.None));
        }

        [Fact]
        public async Task WrongPasswordAndUnreachablePortalFail()
        {
            // A rejected password surfaces as HttpRequestException, not as null data.
            await Assert.ThrowsAsync<HttpRequestException>(() => XtreamCodesApi.LoginAsync(_server.Prefix, "demo", "wrong", null, null, null, null, CancellationToken.None));
            // A port that was just freed has no listener, so connecting to it fails.
            var nowhere = $"http://localhost:{FreePort()}/";
            await Assert.ThrowsAsync<HttpRequestException>(() => StalkerPortalApi.LoginAsync(nowhere, "00:1A:79:00:00:01", null, null, null, null, CancellationToken.None));
            // For the same unreachable host, the M3U client gives null instead of throwing.
            Assert.Null(await M3UFile.Instance.LoadFromUrlAsync(nowhere + "playlist.m3u", "test", null, null, null, CancellationToken.None));
        }
    }
}
