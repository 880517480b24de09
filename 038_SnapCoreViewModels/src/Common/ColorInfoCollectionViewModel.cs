/*
 * Holds a list of IColorInfo choices bound to a property through the PropertyViewModel base.
 * Contains answers whether a given BritezaColor already appears as a ConcreteColor entry, matching
 * by ARGB only.
 */
using System.Collections.Generic;
using System.Linq;

using Snap.Core.Common;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// Wraps a collection of color infos.
    /// </summary>
    public class ColorInfoCollectionViewModel : PropertyViewModel<IColorInfo>
    {
        public ColorInfoCollectionViewModel(object propertyObject,
                                            string colorProperty,
                                            IEnumerable<IColorInfo> colors)
            : base(propertyObject, colorProperty)
        {
            Colors = colors;
        }

        public IEnumerable<IColorInfo> Colors { get; }

        public bool Contains(BritezaColor color)
        {
            // A null color is never reported as present.
            if (color == null)
            {
                return false;
            }

            // Names are ignored here, unlike ConcreteColor.Equals, so a named custom entry with
            // the same ARGB counts as a match, and NoColor or NewColor entries never do.
            return Colors.Any(info => info is ConcreteColor concrete &&
                                      concrete.Color.ARGB == color.ARGB);
        }
    }
}
