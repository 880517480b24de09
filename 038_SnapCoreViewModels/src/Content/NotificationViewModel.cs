namespace Snap.Core.ViewModels.Content
{
    using System;
    using Snap.Core.Common;

    /// <summary>
    /// A <see cref="UINotification"/> display view model.
    /// </summary>
    public class NotificationViewModel : SnapViewModelBase
    {
        #region Fields

        /// <summary>
        /// Text is derived from the notification. The colors are set independently by whoever owns
        /// this view model.
        /// </summary>
        private UINotification _notification;

        private string _text;

        private BritezaColor _backgroundColor;

        private BritezaColor _textColor;
        #endregion


        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationViewModel"/> class.
        /// </summary>
        public NotificationViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationViewModel"/> class.
        /// </summary>
        /// <param name="notification">The notification.</param>
        public NotificationViewModel(UINotification notification)
        {
            // The parameterless constructor leaves the notification, text and colors unset until
            // they are assigned.
            Notification = notification;
        }
        #endregion


        #region Public Properties
        /// <summary>
        /// Gets or sets the notification.
        /// </summary>
        /// <value>
        /// The notification.
        /// </value>
        public UINotification Notification
        {
            get => _notification;

            set
            {
                if (Equals(_notification, value))
                {
                    return;
                }

                _notification = value;

                RaisePropertyChanged(nameof(Notification));

                // A null notification clears the text. Text is refreshed only when a different
                // notification is assigned, so changing MessageText on the same instance does not
                // reach the view.
                Text = _notification?.MessageText;
            }
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text
        {
            get => _text;

            private set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal))
                {
                    return;
                }

                _text = value;

                RaisePropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Gets or sets the color of the background.
        /// </summary>
        /// <value>
        /// The color of the background.
        /// </value>
        public BritezaColor BackgroundColor
        {
            get => _backgroundColor;

            set
            {
                if (Equals(_backgroundColor, value))
                {
                    return;
                }

                _backgroundColor = value;

                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }

        /// <summary>
        /// Gets or sets the color of the text.
        /// </summary>
        /// <value>
        /// The color of the text.
        /// </value>
        public BritezaColor TextColor
        {
            get => _textColor;

            set
            {
                if (Equals(_textColor, value))
                {
                    return;
                }

                _textColor = value;

                RaisePropertyChanged(nameof(TextColor));
            }
        }
        #endregion
    }
}
