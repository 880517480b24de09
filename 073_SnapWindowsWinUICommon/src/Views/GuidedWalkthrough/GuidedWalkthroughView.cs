/*
 * A Frame that hosts the guided walkthrough pages. It builds its XAML and then passes the view
 * model to a DataContextHandler, which is released in Dispose.
 */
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

namespace Snap.Windows.WinUI.Common.Views.GuidedWalkthrough
{
    public sealed partial class GuidedWalkthroughView : Frame, IDataContextHandlerOwner
    {
        public GuidedWalkthroughView(GuidedWalkthroughViewModel viewModel)
         {
            InitializeComponent();
            // Created after InitializeComponent, so the XAML content exists before the view model
            // is attached.
            DataContextHandler = new DataContextHandler(this, viewModel);
        }
    }
}
