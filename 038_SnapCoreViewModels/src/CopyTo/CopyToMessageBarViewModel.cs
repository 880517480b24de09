/*
 * Shows the copy-to mode's message bar layout as a page whose buttons run commands. The page swaps
 * in its own grid view model. That grid wraps each Button element in a view model that executes
 * the ICommand held in the button's Tag, gated by that command's CanExecute. Other elements go to
 * the base grid.
 */
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Common;
using Briteza.Access;
using System.Windows.Input;

namespace Snap.Core.ViewModels.CopyTo
{
	/// <summary>
	/// A <see cref="PageViewModel"/> wrapper for a <see cref="PageLayout"/>  that represents the
	/// <see cref="CopyToMode"/> <see cref="MessageWindow"/>.
	/// </summary>
	public class CopyToMessageBarViewModel : PageViewModel
	{
		private class CopyToMessageBarGridViewModel : GridViewModel
		{
			public CopyToMessageBarGridViewModel(PageSetViewModel pageSetViewModel, PageLayout pageLayout)
				: base(pageSetViewModel, pageLayout)
			{
			}

			protected override IElementViewModel FactoryElementViewModel(GridElementViewModel parent, IElement model)
			{
				if (model.TryGetAs<Button>(out var button))
					return new CopyToMessageBarButtonElementViewModel(parent, button);
				return base.FactoryElementViewModel(parent, model);
			}
		}
		private class CopyToMessageBarButtonElementViewModel : ButtonElementViewModel
		{
			public CopyToMessageBarButtonElementViewModel(GridElementViewModel parent, Button model)
				: base(parent, model)
			{
			}

			/// <summary>
			/// Fixed at true for every message bar button, whatever its command does.
			/// </summary>
			public override bool WillChangeScreen => true;

			/// <summary>
			/// Tag must hold an ICommand: any other object makes the cast throw, and a null Tag
			/// fails on the call.
			/// </summary>
			protected override bool CanSingleTap() => ((ICommand) Model.Tag).CanExecute(null);

			protected override void OnSingleTap()
			{
				((ICommand) Model.Tag).Execute(null);
			}
		}

		public CopyToMessageBarViewModel(PageSetViewModel pageSetViewModel)
			: base(pageSetViewModel, pageSetViewModel.PageSet.CopyToMode.MessageBar)
		{

		}

		protected override GridViewModel FactoryGridViewModel(PageSetViewModel pageSetViewModel, PageLayout pageLayout)
		{
			return new CopyToMessageBarGridViewModel(PageSetViewModel, pageLayout);
		}
	}
}
