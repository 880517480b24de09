/*
 * Fills a transient page with one button per item of a library folder, plus a back button when the
 * page set's toolbar is off. FetchFolderContents clears the page, fetches the folder through the
 * AtlasLibrary wrapper and sets the title. It then lays items out cell by cell with
 * GetNextValidGridRect, which walks the grid left to right and row by row, skipping cells that
 * IsValidGridRect rejects. Each button is added by a locally executed edit operation, and its
 * thumbnail is requested afterwards without waiting for it.
 */
#nullable enable
using Microsoft.Extensions.Logging;
using Snap.Core.Atlas;
using Snap.Core.Atlas.Interfaces;
using Snap.Core.Atlas.Models;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.LanguageModel.Core;

namespace Snap.Core.EntityModel.Atlas;

public class AtlasLibraryFolderPage : TransientPage
{
    private readonly ILogger _logger;
    private readonly ILanguageModel _languageModel;
    private readonly AtlasLibrary _atlasLibrary;

    public AtlasLibraryFolderPage(IPageSet pageSet, long id, ILanguageModel languageModel) : base(pageSet, PageType.AtlasFolder)
    {
        _logger = CoreIoc.Provider.Resolve<ILogger<AtlasLibraryFolderPage>>();
        _atlasLibrary = CoreIoc.Provider.Resolve<AtlasLibrary>();
        MessageBarVisible = false;
        Language = languageModel.Name;
        FolderId = id;
        _languageModel = languageModel;
    }

    public long FolderId { get; }

    /// <summary>
    /// Returns the fetch error, or null once the buttons are placed; thumbnails may still be
    /// loading when it returns.
    /// </summary>
    public async Task<BritezaError?> FetchFolderContents(Action<AtlasLibraryFetchState>? fetchStateCallback, CancellationToken ct = default)
    {
        var layout = CurrentLayout;
        var prevLayoutMode = layout.Mode;
        // The layout stays in Edit mode while buttons are added, and the finally block restores
        // the previous mode on error, cancellation or early return.
        layout.Mode = PageSetMode.Edit;

        try
        {
            // Existing buttons are removed before the fetch, so refetching does not stack a second
            // set; if the fetch fails the page is left empty.
            RemoveAllButtons();

            var result = await _atlasLibrary.TryAtlasOperation(() => PageSet.User.AtlasLibraryService.FetchFolderInfo(FolderId, false, true,
                _languageModel.CultureInfo, fetchStateCallback, ct));
            if (!result.Success)
            {
                return result.Error;
            }

            var folderInfo = result.Value;

            Title = folderInfo.Folder.Name;

            var contents = folderInfo.Contents.ToList();
            // An empty folder still gets its title and leaves the page with no buttons, not even a
            // back button.
            if (contents.Count == 0)
            {
                // nothing to be added, nothing to do
                return null;
            }

            GridRect? nextGridRect = null;
            // itemCount counts the buttons still to place and is passed as remaining, so the
            // down-navigation cell is kept free only while more than one remains.
            var itemCount = contents.Count;
            if (PageSet.ToolbarLocation == ToolbarLocation.Off)
            {
                // add back button, then content buttons
                itemCount++; // back button always present
                // With nextGridRect still null this yields the first valid cell, so the back
                // button takes the first slot and content buttons follow after it.
                nextGridRect = GetNextValidGridRect(layout, nextGridRect, itemCount);
                var backButton = AtlasLibraryItemButtonFactory.FactoryBackButton(PageSet, _languageModel);
                var editOperation = FactoryAddButtonOperation(backButton, nextGridRect.Value.GridPosition, nextGridRect.Value.GridSpan, true);
                // only run the edit operation locally so we don't store it as a history item
                editOperation.ExecuteAndInvert();
            }

            foreach (var item in contents)
            {
                nextGridRect = GetNextValidGridRect(layout, nextGridRect, itemCount);
                if (nextGridRect == null)
                {
                    break; // no more space to define more buttons
                }

                // add buttons for content
                var button = AtlasLibraryItemButtonFactory.FactoryAtlasLibraryItemButton(item, _languageModel);
                var editOperation = FactoryAddButtonOperation(button, nextGridRect.Value.GridPosition, nextGridRect.Value.GridSpan, true);
                // only run the edit operation locally so we don't store it as a history item
                editOperation.ExecuteAndInvert();
                // The thumbnail request is started but not awaited, with the logger passed to
                // FireAndForget, so laying out the buttons never waits on images.
                PopulateButtonImage(button, item, ct).FireAndForget(_logger);
                itemCount--;
            }

            return null;
        }
        finally
        {
            layout.Mode = prevLayoutMode;
        }
    }

    private void RemoveAllButtons()
    {
        // Remove operations are gathered first and run after the loop, so Buttons is not changed
        // while it is being enumerated; they run as one batch.
        List<IEditOperation> removeEditOperations = new();
        foreach (var button in Buttons)
        {
            removeEditOperations.Add(FactoryRemoveButtonOperation(button, "RemoveButtonOperationDescription"));
        }

        if (removeEditOperations.Count > 0)
        {
            FactoryBatchEditOperation(removeEditOperations, "").ExecuteAndInvert();
        }
    }

    private async Task PopulateButtonImage(Button button, IAtlasLibraryItem item, CancellationToken ct)
    {
        var result = await _atlasLibrary.TryAtlasOperation(() => PageSet.User.AtlasLibraryService.GetThumbnailForItem(item, ct));
        // Whatever value the operation result holds is assigned to the button's Image.
        button.Image = result.Value;
    }

    private static bool IsValidGridRect(PageLayout layout, GridRect gridRect, int remaining)
    {
        // With button navigation on, the screen's up-button cell is reserved on every screen after
        // the first, and its down-button cell while more than one item remains; otherwise a
        // negative position is compared, which generated cells, starting at (0,0), never match.
        if (layout.PageLayoutSetting.UseButtonNavigation)
        {
            layout.GetScreen(gridRect, out var screenIndex);
            var upButtonPosition = screenIndex == 0 ? new GridPosition(-1, -1) : layout.UpButtonPosition(screenIndex);
            var downButtonPosition = remaining > 1 ? layout.DownButtonPosition(screenIndex) : new GridPosition(-1, -1);
            if (gridRect.GridPosition.Equals(upButtonPosition) || gridRect.GridPosition.Equals(downButtonPosition))
            {
                return false;
            }
        }

        // Cells with a negative coordinate or a column at or beyond the grid's column count are
        // rejected; rows are not bounded here.
        if (gridRect.GridPosition.Row < 0 || gridRect.GridPosition.Column < 0 || gridRect.GridPosition.Column >=
            layout.PageLayoutSetting.GridDimension.Columns)
        {
            return false;
        }

        return true;
    }

    private static GridRect? GetNextValidGridRect(PageLayout layout, GridRect? currentGridRect, int remaining)
    {
        // A null start means the top-left cell (0,0) with unit span, moving on if that cell is
        // reserved.
        if (currentGridRect == null)
        {
            currentGridRect = new GridRect(new GridPosition(0, 0), GridSpan.Unit);
            if (!IsValidGridRect(layout, currentGridRect.Value, remaining))
            {
                return GetNextValidGridRect(layout, currentGridRect, remaining);
            }

            return currentGridRect;
        }

        var column = currentGridRect.Value.GridPosition.Column;
        var row = currentGridRect.Value.GridPosition.Row;

        // With 4 columns and no navigation, after (3,0) the column becomes 4, which passes the
        // end-of-row test but fails IsValidGridRect, so the recursive call moves to column 5,
        // which wraps to (0,1).
        column += 1;
        // if we've reached the end of the row for this page then move to next row, starting at left
        if (column > layout.PageLayoutSetting.GridDimension.Columns)
        {
            column = 0;
            row += 1;
        }

        var gridRect = new GridRect(new GridPosition(column, row), GridSpan.Unit);
        if (IsValidGridRect(layout, gridRect, remaining))
        {
            return gridRect;
        }

        // recursive
        return GetNextValidGridRect(layout, gridRect, remaining);
    }
}
