/*
 * Holds the state of the video player page: the notice texts, timers, cancellation sources, the
 * live, film, series and favourite channel lists with their lookup dictionaries, and the bindable
 * properties the page's bindings read. FilterText puts a title filter on the collection view of
 * whichever tab is selected. VolumePlayer keeps the volume between 0 and MaxVolume, passes it to
 * the mpv player, shows a notice and saves it to ConfigMng. NotificationMessage and
 * EpgNotification do nothing unless _isOsd is true, and they start their storyboards on the UI
 * thread through DispatcherHelper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using iptv;
using iptv.Models;
using iptv.Xtream.Entities;

using libmpv.Collections;
using libmpv.Extensions;
using libmpv.Player;

using static BelreRen.AppSettings;
using BelreRen.Classes;
using BelreRen.Controls.Subtitles;
using BelreRen.Helpers;

using Application = System.Windows.Application;
using Path = System.IO.Path;

namespace BelreRen.Pages.VideoPlayer
{
	/// <summary>
	/// Interaction logic for LocalPlayer.xaml
	/// </summary>
	public partial class LocalPlayer : Page, INotifyPropertyChanged
	{
		#region strings

		private readonly string _contextMenuAspectDefault;
		/// <summary>
		/// Start of the volume notice. VolumePlayer adds a space, the volume cut to an integer and
		/// a percent sign, so a volume of 37.8 shows as this text followed by " 37%".
		/// </summary>
		private readonly string _playerVolumeString;
		private readonly string _playerGenreString;
		private readonly string _playerCategoryString;
		private readonly string _playbackFinishedString;

		private readonly string _repeatOneString;
		private readonly string _repeatAllString;
		private readonly string _shuffleString;
		private readonly string _repeatOffString;

		private readonly string _playerPlayingString;
		private readonly string _playerPlaybackResumedString;

		private readonly string _playerPlaybackPausedString;
		private readonly string _playerFullscreenString;
		private readonly string _playerRestoreScreenString;
		private readonly string _progressBarLoadingString;
		private readonly string _playerUnmutedString;
		private readonly string _playerMutedString;
		private readonly string _playerPlaybackStoppedString;
		private readonly string _playerPiPString;
		private readonly string _playerSubtitleFontSizeString;
		private readonly string _playerSubtitlePositionString;
		private readonly string _playerSubtitleDelayString;
		private readonly string _playerResetVideoFiltersString;
		private readonly string _equalizerContrastString;
		private readonly string _equalizerBrightnessString;
		private readonly string _equalizerSaturationString;
		private readonly string _equalizerHueString;
		private readonly string _playerJumpForwardString;
		private readonly string _playerJumpBackwardString;
		private readonly string _playerPlaylistOnString;
		private readonly string _playerPlaylistOffString;
		private readonly string _playerPinErrorMessage;
		private readonly string _playerAspectRatioString;
		private readonly string _addedFavoriteString;
		private readonly string _removedFavoriteString;
		private readonly string _playerCropVideo;
		private readonly string _playerVideoZoom;
		private readonly string _playerDeinterlace;
		private readonly string _playerContextMenuSubtitle;

		#endregion

		#region timer

		private DispatcherTimer _contentUpdate;
		private DispatcherTimer _positionUpdate;
		private DispatcherTimer _streamInfoTimer;
		private DispatcherTimer _clockTimer;
		private DateTime _lastMouseMoveTime;
		private Point _lastMousePosition;
		private DispatcherTimer _mouseMoveTimer;
		private DispatcherTimer _recTimer;

		#endregion

		#region img token

		private CancellationTokenSource _logoCancelToken;
		private CancellationTokenSource _magCancelToken;

		private CancellationTokenSource _playCancelToken;

		#endregion

		#region lists and storyboards

		#region for epg

		private StalkerEpgItem _epgItemTemp;
		private IList<M3UEntry> _liveCategory;
		private IList<M3UEntry> _vodCategory;
		/// <summary>
		/// Unlike the live and film dictionaries, which use string keys, this one groups series
		/// entries under an int key.
		/// </summary>
		private ISafeDictionary<int, List<M3UEntry>> _seriesCategoryDict;
		#endregion

		#region ObservableCollectionEx

		private ObservableCollectionEx<M3UEntry> _liveCollectionEntry;
		private ObservableCollectionEx<M3UEntry> _vodCollectionEntry;
		private ObservableCollectionEx<M3UEntry> _seriesCollectionEntry;
		private ObservableCollectionEx<M3UEntry> _favoriteCollectionEntry;
		/// <summary>
		/// Maps a string key to a pair made of a string and an inner dictionary, which maps string
		/// keys to lists of StalkerEpgDataTableItem.
		/// </summary>
		private ISafeDictionary<string, KeyValuePair<string, ISafeDictionary<string, List<StalkerEpgDataTableItem>>>> _epgDictionary;

		#endregion

		#region dictionary

		private ISafeDictionary<string, List<M3UEntry>> _liveDict;
		private ISafeDictionary<string, List<M3UEntry>> _vodDict;
		private ISafeDictionary<string, List<M3UEntry>> _seriesDict;

		#endregion

		private Duration _thicknessDuration;
		private readonly Storyboard _sbAccountNotification;
		private readonly Storyboard _sbShowNotification;
		private readonly Storyboard _sbOpacityDown;
		private readonly Storyboard _sbOpacityDownPlaylist;
		private readonly Storyboard _sbOpacityUp;
		private readonly Storyboard _sbOpacityUpRightArrow;
		private readonly Storyboard _sbOpacityUpPlaylist;
		private readonly Storyboard _sbShowPlaylistAnimator;
		private readonly Storyboard _sbHideEpgControlOpacity;
		private readonly Storyboard _guideChannelOpacity;


		#endregion

		#region page state

		private ScreenState _screenState;
		private int _threadCount;
		private double _videoZoom;
		private double _logoWidth;
		private double _logoHeight;
		private bool _isDropped;
		private bool _isOsd;
		/// <summary>
		/// Marked volatile so that a read on one thread sees the latest write from another thread
		/// without taking a lock.
		/// </summary>
		private volatile bool _isReturn;
		private readonly string _stbUserAgent;
		private string _playerUserAgent;

		#endregion

		#region INotifyPropertyChanged

		private IMpvPlayer _player;

		/// <summary>
		/// Backing field for IsCaptureInProgress. Read and write it only through that property,
		/// which takes _screenshotSyncLock.
		/// </summary>
		private bool _isCaptureInProgress;
		private bool _isUserInfoOpen;
		private bool _isOpeningUrl;
		private string AccountName { get; set; }
		private string CurrentVodName { get; set; }
		private string CurrentSeriesName { get; set; }
		private PortalType AccountType { get; set; }
		private RepeatMethod RepeatMode { get; set; }

		private StalkerUserInfo AccountInfo { get; set; }
		private M3UEntry CurrentEntry { get; set; }
		private M3UEntry RecallEntry { get; set; }
		/// <summary>
		/// Two-level lookup: first by UrlTypeEnum, then by an int key, ending in an M3UEntry.
		/// </summary>
		private ISafeDictionary<UrlTypeEnum, ISafeDictionary<int, M3UEntry>> LastEntry { get; set; }
		private bool IsRepeatEnabled { get; set; }
		private bool IsLogoEnabled { get; set; }
		private bool IsInstallEvent { get; set; }

		public string HttpProxy { get; set; }

		/// <summary>
		/// Setting the player raises PropertyChanged but does not apply MaxVolume or VolumePlayer
		/// to it. Those setters reach the player only if _player is already non-null when they run.
		/// </summary>
		public IMpvPlayer Player
		{
			get => _player;
			set
			{
				_player = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Each of these three properties guards its field with its own lock. A read or write is
		/// atomic, but a check followed by a set across two calls is not.
		/// </summary>
		private bool IsCaptureInProgress
		{
			get { lock (_screenshotSyncLock) return _isCaptureInProgress; }
			set { lock (_screenshotSyncLock) _isCaptureInProgress = value; }
		}

		private bool IsUserInfoOpen
		{
			get { lock (_userinfoSyncLock) return _isUserInfoOpen; }
			set { lock (_userinfoSyncLock) _isUserInfoOpen = value; }
		}

		private bool IsOpeningUrl
		{
			get { lock (_openingSyncLock) return _isOpeningUrl; }
			set { lock (_openingSyncLock) _isOpeningUrl = value; }
		}
		#endregion

		#region ICommand

		public IRelayCommand FavoriteClickCommand { get; }
		public IRelayCommand SearchBoxClearCommand { get; }

		#endregion

		#region ListCollectionView

		private ListCollectionView _liveSourceCollectionView;
		private ListCollectionView _vodSourceCollectionView;
		private ListCollectionView _seriesSourceCollectionView;
		private ListCollectionView _favoriteSourceCollectionView;

		/// <summary>
		/// The setter casts to ListCollectionView, so assigning any other ICollectionView
		/// implementation throws InvalidCastException. The same holds for the three views below.
		/// </summary>
		public ICollectionView LiveSourceCollectionView
		{
			get => _liveSourceCollectionView;
			set
			{
				_liveSourceCollectionView = (ListCollectionView)value;
				RaisePropertyChanged();
			}
		}

		public ICollectionView VodSourceCollectionView
		{
			get => _vodSourceCollectionView;
			set
			{
				_vodSourceCollectionView = (ListCollectionView)value;
				RaisePropertyChanged();
			}
		}

		public ICollectionView SeriesSourceCollectionView
		{
			get => _seriesSourceCollectionView;
			set
			{
				_seriesSourceCollectionView = (ListCollectionView)value;
				RaisePropertyChanged();
			}
		}

		public ICollectionView FavoriteSourceCollectionView
		{
			get => _favoriteSourceCollectionView;
			set
			{
				_favoriteSourceCollectionView = (ListCollectionView)value;
				RaisePropertyChanged();
			}
		}

		#endregion

		#region filter and toggles

		private string _filterText;
		private bool _toggleFullscreenState;
		private bool _togglePlaylist;
		private bool _toggleIsPlaying;

		/// <summary>
		/// Changes only the view of the selected tab, and Favorites is used when none of Live, Vod
		/// or Series is selected. Other tabs keep whatever filter they already had, so switching
		/// tabs does not clear or apply the current text.
		/// </summary>
		public string FilterText
		{
			get => _filterText;
			set
			{
				_filterText = value;
				if (_filterText.IsEmpty())
				{
					if (LiveTabItem.IsSelected)
						LiveSourceCollectionView.Filter = null;
					else if (VodTabItem.IsSelected)
						VodSourceCollectionView.Filter = null;
					else if (SeriesTabItem.IsSelected)
						SeriesSourceCollectionView.Filter = null;
					else
						FavoriteSourceCollectionView.Filter = null;
				}
				else
				{
					// Each lambda reads the _filterText field when it runs, not a copy. An entry
					// titled "BBC News" passes the filter "News" because FastIndexOfIgnoreCase
					// returns a position other than -1.
					if (LiveTabItem.IsSelected)
						LiveSourceCollectionView.Filter =
							o => ((M3UEntry)o).Title.FastIndexOfIgnoreCase(_filterText) != -1;
					else if (VodTabItem.IsSelected)
						VodSourceCollectionView.Filter =
							o => ((M3UEntry)o).Title.FastIndexOfIgnoreCase(_filterText) != -1;
					else if (SeriesTabItem.IsSelected)
						SeriesSourceCollectionView.Filter =
							o => ((M3UEntry)o).Title.FastIndexOfIgnoreCase(_filterText) != -1;
					else
						FavoriteSourceCollectionView.Filter =
							o => ((M3UEntry)o).Title.FastIndexOfIgnoreCase(_filterText) != -1;
				}
				RaisePropertyChanged();
			}
		}

		public bool ToggleFullscreenState
		{
			get => _toggleFullscreenState;
			set
			{
				_toggleFullscreenState = value;
				RaisePropertyChanged();
			}
		}

		public bool TogglePlaylist
		{
			get => _togglePlaylist;
			set
			{
				_togglePlaylist = value;
				RaisePropertyChanged();
			}
		}

		public bool ToggleIsPlaying
		{
			get => _toggleIsPlaying;
			set
			{
				_toggleIsPlaying = value;
				RaisePropertyChanged();
			}
		}

		public Visibility MediaLoadedVisibility
		{
			get => _mediaLoadedVisibility;
			set
			{
				_mediaLoadedVisibility = value;
				RaisePropertyChanged();
			}
		}

		#endregion

		#region player state

		private bool _toggleIsMuted;
		private double _positionPlayer;
		private double _maxVolume;
		private double _volumePlayer;
		private StalkerEpgItem _epgNotification;
		private ObservableCollectionEx<StalkerEpgItem> _epgListItems;
		private bool _isBuffering;

		public bool ToggleIsMuted
		{
			get => _toggleIsMuted;
			set
			{
				_toggleIsMuted = value;
				RaisePropertyChanged();
			}
		}

		public double PositionPlayer
		{
			get => _positionPlayer;
			set
			{
				_positionPlayer = value;
				RaisePropertyChanged();
			}
		}

		public double DurationPlayer
		{
			get => _durationPlayer;
			set
			{
				_durationPlayer = value;
				RaisePropertyChanged();
			}
		}
		public string PositionTime
		{
			get => _positionTime;
			set
			{
				_positionTime = value;
				RaisePropertyChanged();
			}
		}

		public string DurationTime
		{
			get => _durationTime;
			set
			{
				_durationTime = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Raising the cap does not clamp the current volume. With a volume of 150 and a new cap of
		/// 100, the volume stays at 150 until VolumePlayer is set again.
		/// </summary>
		public double MaxVolume
		{
			get => _maxVolume;
			set
			{
				_maxVolume = value;
				if (_player != null)
					_player.MaxVolume = _maxVolume;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Clamps to the range 0 to _maxVolume, so with a cap of 100 a value of 130 becomes 100 and
		/// -5 becomes 0. The notice and the player update happen only when a player exists, but the
		/// clamped value is saved to ConfigMng in every case.
		/// </summary>
		public double VolumePlayer
		{
			get => _volumePlayer;
			set
			{
				_volumePlayer = value;
				if (_volumePlayer < 0)
					_volumePlayer = 0;
				else if (_volumePlayer > _maxVolume)
					_volumePlayer = _maxVolume;

				if (_player != null)
				{
					_player.Volume = _volumePlayer;
					NotificationMessage = _playerVolumeString + " " + (int)_volumePlayer + "%";
				}
				ConfigMng.Instance.Volume = _volumePlayer;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Values below 8 are replaced by 12.667 rather than by 8, so setting 6 gives 12.667.
		/// Values of 8 or more are kept as given.
		/// </summary>
		public double PlayerFont
		{
			get => _playerFont;
			set
			{
				_playerFont = value;
				if (_playerFont < 8)
					_playerFont = 12.667;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// When _isOsd is false the setter returns before storing the value, so the old message
		/// stays. An empty message hides the panel by setting its opacity to 0 and returns before
		/// RaisePropertyChanged.
		/// </summary>
		public string NotificationMessage
		{
			get => _notificationMessage;
			set
			{
				if (!_isOsd) return;
				_notificationMessage = value;
				DispatcherHelper.CheckBeginInvokeOnUI(() =>
				{
					if (_notificationMessage.IsEmpty())
					{
						NotificationPlayerInfo.Opacity = 0;
						return;
					}
					else
					{
						// Uses the account storyboard while the user info panel is open, and the
						// normal notice storyboard otherwise. Each run starts on a clone of the
						// storyboard.
						if (IsUserInfoOpen)
							_sbAccountNotification.Clone().Begin(NotificationPlayerInfo);
						else _sbShowNotification.Clone().Begin(NotificationPlayerInfo);
					}
					RaisePropertyChanged();
				});
			}
		}

		/// <summary>
		/// A null value only hides the control, and only when it is not already collapsed. The
		/// stored _epgNotification is not cleared, so the getter still returns the last item. Both
		/// branches raise PropertyChanged on the UI thread.
		/// </summary>
		public StalkerEpgItem EpgNotification
		{
			get => _epgNotification;
			set
			{
				if (!_isOsd) return;
				DispatcherHelper.CheckBeginInvokeOnUI(() =>
				{
					if (value == null)
					{
						if (NotificationsEpgInfo.Visibility != Visibility.Collapsed)
							_sbHideEpgControlOpacity.Clone().Begin(NotificationsEpgInfo);
					}
					else
					{
						_epgNotification = value;
						_sbShowNotification.Clone().Begin(NotificationsEpgInfo);
					}
					RaisePropertyChanged();
				});
			}
		}

		public ObservableCollectionEx<StalkerEpgItem> EpgListItems
		{
			get => _epgListItems;
			set
			{
				_epgListItems = value;
				RaisePropertyChanged();
			}
		}

		private readonly Geometry _playerRepeatOff;
		private readonly Geometry _playerRepeatOne;
		private readonly Geometry _playerRepeatAll;
		private readonly Geometry _playerRepeatShuffle;

		/// <summary>
		/// PropertyChanged is raised only when the value actually changes, so repeated buffering
		/// reports with the same state do not trigger the bindings.
		/// </summary>
		public bool IsBuffering
		{
			get => _isBuffering;
			set
			{
				if (_isBuffering != value)
				{
					_isBuffering = value;
					RaisePropertyChanged();
				}
			}
		}

		private readonly ImageSource _fileFolderBitmapLogo;
		private readonly ImageSource _notAvailableBitmapLogo;
		private readonly M3UEntry _entryArgLine;
		private readonly List<string> _hideGroups;
		private bool _isPip;
		private bool _resizeInProcess;

		#endregion
	}
}
