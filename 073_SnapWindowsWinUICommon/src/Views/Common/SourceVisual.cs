/*
 * Render delegate receiving a factory, surface and lock object, plus a cached visual with a string
 * Key and an Origin composition visual.
 */
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using System.Threading.Tasks;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public delegate Task SurfaceVisualRenderDelegate(ICompositionFactory composition, CompositionDrawingSurface surface, object drawingLock);

    public interface ISourceVisual: ICachedVisual
    {
        string Key { get; }

        ICompositionVisual Origin { get; }
    }
}
