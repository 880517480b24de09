using System;
using Snap.Core.ViewModels.Editor.Button.Content;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button.Content;

public sealed partial class VisitOptionsView : UserControl, IDisposable, IDataContextHandlerOwner
{
    public VisitOptionsView()
    {
        this.InitializeComponent();

        // ViewModel reads and writes through this handler, so it has to exist before ViewModel is
        // touched.
        DataContextHandler = new DataContextHandler(this);
    }

    public VisitOptionsViewModel? ViewModel
    {
        // The explicit cast throws if the data context holds a non-null object of another type;
        // null passes through as null.
        get => (VisitOptionsViewModel?)DataContextHandler.DataContext;
        set => DataContextHandler.DataContext = value;
    }
    public DataContextHandler DataContextHandler { get; }

    /// <inheritdoc />
    public void HandleNewDataContext()
    {
        // Nothing to do here as we just hope the Bindings below is notified.
    }

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Free any other managed objects here.
            DataContextHandler?.Dispose();
        }
    }
    
}
