/*
 * Picks the file extension for a recording or dump of the playing stream from the container
 * (file-format) and codec (video-format) names that mpv reports. Anything unknown is saved as an
 * MPEG transport stream, the form live streams arrive in.
 */
using System;

namespace BelreRen.Extensions
{
    public static class MpvPlayerHelper
    {
        public static string GetFileFormatExtension(string fileFormat, string videoFormat)
        {
            var format = (fileFormat ?? string.Empty).ToLowerInvariant();
            if (format.Contains("matroska") || format.Contains("webm"))
                return string.Equals(videoFormat, "vp9", StringComparison.OrdinalIgnoreCase) || string.Equals(videoFormat, "vp8", StringComparison.OrdinalIgnoreCase) ? ".webm" : ".mkv";
            if (format.Contains("mp4") || format.Contains("mov")) return ".mp4";
            if (format.Contains("avi")) return ".avi";
            if (format.Contains("flv")) return ".flv";
            return ".ts";
        }
    }
}
