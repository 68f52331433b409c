/*
 * Handles the player page's menu and button actions: it plays a link taken from the clipboard,
 * copies the current link, switches crop, aspect ratio and deinterlacing, places the on-screen
 * clock, and shows account status. The handlers share the `_player` instance, report each result
 * by setting `NotificationMessage`, and store the user's choices in
 * `AppSettings.ConfigMng.Instance` so the menus and the config stay in step. `ResetPlayer` returns
 * the page to its idle, logo-only state between streams. `Return` is the one-time teardown: it
 * stops the timers, detaches the player events, quits the player and clears the cached data, and
 * it also saves the config and unhooks UI handlers unless it is called for a close.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using iptv;
using iptv.Models;
using iptv.Xtream;
using iptv.Xtream.Entities;
using BelreRen.Controls.Clock;
using BelreRen.Controls.Epg;
using BelreRen.Events;
using BelreRen.Extensions;
using BelreRen.Language;
using libmpv;
using libmpv.Collections;
using libmpv.Extensions;
using libmpv.Player;

namespace BelreRen.Pages.VideoPlayer;

public partial class LocalPlayer : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Repeat modes for playback; `Return` sets `RepeatMode` back to `Off` as part of clearing
    /// playback state.
    /// </summary>
    private enum RepeatMethod
    {
        Off,
        One,
        Shuffle,
        All
    }

    private void PlayClipboard(string file)
    {
        // The entry's title comes from the link's file name, while `Url` keeps the full link for
        // playback.
        var filename = file.SafeFileName();
        var logoSize = AppSettings.ConfigMng.Instance.LogoSize;
        var visibility = !IsLogoEnabled ? Visibility.Collapsed : Visibility.Visible;
        // New entries are numbered after the existing live entries, so a list holding 5 entries
        // gives this one Index 6.
        var index = _liveCollectionEntry.Count + 1;
        var entry = new M3UEntry
        {
            Index = index,
            Title = filename,
            Url = file,
            LogoUrl = null,
            LogoSize = logoSize,
            Logo = _notAvailableBitmapLogo,
            LogoVisible = visibility,
            Id = null,
            Series = null,
            StreamType = null,
            Protocol = null,
            IsSeries = null,
            UseHttpTmpLink = 0,
            HasFiles = 0,
            Description = null,
            SubtitlePath = null,
            UserAgent = null,
            Referrer = null,
            GenreId = null,
            UrlType = UrlTypeEnum.File,
            FavoriteVisibility = Visibility.Hidden,
            IsFavorite = false
        };
        // A failure to add the entry to the list is ignored, so playback still starts even when
        // the list is not updated.
        try
        {
            _liveCollectionEntry.Add(entry.Clone());
        }
        catch { /* ignore */ }

        // A separate clone goes to playback, apart from the one added to the list; PlayAsync is
        // async void, so the handler returns at once.
        PlayAsync(entry.Clone());
    }
    private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
    {
        var playerCurrentPlayingUrl = _player.CurrentUrl;
        // With nothing playing there is no link to copy, so the handler ends without a message.
        if (playerCurrentPlayingUrl.IsEmpty())
            return;

        try
        {
            // The confirmation appears only when `SetText` reports success; a false result ends
            // the handler without a message, and any exception is shown to the user as the error
            // text.
            if (ClipboardEx.SetText(playerCurrentPlayingUrl))
            {
                var notificationMessage = LanguageManager.GetLanguageValue("PlayerCopiedClipboardString");
                NotificationMessage = notificationMessage;
            }
        }
        catch (Exception ex)
        {
            NotificationMessage = $"Error: {ex.Message}";
        }
    }

    private void VideoCropping_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not MenuItem menuItem)
            return;

        // The header text is used only for display and for matching the check marks, while the
        // item's `Uid` is the value passed to the player as the crop setting.
        var src = menuItem.Header.ToString();
        _player.CropVideo = menuItem.Uid;
        NotificationMessage = $"{_playerCropVideo}: {src}";
        VideoCropMenu(src);
        AppSettings.Log.Write($"Player – VideoCrop {src}.");
    }

    private void Deinterlace_Click(object sender, RoutedEventArgs e)
    {
        // The new state is the inverse of the player's current flag, and it is then copied to the
        // player, the menu check mark and the config so that all three agree.
        var deinterlace = !_player.IsDeinterlace;
        _player.IsDeinterlace = deinterlace;
        DeinterlaceMenu.IsChecked = deinterlace;
        AppSettings.ConfigMng.Instance.Deinterlace = deinterlace;
        var dValue = deinterlace ? LanguageManager.GetLanguageValue("YesString") : LanguageManager.GetLanguageValue("NoString");
        NotificationMessage = $"{_playerDeinterlace} {dValue}";
    }

    private void AspectRatio_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not MenuItem menuItem)
            return;

        var aspectRatio = menuItem.Header.ToString();
        // A blank header stands for the default entry, so it is replaced by
        // `_contextMenuAspectDefault` before it reaches the player.
        if (aspectRatio.IsEmpty())
            aspectRatio = _contextMenuAspectDefault;

        ResetAspectMenu();
        _player.AspectRatio = aspectRatio;

        // The config stores the position of the clicked menu item rather than its text, and
        // `CycleAspectRatio_Click` reads it back as its starting point.
        var index = AspectMenu.Items.IndexOf(menuItem);
        AppSettings.ConfigMng.Instance.AspectRatio = index;
        ((MenuItem)AspectMenu.Items[index]).IsChecked = true;
        NotificationMessage = $"{_playerAspectRatioString}: {aspectRatio}";
        AppSettings.Log.Write($"Player – AspectRatio {aspectRatio}.");
    }

    private void CycleAspectRatio_Click(object sender, RoutedEventArgs e)
    {
        var index = AppSettings.ConfigMng.Instance.AspectRatio;
        // Cycling moves only through the items before the last three; reaching that limit wraps
        // back to item 0. With 10 items, index 6 moves to 7, and index 7 fails the `< 7` test and
        // wraps to 0.
        if (index >= 0 && index < AspectMenu.Items.Count - 3)
        {
            ResetAspectMenu();
            // The stored index is incremented here, so the new position is both the item that gets
            // checked and the value written back to the config.
            if (AspectMenu.Items[++index] is not MenuItem mNextMenuItem)
                return;

            var mNextAspectRatio = mNextMenuItem.Header.ToString();
            if (mNextAspectRatio.IsEmpty())
                mNextAspectRatio = _contextMenuAspectDefault;

            AppSettings.ConfigMng.Instance.AspectRatio = index;
            _player.AspectRatio = mNextAspectRatio;
            mNextMenuItem.IsChecked = true;
            NotificationMessage = $"{_playerAspectRatioString}: {mNextAspectRatio}";
            AppSettings.Log.Write($"Player – AspectRatio {mNextAspectRatio}.");
        }
        else
        {
            // Wrap-around case: item 0 becomes the selection, and a blank header there again means
            // the default ratio.
            if (AspectMenu.Items[0] is not MenuItem mDefMenuItem)
                return;

            var mDefAspectRatio = mDefMenuItem.Header.ToString();
            if (mDefAspectRatio.IsEmpty())
                mDefAspectRatio = _contextMenuAspectDefault;

            ResetAspectMenu();
            AppSettings.ConfigMng.Instance.AspectRatio = 0;
            _player.AspectRatio = mDefAspectRatio;
            ((MenuItem)AspectMenu.Items[0]).IsChecked = true;
            NotificationMessage = $"{_playerAspectRatioString}: {mDefAspectRatio}";
            AppSettings.Log.Write($"Player – AspectRatio {mDefAspectRatio}.");
        }
    }

    private void DClockMenu_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not MenuItem menuItem)
            return;

        // The item's `Uid` selects the corner: 0 top right, 1 bottom right, 2 top left and 3
        // bottom left. Value 4 toggles the clock through `DigitalClockButton_Click` instead of
        // moving it.
        var align = menuItem.Uid.ParseInt();

        switch (align)
        {
            case 0:
                DigClock.HorizontalAlignment = HorizontalAlignment.Right;
                DigClock.VerticalAlignment = VerticalAlignment.Top;
                DigClock.Margin = new Thickness(0, 50, 50, 0);
                break;
            case 1:
                DigClock.HorizontalAlignment = HorizontalAlignment.Right;
                DigClock.VerticalAlignment = VerticalAlignment.Bottom;
                DigClock.Margin = new Thickness(0, 0, 50, 110);
                break;
            case 2:
                DigClock.HorizontalAlignment = HorizontalAlignment.Left;
                DigClock.VerticalAlignment = VerticalAlignment.Top;
                DigClock.Margin = new Thickness(50, 50, 0, 0);
                break;
            case 3:
                DigClock.HorizontalAlignment = HorizontalAlignment.Left;
                DigClock.VerticalAlignment = VerticalAlignment.Bottom;
                DigClock.Margin = new Thickness(50, 0, 0, 110);
                break;
            case 4:
                // The toggle handler is called directly with a null sender and a fresh event args
                // object.
                DigitalClockButton_Click(null, new RoutedEventArgs());
                break;
        }

        var prevAlign = AppSettings.ConfigMng.Instance.DigitalClockAlignment;
        // The check mark moves from the old corner item to the new one only when both values are
        // corner positions (below 4), because only those map to position items in the clock's
        // context menu.
        if (DigClock.ContextMenu != null && prevAlign < 4 && align < 4)
        {
            ((MenuItem)DigClock.ContextMenu.Items[prevAlign]).IsChecked = false;
            ((MenuItem)DigClock.ContextMenu.Items[align]).IsChecked = true;
        }
        // The new value is always stored, including 4, so the next call reads it as the previous
        // alignment.
        AppSettings.ConfigMng.Instance.DigitalClockAlignment = align;
    }

    private void VideoCropMenu(string src)
    {
        try
        {
            // The loop starts at index 1, so the first crop item's check state is left as it is,
            // and each later item is checked only if its header matches `src`.
            for (var i = 1; i < CropMenu.Items.Count; ++i)
            {
                if (CropMenu.Items[i] is not MenuItem menuItem)
                    continue;

                var header = menuItem.Header.ToString();
                menuItem.IsChecked = header.EqualsFast(src);
            }
        }
        catch { /* ignore */ }
    }

    private void ResetAspectMenu()
    {
        try
        {
            // Unchecks every aspect item; the callers then check the new selection after this
            // runs.
            for (var i = 0; i < AspectMenu.Items.Count; ++i)
            {
                if (AspectMenu.Items[i] is not MenuItem menuItem)
                    continue;

                menuItem.IsChecked = false;
            }
        }
        catch { /* ignore */ }
    }

    private void ResetPlayer()
    {
        // The stream-info overlay is removed only if its timer was running, by stopping the timer
        // and replacing the on-screen text with an empty string.
        if (_streamInfoTimer != null && _streamInfoTimer.IsEnabled)
        {
            _streamInfoTimer.Stop();
            _player.ShowText(string.Empty, "100");
        }
        ItemSubDownload.IsEnabled = false;
        AspectMenu.IsEnabled = false;
        CropMenu.IsEnabled = false;
        IsBuffering = false;
        EpgNotification = null;
        LogoImg.Visibility = Visibility.Hidden;
        LogoImg.Source = null;
        // The "Playback stopped" log line is written only when the position timer was active, so a
        // reset while idle adds no entry.
        if (_positionUpdate != null && _positionUpdate.IsEnabled)
        {
            _positionUpdate.Stop();
            AppSettings.Log.Write("Player – Playback stopped.");
        }

        _player.Stop();
        // The logo area is sized from the main window minus fixed offsets; a 1280×720 window gives
        // a 1276×684 player.
        _logoWidth = AppSettings.Main.Width - 4;
        _logoHeight = AppSettings.Main.Height - 36;
        _player.Width = (int)_logoWidth;
        _player.Height = (int)_logoHeight;
        _player.ShowLogo();

        RecRemaining.Visibility = Visibility.Hidden;
        TrackInfoClear();
        ToggleIsPlaying = false;
        VideoSlider.Value = 0;
        VideoSlider.Maximum = 100;
        MediaLoadedVisibility = Visibility.Collapsed;
        MenuRecording.IsEnabled = false;
        RecStart.IsChecked = false;
        // If looking up the brush resource throws, the record icon falls back to light gray.
        try
        {
            RecPath.Fill = this.GetStoryboardResource<Brush>("IconBackgroundBrushKey");
        }
        catch
        {
            RecPath.Fill = Brushes.LightGray;
        }
        DurationTime = "00:00:00";
        PositionTime = "00:00:00";
    }

    private void Return(bool isClose)
    {
        // The `_isReturn` flag makes the teardown run at most once, so repeated calls return at
        // once.
        if (_isReturn)
            return;

        _isReturn = true;

        // Each cleanup stage has its own try block, so a failure in one stage does not stop the
        // later stages from running.
        try
        {
            _clockTimer?.Stop();
            _contentUpdate?.Stop();
            _positionUpdate?.Stop();
            _mouseMoveTimer?.Stop();
            _streamInfoTimer?.Stop();
        }
        catch { /* ignore */ }

        try
        {
            if (_player != null)
            {
                _player.Stop();
                _player.Command("loadfile", "null", "replace");

                // The player events are detached only if `IsInstallEvent` shows they were
                // attached; the flag is then cleared so they are not removed twice.
                if (IsInstallEvent)
                {
                    _player.MediaPaused -= PlayerOnMediaPaused;
                    _player.MediaResumed -= PlayerOnMediaResumed;
                    _player.MediaLoaded -= PlayerOnMediaLoaded;
                    _player.MediaFinished -= PlayerOnMediaFinished;
                    _player.MediaError -= PlayerOnMediaError;
                    IsInstallEvent = false;
                }

                // `Quit` comes last, after the stop, the replacement load and the event removal
                // have been done on the player.
                _player.Quit();
            }
        }
        catch { /* ignore */ }

        try
        {
            LogoImg.Visibility = Visibility.Hidden;
            LogoImg.Source = null;
        }
        catch { /* ignore */ }

        try
        {
            _liveDict?.Clear();
            _vodDict?.Clear();
            _seriesDict?.Clear();
            _seriesCategoryDict?.Clear();
            _epgDictionary?.Clear();

            IsBuffering = false;
            EpgNotification = null;
            // Each token source is cancelled, so pending loads stop, then disposed and set to
            // null, so later code sees no token left.
            _playCancelToken?.Cancel();
            _playCancelToken?.Dispose();
            _playCancelToken = null;
            _magCancelToken?.Cancel();
            _magCancelToken?.Dispose();
            _magCancelToken = null;
            _logoCancelToken?.Cancel();
            _logoCancelToken?.Dispose();
            _logoCancelToken = null;
        }
        catch { /* ignore */ }

        RecallEntry = null;
        CurrentEntry = null;

        // When the page is closing, the teardown stops here, which skips saving the config,
        // unhooking the UI handlers and refreshing the library.
        if (isClose)
            return;

        try
        {
            AppSettings.ConfigMng.SaveConfig();

            if (Videoview != null)
            {
                Videoview.MediaMouseWheel -= VideoviewOnVideoMouseWheel;
                Videoview.MediaPreviewKeyDown -= PlayerPage_PreviewKeyDown;
            }
            
            ToggleIsPlaying = false;
            DurationTime = "00:00:00";
            PositionTime = "00:00:00";
            IsRepeatEnabled = false;
            RepeatMode = RepeatMethod.Off;
            CurrentEntry = null;
            AppSettings.TotalChannels = 0;
            AppSettings.Log.Write("Player – Exiting.");

            // The grid double-click and key handlers are removed so the grids no longer route
            // input to this page.
            LiveDataGrid.PreviewMouseDoubleClick -= LiveDataGrid_PreviewMouseDoubleClick;
            VodDataGrid.PreviewMouseDoubleClick -= VodDataGrid_PreviewMouseDoubleClick;
            SeriesDataGrid.PreviewMouseDoubleClick -= SeriesDataGrid_PreviewMouseDoubleClick;
            FavoriteDataGrid.PreviewMouseDoubleClick -= FavoriteDataGrid_PreviewMouseDoubleClick;
            LiveDataGrid.PreviewKeyDown -= PlayerPage_PreviewKeyDown;
            VodDataGrid.PreviewKeyDown -= PlayerPage_PreviewKeyDown;
            SeriesDataGrid.PreviewKeyDown -= PlayerPage_PreviewKeyDown;
            FavoriteDataGrid.PreviewKeyDown -= PlayerPage_PreviewKeyDown;

            EpgTimeTableView.SelectedItem -= EpgTimeTableView_OnSelectedItem;
            EpgTimeTableView.CancelClick -= CancelTimeTable_OnClick;

            RecRemaining.Visibility = Visibility.Hidden;
            MediaLoadedVisibility = Visibility.Collapsed;
            VideoSlider.Value = 0;
            VideoSlider.Maximum = 100;
            MenuRecording.IsEnabled = false;
            RecStart.IsChecked = false;
        }
        catch { /* ignore */ }

        // This runs only on the non-closing path, after all the player and UI state has been
        // cleared.
        Library.Library.TryRefresh();
    }

    private void UIElement_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Any mouse press on the element sends keyboard focus back to the video view, so the
        // player's key handling keeps working.
        _ = Videoview.Focus();
    }

    private async void UserInfoButton_Click(object sender, RoutedEventArgs e)
    {
        // `IsUserInfoOpen` blocks a second request while the first is still awaiting the network;
        // it is cleared at the end of every path.
        if (IsUserInfoOpen)
            return;

        IsUserInfoOpen = true;
        // The live account query runs only when a link is playing and it has no ".m3u" in it;
        // otherwise the cached `AccountInfo` is used.
        if (_player.CurrentUrl.IsNotEmpty() && _player.CurrentUrl.FastIndexOfString(".m3u") == -1)
        {
            var extInfo = await StalkerPortalApi.Instance.GetUserInfoAsync(_player.CurrentUrl, CancellationToken.None);
            if (extInfo != null)
            {
                // A numeric expiry is treated as a Unix timestamp. A positive value such as
                // 1700000000 becomes a formatted date, zero falls back to the cached expiry or
                // "N/A", and a non-numeric value always shows "N/A".
                if (extInfo.exp_date.IsDigit())
                {
                    var unix = extInfo.exp_date.ParseLong();
                    if (unix > 0)
                    {
                        extInfo.exp_date = unix.ParseUnixTimestampToString();
                    }
                    else
                    {
                        extInfo.exp_date = AccountInfo != null && AccountInfo.exp_date.IsNotEmpty() ? AccountInfo.exp_date : "N/A";
                    }
                }
                else
                {
                    extInfo.exp_date = "N/A";
                }

                NotificationMessage = $"Status: {extInfo.status}\nExpiry Date: {extInfo.exp_date}\nMax connections: {extInfo.max_connections}\nActive connections: {extInfo.active_cons}";
            }
            else if (AccountInfo != null && AccountInfo.exp_date.IsNotEmpty())
            {
                // When the reload button is visible, only the expiry date is shown instead of the
                // full status block.
                var message = ReloadAccountButton.Visibility != Visibility.Visible
                    ? $"Status: {AccountInfo.status}\nExpiry Date: {AccountInfo.exp_date}\nMax connections: {AccountInfo.max_connections}\nActive connections: {AccountInfo.active_cons}"
                    : $"Expiry Date: {AccountInfo.exp_date}";

                NotificationMessage = message;
            }
        }
        else if (AccountInfo != null && AccountInfo.exp_date.IsNotEmpty())
        {
            var message = ReloadAccountButton.Visibility != Visibility.Visible
                ? $"Status: {AccountInfo.status}\nExpiry Date: {AccountInfo.exp_date}\nMax connections: {AccountInfo.max_connections}\nActive connections: {AccountInfo.active_cons}"
                : $"Expiry Date: {AccountInfo.exp_date}";

            NotificationMessage = message;
        }
        IsUserInfoOpen = false;
    }
}
