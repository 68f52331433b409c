/*
 * Handles the player page's controls: stopping a recording, saving the buffered cache to a file,
 * picture adjustments, the playlist panel and its tabs, the clock overlay, account reload, and
 * resizing. Picture values and the playlist width are written both to the player or panel and to
 * AppSettings.ConfigMng.Instance, so the two stay in step. The playlist's open or closed state is
 * read from RightPanel.Visibility, and its show and hide animations hand off to each other through
 * that state and TogglePlaylist. Window resizing depends on call order: mouse down sets
 * _resizeInProcess and captures the mouse, moves act only while it is set, and mouse up clears it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using BelreRen.Extensions;
using BelreRen.Language;
using BelreRen.Pages.Other;
using BelreRen.Scheduling;
using iptv;
using iptv.Models;
using iptv.Xtream;
using libmpv.Extensions;
using libmpv.Player;
using libmpv.VistaDialog;

namespace BelreRen.Pages.VideoPlayer
{
    /// <summary>
    /// Interaction logic for LocalPlayer.xaml
    /// </summary>
    public partial class LocalPlayer : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is subscribed, because of the null-conditional invoke.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Resets the record toggle, pulse and remaining-time label every time, but calls
        /// StopRecording and shows the notice only while the player is both playing and recording.
        /// The timer stop and schedule clearing also run in every case.
        /// </summary>
        private void RecordingStop_Click(object sender, RoutedEventArgs e)
        {
            RecStart.IsChecked = false;
            RecordingPulse.IsActive = false;
            RecRemaining!.Visibility = Visibility.Collapsed;
            if (_player.IsPlaying && _player.IsRecording)
            {
                _player.StopRecording();
                NotificationMessage = LanguageManager.GetLanguageValue("PlayerRecordingStoppedString");

                try
                {
                    // Restores the record icon's fill from the theme brush; light gray is the
                    // fallback if the resource lookup throws.
                    RecPath.Fill = this.GetStoryboardResource<Brush>("IconBackgroundBrushKey");
                }
                catch
                {
                    RecPath.Fill = Brushes.LightGray;
                }
            }

            _recTimer.Stop();

            if (SchedulerService.HasScheduledTasks())
            {
                SchedulerService.ClearSchedules();
            }
        }

        /// <summary>
        /// Writes the player's buffered cache to a file the user picks; returns at once when
        /// nothing is playing.
        /// </summary>
        private void SaveDumpCache_Click(object sender, RoutedEventArgs e)
        {
            if (!_player.IsPlaying)
            {
                return;
            }

            // The extension comes from the stream's file and video formats, unless Islibmpv1 is
            // set, which forces ".ts".
            var format = !_player.Islibmpv1
                ? MpvPlayerHelper.GetFileFormatExtension(_player.GetFileFormat, _player.GetVideoFormat)
                : ".ts";
            var fileName = FilePathExtensions.GetDateFileName("dump-cache", format);

            // DefaultExt takes the extension without its dot; with ".ts" the filter becomes "Video
            // Files (*.ts)|*.ts".
            var sfd = new VistaSaveFileDialog
            {
                Title = @"Save as...",
                RestoreDirectory = true,
                FileName = fileName,
                DefaultExt = format.TrimStartFast('.'),
                Filter = @"Video Files (*" + format + @")|*" + format,
            };
            // GetValueOrDefault turns a null dialog result into false, so a dismissed dialog saves
            // nothing.
            if (sfd.ShowDialog(AppSettings.Main).GetValueOrDefault().IsTrue())
            {
                var filePath = sfd.FileName;
                // The dump covers the range from "00:00:00" up to DurationTime.
                _player.StartEndDumpCache("00:00:00", DurationTime, filePath);
                NotificationMessage = LanguageManager.GetLanguageValue("PlayerDumpCacheString");
            }
        }

        private void EqualizerButton_OnClick(object sender, RoutedEventArgs e)
        {
            EqualizerPopup.IsOpen = !EqualizerPopup.IsOpen;
        }

        /// <summary>
        /// Each picture slider gives the player the value truncated to long but stores the raw
        /// double in settings; 12.7 becomes 12 in the player and stays 12.7 in the config.
        /// </summary>
        private void ContrastSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _player.Contrast = (long)e.NewValue;
            AppSettings.ConfigMng.Instance.Contrast = e.NewValue;
        }

        private void BrightnessSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _player.Brightness = (long)e.NewValue;
            AppSettings.ConfigMng.Instance.Brightness = e.NewValue;
        }

        private void SaturationSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _player.Saturation = (long)e.NewValue;
            AppSettings.ConfigMng.Instance.Saturation = e.NewValue;
        }

        private void HueSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _player.Hue = (long)e.NewValue;
            AppSettings.ConfigMng.Instance.Hue = e.NewValue;
        }

        /// <summary>
        /// Each reset button zeroes the player, slider and setting. Moving the slider also raises
        /// its ValueChanged handler when the value changes, which writes the same zeros again.
        /// </summary>
        private void ContrastButton_OnClick(object sender, RoutedEventArgs e)
        {
            _player.Contrast = 0;
            ContrastSlider.Value = 0;
            AppSettings.ConfigMng.Instance.Contrast = 0;
        }

        private void BrightnessButton_OnClick(object sender, RoutedEventArgs e)
        {
            _player.Brightness = 0;
            BrightnessSlider.Value = 0;
            AppSettings.ConfigMng.Instance.Brightness = 0;
        }

        private void SaturationButton_OnClick(object sender, RoutedEventArgs e)
        {
            _player.Saturation = 0;
            SaturationSlider.Value = 0;
            AppSettings.ConfigMng.Instance.Saturation = 0;
        }

        private void HueButton_OnClick(object sender, RoutedEventArgs e)
        {
            _player.Hue =  0;
            HueSlider.Value = 0;
            AppSettings.ConfigMng.Instance.Hue = 0;
        }

        /// <summary>
        /// This border only opens the playlist; clicks while the panel is visible are ignored, so
        /// it never closes it.
        /// </summary>
        private void BorderShowList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (RightPanel.Visibility == Visibility.Visible)
            {
                return;
            }
            
            ClickTogglePlaylist();
        }

        /// <summary>
        /// Chooses direction from RightPanel.Visibility: hidden means open, anything else routes to
        /// HidePlaylist_Click. Each storyboard is cloned so every run has its own instance and
        /// Completed handler, and handlers never pile up on the shared field.
        /// </summary>
        private void ClickTogglePlaylist()
        {
            if (RightPanel.Visibility != Visibility.Visible)
            {
                // Fades the show-list arrow out, then collapses it and gives focus back to the
                // page.
                var sbOpacityDownCloned = _sbOpacityDown.Clone();
                sbOpacityDownCloned.Completed += (_, _) =>
                {
                    BorderShowList.Visibility = Visibility.Collapsed;
                    PlayerPage.Focus();
                };
                sbOpacityDownCloned.Begin(BorderShowList);

                // A negative right margin of 40 slides the arrow border past the right edge while
                // it fades.
                double thickness = -40;
                var marginThicknessAnimation =
                    new ThicknessAnimation(new Thickness(0, 0, thickness, 0), _thicknessDuration);
                BorderShowList.BeginAnimation(MarginProperty, marginThicknessAnimation);

                // The panel is made visible before its fade-in and slide storyboards start,
                // because a collapsed element is not rendered and the animations would not be
                // seen.
                RightPanel.Visibility = Visibility.Visible;
                var sbOpacityUpPlaylistCloned = _sbOpacityUpPlaylist.Clone();
                var sbShowPlaylistAnimatorCloned = _sbShowPlaylistAnimator.Clone();
                sbOpacityUpPlaylistCloned.Begin(RightPanel);
                sbShowPlaylistAnimatorCloned.Begin(RightPanel);

                Cursor = Cursors.Arrow;

                NotificationMessage = _playerPlaylistOnString;
                TogglePlaylist = true;
            }
            else
            {
                // Closing passes a null sender, which HidePlaylist_Click never reads.
                HidePlaylist_Click(null, new RoutedEventArgs());
            }
        }

        private void PlaylistButton_Click(object sender, RoutedEventArgs e)
        {
            ClickTogglePlaylist();
        }

        /// <summary>
        /// Flips the saved clock setting, then shows or hides the overlay to match the new value.
        /// </summary>
        private void DigitalClockButton_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.ConfigMng.Instance.IsDigitalClock = !AppSettings.ConfigMng.Instance.IsDigitalClock;
            if (AppSettings.ConfigMng.Instance.IsDigitalClock)
            {
                // While recording, the pulse and remaining-time label move down 40 units (55 to
                // 95, 120 to 160) to clear the clock. Hiding the clock restores 55 and 120 whether
                // or not a recording runs.
                if (RecStart.IsChecked)
                {
                    RecordingPulse.Margin = new Thickness(0, 95, 30, 0);
                    RecRemaining.Margin = new Thickness(0, 160, 30, 0);
                }

                // The clock is seeded with the current time at opacity 0, so the fade-in starts
                // from the correct time instead of a stale one.
                var time = DateTime.Now;
                DigClock.Opacity = 0;
                DigClock.Hours = time.Hour;
                DigClock.Minutes = time.Minute;
                DigClock.Seconds = time.Second;
                _clockTimer.Start();

                var storyboard = this.GetStoryboardResource<Storyboard>("ShowRecScheduleOpacity");
                storyboard.Clone().Begin(DigClock);
            }
            else
            {
                // The timer stops first so the clock no longer updates while it fades out with the
                // EPG hide storyboard.
                _clockTimer.Stop();

                var sbHideEpgControlOpacity = _sbHideEpgControlOpacity.Clone();
                sbHideEpgControlOpacity.Clone().Begin(DigClock);

                RecordingPulse.Margin = new Thickness(0, 55, 30, 0);
                RecRemaining.Margin = new Thickness(0, 120, 30, 0);
            }
        }

        /// <summary>
        /// Shows a wait page with its cancel button hidden and spins the reload icon. It then
        /// awaits the account reload with no cancellation token before removing the page.
        /// </summary>
        private async void ReloadAccountButton_Click(object sender, RoutedEventArgs e)
        {
            var pl = new PleaseWait { CancelButton = { Visibility = Visibility.Collapsed } };

            AddPage(pl);
            var storyboard = this.GetStoryboardResource<Storyboard>("Rotate");
            storyboard?.Clone().Begin(ReloadPathAcc);
            await StalkerPortalApi.Instance.ReloadAccountAsync(CancellationToken.None);
            pl.IsArcsActive = false;
            RemovePage();
        }

        /// <summary>
        /// Fades the panel out and slides its right margin at the same time. Any exception from the
        /// animation setup is swallowed.
        /// </summary>
        private void HidePlaylist_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var sbOpacityDownPlaylistCloned = _sbOpacityDownPlaylist.Clone();
                // After the fade, the panel collapses and TogglePlaylist clears. The arrow border
                // returns only when the bottom bar is showing (opacity above 0), so it stays
                // hidden while the controls are hidden.
                sbOpacityDownPlaylistCloned.Completed += (_, _) =>
                {
                    RightPanel.Visibility = Visibility.Collapsed;
                    TogglePlaylist = false;
                    if (BottomBar.Opacity <= 0)
                    {
                        return;
                    }

                    var sbOpacityUpRightArrowCloned = _sbOpacityUpRightArrow.Clone();
                    BorderShowList.Visibility = Visibility.Visible;
                    sbOpacityUpRightArrowCloned.Begin(BorderShowList);

                    var marginThicknessAnimation =
                        new ThicknessAnimation(new Thickness(0, 0, 0, 0), _thicknessDuration);
                    BorderShowList.BeginAnimation(MarginProperty, marginThicknessAnimation);
                };
                sbOpacityDownPlaylistCloned.Begin(RightPanel);

                // The target right margin comes from the saved playlist width through
                // ReverseDouble.
                var thickness = AppSettings.ConfigMng.Instance.PlaylistWidth.ReverseDouble();
                var easing = new SplineThicknessKeyFrame(new Thickness(0, 0, thickness, 0),
                    KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(300)),
                    new KeySpline(0.0, 0.0, 0.95, 0.37)); // cubic-bezier(0.00, 0.00, 0.95, 0.37)

                // A single spline key frame at 300 ms sits inside a _thicknessDuration timeline;
                // DecelerationRatio 1 makes the motion slow down toward its end.
                var marginAnimation = new ThicknessAnimationUsingKeyFrames
                {
                    KeyFrames = new ThicknessKeyFrameCollection { easing },
                    BeginTime = TimeSpan.Zero,
                    Duration = _thicknessDuration,
                    DecelerationRatio = 1
                };

                marginAnimation.SetValue(Storyboard.TargetNameProperty, "RightPanel");
                Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(MarginProperty));

                RightPanel.BeginAnimation(MarginProperty, marginAnimation);
                NotificationMessage = _playerPlaylistOffString;
                PlayerPage.Focus();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Animates only when the index differs from the last one. Indices 0 to 3 map to the live,
        /// movie, series and favorite grids; any other index animates nothing but is still stored
        /// as the previous index.
        /// </summary>
        private void PlaylistTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _tabControlCurrIndex = ((TabControl)sender).SelectedIndex;
            if (_tabControlPrevIndex != _tabControlCurrIndex)
            {
                switch (_tabControlCurrIndex)
                {
                    case 0:
                        AnimationTabItem(LiveDataGrid);
                        break;
                    case 1:
                        AnimationTabItem(VodDataGrid);
                        break;
                    case 2:
                        AnimationTabItem(SeriesDataGrid);
                        break;
                    case 3:
                        AnimationTabItem(FavoriteDataGrid);
                        break;
                }

                _tabControlPrevIndex = _tabControlCurrIndex;
            }
        }

        /// <summary>
        /// TabItem Animation
        /// </summary>
        /// <param name="element"></param>
        private void AnimationTabItem(UIElement? element)
        {
            if (element == null)
            {
                return;
            }

            var xAnimation = new DoubleAnimation
            {
                From = 300,
                To = 0,
                Duration = _translateXDuration
            };

            var yAnimation = new DoubleAnimation
            {
                From = 0,
                To = 0,
                Duration = _translateYDuration
            };

            var opacityAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = _opacityDuration
            };

            var animTransform = new TranslateTransform();
            element.BeginAnimation(OpacityProperty, opacityAnimation);
            animTransform.BeginAnimation(TranslateTransform.XProperty, xAnimation);
            animTransform.BeginAnimation(TranslateTransform.YProperty, yAnimation);
            element.RenderTransform = animTransform;
        }

        /// <summary>
        /// Hides each control below its own width threshold. At 500 wide, the timetable (700),
        /// repeat (640), mute (590) and record (555) buttons hide, while volume (495), equalizer
        /// (475), always-on-top (395) and fullscreen (305) stay visible.
        /// </summary>
        private void LocalPlayer_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _logoWidth = e.NewSize.Width;
            _logoHeight = e.NewSize.Height;
            // Below 770 wide, the play controls get a right margin of a tenth of the width; at 700
            // that is 70.
            PlayStackPanel.Margin = _logoWidth < 770
                ? new Thickness(0, 0, _logoWidth / 10.0, 10)
                : new Thickness(0, 0, 0, 10);
            // The timetable button also stays hidden for any account type other than a Stalker
            // portal, whatever the width.
            TimeTableButton.Visibility =
                _logoWidth < 700 || AccountType != PortalType.StalkerPortal
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            RepeatButton.Visibility = _logoWidth < 640 ? Visibility.Collapsed : Visibility.Visible;
            RecButton.Visibility = _logoWidth < 555 ? Visibility.Collapsed : Visibility.Visible;
            EqualizerButton.Visibility = _logoWidth < 475 ? Visibility.Collapsed : Visibility.Visible;
            AlwaysTopIcon.Visibility = _logoWidth < 395 ? Visibility.Collapsed : Visibility.Visible;
            FullscreenButton.Visibility = _logoWidth < 305 ? Visibility.Collapsed : Visibility.Visible;
            MuteButton.Visibility = _logoWidth < 590 ? Visibility.Collapsed : Visibility.Visible;
            VolumeSlider.Visibility = _logoWidth < 495 ? Visibility.Collapsed : Visibility.Visible;

            // Keeps the playlist at least 100 units narrower than the page and saves the capped
            // width; a 550-wide panel in a 600-wide page becomes 500.
            if (RightPanel.Width > _logoWidth - 100)
            {
                var newWidth = _logoWidth - 100;
                RightPanel.Width = newWidth;
                AppSettings.ConfigMng.Instance.PlaylistWidth = newWidth;
            }

            // While the logo shows, the player takes the new size, truncated to int, and redraws
            // the logo.
            if (_player is { IsShowLogo: true })
            {
                _player.Width = (int)_logoWidth;
                _player.Height = (int)_logoHeight;
                _player.ShowLogo();
            }
        }

        /// <summary>
        /// Dragging the left grip leftward gives a negative HorizontalChange and so widens the
        /// panel. The width is clamped between MinWidth and MaxWidth; a result over ActualWidth
        /// minus 100 is rejected outright, not clamped.
        /// </summary>
        private void LeftSizeGrip_OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                var newWidth = Math.Min(Math.Max(RightPanel.MinWidth, RightPanel.ActualWidth - e.HorizontalChange),
                    RightPanel.MaxWidth);
                if (newWidth > ActualWidth - 100)
                {
                    return;
                }

                RightPanel.Width = newWidth;
                AppSettings.ConfigMng.Instance.PlaylistWidth = newWidth;
            }
            catch
            {
                // ignored
            }
        }

        #region Dispose

        /// <summary>
        /// A finalizer runs only when the garbage collector reclaims the page, at a time the code
        /// does not control.
        /// </summary>
        ~LocalPlayer()
        {
            Return(true);
        }

        #endregion

        #region GridResizeGrip

        /// <summary>
        /// Capturing the mouse keeps move and up events coming to this grid even after the pointer
        /// leaves it during the drag.
        /// </summary>
        private void GridResizeGrip_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Grid { } grid)
            {
                return;
            }

            _resizeInProcess = true;
            grid.CaptureMouse();
        }

        private void GridResizeGrip_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Grid { } grid)
            {
                return;
            }

            _resizeInProcess = false;
            grid.ReleaseMouseCapture();
        }

        /// <summary>
        /// The new window size is the pointer position in the main window plus 5. A pointer at
        /// (800, 450) gives 805 by 455. Each dimension is applied only when the result exceeds 5,
        /// so a pointer at or before the window's origin on an axis leaves that dimension
        /// unchanged.
        /// </summary>
        private void GridResizeGrip_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!_resizeInProcess)
            {
                return;
            }

            if (sender is not Grid { } grid)
            {
                return;
            }

            var pos = e.GetPosition(AppSettings.Main);
            var width = pos.X;
            var height = pos.Y;
            grid.CaptureMouse();

            width += 5;
            if (width > 5)
            {
                AppSettings.Main.Width = width;
            }

            height += 5;
            if (height > 5)
            {
                AppSettings.Main.Height = height;
            }
        }

        #endregion
    }
}
