/*
 * Presents page set settings as a list of categories, each backed by its own editor view model.
 * Setting Editor rebuilds the category list from the page set's capabilities and the hardware.
 * Selecting a category announces the change to the editing context service, builds a fresh editor
 * view model for that category and disposes the previous one. GridDimension reads and writes the
 * page set directly, with a default when there is no page set.
 */
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.ViewModels;
using Briteza.HardwareInfo;

namespace Snap.Core.ViewModels.Editor.PageSet;

public class PageSetSettingsPanelViewModel : EditorPanelViewModelBase<PageSetSettingsCategory>, IEditorViewModel, IMvxViewModel, ILocalizable
{
    private IPageSetEditor _editor;
    private IEditorViewModel _editorViewModel;

    /// <summary>
    /// Order matters: setting Editor fills Categories, SelectPrimaryCategory then picks the PageSet
    /// entry, and Localize raises notices for the result.
    /// </summary>
    public PageSetSettingsPanelViewModel(IPageSetEditor editor) : base(null, nameof(SelectedCategory))
    {
        Editor = editor;
        SelectPrimaryCategory();
        Localize();
    }

    public EnumItem<PageSetSettingsCategory> SelectedCategory
    {
        get => _selectedCategory;
        set
        {
            // The previous item is unmarked before the new one is marked, so this setter leaves at
            // most one category selected. A null value clears the selection but keeps the current
            // EditorViewModel.
            if (Equals(SelectedCategory, value))
                return;
            if (_selectedCategory != null)
                _selectedCategory.IsSelected = false;
            _selectedCategory = value;
            if (_selectedCategory != null)
            {
                _selectedCategory.IsSelected = true;
                UpdateEditorViewModel(_selectedCategory);
            }
            RaisePropertyChanged(() => SelectedCategory);
        }
    }

    public IEditorViewModel EditorViewModel
    {
        get => _editorViewModel;
        private set
        {
            if (Equals(_editorViewModel, value))
                return;
            _editorViewModel = value;
            RaisePropertyChanged(() => EditorViewModel);
        }
    }

    public GridDimension GridDimension
    {
        // Falls back to PageSetProperties.DefaultGridDimension when there is no editor or page
        // set; in that case the setter only raises a notice.
        get => _editor?.PageSet?.GridDimension ?? PageSetProperties.DefaultGridDimension;
        set
        {
            if (EqualityComparer<GridDimension>.Default.Equals(GridDimension, value))
                return;
            if (_editor?.PageSet != null && !Equals(_editor.PageSet.GridDimension, value))
                _editor.PageSet.GridDimension = value;
            RaisePropertyChanged(() => GridDimension);
        }
    }

    public IPageSetEditor Editor
    {
        get => _editor;
        set
        {
            if (Equals(_editor, value))
                return;
            _editor = value;
            RaisePropertyChanged(() => GridDimension);
            RaisePropertyChanged(() => Editor);
            // The existing category view model is handed the new editor, and the categories are
            // rebuilt because which ones are offered depends on the page set.
            _editorViewModel?.TrySetPageSetEditor(_editor);
            UpdateCategories();
        }
    }

    public void Localize()
    {
        // Raising Categories makes views re-read the category labels; the current editor view
        // model is asked to localize itself as well.
        RaisePropertyChanged(nameof(Categories));
        EditorViewModel?.TryLocalize();
    }

    private void UpdateEditorViewModel(EnumItem<PageSetSettingsCategory> item)
    {
        PageSetSettingsCategory category = item.Value;
        // The about-to-change event is raised before the new view model is built and before the
        // old one is disposed.
        CoreIoc.Provider.Resolve<IEditingContextService>().RaiseEditingContextAboutToChange(new EditingContextPageSetSettingsCategoryChangedArgs(category));
        IEditorViewModel model = null;
        // A category not matched below leaves model null, which clears EditorViewModel; the old
        // view model is disposed only after the new one exists.
        switch (category)
        {
            case PageSetSettingsCategory.PageSet:
                model = new PageSetSettingsViewModel(_editor);
                break;
            case PageSetSettingsCategory.GridSize:
                // The grid picker reads and writes GridDimension on this panel by property name,
                // so a pick goes through the setter above into the page set.
                model = new GridDimensionPickerViewModel(_editor, this, nameof(GridDimension), "GridDimensionTitle", null) {ShowNavBar = false};
                break;
            case PageSetSettingsCategory.Style:
                model = new PageSetStyleViewModel(_editor);
                break;
            case PageSetSettingsCategory.Preferences:
                model = new PageSetPreferencesViewModel(_editor);
                break;
            case PageSetSettingsCategory.AdaptiveButtons:
                model = new PageSetAdaptiveButtonsViewModel(_editor);
                break;
            case PageSetSettingsCategory.About:
                model = new PageSetAboutViewModel(_editor);
                break;
        }

        (EditorViewModel as IDisposable)?.Dispose();
        EditorViewModel = model;
    }

    private void UpdateCategories()
    {
        IPageSet pageSet = _editor?.PageSet;
        if (pageSet == null)
            return;
        IHardwareInfo hardwareInfo = CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo();
        // itemsIndex is passed by reference through all six calls. PageSet, Style and About are
        // always included; GridSize needs dynamic grid capability, Preferences needs a toolbar or
        // message bar, and AdaptiveButtons needs IsGibbonGazeHardware. Only the conditional
        // entries pass SelectPrimaryCategory as their last argument.
        int itemsIndex = 0;
        UpdateCategory(ref itemsIndex, PageSetSettingsCategory.PageSet, true, null);
        UpdateCategory(ref itemsIndex, PageSetSettingsCategory.GridSize, pageSet.HasDynamicGridCapability, SelectPrimaryCategory);
        UpdateCategory(ref itemsIndex, PageSetSettingsCategory.Style, true, null);
        UpdateCategory(ref itemsIndex, PageSetSettingsCategory.Preferences, pageSet.HasToolBarCapability || pageSet.HasMessageBarCapability, SelectPrimaryCategory);
        UpdateCategory(ref itemsIndex, PageSetSettingsCategory.AdaptiveButtons, hardwareInfo.IsGibbonGazeHardware(), SelectPrimaryCategory);
        UpdateCategory(ref itemsIndex, PageSetSettingsCategory.About, true, null);
    }

    /// <summary>
    /// First throws if Categories has no PageSet entry; UpdateCategories always includes one
    /// whenever a page set exists.
    /// </summary>
    private void SelectPrimaryCategory() => SelectedCategory = Categories.First(i => i.Value == PageSetSettingsCategory.PageSet);
}
