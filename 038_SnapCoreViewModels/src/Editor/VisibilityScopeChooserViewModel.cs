/*
 * Backs a modal dialog that asks whether a visibility change should apply globally or locally. The
 * global and local commands set GlobalVisibilityChangeEnabled to true or false and close with Ok,
 * so after an Ok result the flag tells which option was picked. Cancel closes with Cancel and
 * leaves the flag at the value given to the constructor. The constructor loads two images from the
 * resource service and fills the localized labels.
 */
using System;
using System.Windows.Input;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.Common;

namespace Snap.Core.ViewModels.Editor
{
    /// <summary>
    /// View model corresponding to <see cref="VisibilityScopeChooserView"/>.
    /// </summary>
    public class VisibilityScopeChooserViewModel : ModalViewModel, ILocalizable
    {
        #region Private Fields
        private string _globalVisibilityLabel;
        private string _localVisibilityLabel;
        private string _cancelLabel;
        /// <summary>
        /// Starts from the constructor argument and is overwritten only by the global or local
        /// command.
        /// </summary>
        private bool _globalVisibilityChangeEnabled;
        
        // Sets enabled state of the global visibility setter
        #endregion
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="resultAction">Action to be invoked when return this modal's dialog with
        /// a result.</param>
        /// <param name="globalVisibilityChangeEnabled"></param>
        public VisibilityScopeChooserViewModel(Action<ModalResult> resultAction, bool globalVisibilityChangeEnabled)
            : base(resultAction)
        {
            // Set before the labels and images, and left unchanged if the dialog is cancelled.
            GlobalVisibilityChangeEnabled = globalVisibilityChangeEnabled;
            
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            // Both images are loaded once here; Localize does not reload them.
            CheckmarkImage = resourceService.GetImage("checkmark_teal.emf");
            LocalPinImage = resourceService.GetImage("map_pin.emf");

            // The labels are empty until this call; a later language change needs Localize to run
            // again.
            Localize();
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Presentable string for the "Global Visibility" option
        /// </summary>
        public string GlobalVisibilityLabel
        {
            get { return _globalVisibilityLabel; }
            private set
            {
                if (string.Equals(_globalVisibilityLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _globalVisibilityLabel = value;
                RaisePropertyChanged(() => GlobalVisibilityLabel);
            }
        }

        /// <summary>
        /// Presentable string for the "Local Visibility" option
        /// </summary>
        public string LocalVisibilityLabel
        {
            get { return _localVisibilityLabel; }
            private set
            {
                if (string.Equals(_localVisibilityLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _localVisibilityLabel = value;
                RaisePropertyChanged(() => LocalVisibilityLabel);
            }
        }

        /// <summary>
        /// The Presentable string for the "Cancel" button
        /// </summary>
        public string CancelLabel
        {
            get { return _cancelLabel; }
            private set
            {
                if (string.Equals(_cancelLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cancelLabel = value;
                RaisePropertyChanged(() => CancelLabel);
            }
        }

        public IBritezaImage CheckmarkImage { get; }
        public IBritezaImage LocalPinImage { get; }

        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        public bool GlobalVisibilityChangeEnabled
        {
            get => _globalVisibilityChangeEnabled;
            set
            {
                if (_globalVisibilityChangeEnabled == value)
                {
                    return;
                }

                _globalVisibilityChangeEnabled = value;
                RaisePropertyChanged(() => GlobalVisibilityChangeEnabled);
            }
        }

        #endregion

        #region Public Commands

        /// <summary>
        /// Pressing "Global Visibility" button- 
        /// </summary>
        public ICommand GlobalVisibilityCmd
        {
            get
            {
                // The flag is set before Close, so it already holds the choice when the dialog
                // closes.
                return Commands.Get(() =>
                {
                    GlobalVisibilityChangeEnabled = true;
                    Close(ModalResult.Ok);
                }, "GlobalVisibilityCmd");
            }
        }

        /// <summary>
        /// Pressing "Local Visibility" button -
        /// </summary>
        public ICommand LocalVisibilityCmd
        {
            get
            {
                return Commands.Get(() =>
                {
                    // Sets false even when the dialog was opened with true.
                    GlobalVisibilityChangeEnabled = false;
                    Close(ModalResult.Ok);
                }, "LocalVisibilityCmd");
            }
        }

        /// <summary>
        /// Pressing "Cancel" button on the modal dialog
        /// </summary>
        public ICommand CancelCmd
        {
            get
            {
                // Closes without touching the flag, so it keeps its value from the constructor.
                return Commands.Get(() =>
                {
                    Close(ModalResult.Cancel);
                }, "CancelCmd");
            }
        }

        /// <summary>
        /// <see cref="ILocalizable.Localize"/>
        /// </summary>
        public void Localize()
        {
            // Only the three text labels depend on the language.
            GlobalVisibilityLabel = Strings.GlobalVisibility;
            LocalVisibilityLabel = Strings.LocalVisibility;
            CancelLabel = Strings.GenericCancel;
        }

        #endregion
    }
}
