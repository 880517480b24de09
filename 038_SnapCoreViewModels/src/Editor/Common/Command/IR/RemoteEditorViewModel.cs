/*
 * Edits a single Remote. It exposes the remote's name and a list of button view models that is
 * kept in step with the remote's RemoteButtons collection. It also opens modal dialogs through
 * IDialogPresenter for the remote wizard and for learning a new button. Renaming writes to the
 * model and saves it at once. A learning dialog that ends with any result other than Cancel
 * appends a button under a generated unique name. HasButtons notifications follow the collection
 * through a CollectionChanged subscription that Dispose removes. The open modal is tracked in one
 * field, which is set before the dialog is shown and cleared by that dialog's end callback.
 */
namespace Snap.Core.ViewModels.Editor.Common.Command.IR
{
    using Common;
    using Snap.Core.EntityModel;
    using Snap.Core.Ioc;
    using Snap.Core.Locale;
    using Snap.Core.ViewModels.Common;
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteWizard;
    using Briteza.IrAbstractionComponent.IrHandler;
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;
    using Snap.Core.ViewModels.Editor;
    
    public class RemoteEditorViewModel : SnapViewModelBase, IDisposable
    {
        #region fields
        private readonly Snap.Core.ViewModels.Common.CommandDictionary _commands;
        private readonly IDialogPresenter _dialogPresenter;
        private readonly bool _newRemote;
        private readonly string _parentTitleKey;
        private readonly Remote _remote;
        private readonly RemoteButtonViewModels _remoteButtonViewModels;
        
        private AlertDialogViewModel _clearBuiltinButtonsAlertViewModel;
        private ModalViewModel _modalEditorViewModel;
        private string _parentTitle;
        private string _pageTitleText;
        private string _nameTitle;
        private string _buttonsTitle;
        private string _deleteTitle;
        private string _testTitle;
        private string _remoteWizardTitle;
        private string _addLearnedButtonTitle;
        #endregion

        #region constructors/destructor
        /// <summary>
        /// The order matters here: RemoteButtonCollection must be assigned before it is handed to
        /// SetSource and subscribed to, and Localize runs last because it reads _parentTitleKey and
        /// _newRemote.
        /// </summary>
        public RemoteEditorViewModel(Remote remote, bool newRemote, string parentTitleKey) 
        {
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

            _remote = remote;
            RemoteButtonCollection = _remote.RemoteButtons;
            _remoteButtonViewModels = new RemoteButtonViewModels(FactoryRemoteButtonViewModel);
            _remoteButtonViewModels.SetSource(RemoteButtonCollection);
            _commands = new CommandDictionary();
            _newRemote = newRemote;
            _parentTitleKey = parentTitleKey;
    
            // The collection holds this handler, so Dispose must remove it or the collection keeps
            // this view model reachable.
            RemoteButtonCollection.CollectionChanged += OnRemoteButtonCollectionChanged;
            Localize();
        }
        #endregion

        #region properties

        /// <summary>
        /// Assigning the same text, compared by ordinal, neither saves nor notifies. Every real
        /// change calls _remote.Save(false) immediately, so there is no separate commit step.
        /// </summary>
        public string RemoteName
        {
            get => _remote.RemoteName;
            set
            {
                if (string.Equals(RemoteName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _remote.RemoteName = value;
                _remote.Save(false);
                RaisePropertyChanged(() => RemoteName);
            }
        }

        public RemoteButtonCollection RemoteButtonCollection { get; }

        /// <summary>
        /// Exposes the synced button view models as a non-generic IList for binding; items are
        /// built by FactoryRemoteButtonViewModel.
        /// </summary>
        public IList RemoteButtons => _remoteButtonViewModels;

        public bool HasButtons
        {
            // Recomputed on each read: false when the collection is null or empty. Views learn of
            // changes through OnRemoteButtonCollectionChanged.
            get => RemoteButtonCollection is not null && RemoteButtonCollection.Any();
        }

        public string ParentTitle
        {
            get => _parentTitle;
            private set
            {
                if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _parentTitle = value;
                RaisePropertyChanged(() => ParentTitle);
            }
        }

        public string PageTitleText
        {
            get => _pageTitleText;
            private set
            {
                if (string.Equals(_pageTitleText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _pageTitleText = value;
                RaisePropertyChanged(() => PageTitleText);
            }
        }

        public string NameTitle
        {
            get => _nameTitle;
            private set
            {
                if (string.Equals(_nameTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _nameTitle = value;
                RaisePropertyChanged(() => NameTitle);
            }
        }

        public string ButtonsTitle
        {
            get => _buttonsTitle;
            private set
            {
                if (string.Equals(_buttonsTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _buttonsTitle = value;
                RaisePropertyChanged(() => ButtonsTitle);
            }
        }

        public string DeleteTitle
        {
            get => _deleteTitle;
            private set
            {
                if (string.Equals(_deleteTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _deleteTitle = value;
                RaisePropertyChanged(() => DeleteTitle);
            }
        }

        public string TestTitle
        {
            get => _testTitle;
            private set
            {
                if (string.Equals(_testTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _testTitle = value;
                RaisePropertyChanged(() => TestTitle);
            }
        }

        public string RemoteWizardTitle
        {
            get => _remoteWizardTitle;
            private set
            {
                if (string.Equals(_remoteWizardTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _remoteWizardTitle = value;
                RaisePropertyChanged(() => RemoteWizardTitle);
            }
        }

        public string AddLearnedButtonTitle
        {
            get => _addLearnedButtonTitle;
            private set
            {
                if (string.Equals(_addLearnedButtonTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _addLearnedButtonTitle = value;
                RaisePropertyChanged(()=> AddLearnedButtonTitle);
            }
        }
        #endregion

        #region commands

        /// <summary>
        /// Removes the model button rather than the view model. The resulting CollectionChanged
        /// event drives the HasButtons notification.
        /// </summary>
        public IMvxCommand DeleteButtonCommand =>
            _commands.Get<RemoteButtonViewModel>(vm =>
            {
                RemoteButtonCollection.Remove(vm.RemoteButton);
            });

        /// <summary>
        /// The wizard is stored in _modalEditorViewModel before it is shown, so that
        /// OnWizardModalEnded closes that same instance.
        /// </summary>
        public IMvxCommand RemoteWizardCommand => _commands.Get(() =>
        {
            _modalEditorViewModel = new RemoteWizardViewModel(OnWizardModalEnded);
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_modalEditorViewModel, null));
        });
        
        /// <summary>
        /// OnLearningModalEnded casts _modalEditorViewModel back to RemoteButtonLearningViewModel,
        /// so this field must still hold the learning dialog when that callback runs.
        /// </summary>
        public IMvxCommand AddLearnedButtonCommand => _commands.Get(() =>
        {
            _modalEditorViewModel = new RemoteButtonLearningViewModel(OnLearningModalEnded);
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_modalEditorViewModel, null));
        });

        /// <summary>
        /// A null parameter or a view model without a button does nothing. The IR send runs on the
        /// thread pool so the caller is not blocked; the task is discarded, and
        /// default(CancellationToken) means it cannot be cancelled.
        /// </summary>
        public IMvxCommand TestButtonCommand =>
            _commands.Get<RemoteButtonViewModel>(vm =>
            {
                var rb = vm?.RemoteButton;
                if (rb is null)
                {
                    return;
                }
                _ = Task.Run(() =>
                {
                    // The handler is resolved on each test. When it resolves to null, or the
                    // button has no learned data, no signal is sent.
                    var irHandler = CoreIoc.Provider.Resolve<IIrHandler>();
                    if (!string.IsNullOrEmpty(rb.LearnedData) && irHandler != null)
                    {
                        irHandler.SendSignal(rb.LearnedData, default(CancellationToken));
                    }
                });
            });
        #endregion

        #region IDisposable

        /// <summary>
        /// Only the collection subscription is released; the button view models and any open dialog
        /// are left as they are.
        /// </summary>
        public void Dispose()
        {
            if (RemoteButtonCollection != null)
            {
                RemoteButtonCollection.CollectionChanged -= OnRemoteButtonCollectionChanged;
            }
            GC.SuppressFinalize(this);
        }
        #endregion

        #region methods

        /// <summary>
        /// Re-reads every title for the current culture and can be called again after a culture
        /// switch. Setters that get unchanged text raise no notification. The parent title is
        /// looked up by its key, and the page title depends on whether the remote is new.
        /// </summary>
        public void Localize()
        {
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            PageTitleText =  _newRemote ? Strings.NewRemote : Strings.EditRemote;
            NameTitle = Strings.Name;
            ButtonsTitle = Strings.Buttons;
            DeleteTitle = Strings.GenericDelete;
            TestTitle = Strings.Test;
            RemoteWizardTitle = Strings.NewRemoteWizard;
            AddLearnedButtonTitle = Strings.AddLearnedButton;
        }

        /// <summary>
        /// Closes the confirmation alert and clears its field whatever the result. The wizard is
        /// opened only for ModalResult.Ok.
        /// </summary>
        private void OnConfirmClearBuiltinsModalEnded(ModalResult modalResult)
        {
            _dialogPresenter.CloseDialog(_clearBuiltinButtonsAlertViewModel);
            _clearBuiltinButtonsAlertViewModel = null;
            if (modalResult != ModalResult.Ok)
            {
                return;
            }
            _modalEditorViewModel = new RemoteWizardViewModel(OnWizardModalEnded);
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_modalEditorViewModel, null));
        }
        
        /// <summary>
        /// The wizard's result is ignored; the dialog is closed and the tracked modal is cleared
        /// for every outcome.
        /// </summary>
        private void OnWizardModalEnded(ModalResult modalResult)
        {
            _dialogPresenter.CloseDialog(_modalEditorViewModel);
            _modalEditorViewModel = null;
        }
        
        /// <summary>
        /// A null field gives a null cast and skips the add; a field holding another modal type
        /// would throw InvalidCastException here.
        /// </summary>
        private void OnLearningModalEnded(ModalResult modalResult)
        {
            RemoteButtonLearningViewModel rblvm = (RemoteButtonLearningViewModel)_modalEditorViewModel;

            // Any result except Cancel, for example Ok, adds the learned data as a new button. The
            // add happens before the dialog is closed.
            if (modalResult != ModalResult.Cancel && rblvm is not null)
            {
                RemoteButtonCollection.Add(GenerateNewLearnedButtonName(), rblvm.LearnedData);
            }
            _dialogPresenter.CloseDialog(_modalEditorViewModel);
            _modalEditorViewModel = null;
        }

        /// <summary>
        /// Every kind of collection change (add, remove, reset) re-announces HasButtons, even when
        /// the empty or non-empty state stays the same.
        /// </summary>
        private void OnRemoteButtonCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            RaisePropertyChanged(() => HasButtons);
        }

        /// <summary>
        /// Starts from Strings.NewLearnedButton and, while any existing button name matches
        /// case-insensitively, tries Strings.NewLearnedButtonFormat with 1, 2, and so on. Example:
        /// if the base name and the format with 1 are both taken, the method returns the format
        /// with 2. Each attempt scans the whole collection.
        /// </summary>
        private string GenerateNewLearnedButtonName()
        {
            int idx = 1;
            string tryNewButtonName = Strings.NewLearnedButton;
            while (RemoteButtonCollection.Count(rb => rb.ButtonName.Equals(tryNewButtonName, StringComparison.OrdinalIgnoreCase)) > 0)
            {
                tryNewButtonName = string.Format(Strings.NewLearnedButtonFormat, idx);
                idx++;
            }
            return tryNewButtonName;
        }
        
        /// <summary>
        /// Factory handed to the synced list; it builds one view model for each RemoteButton.
        /// </summary>
        private RemoteButtonViewModel FactoryRemoteButtonViewModel(RemoteButton remoteButton) =>
            new RemoteButtonViewModel(remoteButton);
   #endregion
  
    #region helper classes

    /// <summary>
    /// Adds nothing to the base list; it only fixes the generic types and passes the item factory
    /// through.
    /// </summary>
    private class RemoteButtonViewModels : ObservableSyncListViewModelsBase<RemoteButtonViewModel, RemoteButton>
    {
        public RemoteButtonViewModels(Func<RemoteButton, RemoteButtonViewModel> factoryItem) : base(factoryItem)
        {
        }
    }

    #endregion
    }
}
