/*
 * An immutable bundle of one highlight's state and options together with the Snap styling chosen
 * for it: highlight type, color, thickness, sharpen settings and zoom flag.
 */
using Snap.Core.Common;

namespace Snap.Core
{
    public readonly struct SnapHighlightInfo
    {
        /// <summary>
        /// Only State and Options are read from the wrapped info, and its other members stay
        /// hidden.
        /// </summary>
        private readonly Briteza.Access.HighlightInfo _highlightInfo;

        public SnapHighlightInfo(Briteza.Access.HighlightInfo highlightInfo, AccessMethodHighlightType type, Snap.Core.Common.BritezaColor highlightColor, AccessMethodHighlightThickness highlightThickness, AccessMethodSharpen sharpen, bool zoomEnabled)
        {
            this._highlightInfo = highlightInfo;
            this.Type = type;
            this.Color = highlightColor;
            this.Thickness = highlightThickness;
            this.Sharpen = sharpen;
            this.ZoomEnabled = zoomEnabled;
        }

        public Snap.Core.Common.BritezaColor Color { get; }

        public AccessMethodHighlightType Type { get; }

        public AccessMethodSharpen Sharpen { get; }

        public AccessMethodHighlightThickness Thickness { get; }

        public Briteza.Access.HighlightState State => this._highlightInfo.State;

        public Briteza.Access.HighlightOptions Options => this._highlightInfo.Options;

        public bool ZoomEnabled { get; }
    }
}
