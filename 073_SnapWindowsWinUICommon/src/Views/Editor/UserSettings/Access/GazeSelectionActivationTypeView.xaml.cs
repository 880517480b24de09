namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access;

using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Snap.Windows.WinUI.Common.Views.Common;
using GazeSelectionActivationMethod = Briteza.Access.BasicAccess.GazeSelectionActivationMethod;

/// <summary>
/// Provides a view for users to extend gaze activation options
/// </summary>
public sealed partial class GazeSelectionActivationTypeView
{
  /// <summary>
  /// The one-way bindings from the view model to the view
  /// </summary>
  private static readonly SimpleOneWayBindingDescription<GazeSelectionActivationTypeView,
    GazeSelectionActivationTypeViewModel> BindingDescription;

  /// <summary>
  /// The currently selected activation method
  /// </summary>
  private GazeSelectionActivationMethod _activationMethod;

  /// <summary>
  /// The active binding context
  /// </summary>
  private SimpleOneWayBindingContext<GazeSelectionActivationTypeView,
    GazeSelectionActivationTypeViewModel> _bindingContext;

  /// <summary>
  /// Initializes static members of the <see cref="GazeSelectionActivationTypeView"/> class.
  /// </summary>
  static GazeSelectionActivationTypeView()
  {
    var description = new SimpleOneWayBindingDescription<GazeSelectionActivationTypeView,
      GazeSelectionActivationTypeViewModel>();
    description.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);
    description.Add(v => v.ActivationMethod, vm => vm.GazeSelectionActivationMethod);
    BindingDescription = description;
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="GazeSelectionActivationTypeView"/> class.
  /// </summary>
  public GazeSelectionActivationTypeView()
  {
    InitializeComponent();
    this.ListView.SelectionChanged += this.ListViewSelectionChanged;
  }

  /// <summary>
  /// Gets the ViewModel for the page
  /// </summary>
  public GazeSelectionActivationTypeViewModel ViewModel => (GazeSelectionActivationTypeViewModel)this.DataContext;

  /// <summary>
  /// Gets or sets the currently selected activation method
  /// </summary>
  public GazeSelectionActivationMethod ActivationMethod
  {
    get => this._activationMethod;
    set
    {
      this._activationMethod = value;

      // Any other method value leaves the check marks unchanged but still updates the option rows
      // below.
      if (this._activationMethod == GazeSelectionActivationMethod.Dwell)
      {
        this.DwellListItem.RightAdornmentVisibility = Visibility.Visible;
        this.SwitchListItem.RightAdornmentVisibility = Visibility.Collapsed;
        this.BlinkListItem.RightAdornmentVisibility = Visibility.Collapsed;
      }
      else if (this._activationMethod == GazeSelectionActivationMethod.Switch)
      {
        this.DwellListItem.RightAdornmentVisibility = Visibility.Collapsed;
        this.SwitchListItem.RightAdornmentVisibility = Visibility.Visible;
        this.BlinkListItem.RightAdornmentVisibility = Visibility.Collapsed;
      }
      else if (this._activationMethod == GazeSelectionActivationMethod.Blink)
      {
        this.DwellListItem.RightAdornmentVisibility = Visibility.Collapsed;
        this.SwitchListItem.RightAdornmentVisibility = Visibility.Collapsed;
        this.BlinkListItem.RightAdornmentVisibility = Visibility.Visible;
      }

      if (this.ListView.Items == null)
      {
        return;
      }

      foreach (var item in this.ListView.Items)
      {
        // The three method rows always stay visible. SwitchInputListItem has its own Visibility
        // binding, and its name has no underscore, so the prefix rule would always collapse it.
        if (item is not ListViewItem listItem ||
            listItem == this.DwellListItem ||
            listItem == this.SwitchListItem ||
            listItem == this.BlinkListItem ||
            listItem == this.SwitchInputListItem)
        {
          continue;
        }

        listItem.Visibility = VisibilityFromActivationMethod(listItem, this._activationMethod);
      }
    }
  }

  /// <summary>
  /// Override to connect the forward and reverse references
  /// </summary>
  protected override void InitializeBindings()
  {
    // InitializeBindings can run more than once, so the previous context is disposed before a new
    // one is made.
    this._bindingContext?.Dispose();
    this._bindingContext = null;
    this._bindingContext = new SimpleOneWayBindingContext<GazeSelectionActivationTypeView,
      GazeSelectionActivationTypeViewModel>(this, this.ViewModel, BindingDescription, true);
  }

  /// <summary>
  /// Unsubscribe all events
  /// </summary>
  /// <param name="disposing">
  /// When true, dispose
  /// </param>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      this.ListView.SelectionChanged -= this.ListViewSelectionChanged;
      this._bindingContext?.Dispose();
      this._bindingContext = null;
    }

    base.Dispose(disposing);
  }

  /// <summary>
  /// Handle list item selection
  /// </summary>
  /// <param name="sender">
  /// The event sender
  /// </param>
  /// <param name="e">
  /// The item selection event arguments
  /// </param>
  private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    // Clearing the selection above raises this event again with no added items, and that call
    // returns here.
    if (e.AddedItems?.FirstOrDefault() is not ListViewItem itemSelected)
    {
      return;
    }

    var method = this.ActivationMethod;
    var newMethod = method;

    if (itemSelected == this.DwellListItem)
    {
      newMethod = GazeSelectionActivationMethod.Dwell;
    }
    else if (itemSelected == this.SwitchListItem)
    {
      newMethod = GazeSelectionActivationMethod.Switch;
    }
    else if (itemSelected == this.BlinkListItem)
    {
      newMethod = GazeSelectionActivationMethod.Blink;
    }

    // The new value reaches ActivationMethod through the one-way binding, which updates the check
    // marks and option rows.
    if (method != newMethod)
    {
      this.ViewModel.GazeSelectionActivationMethod = newMethod;
    }

    // A row's Tag must be a GazeActivationSubEditorType, or this cast throws InvalidCastException.
    if (itemSelected.Tag is not null)
    {
      this.ViewModel.ShowSubEditor((GazeActivationSubEditorType)itemSelected.Tag);
    }

    // Clearing the selection lets a row that was just tapped be tapped again. It also keeps the
    // check mark adornment as the only sign of the chosen method.
    itemSelected.IsSelected = false;
  }

  /// <summary>
  /// Get the desired visibility for a list item based on the currently
  /// selected activation method
  /// </summary>
  /// <param name="listItem">
  /// The list item for determining visibility
  /// </param>
  /// <param name="activationMethod">
  /// The currently selected activation method
  /// </param>
  /// <returns>
  /// A value indicating the appropriate visibility
  /// </returns>
  private Visibility VisibilityFromActivationMethod(ListViewItem listItem, GazeSelectionActivationMethod activationMethod)
  {
    // Rows without a name, such as the section header, are always shown.
    if (string.IsNullOrEmpty(listItem.Name))
    {
      return Visibility.Visible;
    }

    // Visibility comes from the x:Name prefix before the first underscore, compared with the enum
    // name. For example, "Blink_BlinkMinDuration" gives "Blink", so that row shows only while the
    // method is Blink. Renaming a row or an enum member changes which rows appear.
    return listItem.Name.Split('_')[0].Equals(activationMethod.ToString())
      ? Visibility.Visible
      : Visibility.Collapsed;
  }
}
