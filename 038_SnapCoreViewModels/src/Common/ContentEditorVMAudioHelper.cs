/*
 * Mirrors three properties of another object, found by name through reflection, as text, sound and
 * mode properties that a view can bind to, and keeps both sides in step. Change subscriptions on
 * the owner feed each owner change into the matching helper property. Each helper setter then
 * writes its new value back to the owner with PropertyInfo.SetValue before raising its own change
 * notice. Fallback text, title, image and playback device lookup live only on the helper, and
 * Dispose ends the three subscriptions.
 */
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.ViewModels.Utilities;
using System;
using System.ComponentModel;
using System.Reflection;

namespace Snap.Core.ViewModels.Common
{
    public class ContentEditorVMAudioHelper : MvxNotifyPropertyChanged, IContentEditorVMAudioHelperDelegate, IDisposable
    {
        /// <summary>
        /// Resolved once in the constructor from the owner's runtime type and used for every read
        /// in the change handlers and every write-back in the setters.
        /// </summary>
        private readonly PropertyInfo _modePropertyInfo;
        private readonly PropertyInfo _soundPropertyInfo;
        private readonly PropertyInfo _textPropertyInfo;
        private object _propertyOwner;
        private IDisposable _textChangedSubscription;
        private IDisposable _recordingChangedSubscription;
        private IDisposable _modeChangedSubscription;

        /// <summary>
        /// Each name must match a public property on the owner's runtime type: Type.GetProperty
        /// returns null otherwise, and reading .Name on it below throws NullReferenceException. The
        /// handlers cast what they read to string, IBritezaSound and TextOrSoundMode, so the
        /// owner's properties must hold those types.
        /// </summary>
        public ContentEditorVMAudioHelper(object propertyOwner, string textPropertyName, string soundPropertyName, string modePropertyName, bool allowText = true)
        {
            _propertyOwner = propertyOwner;
            var ownerType = _propertyOwner.GetType();
            _textPropertyInfo = ownerType.GetProperty(textPropertyName);
            _soundPropertyInfo = ownerType.GetProperty(soundPropertyName);
            _modePropertyInfo = ownerType.GetProperty(modePropertyName);

            // Each subscription is tied to one owner property name, so only that property's
            // changes reach its handler; the returned handles are kept so Dispose can end them.
            _textChangedSubscription = WeakSubscriptionExtensions.SafeWeakSubscribe<string>(_propertyOwner, _textPropertyInfo.Name, new EventHandler<PropertyChangedEventArgs>(OnOwnerTextPropertyChanged));
            _recordingChangedSubscription = WeakSubscriptionExtensions.SafeWeakSubscribe<IBritezaSound>(_propertyOwner, _soundPropertyInfo.Name, new EventHandler<PropertyChangedEventArgs>(OnOwnerSoundPropertyChanged));
            _modeChangedSubscription = WeakSubscriptionExtensions.SafeWeakSubscribe<TextOrSoundMode>(_propertyOwner, _modePropertyInfo.Name, new EventHandler<PropertyChangedEventArgs>(OnOwnerModePropertyChanged));

            AllowText = allowText;
        }

        /// <summary>
        /// Each handle is nulled after disposal, so a second Dispose call does nothing more.
        /// </summary>
        public void Dispose()
        {
            _textChangedSubscription?.Dispose();
            _textChangedSubscription = null;
            _recordingChangedSubscription?.Dispose();
            _recordingChangedSubscription = null;
            _modeChangedSubscription?.Dispose();
            _modeChangedSubscription = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reads the owner's current value instead of using the event args and routes it through
        /// the Mode setter, which passes an equal value back to the owner.
        /// </summary>
        private void OnOwnerModePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            Mode = (TextOrSoundMode)_modePropertyInfo.GetValue(_propertyOwner);
        }

        private void OnOwnerSoundPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            Sound = (IBritezaSound)_soundPropertyInfo.GetValue(_propertyOwner);
        }

        private void OnOwnerTextPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            ActualTextValue = (string)_textPropertyInfo.GetValue(_propertyOwner);
        }

        #region Properties

        private string _actualTextValue;
        public string ActualTextValue
        {
            get => _actualTextValue;
            set
            {
                // String != is an ordinal value comparison, so null and empty count as different
                // values.
                if (_actualTextValue != value)
                {
                    _actualTextValue = value;
                    // The field is assigned before the owner is written, so any change notice the
                    // owner raises during SetValue reads back an equal value and stops at the
                    // guard above.
                    _textPropertyInfo.SetValue(_propertyOwner, _actualTextValue);
                    RaisePropertyChanged(nameof(ActualTextValue));
                }
            }
        }

        private bool _allowText;
        public bool AllowText
        {
            get => _allowText;
            private set
            {
                if (_allowText == value)
                {
                    return;
                }
                _allowText = value;
                RaisePropertyChanged(() => AllowText);
            }
        }

        /// <summary>
        /// This property, like GetAudioPlaybackDeviceId, TextImage and TextTitle, is stored only on
        /// the helper and never written to the owner.
        /// </summary>
        private string _fallbackTextValue;
        public string FallbackTextValue
        {
            get => _fallbackTextValue;
            set
            {
                if (string.Equals(_fallbackTextValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                _fallbackTextValue = value;
                RaisePropertyChanged(() => FallbackTextValue);
            }
        }

        private Func<string> _getAudioPlaybackDeviceId;
        public Func<string> GetAudioPlaybackDeviceId
        {
            get => _getAudioPlaybackDeviceId;
            set
            {
                // Delegate equality compares target and method, so assigning an equal delegate
                // raises no change.
                if (Equals(_getAudioPlaybackDeviceId, value))
                {
                    return;
                }
                _getAudioPlaybackDeviceId = value;
                RaisePropertyChanged(() => GetAudioPlaybackDeviceId);
            }
        }

        private TextOrSoundMode _mode;
        public TextOrSoundMode Mode
        {
            get => _mode;
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    _modePropertyInfo.SetValue(_propertyOwner, _mode);
                    RaisePropertyChanged(nameof(Mode));
                }
            }
        }

        private IBritezaSound _sound;
        public IBritezaSound Sound
        {
            get => _sound;
            set
            {
                // Static object.Equals handles null on either side and otherwise defers to the
                // sound's own Equals.
                if (Equals(value, _sound))
                {
                    return;
                }
                _sound = value;
                _soundPropertyInfo.SetValue(_propertyOwner, _sound);
                RaisePropertyChanged(nameof(Sound));
            }
        }

        private IBritezaImage _textImage;
        public IBritezaImage TextImage
        {
            get => _textImage;
            set
            {
                if (Equals(_textImage, value))
                {
                    return;
                }
                _textImage = value;
                RaisePropertyChanged(() => TextImage);
            }
        }

        private string _textTitle;
        public string TextTitle
        {
            get => _textTitle;
            set
            {
                if (string.Equals(_textTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _textTitle = value;
                RaisePropertyChanged(() => TextTitle);
            }
        }

        #endregion
    }
}
