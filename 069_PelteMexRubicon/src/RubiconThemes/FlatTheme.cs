// Stand-in for a built-in Atlas theme (the theme data is not in the first commit): it differs from the others only in its id.
using System;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// The flat theme. Built-in theme in its plainest form: its own id; the product's theme data is
    /// not part of this build, so the built-in themes differ only in their ids.
    /// </summary>
    public class FlatTheme : Theme
    {
        public FlatTheme()
            : base(new Guid("afb3b329-4f24-4704-92a3-eba63ec16f7a"))
        {
        }

        /// <summary>
        /// Made on the theme it is based on; the built-in themes are based on none (null), so
        /// the argument is not kept.
        /// </summary>
        public FlatTheme(Theme baseTheme)
            : this()
        {
        }
    }
}
