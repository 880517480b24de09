// Stand-in for the TecSDK eye-tracker client SDK: the interaction mode after a change.
using System;

namespace Tobii.TecSDK.Client
{
    public class InteractionModeChangedEventArgs : EventArgs
    {
        public InteractionModeChangedEventArgs(InteractionMode interactionMode)
        {
            InteractionMode = interactionMode;
        }

        public InteractionMode InteractionMode { get; }
    }
}
