/*
 * Hosts a dialog view for a color replacement feedback view model, applying the
 * "SnapContentDialogStyle" style through the base class and handing the supplied view model to the
 * data context handler.
 */
using MvvmCross.WinUI.Views;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public sealed partial class ColorReplacementFeedbackDialogView : SnapDialog
    {
        public ColorReplacementFeedbackDialogView(ColorReplacementFeedbackDialogViewModel viewModel) : base("SnapContentDialogStyle")
        {
            InitializeComponent();
            DataContextHandler.DataContext = viewModel;
        }

        /// <summary>
        /// Hard cast of this element's DataContext: it throws InvalidCastException if another type
        /// is stored there, and gives null if none is.
        /// </summary>
        public ColorReplacementFeedbackDialogViewModel ViewModel => (ColorReplacementFeedbackDialogViewModel)DataContext;
    }
}
