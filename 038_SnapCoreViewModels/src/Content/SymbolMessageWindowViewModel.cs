/*
 * Symbol variant of the message window view model, chosen by MessageWindowElementViewModel when
 * symbols should show; it only forwards its dependencies to the base.
 */
using Briteza.Access;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using PropertyChanged;

namespace Snap.Core.ViewModels.Content
{
	public class SymbolMessageWindowViewModel : MessageWindowViewModel
	{
        public SymbolMessageWindowViewModel(IPageSetViewModel pageSetViewModel, IDialogPresenter dialogPresenter) : base(pageSetViewModel, dialogPresenter)
        { }
	}
}
