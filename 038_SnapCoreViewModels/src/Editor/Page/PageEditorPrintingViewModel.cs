/*
 * Runs the page editor's print panel: it exposes localized labels, a print command that opens a
 * printing wizard dialog with the current page preselected, and a purchase command that defers to
 * a licensing helper. A one-way binding ties the panel's CanPrint to the helper's
 * HasLicensedPages, so the print command is enabled or disabled as licensing changes. Only one
 * wizard reference is kept at a time; it is cleared when the wizard reports completion, and any
 * editor swap while it is open is forwarded to it. Dispose releases the binding and the helper.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.ViewModels.Common;
using Snap.Core.Utilities;
using Snap.Core.Ioc;
using Microsoft.Extensions.Logging;

namespace Snap.Core.ViewModels.Editor.Page;

public class PageEditorPrintingViewModel : SnapViewModelBase, IEditorViewModel
{
    #region Constructor
    
    /// <summary>
    /// The editor must not be null, because the licensing helper is built from Editor.PageSet.
    /// PurchaseCommand's lambda reads _pageSetLicensingHelper only when it runs, so creating the
    /// helper after the command is fine.
    /// </summary>
    public PageEditorPrintingViewModel(IPageSetEditor editor)
    {
        Editor = editor;
        
        PrintCommand = new MvxCommand(
            () =>
            {
                _printWizardViewModel = new PagePrintingWizardViewModel(
                    Editor,
                    (_) =>
                    {
                        // The wizard's completion callback closes its own dialog and drops the
                        // reference, so later Editor changes are no longer forwarded to a closed
                        // wizard.
                        _dialogPresenter.CloseDialog(_printWizardViewModel);
                        _printWizardViewModel = null;
                    });

                _dialogPresenter.ShowDialog(new StandardDialogInfo(_printWizardViewModel));

                // Preselects only the navigator's current page; the selection task is not awaited,
                // and FireAndForget is given the logger.
                TaskExtensions.FireAndForget(
                    _printWizardViewModel.SelectPagesAsync(new[] { Editor.PageSet.Navigator.CurrentPage.UniqueId }),
                    _logger);
            },
            () => CanPrint);
        
        PurchaseCommand = new MvxAsyncCommand(
            () => _pageSetLicensingHelper.OnPurchaseCommandAsync());
        
        _pageSetLicensingHelper = new PageSetLicensingHelper(
            Editor.PageSet,
            LockablePageInfo.ConvertToLockablePageInfo);

        // The static description pairs this view model's CanPrint with the helper's
        // HasLicensedPages; this context applies that pairing between these two instances.
        _pageSetLicensingHelperBindingContext = new SimpleOneWayBindingContext<PageEditorPrintingViewModel, PageSetLicensingHelper>(
            this,
            _pageSetLicensingHelper,
            _pageSetLicensingHelperBindingDescription);
        
        Localize();
    }

    #endregion

    /// <summary>
    /// Performs standard dispose of the licensing helper and its binding context.
    /// </summary>
    public void Dispose()
    {
        // The binding context is released before the helper it reads from, and both fields are
        // nulled so a second Dispose call does nothing.
        _pageSetLicensingHelperBindingContext?.Dispose();
        _pageSetLicensingHelperBindingContext = null;
        _pageSetLicensingHelper?.Dispose();
        _pageSetLicensingHelper = null;

        GC.SuppressFinalize(this);
    }
    
    public IPageSetEditor Editor
    {
        get => _editor;
        // Assigning the same editor (by Equals) does nothing, which avoids a redundant change
        // notification and a redundant hand-off to an open wizard.
        set
        {
            if (Equals(_editor, value))
            {
                return;
            }
            
            _editor = value;
            RaisePropertyChanged(nameof(Editor));

            // Pass the editor down to the wizard view model
            _printWizardViewModel?.TrySetPageSetEditor(value);
        }
    }
    
    public string PrintText
    {
        get => _printText;
        private set
        {
            if (String.Equals(_printText, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _printText = value;
            RaisePropertyChanged(nameof(PrintText));
        }
    }
    
    public IMvxCommand PrintCommand { get; }
    
    public bool CanPrint
    {
        get => _canPrint;
        set
        {
            if (_canPrint == value)
            {
                return;
            }
                
            _canPrint = value;
            RaisePropertyChanged(nameof(CanPrint));
            
            // Without this, the print button would keep the enabled state it had before CanPrint
            // changed, because the command's CanExecute delegate only reads CanPrint when asked
            // again.
            PrintCommand.RaiseCanExecuteChanged();
        }
    }

    public string DisabledReasonText
    {
        get => _disabledReasonText;
        private set
        {
            if (String.Equals(_disabledReasonText, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _disabledReasonText = value;
            RaisePropertyChanged(nameof(DisabledReasonText));
        }
    }

    public string PurchaseText
    {
        get => _purchaseText;
        private set
        {
            if (String.Equals(_purchaseText, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _purchaseText = value;
            RaisePropertyChanged(nameof(PurchaseText));
        }
    }

    public IMvxCommand PurchaseCommand { get; }
    
    public void Localize()
    {
        PrintText = Locale.Strings.Print;
        DisabledReasonText = Locale.Strings.PrintPagesDisabledReason;
        PurchaseText = Locale.Strings.PurchaseRestoreLicenses;
    }

    #region Private Fields

    private static readonly SimpleOneWayBindingDescription<PageEditorPrintingViewModel, PageSetLicensingHelper> _pageSetLicensingHelperBindingDescription;

    /// <summary>
    /// Field initializers run before the constructor body, so the logger and dialog presenter are
    /// already resolved when the constructor builds the print command.
    /// </summary>
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<PageEditorPrintingViewModel>>();
    private readonly IDialogPresenter _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

    private string _printText;
    private bool _canPrint;
    private string _disabledReasonText;
    private string _purchaseText;

    private IPageSetEditor _editor;
    private PagePrintingWizardViewModel _printWizardViewModel;
    private PageSetLicensingHelper _pageSetLicensingHelper;
    private SimpleOneWayBindingContext<PageEditorPrintingViewModel, PageSetLicensingHelper> _pageSetLicensingHelperBindingContext;

    #endregion

    /// <summary>
    /// The binding description is built once per type in the static constructor and shared by every
    /// instance; each instance only creates its own context around it.
    /// </summary>
    static PageEditorPrintingViewModel()
    {
        _pageSetLicensingHelperBindingDescription = new SimpleOneWayBindingDescription<PageEditorPrintingViewModel, PageSetLicensingHelper>();
        _pageSetLicensingHelperBindingDescription
            .Add(psl => psl.CanPrint, helper => helper.HasLicensedPages);
    }
}
