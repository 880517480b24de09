using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Snap.Core.Common;
using Snap.Core.Commands;
using System.Linq;
using PropertyChanged;
using JetBrains.Annotations;
using Snap.Core.Ioc;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Content
{
    /// <summary>
    /// A base view model for ghost buttons.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    [AddINotifyPropertyChangedInterface]
    public abstract class GhostButtonViewModelBase : ButtonViewModelBase<DataModel.Impl.GhostButton>
    {
        /// <summary>
        /// Shared by all ghost buttons. BorderThickness always returns this value.
        /// </summary>
        private static readonly float DefaultBorderThickness = 1.5f;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">The parent <see cref="GridElementViewModel"/>.</param>
        /// <param name="model">The model that will be bound to this view model.</param>
        protected GhostButtonViewModelBase(GridElementViewModel parent, DataModel.Impl.GhostButton model)
            : base(parent, model)
        {}

        /// <summary>
        /// Gets the border thickness of the ghost button.
        /// </summary>
        public float BorderThickness => DefaultBorderThickness;

        /// <inheritdoc />
        public override bool CanMove => true;

        /// <inheritdoc />
        public override bool WillChangeScreen => false;

        /// <inheritdoc />
        protected override bool CanSingleTap()
        {
            // Same pending-layout check as corner selection. No taps are handled while layouts are
            // updating.
            return !PageSetViewModel.PageLayoutsArePendingUpdates;
        }

        /// <summary>
        /// Perform operations to replace this ghost button with a given <see cref="Button"/>.
        /// </summary>
        /// <param name="newButton">The new <see cref="Button"/> to place in replacement of this button.</param>
        protected void AddButtonToPage(Button newButton)
        {
            // A null button leaves this ghost slot unchanged.
            if (newButton == null)
            {
                return;
            }

            // Create Button as a New Element used in this,
            // remove this ghost button element placement.
            ViewModelAddElementPlacementsOperation newOperation = new ViewModelAddElementPlacementsOperation(
                Page.FactoryAddButtonOperation(newButton, GridPosition, GridSpan, true, "AddButtonOperationDescription"),
                PageLayout,
                () => PageLayout
                      .ElementPlacements.First(ep => ep.GetButton() == newButton)
                      .GridPosition.AsEnumerable(),
                PageSet.Editor,
                PageSetViewModel.MakeGridPositionsVisible);

            // Perform a swap operation between this ghost button and the newly replacing button
            PageSet.Editor.EditingContext.AddOperation(newOperation, Page);
        }
        /// <summary>
        /// Creates a new blank button.
        /// </summary>
        protected static Button FactoryBlankButton()
        {
            // Every link and message button starts from this: black label on white, no border,
            // ContentType All.
            Button blankButton = ElementReference.Factory(ElementType.Button).GetAs<Button>();
            blankButton.LabelColor = BritezaColors.Black;
            ((PersistedElement)blankButton).BackgroundColor = BritezaColors.White;
            blankButton.BorderColor = null;
            blankButton.BorderThickness = 0;
            blankButton.ContentType = ButtonContentType.Regular;

            return blankButton;
        }

        /// <summary>
        /// Creates a new button that acts as a link to another page.
        /// </summary>
        protected static Button FactoryLinkButton(System.Guid uniquePageId, string label, IBritezaImage image, bool isVisit, EntityModel.Page ownerPage)
        {
            Button linkButton = FactoryBlankButton();

            linkButton.Label = label;
            linkButton.Image = image;

            // All callers in GhostButtonViewModel pass isVisit as false.
            Link link = new Link {LinkedPageId = uniquePageId, IsVisit = isVisit};

            linkButton.CommandSequence.Commands.Add(link);

            // Returns null when nothing needs populating. Otherwise the operation runs right away
            // on the button before it is placed, not as a separate editing operation.
            IEditOperation autoPopulateGoToPageOperation = ButtonAutoPopulateHelper.AutoPopulateButtonIfNecessary(linkButton, link, ownerPage, ButtonPropertyOwnership.Command);

            autoPopulateGoToPageOperation?.ExecuteAndInvert();

            return linkButton;
        }

        /// <summary>
        /// Creates a new button designed for the user to send a message.
        /// </summary>
        protected static Button FactoryMessageButton()
        {
            Button messageButton = FactoryBlankButton();
            // A message button differs from the blank button only by a single DoMessage command.
            messageButton.CommandSequence.Commands.Add(new DoMessage());
            return messageButton;
        }
    }
}
