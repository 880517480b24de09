// Stand-in for a built-in Atlas theme (the theme data is not in the first commit): it differs from the others only in its id.
using System;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// The Compass theme. Built-in theme in its plainest form: its own id; the product's theme data
    /// is not part of this build, so the built-in themes differ only in their ids.
    /// </summary>
    public class CompassTheme : Theme
    {
        public CompassTheme()
            : base(new Guid("ec8e0047-9538-40e9-8db1-8489d0d7126c"))
        {
        }

        /// <summary>
        /// Made on the theme it is based on; the built-in themes are based on none (null), so
        /// the argument is not kept.
        /// </summary>
        public CompassTheme(Theme baseTheme)
            : this()
        {
        }
    }
}
