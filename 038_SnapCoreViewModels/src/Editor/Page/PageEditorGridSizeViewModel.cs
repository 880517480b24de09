/*
 * Presents and edits one page's grid dimension, in rows by columns, against the page set's
 * default, for data binding. The Editor setter reads the page set's default and subscribes to
 * changes of it and of the navigator's current page. The Page setter reads the page's own
 * dimension and subscribes to its changes. A null page dimension means the default applies, and
 * EffectiveGridDimension resolves between the two. Edits go through
 * SetPageGridDimensionIfNecessary, which submits an operation to the editor's editing context. The
 * local PageGridDimension follows only when the page reports the change, and the labels are
 * refreshed then.
 */
using MvvmCross.ViewModels;

using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Snap.Core.ViewModels.Editor.Page;

/// <summary>
/// An editor ViewModel for a Page's GridSize.
/// </summary>
public class PageEditorGridSizeViewModel
    : SnapViewModelBase, IParentEditorViewModel
{
    /// <summary>
    /// The page set's default dimension; non-nullable, unlike the page's own value in
    /// _pageGridDimension.
    /// </summary>
    private GridDimension _defaultGridDimension;
    private IDisposable _defaultGridDimensionChangedEventSubscription;
    private IPageSetEditor _editor;
    private EntityModel.Page _page;
    private IDisposable _pageChangedEventSubscription;
    /// <summary>
    /// The page's own dimension; null means the page follows the default.
    /// </summary>
    private GridDimension? _pageGridDimension;
    private IDisposable _pageGridDimensionChangedEventSubscription;

    /// <summary>
    /// Initializes a new instance of the <see cref="PageEditorGridSizeViewModel" /> class.
    /// </summary>
    public PageEditorGridSizeViewModel(IPageSetEditor editor, EntityModel.Page page)
    {
        // Editor comes first, so the default dimension and its label exist before the page is read
        // and before Localize formats GridDimensionUsesDefaultLabel.
        Editor = editor;
        Page = page;

        // Set up initial values
        Localize();
    }

    /// <summary>
    /// Gets the title.
    /// </summary>
    public string Title
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => Title);
        }
    }

    /// <summary>
    /// Gets the title for Grid Size.
    /// </summary>
    public string PageGridDimensionTitleLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => PageGridDimensionTitleLabel);
        }
    }


    /// <summary>
    /// Gets or sets the default grid dimension label.
    /// </summary>
    public string DefaultGridDimensionLabel
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => DefaultGridDimensionLabel);
        }
    }

    /// <summary>
    /// Gets the grid dimension title label.
    /// </summary>
    public string GridDimensionTitleLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => GridDimensionTitleLabel);
        }
    }

    /// <summary>
    /// Gets the effective grid dimension label.
    /// </summary>
    public string EffectiveGridDimensionLabel
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => EffectiveGridDimensionLabel);
        }
    }

    /// <summary>
    /// Gets or sets the default grid dimension.
    /// </summary>
    public GridDimension DefaultGridDimension
    {
        get => _defaultGridDimension;
        set
        {
            // EqualityComparer<GridDimension>.Default compares using GridDimension's own equality.
            if (EqualityComparer<GridDimension>.Default.Equals(_defaultGridDimension, value))
            {
                return;
            }

            _defaultGridDimension = value;
            // EffectiveGridDimension is notified too because it returns the default while the page
            // has none.
            RaisePropertyChanged(() => EffectiveGridDimension);
            RaisePropertyChanged(() => DefaultGridDimension);
            DefaultGridDimensionLabel = GetGridDimensionLabel(value);
            // Both labels are recomputed. Example: a default of 4 rows by 5 columns with no page
            // dimension gives "4 x 5" for each.
            EffectiveGridDimensionLabel = GetGridDimensionLabel(EffectiveGridDimension);
        }
    }

    /// <summary>
    /// Gets or sets the page's own grid dimension.
    /// </summary>
    public GridDimension? PageGridDimension
    {
        get => _pageGridDimension;
        set
        {
            // This is the static object.Equals on the boxed nullable: two nulls are equal, and two
            // values compare with GridDimension's equality.
            if (Equals(_pageGridDimension, value))
            {
                return;
            }

            _pageGridDimension = value;
            RaisePropertyChanged(() => GridDimensionUsesDefault);
            RaisePropertyChanged(() => EffectiveGridDimension);
            RaisePropertyChanged(() => PageGridDimension);
            // Only the effective label changes here; the default label does not depend on the
            // page.
            EffectiveGridDimensionLabel = GetGridDimensionLabel(EffectiveGridDimension);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the page uses default grid dimension.
    /// </summary>
    public bool GridDimensionUsesDefault
    {
        // Derived: true exactly when the page has no dimension of its own.
        get => PageGridDimension is null;
        set
        {
            if (GridDimensionUsesDefault == value)
            {
                return;
            }

            // Turning the default on submits null. Turning it off copies the current default onto
            // the page, so the effective size stays the same. Example: with a 3 x 3 default and no
            // page value, unchecking submits 3 x 3.
            SetPageGridDimensionIfNecessary(value ? null : DefaultGridDimension);
            RaisePropertyChanged(() => GridDimensionUsesDefault);
        }
    }

    /// <summary>
    /// Gets the grid dimension uses default label.
    /// </summary>
    public string GridDimensionUsesDefaultLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => GridDimensionUsesDefaultLabel);
        }
    }

    /// <summary>
    /// Gets or sets the effective grid dimension.
    /// </summary>
    public GridDimension EffectiveGridDimension
    {
        // Example: a null page value with a 4 x 6 default gives 4 x 6; a 2 x 2 page value gives 2
        // x 2 whatever the default is.
        get => PageGridDimension ?? DefaultGridDimension;
        set
        {
            // The notification below is raised on every set, including when no operation is added.
            SetPageGridDimensionIfNecessary(value);
            RaisePropertyChanged(() => EffectiveGridDimension);
        }
    }

    /// <summary>
    /// Gets the Page that is currently being edited.
    /// </summary>
    public EntityModel.Page Page
    {
        get => _page;
        set
        {
            if (Equals(_page, value))
            {
                return;
            }

            // Ends the old page's subscription before switching, so its changes no longer arrive
            // here.
            _pageGridDimensionChangedEventSubscription?.Dispose();
            _pageGridDimensionChangedEventSubscription = null;

            _page = value;
            RaisePropertyChanged(() => Page);

            // With no page, PageGridDimension keeps the previous page's value.
            if (value is null)
            {
                return;
            }

            // Assigning through the setter refreshes the dependent notifications and
            // EffectiveGridDimensionLabel for the new page.
            PageGridDimension = _page.GridDimension;
            _pageGridDimensionChangedEventSubscription = _page.SafeWeakSubscribe<GridDimension?>(
                nameof(Page.GridDimension),
                OnPageGridDimensionChanged);
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Each handle is disposed and then cleared, so a second call finds nothing to dispose.
        _pageChangedEventSubscription?.Dispose();
        _pageChangedEventSubscription = null;

        _pageGridDimensionChangedEventSubscription?.Dispose();
        _pageGridDimensionChangedEventSubscription = null;

        _defaultGridDimensionChangedEventSubscription?.Dispose();
        _defaultGridDimensionChangedEventSubscription = null;

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Gets or sets the sub editor view model.
    /// </summary>
    public IMvxViewModel SubEditorViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => SubEditorViewModel);
        }
    }

    /// <summary>
    /// Gets the editor this editor is bound to.
    /// </summary>
    public IPageSetEditor Editor
    {
        get => _editor;
        set
        {
            if (Equals(_editor, value))
            {
                return;
            }

            _pageChangedEventSubscription?.Dispose();
            _pageChangedEventSubscription = null;

            _defaultGridDimensionChangedEventSubscription?.Dispose();
            _defaultGridDimensionChangedEventSubscription = null;

            _editor = value;
            RaisePropertyChanged(() => Editor);

            // An open sub editor is handed the new editor before the null check, so it also
            // receives null.
            SubEditorViewModel?.TrySetPageSetEditor(value);

            if (_editor is null)
            {
                return;
            }

            // Read once here, then kept current by OnDefaultGridDimensionChanged.
            DefaultGridDimension = _editor.PageSet.GridDimension;
            _defaultGridDimensionChangedEventSubscription = _editor.PageSet.SafeWeakSubscribe<
                GridDimension>(nameof(EntityModel.PageSet.GridDimension),
                OnDefaultGridDimensionChanged);

            // Current-page changes from the navigator re-target Page through OnCurrentPageChanged.
            _pageChangedEventSubscription =
                _editor.PageSet.Navigator.SafeWeakSubscribe<EntityModel.Page>(
                    nameof(
                        IPageSetNavigator.CurrentPage),
                    OnCurrentPageChanged);
        }
    }

    /// <inheritdoc />
    public void Localize()
    {
        Title = Strings.PageEditorCategory_GridSize;
        PageGridDimensionTitleLabel = Strings.PageGridDimensionTitle;
        GridDimensionTitleLabel = Strings.PageEditorCategory_GridSize;
        // The format embeds DefaultGridDimensionLabel as it stands when this runs; the
        // DefaultGridDimension setter does not call Localize again.
        GridDimensionUsesDefaultLabel = string.Format(
            Strings.MatchPageSetFormatWithValue,
            DefaultGridDimensionLabel);

        // Forwards to an open sub editor so its labels follow too.
        SubEditorViewModel?.TryLocalize();
    }

    /// <summary>
    /// Shows the grid size sub editor.
    /// </summary>
    public void ShowGridSizeSubEditor() => SubEditorViewModel = new GridDimensionPickerViewModel(
        Editor,
        this,
        nameof(EffectiveGridDimension),
        nameof(Strings.PageGridDimensionTitle),
        nameof(Strings.PageEditorCategory_GridSize));

    /// <summary>
    /// Compares against the page's current dimension, so an unchanged value adds no operation. When
    /// it does add one, it needs both _editor and Page to be set.
    /// </summary>
    private void SetPageGridDimensionIfNecessary(GridDimension? newGridDimension)
    {
        if (!Equals(PageGridDimension, newGridDimension))
        {
            // nameof passes the resource key name as the description, not the localized text.
            var description = nameof(Strings.PageGridDimensionChangeDescription);
            _editor.EditingContext.AddOperation(Page.FactoryChangePageGridDimensionOperation(newGridDimension,
                description),
                Page,
                true);
        }
    }

    /// <summary>
    /// Rows come first: 3 rows and 4 columns gives "3 x 4".
    /// </summary>
    private static string GetGridDimensionLabel(GridDimension gridDimension) =>
        $"{gridDimension.Rows} x {gridDimension.Columns}";

    /// <summary>
    /// Reads the current page from the editor's navigator rather than from the sender.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Prism.")]
    private void OnCurrentPageChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) =>
        Page = _editor.PageSet.Navigator.CurrentPage;

    /// <summary>
    /// Re-reads the page's value instead of using the event arguments.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Prism.")]
    private void OnPageGridDimensionChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) =>
        PageGridDimension = Page.GridDimension;

    /// <summary>
    /// Re-reads the default from the editor's page set.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Prism.")]
    private void OnDefaultGridDimensionChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) =>
        DefaultGridDimension = _editor.PageSet.GridDimension;
}
