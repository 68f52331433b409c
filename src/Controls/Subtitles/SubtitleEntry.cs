/*
 * Wraps one subtitle search result for display, exposing its name, language, rating and release,
 * and downloads it on request into the configured subtitle folder. Download updates DownloadState
 * for the bound view. It then raises DownloadCompleteAction with the saved path, or with null when
 * no path came back.
 */
using System;
using System.Windows;
using libmpv.OSDB.Models;
using static BelreRen.AppSettings;
using BelreRen.Classes;
using BelreRen.Helpers;
using BelreRen.Notify;

namespace BelreRen.Controls.Subtitles
{
    public class SubtitleEntry : NotifyPropertyBase
    {
        public event EventHandler<string> DownloadCompleteAction;
        public string Name => _subtitles.SubFileName;

        public string Language => _subtitles.LanguageName;

        public string Rating => _subtitles.SubRating;

        public string Release => _subtitles.MovieReleaseName;

        public string DownloadState
        {
            get => _downloadState;
            set
            {
                _downloadState = value;
                OnPropertyRaised("DownloadState");
            }
        }

        /// <summary>
        /// A new command object is created each time this property is read.
        /// </summary>
        public IRelayCommand DownloadCommand => new RelayCommand(Download);

        private readonly Subtitle _subtitles;
        private string _downloadState;

        public SubtitleEntry(Subtitle subtitles)
        {
            _subtitles = subtitles;
        }

        public async void Download()
        {
            var subPath = ConfigMng.Instance.SubtitleLocation;
            DownloadState = @"Downloading...";
            var filePath = await _subtitles.DownloadAsync(subPath);
            // A null path from DownloadAsync is the only failure that is checked here, and
            // listeners are told of completion in both cases.
            DownloadState = filePath != null ? "Subtitle downloaded." : "Error while downloading.";
            DownloadCompleteAction?.Invoke(this, filePath);
        }

        public Subtitle Subtitle => _subtitles;
    }
}
