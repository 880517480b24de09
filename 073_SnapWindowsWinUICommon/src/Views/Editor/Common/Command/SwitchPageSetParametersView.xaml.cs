/*
 * Page code-behind that passes each list selection to the view model's SelectedPageSet and then
 * clears the selection; the handler is detached on dispose.
 */
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command;

public sealed partial class SwitchPageSetParametersView : EditorPage
{
  public SwitchPageSetParametersView() : base()
  {
    InitializeComponent();
    ListView.SelectionChanged += OnListViewSelectionChanged;
  }

  public SwitchPageSetParametersViewModel ViewModel => (SwitchPageSetParametersViewModel)DataContext;

  #region Protected
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      ListView.SelectionChanged -= OnListViewSelectionChanged;
    }

    base.Dispose(disposing);
  }
  #endregion


  #region Private
  private void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    if (ListView.SelectedItem is SwitchPageSetOption option)
    {
      ViewModel.SelectedPageSet = option;
    }
    // Clearing the selection lets the same option be chosen again. The SelectionChanged this
    // raises re-enters the handler, where SelectedItem is null, so the type check skips it.
    ListView.SelectedIndex = -1;
  }
  #endregion
}
