using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

/// <summary>
/// Represents the generic, reusable dialog for wizards that support random access navigation.
/// </summary>
public sealed partial class RandomAccessWizardDialogView : SnapDialog
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RandomAccessWizardDialogView"/> class.
    /// </summary>
    public RandomAccessWizardDialogView(RandomAccessWizardViewModelBase viewModel) 
        : base("SnapContentDialogStyle")
    {
        this.InitializeComponent();
        // The ViewModel property, and every x:Bind in the markup, casts DataContext, so it must
        // stay this view model.
        this.DataContext = viewModel;
    }

    /// <summary>
    /// Gets the view model associated with this view.
    /// </summary>
    public RandomAccessWizardViewModelBase ViewModel => (RandomAccessWizardViewModelBase)this.DataContext;

    protected override void Dispose(bool disposing)
    {
        if(disposing)
        {
            this.NavigationStack?.Dispose();
            // Clearing the field makes a repeated Dispose skip the panel instead of disposing it
            // twice.
            this.NavigationStack = null;
        }
        base.Dispose(disposing);
    }
}
