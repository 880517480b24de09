/*
 * Backs a picker for how links are marked on the selected buttons, with one item for each
 * LinkIndicatorStyle value and an option to follow the page set's style. The constructor builds
 * each EnumItem once, and FindEnumItem looks up the button, default and effective styles in that
 * list, so the same value gives the same instance and the IsSelected flags stay consistent.
 * _selectedItem remembers which item has IsSelected set. The paths that can change the effective
 * style clear that flag first and then call UpdateSelectedItem to mark the new item. Writes go to
 * ButtonSelections.LinkIndicatorStyle, and the change comes back through the subscription
 * handlers.
 */
using MvvmCross.Converters;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.Logging;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;
using System;
using Briteza.SymbolColoring.Json;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.ViewModels.Editor.Button
{
    public class LinkIndicatorStylePickerViewModel : BaseButtonEditorViewModel
    {
        #region Private Members

        private IDisposable _linkIndicatorStyleChangedSubscription;
        private IDisposable _defaultLinkIndicatorStyleChangedSubscription;
        private readonly IMvxValueConverter _buttonLinkIndicatorStyeConverter;
        /// <summary>
        /// This is the option item that currently has IsSelected set, or null when neither the
        /// button style nor the page set style matched an option.
        /// </summary>
        private EnumItem<LinkIndicatorStyle> _selectedItem;

        #endregion Private Members

        #region Public Members

        public LinkIndicatorStylePickerViewModel(IPageSetEditor editor, ButtonSelections buttonSelections) : base(editor, buttonSelections)
        {
            _buttonLinkIndicatorStyeConverter = new Converters.ButtonLinkIndicatorStyleValueConverter();
            _linkIndicatorStyleChangedSubscription = buttonSelections.SafeWeakSubscribe<LinkIndicatorStyle?>(nameof(ButtonSelections.LinkIndicatorStyle), OnButtonSelectionsLinkIndicatorStyleChanged);
            _defaultLinkIndicatorStyleChangedSubscription = _editor.PageSet.SafeWeakSubscribe<LinkIndicatorStyle>(nameof(_editor.PageSet.LinkIndicatorStyle), OnDefaultLinkIndicatorStyleChanged);
            buttonSelections.RegisterModelUpdater(nameof(ButtonSelections.LinkIndicatorStyle), OnModelUpdate);

            // The list must be built before the FindEnumItem calls below, because they return null
            // while the list is still null.
            LinkIndicatorStyleOptions = Enum.GetValues(typeof(LinkIndicatorStyle))
                                                            .Cast<LinkIndicatorStyle>()
                                                            .Select(e => new EnumItem<LinkIndicatorStyle>(e, _buttonLinkIndicatorStyeConverter))
                                                            .ToList();

            DefaultLinkIndicatorStyle = FindEnumItem(_editor.PageSet.LinkIndicatorStyle);
            ButtonLinkIndicatorStyle = FindEnumItem(buttonSelections.LinkIndicatorStyle);
            _selectedItem = EffectiveLinkIndicatorStyle;
            if (_selectedItem != null)
            {
                _selectedItem.IsSelected = true;
            }

            // This runs after DefaultLinkIndicatorStyle is set because the use-default label is
            // written only when a default item exists.
            Localize();
        }

        public override IPageSetEditor Editor => base.Editor;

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

        public EnumItem<LinkIndicatorStyle> DefaultLinkIndicatorStyle
        {
            get => _defaultLinkIndicatorStyle;
            private set
            {
                // FindEnumItem returns items from one fixed list, so the same style always gives
                // the same instance, and this check skips values that have not changed.
                if (Equals(_defaultLinkIndicatorStyle, value))
                    return;

                _defaultLinkIndicatorStyle = value;
                RaisePropertyChanged(() => EffectiveLinkIndicatorStyle);
                RaisePropertyChanged(() => DefaultLinkIndicatorStyle);
            }
        }
        private EnumItem<LinkIndicatorStyle> _defaultLinkIndicatorStyle;

        public EnumItem<LinkIndicatorStyle> ButtonLinkIndicatorStyle
        {
            get => _buttonLinkIndicatorStyle;
            set
            {
                if (Equals(_buttonLinkIndicatorStyle, value))
                    return;

                _buttonLinkIndicatorStyle = value;
                RaisePropertyChanged(() => EffectiveLinkIndicatorStyle);
                RaisePropertyChanged(() => LinkIndicatorStyleUsesDefault);
                RaisePropertyChanged(() => ButtonLinkIndicatorStyle);
            }
        }
        private EnumItem<LinkIndicatorStyle> _buttonLinkIndicatorStyle;

        public EnumItem<LinkIndicatorStyle> EffectiveLinkIndicatorStyle
        {
            // For example, with no button style and a default item from the page set, the default
            // item is returned. Once the buttons have a style of their own, that item is returned
            // instead.
            get => ButtonLinkIndicatorStyle == null
                       ? DefaultLinkIndicatorStyle
                       : ButtonLinkIndicatorStyle;
            set
            {
                if (Equals(EffectiveLinkIndicatorStyle, value))
                    return;

                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = false;
                }

                // A null value only clears the old selection and writes nothing to the model.
                if (value is not null)
                {
                    // The model change reaches ButtonLinkIndicatorStyle through the subscription
                    // handler. UpdateSelectedItem then marks whatever EffectiveLinkIndicatorStyle
                    // now returns.
                    ButtonSelections.LinkIndicatorStyle = value.Value;
                    UpdateSelectedItem();
                }
                RaisePropertyChanged(() => EffectiveLinkIndicatorStyle);
            }
        }

        public bool LinkIndicatorStyleUsesDefault
        {
            get => ButtonLinkIndicatorStyle == null;
            set
            {
                if (LinkIndicatorStyleUsesDefault == value)
                    return;

                // Turning the default on writes null to the buttons. Turning it off copies the
                // page set's current style into them as an explicit choice, so the effective style
                // stays the same.
                var newValue = value ? null : DefaultLinkIndicatorStyle;
                // ReferenceEquals is enough here because each side is either null or an item from
                // LinkIndicatorStyleOptions.
                if (!ReferenceEquals(ButtonLinkIndicatorStyle, newValue))
                {
                    if (_selectedItem != null)
                    {
                        _selectedItem.IsSelected = false;
                    }

                    ButtonSelections.LinkIndicatorStyle = newValue?.Value;
                    UpdateSelectedItem();
                }

                RaisePropertyChanged(() => LinkIndicatorStyleUsesDefault);
            }
        }

        public string LinkIndicatorStyleUsesDefaultLabel
        {
            get => _linkIndicatorStyleUsesDefaultLabel;
            private set
            {
                if (string.Equals(_linkIndicatorStyleUsesDefaultLabel, value, StringComparison.Ordinal))
                    return;

                _linkIndicatorStyleUsesDefaultLabel = value;
                RaisePropertyChanged(() => LinkIndicatorStyleUsesDefaultLabel);
            }
        }
        private string _linkIndicatorStyleUsesDefaultLabel;

        public IEnumerable<EnumItem<LinkIndicatorStyle>> LinkIndicatorStyleOptions { get; }

        #endregion Public Members

        #region private methods

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _linkIndicatorStyleChangedSubscription?.Dispose();
                _linkIndicatorStyleChangedSubscription = null;
                _defaultLinkIndicatorStyleChangedSubscription?.Dispose();
                _defaultLinkIndicatorStyleChangedSubscription = null;
                // This unregisters under the same key that the constructor used through nameof.
                ButtonSelections?.UnRegisterModelUpdater("LinkIndicatorStyle", OnModelUpdate);
            }

            base.Dispose(disposing);
        }

        protected override void OnLocalize()
        {
            Title = Strings.ButtonLinkVisualization;
            ParentTitle = Strings.StyleTitle;
            UpdateUsesDefaultLabel();

            // The option list is announced again so that bound views re-read the items in the new
            // culture.
            RaisePropertyChanged(nameof(LinkIndicatorStyleOptions));
        }

        private void UpdateUsesDefaultLabel()
        {
            // Without a default item the label is not updated, and any earlier label stays.
            if (DefaultLinkIndicatorStyle is not null)
            {
                LinkIndicatorStyleUsesDefaultLabel = string.Format(Strings.MatchPageSetFormatWithValue, DefaultLinkIndicatorStyle.FriendlyName);
            }
        }

        private void OnButtonSelectionsLinkIndicatorStyleChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (_selectedItem != null)
            {
                _selectedItem.IsSelected = false;
            }

            // The old flag is cleared first, then ButtonLinkIndicatorStyle is rebuilt from the
            // model by enum value, so only one item stays selected.
            ButtonLinkIndicatorStyle = FindEnumItem(ButtonSelections.LinkIndicatorStyle);
            UpdateSelectedItem();
        }

        private void OnDefaultLinkIndicatorStyleChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (_selectedItem != null)
            {
                _selectedItem.IsSelected = false;
            }

            // A new default changes the effective item when the buttons follow the default, and it
            // also changes the label text.
            DefaultLinkIndicatorStyle = FindEnumItem(_editor.PageSet.LinkIndicatorStyle);

            UpdateUsesDefaultLabel();
            UpdateSelectedItem();
        }


        /// <summary>
        /// Maps a nullable style to its option item. A null style or an unbuilt list gives null,
        /// and a value not in the list also gives null through FirstOrDefault.
        /// </summary>
        private EnumItem<LinkIndicatorStyle> FindEnumItem(LinkIndicatorStyle? style)
        {
            if (LinkIndicatorStyleOptions == null || !style.HasValue)
            {
                return null;
            }

            return LinkIndicatorStyleOptions.FirstOrDefault(x => x.Value.Equals(style.Value));
        }

        private void UpdateSelectedItem()
        {
            // This only sets a flag, so callers must clear the previous _selectedItem before
            // calling it.
            _selectedItem = EffectiveLinkIndicatorStyle;
            if (_selectedItem != null)
            {
                _selectedItem.IsSelected = true;
            }
        }

        #endregion private methods
    }
}
