using System;
using System.Linq;
using SkiaSharp;
using Snap.Core.Common;
using Snap.Core.EntityModel;

namespace Snap.Core.WhiteBoard
{
    /// <summary>
    /// Container for one WhiteboardImageAtom per stored image. The model keeps positions and scales
    /// in a 1024x768 board space. They are mapped to the current parent bounds for display and
    /// mapped back when saved.
    /// </summary>
    public class WhiteboardImageContainer : WhiteboardAtom
    {
        // Model
        private readonly Snap.Core.EntityModel.Whiteboard _whiteboard;

        private ImageTool _imageTool;

        public WhiteboardImageContainer(IWhiteboardEditor editor, Whiteboard whiteboard) : base(editor)
        {
            _whiteboard = whiteboard;
            // Each child's transform is deferred to layout, so this can run before a parent
            // exists.
            PopulateImages();
        }

        public ImageTool ImageTool
        {
            get { return _imageTool; }
            set
            {
                // A repeated value raises no change notification.
                if (_imageTool == value) return;
                _imageTool = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Add the image to the board
        /// </summary>
        /// <param name="image"></param>
        public void AddImage(IBritezaImage image)
        {
            var bounds = GetBounds();

            SKBitmap imageBitmap = null;
            // If the conversion throws or returns null, nothing is added and the board is left
            // unchanged.
            try
            {
                imageBitmap = image.ToSkBitmap(100, 100);
            }
            catch { return; }
            if (imageBitmap == null) return;

            var aspect = imageBitmap.Width / imageBitmap.Height;

            //
            // Default scale of the board images is 1.0 which is the full size 1024x768 board size.
            // Default sizing should be: 
            // no larger than 1/2 the screen in either dimension
            // no smaller than 4 picture buttons (border is 6px)
            // and at least 1 pixel in all dimensions
            // user should be able to re-scale between about 1/2 size and full size 1024x768 initially

            // Convert from px to KeyboardUnit
            var smallestDefaultImageSizePx = 115f * Parent.GetScale().X;

            var minSizePx = Math.Min(bounds.Width, bounds.Height);
            var maxSizePixels = Math.Max(imageBitmap.Width, imageBitmap.Height);
            // The longer side is sized to half the container's shorter side. For example, with
            // bounds 1024x768 and a 2000x1000 bitmap, scale = 768 / 2 / 2000 = 0.192, which gives
            // about 384x192.
            var scale = minSizePx / 2f / maxSizePixels;

            // Make sure newly scale images fit in a certain area
            if (aspect >= 1 && imageBitmap.Height * scale < smallestDefaultImageSizePx)       // Height is constrained
            {
                // Raises the scale so the shorter side reaches the minimum. With a minimum of 115
                // and a 2000x1000 bitmap, scale becomes 115 / 1000 = 0.115.
                scale = smallestDefaultImageSizePx / imageBitmap.Height;
            }
            else if (aspect < 1 && imageBitmap.Width * scale < smallestDefaultImageSizePx)    // Width is constrained
            {
                scale = smallestDefaultImageSizePx / imageBitmap.Width;
            }

            var rect = new SKRect(0, 0, imageBitmap.Width * scale, imageBitmap.Height * scale);
            // Centres the scaled image within the container bounds.
            var offset = new SKPoint(bounds.Width / 2f - rect.Width / 2f, bounds.Height / 2f - rect.Height / 2f);

            var m = _whiteboard.FactoryImage(image);
            m.PositionX = offset.X;
            m.PositionY = offset.Y;
            m.ScaleX = scale;
            m.ScaleY = scale;

            var imageAtom = new WhiteboardImageAtom(WhiteboardEditor, m);
            AddChild(imageAtom);
            // Saved before the editor is notified and the atom selected, so the model already
            // holds the board-space transform.
            NormalizeAndSaveImageAtom(imageAtom);
            WhiteboardEditor.OnCurrentWhiteboardUpdated();
            WhiteboardEditor.Select(imageAtom);
            ImageTool = ImageTool.EditImages;
            WhiteboardEditor.Invalidate();
        }

        public void EditImages()
        {
            // Selects the most recently added image. When there are no images, null is passed.
            WhiteboardEditor.Select(Children.OfType<WhiteboardImageAtom>().LastOrDefault());
            WhiteboardEditor.Invalidate();
        }

        public void EndEditing()
        {
            WhiteboardEditor.ClearSelection();
            WhiteboardEditor.Invalidate();
        }

        public SKBitmap GetImagesSnapshot()
        {
            var size = GetBounds();
            // The snapshot size is the container bounds truncated to whole pixels. Only the canvas
            // is disposed here; the caller owns the returned bitmap.
            var info = new SKImageInfo((int)size.Width, (int)size.Height);
            var bitmap = new SKBitmap(info);
            using (var temp = new SKCanvas(bitmap))
            {
                Draw(temp, true);
                return bitmap;
            }
        }

        /// <summary>
        /// Converts the atom's display transform into 1024x768 board space, copies it to the model
        /// and saves it. The display transform is then restored so the on-screen atom does not
        /// change. For example, a container 512 wide gives a factor of 2, so x = 100 is stored as
        /// 200.
        /// </summary>
        public void NormalizeAndSaveImageAtom(WhiteboardImageAtom whiteboardImageAtom)
        {
            var image = whiteboardImageAtom.WhiteboardImage;

            var lt = whiteboardImageAtom.GetLocalTransform();

            var scale = GetNormalizedImageScale();
            var boardMatrix = SKMatrix.CreateScale(scale.X, scale.Y);
            // Copies the values so lt stays intact for the restore at the end.
            var normalized = new SKMatrix
            {
                Values = lt.Values
            };
            normalized = normalized.PostConcat(boardMatrix);
            whiteboardImageAtom.SetLocalTransform(normalized);

            // These are read while the normalized transform is applied, so they are board-space
            // values.
            image.PositionX = whiteboardImageAtom.GetPosition().X;
            image.PositionY = whiteboardImageAtom.GetPosition().Y;
            image.Rotation = whiteboardImageAtom.GetRotation();
            image.ScaleX = whiteboardImageAtom.GetScale().X;
            image.ScaleY = whiteboardImageAtom.GetScale().Y;

            image.Save(true);

            whiteboardImageAtom.SetLocalTransform(lt);
        }

        protected override void OnUpdateTransform(TransformTarget target)
        {
            base.OnUpdateTransform(target);

            // Changes coming from a child are ignored. Only changes to this container re-map every
            // image from its model values.
            if (target == TransformTarget.Child) return;

            foreach (WhiteboardAtom child in Children)
            {
                if (child is WhiteboardImageAtom whiteboardImageAtom)
                {
                    UpdateWhiteboardImageAtomTransform(ref whiteboardImageAtom);
                }
            }
        }

        protected override void OnInputPressed(SKPoint localPt)
        {
            // Only in EditImages mode does a press on the empty board clear the selection and restore
            // the default tool.
            if (ImageTool != ImageTool.EditImages) return;

            WhiteboardEditor.ClearSelection();
            WhiteboardEditor.RestoreDefaultTool();
        }

        protected override void OnInputCancelled()
        {
        }

        /// <summary>
        /// Load the images from the whiteboard and restore the existing transforms.
        /// This should return the images to the same place as last saved. 
        /// </summary>
        private void PopulateImages()
        {
            foreach (var image in _whiteboard.Images)
            {
                WhiteboardImageAtom imageAtom = new WhiteboardImageAtom(WhiteboardEditor, image);
                // Deferred because the parent bounds may not exist yet. Without a parent, the
                // transform update stops before the board mapping.
                imageAtom.PendLayout(() =>
                {
                    UpdateWhiteboardImageAtomTransform(ref imageAtom);
                });
                AddChild(imageAtom);
            }
        }

        /// <summary>
        /// Images have to be transformed into the board space whenever they are loaded. 
        /// This is to ensure sure that the images are always the same normalized size on 
        /// the board. 
        /// </summary>
        /// <param name="whiteboardImageAtom"></param>
        private void UpdateWhiteboardImageAtomTransform(ref WhiteboardImageAtom whiteboardImageAtom)
        {
            // Rebuilds the transform from the model, then scales it by the parent bounds over
            // 1024x768. For example, with a 512x384 parent both factors are 0.5, so a board
            // position of (200,100) is shown at (100,50).
            var i = whiteboardImageAtom.WhiteboardImage;

            whiteboardImageAtom.SetBounds(i.PositionX, i.PositionY, whiteboardImageAtom.Bitmap.Width, whiteboardImageAtom.Bitmap.Height);
            whiteboardImageAtom.SetScale(new SKPoint(i.ScaleX, i.ScaleY));
            whiteboardImageAtom.SetRotation(i.Rotation);

            // Without a parent, the atom keeps its unscaled board-space values.
            if (Parent == null) return;                       // No trasnform yet

            var r = Parent.GetBounds();

            var aspectX = r.Width / WhiteboardConstants.ReferenceWidth;      // Screen x over board x
            var aspectY = r.Height / WhiteboardConstants.ReferenceHeight;      // Screen y over board y

            var boardMatrix = SKMatrix.CreateScale(aspectX, aspectY);
            var lt = whiteboardImageAtom.GetLocalTransform();
            lt = lt.PostConcat(boardMatrix);
            whiteboardImageAtom.SetLocalTransform(lt);
        }

        private SKPoint GetNormalizedImageScale()
        {
            var b = GetBounds();
            // This is the inverse of the display mapping and is used when saving. A zero-sized
            // container gives infinite factors.
            var aspectX = WhiteboardConstants.ReferenceWidth / b.Width;          // Screen x over board x
            var aspectY = WhiteboardConstants.ReferenceHeight / b.Height;          // Screen y over board y

            return new SKPoint(aspectX, aspectY);
        }
    }
}
