using System;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Content;

/// <summary>
/// View for the MessageBarPage.
/// </summary>
public class MessageBarView : PageView
{
    /// <summary>
    /// Class constructor.
    /// </summary>
    /// <param name="viewModel">The MessageBarViewModel.</param>
    /// <param name="composition">Composition factory</param>
    /// <param name="pageLoadTimeFunc">Delegate for getting the page load duration</param>
    /// <param name="pageLoadedAction">Delegate to notify that the view is done loading.</param>
    public MessageBarView(MessageBarViewModel viewModel, ICompositionFactory composition, Func<long> pageLoadTimeFunc, Action pageLoadedAction) : base(viewModel, composition, pageLoadTimeFunc, pageLoadedAction)
    {
    }

    /// <summary>
    /// This grid view is used only by this page, so that message-bar ghost buttons get a view that
    /// can open the action menu.
    /// </summary>
    class MessageBarGridView : GridView
    {
        public MessageBarGridView(GridViewModel viewModel, ICompositionFactory composition, Func<long> pageLoadTimeFunc, Action pageLoadedAction) : base(viewModel, composition, pageLoadTimeFunc, pageLoadedAction)
        {
        }

        /// <inheritdoc />
        protected override IElementView FactoryElementView(GridElementView parent, IElementViewModel viewModel)
        {
            // Only the message-bar ghost button gets a special view. Every other element type
            // falls through to the base factory.
            if (viewModel is MessageBarGhostButtonViewModel messageBarVm)
            {
                return new MessageBarGhostButtonView(Composition, parent, messageBarVm);
            }

            return base.FactoryElementView(parent, viewModel);
        }
    }

    /// <inheritdoc />
    protected override GridView FactoryGridView(GridViewModel viewModel, ICompositionFactory composition, Func<long> pageLoadTimeFunc, Action pageLoadedAction)
    {
        // Replacing the default GridView is what routes element creation through the factory
        // above.
        return new MessageBarGridView(viewModel, composition, pageLoadTimeFunc, pageLoadedAction);
    }
}
