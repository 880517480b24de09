namespace Snap.Windows.WinUI.Common.Views.Common;

using Snap.Core.ViewModels.Common;
using System;

/// <summary>
/// An editor page whose view model can also be set by a host that places it in XAML, through its
/// DataContextHandler, and that can be disposed without disposing that view model.
/// </summary>
public class UnconventionalEditorPage : EditorPage, IDataContextHandlerOwner, IUnconventionalDisposable
{
    public UnconventionalEditorPage()
    {
        DataContextHandler = new DataContextHandler(this);
    }

    public DataContextHandler DataContextHandler { get; }

    public void UnconventionalDispose()
    {
        Dispose(true, true);
        GC.SuppressFinalize(this);
    }

    protected sealed override void Dispose(bool disposing)
    {
        Dispose(disposing, false);
    }

    protected virtual void Dispose(bool disposing, bool unconventionalDispose)
    {
        if (disposing)
        {
            DataContextHandler.MaybeUnconventionalDispose(unconventionalDispose);
        }

        base.Dispose(disposing);
    }
}
