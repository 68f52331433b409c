// Stand-in for the maker's libmpv library (not on NuGet): string, number and bool extensions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace libmpv.Extensions
{
    public static class StringExtensions
    {
        public const string Empty = "";

        private static readonly Random Rnd = new Random();

        public static bool IsEmpty(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool IsNotEmpty(this string value) => !value.IsEmpty();

        public static bool IsTrue(this bool value) => value;

        public static bool EqualsFast(this string value, string other) => string.Equals(value, other, StringComparison.Ordinal);

        public static bool StartsWithQuick(this string value, string prefix) => value != null && value.StartsWith(prefix, StringComparison.Ordinal);

        public static string FastReplace(this string value, string oldValue, string newValue) => value?.Replace(oldValue, newValue, StringComparison.Ordinal);

        public static string FastConcat(params string[] parts) => string.Concat(parts);

        public static char FirstOrDefault(this string value) => string.IsNullOrEmpty(value) ? '\0' : value[0];

        public static string TrimFast(this string value, params char[] chars) => chars.Length == 0 ? value?.Trim() : value?.Trim(chars);

        public static int FastIndexOfIgnoreCase(this string value, string part) => value == null || part == null ? -1 : value.IndexOf(part, StringComparison.OrdinalIgnoreCase);

        /// <summary>Index of the first of the parts found in the value, ignoring case, or -1.</summary>
        public static int IndexOfAnyArrayInsensitive(this string value, string[] parts)
        {
            if (value == null) return -1;
            foreach (var part in parts)
            {
                var index = value.IndexOf(part, StringComparison.OrdinalIgnoreCase);
                if (index != -1) return index;
            }
            return -1;
        }

        /// <summary>Index in parts of the first part found in the value, or -1.</summary>
        public static int IndexOfAnyArray(this string value, string[] parts) =>
            value == null ? -1 : Array.FindIndex(parts, part => value.Contains(part, StringComparison.Ordinal));

        public static bool FastEqualsIgnoreCase(this string value, string other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

        public static int FastIndexOfString(this string value, string part) => value == null || part == null ? -1 : value.IndexOf(part, StringComparison.Ordinal);

        public static int IndexOfQuick(this string value, char c) => value?.IndexOf(c) ?? -1;

        public static string UnsafeSubstring(this string value, int start, int length) => value.Substring(start, length);

        public static string FastToUpper(this string value) => value?.ToUpperInvariant();

        public static string TrimStartFast(this string value, char c) => value?.TrimStart(c);

        /// <summary>True for a text made of digits only.</summary>
        public static bool IsDigit(this string value) => !string.IsNullOrEmpty(value) && value.All(char.IsDigit);

        /// <summary>The extension of a path or link, with its dot and without the query.</summary>
        public static string SafeExtension(this string value) => value.IsEmpty() ? Empty : Path.GetExtension(value.SafeFileName());

        /// <summary>Reads base64 text as UTF-8; false when it isn't base64.</summary>
        public static bool TryGetFromBase64String(this string value, out string result)
        {
            result = null;
            if (value.IsEmpty()) return false;
            var buffer = new byte[value.Length];
            if (!Convert.TryFromBase64String(value.Trim(), buffer, out var count)) return false;
            result = System.Text.Encoding.UTF8.GetString(buffer, 0, count);
            return true;
        }

        /// <summary>A new file path in the folder, made of the prefix, the date and time and the extension; the folder is created.</summary>
        public static string GetCaptureFilePath(this string folder, string prefix, string extension)
        {
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, $"{prefix}-{DateTime.Now:yyyy-MM-dd_HH-mm-ss-fff}{extension}");
        }

        public static void FileDelete(this string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }

        public static double ReverseDouble(this double value) => -value;

        public static bool AnyEnumerable<T>(this IEnumerable<T> source, Func<T, bool> match) => source != null && source.Any(match);

        public static int ParseInt(this string value) => int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;

        public static long ParseLong(this string value) => long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;

        public static bool IsHttp(this string value) =>
            value != null && (value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || value.StartsWith("https://", StringComparison.OrdinalIgnoreCase));

        /// <summary>The last part of a path or link, without its query.</summary>
        public static string SafeFileName(this string value)
        {
            if (value.IsEmpty()) return Empty;
            var path = value.Split('?', '#')[0].TrimEnd('/', '\\');
            var index = path.LastIndexOfAny(new[] { '/', '\\' });
            return index >= 0 ? path.Substring(index + 1) : path;
        }

        /// <summary>The value with every character a file name can't hold replaced.</summary>
        public static string GetSafeFileName(this string value, char replacement = '_')
        {
            if (value == null) return Empty;
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(value.Select(c => invalid.Contains(c) ? replacement : c).ToArray());
        }

        /// <summary>True for a rooted path holding no invalid path characters.</summary>
        public static bool ValidatePath(this string value)
        {
            if (value.IsEmpty() || value.IndexOfAny(Path.GetInvalidPathChars()) != -1) return false;
            try { return Path.IsPathRooted(value) && Path.GetFullPath(value) != null; }
            catch { return false; }
        }

        public static bool IsValidPortal(this string value) =>
            Uri.TryCreate(value?.Trim(), UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

        public static bool IsValidMac(this string value) =>
            value != null && Regex.IsMatch(value.Trim(), "^([0-9A-Fa-f]{2}[:-]){5}[0-9A-Fa-f]{2}$");

        /// <summary>A random index below count, or 0 for an empty list.</summary>
        public static int GetRandomIndex(this int count)
        {
            lock (Rnd) return count > 0 ? Rnd.Next(count) : 0;
        }

        /// <summary>Unix seconds as a local date and time text.</summary>
        public static string ParseUnixTimestampToString(this long seconds) =>
            DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
    }

    public static class ObjectExtensions
    {
        /// <summary>The object as T, or null when it is not one.</summary>
        public static T As<T>(this object value) where T : class => value as T;

        /// <summary>True when the two values differ by less than a millionth.</summary>
        public static bool AboutEquals(this double value, double other) => Math.Abs(value - other) < 1e-6;
    }
}
