/*
 * Names and lists the whole program shares.
 */
using System.Text;

namespace BelreRen.Classes
{
    public static class Constants
    {
        public const string ConfigName = "config.json";
        public const string DataBaseName = "database.json";

        public static readonly byte[] Salt = Encoding.ASCII.GetBytes(nameof(BelreRen));

        /// <summary>Media extensions, upper case with the dot, that open as entries when dropped or chosen.</summary>
        public static readonly string[] DropFormats =
        {
            ".MP4", ".MKV", ".AVI", ".MOV", ".WMV", ".FLV", ".WEBM", ".MPG", ".MPEG", ".TS", ".M2TS", ".M4V", ".3GP",
            ".MP3", ".AAC", ".FLAC", ".WAV", ".OGG", ".M4A", ".WMA", ".OPUS"
        };

        public const string OfdFormats =
            "Media Files|*.mp4;*.mkv;*.avi;*.mov;*.wmv;*.flv;*.webm;*.mpg;*.mpeg;*.ts;*.m2ts;*.m4v;*.3gp;*.mp3;*.aac;*.flac;*.wav;*.ogg;*.m4a;*.wma;*.opus" +
            "|Playlists (*.m3u;*.m3u8)|*.m3u;*.m3u8|Subtitles (*.srt;*.sub;*.vtt;*.ssa;*.ass)|*.srt;*.sub;*.vtt;*.ssa;*.ass|All Files (*.*)|*.*";
    }
}
