/*
 * Gives access to an ICompositionFactory through a read-only Composition property.
 */
namespace Snap.Windows.WinUI.Common.Views.Common
{
    public interface ICompositionOwner
    {
        ICompositionFactory Composition { get; }
    }
}
