/*
 * Picks between an object's UnconventionalDispose and its Dispose from a flag, so callers choose
 * the disposal path with one call.
 */
namespace Snap.Core.ViewModels.Common
{
    public static class UnconventionalDisposableExtensions
    {
        public static void MaybeUnconventionalDispose(this IUnconventionalDisposable unconventionalDisposable, bool unconventionalDispose)
        {
            if (unconventionalDispose)
            {
                unconventionalDisposable.UnconventionalDispose();
            }
            else
            {
                unconventionalDisposable.Dispose();
            }
        }
    }
}
