/*
 * Renders one grid button as a tree of composition visuals and keeps that tree in step with its
 * view model. A static one-way binding table pushes view-model values into private properties;
 * each setter stores the value and, once the view has rendered, updates or rebuilds only the
 * visual that value affects. Building runs in two passes: first a container holding the backdrop
 * shape and an optional dimming overlay, then the symbol, indicator images, usage-count badges,
 * corner tab and symbol-id label. UpdateZOrder re-stacks these whenever one is created, layout
 * reframes them all from Bounds, and disposal releases each visual and the binding context.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Numerics;
using System.Threading.Tasks;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.DataStructures;
using Windows.Foundation;
using Colors = Microsoft.UI.Colors;
using UIElement = Microsoft.UI.Xaml.UIElement;
using CompositionObject = Microsoft.UI.Composition.CompositionObject;
using ISmartSymLayoutProperties = Snap.Core.Common.ISmartSymLayoutProperties;
using Button = Snap.Core.EntityModel.Button;
using Snap.Core.DataModel.Impl;

namespace Snap.Windows.WinUI.Common.Views.Content
{
	public class ButtonElementView : ButtonViewBase<ButtonElementViewModel, Button>, ISmartSymLayoutProperties
	{
		
		/// <summary>
		/// Pairs each view property with the view-model property it mirrors. The context built in
		/// OnInitializeBindings reads this table, so a view property left out never receives
		/// view-model changes. Several names differ between the two sides: TextColor reads
		/// LabelColor, Text reads Label, ShowUsageCount reads PageSetShowUsageCount, and
		/// CornerTabColor reads PageSetLinkIndicatorCornerTabColor.
		/// </summary>
		static readonly SimpleOneWayBindingDescription<ButtonElementView, ButtonElementViewModel>	BindingDescription	= new
			SimpleOneWayBindingDescription<ButtonElementView, ButtonElementViewModel>()
			{
				{ v => v.BackgroundColor, vm => vm.BackgroundColor },
				{ v => v.BorderColor, vm => vm.BorderColor },
				{ v => v.TextColor, vm => vm.LabelColor },
				{ v => v.BorderThickness, vm => vm.BorderThickness },
				{ v => v.FontKey, vm => vm.FontKey },
				{ v => v.FontRatio, vm => vm.FontRatio },
				{ v => v.FontStyle, vm => vm.FontStyle },
				{ v => v.SmartSymLayout, vm => vm.SmartSymLayout },
				{ v => v.GrammarIsRightToLeft, vm => vm.GrammarIsRightToLeft },
				{ v => v.IndicatorImage, vm => vm.IndicatorImage },
				{ v => v.ModeStateIndicatorImage, vm => vm.ModeStateIndicatorImage },
				{ v => v.ButtonVisibilityState, vm => vm.ButtonVisibilityState },
				{ v => v.ShowUsageCount, vm => vm.PageSetShowUsageCount },
				{ v => v.ShowModelingUsageCount, vm => vm.PageSetShowModelingUsageCount },
				{ v => v.CanShowUsageCount, vm => vm.CanShowUsageCount },
				{ v => v.UsageCount, vm => vm.UsageCount },
				{ v => v.Text, vm => vm.Label },
				{ v => v.Image, vm => vm.Image },
				{ v => v.ButtonStyle, vm => vm.ButtonStyle },
				{ v => v.HasCornerTab, vm => vm.HasCornerTab },
				{ v => v.CornerTabColor, vm => vm.PageSetLinkIndicatorCornerTabColor },
				{ v => v.IsSymbolIdVisible, vm => vm.IsSymbolIdVisible }
			};
		/// <summary>
		/// Rounded-rect or folder shape that sits at the bottom of _contents. CalcSmartSymFrame
		/// reads its ClientRect, so it must exist before the symbol visual is framed.
		/// </summary>
		private ICompositionShapeVisual		_backdropVisual;
		
		/// <summary>
		/// Rebuilt by OnInitializeBindings and disposed in Dispose, after which view-model changes
		/// stop reaching this view.
		/// </summary>
		private SimpleOneWayBindingContext<ButtonElementView, ButtonElementViewModel>	_bindingContext;
		private BritezaColor														_borderColor;
		private float															_borderThickness;
		private ButtonStyle														_buttonStyle;
		private ButtonUsageCountsVisual											_buttonUsageCountVisual;
		private ButtonVisibilityState											_buttonVisibilityState;
		private bool															_canShowUsageCount;
		/// <summary>
		/// Container inserted at the bottom of Root. Its opacity carries the visibility state, so
		/// every visual inside it fades together; the mode-state indicator is placed in Root
		/// instead and is not faded.
		/// </summary>
		private ContainerVisual													_contents;
		private BritezaColor														_cornerTabColor;
		
		private GeometricPathVisual												_cornerTabVisual;
		private ICompositionShapeVisual											_dimmingVisual;
		private string															_fontKey;
		private float															_fontRatio;
		private BritezaFontStyle													_fontStyle;
		private bool															_grammarIsRightToLeft;
		private bool															_hasCornerTab;
		private IBritezaImage														_image;
		private IBritezaImage														_indicatorImage;
		private SimpleImageVisual												_indicatorImageVisual;
		private bool															_isSymbolIdVisible;
		/// <summary>
		/// Background of the symbol-id label. It is created and destroyed together with
		/// _symbolIdVisual, and DestroySymbolIdVisual relies on the two being non-null together.
		/// </summary>
		private ICompositionShapeVisual											_symbolIdBackgroundVisual;
		private GeometricPathVisual												_symbolIdVisual;
		private IBritezaImage														_modeStateIndicatorImage;
		private SimpleImageVisual												_modeStateIndicatorImageVisual;
		private bool															_showModelingUsageCount;
		private bool															_showUsageCount;
		private SmartSymLayout													_smartSymLayout;
		private SmartSymVisual													_smartSymVisual;
		private string															_text;
		private BritezaColor														_textColor;
		private ButtonUsageCount												_usageCount;
		

		public ButtonElementView(ICompositionFactory composition, GridElementView parent, ButtonElementViewModel viewModel) : base(composition, parent, viewModel)
		{
		}

		
		protected override BritezaColor BackgroundColor
		{
			get => base.BackgroundColor;
			set
			{
				// Colors are compared by ARGB, so only a real color change reaches the backdrop. A
				// value set before rendering stays in the base property and is read by
				// CreateButtonVisual when the backdrop is built.
				if (!SnapUtils.SafeEqualityCheck(base.BackgroundColor, value, (c, v) => c.ARGB == v.ARGB)) {
					base.BackgroundColor	 = value;
					if (HasRendered) {
						_backdropVisual.BackgroundColor = value;
					}
				}
			}
		}

		/// <summary>
		/// The symbol's layout properties are fixed: centred both ways, middle placement, with only
		/// SmartSymLayout coming from the view model.
		/// </summary>
		BritezaHorizontalAlignment ISmartSymLayoutProperties.HorizontalAlignment => BritezaHorizontalAlignment.Center;

		BritezaVerticalAlignment ISmartSymLayoutProperties.VerticalAlignment => BritezaVerticalAlignment.Center;

		SmartSymLayout ISmartSymLayoutProperties.SmartSymLayout => SmartSymLayout;

		RelativeElementPlacement ISmartSymLayoutProperties.RelativeElementPlacement => RelativeElementPlacement.Middle;

		/// <summary>
		/// Spacing is a tenth of the grid margin; a margin of 10 gives a spacing of 1.
		/// </summary>
		float ISmartSymLayoutProperties.Spacing => GridLayoutValues.Margin * 0.1f;

		/// <summary>
		/// ImageRatio and ImagePadding have no setter, so they always read as 0.
		/// </summary>
		float ISmartSymLayoutProperties.ImageRatio { get; }

		float ISmartSymLayoutProperties.ImagePadding { get; }

		/// <summary>
		/// Whitespace-only text counts as no text for the symbol layout.
		/// </summary>
		bool ISmartSymLayoutProperties.HasText => !string.IsNullOrWhiteSpace(Text);

		bool ISmartSymLayoutProperties.HasImage => Image != null;

		private BritezaColor BorderColor
		{
			get => _borderColor;
			set {
				// A border change also reframes the symbol, because its frame is the backdrop's
				// ClientRect, read again after the new border color is applied.
				if (!SnapUtils.SafeEqualityCheck(_borderColor, value, (c, v) => c.ARGB == v.ARGB)) {
					_borderColor = value;
					if (HasRendered) {
						_backdropVisual.BorderColor	= _borderColor;
						if (_smartSymVisual != null) {
							_smartSymVisual.Frame = CalcSmartSymFrame();
						}
					}
				}
			}
		}

		private BritezaColor TextColor
		{
			get => _textColor;
			set {
				// Before rendering, or before the symbol exists, the color is only stored;
				// CreateOrInvalidateSmartSymVisual copies it when the symbol is built.
				if (!SnapUtils.SafeEqualityCheck(_textColor, value, (c, v) => c.ARGB == v.ARGB)) {
					_textColor = value;
					if (HasRendered && _smartSymVisual != null) {
						_smartSymVisual.TextColor = _textColor;
					}
				}
			}
		}

		private float BorderThickness
		{
			get => _borderThickness;
			set {
				// A width change updates the backdrop and then reframes the symbol against the
				// backdrop's ClientRect.
				if (_borderThickness != value) {
					_borderThickness = value;
					if (HasRendered) {
						_backdropVisual.BorderWidth = _borderThickness;
						if (_smartSymVisual != null) {
							_smartSymVisual.Frame = CalcSmartSymFrame();
						}
					}
				}
			}
		}

		private string FontKey
		{
			get => _fontKey;
			set {
				// Font keys are compared without regard to case, so changing "Arial" to "arial"
				// updates nothing.
				if (!SnapUtils.SafeEqualityCheck(_fontKey, value, (f, s) => f.Equals(s, StringComparison.OrdinalIgnoreCase))) {
					_fontKey = value;
					if (HasRendered) {
						if (_smartSymVisual != null) {
							_smartSymVisual.FontFamily = _fontKey;
						}
						// The badges are refreshed only if they already exist;
						// CreateDestroyOrInvalidateUsageCountVisual copies FontKey into them.
						if (_buttonUsageCountVisual != null) {
							CreateDestroyOrInvalidateUsageCountVisual();
						}
					}
				}
			}
		}

		private float FontRatio
		{
			get => _fontRatio;
			set {
				// Changes smaller than 0.000001 are ignored. The ratio itself is never sent to the
				// symbol; the symbol gets ViewModel.FontPointSize instead.
				if (!DoubleExtensions.IsZero(_fontRatio - value, 0.000001)) {
					_fontRatio = value;
					if (HasRendered && _smartSymVisual != null) {
						_smartSymVisual.FontSize = ViewModel.FontPointSize;
					}
				}
			}
		}

		private BritezaFontStyle FontStyle
		{
			get => _fontStyle;
			set {
				if (_fontStyle != value) {
					_fontStyle = value;
					if (HasRendered && _smartSymVisual != null) {
						_smartSymVisual.FontStyle = _fontStyle;
					}
				}
			}
		}

		private SmartSymLayout SmartSymLayout
		{
			get => _smartSymLayout;
			set {
				// The layout decides where the symbol places its parts and where the indicators
				// and badges go. A change therefore invalidates the symbol, reframes both
				// indicator images and re-runs the badge update, which also resets the badge
				// orientation.
				if (_smartSymLayout != value) {
					_smartSymLayout = value;
					if (HasRendered) {
						CreateOrInvalidateSmartSymVisual();
						if (_indicatorImageVisual != null) {
							_indicatorImageVisual.Frame	= CalcIndicatorFrame();
						}
						if (_modeStateIndicatorImageVisual != null) {
							_modeStateIndicatorImageVisual.Frame = CalcModeStateIndicatorFrame();
						}
						if (_buttonUsageCountVisual != null) {
							CreateDestroyOrInvalidateUsageCountVisual();
						}
					}
				}
			}
		}

		private bool GrammarIsRightToLeft
		{
			get => _grammarIsRightToLeft;
			set {
				// No equality check is made, so every write is sent to the symbol once it exists.
				_grammarIsRightToLeft = value;
				if (HasRendered && _smartSymVisual != null) {
					_smartSymVisual.GrammarIsRightToLeft = _grammarIsRightToLeft;
				}
			}
		}

		private IBritezaImage IndicatorImage
		{
			get => _indicatorImage;
			set {
				// Images are compared by Identifier, so a new image object with the same
				// Identifier causes no update.
				if (!SnapUtils.SafeEqualityCheck(_indicatorImage, value,
					(i, v) => i.Identifier == v.Identifier)) {
					_indicatorImage = value;
					if (HasRendered) {
						CreateDestroyOrInvalidateIndicatorVisual();
					}
				}
			}
		}

		private IBritezaImage ModeStateIndicatorImage
		{
			get => _modeStateIndicatorImage;
			set {
				// Same Identifier comparison as IndicatorImage; a change creates, replaces or
				// removes the mode-state visual.
				if (!SnapUtils.SafeEqualityCheck(_modeStateIndicatorImage, value,
					(i, v) => i.Identifier == v.Identifier)) {
					_modeStateIndicatorImage = value;
					if (HasRendered) {
						CreateDestroyOrInvalidateModeStateIndicatorVisual();
					}
				}
			}
		}

		private ButtonVisibilityState ButtonVisibilityState
		{
			get => _buttonVisibilityState;
			set {
				// After rendering, a change reapplies opacity, rebuilds the dimming overlay and
				// may raise an automation event; see OnButtonVisibilityStateChanged.
				if (_buttonVisibilityState != value) {
					_buttonVisibilityState = value;
					if (HasRendered) {
						OnButtonVisibilityStateChanged();
					}
				}
			}
		}

		private bool ShowUsageCount
		{
			get => _showUsageCount;
			set {
				// No equality check here or in the three usage-count properties below, so each
				// write re-runs the badge update even if the value is unchanged.
				_showUsageCount = value;
				if (HasRendered) {
					CreateDestroyOrInvalidateUsageCountVisual();
				}
			}
		}

		private bool ShowModelingUsageCount
		{
			get => _showModelingUsageCount;
			set {
				_showModelingUsageCount = value;
				if (HasRendered) {
					CreateDestroyOrInvalidateUsageCountVisual();
				}
			}
		}

		private bool CanShowUsageCount
		{
			get => _canShowUsageCount;
			set {
				_canShowUsageCount = value;
				if (HasRendered) {
					CreateDestroyOrInvalidateUsageCountVisual();
				}
			}
		}

		private ButtonUsageCount UsageCount
		{
			get => _usageCount;
			set {
				_usageCount = value;
				if (HasRendered) {
					CreateDestroyOrInvalidateUsageCountVisual();
				}
			}
		}

		private string Text
		{
			get => _text;
			set {
				// If the symbol does not exist yet, the text is only stored and is applied when
				// CreateOrInvalidateSmartSymVisual builds it.
				_text = value;
				if (HasRendered && _smartSymVisual != null) {
					_smartSymVisual.Text = _text;
				}
			}
		}

		private IBritezaImage Image
		{
			get => _image;
			set {
				// The symbol id is taken from the image, so a new image also refreshes the id
				// label. Both steps run only when the symbol visual exists.
				_image = value;
				if (HasRendered && _smartSymVisual != null) {
					_smartSymVisual.Image = _image;
					CreateDestroyOrInvalidateSymbolIdVisual();
				}
			}
		}

		private ButtonStyle ButtonStyle
		{
			get => _buttonStyle;
			set {
				// The style decides between the folder shape and the round-rect shape, both in the
				// factory path and in the CreateShapeVisual overrides. A change therefore rebuilds
				// the backdrop and the dimming overlay, resets the search and access highlights,
				// and reframes the symbol against the new backdrop.
				if (_buttonStyle != value) {
					_buttonStyle = value;
					if (HasRendered) {
						RecreateButtonVisual();
						RecreateDimmingVisual();
						ResetSearchHighlight();
						ResetAccessHighlight();
						if (_smartSymVisual != null) {
							_smartSymVisual.Frame = CalcSmartSymFrame();
						}
					}
				}
			}
		}

		public bool HasCornerTab
		{
			get => _hasCornerTab;
			set {
				// Every write, even to the same value, re-runs the corner-tab update once
				// rendered.
				_hasCornerTab = value;
				if (HasRendered) {
					CreateDestroyOrInvalidateCornerTabVisual();
				}
			}
		}

		public bool IsSymbolIdVisible
		{
			get => _isSymbolIdVisible;
			set {
				// Every write re-runs the symbol-id update, which also needs an id readable from
				// Image before anything is shown.
				_isSymbolIdVisible = value;
				if (HasRendered) {
					CreateDestroyOrInvalidateSymbolIdVisual();
				}
			}
		}

		private BritezaColor CornerTabColor
		{
			get => _cornerTabColor;
			set {
				// Compared by ARGB; a change re-runs the corner-tab update, which replaces the
				// fill brush.
				if (!SnapUtils.SafeEqualityCheck(_cornerTabColor, value, (c, v) => c.ARGB == v.ARGB)) {
					_cornerTabColor = value;
					if (HasRendered) {
						CreateDestroyOrInvalidateCornerTabVisual();
					}
				}
			}
		}

		/// <summary>
		/// Visible gives 1, Dimmed gives 0.5, and any other state (Hidden) gives 0, which makes the
		/// contents invisible.
		/// </summary>
		float Opacity
		{
			get
			{
				if (_buttonVisibilityState == ButtonVisibilityState.Visible) {
					return 1.0f;
				}
				if (_buttonVisibilityState == ButtonVisibilityState.Dimmed) {
					return 0.5f;
				}
				return 0.0f;
			}
		}

		protected override void OnInitializeBindings()
		{
			// Any earlier context is disposed before a new one is made, so two contexts never push
			// into this view at once. With no view model, the view is left unbound.
			_bindingContext?.Dispose();
			_bindingContext = null;
			if (ViewModel == null) {
				return;
			}
			_bindingContext	= new SimpleOneWayBindingContext<ButtonElementView, ButtonElementViewModel>(this, ViewModel,
				BindingDescription, true);
		}

		/// <summary>
		/// On press, two scale values are computed for a 0.9 target and the grid span, and Root
		/// scales by them. The symbol then gets the ratio of the smaller value to each, so its
		/// overall scale is the same on both axes. For example, 0.9 and 0.8 give a contents scale
		/// of 0.8; the symbol scales by (0.889, 1.0), and multiplied by Root's scale it ends at 0.8
		/// on both axes. On release, both go back to 1.
		/// </summary>
		protected override void AnimatePress()
		{
			if (Pressed) {
				GridLayoutValues.ComputeHighlightScaleValues(0.9f, Parent.ViewModel.GridSpan, out var buttonScale1, out var buttonScale2);
				var contentsScale	 = buttonScale1 < buttonScale2 ? buttonScale1 : buttonScale2;
				Root.StartAnimation("Scale", FactoryScaleAnimation(buttonScale1, buttonScale2));
				_smartSymVisual?.Visual.StartAnimation("Scale", FactoryScaleAnimation(contentsScale / buttonScale1, contentsScale / buttonScale2));
			} else {
				var animation	 = FactoryScaleAnimation(1, 1);
				Root.StartAnimation("Scale", animation);
				_smartSymVisual?.Visual.StartAnimation("Scale", animation);
			}
		}
		
		/// <summary>
		/// Primary visuals must come first: the symbol frame reads the backdrop's ClientRect, and
		/// UpdateZOrder inserts into _contents. No visual creator is returned.
		/// </summary>
		protected override IVisualCreator OnCreateVisualTree(bool animate)
		{
			CreatePrimaryVisuals(animate);
			return CreateSecondaryVisuals(animate);
		}

		

		/// <summary>
		/// The font size is set before the frames, and the backdrop is framed before the symbol,
		/// because the symbol's frame comes from the backdrop's ClientRect. Indicator, badge and
		/// tab frames are all recomputed from the current Bounds.
		/// </summary>
		protected override void OnLayoutSubVisuals()
		{
			if (_smartSymVisual != null) {
				_smartSymVisual.FontSize = ViewModel.FontPointSize;
			}
			if (_backdropVisual != null) {
				_backdropVisual.Frame	 = Bounds;
			}
			if (_dimmingVisual != null) {
				_dimmingVisual.Frame	= Bounds;
			}
			if (_smartSymVisual != null) {
				_smartSymVisual.Frame	= CalcSmartSymFrame();
			}
			if (_indicatorImageVisual != null) {
				_indicatorImageVisual.Frame = CalcIndicatorFrame();
			}
			if (_modeStateIndicatorImageVisual != null) {
				_modeStateIndicatorImageVisual.Frame = CalcModeStateIndicatorFrame();
			}
			if (_buttonUsageCountVisual != null) {
				_buttonUsageCountVisual.LayoutContents(ViewModel, Bounds.Size);
			}
			if (_cornerTabVisual != null) {
				_cornerTabVisual.Frame = CalcCornerTabFrame();
			}
			base.OnLayoutSubVisuals();
		}

		/// <summary>
		/// The highlight copies the button's current corner radius, fill, border color and border
		/// width, and uses the page background as the parent fill.
		/// </summary>
		protected override AccessHighlightStyle GetAccessHighlightStyle()
		{
			return new AccessHighlightStyle()
			{
				OutlineThickness	= global::Snap.Core.ViewModels.Content.GridLayoutValues.ComputeOutlineThickness(Bounds.Size),
				TargetCornerRadius	= ViewModel.CornerRadius,
				TargetFillColor		= BackgroundColor,
				TargetParentFillColor	= PageBackgroundColor,
				TargetBorderColor		= BorderColor,
				TargetBorderThickness	= BorderThickness
			};
		}

		/// <summary>
		/// Folder buttons get a folder shape; every other style defers to the base shape.
		/// </summary>
		protected override CompositionShapeVisual CreateShapeVisual(BritezaRect frame, float cornerRadius, BritezaColor backgroundColor, float borderWidth, BritezaColor borderColor)
		{
			if (_buttonStyle == ButtonStyle.Folder) {
				return new CompositionFolderVisual(Composition, frame, cornerRadius, backgroundColor, borderWidth, borderColor);
			}
			return base.CreateShapeVisual(frame, cornerRadius, backgroundColor, borderWidth, borderColor);
		}

		/// <summary>
		/// Two-border variant, with the same folder-or-base choice.
		/// </summary>
		protected override CompositionShapeVisual CreateShapeVisual(BritezaRect frame, float cornerRadius, BritezaColor backgroundColor, BritezaColor outerBorderColor, BritezaColor innerBorderColor,
			float outerBorderWidth, float innerBorderFactor)
		{
			if (_buttonStyle == ButtonStyle.Folder) {
				return new CompositionFolderTwoBorderVisual(Composition, frame, cornerRadius, backgroundColor, outerBorderColor, innerBorderColor, outerBorderWidth, innerBorderFactor);
			}
			return base.CreateShapeVisual(frame, cornerRadius, backgroundColor, outerBorderColor, innerBorderColor, outerBorderWidth, innerBorderFactor);
		}

		/// <summary>
		/// The same folder-or-round-rect choice made through the composition shape factory; used
		/// for both the backdrop and the dimming overlay.
		/// </summary>
		ICompositionShapeVisual CreateShapeVisualFromShapeFactory(BritezaRect frame, float cornerRadius, BritezaColor backgroundColor, float borderWidth, BritezaColor borderColor)
		{
			if (_buttonStyle == ButtonStyle.Folder) {
				return Composition.ShapeFactory.CreateFolderVisual(frame, cornerRadius, backgroundColor, borderWidth, borderColor);
			}
			return Composition.ShapeFactory.CreateRoundRectVisual(frame, cornerRadius, backgroundColor, borderWidth, borderColor);
		}
		/// <summary>
		/// The container's children are detached first, then each visual is disposed and its field
		/// nulled, so later null checks see that it is gone. Disposing the binding context stops
		/// further view-model pushes.
		/// </summary>
		protected override void Dispose(bool views, bool viewmodels)
		{
			if (views) {
				_contents?.Children.RemoveAll();
				_contents?.Dispose();
				_contents = null;
				_smartSymVisual?.Dispose();
				_smartSymVisual = null;
				_indicatorImageVisual?.Dispose();
				_indicatorImageVisual = null;
				_modeStateIndicatorImageVisual?.Dispose();
				_modeStateIndicatorImageVisual = null;
				_buttonUsageCountVisual?.Dispose();
				_buttonUsageCountVisual = null;
				_cornerTabVisual?.Dispose();
				_cornerTabVisual = null;
				_symbolIdVisual?.Dispose();
				_symbolIdVisual = null;
				_dimmingVisual?.Dispose();
				_dimmingVisual = null;
				_backdropVisual?.Dispose();
				_backdropVisual = null;
				_bindingContext?.Dispose();
				_bindingContext = null;
			}
			base.Dispose(views, viewmodels);
		}

		private void CreatePrimaryVisuals(bool animate)
		{
			// _contents goes to the bottom of Root, so anything the base class places in Root, and
			// the mode-state indicator, stays above it.
			_contents = Composition.Compositor.CreateContainerVisual();
			Root.Children.InsertAtBottom(_contents);
			CreateButtonVisual();
			MaybeCreateDimmingVisual();
			// The implicit opacity animation is attached only around the first opacity write, so
			// that write fades in when animate is true. Clearing it afterwards means it is no
			// longer attached for later opacity writes.
			if (animate) {
				_contents.ImplicitAnimations = Composition.ImplicitOpacityAnimation;
			}
			_contents.Opacity = Opacity;
			_contents.ImplicitAnimations = null;
		}
		
		/// <summary>
		/// Each helper decides from the stored state whether its visual should exist. With animate,
		/// only the visuals that were actually created fade in; the tab uses the faster fade, and
		/// the symbol-id label is not faded.
		/// </summary>
		private IVisualCreator CreateSecondaryVisuals(bool animate)
		{
			CreateOrInvalidateSmartSymVisual();
			CreateDestroyOrInvalidateIndicatorVisual();
			CreateDestroyOrInvalidateModeStateIndicatorVisual();
			CreateDestroyOrInvalidateUsageCountVisual();
			CreateDestroyOrInvalidateCornerTabVisual();
			CreateDestroyOrInvalidateSymbolIdVisual();
			if (animate) {
				_smartSymVisual?.Visual.StartAnimation("Opacity", Composition.FadeInAnimation);
				_indicatorImageVisual?.Visual.StartAnimation("Opacity", Composition.FadeInAnimation);
				_modeStateIndicatorImageVisual?.Visual.StartAnimation("Opacity", Composition.FadeInAnimation);
				_buttonUsageCountVisual?.Visual.StartAnimation("Opacity", Composition.FadeInAnimation);
				_cornerTabVisual?.Visual.StartAnimation("Opacity", Composition.FastFadeInAnimation);
			}
			return null;
		}
		
		/// <summary>
		/// Dimmed, Visible and Hidden each need a different overlay, so the overlay is rebuilt. The
		/// automation event is raised only when a listener exists: Hidden reports IsOffscreen
		/// changing from false to true, and any other state reports true to false.
		/// </summary>
		private void OnButtonVisibilityStateChanged()
		{
			_contents.Opacity = Opacity;
			RecreateDimmingVisual();
			if (AutomationPeer.ListenerExists(AutomationEvents.PropertyChanged)) {
				bool isHidden = ButtonVisibilityState == ButtonVisibilityState.Hidden;
				AutomationPeer?.RaisePropertyChangedEvent(AutomationElementIdentifiers.IsOffscreenProperty,
					!isHidden, isHidden);
			}
		}

		private void CreateButtonVisual()
		{
			// The backdrop is inserted at the bottom of _contents directly rather than through
			// UpdateZOrder, so every other content visual stacks above it.
			_backdropVisual = CreateShapeVisualFromShapeFactory(Bounds, ViewModel.CornerRadius, BackgroundColor, BorderThickness, BorderColor);
			_contents.Children.InsertAtBottom(_backdropVisual.Visual);
		}

		private void RecreateButtonVisual()
		{
			if (_backdropVisual != null) {
				// The old backdrop is detached from its parent before being disposed, and a new
				// one is built with the current style, bounds and colors.
				_backdropVisual.Visual.Parent.Children.Remove(_backdropVisual.Visual);
				_backdropVisual.Dispose();
				_backdropVisual = null;
			}
			CreateButtonVisual();
		}

		private void CreateOrInvalidateSmartSymVisual()
		{
			// Building the symbol copies every stored property, because the setters skip the
			// visual while it does not exist. An existing symbol is only invalidated, so it lays
			// itself out again, for example after a SmartSymLayout change.
			if (_smartSymVisual == null) {
				_smartSymVisual = new SmartSymVisual(Composition, this);
				_smartSymVisual.FontFamily = FontKey;
				_smartSymVisual.FontSize= ViewModel.FontPointSize;
				_smartSymVisual.FontStyle = FontStyle;
				_smartSymVisual.TextColor = TextColor;
				_smartSymVisual.Image = Image;
				_smartSymVisual.Text = Text;
				_smartSymVisual.GrammarIsRightToLeft = GrammarIsRightToLeft;
				_smartSymVisual.Frame	= CalcSmartSymFrame();
				UpdateZOrder();
			}else {
				_smartSymVisual.Invalidate();
			}
		}

		private BritezaRect CalcSmartSymFrame()
		{
			// The symbol fills the backdrop's client area; _backdropVisual must already exist.
			return _backdropVisual.ClientRect;
		}

		/// <summary>
		/// Three cases: with no image, any existing visual is removed; with an image but no visual,
		/// one is created at the computed frame and the stack is rebuilt; otherwise only the image
		/// is swapped.
		/// </summary>
		private void CreateDestroyOrInvalidateIndicatorVisual()
		{
			if (_indicatorImage == null) {
				if (_indicatorImageVisual != null) {
					_indicatorImageVisual.Visual.Parent.Children.Remove(_indicatorImageVisual.Visual);
					_indicatorImageVisual.Dispose();
					_indicatorImageVisual		 = null;
				}
			}else {
				if (_indicatorImageVisual == null) {
					_indicatorImageVisual	 = new SimpleImageVisual(Composition, _indicatorImage, CalcIndicatorFrame());
					UpdateZOrder();
				} else {
					_indicatorImageVisual.Image	 = _indicatorImage;
				}
			}
		}

		/// <summary>
		/// Same three cases as the indicator. UpdateZOrder places this visual in Root rather than
		/// _contents.
		/// </summary>
		private void CreateDestroyOrInvalidateModeStateIndicatorVisual()
		{
			if (_modeStateIndicatorImage == null) {
				if (_modeStateIndicatorImageVisual != null) {
					_modeStateIndicatorImageVisual.Visual.Parent.Children.Remove(
						_modeStateIndicatorImageVisual.Visual);
					_modeStateIndicatorImageVisual.Dispose();
					_modeStateIndicatorImageVisual = null;
				}
			} else {
				if (_modeStateIndicatorImageVisual == null) {
					_modeStateIndicatorImageVisual = new SimpleImageVisual(Composition,
						_modeStateIndicatorImage, CalcModeStateIndicatorFrame());
					UpdateZOrder();
				} else {
					_modeStateIndicatorImageVisual.Image = _modeStateIndicatorImage;
				}
			}
		}

		private void CreateDestroyOrInvalidateCornerTabVisual()
		{
			// The frame is set right after creation, before the fill. Frame and fill are reapplied
			// on every call, so a color change takes effect, and a new color brush is created each
			// time.
			if (HasCornerTab) {
				if (_cornerTabVisual == null) {
					_cornerTabVisual = new GeometricPathVisual(Composition.Compositor, CreateCornerTabPath);
					UpdateZOrder();
				}
				_cornerTabVisual.Frame	= CalcCornerTabFrame();
				_cornerTabVisual.Shape.FillBrush = Composition.Compositor.CreateColorBrush(CornerTabColor.ToWColor());
			} else {
				if (_cornerTabVisual != null) {
					_cornerTabVisual.Visual.Parent.Children.Remove(_cornerTabVisual.Visual);
					_cornerTabVisual.Dispose();
					_cornerTabVisual = null;
				}
			}
		}

		/// <summary>
		/// Indicator and tab frames are computed in the button's own coordinates, starting at (0,
		/// 0) and covering Bounds.
		/// </summary>
		private BritezaRect CalcIndicatorFrame()
		{
			return ViewModel.CalcIndicatorFrame(0, 0, Bounds.Width, Bounds.Height, SmartSymLayout);
		}

		private BritezaRect CalcModeStateIndicatorFrame()
		{
			return ViewModel.CalcModeStateIndicatorFrame(0, 0, Bounds.Width, Bounds.Height,
				SmartSymLayout);
		}

		private BritezaRect CalcCornerTabFrame()
		{
			return ViewModel.CalcCornerTabFrame(0, 0, Bounds.Width, Bounds.Height);
		}

		/// <summary>
		/// Badges exist only when CanShowUsageCount is true and at least one of the two show flags
		/// is set; in every other case any existing badges are removed. For example, Can=true,
		/// Show=false and Modeling=true keeps the visual but shows only the modeling badge.
		/// </summary>
		private void CreateDestroyOrInvalidateUsageCountVisual()
		{
			if (_canShowUsageCount) {
				if (_showUsageCount || _showModelingUsageCount) {
					if (_buttonUsageCountVisual == null) {
						_buttonUsageCountVisual = new ButtonUsageCountsVisual(Composition);
						UpdateZOrder();
					}
					// A vertical symbol layout (text above or below the image) stacks the two
					// badges side by side, and any other layout stacks them top to bottom.
					_buttonUsageCountVisual.Orientation = SmartSymLayout is SmartSymLayout.TextTopImageBottom or SmartSymLayout.TextBottomImageTop ? Orientation.Horizontal : Orientation.Vertical;
					// A null usage count shows 0 in both badges.
					_buttonUsageCountVisual.UsageCount	 = _usageCount?.Count ?? 0;
					_buttonUsageCountVisual.ModelingCount = _usageCount?.ModelingCount ?? 0;
					_buttonUsageCountVisual.IsUsageCountVisible = _showUsageCount;
					_buttonUsageCountVisual.IsModelingCountVisible = _showModelingUsageCount;
					_buttonUsageCountVisual.FontFamily =	FontKey;
					// Every update ends with a full relayout, so new counts and fonts are measured
					// again.
					_buttonUsageCountVisual.LayoutContents(ViewModel, Bounds.Size);
					return;
				}
			}
			if (_buttonUsageCountVisual != null) {
				_buttonUsageCountVisual.Visual.Parent.Children.Remove(_buttonUsageCountVisual.Visual);
				_buttonUsageCountVisual.Dispose();
				_buttonUsageCountVisual = null;
			}
		}

		private void CreateDestroyOrInvalidateSymbolIdVisual()
		{
			// The label needs both the visibility flag and an id taken from the current image; if
			// either is missing, the label is destroyed.
			if (_isSymbolIdVisible && ButtonElementViewModel.TryGetSymbolIdFromImage(_image, out var libraryId)) {
				CreateOrInvalidateSymbolIdVisual(libraryId);
			} else {
				DestroySymbolIdVisual();
			}
		}

		private void CreateOrInvalidateSymbolIdVisual(int libraryId)
		{
			// An existing label only gets a new text path. A new one uses fixed frames, with the
			// text inset 2 units from the background's left edge and 2 units narrower.
			if (_symbolIdVisual != null) {
				_symbolIdVisual.Geometry.Path = CreateTextPath();
			}
			else {
				_symbolIdBackgroundVisual =
					Composition.ShapeFactory.CreateRoundRectVisual(BritezaRect.Empty,
						ButtonElementViewModel.UsageCountCornerRadius, ButtonElementViewModel.SymbolIdBackgroundColor,
						1, ButtonElementViewModel.SymbolIdTextColor);
				_symbolIdBackgroundVisual.Frame = new BritezaRect(0, 50, 67, 20);						
				_symbolIdVisual =
					new GeometricPathVisual(Composition.Compositor, CreateTextPath);
				_symbolIdVisual.Frame = new BritezaRect(2, 50, 65, 20);
				_symbolIdVisual.Shape.FillBrush =
					Composition.Compositor.CreateColorBrush(ButtonElementViewModel.SymbolIdTextColor.ToWColor());
				// Both are inserted straight at the top; any later UpdateZOrder also puts them
				// last, text above background.
				_contents.Children.InsertAtTop(_symbolIdBackgroundVisual.Visual);
				_contents.Children.InsertAtTop(_symbolIdVisual.Visual);
			}
			// Local function that captures libraryId. It lays the number out in a 50 by 50 box,
			// centred horizontally and aligned to the top, and disposes the geometry once it has
			// been turned into a CompositionPath.
			CompositionPath CreateTextPath()
			{
				var format = new CanvasTextFormat()
				{
					FontSize = ButtonElementViewModel.SymbolIdFontSize,
					FontWeight = FontWeights.Normal,
					HorizontalAlignment = CanvasHorizontalAlignment.Center,
					VerticalAlignment = CanvasVerticalAlignment.Top,
				};
				using (CanvasGeometry geometry = CanvasGeometry.CreateText(new CanvasTextLayout(Composition.CanvasDevice, $"{libraryId}", format, 50, 50)))
				{
					return new CompositionPath(geometry);
				}
			}
		}
		
		private void DestroySymbolIdVisual()
		{
			// Only _symbolIdVisual is checked, because the background is always created alongside
			// it.
			if (_symbolIdVisual != null) {
				_symbolIdVisual.Visual.Parent.Children.Remove(_symbolIdVisual.Visual);
				_symbolIdVisual.Dispose();
				_symbolIdVisual = null;
				_symbolIdBackgroundVisual.Visual.Parent.Children.Remove(_symbolIdBackgroundVisual.Visual);
				_symbolIdBackgroundVisual.Dispose();					
				_symbolIdBackgroundVisual = null;
			}
		}

		/// <summary>
		/// Builds the corner-tab outline from the visual's current size, so the frame must already
		/// be set. It runs along the top edge, rounds the top-right corner with the button's corner
		/// radius, runs down the right edge and closes back to the origin. For example, width 20,
		/// height 20 and radius 5 go from (0,0) to (15,0), arc around (15,5) to (20,5), then to
		/// (20,20), and close.
		/// </summary>
		private CompositionPath CreateCornerTabPath()
		{
			using (var builder = new CanvasPathBuilder(null)) {
				var width	 = _cornerTabVisual.Visual.Size.X;
				var height	 = _cornerTabVisual.Visual.Size.Y;
				builder.BeginFigure(0, 0);
				builder.AddLine(width - ViewModel.CornerRadius, 0);
				builder.AddArc(new Vector2(width - ViewModel.CornerRadius, ViewModel.CornerRadius),
					ViewModel.CornerRadius, ViewModel.CornerRadius, SnapUtils.DegreesToRadians(270f), SnapUtils.DegreesToRadians(90f));
				builder.AddLine(width, height);
				builder.EndFigure(CanvasFigureLoop.Closed);
				using (var geometry = CanvasGeometry.CreatePath(builder)) {
					return new CompositionPath(geometry);
				}
			}
		}

		/// <summary>
		/// Creates the overlay only when none exists and the state is Dimmed. It uses the dimmed
		/// overlay fill with no border.
		/// </summary>
		private void MaybeCreateDimmingVisual()
		{
			if (_dimmingVisual != null) {
				return;
			}
			if (_buttonVisibilityState != ButtonVisibilityState.Dimmed) {
				return;
			}
			_dimmingVisual = CreateShapeVisualFromShapeFactory(Bounds, ViewModel.CornerRadius, BritezaColors.DimmedButtonOverlay, 0, BritezaColors.Clear);
			UpdateZOrder();
		}

		/// <summary>
		/// Removes the overlay and rebuilds it so the current bounds, style and state apply; any
		/// state other than Dimmed ends with no overlay.
		/// </summary>
		private void RecreateDimmingVisual()
		{
			_dimmingVisual?.Visual?.Parent?.Children.Remove(_dimmingVisual?.Visual);
			_dimmingVisual?.Dispose();
			_dimmingVisual = null;
			MaybeCreateDimmingVisual();
		}

		/// <summary>
		/// Detaches every overlay, then reinserts each one at the top in a fixed order. Inside
		/// _contents the final order, bottom to top, is backdrop, symbol, indicator, badges,
		/// dimming, corner tab, symbol-id background and symbol-id text. The dimming overlay
		/// therefore covers the symbol, indicator and badges, but not the tab or the label. The
		/// mode-state indicator goes to the top of Root instead, above the whole of _contents and
		/// outside its opacity.
		/// </summary>
		private void UpdateZOrder()
		{
			_smartSymVisual?.Visual?.Parent?.Children.Remove(_smartSymVisual?.Visual);
			_indicatorImageVisual?.Visual?.Parent?.Children.Remove(_indicatorImageVisual?.Visual);
			_modeStateIndicatorImageVisual?.Visual?.Parent?.Children.Remove(_modeStateIndicatorImageVisual?.Visual);
			_buttonUsageCountVisual?.Visual?.Parent?.Children.Remove(_buttonUsageCountVisual?.Visual);
			_dimmingVisual?.Visual?.Parent?.Children.Remove(_dimmingVisual?.Visual);
			_cornerTabVisual?.Visual?.Parent?.Children.Remove(_cornerTabVisual?.Visual);
			_symbolIdBackgroundVisual?.Visual?.Parent?.Children.Remove(_symbolIdBackgroundVisual.Visual);
			_symbolIdVisual?.Visual?.Parent?.Children.Remove(_symbolIdVisual?.Visual);
			if (_smartSymVisual != null) {
				_contents.Children.InsertAtTop(_smartSymVisual.Visual);
			}
			if (_indicatorImageVisual != null) {
				_contents.Children.InsertAtTop(_indicatorImageVisual.Visual);
			}
			if (_buttonUsageCountVisual != null) {
				_contents.Children.InsertAtTop(_buttonUsageCountVisual.Visual);
			}
			if (_dimmingVisual != null) {
				_contents.Children.InsertAtTop(_dimmingVisual.Visual);
			}
			if (_modeStateIndicatorImageVisual != null) {
				Root.Children.InsertAtTop(_modeStateIndicatorImageVisual.Visual);
			}
			if (_cornerTabVisual != null) {
				_contents.Children.InsertAtTop(_cornerTabVisual.Visual);
			}
			
			if (_symbolIdBackgroundVisual != null) {
				_contents.Children.InsertAtTop(_symbolIdBackgroundVisual.Visual);
			}

			if (_symbolIdVisual != null) {
				_contents.Children.InsertAtTop(_symbolIdVisual.Visual);
			}
		}
		
		/// <summary>
		/// Pair of count badges, usage and modeling, held in one container so they can be
		/// positioned together.
		/// </summary>
		private class ButtonUsageCountsVisual
		{
			private readonly ICompositionFactory		_composition;
			private ButtonUsageCountVisual				_modelingCountVisual;
			private ContainerVisual						_root;
			private ButtonUsageCountVisual				_usageCountVisual;

			public ButtonUsageCountsVisual(ICompositionFactory composition)
			{
				_composition			 = composition;
				_root					 = _composition.Compositor.CreateContainerVisual();
				// Each badge has its own fill, a black border and a border width of 1; the usage
				// badge is inserted first.
				_usageCountVisual		 = new ButtonUsageCountVisual(_composition, ButtonElementViewModel.UsageCountFillColor, BritezaColors.PureBlack, 1);
				_modelingCountVisual	 = new ButtonUsageCountVisual(_composition, ButtonElementViewModel.ModelingCountFillColor, BritezaColors.PureBlack, 1);
				_root.Children.InsertAtBottom(_usageCountVisual.Visual);
				_root.Children.InsertAtBottom(_modelingCountVisual.Visual);
			}

			public Visual Visual => _root;

			/// <summary>
			/// Read only by LayoutContents; setting it does not trigger a layout.
			/// </summary>
			public Orientation Orientation { get; set; }

			public bool IsUsageCountVisible
			{
				get => _usageCountVisual.Visual.IsVisible;
				set => _usageCountVisual.Visual.IsVisible = value;
			}

			public bool IsModelingCountVisible
			{
				get => _modelingCountVisual.Visual.IsVisible;
				set => _modelingCountVisual.Visual.IsVisible = value;
			}

			public int UsageCount
			{
				get => _usageCountVisual.Count;
				set => _usageCountVisual.Count = value;
			}

			public int ModelingCount
			{
				get => _modelingCountVisual.Count;
				set => _modelingCountVisual.Count = value;
			}

			public string FontFamily
			{
				get => _usageCountVisual.FontFamily;
				set
				{
					_usageCountVisual.FontFamily = value;
					_modelingCountVisual.FontFamily = value;
				}
			}

			/// <summary>
			/// Clears and disposes the container before disposing each badge, and nulls the fields.
			/// </summary>
			public void Dispose()
			{
				if (_root != null) {
					_root.Children.RemoveAll();
					_root.Dispose();
					_root = null;
				}
				_usageCountVisual?.Dispose();
				_usageCountVisual = null;
				_modelingCountVisual?.Dispose();
				_modelingCountVisual = null;
			}

			/// <summary>
			/// Both counts are measured at the full width, and the view model turns the two sizes
			/// into the container frame. When both badges show, each box is its text size padded by
			/// padding plus inset. Vertical places usage at the top and modeling at the bottom,
			/// both centred horizontally. Horizontal places usage at the left and modeling against
			/// the right edge, both at the top. With a box 40 wide and a modeling box 16 wide,
			/// horizontal puts modeling at x 24; a usage box 20 wide in vertical gets x 10.
			/// </summary>
			public void LayoutContents(ButtonElementViewModel viewModel, BritezaSize availableSize)
			{
				BritezaSize usageCountSize	 = _usageCountVisual.MeasureCount(availableSize.Width);
				BritezaSize modelingCountSize	 = _modelingCountVisual.MeasureCount(availableSize.Width);
				var     containerFrame	 = viewModel.CalcButtonUsageCountFrame(0, 0, availableSize.Width,
					availableSize.Height, () => usageCountSize, () => modelingCountSize);
				_root.SetFrame(containerFrame);
				BritezaRect	box		 = new BritezaRect(0, 0, containerFrame.Width, containerFrame.Height);
				if (IsUsageCountVisible && IsModelingCountVisible) {
					BritezaSize	 usageCountBoxSize		 = usageCountSize.Pad(ButtonElementViewModel.UsageCountHorizontalPadding + ButtonElementViewModel.UsageCountInset,
						ButtonElementViewModel.UsageCountVerticalPadding + ButtonElementViewModel.UsageCountInset);
					BritezaSize	 modeblingCountBoxSize		 = modelingCountSize.Pad(ButtonElementViewModel.UsageCountHorizontalPadding + ButtonElementViewModel.UsageCountInset,
						ButtonElementViewModel.UsageCountVerticalPadding + ButtonElementViewModel.UsageCountInset);
					float			usageCountBoxOriginX;
					float			usageCountBoxOriginY;
					float			modelingCountBoxOriginX;
					float			modelingCountBoxOriginY;
					if (Orientation == Orientation.Vertical) {
						usageCountBoxOriginX			 = (box.Width - usageCountBoxSize.Width) / 2.0f;
						usageCountBoxOriginY			 = 0;
						modelingCountBoxOriginX			 = (box.Width - modeblingCountBoxSize.Width) / 2.0f;
						modelingCountBoxOriginY			 = box.Height - modeblingCountBoxSize.Height;
					} else {
						usageCountBoxOriginX			 = 0;
						usageCountBoxOriginY			 = 0;
						modelingCountBoxOriginX			 = box.Width - modeblingCountBoxSize.Width;
						modelingCountBoxOriginY			 = 0;
					}
					_usageCountVisual.LayoutContents(new BritezaRect(new BritezaPoint(usageCountBoxOriginX, usageCountBoxOriginY),
						usageCountBoxSize));
					_modelingCountVisual.LayoutContents(new BritezaRect(
						new BritezaPoint(modelingCountBoxOriginX, modelingCountBoxOriginY), modeblingCountBoxSize));
				} else {
					(IsUsageCountVisible ? _usageCountVisual : _modelingCountVisual).LayoutContents(box);
				}
			}

			/// <summary>
			/// One badge: a rounded-rect background with the count text stacked above it.
			/// </summary>
			private class ButtonUsageCountVisual : IDisposable
			{
				private readonly ICompositionFactory			_composition;
				private ICompositionShapeVisual					_backgroundVisual;
				private ContainerVisual							_root;
				private ButtonUsageCountTextVisual				_textVisual;

				public ButtonUsageCountVisual(ICompositionFactory composition, BritezaColor fillColor, BritezaColor borderColor, float borderThickness)
				{
					_composition			 = composition;
					_root					 = _composition.Compositor.CreateContainerVisual();
					_backgroundVisual		 = _composition.ShapeFactory.CreateRoundRectVisual(BritezaRect.Empty,
						ButtonElementViewModel.UsageCountCornerRadius, fillColor, borderThickness, borderColor);
					_textVisual				 = new ButtonUsageCountTextVisual(_composition);
					_root.Children.InsertAtTop(_backgroundVisual.Visual);
					_root.Children.InsertAtTop(_textVisual.Visual);
				}

				public Visual Visual => _root;

				/// <summary>
				/// Count becomes text only when MeasureCount is called, so a new count shows only
				/// after a layout.
				/// </summary>
				public int Count { get; set; }

				public string FontFamily
				{
					get => _textVisual.FontFamily;
					set => _textVisual.FontFamily = value;
				}

				public void Dispose()
				{
					if (_root != null) {
						_root.Children.RemoveAll();
						_root.Dispose();
						_root = null;
					}
					_backgroundVisual?.Dispose();
					_backgroundVisual = null;
					_textVisual?.Dispose();
					_textVisual = null;
				}

				public BritezaSize MeasureCount(float constraint)
				{
					_textVisual.Text = Count.ToString();
					// Height is unbounded, so only the width constraint limits the measured size.
					return _textVisual.Measure(new global::Windows.Foundation.Size(constraint, double.PositiveInfinity)).ToBritezaSize();
				}

				public void LayoutContents(BritezaRect frame)
				{
					// The background fills the frame, and Arrange centres the text within it.
					_root.SetFrame(frame);
					_backgroundVisual.Frame	 = new BritezaRect(0, 0, frame.Width, frame.Height);
					_textVisual.Arrange(new BritezaSize(frame.Width, frame.Height));
				}
				
				

				/// <summary>
				/// Draws the count as a geometry path built from a cached CanvasTextLayout. The
				/// cache is dropped when the text, width, font or canvas device changes.
				/// </summary>
				private class ButtonUsageCountTextVisual : IDisposable
				{
					private readonly ICompositionFactory		_composition;
					private string								_cachedText;
					private float								_cachedWidth;
					private CanvasTextFormat					_textFormat;
					private GeometricPathVisual					_visual;
					private CanvasTextLayout					_textLayout;

					public ButtonUsageCountTextVisual(ICompositionFactory composition)
					{
						_composition							 = composition;
						_textFormat								 = new CanvasTextFormat();
						_textFormat.WordWrapping				 = CanvasWordWrapping.NoWrap;
						_textFormat.FontSize					 = ButtonElementViewModel.UsageCountFontSize;
						_visual									 = new GeometricPathVisual(_composition.Compositor, CreateTextPath);
						_visual.Shape.FillBrush					 = _composition.Compositor.CreateColorBrush(Colors.Black);
						// Subscribed so the layout can be rebuilt on a new device; Dispose
						// unsubscribes.
						_composition.CanvasDeviceReplaced		+= OnCanvasDeviceReplaced;
					}

					public Visual Visual => _visual.Visual;

					public string Text { get; set; }

					public string FontFamily
					{
						get => _textFormat.FontFamily;
						set
						{
							// Font names are compared by ordinal; a change drops the cached
							// layout, so the next Measure builds one with the new font.
							if (!SnapUtils.SafeEqualityCheck(_textFormat.FontFamily, value, (a, b) => a.Equals(b, StringComparison.Ordinal))) {
								_textFormat.FontFamily	 = value;
								_textLayout				 = null;
							}
						}
					}

					public void Dispose()
					{
						_composition.CanvasDeviceReplaced	-= OnCanvasDeviceReplaced;
						_visual?.Dispose();
						_visual = null;
					}

					public global::Windows.Foundation.Size Measure(global::Windows.Foundation.Size availableSize)
					{
						var s = new global::Windows.Foundation.Size(0, 0);
						// An infinite width is passed as float infinity so no-wrap text is never
						// constrained.
						var w = double.IsFinite(availableSize.Width) ? Convert.ToSingle(availableSize.Width) : float.PositiveInfinity;
						UpdateTextLayout(w);
						if (_textLayout != null) {
							s.Width		 = _textLayout.LayoutBounds.Width;
							s.Height	 = _textLayout.LayoutBounds.Height;
						}
						// Clamped to the available size; with no layout (blank text or no device)
						// the result is 0 by 0.
						return new global::Windows.Foundation.Size(Math.Min(availableSize.Width, s.Width), Math.Min(availableSize.Height, s.Height));
					}

					public void Arrange(BritezaSize container)
					{
						// Does nothing without a canvas device. The text box is centred: a 10 by
						// 12 layout in a 30 by 20 container is framed at (10, 4).
						if (!_composition.IsCanvasDeviceAvailable()) {
							return;
						}
						var width	 = (float)(_textLayout?.LayoutBounds.Width ?? 0d);
						var height	 = (float)(_textLayout?.LayoutBounds.Height ?? 0d);
						var frame	 = new BritezaRect(
							(container.Width - width) / 2,
							(container.Height - height) / 2,
							width,
							height);
						// A changed frame is assigned; an unchanged frame takes the else branch,
						// which rebuilds the path from the current layout.
						if (!_visual.Frame.Equals(frame)) {
							_visual.Frame			 = frame;
						} else {
							_visual.Geometry.Path		 = CreateTextPath();
						}
					}

					private CompositionPath CreateTextPath()
					{
						// With no layout, an empty layout stands in. The geometry is shifted left
						// by LayoutBounds.X so the glyphs start at x 0 in the frame.
						using (CanvasGeometry geometry = CanvasGeometry.CreateText(_textLayout ??
							new CanvasTextLayout(_composition.CanvasDevice, "", _textFormat, 0.0f, 0.0f))) {
							return new CompositionPath(geometry.Transform(Matrix3x2.CreateTranslation(new Vector2(-(float)(_textLayout?.LayoutBounds.X ?? 0d), 0)))); // Not dealing with height - allow vertical overflow.
						}
					}

					private void UpdateTextLayout(float width)
					{
						// Without a canvas device, the cache is left as it is.
						if (!_composition.IsCanvasDeviceAvailable()) {
							return;
						}
						// A different text or width disposes the cached layout; for example, "12"
						// at width 40 followed by "13" rebuilds it. Blank or whitespace text
						// leaves no layout at all.
						if (_textLayout != null) {
							if (!SnapUtils.SafeEqualityCheck(Text, _cachedText, (a, b) => a.Equals(b, StringComparison.Ordinal))
								|| !_cachedWidth.Equals(width)) {
								_textLayout.Dispose();
								_textLayout					 = null;
							}
						}
						if ((_textLayout == null) && !string.IsNullOrWhiteSpace(Text)) {
							_textLayout					 = new CanvasTextLayout(_composition.CanvasDevice, Text, _textFormat, width, 0.0f);
							_textLayout.Options			 = CanvasDrawTextOptions.EnableColorFont;
							_cachedText					 = Text;
							_cachedWidth				 = width;
						}
					}

					/// <summary>
					/// The old layout belongs to the replaced device, so it is dropped at once; on
					/// the next render it is rebuilt at the last cached width and the path is
					/// regenerated, unless the visual has been disposed.
					/// </summary>
					private Task OnCanvasDeviceReplaced(ICompositionCanvasDeviceReplacedArgs args)
					{
						_textLayout?.Dispose();
						_textLayout					 = null;
						args.Render					+= () => {
							if (_visual != null) {
								UpdateTextLayout(_cachedWidth);
								_visual.Geometry.Path	 = CreateTextPath();
							}
							return Task.CompletedTask;
						};
						return Task.CompletedTask;
					}
				}
			}
		}
	}
}
