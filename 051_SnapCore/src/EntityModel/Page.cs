/*
 * Represents a page of a page set as a persisted, syncable entity: its own fields are stored as
 * columns, while its elements and layouts are loaded lazily from the page set's database the first
 * time they are read. When the page set, page type or visibility changes, a layout setting is
 * derived from the page set's grid and the page type, the nearest stored layout is reused or a new
 * one is built, and the result becomes CurrentLayout. Button content updaters are found by
 * reflection and switched on or off according to Mode and Visible. Undoable edits are nested
 * operations whose ExecuteAndInvert swaps a stored value with the page's current one, so the same
 * call redoes and undoes. Every save or removal goes through PerformSaveTransaction, which runs
 * one database transaction and then updates the sync values of both the page and its page set.
 */
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Briteza.LanguageModel.Core;
using Briteza.SymbolColoring;
using Briteza.SymbolColoring.Json;
using Briteza.SymbolColoring.Interfaces;
using System.Text.Json;
using Snap.Core.Commands;
using Snap.Core.Commands.MessageWindow;
namespace Snap.Core.EntityModel
{
  public class Page : IColorReplacementInfoProvider, IPersistable, ISyncableItem, INotifyPropertyChanged
  {
    /// <summary>
    /// Resolved from the service locator once for each page instance; LocalizeMessageBar uses it to
    /// load message bar button images by file name.
    /// </summary>
    private readonly IResourceService _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
    #region Factory
    /// <summary>
    /// A page built this way starts with null element and layout collections, so GetElements and
    /// GetPageLayouts query the page set's database the first time Elements or PageLayouts is read.
    /// </summary>
    public Page() { }
    protected Page (IPageSet owningPageSet, PageType pageType)
    {
      // Empty collections are set before PageSet is assigned. The PageSet setter calls
      // UpdateCurrentLayoutIfNecessary, which reads PageLayouts, and a null collection there would
      // start a database query for a page that has never been stored.
      SetPageLayouts (new ObservableCollection<PageLayout>());
      SetElements (new ObservableCollection<IElement>());

      // PageSet is still null here, so the layout update that SetPageType starts returns at once;
      // the real layout choice happens when PageSet is set two lines below.
      PageType = pageType;
      UniqueId = Guid.NewGuid();
      PageSet = owningPageSet;
      // Stamps Timestamp and SyncHash from the creation time through the private SyncValue setter.
      SyncValue = new SyncValue(DateTime.UtcNow);

      IApplicationInfo applicationInfo;
      // When no IApplicationInfo can be resolved, or the build is not a production release, the
      // metadata gets a null content identifier; only production builds get pre-release metadata
      // tied to the owning page set's ContentIdentifier. Both kinds are keyed to the new UniqueId.
      Metadata = !CoreIoc.Provider.TryResolve (out applicationInfo)
                 || applicationInfo.GetAppBuildProperties().ReleasePhase != ReleasePhase.Production
                 ? PageMetadata.Factory (null, UniqueId)
                 : PageMetadata.FactoryPreReleaseMetadata (owningPageSet.ContentIdentifier, UniqueId);
    }

    /// <summary>
    /// Public entry point for creating a page; it always builds a new instance through the
    /// protected constructor.
    /// </summary>
    public static Page Factory (IPageSet owningPageSet, PageType pageType)
    {
      return new Page (owningPageSet, pageType);
    }

    /// <summary>
    /// Attempts to create a deep copy of a page. This will create a copy of the page and all elements/layouts on that page that belong to this page. All of these items can be added to the <see cref="toPageSet"/> since they will not yet belong to any pagesets.
    /// </summary>
    public Page DeepCopy (IPageSet toPageSet = null)
    {
      // The constructor gives the copy a fresh UniqueId and sync value, and attaches it to the
      // target page set, or to this page's own set when none is given.
      Page pageCopy = Factory (toPageSet ?? PageSet, PageType);
      if (pageCopy == null)
      {
        return null;
      }

      // A copy inside the same page set keeps its new GUID so that both pages can live side by
      // side; a copy into another set takes over this page's identity and sync value.
      if (pageCopy.PageSet != PageSet)
      {
        //ensure the imported page has the same id in case the page from the other page set was used as a modifier.
        pageCopy.UniqueId = UniqueId;
        pageCopy.SyncValue = SyncValue;
      }

      // We want to omit certain properties from being transferred from the source page.
      CopyMonitor.PerformCopy(source: this, target: pageCopy, copyAction: context =>
      {
        // Copied as they are
        context.Copy(nameof(Title));
        context.Copy(nameof(Language));
        context.Copy(nameof(MessageBarVisible));
        context.Copy(nameof(SceneVisible));
        context.Copy(nameof(GridVisible));
        context.Copy(nameof(GridDimension));
        context.Copy(nameof(ContentTag));
        // The color is rebuilt from its ARGB value so that the copy does not share the source's
        // color object.
        context.Set(nameof(BackgroundColor), BackgroundColor == null ? null : new BritezaColor(BackgroundColor.ARGB));

        //Omitted because they wouldn't work in the copy
        context.DontCopy(nameof(PageSet));
        context.DontCopy(nameof(PageType));
        context.DontCopy(nameof(LibrarySymbolId));
        context.DontCopy(nameof(PageSetImageId));
        context.DontCopy(nameof(CurrentLayout));

        //Omitted because they are generated
        context.DontCopy(nameof(Mode));
        context.DontCopy(nameof(Visible));
        context.DontCopy(nameof(Id));
        context.DontCopy(nameof(UniqueId));
        context.DontCopy(nameof(Timestamp));
        context.DontCopy(nameof(SyncHash));
        context.DontCopy(nameof(SyncValue));
        context.DontCopy(nameof(SyncIdentifier));
        context.DontCopy(nameof(SerializedMetadata));
        context.DontCopy(nameof(VocabPlannerForcedVisible));

        // Image and other symbol stuff is copied manually
        context.Set(nameof(Image), Image?.DeepCopy());
        // A new person-colors object is built from the source so that later edits to one page's
        // colors do not reach the other page.
        context.Set(nameof(SymbolPersonColors), SymbolPersonColors == null ? null : new Briteza.SymbolColoring.SymbolPersonColors(SymbolPersonColors));
        context.DontCopy(nameof(SerializedSymbolPersonColors));
        context.DontCopy(nameof(SymbolColorData));
        context.DontCopy(nameof(SymbolColorDataId));

        // A valid signature gives fresh metadata that keeps the content identifier but is keyed to
        // the copy's UniqueId. When the copy goes into another set, that UniqueId equals this
        // page's. An invalid signature gives explicitly invalid metadata.
        context.Set(nameof(Metadata), IsSignatureValid ? PageMetadata.Factory (Metadata.ContentIdentifier, pageCopy.UniqueId) : PageMetadata.FactoryInvalidMetadata());

        //We need to navigate down the structure lets create some help objects
        var elementCopyMapping = new Dictionary<ElementReference, ElementReference>();
        //First lets deep copy our elements
        var elementRefCopies = new List<ElementReference>();
        // Reading Elements loads the elements from the database if they are not yet in memory.
        foreach (ElementReference reference in Elements.OfType<ElementReference>())
        {
          // Each reference is deep-copied against the target page set and then attached to the
          // copied page, not to this one.
          ElementReference copy = reference.DeepCopy (toPageSet);
          copy.__InternalSetPage (pageCopy);
          elementRefCopies.Add (copy);
          elementCopyMapping [reference] = copy;
        }

        pageCopy.SetElements (elementRefCopies);
        // Only ElementReference items were copied above, so a different count means some element
        // of another kind was skipped. The check runs after the copy's element list has already
        // been replaced.
        if (Elements.Count != elementRefCopies.Count)
        {
          throw new InvalidOperationException ("Developer error: Attempt to copy a page with non ElementReference IElements.");
        }

        //Now our element references are copied lets also copy our page layouts
        //We will just create a new list since nothing has been copied from the original list
        pageCopy.SetPageLayouts (new ObservableCollection<PageLayout>());
        pageCopy.CurrentLayout = null;
        foreach (PageLayout layout in PageLayouts)
        {
          // FactoryPageLayout adds the new layout to the copy's layout list, which was just reset
          // to empty.
          PageLayout layoutCopy = pageCopy.FactoryPageLayout (layout.PageLayoutSetting);
          //Add the correct copied element reference in place of the original reference for all elements.
          foreach (var push in layout.ElementPlacements.Where (ep => ep.Element is ElementReference))
          {
            // Each placement's element must be one of this page's Elements; a reference that is
            // missing from the mapping makes the dictionary lookup throw KeyNotFoundException.
            layoutCopy.FactoryElementPlacement (elementCopyMapping [(ElementReference)push.Element], push.GridPosition, push.GridSpan, push.Visible);
          }
          //Add the correct scan groups for the element references
          foreach (ScanGroup scanGroup in layout.ScanGroups)
          {
            // The empty scan group is created on the copied layout first, and the original then
            // fills it in.
            ScanGroup sgCopy = layoutCopy.FactoryScanGroup();
            scanGroup.__InternalDeepCopy (sgCopy);
          }
        }

        context.DontCopy (nameof (PageLayouts)); // We manually copy the layouts as we need some special care.
      });

      return pageCopy;
    }
    #endregion Factory

    /// <summary>
    /// Reattaches the page through the private PageSet setter, so the same change notifications and
    /// layout refresh run.
    /// </summary>
    public void __InternalSetPageSet (IPageSet pageSet)
    {
      PageSet = pageSet;
    }

    /// <summary>
    /// Works on the backing collection directly, so Elements must already be loaded or set. No
    /// layout is changed, nothing is saved, and the id index is not updated; GetElement falls back
    /// to a linear search for ids missing from the index.
    /// </summary>
    public void __InternalAddElement (IElement element)
    {
      _elements.Add (element);
    }

    public void __InternalRemoveElement (IElement element)
    {
      _elements.Remove (element);
    }

    /// <summary>
    /// Like the element helpers, this works on the loaded backing list without saving anything or
    /// changing CurrentLayout.
    /// </summary>
    public void __InternalAddPageLayout (PageLayout pageLayout)
    {
      _pageLayouts.Add (pageLayout);
    }

    public void __InternalRemovePageLayout (PageLayout pageLayout)
    {
      _pageLayouts.Remove (pageLayout);
    }

    /// <remarks>
    /// Needs to be associated with the owning <see cref="IPageSet" /> syncronously when the page is first loaded as we perform symbol library lookups in this method.
    /// </remarks>
    [Ignore]
    public IBritezaImage Image
    {
      // The first read asks the page set to resolve the stored ids, passing the page's own color
      // replacer; the result is cached in _image. While PageSet is null the result is null,
      // nothing is cached, and the next read tries again.
      get { return _image ?? (_image = PageSet?.GetImage (PageSetImageId, LibrarySymbolId, PageImageColorReplacer)); }
      set
      {
        if (Equals (_image, value)) return;
        
        // Both stored ids are cleared so that DoSave decides again how to store the new image,
        // either embedded in the page set or linked to the symbol library.
        LibrarySymbolId = PageSetImageId = 0;
        _image = value;
        OnPropertyChanged ();

        // Captures the color data of a colorized image so that DoSave can store it with the page;
        // any other image clears it.
        TrySetSymbolColorData (_image);
      }
    }
    private IBritezaImage _image;

    /// <summary>
    /// Creates a reference of the given type, attaches it to this page and appends it to the loaded
    /// element list. Nothing is saved here, and no layout is touched by this method itself.
    /// </summary>
    private ElementReference FactoryElementReference (ElementType elementType)
    {
      ElementReference reference = ElementReference.Factory (elementType);
      reference.__InternalSetPage (this);
      _elements.Add (reference);
      return reference;
    }

    /// <summary>
    /// Creates a Button for this page.
    /// The Button is in memory only.
    /// The Button is automatically associated with this Page once created.
    /// The Button is added in all <see cref="IPageLayout"/> as not visible by default.
    /// </summary>
    public Button FactoryButton()
    {
      // The `as` cast gives null if the created reference does not hold a Button.
      return FactoryElementReference (ElementType.Button).Element as Button;
    }

    /// <summary>
    /// Creates a <see cref="MessageWindowElement" /> for this page.
    /// The MessageWindowElement is in memory only.
    /// The MessageWindowElement is automatically associated with this Page once created.
    /// The MessageWindowElement is added in all <see cref="IPageLayout"/> as not visible by default.
    /// </summary>
    public MessageWindowElement FactoryMessageWindow ()
    {
      return FactoryElementReference (ElementType.MessageWindow).Element as MessageWindowElement;
    }

    /// <summary>
    /// The layout is created for this page and appended to the loaded layout list; it is saved only
    /// when the page is saved with its children.
    /// </summary>
    public PageLayout FactoryPageLayout (PageLayoutSetting settings)
    {
      var pageLayout = PageLayout.Factory (this, settings);
      _pageLayouts.Add (pageLayout);
      return pageLayout;
    }

    [Ignore]
    public IPageSet PageSet
    {
      get { return _pageSet; }
      // All properties that depend on the page set raise notifications first. Then, for a non-null
      // set, the page takes over the set's mode and recomputes its layout. Setting it to null
      // leaves the mode and CurrentLayout as they were.
      private set
      {
        if (Equals (_pageSet, value)) return;

        _pageSet = value;
        OnPropertyChanged (nameof (Image));
        OnPropertyChanged (nameof (LanguageModel));
        OnPropertyChanged (nameof (SymbolColorData));
        OnPropertyChanged (nameof (ColorReplacementInfoProvider));
        OnPropertyChanged (nameof (PageLayouts));
        OnPropertyChanged (nameof (Elements));
        OnPropertyChanged (nameof (Buttons));
        OnPropertyChanged (nameof (MessageWindows));
        OnPropertyChanged (nameof (PageSet));
        if (_pageSet != null)
        {
          // Writes the field rather than Mode, so OnModeOrVisibleChanged does not run before a
          // layout has been chosen.
          _mode = _pageSet.Mode;
          UpdateCurrentLayoutIfNecessary (false);
        }
      }
    }
    private IPageSet _pageSet;

    [Ignore]
    public ILanguageModel LanguageModel => (_language == null
      ? PageSet.LanguageModel
      : _languageModel ?? (_languageModel = PageSet.GetLanguageModel(_language)));

    private ILanguageModel _languageModel;
    private string _language;

    private string GetLanguage ()
    {
      return _language;
    }

    private void SetLanguage (string language)
    {
      _languageModel = null;
      // The stored language is normalized to its ISO form; clearing _languageModel first makes the
      // next LanguageModel read look it up again.
      _language = language != null ? LanguageUtilities.ConformToIso (language) : null;
    }

    /// <summary>
    /// Setting the serialized text drops the parsed object, so the Metadata getter parses the new
    /// text on its next read.
    /// </summary>
    private void SetSerializedMetadata (string serializedMetadata)
    {
      _serializedMetadata = serializedMetadata;
      _metadata = null;
    }

    /// <summary>
    /// The serialized text is produced from _metadata only when it is missing and is then cached;
    /// the Metadata setter clears it again.
    /// </summary>
    private string GetSerializedMetadata ()
    {
      if (_serializedMetadata != null) return _serializedMetadata;

      _serializedMetadata = SerializeMetadata (_metadata);
      return _serializedMetadata;
    }

    private static string SerializeMetadata (PageMetadata metadata)
    {
      return metadata?.Serialize();
    }

    private static PageMetadata DeserializeMetadata (string data)
    {
      return PageMetadata.Factory (data);
    }

    private string _serializedMetadata;
    private PageMetadata _metadata;

    [Ignore]
    public PageMetadata Metadata
    {
      // Parsing happens on first read. The two caches together hold one value: each setter clears
      // the other form, so the missing form is rebuilt from the present one.
      get { return _metadata ?? (_metadata = DeserializeMetadata (_serializedMetadata)); }
      private set
      {
        if (Equals (_metadata, value)) return;

        _metadata = value;
        OnPropertyChanged (nameof (IsSignatureValid));
        OnPropertyChanged (nameof (SerializedMetadata));
        OnPropertyChanged (nameof (Metadata));

        _serializedMetadata = null;
      }
    }

    public void __InternalSetMetadata (PageMetadata metadata)
    {
      Metadata = metadata;
    }

    /// <summary>
    /// The check uses the current UniqueId, so changing UniqueId changes the result even when the
    /// metadata stays the same.
    /// </summary>
    public bool IsSignatureValid => Metadata.IsSignatureValid (UniqueId);

    /// <summary>
    /// Reads a column of this page's row that the page does not map, straight from the database
    /// rather than from the cached page. A page set without that column gives defaultValue; a NULL
    /// value reads as the default of T.
    /// </summary>
    public T NoCacheGet<T> (string columnName, T defaultValue)
    {
      // Runs on the page set's database through Execute. The column and table names are placed in
      // brackets in the SQL text, while the page Id is bound as a parameter.
      return PageSet.Execute (db => Migration.DoesColumnExist (db, IdTableColumn.TableName, columnName)
        ? db.ExecuteScalar<T> ($"SELECT [{columnName}] FROM [{IdTableColumn.TableName}] WHERE [{IdTableColumn.ColumnName}] = ?", Id)
        : defaultValue);
    }

    [Ignore]
    public PageLayout CurrentLayout
    {
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
      get { return _currentLayout; }
      // Only the reference and the notification change here; a replaced layout stays in
      // PageLayouts unless the caller removes it, as UpdateCurrentLayoutIfNecessary does for
      // unsaved ones.
      private set
      {
        if (Equals (_currentLayout, value)) return;

        _currentLayout = value;
        OnPropertyChanged();
      }
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void
    }
    private PageLayout _currentLayout;

    private PageLayout SelectClosestExistingLayout (PageLayoutSetting pageLayoutSetting)
    {
      // Each existing layout's setting is copied with the layout itself as its Tag, so the match
      // found by ClosestMatch can be mapped back to a layout. A missing Tag gives null, which
      // GetGridLayout treats as having no layout.
      return pageLayoutSetting.ClosestMatch (PageLayouts.Select (pl => new PageLayoutSetting (pl.PageLayoutSetting.GridDimension, pl.PageLayoutSetting.UseButtonNavigation, pl.PageLayoutSetting.LanguageLevel, pl))).Tag as PageLayout;
    }

    /// <summary>
    /// There are three cases. With no candidate a new layout is created; an exact setting match is
    /// reused; otherwise a new layout is built from the closest one. Message bar pages always get a
    /// fresh layout from the message bar helper instead of a synthesized one. Every layout returned
    /// takes the page's current mode.
    /// </summary>
    private PageLayout GetGridLayout (PageLayoutSetting pageLayoutSetting)
    {
      var closestLayout = SelectClosestExistingLayout (pageLayoutSetting);
      if (closestLayout == null)
      {
        //No layout exists for this mode, lets create it!
        if (PageType == PageType.MessageBar)
        {
          var newMbActivityLayout = PageLayout.MessageBarLayoutHelper.FactoryMessageBarPageLayout (this, pageLayoutSetting);
          newMbActivityLayout.Mode = _mode;
          return newMbActivityLayout;
        }
        var newActivityLayout = FactoryPageLayout (pageLayoutSetting);
        newActivityLayout.Mode = _mode;
        return newActivityLayout;
      }

      var existingActivityLayout = closestLayout;
      PageLayoutSetting existingSetting = existingActivityLayout.PageLayoutSetting;
      if (existingSetting.Equals (pageLayoutSetting))
      {
        // We have the correct layout - lets return that.
        existingActivityLayout.Mode = _mode;
        return existingActivityLayout;
      }

      //We have the closest layout, but we need to build it up to the required dimensions. Lets make a new layout and do that.
      if (PageType == PageType.MessageBar)
      {
        var newMbActivityLayout = PageLayout.MessageBarLayoutHelper.FactoryMessageBarPageLayout (this, pageLayoutSetting);
        newMbActivityLayout.Mode = _mode;
        return newMbActivityLayout;
      }
      var synthesizedLayout = PageLayout.Synthesize (pageLayoutSetting, existingActivityLayout);
      // The layout built from the closest match is added to the page's layout list here, so it is
      // saved together with the page's children.
      _pageLayouts.Add (synthesizedLayout);
      synthesizedLayout.Mode = _mode;
      return synthesizedLayout;
    }

    /// <summary>
    /// The required layout comes from the page set grid, the page type and the user's language
    /// level. For example, with a 5-column, 4-row set, a grid page without its own GridDimension
    /// gets 5x4, and a toolbar page without a set toolbar size gets 1 column by 4 rows. A message
    /// bar gets 6x1 when the toolbar is not Off and 5x1 when it is. Other page types throw.
    /// </summary>
    private PageLayoutSetting GetRequiredPageLayoutSetting ()
    {
      GridDimension givenGridDimension = PageSet.GridDimension;
      bool useButtonNavigation = PageSet.ShouldUseNavigationButtons(givenGridDimension);

      // With no user or no user settings, language level 0 is used.
      int languageFeature = PageSet.User?.Settings?.LanguageLevel ?? 0;

      GridDimension gridDimensions;
      if (_pageType == PageType.Grid || _pageType == PageType.AtlasFolder || _pageType == PageType.AtlasActivity)
      {
        gridDimensions = GridDimension ?? givenGridDimension;
      }
      else if (_pageType == PageType.ToolBar)
      {
        gridDimensions = PageSet.ToolBarGridDimension ?? new GridDimension (1, givenGridDimension.Rows);
      }
      else if (_pageType == PageType.MessageBar)
      {
        // Message bars never use navigation buttons, whatever the page set prefers.
        useButtonNavigation = false;
        gridDimensions = new GridDimension (
          givenGridDimension.Columns + (_pageSet.ActiveToolBarLocation != ToolbarLocation.Off ? 1 : 0),
          1);
      }
      else
      {
        throw new NotImplementedException();
      }

      // Navigation is used only when the page set asks for it and the chosen grid can fit the
      // buttons. The null tag marks a setting that does not belong to any layout.
      return new PageLayoutSetting (gridDimensions, useButtonNavigation && CanShowNavigationButtons (gridDimensions), languageFeature, null);
    }

    /// <summary>
    /// A grid needs at least two rows, and a two-row grid also needs at least two columns. For
    /// example, 1 row gives false, 2 rows by 1 column gives false, 2 rows by 3 columns gives true,
    /// and any grid with 3 or more rows gives true.
    /// </summary>
    public static bool CanShowNavigationButtons(GridDimension gridDimension) =>
      gridDimension.Rows >= 2 && (gridDimension.Rows != 2 || gridDimension.Columns > 1);

    /// <summary>
    /// Returns false without doing anything when there is no page set or when the current layout
    /// already has the required setting; otherwise it switches CurrentLayout and returns true.
    /// </summary>
    public bool UpdateCurrentLayoutIfNecessary (bool refreshContentUpdaters)
    {
      if (_pageSet == null)
      {
        return false;
      }

      var requiredSetting = GetRequiredPageLayoutSetting();
      if (CurrentLayout?.PageLayoutSetting.Equals (requiredSetting) ?? false)
      {
        return false;
      }

      var newLayout = GetGridLayout (requiredSetting);
      // A current layout with Id 0 was never saved; it is taken out of the list and detached so
      // that repeated switches do not pile up unsaved layouts. Assigning the new layout first
      // means CurrentLayout never points at a layout that has already been removed. Saved layouts
      // are kept.
      if (CurrentLayout != null && CurrentLayout.Id == 0)
      {
        PageLayout currentLayout = CurrentLayout;
        CurrentLayout = newLayout;
        _pageLayouts.Remove (currentLayout);
        currentLayout.__InternalSetPage (null);
      }
      else
      {
        CurrentLayout = newLayout;
      }

      // Callers pass false during property changes; true also refreshes the updaters that run
      // outside Use mode, which reads CurrentLayout.
      if (refreshContentUpdaters)
      {
        RefreshActiveContentUpdaters();
      }

      return true;
    }

    [Ignore]
    public PageSetMode Mode
    {
      get { return _mode; }
      // After the new mode is stored, OnModeOrVisibleChanged passes it to the current layout (when
      // visible) and reconfigures the button content updaters.
      set
      {
        if (_mode == value) return;
        _mode = value;
        OnPropertyChanged();
        OnModeOrVisibleChanged();
      }
    }
    private PageSetMode _mode;

    [Ignore]
    public bool Visible
    {
      get { return _visible; }
      set
      {
        if (_visible == value) return;
        // When the page becomes visible, the layout is brought up to date before _visible is set,
        // so the updater setup that follows works on the correct layout. Hiding a page does not
        // touch the layout.
        if (value) UpdateCurrentLayoutIfNecessary (false);
        _visible = value;
        OnPropertyChanged();
        OnModeOrVisibleChanged();
      }
    }
    bool _visible = false;

    private PageType _pageType;

    private PageType GetPageType ()
    {
      return _pageType;
    }

    private void SetPageType (PageType pageType)
    {
      _pageType = pageType;
      // Changing the type can change the required grid, for example from a full grid to a
      // single-row message bar, so the layout is recomputed; while PageSet is null this does
      // nothing.
      UpdateCurrentLayoutIfNecessary (false);
    }

    [Ignore]
    public IEnumerable<Button> Buttons => Elements.OfType<ElementReference>().Where (reference => reference.ElementType == ElementType.Button).Select (reference => (Button) reference.Element);

    [Ignore]
    public IEnumerable<MessageWindowElement> MessageWindows => Elements.OfType<ElementReference>().Where (reference => reference.ElementType == ElementType.MessageWindow).Select (reference => (MessageWindowElement) reference.Element);

    // Used by SQLite for One-to-Many.
    [Ignore]
    [OneToMany]
    private IEnumerable<ElementReference> __InternalElementReferences
    {
      // The property exists only so that OneToManyQuery can read the relationship by reflection
      // from the expression below; reading it throws.
      get { throw new NotImplementedException ("This property is only needed for OneToManyQuery type reflection, do not use it."); }
    }

    private static readonly OneToManyQuery<Page, ElementReference> ElementReferencesQuery = new OneToManyQuery<Page, ElementReference> (p => p.__InternalElementReferences);

    /// <summary>
    /// The first call loads the page's references through the page set, which must be set by then,
    /// and builds an id index next to the list. Two references with the same Id would make
    /// Dictionary.Add throw.
    /// </summary>
    private ObservableCollection<IElement> GetElements ()
    {
      if (_elements != null) return _elements;

      _elements = new ObservableCollection<IElement>();
      _indexedElements = new Dictionary<int, IElement>();

      foreach (ElementReference reference in PageSet.Execute (db => ElementReferencesQuery.Execute (db, this)))
      {
        _elements.Add (reference);
        _indexedElements.Add (reference.Id, reference);
      }

      return _elements;
    }

    private void SetElements (IReadOnlyList<IElement> elements)
    {
      // An ObservableCollection is taken as it is, without copying, while any other list is
      // copied. The read-only wrapper and the id index are dropped, so later lookups by id search
      // the list.
      _elements = elements as ObservableCollection<IElement> ?? new ObservableCollection<IElement> (elements);
      _readOnlyElements = null;
      _indexedElements = null;
    }
    private ObservableCollection<IElement> _elements;
    private ReadOnlyObservableCollection<IElement> _readOnlyElements;
    private Dictionary<int, IElement> _indexedElements;

    private ReadOnlyObservableCollection<IElement> GetReadOnlyElements ()
    {
      // The wrapper is created over whatever collection is current and is rebuilt after
      // SetElements replaces it, so it never wraps an old collection.
      return _readOnlyElements ?? (_readOnlyElements = new ReadOnlyObservableCollection<IElement> (GetElements()));
    }

    public IElement GetElement (int elementId)
    {
      var elements = GetElements();
      if (elements == null) return null;

      IElement element;
      // Uses the index when it exists and holds the id; otherwise it searches the references
      // linearly and returns null when none matches.
      return _indexedElements != null && _indexedElements.TryGetValue (elementId, out element)
        ? element
        : elements.OfType<ElementReference>().FirstOrDefault (reference => reference.Id == elementId);
    }

    /// <summary>
    /// Unlike the element query, this one uses the public PageLayouts property to describe the
    /// relationship.
    /// </summary>
    private static readonly OneToManyQuery<Page, PageLayout> PageLayoutsQuery = new OneToManyQuery<Page, PageLayout> (p => p.PageLayouts);

    private ObservableCollection<PageLayout> GetPageLayouts ()
    {
      // Layouts are loaded from the database on first read and kept; there is no index for
      // layouts.
      return _pageLayouts ?? (_pageLayouts = new ObservableCollection<PageLayout> (PageSet.Execute (db => PageLayoutsQuery.Execute (db, this))));
    }

    private void SetPageLayouts (IReadOnlyList<PageLayout> pageLayouts)
    {
      // Same pattern as SetElements: an observable list is shared, not copied, and the read-only
      // wrapper is reset.
      _pageLayouts = pageLayouts as ObservableCollection<PageLayout> ?? new ObservableCollection<PageLayout> (pageLayouts);
      _readOnlyPageLayouts = null;
    }
    private ObservableCollection<PageLayout> _pageLayouts;
    private ReadOnlyObservableCollection<PageLayout> _readOnlyPageLayouts;

    private ReadOnlyObservableCollection<PageLayout> GetReadOnlyPageLayouts ()
    {
      return _readOnlyPageLayouts ?? (_readOnlyPageLayouts = new ReadOnlyObservableCollection<PageLayout> (GetPageLayouts()));
    }

    [Ignore]
    public ISymbolPersonColors SymbolPersonColors
    {
      get { return _symbolPersonColors; }
      private set
      {
        if (Equals (_symbolPersonColors, value)) return;

        // Notifies ColorReplacementInfoProvider as well, since it reads these colors through a
        // delegate, and the serialized column, which is computed from them.
        _symbolPersonColors = value;
        OnPropertyChanged (nameof (ColorReplacementInfoProvider));
        OnPropertyChanged (nameof (SerializedSymbolPersonColors));
        OnPropertyChanged (nameof (SymbolPersonColors));
      }
    }
    private ISymbolPersonColors _symbolPersonColors;

    /// <summary>
    /// Shared by every page; the symbol color converters are registered once so that the
    /// interface-typed colors can be written and read back.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions().AddSymbolColorConverters();

    private string GetSerializedSymbolPersonColors ()
    {
      // A null value maps to a null column in both directions. Reading always produces the
      // concrete SymbolPersonColors type.
      return SymbolPersonColors == null
        ? null
        : JsonSerializer.Serialize<ISymbolPersonColors>(SymbolPersonColors, SerializerOptions);
    }

    private void SetSerializedSymbolPersonColors (string serializedSymbolPersonColors)
    {
      SymbolPersonColors = serializedSymbolPersonColors == null
        ? null
        : JsonSerializer.Deserialize<Briteza.SymbolColoring.SymbolPersonColors>(serializedSymbolPersonColors, SerializerOptions);
    }

    [Ignore]
    private SymbolColorData SymbolColorData
    {
      get
      {
        // The first read looks up the stored row by SymbolColorDataId in the page set; the lookup
        // result, including null, is kept in the Lazy.
        if (_colorData == null) _colorData = new Lazy<SymbolColorData> (TryGetSymbolColorData);
        return _colorData.Value;
      }
      set
      {
        // Comparing against the getter forces the lazy lookup first; the new value is then wrapped
        // in an already-known Lazy so it is never looked up again.
        if (Equals (SymbolColorData, value)) return;

        _colorData = new Lazy<SymbolColorData> (() => value);
        OnPropertyChanged (nameof (SymbolColorData));
      }
    }
    private Lazy<SymbolColorData> _colorData;

    private SymbolColorData TryGetSymbolColorData ()
    {
      // A lookup by the stored id in the page set's data; TryFind may return null.
      return SymbolColorData.TryFind (PageSet, SymbolColorDataId);
    }

    /// <summary>
    /// Attempts to locate symbol color data for <see paramref="image"/> and sets the <see cref="SymbolColorData"/> property.
    /// </summary>
    private void TrySetSymbolColorData (IBritezaImage image)
    {
      // Only a colorized image whose color info is not a fallback produces data. Anything else
      // sets null, which DoSave treats as a request to delete the stored row.
      SymbolColorData symbolColorData = null;
      IColorizedImage colorizedImage = image as IColorizedImage;
      if (colorizedImage != null)
      {
        IColorReplacementInfo colorInfo = colorizedImage.ColorInfo;
        if (!(colorInfo is IFallbackColorReplacementInfo))
        {
          symbolColorData = new SymbolColorData (colorInfo.Identifier, colorInfo.Colors);
        }
      }

      SymbolColorData = symbolColorData;
    }

    public IColorReplacementInfo GetColorReplacementInfo (string identifier, byte[] symbolData)
    {
      // Delegates to the people-colors provider, which is built lazily from this page's person
      // colors and page set.
      return ColorReplacementInfoProvider.GetColorReplacementInfo (identifier, symbolData);
    }

    [Ignore]
    private IColorReplacementInfoProvider ColorReplacementInfoProvider =>
      _colorReplacementInfoProvider ?? (_colorReplacementInfoProvider = new PeopleColorReplacementInfoProvider (() => SymbolPersonColors, PageSet));
    private IColorReplacementInfoProvider _colorReplacementInfoProvider;

    /// <summary>
    /// Resolves colors for the page image. The page's own stored color data wins when its
    /// Identifier matches exactly (ordinal comparison); otherwise the request goes to the fallback
    /// provider.
    /// </summary>
    private class PageImageSymbolColorReplacementInfoProvider : IColorReplacementInfoProvider
    {
      private readonly IColorReplacementInfoProvider _fallback;
      private readonly Page _owner;

      public PageImageSymbolColorReplacementInfoProvider (Page owner, IColorReplacementInfoProvider fallback)
      {
        _owner = owner;
        _fallback = fallback;
      }

      public IColorReplacementInfo GetColorReplacementInfo (string identifier, byte[] symbolData)
      {
        SymbolColorData colorData = _owner.SymbolColorData;
        if (colorData != null && colorData.Identifier.Equals (identifier, StringComparison.Ordinal)) return colorData;
        return _fallback?.GetColorReplacementInfo (identifier, symbolData);
      }
    }

    [Ignore]
    private Page.PageImageSymbolColorReplacementInfoProvider PageImageColorReplacer =>
      _pageImageColorReplacer ?? (_pageImageColorReplacer = new PageImageSymbolColorReplacementInfoProvider (this, this));
    private PageImageSymbolColorReplacementInfoProvider _pageImageColorReplacer;

    private void OnModeOrVisibleChanged()
    {
      // Returns early when there is no current layout, before any updater is touched.
      if (CurrentLayout?.Mode == null) return;

      // A hidden page does not pass the mode to its layout, but its updaters are still
      // reconfigured below, which deactivates them.
      if (_visible) CurrentLayout.Mode = _mode;
      UpdateButtonContentUpdaters();
    }

    public void RefreshContentUpdatersForContentType (ButtonContentType contentType)
    {
      // Wraps a single content type in a list; a null list passed to the overload below means
      // every type.
      RefreshContentUpdatersForContentTypes (new[] { contentType});
    }

    public void RefreshContentUpdatersForContentTypes(IReadOnlyList<ButtonContentType> contentTypes = null)
    {
      UpdateButtonContentUpdaters (contentTypes);
    }

    /// <summary>
    /// Updaters are created once for each page. Each one should be active only when the page is
    /// visible and either in Use mode or allowed outside it. Active updaters get their buttons,
    /// then are refreshed or switched on; inactive ones are switched off. The list of buttons is
    /// built at most once per call and shared by every updater that needs it.
    /// </summary>
    private void UpdateButtonContentUpdaters (IReadOnlyList<ButtonContentType> forButtonContentTypes = null)
    {
      if (_buttonContentUpdaters == null)
      {
        // One updater is made for each subclass found in the assembly, each built with this page
        // as its only constructor argument.
        _buttonContentUpdaters = new List<ButtonContentUpdater> (from buttonContentUpdaterType in ButtonContentUpdaterTypes select Activator.CreateInstance (buttonContentUpdaterType, this) as ButtonContentUpdater);
      }

      if (forButtonContentTypes == null)
      {
        // SkipWhile removes None only while it appears at the start of the enum's value order; any
        // value after the first non-None one is kept.
        forButtonContentTypes = Enum.GetValues (typeof (ButtonContentType)).Cast<ButtonContentType>().SkipWhile (t => t == ButtonContentType.None).ToList();
      }

      List<Button> buttonsOfInterest = null;
      Boolean loadContentHandlers = false;

      Action<ButtonContentUpdater> activeSetup = delegate (ButtonContentUpdater updater)
      {
        // Managed buttons are assigned when the updater has none yet, and again each time outside
        // Use mode, where the set of buttons can change during editing.
        if (updater.ManagedButtons == null || (_mode != PageSetMode.Use && updater.ActiveInNonUseMode))
        {
          if (buttonsOfInterest == null)
          {
            // Outside Use mode every button on the page with a matching content type counts. In
            // Use mode only buttons whose placement is visible in the current layout count.
            if (_mode != PageSetMode.Use)
            {
              buttonsOfInterest = (from b in Buttons where forButtonContentTypes.Contains (b.ContentType) select b).ToList();
            }
            else
            {
              buttonsOfInterest = (from ep in CurrentLayout.ElementPlacements where ep.Visible select ep.Element as ElementReference into reference where reference != null && reference.ElementType == ElementType.Button select (Button) reference.Element into b where forButtonContentTypes.Contains (b.ContentType) select b).ToList();
            }
          }
          updater.UpdateManagedButtons (buttonsOfInterest);
        }
        // An updater with no buttons to manage is neither refreshed nor activated.
        if ((updater.ManagedButtons.Count > 0))
        {
          if (updater.Active)
          {
            updater.Refresh();
          }
          else
          {
            // This will call Refresh, too, and also will handle dependencies on other updaters
            updater.Active = true;
          }
        }
      };
      Action<ButtonContentUpdater> inactiveSetup = delegate (ButtonContentUpdater updater)
      {
        // Remembers that a visible page has at least one inactive updater, which triggers loading
        // every button's content handler after the loop.
        if (_visible)
        {
          loadContentHandlers = true;
        }

        updater.Active = false;

        // In Edit and CopyTo modes, and for updaters allowed outside Use mode,
        // UpdateManagedButtons is called with no list.
        if (_mode == PageSetMode.Edit || _mode == PageSetMode.CopyTo || updater.ActiveInNonUseMode)
        {
          updater.UpdateManagedButtons();
        }
      };

      foreach (ButtonContentUpdater updater in _buttonContentUpdaters)
      {
        bool wantsToBeActive = _visible && (_mode == PageSetMode.Use || updater.ActiveInNonUseMode);
        if (wantsToBeActive)
        {
          activeSetup.Invoke (updater);
        }
        else
        {
          inactiveSetup.Invoke (updater);
        }
      }

      if (loadContentHandlers)
      {
        // When activating the current page, it is possible that the required scanning devices don't get
        // activated, as DeviceCapabilityDetectionUpdater doesn't have any buttons to manage. We load
        // all content type handlers to make sure this doesn't happen.
        foreach (Button b in Buttons)
        {
          Button.ContentTypeHandlerBase handler = b.ContentTypeHandler;
        }
      }
    }

    /// <summary>
    /// Only updaters allowed outside Use mode are handled, whether or not they are active. They are
    /// given the Regular content buttons and refreshed. In Use mode this reads CurrentLayout, which
    /// must not be null.
    /// </summary>
    public void RefreshActiveContentUpdaters()
    {
      if (_buttonContentUpdaters == null)
      {
        _buttonContentUpdaters = new List<ButtonContentUpdater> (from buttonContentUpdaterType in ButtonContentUpdaterTypes select Activator.CreateInstance (buttonContentUpdaterType, this) as ButtonContentUpdater);
      }

      var activeInNonUseModeUpdaters = _buttonContentUpdaters.Where(bcu => bcu.ActiveInNonUseMode);

      // We use the regular buttons on the page for all updaters
      List<Button> buttonsOfInterest;
      if (_mode != PageSetMode.Use)
      {
        // Outside Use mode every Regular button on the page is included, even ones not placed
        // visibly in the current layout.
        buttonsOfInterest = (from b in Buttons where b.ContentType == ButtonContentType.Regular select b).ToList();
      }
      else
      {
        buttonsOfInterest = (from ep in CurrentLayout.ElementPlacements where ep.Visible select ep.Element as ElementReference into reference where reference != null && reference.ElementType == ElementType.Button select (Button) reference.Element into b where b.ContentType == ButtonContentType.Regular select b).ToList();
      }

      foreach (var updater in activeInNonUseModeUpdaters)
      {
        updater.UpdateManagedButtons(buttonsOfInterest);
        updater.Refresh();
      }
    }

    public void LocalizeContentUpdaters()
    {
      // Does nothing until UpdateButtonContentUpdaters or RefreshActiveContentUpdaters has created
      // the updaters.
      if (_buttonContentUpdaters != null)
      {
        foreach (ButtonContentUpdater bcu in _buttonContentUpdaters)
        {
          bcu.TryLocalize();
        }
      }
    }

    /// <summary>
    /// Scanned once when the type is initialized; indirect subclasses are included too, since
    /// IsSubclassOf checks the whole inheritance chain.
    /// </summary>
    private static readonly List<Type> ButtonContentUpdaterTypes = (from ti in typeof (Page).Assembly.GetTypes() where ti.IsSubclassOf (typeof (ButtonContentUpdater)) select ti).ToList();

    private List<ButtonContentUpdater> _buttonContentUpdaters;

    public static readonly int MinMessageWindowWidth = 3;
    public static readonly int MinMessageBarColumns = 4;
    public static readonly int MinToolBarRowsOrColumns = 3;

    // Define MessageBar order here. Left to right, from index 0 to index N.
    public static readonly List<Type> MessageBarLeftToRightOrder =
      new List<Type>()
      {
        typeof (SpeakMessageWindow),
        typeof (ClearMessageWindow),
        typeof (DeleteText),
        typeof (ToggleChatMode),
        typeof (CopyMessageWindowToButton),
        typeof (Share),
        typeof (UndoMessageWindow),
        typeof (RedoMessageWindow),
        typeof (ToggleVocabularyPlanner)
      };

    // Message bar button order by priority. The first item in the list has precedence over all other
    // buttons and so on.
    public static readonly List<Type> MessageBarPriorityOrder =
      new List<Type>()
      {
        typeof (ClearMessageWindow),
        typeof (SpeakMessageWindow),
        typeof (DeleteText),
        typeof(Share),
        typeof (ToggleChatMode),
        typeof (CopyMessageWindowToButton),
        typeof (UndoMessageWindow),
        typeof (RedoMessageWindow),
        typeof(ToggleVocabularyPlanner)
      };

    /// <summary>
    /// Keys are compared with a button's stored Label and values are localization keys; buttons
    /// whose label is not listed keep their current label.
    /// </summary>
    private static readonly Dictionary<string, string> _messageBarButtonLabelKeyMap =
      new Dictionary<string, string>()
      {
        { "Speak", "SpeakMessageBarButtonLabel" },
        { "Clear", "ClearMessageBarButtonLabel" },
        { "Delete", "DeleteMessageBarButtonLabel" },
        { "Share", "ShareMessageBarButtonLabel" },
        { "CopyTo", "CopyToButton" },
      };

    /// <summary>
    /// Image file names by theme, keyed by button label. Cyrillic overrides only Delete; labels
    /// missing from a theme fall back to the Latin entry in LocalizeMessageBar.
    /// </summary>
    private static readonly IReadOnlyDictionary<MessageBarSymbolTheme, IReadOnlyDictionary<string, string>> MessageBarSymbolsByTheme =
      new Dictionary<MessageBarSymbolTheme, IReadOnlyDictionary<string, string>>()
      {
        {
          MessageBarSymbolTheme.Latin,
          new Dictionary<string, string>()
          {
            { "Clear", "ClearAll_Light.emf" },
            { "Delete", "DeleteWord_Light.emf" },
            { "Share", "Share_Light.emf" },
          }
        },
        {
          MessageBarSymbolTheme.Cyrillic,
          new Dictionary<string, string>()
          {
            { "Delete", "DeleteWord_Light_Cyrillic.emf" },
          }
        },
        {
          MessageBarSymbolTheme.RightToLeft,
          new Dictionary<string, string>()
          {
            { "Clear", "ClearAll_Light_rtl.emf" },
            { "Delete", "DeleteWord_Light_rtl.emf" },
            { "Share", "Share_Light_rtl.emf" },
          }
        },
      };

    // Edit operation to add a Button to the page and page layout.
    private class AddRemoveElementReferenceOperation : IEditOperation
    {
      /// <summary>
      /// A single class covers both adding and removing. Whether the reference is already on the
      /// page when the operation is built decides whether the first ExecuteAndInvert removes or
      /// adds it, and each later call flips the result.
      /// </summary>
      public AddRemoveElementReferenceOperation (Page page, ElementReference reference, GridPosition preferredGridPosition, GridSpan preferredGridSpan, bool visible, string descriptionKey)
      {
        _page = page;
        _reference = reference;
        _preferredGridPosition = preferredGridPosition;
        _preferredGridSpan = preferredGridSpan;
        _visible = visible;
        // Reading Elements here loads the page's elements if they are not yet in memory.
        _pageHasReference = _page.Elements.Contains (_reference);

        DescriptionKey = descriptionKey;
      }

      public String DescriptionKey { get; private set; }

      public void ExecuteAndInvert ()
      {
        if (_pageHasReference)
        {
          RemoveButton();
        }
        else
        {
          AddButton();
        }
      }

      public void Persist ()
      {
        // Runs in one page transaction. When the reference is present it is saved before the
        // layout changes; when it was removed, the layout changes are saved first and the
        // reference row is deleted last. ExecuteAndInvert must have run before, or the layout
        // operation list is still null.
        _page.PerformSaveTransaction (() =>
          {
            bool result = true;
            if (_pageHasReference)
            {
              result = _reference.Save();
              foreach (IEditOperation operation in _pageLayoutOperations)
              {
                operation.Persist();
              }
            }
            else
            {
              foreach (IEditOperation operation in _pageLayoutOperations)
              {
                operation.Persist();
              }
              result = _reference.Remove();
            }

            return result;
          });
      }

      public bool TryCombine (IEditOperation with, bool simulate = false)
      {
        return false;
      }

      private void AddButton ()
      {
        // The element list is changed directly; the hook runs before the layouts receive any
        // placement.
        _page._elements.Add (_reference);
        _reference.__InternalSetPage (_page);
        DidAddElementToPage();

        // The layout operations are built once, from the page's layouts at the first run, and on
        // later runs they are replayed, each one flipping its own state. A layout added to the
        // page afterwards gets no operation.
        if (_pageLayoutOperations == null)
        {
          _pageLayoutOperations = new List<IEditOperation>();
          foreach (PageLayout pageLayout in _page.PageLayouts)
          {
            // Each layout gets its own add operation with the preferred position, span and
            // visibility; the description is left empty.
            IEditOperation operation = pageLayout.FactoryAddElementOperation (_reference, _preferredGridPosition, _preferredGridSpan, _visible, string.Empty);
            operation.ExecuteAndInvert();
            _pageLayoutOperations.Add (operation);
          }
        }
        else
        {
          foreach (IEditOperation operation in _pageLayoutOperations)
          {
            operation.ExecuteAndInvert();
          }
        }

        _pageHasReference = true;
      }

      protected virtual void DidAddElementToPage() { }

      protected virtual void DidRemoveElementFromPage() { }

      /// <summary>
      /// Removal is the mirror of AddButton: placements are taken out of the layouts first, then
      /// the reference leaves the element list.
      /// </summary>
      private void RemoveButton ()
      {
        if (_pageLayoutOperations == null)
        {
          _pageLayoutOperations = new List<IEditOperation>();
          foreach (PageLayout pageLayout in _page.PageLayouts)
          {
            IEditOperation operation = pageLayout.FactoryRemoveElementOperation (_reference, string.Empty);
            operation.ExecuteAndInvert();
            _pageLayoutOperations.Add (operation);
          }
        }
        else
        {
          foreach (IEditOperation operation in _pageLayoutOperations)
          {
            operation.ExecuteAndInvert();
          }
        }

        _page._elements.Remove (_reference);
        DidRemoveElementFromPage();

        _pageHasReference = false;
      }

      protected readonly Page _page;
      private readonly GridPosition _preferredGridPosition;
      private readonly GridSpan _preferredGridSpan;
      protected readonly ElementReference _reference;
      private readonly bool _visible;
      private Boolean _pageHasReference;
      private List<IEditOperation> _pageLayoutOperations;
    }

    // Edit operation to add a Button to the page and page layout.
    private class AddRemoveButtonElementOperation : AddRemoveElementReferenceOperation
    {
      public AddRemoveButtonElementOperation (Page page, Button button, GridPosition preferredGridPosition, GridSpan preferredGridSpan, bool visible, string descriptionKey)
        : base (page, button.ElementReference, preferredGridPosition, preferredGridSpan, visible, descriptionKey)
      {
      }

      /// <summary>
      /// Refreshes the updaters for the button's content type so that they start managing the
      /// button. On add this runs before the layouts place it.
      /// </summary>
      protected override void DidAddElementToPage ()
      {
        _page.RefreshContentUpdatersForContentType (_reference.GetAs<Button>().ContentType);
      }

      protected override void DidRemoveElementFromPage ()
      {
        _page.RefreshContentUpdatersForContentType (_reference.GetAs<Button>().ContentType);
      }
    }

    public IEditOperation FactoryAddButtonOperation (Button button, GridPosition preferredGridPosition, GridSpan preferredGridSpan, bool visible, string descriptionKey = null)
    {
      // If the button is already on the page when this is built, the first execution removes it
      // instead of adding it.
      return new AddRemoveButtonElementOperation (this, button, preferredGridPosition, preferredGridSpan, visible, descriptionKey);
    }

    public IEditOperation FactoryAddElementReferenceOperation (ElementReference reference, GridPosition preferredGridPosition, GridSpan preferredGridSpan, bool visible, string descriptionKey)
    {
      return new AddRemoveElementReferenceOperation (this, reference, preferredGridPosition, preferredGridSpan, visible, descriptionKey);
    }

    public IEditOperation FactoryRemoveButtonOperation (Button button, string descriptionKey)
    {
      // The default position and span are never used, because undoing a removal replays the stored
      // layout removal operations instead of creating new add operations.
      return new AddRemoveButtonElementOperation (this, button, default(GridPosition), default(GridSpan), true, descriptionKey);
    }

    public IEditOperation FactoryRemoveElementReferenceOperation (ElementReference reference, string descriptionKey)
    {
      return new AddRemoveElementReferenceOperation (this, reference, default(GridPosition), default(GridSpan), true, descriptionKey);
    }

    // Edit operation to change page content tag.
    private class PageContentTagOperation : IEditOperation
    {
      public PageContentTagOperation (Page page, string newTag, string descriptionKey)
      {
        _page = page;
        _contentTagPrev = page.ContentTag;
        _contentTagNext = newTag;

        DescriptionKey = descriptionKey;
      }

      public String DescriptionKey { get; private set; }

      /// <summary>
      /// Three-way swap. For example, with tag "A" and new tag "B": the page gets "B", next becomes
      /// "A" and prev becomes "B"; calling again puts "A" back and restores next "B" and prev "A".
      /// </summary>
      public void ExecuteAndInvert ()
      {
        _page.ContentTag = _contentTagNext;
        _contentTagNext = _contentTagPrev;
        _contentTagPrev = _page.ContentTag;
      }

      public void Persist ()
      {
        // Saving is skipped when the new tag equals the old one, since next and prev are then
        // equal after any number of swaps.
        if (_contentTagNext != _contentTagPrev)
        {
          _page.Save (false);
        }
      }

      public bool TryCombine (IEditOperation with, bool simulate = false)
      {
        return false;
      }

      private readonly Page _page;
      private String _contentTagNext;
      private String _contentTagPrev;
    }

    public IEditOperation FactoryPageContentTagOperation (string newTag, string descriptionKey)
    {
      return new PageContentTagOperation (this, newTag, descriptionKey);
    }

    // Edit operation to change page image.
    private class ChangePageImageOperation : IEditOperation
    {
      public ChangePageImageOperation (Page page, IBritezaImage image, string descriptionKey)
      {
        _page = page;
        _image = image;

        DescriptionKey = descriptionKey;
      }

      public String DescriptionKey { get; private set; }

      public void ExecuteAndInvert ()
      {
        // The page's current color data is captured before the image changes, because the Image
        // setter replaces it with data taken from the new image.
        IBritezaImage prev = _page.Image;
        SymbolColorData prevColors = _page.SymbolColorData;
        _page.Image = _image;

        _image = prev;
        _colorData = prevColors;
      }

      public void Persist ()
      {
        // After any swap, _image and _colorData hold whatever is no longer on the page, so that
        // image and its color data are removed from the page set before the page row is saved
        // without its children.
        _page.PageSet.RemoveImage (_image);
        _colorData?.Remove (_page.PageSet);

        _page.Save (false);
      }

      public bool TryCombine (IEditOperation with, bool simulate = false)
      {
        return false;
      }

      private readonly Page _page;
      private SymbolColorData _colorData;
      private IBritezaImage _image;
    }

    public IEditOperation FactoryChangePageImageOperation (IBritezaImage newImage, string descriptionKey)
    {
      return new ChangePageImageOperation (this, newImage, descriptionKey);
    }

    private class ChangePageBackgroundOperation : IEditOperation
    {
      public ChangePageBackgroundOperation (Page page, BritezaColor color, string descriptionKey)
      {
        _page = page;
        _color = color;
        DescriptionKey = descriptionKey;
      }

      public String DescriptionKey { get; private set; }

      public void ExecuteAndInvert ()
      {
        // Swaps the stored color with the page's color; the same call then undoes or redoes the
        // change.
        BritezaColor prevColor = _page.BackgroundColor;
        _page.BackgroundColor = _color;
        _color = prevColor;
      }

      public void Persist ()
      {
        _page.Save(false);
      }

      public bool TryCombine (IEditOperation with, bool simulate = false)
      {
        return false;
      }

      private readonly Page _page;
      private BritezaColor _color;
    }
    
    public IEditOperation FactoryChangeBackgroundColorOperation (BritezaColor newColor, string descriptionKey)
    {
      return new ChangePageBackgroundOperation (this, newColor, descriptionKey);
    }

    // Edit operation to change a page title and image.
    private class ChangePageTitleAndImageOperation : IEditOperation
    {
      public ChangePageTitleAndImageOperation (Page page, string newTitle, IBritezaImage newImage, string descriptionKey)
      {
        _page = page;
        _title = newTitle;
        _image = newImage;

        DescriptionKey = descriptionKey;
      }

      public String DescriptionKey { get; private set; }

      /// <summary>
      /// Title and image are swapped together; the Image setter also resets the stored image ids
      /// and color data.
      /// </summary>
      public void ExecuteAndInvert ()
      {
        string prevTitle = _page.Title;
        IBritezaImage prevImage = _page.Image;
        _page.Title = _title;
        _page.Image = _image;

        _title = prevTitle;
        _image = prevImage;
      }

      public void Persist ()
      {
        // Removes the image that is no longer on the page after the last swap, then saves the page
        // row without its children.
        _page.PageSet.RemoveImage (_image);
        _page.Save (false);
      }

      public bool TryCombine(IEditOperation with, bool simulate = false)
      {
        // Works only for another title-and-image operation on the same page. With simulate it only
        // reports that a merge is possible. Otherwise it applies and saves the other operation at
        // once and returns true; this operation's own stored values stay the same.
        var other = with as ChangePageTitleAndImageOperation;
        if (other == null || !ReferenceEquals(_page, other._page)) return false;

        if (simulate) return true;

        other.ExecuteAndInvert();
        other.Persist();

        return true;
      }

      private readonly Page _page;
      private IBritezaImage _image;
      private string _title;
    }

    public IEditOperation FactoryChangePageTitleAndImageOperation (string newTitle, IBritezaImage newImage, string descriptionKey)
    {
      return new ChangePageTitleAndImageOperation (this, newTitle, newImage, descriptionKey);
    }

    // Edit operation to change a page title.
    private class ChangePageTitleOperation : IEditOperation
    {
      public ChangePageTitleOperation (Page page, string newTitle, string descriptionKey)
      {
        _page = page;
        _title = newTitle;

        DescriptionKey = descriptionKey;
      }

      public String DescriptionKey { get; private set; }

      public void ExecuteAndInvert ()
      {
        // Plain swap of the title; the same call serves as undo and redo.
        string prev = _page.Title;
        _page.Title = _title;
        _title = prev;
      }

      public void Persist ()
      {
        _page.Save (false);
      }

      public bool TryCombine(IEditOperation with, bool simulate = false)
      {
        // Same merge rule as the title-and-image operation: same page only, and the other
        // operation is applied and saved right away.
        var other = with as ChangePageTitleOperation;
        if (other == null || !ReferenceEquals(_page, other._page)) return false;

        if (simulate) return true;

        other.ExecuteAndInvert();
        other.Persist();

        return true;
      }

      private readonly Page _page;
      private string _title;
    }

    public IEditOperation FactoryChangePageTitleOperation(string newTitle, string descriptionKey)
    {
      return new ChangePageTitleOperation (this, newTitle, descriptionKey);
    }

    // Edit operation to change a page grid dimension.
    private class ChangePageGridDimensionOperation : IEditOperation
    {
      public ChangePageGridDimensionOperation (Page page, GridDimension? newPageGridDimension, string descriptionKey)
      {
        _page = page;
        _gridDimension = newPageGridDimension;

        DescriptionKey = descriptionKey;
      }

      public String DescriptionKey { get; private set; }

      public void ExecuteAndInvert ()
      {
        // A null dimension means the page takes the page set's grid in
        // GetRequiredPageLayoutSetting; setting it does not itself recompute the current layout.
        GridDimension? prev = _page.GridDimension;
        _page.GridDimension = _gridDimension;
        _gridDimension = prev;
      }

      public void Persist ()
      {
        _page.Save (false);
      }

      public bool TryCombine (IEditOperation with, bool simulate = false)
      {
        return false;
      }

      private readonly Page _page;
      private GridDimension? _gridDimension;
    }

    public IEditOperation FactoryChangePageGridDimensionOperation(GridDimension? newPageGridDimension, string descriptionKey)
    {
      return new ChangePageGridDimensionOperation (this, newPageGridDimension, descriptionKey);
    }

    private class ChangePageLanguageOperation : IEditOperation
    {
      public ChangePageLanguageOperation(Page page, string newPageLanguage, string descriptionKey)
      {
        _page = page;
        _language = newPageLanguage;

        DescriptionKey = descriptionKey;
      }

      public string DescriptionKey { get; }

      public void ExecuteAndInvert()
      {
        // Runs before the language swap, so inflector buttons with no language are pinned to the
        // model in effect before this step and keep speaking it after the page language changes.
        SetInflectorButtonsLanguage();

        string prev = _page.Language;
        _page.Language = _language;
        _language = prev;
      }

      public void Persist()
      {
        // Child elements are saved only when some inflector button was changed.
        _page.Save(_buttonsChanged);
      }

      public bool TryCombine (IEditOperation with, bool simulate = false)
      {
        return false;
      }

      private void SetInflectorButtonsLanguage()
      {
        // Only inflector buttons with a null or empty language are affected; on a later call,
        // buttons pinned earlier are no longer selected.
        var buttons = _page.Buttons.Where(b =>
          b.ContentType == ButtonContentType.Inflector && string.IsNullOrEmpty(b.Language)).ToList();

        if (buttons.Any())
        {
          _buttonsChanged = true;

          foreach (var b in buttons)
          {
            b.Language = _page.LanguageModel.Name;
          }
        }
      }

      private readonly Page _page;
      private bool _buttonsChanged;
      private string _language;
    }

    public IEditOperation FactoryChangePageLanguageOperation (string newPageLanguage, string descriptionKey)
    {
      return new ChangePageLanguageOperation (this, newPageLanguage, descriptionKey);
    }

    private class ChangePageVocabPlannerForcedVisibleOperation : IEditOperation
    {
      private readonly Page _page;
      private bool _vocabPlannerForcedVisible;

      public ChangePageVocabPlannerForcedVisibleOperation (Page page, bool vocabPlannerForcedVisible, string descriptionKey)
      {
        _page = page;
        _vocabPlannerForcedVisible = vocabPlannerForcedVisible;

        DescriptionKey = descriptionKey;
      }

      public String DescriptionKey { get; private set; }

      public void ExecuteAndInvert ()
      {
        // Plain swap, so the same call restores the previous flag.
        bool prev = _page.VocabPlannerForcedVisible;
        _page.VocabPlannerForcedVisible = _vocabPlannerForcedVisible;
        _vocabPlannerForcedVisible = prev;
      }

      public void Persist ()
      {
        _page.Save (false);
      }

      public bool TryCombine (IEditOperation with, bool simulate = false)
      {
        return false;
      }
    }

    public IEditOperation FactoryChangePageVocabPlannerForcedVisibleOperation(bool vocabPlannerForcedVisible, string descriptionKey)
    {
      return new ChangePageVocabPlannerForcedVisibleOperation (this, vocabPlannerForcedVisible, descriptionKey);
    }

    private class ChangeSymbolPersonColorsOperation : IEditOperation
    {
      public ChangeSymbolPersonColorsOperation (Page page, ISymbolPersonColors newColors, string descriptionKey)
      {
        _page = page;
        _colors = newColors;

        DescriptionKey = descriptionKey;
      }

      public String DescriptionKey { get; private set; }

      public void ExecuteAndInvert()
      {
        // The sub-operations are built on the first execution. When the colors already match, the
        // result is null and nothing happens; the build is then tried again on the next execution.
        if (_ops == null) _ops = FactorySubOperations();
        _ops?.ExecuteAndInvert();
      }

      public void Persist ()
      {
        // Only the property change is persisted here; _propOp stays null when the colors did not
        // differ.
        _propOp?.Persist();
      }

      public bool TryCombine (IEditOperation with, bool simulate = false)
      {
        return false;
      }

      /// <summary>
      /// Builds a batch made of the colors property change, a recolored page image, and a recolored
      /// image for each button whose image needs it. The batch then reverses its order after each
      /// execution.
      /// </summary>
      private IBatchEditOperation FactorySubOperations ()
      {
        // If source value and new value are the same, we don't need to do any work here.
        if (SnapUtils.SafeEqualityCheck (_page.SymbolPersonColors, _colors, (a, b) => Equals (a, b))) return null;

        var operations = new List<IEditOperation>();

        _propOp = new PropertyEditOperation<Page> (_page, p => p.SymbolPersonColors, _colors, string.Empty);
        operations.Add (_propOp);

        IBritezaImage colorizedPageImage;
        if (TryColorizeImage (_page.Image, out colorizedPageImage))
        {
          operations.Add (new ChangePageImageOperation (_page, colorizedPageImage, string.Empty));
        }

        foreach (Button b in _page.Buttons)
        {
          IBritezaImage colorizedButtonImage;
          if (TryColorizeImage (b.CurrentImage, out colorizedButtonImage)) operations.Add (b.FactoryChangeImageOperation (colorizedButtonImage, string.Empty));
        }

        return new BatchEditOperation (_page, operations, string.Empty);
      }

      /// <summary>
      /// A colorized image with non-fallback color info is left alone (false). A fallback whose
      /// source is symbol color info is stripped to its base image and, when new colors exist,
      /// recolored with them. In all other cases the page set tries to colorize the image. True is
      /// returned when the result is colorized or the input was, so a colorized image is replaced
      /// even by a plain one.
      /// </summary>
      private bool TryColorizeImage (IBritezaImage image, out IBritezaImage newImage)
      {
        newImage = null;

        IColorizedImage source = image as IColorizedImage;
        IFallbackColorReplacementInfo sourceColor = source?.ColorInfo as IFallbackColorReplacementInfo;
        if (source != null && sourceColor == null) return false;

        if (source != null)
        {
          ISymbolColorInfo sym = sourceColor.Source as ISymbolColorInfo;
          if (sym != null)
          {
            newImage = source.Source;
            if (_colors != null)
            {
              newImage = CoreIoc.Provider.Resolve<IColorizedImageFactory>().Create (newImage, new FallbackColorReplacementInfo (new SymbolPeopleColorReplacementInfo (sym, _colors)));
            }
          }
        }

        if (newImage == null)
        {
          // The provider is created once for each operation and reads _colors through a delegate.
          IColorReplacementInfoProvider provider = _provider ?? (_provider = new PeopleColorReplacementInfoProvider (() => _colors, _page.PageSet));
          newImage = _page.PageSet.TryColorizeImage (image, provider);
        }

        return newImage is IColorizedImage || source != null;
      }

      private readonly Page _page;
      private ISymbolPersonColors _colors;
      private IBatchEditOperation _ops;
      private IEditOperation _propOp;
      private IColorReplacementInfoProvider _provider;
    }

    public IEditOperation FactoryChangeSymbolPersonColorsOperation (ISymbolPersonColors newColors, string descriptionKey)
    {
      return new ChangeSymbolPersonColorsOperation (this, newColors, descriptionKey);
    }

    private class BatchEditOperation : IBatchEditOperation
    {
      public BatchEditOperation (Page page, List<IEditOperation> subOperations, string descriptionKey)
      {
        _page = page;
        _subOperations = subOperations;
        DescriptionKey = descriptionKey;
      }

      public String DescriptionKey { get; private set; }

      /// <summary>
      /// Sub-operations run in list order and the list is then reversed. For example, [A,B,C] runs
      /// A, B, C and becomes [C,B,A], so the next call (undo) runs C, B, A and restores [A,B,C].
      /// </summary>
      public void ExecuteAndInvert()
      {
        foreach (IEditOperation @operation in _subOperations)
        {
          @operation.ExecuteAndInvert();
        }

        //This must be done so when the batch operation is undone it occurs in the reverse order.
        _subOperations.Reverse();
      }

      public void Persist ()
      {
        // All sub-operations are persisted inside one page transaction; their own nested
        // PerformSaveTransaction calls just run inside it.
        _page.PerformSaveTransaction (() =>
          {
            _subOperations.ReversePersist();
            return true;
          });
      }

      public bool TryCombine (IEditOperation with, bool simulate = false)
      {
        return false;
      }

      public IEnumerator<IEditOperation> GetEnumerator()
      {
        // Enumerates in the current order, which flips each time ExecuteAndInvert runs.
        return _subOperations.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        return GetEnumerator();
      }

      private readonly Page _page;
      private readonly List<IEditOperation> _subOperations;
    }

    public IBatchEditOperation FactoryBatchEditOperation (List<IEditOperation> subOperations, string descriptionKey)
    {
      return new BatchEditOperation (this, subOperations, descriptionKey);
    }

    // IPersistable properties.
    /// <summary>
    /// Corresponds to the id column in the Page table.
    /// </summary>
    [PrimaryKey]
    [AutoIncrement]
    public int Id
    {
      // An auto-increment primary key; 0 means the page has no row yet, and Save, Remove and
      // UpdateSyncValue all depend on that.
      get { return _id; }
      private set
      {
        if (_id == value) return;
        _id = value;
        OnPropertyChanged ();
      }
    }
    private int _id;

    /// <summary>
    /// Corresponds to the page_unique_id column in the Page table.
    /// </summary>
    [Indexed (Unique = true)]
    public Guid UniqueId
    {
      get { return _uniqueId; }
      // Notifies IsSignatureValid and SyncIdentifier as well, since both are computed from the
      // GUID.
      protected set
      {
        if (_uniqueId == value) return;
        _uniqueId = value;
        OnPropertyChanged (nameof (IsSignatureValid));
        OnPropertyChanged (nameof (SyncIdentifier));
        OnPropertyChanged (nameof (UniqueId));
      }
    }
    private Guid _uniqueId;

    /// <summary>
    /// Corresponds to the page_title column in the Page table.
    /// </summary>
    public string Title
    {
      get { return _title; }
      set
      {
        if (String.Equals (_title, value, StringComparison.Ordinal)) return;
        _title = value;
        OnPropertyChanged ();
      }
    }
    private string _title;

    /// <summary>
    /// Corresponds to the type column in the Page table.
    /// </summary>
    public PageType PageType
    {
      // Goes through SetPageType, so changing the type also updates the current layout.
      get { return GetPageType(); }
      protected set
      {
        if (_pageType == value) return;
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
        SetPageType(value);
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void
        OnPropertyChanged ();
      }
    }

    /// <summary>
    /// Corresponds to the page_language column in the Page table.
    /// </summary>
    public string Language
    {
      get { return GetLanguage(); }
      set
      {
        // The raw value is compared with the stored, ISO-normalized value, and the new value is
        // normalized inside SetLanguage.
        if (String.Equals (_language, value, StringComparison.Ordinal)) return;
        SetLanguage (value);
        OnPropertyChanged(nameof(LanguageModel));
        OnPropertyChanged ();
      }
    }

    /// <summary>
    /// Corresponds to the background_color column in the Page table.
    /// </summary>
    public BritezaColor BackgroundColor
    {
      get { return _backgroundColor; }
      set
      {
        if (Equals (_backgroundColor, value)) return;
        _backgroundColor = value;
        OnPropertyChanged();
      }
    }
    private BritezaColor _backgroundColor;

    /// <summary>
    /// Corresponds to the content_tag column in the Page table.
    /// </summary>
    public string ContentTag
    {
      get { return _contentTag; }
      set
      {
        if (String.Equals (_contentTag, value, StringComparison.Ordinal)) return;
        _contentTag = value;
        OnPropertyChanged();
      }
    }
    private string _contentTag;

    /// <summary>
    /// Corresponds to the timestamp column in the Page table.
    /// </summary>
    public DateTime Timestamp
    {
      get { return _timestamp; }
      set
      {
        // SyncValue is built from Timestamp and SyncHash, so both raise its notification as well.
        if (DateTime.Equals (_timestamp, value)) return;
        _timestamp = value;
        OnPropertyChanged (nameof (SyncValue));
        OnPropertyChanged ();
      }
    }
    private DateTime _timestamp;

    /// <summary>
    /// Corresponds to the sync_hash column in the Page table.
    /// </summary>
    public long SyncHash
    {
      get { return _syncHash; }
      private set
      {
        if (_syncHash == value) return;
        _syncHash = value;
        OnPropertyChanged(nameof(SyncValue));
        OnPropertyChanged(nameof(SyncHash));
      }
    }
    private long _syncHash;

    /// <summary>
    /// Gets or sets the signature.
    /// Corresponds to the metadata column in the Page table.
    /// </summary>
    public string SerializedMetadata
    {
      // The column value is produced from the metadata object when needed, as
      // GetSerializedMetadata describes.
      get { return GetSerializedMetadata(); }
      private set
      {
        // Compares against the cached text field, not the getter, so no serialization runs here.
        if (String.Equals (_serializedMetadata, value, StringComparison.Ordinal)) return;

        SetSerializedMetadata (value);
        OnPropertyChanged (nameof (Metadata));
        OnPropertyChanged (nameof (IsSignatureValid));
        OnPropertyChanged (nameof (SerializedMetadata));
      }
    }

    /// <summary>
    /// Whether the VocabPlannerFrame should be forced visible on this page (only available in Chat mode)
    /// </summary>
    public bool VocabPlannerForcedVisible
    {
      get { return _vocabPlannerForcedVisible; }
      set
      {
        if (_vocabPlannerForcedVisible == value) return;
        _vocabPlannerForcedVisible = value;
        OnPropertyChanged();
      }
    }
    private bool _vocabPlannerForcedVisible;

    /// <summary>
    /// Corresponds to the library_symbol_id column in the Page table.
    /// </summary>
    public int LibrarySymbolId
    {
      // After DoSave, at most one of LibrarySymbolId and PageSetImageId is non-zero; setting Image
      // clears both until the next save.
      get { return _librarySymbolId; }
      private set
      {
        if (_librarySymbolId == value) return;
        _librarySymbolId = value;
        OnPropertyChanged (nameof (Image));
        OnPropertyChanged ();
      }
    }
    private int _librarySymbolId;

    /// <summary>
    /// Corresponds to the image_id column in the Page table.
    /// </summary>
    [Indexed]
    public int PageSetImageId
    {
      get { return _pageSetImageId; }
      private set
      {
        if (_pageSetImageId == value) return;
        _pageSetImageId = value;
        OnPropertyChanged (nameof (Image));
        OnPropertyChanged ();
      }
    }
    private int _pageSetImageId;

    /// <summary>
    /// Only set if the pageset doesn't have default dimensions: Width and height in cells.
    /// </summary>
    public GridDimension? GridDimension
    {
      // When null, grid-like pages use the page set's dimension.
      get { return _gridDimension; }
      set
      {
        if (Equals (_gridDimension, value)) return;
        _gridDimension = value;
        OnPropertyChanged();
      }
    }
    private GridDimension? _gridDimension;

    public bool? MessageBarVisible
    {
      get { return _messageBarVisible; }
      set
      {
        if (Equals (_messageBarVisible, value)) return;
        _messageBarVisible = value;
        OnPropertyChanged();
      }
    }
    private bool? _messageBarVisible;

    public bool? SceneVisible
    {
      get { return _sceneVisible; }
      set
      {
        if (Equals (_sceneVisible, value)) return;
        _sceneVisible = value;
        OnPropertyChanged();
      }
    }
    private bool? _sceneVisible;

    public bool? GridVisible
    {
      get { return _gridVisible; }
      set
      {
        if (Equals (_gridVisible, value)) return;
        _gridVisible = value;
        OnPropertyChanged();
      }
    }
    private bool? _gridVisible;

    public string SerializedSymbolPersonColors
    {
      get { return GetSerializedSymbolPersonColors(); }
      set
      {
        // Compares against a freshly serialized copy of the current colors, so every set runs one
        // JSON serialization.
        if (string.Equals (SerializedSymbolPersonColors, value, StringComparison.Ordinal)) return;
        SetSerializedSymbolPersonColors (value);
        OnPropertyChanged ();
      }
    }

    /// <summary>
    /// Corresponds to the row_id in the symbol_color_data table in the sds file.
    /// </summary>
    public int SymbolColorDataId
    {
      // Assigned by DoSave from the saved color data row, and cleared when that row is deleted.
      get { return _symbolColorDataId; }
      private set
      {
        if (_symbolColorDataId == value) return;
        _symbolColorDataId = value;
        OnPropertyChanged (nameof (SymbolColorData));
        OnPropertyChanged ();
      }
    }
    private int _symbolColorDataId;

    // IPersistable properties that are not columns in table Page.
    /// <summary>
    /// One-To-Many relationship between pages and page layouts.
    /// </summary>
    [OneToMany]
    public ReadOnlyObservableCollection<PageLayout> PageLayouts => GetReadOnlyPageLayouts();

    /// <summary>
    /// One-To-Many relationship between pages and elements.
    /// </summary>
    [OneToMany]
    public ReadOnlyObservableCollection<IElement> Elements => GetReadOnlyElements();

    /// <summary>
    /// Saves a Page according to the properties that have been set.
    /// </summary>
    public virtual bool Save (bool saveChildren = true)
    {
      // With saveChildren false, only the page row, its image and its color data are written, not
      // elements or layouts.
      return PerformSaveTransaction (() => DoSave (saveChildren));
    }

    /// <summary>
    /// Removes a Page from the database.
    /// </summary>
    public virtual bool Remove ()
    {
      // A page that was never stored counts as removed without any database work.
      return (Id == 0) || PerformSaveTransaction (DoRemove);
    }

    public bool PerformSaveTransaction (Func<bool> saveTransaction)
    {
      // Nested calls, for example from an edit operation's Persist, run the delegate directly
      // inside the transaction that is already open.
      if (_inSaveTransaction) return saveTransaction();

      _inSaveTransaction = true;
      try
      {

      // Note that we need to invoke this using a DB method to guarantee that we are always running on the primary data access thread.
      PageSet.Execute (db =>
      {
        db.RunInTransaction(() =>
          {
            var existedBefore = Id != 0;

            // A failed save throws from inside RunInTransaction, which rolls the transaction back
            // and lets the exception reach the caller; the finally block then clears the flag.
            if (!saveTransaction())
            {
              throw new Exception ("Saving page " + Title + " failed.");
            }

            var existsAfter = Id != 0;

            // Sync values are bumped when the page had a row before or after, which covers insert,
            // update and delete; a never-stored page that stays unsaved is skipped.
            if (existedBefore || existsAfter)
            {
              UpdateSyncValue(new SyncValue(DateTime.UtcNow));
              PageSet.UpdateSyncValue(new SyncValue(DateTime.UtcNow));
            }
          });
        return;
      });

      }
      finally
      {
        _inSaveTransaction = false;
      }

      // Runs after the transaction has committed, on the page as it was persisted.
      PageSetUtilities.CheckPersistedLayoutSanity (this);

      // Always true when it completes; failures arrive as exceptions, not as false.
      return true;
    }

    private bool _inSaveTransaction;

    private bool DoSave (bool saveChildren)
    {
      // Colorization is stripped first, so only the base image is stored; the colorized wrapper is
      // rebuilt around the stored image afterwards.
      if (_image != null)
      {
        IBritezaImage image = _image;
        IColorizedImage colorizedImage = image as IColorizedImage;
        if (colorizedImage != null)
        {
          image = colorizedImage.Source;
        }

        ILibrarySymbolImage symbolLibraryImage;
        // An image the page set cannot embed is stored only by its symbol library id, and the
        // page's image stays the colorized wrapper or the library image.
        if (!PageSet.CanEmbedImage (image, out symbolLibraryImage))
        {
          LibrarySymbolId = symbolLibraryImage.LibrarySymbolId;
          PageSetImageId = 0;

          _image = (colorizedImage ?? (IBritezaImage) symbolLibraryImage);
        }
        else
        {
          // Embed it and save a reference in this page.
          IPageSetImage pageSetImage = PageSet.SaveImage (image);
          if (pageSetImage == null)
          {
            // We still need a valid ID in the PageSet, so just treat this case as an error.
            return false;
          }

          PageSetImageId = pageSetImage.Id;
          LibrarySymbolId = 0;

          // Three cases: a plain image becomes the stored page set image; a wrapper whose base is
          // the very object SaveImage returned is kept; otherwise a new wrapper with the same
          // color info is built around the stored image.
          _image = colorizedImage == null
            ? (IBritezaImage) pageSetImage
            : image == pageSetImage
              ? colorizedImage
              : CoreIoc.Provider.Resolve<IColorizedImageFactory>().Create (pageSetImage, colorizedImage.ColorInfo);
        }
      }

      // A null Lazy means the color data was never read or set, so nothing changes. A value is
      // saved and its row id recorded; a null value with a stored id deletes that row.
      if (_colorData != null)
      {
        if (_colorData.Value != null)
        {
          _colorData.Value.Save (PageSet);
          SymbolColorDataId = _colorData.Value.Id;
        }
        else if (SymbolColorDataId != 0)
        {
          SymbolColorData.TryFind (PageSet, SymbolColorDataId)?.Remove (PageSet);
          SymbolColorDataId = 0;
        }
      }

      // Insert or update this page.
      if (Id != 0)
      {
        // Update returns the number of rows changed; zero means no row matched this Id, and the
        // save fails.
        if (PageSet.Execute (db => db.Update (this) == 0))
        {
          return false;
        }
      }
      else
      {
        // The page set's search index is reset before a new page row is inserted.
        PageSet.SearchEngine?.ResetIndex ();

        if (PageSet.Execute (db => db.Insert (this) == 0))
        {
          return false;
        }
      }

      // Get all child elements to persist themselves.
      if (saveChildren)
      {
        // Children are saved after the insert, when the page already has its Id; the first failure
        // stops the save.
        foreach (ElementReference reference in Elements.OfType<ElementReference>())
        {
          if (!reference.Save ())
          {
            return false;
          }
        }

        foreach (PageLayout pageLayout in PageLayouts)
        {
          if (!pageLayout.Save ())
          {
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Layouts and element references go first, then the page row; the image and color data follow.
    /// Each step returning false stops the removal, and the transaction throws.
    /// </summary>
    private bool DoRemove ()
    {
      // Delete all page layouts.
      if (PageLayouts.Any (pageLayout => !pageLayout.Remove()))
      {
        return false;
      }

      // Delete all element references.
      if (Elements.OfType<ElementReference>().Any (element => !element.Remove ()))
      {
        return false;
      }

      // Delete this Page from the database.
      if (Id != 0 && PageSet.Execute (db => db.Delete (this) == 0))
      {
        return false;
      }
      // Zeroing Id lets PerformSaveTransaction see that the page existed before but not after, so
      // UpdateSyncValue records the page as deleted.
      Id = 0;

      // Reads Image while PageSetImageId is still set, so the lazy lookup can still find the image
      // to remove.
      if (PageSetImageId != 0 && !PageSet.RemoveImage (Image))
      {
        return false;
      }

      // SymbolColorData is read while the id is still set, so the lazy lookup can find the row to
      // delete.
      if (SymbolColorDataId != 0) SymbolColorData?.Remove (PageSet);

      // Invalidate this image id for further use after being removed.
      PageSetImageId = 0;
      LibrarySymbolId = 0;
      SymbolColorDataId = 0;

      PageSet.SearchEngine?.ResetIndex ();

      return true;
    }

    public void LocalizeMessageBar (System.Globalization.CultureInfo cultureInfo)
    {
      // Only message bar pages are localized; other page types return at once.
      if (PageType != PageType.MessageBar) return;

      foreach (var button in Buttons)
      {
        string buttonLocKey;
        if (_messageBarButtonLabelKeyMap.TryGetValue(button.Label, out buttonLocKey))
        {
          // When the localizer has no text for the key, the key itself is shown as the label.
          string localizedKey = Localizer.Instance.Localize (buttonLocKey, cultureInfo) ?? buttonLocKey;
          button.CurrentLabel = localizedKey;
        }

        var resolvedTheme = MessageBarSymbolThemeResolver.Resolve (cultureInfo);
        IReadOnlyDictionary<string, string> symbolsForTheme;
        // A theme entry is used when the resolved theme lists the button's label; otherwise a
        // non-Latin theme borrows the Latin image. Buttons found in neither keep their current
        // image.
        if (MessageBarSymbolsByTheme.TryGetValue (resolvedTheme, out symbolsForTheme)
            && symbolsForTheme.TryGetValue (button.Label, out string imageName)
            && imageName != null)
        {
          button.CurrentImage = _resourceService.GetImage (imageName);
        }
        // Fallback to latin theme if theme not defined in dictionary.
        else if (resolvedTheme != MessageBarSymbolTheme.Latin
                 && MessageBarSymbolsByTheme [MessageBarSymbolTheme.Latin].TryGetValue (button.Label, out string fallbackImageName))
        {
          button.CurrentImage = _resourceService.GetImage (fallbackImageName);
        }
      }
      // The page's language is set to the culture's ISO name as well, which also clears the cached
      // language model.
      Language = LanguageUtilities.ConformToIso (cultureInfo.Name);
    }

    /// <summary>
    /// The column descriptors are built lazily from property expressions and give the table and
    /// column names used in raw SQL.
    /// </summary>
    private static TableColumn TimestampTableColumn => _timestampTableColumn.Value;
    private static readonly Lazy<TableColumn> _timestampTableColumn = new Lazy<TableColumn> (() => TableColumn.Factory<Page, DateTime> (page => page.Timestamp));

    private static TableColumn SyncHashTableColumn => _syncHashTableColumn.Value;
    private static readonly Lazy<TableColumn> _syncHashTableColumn = new Lazy<TableColumn> (() => TableColumn.Factory<Page, long> (page => page.SyncHash));

    private static TableColumn IdTableColumn => _idTableColumn.Value;
    private static readonly Lazy<TableColumn> _idTableColumn = new Lazy<TableColumn> (() => TableColumn.Factory<Page, int> (page => page.Id));

    /// <summary>
    /// Declared after the three Lazy fields, because static initializers run in textual order and
    /// this one reads them.
    /// </summary>
    private static readonly string UpdateSyncValueQuery = $"UPDATE {TimestampTableColumn.TableName} SET {TimestampTableColumn} = ?, {SyncHashTableColumn} = ? WHERE {IdTableColumn} = ?";
    #region ISyncableItem Implementation
    [Ignore]
    public SyncIdentifier SyncIdentifier => new SyncIdentifier (SyncableItemType.Page.ToString (), UniqueId.ToString());

    [Ignore]
    public SyncValue SyncValue
    {
      // A new value is built on each read from the two stored columns.
      get { return new SyncValue (Timestamp, SyncHash); }
      private set
      {
        if (EqualityComparer<SyncValue>.Default.Equals (SyncValue, value)) return;
        // The sync timestamp is a tick count and is stored as a UTC DateTime.
        Timestamp = new DateTime (value.Timestamp, DateTimeKind.Utc);
        SyncHash = value.SyncHash;
        OnPropertyChanged (nameof (SyncValue));
      }
    }

    /// <summary>
    /// Sets the value in memory, then in one database call writes the two sync columns with a
    /// prepared statement, bypassing the ORM's update, and records the page in SyncData. A page
    /// with Id 0 is recorded as deleted and gets no row update.
    /// </summary>
    public void UpdateSyncValue (SyncValue syncValue)
    {
      SyncValue = syncValue;

      bool deleted = Id == 0;
      PageSet.Execute (db =>
        {
          // Sync values are modified *all the time*.  If we go through the normal
          // INotifyPropertyChanged-aware Update code path, we can overwhelm the app
          // with redundant updates/saves.
          //
          // We take a shortcut here for what is a very often taken path to reduce the time spent syncing
          // anything in the whole app.
          if (!deleted)
          {
            var statement = db.Platform.SQLiteApi.Prepare2 (db.Handle, UpdateSyncValueQuery);
            if (statement != null)
            {
              // SQLite parameters are numbered from 1, in the order of the placeholders in
              // UpdateSyncValueQuery: timestamp, hash, then Id.
              db.Platform.SQLiteApi.BindInt64 (statement, 1, SyncValue.Timestamp);
              db.Platform.SQLiteApi.BindInt64 (statement, 2, SyncValue.SyncHash);
              db.Platform.SQLiteApi.BindInt (statement, 3, Id);
              db.Platform.SQLiteApi.Step (statement);
              db.Platform.SQLiteApi.Finalize (statement);
            }
          }

          SyncData.Update (db, SyncData.Factory (this, deleted), true);
        });
    }
    #endregion

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged ([CallerMemberName] string propertyName = null)
    {
      OnPropertyChanged (new PropertyChangedEventArgs (propertyName));
    }

    /// <summary>
    /// Virtual so that a subclass can intercept every change notification, including those raised
    /// with explicit property names.
    /// </summary>
    protected virtual void OnPropertyChanged (PropertyChangedEventArgs eventArgs)
    {
      PropertyChanged?.Invoke (this, eventArgs);
    }
  }
}
