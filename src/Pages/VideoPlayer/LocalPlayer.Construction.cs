/*
 * Builds a player page's live, on-demand, series and favourite lists from an account's playlist
 * data, or from a bare live dictionary when no account is given. The constructor picks the request
 * user agents, collapses the tabs and buttons that the portal type or the data cannot fill, and
 * then calls the initializers. InitializePlaylist and InitializeFavoriteEntry move their work onto
 * the UI dispatcher through Task.Run. They fill observable collections that back the bound
 * collection views, then load logos concurrently from disk or over HTTP. Settings from ConfigMng
 * and localized strings are read once in the constructor and kept in fields for later use.
 */
using iptv;
using iptv.Models;
using iptv.Xtream.Entities;
using libmpv;
using libmpv.Collections;
using libmpv.Extensions;
using static BelreRen.AppSettings;
using BelreRen.Classes;
using BelreRen.Extensions;
using BelreRen.Helpers;
using BelreRen.Language;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Windows.Threading;
namespace BelreRen.Pages.VideoPlayer
{
	public partial class LocalPlayer : Page, INotifyPropertyChanged
	{
		private int _modeSeries = 1;

		private int _modeVod = 1;

		private readonly object _screenshotSyncLock = new object();

		private readonly object _openingSyncLock = new object();

		private readonly object _userinfoSyncLock = new object();

		private Visibility _mediaLoadedVisibility = Visibility.Collapsed;

		private double _durationPlayer = 100.0;

		private string _positionTime = "00:00:00";

		private string _durationTime = "00:00:00";

		private double _playerFont = 13.667;

		private string _notificationMessage = libmpv.Extensions.StringExtensions.Empty;

		private int _tabControlPrevIndex = -1;

		private int _tabControlCurrIndex = -1;

		/// <summary>
		/// 6,000,000 ticks of 100 ns each is 0.6 seconds; the two durations below are 0.3 s and 1
		/// s.
		/// </summary>
		private readonly TimeSpan _opacityDuration = new TimeSpan(6000000L);

		private readonly TimeSpan _translateXDuration = new TimeSpan(3000000L);

		private readonly TimeSpan _translateYDuration = new TimeSpan(10000000L);

		/// <summary>
		/// Both account and data must be non-null for the account path; otherwise the page runs as
		/// an M3UUrl player with no account UI. A null liveData becomes an empty dictionary, so
		/// later Count checks never see null.
		/// </summary>
		public LocalPlayer(Account account, PlaylistData data, ISafeDictionary<string, List<M3UEntry>> liveData)
		{
			InitializeComponent();
			// Sets the concurrency limit for logo loading, e.g. 4 logical processors give 8
			// concurrent loads.
			_threadCount = Environment.ProcessorCount * 2;
			FavoriteClickCommand = new RelayCommand<M3UEntry>(FavoriteClick);
			_isOsd = ConfigMng.Instance.IsOsd;
			IsLogoEnabled = ConfigMng.Instance.IsLogo;
			_fileFolderBitmapLogo = new BitmapImage(new Uri("pack://application:,,,/Icons/FileFolder.png", UriKind.Absolute));
			_notAvailableBitmapLogo = new BitmapImage(new Uri("pack://application:,,,/Icons/NotAvailable.png", UriKind.Absolute));
			_contextMenuAspectDefault = LanguageManager.GetLanguageValue("PlayerContextMenuAspectDefault");
			AspectDefaultItem.Header = _contextMenuAspectDefault;
			_playerVolumeString = LanguageManager.GetLanguageValue("PlayerVolumeString");
			_playerGenreString = LanguageManager.GetLanguageValue("PlayerGenreString");
			_playerCategoryString = LanguageManager.GetLanguageValue("PlayerCategoryString");
			_playbackFinishedString = LanguageManager.GetLanguageValue("PlayerPlaybackFinishedString");
			_repeatOneString = LanguageManager.GetLanguageValue("PlayerRepeatOneString");
			_repeatAllString = LanguageManager.GetLanguageValue("PlayerRepeatAllString");
			_shuffleString = LanguageManager.GetLanguageValue("PlayerShuffleString");
			_repeatOffString = LanguageManager.GetLanguageValue("PlayerRepeatOffString");
			_playerPlayingString = LanguageManager.GetLanguageValue("PlayerPlayingString");
			_playerPlaybackResumedString = LanguageManager.GetLanguageValue("PlayerPlaybackResumedString");
			_playerPlaybackPausedString = LanguageManager.GetLanguageValue("PlayerPlaybackPausedString");
			_playerFullscreenString = LanguageManager.GetLanguageValue("PlayerFullscreenString");
			_playerRestoreScreenString = LanguageManager.GetLanguageValue("PlayerRestoreScreenString");
			_progressBarLoadingString = LanguageManager.GetLanguageValue("ProgressBarLoadingString");
			_playerUnmutedString = LanguageManager.GetLanguageValue("PlayerUnmutedString");
			_playerMutedString = LanguageManager.GetLanguageValue("PlayerMutedString");
			_playerPlaybackStoppedString = LanguageManager.GetLanguageValue("PlayerPlaybackStoppedString");
			_playerPiPString = LanguageManager.GetLanguageValue("PlayerPiPString");
			_playerSubtitleFontSizeString = LanguageManager.GetLanguageValue("PlayerSubtitleFontSizeString");
			_playerSubtitlePositionString = LanguageManager.GetLanguageValue("PlayerSubtitlePositionString");
			_playerSubtitleDelayString = LanguageManager.GetLanguageValue("PlayerSubtitleDelayString");
			_playerResetVideoFiltersString = LanguageManager.GetLanguageValue("PlayerResetVideoFiltersString");
			_equalizerContrastString = LanguageManager.GetLanguageValue("EqualizerContrastString");
			_equalizerBrightnessString = LanguageManager.GetLanguageValue("EqualizerBrightnessString");
			_equalizerSaturationString = LanguageManager.GetLanguageValue("EqualizerSaturationString");
			_equalizerHueString = LanguageManager.GetLanguageValue("EqualizerHueString");
			_playerJumpForwardString = LanguageManager.GetLanguageValue("PlayerJumpForwardString");
			_playerJumpBackwardString = LanguageManager.GetLanguageValue("PlayerJumpBackwardString");
			_playerPlaylistOnString = LanguageManager.GetLanguageValue("PlayerPlaylistOnString");
			_playerPlaylistOffString = LanguageManager.GetLanguageValue("PlayerPlaylistOffString");
			_playerPinErrorMessage = LanguageManager.GetLanguageValue("PlayerPINErrorMessage");
			_playerAspectRatioString = LanguageManager.GetLanguageValue("PlayerContextMenuAspectRatio");
			_addedFavoriteString = LanguageManager.GetLanguageValue("AddedFavoriteString");
			_removedFavoriteString = LanguageManager.GetLanguageValue("RemovedFavoriteString");
			_playerCropVideo = LanguageManager.GetLanguageValue("PlayerCropVideoString");
			_playerVideoZoom = LanguageManager.GetLanguageValue("PlayerVideoZoomString");
			_playerDeinterlace = LanguageManager.GetLanguageValue("PlayerDeinterlaceString");
			_playerContextMenuSubtitle = LanguageManager.GetLanguageValue("PlayerContextMenuSubtitle");
			// The timetable button starts hidden and is made visible further down only for Stalker
			// portals.
			TimeTableButton.Visibility = Visibility.Collapsed;
			_sbAccountNotification = this.GetStoryboardResource<Storyboard>("AcountNotification");
			_sbShowNotification = this.GetStoryboardResource<Storyboard>("ShowNotification");
			_sbOpacityDown = this.GetStoryboardResource<Storyboard>("OpacityDown");
			_sbOpacityUp = this.GetStoryboardResource<Storyboard>("OpacityUp");
			_sbOpacityUpRightArrow = this.GetStoryboardResource<Storyboard>("OpacityUpRightArrow");
			_sbOpacityDownPlaylist = this.GetStoryboardResource<Storyboard>("OpacityDownPlaylist");
			_sbOpacityUpPlaylist = this.GetStoryboardResource<Storyboard>("OpacityUpPlaylist");
			_sbShowPlaylistAnimator = this.GetStoryboardResource<Storyboard>("ShowPlaylistAnimator");
			_sbHideEpgControlOpacity = this.GetStoryboardResource<Storyboard>("HideEpgControlOpacity");
			_guideChannelOpacity = this.GetStoryboardResource<Storyboard>("GuideChannelOpacity");
			_playerRepeatOff = this.GetStoryboardResource<Geometry>("appbar_repeatoff");
			_playerRepeatOne = this.GetStoryboardResource<Geometry>("appbar_repeatone");
			_playerRepeatAll = this.GetStoryboardResource<Geometry>("appbar_repeatall");
			_playerRepeatShuffle = this.GetStoryboardResource<Geometry>("appbar_shuffle");
			// Each observable collection is wrapped by the ListCollectionView the page binds to,
			// so the initializers only change the collections.
			_liveCollectionEntry = new ObservableCollectionEx<M3UEntry>();
			LiveSourceCollectionView = new ListCollectionView(_liveCollectionEntry);
			_vodCollectionEntry = new ObservableCollectionEx<M3UEntry>();
			VodSourceCollectionView = new ListCollectionView(_vodCollectionEntry);
			_seriesCollectionEntry = new ObservableCollectionEx<M3UEntry>();
			SeriesSourceCollectionView = new ListCollectionView(_seriesCollectionEntry);
			_favoriteCollectionEntry = new ObservableCollectionEx<M3UEntry>();
			FavoriteSourceCollectionView = new ListCollectionView(_favoriteCollectionEntry);
			// A missing hide list becomes an empty list, so InitializePlaylist can test Count
			// without a null check.
			_hideGroups = ((data?.HideGroupList != null) ? data.HideGroupList : new List<string>());
			EpgListItems = new ObservableCollectionEx<StalkerEpgItem>();
			_epgDictionary = new SafeDictionary<string, KeyValuePair<string, ISafeDictionary<string, List<StalkerEpgDataTableItem>>>>();
			_liveDict = liveData ?? new SafeDictionary<string, List<M3UEntry>>();
			_vodDict = new SafeDictionary<string, List<M3UEntry>>();
			_seriesDict = new SafeDictionary<string, List<M3UEntry>>();
			_seriesCategoryDict = new SafeDictionary<int, List<M3UEntry>>();
			// Stays null unless the no-account path finds a single "arg" entry.
			_entryArgLine = null;
			if (account != null && data != null)
			{
				AccountType = data.EntryType;
				HttpProxy = account.HttpProxy.TrimFast();
				string userAgent = account.UserAgent.TrimFast();
				// Escaped slashes are turned into plain slashes, then doubled slashes are
				// collapsed, e.g. "Mozilla\/5.0" becomes "Mozilla/5.0".
				if (!userAgent.IsEmpty())
				{
					_stbUserAgent = userAgent.FastReplace("\\/", "/").FastReplace("//", "/");
				}
				else
				{
					// With no configured agent, a Stalker portal gets the MAG set-top-box string
					// and every other portal type gets the Android browser one.
					_stbUserAgent = ((AccountType != PortalType.StalkerPortal) ? "Mozilla/5.0 (Linux; Android 10) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/102.0.5005.78 Mobile Safari/537.36" : "Mozilla/5.0 (QtEmbedded; U; Linux; C) AppleWebKit/533.3 (KHTML, like Gecko) MAG200 stbapp ver: 2 rev: 250 Safari/533.3");
				}
				string playerUserAgent = account.PlayerUserAgent.TrimFast();
				// The player agent is cleaned the same way and falls back to a fixed default when
				// blank.
				_playerUserAgent = (playerUserAgent.IsEmpty() ? "Lavf53.32.100" : playerUserAgent.FastReplace("\\/", "/").FastReplace("//", "/"));
				AccountInfo = data.AccountInfo;
				// Only an all-digit expiry is rewritten: a positive value is read as Unix seconds
				// and replaced by a formatted date string, while "0" stays as it is.
				if (AccountInfo != null && AccountInfo.exp_date.IsDigit())
				{
					long expDate = AccountInfo.exp_date.ParseLong();
					if (expDate > 0L)
					{
						AccountInfo.exp_date = expDate.ParseUnixTimestampToString();
					}
				}
				AccNameBlock.Text = account.Name;
				AccountName = account.Name;
				switch (AccountType)
				{
				case PortalType.Xtream:
				case PortalType.M3UFile:
					if (data.Entry != null && data.Entry.Count > 0)
					{
						// Builds a combined "*" list once, skipped if that key already exists.
						// Each entry is cloned so the renumbering does not change the objects in
						// the per-group lists. Example: groups of 2 and 3 channels give five
						// clones indexed 1 to 5, in the order the dictionary enumerates them.
						if (_liveDict.Count > 0 && !_liveDict.ContainsKey("*"))
						{
							List<M3UEntry> list = new List<M3UEntry>(1024);
							int index = 1;
							_liveDict.ForEach(delegate(KeyValuePair<string, List<M3UEntry>> k)
							{
								k.Value.ForEachEnumerable(delegate(M3UEntry y)
								{
									M3UEntry clone = y.Clone();
									clone.Index = index++;
									list.Add(clone);
								});
							});
							// A copy is stored, so the captured working list is not shared with
							// the dictionary.
							_liveDict.Add("*", new List<M3UEntry>(list));
						}
						InitializeLiveGenres(data.Entry);
					}
					else
					{
						BackLiveCategory.Visibility = Visibility.Collapsed;
					}
					// Each section that has no data hides its tab and its back button instead of
					// showing an empty view.
					if (data.VodCategories != null && data.VodCategories.Count > 0)
					{
						InitializeVodCategories(data.VodCategories);
					}
					else
					{
						VodTabItem.Visibility = Visibility.Collapsed;
						BackVodCategory.Visibility = Visibility.Collapsed;
					}
					if (data.SeriesCategories != null && data.SeriesCategories.Count > 0)
					{
						InitializeSeriesCategories(data.SeriesCategories);
					}
					else
					{
						SeriesTabItem.Visibility = Visibility.Collapsed;
						BackSeriesCategory.Visibility = Visibility.Collapsed;
					}
					if (data.FavoriteEntry != null && data.FavoriteEntry.Count > 0)
					{
						InitializeFavoriteEntry(data.FavoriteEntry);
					}
					else
					{
						FavoriteTabItem.Visibility = Visibility.Collapsed;
					}
					// Only Stalker portals get the reload and timetable buttons.
					if (AccountType == PortalType.StalkerPortal)
					{
						ReloadAccountButton.Visibility = Visibility.Visible;
						TimeTableButton.Visibility = Visibility.Visible;
					}
					else
					{
						ReloadAccountButton.Visibility = Visibility.Collapsed;
					}
					break;
				default:
					// For these portal types a blank configured agent always ends up as the
					// Android browser string.
					if (userAgent.IsEmpty())
					{
						_stbUserAgent = "Mozilla/5.0 (Linux; Android 10) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/102.0.5005.78 Mobile Safari/537.36";
					}
					// Portals handled here have no on-demand or series content in this page, so
					// those tabs are always hidden.
					VodTabItem.Visibility = Visibility.Collapsed;
					SeriesTabItem.Visibility = Visibility.Collapsed;
					if (data.FavoriteEntry != null && data.FavoriteEntry.Count > 0)
					{
						InitializeFavoriteEntry(data.FavoriteEntry);
					}
					else
					{
						FavoriteTabItem.Visibility = Visibility.Collapsed;
					}
					if (_liveDict != null && _liveDict.Count > 0)
					{
						bool isFirstGroup = true;
						// If the dictionary holds the group list under M3UFile.GroupsName, that
						// list is shown with the back button. Otherwise the channels of the first
						// group are shown directly and there is no category level to return to.
						if (!_liveDict.TryGetValue(M3UFile.GroupsName, out var entries))
						{
							entries = _liveDict.FirstValue();
							BackLiveCategory.Visibility = Visibility.Collapsed;
							isFirstGroup = false;
						}
						else
						{
							BackLiveCategory.Visibility = Visibility.Visible;
						}
						// isInitialize is true here, so hidden groups are removed from the group
						// list.
						InitializePlaylist(entries, isFirstGroup, isFavorite: true, isInitialize: true);
					}
					else
					{
						BackLiveCategory.Visibility = Visibility.Collapsed;
					}
					BackVodCategory.Visibility = Visibility.Collapsed;
					BackSeriesCategory.Visibility = Visibility.Collapsed;
					EpgButton.Visibility = Visibility.Collapsed;
					ReloadAccountButton.Visibility = Visibility.Collapsed;
					break;
				}
			}
			else
			{
				_playerUserAgent = AppSettings.AppUserAgent;
				_stbUserAgent = "Mozilla/5.0 (Linux; Android 10) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/102.0.5005.78 Mobile Safari/537.36";
				AccountType = PortalType.M3UUrl;
				AccountName = libmpv.Extensions.StringExtensions.Empty;
				AccBlock.Visibility = Visibility.Collapsed;
				AccNameBlock.Visibility = Visibility.Collapsed;
				ChannelsBlock.Visibility = Visibility.Collapsed;
				TotalChannelsBlock.Visibility = Visibility.Collapsed;
				ReloadAccountButton.Visibility = Visibility.Collapsed;
				BackLiveCategory.Visibility = Visibility.Collapsed;
				VodTabItem.Visibility = Visibility.Collapsed;
				SeriesTabItem.Visibility = Visibility.Collapsed;
				FavoriteTabItem.Visibility = Visibility.Collapsed;
				BackSeriesCategory.Visibility = Visibility.Collapsed;
				EpgButton.Visibility = Visibility.Collapsed;
				BackVodCategory.Visibility = Visibility.Collapsed;
				if (_liveDict != null && _liveDict.Count > 0)
				{
					List<M3UEntry> entries;
					// A dictionary holding only an "arg" key supplies a single entry that is
					// stored in _entryArgLine with the not-available logo. No playlist is built
					// for it.
					if (_liveDict.Count == 1 && _liveDict.TryGetValue("arg", out entries))
					{
						if (entries.Count > 0)
						{
							_entryArgLine = entries[0];
							_entryArgLine.Logo = _notAvailableBitmapLogo;
						}
					}
					else
					{
						bool isFirstGroup = true;
						if (!_liveDict.TryGetValue(M3UFile.GroupsName, out entries))
						{
							entries = _liveDict.FirstValue();
							BackLiveCategory.Visibility = Visibility.Collapsed;
							isFirstGroup = false;
						}
						else
						{
							BackLiveCategory.Visibility = Visibility.Visible;
						}
						// isInitialize is left false, and _hideGroups is empty on this path
						// anyway, so no groups are removed.
						InitializePlaylist(entries, isFirstGroup, isFavorite: true);
					}
				}
			}
			_screenState = ScreenState.Normal;
			SearchBoxClearCommand = new RelayCommand(SearchBoxClear);
			RaisePropertyChanged(nameof(SearchBoxClearCommand));
		}

		/// <summary>
		/// Replaces the live list with data, shown either as category folders (isGroup) or as
		/// channels. Null or empty data leaves the current list untouched. The entries are changed
		/// in place, so the same objects held in the dictionaries keep the new logo size,
		/// visibility and favourite settings.
		/// </summary>
		public void InitializePlaylist(List<M3UEntry> data, bool isGroup, bool isFavorite = false, bool isInitialize = false)
		{
			if (data == null || data.Count == 0)
			{
				return;
			}
			// The work is queued on the thread pool and then run on the UI dispatcher, because it
			// changes bound collections and the page's controls.
			Task.Run(async delegate
			{
				await DispatcherHelper.InvokeSynchronouslyOnUI(async delegate
				{
					_liveCollectionEntry.Clear();
					double logoSize = ConfigMng.Instance.LogoSize;
					// Logos are hidden only for channel lists when logos are disabled; group rows
					// always show the folder icon.
					Visibility logoVisible = ((!IsLogoEnabled && !isGroup) ? Visibility.Collapsed : Visibility.Visible);
					// Checked once, so the per-entry title search below is skipped when there are
					// no favourites.
					bool isFav = _favoriteCollectionEntry.Count > 0;
					// The favourite toggle appears only on channel rows, and only when the caller
					// asks for favourite support.
					Visibility favoriteVisible = ((!isGroup & isFavorite) ? Visibility.Visible : Visibility.Collapsed);
					List<M3UEntry> list = new List<M3UEntry>(256);
					data.ForEachEnumerable(delegate(M3UEntry x)
					{
						x.LogoSize = logoSize;
						if (isGroup)
						{
							x.Logo = _fileFolderBitmapLogo;
						}
						x.LogoVisible = logoVisible;
						x.UrlType = UrlTypeEnum.Url;
						x.FavoriteVisibility = favoriteVisible;
						if (!isGroup && isFavorite)
						{
							// An entry is marked as a favourite when any favourite has an equal
							// title, which costs one scan of the favourites per channel.
							x.IsFavorite = isFav && _favoriteCollectionEntry.AnyEnumerable((M3UEntry y) => y.Title.EqualsFast(x.Title));
						}
						list.Add(x);
					});
					// Hidden groups are filtered only when the group list is first built.
					// Non-bitwise && short-circuits after the bitwise & of the first two flags.
					// For each hidden name, only the first group with that title is removed, and
					// names with no match are ignored.
					if (isInitialize & isGroup && _hideGroups.Count > 0)
					{
						foreach (string hideGroup in _hideGroups)
						{
							int hideIndex = list.FindIndex((M3UEntry x) => x.Title.EqualsFast(hideGroup));
							if (hideIndex != -1)
							{
								list.RemoveAt(hideIndex);
							}
						}
						// Renumbers the remaining groups so no gaps are left where hidden groups
						// were removed.
						list.ForEachEnumerable(delegate(M3UEntry y, int i)
						{
							y.Index = i;
						}, 1);
						// Makes the fifth context-menu item visible when groups were filtered. A
						// menu with fewer items, or an item that is not a MenuItem, throws, and
						// the exception is only written to the console.
						if (LiveDataGrid.ContextMenu != null)
						{
							try
							{
								((MenuItem)LiveDataGrid.ContextMenu.Items[4]).Visibility = Visibility.Visible;
							}
							catch (Exception ex)
							{
								Console.WriteLine(ex);
							}
						}
					}
					// Added in one AddRange call rather than entry by entry.
					if (list.Count > 0)
					{
						_liveCollectionEntry.AddRange(list);
					}
					if (isGroup)
					{
						// Keeps a separate copy of the group list, so the later clearing of the
						// live collection does not empty it, and enables the back button.
						_liveCategory = ((list.Count > 0) ? new List<M3UEntry>(list) : new List<M3UEntry>());
						BackLiveCategory.IsEnabled = true;
					}
					else if (IsLogoEnabled)
					{
						// Logos are fetched only for channel lists, at most _threadCount at a
						// time. HTTP URLs are downloaded with the STB agent and the proxy; other
						// URLs are loaded as local images. An empty URL or a null result falls
						// back to the not-available icon.
						await _liveCollectionEntry.ParallelForEachAsync(async delegate(M3UEntry x, CancellationToken t)
						{
							if (!x.LogoUrl.IsEmpty())
							{
								ImageSource logo = (x.LogoUrl.IsHttp() ? (await x.LogoUrl.DownloadRemoteImageAsync(_stbUserAgent, HttpProxy, t)) : (await x.LogoUrl.LoadImage()));
								x.Logo = logo ?? _notAvailableBitmapLogo;
							}
							else
							{
								x.Logo = _notAvailableBitmapLogo;
							}
						}, _threadCount).ConfigureAwait(false);
					}
				});
			});
		}

		/// <summary>
		/// Rebuilds the favourites tab from a list of StalkerChannel items; a null list changes
		/// nothing. Entries are numbered through ForEachEnumerable with 1 passed as its extra
		/// argument, as in InitializePlaylist. Each entry is built as a live stream flagged as a
		/// favourite, and its logo starts as null.
		/// </summary>
		public void InitializeFavoriteEntry(IList favorite)
		{
			if (favorite != null)
			{
				Task.Run(async delegate
				{
					await DispatcherHelper.InvokeSynchronouslyOnUI(async delegate
					{
						_favoriteCollectionEntry.Clear();
						double logoSize = ConfigMng.Instance.LogoSize;
						// Mac portal favourites never show logos, whatever the logo setting is.
						Visibility logoVisible = ((!IsLogoEnabled || AccountType == PortalType.Mac) ? Visibility.Collapsed : Visibility.Visible);
						Visibility favoriteVisible = Visibility.Visible;
						favorite.ForEachEnumerable(delegate(StalkerChannel x, int i)
						{
							_favoriteCollectionEntry.Add(new M3UEntry
							{
								Index = i,
								Title = x.name.TrimFast(),
								Url = x.cmd,
								LogoUrl = x.logo,
								LogoSize = logoSize,
								Logo = null,
								LogoVisible = logoVisible,
								FavoriteVisibility = favoriteVisible,
								IsFavorite = true,
								Id = x.id,
								Series = null,
								StreamType = "live",
								Description = null,
								GenreId = x.tv_genre_id,
								UseHttpTmpLink = x.use_http_tmp_link,
								UrlType = UrlTypeEnum.Url
							});
						}, 1);
						// The tab is only made visible here and is never hidden, so an empty
						// result leaves the visibility the constructor set.
						if (_favoriteCollectionEntry.Count > 0)
						{
							FavoriteTabItem.Visibility = Visibility.Visible;
						}
						// The view is refreshed after the whole batch has been added, so the list
						// is redrawn once.
						FavoriteSourceCollectionView.Refresh();
						if (IsLogoEnabled)
						{
							// Logos load concurrently, just as in InitializePlaylist. Any
							// exception ends the loading without reaching the page, and logos
							// already assigned stay in place. A non-HTTP URL is passed to
							// LoadImage and a null result becomes the not-available icon.
							try
							{
								if (_favoriteCollectionEntry != null && _favoriteCollectionEntry.Count > 0)
								{
									await _favoriteCollectionEntry.ParallelForEachAsync(async delegate(M3UEntry x, CancellationToken t)
									{
										x.Logo = ((!x.LogoUrl.IsHttp()) ? (await x.LogoUrl.LoadImage()) : (await x.LogoUrl.DownloadRemoteImageAsync(_stbUserAgent, HttpProxy, t))) ?? _notAvailableBitmapLogo;
									}, _threadCount).ConfigureAwait(false);
								}
							}
							catch
							{
							}
						}
					});
				});
			}
		}
	}
}
