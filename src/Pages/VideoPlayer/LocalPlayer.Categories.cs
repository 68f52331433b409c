/*
 * Builds the category lists shown in the live, VOD and series tabs from a provider's category
 * objects, and keeps the account's favourites list and its saved file in step when an entry is
 * toggled. Each Initialize method returns at once and does its work on the UI dispatcher. There it
 * clears its bound collection, adds a synthetic "All" row when the provider has none, then adds
 * one row per Xtream or Stalker category depending on AccountType. Each also keeps a separate
 * snapshot of what it built (_liveCategory, _vodCategory or a _seriesCategoryDict entry) and
 * enables its back button. FavoriteClick adds or removes an entry in _favoriteCollectionEntry,
 * then either writes the whole list on a worker thread or, once the list is empty, hides the tab
 * and deletes the file.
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
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace BelreRen.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        #region Category lists

        /// <summary>
        /// Fills _liveCollectionEntry with one row per live genre. Unlike the VOD and series
        /// versions, the "All" row here depends on _liveDict holding data. Rows whose titles are in
        /// _hideGroups are left out of the visible list but kept in _liveCategory.
        /// </summary>
        public void InitializeLiveGenres(IList genres)
        {
            // A null list leaves the current rows and _liveCategory untouched.
            if (genres is null)
            {
                return;
            }

            // Task.Run is not awaited, so the method returns before the rows change. The body is
            // handed to DispatcherHelper.InvokeOnUI at Send priority because it touches bound
            // collections and controls.
            Task.Run(() =>
            {
                DispatcherHelper.InvokeOnUI(() =>
                {
                    // Clearing first means a repeated call replaces the shown genres rather than
                    // appending to them.
                    _liveCollectionEntry.Clear();
                    var logoSize = ConfigMng.Instance.LogoSize;
                    var logoVisible = Visibility.Visible;
                    // Only objects of the type that matches the account kind survive OfType below.
                    // A Stalker genre passed for an Xtream account, or the reverse, is dropped
                    // without error.
                    var isXtream = AccountType == PortalType.Xtream;
                    var list = new List<M3UEntry>(256);
                    var cnt = 1;
                    // The "All" row is only offered once _liveDict has entries, so an empty or
                    // unloaded channel set gets no "All" row.
                    if (_liveDict != null && _liveDict.Count > 0)
                    {
                        // The "All" row is skipped when the provider already sends a category
                        // titled All in any letter case, so it never appears twice.
                        if (!(isXtream
                            ? genres.OfType<XtreamCategory>().AnyEnumerable(o => o.category_name.FastEqualsIgnoreCase("All"))
                            : genres.OfType<StalkerGenre>().AnyEnumerable(o => o.title.FastEqualsIgnoreCase("All"))))
                        {
                            // Id "*" marks this row as the whole-list choice, distinct from any
                            // provider category id.
                            list.Add(new M3UEntry()
                            {
                                Index = cnt,
                                Title = "All",
                                Url = null,
                                LogoUrl = null,
                                LogoSize = logoSize,
                                Logo = _fileFolderBitmapLogo,
                                LogoVisible = logoVisible,
                                Id = "*",
                                Series = null,
                                StreamType = null,
                                Description = null,
                                UseHttpTmpLink = 0,
                                UrlType = UrlTypeEnum.Live
                            });
                            // cnt becomes 2 here and is passed to ForEachEnumerable below, whose
                            // callback stores i as Index, so provider rows are numbered after the
                            // All row.
                            ++cnt;
                        }
                    }

                    if (!isXtream)
                    {
                        // Stalker genres keep their own id string, while Xtream categories below
                        // turn their numeric category_id into a string, so both kinds share the Id
                        // field.
                        genres.OfType<StalkerGenre>().ForEachEnumerable((x, i) =>
                        {
                            list.Add(new M3UEntry
                            {
                                Index = i,
                                Title = x.title,
                                Url = null,
                                LogoUrl = null,
                                LogoSize = logoSize,
                                Logo = _fileFolderBitmapLogo,
                                LogoVisible = logoVisible,
                                Id = x.id,
                                Series = null,
                                StreamType = null,
                                Description = null,
                                UseHttpTmpLink = 0,
                                UrlType = UrlTypeEnum.Live
                            });
                        }, cnt);
                    }
                    else
                    {
                        genres.OfType<XtreamCategory>().ForEachEnumerable((x, i) =>
                        {
                            list.Add(new M3UEntry
                            {
                                Index = i,
                                Title = x.category_name,
                                Url = null,
                                LogoUrl = null,
                                LogoSize = logoSize,
                                Logo = _fileFolderBitmapLogo,
                                LogoVisible = logoVisible,
                                Id = x.category_id.ToString(),
                                Series = null,
                                StreamType = null,
                                Description = null,
                                UseHttpTmpLink = 0,
                                UrlType = UrlTypeEnum.Live
                            });
                        }, cnt);
                    }

                    // The copy is made before hidden groups are removed, so _liveCategory keeps
                    // every genre, hidden ones included, while list is trimmed for display.
                    _liveCategory = list.Count > 0 ? new List<M3UEntry>(list) : new List<M3UEntry>();

                    if (_hideGroups.Count > 0)
                    {
                        foreach (var item in _hideGroups)
                        {
                            // FindIndex finds only the first row with that title, so if two
                            // provider genres share a hidden title, one of them stays visible.
                            var idx = list.FindIndex(x => x.Title.EqualsFast(item));
                            if (idx != -1)
                            {
                                list.RemoveAt(idx);
                            }
                        }

                        // Renumbers the remaining rows from 1, the first row's Index, so Index
                        // has no gaps. Example: All, Sports, News, Kids with News hidden become
                        // All, Sports, Kids, numbered 1, 2, 3.
                        list.ForEachEnumerable((y, i) => { y.Index = i; }, 1);
                        // The fifth context-menu item is shown only when some groups are hidden.
                        // If the menu has fewer than five items, or that item is not a MenuItem,
                        // the exception is written to the console and filling continues.
                        if (LiveDataGrid.ContextMenu is not null)
                        {
                            try
                            {
                                ((MenuItem)LiveDataGrid.ContextMenu.Items[4]).Visibility = Visibility.Visible;
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                            }
                        }
                    }

                    // Rows reach the bound collection in one AddRange after filtering, so hidden
                    // groups are never briefly shown.
                    if (list.Count > 0)
                    {
                        _liveCollectionEntry.AddRange(list);
                    }

                    // The back button is enabled even when no rows were added.
                    BackLiveCategory.IsEnabled = true;
                }, DispatcherPriority.Send);
            });
        }

        /// <summary>
        /// Follows the same flow as InitializeLiveGenres for movie categories, with three
        /// differences: the "All" row does not depend on any loaded stream data, no groups are
        /// hidden, and rows are added straight to _vodCollectionEntry one at a time.
        /// </summary>
        public void InitializeVodCategories(IList categories)
        {
            if (categories is null)
            {
                return;
            }

            Task.Run(() =>
            {
                DispatcherHelper.InvokeOnUI(() =>
                {
                    _vodCollectionEntry.Clear();
                    var logoSize = ConfigMng.Instance.LogoSize;
                    var logoVisible = Visibility.Visible;
                    var isXtream = AccountType == PortalType.Xtream;
                    bool b;

                    // Stalker VOD categories are read as StalkerCategory, not the StalkerGenre
                    // type used for live.
                    if (isXtream)
                    {
                        b = categories.OfType<XtreamCategory>().AnyEnumerable((o =>
                                        o.category_name.FastEqualsIgnoreCase("All")));
                    }
                    else
                    {
                        b = categories.OfType<StalkerCategory>().AnyEnumerable((o =>
                                       o.title.FastEqualsIgnoreCase("All")));
                    }

                    var cnt = 1;

                    // b is true when the provider has its own "All" category; in that case no
                    // synthetic row is added and cnt stays 1.
                    if (!b)
                    {
                        _vodCollectionEntry.Add(new M3UEntry
                        {
                            Index = cnt,
                            Title = "All",
                            Url = null,
                            LogoUrl = null,
                            LogoSize = logoSize,
                            Logo = _fileFolderBitmapLogo,
                            LogoVisible = logoVisible,
                            Id = "*",
                            Series = null,
                            StreamType = null,
                            Description = null,
                            UseHttpTmpLink = 0,
                            UrlType = UrlTypeEnum.Vod
                        });

                        ++cnt;
                    }

                    if (isXtream)
                    {
                        categories.OfType<XtreamCategory>().ForEachEnumerable((x, i) =>
                        {
                            _vodCollectionEntry.Add(new M3UEntry
                            {
                                Index = i,
                                Title = x.category_name,
                                Url = null,
                                LogoUrl = null,
                                LogoSize = logoSize,
                                Logo = _fileFolderBitmapLogo,
                                LogoVisible = logoVisible,
                                Id = x.category_id.ToString(),
                                Series = null,
                                StreamType = null,
                                Description = null,
                                UseHttpTmpLink = 0,
                                UrlType = UrlTypeEnum.Vod
                            });
                        }, cnt);
                    }
                    else
                    {
                        categories.OfType<StalkerCategory>().ForEachEnumerable((x, i) =>
                        {
                            _vodCollectionEntry.Add(new M3UEntry
                            {
                                Index = i,
                                Title = x.title,
                                Url = null,
                                LogoUrl = null,
                                LogoSize = logoSize,
                                Logo = _fileFolderBitmapLogo,
                                LogoVisible = logoVisible,
                                Id = x.id,
                                Series = null,
                                StreamType = null,
                                Description = null,
                                UseHttpTmpLink = 0,
                                UrlType = UrlTypeEnum.Vod
                            });
                        }, cnt);
                    }

                    // _vodCategory gets its own list copy, so later changes to the bound
                    // collection do not alter it.
                    _vodCategory = _vodCollectionEntry.Count > 0 ? _vodCollectionEntry.ToList() : new List<M3UEntry>();
                    BackVodCategory.IsEnabled = true;
                }, DispatcherPriority.Send);
            });
        }

        /// <summary>
        /// Builds the series category rows the same way as InitializeVodCategories, but stores the
        /// copy under the current _modeSeries key rather than in a single field.
        /// </summary>
        public void InitializeSeriesCategories(IList categories)
        {
            if (categories is null)
            {
                return;
            }

            Task.Run(() =>
            {
                DispatcherHelper.InvokeOnUI(() =>
                {
                    _seriesCollectionEntry.Clear();
                    var logoSize = ConfigMng.Instance.LogoSize;
                    var logoVisible = Visibility.Visible;
                    var isXtream = AccountType == PortalType.Xtream;
                    bool b;

                    if (isXtream)
                    {
                        b = categories.OfType<XtreamCategory>().AnyEnumerable((o =>
                                        o.category_name.FastEqualsIgnoreCase("All")));
                    }
                    else
                    {
                        b = categories.OfType<StalkerCategory>().AnyEnumerable((o =>
                                        o.title.FastEqualsIgnoreCase("All")));
                    }

                    var cnt = 1;

                    if (!b)
                    {
                        _seriesCollectionEntry.Add(new M3UEntry
                        {
                            Index = cnt,
                            Title = "All",
                            Url = null,
                            LogoUrl = null,
                            LogoSize = logoSize,
                            Logo = _fileFolderBitmapLogo,
                            LogoVisible = logoVisible,
                            Id = "*",
                            Series = null,
                            StreamType = null,
                            Description = null,
                            UseHttpTmpLink = 0,
                            UrlType = UrlTypeEnum.Series
                        });

                        ++cnt;
                    }

                    if (isXtream)
                    {
                        categories.OfType<XtreamCategory>().ForEachEnumerable((x, i) =>
                        {
                            _seriesCollectionEntry.Add(new M3UEntry
                            {
                                Index = i,
                                Title = x.category_name,
                                Url = null,
                                LogoUrl = null,
                                LogoSize = logoSize,
                                Logo = _fileFolderBitmapLogo,
                                LogoVisible = logoVisible,
                                Id = x.category_id.ToString(),
                                Series = null,
                                StreamType = null,
                                Description = null,
                                UseHttpTmpLink = 0,
                                UrlType = UrlTypeEnum.Series
                            });
                        }, cnt);
                    }
                    else
                    {
                        // Stalker series rows put the category id in StreamType and leave Id null,
                        // while Xtream rows above use Id. Code reading these rows must check the
                        // field that matches the account kind.
                        categories.OfType<StalkerCategory>().ForEachEnumerable((x, i) =>
                        {
                            _seriesCollectionEntry.Add(new M3UEntry
                            {
                                Index = i,
                                Title = x.title,
                                Url = null,
                                LogoUrl = null,
                                LogoSize = logoSize,
                                Logo = _fileFolderBitmapLogo,
                                LogoVisible = logoVisible,
                                Id = null,
                                Series = null,
                                StreamType = x.id,
                                Description = null,
                                UseHttpTmpLink = 0,
                                UrlType = UrlTypeEnum.Series
                            });
                        }, cnt);
                    }

                    // A copy is stored only when at least one row exists, which includes the case
                    // where only the synthetic All row was added.
                    if (_seriesCollectionEntry.Count > 0)
                    {
                        _seriesCategoryDict.Add(_modeSeries, _seriesCollectionEntry.ToList());
                    }

                    BackSeriesCategory.IsEnabled = true;
                }, DispatcherPriority.Send);
            });
        }

        #endregion Category lists

        #region FavoriteClick

        /// <summary>
        /// Toggles entry as a favourite, shows a notification, then saves or deletes the account's
        /// favourites file. Because the method is async void, callers cannot wait for the save to
        /// finish.
        /// </summary>
        public async void FavoriteClick(M3UEntry entry)
        {
            // Entries whose Url is reported empty are ignored, and nothing is saved or deleted for
            // them.
            if (entry is not null && !entry.Url.IsEmpty())
            {
                if (!entry.IsFavorite)
                {
                    // A clone goes into the favourites list while the original is also flagged, so
                    // the source row shows as a favourite and the favourites tab owns a separate
                    // object.
                    var model = entry.Clone();
                    // The new favourite's Index is its 1-based position at the end, e.g. 4 when
                    // three favourites already exist.
                    model.Index = _favoriteCollectionEntry.Count + 1;
                    model.IsFavorite = true;
                    entry.IsFavorite = true;
                    _favoriteCollectionEntry.Add(model);
                    NotificationMessage = _addedFavoriteString + " " + entry.Title;
                    if (!FavoriteTabItem.Visibility.Equals(Visibility.Visible))
                    {
                        FavoriteTabItem.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // Removal matches by Title, not by Id or Url. result starts false and becomes
                    // true at the first live row with that title, and it is passed to
                    // ForEachStoppable as the stop condition. Only _liveCollectionEntry is
                    // searched for the source row.
                    var result = false;
                    _liveCollectionEntry.ForEachStoppable((x =>
                    {
                        if (x.Title.EqualsFast(entry.Title))
                        {
                            x.IsFavorite = false;
                            result = true;
                        }
                    }), () => result);

                    entry.IsFavorite = false;
                    // Only the first favourite with the same title is removed, and the removed
                    // message is shown only when one was found.
                    var idx = _favoriteCollectionEntry.IndexOfEnumerable((x => x.Title.EqualsFast(entry.Title)));
                    if (idx != -1)
                    {
                        _favoriteCollectionEntry.RemoveAt(idx);
                        NotificationMessage = _removedFavoriteString + " " + entry.Title;
                    }
                }

                // Refresh makes the favourites view re-read the changed collection.
                FavoriteSourceCollectionView.Refresh();
                // GetSafeFileName turns the account name into the database key, used both for
                // writing here and for removing below.
                var favName = AccountName.GetSafeFileName();
                var isNotEmpty = _favoriteCollectionEntry.Count > 0;
                // Saving needs both a usable file name and at least one favourite; with favourites
                // but no file name, nothing is written.
                if (!favName.IsEmpty() && isNotEmpty)
                {
                    if (!FavoriteTabItem.Visibility.Equals(Visibility.Visible))
                    {
                        FavoriteTabItem.Visibility = Visibility.Visible;
                    }

                    // Every favourite is saved in the StalkerChannel shape whatever the account
                    // type, mapping Title to name, Url to cmd, LogoUrl to logo and GenreId to
                    // tv_genre_id.
                    var list = new List<StalkerChannel>(_favoriteCollectionEntry.Count);
                    _favoriteCollectionEntry.ForEach(x => list.Add(new StalkerChannel
                    {
                        name = x.Title,
                        cmd = x.Url,
                        logo = x.LogoUrl,
                        id = x.Id,
                        tv_genre_id = x.GenreId,
                        use_http_tmp_link = x.UseHttpTmpLink
                    }));

                    // The list is built on the UI thread before this point, so the worker thread
                    // writes a fixed list and never reads the bound collection while it may
                    // change.
                    await Task.Run(async () =>
                    {
                        await Database.WriteFavoritesToFileAsync(favName, list);
                    });
                }
                else if (!isNotEmpty)
                {
                    // With no favourites left, the tab is hidden and the Live tab is selected, so
                    // the user is not left on a hidden tab.
                    FavoriteTabItem.Visibility = Visibility.Collapsed;
                    LiveTabItem.IsSelected = true;
                    // The account's favourites are removed from the database rather than saved as
                    // an empty list.
                    await Database.DeleteFavoritesAsync(favName);
                }
            }
        }

        #endregion FavoriteClick

        /// <summary>
        /// Looks up resourceKey with FindResource and casts it to T. WPF throws if the key is not
        /// found, and the cast throws if the resource is of another type.
        /// </summary>
        private T GetStoryboardResource<T>(string resourceKey)
        {
            return (T)FindResource(resourceKey);
        }
    }
}
