/*
 * Starts playback of a chosen channel, programme, movie or episode, and connects the page's list
 * double-clicks, favourites reordering, seek slider, mute, pause and recall buttons to that
 * playback. PlayAsync turns away overlapping calls through IsOpeningUrl and clears logos and
 * programme guide state. It then works out a playable URL from AccountType and the entry's
 * UrlType, using the shared _playCancelToken for its portal requests, and hands that URL to the
 * player. The grid handlers and PlaySelectedCurrent take one of two paths: an item without a URL
 * opens the next list level through LiveItemSelected, VodItemSelected or SeriesItemSelected and
 * advances _modeVod or _modeSeries, while an item with a URL goes to PlayAsync.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using iptv;
using iptv.Models;
using iptv.Xtream;
using iptv.Xtream.Entities;
using libmpv;
using libmpv.Collections;
using libmpv.Extensions;
using BelreRen.Classes;
using BelreRen.Extensions;
using BelreRen.Helpers;

#endregion

namespace BelreRen.Pages.VideoPlayer
{
    /// <summary>
    ///     Interaction logic for LocalPlayer.xaml
    /// </summary>
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Being async void, this returns to its caller at the first await and cannot be awaited.
        /// Overlapping requests are therefore handled by the IsOpeningUrl flag rather than by the
        /// callers.
        /// </summary>
        private async void PlayAsync(M3UEntry entry)
        {
            // The flag is cleared only in the finally block at the end, so a request made while an
            // earlier URL is still being resolved is dropped, not queued.
            if (IsOpeningUrl) return;

            IsRepeatEnabled = false;
            IsBuffering = false;
            IsOpeningUrl = true;

            ItemSubDownload.IsEnabled = false;

            AspectMenu.IsEnabled = false;
            CropMenu.IsEnabled = false;

            // InitializeEvent runs only on the first playback of this page instance;
            // IsInstallEvent keeps later calls from running it again.
            if (!IsInstallEvent)
            {
                InitializeEvent();
                IsInstallEvent = true;
            }

            // Logos are hidden and cleared in all four views first. This stops the previous
            // channel's logo from showing while the new one downloads, or when logos are turned
            // off.
            LogoImg.Visibility = Visibility.Collapsed;
            NotificationsEpgInfo.LogoImage.Visibility = Visibility.Collapsed;

            LogoImg.Source = null;
            NotificationsEpgInfo.LogoImage.Source = null;
            EpgViewInfo.LogoChannelView.Source = null;
            EpgViewInfo.LogoChannelView.Visibility = Visibility.Collapsed;
            EpgTimeTableView.LogoChannelView.Source = null;
            EpgTimeTableView.LogoVisibility = Visibility.Collapsed;

            FullChannelName.Text = string.Empty;

            // The recording stop handler is called directly with a null sender, so it runs before
            // the stream changes.
            RecordingStop_Click(null, new RoutedEventArgs());

            // The position timer is stopped here so it does not read the old stream during the
            // switch; the null check covers a timer that has not been created yet.
            if (null != _positionUpdate && _positionUpdate.IsEnabled)
                _positionUpdate.Stop();

            // A stream that is still playing is reset, then given 100 ms before the new load. When
            // nothing is playing, only EpgNotification is cleared.
            if (_player.IsPlaying)
            {
                ResetPlayer();                               
                await Task.Delay(100);
            }
            else
                EpgNotification = null;

            // The mpv "aid" and "vid" properties are set back to automatic, so an audio or video
            // track picked on the previous stream is not carried over. Any failure here is ignored
            // and playback goes on.
            try
            {
                _player.Api.SetPropertyString("aid", "auto");
                _player.Api.SetPropertyString("vid", "auto");
            }
            catch
            {
            }

            // The entry that was current before this call is cloned into RecallEntry before
            // CurrentEntry changes; RecallPlay_Click replays it. This happens even when the new
            // URL turns out to be empty.
            RecallEntry = CurrentEntry?.Clone();

            try
            {
                var videoUrl = entry?.Url.TrimFast();

                // This return is inside the try, so the finally block still runs and clears
                // IsOpeningUrl.
                if (videoUrl.IsEmpty())
                    return;

                // An archive programme does not replace CurrentEntry, so its channel stays current
                // while the past programme plays. It also keeps the timetable from being cleared
                // further down.
                var isTvArchive = entry.UrlType == UrlTypeEnum.TvArchive;

                if (!isTvArchive)
                    CurrentEntry = entry.Clone();

                // Any token still present is cancelled, given 100 ms and disposed. The fresh
                // source then scopes this call's portal requests and is disposed in the finally
                // block.
                if (null != _playCancelToken)
                {
                    if (!_playCancelToken.IsCancellationRequested)
                    {
                        _playCancelToken.Cancel(false);
                        await Task.Delay(100);
                    }

                    _playCancelToken.Dispose();
                }

                _playCancelToken = new CancellationTokenSource();

                PlayEntry playEntry = null;
                string url = null;

                // For accounts that are not Stalker portals: Xtream entries, other than plain M3U
                // items, get a URL from GenerateUrlFrom, with "ts" as the last argument for Video
                // and the entry Id for other types. Every other case uses the trimmed URL as it
                // is.
                if (AccountType != PortalType.StalkerPortal)
                {
                    if (AccountType == PortalType.XtreamCodesApi && entry.UrlType != UrlTypeEnum.M3U)
                        url = XtreamCodesApi.Instance.GenerateUrlFrom(videoUrl, entry.UrlType, entry.StreamType, entry.UrlType == UrlTypeEnum.Video ? "ts" : entry.Id);
                    else
                        url = videoUrl;
                }
                else
                {
                    // On a Stalker portal, a failed CreateLinkAsync (null result) triggers
                    // ReloadAccountAsync and one retry. If the retry also fails, url stays null
                    // and the url.IsNotEmpty check below skips playback without a message.
                    if (isTvArchive)
                    {
                        playEntry = await StalkerPortalApi.Instance.CreateLinkAsync(UrlTypeEnum.TvArchive, videoUrl, string.Empty, entry.Id, entry.Protocol, _playCancelToken.Token);

                        if (null != playEntry)
                        {
                            url = playEntry.Link;
                        }
                        else
                        {
                            await StalkerPortalApi.Instance.ReloadAccountAsync(_playCancelToken.Token);
                            playEntry = await StalkerPortalApi.Instance.CreateLinkAsync(UrlTypeEnum.TvArchive, videoUrl, string.Empty, entry.Id, entry.Protocol, _playCancelToken.Token);

                            if (null != playEntry)
                                url = playEntry.Link;
                        }
                    }
                    else if (entry.UrlType == UrlTypeEnum.Video)
                    {
                        if (entry.UseHttpTmpLink != 0 || videoUrl.IndexOfAnyArray(new[] { "localhost", "127.0.0.1", ":///" }) != -1)
                        {
                            playEntry = await StalkerPortalApi.Instance.CreateLinkAsync(UrlTypeEnum.Video, videoUrl, "0", entry.Id, entry.Protocol, _playCancelToken.Token);

                            if (null != playEntry)
                            {
                                url = playEntry.Link;
                            }
                            else
                            {
                                await StalkerPortalApi.Instance.ReloadAccountAsync(_playCancelToken.Token);
                                playEntry = await StalkerPortalApi.Instance.CreateLinkAsync(UrlTypeEnum.Video, videoUrl, "0", entry.Id, entry.Protocol, _playCancelToken.Token);
                                url = null != playEntry ? playEntry.Link : StalkerPortalApi.Instance.FixUrl(videoUrl);
                            }
                        }
                        else
                        {
                            // Otherwise the channel URL is used directly and the short guide is
                            // fetched on its own. The result is wrapped in a PlayEntry, so the
                            // guide code below treats both paths the same; with no guide entries,
                            // playEntry stays null.
                            url = StalkerPortalApi.Instance.FixUrl(videoUrl);

                            var shortEpg = await StalkerPortalApi.Instance.GetShortEpgAsync(entry.Id, _playCancelToken.Token);

                            if (null != shortEpg && shortEpg.Count > 0)
                                playEntry = new PlayEntry(url, shortEpg);                            
                        }
                    }
                    else if (entry.UrlType == UrlTypeEnum.VOD && !videoUrl.IsHttp())
                    {
                        // VOD items whose command is not an http URL get a created link unless
                        // their protocol starts with "custom", in which case FixUrl is used.
                        // GenreId is passed as the third CreateLinkAsync argument here, while the
                        // Series branch passes the entry Id in that slot.
                        if (!entry.Protocol.StartsWithQuick("custom"))
                        {
                            playEntry = await StalkerPortalApi.Instance.CreateLinkAsync(UrlTypeEnum.VOD, videoUrl, entry.GenreId, entry.Id, entry.Protocol, _playCancelToken.Token);
                            if (null != playEntry)
                            {
                                url = playEntry.Link;
                            }
                            else
                            {
                                await StalkerPortalApi.Instance.ReloadAccountAsync(_playCancelToken.Token);
                                playEntry = await StalkerPortalApi.Instance.CreateLinkAsync(UrlTypeEnum.VOD, videoUrl, entry.GenreId, entry.Id, entry.Protocol, _playCancelToken.Token);
                                if (null != playEntry)
                                    url = playEntry.Link;
                            }
                        }
                        else
                            url = StalkerPortalApi.Instance.FixUrl(videoUrl);
                    }
                    else if (entry.UrlType == UrlTypeEnum.Series && !videoUrl.IsHttp())
                    {
                        if (!entry.Protocol.StartsWithQuick("custom"))
                        {
                            playEntry = await StalkerPortalApi.Instance.CreateLinkAsync(UrlTypeEnum.Series, videoUrl, entry.Id, entry.Id, entry.Protocol, _playCancelToken.Token);
                            if (null != playEntry)
                            {
                                url = playEntry.Link;
                            }
                            else
                            {
                                await StalkerPortalApi.Instance.ReloadAccountAsync(_playCancelToken.Token);
                                playEntry = await StalkerPortalApi.Instance.CreateLinkAsync(UrlTypeEnum.Series, videoUrl, entry.Id, entry.Id, entry.Protocol, _playCancelToken.Token);
                                if (null != playEntry)
                                    url = playEntry.Link;
                            }
                        }
                        else
                            url = StalkerPortalApi.Instance.FixUrl(videoUrl);
                    }
                    else
                        url = StalkerPortalApi.Instance.FixUrl(videoUrl);
                }

                // Guide state is reset on every call. The timetable is cleared only for
                // non-archive entries, so an archive programme keeps the timetable it was picked
                // from.
                _epgItemTemp = null;

                if (null != EpgListItems && EpgListItems.Count > 0)
                    EpgListItems.Clear();

                if (EpgTimeTableView.EpgData.Count > 0 && !isTvArchive)
                {
                    EpgTimeTableView.EpgData.Clear();
                    EpgTimeTableView.SelectedEpgData = string.Empty;

                    EpgTimeTableView.YesterdayVisibility = Visibility.Collapsed;
                    EpgTimeTableView.AfterYesterdayVisibility = Visibility.Collapsed;
                    EpgTimeTableView.OldYesterdayVisibility = Visibility.Collapsed;
                }

                // Everything below needs a resolved URL; without one the call ends with the views
                // already cleared.
                if (url.IsNotEmpty())
                {
                    if (!ItemCopyToClipboard.IsEnabled)
                        ItemCopyToClipboard.IsEnabled = true;

                    NotificationMessage = _progressBarLoadingString;
                    MediaLoadedVisibility = Visibility.Visible;

                    ToggleIsPlaying = true;
                    IsBuffering = true;

                    // The logo is downloaded once per entry and cached on entry.Logo, with the STB
                    // user agent, the proxy and a timeout argument of 3000. A null download result
                    // falls back to the not-available bitmap, and the same image then goes to all
                    // four views.
                    if (IsLogoEnabled)
                    {
                        LogoImg.Visibility = Visibility.Visible;

                        if (null == entry.Logo)
                            entry.Logo = await entry.LogoUrl.DownloadRemoteImageAsync(_stbUserAgent, HttpProxy, _playCancelToken.Token, 3000) ?? _notAvailableBitmapLogo;

                        LogoImg.Source = entry.Logo;

                        NotificationsEpgInfo.LogoImage.Source = entry.Logo;
                        NotificationsEpgInfo.LogoImage.Visibility = Visibility.Visible;

                        EpgViewInfo.LogoChannelView.Source = entry.Logo;
                        EpgViewInfo.LogoChannelView.Visibility = Visibility.Visible;

                        EpgTimeTableView.LogoChannelView.Source = entry.Logo;
                        EpgTimeTableView.LogoVisibility = Visibility.Visible;
                    }

                    if (entry.UrlType == UrlTypeEnum.Video || isTvArchive)
                    {
                        // The guide comes from playEntry when it has entries. For an archive
                        // entry, the "today" list stored in _epgDictionary under the channel Id is
                        // searched for a programme whose name equals the entry title, and that
                        // programme is copied.
                        if (null != playEntry?.Epg && playEntry.Epg.Count > 0)
                        {
                            if (isTvArchive && _epgDictionary.TryGetValue(entry.Id, out var epgDate))
                            {
                                var epgItem = epgDate.Value["today"]?.FirstOrDefaultEnumerable(x => x.name.EqualsFast(entry.Title));

                                if (null != epgItem)
                                {
                                    _epgItemTemp = new StalkerEpgItem()
                                    {
                                        name = epgItem.name,
                                        descr = epgItem.descr,
                                        t_time = epgItem.t_time,
                                        t_time_to = epgItem.t_time_to,
                                        time = epgItem.time,
                                        time_to = epgItem.time_to,
                                    };
                                }
                            }

                            // Without an archive match, the programme airing now is chosen. For
                            // example, with now = 1000 and programmes [900, 950) and [950, 1100),
                            // the second is picked because 950 <= 1000 < 1100. If none covers now,
                            // the first programme is used.
                            if (null == _epgItemTemp)
                            {
                                long timestamp = UnixtimeExtensions.UnixTimestamp();

                                _epgItemTemp = playEntry.EpgFirstOrDefault(x => x.start_timestamp <= timestamp && x.stop_timestamp > timestamp);

                                if (null == _epgItemTemp)
                                    _epgItemTemp = playEntry.Epg[0];
                            }

                            EpgListItems.ReplaceRange(playEntry.Epg);
                        }
                        else if (AccountType == PortalType.XtreamCodesApi)
                        {
                            // Xtream guides are fetched by the stream URL and converted into
                            // StalkerEpgItem, so one list type serves both portal kinds. Titles
                            // and descriptions are replaced only when they decode from Base64, and
                            // a description is cut at "googletag.cmd" when that text appears. A
                            // missing end takes the stop value.
                            var shortEpg = await XtreamCodesApi.Instance.GetShortEpgAsync(videoUrl);

                            if (null != shortEpg?.epg_listings && shortEpg.epg_listings.Count > 0)
                            {
                                EpgListItems.Clear();

                                shortEpg.epg_listings.ForEachEnumerable((x) =>
                                {
                                    if (x.description.TryGetFromBase64String(out var description))
                                    {
                                        var index = description.FastIndexOfString("googletag.cmd");
                                        if (index != -1)
                                            description = description.UnsafeSubstring(0, index);

                                        x.description = description;
                                    }

                                    if (x.title.TryGetFromBase64String(out var title))
                                        x.title = title;

                                    if (x.end.IsEmpty())
                                        x.end = x.stop;

                                    EpgListItems.Add(new StalkerEpgItem()
                                    {
                                        name = x.title,
                                        descr = x.description,
                                        start_timestamp = x.start_timestamp,
                                        stop_timestamp = x.stop_timestamp,
                                        t_time = x.start,
                                        t_time_to = x.end,
                                        time = x.start,
                                        time_to = x.end,
                                    });
                                }, _playCancelToken.Token);

                                // The first converted listing becomes the current programme shown
                                // with the stream.
                                if (EpgListItems.Count > 0)
                                    _epgItemTemp = EpgListItems[0];
                            }
                        }
                    }
                    else if (entry.UrlType != UrlTypeEnum.M3U)
                    {
                        // VOD and series entries that have an Id get one programme entry built
                        // from their title and description. M3U entries and entries without an Id
                        // get no guide.
                        if (entry.Id.IsNotEmpty())
                        {
                            _epgItemTemp = new StalkerEpgItem()
                            {
                                name = entry.Title,
                                descr = entry.Description
                            };

                            EpgListItems.ReplaceAll(_epgItemTemp);
                        }
                    }

                    // Player settings are applied before Load. Slider values are cast to long, so
                    // fractions are dropped (12.7 becomes 12). Crop is reset in both the player
                    // and the menu, and the proxy is set only when HttpProxy passes IsHttp.
                    _player.Volume = VolumePlayer;

                    _player.Contrast = (long)ContrastSlider.Value;
                    _player.Brightness = (long)BrightnessSlider.Value;
                    _player.Saturation = (long)SaturationSlider.Value;
                    _player.Hue = (long)HueSlider.Value;

                    _player.CropVideo = string.Empty;
                    VideoCropMenu(string.Empty);

                    if (HttpProxy.IsHttp())
                        _player.HttpProxy = HttpProxy;

                    FullChannelName.Text = entry.Title;
                                                      
                    // Only non-M3U entries pass their title to Load; M3U entries load with an
                    // empty title.
                    string title = entry.UrlType != UrlTypeEnum.M3U ? entry.Title : string.Empty;

                    _player.Load(url, title, true);

                    // The entry's own user agent is applied after Load, and only when the entry
                    // has one.
                    if (entry.UserAgent.IsNotEmpty())
                        _player.FileLocalOptions("user-agent", entry.UserAgent);

                    _player.Resume();

                    // Zoom is put back to 0 only when a previous stream left it changed.
                    if (_videoZoom != 0)
                    {
                        _videoZoom = 0;
                        _player.VideoZoom = _videoZoom;
                    }

                    // The timetable is filled only for Stalker live channels. It gets a default
                    // token instead of _playCancelToken, which the finally block disposes as soon
                    // as this method ends.
                    if (entry.UrlType == UrlTypeEnum.Video && AccountType == PortalType.StalkerPortal && !isTvArchive)
                        UpdateEpgTimeTable(entry, default(CancellationToken));
                }
            }
            catch (Exception ex)
            {
                // On any failure the player is stopped, buffering is cleared and the message is
                // logged before it is shown.
                _player.Stop();

                IsBuffering = false;

                var error = ex.Message.TrimFast();

                AppSettings.Log.Write($"Player – Error\r\n{error}");

                // A message longer than 70 characters is split into two lines at the first space
                // found in its first 70 characters. A message with no space in that range is shown
                // whole.
                if (error.Length > 70)
                {
                    var index = error.UnsafeSubstring(0, 70).IndexOfQuick(' ');
                    if (index != -1)
                        error = $"{error.UnsafeSubstring(0, index)}\n{error.UnsafeSubstring(index + 1, error.Length - (index + 1))}";
                }

                NotificationMessage = error;
            }
            finally
            {
                // The finally block runs on every path through the try, including the early return
                // for an empty URL. It releases the token and reopens PlayAsync for new requests.
                if (null != _playCancelToken)
                {
                    _playCancelToken.Dispose();
                    _playCancelToken = null;
                }

                IsOpeningUrl = false;
            }
        }

        /// <summary>
        /// After a drag-drop reorder, each favourite gets its new position written into Index, is
        /// mapped to a StalkerChannel in display order, and the list is saved under the account
        /// name made file-safe with '_'. An empty list or an empty account name saves nothing.
        /// </summary>
        private async void FavoriteDragDropBehavior_OnDropInitiated(object sender, EventArgs e)
        {
            if (_favoriteCollectionEntry.Count > 0)
            {
                var accountName = AccountName.GetSafeFileName('_');

                if (accountName.IsNotEmpty())
                {
                    List<StalkerChannel> index = new List<StalkerChannel>(_favoriteCollectionEntry.Count);

                    _favoriteCollectionEntry.ForEachEnumerable((x, i) =>
                    {
                        x.Index = i;

                        index.Add(new StalkerChannel()
                        {
                            name = x.Title,
                            cmd = x.Url,
                            logo = x.LogoUrl,
                            id = x.Id,
                            tv_genre_id = x.GenreId,
                            use_http_tmp_link = x.UseHttpTmpLink
                        });
                    }, 1);

                    await Database.WriteFavoritesToFileAsync(accountName, index);
                }
            }
        }

        private void FavoriteDataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only a single selected row is acted on. If the favourite's genre is loaded in
                // _liveDict, the live entry with the same title (ignoring case) is cloned and
                // played instead of the stored favourite.
                if (sender is DataGrid dataGrid && dataGrid.SelectedItems.Count == 1 && FavoriteSourceCollectionView.CurrentItem is M3UEntry item)
                {
                    if (!item.GenreId.IsEmpty() && _liveDict.Count > 0 && _liveDict.TryGetValue(item.GenreId, out var entries) && null != entries && entries.Count > 0)
                    {
                        var title = item.Title;

                        var source = entries.Find(x => x.Title.FastEqualsIgnoreCase(title));

                        if (null != source)
                            item = source.Clone();
                    }

                    PlayAsync(item);
                }
            }
            catch
            {
            }
        }

        private void LiveDataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is DataGrid dataGrid && dataGrid.SelectedItems.Count > 0 && LiveSourceCollectionView.CurrentItem is M3UEntry item)
                {
                    // A live row without a URL is a category. It is stored in LastEntry at level 1
                    // and opened, and only rows with a URL play.
                    if (item.Url.IsEmpty())
                    {
                        LastEntry[UrlTypeEnum.Video][1] = item;
                        LiveItemSelected(item.Id, item.Title);
                    }
                    else
                        PlayAsync(item);
                }
            }
            catch
            {
            }
        }

        private void VodDataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is DataGrid dataGrid && dataGrid.SelectedItems.Count > 0 && VodSourceCollectionView.CurrentItem is M3UEntry item)
                {
                    // A VOD row without a URL is stored at the current _modeVod level, that level
                    // is opened and the level advances by one; this handler does not limit how far
                    // it goes.
                    if (item.Url.IsEmpty())
                    {
                        LastEntry[UrlTypeEnum.VOD][_modeVod] = item;
                        VodItemSelected(item.Id, item.Title, _modeVod);
                        _modeVod++;
                    }
                    else
                        PlayAsync(item);
                }
            }
            catch
            {
            }
        }

        private void SeriesDataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is DataGrid dataGrid && dataGrid.SelectedItems.Count > 0 && SeriesSourceCollectionView.CurrentItem is M3UEntry item)
                {
                    // Xtream series drill down only while the row has no URL and the level is
                    // below 3 (levels 0 to 2), passing the Id twice. Stalker series drill down
                    // whenever the row has no URL or the level is below 4, passing StreamType, so
                    // a Stalker row with a URL at level 2 still opens the next level.
                    if (AccountType == PortalType.XtreamCodesApi && item.Url.IsEmpty() && _modeSeries < 3)
                    {
                        LastEntry[UrlTypeEnum.Series][_modeSeries] = item;
                        SeriesItemSelected(item.Id, item.Id, item.Title, _modeSeries);
                        _modeSeries++;
                    }
                    else if (AccountType == PortalType.StalkerPortal && (item.Url.IsEmpty() || _modeSeries < 4))
                    {
                        LastEntry[UrlTypeEnum.Series][_modeSeries] = item;
                        SeriesItemSelected(item.Id, item.StreamType, item.Title, _modeSeries);
                        _modeSeries++;
                    }
                    else
                        PlayAsync(item);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pressing the slider stops the periodic position updates so they do not move the thumb
        /// during the drag, and pauses the player.
        /// </summary>
        private void VideoSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _positionUpdate.Stop();

            // The drag timer is created once and reused. Every 500 ms it sends the slider's
            // PositionPlayer to the player through the UI dispatcher, so the picture follows the
            // drag.
            if (null == _contentUpdate)
            {
                _contentUpdate = new DispatcherTimer
                {
                    Interval = new TimeSpan(0, 0, 0, 0, 500),
                    IsEnabled = false
                };

                _contentUpdate.Tick += (s, ev) => { DispatcherHelper.CheckBeginInvokeOnUI(() => _player.Position = PositionPlayer); };
            }
            else
                _contentUpdate.Stop();

            _player.Pause();
            _contentUpdate.Start();
        }

        /// <summary>
        /// On release, the final position is applied, the drag timer stops, and playback and
        /// position updates resume. Playback resumes even if the stream was paused before the drag.
        /// </summary>
        private void VideoSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _player.Position = PositionPlayer;
            _contentUpdate?.Stop();
            _player.Resume();
            _positionUpdate.Start();
        }

        private void ToggleMute_Click(object sender, RoutedEventArgs e)
        {
            // The new mute state is taken from the player's actual state rather than the bound
            // toggle, so the two cannot drift apart.
            ToggleIsMuted = !_player.IsMuted;
            _player.IsMuted = ToggleIsMuted;
            NotificationMessage = ToggleIsMuted ? _playerMutedString : _playerUnmutedString;
        }

        private void TogglePlay_Click(object sender, RoutedEventArgs e)
        {
            if (_player.IsPlaying)
                _player.Pause();
            else
                _player.Resume();
        }

        /// <summary>
        /// Each PlayAsync call stores the previous current entry in RecallEntry. Pressing this
        /// again after a recall therefore switches back, so it alternates between the last two
        /// non-archive entries.
        /// </summary>
        private void RecallPlay_Click(object sender, RoutedEventArgs e)
        {
            if (null != RecallEntry)
                PlayAsync(RecallEntry);
        }

        /// <summary>
        /// Plays or opens the current row of the selected tab. Since &amp;&amp; binds tighter than
        /// ||, a row acts when nothing is current, when its Index differs from CurrentEntry's, or
        /// when it is the current entry but the player is stopped.
        /// </summary>
        private void PlaySelectedCurrent()
        {
            if (LiveTabItem.IsSelected && LiveDataGrid.Items.Count > 0 && LiveSourceCollectionView.CurrentItem is M3UEntry itemLive &&
                (null == CurrentEntry || itemLive.Index != CurrentEntry.Index || itemLive.Index == CurrentEntry.Index && !_player.IsPlaying))
            {
                // Unlike the double-click handler, a live category opened here is not recorded in
                // LastEntry.
                if (itemLive.Url.IsEmpty())
                    LiveItemSelected(itemLive.Id, itemLive.Title);
                else
                    PlayAsync(itemLive);
            }
            else if (VodTabItem.IsSelected && VodDataGrid.Items.Count > 0 && VodSourceCollectionView.CurrentItem is M3UEntry itemVod &&
                     (null == CurrentEntry || itemVod.Index != CurrentEntry.Index || itemVod.Index == CurrentEntry.Index && !_player.IsPlaying))
            {
                if (itemVod.Url.IsEmpty())
                {
                    VodItemSelected(itemVod.Id, itemVod.Title, _modeVod);
                    _modeVod++;
                }
                else
                    PlayAsync(itemVod);
            }
            else if (SeriesTabItem.IsSelected && SeriesDataGrid.Items.Count > 0 && SeriesSourceCollectionView.CurrentItem is M3UEntry itemSeries &&
                     (null == CurrentEntry || itemSeries.Index != CurrentEntry.Index || itemSeries.Index == CurrentEntry.Index && !_player.IsPlaying))
            {
                // The same drill-down limits as the series double-click apply here: below level 3
                // for Xtream, and no URL or below level 4 for Stalker portals.
                if (AccountType == PortalType.XtreamCodesApi && _modeSeries < 3 && itemSeries.Url.IsEmpty())
                {
                    SeriesItemSelected(itemSeries.Id, itemSeries.Id, itemSeries.Title, _modeSeries);
                    _modeSeries++;
                }
                else if (AccountType == PortalType.StalkerPortal && (itemSeries.Url.IsEmpty() || _modeSeries < 4))
                {
                    SeriesItemSelected(itemSeries.Id, itemSeries.StreamType, itemSeries.Title, _modeSeries);
                    _modeSeries++;
                }
                else
                    PlayAsync(itemSeries);
            }
            else if (FavoriteTabItem.IsSelected && FavoriteDataGrid.Items.Count > 0 && FavoriteSourceCollectionView.CurrentItem is M3UEntry itemFavorite)
            {
                // Favourites are never drilled into; a selected favourite always plays unless it
                // is already the current entry and playing.
                if (null == CurrentEntry || itemFavorite.Index != CurrentEntry.Index || itemFavorite.Index == CurrentEntry.Index && !_player.IsPlaying)
                    PlayAsync(itemFavorite);
            }
        }
    }
}
