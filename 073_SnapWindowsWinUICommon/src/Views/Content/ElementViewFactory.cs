/*
 * Delegate creating an IElementView for a view model inside a GridElementView parent.
 */
using Snap.Core.Logging;
using Snap.Core.ViewModels.Content;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    public delegate IElementView ElementViewFactory(GridElementView parent, IElementViewModel viewModel);
}
