/*
 * Binds the view model's CurrentPage one way into this view's CurrentPage setter, which is where
 * navigation happens. Each call to HandleNewDataContext throws away the old binding context and
 * builds one against the current ViewModel. Dispose releases that binding and the
 * DataContextHandler.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Snap.Core.Common;
using Snap.Core.ViewModels.GuidedWalkthrough;
using Snap.Core.ViewModels;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Markup;

namespace Snap.Windows.WinUI.Common.Views.GuidedWalkthrough
{
    public sealed partial class GuidedWalkthroughView : IDisposable
    {
        /// <summary>
        /// Static because it holds only the mapping from view to view model, which all instances
        /// share.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<GuidedWalkthroughView, GuidedWalkthroughViewModel> BindingDescription =
            new SimpleOneWayBindingDescription<GuidedWalkthroughView, GuidedWalkthroughViewModel>
            {
                { v => v.CurrentPage, vm => vm.CurrentPage }
            };

        private SimpleOneWayBindingContext<GuidedWalkthroughView, GuidedWalkthroughViewModel> _bindingContext;

        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext()
        {
            // The old context is disposed before the new one is built, so two contexts are never
            // live at once.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new SimpleOneWayBindingContext<GuidedWalkthroughView, GuidedWalkthroughViewModel>(this, ViewModel, BindingDescription, true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases anything, and a call with false does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _bindingContext?.Dispose();
                _bindingContext = null;
                DataContextHandler?.Dispose();
            }
        }
    }
}
