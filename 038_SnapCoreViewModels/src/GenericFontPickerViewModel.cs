using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels
{
    /// <summary>
    /// Represents a font-picker for property of type <see cref="System.String" />.
    /// </summary>
    public class GenericFontPickerViewModel : LocalizablePropertyViewModel<string>
    {
        /// <summary>
        /// Initializes a new <see cref="GenericFontPickerViewModel"/> instance.
        /// </summary>
        /// <param name="propertyObject">The object with the property.</param>
        /// <param name="fontFamily">The attribute.</param>
        /// <param name="titleKey">The key for the title.</param>
        /// <param name="parentTitleKey">The key for the parent title.</param>
        public GenericFontPickerViewModel(object propertyObject, string fontFamily, string titleKey, string parentTitleKey)
            : base(propertyObject, fontFamily, titleKey, parentTitleKey)
        {
            // Must be assigned before the Localize call below, which raises a change notification
            // for it.
            FontCollection = new FontCollection();

            // do this initially since property not on main thread...
            Localize();
        }

        public FontCollection FontCollection { get; }

        public override void Localize()
        {
            // Only raises a change notification for the collection. The group titles themselves
            // are not re-localised here.
            RaisePropertyChanged(() => FontCollection);

            base.Localize();
        }
    }
}
