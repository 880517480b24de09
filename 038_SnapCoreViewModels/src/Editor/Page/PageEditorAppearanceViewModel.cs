/*
 * Presents and edits one page's background color against the page set's default, for data binding.
 * The Editor setter reads the page set's default color and subscribes to changes of that default
 * and of the navigator's current page. The Page setter reads the page's own color and subscribes
 * to its changes, so switching pages re-targets the view model. A null page color means the
 * default applies, and EffectiveBackgroundColor resolves between the two. Edits are not written
 * locally: they go to the editor's editing context as an operation on the page, and the local
 * value follows once the page reports the change.
 */
using MvvmCross.ViewModels;

using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;
using Snap.Core.ViewModels.Utilities;

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Snap.Core.ViewModels.Editor.Page;

/// <summary>
/// An editor ViewModel for a Page's background color.
/// </summary>
public class PageEditorAppearanceViewModel
    : SnapViewModelBase, IParentEditorViewModel
{
    /// <summary>
    /// Color stored on the page itself; null means the page follows DefaultBackgroundColor.
    /// </summary>
    private BritezaColor _backgroundColor;
    /// <summary>
    /// Each subscription handle is disposed and cleared before it is replaced, and again in
    /// Dispose.
    /// </summary>
    private IDisposable _defaultBackColorChangedEventSubscription;
    private BritezaColor _defaultBackgroundColor;
    private IPageSetEditor _editor;
    private EntityModel.Page _page;
    private IDisposable _pageBackgroundColorChangedEventSubscription;
    private IDisposable _pageChangedEventSubscription;

    /// <summary>
    /// Initializes a new instance of the <see cref="PageEditorAppearanceViewModel" /> class.
    /// </summary>
    /// <param name="editor">The editor this ViewModel is bound to.</param>
    public PageEditorAppearanceViewModel(IPageSetEditor editor, EntityModel.Page page)
    {
        // Editor is assigned before Page, so the page set's default color and its subscriptions
        // are in place before the page's own color is read.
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
    /// Gets the color title label.
    /// </summary>
    public string ColorTitleLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => ColorTitleLabel);
        }
    }

    /// <summary>
    /// Gets the background color title label.
    /// </summary>
    public string BackgroundColorTitleLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => BackgroundColorTitleLabel);
        }
    }

    /// <summary>
    /// Gets the default background color name.
    /// </summary>
    public string DefaultBackgroundColorName
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => DefaultBackgroundColorName);
        }
    }

    /// <summary>
    /// Gets the effective background color name.
    /// </summary>
    public string EffectiveBackgroundColorName
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => EffectiveBackgroundColorName);
        }
    }

    /// <summary>
    /// Gets the default background color.
    /// </summary>
    public BritezaColor DefaultBackgroundColor
    {
        get => _defaultBackgroundColor;
        private set
        {
            // This is the static object.Equals, so two nulls count as equal and otherwise
            // BritezaColor's own equality decides; an equal color raises no notifications.
            if (Equals(_defaultBackgroundColor, value))
            {
                return;
            }

            _defaultBackgroundColor = value;
            // EffectiveBackgroundColor is notified as well because it returns this default while
            // the page has no color of its own.
            RaisePropertyChanged(() => EffectiveBackgroundColor);
            RaisePropertyChanged(() => DefaultBackgroundColor);
            DefaultBackgroundColorName = BritezaColorToStringValueConverter.Convert(_defaultBackgroundColor);
        }
    }

    /// <summary>
    /// Gets the background color.
    /// </summary>
    public BritezaColor BackgroundColor
    {
        get => _backgroundColor;
        private set
        {
            if (Equals(_backgroundColor, value))
            {
                return;
            }

            _backgroundColor = value;
            // Both dependent properties derive from this field, so a change between null and a
            // color also flips BackgroundColorUsesDefault.
            RaisePropertyChanged(() => BackgroundColorUsesDefault);
            RaisePropertyChanged(() => EffectiveBackgroundColor);
            RaisePropertyChanged(() => BackgroundColor);
            // Example: with the page color null and a blue default, the name is computed from
            // blue; once the page gets red, it is computed from red.
            EffectiveBackgroundColorName = BritezaColorToStringValueConverter.Convert(EffectiveBackgroundColor);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [background color uses default].
    /// </summary>
    public bool BackgroundColorUsesDefault
    {
        // Derived rather than stored: true exactly when the page has no color of its own.
        get => BackgroundColor is null;
        set
        {
            if (BackgroundColorUsesDefault == value)
            {
                return;
            }

            // Turning the default on submits a null color. Turning it off copies the current
            // default onto the page, so the visible color does not change at that moment. Both go
            // through the EffectiveBackgroundColor setter, which records the operation.
            EffectiveBackgroundColor = value ? null : DefaultBackgroundColor;
            RaisePropertyChanged(() => EffectiveBackgroundColor);
            RaisePropertyChanged(() => BackgroundColorUsesDefault);
        }
    }

    /// <summary>
    /// Gets the background color uses default label.
    /// </summary>
    public string BackgroundColorUsesDefaultLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => BackgroundColorUsesDefaultLabel);
        }
    }

    /// <summary>
    /// Gets or sets the effective background color.
    /// </summary>
    public BritezaColor EffectiveBackgroundColor
    {
        get =>
            BackgroundColorUsesDefault
                ? DefaultBackgroundColor
                : BackgroundColor;
        set
        {
            // An operation is added only when the requested color differs from the page's current
            // one. The local BackgroundColor is not assigned here; it updates through
            // OnPageBackgroundColorChanged when the page raises the change.
            if (!Equals(BackgroundColor, value))
            {
                // nameof passes the resource key name, not the localized text, as the operation
                // description.
                var description = nameof(Strings.PageBackgroundColorChangeDescription);
                _editor.EditingContext.AddOperation(
                    Page.FactoryChangeBackgroundColorOperation(
                        value,
                        description),
                    Page,
                    true);
            }

            // Raised on every set, including when the value already matches and no operation is
            // added.
            RaisePropertyChanged(() => EffectiveBackgroundColor);
        }
    }

    /// <summary>
    /// Gets the Page that is currently being edited.
    /// </summary>
    public EntityModel.Page Page
    {
        get => _page;
        private set
        {
            if (Equals(_page, value))
            {
                return;
            }

            // The old page's subscription is ended before switching, so that page's later color
            // changes no longer reach this view model.
            _pageBackgroundColorChangedEventSubscription?.Dispose();
            _pageBackgroundColorChangedEventSubscription = null;

            _page = value;
            RaisePropertyChanged(() => Page);

            // With no page, BackgroundColor keeps the last page's value and no new subscription is
            // made.
            if (value is null)
            {
                return;
            }

            BackgroundColor = _page.BackgroundColor;
            _pageBackgroundColorChangedEventSubscription = _page.SafeWeakSubscribe<BritezaColor>(
                nameof(Page.BackgroundColor),
                OnPageBackgroundColorChanged);
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Each handle is disposed and then nulled, so a second call to Dispose finds nothing left
        // to dispose.
        _pageChangedEventSubscription?.Dispose();
        _pageChangedEventSubscription = null;

        _pageBackgroundColorChangedEventSubscription?.Dispose();
        _pageBackgroundColorChangedEventSubscription = null;

        _defaultBackColorChangedEventSubscription?.Dispose();
        _defaultBackColorChangedEventSubscription = null;

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Gets or sets the subeditor viewmodel for more complex options.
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

            _defaultBackColorChangedEventSubscription?.Dispose();
            _defaultBackColorChangedEventSubscription = null;

            _editor = value;
            RaisePropertyChanged(() => Editor);

            // An open sub editor is pointed at the new editor before the null check, so it also
            // receives null.
            SubEditorViewModel?.TrySetPageSetEditor(value);

            if (_editor is null)
            {
                return;
            }

            // The default is read once here and then kept current by
            // OnDefaultBackgroundColorChanged.
            DefaultBackgroundColor = _editor.PageSet.PageBackgroundColor;
            _defaultBackColorChangedEventSubscription = _editor.PageSet.SafeWeakSubscribe<BritezaColor>(
                nameof(EntityModel.PageSet.PageBackgroundColor),
                OnDefaultBackgroundColorChanged);

            // Current-page changes from the navigator re-target the Page property through
            // OnCurrentPageChanged.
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
        // Reads each label from Strings and forwards to an open sub editor; calling it again
        // refreshes all of them.
        Title = Strings.PageEditorCategory_Style;
        BackgroundColorTitleLabel = Strings.PageBackground.ToTitleCase();
        ColorTitleLabel = Strings.ColorTitle;
        BackgroundColorUsesDefaultLabel = Strings.MatchPageSetFormat;
        SubEditorViewModel?.TryLocalize();
    }

    /// <summary>
    /// Shows the color sub editor.
    /// </summary>
    public void ShowColorSubEditor() =>
        SubEditorViewModel = new ColorPickerViewModel(this,
            nameof(EffectiveBackgroundColor),
            nameof(Strings.PageBackground),
            nameof(Strings.PageEditorCategory_Style));


    /// <summary>
    /// The page is taken from the sender; a sender that is not an IPageSetNavigator yields a null
    /// page.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Prism.")]
    private void OnCurrentPageChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) =>
        Page = (sender as IPageSetNavigator)?.CurrentPage;

    /// <summary>
    /// Re-reads the page's color instead of using the event arguments.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Prism.")]
    private void OnPageBackgroundColorChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) =>
        BackgroundColor = Page.BackgroundColor;

    /// <summary>
    /// Re-reads the default from the editor's page set.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Prism.")]
    private void OnDefaultBackgroundColorChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) =>
        DefaultBackgroundColor = _editor.PageSet.PageBackgroundColor;
}
