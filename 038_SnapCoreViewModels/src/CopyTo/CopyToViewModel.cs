using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using System;
using System.Collections.Generic;
using Briteza.Access;

namespace Snap.Core.ViewModels.CopyTo
{
	/// <summary>
	/// The main <see cref="SnapViewModelBase"/> for the "CopyToMessageWindow mode of Snap.
	/// </summary>
	public class CopyToViewModel : SnapViewModelBase, IAccessibilityGroup, IAccessibilityItem
	{
		/// <summary>
		/// The <see cref="ISnapLayout"/> for the Snap window showing this <see cref="CopyToViewModel"/>.
		/// </summary>
		public ISnapLayout SnapLayout { get; }

		/// <summary>
		/// The <see cref="CopyToTopBarViewModel"/> for this "CopyToMode" copy of Snap.
		/// </summary>
		public CopyToTopBarViewModel TopBarViewModel { get; }

		/// <summary>
		/// The <see cref="PageViewModel"/> that mimics the Snap "MessageWindow" for this "CopyToMode" copy of Snap.
		/// </summary>
		public CopyToMessageBarViewModel MessageBarViewModel {get;}

		/// <summary>
		/// Never assigned, so the bounds always stay at their default value.
		/// </summary>
		BritezaAccessRect IAccessibilityItem.AccessibilityBounds { get; }
		/// <summary>
		/// The group itself is never a selectable target; only its children are.
		/// </summary>
		public AccessibilityState AccessibilityState => AccessibilityState.None;

		/// <summary>
		/// Nothing is drawn for the group itself.
		/// </summary>
		void IAccessibilityItem.AccessibilityHighlight(HighlightInfo highlightInfo)
		{
		}

		void IAccessibilityItem.PlayAccessibilityCue(AccessibilityCueOptions options, Action finished)
		{
			// No cue is played. finished is still invoked right away so the caller's sequence
			// continues.
			finished?.Invoke();
		}

		/// <summary>
		/// Adds a representation of the <see cref="CopyToViewModel"/> to <paramref name="model"/>.
		/// </summary>
		/// <param name="model">A <see cref="List{IAccessibilityItem}"/> for the representation of the current Snap screen.</param>
		/// <param name="grouped">Is this in a group?</param>
		public void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
		{
			// The TopBar is for the bystander, and so not scannable.

			// We want the MessageBar though (it contains buttons we use to replace MessageWindow manipulation that's been removed in this copy of Snap):
			MessageBarViewModel.BuildAccessibilityModel(model, false);
		}

		/// <summary>
		/// Constructs an instance for <paramref name="pageSetViewModel"/> and <paramref name="layout"/>.
		/// </summary>
		/// <param name="pageSetViewModel">The <see cref="PageSetViewModel"/>.</param>
		/// <param name="layout">The <see cref="ISnapLayout"/> for the Snap window showing this <see cref="CopyToViewModel"/>.</param>
		public CopyToViewModel(PageSetViewModel pageSetViewModel, ISnapLayout layout)
		{
			SnapLayout = layout;
			// The top bar needs only the PageSet. The message bar needs the full view model to
			// build its page.
			TopBarViewModel = new CopyToTopBarViewModel(pageSetViewModel.PageSet);
			MessageBarViewModel = new CopyToMessageBarViewModel(pageSetViewModel);
		}

	}
}
