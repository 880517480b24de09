using Snap.Core.EntityModel;
using Snap.Core.Common;
using SkiaSharp;
using Snap.Core.WhiteBoard;
using MvvmCross.ViewModels;

namespace Snap.Core.ViewModels.Whiteboards
{
    /// <summary>
    /// Container for an thumbnail image and its associated Whiteboard in the WhiteboardBar.
    /// </summary>
    public class WhiteboardItem : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Thumbnail size in pixels (150 x 125), passed to the editor's GetThumbnail.
        /// </summary>
        private const int _itemWidth = 150;
        private const int _itemHeight = 125;

        /// <summary>
        /// The default color for the WhiteboardItem border when the item is selected.
        /// </summary>
        public static readonly BritezaColor SelectedColor = BritezaColors.Midnight;

        /// <summary>
        /// Constructs a WhiteboardItem from the provided Whiteboard.
        /// </summary>
        /// <param name="whiteboard">The Whiteboard represented by this item.</param>
        public WhiteboardItem(Whiteboard whiteboard)
        {
            Whiteboard = whiteboard;
        }

        /// <summary>
        /// The Whiteboard represented by this item.
        /// </summary>
        public Whiteboard Whiteboard { get; }

        /// <summary>
        /// The thumbnail image drawn on the Whiteboard.
        /// </summary>
        public IBritezaImage Thumbnail => Whiteboard?.ThumbnailImage;

        /// <summary>
        /// A BritezaColor for the color of the border of the item to indicate selection.
        /// </summary>
        public BritezaColor InstanceSelectedColor => SelectedColor;

        /// <summary>
        /// Called to update the Whiteboard item thumbnail image.
        /// </summary>
        /// <param name="editor">The editor containing the Whiteboard that should be used.</param>
        public void UpdateItemBitmap(IWhiteboardEditor editor)
        {
            // Make sure to remove the old image from the page set first.
            Whiteboard.PageSet.RemoveImage(Whiteboard.ThumbnailImage);
            // Unlike Thumbnail, this requires a non-null Whiteboard. The new image is saved before
            // the view is told about it.
            Whiteboard.ThumbnailImage = editor.GetThumbnail(new SKSizeI(_itemWidth, _itemHeight), SnapshotImageFormat.Png);
            Whiteboard.Save(true);
            // Thumbnail is a computed property, so its change must be raised by hand.
            RaisePropertyChanged(nameof(Thumbnail));
        }
    }
}
