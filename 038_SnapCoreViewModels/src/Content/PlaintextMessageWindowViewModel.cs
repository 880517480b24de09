/*
 * Plain text variant of the message window view model; it adds nothing and passes both
 * dependencies to the base constructor.
 */
using Briteza.Access;
using System.Runtime.CompilerServices;
using Snap.Core.EntityModel;

namespace Snap.Core.ViewModels.Content
{
	public class PlaintextMessageWindowViewModel : MessageWindowViewModel
	{
		public PlaintextMessageWindowViewModel(IPageSetViewModel pageSetViewModel, Common.IDialogPresenter dialogPresenter) : base(pageSetViewModel, dialogPresenter)
		{}
	}
}
