/*
 * Wizard page for restoring a new user from a local file, offering either of two file extensions
 * from `LocalUserService`. The command opens a file picker, and a picked file's extension and a
 * stream factory go to the view model. On every layout pass the restore button's left margin is
 * realigned to match the login view's state. Disposal unhooks the layout handler and releases both
 * sub-views.
 */
using System.IO;
using Microsoft.UI.Xaml;
using MvvmCross.Commands;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Foundation;
using Windows.Storage.Pickers;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class NewUserWizardRestoreView : WizardPageBase
{
  public NewUserWizardRestoreView()
  {
    InitializeComponent();

    RestoreLocalFileCommand = new MvxAsyncCommand(OpenFilePicker);
    // Alignment runs on every layout pass, so it must only change the margin when it is actually
    // off.
    LayoutUpdated += OnLayoutUpdated;
  }

  public NewUserWizardRestoreViewModel ViewModel => (NewUserWizardRestoreViewModel)DataContext;
  public IMvxCommand RestoreLocalFileCommand { get; }

  protected override void UnconventionalDispose(bool disposing)
  {
    if (disposing)
    {
      LayoutUpdated -= OnLayoutUpdated;
      LoginView?.Dispose();
      LoginView = null;
      PackageView?.UnconventionalDispose();
      PackageView = null;
    }

    base.UnconventionalDispose(disposing);
  }

  private void AlignRestoreLocalButton()
  {
    if (ViewModel == null)
    {
      return;
    }

    if (ViewModel.IsLoggedIn)
    {
      // Pulling left by the border width lines up the border's outer edge, e.g. a border of 2
      // gives margin -2.
      var xr = -RestoreLocalButton.BorderThickness.Left;

      // The 1-pixel tolerance stops a margin change from triggering yet another layout pass, and
      // so on without end.
      if (Math.Abs(RestoreLocalButton.Margin.Left - xr) >= 1)
      {
        RestoreLocalButton.Margin = new Thickness(xr, RestoreLocalButton.Margin.Top, RestoreLocalButton.Margin.Right, RestoreLocalButton.Margin.Bottom);
      }
    }
    else
    {
      // The Local Restore button needs to align with the left hand margin of the password text box in the
      // log in sub-view, regardless of the width of the checkbox at the side of it.
      var transform = LoginView.PasswordBox.TransformToVisual(LoginView);
      // Origin of the password box in the login view's coordinates, e.g. X = 40 with border 1
      // gives margin 39.
      var offset = transform.TransformPoint(new Point(0, 0));
      var targetX = offset.X - RestoreLocalButton.BorderThickness.Left;

      if (Math.Abs(RestoreLocalButton.Margin.Left - targetX) >= 1)
      {
        RestoreLocalButton.Margin = new Thickness(targetX, RestoreLocalButton.Margin.Top, RestoreLocalButton.Margin.Right, RestoreLocalButton.Margin.Bottom);
      }
    }
  }

  private void OnLayoutUpdated(object? sender, object e)
  {
    AlignRestoreLocalButton();
  }

  private async Task OpenFilePicker()
  {
    VisualStateManager.GoToState(RestoreLocalButton, "Checked", true);

    var picker = new FileOpenPicker
      {
        ViewMode = PickerViewMode.List,
        SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
        FileTypeFilter = { LocalUserService.UserBackupExtension, LocalUserService.PageSetFileExtension }
      };
    // The desktop picker must be tied to the owning window before it can open.
    picker.InitializeForWindow(this.GetParentWindow());

    var file = await picker.PickSingleFileAsync();

    if (file != null)
    {
      ViewModel.LocalRestoreFileExtension = file.FileType;
      // The file is only opened when the view model calls this, and the call blocks until it is
      // open.
      ViewModel.LocalRestoreStreamProvider = () => file.OpenReadAsync().AsTask().GetAwaiter().GetResult().AsStreamForRead();
    }

    // The button returns to "Unchecked" whether or not a file was picked.
    VisualStateManager.GoToState(RestoreLocalButton, "Unchecked", true);
  }
}
