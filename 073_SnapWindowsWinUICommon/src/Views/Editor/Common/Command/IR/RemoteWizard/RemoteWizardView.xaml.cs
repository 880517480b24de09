/*
 * Hosts a multi-step wizard in a dialog whose frame follows the view model's current page. The
 * static binding description maps the view model's CurrentPage onto this view's CurrentPage. The
 * setter compares page indexes and either navigates forward to the view found for the new page or
 * steps the frame back. Bindings are rebuilt on each InitializeBindings call and released on
 * dispose.
 */
using Microsoft.UI.Xaml.Media.Animation;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteWizard;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR.RemoteWizard;

public sealed partial class RemoteWizardView : SnapDialog
{
    private static readonly SimpleOneWayBindingDescription<RemoteWizardView, RemoteWizardViewModel> BindingDescription;
    private SimpleOneWayBindingContext<RemoteWizardView, RemoteWizardViewModel> _bindingContext;
    private RemoteWizardSubViewModel _currentPage;

    public RemoteWizardView(RemoteWizardViewModel viewModel) : base("SnapContentDialogStyle")
    {
        this.InitializeComponent();

        DataContextHandler.DataContext = viewModel;
    }

    public RemoteWizardViewModel ViewModel => (RemoteWizardViewModel)DataContext;

    public RemoteWizardSubViewModel CurrentPage
    {
        get => _currentPage;
        set
        {
            // The first page set always opens the device-type view, whatever its index, with no
            // transition animation.
            if (_currentPage == null)
            {
                _currentPage = value;
                RemoteWizardContainerFrame.Navigate(typeof(RemoteWizardDeviceTypeView), _currentPage, new SuppressNavigationTransitionInfo());
            }
            else
            {
                if (value != null)
                {
                    // Forward moves look up a view for the new page; if none is found the frame
                    // stays put, but the page is still recorded below.
                    if (value.Index > _currentPage.Index)
                    {
                        var viewType = PanelLoadingViewHelper
                            .GetViewTypeFromViewModel(value);
                        if (viewType != null)
                        {
                            RemoteWizardContainerFrame.Navigate(viewType, value,
                                new SuppressNavigationTransitionInfo());
                        }
                    }
                    else if (value.Index < _currentPage.Index)
                    {
                        // A drop of any size pops a single frame entry, so going from index 3 to 1
                        // calls GoBack once. An equal index navigates nowhere.
                        RemoteWizardContainerFrame.GoBack();
                    }
                }
                
                // A null value clears the page, so the next non-null page reopens the device-type
                // view.
                _currentPage = value;
            }

        }
    }

    protected override void InitializeBindings()
    {
        // Disposes any earlier context so that repeated initialisation does not leave old bindings
        // attached.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<RemoteWizardView, RemoteWizardViewModel>(
            this, ViewModel, BindingDescription, true);
        base.InitializeBindings();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    static RemoteWizardView()
    {
        var descr = new SimpleOneWayBindingDescription<RemoteWizardView, RemoteWizardViewModel>();
        descr.Add(v => v.CurrentPage, vm => vm.CurrentPage);
        BindingDescription = descr;
    }
}
