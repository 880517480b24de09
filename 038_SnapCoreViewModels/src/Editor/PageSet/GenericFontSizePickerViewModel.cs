/*
 * Edits a float font-size property on another object, offering the FontSizeInfo list as choices.
 * Localize re-localizes that list and raises FontSizes before running base localization.
 */
using System.Collections.Generic;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.PageSet
{
	public class GenericFontSizePickerViewModel : LocalizablePropertyViewModel<float>
	{
        public GenericFontSizePickerViewModel(object propertyObject, string fontSizeProperty, string titleKey, string parentTitleKey) : base(propertyObject, fontSizeProperty, titleKey, parentTitleKey)
        {
            Localize();
        }

        /// <summary>
        /// Read from a static member, not per instance.
        /// </summary>
        public IEnumerable<FontSizeInfo> FontSizes => FontSizeInfo.FontSizes;

        public override void Localize()
        {
            FontSizeInfo.Localize();
            RaisePropertyChanged(() => FontSizes);

            base.Localize();
        }
    }
}
