using System.Collections;
using System.Collections.Generic;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels
{
    /// <summary>
    /// Represents a list of available font families.
    /// </summary>
    public class FontCollection : IEnumerable<FontGroup>, ILocalizable
    {
        private readonly List<FontGroup> _fontGroups;

        public FontCollection()
        {
            // The order is fixed: application fonts (Key true) first, then system fonts.
            _fontGroups = new List<FontGroup>
            {
                new FontGroup(true),
                new FontGroup(false)
            };
        }

        #region IEnumerable Implementation

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerator"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<FontGroup> GetEnumerator()
        {
            return _fontGroups.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable Implementation

        /// <summary>
        /// Performs localization on the collection.
        /// </summary>
        /// <remarks>
        /// Implements <see cref="ILocalizable.Localize"/>.
        /// </remarks>
        public void Localize()
        {
            // This refreshes only the group titles. The font names are read from the service each
            // time a group is enumerated.
            foreach (var g in _fontGroups)
            {
                g.Localize();
            }
        }
    }
}
