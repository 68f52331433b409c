/*
 * The user's own data, kept in one JSON file (Constants.DataBaseName) in the settings folder: each
 * account's favourites and its hidden groups, keyed by the account's safe file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BelreRen.Classes;
using iptv.Xtream.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelreRen
{
    public static class Database
    {
        private static readonly SemaphoreSlim Lock = new SemaphoreSlim(1, 1);

        private class Data
        {
            public Dictionary<string, List<StalkerChannel>> Favorites { get; set; } = new();
            public Dictionary<string, List<string>> HideGroups { get; set; } = new();
        }

        private static string FilePath => Path.Combine(AppSettings.ConfigMng.ConfigDir, Constants.DataBaseName);

        private static Data Read()
        {
            try
            {
                return File.Exists(FilePath) ? JsonConvert.DeserializeObject<Data>(File.ReadAllText(FilePath)) ?? new Data() : new Data();
            }
            catch (JsonException)
            {
                return new Data();
            }
        }

        /// <summary>Reads, changes and writes the file; it never comes back to the caller's thread, so a caller may wait on it.</summary>
        private static async Task ChangeAsync(Action<Data> change)
        {
            await Lock.WaitAsync().ConfigureAwait(false);
            try
            {
                var data = Read();
                change(data);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                await File.WriteAllTextAsync(FilePath, JsonConvert.SerializeObject(data, Formatting.Indented)).ConfigureAwait(false);
            }
            finally
            {
                Lock.Release();
            }
        }

        public static Task WriteFavoritesToFileAsync(string name, List<StalkerChannel> favorites) => ChangeAsync(d => d.Favorites[name] = favorites);

        public static Task DeleteFavoritesAsync(string name) => ChangeAsync(d => d.Favorites.Remove(name));

        public static List<StalkerChannel> ReadFavorites(string name) => Read().Favorites.TryGetValue(name, out var list) ? list : null;

        public static Task WriteHideGroupToFileAsync(string name, List<string> groups) => ChangeAsync(d => d.HideGroups[name] = new List<string>(groups));

        public static List<string> ReadHideGroups(string name) => Read().HideGroups.TryGetValue(name, out var list) ? list : null;

        public static void DeleteHideGroupFile(string name) => ChangeAsync(d => d.HideGroups.Remove(name)).Wait();

        public static async Task BackupDatabaseToFile(string path)
        {
            await Lock.WaitAsync();
            try { File.Copy(FilePath, path, true); }
            catch (FileNotFoundException) { await File.WriteAllTextAsync(path, JsonConvert.SerializeObject(new Data())); }
            finally { Lock.Release(); }
        }

        /// <summary>
        /// Takes a backup's data in place of the current; a file that is not a backup (not JSON,
        /// or an object with neither list) changes nothing.
        /// </summary>
        public static async Task RestoreDatabaseFromFile(string path)
        {
            Data data;
            try
            {
                var json = JObject.Parse(await File.ReadAllTextAsync(path));
                if (json[nameof(Data.Favorites)] == null && json[nameof(Data.HideGroups)] == null) return;
                data = json.ToObject<Data>();
            }
            catch (JsonException)
            {
                return;
            }
            await ChangeAsync(d => { d.Favorites = data.Favorites ?? new(); d.HideGroups = data.HideGroups ?? new(); });
        }
    }
}
