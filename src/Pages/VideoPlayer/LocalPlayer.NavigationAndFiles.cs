/*
 * Navigation, playback control and loading for a player page that shows live, VOD, series and
 * favourite lists in tabs, each with a DataGrid, a backing collection and a collection view.
 * ShuffleCurrent, MoveCurrent and PreviousCurrent find the selected tab, choose an entry in that
 * tab's list, scroll it into view, and then either pass it to PlayAsync or only show its title as
 * a notification. The stop, picture-in-picture and keyboard-help handlers change shared page state
 * such as CurrentEntry, _player, _screenState and the notification text. The group handlers change
 * the live list and save the hidden group titles to a per-account file. The file and clipboard
 * handlers load playlists on a background task behind a PleaseWait page, or add subtitles, or
 * queue and play single media items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using libmpv;
using libmpv.Extensions;
using libthemes;
using libthemes.Controls;
using iptv;
using iptv.Models;
using iptv.Xtream;
using iptv.Xtream.Entities;
using BelreRen.Classes;
using BelreRen.Controls;
using BelreRen.Helpers;
using BelreRen.Pages.Other;
using MenuItem = System.Windows.Controls.MenuItem;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using VistaOpenFileDialog = libmpv.VistaDialog.VistaOpenFileDialog;
using VistaSaveFileDialog = libmpv.VistaDialog.VistaSaveFileDialog;
using File = System.IO.File;

namespace BelreRen.Pages.VideoPlayer
{
    /// <summary>
    /// Interaction logic for LocalPlayer.xaml
    /// </summary>
    /// 
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {


        /// <summary>
        /// Picks a random entry in the selected tab. The emptiness guard checks the grid's item
        /// count, but the index is drawn from the backing collection's count and read from that
        /// collection, so the pick ignores the grid's sort order and the collection view's current
        /// position. When isPlay is false, the title is only shown as a notification, which lets
        /// the caller preview the pick without starting playback.
        /// </summary>
        private void ShuffleCurrent(bool isPlay)
        {
            // Set what tab we are on, pick a random entry of the collection and then play accordingly
            if (LiveTabItem.IsSelected)
            {
                if (LiveDataGrid.Items.Count > 0)
                {
                    // GetRandomIndex is called on the list count, so the index range depends on
                    // the backing collection.
                    int idx = _liveCollectionEntry.Count.GetRandomIndex();
                    var entry = _liveCollectionEntry[idx];
                    // A null slot in the collection is skipped quietly, and neither playback nor a
                    // notification happens.
                    if (entry != null)
                    {
                        LiveDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            // PlayAsync is started and not awaited, so the method returns before
                            // playback begins.
                            PlayAsync(entry);
                        }
                        else
                        {
                            NotificationMessage = entry.Title;
                        }
                    }
                }
            }
            else if (VodTabItem.IsSelected)
            {
                // The same pick-and-play steps as the live branch, applied to the VOD grid and its
                // collection.
                if (VodDataGrid.Items.Count > 0)
                {
                    int idx = _vodCollectionEntry.Count.GetRandomIndex();
                    var entry = _vodCollectionEntry[idx];
                    if (entry != null)
                    {
                        VodDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                        else
                        {
                            NotificationMessage = entry.Title;
                        }
                    }
                }
            }
            else if (SeriesTabItem.IsSelected)
            {
                // The same steps for the series tab.
                if (SeriesDataGrid.Items.Count > 0)
                {
                    int idx = _seriesCollectionEntry.Count.GetRandomIndex();
                    var entry = _seriesCollectionEntry[idx];
                    if (entry != null)
                    {
                        SeriesDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                        else
                        {
                            NotificationMessage = entry.Title;
                        }
                    }
                }
            }
            else if (FavoriteTabItem.IsSelected)
            {
                // The same steps for the favourites tab.
                if (FavoriteDataGrid.Items.Count > 0)
                {
                    int idx = _favoriteCollectionEntry.Count.GetRandomIndex();
                    var entry = _favoriteCollectionEntry[idx];
                    if (entry != null)
                    {
                        FavoriteDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                        else
                        {
                            NotificationMessage = entry.Title;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Steps forward one item in the selected tab's collection view and wraps to the start
        /// after the last item. Because it uses the view and not the raw collection, the order
        /// follows any sorting or filtering on the grid. Next-button clicks call it with isPlay
        /// true. With isPlay false it only moves and announces the title.
        /// </summary>
        private void MoveCurrent(bool isPlay)
        {
            // Set what tab we are on, move the CollectionView position and then play accordingly
            if (LiveTabItem.IsSelected)
            {
                // Nothing happens on an empty grid, so the view's current position is left as it
                // was.
                if (LiveDataGrid.Items.Count > 0)
                {
                    // Move to next position, if we are at end of collection go back to beginning
                    if (LiveDataGrid.Items.Count - 1 > LiveSourceCollectionView.CurrentPosition)
                    {
                        // Worked example with 5 items: positions 0 to 3 satisfy 4 > position and
                        // advance by one. At position 4 the test 4 > 4 fails and the view jumps to
                        // the first item. A view before its first item (position -1) also
                        // advances, to 0.
                        LiveSourceCollectionView.MoveCurrentToNext();
                    }
                    else
                    {
                        LiveSourceCollectionView.MoveCurrentToFirst();
                    }


                    // CurrentItem is cast with as, so an item that is not an M3UEntry gives null
                    // and the step ends without playing.
                    var entry = LiveSourceCollectionView.CurrentItem as M3UEntry;
                    if (entry != null)
                    {
                        LiveDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                        else
                        {
                            NotificationMessage = entry.Title;
                        }
                    }
                }
            }
            else if (VodTabItem.IsSelected)
            {
                // The same wrap-around step for the VOD view.
                if (VodDataGrid.Items.Count > 0)
                {
                    // Move to next position, if we are at end of collection go back to beginning
                    if (VodDataGrid.Items.Count - 1 > VodSourceCollectionView.CurrentPosition)
                    {
                        VodSourceCollectionView.MoveCurrentToNext();
                    }
                    else
                    {
                        VodSourceCollectionView.MoveCurrentToFirst();
                    }


                    var entry = VodSourceCollectionView.CurrentItem as M3UEntry;
                    if (entry != null)
                    {
                        VodDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                        else
                        {
                            NotificationMessage = entry.Title;
                        }
                    }
                }
            }
            else if (SeriesTabItem.IsSelected)
            {
                // The same wrap-around step for the series view.
                if (SeriesDataGrid.Items.Count > 0)
                {
                    // Move to next position, if we are at end of collection go back to beginning
                    if (SeriesDataGrid.Items.Count - 1 > SeriesSourceCollectionView.CurrentPosition)
                    {
                        SeriesSourceCollectionView.MoveCurrentToNext();
                    }
                    else
                    {
                        SeriesSourceCollectionView.MoveCurrentToFirst();
                    }


                    var entry = SeriesSourceCollectionView.CurrentItem as M3UEntry;
                    if (entry != null)
                    {
                        SeriesDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                        else
                        {
                            NotificationMessage = entry.Title;
                        }
                    }
                }
            }
            else if (FavoriteTabItem.IsSelected)
            {
                // The same wrap-around step for the favourites view.
                if (FavoriteDataGrid.Items.Count > 0)
                {
                    // Move to next position, if we are at end of collection go back to beginning
                    if (FavoriteDataGrid.Items.Count - 1 > FavoriteSourceCollectionView.CurrentPosition)
                    {
                        FavoriteSourceCollectionView.MoveCurrentToNext();
                    }
                    else
                    {
                        FavoriteSourceCollectionView.MoveCurrentToFirst();
                    }


                    var entry = FavoriteSourceCollectionView.CurrentItem as M3UEntry;
                    if (entry != null)
                    {
                        FavoriteDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                        else
                        {
                            NotificationMessage = entry.Title;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Steps back one item in the selected tab's collection view. Unlike MoveCurrent it does
        /// not wrap around. At position 0, or before the first item, nothing moves and nothing is
        /// played or announced.
        /// </summary>
        private void PreviousCurrent(bool isPlay)
        {
            // Set what tab we are on, set CollectionView to the previous position and then play accordingly
            if (LiveTabItem.IsSelected)
            {
                if (LiveDataGrid.Items.Count > 0)
                {
                    // If we are not at the head of a list go to previous position and play
                    if (LiveSourceCollectionView.CurrentPosition > 0)
                    {
                        // Runs only when CurrentPosition is above 0, so the move can never fall
                        // off the start of the view.
                        LiveSourceCollectionView.MoveCurrentToPrevious();
                        var entry = LiveSourceCollectionView.CurrentItem as M3UEntry;
                        if (entry != null)
                        {
                            LiveDataGrid.ScrollIntoView(entry);
                            if (isPlay)
                            {
                                PlayAsync(entry);
                            }
                            else
                            {
                                NotificationMessage = entry.Title;
                            }
                        }
                    }
                }
            }
            else if (VodTabItem.IsSelected)
            {
                // The same backward step for the VOD view.
                if (VodDataGrid.Items.Count > 0)
                {
                    // If we are not at the head of a list go to previous position and play
                    if (VodSourceCollectionView.CurrentPosition > 0)
                    {
                        VodSourceCollectionView.MoveCurrentToPrevious();
                        var entry = VodSourceCollectionView.CurrentItem as M3UEntry;
                        if (entry != null)
                        {
                            VodDataGrid.ScrollIntoView(entry);
                            if (isPlay)
                            {
                                PlayAsync(entry);
                            }
                            else
                            {
                                NotificationMessage = entry.Title;
                            }
                        }
                    }
                }
            }
            else if (SeriesTabItem.IsSelected)
            {
                // The same backward step for the series view.
                if (SeriesDataGrid.Items.Count > 0)
                {
                    // If we are not at the head of a list go to previous position and play
                    if (SeriesSourceCollectionView.CurrentPosition > 0)
                    {
                        SeriesSourceCollectionView.MoveCurrentToPrevious();
                        var entry = SeriesSourceCollectionView.CurrentItem as M3UEntry;
                        if (entry != null)
                        {
                            SeriesDataGrid.ScrollIntoView(entry);
                            if (isPlay)
                            {
                                PlayAsync(entry);
                            }
                            else
                            {
                                NotificationMessage = entry.Title;
                            }
                        }
                    }
                }
            }
            else if (FavoriteTabItem.IsSelected)
            {
                // The same backward step for the favourites view.
                if (FavoriteDataGrid.Items.Count > 0)
                {
                    // If we are not at the head of a list go to previous position and play
                    if (FavoriteSourceCollectionView.CurrentPosition > 0)
                    {
                        FavoriteSourceCollectionView.MoveCurrentToPrevious();
                        var entry = FavoriteSourceCollectionView.CurrentItem as M3UEntry;
                        if (entry != null)
                        {
                            FavoriteDataGrid.ScrollIntoView(entry);
                            if (isPlay)
                            {
                                PlayAsync(entry);
                            }
                            else
                            {
                                NotificationMessage = entry.Title;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The next button always plays the entry it moves to, wrapping from the last entry to the
        /// first.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e) => MoveCurrent(true);

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {

            // The previous button plays the earlier entry, and does nothing on the first one.
            PreviousCurrent(true);
        }

        /// <summary>
        /// Stops playback and clears everything the page shows for the current entry. Repeat is
        /// turned off first, so the stop cannot lead to the entry being played again.
        /// </summary>
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            IsRepeatEnabled = false;
            CurrentEntry = null;
            if (_player != null)
            {
                // A running recording is ended through its own handler before the player is reset,
                // so the recording is closed while the media is still loaded.
                if (_player.IsMediaLoaded && _player.IsRecording)
                {
                    RecordingStop_Click(null, new RoutedEventArgs());
                }
                // The stream-info overlay is cleared only while its timer is running, so nothing
                // is written to the player when the overlay is already off.
                if (_streamInfoTimer.IsEnabled)
                {
                    _streamInfoTimer.Stop();
                    _player.ShowText(StringExtensions.Empty, "100");
                }
                // The stopped notification and the log line appear only when something was
                // playing. A stop with no playback changes state silently.
                if (_player.IsPlaying)
                {
                    AppSettings.Log.Write("Player – Playback stopped.");
                    NotificationMessage = _playerPlaybackStoppedString;
                }
                // The position updater is stopped before ResetPlayer, so it is no longer running
                // during or after the reset.
                _positionUpdate.Stop();
                ResetPlayer();

                FullChannelName.Text = StringExtensions.Empty;
            }
            // This runs even when _player is null, so the play toggle and logos are reset in every
            // case.
            ToggleIsPlaying = false;

            LogoImg.Visibility = System.Windows.Visibility.Collapsed;
            NotificationsEpgInfo.LogoImage.Visibility = System.Windows.Visibility.Collapsed;

            // The channel logos in the player, the EPG notification and the EPG view are hidden
            // and their image sources released.
            LogoImg.Source = null;
            NotificationsEpgInfo.LogoImage.Source = null;

            EpgViewInfo.LogoChannelView.Source = null;
            EpgViewInfo.LogoChannelView.Visibility = System.Windows.Visibility.Collapsed;

            CurrentEntry = null;

            // The EPG list may be null, and then nothing is cleared.
            EpgListItems?.Clear();
        }

        /// <summary>
        /// The fullscreen toggle is routed through the UI dispatcher helper, so it can also be
        /// raised from outside the UI thread.
        /// </summary>
        private void Fullscreen_Click(object sender, RoutedEventArgs e) =>
            DispatcherHelper.CheckInvokeOnUI(() => ToggleFullscreen());

        /// <summary>
        /// Toggles picture-in-picture. _isPip and _screenState record the request, but _screenState
        /// is then replaced by what MainWindow.SwitchState returns. The resize grip and the on/off
        /// notification therefore follow the state that was actually applied, not the one asked
        /// for.
        /// </summary>
        private void AlwaysTopIcon_Click(object sender, RoutedEventArgs e)
        {
            if (_screenState != ScreenState.PiP)
            {
                _isPip = true;
                _screenState = ScreenState.PiP;
            }
            else
            {
                _isPip = false;
                _screenState = ScreenState.Normal;
            }
            var state = MainWindow.SwitchState(_screenState, _isPip);
            _screenState = state;
            GridResizeGrip.Visibility = _screenState == ScreenState.PiP ? Visibility.Visible : Visibility.Collapsed;
            var onOff = (_screenState == ScreenState.PiP) ? "on" : "off";
            NotificationMessage = _playerPiPString + " " + onOff;
        }

        private void BackGrid_Click(object sender, RoutedEventArgs e) => BackAccounts_Click(sender, e);

        private void BackAccounts_Click(object sender, RoutedEventArgs e)
        {
            Return(false);
            MainWindow.RemovePage();
        }


        /// <summary>
        /// Hides the keyboard help panel by running a clone of the shared hide storyboard on it.
        /// </summary>
        private void CancelInfoKeyboardControl_OnClick(object sender, RoutedEventArgs e) =>
            _sbHideEpgControlOpacity.Clone().Begin(KeyboardControlInfo);



        /// <summary>
        /// Toggles the keyboard help panel. When it is shown, the page takes focus back, so key
        /// presses keep reaching the page handlers.
        /// </summary>
        private void InfoKeyboardControl_Click(object sender, RoutedEventArgs e)
        {
            if (KeyboardControlInfo.Visibility != Visibility.Visible)
            {
                _guideChannelOpacity.Clone().Begin(KeyboardControlInfo);
                Focus();
            }
            else if (KeyboardControlInfo.Visibility == Visibility.Visible)
            {
                CancelInfoKeyboardControl_OnClick(sender, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Removes only the live view's current item from the live collection. Nothing is saved, so
        /// the removal lasts only until the list is reloaded.
        /// </summary>
        private void DeleteItem_OnClick(object sender, RoutedEventArgs e)
        {
            var entry = LiveSourceCollectionView.CurrentItem as M3UEntry;
            if (entry != null)
            {
                _liveCollectionEntry.Remove(entry);
            }
        }

        /// <summary>
        /// Clears the whole live list in memory; the other tabs are not touched.
        /// </summary>
        private void DeleteAllItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (_liveCollectionEntry.Count > 0)
            {
                _liveCollectionEntry.Clear();
            }
        }

        /// <summary>
        /// Hides the current live group. The guard on Count &gt; 1 means hiding can never empty the
        /// list. The remaining entries are renumbered from 0 so their Index values stay continuous,
        /// and the title is added to _hideGroups.
        /// </summary>
        private async void HideGroupItem_OnClick(object sender, RoutedEventArgs e)
        {
            var entry = LiveSourceCollectionView.CurrentItem as M3UEntry;
            if (entry != null && _liveCollectionEntry.Count > 1)
            {
                _liveCollectionEntry.Remove(entry);
                _liveCollectionEntry.ForEachEnumerable((y, i) => y.Index = i);
                _hideGroups.Add(entry.Title);
                try
                {
                    // The full hidden-group set is written on a background task to a file named
                    // from the account name, with unsafe characters replaced by '_'. A write
                    // failure is printed to the console and shown as a notice, and the group
                    // stays hidden in memory only.
                    await Task.Run(async () =>
                    {
                        await Database.WriteHideGroupToFileAsync(AccountName.GetSafeFileName('_'), _hideGroups);
                    });
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                    NotificationMessage = $"Error: {exception.Message}";
                }

                if (LiveDataGrid.ContextMenu != null)
                {
                    try
                    {
                        // Context menu item 4 is made visible once any group is hidden. Its
                        // visibility is also switched in ShowAllGroupItem_OnClick, so reordering
                        // the menu would break both handlers; an out-of-range index is caught and
                        // printed.
                        LiveDataGrid.ContextMenu.Items[4].As<MenuItem>().Visibility = Visibility.Visible;
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Restores all hidden groups. It runs only when some are hidden: it deletes the
        /// per-account file, clears the set, and rebuilds the live list from _liveCategory.
        /// </summary>
        private void ShowAllGroupItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (_hideGroups.Count > 0)
            {
                Database.DeleteHideGroupFile(AccountName.GetSafeFileName('_'));
                _hideGroups.Clear();
                if (_liveCategory.Count > 0)
                {
                    // _liveCategory is renumbered from 0 before it replaces the live collection,
                    // so the indexes match the new list.
                    _liveCategory.ForEachEnumerable((y, i) => y.Index = i);
                    _liveCollectionEntry.ReplaceRange(_liveCategory);
                    // The entry stored under key 1 in the index-type part of LastEntry is selected
                    // and scrolled to when it is present.
                    if (LastEntry[UrlTypeEnum.Index].TryGetValue(1, out var entry) && entry != null)
                    {
                        LiveDataGrid.SelectedItem = entry;
                        LiveDataGrid.ScrollIntoView(entry);
                    }
                }
                else
                {
                    // With no categories to restore, the stored last entries of the index type are
                    // cleared instead.
                    LastEntry[UrlTypeEnum.Index].Clear();
                }

                if (LiveDataGrid.ContextMenu != null)
                {
                    try
                    {
                        // Context menu item 4 is collapsed again, because no groups remain hidden.
                        LiveDataGrid.ContextMenu.Items[4].As<MenuItem>().Visibility = Visibility.Collapsed;
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Saves _liveDict, the last loaded playlist dictionary, as an M3U file. ShowDialog returns
        /// a nullable bool that is read with .Value, and an empty file name writes nothing.
        /// </summary>
        private async void SavePlaylist_Click(object sender, RoutedEventArgs e)
        {
            var sfd = new VistaSaveFileDialog
            {
                Title = "Save playlist as...",
                RestoreDirectory = true,
                DefaultExt = "m3u",
                Filter = "Playlist Files (*.m3u;*.m3u8)|*.m3u;*.m3u8"
            };
            if (sfd.ShowDialog(AppSettings.Main).Value)
            {
                var fileName = sfd.FileName;
                if (fileName.IsNotEmpty())
                {
                    await M3UFile.Instance.WritePlaylistAsync(fileName, _liveDict, CancellationToken.None);
                }
            }
        }

        /// <summary>
        /// Opens one or more files and handles each by its extension: playlists, subtitles, or
        /// media from Constants.DropFormats. The loop ends once breakOn becomes true. A subtitle
        /// sets it right away; a playlist sets it once its background load has started.
        /// </summary>
        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new VistaOpenFileDialog { Multiselect = true, Title = "Open File...", RestoreDirectory = true, Filter = Constants.OfdFormats };
            if (ofd.ShowDialog(AppSettings.Main).Value)
            {
                string[] fileNames = ofd.FileNames;
                var fnLength = fileNames.Length;
                var first = false;
                var breakOn = false;
                fileNames.ForEachStoppable(file =>
                {
                    // The extension is upper-cased first, so ".m3u" and ".M3U" reach the same
                    // case.
                    switch (file.SafeExtension().FastToUpper())
                    {
                        case ".M3U":
                        case ".TXT":
                        case ".M3U8":
                            // A playlist replaces the live list. A new cancellation source is
                            // created for each load and shared with the cancel button and
                            // Task.Run.
                            _liveCollectionEntry.Clear();
                            _magCancelToken = new CancellationTokenSource();

                            var pleaseWait = new PleaseWait();
                            // Cancelling signals the token only if it is not already cancelled,
                            // then removes the wait page on the UI thread. The background load is
                            // expected to stop through the same token.
                            pleaseWait.CancelClick += delegate
                            {
                                if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
                                {
                                    _magCancelToken.Cancel();
                                }

                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    pleaseWait.IsArcsActive = false;
                                    RemovePage();
                                });
                            };
                            AddPage(pleaseWait);

                            // The page is switched to a local-playlist mode: _isDropped is set and
                            // the VOD, series and favourites tabs are hidden, leaving only the
                            // live tab.
                            _isDropped = true;
                            VodTabItem.Visibility = Visibility.Collapsed;
                            SeriesTabItem.Visibility = Visibility.Collapsed;
                            FavoriteTabItem.Visibility = Visibility.Collapsed;

                            // M3UFile.Instance is a shared singleton, so its channel count and
                            // logo options are reset before every load. Otherwise values from the
                            // previous playlist would carry over.
                            M3UFile.Instance.TotalChannels = 0;
                            M3UFile.Instance.IsLogo = IsLogoEnabled;
                            M3UFile.Instance.LogoSize = AppSettings.ConfigMng.Instance.LogoSize;

                            Task.Run(async () =>
                            {
                                var result = await M3UFile.Instance.LoadFromFileAsync(file, _magCancelToken.Token);
                                if (result != null && result.Count > 0)
                                {
                                    // The loaded dictionary is cloned into _liveDict, which
                                    // SavePlaylist_Click writes back to disk later.
                                    _liveDict = result.Clone();
                                    var isGroup = true;
                                    // If the result has a GroupsName key, that list is shown as
                                    // categories and the back button is enabled. Otherwise the
                                    // first list in the dictionary is shown flat, as a plain
                                    // channel list.
                                    if (!result.TryGetValue(M3UFile.GroupsName, out var list))
                                    {
                                        list = result.FirstValue();
                                        isGroup = false;
                                    }
                                    InitializePlaylist(list, isGroup);
                                    await DispatcherHelper.InvokeAsyncOnUI(() =>
                                    {
                                        BackLiveCategory.Visibility = isGroup ? Visibility.Visible : Visibility.Collapsed;
                                        // VOD is disabled because a local playlist feeds only the
                                        // live tab.
                                        VodTabItem.IsEnabled = false;
                                    });
                                }
                                // The wait page is removed whether or not anything was loaded, so
                                // an empty or unreadable playlist just returns to the page.
                                DispatcherHelper.InvokeOnUI(() =>
                                {
                                    pleaseWait.IsArcsActive = false;
                                    RemovePage();
                                });
                            }, _magCancelToken.Token);
                            // Only the first playlist is loaded: the others would share the
                            // singleton, the token field and the live list with its load.
                            breakOn = true;
                            break;

                        case ".SRT":
                        case ".SUB":
                        case ".VTT":
                        case ".SSA":
                        case ".ASS":
                            // A subtitle is applied only while media is loaded. It replaces any
                            // current subtitle, and the track list is reloaded so the new track
                            // appears.
                            if (_player.IsMediaLoaded)
                            {
                                _player.RemoveSubtitle();
                                _player.AddSubtitle(file);
                                NotificationMessage = $"{_playerContextMenuSubtitle}: {file.SafeFileName()}";
                                LoadAllTracks();
                            }
                            // Stops the loop after the first subtitle file, so later files in the
                            // same selection are not handled.
                            breakOn = true;
                            break;

                        default:
                            // Files whose extension is not in Constants.DropFormats are skipped
                            // silently.
                            if (Constants.DropFormats.AnyEnumerable(x => x.EqualsFast(file.SafeExtension().FastToUpper())))
                            {
                                string title = file.SafeFileName();
                                // The first media file clears the live list, and later files in
                                // the same selection are added after it.
                                if (!first)
                                {
                                    _liveCollectionEntry.Clear();
                                    first = true;
                                }

                                // Indexes start at 1 and count up. For example, with three media
                                // files selected, the entries get Index 1, 2 and 3.
                                var totalCount = _liveCollectionEntry.Count + 1;
                                _liveCollectionEntry.Add(new M3UEntry
                                {
                                    Index = totalCount,
                                    Title = title,
                                    Url = file,
                                    LogoUrl = null,
                                    LogoSize = AppSettings.ConfigMng.Instance.LogoSize,
                                    Logo = _notAvailableBitmapLogo,
                                    LogoVisible = IsLogoEnabled ? Visibility.Visible : Visibility.Collapsed,
                                    Id = null,
                                    Series = null,
                                    StreamType = null,
                                    Description = null,
                                    GenreId = null,
                                    UseHttpTmpLink = 0,
                                    UrlType = UrlTypeEnum.Other
                                });

                                // Playback starts only when the count equals the number of
                                // selected files, meaning every file was accepted as media. In the
                                // three-file example, the third entry makes 3 == 3 and the first
                                // entry is played. If one selected file was skipped, the count
                                // never reaches the total and nothing plays on its own.
                                if (totalCount == fnLength)
                                {
                                    PlayAsync(_liveCollectionEntry[0]);
                                }
                            }

                            break;
                    }
                }, () => breakOn);
            }
        }

        /// <summary>
        /// Plays or loads whatever text is on the clipboard. Text with no "://" or ":\\" marker is
        /// ignored, and the page takes focus back at the end either way.
        /// </summary>
        private void OpenClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Play individual link from clipboard
            if (ClipboardEx.ContainsText())
            {
                var text = ClipboardEx.GetText().TrimFast();
                if (text.IsEmpty())
                {
                    return;
                }
                // IndexOfAnyArray's result is treated as which marker matched. The code reads 1 as
                // a local path (":\\") and 0 as a URL ("://"), and uses this to choose between
                // file and network loading below.
                var index = text.IndexOfAnyArray(new[] { "://", ":\\" });
                if (index != -1)
                {
                    // Text containing "type=m3u" or ".m3u", in any case, is treated as a playlist
                    // even when it has no such extension. A query ending in type=m3u_plus, for
                    // example, becomes ".M3U".
                    var extension = text.IndexOfAnyArrayInsensitive(new[] { "type=m3u", ".m3u" }) != -1
                        ? ".M3U"
                        : text.SafeExtension();
                    switch (extension.FastToUpper())
                    {
                        case ".M3U":
                        case ".TXT":
                        case ".M3U8":
                            _liveCollectionEntry.Clear();
                            _magCancelToken = new CancellationTokenSource();

                            var pleaseWait = new PleaseWait();
                            pleaseWait.CancelClick += delegate
                            {
                                if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
                                {
                                    _magCancelToken.Cancel();
                                }

                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    pleaseWait.IsArcsActive = false;
                                    RemovePage();
                                });
                            };
                            AddPage(pleaseWait);

                            _isDropped = true;
                            VodTabItem.Visibility = Visibility.Collapsed;
                            SeriesTabItem.Visibility = Visibility.Collapsed;
                            FavoriteTabItem.Visibility = Visibility.Collapsed;

                            M3UFile.Instance.TotalChannels = 0;
                            M3UFile.Instance.IsLogo = IsLogoEnabled;
                            M3UFile.Instance.LogoSize = AppSettings.ConfigMng.Instance.LogoSize;

                            Task.Run(async () =>
                            {
                                // A local path is read as a file. A URL is fetched with the STB
                                // user agent and HttpProxy, and the two null arguments are passed
                                // through as they are.
                                var result = index == 1
                                    ? await M3UFile.Instance.LoadFromFileAsync(text, _magCancelToken.Token)
                                    : await M3UFile.Instance.LoadFromUrlAsync(text, _stbUserAgent, HttpProxy,
                                        null, null, _magCancelToken.Token);
                                var isRedirect = false;
                                if (result != null && result.Count > 0)
                                {
                                    _liveDict = result.Clone();
                                    var isGroup = true;
                                    if (!result.TryGetValue(M3UFile.GroupsName, out var list))
                                    {
                                        list = result.FirstValue();
                                        isGroup = false;
                                    }

                                    // A URL playlist whose first entry has no "://" in its URL is
                                    // not shown as a list. It is flagged so that the clipboard
                                    // text itself is played instead.
                                    if (index == 0 && list != null)
                                    {
                                        var firstEntry = list.FirstOrDefaultEnumerable();
                                        if (firstEntry != null && firstEntry.Url.IsNotEmpty() &&
                                            firstEntry.Url.FastIndexOfString("://") == -1)
                                        {
                                            isRedirect = true;
                                        }
                                    }

                                    if (!isRedirect)
                                    {
                                        InitializePlaylist(list, isGroup);
                                        await DispatcherHelper.InvokeAsyncOnUI(() =>
                                        {
                                            BackLiveCategory.Visibility = isGroup ? Visibility.Visible : Visibility.Collapsed;
                                            VodTabItem.IsEnabled = false;
                                        });
                                    }
                                }
                                else
                                {
                                    // If nothing was loaded, the clipboard text is also played
                                    // directly.
                                    isRedirect = true;
                                }

                                if (!isRedirect)
                                {
                                    DispatcherHelper.InvokeOnUI(() =>
                                    {
                                        pleaseWait.IsArcsActive = false;
                                        RemovePage();
                                    });
                                }
                                else
                                {
                                    // The redirect path removes the wait page before PlayClipboard
                                    // runs, both on the UI thread, so playback starts with the
                                    // page cleared.
                                    DispatcherHelper.InvokeOnUI(() =>
                                    {
                                        pleaseWait.IsArcsActive = false;
                                        RemovePage();
                                        PlayClipboard(text);
                                    });
                                }
                            }, _magCancelToken.Token);
                            break;

                        case ".SRT":
                        case ".SUB":
                        case ".VTT":
                        case ".SSA":
                        case ".ASS":
                            // Subtitles are ignored when no media is loaded, and no wait page is
                            // shown in that case.
                            if (!_player.IsMediaLoaded)
                            {
                                break;
                            }
                            // The subtitle wait page hides its cancel button, because this task
                            // has no cancellation token.
                            var subPleaseWait = new PleaseWait {CancelButton = {Visibility = Visibility.Collapsed}};
                            AddPage(subPleaseWait);
                            Task.Run(async () =>
                            {
                                try
                                {
                                    // A local path is used as it is. A URL is downloaded as a string,
                                    // and an empty response leaves the subtitle unchanged.
                                    string response = index == 1 ? text : await UpdateApplication.DownloadString(text);
                                    if (response.IsNotEmpty())
                                    {
                                        string subtitlePath = null;
                                        if (index != 1)
                                        {
                                            // Downloaded subtitles are written to "subtitle" plus the
                                            // detected extension in the base directory, replacing the
                                            // file from any earlier download with the same extension.
                                            subtitlePath = Path.Combine(AppSettings.BaseDirectory, "subtitle" + extension);
                                            File.WriteAllText(subtitlePath, response);
                                        }
                                        else
                                        {
                                            // A local path is used only if the file exists. Otherwise
                                            // subtitlePath stays null and nothing is added.
                                            if (File.Exists(response))
                                                subtitlePath = response;
                                        }

                                        if (subtitlePath?.IsNotEmpty() == true)
                                            DispatcherHelper.InvokeOnUI(() =>
                                            {
                                                _player.RemoveSubtitle();
                                                _player.AddSubtitle(subtitlePath);
                                                NotificationMessage = $"{_playerContextMenuSubtitle}: {text.SafeFileName()}";
                                                LoadAllTracks();
                                            });
                                    }
                                }
                                finally
                                {
                                    // The wait page is removed on every path, including an empty
                                    // download or a failed write.
                                    DispatcherHelper.InvokeOnUI(() =>
                                    {
                                        subPleaseWait.IsArcsActive = false;
                                        RemovePage();
                                    });
                                }
                            });
                            break;

                        default:
                            // Any other link, such as a direct stream URL, is passed straight to
                            // PlayClipboard.
                            PlayClipboard(text);
                            break;
                    }
                }
            }

            // Keyboard focus goes back to the player page after every outcome, so the page's key
            // handling keeps working after the clipboard action.
            PlayerPage.Focus();
        }
    }
}
