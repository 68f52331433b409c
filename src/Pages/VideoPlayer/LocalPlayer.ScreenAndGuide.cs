/*
 * Handles the player page's screen modes, its two programme-guide panels and the first setup of
 * the player. ToggleFullscreen chooses a target state, lets MainWindow.SwitchState decide the
 * state actually applied, then resizes the player to match. UpdateEpgTimeTable fills the timetable
 * either from _epgDictionary or by fetching up to four days from StalkerPortalApi. The cache is
 * keyed by entry.Id and stamped with today's UTC date. Picking a timetable item builds a new
 * archive (TvArchive) M3UEntry and hands it to PlayAsync. InitializeEvent hooks player events and applies the
 * user agent, timeout, aspect ratio and proxy from the saved settings.
 */
using iptv;
using iptv.Models;
using iptv.Xtream;
using iptv.Xtream.Entities;
using Microsoft.Win32;
using BelreRen.Events;
using BelreRen.Language;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using libmpv.Collections;
using libmpv.Extensions;
using libmpv.Player;
using static BelreRen.AppSettings;

namespace BelreRen.Pages.VideoPlayer
{
    /// <inheritdoc cref="System.Windows.Controls.Page" />
    /// <summary>
    /// Interaction logic for LocalPlayer.xaml
    /// </summary>
    public partial class LocalPlayer : INotifyPropertyChanged
    {
        /// <summary>
        /// The requested state is only a proposal. ToggleFullscreenState is recomputed from what
        /// SwitchState returns, so the flag follows the real window state even if the switch is
        /// refused.
        /// </summary>
        private void ToggleFullscreen()
        {
            GridResizeGrip.Visibility = Visibility.Collapsed;
            // The toast text is read from the flag before it changes: fullscreen text when leaving
            // normal or PiP, restore text otherwise. The PiP branch replaces it with the PiP
            // string plus " on".
            var toastNotification = !ToggleFullscreenState
                ? _playerFullscreenString
                : _playerRestoreScreenString;

            // Not fullscreen goes to fullscreen; leaving fullscreen returns to PiP when _isPip is
            // set, otherwise to normal.
            if (!ToggleFullscreenState)
            {
                _screenState = ScreenState.Fullscreen;
            }
            else if (_isPip)
            {
                _screenState = ScreenState.PiP;
                toastNotification = _playerPiPString + " on";
            }
            else
            {
                _screenState = ScreenState.Normal;
            }

            //ToastNotification
            NotificationMessage = toastNotification;

            _screenState = MainWindow.SwitchState(_screenState, _isPip);
            ToggleFullscreenState = _screenState == ScreenState.Fullscreen;

            //Logo
            if (ToggleFullscreenState)
            {
                // In fullscreen the player takes the whole AppSettings.Main size. Otherwise 4 is
                // taken off the width and 36 off the height, so 1280x720 gives 1276x684.
                _logoWidth = AppSettings.Main.Width;
                _logoHeight = AppSettings.Main.Height;
            }
            else
            {
                _logoWidth = AppSettings.Main.Width - 4;
                _logoHeight = AppSettings.Main.Height - 36;
            }

            // The int cast drops any fractional part of the size.
            _player.Width = (int)_logoWidth;
            _player.Height = (int)_logoHeight;

            Videoview?.Focus();
        }

        public void SearchBoxClear()
        {
            FilterText = StringExtensions.Empty;
        }

        /// <summary>
        /// Being async void, any exception, including cancellation through token, is swallowed by
        /// the empty catch. View properties set before the failure stay as they were set.
        /// </summary>
        private async void UpdateEpgTimeTable(M3UEntry entry, CancellationToken token)
        {
            try
            {
                // UTC drives both the cache stamp and the requested day strings, so days roll over
                // at UTC midnight rather than local midnight.
                var date = DateTime.UtcNow;

                //Today and Yesterday
                var today = date.ToString("yyyy-MM-dd");
                // The cache is used only when the stored date key equals today. An entry stamped
                // with an earlier day falls through to a fresh fetch and is replaced further down.
                if (_epgDictionary.TryGetValue(entry.Id, out var dict) && dict.Key.EqualsFast(today))
                {
                    EpgTimeTableView.EpgData =
                        new SafeDictionary<string, List<StalkerEpgDataTableItem>>(dict.Value);
                    // On a cache hit, visibility and day labels are rebuilt from which keys exist,
                    // because the view may still hold another channel's state.
                    EpgTimeTableView.YesterdayVisibility = dict.Value.ContainsKey("yesterday")
                        ? Visibility.Visible
                        : Visibility.Collapsed;

                    //after yesterday
                    if (dict.Value.ContainsKey("after"))
                    {
                        // Day labels are recomputed from the current date: "after" is two days
                        // back and "old" is three days back, both formatted yyyy-MM-dd.
                        var afterYesterdayName = date.AddDays(-2).ToString("yyyy-MM-dd");
                        EpgTimeTableView.AfterYesterdayName = afterYesterdayName;
                        EpgTimeTableView.AfterYesterdayVisibility = Visibility.Visible;
                    }
                    else
                    {
                        EpgTimeTableView.AfterYesterdayVisibility = Visibility.Collapsed;
                        EpgTimeTableView.AfterYesterdayName = StringExtensions.Empty;
                    }

                    //old
                    if (dict.Value.ContainsKey("old"))
                    {
                        var oldYesterdayName = date.AddDays(-3).ToString("yyyy-MM-dd");
                        EpgTimeTableView.OldYesterdayName = oldYesterdayName;
                        EpgTimeTableView.OldYesterdayVisibility = Visibility.Visible;
                    }
                    else
                    {
                        EpgTimeTableView.OldYesterdayVisibility = Visibility.Collapsed;
                        EpgTimeTableView.OldYesterdayName = StringExtensions.Empty;
                    }

                    // Returning here skips all four network requests.
                    return;
                }

                // A capacity of 4 matches the four possible keys: today, yesterday, after and old.
                var dictionary = new SafeDictionary<string, List<StalkerEpgDataTableItem>>(4);
                // The four requests run one after another. Each list is stored only when it is
                // non-null and non-empty, so a missing key means no data for that day. "today" has
                // no visibility flag of its own.
                var list = await StalkerPortalApi.Instance.GetSimpleDataTableAsync(entry.Id, today, token);
                if (list is { Count: > 0 })
                {
                    dictionary.Add("today", list);
                }

                var yesterday = date.AddDays(-1).ToString("yyyy-MM-dd");
                list = await StalkerPortalApi.Instance.GetSimpleDataTableAsync(entry.Id, yesterday, token);
                if (list is { Count: > 0 })
                {
                    dictionary.Add("yesterday", list);
                    EpgTimeTableView.YesterdayVisibility = Visibility.Visible;
                }
                else
                {
                    EpgTimeTableView.YesterdayVisibility = Visibility.Collapsed;
                }

                //after yesterday
                var afterYesterday = date.AddDays(-2).ToString("yyyy-MM-dd");
                list = await StalkerPortalApi.Instance.GetSimpleDataTableAsync(entry.Id, afterYesterday, token);
                if (list is { Count: > 0 })
                {
                    EpgTimeTableView.AfterYesterdayName = afterYesterday;
                    dictionary.Add("after", list);
                    EpgTimeTableView.AfterYesterdayVisibility = Visibility.Visible;
                }
                else
                {
                    EpgTimeTableView.AfterYesterdayName = StringExtensions.Empty;
                    EpgTimeTableView.AfterYesterdayVisibility = Visibility.Collapsed;
                }

                //old days
                var oldYesterday = date.AddDays(-3).ToString("yyyy-MM-dd");
                list = await StalkerPortalApi.Instance.GetSimpleDataTableAsync(entry.Id, oldYesterday, token);
                if (list is { Count: > 0 })
                {
                    EpgTimeTableView.OldYesterdayName = oldYesterday;
                    dictionary.Add("old", list);
                    EpgTimeTableView.OldYesterdayVisibility = Visibility.Visible;
                }
                else
                {
                    EpgTimeTableView.OldYesterdayName = StringExtensions.Empty;
                    EpgTimeTableView.OldYesterdayVisibility = Visibility.Collapsed;
                }

                // The old entry is removed first, so the Add below never meets an existing key.
                if (_epgDictionary.ContainsKey(entry.Id))
                {
                    _epgDictionary.Remove(entry.Id);
                }

                // If all four days are empty, nothing is cached and EpgData keeps its previous
                // value, so the next call for this channel fetches again.
                if (dictionary.Count > 0)
                {
                    EpgTimeTableView.EpgData = new SafeDictionary<string, List<StalkerEpgDataTableItem>>(dictionary);
                    _epgDictionary.Add(entry.Id, new KeyValuePair<string, ISafeDictionary<string, List<StalkerEpgDataTableItem>>>(today, dictionary));
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Plays a past programme by building an archive (TvArchive) entry for the selected item and
        /// calling PlayAsync without awaiting it.
        /// </summary>
        private void EpgTimeTableView_OnSelectedItem(object sender, EpgDataTableEventArgs e)
        {
            var item = e.EpgDataTableItem;
            if (item == null)
            {
                return;
            }

            // An item with no name takes the current channel's title, or the empty string when no
            // entry is playing.
            var title = item.name.IsEmpty()
                ? CurrentEntry?.Title ?? StringExtensions.Empty
                : item.name;
            var logoUrl = CurrentEntry?.LogoUrl ?? StringExtensions.Empty;
            var logoSize = ConfigMng.Instance.LogoSize;
            var logoVisible = IsLogoEnabled ? Visibility.Visible : Visibility.Collapsed;
            // The index is placed past the live list, so 50 live entries give Index 51.
            var lastIndex = _liveCollectionEntry.Count + 1;

            const UrlTypeEnum urlType = UrlTypeEnum.TvArchive;
            // The percent-encoded value spells "auto /media/<id>.mpg" using the item's id.
            var stalkerUrl = $@"auto%20%2Fmedia%2F{item.id}.mpg";
            PlayAsync(new M3UEntry
            {
                Index = lastIndex,
                Title = title,
                Url = stalkerUrl,
                LogoUrl = logoUrl,
                LogoSize = logoSize,
                Logo = _notAvailableBitmapLogo,
                LogoVisible = logoVisible,
                Id = item.ch_id,
                Series = null,
                StreamType = null,
                Description = null,
                GenreId = item.category,
                UseHttpTmpLink = 0,
                UrlType = urlType
            });
        }

        /// <summary>
        /// A fresh clone is started on each call, leaving the shared storyboard itself untouched.
        /// </summary>
        private void CancelTimeTable_OnClick(object sender, EventArgs e)
        {
            _sbHideEpgControlOpacity.Clone().Begin(EpgTimeTableView);
        }

        private void CancelEpgViewInfo_OnClick(object sender, RoutedEventArgs e)
        {
            _sbHideEpgControlOpacity.Clone().Begin(EpgViewInfo);
        }

        /// <summary>
        /// Opens the timetable only when it is hidden and holds data, otherwise closes it if it is
        /// open. A hidden but empty timetable does nothing.
        /// </summary>
        private void TimeTableButton_Click(object sender, RoutedEventArgs e)
        {
            if (EpgTimeTableView.Visibility != Visibility.Visible && EpgTimeTableView.EpgData.Count > 0)
            {
                var timeTableString = LanguageManager.GetLanguageValue("ToggleTimetableString");
                // With no CurrentEntry, the channel label falls back to the player's media title.
                var ch = CurrentEntry != null ? CurrentEntry.Title : _player.MediaTitle;
                EpgTimeTableView.EpgChannelName = $"{timeTableString} - {ch}";
                // On the first open no day is selected yet, so the "today" tab is chosen and
                // checked.
                if (EpgTimeTableView.SelectedEpgData.IsEmpty())
                {
                    EpgTimeTableView.SelectedEpgData = @"today";
                    EpgTimeTableView.IsCheckedToday = true;
                }
                _guideChannelOpacity.Clone().Begin(EpgTimeTableView);
                Focus();
            }
            else if (EpgTimeTableView.Visibility == Visibility.Visible)
            {
                CancelTimeTable_OnClick(sender, new EventArgs());
            }
        }

        private void EpgButton_Click(object sender, RoutedEventArgs e)
        {
            // The EPG panel opens only when EpgListItems exists and has items; closing reuses the
            // cancel handler.
            if (EpgListItems != null && EpgViewInfo.Visibility != Visibility.Visible && EpgListItems.Count > 0)
            {
                var ch = CurrentEntry != null ? CurrentEntry.Title : _player.MediaTitle;
                EpgViewInfo.EpgChannelName = $"EPG - {ch}";
                _guideChannelOpacity.Clone().Begin(EpgViewInfo);
                Focus();
            }
            else if (EpgViewInfo.Visibility == Visibility.Visible)
            {
                CancelEpgViewInfo_OnClick(sender, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Subscribes with +=, so calling this more than once would attach each handler again.
        /// </summary>
        private void InitializeEvent()
        {
            _player.MediaPaused += PlayerOnMediaPaused;
            _player.MediaResumed += PlayerOnMediaResumed;
            _player.MediaLoaded += PlayerOnMediaLoaded;
            _player.MediaError += PlayerOnMediaError;
            _player.MediaFinished += PlayerOnMediaFinished;
            // A saved _playerUserAgent always wins. Otherwise, if the player still reports
            // "libmpv", a fixed agent string replaces it and is stored in the field for later
            // calls. Any other player value is kept.
            if (!_playerUserAgent.IsEmpty())
            {
                _player.UserAgent = _playerUserAgent;
            }
            else if (_player.UserAgent.EqualsFast(@"libmpv"))
            {
                _playerUserAgent = @"Lavf53.32.100";
                _player.UserAgent = _playerUserAgent;
            }
            // The network timeout is copied from ConfigMng each time this runs, with no range
            // check here.
            _player.NetworkTimeout = ConfigMng.Instance.NetworkTimeout;
            var aspect = ConfigMng.Instance.AspectRatio;
            // Only indexes from 1 to Count-3 are accepted, so with 8 menu items 1 to 5 are valid.
            // Index 0 and the last two items are never applied from settings.
            if (aspect > 0 && aspect < AspectMenu.Items.Count - 2)
            {
                if (AspectMenu.Items[aspect] is MenuItem item)
                {
                    // The item's header text is passed to the player as the aspect value. Item 0
                    // is unchecked so that only the restored item shows as checked.
                    var aspectMode = item.Header.ToString();
                    if (!aspectMode.IsEmpty())
                    {
                        _player.AspectRatio = aspectMode;
                        ((MenuItem)AspectMenu.Items[0]).IsChecked = false;
                        item.IsChecked = true;
                    }
                }
            }
            // The proxy is set only when IsHttp accepts the stored value; otherwise the player's
            // proxy is left as it was.
            if (HttpProxy.IsHttp())
            {
                _player.HttpProxy = HttpProxy;
            }
        }
    }
}
