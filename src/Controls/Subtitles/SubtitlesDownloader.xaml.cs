/*
 * Lets the user search for subtitles by text and language, and passes finished downloads to
 * ancestors as routed events. A search starts ProcessFileAsync on a worker thread. That method
 * calls SearchSuppliers to query OsdbClient, which wraps each result in a SubtitleEntry subscribed
 * to OnDownloaded, and then replaces SubtitleList on the UI thread. StatusText reports progress,
 * errors or empty results. Cancel unsubscribes every entry, raises CancelSubDownloaderClick and
 * clears the list.
 */
using libmpv.OSDB;
using libmpv.OSDB.Helpers;
using libmpv.OSDB.Models;
using BelreRen.Classes;
using BelreRen.Helpers;
using BelreRen.Language;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using libmpv.Collections;
using libmpv.Extensions;

namespace BelreRen.Controls.Subtitles
{
    /// <summary>Interaction logic for SubtitlesDownloader.xaml</summary>
    public partial class SubtitlesDownloader : INotifyPropertyChanged
    {

        /// <summary>
        /// Both events bubble, so an ancestor element can handle them without holding a reference
        /// to this control.
        /// </summary>
        public static readonly RoutedEvent CancelSubDownloaderClickEvent = EventManager.RegisterRoutedEvent(
            "CancelSubDownloaderClick", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(SubtitlesDownloader));

        /// <summary>
        /// This event is registered under the name DownloadFinished, which matches the CLR event
        /// below rather than the field name.
        /// </summary>
        public static readonly RoutedEvent OkDownloadedEvent = EventManager.RegisterRoutedEvent("DownloadFinished",
            RoutingStrategy.Bubble, typeof(DownloadedSubEventHandler), typeof(SubtitlesDownloader));

        // Provide CLR accessors for the event 
        public event RoutedEventHandler CancelSubDownloaderClick
        {
            add => AddHandler(CancelSubDownloaderClickEvent, value);
            remove => RemoveHandler(CancelSubDownloaderClickEvent, value);
        }

        public event DownloadedSubEventHandler DownloadFinished
        {
            add => AddHandler(OkDownloadedEvent, value);
            remove => RemoveHandler(OkDownloadedEvent, value);
        }

        public ObservableCollectionEx<SubtitleLanguage> AllLanguages
        {
            get => _allLanguages;
            set
            {
                _allLanguages = value;
                OnNotifyPropertyChanged();
            }
        }

        public ObservableCollectionEx<SubtitleEntry> SubtitleList
        {
            get => _subtitleList;
            set
            {
                _subtitleList = value;
                OnNotifyPropertyChanged();
            }
        }

        public string StatusText
        {
            get => _statusText;
            set
            {
                _statusText = value;
                OnNotifyPropertyChanged();
            }
        }

        private string _subSearchText = "";
        public string SubSearchText
        {
            get => _subSearchText;
            set
            {
                _subSearchText = value;
                OnNotifyPropertyChanged();
            }
        }

        public SubtitleLanguage SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                _selectedLanguage = value;
                OnNotifyPropertyChanged();
            }
        }

        private string _statusText;
        private ObservableCollectionEx<SubtitleLanguage> _allLanguages;
        private ObservableCollectionEx<SubtitleEntry> _subtitleList;
        private SubtitleLanguage _selectedLanguage;

        public SubtitlesDownloader()
        {
            InitializeComponent();
            SubtitleList = new ObservableCollectionEx<SubtitleEntry>();
            // Assigns the field directly, so no change notification is raised for the initial
            // language list.
            _allLanguages = new ObservableCollectionEx<SubtitleLanguage>(Languages.AllLanguages);
            StatusText = "";
        }

        public IRelayCommand SearchClearCommand => new RelayCommand(SearchClear);

        public IRelayCommand<string> SearchCommand => new RelayCommand<string>(Search);

        public void SearchClear()
        {
            SubSearchText = string.Empty;
        }

        /// <summary>
        /// Does nothing for an empty query; otherwise it starts ProcessFileAsync on a thread-pool
        /// thread.
        /// </summary>
        public async void Search(string query)
        {
            if (query.IsNotEmpty())
            {
                await Task.Run(() =>
                {
                    ProcessFileAsync(query);
                });
            }
        }

        private async void ProcessFileAsync(string query)
        {
            try
            {
                StatusText = LanguageManager.GetLanguageValue("SearchSubtitlesMessage");
                // The list is bound to the UI and this method starts off the UI thread, so it is
                // cleared through the dispatcher.
                DispatcherHelper.InvokeOnUI(() => SubtitleList.Clear());
                var results = await SearchSuppliers(query);

                if (results == null)
                {
                    StatusText = LanguageManager.GetLanguageValue("SearchSubtitlesError");
                    return;
                }
                else if (results.Count == 0)
                {
                    // An empty result shows the not-found message and leaves the list empty,
                    // because it was already cleared.
                    StatusText = LanguageManager.GetLanguageValue("SearchSubtitlesNoFound");
                    return;
                }
                else
                {
                    // Swaps the new entries into the bound collection on the UI thread.
                    await DispatcherHelper.RunAsyncOnUI(() =>
                        SubtitleList.ReplaceRange(results));
                }
                // After a successful replace, the status is cleared whenever entries are shown.
                StatusText = SubtitleList.Count > 0 ? "" : LanguageManager.GetLanguageValue("SearchSubtitlesNoFound");
            }
            catch (Exception ex)
            {
                // Any exception from the search, including one from OsdbClient, becomes the status
                // text instead of propagating.
                StatusText = ex.Message;
            }
        }

        /// <summary>
        /// Builds one SubtitleEntry per returned subtitle and subscribes each one to OnDownloaded,
        /// so a finished download surfaces as DownloadFinished.
        /// </summary>
        private async Task<List<SubtitleEntry>> SearchSuppliers(string query)
        {
            var result = new List<SubtitleEntry>();
            // A missing selection, an empty code or the code "all" each send an empty language
            // string to the search.
            var lang = SelectedLanguage?.Code;
            if (lang.IsEmpty() || lang == "all")
                lang = string.Empty;

            IList<Subtitle> response;
            // The client is disposed as soon as the search completes, before the results are
            // wrapped.
            using (var client = new OsdbClient())
            {
                response = await client.SearchSubtitlesFromQueryAsync(lang, query);
            }

            response.ForEachEnumerable(x =>
            {
                var subs = new SubtitleEntry(x);
                subs.DownloadCompleteAction += OnDownloaded;
                result.Add(subs);
            });

            return result;
        }

        /// <summary>
        /// Typing into the language combo box opens its drop-down list.
        /// </summary>
        private void LanguageComboBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is ComboBox box)
                box.IsDropDownOpen = true;
        }

        #region Parent Event related methods
        /// <summary>
        /// Passes a SubtitleEntry's completion to ancestors as DownloadFinished, including the null
        /// path from a failed download.
        /// </summary>
        private void OnDownloaded(object sender, string filePath)
        {
            RaiseEvent(new DownloadedSubEventArgs(OkDownloadedEvent, filePath));
        }
        #endregion Parent Event related methods

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters call this without
        /// an argument.
        /// </summary>
        protected virtual void OnNotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged

        /// <summary>
        /// Detaches OnDownloaded from every entry before clearing, so a download that finishes
        /// later no longer raises DownloadFinished.
        /// </summary>
        private void SubCancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            SubtitleList.ForEachEnumerable(x => x.DownloadCompleteAction -= OnDownloaded);
            RaiseEvent(new RoutedEventArgs(CancelSubDownloaderClickEvent, this));
            SubtitleList.Clear();
        }
    }
}
