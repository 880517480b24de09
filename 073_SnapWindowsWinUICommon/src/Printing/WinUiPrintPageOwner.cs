/*
 * Renders print pages to bitmaps by hosting a print page view inside an off-screen grid added to a
 * root panel. The constructor inserts the grid first among the panel's children, with z-index 0.
 * The view is created on the first capture and reused after that. Each capture resizes the grid,
 * refreshes the view's frames and renders on the UI dispatcher at low priority. Dispose removes
 * the grid from the panel, disposes the view and clears both references.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Snap.Core.ViewModels.Printing;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PointerEventArgs = Microsoft.UI.Input.PointerEventArgs;

namespace Snap.Windows.WinUI.Common.Printing
{
    public class WinUiPrintPageOwner: ISnapPrintPageOwner
    {
        public WinUiPrintPageOwner(Panel rootView, SnapPrintPageViewModel printPageViewModel)
        {
            _rootView = rootView;
            _printPageViewModel = printPageViewModel;
            _offscreenRenderRoot = new Grid();
            Canvas.SetZIndex(_offscreenRenderRoot, 0);
            // Index 0 puts the grid before all existing children, so siblings with an equal
            // z-index draw over it.
            _rootView.Children.Insert(0, _offscreenRenderRoot);
        }

        public void Dispose()
        {
            if (_rootView != null)
            {
                _rootView.Children.Remove(_offscreenRenderRoot);
                _offscreenRenderRoot = null;
                _rootView = null;
            }

            _printPageView?.Dispose();
            _printPageView = null;
        }

        public Task<BitmapImage?> CreateBitmapImageOfCurrentViewAsync(double width, double height)
        {
            if (_printPageView == null)
            {
                _offscreenRenderRoot.Children.Clear();
                _printPageView = new SnapPrintPageView(_printPageViewModel, _rootView.GetComposition());
                _offscreenRenderRoot.Children.Add(_printPageView);
            }

            _offscreenRenderRoot.Width = width;
            _offscreenRenderRoot.Height = height;
            _printPageView.UpdateFrames();
            // Rendering is queued at low priority after the size and frame updates. The null check
            // covers a Dispose that runs before the queued work, which then returns null.
            return _rootView.DispatcherQueue.RunTaskAsync(async () =>
            {
                BitmapImage? image = null;
                if (_offscreenRenderRoot != null)
                {
                    image = await _offscreenRenderRoot.RenderToBitmapImageAsync();
                }

                return image;
            }, DispatcherQueuePriority.Low);
        }

        private Grid? _offscreenRenderRoot;
        private SnapPrintPageView? _printPageView;
        private readonly SnapPrintPageViewModel? _printPageViewModel;
        private Panel? _rootView;
    }
}
