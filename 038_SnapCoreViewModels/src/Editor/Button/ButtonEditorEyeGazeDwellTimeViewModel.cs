/*
 * Edits the eye-gaze dwell time of the selected buttons, where null means the user's default dwell
 * time applies. EyeGazeDwellTime is a local copy of the model value, kept current through a weak
 * subscription to the model's change notifications. Writes go to the model through
 * SetEyeGazeDwellTime, and the local copy changes only when that notification comes back.
 * EffectiveEyeGazeDwellTime falls back to the user default, and ShowSubEditor opens a time picker
 * bound to it.
 */
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Snap.Core.ViewModels.Utilities;
using System;
using System.ComponentModel;
using MvvmCross.ViewModels;
using SkiaSharp;

namespace Snap.Core.ViewModels.Editor.Button
{
    public sealed class ButtonEditorEyeGazeDwellTimeViewModel : BaseButtonEditorViewModel
    {
        #region Private Members

        /// <summary>
        /// Localization key for the parent screen's title, resolved again on each OnLocalize call.
        /// </summary>
        private readonly string _parentTitleKey;

        private IDisposable _buttonSelectionsEyeGazeDwellTimeChangedEventSubscription;
        private int? _eyeGazeDwellTime;

        private string _title;
        private string _parentTitle;
        private string _eyeGazeDwellTimeLabel;

        private IMvxViewModel _subEditorViewModel;

        #endregion Private Members

        #region Constructors

        public ButtonEditorEyeGazeDwellTimeViewModel(IPageSetEditor editor, ButtonSelections buttonSelections,
            string parentTitleKey)
            : base(editor, buttonSelections)
        {
            _parentTitleKey = parentTitleKey;

            // The value is copied before subscribing. The base OnModelUpdate is registered for
            // this one property only.
            EyeGazeDwellTime = buttonSelections.EyeGazeDwellTime;
            _buttonSelectionsEyeGazeDwellTimeChangedEventSubscription = this.ButtonSelections.SafeWeakSubscribe<int?>(nameof(ButtonSelections.EyeGazeDwellTime),
                OnButtonSelectionsEyeGazeDwellTimeChanged);

            this.ButtonSelections.RegisterModelUpdater(nameof(ButtonSelections.EyeGazeDwellTime), OnModelUpdate);

            Localize();
        }

        #endregion Constructors

        #region Overrides

        protected override void OnLocalize()
        {
            Title = Strings.DwellTimeTitle;
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            EyeGazeDwellTimeLabel = Strings.DwellTime;
        }

        /// <summary>
        /// Only the weak subscription is released here before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _buttonSelectionsEyeGazeDwellTimeChangedEventSubscription?.Dispose();
                _buttonSelectionsEyeGazeDwellTimeChangedEventSubscription = null;
            }

            base.Dispose(disposing);
        }

        #endregion Overrides

        #region Private Members

        /// <summary>
        /// Writes only to the model, never to the local field, and skips values equal to the
        /// current copy.
        /// </summary>
        private void SetEyeGazeDwellTime(int? eyeGazeDwellTime)
        {
            if (Equals(EyeGazeDwellTime, eyeGazeDwellTime))
            {
                return;
            }

            ButtonSelections.EyeGazeDwellTime = eyeGazeDwellTime;
        }

        private void OnButtonSelectionsEyeGazeDwellTimeChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            EyeGazeDwellTime = ButtonSelections.EyeGazeDwellTime;
        }

        #endregion Private Members

        #region Public Members

        /// <summary>
        /// The setter raises the three derived properties before its own notification, because they
        /// all read this value.
        /// </summary>
        public int? EyeGazeDwellTime
        {
            get { return _eyeGazeDwellTime; }
            set
            {
                if (Nullable.Equals(_eyeGazeDwellTime, value))
                {
                    return;
                }
                _eyeGazeDwellTime = value;
                RaisePropertyChanged(() => EyeGazeDwellTimeUsesDefault);
                RaisePropertyChanged(() => EffectiveEyeGazeDwellTime);
                RaisePropertyChanged(() => EyeGazeDwellTimeValueLabel);
                RaisePropertyChanged(() => EyeGazeDwellTime);
            }
        }

        public int DefaultEyeGazeDwellTime
        {
            get { return Editor.PageSet.User.Settings.GazeSelectionDwellTime; }
        }

        /// <summary>
        /// Turning the default off copies the current user default in as an explicit value, so the
        /// effective time stays the same. Example: with a default of 1500 ms, the button gets an
        /// explicit 1500.
        /// </summary>
        public bool EyeGazeDwellTimeUsesDefault
        {
            get { return EyeGazeDwellTime == null; }
            set
            {
                if (EyeGazeDwellTimeUsesDefault == value)
                {
                    return;
                }

                SetEyeGazeDwellTime(value ? (int?)null : DefaultEyeGazeDwellTime);
                RaisePropertyChanged(() => EyeGazeDwellTimeUsesDefault);
            }
        }

        /// <summary>
        /// While the default is in use, writes are ignored. Notifications are still raised so that
        /// a bound control returns to the shown value.
        /// </summary>
        public int EffectiveEyeGazeDwellTime
        {
            get { return EyeGazeDwellTime ?? DefaultEyeGazeDwellTime; }
            set
            {
                if (!EyeGazeDwellTimeUsesDefault && EffectiveEyeGazeDwellTime != value)
                {
                    SetEyeGazeDwellTime(value);
                }

                RaisePropertyChanged(() => EyeGazeDwellTimeValueLabel);
                RaisePropertyChanged(() => EffectiveEyeGazeDwellTime);
            }
        }

        /// <summary>
        /// Converts milliseconds to seconds with one decimal in the current culture; for example,
        /// 1500 gives "1.5s".
        /// </summary>
        public string EyeGazeDwellTimeValueLabel
        {
            get { return $"{EffectiveEyeGazeDwellTime / 1000.0f:F1}s"; }
        }

        public string EyeGazeDwellTimeUsesDefaultLabel
        {
            // Uses the same seconds format for the user default, placed into the localized format
            // string.
            get { return string.Format(Strings.MatchUserFormatWithValue, $"{DefaultEyeGazeDwellTime / 1000.0f:F1}s"); }
        }

        public string Title
        {
            get { return _title; }
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string ParentTitle
        {
            get { return _parentTitle; }
            private set
            {
                if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _parentTitle = value;
                RaisePropertyChanged(() => ParentTitle);
            }
        }

        public string EyeGazeDwellTimeLabel
        {
            get { return _eyeGazeDwellTimeLabel; }
            private set
            {
                if (string.Equals(_eyeGazeDwellTimeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _eyeGazeDwellTimeLabel = value;
                RaisePropertyChanged(() => EyeGazeDwellTimeLabel);
            }
        }

        public IMvxViewModel SubEditorViewModel
        {
            get { return _subEditorViewModel; }
            set
            {
                if (Equals(_subEditorViewModel, value))
                {
                    return;
                }
                _subEditorViewModel = value;
                RaisePropertyChanged(() => SubEditorViewModel);
            }
        }

        #endregion Public Members

        #region Public Methods

        /// <summary>
        /// Opens a picker bound to EffectiveEyeGazeDwellTime with the gaze dwell-time presets. The
        /// "DwellTimeTitle" key is passed for both title arguments.
        /// </summary>
        public void ShowSubEditor()
        {
            SubEditorViewModel = new GenericAccessTimeViewModel(Editor, this, nameof(EffectiveEyeGazeDwellTime),
                "DwellTimeTitle", "DwellTimeTitle",
                AccessMethodTimePresets.GazeDwellTime);
        }

        #endregion Public Methods
    }
}
