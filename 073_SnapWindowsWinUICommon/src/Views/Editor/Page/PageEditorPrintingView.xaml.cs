#nullable enable

using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Page;

///     <summary>
///         An editor page for printing the current page.
///     </summary>
public sealed partial class PageEditorPrintingView
{
    public PageEditorPrintingView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The XAML's x:Bind paths read this, so DataContext must be a PageEditorPrintingViewModel, or
    /// the cast throws.
    /// </summary>
    public PageEditorPrintingViewModel ViewModel => (PageEditorPrintingViewModel)DataContext;
}
