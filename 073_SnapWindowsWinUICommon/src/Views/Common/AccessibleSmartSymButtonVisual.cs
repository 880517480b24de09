/*
 * Draws an accessible button as a tree of composition visuals: a container holds a shaped button
 * visual (round rect or folder), and the button visual holds a text/image symbol visual and an
 * optional dimming overlay. The class answers layout questions for the symbol visual through
 * ISmartSymLayoutProperties, and each layout setter invalidates that visual so it lays out again.
 * Frame changes resize the children in local coordinates, while visibility, highlight and access
 * highlight/sharpen settings drive opacity, overlays and scale animations. Changing the style
 * rebuilds the button visual and moves the symbol and dimming visuals into the new one.
 */
using System;
using Microsoft.UI.Composition;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using System.Numerics;
using Briteza.Access;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Common
{
	/// <summary>
	/// Owns every visual it creates and releases them in Dispose, so MainVisual must not be used
	/// after disposal.
	/// </summary>
	public class AccessibleSmartSymButtonVisual : ISmartSymLayoutProperties, IDisposable
	{
		/// <summary>
		/// Default fraction by which each axis shrinks while Highlighted; 0.1 gives a scale of 0.9.
		/// </summary>
		public const float DefaultHighlightRatio = 0.1f;

		protected readonly ICompositionFactory _composition;

		/// <summary>
		/// The button visibility state
		/// </summary>
		protected ButtonVisibilityState _buttonVisibilityState;

		/// <summary>
		/// The button style
		/// </summary>
		protected ButtonStyle _buttonStyle;

		/// <summary>
		/// The button visual (radius, color, border...)
		/// </summary>
		protected CompositionShapeVisual _buttonVisual;

		/// <summary>
		/// The main visual (container for all others)
		/// </summary>
		protected ContainerVisual _containerVisual;

		/// <summary>
		/// The optional dimming visual (optionally created, only used for some <see cref="ButtonVisibilityState"/> values)
		/// </summary>
		protected CompositionShapeVisual _dimmingVisual;

		/// <summary>
		/// The frame
		/// </summary>
		protected BritezaRect _frame;

		/// <summary>
		/// The highlighted
		/// </summary>
		protected bool _highlighted;

		/// <summary>
		/// The smart sym max size
		/// </summary>
		protected BritezaSize? _maxSmartSymSize = null;

		/// <summary>
		/// The smart sym visual
		/// </summary>
		protected SmartSymVisual _smartSymVisual;

		/// <summary>
		/// The x highlight scale
		/// </summary>
		protected float _xHighlightScale;

		/// <summary>
		/// The y highlight scale
		/// </summary>
		protected float _yHighlightScale;

		#region access highlight and sharpen

		protected SnapHighlightInfo _accessHighlightInfo;
		protected CompositionShapeVisual _accessHighlightVisual;
		private ContainerVisual _selectionSharpenVisual;
		protected ContainerVisual _sharpenVisual;

		#endregion access highlight and sharpen

		#region ISmartSymLayout Attributes

		private BritezaHorizontalAlignment _horizontalAlignment = BritezaHorizontalAlignment.Center;
		private float _imagePadding;
		private float _imageRatio = 0.5f;
		private RelativeElementPlacement _relativeElementPlacement = RelativeElementPlacement.NearBorder;
		private SmartSymLayout _smartSymLayout;
		private float _spacing = -1;
		private BritezaVerticalAlignment _verticalAlignment = BritezaVerticalAlignment.Center;

		#region implement smartSym layout

		/// <summary>
		/// Whitespace-only text counts as no text for layout.
		/// </summary>
		bool ISmartSymLayoutProperties.HasText => !string.IsNullOrWhiteSpace(Text);

		bool ISmartSymLayoutProperties.HasImage => Image != null;

		public BritezaColor TextColor
		{
			get => _smartSymVisual.TextColor;
			set => _smartSymVisual.TextColor = value;
		}

		public BritezaFontStyle FontStyle
		{
			get => _smartSymVisual.FontStyle;
			set => _smartSymVisual.FontStyle = value;
		}

		public string FontKey
		{
			get => _smartSymVisual.FontFamily;
			set => _smartSymVisual.FontFamily = value;
		}

		public float FontPointSize
		{
			get => _smartSymVisual.FontSize;
			set => _smartSymVisual.FontSize = value;
		}

		public bool GrammarIsRightToLeft
		{
			get => _smartSymVisual.GrammarIsRightToLeft;
			set => _smartSymVisual.GrammarIsRightToLeft = value;
		}

		public BritezaHorizontalAlignment HorizontalAlignment
		{
			get => _horizontalAlignment;
			set
			{
				_horizontalAlignment = value;
				// Alignment and layout fields live here rather than in the symbol visual, so each
				// setter invalidates that visual to make it read the new value on its next layout.
				_smartSymVisual.Invalidate();
			}
		}

		public BritezaVerticalAlignment VerticalAlignment
		{
			get => _verticalAlignment;
			set
			{
				_verticalAlignment = value;
				_smartSymVisual.Invalidate();
			}
		}

		public SmartSymLayout SmartSymLayout
		{
			get => _smartSymLayout;
			set
			{
				_smartSymLayout = value;
				_smartSymVisual.Invalidate();
			}
		}

		public RelativeElementPlacement RelativeElementPlacement
		{
			get => _relativeElementPlacement;
			set
			{
				_relativeElementPlacement = value;
				_smartSymVisual.Invalidate();
			}
		}

		public float Spacing
		{
			get => _spacing;
			set
			{
				_spacing = value;
				_smartSymVisual.Invalidate();
			}
		}

		public float ImageRatio
		{
			get => _imageRatio;
			set
			{
				_imageRatio = value;
				_smartSymVisual.Invalidate();
			}
		}

		public float ImagePadding
		{
			get => _imagePadding;
			set
			{
				_imagePadding = value;
				_smartSymVisual.Invalidate();
			}
		}

		/// <summary>
		/// Text, image and font values are stored by the symbol visual itself, so these pass
		/// straight through without an explicit invalidate here.
		/// </summary>
		public string Text
		{
			get => _smartSymVisual.Text;
			set => _smartSymVisual.Text = value;
		}

		public IBritezaImage Image
		{
			get => _smartSymVisual.Image;
			set => _smartSymVisual.Image = value;
		}

		#endregion implement smartSym layout

		#endregion ISmartSymLayout Attributes

		#region Constructors

		public AccessibleSmartSymButtonVisual(ICompositionFactory composition,
											IAccessZoomHandler accessZoomHandler = null,
											BritezaRect frame = default,
											float cornerRadius = 0,
											BritezaColor backgroundColor = null,
											ButtonStyle style = ButtonStyle.Standard,
											float borderWidth = 0,
											BritezaColor borderColor = null,
											float xHighlightScale = DefaultHighlightRatio,
											float yHighlightScale = DefaultHighlightRatio)
		{
			_composition = composition;
			_buttonStyle = style;

			// A stub handler that never zooms is used when none is supplied, so the access
			// highlight code always gets a non-null handler.
			AccessZoomHandler = accessZoomHandler ?? new StubAccessZoomHandler();

			_xHighlightScale = xHighlightScale;
			_yHighlightScale = yHighlightScale;

			_containerVisual = _composition.Compositor.CreateContainerVisual();
			// Child visuals use local coordinates with origin (0,0); only the container is
			// positioned in the parent.
			var localFrame = new BritezaRect(0, 0, frame.Width, frame.Height);
			_buttonVisual = CreateButtonVisual(_composition, _containerVisual, style, localFrame, cornerRadius, backgroundColor, borderWidth, borderColor);
			// The symbol visual gets this object as its layout properties source and is sized from
			// the button's client rect, capped by MaxSmartSymSize.
			_smartSymVisual = new SmartSymVisual(composition, this)
			{
				Frame = GetSmartSymRect()
			};
			_buttonVisual.Visual.Children.InsertAtTop(_smartSymVisual.Visual);

			// Created while _frame is still the default size; the Frame assignment below sees a
			// size change and resizes it along with the other children.
			_accessHighlightVisual = FactoryShapeVisual(_composition, style, new BritezaRect(0, 0, _frame.Width, _frame.Height), CornerRadius, BritezaColors.Clear, 0, BritezaColors.Clear);

			// Assigning through the property positions the container and sizes all children in one
			// place.
			Frame = frame;
		}

		#endregion Constructors

		#region Properties

		public Visual MainVisual => _containerVisual;

		/// <summary>
		/// Geometric rectangle in the parent's coordinate system of this button
		/// </summary>
		public BritezaRect Frame
		{
			get => _frame;
			set
			{
				if (value.IsEmpty)
				{
					_frame = new BritezaRect(value.Left, value.Top, 1, 1);
				}

				// A move that keeps the size only repositions the container; the children are
				// relative to it and are resized only when width or height differ.
				if (!_frame.Equals(value))
				{
					var originalSize = new BritezaSize(_frame.Width, _frame.Height);
					_frame = value;

					_containerVisual?.SetFrame(_frame);

					if (!_frame.Size.Equals(originalSize))
					{
						var localFrame = new BritezaRect(0, 0, _frame.Width, _frame.Height);

						// Null checks cover visuals that are created lazily (dimming) or released
						// by Dispose.
						if (_buttonVisual != null)
						{
							_buttonVisual.Frame = localFrame;
						}

						if (_accessHighlightVisual != null)
						{
							_accessHighlightVisual.Frame = localFrame;
						}

						if (_smartSymVisual != null)
						{
							_smartSymVisual.Frame = GetSmartSymRect();
						}

						if (_dimmingVisual != null)
						{
							_dimmingVisual.Frame = localFrame;
						}
					}
				}
			}
		}

		public IAccessZoomHandler AccessZoomHandler { get; set; }

		/// <summary>
		/// Gets or sets the corner radius.
		/// </summary>
		/// <value>
		/// The corner radius.
		/// </value>
		public float CornerRadius
		{
			get => _buttonVisual.CornerRadius;
			set => _buttonVisual.CornerRadius = value;
		}

		public BritezaColor BackgroundColor
		{
			get => _buttonVisual.BackgroundColor;
			set => _buttonVisual.BackgroundColor = value;
		}

		public float BorderWidth
		{
			get => _buttonVisual.BorderWidth;
			set => _buttonVisual.BorderWidth = value;
		}

		public BritezaColor BorderColor
		{
			get => _buttonVisual.BorderColor;
			set => _buttonVisual.BorderColor = value;
		}

		public ButtonStyle ButtonStyle
		{
			get => _buttonStyle;
			set
			{
				if (_buttonStyle == value)
				{
					return;
				}

				_buttonStyle = value;

				//recreate
				var localFrame = new BritezaRect(0, 0, _frame.Width, _frame.Height);
				// The arguments read the current _buttonVisual before the field is replaced, so
				// corner radius, colors and border carry over to the new style, and so does the
				// opacity of the visibility state.
				var oldButtonVisual = _buttonVisual;
				_buttonVisual = CreateButtonVisual(_composition, _containerVisual, _buttonStyle, localFrame, CornerRadius, BackgroundColor, BorderWidth, BorderColor);
				_buttonVisual.Visual.Opacity = oldButtonVisual.Visual.Opacity;
				// The dimming overlay is rebuilt so its shape follows the new style, then
				// UpdateZOrder moves the symbol and dimming visuals into the new button visual
				// before the old one is removed from the container and disposed.
				RecreateDimmingVisual();
				UpdateZOrder();
				_containerVisual.Children.Remove(oldButtonVisual.Visual);
				oldButtonVisual.Dispose();
			}
		}

		/// <summary>
		/// Fraction of width removed while highlighted; values outside 0 to 1 are ignored and the
		/// previous value stays.
		/// </summary>
		public float XHighlightScale
		{
			get => _xHighlightScale;
			set
			{
				if (value >= 0 && value <= 1)
				{
					_xHighlightScale = value;
				}
			}
		}

		public float YHighlightScale
		{
			get => _yHighlightScale;
			set
			{
				if (value >= 0 && value <= 1)
				{
					_yHighlightScale = value;
				}
			}
		}

		public bool Highlighted
		{
			get => _highlighted;
			set
			{
				if (_highlighted == value)
				{
					return;
				}

				_highlighted = value;
				if (_highlighted)
				{
					// The container shrinks by the two fractions, and the symbol gets a
					// counter-scale so it ends up scaled evenly by the smaller factor. Example: X
					// 0.1 and Y 0.2 give container scale (0.9, 0.8) and symbol scale (0.8/0.9, 1),
					// so the symbol shows at 0.8 on both axes and keeps its aspect ratio.
					var xHighlightScale = 1f - XHighlightScale;
					var yHighlightScale = 1f - YHighlightScale;
					var smartSymScale = (xHighlightScale < yHighlightScale) ? xHighlightScale : yHighlightScale;
					MainVisual.StartAnimation(nameof(MainVisual.Scale), FactoryScaleAnimation(xHighlightScale, yHighlightScale));
					_smartSymVisual?.Visual.StartAnimation(nameof(MainVisual.Scale), FactoryScaleAnimation(smartSymScale / xHighlightScale, smartSymScale / yHighlightScale));
				}
				else
				{
					// One animation object drives both visuals back to full size.
					var scale = FactoryScaleAnimation(1, 1);
					MainVisual.StartAnimation(nameof(MainVisual.Scale), scale);
					_smartSymVisual?.Visual.StartAnimation(nameof(MainVisual.Scale), scale);
				}
			}
		}

		public ButtonVisibilityState ButtonVisibilityState
		{
			get => _buttonVisibilityState;
			set
			{
				if (_buttonVisibilityState == value)
				{
					return;
				}

				_buttonVisibilityState = value;
				OnButtonVisibilityStateChanged();
			}
		}

		/// <summary>
		/// Visible maps to 1 and Dimmed to 0.5; every other state hides the button visual with 0.
		/// </summary>
		private float Opacity =>
		_buttonVisibilityState switch
		{
			ButtonVisibilityState.Visible => 1,
			ButtonVisibilityState.Dimmed => 0.5f,
			_ => 0f
		};

		/// <summary>
		/// Every assignment, even of an equal value, reapplies the highlight and then the sharpen
		/// visual.
		/// </summary>
		public SnapHighlightInfo AccessHighlightInfo
		{
			get => _accessHighlightInfo;
			set
			{
				var oldValue = _accessHighlightInfo;
				var newValue = value;
				_accessHighlightInfo = newValue;
				PerformAccessHighlight(oldValue, newValue);
				PerformAccessSharpen(oldValue, newValue);
			}
		}

		/// <summary>
		/// The selection sharpen visual is created in the container on first use and reused
		/// afterwards; the outline thickness is derived from the current frame size.
		/// </summary>
		public void PerformAccessSelectionSharpen(BritezaColor color)
		{
			if (_selectionSharpenVisual == null)
			{
				_selectionSharpenVisual = AccessHighlightHelper.CreateSelectionSharpenVisual(_containerVisual);
			}

			var outlineThickness = GridLayoutValues.ComputeOutlineThickness(Frame.Size);
			AccessHighlightHelper.SelectionSharpen(_selectionSharpenVisual,
												   new BritezaRect(0, 0, Frame.Width, Frame.Height),
												   CornerRadius,
												   outlineThickness,
												   color.ToWColor());
		}

		/// <summary>
		/// Gets or sets the maximum size of the smart sym.
		/// </summary>
		/// <value>
		/// The maximum size of the smart sym.
		/// </value>
		public virtual BritezaSize? MaxSmartSymSize
		{
			get => _maxSmartSymSize;
			// Setting null removes the cap; either way the symbol frame is recomputed at once.
			set
			{
				_maxSmartSymSize = value;
				_smartSymVisual.Frame = GetSmartSymRect();
			}
		}

		#endregion Properties

		#region Methods

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose resources consumed by this object
		/// </summary>
		/// <param name="disposing">If true, will also dispose disposable members of this class</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_smartSymVisual?.Dispose();
				_smartSymVisual = null;

				_buttonVisual?.Dispose();
				_buttonVisual = null;

				// The sharpen visuals are handed to the helper for teardown before the container
				// that holds them is disposed.
				AccessHighlightHelper.DestroySharpen(_sharpenVisual);
				_sharpenVisual = null;

				AccessHighlightHelper.DestroySharpen(_selectionSharpenVisual);
				_selectionSharpenVisual = null;

				_containerVisual?.Dispose();
				_containerVisual = null;
			}
		}

		/// <summary>
		/// Starts from the button's client rect and, for each axis larger than MaxSmartSymSize,
		/// shrinks that axis and centers it. Example: client rect (0,0,100,60) with max (40,80)
		/// gives (30,0,40,60); the height stays because 60 is below 80.
		/// </summary>
		private BritezaRect GetSmartSymRect()
		{
			var rect = _buttonVisual.ClientRect;
			if (_maxSmartSymSize != null)
			{
				var x = rect.Left;
				var y = rect.Top;
				var width = rect.Width;
				var height = rect.Height;
				if (width > _maxSmartSymSize.Value.Width)
				{
					width = _maxSmartSymSize.Value.Width;
					x = rect.Left + (rect.Width - width) / 2;
				}
				if (height > _maxSmartSymSize.Value.Height)
				{
					height = _maxSmartSymSize.Value.Height;
					y = rect.Top + (rect.Height - height) / 2;
				}
				rect = new BritezaRect(x, y, width, height);
			}
			return rect;
		}

		/// <summary>
		/// Opacity applies only to the button visual and its children; the dimming overlay is shown
		/// for Dimmed, hidden for Visible and left as it is for any other state.
		/// </summary>
		protected virtual void OnButtonVisibilityStateChanged()
		{
			//update button visual opacity
			_buttonVisual.Visual.Opacity = Opacity;

			if (_buttonVisibilityState == ButtonVisibilityState.Dimmed)
			{
				//make sure dimming visual is created
				MaybeCreateDimmingVisual();

				//dimmed
				_dimmingVisual.Visual.IsVisible = true;
			}
			else if (_buttonVisibilityState == ButtonVisibilityState.Visible)
			{
				//update dimming visual
				if (_dimmingVisual != null)
				{
					_dimmingVisual.Visual.IsVisible = false;
				}
			}
		}

		/// <summary>
		/// Creates the overlay only once and only while Dimmed, then reorders children so it lies
		/// above the symbol.
		/// </summary>
		private void MaybeCreateDimmingVisual()
		{
			if (_dimmingVisual != null)
			{
				return;
			}

			if (_buttonVisibilityState != ButtonVisibilityState.Dimmed)
			{
				return;
			}

			_dimmingVisual = FactoryShapeVisual(_composition, _buttonStyle, new BritezaRect(0, 0, _frame.Width, _frame.Height),
												CornerRadius,
												BritezaColors.DimmedButtonOverlay,
												0, BritezaColors.Clear);
			UpdateZOrder();
		}

		private void RecreateDimmingVisual()
		{
			_dimmingVisual?.Dispose();
			_dimmingVisual = null;

			MaybeCreateDimmingVisual();
		}

		/// <summary>
		/// Detaches the symbol and dimming visuals from whatever parent they have and inserts them
		/// on top of the current button visual, symbol first, so the dimming overlay always covers
		/// the symbol.
		/// </summary>
		private void UpdateZOrder()
		{
			_smartSymVisual?.Visual?.Parent?.Children.Remove(_smartSymVisual?.Visual);
			_dimmingVisual?.Visual?.Parent?.Children.Remove(_dimmingVisual?.Visual);
			if (_smartSymVisual != null)
			{
				_buttonVisual.Visual.Children.InsertAtTop(_smartSymVisual.Visual);
			}
			if (_dimmingVisual != null)
			{
				_buttonVisual.Visual.Children.InsertAtTop(_dimmingVisual.Visual);
			}
		}

		private void PerformAccessHighlight(SnapHighlightInfo oldValue, SnapHighlightInfo newValue)
		{
			// The Multilight flag alone drives the scale-down animation; the helper then draws the
			// access highlight with the style taken from this button's shape and colors.
			Highlighted = newValue.Options.HasFlag(HighlightOptions.Multilight);

			AccessHighlightHelper.DoAccessHighlight(newValue, AccessZoomHandler, _accessHighlightVisual, _containerVisual, GetAccessHighlightStyle());
		}

		private AccessHighlightStyle GetAccessHighlightStyle()
		{
			var outlineThickness = GridLayoutValues.ComputeOutlineThickness(Frame.Size);
			var targetParentFillColor = BritezaColors.Clear;

			return new AccessHighlightStyle
			{
				OutlineThickness = outlineThickness,
				TargetCornerRadius = CornerRadius,
				TargetFillColor = BackgroundColor,
				TargetParentFillColor = targetParentFillColor,
				TargetBorderColor = BorderColor,
				TargetBorderThickness = BorderWidth,
			};
		}

		/// <summary>
		/// The sharpen visual is created lazily in the container and reused; its rect always covers
		/// the whole local frame.
		/// </summary>
		private void PerformAccessSharpen(SnapHighlightInfo oldValue, SnapHighlightInfo newValue)
		{
			var sharpen = newValue.Sharpen;
			if (_sharpenVisual == null)
			{
				_sharpenVisual = AccessHighlightHelper.CreateSharpenVisual(_containerVisual);
			}

			AccessHighlightHelper.Sharpen(_sharpenVisual,
										  sharpen,
										  new BritezaRect(0, 0, Frame.Width, Frame.Height),
										  newValue.Color.ToWColor());
		}

		#endregion Methods

		#region Shape-Specific Implementations For Base Drawable

		private static CompositionShapeVisual CreateButtonVisual(ICompositionFactory composition, ContainerVisual parent, ButtonStyle buttonStyle, BritezaRect localFrame,
																	float cornerRadius,
																	BritezaColor backgroundColor, float borderWidth, BritezaColor borderColor)
		{
			var buttonVisual = FactoryShapeVisual(composition, buttonStyle, localFrame, cornerRadius, backgroundColor, borderWidth, borderColor);
			// Inserted at the bottom, so the button shape sits beneath any other children of the
			// container.
			parent.Children.InsertAtBottom(buttonVisual.Visual);

			return buttonVisual;
		}

		/// <summary>
		/// Standard and any unlisted style give a round rect; only Folder gives the folder shape.
		/// </summary>
		private static CompositionShapeVisual FactoryShapeVisual(ICompositionFactory composition, ButtonStyle buttonStyle, BritezaRect frame, float cornerRadius,
			BritezaColor backgroundColor, float borderWidth, BritezaColor borderColor)
		{
			switch (buttonStyle)
			{
				case ButtonStyle.Standard:
				default:
					return new CompositionRoundRectVisual(composition, frame, cornerRadius, backgroundColor, borderWidth, borderColor);
				case ButtonStyle.Folder:
					return new CompositionFolderVisual(composition, frame, cornerRadius, backgroundColor, borderWidth, borderColor);
			}
		}

		/// <summary>
		/// A single keyframe at progress 1 makes the animation run linearly from the visual's
		/// current scale to the target over 100 ms, with Z kept at 1.
		/// </summary>
		private CompositionAnimation FactoryScaleAnimation(float xScale, float yScale)
		{
			var animation = _composition.Compositor.CreateVector3KeyFrameAnimation();
			animation.InsertKeyFrame(1, new Vector3(xScale, yScale, 1), _composition.Compositor.CreateLinearEasingFunction());
			animation.Duration = TimeSpan.FromMilliseconds(100);
			return animation;
		}

		#endregion Shape-Specific Implementations For Base Drawable

		#region Utility Classes

		/// <summary>
		/// Reports that zoom is never possible and does nothing on start or cancel.
		/// </summary>
		private class StubAccessZoomHandler : IAccessZoomHandler
		{
			public bool CanAccessZoom(Visual visual)
			{
				return false;
			}

			public void StartZoom(Visual visual, global::Windows.UI.Color? bgColor)
			{
			}

			public void CancelZoom(Visual visual)
			{
			}
		}

		#endregion Utility Classes
	}
}
