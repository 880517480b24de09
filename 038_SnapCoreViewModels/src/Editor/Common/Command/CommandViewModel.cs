/*
 * Base view models for displaying and editing one command handler. The base class keeps localized
 * title and description text. It listens to the handler's property changes through a weak
 * subscription and rebuilds the description each time one arrives. Subclasses change the
 * description, image and parameter editor by overriding virtual members. The generic subclass
 * gives typed access to the handler and localizes at construction only when an editor is supplied.
 * Dispose ends the subscription.
 */
using System;
using System.ComponentModel;
using MvvmCross.WeakSubscription;
using Snap.Core.Common;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Utilities;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public abstract class CommandViewModel : SnapViewModelBase, ILocalizable, IDisposable
    {
        private string _titleText;

        protected CommandViewModel(CommandHandler command)
        {
            Command = command;

            // A weak subscription, so the handler's event does not keep this view model alive. The
            // subscription is stored so Dispose can end it.
            _commandChangedSubscription = WeakSubscriptionExtensions.SafeWeakSubscribe
                    (
                        command,
                        OnCommandPropertyChanged
                    );
        }

        #region Public Properties

        public CommandHandler Command { get; }

        public string TitleText
        {
            get => _titleText;
            protected set
            {
                if (string.Equals(_titleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _titleText = value;
                this.RaisePropertyChanged(nameof(TitleText));
            }
        }

        public virtual bool HasImage => false;

        private IBritezaImage _image;

        public virtual IBritezaImage Image
        {
            get => _image;

            protected set
            {
                if (Equals(_image, value))
                {
                    return;
                }

                _image = value;
                this.RaisePropertyChanged(nameof(Image));
            }
        }

        private string _descriptionText;

        public string DescriptionText
        {
            get => _descriptionText;
            protected set
            {
                if (string.Equals(_descriptionText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _descriptionText = value;
                this.RaisePropertyChanged(nameof(DescriptionText));
            }
        }

        /// <summary>
        /// By default a command can be edited only when it has at least one parameter, and
        /// AutoPushToParameterViewModel follows this value.
        /// </summary>
        public virtual bool CanEdit => Command.ParameterCount > 0;

        public virtual bool CanMove => true;
        public virtual bool EditingRequiresAuthentication => false;

        public virtual bool AutoPushToParameterViewModel => CanEdit;
        #endregion

        #region Command Subscriptions

        private MvxNotifyPropertyChangedEventSubscription _commandChangedSubscription;

        #endregion Command Subscriptions

        #region Public Methods

        /// <summary>
        /// The base class returns null, meaning there is no parameter editor. Subclasses that
        /// support editing override this method.
        /// </summary>
        public virtual ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone) => null;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Localize()
        {
            OnLocalize();
        }

        #endregion

        #region Protected Methods

        protected virtual void OnLocalize()
        {
            // Uses the localized NameKey as the title. When NameKey is null or empty, the
            // handler's ToString text is used instead.
            TitleText = string.IsNullOrEmpty(Command.NameKey) ? Command.ToString() : Command.NameKey.Localize();
            DescriptionText = GetDescriptionText();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The subscription is cleared after disposal, so a second Dispose call does
                // nothing.
                _commandChangedSubscription?.Dispose();
                _commandChangedSubscription = null;
            }
        }

        protected virtual string GetDescriptionText() => string.Empty;

        protected virtual void OnCommandPropertyChanged(object sender, EventArgs e)
        {
            // Any property change on the handler recalculates the description, so the text stays
            // in step with the handler's parameters.
            DescriptionText = GetDescriptionText();
        }

        #endregion
    }

    public class CommandViewModel<T> : CommandViewModel where T : CommandHandler
    {
        protected IPageSetEditor _editor;

        public CommandViewModel(T command, IPageSetEditor editor = null) : base(command)
        {
            // Hides the base Command with a typed version. Both refer to the same handler object.
            Command = command;
            _editor = editor;
            if (_editor != null)
            {
                // Localize runs at construction only when an editor is given. Otherwise, the title
                // and description stay null until Localize is called.
                Localize();
            }
        }

        public new T Command { get; }

        protected T GetCommandCopy()
        {
            // DeepCopy's result is cast back to T, so callers can work on a typed copy without
            // changing the handler this view model shows.
            return (T) Command.DeepCopy();
        }
    }
}
