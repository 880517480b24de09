/*
 * The canvas is the root of an atom tree: it owns an image container, a doodle layer and a
 * selection overlay, and gives them the canvas bounds whenever its own transform changes. Pointer
 * input arrives in view coordinates, passes through the canvas's screen transform, goes to the
 * capturing atom or else the hit-tested one, and is then mapped into that atom's own space.
 * Gestures go straight to the selection overlay. The active tool is bound from the editor and
 * decides which layer takes hits. Snapshots draw the images and then the doodles onto a white
 * bitmap, which is then encoded.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using SkiaSharp;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;

namespace Snap.Core.WhiteBoard
{
	/// <summary>
	/// A pseudo control that handles drawing doodles and images. To visualize this control you call
	/// <see cref="WhiteboardAtom.Draw"/>; to initiate user input use
	/// <see cref="IWhiteboardGestureHandler.HandleViewInput"/>.
	/// </summary>
	public class WhiteboardCanvas: WhiteboardAtom, IWhiteboardGestureHandler
	{
		/// <summary>
		/// Static, so every canvas shares one mapping that pairs the canvas's WhiteboardTool with
		/// the editor's WhiteboardTool.
		/// </summary>
		private static readonly SimpleOneWayBindingDescription<WhiteboardCanvas, IWhiteboardEditor> _bindingDescription =
			new SimpleOneWayBindingDescription<WhiteboardCanvas, IWhiteboardEditor>
			{
				{ wc => wc.WhiteboardTool, we => we.WhiteboardTool }
			};

		private readonly SimpleOneWayBindingContext<WhiteboardCanvas, IWhiteboardEditor> _bindingContext;
		private readonly WhiteboardDoodle _doodle;
		private readonly WhiteboardImageContainer _imageContainer;
		private readonly WhiteboardSelection _selection;
		private readonly Whiteboard _whiteboard;

		private WhiteboardTool _whiteboardTool;

		public WhiteboardCanvas(IWhiteboardEditor editor, Whiteboard whiteboard, string buttonFontFamily)
			: base(editor)
		{
			_whiteboard = whiteboard;
			// Children are added as image container, doodle, then selection, so Draw paints images
			// under doodles with the selection on top, and HitTest, which walks children from last
			// to first, reaches the selection first.
			_imageContainer = new WhiteboardImageContainer(editor, whiteboard);
			AddChild(_imageContainer);
			_doodle = new WhiteboardDoodle(editor, whiteboard);
			AddChild(_doodle);
			var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage("whiteboard_delete.emf");
			_selection = new WhiteboardSelection(editor, image, buttonFontFamily);
			_selection.SelectionUpdated += OnSelectionUpdated;
			_selection.SelectionDeleted += OnSelectionDeleted;
			AddChild(_selection);

			_bindingContext = new SimpleOneWayBindingContext<WhiteboardCanvas, IWhiteboardEditor>(this, editor,
				_bindingDescription, true);
		}

		public WhiteboardTool WhiteboardTool
		{
			get
			{
				return _whiteboardTool;
			}
			set
			{
				// Image editing ends only when the tool leaves Image; setting Image again while
				// already on Image does not end it.
				if (_whiteboardTool == WhiteboardTool.Image && value != WhiteboardTool.Image)
				{
					_imageContainer.EndEditing();
				}
				_whiteboardTool = value;
				// Unlike ImageTool, this setter raises the notification even when the value is
				// unchanged.
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(WhiteboardTool)));
				// Only the layer matching the tool receives hits; the other returns null from
				// HitTest. For any tool other than Doodle or Image, neither layer does.
				_doodle.HitTestVisible = _whiteboardTool == WhiteboardTool.Doodle;
				_imageContainer.HitTestVisible = _whiteboardTool == WhiteboardTool.Image;
			}
		}

		public ImageTool ImageTool
		{
			get { return _imageContainer.ImageTool; }
			set
			{
				if (ImageTool == value) return;
				_imageContainer.ImageTool = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(ImageTool)));
			}
		}

		public void OnGestureBegan()
		{
			_selection.OnGestureBegan();
		}

		public void OnGestureTranslate(SKPoint translationInView)
		{
			// Goes through the canvas's screen transform. With scale 2 and bounds at the origin,
			// view point (10,5) becomes (20,10).
			var ptInAtom = MapAtomPointToScreenSpace(this, translationInView);
			_selection.OnGestureTranslate(ptInAtom);
		}

		public void OnGestureScale(SKPoint scaleInView, SKPoint centroidPtInView)
		{
			var ptInAtom = MapAtomPointToScreenSpace(this, centroidPtInView);
			_selection.OnGestureScale(scaleInView, ptInAtom);
		}

		public void OnGestureRotate(float angle)
		{
			_selection.OnGestureRotate(angle);
		}

		public void OnGestureEnded()
		{
			_selection.OnGestureEnded();
		}

		public void HandleViewInput(InputType type, SKPoint ptInView)
		{
			var inAtom = MapAtomPointToScreenSpace(this, ptInView);

			WhiteboardAtom hitAtom;
			// A capturing atom gets all input, even outside its bounds. If Capture is not a
			// WhiteboardAtom, the cast yields null and the input is dropped.
			if (WhiteboardEditor.Capture != null)
			{
				hitAtom = WhiteboardEditor.Capture as WhiteboardAtom;
			}
			else
			{
				hitAtom = HitTest(inAtom);
			}

			if (hitAtom == null) return;

			// Input handlers always receive coordinates in the hit atom's own local space.
			var inHitAtom = MapScreenPointToAtomSpace(hitAtom, inAtom);
			hitAtom.Input(type, inHitAtom);
		}

		/// <summary>
		/// Resizes the canvas in intrinsic size.
		/// </summary>
		public void OnSurfaceResize(int newWidth, int newHeight, float newScale)
		{
			var prevSize = GetSize();
			var prevScale = GetScale();

			// Returns early when the size and the uniform scale are both unchanged, so nothing is
			// recomputed or notified.
			if (prevSize.Equals(new SKSize(newWidth, newHeight)) && prevScale.Equals(new SKPoint(newScale, newScale))) return;

			// Bounds and scale are applied under one pending layout, so the transform is rebuilt
			// once and not twice.
			PendLayout(() =>
			{
				SetBounds(new SKRect(0, 0, newWidth, newHeight));
				SetScale(new SKPoint(newScale, newScale));
			});
		}

		public void AddImage(IBritezaImage image)
		{
			_imageContainer.AddImage(image);
		}

		public void EditImages()
		{
			_imageContainer.EditImages();
		}

		public void ClearDoodles()
		{
			// Each stored path is removed before the collection is cleared, and the doodle layer's
			// drawn content is cleared as well.
			foreach (var whiteboardPath in _whiteboard.DoodlePaths)
			{
				whiteboardPath.Remove();
			}
			_doodle.Clear();
			_whiteboard.DoodlePaths.Clear();
		}

		/// <summary>
		/// Invokes event on container chain
		/// </summary>
		public void Invalidate(Action postInvalidateAction = null)
		{
			// With no subscriber, nothing happens and postInvalidateAction is not run.
			DoInvalidate?.Invoke(postInvalidateAction);
		}

		public event InvalidateEventHandler DoInvalidate;
		
		public SKBitmap GetDoodleSnapshot()
		{
			return _doodle.GetDoodleSnapshot();
		}

		public SKBitmap GetImagesSnapshot()
		{
			return _imageContainer.GetImagesSnapshot();
		}

		public void SetSelection(WhiteboardAtom atom)
		{
			// Compares by UniqueId, so only an attempt to select the selection overlay itself is
			// ignored.
			if (_selection.Equals(atom)) return;
			_selection.Atom = atom;
			// Bring selected item to top so it renders above the other children
			BringChildToTop(atom);
		}

		public void ClearSelection()
		{
			_selection.Atom = null;
		}

		public void UpdateSelection()
		{
			_selection.Update();
		}

		protected override void OnUpdateTransform(TransformTarget target)
		{
			base.OnUpdateTransform(target);
			// Reacts only to the canvas's own changes; the doodle and image layers get the same
			// bounds as the canvas.
			if (target != TransformTarget.Self) return;
			var bounds = GetBounds();
			_doodle.SetBounds(bounds);
			_imageContainer.SetBounds(bounds);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Removes handlers added in the constructor; the base call then disposes all
				// children, the selection included.
				_selection.SelectionUpdated -= OnSelectionUpdated;
				_selection.SelectionDeleted -= OnSelectionDeleted;
			}
			base.Dispose(disposing);
		}

		private void OnSelectionUpdated(object sender, EventArgs e)
		{
			// Only image atoms are normalized and saved; other selections are ignored here.
			if (!(_selection.Atom is WhiteboardImageAtom imageAtom)) return;

			_imageContainer.NormalizeAndSaveImageAtom(imageAtom);
			WhiteboardEditor.OnCurrentWhiteboardUpdated();
		}

		private void OnSelectionDeleted(object sender, EventArgs e)
		{
			// The sender must be the WhiteboardImage model. It is removed from the whiteboard and,
			// if images remain, image editing starts again.
			var whiteboardImage = sender as WhiteboardImage;
			if (whiteboardImage == null) return;

			_whiteboard.Images.Remove(whiteboardImage);
			whiteboardImage.Remove();
			if (_whiteboard.Images.Any())
			{
				_imageContainer.EditImages();
			}
		}

		/// <summary>
		/// Produces a snapshot of the whiteboard in the given image format.
		/// </summary>
		/// <param name="format">The encoding of the generated image.</param>
		/// <param name="thumbSize">
		///   Dimensions of the generated bitmap. Aspect ratio does not have to preserved.
		///   If <see langword="null" />, the size of the whiteboard canvas is used.
		/// </param>
		public IBritezaImage GetSnapshot(SnapshotImageFormat format, SKSizeI? thumbSize = null)
		{
			var canvasSize = GetSize().ToSizeI();
			if (canvasSize == null)
				return null;

			// Without thumbSize the output matches the canvas; otherwise both layers are stretched
			// to fit.
			var outputSize = thumbSize ?? canvasSize;

			// Resize and compress source
			var resizedBitmap = new SKBitmap(outputSize.Width, outputSize.Height, false);
			var canvas = new SKCanvas(resizedBitmap);
			// A white fill, so transparent areas come out white in every format.
			canvas.Clear(SKColors.White);

			var paint = new SKPaint();
			paint.FilterQuality = SKFilterQuality.High;
			paint.IsAntialias = true;

			var outRect = new SKRect(0,0, outputSize.Width, outputSize.Height);

			// Images are drawn first and doodles over them, each scaled from its full bitmap size
			// into outRect.
			var imageSnapshot = GetImagesSnapshot();
			if (imageSnapshot != null)
			{
				canvas.DrawBitmap(imageSnapshot, new SKRect(0, 0, imageSnapshot.Width, imageSnapshot.Height), outRect, paint);
			}

			var doodleSnapshot = GetDoodleSnapshot();
			if (doodleSnapshot != null)
			{
				canvas.DrawBitmap(doodleSnapshot, new SKRect(0, 0, doodleSnapshot.Width, doodleSnapshot.Height), outRect, paint);
			}

			canvas.Dispose();
			paint.Dispose();
			imageSnapshot?.Dispose();
			doodleSnapshot?.Dispose();

			var image = SKImage.FromBitmap(resizedBitmap);
			resizedBitmap.Dispose();

			if (image == null)
				return null;

			// Any format value outside the three cases encodes as JPEG.
			var imageFormat = SKEncodedImageFormat.Jpeg;

			switch (format)
			{
				case SnapshotImageFormat.Bmp:
					imageFormat = SKEncodedImageFormat.Bmp;
					break;
				case SnapshotImageFormat.Png:
					imageFormat = SKEncodedImageFormat.Png;
					break;
				case SnapshotImageFormat.Jpeg:
					imageFormat = SKEncodedImageFormat.Jpeg;
					break;
			}

			var data = image.Encode(imageFormat, 100);
			image.Dispose();

			if (data == null)
				return null;

			// The encoded bytes are copied into the UserImage before data is disposed.
			using (data)
				return new UserImage(data.ToArray());
		}
	}
}
