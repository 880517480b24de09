using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using System.Linq;
using Briteza.Access;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.CopyTo
{
	/// <summary>
	/// The button in the top left corner of a "CopyToMode" Snap.  It brings the user back to the standard Snap "MessageWindow".
	/// </summary>
	public class CopyToGhostButtonViewModel : GhostButtonViewModelBase
	{
		public CopyToGhostButtonViewModel(GridElementViewModel parent, GhostButton model)
			: base(parent, model)
		{
		}

		/// <summary>
		/// No accessibility state is reported. The audio cue is the "GenericEmpty" resource in the
		/// page's own language culture.
		/// </summary>
		public override AccessibilityState AccessibilityState => AccessibilityState.None;
		public override string AudioCue => Localizer.Instance.Localize("GenericEmpty", Page.LanguageModel.CultureInfo);

		/// <summary>
		/// The add operation is built before SelectCopyTarget because that call receives it,
		/// together with this page and grid position.
		/// </summary>
		protected override void OnSingleTap()
		{
			// Add a new action button with text from the MessageWindow to the CopyToMode Page.
			Button newButton = FactoryMessageButton();
			// The label copies the message text as it is at tap time. Later edits in the message
			// window do not change this button.
			newButton.Label = PageSet.MessageWindow.GetEffectiveText();

			// Add the necessary EditOperation to add that button above this GhostButton.
			ViewModelAddElementPlacementsOperation addButtonOperation = new ViewModelAddElementPlacementsOperation(
				Page.FactoryAddButtonOperation(
					newButton,
					GridPosition,
					GridSpan,
					true,
					"AddButtonOperationDescription"),
				PageLayout,
				() => PageLayout.ElementPlacements.First(ep => ep.GetButton() == newButton).GridPosition.AsEnumerable(), PageSet.Editor, null);

			// Tell CopyToMode to leave "CopyToMode", return to the last page the user visited, and add another place for them to place "MessageWindow" text in CopyToMode. 
			PageSet.CopyToMode.SelectCopyTarget(addButtonOperation, Page, GridPosition);

			// Notify the system that the screen has been changed.
			PageSet.User?.AccessMethod?.OnScreenModelNotification(ScreenModelNotification.ButtonAccessibilityChanged, null);
		}
	}
}
