/*
 * Drives the vocabulary planner's bottom bar: the add and remove menus, the quick-add panel and
 * the search-and-show box. Three one-way binding contexts, built from static descriptions, tie
 * this view model to its sources: the page set is paired with VocabPlannerService, the service
 * with CurrentList, and the search helper's RawWords with SearchAndShowText. Setting a new service
 * disposes the old service context and builds a new one, so CurrentList is paired with whichever
 * service is current. Quick-add expansion is kept in the global settings rather than in a field,
 * and Dispose tears down the contexts and the helper.
 */
namespace Snap.Core.ViewModels.VocabPlanner
{
    using System;
    using System.Linq.Expressions;
    using Snap.Core.Common;
    using EntityModel;
    using Ioc;
    using Locale;
    using MvvmCross.Commands;
    using Services;
    using Services.Impl;

    public class VocabPlannerBottomBarViewModel : SnapViewModelBase, IDisposable, ILocalizable
    {
        /// <summary>
        /// Static descriptions shared by every instance. Each one names which view-model property
        /// is paired with which property of the source type, and the static constructor fills them
        /// in.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<VocabPlannerBottomBarViewModel, PageSet> PageSetBindingDescription;
        private static readonly SimpleOneWayBindingDescription<VocabPlannerBottomBarViewModel, VocabPlannerService> VocabPlannerServiceBindingDescription;
        private static readonly SimpleOneWayBindingDescription<VocabPlannerBottomBarViewModel, VocabPlannerSearchAndShowHelper> VocabPlannerSearchAndShowHelperBindingDescription;

        private readonly IGlobalSettings _globalSettings;
        private readonly PageSet _pageSet;

        /// <summary>
        /// Each binding context is owned by this instance and must be disposed. Dispose and the
        /// VocabPlannerService setter are the only places that do so.
        /// </summary>
        private SimpleOneWayBindingContext<VocabPlannerBottomBarViewModel, PageSet> _pageSetBindingContext;
        private string _searchAndShowText;
        private SimpleOneWayBindingContext<VocabPlannerBottomBarViewModel, VocabPlannerSearchAndShowHelper> _vocabPlannerSearchAndShowHelperBindingContext;
        private VocabPlannerService _vocabPlannerService;
        private SimpleOneWayBindingContext<VocabPlannerBottomBarViewModel, VocabPlannerService> _vocabPlannerServiceBindingContext;
        private VocabList _currentList;
        private VocabPlannerMaskShowMenuViewModel _vocabPlannerMaskShowMenuViewModel;
        private VocabPlannerSearchAndShowHelper _vocabPlannerSearchAndShowHelper;
        private string _removeMacroText;
        private string _addMacroText;
        private string _addText;
        private string _quickAddText;
        private string _searchAndShowPlaceholderText;

        public VocabPlannerBottomBarViewModel(PageSet pageSet, IVocabPlannerPredictionManager vocabPlannerPredictionManager)
        {
            this._pageSet = pageSet;
            this._globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            // Both chevrons are loaded and colorized once. Which one means expand depends on the
            // layout direction.
            var chevronLeft = resourceService.GetImage("chevron_left.emf").TryColorize(BritezaColors.PureBlack, BritezaColors.GrayBlue);
            var chevronRight = resourceService.GetImage("chevron_right.emf").TryColorize(BritezaColors.PureBlack, BritezaColors.GrayBlue);
            // In left-to-right layout ExpandImage is chevron_right and CollapseImage is
            // chevron_left. In right-to-left layout the pair is swapped.
            this.ExpandImage = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.LeftToRight ? chevronRight : chevronLeft;
            this.CollapseImage = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.LeftToRight ? chevronLeft : chevronRight;

            // Each run builds a fresh menu view model, replacing any menu already shown. The
            // callback handed to the menu sets the property back to null.
            this.ToggleAddMenuCommand = new MvxCommand(() => this.VocabPlannerMaskShowMenuViewModel = new VocabPlannerMaskShowMenuViewModel(pageSet, VocabPlannerMaskShowMenuType.AddShow, () => this.VocabPlannerMaskShowMenuViewModel = null));
            this.ToggleRemoveMenuCommand = new MvxCommand(() => this.VocabPlannerMaskShowMenuViewModel = new VocabPlannerMaskShowMenuViewModel(pageSet, VocabPlannerMaskShowMenuType.RemoveMask, () => this.VocabPlannerMaskShowMenuViewModel = null));
            this.ToggleQuickAddExpandedCommand = new MvxCommand(() => this.QuickAddIsExpanded = !this.QuickAddIsExpanded);
            // Disabled while the text is null, empty or whitespace only, e.g. "  ". The text
            // setter re-evaluates this through RaiseCanExecuteChanged.
            this.SearchAndShowCommand = new MvxCommand(() => this.VocabPlannerSearchAndShowHelper.SearchAndShow(this.SearchAndShowText), () => this.HasSearchAndShowText);

            // The commands above are created before any binding context. The SearchAndShowText
            // setter calls SearchAndShowCommand.RaiseCanExecuteChanged, and that call would hit a
            // null command if a binding set the text first.
            this._pageSetBindingContext = new SimpleOneWayBindingContext<VocabPlannerBottomBarViewModel, PageSet>(this, this._pageSet, PageSetBindingDescription, true);
            // The helper must exist before its binding context is built, because the context is
            // given the current helper instance.
            this.VocabPlannerSearchAndShowHelper = new VocabPlannerSearchAndShowHelper(pageSet, vocabPlannerPredictionManager);
            this._vocabPlannerSearchAndShowHelperBindingContext = new SimpleOneWayBindingContext<VocabPlannerBottomBarViewModel, VocabPlannerSearchAndShowHelper>(this, this.VocabPlannerSearchAndShowHelper, VocabPlannerSearchAndShowHelperBindingDescription, true);

            this.Localize();
        }

        /// <summary>
        /// The page-set binding description pairs this with PageSet.VocabPlannerService, although
        /// the setter is public.
        /// </summary>
        public VocabPlannerService VocabPlannerService
        {
            get => this._vocabPlannerService;
            set
            {
                if (Equals(this._vocabPlannerService, value))
                {
                    return;
                }

                // The old service's binding context is disposed before the field changes, so a
                // context never outlives the service it was built for.
                this._vocabPlannerServiceBindingContext?.Dispose();
                this._vocabPlannerServiceBindingContext = null;

                this._vocabPlannerService = value;
                this.RaisePropertyChanged(() => this.VocabPlannerService);

                // With a null service no new context is made, and CurrentList keeps its last
                // value.
                if (this._vocabPlannerService == null)
                {
                    return;
                }

                this._vocabPlannerServiceBindingContext = new SimpleOneWayBindingContext<VocabPlannerBottomBarViewModel, VocabPlannerService>(this, this._vocabPlannerService, VocabPlannerServiceBindingDescription, true);
            }
        }

        /// <summary>
        /// No code here assigns this directly. The service binding description pairs it with
        /// VocabPlannerService.CurrentVocabList.
        /// </summary>
        public VocabList CurrentList
        {
            get => this._currentList;
            private set
            {
                if (Equals(this._currentList, value))
                {
                    return;
                }

                this._currentList = value;
                this.RaisePropertyChanged(() => this.CurrentList);
            }
        }

        /// <summary>
        /// Null while no add or remove menu is shown.
        /// </summary>
        public VocabPlannerMaskShowMenuViewModel VocabPlannerMaskShowMenuViewModel
        {
            get => this._vocabPlannerMaskShowMenuViewModel;
            private set
            {
                if (Equals(this._vocabPlannerMaskShowMenuViewModel, value))
                {
                    return;
                }

                this._vocabPlannerMaskShowMenuViewModel = value;
                this.RaisePropertyChanged(() => this.VocabPlannerMaskShowMenuViewModel);
            }
        }

        public VocabPlannerSearchAndShowHelper VocabPlannerSearchAndShowHelper
        {
            get => this._vocabPlannerSearchAndShowHelper;
            private set
            {
                if (Equals(this._vocabPlannerSearchAndShowHelper, value))
                {
                    return;
                }

                this._vocabPlannerSearchAndShowHelper = value;
                this.RaisePropertyChanged(() => this.VocabPlannerSearchAndShowHelper);
            }
        }

        public bool HasSearchAndShowText => !string.IsNullOrWhiteSpace(this.SearchAndShowText);

        /// <summary>
        /// Not backed by a field. The value is the VocabPlannerQuickAdd bit of the global
        /// breadcrumb flags, the same bit VocabPlannerInfoOverlayViewModel reads.
        /// </summary>
        public bool QuickAddIsExpanded
        {
            get => this._globalSettings.Breadcrumbs.Flags.HasFlag(BreadcrumbFlags.VocabPlannerQuickAdd);
            set
            {
                if (this.QuickAddIsExpanded == value)
                {
                    return;
                }

                // Setting true ORs the bit in and setting false masks it out, leaving other
                // breadcrumb flags untouched. For example, turning it off clears only
                // VocabPlannerQuickAdd.
                if (value)
                {
                    this._globalSettings.Breadcrumbs.Flags |= BreadcrumbFlags.VocabPlannerQuickAdd;
                }
                else
                {
                    this._globalSettings.Breadcrumbs.Flags &= ~BreadcrumbFlags.VocabPlannerQuickAdd;
                }

                // Settings are saved on each real change. Setting the same value again returns
                // early above and skips the save.
                this._globalSettings.Save(true);

                this.RaisePropertyChanged(() => this.QuickAddIsExpanded);
            }
        }

        public IBritezaImage ExpandImage { get; }
        
        public IBritezaImage CollapseImage { get; }

        public IMvxCommand ToggleAddMenuCommand { get; }

        public IMvxCommand ToggleRemoveMenuCommand { get; }

        public IMvxCommand ToggleQuickAddExpandedCommand { get; }

        public IMvxCommand SearchAndShowCommand { get; }

        public string RemoveMacroText
        {
            get => this._removeMacroText;
            private set
            {
                if (string.Equals(this._removeMacroText, value))
                {
                    return;
                }

                this._removeMacroText = value;
                this.RaisePropertyChanged(() => this.RemoveMacroText);
            }
        }

        public string AddMacroText
        {
            get => this._addMacroText;
            private set
            {
                if (string.Equals(this._addMacroText, value))
                {
                    return;
                }

                this._addMacroText = value;
                this.RaisePropertyChanged(() => this.AddMacroText);
            }
        }

        public string AddText
        {
            get => this._addText;
            private set
            {
                if (string.Equals(this._addText, value))
                {
                    return;
                }

                this._addText = value;
                this.RaisePropertyChanged(() => this.AddText);
            }
        }

        public string QuickAddText
        {
            get => this._quickAddText;
            private set
            {
                if (string.Equals(this._quickAddText, value))
                {
                    return;
                }

                this._quickAddText = value;
                this.RaisePropertyChanged(() => this.QuickAddText);
            }
        }

        public string SearchAndShowPlaceholderText
        {
            get => this._searchAndShowPlaceholderText;
            private set
            {
                if (string.Equals(this._searchAndShowPlaceholderText, value))
                {
                    return;
                }

                this._searchAndShowPlaceholderText = value;
                this.RaisePropertyChanged(() => this.SearchAndShowPlaceholderText);
            }
        }

        /// <summary>
        /// Private and never assigned directly in this class. The search-helper binding description
        /// pairs it with RawWords.
        /// </summary>
        private string SearchAndShowText
        {
            get => this._searchAndShowText;
            set
            {
                if (string.Equals(this._searchAndShowText, value))
                {
                    return;
                }

                this._searchAndShowText = value;
                // HasSearchAndShowText is derived from this text, so its change is raised too and
                // the command's enabled state is refreshed.
                this.RaisePropertyChanged(() => this.HasSearchAndShowText);
                this.RaisePropertyChanged(() => this.SearchAndShowText);
                this.SearchAndShowCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Releases the three binding contexts and the helper and nulls each one, so a second call
        /// does nothing. After this, PredictionSelected and OnPredictionSelected must not be used,
        /// because both dereference the helper.
        /// </summary>
        public void Dispose()
        {
            this._pageSetBindingContext?.Dispose();
            this._pageSetBindingContext = null;
            this._vocabPlannerServiceBindingContext?.Dispose();
            this._vocabPlannerServiceBindingContext = null;
            this._vocabPlannerSearchAndShowHelperBindingContext?.Dispose();
            this._vocabPlannerSearchAndShowHelperBindingContext = null;
            this.VocabPlannerSearchAndShowHelper?.Dispose();
            this.VocabPlannerSearchAndShowHelper = null;

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Subscriptions are forwarded to the helper's event rather than stored here, so they
        /// belong to the current helper instance.
        /// </summary>
        public event EventHandler PredictionSelected
        {
            add => this.VocabPlannerSearchAndShowHelper.PredictionSelected += value;
            remove => this.VocabPlannerSearchAndShowHelper.PredictionSelected -= value;
        }

        /// <summary>
        /// Passes the chosen prediction straight to the helper, which must not yet have been
        /// disposed.
        /// </summary>
        public void OnPredictionSelected(string prediction) => this.VocabPlannerSearchAndShowHelper.OnPredictionSelected(prediction);

        /// <summary>
        /// Runs once, before the first instance is constructed, so the static descriptions are
        /// ready when the constructor builds binding contexts. Each Add takes the view-model
        /// property first and the source property second.
        /// </summary>
        static VocabPlannerBottomBarViewModel()
        {
            var pageSetBindingDescription = new SimpleOneWayBindingDescription<VocabPlannerBottomBarViewModel, PageSet>();
            pageSetBindingDescription.Add(vm => vm.VocabPlannerService, vps => vps.VocabPlannerService);
            PageSetBindingDescription = pageSetBindingDescription;

            var vocabPlannerServiceBindingDescription = new SimpleOneWayBindingDescription<VocabPlannerBottomBarViewModel, VocabPlannerService>();
            vocabPlannerServiceBindingDescription.Add(vm => vm.CurrentList, vps => vps.CurrentVocabList);
            VocabPlannerServiceBindingDescription = vocabPlannerServiceBindingDescription;

            var vocabPlannerSearchAndShowHelperBindingDescription =
                new SimpleOneWayBindingDescription<VocabPlannerBottomBarViewModel, VocabPlannerSearchAndShowHelper>();
            vocabPlannerSearchAndShowHelperBindingDescription.Add(vm => vm.SearchAndShowText, sash => sash.RawWords);
            VocabPlannerSearchAndShowHelperBindingDescription = vocabPlannerSearchAndShowHelperBindingDescription;
        }

        /// <summary>
        /// Called by the constructor and again through ILocalizable. Each setter raises a change
        /// only when the text actually differs.
        /// </summary>
        public void Localize()
        {
            this.RemoveMacroText = Strings.VocabFilterRemoveMenu;
            this.AddMacroText = Strings.VocabFilterAddMenu;
            this.AddText = Strings.GenericAdd;
            this.QuickAddText = Strings.VocabFilterQuickAdd;
            this.SearchAndShowPlaceholderText = Strings.VocabFilterSearchAndShowPlaceholder;
        }
    }
}
