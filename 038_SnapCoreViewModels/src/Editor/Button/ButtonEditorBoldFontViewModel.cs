/*
 * Backs the button editor page that sets whether the selected buttons use bold text.
 * ButtonSelections.FontStyle is nullable, and null means the buttons follow the page set's font
 * style. The constructor copies that value into FontStyle and the page set's style into
 * DefaultFontStyle, then subscribes to changes on both sources so the copies stay current. Writes
 * from the UI through BoldFontUsesDefault and EffectiveBoldFont go into
 * ButtonSelections.FontStyle, and the new value returns through the selections subscription to
 * refresh FontStyle. Dispose releases both subscriptions.
 */
using System;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor.Button
{
    public partial class ButtonEditorBoldFontViewModel : BaseButtonEditorViewModel
    {
        private readonly string _parentTitleKey;
        private IDisposable _buttonSelectionsFontStyleSubscription;
        private BritezaFontStyle _defaultFontStyle;
        private IDisposable _defaultFontStyleSubscription;

        public ButtonEditorBoldFontViewModel(
            IPageSetEditor editor,
            ButtonSelections buttonSelections,
            string parentTitleKey)
            : base(editor, buttonSelections)
        {
            _parentTitleKey = parentTitleKey;
            // Both values are read before subscribing, so the starting state is correct even if no
            // change notice ever arrives.
            FontStyle = ButtonSelections.FontStyle;
            _defaultFontStyle = Editor.PageSet.FontStyle;

            _defaultFontStyleSubscription = Editor.PageSet.SafeWeakSubscribe<BritezaFontStyle>(
                nameof(Editor.PageSet.FontStyle),
                OnDefaultFontStyleChanged);

            _buttonSelectionsFontStyleSubscription = ButtonSelections.SafeWeakSubscribe<BritezaFontStyle?>(
                nameof(ButtonSelections.FontStyle),
                OnButtonSelectionsFontStyleChanged);

            ButtonSelections.RegisterModelUpdater(
                nameof(ButtonSelections.FontStyle),
                OnModelUpdate);

            // This runs last because the localized texts read _parentTitleKey and the default font
            // style assigned above.
            Localize();
        }

        #region Properties
        public string Title { get; private set; }
        public string ParentTitle { get; private set; }
        public string BoldTitleLabel { get; private set; }
        public override IPageSetEditor Editor => base.Editor;

        public BritezaFontStyle DefaultFontStyle
        {
            get => _defaultFontStyle;

            private set
            {
                if (_defaultFontStyle == value)
                {
                    return;
                }

                _defaultFontStyle = value;
                // EffectiveBoldFont falls back to the default when FontStyle is null, so it must
                // be raised whenever the default changes.
                RaisePropertyChanged(() => EffectiveBoldFont);
                RaisePropertyChanged(() => DefaultFontStyle);
                UpdateDefaultBoldLabel();
            }
        }

        public BritezaFontStyle? FontStyle { get; private set; }

        public bool BoldFontUsesDefault
        {
            get => !FontStyle.HasValue;
            set
            {
                if (BoldFontUsesDefault == value)
                {
                    return;
                }

                // Turning the default off copies the current page set style onto the buttons, so
                // they look the same until edited. For example, with a Bold default, unchecking
                // stores Bold. Turning it on stores null.
                var fontStyle = !value ? DefaultFontStyle : (BritezaFontStyle?)null;
                if (ButtonSelections.FontStyle != fontStyle)
                {
                    ButtonSelections.FontStyle = fontStyle;
                }

                RaisePropertyChanged(() => BoldFontUsesDefault);
            }
        }

        public string BoldFontUsesDefaultLabel { get; private set; }

        public bool EffectiveBoldFont
        {
            get
            {
                // With FontStyle null and a Bold default this gives true. With FontStyle set to
                // None it gives false, whatever the default is.
                return FontStyle.HasValue
                    ? FontStyle.Value.HasFlag(BritezaFontStyle.Bold)
                    : DefaultFontStyle.HasFlag(BritezaFontStyle.Bold);
            }

            set
            {
                // This always writes an explicit style, never null, so the buttons stop following
                // the page set default. FontStyle itself is refreshed by the selections
                // subscription.
                var fontStyle = value
                    ? BritezaFontStyle.Bold
                    : BritezaFontStyle.None;

                ButtonSelections.FontStyle = fontStyle;
                RaisePropertyChanged(() => EffectiveBoldFont);
            }
        }
        #endregion

        #region Base Class Overrides
        protected override void OnLocalize()
        {
            Title = Strings.LabelBoldFontTitle;
            // The parent title comes from a key supplied by the caller and is resolved in
            // Strings.Culture, so it matches the other labels.
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            BoldTitleLabel = Strings.BoldTitle;
            UpdateDefaultBoldLabel();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _buttonSelectionsFontStyleSubscription?.Dispose();
                _buttonSelectionsFontStyleSubscription = null;

                _defaultFontStyleSubscription?.Dispose();
                _defaultFontStyleSubscription = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods
        private void UpdateDefaultBoldLabel()
        {
            // This reads the field, so callers must assign _defaultFontStyle first, as the
            // DefaultFontStyle setter does. It is also rerun on localization so the On/Off word
            // follows the language.
            string defaultBoldState = _defaultFontStyle.HasFlag(BritezaFontStyle.Bold)
                ? Strings.GenericOn
                : Strings.GenericOff;

            BoldFontUsesDefaultLabel = string.Format(
                Strings.MatchPageSetFormatWithValue,
                defaultBoldState);
        }

        private void OnButtonSelectionsFontStyleChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // This is the only path that refreshes FontStyle after construction, including after
            // this class's own setters write to the selections.
            FontStyle = ButtonSelections.FontStyle;
        }


        private void OnDefaultFontStyleChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            DefaultFontStyle = Editor.PageSet.FontStyle;
        }
        #endregion
    }
}
