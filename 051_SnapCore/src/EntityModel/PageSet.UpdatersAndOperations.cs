/*
 * Nested helpers for PageSet: two updaters that keep state in step with the navigator's current
 * page, a scoped localizer-locale switch, a family of undoable edit operations, a share command, a
 * schema migrator and a row shape. ActiveLayoutUpdater listens to the current page and to chosen
 * page set properties, refreshes the layouts, and raises PropertyChanged only for active values
 * that really changed. CurrentPageLanguageUpdater passes the current page's language model to a
 * callback when the page or a language changes. Each edit operation's ExecuteAndInvert applies its
 * stored value and keeps the value it replaced, so calling it again undoes it. Persist then saves
 * whichever state is current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Input;
using SkiaSharp;
using Briteza.LanguageModel.Core;
using Newtonsoft.Json;
using Refit;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.WeakSubscription;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Extensions;
using Briteza.SymbolColoring.Interfaces;
using Briteza.SymbolColoring.Sqlite;
using Migration = Snap.Core.EntityModel.Migration;

#pragma warning disable CS1591

namespace Snap.Core.EntityModel
{
    public partial class PageSet : ConnectionOwner<SQLiteConnection>, IPageSet, IColorReplacementInfoProvider
    {
		private partial class ActiveLayoutUpdater : IDisposable
		{
			#region Private Members

			/// <summary>
			/// Names of PageSet properties that TryUpdateIfNecessary reacts to; a PropertyChanged
			/// for any other name is ignored, so unrelated page set edits do not trigger a layout
			/// refresh.
			/// </summary>
			private static readonly HashSet<string> PageSetPropertiesOfInterest = new HashSet<string>
			{
				nameof(PageSet.MessageBarVisible),
				nameof(PageSet.ToolbarLocation),
				nameof(PageSet.GridDimension),
				nameof(PageSet.ToolBarGridDimension),
				nameof(PageSet.Mode),
				nameof(PageSet.WhiteboardEditing),
			};

			#endregion

			#region IDisposable members

			/// <summary>
			/// Releases every subscription and nulls each field, so a second Dispose does nothing.
			/// </summary>
			public void Dispose()
			{
				_pageSetSubscription?.Dispose();
				_pageSetSubscription = null;
				_userUseButtonNavigationSubscription?.Dispose();
				_userUseButtonNavigationSubscription = null;
				_currentPageSubscription?.Dispose();
				_currentPageSubscription = null;
				_currentPageGridDimensionSubscription?.Dispose();
				_currentPageGridDimensionSubscription = null;
				_currentPageMessageBarVisibleSubscription?.Dispose();
				_currentPageMessageBarVisibleSubscription = null;
				// The Elements handler is a plain event rather than a weak subscription, so it has
				// to be detached by hand with -=.
				if (_currentPageElementsCollectionChanged!=null)
				{
					_currentPageElementsCollectionChanged.CollectionChanged -= UpdateIfNecessary;
					_currentPageElementsCollectionChanged = null;
				}
			}

			#endregion

			#region Private Functions

			private void OnCurrentPageChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
			{
				OnCurrentPageChanged(true);
			}

			/// <summary>
			/// Moves the per-page subscriptions to whatever page is now current. Each old
			/// subscription is disposed before its replacement is made, so a page that is no longer
			/// current stops triggering refreshes. With no current page the fields end up null.
			/// With update false the handlers are attached without an immediate refresh.
			/// </summary>
			private void OnCurrentPageChanged(bool update)
			{
				_currentPageGridDimensionSubscription?.Dispose();
				_currentPageGridDimensionSubscription = _pageSet.Navigator.CurrentPage?.SafeWeakSubscribe<GridDimension?>(
					nameof(_pageSet.Navigator.CurrentPage.GridDimension),
					UpdateIfNecessary);

				_currentPageMessageBarVisibleSubscription?.Dispose();
				_currentPageMessageBarVisibleSubscription = _pageSet.Navigator.CurrentPage?.SafeWeakSubscribe<bool?>(
					nameof(_pageSet.Navigator.CurrentPage.MessageBarVisible),
					UpdateIfNecessary);
				// Detaching first matters: if the same page becomes current again without this
				// step, UpdateIfNecessary would be attached twice and run twice per collection
				// change.
				if (_currentPageElementsCollectionChanged!=null)
				{
					_currentPageElementsCollectionChanged.CollectionChanged -= UpdateIfNecessary;
					_currentPageElementsCollectionChanged = null;
				}
				_currentPageElementsCollectionChanged = _pageSet.Navigator.CurrentPage?.Elements;
				if (_currentPageElementsCollectionChanged != null)
				{
					_currentPageElementsCollectionChanged.CollectionChanged += UpdateIfNecessary;
				}
				if (update)
				{
					UpdateIfNecessary();
				}
			}

			/// <summary>
			/// Filters page set notifications by property name against PageSetPropertiesOfInterest
			/// before doing the comparatively costly refresh.
			/// </summary>
			private void TryUpdateIfNecessary(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
			{
				if (PageSetPropertiesOfInterest.Contains(propertyChangedEventArgs.PropertyName))
				{
					UpdateIfNecessary();
				}
			}

			private void UpdateIfNecessary(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
			{
				UpdateIfNecessary();
			}

			private void UpdateIfNecessary(object sender, NotifyCollectionChangedEventArgs args)
			{
				UpdateIfNecessary();
			}

			/// <summary>
			/// Refreshes the current page, message bar and toolbar layouts first, so the Active
			/// values read below already reflect them. Each Active value is then compared with its
			/// cached copy, and a notification is raised only on a real difference. Grid dimension
			/// changes raise no notification: the page set grid refreshes the active home page
			/// instead, and the toolbar grid only sets the flag.
			/// </summary>
			private void UpdateIfNecessary()
			{
				_pageSet.Navigator.CurrentPage?.UpdateCurrentLayoutIfNecessary(true);
				_pageSet.MessageBar.UpdateCurrentLayoutIfNecessary(true);
				_pageSet.CurrentToolBar.UpdateCurrentLayoutIfNecessary(true);

				var activeFlagChanged = false;
				if (!_cachedMessageBarVisible.Equals(_pageSet.ActiveMessageBarVisible))
				{
					_cachedMessageBarVisible = _pageSet.ActiveMessageBarVisible;
					_pageSet.OnPropertyChanged(nameof(_pageSet.ActiveMessageBarVisible));
					activeFlagChanged = true;
				}
				if (!_cachedToolbarLocation.Equals(_pageSet.ActiveToolBarLocation))
				{
					_cachedToolbarLocation = _pageSet.ActiveToolBarLocation;
					_pageSet.OnPropertyChanged(nameof(_pageSet.ActiveToolBarLocation));
					activeFlagChanged = true;
				}
				if (!_cachedPageLayoutSetting.Equals(_pageSet.ActivePageLayoutSetting))
				{
					_cachedPageLayoutSetting = _pageSet.ActivePageLayoutSetting;
					_pageSet.OnPropertyChanged(nameof(_pageSet.ActivePageLayoutSetting));
					activeFlagChanged = true;
				}
				if (!_cachedPageSetGridDimension.Equals(_pageSet.GridDimension))
				{
					_cachedPageSetGridDimension = _pageSet.GridDimension;
					_pageSet.UpdateActiveHomePageIfNecessary(true);
					activeFlagChanged = true;
				}
				if (!_cachedToolBarGridDimension.Equals(_pageSet.ToolBarGridDimension))
				{
					_cachedToolBarGridDimension = _pageSet.ToolBarGridDimension;
					activeFlagChanged = true;
				}
				// This change raises a notification but leaves activeFlagChanged alone. If only
				// ActiveMessageWindowVisible flips, the editor selection is kept.
				if (!_cachedMessageWindowVisible.Equals(_pageSet.ActiveMessageWindowVisible))
				{
					_cachedMessageWindowVisible = _pageSet.ActiveMessageWindowVisible;
					_pageSet.OnPropertyChanged(nameof(_pageSet.ActiveMessageWindowVisible));
				}
				// Any change to layout or grid clears the editor selection. The count check avoids
				// calling ClearSelection when nothing is selected.
				if (activeFlagChanged)
				{
					if (_pageSet.Editor.Selection.Count > 0)
					{
						_pageSet.Editor.ClearSelection();
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// Calls a callback with the current page's LanguageModel, or null when there is no current
		/// page. This happens whenever the navigator's current page, that page's Language, or the
		/// page set's Language changes. The constructor only subscribes; it does not call the
		/// callback.
		/// </summary>
		private class CurrentPageLanguageUpdater : IDisposable
		{
			#region Private Members

			/// <summary>
			/// Callback supplied by the owner; it may be null, and every call is null-guarded.
			/// </summary>
			private readonly Action<ILanguageModel> _onCurrentPageLanguageChanged;
			private readonly PageSet _pageSet;
			private IDisposable _currentPageLanguageSubscription;
			private IDisposable _currentPageSubscription;
			private IDisposable _pageSetLanguageSubscription;

			#endregion

			#region ctor

			public CurrentPageLanguageUpdater(PageSet pageSet, Action<ILanguageModel> onCurrentPageLanguageChanged)
			{
				_pageSet = pageSet;
				_onCurrentPageLanguageChanged = onCurrentPageLanguageChanged;

				_currentPageSubscription = _pageSet.Navigator.SafeWeakSubscribe<Page>(
					nameof(_pageSet.Navigator.CurrentPage),
					OnCurrentPageChanged);

				// Watches the page that is current at construction time. OnCurrentPageChanged
				// replaces this subscription each time the page changes.
				_currentPageLanguageSubscription = _pageSet.Navigator.CurrentPage?.SafeWeakSubscribe<string>(nameof(Page.Language), OnCurrentPageLanguageChanged);

				// A page set language change also reports the current page's model, not a
				// page-set-level model.
				_pageSetLanguageSubscription = _pageSet.SafeWeakSubscribe<string>(nameof(_pageSet.Language), OnCurrentPageLanguageChanged);
			}

			#endregion

			#region IDisposable members

			public void Dispose()
			{
				_currentPageLanguageSubscription?.Dispose();
				_currentPageLanguageSubscription = null;
				_currentPageSubscription?.Dispose();
				_currentPageSubscription = null;
				_pageSetLanguageSubscription?.Dispose();
				_pageSetLanguageSubscription = null;
			}

			#endregion

			#region Private Functions

			private void OnCurrentPageChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
			{
				OnCurrentPageChanged();
			}

			/// <summary>
			/// Moves the language subscription to the new page, then reports that page's model at
			/// once, so the callback does not wait for the page's own language to change.
			/// </summary>
			private void OnCurrentPageChanged()
			{
				_currentPageLanguageSubscription?.Dispose();
				_currentPageLanguageSubscription = _pageSet.Navigator.CurrentPage?.SafeWeakSubscribe<string>(nameof(Page.Language), OnCurrentPageLanguageChanged);

				_onCurrentPageLanguageChanged?.Invoke(_pageSet.Navigator.CurrentPage?.LanguageModel);
			}

			private void OnCurrentPageLanguageChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
			{
				_onCurrentPageLanguageChanged?.Invoke(_pageSet.Navigator.CurrentPage?.LanguageModel);
			}

			#endregion
		}

		/// <summary>
		/// Switches Localizer.Instance's CurrentLocale for the lifetime of a disposable context and
		/// switches it back on dispose.
		/// </summary>
		private class CurrentStringsLocaleUpdater
		{
			#region Private Members

			private readonly ILocaleProvider _localeProvider;

			#endregion

			#region Nested Types

			/// <summary>
			/// Applies Culture in its constructor and reapplies PreviousCulture on Dispose, so a
			/// using block scopes the locale change. With null cultures both steps do nothing,
			/// because UpdateStringsLocale returns early on null.
			/// </summary>
			private class LocalizedStringsContext : ILocalizedStringsContext
			{
				private readonly CurrentStringsLocaleUpdater _owner;

				#region ctor

				public LocalizedStringsContext(CurrentStringsLocaleUpdater owner, CultureInfo fromCulture, CultureInfo toCulture)
				{
					_owner = owner;
					Culture = toCulture;
					PreviousCulture = fromCulture;
					_owner.UpdateStringsLocale(Culture);
				}

				#endregion

				#region ILocalizedStringsContext Implementation

				public CultureInfo Culture { get; }
				public CultureInfo PreviousCulture { get; }

				#endregion

				#region IDisposable

				public void Dispose()
				{
					_owner.UpdateStringsLocale(PreviousCulture);
				}

				#endregion
			}

			#endregion

			#region ctor

			public CurrentStringsLocaleUpdater()
			{
				_localeProvider = CoreIoc.Provider.Resolve<ILocaleProvider>();
			}

			#endregion

			#region Public Functions

			/// <summary>
			/// Always returns a context, never null. Without a culture or a localizer the context
			/// does nothing. Otherwise validationFunc decides, and a missing validationFunc counts
			/// as invalid. Example: current en-US, target fr-FR. If valid, fr-FR is set and dispose
			/// restores en-US. If invalid, en-US is set and later restored, so nothing visible
			/// changes.
			/// </summary>
			public ILocalizedStringsContext TryUpdateStringsLocaleInContext(CultureInfo toCulture, Func<CultureInfo, bool> validationFunc)
			{
				var localizer = Localizer.Instance;
				if (toCulture == null || localizer == null)
				{
					return new LocalizedStringsContext(this, null, null);
				}

				var valid = validationFunc?.Invoke(toCulture) ?? false;
				var fromCulture = localizer.CurrentLocale;
				toCulture = valid ? toCulture : localizer.CurrentLocale;

				return new LocalizedStringsContext(this, fromCulture, toCulture);
			}

			#endregion

			#region Private Functions

			/// <summary>
			/// Does nothing when the culture is null or no Localizer instance is available.
			/// </summary>
			private void UpdateStringsLocale(CultureInfo toCulture)
			{
				var localizer = Localizer.Instance;
				if (toCulture == null || localizer == null)
				{
					return;
				}

				localizer.CurrentLocale = toCulture;
			}

			#endregion
		}

		/// <summary>
		/// Undoable add or remove of a page. A page with a positive Id is treated as already in the
		/// set, so the first ExecuteAndInvert removes it; any other page is added first. Each call
		/// flips _pageSetHasPage.
		/// </summary>
		private class AddRemovePageOperation : IEditOperation
        {
			#region Private Members

			private readonly Page _page;
			private readonly PageSet _pageSet;
			private bool _pageSetHasPage;

			#endregion

			#region ctor

			public AddRemovePageOperation(PageSet pageSet, Page page, string descriptionKey)
			{
				_pageSet = pageSet;
				_page = page;
				_pageSetHasPage = page.Id > 0;
				DescriptionKey = descriptionKey;
			}

			#endregion

			#region IEditOperation Implementation

			public string DescriptionKey { get; }

			public void ExecuteAndInvert()
			{
				if (_pageSetHasPage)
				{
					_pageSet.RemovePage(_page);
					_pageSetHasPage = false;
				}
				else
				{
					_pageSet.AddPage(_page);
					_pageSetHasPage = true;
				}
			}

			/// <summary>
			/// Saves or deletes according to the state left by the latest ExecuteAndInvert, so
			/// persisting after an undo reverts the stored change too.
			/// </summary>
			public void Persist()
			{
				if (_pageSetHasPage)
				{
					_page.Save(true);
				}
				else
				{
					_page.Remove();
				}
			}

			/// <summary>
			/// Never merges with another operation, so each instance stays its own undo step; the
			/// other operations here do the same.
			/// </summary>
			public bool TryCombine(IEditOperation with, bool simulate = false)
			{
				return false;
			}

			#endregion
		}

	    /// <summary>
	    /// Undoable toggle of a grid dimension in the page set's preferred list. It remembers the
	    /// item's index, so undoing a removal puts the item back where it was.
	    /// </summary>
	    private class AddRemovePreferredGridDimensionOperation : IEditOperation
	    {
		    #region Private Members

		    private readonly GridDimensionInfo _gdi;
		    private readonly PageSet _pageSet;
		    /// <summary>
		    /// -1 means no known position, and the item is then inserted in sorted order. After any
		    /// ExecuteAndInvert it holds the item's last index.
		    /// </summary>
		    private int _gdiIndex;

		    #endregion

		    #region ctor

		    public AddRemovePreferredGridDimensionOperation(PageSet pageSet, GridDimensionInfo gdi, string descriptionKey,
			    int index = -1)
		    {
			    _pageSet = pageSet;
			    _gdi = gdi;
			    _gdiIndex = index;
			    DescriptionKey = descriptionKey;
		    }

		    #endregion

		    #region IEditOperation Implementation

		    public string DescriptionKey { get; }

		    public void ExecuteAndInvert()
		    {
				var props = _pageSet?._properties;
			    if (props == null)
			    {
				    return;
			    }

			    // Creates the list on first use, so adding to a page set that has none yet works.
			    if (props.PreferredGridDimensions == null)
			    {
				    props.PreferredGridDimensions = new ObservableCollection<GridDimensionInfo>();
			    }

			    if (props.PreferredGridDimensions.Contains(_gdi))
			    {
				    _gdiIndex = props.PreferredGridDimensions.IndexOf(_gdi);
				    props.PreferredGridDimensions.Remove(_gdi);
			    }
			    else
			    {
				    if (_gdiIndex != -1)
				    {
					    props.PreferredGridDimensions.Insert(_gdiIndex, _gdi);
				    }
				    else
				    {
						// BinarySearch runs on a copy and uses GridDimensionInfo's default
						// comparer; the position is only meaningful if the list is already sorted.
						// A miss returns the complement of the insertion point. Example: for [A,
						// C] with A < B < C, searching B gives -2 and ~(-2) = 1, so B goes between
						// them.
						var index = props.PreferredGridDimensions.ToList().BinarySearch(_gdi);
					    if (index < 0)
					    {
						    index = ~index;
					    }
					    props.PreferredGridDimensions.Insert(index, _gdi);
				    }
				    // Records where the item ended up, so a later remove and re-add restores this
				    // exact position.
				    _gdiIndex = props.PreferredGridDimensions.IndexOf(_gdi);
			    }
		    }

		    public void Persist()
		    {
			    // Saves the page set properties, where the preferred list lives, whether the last
			    // call added or removed.
			    _pageSet?._properties.Save(true);
		    }

		    public bool TryCombine(IEditOperation with, bool simulate = false)
		    {
			    return false;
		    }

		    #endregion
	    }

	    /// <summary>
	    /// Undoable scan-order change using a swap. Example: current order 2 and new order 5. The
	    /// first call sets 5 and keeps 2; the next call sets 2 and keeps 5.
	    /// </summary>
	    private class UpdatePageSetScanGroupOrderOperation : IEditOperation
	    {
		    #region Private Members

		    private readonly PageSet _pageSet;
		    private readonly PageSetScanGroup _pageSetScanGroup;
		    private int _scanOrder;

		    #endregion

		    #region ctor

		    public UpdatePageSetScanGroupOrderOperation(PageSet pageSet, PageSetScanGroup pageSetScanGroup, int newOrder,
			    string descriptionKey)
		    {
			    _pageSet = pageSet;
			    _pageSetScanGroup = pageSetScanGroup;
			    _scanOrder = newOrder;
			    DescriptionKey = descriptionKey;
		    }

		    #endregion

		    #region IEditOperation Implementation

		    public string DescriptionKey { get; }

		    public void ExecuteAndInvert()
		    {
			    // The properties object is only a guard: with no page set or properties, the
			    // operation does nothing and raises no event.
			    var set = _pageSet?._properties;
			    if (set == null)
			    {
				    return;
			    }

			    var oldValue = _pageSetScanGroup.ScanOrder;
			    _pageSetScanGroup.ScanOrder = _scanOrder;
			    _scanOrder = oldValue;
			    // Tells listeners that scan groups changed, passing null event args.
			    _pageSet.PageSetScanGroupsUpdated?.Invoke(this, null);
		    }

		    public void Persist()
		    {
			    // Saves through the scan group's own PageSetProperties rather than through
			    // _pageSet.
			    _pageSetScanGroup.PageSetProperties.Save(true);
		    }

		    public bool TryCombine(IEditOperation with, bool simulate = false)
		    {
			    return false;
		    }

		    #endregion
	    }

	    /// <summary>
	    /// Undoable StayInside change. Unlike the swaps, it applies the stored flag and then stores
	    /// its negation, so the next call applies the opposite value.
	    /// </summary>
	    private class UpdatePageSetScanGroupStayInsideOperation : IEditOperation
	    {
		    #region Private Members

		    private readonly PageSet _pageSet;
		    private readonly PageSetScanGroup _pageSetScanGroup;
		    private bool _stayInside;

		    #endregion

		    #region ctor

		    public UpdatePageSetScanGroupStayInsideOperation(PageSet pageSet, PageSetScanGroup pageSetScanGroup,
			    bool stayInside, string descriptionKey)
		    {
			    _pageSet = pageSet;
			    _pageSetScanGroup = pageSetScanGroup;
			    _stayInside = stayInside;
			    DescriptionKey = descriptionKey;
		    }

		    #endregion

		    #region IEditOperation Implementation

		    public string DescriptionKey { get; }

		    public void ExecuteAndInvert()
		    {
			    var set = _pageSet?._properties;
			    if (set == null)
			    {
				    return;
			    }

			    _pageSetScanGroup.StayInside = _stayInside;
			    _stayInside = !_stayInside;

			    _pageSet.PageSetScanGroupsUpdated?.Invoke(this, null);
		    }

		    public void Persist()
		    {
			    _pageSetScanGroup.PageSetProperties.Save(true);
		    }

		    public bool TryCombine(IEditOperation with, bool simulate = false)
		    {
			    return false;
		    }

		    #endregion
	    }

	    /// <summary>
	    /// Undoable change of a scan group's audio cue text, swapping the stored text with the
	    /// current AudioCue each call.
	    /// </summary>
	    private class UpdatePageSetScanGroupAudioCueTextOperation : IEditOperation
	    {
		    #region Private Members

		    private readonly PageSet _pageSet;
		    private readonly PageSetScanGroup _pageSetScanGroup;
		    private string _audioCueText;

		    #endregion

		    #region ctor

		    public UpdatePageSetScanGroupAudioCueTextOperation(PageSet pageSet, PageSetScanGroup pageSetScanGroup,
			    string newText,
			    string descriptionKey)
		    {
			    _pageSet = pageSet;
			    _pageSetScanGroup = pageSetScanGroup;
			    _audioCueText = newText;
			    DescriptionKey = descriptionKey;
		    }

		    #endregion

		    #region IEditOperation Implementation

		    public string DescriptionKey { get; }

		    public void ExecuteAndInvert()
		    {
			    var set = _pageSet?._properties;
			    if (set == null)
			    {
				    return;
			    }

			    var oldValue = _pageSetScanGroup.AudioCue;
			    _pageSetScanGroup.AudioCue = _audioCueText;
			    _audioCueText = oldValue;

			    _pageSet.PageSetScanGroupsUpdated?.Invoke(this, null);
		    }

		    public void Persist()
		    {
			    _pageSetScanGroup.PageSetProperties.Save(true);
		    }

		    public bool TryCombine(IEditOperation with, bool simulate = false)
		    {
			    return false;
		    }

		    #endregion
	    }

	    /// <summary>
	    /// Undoable change of a scan group's recorded audio cue, swapping the stored recording with
	    /// the current one each call.
	    /// </summary>
	    private class UpdatePageSetScanGroupAudioCueRecordingOperation : IEditOperation
	    {
		    #region Private Members

		    private readonly PageSet _pageSet;
		    private readonly PageSetScanGroup _pageSetScanGroup;
		    private IBritezaSound _audioCueRecording;

		    #endregion

		    #region ctor

		    public UpdatePageSetScanGroupAudioCueRecordingOperation(PageSet pageSet, PageSetScanGroup pageSetScanGroup,
			    IBritezaSound newRecording,
			    string descriptionKey)
		    {
			    _pageSet = pageSet;
			    _pageSetScanGroup = pageSetScanGroup;
			    _audioCueRecording = newRecording;
			    DescriptionKey = descriptionKey;
		    }

		    #endregion

		    #region IEditOperation Implementation

		    public string DescriptionKey { get; }

		    public void ExecuteAndInvert()
		    {
			    var set = _pageSet?._properties;
			    if (set == null)
			    {
				    return;
			    }

			    var oldValue = _pageSetScanGroup.AudioCueRecording;
			    _pageSetScanGroup.AudioCueRecording = _audioCueRecording;
			    _audioCueRecording = oldValue;

			    _pageSet.PageSetScanGroupsUpdated?.Invoke(this, null);
		    }

		    /// <summary>
		    /// After saving, it passes the recording not in use to RemoveAudio. After one
		    /// ExecuteAndInvert that is the replaced recording; after an undo it is the new one.
		    /// </summary>
		    public void Persist()
		    {
			    _pageSetScanGroup.PageSetProperties.Save(true);
				_pageSet?.RemoveAudio(_audioCueRecording);
			}

		    public bool TryCombine(IEditOperation with, bool simulate = false)
		    {
			    return false;
		    }

		    #endregion
	    }

	    /// <summary>
	    /// Undoable change of whether a scan group uses its recording. The nullable value is
	    /// swapped as is, so null can be set and restored like true or false.
	    /// </summary>
	    private class UpdatePageSetScanGroupUseAudioCueRecordingOperation : IEditOperation
	    {
		    #region Private Members

		    private readonly PageSet _pageSet;
		    private readonly PageSetScanGroup _pageSetScanGroup;
		    private bool? _useRecording;

		    #endregion

		    #region ctor

		    public UpdatePageSetScanGroupUseAudioCueRecordingOperation(PageSet pageSet, PageSetScanGroup pageSetScanGroup,
			    bool? useRecording, string descriptionKey)
		    {
			    _pageSet = pageSet;
			    _pageSetScanGroup = pageSetScanGroup;
			    _useRecording = useRecording;
			    DescriptionKey = descriptionKey;
		    }

		    #endregion

		    #region IEditOperation Implementation

		    public string DescriptionKey { get; }

		    public void ExecuteAndInvert()
		    {
			    var set = _pageSet?._properties;
			    if (set == null)
			    {
				    return;
			    }

			    var oldValue = _pageSetScanGroup.UseAudioCueRecording;
			    _pageSetScanGroup.UseAudioCueRecording = _useRecording;
			    _useRecording = oldValue;

			    _pageSet.PageSetScanGroupsUpdated?.Invoke(this, null);
		    }

		    public void Persist()
		    {
			    _pageSetScanGroup.PageSetProperties.Save(true);
		    }

		    public bool TryCombine(IEditOperation with, bool simulate = false)
		    {
			    return false;
		    }

		    #endregion
	    }

		/// <summary>
		/// Changes the page set's symbol person colors and recolors affected page and button images
		/// as one undo step. Sub-operations are built on the first ExecuteAndInvert. If the colors
		/// already match, no list is kept, so the next call checks again.
		/// </summary>
		private class ChangeSymbolPersonColorsOperation : IEditOperation
        {
            #region Private Members

            private readonly PageSet _pageSet;
            private ISymbolPersonColors _colors;
            private IColorReplacementInfoProvider _provider;
            private List<IEditOperation> _subOperations;

			#endregion

			#region ctor

			public ChangeSymbolPersonColorsOperation(PageSet pageSet, ISymbolPersonColors newColors, string descriptionKey)
			{
				_pageSet = pageSet;
				_colors = newColors;
				DescriptionKey = descriptionKey;
			}

            /// <summary>
            /// Swaps the page set's SymbolPersonColors with the stored value. Its empty Persist
            /// means this step writes nothing itself.
            /// </summary>
            private class SetSymbolPersonColorsOperation : IEditOperation
            {
                #region Private Members

                private readonly PageSet _pageSet;
                private ISymbolPersonColors _colors;

                #endregion

                #region ctor

                public SetSymbolPersonColorsOperation(PageSet pageSet, ISymbolPersonColors colors)
                {
                    _pageSet = pageSet;
                    _colors = colors;
				}

				#endregion

				#region IEditOperation Implementation

				public string DescriptionKey { get; } = "";

                public void ExecuteAndInvert()
                {
                    var res = _pageSet.SymbolPersonColors;
                    _pageSet.SymbolPersonColors = _colors;
                    _colors = res;
                }

                public void Persist()
                {
                }

                public bool TryCombine(IEditOperation op, bool simulate = false)
                {
					return false;
                }

                #endregion
            }

            #endregion
            #region IEditOperation Implementation

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                if (_subOperations == null)
                {
                    _subOperations = FactorySubOperations();
                }
                if (_subOperations != null)
                {
                    foreach (var subOperation in _subOperations)
                    {
                        subOperation.ExecuteAndInvert();
                    }
                }
                // Reversing after each run makes the next call undo in the opposite order.
                // Example: [set colors, page 1 batch, page 2 batch] is undone as page 2, page 1,
                // then the colors.
                _subOperations?.Reverse();
            }

            public void Persist()
            {
            }

            public bool TryCombine(IEditOperation with, bool simulate = false)
            {
                return false;
            }

            #endregion
            #region Private Functions

            /// <summary>
            /// Starts with the color swap, then adds one batch operation per cached page holding
            /// the image changes TryColorizeImage produced for the page image and its buttons.
            /// Pages with no changes add nothing. Returns null when the current and new colors are
            /// equal by SafeEqualityCheck.
            /// </summary>
            private List<IEditOperation> FactorySubOperations()
			{
				if (_pageSet.SymbolPersonColors.SafeEqualityCheck(_colors, (a, b) => a.Equals(b)))
				{
					return null;
				}

				var res = new List<IEditOperation>();
				res.Add(new SetSymbolPersonColorsOperation(_pageSet, _colors));

				foreach (var page in _pageSet._pagesCache.Values())
				{
					var subSubs = new List<IEditOperation>();
					if (TryColorizeImage(page.Image, page, out var image))
					{
						subSubs.Add(page.FactoryChangePageImageOperation(image, ""));
					}
					foreach (var button in page.Buttons)
					{
						if (TryColorizeImage(button.CurrentImage, page, out var buttonImage))
						{
							subSubs.Add(button.FactoryChangeImageOperation(buttonImage, ""));
						}
					}
					if (subSubs.Count > 0)
					{
						res.Add(page.FactoryBatchEditOperation(subSubs, ""));
					}
				}

				return res;
			}

            /// <summary>
            /// Pages with their own SymbolPersonColors are skipped. A colorized image whose
            /// ColorInfo is not a fallback replacement is left alone. For a fallback built on
            /// symbol color info, the uncolored source is rewrapped with the new colors, or
            /// returned plain when the colors are null. Anything else goes through the page set's
            /// TryColorizeImage with a cached provider that reads _colors lazily.
            /// </summary>
            private bool TryColorizeImage(IBritezaImage image, Page page, out IBritezaImage newImage)
            {
                newImage = null;
                if (page.SymbolPersonColors != null)
                {
                    return false;
                }

                var currentColorizedImage = image as IColorizedImage;
                var currentColorReplacement = currentColorizedImage?.ColorInfo as IFallbackColorReplacementInfo;
                if (currentColorizedImage != null && currentColorReplacement == null)
				{
					return false;
				}

                if (currentColorizedImage != null)
				{
					if (currentColorReplacement.Source is ISymbolColorInfo currentSymbolColors)
					{
						newImage = currentColorizedImage.Source;
						if (_colors != null)
						{
							var replacement = new FallbackColorReplacementInfo(new SymbolPeopleColorReplacementInfo(currentSymbolColors,
								new[] { _colors }));
							newImage = CoreIoc.Provider.Resolve<IColorizedImageFactory>().Create(newImage, replacement);
						}
					}
				}

				if (newImage == null)
                {
                    var colorReplacementInfoProvider = _provider ?? (_provider = new PeopleColorReplacementInfoProvider(() => _colors, null));
                    newImage = _pageSet.TryColorizeImage(image, colorReplacementInfoProvider);
                }

                // Returns true when the result is colorized, or when the original was. This makes
                // a return to the plain source count as a change, so clearing the colors still
                // produces an image operation.
                return newImage is IColorizedImage || currentColorizedImage != null;
            }

            #endregion
        }

		/// <summary>
		/// Command wrapping an action; it can run only when an action was given. CanExecuteChanged
		/// has empty accessors, because availability never changes after construction.
		/// </summary>
		private class MessageWindowShareCommand : ICommand
		{
			#region Private Members

			private readonly Action _action;

			#endregion

			#region ctor

			public MessageWindowShareCommand(Action action)
			{
				_action = action;
			}

			#endregion

			#region ICommand Implementation

			public event EventHandler CanExecuteChanged
			{
				add { }
				remove { }
			}

			public bool CanExecute(object parameter)
			{
				return _action != null;
			}

			public void Execute(object parameter)
			{
				_action?.Invoke();
			}

			#endregion
		}

		#region PageSetDbMigrator_1_1 Migration

		/// <summary>
		/// Migrates the page set database from 1.0 to 1.1: adds the missing columns with their
		/// defaults, then fills in language values.
		/// </summary>
		private class PageSetDbMigrator_1_1 : Migration.TransactMigratorBase
		{
			#region Overrides of MigratorBase

			/// <inheritdoc />
			public override Version InputVersion => V1_0;

			/// <inheritdoc />
			public override Version OutputVersion => V1_1;

			/// <inheritdoc />
			public override void MigrateInTransaction(SQLiteConnection db)
			{
				Migration.AddColumnIfNotExists(db, "PageSetProperties", "SerializedPreferredGridDimensions", "varchar",
					string.Empty, false);
				Migration.AddColumnIfNotExists(db, "PageSetProperties", "MessageWindowTextColor", "integer", -12631996, false);
				Migration.AddColumnIfNotExists(db, "PageSetProperties", "MessageWindowFontSize", "float", 1f, false);
				Migration.AddColumnIfNotExists(db, "Button", "UniqueId", "varchar(36)", null, false);
				MigrateLanguageIfNecessary(db);
			}

			#endregion

			#region Private Functions

			/// <summary>
			/// Sets the page set language to en_US when it is empty. Then sets en_US on the first
			/// PageType 3 page with no language; ExecuteScalar reads only the first row, so at most
			/// one page is updated. It ends by marking the dashboard page NEUT.
			/// </summary>
			private static void MigrateLanguageIfNecessary(SQLiteConnection db)
			{
				if (string.IsNullOrEmpty(db.ExecuteScalar<string>($"SELECT {nameof(PageSet.Language)} FROM PageSetProperties")))
				{
					db.Execute($"UPDATE PageSetProperties SET {nameof(PageSet.Language)}=\"en_US\"");
				}

				var homePageId = db.ExecuteScalar<Guid>("SELECT UniqueId FROM Page WHERE PageType == 3 AND Language IS NULL");
				// A default Guid means the query found no such page, so the update is skipped.
				if (!homePageId.Equals(default(Guid)))
				{
					db.Execute(
						"UPDATE Page SET Language=\"en_US\" WHERE UniqueId == ?", homePageId);
				}

				var dashboardId = db.ExecuteScalar<Guid>($"SELECT {nameof(PageSet.DashboardUniqueId)} FROM PageSetProperties");
				var dashboardPageLanguage =
					db.ExecuteScalar<string>($"SELECT {nameof(Page.Language)} FROM Page WHERE UniqueId == ?", dashboardId);

				// The comparison ignores case, so a dashboard already marked neut in any casing is
				// left as it is.
				if (!string.Equals(dashboardPageLanguage, "NEUT",
					StringComparison.OrdinalIgnoreCase))
				{
					db.Execute(
						"UPDATE Page SET Language=\"NEUT\" WHERE UniqueId == ?", dashboardId);
				}
			}

			#endregion
		}

		#endregion

		#region PageSetDbMigrator_1_2 Migration

		private partial class PageSetDbMigrator_1_2 : Migration.TransactMigratorBase
		{
			/// <inheritdoc />
			public override Version InputVersion => V1_1;

			/// <inheritdoc />
			public override Version OutputVersion => V1_2;
		}

		#endregion

		#region ButtonLabelWithPageSetData

		/// <summary>
		/// Plain row shape pairing a button label with a library symbol id and an optional page set
		/// data id; it has no behavior.
		/// </summary>
		private sealed class ButtonLabelWithPageSetData
		{
			public int? PageSetDataId { get; set; }

			public int LibrarySymbolId { get; set; }

			public string ButtonLabel { get; set; }
		}
		#endregion
    }
}
