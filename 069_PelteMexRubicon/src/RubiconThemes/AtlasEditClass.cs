/*
 * Edit-box theme class. It registers one default sub-class, "User Edit", with id (0, 0, 0). That
 * sub-class's constructor gives its inherited _prop a white background, a black border and a
 * border width of 1.
 */
using PelteMex.Themes;
using PelteMex.Rubicon.Themes;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class AtlasEditClass : ThemeEditClass
    {
        public AtlasEditClass(Theme theme)
            : base(theme, null)
        {
            AddSubClass(new UserEdit(this, new ThemeSubClassId(0, 0, 0)));//BR16253. Default provided for moved elements.
        }
        private class UserEdit : ThemeSubClass
        {
            public UserEdit(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "User Edit", id)
            {
                _prop.BgColor = Color.White;
                _prop.BorderColor = Color.Black;
                _prop.BorderWidth = 1;
            }
        }
    }
}
