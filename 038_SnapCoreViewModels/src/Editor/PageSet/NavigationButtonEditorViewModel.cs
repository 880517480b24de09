/*
 * Edits the navigation button styling of the page set held by an IPageSetEditor: the default-style
 * flag, the background, border and arrow colors, and the border width. Each styling property reads
 * and writes the page set directly. A binding context, built from a static description, pairs each
 * of these view-model properties with the page-set property it mirrors. Setting Editor raises
 * notifications for every styling property, passes the editor on to any open sub editor and
 * rebuilds the binding context. ShowSubEditor opens a color or enum picker that targets this
 * object by property name, so whatever the picker chooses comes back through these setters.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Editor.PageSet;

public class NavigationButtonEditorViewModel : SnapViewModelBase,
                                               IParentEditorViewModel,
                                               IDisposable
{
    /// <summary>
    /// Built once in the static constructor and shared by every instance. It lists the five
    /// view-model and page-set property pairs.
    /// </summary>
    private static readonly
        SimpleOneWayBindingDescription<NavigationButtonEditorViewModel, Snap.Core.EntityModel.IPageSet>
        NavigationButtonSettingsBindingDescription;

    private readonly string _parentTitleKey;

    /// <summary>
    /// Holds the last width written through NavigationButtonBorderWidth. The getter reads the page
    /// set instead, so this field serves only the setter's equality check and the lookup of the
    /// thickness type.
    /// </summary>
    private float _borderThickness;

    /// <summary>
    /// The thickness option chosen in the border-width picker. It is kept in step with the width
    /// through BorderThicknessHelper.
    /// </summary>
    private BorderThicknessType _borderThicknessType;

    private IPageSetEditor _editor;

    /// <summary>
    /// One context per page set. It is replaced whenever Editor changes to a page set and is
    /// released in Dispose.
    /// </summary>
    private SimpleOneWayBindingContext<NavigationButtonEditorViewModel, Snap.Core.EntityModel.IPageSet>
        _navigationButtonSettingsBindingContext;

    private string _parentTitle;

    private string _title;

    private string _navigationButtonBackgroundColorLabel;
    private string _navigationButtonBorderColorLabel;
    private string _navigationButtonArrowColorLabel;
    private string _navigationButtonUseDefaultStyleLabel;
    private string _navigationButtonBorderThicknessLabel;
    private IMvxViewModel _subEditorViewModel;

    /// <summary>
    /// Editor is assigned through its setter, so the initial notifications and binding context are
    /// set up before Localize fills in the text.
    /// </summary>
    public NavigationButtonEditorViewModel(string parentTitleKey, IPageSetEditor editor)
    {
        Editor = editor;
        _parentTitleKey = parentTitleKey;
        Localize();
    }

    public string ParentTitle
    {
        get => _parentTitle;
        set
        {
            // Ordinal comparison. Assigning an equal string raises no notification.
            if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
            {
                return;
            }

            _parentTitle = value;
            RaisePropertyChanged(() => ParentTitle);
        }
    }

    public string Title
    {
        get => _title;
        set
        {
            if (string.Equals(_title, value, StringComparison.Ordinal))
            {
                return;
            }

            _title = value;
            RaisePropertyChanged(() => Title);
        }
    }

    /// <summary>
    /// Mirrors the page set's UseDefaultScrollButtonStyle flag. The setter returns early when the
    /// value is unchanged.
    /// </summary>
    public bool UseDefaultNavigationButtonStyle
    {
        get => Editor.PageSet.UseDefaultScrollButtonStyle;
        set
        {
            if (UseDefaultNavigationButtonStyle == value)
            {
                return;
            }

            // The write is skipped when there is no page set, but the notification below is still
            // raised.
            if (Editor.PageSet != null)
            {
                Editor.PageSet.UseDefaultScrollButtonStyle = value;
            }

            RaisePropertyChanged(() => UseDefaultNavigationButtonStyle);
        }
    }

    /// <summary>
    /// Computed from the color on every read. For that reason the color setter also raises a
    /// notification for this name.
    /// </summary>
    public string NavigationButtonBackgroundColorName =>
        BritezaColorToStringValueConverter.Convert(NavigationButtonBackgroundColor);

    public BritezaColor NavigationButtonBackgroundColor
    {
        get => Editor.PageSet?.ScrollButtonBackgroundColor;
        set
        {
            // The static Equals accepts nulls, and a missing page set reads as a null color, so
            // the setter can compare safely when nothing is loaded.
            if (Equals(NavigationButtonBackgroundColor, value))
            {
                return;
            }

            if (Editor.PageSet != null)
            {
                Editor.PageSet.ScrollButtonBackgroundColor = value;
            }

            // The derived name is announced before the color itself. The border and arrow setters
            // below follow the same order.
            RaisePropertyChanged(() => NavigationButtonBackgroundColorName);
            RaisePropertyChanged(() => NavigationButtonBackgroundColor);
        }
    }

    public string NavigationButtonBorderColorName =>
        BritezaColorToStringValueConverter.Convert(NavigationButtonBorderColor);

    public BritezaColor NavigationButtonBorderColor
    {
        get => Editor.PageSet?.ScrollButtonBorderColor;
        set
        {
            if (Equals(NavigationButtonBorderColor, value))
            {
                return;
            }

            if (Editor.PageSet != null)
            {
                Editor.PageSet.ScrollButtonBorderColor = value;
            }

            RaisePropertyChanged(() => NavigationButtonBorderColorName);
            RaisePropertyChanged(() => NavigationButtonBorderColor);
        }
    }

    public string NavigationButtonArrowColorName =>
        BritezaColorToStringValueConverter.Convert(NavigationButtonArrowColor);

    public BritezaColor NavigationButtonArrowColor
    {
        get => Editor.PageSet?.ScrollButtonArrowColor;
        set
        {
            if (Equals(NavigationButtonArrowColor, value))
            {
                return;
            }

            if (Editor.PageSet != null)
            {
                Editor.PageSet.ScrollButtonArrowColor = value;
            }

            RaisePropertyChanged(() => NavigationButtonArrowColorName);
            RaisePropertyChanged(() => NavigationButtonArrowColor);
        }
    }

    /// <summary>
    /// Width and BorderThicknessType drive each other. For example, picking a type T stores T and
    /// sets the width to GetBorderThickness(T). That width is written to the page set and maps back
    /// to T. The type setter then sees no change and returns, which ends the round trip.
    /// </summary>
    public float NavigationButtonBorderWidth
    {
        get => Editor.PageSet.ScrollButtonBorderWidth;
        set
        {
            if (_borderThickness == value)
            {
                return;
            }

            if (Editor.PageSet != null)
            {
                _borderThickness = value;
                RaisePropertyChanged(() => NavigationButtonBorderWidth);
            }

            Editor.PageSet.ScrollButtonBorderWidth = value;

            // A width that matches no known thickness type leaves BorderThicknessType at its
            // previous value.
            if (BorderThicknessHelper.TryGetBorderThicknessType(_borderThickness, out var borderThicknessType))
            {
                BorderThicknessType = borderThicknessType;
            }
        }
    }

    public BorderThicknessType BorderThicknessType
    {
        get => _borderThicknessType;
        set
        {
            if (_borderThicknessType == value)
            {
                return;
            }

            _borderThicknessType = value;
            RaisePropertyChanged(() => BorderThicknessType);
            // Assigning through the width setter writes the page set and re-runs the type lookup,
            // and the equality check above then stops the loop.
            NavigationButtonBorderWidth = BorderThicknessHelper.GetBorderThickness(_borderThicknessType);
        }
    }

    /// <summary>
    /// This label and the four after it have private setters. Only Localize assigns them, and each
    /// raises a notification only when its text changes.
    /// </summary>
    public string NavigationButtonBackgroundColorLabel
    {
        get => _navigationButtonBackgroundColorLabel;
        private set
        {
            if (string.Equals(_navigationButtonBackgroundColorLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _navigationButtonBackgroundColorLabel = value;
            RaisePropertyChanged(() => NavigationButtonBackgroundColorLabel);
        }
    }

    public string NavigationButtonBorderColorLabel
    {
        get => _navigationButtonBorderColorLabel;
        private set
        {
            if (string.Equals(_navigationButtonBorderColorLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _navigationButtonBorderColorLabel = value;
            RaisePropertyChanged(() => NavigationButtonBorderColorLabel);
        }
    }

    public string NavigationButtonArrowColorLabel
    {
        get => _navigationButtonArrowColorLabel;
        private set
        {
            if (string.Equals(_navigationButtonArrowColorLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _navigationButtonArrowColorLabel = value;
            RaisePropertyChanged(() => NavigationButtonArrowColorLabel);
        }
    }

    public string NavigationButtonUseDefaultStyleLabel
    {
        get => _navigationButtonUseDefaultStyleLabel;
        private set
        {
            if (string.Equals(_navigationButtonUseDefaultStyleLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _navigationButtonUseDefaultStyleLabel = value;
            RaisePropertyChanged(() => NavigationButtonUseDefaultStyleLabel);
        }
    }

    public string NavigationButtonBorderThicknessLabel
    {
        get => _navigationButtonBorderThicknessLabel;
        private set
        {
            if (string.Equals(_navigationButtonBorderThicknessLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _navigationButtonBorderThicknessLabel = value;
            RaisePropertyChanged(() => NavigationButtonBorderThicknessLabel);
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Clearing the reference after disposing makes a second Dispose call do nothing.
        _navigationButtonSettingsBindingContext?.Dispose();
        _navigationButtonSettingsBindingContext = null;

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Holds the picker opened by ShowSubEditor. Editor forwards each new page set editor to it.
    /// </summary>
    public IMvxViewModel SubEditorViewModel
    {
        get => _subEditorViewModel;
        set
        {
            if (Equals(_subEditorViewModel, value))
            {
                return;
            }

            _subEditorViewModel = value;
            RaisePropertyChanged(() => SubEditorViewModel);
        }
    }

    /// <summary>
    /// The notifications are raised before any null check, so views re-read every styling property
    /// even when the new editor or its page set is null.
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

            _editor = value;
            RaisePropertyChanged(() => UseDefaultNavigationButtonStyle);
            RaisePropertyChanged(() => NavigationButtonBackgroundColor);
            RaisePropertyChanged(() => NavigationButtonBackgroundColorName);
            RaisePropertyChanged(() => NavigationButtonBorderColor);
            RaisePropertyChanged(() => NavigationButtonBorderColorName);
            RaisePropertyChanged(() => NavigationButtonArrowColor);
            RaisePropertyChanged(() => NavigationButtonArrowColorName);
            RaisePropertyChanged(() => NavigationButtonBorderWidth);
            RaisePropertyChanged(() => Editor);
            // The open picker receives the new editor, including null.
            SubEditorViewModel?.TrySetPageSetEditor(value);

            // With no page set, no new binding context is created, and the existing context is
            // left as it is.
            if (_editor?.PageSet == null)
            {
                return;
            }

            // The old context is disposed before a new one is made, so this view model holds only
            // one context at a time.
            _navigationButtonSettingsBindingContext?.Dispose();
            _navigationButtonSettingsBindingContext = null;

            _navigationButtonSettingsBindingContext
                = new SimpleOneWayBindingContext<NavigationButtonEditorViewModel, Snap.Core.EntityModel.IPageSet>(this,
                    _editor.PageSet, NavigationButtonSettingsBindingDescription, true);
        }
    }

    /// <summary>
    /// The parent title is looked up from its key, while the other titles come straight from the
    /// Strings resources. Any open sub editor is not relocalized here.
    /// </summary>
    public void Localize()
    {
        ParentTitle = _parentTitleKey.Localize();
        Title = Strings.NavigationButtonTitle;
        NavigationButtonBackgroundColorLabel = Strings.BackgroundColor;
        NavigationButtonBorderColorLabel = Strings.BorderColorTitle;
        NavigationButtonArrowColorLabel = Strings.NavigationButtonArrowColorLabel;
        NavigationButtonUseDefaultStyleLabel = Strings.UseDefaultNavigationButtonStyleLabel;
        NavigationButtonBorderThicknessLabel = Strings.BorderThicknessTitle;
    }

    /// <summary>
    /// Each picker receives this object and a property name, so it reads and writes through the
    /// setters above. "StyleTitle" is each picker's parent title key, and nameof supplies member
    /// names as title keys.
    /// </summary>
    public void ShowSubEditor(NavigationButtonPreferencesSubEditorType subEditor)
    {
        switch (subEditor)
        {
            // None keeps whatever sub editor is currently open.
            case NavigationButtonPreferencesSubEditorType.None:
                break;
            case NavigationButtonPreferencesSubEditorType.BackgroundColor:
                SubEditorViewModel = new ColorPickerViewModel(
                    this,
                    nameof(NavigationButtonBackgroundColor),
                    "ButtonBackgroundColorTitle",
                    "StyleTitle");
                break;
            case NavigationButtonPreferencesSubEditorType.BorderColor:
                SubEditorViewModel = new ColorPickerViewModel(
                    this,
                    nameof(NavigationButtonBorderColor),
                    nameof(Strings.BorderColorTitle),
                    "StyleTitle");
                break;
            case NavigationButtonPreferencesSubEditorType.ArrowColor:
                // The arrow color picker offers the palette without the clear color.
                var colors = ColorPalette.Colors.Except(BritezaColors.Clear.AsEnumerable());
                SubEditorViewModel = new ColorPickerViewModel(
                    this,
                    nameof(NavigationButtonArrowColor),
                    nameof(NavigationButtonArrowColorLabel),
                    "StyleTitle",
                    colors);
                break;
            case NavigationButtonPreferencesSubEditorType.BorderWidth:
                // The picker targets BorderThicknessType rather than the float width. Its choice
                // reaches the page set through that setter's width assignment.
                SubEditorViewModel = new EnumPickerViewModel(
                    this,
                    nameof(BorderThicknessType),
                    nameof(Strings.BorderThicknessTitle),
                    "StyleTitle",
                    null,
                    null,
                    true);
                break;
        }
    }

    /// <summary>
    /// Registers the five property pairs that every binding context built in the Editor setter
    /// uses.
    /// </summary>
    static NavigationButtonEditorViewModel()
    {
        var navigationButtonSettingsBindingDescription =
            new SimpleOneWayBindingDescription<NavigationButtonEditorViewModel,
                Snap.Core.EntityModel.IPageSet>();

        navigationButtonSettingsBindingDescription.Add(
            (NavigationButtonEditorViewModel vm) => vm.UseDefaultNavigationButtonStyle,
            (Snap.Core.EntityModel.IPageSet m) => m.UseDefaultScrollButtonStyle);

        navigationButtonSettingsBindingDescription.Add(
            (NavigationButtonEditorViewModel vm) => vm.NavigationButtonBackgroundColor,
            (Snap.Core.EntityModel.IPageSet m) => m.ScrollButtonBackgroundColor);

        navigationButtonSettingsBindingDescription.Add(
            (NavigationButtonEditorViewModel vm) => vm.NavigationButtonBorderColor,
            (Snap.Core.EntityModel.IPageSet m) => m.ScrollButtonBorderColor);

        navigationButtonSettingsBindingDescription.Add(
            (NavigationButtonEditorViewModel vm) => vm.NavigationButtonArrowColor,
            (Snap.Core.EntityModel.IPageSet m) => m.ScrollButtonArrowColor);

        navigationButtonSettingsBindingDescription.Add(
            (NavigationButtonEditorViewModel vm) => vm.NavigationButtonBorderWidth,
            (Snap.Core.EntityModel.IPageSet m) => m.ScrollButtonBorderWidth);

        NavigationButtonSettingsBindingDescription = navigationButtonSettingsBindingDescription;
    }
}
