using System;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Common;
using Briteza.Atlas.WinUI;

namespace Snap.Windows.WinUI.Common.Views.Common;

/// <summary>
///     This control is a replacement for the WinUI 3.0 MultiSelectList. The latter seems to freeze intermittently while
///     scrolling. Other issues are that you cannot put required controls inside the Items DataTemplate.
/// </summary>
public sealed partial class PagesPickerView : IUnconventionalDisposable, IDataContextHandlerOwner
{
    public PagesPickerView(PagesPickerViewModel viewModel)
    {
        InitializeComponent();
        DataContextHandler = new(this, viewModel);
    }

    /// <summary>
    /// A null DataContext yields null here, while a DataContext of any other type throws
    /// InvalidCastException.
    /// </summary>
    public PagesPickerViewModel ViewModel => (PagesPickerViewModel)DataContext;

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void UnconventionalDispose()
    {
        Dispose(true, true);
    }

    private void Dispose(bool disposing, bool unconventionalDispose = false)
    {
        // Only the disposing path releases anything. A call with false does nothing.
        if (!disposing)
        {
            return;
        }

        // The field is cleared after release so that a repeated dispose skips the child picker
        // through the null-conditional call.
        PagePickerView?.MaybeUnconventionalDispose(unconventionalDispose);
        PagePickerView = null;

        DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
    }
}
