// Stand-in for a built-in Atlas theme (the theme data is not in the first commit): it differs from the others only in its id.
using System;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// The vivid theme. Built-in theme in its plainest form: its own id; the product's theme data
    /// is not part of this build, so the built-in themes differ only in their ids.
    /// </summary>
    public class VividTheme : Theme
    {
        public VividTheme()
            : base(new Guid("3fe5118b-267d-483e-82c6-f080d788b6e3"))
        {
        }

        /// <summary>
        /// Made on the theme it is based on; the built-in themes are based on none (null), so
        /// the argument is not kept.
        /// </summary>
        public VividTheme(Theme baseTheme)
            : this()
        {
        }
    }
}
