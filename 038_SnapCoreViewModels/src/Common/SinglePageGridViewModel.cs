/*
 * Holds a flat set of grid items for a single page and exposes them through a read-only view. The
 * add methods skip items that are already present, and removals and Clear go straight to the
 * underlying batch collection. UpdateFrames gives each item the page's layout values. Items that
 * are themselves collections then get a copy with no offset or final margin for their own
 * children. The accessibility model lists active items and expands active groups into their
 * members.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Content;
using Briteza.Access;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Common;

public class SinglePageGridViewModel : SnapViewModelBase,
                                  IGridItemCollection
{
    /// <summary>
    /// Only the add, remove and clear methods change this collection. GridItems is a read-only
    /// wrapper that reflects and relays its changes.
    /// </summary>
    private readonly BatchObservableCollection<IGridItem> _gridItems;
    private readonly Action<PageUiState, PageType>        _notifyPageUiStateChanged;

    public SinglePageGridViewModel(Action<PageUiState, PageType> notifyPageUiStateChanged, bool trackCreation = false)
    {
        _notifyPageUiStateChanged =  notifyPageUiStateChanged;
        _gridItems                = new BatchObservableCollection<IGridItem>();
        GridItems                 = new ReadOnlyObservableCollection<IGridItem>(_gridItems);
    }

    public ReadOnlyObservableCollection<IGridItem> GridItems { get; }

    /// <summary>
    /// This property has no setter and is not assigned in the constructor, so it keeps its default
    /// value.
    /// </summary>
    public BritezaAccessRect AccessibilityBounds { get; }
    public AccessibilityState AccessibilityState => AccessibilityState.Inactive;

    /// <summary>
    /// Groups are expanded into their own items rather than being added themselves. Only items in
    /// the Active state are included.
    /// </summary>
    public void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
    {
        foreach (var accessible in GridItems.OfType<IAccessibilityItem>())
        {
            if (accessible.AccessibilityState == AccessibilityState.Active)
            {
                // A group adds its own members, with the same grouped flag, in place of itself.
                if (accessible is IAccessibilityGroup accessibilityGroup)
                {
                    accessibilityGroup.BuildAccessibilityModel(model, grouped);
                }
                else
                {
                    model.Add(accessible);
                }
            }
        }
    }

    public void AccessibilityHighlight(HighlightInfo highlightInfo)
    {
        
    }

    public void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished)
    {
        // Nothing is played; finished is called immediately so a waiting caller can proceed.
        if (finished != null)
        {
            finished();
        }
    }

    public virtual void UpdateFrames(IGridLayoutValues layoutValues)
    {
        // With no layout values the call does nothing, and no item frame changes.
        if (layoutValues == null)
        {
            return;
        }

        foreach (var gridItem in GridItems)
        {
            // Every item, including a nested collection, first updates its own frame from the page
            // values.
            gridItem.UpdateFrame(layoutValues);
            if (gridItem is IGridItemCollection gridItemCollection)
            {
                // The nested collection measures its children from a zero offset with no trailing
                // margin, keeping the page's cell size, margin and grid dimension.
                var smallLayoutAdapter = new GridLayoutValues
                {
                    Offset        = default(BritezaPoint),
                    FinalMargin   = default(BritezaSize),
                    NominalSize   = layoutValues.NominalSize,
                    Margin        = layoutValues.Margin,
                    GridDimension = layoutValues.GridDimension
                };
                gridItemCollection.UpdateFrames(smallLayoutAdapter);
            }
        }
    }

    public void NotifyPageUiStateChanged(PageUiState state, PageType pageType)
    {
        _notifyPageUiStateChanged?.Invoke(state, pageType);
    }

    public void AddGridItem(IGridItem gridItem)
    {
        // A duplicate, as judged by the collection's Contains, is ignored.
        if (!_gridItems.Contains(gridItem))
        {
            _gridItems.Add(gridItem);
        }
    }

    public void AddGridItems(IEnumerable<IGridItem> gridItems)
    {
        // The filter only excludes items already in the collection. It is lazy and runs when the
        // batch Add enumerates it.
        var newGridItems = gridItems.Where(i => !_gridItems.Contains(i));

        _gridItems.Add(newGridItems);
    }

    public void RemoveGridItem(IGridItem gridItem)
    {
        _gridItems.Remove(gridItem);
    }

    public void RemoveGridItems(IEnumerable<IGridItem> gridItems)
    {
      // Removes the given items through the collection's batch removal.
      _gridItems.Remove(gridItems);
    }

    public void Clear()
    {
        _gridItems.Clear();
    }
}
