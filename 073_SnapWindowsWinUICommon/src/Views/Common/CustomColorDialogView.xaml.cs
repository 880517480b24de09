/*
 * Wraps a CustomColorDialogViewModel in a SnapDialog that uses the "SnapContentDialogStyle" style.
 * While the dialog is loaded, it listens to the static FocusManager.GettingFocus event, and
 * whenever focus is about to move to a TextBox it calls TextControlHelper.TryShowInputPane for
 * that box. The handler is attached in OnLoaded and detached in both OnUnloaded and Dispose.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Snap.Core.ViewModels.Common;
using GettingFocusEventArgs = Microsoft.UI.Xaml.Input.GettingFocusEventArgs;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public sealed partial class CustomColorDialogView : SnapDialog
    {
        public CustomColorDialogView(CustomColorDialogViewModel viewModel) : base("SnapContentDialogStyle")
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// This is a plain cast of DataContext, so it throws if DataContext is later set to an
        /// object of another type.
        /// </summary>
        public CustomColorDialogViewModel ViewModel => (CustomColorDialogViewModel)DataContext;

        protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            base.OnLoaded(sender, routedEventArgs);
            // The event is static and holds a reference to this dialog, so every attach here must
            // be matched by the detaches below.
            FocusManager.GettingFocus += FocusManager_GettingFocus;
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            base.OnUnloaded(sender, routedEventArgs);
            FocusManager.GettingFocus -= FocusManager_GettingFocus;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Covers disposal that happens without an Unloaded event having run first.
                FocusManager.GettingFocus -= FocusManager_GettingFocus;
            }
            base.Dispose(disposing);
        }

        private void FocusManager_GettingFocus(object sender, GettingFocusEventArgs e)
        {
            // The event is global, so this runs for focus moves anywhere in the app while the
            // dialog is loaded, not only inside it.
            if (e.NewFocusedElement is TextBox textBox)
            {
                TextControlHelper.TryShowInputPane(textBox);
            }
        }
    }
}
