/*
 * Code-behind for a Grid-based top bar that takes its view model at construction and passes it,
 * with the view itself, to a DataContextHandler, which Dispose releases.
 */
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.VocabPlanner;

namespace Snap.Windows.WinUI.Common.Views.VocabPlanner;

public sealed partial class VocabPlannerTopBarView : Grid, IDataContextHandlerOwner, IDisposable
{
    public VocabPlannerTopBarView(VocabPlannerTopBarViewModel viewModel)
    {
        this.InitializeComponent();
        this.DataContextHandler = new DataContextHandler(this, viewModel);
    }

    /// <summary>
    /// This is a direct cast, so it throws if DataContext holds another type.
    /// </summary>
    public VocabPlannerTopBarViewModel ViewModel => (VocabPlannerTopBarViewModel) this.DataContext;

    #region Implementation of IDataContextHandlerOwner

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
    }

    #endregion

    #region Implementation of IDisposable

    public void Dispose()
    {
        this.DataContextHandler?.Dispose();
    }

    #endregion
}
