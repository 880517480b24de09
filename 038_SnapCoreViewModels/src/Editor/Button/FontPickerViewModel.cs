/*
 * Backs a picker that sets the font family for a set of selected buttons, with the option of
 * following the page set's default font. The constructor reads Font from ButtonSelections and
 * DefaultFont from the page set, then subscribes to changes on both so that the private setters
 * follow the model. Edits go the other way: EffectiveFont and FontUsesDefault write
 * ButtonSelections.FontFamily, and OnButtonSelectionsFontChanged then copies the new value into
 * Font. A null Font means the buttons use the default, and Dispose ends both subscriptions.
 */
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;
using System;
using Briteza.SymbolColoring.Json;

namespace Snap.Core.ViewModels.Editor.Button
{
    public class FontPickerViewModel : BaseButtonEditorViewModel
    {
        #region Private Members

        /// <summary>
        /// This holds a localization key, not display text. OnLocalize resolves it against the
        /// current culture on every call, so the parent title changes with the language.
        /// </summary>
        private readonly string _parentTitleKey;
        private IDisposable _buttonSelectionsFontChangedEventSubscription;
        private IDisposable _defaultFontChangedEventSubscription;

        #endregion Private Members

        #region Public Members

        public FontPickerViewModel(IPageSetEditor editor, ButtonSelections buttonSelections, string parentTitleKey) : base(editor, buttonSelections)
        {
            _parentTitleKey = parentTitleKey;
            Font = ButtonSelections.FontFamily;
            DefaultFont = Editor.PageSet.FontFamily;
            // The subscription handles are kept so that Dispose can end them.
            _defaultFontChangedEventSubscription = Editor.PageSet.SafeWeakSubscribe<string>(nameof(Editor.PageSet.FontFamily), OnDefaultFontChanged);
            _buttonSelectionsFontChangedEventSubscription = ButtonSelections.SafeWeakSubscribe<string>(nameof(ButtonSelections.FontFamily), OnButtonSelectionsFontChanged);
            ButtonSelections.RegisterModelUpdater("FontFamily", OnModelUpdate);
            FontCollection = new ViewModels.FontCollection();
            // This runs last because OnLocalize reads DefaultFont for the use-default label and
            // localizes FontCollection, so both must already be set.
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

        public string FontTitleLabel
        {
            get => _fontTitleLabel;
            private set
            {
                if (string.Equals(_fontTitleLabel, value, StringComparison.Ordinal))
                    return;

                _fontTitleLabel = value;
                RaisePropertyChanged(() => FontTitleLabel);
            }
        }
        private string _fontTitleLabel;

        public FontCollection FontCollection { get; }

        public override IPageSetEditor Editor => base.Editor;

        public string DefaultFont
        {
            get => _defaultFont;
            private set
            {
                if (string.Equals(_defaultFont, value, StringComparison.Ordinal))
                    return;

                _defaultFont = value;
                // When the buttons use the default, EffectiveFont is taken from DefaultFont, so
                // bindings to it must refresh as well.
                RaisePropertyChanged(() => EffectiveFont);
                RaisePropertyChanged(() => DefaultFont);
            }
        }
        private string _defaultFont;

        public string Font
        {
            get => _font;
            private set
            {
                if (string.Equals(_font, value, StringComparison.Ordinal))
                    return;

                _font = value;
                // FontUsesDefault and EffectiveFont are both computed from Font. For example,
                // changing Font from a family to null makes FontUsesDefault true and makes
                // EffectiveFont fall back to DefaultFont.
                RaisePropertyChanged(() => FontUsesDefault);
                RaisePropertyChanged(() => EffectiveFont);
                RaisePropertyChanged(() => Font);
            }
        }
        private string _font;

        /// <summary>
        /// True when the buttons have no font of their own. The setter does not change Font
        /// directly. It goes through EffectiveFont, and Font changes only after ButtonSelections
        /// reports its new FontFamily.
        /// </summary>
        public bool FontUsesDefault
        {
            get => Font == null;
            set
            {
                if (FontUsesDefault == value)
                    return;

                // Turning the default on writes null. Turning it off copies the current default
                // family into the buttons as an explicit choice, so the font on screen stays the
                // same.
                EffectiveFont = value ? null : DefaultFont;
                RaisePropertyChanged(() => EffectiveFont);
                RaisePropertyChanged(() => FontUsesDefault);
            }
        }

        public string FontUsesDefaultLabel
        {
            get => _fontUsesDefaultLabel;
            private set
            {
                if (string.Equals(_fontUsesDefaultLabel, value, StringComparison.Ordinal))
                    return;

                _fontUsesDefaultLabel = value;
                RaisePropertyChanged(() => FontUsesDefaultLabel);
            }
        }
        private string _fontUsesDefaultLabel;

        public string EffectiveFont
        {
            // For example, a null Font returns the page set's family, and any non-null Font takes
            // precedence.
            get => FontUsesDefault ? DefaultFont : Font;
            set
            {
                // object.Equals handles nulls, so a null value with a null Font skips the write.
                // An unchanged value still raises a notification but leaves the model alone.
                if (!Equals(Font, value))
                {
                    ButtonSelections.FontFamily = value;
                }

                RaisePropertyChanged(() => EffectiveFont);
            }
        }

        #endregion Public Members

        #region private methods

        protected override void OnLocalize()
        {
            Title = Strings.LabelFontTitle;
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            FontTitleLabel = Strings.FontTitle;
            FontUsesDefaultLabel = string.Format(Strings.MatchPageSetFormatWithValue, DefaultFont);
            FontCollection.Localize();
            RaisePropertyChanged(nameof(FontCollection));
        }

        protected override void Dispose(bool disposing)
        {
            // Each subscription field is set to null after disposal, so a second Dispose call
            // finds nothing to release.
            if (disposing)
            {
                _buttonSelectionsFontChangedEventSubscription?.Dispose();
                _buttonSelectionsFontChangedEventSubscription = null;
                _defaultFontChangedEventSubscription?.Dispose();
                _defaultFontChangedEventSubscription = null;
            }

            base.Dispose(disposing);
        }

        private void OnButtonSelectionsFontChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The handler reads Font from the model because the event args carry only the property
            // name.
            Font = ButtonSelections.FontFamily;
        }

        private void OnDefaultFontChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            DefaultFont = Editor.PageSet.FontFamily;
        }

        #endregion private methods
    }
}
