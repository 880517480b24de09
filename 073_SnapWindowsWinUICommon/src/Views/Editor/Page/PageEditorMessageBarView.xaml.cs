/*
 * Code-behind for a XAML message bar view that builds its markup and exposes its data context as a
 * typed view model.
 */
#nullable enable

using System.Collections.Concurrent;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Page;

public sealed partial class PageEditorMessageBarView
{
    public PageEditorMessageBarView()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Reads DataContext on every access; yields null when it is unset and throws
    /// InvalidCastException if it holds another type.
    /// </summary>
    public PageEditorMessageBarViewModel? ViewModel => (PageEditorMessageBarViewModel?)this.DataContext;
}
