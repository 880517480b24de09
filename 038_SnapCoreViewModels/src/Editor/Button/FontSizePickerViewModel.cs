/*
 * Backs a picker for the font size of the selected buttons, where a null size means the buttons
 * follow the page set's default size. The constructor reads FontSize from ButtonSelections and
 * DefaultFontSize from the page set and subscribes to both, so changes in the model reach the view
 * model through the two handlers. User edits write ButtonSelections.FontSize and reach FontSize
 * only through that subscription. OnLocalize builds the use-default label from the FontSizeInfo
 * entry that matches the default size.
 */
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using System;
using System.Collections.Generic;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor.Button
{
    public class FontSizePickerViewModel : BaseButtonEditorViewModel
    {
        #region Private Members

        /// <summary>
        /// This is a localization key, resolved again on every OnLocalize call.
        /// </summary>
        private readonly string _parentTitleKey;
        private IDisposable _buttonSelectionsFontSizeChangedEventSubscription;
        private IDisposable _defaultFontSizeChangedEventSubscription;

        #endregion Private Members

        #region Public Members

        public FontSizePickerViewModel(IPageSetEditor editor, ButtonSelections buttonSelections, string parentTitleKey) : base(editor, buttonSelections)
        {
            _parentTitleKey = parentTitleKey;
            FontSize = ButtonSelections.FontSize;
            DefaultFontSize = Editor.PageSet.FontSize;
            _defaultFontSizeChangedEventSubscription = Editor.PageSet.SafeWeakSubscribe<float>(nameof(Editor.PageSet.FontSize), OnDefaultFontSizeChanged);
            // The button size is nullable and the page set size is not, so the two subscriptions
            // use different value types.
            _buttonSelectionsFontSizeChangedEventSubscription = ButtonSelections.SafeWeakSubscribe<float?>(nameof(ButtonSelections.FontSize), OnButtonSelectionsFontSizeChanged);
            ButtonSelections.RegisterModelUpdater("FontSize", OnModelUpdate);
            // This is called last because OnLocalize looks up DefaultFontSize, which must be set
            // first.
            Localize();
        }

        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        private string _title;

        public string ParentTitle
        {
            get => _parentTitle;
            private set
            {
                if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
                    return;

                _parentTitle = value;
                RaisePropertyChanged(() => ParentTitle);
            }
        }
        private string _parentTitle;

        public override IPageSetEditor Editor => base.Editor;

        public float DefaultFontSize
        {
            get => _defaultFontSize;
            private set
            {
                // The floats are compared exactly, so any change, however small, raises both
                // notifications.
                if (_defaultFontSize == value)
                    return;

                _defaultFontSize = value;
                RaisePropertyChanged(() => EffectiveFontSize);
                RaisePropertyChanged(() => DefaultFontSize);
            }
        }
        private float _defaultFontSize;

        public float? FontSize
        {
            get => _fontSize;
            set
            {
                // object.Equals on the boxed nullable treats two nulls as equal and otherwise
                // compares the values, so a repeated identical report from the model raises
                // nothing.
                if (Equals(_fontSize, value))
                    return;

                _fontSize = value;
                RaisePropertyChanged(() => FontSizeUsesDefault);
                RaisePropertyChanged(() => EffectiveFontSize);
                RaisePropertyChanged(() => FontSize);
            }
        }
        private float? _fontSize;

        public bool FontSizeUsesDefault
        {
            // The setter raises nothing itself. The notifications follow when FontSize is updated
            // from the model's change event.
            get => FontSize.HasValue == false;
            set
            {
                if (FontSizeUsesDefault == value)
                    return;

                // Turning the default on writes null to the buttons. Turning it off copies the
                // default size into them as an explicit choice.
                ButtonSelections.FontSize = value ? null : DefaultFontSize;
            }
        }

        public string FontSizeUsesDefaultLabel
        {
            get => _fontSizeUsesDefaultLabel;
            private set
            {
                if (string.Equals(_fontSizeUsesDefaultLabel, value, StringComparison.Ordinal))
                    return;

                _fontSizeUsesDefaultLabel = value;
                RaisePropertyChanged(() => FontSizeUsesDefaultLabel);
            }
        }
        private string _fontSizeUsesDefaultLabel;

        public IEnumerable<FontSizeInfo> FontSizes => FontSizeInfo.FontSizes;

        public float EffectiveFontSize
        {
            // For example, a null FontSize with a default of 18 gives 18, and an explicit 12 gives
            // 12.
            get => FontSize ?? DefaultFontSize;
            set
            {
                // This always writes an explicit size, so choosing a size here turns the
                // use-default state off, even when the size equals the default.
                ButtonSelections.FontSize = value;
                RaisePropertyChanged(() => EffectiveFontSize);
            }
        }

        #endregion Public Members

        #region private methods

        protected override void OnLocalize()
        {
            Title = Strings.LabelFontSizeTitle;
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            // The numeric default is mapped to its FontSizeInfo entry, so the label shows that
            // entry's name rather than the raw number.
            var defaultFontData = ViewModels.FontSizeInfo.FindFontSizeInfo(DefaultFontSize);
            var defaultFontName = defaultFontData.Name;
            FontSizeUsesDefaultLabel = string.Format(Strings.MatchPageSetFormatWithValue, defaultFontName);
            // The FontSizeInfo names are refreshed before FontSizes is announced again, so bound
            // lists read the new culture.
            ViewModels.FontSizeInfo.Localize();
            RaisePropertyChanged(nameof(FontSizes));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _buttonSelectionsFontSizeChangedEventSubscription?.Dispose();
                _buttonSelectionsFontSizeChangedEventSubscription = null;
                _defaultFontSizeChangedEventSubscription?.Dispose();
                _defaultFontSizeChangedEventSubscription = null;
            }
            base.Dispose(disposing);
        }

        private void OnButtonSelectionsFontSizeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The handler reads the model value itself because the event args carry only the
            // property name.
            FontSize = ButtonSelections.FontSize;
        }

        private void OnDefaultFontSizeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            DefaultFontSize = Editor.PageSet.FontSize;
        }
        #endregion private methods
    }
}
