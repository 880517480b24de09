/*
 * Lets the user choose a SmartSym layout for the selected buttons, or have them follow the page
 * set's default layout. It builds one EnumItem per ordered layout option and tracks two choices:
 * the button's own layout and the page set default. The effective layout is the button's layout
 * when it has one, otherwise the default. User changes are written to ButtonSelections, and weak
 * subscriptions to ButtonSelections and the page set pull outside changes back in. Change paths
 * clear the previously selected option's IsSelected flag before UpdateSelectedItem marks the new
 * effective option.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;
using Snap.Core.DataModel;

namespace Snap.Core.ViewModels.Editor.Button
{
  public partial class SmartSymLayoutPickerViewModel : BaseButtonEditorViewModel
  {
    #region Private Fields

    private IDisposable? _defaultSmartSymLayoutChangedSubscription;
    /// <summary>
    /// The option whose IsSelected flag is currently true, kept so that flag can be cleared before
    /// another option is marked.
    /// </summary>
    private EnumItem<SmartSymLayout>? _selectedItem;
    private IDisposable? _smartSymLayoutChangedSubscription;
    private string? _title;
    private string? _parentTitle;
    private EnumItem<SmartSymLayout>? _defaultSmartSymLayout;
    private EnumItem<SmartSymLayout>? _buttonSmartSymLayout;
    private string? _smartSymUsesDefaultLabel;

    #endregion Private Fields

    #region Public Constructors

    public SmartSymLayoutPickerViewModel(
      IPageSetEditor editor,
      ButtonSelections buttonSelections)
      : base(editor, buttonSelections)
    {
      // Both subscriptions are weak and are disposed in Dispose: button changes re-resolve
      // ButtonSmartSymLayout, page set changes re-resolve the default.
      _smartSymLayoutChangedSubscription = buttonSelections.SafeWeakSubscribe<SmartSymLayout?>(nameof(buttonSelections.SmartSymLayout), OnButtonSelectionsSmartSymLayoutChanged);
      _defaultSmartSymLayoutChangedSubscription = _editor.PageSet.SafeWeakSubscribe<SmartSymLayout>(nameof(_editor.PageSet.SmartSymLayout), OnDefaultSmartSymLayoutChanged);
      // Unregistered in Dispose under the same property name.
      buttonSelections.RegisterModelUpdater(nameof(buttonSelections.SmartSymLayout), OnModelUpdate);

      // Options must exist before the FindEnumItem calls below, which return null while
      // SmartSymLayoutOptions is null. ToList fixes the instances, so every lookup returns the
      // same objects and their IsSelected flags and reference comparisons stay consistent.
      SmartSymLayoutOptions = SmartSymLayoutHelper.OrderedLayoutOptions
        .Select(x => new EnumItem<SmartSymLayout>(x))
        .ToList();

      DefaultSmartSymLayout = FindEnumItem(_editor.PageSet.SmartSymLayout);
      ButtonSmartSymLayout = FindEnumItem(buttonSelections.SmartSymLayout);
      
      // Null when neither the button nor the page set has a layout that matches an option.
      _selectedItem = EffectiveSmartSymLayout;
      if(_selectedItem is not null)
      {
        _selectedItem.IsSelected = true;
      }

      Localize();
    }

    #endregion Public Constructors

    #region Public Properties

    public override IPageSetEditor? Editor => base.Editor;

    public string? Title
    {
      get => _title;
      private set
      {
        if (String.Equals(_title, value, StringComparison.Ordinal))
        {
          return;
        }

        _title = value;

        RaisePropertyChanged(nameof(Title));
      }
    }

    public string? ParentTitle
    {
      get => _parentTitle;
      private set
      {
        if (String.Equals(_parentTitle, value, StringComparison.Ordinal))
        {
          return;
        }

        _parentTitle = value;

        RaisePropertyChanged(nameof(ParentTitle));
      }
    }

    public EnumItem<SmartSymLayout>? DefaultSmartSymLayout
    {
      get => _defaultSmartSymLayout;
      private set
      {
        if(Equals(_defaultSmartSymLayout, value))
        {
          return;
        }

        _defaultSmartSymLayout = value;
        // Also raised because the effective layout falls back to the default.
        RaisePropertyChanged(nameof(EffectiveSmartSymLayout));
        RaisePropertyChanged(nameof(DefaultSmartSymLayout));
      }
    }

    public EnumItem<SmartSymLayout>? ButtonSmartSymLayout
    {
      get => _buttonSmartSymLayout;
      set
      {
        if(Equals(_buttonSmartSymLayout, value))
        {
          return;
        }

        _buttonSmartSymLayout = value;
        RaisePropertyChanged(nameof(EffectiveSmartSymLayout));
        RaisePropertyChanged(nameof(SmartSymUsesDefault));
        RaisePropertyChanged(nameof(ButtonSmartSymLayout));
      }
    }

    /// <summary>
    /// When set to null, this only clears the old selection flag and raises the change;
    /// ButtonSelections is left untouched.
    /// </summary>
    public EnumItem<SmartSymLayout>? EffectiveSmartSymLayout
    {
      get => ButtonSmartSymLayout ?? DefaultSmartSymLayout;

      set
      {
        if (Equals(EffectiveSmartSymLayout, value))
        {
          return;
        }

        if (_selectedItem is not null)
        {
          _selectedItem.IsSelected = false;
        }

        if (value is not null)
        {
          // Storing the layout on the button makes it an explicit override, even if it equals the
          // default.
          ButtonSelections.SmartSymLayout = value.Value;
          UpdateSelectedItem();
        }

        RaisePropertyChanged(nameof(EffectiveSmartSymLayout));
      }
    }

    /// <summary>
    /// True means the button has no layout of its own. Setting false copies the current default
    /// into ButtonSelections as an explicit button layout, and setting true writes null there.
    /// </summary>
    public bool SmartSymUsesDefault
    {
      get => ButtonSmartSymLayout is null;
      set
      {
        var newLayout = value ? null : DefaultSmartSymLayout;

        if (SmartSymUsesDefault == value)
        {
          return;
        }

        // Reference comparison works because FindEnumItem hands out the shared option instances.
        if (!ReferenceEquals(ButtonSmartSymLayout, newLayout))
        {
          if (_selectedItem is not null)
          {
            _selectedItem.IsSelected = false;
          }

          ButtonSelections.SmartSymLayout = newLayout?.Value;
          UpdateSelectedItem();
        }

        RaisePropertyChanged(nameof(SmartSymUsesDefault));
      }
    }

    public string? SmartSymUsesDefaultLabel
    {
      get => _smartSymUsesDefaultLabel;
      private set
      {
        if (String.Equals(_smartSymUsesDefaultLabel, value,
              StringComparison.Ordinal))
        {
          return;
        }

        _smartSymUsesDefaultLabel = value;

        RaisePropertyChanged(nameof(SmartSymUsesDefaultLabel));
      }
    }

    public IEnumerable<EnumItem<SmartSymLayout>> SmartSymLayoutOptions { get; }

    #endregion Public Properties

    #region Protected Methods

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _smartSymLayoutChangedSubscription?.Dispose();
        _smartSymLayoutChangedSubscription = null;

        _defaultSmartSymLayoutChangedSubscription?.Dispose();
        _defaultSmartSymLayoutChangedSubscription = null;

        // Unregisters the updater added in the constructor, so it is no longer called after
        // disposal.
        ButtonSelections?.UnRegisterModelUpdater(nameof(ButtonSelections.SmartSymLayout), OnModelUpdate);
      }

      base.Dispose(disposing);
    }

    protected override void OnLocalize()
    {
      Title = Locale.Strings.ButtonLayoutTitle;
      ParentTitle = Locale.Strings.StyleTitle;
      UpdateUsesDefaultLabel();
      // Raised so bindings re-read the option list after the locale changes.
      RaisePropertyChanged(nameof(SmartSymLayoutOptions));
    }

    /// <summary>
    /// The label is left as it was while no default layout exists.
    /// </summary>
    private void UpdateUsesDefaultLabel()
    {
      if (DefaultSmartSymLayout is not null)
      {
        SmartSymUsesDefaultLabel = string.Format(
          Locale.Strings.MatchPageSetFormatWithValue,
          DefaultSmartSymLayout.FriendlyName);
      }
    }

    #endregion Protected Methods

    #region Private Methods

    /// <summary>
    /// Re-resolves the button's layout from ButtonSelections whenever it changes, including changes
    /// made by this view model's own setters.
    /// </summary>
    private void OnButtonSelectionsSmartSymLayoutChanged(object? sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
      if (_selectedItem is not null)
      {
        _selectedItem.IsSelected = false;
      }

      ButtonSmartSymLayout = FindEnumItem(ButtonSelections.SmartSymLayout);
      UpdateSelectedItem();
    }

    private void OnDefaultSmartSymLayoutChanged(object? sender, PropertyChangedEventArgs args)
    {
      if (_selectedItem is not null)
      {
        _selectedItem.IsSelected = false;
      }

      // The label is refreshed too, because it embeds the default layout's FriendlyName.
      DefaultSmartSymLayout = FindEnumItem(_editor.PageSet.SmartSymLayout);
      UpdateUsesDefaultLabel();
      UpdateSelectedItem();
    }

    /// <summary>
    /// Returns null for a null layout or for a value with no matching option.
    /// </summary>
    private EnumItem<SmartSymLayout>? FindEnumItem(SmartSymLayout? layout)
    {
      if (SmartSymLayoutOptions is null || !layout.HasValue)
      {
        return null;
      }

      return SmartSymLayoutOptions.FirstOrDefault(x => x.Value.Equals(layout.Value));
    }

    /// <summary>
    /// Only marks the new item; callers clear the old item's flag beforehand, or two options could
    /// show as selected.
    /// </summary>
    private void UpdateSelectedItem()
    {
      _selectedItem = EffectiveSmartSymLayout;

      if (_selectedItem is not null)
      {
        _selectedItem.IsSelected = true;
      }
    }

    #endregion Private Methods
  }
}
