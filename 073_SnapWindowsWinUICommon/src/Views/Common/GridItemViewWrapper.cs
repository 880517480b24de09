/*
 * Keeps a view's position and size in step with a grid item's Frame. The constructor subscribes
 * weakly to Frame changes and applies the current frame at once. Each later change reapplies the
 * frame and then calls the optional callback with this wrapper. Dispose ends the subscription.
 */
using System;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public class GridItemViewWrapper : IDisposable
    {
        private IDisposable _frameSubscription;
        private readonly Action<GridItemViewWrapper> _onFrameUpdated;
        
        public GridItemViewWrapper(IGridItem gridItem, FrameworkElement view, Action<GridItemViewWrapper> onFrameUpdated = null)
        {
            GridItem = gridItem;
            View = view;
            _onFrameUpdated = onFrameUpdated;
            // The frame is applied only after the subscription exists, so a change made in between
            // is still picked up.
            _frameSubscription = GridItem.SafeWeakSubscribe<BritezaRect>(nameof(GridItem.Frame), OnFrameUpdated);
            UpdateFrame();
        }
        
        public IGridItem GridItem { get; }
        
        public FrameworkElement View { get; }
        
        public void Dispose()
        {
            _frameSubscription?.Dispose();
            _frameSubscription = null;
        }

        private void OnFrameUpdated(object sender, PropertyChangedEventArgs args)
        {
            UpdateFrame();
            _onFrameUpdated?.Invoke(this);
        }

        private void UpdateFrame()
        {
            // Views implementing IFrameView take the frame directly; any other element is
            // positioned through SetFrame.
            if(View is IFrameView view)
                view.Frame = GridItem.Frame;
            else View.SetFrame(GridItem.Frame);
        }
    }
}
