/*
 * Builds the grid size choices for the new-user wizard from a page set and tracks which one is
 * chosen. The sizes come from the page set's preferred sizes or from a standard set, sorted by
 * columns and then rows. When the page set recommends sizes, the list is split into two prebuilt
 * views: a short recommended view ending in a show-more toggle, and a full view that adds the
 * other sizes and a show-less toggle. The toggles swap GroupedGridSizeOptions between these views,
 * and choosing an item sets Value. UpdateGridDimensionOptions is what rebuilds everything for a
 * new page set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public class NewUserWizardGridSizePickerViewModel : PropertyViewModel<NewUserWizardGridSizePickerItem>
{
    /// <summary>
    /// These are the collapsed and expanded views. They are filled only when the page set has both
    /// recommended and other sizes, and both views share the same item instances.
    /// </summary>
    private IEnumerable<IGrouping<bool, INewUserWizardGridSizePickerItem>> _showLessGridSizeItems;
    private bool _showMore;
    private IEnumerable<IGrouping<bool, INewUserWizardGridSizePickerItem>> _showMoreGridSizeItems;
    private IEnumerable<IGrouping<bool, INewUserWizardGridSizePickerItem>> _groupedGridSizeOptions;

    public NewUserWizardGridSizePickerViewModel(
        object ownerInstance,
        string propertyInfo,
        Services.Impl.PageSetInfo selectedPageSet)
        : base(ownerInstance, propertyInfo)
    {
        CheckmarkImage = Ioc.CoreIoc.Provider.Resolve<Services.IResourceService>().GetImage("checkmark_green.emf");
        UpdateGridDimensionOptions(selectedPageSet);
    }

    public IEnumerable<IGrouping<bool, INewUserWizardGridSizePickerItem>> GroupedGridSizeOptions
    {
        get => _groupedGridSizeOptions;
        private set
        {
            // Equality here compares the sequence reference, so assigning the view already shown
            // raises no change.
            if (Equals(_groupedGridSizeOptions, value))
            {
                return;
            }

            _groupedGridSizeOptions = value;
            RaisePropertyChanged();
        }
    }

    public IBritezaImage CheckmarkImage { get; }

    public void UpdateGridDimensionOptions(Services.Impl.PageSetInfo pageSet)
    {
        // Resets to the collapsed state and clears the selection before rebuilding. The new list
        // then starts collapsed, and no item from the previous page set stays chosen.
        _showMore = false;
        Value = null;
        GroupedGridSizeOptions = GetGroupedGridDimensions(pageSet);

        // The default is searched for only in the first group, which is the recommended group when
        // one exists. The type test skips toggle items. First needs at least one group. If the
        // page set's own grid size is not found, Value stays null.
        var defaultGridSize =
            GroupedGridSizeOptions.First()
                .FirstOrDefault(item => item is NewUserWizardGridSizePickerItem picker
                                        && picker.GridDimensionInfo.GridDimension.Equals(
                                            pageSet.Descriptor.GridDimension));

        if (defaultGridSize is NewUserWizardGridSizePickerItem defaultChoice)
        {
            Value = defaultChoice;
        }
    }

    private void OnShowMore()
    {
        // The guard makes a repeated show-more a no-op, and the same holds for show-less below.
        if (_showMore)
        {
            return;
        }

        _showMore = true;
        GroupedGridSizeOptions = _showMoreGridSizeItems;
    }

    private void OnShowLess()
    {
        if (!_showMore)
        {
            return;
        }

        // Contains works here because both views hold the same item instances, so a recommended
        // choice survives collapsing while a non-recommended one is cleared.
        _showMore = false;

        // clear the value if it is not in the subset of gridsize options used when showing less
        if (!_showLessGridSizeItems.First()
                .Contains(Value))
        {
            Value = null;
        }

        GroupedGridSizeOptions = _showLessGridSizeItems;
    }

    private void OnGridSizeItemSelected(NewUserWizardGridSizePickerItem item)
    {
        Value = item;
    }

    private IEnumerable<IGrouping<bool, INewUserWizardGridSizePickerItem>> GetGroupedGridDimensions(
        Services.Impl.PageSetInfo pageSet)
    {
        var allGridSizeOptions = GetGridDimensionOptions(pageSet);
        // Only a non-empty recommended list gives the two-view layout. Otherwise every option goes
        // into a single group keyed false, with no toggle.
        if (pageSet.Metadata.RecommendedGridDimensions?.Any() == true)
        {
            return GetGroupedGridDimensions(allGridSizeOptions, pageSet.Metadata.RecommendedGridDimensions);
        }

        return
            allGridSizeOptions
                .GroupBy(
                    _ => false,
                    gd => new NewUserWizardGridSizePickerItem(gd, OnGridSizeItemSelected))
                .ToList();
    }

    private IEnumerable<IGrouping<bool, INewUserWizardGridSizePickerItem>> GetGroupedGridDimensions(
        IEnumerable<GridDimensionInfo> gridDimensions,
        IEnumerable<GridDimension> recommendedGridDimensions)
    {
        // The key is true for non-recommended sizes, and ordering by key puts the false group
        // (recommended) first. For example, options (3,3) and (4,4) with (3,3) recommended give a
        // false group [(3,3)], then a true group [(4,4)]. Items are created once here and reused
        // by both views.
        var groupedOptions = gridDimensions
                             .GroupBy(
                                 gd => !recommendedGridDimensions.Contains(gd.GridDimension),
                                 gd => new NewUserWizardGridSizePickerItem(gd, OnGridSizeItemSelected))
                             .OrderBy(
                                 group => group.Key)
                             .ToList();

        // if there were no recommended grid dimensions, return all of the grid dimension options
        if (groupedOptions.Count() == 1)
        {
            // There is only one group when every option is recommended or none is, so there is
            // nothing to split or toggle.
            return groupedOptions;
        }

        var recommended = groupedOptions.ElementAt(0)
            .ToList();
        var additional = groupedOptions.ElementAt(1)
            .ToList();

        // The collapsed view is the recommended sizes plus a ShowMore toggle. The expanded view is
        // the recommended group plus a group keyed true that holds the other sizes and a ShowLess
        // toggle.
        var showLessGroup = new MutableGridSizeItemPickerItemGrouping(false, recommended);
        showLessGroup.AddItem(new NewUserWizardShowGridSizesToggleItem(Locale.Strings.ShowMore, OnShowMore));
        _showLessGridSizeItems = new[] { showLessGroup };

        var showMoreRecommendedGroup = new MutableGridSizeItemPickerItemGrouping(false, recommended);
        var showMoreAdditionalGroup = new MutableGridSizeItemPickerItemGrouping(true, additional);
        showMoreAdditionalGroup.AddItem(
            new NewUserWizardShowGridSizesToggleItem(Locale.Strings.ShowLess, OnShowLess));
        _showMoreGridSizeItems = new[] { showMoreRecommendedGroup, showMoreAdditionalGroup };
        // When called from UpdateGridDimensionOptions, _showMore has just been set to false, so
        // the collapsed view is returned.
        return _showMore ? _showMoreGridSizeItems : _showLessGridSizeItems;
    }

    private static IEnumerable<GridDimensionInfo> GetGridDimensionOptions(Services.Impl.PageSetInfo pageSet)
    {
        // The page set's preferred sizes are used when there are any. A null descriptor or an
        // empty list falls back to the standard sizes.
        var customGridDimensions = pageSet.Descriptor?.PreferredGridDimensions.ToList();
        IEnumerable<GridDimensionInfo> options = customGridDimensions?.Any() == true
            ? customGridDimensions
            : GridDimensionInfo.StandardGridDimensions;

        // Sorting is by columns, then rows: sizes given as columns,rows of (4,3), (3,4) and (3,3)
        // come out as (3,3), (3,4), (4,3).
        return options
            .OrderBy(info => info.GridDimension.Columns)
            .ThenBy(info => info.GridDimension.Rows);
    }

    /// <summary>
    /// A grouping that can take extra entries after it is created, used to append toggle items to
    /// groups made by GroupBy. It copies the given items into its own list.
    /// </summary>
    private class MutableGridSizeItemPickerItemGrouping : IGrouping<bool, INewUserWizardGridSizePickerItem>
    {
        private readonly List<INewUserWizardGridSizePickerItem> _items;

        public MutableGridSizeItemPickerItemGrouping(bool key, IEnumerable<INewUserWizardGridSizePickerItem> items)
        {
            Key = key;
            _items = new List<INewUserWizardGridSizePickerItem>(items);
        }

        public bool Key { get; }

        public IEnumerator<INewUserWizardGridSizePickerItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void AddItem(INewUserWizardGridSizePickerItem item)
        {
            // Adding an item that is already present does nothing.
            if (!_items.Contains(item))
            {
                _items.Add(item);
            }
        }
    }
}
