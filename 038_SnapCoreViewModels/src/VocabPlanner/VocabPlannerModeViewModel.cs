/*
 * Coordinates the vocab planner editing mode. It owns the top, side and bottom bars, and it
 * creates or clears the child view models for the off-state layer, the info overlay, the first-use
 * tip, the predictions panel and the side-bar labels panel. One-way binding contexts copy
 * VocabPlannerEnabled from the page set and EditorRect from the layout into this object. The
 * VocabPlannerEnabled setter then decides which layer or tip is visible. The class also acts as
 * the prediction, tools and info-overlay manager that its children call back into. Dispose
 * releases both binding contexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.ViewModels.Common;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.VocabPlanner
{
    public class VocabPlannerModeViewModel :
        SnapViewModelBase,
        IVocabPlannerPredictionManager,
        IVocabPlannerToolsManager,
        IVocabPlannerInfoOverlayManager,
        IDisposable
    {
        /// <summary>
        /// Maps the page set's VocabPlannerEnabled onto this view model's property of the same
        /// name, so page set changes drive the overlay logic in that setter.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<VocabPlannerModeViewModel, PageSet> PageSetBindingDescription =
            new SimpleOneWayBindingDescription<VocabPlannerModeViewModel, PageSet>
            {
                { vm => vm.VocabPlannerEnabled, m => m.VocabPlannerEnabled },
            };

        /// <summary>
        /// Maps the layout's EditorRect onto this view model's EditorRect.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<VocabPlannerModeViewModel, ISnapLayout> SnapLayoutBindingDescription =
            new SimpleOneWayBindingDescription<VocabPlannerModeViewModel, ISnapLayout>
            {
                { vm => vm.EditorRect, m => m.EditorRect },
            };

        private readonly IGlobalSettings _globalSettings;

        private SimpleOneWayBindingContext<VocabPlannerModeViewModel, PageSet> _pageSetBindingContext;
        private SimpleOneWayBindingContext<VocabPlannerModeViewModel, ISnapLayout> _snapLayoutBindingContext;
        /// <summary>
        /// This is the backing field for VocabPlannerEnabled. The constructor seeds it with the
        /// opposite of the page set value on purpose.
        /// </summary>
        private bool _vocabPlannerEnabled;

        public VocabPlannerModeViewModel(PageSet pageSet, ISnapLayout snapLayout, Action onDone)
        {
            this.SnapLayout = snapLayout;

            this._globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();

            // When the top bar finishes, the bottom bar's search-and-show command runs if it can
            // execute, and then the caller's onDone runs if it is not null. The bottom bar is
            // assigned only after this line, so this callback must not fire during construction.
            this.VocabPlannerTopBarViewModel = new VocabPlannerTopBarViewModel(pageSet, this, onDone: () =>
            {
                if (this.VocabPlannerBottomBarViewModel.SearchAndShowCommand.CanExecute())
                {
                    this.VocabPlannerBottomBarViewModel.SearchAndShowCommand.Execute();
                }

                onDone?.Invoke();
            });
            this.VocabPlannerBottomBarViewModel = new VocabPlannerBottomBarViewModel(pageSet, this);
            // The side bar's label toggle creates a labels panel when none is open and otherwise
            // hides the open one, so repeated toggles switch it on and off.
            this.VocabPlannerSideBarViewModel = new VocabPlannerSideBarViewModel(pageSet, this, toggleLabelsAction: () =>
            {
                if (this.VocabPlannerSideBarLabelsViewModel == null)
                {
                    this.VocabPlannerSideBarLabelsViewModel = new VocabPlannerSideBarLabelsViewModel(this.VocabPlannerSideBarViewModel);
                    return;
                }

                this.HideLabelsPanel();
            });

            // Starting from the inverted value guarantees that the immediate binding update below
            // finds a difference. That makes the setter run its side effects for the initial
            // state: the off-state layer when the planner is disabled, or the first-use tip when
            // it is enabled.
            this._vocabPlannerEnabled = !pageSet.VocabPlannerEnabled;

            // With updateImmediately set to true, current model values are copied into this object
            // at construction, so both contexts must be created after the child view models they
            // may affect.
            this._pageSetBindingContext =
                new SimpleOneWayBindingContext<VocabPlannerModeViewModel, PageSet>(this, pageSet, PageSetBindingDescription, updateImmediately: true);
            this._snapLayoutBindingContext =
                new SimpleOneWayBindingContext<VocabPlannerModeViewModel, ISnapLayout>(this, this.SnapLayout, SnapLayoutBindingDescription, updateImmediately: true);
        }

        private VocabPlannerTopBarViewModel _vocabPlannerTopBarViewModel;
        public VocabPlannerTopBarViewModel VocabPlannerTopBarViewModel
        {
            get => this._vocabPlannerTopBarViewModel;
            private set
            {
                if (Equals(this._vocabPlannerTopBarViewModel, value))
                {
                    return;
                }

                this._vocabPlannerTopBarViewModel = value;
                this.RaisePropertyChanged(() => this.VocabPlannerTopBarViewModel);
            }
        }

        public VocabPlannerSideBarViewModel VocabPlannerSideBarViewModel { get; }

        public VocabPlannerBottomBarViewModel VocabPlannerBottomBarViewModel { get; }

        private VocabPlannerOffObfuscatorViewModel _vocabPlannerOffObfuscatorViewModel;
        public VocabPlannerOffObfuscatorViewModel VocabPlannerOffObfuscatorViewModel
        {
            get => this._vocabPlannerOffObfuscatorViewModel;
            private set
            {
                if (Equals(this._vocabPlannerOffObfuscatorViewModel, value))
                {
                    return;
                }

                this._vocabPlannerOffObfuscatorViewModel = value;
                this.RaisePropertyChanged(() => this.VocabPlannerOffObfuscatorViewModel);
            }
        }

        private VocabPlannerInfoOverlayViewModel _vocabPlannerInfoOverlayViewModel;
        public VocabPlannerInfoOverlayViewModel VocabPlannerInfoOverlayViewModel
        {
            get => this._vocabPlannerInfoOverlayViewModel;
            private set
            {
                if (Equals(this._vocabPlannerInfoOverlayViewModel, value))
                {
                    return;
                }

                this._vocabPlannerInfoOverlayViewModel = value;
                this.RaisePropertyChanged(() => this.VocabPlannerInfoOverlayViewModel);
            }
        }

        private VocabPlannerTipViewModel _vocabPlannerTipViewModel;
        public VocabPlannerTipViewModel VocabPlannerTipViewModel
        {
            get => this._vocabPlannerTipViewModel;
            private set
            {
                if (Equals(this._vocabPlannerTipViewModel, value))
                {
                    return;
                }

                this._vocabPlannerTipViewModel = value;
                this.RaisePropertyChanged(() => this.VocabPlannerTipViewModel);
            }
        }

        private VocabPlannerPredictionViewModel _vocabPlannerPredictionViewModel;
        public VocabPlannerPredictionViewModel VocabPlannerPredictionViewModel
        {
            get => this._vocabPlannerPredictionViewModel;
            private set
            {
                if (Equals(this._vocabPlannerPredictionViewModel, value))
                {
                    return;
                }

                this._vocabPlannerPredictionViewModel = value;
                this.RaisePropertyChanged(() => this.VocabPlannerPredictionViewModel);
            }
        }

        public bool VocabPlannerEnabled
        {
            get => this._vocabPlannerEnabled;
            set
            {
                // An unchanged value returns early. This is why the constructor seeds the field
                // with the inverse.
                if (this._vocabPlannerEnabled == value)
                {
                    return;
                }

                this._vocabPlannerEnabled = value;
                this.RaisePropertyChanged(() => this.VocabPlannerEnabled);

                // Any existing layer and tip are cleared before the new state is applied, so at
                // most one of them remains afterwards.
                if (this.VocabPlannerOffObfuscatorViewModel != null)
                {
                    this.VocabPlannerOffObfuscatorViewModel = null;
                }

                if (this.VocabPlannerTipViewModel != null)
                {
                    this.VocabPlannerTipViewModel = null;
                }

                // Disabled means a fresh off-state layer is shown. Enabled means the tip is shown
                // only the first time, and the persisted flag is set before the tip appears, so
                // later enables show nothing.
                if (!this._vocabPlannerEnabled)
                {
                    this.VocabPlannerOffObfuscatorViewModel = new VocabPlannerOffObfuscatorViewModel();
                }
                else if (!this.HasShownFirstTimeEnabledInfo)
                {
                    this.HasShownFirstTimeEnabledInfo = true;
                    this.VocabPlannerTipViewModel = new VocabPlannerTipViewModel(onDone: () =>
                    {
                        // The tip removes itself when dismissed.
                        this.VocabPlannerTipViewModel = null;
                    });
                }
            }
        }

        /// <summary>
        /// This is not stored on the object. It reads and writes one bit of the global settings
        /// breadcrumb flags, so the first-use state is shared through those settings.
        /// </summary>
        public bool HasShownFirstTimeEnabledInfo
        {
            get => this._globalSettings.Breadcrumbs.Flags.HasFlag(BreadcrumbFlags.HasShownFirstTimeEnabledInfo);
            set
            {
                if (this.HasShownFirstTimeEnabledInfo == value)
                {
                    return;
                }

                if (value)
                {
                    // Only the single flag bit is set or cleared, which leaves the other
                    // breadcrumb flags as they were; the settings are then saved at once through
                    // IPersistable.
                    this._globalSettings.Breadcrumbs.Flags |= BreadcrumbFlags.HasShownFirstTimeEnabledInfo;
                }
                else
                {
                    this._globalSettings.Breadcrumbs.Flags &= ~BreadcrumbFlags.HasShownFirstTimeEnabledInfo;
                }
                ((IPersistable)this._globalSettings).Save(true);

                this.RaisePropertyChanged(() => this.HasShownFirstTimeEnabledInfo);
            }
        }

        public ISnapLayout SnapLayout { get; }

        private BritezaRect _editorRect;
        public BritezaRect EditorRect
        {
            get => this._editorRect;
            private set
            {
                if (EqualityComparer<BritezaRect>.Default.Equals(this._editorRect, value))
                {
                    return;
                }

                this._editorRect = value;
                this.RaisePropertyChanged(() => this.EditorRect);
            }
        }

        /// <summary>
        /// Disposes and clears both binding contexts. A second call finds null fields and does
        /// nothing further.
        /// </summary>
        public void Dispose()
        {
            this._pageSetBindingContext?.Dispose();
            this._pageSetBindingContext = null;

            this._snapLayoutBindingContext?.Dispose();

            this._snapLayoutBindingContext = null;

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Hides the off-state layer while the info overlay is up. The captured local records
        /// whether it was showing, so that when the overlay closes a new layer is created only if
        /// one was there before.
        /// </summary>
        public void ShowInfoOverlay()
        {
            var offObfuscatorShowing = false;
            
            if (this.VocabPlannerOffObfuscatorViewModel != null)
            {
                offObfuscatorShowing = true;
                this.VocabPlannerOffObfuscatorViewModel = null;
            }

            this.VocabPlannerInfoOverlayViewModel = new VocabPlannerInfoOverlayViewModel(onDone: () =>
            {
                this.VocabPlannerInfoOverlayViewModel = null;

                if (!offObfuscatorShowing)
                {
                    return;
                }

                this.VocabPlannerOffObfuscatorViewModel = new VocabPlannerOffObfuscatorViewModel();
            });
        }

        /// <summary>
        /// Clears the predictions panel when there is nothing usable: null, an empty list, or only
        /// blank or whitespace entries. Otherwise it creates the panel on first use with the
        /// GrayBlue tint and passes the raw list to it, and the panel drops blanks. For example, a
        /// list of an empty string, a space and "go" is not all blank, so the panel shows "go" as
        /// its first prediction.
        /// </summary>
        public void UpdatePredictions(IReadOnlyList<string> predictions)
        {
            if (predictions == null ||
                predictions.Count == 0 ||
                predictions.All(p => string.IsNullOrWhiteSpace(p)))
            {
                if (this.VocabPlannerPredictionViewModel != null)
                {
                    this.VocabPlannerPredictionViewModel = null;
                }

                return;
            }

            if (this.VocabPlannerPredictionViewModel == null)
            {
                this.VocabPlannerPredictionViewModel = new VocabPlannerPredictionViewModel(this, BritezaColors.GrayBlue);
            }

            this.VocabPlannerPredictionViewModel.UpdatePredictions(predictions);
        }

        /// <summary>
        /// Called by the prediction panel: the chosen text goes to the bottom bar, and the panel is
        /// then removed until UpdatePredictions brings it back.
        /// </summary>
        public void OnPredictionSelected(string prediction)
        {
            this.VocabPlannerBottomBarViewModel.OnPredictionSelected(prediction);
            this.VocabPlannerPredictionViewModel = null;
        }

        private VocabPlannerSideBarLabelsViewModel _vocabPlannerSideBarLabelsViewModel;
        public VocabPlannerSideBarLabelsViewModel VocabPlannerSideBarLabelsViewModel
        {
            get => this._vocabPlannerSideBarLabelsViewModel;
            private set
            {
                if (Equals(this._vocabPlannerSideBarLabelsViewModel, value))
                {
                    return;
                }

                this._vocabPlannerSideBarLabelsViewModel = value;
                this.RaisePropertyChanged(() => this.VocabPlannerSideBarLabelsViewModel);
            }
        }

        /// <summary>
        /// Used by the side bar toggle when a labels panel is already open.
        /// </summary>
        public void HideLabelsPanel()
        {
            this.VocabPlannerSideBarLabelsViewModel = null;
        }
    }
}
