/*
 * Holds plain settable values for an access highlight: an outline thickness, the target's corner
 * radius, border thickness and colors, and a fill color for the target's parent.
 */
namespace Snap.Windows.WinUI.Common.Access
{
    public class AccessHighlightStyle
    {
        public float OutlineThickness { get; set; }
        public float TargetCornerRadius { get; set; }
        public float TargetBorderThickness { get; set; }
        public Snap.Core.Common.BritezaColor TargetBorderColor { get; set; }
        public Snap.Core.Common.BritezaColor TargetFillColor { get; set; }
        public Snap.Core.Common.BritezaColor TargetParentFillColor { get; set; }
    }
}
