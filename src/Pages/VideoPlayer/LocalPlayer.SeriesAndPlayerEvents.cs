/*
 * Partial page logic that loads series lists from the portal, fills their logos, builds the track
 * menus and reacts to player events. SeriesItemSelected shows a wait overlay and picks a cache
 * key. It then reuses a list from _seriesDict or fetches one through the Xtream or Stalker API on
 * a background task. Back on the UI thread it fills _seriesCollectionEntry and caches the result,
 * then either downloads logos through UpdateLogo or assigns placeholder bitmaps. Several paths
 * share the _magCancelToken and _logoCancelToken fields, and each path cancels, disposes and nulls
 * them. MediaLoaded starts the position timer and calls LoadAllTracks, while finish and error
 * reset the player and then apply the repeat mode.
 */
namespace BelreRen.Pages.VideoPlayer
{
  #region

  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Threading;
  using static BelreRen.AppSettings;
  using BelreRen.Extensions;
  using BelreRen.Helpers;
  using BelreRen.Pages.Other;
  using iptv;
  using iptv.Models;
  using iptv.Xtream;
  using libmpv.Extensions;
  using libmpv.Player;

  #endregion

  public partial class LocalPlayer : Page, INotifyPropertyChanged
  {
    #region Series, logos, tracks and player events

    #region Series, logos and tracks

    #region Series lists

    /// <summary>
    /// Mode 0 is treated as 1. Modes 1 and 2 use seriesName as the cache key and store it as
    /// CurrentSeriesName. Higher modes prefix CurrentSeriesName, so series "Show" then season "S1"
    /// gives key "ShowS1". An empty categoryId resets _modeSeries to 1 and returns before the
    /// overlay or any loading.
    /// </summary>
    private async void SeriesItemSelected(string seriesId, string categoryId, string seriesName, int mode)
    {
      // Stops a logo pass left running by the previous selection. The 100 ms delay lets it notice
      // cancellation before disposal. The field is re-checked because UpdateLogo's finally block
      // may dispose and null it during the wait.
      if (this._logoCancelToken != null && !this._logoCancelToken.IsCancellationRequested)
      {
        this._logoCancelToken.Cancel();

        await Task.Delay(100);

        if (this._logoCancelToken != null)
        {
          this._logoCancelToken.Dispose();
          this._logoCancelToken = null;
        }
      }

      // Clears the search filter so the new list is shown unfiltered.
      if (FilterText.IsNotEmpty())
      {
        this.SearchBoxClear();
      }

      if (categoryId.IsEmpty())
      {
        this._modeSeries = 1;
        return;
      }

      if (!seriesName.IsEmpty())
      {
        this.NotificationMessage = StringExtensions.FastConcat(this._playerCategoryString, " ", seriesName);
      }

      // Both sources are created before the overlay so its Cancel button can reach whichever stage
      // is running.
      // Kept as locals too, so the worker releases only this selection's sources, not a later
      // one's.
      var magCancelToken = this._magCancelToken = new CancellationTokenSource();
      var logoCancelToken = this._logoCancelToken = new CancellationTokenSource();

      var load = new PleaseWait();
      // Cancel resets _modeSeries to 1, cancels both sources and removes the overlay on the UI
      // thread. The background task is not awaited here; it sees the cancellation through the
      // tokens.
      load.CancelClick += delegate
      {
        this._modeSeries = 1;

        if (this._magCancelToken != null && !this._magCancelToken.IsCancellationRequested)
        {
          this._magCancelToken.Cancel();
        }

        if (this._logoCancelToken != null && !this._logoCancelToken.IsCancellationRequested)
        {
          this._logoCancelToken.Cancel();
        }

        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
          load.IsArcsActive = false;
          this.RemovePage();
        });
      };
      this.AddPage(load);

      // Emptied before loading, so a cancelled or empty result leaves the grid blank.
      this._seriesCollectionEntry.Clear();

      if (mode == 0)
      {
        mode = 1;
      }

      string key = null;
      switch (mode)
      {
        case 1:
        case 2:
          key = seriesName;
          this.CurrentSeriesName = seriesName;
          break;
        default:
          key = this.CurrentSeriesName + seriesName;
          break;
      }

      // The token passed to Task.Run is read now, before the lambda starts, while _magCancelToken
      // is still set.
      await Task.Run(
      async () =>
      {
        PlaylistData data = null;
        // A cached list counts only when it is non-null and non-empty. Otherwise the list comes
        // from the portal API that matches AccountType.
        if (this._seriesDict.TryGetValue(key, out var temp) && temp != null && temp.Count > 0)
        {
          data = new PlaylistData(null, temp, null, null, null, this.AccountType, null, null);
        }
        else
        {
          switch (this.AccountType)
          {
            case PortalType.XTREME_API:
              data = await XtreamCodesApi.Instance.GetXtreamSeriesAsync(categoryId, mode, this._magCancelToken.Token);
              break;
            default:
              data = await StalkerPortalApi.Instance.GetSeriesOrderedAsync(seriesName, seriesId, categoryId, mode, this._magCancelToken.Token);
              break;
          }
        }

        // Decides whether this level shows real logos. Xtream loads them only at mode 2, other
        // portals at mode 3 and above. For example, a Stalker mode 2 list gets folder icons
        // instead.
        var isLoadLogo = this.AccountType switch
        {
          PortalType.XTREME_API => mode == 2,
          _ => mode >= 3
        };

        await DispatcherHelper.InvokeAsyncOnUI(() =>
          {
            // Everything below runs on the UI thread. A null, empty or non-List result resets
            // _modeSeries to 1.
            if (data?.Entry != null && data.Entry.Count > 0)
            {
              if (data.Entry is List<M3UEntry> list && list.Count > 0)
              {
                this._seriesCollectionEntry.ReplaceRange(list, this._magCancelToken.Token);

                if (this.SeriesTabItem.IsSelected)
                {
                  this.AnimationTabItem(this.SeriesDataGrid);
                }

                // The list is cached only when the load was not cancelled. An existing non-empty
                // cache entry is never overwritten; only an empty or null one is replaced.
                if (this._magCancelToken?.IsCancellationRequested == false)
                {
                  if (!this._seriesDict.ContainsKey(key))
                  {
                    this._seriesDict.Add(key, new List<M3UEntry>(list));
                  }
                  else if (temp == null || temp.Count == 0)
                  {
                    this._seriesDict[key] = new List<M3UEntry>(list);
                  }
                }

                // When _modeSeries is above 1, the list is also stored under that level, replacing
                // any earlier list there.
                if (this._modeSeries > 1)
                {
                  if (!this._seriesCategoryDict.ContainsKey(this._modeSeries))
                  {
                    this._seriesCategoryDict.Add(this._modeSeries, new List<M3UEntry>(list));
                  }
                  else
                  {
                    this._seriesCategoryDict[this._modeSeries] = new List<M3UEntry>(list);
                  }
                }

                this.SeriesSourceCollectionView.Refresh();
                // list[0] exists because Count > 0 was checked above.
                this.SeriesDataGrid.ScrollIntoView(list[0]);
              }
              else
              {
                this._modeSeries = 1;
              }
            }
            else
            {
              this._modeSeries = 1;
            }

            // The overlay is removed in every outcome, and the playlist panel is opened if it is
            // hidden.
            load.IsArcsActive = false;
            this.RemovePage();

            if (this.RightPanel.Visibility != Visibility.Visible)
            {
              this.ClickTogglePlaylist();
            }
          });

        // After the UI update the data source is cancelled, disposed and nulled, while it is still
        // this selection's. If the user already cancelled it, it is left as it is.
        if (this._magCancelToken == magCancelToken && !magCancelToken.IsCancellationRequested)
        {
          magCancelToken.Cancel(false);

          await Task.Delay(100);

          magCancelToken.Dispose();
          if (this._magCancelToken == magCancelToken) this._magCancelToken = null;
        }

        // Downloads real logos only when the level wants them, logos are enabled and this
        // selection's logo source is still live. UpdateLogo disposes it itself when it ends.
        if (isLoadLogo == true && this.IsLogoEnabled && this._logoCancelToken == logoCancelToken && !logoCancelToken.IsCancellationRequested)
        {
          await this.UpdateLogo(UrlTypeEnum.Series, logoCancelToken.Token);
        }
        else
        {
          // Otherwise placeholders are used. Levels without logos get the folder bitmap, and
          // disabled logos get the not-available bitmap.
          if ((isLoadLogo == false || this.IsLogoEnabled == false) && this._logoCancelToken == logoCancelToken)
          {
            if (!logoCancelToken.IsCancellationRequested)
            {
              await DispatcherHelper.InvokeSynchronouslyOnUI(
                async () =>
                {
                  // Assigns every item's Logo through the dispatcher, with at most _threadCount
                  // running at once, and stops when the logo token is cancelled.
                  await this._seriesCollectionEntry.ParallelForEachAsync(
                    async (x, t) => await DispatcherHelper.InvokeAsyncOnUI(() => x.Logo = isLoadLogo == false ? this._fileFolderBitmapLogo : this._notAvailableBitmapLogo),
                    this._threadCount, logoCancelToken.Token).ConfigureAwait(false);
                }, DispatcherPriority.Send, default);
            }
          }

          // Ends the logo source so the next selection finds the field null and skips its own
          // cancel wait.
          if (this._logoCancelToken == logoCancelToken)
          {
            if (!logoCancelToken.IsCancellationRequested)
            {
              logoCancelToken.Cancel(false);
              await Task.Delay(100);
            }

            logoCancelToken.Dispose();
            if (this._logoCancelToken == logoCancelToken) this._logoCancelToken = null;
          }
        }
      }, this._magCancelToken.Token);
    }

    #endregion

    #region Logo

    /// <summary>
    /// Fills only items whose Logo is still null; a download that returns null falls back to
    /// _notAvailableBitmapLogo. The outer pass is queued at Background priority, while each
    /// assignment runs at Send priority. The finally block disposes and nulls the _logoCancelToken
    /// field, unless it holds a later selection's uncancelled source, whether the pass completes,
    /// is cancelled or throws, so callers must not touch that source afterwards.
    /// </summary>
    private async Task UpdateLogo(UrlTypeEnum type, CancellationToken ct)
    {
      try
      {
        switch (type)
        {
          case UrlTypeEnum.Live:
            await DispatcherHelper.InvokeSynchronouslyOnUI(async () =>
            {
              if (this._liveCollectionEntry != null && this._liveCollectionEntry.Count > 0)
              {
                await this._liveCollectionEntry.ParallelForEachAsync(async (x, t) =>
                {
                  // Checking ct per item skips the remaining items once cancelled. The per-item
                  // token t is what the download itself observes.
                  if (!ct.IsCancellationRequested)
                  {
                    await DispatcherHelper.InvokeSynchronouslyOnUI(async () =>
                    {
                      if (x.Logo == null)
                      {
                        // Live logos may also be local paths; anything that is not http is loaded
                        // through LoadImage.
                        if (x.LogoUrl.IsHttp() == false)
                        {
                          x.Logo = await x.LogoUrl.LoadImage() ?? this._notAvailableBitmapLogo;
                        }
                        else
                        {
                          x.Logo = await x.LogoUrl.DownloadRemoteImageAsync(this._stbUserAgent, this.HttpProxy, t) ?? this._notAvailableBitmapLogo;
                        }
                      }
                    }, DispatcherPriority.Send, default);
                  }
                }, this._threadCount, ct).ConfigureAwait(false);
              }
            }, DispatcherPriority.Background, default);
            break;
          case UrlTypeEnum.Vod:
            await DispatcherHelper.InvokeSynchronouslyOnUI(async () =>
            {
              if (this._vodCollectionEntry != null && this._vodCollectionEntry.Count > 0)
              {
                await this._vodCollectionEntry.ParallelForEachAsync(async (x, t) =>
                {
                  if (!ct.IsCancellationRequested)
                  {
                    await DispatcherHelper.InvokeSynchronouslyOnUI(async () =>
                    {
                      if (x.Logo == null)
                      {
                        x.Logo = await x.LogoUrl.DownloadRemoteImageAsync(this._stbUserAgent, this.HttpProxy, t) ?? this._notAvailableBitmapLogo;
                      }
                    }, DispatcherPriority.Send, default);
                  }
                }, this._threadCount, ct).ConfigureAwait(false);
              }
            }, DispatcherPriority.Background, default);
            break;
          case UrlTypeEnum.Series:
            await DispatcherHelper.InvokeSynchronouslyOnUI(async () =>
            {
              if (this._seriesCollectionEntry != null && this._seriesCollectionEntry.Count > 0)
              {
                await this._seriesCollectionEntry.ParallelForEachAsync(async (x, t) =>
                {
                  if (!ct.IsCancellationRequested)
                  {
                    await DispatcherHelper.InvokeSynchronouslyOnUI(async () =>
                    {
                      if (x.Logo == null)
                      {
                        x.Logo = await x.LogoUrl.DownloadRemoteImageAsync(this._stbUserAgent, this.HttpProxy, t) ?? this._notAvailableBitmapLogo;
                      }
                    }, DispatcherPriority.Send, default);
                  }
                }, this._threadCount, ct).ConfigureAwait(false);
              }
            }, DispatcherPriority.Background, default);
            break;
        }
      }
      finally
      {
        // A later selection's live source is left in place; a cancelled one is ended as before.
        var logoCancelToken = this._logoCancelToken;
        if (logoCancelToken != null && (logoCancelToken.IsCancellationRequested || logoCancelToken.Token == ct))
        {
          logoCancelToken.Dispose();
          this._logoCancelToken = null;
        }
      }
    }

    #endregion

    #region Tracks

    /// <summary>
    /// Rebuilds the video, audio and subtitle menus from _player.TrackList on the UI thread,
    /// clearing them first. A menu is filled and enabled only when its type has more than one
    /// track. With one track or none it stays empty and disabled. Each entry's key becomes the
    /// header, and the entry whose value equals the player's current track is checked.
    /// </summary>
    private async void LoadAllTracks()
    {
      await DispatcherHelper.RunAsyncOnUI(() =>
      {
        this.TrackInfoClear();

        var data = this._player.TrackList;
        if (data != null && data.Count > 0)
        {
          if (data.TryGetValue(TrackType.Video, out var temp) && temp != null && temp.Count > 1)
          {
            var trackId = this._player.VideoTrack;
            temp.ForEach(x =>
            {
              // Entries with an empty key get no menu item.
              if (x.Key.IsEmpty() == false)
              {
                var item = new MenuItem() { Header = x.Key };
                if (trackId.EqualsFast(x.Value))
                {
                  item.IsChecked = true;
                }
                item.Click += this.VideoTrack_Click;
                this.VideoTrackMenu.Items.Add(item);
              }
            });

            this.VideoTrackMenu.IsEnabled = true;
          }

          if (data.TryGetValue(TrackType.Audio, out temp) && temp != null && temp.Count > 1)
          {
            var trackId = this._player.AudioTrack;
            temp.ForEach(x =>
            {
              if (x.Key.IsNotEmpty())
              {
                var item = new MenuItem() { Header = x.Key };
                if (trackId.EqualsFast(x.Value))
                {
                  item.IsChecked = true;
                }
                item.Click += this.AudioTrack_Click;
                this.AudioTrackMenu.Items.Add(item);
              }
            });

            this.AudioTrackMenu.IsEnabled = true;
          }

          if (data.TryGetValue(TrackType.Subtitle, out temp) && temp != null && temp.Count > 1)
          {
            var trackId = this._player.SubtitleTrack;
            temp.ForEach(x =>
            {
              if (x.Key.IsNotEmpty())
              {
                var item = new MenuItem() { Header = x.Key };
                if (trackId.EqualsFast(x.Value))
                {
                  item.IsChecked = true;
                }
                item.Click += this.SubTrack_Click;
                this.SubTrackMenu.Items.Add(item);
              }
            });

            this.SubTrackMenu.IsEnabled = true;
          }
        }
      }).ConfigureAwait(false);
    }

    /// <summary>
    /// Ignores a click on the already-checked item. It then checks only the items whose header
    /// matches and sends that header string to the player as the track.
    /// </summary>
    private void VideoTrack_Click(object sender, RoutedEventArgs e)
    {
      var item = (MenuItem)sender;
      if (item == null || item.IsChecked)
      {
        return;
      }

      var trackId = (string)item.Header;

      this.VideoTrackMenu.Items.ForEachEnumerable(x =>
      {
        if (x is MenuItem mnu)
        {
          mnu.IsChecked = ((string)mnu.Header).EqualsFast(trackId);
        }
      });

      this._player.VideoTrack = trackId;
    }

    /// <summary>
    /// Works like VideoTrack_Click, applied to the audio menu and the player's AudioTrack.
    /// </summary>
    private void AudioTrack_Click(object sender, RoutedEventArgs e)
    {
      var item = (MenuItem)sender;
      if (item == null || item.IsChecked)
      {
        return;
      }

      var trackId = (string)item.Header;

      this.AudioTrackMenu.Items.ForEachEnumerable(x =>
      {
        if (x is MenuItem mnu)
        {
          mnu.IsChecked = ((string)mnu.Header).EqualsFast(trackId);
        }
      });

      this._player.AudioTrack = trackId;
    }

    /// <summary>
    /// Works like VideoTrack_Click, applied to the subtitle menu and the player's SubtitleTrack.
    /// </summary>
    private void SubTrack_Click(object sender, RoutedEventArgs e)
    {
      var item = (MenuItem)sender;
      if (item == null || item.IsChecked)
      {
        return;
      }

      var trackId = (string)item.Header;

      this.SubTrackMenu.Items.ForEachEnumerable(x =>
      {
        if (x is MenuItem mnu)
        {
          mnu.IsChecked = ((string)mnu.Header).EqualsFast(trackId);
        }
      });

      this._player.SubtitleTrack = trackId;
    }

    /// <summary>
    /// Matches items by Uid rather than header. The device is saved to ConfigMng before it is
    /// applied to the player, so the choice persists.
    /// </summary>
    private void AudioDevice_Click(object sender, RoutedEventArgs e)
    {
      var item = (MenuItem)sender;
      if (item == null || item.IsChecked)
      {
        return;
      }

      var device = item.Uid;

      this.AudioDeviceMenu.Items.ForEachEnumerable(x =>
      {
        if (x is MenuItem mnu)
        {
          mnu.IsChecked = mnu.Uid.EqualsFast(device);
        }
      });

      ConfigMng.Instance.AudioDevice = device;
      this._player.AudioDevice = device;
    }

    /// <summary>
    /// Detaches each Click handler before clearing, so removed items no longer call into the page.
    /// A menu that is already empty is skipped and keeps its IsEnabled state.
    /// </summary>
    private void TrackInfoClear()
    {
      var count = this.VideoTrackMenu.Items.Count;
      if (count > 0)
      {
        for (int i = 0; i < count; i++)
        {
          if (this.VideoTrackMenu.Items[i] is MenuItem mnu)
          {
            mnu.Click -= this.VideoTrack_Click;
          }
        }

        this.VideoTrackMenu.Items.Clear();
        this.VideoTrackMenu.IsEnabled = false;
      }

      count = this.AudioTrackMenu.Items.Count;
      if (count > 0)
      {
        for (int i = 0; i < count; i++)
        {
          if (this.AudioTrackMenu.Items[i] is MenuItem mnu)
          {
            mnu.Click -= this.AudioTrack_Click;
          }
        }

        this.AudioTrackMenu.Items.Clear();
        this.AudioTrackMenu.IsEnabled = false;
      }

      count = this.SubTrackMenu.Items.Count;
      if (count > 0)
      {
        for (int i = 0; i < count; i++)
        {
          if (this.SubTrackMenu.Items[i] is MenuItem mnu)
          {
            mnu.Click -= this.SubTrack_Click;
          }
        }

        this.SubTrackMenu.Items.Clear();
        this.SubTrackMenu.IsEnabled = false;
      }
    }

    #endregion

    #endregion

    #region Player events

    /// <summary>
    /// The player is reset only when no URL is being opened. The repeat mode is applied in either
    /// case, after a 250 ms pause. One replays CurrentEntry when there is one, Shuffle picks
    /// another entry, and All disables subtitle download and moves to the next entry.
    /// </summary>
    private async void PlayerOnMediaFinished(object sender, EventArgs e)
    {
      if (this.IsOpeningUrl == false)
      {
        this._positionUpdate?.Stop();

        await DispatcherHelper.RunAsyncOnUI(() =>
        {
          this.FullChannelName.Text = string.Empty;
          this.NotificationMessage = this._playbackFinishedString;
          Log.Write("Player – Playback finished.");
          this.ResetPlayer();
        });
      }

      if (this.IsRepeatEnabled)
      {
        switch (this.RepeatMode)
        {
          case RepeatMethod.One:
            if (this.CurrentEntry != null)
            {
              await Task.Delay(250);
              await DispatcherHelper.RunAsyncOnUI(() =>
              {
                this.PlayAsync(this.CurrentEntry);
                this.NotificationMessage = this._repeatOneString;
              });
            }
            break;
          case RepeatMethod.Shuffle:
            await Task.Delay(250);
            await DispatcherHelper.RunAsyncOnUI(() =>
            {
              this.ShuffleCurrent(true);
              this.NotificationMessage = this._shuffleString;
            });
            break;
          case RepeatMethod.All:
            await Task.Delay(250);
            await DispatcherHelper.RunAsyncOnUI(() =>
            {
              this.ItemSubDownload.IsEnabled = false;
              this.MoveCurrent(true);
              this.NotificationMessage = this._repeatAllString;
            });
            break;
        }
      }
    }

    /// <summary>
    /// Mirrors PlayerOnMediaFinished, but shows and logs the player's error text instead of the
    /// finished message.
    /// </summary>
    private async void PlayerOnMediaError(object sender, MpvErrorEventArgs e)
    {
      if (this.IsOpeningUrl == false)
      {
        this._positionUpdate?.Stop();

        await DispatcherHelper.RunAsyncOnUI(() =>
        {
          this.NotificationMessage = e.Text;
          Log.Write("Player – Error\r\n\"" + e.Text + "\"");
          this.FullChannelName.Text = string.Empty;
          this.ResetPlayer();
        });
      }

      if (this.IsRepeatEnabled)
      {
        switch (this.RepeatMode)
        {
          case RepeatMethod.One:
            if (this.CurrentEntry != null)
            {
              await Task.Delay(250);
              await DispatcherHelper.RunAsyncOnUI(() =>
              {
                this.PlayAsync(this.CurrentEntry);
                this.NotificationMessage = this._repeatOneString;
              });
            }
            break;
          case RepeatMethod.Shuffle:
            await Task.Delay(250);
            await DispatcherHelper.RunAsyncOnUI(() =>
            {
              this.ShuffleCurrent(true);
              this.NotificationMessage = this._shuffleString;
            });
            break;
          case RepeatMethod.All:
            await Task.Delay(250);
            await DispatcherHelper.RunAsyncOnUI(() =>
            {
              this.ItemSubDownload.IsEnabled = false;
              this.MoveCurrent(true);
              this.NotificationMessage = this._repeatAllString;
            });
            break;
        }
      }
    }

    /// <summary>
    /// Enables the media menus and shows any pending EPG notification. For radio, the stream's
    /// media title replaces the entry title and a clone is written back to _liveCollectionEntry at
    /// Index - 1, so Index counts from 1. Any subtitle file attached to the entry is loaded.
    /// </summary>
    private async void PlayerOnMediaLoaded(object sender, EventArgs e)
    {
      await DispatcherHelper.RunAsyncOnUI(() =>
      {
        this._player.HideLogo();
        this.ItemSubDownload.IsEnabled = true;
        this.MenuRecording.IsEnabled = true;
        this.AspectMenu.IsEnabled = true;
        this.CropMenu.IsEnabled = true;
        this.MediaLoadedVisibility = Visibility.Visible;

        if (this._epgItemTemp != null)
        {
          this.EpgNotification = this._epgItemTemp;
        }

        if (this.CurrentEntry != null)
        {
          if (this.CurrentEntry.UrlType == UrlTypeEnum.Radio)
          {
            this.CurrentEntry.Title = this._player.MediaTitle;
            this.FullChannelName.Text = this._player.MediaTitle;
            this._liveCollectionEntry.ReplaceAt(this.CurrentEntry.Index - 1, this.CurrentEntry.Clone());
          }

          if (!this.CurrentEntry.SubtitlePath.IsEmpty())
          {
            this._player.AddSubtitle(this.CurrentEntry.SubtitlePath);
          }
        }

        this.NotificationMessage = this._playerPlayingString + " " + this._player.MediaTitle;
        Log.Write("Player – Opening \"" + this._player.MediaTitle + "\"\r\n\"" + this._player.CurrentUrl + "\"");
      });

      // Repeat is enabled only once media has loaded, and the position timer and track menus start
      // after the UI block completes.
      this.IsRepeatEnabled = true;
      this._positionUpdate?.Start();

      this.LoadAllTracks();
    }

    #endregion

    #region Timer events

    /// <summary>
    /// IsBuffering follows the player's cache-pause state. It is cleared only when it is currently
    /// set. Duration and position are seconds and are formatted into the time labels.
    /// </summary>
    private void PositionUpdateOnTick(object sender, EventArgs e)
    {
      DispatcherHelper.InvokeOnUI(() =>
      {
        if (this._player.IsPausedForCache)
        {
          this.IsBuffering = true;
        }
        else if (this.IsBuffering)
        {
          this.IsBuffering = false;
        }

        this.DurationPlayer = this._player.Duration;
        this.PositionPlayer = this._player.Position;
        this.DurationTime = FormatTimeHelper.ConvertSecToTime(this.DurationPlayer);
        this.PositionTime = FormatTimeHelper.ConvertSecToTime(this.PositionPlayer);
      });
    }

    /// <summary>
    /// Shows stream info while media is loaded. Once it is not, the timer stops itself and the
    /// on-screen text is cleared.
    /// </summary>
    private void StreamInfoTimerOnTick(object sender, EventArgs e)
    {
      DispatcherHelper.CheckInvokeOnUI(() =>
      {
        if (this._player.IsMediaLoaded)
        {
          this._player.ShowInfo();
        }
        else
        {
          this._streamInfoTimer.Stop();
          this._player.ShowText(string.Empty, "100");
        }
      });
    }

    #endregion

    #region Other events

    /// <summary>
    /// Restarts the position timer. The notification appears only when the toggle was off, so a
    /// resume while already playing stays silent.
    /// </summary>
    private void PlayerOnMediaResumed(object sender, EventArgs e)
    {
      this._positionUpdate?.Start();

      DispatcherHelper.CheckBeginInvokeOnUI(() =>
      {
        if (this.ToggleIsPlaying == false)
        {
          this.ToggleIsPlaying = true;
          this.NotificationMessage = this._playerPlaybackResumedString;
        }
      });
    }

    /// <summary>
    /// Stops the position timer. The notification appears only when the toggle was on, so repeated
    /// pause events show one message.
    /// </summary>
    private void PlayerOnMediaPaused(object sender, EventArgs e)
    {
      this._positionUpdate?.Stop();

      DispatcherHelper.CheckBeginInvokeOnUI(() =>
      {
        if (this.ToggleIsPlaying == true)
        {
          this.ToggleIsPlaying = false;
          this.NotificationMessage = this._playerPlaybackPausedString;
        }
      });
    }

    #endregion

    #endregion
  }
}
