/*
 * Hosts the three-step remote wizard as a modal: device type, then brand, then the run that picks
 * a keyset. Each page is created lazily on first access and reports back through a callback that
 * stores the choice and moves CurrentPage to the next page. Later choices are passed into pages
 * that already exist instead of recreating them. SelectedKeyset starts at -1 and switches the
 * dialog from Cancel and Back to Done once the run reports a keyset. Page changes and selections
 * raise notifications for every derived button state.
 */
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using System;
using MvvmCross.Commands;
using Briteza.IrAbstractionComponent.SignalLookup;

namespace Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteWizard
{
    public class RemoteWizardViewModel : ModalViewModel
    {
        private RemoteWizardBrandViewModel      _brandViewModel;
        private RemoteWizardDeviceTypeViewModel _deviceTypeViewModel;
        /// <summary>
        /// Checks compare these fields rather than the lazy properties, so a visibility or text
        /// check never creates a page.
        /// </summary>
        private RemoteWizardRunViewModel        _runViewModel;
        private IDeviceBrand                    _selectedBrand;

        public RemoteWizardViewModel(Action<ModalResult> resultAction) : base(resultAction)
        {
            Localize();

            // Reading the property creates the device type page with index 0 and makes it the
            // first page.
            CurrentPage = RemoteWizardDeviceTypeViewModel;
        }

        public RemoteWizardSubViewModel CurrentPage
        {
            get => field;
            set
            {
                if (Equals(field, value))
                    return;

                field = value;
                RaisePropertyChanged(nameof(BackButtonText));
                RaisePropertyChanged(nameof(BackButtonVisibile));
                RaisePropertyChanged(nameof(BackCommand));
                RaisePropertyChanged(nameof(SkipButtonVisibile));
                RaisePropertyChanged(nameof(SkipCommand));
                RaisePropertyChanged(nameof(CancelCommand));
                RaisePropertyChanged(nameof(RemoteWizardRunViewModel));
                RaisePropertyChanged(nameof(RemoteWizardBrandViewModel));
                RaisePropertyChanged(nameof(RemoteWizardDeviceTypeViewModel));
                RaisePropertyChanged(nameof(CurrentPage));
            }
        }

        public IDeviceType SelectedDeviceType
        {
            get => field;
            private set
            {
                if (Equals(field, value))
                    return;

                field = value;
                RaisePropertyChanged(nameof(RemoteWizardDeviceTypeViewModel));
                RaisePropertyChanged(nameof(BackButtonVisibile));
                RaisePropertyChanged(nameof(BackCommand));
                RaisePropertyChanged(nameof(RemoteWizardBrandViewModel));
                RaisePropertyChanged(nameof(SkipButtonVisibile));
                RaisePropertyChanged(nameof(SkipCommand));
                RaisePropertyChanged(nameof(RemoteWizardRunViewModel));
                RaisePropertyChanged(nameof(SelectedDeviceType));
            }
        }

        /// <summary>
        /// -1 means no keyset has been chosen; the value is set only from the run page's result
        /// callback.
        /// </summary>
        public int SelectedKeyset
        {
            get => field;
            private set
            {
                if (field == value)
                    return;

                field = value;
                RaisePropertyChanged(nameof(BackButtonVisibile));
                RaisePropertyChanged(nameof(DoneCommand));
                RaisePropertyChanged(nameof(RemoteWizardRunViewModel));
                RaisePropertyChanged(nameof(RemoteWizardBrandViewModel));
                RaisePropertyChanged(nameof(RemoteWizardDeviceTypeViewModel));
                RaisePropertyChanged(nameof(BackCommand));
                RaisePropertyChanged(nameof(SkipButtonVisibile));
                RaisePropertyChanged(nameof(SkipCommand));
                RaisePropertyChanged(nameof(CancelCommand));
                RaisePropertyChanged(nameof(SelectedKeyset));
            }
        } = -1;

        public RemoteWizardDeviceTypeViewModel RemoteWizardDeviceTypeViewModel => _deviceTypeViewModel ??= new RemoteWizardDeviceTypeViewModel(0,                                   OnDeviceTypeViewClosed);
        /// <summary>
        /// The brand and run pages capture the type and brand current at their first access; later
        /// changes reach them through SetDeviceType and ReInitialize in the close callbacks.
        /// </summary>
        public RemoteWizardBrandViewModel      RemoteWizardBrandViewModel      => _brandViewModel      ??= new RemoteWizardBrandViewModel(1, SelectedDeviceType, OnBrandViewClosed);
        public RemoteWizardRunViewModel        RemoteWizardRunViewModel        => _runViewModel        ??= new RemoteWizardRunViewModel(2, SelectedDeviceType, _selectedBrand, OnRunViewCompleted);

        /// <summary>
        /// Names the page Back would go to: Brand from the run page, otherwise DeviceType.
        /// </summary>
        public string BackButtonText => Equals(CurrentPage, _runViewModel) ? Strings.Brand : Strings.DeviceType;

        /// <summary>
        /// Hidden on the first page and once a keyset has been chosen.
        /// </summary>
        public bool BackButtonVisibile => CurrentPage != _deviceTypeViewModel && SelectedKeyset == -1;

        public IMvxCommand BackCommand
        {
            get
            {
                return Commands.Get(() =>
                {
                    // The current page is told first, so the run page can cancel its task before
                    // it is replaced; on the device type page nothing else happens.
                    CurrentPage.OnNavigatingFrom();
                    if (Equals(CurrentPage, _runViewModel))
                    {
                        CurrentPage = RemoteWizardBrandViewModel;
                        return;
                    }
                    if (Equals(CurrentPage, _brandViewModel))
                    {
                        CurrentPage = RemoteWizardDeviceTypeViewModel;
                    }
                }, nameof(BackCommand));
            }
        }

        public string SkipButtonText
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(SkipButtonText));
            }
        }

        public bool SkipButtonVisibile => Equals(CurrentPage, _brandViewModel);

        public IMvxCommand SkipCommand
        {
            get
            {
                return Commands.Get(() =>
                {
                    CurrentPage.OnNavigatingFrom();
                    if (Equals(CurrentPage, _brandViewModel))
                    {
                        // Skip moves on with a null brand, so the run page receives no brand.
                        OnBrandViewClosed(null);
                    }
                }, nameof(SkipCommand));
            }
        }

        public IMvxCommand DoneCommand
        {
            get
            {
                return Commands.Get(() =>
                {
                    // Enabled only once SelectedKeyset is not -1; Cancel is the opposite, so
                    // exactly one of the two can run at a time.
                    Close(ModalResult.Ok);
                }, () => SelectedKeyset != -1, nameof(DoneCommand));
            }
        }

        public IMvxCommand CancelCommand
        {
            get
            {
                return Commands.Get(() =>
                {
                    CurrentPage.OnNavigatingFrom();
                    Close(ModalResult.Cancel);
                }, () => SelectedKeyset == -1, nameof(CancelCommand));
            }
        }

        public string Title
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string DoneButtonLabel
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(DoneButtonLabel));
            }
        }

        public string CancelButtonLabel
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(CancelButtonLabel));
            }
        }

        private void OnDeviceTypeViewClosed(IDeviceType selectedDeviceType)
        {
            SelectedDeviceType = selectedDeviceType;

            // The brand page is told about the new type only if it already exists; otherwise its
            // creation on the next line receives SelectedDeviceType through its constructor.
            _brandViewModel?.SetDeviceType(SelectedDeviceType);
            CurrentPage = RemoteWizardBrandViewModel;
        }

        private void OnBrandViewClosed(IDeviceBrand selectedBrand)
        {
            _selectedBrand = selectedBrand;

            // The same pattern applies here: an existing run page is reinitialized with the chosen
            // type and brand, and a new one takes them in its constructor.
            _runViewModel?.ReInitialize(SelectedDeviceType, _selectedBrand);
            CurrentPage = RemoteWizardRunViewModel;
        }

        private void OnRunViewCompleted(int selectedKeyset)
        {
            // Reached whenever the run page assigns ReturnInfo; the setter ignores a repeated
            // value.
            SelectedKeyset = selectedKeyset;

            // Both commands' enabled state depends on SelectedKeyset, so both are told to query it
            // again here.
            DoneCommand.RaiseCanExecuteChanged();
            CancelCommand.RaiseCanExecuteChanged();
        }

        public void Localize()
        {
            Title            = Strings.NewRemoteWizard;
            DoneButtonLabel  = Strings.GenericDone;
            CancelButtonLabel = Strings.GenericCancel;
            SkipButtonText    = Strings.UnknownBrand;
        }
    }
}
