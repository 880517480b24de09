/*
 * Contract for an element view: it builds a visual tree, binds to an IElementViewModel, exposes a
 * composition Visual, a settable frame and an automation peer, handles pointer and double-tap
 * input returning a bool, and is told of pointer cancellation and of drag-move start and end. The
 * generic form re-declares ViewModel with a narrower class type.
 */
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;
using System;
using Briteza.DataStructures;
using Windows.Foundation;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    public interface IElementView : IVisualCreator, IUnconventionalDisposable, IDisposable
    {
        IElementViewModel ViewModel { get; }

        Visual Visual { get;}

        BritezaRect Frame { get; set; }

        void InitializeBindings();

        AutomationPeer AutomationPeer { get; }

        bool PointerPressed(Point position);

        bool PointerMoved(Point position);

        bool PointerReleased(Point position);

        bool DoubleTapped(Point position);

        public void PointerCancelled();

        public void DidBeginDragMoving();

        public void DidEndDragMoving(bool cancelled);
    }

    public interface IElementView<TViewModel> : IElementView
        where TViewModel : class, IElementViewModel
    {
        new TViewModel ViewModel { get; }
    }
}
