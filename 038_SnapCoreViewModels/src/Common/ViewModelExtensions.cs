/*
 * Gives a page set editor to a view model only if it implements IEditorViewModel; any other view
 * model is left unchanged without error.
 */
using MvvmCross.ViewModels;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Editor;
namespace Snap.Core.ViewModels.Common;

public static class ViewModelExtensions
{
    public static void TrySetPageSetEditor(this IMvxViewModel viewModel, IPageSetEditor editor)
    {
        if (viewModel is IEditorViewModel editorViewModel)
        {
            editorViewModel.Editor = editor;
        }
    }
}
