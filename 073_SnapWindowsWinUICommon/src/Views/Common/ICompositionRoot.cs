/*
 * Same single read-only Composition property as ICompositionOwner, declared under a separate
 * interface.
 */
namespace Snap.Windows.WinUI.Common.Views.Common
{
    public interface ICompositionRoot
    {
        ICompositionFactory Composition { get; }
    }
}
