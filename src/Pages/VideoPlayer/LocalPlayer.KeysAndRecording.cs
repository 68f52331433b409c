/*
 * Handles the player page's keyboard shortcuts and the click handlers they reach, turning key
 * presses and button clicks into calls on the shared _player object and into messages in
 * NotificationMessage. Picture settings changed from the keyboard are written back to
 * ConfigMng.Instance. Zoom is kept in the _videoZoom field and pushed to the player on each
 * change. Recording runs from a schedule: OkRecButton_OnClick registers start and end times with
 * SchedulerService and starts _recTimer, and each tick of that timer asks SchedulerService what is
 * due and starts or stops recording on the UI thread. Snapshots, subtitle files and repeat mode
 * are handled by smaller standalone handlers.
 */
#nullable enable
using iptv.Models;
using libmpv.Extensions;
using libmpv.Player;
using static BelreRen.AppSettings;
using BelreRen.Controls;
using BelreRen.Helpers;
using BelreRen.Language;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using BelreRen.Extensions;
using BelreRen.Scheduling;
namespace BelreRen.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page
    {
        #region Events
        /// <summary>
        /// Runs on the preview (tunnelling) pass, so the page sees keys before its child controls
        /// such as the grids do. It is async void because the arrow-key seeks await the player; at
        /// that await control returns to the dispatcher, and the rest of that case finishes later.
        /// Keys held with Ctrl go to the first switch and all others to the second. Every matched
        /// case in both switches sets e.Handled.
        /// </summary>
        private async void PlayerPage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed into a text box or masked password box are left alone, so text entry
            // receives ordinary letters, digits and arrows instead of triggering shortcuts.
            if (e.OriginalSource is TextBox || e.OriginalSource is libthemes.Controls.MaskedPasswordBox)
            {
                return;
            }

            try
            {
                // Makes the page its own focus scope and focuses it, pulling focus back from
                // whatever control had it. Any exception from the focus manager is swallowed so
                // the shortcut below still runs.
                FocusManager.SetIsFocusScope(this, true);
                FocusManager.SetFocusedElement(this, this);
            }
            catch
            {
            }

            // The bitwise test is true whenever Control is among the held modifiers, so
            // Ctrl+Shift+Z also lands in this switch. Keys with no case here are ignored and left
            // unhandled.
            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
            {
                switch (e.Key)
                {
                    // The video track menu's IsEnabled state acts as the guard for video actions.
                    // When it is off, the key is still marked handled but nothing happens.
                    case Key.A:
                        if (VideoTrackMenu.IsEnabled)
                        { CycleAspectRatio_Click(null, new RoutedEventArgs()); }
                        e.Handled = true;
                        break;

                    case Key.C:
                        if (ItemCopyToClipboard.IsEnabled)
                        { CopyToClipboard_Click(null, new RoutedEventArgs()); }
                        e.Handled = true;
                        break;

                    // Ctrl+B, O, U, S, K and D call their click handlers directly with a null
                    // sender and a fresh RoutedEventArgs, so those handlers must not depend on the
                    // sender.
                    case Key.B:
                        BackAccounts_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;

                    case Key.O:
                        OpenFile_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;

                    case Key.U:
                        OpenClipboard_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;

                    case Key.S:
                        OnOpenSubtitleClick(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;

                    case Key.K:
                        InfoKeyboardControl_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;

                    case Key.D:
                        SubDownload_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;

                    // Acts on the current item of the Live or Favorite list only when that tab is
                    // selected and its grid has rows. In the other tabs the key is consumed with
                    // no effect.
                    case Key.F:
                        if (LiveTabItem.IsSelected)
                        {
                            if (LiveDataGrid.Items.Count > 0)
                            {
                                if (LiveSourceCollectionView.CurrentItem is M3UEntry source)
                                {
                                    FavoriteClick(source);
                                }
                            }
                        }
                        else if (FavoriteTabItem.IsSelected)
                        {
                            if (FavoriteDataGrid.Items.Count > 0)
                            {
                                if (FavoriteSourceCollectionView.CurrentItem is M3UEntry source)
                                {
                                    FavoriteClick(source);
                                }
                            }
                        }
                        e.Handled = true;
                        break;

                    // Zoom steps by 0.01 and is tracked in _videoZoom rather than read back from
                    // the player. The two-section format prints a sign on both sides of zero, so
                    // one press from 0 shows -0.010. Its decimal mark follows the current culture.
                    case Key.Z:
                        if (VideoTrackMenu.IsEnabled && _player.IsMediaLoaded)
                        {
                            _videoZoom -= 0.01;
                            _player.VideoZoom = _videoZoom;
                            NotificationMessage = _playerVideoZoom + " " + string.Format("{0:+0.000;-0.000}", _videoZoom);
                        }
                        e.Handled = true;
                        break;

                    // Font size stays within 0 to 100 because the bound is tested before each
                    // step: 99 can step to 100, but 100 cannot go further.
                    case Key.Add:
                        if (_player.IsMediaLoaded && _player.SubFontSize < 100)
                        {
                            _player.SubFontSize++;
                            NotificationMessage = _playerSubtitleFontSizeString + " " + _player.SubFontSize;
                        }
                        e.Handled = true;
                        break;

                    // Mirrors the increase: 1 can step to 0, and 0 is the floor.
                    case Key.Subtract:
                        if (_player.IsMediaLoaded && _player.SubFontSize > 0)
                        {
                            _player.SubFontSize--;
                            NotificationMessage = _playerSubtitleFontSizeString + " " + _player.SubFontSize;
                        }
                        e.Handled = true;
                        break;

                    // Ctrl+Up lowers SubPos and Ctrl+Down raises it. Both stay within 0 to 100
                    // because each is tested before the step.
                    case Key.Up:
                        if (_player.IsMediaLoaded && _player.SubPos > 0)
                        {
                            _player.SubPos--;
                            NotificationMessage = _playerSubtitlePositionString + " " + _player.SubPos;
                        }
                        e.Handled = true;
                        break;

                    case Key.Down:
                        if (_player.IsMediaLoaded && _player.SubPos < 100)
                        {
                            _player.SubPos++;
                            NotificationMessage = _playerSubtitlePositionString + " " + _player.SubPos;
                        }
                        e.Handled = true;
                        break;

                    // Delay moves in 0.1 steps with no bound. InvariantCulture keeps a dot as
                    // separator, so two presses from 0 show 0.2 sec whatever the user's locale.
                    case Key.OemPeriod:
                        if (_player.IsMediaLoaded)
                        {
                            _player.SubDelay += 0.1;
                            NotificationMessage = _playerSubtitleDelayString + _player.SubDelay.ToString(CultureInfo.InvariantCulture) + " sec";
                        }
                        e.Handled = true;
                        break;

                    case Key.OemComma:
                        if (_player.IsMediaLoaded)
                        {
                            _player.SubDelay -= 0.1;
                            NotificationMessage = _playerSubtitleDelayString + _player.SubDelay.ToString(CultureInfo.InvariantCulture) + " sec";
                        }
                        e.Handled = true;
                        break;
                }
            }
            else
            {
                // Keys pressed without Ctrl.
                switch (e.Key)
                {
                    case Key.Return:
                        PlaySelectedCurrent();
                        e.Handled = true;
                        break;

                    // Several handlers in this switch receive null as their event args, so those
                    // handlers must not read e.
                    case Key.Space:
                        TogglePlay_Click(sender, null);
                        e.Handled = true;
                        break;

                    // Closes only one layer per press, in fixed priority: keyboard help, then EPG
                    // details, then the timetable. Only when none of these is open does it leave
                    // fullscreen.
                    case Key.Escape:
                        if (KeyboardControlInfo.Visibility == Visibility.Visible)
                        {
                            CancelInfoKeyboardControl_OnClick(sender, null);
                        }
                        else if (EpgViewInfo.Visibility == Visibility.Visible)
                        {
                            CancelEpgViewInfo_OnClick(sender, null);
                        }
                        else if (EpgTimeTableView.Visibility == Visibility.Visible)
                        {
                            CancelTimeTable_OnClick(sender, null);
                        }
                        else if (_screenState != ScreenState.Normal)
                        { ToggleFullscreen(); }
                        e.Handled = true;
                        break;

                    case Key.A:
                        UserInfoButton_Click(sender, null);
                        e.Handled = true;
                        break;

                    case Key.C:
                        DigitalClockButton_Click(null, null);
                        e.Handled = true;
                        break;

                    case Key.D:
                        Deinterlace_Click(null, null);
                        e.Handled = true;
                        break;

                    case Key.E:
                        if (EpgButton.Visibility != Visibility.Collapsed)
                        { EpgButton_Click(null, null); }
                        e.Handled = true;
                        break;

                    case Key.R:
                        RecallPlay_Click(null, null);
                        e.Handled = true;
                        break;

                    // Plain keypad plus and minus change volume by 5 per press, while with Ctrl
                    // the same keys change subtitle size.
                    case Key.Add:
                        if (VolumePlayer <= MaxVolume)
                        { VolumePlayer += 5; }
                        e.Handled = true;
                        break;

                    case Key.Subtract:
                        if (VolumePlayer >= 0)
                        { VolumePlayer -= 5; }
                        e.Handled = true;
                        break;

                    // Leaves fullscreen before stopping, so the page is back in its normal layout
                    // once playback ends.
                    case Key.S:
                        if (_screenState != ScreenState.Normal)
                        { ToggleFullscreen(); }
                        StopButton_Click(sender, null);
                        e.Handled = true;
                        break;

                    case Key.F:
                        ToggleFullscreen();
                        e.Handled = true;
                        break;

                    case Key.M:
                        ToggleMute_Click(sender, null);
                        e.Handled = true;
                        break;

                    case Key.P:
                        AlwaysTopIcon_Click(sender, null);
                        e.Handled = true;
                        break;

                    case Key.L:
                        ClickTogglePlaylist();
                        e.Handled = true;
                        break;

                    // Resets zoom both in the _videoZoom field and on the player, so later Z
                    // presses count from 0 again.
                    case Key.X:
                        if (_player.IsMediaLoaded)
                        {
                            _videoZoom = 0;
                            _player.VideoZoom = _videoZoom;
                            NotificationMessage = _playerVideoZoom + " " + "0.000";
                        }
                        e.Handled = true;
                        break;

                    case Key.Z:
                        if (_player.IsMediaLoaded)
                        {
                            _videoZoom += 0.01;
                            _player.VideoZoom = _videoZoom;
                            NotificationMessage = _playerVideoZoom + " " + string.Format("{0:+0.000;-0.000}", _videoZoom);
                        }
                        e.Handled = true;
                        break;

                    // Digit keys 1 to 8 raise and lower contrast, brightness, saturation and hue
                    // in pairs, one unit per press. Each value is read back from _player after the
                    // change before it is stored in ConfigMng.Instance, so the setting matches
                    // what the player holds. The message prints it with a sign, for example +1.0
                    // after one press from 0.
                    case Key.D1:
                        if (_player.IsMediaLoaded)
                        {
                            _player.Contrast += 1;
                            ConfigMng.Instance.Contrast = _player.Contrast;
                            NotificationMessage = _equalizerContrastString + ": " + string.Format("{0:+0.0;-0.0}", ConfigMng.Instance.Contrast);
                        }
                        e.Handled = true;
                        break;

                    case Key.D2:
                        if (_player.IsMediaLoaded)
                        {
                            _player.Contrast -= 1;
                            ConfigMng.Instance.Contrast = _player.Contrast;
                            NotificationMessage = _equalizerContrastString + ": " + string.Format("{0:+0.0;-0.0}", ConfigMng.Instance.Contrast);
                        }
                        e.Handled = true;
                        break;

                    case Key.D3:
                        if (_player.IsMediaLoaded)
                        {
                            _player.Brightness += 1;
                            ConfigMng.Instance.Brightness = _player.Brightness;
                            NotificationMessage = _equalizerBrightnessString + ": " + string.Format("{0:+0.0;-0.0}", ConfigMng.Instance.Brightness);
                        }
                        e.Handled = true;
                        break;

                    case Key.D4:
                        if (_player.IsMediaLoaded)
                        {
                            _player.Brightness -= 1;
                            ConfigMng.Instance.Brightness = _player.Brightness;
                            NotificationMessage = _equalizerBrightnessString + ": " + string.Format("{0:+0.0;-0.0}", ConfigMng.Instance.Brightness);
                        }
                        e.Handled = true;
                        break;

                    case Key.D5:
                        if (_player.IsMediaLoaded)
                        {
                            _player.Saturation += 1;
                            ConfigMng.Instance.Saturation = _player.Saturation;
                            NotificationMessage = _equalizerSaturationString + ": " + string.Format("{0:+0.0;-0.0}", ConfigMng.Instance.Saturation);
                        }
                        e.Handled = true;
                        break;

                    case Key.D6:
                        if (_player.IsMediaLoaded)
                        {
                            _player.Saturation -= 1;
                            ConfigMng.Instance.Saturation = _player.Saturation;
                            NotificationMessage = _equalizerSaturationString + ": " + string.Format("{0:+0.0;-0.0}", ConfigMng.Instance.Saturation);
                        }
                        e.Handled = true;
                        break;

                    case Key.D7:
                        if (_player.IsMediaLoaded)
                        {
                            _player.Hue += 1;
                            ConfigMng.Instance.Hue = _player.Hue;
                            NotificationMessage = _equalizerHueString + ": " + string.Format("{0:+0.0;-0.0}", ConfigMng.Instance.Hue);
                        }
                        e.Handled = true;
                        break;

                    case Key.D8:
                        if (_player.IsMediaLoaded)
                        {
                            _player.Hue -= 1;
                            ConfigMng.Instance.Hue = _player.Hue;
                            NotificationMessage = _equalizerHueString + ": " + string.Format("{0:+0.0;-0.0}", ConfigMng.Instance.Hue);
                        }
                        e.Handled = true;
                        break;

                    // Unlike the other picture keys, this one checks only that _player exists, not
                    // that media is loaded, so filters can be reset with nothing playing. All four
                    // player values and their stored settings return to 0.
                    case Key.D9:
                        if (_player != null)
                        {
                            _player.Contrast = 0;
                            ConfigMng.Instance.Contrast = 0.0;
                            _player.Brightness = 0;
                            ConfigMng.Instance.Brightness = 0.0;
                            _player.Saturation = 0;
                            ConfigMng.Instance.Saturation = 0.0;
                            _player.Hue = 0;
                            ConfigMng.Instance.Hue = 0.0;
                            NotificationMessage = _playerResetVideoFiltersString;
                        }
                        e.Handled = true;
                        break;

                    // F1 to F4 select the Live, Vod, Series and Favorite tabs. A tab is selected
                    // only if its collection has entries, and the other three are cleared
                    // explicitly. Pressing the key of the tab that is already selected does
                    // nothing.
                    case Key.F1:
                        if (!LiveTabItem.IsSelected)
                        {
                            if (_liveCollectionEntry.Count > 0)
                            {
                                LiveTabItem.IsSelected = true;
                                VodTabItem.IsSelected = false;
                                SeriesTabItem.IsSelected = false;
                                FavoriteTabItem.IsSelected = false;
                            }
                        }
                        e.Handled = true;
                        break;

                    case Key.F2:
                        if (!VodTabItem.IsSelected)
                        {
                            if (_vodCollectionEntry.Count > 0)
                            {
                                VodTabItem.IsSelected = true;
                                LiveTabItem.IsSelected = false;
                                SeriesTabItem.IsSelected = false;
                                FavoriteTabItem.IsSelected = false;
                            }
                        }
                        e.Handled = true;
                        break;

                    case Key.F3:
                        if (!SeriesTabItem.IsSelected)
                        {
                            if (_seriesCollectionEntry.Count > 0)
                            {
                                SeriesTabItem.IsSelected = true;
                                LiveTabItem.IsSelected = false;
                                VodTabItem.IsSelected = false;
                                FavoriteTabItem.IsSelected = false;
                            }
                        }
                        e.Handled = true;
                        break;

                    case Key.F4:
                        if (!FavoriteTabItem.IsSelected)
                        {
                            if (_favoriteCollectionEntry.Count > 0)
                            {
                                FavoriteTabItem.IsSelected = true;
                                LiveTabItem.IsSelected = false;
                                VodTabItem.IsSelected = false;
                                SeriesTabItem.IsSelected = false;
                            }
                        }
                        e.Handled = true;
                        break;

                    case Key.I:
                        FileStreamInfo_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;

                    // Page Up and Up move to the previous list entry, Page Down and Down to the
                    // next. Left and Right are kept for seeking.
                    case Key.Prior:
                    case Key.Up:
                        PreviousCurrent(false);
                        e.Handled = true;
                        break;

                    case Key.Next:
                    case Key.Down:
                        MoveCurrent(false);
                        e.Handled = true;
                        break;

                    // Seeks by 5. The second argument is false here and true for Left, matching
                    // the forward and backward messages.
                    case Key.Right:
                        if (_player.IsMediaLoaded)
                        {
                            await _player.SeekAsync(5, false);
                            NotificationMessage = _playerJumpForwardString;
                        }
                        e.Handled = true;
                        break;

                    case Key.Left:
                        if (_player.IsMediaLoaded)
                        {
                            await _player.SeekAsync(5, true);
                            NotificationMessage = _playerJumpBackwardString;
                        }
                        e.Handled = true;
                        break;

                    // Backspace goes back a category level through BackCategory_Click.
                    case Key.Back:
                        BackCategory_Click(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;

                    case Key.T:
                        OnTakeScreenshotClick(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;

                    // Slash (Oem2 on common layouts) resets subtitle delay to 0. Period and comma
                    // without Ctrl step to the next or previous subtitle line through SubSeek,
                    // whereas with Ctrl they shift the delay.
                    case Key.Oem2:
                        if (_player.IsMediaLoaded)
                        {
                            _player.SubDelay = 0.0;
                            NotificationMessage = LanguageManager.GetLanguageValue("PlayerSubtitleResetDelayString");
                        }
                        e.Handled = true;
                        break;

                    case Key.OemPeriod:
                        if (_player.IsMediaLoaded)
                        {
                            _player.SubSeek = 1;
                            NotificationMessage = LanguageManager.GetLanguageValue("PlayerSubtitleStepNextString");
                        }
                        e.Handled = true;
                        break;

                    case Key.OemComma:
                        if (_player.IsMediaLoaded)
                        {
                            _player.SubSeek = -1;
                            NotificationMessage = LanguageManager.GetLanguageValue("PlayerSubtitleStepPreviousString");
                        }
                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Toggles the on-screen stream info, using _streamInfoTimer.IsEnabled as the on/off state.
        /// Turning it on needs loaded media. Turning it off works even if media has since unloaded,
        /// and blanks the text by showing an empty string with the "100" argument. With media
        /// unloaded and the timer stopped, nothing happens.
        /// </summary>
        private void FileStreamInfo_Click(object? sender, RoutedEventArgs e)
        {
            if (_player.IsMediaLoaded && !_streamInfoTimer.IsEnabled)
            {
                _streamInfoTimer.Start();
                _player.ShowInfo();
            }
            else if (_streamInfoTimer.IsEnabled)
            {
                _streamInfoTimer.Stop();
                _player.ShowText(string.Empty, "100");
            }
        }

        /// <summary>
        /// Allows only one snapshot at a time. IsCaptureInProgress blocks re-entry and is cleared
        /// in finally, even when the capture throws.
        /// </summary>
        private void OnTakeScreenshotClick(object? sender, RoutedEventArgs e)
        {
            if (!IsCaptureInProgress && _player.IsMediaLoaded)
            {
                IsCaptureInProgress = true;
                try
                {
                    // An empty location is replaced with a Pictures folder inside BelreRen under
                    // the user's Documents folder (SpecialFolder.Personal). That path is stored
                    // back into the setting, so later captures reuse it.
                    if (ConfigMng.Instance.SnapshotsLocation.IsEmpty())
                    { ConfigMng.Instance.SnapshotsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BelreRen", "Pictures"); }
                    // The player's screenshot format gives the file extension, falling back to jpg
                    // when it is empty. The dot is added here, so png becomes .png.
                    string format = _player.ScreenshotFormat;
                    if (format.IsEmpty())
                    { format = "jpg"; }
                    _player.TakeSnapshot(ConfigMng.Instance.SnapshotsLocation.GetCaptureFilePath("Snapshot", "." + format));
                    NotificationMessage = LanguageManager.GetLanguageValue("PlayerSnapshotString");
                }
                catch (Exception exception)
                {
                    // Errors are reported on three lines: the localized failure text, the
                    // exception type and its message.
                    string info = LanguageManager.GetLanguageValue("PlayerCapturingFailedString");
                    NotificationMessage = (info + "\n" + exception.GetType() + "\n" + exception.Message);
                }
                finally
                {
                    IsCaptureInProgress = false;
                }
            }
        }

        /// <summary>
        /// Needs loaded media. ShowDialog returns a nullable bool, and the ! and .Value read it as
        /// non-null; true means a file was chosen.
        /// </summary>
        private void OnOpenSubtitleClick(object? sender, RoutedEventArgs e)
        {
            if (_player != null && _player.IsMediaLoaded)
            {
                libmpv.VistaDialog.VistaOpenFileDialog newSubDialog = new()
                {
                    Multiselect = false,
                    Title = "Open Subtitle",
                    RestoreDirectory = true,
                    Filter = "Subtitle files (*.srt;*.sub)|*.srt;*.sub|All files (*.*)|*.*"
                };
                if (newSubDialog.ShowDialog(AppSettings.Main)!.Value)
                {
                    string filename = newSubDialog.FileName;
                    // Removes the current subtitle before adding the chosen file, then calls
                    // LoadAllTracks to reload the track lists after the change.
                    _player.RemoveSubtitle();
                    _player.AddSubtitle(filename);
                    NotificationMessage = _playerContextMenuSubtitle + ": " + filename.SafeFileName();
                    this.LoadAllTracks();
                }
            }
        }

        /// <summary>
        /// Tick handler of the recording schedule timer. An empty schedule leaves nothing to wait
        /// for, so the timer stops and RecordingStop_Click is called. Otherwise CheckSchedules
        /// decides which action is due on this tick. All UI and player work runs through
        /// DispatcherHelper.InvokeOnUI.
        /// </summary>
        private void OnRecTimerOnTick(object? sender, EventArgs e)
        {
            if (!SchedulerService.HasScheduledTasks())
            {
                _recTimer.Stop();
                DispatcherHelper.InvokeOnUI(() =>
                {
                    AppSettings.Log.Write("Player – Recording stoped.");
                    RecordingStop_Click(null, new RoutedEventArgs());
                });
            }
            else
            {
                // CheckSchedules is called before switching to the UI thread, and the lambda
                // captures its result.
                ScheduledAction action = SchedulerService.CheckSchedules();
                DispatcherHelper.InvokeOnUI(() =>
                {
                    switch (action)
                    {
                        case ScheduledAction.StartRecording:
                            AppSettings.Log.Write("Player – Recording started.");
                            // The default recording folder is Videos inside BelreRen under
                            // Documents, and it is stored back into the setting.
                            if (ConfigMng.Instance.RecordingLocation.IsEmpty())
                            { ConfigMng.Instance.RecordingLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BelreRen", "Videos"); }

                            // With the digital clock shown, both recording indicators sit 40
                            // pixels lower: top margins of 95 and 160 against 55 and 120.
                            if (ConfigMng.Instance.IsDigitalClock)
                            {
                                RecordingPulse.Margin = new Thickness(0, 95, 30, 0);
                                RecRemaining.Margin = new Thickness(0, 160, 30, 0);
                            }
                            else
                            {
                                RecordingPulse.Margin = new Thickness(0, 55, 30, 0);
                                RecRemaining.Margin = new Thickness(0, 120, 30, 0);
                            }

                            RecStart.IsChecked = true;
                            // When Islibmpv1 is false, the extension comes from the stream's file
                            // and video formats through MpvPlayerHelper. Otherwise recordings are
                            // written as .ts.
                            var ext = !_player.Islibmpv1 ? MpvPlayerHelper.GetFileFormatExtension(_player.GetFileFormat, _player.GetVideoFormat) : ".ts";
                            _player.StartRecording(ConfigMng.Instance.RecordingLocation.GetCaptureFilePath("recording", ext));
                            NotificationMessage = LanguageManager.GetLanguageValue("PlayerRecordingStartedString");
                            try
                            {
                                // Uses the themed recording brush, falling back to Crimson if the
                                // resource lookup throws.
                                RecPath.Fill = this.GetStoryboardResource<Brush>("RecordingColorBrushKey");
                            }
                            catch
                            {
                                RecPath.Fill = Brushes.Crimson;
                            }

                            RecordingPulse.IsActive = true;
                            // With an end time and a pending entry, RecRemaining shows that next
                            // entry and the timer keeps running so the stop can fire. Without an
                            // end time, the label is hidden and the timer stops, so the schedule
                            // never stops this recording.
                            ScheduleEntry? nextEntry = SchedulerService.GetNextEntry();
                            if (RecSchedule.IsEnd && nextEntry != null)
                            {
                                RecRemaining.Text = nextEntry.ToString();
                            }
                            else
                            {
                                RecRemaining.Text = string.Empty;
                                RecRemaining.Visibility = Visibility.Collapsed;
                                _recTimer.Stop();
                            }
                            break;

                        case ScheduledAction.StopRecording:
                            RecordingStop_Click(null, new RoutedEventArgs());
                            AppSettings.Log.Write("Player – Recording stoped.");
                            break;

                        // No action is due on this tick. If the form has no start time set, the
                        // schedule is treated as finished: everything is cleared and recording is
                        // stopped. With a start time set, the timer keeps waiting.
                        default:
                            if (!RecSchedule.IsStart) //no start -> clear all schedule
                            {
                                _recTimer.Stop();
                                SchedulerService.ClearSchedules();
                                RecordingStop_Click(null, new RoutedEventArgs());
                                AppSettings.Log.Write("Player – Recording stoped.");
                            }
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Cycles the repeat mode Off, One, Shuffle, All and back to Off, keeping RepeatMode, the
        /// stored integer setting and the button icon in step. The stored integer decides the next
        /// mode, so any value outside 0 to 2 goes to Off.
        /// </summary>
        private void RepeatButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                switch (ConfigMng.Instance.RepeatMode)
                {
                    // Currently 'Off', setting to '1 - One' mode.
                    case 0:
                        RepeatMode = RepeatMethod.One;
                        ConfigMng.Instance.RepeatMode = 1;
                        RepeatPath.Data = _playerRepeatOne;
                        NotificationMessage = _repeatOneString;
                        AppSettings.Log.Write("Player – Repeat One.");
                        break;

                    // Currently '1 - One', setting to '2 - Shuffle' mode.
                    case 1:
                        RepeatMode = RepeatMethod.Shuffle;
                        ConfigMng.Instance.RepeatMode = 2;
                        RepeatPath.Data = _playerRepeatShuffle;
                        NotificationMessage = _shuffleString;
                        AppSettings.Log.Write("Player – Shuffle All.");
                        break;

                    // Currently '2 - Shuffle', setting to '3 - All' mode.
                    case 2:
                        RepeatMode = RepeatMethod.All;
                        ConfigMng.Instance.RepeatMode = 3;
                        RepeatPath.Data = _playerRepeatAll;
                        NotificationMessage = _repeatAllString;
                        AppSettings.Log.Write("Player – Repeat All.");
                        break;

                    // Currently '3 - All'

                    // ReSharper disable once RedundantCaseLabel
                    case 3:
                    default:
                        RepeatMode = RepeatMethod.Off;
                        ConfigMng.Instance.RepeatMode = 0;
                        RepeatPath.Data = _playerRepeatOff;
                        NotificationMessage = _repeatOffString;
                        AppSettings.Log.Write("Player – Repeat Off.");
                        break;
                }
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// One button covers both states. While playing, it opens the schedule form when not
        /// recording and stops recording when recording. With nothing playing, it does nothing.
        /// </summary>
        private void RecStart_Click(object sender, RoutedEventArgs e)
        {
            if (_player.IsPlaying && !_player.IsRecording)
            {
                RecordingStart_Click(null, new RoutedEventArgs());
            }
            else if (_player.IsPlaying && _player.IsRecording)
            {
                RecordingStop_Click(null, new RoutedEventArgs());
            }
        }

        private void CancelRecButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Hides the schedule form with a copy of the shared fade-out storyboard.
            _sbHideEpgControlOpacity.Clone().Clone().Begin(RecSchedule);
            //no start -> clear all schedule
            if (!RecSchedule.IsStart)
            {
                // With no start time, the whole schedule is dropped and the timer stopped, so a
                // pending start cannot fire later.
                _recTimer.Stop();
                RecRemaining.Visibility = Visibility.Collapsed;
                SchedulerService.ClearSchedules();
            }

            // Without an end time, only the queued stop is removed. A scheduled start remains, and
            // the recording it begins has no scheduled stop.
            if (!RecSchedule.IsEnd) //no end -> cancel stop rec schedule
            { SchedulerService.RemoveAction(ScheduledAction.StopRecording); }
        }

        /// <summary>
        /// Applies the schedule form. If a schedule is already running, it is cleared first so the
        /// new one replaces it rather than adding to it.
        /// </summary>
        private void OkRecButton_OnClick(object sender, RoutedEventArgs e)
        {
            _sbHideEpgControlOpacity.Clone().Clone().Begin(RecSchedule);
            var startDate = RecSchedule.StartDate;
            var endDate = RecSchedule.EndDate;
            if (_recTimer.IsEnabled)
            {
                _recTimer.Stop();
                RecRemaining.Visibility = Visibility.Collapsed;
                SchedulerService.ClearSchedules();
            }

            // The end time counts only if EndDate with its hour and minute is later than the current
            // minute, date and time compared as a whole. For example, at 14:30 an end of 15:00 today
            // passes, and so does 09:00 tomorrow. Otherwise endDateTime stays null.
            var dttNow = DateTime.Now;
            var nowMinute = new DateTime(dttNow.Year, dttNow.Month, dttNow.Day, dttNow.Hour, dttNow.Minute, 0);
            DateTime? endDateTime = null;
            if (RecSchedule.IsEnd)
            {
                var dateEnd = new DateTime(endDate.Year, endDate.Month, endDate.Day, RecSchedule.EndHour, RecSchedule.EndMinute, 0);
                if (dateEnd > nowMinute)
                { endDateTime = dateEnd; }
            }
            // Nothing is scheduled when the form has no start time. The start combines StartDate
            // with the chosen hour and minute, seconds set to 0, and must not be before the current
            // minute, so at 14:30 a start of 14:30 today still passes.
            if (RecSchedule.IsStart)
            {
                var dateStart = new DateTime(startDate.Year, startDate.Month, startDate.Day, RecSchedule.StartHour, RecSchedule.StartMinute, 0);
                //start at time
                if (dateStart >= nowMinute)
                {
                    // The label shows the start in invariant-culture format, and the timer then
                    // polls for it; a null end leaves the recording open-ended.
                    SchedulerService.ScheduleRecording(dateStart, endDateTime);
                    RecRemaining.Text = "Rec at " + dateStart.ToString(CultureInfo.InvariantCulture);
                    _recTimer.Start();
                    RecRemaining.Visibility = Visibility.Visible;
                }
                //start --now-- at time
                else
                {
                    // When the start time fails the test, recording is scheduled to begin now, but
                    // only if an end time exists. Without one, nothing is scheduled and the timer
                    // is not started.
                    if (endDateTime != null)
                    {
                        SchedulerService.ScheduleRecording(dttNow, endDateTime);
                        RecRemaining.Visibility = Visibility.Visible;
                        _recTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the schedule form while playing and not yet recording. The form is reset and old
        /// schedules cleared only when no schedule timer is running, so an active schedule stays
        /// shown for editing.
        /// </summary>
        private void RecordingStart_Click(object? sender, RoutedEventArgs e)
        {
            if (_player.IsPlaying && !_player.IsRecording)
            {
                if (!_recTimer.IsEnabled)
                {
                    RecSchedule.SetNewSchedule();
                    SchedulerService.ClearSchedules();
                }

                // Opacity is set to 0 before the fade-in so the animation starts from invisible. A
                // clone of the storyboard resource is started each time.
                RecSchedule.Opacity = 0;
                this.GetStoryboardResource<Storyboard>("ShowRecScheduleOpacity").Clone().Begin(RecSchedule);
            }
        }

        /// <summary>
        /// Opens the subtitle search panel when media is loaded. The search text is filled only
        /// when there is a current entry: it prefers the player's media title and falls back to the
        /// entry title when that is empty. The panel reuses the schedule form's fade-in storyboard.
        /// </summary>
        private void SubDownload_Click(object? sender, RoutedEventArgs e)
        {
            if (_player.IsMediaLoaded)
            {
                if (CurrentEntry != null)
                {
                    SubDownloader.SubSearchText = !_player.MediaTitle.IsEmpty() ? _player.MediaTitle : CurrentEntry.Title;
                }

                SubDownloader.Opacity = 0;
                this.GetStoryboardResource<Storyboard>("ShowRecScheduleOpacity").Clone().Begin(SubDownloader);
            }
        }

        private void CancelSubDownloader_OnClick(object sender, RoutedEventArgs e)
        {
            // Hides the subtitle panel with the same fade-out used for the schedule form.
            _sbHideEpgControlOpacity.Clone().Clone().Begin(SubDownloader);
        }

        /// <summary>
        /// Runs when a subtitle download finishes. It replaces the current subtitle the same way as
        /// opening a file by hand, and ignores the result if media is no longer loaded or the path
        /// is empty.
        /// </summary>
        private void OkDownloadFinished(object? sender, Controls.Subtitles.DownloadedSubEventArgs e)
        {
            if (_player.IsMediaLoaded && !e.FilePath.IsEmpty())
            {
                _player.RemoveSubtitle();
                _player.AddSubtitle(e.FilePath);
                NotificationMessage = _playerContextMenuSubtitle + ": " + e.FilePath.SafeFileName();
                this.LoadAllTracks();
            }
        }

        #endregion
    }
}
