/*
 * Contract for building a visual tree, optionally animated, returning an IVisualCreator.
 */
using Microsoft.UI.Composition;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public interface IVisualCreator
    {
        IVisualCreator CreateVisualTree(bool animate);
    }
}
