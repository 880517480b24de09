/*
 * A WinUI dialog that stores the activity-manager view model in DataContextHandler and reads it
 * back through a typed ViewModel property.
 */
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Commands;
using Snap.Core.ViewModels.Atlas;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Atlas
{
    public sealed partial class AtlasLibraryActivityManagerView : SnapDialog
    {
        public AtlasLibraryActivityManagerView(AtlasLibraryActivityManagerViewModel viewModel) : base(null)
        {
            InitializeComponent();
            DataContextHandler.DataContext = viewModel;
        }

        /// <summary>
        /// Casts whatever DataContextHandler currently holds, so if its DataContext is replaced
        /// with another type, this getter throws InvalidCastException.
        /// </summary>
        public AtlasLibraryActivityManagerViewModel ViewModel => (AtlasLibraryActivityManagerViewModel)DataContextHandler.DataContext;
    }
}
