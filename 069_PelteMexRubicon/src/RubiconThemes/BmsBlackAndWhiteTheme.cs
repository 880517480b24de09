// Stand-in for a built-in Atlas theme (the theme data is not in the first commit): it differs from the others only in its id.
using System;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// The black and white theme. Built-in theme in its plainest form: its own id; the product's
    /// theme data is not part of this build, so the built-in themes differ only in their ids.
    /// </summary>
    public class BmsBlackAndWhiteTheme : Theme
    {
        public BmsBlackAndWhiteTheme()
            : base(new Guid("2b93a7f0-bbc1-431c-b359-ba9202a0e0b4"))
        {
        }

        /// <summary>
        /// Made on the theme it is based on; the built-in themes are based on none (null), so
        /// the argument is not kept.
        /// </summary>
        public BmsBlackAndWhiteTheme(Theme baseTheme)
            : this()
        {
        }
    }
}
