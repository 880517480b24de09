/*
 * Declares a drawing delegate taking a composition surface and a lock object, and a disposable
 * composition visual that can be invalidated.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public delegate Task CompositionDrawableDrawDelegate(CompositionDrawingSurface surface, object drawingLock);

    public interface ICachedVisual: ICompositionVisual, IDisposable
    {
        void Invalidate();
    }
}
