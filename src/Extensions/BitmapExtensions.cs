/*
 * Loads logos and posters as frozen bitmaps from a local file or a remote URL. Both return null
 * when the image can't be read, so callers fall back to their placeholder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelreRen.Extensions
{
    public static class BitmapExtensions
    {
        public static async Task<ImageSource> LoadImage(this string filePath)
        {
            try
            {
                // A null, empty or missing path gives null without throwing.
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return null;
                return FromBytes(await File.ReadAllBytesAsync(filePath));
            }
            catch
            {
                // Any read or decode failure also gives null.
                return null;
            }
        }

        public static async Task<ImageSource> DownloadRemoteImageAsync(this string url, string userAgent, string proxy, CancellationToken token, int timeoutMs = 15000)
        {
            try
            {
                // Each call makes its own handler and client; disposing the client at the end of
                // the method also disposes the handler.
                var handler = new HttpClientHandler();
                if (!string.IsNullOrEmpty(proxy)) handler.Proxy = new WebProxy(proxy);
                // timeoutMs applies to the whole request; the default is 15000 ms, which is 15 s.
                using var http = new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(timeoutMs) };
                if (!string.IsNullOrEmpty(userAgent)) http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", userAgent);
                // Cancelling the token is caught like any other failure, so the caller gets null
                // either way.
                return FromBytes(await http.GetByteArrayAsync(url, token));
            }
            catch
            {
                return null;
            }
        }

        private static ImageSource FromBytes(byte[] data)
        {
            // Fewer than three bytes, or a header that ImageEx.IsKnownImage rejects, gives null
            // before any decoding.
            if (data.Length < 3 || !ImageEx.IsKnownImage(data[0], data[1], data[2])) return null;
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad decodes the whole image during EndInit; Freeze then lets the image be used on
            // a thread other than the one that built it.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(data);
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
