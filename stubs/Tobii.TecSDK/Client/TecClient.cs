// Stand-in for the TecSDK eye-tracker client SDK: the interaction mode kept in memory, with no tracker to apply it.
using System;

namespace Tobii.TecSDK.Client
{
    /// <summary>
    /// The client's connection to the tracker service.
    /// </summary>
    public class TecClient
    {
        private InteractionMode _interactionMode;

        /// <summary>
        /// Raised when InteractionMode takes a new value.
        /// </summary>
        public event EventHandler<InteractionModeChangedEventArgs> InteractionModeChanged;

        public InteractionMode InteractionMode
        {
            get => _interactionMode;
            set
            {
                if (_interactionMode == value)
                {
                    return;
                }

                _interactionMode = value;
                InteractionModeChanged?.Invoke(this, new InteractionModeChangedEventArgs(value));
            }
        }
    }
}
