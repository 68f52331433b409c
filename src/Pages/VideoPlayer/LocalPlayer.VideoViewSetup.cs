/*
 * Sets up a WPF player page around an mpv engine once its video view has loaded, and handles
 * mouse, wheel and file-drop input for that page. VideoView_Loaded reads saved settings from
 * ConfigMng, repairs invalid values and writes them back, builds the player, the audio-device
 * menu, the timers, the clock and the mouse handlers, and at the end plays an entry passed in on
 * the command line, if there is one. A 200 ms timer shared by the mouse handlers fades the bars
 * out after two idle seconds and brings them back on movement. Dropped files are sorted by
 * extension into playlist loads, subtitle swaps or new live entries. AddPage and RemovePage show
 * and remove a fading overlay used while a playlist loads.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using iptv;
using iptv.Models;
using libmpv.Collections;
using libmpv.Extensions;
using libmpv.Player;
using libthemes.Interactivity;
using BelreRen.Helpers;
using BelreRen.Pages.Other;
using ConfigMng = BelreRen.AppSettings.ConfigMng;
using Constants = BelreRen.Classes.Constants;
using MessageBox = System.Windows.MessageBox;
using MenuItem = System.Windows.Controls.MenuItem;

namespace BelreRen.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        private void VideoView_Loaded(object sender, RoutedEventArgs e)
        {
            // Length of the margin slide used for the playlist arrow when the controls fade out
            // and back in.
            _thicknessDuration = new Duration(TimeSpan.FromMilliseconds(300));

            // These menus start disabled. Nothing in this method enables them again.
            ItemCopyToClipboard.IsEnabled = false;
            NotificationPlayerInfo.Visibility = Visibility.Hidden;
            PlayerFont = ConfigMng.Instance.PlayerFontSize;
            DigClock.ClockFontSize = ConfigMng.Instance.DigitalClockFontSize;
            VideoTrackMenu.IsEnabled = false;
            AudioTrackMenu.IsEnabled = false;
            SubTrackMenu.IsEnabled = false;
            ItemSubDownload.IsEnabled = false;
            AspectMenu.IsEnabled = false;
            CropMenu.IsEnabled = false;

            // The position, recording and stream-info timers are created stopped at background
            // priority and are only wired to their handlers here. Each fires at its own interval:
            // every 500 ms, 2 s and 1 s.
            _positionUpdate = new DispatcherTimer(DispatcherPriority.Background){Interval = TimeSpan.FromMilliseconds(500), IsEnabled = false};
            _positionUpdate.Tick += PositionUpdateOnTick;

            _recTimer = new DispatcherTimer(DispatcherPriority.Background){Interval = TimeSpan.FromSeconds(2), IsEnabled = false};
            _recTimer.Tick += OnRecTimerOnTick;

            _streamInfoTimer = new DispatcherTimer(DispatcherPriority.Background){Interval = TimeSpan.FromSeconds(1), IsEnabled = false};
            _streamInfoTimer.Tick += StreamInfoTimerOnTick;

            MaxVolume = ConfigMng.Instance.MaxVolume;
            // A stored maximum of zero or less counts as unset. It is replaced by 130 and saved
            // back, so the next load reads a valid value.
            if (MaxVolume <= 0)
            {
                MaxVolume = 130d;
                ConfigMng.Instance.MaxVolume = MaxVolume;
            }

            VolumePlayer = ConfigMng.Instance.Volume;
            // A saved volume above the cap is lowered to the cap and persisted. For example, a
            // saved 150 with a maximum of 130 becomes 130.
            if (VolumePlayer > _maxVolume)
            {
                ConfigMng.Instance.Volume = _maxVolume;
                VolumePlayer = _maxVolume;
            }

            _logoWidth = AppSettings.Main.Width;
            _logoHeight = AppSettings.Main.Height;

            // The engine is created with the validated volume limits and sized to the main window,
            // and it starts in keep-open mode so playback does not close the file at its end.
            Player = new MpvPlayer
            {
                MaxVolume = _maxVolume,
                Volume = _volumePlayer,
                AutoPlay = true,
                KeepOpen = KeepOpen.Yes,
                Width = (int)_logoWidth,
                Height = (int)_logoHeight,
            };

            // If the player is missing, the else branch throws. Every line after this block
            // therefore dereferences _player without checking it.
            if (_player != null)
            {
                _player.OsdFontSize = 25;
                _player.OsdColor = "#CCFFFFFF";
                _player.OsdBorderSize = 2;
                _player.OsdBorderColor = "#DD322640";
                _player.IsDeinterlace = ConfigMng.Instance.Deinterlace;
                DeinterlaceMenu.IsChecked = ConfigMng.Instance.Deinterlace;
                _player.LoadConfig(Path.Combine(AppSettings.BaseDirectory, "mpv.conf"));
                _player.LoadScripts(Path.Combine(AppSettings.BaseDirectory, "Scripts"));
                // Replaces the current file with the literal "null" before the logo is shown, so
                // the engine starts with a file command already issued.
                _player.Command(new[] { "loadfile", "null", "replace" });
                _player.ShowLogo();
            }
            else
            {
                throw new ArgumentNullException(nameof(MpvPlayer));
            }

            if (!_playerDeinterlace.IsEmpty())
            {
                // The deinterlace label is shown without its colon characters.
                DeinterlaceMenu.Header = _playerDeinterlace.TrimFast(':');
            }

            // The audio menu stays disabled unless the engine reports at least one device.
            var audioDeviceList = _player.AudioDeviceList();
            AudioDeviceMenu.IsEnabled = false;
            if (audioDeviceList != null && audioDeviceList.Count > 0)
            {
                string id;
                // With no saved device, the engine's current device is adopted and saved, falling
                // back to "auto" when that is blank. With a saved device, the saved one is pushed
                // into the engine. Either way, id ends up holding the device that should appear
                // checked.
                if (ConfigMng.Instance.AudioDevice.IsEmpty())
                {
                    id = _player.AudioDevice.TrimFast();
                    if (id.IsEmpty())
                    {
                        id = "auto";
                    }
                    ConfigMng.Instance.AudioDevice = id;
                }
                else
                {
                    id = ConfigMng.Instance.AudioDevice.TrimFast();
                    _player.AudioDevice = id;
                }

                // Devices with an empty name are skipped by the filter. Each menu item keeps the
                // trimmed device name in Uid, and the item whose name equals id is pre-checked.
                // For example, id "auto" checks the "auto" entry.
                audioDeviceList.FindAllEnumerable(x =>
                {
                    var item = new MenuItem
                    {
                        Header = x.description,
                        Uid = x.name.TrimFast()
                    };

                    if (id.EqualsFast(x.name))
                    {
                        item.IsChecked = true;
                    }
                    item.Click += AudioDevice_Click;
                    AudioDeviceMenu.Items.Add(item);
                }, x => !x.name.IsEmpty());

                AudioDeviceMenu.IsEnabled = true;
            }

            var playlistWidth = ConfigMng.Instance.PlaylistWidth;
            // The playlist is kept at least 100 px narrower than the page, and a clamped width is
            // saved. For example, a saved width of 900 on an 800 px page becomes 700.
            if (playlistWidth > ActualWidth - 100)
            {
                playlistWidth = ActualWidth - 100;
                ConfigMng.Instance.PlaylistWidth = playlistWidth;
            }

            RightPanel.Width = playlistWidth;
            RightPanel.Visibility = Visibility.Hidden;
            ClickTogglePlaylist();

            try
            {
                // Stored codes map to repeat modes: 1 is One, 2 is Shuffle and 3 is All. Any other
                // value becomes Off and is saved back as 0.
                var mode = ConfigMng.Instance.RepeatMode;
                switch (mode)
                {
                case 1:
                    RepeatMode = RepeatMethod.One;
                    RepeatPath.Data = _playerRepeatOne;
                    break;
                case 2:
                    RepeatMode = RepeatMethod.Shuffle;
                    RepeatPath.Data = _playerRepeatShuffle;
                    break;
                case 3:
                    RepeatMode = RepeatMethod.All;
                    RepeatPath.Data = _playerRepeatAll;
                    break;
                default:
                    RepeatMode = RepeatMethod.Off;
                    RepeatPath.Data = _playerRepeatOff;
                    ConfigMng.Instance.RepeatMode = 0;
                    break;
                }
            }
            catch { }

            _lastMousePosition = new Point(0, 0);
            // A left double-click toggles fullscreen. A single left click hides the playlist when
            // auto-hide is on, and outside fullscreen it records the pointer position and passes
            // the main window handle to SysCommands.WindowDragMove.
            Videoview.MouseDown += (o, args) =>
            {
                try
                {
                    if (args.ChangedButton == MouseButton.Left)
                    {
                        if (args.ClickCount == 2)
                        {
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                ToggleFullscreen();
                            });
                        }
                        else
                        {
                            if (TogglePlaylist && ConfigMng.Instance.AutohidePlaylist)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    HidePlaylist_Click(o, new RoutedEventArgs());
                                });
                            }

                            if (_screenState != ScreenState.Fullscreen)
                            {
                                _lastMousePosition = args.GetPosition(this);
                                SysCommands.WindowDragMove(AppSettings.Main.HWnd);
                            }
                        }
                    }
                }
                catch { }
            };

            _lastMouseMoveTime = DateTime.UtcNow;
            // Only a real change in position refreshes the idle time. A MouseMove raised while the
            // pointer stays still therefore does not keep the controls visible, but it still
            // restarts the idle timer.
            Videoview.MouseMove += (o, args) =>
            {
                try
                {
                    var position = args.GetPosition(this);
                    if (!position.X.AboutEquals(_lastMousePosition.X) || !position.Y.AboutEquals(_lastMousePosition.Y))
                    {
                        _lastMouseMoveTime = DateTime.UtcNow;
                    }
                    _lastMousePosition = position;
                    if (!_mouseMoveTimer.IsEnabled)
                    {
                        _mouseMoveTimer.Start();
                    }
                }
                catch { }
            };

            // Leaving the view backdates the last move by 10 seconds, so the next tick treats the
            // pointer as idle at once, unless it is over one of the panels.
            Videoview.MouseLeave += (a, b) =>
            {
                try
                {
                    _lastMouseMoveTime = DateTime.UtcNow.Subtract(TimeSpan.FromSeconds(10));
                }
                catch { }
                _mouseMoveTimer.Start();
            };

            // These handlers use this timer, which is created only here. They are not run before
            // this method returns, because Loaded and mouse events are both dispatched on the UI
            // thread.
            _mouseMoveTimer = new DispatcherTimer(DispatcherPriority.Background){Interval = TimeSpan.FromMilliseconds(200), IsEnabled = false};
            _mouseMoveTimer.Tick += (a, b) =>
            {
                try
                {
                    var idleTime = DateTime.UtcNow.Subtract(_lastMouseMoveTime);
                    // Controls hide only after at least 2000 ms without movement, with no panel or
                    // bar under the pointer and the context menu closed. At 200 ms ticks that is
                    // about the tenth tick after the last move.
                    if (idleTime.TotalMilliseconds >= 2000 && !RightPanel.IsMouseOver && !BottomBar.IsMouseOver && !TopBar.IsMouseOver && !LocalPlayerMenu.IsOpen && !BorderShowList.IsMouseOver)
                    {
                        if (!BottomBar.Opacity.AboutEquals(0))
                        {
                            // The shared storyboard is cloned, so each Completed handler belongs
                            // to a single run and does not build up on the shared instance. The
                            // cursor is hidden only once the fade finishes.
                            var sbOpacityDown = _sbOpacityDown.Clone();
                            sbOpacityDown.Completed += (l, m) =>
                            {
                                BorderShowList.Visibility = Visibility.Hidden;
                                Cursor = Cursors.None;
                                Videoview.HideCursor();
                            };
                            sbOpacityDown.Begin(TopBar);
                            sbOpacityDown.Begin(BottomBar);
                            sbOpacityDown.Begin(BorderShowList);

                            // The playlist arrow slides 40 px off to the right while it fades out,
                            // and a later show animates its margin back to zero.
                            var translateX = -40.0;
                            var transformAnimationTop = new ThicknessAnimation(new Thickness(0, 0, translateX, 0), _thicknessDuration);
                            BorderShowList.BeginAnimation(MarginProperty, transformAnimationTop);
                            // The timer stops once everything is hidden. The next MouseMove or
                            // MouseLeave starts it again.
                            _mouseMoveTimer.Stop();
                        }
                        else
                        {
                            Videoview.HideCursor();
                            Cursor = Cursors.None;
                            _mouseMoveTimer.Stop();
                        }
                    }
                    else
                    {
                        // While there is activity, the bars fade in only if they are not already
                        // fully opaque. The playlist arrow comes back only while the playlist
                        // panel itself is not visible.
                        if (!BottomBar.Opacity.AboutEquals(1))
                        {
                            Cursor = Cursors.Arrow;
                            Videoview.ShowCursor();
                            var sbOpacityUp = _sbOpacityUp.Clone();
                            sbOpacityUp.Begin(TopBar);
                            sbOpacityUp.Begin(BottomBar);
                            if (RightPanel.Visibility != Visibility.Visible)
                            {
                                var sbOpacityUpRightArrow = _sbOpacityUpRightArrow.Clone();
                                BorderShowList.Visibility = Visibility.Visible;
                                sbOpacityUpRightArrow.Begin(BorderShowList);

                                var transformAnimationTop = new ThicknessAnimation(new Thickness(0), _thicknessDuration);
                                BorderShowList.BeginAnimation(MarginProperty, transformAnimationTop);
                            }
                        }
                    }
                }
                catch { }
            };

            // Ticks once a second and copies the local time into the on-screen clock.
            _clockTimer = new DispatcherTimer(DispatcherPriority.Background){Interval = TimeSpan.FromSeconds(1), IsEnabled = false};
            _clockTimer.Tick += (a, b) =>
            {
                var tm = DateTime.Now;
                DigClock.Hours = tm.Hour;
                DigClock.Minutes = tm.Minute;
                DigClock.Seconds = tm.Second;
            };

            if (ConfigMng.Instance.IsDigitalClock)
            {
                // The clock is filled in before the timer starts, so it does not show stale values
                // during the first second.
                var tm = DateTime.Now;
                DigClock.Hours = tm.Hour;
                DigClock.Minutes = tm.Minute;
                DigClock.Seconds = tm.Second;

                GetStoryboardResource<Storyboard>("ShowRecScheduleOpacity").Clone().Begin(DigClock);
                _clockTimer.Start();
            }

            var align = ConfigMng.Instance.DigitalClockAlignment;
            // Alignment codes: 0 is top-right, 1 is bottom-right, 2 is top-left and 3 is
            // bottom-left, each 50 px in from the edges and 110 px up from the bottom. Any other
            // value keeps the layout from the markup.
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
            }

            // The context-menu items are taken to follow the same order as the codes above, so the
            // code itself is the index of the item to check. Out-of-range codes check nothing.
            if (DigClock.ContextMenu != null && align >= 0 && align < 4)
            {
                ((MenuItem)DigClock.ContextMenu.Items[align]).IsChecked = true;
            }

            RightPanel.Visibility = Visibility.Hidden;
            ClickTogglePlaylist();
            NotificationPlayerInfo.Visibility = Visibility.Visible;

            // The channel count labels are shown only when AppSettings reports a positive total.
            if (AppSettings.TotalChannels > 0)
            {
                TotalChannelsBlock.Text = $"{AppSettings.TotalChannels}";
                ChannelsBlock.Visibility = Visibility.Visible;
                TotalChannelsBlock.Visibility = Visibility.Visible;
            }
            else
            {
                TotalChannelsBlock.Text = "";
                ChannelsBlock.Visibility = Visibility.Hidden;
                TotalChannelsBlock.Visibility = Visibility.Hidden;
            }

            LiveDataGrid.PreviewMouseDoubleClick += LiveDataGrid_PreviewMouseDoubleClick;
            VodDataGrid.PreviewMouseDoubleClick += VodDataGrid_PreviewMouseDoubleClick;
            SeriesDataGrid.PreviewMouseDoubleClick += SeriesDataGrid_PreviewMouseDoubleClick;
            FavoriteDataGrid.PreviewMouseDoubleClick += FavoriteDataGrid_PreviewMouseDoubleClick;
            
            // The four playlist grids and the video view all send key presses to the same page
            // handler.
            LiveDataGrid.PreviewKeyDown += PlayerPage_PreviewKeyDown;
            VodDataGrid.PreviewKeyDown += PlayerPage_PreviewKeyDown;
            SeriesDataGrid.PreviewKeyDown += PlayerPage_PreviewKeyDown;
            FavoriteDataGrid.PreviewKeyDown += PlayerPage_PreviewKeyDown;
            
            Videoview.MediaPreviewKeyDown += PlayerPage_PreviewKeyDown;
            // The wheel handler is attached both to the page preview event and to the view's own
            // media wheel event.
            PreviewMouseWheel += VideoviewOnVideoMouseWheel;
            Videoview.MediaMouseWheel += VideoviewOnVideoMouseWheel;

            ContrastSlider.Value = ConfigMng.Instance.Contrast;
            BrightnessSlider.Value = ConfigMng.Instance.Brightness;
            SaturationSlider.Value = ConfigMng.Instance.Saturation;
            HueSlider.Value = ConfigMng.Instance.Hue;
            EpgTimeTableView.SelectedItem += EpgTimeTableView_OnSelectedItem;
            EpgTimeTableView.CancelClick += CancelTimeTable_OnClick;

            // One dictionary keyed by int is kept for each of the Live, Vod and Series URL types.
            LastEntry = new SafeDictionary<UrlTypeEnum, ISafeDictionary<int, M3UEntry>>
            {
                { UrlTypeEnum.Live, new SafeDictionary<int, M3UEntry>() },
                { UrlTypeEnum.Vod, new SafeDictionary<int, M3UEntry>() },
                { UrlTypeEnum.Series, new SafeDictionary<int, M3UEntry>() }
            };

            // The first aspect item is checked as the starting choice. The try absorbs the error
            // if the menu has no items.
            try
            {
                ((MenuItem)AspectMenu.Items[0]).IsChecked = true;
            }
            catch { }

            MainWindow.DisableScreenSaver();
            MainWindow.HideContent();

            try
            {
                Focus();
            }
            catch { }

            // When the user agent starts with this prefix, the engine's version number is appended
            // to it.
            if (_playerUserAgent.StartsWithQuick("TORVIZO"))
            {
                _playerUserAgent = $"{_playerUserAgent}{_player.VersionNumber}";
            }

            // A startup entry, if present, is added to the live list and played at once.
            if (_entryArgLine != null)
            {
                _liveCollectionEntry.Add(_entryArgLine);
                PlayAsync(_entryArgLine);
            }
        }

        /// <summary>
        /// The wheel does nothing while the pointer is over the playlist, subtitle downloader,
        /// keyboard help, EPG info or timetable, so those can scroll normally.
        /// </summary>
        private void VideoviewOnVideoMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!RightPanel.IsMouseOver && !SubDownloader.IsMouseOver && !KeyboardControlInfo.IsMouseOver && !EpgViewInfo.IsMouseOver && !EpgTimeTableView.IsMouseOver)
            {
                // Any modifier state other than Ctrl alone changes the volume, by 5 for each wheel
                // event in the direction of the delta.
                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    VolumePlayer = e.Delta > 0 ? VolumePlayer + 5d : VolumePlayer - 5d;
                }
                else
                {
                    if (_player.IsMediaLoaded && _player.IsMediaLoaded)
                    {
                        // Ctrl plus the wheel zooms in steps of 0.01, but only with media loaded.
                        // The notice shows a sign and three decimals: zoom 0.02 plus one step up
                        // shows "+0.030".
                        _videoZoom = e.Delta > 0 ? _videoZoom + 0.01 : _videoZoom - 0.01;
                        _player.VideoZoom = _videoZoom;
                        NotificationMessage = _playerVideoZoom + " " + $"{_videoZoom:+0.000;-0.000}";
                    }
                }
            }
        }

        /// <summary>
        /// Each overlay page is hosted in its own frame. The frame spans both grid rows, starts
        /// fully transparent and fades in.
        /// </summary>
        public void AddPage(Page page)
        {
            var frame = new Frame();
            Grid.SetRowSpan(frame, 2);
            frame.Opacity = 0;
            frame.Content = page;
            var sbOpacityUp = _sbOpacityUp.Clone();
            LoadingOnTop.Visibility = Visibility.Visible;
            LoadingOnTop.Children.Add(frame);
            sbOpacityUp.Begin(frame);
        }

        /// <summary>
        /// Only the most recently added overlay fades out. It is detached in FinishedRemove after
        /// the animation completes, and focus goes back to the player page.
        /// </summary>
        public void RemovePage()
        {
            try
            {
                if (LoadingOnTop.Children.Count > 0)
                {
                    var ue = LoadingOnTop.Children[LoadingOnTop.Children.Count -1];
                    if (ue is FrameworkElement element)
                    {
                        var sbOpacityDown = _sbOpacityDown.Clone();
                        sbOpacityDown.Completed += (a, b) =>
                        {
                            FinishedRemove(element);
                        };
                        sbOpacityDown.Begin(element);
                    }
                }
                PlayerPage.Focus();
            }
            catch { }
        }

        /// <summary>
        /// Detaches the faded overlay, hides the overlay host and returns focus to the player page.
        /// </summary>
        private void FinishedRemove(UIElement ue)
        {
            LoadingOnTop.Children.Remove(ue);
            LoadingOnTop.Visibility = Visibility.Hidden;
            PlayerPage.Focus();
        }
        
        private void FileDragDropBehavior_OnFilesDropped(object sender, FilesDroppedEventArgs e)
        {
            if (e.Files != null)
            {
                DropFiles(e.Files);
            }
        }

        /// <summary>
        /// Each file is handled by its upper-cased extension. The second argument passed to
        /// ForEachEnumerable is _liveCollectionEntry.Count + 1, read once before any file is
        /// processed.
        /// </summary>
        private void DropFiles(string[] files)
        {
            if (files != null && files.Length > 0)
            {
                files.ForEachEnumerable((x, i) =>
                {
                    var extension = x.SafeExtension().FastToUpper();
                    
                    switch (extension)
                    {
                    // Playlist files replace the live list. A new cancellation source backs the
                    // wait overlay, whose Cancel button cancels the load and removes the overlay.
                    case ".M3U":
                    case ".TXT":
                    case ".M3U8":
                        _magCancelToken = new CancellationTokenSource();
                        var pleaseWait = new PleaseWait();
                        pleaseWait.CancelClick += (a, b) =>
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

                        // The live list is cleared and the other tabs are hidden before loading
                        // starts, so a dropped playlist offers only live content.
                        _liveCollectionEntry.Clear();
                        _isDropped = true;
                        VodTabItem.Visibility = Visibility.Hidden;
                        SeriesTabItem.Visibility = Visibility.Hidden;
                        FavoriteTabItem.Visibility = Visibility.Hidden;

                        M3UFile.Instance.TotalChannels = 0;
                        M3UFile.Instance.IsLogo = IsLogoEnabled;
                        M3UFile.Instance.LogoSize = ConfigMng.Instance.LogoSize;
                        // The playlist is parsed off the UI thread, and the token is also passed
                        // to Task.Run. When the result contains the groups key, those entries are
                        // used and the back-category button is shown. Otherwise the first value is
                        // used and the button is collapsed.
                        Task.Run(async () =>
                        {
                            var liveDict = await M3UFile.Instance.LoadFromFileAsync(x, _magCancelToken.Token);
                            if (liveDict != null && liveDict.Count > 0)
                            {
                                _liveDict = liveDict.Clone();
                                var isGroup = true;
                                if (!liveDict.TryGetValue(M3UFile.GroupsName, out var entries))
                                {
                                    entries = liveDict.FirstValue();
                                    isGroup = false;
                                }
                                InitializePlaylist(entries, isGroup, false, false);
                                await DispatcherHelper.InvokeAsyncOnUI(() =>
                                {
                                    BackLiveCategory.Visibility = isGroup ? Visibility.Visible : Visibility.Collapsed;
                                    VodTabItem.IsEnabled = false;
                                    LiveSourceCollectionView.Refresh();
                                });
                            }
                            // This runs whether or not anything loaded, so an empty or failed
                            // parse still clears the wait overlay.
                            await DispatcherHelper.InvokeAsyncOnUI(() =>
                            {
                                pleaseWait.IsArcsActive = false;
                                RemovePage();
                            });
                        }, _magCancelToken.Token);
                        break;
                    // A subtitle file takes effect only while media is loaded. It replaces the
                    // current subtitle, the track menus are reloaded through LoadAllTracks, and
                    // the file name is shown as a notice.
                    case ".SRT":
                    case ".SUB":
                    case ".VTT":
                    case ".SSA":
                    case ".ASS":
                        DispatcherHelper.CheckInvokeOnUI(() =>
                        {
                            if (_player.IsMediaLoaded)
                            {
                                _player.RemoveSubtitle();
                                _player.AddSubtitle(x);
                                NotificationMessage = _playerContextMenuSubtitle + @": " + x.SafeFileName();
                                LoadAllTracks();
                            }
                        });
                        break;
                    default:
                        // Other extensions are accepted only if they appear in
                        // Constants.DropFormats. The entry values are captured first, and the
                        // entry is then added on the UI thread as a live item with the placeholder
                        // logo, using i as its Index.
                        if (Constants.DropFormats.AnyEnumerable(a => a.EqualsFast(extension)))
                        {
                            var size = ConfigMng.Instance.LogoSize;
                            var logoVis = IsLogoEnabled ? Visibility.Visible : Visibility.Collapsed;
                            var name = x.SafeFileName();
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                _liveCollectionEntry.Add(new M3UEntry
                                {
                                    Index = i,
                                    Title = name,
                                    Url = x,
                                    LogoUrl = null,
                                    LogoSize = size,
                                    Logo = _notAvailableBitmapLogo,
                                    LogoVisible = logoVis,
                                    FavoriteVisibility = Visibility.Hidden,
                                    IsFavorite = false,
                                    Id = null,
                                    Series = null,
                                    StreamType = null,
                                    Description = null,
                                    GenreId = null,
                                    UseHttpTmpLink = 0,
                                    UrlType = UrlTypeEnum.Live
                                });
                            });
                        }
                        break;
                    }
                }, _liveCollectionEntry.Count + 1);
            }
        }
    }
}
