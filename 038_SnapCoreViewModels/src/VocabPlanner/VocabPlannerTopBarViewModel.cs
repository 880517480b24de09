/*
 * Backs the vocab planner top bar: localized title and done text, an on/off label for the page
 * set's enabled flag, the active list name, and commands to show info and to finish. Three one-way
 * bindings are chained. The page set feeds VocabPlannerService and VocabPlannerEnabled, the
 * service feeds CurrentList, and the list feeds CurrentListName. Each inner binding is rebuilt
 * when its source changes. On first use a short info dialog appears once, tracked by a persisted
 * settings flag, and Dispose releases all three bindings.
 */
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Common;
using System;
using MvvmCross.ViewModels;

namespace Snap.Core.ViewModels.VocabPlanner
{
    public class VocabPlannerTopBarViewModel : SnapViewModelBase, ILocalizable, IDisposable
    {
        /// <summary>
        /// Shared by all instances and built once in the static constructor, one description for
        /// each link of the page set, service and list chain.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<VocabPlannerTopBarViewModel, PageSet> PageSetBindingDescription;
        private static readonly SimpleOneWayBindingDescription<VocabPlannerTopBarViewModel, VocabPlannerService> VocabPlannerServiceBindingDescription;
        private static readonly SimpleOneWayBindingDescription<VocabPlannerTopBarViewModel, VocabList> VocabListBindingDescription;
        private readonly IGlobalSettings _globalSettings;
        private readonly PageSet _pageSet;
        private VocabList _currentList;
        private string _currentListName;
        /// <summary>
        /// Set only while the short info dialog is open; its result callback clears it again.
        /// </summary>
        private VocabPlannerInfoDialogViewModel _infoDialogViewModel;
        private SimpleOneWayBindingContext<VocabPlannerTopBarViewModel,PageSet>? _pageSetBindingContext;
        private SimpleOneWayBindingContext<VocabPlannerTopBarViewModel, VocabList>? _vocabListBindingContext;
        private VocabPlannerService _vocabPlannerService;
        private SimpleOneWayBindingContext<VocabPlannerTopBarViewModel, VocabPlannerService>? _vocabPlannerServiceBindingContext;
        private string _titleText;
        private string _doneText;
        private string _vocabPlannerEnabledText;

        static VocabPlannerTopBarViewModel()
        {
            var pageSetBindingDescription = new SimpleOneWayBindingDescription<VocabPlannerTopBarViewModel, PageSet>();
            pageSetBindingDescription.Add(vm => vm.VocabPlannerService, m => m.VocabPlannerService);
            pageSetBindingDescription.Add(vm => vm.VocabPlannerEnabled, m => m.VocabPlannerEnabled);
            PageSetBindingDescription = pageSetBindingDescription;

            var vocabPlannerServiceBindingDescription = new SimpleOneWayBindingDescription<VocabPlannerTopBarViewModel, VocabPlannerService>();
            vocabPlannerServiceBindingDescription.Add(vm => vm.CurrentList, vps => vps.CurrentVocabList);
            VocabPlannerServiceBindingDescription = vocabPlannerServiceBindingDescription;

            var vocabListBindingDescription = new SimpleOneWayBindingDescription<VocabPlannerTopBarViewModel, VocabList>();
            vocabListBindingDescription.Add(vm => vm.CurrentListName, vl => vl.Name);
            VocabListBindingDescription = vocabListBindingDescription;
        }

        public VocabPlannerTopBarViewModel(PageSet pageSet, IVocabPlannerInfoOverlayManager infoOverlayManager, Action onDone)
        {
            _pageSet = pageSet;
            _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();

            var dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

            var resourceService = Ioc.CoreIoc.Provider.Resolve<Services.IResourceService>();
            
            InfoImage = resourceService.GetImage("info.emf").TryColorize(BritezaColors.PureBlack, BritezaColors.PureWhite);
            CheckImage = resourceService.GetImage("checkmark_black_padding.emf").TryColorize(new BritezaColor(0xff202E39), BritezaColors.GrayBlue);
            ShowInfoCommand = new MvxCommand(infoOverlayManager.ShowInfoOverlay);
            DoneCommand = new MvxCommand(onDone.Invoke);

            // The flag is set and saved before the dialog is shown, so the dialog appears at most
            // once for these settings.
            if (!HasShownShortInfoDialog)
            {
                HasShownShortInfoDialog = true;
                // Closes the dialog and forgets it. A Cancel result then opens the full info
                // overlay through ShowInfoCommand.
                _infoDialogViewModel = new VocabPlannerInfoDialogViewModel(result =>
                                                                           {
                                                                               dialogPresenter.CloseDialog(_infoDialogViewModel);
                                                                               _infoDialogViewModel = null;

                                                                               if (result == ModalResult.Cancel)
                                                                               {
                                                                                   ShowInfoCommand.Execute();
                                                                               }
                                                                           });
                dialogPresenter.ShowDialog(new StandardDialogInfo(_infoDialogViewModel));
            }

            // Opened after the dialog is handled; through the bindings it is the path by which the
            // service, list and name reach this view model.
            _pageSetBindingContext = new SimpleOneWayBindingContext<VocabPlannerTopBarViewModel, PageSet>(this, pageSet, PageSetBindingDescription);

            // With no service bound, the name is looked up from the page set's current list id and
            // stays null when no list matches.
            if (VocabPlannerService == null)
            {
                CurrentListName = _pageSet.GetVocabList(_pageSet.VocabPlannerCurrentListUniqueId)?.Name;
            }

            Localize();
        }

        public VocabPlannerService VocabPlannerService
        {
            get => _vocabPlannerService;
            set
            {
                if (Equals(_vocabPlannerService, value))
                {
                    return;
                }

                // The old binding is disposed first, so list updates come only from the current
                // service.
                _vocabPlannerServiceBindingContext?.Dispose();
                _vocabPlannerServiceBindingContext = null;

                _vocabPlannerService = value;
                RaisePropertyChanged(nameof(VocabPlannerService));

                _vocabPlannerServiceBindingContext = new SimpleOneWayBindingContext<VocabPlannerTopBarViewModel, VocabPlannerService>(this, _vocabPlannerService, VocabPlannerServiceBindingDescription);

            }
        }

        public bool VocabPlannerEnabled
        {
            get => _pageSet.VocabPlannerEnabled;
            // Writes to the page set only on a real change, but it always refreshes the on/off
            // text and raises the notification.
            set
            {
                if (_pageSet.VocabPlannerEnabled != value)
                {
                    _pageSet.VocabPlannerEnabled = value;
                }

                UpdateEnabledText();
                RaisePropertyChanged(nameof(VocabPlannerEnabled));
            }
        }

        public VocabList CurrentList
        {
            get => _currentList;
            set
            {
                if (Equals(_currentList, value))
                {
                    return;
                }

                // As with the service, the old list binding is disposed before the new list is
                // bound, so the name follows only the current list.
                _vocabListBindingContext?.Dispose();
                _vocabListBindingContext = null;

                _currentList = value;
                RaisePropertyChanged(nameof(CurrentList));

                _vocabListBindingContext = new SimpleOneWayBindingContext<VocabPlannerTopBarViewModel, VocabList>(this, _currentList, VocabListBindingDescription);
            }
        }

        public string CurrentListName
        {
            get => _currentListName;
            private set
            {
                if (string.Equals(_currentListName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentListName = value;
                // ActiveListText is computed from CurrentListName, so it is raised here for views
                // that bind to it.
                RaisePropertyChanged(nameof(ActiveListText));
                RaisePropertyChanged(nameof(CurrentListName));
            }
        }

        /// <summary>
        /// Stored as one bit of the global settings breadcrumb flags. The setter sets or clears
        /// that bit, leaves the other bits unchanged, and saves the settings straight away.
        /// </summary>
        public bool HasShownShortInfoDialog
        {
            get => _globalSettings.Breadcrumbs.Flags.HasFlag(BreadcrumbFlags.HasShownShortVocabFilterInfoDialog);
            set
            {
                if (HasShownShortInfoDialog == value)
                {
                    return;
                }

                if (value)
                {
                    _globalSettings.Breadcrumbs.Flags |= BreadcrumbFlags.HasShownShortVocabFilterInfoDialog;
                }
                else
                {
                    _globalSettings.Breadcrumbs.Flags &= ~BreadcrumbFlags.HasShownShortVocabFilterInfoDialog;
                }

                _globalSettings.Save(true);
                RaisePropertyChanged(nameof(HasShownShortInfoDialog));
            }
        }

        public IBritezaImage InfoImage { get; }

        public IBritezaImage CheckImage { get; }

        public IMvxCommand ShowInfoCommand { get; }

        public IMvxCommand DoneCommand { get; }

        public string TitleText
        {
            get => _titleText;
            private set
            {
                if (string.Equals(_titleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _titleText = value;
                RaisePropertyChanged(nameof(TitleText));
            }
        }

        /// <summary>
        /// Computed on every read by inserting CurrentListName into the localized format string.
        /// </summary>
        public string ActiveListText => string.Format(Strings.ActiveVocabListFormat, CurrentListName);

        public string DoneText
        {
            get => _doneText;
            private set
            {
                if (string.Equals(_doneText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _doneText = value;
                RaisePropertyChanged(nameof(DoneText));
            }
        }

        public string VocabPlannerEnabledText
        {
            get => _vocabPlannerEnabledText;
            set
            {
                if (string.Equals(_vocabPlannerEnabledText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _vocabPlannerEnabledText = value;
                RaisePropertyChanged(nameof(VocabPlannerEnabledText));
            }
        }

        /// <summary>
        /// Releases the page set, service and list bindings in that order; each field is nulled, so
        /// calling Dispose twice does no harm.
        /// </summary>
        public void Dispose()
        {
            _pageSetBindingContext?.Dispose();
            _pageSetBindingContext = null;
            _vocabPlannerServiceBindingContext?.Dispose();
            _vocabPlannerServiceBindingContext = null;
            _vocabListBindingContext?.Dispose();
            _vocabListBindingContext = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called at the end of the constructor and again whenever the language changes; it also
        /// refreshes the on/off text from the current enabled flag.
        /// </summary>
        public void Localize()
        {
            TitleText = Strings.VocabularyFilter;
            DoneText = Strings.GenericDone;
            UpdateEnabledText();
        }

        /// <summary>
        /// Chooses between the localized On and Off strings from the page set's current flag.
        /// </summary>
        private void UpdateEnabledText() => VocabPlannerEnabledText = VocabPlannerEnabled ? Strings.GenericOn : Strings.GenericOff;
    }
}
