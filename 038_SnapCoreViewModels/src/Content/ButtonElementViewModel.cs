/*
 * Presents one grid button to platform views as bindable, view-agnostic state.
 * OnInitializeBindings creates four one-way binding contexts, one each for the page set, the
 * button model, the parent grid element and the power-user settings. Each context pushes values
 * into the setters below, and each setter ignores unchanged values and raises notifications for
 * itself and for every computed property that reads it. Computed properties resolve per-button
 * overrides against page-set defaults, and an optional mode-state delegate, reached through an
 * owner bound from the page set, can override visibility, interactivity, tap handling and a corner
 * indicator image. Layout helpers return rectangles in top-left-origin coordinates, and Dispose
 * tears down the contexts, usage-count subscriptions and the delegate's event handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;
using System.Linq.Expressions;
using System.Windows.Input;
using Snap.Core.Commands;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.DataStructures;
using Briteza.Device;
using Briteza.LanguageModel.Core;
using AccessMethodType = Briteza.Access.AccessMethodType;

namespace Snap.Core.ViewModels.Content
{
    /// <summary>
    /// Provides view-agnostic state for a <see cref="Button"/>.
    /// </summary>
    public class ButtonElementViewModel : ButtonViewModelBase<EntityModel.Button>, IGazeSelectionAccessibilitySelectable
    {
        #region constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">Expected to be a <see cref="GridElementViewModel"/>.</param>
        /// <param name="model"></param>
        public ButtonElementViewModel(GridElementViewModel parent, EntityModel.Button model) : base(parent, model)
        {
        }
        #endregion
        
        #region properties

        /// <summary>
        /// Bound from the parent grid element's Visible flag. ButtonVisibilityState and
        /// AccessibilityState both read it, so their notifications are raised along with its own.
        /// </summary>
        private bool GridElementVisible
        {
            get => gridElementVisible;
            set
            {
                if (gridElementVisible == value) return;
                gridElementVisible = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.ButtonVisibilityState); // dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.AccessibilityState); // dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.GridElementVisible);
            }
        }

        /// <summary>
        /// Typed alias of Model that the rest of the class uses when it needs entity-level members
        /// such as CommandSequence or ContentTypeHandler.
        /// </summary>
        public EntityModel.Button Button => Model;

        /// <summary>
        /// See <see cref="OnDoubleTap"/> for behavior.
        /// </summary>
        public ICommand DoubleTapCommand => Commands.Get(OnDoubleTap, nameof(DoubleTapCommand));

        /// <summary>
        /// Bound from the model's Disabled flag. It turns a visible button into a dimmed one, makes
        /// CanSingleTap false in most modes and drives the CopyTo accessibility result, so both
        /// dependent state notifications are raised.
        /// </summary>
        private bool Disabled
        {
            get => disabled;
            set
            {
                if (disabled == value) return;
                disabled = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.ButtonVisibilityState); // dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.AccessibilityState); // dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.Disabled);
            }
        }

        /// <summary>
        /// Bound from the model's CurrentBackgroundColor. Equals is used rather than == so two
        /// equal color values do not trigger a redundant notification.
        /// </summary>
        public BritezaColor BackgroundColor
        {
            get => backgroundColor;
            set
            {
                if (Equals(backgroundColor, value)) return;
                backgroundColor = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.BackgroundColor);
            }
        }

        public BritezaColor BorderColor
        {
            get => borderColor;
            set
            {
                if (Equals(borderColor, value)) return;
                borderColor = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.BorderColor);
            }
        }

        /// <summary>
        /// Exact float comparison, so any change in value, however small, raises a notification.
        /// </summary>
        public float BorderThickness
        {
            get => borderThickness;
            set
            {
                if (borderThickness == value) return;
                borderThickness = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.BorderThickness);
            }
        }

        public BritezaColor LabelColor
        {
            get => labelColor;
            set
            {
                if (Equals(labelColor, value)) return;
                labelColor = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.LabelColor);
            }
        }

        /// <summary>
        /// Intended for be bound to the the page set default, from <see cref="PageSetBindingDescription"/>.
        /// </summary>
        public string PageSetDefaultFontFamily
        {
            get => this.pageSetDefaultFontFamily;
            set
            {
                // Ordinal comparison treats two nulls as equal. FontKey only uses this value while
                // the model's own font family is null, but it is notified on every change anyway.
                if (string.Equals(this.pageSetDefaultFontFamily, value, StringComparison.Ordinal)) return;
                this.pageSetDefaultFontFamily = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.FontKey); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.PageSetDefaultFontFamily);
            }
        }

        /// <summary>
        /// Intended for be bound to the the page set default, from <see cref="PageSetBindingDescription"/>.
        /// </summary>
        public float PageSetDefaultFontSize
        {
            get => this.pageSetDefaultFontSize;
            set
            {
                // FontRatio and FontPointSize fall back to this size whenever ModelFontSize is
                // null, so both are notified.
                if (this.pageSetDefaultFontSize == value) return;
                this.pageSetDefaultFontSize = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.FontRatio); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.FontPointSize); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.PageSetDefaultFontSize);
            }
        }

        /// <summary>
        /// Intended for be bound to the the page set default, from <see cref="PageSetBindingDescription"/>.
        /// </summary>
        public BritezaFontStyle PageSetDefaultFontStyle
        {
            get => this.pageSetDefaultFontStyle;
            set
            {
                // FontStyle falls back to this value, and FontKey reads the Bold flag of the
                // effective style, so both dependents are notified.
                if (this.pageSetDefaultFontStyle == value) return;
                this.pageSetDefaultFontStyle = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.FontStyle); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.FontKey); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.PageSetDefaultFontStyle);
            }
        }

        /// <summary>
        /// Intended for be bound to the the page set default, from <see cref="PageSetBindingDescription"/>.
        /// </summary>
        public SmartSymLayout PageSetDefaultSmartSymLayout
        {
            get => this.pageSetDefaultSmartSymLayout;
            set
            {
                // The effective SmartSymLayout uses this value when the model has no layout of its
                // own.
                if (this.pageSetDefaultSmartSymLayout == value) return;
                this.pageSetDefaultSmartSymLayout = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.SmartSymLayout); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.PageSetDefaultSmartSymLayout);
            }
        }

        /// <summary>
        /// Intended for be bound to the the page set default, from <see cref="PageSetBindingDescription"/>.
        /// </summary>
        public LinkIndicatorStyle PageSetDefaultLinkIndicatorStyle
        {
            get => this.pageSetDefaultLinkIndicatorStyle;
            set
            {
                // The effective LinkIndicatorStyle gates IndicatorImage, ButtonStyle and
                // HasCornerTab, so all four are re-raised when this default changes.
                if (this.pageSetDefaultLinkIndicatorStyle == value) return;
                this.pageSetDefaultLinkIndicatorStyle = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.LinkIndicatorStyle); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.IndicatorImage); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.ButtonStyle); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.HasCornerTab); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.PageSetDefaultLinkIndicatorStyle);
            }
        }

        /// <summary>
        /// Intended for be bound to the the page set default, from <see cref="PageSetBindingDescription"/>.
        /// </summary>
        public BritezaColor PageSetLinkIndicatorCornerTabColor
        {
            get => pageSetLinkIndicatorCornerTabColor;
            set
            {
                // No computed property here reads the corner tab color, so only its own
                // notification is raised.
                if (Equals(this.pageSetLinkIndicatorCornerTabColor, value)) return;
                this.pageSetLinkIndicatorCornerTabColor = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.PageSetLinkIndicatorCornerTabColor);
            }
        }

        /// <summary>
        /// Read only by CalcButtonUsageCountFrame. No frame notification is raised here, so views
        /// must lay the badges out again themselves when this changes.
        /// </summary>
        public bool PageSetShowUsageCount
        {
            get => pageSetShowUsageCount;
            set
            {
                if (pageSetShowUsageCount == value) return;
                pageSetShowUsageCount = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.PageSetShowUsageCount);
            }
        }

        /// <summary>
        /// Controls whether the modeling count badge takes part in the usage count frame, in the
        /// same way as PageSetShowUsageCount.
        /// </summary>
        public bool PageSetShowModelingUsageCount
        {
            get => pageSetShowModelingUsageCount;
            set
            {
                if (pageSetShowModelingUsageCount == value) return;
                pageSetShowModelingUsageCount = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.PageSetShowModelingUsageCount);
            }
        }

        /// <summary>
        /// Null means the button has no font size of its own and inherits the page-set default.
        /// </summary>
        private float? ModelFontSize
        {
            get => modelFontSize;
            set
            {
                if (Nullable.Equals(modelFontSize, value)) return;
                modelFontSize = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.FontRatio); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.FontPointSize); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.ModelFontSize);
            }
        }

        /// <summary>
        /// The effective font ratio. With a model size of null and a page-set size of 18 this
        /// yields 18, and with a model size of 24 it yields 24.
        /// </summary>
        public float FontRatio => this.ModelFontSize ?? this.PageSetDefaultFontSize;

        /// <summary>
        /// Scales the ratio against the parent element's grid rectangle and the layout values. Only
        /// the font-size setters raise this property, so a change of grid rectangle alone is not
        /// announced from here.
        /// </summary>
        public float FontPointSize => GridLayoutHelper.GetSuggestedFontSize(
            this.Parent.ElementPlacement.GridRect, this.GridLayoutValues, this.FontRatio);

        /// <summary>
        /// Null means the button inherits the page-set font style.
        /// </summary>
        private BritezaFontStyle? ModelFontStyle
        {
            get => modelFontStyle;
            set
            {
                if (Nullable.Equals(modelFontStyle, value)) return;
                modelFontStyle = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.FontStyle); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.FontKey); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.ModelFontStyle);
            }
        }

        /// <summary>
        /// Falls back to the page-set style whenever the button sets no style.
        /// </summary>
        public BritezaFontStyle FontStyle => this.ModelFontStyle ?? this.PageSetDefaultFontStyle;

        /// <summary>
        /// A null family falls through to the page-set default in FontKey.
        /// </summary>
        private string ModelFontFamily
        {
            get => this.modelFontFamily;
            set
            {
                if (string.Equals(this.modelFontFamily, value, StringComparison.Ordinal)) return;
                this.modelFontFamily = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.FontKey); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.ModelFontFamily);
            }
        }

        /// <summary>
        /// Asks the font service for the closest font id to the effective family. Only the Bold
        /// flag of the effective style is passed along, so other style flags do not affect the key.
        /// </summary>
        public string FontKey =>
            this._fontService.GetBestMatchingFontId(
                this.ModelFontFamily ?? this.PageSetDefaultFontFamily,
                this.FontStyle.HasFlag(BritezaFontStyle.Bold));

        /// <summary>
        /// Null means the button inherits the page-set SmartSym layout.
        /// </summary>
        private SmartSymLayout? ModelSmartSymLayout
        {
            get => modelSmartSymLayout;
            set
            {
                if (Nullable.Equals(modelSmartSymLayout, value)) return;
                modelSmartSymLayout = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.SmartSymLayout); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.ModelSmartSymLayout);
            }
        }

        /// <summary>
        /// The effective layout. It picks the usage count arrangement and is the layout views are
        /// expected to pass to the indicator frame helpers.
        /// </summary>
        public SmartSymLayout SmartSymLayout => this.ModelSmartSymLayout ?? this.PageSetDefaultSmartSymLayout;

        /// <summary>
        /// Null means the button inherits the page-set link indicator style.
        /// </summary>
        private LinkIndicatorStyle? ModelLinkIndicatorStyle
        {
            get => modelLinkIndicatorStyle;
            set
            {
                if (Nullable.Equals(modelLinkIndicatorStyle, value)) return;
                modelLinkIndicatorStyle = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.LinkIndicatorStyle); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.IndicatorImage); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.ButtonStyle); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.HasCornerTab); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.ModelLinkIndicatorStyle);
            }
        }

        /// <summary>
        /// The effective style that gates IndicatorImage (Icons), ButtonStyle (Folders) and
        /// HasCornerTab (CornerTab).
        /// </summary>
        public LinkIndicatorStyle LinkIndicatorStyle => this.ModelLinkIndicatorStyle ?? this.PageSetDefaultLinkIndicatorStyle;

        /// <summary>
        /// Requires both the bound ShowSymbolIds setting and the power-user enabled switch. A
        /// notification is raised only when the bound value changes, not when IsEnabled alone
        /// changes.
        /// </summary>
        public bool IsSymbolIdVisible => powerUserIsSymbolIdVisible && this._globalSettings.PowerUser.IsEnabled;

        /// <summary>
        /// Bound from PowerUserSettings.ShowSymbolIds through its own binding context.
        /// </summary>
        private bool PowerUserIsSymbolIdVisible
        {
            get => powerUserIsSymbolIdVisible;
            set
            {
                if (powerUserIsSymbolIdVisible == value) return;
                powerUserIsSymbolIdVisible = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.IsSymbolIdVisible);
                RaisePropertyChanged(ButtonElementViewModelKeys.PowerUserIsSymbolIdVisible);
            }
        }

        /// <summary>
        /// Intended for be bound to the the model, from <see cref="ButtonBindingDescription"/>.
        /// Dependent bindings will be computed appropriately.
        /// </summary>
        public bool GrammarIsRightToLeft => ButtonLanguageModel.CultureInfo.TextInfo.IsRightToLeft;

        /// <summary>
        /// Intended for be bound to the the model, from <see cref="ButtonBindingDescription"/>.
        /// Dependent bindings will be computed appropriately.
        /// </summary>
        private ILanguageModel ButtonLanguageModel
        {
            // The language model decides the text direction. That direction picks between the
            // left-to-right and right-to-left image tables used by both indicator lookups.
            get => _buttonLanguageModel;
            set
            {
                if (Equals(_buttonLanguageModel, value)) return;
                _buttonLanguageModel = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.GrammarIsRightToLeft); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.ButtonLanguageModel);
                // The indicator image is recomputed because the right-to-left table may hold a
                // different resource. Passing force false leaves display gated by
                // LinkIndicatorStyle.
                this.SetIndicatorImage(GetIndicatorImage(this.CommandFlags, this._buttonLanguageModel, this._resourceService), force: false, notify: true);
                // The mode-state indicator is refreshed too, because it also takes its table from
                // the language direction.
                this.UpdateModeStateIndicatorImage();
            }
        }

        /// <summary>
        /// Intended for be bound to the the model, from <see cref="ButtonBindingDescription"/>.
        /// Dependent bindings will be computed appropriately.
        /// </summary>
        private ButtonCommandFlags CommandFlags
        {
            get => _commandFlags;
            set
            {
                // Bound from the model's command flags. Screen-change and accessibility results
                // depend on them, so both are notified.
                if (_commandFlags == value) return;
                _commandFlags = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.WillChangeScreen); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.AccessibilityState); // Dependent property
                RaisePropertyChanged(ButtonElementViewModelKeys.CommandFlags);
                // All three flag-derived caches are rebuilt from the new flags. With force false,
                // each one is shown only when the effective LinkIndicatorStyle selects it.
                this.SetIndicatorImage(GetIndicatorImage(this._commandFlags, this.ButtonLanguageModel, this._resourceService), force: false, notify: true);
                this.SetButtonStyle(GetButtonStyle(this._commandFlags), force: false, notify: true);
                this.SetHasCornerTab(GetHasCornerTab(this._commandFlags), force: false, notify: true);
            }
        }

        /// <summary>
        /// A property used as a hint by user interface elements
        /// to determine how to display a button, reflecting the
        /// concept of a button's visibility as described in the
        /// user interface design spec.
        /// </summary>
        public ButtonVisibilityState ButtonVisibilityState
        {
            // The precedence is: the mode-state delegate when present, then the grid element's own
            // visibility, then a per-mode fallback for hidden elements.
            get
            {
                // With a delegate, GridElementVisible is ignored. Dimmed is checked before
                // NotLive, so flags Dimmed|NotLive give Dimmed, NotLive alone gives Hidden, and
                // neither gives Visible or Dimmed depending on Disabled.
                if (ButtonModeStateDelegate != null)
                {
                    var flags = ButtonModeStateDelegate.GetButtonVisualStateFlagsForMode(this.Mode);
                    if (flags.HasFlag(ButtonVisualStateFlags.Dimmed))
                        return ButtonVisibilityState.Dimmed;
                    if (flags.HasFlag(ButtonVisualStateFlags.NotLive))
                        return ButtonVisibilityState.Hidden;
                    return this.Disabled ? ButtonVisibilityState.Dimmed : ButtonVisibilityState.Visible;
                }
                // Without a delegate, a visible element is Visible, or Dimmed when the button is
                // disabled.
                if (this.GridElementVisible)
                    return this.Disabled ? ButtonVisibilityState.Dimmed : ButtonVisibilityState.Visible;
                // A hidden element is still drawn dimmed in CopyTo, Edit and Search, so it can be
                // targeted or edited. In every other mode it is Hidden.
                switch (this.Mode)
                {
                    default:
                        {
                            return ButtonVisibilityState.Hidden;
                        }

                    case PageSetMode.CopyTo:
                    case PageSetMode.Edit:
                    case PageSetMode.Search:
                        {
                            return ButtonVisibilityState.Dimmed;
                        }
                }
            }
        }

        /// <summary>
        /// Intended for be bound to the the page set default, from <see cref="PageSetBindingDescription"/>.
        /// Or bound to the the model, from <see cref="ButtonBindingDescription"/>. Dependent bindings will be computed
        /// appropriately.
        /// </summary>
        public IBritezaImage IndicatorImage => indicatorImage.Item2 || LinkIndicatorStyle == LinkIndicatorStyle.Icons ? indicatorImage.Item1 : null;

        /// <summary>
        /// Intended for be bound to the the page set default, from <see cref="PageSetBindingDescription"/>.
        /// Or bound to the the model, from <see cref="ButtonBindingDescription"/>. Dependent bindings will be computed
        /// appropriately.
        /// </summary>
        public IBritezaImage ModeStateIndicatorImage
        {
            // Assigned only by UpdateModeStateIndicatorImage, and cleared to null whenever the
            // delegate owner changes.
            get => modeStateIndicatorImage;
            private set
            {
                if (Equals(modeStateIndicatorImage, value)) return;
                modeStateIndicatorImage = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.ModeStateIndicatorImage);
            }
        }

        /// <summary>
        /// Intended for be bound to the the page set default, from <see cref="PageSetBindingDescription"/>.
        /// Or bound to the the model, from <see cref="ButtonBindingDescription"/>. Dependent bindings will be computed
        /// appropriately.
        /// </summary>
        public ButtonStyle ButtonStyle => buttonStyle.Item2 || LinkIndicatorStyle == LinkIndicatorStyle.Folders ? buttonStyle.Item1 : ButtonStyle.Standard;

        /// <summary>
        /// Intended for be bound to the the page set default, from <see cref="PageSetBindingDescription"/>.
        /// Or bound to the the model, from <see cref="ButtonBindingDescription"/>. Dependent bindings will be computed
        /// appropriately.
        /// </summary>
        public bool HasCornerTab => cornerTab.Item2 ? cornerTab.Item1 : LinkIndicatorStyle == LinkIndicatorStyle.CornerTab && cornerTab.Item1;

        /// <summary>
        /// Intended for be bound to the the model, from <see cref="ButtonBindingDescription"/>.
        /// </summary>
        public ButtonUsageCount UsageCount
        {
            // Bound from the model's CachedUsageCount. The count object is mutable, so its own
            // property changes are forwarded as well.
            get => usageCount;
            private set
            {
                if (Equals(usageCount, value)) return;

                // Subscriptions to the previous count object are disposed before the swap, so its
                // later changes no longer re-raise UsageCount on this view model.
                _buttonUsageCountSubscription?.Dispose();
                _buttonUsageCountSubscription = null;
                _buttonModelingUsageCountSubscription?.Dispose();
                _buttonModelingUsageCountSubscription = null;

                usageCount = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.UsageCount);

                // Both Count and ModelingCount go to the same handler, which re-raises UsageCount
                // so that views read the same object again. The returned handles are kept for
                // disposal.
                if (usageCount != null)
                {
                    _buttonUsageCountSubscription = usageCount.SafeWeakSubscribe<int>(nameof(usageCount.Count), OnButtonUsageCountChanged);
                    _buttonModelingUsageCountSubscription = usageCount.SafeWeakSubscribe<int>(nameof(usageCount.ModelingCount), OnButtonUsageCountChanged);
                }
            }
        }

        /// <summary>
        /// False on transient pages and in CopyTo mode. OnModeChanged re-raises it because the mode
        /// part can change at any time.
        /// </summary>
        public bool CanShowUsageCount => !(Page is TransientPage) && Mode != PageSetMode.CopyTo;

        /// <summary>
        /// Buttons can always be moved, whatever their content or mode.
        /// </summary>
        public override bool CanMove => true;

        public override bool PlaySelectionFeedbackSound
        {
            get
            {
                // In CopyTo a tap only picks a copy target, so the feedback sound always plays.
                if (this.Page.Mode == PageSetMode.CopyTo)
                    return true;

                // For command buttons, feedback is suppressed as soon as one command reports that
                // it will make a sound, so the two sounds do not overlap. Otherwise it plays.
                if (this.Button.CommandFlags.HasFlag(ButtonCommandFlags.HasCommands))
                {
                    foreach (var command in this.Button.CommandSequence.Commands)
                    {
                        if (command.WillProduceSound(this.Button))
                            return false;
                    }
                    return true;
                }
                else
                {
                    // Without commands, feedback plays unless the content handler reports a sound.
                    // A null handler counts as producing no sound.
                    return this.Button.ContentTypeHandler?.WillProduceSound != true;
                }
            }
        }

        /// <inheritdoc cref="Button.WillChangeScreen"/>
        public override bool WillChangeScreen
        {
            get
            {
                // Uses the bound CommandFlags. Without commands the content handler decides, and a
                // null handler yields false.
                if (!this.CommandFlags.HasFlag(ButtonCommandFlags.HasCommands))
                {
                    return this.Button.ContentTypeHandler?.WillChangeScreen ?? false;
                }

                // Commands are checked in order. The result is true at the first command that
                // changes screen, or, while in visit mode, at the first command that takes part in
                // visit mode without extending it. Otherwise it is false.
                foreach (var commandHandler in this.Button.CommandSequence.Commands)
                {
                    if (commandHandler.WillChangeScreen(this.Button))
                        return true;
                    // Only the last command *or* the last command before VisitMode.Resume
                    // (whichever comes first) is checked for side-effect on VisitMode.
                    if (this.PageSet.Navigator.InVisitMode && commandHandler.ParticipatesInVisitMode && !commandHandler.ExtendsVisitMode)
                        return true;
                }

                return false;
            }
        }

        /// <inheritdoc/>
        public override string AudioCueLanguage => this.Button.LanguageModel.Name;

        /// <inheritdoc/>
        public override IBritezaSound AudioCueRecording => this.Button.IsAudioCueRecordingUsable ? this.Button.AudioCueRecording : null;

        /// <summary>
        /// Intended for be bound to the the model, from <see cref="PageSetBindingDescription"/>.
        /// Dependent bindings will be computed appropriately.
        /// </summary>
        public IButtonModeStateDelegateOwner ButtonModeStateDelegateOwner
        {
            get => this._buttonModeStateDelegateOwner;
            set
            {
                // Equal owners are ignored, so the delegate is not looked up again for the same
                // owner.
                if (Equals(this._buttonModeStateDelegateOwner, value)) return;
                // The old delegate is unhooked first, so its update events stop reaching this
                // button before the new one is attached.
                if (ButtonModeStateDelegate != null)
                {
                    ButtonModeStateDelegate.ButtonModeStateUpdated -= this.OnButtonModeStateUpdated;
                    ButtonModeStateDelegate = null;
                }
                // The mode-state image is cleared here and recomputed at the end, once the new
                // delegate, if any, is known.
                ModeStateIndicatorImage = null;

                this._buttonModeStateDelegateOwner = value;
                this.RaisePropertyChanged(ButtonElementViewModelKeys.ButtonModeStateDelegateOwner);

                if (this._buttonModeStateDelegateOwner != null)
                {
                    // The owner may return null for this model. The button then behaves as if it
                    // had no delegate.
                    ButtonModeStateDelegate = this._buttonModeStateDelegateOwner.GetButtonModeStateDelegate(this.Model);
                    if (ButtonModeStateDelegate != null)
                    {
                        ButtonModeStateDelegate.ButtonModeStateUpdated += this.OnButtonModeStateUpdated;
                    }
                }
                // Runs even when the owner is null, which leaves the image null because the flags
                // default to None.
                UpdateModeStateIndicatorImage();
            }
        }

        public IButtonModeStateDelegate ButtonModeStateDelegate
        {
            get => buttonModeStateDelegate;
            private set
            {
                // Visibility and accessibility both consult the delegate, so they are re-raised
                // whenever it changes.
                if (Equals(this.buttonModeStateDelegate, value)) return;
                this.buttonModeStateDelegate = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.ButtonVisibilityState); 
                RaisePropertyChanged(ButtonElementViewModelKeys.AccessibilityState);
                RaisePropertyChanged(ButtonElementViewModelKeys.ButtonModeStateDelegate);
            }
        }

        /// <inheritdoc/>
        public override bool PauseAccessible => this.Button.CommandSequence.Commands.Any(c => c is PauseAccessMethod);

        /// <inheritdoc cref="Button.ContentType"/>
        public override AccessibilityState AccessibilityState
        {
            get
            {
                // Hidden always wins and makes the button inactive before any other check.
                if (this.ButtonVisibilityState == ButtonVisibilityState.Hidden)
                    return AccessibilityState.Inactive;

                // In CopyTo only Disabled matters, and the access method and base state are
                // skipped.
                if (this.Page.Mode == PageSetMode.CopyTo)
                    return this.Disabled ? AccessibilityState.Inactive : AccessibilityState.Active;

                // If the currently selected access method will be blocked by
                // this button, mark it as updateable but disabled.
                if (!this.ActiveForAccessMethod(this.PageSet?.User?.AccessMethodType))
                    return AccessibilityState.Inactive;

                // Only an Inactive base state is ever overridden below. Every other base state
                // passes through unchanged.
                var baseState = base.AccessibilityState;

                if (baseState == AccessibilityState.Inactive && this.Button.ContentType == ButtonContentType.Simple)
                    return AccessibilityState.Active; // the exit button is always enabled for the user even when command extends visitmode.
                return baseState;
            }
        }

        /// <summary>
        /// Bound from the model's EyeGazeDwellTime. Null means the button sets no dwell time of its
        /// own.
        /// </summary>
        public int? CustomDwellTime
        {
            get => customDwellTime;
            set
            {
                if (Nullable.Equals(customDwellTime, value)) return;
                customDwellTime = value;
                RaisePropertyChanged(ButtonElementViewModelKeys.CustomDwellTime);
            }
        }

        /// <summary>
        /// Only returns a boolean value for weighted eye gaze buttons. Otherwise, return a null value.
        /// </summary>
        public bool? WeightOnly => null;

        #endregion

        #region public methods

        /// <summary>
        /// Calculates the rect to place the indicator image within the button bounds.
        /// Assumes the platform's origin to the top-left of the screen.
        /// </summary>
        public BritezaRect CalcIndicatorFrame(float boundsLeft, float boundsTop, float boundsWidth, float boundsHeight, SmartSymLayout layout)
        {
            // Every size comes from the grid's margin factor. The badge is a square 2×inset on a
            // side, held half an inset from the edges it hugs.
            var inset = GridViewModel.GridLayoutValues.ComputeMarginFactor();
            var boundsBottom = boundsTop + boundsHeight;
            var boundsRight = boundsLeft + boundsWidth;

            var x = 0f;
            var y = 0f;
            var height = 0f;
            var width = 0f;

            // With bounds (0,0,100,80) and inset 10, the default case gives (75,5,20,20), which is
            // top-right. TextLeftImageRight gives (75,55), bottom-right, and TextTopImageBottom
            // gives (5,55), bottom-left.
            switch (layout)
            {
                case SmartSymLayout.TextLeftImageRight:
                    x = boundsRight - inset * 2.5f;
                    y = boundsBottom - 2.5f * inset;
                    width = inset * 2f;
                    height = inset * 2f;
                    break;
                case SmartSymLayout.TextTopImageBottom:
                    x = boundsLeft + inset * 0.5f;
                    y = boundsBottom - inset * 2.5f;
                    width = inset * 2f;
                    height = inset * 2f;
                    break;
                case SmartSymLayout.ImageOnly:
                case SmartSymLayout.TextOnly:
                case SmartSymLayout.TextBottomImageTop:
                case SmartSymLayout.TextRightImageLeft:
                default:
                    x = boundsRight - inset * 2.5f;
                    y = boundsTop + inset * 0.5f;
                    width = inset * 2f;
                    height = inset * 2f;
                    break;
            }

            // Rounding keeps the frame on whole units so the badge edges do not blur.
            return new BritezaRect(x, y, width, height).Round();
        }

        /// <summary>
        /// Calculates the rect to place the mode state indicator image within the button bounds.
        /// Assumes the platform's origin to the top-left of the screen.
        /// </summary>
        public BritezaRect CalcModeStateIndicatorFrame(float boundsLeft, float boundsTop, float boundsWidth, float boundsHeight, SmartSymLayout layout)
        {
            // Uses the same inset and badge size as CalcIndicatorFrame but places the badge in a
            // different corner for each layout, so the two indicators do not overlap.
            var inset = GridViewModel.GridLayoutValues.ComputeMarginFactor();
            var boundsBottom = boundsTop + boundsHeight;
            var boundsRight = boundsLeft + boundsWidth;

            var x = 0f;
            var y = 0f;
            var height = 0f;
            var width = 0f;

            // With bounds (0,0,100,80) and inset 10, the default case gives (5,5,20,20), which is
            // top-left. TextLeftImageRight gives bottom-left (5,55), and TextTopImageBottom gives
            // bottom-right (75,55).
            switch (layout)
            {
                case SmartSymLayout.TextLeftImageRight:
                    x = boundsLeft + inset * 0.5f;
                    y = boundsBottom - inset * 2.5f;
                    width = inset * 2f;
                    height = inset * 2f;
                    break;
                case SmartSymLayout.TextTopImageBottom:
                    x = boundsRight - inset * 2.5f;
                    y = boundsBottom - 2.5f * inset;
                    width = inset * 2f;
                    height = inset * 2f;
                    break;
                case SmartSymLayout.ImageOnly:
                case SmartSymLayout.TextOnly:
                case SmartSymLayout.TextBottomImageTop:
                case SmartSymLayout.TextRightImageLeft:
                default:
                    x = boundsLeft + inset * 0.5f;
                    y = boundsTop + inset * 0.5f;
                    width = inset * 2f;
                    height = inset * 2f;
                    break;
            }

            return new BritezaRect(x, y, width, height).Round();
        }

        /// <summary>
        /// Calculates the frame to place the union of the usage count and modeling usage count within the button bounds.
        /// Assumes the platform's origin to the top-left of the screen.
        /// </summary>
        public BritezaRect CalcButtonUsageCountFrame(float boundsLeft, float boundsTop, float boundsWidth, float boundsHeight, Func<BritezaSize> measureCountText, Func<BritezaSize> measureModelingCountText)
        {
            // Both measure callbacks are called whatever the show flags are. Each size is padded
            // by 6 horizontally (padding 5 plus inset 1) and 1 vertically (padding 0 plus inset
            // 1).
            var usageCountBadgeSize = measureCountText().Pad(
                xPadding: UsageCountHorizontalPadding + UsageCountInset,
                yPadding: UsageCountVerticalPadding + UsageCountInset);
            var modelingCountBadgeSize = measureModelingCountText().Pad(
                xPadding: UsageCountHorizontalPadding + UsageCountInset,
                yPadding: UsageCountVerticalPadding + UsageCountInset);

            var inset = GridViewModel.GridLayoutValues.ComputeMarginFactor();
            var boundsRight = boundsLeft + boundsWidth;

            var width = 0f;
            var height = 0f;

            float x, y;
            // Switches on the effective SmartSymLayout, not on a caller-given layout, and stacks
            // the badges along whichever axis leaves the image area clear.
            switch (this.SmartSymLayout)
            {
                // The badges sit side by side, centered horizontally and one inset below the top.
                // With widths 30 and 40, both shown, and bounds (0,_,100,_), the width is 77 and x
                // is 11.5 before rounding. The height is the taller badge even if only one is
                // shown.
                case SmartSymLayout.ImageOnly:
                    if (this.PageSetShowUsageCount)
                        width += usageCountBadgeSize.Width;
                    if (this.PageSetShowModelingUsageCount)
                        width += modelingCountBadgeSize.Width;
                    if (this.PageSetShowUsageCount && this.PageSetShowModelingUsageCount)
                        width += UsageCountSpacing;
                    height = Math.Max(usageCountBadgeSize.Height, modelingCountBadgeSize.Height);
                    x = boundsLeft + (boundsWidth - width) / 2f;
                    y = boundsTop + inset;
                    break;
                // The badges are stacked vertically, one inset from the left edge and centered
                // vertically. The spacing of 7 is added only when both badges are shown.
                case SmartSymLayout.TextTopImageBottom:
                    if (this.PageSetShowUsageCount)
                        height += usageCountBadgeSize.Height;
                    if (this.PageSetShowModelingUsageCount)
                        height += modelingCountBadgeSize.Height;
                    if (this.PageSetShowUsageCount && this.PageSetShowModelingUsageCount)
                        height += UsageCountSpacing;
                    width = Math.Max(usageCountBadgeSize.Width, modelingCountBadgeSize.Width);
                    x = boundsLeft + inset;
                    y = boundsTop + (boundsHeight - height) / 2f;
                    break;
                // Stacked as in the previous case but right-aligned, one inset from the right
                // edge. If neither count is shown, the height is 0 while the width is still the
                // wider badge.
                default:
                    if (this.PageSetShowUsageCount)
                        height += usageCountBadgeSize.Height;
                    if (this.PageSetShowModelingUsageCount)
                        height += modelingCountBadgeSize.Height;
                    if (this.PageSetShowUsageCount && this.PageSetShowModelingUsageCount)
                        height += UsageCountSpacing;
                    width = Math.Max(usageCountBadgeSize.Width, modelingCountBadgeSize.Width);
                    x = boundsRight - width - inset;
                    y = boundsTop + (boundsHeight - height) / 2f;
                    break;
            }

            return new BritezaRect(x, y, width, height).Round();
        }

        /// <summary>
        /// Calculates the rect of the corner tab style indicator within the button bounds.
        /// Assumes the platform's origin to the top-left of the screen.
        /// </summary>
        public BritezaRect CalcCornerTabFrame(float boundsLeft, float boundsTop, float boundsWidth, float boundsHeight)
        {
            // The tab size is 40% of the smaller nominal cell dimension, capped at 65. For
            // example, 200×120 gives 48 and 300×300 gives 65. It uses the nominal size, not the
            // bounds, and is anchored top-right without rounding.
            var cornerSize = Math.Min(65f, Math.Min(GridLayoutValues.NominalSize.Width, GridLayoutValues.NominalSize.Height) * 0.4f);
            return new BritezaRect(
                left: boundsLeft + boundsWidth - cornerSize,
                top: boundsTop,
                width: cornerSize,
                height: cornerSize);
        }

        /// <summary>
        /// Static, so callers can resolve an image without an instance. A null language model falls
        /// back to the left-to-right table.
        /// </summary>
        public static IBritezaImage GetIndicatorImage(ButtonCommandFlags flags, ILanguageModel languageModel, IResourceService resourceService)
        {
            var indicatorSet = languageModel == null
                ? _indicatorImages
                : (languageModel.CultureInfo.TextInfo.IsRightToLeft ? _indicatorImagesRtl : _indicatorImages);

            // The flags are tried in a fixed order: Visit, then Navigate, then NavigateBack, then
            // Atlas. The first flag set wins, and with none set the result is null.
            if (flags.HasFlag(ButtonCommandFlags.VisitIcon))
            {
                return resourceService.GetImage(indicatorSet[ButtonCommandFlags.VisitIcon]);
            }

            if (flags.HasFlag(ButtonCommandFlags.NavigateIcon))
            {
                return resourceService.GetImage(indicatorSet[ButtonCommandFlags.NavigateIcon]);
            }

            if (flags.HasFlag(ButtonCommandFlags.NavigateBackIcon))
            {
                return resourceService.GetImage(indicatorSet[ButtonCommandFlags.NavigateBackIcon]);
            }
            
            if (flags.HasFlag(ButtonCommandFlags.AtlasIcon))
            {
                return resourceService.GetImage(indicatorSet[ButtonCommandFlags.AtlasIcon]);
            }

            return null;
        }

        /// <summary>
        /// Unlike GetIndicatorImage this is an instance method, because it uses this view model's
        /// resource service. NotPresent takes precedence over ForcedVisible, and with neither set
        /// the result is null.
        /// </summary>
        public IBritezaImage GetModeStateIndicatorImage(ButtonVisualStateFlags flags, ILanguageModel languageModel)
        {
            var indicatorSet = languageModel == null
                ? _modeStateIndicatorImages
                : (languageModel.CultureInfo.TextInfo.IsRightToLeft ? _modeStateIndicatorImagesRtl : _modeStateIndicatorImages);

            if (flags.HasFlag(ButtonVisualStateFlags.NotPresent))
            {
                return this._resourceService.GetImage(indicatorSet[ButtonVisualStateFlags.NotPresent]);
            }

            if (flags.HasFlag(ButtonVisualStateFlags.ForcedVisible))
            {
                return this._resourceService.GetImage(indicatorSet[ButtonVisualStateFlags.ForcedVisible]);
            }

            return null;
        }

        /// <summary>
        /// Only Visit and Navigate give the folder style. NavigateBack and Atlas buttons stay
        /// Standard.
        /// </summary>
        public static ButtonStyle GetButtonStyle(ButtonCommandFlags flags)
        {
            if (flags.HasFlag(ButtonCommandFlags.VisitIcon) || flags.HasFlag(ButtonCommandFlags.NavigateIcon))
               return ButtonStyle.Folder;
            return ButtonStyle.Standard;
        }

        /// <summary>
        /// Uses the same flag test as GetButtonStyle, so a corner tab candidate is always also a
        /// folder-style candidate.
        /// </summary>
        public static bool GetHasCornerTab(ButtonCommandFlags flags)
        {
            return flags.HasFlag(ButtonCommandFlags.VisitIcon) || flags.HasFlag(ButtonCommandFlags.NavigateIcon);
        }

        /// <summary>
        /// A colorized wrapper is unwrapped one level first. If the image implements both symbol
        /// interfaces, the page-set id replaces the library id. An id of 0 counts as not found.
        /// </summary>
        public static bool TryGetSymbolIdFromImage(IBritezaImage image, out int symbolId)
        {
            symbolId = 0;
            
            if (image is IColorizedImage colorizedImage)
            {
                image = colorizedImage.Source;
            }
            if (image is ILibrarySymbolImage atlasSymbol)
            {
                symbolId = atlasSymbol.LibrarySymbolId;
            }
            if (image is IPageSetImage pageSetSymbol)
            {
                symbolId = pageSetSymbol.GetLibrarySymbolId();
            }

            return symbolId != 0;
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Receives the indication image.
        /// </summary>
        protected void SetIndicatorImage(IBritezaImage image, bool force, bool notify)
        {
            // Stores (image, force). IndicatorImage returns the image when force is true or the
            // effective LinkIndicatorStyle is Icons, and null otherwise.
            this.indicatorImage = (image, force);
            if (notify)
                this.SafeRaisePropertyChanged(nameof(IndicatorImage));
        }

        protected void SetButtonStyle(ButtonStyle style, bool force, bool notify)
        {
            // Stores (style, force). ButtonStyle returns the stored style when force is true or
            // the effective style is Folders, and Standard otherwise.
            this.buttonStyle = (style, force);
            if (notify)
                this.SafeRaisePropertyChanged(nameof(ButtonStyle));
        }

        protected void SetHasCornerTab(bool hasCornerTab, bool force, bool notify)
        {
            // Stores (value, force). HasCornerTab returns the stored value when forced, and
            // otherwise only when the effective style is CornerTab.
            this.cornerTab = (hasCornerTab, force);
            if (notify)
                this.SafeRaisePropertyChanged(nameof(HasCornerTab));
        }

        /// <inheritdoc/>
        protected override void OnInitializeBindings()
        {
            // Each context pushes its source's current values into this view model through the
            // descriptions below. All four must be disposed in Dispose so the sources stop
            // updating it.
            this._pageSetBindingContext = new SimpleOneWayBindingContext<ButtonElementViewModel, EntityModel.IPageSet>(this, this.PageSet, PageSetBindingDescription);
            this._buttonBindingContext = new SimpleOneWayBindingContext<ButtonElementViewModel, EntityModel.Button>(this, this.Model, ButtonBindingDescription);
            this._gridElementBindingContext = new SimpleOneWayBindingContext<ButtonElementViewModel, GridElementViewModel>(this, this.Parent, GridElementBindingDescription);
            this._powerUserSettingsBindingContext = new SimpleOneWayBindingContext<ButtonElementViewModel, PowerUserSettings>(this, this._globalSettings.PowerUser, PowerUserSettingsBindingDescription);
        }

        /// <inheritdoc/>
        protected override bool CanSingleTap()
        {
            // In Edit any button can be tapped to select it. In CopyTo, activity pages refuse taps
            // and other pages accept only enabled buttons.
            if (this.Page.Mode == PageSetMode.Edit)
            {
                return true;
            }
            else if (this.Page.Mode == PageSetMode.CopyTo)
            {
                if (this.Page.PageType == PageType.AtlasActivity)
                {
                    return false;
                }
                else
                {
                    return !this.Disabled;
                }
            }

            // A missing delegate counts as fully interactable, so only Disabled then blocks the
            // tap. A NotLive flag blocks it even for enabled buttons.
            var flags = this.ButtonModeStateDelegate?.GetButtonInteractionStateFlagsForMode(this.Page.Mode) ?? ButtonInteractionStateFlags.FullyInteractable;
            if (flags.HasFlag(ButtonInteractionStateFlags.NotLive))
            {
                return false;
            }
            
            return !this.Disabled;
        }

        /// <inheritdoc/>
        protected override void OnSingleTap()
        {
            if (this.Page.Mode == PageSetMode.Edit)
            {
                // In Edit a tap selects the parent grid element instead of running the button's
                // actions.
                this.Parent.SelectForEditing();
            }
            else if (this.Page.Mode == PageSetMode.CopyTo)
            {
                // In CopyTo, tapping a button on an atlas folder or activity page does nothing.
                if (this.Page.PageType == PageType.AtlasFolder
                    || this.Page.PageType == PageType.AtlasActivity)
                {
                    // Adding commands to jump pages is not currently supported.
                    return;
                }

                // We don't allow duplicate CopyMessageWindowToButton commands
                // on a sequence, so disable this button if it's already there.
                var hasCopyCommand = this.Button.CommandSequence.Commands.Any(cmd => cmd is CopyMessageWindowToButton);
                // A sequence may hold at most one CopyMessageWindowToButton, so a button that
                // already has one ignores the tap.
                if (hasCopyCommand)
                {
                    return;
                }

                // Builds an edit operation that adds the copy command with the message window's
                // current effective text. The lambdas defer the grid position lookup and scroll
                // the edited cell into view when the operation applies.
                var op = new ViewModelEditElementPlacementsOperation(
                    Button.FactoryCopyMessageWindowToButtonOperation(this.PageSet.MessageWindow.GetEffectiveText(), "CopyMessageWindowToButtonChangeDescription"),
                    this.PageLayout,
                    () => GridPosition.AsEnumerable(),
                    this.PageSet.Editor,
                    (pageLayout, gridPositions) => this.PageSetViewModel?.MakeGridPositionsVisible(pageLayout, gridPositions));
                // The operation is handed to CopyToMode as the chosen target rather than run here,
                // so copy mode decides when to apply it.
                this.PageSet.CopyToMode.SelectCopyTarget(op, this.PageLayout.Page, this.GridPosition);
            }
            else
            {
                // When a delegate owner exists it takes over the tap completely, and the button's
                // own actions do not run.
                if (this.ButtonModeStateDelegateOwner != null)
                {
                    this.ButtonModeStateDelegateOwner.PerformButtonModeAction(this.Model);
                    return;
                }
                this.Button.PerformButtonActions();
            }
        }

        /// <inheritdoc/>
        protected override bool CanDoubleTap()
        {
            // Only the delegate's NoDoubleTap flag blocks a double tap. The mode is not checked
            // here because OnDoubleTap does nothing outside Edit.
            var flags = this.ButtonModeStateDelegate?.GetButtonInteractionStateFlagsForMode(this.Page.Mode) ?? ButtonInteractionStateFlags.FullyInteractable;
            if (flags.HasFlag(ButtonInteractionStateFlags.NoDoubleTap))
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        protected override void OnDoubleTap()
        {
            // Double tap acts only in Edit, where it runs the actions that a single tap would
            // otherwise replace with selection.
            if (this.Page.Mode == PageSetMode.Edit)
            {
                this.Button.PerformButtonActions();
            }
        }


        protected override void SingleTappedCommandWillExecute(AccessMethodType accessMethodType)
        {
            // The base handling runs first, and then the page set records the activation with the
            // access method that caused it.
            base.SingleTappedCommandWillExecute(accessMethodType);
            this.PageSet.TrackButtonActivation(this.Button, accessMethodType);
        }

        /// <inheritdoc/>
        protected override void OnModeChanged()
        {
            // Mode changes affect CanShowUsageCount, the hidden-element fallback in
            // ButtonVisibilityState and the delegate's per-mode flags.
            this.SafeRaisePropertyChanged(nameof(CanShowUsageCount));
            this.SafeRaisePropertyChanged(nameof(ButtonVisibilityState));
            UpdateModeStateIndicatorImage();
        }
        #endregion

        #region conform to IDisposable

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Binding contexts are released first so no more source values arrive, then the count
            // subscriptions, then the delegate handler. The delegate field is cleared directly so
            // no change notifications fire during teardown.
            if (disposing)
            {
                this._pageSetBindingContext?.Dispose();
                this._pageSetBindingContext = null;

                this._buttonBindingContext?.Dispose();
                this._buttonBindingContext = null;

                this._gridElementBindingContext?.Dispose();
                this._gridElementBindingContext = null;

                this._powerUserSettingsBindingContext?.Dispose();
                this._powerUserSettingsBindingContext = null;

                this._buttonUsageCountSubscription?.Dispose();
                this._buttonUsageCountSubscription = null;
                this._buttonModelingUsageCountSubscription?.Dispose();
                this._buttonModelingUsageCountSubscription = null;

                if (this.buttonModeStateDelegate != null)
                {
                    this.buttonModeStateDelegate.ButtonModeStateUpdated -= this.OnButtonModeStateUpdated;
                    this.buttonModeStateDelegate = null;
                }
            }
            // Base disposal always runs, whether or not disposing is true.
            base.Dispose(disposing);
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Shared by the Count and ModelingCount subscriptions. Either change re-raises UsageCount
        /// on the same object.
        /// </summary>
        private void OnButtonUsageCountChanged(object sender, PropertyChangedEventArgs args)
        {
            this.SafeRaisePropertyChanged(nameof(UsageCount));
        }

        /// <summary>
        /// Decides whether the user's access method may land on this button. Blank buttons are the
        /// only ones that can be excluded.
        /// </summary>
        private bool ActiveForAccessMethod(AccessMethodType? accessMethod)
        {
            // A blank button is a Regular button with no commands, or one whose commands are all
            // DoMessage and that has no speakable text and no usable message recording.
            bool IsBlankButton()
            {
                if (this.Button.ContentType != ButtonContentType.Regular)
                {
                    return false;
                }

                if (this.CommandFlags.HasFlag(ButtonCommandFlags.HasCommands))
                {
                    return this.Button.CommandSequence.Commands.All(cmd => cmd is DoMessage)
                        && string.IsNullOrEmpty(this.Button.GetTextToSpeak())
                        && !this.Button.IsMessageRecordingUsable;
                }

                return true;
            }

            // With no user or access method known, the button is treated as inactive.
            if (accessMethod == null)
            {
                return false;
            }

            switch (accessMethod.Value)
            {
                // Scanning skips blank buttons unless the user's ScanningScanBlankButtons setting
                // is on.
                case AccessMethodType.Scanning:
                    var isBlankButton = IsBlankButton();
                    return !isBlankButton || (isBlankButton && this.PageSet.User.Settings.ScanningScanBlankButtons);

                // Mouse dwell always skips blank buttons.
                case AccessMethodType.MouseDwell:
                    return !IsBlankButton();

                // Every other access method reaches every button.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Raised by the delegate when its per-mode state changes. It refreshes the visibility
        /// result and the mode-state image.
        /// </summary>
        private void OnButtonModeStateUpdated(object sender, EventArgs e)
        {
            this.SafeRaisePropertyChanged(nameof(ButtonVisibilityState));
            this.UpdateModeStateIndicatorImage();
        }

        /// <summary>
        /// With no delegate the flags are None, which clears the image. The lookup uses the current
        /// page mode and language direction.
        /// </summary>
        private void UpdateModeStateIndicatorImage()
        {
            ModeStateIndicatorImage = this.GetModeStateIndicatorImage(
                ButtonModeStateDelegate?.GetButtonVisualStateFlagsForMode(Page.Mode) ?? ButtonVisualStateFlags.None,
                this._buttonLanguageModel);
        }

        #endregion

        #region fields and properties

        /// <summary>
        /// Written only through GridElementVisible, so dependent notifications always accompany a
        /// change.
        /// </summary>
        private bool gridElementVisible;

        /// <summary>
        /// Services are resolved from the IoC provider while each instance is constructed, so the
        /// provider must already hold these registrations.
        /// </summary>
        private readonly IResourceService _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        private readonly IFontService _fontService = CoreIoc.Provider.Resolve<IFontService>();
        private readonly IGlobalSettings _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();

        private bool disabled;
        private BritezaColor backgroundColor;
        private BritezaColor borderColor;
        private float borderThickness;
        private BritezaColor labelColor;

        private string pageSetDefaultFontFamily;
        private float pageSetDefaultFontSize;
        private BritezaFontStyle pageSetDefaultFontStyle;
        private SmartSymLayout pageSetDefaultSmartSymLayout;
        private LinkIndicatorStyle pageSetDefaultLinkIndicatorStyle;
        private BritezaColor pageSetLinkIndicatorCornerTabColor;
        private bool pageSetShowUsageCount;
        private bool pageSetShowModelingUsageCount;

        private float? modelFontSize;
        private BritezaFontStyle? modelFontStyle;
        private string modelFontFamily;
        private SmartSymLayout? modelSmartSymLayout;
        private LinkIndicatorStyle? modelLinkIndicatorStyle;

        private bool powerUserIsSymbolIdVisible;
        /// <summary>
        /// A pair of the indicator image and its force flag, set through SetIndicatorImage.
        /// </summary>
        private (IBritezaImage, bool) indicatorImage;
        private IButtonModeStateDelegate buttonModeStateDelegate;
        private IBritezaImage modeStateIndicatorImage;
        /// <summary>
        /// A pair of the button style and its force flag, set through SetButtonStyle.
        /// </summary>
        private (ButtonStyle, bool) buttonStyle;
        /// <summary>
        /// A pair of the corner tab value and its force flag, set through SetHasCornerTab.
        /// </summary>
        private (bool, bool) cornerTab;
        private ButtonUsageCount usageCount;

        /// <summary>
        /// Set only through ButtonModeStateDelegateOwner, which also manages the delegate taken
        /// from it.
        /// </summary>
        private IButtonModeStateDelegateOwner _buttonModeStateDelegateOwner;
        /// <summary>
        /// Created in OnInitializeBindings and disposed and cleared in Dispose.
        /// </summary>
        private SimpleOneWayBindingContext<ButtonElementViewModel, global::Snap.Core.EntityModel.IPageSet> _pageSetBindingContext;
        private SimpleOneWayBindingContext<ButtonElementViewModel, global::Snap.Core.EntityModel.Button> _buttonBindingContext;
        private SimpleOneWayBindingContext<ButtonElementViewModel, GridElementViewModel> _gridElementBindingContext;
        private SimpleOneWayBindingContext<ButtonElementViewModel, global::Snap.Core.PowerUserSettings> _powerUserSettingsBindingContext;
        private ILanguageModel _buttonLanguageModel;
        private ButtonCommandFlags _commandFlags;
        private int? customDwellTime;

        /// <summary>
        /// Handles for the count subscriptions. They are replaced whenever UsageCount changes and
        /// released in Dispose.
        /// </summary>
        private IDisposable _buttonUsageCountSubscription;
        private IDisposable _buttonModelingUsageCountSubscription;

        /// <summary>
        /// Resource names for the indicator image, keyed by the single flag that GetIndicatorImage
        /// has selected. Every flag it looks up has an entry.
        /// </summary>
        private static readonly Dictionary<ButtonCommandFlags, string> _indicatorImages = new Dictionary<ButtonCommandFlags, string>
                                    {
                                        {ButtonCommandFlags.NavigateIcon, "JumpTo_TwoColors.emf"},
                                        {ButtonCommandFlags.VisitIcon, "Visit_TwoColors.emf"},
                                        {ButtonCommandFlags.NavigateBackIcon, "JumpTo_TwoColors_flipped.emf"},
                                        {ButtonCommandFlags.AtlasIcon, "atlas_indicator.emf"},
                                    };
        /// <summary>
        /// The right-to-left table maps NavigateIcon and NavigateBackIcon to each other's resources
        /// and gives VisitIcon its own right-to-left resource.
        /// </summary>
        private static readonly Dictionary<ButtonCommandFlags, string> _indicatorImagesRtl = new Dictionary<ButtonCommandFlags, string>
                                        {
                                            {ButtonCommandFlags.NavigateIcon, "JumpTo_TwoColors_flipped.emf"},
                                            {ButtonCommandFlags.VisitIcon, "Visit_TwoColors_rtl.emf"},
                                            {ButtonCommandFlags.NavigateBackIcon, "JumpTo_TwoColors.emf"},
                                            {ButtonCommandFlags.AtlasIcon, "atlas_indicator.emf"},
                                        };

        /// <summary>
        /// Only NotPresent and ForcedVisible have images, which are exactly the two flags
        /// GetModeStateIndicatorImage looks up.
        /// </summary>
        private static readonly Dictionary<ButtonVisualStateFlags, string> _modeStateIndicatorImages = new Dictionary<ButtonVisualStateFlags, string>
                                    {
                                        {ButtonVisualStateFlags.NotPresent, "vocab_planner_np.emf"},
                                        {ButtonVisualStateFlags.ForcedVisible, "vocab_planner_forced_visible.emf"},
                                    };
        private static readonly Dictionary<ButtonVisualStateFlags, string> _modeStateIndicatorImagesRtl = new Dictionary<ButtonVisualStateFlags, string>
                                        {
                                            {ButtonVisualStateFlags.NotPresent, "vocab_planner_np.emf"},
                                            {ButtonVisualStateFlags.ForcedVisible, "vocab_planner_forced_visible.emf"}
                                        };

        /// <summary>
        /// Public badge metrics, so views that draw the counts use the same padding, inset and
        /// spacing as CalcButtonUsageCountFrame.
        /// </summary>
        public static readonly float UsageCountHorizontalPadding = 5.0f;
        public static readonly float UsageCountVerticalPadding = 0.0f;
        public static readonly float UsageCountCornerRadius = 5.0f;
        public static readonly float UsageCountInset = 1f;
        public static readonly BritezaColor UsageCountFillColor = BritezaColors.PureWhite;
        public static readonly BritezaColor ModelingCountFillColor = BritezaColors.OrangeModelingCountBadge;
        public static readonly float UsageCountFontSize = 14f;
        public static readonly float UsageCountSpacing = 7;
        public static readonly float SymbolIdFontSize = 14f;
        public static readonly BritezaColor SymbolIdTextColor = BritezaColors.Black;
        public static readonly BritezaColor SymbolIdBackgroundColor = BritezaColors.White;

        /// <summary>
        /// Page-set values feed the PageSetDefault properties and the delegate owner. Each pair
        /// maps a target on this view model to its source on the page set.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonElementViewModel, EntityModel.IPageSet> PageSetBindingDescription =
            new SimpleOneWayBindingDescription<ButtonElementViewModel, EntityModel.IPageSet>
            {
                {vm => vm.PageSetDefaultFontFamily, m => m.FontFamily},
                {vm => vm.PageSetDefaultFontSize, m => m.FontSize},
                {vm => vm.PageSetDefaultFontStyle, m => m.FontStyle},
                {vm => vm.PageSetDefaultSmartSymLayout, m => m.SmartSymLayout},
                {vm => vm.PageSetDefaultLinkIndicatorStyle, m => m.LinkIndicatorStyle},
                {vm => vm.PageSetShowUsageCount, m => m.ShowButtonUsageCounts},
                {vm => vm.PageSetShowModelingUsageCount, m => m.ShowButtonModelingUsageCounts},
                {vm => vm.ButtonModeStateDelegateOwner, m => m.ButtonModeStateDelegateOwner},
                {vm => vm.PageSetLinkIndicatorCornerTabColor, m => m.LinkIndicatorCornerTabColor},
            };

        /// <summary>
        /// Button values feed both base-class members (Id, Label, Message, AudioCue, Image) and the
        /// model overrides that the computed properties here resolve against the page-set defaults.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonElementViewModel, EntityModel.Button> ButtonBindingDescription =
            new SimpleOneWayBindingDescription<ButtonElementViewModel, EntityModel.Button>
            {
                {vm => vm.Id, m => m.Id},
                {vm => vm.Label, m => m.CurrentLabel},
                {vm => vm.Disabled, m => m.Disabled},
                {vm => vm.Message, m => m.Message},
                {vm => vm.AudioCue, m => m.AudioCue},
                {vm => vm.CommandFlags, m => m.CommandFlags},
                {vm => vm.BackgroundColor, m => m.CurrentBackgroundColor},
                {vm => vm.BorderColor, m => m.BorderColor},
                {vm => vm.BorderThickness, m => m.BorderThickness},
                {vm => vm.LabelColor, m => m.LabelColor},
                {vm => vm.ModelFontSize, m => m.FontSize},
                {vm => vm.ModelFontFamily, m => m.FontFamily},
                {vm => vm.ModelFontStyle, m => m.FontStyle},
                {vm => vm.ModelSmartSymLayout, m => m.SmartSymLayout},
                {vm => vm.ModelLinkIndicatorStyle, m => m.LinkIndicatorStyle},
                {vm => vm.Image, m => m.CurrentImage},
                {vm => vm.UsageCount, m => m.CachedUsageCount},
                {vm => vm.ButtonLanguageModel, m => m.LanguageModel},
                {vm => vm.CustomDwellTime, m => m.EyeGazeDwellTime},
            };

        /// <summary>
        /// The single grid element value drives GridElementVisible.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonElementViewModel, GridElementViewModel> GridElementBindingDescription =
            new SimpleOneWayBindingDescription<ButtonElementViewModel, GridElementViewModel>
            {
                {vm => vm.GridElementVisible, vm => vm.Visible},
            };

        /// <summary>
        /// The single power-user value drives PowerUserIsSymbolIdVisible.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonElementViewModel, PowerUserSettings> PowerUserSettingsBindingDescription =
            new SimpleOneWayBindingDescription<ButtonElementViewModel, PowerUserSettings>
            {
                {vm => vm.PowerUserIsSymbolIdVisible, vm => vm.ShowSymbolIds},
            };

        #endregion
    }
}
