/*
 * Window theme class with one default sub-class, "Blank Window", with id (0, 0, 0). Its CreatePart
 * ignores which part is asked for and returns a new frame part each time. Every window part
 * therefore looks the same: a white, gradient-free rectangle with a default border color reference
 * and a border width of 0.
 */
using PelteMex.Themes;
using PelteMex.Rubicon.Themes;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class AtlasWindowClass : ThemeWindowClass
    {
        public AtlasWindowClass(Theme theme)
            : base(theme, null)
        {
            AddSubClass(new BlankWindow(this, new ThemeSubClassId(0, 0, 0)));//BR16253. Default provided for moved elements.
        }

        private class BlankWindow : ThemedWindow
        {
            /// <summary>
            /// Ignores the part argument; each call builds a separate mainPart instance.
            /// </summary>
            protected override ThemePart CreatePart(ThemedWindowPart part)
            {
                return new mainPart(this);
            }

            public BlankWindow(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Blank Window", id)
            {
            }

            private class mainPart : ThemePart
            {
                public mainPart(ThemeSubClass subClass) : base(subClass, "Frame")
                {
                    _prop.BgColor = new ThemeColorRef(Color.White);
                    _prop.BgGradient = ThemeGradient.None;
                    _prop.BorderColor = new ThemeColorRef();
                    _prop.BorderWidth = 0;
                    _prop.Shape = ShapeType.Rectangle;
                }
            }
        }
    }
}
