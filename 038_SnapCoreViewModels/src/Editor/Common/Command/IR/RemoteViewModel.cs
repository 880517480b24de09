/*
 * Represents one Remote as a list item in the remote picker. A one-way binding context copies the
 * remote's RemoteName into this view model's RemoteName. The item holds its own IsSelected flag.
 * EditCommand forwards to the owner picker's EditRemoteCommand with the item as parameter. The
 * binding description is built once and shared by all instances, while each instance owns a
 * binding context that Dispose releases.
 */
using System;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common.Command.IR
{
    public class RemoteViewModel : SnapViewModelBase, IDisposable
    {
        #region fields

        /// <summary>
        /// Built once in the static constructor and shared by every instance; it maps only
        /// RemoteName.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<RemoteViewModel, Remote> BindingDescription;
        private readonly RemotePickerViewModel _owner;

        private SimpleOneWayBindingContext<RemoteViewModel, Remote> _bindingContext;
        private string _remoteName;
        private bool _isSelected;

        #endregion
        #region constructors/destructor
        
        static RemoteViewModel()
        {
            var bindingDescription = new SimpleOneWayBindingDescription<RemoteViewModel, Remote>();

            bindingDescription.Add(vm => vm.RemoteName, m => m.RemoteName);
            BindingDescription = bindingDescription;
        }
        
        public RemoteViewModel(RemotePickerViewModel owner, Remote remote)
        {
            _owner = owner;
            Remote = remote;
            // Created after Remote is assigned, because it binds from that model into this view
            // model.
            _bindingContext = new SimpleOneWayBindingContext<RemoteViewModel, Remote>(this, Remote, BindingDescription, true);
            // Passes the item itself so the owner can read its Remote.
            EditCommand = new MvxCommand(() => _owner.EditRemoteCommand.Execute(this));
        }
        #endregion

        #region properties

        public Remote Remote { get; }

        public string RemoteName
        {
            get => _remoteName;
            set
            {
                if (string.Equals(_remoteName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _remoteName = value;
                RaisePropertyChanged(() => RemoteName);
            }
        }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
        public IMvxCommand EditCommand { get; }
        #endregion

        #region IDisposable

        /// <summary>
        /// Nulling the context after disposing it makes a second Dispose call do nothing.
        /// </summary>
        public void Dispose()
        {
            _bindingContext?.Dispose();
            _bindingContext = null;
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
