// Stand-in for a built-in Atlas theme (the theme data is not in the first commit): it differs from the others only in its id.
using System;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// The primary-colours theme. Built-in theme in its plainest form: its own id; the product's
    /// theme data is not part of this build, so the built-in themes differ only in their ids.
    /// </summary>
    public class BmsPrimaryTheme : Theme
    {
        public BmsPrimaryTheme()
            : base(new Guid("5f4bf8cf-badd-4dfe-a365-ad9adb1259c6"))
        {
        }

        /// <summary>
        /// Made on the theme it is based on; the built-in themes are based on none (null), so
        /// the argument is not kept.
        /// </summary>
        public BmsPrimaryTheme(Theme baseTheme)
            : this()
        {
        }
    }
}
