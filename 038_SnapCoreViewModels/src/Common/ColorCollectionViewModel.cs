/*
 * Exposes a fixed sequence of BritezaColor values as choices for one property of another object,
 * with the property binding handled by the PropertyViewModel base. It also loads the
 * transparent-color image so views can draw an empty swatch. Localize only re-raises the Colors
 * change, so bound views re-read the list after a language change.
 */
using System.Collections.Generic;

using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// Class that wraps a collection of colors of a given type.
    /// </summary>
    public class ColorCollectionViewModel : PropertyViewModel<BritezaColor>, ILocalizable
    {
        /// <summary>
        /// Resolved in the field initializer, so it is ready before the constructor loads the
        /// image.
        /// </summary>
        private readonly IResourceService ResourceService = CoreIoc.Provider.Resolve<IResourceService>();
        private IBritezaImage _transparentColorImage;

        public ColorCollectionViewModel(object propertyObject,
                                        string colorProperty,
                                        IEnumerable<BritezaColor> colors)
            : base(propertyObject, colorProperty)
        {
            Colors = colors;
            // Loaded once per instance; the setter raises a change only when a different image is
            // assigned.
            TransparentColorImage = ResourceService.GetImage("TransparentColor.emf");
            Localize();
        }

        public IEnumerable<BritezaColor> Colors { get; }

        public IBritezaImage TransparentColorImage
        {
            get => _transparentColorImage;
            set
            {
                if (Equals(_transparentColorImage, value))
                {
                    return;
                }

                _transparentColorImage = value;
                RaisePropertyChanged(nameof(TransparentColorImage));
            }
        }

        /// <summary>
        /// Virtual so subclasses can add their own texts. The base version leaves the sequence
        /// untouched and only notifies that it changed.
        /// </summary>
        public virtual void Localize()
        {
            RaisePropertyChanged(nameof(Colors));
        }
    }
}
