/*
 * Cached visual exposing a source visual and a composition RedirectVisual reference.
 */
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public interface IReferenceVisual: ICachedVisual
    {
        ISourceVisual Source { get; }

        RedirectVisual Reference { get; }
    }
}
