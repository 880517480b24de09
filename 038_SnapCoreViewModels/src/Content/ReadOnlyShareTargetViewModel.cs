using PropertyChanged;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Content
{
    /// <summary>
    /// View model for a widget that shows the currently selected share target along with a read-only
    /// representation of the message window being shared.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ReadOnlyShareTargetViewModel : IGridItem
    {
        public ReadOnlyShareTargetViewModel(PageSet pageSet, float imagePadding)
        {
            ReadOnlyButtonViewModel = new GridAlignedButtonViewModel
            {
                LabelColor = BritezaColors.Space,
                PageSet = pageSet,
                ImagePadding = imagePadding
            };
        }

        public GridAlignedButtonViewModel ReadOnlyButtonViewModel { get; }

        public GridRect GridRect { get; set; } = new GridRect(0, 0, 1, 1);

        public BritezaRect Frame { get; set; }

        /// <summary>
        /// Centres a nominal-size button inside Frame, with coordinates relative to Frame. For a
        /// frame 300 wide and a nominal width 100, x = 100. Frame must be set first; a button
        /// larger than the frame gets a negative offset.
        /// </summary>
        public void UpdateFrames(IGridLayoutValues layoutValues)
        {
            var x = (Frame.Width - layoutValues.NominalSize.Width) / 2;
            var y = (Frame.Height - layoutValues.NominalSize.Height) / 2;
            ReadOnlyButtonViewModel.Frame = new BritezaRect(x, y, layoutValues.NominalSize.Width, layoutValues.NominalSize.Height);
        }
    }
}
