/*
 * Immutable pair of a wizard page view model and a WizardNavigationType, both set only through the
 * constructor.
 */
using Snap.Core.Common;
using Snap.Core.Locale;
using MvvmCross.Commands;
using MvvmCross.Logging;


namespace Snap.Core.ViewModels.Common
{
    public struct WizardNavigationItem
    {
        public WizardNavigationItem(WizardPageViewModelBase viewModel, WizardNavigationType navigationType)
        {
            ViewModel = viewModel;
            NavigationType = navigationType;
        }

        public WizardPageViewModelBase ViewModel { get; }
        public WizardNavigationType NavigationType { get; }
    }
}
