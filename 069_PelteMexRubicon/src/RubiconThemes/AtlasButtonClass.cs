/*
 * Button theme class that differs from its base only by setting the protected _supportsStyleSet
 * flag after base construction.
 */
using PelteMex.Themes;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class AtlasButtonClass : ThemeButtonClass
    {
        public AtlasButtonClass(Theme theme)
            : base(theme, null)
        {
            _supportsStyleSet = true;
        }
    }
}
