/*
 * Handles stepping back through category levels and loading a chosen live genre or VOD category
 * into the player's playlist grids. Both loaders share two token fields: _magCancelToken for the
 * portal request and the grid fill, and _logoCancelToken for the logo pass that follows. Each
 * loader cancels and disposes any earlier token before creating a new one. A load first asks for
 * the parental PIN on all-channel or adult-looking categories, then shows a PleaseWait overlay
 * whose cancel button cancels both tokens. It then reads a per-category cache, calls the Stalker
 * or Xtream API only on a miss, fills the bound collection on the UI thread and finally fetches
 * logos on the worker. Back navigation uses the level counters _modeVod and _modeSeries and the
 * LastEntry selections to restore the previous list and its selected row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using iptv.Models;
using iptv.Xtream;
using iptv.Xtream.Entities;
using libmpv.Collections;
using libmpv.Extensions;
using BelreRen.Controls.MessageBox;
using BelreRen.Controls.OpenDialog;
using BelreRen.Helpers;
using iptv;
using BelreRen.Pages.Other;

namespace BelreRen.Pages.VideoPlayer
{
    /// <summary>
    /// LocalPlayer.xaml etkileşim mantığı
    /// </summary>
    public partial class LocalPlayer: INotifyPropertyChanged
    {
        #region StatusButtons Events
        /// <summary>
        /// Goes one level back in whichever tab is selected and reselects the row remembered in
        /// LastEntry for the level it lands on. LastEntry is keyed by tab type and then by level
        /// number.
        /// </summary>
        private async void BackCategory_Click(object sender, RoutedEventArgs e)
        {
            // Stops any list load still running, so it cannot keep filling a grid after the list
            // below is swapped in. The short delay lets code still holding the token see the
            // cancellation before the token is disposed.
            if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
            {
                _magCancelToken.Cancel(false);
                await Task.Delay(100);
                _magCancelToken?.Dispose();
                _magCancelToken = null;
            }
            // Clears the search text so that the restored category list is not shown through the
            // old filter.
            if (FilterText.IsNotEmpty()) SearchBoxClear();
            if (LiveTabItem.IsSelected)
            {
                AnimationTabItem(LiveDataGrid);
                // Live has only one level above its channels. Going back therefore always lands on
                // the category list, and its remembered row is stored under level 1.
                if (_liveCategory != null && _liveCategory.Count > 0)
                {
                    _magCancelToken = new CancellationTokenSource();
                    // Hidden groups are removed from a copy, so _liveCategory keeps every category
                    // and a group that is unhidden later can reappear.
                    var liveCategory = new List<M3UEntry>(_liveCategory);
                    // Removes the hidden groups, if there are any
                    if (_hideGroups.Count > 0)
                    {
                        foreach (var item in _hideGroups)
                        {
                            // Only the first category whose title matches each hidden name is
                            // removed.
                            var deletedIndex = liveCategory.FindIndex(x => x.Title.EqualsFast(item));
                            if (deletedIndex != -1) liveCategory.RemoveAt(deletedIndex);
                        }
                        // Each remaining category's Index is reassigned from its position in the
                        // filtered list.
                        liveCategory.ForEachEnumerable((y, i) => y.Index = i, 1, default);
                    }
                    // If every category was hidden, nothing is shown and the remembered selection
                    // is dropped, because it refers to a row that is no longer listed.
                    if (liveCategory.Count > 0)
                    {
                        _liveCollectionEntry.ReplaceRange(liveCategory, _magCancelToken.Token);
                        if (LastEntry[UrlTypeEnum.Live].TryGetValue(1, out var entry) && entry != null)
                        {
                            LiveDataGrid.SelectedItem = entry;
                            LiveDataGrid.ScrollIntoView(entry);
                        }
                    }
                    else
                    {
                        LastEntry[UrlTypeEnum.Live].Clear();
                    }
                }
                else if (LastEntry[UrlTypeEnum.Live].Count > 0)
                {
                    LastEntry[UrlTypeEnum.Live].Clear();
                }
            }
            else if (VodTabItem.IsSelected) // VOD (films)
            {
                AnimationTabItem(VodDataGrid);
                if (_vodCategory != null && _vodCategory.Count > 0)
                {
                    // _modeVod is the current VOD depth. Stepping back lowers it but never below
                    // 1, so 3 becomes 2 and 1 stays 1.
                    _modeVod--;
                    if (_modeVod < 1) _modeVod = 1;
                    _magCancelToken = new CancellationTokenSource();
                    // The top-level VOD category list is shown whatever the new depth is. Only the
                    // row selected from LastEntry depends on _modeVod.
                    _vodCollectionEntry.ReplaceRange(_vodCategory, _magCancelToken.Token);
                    if (LastEntry[UrlTypeEnum.Vod].TryGetValue(_modeVod, out var entry) && entry != null)
                    {
                        VodDataGrid.SelectedItem = entry;
                        VodDataGrid.ScrollIntoView(entry);
                    }
                }
                else
                {
                    _modeVod = 1;
                    if (LastEntry[UrlTypeEnum.Vod].Count > 0)
                        LastEntry[UrlTypeEnum.Vod].Clear();
                }
            }
            else if (SeriesTabItem.IsSelected)
            {
                if (_seriesCategoryDict.Count > 0)
                {
                    // Series keeps one list per level in _seriesCategoryDict. Going back from
                    // level 3 shows the stored level-2 list.
                    _modeSeries--;
                    _magCancelToken = new CancellationTokenSource();
                    // Level 1 and any missing or empty level fall to the branch below, which
                    // resets to the root list.
                    if (_modeSeries > 1 && _seriesCategoryDict.TryGetValue(_modeSeries, out var item) &&
                        item != null && item.Count > 0)
                    {
                        AnimationTabItem(SeriesDataGrid);
                        _seriesCollectionEntry.ReplaceRange(item, _magCancelToken.Token);
                    }
                    else
                    {
                        // Going back from level 2 lands here. For example, 2 becomes 1, the first
                        // check fails and the level-1 list is shown.
                        _modeSeries = 1;
                        AnimationTabItem(SeriesDataGrid);
                        _seriesCollectionEntry.ReplaceRange(_seriesCategoryDict[_modeSeries], _magCancelToken.Token);
                    }
                    // This runs after the level has been settled, so the row restored is the one
                    // saved for the level now on screen.
                    if (LastEntry[UrlTypeEnum.Series].TryGetValue(_modeSeries, out var entry) && entry != null)
                    {
                        SeriesDataGrid.SelectedItem = entry;
                        SeriesDataGrid.ScrollIntoView(entry);
                    }
                }
                else
                {
                    // Without any series categories there is nothing to return to, so the grid,
                    // the remembered rows and the level are all reset.
                    if (LastEntry[UrlTypeEnum.Series].Count > 0)
                        LastEntry[UrlTypeEnum.Series].Clear();
                    _seriesCollectionEntry.Clear();
                    _modeSeries = 1;
                }
            }
        }
        #endregion

        #region Live and VOD list loading
        /// <summary>
        /// Loads the channels of one live genre into the live grid. A genre is served from
        /// _liveDict when it was cached earlier, and is otherwise fetched from the portal and
        /// cached on success.
        /// </summary>
        private async void LiveItemSelected(string genreId, string genreName)
        {
            // A logo pass from an earlier load would otherwise keep writing logos onto entries
            // that are about to be replaced.
            if (_logoCancelToken != null && !_logoCancelToken.IsCancellationRequested)
            {
                _logoCancelToken.Cancel(false);
                await Task.Delay(100);
                _logoCancelToken?.Dispose();
                _logoCancelToken = null;
            }
            // An empty id means every channel. The "*" id also triggers the PIN check below and
            // picks the all-channels API call.
            if (genreId.IsEmpty()) genreId = "*";
            if (FilterText.IsNotEmpty()) SearchBoxClear();
            string pinCode = AppSettings.ConfigMng.ParentalControlPin;
            if (pinCode.IsNotEmpty())
            {
                // The PIN is asked for only when one is configured, and then only for the
                // all-channels id or a genre name containing one of the listed words, ignoring
                // case.
                if (genreId == "*" ||
                    genreName.IndexOfAnyArrayInsensitive(new[] { "xxx", "erotic", "+18", "adult", "porn", "all" }) != -1)
                {
                    var result = await PinDialog.Show(pinCode, this);
                    // Any result other than Yes (the right PIN) aborts the load. Only No shows the wrong-PIN
                    // message; other results, such as dismissing the dialog, return without a
                    // message.
                    if (result != MsgBoxResult.Yes)
                    {
                        if (result == MsgBoxResult.No) NotificationMessage = _playerPinErrorMessage;
                        return;
                    }
                }
            }
            if (!genreName.IsEmpty()) NotificationMessage = _playerGenreString + " " + genreName;
            // The earlier list load is cancelled only after the PIN has passed. A refused PIN
            // therefore leaves the current list and its load untouched.
            if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
            {
                _magCancelToken.Cancel(false);
                await Task.Delay(100);
                _magCancelToken.Dispose();
                _magCancelToken = null;
            }
            // Kept as locals too, so the worker releases only this load's sources, not a later one's.
            var magCancelToken = _magCancelToken = new CancellationTokenSource();
            var logoCancelToken = _logoCancelToken = new CancellationTokenSource();
            var pleaseWait = new PleaseWait();
            // The cancel button cancels both tokens, which stops the fetch, the grid fill and the
            // logo pass, and then removes the overlay on the UI thread.
            pleaseWait.CancelClick += (a, b) =>
            {
                if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
                    _magCancelToken.Cancel(false);
                if (_logoCancelToken != null && !_logoCancelToken.IsCancellationRequested)
                    _logoCancelToken.Cancel(false);
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    pleaseWait.IsArcsActive = false;
                    RemovePage();
                });
            };
            AddPage(pleaseWait);
            _liveCollectionEntry.Clear();
            LiveSourceCollectionView.Refresh();
            // Both values are read on the UI thread before the worker starts and are captured for
            // the UI callback.
            bool isFav = _favoriteCollectionEntry.Count > 0;
            Visibility favoriteVisible = !_isDropped ? Visibility.Visible : Visibility.Collapsed;
            await Task.Run(async () =>
            {
                PlaylistData playlistData;
                // Cached lists are wrapped in a PlaylistData, so the UI step below treats cached
                // and fetched data the same way.
                if (_liveDict.TryGetValue(genreId, out var data) && data is {Count: > 0})
                {
                    playlistData = new PlaylistData(null, data, null, null, null, AccountType, null, null);
                    await Task.Delay(50);
                }
                else
                {
                    // Stalker has a separate all-channels call, while Xtream gets all channels by
                    // passing a null category.
                    playlistData = AccountType == PortalType.Stalker
                        ? genreId == "*"
                            ? await StalkerPortalApi.Instance.GetMagAllChannelsAsync(genreId, _magCancelToken.Token)
                            : await StalkerPortalApi.Instance.GetLiveOrderedAsync(genreId, _magCancelToken.Token)
                        : genreId == "*"
                            ? await XtreamCodesApi.Instance.GetXtreamLiveAsync(null, _magCancelToken.Token)
                            : await XtreamCodesApi.Instance.GetXtreamLiveAsync(genreId, _magCancelToken.Token);
                }

                await DispatcherHelper.InvokeAsyncOnUI(() =>
                {
                    // An empty or failed result leaves the grid cleared, but the overlay is still
                    // removed below.
                    if (playlistData?.Entry is {Count: > 0})
                    {
                        var entries = playlistData.Entry as List<M3UEntry>;
                        if (entries != null && entries.Count > 0)
                        {
                            // Favourite flags are set only when favourites are shown. Each channel
                            // is marked by matching its title against the favourite list.
                            if (favoriteVisible == Visibility.Visible)
                            {
                                entries.ForEachEnumerable(x =>
                                {
                                    x.FavoriteVisibility = favoriteVisible;
                                    x.IsFavorite = isFav && _favoriteCollectionEntry.AnyEnumerable(y =>
                                        y.Title.EqualsFast(x.Title));
                                }, default);
                            }
                            _liveCollectionEntry.ReplaceRange(entries, _magCancelToken.Token);
                            if (LiveTabItem.IsSelected)
                                AnimationTabItem(LiveDataGrid);
                            // Results are cached only if the load was not cancelled. A genre
                            // already cached is overwritten only when its cached list was empty.
                            if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
                            {
                                // A new list is stored, so the cache does not share a list object
                                // with entries. The M3UEntry objects themselves are shared.
                                if (_liveDict.ContainsKey(genreId) == false)
                                    _liveDict.Add(genreId, new List<M3UEntry>(entries));
                                else if (data is null || data.Count == 0)
                                    _liveDict[genreId] = new List<M3UEntry>(entries);
                            }
                            LiveSourceCollectionView.Refresh();
                            // The grid is scrolled back to the first channel of the new list.
                            LiveDataGrid.ScrollIntoView(entries[0]);
                        }
                    }
                    // These steps run whether or not data arrived, so the overlay never stays up
                    // and the playlist panel is opened if it was hidden.
                    pleaseWait.IsArcsActive = false;
                    RemovePage();
                    if (RightPanel.Visibility != Visibility.Visible) ClickTogglePlaylist();
                });
                // Once the fill is done, the load token is cancelled and released so that the next
                // load starts with a fresh one.
                if (_magCancelToken == magCancelToken && !magCancelToken.IsCancellationRequested)
                {
                    magCancelToken.Cancel(false);
                    await Task.Delay(100);
                    magCancelToken.Dispose();
                    if (_magCancelToken == magCancelToken) _magCancelToken = null;
                }
                // Logos are loaded only when they are enabled and the load was not cancelled.
                // Otherwise the logo token is cancelled if needed, disposed and cleared.
                if (IsLogoEnabled && _logoCancelToken == logoCancelToken && !logoCancelToken.IsCancellationRequested)
                    await UpdateLogo(UrlTypeEnum.Live, logoCancelToken.Token);
                else if (_logoCancelToken == logoCancelToken)
                {
                    if (!logoCancelToken.IsCancellationRequested)
                    {
                        logoCancelToken.Cancel(false);
                        await Task.Delay(100);
                    }
                    logoCancelToken.Dispose();
                    if (_logoCancelToken == logoCancelToken) _logoCancelToken = null;
                }
            }, _magCancelToken.Token);
        }

        /// <summary>
        /// Loads one VOD category level into the VOD grid. It works like LiveItemSelected, but mode
        /// is the depth and the cache key is built from the category names, not the id.
        /// </summary>
        private async void VodItemSelected(string categoryId, string categoryName, int mode)
        {
            if (_logoCancelToken != null && !_logoCancelToken.IsCancellationRequested)
            {
                _logoCancelToken.Cancel(false);
                await Task.Delay(100);
                _logoCancelToken?.Dispose();
                _logoCancelToken = null;
            }
            // As for live, an empty id becomes "*", which always requires the PIN when one is set.
            if (categoryId.IsEmpty()) categoryId = "*";
            if (FilterText.IsNotEmpty()) SearchBoxClear();
            string pinCode = AppSettings.ConfigMng.ParentalControlPin;
            if (pinCode.IsNotEmpty())
            {
                if (categoryId == "*" ||
                    categoryName.IndexOfAnyArrayInsensitive(new[] { "xxx", "erotic", "+18", "adult", "porn", "all" }) != -1)
                {
                    MsgBoxResult result = await PinDialog.Show(pinCode, this);
                    if (result != MsgBoxResult.Yes)
                    {
                        if (result == MsgBoxResult.No) NotificationMessage = _playerPinErrorMessage;
                        return;
                    }
                }
            }
            if (!categoryName.IsEmpty()) NotificationMessage = _playerCategoryString + " " + categoryName;
            if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
            {
                _magCancelToken.Cancel(false);
                await Task.Delay(100);
                _magCancelToken.Dispose();
                _magCancelToken = null;
            }
            // Kept as locals too, so the worker releases only this load's sources, not a later one's.
            var magCancelToken = _magCancelToken = new CancellationTokenSource();
            var logoCancelToken = _logoCancelToken = new CancellationTokenSource();
            var pleaseWait = new PleaseWait();
            pleaseWait.CancelClick += (a, b) =>
            {
                // Cancelling resets the VOD depth to the top level, so a later back step starts
                // from level 1.
                _modeVod = 1;
                if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
                    _magCancelToken.Cancel(false);
                if (_logoCancelToken != null && !_logoCancelToken.IsCancellationRequested)
                    _logoCancelToken.Cancel(false);
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    pleaseWait.IsArcsActive = false;
                    RemovePage();
                });
            };
            AddPage(pleaseWait);
            _vodCollectionEntry.Clear();
            string key;
            // Modes 0 to 2 use the category name as the key and remember it as the parent. Deeper
            // modes prefix that parent, so "Action" at mode 2 followed by "2020" at mode 3 gives
            // the key "Action2020".
            switch (mode)
            {
                case 0:
                case 1:
                case 2:
                    key = categoryName;
                    CurrentVodName = categoryName;
                    break;
                default:
                    key = CurrentVodName + categoryName;
                    break;
            }
            await Task.Run(async () =>
            {
                PlaylistData playlistData;
                if (_vodDict.TryGetValue(key, out var data) && data is {Count: > 0})
                {
                    playlistData = new PlaylistData(null, data, null, null, null, AccountType, null, null);
                    await Task.Delay(50);
                }
                else
                {
                    // Only the Stalker call receives the depth. The Xtream call is given just the
                    // category id.
                    playlistData = AccountType == PortalType.Xtream
                        ? await XtreamCodesApi.Instance.GetXtreamVodAsync(categoryId, _magCancelToken.Token)
                        : await StalkerPortalApi.Instance.GetVodOrderedAsync(categoryId, mode, _magCancelToken.Token);
                }

                await DispatcherHelper.InvokeAsyncOnUI(() =>
                {
                    // A load that returns nothing, or an Entry that is not a List<M3UEntry>,
                    // resets the depth to 1.
                    if (playlistData?.Entry is {Count: > 0})
                    {
                        if (playlistData.Entry is List<M3UEntry> entries)
                        {
                            _vodCollectionEntry.ReplaceRange(entries, _magCancelToken.Token);
                            if (VodTabItem.IsSelected)
                                AnimationTabItem(VodDataGrid);
                            if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
                            {
                                // The same caching rule as live applies: results are stored only
                                // when the load was not cancelled, and a cached entry is replaced
                                // only if it was empty.
                                if (_vodDict.ContainsKey(key) == false)
                                    _vodDict.Add(key, new List<M3UEntry>(entries));
                                else if (data is null || data.Count == 0)
                                    _vodDict[key] = new List<M3UEntry>(entries);
                            }
                            VodSourceCollectionView.Refresh();
                            VodDataGrid.ScrollIntoView(entries[0]);
                        }
                        else
                        {
                            _modeVod = 1;
                        }
                    }
                    else
                    {
                        _modeVod = 1;
                    }
                    pleaseWait.IsArcsActive = false;
                    RemovePage();
                    if (RightPanel.Visibility != Visibility.Visible) ClickTogglePlaylist();
                });
                // The same release of the load token as in the live loader, followed by the same
                // choice between running the VOD logo pass and discarding the logo token.
                if (_magCancelToken == magCancelToken && !magCancelToken.IsCancellationRequested)
                {
                    magCancelToken.Cancel(false);
                    await Task.Delay(100);
                    magCancelToken.Dispose();
                    if (_magCancelToken == magCancelToken) _magCancelToken = null;
                }
                if (IsLogoEnabled && _logoCancelToken == logoCancelToken && !logoCancelToken.IsCancellationRequested)
                    await UpdateLogo(UrlTypeEnum.Vod, logoCancelToken.Token);
                else if (_logoCancelToken == logoCancelToken)
                {
                    if (!logoCancelToken.IsCancellationRequested)
                    {
                        logoCancelToken.Cancel(false);
                        await Task.Delay(100);
                    }
                    logoCancelToken.Dispose();
                    if (_logoCancelToken == logoCancelToken) _logoCancelToken = null;
                }
            }, _magCancelToken.Token);
        }
        #endregion
    }
}
