/*
 * Backs a picker that lists the buttons of one remote and writes the chosen RemoteButton into a
 * named property of an owner object through the PropertyViewModel base. When that base reports a
 * value change, the onDone callback runs. A null remote, or one whose UniqueId is an empty Guid,
 * leaves the picker inert, with no buttons, titles or callback.
 */
using System;
using MvvmCross.Core;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Common.Command.IR;

namespace Snap.Core.ViewModels.Editor.Common.Command.IR
{
    public class RemoteButtonPickerViewModel : PropertyViewModel<RemoteButton>
    {
        private RemoteButton _selectedRemoteButton;
        private readonly Action _onDone;
        private readonly Remote _remote;
        private string _title;
        private string _parentTitle;
        private readonly string _parentTitleKey;


        public RemoteButtonPickerViewModel(object ownerObject, string remoteButtonPropertyName, string parentTitleKey, Remote remote, Action onDone) : base(ownerObject, remoteButtonPropertyName)
        {
            // Returning here skips the field assignments and Localize, so RemoteButtons, both
            // titles and _onDone stay null and OnValueChanged does nothing.
            if (remote == null || remote.UniqueId.Equals(Guid.Empty))
            {
                return;
            }

            _parentTitleKey = parentTitleKey;
            _remote = remote;
            _onDone = onDone;

            Localize();
        }

        public Snap.Core.RemoteButtonCollection RemoteButtons => _remote?.RemoteButtons;

        public RemoteButton SelectedRemoteButton
        {
            get => _selectedRemoteButton;
            set
            {
                // Setting this does not itself change the owner's property or invoke onDone.
                if (Equals(_selectedRemoteButton, value)) return;
                _selectedRemoteButton = value;
                RaisePropertyChanged(() => SelectedRemoteButton);
            }
        }

        #region Localized Strings

        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value)) return;
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string ParentTitle
        {
            get => _parentTitle;
            private set
            {
                if (string.Equals(_parentTitle, value)) return;
                _parentTitle = value;
                RaisePropertyChanged(() => ParentTitle);
            }
        }
        #endregion Localized Strings

        protected override void OnValueChanged()
        {
            _onDone?.Invoke();
        }

        public void Localize()
        {
            Title = Strings.Button;
            // ParentTitle is looked up in the current culture from the key given to the
            // constructor, while Title uses a fixed string.
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
        }
    }
}
