/*
 * Drives the editor's page import and export entry points. Each command only publishes a chooser
 * view model through a property; when the chooser's modal ends, the matching handler clears that
 * property, checks for Ok, optionally logs the user in, and opens an import or export wizard
 * dialog. Export always carries just one page, the one tracked as current: it is set from the
 * constructor and then kept up to date by a subscription to the navigator's CurrentPage. Open
 * wizards receive editor swaps, and their end callbacks close the dialog and drop the reference.
 * Dispose removes the subscription, cancels any pending login and disposes the export wizard.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Core.ViewModels.Utilities;
using Snap.Core.Ioc;

namespace Snap.Core.ViewModels.Editor.Page;

public partial class PageImportExportViewModel : SnapViewModelBase, IEditorViewModel
{
    #region Constructor
    
    /// <summary>
    /// The dialog presenter is resolved before Editor is assigned. The Editor setter subscribes to
    /// CurrentPage changes, and only after that is _currentPage seeded from the argument, so export
    /// has a page before the first navigation.
    /// </summary>
    public PageImportExportViewModel(IPageSetEditor editor, EntityModel.Page currentPage)
    {
        _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
        
        Editor = editor;
        _currentPage = currentPage;

        ImportCommand = new MvxCommand(
            () =>
            {
                // A new chooser replaces any chooser still showing; its end callback is what
                // continues the import flow.
                ImportSourceChooserViewModel = new ImportPagesSourceChooserViewModel(
                    OnImportSourceChooserModalEnded);
            });
        
        ExportCommand = new MvxCommand(SelectSharingDestination);
        
        Localize();
    }

    #endregion

    public string ImportLabel
    {
        get => _importLabel;
        private set
        {
            if (String.Equals(_importLabel, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _importLabel = value;
            RaisePropertyChanged(nameof(ImportLabel));
        }
    }
    
    public string ExportLabel
    {
        get => _exportLabel;
        private set
        {
            if (String.Equals(_exportLabel, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _exportLabel = value;
            RaisePropertyChanged(nameof(ExportLabel));
        }
    }
    
    public IMvxCommand ImportCommand { get; }

    public IMvxCommand ExportCommand { get; }
    
    public ImportPagesSourceChooserViewModel ImportSourceChooserViewModel
    {
        get => _importSourceChooserViewModel;
        private set
        {
            if (Equals(_importSourceChooserViewModel, value))
            {
                return;
            }

            _importSourceChooserViewModel = value;
            RaisePropertyChanged(nameof(ImportSourceChooserViewModel));
        }
    }
    
    public ExportPackageDestinationChooserViewModel ExportDestinationChooserViewModel
    {
        get => _exportDestinationChooserViewModel;
        private set
        {
            if (Equals(_exportDestinationChooserViewModel, value))
            {
                return;
            }

            _exportDestinationChooserViewModel = value;
            RaisePropertyChanged(nameof(ExportDestinationChooserViewModel));
        }
    }
    
    /// <summary>
    /// Performs standard dispose; misc objects being created.
    /// </summary>
    public void Dispose()
    {
        // The page subscription goes first so no CurrentPage change arrives during teardown; the
        // pending login is then cancelled before its token source is disposed.
        _pageChangedEventSubscription?.Dispose();
        _pageChangedEventSubscription = null;
        
        _loginCancellationTokenSource?.Cancel();
        _loginCancellationTokenSource?.Dispose();
        _loginCancellationTokenSource = null;
        
        _exportWizardViewModel?.Dispose();
        _exportWizardViewModel = null;

        GC.SuppressFinalize(this);
    }

    public IPageSetEditor Editor
    {
        get => _editor;
        set
        {
            if (Equals(_editor, value))
            {
                return;
            }

            // The old navigator subscription is dropped before the editor is replaced, so only the
            // current editor's navigator updates _currentPage. The value must not be null, because
            // the new subscription reads value.PageSet.Navigator.
            _pageChangedEventSubscription?.Dispose();
            _pageChangedEventSubscription = null;
            
            _editor = value;
            RaisePropertyChanged(nameof(Editor));
            
            // Pass the editor down to the wizard view models
            _importWizardViewModel?.TrySetPageSetEditor(value);
            _exportWizardViewModel?.TrySetPageSetEditor(value);
            _pageChangedEventSubscription = _editor.PageSet.Navigator.SafeWeakSubscribe<EntityModel.Page>(
                nameof(IPageSetNavigator.CurrentPage),
                OnCurrentPageChanged);
        }
    }
    public void Localize()
    {
        ImportLabel = Locale.Strings.ImportPages;
        ExportLabel = Locale.Strings.ExportPages;
    }

    #region Private Methods

    /// <summary>
    /// Like the import command, this only sets and announces the chooser property; the view shows
    /// it, and its result comes back to OnExportDestinationChooserModalEnded.
    /// </summary>
    private void SelectSharingDestination()
    {
        ExportDestinationChooserViewModel = new ExportPackageDestinationChooserViewModel(
            ImportExportType.Pages,
            new[] { ExportDestination.MyTobiiPeltemex, ExportDestination.Share, ExportDestination.Local },
            OnExportDestinationChooserModalEnded);
    }

    /// <summary>
    /// The chooser is captured and the property cleared first, so the view dismisses the chooser
    /// whatever the result. Only an Ok result continues, and only the MyTobiiPeltemex and Local
    /// sources open a wizard; any other source falls through the switch with no effect.
    /// </summary>
    private async void OnImportSourceChooserModalEnded(ModalResult result)
    {
        var chooser = ImportSourceChooserViewModel;

        ImportSourceChooserViewModel = null;

        if (chooser != null && result == ModalResult.Ok)
        {
            switch (chooser.Source)
            {
                case ImportSource.MyTobiiPeltemex:
                    // If login returns false, no wizard is created and nothing else happens.
                    if (await LoginUser())
                    {
                        _importWizardViewModel = new ImportPagesWizardViewModel(
                            Editor, 
                            chooser.Source, 
                            false, 
                            OnImportWizardEnded);
                        
                        _dialogPresenter.ShowDialog(new StandardDialogInfo(_importWizardViewModel));
                    }

                    break;
                case ImportSource.Local:
                    _importWizardViewModel = new ImportPagesWizardViewModel(
                        Editor, 
                        chooser.Source, 
                        false, 
                        OnImportWizardEnded);

                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_importWizardViewModel));

                    break;
            }
        }
    }

    private async void OnExportDestinationChooserModalEnded(ModalResult result)
    {
        var exportDestinationChooser = ExportDestinationChooserViewModel;

        ExportDestinationChooserViewModel = null;
            
        if (exportDestinationChooser != null && result == ModalResult.Ok)
        {
            // Export always sends a one-element array holding the tracked current page's id,
            // whichever page was current when the chooser closed.
            var selectedPages = new[] { _currentPage.UniqueId };

            switch (exportDestinationChooser.Destination)
            {
                case ExportDestination.MyTobiiPeltemex:
                    // MyTobiiPeltemex and Share both need a successful login before their wizard
                    // opens, while Local opens straight away.
                    if (await LoginUser())
                    {
                        _exportWizardViewModel = new ExportPagesWizardViewModel(
                            Editor,
                            ExportDestination.MyTobiiPeltemex,
                            OnExportWizardEnded,
                            selectedPages);
                        
                        _dialogPresenter.ShowDialog(new StandardDialogInfo(_exportWizardViewModel));
                    }
                        
                    break;
                case ExportDestination.Share:
                    if (await LoginUser())
                    {
                        _exportWizardViewModel = new ExportPagesWizardViewModel(
                            Editor,
                            ExportDestination.Share,
                            OnExportWizardEnded,
                            selectedPages);
                        
                        _dialogPresenter.ShowDialog(new StandardDialogInfo(_exportWizardViewModel));
                    }
                        
                    break;
                case ExportDestination.Local:
                    _exportWizardViewModel = new ExportPagesWizardViewModel(
                        Editor,
                        ExportDestination.Local,
                        OnExportWizardEnded,
                        selectedPages);

                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_exportWizardViewModel));

                    break;
            }
        }
    }
    
    /// <summary>
    /// Both wizard-end callbacks ignore the result: the dialog is closed and the field cleared
    /// whether the wizard finished or was cancelled.
    /// </summary>
    private void OnImportWizardEnded(ModalResult result)
    {
        _dialogPresenter.CloseDialog(_importWizardViewModel);
        _importWizardViewModel = null;
    }

    private void OnExportWizardEnded(ModalResult result)
    {
        _dialogPresenter.CloseDialog(_exportWizardViewModel);
        _exportWizardViewModel = null;
    }
    
    private void OnCurrentPageChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        // If the sender is not an IPageSetNavigator, the cast yields null and the tracked page
        // becomes null.
        _currentPage = (sender as IPageSetNavigator)?.CurrentPage;
    }

    private async Task<bool> LoginUser()
    {
        var user = Editor.PageSet.User;

        // The token source is kept in a field so Dispose can cancel a login still in progress. The
        // method returns the Value of what QuadaDor.TryOperation produces for EnsureUserLoggedIn.
        _loginCancellationTokenSource = new CancellationTokenSource();

        var operationResult = await QuadaDor.TryOperation(
            () => user.EnsureUserLoggedIn(_loginCancellationTokenSource.Token));

        return operationResult.Value;
    }

    #endregion

    #region Private Fields

    private readonly IDialogPresenter _dialogPresenter;
    
    private string _importLabel;
    private string _exportLabel;
    private ImportPagesSourceChooserViewModel _importSourceChooserViewModel;
    private ExportPackageDestinationChooserViewModel _exportDestinationChooserViewModel;

    private IPageSetEditor _editor;
    private ImportPagesWizardViewModel _importWizardViewModel;
    private ExportPagesWizardViewModel _exportWizardViewModel;
    /// <summary>
    /// Holds the CurrentPage subscription for the current editor's navigator; the Editor setter and
    /// Dispose both release it.
    /// </summary>
    private IDisposable _pageChangedEventSubscription;
    private CancellationTokenSource _loginCancellationTokenSource;
    private EntityModel.Page _currentPage;

    #endregion
}
