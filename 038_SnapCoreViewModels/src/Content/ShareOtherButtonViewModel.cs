/*
 * Represents the share dialog's Other button as a grid item whose font size follows its frame.
 * Each new frame recomputes FontPointSize from a box whose width is capped at MaxWidth and whose
 * height is MaxHeight, so wider frames stop enlarging the text.
 */
using PropertyChanged;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Content
{
    /// <summary>
    /// View model for the 'Other' button used with the share dialog and the native share functionality.
    /// </summary>
    public class ShareOtherButtonViewModel : AccessibilitySelectableViewModel, IGridItem
    {
        public const float MaxWidth = 150;
        public const float MaxHeight = 45;

        private BritezaRect _frame;

        public ShareOtherButtonViewModel()
        {
            CaregiverAccessible = true;
        }

        public float FontPointSize { get; private set; } = 17;

        public override bool PauseAccessible => true;

        public GridRect GridRect { get; set; } = new GridRect(0, 0, 1, 1);

        public BritezaRect Frame
        {
            get => _frame;
            set
            {
                // An equal frame returns early and keeps the current font size.
                if (_frame == value)
                {
                    return;
                }

                _frame = value;

                var maxWidth = System.Math.Min(MaxWidth, _frame.Width);

                FontPointSize = GridLayoutHelper.GetSuggestedFontSize(new BritezaSize(maxWidth, MaxHeight), 1.5f);
            }
        }
    }
}
