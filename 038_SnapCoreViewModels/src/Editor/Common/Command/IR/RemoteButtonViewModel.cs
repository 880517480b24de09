/*
 * Wraps one RemoteButton so its name can be bound. Each real change to RemoteButtonName is written
 * to the entity and saved at once, while an unchanged name skips both.
 */
using System;
using Snap.Core.EntityModel;

namespace Snap.Core.ViewModels.Editor.Common.Command.IR
{
    public class RemoteButtonViewModel : SnapViewModelBase
    {
        public RemoteButtonViewModel (RemoteButton remoteButton)
        {
            RemoteButton = remoteButton;
        }

        public RemoteButton RemoteButton { get; }

        public string RemoteButtonName
        {
            get => RemoteButton.ButtonName;
            set
            {
                if (string.Equals(RemoteButtonName, value)) return;
                RemoteButton.ButtonName = value;
                RemoteButton.Save(true);
                RaisePropertyChanged(() => RemoteButtonName);
            }
        }
    }
}
