/*
 * Drives a scroll-up or scroll-down button on a grid page. Five private model properties are fed
 * from the page set through a binding description that is connected in OnInitializeBindings. Each
 * of their setters, and a page background change, call UpdateScrollButtonStyle, which turns them
 * into the four Effective properties the view draws. With ModelUseDefault on, the style is derived
 * from the page background and a fixed border width; otherwise the page set's own colors and width
 * are used. A single tap runs the grid's scroll command for the button's direction, and disposal
 * releases the binding context.
 */
using System.Diagnostics.CodeAnalysis;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Briteza.Access;

namespace Snap.Core.ViewModels.Content
{
    public class ScrollButtonViewModel : ButtonViewModelBase<ScrollingButton>
    {
        #region Static Fields

        /// <summary>
        /// Border width used whenever the default style is on, regardless of the page set's own
        /// width.
        /// </summary>
        private static readonly float DefaultBorderWidth = 2;

        #endregion

        #region Fields

        /// <summary>
        /// Raw values received from the page set. Null colors are turned into Clear only when the
        /// effective values are computed.
        /// </summary>
        private BritezaColor _modelArrowColor;
        private BritezaColor _modelBackgroundColor;
        private BritezaColor _modelBorderColor;
        private float _modelBorderWidth;
        private bool _modelUseDefault;
        /// <summary>
        /// Values the view reads. They are written only by UpdateScrollButtonStyle through their
        /// private setters.
        /// </summary>
        private BritezaColor _effectiveBackgroundColor;
        private BritezaColor _effectiveBorderColor;
        private BritezaColor _effectiveArrowColor;
        private float _effectiveBorderWidth;

        /// <summary>
        /// Use default scroll button style.
        /// </summary>
        public bool ModelUseDefault
        {
            get { return _modelUseDefault; }
            // A change recomputes all four effective values at once. When the page set sends the
            // same value again, nothing is raised or recomputed.
            set
            {
                if (_modelUseDefault == value)
                {
                    return;
                }

                _modelUseDefault = value;
                RaisePropertyChanged(() => ModelUseDefault);
                UpdateScrollButtonStyle();
            }
        }

        /// <summary>
        /// Scroll buttons background color.
        /// </summary>
        private BritezaColor ModelBackgroundColor
        {
            get { return _modelBackgroundColor; }
            // While the default style is on, a change here still triggers a recompute but does not
            // alter the result, because the default branch ignores this color.
            set
            {
                if (Equals(_modelBackgroundColor, value))
                {
                    return;
                }

                _modelBackgroundColor = value;
                RaisePropertyChanged(() => ModelBackgroundColor);
                UpdateScrollButtonStyle();
            }
        }

        /// <summary>
        /// Scroll buttons border color.
        /// </summary>
        private BritezaColor ModelBorderColor
        {
            get { return _modelBorderColor; }
            set
            {
                if (Equals(_modelBorderColor, value))
                {
                    return;
                }

                _modelBorderColor = value;
                RaisePropertyChanged(() => ModelBorderColor);
                UpdateScrollButtonStyle();
            }
        }

        /// <summary>
        /// Scroll buttons arrow color.
        /// </summary>
        private BritezaColor ModelArrowColor
        {
            get { return _modelArrowColor; }
            set
            {
                if (Equals(_modelArrowColor, value))
                {
                    return;
                }

                _modelArrowColor = value;
                RaisePropertyChanged(() => ModelArrowColor);
                UpdateScrollButtonStyle();
            }
        }

        /// <summary>
        /// Scroll buttons border width.
        /// </summary>
        private float ModelBorderWidth
        {
            get { return _modelBorderWidth; }
            set
            {
                if (_modelBorderWidth == value)
                {
                    return;
                }

                _modelBorderWidth = value;
                RaisePropertyChanged(() => ModelBorderWidth);
                UpdateScrollButtonStyle();
            }
        }
        
        /// <summary>
        /// Pairs each private model property with a page-set property. Nothing else in this class
        /// writes these private setters, so the binding context built from this description is
        /// their only source.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ScrollButtonViewModel, IPageSet> PageSetBindingDescription =
            new SimpleOneWayBindingDescription<ScrollButtonViewModel, IPageSet>
            {
                {vm => vm.ModelUseDefault, m => m.UseDefaultScrollButtonStyle},
                {vm => vm.ModelBackgroundColor, m => m.ScrollButtonBackgroundColor},
                {vm => vm.ModelBorderColor, m => m.ScrollButtonBorderColor},
                {vm => vm.ModelArrowColor, m => m.ScrollButtonArrowColor},
                {vm => vm.ModelBorderWidth, m => m.ScrollButtonBorderWidth}
            };

        /// <summary>
        /// Created in OnInitializeBindings and released in Dispose; it is null before the first
        /// call and after the second.
        /// </summary>
        private SimpleOneWayBindingContext<ScrollButtonViewModel, IPageSet> _pageSetBindingContext;

        #endregion

        #region Initialization

        public ScrollButtonViewModel(GridElementViewModel parent, ScrollingButton model)
            : base(parent, model)
        {}

        #endregion

        #region Properties

        public BritezaColor EffectiveBackgroundColor
        {
            get { return _effectiveBackgroundColor; }
            private set
            {
                if (Equals(_effectiveBackgroundColor, value))
                {
                    return;
                }

                _effectiveBackgroundColor = value;
                RaisePropertyChanged(() => EffectiveBackgroundColor);
            }
        }

        public BritezaColor EffectiveBorderColor
        {
            get { return _effectiveBorderColor; }
            private set
            {
                if (Equals(_effectiveBorderColor, value))
                {
                    return;
                }

                _effectiveBorderColor = value;
                RaisePropertyChanged(() => EffectiveBorderColor);
            }
        }

        public BritezaColor EffectiveArrowColor
        {
            get { return _effectiveArrowColor; }
            private set
            {
                if (Equals(_effectiveArrowColor, value))
                {
                    return;
                }

                _effectiveArrowColor = value;
                RaisePropertyChanged(() => EffectiveArrowColor);
            }
        }

        public float EffectiveBorderWidth
        {
            get { return _effectiveBorderWidth; }
            private set
            {
                if (_effectiveBorderWidth == value)
                {
                    return;
                }

                _effectiveBorderWidth = value;
                RaisePropertyChanged(() => EffectiveBorderWidth);
            }
        }

        public bool IsScrollUpButton => Model.IsScrollUp;

        public override bool CanMove => false;

        /// <summary>
        /// In Use mode the button is active only on grid pages and inactive on any other page type.
        /// In every other mode it is always active.
        /// </summary>
        public override AccessibilityState AccessibilityState
        {
            get
            {
                if (Page.Mode == PageSetMode.Use)
                {
                    return Page.PageType != PageType.Grid
                               ? AccessibilityState.Inactive
                               : AccessibilityState.Active;
                }

                return AccessibilityState.Active;
            }
        }

        /// <summary>
        /// Computed on each read from the page's current culture, so it follows language changes
        /// without a stored field. The button's direction picks the localization key.
        /// </summary>
        public override string AudioCue
        {
            get
            {
                return IsScrollUpButton
                    ? Localizer.Instance.Localize("ScrollUpCue", Page.LanguageModel.CultureInfo)
                    : Localizer.Instance.Localize("ScrollDownCue", Page.LanguageModel.CultureInfo);
            }
        }

        #endregion

        #region ViewModelBase Members

        protected override void OnInitializeBindings()
        {
            // Binds against the PageSet current at this moment. The context is kept so Dispose can
            // release it.
            _pageSetBindingContext = new SimpleOneWayBindingContext<ScrollButtonViewModel, IPageSet>(this, PageSet, PageSetBindingDescription, true);
        }
        
        [SuppressMessage("Microsoft.MSInternal", "CA908:AvoidTypesThatRequireJitCompilationInPrecompiledAssemblies", Justification = "JIT compilation is not an issue for precomplied assemblies.")]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null-conditional call covers disposal before bindings were initialized and a
                // second disposal.
                _pageSetBindingContext?.Dispose();
                _pageSetBindingContext = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The default style depends on the page background, so a background change must trigger a
        /// recompute. In the custom branch the recompute leaves the values unchanged.
        /// </summary>
        protected override void OnPageBackgroundColorChanged()
        {
            base.OnPageBackgroundColorChanged();

            UpdateScrollButtonStyle();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Runs the grid's command for this button's direction with a null argument. If the grid
        /// has no command for that direction, the tap does nothing.
        /// </summary>
        protected override void OnSingleTap()
        {
            if (IsScrollUpButton)
            {
                GridViewModel.ScrollUpCommand?.Execute(null);
            }
            else
            {
                GridViewModel.ScrollDownCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Assigning the effective properties one by one raises a notification only for those whose
        /// value actually changes.
        /// </summary>
        private void UpdateScrollButtonStyle()
        {
            if (_modelUseDefault)
            {
                // Example: with the default style on and a null page background, the background
                // becomes Clear, the border gets the contrasting value SnapUtils computes for
                // Clear, the arrow copies the border, and the width is 2.
                EffectiveBackgroundColor = PageBackgroundColor ?? BritezaColors.Clear;
                // Must come after the background assignment, because the contrast is computed from
                // the effective background just set.
                EffectiveBorderColor = SnapUtils.ComputeContrastingLuma(EffectiveBackgroundColor);
                EffectiveArrowColor = EffectiveBorderColor;
                EffectiveBorderWidth = DefaultBorderWidth;
            }
            else
            {
                // Custom style: each unset color becomes Clear, and the width is used as given,
                // including zero.
                EffectiveBackgroundColor = _modelBackgroundColor ?? BritezaColors.Clear;
                EffectiveBorderColor = _modelBorderColor ?? BritezaColors.Clear;
                EffectiveArrowColor = _modelArrowColor ?? BritezaColors.Clear;
                EffectiveBorderWidth = _modelBorderWidth;
            }
        }

        #endregion

    }
}
