namespace Snap.Core.Common
{
    /// <summary>
    /// This class contains the default set of SmartSym fonts, choices, and layouts.  It's used in snap also as a basis
    /// for some view model objects
    /// </summary>
    public static class SmartSymDefaults
    {
        /// <summary>
        /// The default color for SmartSym text is black
        /// </summary>
        public static readonly BritezaColor DefaultTextColor = BritezaColors.Black;

        /// <summary>
        /// The default font key for SmartSym text is Cambridge
        /// </summary>
        public const string DefaultFontKey = "Cambridge";

        /// <summary>
        /// The default font point size is 14pt
        /// </summary>
        public const float DefaultFontPointSize = 14f;

        /// <summary>
        /// By default text is above the image
        /// </summary>
        public const SmartSymLayout DefaultSmartSymLayout = SmartSymLayout.TextTopImageBottom;

        /// <summary>
        /// By default horizontal alignment of text is template specific
        /// </summary>
        public const BritezaHorizontalAlignment DefaultHorizontalAlignment = BritezaHorizontalAlignment.Center;

        /// <summary>
        /// By default vertical alignment of text is template specific
        /// </summary>
        public const BritezaVerticalAlignment DefaultVerticalAlignment = BritezaVerticalAlignment.Center;

        /// <summary>
        /// By default the relative element within the horizontal and vertical alignments of the layout
        /// it's template specific
        /// </summary>
        public const RelativeElementPlacement DefaultRelativeElementPlacement =
            RelativeElementPlacement.Middle;

        /// <summary>
        /// By default spacing is -1 / it's device specific
        /// </summary>
        public const float DefaultSpacing = -1f;

        /// <summary>
        /// By default the image ratio allocates half of the available space to the image and half to the text
        /// </summary>
        public const float DefaultImageRatio = 0.5f;

        /// <summary>
        /// By default image padding is zero
        /// </summary>
        public const float DefaultImagePadding = 0f;
    }
}
