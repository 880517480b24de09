using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels
{
    /// <summary>
    /// Represents a group of font family names.
    /// </summary>
    /// <remarks>
    /// Implements the <see cref="IGrouping{TKey,TElement}"/>.
    /// </remarks>
    public class FontGroup : IGrouping<bool, string>, ILocalizable
    {
        #region Member Variables

        /// <summary>
        /// Resolved when each group is created, before the constructor body runs.
        /// </summary>
        private readonly IFontService _fontService = CoreIoc.Provider.Resolve<IFontService>();

        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FontGroup"/> class.
        /// </summary>
        /// <param name="areAppFonts">Determines whether to store the application font families (otherwise, use the system font families).</param>
        public FontGroup(bool areAppFonts)
        {
            // True selects the application font families; false selects the distinct system font
            // families.
            Key = areAppFonts;

            // do this initially since property not on main thread
            Localize();
        }

        #endregion Constructors

        #region Public Properties/Methods

        /// <summary>
        /// Gets the title/key.
        /// </summary>
        /// <remarks>
        /// This is the properly localized string to use when displaying the group.
        /// </remarks>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; private set; }

        /// <summary>
        /// Gets the font family names.
        /// </summary>
        /// <remarks>
        /// This is the collection of font family names associated with the group.
        /// </remarks>
        public IEnumerable<string> Fonts
        {
            get
            {
                // Not cached: every access reads the service's current list.
                if (Key)
                {
                    return _fontService.AppFontFamilies;
                }
                else
                {
                    return _fontService.DistinctSystemFontFamilies;
                }
            }
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <remarks>
        /// Implements <see cref="IGrouping{TKey,TElement}.Key"/>.
        /// </remarks>
        public bool Key { get; }

        /// <summary>
        /// Performs localization on the font group.
        /// </summary>
        /// <remarks>
        /// Implements <see cref="ILocalizable.Localize"/>.
        /// </remarks>
        public void Localize()
        {
            // Title is an auto-property and raises no change notification when it changes.
            Title = Key ? Strings.ApplicationFontsTitle : Strings.SystemFontsTitle;
        }

        #endregion Public Properties/Methods

        #region IEnumerable Implementation

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerator"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<string> GetEnumerator()
        {
            // Enumerating goes through Fonts, so the group's elements are the family names.
            return Fonts.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable Implementation
    }
}
