/*
 * A bindable view model for a button placed on a grid. Each visual setting (colours, border,
 * padding, font, corner radius, highlight scales, symbol layout and size limit) is a property
 * whose setter returns early on an equal value and otherwise stores it and raises a change
 * notification. Disabled drives two computed states, ButtonVisibilityState and AccessibilityState,
 * and its setter notifies both before Disabled itself. Setting Frame stores the rectangle and then
 * recomputes FontPointSize through GridLayoutHelper, so the font size follows the frame instead of
 * being set from outside.
 */
using Snap.Core.Common;
using Snap.Core.Locale;

using System;
using System.Collections.Generic;

using Briteza.Access;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Common {
	/// <summary>
	/// Also serves as an IGridItem, so the grid layout code can place it through GridRect and
	/// Frame.
	/// </summary>
	public class GridAlignedButtonViewModel : AccessibilitySelectableViewModel, IGridItem {
		private static readonly string DefaultFont = "Gilroy";
		private static readonly float DefaultCornerRadius = 10f;

		private BritezaColor _backgroundColor;
		private BritezaColor _borderColor;
		private float _borderThickness;
		private float _imagePadding;
		private float _smartSymSpacing;
		private BritezaColor _labelColor = BritezaColors.Space;
		private string _font = DefaultFont;
		private float _fontPointSize;
		private float _cornerRadius = DefaultCornerRadius;
		/// <summary>
		/// Both highlight scales start at 0.1 until a caller sets them.
		/// </summary>
		private float _xHighlightScale = 0.1f;
		private float _yHighlightScale = 0.1f;
		/// <summary>
		/// Nullable, so null is a valid layout; it starts as text on the right and image on the
		/// left.
		/// </summary>
		private SmartSymLayout? _smartSymLayout = Snap.Core.Common.SmartSymLayout.TextRightImageLeft;
		private bool _grammarIsRightToLeft;
		private BritezaSize? _maxSmartSymSize;
		private bool _disabled;
		private BritezaRect _frame;
		/// <summary>
		/// Starts as GridRect(0, 0, 1, 1) until a layout assigns the real span.
		/// </summary>
		private GridRect _gridRect = new GridRect(0, 0, 1, 1);
	
		public virtual BritezaColor BackgroundColor {
			get => _backgroundColor;
			set {
				if (Equals(_backgroundColor, value)) {
					return;
				}
				_backgroundColor = value;
				RaisePropertyChanged(() => BackgroundColor);
			}
		}

		public virtual BritezaColor BorderColor {
			get => _borderColor;
			set {
				if (Equals(_borderColor, value)) {
					return;
				}
				_borderColor = value;
				RaisePropertyChanged(() => BorderColor);
			}
		}

		public virtual float BorderThickness {
			get => _borderThickness;
			set {
				if (_borderThickness == value) {
					return;
				}
				_borderThickness = value;
				RaisePropertyChanged(() => BorderThickness);
			}
		}

		public virtual float ImagePadding {
			get => _imagePadding;
			set {
				if (_imagePadding == value) {
					return;
				}
				_imagePadding = value;
				RaisePropertyChanged(() => ImagePadding);
			}
		}

		public virtual float SmartSymSpacing {
			get => _smartSymSpacing;
			set {
				if (_smartSymSpacing == value) {
					return;
				}
				_smartSymSpacing = value;
				RaisePropertyChanged(() => SmartSymSpacing);
			}
		}

		public virtual BritezaColor LabelColor {
			get => _labelColor;
			set {
				if (Equals(_labelColor, value)) {
					return;
				}
				_labelColor = value;
				RaisePropertyChanged(() => LabelColor);
			}
		}

		public virtual string Font {
			get => _font;
			set {
				// string.Equals compares ordinally, and two nulls count as equal, so clearing an
				// already-null font raises nothing.
				if (string.Equals(_font, value)) {
					return;
				}
				_font = value;
				RaisePropertyChanged(() => Font);
			}
		}

		public virtual float FontPointSize {
			get => _fontPointSize;
			// The setter is protected, so outside this class hierarchy the size changes only
			// through the Frame setter below.
			protected set {
				if (_fontPointSize == value) {
					return;
				}
				_fontPointSize = value;
				RaisePropertyChanged(() => FontPointSize);
			}
		}

		public virtual float CornerRadius {
			get => _cornerRadius;
			set {
				if (_cornerRadius == value) {
					return;
				}
				_cornerRadius = value;
				RaisePropertyChanged(() => CornerRadius);
			}
		}

		public virtual float XHighlightScale {
			get => _xHighlightScale;
			set {
				if (_xHighlightScale == value) {
					return;
				}
				_xHighlightScale = value;
				RaisePropertyChanged(() => XHighlightScale);
			}
		}

		public virtual float YHighlightScale {
			get => _yHighlightScale;
			set {
				if (_yHighlightScale == value) {
					return;
				}
				_yHighlightScale = value;
				RaisePropertyChanged(() => YHighlightScale);
			}
		}

		public virtual SmartSymLayout? SmartSymLayout {
			get => _smartSymLayout;
			set {
				// Lifted nullable comparison: null equals null, and null never equals a layout
				// value.
				if (_smartSymLayout == value) {
					return;
				}
				_smartSymLayout = value;
				RaisePropertyChanged(() => SmartSymLayout);
			}
		}

		public virtual bool GrammarIsRightToLeft {
			get => _grammarIsRightToLeft;
			set {
				if (_grammarIsRightToLeft == value) {
					return;
				}
				_grammarIsRightToLeft = value;
				RaisePropertyChanged(() => GrammarIsRightToLeft);
			}
		}

		public virtual BritezaSize? MaxSmartSymSize {
			get => _maxSmartSymSize;
			set {
				// Nullable.Equals treats two nulls as equal and a null against a size as
				// different, so moving between no limit and a limit always notifies.
				if (Nullable.Equals(_maxSmartSymSize, value)) {
					return;
				}
				_maxSmartSymSize = value;
				RaisePropertyChanged(() => MaxSmartSymSize);
			}
		}

		public virtual bool Disabled {
			get => _disabled;
			set {
				if (_disabled == value) {
					return;
				}
				_disabled = value;
				// Order is important - Accessibility changes can suppress visibility changes
				RaisePropertyChanged(() => ButtonVisibilityState);
				RaisePropertyChanged(() => AccessibilityState);
				RaisePropertyChanged(() => Disabled);
			}
		}

		/// <summary>
		/// An enabled button is Visible and a disabled one is Dimmed.
		/// </summary>
		public virtual ButtonVisibilityState ButtonVisibilityState =>
			!Disabled ? ButtonVisibilityState.Visible : ButtonVisibilityState.Dimmed;

		/// <summary>
		/// Active only when a command is set, that command can execute, and the button is not
		/// disabled. Of the setters shown, only Disabled raises a notification for this state, so a
		/// later change in CanExecute is not announced here.
		/// </summary>
		public override AccessibilityState AccessibilityState =>
			SingleTappedCommand != null && SingleTappedCommand.CanExecute() && ButtonVisibilityState == ButtonVisibilityState.Visible
				? AccessibilityState.Active
				: AccessibilityState.Inactive;

		public virtual GridRect GridRect {
			get => _gridRect;
			set {
				// Uses the default equality comparer for GridRect, so two spans with equal
				// contents count as unchanged.
				if (EqualityComparer<GridRect>.Default.Equals(_gridRect, value)) {
					return;
				}
				_gridRect = value;
				RaisePropertyChanged(() => GridRect);
			}
		}

		public virtual BritezaRect Frame {
			get => _frame;
			set {
				if (EqualityComparer<BritezaRect>.Default.Equals(_frame, value)) {
					return;
				}
				_frame = value;
				RaisePropertyChanged(() => Frame);
				// Runs after the Frame notification and reads this object with its new frame.
				// Because the FontPointSize setter skips equal values, a frame change that leaves
				// the suggested size the same raises no font notification.
				FontPointSize = GridLayoutHelper.GetSuggestedFontSize(this, 1f);
			}
		}
	}
}
