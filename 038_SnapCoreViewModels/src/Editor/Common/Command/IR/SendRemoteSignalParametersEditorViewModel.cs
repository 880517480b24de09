/*
 * Holds the parameters of a send-remote-signal command: the selected remote and remote button,
 * each mirrored into a display title by a one-way binding context built from static descriptions.
 * Changing to a different remote clears the button, and every new selection disposes the previous
 * binding. A button picker opens as a sub-editor through SubEditorViewModel and closes itself
 * through OnSubEditorDone. Localize fills labels from the locale strings, and Dispose releases
 * both binding contexts.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Editor.Common.Command.IR;

namespace Snap.Core.ViewModels.Editor.Common.Command.IR
{
    public class SendRemoteSignalParametersEditorViewModel : SnapViewModelBase, ICommandParametersEditorViewModel, IParentEditorViewModel, ILocalizable, IDisposable
    {
        /// <summary>
        /// Shared by every instance and built once in the static constructor; they say which model
        /// member feeds which title.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SendRemoteSignalParametersEditorViewModel, Remote> SelectedRemoteBindingDescription;
        private static readonly SimpleOneWayBindingDescription<SendRemoteSignalParametersEditorViewModel, RemoteButton> SelectedRemoteButtonBindingDescription;
        private Remote _selectedRemote;
        /// <summary>
        /// Per-instance binding created from the description each time a remote is set, and
        /// disposed before it is replaced.
        /// </summary>
        private SimpleOneWayBindingContext<SendRemoteSignalParametersEditorViewModel, Remote> _selectedRemoteBindingContext;
        private RemoteButton _selectedRemoteButton;
        private SimpleOneWayBindingContext<SendRemoteSignalParametersEditorViewModel, RemoteButton> _selectedRemoteButtonBindingContext;
        private string _remoteValueTitle;
        private string _buttonValueTitle;
        private string _parentTitle;
        private string _remoteTitle;
        private string _remoteDescription;
        private string _buttonTitle;
        private string _buttonDescription;
        private string _testTitle;
        private string _pageTitleText;
        private IMvxViewModel _subEditorViewModel;
        private IPageSetEditor _editor;

        public SendRemoteSignalParametersEditorViewModel(IPageSetEditor editor, string parentTitleKey)
        {
            // do nothing
        }
        
        /// <summary>
        /// False for a null remote or one whose UniqueId is Guid.Empty.
        /// </summary>
        public bool HasRemote => SelectedRemote != null && !SelectedRemote.UniqueId.Equals(Guid.Empty);
        public Remote SelectedRemote
        {
            get { return _selectedRemote; }
            set
            {
                // Switching from one remote to a different one clears the chosen button and its
                // title; the first assignment from null keeps any button.
                if (_selectedRemote != null && !_selectedRemote.Equals(value))
                {
                    SelectedRemoteButton = null;
                    ButtonValueTitle = null;
                }
                _selectedRemote = value;
                RaisePropertyChanged(() => HasRemote);
                RaisePropertyChanged(() => SelectedRemote);

                // There is no equality short-circuit, so assigning even the same remote disposes
                // and rebuilds its binding context, refreshing RemoteValueTitle from RemoteName.
                _selectedRemoteBindingContext?.Dispose();
                // A null remote has no binding to fill the title, so RemoteValueTitle is cleared
                // by hand.
                if (_selectedRemote != null)
                    _selectedRemoteBindingContext = new SimpleOneWayBindingContext<SendRemoteSignalParametersEditorViewModel, Remote>(this, SelectedRemote, SelectedRemoteBindingDescription, true);
                else
                    RemoteValueTitle = null;
            }
        }

        /// <summary>
        /// The attribute tells the PropertyChanged weaver to add no equality check, so every set
        /// raises the notification and rebuilds the binding.
        /// </summary>
        [PropertyChanged.DoNotCheckEquality]
        public RemoteButton SelectedRemoteButton
        {
            get { return _selectedRemoteButton; }
            set
            {
                _selectedRemoteButton = value;
                RaisePropertyChanged(() => SelectedRemoteButton);
                // Setting null only disposes the old binding; ButtonValueTitle keeps its text,
                // which is why the SelectedRemote setter clears it separately.
                _selectedRemoteButtonBindingContext?.Dispose();
                if (_selectedRemoteButton != null)
                    _selectedRemoteButtonBindingContext = new SimpleOneWayBindingContext<SendRemoteSignalParametersEditorViewModel, RemoteButton>(this, SelectedRemoteButton, SelectedRemoteButtonBindingDescription, true);
            }
        }
        
        public string RemoteValueTitle
        {
            get { return _remoteValueTitle; }
            // The ordinal comparison suppresses notifications for identical text; this title and
            // ButtonValueTitle are the targets of the binding descriptions.
            set {  if (string.Equals(_remoteValueTitle, value, StringComparison.Ordinal)) return; _remoteValueTitle = value; RaisePropertyChanged(() => RemoteValueTitle); }
        }

        public string ButtonValueTitle
        {
            get { return _buttonValueTitle; }
            set { if (string.Equals(_buttonValueTitle, value, StringComparison.Ordinal)) return; _buttonValueTitle = value; RaisePropertyChanged(() => ButtonValueTitle); }
        }

        public string ParentTitle
        {
            get { return _parentTitle; }
            private set { if (string.Equals(_parentTitle, value, StringComparison.Ordinal)) return; _parentTitle = value; RaisePropertyChanged(() => ParentTitle); }
        }
        
        public string RemoteTitle
        {
            get { return _remoteTitle; }
            private set { if (string.Equals(_remoteTitle, value, StringComparison.Ordinal)) return; _remoteTitle = value; RaisePropertyChanged(() => RemoteTitle); }
        }
        
        public string RemoteDescription
        {
            get { return _remoteDescription; }
            private set { if (string.Equals(_remoteDescription, value, StringComparison.Ordinal)) return; _remoteDescription = value; RaisePropertyChanged(() => RemoteDescription); }
        }
        
        public string ButtonTitle
        {
            get { return _buttonTitle; }
            private set { if (string.Equals(_buttonTitle, value, StringComparison.Ordinal)) return; _buttonTitle = value; RaisePropertyChanged(() => ButtonTitle); }
        }
        
        public string ButtonDescription
        {
            get { return _buttonDescription; }
            private set { if (string.Equals(_buttonDescription, value, StringComparison.Ordinal)) return; _buttonDescription = value; RaisePropertyChanged(() => ButtonDescription); }
        }
        
        public string TestTitle
        {
            get { return _testTitle; }
            private set { if (string.Equals(_testTitle, value, StringComparison.Ordinal)) return; _testTitle = value; RaisePropertyChanged(() => TestTitle); }
        }
        
        public IMvxCommand TestButtonCommand { get; }
        
        public CommandHandler Command => null;
        /// <summary>
        /// Reports the runtime type, so a subclass reports itself.
        /// </summary>
        public Type ActualViewModelType => GetType();

        public string PageTitleText
        {
            get { return _pageTitleText; }
            private set { if (string.Equals(_pageTitleText, value, StringComparison.Ordinal)) return; _pageTitleText = value; RaisePropertyChanged(() => PageTitleText); }
        }

        /// <summary>
        /// Releases both binding contexts; the selected remote and button stay as they are.
        /// </summary>
        public void Dispose()
        {
            _selectedRemoteBindingContext?.Dispose();
            _selectedRemoteBindingContext = null;
            _selectedRemoteButtonBindingContext?.Dispose();
            _selectedRemoteButtonBindingContext = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Non-null while a sub-editor is shown; ShowSubEditor sets it and OnSubEditorDone clears
        /// it.
        /// </summary>
        public IMvxViewModel SubEditorViewModel
        {
            get { return _subEditorViewModel; }
            set
            {
                if (Equals(_subEditorViewModel, value)) return;
                _subEditorViewModel = value;
                RaisePropertyChanged(() => SubEditorViewModel);
            }
        }
        
        public IPageSetEditor Editor
        {
            get { return _editor; }
            set
            {
                if (Equals(_editor, value)) return;
                _editor = value;
                RaisePropertyChanged(() => Editor);
            }
        }

        public void Localize()
        {
            PageTitleText = Strings.SendIrSignalCmdNameKey;
            RemoteTitle = Strings.Remote;
            RemoteDescription = Strings.RemoteDescription;
            ButtonTitle = Strings.Button;
            ButtonDescription = Strings.ButtonDescription;
            TestTitle = Strings.Test;
        }
        
        /// <summary>
        /// Selects which sub-editor ShowSubEditor opens.
        /// </summary>
        public enum SubEditorType
        {
            Remote,
            Button
        }

        public void ShowSubEditor(SubEditorType subEditor)
        {
            switch (subEditor)
            {
                case SubEditorType.Remote:
                    break;
                case SubEditorType.Button:
                    // The picker gets this view model, the property name "SelectedRemoteButton"
                    // and the title key name as strings through nameof, the current remote, and
                    // the callback that closes it.
                    SubEditorViewModel = new RemoteButtonPickerViewModel(this, nameof(SelectedRemoteButton), nameof(Strings.SendIrSignalCmdNameKey), SelectedRemote, OnSubEditorDone);
                    break;
                // Values outside the enum close any open sub-editor.
                default:
                    SubEditorViewModel = null;
                    break;
            }
        }
        /// <summary>
        /// Passed to the picker as its completion callback; clearing SubEditorViewModel is what
        /// closes the sub-editor.
        /// </summary>
        private void OnSubEditorDone()
        {
            SubEditorViewModel = null;
        }

        #region static constructor

        /// <summary>
        /// Runs once before the type is first used, so both descriptions exist before any setter
        /// builds a binding context. Each Add pairs a target on this view model with a source on
        /// the model: RemoteName feeds RemoteValueTitle and ButtonName feeds ButtonValueTitle.
        /// </summary>
        static SendRemoteSignalParametersEditorViewModel()
        {
            SelectedRemoteBindingDescription = new SimpleOneWayBindingDescription<SendRemoteSignalParametersEditorViewModel, Remote>();
            SelectedRemoteBindingDescription.Add(vm => vm.RemoteValueTitle, m => m.RemoteName);
            SelectedRemoteButtonBindingDescription = new SimpleOneWayBindingDescription<SendRemoteSignalParametersEditorViewModel, RemoteButton>();
            SelectedRemoteButtonBindingDescription.Add(vm => vm.ButtonValueTitle, m => m.ButtonName);
        }
        #endregion static constructor
    }
}
