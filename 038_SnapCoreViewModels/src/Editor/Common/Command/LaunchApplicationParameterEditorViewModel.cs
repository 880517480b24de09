/*
 * Edits a LaunchApplication command by keeping the user's choice as view-model state and building
 * a new command from it each time Command is read. The choice is either a whitelist item or a
 * custom file URI: picking a whitelist item clears the custom URI, and setting a file URI clears
 * the whitelist selection. Selecting the Student Center entry hides and switches off advanced
 * mode, remembering its previous value for when another entry is chosen. It also shows a cached
 * Student Center editor that keeps its activity settings between selections. The constructor loads
 * this state from an existing command, and Dispose releases the cached editor.
 */
using System;
using System.ComponentModel;
using System.IO;
using MvvmCross;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
  public class LaunchApplicationParameterEditorViewModel : SnapViewModelBase, ICommandParametersEditorViewModel, System.IDisposable
  {
    /// <summary>
    /// Created once in the constructor and reused each time Student Center is selected; Command
    /// reads its ActivityName, and Dispose disposes it.
    /// </summary>
    private readonly LaunchStudentCenterEditorViewModel _cachedStudentCenterEditorViewModel;

    private readonly string _parentTitleKey;
    private Uri _customUri;
    /// <summary>
    /// Advanced mode value saved when Student Center is selected, then restored and cleared when
    /// another entry or none is selected; null when nothing is saved.
    /// </summary>
    private bool? _prevAdvancedMode;
    private WhitelistApplicationItem _selectedWhitelistApplication;
    /// <summary>
    /// Set by SetCustomUriInvalidError and cleared when a file URI or a whitelist item is chosen;
    /// UpdateErrorLabel turns it into ErrorLabel.
    /// </summary>
    private bool _showCustomUriError;
    private LaunchStudentCenterEditorViewModel _launchStudentCenterEditorViewModel;
    private string _commandLine;
    private bool _showAdvancedModeOption;
    private bool _advancedMode;
    private string _customApplicationName;
    private string _parentTitle;
    private string _doneTitleLabel;
    private string _cancelTitleLabel;
    private string _applicationsTitleLabel;
    private string _browseTitleLabel;
    private string _advancedTitleLabel;
    private string _commandLineDescLabel;
    private string _errorLabel;
    private string _pageTitleText;

    public LaunchApplicationParameterEditorViewModel(Snap.Core.Commands.LaunchApplication command, string parentTitleKey)
    {
      this._parentTitleKey = parentTitleKey;
      this.CheckmarkImage = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.Services.IResourceService>().GetImage("Selected_TwoColors.emf");
      // The string names the SelectedWhitelistApplication property; being a literal rather than
      // nameof, it does not follow a rename.
      this.WhitelistViewModel = new Snap.Core.ViewModels.Editor.Common.Command.LaunchApplicationWhitelistViewModel(this, "SelectedWhitelistApplication");
      // Runs before the cached Student Center editor exists, so the null check at the end of
      // Localize skips it here.
      this.Localize();
      this._cachedStudentCenterEditorViewModel = new Snap.Core.ViewModels.Editor.Common.Command.LaunchStudentCenterEditorViewModel();
      // With no command the editor starts empty: nothing selected, no custom URI, advanced mode
      // off.
      if (command == null)
        return;
      bool isStudentCenter = false;
      LaunchableWhitelistApplication launchableWhitelistApplication = command.Application as LaunchableWhitelistApplication;
      if (launchableWhitelistApplication != null)
      {
        // The saved application is matched against the whitelist items by Application, and the
        // first match is selected. With no match nothing is selected, although the command line is
        // still loaded below.
        foreach (WhitelistApplicationItem application in this.WhitelistViewModel.WhitelistApplications)
        {
          if (application.Application == launchableWhitelistApplication.WhitelistApplication)
          {
            // Student Center commands are detected inside this branch, so their activity settings
            // reach the cached editor before the selection below shows it.
            LaunchableStudentCenterApplication studentCenterApplication = command.Application as LaunchableStudentCenterApplication;
            if (studentCenterApplication != null)
            {
              // An activity is launched only when the saved command names one; isStudentCenter marks a
              // Student Center entry so advanced mode is not forced on below.
              this._cachedStudentCenterEditorViewModel.LaunchActivity = !string.IsNullOrEmpty(studentCenterApplication.ActivityName);
              this._cachedStudentCenterEditorViewModel.ActivityName = studentCenterApplication.ActivityName;
              isStudentCenter = true;
            }
            // Calls the helper directly, so Selected flags, advanced mode and the Student Center
            // editor are set up without the public setter's notifications.
            this.SetSelectedWhitelistApplication(application);
            break;
          }
        }
      }
      else
      {
        LaunchableCustomApplication item = command.Application as LaunchableCustomApplication;
        if (item != null)
          this.CustomUri = new Uri(Uri.UnescapeDataString(item.Uri.AbsolutePath));
      }
      // Loaded after the selection so the advanced mode decision below sees the saved command
      // line.
      this.CommandLine = command.Application?.CommandLine;
      // A non-empty command line turns advanced mode on, except for Student Center, where
      // selecting it has just switched advanced mode off and hidden the option.
      if (string.IsNullOrEmpty(this.CommandLine) || isStudentCenter)
        return;
      this.AdvancedMode = true;
    }

    public Uri CustomUri
    {
      get
      {
        return this._customUri;
      }
      set
      {
        if (this._customUri == value)
          return;
        this._customUri = value;
        // Command is recomputed from _customUri, so its notification goes with every change.
        this.RaisePropertyChanged(nameof(Command));
        this.RaisePropertyChanged(nameof(CustomUri));
        // Only a file URI counts as a custom application: it clears the whitelist selection and
        // the error and takes its file name, e.g. C:\tools\app.exe gives app.exe. Null or a
        // non-file URI just clears the name and leaves any whitelist selection.
        if (this._customUri != null && this._customUri.IsFile)
        {
          this.SetSelectedWhitelistApplication(null);
          this.CustomApplicationName = System.IO.Path.GetFileName(this._customUri.LocalPath);
          this._showCustomUriError = false;
          this.UpdateErrorLabel();
        }
        else
          this.CustomApplicationName = null;
        return;
      }
    }

    public Snap.Core.ViewModels.Editor.Common.Command.LaunchApplicationWhitelistViewModel WhitelistViewModel { get; }

    public WhitelistApplicationItem SelectedWhitelistApplication
    {
      get
      {
        return this._selectedWhitelistApplication;
      }
      set
      {
        // Notifications are raised even when the same item is set again, since the checkmark and
        // Command both depend on the selection.
        if (this._selectedWhitelistApplication != value)
          this.SetSelectedWhitelistApplication(value);
        this.RaisePropertyChanged(nameof(ShowCustomApplicationCheckmark));
        this.RaisePropertyChanged(nameof(Command));
        this.RaisePropertyChanged(nameof(SelectedWhitelistApplication));
        return;
      }
    }

    public Snap.Core.ViewModels.Editor.Common.Command.LaunchStudentCenterEditorViewModel LaunchStudentCenterEditorViewModel
    {
      get
      {
        return this._launchStudentCenterEditorViewModel;
      }
      private set
      {
        if (object.Equals(this._launchStudentCenterEditorViewModel, value))
          return;
        this._launchStudentCenterEditorViewModel = value;
        this.RaisePropertyChanged(nameof(LaunchStudentCenterEditorViewModel));
        return;
      }
    }

    public string CommandLine
    {
      get
      {
        return this._commandLine;
      }
      set
      {
        if (string.Equals(this._commandLine, value, System.StringComparison.Ordinal))
          return;
        this._commandLine = value;
        this.RaisePropertyChanged(nameof(Command));
        this.RaisePropertyChanged(nameof(CommandLine));
        return;
      }
    }

    public bool ShowAdvancedModeOption
    {
      get
      {
        return this._showAdvancedModeOption;
      }
      private set
      {
        if (this._showAdvancedModeOption == value)
          return;
        this._showAdvancedModeOption = value;
        this.RaisePropertyChanged(nameof(ShowAdvancedModeOption));
        return;
      }
    }

    public bool AdvancedMode
    {
      get
      {
        return this._advancedMode;
      }
      set
      {
        if (this._advancedMode == value)
          return;
        this._advancedMode = value;
        this.RaisePropertyChanged(nameof(AdvancedMode));
        return;
      }
    }

    public string CustomApplicationName
    {
      get
      {
        return this._customApplicationName;
      }
      private set
      {
        if (string.Equals(this._customApplicationName, value, System.StringComparison.Ordinal))
          return;
        this._customApplicationName = value;
        this.RaisePropertyChanged(nameof(ShowCustomApplicationCheckmark));
        this.RaisePropertyChanged(nameof(CustomApplicationName));
        return;
      }
    }

    /// <summary>
    /// True only when no whitelist item is selected and a custom file name is set;
    /// CustomApplicationName and SelectedWhitelistApplication raise its notification.
    /// </summary>
    public bool ShowCustomApplicationCheckmark
    {
      get
      {
        return this.SelectedWhitelistApplication == null && !string.IsNullOrEmpty(this.CustomApplicationName);
      }
    }

    public string ParentTitle
    {
      get
      {
        return this._parentTitle;
      }
      private set
      {
        if (string.Equals(this._parentTitle, value, System.StringComparison.Ordinal))
          return;
        this._parentTitle = value;
        this.RaisePropertyChanged(nameof(ParentTitle));
        return;
      }
    }

    public string DoneTitleLabel
    {
      get
      {
        return this._doneTitleLabel;
      }
      private set
      {
        if (string.Equals(this._doneTitleLabel, value, System.StringComparison.Ordinal))
          return;
        this._doneTitleLabel = value;
        this.RaisePropertyChanged(nameof(DoneTitleLabel));
        return;
      }
    }

    public string CancelTitleLabel
    {
      get
      {
        return this._cancelTitleLabel;
      }
      private set
      {
        if (string.Equals(this._cancelTitleLabel, value, System.StringComparison.Ordinal))
          return;
        this._cancelTitleLabel = value;
        this.RaisePropertyChanged(nameof(CancelTitleLabel));
        return;
      }
    }

    public string ApplicationsTitleLabel
    {
      get
      {
        return this._applicationsTitleLabel;
      }
      private set
      {
        if (string.Equals(this._applicationsTitleLabel, value, System.StringComparison.Ordinal))
          return;
        this._applicationsTitleLabel = value;
        this.RaisePropertyChanged(nameof(ApplicationsTitleLabel));
        return;
      }
    }

    public string BrowseTitleLabel
    {
      get
      {
        return this._browseTitleLabel;
      }
      private set
      {
        if (string.Equals(this._browseTitleLabel, value, System.StringComparison.Ordinal))
          return;
        this._browseTitleLabel = value;
        this.RaisePropertyChanged(nameof(BrowseTitleLabel));
        return;
      }
    }

    public string AdvancedTitleLabel
    {
      get
      {
        return this._advancedTitleLabel;
      }
      private set
      {
        if (string.Equals(this._advancedTitleLabel, value, System.StringComparison.Ordinal))
          return;
        this._advancedTitleLabel = value;
        this.RaisePropertyChanged(nameof(AdvancedTitleLabel));
        return;
      }
    }

    public string CommandLineDescLabel
    {
      get
      {
        return this._commandLineDescLabel;
      }
      private set
      {
        if (string.Equals(this._commandLineDescLabel, value, System.StringComparison.Ordinal))
          return;
        this._commandLineDescLabel = value;
        this.RaisePropertyChanged(nameof(CommandLineDescLabel));
        return;
      }
    }

    public Snap.Core.Common.IBritezaImage CheckmarkImage { get; }

    public string ErrorLabel
    {
      get
      {
        return this._errorLabel;
      }
      private set
      {
        if (string.Equals(this._errorLabel, value, System.StringComparison.Ordinal))
          return;
        this._errorLabel = value;
        this.RaisePropertyChanged(nameof(ErrorLabel));
        return;
      }
    }

    public System.Type ActualViewModelType
    {
      get
      {
        return typeof (Snap.Core.ViewModels.Editor.Common.Command.LaunchApplicationParameterEditorViewModel);
      }
    }

    /// <summary>
    /// Builds a new LaunchApplication on every read. A selected whitelist item takes precedence
    /// over the custom URI; with neither, or with a non-file URI, Application is null. Student
    /// Center takes the cached editor's activity name and no command line, the other Student Center
    /// variant takes no arguments, and other entries carry CommandLine.
    /// </summary>
    public Snap.Core.Commands.CommandHandler Command
    {
      get
      {
        LaunchableApplication launchableApplication = null;
        if (this._selectedWhitelistApplication != null)
        {
          if (this._selectedWhitelistApplication.Application == Snap.Core.Common.WhitelistApplication.StudentCenter)
            launchableApplication = new LaunchableStudentCenterApplication(this._cachedStudentCenterEditorViewModel.ActivityName, null);
          else if (this._selectedWhitelistApplication.Application == Snap.Core.Common.WhitelistApplication.Boardmaker7StudentCenter)
            launchableApplication = new LaunchableBoardmaker7StudentCenterApplication();
          else if (this._selectedWhitelistApplication.Application == Snap.Core.Common.WhitelistApplication.Shortcuts)
            launchableApplication = new LaunchableShortcutsApplication(this.CommandLine);
          else
            launchableApplication = new LaunchableWhitelistApplication(this._selectedWhitelistApplication.Application, this.CommandLine);
        }
        else if (this._customUri != null && this._customUri.IsFile)
          launchableApplication = new LaunchableCustomApplication(this._customUri, this.CommandLine, false);
        return new Snap.Core.Commands.LaunchApplication {
          Application = launchableApplication
        };
      }
    }

    public string PageTitleText
    {
      get
      {
        return this._pageTitleText;
      }
      private set
      {
        if (string.Equals(this._pageTitleText, value, System.StringComparison.Ordinal))
          return;
        this._pageTitleText = value;
        this.RaisePropertyChanged(nameof(PageTitleText));
        return;
      }
    }

    /// <summary>
    /// Dispose pattern that disposes only the cached Student Center editor.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      if (!disposing)
        return;
      if (this._cachedStudentCenterEditorViewModel == null)
        return;
      this._cachedStudentCenterEditorViewModel.Dispose();
    }

    /// <summary>
    /// Resets the choice to nothing and shows the unsupported-file-type error. Order matters here:
    /// clearing the selection through the setter can show advanced mode and restore its saved
    /// value. The two lines after it hide and switch it off again, and the error flag is set last.
    /// </summary>
    public void SetCustomUriInvalidError()
    {
      this.SelectedWhitelistApplication = null;
      this.CustomUri = null;
      this.ShowAdvancedModeOption = false;
      this.AdvancedMode = false;
      this._showCustomUriError = true;
      this.UpdateErrorLabel();
    }

    public void Localize()
    {
      this.ParentTitle = Snap.Core.Locale.Localizer.Instance.Localize(this._parentTitleKey, Snap.Core.Locale.Strings.Culture);
      this.PageTitleText = Snap.Core.Locale.Strings.LaunchApplicationPickerTitle;
      this.DoneTitleLabel = Snap.Core.Locale.Strings.GenericDone;
      this.CancelTitleLabel = Snap.Core.Locale.Strings.GenericCancel;
      this.ApplicationsTitleLabel = Snap.Core.Locale.Strings.ApplicationsTitle;
      this.BrowseTitleLabel = Snap.Core.Locale.Strings.BrowseForApplicationOrFile;
      this.AdvancedTitleLabel = Snap.Core.Locale.Strings.Advanced;
      this.CommandLineDescLabel = Snap.Core.Locale.Strings.CommandLineArgumentsTitle;
      // Re-reads the error text so a shown error follows the current culture.
      this.UpdateErrorLabel();
      this.WhitelistViewModel.Localize();
      // The cached editor is null only during the constructor's own Localize call.
      if (this._cachedStudentCenterEditorViewModel == null)
        return;
      this._cachedStudentCenterEditorViewModel.TryLocalize();
    }

    /// <summary>
    /// Worked case: with AdvancedMode true, selecting Student Center saves true and turns it off;
    /// selecting any other item, or null, afterwards restores true and clears the saved value.
    /// </summary>
    private void SetSelectedWhitelistApplication(WhitelistApplicationItem item)
    {
      // Deselects the previous item so it no longer shows as selected.
      if (this._selectedWhitelistApplication != null)
        this._selectedWhitelistApplication.Selected = false;
      this._selectedWhitelistApplication = item;
      bool studentCenterSelected;
      if (this._selectedWhitelistApplication == null)
      {
        studentCenterSelected = false;
      }
      else
      {
        studentCenterSelected = this._selectedWhitelistApplication.Application == Snap.Core.Common.WhitelistApplication.StudentCenter;
      }
      if (studentCenterSelected)
      {
        this._prevAdvancedMode = new bool?(this.AdvancedMode);
        this.AdvancedMode = false;
        this.ShowAdvancedModeOption = false;
        // The cached instance is reused so activity settings survive switching away and back.
        if (this.LaunchStudentCenterEditorViewModel == null)
          this.LaunchStudentCenterEditorViewModel = this._cachedStudentCenterEditorViewModel;
      }
      else
      {
        this.LaunchStudentCenterEditorViewModel = null;
        this.ShowAdvancedModeOption = true;
        if (this._prevAdvancedMode.HasValue)
          this.AdvancedMode = this._prevAdvancedMode.Value;
        this._prevAdvancedMode = new bool?();
      }
      // A null selection returns here, leaving any custom URI and error as they were.
      if (this._selectedWhitelistApplication == null)
        return;
      this._selectedWhitelistApplication.Selected = true;
      // Choosing a whitelist item discards the custom URI; the CustomUri setter with null only
      // clears the name, so it does not call back into this method.
      this.CustomUri = null;
      this._showCustomUriError = false;
      this.UpdateErrorLabel();
    }

    private void UpdateErrorLabel()
    {
      // Null hides the error; the text is read from Strings at call time, which is why Localize
      // calls this again.
      this.ErrorLabel = this._showCustomUriError ? Snap.Core.Locale.Strings.LaunchApplication_FileTypeNotSupported : null;
    }
  }
}
