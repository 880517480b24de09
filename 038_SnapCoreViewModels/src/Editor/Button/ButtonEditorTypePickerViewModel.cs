using System;
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Editor.Button
{
    /// <summary>
    /// The button editor type picker view model
    /// </summary>
    /// <seealso cref="LocalizablePropertyViewModel{ButtonContentType}" />
    /// <seealso cref="LocalizablePropertyViewModel{T}" />
    public class ButtonEditorTypePickerViewModel : LocalizablePropertyViewModel<ButtonContentType>
    {
        /// <summary>
        /// Enumerated again on every Localize. Its order sets the order of the picker options.
        /// </summary>
        private readonly IEnumerable<ButtonContentType> _availableButtonContentTypes;
        private ButtonEditorTypeDescriptionViewModel _buttonEditorTypeDescriptionViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonEditorTypePickerViewModel" /> class.
        /// </summary>
        /// <param name="availableButtonContentTypes">The collection of button types that can be selected</param>
        /// <param name="ownerInstance">The owner instance.</param>
        /// <param name="contentTypePropertyName">The property name of the selected content type</param>
        /// <param name="parentTitleKey">The parent title key.</param>
        /// <param name="onTypeSelectedAction">The action to perform when a type is selected</param>
        public ButtonEditorTypePickerViewModel(IEnumerable<ButtonContentType> availableButtonContentTypes,
            object ownerInstance, string contentTypePropertyName, string parentTitleKey, Action onTypeSelectedAction)
            : base(ownerInstance, contentTypePropertyName, nameof(Strings.ContentHeader_Type), parentTitleKey)
        {
            // Created once and refilled in place by Localize, so the list instance never changes.
            ButtonTypes = new List<ButtonTypeInfo>();
            _availableButtonContentTypes = availableButtonContentTypes;
            OnTypeSelectedAction = onTypeSelectedAction;
            // Must follow the assignment of _availableButtonContentTypes, because Localize
            // enumerates it.
            Localize();
        }

        /// <summary>
        /// The options on our picker
        /// </summary>
        public List<ButtonTypeInfo> ButtonTypes { get; }

        /// <summary>
        /// View model for the type description popover
        /// </summary>
        public ButtonEditorTypeDescriptionViewModel ButtonEditorTypeDescriptionViewModel
        {
            get => _buttonEditorTypeDescriptionViewModel;
            private set
            {
                if (Equals(_buttonEditorTypeDescriptionViewModel, value)) return;
                _buttonEditorTypeDescriptionViewModel = value;
                RaisePropertyChanged(nameof(ButtonEditorTypeDescriptionViewModel));
            }
        }

        public Action OnTypeSelectedAction { get; }

        /// <summary>
        /// Replaces any open popover. Its close action clears the property, which dismisses it.
        /// </summary>
        private void OnShowButtonTypeInfo(ButtonTypeInfo buttonTypeInfo)
        {
            ButtonEditorTypeDescriptionViewModel = new ButtonEditorTypeDescriptionViewModel(buttonTypeInfo,
                () => { ButtonEditorTypeDescriptionViewModel = null; });
        }

        #region Localizable
        /// <inheritdoc />
        public override void Localize()
        {
            var buttonContentTypeConverter = new ButtonContentTypeValueConverter();
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();

            //Image resources
            var infoImage = resourceService.GetImage("info.emf");
            var checkmarkImage = resourceService.GetImage("checkmark_teal.emf");

            // Cleared before refilling, so re-localizing never duplicates the options.
            ButtonTypes.Clear();
            foreach (var contentType in _availableButtonContentTypes)
            {
                // "as string" yields null if the converter returns something other than a string.
                var friendlyName = buttonContentTypeConverter.Convert(contentType, typeof(string), ValueConverterOption.Name, null) as string;
                var description = buttonContentTypeConverter.Convert(contentType, typeof(string), ValueConverterOption.Description, null) as string;
                ButtonTypes.Add(new ButtonTypeInfo(contentType, friendlyName, description, infoImage, checkmarkImage, OnShowButtonTypeInfo));
            }

            // Called after the list is rebuilt, so base localization sees the new options.
            base.Localize();
        }
        #endregion
    }
}
