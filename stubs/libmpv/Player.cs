// Stand-in for the maker's libmpv library (not on NuGet): the mpv engine is a renderer, so this is a plain
// stand-in that keeps the player's state and raises its events as a player would; it draws no video.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace libmpv.Player
{
    public enum KeepOpen { No, Yes, Always }

    public enum TrackType { Video, Audio, Subtitle }

    public class MpvErrorEventArgs : EventArgs
    {
        public MpvErrorEventArgs(string text) => Text = text;
        public string Text { get; }
    }

    public class AudioDevice
    {
        public string name { get; set; }
        public string description { get; set; }
    }

    /// <summary>The engine's property interface.</summary>
    public class MpvApi
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
        public void SetPropertyString(string name, string value) => Properties[name] = value;
    }

    public interface IMpvPlayer
    {
        event EventHandler MediaLoaded, MediaPaused, MediaResumed, MediaFinished;
        event EventHandler<MpvErrorEventArgs> MediaError;
        MpvApi Api { get; }
        double MaxVolume { get; set; }
        double Volume { get; set; }
        bool IsMuted { get; set; }
        bool AutoPlay { get; set; }
        KeepOpen KeepOpen { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        string OsdColor { get; set; }
        string OsdBorderColor { get; set; }
        int OsdFontSize { get; set; }
        int OsdBorderSize { get; set; }
        bool IsDeinterlace { get; set; }
        string AudioDevice { get; set; }
        string AudioTrack { get; set; }
        string VideoTrack { get; set; }
        string SubtitleTrack { get; set; }
        double Brightness { get; set; }
        double Contrast { get; set; }
        double Hue { get; set; }
        double Saturation { get; set; }
        string AspectRatio { get; set; }
        string CropVideo { get; set; }
        double VideoZoom { get; set; }
        string HttpProxy { get; set; }
        string UserAgent { get; set; }
        int NetworkTimeout { get; set; }
        double SubDelay { get; set; }
        int SubFontSize { get; set; }
        int SubPos { get; set; }
        int SubSeek { get; set; }
        double Position { get; set; }
        double Duration { get; }
        string MediaTitle { get; }
        string CurrentUrl { get; }
        bool IsMediaLoaded { get; }
        bool IsPlaying { get; }
        bool IsPausedForCache { get; }
        bool IsRecording { get; }
        bool Islibmpv1 { get; }
        string VersionNumber { get; }
        string ScreenshotFormat { get; }
        string GetFileFormat { get; }
        string GetVideoFormat { get; }
        IDictionary<TrackType, List<KeyValuePair<string, string>>> TrackList { get; }
        List<AudioDevice> AudioDeviceList();
        void Load(string url, string title, bool play);
        void Command(params string[] args);
        void FileLocalOptions(string name, string value);
        void LoadConfig(string path);
        void LoadScripts(string folder);
        void Pause();
        void Resume();
        void Stop();
        void Quit();
        Task SeekAsync(double seconds, bool backward);
        void AddSubtitle(string path);
        void RemoveSubtitle();
        void ShowText(string text, string duration);
        void ShowInfo();
        bool IsShowLogo { get; }
        void ShowLogo();
        void HideLogo();
        void TakeSnapshot(string path);
        void StartRecording(string path);
        void StopRecording();
        void StartEndDumpCache(string start, string end, string path);
    }

    public class MpvPlayer : IMpvPlayer
    {
        public event EventHandler MediaLoaded, MediaPaused, MediaResumed, MediaFinished;
        public event EventHandler<MpvErrorEventArgs> MediaError;

        private readonly List<string> _subtitles = new List<string>();

        public MpvApi Api { get; } = new MpvApi();
        public double MaxVolume { get; set; } = 100;
        private double _volume;
        public double Volume { get => _volume; set => _volume = Math.Max(0, Math.Min(MaxVolume, value)); }
        public bool IsMuted { get; set; }
        public bool AutoPlay { get; set; }
        public KeepOpen KeepOpen { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string OsdColor { get; set; }
        public string OsdBorderColor { get; set; }
        public int OsdFontSize { get; set; }
        public int OsdBorderSize { get; set; }
        public bool IsDeinterlace { get; set; }
        public string AudioDevice { get; set; } = "auto";
        private readonly Dictionary<TrackType, string> _tracks = new Dictionary<TrackType, string>();
        public string AudioTrack { get => Track(TrackType.Audio, "1"); set => SelectTrack(TrackType.Audio, value); }
        public string VideoTrack { get => Track(TrackType.Video, "1"); set => SelectTrack(TrackType.Video, value); }
        public string SubtitleTrack { get => Track(TrackType.Subtitle, "no"); set => SelectTrack(TrackType.Subtitle, value); }

        /// <summary>The current track of a type, as the track list's value (what the page compares).</summary>
        private string Track(TrackType type, string none) => _tracks.TryGetValue(type, out var id) ? id : none;

        /// <summary>Selects the track the page names by its key (a menu header), or by its value.</summary>
        private void SelectTrack(TrackType type, string name)
        {
            var match = TrackList.TryGetValue(type, out var list) ? list.FirstOrDefault(t => t.Key == name || t.Value == name) : default;
            _tracks[type] = match.Key != null ? match.Value : name;
        }
        public double Brightness { get; set; }
        public double Contrast { get; set; }
        public double Hue { get; set; }
        public double Saturation { get; set; }
        public string AspectRatio { get; set; }
        public string CropVideo { get; set; }
        public double VideoZoom { get; set; }
        public string HttpProxy { get; set; }
        public string UserAgent { get; set; } = "libmpv";
        public int NetworkTimeout { get; set; }
        public double SubDelay { get; set; }
        public int SubFontSize { get; set; } = 55;
        public int SubPos { get; set; } = 100;
        public int SubSeek { get; set; }
        private double _position;
        public double Position { get => _position; set => _position = Math.Max(0, Math.Min(Duration, value)); }
        public double Duration { get; private set; }
        public string MediaTitle { get; private set; }
        public string CurrentUrl { get; private set; }
        public bool IsMediaLoaded { get; private set; }
        public bool IsPlaying { get; private set; }
        /// <summary>
        /// Always false in this stub, whereas mpv's paused-for-cache property turns true while
        /// playback waits for its network cache to fill.
        /// </summary>
        public bool IsPausedForCache => false;
        public bool IsRecording { get; private set; }
        public bool Islibmpv1 => false;
        /// <summary>
        /// A fixed value in this stub, rather than the version of the mpv library actually in use.
        /// </summary>
        public string VersionNumber => "0.0";
        public string ScreenshotFormat => "png";
        public string GetFileFormat => IsMediaLoaded ? Path.GetExtension(CurrentUrl.Split('?')[0]).TrimStart('.') : null;
        public string GetVideoFormat => null;

        public IDictionary<TrackType, List<KeyValuePair<string, string>>> TrackList { get; } =
            new Dictionary<TrackType, List<KeyValuePair<string, string>>>();

        /// <summary>
        /// This stub lists only the auto entry, whereas mpv's audio-device-list starts with that
        /// same entry and then names each audio output device the system offers.
        /// </summary>
        public List<AudioDevice> AudioDeviceList() => new List<AudioDevice> { new AudioDevice { name = "auto", description = "Autoselect device" } };

        /// <summary>
        /// Opens the url: a local file that does not exist, or an empty url, raises MediaError
        /// after Load has returned, as a player reports a failure from its own events.
        /// </summary>
        public void Load(string url, string title, bool play)
        {
            if (string.IsNullOrWhiteSpace(url) || (!url.Contains("://") && !File.Exists(url)))
            {
                var error = new MpvErrorEventArgs("Failed to open " + url);
                (Application.Current?.Dispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher)
                    .BeginInvoke(new Action(() => MediaError?.Invoke(this, error)), System.Windows.Threading.DispatcherPriority.Background);
                return;
            }

            CurrentUrl = url;
            MediaTitle = string.IsNullOrWhiteSpace(title) ? Path.GetFileName(url) : title;
            IsMediaLoaded = true;
            IsPlaying = play || AutoPlay;
            _position = 0;
            _tracks.Clear();
            TrackList.Clear();
            TrackList[TrackType.Video] = new List<KeyValuePair<string, string>> { new("Video 1", "1") };
            TrackList[TrackType.Audio] = new List<KeyValuePair<string, string>> { new("Audio 1", "1") };
            TrackList[TrackType.Subtitle] = new List<KeyValuePair<string, string>> { new("Off", "no") };
            MediaLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Command(params string[] args)
        {
            // Only loadfile with null has any effect in this stub, where it calls Stop, and every
            // other command is ignored, whereas mpv carries out each command it is given.
            if (args.Length > 1 && args[0] == "loadfile" && args[1] == "null") Stop();
        }

        public void FileLocalOptions(string name, string value) => Api.SetPropertyString("file-local-options/" + name, value);
        /// <summary>
        /// LoadConfig and LoadScripts ignore their arguments in this stub, where mpv would read the
        /// option file or load the scripts found in the folder.
        /// </summary>
        public void LoadConfig(string path) { }
        public void LoadScripts(string folder) { }

        public void Pause()
        {
            if (!IsPlaying) return;
            IsPlaying = false;
            MediaPaused?.Invoke(this, EventArgs.Empty);
        }

        public void Resume()
        {
            if (!IsMediaLoaded || IsPlaying) return;
            IsPlaying = true;
            MediaResumed?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            var wasLoaded = IsMediaLoaded;
            IsMediaLoaded = IsPlaying = false;
            CurrentUrl = MediaTitle = null;
            _position = 0;
            if (IsRecording) StopRecording();
            if (wasLoaded) MediaFinished?.Invoke(this, EventArgs.Empty);
        }

        public void Quit() => Stop();

        /// <summary>Moves the position by the seconds, back when the flag is set (the page's Left key).</summary>
        public Task SeekAsync(double seconds, bool backward)
        {
            Position += backward ? -seconds : seconds;
            return Task.CompletedTask;
        }

        public void AddSubtitle(string path)
        {
            _subtitles.Add(path);
            var list = TrackList.TryGetValue(TrackType.Subtitle, out var l) ? l : TrackList[TrackType.Subtitle] = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>(Path.GetFileName(path), _subtitles.Count.ToString()));
            SubtitleTrack = _subtitles.Count.ToString();
        }

        public void RemoveSubtitle()
        {
            _subtitles.Clear();
            SubtitleTrack = "no";
        }

        /// <summary>
        /// ShowText and ShowInfo do nothing in this stub, whereas mpv's show-text command draws the
        /// text on the on-screen display for the given duration.
        /// </summary>
        public void ShowText(string text, string duration) { }
        public void ShowInfo() { }
        public bool IsShowLogo { get; private set; }
        public void ShowLogo() => IsShowLogo = true;
        public void HideLogo() => IsShowLogo = false;

        /// <summary>Writes the snapshot file (an empty picture, as no frame is rendered).</summary>
        public void TakeSnapshot(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Array.Empty<byte>());
        }

        public void StartRecording(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Array.Empty<byte>());
            IsRecording = true;
        }

        public void StopRecording() => IsRecording = false;

        public void StartEndDumpCache(string start, string end, string path) => TakeSnapshot(path);
    }

    /// <summary>The surface the engine draws on; keyboard and wheel input on it is passed on.</summary>
    public class VideoView : Border
    {
        public event KeyEventHandler MediaPreviewKeyDown;
        public event MouseWheelEventHandler MediaMouseWheel;

        public VideoView()
        {
            Focusable = true;
            Background = System.Windows.Media.Brushes.Black;
            PreviewKeyDown += (s, e) => MediaPreviewKeyDown?.Invoke(s, e);
            MouseWheel += (s, e) => MediaMouseWheel?.Invoke(s, e);
        }

        public void HideCursor() => Cursor = Cursors.None;
        public void ShowCursor() => Cursor = null;
    }

    public static class FormatTimeHelper
    {
        public static string ConvertSecToTime(double seconds) => TimeSpan.FromSeconds(Math.Max(0, seconds)).ToString(@"hh\:mm\:ss");
    }

    public static class SysCommands
    {
        public static void WindowDragMove(IntPtr hwnd)
        {
            var window = Application.Current?.MainWindow;
            if (window != null && Mouse.LeftButton == MouseButtonState.Pressed) window.DragMove();
        }
    }
}
