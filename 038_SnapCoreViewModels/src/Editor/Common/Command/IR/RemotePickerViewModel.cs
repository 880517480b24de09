/*
 * Lets the user pick, add, edit and delete remotes from a RemoteCollection, for a Remote-typed
 * property that the PropertyViewModel base reads from an owner object. It keeps a synced list of
 * RemoteViewModel items and marks the one matching the property's current value as selected.
 * Editing or adding places a RemoteEditorViewModel into SubEditorViewModel; adding first creates
 * the remote under a unique generated name. When the base reports a value change, the onDone
 * callback runs. The page-set editor passed to Editor is forwarded to the current sub-editor.
 */
namespace Snap.Core.ViewModels.Editor.Common.Command.IR
{
    using Common;
    using Snap.Core.EntityModel;
    using Snap.Core.Locale;
    using Snap.Core.ViewModels.Common;
    using Snap.Core.ViewModels.Editor;
    using System;
    using System.Collections;
    using System.Linq;
    using System.Windows.Input;
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;

    public class RemotePickerViewModel : PropertyViewModel<Remote>, IParentEditorViewModel
    {
        #region fields

        private readonly CommandDictionary _commands;
        private readonly Action _onDone;
        private readonly string _parentTitleKey;
        private readonly RemoteCollection _remoteCollection;
        private readonly RemoteViewModels _remoteViewModels;

        private Snap.Core.DataModel.IPageSetEditor _editor;
        private string _parentTitle;
        private string _pageTitleText;
        private string _doneText;
        private string _addRemoteTitle;
        private string _deleteTitle;
        private IMvxViewModel _subEditorViewModel;
        #endregion
        #region constructors/destructor
        /// <summary>
        /// SetSource must run before the search so the list is populated. The current value is
        /// matched by UniqueId rather than by reference; with a null value or no match, nothing is
        /// selected. _parentTitleKey is set before Localize reads it. Editor is set while
        /// SubEditorViewModel is still null, so nothing is forwarded at construction.
        /// </summary>
        public RemotePickerViewModel(Snap.Core.DataModel.IPageSetEditor editor, object ownerObject, string selectedRemotePropertyName, string parentTitleKey, RemoteCollection remoteCollection, Action onDone) : base(ownerObject, selectedRemotePropertyName) 
        {
            _onDone = onDone;
            _remoteViewModels = new RemoteViewModels(FactoryRemoteViewModel);
            _commands = new CommandDictionary();
            _remoteCollection = remoteCollection;

            _remoteViewModels.SetSource(_remoteCollection);
            // _propertyInfo and _propertyOwner come from the base; a value that is not a Remote
            // makes this cast throw InvalidCastException.
            var currentRemote = (Remote)_propertyInfo.GetValue(_propertyOwner);
            if (currentRemote is not null)
            {
                var foundRemoteViewModel =
                    _remoteViewModels.FirstOrDefault(rvm => rvm.Remote.UniqueId.Equals(currentRemote.UniqueId));
                if (foundRemoteViewModel is not null)
                {
                    foundRemoteViewModel.IsSelected = true;
                }
            }
            
            _parentTitleKey = parentTitleKey;
            Editor = editor;
            Localize();
        }
        #endregion

        #region properties

        public IList Remotes => _remoteViewModels;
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
                RaisePropertyChanged(() => DoneText);
            }
        }

        public string AddRemoteTitle
        {
            get => _addRemoteTitle;
            private set
            {
                if (string.Equals(_addRemoteTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _addRemoteTitle = value;
                RaisePropertyChanged(()=> AddRemoteTitle);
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

        /// <summary>
        /// Replaces the current sub-editor with an editor for the chosen remote. The "Remote" key
        /// becomes that editor's ParentTitle.
        /// </summary>
        public ICommand EditRemoteCommand =>
            _commands.Get<RemoteViewModel>(vm =>
            {
                SubEditorViewModel = new RemoteEditorViewModel(vm.Remote, false, "Remote");
            });

        /// <summary>
        /// The remote is added to the collection immediately, before any editing, with Guid.Empty
        /// as the second argument. Passing true makes the editor show the new-remote title.
        /// </summary>
        public ICommand AddRemoteCommand => _commands.Get(() =>
        {
            var newRemote = _remoteCollection.Add(GenerateNewRemoteName(), System.Guid.Empty);
            SubEditorViewModel = new RemoteEditorViewModel(newRemote, true, "Remote");
        });

        /// <summary>
        /// Removes the model; the synced list follows its source collection.
        /// </summary>
        public ICommand DeleteRemoteCommand =>
            _commands.Get<RemoteViewModel>(vm =>
            {
                _remoteCollection.Remove(vm.Remote);
            });
        
        /// <summary>
        /// Only a changed value is stored and announced, and it is then pushed into the current
        /// sub-editor through TrySetPageSetEditor, if a sub-editor exists.
        /// </summary>
        public Snap.Core.DataModel.IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }
                _editor = value;
                RaisePropertyChanged(() => Editor);
                SubEditorViewModel?.TrySetPageSetEditor(value);
            }
        }

        public enum SubEditorType
        {
            RemoteEditor
        }
        /// <summary>
        /// Assigning the instance already held raises no notification.
        /// </summary>
        public IMvxViewModel SubEditorViewModel
        {
            get => _subEditorViewModel;
            set
            {
                if (Equals(_subEditorViewModel, value))
                {
                    return;
                }
                _subEditorViewModel = value;
                RaisePropertyChanged(() => SubEditorViewModel);
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Re-reads all titles for the current culture; the parent title is resolved from the key
        /// passed to the constructor.
        /// </summary>
        public void Localize()
        {
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            PageTitleText = Strings.Remote;
            DoneText = Strings.GenericDone;
            AddRemoteTitle = Strings.AddRemote;
            DeleteTitle = Strings.GenericDelete;
        }

        /// <summary>
        /// Hook from the base that runs when the bound property's value changes; it invokes _onDone
        /// only when it is not null.
        /// </summary>
        protected override void OnValueChanged()
        {
            _onDone?.Invoke();
        }

        /// <summary>
        /// Same scheme as the learned-button names: Strings.NewRemote first, then
        /// Strings.NewRemoteFormat with 1, 2, and so on, until no remote name matches
        /// case-insensitively. Example: with only the base name taken, the method returns the
        /// format with 1.
        /// </summary>
        private string GenerateNewRemoteName()
        {
            int idx = 1;
            string tryNewRemoteName = Strings.NewRemote;
            while (_remoteCollection.Count(r => r.RemoteName.Equals(tryNewRemoteName, StringComparison.OrdinalIgnoreCase)) > 0)
            {
                tryNewRemoteName = string.Format(Strings.NewRemoteFormat, idx);
                idx++;
            }
            return tryNewRemoteName;
        }
        
        /// <summary>
        /// Passes this picker as owner so that each item's EditCommand can route to
        /// EditRemoteCommand.
        /// </summary>
        private RemoteViewModel FactoryRemoteViewModel(Remote remote) => new RemoteViewModel(this, remote);
        #endregion

        #region helper classes

        private class RemoteViewModels : ObservableSyncListViewModelsBase<RemoteViewModel, Remote>
        {
            public RemoteViewModels(Func<Remote, RemoteViewModel> factoryItem) : base(factoryItem)
            {
            }
        }
        #endregion
    }
}
