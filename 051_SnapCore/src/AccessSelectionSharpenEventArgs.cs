/*
 * Immutable event data that carries only the color for an access selection sharpen event.
 */
namespace Snap.Core
{
    public readonly struct AccessSelectionSharpenEventArgs
    {
        public AccessSelectionSharpenEventArgs(Snap.Core.Common.BritezaColor color)
        {
            this.Color = color;
        }

        public Snap.Core.Common.BritezaColor Color { get; }
    }
}
