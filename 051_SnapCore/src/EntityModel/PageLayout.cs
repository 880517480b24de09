/*
 * Persists one page's grid of element placements and its scan groups, and reshapes that grid
 * whenever the page set mode changes. Placements and scan groups are loaded from the owning Page's
 * PageSet the first time they are read. Every load or replacement of the grid runs
 * EnsureProperScreensAndScrollButtons, which recounts content screens, adds or clears scroll
 * buttons and sets VisibleScreens. The Mode setter first undoes what the old mode added (ghost
 * button padding, disabled buttons) and then applies what the new mode needs. Save and Remove run
 * inside the Page's save transaction and cascade to the placements and scan groups. A screen is a
 * block of PageLayoutSetting.GridDimension.Rows rows, and screens are stacked vertically in one
 * grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using ForeignKeyAttribute = SQLiteNetExtensions.Attributes.ForeignKeyAttribute;

namespace Snap.Core.EntityModel
{
    public partial class PageLayout : IPersistable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional invoke makes raising safe when nobody is subscribed, so setters can
        /// call this unconditionally.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Database key; zero means the layout has never been inserted, which Save and Remove both
        /// rely on.
        /// </summary>
        private int _id;
        private PageLayoutSetting _pageLayoutSetting;
        private int _pageId;
        private Page _page;

        /// <summary>
        /// Null until first read; GetGridCollection fills it from the database and
        /// SetGridCollection replaces it.
        /// </summary>
        private SpanningGridCollection<ElementPlacement> _elementPlacements;
        private PageSetMode _mode;
        /// <summary>
        /// Cached read-only view over _scanGroups, rebuilt whenever SetScanGroups swaps the
        /// underlying collection.
        /// </summary>
        private ReadOnlyObservableCollection<ScanGroup> _readonlyScanGroups;
        private ObservableCollection<ScanGroup> _scanGroups;
        /// <summary>
        /// Number of screens the UI should show; set by EnsureProperScreensAndScrollButtons, the
        /// Mode setter and UpdateLastScreen.
        /// </summary>
        private int _visibleScreens;
        /// <summary>
        /// Number of screens spanned by visible content, not counting scroll or ghost buttons.
        /// </summary>
        private int _contentScreens;
        /// <summary>
        /// Zero means no limit; otherwise GetUseModeVisibleScreens caps the visible screens at this
        /// value.
        /// </summary>
        private int _screenLimit;

        /// <summary>
        /// SQLite.Net writes the generated key back on insert through the private setter, and
        /// DoRemove resets it to zero.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id
        {
            get { return _id; }
            private set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// The grid width and screen height come from this setting, so changing it also notifies
        /// ElementPlacements and VisibleScreens.
        /// </summary>
        public PageLayoutSetting PageLayoutSetting
        {
            get { return _pageLayoutSetting; }
            private set
            {
                if (EqualityComparer<PageLayoutSetting>.Default.Equals(_pageLayoutSetting, value))
                {
                    return;
                }

                _pageLayoutSetting = value;
                OnPropertyChanged(nameof(ElementPlacements));
                OnPropertyChanged(nameof(VisibleScreens));
                OnPropertyChanged(nameof(PageLayoutSetting));
            }
        }

        /// <summary>
        /// The setter goes through SetGridCollection, so assigning a grid also recomputes screens
        /// and scroll buttons; the getter may trigger a database load.
        /// </summary>
        [OneToMany]
        public IReadOnlySpanningGridCollection<ElementPlacement> ElementPlacements
        {
            get { return GetGridCollection(); }
            private set
            {
                if (Equals(ElementPlacements, value))
                {
                    return;
                }

                SetGridCollection(value);
                OnPropertyChanged(nameof(ElementPlacements));
            }
        }

        /// <summary>
        /// Lazily loaded on first access and then cached; items are added through FactoryScanGroup
        /// rather than through this read-only view.
        /// </summary>
        [OneToMany]
        public ReadOnlyObservableCollection<ScanGroup> ScanGroups => GetReadOnlyScanGroups();

        /// <summary>
        /// Copied from Page.Id in DoSave just before the row is written, and cleared in DoRemove.
        /// </summary>
        [ForeignKey(typeof (Page))]
        public int PageId
        {
            get { return _pageId; }
            private set
            {
                if (_pageId == value)
                {
                    return;
                }

                _pageId = value;
                OnPropertyChanged(nameof(PageId));
            }
        }

        /// <summary>
        /// All lazy loads query through Page.PageSet, so a new Page also notifies the collections
        /// and the screen count that depend on it.
        /// </summary>
        [ManyToOne]
        public Page Page
        {
            get { return _page; }
            private set
            {
                if (Equals(_page, value))
                {
                    return;
                }

                _page = value;
                OnPropertyChanged(nameof(ElementPlacements));
                OnPropertyChanged(nameof(ScanGroups));
                OnPropertyChanged(nameof(VisibleScreens));
                OnPropertyChanged(nameof(Page));
            }
        }

        /// <summary>
        /// Returns false when no Page is set; otherwise DoSave's result, run inside the Page's save
        /// transaction.
        /// </summary>
        public bool Save(bool saveChildren = true)
        {
            return Page?.PerformSaveTransaction(() => DoSave(saveChildren)) ?? false;
        }

        /// <summary>
        /// A layout that was never inserted has nothing to delete, so it counts as removed without
        /// touching the database.
        /// </summary>
        public bool Remove()
        {
            if (Id == 0)
            {
                return true;
            }

            return Page?.PerformSaveTransaction(DoRemove) ?? false;
        }

        /// <summary>
        /// If the Page itself is unsaved, this saves the Page instead and returns that result,
        /// skipping its own insert or update on this call.
        /// </summary>
        private bool DoSave(bool saveChildren)
        {
            if (Page.Id == 0)
            {
                return Page.Save();
            }

            // Copies the Page's key only now, because the Page's Id is known to be nonzero from
            // this point on.
            PageId = Page.Id;

            // Id zero selects Insert, any other Id selects Update; a call that reports zero
            // affected rows aborts the save with false.
            if (Id == 0)
            {
                if (Page.PageSet.Execute(db => db.Insert(this) == 0))
                {
                    return false;
                }
            }
            else if (Page.PageSet.Execute(db => db.Update(this) == 0))
            {
                return false;
            }

            // Children are saved in order, placements first and then scan groups, and the first
            // child that fails stops the loop and makes the save return false.
            if (saveChildren)
            {
                foreach (var elementPlacement in ElementPlacements)
                {
                    if (!elementPlacement.Save())
                    {
                        return false;
                    }
                }

                foreach (var scanGroup in ScanGroups)
                {
                    if (!scanGroup.Save())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Removes children before the layout's own row; Any stops at the first child whose Remove
        /// fails, and the layout row is then left in place.
        /// </summary>
        private bool DoRemove()
        {
            if (ElementPlacements.Any(elementPlacement => !elementPlacement.Remove())) return false;
            if (ScanGroups.Any(scanGroup => !scanGroup.Remove())) return false;

            // A delete that affects zero rows counts as failure, and Id and PageId are left
            // unchanged.
            if (Page.PageSet.Execute(db => db.Delete(this) == 0))
            {
                return false;
            }

            // Resetting the keys makes a later Save take the Insert path again.
            Id = 0;
            PageId = 0;
            return true;
        }

        /// <summary>
        /// Parameterless constructor that SQLite.Net uses when building instances from rows;
        /// Factory is used for new layouts.
        /// </summary>
        public PageLayout()
        {

        }

        /// <summary>
        /// Not stored; recomputed from the grid's content each time
        /// EnsureProperScreensAndScrollButtons runs.
        /// </summary>
        [Ignore]
        public int ContentScreens
        {
            get { return _contentScreens; }
            private set
            {
                if (_contentScreens == value)
                {
                    return;
                }

                _contentScreens = value;
                OnPropertyChanged(nameof(ElementPlacements));
                OnPropertyChanged(nameof(VisibleScreens));
                OnPropertyChanged(nameof(ContentScreens));
            }
        }
        
        /// <summary>
        /// Not stored; its setter is private, and zero leaves the visible screen count uncapped.
        /// </summary>
        [Ignore]
        public int ScreenLimit
        {
            get { return _screenLimit; }
            private set
            {
                if (_screenLimit == value)
                {
                    return;
                }

                _screenLimit = value;
                OnPropertyChanged(nameof(ElementPlacements));
                OnPropertyChanged(nameof(VisibleScreens));
                OnPropertyChanged(nameof(ScreenLimit));
            }
        }

        /// <summary>
        /// Reading this can cause a database load, since the value is only valid once the grid
        /// collection exists.
        /// </summary>
        [Ignore]
        public int VisibleScreens
        {
            get
            {
                // Forces an ElementPlacement query if needed, which will set _visibleScreens
                GetGridCollection();
                return _visibleScreens;
            }
            private set
            {
                if (_visibleScreens == value)
                {
                    return;
                }
                
                _visibleScreens = value;
                OnPropertyChanged(nameof(VisibleScreens));
            }
        }

        /// <summary>
        /// Changing the mode edits the grid: the old mode's ghost buttons and disabled states are
        /// undone first, and then the new mode's are applied. _mode is only assigned at the end, so
        /// during the body _mode still holds the old mode.
        /// </summary>
        [Ignore]
        public PageSetMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode == value)
                {
                    return;
                }

                if (_mode != value)
                {
                    var gridCollection = GetGridCollection();
                    // Cleanup for leaving Edit or CopyTo: CopyTo re-enables the buttons it
                    // disabled, and both modes strip their padding.
                    if (_mode == PageSetMode.Edit || _mode == PageSetMode.CopyTo)
                    {
                        // On a toolbar page CopyTo disabled every button, while other pages only
                        // had buttons whose command sequence contains CopyMessageWindowToButton
                        // disabled, so the same set is re-enabled here.
                        if (_mode == PageSetMode.CopyTo)
                        {
                            if (Page.PageType == PageType.ToolBar)
                            {
                                ToggleButtonsEnabled(GetGridCollection(), true);
                            }
                            else
                            {
                                ToggleButtonsEnabled(
                                    GetGridCollection()
                                        .Where(
                                            ep => ep.Element.TryGetAs(out Button button) &&
                                                  button.CommandSequence.Commands.Any(cmd =>
                                                      cmd is CopyMessageWindowToButton)), true);
                            }
                        }

                        // Runs both removals as one grid transaction so the grid changes as a
                        // single step.
                        gridCollection.PerformTransaction(() =>
                        {
                            if (_mode == PageSetMode.Edit)
                            {
                                // Edit mode appended one extra screen, which is dropped here. With
                                // Rows 4 and TotalRows 16, screen = 16 / 4 - 1 = 3, so rows 12 to
                                // 15 are removed.
                                var screen = gridCollection.TotalRows / PageLayoutSetting.GridDimension.Rows - 1;
                                gridCollection.Remove(
                                    ScreenElementPlacements(screen).Select(ep => ep.GridPosition));
                            }

                            // Removes every ghost button left from padding partial rows and empty
                            // cells.
                            gridCollection.Remove(
                                gridCollection
                                    .Where(ep => ep.Element is GhostButton)
                                    .Select(ep => ep.GridPosition));
                        });
                    }



                    // Switching directly between Use and VocabPlannerEdit recounts content screens
                    // for the new mode, because placement visibility depends on the mode.
                    if ((_mode == PageSetMode.VocabPlannerEdit && value == PageSetMode.Use) || (_mode == PageSetMode.Use && value == PageSetMode.VocabPlannerEdit))
                    {
                        EnsureProperScreensAndScrollButtons(value);
                    }
                    else if (value == PageSetMode.Use || value == PageSetMode.VocabPlannerEdit)
                    {
                        // Entering Use or VocabPlannerEdit from any other mode only needs the
                        // visible count, capped by ScreenLimit.
                        VisibleScreens = GetUseModeVisibleScreens();
                    }
                    else if (value == PageSetMode.Search)
                    {
                        // Search shows every screen the grid spans, rounded up. With TotalRows 9
                        // and Rows 4, (9 + 3) / 4 = 3 screens.
                        VisibleScreens = (GetGridCollection().TotalRows + PageLayoutSetting.GridDimension.Rows - 1) / PageLayoutSetting.GridDimension.Rows;
                    }

                    // Entering Edit or CopyTo pads the grid with ghost buttons so that every empty
                    // cell can be targeted.
                    if (value == PageSetMode.Edit || value == PageSetMode.CopyTo)
                    {
                        var totalRows = 0;
                        var desiredScreens = 0;
                        if (value == PageSetMode.CopyTo)
                        {
                            // On a toolbar page CopyTo only disables every button and returns
                            // early; no ghost buttons are added.
                            if (Page.PageType == PageType.ToolBar)
                            {
                                ToggleButtonsEnabled(GetGridCollection(), false);
                                _mode = value;
                                OnPropertyChanged(nameof(ElementPlacements));
                                OnPropertyChanged(nameof(VisibleScreens));
                                OnPropertyChanged(nameof(Mode));
                                return;
                            }
                            ToggleButtonsEnabled(
                                GetGridCollection()
                                    .Where(ep => ep.Element.TryGetAs(out Button button) &&
                                                 button.CommandSequence.Commands.Any(
                                                     cmd => cmd is CopyMessageWindowToButton)), false);
                        }

                        // Ghost placements are collected first and added to the grid later in one
                        // transaction.
                        var addedGhostButtons = new List<ElementPlacement>();
                        
                        foreach (var pos in
                            gridCollection.GetUnoccupiedPositions(new GridPosition(0, 0),
                                new GridDimension(gridCollection.Columns, gridCollection.TotalRows), true))
                        {
                            var elementPlacement = FactoryGhostButtonElementPlacement(pos, GhostButton.Instance);
                            addedGhostButtons.Add(elementPlacement);
                        }

                        // Edit rounds the screen count up and adds one blank screen. With
                        // TotalRows 9 and Rows 4, (9 + 3) / 4 + 1 = 4 screens.
                        if(value == PageSetMode.Edit)
                        {
                            desiredScreens = (gridCollection.TotalRows + PageLayoutSetting.GridDimension.Rows - 1) /
                                             PageLayoutSetting.GridDimension.Rows + 1;
                        }
                        else
                        {
                            // CopyTo rounds up with no extra screen but keeps at least one.
                            // TotalRows 9 with Rows 4 gives 2 + 1 = 3, and TotalRows 0 gives
                            // Max(1, 0) = 1.
                            desiredScreens = Math.Max(1, gridCollection.TotalRows / PageLayoutSetting.GridDimension.Rows + (gridCollection.TotalRows % PageLayoutSetting.GridDimension.Rows > 0 ? 1 : 0));
                        }
                        
                        // Worked through for Edit above: 4 screens × 4 rows = 16 rows, so
                        // rowDeficit = 16 − 9 = 7 full ghost rows are appended.
                        totalRows = desiredScreens * PageLayoutSetting.GridDimension.Rows;
                        var rowDeficit = totalRows - gridCollection.TotalRows;

                        
                        // Adds the filled empty cells and then the full ghost rows in one
                        // transaction; the empty-cell ghosts must go in first so the grid's
                        // TotalRows is unchanged when AddGhostButtonRows reads it.
                        gridCollection.PerformTransaction(() =>
                        {
                            if (addedGhostButtons.Count > 0)
                            {
                                gridCollection.Add(addedGhostButtons,
                                    addedGhostButtons.Select(ep => ep.GridPosition));
                            }
                            AddGhostButtonRows(rowDeficit, GhostButton.Instance);
                            if (value == PageSetMode.Edit)
                            {
                                // With button navigation and more than one screen, the ghost
                                // button at the last screen's up-button cell is turned into a
                                // scroll-up button. With 4 screens of 4 rows and 5 columns, that
                                // cell is column 4, row 12.
                                if (PageLayoutSetting.UseButtonNavigation)
                                {
                                    if (gridCollection.TotalRows > PageLayoutSetting.GridDimension.Rows)
                                    {
                                        var screenIndex = desiredScreens - 1;
                                        var upScreenPosition = UpButtonPosition(screenIndex);
                                        gridCollection.Get(upScreenPosition).__InternalSetElement(ScrollingButton.ScrollUpButton);
                                    }
                                }
                            }

                            // Edit shows every screen, including the blank one added above; CopyTo
                            // uses the use-mode count.
                            if (value == PageSetMode.Edit)
                            {
                                VisibleScreens = GetGridCollection().TotalRows / PageLayoutSetting.GridDimension.Rows;
                            }
                            else
                            {
                                VisibleScreens = GetUseModeVisibleScreens();
                            }
                        });
                    }
                }

                // Reached for every mode change except the toolbar CopyTo case, which assigns the
                // mode and notifies on its own.
                _mode = value;
                OnPropertyChanged(nameof(ElementPlacements));
                OnPropertyChanged(nameof(VisibleScreens));
                OnPropertyChanged(nameof(Mode));
            }
        }

        /// <summary>
        /// Page is set before the grid so that SetGridCollection's screen recount can already read
        /// PageLayoutSetting.
        /// </summary>
        public static PageLayout Factory(Page page, PageLayoutSetting pageLayoutSetting)
        {
            var pageLayout = new PageLayout
            {
                Page = page,
                PageLayoutSetting = pageLayoutSetting,
            };

            // Assigning through the property runs SetGridCollection, so screens and scroll buttons
            // are computed for the empty grid right away.
            pageLayout.ElementPlacements = 
                new SpanningGridCollection<ElementPlacement>(pageLayout.PageLayoutSetting.GridDimension.Columns);

            return pageLayout;
        }

        /// <summary>
        /// Lets related entities attach this layout to a Page while the Page setter itself stays
        /// private.
        /// </summary>
        public void __InternalSetPage(Page page)
        {
            Page = page;
        }

        /// <summary>
        /// Creates and adds a new ElementPlacement object for an element at the end of the PageLayout
        /// </summary>
        public ElementPlacement FactoryElementPlacement(IElement element, GridPosition gridPosition, bool visible = true)
        {
            // The placement is linked back to this layout before it enters the grid, and its
            // GridPosition decides the cell.
            var placement = ElementPlacement.Factory(element, gridPosition, visible);
            placement.__InternalSetPageLayout(this);

            GetGridCollection().Add(placement, placement.GridPosition);

            return placement;
        }

        /// <summary>
        /// Creates and adds a new ElementPlacement object for an element at the end of the PageLayout
        /// </summary>
        public ElementPlacement FactoryElementPlacement(IElement element, GridPosition gridPosition, GridSpan gridSpan, bool visible = true)
        {
            var placement = FactoryElementPlacement(element, gridPosition, visible);
            // The span is set only after the placement has been added at its position with the
            // default span.
            placement.__InternalSetGridSpan(gridSpan);

            return placement;
        }

        /// <summary>
        /// Creates a new ElementPlacement for a <see cref="GhostButton"/> <see cref="GridRect"/> at the end of the
        /// PageLayout, but DO NOT update the grid collection. This ensures that the user doesn't see temporary
        /// Mode change to EDIT bring up ghost buttons that can be seen for an instant before being removed. Should only
        /// be used from the Mode setter.
        /// </summary>
        private ElementPlacement FactoryGhostButtonElementPlacement(GridPosition gridPosition, GhostButton ghostButtonInstance)
        {
            // Unlike FactoryElementPlacement, this does not add the placement to the grid; the
            // caller must add it.
            var placement = ElementPlacement.Factory(ghostButtonInstance, gridPosition, true);
            placement.__InternalSetPageLayout(this);
            
            return placement;
        }
        
        /// <summary>
        /// Queries the database for this <see cref="PageLayout"/>'s 
        /// <see cref="ElementPlacements"/> if needed.
        /// </summary>
        /// <returns>
        /// The <see cref="SpanningGridCollection{T}"/> of the <see cref="PageLayout"/>'s
        /// <see cref="ElementPlacements"/>
        /// </returns>
        private SpanningGridCollection<ElementPlacement> GetGridCollection()
        {
            if (_elementPlacements == null)
            {
                // The first read loads every placement for this layout in one query through the
                // Page's PageSet.
                var placements = Page.PageSet.Execute(db => ElementPlacementsQuery.Execute(db, this).ToList());
                _elementPlacements =
                    new SpanningGridCollection<ElementPlacement>(PageLayoutSetting.GridDimension.Columns);
                _elementPlacements.Add(placements, placements.Select(ep => ep.GridPosition));
                // Must run after the field is assigned, because
                // EnsureProperScreensAndScrollButtons does nothing while the field is null; this
                // is also what sets VisibleScreens for the VisibleScreens getter.
                EnsureProperScreensAndScrollButtons(Mode);
            }

            return _elementPlacements;
        }

        private void SetGridCollection(IReadOnlyGridCollection<ElementPlacement> elementPlacements)
        {
            // A collection of any other type makes the as-cast yield null, which leaves the grid
            // to be reloaded from the database on the next read.
            _elementPlacements = elementPlacements as SpanningGridCollection<ElementPlacement>;
            
            EnsureProperScreensAndScrollButtons(Mode);
        }
        /*
            This method ensures that the correct amount of up and down scrolling buttons are
            present, and the visible screens are set.
         */
        public void EnsureProperScreensAndScrollButtons(PageSetMode mode)
        {
            // Nothing is counted or placed until a grid exists; GetGridCollection and
            // SetGridCollection call this again once one does.
            if (_elementPlacements == null)
            {
                return;
            }

            var gridCollection = _elementPlacements;
            // Finds the lowest row holding real content visible in the given mode, ignoring scroll
            // and ghost buttons. An empty grid yields 0 through DefaultIfEmpty.
            var maxRow = gridCollection.GetIterator().Where(ep =>
                ep.IsVisibleForMode(mode) && !(ep.Element is ScrollingButton) && !(ep.Element is GhostButton))
                .Select(ep => ep.GridPosition.Row)
                .DefaultIfEmpty(0)
                .Max();

            // With Rows 4, a maxRow of 9 gives 9 / 4 + 1 = 3 content screens, and an empty grid
            // still gives 1.
            ContentScreens = maxRow / PageLayoutSetting.GridDimension.Rows + 1;
            if (PageLayoutSetting.UseButtonNavigation)
            {
                // Each content screen except the last gets a scroll-down button in its
                // bottom-right cell, if that cell is free. With Rows 4, Columns 5 and 3 content
                // screens, these go at (4,3) and (4,7).
                for (var i = 0; i < ContentScreens - 1; i++)
                {
                    var downPosition = DownButtonPosition(i);
                    if (gridCollection.GetOccupyingItem(ref downPosition) == null)
                    {
                        var downElementPlacement = ElementPlacement.Factory(ScrollingButton.ScrollDownButton,
                            DownButtonPosition(i));
                        downElementPlacement.__InternalSetPageLayout(this);
                        gridCollection.Add(downElementPlacement, downElementPlacement.GridPosition);
                    }
                }

                // Rounds up, so a partly filled last screen still counts. TotalRows 9 with Rows 4
                // gives 3.
                var numExistingScreens = (gridCollection.TotalRows + PageLayoutSetting.GridDimension.Rows - 1) /
                                         PageLayoutSetting.GridDimension.Rows;
                // Every screen after the first gets a scroll-up button in its top-right cell if
                // the cell is free. With 3 screens and Rows 4, these go at rows 4 and 8.
                for (var i = 1; i < numExistingScreens; i++)
                {
                    var upPosition = UpButtonPosition(i);
                    if (gridCollection.GetOccupyingItem(ref upPosition) == null)
                    {
                        var upElementPlacement = ElementPlacement.Factory(ScrollingButton.ScrollUpButton,
                            UpButtonPosition(i));
                        upElementPlacement.__InternalSetPageLayout(this);
                        gridCollection.Add(upElementPlacement, upElementPlacement.GridPosition);
                    }
                }

                //remove unused down scroll buttons
                for (var i = ContentScreens - 1; i <= numExistingScreens; i++)
                {
                    // Clears scroll-down buttons from the last content screen onward, including
                    // one screen past the grid's end, so shrinking content drops stale buttons.
                    // With 3 content screens and 3 existing screens, screens 2 and 3 are checked.
                    var position = DownButtonPosition(i);
                    var et = gridCollection.GetOccupyingItem(ref position);
                    if (et != null && et.Element == ScrollingButton.ScrollDownButton)
                    {
                        gridCollection.Remove(et.GridPosition);
                    }
                }
            }

            // Reads the Mode property, not the mode argument, to pick the rule: use-like modes get
            // the ScreenLimit-capped count, and other modes get whole screens of the grid.
            VisibleScreens = Mode == PageSetMode.Use || Mode == PageSetMode.VocabPlannerEdit || Mode == PageSetMode.Search
                ? GetUseModeVisibleScreens()
                : _elementPlacements.TotalRows / PageLayoutSetting.GridDimension.Rows;
        }

        /// <summary>
        /// Wraps the same collection that GetScanGroups returns, so groups added with
        /// FactoryScanGroup appear in this view.
        /// </summary>
        public ReadOnlyObservableCollection<ScanGroup> GetReadOnlyScanGroups()
        {
            if (_readonlyScanGroups == null)
            {
                _readonlyScanGroups = new ReadOnlyObservableCollection<ScanGroup>(GetScanGroups());
            }

            return _readonlyScanGroups;
        }

        /// <summary>
        /// The new group is linked to this layout and added to the loaded collection, but nothing
        /// is saved until Save runs.
        /// </summary>
        public ScanGroup FactoryScanGroup()
        {
            var scanGroup = ScanGroup.Factory();
            scanGroup.__InternalSetPageLayout(this);
            GetScanGroups().Add(scanGroup);

            return scanGroup;
        }

        public event EventHandler ScanGroupsUpdated;

        private ObservableCollection<ScanGroup> GetScanGroups()
        {
            if (_scanGroups != null)
            {
                return _scanGroups;
            }

            // The first call loads the groups through the Page's PageSet, and the result is cached
            // for later calls.
            return _scanGroups = new ObservableCollection<ScanGroup>(
                Page.PageSet.Execute(db => ScanGroupsQuery.Execute(db, this)));
        }

        private void SetScanGroups(IEnumerable<ScanGroup> scanGroups)
        {
            // Reuses an ObservableCollection as is; any other sequence is copied into a new one.
            _scanGroups = scanGroups as ObservableCollection<ScanGroup> ??
                          new ObservableCollection<ScanGroup>(scanGroups);
            // A new wrapper is needed because the old one still views the previous collection.
            _readonlyScanGroups = new ReadOnlyObservableCollection<ScanGroup>(_scanGroups);
        }

        private int GetUseModeVisibleScreens()
        {
            // The limit applies only when it is nonzero and not above the content. With
            // ContentScreens 3, a limit of 2 gives 2, a limit of 5 gives 3, and a limit of 0 gives
            // 3.
            if (ScreenLimit != 0 && ScreenLimit <= ContentScreens)
            {
                return ScreenLimit;
            }

            return ContentScreens;
        }

        /// <summary>
        /// Method to add n full blank rows of ghost buttons. Does not update _visibleScreens,
        /// so make sure to set it to an appropriate value in the calling code
        /// </summary>
        /// <param name="n">Number of new blank rows to add at the bottom of the page</param>
        private void AddGhostButtonRows(int n, GhostButton ghostButtonInstance)
        {
            // Builds n × Columns ghost placements, row by row, starting at the current bottom.
            // With n 2, Columns 5 and TotalRows 8, rows 8 and 9 get 10 placements.
            var elementPlacements = new List<ElementPlacement>();
            var totalRows = GetGridCollection().TotalRows;
            for (var i = 0; i < n; i++)
            {
                for (int j = 0; j < PageLayoutSetting.GridDimension.Columns; j++)
                {
                    var elementPlacement = FactoryGhostButtonElementPlacement(new GridPosition(j, totalRows),
                        ghostButtonInstance);
                    elementPlacements.Add(elementPlacement);
                }
                totalRows++;
            }
            
            // All new rows are added in one call; an n of zero or less adds an empty list.
            GetGridCollection().Add(elementPlacements, elementPlacements.Select(ep => ep.GridPosition));
        }

        /// <summary>
        /// Add an extra empty screen to the bottom of the grid
        /// </summary>
        private void AddGhostButtonScreen()
        {
            // With button navigation, the new screen's first row carries a scroll-up button in its
            // last column and ghost buttons in the other cells.
            if (PageLayoutSetting.UseButtonNavigation)
            {
                var gridCollection = GetGridCollection();
                var totalRows = gridCollection.TotalRows;
                // The new screen's index is TotalRows / Rows. With TotalRows 8 and Rows 4, the up
                // button belongs at row 8, the first new row.
                var upPosition = UpButtonPosition(totalRows / PageLayoutSetting.GridDimension.Rows);
                for (var i = 0; i < PageLayoutSetting.GridDimension.Rows; i++)
                {
                    // Only matches when the grid is non-empty and its row count is a whole number
                    // of screens; otherwise every new row is plain ghost buttons.
                    if (totalRows != 0 && totalRows == upPosition.Row)
                    {
                        var elementPlacements = new List<ElementPlacement>();
                        for (var j = 0; j < PageLayoutSetting.GridDimension.Columns; j++)
                        {
                            var element = j == upPosition.Column
                                ? (IElement) ScrollingButton.ScrollUpButton
                                : GhostButton.Instance;
                            var elementPlacement = ElementPlacement.Factory(element, new GridPosition(j, totalRows));
                            elementPlacement.__InternalSetPageLayout(this);
                            elementPlacements.Add(elementPlacement);
                        }

                        gridCollection.Add(elementPlacements, elementPlacements.Select(ep => ep.GridPosition));
                    }
                    else
                    {
                        AddGhostButtonRows(1, GhostButton.Instance);
                    }

                    totalRows++;
                }
            }
            else
            {
                // Without button navigation, the screen is simply Rows full ghost rows.
                AddGhostButtonRows(PageLayoutSetting.GridDimension.Rows, GhostButton.Instance);
            }
        }

        
        /// <summary>
        /// remove extra screen of null return placements on last screen
        /// </summary>
        private void UpdateLastScreen()
        {
            var gridCollection = GetGridCollection();
            var screen = gridCollection.TotalRows / PageLayoutSetting.GridDimension.Rows - 1;
            // If the last screen has no real content, trailing blank screens are trimmed down to
            // one; otherwise a new blank screen is appended. With screens 1 and 2 blank and screen
            // 0 holding content, screen 2 is removed and screen 1 is kept.
            if (ScreenElementPlacements(screen).All(ep => ep.Element is GhostButton || ep.Element is ScrollingButton))
            {
                // Stops at screen 0, so at least one screen always remains.
                while (screen > 0)
                {
                    if (ScreenElementPlacements(screen - 1).All(ep =>
                        ep.Element is GhostButton || ep.Element is ScrollingButton))
                    {
                        gridCollection.Remove(ScreenElementPlacements(screen).Select(ep =>
                            ep.GridPosition));
                        screen--;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                AddGhostButtonScreen();
            }
                
            // Counts whole screens only, so the result matches the grid after trimming or padding.
            VisibleScreens = GetGridCollection().TotalRows / PageLayoutSetting.GridDimension.Rows;
        }

        /// <summary>
        /// Only placements whose element resolves to a Button are changed; all other elements are
        /// skipped.
        /// </summary>
        private static void ToggleButtonsEnabled(IEnumerable<ElementPlacement> elementPlacements, bool enable)
        {
            foreach (var ep in elementPlacements)
            {
                if (ep.Element.TryGetAs(out Button button))
                {
                    button.Disabled = !enable;
                }
            }
        }

        // Does NOT update _visibleScreens
        private IEnumerable<ElementPlacement> ScreenElementPlacements(int screen)
        {
            // Iterates one screen-sized block, starting at row Rows × screen in column 0.
            return GetGridCollection().GetIterator(
                new GridPosition(0, PageLayoutSetting.GridDimension.Rows * screen),
                PageLayoutSetting.GridDimension, true, true);
        }
        
        /// <summary>
        /// Bottom-right cell of the screen. With Columns 5 and Rows 4, screen 1 maps to column 4,
        /// row 7.
        /// </summary>
        public GridPosition DownButtonPosition(int screen)
        {
            return new GridPosition(
                PageLayoutSetting.GridDimension.Columns - 1,
                (screen + 1) * PageLayoutSetting.GridDimension.Rows - 1);
        }

        /// <summary>
        /// Top-right cell of the screen. With Columns 5 and Rows 4, screen 1 maps to column 4, row
        /// 4.
        /// </summary>
        public GridPosition UpButtonPosition(int screen)
        {
            return new GridPosition(
                PageLayoutSetting.GridDimension.Columns - 1,
                screen * PageLayoutSetting.GridDimension.Rows);
        }

        /// <summary>
        /// Reports the screen of the rect's first row, and returns true only if the rect's last row
        /// is on that same screen. With Rows 4, a rect at row 3 with RowSpan 2 gives screen 0 and
        /// false.
        /// </summary>
        public bool GetScreen(GridRect gridRect, out int screen)
        {
            var startScreen = gridRect.GridPosition.Row / PageLayoutSetting.GridDimension.Rows;
            var endScreen = (gridRect.GridPosition.Row + gridRect.GridSpan.RowSpan - 1) /
                            PageLayoutSetting.GridDimension.Rows;
            screen = startScreen;
            return startScreen == endScreen;
        }

        public bool GetPageSetScanGroupPassthrough()
        {
            // True only for Grid, AtlasActivity and AtlasFolder pages that have at least one scan
            // group holding at least one grid position; reading ScanGroups may load them from the
            // database.
            if ((Page.PageType == PageType.Grid || Page.PageType == PageType.AtlasActivity || Page.PageType == PageType.AtlasFolder) &&
                ScanGroups.Any(sg => sg.GridPositions.Any()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only builds the operation; nothing changes until the caller runs it.
        /// </summary>
        public IEditOperation FactoryElementPlacementVisibilityOperation(ElementPlacement elementPlacement, bool visible, string descriptionKey)
        {
            return new ElementPlacementVisibilityOperation(this, elementPlacement, visible, descriptionKey);
        }

        /// <summary>
        /// Removes the button through its ElementReference, so the element-based operation does the
        /// work.
        /// </summary>
        public IEditOperation FactoryRemoveButtonOperation(Button button, string descriptionKey)
        {
            return FactoryRemoveElementOperation(button.ElementReference, descriptionKey);
        }

        /// <summary>
        /// The description key is optional and defaults to null.
        /// </summary>
        public IEditOperation FactoryRemoveElementOperation(IElement element, string descriptionKey = null)
        {
            return new RemoveElementOperation(this, element, descriptionKey);
        }

        /// <summary>
        /// Delegates with the button's ElementReference, the same way the remove variant does.
        /// </summary>
        public IEditOperation FactoryAddButtonOperation(Button button, GridPosition gridPosition, GridSpan gridSpan, bool visible, string descriptionKey)
        {
            return FactoryAddElementOperation(button.ElementReference, gridPosition, gridSpan, visible, descriptionKey);
        }

        /// <summary>
        /// Builds the operation without changing the grid.
        /// </summary>
        public IEditOperation FactoryAddElementOperation(IElement element, GridPosition gridPosition, GridSpan gridSpan, bool visible, string descriptionKey = null)
        {
            return new AddElementOperation(this, element, gridPosition, gridSpan, visible, descriptionKey);
        }

        /// <summary>
        /// Adds a visible element of one cell at gridPosition.
        /// </summary>
        public IEditOperation FactoryAddElementOperation(IElement element, GridPosition gridPosition)
        {
            // Uses a unit span, visibility on, and no description key.
            return FactoryAddElementOperation(element, gridPosition, GridSpan.Unit, true);
        }
    }
}
