/*
 * Tests playlist parsing, per-account favourites and hidden groups on disk, settings persistence,
 * language switching and the recording scheduler through their static entry points. Every test
 * that touches disk first points AppSettings.ConfigMng.ConfigDir at a fresh temporary directory,
 * so files written by one test are never read by another. Because the scheduler and language state
 * are static, the scheduler test clears its schedules before use and the language test switches
 * back to English at its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BelreRen;
using BelreRen.Language;
using BelreRen.Scheduling;
using iptv;
using iptv.Xtream.Entities;
using Xunit;

namespace BelreRen.Tests
{
    public class PlaylistAndDataTests
    {
        [Fact]
        public async Task M3UFileLoadsGroupsAndEntries()
        {
            var path = Path.GetTempFileName();
            // The playlist holds three entries: two with a group-title and a third with none,
            // which exercises the fallback group.
            File.WriteAllText(path, "#EXTM3U\n#EXTINF:-1 tvg-id=\"a\" tvg-logo=\"http://l/a.png\" group-title=\"News\",One\nhttp://s/1.ts\n#EXTINF:-1 group-title=\"Sport\",Two\nhttp://s/2.ts\n#EXTINF:-1,Three\nhttp://s/3.ts\n");
            var dict = await M3UFile.Instance.LoadFromFileAsync(path, CancellationToken.None);
            Assert.True(dict.TryGetValue(M3UFile.GroupsName, out var groups));
            // Groups keep first-seen order, and the entry without a group lands in a group titled
            // "Other" after the named ones.
            Assert.Equal(new[] { "News", "Sport", "Other" }, groups.ConvertAll(g => g.Title));
            // An entry without a group is keyed by its group's non-empty id.
            Assert.Equal("http://s/3.ts", dict[groups[2].Id][0].Url);
            // Named groups are keyed by their title, so "News" reaches the first entry directly,
            // and its tvg-logo attribute is carried into LogoUrl.
            Assert.Equal("http://s/1.ts", dict["News"][0].Url);
            Assert.Equal("http://l/a.png", dict["News"][0].LogoUrl);
        }

        /// <summary>
        /// Text without the #EXTM3U header and empty text both give null rather than an empty
        /// dictionary.
        /// </summary>
        [Theory]
        [InlineData("not a playlist")]
        [InlineData("")]
        public void MalformedPlaylistGivesNull(string text) => Assert.Null(M3UFile.Instance.Parse(text));

        [Fact]
        public async Task FavouritesHiddenGroupsAndBackupRestore()
        {
            // ConfigDir is redirected before any write, so the backup and the per-account files
            // all land in the new directory.
            AppSettings.ConfigMng.ConfigDir = Directory.CreateTempSubdirectory().FullName;
            await Database.WriteFavoritesToFileAsync("acc", new List<StalkerChannel> { new StalkerChannel { name = "One", cmd = "http://s/1" } });
            await Database.WriteHideGroupToFileAsync("acc", new List<string> { "Adult" });
            var backup = Path.Combine(AppSettings.ConfigMng.ConfigDir, "backup.json");
            // The backup is taken after both writes, and the hidden-group file is then deleted so
            // that the restore has something to bring back.
            await Database.BackupDatabaseToFile(backup);
            Database.DeleteHideGroupFile("acc");
            // Once its file is gone, ReadHideGroups gives null, not an empty list.
            Assert.Null(Database.ReadHideGroups("acc"));
            await Database.RestoreDatabaseFromFile(backup);
            Assert.Equal("One", Database.ReadFavorites("acc")[0].name);
            Assert.Equal(new[] { "Adult" }, Database.ReadHideGroups("acc"));
        }

        [Fact]
        public async Task LastFavouriteRemovedStaysRemoved()
        {
            AppSettings.ConfigMng.ConfigDir = Directory.CreateTempSubdirectory().FullName;
            await Database.WriteFavoritesToFileAsync("acc", new List<StalkerChannel> { new StalkerChannel { name = "One" } });
            await Database.DeleteFavoritesAsync("acc");
            // After DeleteFavoritesAsync, ReadFavorites gives null, so the removed list does not
            // come back on a later read.
            Assert.Null(Database.ReadFavorites("acc"));
        }

        /// <summary>
        /// Neither valid JSON that is not a backup nor text that is not JSON may throw or overwrite
        /// the favourites and hidden groups already on disk.
        /// </summary>
        [Theory]
        [InlineData("{\"Volume\": 50, \"Accounts\": []}")]
        [InlineData("not json at all")]
        public async Task RestoreFromANonBackupFileChangesNothing(string text)
        {
            AppSettings.ConfigMng.ConfigDir = Directory.CreateTempSubdirectory().FullName;
            await Database.WriteFavoritesToFileAsync("acc", new List<StalkerChannel> { new StalkerChannel { name = "One" } });
            await Database.WriteHideGroupToFileAsync("acc", new List<string> { "Adult" });
            var path = Path.Combine(AppSettings.ConfigMng.ConfigDir, "other.json");
            File.WriteAllText(path, text);
            await Database.RestoreDatabaseFromFile(path);
            Assert.Equal("One", Database.ReadFavorites("acc")[0].name);
            Assert.Equal(new[] { "Adult" }, Database.ReadHideGroups("acc"));
        }

        [Fact]
        public void SettingsAndPinSurviveARestart()
        {
            AppSettings.ConfigMng.ConfigDir = Directory.CreateTempSubdirectory().FullName;
            // The first LoadConfig starts from an empty directory, and the second rereads from
            // disk, so the asserts check that the volume and PIN set in between were persisted.
            AppSettings.ConfigMng.LoadConfig();
            AppSettings.ConfigMng.Instance.Volume = 77;
            AppSettings.ConfigMng.ParentalControlPin = "1234";
            AppSettings.ConfigMng.LoadConfig();
            Assert.Equal(77, AppSettings.ConfigMng.Instance.Volume);
            Assert.Equal("1234", AppSettings.ConfigMng.ParentalControlPin);
        }

        [Fact]
        public void LanguageLookupAndSwitch()
        {
            // The first argument is the language being left, null on the first set, and the second
            // is the one taken up.
            LanguageManager.SetAppLanguage(null, "English");
            Assert.Equal("Settings", LanguageManager.GetLanguageValue("SettingsString"));
            LanguageManager.SetAppLanguage("English", "Deutsch");
            Assert.Equal("Einstellungen", LanguageManager.GetLanguageValue("SettingsString"));
            Assert.Contains("English", LanguageManager.Languages);
            // English is restored so that other tests in the same run see English strings.
            LanguageManager.SetAppLanguage("Deutsch", "English");
        }

        [Fact]
        public void RecordingScheduleStartsThenStops()
        {
            SchedulerService.ClearSchedules();
            // The start time is one second in the past, so it is already due at the first check,
            // while the stop time is an hour ahead.
            SchedulerService.ScheduleRecording(DateTime.Now.AddSeconds(-1), DateTime.Now.AddHours(1));
            Assert.Equal(ScheduledAction.StartRecording, SchedulerService.CheckSchedules());
            // The first check returned and consumed the start, so a second check finds nothing due
            // and only the stop remains pending.
            Assert.Equal(ScheduledAction.None, SchedulerService.CheckSchedules());
            Assert.Equal(ScheduledAction.StopRecording, SchedulerService.GetNextEntry().Action);
            SchedulerService.RemoveAction(ScheduledAction.StopRecording);
            // With the pending stop removed, no scheduled tasks are left.
            Assert.False(SchedulerService.HasScheduledTasks());
        }
    }
}
