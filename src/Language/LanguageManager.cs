/*
 * Looks up the program's texts in the language files shipped beside it (Languages\NAME.json), in
 * the language chosen in the settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace BelreRen.Language
{
    public static class LanguageManager
    {
        public static string Folder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");

        private static Dictionary<string, string> _values;

        /// <summary>The names of the shipped languages.</summary>
        public static IEnumerable<string> Languages =>
            Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n) : Enumerable.Empty<string>();

        /// <summary>Switches from the old language to the new one; an unknown name keeps the old one.</summary>
        public static void SetAppLanguage(string oldLanguage, string newLanguage)
        {
            var path = Path.Combine(Folder, newLanguage + ".json");
            if (File.Exists(path))
                _values = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
            else if (_values == null && oldLanguage != null && oldLanguage != newLanguage)
                SetAppLanguage(null, oldLanguage);
        }

        /// <summary>The text for the key in the current language, else the key itself.</summary>
        public static string GetLanguageValue(string key)
        {
            if (_values == null) SetAppLanguage(null, "English");
            return _values != null && _values.TryGetValue(key, out var value) ? value : key;
        }
    }
}
