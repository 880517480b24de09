/*
 * Draws a rounded, thin-bordered outline inset within the control on a composition visual and
 * keeps it fitted to the control's size. The constructor attaches a container visual to the
 * content; on load the outline is built from the current size and placed on top. Only then is the
 * resize handler subscribed, so it never runs before the shape exists. Dispose unhooks both
 * handlers.
 */
using System;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Content;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet
{
    public sealed partial class GhostGridDimensionView : UserControl, IDisposable
    {
        /// <summary>
        /// Inset on each side as a fraction of the size; with PadFactor the parts sum to 1, e.g.
        /// 200 wide gives x 10, width 180, right edge 190.
        /// </summary>
        private const float HalfPad = 0.05f;
        private const float PadFactor = 0.9f;
        private readonly ContainerVisual _root;
        private GhostShapeVisual _gridDimGhostButton;

        public GhostGridDimensionView() 
        {
            this.InitializeComponent();
            Content = Root;
            _root = Content.AttachVisual();
            // Without an attached visual the load handler is never hooked up, so no outline is
            // drawn and resizes are ignored.
            if (_root == null) { return; }

            Loaded += OnLoaded;
        }

        public void Dispose()
        {
            this.Loaded -= OnLoaded;
            this.SizeChanged -= OnSizeChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var rect = new BritezaRect(HalfPad * (float)ActualWidth,
                                      HalfPad * (float)ActualHeight,
                                      PadFactor * (float)ActualWidth,
                                      PadFactor * (float)ActualHeight);
            _gridDimGhostButton =
                new GhostShapeVisual(this.GetComposition().Compositor,
                    frame: rect,
                    cornerRadius: 10,
                    borderThickness: 1.5f,
                    color: BritezaColors.Clear.ComputeContrastingLuma());
            _root.Children.InsertAtTop(_gridDimGhostButton.Visual);
            this.SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
                    var w = (float)e.NewSize.Width;
                    var h = (float)e.NewSize.Height;
                    // Applies the same inset to the new size so the outline follows the control.
                    _gridDimGhostButton.Visual.SetFrame(new BritezaRect(HalfPad * w, HalfPad * h, PadFactor * w, PadFactor * h));
        }
    }
}
