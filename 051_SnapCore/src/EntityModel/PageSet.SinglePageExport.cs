/*
 * Exports a chosen subset of this page set into a new page set file. Pages, button usage blocks,
 * vocab lists and whiteboards named by sync identifiers are deep-copied into it, and each copy
 * keeps its sync value. A new grid index page gets one linking button per copied grid page, laid
 * out row by row, and becomes the export's default home page. The export's generated message bar
 * and dashboard are replaced when the selection includes a message bar page or this set's
 * dashboard. The remaining page set properties are then copied, set or excluded one by one through
 * CopyMonitor before the export's properties are saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using HtmlAgilityPack;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.Ioc;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.Models;
using Snap.Core.Services;
using Snap.Core.Sync;
using static Snap.Core.Sync.ClientCentricSyncModel;
using Snap.Core.Sync.Impl;
using SQLite.Net;
using Briteza.AccessIt;
using Briteza.SymbolColoring;

namespace Snap.Core.EntityModel
{
    /// <inheritdoc />
    /// <summary>
    /// Represents a Snap Page Set.
    /// </summary>
    public partial class PageSet : ConnectionOwner<SQLiteConnection>, IPageSet
    {
        #region Methods

        /// <summary>
        /// Creates the page set identified by pageSetIdentifier as a new file at filePath, with a
        /// home page, a dashboard and a message bar, and opens it.
        /// </summary>
        private static PageSet Factory(string filePath, PageSetIdentifier pageSetIdentifier)
        {
            return new PageSet(filePath);
        }

        /// <inheritdoc />
        public void ExportToSinglePage(string storageFolder, string pageSetFriendlyName, string pageSetDescription, string indexHomePageTitle, IEnumerable<SyncIdentifier> syncIdentifiers)
        {
            // The file name is generated from this source set's FriendlyName; the
            // pageSetFriendlyName argument only ends up in the export's FriendlyName property.
            var exportFileName = PageSetNamingPolicy.GeneratePageSetFileName(FriendlyName, null);
            var exportFilePath = Path.Combine(storageFolder, exportFileName);

            // Check if the file already exists, and return if it does.
            if (File.Exists(exportFilePath))
            {
                // An existing file is never overwritten: the method writes a debug line and
                // returns without creating anything or signalling the caller.
                Debug.WriteLine("Unable to create new page set file because it already exists: " + exportFilePath);
                return;
            }

            var exportPageSetId = PageSetIdentifier.FromFilePath(exportFilePath);

            // this should always give us a path string, since we're definitely giving it an absolute one
            var exportPageSetPath = exportFilePath;

            // exportPageSet is the new set that every copy below is saved into; its message bar
            // and dashboard pages are read further down and may be removed.
            var exportPageSet = Factory(exportPageSetPath, exportPageSetId);
            // The index page is a fresh grid page in the export; it receives the link buttons and
            // later becomes DefaultHomePageUniqueId.
            var indexPage = Page.Factory(exportPageSet, PageType.Grid);
            indexPage.Title = indexHomePageTitle;

            // These record what the loop finds: whether a toolbar page was copied, the copied
            // message bar page, and the source pages matching this set's dashboard and default
            // keyboard ids.
            var toolBarFound = false;
            Page messageBar = null;
            Page directSelectPage = null, defaultKeyboardPage = null;

            // Item types are compared as strings against these enum names, so a Type that differs
            // in case or spelling falls through to the exception.
            var pageType = SyncableItemType.Page.ToString();
            var usageBlockType = SyncableItemType.ButtonUsageBlock.ToString();
            var vocabListType = SyncableItemType.VocabList.ToString();
            var whiteboardType = SyncableItemType.Whiteboard.ToString();

            // copy each page one by one
            foreach (var item in syncIdentifiers.Distinct())
            {
                var id = Guid.Parse(item.UniqueId);

                if (item.Type.Equals(pageType))
                {
                    // Every page type is copied and saved here; the branches below only decide
                    // what the index page and the export's settings get from it.
                    var page = LoadPage(id);
                    var pageCopy = page.DeepCopy(exportPageSet);
                    pageCopy.Save();

                    // need to set sync value, because it always gets incremented when we save a copy
                    pageCopy.UpdateSyncValue(page.SyncValue);

                    if (page.PageType == PageType.Grid)
                    {
                        // Each grid page adds one borderless black-on-white button labelled with
                        // the page title; the image is deep-copied so the button doesn't share the
                        // source's image, and a null image stays null.
                        var button = indexPage.FactoryButton();
                        button.LabelColor = BritezaColors.Black;
                        button.BackgroundColor = BritezaColors.White;
                        button.BorderColor = null;
                        button.BorderThickness = 0;
                        button.ContentType = ButtonContentType.Regular;
                        button.Label = page.Title;
                        button.Image = page.Image?.DeepCopy<IBritezaImage>();
                        // The Link targets the source page's UniqueId, the same kind of id later
                        // written to DashboardUniqueId and DefaultKeyboardPageUniqueId.
                        var linkCommand = new Link()
                        {
                            LinkedPageId = page.UniqueId
                        };
                        button.CommandSequence.Commands.Add(linkCommand);
                    }
                    else if (page.PageType == PageType.MessageBar)
                    {
                        // The copy, not the source page, is kept, and its UniqueId becomes the
                        // export's MessageBarUniqueId; if several message bar pages are selected,
                        // the last one wins.
                        messageBar = pageCopy;
                    }
                    else if (page.PageType == PageType.ToolBar)
                    {
                        // Only the flag is recorded; below it decides whether the export takes
                        // this set's ToolbarLocation or Off.
                        toolBarFound = true;
                    }
                    else
                    {
                        // skip NavigationMenu, Keyboard, and Dashboard
                    }

                    // This check runs for every page type, apart from the branch above; a page
                    // matching the dashboard id is not also tested against the keyboard id.
                    if (page.UniqueId.Equals(_properties.DashboardUniqueId))
                    {
                        directSelectPage = page;
                    }
                    else if (page.UniqueId.Equals(_properties.DefaultKeyboardPageUniqueId))
                    {
                        defaultKeyboardPage = page;
                    }
                }
                else if (item.Type.Equals(usageBlockType))
                {
                    // Usage blocks, vocab lists and whiteboards are copied the same way as pages;
                    // a vocab list or whiteboard that can't be found (null) is skipped without
                    // error.
                    var usageBlock = _buttonUsageTracker.GetBlock(id);
                    var copy = usageBlock.DeepCopy(exportPageSet);
                    copy.Save();

                    // need to set sync value, because it always gets incremented when we save a copy
                    copy.UpdateSyncValue(usageBlock.SyncValue);
                }
                else if (item.Type.Equals(vocabListType))
                {
                    var vocabList = GetVocabList(id);
                    if (vocabList != null)
                    {
                        var copy = vocabList.DeepCopy(exportPageSet);
                        copy.Save();

                        // need to set sync value, because it always gets incremented when we save a copy
                        copy.UpdateSyncValue(vocabList.SyncValue);
                    }
                }
                else if (item.Type.Equals(whiteboardType))
                {
                    var whiteboard = GetWhiteboard(id);
                    if (whiteboard != null)
                    {
                        var copy = whiteboard.DeepCopy(exportPageSet);
                        copy.Save();

                        // need to set sync value, because it always gets incremented when we save a copy
                        copy.UpdateSyncValue(whiteboard.SyncValue);
                    }
                }
                else
                {
                    // Any other type stops the export; the file and every item saved before this
                    // point remain on disk.
                    throw new SyncChangesetException(this.UniqueId.ToString(), SyncChangesetExceptionReason.ChangesetUnrecognizedIdentifier);
                }
            }

            // Layout and saving of the index page happen only when at least one grid page was
            // exported.
            var buttons = indexPage.Buttons.ToList();
            if (buttons.Count > 0)
            {
                var gridDimension = _properties.GridDimension;
                var pageLayoutSetting = new PageLayoutSetting(gridDimension, false);
                var pageLayout = indexPage.FactoryPageLayout(pageLayoutSetting);

                // Buttons fill the grid row by row in the order grid pages were met: with 4
                // columns, six buttons go to (column,row) (0,0),(1,0),(2,0),(3,0),(0,1),(1,1);
                // rows are not capped, so extra buttons run past the last row.
                var c = 0;
                var r = 0;
                foreach (var button in buttons)
                {
                    pageLayout.FactoryElementPlacement(button, new GridPosition(c, r));
                    c++;
                    if (c == gridDimension.Columns)
                    {
                        c = 0;
                        r++;
                    }
                }

                // Every layout except the one just created is removed, leaving a single layout for
                // this set's grid dimension; ToList takes a snapshot so the collection isn't
                // changed while it is enumerated.
                foreach (var pl in indexPage.PageLayouts.Where(pl => !pl.PageLayoutSetting.Equals(pageLayoutSetting)).ToList())
                {
                    indexPage.__InternalRemovePageLayout(pl);
                }

                indexPage.Save(true);
            }

            // set toolbar visibility
            exportPageSet._properties.ToolbarLocation = toolBarFound ? _properties.ToolbarLocation : ToolbarLocation.Off;

            // set new message bar unique id
            {
                // A selected message bar replaces the one the export already has: that page is
                // removed, the cached field cleared and the page dropped from the pages cache so
                // no later lookup returns it.
                if (messageBar != null)
                {
                    var oldMessageBarPage = exportPageSet.MessageBar;
                    oldMessageBarPage.Remove();
                    exportPageSet._messageBar = null;
                    exportPageSet._pagesCache.Remove(oldMessageBarPage.UniqueId);

                    exportPageSet._properties.MessageBarUniqueId = messageBar.UniqueId;
                    exportPageSet._properties.MessageBarVisible = true;
                    // A new BritezaColor built from the ARGB value gives the export its own colour
                    // instance rather than the source's.
                    exportPageSet._properties.MessageBarBackgroundColor = new BritezaColor(_properties.MessageBarBackgroundColor.ARGB);
                }
                else
                {
                    // Without a selected message bar the export's own message bar page stays but
                    // is hidden.
                    exportPageSet._properties.MessageBarVisible = false;
                }
            }

            // setup dashboard page
            if (directSelectPage != null)
            {
                // remove the dashboard page that is auto generated when Factory is called
                var defaultDashboardPage = exportPageSet.Dashboard;
                defaultDashboardPage.Remove();
                // Clearing the cached field and the pages cache entry keeps later reads of
                // Dashboard from returning the removed page.
                exportPageSet._dashboard = null;
                exportPageSet._pagesCache.Remove(defaultDashboardPage.UniqueId);

                // The id is the source page's UniqueId, as for the index links; if no dashboard
                // was selected the export keeps its generated one.
                exportPageSet._properties.DashboardUniqueId = directSelectPage.UniqueId;
            }

            if (defaultKeyboardPage != null)
            {
                // Left unset when this set's default keyboard page wasn't among the exported
                // pages.
                exportPageSet._properties.DefaultKeyboardPageUniqueId = defaultKeyboardPage.UniqueId;
            }

            // copy over remaining _properties values individually
            CopyMonitor.PerformCopy(_properties, exportPageSet._properties, context =>
            {
                // Note that any sync-identifying members, like "Id" and "UniqueId", should explicitly not be copied

                // These toolbar and message bar properties are explicitly set above
                context.DontCopy(nameof(PageSetProperties.ToolbarLocation));
                // ToolBarUniqueId and ToolBarBackgroundColor are not set in this method either, so
                // the export keeps the values it was created with.
                context.DontCopy(nameof(PageSetProperties.ToolBarUniqueId));
                context.DontCopy(nameof(PageSetProperties.ToolBarBackgroundColor));
                context.DontCopy(nameof(PageSetProperties.MessageBarVisible));
                context.DontCopy(nameof(PageSetProperties.MessageBarUniqueId));
                context.DontCopy(nameof(PageSetProperties.MessageBarBackgroundColor));

                // set home page
                context.Set(nameof(PageSetProperties.DefaultHomePageUniqueId), indexPage.UniqueId);
                // The overrides are left out so DefaultHomePageUniqueId, now the index page, is
                // the only home page setting carried across.
                context.DontCopy(nameof(PageSetProperties.SerializedHomePageUniqueIdOverrides));

                // copy grid dimensions
                context.Copy(nameof(PageSetProperties.GridDimension));
                // The stored form of the preferred dimensions is copied and the live property
                // excluded, so the value is transferred once.
                context.Copy(nameof(PageSetProperties.SerializedPreferredGridDimensions));
                context.DontCopy(nameof(PageSetProperties.PreferredGridDimensions));

                // host commands for offscreen actions
                var ob1 = new ObservableCollection<CommandHandler>(OffscreenButton1Commands.Select(cmd => cmd.DeepCopy()));
                // Each offscreen button gets a new collection of deep-copied commands, so editing
                // the export's commands can't alter this set's; their serialized forms are
                // excluded below.
                context.Set(nameof(PageSetProperties.OffscreenButton1Commands), ob1);
                var ob2 = new ObservableCollection<CommandHandler>(OffscreenButton2Commands.Select(cmd => cmd.DeepCopy()));
                context.Set(nameof(PageSetProperties.OffscreenButton2Commands), ob2);
                context.DontCopy(nameof(PageSetProperties.SerializedOffscreenButton1Commands));
                context.DontCopy(nameof(PageSetProperties.SerializedOffscreenButton2Commands));

                // copy symlayout
                context.Copy(nameof(PageSetProperties.SmartSymLayout));

                // default button appearance
                context.Copy(nameof(PageSetProperties.FontFamily));
                context.Copy(nameof(PageSetProperties.FontSize));
                context.Copy(nameof(PageSetProperties.FontStyle));

                context.Copy(nameof(PageSetProperties.MessageWindowFontSize));
                // Colours are rebuilt from their ARGB values so the export holds its own colour
                // instances.
                context.Set(nameof(PageSetProperties.MessageWindowTextColor), new BritezaColor(context.Source.MessageWindowTextColor.ARGB));
                context.Set(nameof(PageSetProperties.MessageWindowBackgroundColor), new BritezaColor(context.Source.MessageWindowBackgroundColor.ARGB));
                context.Copy(nameof(PageSetProperties.MessageWindowFontFamily));
                context.Copy(nameof(PageSetProperties.MessageWindowFontStyle));
                context.Set(nameof(PageSetProperties.MessageWindowHighlightColor), new BritezaColor(context.Source.MessageWindowHighlightColor.ARGB));

                context.Copy(nameof(PageSetProperties.MessageWindowLabelAboveSymbol));

                context.Set(nameof(PageSetProperties.PageBackgroundColor), new BritezaColor(context.Source.PageBackgroundColor.ARGB));

                context.Copy(nameof(PageSetProperties.GridVisible));
                context.Copy(nameof(PageSetProperties.SceneVisible));

                context.Copy(nameof(PageSetProperties.GridMarginFactor));

                // other appearance-related settings
                context.Copy(nameof(PageSetProperties.LinkIndicatorStyle));
                context.Set(nameof(PageSetProperties.LinkIndicatorCornerTabColor), new BritezaColor(LinkIndicatorCornerTabColor.ARGB));
                context.Copy(nameof(PageSetProperties.ToolBarGridDimension));
                context.Copy(nameof(PageSetProperties.PreferNavigationButtons));

                // copy long bits
                context.Set(nameof(PageSetProperties.SymbolPersonColors), SymbolPersonColors == null ? null : new SymbolPersonColors(SymbolPersonColors));
                // Name and description come from the method's arguments rather than from this set.
                context.Set(nameof(PageSetProperties.FriendlyName), pageSetFriendlyName);
                context.Set(nameof(PageSetProperties.Description), pageSetDescription);

                context.Copy(nameof(PageSetProperties.Language));
                context.Copy(nameof(PageSetProperties.AutomorphingModel));
                context.Copy(nameof(PageSetProperties.CapabilityFlags));
                context.Copy(nameof(PageSetProperties.SerializedConfigurationInfo));

                context.Copy(nameof(PageSetProperties.ButtonSearchAllowDuplicateMatches));
                context.Copy(nameof(PageSetProperties.ButtonSearchShowHiddenPaths));
                context.Copy(nameof(PageSetProperties.ButtonSearchPathIsAccessible));

                // newProps is the export's properties as they stand before the scan groups below
                // replace theirs.
                var newProps = exportPageSet._properties;

                // Each scan group is deep-copied and attached to the export's properties; if the
                // group being replaced has an audio cue recording, that recording is removed from
                // the export before the new group is set.
                var pagePageSetScanGroup = PagePageSetScanGroup.DeepCopy(null);
                pagePageSetScanGroup.__InternalSetPageSetProperties(newProps);
                if (newProps.PagePageSetScanGroup?.AudioCueRecording != null)
                {
                    exportPageSet.RemoveAudio(newProps.PagePageSetScanGroup.AudioCueRecording);
                }
                context.Set(nameof(PageSetProperties.PagePageSetScanGroup), pagePageSetScanGroup);

                var toolbarPageSetScanGroup = ToolbarPageSetScanGroup.DeepCopy(null);
                toolbarPageSetScanGroup.__InternalSetPageSetProperties(newProps);
                if (newProps.ToolbarPageSetScanGroup?.AudioCueRecording != null)
                {
                    exportPageSet.RemoveAudio(newProps.ToolbarPageSetScanGroup.AudioCueRecording);
                }
                context.Set(nameof(PageSetProperties.ToolbarPageSetScanGroup), toolbarPageSetScanGroup);

                var messageBarPageSetScanGroup = MessageBarPageSetScanGroup.DeepCopy(null);
                messageBarPageSetScanGroup.__InternalSetPageSetProperties(newProps);
                if (newProps.MessageBarPageSetScanGroup?.AudioCueRecording != null)
                {
                    exportPageSet.RemoveAudio(newProps.MessageBarPageSetScanGroup.AudioCueRecording);
                }
                context.Set(nameof(PageSetProperties.MessageBarPageSetScanGroup), messageBarPageSetScanGroup);

                // A null collection on this set stays null in the export; otherwise the copy is
                // created against the export's properties.
                context.Set(
                    nameof(PageSetProperties.LanguageSettingsCollection),
                    LanguageSettingsCollection?.DeepCopy(newProps));

                context.Copy(nameof(PageSetProperties.VocabPlannerEnabled));
                context.Copy(nameof(PageSetProperties.VocabPlannerCurrentListUniqueId));

                // Scroll button style and page set defaults are set as deep copies rather than
                // shared, and their serialized forms are excluded below.
                context.Set(nameof(PageSetProperties.ScrollButtonStyle), _properties.ScrollButtonStyle.DeepCopy());

                context.Set(nameof(PageSetProperties.PageSetDefaults), _properties.PageSetDefaults.DeepCopy());

                // don't copy these special props
                context.DontCopy(nameof(PageSetProperties.SchemaVersion));
                context.DontCopy(nameof(PageSetProperties.UniqueId));
                context.DontCopy(nameof(PageSetProperties.ContentIdentifier));
                context.DontCopy(nameof(PageSetProperties.ContentVersion));
                context.DontCopy(nameof(PageSetProperties.SyncValue));
                context.DontCopy(nameof(PageSetProperties.Timestamp));
                context.DontCopy(nameof(PageSetProperties.SyncHash));
                context.DontCopy(nameof(PageSetProperties.Id));
                context.DontCopy(nameof(PageSetProperties.IconImageId));
                context.DontCopy("PageSet");

                context.DontCopy("IconImage");

                // Dashboard explicitly set above
                context.DontCopy(nameof(PageSetProperties.DashboardUniqueId));

                // Keyboard explicitly set above
                context.DontCopy(nameof(PageSetProperties.DefaultKeyboardPageUniqueId));

                // The keyboard page overrides are not carried over, leaving
                // DefaultKeyboardPageUniqueId, set above, as the only keyboard setting taken from
                // this set.
                context.DontCopy(nameof(PageSetProperties.SerializedKeyboardPageUniqueIdOverrides));

                // The serialized forms of the objects set above are excluded so only the newly set
                // objects reach the export.
                context.DontCopy(nameof(PageSetProperties.SerializedPagePageSetScanGroup));
                context.DontCopy(nameof(PageSetProperties.SerializedToolbarPageSetScanGroup));
                context.DontCopy(nameof(PageSetProperties.SerializedMessageBarPageSetScanGroup));

                context.DontCopy(nameof(PageSetProperties.SerializedSymbolPersonColors));
                context.DontCopy(nameof(PageSetProperties.SerializedLanguageSettingsCollection));
                context.DontCopy(nameof(PageSetProperties.SerializedScrollButtonStyle));
                context.DontCopy(nameof(PageSetProperties.SerializedPageSetDefaults));
            });

            // don't need to set sync value on properties here, because they're saved with the export page set
            exportPageSet._properties.Save();
        }

        #endregion
    }
}
